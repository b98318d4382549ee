/*
 * Stand-in for the JMX API gateway, the separate server that the agent's gateway helper calls.
 * It is a small working replacement, not the real gateway: for each call it connects to the JVM
 * at host:port over JMX remote and answers in the Collection+JSON shape that the agent reads.
 *
 *   java stubs/JmxGatewayStub.java <http port>
 *
 * Routes (any prefix before /api/jmx/): isalive, heapsize, cpuusage and all?bean=, each but
 * isalive with host and port. A host or port that cannot be reached, or a bean that does not
 * exist, is answered with Collection.Error.
 */
import com.sun.net.httpserver.HttpExchange;
import com.sun.net.httpserver.HttpServer;

import javax.management.Attribute;
import javax.management.InstanceNotFoundException;
import javax.management.MBeanAttributeInfo;
import javax.management.MBeanServerConnection;
import javax.management.ObjectName;
import javax.management.openmbean.CompositeData;
import javax.management.remote.JMXConnector;
import javax.management.remote.JMXConnectorFactory;
import javax.management.remote.JMXServiceURL;
import java.io.OutputStream;
import java.net.InetAddress;
import java.net.InetSocketAddress;
import java.net.URLDecoder;
import java.nio.charset.StandardCharsets;
import java.util.HashMap;
import java.util.LinkedHashMap;
import java.util.Map;
import java.util.concurrent.Executors;

public class JmxGatewayStub {

    public static void main(String[] args) throws Exception {
        int port = args.length > 0 ? Integer.parseInt(args[0]) : 8090;
        HttpServer server = HttpServer.create(new InetSocketAddress(InetAddress.getLoopbackAddress(), port), 0);
        server.createContext("/", JmxGatewayStub::handle);
        server.setExecutor(Executors.newCachedThreadPool());
        server.start();
        System.out.println("JMX API gateway stand-in listening on http://127.0.0.1:" + port);
    }

    private static void handle(HttpExchange exchange) {
        String path = exchange.getRequestURI().getPath();
        String operation = path.substring(path.lastIndexOf('/') + 1).toLowerCase();
        Map<String, String> query = parseQuery(exchange.getRequestURI().getRawQuery());
        String body;
        if (!path.contains("/api/jmx/")) {
            body = error("JMX-400", "Unknown route", "No gateway route at " + path);
        } else if (operation.equals("isalive")) {
            body = items("true");
        } else {
            body = readJvm(operation, query);
        }
        byte[] bytes = body.getBytes(StandardCharsets.UTF_8);
        try (OutputStream out = exchange.getResponseBody()) {
            exchange.getResponseHeaders().set("Content-Type", "application/json; charset=utf-8");
            exchange.sendResponseHeaders(200, bytes.length);
            out.write(bytes);
        } catch (Exception e) {
            System.err.println("Failed to answer " + path + ": " + e);
        }
    }

    private static String readJvm(String operation, Map<String, String> query) {
        String url = "service:jmx:rmi:///jndi/rmi://" + query.get("host") + ":" + query.get("port") + "/jmxrmi";
        try (JMXConnector connector = JMXConnectorFactory.connect(new JMXServiceURL(url))) {
            MBeanServerConnection connection = connector.getMBeanServerConnection();
            switch (operation) {
                case "heapsize": {
                    CompositeData heap = (CompositeData) connection.getAttribute(new ObjectName("java.lang:type=Memory"), "HeapMemoryUsage");
                    Map<String, Object> data = new LinkedHashMap<>();
                    data.put("Init", heap.get("init"));
                    data.put("Committed", heap.get("committed"));
                    data.put("Max", heap.get("max"));
                    data.put("Used", heap.get("used"));
                    return items(toJson(data));
                }
                case "cpuusage":
                    return items(toJson(attributes(connection, new ObjectName("java.lang:type=OperatingSystem"),
                            "AvailableProcessors", "ProcessCpuTime", "ProcessCpuLoad")));
                case "all": {
                    ObjectName bean = new ObjectName(query.getOrDefault("bean", ""));
                    MBeanAttributeInfo[] infos = connection.getMBeanInfo(bean).getAttributes();
                    String[] names = new String[infos.length];
                    for (int i = 0; i < infos.length; i++) {
                        names[i] = infos[i].getName();
                    }
                    return items(toJson(attributes(connection, bean, names)));
                }
                default:
                    return error("JMX-400", "Unknown operation", "The gateway has no operation named " + operation);
            }
        } catch (InstanceNotFoundException e) {
            return error("JMX-404", "Bean not found", "The bean " + e.getMessage() + " does not exist in the JVM at " + url);
        } catch (Exception e) {
            return error("JMX-503", "JMX connection failed", "Could not read the JVM at " + url + ": " + e);
        }
    }

    /** The named attributes whose values are numbers, booleans or strings; others are left out. */
    private static Map<String, Object> attributes(MBeanServerConnection connection, ObjectName bean, String... names) throws Exception {
        Map<String, Object> data = new LinkedHashMap<>();
        for (Object item : connection.getAttributes(bean, names)) {
            Attribute attribute = (Attribute) item;
            Object value = attribute.getValue();
            boolean finite = !(value instanceof Double || value instanceof Float) || Double.isFinite(((Number) value).doubleValue());
            if ((value instanceof Number && finite) || value instanceof Boolean || value instanceof String) {
                data.put(attribute.getName(), value);
            }
        }
        return data;
    }

    private static String items(String data) {
        return "{\"Collection\":{\"Version\":\"1.0.0\",\"Items\":[{\"Data\":" + data + "}],\"Error\":null}}";
    }

    private static String error(String code, String title, String message) {
        return "{\"Collection\":{\"Version\":\"1.0.0\",\"Items\":[],\"Error\":{\"Code\":" + quote(code)
                + ",\"Title\":" + quote(title) + ",\"Message\":" + quote(message) + "}}}";
    }

    private static String toJson(Map<String, Object> data) {
        StringBuilder json = new StringBuilder("{");
        for (Map.Entry<String, Object> entry : data.entrySet()) {
            if (json.length() > 1) {
                json.append(',');
            }
            Object value = entry.getValue();
            json.append(quote(entry.getKey())).append(':').append(value instanceof String ? quote((String) value) : String.valueOf(value));
        }
        return json.append('}').toString();
    }

    private static String quote(String text) {
        StringBuilder quoted = new StringBuilder("\"");
        for (char c : text.toCharArray()) {
            if (c == '"' || c == '\\') {
                quoted.append('\\').append(c);
            } else if (c < 0x20) {
                quoted.append(String.format("\\u%04x", (int) c));
            } else {
                quoted.append(c);
            }
        }
        return quoted.append('"').toString();
    }

    private static Map<String, String> parseQuery(String rawQuery) {
        Map<String, String> query = new HashMap<>();
        if (rawQuery != null) {
            for (String pair : rawQuery.split("&")) {
                int equals = pair.indexOf('=');
                if (equals > 0) {
                    query.put(pair.substring(0, equals), URLDecoder.decode(pair.substring(equals + 1), StandardCharsets.UTF_8));
                }
            }
        }
        return query;
    }
}

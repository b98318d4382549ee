/*
 * Test fixtures that start the agent in-process and stand up fake JMX gateways for it to poll. A
 * test builds a SettingsModel with Settings, Host and AfterDownGateway, constructs an AgentHost
 * with it, and then calls the service through Client or GetJson. FakeGateway answers each gateway
 * call from a function the test supplies, and Figures, Data, Error and NotJson are ready-made
 * answers. Every AgentHost writes the same Settings.json and clears a shared cache, and some tests
 * set a process-wide environment variable, so the assembly attribute makes the tests run one at a
 * time.
 */
using LazyCache;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Hosting;
using MonitoringAgent.JMX.App.Models.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MonitoringAgent.JMX.App.Tests
{
    /// <summary>
    /// Runs the service in-process as Program and Startup join it, outside Development, on a
    /// Settings.json written for the test.
    /// </summary>
    public sealed class AgentHost : WebApplicationFactory<Program>
    {
        public const string ApiKey = "YOUR_API_KEY";
        public static readonly string SettingsPath = Path.Combine(AppContext.BaseDirectory, "Settings.json");

        public AgentHost(SettingsModel settings)
        {
            // This runs in the constructor, before any client exists, because the factory builds
            // the host only on the first CreateClient call; that way the host starts on these
            // settings.
            File.WriteAllText(SettingsPath, JsonConvert.SerializeObject(settings));
            // api/Source is cached in a cache that every controller instance shares.
            new CachingService().Remove("api/Source");
        }

        /// <summary>
        /// Without this override the factory would run the host in its default Development
        /// environment.
        /// </summary>
        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseEnvironment("Production");
        }

        public HttpClient Client(string apiKey = ApiKey)
        {
            // Redirects are not followed, so a test sees the 302 from "/" itself and not the
            // Swagger page it points to.
            HttpClient client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            // A null key sends no X-ApiKey header at all, which is how tests make unauthenticated
            // calls; any other value, even a wrong one, is sent as it is.
            if (apiKey != null)
            {
                client.DefaultRequestHeaders.Add("X-ApiKey", apiKey);
            }
            return client;
        }

        public async Task<JObject> GetJson(string url)
        {
            // This always uses the default key. EnsureSuccessStatusCode throws on any non-2xx
            // answer, so a refused or failing call ends the test here instead of parsing an error
            // body.
            HttpResponseMessage response = await Client().GetAsync(url);
            response.EnsureSuccessStatusCode();
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        public static StringContent Json(object body)
        {
            // A string argument is serialized again, so it travels as a JSON string literal; the
            // configuration PUT tests send their settings this way.
            return new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        }

        public static SettingsModel Settings(string apiUrl, params JmxHosts[] hosts)
        {
            // Builds one enabled configuration named "Gw" with the given hosts in order; the
            // source tests see that name in application names such as "Gw / H1". With no hosts the
            // list is empty.
            return new SettingsModel
            {
                Environment = "Test",
                Version = "1.0.0",
                CultureInfo = "en-US",
                Jmxs = new List<JmxSettings> { new JmxSettings { Enable = true, Name = "Gw", ApiUrl = apiUrl, Hosts = hosts.ToList() } }
            };
        }

        /// <summary>
        /// Puts first a gateway named "Down", where nothing listens, with host H1.
        /// </summary>
        public static SettingsModel AfterDownGateway(SettingsModel settings)
        {
            // Only the configuration of this throwaway model is kept. The settings passed in are
            // changed in place and returned, so the call can wrap a Settings(...) call directly.
            JmxSettings down = Settings("127.0.0.1:1", Host("H1", 1)).Jmxs[0];
            down.Name = "Down";
            settings.Jmxs.Insert(0, down);
            return settings;
        }

        /// <summary>
        /// Heap thresholds 80/90 and CPU thresholds 50/90.
        /// </summary>
        public static JmxHosts Host(string name, int port, bool enable = true)
        {
            // With these thresholds Figures rates a host as a CPU warning and a heap error. A load
            // of 0.75 gives 75, which is at least 50 but under 90, and 950 of 1000 gives 95 %,
            // which is at least 90.
            return new JmxHosts
            {
                Enable = enable,
                Name = name,
                Host = "127.0.0.1",
                Port = port,
                HeapSize = new JmxHeapSizeSettings { Enable = true, WarningThresholdInPercentage = 80, ErrorThresholdInPercentage = 90 },
                CpuUsage = new JmxCpuUSageSettings { Enable = true, WarningThreshold = 50, ErrorThreshold = 90 }
            };
        }
    }

    /// <summary>
    /// A JMX API gateway served on loopback; answer(operation, port, bean) gives the whole
    /// Collection+JSON body.
    /// </summary>
    public sealed class FakeGateway : IAsyncDisposable
    {
        private readonly WebApplication _app;

        public FakeGateway(Func<string, int, string, string> answer)
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            // Port 0 lets the OS choose a free port, so gateways started by different tests don't
            // collide.
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            _app = builder.Build();
            // This is a catch-all route. The operation is the last path segment, the port comes
            // from the port query value (0 when it is absent), and bean is the query's string
            // value.
            _app.MapGet("/{**path}", (HttpContext c) => Results.Content(
                answer(c.Request.Path.Value.Split('/').Last(), int.Parse(c.Request.Query["port"].FirstOrDefault() ?? "0"), c.Request.Query["bean"]),
                "application/json"));
            _app.Start();
            ApiUrl = new Uri(_app.Urls.First()).Authority;
        }

        public string ApiUrl { get; }

        public static string Data(object data)
        {
            // Wraps one value as the data of the only item.
            return JsonConvert.SerializeObject(new { Collection = new { Items = new[] { new { Data = data } } } });
        }

        public static string Error(string message)
        {
            // Returns no items and an error object, so the caller receives the given message
            // instead of figures.
            return JsonConvert.SerializeObject(new { Collection = new { Items = new object[0], Error = new { Code = "JMX-503", Title = "Failed", Message = message } } });
        }

        /// <summary>
        /// Live-looking figures: heap 95 % used of max, CPU load 75 %, and the runtime and OS beans.
        /// </summary>
        public static string Figures(string operation, int port, string bean)
        {
            // Matching is on the operation first, so the bean check applies only to other
            // operations; anything else, such as the OS bean, gets the OS figures. The runtime
            // uptime of 252000 ms is 4 min 12 sec.
            return operation switch
            {
                "isalive" => Data(true),
                "heapsize" => Data(new { Init = 100, Committed = 500, Max = 1000, Used = 950 }),
                "cpuusage" => Data(new { AvailableProcessors = 4, ProcessCpuTime = 7000, ProcessCpuLoad = 0.75 }),
                _ when bean == "java.lang:type=Runtime" => Data(new { VmName = "Test VM", Uptime = 252000, StartTime = 0L }),
                _ => Data(new { Name = "TestOS", Arch = "amd64", AvailableProcessors = 4, ProcessCpuLoad = 0.25 })
            };
        }

        /// <summary>
        /// The usual figures, but a body that is not JSON for one operation on one port.
        /// </summary>
        public static Func<string, int, string, string> NotJson(int badPort, string badOperation)
        {
            // Every other port and operation pair still gets Figures, so only one metric of one
            // host breaks.
            return (operation, port, bean) => port == badPort && operation == badOperation ? "not json" : Figures(operation, port, bean);
        }

        public ValueTask DisposeAsync()
        {
            // Stops the web app and releases its port; the tests reach this through await using.
            return _app.DisposeAsync();
        }
    }
}

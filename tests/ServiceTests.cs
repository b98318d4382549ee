using MonitoringAgent.JMX.App.Models.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xunit;

namespace MonitoringAgent.JMX.App.Tests
{
    public class ServiceTests
    {
        private static AgentHost Start()
        {
            return new AgentHost(AgentHost.Settings("127.0.0.1:1", AgentHost.Host("H1", 1)));
        }

        [Fact]
        public async Task IsAliveNeedsTheApiKey()
        {
            using AgentHost host = Start();

            // Both a missing header and a wrong key get 401; only the default key gets the body
            // "true".
            Assert.Equal(HttpStatusCode.Unauthorized, (await host.Client(null).GetAsync("api/IsAlive")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await host.Client("wrong").GetAsync("api/IsAlive")).StatusCode);
            Assert.Equal("true", await host.Client().GetStringAsync("api/IsAlive"));

            // The key is a setting, so a deployment that sets its own refuses the shipped one.
            Environment.SetEnvironmentVariable("ApiKey", "another key");
            // The variable is set before Start so the new host reads it into its configuration
            // when it is built. The finally block clears it so later tests get the default key
            // back.
            try
            {
                using AgentHost other = Start();
                Assert.Equal(HttpStatusCode.Unauthorized, (await other.Client().GetAsync("api/IsAlive")).StatusCode);
                Assert.Equal("true", await other.Client("another key").GetStringAsync("api/IsAlive"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("ApiKey", null);
            }
        }

        [Fact]
        public async Task StartPageLeadsToSwaggerWhichListsEveryRoute()
        {
            using AgentHost host = Start();

            // No key is sent, because the start page and the Swagger document answer without one.
            HttpResponseMessage start = await host.Client(null).GetAsync("/");
            Assert.Equal(HttpStatusCode.Redirect, start.StatusCode);
            // The 302 is visible only because Client turns off automatic redirects.
            Assert.Equal("/swagger", start.Headers.Location.ToString());

            JObject swagger = JObject.Parse(await host.Client(null).GetStringAsync("/swagger/v1/swagger.json"));
            Assert.Equal(Startup.APITITLE, (string)swagger["info"]["title"]);
            var paths = ((JObject)swagger["paths"]).Properties().Select(p => p.Name.ToLower());
            // Superset lets the document hold more routes than these, and lowercasing makes the
            // check ignore route casing.
            Assert.Superset(new[] { "/api/isalive", "/api/source", "/api/configuration", "/api/actions", "/api/exampleaction", "/api/edit", "/api/save", "/api/detailsjmxhost", "/api/diagnosticsdownload" }.ToHashSet(), paths.ToHashSet());
        }

        [Fact]
        public async Task ConfigurationAnswersTheSettingsAndTheirForm()
        {
            using AgentHost host = Start();

            // The envelope's property names are lowercase. Settings and schema are JSON text
            // inside strings and are parsed again below, and the settings inside keep their own
            // names, such as Jmxs.
            JObject data = (JObject)(await host.GetJson("api/configuration"))["collection"]["items"][0]["data"];

            Assert.Equal("H1", (string)JObject.Parse((string)data["settings"])["Jmxs"][0]["Hosts"][0]["Name"]);
            JObject schema = JObject.Parse((string)data["schema"]);
            Assert.Equal(new[] { "tabJmx", "tabSettings" }, schema["schema"][0]["containers"].Select(c => (string)c["name"]));
            // The form's values list the available cultures, including the en-US that Settings
            // uses.
            Assert.Contains("en-US", ((JObject)schema["values"]["CultureInfoList"]).Properties().Select(p => p.Name));
        }

        [Fact]
        public async Task PutConfigurationWritesTheSettings()
        {
            using AgentHost host = Start();
            SettingsModel settings = AgentHost.Settings("127.0.0.1:2", AgentHost.Host("Changed", 2));

            // The settings are encoded twice by Json, so the body is a JSON string that holds the
            // settings.
            JObject answer = JObject.Parse(await (await host.Client().PutAsync("api/configuration", AgentHost.Json(JsonConvert.SerializeObject(settings)))).Content.ReadAsStringAsync());

            // Reading the file back from disk shows that the PUT replaced the file the host
            // started on.
            Assert.Equal("Changed", JsonConvert.DeserializeObject<SettingsModel>(File.ReadAllText(AgentHost.SettingsPath)).Jmxs[0].Hosts[0].Name);
            Assert.Contains("\"Changed\"", (string)answer["collection"]["items"][0]["data"]["settings"]);
        }

        [Theory]
        [InlineData("WIN-001")]
        [InlineData("WIN-002")]
        public async Task PutConfigurationRefusesDuplicateNames(string code)
        {
            using AgentHost host = Start();
            string before = File.ReadAllText(AgentHost.SettingsPath);
            // For WIN-002, hosts A and a collide within one configuration. For WIN-001 the hosts
            // differ, but a second configuration is added, and Settings names it Gw as well.
            SettingsModel settings = AgentHost.Settings("127.0.0.1:2", AgentHost.Host("A", 2), AgentHost.Host(code == "WIN-002" ? "a" : "B", 3));
            if (code == "WIN-001")
            {
                settings.Jmxs.Add(AgentHost.Settings("127.0.0.1:2", AgentHost.Host("C", 4)).Jmxs[0]);
            }

            HttpResponseMessage response = await host.Client().PutAsync("api/configuration", AgentHost.Json(JsonConvert.SerializeObject(settings)));

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal(code, (string)JObject.Parse(await response.Content.ReadAsStringAsync())["collection"]["items"][0]["data"]["code"]);
            // A refused PUT leaves the file exactly as it was before.
            Assert.Equal(before, File.ReadAllText(AgentHost.SettingsPath));
        }

        [Theory]
        [InlineData("Host", "DetailsJmxHost")]
        [InlineData("Memory", "Edit")]
        [InlineData("CPU", "Edit")]
        [InlineData("Nodinite Agent", null)]
        public async Task ActionsAreOfferedPerCategory(string filter, string action)
        {
            using AgentHost host = Start();

            // The filter is a category name from the source. Host offers DetailsJmxHost, Memory
            // and CPU offer Edit, and the agent's own category offers nothing.
            var names = (await host.GetJson("api/actions?filter=" + filter))["collection"]["items"].Select(i => (string)i["data"]["name"]);

            Assert.Equal(action == null ? new string[0] : new[] { action }, names);
        }

        [Fact]
        public async Task DiagnosticsZipHoldsTheSettingsAndTheLog()
        {
            using AgentHost host = Start();

            // Newtonsoft converts the base64 string in content back into the zip bytes.
            byte[] zip = (byte[])(await host.GetJson("api/diagnosticsdownload"))["collection"]["items"][0]["data"]["content"];

            // Entries are matched by file name only.
            var entries = new ZipArchive(new MemoryStream(zip)).Entries.Select(e => e.Name).ToList();
            Assert.Contains("Settings.json", entries);
            Assert.Contains(entries, e => e.EndsWith(".log"));
        }

        [Fact]
        public async Task RepeatedGetWithTheETagIsNotModified()
        {
            using AgentHost host = Start();
            HttpClient client = host.Client();
            // The first answer carries an ETag; sending it back in If-None-Match must give a 304
            // with an empty body.
            EntityTagHeaderValue etag = (await client.GetAsync("api/IsAlive")).Headers.ETag;

            client.DefaultRequestHeaders.IfNoneMatch.Add(etag);
            HttpResponseMessage again = await client.GetAsync("api/IsAlive");

            Assert.Equal(HttpStatusCode.NotModified, again.StatusCode);
            Assert.Empty(await again.Content.ReadAsByteArrayAsync());
        }
    }
}

/*
 * Drives the agent's action routes end to end. Each test starts an AgentHost from settings with
 * one JMX host named H1, calls a route, and checks either the HTML in the answer's first rendered
 * template or the settings file that save writes. Start raises H1's CPU warning threshold to 33,
 * which is why the CPU row of the edit test expects 33. Application holds the URL-encoded
 * application name "Gw / H1".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MonitoringAgent.JMX.App.Models.Configuration;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace MonitoringAgent.JMX.App.Tests
{
    public class ActionTemplateTests
    {
        private const string Application = "applicationName=Gw%20%2F%20H1";

        private static AgentHost Start(string apiUrl = "127.0.0.1:1")
        {
            JmxHosts h1 = AgentHost.Host("H1", 1);
            h1.CpuUsage.WarningThreshold = 33;
            return new AgentHost(AgentHost.Settings(apiUrl, h1));
        }

        /// <summary>
        /// Reads collection.template.data[0]; an answer without a template makes this throw, which
        /// fails the test.
        /// </summary>
        private static string Template(JObject answer)
        {
            return (string)answer["collection"]["template"]["data"][0];
        }

        [Fact]
        public async Task ExampleActionAnswersTheExecuteTemplate()
        {
            using AgentHost host = Start();

            Assert.Contains("Success", Template(await host.GetJson("api/exampleaction")));
        }

        [Theory]
        [InlineData("Memory", "80", "90")]
        [InlineData("CPU", "33", "90")]
        public async Task EditAnswersTheHostsThresholds(string category, string warning, string error)
        {
            using AgentHost host = Start();

            // The category chooses which of H1's thresholds the edit form shows.
            string html = Template(await host.GetJson($"api/edit?resourceName=R&categoryName={category}&{Application}"));

            // The match is on the exact rendered attribute text, so changing attribute order or
            // spacing in the view breaks these asserts.
            Assert.Contains($"name=\"WarningThreshold\" type=\"number\" class=\"form-control\" value=\"{warning}\"", html);
            Assert.Contains($"name=\"ErrorThreshold\" type=\"number\" class=\"form-control\" value=\"{error}\"", html);
        }

        [Fact]
        public async Task EditOfAnUnknownApplicationAnswersTheError()
        {
            using AgentHost host = Start();

            // An unknown application still yields a rendered template, which carries the error
            // text.
            string html = Template(await host.GetJson("api/edit?resourceName=R&categoryName=CPU&applicationName=Gw%20%2F%20Nobody"));

            Assert.Contains("No jmx instances matches", html);
        }

        [Fact]
        public async Task SaveWritesTheThresholds()
        {
            using AgentHost host = Start();
            // Data is a JSON string inside the JSON body; the assert below expects its 77 and 97
            // as the heap size warning and error percentages.
            var request = new { ResourceName = "Heap Size", CategoryName = "Memory", ApplicationName = "Gw / H1", Data = "{\"ErrorThreshold\":97,\"WarningThreshold\":77}" };

            HttpResponseMessage response = await host.Client().PostAsync("api/save", AgentHost.Json(request));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The file is read back from disk, so the test proves the thresholds were persisted
            // and not just answered.
            JmxHeapSizeSettings saved = JsonConvert.DeserializeObject<SettingsModel>(File.ReadAllText(AgentHost.SettingsPath)).Jmxs[0].Hosts[0].HeapSize;
            Assert.Equal((77, 97), (saved.WarningThresholdInPercentage, saved.ErrorThresholdInPercentage));
        }

        [Fact]
        public async Task SaveWithoutDataAnswersTheErrorPage()
        {
            using AgentHost host = Start();

            HttpResponseMessage response = await host.Client().PostAsync("api/save", AgentHost.Json(new { ResourceName = "Heap Size", CategoryName = "Memory", ApplicationName = "Gw / H1" }));

            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("An error occurred while processing your request.", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task DetailsShowTheFiguresTheGatewayServed()
        {
            // Using declarations are disposed in reverse order, so the host stops before the fake
            // gateway does.
            await using var gateway = new FakeGateway(FakeGateway.Figures);
            using AgentHost host = Start(gateway.ApiUrl);

            JObject answer = await host.GetJson($"api/detailsjmxhost?resourceName=H1&categoryName=Host&{Application}");

            string html = Template(answer);
            Assert.Contains("value=\"Test VM\"", html);
            Assert.Contains("value=\"4 min 12 sec\"", html);
            Assert.Contains("value=\"TestOS \"", html);
            // Besides the HTML, the raw item data must carry the process CPU load as 25.0.
            Assert.Equal(25.0, (double)answer["collection"]["items"][0]["data"]["operatingSystem"]["processCpuLoad"]);
        }
    }
}

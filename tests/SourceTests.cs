using Newtonsoft.Json.Linq;
using Nodinite.Libraries.Contracts.MonitoringAgent.Pull;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace MonitoringAgent.JMX.App.Tests
{
    public class SourceTests
    {
        [Fact]
        public async Task SourceRatesEachEnabledHostFromTheGatewayFigures()
        {
            // Port 2 answers the heap size with an error, which also leaves its CPU unrated; the
            // other calls give the usual figures.
            await using var gateway = new FakeGateway((operation, port, bean) =>
                port == 2 && operation == "heapsize" ? FakeGateway.Error("heap bean unreadable") : FakeGateway.Figures(operation, port, bean));
            using var host = new AgentHost(AgentHost.Settings(gateway.ApiUrl, AgentHost.Host("H1", 1), AgentHost.Host("H2", 2), AgentHost.Host("Off", 3, enable: false)));

            JObject source = await host.GetJson("api/Source");

            Assert.Equal(new[] { "Nodinite Agent", "Memory", "CPU", "Host" }, source["categories"].Select(c => (string)c["name"]));
            Assert.Equal(new[] { "Gw / H1", "Gw / H2" }, source["applications"].Select(a => (string)a["name"]));
            var resources = source["resources"].ToList();
            Assert.Equal(new[] { "H1 [Application Host]", "CPU Usage", "Heap Size", "H2 [Application Host]", "CPU Usage", "Heap Size" }, resources.Select(r => (string)r["name"]));
            Assert.Equal(new[] { ResourceStatusCode.None, ResourceStatusCode.Warning, ResourceStatusCode.Error, ResourceStatusCode.None, ResourceStatusCode.None, ResourceStatusCode.Unavailable },
                resources.Select(r => (ResourceStatusCode)(int)r["statusCode"]));
            Assert.Contains("heap bean unreadable", (string)resources[5]["logText"]);
        }

        [Fact]
        public async Task SourceMarksTheHostUnavailableWhenTheGatewayIsDown()
        {
            using var host = new AgentHost(AgentHost.Settings("127.0.0.1:1", AgentHost.Host("H1", 1)));

            JObject source = await host.GetJson("api/Source");

            Assert.All(source["resources"], r => Assert.Equal(ResourceStatusCode.Unavailable, (ResourceStatusCode)(int)r["statusCode"]));
            Assert.Equal(3, source["resources"].Count());
        }
    }
}

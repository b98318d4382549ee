/*
 * End-to-end tests of api/Source. Each test starts a FakeGateway, points an AgentHost's settings
 * at it, and checks the categories, applications and resources the agent reports, in order. Each
 * enabled host yields a host resource followed by CPU Usage and Heap Size, and the agent's own
 * resource comes last.
 */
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
            // Port 2 answers the heap size with an error and port 4 the CPU load, which leaves the
            // other metric of that host rated; the other calls give the usual figures.
            await using var gateway = new FakeGateway((operation, port, bean) =>
                (port, operation) is (2, "heapsize") or (4, "cpuusage") ? FakeGateway.Error("bean unreadable") : FakeGateway.Figures(operation, port, bean));
            // Off is disabled, so it appears in neither applications nor resources.
            using var host = new AgentHost(AgentHost.Settings(gateway.ApiUrl, AgentHost.Host("H1", 1), AgentHost.Host("H2", 2), AgentHost.Host("Off", 3, enable: false), AgentHost.Host("H4", 4)));

            JObject source = await host.GetJson("api/Source");

            Assert.Equal(new[] { "Nodinite Agent", "Memory", "CPU", "Host" }, source["categories"].Select(c => (string)c["name"]));
            Assert.Equal(new[] { "Gw / H1", "Gw / H2", "Gw / H4" }, source["applications"].Select(a => (string)a["name"]));
            var resources = source["resources"].ToList();
            Assert.Equal(new[] { "H1 [Application Host]", "CPU Usage", "Heap Size", "H2 [Application Host]", "CPU Usage", "Heap Size", "H4 [Application Host]", "CPU Usage", "Heap Size", "Nodinite JMX Agent [Test]" }, resources.Select(r => (string)r["name"]));
            // H1 gives a CPU Warning (75 %) and a heap Error (95 %). H2's failed heap call makes
            // its Heap Size Unavailable while its CPU stays at Warning. H4's failed CPU call makes
            // its CPU Usage Unavailable while its heap stays at Error.
            Assert.Equal(new[] { ResourceStatusCode.None, ResourceStatusCode.Warning, ResourceStatusCode.Error, ResourceStatusCode.None, ResourceStatusCode.Warning, ResourceStatusCode.Unavailable, ResourceStatusCode.None, ResourceStatusCode.Unavailable, ResourceStatusCode.Error, ResourceStatusCode.None },
                resources.Select(r => (ResourceStatusCode)(int)r["statusCode"]));
            // Index 5 is H2's Heap Size, whose log text carries the gateway's error message.
            Assert.Contains("bean unreadable", (string)resources[5]["logText"]);
        }

        [Fact]
        public async Task SourceMarksOnlyTheHostsOfAFailedGatewayOrPollUnavailable()
        {
            // Gateway "Down" cannot be reached, and H3's CPU load answer is not JSON.
            await using var gateway = new FakeGateway(FakeGateway.NotJson(3, "cpuusage"));
            using var host = new AgentHost(AgentHost.AfterDownGateway(AgentHost.Settings(gateway.ApiUrl, AgentHost.Host("H2", 2), AgentHost.Host("H3", 3))));

            JObject source = await host.GetJson("api/Source");

            // Down's host H1 and Gw's H3 are Unavailable on all three resources, even though H3
            // failed only its CPU call; H2, between them, is rated as usual, and the agent
            // resource stays None.
            Assert.Equal(new[] { ResourceStatusCode.Unavailable, ResourceStatusCode.Unavailable, ResourceStatusCode.Unavailable, ResourceStatusCode.None, ResourceStatusCode.Warning, ResourceStatusCode.Error, ResourceStatusCode.Unavailable, ResourceStatusCode.Unavailable, ResourceStatusCode.Unavailable, ResourceStatusCode.None },
                source["resources"].Select(r => (ResourceStatusCode)(int)r["statusCode"]));
        }
    }
}

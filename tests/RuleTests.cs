/*
 * Unit tests that call the agent's helpers and models directly, without a web host. They cover
 * settings validation, splitting application names, percentage and threshold rating of heap and
 * CPU readings, the state holder's store and its Sync against gateways, and date and time
 * formatting. Thresholds come from AgentHost.Host (CPU 50/90, heap 80/90), so each band case sits
 * on or just below a boundary. Only the Sync test needs the network, which a FakeGateway serves.
 */
using IBSS.Models.Generic.Api.Collection_Json;
using Microsoft.Extensions.Logging.Abstractions;
using MonitoringAgent.JMX.App.ApiControllers;
using MonitoringAgent.JMX.App.Helpers;
using MonitoringAgent.JMX.App.Models.Configuration;
using MonitoringAgent.JMX.App.Models.JMX;
using Newtonsoft.Json;
using Nodinite.Agent.Core.Services;
using Nodinite.Libraries.Contracts.MonitoringAgent.Pull;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace MonitoringAgent.JMX.App.Tests
{
    public class RuleTests
    {
        [Fact]
        public void ValidationSkipsBlankNamesAndReportsEachConfigurationWithDuplicateHosts()
        {
            // This configuration has two hosts with empty names; blank host names are not
            // compared, so on its own it raises no error.
            SettingsModel settings = AgentHost.Settings("gw", AgentHost.Host("", 1), AgentHost.Host("", 2));
            settings.Jmxs.Add(AgentHost.Settings("gw", AgentHost.Host("X", 1), AgentHost.Host("x", 2)).Jmxs[0]);
            settings.Jmxs.Add(AgentHost.Settings("gw", AgentHost.Host("Y", 1), AgentHost.Host("Y", 2)).Jmxs[0]);
            // The first two configurations now share the empty name, and no
            // duplicate-configuration error follows. The second configuration still reports its
            // hosts X and x, so host names are compared without regard to case.
            settings.Jmxs[0].Name = settings.Jmxs[1].Name = "";
            settings.Jmxs[2].Name = "Other";

            Assert.False(settings.IsValidConfiguration(out List<Error> errors));

            // Two errors come back: one for the blank-named configuration and one for "Other",
            // whose hosts Y and Y repeat exactly.
            Assert.Equal(new[] { "WIN-002", "WIN-002" }, errors.Select(e => e.Code));
            Assert.Contains("'Other'", errors[1].Message);
            Assert.True(AgentHost.Settings("gw", AgentHost.Host("", 1), AgentHost.Host("", 2)).IsValidConfiguration(out errors));
            // A configuration whose JSON has no Hosts property is also valid.
            Assert.True(JsonConvert.DeserializeObject<SettingsModel>("{\"Jmxs\":[{\"Name\":\"No hosts\"}]}").IsValidConfiguration(out errors));
        }

        [Theory]
        [InlineData("Gw / H1", "Gw", "H1")]
        [InlineData("a/b/c", "a", "b")]
        [InlineData("NoSlash", "", "")]
        [InlineData(null, "", "")]
        public void ApplicationNameSplitsIntoConfigurationAndHost(string applicationName, string jmxName, string hostName)
        {
            // In the cases above, "Gw / H1" splits on '/' and each part is trimmed; "a/b/c" keeps
            // only the first two parts; with no slash, or on null, both outputs are empty.
            ActionsHelper.GetResourceNameDetails(applicationName, out string jmx, out string host);

            Assert.Equal((jmxName, hostName), (jmx, host));
        }

        [Fact]
        public void StatePercentagesRoundAndGuardAgainstNoMax()
        {
            var state = new NodiniteJmxState("k");
            state.Heapsizes.Add(new Heapsize { Committed = 1000, Max = 3000, Used = 2000 });
            state.CpuUsages.AddRange(new[] { new CpuUsage { ProcessCpuLoad = 0.5 }, new CpuUsage { ProcessCpuLoad = -1 } });

            // Both results are percentages of Max rounded to whole numbers: 1000 of 3000 is 33.33,
            // which gives 33, and 2000 of 3000 is 66.67, which gives 67.
            Assert.Equal(33m, state.HeapsizeCalculateCommittedOfMax());
            Assert.Equal(67m, state.HeapsizeCalculateUsedOfMax());
            // The -1 reading adds nothing but still counts, so 0.5 over two readings is 25 %.
            Assert.Equal(25.0, state.CpuProcessLoadCalculate());

            // A Max of zero gives 0 instead of a division error.
            state.Heapsizes[0].Max = 0;
            Assert.Equal(0m, state.HeapsizeCalculateUsedOfMax());
        }

        [Theory]
        [InlineData(0.499, ResourceStatusCode.None)]
        [InlineData(0.5, ResourceStatusCode.Warning)]
        [InlineData(0.9, ResourceStatusCode.Error)]
        public void CpuBandsStartAtTheirThresholds(double load, ResourceStatusCode expected)
        {
            var state = new NodiniteJmxState("k");
            state.CpuUsages.Add(new CpuUsage { ProcessCpuLoad = load });
            var resource = new Resource();

            // Load is a fraction: 0.499 is 49.9 %, below the warning threshold of 50; 0.5 is
            // exactly 50 and already a Warning; 0.9 is exactly the error threshold of 90. Both
            // bounds are inclusive.
            SourceHelper.EvaluateCpuUsage(AgentHost.Host("H", 1), state, resource, NullLogger<SourceController>.Instance);

            Assert.Equal(expected, resource.StatusCode);
        }

        [Theory]
        [InlineData(790, ResourceStatusCode.None)]
        [InlineData(800, ResourceStatusCode.Warning)]
        [InlineData(900, ResourceStatusCode.Error)]
        public void HeapBandsStartAtTheirThresholds(long used, ResourceStatusCode expected)
        {
            var state = new NodiniteJmxState("k");
            state.Heapsizes.Add(new Heapsize { Max = 1000, Used = used });
            var resource = new Resource();

            // Used is measured against a Max of 1000: 790 is 79 %, 800 hits the warning threshold
            // of 80 and 900 the error threshold of 90, each inclusive.
            SourceHelper.EvaluateHeapSize(AgentHost.Host("H", 1), state, resource, NullLogger<SourceController>.Instance);

            Assert.Equal(expected, resource.StatusCode);
        }

        [Fact]
        public void StateHolderKeepsTheNewestReadingAndErrorsPerHost()
        {
            // AddOrUpdate needs none of the constructor's dependencies, so nulls are enough here.
            var holder = new NodiniteJmxStateHolder(null, null, null);
            holder.AddOrUpdate(new NodiniteJmxState("k"), "k", new Heapsize { Used = 1 }, new CpuUsage { ProcessCpuLoad = 0.1 });
            var second = new NodiniteJmxState("k");
            second.Errors.Add("cpuUsageError", new Error { Message = "down" });

            // The same key is used again. The stored state ends up with only this call's heap
            // reading and no CPU reading, and it carries the errors of the second state.
            holder.AddOrUpdate(second, "k", new Heapsize { Used = 2 });

            NodiniteJmxState state = Assert.Single(holder.Jmxs).Value;
            Assert.Equal(2, Assert.Single(state.Heapsizes).Used);
            Assert.Empty(state.CpuUsages);
            Assert.Equal("down", state.Errors["cpuUsageError"].Message);
        }

        [Fact]
        public async Task StateHolderSkipsAFailedGatewayAndDropsTheReadingsOfAFailedHost()
        {
            // The first gateway cannot be reached; on the second, host Bad answers its heap size
            // with a body that is not JSON.
            await using var gateway = new FakeGateway(FakeGateway.NotJson(2, "heapsize"));
            SettingsModel settings = AgentHost.AfterDownGateway(AgentHost.Settings(gateway.ApiUrl, AgentHost.Host("Bad", 2), AgentHost.Host("Good", 1)));
            // The holder reads its gateways from a settings service backed by its own temp file;
            // the middle argument stays null.
            var holder = new NodiniteJmxStateHolder(Service(settings), null, NullLogger<NodiniteJmxStateHolder>.Instance);
            // A stale entry for the host that will fail, so the test can show that Sync removes
            // it.
            holder.AddOrUpdate(new NodiniteJmxState("Gw/Bad"), "Gw/Bad", new Heapsize { Used = 1 });

            // Down fails and leaves no entry for its host H1, but Gw is still polled; there Bad's
            // non-JSON heap answer drops its entry, and Good is stored.
            holder.Sync();

            Assert.Equal("Gw/Good", Assert.Single(holder.Jmxs).Key);
        }

        [Fact]
        public void DateTimesKeepTheirOffset()
        {
            var time = new DateTimeOffset(2026, 1, 2, 12, 0, 0, TimeSpan.FromHours(2));
            ISettingsService<SettingsModel> settings = Service(AgentHost.Settings("gw"));

            // The same instant, given once as Unix milliseconds and once as a DateTimeOffset at
            // +02:00, must format to the same text.
            Assert.Equal(ViewsHelper.GetFormattedDateTime(time.ToUnixTimeMilliseconds(), settings), ViewsHelper.FormattedDateTime(time, settings));
        }

        private static ISettingsService<SettingsModel> Service(SettingsModel settings)
        {
            // A fresh temp file for each call keeps these settings apart from the Settings.json
            // that AgentHost writes.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, JsonConvert.SerializeObject(settings));
            return new SettingsService<SettingsModel>(path);
        }

        [Fact]
        public void TimeSpansShowTheLargestUnitAndTheNext()
        {
            // 252 400 ms is 4 min 12.4 s; only minutes and seconds are shown, and the 400 ms is
            // dropped.
            Assert.Equal("4 min 12 sec", ViewsHelper.FormattedTimeSpan(252_400));
            // The input is 365 days, 21 hours and 59 seconds. Only the two largest units are
            // shown, the seconds are dropped, and days are not folded into a larger unit.
            Assert.Equal("365 days 21 hours", ViewsHelper.FormattedTimeSpan((365L * 24 + 21) * 3_600_000 + 59_000));
        }
    }
}

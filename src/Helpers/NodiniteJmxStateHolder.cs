/*
 * Keeps the JMX state for every configured gateway's hosts in memory and refreshes it on each
 * Sync. Sync checks each gateway's liveness, then for each host requests heap, CPU and VM summary
 * readings. It records errors carried in the replies, converts the replies to models and stores
 * them under "gateway/host" through AddOrUpdate. A host whose fetch throws is removed.
 */
using IBSS.Models.Generic.Api.Collection_Json;
using Microsoft.Extensions.Logging;
using MonitoringAgent.JMX.App.Helpers;
using MonitoringAgent.JMX.App.Models;
using MonitoringAgent.JMX.App.Models.Configuration;
using MonitoringAgent.JMX.App.Models.JMX;
using Nodinite.Agent.Core.Services;
using Nodinite.Agent.Core.WorkerItems;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MonitoringAgent.JMX.App.Helpers
{
    public class NodiniteJmxStateHolder
    {
        private readonly ILogger<NodiniteJmxStateHolder> _logger;
        private readonly ISettingsService<SettingsModel> _settingsService;
        private readonly IBackgroundTaskQueue _taskQueue;
        /// <summary>
        /// With a maximum of one, each Update keeps only the newest reading per list, so the
        /// averages in NodiniteJmxState reduce to that single reading.
        /// </summary>
        private int _maxSizeOfValues = 1;
        /// <summary>
        /// Keyed by "gateway name/host name", as built in GetJMXDetailsFromApiGateWay.
        /// </summary>
        public Dictionary<string, NodiniteJmxState> Jmxs { get; set; }

        public NodiniteJmxStateHolder(ISettingsService<SettingsModel> settingsService, IBackgroundTaskQueue taskQueue, ILogger<NodiniteJmxStateHolder> logger)
        {
            this._logger = logger;
            this._taskQueue = taskQueue;
            _settingsService = settingsService;
            Jmxs = new Dictionary<string, NodiniteJmxState>();
        }

        /// <summary>
        /// Replaces the state's lists with single-item lists for the readings given, then stores
        /// it. Dictionary.Add throws on an existing name, which AddOrUpdate avoids by checking
        /// first.
        /// </summary>
        public void Add(NodiniteJmxState state, string name, Heapsize heapsize = null, CpuUsage cpuUsage = null, RunTimeVMSummary runTimeVMSummary = null)
        {
            if (heapsize != null)
            {
                state.Heapsizes = new List<Heapsize>()
                {
                    heapsize
                };
            }
            if (cpuUsage != null)
            {
                state.CpuUsages = new List<CpuUsage>
                {
                    cpuUsage
                };
            }
            if (runTimeVMSummary != null)
            {
                state.RunTimeVMSummaryUsages = runTimeVMSummary;
            }

            Jmxs.Add(name, state);
        }


        /// <summary>
        /// Appends each reading and drops the oldest once a list exceeds the maximum. A null
        /// reading clears that list instead, so a host with CPU polling disabled keeps no CPU
        /// readings and a calculated load of 0. The VM summary is only replaced, never cleared.
        /// </summary>
        public void Update(NodiniteJmxState jmx, string name, Heapsize heapsize = null, CpuUsage cpuUsage = null, RunTimeVMSummary runTimeVMSummary = null, Dictionary<string, Error> errors = null)
        {
            if (heapsize != null)
            {
                jmx.Heapsizes.Add(heapsize);
                // With a maximum of 1: [a] plus b gives [a, b], whose count 2 equals 1 + 1, and
                // Skip(1) leaves [b].
                if (jmx.Heapsizes.Count == _maxSizeOfValues + 1)
                {
                    jmx.Heapsizes = jmx.Heapsizes.Skip(1).ToList();
                }
            }
            else if (jmx.Heapsizes != null)
            {
                jmx.Heapsizes.Clear();
            }

            if (cpuUsage != null)
            {
                jmx.CpuUsages.Add(cpuUsage);
                if (jmx.CpuUsages.Count == _maxSizeOfValues + 1)
                {
                    jmx.CpuUsages = jmx.CpuUsages.Skip(1).ToList();
                }
            }
            else if (jmx.CpuUsages != null)
            {
                jmx.CpuUsages.Clear();
            }
            if (runTimeVMSummary != null)
            {
                jmx.RunTimeVMSummaryUsages = runTimeVMSummary;
            }
        }

        public void Delete(string name)
        {
            Jmxs.Remove(name);
        }

        /// <summary>
        /// For an existing name, the new state object is dropped except for its Errors, which
        /// replace the stored ones so errors from an earlier poll do not remain. The readings are
        /// then merged by Update. Otherwise the new state itself is stored.
        /// </summary>
        public void AddOrUpdate(NodiniteJmxState state, string name, Heapsize heapsize = null, CpuUsage cpuUsage = null, RunTimeVMSummary runTimeVMSummary = null)
        {
            if (Jmxs.TryGetValue(name, out NodiniteJmxState current))
            {
                current.Errors = state.Errors;
                Update(current, name, heapsize, cpuUsage, runTimeVMSummary);
            }
            else
            {
                Add(state, name, heapsize, cpuUsage, runTimeVMSummary);
            }
        }

        /// <summary>
        /// Polls each configured gateway and skips it when it reports an error, is not alive or
        /// cannot be reached; a host whose poll fails loses its readings.
        /// </summary>
        public void Sync()
        {
            try
            {
                foreach (JmxSettings jmxApi in _settingsService.CurrentValue.Jmxs)
                {
                    try
                    {
                        NodiniteJmxApiHelper apiHelper = new NodiniteJmxApiHelper(jmxApi.ApiUrl);

                        //Kolla först om connection emitterar IsAlive
                        bool api_is_alive = false;
                        // Blocking on Result makes each gateway check synchronous; a failure in
                        // the task surfaces as an AggregateException, which the catch below logs.
                        var isAlive = apiHelper.IsAliveAsync();
                        ApiCollection isAliveModel = isAlive.Result;
                        Error isAliveErrormodel = isAliveModel.Collection.Error;
                        List<Item> items = isAliveModel.Collection.Items;
                        if (items != null && items.Count > 0)
                        {
                            Item item = items[0];
                            // A Data value that is not a boolean throws here and is handled by the
                            // catch below like an unreachable gateway.
                            api_is_alive = (bool)item.Data;
                        }

                        if (isAliveErrormodel == null && api_is_alive)
                        {
                            foreach (JmxHosts jmxHost in jmxApi.Hosts)
                            {
                                GetJMXDetailsFromApiGateWay(jmxApi, apiHelper, jmxHost);
                            }
                        }
                        else
                            continue;
                    }
                    catch (Exception Ex)
                    {
                        // A gateway that cannot be reached or read is skipped like one that is not
                        // alive, and the next gateway is still polled.
                        _logger.LogError($"Error while checking JMX Api. API={jmxApi.Name}. Exception: " + Ex.ToString());
                    }
                }
            }
            catch (Exception)
            {
                // Only rethrows, so an exception from reading the settings or their gateway list
                // reaches the caller.
                throw;
            }
        }

        /// <summary>
        /// A fresh state is built on each poll and handed to AddOrUpdate. Any exception, including
        /// one from a host whose HeapSize or CpuUsage section is null, is logged and deletes the
        /// host's entry, so the host has no readings until a later poll succeeds.
        /// </summary>
        private void GetJMXDetailsFromApiGateWay(JmxSettings jmxApi, NodiniteJmxApiHelper apiHelper, JmxHosts jmxHost)
        {
            string jmxName = jmxApi.Name + "/" + jmxHost.Name;
            try
            {
                List<Task> tasks = new List<Task>();
                Task<ApiCollection> heapSize = null;
                Task<ApiCollection> cpuUsage = null;

                // Heap and CPU requests are sent only when enabled for the host; the VM summary is
                // always requested.
                if (jmxHost.HeapSize.Enable)
                {
                    heapSize = apiHelper.GetHeapsize(jmxHost.Host, jmxHost.Port);
                    tasks.Add(heapSize);
                }
                if (jmxHost.CpuUsage.Enable)
                {
                    cpuUsage = apiHelper.GetCpuUsage(jmxHost.Host, jmxHost.Port);
                    tasks.Add(cpuUsage);
                }
                var vmSummary = apiHelper.GetVMSummary(jmxHost.Host, jmxHost.Port);
                tasks.Add(vmSummary);

                Task.WhenAll(tasks);

                ApiCollection heapSizeResult = null;
                ApiCollection cpuUsageResult = null;
                ApiCollection VmSummaryResult = null;
                // Reading Result waits for each started request in turn before parsing; a disabled
                // metric keeps a null result and later a null model.
                if (heapSize != null)
                {
                    heapSizeResult = heapSize.Result;
                }
                if (cpuUsage != null)
                {
                    cpuUsageResult = cpuUsage.Result;
                }
                VmSummaryResult = vmSummary.Result;

                Heapsize heapsizeModel = null;
                CpuUsage cpuUsageModel = null;
                RunTimeVMSummary runTimeVMSummaryModel = null;
                NodiniteJmxState jmxState = new NodiniteJmxState(jmxName);
                // Errors are taken from the raw replies before conversion, so a reply carrying an
                // Error is still converted and its readings stored alongside the error.
                AddOrUpdateErrorsDictionary(jmxState, heapSizeResult, cpuUsageResult, VmSummaryResult);
                ParseApiCollectionsToJMXsObj(heapSizeResult, cpuUsageResult, VmSummaryResult, ref heapsizeModel, ref cpuUsageModel, ref runTimeVMSummaryModel);
                AddOrUpdate(jmxState, jmxName, heapsizeModel, cpuUsageModel, runTimeVMSummaryModel);
            }
            catch (Exception Ex)
            {
                string logString = $"Error while getting JMX details from JMX Api. API={jmxApi.Name}, Host={jmxHost.Name}. Exception: " + Ex.ToString();
                _logger.LogError(logString);
                Delete(jmxName);
            }
        }

        /// <summary>
        /// Each non-null reply is converted with ToObject; a null reply leaves its ref variable as
        /// the caller passed it, which is null.
        /// </summary>
        private static void ParseApiCollectionsToJMXsObj(ApiCollection heapSizeResult, ApiCollection cpuUsageResult, ApiCollection VmSummaryResult, ref Heapsize heapsize, ref CpuUsage cpuusage, ref RunTimeVMSummary runTimeVMSummary)
        {
            if (heapSizeResult != null)
            {
                heapsize = heapSizeResult.ToObject<Heapsize>();
            }

            if (cpuUsageResult != null)
            {
                cpuusage = cpuUsageResult.ToObject<CpuUsage>();
            }

            if (VmSummaryResult != null)
            {
                runTimeVMSummary = VmSummaryResult.ToObject<RunTimeVMSummary>();
            }
        }

        /// <summary>
        /// The state is new on every poll, so its Errors start empty and Add meets no duplicate
        /// key; each reply with an Error is stored under its own constant key.
        /// </summary>
        private void AddOrUpdateErrorsDictionary(NodiniteJmxState state, ApiCollection heapsizeModel, ApiCollection cpuusageModel, ApiCollection runTimeVMSummaryModel)
        {
            if (heapsizeModel != null && heapsizeModel.Collection.Error != null)
            {
                state.Errors.Add(Constants.HeapSizeKey, heapsizeModel.Collection.Error);
            }
            if (cpuusageModel != null && cpuusageModel.Collection.Error != null)
            {
                state.Errors.Add(Constants.CpuUsageKey, cpuusageModel.Collection.Error);
            }
            if (runTimeVMSummaryModel != null && runTimeVMSummaryModel.Collection.Error != null)
            {
                state.Errors.Add(Constants.VMSummaryKey, runTimeVMSummaryModel.Collection.Error);
            }
        }
    }
}

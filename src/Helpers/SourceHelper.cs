/*
 * Gathers JMX measurements from configured gateways into a caller-owned dictionary of per-host
 * states, then rates those states onto monitoring resources. Sync goes through each gateway and
 * checks that it is alive. For each of its hosts, GetJMXDetailsFromApiGateWay requests heap size,
 * CPU usage and a VM summary, and AddErrorsToState, ParseApiCollectionsToJMXsObj and Add build one
 * state keyed "gateway/host". A failed poll becomes an AddFailureToState entry that carries the
 * exception message under all three metric keys. The Evaluate methods read a state's Errors before
 * its measurements to set status and log text on each resource.
 */
using IBSS.Models.Generic.Api.Collection_Json;
using Microsoft.Extensions.Logging;

using MonitoringAgent.JMX.App.ApiControllers;
using MonitoringAgent.JMX.App.Models.Configuration;
using MonitoringAgent.JMX.App.Models.JMX;

using Nodinite.Agent.Core.Services;
using Nodinite.Libraries.Contracts.MonitoringAgent.Pull;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MonitoringAgent.JMX.App.Helpers
{
    public class SourceHelper
    {
        /// <summary>
        /// Builds an Application with only its id and name set.
        /// </summary>
        internal static Application CreateApplication(int applicationId, string name)
        {
            var application = new Application { ApplicationId = applicationId, Name = name };
            return application;
        }

        /// <summary>
        /// This method syncs setting and Nodinite data.
        /// </summary>
        /// <param name="jmxs"></param>
        /// <param name="_settingsService"></param>
        public static void Sync(Dictionary<string, NodiniteJmxState> jmxs, ISettingsService<SettingsModel> _settingsService)
        {
            try
            {
                // Gateways are handled one after another on the calling thread. An empty list
                // leaves jmxs as it was.
                foreach (JmxSettings jmxApi in _settingsService.CurrentValue.Jmxs)
                {
                    try
                    {
                        NodiniteJmxApiHelper apiHelper = new NodiniteJmxApiHelper(jmxApi.ApiUrl);
                        var isAlive = false;
                        // Result blocks until the liveness call ends. A faulted call throws here
                        // and lands in the catch below, which marks all of this gateway's hosts as
                        // failed.
                        var isAliveResult = apiHelper.IsAliveAsync().Result;
                        var isAliveError = isAliveResult.Collection.Error;
                        var items = isAliveResult.Collection.Items;
                        // Liveness is read from the first item's Data, cast to bool. With no items
                        // isAlive stays false. A Data value that is not a boolean makes the cast
                        // throw into the catch.
                        if (items != null && items.Count > 0)
                        {
                            var maybeIsAliveResult = items[0];
                            isAlive = (bool)maybeIsAliveResult.Data;
                        }

                        // A gateway that reports an error or is not alive is skipped without
                        // writing anything, so its hosts get no entry from this call.
                        if (isAliveError == null && isAlive)
                        {
                            foreach (JmxHosts jmxHost in jmxApi.Hosts)
                            {
                                GetJMXDetailsFromApiGateWay(jmxs, jmxApi, apiHelper, jmxHost);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A gateway that cannot be reached or read marks its own hosts as failed,
                        // and the next gateway is still polled.
                        foreach (JmxHosts jmxHost in jmxApi.Hosts)
                        {
                            // The key has the same "gateway/host" form as in
                            // GetJMXDetailsFromApiGateWay. For example, gateway "gw1" and host
                            // "app01" give "gw1/app01", so the failure replaces that host's entry.
                            AddFailureToState(jmxs, jmxApi.Name + "/" + jmxHost.Name, e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Polls one host through its gateway and stores one state under "gateway/host". Any
        /// exception, including a duplicate key from Add, is recorded through AddFailureToState and
        /// does not reach Sync.
        /// </summary>
        private static void GetJMXDetailsFromApiGateWay(Dictionary<string, NodiniteJmxState> jmxs, JmxSettings jmxApi, NodiniteJmxApiHelper apiHelper, JmxHosts jmxHost)
        {
            string name = jmxApi.Name + "/" + jmxHost.Name;
            try
            {
                List<Task> jmxTasks = new List<Task>();
                Task<ApiCollection> heapsizeTask = null;
                Task<ApiCollection> cpuUsageTask = null;
                // Heap size and CPU usage are requested only when enabled for the host. A disabled
                // metric leaves its task and result null, so it gets neither an error nor data.
                if (jmxHost.HeapSize.Enable)
                {
                    heapsizeTask = apiHelper.GetHeapsize(jmxHost.Host, jmxHost.Port);
                    jmxTasks.Add(heapsizeTask);
                }
                if (jmxHost.CpuUsage.Enable)
                {
                    cpuUsageTask = apiHelper.GetCpuUsage(jmxHost.Host, jmxHost.Port);
                    jmxTasks.Add(cpuUsageTask);
                }
                // The VM summary is requested for every host, so VmSummaryTask is never null and
                // its check below always passes.
                var VmSummaryTask = apiHelper.GetVMSummary(jmxHost.Host, jmxHost.Port);
                jmxTasks.Add(VmSummaryTask);
                Task.WhenAll(jmxTasks);

                ApiCollection heapSizeResult = null;
                ApiCollection cpuUsageResult = null;
                ApiCollection VmSummaryResult = null;
                Heapsize heapsize = null;
                CpuUsage cpuusage = null;
                RunTimeVMSummary runTimeVMSummary = null;
                // All requests were started before any Result is read, so they run side by side.
                // Each Result blocks until its request ends, and a failed request throws
                // AggregateException here, which the catch records.
                if (heapsizeTask != null)
                {
                    heapSizeResult = heapsizeTask.Result;
                }

                if (cpuUsageTask != null)
                {
                    cpuUsageResult = cpuUsageTask.Result;
                }

                if (VmSummaryTask != null)
                {
                    VmSummaryResult = VmSummaryTask.Result;
                }

                // Each poll builds a new state, so Errors starts empty and the Errors.Add calls in
                // AddErrorsToState cannot hit an existing key.
                NodiniteJmxState state = new NodiniteJmxState(name);
                // Both errors and parsed data are kept. The Evaluate methods check Errors first
                // and skip the thresholds of a metric that has an error.
                AddErrorsToState(state, heapSizeResult, cpuUsageResult, VmSummaryResult);
                ParseApiCollectionsToJMXsObj(heapSizeResult, cpuUsageResult, VmSummaryResult, out heapsize, out cpuusage, out runTimeVMSummary);
                Add(jmxs, state, name, heapsize, cpuusage, runTimeVMSummary);
            }
            catch (Exception e)
            {
                AddFailureToState(jmxs, name, e);
            }
        }

        /// <summary>
        /// Records a poll that failed as an error of each of the host's resources, in place of any
        /// entry that the host already has.
        /// </summary>
        private static void AddFailureToState(Dictionary<string, NodiniteJmxState> jmxs, string name, Exception e)
        {
            NodiniteJmxState state = new NodiniteJmxState(name);
            // A single Error holding the exception message is shared by all three metric keys, so
            // every Evaluate method will mark this host Unavailable.
            var error = new Error { Message = e.Message };
            state.Errors.Add(Constants.HeapSizeKey, error);
            state.Errors.Add(Constants.CpuUsageKey, error);
            state.Errors.Add(Constants.VMSummaryKey, error);
            // The indexer overwrites any entry the host already has, whereas Add throws on a
            // duplicate key.
            jmxs[name] = state;
        }

        /// <summary>
        /// Adds JMX objects to the jmxs dictionary.
        /// </summary>
        /// <param name="jmxs"></param>
        /// <param name="state"></param>
        /// <param name="name"></param>
        /// <param name="heapsize"></param>
        /// <param name="cpuUsage"></param>
        /// <param name="runTimeVMSummary"></param>
        public static void Add(Dictionary<string, NodiniteJmxState> jmxs, NodiniteJmxState state, string name, Heapsize heapsize = null, CpuUsage cpuUsage = null, RunTimeVMSummary runTimeVMSummary = null)
        {
            // Each metric that is present replaces its list with a one-item list. A null metric
            // leaves the state's current value untouched.
            if (heapsize != null)
            {
                state.Heapsizes = new List<Heapsize>() { heapsize };
            }

            if (cpuUsage != null)
            {
                state.CpuUsages = new List<CpuUsage>() { cpuUsage };
            }

            if (runTimeVMSummary != null)
            {
                state.RunTimeVMSummaryUsages = runTimeVMSummary;
            }

            // Dictionary.Add throws ArgumentException if name is already a key, so the dictionary
            // must not yet hold this host.
            jmxs.Add(name, state);
        }

        private static void ParseApiCollectionsToJMXsObj(ApiCollection heapSizeResult, ApiCollection cpuUsageResult, ApiCollection VmSummaryResult, out Heapsize heapsize, out CpuUsage cpuusage, out RunTimeVMSummary runTimeVMSummary)
        {
            // The outs start as null, so a metric that was not requested stays null and Add then
            // skips it.
            heapsize = null;
            cpuusage = null;
            runTimeVMSummary = null;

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
        /// This method adds any IBSS.Models.Generic.Api.Collection_Json.Error to the state
        /// so they can later be evaluated to be Nodinite resource errors. 
        /// </summary>
        /// <param name="state"></param>
        /// <param name="heapsizeModel"></param>
        /// <param name="cpuusageModel"></param>
        /// <param name="runTimeVMSummaryModel"></param>
        private static void AddErrorsToState(NodiniteJmxState state, ApiCollection heapsizeModel, ApiCollection cpuusageModel, ApiCollection runTimeVMSummaryModel)
        {
            // Only collections that exist and carry an Error are recorded. They are keyed by the
            // same constants that the Evaluate methods look up.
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

        /// <summary>
        /// Rates the CPU resource in bands. A value from WarningThreshold up to, but not including,
        /// ErrorThreshold gives Warning, and a value at or above ErrorThreshold gives Error. With
        /// thresholds 70 and 90, a load of 80 gives Warning, 95 gives Error, and 50 leaves status
        /// and text unchanged.
        /// </summary>
        internal static void EvaluateCpuUsage(JmxHosts jmxHost, NodiniteJmxState jmxState, Resource cpuUsageResource, ILogger<SourceController> _logger)
        {
            // Only an error for processor load skips its threshold checks; errors for the other
            // metrics leave it to be rated.
            if (jmxState.Errors.TryGetValue(Constants.CpuUsageKey, out var error))
            {
                cpuUsageResource.LogText = "Internal JMX API Error, " + error.Message;
                cpuUsageResource.StatusCode = ResourceStatusCode.Unavailable;
                _logger.LogError("Internal JMX API Error. " + error.Message);
            }
            else
            {
                // Without CPU settings or any sample, the resource is left as it was.
                if (jmxHost.CpuUsage != null && jmxState.CpuUsages.Count > 0)
                {
                    var value = jmxState.CpuProcessLoadCalculate();
                    if (value >= jmxHost.CpuUsage.WarningThreshold && value < jmxHost.CpuUsage.ErrorThreshold)
                    {
                        cpuUsageResource.LogText = $"Cpu Usage breached its Warning threshold. Cpu Warning Threshold: {jmxHost.CpuUsage.WarningThreshold}";
                        cpuUsageResource.StatusCode = ResourceStatusCode.Warning;
                    }
                    else if (value >= jmxHost.CpuUsage.ErrorThreshold)
                    {
                        cpuUsageResource.LogText = $"Cpu Usage breached its Error threshold. Cpu Error Threshold: {jmxHost.CpuUsage.ErrorThreshold}";
                        cpuUsageResource.StatusCode = ResourceStatusCode.Error;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same bands as EvaluateCpuUsage, here on the used-of-max heap value against
        /// percentage thresholds. With 80 and 95, a value of 85 gives Warning and 97 gives Error.
        /// </summary>
        internal static void EvaluateHeapSize(JmxHosts jmxHost, NodiniteJmxState jmxState, Resource heapsizeResource, ILogger<SourceController> _logger)
        {
            if (jmxState.Errors.TryGetValue(Constants.HeapSizeKey, out var error))
            {
                heapsizeResource.LogText = "Internal JMX API Error, " + error.Message;
                heapsizeResource.StatusCode = ResourceStatusCode.Unavailable;
                _logger.LogError("Internal JMX API Error. " + error.Message);
            }
            else
            {
                // Without heap settings or any sample, the resource is left as it was.
                if (jmxHost.HeapSize != null && jmxState.Heapsizes.Count > 0)
                {
                    var value = jmxState.HeapsizeCalculateUsedOfMax();
                    if (value >= jmxHost.HeapSize.WarningThresholdInPercentage && value < jmxHost.HeapSize.ErrorThresholdInPercentage)
                    {
                        heapsizeResource.LogText = $"Heap Size breached its Warning threshold. Heap Size Warning Threshold: {jmxHost.HeapSize.WarningThresholdInPercentage})";
                        heapsizeResource.StatusCode = ResourceStatusCode.Warning;
                    }
                    else if (value >= jmxHost.HeapSize.ErrorThresholdInPercentage)
                    {
                        heapsizeResource.LogText = $"Heap Size breached its Error threshold. Heap Size Error Threshold: {jmxHost.HeapSize.ErrorThresholdInPercentage}";
                        heapsizeResource.StatusCode = ResourceStatusCode.Error;
                    }
                }
            }
        }

        /// <summary>
        /// Checks only for a VM summary error. The host resource has no thresholds, so without an
        /// error its status is not changed here.
        /// </summary>
        internal static void EvaluateHost(NodiniteJmxState jmxState, Resource hostResource, ILogger<SourceController> _logger)
        {
            if (jmxState.Errors.TryGetValue(Constants.VMSummaryKey, out var error))
            {
                hostResource.LogText = "Internal JMX API Error, " + error.Message;
                hostResource.StatusCode = ResourceStatusCode.Unavailable;
                _logger.LogError("JMX API Error. " + error.Message);
            }
        }

        /// <summary>
        /// Sets the host, heap and CPU resources to Unavailable with the same text: the failure
        /// constant, then ". Exception: ", then the given message.
        /// </summary>
        internal static void SetResourceAsUnavailable(Resource hostResource, Resource heapsizeResource, Resource cpuUsageResource, string exMessage)
        {
            hostResource.StatusCode = ResourceStatusCode.Unavailable;
            hostResource.LogText = Constants.JMXAPI_FAILEDMESSAGE + ". Exception: " + exMessage;

            heapsizeResource.StatusCode = ResourceStatusCode.Unavailable;
            heapsizeResource.LogText = Constants.JMXAPI_FAILEDMESSAGE + ". Exception: " + exMessage;

            cpuUsageResource.StatusCode = ResourceStatusCode.Unavailable;
            cpuUsageResource.LogText = Constants.JMXAPI_FAILEDMESSAGE + ". Exception: " + exMessage;
        }
    }
}

/*
 * Shared string and number constants: help texts for the CPU and heap threshold inputs, the JMX
 * API failure message, keys naming the heap, CPU and VM summary errors, and the polling interval.
 */
namespace MonitoringAgent.JMX.App.Models.Configuration
{
    public class Constants
    {
        public const string WarningCpuUsageDescription = "When the CPU usage has been over this threshold a Warning will be raised";
        public const string ErrorCpuUsageDescription = "When the CPU usage has been over this threshold an Error will be raised";
        public const string WarningHeapSizeDescription = "The minimum amount of free Heap in percent before a Warning alert is raised";
        public const string ErrorHeapSizeDescription = "The minimum amount of free Heap in percent before an Error alert is raised";
        public const string JMXAPI_FAILEDMESSAGE = "Error fetching response from JMX API.";
        public const string HeapSizeKey = "heapSizeError";
        public const string CpuUsageKey = "cpuUsageError";
        public const string VMSummaryKey = "VMSummaryError";
        /// <summary>
        /// TimedHostedService passes this to TimeSpan.FromHours, so the timer repeats every 30
        /// hours.
        /// </summary>
        public const int POLLINGINTERVAL = 30;
    }
}

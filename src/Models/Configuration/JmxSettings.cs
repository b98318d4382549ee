namespace MonitoringAgent.JMX.App.Models.Configuration
{
    /// <summary>
    /// One JMX configuration: an API URL plus its hosts, each with its own heap and CPU thresholds.
    /// </summary>
    public class JmxSettings
    {
        public bool Enable { get; set; }
        public string Name { get; set; }
        public string ApiUrl { get; set; }
        /// <summary>
        /// Host names must be unique within one configuration, ignoring case; IsValidConfiguration
        /// skips blank names. Settings that leave the list out get an empty one.
        /// </summary>
        public System.Collections.Generic.List<JmxHosts> Hosts { get; set; } = new();
    }
    public class JmxHosts
    {
        public bool Enable { get; set; }
        public string Name { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public int Duration { get; set; }
        public JmxHeapSizeSettings HeapSize { get; set; }
        public JmxCpuUSageSettings CpuUsage { get; set; }
    }

    public class JmxHeapSizeSettings
    {
        public bool Enable { get; set; }
        /// <summary>
        /// Percentages of free heap, matching the heap descriptions in Constants.
        /// </summary>
        public int WarningThresholdInPercentage { get; set; }
        public int ErrorThresholdInPercentage { get; set; }
    }

    public class JmxCpuUSageSettings
    {
        public bool Enable { get; set; }
        public int WarningThreshold { get; set; }
        public int ErrorThreshold { get; set; }
    }
}

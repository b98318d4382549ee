/*
 * Carries the JVM runtime summary, with fields named like the attributes of the
 * java.lang:type=Runtime MBean. Every property pins its JSON name through Newtonsoft's
 * JsonProperty attribute.
 */
using Newtonsoft.Json;

namespace MonitoringAgent.JMX.App.Models.JMX
{
    public class RunTimeVMSummary
    {
        /// <summary>
        /// Each attribute fixes the JSON key to the current property name, so renaming a C#
        /// property still reads and writes the same key.
        /// </summary>
        [JsonProperty(PropertyName = "SpecVendor")]
        public string SpecVendor { get; set; }

        [JsonProperty(PropertyName = "Uptime")]
        public long Uptime { get; set; }

        [JsonProperty(PropertyName = "VmName")]
        public string VmName { get; set; }

        [JsonProperty(PropertyName = "StartTime")]
        public long StartTime { get; set; }

        [JsonProperty(PropertyName = "VmVersion")]
        public string VmVersion { get; set; }

        [JsonProperty(PropertyName = "SpecName")]
        public string SpecName { get; set; }

        [JsonProperty(PropertyName = "ManagementSpecVersion")]
        public string ManagementSpecVersion { get; set; }

        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "BootClassPath")]
        public string BootClassPath { get; set; }

        [JsonProperty(PropertyName = "LibraryPath")]
        public string LibraryPath { get; set; }

        [JsonProperty(PropertyName = "VmVendor")]
        public string VmVendor { get; set; }

        [JsonProperty(PropertyName = "SpecVersion")]
        public string SpecVersion { get; set; }

        /// <summary>
        /// A JSON boolean; a missing key leaves it false.
        /// </summary>
        [JsonProperty(PropertyName = "BootClassPathSupported")]
        public bool BootClassPathSupported { get; set; }
    }
}

/*
 * Carries a name, a category name, error and warning count thresholds and their two descriptions
 * for an edit view; the descriptions can be set only within this assembly.
 */
using IBSS.Libraries.Api;
using MonitoringAgent.JMX.App.Models.Configuration;

namespace MonitoringAgent.JMX.App.Models.ViewModels
{
    public class JmxEditViewModel 
    {
        public CountThreshold CountThreshold { get; set; }
        public string JmxCategoryName { get; set; }
        public string Name { get; set; }
        public string ErrorThresholdDescription { get; internal set; }
        public string WarningThresholdDescription { get; internal set; }
    }
}

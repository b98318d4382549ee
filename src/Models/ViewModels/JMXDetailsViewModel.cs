/*
 * Bundles a name, operating system and runtime summary data, and the settings service for a
 * details view.
 */
using IBSS.Libraries.Api;
using MonitoringAgent.JMX.App.Models.Configuration;
using Newtonsoft.Json;
using MonitoringAgent.JMX.App.Models.JMX;
using Nodinite.Agent.Core.Services; 

namespace MonitoringAgent.JMX.App.Models.ViewModels
{
    public class JmxDetailsViewModel  
    {
        /// <summary>
        /// Resolves to the JMX model type through the using directive, not to
        /// System.OperatingSystem.
        /// </summary>
        public OperatingSystem OperatingSystem { get; set; } 
        public string Name { get; set; }
        public RunTimeVMSummary RunTimeVMSummary { get; set; }
        public ISettingsService<SettingsModel> SettingsService { get; internal set; }
    }
}

/*
 * Builds the action descriptors offered for a monitored item, chosen by its category name, and
 * holds the helpers the action handlers use. Those helpers split an application name of the form
 * "config/host", find a host under a named JMX configuration, unpack a post request, and copy CPU
 * or heap thresholds between a host's settings and the edit form. The Edit helpers read a host's
 * limits into a CountThreshold and view model. The Update helpers write a CountThreshold back onto
 * the host. Both do nothing when the host lacks the matching section.
 */
using Newtonsoft.Json;
using IBSS.Models.Generic.Mustache.Actions;
using IBSS.Models.Generic.Mustache.Fields;
using MonitoringAgent.JMX.App.Models;
using MonitoringAgent.JMX.App.Models.Configuration;
using MonitoringAgent.JMX.App.Models.ViewModels;
using Nodinite.Agent.Core.Models;
using Nodinite.Libraries.Contracts.MonitoringAgent.Pull;
using System;
using System.Collections.Generic;
using System.Linq;
using IBSS.Libraries.Common.Generic;
using Action = IBSS.Models.Generic.Mustache.Actions.Action;

namespace MonitoringAgent.JMX.App.Helpers
{
    public static class ActionsHelper
    {
        /// <summary>
        /// The filter is compared with == against the names in CategoryTypes. The default empty
        /// filter, the agent category and any unknown name all give an empty list, and each other
        /// category gives exactly one action.
        /// </summary>
        public static List<Action> GetActions(string filter = "")
        {
            List<Action> actions = new List<Action>();
            
            // The three identifying fields are created once, and the same instances go into
            // whichever action is built.
            Field resourceName = new Field() { Name = nameof(resourceName), FieldType = FieldType.secret, Description = "Name of the resource" };
            Field categoryName = new Field() { Name = nameof(categoryName), FieldType = FieldType.secret, Description = "Name of the category" };
            Field applicationName = new Field() { Name = nameof(applicationName), FieldType = FieldType.secret, Description = "Name of the application" };
            Field page = new Field() { Name = nameof(page), FieldType = FieldType.query, Description = "Page to show" };
            
            
            if (filter == CategoryTypes.AGENT.Name)
            {
            }
            else if (filter == CategoryTypes.Host.Name)
            {
                
                actions.Add(new Action()
                {
                    ActionId = Guid.Parse("CD3D4F7F-4BBD-4DB3-BDEC-C61F003E802A"), Name = "DetailsJmxHost", DisplayName = "Details", Description = "Show details", Method = "GET",
                    Fields = new List<Field>() { resourceName, categoryName, applicationName },
                });
            }
            else if (filter == CategoryTypes.JMXHEAPSIZE.Name)
            {
                // Heap and CPU items each get an action named "Edit"; only the fixed ActionId and
                // the description tell the two apart.
                actions.Add(new Action()
                {
                    ActionId = Guid.Parse("821D9629-F454-4067-AD0C-8B1A3DA87621"),
                    Name = "Edit",
                    DisplayName = "Edit Threshold",
                    Description = "Edit HeapSize threshold",
                    Method = "GET",
                    Fields = new List<Field>() { resourceName, categoryName, applicationName },
                });
            }
            else if (filter == CategoryTypes.JMXCPUUSAGE.Name)
            {
                actions.Add(new Action()
                {
                    ActionId = Guid.Parse("72A7980B-E0C3-4670-A2F6-C350C7EE84AC"),
                    Name = "Edit",
                    DisplayName = "Edit Threshold",
                    Description = "Edit CpuUsage threshold",
                    Method = "GET",
                    Fields = new List<Field>() { resourceName, categoryName, applicationName },
                });
            }

            return actions;
        }

        /// <summary>
        /// Splits on '/' and keeps the first two segments, trimmed, so "Prod / server1" gives
        /// "Prod" and "server1" and "a/b/c" gives "a" and "b". A null or empty name, or one without
        /// '/', leaves both outputs empty.
        /// </summary>
        internal static void GetResourceNameDetails(string applicationName, out string jmxConfigDisplayName, out string hostDisplayName)
        {
            jmxConfigDisplayName = "";
            hostDisplayName = "";

            if (!string.IsNullOrEmpty(applicationName))
            {
                string[] stringArray = applicationName.Split('/');
                if (stringArray.Length > 1)
                {
                    jmxConfigDisplayName = stringArray[0].Trim();
                    hostDisplayName = stringArray[1].Trim();
                }
            }
        }

        /// <summary>
        /// True only when the configuration name matches and at least one of its hosts has the
        /// given name, both compared through Strings.Compare with its third argument true.
        /// </summary>
        internal static bool MatchHostNameWithinJmxs(JmxSettings jmx, string jmxName, string jmxHostName)
        {
            if (Strings.Compare(jmx.Name, jmxName, true))
            {
                JmxHosts jmxHost = jmx.Hosts.FirstOrDefault(h => Strings.Compare(h.Name, jmxHostName, true));
                if (jmxHost != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies four properties of the request to out parameters; a null request throws
        /// NullReferenceException.
        /// </summary>
        internal static void GetResourceNamesDetailsFromPostRequestObject(ActionPostRequest postRequest, out string resourceName, out string categoryName, out string data, out string applicationName)
        {
            resourceName = postRequest.ResourceName;
            categoryName = postRequest.CategoryName;
            applicationName = postRequest.ApplicationName;
            data = postRequest.Data;
        }

        /// <summary>
        /// Puts the CPU descriptions and the category name on the view model, and the host's
        /// current error and warning limits on countThreshold. Without a CpuUsage section neither
        /// object is touched, so both keep whatever values they held before.
        /// </summary>
        internal static void EditCpuUsageThreshold(string categoryName, CountThreshold countThreshold, JmxEditViewModel jmxEditViewModel, JmxHosts host)
        {
            if (host.CpuUsage != null)
            {
                jmxEditViewModel.ErrorThresholdDescription = Constants.ErrorCpuUsageDescription;
                jmxEditViewModel.WarningThresholdDescription = Constants.WarningCpuUsageDescription;
                jmxEditViewModel.JmxCategoryName = categoryName;
                countThreshold.ErrorThreshold = host.CpuUsage.ErrorThreshold;
                countThreshold.WarningThreshold = host.CpuUsage.WarningThreshold;
            }
        }

        /// <summary>
        /// Heap counterpart of the CPU version: the host's percentage limits are copied unchanged
        /// into the CountThreshold.
        /// </summary>
        internal static void EditHeapSizeThreshold(string categoryName, CountThreshold countThreshold, JmxEditViewModel jmxEditViewModel, JmxHosts host)
        {
            if (host.HeapSize != null)
            {
                jmxEditViewModel.ErrorThresholdDescription = Constants.ErrorHeapSizeDescription;
                jmxEditViewModel.WarningThresholdDescription = Constants.WarningHeapSizeDescription;
                jmxEditViewModel.JmxCategoryName = categoryName;
                countThreshold.ErrorThreshold = host.HeapSize.ErrorThresholdInPercentage;
                countThreshold.WarningThreshold = host.HeapSize.WarningThresholdInPercentage;
            }
        }

        /// <summary>
        /// Writes the edited limits onto the host's CpuUsage section in place; a host without that
        /// section is left unchanged and no error is raised.
        /// </summary>
        internal static void UpdateCpuUsageThreshold(CountThreshold countThreshold, JmxHosts host)
        {
            if (host.CpuUsage != null)
            {
                host.CpuUsage.ErrorThreshold = countThreshold.ErrorThreshold;
                host.CpuUsage.WarningThreshold = countThreshold.WarningThreshold;
            }
        }

        /// <summary>
        /// Stores the edited values as heap percentages; nothing is written when the host has no
        /// HeapSize section.
        /// </summary>
        internal static void UpdateHeapSizeThreshold(CountThreshold countThreshold, JmxHosts host)
        {
            if (host.HeapSize != null)
            {
                host.HeapSize.ErrorThresholdInPercentage = countThreshold.ErrorThreshold;
                host.HeapSize.WarningThresholdInPercentage = countThreshold.WarningThreshold;
            }
        }
    }
}

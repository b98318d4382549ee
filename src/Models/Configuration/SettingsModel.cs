/*
 * Extends the base agent settings with a list of JMX settings and checks them for duplicate names.
 * IsValidConfiguration reports clashing setting names and, for each setting, clashing host names,
 * adding one error object for each case it finds.
 */
using Nodinite.Agent.Core.Models;
using IBSS.Models.Generic.Api.Collection_Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MonitoringAgent.JMX.App.Models.Configuration
{
	public class SettingsModel : BaseSettingsModel
    {
		public List<JmxSettings> Jmxs { get; set; }
		internal bool IsValidConfiguration(out List<Error> errors)
		{
			bool gotDuplicatesOrBlanks = false;
			errors = new List<Error>();

			if (this.Jmxs != null)
			{
				// Null or empty names are skipped and the rest are compared lowercased, so the
				// names "App", "app" and "" give one group of two and raise WIN-001.
				gotDuplicatesOrBlanks = this.Jmxs.Where(t => !string.IsNullOrEmpty(t.Name)).GroupBy(x => x.Name.ToLower()).Any(g => g.Count() > 1);

				if (gotDuplicatesOrBlanks)
				{
					errors.Add(new Error()
					{
						Code = "WIN-001",
						Title = "Duplicate error",
						Message = "Duplicates of Jmx Setting (Name) are not allowed. Make sure to set unique names"
					});
				}

				foreach (var jmxSetting in Jmxs)
				{
					gotDuplicatesOrBlanks = jmxSetting.Hosts.Where(t => !string.IsNullOrEmpty(t.Name)).GroupBy(x => x.Name.ToLower()).Any(g => g.Count() > 1);

					if (gotDuplicatesOrBlanks)
					{
						errors.Add(new Error()
						{
							Code = "WIN-002",
							Title = "Duplicate error",
							Message = "Duplicates of Jmx Application Hosts (Name) are not allowed for Jmx Application Host configuration '" + jmxSetting.Name + "'. Make sure to set unique names "
						});
					}
				}
			}

			// A null Jmxs list adds no errors and passes.
			return errors.Count == 0;
		}
	}
}

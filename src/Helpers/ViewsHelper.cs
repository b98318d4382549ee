using IBSS.Libraries.Common.Generic;

using MonitoringAgent.JMX.App.Models.Configuration;

using Nodinite.Agent.Core.Services;

using System;

namespace MonitoringAgent.JMX.App.Helpers
{
    public class ViewsHelper
    {
        /// <summary>
        /// Formats the time span.
        /// Ex. 22 hours 21 minutes
        /// Ex. 365 days 21 hours
        /// Ex. 4 min 12 sec
        /// </summary>
        /// <param name="time">In millisecounds.</param>
        /// <returns></returns>
        public static string FormattedTimeSpan(long time)
        {
            // Input is milliseconds, e.g. 252000 gives 4 minutes 12 seconds before flooring and
            // formatting.
            TimeSpan timeSpan = TimeSpan.FromMilliseconds(time);
            return TimeSpans.Floor(timeSpan, 1).ToReadableString(1, TimeSpans.DisplayFormat.Short);
        }

        /// <summary>
        /// Covert the DateTimeOffset to a formatted culture specific string
        /// </summary>
        /// <param name="ExecutionTime"></param>
        /// <param name="settingsService"></param>
        /// <returns></returns>
        public static string FormattedDateTimeOffset(DateTimeOffset ExecutionTime, ISettingsService<SettingsModel> settingsService)
        {
            return ExecutionTime.ToLocalTime().ToFormatedDateTime(settingsService.CurrentValue.CultureInfo);
        }

        /// <summary>
        /// Covert the DateTime to a formatted culture specific string
        /// </summary>
        /// <param name="ExecutionTime"></param>
        /// <param name="settingsService"></param>
        /// <returns></returns>
        public static string FormattedDateTime(DateTimeOffset ExecutionTime, ISettingsService<SettingsModel> settingsService)
        {
            return ExecutionTime.UtcDateTime.ToLocalTime().ToFormatedDateTime(settingsService.CurrentValue.CultureInfo);
        }

        /// <summary>
        /// Gets a diferent method for when the datetime is set as a unit date time.
        /// Sould consider using the FormattedDateTimeOffset() method 
        /// </summary>
        /// <param name="unixDate"></param>
        /// <returns></returns>
        public static string GetFormattedDateTime(long unixDate, ISettingsService<SettingsModel> settingsService)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return epoch.AddMilliseconds(unixDate).ToLocalTime().ToFormatedDateTime(settingsService.CurrentValue.CultureInfo);
        }
    }
}

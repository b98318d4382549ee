/*
 * Pair of integer limits for the error and warning levels.
 */
namespace MonitoringAgent.JMX.App.Models.Configuration
{
    public class CountThreshold
    {
        public int ErrorThreshold { get; set; }
        public int WarningThreshold { get; set; }
    }
}

/*
 * Plain holder of processor count, process CPU time and CPU load.
 */
namespace MonitoringAgent.JMX.App.Models.JMX
{
    public class CpuUsage
    {
        public int AvailableProcessors;
        public long ProcessCpuTime;
        public double ProcessCpuLoad;
    }
}

/*
 * Plain holder of four heap figures: initial, committed, maximum and used.
 */
namespace MonitoringAgent.JMX.App.Models.JMX
{
    public class Heapsize
    {
        public long Init;
        public long Committed;
        public long Max;
        public long Used;
    }
}

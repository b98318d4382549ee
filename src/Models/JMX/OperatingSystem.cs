/*
 * Holds operating system figures read for a JVM. The getters of two memory values scale them, and
 * the getter of the process CPU load turns it into a percentage.
 */
using System;
using Newtonsoft.Json;

namespace MonitoringAgent.JMX.App.Models.JMX
{
    public class OperatingSystem
    {
        public long CommittedVirtualMemorySize { get; set; }
        private long _freePhysicalMemorySize { get; set; }
        public long FreePhysicalMemorySize
        {
            // Integer division by 1024 truncates: a stored 3000 reads back as 2.
            get { return _freePhysicalMemorySize / 1024; }
            set { _freePhysicalMemorySize = value; }
        }
        private long _totalPhysicalMemorySize { get; set; }
        public long TotalPhysicalMemorySize
        {
            get { return _totalPhysicalMemorySize / 1024; }
            set { _totalPhysicalMemorySize = value; }
        }
        public long FreeSwapSpaceSize { get; set; }
        public double SystemLoadAverage { get; set; }
        public double SystemCpuLoad { get; set; }
        public long TotalSwapSpaceSize { get; set; }
        public long ProcessCpuTime { get; set; }
        public string Version { get; set; }
        public string Arch { get; set; }

        public double _processCpuLoad { get; set; }
        public double ProcessCpuLoad
        {
            // The stored value is a fraction, scaled by 100 and rounded to one decimal, so 0.12345
            // reads back as 12.3.
            get { return Math.Round(_processCpuLoad * 100, 1); }
            set { _processCpuLoad = value; }
        }
        public string Name { get; set; }
        public int AvailableProcessors { get; set; }
    }
}

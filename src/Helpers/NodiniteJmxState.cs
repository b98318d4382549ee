/*
 * Holds the recent readings for one host, named "config/host", together with any errors the
 * gateway reported for them. Heap percentages are derived from the averaged committed, used and
 * max values, and CPU load from the averaged process load. NodiniteJmxStateHolder fills the lists,
 * and each calculation returns 0 when its list is empty.
 */
using IBSS.Models.Generic.Api.Collection_Json;
using MonitoringAgent.JMX.App.Models.JMX;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MonitoringAgent.JMX.App.Helpers
{
    public class NodiniteJmxState
    {
        public NodiniteJmxState(string name)
        {
            this.Name = name;
            Heapsizes = new List<Heapsize>();
            CpuUsages = new List<CpuUsage>();
            Errors = new Dictionary<string, Error>();
        }

        public List<Heapsize> Heapsizes { get; set; }
        public List<CpuUsage> CpuUsages { get; set; }
        public RunTimeVMSummary RunTimeVMSummaryUsages { get; set; }
        public Dictionary<string, Error> Errors { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Heapsize Committed of Max
        /// </summary>
        public decimal HeapsizeCalculateCommittedOfMax()
        {
            // Each average is rounded to two places before dividing, and the ratio again before
            // scaling, so the result is a whole percentage: committed 512 of max 2048 gives 0.25,
            // hence 25.
            decimal calculate = 0;

            if (Heapsizes.Count > 0)
            {
                decimal committed = RoundDecimal(Heapsizes.Sum(hs => hs.Committed) / (decimal)Heapsizes.Count);
                decimal max = RoundDecimal(Heapsizes.Sum(hs => hs.Max) / (decimal)Heapsizes.Count);

                // A max of zero or below leaves the result at 0 instead of dividing by zero.
                if (max > 0)
                {
                    calculate = decimal.Round(committed / max, 2, MidpointRounding.AwayFromZero) * 100;
                }
            }
            return calculate;
        }

        /// <summary>
        /// Heapsize Used of Max
        /// </summary>
        public decimal HeapsizeCalculateUsedOfMax()
        {
            decimal calculate = 0;

            if (Heapsizes.Count > 0)
            {
                // Used 300 of max 900 gives 0.3333, rounded to 0.33, hence 33.
                decimal used = RoundDecimal(Heapsizes.Sum(hs => hs.Used) / (decimal)Heapsizes.Count);
                decimal max = RoundDecimal(Heapsizes.Sum(hs => hs.Max) / (decimal)Heapsizes.Count);

                if (max > 0)
                {
                    calculate = decimal.Round(used / max, 2, MidpointRounding.AwayFromZero) * 100;
                }

            }
            return calculate;
        }

        internal double CpuProcessLoadCalculate()
        {
            double calc = 0;
            double CpuLoad = 0;

            if (CpuUsages.Count > 0)
            {
                // Readings of -1 are excluded from the sum but still counted in the divisor.
                CpuLoad = CpuUsages.Where(p => p.ProcessCpuLoad != -1).Sum(hs => hs.ProcessCpuLoad) / CpuUsages.Count;
            }

            // The load is a fraction; this keeps one decimal place of CpuLoad × 100, for example
            // 0.1234 becomes 12.3.
            calc = (int)(CpuLoad * 1000) / 10.0;
            return calc;
        }

        private decimal RoundDecimal(decimal param)
        {
            return decimal.Round(param, 2, MidpointRounding.AwayFromZero);
        }
    }
}

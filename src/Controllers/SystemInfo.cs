using System.Collections.Generic;
using System.Diagnostics;

namespace CALNELIA.Web.Controllers
{
    public static class SystemInfo
    {
        private const float NetFlowFormat = 1024f;
        private static readonly PerformanceCounter CpuCounter;
        private static readonly PerformanceCounter RamCounter;
        private static readonly IDictionary<string, SpeedCounter> SpeedCounters;

        static SystemInfo()
        {
            CpuCounter = new PerformanceCounter(@"Processor Information", @"% Processor Time", @"_Total");
            RamCounter = new PerformanceCounter(@"Memory", @"Available MBytes");
            SpeedCounters = new Dictionary<string, SpeedCounter>();
            var counterCategory = new PerformanceCounterCategory(@"Network Interface");
            var instanceNames = counterCategory.GetInstanceNames();
            foreach (var instanceName in instanceNames)
            {
                SpeedCounters.Add(instanceName, new SpeedCounter(instanceName));
            }
        }

        public static object Current
        {
            get { return new
            {
                Cpu = CpuCounter.NextValue().ToString(@"#0"),
                Ram = RamCounter.NextValue().ToString(@"####"),
                Speed = CheckSpeed()
            }; }
        }

        public static IDictionary<string, object> CheckSpeed()
        {
            var dict = new Dictionary<string, object>();
            foreach (var counter in SpeedCounters)
            {
                    dict.Add(counter.Key, new
                        {
                            Up = (SpeedCounters[counter.Key].Sent.NextValue()/NetFlowFormat).ToString("####.#"),
                            Down = (SpeedCounters[counter.Key].Received.NextValue()/NetFlowFormat).ToString("####.#"),
                        });
            }
            return dict;
        }


    }

    public class SpeedCounter
    {
        public SpeedCounter(string instanceName)
        {
            Sent = new PerformanceCounter(@"Network Interface", @"Bytes Sent/sec", instanceName);
            Received = new PerformanceCounter(@"Network Interface", @"Bytes Received/sec", instanceName);
        }

        public PerformanceCounter Sent { get; set; }
        public PerformanceCounter Received { get; set; }
    }
}

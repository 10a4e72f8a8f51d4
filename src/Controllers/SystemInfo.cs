/*
 * Builds a snapshot of CPU load, available memory and per-interface network speed. Windows
 * performance counters are used where their category exists; otherwise CPU and memory are read
 * from /proc/stat and /proc/meminfo. Network counters are created once, for the interfaces present
 * when the class is first used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace CALNELIA.Web.Controllers
{
    public static class SystemInfo
    {
        /// <summary>
        /// Divisor turning bytes per second into kilobytes per second.
        /// </summary>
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
                // Interfaces that appear later get no counter and are missing from CheckSpeed.
                SpeedCounters.Add(instanceName, new SpeedCounter(instanceName));
            }
        }

        public static object Current
        {
            get { return new
            {
                Cpu = (PerformanceCounterCategory.Exists(CpuCounter.CategoryName) ? CpuCounter.NextValue() : ProcCpu()).ToString(@"#0"),
                Ram = (PerformanceCounterCategory.Exists(RamCounter.CategoryName) ? RamCounter.NextValue() : ProcAvailableMBytes()).ToString(@"####"),
                Speed = CheckSpeed()
            }; }
        }

        private static long[] _lastCpu = new long[2];

        /// <summary>The busy share of all processors since the last call, from /proc/stat (Mono has no "Processor Information").</summary>
        private static float ProcCpu()
        {
            var ticks = File.ReadLines("/proc/stat").First().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(long.Parse).ToArray();
            // Skip(1) drops the "cpu" label, leaving tick columns where index 3 is idle and 4 is
            // iowait, both counted as idle. E.g. total 1000→1200 and idle 800→900 give 100 × (200
            // − 100) / 200 = 50%; on the first call _lastCpu is zero, so the share covers time
            // since boot.
            long total = ticks.Sum(), idle = ticks[3] + ticks[4], dTotal = total - _lastCpu[0], dIdle = idle - _lastCpu[1];
            _lastCpu = new[] { total, idle };
            // A zero or negative tick difference yields 0 instead of dividing by zero.
            return dTotal <= 0 ? 0 : 100f * (dTotal - dIdle) / dTotal;
        }

        /// <summary>Available memory in MB from /proc/meminfo (Mono has no "Memory" category).</summary>
        private static float ProcAvailableMBytes() =>
            long.Parse(File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemAvailable:")).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) / 1024f;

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

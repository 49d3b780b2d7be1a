/*
 * Process-wide timing values keyed by TimerItem. SetIfLarger keeps a worst case, and Display
 * writes each value as a rate per second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Quaronix.Flex.Performance
{
    public static class Timers
    {
        private static Dictionary<TimerItem, TimeSpan> timers = new Dictionary<TimerItem, TimeSpan>();

        public static void Set(TimerItem timerItem, TimeSpan timeSpan)
        {
            timers[timerItem] = timeSpan;
        }

        public static void SetIfLarger(TimerItem timerItem, TimeSpan timeSpan)
        {
            // Only keys first registered through Set are updated; any other key is ignored.
            if (timers.ContainsKey(timerItem))
            {
                if (timers[timerItem] < timeSpan)
                {
                    timers[timerItem] = timeSpan;
                }
            }
        }

        internal static void Display(StringBuilder builder)
        {
            foreach (KeyValuePair<TimerItem, TimeSpan> pair in timers)
            {
                builder.Append(pair.Key.ToString());
                builder.Append(": ");
                if (pair.Value.Ticks > 0)
                {
                    // Shows how many such spans fit into one second. For example, 20 ms is 200000
                    // ticks, so 10000000 / 200000 = 50, printed as "0050". A zero span prints
                    // +INF.
                    builder.Append(((double)TimeSpan.TicksPerSecond / pair.Value.Ticks).ToString("0000"));
                }
                else
                {
                    builder.Append("+INF");
                }
                builder.AppendLine();
            }
        }
    }
}

using System;
using System.Diagnostics;
using System.Threading;

namespace core.util
{
    /// <summary>
    /// Periodic timer with sub-millisecond accuracy: a background thread sleeps while a tick is further away
    /// than the system's sleep granularity, waits busily for the rest, and raises Elapsed. Ticks are counted
    /// from start(), so they do not drift.
    /// </summary>
    public class BusyMillisecondsTimer
    {
        private static readonly TimeSpan SleepMargin = TimeSpan.FromMilliseconds(20);

        public event EventHandler Elapsed;

        public TimeSpan interval { get; set; }

        // each start() runs a thread of its own that ticks while this still holds its token
        private volatile object runToken;

        public void start()
        {
            object token = new object();
            runToken = token;
            new Thread(() => run(token)) { IsBackground = true, Priority = ThreadPriority.Highest, Name = nameof(BusyMillisecondsTimer) }.Start();
        }

        public void Stop()
        {
            runToken = null;
        }

        private void run(object token)
        {
            var clock = Stopwatch.StartNew();
            TimeSpan next = interval;
            while (runToken == token)
            {
                TimeSpan remaining = next - clock.Elapsed;
                if (remaining > SleepMargin)
                {
                    Thread.Sleep(remaining - SleepMargin);
                    continue;
                }
                while (clock.Elapsed < next)
                    Thread.Yield();
                if (runToken != token)
                    break;

                Elapsed?.Invoke(this, EventArgs.Empty);
                next += interval;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading;

namespace FTLSummaryGenerator
{
    /// <summary>
    /// Runs a task first at the next hour:minute (local time), then every intervalHours. Holds its
    /// timers so they are not collected.
    /// </summary>
    public class TaskScheduler
    {
        private static TaskScheduler _instance = new TaskScheduler();
        private List<Timer> _timers = new List<Timer>();

        private TaskScheduler()
        {
        }

        public static TaskScheduler Instance { get { return _instance; } }

        public void ScheduleTask(int hour, int minute, double intervalHours, Action task)
        {
            DateTime now = DateTime.Now;
            DateTime firstRun = new DateTime(now.Year, now.Month, now.Day, hour, minute, 0);
            if (now > firstRun)
            {
                firstRun = firstRun.AddDays(1);
            }

            Timer timer = new Timer(x => task(), null, firstRun - now, TimeSpan.FromHours(intervalHours));
            _timers.Add(timer);
        }
    }
}

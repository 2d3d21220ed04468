/*
 * A 5-field cron expression (minute hour day month weekday), parsed by NCrontab.
 */
using System;
using NCrontab;

namespace item.Shared.CronNET
{
    public class CronSchedule
    {
        private readonly CrontabSchedule Schedule;

        public CronSchedule(string _Expression)
        {
            Schedule = CrontabSchedule.Parse(_Expression);
        }

        /// <summary>
        /// True when the minute of the given time matches the expression.
        /// </summary>
        public bool IsTime(DateTime dateTime)
        {
            DateTime minute = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, 0);
            return Schedule.GetNextOccurrence(minute.AddMinutes(-1)) == minute;
        }
    }
}

/*
 * Wraps a caller-supplied async delegate with one or more cron schedules built from the given
 * strings. ExecuteAsync checks a time against every schedule and, on the first match in a minute
 * not yet run, records that minute, raises JobExecuting, runs the delegate on the thread pool and
 * raises JobExecuted when it ends. ExecuteNowAsync runs the same sequence without any schedule or
 * minute check.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace item.Shared.CronNET
{
    public class CronJob
    {
        public string Name { get; private set; }
        public object Parameter { get; private set; }

        public string[] CronStrings { get; private set; }

        private readonly ICollection<CronSchedule> CronSchedules;
        private readonly Func<CronJob, Task> TaskToExecute;

        /// <summary>
        /// Only its year, month, day, hour and minute are compared, so seconds never matter.
        /// </summary>
        private DateTime LastExecution;

        public event Action<CronJob> JobExecuting;
        public event Action<CronJob> JobExecuted;

        public CronJob(Func<CronJob, Task> _TaskToExecute, string _Name, object _Parameter, params string[] _CronStrings)
        {
            this.Name = _Name;
            this.CronStrings = _CronStrings;
            this.Parameter = _Parameter;
            this.TaskToExecute = _TaskToExecute;

            this.CronSchedules = new List<CronSchedule>();
            foreach (var cron in _CronStrings)
            {
                this.CronSchedules.Add(new CronSchedule(cron));
            }
        }

        public Task ExecuteAsync(DateTime dateTime, CancellationToken cancellationToken)
        {
            foreach (var cronSchedule in this.CronSchedules)
            {
                if (cronSchedule.IsTime(dateTime))
                {
                    // Example: calls at 10:05:00 and 10:05:30 on the same day fall in one minute,
                    // so only the first starts a run.
                    if (dateTime.Minute != LastExecution.Minute || dateTime.Hour != LastExecution.Hour || dateTime.Day != LastExecution.Day || dateTime.Month != LastExecution.Month || dateTime.Year != LastExecution.Year)
                    {
                        LastExecution = dateTime;
                        JobExecuting?.Invoke(this);
                        // JobExecuted fires even when the delegate faults or is cancelled, and the
                        // returned task then still completes without the error.
                        return Task.Run(() =>
                        {
                            return TaskToExecute.Invoke(this);
                        }, cancellationToken)
                        .ContinueWith((x) =>
                        {
                            JobExecuted?.Invoke(this);
                        });
                    }
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Leaves LastExecution unchanged, so a scheduled run in the same minute still happens.
        /// </summary>
        public Task ExecuteNowAsync(CancellationToken cancellationToken)
        {
            JobExecuting?.Invoke(this);
            return Task.Run(() =>
            {
                return TaskToExecute.Invoke(this);
            }, cancellationToken)
                        .ContinueWith((x) =>
                        {
                            JobExecuted?.Invoke(this);
                        });
        }
    }
}

/*
 * Holds one process-wide Quartz scheduler and a list of job types with their cron expressions.
 * Register records or replaces a type's entry. Start builds the scheduler, schedules one job and
 * one cron trigger per entry, and starts it. Restart shuts the current scheduler down and calls
 * Start, so entries registered since, or removed by Clear, are scheduled again. Locker serializes
 * Register, Start and Restart; every asynchronous Quartz call is waited on synchronously.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;

namespace CALNELIA.Service.Quartz
{
    /// <summary>
    /// The site's Quartz scheduler. Jobs are added with Register&lt;TJob&gt;(cron) (before Start, or
    /// followed by Restart); Start schedules every registered job and starts the scheduler.
    /// </summary>
    public static class JobConfig
    {
        private static readonly object Locker = new object();
        private static readonly List<(Type JobType, string Cron)> Jobs = new List<(Type, string)>();
        private static IScheduler _scheduler;

        public static void Register<TJob>(string cronExpression) where TJob : IJob
        {
            lock (Locker)
            {
                // Removing the old entry first keeps one entry per job type, so registering the
                // same type again replaces its cron instead of adding a second job.
                Jobs.RemoveAll(j => j.JobType == typeof(TJob));
                Jobs.Add((typeof(TJob), cronExpression));
            }
        }

        public static void Start()
        {
            lock (Locker)
            {
                // A running scheduler is left as it is, so a second Start does not schedule the
                // jobs twice. Entries added in the meantime wait for Restart.
                if (_scheduler != null && !_scheduler.IsShutdown) return;
                var properties = new NameValueCollection { ["quartz.scheduler.instanceName"] = "CALNELIA" };
                _scheduler = new StdSchedulerFactory(properties).GetScheduler().GetAwaiter().GetResult();
                foreach (var (jobType, cron) in Jobs)
                {
                    // Job and trigger keys come from the type's Name. For example, a job class
                    // named CleanJob gets the job key CleanJob and the trigger key
                    // CleanJobTrigger.
                    var job = JobBuilder.Create(jobType).WithIdentity(jobType.Name).Build();
                    var trigger = TriggerBuilder.Create().WithIdentity(jobType.Name + "Trigger").WithCronSchedule(cron).Build();
                    _scheduler.ScheduleJob(job, trigger).GetAwaiter().GetResult();
                }
                _scheduler.Start().GetAwaiter().GetResult();
            }
        }

        public static void Pause()
        {
            _scheduler?.PauseAll().GetAwaiter().GetResult();
        }

        public static void Resume()
        {
            _scheduler?.ResumeAll().GetAwaiter().GetResult();
        }

        /// <summary>Removes every job and trigger from the running scheduler (Restart schedules them again).</summary>
        public static void Clear()
        {
            _scheduler?.Clear().GetAwaiter().GetResult();
        }

        public static void Restart()
        {
            lock (Locker)
            {
                // Shutdown(true) waits for running jobs to finish. The lock is released before
                // Start, which takes it again.
                if (_scheduler != null && !_scheduler.IsShutdown) _scheduler.Shutdown(true).GetAwaiter().GetResult();
                _scheduler = null;
            }
            Start();
        }

        /// <summary>Every job with its triggers' state and next fire time (local time).</summary>
        public static object ListJobs()
        {
            // The field is read once into a local, so a concurrent Restart that sets it to null
            // cannot affect the rest of this method.
            var scheduler = _scheduler;
            if (scheduler == null || scheduler.IsShutdown) return new { Started = false, Jobs = new object[0] };
            var keys = scheduler.GetJobKeys(GroupMatcher<JobKey>.AnyGroup()).GetAwaiter().GetResult();
            var jobs = keys.Select(key => new
            {
                Job = key.ToString(),
                Triggers = scheduler.GetTriggersOfJob(key).GetAwaiter().GetResult().Select(t => new
                {
                    Trigger = t.Key.ToString(),
                    State = scheduler.GetTriggerState(t.Key).GetAwaiter().GetResult().ToString(),
                    NextFireTime = t.GetNextFireTimeUtc()?.LocalDateTime,
                    PreviousFireTime = t.GetPreviousFireTimeUtc()?.LocalDateTime
                }).ToList()
            }).ToList();
            return new { Started = scheduler.IsStarted, InStandby = scheduler.InStandbyMode, Jobs = jobs };
        }
    }
}

/*
 * Inactivity timers behind ITimerService. NullTimerService does nothing. TimerService runs a
 * background loop that calls TimeoutHandler once the last-activity time from TimeProvider is older
 * than the policy's timeout. Start sets the timeout and launches one loop per run, and Pause ends
 * the loop at its next wake-up.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MIRINOR.Common.Portable
{
    public class NullTimerService : ITimerService
    {
        public TimeoutPolicy Policy { get; set; }

        public void Start(TimeoutPolicy policy = TimeoutPolicy.Long)
        {
        }

        public void Pause()
        {
        }

        public bool Running { get; set; }
    }

    public class TimerService : ITimerService
    {
        private const int LongTimeoutSeconds = 300;
        private const int ShortTimeoutSeconds = 60;

        public Func<DateTime> TimeProvider { get; set; }
        public Action TimeoutHandler { get; set; }
        public int TimeoutInSeconds { get; set; }
        public TimeoutPolicy Policy { get; private set; }


        public bool Running { get; set; }

        // Each Start begins a new run; a run loop left sleeping by Pause ends when it sees a later run.
        private int run;

        public void Start(TimeoutPolicy policy = TimeoutPolicy.Long)
        {
            if (TimeProvider == null)
            {
                throw new ArgumentNullException("TimeProvider");
            }

            if (TimeoutHandler == null)
            {
                throw new ArgumentNullException("TimeoutHandler");
            }

            Policy = policy;

            // Long gives 300 seconds and any other policy gives 60; when the timer is already
            // running only this value changes, and the loop picks it up after its current sleep.
            TimeoutInSeconds = policy == TimeoutPolicy.Long ? LongTimeoutSeconds : ShortTimeoutSeconds;

            if (!Running)
            {
                Running = true;
                int current = ++run;

                // Fire and forget Run
                Task.Run(() => Run(current));
            }
        }

        public void Pause()
        {
            Running = false;
        }

        /// <summary>
        /// Runs the timer.
        /// </summary>
        private void Run(int current)
        {
            bool is_timeout = false;
            while (is_timeout == false && Running == true && current == run)
            {
                // Check lastActivity
                var lastActivity = this.TimeProvider();
                // TimeProvider must return the last activity in local time, because it is compared
                // with DateTime.Now. With a 300 s timeout and activity 250 s ago, the loop sleeps
                // 50 s and rechecks; if activity was then 10 s ago, it sleeps another 290 s.
                var timeSinceLastActivity = (int)((DateTime.Now - lastActivity).TotalSeconds);
                is_timeout = (timeSinceLastActivity >= this.TimeoutInSeconds);

                // If session has not timed out sleep for remaining time before session would timeout
                if (is_timeout == false)
                {
                    Thread.Sleep(((this.TimeoutInSeconds - timeSinceLastActivity) * 1000));
                }
            }

            if (is_timeout == true && Running == true && current == run)
            {
                // Running is cleared before the handler runs, so the handler can call Start to
                // begin a fresh run.
                Running = false;

                // Fire and forget HandleTimeout
                Task.Run(() => this.TimeoutHandler());
            }
        }
    }
}

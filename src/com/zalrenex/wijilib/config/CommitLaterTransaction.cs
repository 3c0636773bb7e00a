using System;
using System.Timers;

using com.zalrenex.wijilib.config.paramsHolder;

namespace com.zalrenex.wijilib.config
{
    /// <summary>
    /// CommitLaterTransaction is a transaction in the wild. It won't be submitted it msTime is elapsed.
    /// modif will reset the counter.
    /// </summary>
    public class CommitLaterTransaction : Transaction
    {
        /// <summary>
        /// A TickCount of 0 counts as no change recorded, so the timer handler ignores it.
        /// </summary>
        protected int _lastChange;
        protected int _msTime;

        public event EventHandler<EventArgs> TimeElapsed;
        /// <summary>
        /// One 200 ms timer is shared by all instances. Each instance attaches its own handler and
        /// polls for the quiet period.
        /// </summary>
        private static System.Timers.Timer _timer = new Timer(200);
        private static int _subscribers;
        private bool _subscribed;

        public CommitLaterTransaction(TransactionOrigin origin, ITransaction parent, int msTime)
            : base(origin, parent)
        {
            _msTime = msTime;
            Continue();
        }

        /// <summary>
        /// This method will set the lastChange to current Environment.Ticks and schedule. commit it msTime after
        /// </summary>
        public void Continue()
        {
            if (_msTime > 0)
            {
                _lastChange = Environment.TickCount;

                // Removing before adding keeps a single subscription per instance, however many
                // times Continue is called.
                lock (_timer)
                {
                    if (!_subscribed)
                    {
                        _subscribed = true;
                        _subscribers++;
                    }
                    _timer.Enabled = true;
                    _timer.Elapsed -= Timer_Elapsed;
                    _timer.Elapsed += Timer_Elapsed;
                }
            }
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // GT is used for the comparison rather than a plain '>'.
            if (_lastChange != 0 && Environment.TickCount.GT(_lastChange + _msTime))
                OnTimeElapsed();
        }

        /// <summary>
        /// Overloads the addChange method in order to schedule.
        /// </summary>
        /// <param name="n">Node to add</param>
        /// <param name="change">the change list of value</param>
        /// <returns></returns>
        public override INodeChange addChange(INodeBlock n, INodeChange change)
        {
            Continue();
            return base.addChange(n, change);
        }

        /// <summary>
        /// Overloads the replaceChange method in order to schedule.
        /// </summary>
        /// <param name="n">Node to replace</param>
        /// <param name="change">the change list of value</param>
        /// <returns></returns>
        public override INodeChange replaceChange(INodeBlock n, INodeChange change)
        {
            Continue();
            return base.replaceChange(n, change);
        }

        public override bool isAutocommit()
        {
            return false;
        }

        /// <summary>
        /// This method is used to raise the event TimeElapsed
        /// </summary>
        private void OnTimeElapsed()
        {
            // Detaches from the shared timer before raising, so the event fires once per
            // schedule, and stops the timer when no instance is still waiting.
            lock (_timer)
            {
                _timer.Elapsed -= Timer_Elapsed;
                if (_subscribed)
                {
                    _subscribed = false;
                    _subscribers--;
                }
                if (_subscribers == 0)
                    _timer.Enabled = false;
            }
            var copy = TimeElapsed;
            if (copy != null)
                TimeElapsed(this, EventArgs.Empty);
        }
    }
}

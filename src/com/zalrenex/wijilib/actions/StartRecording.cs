/*
 * Parameters for StartRecordingAction, which receives this object itself in its constructor. The
 * instance records the tick count when it is built, so GetDateNow can move the given date forward
 * by the time elapsed since then. After returns either a stored delay or one computed from a begin
 * time.
 */
using System;
using com.zalrenex.wijilib.actions.impl;
using com.zalrenex.wijilib;

namespace com.zalrenex.wijilib.actions
{
    public class StartRecording : BaseActionParameters
    {
        /// <summary>
        /// These are the values left in place by the parameterless constructor, and by whichever of
        /// _beginAt or _after a constructor does not set.
        /// </summary>
        private DateTime _date = DateTime.MinValue;
        private DateTime _beginAt = DateTime.MinValue;
        private int _cycle = -1;
        protected bool _update = true;
        private int _after;

        private int _creationDate;

        public StartRecording() : base()
        {
            // Environment.TickCount counts milliseconds and wraps past int.MaxValue, which
            // GetDateNow accounts for.
            this._creationDate = System.Environment.TickCount;
        }
        public StartRecording(DateTime date, int cycle, int after) : this()
        {
            this._date = date;
            this._cycle = cycle;
            this._after = after;
        }
        public StartRecording(DateTime date, int cycle, DateTime beginAt) : this()
        {
            this._date = date;
            this._cycle = cycle;
            this._beginAt = beginAt;
        }

        public override Type getActionType()
        {
            return typeof(StartRecordingAction);
        }

        public override IExtendedAction getNewAction()
        {
            // In this document, only this action receives its parameters object in its
            // constructor.
            return new StartRecordingAction(this);
        }

        public DateTime Date { get { return _date; } }

        public DateTime GetDateNow()
        {
            // Unchecked subtraction and the uint cast keep the elapsed time right across a wrap.
            // For example, created at 2147483000 and now -2147483000, the difference wraps to 1296
            // ms.
            return _date.AddMilliseconds(unchecked((uint)(System.Environment.TickCount - this._creationDate)));
        }

        public int Cycle
        {
            get { return _cycle; }
        }
        public bool Update
        {
            get { return _update; }
        }

        public int After
        {
            get
            {
                // A begin time in a year after 1970 takes precedence over _after. The result is
                // the whole seconds left until that time, measured against local DateTime.Now and
                // cut toward zero, and never less than 1, so a past time gives 1.
                if (_beginAt.Year > 1970)
                {
                    int before = (int)((_beginAt - DateTime.Now).TotalSeconds);
                    if (before <= 1)
                        return 1;
                    return before;
                }
                return _after;
            }
        }

        internal int CreationDate
        {
            get
            {
                return _creationDate;
            }
        }
    }
}

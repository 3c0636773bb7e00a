/*
 * Extends the recording parameters with four flags that tell GetDatasAction whether to stop,
 * continue or force recording and whether to delete data. Two constructors pass a date, a cycle
 * and either an integer or a DateTime start on to the base class. getNewAction hands this object
 * to the new action so it can read those values.
 */
using System;
using com.zalrenex.wijilib.actions.impl;

namespace com.zalrenex.wijilib.actions 
{
    public class GetDatas : StartRecording {

        override public Type getActionType() {
            return typeof(GetDatasAction);
        }

        /// <summary>
        /// The action is given this instance itself, so the flags and base values are read from it
        /// rather than copied.
        /// </summary>
        override public IExtendedAction getNewAction() {
            return new GetDatasAction(this);
        }

        private bool _stopRecording;
        private bool _continueRecording;
        private bool _forceRecording;
        private bool _deleteDatas;

        public bool StopRecording {
        	get { return _stopRecording; }            
        }

        public bool ContinueRecording {
            get { return _continueRecording; }
        }

        public bool ForceRecording {
            get { return _forceRecording; }
        }

        public bool DeleteDatas {
            get { return _deleteDatas; }
        }

        /// <summary>
        /// Default values are DateTime.MinValue and -1 for the base date and numbers, with stop
        /// recording on and every other flag off. StopRecording passes these same values
        /// explicitly.
        /// </summary>
        public GetDatas() : base(DateTime.MinValue, -1, -1) {
            _stopRecording = true;
            _continueRecording = false;
            _forceRecording = false;
            _deleteDatas = false;
        }

        public GetDatas(DateTime date, int cycle, int after, bool stopRecording, bool continueRecording, bool forceRecording, bool deleteDatas)
            : base(date, cycle, after) {
            _stopRecording = stopRecording;
            _continueRecording = continueRecording;
            _forceRecording = forceRecording;
            _deleteDatas = deleteDatas;
        }

        public GetDatas(DateTime date, int cycle, DateTime beginAt, bool stopRecording, bool continueRecording, bool forceRecording, bool deleteDatas)
            : base(date, cycle, beginAt) {
            _stopRecording = stopRecording;
            _continueRecording = continueRecording;
            _forceRecording = forceRecording;
            _deleteDatas = deleteDatas;
        }
    }
}

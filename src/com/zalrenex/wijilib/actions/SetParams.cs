/*
 * Carries what SetParamsAction writes: an array of parameter blocks, the echo filter and fake echo
 * filter bytes, file names to delete and an optional recording start date. All of these are fixed
 * at construction and exposed read-only.
 */
using System;
using com.zalrenex.wijilib.actions.impl;

namespace com.zalrenex.wijilib.actions 
{
    public class SetParams : BaseActionParameters {
        override public Type getActionType() {
            return typeof(SetParamsAction);
        }
        override public IExtendedAction getNewAction() {
            return new SetParamsAction();
        }

        private byte[][] _parameters;
        private byte[] _echoFilter;
        private byte[] _fakeEchoFilter;
        private string[] _filesToDelete;
        private DateTime? _beginRecording;

        /// <summary>
        /// The parameter blocks come last as a params array, so callers can list them directly
        /// after the other arguments. None of the arrays is copied, so the caller's own arrays are
        /// the ones kept.
        /// </summary>
        public SetParams(byte[] echoFilter, byte[] fakeEchoFilter, string[] filesToDelete, 
        								DateTime? beginRecording, params byte[][] parameters) {

            _parameters = parameters;
            _echoFilter = echoFilter;
            _fakeEchoFilter = fakeEchoFilter;
            _filesToDelete = filesToDelete;            
            _beginRecording = beginRecording;

            setRetreiveState(true); // après avoir fait un set param, un getparam est pas d'actualité. Il faut retourner son status.
        }

        public byte[][] Parameters {
            get { return _parameters; }
        }

        public byte[] EchoFilter {
            get { return _echoFilter; }
        }

        public byte[] FakeEchoFilter {
            get { return _fakeEchoFilter; }
        }  

        public string[] FilesToDelete  {
        	get { return _filesToDelete; }
        }
        
        public DateTime? BeginRecording {
        	get { return _beginRecording; }
        }

    }
}

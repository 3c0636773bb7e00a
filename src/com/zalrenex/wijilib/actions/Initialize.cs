/*
 * Chooses a mode for InitializeAction, one of Quick, Full or FileSystem, plus a reset flag; both
 * are fixed at construction. The shared instances pair Full and FileSystem with a reset, and Quick
 * without one.
 */
using System;
using com.zalrenex.wijilib.actions.impl;

namespace com.zalrenex.wijilib.actions
{
    public class Initialize : BaseActionParameters {
        override public Type getActionType() {
            return typeof(InitializeAction);
        }

        override public IExtendedAction getNewAction() {
            return new InitializeAction();
        }

        public enum InitializeType { Quick, Full, FileSystem };

        public static readonly Initialize instance = new Initialize(InitializeType.Full, true);
        public static readonly Initialize instanceQuick = new Initialize(InitializeType.Quick, false);

        public static readonly Initialize instanceFileSystem = new Initialize(InitializeType.FileSystem, true);

        protected InitializeType _type;
        protected bool _reset;

        public Initialize(InitializeType type, bool doReset) {
            _type = type;
            _reset = doReset;
        }

        /// <summary>
        /// The lower-case name makes this a separate method from object.GetType, and it returns the
        /// chosen mode rather than the runtime type.
        /// </summary>
        public InitializeType getType() {
            return _type;
        }

        public bool doReset() {
            return _reset;
        }
    }
}

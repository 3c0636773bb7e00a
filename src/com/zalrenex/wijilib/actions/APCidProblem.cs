/*
 * Carries the parameters of one APCidProblemAction: two integers fixed at construction and a byte
 * array, each exposed through a getter. getActionType names the action type, and each getNewAction
 * call creates a fresh action.
 */
using System;
using com.zalrenex.wijilib.actions.impl;

namespace com.zalrenex.wijilib.actions
{
    public class APCidProblem : BaseActionParameters {

        override public Type getActionType() {
            return typeof(APCidProblemAction);
        }

        override public IExtendedAction getNewAction() {
            return new APCidProblemAction();
        }

        protected int _normalCid;
        protected int _normalAid;
        /// <summary>
        /// Holds the caller's array reference rather than a copy, so later changes the caller makes
        /// to that array are visible through getGSMBoxFile.
        /// </summary>
        protected byte[] _gsmBoxFile;

        public APCidProblem(int normalCid, int normalAid, byte[] gsmBoxFile) {
            _normalCid = normalCid;
            _normalAid = normalAid;
            _gsmBoxFile = gsmBoxFile;
        }

        public int getNormalCid() {
            return _normalCid;
        }

        public int getNormalAid() {
            return _normalAid;
        }

        public byte[] getGSMBoxFile() { return _gsmBoxFile; }
    }
}

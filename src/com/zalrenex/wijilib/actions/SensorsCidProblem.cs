/*
 * Parameters for SensorsCidProblemAction: normal cid and aid values, a byte array, and a
 * problematic cid and aid pair, each exposed through a getter. The five-argument constructor first
 * runs the three-argument one and then replaces the problematic pair. Otherwise that pair keeps
 * its field value of 1 for both.
 */
using System;
using com.zalrenex.wijilib.actions.impl;

namespace com.zalrenex.wijilib.actions
{
    public class SensorsCidProblem : BaseActionParameters {

        override public Type getActionType() {
            return typeof(SensorsCidProblemAction);
        }

        override public IExtendedAction getNewAction() {
            return new SensorsCidProblemAction();
        }

        protected int _normalCid;
        protected int _normalAid;
        protected int _problematicCid = 1;
        protected int _problematicAid = 1;
        /// <summary>
        /// Stored as the caller's reference rather than a copy, so getGSMBoxFile returns that same
        /// array.
        /// </summary>
        protected byte[] _gsmBoxFile;

        public SensorsCidProblem(int normalCid, int normalAid, byte[] gsmBoxFile) {
            _normalCid = normalCid;
            _normalAid = normalAid;
            _gsmBoxFile = gsmBoxFile;
        }

        public SensorsCidProblem(int normalCid, int normalAid, byte[] gsmBoxFile, int problematicCid, int problematicAid):this(normalCid, normalAid, gsmBoxFile) {
            _problematicCid = problematicCid;
            _problematicAid = problematicAid;
        }

        public int getNormalCid() {
            return _normalCid;
        }

        public int getNormalAid() {
            return _normalAid;
        }

        public int getProblematicCid() {
            return _problematicCid;
        }

        public int getProblematicAid() {
            return _problematicAid;
        }


        public byte[] getGSMBoxFile() { return _gsmBoxFile; }
    }
}

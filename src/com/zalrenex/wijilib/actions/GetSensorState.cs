/*
 * Selects which items GetSensorStateAction should fetch, with one flag each for Rec, Config, Vbat,
 * Temp, Version, Dir and Date. The flags are first set by a constructor and can be changed later
 * through the properties. The action receives this object itself rather than a copy of the flags.
 */
using System;
using com.zalrenex.wijilib.actions.impl;

namespace com.zalrenex.wijilib.actions
{
    public class GetSensorState : BaseActionParameters {
        private bool _retrieveRec = true;
        private bool _retrieveConfig = true;
        private bool _retrieveVbat = true;
        private bool _retrieveTemp = true;
        private bool _retrieveVersion = true;
        private bool _retrieveDir = true;
        private bool _retrieveDate = true;
        /// <summary>
        /// full sets all seven flags. light keeps Rec, Config, Version and Date but drops Vbat,
        /// Temp and Dir. version and date each fetch only the one item they are named for.
        /// </summary>
        public static readonly GetSensorState full = new GetSensorState(true);
        public static readonly GetSensorState light = new GetSensorState(false);
        public static readonly GetSensorState version = new GetSensorState(false, false, false, false, true, false, false);
        public static readonly GetSensorState date = new GetSensorState(false, false, false, false, false, false, true);

        override public Type getActionType() {
            return typeof(GetSensorStateAction);
        }

        override public IExtendedAction getNewAction() {
            return new GetSensorStateAction(this);
        }

        public GetSensorState(bool rec, bool config, bool vbat, bool temp, bool version, bool dir, bool date) {
            _retrieveRec = rec;
            _retrieveConfig = config;
            _retrieveVbat = vbat;
            _retrieveTemp = temp;
            _retrieveVersion = version;
            _retrieveDir = dir;
            _retrieveDate = date;
        }

        /// <summary>
        /// Rec, Config, Version and Date are always on here; the argument controls only Vbat, Temp
        /// and Dir.
        /// </summary>
        public GetSensorState(bool full) :this(true, true, full, full, true, full, true) {
        }

        /// <summary>
        /// The setters also work on the shared static instances, so a change made through one of
        /// them is seen by every later user of that instance.
        /// </summary>
        public bool RetrieveRec {
            get { return _retrieveRec; }
            set { _retrieveRec = value; }
        }

        public bool RetrieveConfig {
            get { return _retrieveConfig; }
            set { _retrieveConfig = value; }
        }

        public bool RetrieveVbat {
            get { return _retrieveVbat; }
            set { _retrieveVbat = value; }
        }


        public bool RetrieveTemp {
            get { return _retrieveTemp; }
            set { _retrieveTemp = value; }
        }

        public bool RetrieveVersion {
            get { return _retrieveVersion; }
            set { _retrieveVersion = value; }
        }

        public bool RetrieveDir {
            get { return _retrieveDir; }
            set { _retrieveDir = value; }
        }

        public bool RetrieveDate {
            get { return _retrieveDate; }
            set { _retrieveDate = value; }
        }
    }
}

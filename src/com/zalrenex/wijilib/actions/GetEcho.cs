/*
 * Parameters for GetEchoAction: an optional radar-or-not choice, an optional file path and an
 * auto-power flag, all set only in constructors. The static instances cover the usual
 * combinations. The two "Off" variants pair a fixed radar value with a file name resolved through
 * DEVUT.SysOffPath, and have auto power off.
 */
using System;
using com.zalrenex.wijilib.actions.impl;

namespace com.zalrenex.wijilib.actions
{
    public class GetEcho : BaseActionParameters {
        private string _usFile;
        /// <summary>
        /// Null when no choice was given, as with the parameterless constructor and
        /// instanceAutoPower. The one-argument constructor always sets it.
        /// </summary>
        private bool? _isRadar;

        override public Type getActionType() {
            return typeof(GetEchoAction);
        }

        override public IExtendedAction getNewAction() {
            return new GetEchoAction();
        }

        public bool? isRadar() {
            return _isRadar;
        }

        public string getUsFile() {
            return _usFile;
        }

        private bool _autoPower;

        public bool isAutoPower() {
            return _autoPower;
        }

        public static readonly GetEcho instance = new GetEcho();
        public static readonly GetEcho instanceAutoPower = new GetEcho(null, null, true);
        public static readonly GetEcho instanceUsOff = new GetEcho(false, com.zalrenex.DEVUT.SysOffPath("UsSimpleEchoImage.bin"), false);
        public static readonly GetEcho instanceRadar = new GetEcho(true);
        public static readonly GetEcho instanceUs = new GetEcho(false);
        public static readonly GetEcho instanceRadarOff = new GetEcho(true, com.zalrenex.DEVUT.SysOffPath("RadarVideoEchogramm.bin"), false);

        public GetEcho() { }

        public GetEcho(bool radar) {
            _isRadar = radar;
        }

        public GetEcho(bool? radar, string usFile, bool autoPower) {
            _isRadar = radar;
            _usFile = usFile;
            _autoPower = autoPower;
        }
    }
}

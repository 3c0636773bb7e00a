/*
 * Adapts EchoRecalc to recalculators that work on fixed frame and parameter classes.
 * initConfiguration copies configuration values into a ten-entry _Us_TreatParam. setEcho copies
 * one EchoInfo into a _Us_Frame. The abstract treatEcho overload then fills a _Us_Diag with
 * distance, flags and calc data. setConfiguration must run before any treatEcho, getDistance or
 * getHeight call, because v3_param and _config are set only there.
 */
using System;

namespace com.zalrenex.welrilio.model {
    public abstract class EchoRecalcV3 : EchoRecalc {
        public class _Us_MeasParam {
            public byte Ver = 1;
            public ushort Freq;
            public ushort Volt = 65;
            public byte Pulse = 15;
            public byte Resol;
            public ushort Sample = 1000;
            public byte IntNb = 3;
            public byte IntType;
            public byte IntTh;
        }
        public class _Us_Frame {
            public byte Ver;
            public float Temp;
            public byte Noise;
            public _Us_MeasParam Param = new _Us_MeasParam();
            /// <summary>
            /// Sized from US_ECHO_MAX_SIZE when each frame is built; a change to that static value
            /// affects only frames made afterwards.
            /// </summary>
            public byte[] Echo = new byte[US_ECHO_MAX_SIZE];
            public static int US_ECHO_MAX_SIZE = 1000;
        }
        public class _Us_FrameHeader {
            public byte Ver;
            public float Temp;
            public byte Noise;
            public _Us_MeasParam Param = new _Us_MeasParam();
        }
        public class _Us_TreatParam {
            public static int US_TREATMENT_PARAM_CNT = 10;

            public char Type;
            public string Filter;
            public short[] P = new short[US_TREATMENT_PARAM_CNT];

            public _Us_TreatParam() {
                // Replaces the array from the field initializer with these defaults;
                // initConfiguration later overwrites all ten entries.
                P = new short[] { 0, 250, 80, 0, 10, 0, 0, 0, 0, 15 };
                Type = 'L';
                Filter = null;
            }
        }
        public class _Us_Diag {
            public ushort Distance;
            public float Temp;
            public ushort Saturation;
            public ushort DeadZone;
            public byte Noise;
            public byte Amplitude;
            public byte[] calc;
            public ushort SamplingError;
            public ushort LowSNR;
            public ushort NoSignal;
            public ushort WideDeadZone;
            public ushort EndHighPeak;
            /// <summary>
            /// Packs bit 0 of five fields into bits 0 to 4, e.g. LowSNR 1 and WideDeadZone 1 give 2
            /// + 8 = 10. The setter unpacks the same bits, so 10 sets those two fields back to 1
            /// and the others to 0.
            /// </summary>
            public ushort Flags {
                get { return (ushort)(
                      ((SamplingError & 0x01) << 0)
                    + ((LowSNR & 0x01) << 1)
                    + ((NoSignal & 0x01) << 2)
                    + ((WideDeadZone & 0x01) << 3)
                    + ((EndHighPeak & 0x01) << 4));
                }
                set {
                    SamplingError = (ushort)(value & 0x01);
                    LowSNR = (ushort)((value >> 1) & 0x01);
                    NoSignal = (ushort)((value >> 2) & 0x01);
                    WideDeadZone = (ushort)((value >> 3) & 0x01);
                    EndHighPeak = (ushort)((value >> 4) & 0x01);
                }
            }
        }
        public class _Us_TreatEcho {
            public float SoundSpeed;
            public float TimeLag;
            public float Resolution;
            public byte NoiseThr;
            public ushort IndStart;
            public ushort IndStop;
            public ushort DeadZone;
            public byte AmaxNoMat;
            public byte AmaxMat;
            public float AmaxRatio;
            public ushort PeakCnt;
            public ushort IntStart;
            public ushort IntStop;
            public byte DetectThr;
            public ushort IndMat;
            public ushort Distance;
            public byte[] Calc = new byte[1];
        }

        public int US_DEADZONE_ENDLEVEL = 0xF5;
        public ushort US_TREND_CURVE_SIZE = 0x0C;

        public _Us_TreatParam v3_param;

        /// <summary>
        /// Clears _extras first, so the result carries only diagnostics from this call.
        /// </summary>
        public override EchoRecalcResult treatEcho(EchoInfo echoInfo) {
            _extras = null;
            _Us_Diag resultat = new _Us_Diag();
            _Us_Frame v3_frame = setEcho(echoInfo);
            treatEcho(v3_frame, v3_param, resultat);
            return new EchoRecalcResult(resultat.calc, resultat.Distance, resultat.Flags, _extras);
        }

        /// <summary>
        /// Does the same work as treatEcho without building an EchoRecalcResult. _verboseLevel is
        /// set to 0 so no diagnostics are collected, and the distance returned is the ushort value
        /// the subclass wrote.
        /// </summary>
        public override int getDistance(EchoInfo echoInfo) {
            _verboseLevel = 0;
            _Us_Diag resultat = new _Us_Diag();
            _Us_Frame v3_frame = setEcho(echoInfo);
            treatEcho(v3_frame, v3_param, resultat);
            return resultat.Distance;
        }

        public override int getHeight(EchoInfo echoInfo) {
            _verboseLevel = 0;
            _Us_Diag resultat = new _Us_Diag();
            _Us_Frame v3_frame = setEcho(echoInfo);
            treatEcho(v3_frame, v3_param, resultat);
            return _config.getHauteurCapteur() - resultat.Distance;
        }

        /// <summary>
        /// Each P index takes one setting. The casts to short keep only the low 16 bits, so 40000
        /// would become -25536. A treatment type starting with S in either case selects 'S', and
        /// null or anything else gives 'L'. Filter only records whether EchoFilter is non-null, as
        /// an empty string, and holds none of its bytes.
        /// </summary>
        public override void initConfiguration() {
            v3_param = new _Us_TreatParam();
            v3_param.P[0] = (short)_config.getHauteurCapteur();
            v3_param.P[1] = (short)_config.getIntValue("exclusionZone");
            v3_param.P[2] = (short)_config.getIntValue("detectionTreshold");
            v3_param.P[3] = (short)_config.getIntValue("CorrectionOffset");
            v3_param.P[4] = (short)_config.getIntValue("noiseTreshold");
            v3_param.P[5] = (short)_config.getEchoFilterType();
            v3_param.P[6] = (short)_config.getIntValue("slopeFilterHeight");
            v3_param.P[7] = (short)_config.getIntValue("slopeFilterCoef");
            v3_param.P[8] = (short)_config.getIntValue("deadZoneMax");
            v3_param.P[9] = (short)_config.getIntValue("deadZoneRise");
            if (_config.getTreatmentType() != null && _config.getTreatmentType().StartsWith("S", StringComparison.OrdinalIgnoreCase)) {
                v3_param.Type = 'S';
            } else {
                v3_param.Type = 'L';
            }
            v3_param.Filter = EchoFilter != null ? "" : null;
        }

        public abstract ushort treatEcho(_Us_Frame v3_frame, _Us_TreatParam v3param, _Us_Diag v3_diag);

        /// <summary>
        /// Array.Copy throws when the echo has more points than the frame's array, and slots beyond
        /// the copied count stay zero. Frequency is stored divided by 1000, e.g. 40000 gives 40,
        /// and the other values are narrowed by their casts.
        /// </summary>
        public _Us_Frame setEcho(EchoInfo ei) {
            _Us_Frame v3_ef = new _Us_Frame();
            v3_ef.Ver = 0x01;
            v3_ef.Temp = (float)ei.getTemp();
            v3_ef.Noise = (byte)ei.getBruit();
            Array.Copy(ei.getPoints(), v3_ef.Echo, ei.getPoints().Length);
            v3_ef.Param.Ver = 0x01;
            v3_ef.Param.Freq = (ushort)(ei.getHertz() / 1000);
            v3_ef.Param.Volt = (ushort)ei.getVAlim();
            v3_ef.Param.Pulse = (byte)ei.getNbPulses();
            v3_ef.Param.Resol = (byte)ei.getBaseResolution();
            v3_ef.Param.Sample = (ushort)ei.getNbPoints();
            v3_ef.Param.IntNb = (byte)ei.getIntegrationNumber();
            v3_ef.Param.IntType = (byte)ei.getIntegrationType();
            v3_ef.Param.IntTh = (byte)ei.getIntegrationTreshold();
            return v3_ef;
        }
    }
}

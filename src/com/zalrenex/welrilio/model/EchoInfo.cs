/*
 * Decodes a raw sensor frame into an echo profile: a byte array of samples plus the scale offset
 * and resolution that map each sample index to a distance. The constructor runs readFrame, which
 * picks a layout from the data id and the first byte. It then fills the shared fields through
 * readUsFrame, readRadarFrame or the packed configuration path, and records failure in _inError.
 * Offset, resolution, x values, y values and edges are computed lazily on first access and cached;
 * setSoundSpeed and setSoundSpeedTempMultiplier clear the speed-dependent caches. findEdges
 * classifies the samples into edges that CalculateEchoFilter and MaskEdge turn into an echo filter
 * curve on its own grid. resample and createRealEchoFilter move that curve onto other grids.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;

namespace com.zalrenex.welrilio.model
{
    public class EchoInfo
    {
        /// <summary>
        /// Terms of the sound speed model in getSoundSpeed: base speed, plus multiplier times
        /// temperature, plus salinity times its multiplier, plus humidity multiplier times a fixed
        /// humidity. In air at 15 degrees this gives 331 + 9 + 0 + 0.62 = 340.62.
        /// </summary>
        private static double SOUND_SPEED_BASE = 331.0;
        private static double SOUND_SPEED_BASE_TEMP_MULTIPLIER = 0.6;
        private static double SOUND_SPEED_WATER = 1415.5;
        private static double SOUND_SPEED_WATER_TEMP_MULTIPLIER = 3.627;
        private static double SOUND_SPEED_WATER_SALINITY_MULTIPLIER = 1.13;
        /// <summary>
        /// Reference speeds returned by getRefSoundSpeedAt15. Resolutions are scaled by the ratio
        /// of the current speed to one of these.
        /// </summary>
        private static double SOUND_SPEED_REF_AT_15_AIR = 340;
        private static double SOUND_SPEED_REF_AT_15_WATER = 1469.905;
        private static double RELATIVE_HUMIDITY_MULTIPLIER = 0.0124;
        /// <summary>
        /// Humidity is always taken as 50, so the humidity term is 0.0124 * 50 = 0.62 with either
        /// multiplier.
        /// </summary>
        private static double RELATIVE_HUMIDITY_VALUE = 50; // Toujours considerer 50%
        /// <summary>
        /// Constants swapped in by setV4DefaultValues when the sensor name is recognised as V4. At
        /// 15 degrees they give 331.3 + 9.09 + 0.62 = 341.01.
        /// </summary>
        private static double SOUND_SPEED_BASE_V4 = 331.3;
        private static double SOUND_SPEED_BASE_TEMP_MULTIPLIER_V4 = 0.606;
        private static double RELATIVE_HUMIDITY_MULTIPLIER_V4 = 0.0124;

        /// <summary>
        /// Smallest frame readFrame accepts. It equals the fixed part of a type-1 frame: 1 type + 2
        /// size + 8 sensor id + 4 revision + 3 configuration + 2 supply + 2 temperature + 1 noise
        /// byte.
        /// </summary>
        private static int BASE_FRAME_LENGTH = 23;

        /// <summary>
        /// Data id for frames that have no sensor header. readFrame also uses it to re-parse a
        /// headered frame whose declared size or type does not check out.
        /// </summary>
        private const int ID_EXTRACT_ANSWER_US = 66;
        /// <summary>
        /// Amount MaskEdge adds to each sample value before writing it into the echo filter.
        /// </summary>
        private const int ECHOFILTER_MASK_VALUE = 10;
        /// <summary>
        /// Key read from the capability parameters to get the radar base start.
        /// </summary>
        private const string PARAM_DEPART = "Start";

        /// <summary>
        /// Stays -1 unless readOptions finds at least two trailing bytes or setValue is called.
        /// </summary>
        private int _value = -1;
        private int _nbPulses;
        private int _power;
        private int _nbEchantillons;
        private int _seuilInt;
        private int _typeInt;
        private int _nbInt;
        private int _hz;
        private double _temp;
        private int _bruit;
        private string _sensorType;
        private string _sensorName;
        private long _rev;
        private char _rev_pcb_ind;
        private byte _rev_pcb_nom;
        /// <summary>
        /// A negative value means the PCB fields have not yet been decoded from _rev. Each getPCB
        /// accessor checks this field before decoding.
        /// </summary>
        private int _rev_pcb_num = -1;
        private int _salinity;
        private int _medium;

        /// <summary>
        /// The value -1 is a "not computed yet" marker. getDecallageEchelle, getBaseResolution and
        /// getResolution compute and cache the value on first use when it is still -1.
        /// </summary>
        private double _decallageEchelle = -1;
        private double _baseResolution = -1;
        private double _resolution = -1;

        /// <summary>
        /// Starts with the air model. readUsFrame switches to the water constants when the medium
        /// byte is nonzero, and setV4DefaultValues swaps in the V4 constants.
        /// </summary>
        private double _soundSpeed = SOUND_SPEED_BASE;
        private double _soundSpeedTempMultiplier = SOUND_SPEED_BASE_TEMP_MULTIPLIER;

        private double _relativeHumidityMultiplier = RELATIVE_HUMIDITY_MULTIPLIER;

        private bool _isRadar;
        private int _radarLib;
        private float _radarStart;
        private byte _radarAvgFact;
        private byte _radarGain;
        private byte _radarDownSamplingFactor;
        private byte _radarProfile;
        private byte _radarHwaas;
        private bool _radarMaxSignalAtt;
        private bool _radarNoiseLevelNorm;
        private bool _radarDoCalibration;
        private int _radarOffset;
        private int _radarScaleRatio;
        private int _radarBaseStart;
        private bool _radarScaleAuto;

        private int _valim;

        private bool _inError;

        /// <summary>
        /// Index into the four-entry sensor resolution table, read from two bits by readConfFrame.
        /// It stays -1 for frames parsed by readUsFrame or readRadarFrame.
        /// </summary>
        private int _res = -1;

        /// <summary>
        /// trame d'origine
        /// </summary>
        private byte[] _frame;

        /// <summary>
        /// One byte per sample. Sample i lies at distance getDecallageEchelle() + i *
        /// getResolution().
        /// </summary>
        private byte[] _points;

        /// <summary>
        /// Caches of the sample distances and of the samples as doubles. They are filled by
        /// getXValues and getYValues.
        /// </summary>
        private double[] _xValues;
        private double[] _yValues;

        /// <summary>
        /// Echo filter data lives on its own grid. That grid is described by _echoFilterDecallage
        /// and _echofilterResolution, which stay NaN until setEchoFilter or CalculateEchoFilter
        /// sets them.
        /// </summary>
        private double[] _echoFilterYValues;
        private double[] _fakeEchoFilterYValues;
        private double[] _echoFilterXValues;
        private double _echoFilterDecallage = double.NaN;
        private double _echofilterResolution = double.NaN;

        private List<EdgeInfo> _edges;
        private IUsCapabilities _params;

        /// <summary>
        /// While this is zero or negative, isCriticalValue and isCriticalEdge treat every value as
        /// critical.
        /// </summary>
        private int _valueMaxPower = -1;

        private byte[] _fakeEchoFilter;
        private byte[] _echoFilter;
        private double[] _realEchoFilterY;
        /// <summary>
        /// Margins and fraction that the three-argument CalculateEchoFilter passes on. The matching
        /// properties expose them.
        /// </summary>
        private int _defaultXmargin = 20;
        private int _defaultYmargin;
        private double _maxPercentToLet = 0.5;

        /// <summary>
        /// Fraction of the gap between noise and the highest peak that an edge maximum must exceed
        /// for findEdges to keep it.
        /// </summary>
        private double _edgesTreshold = 0.3;

        /// <summary>
        /// Uses this echo's scale offset, sample count and resolution.
        /// </summary>
        public KeyValuePair<PointF, PointF> transformP6P7ToCoordinates(int p6, int p7)
        {
            return transformP6P7ToCoordinates(p6, p7, getDecallageEchelle(), getPoints().Length, getResolution());
        }

        /// <summary>
        /// Turns p6 (value at distance 0) and p7 (drop over the whole range, as a percent of
        /// nPoints) into two points, with X as distance and Y as value. Example: p6=100, p7=50,
        /// nPoints=100, offset 0, resolution 10 gives a range end of 1000 and an end value of
        /// 100-50=50, so the points are (0,100) and (1000,50).
        /// </summary>
        public KeyValuePair<PointF, PointF> transformP6P7ToCoordinates(int p6, int p7, double decEchelle, int nPoints, double resolution)
        {
            PointF p1 = new PointF(0, p6);
            double x = p6 - (p7 / 100.0) * nPoints;
            // Distance of the range end, rounded to three decimals so that
            // transformCoordinatesToP6P7 uses the same figure.
            double y = Math.Round(decEchelle + nPoints * resolution, 3);
            // If the line would go below zero before the range end, the end point moves to where
            // it reaches zero. Example: p6=100, p7=200 gives x=-100, so y becomes 1000/200*100=500
            // and the end point is (500,0).
            if(x < 0)
            {
                y = (y / (p6 - x)) * p6;
                x = 0;
            }
            PointF p2 = new PointF((float)y, (float)x);

            return new KeyValuePair<PointF, PointF>(p1, p2);
        }

        public KeyValuePair<int, int> transformCoordinatesToP6P7(KeyValuePair<PointF, PointF> coord)
        {
            return transformCoordinatesToP6P7(coord, getDecallageEchelle(), getPoints().Length, getResolution());
        }

        /// <summary>
        /// Inverse of transformP6P7ToCoordinates. It takes the line's value at distance 0 as p6 and
        /// its drop to the range end as a percent of nPoints. Round trip: (0,100),(1000,50) gives
        /// m=0.05, p=100, x0=50, p7=50. The clamped pair (0,100),(500,0) gives m=0.2, x0=-100,
        /// p7=200.
        /// </summary>
        public KeyValuePair<int, int> transformCoordinatesToP6P7(KeyValuePair<PointF, PointF> coord, double decEchelle, int nPoints, double resolution)
        {
            int y0 = 0;
            int p7 = 0;
            double x0 = -1;
            
            // The slope is taken as the drop per unit of distance, so a falling line has positive
            // m.
            double m = (coord.Key.Y - coord.Value.Y) / (coord.Value.X - coord.Key.X);
            // Intercept: the line's value at distance 0.
            double p = coord.Key.Y + m * coord.Key.X;

            x0 = p - m * Math.Round(decEchelle + nPoints * resolution, 3);

            y0 = (int)Math.Round(p);
            p7 = (int)Math.Round(100.0 * (p - x0) / nPoints);

            return new KeyValuePair<int, int>(y0, p7);
        }

        public double diffPointToCurve(PointF point, KeyValuePair<PointF, PointF> curve)
        {
            // With a as the drop per unit of X, the line's value at point.X is Key.Y + a*Key.X -
            // a*point.X. Example: curve (0,100)-(1000,50) and point (500,80) give a=0.05, a line
            // value of 75 and a result of 5.
            double a = (curve.Key.Y - curve.Value.Y) / (curve.Value.X - curve.Key.X);
            double v = a * point.X;

            // A positive result means the point is above the line, whatever its direction.
            if (curve.Key.Y > curve.Value.Y) // b > 0 // courbe descendante
            {
                v = (curve.Key.Y + a * curve.Key.X) - v;
            }
            else // courbe ascendante
            {
                v = (curve.Key.Y + a * curve.Key.X) - v;
            }

            return point.Y - v;
        }

        /// <summary>
        /// Scans backwards from toPoint and returns the highest index whose sample lies strictly
        /// above the P6/P7 line. The range is clamped to the sample array first. If no sample is
        /// above the line, fromPoint (after clamping) is returned, so that result alone does not
        /// show that the sample at fromPoint is above the line.
        /// </summary>
        public int findLastPointAboveP6P7(int p6, int p7, int fromPoint, int toPoint)
        {
            KeyValuePair<PointF, PointF> coord = transformP6P7ToCoordinates(p6, p7);
            if (fromPoint < 0) fromPoint = 0;
            if (toPoint >= _points.Length) toPoint = _points.Length - 1;

            for (int i = toPoint; i >= fromPoint; i--)
            {
                // Each sample is placed at its rounded distance from getXValue, the same axis the
                // line was built on.
                double difference = diffPointToCurve(new PointF((float)getXValue(i), _points[i]), coord);

                if (difference > 0)
                {
                    return i;
                }
            }
            return fromPoint;
        }

        public double diffFromP6P7(int p6, int p7, int point)
        {
            // An out-of-range index returns -100, which lies outside the byte range of any real
            // difference.
            if( point < 0 || point >= _points.Length)
            {
                return -100;
            }

            // A non-positive p6 means no line, so the raw sample value is returned.
            if(p6 <= 0)
            {
                return _points[point];
            }

            KeyValuePair<PointF, PointF> coord = transformP6P7ToCoordinates(p6, p7);
            return diffPointToCurve(new PointF((float)getXValue(point), _points[point]), coord);
        }

        /// <summary>
        /// Keeps the given frame reference. _params is still null here, so radar frames record -1
        /// as base start until setSensor provides the parameters.
        /// </summary>
        public EchoInfo(byte[] trame, int dataId)
        {
            _frame = trame;
            _inError = !readFrame(trame, dataId);
        }

        public byte[] getFrame()
        {
            return _frame;
        }

        public bool isInError()
        {
            return _inError;
        }

        /// <summary>
        /// The fixed radar block holds exactly 26 bytes before the samples: 1 type, 1 count, 3 lib,
        /// 4 start, 4 resolution, 2 sample count, 1+1 integration, 1 scale, 1 offset, 1 average, 1
        /// gain, 2 option bits, 2 temperature and 1 noise byte.
        /// </summary>
        private bool readRadarFrame(byte[] frame, int index /* taille card */)
        {
            _isRadar = true;

            if (index < 0 || frame.Length - index < 26)
            {
                Trace.TraceWarning("Radar echo header is too small : " + frame.Length + "B");
                return false;
            }

            int type = frame[index++]; // version radar (1) - v5.1 (2)
            int nPLLU = frame[index++]; // NPLLU (n;15)

            // A 24-bit value: this byte is the high part and the next 16 bits are added below it.
            // The mask keeps a negative getInt16 result from subtracting.
            _radarLib = frame[index++] << 16;
            _radarLib += (Utilities.getInt16(frame, index) & 0xFFFF/* cast unsingned short */);
            index += 2;

            _radarStart = Utilities.getFloat(frame, index);
            index += 4;
            // For radar the scale offset is the transmitted start. getDecallageEchelle never
            // recomputes it because its lazy path is for non-radar frames only.
            _decallageEchelle = _radarStart;
            if(_params != null)
            {
                // Without parameters the base start is -1. getRadarBaseStart then falls back to
                // the rounded real start, and setSensor fills it in later.
                _radarBaseStart = _params.getIntValue(PARAM_DEPART);
            }
            else
            {
                _radarBaseStart = -1;
            }

            _resolution = Utilities.getFloat(frame, index);
            index += 4;
            // The base resolution is the rounded float, while _resolution keeps the exact value.
            _baseResolution = (int)Math.Round(_resolution);

            _nbEchantillons = (Utilities.getInt16(frame, index) & 0xFFFF /* cast unsigned short */);
            index += 2;

            _nbInt = frame[index++];
            _typeInt = frame[index++];

            // Read as a signed byte, so raw values from 0x80 upward become negative.
            _radarScaleRatio = (sbyte)frame[index++]; // facteur d'amplitude

            _radarOffset = frame[index++]; // offset

            _radarAvgFact = frame[index++]; // avg factor

            _radarGain = frame[index++]; // gain

            // Packed options. Bits 0-2 are downsampling, 3-5 profile, 6-11 HWAAS, and 12 to 15 are
            // single flags. Example 0x104B gives downsampling 3, profile 1, HWAAS 1 and max signal
            // attenuation on.
            uint optionBoolarr = (uint)(Utilities.getInt16(frame, index) & 0xFFFF/* cast unsingned short */);
            index += 2;

            _radarDownSamplingFactor = (byte)(optionBoolarr & 0x00000007/*(0000 0111)*/); // Downsampling
            _radarProfile = (byte)((optionBoolarr >> 3) & 0b00000111); // Profile
            _radarHwaas = (byte)((optionBoolarr >> 6) & 0b00111111); // HWAAS
            _radarMaxSignalAtt = (((optionBoolarr >> 12) & 0x01) == 1);
            _radarNoiseLevelNorm = (((optionBoolarr >> 13) & 0x01) == 1);
            _radarDoCalibration = (((optionBoolarr >> 14) & 0x01) == 1);
            _radarScaleAuto = (((optionBoolarr >> 15) & 0x01) == 1);

            // Signed hundredths of a degree, so 2150 becomes 21.5.
            _temp = Utilities.getInt16(frame, index) / 100.0;
            index += 2;

            _bruit = frame[index++]; // noise value

            // Checked only after the header is read, because the sample count comes from the
            // header.
            if (frame.Length - index < _nbEchantillons)
            {
                Trace.TraceWarning("Radar echo size is too small : " + frame.Length + "B for " + _nbEchantillons + " points");
                return false;
            }

            _points = new byte[_nbEchantillons];
            System.Array.Copy(frame, index, _points, 0, _nbEchantillons);
            index += _nbEchantillons;

            // Bytes after the samples are optional. readOptions only reads a value when at least
            // two remain.
            readOptions(frame, index,  frame.Length - index);

            return true;
        }

        /// <summary>
        /// The fixed ultrasonic block is 18 bytes before the samples: 1 type, 1 period, 2
        /// frequency, 2 supply, 1 pulses, 1 base resolution, 2 sample count, 3 integration bytes, a
        /// 4-byte float temperature and 1 noise byte.
        /// </summary>
        private bool readUsFrame(byte[] frame, int index, bool useMedium)
        {
            if (index < 0 || frame.Length - index < 18)
            {
                Trace.TraceWarning("Echo header is too small : " + frame.Length + "B");
                return false;
            }

            int type = frame[index++];
            int updatePeriod = frame[index++];

            _hz = (Utilities.getInt16(frame, index) & 0xFFFF/* cast unsingned short */);
            // The frequency is sent in thousands, so 40 becomes 40000.
            _hz *= 1000;
            index += 2;

            _valim = (Utilities.getInt16(frame, index) & 0xFFFF/* cast unsingned short */);
            index += 2;

            _nbPulses = frame[index++];
            _baseResolution = frame[index++];

            _nbEchantillons = (Utilities.getInt16(frame, index) & 0xFFFF /* cast unsigned short */);
            index += 2;

            _nbInt = frame[index++];

            _typeInt = frame[index++];
            _seuilInt = frame[index++];

            // Only the type-2 header path sets useMedium. The threshold byte is then reread as the
            // medium: 0 keeps the air model, any other value switches to water, and 2 also sets
            // salinity 35, which adds 35 * 1.13 = 39.55 to the speed.
            if(useMedium)
            {
                _medium = _seuilInt;
                if(_medium > 0)
                {
                    _soundSpeed = SOUND_SPEED_WATER;
                    _soundSpeedTempMultiplier = SOUND_SPEED_WATER_TEMP_MULTIPLIER;
                    _salinity = (_medium == 2)?35:0;
                }
            }

            // Here the temperature is a float, unlike the hundredths used in radar and type-1
            // frames.
            _temp = Utilities.getFloat(frame, index);
            // Must follow the medium handling, because getResolutionAt reads _medium and the sound
            // speed fields. Setting _resolution here also stops getResolution from recomputing it
            // from _res.
            _resolution = getResolutionAt(_baseResolution, _temp);
            index += 4;

            _bruit = frame[index++];

            if (frame.Length - index < _nbEchantillons)
            {
                Trace.TraceWarning("Echo size is too small : " + frame.Length + "B for " + _nbEchantillons + " points");
                return false;
            }

            _points = new byte[_nbEchantillons];
            System.Array.Copy(frame, index, _points, 0, _nbEchantillons);
            index += _nbEchantillons;

            // Any bytes left after the samples go to readOptions.
            readOptions(frame, index, frame.Length - index);

            return true;
        }

        /// <summary>
        /// Picks the layout. With the headerless data id, first byte 2 means a radar block and
        /// anything else an ultrasonic block, both starting at byte 0. Otherwise the first byte is
        /// the header type: 1 packed configuration, 2 header plus ultrasonic block, 3 header plus
        /// radar block. The fallback re-parse with the headerless id returns straight from its
        /// branch, so the recursion never goes deeper than one level.
        /// </summary>
        private bool readFrame(byte[] frame, int dataId)
        {
            _isRadar = false;
            // Rejects null and short frames before any byte is indexed.
            if (frame == null || frame.Length < BASE_FRAME_LENGTH)
            {
                Trace.TraceWarning("Echo size is really too small : " + ((frame == null) ? "null " : frame.Length + "B"));
                return false;
            }

            int index = 0;
            int size = 0;

            if (dataId == ID_EXTRACT_ANSWER_US)
            {
                if (frame[0] == 2)
                {
                    return readRadarFrame(frame, 0);
                }
                else
                {
                    return readUsFrame(frame, 0, false);
                }
            }

            // Cleared so that getHertz below derives the frequency from the sensor type and PCB
            // instead of a value from a previous parse.
            _hz = -1;

            if (frame[0] == 1)
            {
                index = 1;

                // The declared size is only compared against the received length. A shorter frame
                // is re-parsed as headerless.
                size = Utilities.getInt16(frame, index);
                if( frame.Length < size)
                {
                    return readFrame(frame, ID_EXTRACT_ANSWER_US);
                }
                index += 2;

                // The sensor id takes 8 bytes. Its first 7 characters form the type used by
                // getHertz and getSensorResolutions, so Substring needs a name of at least 7
                // characters.
                _sensorName = Utilities.getIdCapteur(frame, index);
                if (com.zalrenex.wijilib.DeviceInformations.isV4(_sensorName))
                {
                    // Applied before anything derives from the sound speed, so the later offset
                    // and resolution use the V4 constants.
                    setV4DefaultValues();
                }
                _sensorType = _sensorName.Substring(0, 7);
                index += 8;

                // Masked so the 32 bits stay unsigned inside the long.
                _rev = Utilities.getInt32(frame, index) & 0xFFFFFFFFL;
                index += 4;

                // Needs _sensorType and _rev, both set just above. With _hz at -1 the frequency is
                // derived and stored.
                _hz = getHertz();

                // The three packed configuration bytes set the pulse count, power, sample count,
                // resolution index and integration fields.
                readConfFrame(frame, index);
                index += 3;

                // Uses the sample count just decoded. For example, 200 points need at least 223
                // bytes; anything shorter is re-parsed as headerless.
                if (frame.Length < getNbPoints() + BASE_FRAME_LENGTH)
                {
                    return readFrame(frame, ID_EXTRACT_ANSWER_US);
                }

                _valim = (Utilities.getInt16(frame, index) & 0xFFFF/* cast unsingned short */);
                index += 2;

                // Signed hundredths of a degree.
                _temp = Utilities.getInt16(frame, index) / 100.0;
                index += 2;

                _bruit = frame[index++];

                _points = new byte[getNbPoints()];
                System.Array.Copy(frame, index, _points, 0, getNbPoints());
                index += getNbPoints();

                readOptions(frame, index, frame.Length - index);
            }
            else if (frame[0] == 2)
            {
                index = 1;
                size = Utilities.getInt16(frame, index);
                index += 2;

                _sensorName = Utilities.getIdCapteur(frame, index);
                if (com.zalrenex.wijilib.DeviceInformations.isV4(_sensorName))
                {
                    setV4DefaultValues();
                }
                _sensorType = _sensorName.Substring(0, 7);

                // The declared size excludes the type byte and the two size bytes, so a size of
                // 100 needs 103 received bytes.
                if( frame.Length < size + 3)
                {
                    Trace.TraceWarning("Echo size is too small " + _sensorName + " : received size " + frame.Length +
                        " < given size " + (size + 3));
                    return readFrame(frame, ID_EXTRACT_ANSWER_US);
                }

                index += 8;

                _rev = Utilities.getInt32(frame, index) & 0xFFFFFFFFL;
                index += 4;

                // A 32-bit supply value. readUsFrame then overwrites _valim with the 16-bit field
                // from its own block.
                _valim = (int)(Utilities.getInt32(frame, index) & 0xFFFFFFFFL);
                index += 4;

                // Passing true lets the ultrasonic block's threshold byte select air or water.
                return readUsFrame(frame, index, true);
            }
            else if(frame[0] == 3)
            {
                // Set early so that any use before readRadarFrame already treats the echo as
                // radar. readRadarFrame sets it again.
                _isRadar = true;
                index = 1;
                size = Utilities.getInt16(frame, index);
                index += 2;

                _sensorName = Utilities.getIdCapteur(frame, index);
                if (com.zalrenex.wijilib.DeviceInformations.isV4(_sensorName))
                {
                    setV4DefaultValues();
                }
                _sensorType = _sensorName.Substring(0, 7);

                if (frame.Length < size + 3)
                {
                    Trace.TraceWarning("Echo size is too small " + _sensorName + " : received size " + frame.Length +
                        " < given size " + (size + 3));
                    return readFrame(frame, ID_EXTRACT_ANSWER_US);
                }

                index += 8;

                _rev = Utilities.getInt32(frame, index) & 0xFFFFFFFFL;
                index += 4;

                // Here the supply value is 16 bits, and readRadarFrame does not change it.
                _valim = (Utilities.getInt16(frame, index) & 0xFFFF/* cast unsingned short */);
                index += 2;

                return readRadarFrame(frame, index);
            }
            else
            {
                Trace.TraceWarning("Echo type not recognized ");
                return readFrame(frame, ID_EXTRACT_ANSWER_US);
            }

            // Only the type-1 branch falls through to here; every other branch returns a parse
            // result.
            return true;
        }

        public bool isRadar()
        {
            return _isRadar;
        }

        public int getRadarLib()
        {
            return _radarLib;
        }

        public float getRadarRealStart()
        {
            return _radarStart;
        }

        /// <summary>
        /// Prefers the base start taken from the parameters. Otherwise it rounds the transmitted
        /// start, so 203.6 becomes 204.
        /// </summary>
        public int getRadarBaseStart()
        {
            if(_radarBaseStart >= 0)
            {
                return _radarBaseStart;
            }
            else
            {
                return (int)Math.Round(_radarStart);
            }
        }

        public byte getRadarAvgFact()
        {
            return _radarAvgFact;
        }

        public byte getRadarGain()
        {
            return _radarGain;
        }

        public byte getRadarDownSamplingFactor()
        {
            return _radarDownSamplingFactor;
        }

        public byte getRadarProfile()
        {
            return _radarProfile;
        }

        public byte getRadarHwaas()
        {
            return _radarHwaas;
        }

        public bool getReadarMaxSignalAtt()
        {
            return _radarMaxSignalAtt;
        }

        public bool getRadarNoiseLevelNorm()
        {
            return _radarNoiseLevelNorm;
        }


        public int getVAlim()
        {
            return _valim;
        }

        public int getIntegrationNumber()
        {
            return _nbInt;
        }

        public int getIntegrationType()
        {
            return _typeInt;
        }

        public int getIntegrationTreshold()
        {
            return _seuilInt;
        }

        /// <summary>
        /// Maps the 7-character sensor type to a frequency in Hz. A type that matches none of the
        /// lists, including null, falls to the PCB rule. PCB number 54 with nomenclature 0 or 2
        /// gives 75000, and everything else gives 117000.
        /// </summary>
        public int getHertz(string type, int pcb_num, char pcb_ind, byte pcb_nom)
        {
            if ("IJM0120".Equals(type))
            {
                return 180000;
            }
            if ("IJM0112".Equals(type) || "IJM0117".Equals(type) || "IJM0118".Equals(type))
            {
                return 200000;
            }
            if ("IJM0111".Equals(type) || "IJM0114".Equals(type) || "IJM0116".Equals(type) || "IJM0121".Equals(type))
            {
                return 117000;
            }
            if ("IJM0110".Equals(type) || "IJM0113".Equals(type) || "IJM0115".Equals(type))
            {
                return 75000;
            }

            if ("IJM0108".Equals(type) || "IJM0119".Equals(type))
            {
                return 40000;
            }
            if(pcb_num == 54)
            {
                if( pcb_nom == 0 || pcb_nom == 2)
                {
                    return 75000;
                }
            }
            return 117000;
        }

        /// <summary>
        /// All three PCB accessors test _rev_pcb_num, so one decode fills all three fields.
        /// </summary>
        public int getPCBNum()
        {
            if( _rev_pcb_num < 0)
            {
                getPCBInfos();
            }
            return _rev_pcb_num;
        }

        public char getPCBIndice()
        {
            if (_rev_pcb_num < 0)
            {
                getPCBInfos();
            }
            return _rev_pcb_ind;
        }

        public byte getPCBNomenclature()
        {
            if (_rev_pcb_num < 0)
            {
                getPCBInfos();
            }
            return _rev_pcb_nom;
        }

        /// <summary>
        /// Fields of _rev: bits 20-31 hold the PCB number, bits 15-19 the index letter with 1
        /// meaning 'A', and bits 11-14 the nomenclature. Example:
        /// (54&lt;&lt;20)|(2&lt;&lt;15)|(2&lt;&lt;11) gives 54, 'B' and 2.
        /// </summary>
        private void getPCBInfos()
        {
            _rev_pcb_num = (int)((_rev & 0x0FFF00000L) >> 20);
            _rev_pcb_ind = (char)('A' + ((_rev >> 15) & 0x1F) - 1);
            _rev_pcb_nom = (byte)((_rev >> 11) & 0x0F);
        }

        /// <summary>
        /// A positive _hz comes from the ultrasonic block or from an earlier derivation. Otherwise
        /// the frequency is derived from the type and PCB fields, which are decoded if needed.
        /// </summary>
        public int getHertz()
        {
            if (_hz > 0)
            {
                return _hz;
            }
            return getHertz(_sensorType, getPCBNum(), getPCBIndice(), getPCBNomenclature());
        }

        public long getRevision()
        {
            return _rev;
        }

        public string getSensorName()
        {
            return _sensorName;
        }

        /// <summary>
        /// Unpacks three configuration bytes. The pulse field is stored as count/3 - 1 and the
        /// sample field as count/25 - 1, so fields of 3 and 7 give 12 pulses and 200 samples.
        /// Always returns true.
        /// </summary>
        public bool readConfFrame(byte[] frame, int index)
        {
            _nbPulses = Utilities.getByteBits(frame[index], 0, 4);
            _nbPulses = (_nbPulses + 1) * 3;

            _power = Utilities.getByteBits(frame[index], 4);

            index++;

            _nbEchantillons = Utilities.getByteBits(frame[index], 0, 6);
            _nbEchantillons = (_nbEchantillons + 1) * 25;

            _res = Utilities.getByteBits(frame[index], 6, 2);

            index++;

            _seuilInt = Utilities.getByteBits(frame[index], 0, 4);
            _typeInt = Utilities.getByteBits(frame[index], 4, 2);

            _nbInt = Utilities.getByteBits(frame[index], 6);

            index++;

            return true;
        }

        /// <summary>
        /// Only the first two bytes after the samples are read, as the value. Any further bytes are
        /// ignored.
        /// </summary>
        public bool readOptions(byte[] frame, int index, int size)
        {
            if (size < 2)
            {
                return false;
            }

            _value = Utilities.getInt16(frame, index);

            return true;
        }

        public void setValue(int value)
        {
            _value = value;
        }

        /// <summary>
        /// Computed once for non-radar echoes from the pulse count, the _hz field and the current
        /// temperature; radar keeps the start read from the frame.
        /// </summary>
        public double getDecallageEchelle()
        {
            if (_decallageEchelle == -1 && !_isRadar)
            {
                _decallageEchelle = getDecallageEchelle(getNbPulses(), _hz, _temp);
            }
            return _decallageEchelle;
        }

        public static double getDecallageEchelleAir(int nbPulses, int freq, double temp)
        {
            // Static air variant: base speed plus temperature term only, without salinity,
            // humidity or V4 constants.
            return 500.0 * (nbPulses - 0.5) / freq * (SOUND_SPEED_BASE + SOUND_SPEED_BASE_TEMP_MULTIPLIER * temp);
        }

        public double getDecallageEchelle(int nbPulses, int freq, double temp)
        {
            if (_isRadar)
            {
                return _radarStart;
            } 
            else
            {
                // The offset is 500 * (pulses - 0.5) / frequency * sound speed. With 12 pulses,
                // 40000 Hz and 340.62 this is 5750 / 40000 * 340.62 ≈ 48.96.
                return 500.0 * (nbPulses - 0.5) / freq * getSoundSpeed(temp);
            }
        }

        public int getNbPulses()
        {
            return _nbPulses;
        }

        /// <summary>
        /// Uses the current model fields, so setSoundSpeed, setSoundSpeedTempMultiplier, the medium
        /// and V4 defaults all affect the result. Water at 15 degrees with salinity 35 gives 1415.5
        /// + 54.405 + 39.55 + 0.62 = 1510.075.
        /// </summary>
        public double getSoundSpeed( double temp )
        {
            return _soundSpeed 
                + _soundSpeedTempMultiplier * temp 
                + _salinity * SOUND_SPEED_WATER_SALINITY_MULTIPLIER
                + _relativeHumidityMultiplier * RELATIVE_HUMIDITY_VALUE;
        }

        /// <summary>
        /// Medium 0 is air. Any other medium uses the water reference.
        /// </summary>
        public double getRefSoundSpeedAt15()
        {
            if(_medium == 0)
            {
                return SOUND_SPEED_REF_AT_15_AIR;
            } else
            {
                return SOUND_SPEED_REF_AT_15_WATER;
            }
        }

        /// <summary>
        /// The lazy path only runs for non-radar frames that have a resolution index, meaning
        /// type-1 frames. It uses the 15-degree reference speed plus salinity instead of the
        /// current temperature. Example: table index 1 of the default table in air gives 500 *
        /// 0.0000235 * 340 = 3.995.
        /// </summary>
        public double getBaseResolution()
        {
            if(_baseResolution == -1 && _res > -1 && !_isRadar)
            {
                _baseResolution = 500.0 * getSensorResolutions(_sensorType)[_res] * (getRefSoundSpeedAt15() + _salinity * SOUND_SPEED_WATER_SALINITY_MULTIPLIER);
            }
            Trace.TraceWarning("getBaseResolution : " + _baseResolution);
            return _baseResolution;
        }

        /// <summary>
        /// Ultrasonic and radar blocks already set _resolution, so the lazy non-radar path serves
        /// type-1 frames. It uses the speed at the current temperature, so index 1 of the default
        /// table at 15 degrees gives 500 * 0.0000235 * 340.62 ≈ 4.002.
        /// </summary>
        public double getResolution()
        {
            if( _resolution == -1)
            {
                if (_isRadar)
                {
                    _resolution = _baseResolution;
                } else
                {
                    _resolution = 500.0 * getSensorResolutions(_sensorType)[_res] * getSoundSpeed(_temp);
                }
            }
            Trace.TraceWarning("getResolution : " + _resolution);
            return _resolution;
        }

        public int getResolutionIndice()
        {
            return _res;
        }

        public static double getResolutionAtAir( double baseResolution, double temp)
        {
            // Static air variant with the constants written out. At 15 degrees (331 + 9) / 340 =
            // 1, so the result is base * 0.99875, for example 4 becomes 3.995.
            return baseResolution / 340.0 * (331.0 + 0.6 * temp) * 0.99875;
        }

        /// <summary>
        /// Scales the base resolution by the ratio of the current speed to the reference speed,
        /// with the 0.99875 factor applied in air only. Air at 15 degrees with base 4 gives 4 / 340
        /// * 340.62 * 0.99875 ≈ 4.002.
        /// </summary>
        public double getResolutionAt(double baseResolution, double temp )
        {
            if (_isRadar)
            {
                return baseResolution;
            }
            else
            {
                return (baseResolution / getRefSoundSpeedAt15()) * getSoundSpeed( temp )
                    * ((_medium == 0)?0.99875:1);// ici correction si _medium == 0
            }
        }

        /// <summary>
        /// Matches against the full sensor name; the substring tests in the static overload work
        /// the same on the name or the 7-character type.
        /// </summary>
        private double[] getSensorResolutions()
        {
            return getSensorResolutions(_sensorName);
        }

        /// <summary>
        /// Four factors per table, selected by sensor and indexed by the resolution index from
        /// readConfFrame.
        /// </summary>
        private static double[] _resolutionsM0111 = { 0.0000117500, 0.0000235000, 0.0000412000, 0.0000590000 };
        private static double[] _resolutionsM0110 = { 0.0000235000, 0.0000412000, 0.0000590000, 0.0000118000 };
        private static double[] _resolutionsM0108 = { 0.0000412000, 0.0000590000, 0.0000118000, 0.0000236000 };
        private static double[] _resolutionsM0119 = { 0.0000412000, 0.0000590000, 0.0000118000, 0.0000177000 };

        /// <summary>
        /// Substring matching, tried in the order shown. Null or unmatched types get the first
        /// table.
        /// </summary>
        private static double[] getSensorResolutions(string sensorType)
        {
            if(sensorType != null)
            {
                if (sensorType.IndexOf("M0110") >= 0 || sensorType.IndexOf("M0113") >= 0 || sensorType.IndexOf("M0115") >= 0)
                {
                    return _resolutionsM0110;
                }

                if (sensorType.IndexOf("M0108") >= 0)
                {
                    return _resolutionsM0108;
                }

                if (sensorType.IndexOf("M0119") >= 0)
                {
                    return _resolutionsM0119;
                }
            }
            return _resolutionsM0111;
        }

        public int getNbPoints()
        {
            return _nbEchantillons;
        }

        public byte[] getPoints()
        {
            return _points;
        }

        /// <summary>
        /// Distance of the end of the range: samples times resolution, plus the offset.
        /// </summary>
        public double getMaxValue()
        {
            return getNbPoints() * getResolution() + getDecallageEchelle();
        }

        /// <summary>
        /// Changing the speed changes distances. The non-radar offset is reset for lazy
        /// recomputation, cached x values, echo filter x values and edges are dropped, and the
        /// resolution is recomputed at once from the base resolution. Cached y values depend only
        /// on the samples and are kept.
        /// </summary>
        public void setSoundSpeed(double value)
        {
            _soundSpeed = value;
            if (!_isRadar)
            {
                _decallageEchelle = -1;
            }

            _xValues = null;
            _echoFilterXValues = null;
            _edges = null;
            _resolution = getResolutionAt(getBaseResolution(), _temp);
        }

        /// <summary>
        /// Same invalidation as setSoundSpeed, for the temperature multiplier.
        /// </summary>
        public void setSoundSpeedTempMultiplier(double value)
        {
            _soundSpeedTempMultiplier = value;
            if (!_isRadar)
            {
                _decallageEchelle = -1;
            }

            _xValues = null;
            _echoFilterXValues = null;
            _edges = null;

            _resolution = getResolutionAt(getBaseResolution(), _temp);
        }

        /// <summary>
        /// Without samples an empty array is returned and nothing is cached, so a later call
        /// computes the values again.
        /// </summary>
        public double[] getXValues()
        {
            if (_xValues == null)
            {
                if (_points == null)
                {
                    return new double[0];
                }

                _xValues = getXValues(getDecallageEchelle(), getResolution(), _points.Length);
            }

            return _xValues;
        }

        /// <summary>
        /// Each distance is rounded to a whole number. With offset 48.96 and resolution 4 this
        /// gives 49, 53, 57 and so on, because 48.96 + 4 = 52.96 rounds to 53.
        /// </summary>
        public static double[] getXValues(double decallage, double resolution, int nbPoints)
        {
            double[] result = new double[nbPoints];

            for (int index = 0; index < nbPoints; index++)
            {
                result[index] = Math.Round(decallage + (index * resolution));
            }

            return result;
        }

        /// <summary>
        /// Returns a sample value for each requested distance. The requested distances must be
        /// ascending. Sample indices are walked forward with them, and distances past the last
        /// sample take the last value. Between samples, max picks the larger neighbour; otherwise
        /// the value is linearly interpolated.
        /// </summary>
        public double[] getYValuesAt(double[] xvalues, bool max)
        {
            getXValues();

            double[] yvalues = new double[xvalues.Length];

            int uindex = 0;
            int sindex = 0;
            int delta = 0;

            // Requests below the first sample distance take the first sample value.
            while (xvalues[uindex] < _xValues[0])
            {
                yvalues[uindex] = _points[0];
                delta = uindex++;
            }

            // Restarts at the last leading request, or at 0 if there were none, so the main loop
            // recomputes that entry.
            uindex = delta;

            while (uindex < xvalues.Length)
            {

                // Moves sindex forward until the next sample is at or beyond the request, stopping
                // at the second-to-last sample so sindex + 1 stays in range.
                while (_xValues[sindex + 1] < xvalues[uindex]
                        && sindex < (_xValues.Length - 2))
                {
                    sindex++;
                }

                if (_xValues[(sindex + 1)] < xvalues[uindex])
                {
                    yvalues[uindex] = _points[sindex + 1];
                }
                else if (xvalues[uindex] == _xValues[sindex + 1])
                {
                    yvalues[uindex] = _points[sindex + 1];
                }
                else
                {
                    if (max)
                    {
                        yvalues[uindex] = (_points[sindex] > _points[(sindex + 1)])
                                ? _points[sindex]
                                : _points[(sindex + 1)];
                    }
                    else
                    {
                        // This equals p[s] + (p[s+1] - p[s]) * (x - X[s]) / (X[s+1] - X[s]). With
                        // X 49,53, values 10,30 and x 51 it gives 20. When x equals X[s] the inner
                        // division gives infinity and the result is p[s].
                        yvalues[uindex] = Math.Round(_points[sindex]
                                + (_points[(sindex + 1)] - _points[sindex])
                                / ((_xValues[(sindex + 1)] - _xValues[sindex]) / (xvalues[uindex] - _xValues[sindex])));

                    }
                }
                uindex++;
            }

            return yvalues;
        }

        public static double getXValue(double decallage, double resolution, int indice)
        {
            // Scaled by 10 before rounding, unlike the instance getXValue. resample uses this on
            // both grids, so its comparisons work at one decimal place.
            return Math.Round((decallage + (indice * resolution)) * 10.0);
        }

        public double getXValue(int indice)
        {
            // Rounded to a whole number without scaling, matching the getXValues array.
            return Math.Round((getDecallageEchelle() + (indice * getResolution())));
        }

        public int getIndiceFromValue(double value, double decEchelle, double res)
        {
            // Nearest sample index for a distance. With offset 48.96 and resolution 4, a distance
            // of 57 gives round(2.01) = 2. The result can be negative or past the end, so callers
            // clamp it.
            return (int)Math.Round((value - decEchelle) / res);
        }

        public int getIndiceFromValue(double value)
        {
            return getIndiceFromValue(value, getDecallageEchelle(), getResolution());
        }

        /// <summary>
        /// The cached copy as doubles; without samples an empty, uncached array is returned.
        /// </summary>
        public double[] getYValues()
        {
            if (_yValues == null)
             {
                if (_points == null)
                {
                    return new double[0];
                }

                _yValues = new double[_points.Length];
                System.Array.Copy(_points, 0, _yValues, 0, _points.Length);
            }

            return _yValues;
        }
        /// <summary>
        /// Same copy-and-cache rule for the echo filter.
        /// </summary>
        public double[] getEchoFilterYValues()
        {
            if (_echoFilterYValues == null)
            {
                if (_echoFilter == null)
                {
                    return new double[0];
                }

                _echoFilterYValues = new double[_echoFilter.Length];
                System.Array.Copy(_echoFilter,0,_echoFilterYValues,0,_echoFilter.Length);
            }

            return _echoFilterYValues;
        }

        /// <summary>
        /// Same copy-and-cache rule for the fake filter.
        /// </summary>
        public double[] getFakeEchoFilterYValues()
        {
            if (_fakeEchoFilterYValues == null)
            {
                if (_fakeEchoFilter == null)
                {
                    return new double[0];
                }

                _fakeEchoFilterYValues = new double[_fakeEchoFilter.Length];
                System.Array.Copy(_fakeEchoFilter, 0, _fakeEchoFilterYValues, 0, _fakeEchoFilter.Length);
            }

            return _fakeEchoFilterYValues;
        }
        /// <summary>
        /// The filter distances come from the filter's own offset and resolution. setEchoFilter and
        /// CalculateEchoFilter set these before the filter is used, and setSoundSpeed clears this
        /// cache.
        /// </summary>
        public double[] getEchoFilterXValues()
        {
            if (_echoFilterXValues == null)
            {
                if (_echoFilter == null)
                {
                    return new double[0];
                }

                _echoFilterXValues = new double[_echoFilter.Length];
                double decallage = _echoFilterDecallage;
                if (double.IsNaN(decallage))
                {
                    getDecallageEchelle(getNbPulses(), getHertz(), 15.0);
                }
                double resolution = _echofilterResolution;
                if (double.IsNaN(resolution))
                {
                    getBaseResolution();
                }

                _echoFilterXValues = getXValues(decallage,resolution, _echoFilter.Length);
            }

            return _echoFilterXValues;
        }
        /// <summary>
        /// Both curves move from the stored filter grid to the new one. The grid fields are updated
        /// only afterwards, because resample needs the old grid. The cached arrays are then
        /// dropped.
        /// </summary>
        public void resampleEchoFilter(double newDecEchelle, double newResolution, int newNbPoints, bool max)
        {
            _echoFilter = resample(_echoFilter, _echoFilterDecallage, _echofilterResolution, newDecEchelle, newResolution, newNbPoints, max);
            _fakeEchoFilter = resample(_fakeEchoFilter, _echoFilterDecallage, _echofilterResolution, newDecEchelle, newResolution, newNbPoints, max);

            _echoFilterDecallage = newDecEchelle;
            _echofilterResolution = newResolution;
            _echoFilterXValues = null;
            _echoFilterYValues = null;
            _fakeEchoFilterYValues = null;
        }

        /// <summary>
        /// Recupčre une valeur pour chaque valeur de curve. Chaque valeur de la courbe rčelle doit donc ętre replacée sur un point de la courbe de base. Il y a donc
        /// interpolation. Si la méthode "max" est spécifiée, conserve la valeur maximale. Sinon, interpoles les valeurs autour des points de la nouvelle
        /// courbe. dec, resolution, etc sont une description de la courbe originale.
        /// </summary>
        /// <param name="curve">Courbe rééchantillonnées</param>
        /// <param name="dec">Décalllage de la courbe rééchantillonnée</param>
        /// <param name="resolution">Résolution de la courbe rééchantillonnée</param>
        /// <param name="newDecEchelle">Nouveau décalage échantillonnage</param>
        /// <param name="newResolution">Nouvelle résolution</param>
        /// <param name="newNbPoints">Nouveau nombre de points</param>
        /// <param name="max">Rééchantillonnage max (Dans le cas de souscente)</param>
        /// <returns>Nouvelles valeurs de points.</returns>
        public byte[] resample(byte[] curve, double dec, double resolution, double newDecEchelle, double newResolution, int newNbPoints, bool max)
        {
            // Returns the same array, not a copy, when there is nothing to resample or the grid is
            // unchanged.
            if( curve == null || curve.Length == 0 || ((dec == newDecEchelle) && resolution == newResolution && newNbPoints == curve.Length))
            {
                return curve;
            }

            byte[] newValues = new byte[newNbPoints];
            int index = 0;
            byte y = 0;
            double nextX = 0;
            // Old and new distances both come from the ten-times-scaled static getXValue.
            double prevX = getXValue(dec, resolution, 0);
            double interpPrevX = 0;

            for(int i =0; i<newValues.Length; i++)
            {
                nextX = getXValue(newDecEchelle, newResolution, i);

                // Advances through the old curve until its distance reaches the new point.
                // interpPrevX keeps the old distance just before it.
                if(prevX < nextX && index < curve.Length)
                {
                    y = 0;
                    while(prevX < nextX && index < curve.Length)
                    {
                        index++;
                        if(index >= curve.Length) break;

                        interpPrevX = prevX;
                        prevX = getXValue(dec, resolution, index);
                    }
                    // Past the old end, the last old sample is used.
                    if( index >= curve.Length)
                    {
                        index = curve.Length - 1;
                    }
                  
                }

                // An exact distance match, or a new point before the second old sample, takes the
                // old value directly.
                if(prevX == nextX || index == 0)
                {
                    y = curve[index];
                } else
                {
                    if (!max)
                    {
                        // Once the new index reaches the old length, the last old value is used
                        // instead of interpolating.
                        if( i >= curve.Length)
                        {
                            y = curve[curve.Length - 1];
                        } else
                        {
                            // l'index courant est un index suppleemntaire, il faut donc interpolÚr
                            double val = (nextX - interpPrevX) / (prevX - interpPrevX);
                            y = (byte)(curve[index - 1] + val * (curve[index] - curve[index - 1]));
                        }

                    }
                    else if (max)
                    {
                        // The max mode keeps the larger of the two old neighbours.
                        y = curve[index];
                        if (curve[index - 1] > curve[index])
                        {
                            y = curve[index - 1];
                        }
                    }
                }

                newValues[i] = y;
            }

            return newValues;
        }

        /// <summary>
        /// Only changes what getSoundSpeed returns from now on. Offset, resolution and x values
        /// already cached are kept.
        /// </summary>
        internal void setRelativeHumidityMultiplier(double rh)
        {
            _relativeHumidityMultiplier = rh;
        }

        /// <summary>
        /// readFrame calls this right after reading the sensor name, before any offset or
        /// resolution is derived.
        /// </summary>
        internal void setV4DefaultValues()
        {
            _soundSpeed = SOUND_SPEED_BASE_V4;
            _relativeHumidityMultiplier = RELATIVE_HUMIDITY_MULTIPLIER_V4;
            _soundSpeedTempMultiplier = SOUND_SPEED_BASE_TEMP_MULTIPLIER_V4;
        }

        public int DefaultYmargin { get => _defaultYmargin; set => _defaultYmargin = value; }
        public int DefaultXmargin { get => _defaultXmargin; set => _defaultXmargin = value; }
        public double MaxPercentToLet { get => _maxPercentToLet; set => _maxPercentToLet = value; }
        public double EdgesTreshold { get => _edgesTreshold; set => _edgesTreshold = value; }

        /// <summary>
        /// Returns a new list, so callers can change it without touching the cache. The EdgeInfo
        /// objects themselves are shared.
        /// </summary>
        public List<EdgeInfo> getEdges()
        {
            if (_edges == null)
            {
                findEdges();
            }

            return new List<EdgeInfo>(_edges);
        }

        /// <summary>
        /// The first edge marked as holding the value, or null when none is.
        /// </summary>
        public EdgeInfo getValueEdge()
        {
            if (_edges == null)
            {
                findEdges();
            }

            for(int index = 0; index < _edges.Count; index++)
            {
                if(_edges[index].ContainsValue)
                {
                    return _edges[index];
                }
            }

            return null;
        }

        /// <summary>
        /// Indique si la valeur passée en paramčtre doit ętre considéré comme une valeur critique (cad proche de la valeur de saturation).
        /// </summary>
        /// <param name="position">La position à considérer</param>
        /// <returns>true / false</returns>
        public bool isCriticalEdge(double position)
        {
            if (_valueMaxPower <= 0)
            {
                return true;
            }
            int indice = getIndiceFromValue(position);
            if (indice > 0 && indice < _points.Length)
            {
                if (isCriticalValue(_points[indice]))
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Indique si la valeur passée en paramčtre doit ętre considéré comme une valeur critique (cad proche de la valeur de saturation).
        /// </summary>
        /// <param name="value">La valeur ŕ considérer</param>
        /// <returns>true / false</returns>
        protected bool isCriticalValue(byte value)
        {
            if( _valueMaxPower <= 0)
            {
                return true;
            }
            if (value > _valueMaxPower * 0.7)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Recherche toutes les arętes d'une courbe.
        /// </summary>
        /// <returns></returns>
        protected List<EdgeInfo> findEdges()
        {
            // The cache is replaced before scanning, so an echo without samples caches an empty
            // list.
            _edges = new List<EdgeInfo>();

            if(_points == null)
            {
                return _edges;
            }

            // The exclusion zone parameter is multiplied by 10, converted to a sample index, and
            // kept at 1 or more so that index-1 lookups stay valid.
            int xExclusionIndex = 1;

            if (_params != null && _params.getZoneExclusion() > 0)
            {
                xExclusionIndex = getIndiceFromValue(_params.getZoneExclusion() * 10);
            }

            if(xExclusionIndex < 1)
            {
                xExclusionIndex = 1;
            }

            // identifier les arętes
            byte[] state = new byte[_points.Length];

            int maxEdge = 0;
            bool heigt15mFound = false;

            // First pass: each interior sample is classified from d = p[i+1] - p[i-1]. A local
            // peak gets 1, d > 4 gets 2 (rising), d < -2 gets 0 (falling), and anything else gets
            // 1. Example 10,12,20 gives d = 10, so 2. The first and last samples keep state 0.
            for (int index = 1; index < _points.Length - 1; index++)
            {
                double diff = _points[index + 1] - _points[index - 1];

                byte currentState = 1; // pente
                if (_points[index] > _points[index + 1] && _points[index] > _points[index - 1])
                {
                    currentState = 1; // angle
                }
                else if (diff > 4)// le boolen de test permet de supprimer des marges de 1? mais sur des pentes plus douces
                {
                    currentState = 2; // arete montante
                }
                else if (diff < -2)// le boolen de test permet de supprimer des marges de 1? mais sur des pentes plus douces
                {
                    currentState = 0; // arete descendante
                }

                // This latches after the first rising sample. From then on, samples beyond the
                // exclusion index raise the running maximum used for the threshold.
                if (currentState == 2)
                {
                    heigt15mFound = true;
                }

                if (index > xExclusionIndex
                    && heigt15mFound && _points[index] > maxEdge)
                {
                    maxEdge = _points[index];
                }

                state[index] = currentState;
            }

            // Sample index of the value position, after the correction offset is removed.
            int xValueIndex = getXValueIndex(getValueWithoutOffset());

            // Threshold = noise + fraction * (peak - noise). A peak of 120, noise 20 and fraction
            // 0.3 give 50.
            maxEdge = (int)((maxEdge - _bruit) * _edgesTreshold + _bruit);

            // Calculer les arętes
            double dy = getResolution() * 2;
            int edgeStart = -1;
            int edgeMax = -1;
            byte edgeMaxValue = 0;
            int prevState = -1;
            bool edgeEndPossible = false;

            bool valuefound = false;

            // Second pass, a state machine starting at the exclusion index. An edge opens on a
            // rising sample and tracks its maximum. It becomes closable after a falling sample. It
            // closes when a new rise starts below the maximum, or when a low sample appears (30 or
            // less, or below twice the noise) outside rising runs.
            for (int index = xExclusionIndex; index < state.Length; index++)
            {
                int currentState = state[index];
                if (((currentState == 2 && prevState != 2 && _points[index] < edgeMaxValue)
                                || ((_points[index] <= 30 || _points[index] < 2 * _bruit) && currentState != 0 && prevState != 2))
                                && edgeEndPossible && edgeMax > 0)
                { // fin d'arete
                    // The edge holds the value when the value index lies before the edge's maximum
                    // index and after its start minus dy.
                    bool hasValue = (xValueIndex < edgeMax && xValueIndex + dy > edgeStart);
                    valuefound |= hasValue;

                    // The first edge found gets twice the tolerance before its start.
                    if( !hasValue && _edges.Count == 0
                        && xValueIndex < edgeMax && xValueIndex + 2 * dy > edgeStart)
                    {
                        hasValue = true;
                    }
                    // An edge is kept if its maximum exceeds both the threshold and noise + 20, or
                    // if it holds the value. With noise 20 and threshold 50 the maximum must
                    // exceed 50.
                    if ((edgeMaxValue > maxEdge && edgeMaxValue > 20 + _bruit) || hasValue)
                    { // sauver les arętes
                        EdgeInfo ei = new EdgeInfo(this, edgeStart, edgeStart, edgeMax, index, edgeMaxValue, hasValue);
                        _edges.Add(ei);
                    }
                    // The edge fields are reset, so an edge still open when the loop ends is not
                    // saved.
                    edgeMax = -1;
                    edgeMaxValue = 0;
                    edgeStart = -1;
                    edgeEndPossible = false;
                }
                if (edgeMax > 0 && currentState == 0)
                { // fin d'arete possible
                    edgeEndPossible = true;
                }
                if (currentState == 2)
                {
                    // An edge starts on a rising sample that follows a non-rising one while no
                    // edge is open. Inside an open edge, a rise right after a fall moves the start
                    // and keeps the maximum so far.
                    if ((prevState != 2 && edgeMax < 0) || (prevState == 0 && edgeMax > 0))
                    { // début d'arete
                        edgeStart = index;
                    }
                }
                else
                {
                    if (edgeStart > 0 && prevState > 0 && _points[index] > edgeMaxValue)
                    { // nouveau point max
                        // Records the index and the value of the new maximum in one step.
                        edgeMaxValue = _points[edgeMax = index];
                    }
                }
                prevState = currentState;
            }

            // If no edge claimed the value during the scan, the first saved edge whose index range
            // contains the value index is marked.
            if (!valuefound)
            {
                for (int xx = 0; xx < _edges.Count; xx++)
                {
                    if (xValueIndex >= _edges[xx].EdgeBeginIndice && xValueIndex <= _edges[xx].EdgeEndIndice)
                    {
                        _edges[xx].setHasValue(true);
                        break;
                    }
                }
            }

            // With the max power unknown, isCriticalValue returns true, so every edge is marked
            // critical.
            for (int xx = 0; xx < _edges.Count; xx++)
            {
                if (isCriticalValue(_edges[xx].EdgeValue))
                {
                    _edges[xx].setCritical(true);
                }
            }

            return _edges;
        }

        public int getBruit()
        {
            return _bruit;
        }

        public double getTemp()
        {
            return _temp;
        }

        public int getValue()
        {
            return _value;
        }

        /// <summary>
        /// Without parameters there is no correction offset to subtract.
        /// </summary>
        public int getValueWithoutOffset()
        {
            if(_params == null)
            {
                return _value;
            } else
            {
                return _value - _params.getCorrectionOffset();
            }
        }

        /// <summary>
        /// Stores a clone of the parameters. The base start is filled only when it is negative,
        /// which happens for radar frames read before any parameters existed; non-radar echoes keep
        /// 0.
        /// </summary>
        public void setSensor(IUsCapabilities value)
        {
            _params = value.clone();
            if (_radarBaseStart < 0)
            {
                _radarBaseStart = _params.getIntValue(PARAM_DEPART);
            }
        }

        public IUsCapabilities getParams()
        {
            return _params;
        }

        public IJIDevice getSensor()
        {
            if (_params == null)
            {
                return null;
            }
            return _params.getDevice();
        }

        /// <summary>
        /// Stores the arrays as given. The grid is set only if still unknown: radar uses the base
        /// start, other echoes the offset at 15 degrees with the base resolution. The result is a
        /// grid that does not depend on temperature.
        /// </summary>
        public void setEchoFilter(byte[] echoFilter, byte[] fakeEchoFilter)
        {
            _echoFilter = echoFilter;
            _fakeEchoFilter = fakeEchoFilter;
            if (double.IsNaN(_echoFilterDecallage))
            {
                _echoFilterDecallage = _isRadar?getRadarBaseStart():getDecallageEchelle(getNbPulses(), getHertz(), 15.0);
            }
            if(double.IsNaN(_echofilterResolution))
            {
                _echofilterResolution = getBaseResolution();
            }
            _echoFilterXValues = null;
            _echoFilterYValues = null;
            _fakeEchoFilterYValues = null;
        }

        public bool HasEchoFilter()
        {
            return (_echoFilter != null) && (_echoFilter.Length > 0);
        }

        public byte[] getEchoFilter()
        {
            return _echoFilter;
        }

        public byte[] getFakeEchoFilter()
        {
            return _fakeEchoFilter;
        }

        public double[] getRealEchoFilterYValues()
        {
            if (_realEchoFilterY == null)
            {
                createRealEchoFilter();
            }

            return _realEchoFilterY;
        }

        /// <summary>
        /// Maps the filter, stored on the 15-degree grid, onto the current temperature by scaling
        /// each output index by speed / reference speed and rounding half up. For air at 25 degrees
        /// the ratio is 346.62 / 340 ≈ 1.0195, so output index 50 reads filter index 51.
        /// </summary>
        public void createRealEchoFilter()
        {
            if (_echoFilter == null || _echoFilter.Length == 0)
            {
                _realEchoFilterY = new double[0];
                return;
            }

            _realEchoFilterY = new double[_echoFilter.Length];
            float multiplier = (float)((float)getSoundSpeed(_temp) / getRefSoundSpeedAt15());

            
            // A ratio below 1 walks down from the last index. Every scaled index is then at or
            // below the source index, so it stays in range.
            if (multiplier < 1)
            {
                int indexfake = _realEchoFilterY.Length - 1;
                while (indexfake > 0)
                {
                    float indexCalc = indexfake * multiplier;
                    ushort index = (ushort)indexCalc;
                    if (indexCalc - index >= 0.5)
                    {
                        index++;
                    }

                    if (index == 0)
                    {
                        _realEchoFilterY[indexfake] = (_echoFilter[0]);
                    }
                    else
                    {
                        _realEchoFilterY[indexfake] = (_echoFilter[index]);
                    }

                    indexfake--;
                }
            }
            else if (multiplier > 1)
            {
                int indexfake = 0;
                while (indexfake < _realEchoFilterY.Length )
                {
                    float indexCalc = indexfake * multiplier;
                    ushort index = (ushort)indexCalc;
                    if (indexCalc - index >= 0.5)
                    {
                        index++;
                    }
                    // A ratio above 1 can scale past the end; such entries take the last filter
                    // value.
                    if(index >= _realEchoFilterY.Length)
                    {
                        _realEchoFilterY[indexfake] = (_echoFilter[_realEchoFilterY.Length - 1]);
                    } else
                    {
                        _realEchoFilterY[indexfake] = (_echoFilter[index]);
                    }

                    indexfake++;
                }
            }
        }

        /// <summary>
        /// maxToLet lowers the filter below the value edge: (EdgeValue - noise) * fraction + noise
        /// * 0.5. EdgeValue 120, noise 20 and fraction 0.5 give 60. It stays 0 without edges,
        /// without a value edge or with a non-positive fraction.
        /// </summary>
        public void CalculateEchoFilter(List<EdgeInfo> edges, EdgeInfo valueEdge, bool add)
        {
            int maxToLet = 0;
            if(_maxPercentToLet > 0.0 && edges != null)
            {
                if(valueEdge != null)
                {
                    maxToLet = (int)Math.Round((valueEdge.EdgeValue - _bruit) * _maxPercentToLet + _bruit * 0.5);
                }
            }
            
            CalculateEchoFilter(_defaultYmargin, edges, add, _defaultXmargin, maxToLet);
        }

        /// <summary>
        /// Calcule la courbe echofilter de point ŕ partir de la liste d'arętes. Controle également la validité d'une arete.
        /// </summary>
        /// <param name="ymargin">Marge en y</param>
        /// <param name="edges">Liste des arętes</param>
        /// <param name="add">Précédent Echofilter</param>
        /// <param name="xmarginmm">Marge en x en mm</param>
        public void CalculateEchoFilter(int ymargin, List<EdgeInfo> edges, bool add, int xmarginmm, int maxToLet)
        {
            byte[] echoFilter = null;
            byte[] fakeEchoFilter = null;

            // A fresh filter also resets the grid to the 15-degree offset (the base start for
            // radar) and the base resolution. In add mode the existing grid and values are kept.
            if (!add || _echoFilter == null || _echoFilter.Length == 0)
            {
                _echoFilter = new byte[_points.Length];
                _echoFilterDecallage = getDecallageEchelle(getNbPulses(), getHertz(), 15.0);
                if(_isRadar)
                {
                    _echoFilterDecallage = getRadarBaseStart();
                }
                _echofilterResolution = getBaseResolution();

                _echoFilterXValues = null;
                _echoFilterYValues = null;
            }
            else
            {
                echoFilter = _echoFilter;
            }

            if (!add || _fakeEchoFilter == null || _fakeEchoFilter.Length == 0)
            {
                _fakeEchoFilter = new byte[_points.Length];
                _fakeEchoFilterYValues = null;
            }
            else
            {
                fakeEchoFilter = _fakeEchoFilter;
            }

            // The x margin becomes a whole number of samples. A margin of 20 with resolution 4
            // gives ceil(0.5) = 1 sample, so xborder is 4 * 1 * 10 = 40.
            int xbordsIndices = (int)Math.Ceiling(xmarginmm / (_echofilterResolution * 10.0));
            double xborder = (xmarginmm > 0) ? _echofilterResolution * xbordsIndices * 10 : 0;

            double[] xcoords = getEchoFilterXValues();

            // In add mode the existing arrays are written in place, so values outside the edges
            // stay as they were.
            if (echoFilter == null)
            {
                echoFilter = new byte[xcoords.Length];
            }
            if (fakeEchoFilter == null)
            {
                fakeEchoFilter = new byte[xcoords.Length];
            }

            getXValues();
            int uindex = 0;
            int sindex = 0;
            int delta = 0;
            int edgeIndex = 0;
            // Filter points before the first sample distance are zeroed. The loop then restarts at
            // the last of them, as in getYValuesAt.
            while (xcoords[uindex] < _xValues[0])
            {
                echoFilter[uindex] = 0;
                fakeEchoFilter[uindex] = 0;
                delta = uindex++;
            }

            uindex = delta;

            while (uindex < xcoords.Length)
            {

                // The point lies in the current edge's window, which runs from the edge begin
                // minus the x border up to the edge end.
                if (edges != null                    
                    && edges.Count > edgeIndex
                    && xcoords[uindex] >= (edges[edgeIndex].EdgeBegin - xborder)
                    && xcoords[uindex] <= edges[edgeIndex].EdgeEnd)
                {
                    // With a margin, the value is the sample at or just before the point, raised
                    // to the maximum over xbordsIndices samples ahead. Past the edge's
                    // EdgeDistance it looks behind instead, which widens the filter on both
                    // flanks.
                    if (xborder > 0)
                    {
                        int newValue;
                        int index;

                        if(_xValues[sindex + 1] <= xcoords[uindex])
                        {
                            index = sindex + 1;
                        } else
                        {
                            index = sindex;
                        }
                        newValue = _points[index];

                        int kv;
                        if( edges[edgeIndex].EdgeDistance >= xcoords[uindex])
                        {
                            for(kv = 1; kv <= xbordsIndices; kv ++)
                            {
                                if (index + kv < _points.Length)
                                {
                                    newValue = (_points[index + kv] > newValue) ? _points[index + kv] : newValue;
                                }
                            }
                        } else
                        {
                            for (kv = -1; kv >= -xbordsIndices; kv--)
                            {
                                if (index + kv >= 0)
                                {
                                    newValue = (_points[index + kv] > newValue) ? _points[index + kv] : newValue;
                                }
                            }
                        }

                        //borders
                        fakeEchoFilter[uindex] = (byte)newValue;
                        newValue -= maxToLet;
                        newValue += ymargin;
                        if (newValue < 0)
                        {
                            newValue = 0;
                        }
                        if (newValue > 255)
                        {
                            newValue = 255;
                        }
                        echoFilter[uindex] = (byte)newValue;
                    }
                    else
                    {
                        if (_xValues[sindex + 1] <= xcoords[uindex])
                        {
                            int newValue = _points[sindex + 1];
                            fakeEchoFilter[uindex] = (byte)newValue;

                            newValue -= maxToLet;
                            newValue += ymargin;
                            if (newValue < 0)
                            {
                                newValue = 0;
                            }
                            if (newValue > 255)
                            {
                                newValue = 255;
                            }

                            echoFilter[uindex] = (byte)newValue;


                        }
                        else
                        {
                            // Linear interpolation between the surrounding samples, the same
                            // formula as in getYValuesAt.
                            int newValue = (byte)Math.Round(_points[sindex] + (_points[sindex + 1] - _points[sindex]) / ((_xValues[sindex + 1] - _xValues[sindex]) / (xcoords[uindex] - _xValues[sindex])));
                            fakeEchoFilter[uindex] = (byte)newValue;

                            newValue -= maxToLet;
                            newValue += ymargin;
                            if (newValue < 0)
                            {
                                newValue = 0;
                            }
                            if (newValue > 255)
                            {
                                newValue = 255;
                            }
                            echoFilter[uindex] = (byte)newValue;
                        }
                    }
                }
                else if (!add)
                {
                    // Outside the edges, and when not adding, the point is zeroed unless it
                    // already falls inside the next edge's window.
                    if (edges == null || edges.Count <= edgeIndex + 1 || !(xcoords[uindex] >= (edges[edgeIndex + 1].EdgeBegin - xborder)))
                    {
                        fakeEchoFilter[uindex] = 0;
                        echoFilter[uindex] = 0;
                    }
                    //fill echofilter with 0 value
                }

                // Moving to the next edge skips the uindex increment, so the same point is tested
                // again against that edge.
                if (edges != null && edges.Count > edgeIndex && xcoords[uindex] >= edges[edgeIndex].EdgeEnd   )
                {
                    edgeIndex++;
                    continue;
                }

                // Aligns sindex with the next point before advancing, so the lookups above always
                // read the sample pair around it.
                while (_xValues[sindex + 1] < xcoords[uindex]
                    && sindex < (_xValues.Length - 2))
                {
                    sindex++;
                }
                uindex++;
            }

            // Both arrays replace the stored ones, even in add mode where they are the same
            // arrays.
            _echoFilter = echoFilter;
            _fakeEchoFilter = fakeEchoFilter;
        }

        /// <summary>
        /// Masque une arete (le l'indice min au max de l'arete).
        /// </summary>
        /// <param name="edge">L'arete à masquer</param>
        public void MaskEdge( EdgeInfo edge)
        {
            // Sets the echo filter over the edge to the sample value plus the mask margin, clamped
            // to 255. Only filter points whose distance lies within the edge's begin and end are
            // written.
            if (edge == null)
            {
                return;
            }

            double[] xcoords = getEchoFilterXValues();

            if (_echoFilter == null || _echoFilter.Length == 0)
            {
                _echoFilter = new byte[xcoords.Length];
            }

            int newValue;
            int ymargin = ECHOFILTER_MASK_VALUE;
            int uindex = 0;
            int sindex = 0;
            getXValues();
            // The edge bounds are converted on the filter grid and widened by one index on each
            // side; the start is clamped to 0 and the end is limited by the loop.
            int istart = Math.Max(0, getIndiceFromValue(edge.EdgeBegin, _echoFilterDecallage, _echofilterResolution) - 1);
            int iend = getIndiceFromValue(edge.EdgeEnd, _echoFilterDecallage, _echofilterResolution) + 1;

            uindex = istart;

            while (uindex <= iend && uindex < xcoords.Length)
            {

                while (_xValues[sindex + 1] < xcoords[uindex]
                        && sindex < (_xValues.Length - 2))
                {
                    sindex++;
                }

                if (xcoords[uindex] >= edge.EdgeBegin && xcoords[uindex] <= edge.EdgeEnd)
                {

                    if (_xValues[sindex + 1] < xcoords[uindex])
                    {
                        newValue = _points[sindex + 1] + ymargin;
                        if (newValue < 0)
                        {
                            newValue = 0;
                        }
                        if (newValue > 255)
                        {
                            newValue = 255;
                        }
                        _echoFilter[uindex] = (byte)newValue;
                    }
                    else if (xcoords[uindex] == _xValues[sindex + 1])
                    {
                        newValue = _points[sindex + 1] + ymargin;
                        if (newValue < 0)
                        {
                            newValue = 0;
                        }
                        if (newValue > 255)
                        {
                            newValue = 255;
                        }
                        _echoFilter[uindex] = (byte)newValue;
                    }
                    else
                    {
                        // Interpolated sample plus the margin, as in getYValuesAt.
                        newValue = ymargin+(byte)Math.Round(_points[sindex] + (_points[sindex + 1] - _points[sindex])
                            / ((_xValues[sindex + 1] - _xValues[sindex]) / (xcoords[uindex] - _xValues[sindex])));
                        if (newValue < 0)
                        {
                            newValue = 0;
                        }
                        if (newValue > 255)
                        {
                            newValue = 255;
                        }
                        _echoFilter[uindex] = (byte)newValue;
                    }
                }


                uindex++;
            }

        }

        /// <summary>
        /// getXValueIndex gives the first sample at or above the distance, or the last sample. At
        /// an exact match or the first sample that value is returned; otherwise the larger of the
        /// two neighbours, or a linear interpolation between them. Distances past the last sample
        /// return the last value.
        /// </summary>
        public byte getYValueAt(double distance, bool max)
        {
            int index;
            getYValues();
            if ((index = getXValueIndex(distance)) == -1)
            {
                return (byte)_yValues[0];
            }
            if (_xValues[index] >= distance)
            {// si la valeur est inférieure a la distance indexée
                if (index == 0 || _xValues[index] == distance)
                {
                    return (byte)_yValues[index];
                }
                if (max)
                {
                    return (byte)Math.Max(_yValues[index], _yValues[index - 1]);
                }
                return (byte)Math.Round(_yValues[index - 1] + (_yValues[index] - _yValues[index - 1])
                        / ((_xValues[index] - _xValues[index - 1]) / (distance - _xValues[index - 1])));
            }
            return (byte)_yValues[index];
        }

        /// <summary>
        /// Same lookup as the byte overload, but the interpolated result is returned as a double
        /// without rounding.
        /// </summary>
        public double getYValueAt(double distance)
        {
            int index;
            getYValues();
            if ((index = getXValueIndex(distance)) == -1)
            {
                return _yValues[0];
            }
            if (_xValues[index] >= distance)
            {// si la valeur est inférieure a la distance indexée
                if (index == 0 || _xValues[index] == distance)
                {
                    return (byte)_yValues[index];
                }
                return _yValues[index - 1] + (_yValues[index] - _yValues[index - 1])
                        / ((_xValues[index] - _xValues[index - 1]) / (distance - _xValues[index - 1]));
            }
            return _yValues[index];
        }

        /// <summary>
        /// Binary search over the ascending sample distances. It returns the exact match, or the
        /// first index above the distance whose predecessor is below it; 0 below the first sample
        /// and the last index above the end. Example: distances 49, 53, 57, 61 with 55 return 2.
        /// The samples must not be empty.
        /// </summary>
        public int getXValueIndex(double distance)
        {
            getXValues();
            int eval = _xValues.Length;
            int sval = 0;
            int index = ((eval - sval) / 2) + sval;
            while (true)
            {
                if (_xValues[index] == distance)
                {
                    return index;
                }
                if (_xValues[index] < distance)
                {// si la valeur est inférieure a la distance
                    // indexée
                    if (index == (_xValues.Length - 1))
                    {
                        return index;
                    }
                    sval = index;
                    index = ((eval - sval) / 2) + sval;
                    continue;
                }
                if (_xValues[index] > distance)
                {
                    if (index > 0 && _xValues[index - 1] < distance)
                    {
                        return index;
                    }
                    if (index == 0)
                    {
                        return 0;
                    }
                    eval = index;
                    index = ((eval - sval) / 2) + sval;
                }
            }
        }

        /// <summary>
        /// Calcule la premičre valeur dont la valeur est strictement inférieure au paramčtre spécifié.
        /// </summary>
        /// <param name="value">Le seuil de valeur</param>
        /// <param name="deadZone">La zone morte</param>
        /// <returns></returns>
        protected int getFirstValueIndiceSmallerThan(int value, double deadZone)
        {
            // Returns -1 without samples or when no sample from the dead-zone index on is below
            // the value.
            int deadZoneIndice = 0;
            if (_points == null)
            {
                return -1;
            }

            if (!double.IsNaN(deadZone) && deadZone > 0)
            {
                // The dead zone is a distance and is converted to a starting index, clamped at 0
                // below.
                deadZoneIndice = getIndiceFromValue(deadZone);
            }
            if (deadZoneIndice < 0)
            {
                deadZoneIndice = 0;
            }

            // trouver le premier indice dont la valeur avoisine devient
            // inférieure
            for (int i = deadZoneIndice; i < _points.Length; i++)
            {
                if (_points[i] < value)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Calcule la premičre valeur dont la valeur est strictement inférieure au paramčtre spécifié.
        /// </summary>
        /// <param name="value">Le seuil de valeur</param>
        /// <param name="deadZone">La zone à négliger</param>
        /// <returns></returns>
        public double getFirstValueSmallerThan(int value, double deadZone)
        {
            // Turns the found index into its rounded distance; -1 means none.
            int indiceValue = getFirstValueIndiceSmallerThan(value, deadZone);
            if (indiceValue >= 0)
            {
                return getXValue(indiceValue);
            }
            return -1;
        }

        /// <summary>
        /// Calcule le rapport signal sur bruit.
        /// </summary>
        /// <param name="deadZone">La zone à négliger</param>
        /// <returns></returns>
        public double getSnr(double deadZone)
        {
            // Peak of the value edge divided by the noise, so 120 over 20 gives 6. Returns -1
            // without samples or without a value edge.
            int deadZoneIndice = 0;
            if (_points == null)
            {
                return -1;
            }

            if (!double.IsNaN(deadZone) && deadZone > 0)
            {
                deadZoneIndice = getIndiceFromValue(deadZone);
            }
            if (deadZoneIndice < 0)
            {
                deadZoneIndice = 0;
            }

            EdgeInfo valueEdge = getValueEdge();
            if (valueEdge == null)
            {
                return -1;
            }

            return (double)(valueEdge.EdgeValue) / (double)_bruit;
        }

        /// <summary>
        /// Calcule les indices de la zone blanche.
        /// </summary>
        /// <param name="deadZone">La zone à négliger</param>
        /// <returns></returns>
        protected Doublet<int, int> findWhiteZoneIndices(double deadZone)
        {
            // The white zone runs from where the signal first falls near the noise level to the
            // start of the value edge. Returns null when there are no samples, no value edge, no
            // median or an empty range.
            int deadZoneIndice = 0;
            if (_points == null)
            {
                return null;
            }

            EdgeInfo valueEdge = getValueEdge();
            if(valueEdge == null)
            {
                return null;
            }


            if(!double.IsNaN(deadZone) && deadZone > 0)
            {
                deadZoneIndice = getIndiceFromValue(deadZone);
            } else
            {
                // Without a dead zone, the first sample below twice the noise marks where the
                // median starts. A -1 from that search makes getMedian return NaN.
                deadZoneIndice = getFirstValueIndiceSmallerThan(2 * _bruit, 0);
            }

            // Median of the samples from the dead-zone index up to the value edge start, used as
            // the noise level.
            double bruit = getMedian(deadZoneIndice, valueEdge.EdgeBeginIndice);
            if (double.IsNaN(bruit))
            {
                return null;
            }

            // The zone begins at the first sample below median + 3; a median of 18 gives a
            // threshold of 21.
            int begin = getFirstValueIndiceSmallerThan((int)(bruit + 3), 0);
            int end = valueEdge.EdgeBeginIndice;

            if (end <= begin) return null;

            // The end is returned one past the value edge start.
            return new Doublet<int, int>(begin, end + 1);
        }

        /// <summary>
        /// Calcule la zone blanche
        /// </summary>
        /// <param name="deadzone">La zone à négliger en début de courbe</param>
        /// <returns></returns>
        public Doublet<double, double> findWhiteZone(double deadzone)
        {
            // Converts the index pair to rounded distances.
            Doublet<int, int> d = findWhiteZoneIndices(deadzone);

            if( d != null)
            {
                return new Doublet<double, double>(getXValue(d.Key), getXValue(d.Value));
            }
            return null;
        }

        public Stats getWhiteZoneStats(double deadzone)
        {
            Doublet<int, int> d = findWhiteZoneIndices(deadzone);

            if (d != null)
            {
                // Statistics over the sample range given by the white zone indices.
                return new Stats().push(_points, d.Key, d.Value);
            }
            return null;
        }

        public double getWhiteZoneStandardDeviation(double deadzone)
        {
            Doublet<int, int> d = findWhiteZoneIndices(deadzone);
            if(d == null)
            {
                return double.NaN;
            }

            return getStandardDerivation(d.Key, d.Value);
        }

        protected double getAverage(int from, int to)
        {
            return new Stats().push(_points, from, to).mean();
        }

        protected double getStandardDerivation(int from, int to)
        {
            return new Stats().push(_points, from, to).standardDeviation();
        }

        protected double getMedian(int from, int to)
        {
            // Returns NaN for an invalid range. The copy takes samples from 'from' up to, but not
            // including, 'to'.
            if (_points == null || to < from || to < 0 || from < 0 || to >= _points.Length)
            {
                return double.NaN;
            }
            // An empty range returns the single sample at that index.
            if (to == from)
            {
                return _points[to];
            }
            byte[] values = new byte[(to - from)];
            Array.Copy(_points, from, values, 0, to - from);
            Array.Sort(values);


            if ((values.Length % 2) == 1)
            {
                return values[values.Length / 2];
            }
            // An even count averages the two middle values, so 10, 12, 14, 20 give 13.
            return (values[values.Length / 2 - 1] + values[values.Length / 2]) / 2.0;
        }

        /// <summary>
        /// Diagnostic text in a radar or an ultrasonic format. getResolution and
        /// getDecallageEchelle may compute and cache values here, and getResolution also writes a
        /// trace warning.
        /// </summary>
        public override String ToString()
        {
            if (_isRadar)
            {
                return "[RAD] " + _sensorName
                    + " [" + _rev + "/ "+_radarLib+"] (Value=" + _value
                    + ") (Valim=" + _valim
                    + ") (Profile=" + _radarProfile
                    + ") (Gain=" + _radarGain
                    + ") (NEch=" + _nbEchantillons + ":" + getNbPoints()
                    + ") (Res=" + ((_res >= 0) ? _res + ":" : "") + Math.Round(getResolution(), 1)
                    + ") (SInt=" + _seuilInt
                    + ") (TInt=" + _typeInt
                    + ") (NInt=" + _nbInt
                    + ") (Start=" + _radarStart
                    + ") (DecEchelle=" + Math.Round(getDecallageEchelle(), 2)
                    + ") (Temp=" + _temp
                    + ") (AvgFact="+_radarAvgFact
                    + ") (DownSampling="+_radarDownSamplingFactor
                    + ") (HWAAS="+_radarHwaas
                    + ") (MaxSignalAtt=" + _radarMaxSignalAtt
                    + ") (NoiseLevelNorm=" + _radarNoiseLevelNorm
                    + ") (Scale ratio="+ ((!_radarScaleAuto)?_radarScaleRatio.ToString():"Auto")
                    + ") (Bruit=" + _bruit
                    + ")";
            }
            else
            {
                return _sensorName
                    + " [" + _rev + "] (Value=" + _value
                    + ") (Valim=" + _valim
                    + ") (NPulses=" + _nbPulses + ":" + getNbPulses()
                    + ") (Power="+ _power
                    + ") (NEch=" + _nbEchantillons + ":" + getNbPoints()
                    + ") (Res=" + ((_res >= 0) ? _res + ":" : "") + Math.Round(getResolution(), 1)
                    + ") (SInt=" + _seuilInt
                    + ") (TInt=" + _typeInt
                    + ") (NInt=" + _nbInt
                    + ") (Hz=" + _hz
                    + ") (DecEchelle=" + Math.Round(getDecallageEchelle(), 2)
                    + ") (Temp=" + _temp
                    + ") (Bruit=" + _bruit
                    + ")";
            }
        }
    }
}

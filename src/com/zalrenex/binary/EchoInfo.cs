/*
 * Parses one binary sensor frame into configuration fields, a byte curve of samples and derived
 * scale values, then finds echo edges on that curve and builds an echo filter curve from them. The
 * constructor runs readFrame, whose header fields feed the lazily cached getters: the revision
 * gives the PCB fields and the frequency, the configuration bytes give the sample count and
 * resolution index, and temperature enters both getDecallageEchelle and getResolution. Those two
 * values place every sample at x = round((offset + i * step) * 10), and getXValueIndex,
 * getYValueAt and the resampling code all search or interpolate on that grid. The filter keeps its
 * own grid in _echoFilterDecallage and _echofilterResolution, computed at a temp of 15, so
 * CalculateEchoFilter, MaskEdge and resampleEchoFilter map between the two grids. Caches are
 * filled on first use, and the filter caches are set back to null whenever the filter arrays
 * change.
 */
using System;
using System.Collections.Generic;

namespace com.zalrenex.binary
{
    /// <summary>
    /// Instances are built only from a frame array; the constructor ignores readFrame's result, so
    /// a frame that fails parsing still yields an object whose unread fields keep their defaults.
    /// </summary>
    public class EchoInfo
    {

        /// <summary>
        /// Header size before the samples: 1 type byte, 2 length bytes, 8 name bytes, 4 revision
        /// bytes, 3 configuration bytes, 2 valim bytes, 2 temperature bytes and 1 noise byte add up
        /// to 23, and the samples start at this offset.
        /// </summary>
        private static int BASE_FRAME_LENGTH = 23;

        /// <summary>
        /// Per-family step tables with four entries each, picked by the two-bit resolution index
        /// _res; getResolution multiplies the entry by 50 and by the temperature factor.
        /// </summary>
        private static double[] _resolutionsM0111 = { 11.75e-6, 23.5e-6, 41.2e-6, 59.0e-6 };
        private static double[] _resolutionsM0110 = { 23.5e-6, 41.20e-6, 59.00e-6, 118.00e-6 };
        private static double[] _resolutionsM0108 = { 41.20e-6, 59.00e-6, 118.00e-6, 236e-6 };
        private static double[] _resolutionsM0119 = { 41.20e-6, 59.00e-6, 118.00e-6, 177.00e-6 };



        private int _nbPulses;
        private int _power;
        private int _nbEchantillons;
        private int _res;
        private int _seuilInt;
        private int _typeInt;
        private int _nbInt;
        private int _hz;
        private double _temp;
        private int _bruit;
        private String _sensorType;
        private String _sensorName;
        private long _rev;
        /// <summary>
        /// -1 marks the PCB fields as not yet decoded; getPCBInfos stores a 12-bit value, which is
        /// never negative, so the decode runs once.
        /// </summary>
        private int _rev_pcb_num = -1;
        private char _rev_pcb_ind;
        private byte _rev_pcb_nom;
        private int _valim;
        /// <summary>
        /// -1 marks these two caches as empty; getDecallageEchelle and getResolution compute them
        /// on first use and keep the result, so later changes to _temp or _hz are not reflected.
        /// </summary>
        private double _decallageEchelle = -1;
        private double _resolution = -1;
        /// <summary>
        /// The array passed to the constructor, held as given; _points is a separate copy of its
        /// sample bytes.
        /// </summary>
        private byte[] _frame;
        private byte[] _points;
        private double[] _xValues;
        private double[] _yValues;
        private double[] _echoFilterYValues;
        private double[] _fakeEchoFilterYValues;
        private double[] _echoFilterXValues;
        /// <summary>
        /// NaN means the echo filter has no grid yet; setEchoFilter and CalculateEchoFilter fill
        /// these two fields, and resampleEchoFilter replaces them.
        /// </summary>
        private double _echoFilterDecallage = Double.NaN;
        private double _echofilterResolution = Double.NaN;


        /// <summary>
        /// Built by findEdges on first request and reused afterwards; getEdges hands out copies of
        /// this list.
        /// </summary>
        private List<EdgeInfo> _edges;

        /// <summary>
        /// 16-bit value from the optional tail of the frame, read by readOptions; it stays 0 when
        /// the frame has no option bytes.
        /// </summary>
        private int _value;

        /// <summary>
        /// Reference level for isCriticalValue and isCriticalEdge; at its initial -1 both skip
        /// their loops and return true.
        /// </summary>
        private int _valueMaxPower = -1;

        private int _defaultXmargin = 20;
        /// <summary>
        /// Filled in step with _echoFilter by CalculateEchoFilter, holding the curve values before
        /// maxToLet and ymargin are applied.
        /// </summary>
        private byte[] _fakeEchoFilter;

        private byte[] _echoFilter;

        private double[] _realEchoFilterY;
        private int _defaultYmargin = 0;
        private double _maxPercentToLet = 0.5;

        private double _edgesTreshold = 0.3;
        public EchoInfo(byte[] trame)
        {
            this._frame = trame;
            // If parsing stops early, _points may stay null, which getXValues and getYValues treat
            // as an empty curve.
            readFrame(trame);
        }

        public byte[] getFrame()
        {
            return this._frame;

        }

        private bool readFrame(byte[] frame)
        {
            if (frame != null)
            {
                int length = frame.Length;
                int min = BASE_FRAME_LENGTH;

                // Every path inside the loop returns, so the body runs at most once and the loop
                // works as the minimum-length test: a frame shorter than 23 bytes gives false.
                while (length >= min)

                {
                    // The first byte selects the frame layout; only type 1 is parsed and any other
                    // value gives false.
                    int b = frame[0];
                    switch (b)
                    {
                        case 1:
                            int index = 1;
                            // Declared frame length; the checksum below also uses it and sums
                            // bytes up to total + 3.
                            int total = Utilities.getInt16(frame, index);
                            if (frame.Length < total)
                            {
                                return false;
                            }
                            index += 2;

                            // The sensor name occupies the 8 bytes after the length; its first 7
                            // characters become _sensorType, which getHertz matches against its
                            // table.
                            this._sensorName = Utilities.getIdCapteur(frame, index);
                            this._sensorType = this._sensorName.Substring(0, 7);

                            index += 8;
                            // Revision kept as an unsigned 32-bit value inside a long, so the
                            // shifts in getPCBInfos see no sign bits.
                            this._rev = (Utilities.getInt32(frame, index)) & 0xFFFFFFFFL;
                            index += 4;

                            // Must come after the revision is read, because getHertz decodes the
                            // PCB fields from _rev, and before any use of getDecallageEchelle,
                            // which reads _hz.
                            this._hz = getHertz();

                            // Reads three configuration bytes; they set _nbEchantillons, which the
                            // length check below needs.
                            this.readConfFrame(frame, index);


                            index += 3;



                            // The sample count is (_nbEchantillons + 1) * 25, so a field of 3
                            // means 100 samples and the frame must then hold at least 123 bytes.
                            if (frame.Length < this.getNbPoints() + BASE_FRAME_LENGTH)
                            {

                                return false;
                            }
                            this._valim = Utilities.getInt16(frame, index) & 0xFFFF;
                            index += 2;

                            // The raw 16-bit value is divided by 100, so 2150 gives 21.5; the
                            // noise byte follows and the samples start at offset 23.
                            this._temp = (Utilities.getInt16(frame, index)) / 100.0;
                            index += 2;
                            this._bruit = frame[index++];
                            this._points = new byte[this.getNbPoints()];
                            Array.Copy(frame, index, this._points, 0, this.getNbPoints());
                            index = index + this.getNbPoints();


                            // Option bytes are read only when at least two bytes remain before the
                            // declared length.
                            if (index + 2 <= total)
                            {
                                this.readOptions(frame, index, total - index + 1);
                            }

                            // Checksum: the low byte of the sum of bytes 0 through total + 3,
                            // stopping at the array end, must be zero; a failure gives false but
                            // leaves every parsed field in place.
                            ulong sum = 0;
                            for (int i = 0; i <= total + 3 && i < frame.Length; i++)
                            {
                                sum += frame[i];
                            }
                            if ((sum & 0xFF) != 0)
                            {
                                return false;
                            }

                            return true;

                        default:
                            return false;
                    }
                }


            }

            return false;
        }


        /// <summary>
        /// Exact sensor-type matches are tried first; otherwise PCB number 54 with nomenclature 0
        /// or 2 gives 75000, and anything else gives 117000.
        /// </summary>
        public int getHertz(String type, int pcb_num, char pcb_ind, byte pcb_nom)
        {
            if (type == "M0111_E" || type == "M0111_3")
            { return 180000; }
            else if (type == "M0108_1") { return 200000; }
            else if (type == "M0108_0" || type == "M0110_3" || type == "M0119_0" || type == "M0102_2") { return 117000; }
            else if (type == "M0119_3" || type == "M0108_2" || type == "M0119_2") { return 75000; }
            else if (type == "M0111_2" || type == "M0111_0") { return 40000; }

            if (pcb_num == 54)
            {
                if (pcb_nom == 0 || pcb_nom == 2)
                {
                    return 75000;

                }

            }

            return 117000;



        }

        /// <summary>
        /// The three PCB getters share one lazy decode: whichever is called first runs getPCBInfos,
        /// which fills all three fields.
        /// </summary>
        public int getPCBNum()
        {
            if (this._rev_pcb_num < 0)
            {
                this.getPCBInfos();
            }
            return this._rev_pcb_num;
        }
        public char getPCBIndice()
        {
            if (this._rev_pcb_num < 0)
            {
                this.getPCBInfos();
            }
            return this._rev_pcb_ind;


        }


        public byte getPCBNomenclature()
        {
            if (this._rev_pcb_num < 0)
            {
                this.getPCBInfos();
            }
            return this._rev_pcb_nom;


        }
        private void getPCBInfos()
        {

            // Bits 20 to 31 give the PCB number, bits 15 to 19 an index letter and bits 11 to 14
            // the nomenclature. Example: a bits 15 to 19 value of 3 gives 65 + 3 - 1 = 67, the
            // letter C.
            int revPcbNumber = (int)(this._rev >> 20) & 0xFFF;
            this._rev_pcb_num = revPcbNumber;
            this._rev_pcb_ind = (char)((65 + ((this._rev >> 15) & 0x1F)) - 1);
            this._rev_pcb_nom = (byte)((this._rev >> 11) & 0xF);
        }

        public int getHertz()
        {

            // Recomputed from the current fields on every call; readFrame stores the result in
            // _hz, and the cached offset reads _hz.
            return getHertz(this._sensorType, this.getPCBNum(), this.getPCBIndice(), this.getPCBNomenclature());

        }
        public long getRevision()
        {
            return this._rev;
        }
        public String getSensorName()
        {
            return this._sensorName;
        }
        public void setSensorName(String sensorName)
        {
            this._sensorName = sensorName;
        }

        /// <summary>
        /// Reads three consecutive bytes from index: the first holds the pulse and power fields,
        /// the second the sample count and resolution index, the third the three integration
        /// fields. The local index increments do not reach the caller, which advances its own index
        /// by 3.
        /// </summary>
        public bool readConfFrame(byte[] frame, int index)
        {
            this._nbPulses = Utilities.getByteBits(frame[index], 0, 4);
            this._power = Utilities.getByteBits(frame[index], 4);
            index++;
            this._nbEchantillons = Utilities.getByteBits(frame[index], 0, 6);
            this._res = Utilities.getByteBits(frame[index], 6, 2);
            index++;
            this._seuilInt = Utilities.getByteBits(frame[index], 0, 4);
            this._typeInt = Utilities.getByteBits(frame[index], 4, 2);
            this._nbInt = Utilities.getByteBits(frame[index], 6);
            index++;



            return true;
        }

        public bool readOptions(byte[] frame, int index, int size)
        {

            // Reads one 16-bit value at index into _value; readFrame passes size as the bytes left
            // up to the declared length.
            _value = Utilities.getInt16(frame, index);
            return true;
        }

        public double getDecallageEchelle()
        {
            if (this._decallageEchelle == -1)
            {
                this._decallageEchelle = getDecallageEchelle(getNbPulses(), this._hz, this._temp);
            }
            return this._decallageEchelle;

        }

        public static double getDecallageEchelle(int nbPulses, int freq, double temp)
        {
            // Grows linearly with the pulse count and with temp, and falls with frequency.
            // Example: 3 pulses, a frequency of 117000 and temp 20 give 50 * 2.5 / 117000 * 343 ≈
            // 0.3665.
            return (50 * (nbPulses - 0.5) / freq) * (331 + 0.6 * temp);
        }

        public int getNbPulses()
        {
            // The stored field is scaled to a pulse count: a field of 0 gives 3 pulses, 1 gives 6.
            return (this._nbPulses + 1) * 3;

        }
        public int getSeuilIntegration()
        {
            return this._seuilInt;

        }
        public int getTypeIntegration()
        {
            return this._typeInt;

        }
        public int getNbIntegration()
        {
            return this._nbInt;

        }

        public int getPower()
        {
            return this._power;

        }

        public double getResolution()
        {
            if (this._resolution == -1)
            {
                // Passes the full sensor name, which getSensorResolutions searches by substring,
                // so the family code may appear anywhere in it.
                this._resolution = getResolution(this._sensorName, this._res, this._temp);
            }
            return this._resolution;

        }

        public int getResolutionIndice()
        {
            return this._res;

        }

        public static double getResolution(String sensorType, int resIndice, double temp)
        {
            // resIndice picks one of the four table entries, so it must lie in 0..3. Example: an
            // M0110 name, index 1 and temp 20 give 50 * 41.2e-6 * 343 ≈ 0.7066.
            return (50 * getSensorResolutions(sensorType)[resIndice] * (331 + 0.6 * temp));
        }


        private double[] getSensorResolutions()
        {
            return getSensorResolutions(this._sensorName);
        }

        private static double[] getSensorResolutions(String sensorType)
        {
            // Codes are tested in order and the first substring hit wins; M0115 shares the M0110
            // table, and a name matching none of the four codes falls back to the M0111 table.
            if (sensorType.IndexOf("M0115") >= 0)
            {
                return _resolutionsM0110;
            }
            if (sensorType.IndexOf("M0110") >= 0)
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

            return _resolutionsM0111;



        }

        public int getNbPoints()
        {
            // A field of 0 gives 25 samples, 3 gives 100.
            return (this._nbEchantillons + 1) * 25;

        }
        public byte[] getPoints()
        {
            // Returns the sample array itself, not a copy.
            return this._points;

        }

        public double getMaxValue()
        {
            // Lies one step beyond the last sample on the x scale: 100 samples with step 0.7066
            // and offset 0.3665 give (70.66 + 0.3665) * 10 ≈ 710.2, while the last sample sits
            // near 703.
            return (this.getNbPoints() * this.getResolution() + this.getDecallageEchelle()) * 10;

        }

        public double[] getXValues()
        {
            // Built once and then returned as the same cached array, not a copy.
            if (this._xValues != null)
            {
                return this._xValues;
            }
            if (this._points == null)
            {
                return new double[0];
            }


            this._xValues = new double[this._points.Length];
            for (int i = 0; i < this._points.Length; i++)
            {
                // Dividing by 100 and then multiplying by 1000 reduces to round((offset + i *
                // step) * 10), the same scale as the static form; offset 0.3665 and step 0.7066
                // give 4, 11, 18 for the first three samples.
                this._xValues[i] = Math.Round(((((float)this.getDecallageEchelle()) / 100 + i * ((float)this.getResolution()) / 100) * 1000f));
            }

            return this._xValues;

        }

        public static double[] getXValues(double decallage, double resolution, int nbPoints)
        {
            // Builds a grid from any offset and step without touching the caches;
            // getEchoFilterXValues uses it with the filter's own grid.
            double[] xvalues = new double[nbPoints];
            for (int i = 0; i < nbPoints; i++)
            {
                xvalues[i] = Math.Round((decallage + i * resolution) * 10);
            }
            return xvalues;

        }


        public double[] getYValuesAt(double[] xvalues, bool max)
        {
            // Maps the curve onto another x grid, which must be ascending; this call fills
            // _xValues, which the loops below read directly.
            double[] xvalu = this.getXValues();
            double[] yvalues = new double[xvalues.Length];
            int i;
            int currentIndice = 0;

            int lasti = 0;
            // Positions left of the curve's first x take the first sample.
            for (i = 0; xvalues[i] < this._xValues[0]; i++)
            {
                yvalues[i] = this._points[0];
                lasti = i;
            }


            for (i = lasti; i < xvalues.Length; i++)
            {
                // currentIndice only moves forward and stops at Length - 2, so currentIndice + 1
                // stays a valid index.
                while (_xValues[currentIndice + 1] < xvalues[i] && currentIndice < this._xValues.Length - 2)
                {
                    currentIndice++;
                }
                // A position beyond the last curve x takes the last sample.
                if (this._xValues[currentIndice + 1] < xvalues[i])
                {
                    yvalues[i] = this._points[currentIndice + 1];
                    continue;
                }
                if (xvalues[i] == this._xValues[currentIndice + 1])
                {
                    yvalues[i] = this._points[currentIndice + 1];
                    continue;
                }
                // With max set, a position between two samples takes the larger of the pair
                // instead of an interpolated value.
                if (max)
                {
                    yvalues[i] = (this._points[currentIndice] > this._points[currentIndice + 1]) ? this._points[currentIndice] : this._points[currentIndice + 1];
                    continue;
                }
                // Linear interpolation written as p0 + (p1 - p0) / ((x1 - x0) / (x - x0)).
                // Example: 40 at x 11 and 60 at x 18 with position 15 give 40 + 20 / (7 / 4) ≈
                // 51.43, rounded to 51.
                yvalues[i] = Math.Round(this._points[currentIndice] + (this._points[currentIndice + 1] - this._points[currentIndice]) / ((this._xValues[currentIndice + 1] - this._xValues[currentIndice]) / (xvalues[i] - this._xValues[currentIndice])));


            }
            return yvalues;
        }



        public static double getXValue(double decallage, double resolution, int indice)
        {
            return Math.Round((decallage + indice * resolution) * 10);

        }

        public double getXValue(int indice)
        {
            return Math.Round((this.getDecallageEchelle() + indice * this.getResolution()) * 10);

        }

        public int getIndiceFromValue(double value)
        {
            // Inverse of getXValue, rounded to the nearest sample. Example: offset 0.3665, step
            // 0.7066 and value 18 give (1.8 - 0.3665) / 0.7066 ≈ 2.03, so index 2. The result is
            // not clamped, so values outside the curve give indexes below 0 or past the end.
            return (int)Math.Round(((value / 10) - this.getDecallageEchelle()) / this.getResolution());
        }

        public double[] getYValues()
        {
            if (this._yValues != null)
            {
                return this._yValues;
            }
            if (this._points == null)
            {
                return new double[0];
            }
            // Copies the sample bytes into a cached double array on first call; getYValueAt later
            // reads this array directly.
            this._yValues = new double[this._points.Length];

            Array.Copy(this._points, 0, this._yValues, 0, this._points.Length);

            return this._yValues;
        }


        public double[] getEchoFilterYValues()
        {

            if (this._echoFilterYValues != null)
            {
                return this._echoFilterYValues;
            }
            if (this._echoFilter == null)
            {
                return new double[0];
            }
            // Double copy of the filter, cached until a filter change sets it back to null.
            this._echoFilterYValues = new double[this._echoFilter.Length];

            Array.Copy(this._echoFilter, 0, this._echoFilterYValues, 0, this._echoFilter.Length);

            return this._echoFilterYValues;

        }

        public double[] getFakeEchoFilterYValues()
        {

            if (this._fakeEchoFilterYValues != null)
            {
                return this._fakeEchoFilterYValues;
            }
            if (this._fakeEchoFilter == null)
            {
                return new double[0];
            }
            // Same caching as the real filter's copy, cleared by the same filter changes.
            this._fakeEchoFilterYValues = new double[this._fakeEchoFilter.Length];

            Array.Copy(this._fakeEchoFilter, 0, this._fakeEchoFilterYValues, 0, this._fakeEchoFilter.Length);

            return this._fakeEchoFilterYValues;

        }


        public double[] getEchoFilterXValues()
        {
            if (this._echoFilterXValues != null)
            {
                return this._echoFilterXValues;
            }
            if (this._echoFilter == null)
            {
                return new double[0];
            }


            this._echoFilterXValues = new double[this._echoFilter.Length];


            // Filter positions come from the filter's own stored grid rather than the frame's, so
            // they can differ from getXValues when temp is not 15 or after resampling.
            double echoFilterDecallage = this._echoFilterDecallage;
            if (Double.IsNaN(echoFilterDecallage))
            {
                getDecallageEchelle(this.getNbPulses(), this.getHertz(), 15);
            }
            double eco_resolution = this._echofilterResolution;


            if (Double.IsNaN(eco_resolution))

            {
                getResolution(this.getSensorName(), this.getResolutionIndice(), 15);
            }
            this._echoFilterXValues = getXValues(echoFilterDecallage, eco_resolution, this._echoFilter.Length);
            return this._echoFilterXValues;

        }





        public void resampleEchoFilter(double newDecEchelle, double newResolution, int newNbPoints, bool max)
        {

            // Both filters are resampled from the old grid before the grid fields are overwritten,
            // because resample reads those fields as the source grid; the caches are then cleared
            // so the getters rebuild on the new grid.
            this._echoFilter = resample(this._echoFilter, this._echoFilterDecallage, this._echofilterResolution, newDecEchelle, newResolution, newNbPoints, max);
            this._fakeEchoFilter = resample(this._fakeEchoFilter, this._echoFilterDecallage, this._echofilterResolution, newDecEchelle, newResolution, newNbPoints, max);
            this._echoFilterDecallage = newDecEchelle;
            this._echofilterResolution = newResolution;
            this._echoFilterXValues = null;
            this._echoFilterYValues = null;
            this._fakeEchoFilterYValues = null;

        }


        public byte[] resample(byte[] curve, double dec, double resolution, double newDecEchelle, double newResolution, int newNbPoints,  bool max)
        {
            if (curve != null)
            {

                if (curve.Length > 0)
                {
                    // An unchanged grid and length returns the same array rather than a copy; null
                    // or empty input is also returned unchanged.
                    if (dec == newDecEchelle && resolution == newResolution && newNbPoints == curve.Length)
                    {
                        return curve;
                    }
                    byte[] newCurve = new byte[newNbPoints];
                    int currentIndice = 0;
                    double newValue = 0;
                    // lastXvalue holds the source x just before currentOriginalXvalue and is read
                    // only once currentIndice is above 0.
                    double currentOriginalXvalue = getXValue(dec, resolution, 0);
                    double lastXvalue = 0;
                    for (int newIndice = 0; newIndice < newCurve.Length; newIndice++)
                    {
                        newValue = getXValue(newDecEchelle, newResolution, newIndice);
                        // For each new position the source is walked forward until its x reaches
                        // the new x, so both grids must be ascending.
                        if (currentOriginalXvalue < newValue && currentIndice < curve.Length)
                        {

                            newCurve[newIndice] = 0;

                            while (currentOriginalXvalue < newValue && currentIndice < curve.Length)
                            {
                                currentIndice++;
                                if (currentIndice >= curve.Length)
                                {
                                    break;
                                }
                                lastXvalue = currentOriginalXvalue;
                                currentOriginalXvalue = getXValue(dec, resolution, currentIndice);
                            }
                            // Running off the end clamps to the last sample, whose x then lies
                            // below the new x, so the branch below copies it.
                            if (currentIndice >= curve.Length)
                            {
                                currentIndice = curve.Length - 1;
                            }
                        }
                        // Exact hits, positions past the end and positions before the second
                        // source sample copy one sample directly.
                        if (currentOriginalXvalue <= newValue || currentIndice == 0)
                        {
                            newCurve[newIndice] = curve[currentIndice];
                        }
                        else if (!max)
                        {
                            // Example: source x 0 and 10 holding 20 and 40 with new x 5 give val =
                            // 0.5 and a new sample of 20 + 0.5 * 20 = 30, truncated to a byte.
                            double val = (newValue - lastXvalue) / (currentOriginalXvalue - lastXvalue);
                            newCurve[newIndice] = (byte)(curve[currentIndice - 1] + val * (curve[currentIndice] - curve[currentIndice - 1]));
                        }
                        else
                        {

                            if (max)
                            {
                                // In max mode the larger of the bracketing pair is taken.
                                newCurve[newIndice] = curve[currentIndice];
                                if (curve[currentIndice - 1] > curve[currentIndice])
                                {
                                    newCurve[newIndice] = curve[currentIndice - 1];
                                }
                            }
                        }


                    }
                    return newCurve;

                }
            }
            return curve;
        }


        public List<EdgeInfo> getEdges()
        {
            if (this._edges == null)
            {
                this.findEdges();
            }
            // The new list holds the same EdgeInfo objects, so callers can add or remove entries
            // without touching the cache, while changes made to an edge itself are shared.
            return new List<EdgeInfo>(this._edges);
        }

        public EdgeInfo getValueEdge()
        {

            if (this._edges == null)
            {
                this.findEdges();
            }

            // Returns the first cached edge whose ContainsValue is set, or null when there is
            // none.
            for (int i = 0; i < this._edges.Count; i++)
            {
                if (this._edges[i].ContainsValue)
                {
                    return this._edges[i];
                }
            }
            return null;
        }

        public bool isCriticalEdge(double position)
        {
            // When _valueMaxPower is positive, position is turned into a sample index and only
            // that sample is judged by isCriticalValue; an index of 0 or less, or past the end,
            // gives false. When it is not positive the loop is skipped and the result is true.
            int ecart = this._valueMaxPower;

            for (int i = 0; i < ecart; i++)
            {
                int indice = this.getIndiceFromValue(position);
                for (int c = indice; c > 0 && c < this._points.Length; c--)
                {


                    if (this.isCriticalValue(this._points[c]))
                    {
                        return true;
                    }
                    else
                    {
                        break;
                    }

                }
                return false;


            }
            return true;

        }


        protected bool isCriticalValue(byte value)
        {
            int ecart = this._valueMaxPower;
            for (int i = 0; i < ecart; i++)
            {
                // The loop runs at most once: the result is whether value exceeds 70% of
                // _valueMaxPower, e.g. above 140 when it is 200.
                if (value > this._valueMaxPower * 0.7)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Width at the start of the curve that findEdges skips, in the same unit as
        /// getDecallageEchelle; at 0 the scan starts at sample 1.
        /// </summary>
        virtual protected float getExclusionZone()
        {
            return 0;
        }


        protected List<EdgeInfo> findEdges()
        {
            // Two passes over _points: the first labels each inner sample as peak or flat (1),
            // rising (2) or falling (0) and finds the tallest sample past the start; the second
            // opens an edge at a rise, tracks its peak, and closes it once the curve has fallen
            // and then either rises again below the peak or drops back near the noise level.
            this._edges = new List<EdgeInfo>();

            if (this._points != null)
            {
                int start = 1;
                float exclusionZone = this.getExclusionZone();
                if (exclusionZone > 0)
                {
                    // The zone is multiplied by 10 to match the x scale that getIndiceFromValue
                    // expects.
                    start = this.getIndiceFromValue(this.getExclusionZone() * 10);
                }
                if (start < 1)
                {
                    start = 1;
                }
                byte[] tPoints = new byte[this._points.Length];
                int maxPoint = 0;

                int addBegin = -1;
                bool derivative_max_found = false;
                int k;
                // Sample 0 and the last sample keep label 0 because the central difference needs
                // both neighbours.
                for (k = 1; k < this._points.Length - 1; k++)
                {
                    // Central difference over two steps. Example: neighbours 20 and 30 around 28
                    // give +10, above 4, so label 2; neighbours 30 and 20 give -10, below -2, so
                    // label 0; a strict local peak is labelled 1 whatever the slope.
                    double current_derivative = this._points[k + 1] - this._points[k - 1];
                    byte value = 1;

                    if (this._points[k] > this._points[k + 1] && this._points[k] > this._points[k - 1])
                    {
                        value = 1;
                    }
                    else if (current_derivative > 4)
                    {
                        value = 2;

                    }
                    else if (current_derivative < -2)
                    {
                        value = 0;

                    }
                    if (value == 2)
                    {
                        derivative_max_found = true;
                    }

                    // maxPoint counts only samples after start, and only once a rising label has
                    // been seen, even one before start.
                    if (k > start && derivative_max_found == true && this._points[k] > maxPoint)
                    {
                        maxPoint = this._points[k];
                    }

                    tPoints[k] = value;
                }
                // Index of the measured value on the curve grid, used to keep the edge that
                // contains it.
                int valueWithoutOffset = this.getXValueIndex(this.getValueWithoutOffset());
                // Minimum peak height: noise plus _edgesTreshold of the way to the tallest peak.
                // Example: noise 10, tallest 210 and threshold 0.3 give 10 + 200 * 0.3 = 70.
                maxPoint = (int)(((maxPoint - _bruit) * _edgesTreshold) + _bruit);
                int seuil_edge = (-1);
                byte maxTmp = 0;
                int lastValue = (-1);
                bool bottomTouched = false;
                for (k = start; k < tPoints.Length; k++)
                {
                    byte currentValue = tPoints[k];

                    // An open edge ends at a sample that starts a new rise below the current peak,
                    // or at a sample that is not falling, does not follow a rise, and is at most
                    // 30 and below twice the noise level.
                    bool edgeEnded = !((currentValue != 2 || lastValue == 2 || this._points[k] >= maxTmp) && (currentValue == 0 || this._points[k] > 30 || this._points[k] >= (2 * _bruit) || lastValue == 2));
                    // The edge is recorded only once a peak exists (addBegin above 0) and a
                    // falling sample has come after it.
                    if (edgeEnded && bottomTouched && addBegin > 0)
                    {
                        // Critical when the value index lies from two samples before the rise
                        // start to one before the peak. Example: rise at 40 and peak at 46 accept
                        // value indexes 38 to 45.
                        bool currentEdgeIsCritical = (valueWithoutOffset < addBegin && valueWithoutOffset + 3 > seuil_edge);

                        // Kept if the peak clears both maxPoint and noise + 20, or if it holds the
                        // value; either way the state resets for the next edge.
                        if ((maxTmp > maxPoint && maxTmp > (20 + _bruit)) || currentEdgeIsCritical)
                        {
                            // The arguments are the rise start index twice, the peak index, the
                            // closing index, the peak height and the critical flag.
                            this._edges.Add(new EdgeInfo(this, seuil_edge, seuil_edge, addBegin, k, maxTmp, currentEdgeIsCritical));
                        }

                        addBegin = -1;
                        maxTmp = 0;
                        seuil_edge = (-1);
                        bottomTouched = false;
                    }
                    // A falling sample after a peak arms the closing test for the samples that
                    // follow.
                    if (addBegin > 0 && currentValue == 0)
                    {
                        bottomTouched = true;
                    }
                    // A rise opens an edge when no peak is pending, or moves the rise start
                    // forward when the curve rises again straight after a fall inside an open
                    // edge; the peak found so far is kept.
                    if (currentValue == 2 && ((lastValue != 2 && addBegin < 0) || (lastValue == 0 && addBegin > 0)))
                    {
                        seuil_edge = k;


                    }
                    else if (currentValue != 2 && seuil_edge > 0 && lastValue > 0 && this._points[k] > maxTmp)
                    {
                        // After a rise start, each higher sample that is not rising and follows a
                        // non-falling one becomes the new peak.
                        maxTmp = this._points[k];
                        addBegin = k;
                    }
                    lastValue = currentValue;
                }



                // Every recorded edge whose peak passes isCriticalValue is then flagged critical
                // as well.
                for (int somethingElse = 0; somethingElse < this._edges.Count; somethingElse++)
                {
                    if (this.isCriticalValue(this._edges[somethingElse].EdgeValue))
                    {

                        this._edges[somethingElse].setCritical(true);

                    }
                }

            }




            return this._edges;


        }

        public int getBruit()
        {
            return this._bruit;

        }
        public double getTemp()
        {
            return this._temp;

        }

        public int getValue()
        {
            return this._value;
        }

        /// <summary>
        /// findEdges converts this result with getXValueIndex, so an override must return a value
        /// on the same x scale as getXValues.
        /// </summary>
        public virtual int getValueWithoutOffset()
        {
            return this._value;
        }



        public void setEchoFilter(byte[] echoFilter, byte[] fakeEchoFilter)
        {
            // Stores the arrays as given, without copying. The grid is set at temp 15 only when
            // none exists, so arrays passed later are taken to lie on the existing grid; all three
            // filter caches are cleared.
            this._echoFilter = echoFilter;
            this._fakeEchoFilter = fakeEchoFilter;

            if (Double.IsNaN(this._echoFilterDecallage))
            {
                this._echoFilterDecallage = getDecallageEchelle(this.getNbPulses(), this.getHertz(), 15);
            }
            if (Double.IsNaN(this._echofilterResolution))
            {
                this._echofilterResolution = getResolution(this.getSensorName(), this.getResolutionIndice(), 15);
            }
            this._echoFilterXValues = null;
            this._echoFilterYValues = null;
            this._fakeEchoFilterYValues = null;

        }



        public bool HasEchoFilter()
        {
            // A zero-length filter counts as absent, as it does in CalculateEchoFilter and
            // MaskEdge.
            return this._echoFilter != null && this._echoFilter.Length > 0;
        }


        public byte[] getEchoFilter()
        {
            return this._echoFilter;

        }


        public byte[] getFakeEchoFilter()
        {
            return this._fakeEchoFilter;

        }


        public double[] getRealEchoFilterYValues()
        {
            // Built on first call and then reused; later filter changes do not rebuild it.
            if (this._realEchoFilterY == null)
            {
                this.createRealEchoFilter();
            }
            return this._realEchoFilterY;

        }

        public void createRealEchoFilter()
        {
            // Rescales the filter along the sample axis by c = (331 + 0.6 * temp) / 340: output i
            // reads input round(i * c). Example: temp 20 gives c ≈ 1.0088, so output 100 reads
            // input 101; temp 0 gives c ≈ 0.9735, so output 100 reads input 97.
            if (this._echoFilter == null || this._echoFilter.Length == 0)
            {
                this._realEchoFilterY = new double[0];
                return;
            }

            this._realEchoFilterY = new double[this._echoFilter.Length];
            {
                float temperature = 331 + 0.6f * (float)this._temp;
                int resolution_indice = this._res;
                double res = this.getSensorResolutions()[resolution_indice];
                float sensor_resolution_demi = 0.5f * 340f * (float)res;
                float jml = 0.5f * (1f / getHertz()) * ((this._nbPulses + 1) * 3 - .5f);
                float jml_metres = jml;
                jml_metres = jml_metres * 340;
                float c = temperature / 340f;
                if (c < 1)
                {
                    // With c below 1, round(i * c) never exceeds i, so no bound check is needed;
                    // the loop stops before 0, leaving output 0 at zero.
                    for (int i = this._realEchoFilterY.Length - 1; i > 0; i--)
                    {

                        float d = (i * c);
                        // Truncation to ushort followed by +1 when the fraction is at least 0.5
                        // rounds half up.
                        ushort indd = (ushort)d;
                        if (d - indd >= 0.5f)
                        {
                            indd++;
                        }
                        if (indd == 0)
                        {
                            this._realEchoFilterY[i] = this._echoFilter[0];
                        }
                        else
                        {
                            this._realEchoFilterY[i] = this._echoFilter[indd];
                        }

                    }
                }
                else if (c > 1)
                {
                    for (int i = 0; i < this._realEchoFilterY.Length; i++)
                    {
                        float dp = (i * c);
                        ushort indd = (ushort)dp;
                        if (dp - indd >= 0.5f)
                        {
                            indd++;
                        }

                        //valeur correspondant au deplacement (jml) dans l'echofiltre
                        Console.WriteLine("xvalues[" + this.getXValue(i) + "] [" + getXValue(jml_metres * 100, sensor_resolution_demi * 100, indd));

                        // With c above 1 the source index can pass the end and is clamped to the
                        // last sample.
                        if (indd >= this._realEchoFilterY.Length)
                        {
                            this._realEchoFilterY[i] = this._echoFilter[this._realEchoFilterY.Length - 1];
                        }
                        else
                        {
                            this._realEchoFilterY[i] = this._echoFilter[indd];
                        }

                    }


                }
            }
        }

        /// <summary>
        /// Added to each filter value by the short CalculateEchoFilter overload after maxToLet has
        /// been subtracted.
        /// </summary>
        public int DefaultYmargin
        {
            get
            {
                return this._defaultYmargin;
            }
            set
            {
                this._defaultYmargin = value;
            }
        }

        /// <summary>
        /// Passed as xmarginmm by the short CalculateEchoFilter overload; it widens every edge
        /// window and sets how many samples are scanned for the local maximum.
        /// </summary>
        public int DefaultXmargin
        {
            get
            {
                return this._defaultXmargin;
            }
            set
            {
                this._defaultXmargin = value;
            }
        }

        /// <summary>
        /// Fraction of the value edge's height above noise that the short CalculateEchoFilter
        /// overload subtracts from the filter.
        /// </summary>
        public double MaxPercentToLet
        {
            get
            {
                return this._maxPercentToLet;
            }
            set
            {
                this._maxPercentToLet = value;
            }
        }

        /// <summary>
        /// getEdges and getValueEdge run findEdges only while no edges are cached, so a threshold
        /// set after the first of those calls leaves the cached list unchanged.
        /// </summary>
        public double EdgesTreshold
        {
            get
            {
                return this._edgesTreshold;
            }
            set
            {
                this._edgesTreshold = value;
            }
        }
        public void CalculateEchoFilter(List<EdgeInfo> edges, EdgeInfo valueEdge, bool add)
        {
            // maxToLet is round((edge height - noise) * _maxPercentToLet + noise * 0.5). Example:
            // height 150, noise 10 and fraction 0.5 give 70 + 5 = 75. Without a value edge,
            // without edges, or with a fraction of 0 or less it stays 0, so the filter follows the
            // curve plus ymargin.
            int noisetreshold = 0;
            if (this._maxPercentToLet > 0 && edges != null)
            {
                if (valueEdge != null)
                {
                    noisetreshold = (int)Math.Round((valueEdge.EdgeValue - this._bruit) * this._maxPercentToLet + this._bruit * 0.5);
                }
            }
            this.CalculateEchoFilter(this._defaultYmargin, edges, add, this._defaultXmargin, noisetreshold);
        }
        public void CalculateEchoFilter(int ymargin, List<EdgeInfo> edges, bool add, int xmarginmm, int maxToLet)
        {
            // Writes the filter across each edge's window [EdgeBegin - xmargin, EdgeEnd], taking
            // curve values lowered by maxToLet, raised by ymargin and clamped to 0..255, and
            // writes the unadjusted values into the fake filter. Edges are walked in list order
            // and only forward, so the list must be sorted by position. With add false both
            // filters start at zero; with add true the existing arrays are updated in place and
            // positions outside windows keep their values.
            byte[] tmp = null;
            byte[] tmp2 = null;

            // A new filter also gets a new grid at temp 15; in add mode the existing grid is kept
            // and the curve is mapped onto it.
            if (!add || this._echoFilter == null || this._echoFilter.Length == 0)
            {
                this._echoFilter = new byte[this._points.Length];
                this._echoFilterDecallage = getDecallageEchelle(this.getNbPulses(), this.getHertz(), 15);
                this._echofilterResolution = getResolution(this.getSensorName(), this.getResolutionIndice(), 15);
                this._echoFilterXValues = null;
                this._echoFilterYValues = null;

            }
            else
            {
                tmp = this._echoFilter;
            }
            if (!add || this._fakeEchoFilter == null || this._fakeEchoFilter.Length == 0)
            {
                this._fakeEchoFilter = new byte[this._points.Length];

                this._fakeEchoFilterYValues = null;
            }
            else
            {
                tmp2 = this._fakeEchoFilter;
            }
            // The x margin is rounded up to whole filter steps. Example: step 0.7066 (7.066 on the
            // x scale) and a margin of 20 give pos = ceil(2.83) = 3 and xmargin ≈ 21.2.
            int pos = (int)(Math.Ceiling(xmarginmm / (this._echofilterResolution * 10)));
            double xmargin = (xmarginmm > 0) ? (this._echofilterResolution * pos) * 10f : 0f;
            double[] xvalues = this.getEchoFilterXValues();


            if (tmp == null)
            {
                tmp = new byte[xvalues.Length];
            }
            if (tmp2 == null)
            {
                tmp2 = new byte[xvalues.Length];
            }
            // Fills _xValues, which the loops below read directly.
            this.getXValues();
            int i;
            int currentIndice = 0;
            int lastIndice = 0;

            int lasti = 0;
            int edgeCount = 0;
            // Filter positions left of the curve's first x are zeroed in both arrays.
            for (i = 0; xvalues[i] < this._xValues[0]; i++)
            {
                tmp[i] = 0;
                tmp2[i] = 0;
                lasti = i;
            }
            for (i = lasti; i < xvalues.Length; i++)
            {
                if (edges != null && edges.Count > edgeCount && (xvalues[i] >= edges[edgeCount].EdgeBegin - xmargin && xvalues[i] <= edges[edgeCount].EdgeEnd))
                {
                    int newValue;
                    if (xmargin > 0)
                    {
                        int indice;
                        // Starts from the curve sample at or just below the position.
                        if (this._xValues[currentIndice + 1] <= xvalues[i])
                        {
                            indice = currentIndice + 1;
                        }
                        else
                        {
                            indice = currentIndice;
                        }
                        newValue = this._points[indice];
                        {
                            int indmarge;
                            // Up to EdgeDistance the value is the largest of this sample and the
                            // next pos samples; past it, the largest of this sample and the
                            // previous pos samples. Example: pos 3 at sample 10 before
                            // EdgeDistance scans samples 11 to 13.
                            if (edges[edgeCount].EdgeDistance >= xvalues[i])
                            {
                                for (indmarge = 1; indmarge <= pos; indmarge++)
                                {
                                    if (indice + indmarge < this._points.Length)
                                    {
                                        newValue = this._points[indice + indmarge] > newValue ? this._points[indice + indmarge] : newValue;
                                    }
                                }
                            }
                            else
                            {
                                for (indmarge = -1; indmarge >= -pos; indmarge--)
                                {
                                    if (indice + indmarge >= 0)
                                    {
                                        newValue = this._points[indice + indmarge] > newValue ? this._points[indice + indmarge] : newValue;
                                    }
                                }
                            }



                        }
                        // The fake filter keeps the unadjusted value; the real filter gets it
                        // shifted and clamped.
                        tmp2[i] = (byte)newValue;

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
                        tmp[i] = (byte)newValue;




                    }
                    else
                    {
                        // Without an x margin the value is the next curve sample once its x is
                        // reached, otherwise it is interpolated between the bracketing pair as in
                        // getYValuesAt.
                        if (this._xValues[currentIndice + 1] <= xvalues[i])
                        {
                            newValue = this._points[currentIndice + 1];
                            tmp2[i] = (byte)newValue;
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
                            tmp[i] = (byte)newValue;
                        }
                        else
                        {
                            newValue = (byte)Math.Round(this._points[currentIndice] + (this._points[currentIndice + 1] - this._points[currentIndice]) / ((this._xValues[currentIndice + 1] - this._xValues[currentIndice]) / (xvalues[i] - this._xValues[currentIndice])));
                            tmp2[i] = (byte)newValue;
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
                            tmp[i] = (byte)newValue;
                        }
                    }
                }
                else if (!add)
                {
                    // With add false, a position already inside the next edge's widened window is
                    // left for that edge, and any other position is zeroed.
                    if (edges != null && edges.Count > edgeCount + 1 && xvalues[i] >= edges[edgeCount + 1].EdgeBegin - xmargin)
                    {

                    }
                    else
                    {
                        tmp2[i] = 0;
                        tmp[i] = 0;

                    }
                }

                // Once the position reaches the current edge's end, the next edge becomes current
                // and the same position is processed again against it, so where windows overlap
                // the later edge overwrites.
                if (edges != null && edges.Count > edgeCount && xvalues[i] >= edges[edgeCount].EdgeEnd)
                {
                    edgeCount++;
                    i--;
                    continue;
                }

                // Advanced after each position, so on the next pass currentIndice + 1 is the first
                // curve sample at or past the previous position, capped at Length - 2.
                while (_xValues[currentIndice + 1] < xvalues[i] && currentIndice < this._xValues.Length - 2)
                {
                    currentIndice++;
                }

            }
            // In add mode these are the same arrays updated in place; the y caches are cleared
            // because their contents changed.
            this._echoFilter = tmp;
            this._fakeEchoFilter = tmp2;
            this._echoFilterYValues = null;
            this._fakeEchoFilterYValues = null;


        }
        /// <summary>
        /// Raises the filter to 10 above the curve across one edge's span and leaves other points
        /// as they are. A null edge does nothing. A missing filter is first allocated at this
        /// frame's sample count.
        /// </summary>
        public void MaskEdge(EdgeInfo edge)
        {
            if (edge == null)
            {
                return;
            }
            // The loop bounds below are indexes on the curve's grid from getXValueIndex; the x
            // test inside decides which filter positions actually change.
            double[] xvalues = this.getEchoFilterXValues();
            if (this._echoFilter == null || this._echoFilter.Length == 0)
            {
                // An absent filter is replaced by zeros on a fresh grid at temp 15, keeping the
                // fake filter; the x values are fetched again because setEchoFilter cleared them.
                this.setEchoFilter(new byte[this._points.Length], this._fakeEchoFilter);
                xvalues = this.getEchoFilterXValues();
                {

                    // Both branches run the same masking loop; only the allocation differs.
                    int margin = 10;
                    int currentIndice = 0;




                    int currentIndex = this.getXValueIndex(edge.EdgeBegin);
                    int currentEndIndex = this.getXValueIndex(edge.EdgeEnd);
                    for (int i = currentIndex; i < xvalues.Length && i <= currentEndIndex; i++)
                    {
                        // currentIndice advances until the next curve sample is at or past the
                        // position, capped at Length - 2.
                        while (xvalues[i] > this._xValues[currentIndice + 1] && currentIndice < this._xValues.Length - 2)
                        {
                            currentIndice++;

                        }
                        if (xvalues[i] >= edge.EdgeBegin && xvalues[i] <= edge.EdgeEnd)
                        {
                            int value;
                            // Past the last curve sample, or on a curve x, the filter takes that
                            // sample plus the margin.
                            if (this._xValues[currentIndice + 1] < xvalues[i])
                            {
                                value = this._points[currentIndice + 1] + margin;
                                if (value < 0)
                                {
                                    value = 0;
                                }
                                if (value > 255)
                                {
                                    value = 255;
                                }
                                this._echoFilter[i] = (byte)value;
                                continue;
                            }
                            if (xvalues[i] == this._xValues[currentIndice + 1])
                            {
                                value = this._points[currentIndice + 1] + margin;

                                if (value < 0)
                                {
                                    value = 0;
                                }
                                if (value > 255)
                                {
                                    value = 255;
                                }
                                this._echoFilter[i] = (byte)value;
                                continue;
                            }
                            // Between samples the interpolated value is rounded, cast to byte,
                            // then raised by the margin. Example: 40 at x 11 and 60 at x 18 with
                            // position 15 give 51 + 10 = 61.
                            value = margin + (byte)Math.Round(this._points[currentIndice] + (this._points[currentIndice + 1] - this._points[currentIndice]) / ((this._xValues[currentIndice + 1] - this._xValues[currentIndice]) / (xvalues[i] - this._xValues[currentIndice])));
                            if (value < 0)
                            {
                                value = 0;
                            }
                            if (value > 255)
                            {
                                value = 255;
                            }
                            this._echoFilter[i] = (byte)value;
                        }
                    }

                }
            }
            else
            {

                {

                    // Same masking as above, applied to the existing filter in place.
                    int margin = 10;
                    int currentIndice = 0;



                    int currentIndex = this.getXValueIndex(edge.EdgeBegin);
                    int currentEndIndex = this.getXValueIndex(edge.EdgeEnd);
                    for (int i = currentIndex; i < xvalues.Length && i <= currentEndIndex; i++)
                    {
                        while (xvalues[i] > this._xValues[currentIndice + 1] && currentIndice < this._xValues.Length - 2)
                        {
                            currentIndice++;
                        }
                        if (xvalues[i] >= edge.EdgeBegin && xvalues[i] <= edge.EdgeEnd)
                        {
                            int value;
                            if (this._xValues[currentIndice + 1] < xvalues[i])
                            {
                                value = this._points[currentIndice + 1] + margin;
                                if (value < 0)
                                {
                                    value = 0;
                                }
                                if (value > 255)
                                {
                                    value = 255;
                                }
                                this._echoFilter[i] = (byte)value;
                                continue;
                            }
                            if (xvalues[i] == this._xValues[currentIndice + 1])
                            {
                                value = this._points[currentIndice + 1] + margin;
                                if (value < 0)
                                {
                                    value = 0;
                                }
                                if (value > 255)
                                {
                                    value = 255;
                                }
                                this._echoFilter[i] = (byte)value;
                                continue;
                            }
                            value = margin + (byte)Math.Round(this._points[currentIndice] + (this._points[currentIndice + 1] - this._points[currentIndice]) / ((this._xValues[currentIndice + 1] - this._xValues[currentIndice]) / (xvalues[i] - this._xValues[currentIndice])));
                            if (value < 0)
                            {
                                value = 0;
                            }
                            if (value > 255)
                            {
                                value = 255;
                            }
                            this._echoFilter[i] = (byte)value;
                        }
                    }

                }

            }
            // Only the filter's y cache is cleared; the fake filter is left as it is.
            this._echoFilterYValues = null;
        }

        public byte getYValueAt(double distance, bool max)
        {
            // Needs getYValues to have filled _yValues first; getXValueIndex fills _xValues
            // itself. Positions before the curve take the first sample, positions beyond it the
            // last, exact hits their own sample, and others the larger neighbour (max) or the
            // rounded interpolation.
            int indice = this.getXValueIndex(distance);
            int lasti = indice;
            int newI = -1;
            if (lasti == newI)
            {
                return (byte)_yValues[0];
            }

            double currentVal = _xValues[indice];
            double expectedVal = distance;
            if (currentVal < expectedVal)
            {
                return (byte)_yValues[indice];
            }
            if (indice == 0)
            {
                return (byte)_yValues[indice];
            }
            if (_xValues[indice] == distance)
            {
                return (byte)_yValues[indice];
            }
            if (max)
            {

                return (byte)Math.Max(_yValues[indice], _yValues[indice - 1]);


            }

            // Example: y 10 at x 4 and 30 at x 11 with distance 8 give 10 + 20 / (7 / 4) ≈ 21.43,
            // returned as 21.
            return (byte)Math.Round(_yValues[indice - 1] + (_yValues[indice] - _yValues[indice - 1]) / ((_xValues[indice] - _xValues[indice - 1]) / (distance - _xValues[indice - 1])));

        }


        public double getYValueAt(double distance)
        {
            // Same lookup as the byte overload, without the max option, returning the interpolated
            // value unrounded.
            int indice = this.getXValueIndex(distance);
            int lasti = indice;
            int newI = -1;
            if (lasti == newI)
            {
                return _yValues[0];
            }

            if (_xValues[indice] < distance)
            {
                return _yValues[indice];
            }
            if (indice == 0)
            {
                return (byte)_yValues[indice];
            }
            if (_xValues[indice] == distance)
            {
                return (byte)_yValues[indice];
            }
            return _yValues[indice - 1] + (_yValues[indice] - _yValues[indice - 1]) / ((_xValues[indice] - _xValues[indice - 1]) / (distance - _xValues[indice - 1]));

        }



        public int getXValueIndex(double distance)
        {
            // Binary search on _xValues, which must be ascending: it returns the index of an exact
            // match, otherwise the first index whose x exceeds distance, 0 below the first x and
            // the last index beyond the last. Example: x 4, 11, 18, 25 and distance 15 give 2.
            double[] it = this.getXValues();
            int max2 = this._xValues.Length;
            int min2 = 0;
            int newI = (max2 - min2) / 2 + min2;

            while (this._xValues[newI] != distance)
            {


                if (_xValues[newI] < distance)
                {
                    // Reaching the last index with its x still below distance means distance lies
                    // past the curve.
                    if (newI == this._xValues.Length - 1)
                    {
                        return newI;
                    }
                    min2 = newI;

                    newI = (max2 - min2) / 2 + min2;

                }
                else if (_xValues[newI] > distance)
                {

                    // The previous x lies below distance, so this is the first index past it.
                    if (newI > 0 && _xValues[newI - 1] < distance)
                    {
                        return newI;
                    }
                    else
                    {
                        if (newI == 0)
                        {
                            return 0;
                        }
                        else
                        {
                            max2 = newI;
                            newI = (max2 - min2) / 2 + min2;
                        }
                    }
                }



            }

            return newI;



        }


        override public String ToString()
        {
            // Multi-line dump that sets raw fields beside their derived forms, such as the pulse
            // field next to getNbPulses; calling it fills the offset cache if it is empty.
            return this._sensorName + " Sensor rev : " + this._rev + "\nValue " + this._value + "\nValim " + this._valim + "\nPulses " + this._nbPulses + " phys: (" + this.getNbPulses() + ")\npower  " + this._power + "\nechantilons  " + this._nbEchantillons + " phys: (" + this.getNbPoints() + ")\nres " + this._res + " phys: (" + Math.Round(this._resolution, 1) + ")\nseuil " + this._seuilInt + "\ntype seuil " + this._typeInt + "\nnb seuil " + this._nbInt + "\nhz = " + this._hz + "\ndecallage " + Math.Round(this.getDecallageEchelle(), 2) + "\nTemperature " + this._temp + "\nbruit " + this._bruit + "\n";
        }

    }

}

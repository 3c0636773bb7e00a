/*
 * Holds the settings of one sensor kept under a single parameter prefix of a device's parameter
 * holder, and reads and writes them by short names that are joined to that prefix. The constructor
 * fixes the prefix, finds the matching block to learn whether it is a radar, and adjusts the name
 * translation table. A clone copies every parameter into a private dictionary, so later reads and
 * writes touch only that copy and not the device. The translation table links outside keys to
 * parameter names for toDictionary, fromDictionary, Equals and getParamsDefaults. Voltage, pulse
 * and power tables come from board information or from parameter definitions, and are cached per
 * instance.
 */
using com.zalrenex.binary;
using com.zalrenex.parser;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.config.paramsHolder;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace com.zalrenex.welrilio.model
{
    /// <summary>
    /// The same object serves both live editing and detached copies; _dicForClone decides which one
    /// it is.
    /// </summary>
    public class USCapabilities : IUsCapabilities
    {
        /// <summary>
        /// Math context for the block named by the prefix without its trailing dot; it is only
        /// looked up and stored here.
        /// </summary>
        private IContext _context;
        private IJIDevice _box;
        private IParamsHolder _params;
        /// <summary>
        /// Block whose name equals the prefix without its dot, found only when the holder is a
        /// NewParamsHolder; it stays null otherwise, which turns off file renumbering and radar
        /// detection.
        /// </summary>
        private BlockNode _block;
        /// <summary>
        /// Always ends with a dot, so a short name such as "resolution" becomes a full key such as
        /// "prefix.resolution".
        /// </summary>
        private String _paramPrefix;
        /// <summary>
        /// Cached echo filter bytes, set by setEchoFilter or clone, that take priority over the
        /// stored parameter.
        /// </summary>
        private byte[] _echo;
        private byte[] _fakeEcho;
        /// <summary>
        /// Filled as a side effect of getFilesToUpdate, which the constructor calls.
        /// </summary>
        private String _usFileName;
        /// <summary>
        /// True only when the block's template lists "radar" among its uses; it switches default
        /// file names and empties the power table.
        /// </summary>
        private bool _isRadar;
        /// <summary>
        /// When non-null, every getter and setter works on this dictionary, keyed by full prefixed
        /// names, and the live holder is not touched.
        /// </summary>
        private Dictionary<string, object> _dicForClone;

        public USCapabilities(IJIDevice box, String usParamName)
        {
            _box = box;
            if (usParamName == null)
            {
                usParamName = "";
            }
            // Null becomes the empty prefix, which after the dot is added is just ".".
            int p = usParamName.LastIndexOf('.');
            // The dot is added only when missing, so a prefix passed back in by clone, which
            // already ends with one, is kept as it is.
            if (!usParamName.EndsWith("."))
            {
                usParamName += ".";
            }
            _paramPrefix = usParamName;

            _params = box.getCurrentParams().getTemplatedParams().getParamsHolder();
            if (_params is NewParamsHolder)
            {
                // Strips the trailing dot to get the block name; for "us." this is "us".
                String blockName = usParamName.Substring(0, usParamName.Length - 1);
                ((NewParamsHolder)_params).getBlocks().TryGetValue(blockName, out _block);
                // Each link of the chain is null-checked, because a template or its use list may
                // be absent.
                if (_block != null && _block.getTemplate() != null && _block.getTemplate().getUse() != null && Array.IndexOf(_block.getTemplate().getUse(), "radar")>=0)
                {
                    _isRadar = true;
                }
            }
            // _dicForClone is still null during construction, so the checks below read the live
            // holder even when the object is built for a clone.
            _context = _params.getMathContext(usParamName.Substring(0, usParamName.Length - 1));
            // When the parameter set has the older height name but not the newer one, this
            // instance's translation maps "HauteurCapteur" to the older name, so toDictionary and
            // getHauteurCapteur read the field that exists.
            if (getValue("Hauteur totale H2")!=null && getValue("totalHeight") == null)
            {
                getTranslations()["HauteurCapteur"] = "Hauteur totale H2";
            }
            // The calibration date is handled the same way: it keeps its own name when only the
            // older field is defined.
            if (getValue("DateEtalonnage") != null && getValue("calibrationDate") == null)
            {
                getTranslations()["DateEtalonnage"] = "DateEtalonnage";
            }
            // Called only for its side effect of setting _usFileName; the list it returns is
            // thrown away here.
            getFilesToUpdate();
        }


        /// <summary>
        /// Builds the list of files for this sensor: fixed system and "off" ini files, the two
        /// struct files, the echo and fake echo files, the renumbered copies of any of them and
        /// every template file whose text mentions CalcDistance. If an exception is raised, the
        /// list gathered up to that point is returned.
        /// </summary>
        public string[] getFilesToUpdate()
        {
            List<String> toDel = new List<String>();
            try
            {
                // The echo file name calls pass false, so they add no default name and can put
                // null entries into the list when no name is known.
                toDel.AddRange(new String[]{
				DEVUT.SysPath("us.ini"),
				DEVUT.SysPath("data.ini"),
				DEVUT.SysOffPath("us.ini"),
				DEVUT.SysOffPath("data.ini"),
				"/us.struct",
				"/calc.struct",
				getEchoFileName(false),
				getFakeEchoFileName(false),
				DEVUT.SysPath("radar.ini"),
				DEVUT.SysOffPath("radar.ini"),
				DEVUT.SysPath("radarh.ini"),
				DEVUT.SysOffPath("radarh.ini"),
				});
                if (_block != null)
                {
                    // A renumbered file is added only when its source name is already listed and
                    // the renumbered name is not yet present, so a file appears once even if
                    // several renumberings point to it.
                    foreach (KeyValuePair<string, string> kvp in _block.getFilesRenumbered())
                    {
                        if (toDel.Contains(kvp.Key) && !toDel.Contains(kvp.Value))
                        {
                            toDel.Add(kvp.Value);
                        }
                        // The same check is done on the "off" form of both names, so renumbered
                        // off copies follow their originals.
                        if (toDel.Contains(DEVUT.fileNameToOff(kvp.Key)) && !toDel.Contains(DEVUT.fileNameToOff(kvp.Value)))
                        {
                            toDel.Add(DEVUT.fileNameToOff(kvp.Value));
                        }
                    }
                    string usFile = null;
                    // The temporary ini name is looked up first; for a radar the second lookup
                    // runs afterwards and overwrites the result, so a radar that only has
                    // "/tmp/us.ini" gets null at this point.
                    _block.getFilesRenumbered().TryGetValue("/tmp/us.ini", out usFile);
                    if (_isRadar)
                    {
                        _block.getFilesRenumbered().TryGetValue("/tmp/radar.ini", out usFile);
                    }
                    // When neither temporary name was renumbered, the system ini path for the
                    // sensor kind is tried, and the result may still be null.
                    if (usFile == null)
                    {
                        _block.getFilesRenumbered().TryGetValue(DEVUT.SysPath(_isRadar ? "radar.ini" : "us.ini"), out usFile);
                    }
                    _usFileName = usFile;

                    foreach (IBlockFileInfo bfi in _block.getTemplate().getFiles())
                    {
                        byte[] cont = bfi.getContent();
                        String st;
                        // Template file bytes are read as UTF-8 text only to search them; these
                        // paths are added without the duplicate check used above.
                        if ((st = Encoding.UTF8.GetString(cont)).Contains("CalcDistance"))
                        {
                            toDel.Add(bfi.getPath());
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return toDel.ToArray();
        }

        /// <summary>
        /// A key found in the clone dictionary wins even when it holds null; only a missing key
        /// falls through to the live holder, which gives the value or the definition default.
        /// </summary>
        public object getValue(String name)
        {
            object value;
            if (_dicForClone != null && _dicForClone.TryGetValue(_paramPrefix + name, out value))
            {
                if (value == null)
                {
                    return null;
                }
                return value;
            }
            return _params.getValue(_paramPrefix + name, ParamReturnType.VALUEORDEFAULT);
        }

        /// <summary>
        /// Missing values read as 0, and objectToInt is given 0 as the fallback for values it
        /// cannot convert.
        /// </summary>
        public int getIntValue(String name)
        {
            object value;
            if (_dicForClone == null || !_dicForClone.TryGetValue(_paramPrefix + name, out value))
            {
                value = _params.getValue(_paramPrefix + name, ParamReturnType.VALUEORDEFAULT);
            }
            if (value == null)
            {
                return 0;
            }
            return FieldParamInfoBase.objectToInt(value, 0);
        }

        /// <summary>
        /// A missing value gives NaN. The cast assumes the stored object is a boxed double or int,
        /// so a string stored under the name would throw here.
        /// </summary>
        public Double getDoubleValue(String name, bool useDefault)
        {
            object value;
            if (_dicForClone == null || !_dicForClone.TryGetValue(_paramPrefix + name, out value))
            {
                value = _params.getValue(_paramPrefix + name, useDefault ? ParamReturnType.VALUEORDEFAULT : ParamReturnType.VALUE);
            }
            if (value == null)
            {
                return double.NaN;
            }
            if (value is int)
            {
                return (int)value;
            }
            return (double)value;
        }

        /// <summary>
        /// On a detached clone the value only goes into the dictionary; on a live instance each
        /// write first begins a transaction marked as intelligent acquisition.
        /// </summary>
        public void setValue(String name, object value)
        {
            if (_dicForClone != null)
            {
                _dicForClone[_paramPrefix + name] = value;
            }
            else
            {
                _params.beginTRansaction(TransactionOrigin.INTELLIGENT_ACQUIRE);
                _params.setValue(_paramPrefix + name, value, true, false);
            }
        }

        public IJIDevice getDevice()
        {
            return _box;
        }

        /// <summary>
        /// Yields null when the stored value is not a byte array.
        /// </summary>
        public byte[] getLastCalibrationEcho()
        {
            return getValue("LastCalibrationEcho") as byte[];
        }

        /// <summary>
        /// Unlike setValue, this begins no transaction and passes false as the third argument to
        /// the holder.
        /// </summary>
        public void setLastCalibrationEcho(byte[] value)
        {
            if (_dicForClone != null)
            {
                _dicForClone[_paramPrefix + "LastCalibrationEcho"] = value;
            }
            else
            {
                _params.setValue(_paramPrefix + "LastCalibrationEcho", value, false, false);
            }
        }

        /// <summary>
        /// A cached array from setEchoFilter or clone wins over the stored parameter. A string
        /// parameter is turned into bytes one char per byte with the 8-bit encoding it was kept in,
        /// and an empty string reads as no filter.
        /// </summary>
        public byte[] getEchoFilter()
        {
            if (_echo != null)
            {
                return _echo;
            }
            object echo = getValue("echoFilter");
            if (echo is String && ((String)echo).Length > 0)
            {
                return StringUtilities.get8BitEncoding().GetBytes((String)echo);
            }
            if (echo is byte[])
            {
                return (byte[])echo;
            }
            return null;
        }

        /// <summary>
        /// The file name is stored before the filter bytes, and getEchoFileName(true) records a
        /// default name when none exists; a null or empty filter also clears the fake filter. An
        /// empty array is still cached, so getEchoFilter then returns that empty array.
        /// </summary>
        public void setEchoFilter(byte[] value)
        {
            String echoFileName = getEchoFileName(true);
            setValue("echoFilterFile", echoFileName);
            setValue("echoFilter", value);
            if (value == null || value.Length == 0)
            {
                setFakeEchoFilter(null);
            }
            _echo = value;
        }


        public String getUsFileName()
        {
            return _usFileName;
        }

        /// <summary>
        /// The name is chosen in this order: the stored echoFilterFile value, then the file named
        /// by an echoFilter definition that has the file flag, then a default path for radar or
        /// non-radar. The default is saved and returned only when create is true; otherwise null
        /// comes back.
        /// </summary>
        public String getEchoFileName(bool create)
        {
            string echoFileFilter = getValue("echoFilterFile") as String;
            if (String.IsNullOrEmpty(echoFileFilter))
            {
                IFieldInfoWithContext field = _params.getDefinition(_paramPrefix + "echoFilter");
                if (field != null && field.has(FBase.file))
                {
                    return field.getFileName();
                }
                String defName = _isRadar ? "/system/radar.echo" : "/system/us.echo";
                if (create)
                {
                    setValue("echoFilterFile", defName);
                    return defName;
                }
                return null;
            }
            return echoFileFilter;
        }

        /// <summary>
        /// An explicit fake file name wins. Without an echo file name, the echoFilterFake
        /// definition's file or a default fake path is used, as in getEchoFileName. Otherwise the
        /// name is taken from the echo file by replacing its last extension, so "/system/us.echo"
        /// gives "/system/us.fake" and "/data/filter" gives "/data/filter.fake".
        /// </summary>
        public string getFakeEchoFileName(bool create)
        {
            string echoFileFilter = getValue("echoFilterFakeFile") as String;
            if (!String.IsNullOrEmpty(echoFileFilter))
            {
                return echoFileFilter;
            }
            echoFileFilter = getValue("echoFilterFile") as String;
            if (String.IsNullOrEmpty(echoFileFilter))
            {
                IFieldInfoWithContext field = _params.getDefinition(_paramPrefix + "echoFilterFake");
                if (field != null && field.has(FBase.file))
                {
                    return field.getFileName();
                }
                String defName = _isRadar ? "/system/radar.fake" : "/system/us.fake";
                if (create)
                {
                    setValue("echoFilterFakeFile", defName);
                    return defName;
                }
                return null;
            }
            int idx = echoFileFilter.LastIndexOf(".");
            if (idx >= 0)
            {
                echoFileFilter = echoFileFilter.Substring(0, idx) + ".fake";
            }
            else
            {
                echoFileFilter += ".fake";
            }
            return echoFileFilter;
        }

        /// <summary>
        /// Returns null when no fake file name can be worked out, even if an echoFilterFake value
        /// is stored. String values are turned into bytes with ISO-8859-15, one byte per char.
        /// </summary>
        public byte[] getFakeEchoFilter()
        {
            if (_fakeEcho != null)
            {
                return _fakeEcho;
            }
            String fileName = getFakeEchoFileName(false);
            if (fileName == null)
            {
                return null;
            }
            object echo = getValue("echoFilterFake");
            if (echo is String && ((String)echo).Length > 0)
            {
                return Encoding.GetEncoding("iso-8859-15").GetBytes((String)echo);
            }
            if (echo is byte[])
            {
                return (byte[])echo;
            }
            return null;
        }

        /// <summary>
        /// getFakeEchoFileName(true) is called for its side effect: when no fake or echo file name
        /// is set and no definition names a file, it stores the default fake path.
        /// </summary>
        public void setFakeEchoFilter(byte[] value)
        {
            String fileName = getFakeEchoFileName(true);
            _fakeEcho = value;
            setValue("echoFilterFake", value);
        }
        public int getEchoFilterType()
        {
            return getIntValue("echoFilterType");
        }

        /// <summary>
        /// Integers are stored as doubles, the numeric form that toDictionary truncates back and
        /// getDoubleValue can cast.
        /// </summary>
        public void setEchoFilterType(int value)
        {
            setValue("echoFilterType", (double)value);
        }

        public int getCorrectionOffset()
        {
            return getIntValue("distanceCorrectionOffset");
        }

        public int getNombrePoints()
        {
            return getIntValue("sampleNumber");
        }
        public double getResolution()
        {
            return getDoubleValue("resolution", true);
        }

        public int getPulseNumber()
        {
            return getIntValue("pulseNumber");
        }

        /// <summary>
        /// The scale offset comes from the echo's pulse count, frequency and temperature, but a
        /// radar uses the echo's real start instead. The fixed pair of points, together with the
        /// configured sensorDistance, the sample count and the resolution, is handed to the echo to
        /// be turned into the P6/P7 pair.
        /// </summary>
        public KeyValuePair<int, int> getAutoP6P7(EchoInfo currentEcho)
        {
            double decallage = currentEcho.getDecallageEchelle(this.getPulseNumber(), currentEcho.getHertz(), currentEcho.getTemp());
            if (_isRadar)
            {
                decallage = currentEcho.getRadarRealStart();
            }
            int nbp = getNombrePoints();
            double distRes = getResolution();
            return currentEcho.transformCoordinatesToP6P7(new KeyValuePair<PointF, PointF>(new PointF(0, 160), new PointF(getIntValue("sensorDistance"), 0)), decallage, nbp, distRes);
        }

        public void setNombrePoints(int value)
        {
            setValue("sampleNumber", (double)value);
        }

        public bool hasEchoFilter()
        {
            return true;
        }

        /// <summary>
        /// Keys missing from the translation table are ignored; each known key is written through
        /// setValue, so on a live instance every entry begins its own transaction.
        /// </summary>
        public void fromDictionary(IDictionary<string, object> dic)
        {
            foreach (KeyValuePair<string, object> kvp in dic)
            {
                String name;
                if (getTranslations().TryGetValue(kvp.Key, out name))
                {
                    setValue(name, kvp.Value);
                }
            }
        }

        /// <summary>
        /// Built lazily and kept per instance; keys are outside names and values are parameter
        /// names relative to the prefix. The constructor may replace the HauteurCapteur and
        /// DateEtalonnage entries before they are first read.
        /// </summary>
        public Dictionary<String, String> getTranslations()
        {
            if (_trans == null)
            {
                _trans = new Dictionary<string, string>();
                _trans["HauteurCapteur"] = "totalHeight";
                _trans["Resolution"] = "resolution";
                _trans["NombrePoints"] = "sampleNumber";
                _trans["UseZero"] = "UseZero";
                _trans["ZeroDistance"] = "ZeroDistance";
                _trans["CorrectionOffset"] = "CorrectionOffset";
                _trans["DateEtalonnage"] = "calibrationDate";
                _trans["NombreIntegrations"] = "integrationNumber";
                _trans["TypeIntegrations"] = "integrationType";
                _trans["ZoneExclusion"] = "exclusionZone";
                _trans["RemonteeZoneMorte"] = "deadZoneRise";
                _trans["OrdonneeFiltre"] = "slopeFilterHeight";
                _trans["CoefFiltre"] = "slopeFilterCoef";
                _trans["SeuilBruit"] = "noiseTreshold";
                _trans["SeuilDetection"] = "detectionTreshold";
                _trans["ZoneMorteMaxi"] = "deadZoneMax";
                _trans["EchoFilterType"] = "echoFilterType";
                _trans["voltage"] = "voltage";
                _trans["pulseNumber"] = "pulseNumber";
                _trans["avgFact"] = "avgFact";
                _trans["downSampling"] = "downSampling";
                _trans["gain"] = "gain";
                _trans["hwaas"] = "hwaas";
                _trans["maxSignalAtt"] = "maxSignalAtt";
                _trans["noiseLevelNorm"] = "noiseLevelNorm";
                _trans["profile"] = "profile";
                _trans["Start"] = "Start";
                _trans["doCalibration"] = "doCalibration";
                _trans["radarOffset"] = "radarOffset";
                _trans["scaleRatio"] = "scaleRatio";
                _trans["scaleAuto"] = "scaleAuto";
            }
            return _trans;
        }



        /// <summary>
        /// Every translation key gets an entry, null when the parameter has no value or default.
        /// Doubles are truncated to int, so 12.7 becomes 12 and -0.5 becomes 0.
        /// </summary>
        public IDictionary<string, object> toDictionary()
        {
            Dictionary<String, object> dic = new Dictionary<string, object>();
            foreach (KeyValuePair<string, string> kvp in getTranslations())
            {
                object val = getValue(kvp.Value);
                if (val is Double)
                {
                    val = (int)(Double)val;
                }
                dic[kvp.Key] = val;
            }
            int voltage = getIntValue("voltage");
            int pulses = getIntValue("pulseNumber");
            return dic;
        }

        /// <summary>
        /// The value is a row index into the power table, clamped to its ends, and column 0
        /// (voltage) is returned; with 5 rows, -2 reads row 0 and 7 reads row 4.
        /// </summary>
        public int getPuissanceFromPower(int value, int version)
        {
            int[][] powers = getPowerValues(version);
            if (value < 0)
            {
                return powers[0][0];
            }
            else if (value > powers.Length - 1)
            {
                return powers[powers.Length - 1][0];
            }
            return powers[value][0];
        }

        /// <summary>
        /// Same clamping as getPuissanceFromPower, but returns column 1, the pulse count.
        /// </summary>
        public int getPulsesFromPower(int value, int version)
        {
            int[][] powers = getPowerValues(version);
            if (value < 0)
            {
                return powers[0][1];
            }
            else if (value > powers.Length - 1)
            {
                return powers[powers.Length - 1][1];
            }
            return powers[value][1];
        }

        /// <summary>
        /// In exact mode this is the first row matching both voltage and pulses, or -1 when none
        /// matches. Otherwise it is the first row whose voltage is at least volt, or the last row:
        /// with row voltages 5, 10, 20, volt 12 gives 2 and volt 30 also gives 2.
        /// </summary>
        public int getPowerFromVoltPulse(int volt, int pulse, int version, bool exact)
        {
            int[][] powers = getPowerValues(version);
            for (int i = 0; i < powers.Length; i++)
            {
                if (exact && powers[i][0] == volt && pulse == powers[i][1])
                {
                    return i;
                }
                else if (!exact && powers[i][0] >= volt)
                {
                    return i;
                }
            }
            return exact ? -1 : powers.Length - 1;
        }

        public int getSimplePowerVersions()
        {
            return 2;
        }

        /// <summary>
        /// An enum definition always wins. For version 2 and up, 1..48 is built once and cached;
        /// version 1 uses the definition range, which may be null.
        /// </summary>
        public int[] getPulseNumberValues(int version)
        {
            if (isEnum("pulseNumber"))
            {
                return getPossibleValues("pulseNumber");
            }
            if (_v2Pulses == null && version > 1)
            {
                _v2Pulses = new int[48];
                for (int i = 0; i < _v2Pulses.Length; i++)
                {
                    _v2Pulses[i] = i + 1;
                }
            }
            if (version > 1)
            {
                return _v2Pulses;
            }
            return getPossibleValues("pulseNumber");
        }

        /// <summary>
        /// The result is cached only once it is non-null, so a device whose board list is not yet
        /// known is asked again on the next call.
        /// </summary>
        IInOutInfos getUsBoardInfos()
        {
            // Takes the in/out info, with children, of the first peripheral registered as "us".
            if (_usBoardInfos == null && _box.getDeviceState().getBoards() != null)
            {
                IBoardPeriph[] usPeriphs = _box.getDeviceState().getBoards().getPeriphInfos("us", null, null);
                if (usPeriphs != null && usPeriphs.Length > 0 && usPeriphs[0].getInOutInfos() != null)
                {
                    _usBoardInfos = usPeriphs[0].getInOutInfos().getWithChildrenInfos();
                }
            }
            return _usBoardInfos;
        }

        /// <summary>
        /// An enum definition wins; version 2 and up gives 1..max, where max is the board's maximum
        /// voltage when positive and 150 otherwise. The array is built once, so a later change in
        /// board info does not resize it.
        /// </summary>
        public int[] getVoltageValues(int version)
        {
            if (isEnum("voltage"))
            {
                return getPossibleValues("voltage");
            }
            //(10.1.0_b5) possibilité d'avoir 20 ou 170 au lieu de 150
            if (_v2Voltages == null && version > 1)
            {
                int max = 150;
                if (getUsBoardInfos() != null && getUsBoardInfos().getUsMaxVolt() > 0)
                {
                    max = getUsBoardInfos().getUsMaxVolt();
                }
                _v2Voltages = new int[max];
                for (int i = 0; i < _v2Voltages.Length; i++)
                {
                    _v2Voltages[i] = i + 1;
                }
            }
            if (version > 1)
            {
                return _v2Voltages;
            }
            return getPossibleValues("voltage");
        }


        /// <summary>
        /// Each row is a {voltage, pulses} pair and a power level is a row index. A radar gets an
        /// empty table; otherwise a table from the board is used as it is, and only without one is
        /// the table derived below.
        /// </summary>
        public int[][] getPowerValues(int version)
        {
            if (_isRadar)
            {
                return new int[0][];
            }
            // The cache is thrown away whenever the requested version differs from _v2PowerValues.
            if (version != _v2PowerValues)
            {
                _powerValues = null;
            }
            if (_powerValues == null)
            {
                if (getUsBoardInfos() != null && getUsBoardInfos().getUsPowerValues() != null)
                {
                    _powerValues = getUsBoardInfos().getUsPowerValues();
                }
                else
                {
                    int i = 0;
                    int j = 0;
                    if (isEnum("voltage"))
                    {
                        // The enum layout needs at least five voltages and seven pulse values,
                        // because the extra rows index volts[4], pulses[4] and pulses[6].
                        int[] volts = getVoltageValues(version);
                        int[] pulses = getPulseNumberValues(version);
                        // The row count fits exactly: one row per pulse for the first voltage, two
                        // extra rows, then one row for each of the other voltages.
                        _powerValues = new int[volts.Length + pulses.Length + 1][];
                        int lastPulse = 15;
                        for (int v = 0; v < volts.Length; v++)
                        {
                            // The first voltage is paired with every pulse value, followed by the
                            // fifth voltage with the fifth and seventh pulses; every later voltage
                            // is paired with the last pulse.
                            if (v == 0)
                            {
                                for (j = 0; j < pulses.Length; j++)
                                {
                                    _powerValues[i++] = new int[] { volts[v], pulses[j] };
                                }
                                lastPulse = pulses[pulses.Length - 1];
                                _powerValues[i++] = new int[] { volts[4], pulses[4] };
                                _powerValues[i++] = new int[] { volts[4], pulses[6] };
                            }
                            else
                            {
                                _powerValues[i++] = new int[] { volts[v], lastPulse };
                            }
                        }
                    }
                    else
                    {
                        if (version > 1)
                        {
                            int[] volts = getVoltageValues(2);
                            // One row per ten volts plus a base row: with 150 voltages this gives
                            // 16 rows, {5,1}, then {10,2} up to {150,30}.
                            _powerValues = new int[volts.Length / 10 + 1][];
                            _powerValues[0] = new int[] { 5, 1 };
                            for (int row = 1; row < _powerValues.Length; row++)
                            {
                                _powerValues[row] = new int[] { 10 * row, 2 * row };
                            }
                        }
                        else
                        {
                            int[] volts = getVoltageValues(1);
                            int[] pulses = getPulseNumberValues(1);
                            List<int[]> lstValues = new List<int[]>();
                            _powerValues = new int[volts.Length + pulses.Length + 1][];
                            i = 0;
                            j = 0;
                            // Every fifth voltage is taken. Below 30 the pulse stays at index j;
                            // from 30 to 69 and from 71 to 99, j moves up by 3 unless that would
                            // pass the end; a voltage of 70 adds the two fixed rows {70,15} and
                            // {70,48}; from 100 up, j moves up by 5 or jumps to the last pulse.
                            for (int v = 0; v < volts.Length; v += 5)
                            {
                                if (volts[v] < 30)
                                {
                                    lstValues.Add(new int[] { volts[v], pulses[j] });
                                }
                                else if (volts[v] < 70)
                                {
                                    lstValues.Add(new int[] { volts[v], pulses[j + 3 >= pulses.Length ? j : (j += 3)] });
                                }
                                else if (volts[v] < 71)
                                {
                                    lstValues.Add(_powerValues[i++] = new int[] { 70, 15 });
                                    lstValues.Add(_powerValues[i++] = new int[] { 70, 48 });
                                }
                                else if (volts[v] < 100)
                                {
                                    lstValues.Add(new int[] { volts[v], pulses[j + 3 >= pulses.Length ? j : (j += 3)] });
                                }
                                else
                                {
                                    lstValues.Add(new int[] { volts[v], pulses[j + 5 >= pulses.Length ? pulses.Length - 1 : (j += 5)] });
                                }
                            }
                            // The rows gathered in the list replace the array set aside above, so
                            // the table has exactly as many rows as were added.
                            _powerValues = lstValues.ToArray();
                        }
                    }
                }
            }
            return _powerValues;
        }

        /// <summary>
        /// Returns -1 for a non-positive input; otherwise ceil(distance × margin / resolution), so
        /// 3000 with margin 1.2 and resolution 10 gives 360 points.
        /// </summary>
        public int calculateNbPoints(int distanceSensor, int resolution)
        {
            if (resolution <= 0 || distanceSensor <= 0)
            {
                return -1;
            }
            return (int)Math.Ceiling((distanceSensor * getResolMargin()) / resolution);
        }

        /// <summary>
        /// The inverse of calculateNbPoints: 360 points at resolution 10 with margin 1.2 gives
        /// ceil(3600 / 1.2) = 3000. The product of points and resolution is an int multiplication
        /// done before the division.
        /// </summary>
        public int calculateMaxHeight(int nombrePoints, int resolution)
        {
            if (nombrePoints <= 0 || resolution <= 0)
            {
                return -1;
            }
            return (int)Math.Ceiling(nombrePoints * resolution / getResolMargin());
        }

        /// <summary>
        /// For an enum definition the smallest allowed count at or above the request is returned,
        /// or the largest allowed one when the request exceeds them all; otherwise the request is
        /// returned unchanged.
        /// </summary>
        public int getValidNbPoints(int pointsNumber)
        {
            //(10.7.1)
            if (isEnum("sampleNumber"))
            {
                int[] possibles = getPossibleValues("sampleNumber");
                for (int i = 0; i < possibles.Length; i++)
                {
                    if (possibles[i] >= pointsNumber)
                    {
                        return possibles[i];
                    }
                }
                return possibles[possibles.Length - 1];
            }
            return pointsNumber;
        }

        /// <summary>
        /// Zero means not yet read, so a stored margin of 0 is read again on every call and still
        /// returned as 0.
        /// </summary>
        double _resolMargin;
        public double getResolMargin()
        {
            if (_resolMargin == 0)
            {
                _resolMargin = getDoubleValue("_resolMargin", true);
                if (Double.IsNaN(_resolMargin))
                {
                    // A missing _resolMargin parameter gives 1.2.
                    _resolMargin = 1.2D;
                }
            }
            return _resolMargin;
        }

        /// <summary>
        /// The raw step is ceil(distance × margin / maximum points): 5000 × 1.2 / 1000 gives 6. It
        /// is clamped to the first and last allowed resolutions, and for an enum it is then rounded
        /// up to the next allowed value.
        /// </summary>
        public int calculateResolution(int distanceSensor)
        {
            int line = (int)Math.Ceiling(distanceSensor * getResolMargin() / getMaxPointNumber());
            if (line < getResolutionValues()[0])
            {
                line = getResolutionValues()[0];
            }
            else if (line > getResolutionValues()[getResolutionValues().Length - 1])
            {
                line = getResolutionValues()[getResolutionValues().Length - 1];
            }
            if (isEnum("resolution"))
            {
                int[] possibles = getResolutionValues();
                for (int i = 0; i < possibles.Length; i++)
                {
                    if (possibles[i] >= line)
                    {
                        return possibles[i];
                    }
                }
                return possibles[possibles.Length - 1];
            }
            return line;
        }

        int[] _resols;
        public int[] getResolutionValues()
        {
            if (_resols == null)
            {
                // Without an enum or definition limits, the range defaults to 2 to 40, which
                // getPossibleValues turns into 2..39.
                _resols = getPossibleValues("resolution", 2, 40);
            }
            return _resols;
        }

        /// <summary>
        /// Reads through the translation table, so it follows the older height name when the
        /// constructor switched to it.
        /// </summary>
        public int getHauteurCapteur()
        {
            return getIntValue(getTranslations()["HauteurCapteur"]);
        }

        /// <summary>
        /// The calibration date is read by its full key, without the prefix, and before the clone
        /// exists. Cloning a clone passes on the same dictionary object, so both then see each
        /// other's writes.
        /// </summary>
        public IUsCapabilities clone()
        {
            object date = _params.getValue("info.DateEtalonnage", ParamReturnType.VALUE_IN_HOLDER);

            USCapabilities clone = new USCapabilities(_box, _paramPrefix);
            clone._dicForClone = _dicForClone;
            if (clone._dicForClone == null)
            {
                clone._dicForClone = _params.getAllParameters(ParamReturnType.VALUEORDEFAULT);
            }
            if (date != null)
            {
                clone._dicForClone["info.DateEtalonnage"] = date;
            }
            // The filter arrays are copied so the clone's bytes are separate from this instance's.
            // Without an echo filter, both filters become empty arrays, so the clone never falls
            // back to the stored parameters for them.
            if (getEchoFilter() != null)
            {
                clone._echo = (byte[])getEchoFilter().Clone();
                if (getFakeEchoFilter() != null)
                {
                    clone._fakeEcho = (byte[])getFakeEchoFilter().Clone();
                }
            }
            else
            {
                clone._echo = new byte[] { };
                clone._fakeEcho = new byte[] { };
            }
            return clone;
        }

        public int getZoneExclusion()
        {
            return getIntValue("exclusionZone");
        }

        /// <summary>
        /// Compares the toDictionary outputs of both objects. In simple mode, arrays and values
        /// whose type code is Object are skipped, while nulls and primitive or string values are
        /// still compared. Keys found only in obj are not checked, and an exception from Equals
        /// counts as a mismatch.
        /// </summary>
        public bool Equals(IUsCapabilities obj, bool simple)
        {
            IDictionary<String, object> values = toDictionary();
            IDictionary<String, object> othersvalues = obj.toDictionary();
            foreach (KeyValuePair<String, object> kvp in values)
            {
                if (!simple || kvp.Value == null || !(kvp.Value is Array) && Type.GetTypeCode(kvp.Value.GetType()) != TypeCode.Object)
                {
                    object oVal;
                    if (othersvalues.TryGetValue(kvp.Key, out oVal))
                    {
                        if ((kvp.Value == null) != (oVal == null))
                        {
                            return false;
                        }
                        if (kvp.Value != null)
                        {
                            try
                            {
                                if (!kvp.Value.Equals(oVal))
                                {
                                    return false;
                                }
                            }
                            catch
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// An enum's last listed value is used when it is a double or an int; otherwise the
        /// definition maximum is used, and 1000 when neither is set.
        /// </summary>
        public int getMaxPointNumber()
        {
            IFieldInfoWithContext fi = _params.getDefinition(_paramPrefix + "sampleNumber");
            int max = 1000;
            object[] enumVal = fi == null ? null : fi.getEnumValues();
            if (fi != null && enumVal != null)
            {
                if (enumVal[enumVal.Length - 1] is double)
                {
                    return (int)(double)enumVal[enumVal.Length - 1];
                }
                else if (enumVal[enumVal.Length - 1] is int)
                {
                    return (int)enumVal[enumVal.Length - 1];
                }
            }
            if (fi != null && !Double.IsNaN(fi.getMaximum()))
            {
                max = (int)fi.getMaximum();
            }
            return max;
        }


        public bool isEnum(String property)
        {
            IFieldInfoWithContext fi = _params.getDefinition(_paramPrefix + property);
            return fi != null && fi.isEnum();
        }

        public int[] getPossibleValues(String property)
        {
            return getPossibleValues(property, 0, 0);
        }

        /// <summary>
        /// Enum values are truncated to ints, and values of other types stay 0. Without an enum,
        /// the definition minimum and maximum replace the defaults, and the range leaves out the
        /// maximum: min 1 and max 5 give {1,2,3,4}. When both bounds are 0, null is returned.
        /// </summary>
        public int[] getPossibleValues(String property, int defaultMin, int defaultMax)
        {
            int min = 0, max = 0;
            int[] res = null;
            IFieldInfoWithContext fi = _params.getDefinition(_paramPrefix + property);
            object[] values = null;
            if (fi != null)
            {
                values = fi.getEnumValues();
            }
            if (values != null)
            {
                res = new int[values.Length];
                for (int i = 0; i < res.Length; i++)
                {
                    if (values[i] is Double)
                    {
                        res[i] = (int)(Double)values[i];
                    }
                    else if (values[i] is int)
                    {
                        res[i] = (int)values[i];
                    }
                }
            }
            else
            {
                min = defaultMin;
                max = defaultMax;
                if (fi != null && !Double.IsNaN(fi.getMinimum()))
                {
                    min = (int)fi.getMinimum();
                }
                if (fi != null && !Double.IsNaN(fi.getMaximum()))
                {
                    max = (int)fi.getMaximum();
                }
                if (min == 0 && max == 0)
                {
                    return null;
                }
                res = new int[max - min];
                for (int i = 0; i < res.Length; i++)
                {
                    res[i] = min + i;
                }
            }
            return res;
        }



        /// <summary>
        /// Each enum value becomes its ToString text and null entries stay null; without an enum
        /// list the result is null.
        /// </summary>
        public string[] getPossibleStringValues(String property)
        {
            IFieldInfoWithContext fi = _params.getDefinition(_paramPrefix + property);
            if (fi != null && fi.getEnumValues()!=null)
            {
                object[] vals = fi.getEnumValues();
                string[] res = new string[vals.Length];
                for (int i = 0; i < res.Length; i++)
                {
                    res[i] = vals[i] == null ? null : vals[i].ToString();
                }
                return res;
            }
            return null;
        }

        public int[] getIntegrationNumberValues()
        {
            return getPossibleValues("integrationNumber");
        }

        /// <summary>
        /// Keys are outside names. Height, resolution, sample number, calibration date and zero
        /// distance are left out, and so is every parameter without a definition; double defaults
        /// are truncated to int as in toDictionary.
        /// </summary>
        public Dictionary<string, object> getParamsDefaults()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            foreach (KeyValuePair<String, String> kvp in getTranslations())
            {
                if (kvp.Value == "Hauteur totale H2" || kvp.Value == "totalHeight" ||
                    kvp.Value == "resolution" || kvp.Value == "sampleNumber" || kvp.Value == "DateEtalonnage" || kvp.Value == "calibrationDate" || kvp.Value == "ZeroDistance")
                {
                    continue;
                }
                IFieldInfoWithContext field = _params.getDefinition(_paramPrefix + kvp.Value);
                if (field != null)
                {
                    object defVal = field.getDefaultValue();
                    if (defVal is Double)
                    {
                        defVal = (int)(Double)defVal;
                    }
                    dic[kvp.Key] = defVal;
                }
            }
            IFieldInfoWithContext field2 = _params.getDefinition(_paramPrefix + "voltage");
            if (field2 != null)
            {
                double defValue = (Double)field2.getDefaultValue();
            }
            field2 = _params.getDefinition(_paramPrefix + "pulseNumber");
            if (field2 != null)
            {
                double defValue2 = (Double)field2.getDefaultValue();
            }
            return dic;
        }

        /// <summary>
        /// Only values that exist, read with defaults, override the echo's settings; a missing one
        /// reads as NaN and leaves the echo unchanged.
        /// </summary>
        public void updateEchoInfo(EchoInfo ei)
        {
            double speed = getDoubleValue("soundSpeed", true);
            double mTemp = getDoubleValue("soundSpeedTempMultiplier", true);
            double mHum = getDoubleValue("relativeHumidityMultiplier", true);
            if (!Double.IsNaN(speed))
            {
                ei.setSoundSpeed(speed);
            }
            if (!Double.IsNaN(mTemp))
            {
                ei.setSoundSpeedTempMultiplier(mTemp);
            }
            if (!Double.IsNaN(mHum))
            {
                ei.setRelativeHumidityMultiplier(mHum);
            }
        }


        public bool canDefineZero()
        {
            return getIntValue("DefineZero") != 0;
        }

        public bool isSolidMeasure()
        {
            // Requires firmware revision 19 or higher and a TreatmentType equal to "S".
            return _box.getDeviceState().FirmwareRevision >= 19 && "S".Equals(getValue("TreatmentType") as string);
        }

        public bool canHaveSolidMeasure()
        {
            // The parameter only has to exist, whatever its value, on firmware revision 19 or
            // higher.
            return (_box.getDeviceState().FirmwareRevision >= 19) && getValue("TreatmentType") != null;
        }

        public String getTreatmentType()
        {
            // A missing or non-string TreatmentType reads as "L".
            return getValue("TreatmentType") as String ?? "L";
        }

        public String[] getTreatmentTypeValues()
        {
            return getPossibleStringValues("TreatmentType") ?? new String[] { "L" };
        }

        public void setTreatmentType(String type)
        {
            setValue("TreatmentType", type);
        }

        /// <summary>
        /// Asks for the stored value without the default and goes straight to the live holder,
        /// skipping any clone dictionary, so this is true only when voltage was actually stored.
        /// </summary>
        public bool hasRealValues()
        {
            return _params.getValue(_paramPrefix + "voltage", ParamReturnType.VALUE) != null;
        }

        public bool isRadar()
        {
            return _isRadar;
        }


        Dictionary<String, String> _trans;
        int[] _v2Pulses;
        protected IInOutInfos _usBoardInfos;
        int[] _v2Voltages;
        /// <summary>
        /// Compared with the requested version in getPowerValues, where a mismatch drops the cached
        /// table.
        /// </summary>
        int _v2PowerValues;
        int[][] _powerValues;

    }
}

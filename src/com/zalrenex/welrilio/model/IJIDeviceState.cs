/*
 * Holds the firmware and board description of one device and keeps it up to date from three
 * sources: a string dictionary, a wijilib IState and a compact sensor id string of '+'-separated
 * tokens. Every setter and loader increments the _changed counter and raises Changed, and
 * toDictionary caches its result against that counter. getSensorIdString writes the id string from
 * the boards, type and revision, setSensorIdString parses such a string back into state, and
 * testSensorIdString checks a requirement string against the current state. Password and crypto
 * answers come from the BridgeBoxState when the wiji state is one, and from local fields
 * otherwise.
 */
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.objects;
using System;
using System.Collections.Generic;

namespace com.zalrenex.welrilio.model
{
    public class IJIDeviceState : IFirmwareState, ICloneable
    {
        /// <summary>
        /// May be null; DeviceType and SerialNumber then return null.
        /// </summary>
        protected IJIDevice _device;

        protected string _firmwareCardVersion = null;
        protected decimal _firmwareRevisionNumber = 0;
        protected String _firmwareRevisionExtra = null;
        protected DateTime _firmwareRevisionDate = DateTime.MinValue;
        protected int _firmwareSoftwareType = 0;

        protected String _firmwareSpecific;

        protected IState _wijiState = null;

        // une reference aux valeurs venant de la mesure
        protected Dictionary<string, string> _dicValues;
        /// <summary>
        /// The cached dictionary is valid only while _cachedDicValuesVersion still equals _changed;
        /// any later change invalidates it.
        /// </summary>
        protected Dictionary<string, object> _cacheDicValues;
        protected int _cachedDicValuesVersion;

        /// <summary>
        /// Consulted only when the wiji state is not a BridgeBoxState.
        /// </summary>
        private bool _isPasswordProtected = false;

        public event EventHandler<EventArgs> Changed;
        /// <summary>
        /// Revision counter raised by changed() and exposed by getRevision; the dictionary cache is
        /// keyed on it.
        /// </summary>
        protected int _changed = 0;

        public bool IsPasswordProtected
        {
            get { return this.GetPasswordProtectionState(); }
        }

        public bool SupportsCrypto
        {
            get { return this.GetSupportsCrypto(); }
        }

        private DeviceBoards _boards = null;

        public IJIDeviceState(IJIDevice device)
        {
            _device = device;
        }

        protected virtual Type getMappingType()
        {
            return typeof(IJIDeviceState);
        }

        public virtual void fromDictionary(IDictionary<string, string> datas)
        {
            // Fields are filled by reflection-style mapping over getMappingType, so subclasses can
            // widen the set of mapped properties by overriding that method.
            MapUtilities.setValues(datas, getMappingType(), this, null);
            changed();
            // Only the first dictionary received is kept as the raw fallback; later calls update
            // the mapped fields but not _dicValues.
            if (_dicValues == null)
            {
                _dicValues = new Dictionary<string, string>(datas);
            }
            // A round trip through the sensor id string rebuilds the boards, card version and
            // firmware-specific value from the mapped fields. If DeviceType has fewer than 7
            // characters the parse returns null and nothing changes.
            setSensorIdString(getSensorIdString());
        }

        public int getRevision()
        {
            return _changed;
        }

        protected void changed()
        {
            _changed++;
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }

        public virtual IDictionary<string, object> toDictionary()
        {
            // On a hit the same dictionary instance is returned, so callers share it and must not
            // modify it.
            if (_cacheDicValues != null && _cachedDicValuesVersion == _changed)
            {
                return _cacheDicValues;
            }
            Dictionary<string, object> datas = MapUtilities.getValues(getMappingType(), this, null);
            if (_wijiState != null)
            {
                // Values from the wiji state only fill keys this object's own mapping did not
                // produce, so local fields win over the state.
                Dictionary<string, object> wsvalues = MapUtilities.getValues(_wijiState.GetType(), _wijiState, null, true);
                foreach (KeyValuePair<string, object> kvp in wsvalues)
                {
                    if (!datas.ContainsKey(kvp.Key))
                    {
                        datas.Add(kvp.Key, kvp.Value);
                    }
                }
            }
            else
            {
                // Without a wiji state, the raw values from fromDictionary fill the gaps in the
                // same way.
                if (_dicValues != null)
                {
                    foreach (KeyValuePair<string, string> kvp in _dicValues)
                    {
                        if (!datas.ContainsKey(kvp.Key))
                        {
                            datas[kvp.Key] = kvp.Value;
                        }
                    }
                }
            }
            // The result is stamped with the current revision so that the next call can reuse it
            // until changed() runs again.
            this._cacheDicValues = datas;
            this._cachedDicValuesVersion = this._changed;
            return datas;
        }

        public virtual IDictionary<string, string> toStringDictionary()
        {
            // Built fresh on every call, with the same precedence as toDictionary: own fields
            // first, then the wiji state or the raw dictionary.
            Dictionary<string, string> danswer = MapUtilities.getValuesAsString(getMappingType(), this, null);
            if (_wijiState != null)
            {
                Dictionary<string, string> wsvalues = MapUtilities.getValuesAsString(_wijiState.GetType(), _wijiState, null, true, "");
                foreach (KeyValuePair<string, string> kvp in wsvalues)
                {
                    if (!danswer.ContainsKey(kvp.Key))
                    {
                        danswer.Add(kvp.Key, kvp.Value);
                    }
                }
            }
            else
            {
                if (_dicValues != null)
                {
                    foreach (KeyValuePair<string, string> kvp in _dicValues)
                    {
                        if (!danswer.ContainsKey(kvp.Key))
                        {
                            danswer[kvp.Key] = kvp.Value;
                        }
                    }
                }
            }
            return danswer;
        }

        public String getFirmwareCardVersion()
        {
            return _firmwareCardVersion;
        }

        public void setFirmwareCardVersion(String value)
        {
            _firmwareCardVersion = value;
            changed();
        }

        public String FirmwareCardVersion
        {
            get { return _firmwareCardVersion; }
        }

        public int FirmwareCardVersionInt
        {
            get { return com.zalrenex.binary.FirmwareInfo.getFirmwareCardVersionInt(_firmwareCardVersion); }
        }

        public int getFirmwareSoftwareType()
        {
            return _firmwareSoftwareType;
        }

        public void setFirmwareSoftwareType(int value)
        {
            _firmwareSoftwareType = value;
            changed();
        }

        public int FirmwareSoftwareType
        {
            get { return _firmwareSoftwareType; }
        }

        public decimal getFirmwareRevision()
        {
            return _firmwareRevisionNumber;
        }

        public void setFirmwareRevision(decimal value)
        {
            _firmwareRevisionNumber = value;
            changed();
        }

        public decimal FirmwareRevision
        {
            get { return _firmwareRevisionNumber; }
        }

        public void setFirmwareRevisionExtra(string value)
        {
            _firmwareRevisionExtra = value;
            changed();
        }

        public string FirmwareRevisionExtra
        {
            get { return _firmwareRevisionExtra; }
        }

        public DateTime getFirmwareRevisionDate()
        {
            return _firmwareRevisionDate;
        }

        public void setFirmwareRevisionDate(DateTime value)
        {
            _firmwareRevisionDate = value;
            changed();
        }

        public DateTime FirmwareRevisionDate
        {
            get { return _firmwareRevisionDate; }
        }

        public string DeviceType
        {
            get { return _device == null ? null : _device.getDeviceType(); }
        }

        public string SerialNumber
        {
            get { return _device == null ? null : _device.getDeviceId(); }
        }

        public string getFirmwareSpecific()
        {
            return _firmwareSpecific;
        }

        public void setFirmwareSpecific(String value)
        {
            _firmwareSpecific = value;
            changed();
        }

        public string FirmwareSpecific
        {
            get { return _firmwareSpecific; }
        }

        /// <summary>
        /// Getter for freeMemory
        /// </summary>
        /// <returns> the freeMemory </returns>
        public int getFreeTotalMemoryPercent()
        {
            // freeMemory is reset to 100, so any state other than a BridgeBoxState reports 100.
            int freeMemory = -2, totalMemory = -2, fstatus = 100;
            freeMemory = 100;

            if (_wijiState is BridgeBoxState)
            {
                BridgeBoxState bridgebox = (BridgeBoxState)_wijiState;
                DeviceState boxState = bridgebox.getBaseState();
                freeMemory = bridgebox.FreeMemory;
                totalMemory = bridgebox.TotalMemory;
                if (freeMemory >= 0 && totalMemory >= 0)
                {
                    // Example: 300 free out of 1200 total gives 25.
                    freeMemory = (int)(((double)freeMemory / (double)totalMemory) * 100d);
                }
                else
                {
                    // A negative free or total count is treated as 100.
                    freeMemory = 100;
                }
                // messy, most of those are just magic values, but regarding documentation, there's a safe limit of
                // 90k files/directory on FAT32. EffsFS has its own... whatever limit =)
                if (boxState.HasFileSystem && boxState.FileSystemModel != null && boxState.FileSystemModel.StartsWith("EFFS", StringComparison.OrdinalIgnoreCase))
                {
                    int ovr = boxState.getLastFullDir().getFiles().Count;
                    // Example: 256 files in the last full directory give (768 / 1024) * 100 = 75.
                    fstatus = (int)(((1024d - ovr) / 1024d) * 100d);
                }
            }
            // The lower of the two percentages is reported. Example: 25 and 75 give 25.
            return Math.Min(freeMemory, fstatus);
        }

        public DeviceBoards getBoards()
        {
            return this._boards;
        }

        public string getSensorIdString()
        {
            return getSensorIdString(false);
        }

        /// <summary>
        /// Retreive in a string all required sensor informations to update the firmware.
        /// </summary>
        /// <returns>The string representing the informations</returns>
        public string getSensorIdString(bool fullSn)
        {
            // Format: head "+", then "name&mask+" for each board with '/' written as 'X', then
            // "v&type&revision". Example: DeviceType "ABCDEFG", board "A/B" with mask 3, type 2
            // and revision 1.5 give "ABCDEFG+AXB&3+v&2&1.5".
            string res = (fullSn ? this.SerialNumber : this.DeviceType) + "+";
            bool hasBoards = false;
            if (getBoards() != null)
            {
                IBoardInfos[] boards = getBoards().getBoards();
                for (int i = 0; i < boards.Length; i++)
                {
                    if (boards[i] != null)
                    {
                        // The masks array is indexed in parallel with the boards array.
                        res += boards[i].name().Replace('/', 'X') + "&" + getBoards().getMasks()[i] + "+";
                        hasBoards = true;
                    }
                }
            }
            // With no resolved board, the board named by FirmwareCardVersion is written with its
            // default mask instead.
            if (!hasBoards)
            {
                //Fallback = full name with complete peripheral id
                if (!String.IsNullOrEmpty(this.FirmwareCardVersion))
                {
                    IBoardInfos bi = DeviceInformations.getBoardInfosReader().getBoardInfo(this.FirmwareCardVersion);
                    if (bi != null)
                    {
                        res += bi.name().Replace('/', 'X') + "&" + bi.getDefaultMask() + "+";
                    }
                }
            }
            // The invariant culture keeps '.' as the decimal separator, so the string parses the
            // same on any locale.
            res += "v&" + getFirmwareSoftwareType() + "&" + getFirmwareRevision().ToString(System.Globalization.CultureInfo.InvariantCulture);
            return res;
        }

        /// <summary>
        /// Set the Sensor information from the sensorIdString. Performs no checks.
        /// </summary>
        /// <param name="idString">The sensorIdString</param>
        /// <returns>The device type or null if there is an error.</returns>
        public string setSensorIdString(string idString)
        {
            string description = string.Empty;
            if (String.IsNullOrEmpty(idString))
            {
                return null;
            }
            // The first token is the device part; the remaining tokens are '#' descriptions, a "v"
            // version, ignored driver tokens or board entries.
            string[] tokens = idString.Split('+');
            if (tokens.Length < 2)
            {
                return null;
            }
            System.Text.StringBuilder newboardsb = new System.Text.StringBuilder();
            string sensor_name = tokens[0];
            // A device part shorter than 7 characters rejects the whole string before any state
            // changes.
            if (sensor_name.Length < 7)
            {
                return null;
            }
            decimal? new_fwtype = null;
            decimal? new_fwrev = null;
            for (int i = 1; i < tokens.Length; i++)
            {
                if (tokens[i].Length == 0)
                {
                    continue;
                }
                // Description tokens are collected without affecting the parsed state.
                if (tokens[i][0] == '#')
                {
                    description += tokens[i].Substring(1);
                    continue;
                }
                string[] param = tokens[i].Split('&');
                if (param.Length < 1)
                {
                    return null;
                }
                // With "v&type&rev" both values are set. With only "v&x", x becomes the revision
                // and the type is cleared, so the final check fails. Example: "v&5" ends with a
                // null return.
                if (param[0].StartsWith("v"))
                {
                    if (param.Length < 2)
                    {
                        return null;
                    }
                    new_fwtype = StringUtilities.getDecimalValue(param[1]);
                    new_fwrev = new_fwtype;
                    if (param.Length > 2)
                    {
                        new_fwrev = StringUtilities.getDecimalValue(param[2]);
                    }
                    else
                    {
                        new_fwtype = null;
                    }
                }
                else if (param[0].Equals("p") || param[0].Equals("!p") || param[0].Equals("c"))
                {
                    //just ignore. Those are for the driver.
                }
                else
                {
                    // A leading '!' is dropped and 'X' is turned back into '/', undoing the
                    // encoding used by getSensorIdString.
                    if (param[0].Length > 1 && param[0][0] == '!')
                    {
                        param[0] = param[0].Substring(1);
                    }
                    if (newboardsb.Length > 0)
                    {
                        newboardsb.Append(",");
                    }
                    param[0] = param[0].Replace('X', '/');
                    // Boards are collected as "name\tmask" entries separated by ','. Example:
                    // "AXB&3" becomes "A/B\t3". A mask that does not parse as an integer rejects
                    // the whole string.
                    if (param.Length > 1)
                    {
                        int? val = StringUtilities.getIntValue(param[1]);
                        if (val == null)
                        {
                            return null;
                        }
                        newboardsb.Append(param[0]);
                        newboardsb.Append("\t");
                        newboardsb.Append(param[1]);
                    }
                    else
                    {
                        newboardsb.Append(param[0]);
                    }
                }
            }

            // State is applied only when a type, a revision and at least one board were all
            // parsed.
            if (new_fwrev != null && new_fwtype != null && newboardsb.Length > 0)
            {
                // _boards is replaced and changed() is raised before the check below, so a null
                // return from that check leaves the new board list in place.
                setBoardsName(newboardsb.ToString());
                if (_boards.getBoards() == null || _boards.getBoards().Length == 0 || Array.IndexOf(_boards.getBoards(), null) >= 0)
                {
                    return null;
                }
                // The card version is taken from the first board, and the firmware-specific value
                // from the first board that has one.
                _firmwareCardVersion = _boards.getBoards()[0].name();
                _firmwareSoftwareType = (int)new_fwtype;
                _firmwareRevisionNumber = (decimal)new_fwrev;
                foreach (IBoardInfos board in _boards.getBoards())
                {
                    if (board != null && board.getFirmwareSpecific() != null)
                    {
                        _firmwareSpecific = board.getFirmwareSpecific();
                        break;
                    }
                }
                changed();
                return sensor_name;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Test if the little sensor informations string corresponds to the current sensor.
        /// </summary>
        /// <param name="idString">The sensorIdString</param>
        /// <returns>if the string is valid returns the sensor id, null if not.</returns>
        public Doublet<string, string[]> testSensorIdString(string idString)
        {
            // Returns the collected description and the "c" arguments when every requirement token
            // passes, and null at the first one that fails.
            string description = string.Empty;
            if (String.IsNullOrEmpty(idString))
            {
                return null;
            }
            string[] tokens = idString.Split('+');
            if (tokens.Length < 2)
            {
                return null;
            }
            string[] comArgs = null;
            // The first token must be a prefix of this device's serial number. Example: "AB12"
            // matches serial "AB12345".
            if (!this.SerialNumber.StartsWith(tokens[0]))
            {
                return null;
            }
            for (int i = 1; i < tokens.Length; i++)
            {
                if (tokens[i].Length == 0)
                {
                    continue;
                }
                if (tokens[i][0] == '#')
                {
                    description += tokens[i].Substring(1);
                    continue;
                }
                string[] param = tokens[i].Split('&');
                if (param.Length < 1)
                {
                    return null;
                }
                if (param[0].StartsWith("v"))
                {
                    if (param.Length < 2)
                    {
                        return null;
                    }

                    decimal? new_fwtype = StringUtilities.getDecimalValue(param[1]);
                    decimal? new_fwrev = new_fwtype;
                    if (param.Length > 2)
                    {
                        new_fwrev = StringUtilities.getDecimalValue(param[2]);
                    }
                    else
                    {
                        new_fwtype = null;
                    }
                    // When a type is given, it must equal the current firmware software type
                    // exactly.
                    if (new_fwtype != null && new_fwtype != getFirmwareSoftwareType())
                    {
                        return null;
                    }
                    // "v" and "vg" require the current revision to be at least the given one, "ve"
                    // requires equality and "vl" requires it to be lower. Example: a required
                    // revision of 2.0 against a current 1.5 fails "v" but passes "vl". Any other
                    // 'v' prefix checks only the type.
                    if (param[0].Equals("v") || param[0].Equals("vg"))
                    {
                        if (new_fwrev != null && getFirmwareRevision() < new_fwrev)
                        {
                            return null;
                        }
                    }
                    else if (param[0].Equals("ve"))
                    {
                        if (new_fwrev != null && getFirmwareRevision() != new_fwrev)
                        {
                            return null;
                        }
                    }
                    else if (param[0].Equals("vl"))
                    {
                        if (new_fwrev != null && getFirmwareRevision() >= new_fwrev)
                        {
                            return null;
                        }
                    }
                }
                else if (param[0].Equals("p") || param[0].Equals("!p"))
                {
                    // "p" requires the listed peripherals to resolve to at least one id, and "!p"
                    // requires them to resolve to none.
                    bool inverted = param[0].Equals("!p");
                    if (param.Length < 2)
                    {
                        return null;
                    }
                    bool onenum; //ignoring
                    int[] mask = getPeriphIdsFromStringDesc(param, 1, out onenum);
                    if (mask == null || mask.Length == 0)
                    {
                        if (!inverted)
                        {
                            return null;
                        }
                    }
                    if (mask != null && mask.Length != 0 && inverted)
                    {
                        return null;
                    }
                }
                else if (param[0].Equals("c"))
                {
                    if (param.Length < 2)
                    {
                        return null;
                    }
                    // The arguments after "c" are copied as is; if there are several "c" tokens,
                    // the last one wins.
                    comArgs = new string[param.Length - 1];
                    Array.Copy(param, 1, comArgs, 0, comArgs.Length);
                }
                else
                {
                    // Board requirements are checked only when boards are known; otherwise they
                    // are skipped and do not cause a failure.
                    if (getBoards() != null)
                    {
                        bool inv2 = false;
                        if (param[0].Length > 1 && param[0][0] == '!')
                        {
                            param[0] = param[0].Substring(1);
                            inv2 = true;
                        }
                        param[0] = param[0].Replace('X', '/');
                        IBoardInfos[] boards = getBoards().getBoards();
                        bool foundBoard = false;
                        for (int j = 0; j < boards.Length; j++)
                        {
                            if ((boards[j] != null) && boards[j].name().Equals(param[0], StringComparison.OrdinalIgnoreCase))
                            {
                                foundBoard = true;
                                if (param.Length > 1)
                                {
                                    int? mask = StringUtilities.getIntValue(param[1]);
                                    if (mask == null)
                                    {
                                        return null;
                                    }
                                    // The requested mask passes when all of its bits are set in
                                    // the board's mask. Example: board mask 7 and request 5 pass
                                    // (7 & 5 = 5), while a request of 8 fails unless the entry is
                                    // inverted with '!'.
                                    if ((getBoards().getMasks()[j] & mask) == mask)
                                    {
                                        if (inv2)
                                        {
                                            return null;
                                        }
                                    }
                                    else if (!inv2)
                                    {
                                        return null;
                                    }
                                    //masks request
                                }
                            }
                        }
                        // A plain board entry fails when the board is absent. "!name" with no mask
                        // fails when the board is present, and "!name&mask" fails only when the
                        // mask bits are all set.
                        if (!foundBoard && !inv2)
                        {
                            return null;
                        }
                        if (foundBoard && inv2 && param.Length < 2)
                        {
                            return null;
                        }
                    }
                }
            }
            return new Doublet<string, string[]>(description, comArgs);
        }

        /// <summary>
        /// Uses the board infos of the current device state to determine the ids of given peripherals.
        /// </summary>
        /// <param name="periphDesc">An array of peripheral descriptions. Each string can have the pattern device/channel* followed by a , or a - and another pattern as the first. The comma indicated several objects (and a multiple choice). The dash indicates several separate objects.</param>
        /// <returns>An array indicating the id at position i for each string.</returns>
        public int[] getPeriphIdsFromStringDesc(string[] periphDesc, int begin, out bool onenum)
        {
            // Without boards, no peripheral can be resolved, so an empty array comes back and
            // onenum is false.
            if (_boards == null)
            {
                onenum = false;
                return new int[0];
            }
            return _boards.getPeriphIdsFromStringDesc(periphDesc, begin, out onenum);
        }

        /// <summary>
        /// Getter of boards name
        /// </summary>
        /// <returns> the boards name as String </returns>
        public string getBoardsName()
        {
            if (_boards == null)
            {
                return String.Empty;
            }
            return _boards.getBoardsName();
        }

        /// <summary>
        /// Setter of listName
        /// </summary>
        /// <param name="boardNames"> the listName to set </param>
        public void setBoardsName(string boardNames)
        {
            // With no boards yet and an empty name list, no DeviceBoards is created and no change
            // is raised.
            if (_boards == null)
            {
                if (String.IsNullOrEmpty(boardNames))
                {
                    return;
                }
                _boards = new DeviceBoards();
            }
            _boards.setBoardsName(boardNames);
            changed();
        }

        private Dictionary<string, int> _inputTypes = new Dictionary<string, int>();

        public Dictionary<string, int> InputTypes
        {
            get { return _inputTypes; }
        }

        /// <summary>
        /// Geter of input type
        /// </summary>
        /// <returns>a string of all input types</returns>
        public string getInputTypesString()
        {
            // Entries are written as "name:count" separated by ',', in the dictionary's
            // enumeration order.
            string str = "";
            bool first = true;
            foreach (KeyValuePair<string, int> kvp in _inputTypes)
            {
                if (!first)
                {
                    str += ",";
                }
                str += kvp.Key + ":" + kvp.Value;
                first = false;
            }
            return str;
        }

        /// <summary>
        /// Setter of input type
        /// </summary>
        /// <param name="inputTypes"> the input type to set</param>
        public void setInputTypesString(string inputTypes)
        {
            // The map is cleared even for empty input, but changed() is raised only after a
            // non-empty string is parsed. Malformed entries are skipped. Example: "ain:4,x,din:2"
            // gives ain=4 and din=2.
            _inputTypes.Clear();
            if (String.IsNullOrEmpty(inputTypes))
            {
                return;
            }
            string[] tks = inputTypes.Split(',');
            foreach (string tk in tks)
            {
                string[] stks = tk.Split(':');
                if (stks.Length == 2)
                {
                    int? chans = StringUtilities.getIntValue(stks[1]);
                    if (chans != null)
                    {
                        _inputTypes[stks[0]] = (int)chans;
                    }
                }
            }
            changed();
        }

        public IState getWijiState()
        {
            return _wijiState;
        }

        public virtual void fromWijilibState(IState wistate)
        {
            // Fields are written directly rather than through the setters, so a single changed()
            // at the end covers the whole update.
            _firmwareCardVersion = wistate.FirmwareCardVersion;
            _firmwareRevisionDate = wistate.FirmwareRevisionDate;
            _firmwareRevisionNumber = wistate.FirmwareRevision;
            _firmwareSoftwareType = wistate.FirmwareSoftwareType;
            _wijiState = wistate;

            this.SyncPasswordProtectedFromManager();
            _inputTypes.Clear();
            DeviceBoards db = wistate.getBoardInfos();
            // Boards are taken from the state only when at least one of them is resolved;
            // otherwise the previous boards are kept.
            if (HasResolvedBoards(db))
            {
                _boards = db;
            }
            foreach (String type in wistate.getInputTypes())
            {
                // If an input type is repeated, its first channel count is kept.
                if (!_inputTypes.ContainsKey(type))
                {
                    _inputTypes.Add(type, wistate.getInputTypeChannels(type));
                }
            }
            if (_boards != null)
            {
                foreach (IBoardInfos board in _boards.getBoards())
                {
                    if (board != null && board.getFirmwareSpecific() != null)
                    {
                        _firmwareSpecific = board.getFirmwareSpecific();
                        break;
                    }
                }
            }
            this.changed();
        }

        /// <summary>
        /// True when the array holds at least one non-null board.
        /// </summary>
        private static bool HasResolvedBoards(DeviceBoards boards)
        {
            if (boards == null)
            {
                return false;
            }

            IBoardInfos[] resolvedBoards = boards.getBoards();
            if (resolvedBoards == null)
            {
                return false;
            }

            for (int i = 0; i < resolvedBoards.Length; i++)
            {
                if (resolvedBoards[i] != null)
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasModem()
        {
            if (this.getBoards() != null)
            {
                // Known boards decide through a "modem" peripheral lookup, a bridge-box state
                // decides through its own flag, and any other case answers true.
                int[] msPeriphIds = this.getBoards().getPeriphIds("modem", null, null);
                return (msPeriphIds != null && msPeriphIds.Length > 0);
            }
            else if (this.getWijiState() is IBridgeBoxState)
            {
                return ((IBridgeBoxState)this.getWijiState()).HasModem;
            }
            else
            {
                return true;
            }
        }

        public bool GetSupportsCrypto()
        {
            BridgeBoxState bridgeBoxState = _wijiState as BridgeBoxState;
            if (bridgeBoxState != null)
            {
                return bridgeBoxState.SupportsCrypto;
            }

            // Without a bridge-box state, support is decided from the firmware revision number
            // alone.
            return com.zalrenex.Encryption.Crypto.IsSupportedFirmware(_firmwareRevisionNumber);
        }

        private bool GetPasswordProtectionState()
        {
            BridgeBoxState wijiBbState = _wijiState as BridgeBoxState;
            if (wijiBbState == null)
            {
                return _isPasswordProtected;
            }
            // Catch cases where wiji state could not be updated after the device was opened.
            if (!wijiBbState.IsPasswordProtected)
            {
                this.SyncPasswordProtectedFromManager();
            }
            
            return wijiBbState.IsPasswordProtected;
        }

        public void SyncPasswordProtectedFromManager()
        {
            BridgeBoxState wijiBbState = _wijiState as BridgeBoxState;
            // Catch cases where wiji state could not be updated after the device was opened.
            if (wijiBbState == null || wijiBbState.IsPasswordProtected)
            {
                return;
            }
            // The device id comes from the device when one is attached, and from the state's
            // serial number otherwise.
            string deviceID = _device != null ? _device.getDeviceId() : wijiBbState.SerialNumber;
            if (String.IsNullOrEmpty(deviceID))
            {
                return;
            }
            bool pwdIsSet = DevicePasswordManager.IsPasswordSet(deviceID);
            if (pwdIsSet)
            {
                wijiBbState.IsPasswordProtected = true;
            }
        }

        public void SetPasswordProtectionState(bool value)
        {
            // Affects only the answer given when the wiji state is not a BridgeBoxState.
            _isPasswordProtected = value;
        }

        public bool getIsLoadedDevice()
        {
            return _device.isLoadedDevice();
        }
        
        public object Clone()
        {
            // The wiji state and boards are shared with the copy by reference, while the input
            // types get a new dictionary. The raw values, the cache, the password flag, the
            // revision counter and the Changed subscribers are not copied.
            return new IJIDeviceState(this._device)
            {
                _firmwareCardVersion = FirmwareCardVersion,
                _firmwareRevisionDate = FirmwareRevisionDate,
                _firmwareRevisionNumber = FirmwareRevision,
                _firmwareSoftwareType = FirmwareSoftwareType,
                _firmwareSpecific = FirmwareSpecific,
                _wijiState = this._wijiState,
                _inputTypes = new Dictionary<string, int>(this._inputTypes),
                _boards = this._boards,
            };
        }
    }
}

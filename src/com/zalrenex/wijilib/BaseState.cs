/*
 * Keeps the per-state data parsed from device replies: a sensor date, a read-only flag, the board
 * list and a sorted map of input features to channel counts. Identity, directory and firmware
 * properties are read straight through from the shared DeviceState given to the constructor.
 * interpretCommandLine routes each reply line by command name: conf lines go to
 * interpretConfigLine, which subclasses such as BaseRFState override; fixtures lines go to feature
 * parsing; date lines go to interpretDateLine. interpretDbVersion rebuilds the board list from a
 * comma-separated table and replaces the feature map with the inputs those boards report.
 * getInputTypes and getInputTypeChannels then answer from that map, or from the language when the
 * map is null.
 */
#define USETYPEDREADJSONMETHODS

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;   // for Marshall
using System.Text;          // for encodings
using System.Diagnostics;   // for Debug

using com.zalrenex.wijilib.objects;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.binary;
using System.Linq;
using System.IO.Compression;

namespace com.zalrenex.wijilib
{
    public class BaseState : IState, IFirmwareState
    {

        /// <summary>
        /// Filled by interpretDateLine: _sensorDate and _dateUtc by the numeric parse,
        /// _sensorTextDate only when the value has a T at index 10, and _computerDate with the
        /// local clock on each numeric parse attempt.
        /// </summary>
        internal DateTime _sensorDate;
        internal string _sensorTextDate;
        internal DateTime _computerDate;
        internal bool _dateUtc;

        protected bool _isReadOnly;
        internal DeviceBoards _boards;

        /// <summary>
        /// Shared parent; the directory, language, serial and firmware members below delegate to
        /// it, and getBaseState exposes it.
        /// </summary>
        protected DeviceState _deviceState;

        public virtual BaseState getNew(DeviceState parent)
        {
            // The new state gets the same DeviceBoards reference and starts with an empty feature
            // map.
            return new BaseState(parent) { _boards = _boards};
        }

        /// <summary>
        /// Lowercase feature name to channel count, filled by fixtures lines or by
        /// interpretDbVersion; _inputTypes caches its keys.
        /// </summary>
        protected SortedDictionary<string, int> _featuresInput = new SortedDictionary<string, int>();
        protected string[] _inputTypes;

        /**
         * Class constructor
         * @param base device state
         */
        public BaseState(DeviceState deviceState)
        {
            _deviceState = deviceState;
        }

        /**
         * <summary>
         * Get the board infos related to the state,
         * if the board is part of a main PCB,
         * the main board will be appended at of the requested infos.
         * <br/>ex:
         * <br/> - all sensors alone: G/T20C
         * <br/> - all sensors and expansion alone: G/CPLXX
         * <br/> - all sensors and expansion on BMM: G/CPLXX/BMM
         * <br/> - IMU sensor alone: IMU
         * <br/> - IMU sensor + expansion: IMU/CPLXX
         * <br/> - IMU sensor + expansion + BMM: IMU/CPLXX/BMM
         * </summary>
         * @returns the board infos or null if none available.
         */
        public DeviceBoards getBoardInfos()
        {
            return _boards;
        }

        /**
         * readonly state
         */
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            internal set { _isReadOnly = value; }
        }

        public virtual string[] getInputTypes()
        {
            // Without a language the cached array is returned as is, which is null until a call
            // made with a language has built it.
            if (Language == null)
                return _inputTypes;
            if (_featuresInput == null)
                return Language.getAvailableInputTypes();
            // The cache is rebuilt when its length no longer matches the map, with keys in the
            // map's sorted order; a change that keeps the count the same is only seen after
            // interpretDbVersion or a first fixtures line has reset _inputTypes to null.
            if (_inputTypes == null || _inputTypes.Length != _featuresInput.Count)
            {
                _inputTypes = new string[_featuresInput.Count];
                if (_featuresInput.Count > 0)
                    _featuresInput.Keys.CopyTo(_inputTypes, 0);
            }
            return _inputTypes;
        }

        public int getInputTypeChannels(string inputType)
        {
            if (Language == null)
                return 0;

            if (_featuresInput == null)
            {
                // Language fallback: a listed type has one channel, except NanoT2 on a MicroMag
                // device type, which has two.
                if (Array.IndexOf(getInputTypes(), inputType) >= 0)
                {
                    if (DeviceType.StartsWith("MicroMag") && inputType == "NanoT2")
                        return 2;
                    return 1;
                }
                return 0;
            }

            int n;
            // An input type missing from the map has zero channels.
            if (_featuresInput.TryGetValue(inputType, out n))
                return n;
            return 0;

        }

        public virtual void treatValues(List<KeyValuePair<string, object>> values)
        {
            foreach (var param in values)
            {
                // Entries with a null value are skipped, so treatValue overrides never receive a
                // null value.
                if (param.Value != null)
                    treatValue(param);
            }
        }

        private int interpretFeatureLine(KeyValuePair<string, string> val, bool? input)
        {
            // Returns 1 when a feature was stored, 0 otherwise; I2C master entries and lines not
            // flagged as input are ignored.
            if (string.IsNullOrEmpty(val.Value))
                return 0;
            if (val.Value.StartsWith("I2C,Master,MSSP"))
                return 0;
            if (input == null || input.Value == false)
                return 0;

            string feature = val.Value;
            int? channels = null;

            // A bracket gives the channel count: for Probe[3] the number after [ is read as 3 and
            // the name becomes probe.
            int cp = val.Value.IndexOf('[');
            if (cp >= 0)
            {
                channels = StringUtilities.getIntValue(val.Value, cp + 1, 10);
                feature = feature.Substring(0, cp);
            }
            feature = feature.Trim().ToLower();
            // Names shorter than two characters or not starting with a letter are dropped.
            if (feature.Length < 2 || !char.IsLetter(feature[0]))
                return 0;

            if (channels == null)
                channels = 1;

            // A repeated feature overwrites the earlier count rather than adding to it.
            _featuresInput[feature] = channels.Value;
            // note:
            // we cannot trim the unvailable features via the ones from the device
            // since it is the device that is saying it is available, without any 
            // knowledge of firmware / calibration progress. This must rely on the
            // implemenation of the library, and not based onthe information sent.
            return 1;
        }



        public DirStruct getDir()
        {
            return _deviceState.getDir();
        }

        public DirStruct getLastFullDir()
        {
            return _deviceState.getLastFullDir();
        }

        public DirStruct getLogDir()
        {
            return _deviceState.getLogDir();
        }

        public ILanguage Language
        {
            get { return _deviceState.Language; }
        }

        public string SerialNumber
        {
            get { return _deviceState.SerialNumber; }
        }

        public DateTime getCommandLastTime(string command)
        {
            return _deviceState.getCommandLastTime(command);
        }

        public string DeviceType
        {
            get { return _deviceState.DeviceType; }
        }

        public int DeviceIndice
        {
            get { return _deviceState.DeviceIndice; }
        }

        public string FirmwareCardVersion
        {
            get { return _deviceState.FirmwareCardVersion; }
        }

        public string FirmwareSpecific
        {
            get { return _deviceState.FirmwareSpecific; }
        }

        public int FirmwareCardVersionInt
        {
            get { return _deviceState.FirmwareCardVersionInt; }
        }

        public int FirmwareTypePCBNum
        {
            get { return _deviceState.FirmwareTypePCBNum; }
        }

        public char FirmwareTypePCBMajorIndice
        {
            get { return _deviceState.FirmwareTypePCBMajorIndice; }
        }

        public int FirmwareTypePCBMinorIndice
        {
            get { return _deviceState.FirmwareTypePCBMinorIndice; }
        }

        public int FirmwareSoftwareType
        {
            get { return _deviceState.FirmwareSoftwareType; }
        }

        public decimal FirmwareRevision
        {
            get { return _deviceState.FirmwareRevision; }
        }

        public string FirmwareRevisionExtra
        {
            get { return _deviceState.FirmwareRevisionExtra; }
        }

        public DateTime FirmwareRevisionDate
        {
            get { return _deviceState.FirmwareRevisionDate; }
        }

        public int DataFilesNumber
        {
            get { return _deviceState.DataFilesNumber; }
        }

        public bool HasInfoFile
        {
            get { return _deviceState.HasInfoFile; }
        }

        public bool HasFileSystem
        {
            get { return _deviceState.HasFileSystem; }
        }

        public virtual int interpretDateLine(KeyValuePair<string, string> val, bool utc)
        {
            int t;
            // A value with T at index 10 (YYYY-MM-DDThh:mm:ss...) is kept only as text and returns
            // 1 without setting _sensorDate. T becomes a space, and anything past 19 characters is
            // appended after a dot with GMT. When digits sit at 20 to 23, the tail is written as
            // characters 19 to 21, a comma, then the rest from 22.
            t = val.Value.IndexOf('T');
            if (t == 10)
            {
                _sensorTextDate = val.Value.Replace('T', ' ');
                if (val.Value.Length > 19)
                {
                    if (val.Value.Length > 24 && Char.IsDigit(val.Value[20]) && Char.IsDigit(val.Value[21]) && Char.IsDigit(val.Value[22]) && Char.IsDigit(val.Value[23]))
                    {
                        _sensorTextDate = _sensorTextDate.Substring(0, 19) + "." + val.Value.Substring(19, 3) + "," + val.Value.Substring(22) + " GMT";
                    }
                    else
                    {
                        _sensorTextDate = _sensorTextDate.Substring(0, 19) + "." + val.Value.Substring(19) + " GMT";
                    }
                }
                return 1;
            }

            _computerDate = DateTime.Now;

            if (String.IsNullOrEmpty(val.Value))
                return 0;
            String value = val.Value;

            // Fixed positions: year at 0 to 3, month 5 to 6, day 8 to 9, hour 11 to 12, minute 14
            // to 15, second 17 to 18; the separators are not checked.
            if (value.Length >= 19)
            {

            int? year = Utilities.getIntValue(value, 0, 4);
            int? month = Utilities.getIntValue(value, 5, 2);
            int? day = Utilities.getIntValue(value, 8, 2);
            int? hour = Utilities.getIntValue(value, 11, 2);
            int? min = Utilities.getIntValue(value, 14, 2);
            int? sec = Utilities.getIntValue(value, 17, 2);

            if(year != null && month != null && day != null && hour != null && min != null && sec != null)
            try
            {

                // A month above 12 is folded into the next year with the day lowered by one, e.g.
                // month 13 day 5 becomes month 1 day 4 of the following year.
                if (month > 12)
                {
                    month -= 12;
                    year = year + 1;
                    day = day - 1;
                }
                // An invalid date makes the constructor throw; the catch turns that into 0 and
                // leaves _sensorDate and _dateUtc unchanged.
                _sensorDate = new DateTime(year.Value, month.Value, day.Value, hour.Value, min.Value, sec.Value, utc ? DateTimeKind.Utc : DateTimeKind.Local);
                _dateUtc = utc;
                return 1;
            }
            catch { return 0; }
            }

            return 0;
        }




        public virtual void treatValue(KeyValuePair<string, object> kvp)
        {
            // Only ReadOnly is handled here; subclasses handle their own keys and call down for
            // the rest.
            if (kvp.Key == "ReadOnly")
                _isReadOnly =Convert.ToBoolean(kvp.Value);
        }

        public virtual int interpretConfigLine(KeyValuePair<string, string> val)
        {
            // The base config handler consumes nothing and returns 0 for every line.
            return 0;
        }



        #region IState Membres

        public virtual int interpretCommandLine(string command, KeyValuePair<string, string> val, int n)
        {
            // A null command is treated as a config line; externalfeature does not start with
            // feature, so it still reaches its own branch.
            if (command == null || command.StartsWith("conf", StringComparison.OrdinalIgnoreCase))
                return interpretConfigLine(val);
            else if (command.StartsWith("fixtures", StringComparison.OrdinalIgnoreCase))
            {
                // The first fixtures line (n == 0) clears the map and cache, so the reply replaces
                // earlier features instead of adding to them.
                if (n == 0)
                {
                    _featuresInput.Clear();
                    _inputTypes = null;
                }
                return interpretFeatureLine(val, true);
            }
            else if (command.StartsWith("feature", StringComparison.OrdinalIgnoreCase))
            {
                 // feature and externalfeature lines pass false or null, so interpretFeatureLine
                 // returns 0 for them without storing anything.
                 return interpretFeatureLine(val, false);
            }
            else if(command.StartsWith("externalfeature", StringComparison.OrdinalIgnoreCase))
            {
                return interpretFeatureLine(val, null);
            }
            else if( command.StartsWith("date", StringComparison.OrdinalIgnoreCase))
                return interpretDateLine(val, command.IndexOf("utc", StringComparison.OrdinalIgnoreCase) > 0);

            return 0;

        }

        /**
         * get the base state of another state
         * used for sharing same info object
         */
        public DeviceState getBaseState()
        {
            return _deviceState;
        }
        #endregion

        public bool interpretDbVersion(string value)
        {

            List<IBoardInfos> boardInfos = new List<IBoardInfos>();
            List<int> boardMask = new List<int>();
            List<string> boardExtra = new List<string>();            
            // Parsed into rows of fields split on commas; row 0 is the header naming the columns,
            // and each later row describes one board.
            List<List<string>> dbmTotal= StringUtilities.interpretList(value, 4, ",", true );
            int removeFrom = -1;
            // The map is cleared up front, so features read from fixtures lines are dropped even
            // when no board row follows.
            _featuresInput.Clear(); // remove all local ones
            _inputTypes = null;
            if (dbmTotal.Count > 0)
            {
                int iExtraMask = removeFrom;
                int iComm = -1;
                // The mask column is used only when the header has at least four fields and the
                // third is Mask; the comment column is the last header field when that field reads
                // Comment.
                if (dbmTotal[0].Count >= 4 && string.Equals(dbmTotal[0][2], "Mask", StringComparison.InvariantCultureIgnoreCase))
                    iExtraMask = 2;
                if (dbmTotal[0].Count > 0 && dbmTotal[0].Count >= 3 && string.Equals(dbmTotal[0][dbmTotal[0].Count-1], "Comment", StringComparison.InvariantCultureIgnoreCase))
                    iComm= dbmTotal[0].Count-1;
                for (int i = 1; i < dbmTotal.Count; i++)
                {
                    // A row without the mask column (a version line holding a comma) is no board.
                    if (dbmTotal[i].Count >= 2 && dbmTotal[i].Count > iExtraMask)
                    {
                        // Rows whose first field is not an integer are skipped.
                        int? num = StringUtilities.getIntValue(dbmTotal[i][0]);
                        if (!num.HasValue)
                            continue;
                        // try to fix the so called 0 based flags to 1 based ones.
                        if (dbmTotal[i][0].StartsWith("0"))
                            num = num + 1;
                        // The board number sets the index: the lists are padded with empty slots
                        // until their length equals the number, then the board is appended, so
                        // number 2 lands at index 2 and 0, shifted to 1, lands at index 1. A
                        // number not above the current count is simply appended at the end.
                        while (boardInfos.Count < num.Value)
                        {
                            boardInfos.Add(null);
                            boardMask.Add(0);
                            boardExtra.Add(string.Empty);

                        }

                        // The mask comes from a 0x value in the mask column (0xFFFF if it does not
                        // parse), else the board definition's default, else 0xFFFF.
                        int mask = 0xFFFF;


                        // The second field names the board; an unknown name gives null but the row
                        // is still kept.
                        IBoardInfos cInfo = JsonConfigReader.Instance.getBoardInfo(dbmTotal[i][1]);
                        if (iExtraMask >= 0 && dbmTotal[i][iExtraMask].StartsWith("0x"))
                        {
                            long? val = StringUtilities.parseHexValue(dbmTotal[i][iExtraMask], 2, 8);
                            mask = (int)(val != null ? val.Value : 0xFFFF);
                        }
                        else if (cInfo != null)
                            mask = cInfo.getDefaultMask();

                        boardMask.Add(mask);
                        string comm = string.Empty;
                        // Rows shorter than the comment column get an empty comment.
                        if (iComm >= 0 && dbmTotal[i].Count > iComm)
                            comm = dbmTotal[i][iComm];
                        boardExtra.Add(comm);
                        boardInfos.Add(cInfo);
                    }

                }
            }
            // Index 0 is empty whenever the numbering started at 1 or higher; it is filled from
            // the firmware card version.
            if (boardInfos.Count > 0 && boardInfos[0] == null)
            {
                // should be there always, but just in case, if not
                // just use the actual one as the definition
                boardInfos[0] = JsonConfigReader.Instance.getBoardInfo(_deviceState.FirmwareCardVersion);
                if (boardInfos[0] != null)
                    boardMask[0] = boardInfos[0].getDefaultMask();
                else
                    boardMask[0] = 0xFFFF;
                boardExtra[0] = string.Empty;
            }
            // The three lists grow together, so the arrays passed to DeviceBoards line up index by
            // index.
            if (boardInfos.Count > 0)
            {
                _boards = new DeviceBoards(boardInfos.ToArray(), boardMask.ToArray(), boardExtra.ToArray());
                // Each input listed by the boards adds one to its count, so an input present on
                // two boards gets 2 channels.
                foreach (string aFeat in new List<string>(_boards.getInputs(null)))
                {
                    if (_featuresInput.ContainsKey(aFeat))
                        _featuresInput[aFeat] += 1;
                    else
                        _featuresInput[aFeat] = 1;
                }
                return true;
            }
            // With no board rows the board list is cleared and the feature map stays empty.
            _boards = null;

            return false;
        }

    }
}

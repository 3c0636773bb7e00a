/*
 * Keeps a list of firmware files found in one or more directories and answers which firmware suits
 * a device's current state. Setting the directory paths rescans every directory, turns each
 * parsable file name into a FirmwareInfo and drops duplicates. A directory that holds
 * overrides.ini also feeds upgrade meta information into shared dictionaries: families matched by
 * name prefix, plus per-revision texts, commands, auto-update bounds and reset and format times.
 * These dictionaries are kept across rescans. Lookups hold _lockFirmware while walking the list,
 * and the nested FirmwareMetaInfo merges the entries between two revisions into one upgrade
 * description.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using com.zalrenex.wijilib;
using com.zalrenex.resource;
using com.zalrenex.parser;

namespace com.zalrenex.binary
{
	/// <summary>
	/// Firmware lookups match on the sensor through FirmwareInfo.isForSameSensor and rank
	/// candidates with isNewerFirmware.
	/// </summary>
	public class FirmwareList
	{
        /// <summary>
        /// Replaced as a whole by updateFirmwareList and appended to in place by AddFirmwarePath,
        /// both under _lockFirmware.
        /// </summary>
        private List<FirmwareInfo> _firmwareList;
        /// <summary>
        /// Scan order matters: when two directories hold the same firmware, the file from the
        /// earlier directory is kept.
        /// </summary>
        private List<string> _firmwareDirPath;

        /// <summary>
        /// Held while lookups walk _firmwareList and while it is swapped or extended, so a lookup
        /// never sees a half-built list.
        /// </summary>
        private object _lockFirmware = new object();

        /**
     * Meta-Informations
     **/
        private Dictionary<string, List<string>> _metaFamilies;
        /// <summary>
        /// Family name to its revision entries, keyed by FirmwareMetaInfo.getName (for example
        /// "2_3.05"). It stays null until a directory with overrides.ini is scanned, and
        /// getMetaInfoForUpgrade returns null until then.
        /// </summary>
        private Dictionary<string, SortedDictionary<string, FirmwareMetaInfo>> _metaInformations;

        /// <summary>
        /// Created together with _metaFamilies and _metaInformations; while it is null, none of the
        /// three exist yet.
        /// </summary>
        private TranslationManager _metaTranslations;

        /// <summary>
        /// Setting the property scans at once, so the list exists, possibly empty, when
        /// construction returns.
        /// </summary>
        public FirmwareList(params string[] paths)
        {
            _firmwareDirPath = new List<string>();
            FirmwareDirectoryPath = paths;
        }

        /// <summary>
        /// Finds the family from the upgrade file's name and lets createForUpgrade merge every
        /// entry from the current type and revision up to the upgrade's. Returns null when no meta
        /// information is loaded or no family prefix matches.
        /// </summary>
        public FirmwareMetaInfo getMetaInfoForUpgrade(IFirmwareState actual, FirmwareInfo upgrade)
        {
            if (_metaInformations == null)
                return null;
            // The name without extension is what is prefix-matched, e.g. "AB12.hex" gives "AB12",
            // which a family prefix "AB1" matches.
            var minfo = findMetaInfos(Path.GetFileNameWithoutExtension(upgrade.GetFilePath()));
            return FirmwareMetaInfo.createForUpgrade(actual.FirmwareSoftwareType, actual.FirmwareRevision, upgrade.FirmwareSoftwareType, upgrade.FirmwareRevision, minfo, _metaTranslations);
        }

        /// <summary>
        /// The getter hands out a copy, so editing the returned array changes nothing here.
        /// </summary>
        public string[] FirmwareDirectoryPath
        {
            get
            {
                return _firmwareDirPath.ToArray();
            }
            set
            {
                // A null or empty value leaves no paths, and the rescan then produces an empty
                // list.
                _firmwareDirPath.Clear();
                if (value != null && value.Length > 0)
                    _firmwareDirPath.AddRange(value);
                updateFirmwareList();
            }
        }

        /// <summary>
        /// Builds a fresh list outside the lock, so lookups keep using the old list until the
        /// single swap below. Returns the number of firmware entries after the scan.
        /// </summary>
        public int updateFirmwareList()
        {
            List<FirmwareInfo> list = new List<FirmwareInfo>();
            if (_firmwareDirPath != null)
            {
                int size = _firmwareDirPath.Count;
                for (int i = 0; i < _firmwareDirPath.Count; i++)
                {
                    // The result is not used; a missing directory just returns -1 and is skipped.
                    int r = AddToFirmwareList(_firmwareDirPath[i], list);
                }
            }
            lock (_lockFirmware)
            {
                _firmwareList = list;
            }
            return _firmwareList.Count;
        }

        /// <summary>
        /// Returns 0 for a null or missing directory, otherwise the number of new firmware files.
        /// Unlike updateFirmwareList it extends the live list, so the directory scan and the
        /// overrides parsing run while the lock is held.
        /// </summary>
        public int AddFirmwarePath(string path)
        {
            if (path == null)
                return 0;
            if (!Directory.Exists(path))
                return 0;
            _firmwareDirPath.Add(path);
            lock (_lockFirmware)
            {
                return AddToFirmwareList(path, _firmwareList);
            }
        }

        /// <summary>
        /// Reports 0 when there is no path list or firmware list, and also when reading the count
        /// throws.
        /// </summary>
        public int FirmwareCount
        {
            get
            {
                try
                {
                    if (_firmwareDirPath == null)
                        return 0;
                    else if (_firmwareList == null)
                        return 0;
                    else
                        return _firmwareList.Count;
                }
                catch (Exception e)
                {
                }
                return 0;
            }
        }

        /// <summary>
        /// Returns null when there is no list or the state lacks a card version or has a negative
        /// revision. Otherwise it lists the software type of each matching file, so a type repeats
        /// once per available revision.
        /// </summary>
        public List<int> getFirmwareSoftwares(IFirmwareState state)
        {
            if (_firmwareList == null)
                return null;
            if (state == null || state.FirmwareCardVersion == null || state.FirmwareRevision < 0)
                return null;
            lock (_lockFirmware)
            {
                List<int> all = new List<int>();
                for (int i = 0; i < _firmwareList.Count; i++)
                {
                    var firmware = _firmwareList[i];
                    if (firmware.isForSameSensor(state))
                    {
                        all.Add(firmware.FirmwareSoftwareType);
                    }
                }
                return all;
            }
        }

        /// <summary>
        /// Same guards as getFirmwareSoftwares, and it stops at the first file for the same sensor
        /// with the requested software type.
        /// </summary>
        public bool hasFirmwareSoftware(IFirmwareState state, int firmwareSoftware)
        {
            if (_firmwareList == null)
                return false;
            if (state == null || state.FirmwareCardVersion == null || state.FirmwareRevision < 0)
                return false;
            lock (_lockFirmware)
            {
                for (int i = 0; i<_firmwareList.Count; i++)
                {
                    var firmware = _firmwareList[i];
                    if (firmware.isForSameSensor(state) && firmware.FirmwareSoftwareType == firmwareSoftware)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Keeps the state's own software type, sets no revision cap, and returns the best match
        /// only if it is newer than the installed one; an equal revision yields null.
        /// </summary>
        public FirmwareInfo getFirmware(IFirmwareState state, bool testAutoUpdateMinMax)
        {
            if (state == null)
                return null;
            // -1 disables the revision cap in the overload below.
            var v = getFirmware(state, state.FirmwareSoftwareType, -1, testAutoUpdateMinMax);
            if (v == null || !v.isNewerFirmware(state))
                return null;
            return v;
        }

        /// <summary>
        /// Picks, among files for the same sensor and software type, the one isNewerFirmware ranks
        /// highest. A maxRevision of 0 or less means no cap; otherwise the cap is inclusive. For
        /// example, with 1.00, 2.00 and 2.10 available and maxRevision 2, revision 2.10 is never a
        /// candidate.
        /// </summary>
        public FirmwareInfo getFirmware(IFirmwareState state, int software, int maxRevision, bool testAutoUpdateMinMax)
        {
            if (_firmwareList == null)
                return null;
            if (state == null || state.FirmwareCardVersion == null || state.FirmwareRevision < 0)
                return null;

            FirmwareInfo best = null;
            lock (_lockFirmware)
            {
                for (int i = 0; i < _firmwareList.Count; i++)
                {
                    FirmwareInfo firmware = _firmwareList[i];
                    if (firmware.isForSameSensor(state) && software == firmware.FirmwareSoftwareType)
                    {
                        if (maxRevision <= 0 || firmware.FirmwareRevision <= maxRevision)
                        {
                            if (best == null || firmware.isNewerFirmware(best))
                            {
                                // Meta information already on the file wins; upgrade meta is only
                                // built when the auto-update window has to be checked.
                                FirmwareMetaInfo metaInfos = firmware.MetaInfos;
                                if (metaInfos == null && testAutoUpdateMinMax)
                                    metaInfos = getMetaInfoForUpgrade(state, firmware);
                                // && binds tighter than ||, so the two bounds form one test. The
                                // installed revision must lie inclusively within
                                // Auto_Min..Auto_Max. A newer candidate that fails leaves best
                                // unchanged, so an older revision whose window fits can still be
                                // returned.
                                if (!testAutoUpdateMinMax || metaInfos == null || state.FirmwareRevision >= metaInfos.Auto_Min && state.FirmwareRevision <= metaInfos.Auto_Max)
                                best = firmware;
                            }
                        }
                    }
                }
                return best;
            }
        }

        /// <summary>
        /// Only a move to version 1 from a higher version needs a format: old 2, new 1 gives true;
        /// old 1, new 1 or any other new version gives false.
        /// </summary>
        public bool needFormat(int oldVersion, int newVersion)
        {
            switch (newVersion)
            {
                case 1:
                    if (oldVersion > 1)
                        return true;
                    break;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Returns -1 for a null path, a null list or a missing directory, otherwise the number of
        /// files added. Files the parser rejects or whose FirmwareInfo has no file path are
        /// ignored.
        /// </summary>
        private int AddToFirmwareList(string path, List<FirmwareInfo> l)
        {
            if (path == null)
                return -1;
            if (l == null)
                return -1;
            if (!Directory.Exists(path))
                return -1;
            int added = 0;
            string[] filez = Directory.GetFiles(path); // the parser keeps .hex, .wbxenc and .ifl
            for (var i = 0; i < filez.Length; i++)
            {
                var filePath = filez[i];
                var p = FirmwareInfo.FirmwarePathParser.parseFirmwarePath(filePath);
                if (p != null)
                {
                    bool alreadyExists = false;
                    FirmwareInfo f = new FirmwareInfo(p);
                    if (f.GetFilePath() != null)
                    {
                        for (int j = 0; j < l.Count; j++)
                        {
                            // A file counts as a duplicate when its path matches or when device
                            // type, card version number, revision and software type all match, so
                            // the first copy met keeps its place.
                            if (l[j].GetFilePath() == filePath || (
                                (f.DeviceType == l[j].DeviceType
                                && f.FirmwareCardVersionInt == l[j].FirmwareCardVersionInt
                                && f.FirmwareRevision == l[j].FirmwareRevision
                                && f.FirmwareSoftwareType == l[j].FirmwareSoftwareType))) {
                                alreadyExists = true;
                                break;
                            }
                        }
                        if (!alreadyExists)
                        {
                            added++;
                            l.Add(f);
                        }
                    }
                }
            }
            // Meta information is read even when no file was added, so a directory holding only
            // overrides still contributes.
            treatMetaInfos(path);
            return added;
        }

        /// <summary>
        /// Returns null when no family prefix matches or the family has no revision entries;
        /// callers must make sure the meta dictionaries exist.
        /// </summary>
        protected SortedDictionary<string, FirmwareMetaInfo> findMetaInfos(string sensorType)
        {
            SortedDictionary<string, FirmwareMetaInfo> metaInfos = null;
            string family = findMetaFamily(sensorType);
            if (family != null)
                _metaInformations.TryGetValue(family, out metaInfos);
            return metaInfos;
        }

        /// <summary>
        /// Longest-prefix match, ignoring case. Families "A" with prefix "WX" and "B" with "WX2"
        /// both match "wx25", and "B" wins with the longer prefix. On equal length the family met
        /// first stays.
        /// </summary>
        protected string findMetaFamily(string sensorType)
        {
            int bestLength = 0;
            string bestFamily = null;
            foreach (var kv in _metaFamilies)
            {
                foreach (var family in kv.Value)
                {
                    if (family.Length > bestLength && sensorType.StartsWith(family, StringComparison.InvariantCultureIgnoreCase))
                    {
                        bestLength = family.Length;
                        bestFamily = kv.Key;
                    }
                }
            }
            return bestFamily;
        }

        /// <summary>
        /// Does nothing unless the directory has overrides.ini. Sections named
        /// "Family_&lt;name&gt;" give name prefixes. Any other section name is
        /// "&lt;family&gt;_&lt;revision&gt;", where the revision is "[type-]major[.minor]".
        /// </summary>
        protected void treatMetaInfos(string path)
        {
            bool hadOverride = File.Exists(Path.Combine(path, "overrides.ini"));
            if (!hadOverride)
                return;

            // INIT META INFORMATIONS
            if (_metaTranslations == null)
            {
                _metaTranslations = new TranslationManager();
                // Clearing the managers means translations come only from the overrides.res files
                // added below, one per scanned directory, in scan order.
                _metaTranslations.ResourceManagers.Clear();
                _metaFamilies = new Dictionary<string, List<string>>();
                _metaInformations = new Dictionary<string, SortedDictionary<string, FirmwareMetaInfo>>();
            }
            if (File.Exists(Path.Combine(path, "overrides.res")))
            {
                var rm = SimpleResourceManager.get("overrides", path, true);
                _metaTranslations.AddResourceManager(rm);
            }

            IniParser parser = new IniParser();
            parser.AllowLineComments = false;
            parser.MultilineKeepLineFeed = true;
            parser.ReadIniFile(Path.Combine(path, "overrides.ini"), false);

            foreach (var kv in parser.Sections)
            {
                if (kv.Key.StartsWith("Family_"))
                {
                    // The 7 characters of "Family_" are stripped to get the family name.
                    string family = kv.Key.Substring(7);
                    string prefixes = kv.Value.getStringValue("Prefix");
                    if (prefixes != null)
                    {
                        // Splitting on space as well as ';' and ',' turns "A, B" into "A", "" and
                        // "B"; the empty piece is skipped. A family seen again, e.g. in another
                        // directory, extends its existing prefix list.
                        string[] prefs = prefixes.Split(new char[] { ';', ',', ' ' });
                        List<string> prefList;
                        if (!_metaFamilies.TryGetValue(family, out prefList))
                        {
                            _metaFamilies[family] = prefList = new List<string>();
                        }
                        foreach (var pref in prefs)
                            if (pref.Length > 0)
                                prefList.Add(pref.Trim());
                    }
                }
                else
                {
                    // The last underscore splits the name, so the family part may itself contain
                    // underscores; a name without one is reported and skipped.
                    var pos = kv.Key.LastIndexOf('_');
                    if (pos < 0)
                    {
                        Trace.TraceWarning("Could not find meta information in section named '" + kv.Value.Name);
                        continue;
                    }

                    string family = kv.Key.Substring(0, pos);
                    string revision = kv.Key.Substring(pos + 1);
                    int type = 1;
                    decimal rev;

                    // An optional numeric type sits before '-', defaulting to 1; a non-numeric
                    // type skips the section.
                    pos = revision.IndexOf('-');
                    if (pos >= 0)
                    {
                        int? t2 = StringUtilities.getIntValue(revision, 0, pos);
                        revision = revision.Substring(pos + 1);
                        if (!t2.HasValue)
                        {
                            Trace.TraceWarning("Could not find meta information in section named '" + kv.Value.Name);
                            continue;
                        }
                        type = t2.Value;
                    }

                    int rev2 = 0;
                    // The digits after '.' count as hundredths, not as a decimal fraction.
                    pos = revision.IndexOf('.');
                    if (pos >= 0)
                    {
                        var r2 = StringUtilities.getIntValue(revision, pos + 1, revision.Length);
                        revision = revision.Substring(0, pos);
                        if (!r2.HasValue)
                        {
                            Trace.TraceWarning("Could not find meta information in section named '" + kv.Value.Name);
                            continue;
                        }
                        rev2 = r2.Value;
                    }

                    var r3 = StringUtilities.getIntValue(revision);
                    if (!r3.HasValue)
                    {
                        Trace.TraceWarning("Could not find meta information in section named '" + kv.Value.Name);
                        continue;
                    }
                    // For section "F_2-3.5", the type is 2, major is 3 and rev2 is 5, so rev = 3 +
                    // 5/100 = 3.05; "3.50" would give 3.50.
                    rev = r3.Value + (decimal)rev2 / 100;

                    /**
                     * Texts
                     **/
                    List<KeyValuePair<int, string>> texts = new List<KeyValuePair<int, string>>();
                    Dictionary<decimal, string> After_command = new Dictionary<decimal, string>();
                    Dictionary<decimal, string> Before_command = new Dictionary<decimal, string>();
                    foreach (var kv2 in kv.Value.Keys)
                    {
                        if (kv2.Key.StartsWith("Text_"))
                        {
                            // Each Text_ key is split on the same separators as prefixes, so one
                            // key can yield several text ids, all with the priority parsed from
                            // the key name.
                            int prio = StringUtilities.parseInt(kv2.Key, 1, 10, 5);
                            string[] txts = kv2.Value.Value.Split(new char[] { ';', ',', ' ' });
                            foreach (var txt in txts)
                                if (txt.Length > 0)
                                    texts.Add(new KeyValuePair<int, string>(prio, txt));
                        }

                        if (kv2.Key.StartsWith("After_command"))
                        {
                            // Splitting "After_command_1.05_2.00" on '_' yields "After",
                            // "command", "1.05", "2.00". Each piece from index 1 on is parsed as a
                            // version, and only results of 0 or more are stored. An empty piece,
                            // as in "After_command_", stores the value under 0, which
                            // getAfterAction prepends for every version. Dictionary.Add throws if
                            // one section names the same version twice.
                            string[] tab = kv2.Key.Split(new char[] { '_' });
                            for (var i = 1; i < tab.Length; i++)
                            {
                                if (tab[i].Length == 0)
                                {
                                    After_command.Add(0, kv2.Value.Value);
                                    continue;
                                }
                                var x = StringUtilities.parseDecimal(tab[i], -1);
                                if (x >= 0)
                                {
                                    After_command.Add(x, kv2.Value.Value);
                                }
                            }
                        }
                        if (kv2.Key.StartsWith("Before_command"))
                        {
                            // Same key format as After_command, filling the before-commands.
                            string[] tab = kv2.Key.Split(new char[] { '_' });
                            for (var i = 1; i < tab.Length; i++)
                            {
                                if (tab[i].Length == 0)
                                {
                                    Before_command.Add(0, kv2.Value.Value);
                                    continue;
                                }
                                var x = StringUtilities.parseDecimal(tab[i], -1);
                                if (x >= 0)
                                {
                                    Before_command.Add(x, kv2.Value.Value);
                                }
                            }
                        }
                    }

                    {
                        /**
                         * Auto-Updatability
                         **/
                        decimal auto_max = kv.Value.getDecimalValue("AutoMax", 1000);
                        // Defaults when a key is absent: AutoMax 1000, AutoMin 0, Reset_time -1
                        // and Format_time 0.
                        decimal auto_min = kv.Value.getDecimalValue("AutoMin", 0);
                        int reset = kv.Value.getIntValue("Reset_time", -1);
                        int format = kv.Value.getIntValue("Format_time", 0);
                        {
                            SortedDictionary<string, FirmwareMetaInfo> m;
                            if (!_metaInformations.TryGetValue(family, out m))
                            {
                                _metaInformations[family] = m = new SortedDictionary<string, FirmwareMetaInfo>();
                            }
                            // A later section or directory with the same family, type and revision
                            // replaces the earlier entry.
                            m[FirmwareMetaInfo.getName(type, rev)] = new FirmwareMetaInfo(family, type, rev, reset, format, auto_min, auto_max, texts, _metaTranslations, Before_command, After_command);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Meta information for one firmware revision of a family, usable as an IFirmwareState
        /// describing that target. Texts are (priority, text id) pairs; priorities 7 and up count
        /// as major.
        /// </summary>
        public class FirmwareMetaInfo : IFirmwareState
        {
            private TranslationManager _metaTranslations;

            private string family;
            private decimal firmwareRevision;
            private decimal auto_max, auto_min;
            private int firmwareType;
            private int resetTime;
            private int formatTime;
            private List<KeyValuePair<int, string>> texts;

            private DateTime date;

            private FirmwareInfo firmwareInfo;


            private Dictionary<decimal, string> beforeCommands;
            private Dictionary<decimal, string> afterCommands;

            /// <summary>
            /// getName(2, 3.05m) gives "2_3.05"; the invariant culture keeps '.', and values round
            /// to two places. Keys sort as strings, so "1_10.00" comes before "1_9.00".
            /// </summary>
            public static string getName(int type, decimal version)
            {
                return type + "_" + version.ToString("0.00", CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// Walks one family's entries in key order, from just after the current version up to
            /// the target. Reset is the largest resetTime seen up to and including the first key
            /// past the target, never below 0. Format is the largest formatTime strictly after the
            /// current version. The entry equal to the target supplies its texts first, plus its
            /// commands, family and auto bounds; without one, family is null and the bounds stay 0
            /// and 1000.
            /// </summary>
            public static FirmwareMetaInfo createForUpgrade(int fromType, decimal fromVersion, int toType, decimal toVersion, SortedDictionary<string, FirmwareMetaInfo> metaInfos, TranslationManager metaTranslations)
            {
                if (metaInfos == null)
                    return null;

                string from = getName(fromType, fromVersion);
                string to = getName(toType, toVersion);

                int reset = 0;
                int format = 0;
                bool between = false;

                int compare = -1;
                decimal Auto_min = 0, Auto_max = 1000;
                string family=null;

                Dictionary<decimal, string> Before_command = new Dictionary<decimal, string>();
                Dictionary<decimal, string> After_command = new Dictionary<decimal, string>();
                List<KeyValuePair<int, string>> texts = new List<KeyValuePair<int, string>>();
                foreach (var kv in metaInfos)
                {
                    if (kv.Value.resetTime > reset)
                        reset = kv.Value.resetTime;

                    // Once any key sorts after the current version, every later key up to the
                    // target is treated as lying between.
                    if (kv.Key.CompareTo(from) > 0)
                        between = true;

                    compare = kv.Key.CompareTo(to);
                    if (compare > 0)
                        break;

                    if (between)
                    {
                        if (kv.Value.formatTime > format)
                            format = kv.Value.formatTime;

                        if (compare == 0)
                        {
                            texts.InsertRange(0, kv.Value.texts);
                            Before_command = kv.Value.beforeCommands;
                            After_command = kv.Value.afterCommands;
                            family = kv.Value.family;
                            Auto_min = kv.Value.auto_min;
                            Auto_max = kv.Value.auto_max;
                        }
                        else
                        {
                            // Texts of intermediate revisions drop one priority and gain their key
                            // as prefix. From "1_1.00" to "1_2.00", text "x" of "1_1.05" at
                            // priority 8 becomes (7, "1_1.05: x").
                            foreach (var kv2 in kv.Value.texts)
                                texts.Add(new KeyValuePair<int, string>(kv2.Key - 1, kv.Key + ": " + kv2.Value));
                        }
                    }
                }

                return new FirmwareMetaInfo(family, toType, toVersion, reset,format,Auto_min,Auto_max, texts, metaTranslations, Before_command,After_command);
            }

            /// <summary>
            /// References are stored as given, so the text list and command dictionaries stay
            /// shared with the caller.
            /// </summary>
            public FirmwareMetaInfo(string family, int firmwareType, decimal version, int resetTime, int formatTime,decimal auto_min,decimal auto_max, List<KeyValuePair<int, string>> texts, TranslationManager metaTranslations, Dictionary<decimal, string> beforeCommands, Dictionary<decimal, string> afterCommands)
            {
                this.family = family;
                this.firmwareType = firmwareType;
                this.firmwareRevision = version;
                this.resetTime = resetTime;
                this.formatTime = formatTime;
                this.auto_min = auto_min;
                this.auto_max = auto_max;
                this.texts = texts;
                this._metaTranslations = metaTranslations;
                this.beforeCommands = beforeCommands;
                this.afterCommands = afterCommands;
            }

            /// <summary>
            /// Joins the version-0 command with the one for this version. With {0:"a", 1.05:"b"},
            /// version 1.05 gives "a;b" and version 2 gives "a;". Returns null when neither exists.
            /// </summary>
            public string getBeforeAction(decimal version)
            {
                if (beforeCommands == null)
                    return null;
                String x = String.Empty;
                if (beforeCommands.ContainsKey(0))
                    x = beforeCommands[0] + ";";
                if (beforeCommands.ContainsKey(version))
                    x += beforeCommands[version];
                if (x.Length > 0)
                    return x;
                return null;
            }


            /// <summary>
            /// Built like getBeforeAction, from the after-commands.
            /// </summary>
            public string getAfterAction(decimal version)
            {
                if (afterCommands == null)
                    return null;
                String x = string.Empty;
                if (afterCommands.ContainsKey(0))
                    x = afterCommands[0] + ";";
                if (afterCommands.ContainsKey(version))
                    x += afterCommands[version];
                if (x.Length > 0)
                    return x;
                return null;
            }

            /// <summary>
            /// Inclusive lower bound of installed revisions allowed to auto-update to this one;
            /// getFirmware tests against it.
            /// </summary>
            public decimal Auto_Min
            {
                get { return this.auto_min; }
            }

            public decimal Auto_Max
            {
                get { return this.auto_max; }
            }

            /// <summary>
            /// -1 when a section gave no Reset_time; merged upgrade info never goes below 0.
            /// </summary>
            public int ResetTime
            {
                get { return this.resetTime; }
            }

            public int FormatTime
            {
                get { return this.formatTime; }
            }

            public FirmwareInfo firmwareFile
            {
                get { return this.firmwareInfo; }
            }

            public List<KeyValuePair<int, string>> Texts
            {
                get { return this.texts; }
            }

            /// <summary>
            /// Walks priorities 10 down to 7 and collects up to five texts. Texts with "&lt;&lt;"
            /// after their first character are kept aside and only fill the free slots afterwards,
            /// in the order met. Three plain texts at 9 and four "&lt;&lt;" texts at 8 give the
            /// three plain ones plus the first two others.
            /// </summary>
            public List<string> getMajorTexts(bool translated)
            {
                List<string> actuals = new List<string>();
                List<string> minors = new List<string>();
                for (int i = 10; i >= 7; i--)
                {
                    foreach (var kv in texts)
                    {
                        if (kv.Key == i)
                        {
                            if (kv.Value.IndexOf("<<") > 0)
                                minors.Add(kv.Value);
                            else
                                actuals.Add(kv.Value);
                        }
                        if (actuals.Count >= 5)
                            break;
                    }
                    if (actuals.Count >= 5)
                        break;
                }
                if (actuals.Count < 5)
                {
                    while (actuals.Count < 5 && minors.Count > 0)
                    {
                        actuals.Add(minors[0]);
                        minors.RemoveAt(0);
                    }
                }
                if (translated)
                    return translate(actuals);
                return actuals;
            }


            /// <summary>
            /// Rewrites the given list in place and returns it. "A &lt;&lt;B" becomes
            /// "&lt;&lt;A&gt;&gt; " followed by the translation of "&lt;&lt;B". A text without "
            /// &lt;&lt;" is translated whole, since j is -1 there.
            /// </summary>
            public List<string> translate(List<string> mtexts)
            {
                if (mtexts != null && _metaTranslations != null)
                {
                    for (int i = 0; i < mtexts.Count; i++)
                    {
                        int j = mtexts[i].IndexOf(" <<");
                        if (j >= 0)
                        {
                            mtexts[i] = "<<"+ mtexts[i].Substring(0, j) + ">> " +
                                _metaTranslations.getTranslation(mtexts[i].Substring(j + 1));
                        }
                        else
                            mtexts[i] = _metaTranslations.getTranslation(mtexts[i].Substring(j + 1));
                    }
                }
                return mtexts;
            }

            /// <summary>
            /// Looks up the key "&lt;family&gt;_&lt;type&gt;_&lt;revision&gt;_&lt;value&gt;", e.g.
            /// "F_1_2.00_note", passing value as the second argument; the family part is omitted
            /// when it is null. Without translations the value is returned unchanged.
            /// </summary>
            public string translate(string value)
            {
                if (value != null)
                {
                    if (_metaTranslations != null)
                    {
                        string v = getName(firmwareType,firmwareRevision);
                        if (family != null)
                            v = family + "_" + v;
                        return _metaTranslations.getTranslation(v + "_" + value, value);
                    }
                }
                return value;
            }

            /// <summary>
            /// Collects texts from priority 10 down to 0, skipping those at 7 or above that
            /// getMajorTexts picked. Untranslated majors are compared, so raw ids match. Priorities
            /// below 0, such as shifted intermediate texts of priority 0, and above 10 are never
            /// returned.
            /// </summary>
            public List<string> getExtraTexts(bool translated)
            {
                List<string> extras = new List<string>();
                List<string> majorsList = getMajorTexts(false);
                for (int i = 10; i >= 0; i--)
                {
                    foreach (var kv in texts)
                    {
                        if (kv.Key == i)
                        {
                            if(i>=7&&majorsList.Contains(kv.Value))
                                continue;
                            extras.Add(kv.Value);
                        }
                    }
                }
                if (translated)
                    return translate(extras);
                return extras;
            }

            /// <summary>
            /// The family name stands in for the card version, and the number below is derived from
            /// it.
            /// </summary>
            public string FirmwareCardVersion
            {
                get { return this.family; }
            }

            public int FirmwareCardVersionInt
            {
                get { return FirmwareInfo.getFirmwareCardVersionInt(family); }
            }

            public int FirmwareSoftwareType
            {
                get { return this.firmwareType; }
            }

            public decimal FirmwareRevision
            {
                get { return this.firmwareRevision; }
            }

            /// <summary>
            /// Meta information carries no extra revision text, specific or device type, so these
            /// return null.
            /// </summary>
            public string FirmwareRevisionExtra
            {
                get { return null; }
            }

            public string FirmwareSpecific
            {
                get { return null; }
            }

            public DateTime FirmwareRevisionDate
            {
                get { return this.date; }
            }

            public string DeviceType
            {
                get { return null; }
            }
        }
    }
}

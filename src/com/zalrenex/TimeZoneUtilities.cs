/*
 * Loads time zone data from disk and turns it into lookup tables: Windows zone ids to IANA zone
 * names from a windowsZones.xml file, localised territory, city, date field and unit names from
 * LDML locale files, zone files and aliases from an Olson zoneinfo tree, and zone metadata from
 * zone.tab. Each table is cached in a static field the first time it is needed, and the two path
 * setters clear the caches that depend on their path, so later calls reload from the new location.
 * getCurrentTimezone reads the Windows zone id from the registry and resolves it through the
 * Windows map and the current region. getTimezones and getZoneInfo combine the file map, zone.tab
 * and the current culture's localisation into display strings or ZoneInfoFile objects. Two builder
 * methods copy a reduced set of locale files, or write zone files cut at a given year with
 * identical outputs turned into links.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Linq;
using com.zalrenex;

namespace com.zalrenex {
    /// <summary>
    /// All state lives in static fields that are filled on first use, so every caller in the
    /// process shares the same caches and paths.
    /// </summary>
    public static class TimeZoneUtilities {

        /// <summary>
        /// Folder holding windowsZones.xml, root.xml and the per-language LDML files; it stays null
        /// until getUnicodePath or the setter assigns it.
        /// </summary>
        private static string _unicodePath;
        /// <summary>
        /// Root of the zoneinfo tree that holds the zone files, zone.tab and an optional links.tab;
        /// it stays null until first read or set.
        /// </summary>
        private static string _olsonTimezonesPath;
        /// <summary>
        /// Cached result of getUnicodePath's windowsZones.xml, keyed by Windows zone id and then by
        /// territory code, with the empty key for the worldwide row.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> _winIdDictionary;

        /// <summary>
        /// Defaults lazily to a "unicode" folder beside the executable, so a path set earlier
        /// through the setter is never overwritten here.
        /// </summary>
        public static string getUnicodePath() {
            if (_unicodePath == null) {
                _unicodePath = Path.Combine(LocalDirectory.ExecutablePathOnly,"unicode");
            }
            return _unicodePath;
        }

        /// <summary>
        /// The caches are reset only when the path actually changes, so the localisation cache and
        /// the Windows map are rebuilt from the new folder on their next use, while setting the
        /// same path again keeps them; the Olson caches are left alone.
        /// </summary>
        public static void setUnicodeWin32ZonesPath(string path) {
            if (_unicodePath != path) {
                _unicodePath = path;
                _unicodeLocalisations = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
                _winIdDictionary = null;
            }
        }

        /// <summary>
        /// Defaults lazily to a "zoneInfo" folder beside the executable.
        /// </summary>
        public static string getOlsonTimezonesPath() {
            if (_olsonTimezonesPath == null) {
                _olsonTimezonesPath =Path.Combine(LocalDirectory.ExecutablePathOnly,"zoneInfo");
            }
            return _olsonTimezonesPath;
        }

        /// <summary>
        /// A changed path drops the cached file map and zone.tab data, so GetOlsonFilesMap and
        /// GetZoneTab reread the new tree on their next call.
        /// </summary>
        public static void setOlsonTimezonesPath(string path) {
            if (_olsonTimezonesPath != path) {
                _olsonTimezonesPath = path;
                _olsonFilesMap = null;
                _zoneTab = null;
            }
        }

        /// <summary>
        /// Returns the registry key name of the active Windows zone, which is the id used as the
        /// first key of the Windows map. When only the localised standard name is present, it scans
        /// every zone subkey for a matching name. The result is null when the key is absent and
        /// nothing is found, and empty when access is denied or the scan fails.
        /// </summary>
        public static string getCurrentTimezoneWinId() {
            string tzName=null;
            string localizedName=null;
            Microsoft.Win32.RegistryKey rk= null;
            try{
                rk= Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\TimeZoneInformation");
                if (rk != null) {
                    tzName = rk.GetValue("TimeZoneKeyName") as string;
                    localizedName = rk.GetValue("StandardName") as string;
                }
            }catch (System.Security.SecurityException) {
                // Access denied: localizedName stays null, so the scan below is skipped and the
                // empty string is returned.
                tzName = String.Empty;
            }finally {
                // The first key is closed before the scan, which reuses rk for a second key.
                if(rk!=null)rk.Close();
            }
            // The scan runs only when no key name was read but a localised standard name was.
            if (String.IsNullOrEmpty(tzName) && !String.IsNullOrEmpty(localizedName)) {
                Microsoft.Win32.RegistryKey tz= null;
                try{
                     rk= Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones");
                     foreach (string subId in rk.GetSubKeyNames()) {
                        tz= rk.OpenSubKey(subId);
                        string name = tz.GetValue("Std") as string;
                        string nameMUI = tz.GetValue("MUI_Std") as string;
                        tz.Close();
                        // A subkey matches when either its plain or its MUI standard name equals
                        // the registry value; the first match ends the scan, and the subkey name
                        // becomes the id.
                        if (name == localizedName || nameMUI == localizedName) {
                            tzName = subId;
                            break;
                        }
                    }
                }catch {
                    // Any failure during the scan, including a missing Time Zones key, ends the
                    // lookup with an empty id.
                    tzName = String.Empty;
                }finally{
                    if(rk!=null)rk.Close();
                    if(tz!=null)tz.Close();
                }
            }
            return tzName;
        }


        /// <summary>
        /// Builds Windows id -&gt; territory -&gt; zone text from the mapTimezones element. The
        /// path may name the file or its folder, and a missing file gives null. With all false,
        /// only the first of the space-separated zone ids is kept, e.g. "America/New_York
        /// America/Detroit" becomes "America/New_York". A later mapZone for the same id and
        /// territory overwrites an earlier one.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> CreateUnicodeWin32Map(string path, bool all) {
            Dictionary<string, Dictionary<string, string>> unicodeDictionary = new Dictionary<string, Dictionary<string, string>>();
            // A folder is accepted in place of the file, and the standard file name is appended.
            if (Directory.Exists(path)) {
                path = Path.Combine(path,"windowsZones.xml");
            }
            if (!File.Exists(path)) {
                return null;
            }

            Stream file = null;
            using (BufferedStream bs=new BufferedStream(new FileStream(path,FileMode.Open,FileAccess.Read,FileShare.Read))) {
                file = bs;
                // With a null XmlResolver, the DOCTYPE and any external entities are not fetched
                // while loading.
                XmlDocument doc = new XmlDocument() {
                    XmlResolver = null
                };
                doc.Load(file);
                // A file without this element makes the cast yield null, and reading ChildNodes
                // then throws.
                XmlNodeList nl = (doc.DocumentElement.SelectSingleNode("//supplementalData/windowsZones/mapTimezones") as XmlElement).ChildNodes;
                for (int i = 0, l = (nl.Count - 1); i < l; i++) {
                    XmlNode node = nl[i];
                    // Comments and whitespace nodes are skipped; only elements are examined.
                    if (node != null && node is XmlElement) {
                        XmlElement s = (XmlElement)node;
                        // A row is used only when it carries all three attributes; the element
                        // name is compared case-insensitively.
                        if (String.Compare(s.LocalName, "mapZone", StringComparison.OrdinalIgnoreCase) == 0 && s.HasAttribute("territory") && s.HasAttribute("other") && s.HasAttribute("type")) {
                            string winzone = s.GetAttribute("other").Trim();
                            string country = s.GetAttribute("territory").Trim();
                            string zone = s.GetAttribute("type").Trim();

                            if (country == "001") {//Worldwide area
                                // The empty key is the fallback getCurrentTimezone uses when the
                                // current region has no entry of its own.
                                country = String.Empty;
                            }
                            if (zone.IndexOf(' ')>=0 && !all) {
                                zone = zone.Substring(0, zone.IndexOf(' '));
                            }
                            Dictionary<string, string> winUnicodeMap;
                            // The inner dictionary is created on the first row for each Windows
                            // id.
                            if (!unicodeDictionary.TryGetValue(winzone, out winUnicodeMap)) {
                                unicodeDictionary[winzone] = winUnicodeMap = new Dictionary<string, string>();
                            }
                            winUnicodeMap[country] = zone;
                        }
                    }
                }
            }
            return unicodeDictionary;
        }

        /// <summary>
        /// Localisation cache keyed by language code; the empty-string key holds the root.xml data
        /// that is merged into each language. setUnicodeWin32ZonesPath replaces it.
        /// </summary>
        private static Dictionary<string, Dictionary<string, Dictionary<string, string>>> _unicodeLocalisations = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
        /// <summary>
        /// return localised data <ul><li>territory : name indexed on ISO 3166 2-letter zone names</li><li>timezone : City names indexed by zone </li><li>date fields : Weekday and calendar localisation</li></ul>
        /// </summary>
        /// <param name="language"> language code</param>
        /// <returns></returns>
        public static Dictionary<string, Dictionary<string, string>> GetUnicodeLocalisation(string language) {
            // Each language is read at most once. root.xml is loaded first under the empty key,
            // then the language file. A missing file falls back to English, and if English is also
            // missing an empty result is used. Entries from root are then copied into the
            // language's sections where the language has no value of its own.
            Dictionary<string, Dictionary<string, string>> localisation = null;
            if (!_unicodeLocalisations.TryGetValue(language, out localisation)) {
                Dictionary<string, Dictionary<string, string>> root = null;
                if(!_unicodeLocalisations.TryGetValue(string.Empty, out root)) {
                    _unicodeLocalisations[string.Empty]= root=ReadUnicodeLocalisation(Path.Combine(getUnicodePath(),"root.xml"));
                }

                // The result is stored before the fallback, so a missing file is cached as null
                // until the fallback below replaces it.
                _unicodeLocalisations[language] = localisation = ReadUnicodeLocalisation(Path.Combine(getUnicodePath(), language+".xml"));
                // For a language with no file, e.g. "xx", the English dictionary itself is cached
                // under "xx" and returned. The root merge is not repeated, because the English
                // call already did it.
                if (localisation == null && language!="en") {//Last chance to get unicode localisation, with english
                    _unicodeLocalisations[language] = localisation=GetUnicodeLocalisation("en");
                    return localisation;
                }
                else if (localisation == null) {
                    // English itself is missing: the empty dictionary has no sections, so the
                    // merge below adds nothing.
                    _unicodeLocalisations[language] = localisation = new Dictionary<string, Dictionary<string, string>>();
                }
                // Only sections the language already has are filled. For each key, the language
                // value wins and a root value is added only when the key is absent. Because the
                // cached dictionaries are changed in place, this happens once per language.
                foreach (KeyValuePair<string, Dictionary<string, string>> kv in root) {
                    Dictionary<string, string> rv = null;
                    if (localisation.TryGetValue(kv.Key,out rv)) {
                        foreach (KeyValuePair<string, string> kvd in kv.Value) {
                            if (!rv.ContainsKey(kvd.Key)) {
                                rv[kvd.Key] = kvd.Value;
                            }
                        }
                    }
                }
            }
            return localisation;
        }

        /// <summary>
        /// Reads one LDML file in a single forward pass and returns null if the file is absent.
        /// Otherwise the result always holds the "territory", "zone" and "datefields" sections,
        /// possibly empty. The current element path is rebuilt in sb so that each element can be
        /// assigned to the subtree it sits in.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> ReadUnicodeLocalisation(string path) {
            Dictionary<string, Dictionary<string, string>> localisation = new Dictionary<string, Dictionary<string, string>>();
            if (!File.Exists(path)) {
                return null;
            }
            using (XmlTextReader reader=new XmlTextReader(new BufferedStream( new FileStream(path,FileMode.Open,FileAccess.Read,FileShare.Read)))) {
                reader.XmlResolver = null;
                // Normalization is off, so text is returned as stored in the file.
                reader.Normalization = false;
                localisation["territory"]= new Dictionary<string, string>();
                localisation["zone"] =new Dictionary<string, string>();
                localisation["datefields"] = new Dictionary<string, string>();
                // The path starts as "/" and each opened non-empty element appends "/" plus its
                // name, so the root ldml element gives "//ldml". That is why every subtree test
                // below begins with "//ldml".
                StringBuilder sb = new StringBuilder("/");
                // terrAlt and tz mark that the reader is inside the territories or timeZoneNames
                // subtree; they are switched on and off by the path code at the end of the loop.
                bool terrAlt=false;
                bool tz = false;
                // calendarLevel stages: 1 inside calendars, 2 after a gregorian calendar, 3 after
                // its fields element, 4 after a field element. minUnitLevel 1 means inside units.
                int  calendarLevel = 0;
                int minUnitLevel = 0;
                // unit and field carry the type attribute of a parent element over to its child
                // elements that are read later.
                string unit=null,field=null;
                // The type of the last zone element, kept until its exemplarCity child is read and
                // then cleared.
                string zone = null;
                while (reader.Read()) {
                    if (reader.NodeType == XmlNodeType.Element) {
                        if (terrAlt && reader.Name=="territory" && reader.HasAttributes) {
                            string type = reader.GetAttribute("type");
                            string alt = reader.GetAttribute("alt");
                            // Rows without alt and rows with alt "short" are both stored, so
                            // whichever appears later for the same type ends up in the table.
                            if (String.IsNullOrEmpty(alt) || alt == "short") {//1st look for short name
                                // ReadElementContentAsString leaves the reader on the node after
                                // the end tag, so this element is neither pushed onto nor popped
                                // from the path.
                                localisation["territory"][type] = reader.ReadElementContentAsString();
                            }
                        } else
                        if (tz && reader.Name == "zone" && reader.HasAttributes) {
                            zone = reader.GetAttribute("type");
                        } else
                        if (tz && reader.Name == "exemplarCity" && zone!=null) {
                            // The city name is stored under the full zone type, e.g.
                            // "Europe/Paris"; clearing zone stops a later exemplarCity from
                            // reusing it.
                            localisation["zone"][zone] = reader.ReadElementContentAsString();
                            zone = null;
                        } else
                        if (calendarLevel >= 1) {
                            // A gregorian calendar raises the level to 2; any calendar element
                            // clears the current field.
                            if (reader.Name == "calendar") {//1st phase find gregorian calendar
                                if (reader.GetAttribute("type") == "gregorian") {
                                    calendarLevel = 2;
                                }
                                field = null;
                            } else if (calendarLevel > 1 && reader.Name=="fields") {
                                calendarLevel=3;
                            } else if (calendarLevel > 2 && reader.Name == "field") {//loop field
                                calendarLevel =4;
                                field = reader.GetAttribute("type");
                            } else if (calendarLevel==4 && (reader.Name == "displayName" || reader.Name=="relative")) {
                                localisation["datefields"][field+reader.GetAttribute("type")] = reader.ReadElementContentAsString();
                            }
                        } else if (minUnitLevel >= 1) {
                            if (reader.Name == "unit") {
                                unit = reader.GetAttribute("type");
                                // An empty unit type is turned into null, so its unitPattern
                                // children are ignored.
                                if (string.IsNullOrEmpty(unit)) {
                                    unit = null;
                                }
                            } else if (reader.Name == "unitPattern" && unit!=null) {
                                // The key is unit + "_" + count + alt. Unit "duration-hour" with
                                // count "one" and no alt gives "duration-hour_one".
                                localisation["datefields"][unit+"_"+ reader.GetAttribute("count")+ reader.GetAttribute("alt")] = reader.ReadElementContentAsString();
                            }

                        }
                    }
                    // Empty elements produce no EndElement, so they are not pushed; otherwise the
                    // path would lose track of depth.
                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement) {
                        sb.Append('/').Append(reader.Name);
                        // Each flag is switched on while StringUtilities.indexOf reports the
                        // subtree path at position 0 of the current path.
                        if (StringUtilities.indexOf(sb, "//ldml/localeDisplayNames/territories") == 0) {
                            terrAlt=true;
                        }
                        if (StringUtilities.indexOf(sb, "//ldml/dates/timeZoneNames") == 0) {
                            tz=true;
                        }
                        // The calendar and unit levels are set only from 0, so nested elements
                        // inside the subtree do not reset a stage already reached.
                        if (StringUtilities.indexOf(sb, "//ldml/dates/calendars") == 0 && calendarLevel<=0) {
                            calendarLevel=1;
                        }
                        if (StringUtilities.indexOf(sb, "//ldml/units") == 0 && minUnitLevel <= 0) {
                            minUnitLevel =1;
                        }
                    } else if (reader.NodeType == XmlNodeType.EndElement && sb.Length>1) {
                        // Cuts the path at the position StringUtilities.lastIndexOf returns for
                        // '/', dropping the last segment, e.g. "//ldml/dates" back to "//ldml".
                        sb.Length = StringUtilities.lastIndexOf(sb, '/');
                        // Once the path no longer starts with a subtree, its flag or level is
                        // reset, so the next occurrence starts from stage 0.
                        if (StringUtilities.indexOf(sb, "//ldml/localeDisplayNames/territories") != 0) {
                            terrAlt = false;
                        }
                        if (StringUtilities.indexOf(sb, "//ldml/dates/timeZoneNames") != 0) {
                            tz = false;
                        }
                        if (StringUtilities.indexOf(sb, "//ldml/dates/calendars") != 0) {
                            calendarLevel=0;
                        }
                        if (StringUtilities.indexOf(sb, "//ldml/units") != 0) {
                            minUnitLevel=0;
                        }
                    }
                }
            }
            return localisation;
        }


        /// <summary>
        /// Return a dictionary mapping base Windows Timezone Name with object containing unicode and an unicode tzName matching
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string,Dictionary<string,string>> getUnicodeWin32Map() {
            // Built with all false, so each territory maps to a single zone id. If the file is
            // missing, the map stays null and every call tries to read the file again.
            if (_winIdDictionary == null) {
                _winIdDictionary = CreateUnicodeWin32Map(getUnicodePath(), false);
            }
            return _winIdDictionary;
        }

        /// <summary>
        /// return current timezone name like Europe/Paris
        /// </summary>
        /// <returns></returns>
        public static string getCurrentTimezone() {
            // "Etc/UTC" is the result when no Windows id is found or the id has no row in the map.
            string timezone = "Etc/UTC";
            string winId = getCurrentTimezoneWinId();
            if (!string.IsNullOrEmpty(winId)) {
                // Called only for its side effect of filling _winIdDictionary, which is then read
                // directly.
                getUnicodeWin32Map();
                Dictionary<string, string> unicodeWin32 = null;
                if (_winIdDictionary != null && _winIdDictionary.TryGetValue(winId, out unicodeWin32)) {
                    // The current region's two-letter code selects the territory-specific row,
                    // e.g. "FR".
                    string countryId = System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName;
                    if (!unicodeWin32.TryGetValue(countryId, out timezone)) {//Empty mean zone global
                        // Falls back to the row stored under the empty key. The indexer raises
                        // KeyNotFoundException when a Windows id has no such row.
                        timezone=unicodeWin32[string.Empty];
                    }
                }
            }
            return timezone;
        }

        /// <summary>
        /// Cached zone name -&gt; file path map; setOlsonTimezonesPath clears it.
        /// </summary>
        private static Dictionary<string, string> _olsonFilesMap=null;
        public static Dictionary<string, string> GetOlsonFilesMap() {
            if (_olsonFilesMap == null) {
                _olsonFilesMap = CreateOlsonFilesMap(getOlsonTimezonesPath());
            }
            return _olsonFilesMap;
        }

        /// <summary>
        /// Walks every subdirectory under path breadth-first and keys each file by its path
        /// relative to the root, using '/' separators. Files directly in the root are not included.
        /// With path "C:\z", the file "C:\z\Europe\Paris" gives the directory part "\Europe", then
        /// "\Europe/Paris", and after the leading separator is dropped, "Europe/Paris". A missing
        /// path gives an empty map.
        /// </summary>
        public static Dictionary<string, string> CreateOlsonFilesMap(string path) {
            Dictionary<string, string> map = new Dictionary<string, string>();
            if (Directory.Exists(path)) {
                // New subfolders are appended to dirs inside the loop, and Count is read on each
                // pass, so nested levels are visited too.
                List<string>  dirs = new List<string>(Directory.GetDirectories(path));
                for (int i = 0; i < dirs.Count; i++) {
                    string[] files = Directory.GetFiles(dirs[i]);
                    for (int l = 0; l < files.Length; l++) {
                        string name =dirs[i].Substring(path.Length);
                        // Files are skipped when their directory's relative path contains a '.'.
                        if (!name.Contains(".")) {
                            name = name + "/" + files[l].Substring(dirs[i].Length + 1);
                            name = name.Replace('\\', '/');
                            // Only one leading non-letter character, the separator left by
                            // Substring, is removed.
                            if (!char.IsLetter(name[0])) {
                                name = name.Substring(1);
                            }

                            map.Add(name, files[l]);
                        }
                    }
                    string[] folders = Directory.GetDirectories(dirs[i]);
                    dirs.AddRange(folders);
                }
                // Each alias in links.tab is mapped to the same file as its target; an alias whose
                // target is not in the map is ignored.
                if (File.Exists(Path.Combine(path, "links.tab"))) {
                    foreach (KeyValuePair<string,string> kv in readLink(Path.Combine(path, "links.tab"))) {
                        string link;
                        if (map.TryGetValue(kv.Value, out link)) {
                            map[kv.Key] = link;
                        }
                    }
                }
            }
            return map;
        }

        /// <summary>
        /// Parses tz "Link" lines into alias -&gt; target. A folder argument merges every file
        /// directly inside it, with later files overwriting earlier ones. For
        /// "Link\tEurope/London\tEurope/Jersey" the result gets Jersey -&gt; London. Any read error
        /// ends parsing, and the entries collected so far are returned.
        /// </summary>
        public static Dictionary<string, string> readLink(string path) {
            Dictionary<string, string> links = new Dictionary<string, string>();
            if (Directory.Exists(path)) {
                foreach (string p in Directory.GetFiles(path)) {
                    foreach (KeyValuePair<string,string> l in readLink(p)) {
                        links[l.Key] = l.Value;
                    }
                }
            } else {
                try {
                    using (StreamReader reader = new StreamReader(path) ) {
                        string line;
                        while ((line = reader.ReadLine())!=null) {
                            if (line.StartsWith("Link")) {
                                string[] links_l = line.Split('\t');
                                // tz is the column of the first non-empty field after "Link",
                                // which is the target; every further non-empty field is an alias
                                // of it.
                                int tz = -1;
                                for (int i = 1; i < links_l.Length; i++) {
                                    if (!string.IsNullOrEmpty(links_l[i].Trim())) {
                                        if (tz < 0) {
                                            tz = i;
                                        } else {
                                            links[links_l[i].Trim()] = links_l[tz].Trim();
                                        }
                                    }
                                }
                            }
                        }
                    } 
                } catch { }
            }
            return links;
        }

        /// <summary>
        /// Cached zone.tab data keyed by zone name; setOlsonTimezonesPath clears it.
        /// </summary>
        private static Dictionary<string, ZoneInfoFile.ZoneInfoMetadata> _zoneTab;
        public static Dictionary<string, ZoneInfoFile.ZoneInfoMetadata> GetZoneTab() {
            if (_zoneTab == null) {
                _zoneTab=readZoneTab(getOlsonTimezonesPath());
            }
            return _zoneTab;

        }

        /// <summary>
        /// Accepts the tab file or its folder. Blank lines and lines starting with '#' are skipped.
        /// Each line is split into at most four tab fields, so tabs inside the trailing comment are
        /// kept; lines with fewer than three fields are ignored. The third field is the key, and a
        /// later line with the same name overwrites an earlier one. Read errors end parsing
        /// silently.
        /// </summary>
        public static Dictionary<string, ZoneInfoFile.ZoneInfoMetadata> readZoneTab(string path) {
            Dictionary<string, ZoneInfoFile.ZoneInfoMetadata> zoneTab= new Dictionary<string, ZoneInfoFile.ZoneInfoMetadata>();
            if (Directory.Exists(path)) {
                path = Path.Combine(path, "zone.tab");
            }
            if (File.Exists(path)) {
                try{
                    using (StreamReader reader=new StreamReader(path)) {
                        string line;
                        while ((line=reader.ReadLine())!=null) {
                            if (line.Length > 0 && !line.StartsWith("#")) {
                                string[] values = line.Split(new char[] { '\t' }, 4);
                                if (values.Length > 2) {
                                    string comment = String.Empty;
                                    if (values.Length > 3) {
                                        comment = values[3];
                                    }
                                    zoneTab[values[2]] = new ZoneInfoFile.ZoneInfoMetadata(values[0], values[1], values[2], comment);
                                }
                            }
                        }
                    }
                } catch { }
            }
            return zoneTab;
        }

        /// <summary>
        /// Each pair holds the territory code used to find a localised name in the "territory"
        /// section and the zone-name prefix it stands for. getContinentId searches the same pairs
        /// in the other direction.
        /// </summary>
        public static readonly string[][] CONTINENTS_ID = new string[10][] {
            new string[] { "ZZ", "Etc" }, new string[] { "150", "Europe" }, new string[] { "019", "America" }, new string[] { "142", "Asia" },
            new string[] { "002", "Africa" }, new string[] { "ZH", "Atlantic" }, new string[] { "ZN", "Pacific" }, new string[] { "XO", "Indian" },
            new string[] { "OO", "Antarctica" }, new string[] { "AU", "Australia" } };

        /// <summary>
        /// Keys are always the English prefixes, so they can be passed to getTimezones. Values are
        /// localised only when localized is true and the current culture's territory section has
        /// the code; otherwise the English name is kept.
        /// </summary>
        public static Dictionary<string, string> getContinents(bool localized) {
            Dictionary<string, string> continents = new Dictionary<string, string> ();
            Dictionary<string, string> land = null;

            if (localized) {
                // Uses the two-letter language of the current thread's culture, so results depend
                // on the calling thread.
                Dictionary<string, Dictionary<string, string>> localisation = GetUnicodeLocalisation(System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName);
                if (localisation != null) {
                    localisation.TryGetValue("territory", out land);
                }
            }
            foreach (string[] v in CONTINENTS_ID) {
                string continent = v[1];
                if (land != null) {
                    // When the code is not localised, the English name is kept.
                    string localisedContinent;
                    if (land.TryGetValue(v[0],out localisedContinent)) {
                        continent = localisedContinent;
                    }
                }
                continents[v[1]] = continent;
            }
            return continents;
        }

        /// <summary>
        /// Exact, case-sensitive match on the prefix; any unknown name, including null, gives "ZZ",
        /// the code paired with "Etc".
        /// </summary>
        public static string getContinentId(string continentName) {
            foreach (string[] v in CONTINENTS_ID) {
                if (string.Equals(continentName, v[1])) {
                    return v[0];
                }
            }
            return "ZZ";
        }

        /// <summary>
        /// {7} is the localised country name and {5} the localised city, so a zone appears as
        /// country followed by city in brackets.
        /// </summary>
        public static readonly string DEFAULT_TIMEZONE_FORMAT = "{7} ({5})";
        /// <summary>
        /// get Timezone names
        /// Returned names can be formatted usinc format string.
        /// Default is "{7} ({5})" where :
        /// <ul>
        ///     <li>{0} represente Raw name "Europe/Paris"</li>
        ///     <li>{1} represente Continental id "Europe"</li>
        ///     <li>{2} represente Continental localised name id will in english americanized name</li>
        ///     <li>{3} represente relative Timezone name : "Paris"</li>
        ///     <li>{4} represente relative Timezone name : "Paris"</li>
        ///     <li>{5} represente relative Timezone name localized : "Paris"</li>
        ///     <li>{6} represente country name in ISO 2-letters : "FR"</li>
        ///     <li>{7} represente country name in ISO 2-letters localised : "France"</li>
        ///     <li>{8} represente timezone's country's coordinates</li>
        /// </ul>
        /// </summary>
        /// <param name="continent">use getContinents to contain restricted zone id</param>
        /// <param name="format">timezone output format</param>
        /// <returns></returns>
        public static Dictionary<string, string> getTimezones(string continent,string format) {
            // Goes through every name in the zone file map, keeps those starting with continent,
            // and formats nine values per zone. The values are the name, its parts before the
            // first and after the first and last '/', their localised forms, and the zone.tab
            // country code and coordinates. The result is keyed by zone name.
            Dictionary<string, string> tzs = new Dictionary<string, string>();
            Dictionary<string, string> map = GetOlsonFilesMap();
            Dictionary<string, string> lands = null;
            Dictionary<string, string> zones = null;
            // A null or empty format falls back to DEFAULT_TIMEZONE_FORMAT.
            if (string.IsNullOrEmpty(format)) {
                format = DEFAULT_TIMEZONE_FORMAT;
            }
            Dictionary<string, ZoneInfoFile.ZoneInfoMetadata> zoneTab=GetZoneTab();

            Dictionary<string, Dictionary<string, string>> localisation = GetUnicodeLocalisation(System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName);
            if (localisation != null) {
                localisation.TryGetValue("territory", out lands);
            }
            if (localisation != null) {
                localisation.TryGetValue("zone", out zones);
            }
            // An empty continent is treated like null, which disables the filter.
            if (string.IsNullOrEmpty(continent)) {
                continent=null;
            }
            foreach ( KeyValuePair <string,string> kv in map) {
                // The filter is a plain prefix test, so "Europe" matches "Europe/Paris".
                if (continent==null || kv.Key.StartsWith(continent)) {
                    string name = kv.Key;
                    // For "America/Argentina/Salta", reg is "America", subname is
                    // "Argentina/Salta" and subname2 is "Salta".
                    int len = name.IndexOf('/');
                    string reg = name.Substring(0, len);
                    string sreg = reg;
                    // The prefix is turned back into its territory code so that its localised
                    // continent name can be found; without an entry, the prefix itself is used.
                    string ereg = getContinentId(reg);
                    if (!lands.TryGetValue(ereg,out sreg)) {
                        sreg = reg;
                    }
                    string subname = name.Substring(len + 1);
                    len = name.LastIndexOf('/');
                    string subname2 = name.Substring(len + 1);
                    string subname3 = subname2;
                    // The localised exemplar city is looked up by the full zone name, and the last
                    // path segment is used when there is none.
                    if (!zones.TryGetValue(name,out subname3)) {
                        subname3 = subname2;
                    }
                    ZoneInfoFile.ZoneInfoMetadata meta = null;
                    if (!zoneTab.TryGetValue(kv.Key, out meta)) {
                        // A zone missing from zone.tab gets metadata with empty country and
                        // coordinates, so {6}-{8} come out empty.
                        meta = new ZoneInfoFile.ZoneInfoMetadata(string.Empty, string.Empty, kv.Key, string.Empty);
                    }
                    string cap = meta.getCountryCode();
                    string cap2 = cap;
                    if (!lands.TryGetValue(cap,out cap2)){
                        cap2 = cap;
                    }
                    string lat = meta.getCoordinates();
                    // The argument order matches the {0}-{8} indices in the summary above.
                    tzs[kv.Key] = string.Format(format, name, reg, sreg, subname, subname2, subname3, cap, cap2, lat);
                }
            }
            return tzs;
        }

        /// <summary>
        /// Returns null when the name is not in the file map; metadata is null when zone.tab has no
        /// entry for the name.
        /// </summary>
        public static ZoneInfoFile getZoneInfo(string timeZoneName) {
            Dictionary<string, string> map=GetOlsonFilesMap();
            Dictionary<string, ZoneInfoFile.ZoneInfoMetadata> zoneTab = GetZoneTab();
            string timeZonFile;
            if (map.TryGetValue(timeZoneName,out timeZonFile)) {
                ZoneInfoFile.ZoneInfoMetadata metadata;
                if (!zoneTab.TryGetValue(timeZoneName,out metadata)) {
                    metadata = null;
                }
                return new ZoneInfoFile(timeZonFile, metadata);
            }
            return null;
        }

        /// <summary>
        /// Runs sample expressions through parser.MathParser in RPN and infix form, times repeated
        /// parsing and evaluation, prints TimeSpan formatting variants, then loads and prints time
        /// zone data from folders beside the executable.
        /// </summary>
        private static void Main(string[] args) {
            // "1 2+ 4*" in RPN is the same expression as "(1 + 2) * 4" in infix further down.
            parser.MathElement el=new parser.MathParser().parseRpn("1 2+ 4*");
            el.getValue(null).getDoubleValue(null);
            new parser.MathParser().printRpn(el);

            com.zalrenex.parser.MathParser pinfix=new parser.MathParser();
            // parseInfix is used only after the default infix operator table has been assigned to
            // this parser.
            pinfix._operators = parser.MathParser.getDefaultInfixOperators();
            el = pinfix.parseInfix("(1 + 2) * 4",0);
            el.getValue(null).getDoubleValue(null);
            new com.zalrenex.parser.MathParser().printRpn(el);

            DateTime t0 = DateTime.Now;

            Dictionary<string, parser.MathElement> vars = new Dictionary<string, parser.MathElement>();
            // vars collects the variables named in the expression, so after the loop it holds
            // entries "a" and "b" for the timing run below.
            for (int i=0;i<25000;i++) {
                el = pinfix.parseInfix("abs(sin(sqrt(${a}^2 + ${b}^2))*255)", 0, vars);
            }
            System.Console.WriteLine("Parse : " + (DateTime.Now -t0));
            parser.MathElementVariable va=(parser.MathElementVariable)vars["a"];
            parser.MathElementVariable vb=(parser.MathElementVariable)vars["b"];
            ((parser.MathElementVariable)vars["a"]).setValue(2,null);
            ((parser.MathElementVariable)vars["b"]).setValue(4,null);
            t0 = DateTime.Now;
            double test=0;
            // Evaluates the last parsed expression 600 x 600 = 360000 times with a and b set to
            // each pair of values, and sums the results.
            for (int i=0;i<600;i++) {
                for(int j = 0; j < 600; j++) {
                    va.setValue(i, null);
                    vb.setValue(j, null);
                    test += el.getDoubleValue(null);
                }
            }
            System.Console.WriteLine("Exec :" + (DateTime.Now- t0));
            System.Console.WriteLine("Test : " + test);

            vars = new Dictionary<string, parser.MathElement>();
            // vars receives "column", "config.rec" and "config.recNext", which the lines below set
            // and read back after each evaluation.
            el = pinfix.parseInfix("if($column=='off',$config.rec=0,($config.rec=1,$config.recNext=$column))",0,vars);
            ((parser.MathElementVariable)vars["column"]).setValue("off",null);
            el.getValue(null).getDoubleValue(null);
            vars["config.rec"].getDoubleValue(null);
            ((parser.MathElementVariable)vars["column"]).setValue("2012/05/01 12:00:03",null);
            el.getValue(null).getStringValue(null);
            vars["config.rec"].getDoubleValue(null);
            vars["config.recNext"].getStringValue(null);
            el.getValue(null).getDoubleValue(null);
            new com.zalrenex.parser.MathParser().printRpn(el);

            el = pinfix.parseInfix("-(1*(12+((4+2)*(5))-1)+3)",0);
            el.getValue(null).getDoubleValue(null);
            new com.zalrenex.parser.MathParser().printRpn(el);

            el = pinfix.parseInfix("abs(-1*(12+((4+2)*(5))-1)+3)", 0);
            el.getValue(null).getDoubleValue(null);
            new com.zalrenex.parser.MathParser().printRpn(el);

            // Prints the RPN text, parses it back and prints it again, so both printouts can be
            // compared.
            pinfix.printRpn(pinfix.parseRpn(pinfix.printRpn(el)));

            // A comma-separated list parses into an ArrayValueElement, whose items are evaluated
            // and round-tripped one by one.
            el = pinfix.parseInfix("$a=0.5,abs(-1*(12+((4+2)*(5))-1)+3),sin $a,if(1+3,-2,1)", 0);
            parser.ArrayValueElement aa =(parser.ArrayValueElement) el;
            int n = aa.getLength(null);
            for (int i=0;i<n;i++) {
                aa.getElementAt(i,null).getValue(null).getDoubleValue(null);
                new parser.MathParser().printRpn(aa.getElementAt(i, null));
                pinfix.printRpn(pinfix.parseRpn(pinfix.printRpn(aa.getElementAt(i, null))));
            }

            el = pinfix.parseInfix("(1+max(9,2,8,5,7))*15", 0);
            el.getValue(null).getDoubleValue(null);
            new parser.MathParser().printRpn(el);

            TimeSpan ts=DateTime.Now- ETCU.EPOCH0;
            System.Console.WriteLine("TS : " + ts);
            // The same span is formatted with three combinations of the two flags.
            System.Console.WriteLine("\t " + StringUtilities.getTimeSpanString(ts, null, false, false));
            System.Console.WriteLine("\t " + StringUtilities.getTimeSpanString(ts, null, true, false));
            System.Console.WriteLine("\t " + StringUtilities.getTimeSpanString(ts, null, false, true));

            // Negative spans exercise the formatter's sign handling.
            ts=new TimeSpan(-15, 3, 9, 2);
            System.Console.WriteLine("TS : " + ts);
            System.Console.WriteLine("\t " + StringUtilities.getTimeSpanString(ts, null, false, false));
            System.Console.WriteLine("\t " + StringUtilities.getTimeSpanString(ts, null, true, false));
            System.Console.WriteLine("\t " + StringUtilities.getTimeSpanString(ts, null, false, true));

            ts=new TimeSpan(0, -1, 1, 1);
            System.Console.WriteLine("TS : " + ts);
            System.Console.WriteLine("\t " + StringUtilities.getTimeSpanString(ts, null, false, false));
            System.Console.WriteLine("\t " + StringUtilities.getTimeSpanString(ts, null, true, false));
            System.Console.WriteLine("\t " + StringUtilities.getTimeSpanString(ts, null, false, true));

            getCurrentTimezone();
            GetOlsonFilesMap();
            // Reads links from every file in the tzdata folder, then from the backward file alone.
            readLink(Path.Combine(LocalDirectory.ExecutablePathOnly, "tzdata"));
            readLink(Path.Combine(LocalDirectory.ExecutablePathOnly, "tzdata\\backward"));
            Directory.CreateDirectory(Path.Combine(LocalDirectory.ExecutablePathOnly, "nzoneinfo"));

            System.Console.WriteLine("Min int : " +ETCU.getTimeFromEpoch(int.MinValue));

            // all is true here, so zone rows with several ids keep all of them; such rows are
            // printed below.
            Dictionary<string, Dictionary<string,string>> unicodeWin32 = CreateUnicodeWin32Map(getUnicodePath(), true);

            Dictionary<string, ZoneInfoFile.ZoneInfoMetadata> zoneList = readZoneTab(getOlsonTimezonesPath());

            // winkeys gathers every zone id named by the Windows map or by zone.tab.
            Dictionary<string, string> winkeys = new Dictionary<string, string>();
            foreach(var val in unicodeWin32) {
                foreach(var vald in val.Value) {
                    var vals= vald.Value.Split(' ');
                    if (vals.Length > 1) {
                        Console.WriteLine(vald.Value);
                    }
                    foreach(string v in vals) {
                        if (!string.IsNullOrEmpty(v)) {
                            winkeys[v] = v;
                        }
                    }
                }
            }
            foreach(var val in zoneList.Values) {
                System.Console.WriteLine(val);
                winkeys[val.getName()] = val.getName() ;
            }

            // Switches the Olson path to the new folder, which clears the cached file map and
            // zone.tab, before listing continents and the Antarctica zones.
            setOlsonTimezonesPath(Path.Combine(LocalDirectory.ExecutablePathOnly, "nzoneinfo"));
            Dictionary<string, string> continents=getContinents(true);
            System.Console.WriteLine("\n\n--------Continents-----------");
            foreach(var v in continents) {
                System.Console.WriteLine(v.Key + " / " + v.Value);
            }
            Dictionary<string, string> tzs =getTimezones("Antarctica",null);
            System.Console.WriteLine("\n\n--------Timezones-----------");
            foreach(var v in tzs) {
                System.Console.WriteLine(v.Value);
            }
        }

        /// <summary>
        /// Copies windowsZones.xml, root.xml and one file per language from an LDML tree into a new
        /// folder; null langs uses six default languages. An existing result folder is first moved
        /// aside under a timestamped name, and File.Copy throws if any source file is missing.
        /// </summary>
        public static void createUnicodeStrippedDown(string unicodeDirToRead, string avelourUnicodeResultDir,string[] langs) {
            if (langs == null) {
                langs = new string[] { "en", "fr", "nl", "de", "es","it"};
            }
            if (Directory.Exists(avelourUnicodeResultDir)) {
                // The backup name has no folder part, so it is created under the current working
                // directory.
                Directory.Move(avelourUnicodeResultDir, "unicode.bak."+DateTime.Now.ToString("yyyyMMddHHmmss"));
            }
            Directory.CreateDirectory(avelourUnicodeResultDir);

            string name = "windowsZones.xml";
            File.Copy(Path.Combine(unicodeDirToRead, "common","supplemental",name), Path.Combine(avelourUnicodeResultDir, name));
            name = "root.xml";
            File.Copy(Path.Combine(unicodeDirToRead, "common", "main", name), Path.Combine(avelourUnicodeResultDir, name));

            foreach (string l in langs)  {
                name = l + ".xml";
                File.Copy(Path.Combine(unicodeDirToRead, "common", "main", name), Path.Combine(avelourUnicodeResultDir, name));
            }
        }


        /// <summary>
        /// Writes a reduced zoneinfo tree. It keeps only Etc zones and zones named by the Windows
        /// map or zone.tab, writes each through ZoneInfoFile.write with stripAt's epoch as cut-off,
        /// and records links.tab lines for source links and for zones whose written bytes match an
        /// earlier zone.
        /// </summary>
        public static void createTzStrippedAt(string tzToReadPath,string resultDirectory, string unicodeDir, int stripAtYear) {
            string tzDirToRead = tzToReadPath;
            string avelourDirRs = resultDirectory;
            // The cut-off is midnight on 1 January of stripAtYear.
            DateTime stripAt = new DateTime(stripAtYear,01,01,0,0,0);
            Dictionary<string, string> tzMap = CreateOlsonFilesMap(tzDirToRead);
            // Nothing is created when no zone files are found under the source folder.
            if (tzMap == null || tzMap.Count==0) {
                return;
            }
            Dictionary<string, string> tzlink = readLink(tzDirToRead);
            // Aliases from the backward file are never written to links.tab, either as source
            // links or as duplicates.
            Dictionary<string, string> tzbacklink = readLink(Path.Combine(tzDirToRead,"backward"));
            if (Directory.Exists(avelourDirRs)) {
                Directory.Move(avelourDirRs, "tzinfo.bak." + DateTime.Now.ToString("yyyyMMddHHmmss"));
            }
            if (!Directory.Exists(avelourDirRs)) {
                Directory.CreateDirectory(avelourDirRs);
            }
            // zone.tab is copied unchanged, and File.Copy throws if it is absent.
            File.Copy(Path.Combine(tzToReadPath,"zone.tab"),Path.Combine(avelourDirRs, "zone.tab"));
            Dictionary<string, Dictionary<string, string>> unicodeWin32 = CreateUnicodeWin32Map(unicodeDir, true);

            Dictionary<string, ZoneInfoFile.ZoneInfoMetadata> zoneList = readZoneTab(tzDirToRead);

            // winkeys is the set of zone names to keep, filled from the Windows map and from
            // zone.tab.
            Dictionary<string, string> winkeys = new Dictionary<string, string>();
            // Bytes already written, keyed by zone name, against which each new zone is compared.
            Dictionary<string, byte[]> bintzi = new Dictionary<string, byte[]>();
            foreach (var val in unicodeWin32) {
                foreach (var vald in val.Value) {
                    foreach (var v in vald.Value.Split(' ')) {
                        if (!string.IsNullOrEmpty(v)) {
                            winkeys[v] = v;
                        }
                    }
                }
            }
            foreach (var val in zoneList.Values) {
                winkeys[val.getName()] = val.getName();
            }
            // copied and linked only count files written and link lines added.
            int copied = 0;
            int linked = 0;
            using (StreamWriter linktab=new StreamWriter(Path.Combine(avelourDirRs,"links.tab"))){
                // One stream is reused for every zone and cleared by SetLength(0) before each
                // write.
                MemoryStream ms = new MemoryStream();
                foreach (KeyValuePair<string,string> val in tzMap) {
                    // Zones outside Etc that neither source names are dropped, and so are names
                    // containing a '.'.
                    if (!val.Key.StartsWith("Etc") && !winkeys.ContainsKey(val.Key)) {
                        Console.WriteLine(val.Key + " No more used");
                        continue;
                    } else if (val.Key.Contains(".")) continue;
                    string linkedTzName;
                    // A zone that is a link in the source gets no file of its own; it is recorded
                    // in links.tab unless it comes from backward.
                    if (tzlink.TryGetValue(val.Key, out linkedTzName)) {
                        if (!tzbacklink.ContainsKey(val.Key)) {
                            linktab.WriteLine("Link\t" + linkedTzName + "\t" + val.Key);
                            linked += 1;
                        }
                        continue;
                    }
                    ZoneInfoFile.ZoneInfoMetadata meta=null;
                    zoneList.TryGetValue(val.Key,out meta);
                    // Zones that getZoneInfoFile cannot load are skipped.
                    ZoneInfoFile zif = ZoneInfoFile.getZoneInfoFile(val.Value, meta);
                    if (zif != null) {
                        // The relative path keeps its leading separator, so appending it to the
                        // result folder yields the target file.
                        string fileToCopy = val.Value.Substring(tzDirToRead.Length);
                        // In tz naming Etc/GMT+n lies n hours behind UTC, so the sign is flipped.
                        // For "Etc/GMT+5", Substring(8) gives "5", the file becomes \Etc\UTC-5 and
                        // every period name becomes "UTC-5". Both prefixes have the same length,
                        // so one Substring serves both.
                        if (val.Key.StartsWith("Etc/GMT+") || val.Key.StartsWith("Etc/GMT-")) {
                            int v = int.Parse(val.Key.Substring("Etc/GMT+".Length));
                            fileToCopy = "\\Etc\\UTC" + (val.Key.StartsWith("Etc/GMT+") ? "-" : "+") + v.ToString();
                            for (int i = 0; i < zif.tz.Length; i++) {
                                zif.tz[i]._name = "UTC" + (val.Key.StartsWith("Etc/GMT+") ? "-" : "+") + v.ToString();
                            }
                        }
                        fileToCopy = avelourDirRs + fileToCopy;
                        Directory.CreateDirectory(Path.GetDirectoryName(fileToCopy));
                        ms.SetLength(0);
                        // The zone is written only into the stream, so its bytes can be compared
                        // before any file is created.
                        zif.write(ms, false, ETCU.getEpochFromTime(stripAt));
                        byte[] vala = ms.ToArray();
                       // A zone whose bytes equal any earlier zone's becomes a link to the first
                       // match found, and vala is set to null to mark it as linked.
                       foreach (KeyValuePair<string, byte[]> val2 in bintzi) {
                            if (!ByteUtilities.BytesAreDifferent(vala, val2.Value) && !tzbacklink.ContainsKey(val.Key)) {
                                linktab.WriteLine("Link\t" + val2.Key + "\t" + val.Key);
                                vala = null;
                                linked += 1;
                                break;
                            }
                        }
                        // Only zones with new content are written to disk and remembered for later
                        // comparisons.
                        if (vala != null) {
                            bintzi[val.Key] = vala;
                            File.WriteAllBytes(fileToCopy, vala);
                            copied += 1;
                            zif.getChangeAtUtcTime(ETCU.getEpochFromTime(DateTime.Now.ToUniversalTime()));
                        }
                    }
                }
            }
        }

    }

}

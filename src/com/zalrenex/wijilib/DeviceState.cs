/*
 * Holds what is known about one device and builds it up from command and reply pairs passed to
 * interpretDatas. Version replies fill the serial number, firmware and hardware-module fields.
 * Once the serial is known, a GET VERSION INFO reply picks an inner state that matches the device
 * type and reloads the language object. Later replies are parsed by that language, or split into
 * lines and passed to the inner state, and each command that yields values gets a timestamp.
 * Directory listings arrive through interpretDir, and static helpers turn an RSSI reading into a
 * signal level and image names.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.binary;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.wijilib.objects;

//       _\|/_
//       (o o)
// +----oOO-{_}-OOo------------------------------------------------------------+
// | Class DeviceState
// | Classe principale du produit
// | Regroupe le produit, ses attributs et ses états
// +----Oooo---------------------------------------------------------oooO----+
//      (   )   Oooo
// ------ \ ( ---(   )-------------------------------------( )------
//         \_)      )  /                                    (   )
//                 (_/                                        ) /
//                                                           (_/
namespace com.zalrenex.wijilib
{
    /// <summary>
    /// Classe principale du produit
    /// Regroupe le produit, ses attributs et ses états
    /// </summary>
    public class DeviceState : IState, IFirmwareState
    {
        //* Informations
        protected string           _sn;
        /// <summary>
        /// Raw FIRMWARE TYPE text; the Firmware* properties read it by position: the first 7
        /// characters as card version, characters 0-3 as PCB number, character 4 as major index,
        /// from 5 the minor index and from 8 the software type, with null, a space or 0 when the
        /// text is too short.
        /// </summary>
        protected string           _firmwareType;
        /// <summary>
        /// Integer part plus the digits after the dot divided by 100; see interpretVersionLine.
        /// </summary>
        protected decimal          _firmwareRevision;
        protected string           _firmwareRevisionExtra;
        protected string           _firmwareRevisionText;
        /// <summary>
        /// Stays at its default until a version line with a complete ", built" date is parsed.
        /// </summary>
        protected DateTime         _firmwareDate;
        /// <summary>
        /// Filled lazily by FirmwareSpecific or copied by setVersionInformations.
        /// </summary>
        protected string           _firmwareSpecific;

        /// <summary>
        /// Set only once board infos were found, so FirmwareSpecific retries while getBoardInfos
        /// returns null and never reads them again afterwards.
        /// </summary>
        protected bool             _hadSearchBoardInfos;

        /// <summary>
        /// Device-specific state, created by interpretDatas from the device type; most lookups here
        /// return empty defaults while it is null.
        /// </summary>
        private BaseState          _innerState;

        /// <summary>
        /// Number of data files for this serial in the last listing given to interpretDir.
        /// </summary>
        protected int              _dataFiles;

        /// <summary>
        /// True when that listing holds "-s.txt" or "base.txt".
        /// </summary>
        protected bool             _hasInfo;

        /// <summary>
        /// Latest listing given to interpretDir, whatever its depth.
        /// </summary>
        protected DirStruct        _dir;
        /// <summary>
        /// Set only through setLogFiles.
        /// </summary>
        protected DirStruct        _logDir;
        /// <summary>
        /// Last listing taken as complete: the root ".", one without a file system, or any listing
        /// when the language's directory interpreter reports no subdirectories.
        /// </summary>
        protected DirStruct        _lastFullDir;

        protected ILanguage        _language;

        /// <summary>
        /// Keyed by command text cut at its first "?", with the local time of the last reply that
        /// yielded values.
        /// </summary>
        private Dictionary<string, DateTime> _commandsLastTime = new Dictionary<string, DateTime>();


        /// <summary>
        /// This field and the module fields below are filled only from GET VERSION INFO lines, and
        /// setVersionInformations does not copy them.
        /// </summary>
        protected string _uid;
        protected string _bootLoader;
        protected string _flashModel;
        protected string _fileSystemModel;
        protected string _fileSystemRev;
        protected string _rfModel;
        protected string _rfRev;
        protected string _tcpStackModel;
        protected string _tcpStackRev;
        protected string _osModel;
        protected string _osRev;


        /// <summary>
        /// Sentinel readings: 0 marks a USB link, -200 no signal and -300 an unknown level;
        /// getRfLevel and getRfFormIcon compare against them with ==, so callers must pass these
        /// exact fields.
        /// </summary>
        static DeviceState()
        {
            RSSI_USB           =    0f;
            RSSI_NONE          = -200f;
            RSSI_UNKNOW        = -300f;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceState() { }


        public string UID                      { get { return _uid; } }

        public string BootLoader               { get { return _bootLoader; } }

        public string FlashModel               { get { return _flashModel; } }

        public string FileSystemModel          { get { return _fileSystemModel; } }

        public string FileSystemRev            { get { return _fileSystemRev; } }

        public string RfModel                  { get { return _rfModel; } }

        public string RfRev                    { get { return _rfRev; } }

        public string TcpStackModel            { get { return _tcpStackModel; } }

        public string TcpStakRev               { get { return _tcpStackRev; } }

        public string OsModel                  { get { return _osModel; } }

        public string OsRev                    { get { return _osRev; } }

        public ILanguage Language
        {
            get
            {
                // Fetched once from LanguageFactory and cached; if the factory returns null, the
                // next read asks again.
                return (_language == null) ? _language = LanguageFactory.instance.getLanguage(this) : _language;
            }
        }



        //@{
        public static readonly float RSSI_USB;


        public static readonly float RSSI_NONE;


        public static readonly float RSSI_UNKNOW;
        //@}



        public static int getRfLevel(float rssiLevel)
        {
            // Bands are tested from weakest upward and the first match wins: -80 gives 1, -70
            // gives 2, -60 gives 3, -45 gives 4 and -30 gives 5; RSSI_NONE (-200) gives 1, since
            // only readings at or below RSSI_UNKNOW give 0.
            if (rssiLevel <= RSSI_UNKNOW)
                return 0;
            if (rssiLevel < -75)
                return 1;
            if (rssiLevel < -65)
                return 2;
            if (rssiLevel < -50)
                return 3;
            if (rssiLevel < -40)
                return 4;
            if (rssiLevel < -20)
                return 5;
            // Only readings of -20 or more reach here; exactly RSSI_USB (0) gives 7, and any other
            // value such as -10 or 5 gives 6.
            if (rssiLevel == RSSI_USB)
                return 7;
            return 6;
        }

        public static string getRfImage(float rssiLevel)
        {
            // For example, -60 maps to level 3 and gives "Wf_gauge3.bmp"; the levels run from 0 to
            // 7.
            return "Wf_gauge" + getRfLevel(rssiLevel) + ".bmp";
        }


        public static string getRfFormIcon(float rssiLevel)
        {
            // The exact sentinels are checked before any level mapping, and the value 1000 is its
            // own marker that gives the connected icon.
            if (rssiLevel == RSSI_UNKNOW)
                return "signal_none.png";
            else if (rssiLevel == 1000)
                return "signal_connected.png";

            if (rssiLevel == RSSI_USB)
                return "signal_usb.png";

            // Otherwise the index is the level minus one, so -60 (level 3) gives "signal_2" and
            // -30 (level 5) gives "signal_4".
            return "signal_" + (getRfLevel(rssiLevel) - 1);
        }



        /// <summary>
        /// Référence à l'objet décrivant l'état du produit
        /// </summary>
        public BaseState InnerState
        {
            get { return _innerState; }
            // Only code in this assembly may swap the inner state; interpretDatas and
            // setVersionInformations also set the field directly.
            internal set { _innerState = value; }
        }



        /// <summary>
        /// Retourne le type de carte électronique
        /// </summary>
        public string FirmwareCardVersion         { get { return ((_firmwareType != null) && (_firmwareType.Length >= 7)) ? _firmwareType.Substring(0, 7) : null; } }





        /// <summary>
        /// Retourne le type de carte électronique
        /// </summary>
        public int FirmwareCardVersionInt => FirmwareInfo.getFirmwareCardVersionInt(FirmwareCardVersion);

        /// <summary>
        /// Retourne le type de carte électronique
        /// </summary>
        public int FirmwareTypePCBNum             { get { return (_firmwareType != null) && (_firmwareType.Length >= 4) ? Utilities.getIntValue(_firmwareType, 0, 4) ?? 0 : 0; } }

        /// <summary>
        /// Retourne le type de carte électronique
        /// </summary>
        public char FirmwareTypePCBMajorIndice    { get { return (_firmwareType != null) && (_firmwareType.Length >= 5) ? _firmwareType[4] : ' '; } }

        /// <summary>
        /// Retourne le type de carte électronique
        /// </summary>
        public int FirmwareTypePCBMinorIndice     { get { return (_firmwareType != null) && (_firmwareType.Length >= 7) ? Utilities.getIntValue(_firmwareType, 5, 2) ?? 0 : 0; } }

        /// <summary>
        /// Retourne le type de logiciel du firmware
        /// </summary>
        public int FirmwareSoftwareType          { get { return (_firmwareType != null) && (_firmwareType.Length > 8) ? Utilities.getIntValue(_firmwareType, 8, 2) ?? 0 : 0; } }

        /// <summary>
        /// Retourne la version du firmware (n° de la fw)
        /// </summary>
        public decimal FirmwareRevision           { get { return _firmwareRevision; } }

        /// <summary>
        /// Retourne la version du firmware en texte
        /// </summary>
        public string FirmwareRevisionText       { get { return _firmwareRevisionText; } }

        /// <summary>
        /// Retourne une information supplémentaire sur la version du firmware
        /// </summary>
        public string FirmwareRevisionExtra      { get { return _firmwareRevisionExtra; } }

        /// <summary>
        /// Retourne la date du firmware (sortie de la fw)
        /// </summary>
        public DateTime FirmwareRevisionDate      { get { return _firmwareDate; } }

        public string FirmwareSpecific
        {
            get
            {
                // getBoardInfos goes through the inner state, so nothing is cached before
                // interpretDatas or setVersionInformations has created one.
                if (!_hadSearchBoardInfos)
                {
                    if (getBoardInfos() != null)
                    {
                        _hadSearchBoardInfos = true;
                        _firmwareSpecific = getBoardInfos().getFirmwareSpecific();
                    }
                }

                return _firmwareSpecific;
            }
        }


        /// <summary>
        /// Retourne le numéro de série du produit
        /// </summary>
        public string SerialNumber                { get { return _sn; } }

        /// <summary>
        /// Retourne le type de produit
        /// </summary>
        public string DeviceType                  { get { return (_sn == null) || (_sn.Length < 7) ? string.Empty : _sn.Substring(0, 7); } }

        /// <summary>
        /// Retourne le numéro de produit unique
        /// </summary>
        public int DeviceIndice           { get { return (_sn == null) || (_sn.Length < 8) ? -1 : (Utilities.getIntValue(_sn, 8, 8) ?? -1); } }

        /// <summary>
        /// Maître BR
        /// </summary>
        public bool CanBridge                     { get { return DeviceInformations.isAccessPoint(DeviceType) || DeviceInformations.isBridgeBox(DeviceType) || DeviceInformations.isV3(DeviceType); } }

        /// <summary>
        /// Maître central
        /// </summary>
        public bool CanLink                       { get { return DeviceInformations.isAccessPoint(DeviceType); } }

        /// <summary>
        /// Fixed at 1 for every device state.
        /// </summary>
        public int LanguageDialect                   { get { return 1; } }

        /// <summary>
        /// précise la date à laquelle une commande à déjà été envoyée
        /// </summary>
        /// <param name="command">Commande envoyée</param>
        /// <returns>La date à laquelle la commande à été envoyée</returns>
        public DateTime getCommandLastTime(string command)
        {
            // Returns DateTime.MaxValue for a command never recorded; pass the command without its
            // "?" part, because addCommandTime stores keys in that form.
            return _commandsLastTime.TryGetValue(command, out DateTime val) ? val : DateTime.MaxValue;
        }

        protected void addCommandTime(string command)
        {
            // Only a "?" after the first character cuts the key, so "GET CONFIG?X" is stored as
            // "GET CONFIG" while a command starting with "?" is kept whole; command must not be
            // null.
            int n = command.IndexOf("?");
            if (n > 0)
                command = command.Substring(0, n);

            // Overwrites any earlier time, so only the latest success per command is kept.
            _commandsLastTime[command] = DateTime.Now;
        }

        /// <summary>
        /// Retourne
        /// *  0 si aucune information interprétée
        /// *  1 si la commande a déjà été traitée dans ce contexte
        /// * -1 si il y a une erreur
        /// </summary>
        /// <param name="command">Commande envoyée</param>
        /// <param name="value">Réponse reçue</param>
        public virtual int interpretDatas(string command, string value)
        {
            // A null or empty reply is never interpreted and returns 0 without touching the
            // timestamps.
            if (value != null)
            {
                if (value.Length != 0)
                {
                    // Extracteur du langage
                    ILanguage language = Language;
                    // The language path needs both a language and an inner state; on the first GET
                    // VERSION INFO reply the inner state is still null, so that reply goes to the
                    // line parser below.
                    if ((language != null) && (_innerState != null))
                    {
                        List<KeyValuePair<string, object>> vals = null;
                        
                        // Utilisation de l'interpreteur du langage pour la configuration
                        if (command.StartsWith("GET CONFIG", StringComparison.OrdinalIgnoreCase))
                            vals = _language.interpretConfig(value, command);

                        // Interpretation de l'information de version de base
                        else if (command.StartsWith("GET VERSION", StringComparison.OrdinalIgnoreCase) && (_innerState is BridgeBoxState))
                        {
                            // Any command starting with GET VERSION, GET VERSION INFO included, is
                            // first offered to a bridge box's database version parser; only when
                            // it declines does the reply fall through to line parsing.
                            if ((_innerState as BridgeBoxState).interpretDbVersion(value))
                            {
                                addCommandTime(command);
                                return 1;
                            }
                        }
                        // Utilisation de l'interpreteur du langage pour les espaces disques
                        else if (command.StartsWith("GET DISKFREE", StringComparison.OrdinalIgnoreCase))
                            vals = _language.interpretDiskFree(value);

                        // Utilisation de l'interpreteur du langage pour les points de montage
                        else if (command.StartsWith("GET MOUNT", StringComparison.OrdinalIgnoreCase))
                            vals = _language.interpretMount(value);

                        // Utilisation de l'interpreteur du langage pour les diagnostics
                        // (the box's SMS diagnosis too, under the language's own command)
                        else if (command.Contains("NUMBER OF TRIGGERS") || command.Contains("TOTAL TEMP") || command.Contains("GET DIAG") || command.Contains("WIJIDIAG GET") || command == language.getCommand(Commands.Get_SmsDiag))
                            vals = _language.interpretDiag(value, command);

                        // Utilisation de l'interpreteur du langage pour le niveau de batterie
                        else if (command.Contains("CONDIT HEALTH"))
                            vals = _language.interpretBatteryPercentage(value);


                        // A non-null list ends the work here and returns its count, even when the
                        // count is 0, so line parsing is skipped for every command the language
                        // handled.
                        if (vals != null)
                        {
                            _innerState.treatValues(vals);
                            if (vals.Count > 0)
                                addCommandTime(command);

                            return vals.Count;
                        }
                    }


                    // Each key and value pair from the reply is interpreted with its index, and n
                    // sums the counts of lines that were understood.
                    List<KeyValuePair<string, string>> list = Utilities.treatCommandResult(command, value);
                    int n = 0;
                    for (int i = 0; i < list.Count; i++)
                        n += interpretCommandLine(command, list[i], i);

                    // The inner state is chosen only after the lines have been parsed, so the
                    // serial just read from this reply decides the device type.
                    if (_sn != null)
                    {
                        if (command.StartsWith("GET VERSION INFO", StringComparison.OrdinalIgnoreCase))
                        {
                            // An existing inner state is kept; data loggers and stand-alone
                            // overflow devices share the level sensor state, and unknown types
                            // fall back to the RF state.
                            if (_innerState == null)
                            {
                                if (DeviceInformations.isTempSensor(DeviceType))
                                    _innerState = new TempSensorState(this);
                                else if (DeviceInformations.isAccessPoint(DeviceType))
                                    _innerState = new AccessPointState(this);
                                else if (DeviceInformations.isBridgeBox(DeviceType))
                                    _innerState = new BridgeBoxState(this);
                                else if (DeviceInformations.isLevelSensor(DeviceType))
                                    _innerState = new LevelSensorState(this);
                                else if (DeviceInformations.isDataLogger(DeviceType))
                                    _innerState = new LevelSensorState(this);
                                else if (DeviceInformations.isStandAloneOverflow(DeviceType))
                                    _innerState = new LevelSensorState(this);
                                else if (DeviceInformations.isCentral(DeviceType))
                                    _innerState = new BaseState(this);
                                else
                                    _innerState = new BaseRFState(this);
                            }

                            // Reloaded on every version reply, because the serial and firmware
                            // type that the factory reads may have changed.
                            _language = LanguageFactory.instance.getLanguage(this);
                        }
                    }

                    if (n > 0)
                        addCommandTime(command);

                    return n;
                }
            }

            return 0;
        }

        /// <param name="command">Commande envoyée</param>
        /// <param name="val">Ligne de résultat</param>
        /// <param name="n">Numéro de ligne</param>
        public virtual int interpretCommandLine(string command, KeyValuePair<string, string> val, int n)
        {
            // Version lines are always handled by this class and are never passed to the inner
            // state.
            if (command.StartsWith("GET VERSION INFO", StringComparison.OrdinalIgnoreCase))
                return interpretVersionLine(val);

            if (_innerState != null)
                return _innerState.interpretCommandLine(command, val, n);


            return 0;
        }

        /// <param name="val">Ligne de résultat</param>
        public virtual int interpretVersionLine(KeyValuePair<string, string> val)
        {
            // Keys are matched by prefix; the first three are compared case-sensitively and the
            // rest ignore case.
            if (string.IsNullOrEmpty(val.Value))
                return 0;

            // Numéro de série
            if (val.Key.IndexOf("SERIAL NUMBER", StringComparison.Ordinal) == 0)
            {
                _sn = val.Value;
                return 1;
            }

            // Firmware specificité
            if (val.Key.IndexOf("FIRMWARE TYPE", StringComparison.Ordinal) == 0)
            {
                _firmwareType = val.Value;
                return 1;
            }

            // Révision de firmware
            if (val.Key.IndexOf("FIRMWARE VERSION", StringComparison.Ordinal) == 0)
            {
                int n;
                // If the text has no readable number, the branch falls through to return 0, and
                // the else-if chain below is not tried because this key already matched.
                decimal? ver = Utilities.getIntValue(val.Value);
                if (ver != null)
                {
                    n = val.Value.IndexOf('.');
                    if (n > 0)
                    {
                        // The digits after the dot are always taken as hundredths: if getIntValue
                        // reads 2 and then 15 from "2.15", the revision is 2 + 15/100 = 2.15, and
                        // "2.5" would give 2.05.
                        decimal? after = Utilities.getIntValue(val.Value, n + 1, val.Value.Length);
                        if (after != null)
                            ver += (decimal)after / 100;
                    }

                    _firmwareRevision = (decimal)ver;
                    _firmwareRevisionText = val.Value.Trim();

                    n = val.Value.IndexOf(", built");
                    if (n >= 0)
                    {
                        // The date and extra label are parsed only when at least 18 characters
                        // follow the start of ", built"; otherwise the revision text stays the
                        // whole trimmed value.
                        if (val.Value.Length > n + 17)
                        {
                            // Year, month and day are read at fixed offsets after ", built": the
                            // text must look like ", built YYYY MM DD" with one separator between
                            // fields. Any missing part leaves the previous firmware date
                            // unchanged.
                            int? year = Utilities.getIntValue(val.Value, n + 8, val.Value.Length);
                            int? month = Utilities.getIntValue(val.Value, n + 13, val.Value.Length);
                            int? day = Utilities.getIntValue(val.Value, n + 16, val.Value.Length);

                            // new DateTime throws ArgumentOutOfRangeException if the parsed month
                            // or day is out of range.
                            if (year != null && month != null && day != null)
                                _firmwareDate = new DateTime((int)year, (int)month, (int)day);

                            int o = val.Value.IndexOf(" for ", n);
                            // Text between the build date (from n+18) and " for " is kept as an
                            // extra revision label and appended to the revision text; when " for "
                            // is absent or directly follows the date, the text is cut back to what
                            // precedes ", built".
                            if (o > n + 18)
                            {
                                // For example, a value "2.15, built YYYY MM DD rc1 for X" has n =
                                // 4, so the extra label is "rc1" and the text becomes "2.15 rc1".
                                _firmwareRevisionExtra = (val.Value.Substring(n + 18, o - n - 18)).Trim();
                                _firmwareRevisionText = val.Value.Substring(0, n).Trim() + " " + _firmwareRevisionExtra;
                            }
                            else
                                _firmwareRevisionText = val.Value.Substring(0, n).Trim();
                        }
                    }

                    return 1;
                }
            }

            else if (val.Key.IndexOf("UID", StringComparison.Ordinal) == 0)
            {
                _uid = val.Value;
                return 1;
            }

            else if (val.Key.IndexOf("BOOTLOADER", StringComparison.OrdinalIgnoreCase) == 0)
            {
                _bootLoader = val.Value;
                return 1;
            }

            else if (val.Key.IndexOf("FLASH", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The flash model is stored, but this branch does not return 1, so the line is not
                // added to the count.
                _flashModel = val.Value;
            }

            else if (val.Key.IndexOf("FILESYSTEM", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // With at least two words, the first is the model and the second the revision; a
                // single word becomes the revision, and the model gets a placeholder label.
                string[] parts = val.Value.Split(' ');
                _fileSystemModel = parts.Length >= 2 ? parts[0] : "NO FILESYSTEM";
                if (parts.Length > 0)
                    _fileSystemRev = parts.Length >= 2 ? parts[1] : parts[0];
                return 1;
            }

            else if (val.Key.IndexOf("NO FILESYSTEM", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Reached only for keys starting with "NO FILESYSTEM", since those do not start
                // with "FILESYSTEM".
                string[] parts = val.Value.Split(' ');
                _fileSystemModel = "NO FILESYSTEM";
                _fileSystemRev = parts.Length >= 1 ? parts[0] : null;
                return 1;
            }

            else if (val.Key.IndexOf("RF", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Same split rule as the file-system line, here with "NO RF" as the placeholder
                // model.
                string[] parts = val.Value.Split(' ');
                _rfModel = parts.Length >= 2 ? parts[0] : "NO RF";
                if (parts.Length > 0)
                    _rfRev = parts.Length >= 2 ? parts[1] : parts[0];
                return 1;
            }

            else if (val.Key.IndexOf("NO RF", StringComparison.OrdinalIgnoreCase) == 0)
            {
                string[] parts = val.Value.Split(' ');
                _rfModel = "NO RF";
                _rfRev = parts.Length >= 1 ? parts[0] : null;
                return 1;
            }

            else if (val.Key.IndexOf("TCP STACK", StringComparison.OrdinalIgnoreCase) == 0)
            {
                string[] parts = val.Value.Split(' ');
                _tcpStackModel = parts.Length >= 2 ? parts[0] : "NO TCP STACK";
                if (parts.Length > 0)
                    _tcpStackRev = parts.Length >= 2 ? parts[1] : parts[0];
                return 1;
            }

            else if (val.Key.IndexOf("APPLICATION", StringComparison.OrdinalIgnoreCase) == 0)
            {
                string[] parts = val.Value.Split(' ');
                // Same split rule; a one-word value gets a default OS model label.
                _osModel = parts.Length >= 2 ? parts[0] : "Generic WideBox";
                if (parts.Length > 0)
                    _osRev = parts.Length >= 2 ? parts[1] : parts[0];
                return 1;
            }

            // Unknown keys, and the flash line, count as not interpreted.
            return 0;
        }

        /// <summary>
        /// Copie les informations de version dans un autre état
        /// </summary>
        public void setVersionInformations(DeviceState other)
        {
            // Only the firmware fields and the serial are copied; the hardware module fields,
            // directories and timestamps stay as they are on the target.
            other._firmwareDate           = _firmwareDate;
            other._firmwareRevision       = _firmwareRevision;
            other._firmwareRevisionExtra  = _firmwareRevisionExtra;
            other._firmwareRevisionText   = _firmwareRevisionText;
            other._firmwareType           = _firmwareType;
            // Read through the property, so this may trigger the lazy board lookup on the source
            // first.
            other._firmwareSpecific       = FirmwareSpecific;
            other._sn                     = _sn;

            if (_innerState != null)
            {
                // The target gets its own inner state from getNew, and its language is reloaded
                // for it; with no source inner state, the target keeps its own state and language.
                other._innerState = _innerState.getNew(other);

                // Languages
                other._language = LanguageFactory.instance.getLanguage(other);
            }
        }





        public int DataFilesNumber   { get { return _dataFiles; } }

        public bool HasInfoFile   { get { return _hasInfo; } }

        /// <summary>
        /// Reads the listing stored by interpretDir, so it needs one to have been given first.
        /// </summary>
        public bool HasFileSystem   { get { return _dir.hasFileSystem; } }



        public virtual int interpretDir(DirStruct dir)
        {
            // Stored before the checks, so getDir always returns the latest listing even when
            // _lastFullDir keeps an older one.
            _dir = dir;
            // For a subdirectory with a file system, the check below uses _language directly, so a
            // language must already be loaded through Language or a version reply.
            if ((dir._directory == ".") || !dir.hasFileSystem)
                    _lastFullDir = dir;
            else if (!_language.getDirectoryInterpreter().hasDirectories())
                _lastFullDir = dir;

            // Data files are counted for this device's serial, so the count depends on a version
            // reply having set _sn.
            _dataFiles = dir.GetDataFiles(_sn).Count;
            _hasInfo = dir.Exists("-s.txt") || dir.Exists("base.txt");

            // Always returns 2, whatever the listing contained.
            return 2;
        }

        /// <summary>
        /// retourne l'objet contenant le système de fichier
        /// </summary>
        public DirStruct getDir()
        {
            return _dir;
        }

        public DirStruct getLastFullDir()
        {
            return _lastFullDir;
        }

        public string[] getInputTypes()
        {
            // These lookups go to the inner state and return an empty array, null or 0 while it is
            // not created.
            return (_innerState == null) ? new string[0] : _innerState.getInputTypes();
        }

        /// <summary>
        /// Retourne l'état des cartes électroniques
        /// </summary>
        public DeviceBoards getBoardInfos()
        {
            return (_innerState == null) ? null : _innerState.getBoardInfos();
        }

        /// <summary>
        /// Retourne le nombre de canaux d'un type de capteur
        /// </summary>
        public int getInputTypeChannels(string dt)
        {
            return (_innerState == null) ? 0 : _innerState.getInputTypeChannels(dt);
        }

        public DirStruct getLogDir()
        {
            return _logDir;
        }


        /// <summary>
        /// Only code in this assembly sets the log listing; getLogDir returns null until then.
        /// </summary>
        internal void setLogFiles(DirStruct logDir)
        {
            _logDir = logDir;
        }
    }
}

/*
 * Describes a fixed table of simulated logger models and turns a model, mother board version and
 * modem choice into the display name, hardware UID and full description UID of a virtual logger.
 * Firmware text comes from the application's firmware list when one can be reached, through a
 * minimal IFirmwareState built for the lookup, and otherwise from the constants here.
 * GetQuickMenuEntries walks the table in three sections split by separator entries and gives each
 * generated entry the next serial number, while BuildEntry builds one entry for an explicit
 * choice. BuildEntry and the Build methods never run SupportsBoard or SupportsModem themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.zalrenex.wijilib;

namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// Logger model known by the virtual logger catalog.
    /// </summary>
    public class VirtualLoggerModel
    {
        /// <summary>
        /// Key matched exactly, case included, by GetModel.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Base name that BuildDisplayName rewrites: a trailing "V4" becomes "V3" on V3 boards, and
        /// "+" is added on V4Plus when the model also supports V4.
        /// </summary>
        public string DisplayName { get; set; }
        /// <summary>
        /// Shown in parentheses only when no modem is chosen. An empty description leaves the name
        /// bare.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Used for every board except V3, where ResolveIjTypePrefix and GetDeviceType substitute
        /// the IJA0101 type.
        /// </summary>
        public string IjTypePrefix { get; set; }
        public MotherBoardVersion[] SupportedBoards { get; set; }
        public ModemType[] SupportedModems { get; set; }
        /// <summary>
        /// Fallback firmware only for V4 boards, because GetDefaultFirmware returns FwV3 or
        /// FwV4Plus for the other two boards before reaching this value.
        /// </summary>
        public string DefaultFirmware { get; set; }
        /// <summary>
        /// Inserted after "&amp;" in non-V3 hardware UIDs. BuildDisplayName also compares it with
        /// "3992375" to add "(4xDI)" to modem variants.
        /// </summary>
        public string V4OptionMask { get; set; }
        /// <summary>
        /// Appended after the option mask in non-V3 UIDs. Null is treated as empty.
        /// </summary>
        public string V4ExtraCards { get; set; }
        /// <summary>
        /// Required for V3 UIDs: BuildHardwareUid throws InvalidOperationException on V3 when this
        /// is null or empty.
        /// </summary>
        public string V3BoardUid { get; set; }
        /// <summary>
        /// A value starting with "blue" puts the model in the first quick-menu section.
        /// </summary>
        public string Group { get; set; }
        public bool ShowInQuickMenu { get; set; } = true;
    }

    /// <summary>
    /// One generated logger, or a separator row. Separator entries set only IsSeparator, so every
    /// other property keeps its default and Model is null.
    /// </summary>
    public class VirtualLoggerEntry
    {
        public VirtualLoggerModel Model { get; set; }
        public MotherBoardVersion Board { get; set; }
        public ModemType Modem { get; set; }
        public string DisplayName { get; set; }
        public string HardwareUid { get; set; }
        public string FullDescUid { get; set; }
        public string Group { get; set; }
        public bool IsSeparator { get; set; }
    }

    /// <summary>
    /// Virtual logger capabilities, default firmware, IJA0101/IJA0102 UIDs and virtual display names.
    /// </summary>
    public static class VirtualLoggerCatalog
    {
        /// <summary>
        /// Fallback firmware texts, used only when the firmware list yields no revision. FwV4Blue
        /// is referenced only by the BLUE models' DefaultFirmware.
        /// </summary>
        public const string FwV4 = "23.12";
        public const string FwV4Blue = "22.12";
        public const string FwV4Plus = "25.02";
        public const string FwV3 = "20.8";

        /// <summary>
        /// Peripheral segments that GetModemSuffix appends to a hardware UID.
        /// </summary>
        public const string PeriphLte = "+0130X02";
        public const string PeriphLora = "+0132X01";
        public const string PeriphGsm = "+0086X03&1";

        /// <summary>
        /// Table order fixes the order of quick-menu entries and decides which model GetModel
        /// returns. The models have public setters, so any change made through GetModels affects
        /// every later call.
        /// </summary>
        private static readonly VirtualLoggerModel[] Models = new VirtualLoggerModel[]
        {
            new VirtualLoggerModel
            {
                Id = "blue_2di",
                DisplayName = "BLUE",
                Description = "Modbus RS485 + 2x4-20mA + 2xDI",
                IjTypePrefix = "IJH0102-",
                SupportedBoards = new[] { MotherBoardVersion.V4, MotherBoardVersion.V4Plus },
                SupportedModems = new[] { ModemType.None, ModemType.LTE, ModemType.Lora },
                DefaultFirmware = FwV4Blue,
                V4OptionMask = "846647",
                Group = "blue"
            },
            new VirtualLoggerModel
            {
                Id = "blue_4di",
                DisplayName = "BLUE",
                Description = "Modbus RS485 + 2x4-20mA + 4xDI",
                IjTypePrefix = "IJH0102-",
                SupportedBoards = new[] { MotherBoardVersion.V4, MotherBoardVersion.V4Plus },
                SupportedModems = new[] { ModemType.None, ModemType.LTE, ModemType.Lora },
                DefaultFirmware = FwV4Blue,
                V4OptionMask = "3992375",
                Group = "blue_4di"
            },
            new VirtualLoggerModel
            {
                Id = "log03v4",
                DisplayName = "LOG03V4",
                Description = "2x4-20mA + 2xDI",
                IjTypePrefix = "IJA0102-",
                SupportedBoards = new[] { MotherBoardVersion.V3, MotherBoardVersion.V4, MotherBoardVersion.V4Plus },
                SupportedModems = new[] { ModemType.None, ModemType.LTE, ModemType.Lora, ModemType.Gsm },
                DefaultFirmware = FwV4,
                V4OptionMask = "8323127",
                V3BoardUid = "+0073X01&3+0096X01&3695",
                Group = "v4"
            },
            new VirtualLoggerModel
            {
                Id = "log04v4",
                DisplayName = "LOG04V4",
                Description = "Modbus RS485 + 2xDI",
                IjTypePrefix = "IJA0102-",
                SupportedBoards = new[] { MotherBoardVersion.V3, MotherBoardVersion.V4, MotherBoardVersion.V4Plus },
                SupportedModems = new[] { ModemType.None, ModemType.LTE, ModemType.Lora },
                DefaultFirmware = FwV4,
                V4OptionMask = "60215",
                V3BoardUid = "+0073X01&3+0096X01&3615",
                Group = "v4"
            },
            new VirtualLoggerModel
            {
                Id = "log09v4",
                DisplayName = "LOG09V4",
                Description = "Modbus RS485 + 2x4-20mA",
                IjTypePrefix = "IJA0102-",
                SupportedBoards = new[] { MotherBoardVersion.V3, MotherBoardVersion.V4, MotherBoardVersion.V4Plus },
                SupportedModems = new[] { ModemType.None, ModemType.LTE, ModemType.Lora },
                DefaultFirmware = FwV4,
                V4OptionMask = "822071",
                V3BoardUid = "+0073X01&3+0096X01&2111",
                Group = "v4"
            },
            new VirtualLoggerModel
            {
                Id = "lnr06v4",
                DisplayName = "LNR06V4",
                Description = "Modbus RS485 + 2xDI",
                IjTypePrefix = "IJA0102-",
                SupportedBoards = new[] { MotherBoardVersion.V4, MotherBoardVersion.V4Plus },
                SupportedModems = new[] { ModemType.None, ModemType.LTE, ModemType.Lora },
                DefaultFirmware = FwV4,
                V4OptionMask = "60279",
                V4ExtraCards = "+0142X01&3",
                Group = "v4"
            },
            new VirtualLoggerModel
            {
                Id = "lnr420",
                DisplayName = "LNR06V4-12P",
                Description = "Modbus RS485 + 2x 4-20mA + 4xDI",
                IjTypePrefix = "IJA0102-",
                SupportedBoards = new[] { MotherBoardVersion.V4Plus },
                SupportedModems = new[] { ModemType.None, ModemType.LTE, ModemType.Lora },
                DefaultFirmware = FwV4Plus,
                V4OptionMask = "3992439",
                V4ExtraCards = "+0142X01&3",
                Group = "v4",
                ShowInQuickMenu = false
            },
            new VirtualLoggerModel
            {
                Id = "lnu06v4",
                DisplayName = "LNU06V4",
                Description = "Modbus RS485 + 2xDI",
                IjTypePrefix = "IJA0102-",
                SupportedBoards = new[] { MotherBoardVersion.V3, MotherBoardVersion.V4, MotherBoardVersion.V4Plus },
                SupportedModems = new[] { ModemType.None, ModemType.LTE, ModemType.Lora, ModemType.Gsm },
                DefaultFirmware = FwV4,
                V4OptionMask = "60407",
                V3BoardUid = "+0073X01&3+0082X14&255",
                Group = "v4"
            },
            new VirtualLoggerModel
            {
                Id = "cnu06v4",
                DisplayName = "CNU06V4",
                Description = "Modbus RS485 + sortie 4-20mA + 1xDI",
                IjTypePrefix = "IJA0102-",
                SupportedBoards = new[] { MotherBoardVersion.V4, MotherBoardVersion.V4Plus },
                SupportedModems = new[] { ModemType.None },
                DefaultFirmware = FwV4,
                V4OptionMask = "4238583",
                Group = "v4"
            },
            new VirtualLoggerModel
            {
                Id = "logazv4",
                DisplayName = "LOGAZV4",
                Description = "",
                IjTypePrefix = "IJA0102-",
                SupportedBoards = new[] { MotherBoardVersion.V4, MotherBoardVersion.V4Plus },
                SupportedModems = new[] { ModemType.None, ModemType.LTE },
                DefaultFirmware = FwV4,
                V4OptionMask = "7",
                V4ExtraCards = "+0116X01&1",
                Group = "v4"
            },
            new VirtualLoggerModel
            {
                Id = "logazprov4",
                DisplayName = "LOGAZPROV4",
                Description = "Modbus RS485 + sortie 4-20mA + 1xDI",
                IjTypePrefix = "IJA0102-",
                SupportedBoards = new[] { MotherBoardVersion.V4, MotherBoardVersion.V4Plus },
                SupportedModems = new[] { ModemType.None },
                DefaultFirmware = FwV4,
                V4OptionMask = "4238391",
                V4ExtraCards = "+0116X01&1",
                Group = "v4"
            },
            new VirtualLoggerModel
            {
                Id = "log08v3",
                DisplayName = "LOG08V3",
                Description = "Modbus RS485 + 2xDI comptage",
                IjTypePrefix = "IJA0101-",
                SupportedBoards = new[] { MotherBoardVersion.V3 },
                SupportedModems = new[] { ModemType.None },
                DefaultFirmware = FwV3,
                V3BoardUid = "+0073X01&3+0099X01&6681",
                Group = "v3"
            }
        };

        /// <summary>
        /// Carries only the device type, card version, software type and revision that the firmware
        /// lookup needs. The other members return null or DateTime.MinValue.
        /// </summary>
        private sealed class VirtualLoggerFirmwareState : IFirmwareState
        {
            public VirtualLoggerFirmwareState(string deviceType, string firmwareCardVersion, int firmwareSoftwareType, decimal firmwareRevision)
            {
                DeviceType = deviceType;
                FirmwareCardVersion = firmwareCardVersion;
                FirmwareSoftwareType = firmwareSoftwareType;
                FirmwareRevision = firmwareRevision;
            }

            public string FirmwareCardVersion { get; }
            /// <summary>
            /// Computed on each read from FirmwareCardVersion by the external FirmwareInfo helper.
            /// </summary>
            public int FirmwareCardVersionInt => com.zalrenex.binary.FirmwareInfo.getFirmwareCardVersionInt(FirmwareCardVersion);
            public int FirmwareSoftwareType { get; }
            public decimal FirmwareRevision { get; }
            public string FirmwareRevisionExtra => null;
            public DateTime FirmwareRevisionDate => DateTime.MinValue;
            public string DeviceType { get; }
            public string FirmwareSpecific => null;
        }

        public static IReadOnlyList<VirtualLoggerModel> GetModels()
        {
            // Returns the backing array itself as a read-only list, not a copy.
            return Models;
        }

        public static VirtualLoggerModel GetModel(string id)
        {
            // Returns null when no Id matches. A null id also yields null unless a model has a
            // null Id.
            return Models.FirstOrDefault(m => m.Id == id);
        }

        /// <summary>
        /// ModemType.None, or any value not listed, adds nothing to the UID.
        /// </summary>
        public static string GetModemSuffix(ModemType modem)
        {
            switch (modem)
            {
                case ModemType.LTE: return PeriphLte;
                case ModemType.Lora: return PeriphLora;
                case ModemType.Gsm: return PeriphGsm;
                default: return "";
            }
        }

        /// <summary>
        /// Suffixes for the display name. For example, a LoRa modem on LOG04V4 gives "LOG04V4-LP1".
        /// </summary>
        public static string GetModemDisplaySuffix(ModemType modem)
        {
            switch (modem)
            {
                case ModemType.LTE: return "-LTE";
                case ModemType.Lora: return "-LP1";
                case ModemType.Gsm: return "-GSM";
                default: return "";
            }
        }

        /// <summary>
        /// V3 has no prefix here because V3 UIDs start with the model's own V3BoardUid instead.
        /// </summary>
        public static string GetBoardUidPrefix(MotherBoardVersion board)
        {
            switch (board)
            {
                case MotherBoardVersion.V4: return "+0129X01";
                case MotherBoardVersion.V4Plus: return "+0129X02";
                default: return null;
            }
        }

        /// <summary>
        /// Card versions used by firmware lookup/revision APIs.
        /// </summary>
        public static string GetFirmwareCardVersion(MotherBoardVersion board)
        {
            // Also returns null for unlisted boards. That null then reaches the firmware lookup
            // state unchanged.
            switch (board)
            {
                case MotherBoardVersion.V4: return "0129/01";
                case MotherBoardVersion.V4Plus: return "0129/02";
                case MotherBoardVersion.V3: return "0073/01";
                default: return null;
            }
        }

        /// <summary>
        /// Strips one trailing "-" from the type prefix, so "IJH0102-" gives "IJH0102". A null
        /// prefix is returned as null.
        /// </summary>
        public static string GetDeviceType(VirtualLoggerModel model, MotherBoardVersion board)
        {
            if (board == MotherBoardVersion.V3) return "IJA0101";
            string prefix = model.IjTypePrefix;
            return prefix != null && prefix.EndsWith("-") ? prefix.Substring(0, prefix.Length - 1) : prefix;
        }

        public static string FormatFirmwareRevision(decimal revision)
        {
            // Invariant culture keeps "." as the separator on any locale, and the decimal keeps
            // its scale, so 25.20m formats as "25.20".
            return revision.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Latest known firmware revision for the device-type/card-version family.
        /// Returns null when FirmwareList is unavailable or does not contain this family.
        /// </summary>
        public static string GetLatestFirmwareRevision(VirtualLoggerModel model, MotherBoardVersion board)
        {
            // Any failure while reaching the controller or querying the list becomes null, which
            // makes GetDefaultFirmware fall back to the constants.
            try
            {
                var controller = ControllerServices.getInstance();
                var firmwares = controller?.getApplication()?.getFirmwareList();
                if (firmwares == null || firmwares.FirmwareCount == 0) return null;
                // The state asks for software type 1 at revision 0 for this device type and card
                // version.
                var state = new VirtualLoggerFirmwareState(GetDeviceType(model, board), GetFirmwareCardVersion(board), 1, 0m);
                // Tries the lookup with 1 as the second argument first, then with 2 only when the
                // first returns null.
                var firmware = firmwares.getFirmware(state, 1, -1, false)
                              ?? firmwares.getFirmware(state, 2, -1, false);
                return firmware == null ? null : FormatFirmwareRevision(firmware.FirmwareRevision);
            }
            catch
            {
                return null;
            }
        }

        public static string GetDefaultFirmware(VirtualLoggerModel model, MotherBoardVersion board)
        {
            // A revision from the firmware list wins over every constant.
            string latest = GetLatestFirmwareRevision(model, board);
            if (!string.IsNullOrEmpty(latest)) return latest;
            if (board == MotherBoardVersion.V3) return FwV3;
            if (board == MotherBoardVersion.V4Plus) return FwV4Plus;
            // Example: on V4 with no list revision, blue_2di gets "22.12" and log03v4 gets
            // "23.12". On V4Plus, both get "25.02".
            return model.DefaultFirmware;
        }

        public static string BuildHardwareUid(VirtualLoggerModel model, MotherBoardVersion board, ModemType modem, string firmware)
        {
            string modemSuffix = GetModemSuffix(modem);
            // Null or empty firmware triggers GetDefaultFirmware, which may query the firmware
            // list.
            string fw = string.IsNullOrEmpty(firmware) ? GetDefaultFirmware(model, board) : firmware;
            if (board == MotherBoardVersion.V3)
            {
                if (string.IsNullOrEmpty(model.V3BoardUid)) throw new InvalidOperationException($"Model {model.Id} does not support V3 board.");
                // Example: log08v3 with no modem and firmware "20.8" gives
                // "+0073X01&3+0099X01&6681+v&1&20.8".
                return model.V3BoardUid + modemSuffix + "+v&1&" + fw;
            }

            string boardPrefix = GetBoardUidPrefix(board);
            string extraCards = model.V4ExtraCards ?? "";
            // Example: log03v4 on V4 with LTE and firmware "23.12" gives
            // "+0129X01&8323127+0130X02+v&1&23.12".
            return boardPrefix + "&" + model.V4OptionMask + extraCards + modemSuffix + "+v&1&" + fw;
        }

        public static string BuildDisplayName(VirtualLoggerModel model, MotherBoardVersion board, ModemType modem)
        {
            string name = model.DisplayName;
            // Example: log03v4 on V3 becomes "LOG03V3".
            if (board == MotherBoardVersion.V3 && name.EndsWith("V4")) name = name.Substring(0, name.Length - 2) + "V3";
            // lnr420 supports only V4Plus, so it stays "LNR06V4-12P", while log03v4 on V4Plus
            // becomes "LOG03V4+".
            if (board == MotherBoardVersion.V4Plus && !name.Contains("BLUE") && model.SupportedBoards.Contains(MotherBoardVersion.V4)) name += "+";
            string suffix = GetModemDisplaySuffix(modem);
            // Only the no-modem variant shows the description, as in "LOG03V4 (2x4-20mA + 2xDI)".
            if (modem == ModemType.None)
            {
                if (!string.IsNullOrEmpty(model.Description)) return name + " (" + model.Description + ")";
                return name;
            }
            // Tells the two BLUE models apart when a modem hides the description: blue_4di with
            // LTE gives "BLUE-LTE (4xDI)", and blue_2di gives "BLUE-LTE".
            if (name.Contains("BLUE") && model.V4OptionMask == "3992375") return name + suffix + " (4xDI)";
            return name + suffix;
        }

        public static string ResolveIjTypePrefix(VirtualLoggerModel model, MotherBoardVersion board)
        {
            // Same V3 override as GetDeviceType, with the trailing "-" kept.
            if (board == MotherBoardVersion.V3) return "IJA0101-";
            return model.IjTypePrefix;
        }

        public static string BuildFullDescUid(VirtualLoggerModel model, MotherBoardVersion board, ModemType modem, string firmware, int sensSn)
        {
            string hardware = BuildHardwareUid(model, board, modem, firmware);
            // The serial is zero-padded to eight digits, so 42 gives "IJA0102-00000042" followed
            // by the hardware UID. Longer serials keep all their digits.
            return ResolveIjTypePrefix(model, board) + string.Format("{0:00000000}", sensSn) + hardware;
        }

        public static bool SupportsBoard(VirtualLoggerModel model, MotherBoardVersion board)
        {
            // A model with no SupportedBoards array supports no board.
            return model.SupportedBoards != null && model.SupportedBoards.Contains(board);
        }

        /// <summary>
        /// GSM is allowed only on V3, and LTE or LoRa only off V3, on top of the model's own modem
        /// list. On V3, only None and GSM can pass.
        /// </summary>
        public static bool SupportsModem(VirtualLoggerModel model, MotherBoardVersion board, ModemType modem)
        {
            if (model.SupportedModems == null || !model.SupportedModems.Contains(modem)) return false;
            if (modem == ModemType.Gsm && board != MotherBoardVersion.V3) return false;
            if ((modem == ModemType.LTE || modem == ModemType.Lora) && board == MotherBoardVersion.V3) return false;
            return true;
        }

        /// <summary>
        /// Adds one entry per modem that passes SupportsModem, in SupportedModems order. It does
        /// not check the board, so callers filter models first.
        /// </summary>
        private static void AddForGroup(List<VirtualLoggerEntry> entries, VirtualLoggerModel model, MotherBoardVersion board, ref int sensSn)
        {
            // The serial increments once per added entry through the ref parameter, so the caller
            // sees the advanced value.
            foreach (ModemType modem in model.SupportedModems.Where(m => SupportsModem(model, board, m)))
            {
                entries.Add(new VirtualLoggerEntry
                {
                    Model = model,
                    Board = board,
                    Modem = modem,
                    DisplayName = BuildDisplayName(model, board, modem),
                    HardwareUid = BuildHardwareUid(model, board, modem, null),
                    FullDescUid = BuildFullDescUid(model, board, modem, null, sensSn++),
                    Group = model.Group
                });
            }
        }

        /// <summary>
        /// With the table as shown and lnr420 excluded by ShowInQuickMenu, this builds 6 BLUE
        /// entries, 19 V4 entries and 7 V3 entries around two separators. nextSensSn therefore ends
        /// at startSensSn + 32, because separators take no serial.
        /// </summary>
        public static IEnumerable<VirtualLoggerEntry> GetQuickMenuEntries(int startSensSn, out int nextSensSn)
        {
            var entries = new List<VirtualLoggerEntry>();
            int sensSn = startSensSn;
            var models = Models.Where(m => m.ShowInQuickMenu).ToList();
            // BLUE models are listed only on V4, even though they also support V4Plus.
            foreach (VirtualLoggerModel model in models.Where(m => m.Group.StartsWith("blue"))) AddForGroup(entries, model, MotherBoardVersion.V4, ref sensSn);
            entries.Add(new VirtualLoggerEntry { IsSeparator = true });
            // log03v4 and lnu06v4 lose their GSM variant here, because SupportsModem rejects GSM
            // off V3.
            foreach (VirtualLoggerModel model in models.Where(m => m.SupportedBoards.Contains(MotherBoardVersion.V4) && !m.Group.StartsWith("blue"))) AddForGroup(entries, model, MotherBoardVersion.V4, ref sensSn);
            entries.Add(new VirtualLoggerEntry { IsSeparator = true });
            // On V3, log03v4 and lnu06v4 give None and GSM, while log04v4, log09v4 and log08v3
            // give None only, for 7 entries.
            foreach (VirtualLoggerModel model in models.Where(m => m.SupportedBoards.Contains(MotherBoardVersion.V3))) AddForGroup(entries, model, MotherBoardVersion.V3, ref sensSn);
            // The list is already materialized, so the out value is final when this method
            // returns.
            nextSensSn = sensSn;
            return entries;
        }

        /// <summary>
        /// Builds one entry for an explicit choice without checking support. On V3, a model without
        /// V3BoardUid makes BuildHardwareUid throw.
        /// </summary>
        public static VirtualLoggerEntry BuildEntry(VirtualLoggerModel model, MotherBoardVersion board, ModemType modem, string firmware, int sensSn)
        {
            return new VirtualLoggerEntry
            {
                Model = model,
                Board = board,
                Modem = modem,
                DisplayName = BuildDisplayName(model, board, modem),
                HardwareUid = BuildHardwareUid(model, board, modem, firmware),
                FullDescUid = BuildFullDescUid(model, board, modem, firmware, sensSn),
                Group = model.Group
            };
        }
    }
}

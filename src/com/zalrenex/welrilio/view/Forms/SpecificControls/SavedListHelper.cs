/*
 * Turns saved device data into display labels and label-keyed lists for the saved-files tree. The
 * presentation type, read from the settings when not given, selects both which manager query
 * supplies devices and how serial and name combine into a label. retrieveSavedDevices filters
 * those devices by optional content flags and a search text, then keys them by label through
 * getDeviceUserName.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using com.zalrenex.welrilio.model.savedfiles;


namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    public class SavedListHelper
    {
        public static PresentationType getPresentationType()
        {
            // The parsed setting is used as an index into the enum's values, which Enum.GetValues
            // returns in ascending underlying-value order.
            int? value = StringUtilities.getIntValue(Settings.Instance.getConfigValue("SavedList_FilterType"), 0, 2);

            if (value != null && value >= 0 && value < Enum.GetValues(typeof(PresentationType)).Length)
            {
                return (PresentationType)Enum.GetValues(typeof(PresentationType)).GetValue(value.Value);
            }
            // A null or out-of-range value falls back to BySensorAndName.
            return PresentationType.BySensorAndName;
        }
        public static SortedDictionary<string, ISavedInfos> retrieveSavedDevices(SavedFilesManager manager, PresentationType? type, string search, bool? withData, bool? withConfig, bool? withFilter, bool? withArchive)
        {
            if (manager == null)
            {
                manager = SavedFilesManager.DEFAULT;
            }
            if (type == null)
            {
                type = getPresentationType();
            }
            SortedDictionary<string, ISavedInfos> result = new SortedDictionary<string, ISavedInfos>();
            Dictionary<string, ISavedInfos> devices = null;
            // BySensorAndName and ByNameAndSensor read the same named devices and differ only in
            // their labels.
            switch (type.Value)
            {
                case PresentationType.BySensorOnly:
                    devices = manager.getDevicesBySn(withArchive);
                    break;
                case PresentationType.BySensorAndName:
                    devices = manager.getNamedDevices(withArchive);
                    break;
                case PresentationType.ByNameAndSensor:
                    devices = manager.getNamedDevices(withArchive);
                    break;
                case PresentationType.ByNameOnly:
                    devices = manager.getNameOnlyDevices(true, withArchive);
                    break;
            }
            foreach (ISavedInfos device in devices.Values)
            {
                // Each flag is tri-state: null ignores that content, true requires at least one
                // item, false requires none. E.g. withData false with withConfig true keeps only
                // devices that have configurations and no data files.
                if ((!withConfig.HasValue || (withConfig.Value && device.getConfigurations().Count > 0) || (!withConfig.Value && device.getConfigurations().Count == 0)) && (!withData.HasValue || (withData.Value && device.getDataFiles().Count > 0) || (!withData.Value && device.getDataFiles().Count == 0)) && (!withFilter.HasValue || (withFilter.Value && device.getFilters().Count > 0) || (!withFilter.Value && device.getFilters().Count == 0)))
                {
                    // Matching is on the label, not the raw serial or name, and ignores case:
                    // search "lab" matches "A1 (Lab)"; a null search keeps every device.
                    string deviceUserName = SavedListHelper.getDeviceUserName(device, ((type != null) ? type.Value : PresentationType.BySensorOnly));
                    // The result is keyed by label, so only the first device producing a given
                    // label is kept.
                    if (search == null || (deviceUserName != null && deviceUserName.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        if (!result.ContainsKey(deviceUserName))
                        {
                            result.Add(deviceUserName, device);
                        }
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Reads serial and name from the saved info and delegates to the string overload.
        /// </summary>
        public static string getDeviceUserName(ISavedInfos device, PresentationType? presentationType = null)
        {
            if (presentationType == null)
            {
                presentationType = getPresentationType();
            }
            return SavedListHelper.getDeviceUserName(presentationType, device.getDeviceSn(), device.getDeviceName());
        }

        public static string getDeviceUserName(PresentationType? presentationType, string sn, string name)
        {
            if (presentationType == null)
            {
                presentationType = getPresentationType();
            }
            // Empty serials and the "//" serial count as absent, as do empty names.
            if (string.IsNullOrEmpty(sn) || "//".Equals(sn))
            {
                sn = null;
            }
            if (string.IsNullOrEmpty(name))
            {
                name = null;
            }
            switch (presentationType)
            {
                case PresentationType.BySensorOnly:
                    if (sn == null)
                    {
                        if (name != null)
                        {
                            return name;
                        }
                        
                        return TranslationManager.Default.t("Base_Unknown");
                    }
                    return sn;
                case PresentationType.BySensorAndName:
                    // Serial A1 with name Lab gives "A1 (Lab)", name A1 gives just "A1", and a
                    // missing serial with name Lab gives " (Lab)".
                    return ((sn != null) ? sn : "") + ((name != null && name != sn) ? (" (" + name + ")") : "");
                case PresentationType.ByNameAndSensor:
                    // When the name equals the sn, or is absent, only the sn is shown, or the
                    // unknown label when there is no sn.
                    if (name != null && name != sn)
                    {
                        return name + " (" + sn + ")";
                    }
                    return sn ?? TranslationManager.Default.t("Base_Unknown");

                case PresentationType.ByNameOnly:
                    // Prefers the name, then the serial, then the unknown label.
                    if (name != null)
                    {
                        return name;
                    }

                    if (sn != null)
                    {
                        return sn;
                    }

                    return TranslationManager.Default.t("Base_Unknown");


            }
            
            // Reached only for a presentation value outside the four handled cases.
            return string.Empty;
        }
    }
}

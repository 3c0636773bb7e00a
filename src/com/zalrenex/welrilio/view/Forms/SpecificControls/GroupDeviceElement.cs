/*
 * Builds the list of device nodes for the saved-files tree, either at the root from a
 * SavedFilesManager or nested under a name-only DeviceElement from its inner devices.
 * updateChildren reads the saved devices, creates a DeviceElement per entry, derives each one's
 * first and last data dates from its children, and flags older entries that share a serial or name
 * so only the most recent shows a signal. At the root it also adds nodes for bridge boxes and
 * sensors seen on live communications but absent from the saved list. Children are built on the
 * first getChildren and cached; the setters change only the settings used by the next rebuild.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using com.zalrenex.wijilib;
using com.zalrenex.welrilio.model.savedfiles;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    public class GroupDeviceElement : Element
    {


        /// <summary>
        /// Decides both the label format and which field marks duplicates: serial for BySensorOnly,
        /// name for ByNameAndSensor, and none for the other types.
        /// </summary>
        public PresentationType _presentationType = PresentationType.BySensorOnly;

        protected SavedFilesManager _manager;
        /// <summary>
        /// Set only by the nested constructor; a non-null value switches retrieval to the parent's
        /// inner devices and skips adding live-only sensors.
        /// </summary>
        protected DeviceElement _parent;
        /// <summary>
        /// Set while a rebuild runs so concurrent or reentrant calls return at once instead of
        /// rebuilding again.
        /// </summary>
        protected bool _isUpdating;
        /// <summary>
        /// Passed through unchanged to the saved-devices query.
        /// </summary>
        protected bool? _withArchive;




        /// <summary>
        /// Root constructor; the manager may be null, in which case SavedListHelper falls back to
        /// SavedFilesManager.DEFAULT.
        /// </summary>
        public GroupDeviceElement( PresentationType type, SavedFilesManager manager)
            : base(ElementType.GroupSensors, null, TranslationManager.Default.t("SavedList_Element_Devices"))
        {
            this._presentationType = type;
            this._manager = manager;
        }

        /// <summary>
        /// Keeps the DeviceElement as _parent while the base parent stays null; the presentation is
        /// forced to BySensorOnly, so inner devices are keyed and de-duplicated by serial.
        /// </summary>
        public GroupDeviceElement(DeviceElement parent)
            : base(ElementType.GroupSensors, null, TranslationManager.Default.t("SavedList_Element_Devices"))
        {
            this._presentationType = PresentationType.BySensorOnly;
            this._parent = parent;
        }

        public IDictionary<string, ISavedInfos> retrieveSavedDevices()
        {
            IDictionary<string, ISavedInfos> devices = null;
            if (this._parent != null)
            {
                devices = new Dictionary<string, ISavedInfos>();
                // The parent's saved info must be a NameOnlyDevice here; entries are keyed by
                // serial, so a later inner device with the same serial replaces an earlier one.
                foreach (NamedDeviceInfos namedDeviceInfos in ((NameOnlyDevice)this._parent.getInnerDevice()).getInnerDevices())
                {
                    devices[namedDeviceInfos.getDeviceSn()] = namedDeviceInfos;
                }
            }
            else
            {
                // At the root the keys are display labels built by SavedListHelper, and these keys
                // become the DeviceElement names that retrieveSavedDevice later looks up.
                devices = SavedListHelper.retrieveSavedDevices(this._manager, this._presentationType, null, null, null, null, this._withArchive);
            }
            return devices;
        }

        /// <summary>
        /// Rebuilds the whole dictionary on each call; returns null when the name is absent.
        /// </summary>
        public ISavedInfos retrieveSavedDevice(string deviceName)
        {
            ISavedInfos result;
            IDictionary<string, ISavedInfos> devices = this.retrieveSavedDevices();
            if (devices != null && devices.TryGetValue(deviceName, out result))
            {
                return result;
            }
            return null;
        }

        public void updateChildren()
        {
            try
            {
                // Cheap check before taking the lock; it is repeated inside the lock.
                if (this._isUpdating)
                {
                    return;
                }
                lock (this)
                {
                    if (this._isUpdating)
                    {
                        return;
                    }
                    this._isUpdating = true;
                    ArrayList children = new ArrayList();
                    if (this._type != ElementType.GroupSensors)
                    {
                        // Only GroupSensors groups build device children; the finally block still
                        // clears the flag.
                        return;
                    }
                    IDictionary<string, ISavedInfos> savedDevices = this.retrieveSavedDevices();
                    Dictionary<string, ISensorLinkInfo> linkInfos = new Dictionary<string, ISensorLinkInfo>();
                    List<string> reachableSns = new List<string>();
                    // Live links are collected only when a connection exists; a failure while
                    // reading communications keeps whatever was gathered so far.
                    if (CommunicationServices.getInstance().IsWijiConnected())
                    {
                        try
                        {
                            foreach (WijiCom communication in WijiManager.Instance.getCommunications())
                            {
                                if (DeviceInformations.isBridgeBox(communication.getAccessPointSn()))
                                {
                                    reachableSns.Add(communication.getAccessPointSn());
                                }
                                // Keyed by sensor name, so when several communications see the
                                // same sensor the last one read wins.
                                foreach (ISensorLinkInfo consolidatedInfos in communication.GetSensorLinkInfos())
                                {
                                    linkInfos[consolidatedInfos.SensorName] = consolidatedInfos;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    Dictionary<string, DeviceElement> activeByKey = null;
                    foreach (KeyValuePair<string, ISavedInfos> entry in savedDevices)
                    {
                        ISavedInfos savedDevice = entry.Value;
                        string sn = savedDevice.getDeviceSn();
                        string name = savedDevice.getDeviceName();
                        string duplicateKey = null;
                        if (this._presentationType == PresentationType.BySensorOnly)
                        {
                            duplicateKey = sn;
                        }
                        else
                        {
                            if (this._presentationType == PresentationType.ByNameAndSensor)
                            {
                                duplicateKey = name;
                            }
                        }
                        DeviceElement deviceElement = new DeviceElement(this, sn, entry.Key, savedDevice);
                        // Folds in the earliest first date and latest last date of the children; a
                        // null child date never replaces a set one, since lifted comparisons with
                        // null are false.
                        foreach (Element child in deviceElement.getChildren())
                        {
                            DateTime? firstDataDate = deviceElement.getFirstDataDate();
                            if (firstDataDate == null || firstDataDate > child.getFirstDataDate())
                            {
                                deviceElement.setFirstDataDate(child.getFirstDataDate());
                            }
                            DateTime? lastDataDate = deviceElement.getLastDataDate();
                            if (lastDataDate == null || lastDataDate < child.getLastDataDate())
                            {
                                deviceElement.setLastDataDate(child.getLastDataDate());
                            }
                        }
                        // When only one end of the range is known, the missing end is taken from
                        // this group's own dates.
                        if (deviceElement.getFirstDataDate() == null && deviceElement.getLastDataDate() != null)
                        {
                            deviceElement.setFirstDataDate(this._firstDataDate);
                        }
                        if (deviceElement.getFirstDataDate() != null && deviceElement.getLastDataDate() == null)
                        {
                            deviceElement.setLastDataDate(this._lastDataDate);
                        }
                        // Among entries sharing a key, the one with the later last data date stays
                        // active and the other is flagged; if either date is null the comparison
                        // is false and the entry met later is flagged. E.g. two entries for serial
                        // X with last data on day 1 then day 5: the first is flagged and the
                        // second becomes active.
                        if (duplicateKey != null)
                        {
                            if (activeByKey == null)
                            {
                                activeByKey = new Dictionary<string, DeviceElement>();
                            }
                            DeviceElement activeElement = null;
                            if (activeByKey.TryGetValue(duplicateKey, out activeElement))
                            {
                                if (activeElement.getLastDataDate() < deviceElement.getLastDataDate())
                                {
                                    activeElement.setHasOtherDeviceMoreRecent(true);
                                    activeByKey[duplicateKey] = deviceElement;
                                }
                                else
                                {
                                    deviceElement.setHasOtherDeviceMoreRecent(true);
                                }
                            }
                            else
                            {
                                activeByKey[duplicateKey] = deviceElement;
                            }
                        }
                        children.Add(deviceElement);
                        // Saved devices are struck from the live lists so that only unsaved
                        // reachable sensors remain for the extra nodes below.
                        if (savedDevice.getDeviceSn() != null)
                        {
                            if (linkInfos.ContainsKey(savedDevice.getDeviceSn()))
                            {
                                linkInfos.Remove(savedDevice.getDeviceSn());
                            }
                            if (reachableSns.Contains(savedDevice.getDeviceSn()))
                            {
                                reachableSns.Remove(savedDevice.getDeviceSn());
                            }
                        }
                    }
                    // Live-only nodes are added at the root only, labelled from the configured
                    // sensor names and given no saved info.
                    if (this._parent == null)
                    {
                        foreach (ISensorLinkInfo linkInfo in linkInfos.Values)
                        {
                            reachableSns.Add(linkInfo.SensorName);
                        }
                        foreach (string sensorSn in reachableSns)
                        {
                            string deviceName = null;
                            Settings.Instance.SensorNames.TryGetValue(sensorSn, out deviceName);
                            string label = SavedListHelper.getDeviceUserName(this._presentationType, sensorSn, deviceName);
                            DeviceElement sensorElement = new DeviceElement(this, sensorSn, label, null);
                            children.Add(sensorElement);
                            ISensorLinkInfo linkInfo;
                            if (linkInfos.TryGetValue(sensorSn, out linkInfo))
                            {
                                // getLinksInfos refreshes the new node's cache first, then the
                                // link seen here is appended to it.
                                sensorElement.getLinksInfos().Add(linkInfo);
                            }
                        }
                    }
                    // The sorted list replaces the cache in one assignment, after it is fully
                    // built.
                    children.Sort(new NameComparer());
                    this._children = children;
                }
            }
            finally
            {
                this._isUpdating = false;
            }
        }

        /// <summary>
        /// Can return null when a rebuild is already running and nothing was cached yet.
        /// </summary>
        public override ArrayList getChildren()
        {
            if (this._children == null)
            {
                this.updateChildren();
            }
            return this._children;
        }

        /// <summary>
        /// Changes only the stored value; existing children are kept until _children is cleared and
        /// rebuilt.
        /// </summary>
        internal void setWithArchive(bool? withArchive)
        {
            if (this._withArchive != withArchive)
            {
                this._withArchive = withArchive;
            }
        }

        /// <summary>
        /// As with setWithArchive, cached children keep the previous labels and duplicate flags
        /// until rebuilt.
        /// </summary>
        internal void setPresentationType(PresentationType presentationType)
        {
            if (this._presentationType != presentationType)
            {
                this._presentationType = presentationType;
            }
        }
    }
}

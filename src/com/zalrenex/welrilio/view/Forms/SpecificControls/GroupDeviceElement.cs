using System;
using System.Collections.Generic;
using System.Collections;
using com.zalrenex.wijilib;
using com.zalrenex.welrilio.model.savedfiles;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    /// <summary>
    /// Root or nested "Devices" group. With a parent, it lists the sub-devices of a NameOnlyDevice;
    /// without one, it lists the manager's saved devices plus reachable unsaved sensors.
    /// </summary>
    public class GroupDeviceElement : Element
    {


        public PresentationType _presentationType = PresentationType.BySensorOnly;

        protected SavedFilesManager _manager;
        protected DeviceElement _parent;
        protected bool _isUpdating;
        protected bool? _withArchive;




        public GroupDeviceElement( PresentationType type, SavedFilesManager manager)
            : base(ElementType.GroupSensors, null, TranslationManager.Default.t("SavedList_Element_Devices"))
        {
            this._presentationType = type;
            this._manager = manager;
        }

        /// <summary>
        /// The nested form has no manager and always uses the sensor-only layout.
        /// </summary>
        public GroupDeviceElement(DeviceElement parent)
            : base(ElementType.GroupSensors, null, TranslationManager.Default.t("SavedList_Element_Devices"))
        {
            this._presentationType = PresentationType.BySensorOnly;
            this._parent = parent;
        }

        public IDictionary<string, ISavedInfos> retrieveSavedDevices()
        {
            IDictionary<string, ISavedInfos> IDictionary = null;
            if (this._parent != null)
            {
                IDictionary = new Dictionary<string, ISavedInfos>();
                // Keyed by sn here, unlike the root form, which is keyed by display label.
                foreach (NamedDeviceInfos namedDeviceInfos in ((NameOnlyDevice)this._parent.getInnerDevice()).getInnerDevices())
                {
                    IDictionary[namedDeviceInfos.getDeviceSn()] = namedDeviceInfos;
                }
            }
            else
            {
                IDictionary = SavedListHelper.retrieveSavedDevices(this._manager, this._presentationType, null, null, null, null, this._withArchive);
            }
            return IDictionary;
        }

        /// <summary>
        /// Looks a device up by its key: the label for the root form, or the sn for the nested
        /// form.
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

        /// <summary>
        /// Rebuilds children under a lock. The unlocked check is a quick exit and is repeated
        /// inside the lock. The finally block clears the flag even on an early return.
        /// </summary>
        public void updateChildren()
        {
            try
            {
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
                    ArrayList arrayList = new ArrayList();
                    if (this._type != ElementType.GroupSensors)
                    {
                        return;
                    }
                    IDictionary<string, ISavedInfos> IDictionary = this.retrieveSavedDevices();
                    Dictionary<string, ISensorLinkInfo> dictionary = new Dictionary<string, ISensorLinkInfo>();
                    List<string> list = new List<string>();
                    // Collects the bridge boxes and every sensor seen by a link. Link errors are
                    // ignored, so saved devices still list.
                    if (CommunicationServices.getInstance().IsWijiConnected())
                    {
                        try
                        {
                            foreach (WijiCom communication in WijiManager.Instance.getCommunications())
                            {
                                if (DeviceInformations.isBridgeBox(communication.getAccessPointSn()))
                                {
                                    list.Add(communication.getAccessPointSn());
                                }
                                foreach (ISensorLinkInfo consolidatedInfos in communication.GetSensorLinkInfos())
                                {
                                    // When several links see the same sensor, the last link
                                    // processed wins.
                                    dictionary[consolidatedInfos.SensorName] = consolidatedInfos;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    Dictionary<string, DeviceElement> dictionary2 = null;
                    foreach (KeyValuePair<string, ISavedInfos> current in IDictionary)
                    {
                        ISavedInfos savedDevice = current.Value;
                        string sn = savedDevice.getDeviceSn();
                        string name = savedDevice.getDeviceName();
                        string text = null;
                        // Duplicate detection applies only to BySensorOnly, by sn, and to
                        // ByNameAndSensor, by name. The other types never flag duplicates.
                        if (this._presentationType == PresentationType.BySensorOnly)
                        {
                            text = sn;
                        }
                        else
                        {
                            if (this._presentationType == PresentationType.ByNameAndSensor)
                            {
                                text = name;
                            }
                        }
                        DeviceElement deviceElement = new DeviceElement(this, sn, current.Key, savedDevice);
                        // A device's date range is widened to span all of its children's dates.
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
                        // A one-sided range is completed from this group's own dates.
                        if (deviceElement.getFirstDataDate() == null && deviceElement.getLastDataDate() != null)
                        {
                            deviceElement.setFirstDataDate(this._firstDataDate);
                        }
                        if (deviceElement.getFirstDataDate() != null && deviceElement.getLastDataDate() == null)
                        {
                            deviceElement.setLastDataDate(this._lastDataDate);
                        }
                        if (text != null)
                        {
                            if (dictionary2 == null)
                            {
                                dictionary2 = new Dictionary<string, DeviceElement>();
                            }
                            DeviceElement deviceElement2 = null;
                            // Of duplicates, the one with the later last-data date stays active.
                            // Example: dates 1 May and 3 May leave the 3 May node active and flag
                            // the other. A null date makes the comparison false, so the newer node
                            // gets flagged.
                            if (dictionary2.TryGetValue(text, out deviceElement2))
                            {
                                if (deviceElement2.getLastDataDate() < deviceElement.getLastDataDate())
                                {
                                    deviceElement2.setHasOtherDeviceMoreRecent(true);
                                    dictionary2[text] = deviceElement;
                                }
                                else
                                {
                                    deviceElement.setHasOtherDeviceMoreRecent(true);
                                }
                            }
                            else
                            {
                                dictionary2[text] = deviceElement;
                            }
                        }
                        arrayList.Add(deviceElement);
                        // Saved sensors are removed from the live sets so that only unsaved ones
                        // are added below.
                        if (savedDevice.getDeviceSn() != null)
                        {
                            if (dictionary.ContainsKey(savedDevice.getDeviceSn()))
                            {
                                dictionary.Remove(savedDevice.getDeviceSn());
                            }
                            if (list.Contains(savedDevice.getDeviceSn()))
                            {
                                list.Remove(savedDevice.getDeviceSn());
                            }
                        }
                    }
                    // Only the root group adds reachable sensors that have no saved data, labelled
                    // using the configured sensor names.
                    if (this._parent == null)
                    {
                        foreach (ISensorLinkInfo current2 in dictionary.Values)
                        {
                            list.Add(current2.SensorName);
                        }
                        foreach (string current3 in list)
                        {
                            string deviceName = null;
                            Settings.Instance.SensorNames.TryGetValue(current3, out deviceName);
                            string text2 = SavedListHelper.getDeviceUserName(this._presentationType, current3, deviceName);
                            DeviceElement deviceElement3 = new DeviceElement(this, current3, text2, null);
                            arrayList.Add(deviceElement3);
                            ISensorLinkInfo consolidatedInfos2;
                            if (dictionary.TryGetValue(current3, out consolidatedInfos2))
                            {
                                // Seeds the link so that a new node shows as connected before its
                                // first refresh.
                                deviceElement3.getLinksInfos().Add(consolidatedInfos2);
                            }
                        }
                    }
                    arrayList.Sort(new NameComparer());
                    this._children = arrayList;
                }
            }
            finally
            {
                this._isUpdating = false;
            }
        }

        public override ArrayList getChildren()
        {
            if (this._children == null)
            {
                this.updateChildren();
            }
            return this._children;
        }

        /// <summary>
        /// Changing this does not clear the cached children, so it takes effect at the next
        /// rebuild.
        /// </summary>
        internal void setWithArchive(bool? withArchive)
        {
            if (this._withArchive != withArchive)
            {
                this._withArchive = withArchive;
            }
        }

        internal void setPresentationType(PresentationType presentationType)
        {
            if (this._presentationType != presentationType)
            {
                this._presentationType = presentationType;
            }
        }
    }
}

/*
 * Represents one saved or currently reachable device as a node of the saved-files tree, combining
 * its saved information with live radio link data. Link details come from the communications
 * manager and are cached for two seconds; getCurrentDBM and isConnected read that cache, while a
 * flag set by the parent group hides the node's signal when a more recent entry with the same key
 * exists. Saved information can be reloaded from the nearest GroupDeviceElement ancestor, and
 * child group nodes are built lazily from it and dropped by refresh or forceUpdate. DoubleClick
 * opens the device over a link, over a direct access-point connection, or through its
 * configurations group.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using com.zalrenex.wijilib;
using com.zalrenex.welrilio.model.savedfiles;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    public class DeviceElement : Element
    {
        /// <summary>
        /// Saved files backing this node; null for a sensor that is only reachable, in which case
        /// getChildren returns null and every has* check is false.
        /// </summary>
        protected ISavedInfos _innerDevice;
        /// <summary>
        /// Set by the parent group when another node with the same duplicate key has later data; it
        /// forces getCurrentDBM to report no signal.
        /// </summary>
        protected bool _hasOtherDeviceMoreRecent;
        protected string _device;
        protected string _deviceName;
        /// <summary>
        /// Cached links for this device; updateLinksInfos swaps in a new list only when membership
        /// changed, otherwise the same list object is kept.
        /// </summary>
        protected List<ISensorLinkInfo> _linksInfos = new List<ISensorLinkInfo>();
       
        /// <summary>
        /// Environment.TickCount at the last link refresh; zero means never refreshed.
        /// </summary>
        protected int _lastLinksUpdate;
        /// <summary>
        /// True when the device serial itself is the access point of a current communication.
        /// </summary>
        protected bool _isUsbConnected;
        /// <summary>
        /// Guards the link refresh so concurrent callers run at most one rebuild per interval.
        /// </summary>
        protected object _linkUpdateLock = new object(); 




        /// <summary>
        /// The serial is stored both as _sensor and _device, and the display label becomes _name,
        /// which updateInnerDevice later uses as the lookup key in the parent group.
        /// </summary>
        public DeviceElement(Element parent, string device, string name, ISavedInfos innerDevice) 
            : base(ElementType.OneSensor, parent, "")
        {
            this._innerDevice = innerDevice;
            this._sensor = device;
            this._device = device;
            this._deviceName = name;
            this._name = this._deviceName;

        }

        /// <summary>
        /// Any signal above RSSI_NONE counts, so access-point connections (reported as 1000) are
        /// connected and shadowed duplicates never are.
        /// </summary>
        public bool isConnected()
        {
            return this.getCurrentDBM() > DeviceState.RSSI_NONE;
        }

        public bool hasOtherDeviceMoreRecent()
        {
            return this._hasOtherDeviceMoreRecent;
        } 

        public DeviceElement setHasOtherDeviceMoreRecent(bool value)
        {
            this._hasOtherDeviceMoreRecent = value;
            return this;
        }

        public float getCurrentDBM()
        {
            
            // A shadowed duplicate reports no signal even when it has live links.
            if (this._hasOtherDeviceMoreRecent)
            {
                return DeviceState.RSSI_NONE;
            }
            
            if (_isUsbConnected)
            {
                // A fixed value above any radio reading marks a direct access-point connection.
                return 1000;
            }
            // Picks the strongest link seen within the last two minutes; for links at -70 seen 30
            // s ago and -50 seen 5 min ago the result is -70, and with no fresh link it stays
            // RSSI_NONE.
            float best = DeviceState.RSSI_NONE;
            foreach (ISensorLinkInfo consolidatedInfos in this.getLinksInfos())
            {
                if (consolidatedInfos.DBM > best && consolidatedInfos.LastSeen > DateTime.Now.AddMinutes(-2.0))
                {
                    best = consolidatedInfos.DBM;
                }
            }
            return best;
        }

        public List<ISensorLinkInfo> getLinksInfos()
        { 
            // Refreshes at most every 2000 ms: after an update at tick 10000, a call at 11500
            // returns the cache and one at 12000 rebuilds it.
            if (this._lastLinksUpdate == 0 || this._lastLinksUpdate + 2000 <= Environment.TickCount)
            {
                this.updateLinksInfos();
            }
            return this._linksInfos;
        }

        protected void updateLinksInfos()
        {
            lock (this._linkUpdateLock)
            {
                // Re-checked under the lock so a thread that waited behind another refresh does
                // not repeat it.
                if (this._lastLinksUpdate == 0 || this._lastLinksUpdate + 2000 <= Environment.TickCount)
                {
                    List<ISensorLinkInfo> newLinksInfos = new List<ISensorLinkInfo>();
                    bool hasChanged = false;
                    bool isUsbConnected = false;
                    // Each communication is asked for this device's link info; the serial also
                    // matches when the device is itself the access point.
                    foreach (WijiCom communication in WijiManager.Instance.getCommunications())
                    {
                        if (communication.getAccessPointSn() == this._device)
                        {
                            isUsbConnected = true;
                        }
                        ISensorLinkInfo sensorInfo = communication.getSensorInfo(this._device);
                        if (sensorInfo != null)
                        {
                            newLinksInfos.Add(sensorInfo);
                            // Contains relies on the link objects' equality, so a same-sized set
                            // holding any object not in the old list still counts as changed.
                            if (!this._linksInfos.Contains(sensorInfo))
                            {
                                hasChanged = true;
                            }
                        }
                    }
                    if (this._linksInfos.Count != newLinksInfos.Count || hasChanged)
                    {
                        this._linksInfos = newLinksInfos;
                    }
                    this._isUsbConnected = isUsbConnected;
                    // The timestamp is taken after the scan, so the next two seconds reuse this
                    // result.
                    this._lastLinksUpdate = Environment.TickCount;
                }
            }
        }

        public override void refresh()
        {
            // Dropping the children makes getChildren rebuild them from the reloaded saved info.
            this._children = null;
            this.updateInnerDevice();
        }

        public void updateInnerDevice()
        {
            // Only the nearest GroupDeviceElement is asked; if it no longer holds an entry under
            // this node's label, the previous saved info is kept.
            for (Element parent = this.getParent(); parent != null; parent = parent.getParent())
            {
                if (parent is GroupDeviceElement)
                {
                    ISavedInfos device = ((GroupDeviceElement) parent).retrieveSavedDevice(this._name);
                    if (device != null)
                    {
                        this._innerDevice = device;
                    }
                    break;
                }
            }
        }

        public ISavedInfos getInnerDevice()
        {
            return this._innerDevice;
        }

        /// <summary>
        /// Children are built once and cached until refresh or forceUpdate clears them; with no
        /// saved info nothing is cached and null is returned on each call.
        /// </summary>
        public override ArrayList getChildren()
        {
            if (this._children == null)
            {
                if (this._innerDevice == null)
                {
                    return null;
                }
                this._children = new ArrayList();
                if (this._innerDevice is NameOnlyDevice)
                {
                    // A name-only device groups several saved devices, so it gets a nested
                    // GroupDeviceElement listing them by serial.
                    this._children.Add(new GroupDeviceElement(this));
                }
                if (this.hasConfigs())
                {
                    this._children.Add(new Element(ElementType.GroupConfigurations, this,
                                                   TranslationManager.Default.t("SavedList_Element_Configurations")));
                }
                if (this.hasDataFiles())
                {
                    this._children.Add(new Element(ElementType.GroupData, this,
                                                   TranslationManager.Default.t("SavedList_Element_Data")));
                }
                // The filters group appears only when data files also exist, even if filters are
                // present.
                if (this.hasFilters() && this.hasDataFiles())
                {
                    this._children.Add(new Element(ElementType.GroupFilters, this,
                                                   TranslationManager.Default.t("SavedList_Element_Filters")));
                }
                if (this.hasDataFiles())
                {
                    this._children.Add(new Element(ElementType.GroupFiles, this,
                        TranslationManager.Default.t("SavedList_Element_Files")));
                }
            }
            return this._children;
        }

        /// <summary>
        /// Counts the data types reported by getDataTypes(true), unlike hasDataFiles, which counts
        /// the files.
        /// </summary>
        public bool hasData()
        {
            return this._innerDevice != null && this._innerDevice.getDataTypes(true).Count > 0;
        }

        public bool hasConfigs()
        {
            return this._innerDevice != null && this._innerDevice.getConfigurations().Count > 0;
        }

        public bool hasFilters()
        {
            return this._innerDevice != null && this._innerDevice.getFilters().Count > 0;
        }

        public bool hasDataFiles()
        {
            return this._innerDevice != null && this._innerDevice.getDataFiles().Count > 0;
        }

        public override bool DoubleClick()
        {
            // Opening reads the cached links directly, without the two-second refresh. If there
            // are links but no best communication, control falls through to the configurations
            // group below.
            if (this._linksInfos != null && this._linksInfos.Count > 0)
            {
                WijiCom communication = CommunicationManager.Instance.getBestWijiCom(this._device);
                if (communication != null)
                {
                    // When a controller device object exists, its parameters may need saving and
                    // its recording checking first; a refusal at either step cancels the open and
                    // returns false.
                    CDevice device = ControllerServices.getInstance().getDevice(this._device, false);
                    if (device != null)
                    {
                        if (!ViewServices.getInstance().SaveIfParamsDifferentsOnBridgeBox(device))
                        {
                            return false;
                        }
                        if (!ViewServices.getInstance().TestBridgeBoxRecording(device, true))
                        {
                            return false;
                        }
                    }
                    CommunicationManager.Instance.setCurrentWijiCom(communication);
                    CommunicationServices.getInstance().LoadDevice(this._device, false);
                    return true;
                }
            }
            else if (this._isUsbConnected && CommunicationManager.Instance.getBestWijiCom(this._device) != null)
            {
                // Reached only with no cached links: a device serving as an access point goes
                // through the same save and recording checks, then is loaded by its serial
                // prefixed with "//".
                CDevice device = ControllerServices.getInstance().getDevice(this._device, false);
                if (device != null && !ViewServices.getInstance().SaveIfParamsDifferentsOnBridgeBox(device))
                {
                    return false;
                }
                if (device != null && !ViewServices.getInstance().TestBridgeBoxRecording(device, true))
                {
                    return false;
                }
                CommunicationServices.getInstance().LoadDevice("//" + this._device, false);
                return true;
            }
            // Children are rebuilt if they were cleared; with no saved data there are none to search.
            foreach (Element child in this.getChildren() ?? new ArrayList())
            {
                // Delegates the double click to the configurations group; without one nothing
                // happens and false is returned.
                if (child.getType() == ElementType.GroupConfigurations)
                {
                    return child.DoubleClick();
                }
            }
            return false;
        }

        internal void forceUpdate()
        {
            try
            {
                // Forces the saved info to reload and drops cached children; any exception,
                // including the cast failing when the saved info is not a BaseSavedDevice, is
                // ignored and the children stay cached.
                ISavedInfos innerDevice = this._innerDevice;
                if (innerDevice != null)
                {
                    ((BaseSavedDevice)this._innerDevice).forceUpdate();
                    this._children = null;
                }
            }
            catch { }
        }
    }
}

/*
 * Shows saved device files as a dockable tree. A GroupDeviceElement root built from
 * SavedFilesManager.DEFAULT feeds a TreeListView, whose expansion and children come from canExpand
 * and getChildren. A ConfigurableFilter hides devices by connection, data, configurations or name
 * text. updateList rebuilds the whole tree and keeps expanded nodes, focused row and top row by
 * their full names, which findElementByFullName walks as '\0'-separated name segments. Right-click
 * buttons carry an action string and element in their Tag and run through DoItemAction. Save
 * notifications are debounced per serial before only matching device nodes are refreshed, and
 * dropped files are imported as data or configuration files.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using com.zalrenex.welrilio.model.savedfiles;
using com.zalrenex.welrilio.model;
using com.zalrenex.wijilib;
using com.zalrenex.binary.datafile;
using com.zalrenex.Encryption;
using System.Diagnostics;
using WeifenLuo.WinFormsUI.Docking;
using BrightIdeasSoftware;
using System.Threading;
using com.zalrenex.welrilio.view.Properties;
using System.Linq;
using Timer = System.Threading.Timer;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    public partial class SavedList : MyDockContent
    {
        /// <summary>
        /// Grouping mode of the tree. updateList copies it from the filter-type combo index on
        /// every rebuild and falls back to BySensorAndName when nothing is selected.
        /// </summary>
        protected PresentationType _presentationType;
        /// <summary>
        /// Holds one pending one-shot timer per serial string received from SomethingSaved. A
        /// repeated event before the timer fires pushes it back by 1500 ms instead of adding a
        /// timer, so a burst of saves for one device gives a single refresh. Every access locks the
        /// dictionary itself because the timers fire on thread-pool threads.
        /// </summary>
        private Dictionary<string, Timer> _somethingSavedTimers = new Dictionary<string, Timer>();
        /// <summary>
        /// Element of the last right click. It is reset to null on every right click and set again
        /// only when the clicked row is an Element.
        /// </summary>
        protected Element _rightClickElement = null;
        public PresentationType getPresentationType()
        {
            return _presentationType;
        }

        /// <summary>
        /// Wires the pane to the saved-files manager and sets up the tree, filters, drag and drop
        /// and translated texts. Refresh, grouping and filter menus start disabled; updateList
        /// enables them once the saved files are loaded.
        /// </summary>
        public SavedList()
        {
            InitializeComponent();

            HideOnClose = true;
            this._doNotClose = true;

            // Subscribes before anything is loaded, so saves made during warm-up still schedule a
            // device refresh.
            SavedFilesManager.DEFAULT.SomethingSaved += _somethingSaved;

            _menuFilterType.Items.Clear();
            // The combo entries come from one translated string split on CR and LF with empty
            // pieces dropped, so "A\r\nB\r\nC" gives three items. Their order must match
            // PresentationType because updateList casts the selected index to that enum.
            _menuFilterType.Items.AddRange(TranslationManager.Default.t("SavedList_Types").Split(new char[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries));
            _menuFilterType.SelectedIndex = 0;
            // The stored filter type is parsed as an int with bounds 0 and 2; a null result keeps
            // index 0. The change handler is attached only afterwards, so restoring the value
            // neither writes the setting back nor triggers a rebuild.
            int? presentationType = StringUtilities.getIntValue(Settings.Instance.getConfigValue("SavedList_FilterType"), 0, 2);
            if (presentationType != null)
            {
                _menuFilterType.SelectedIndex = (int)presentationType;
            }
            _menuFilterType.SelectedIndexChanged += new EventHandler(_menuFilterType_SelectedIndexChanged);

            // The same filter instance is reassigned later by updateFilter and updateList so
            // changed flags take effect.
            _lstObjects.ModelFilter = _listFilter;
            _lstObjects.EmptyListMsg = TranslationManager.Default.t("SavedList_WaitMessage");
            // Overrides the CheckBoxes = true set in InitializeComponent, which runs first.
            _lstObjects.CheckBoxes = false;

            // The tree is lazy: a row expands when its Element returns a non-null children list,
            // and that same list supplies the children.
            _lstObjects.CanExpandGetter = new TreeListView.CanExpandGetterDelegate(canExpand);
            _lstObjects.ChildrenGetter = new TreeListView.ChildrenGetterDelegate(getChildren);

            _lstObjects.DragSource = new DragSource();
            _lstObjects.CellClick += new EventHandler<CellClickEventArgs>(_lstObjects_CellClick);
            _lstObjects.CanDrop += new EventHandler<OlvDropEventArgs>(_lstObjects_CanDrop);
            _lstObjects.DragDrop += new DragEventHandler(_lstObjects_DragDrop);
            _lstObjects.CellRightClick += new EventHandler<CellRightClickEventArgs>(_lstObjects_CellRightClick);
            _lstObjects.FormatRow += new EventHandler<FormatRowEventArgs>(_lstObjects_FormatRow);

            _lstObjects.IsSimpleDropSink = true;
            _lstObjects.ShowItemToolTips = true;

            // Element rows show their getInfos text as a tooltip; any other row has none.
            _lstObjects.CellToolTipGetter = delegate (OLVColumn col, object model)
            {
                if (model is Element)
                    return ((Element)model).getInfos();
                return null;
            };

            // The cast relies on IsSimpleDropSink being true just above. Drops are accepted only
            // from outside the list and only onto the background, never onto or between rows.
            SimpleDropSink sink = (SimpleDropSink)_lstObjects.DropSink;

            sink.AcceptExternal = true;
            sink.CanDropOnBackground = true;
            sink.CanDropOnItem = false;
            sink.CanDropBetween = false;
            sink.CanDropOnSubItem = false;

            // Stays disabled until the first updateList, so grouping and filters cannot change
            // while the wait message is shown.
            _btnRefresh.Enabled = false;
            _menuFilterType.Enabled = false;
            _menuFilter.Enabled = false;
            // This is a static ObjectListView setting, so it affects every list in the process: a
            // column whose aspect method a model lacks shows an empty cell instead of failing.
            ObjectListView.IgnoreMissingAspects = true;
            // Name column images are image-list keys returned by getImage.
            _colName.ImageGetter = new ImageGetterDelegate(getImage);

            _colName.Text = TranslationManager.Default.t("SavedList_Column_Name");
            _colRecordsNumber.Text = TranslationManager.Default.t("SavedList_Column_Records");
            _colRetrievalDate.Text = TranslationManager.Default.t("SavedList_Column_Retrieval");
            _colFileCreationDate.Text = TranslationManager.Default.t("SavedList_Column_CreationDate");
            _colDateTo.Text = TranslationManager.Default.t("SavedList_Column_DateTo");
            _colDateFrom.Text = TranslationManager.Default.t("SavedList_Column_DateFrom");
            _colDataTypes.Text = TranslationManager.Default.t("SavedList_Column_DataTypes");

            _menuFilter.Text = TranslationManager.Default.t("SavedList_Menu_DeviceFilter");
            onlyConnectedDevicesToolStripMenuItem.Text = TranslationManager.Default.t("SavedList_Menu_OnlyConnectedDevices");
            showArchivedFilesToolStripMenuItem.Text = TranslationManager.Default.t("SavedList_Menu_ShowArchivedItems");
            onlyWithDataToolStripMenuItem.Text = TranslationManager.Default.t("SavedList_Menu_OnlyWithData");
            onlyWithConfigurationsToolStripMenuItem.Text = TranslationManager.Default.t("SavedList_Menu_OnlyWithConfigurations");
            searchToolStripMenuItem.Text = TranslationManager.Default.t("SavedList_Label_Search");

            this.Text = TranslationManager.Default.t("SavedList_Title");
        }

        /// <summary>
        /// Styles each row. A device that reports a more recent other device gets grey text, a new
        /// element a light yellow background, and an archived element a strikeout font. The
        /// strikeout is applied only when the item's Position is not empty.
        /// </summary>
        void _lstObjects_FormatRow(object sender, FormatRowEventArgs e)
        {
            if (e.Model is DeviceElement)
            {
                if (((DeviceElement)e.Model).hasOtherDeviceMoreRecent())
                {
                    OLVListItem item = e.Item;
                    Color color = Color.FromArgb(120, 120, 120);
                    item.ForeColor = color;
                }
            }
            if (e.Model is Element && ((Element)e.Model).isNew())
            {
                e.Item.BackColor = Color.LightYellow;
            }
            if (e.Model is Element && !e.Item.Position.IsEmpty && ((Element)e.Model).isArchived())
            {
                e.Item.Font = new Font(e.Item.Font, FontStyle.Strikeout);
            }
        }

        /// <summary>
        /// Depth-first search for the element whose tag is a BaseDataFileInfo with exactly this
        /// file path. It starts at root's children, or at the list roots when root is null. An
        /// element that does not match is searched recursively, so the first match in tree order
        /// wins. A null path returns null at once.
        /// </summary>
        protected Element findElement(Element root, string path)
        {
            if (path != null)
            {
                IEnumerable children = null;
                if (root != null) children = root.getChildren();
                else children = _lstObjects.Roots;
                if (children != null)
                {
                    foreach (Element el in children)
                    {
                        if (el.getTag() is BaseDataFileInfo && ((BaseDataFileInfo)el.getTag()).getFilePath() == path)
                            return el;
                        else if (el != null)
                        {
                            Element found = findElement(el, path);
                            if (found != null) return found;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Collects DeviceElements under root (or the list roots) by serial sn and/or device name.
        /// With both null it returns null, otherwise a list that may be empty. Results are appended
        /// to list, which the recursion shares. With strict, a serial match also needs the name
        /// when one is given, and a serial mismatch is rejected when a serial was given. Without
        /// strict, a serial match alone suffices, and otherwise the name must match when one is
        /// given. Example with strict, sn "123" and name "A": serial 123 named "A" is added, serial
        /// 123 named "B" and serial 456 named "A" are not.
        /// </summary>
        public List<DeviceElement> findDevices(Element root, string sn, string name, bool strict, List<DeviceElement> list)
        {
            if (sn != null || name != null)
            {
                if (list == null) list = new List<DeviceElement>();
                IEnumerable children = null;
                if (root != null) children = root.getChildren();
                else children = _lstObjects.Roots;
                if (children != null)
                {
                    foreach (Element el in children)
                    {
                        if (el is DeviceElement)
                        {
                            bool ok = false;
                            if (sn == null || ((DeviceElement)el).getDevice() == sn)
                            {
                                if (name != null && strict)
                                {
                                    // check for name too
                                    if (((DeviceElement)el).getInnerDevice() != null && ((DeviceElement)el).getInnerDevice().getDeviceName() == name)
                                    {
                                        ok = true;
                                    }
                                }
                                else
                                    ok = true;
                            }
                            else if (name == null || (((DeviceElement)el).getInnerDevice() != null && ((DeviceElement)el).getInnerDevice().getDeviceName() == name))
                            {
                                if (sn == null || !strict)
                                    ok = true;
                            }

                            if (ok)
                            {
                                list.Add((DeviceElement)el);
                            }
                        }
                        if (el.getType() == Element.ElementType.GroupSensors)
                            return findDevices(el, sn, name, strict, list);
                    }
                }
                return list;
            }
            return null;
        }


        /// <summary>
        /// Gathers ConfigFileInfo tags into l: el's own tag when it is a config, otherwise those of
        /// all its descendants, searched recursively into the same list. A null el adds nothing and
        /// returns the list as passed or new.
        /// </summary>
        protected List<ISavedInfos> getConfigSavedInfos(Element el, List<ISavedInfos> l = null)
        {
            if (l == null)
                l = new List<ISavedInfos>();
            for (; el != null; )
            {
                if (el.getTag() is ConfigFileInfo)
                {
                    l.Add((ConfigFileInfo)el.getTag());
                }
                else if (el.getChildren() != null)
                {
                    foreach (Element child in el.getChildren())
                        getConfigSavedInfos(child, l);
                }
                break;
            }

            return l;
        }


        protected ToolStripButton getRightClickElement(string action, Element rightClickElement)
        {
            return getRightClickElement(action, rightClickElement, null);
        }
        /// <summary>
        /// Looks up the label under "SavedList_Menu_" plus the action. A failing lookup or an empty
        /// result falls back to the raw action, so an untranslated "getdata_m" is shown as
        /// "getdata_m".
        /// </summary>
        protected ToolStripButton getRightClickElement(string action, Element rightClickElement, Image image)
        {
            string label = action;
            try
            {
                label = TranslationManager.Default.t("SavedList_Menu_" + action);
            }
            catch { }
            if (String.IsNullOrEmpty(label))
                label = action;
            return getRightClickElement(label, action, rightClickElement, image);
        }
        /// <summary>
        /// The Tag pairs the action key with its element. _btnItemClick casts it back, so every
        /// button wired to that handler must carry exactly this KeyValuePair type.
        /// </summary>
        protected ToolStripButton getRightClickElement(string name, string action, Element rightClickElement, Image image)
        {
            ToolStripButton btn = new ToolStripButton(name);
            btn.Tag = new KeyValuePair<string, Element>(action, rightClickElement);
            btn.Image = image;
            btn.Click += new EventHandler(_btnItemClick);
            return btn;
        }
        /// <summary>
        /// Runs the action held in the button's tag. For "exportZip" the folders gathered by the
        /// action are written into one zip file chosen by the user.
        /// </summary>
        private void _btnItemClick(object sender, EventArgs e)
        {
            // Only an "exportZip" that succeeded and collected at least one folder goes on to the
            // save dialog; any other action is complete once DoItemAction returns.
            KeyValuePair<string, Element> action = (KeyValuePair<string, Element>)((ToolStripItem)sender).Tag;
            List<object> filesModifiedList = new List<object>();
            if (!DoItemAction(action.Key, action.Value, filesModifiedList) || action.Key != "exportZip" || filesModifiedList.Count == 0)
                return;

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.AddExtension = true;
            dialog.Filter = TranslationManager.Default.t("Base_Filter_Zip");
            dialog.OverwritePrompt = true;
            dialog.ValidateNames = true;
            // The default name joins the element's device and the current time, giving
            // "<device>-yyyyMMddHHmmss.zip".
            dialog.FileName = string.Format("{0}-{1:yyyyMMddHHmmss}.zip", action.Value.getDevice(), DateTime.Now);
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // All collected folders go into one zip stream. Disposing it at the end of the
                // using block finishes the archive, so the file is complete only after the loop.
                using (ICSharpCode.SharpZipLib.Zip.ZipOutputStream zOut = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(dialog.FileName)))
                {
                    foreach (string dir in filesModifiedList)
                        makeZipDir(dir, zOut);
                }
            }
        }
        /// <summary>
        /// Builds a new context menu for the clicked Element from its type, lock state, connection,
        /// settings and expert mode. Each entry comes from getRightClickElement, so a click ends in
        /// DoItemAction. Any exception during building is swallowed and the menu keeps the items
        /// added so far.
        /// </summary>
        void _lstObjects_CellRightClick(object sender, CellRightClickEventArgs e)
        {
            try
            {
                _rightClickElement = null;
                if (e.Model is Element)
                {
                    // A new strip per click, so entries never carry over from another row.
                    e.MenuStrip = new System.Windows.Forms.ContextMenuStrip();
                    Element element = (Element)e.Model;
                    _rightClickElement = element;

                    bool isLocked = false;

                    #region CONFIG
                    // Only a Config element is checked for a lock, and it counts as locked when
                    // its ConfigFileInfo is not unlocked. A locked config gets "unlock" instead of
                    // "show", none of the apply, export or file entries, and no debug entries.
                    if (element.getType() == Element.ElementType.Config)
                    {
                        ConfigFileInfo ci = element.getTag() as ConfigFileInfo;
                        if (ci != null && !ci.IsUnlocked())
                            isLocked = true;
                    }
                    // Show entries appear for single config, data, file, retrieval and filter
                    // elements, and for configuration or data groups with at least one child.
                    if ((element.getType() == Element.ElementType.Config || element.getType() == Element.ElementType.OneData || element.getType() == Element.ElementType.OneFile || element.getType() == Element.ElementType.OneRetrieval || element.getType() == Element.ElementType.Filter
                        || ((element.getType() == Element.ElementType.GroupConfigurations || element.getType() == Element.ElementType.GroupData) && element.getChildren() != null && element.getChildren().Count > 0)))
                    {
                        // locked only for one config
                        if (isLocked)
                            e.MenuStrip.Items.Add(getRightClickElement("unlock", element, global::com.zalrenex.welrilio.view.Properties.Resources.gbo));
                        else
                            e.MenuStrip.Items.Add(getRightClickElement("show", element, global::com.zalrenex.welrilio.view.Properties.Resources.ero));

                        // Elements that are neither configs nor configuration groups also get
                        // "showNew". An unlocked single config instead gets apply and zip export,
                        // plus file view and mail above expert mode 1.
                        if (element.getType() != Element.ElementType.GroupConfigurations && element.getType() != Element.ElementType.Config)
                        {
                            // show and create new device
                            e.MenuStrip.Items.Add(getRightClickElement("showNew", element, global::com.zalrenex.welrilio.view.Properties.Resources.eux));
                        }
                        else if (element.getType() == Element.ElementType.Config && !isLocked)
                        {
                            ToolStripButton tsButton = getRightClickElement("applyConfig", element, global::com.zalrenex.welrilio.view.Properties.Resources.evc);
                            e.MenuStrip.Items.Add(tsButton);

                            // Apply is enabled only when there is an active device that is not a
                            // loaded one. The config's preferred variant is then set to "oldv4" or
                            // "old" from its device name, and the templated params of the saved
                            // device are copied in before canApplyTo checks the active device's
                            // model.
                            CDevice device = ControllerServices.getInstance().getActiveDevice();
                            tsButton.Enabled = device != null && !device.isLoadedDevice();
                            if (tsButton.Enabled)
                            {
                                ((ConfigFileInfo)element.getTag()).getInfos()._prefferedVariant = DeviceInformations.isV4(((ConfigFileInfo)element.getTag()).getDeviceName()) ? "oldv4" : "old";
                                IJIDevice idev = ((BaseDataFileInfo)element.getTag()).getDeviceConfig(false);
                                if (idev != null && idev.getLoadedParams()?.getTemplatedParams() != null)
                                {
                                    ((ConfigFileInfo)element.getTag()).getInfos().setParams(idev.getLoadedParams().getTemplatedParams());
                                }
                                tsButton.Enabled = ((ConfigFileInfo)element.getTag()).getInfos().canApplyTo(device.getDeviceModel());
                            }
                            // When apply stays enabled, its label gets the target device id
                            // appended.
                            if (tsButton.Enabled)
                                tsButton.Text = tsButton.Text + " " + device.getDeviceId();

                            e.MenuStrip.Items.Add(getRightClickElement("exportZipConfig", element, global::com.zalrenex.welrilio.view.Properties.Resources.eut));

                            if (ControllerServices.getInstance().getApplication().getExpertMode() > 1)
                            {
                                e.MenuStrip.Items.Add(getRightClickElement("showFileConfig", element, global::com.zalrenex.welrilio.view.Properties.Resources.eux));
                                
                                e.MenuStrip.Items.Add(getRightClickElement("sendMail", element));
                            }
                        }
                    }
                    #endregion

                    #region DATA
                    // Filters also get "graphParameters"; single data elements and filters both
                    // get "createFilter".
                    if (element.getType() == Element.ElementType.OneData || element.getType() == Element.ElementType.Filter)
                    {
                        if (element.getType() == Element.ElementType.Filter)
                        {
                            e.MenuStrip.Items.Add(getRightClickElement("graphParameters", element, global::com.zalrenex.welrilio.view.Properties.Resources.ekp));
                        }
                        e.MenuStrip.Items.Add(getRightClickElement("createFilter", element, global::com.zalrenex.welrilio.view.Properties.Resources.dxw));
                    }
                    #endregion

                    #region device
                    if (element is DeviceElement)
                    {
                        // A connected device gets "connect" and optional retrieve buttons. Each
                        // 'm' or 'a' in ShowRetrieveButtonsOnSavedDevice adds "getdata_m" or
                        // "getdata_a" in string order, and other characters are ignored. For
                        // example, "am" adds the 'a' entry and then the 'm' one.
                        if (((DeviceElement)element).isConnected())
                        {
                            e.MenuStrip.Items.Add(getRightClickElement("connect", element, global::com.zalrenex.welrilio.view.Properties.Resources.ets));
                            e.MenuStrip.Items.Add(new ToolStripSeparator());
                            if (!String.IsNullOrEmpty(Settings.Instance.ShowRetrieveButtonsOnSavedDevice))
                            {
                                foreach (char c in Settings.Instance.ShowRetrieveButtonsOnSavedDevice)
                                {
                                    // m static, a animations
                                    if (c == 'm' || c == 'a')
                                        e.MenuStrip.Items.Add(getRightClickElement("getdata_" + c, element));
                                }
                                e.MenuStrip.Items.Add(new ToolStripSeparator());
                            }
                        }
                        // Zip export is offered for every device element, connected or not; the
                        // FTP entry only when an FTP setting exists.
                        e.MenuStrip.Items.Add(getRightClickElement("exportZip", element, global::com.zalrenex.welrilio.view.Properties.Resources.eut));
                        if (Settings.Instance.HasFtpConfigured)
                            e.MenuStrip.Items.Add(getRightClickElement("ftpDiag", element));

                        if (Settings.Instance.HasRemoteConfigConfigured)
                        {
                            // The first config found under the device is read and its templated
                            // "send.sendGprs" value tested. Only a value equal to the boxed double
                            // 1.0 adds "firmwareUpdate"; by object.Equals, a boxed integer 1 does
                            // not match.
                            IJIDevice device = ((BaseDataFileInfo)getConfigSavedInfos(element).FirstOrDefault())?.getDeviceConfig(false);
                            object send = device?.getLoadedParams().getTemplatedParams().getValue("send.sendGprs", true);
                            object protocol = device?.getLoadedParams().getTemplatedParams().getValue("send.protocol", true);
                            object ftpConfig = device?.getLoadedParams().getTemplatedParams().getValue("send.ftpConfig", true);
                            if (send != null && send.Equals(1.0))
                            {
                                e.MenuStrip.Items.Add(getRightClickElement("firmwareUpdate", element, global::com.zalrenex.welrilio.view.Properties.Resources.ero));
                            }
                        }
                    }
                    #endregion

                    #region other

                    // Archivable elements get archive or unarchive. "delete" is offered for
                    // archived elements and for filters that are not archived.
                    if (element.canBeArchived())
                    {
                        e.MenuStrip.Items.Add(new ToolStripSeparator());
                        if (!element.isArchived())
                        {
                            e.MenuStrip.Items.Add(getRightClickElement("archive", element, global::com.zalrenex.welrilio.view.Properties.Resources.gbl));
                            if (element.getType() == Element.ElementType.Filter)
                            {
                                e.MenuStrip.Items.Add(new ToolStripSeparator());
                                e.MenuStrip.Items.Add(getRightClickElement("delete", element, global::com.zalrenex.welrilio.view.Properties.Resources.eni));
                            }
                        }
                        else
                        {
                            e.MenuStrip.Items.Add(getRightClickElement("unarchive", element, global::com.zalrenex.welrilio.view.Properties.Resources.gbl));
                            e.MenuStrip.Items.Add(new ToolStripSeparator());
                            e.MenuStrip.Items.Add(getRightClickElement("delete", element, global::com.zalrenex.welrilio.view.Properties.Resources.eni));
                        }
                    }

                    #endregion

                    #region DEBUG
                    // At expert mode 2 or more, an unlocked element with at least one config at or
                    // below it gets "testConfig" and "updateIjs". A separator comes first if the
                    // menu already has items.
                    if (ControllerServices.getInstance().getApplication().getExpertMode() >= 2 && !isLocked)
                    {
                        List<ISavedInfos> infos = getConfigSavedInfos(element);

                        if (infos != null && infos.Count > 0)
                        {
                            if (e.MenuStrip.Items.Count > 0)
                                e.MenuStrip.Items.Add(new ToolStripSeparator());
                            e.MenuStrip.Items.Add(getRightClickElement("testConfig", element, global::com.zalrenex.welrilio.view.Properties.Resources.gbk));
                            e.MenuStrip.Items.Add(getRightClickElement("updateIjs", element, global::com.zalrenex.welrilio.view.Properties.Resources.gbk));
                        }
                    }
                    #endregion

                    e.MenuStrip.Items.Add("").Visible = false;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Performs one menu action on element and returns true when it ran without an exception. A
        /// locked config refuses every action except unlock and archive and returns false. For
        /// "exportZip" it only fills filesModifiedList with distinct folders, and the caller does
        /// the zipping. Exceptions are traced and turned into false, so the caller skips any
        /// follow-up.
        /// </summary>
        private bool DoItemAction(string item, Element element, List<object> filesModifiedList)
        {
            try
            {
                bool isLocked = false;

                ConfigFileInfo cfi = element.getTag() as ConfigFileInfo;
                if (cfi != null && !cfi.IsUnlocked())
                    isLocked = true;

                if (isLocked && item != "unlock" && item != "archive")
                {
                    return false;
                }

                // After unlocking, the later checks do not match "unlock", so the method reaches
                // the final return true.
                if (item == "unlock")
                {
                    ((ConfigFileInfo)element.getTag()).Unlock();
                }

                // "show", "showNew" and "connect" all use the element's own DoubleClick behaviour.
                if (item == "show" || item == "showNew")
                {
                    element.DoubleClick();
                    return true;
                }
                if (item == "showFileConfig")
                {
                    // Opens the config view with fromLoadedFiles and webApi both true.
                    showSavedConfig(element.getTag() as ConfigFileInfo, true, true);
                    return true;
                }
                if (item == "graphParameters")
                {
                    // Climbs parents to the nearest DeviceElement, whose inner device the filter
                    // editor needs together with the saved filter.
                    if (element.getType() == Element.ElementType.Filter)
                    {
                        Element p = element.getParent();
                        while (p != null && !(p is DeviceElement))
                            p = p.getParent();
                        UserFilterFileInfo savedFilter = (UserFilterFileInfo)element.getTag();
                        FilterCreation fi = new FilterCreation();
                        fi.modifyFilter(((DeviceElement)p).getInnerDevice(), savedFilter.getFilter());
                        fi.Show();
                    }
                    return true;
                }
                if (item == "applyConfig")
                {
                    if (element.getType() == Element.ElementType.Config && element.getTag() is ConfigFileInfo)
                    {
                        ConfigFileInfo cfg = (ConfigFileInfo)element.getTag();
                        // The config is read again from its file by serial and path and handed to
                        // the active device. With no active device nothing is applied, and the
                        // method still returns true.
                        IJIDevice dev = DeviceUtilities.ReadDevice(cfg.getDeviceSn(), cfg.getFilePath(), null, true, true);
                        CDevice activeDevice = ControllerServices.getInstance().getActiveDevice();
                        if (activeDevice != null)
                        {
                            activeDevice.setCurrentConfigFromSavedOne(dev);
                        }
                    }
                    return true;
                }
                if (item == "createFilter")
                {
                    if (element.getType() == Element.ElementType.OneData || element.getType() == Element.ElementType.Filter)
                    {
                        // Same climb to the owning DeviceElement as for graphParameters, then a
                        // new filter is started from this data file.
                        Element p = element.getParent();
                        while (p != null && !(p is DeviceElement))
                            p = p.getParent();
                        BaseDataFileInfo info = (BaseDataFileInfo)element.getTag();
                        FilterCreation fi = new FilterCreation();
                        fi.newFilter(((DeviceElement)p).getInnerDevice(), info);
                        fi.Show();
                    }
                    return true;
                }
                if (item == "connect")
                {
                    element.DoubleClick();
                    return true;
                }
                if (item.StartsWith("getdata_") && element is DeviceElement)
                {
                    // isStatic is true only for "getdata_m"; "getdata_a" passes false. The
                    // retrieval uses the first device serial of the inner device.
                    bool isStatic = item.Substring("getdata_".Length) == "m";
                    new LoadWithoutDisplayController().retrieveData(((DeviceElement)element).getInnerDevice().findFirstDeviceSn(), isStatic);
                    return true;
                }

                if (item == "exportZipConfig")
                {
                    if (element.getType() == Element.ElementType.Config && element.getTag() is ConfigFileInfo)
                    {
                        ConfigFileInfo cfg = (ConfigFileInfo)element.getTag();

                        SaveFileDialog dialog = new SaveFileDialog();
                        dialog.AddExtension = true;
                        dialog.Filter = TranslationManager.Default.t("Base_Filter_Zip");
                        dialog.OverwritePrompt = true;
                        dialog.ValidateNames = true;
                        // This name uses the config's retrieval date, not the current time:
                        // "cfg_<device>-yyyyMMddHHmmss.zip".
                        dialog.FileName = string.Format("cfg_{0}-{1:yyyyMMddHHmmss}.zip", element.getDevice(), cfg.getRetrievalDate());
                        if (dialog.ShowDialog() == DialogResult.OK)
                        {
                            String file = dialog.FileName;
                            IJIDevice dev = DeviceUtilities.ReadDevice(cfg.getDeviceSn(), cfg.getFilePath(), null, true, true);
                            // The zip is built from the device re-read from disk: its current
                            // params are turned into files through CryptoUtilities and then
                            // written.
                            MemoryFile[] mfs = CryptoUtilities.GetFilesToWrite(dev.getCurrentParams().toFiles(), dev, false);
                            DeviceUtilities.writeZipContent(file, mfs);
                        }
                    }

                    return true;
                }

                if (item == "exportZip")
                {
                    if (element is DeviceElement && filesModifiedList != null)
                    {
                        DeviceElement de = (DeviceElement)element;
                        string s = de.getName();
                        // The folder of every configuration and data file is added once. For
                        // example, three data files in one folder and a config in another give two
                        // entries.
                        foreach (ConfigFileInfo dfi in de.getInnerDevice().getConfigurations())
                        {
                            string directory = Path.GetDirectoryName(dfi.getFilePath());
                            if (!filesModifiedList.Contains(directory))
                                filesModifiedList.Add(directory);
                        }
                        foreach (DataFileInfo dfi in de.getInnerDevice().getDataFiles())
                        {
                            string directory = Path.GetDirectoryName(dfi.getFilePath());
                            if (!filesModifiedList.Contains(directory))
                                filesModifiedList.Add(directory);
                        }
                    }
                    return true;
                }
                if (item == "ftpDiag")
                {
                    if (element is DeviceElement)
                    {
                        // When the device element has no serial, the serial of the first child of
                        // its configurations group is used, if that child's tag is a
                        // ConfigFileInfo. With none found, no FTP window opens.
                        string sn = ((DeviceElement)element).getDevice();
                        if (sn == null)
                        {
                            foreach (Element el in ((DeviceElement)element).getChildren())
                            {
                                if (el.getType() == Element.ElementType.GroupConfigurations && el.getChildren() != null && el.getChildren().Count > 0 &&
                                    ((Element)el.getChildren()[0]).getTag() is ConfigFileInfo)
                                {
                                    sn = ((ConfigFileInfo)((Element)el.getChildren()[0]).getTag()).getDeviceSn();
                                    break;
                                }
                            }
                        }
                        if (sn != null)
                            FTPConfigController.LaunchFTPWindow(sn);
                    }
                    return true;
                }

                if (item == "firmwareUpdate")
                {
                    // The firmware page controller is fetched by key "_FIRMWARE_UPDATE_"; when it
                    // is not a FirmwareUpdateController nothing happens. Its view is shown modally
                    // and disposed by the using block.
                    FirmwareUpdateController fwController = ControllerServices.getInstance().GetGenericPageController("_FIRMWARE_UPDATE_") as FirmwareUpdateController;
                    if (fwController != null)
                    {
                        fwController.setElements(new List<Element> { element });
                        using (VGenericPage v = fwController.getView())
                            v.ShowDialog();
                    }
                    return true;
                }

                if (item == "archive")
                {
                    // The archived flag changes only on elements that allow archiving.
                    if (element.canBeArchived())
                        element.setArchived(true);
                    return true;
                }
                if (item == "unarchive")
                {
                    if (element.canBeArchived())
                        element.setArchived(false);
                    return true;
                }
                if (item == "delete")
                {
                    // Deletion calls moveTo(null) on the file info. Elements without a
                    // BaseDataFileInfo tag are left untouched.
                    if (element.getTag() is BaseDataFileInfo)
                    {
                        ((BaseDataFileInfo)element.getTag()).moveTo(null);
                    }
                    return true;
                }

                // Rereads files with readFromFile(true): an unlocked config or a data file
                // directly, otherwise every child Element recursively. The recursive calls pass a
                // null list because nothing is collected.
                if (item == "updateIjs")
                {
                    ConfigFileInfo config = element.getTag() as ConfigFileInfo;
                    if (config != null && config.IsUnlocked())
                    {
                        config.readFromFile(true);
                    }
                    else if (element.getTag() is DataFileInfo)
                    {
                        ((DataFileInfo)element.getTag()).readFromFile(true);
                    }
                    else if (element.getChildren() != null)
                    {
                        foreach (object el in element.getChildren())
                        {
                            if (el is Element)
                                DoItemAction("updateIjs", (Element)el, null);
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // The message and stack trace are traced, and false tells _btnItemClick to stop.
                Trace.TraceWarning("Right click ERROR : " + ex.Message + "\n" + ex.StackTrace);
                return false;
            }
        }

        //https://github.com/icsharpcode/SharpZipLib/wiki/Zip-Samples#creating-a-zip-file
        private void makeZipDir(string dir, ICSharpCode.SharpZipLib.Zip.ZipOutputStream zOut)
        {
            // Adds every file of dir first, then recurses into subfolders, so a folder's files
            // come before those of its subfolders. Entry names start at the first "IJ" in the full
            // path, or use the whole path when there is none, cleaned by ZipEntry.CleanName. For
            // example, C:\data\IJ12\a.bin becomes IJ12/a.bin.
            string[] files = Directory.GetFiles(dir);
            foreach (string file in files)
            {
                FileInfo fi = new FileInfo(file);
                int idx = file.IndexOf("IJ");
                if (idx < 0) idx = 0;
                ICSharpCode.SharpZipLib.Zip.ZipEntry e = new ICSharpCode.SharpZipLib.Zip.ZipEntry(ICSharpCode.SharpZipLib.Zip.ZipEntry.CleanName(file.Substring(idx)));
                // Timestamp and size come from the file on disk. The bytes are copied through a 4
                // KB buffer, and each entry is closed before the next one starts.
                e.DateTime = fi.LastWriteTime;
                e.Size = fi.Length;
                zOut.PutNextEntry(e);
                byte[] buffer = new byte[4096];
                using (FileStream streamReader = File.OpenRead(file))
                {
                    ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(streamReader, zOut, buffer);
                }
                zOut.CloseEntry();
            }
            string[] folders = Directory.GetDirectories(dir);
            foreach (string folder in folders)
            {
                makeZipDir(folder, zOut);
            }
        }

        /// <summary>
        /// Only file drops are accepted, as copies; anything else shows the no-drop effect.
        /// </summary>
        void _lstObjects_CanDrop(object sender, OlvDropEventArgs e)
        {
            if (e.DragEventArgs.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Imports one dropped file based on its file name. A valid data file name is opened with
        /// BinaryFileDataProvider to get its serial and saved by SavedFilesManager, which returns
        /// the new paths joined by newlines. A valid config file name is read as a device and saved
        /// as a config, which returns its path. Unknown names, files without a serial or device id,
        /// and saves that return nothing give an empty string, which the caller counts as not
        /// imported.
        /// </summary>
        private string dropFileIn(String file)
        {
            string fileName = Path.GetFileName(file);
            if (SavedFilesDirectory.isValidDataFileName(fileName))
            {
                IDataProvider dataProvider = BinaryFileDataProvider.fromFile(file, "");
                if (dataProvider != null && !String.IsNullOrEmpty(dataProvider.getDeviceSn()))
                {
                    DataFileInfo[] infos = SavedFilesManager.DEFAULT.saveData(new MemoryFile[] { new MemoryFile(file, File.ReadAllBytes(file)) }, dataProvider.getDeviceSn(), null);
                    if (infos != null && infos.Length > 0)
                    {
                        string nfile = string.Empty;
                        foreach (DataFileInfo i in infos)
                        {
                            if (nfile.Length > 0)
                                nfile += "\n";
                            nfile += i.getFilePath();
                        }
                        return nfile;
                    }
                }
            }
            else if (SavedFilesDirectory.isValidConfigFileName(fileName))
            {
                IJIDevice dev = DeviceUtilities.ReadDevice(null, file, null, true);
                if (dev != null && !String.IsNullOrEmpty(dev.getDeviceId()))
                {
                    MemoryFile mf = null;
                    try
                    {
                        // If the raw bytes cannot be read, the config is still saved, with a null
                        // MemoryFile.
                        mf = new MemoryFile(file, File.ReadAllBytes(file));
                    }
                    catch { }
                    ConfigFileInfo cfg = SavedFilesManager.DEFAULT.saveConfig(dev, null, false, false, mf);
                    if (cfg != null)
                    {
                        return cfg.getFilePath();
                    }
                }
            }
            return string.Empty;
        }

        void _lstObjects_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Each file is imported separately, so an exception only adds a message for that
                // file. The tree is rebuilt once if anything was imported. Otherwise a "no
                // changes" line leads the messages, so a drop that changed nothing always shows
                // the warning.
                string newFile = string.Empty;
                bool ok = false;

                List<string> errorList = new List<string>();
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

                foreach (string file in files)
                {
                    try
                    {
                        string tmp = dropFileIn(file);
                        if (tmp.Length > 0)
                        {
                            newFile += "\n" + tmp;
                            ok = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        errorList.Add(string.Format(TranslationManager.Default.t("DragDrop_Message_ErroReadingFile"), file));
                        Trace.TraceWarning("Can't read file {0} : \n{1}", file, ex);
                    }
                }

                if (ok)
                {
                    updateList();
                }
                else errorList.Insert(0, TranslationManager.Default.t("DragDrop_Message_NoChanges"));

                if (errorList.Count > 0)
                    ViewServices.getInstance().ShowMessage(TranslationManager.Default.t("DragDrop_Message_ProblemsHeader"), string.Join("\n", errorList.ToArray()), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// A click count above one runs the element's DoubleClick. The event is marked handled only
        /// when that returns true, so the list's default handling runs otherwise.
        /// </summary>
        void _lstObjects_CellClick(object sender, CellClickEventArgs e)
        {
            if (e.ClickCount > 1)
            {
                if (e.Model is Element)
                {
                    if (((Element)e.Model).DoubleClick())
                        e.Handled = true;
                }
            }
        }

        #region live cycle
        public override DockState DefaultDockState
        {
            get
            {
                return DockState.DockLeft;
            }
        }
        /// <summary>
        /// When the pane becomes visible with an empty list, the menus are disabled and a
        /// background thread waits for the manager's warm-up. A list that already has items is left
        /// as it is.
        /// </summary>
        protected override void OnRealVisibleChanged()
        {
            if (_lstObjects.Items.Count <= 0)
            {
                _btnRefresh.Enabled = false;
                _menuFilterType.Enabled = false;
                _menuFilter.Enabled = false;
                new System.Threading.Thread(updateListDelayed) { Name = "saved list delayed", IsBackground = true }.Start();
            }
        }
        /// <summary>
        /// Polls every 500 ms and animates the wait message with 1 to 9 dots; the counter goes back
        /// to 1 when it reaches 10. Once SavedFilesManager reports warm-up done, it calls
        /// updateList, which moves itself to the UI thread. It stops without updating when the
        /// control is disposed or hidden.
        /// </summary>
        protected void updateListDelayed()
        {
            int dots = 1;
            do
            {
                int ms = 500;
                System.Threading.Thread.Sleep(ms);

                _lstObjects.EmptyListMsg = TranslationManager.Default.t("SavedList_WaitMessage") + new string('.', dots++);
                if (dots % 10 == 0)
                    dots = 1;

                if (SavedFilesManager.DEFAULT.isWarmUpDone())
                {
                    updateList();
                    return;
                }
            }
            while (!IsDisposed && Visible);
        }
        #endregion

        public ObjectListView GetObjectListView()
        {
            return _lstObjects;
        }

        /// <summary>
        /// A row can expand when its Element has a non-null children list, even an empty one;
        /// non-Element rows never expand.
        /// </summary>
        public bool canExpand(object o)
        {
            if (o is Element)
            {
                return ((Element)o).getChildren() != null;
            }
            return false;
        }
        /// <summary>
        /// Non-Element rows get an empty list rather than null.
        /// </summary>
        public ArrayList getChildren(object o)
        {
            if (o is Element)
            {
                return ((Element)o).getChildren();
            }
            return new ArrayList();
        }

        /// <summary>
        /// For each partial element, finds devices with the same serial (strict, no name) and asks
        /// each for its matching inner element. All matches are returned, so one partial element
        /// can yield several results or none.
        /// </summary>
        public List<Element> FindElementsByPartialElements(List<Element> partialElements)
        {
            List<Element> retList = new List<Element>();
            foreach (Element partialEl in partialElements)
            {
                List<DeviceElement> devs = findDevices(null, partialEl.getDevice(), null, true, null);
                foreach (DeviceElement dev in devs)
                {
                    Element goodEl = dev.FindInnerElementByPartialElement(partialEl);
                    if (goodEl != null)
                    {
                        retList.Add(goodEl);
                    }
                }
            }
            return retList;
        }

        /// <summary>
        /// Returns an image-list key for the Name column. It gives "config" for configuration
        /// groups and for configs without a ConfigFileInfo tag, and "chart" for data, filter and
        /// file groups, single data, retrieval and file elements, and IDataProvider rows. A
        /// OneSensor element gets whatever DeviceState.getRfFormIcon returns for its current dBm,
        /// and anything else gets "" (no image).
        /// </summary>
        public object getImage(object o)
        {
            Element element = o as Element;
            if (element != null)
            {
                switch (element.getType())
                {
                    case Element.ElementType.GroupSensors:
                        return "";
                    case Element.ElementType.OneSensor:
                        return DeviceState.getRfFormIcon(((DeviceElement)element).getCurrentDBM());
                    case Element.ElementType.GroupConfigurations:
                        return "config";
                    case Element.ElementType.GroupData:
                        return "chart";
                    case Element.ElementType.GroupFilters:
                        return "chart";
                    case Element.ElementType.GroupFiles:
                        return "chart";
                    case Element.ElementType.Config:
                        ConfigFileInfo cfi = element.getTag() as ConfigFileInfo;
                        if (cfi != null)
                            return cfi.GetImage();
                        return "config";
                    case Element.ElementType.OneData:
                        return "chart";
                    case Element.ElementType.OneRetrieval:
                        return "chart";
                    case Element.ElementType.OneFile:
                        return "chart";
                }
            }
            if (o is IDataProvider)
                return "chart";

            return "";
        }

        #region functions

        /// <summary>
        /// Rebuilds the whole tree on the UI thread, re-invoking itself from other threads. It
        /// saves the expanded nodes and the focused and top rows by full name, clears the list and
        /// creates a new root for the current grouping and archive option. It then re-expands and
        /// reselects, and scrolls the former top row back to the top. Errors are traced, and layout
        /// is resumed in finally. Refresh is enabled afterwards, and grouping and filters only if
        /// the list has rows.
        /// </summary>
        public void updateList()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Act(updateList));
            }
            else
            {
                List<string> expandedList = saveExpansion();

                OLVListItem item = _lstObjects.FocusedItem as OLVListItem;
                OLVListItem topItem = _lstObjects.TopItem as OLVListItem;
                string fItem = null, tItem = null;
                if (item != null && item.RowObject is Element) fItem = ((Element)item.RowObject).getFullName();
                if (topItem != null && topItem.RowObject is Element) tItem = ((Element)topItem.RowObject).getFullName();

                // Index -1 (no selection) is not a valid grouping, so BySensorAndName is used
                // instead.
                _presentationType = (PresentationType)_menuFilterType.SelectedIndex;
                if (_menuFilterType.SelectedIndex < 0)
                    _presentationType = PresentationType.BySensorAndName;

                _lstObjects.SuspendLayout();
                _lstObjects.BeginUpdate();

                _lstObjects.ClearCachedInfo();
                _lstObjects.ClearObjects();
                _root = null;

                try
                {
                    {
                        // root
                        if (_root == null)
                        {
                            _root = new GroupDeviceElement(_presentationType, SavedFilesManager.DEFAULT);
                            _root.setWithArchive(_showArchivedFiles ? null : false);
                            _lstObjects.AddObject(_root);
                            _lstObjects.Expand(_root);
                        }
                        else
                        {
                            _root.setPresentationType(_presentationType);
                            _root.setWithArchive(_showArchivedFiles ? null : false);
                            _root.updateChildren();
                            _lstObjects.RefreshObject(_root);
                        }

                        // Restoring expansion also selects each restored node; the previously
                        // focused row is then looked up and selected again by full name.
                        restoreExpanded(expandedList, true, false, true);

                        if (fItem != null)
                        {
                            findElementByFullName(null, fItem, false, true, false);
                        }
                    }
                    // Reassigning the filter makes the list apply it to the new objects.
                    _lstObjects.ModelFilter = _listFilter;
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("Error on savedSensors updateList : {0}", ex);
                }
                finally
                {
                    _lstObjects.EndUpdate();
                    _lstObjects.ResumeLayout();
                }

                try
                {
                    Element ret = null;
                    // The former top row is looked up without expanding or selecting. If it still
                    // exists, it is scrolled back to the top.
                    if (tItem != null)
                    {
                        ret = findElementByFullName(null, tItem, false, false, false);
                    }
                    if (ret != null)
                    {
                        _lstObjects.TopItemIndex = ((ListViewItem)_lstObjects.ModelToItem(ret)).Index;
                    }
                    if (ret != null)
                    {
                        _lstObjects.TopItemIndex = ((ListViewItem)_lstObjects.ModelToItem(ret)).Index;
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("Error on savedSensors updateList2 : {0}", ex);
                }

                _btnRefresh.Enabled = true;

                if (_lstObjects.Items.Count > 0)
                {
                    _menuFilterType.Enabled = true;
                    _menuFilter.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Returns the full names of all expanded objects, sorted so a parent name comes right
        /// before the names that extend it. restoreExpanded relies on this order to continue from
        /// its last match.
        /// </summary>
        private List<string> saveExpansion()
        {
            List<string> expList = new List<string>();

            foreach (Element el in this._lstObjects.ExpandedObjects)
            {
                expList.Add(el.getFullName());
            }
            expList.Sort();
            return expList;
        }

        /// <summary>
        /// Restore a previous expansion list 
        /// </summary>
        /// <param name="expList"></param>
        /// <param name="expand">expand ?</param>
        /// <param name="verifyExistance">Security in case a file is deleted we don't want to create a Request</param>
        /// <param name="select">select ?</param>
        private void restoreExpanded(List<string> expList, bool expand, bool verifyExistance, bool select)
        {
            List<Element> foundElements = new List<Element>();

            string lastPath = null;
            Element lastElement = null;
            // When a name extends the previous one and that one was found, only the part after the
            // separator is searched below the previous element. For example, after "A", the name
            // "A\0B" searches "B" under A. Otherwise the search starts again from the roots. An
            // identical name searches with an empty pattern.
            foreach (string exp in expList)
            {
                if (lastElement != null && exp.StartsWith(lastPath))
                {
                    // the last one was a match so check if we match for an inner expanded node
                    lastElement = findElementByFullName(lastElement, (exp.Length == lastPath.Length) ? string.Empty : exp.Substring(lastPath.Length + 1), expand, select, verifyExistance);
                }
                else
                    lastElement = findElementByFullName(null, exp, expand, select, verifyExistance);
                lastPath = exp;
            }
        }

        /// <summary>
        /// Matches the segment before the first '\0' against the names of root's children (or the
        /// list roots), then recurses into the match with the rest; a pattern without '\0' is the
        /// last segment. For example, "Root\0Dev\0Data" finds "Root", then "Dev" under it, then
        /// "Data". Each matched node on the way is expanded and passed to SelectObject as the flags
        /// ask. It returns the deepest element reached, null when a segment has no match, and root
        /// itself for a null pattern.
        /// </summary>
        private Element findElementByFullName(Element root, string pattern, bool expand, bool select, bool verifyExistance)
        {
            if (pattern == null)
                return root;

            string remaining = null;
            int idx = pattern.IndexOf('\0');
            if (idx < 0)
                idx = pattern.Length;
            else remaining = pattern.Substring(idx + 1);
            string thisPath = pattern.Substring(0, idx);
            IEnumerable children = null;
            if (root != null) children = root.getChildren();
            else children = _lstObjects.Roots;
            if (children != null)
            {
                foreach (Element el in children)
                {
                    // Names compare exactly and case-sensitively, and the first child with that
                    // name is used.
                    if (el.getName() == thisPath)
                    {
                        if (expand)
                            _lstObjects.Expand(el);
                        if (select || verifyExistance)
                            _lstObjects.SelectObject(el, select);
                        if (remaining != null)
                        {
                            return findElementByFullName(el, remaining, expand, select, verifyExistance);
                        }
                        return el;
                    }
                }
            }
            return null;
        }

        #endregion


        /// <summary>
        /// Reads the saved config as a device and opens a CDeviceWeb view unless a device with the
        /// same unique view id is already open; in both cases that id becomes the active device.
        /// Outside web API mode, the new view may start in editing mode (EditAutoOnLoad) and has
        /// its params view refreshed. If the file cannot be read, nothing happens.
        /// </summary>
        public static void showSavedConfig(ConfigFileInfo cfi, bool fromLoadedFiles, bool webApi)
        {
            CDevice device = null;
            IJIDevice idev = DeviceUtilities.ReadDevice(cfi.getDeviceSn(), cfi.getFilePath(), null, fromLoadedFiles, true);
            if (idev != null)
            {
                String deviceId = idev.getUniqueViewId();
                if (webApi)
                {
                    if (ControllerServices.getInstance().getDevice(deviceId, false) == null)
                    {
                        CDeviceWeb vDevice = new CDeviceWeb(idev);
                        vDevice.ShowView();
                        vDevice.setIsLoading(false);
                    }
                }
                else
                {
                    if (ControllerServices.getInstance().getDevice(deviceId, false) == null)
                    {
                        device = new CDeviceWeb(idev);
                        if (Settings.Instance.EditAutoOnLoad)
                        {
                            device.setIsEditing(true);
                        }
                        device.ShowView();
                        device.refreshParamsView();
                        device.setIsLoading(false);
                    }
                }
                ControllerServices.getInstance().setActiveDevice(deviceId);
            }
        }

        /// <summary>
        /// Any non-negative selection is stored in the settings, and the tree is always rebuilt.
        /// </summary>
        private void _menuFilterType_SelectedIndexChanged(object sender, EventArgs e)
        {
            int val = _menuFilterType.SelectedIndex;
            if (val >= 0)
                Settings.Instance.setConfigValue("SavedList_FilterType", _menuFilterType.SelectedIndex.ToString());
            updateList();
        }

        /// <summary>
        /// With force, the tree is rebuilt, which the archive option needs because the root
        /// receives that option when created. Otherwise only the filter is reapplied. The Filters
        /// menu is highlighted yellow with an icon while any filter or the archive option is
        /// active.
        /// </summary>
        public void updateFilter(bool force)
        {
            if (force)
            {
                updateList();
            }
            else
            {
                _lstObjects.ModelFilter = _listFilter;
            }
            if (_listFilter.IsFiltering || _showArchivedFiles)
            {
                _menuFilter.Image = global::com.zalrenex.welrilio.view.Properties.Resources.ets;
                _menuFilter.BackColor = Color.LightYellow;
            }
            else
            {
                _menuFilter.Image = null;
                _menuFilter.BackColor = Color.Transparent;
            }
        }

        /// <summary>
        /// Refreshes the devices that match serial and name strictly, then rebuilds the whole tree.
        /// </summary>
        public void updateList(string sn, string name, DataFileInfo[] savedData, ConfigFileInfo savedConfig)
        {
            List<DeviceElement> foundDevices = findDevices(null, sn, name, true, null);
            if (foundDevices != null && foundDevices.Count > 0)
            {
                foreach (DeviceElement dev in foundDevices)
                    dev.refresh();
            }
            updateList();
        }

        public void updateDeviceList(string sn, string name, DataFileInfo[] savedData, ConfigFileInfo savedConfig)
        {
            // Queues that update through DelayedDelegate with a 750 ms delay and the four
            // arguments in order.
            DelayedDelegate.Add(new Act<string, string, DataFileInfo[], ConfigFileInfo>(updateList), 750, new object[] { sn, name, savedData, savedConfig });
        }

        /// <summary>
        /// Model filter whose criteria all concern devices. A DeviceElement must pass every enabled
        /// check: connected, has data, has configs, and name contains the text ignoring case. Any
        /// other Element takes the result of its nearest ancestor. With no criterion set, every row
        /// passes.
        /// </summary>
        public class ConfigurableFilter : IModelFilter
        {
            #region props
            private string _filterByString;
            private bool _filterWithData;
            private bool _filterWithConfigurations;
            private bool _filterWithConnectedDevice;

            public string FilterByString
            {
                get
                {
                    return _filterByString;
                }
                // Trims the text and turns blank text into null, so it does not count as
                // filtering. For example, "  ab " becomes "ab" and "   " becomes null.
                set
                {
                    _filterByString = value;
                    if (_filterByString != null)
                        _filterByString = value.Trim();
                    if (string.IsNullOrEmpty(_filterByString))
                        _filterByString = null;
                }
            }

            public bool FilterWithData
            {
                get
                {
                    return _filterWithData;
                }
                set
                {
                    _filterWithData = value;
                }
            }

            public bool FilterWithConfigurations
            {
                get
                {
                    return _filterWithConfigurations;
                }
                set
                {
                    _filterWithConfigurations = value;
                }
            }

            public bool FilterWithConnectedDevice
            {
                get
                {
                    return _filterWithConnectedDevice;
                }
                set
                {
                    _filterWithConnectedDevice = value;
                }
            }

            public bool IsFiltering
            {
                get
                {
                    // for now all filters are for devices
                    if (_filterByString != null || _filterWithConfigurations || _filterWithConnectedDevice || _filterWithData)
                        return true;
                    return false;
                }
            }
            #endregion

            #region IModelFilter Members

            public bool Filter(object modelObject)
            {
                if (IsFiltering)
                {
                    if (modelObject is Element)
                    {
                        if (modelObject is DeviceElement)
                        {
                            DeviceElement d = (DeviceElement)modelObject;
                            if (_filterWithConnectedDevice && !d.isConnected())
                                return false;
                            if (_filterWithData && !d.hasData())
                                return false;
                            if (_filterWithConfigurations && !d.hasConfigs())
                                return false;
                            // While filtering by text, a device with no name is hidden. For
                            // example, text "ab" keeps "LAB-1" and hides "Device 7".
                            if (_filterByString != null && (d.getName() == null || d.getName().IndexOf(_filterByString, StringComparison.OrdinalIgnoreCase) < 0))
                                return false;
                        }
                        else
                        {
                            // A non-device element follows its parent up to the nearest device; an
                            // element without a parent passes.
                            Element e = (Element)modelObject;
                            if (e.getParent() != null)
                                return Filter(e.getParent());
                        }
                    }
                    return true;
                }
                return true;
            }

            #endregion
        }

        /// <summary>
        /// Mirrors the connected-only menu state and is set together with the filter flag.
        /// </summary>
        private bool _showOnlyConnected = false;
        /// <summary>
        /// The single filter instance shared by the list and the menu handlers.
        /// </summary>
        private ConfigurableFilter _listFilter = new ConfigurableFilter();
        /// <summary>
        /// Root of the tree; each updateList replaces it with a new one.
        /// </summary>
        private GroupDeviceElement _root = null;

        #region IU
        /// <summary>
        /// Debounces save notifications per serial. The first event for a serial starts a one-shot
        /// 1500 ms timer (period -1, so it fires once). Further events for the same serial before
        /// it fires restart the timer at 1500 ms.
        /// </summary>
        private void _somethingSaved(object sender, GEventArgs2<string, Object> args)
        {
            lock (_somethingSavedTimers)
            try
            {
                Timer timer;
                if (_somethingSavedTimers.TryGetValue(args.Value, out timer))
                {
                    timer.Change(1500, -1);
                    return;
                }
            }
            catch (Exception)
            {
            }
            lock (_somethingSavedTimers) _somethingSavedTimers[args.Value] = new System.Threading.Timer(_somethingSavedDelayed, args.Value, 1500, -1);
        }
        /// <summary>
        /// Runs on a thread-pool thread when the timer fires. It disposes and removes the timer,
        /// then re-invokes itself on the UI thread. There, if the list has rows, each device with
        /// that serial is refreshed while its expanded sub-nodes and focused row are kept. If no
        /// device is found, the whole tree is rebuilt. Exceptions are swallowed.
        /// </summary>
        private void _somethingSavedDelayed(Object sn)
        {
            lock (_somethingSavedTimers)
            try
            {
                Timer timer;
                if (_somethingSavedTimers.TryGetValue((string)sn, out timer))
                {
                    timer.Dispose();
                    _somethingSavedTimers.Remove((string)sn);
                }
            }
            catch (Exception)
            {
            }

            try
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new Act<Object>(_somethingSavedDelayed), new object[] { sn });
                }
                else
                {
                    if (_lstObjects.GetItemCount() > 0)
                    {
                        List<DeviceElement> foundDevices = findDevices(null, (string)sn, null, true, null);
                        // a device the list does not show yet comes with a full update
                        if (foundDevices == null || foundDevices.Count == 0)
                            updateList();
                        if (foundDevices != null)
                        {
                            foreach (DeviceElement dev in foundDevices)
                            {
                                try
                                {
                                    // The device's full name is read before refresh. Only the
                                    // expansion paths and focused row that start with it are
                                    // restored.
                                    string devPathPrefix = dev.getFullName();
                                    dev.refresh();
                                    List<string> expList = saveExpansion();

                                    // remove unnecesary items
                                    for (int i = 0; i < expList.Count; i++) if (!expList[i].StartsWith(devPathPrefix)) expList.RemoveAt(i--);

                                    OLVListItem item = _lstObjects.FocusedItem as OLVListItem;
                                    string tItem = null;
                                    if (item != null && item.RowObject is Element) tItem = ((Element)item.RowObject).getFullName();
                                    if (tItem != null && !tItem.StartsWith(devPathPrefix))
                                        tItem = null;

                                    // Only this device's subtree is redrawn, then its expansion
                                    // and the focused row are restored.
                                    _lstObjects.RefreshObject(dev);

                                    if (expList.Count > 0)
                                        restoreExpanded(expList, true, false, true);
                                    if (tItem != null)
                                        findElementByFullName(null, tItem, false, true, false);
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void _btnRefresh_Click(object sender, EventArgs e)
        {
            updateList();
        }
        /// <summary>
        /// Each check box sets one filter flag and reapplies the filter without rebuilding the
        /// tree.
        /// </summary>
        private void onlyConnectedDevicesToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            _listFilter.FilterWithConnectedDevice = _showOnlyConnected = onlyConnectedDevicesToolStripMenuItem.Checked;
            updateFilter(false);
        }
        private void onlyWithDataToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            _listFilter.FilterWithData = onlyWithDataToolStripMenuItem.Checked;
            updateFilter(false);
        }
        private void onlyWithConfigurationsToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            _listFilter.FilterWithConfigurations = onlyWithConfigurationsToolStripMenuItem.Checked;
            updateFilter(false);
        }

        private void showArchivedFilesToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            // Archived visibility is given to the root, so this option forces a full rebuild.
            _showArchivedFiles = showArchivedFilesToolStripMenuItem.Checked;
            updateFilter(true);
        }

        private void toolStripTextBox1_ModifiedChanged(object sender, EventArgs e)
        {
        }
        private void toolStripTextBox1_Validated(object sender, EventArgs e)
        {
            // The search text is applied on every text change and again on validation.
            _listFilter.FilterByString = toolStripTextBox1.Text;
            updateFilter(false);
        }

        private void toolStripTextBox1_TextChanged(object sender, EventArgs e)
        {
            _listFilter.FilterByString = toolStripTextBox1.Text;
            updateFilter(false);
        }

        private void toolStripTextBox1_KeyDown(object sender, KeyEventArgs e)
        {
            Keys keys = e.KeyCode;
            // Enter closes the Filters drop-down and moves focus to the pane; TextChanged has
            // already applied the filter.
            if (keys == Keys.Enter)
            {
                e.SuppressKeyPress = true;//stop the beep
                _menuFilter.HideDropDown();
                Focus();
            }
        }

        private void toolStripTextBox1_Leave(object sender, EventArgs e)
        {
        }
        #endregion
        #region Dispose, Dev Stuffs, ...

        /// <summary>
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Désigner généré par Windows Form

        /// Variable nécessaire au concepteur.
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel2;
        /// <summary>
        /// Tree list in virtual mode. Its columns call Element methods through AspectName, for
        /// example getName for the Name column.
        /// </summary>
        private TreeListView _lstObjects;
        private OLVColumn _colName;
        private OLVColumn _colDateFrom;
        private OLVColumn _colDateTo;
        private OLVColumn _colDataTypes;
        private OLVColumn _colRecordsNumber;
        private OLVColumn _colFileCreationDate;
        private OLVColumn _colRetrievalDate;
        /// <summary>
        /// Image list whose keys ("chart", "config", "rf_0" to "rf_5", "padlock" and others) are
        /// what getImage returns.
        /// </summary>
        private ImageList _imgList;
        private MenuStrip menuStrip1;
        private ToolStripComboBox _menuFilterType;
        private ToolStripMenuItem _menuFilter;
        private ToolStripMenuItem _btnRefresh;
        private ToolStripMenuItem onlyConnectedDevicesToolStripMenuItem;
        private ToolStripMenuItem onlyWithDataToolStripMenuItem;
        private ToolStripMenuItem onlyWithConfigurationsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem searchToolStripMenuItem;
        private ToolStripTextBox toolStripTextBox1;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem showArchivedFilesToolStripMenuItem;
        /// <summary>
        /// Chooses what updateList passes to setWithArchive: null when true, false otherwise. The
        /// Show archived files item toggles it.
        /// </summary>
        protected bool _showArchivedFiles;

        /// <summary>
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SavedList));
            this.panel2 = new System.Windows.Forms.Panel();
            this._lstObjects = new BrightIdeasSoftware.TreeListView();
            this._colName = new BrightIdeasSoftware.OLVColumn();
            this._colRetrievalDate = new BrightIdeasSoftware.OLVColumn();
            this._colDateFrom = new BrightIdeasSoftware.OLVColumn();
            this._colDateTo = new BrightIdeasSoftware.OLVColumn();
            this._colDataTypes = new BrightIdeasSoftware.OLVColumn();
            this._colRecordsNumber = new BrightIdeasSoftware.OLVColumn();
            this._colFileCreationDate = new BrightIdeasSoftware.OLVColumn();
            this._imgList = new System.Windows.Forms.ImageList(this.components);
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this._menuFilterType = new System.Windows.Forms.ToolStripComboBox();
            this._menuFilter = new System.Windows.Forms.ToolStripMenuItem();
            this._btnRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.onlyConnectedDevicesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.onlyWithDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.onlyWithConfigurationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.searchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripTextBox1 = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.showArchivedFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this._lstObjects)).BeginInit();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel2
            // 
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 434);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(427, 36);
            this.panel2.TabIndex = 1;
            // 
            // _lstObjects
            // 
            this._lstObjects.AllColumns.Add(this._colName);
            this._lstObjects.AllColumns.Add(this._colRetrievalDate);
            this._lstObjects.AllColumns.Add(this._colDateFrom);
            this._lstObjects.AllColumns.Add(this._colDateTo);
            this._lstObjects.AllColumns.Add(this._colDataTypes);
            this._lstObjects.AllColumns.Add(this._colRecordsNumber);
            this._lstObjects.AllColumns.Add(this._colFileCreationDate);
            this._lstObjects.AllowColumnReorder = true;
            this._lstObjects.AllowDrop = true;
            this._lstObjects.AlternateRowBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this._lstObjects.BackgroundImageTiled = true;
            this._lstObjects.CellEditEnterChangesRows = true;
            this._lstObjects.CellEditTabChangesRows = true;
            this._lstObjects.CheckBoxes = true;
            this._lstObjects.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._colName,
            this._colRetrievalDate,
            this._colDateFrom,
            this._colDateTo,
            this._colDataTypes,
            this._colRecordsNumber,
            this._colFileCreationDate});
            this._lstObjects.Cursor = System.Windows.Forms.Cursors.Default;
            this._lstObjects.Dock = System.Windows.Forms.DockStyle.Fill;
            this._lstObjects.EmptyListMsg = "This list is empty";
            this._lstObjects.FullRowSelect = true;
            this._lstObjects.GridLines = true;
            this._lstObjects.HideSelection = false;
            this._lstObjects.IsSimpleDragSource = true;
            this._lstObjects.IsSimpleDropSink = true;
            this._lstObjects.Location = new System.Drawing.Point(0, 27);
            this._lstObjects.Name = "_lstObjects";
            this._lstObjects.OwnerDraw = true;
            this._lstObjects.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this._lstObjects.SelectColumnsOnRightClickBehaviour = BrightIdeasSoftware.ObjectListView.ColumnSelectBehaviour.Submenu;
            this._lstObjects.SelectedColumnTint = System.Drawing.Color.FromArgb(((int)(((byte)(20)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this._lstObjects.ShowCommandMenuOnRightClick = true;
            this._lstObjects.ShowGroups = false;
            this._lstObjects.ShowImagesOnSubItems = true;
            this._lstObjects.ShowItemToolTips = true;
            this._lstObjects.Size = new System.Drawing.Size(427, 407);
            this._lstObjects.SmallImageList = this._imgList;
            this._lstObjects.SpaceBetweenGroups = 20;
            this._lstObjects.TabIndex = 3;
            this._lstObjects.TintSortColumn = true;
            this._lstObjects.TriStateCheckBoxes = true;
            this._lstObjects.UseAlternatingBackColors = true;
            this._lstObjects.UseCompatibleStateImageBehavior = false;
            this._lstObjects.UseFilterIndicator = true;
            this._lstObjects.UseFiltering = true;
            this._lstObjects.UseHyperlinks = true;
            this._lstObjects.View = System.Windows.Forms.View.Details;
            this._lstObjects.VirtualMode = true;
            // 
            // _colName
            // 
            this._colName.AspectName = "getName";
            this._colName.Hideable = false;
            this._colName.IsEditable = false;
            this._colName.Text = "Name";
            this._colName.Width = 200;
            // 
            // _colRetrievalDate
            // 
            this._colRetrievalDate.AspectName = "getRetrievalDate";
            this._colRetrievalDate.AutoCompleteEditor = false;
            this._colRetrievalDate.AutoCompleteEditorMode = System.Windows.Forms.AutoCompleteMode.None;
            this._colRetrievalDate.DisplayIndex = 6;
            this._colRetrievalDate.Text = "Retrieval";
            // 
            // _colDateFrom
            // 
            this._colDateFrom.AspectName = "getFirstDataDate";
            this._colDateFrom.AutoCompleteEditor = false;
            this._colDateFrom.AutoCompleteEditorMode = System.Windows.Forms.AutoCompleteMode.None;
            this._colDateFrom.DisplayIndex = 1;
            this._colDateFrom.Text = "First date";
            this._colDateFrom.Width = 80;
            // 
            // _colDateTo
            // 
            this._colDateTo.AspectName = "getLastDataDate";
            this._colDateTo.AutoCompleteEditor = false;
            this._colDateTo.AutoCompleteEditorMode = System.Windows.Forms.AutoCompleteMode.None;
            this._colDateTo.DisplayIndex = 2;
            this._colDateTo.Text = "Last Date";
            this._colDateTo.Width = 80;
            // 
            // _colDataTypes
            // 
            this._colDataTypes.AspectName = "getDataTypesProbes";
            this._colDataTypes.AutoCompleteEditor = false;
            this._colDataTypes.AutoCompleteEditorMode = System.Windows.Forms.AutoCompleteMode.None;
            this._colDataTypes.DisplayIndex = 3;
            this._colDataTypes.Text = "Data types";
            // 
            // _colRecordsNumber
            // 
            this._colRecordsNumber.AspectName = "getRecordsCount";
            this._colRecordsNumber.AutoCompleteEditor = false;
            this._colRecordsNumber.AutoCompleteEditorMode = System.Windows.Forms.AutoCompleteMode.None;
            this._colRecordsNumber.DisplayIndex = 4;
            this._colRecordsNumber.Text = "Records count";
            // 
            // _colFileCreationDate
            // 
            this._colFileCreationDate.AspectName = "getFileCreatedDate";
            this._colFileCreationDate.AutoCompleteEditor = false;
            this._colFileCreationDate.AutoCompleteEditorMode = System.Windows.Forms.AutoCompleteMode.None;
            this._colFileCreationDate.DisplayIndex = 5;
            this._colFileCreationDate.Text = "Creation date";
            this._colFileCreationDate.Width = 80;
            // 
            // _imgList
            // 
            this._imgList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_imgList.ImageStream")));
            this._imgList.TransparentColor = System.Drawing.Color.Transparent;
            this._imgList.Images.SetKeyName(0, "chart");
            this._imgList.Images.SetKeyName(1, "disk");
            this._imgList.Images.SetKeyName(2, "rf_0");
            this._imgList.Images.SetKeyName(3, "rf_1");
            this._imgList.Images.SetKeyName(4, "rf_2");
            this._imgList.Images.SetKeyName(5, "rf_3");
            this._imgList.Images.SetKeyName(6, "rf_4");
            this._imgList.Images.SetKeyName(7, "rf_5");
            this._imgList.Images.SetKeyName(8, "config");
            this._imgList.Images.SetKeyName(9, "connect");
            this._imgList.Images.Add("padlock", global::com.zalrenex.welrilio.view.Properties.Resources.gbo);
            this._imgList.Images.Add("animation", global::com.zalrenex.welrilio.view.Properties.Resources.dyn);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._menuFilterType,
            this._menuFilter,
            this._btnRefresh});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(427, 27);
            this.menuStrip1.TabIndex = 4;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // _menuFilterType
            // 
            this._menuFilterType.Name = "_menuFilterType";
            this._menuFilterType.Size = new System.Drawing.Size(121, 23);
            // 
            // _menuFilter
            // 
            this._menuFilter.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.onlyConnectedDevicesToolStripMenuItem,
            this.onlyWithDataToolStripMenuItem,
            this.onlyWithConfigurationsToolStripMenuItem,
            this.toolStripSeparator1,
            this.searchToolStripMenuItem,
            this.toolStripTextBox1,
            this.toolStripSeparator2,
            this.showArchivedFilesToolStripMenuItem});
            this._menuFilter.Name = "_menuFilter";
            this._menuFilter.Size = new System.Drawing.Size(50, 23);
            this._menuFilter.Text = "Filters";
            // 
            // _btnRefresh
            // 
            this._btnRefresh.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dyt;
            this._btnRefresh.Name = "_btnRefresh";
            this._btnRefresh.Size = new System.Drawing.Size(28, 23);
            this._btnRefresh.Click += new System.EventHandler(this._btnRefresh_Click);
            // 
            // onlyConnectedDevicesToolStripMenuItem
            // 
            this.onlyConnectedDevicesToolStripMenuItem.CheckOnClick = true;
            this.onlyConnectedDevicesToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.etp;
            this.onlyConnectedDevicesToolStripMenuItem.Name = "onlyConnectedDevicesToolStripMenuItem";
            this.onlyConnectedDevicesToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
            this.onlyConnectedDevicesToolStripMenuItem.Text = "Only connectedDevices";
            this.onlyConnectedDevicesToolStripMenuItem.CheckedChanged += new System.EventHandler(this.onlyConnectedDevicesToolStripMenuItem_CheckedChanged);
            // 
            // onlyWithDataToolStripMenuItem
            // 
            this.onlyWithDataToolStripMenuItem.CheckOnClick = true;
            this.onlyWithDataToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.ekp;
            this.onlyWithDataToolStripMenuItem.Name = "onlyWithDataToolStripMenuItem";
            this.onlyWithDataToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
            this.onlyWithDataToolStripMenuItem.Text = "Only with data";
            this.onlyWithDataToolStripMenuItem.CheckedChanged += new System.EventHandler(this.onlyWithDataToolStripMenuItem_CheckedChanged);
            // 
            // onlyWithConfigurationsToolStripMenuItem
            // 
            this.onlyWithConfigurationsToolStripMenuItem.CheckOnClick = true;
            this.onlyWithConfigurationsToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.gbk;
            this.onlyWithConfigurationsToolStripMenuItem.Name = "onlyWithConfigurationsToolStripMenuItem";
            this.onlyWithConfigurationsToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
            this.onlyWithConfigurationsToolStripMenuItem.Text = "Only with configurations";
            this.onlyWithConfigurationsToolStripMenuItem.CheckedChanged += new System.EventHandler(this.onlyWithConfigurationsToolStripMenuItem_CheckedChanged);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(202, 6);
            // 
            // searchToolStripMenuItem
            // 
            this.searchToolStripMenuItem.CheckOnClick = true;
            this.searchToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.gbm;
            this.searchToolStripMenuItem.Name = "searchToolStripMenuItem";
            this.searchToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
            this.searchToolStripMenuItem.Text = "Search";
            // 
            // toolStripTextBox1
            // 
            this.toolStripTextBox1.BackColor = System.Drawing.Color.LemonChiffon;
            this.toolStripTextBox1.Name = "toolStripTextBox1";
            this.toolStripTextBox1.Size = new System.Drawing.Size(100, 23);
            this.toolStripTextBox1.ToolTipText = "Search a device";
            this.toolStripTextBox1.ModifiedChanged += new System.EventHandler(this.toolStripTextBox1_ModifiedChanged);
            this.toolStripTextBox1.Leave += new System.EventHandler(this.toolStripTextBox1_Leave);
            this.toolStripTextBox1.Validated += new System.EventHandler(this.toolStripTextBox1_Validated);
            this.toolStripTextBox1.TextChanged += new System.EventHandler(this.toolStripTextBox1_TextChanged);
            this.toolStripTextBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.toolStripTextBox1_KeyDown);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(202, 6);
            // 
            // showArchivedFilesToolStripMenuItem
            // 
            this.showArchivedFilesToolStripMenuItem.CheckOnClick = true;
            this.showArchivedFilesToolStripMenuItem.Image = global::com.zalrenex.welrilio.view.Properties.Resources.gbl;
            this.showArchivedFilesToolStripMenuItem.Name = "showArchivedFilesToolStripMenuItem";
            this.showArchivedFilesToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
            this.showArchivedFilesToolStripMenuItem.Text = "Show archived files";
            this.showArchivedFilesToolStripMenuItem.CheckedChanged += new System.EventHandler(this.showArchivedFilesToolStripMenuItem_CheckedChanged);
            // 
            // SavedList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(427, 470);
            this.Controls.Add(this._lstObjects);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.menuStrip1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "SavedList";
            this.Text = "SavedList";
            ((System.ComponentModel.ISupportInitialize)(this._lstObjects)).EndInit();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion
    }
}

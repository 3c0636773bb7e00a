/*
 * Builds a parameter-editing panel from block and field definitions and keeps it in step with the
 * params holder. createUI turns each block into a bordered group whose fields become controls,
 * registered by full parameter name in _dicStringToElement. It then wires dependency links so that
 * a change in one control refreshes the elements that read it. Values come in through setParams
 * and AfterParameterUpdated, and go out through save, which copies each registered control value
 * into the holder. Each group switches between a read-only HTML summary and an edit sub-layout
 * through Edit, Apply and Cancel, and list groups add or delete numbered items built from
 * templates. Programmatic control updates must run with _isloading raised so change handlers
 * neither save nor cascade; _isSaving keeps holder notifications from echoing back while a save
 * writes.
 */
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using com.zalrenex.Windows.Forms;
using System.Collections.Generic;
using com.zalrenex.binary;
using System.Resources;
using System;
using System.IO;
using Net.Miginfocom.Winforms;
using TheArtOfDev.HtmlRenderer;
using TheArtOfDev.HtmlRenderer.WinForms;
using com.zalrenex.wijilib;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Localizer;
using System.Text.RegularExpressions;
using com.zalrenex.wijilib.config;
using System.Text;
using com.zalrenex.welrilio.model;
using System.Reflection;
using com.zalrenex.parser;
using com.zalrenex.welrilio.view.Forms.Controls;

namespace com.zalrenex.welrilio.view.Forms
{
    public class VConfig : Panel, IVConfig, IAdvancedForm
    {

        #region controls
        /// <summary>
        /// Shared HTML tooltip; the cell-based addControlLabel attaches each field's translated
        /// "info.&lt;field&gt;" text to its label through it.
        /// </summary>
        private HtmlToolTip _toolTips;
        private System.Windows.Forms.FlowLayoutPanel _buttonPanel;
        /// <summary>
        /// Scrolling root layout. createUI clears it and adds one group layout per block, and
        /// updateControl scrolls it to bring a jumped-to group into view.
        /// </summary>
        private MigLayout migLayout;
        /// <summary>
        /// A counter rather than a flag, so nested loads stack: createUI, setParams and
        /// AfterParameterUpdated increment it on entry and decrement it on exit. While it is above
        /// zero, ValueChangedHandler, stateChanged, oldChanged, AfterParameterUpdated and save
        /// return at once. This keeps values pushed into controls by code from being saved back or
        /// starting link refreshes.
        /// </summary>
        private int _isloading = 0;
        /// <summary>
        /// Held above zero by save while it writes into the params holder. If the holder reports
        /// those writes through AfterUpdateFinal, AfterParameterUpdated ignores them instead of
        /// pushing them back into controls, and a nested save returns at once.
        /// </summary>
        private int _isSaving = 0;
        /// <summary>
        /// Filled once in the constructor by FormsUtilities.AddControls with the controls present
        /// on the panel at that time.
        /// </summary>
        private IDictionary<string, System.Windows.Forms.Control> _controls;
        private VBridgeBox _principalView;
        // Raised after an edited value is saved into the parameters.
        public event EventHandler ValuesChanged;
        private System.Windows.Forms.Button _configButton;
        protected bool _uiCreated;
        /// <summary>
        /// Elements with a needed variable starting with "//state/"; stateChanged refreshes them.
        /// UpdateElementLinks creates the list on the first such link, so it stays null until one
        /// appears.
        /// </summary>
        private List<UIElement> _stateLinked;
        /// <summary>
        /// Elements with a needed variable starting with "//old/"; oldChanged refreshes them.
        /// Created lazily in the same way as _stateLinked.
        /// </summary>
        private List<UIElement> _oldLinked;
        /// <summary>
        /// Set through setController. createUI, setParams, save and the button handlers dereference
        /// it without a null check, so it must be set before any of them runs.
        /// </summary>
        private ICBridgeBox _controller;
        /// <summary>
        /// The templated params are fetched through the controller on each call rather than cached,
        /// so they follow whatever current params the controller holds.
        /// </summary>
        public ITemplatedParams getTemplatedParams()
        {
            return _controller.getTemplatedParams();
        }
        public IParamsHolder getParamsHolder()
        {
            return getTemplatedParams().getParamsHolder();
        }
        /// <summary>
        /// Reference to the last dictionary passed to setParams; it is not copied. It is separate
        /// from UIGroup._currentValues, which holds the per-group snapshot taken on Edit.
        /// </summary>
        private IDictionary<string, object> _currentValues;
        /// <summary>
        /// Declared with new, so it hides Control.Enabled instead of overriding it. The panel stays
        /// enabled; this setter toggles the bottom button panel and each group's own buttons or
        /// layouts. Code holding the panel as a plain Control sets the base property and bypasses
        /// all of this.
        /// </summary>
        public new bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                {
                    if (_controller != null)
                    {
                        _controller.isLoadedDevice();
                    }
                }
                {
                    _buttonPanel.Enabled = value;
                }
                // For each group, an Add button takes precedence. It is enabled only when enabling
                // and at least one addable template exists; a null _addInfos lifts the comparison
                // to false. A group without one toggles its edit sub-layout, or its outer layout
                // when it has no sub-layout.
                foreach (UIGroup g in _dicStringToGroup.Values)
                {
                    // A failure on one group is swallowed so the remaining groups are still
                    // processed.
                    try
                    {
                        if (g._buttonAdd != null)
                        {
                            g._buttonAdd.Enabled = value && g._addInfos?.Count > 0;
                        }
                        else if (g._subLayout != null)
                        {
                            g._subLayout.Enabled = value;
                        }
                        else if (g._layout != null)
                        {
                            g._layout.Enabled = value;
                        }
                        if (g._buttonValidate != null)
                        {
                            g._buttonValidate.Enabled = value;
                        }
                        if (g._buttonRemove != null)
                        {
                            g._buttonRemove.Enabled = value;
                        }
                    }
                    catch
                    {

                    }
                }
                // Runs last so launch-action controls end up with their device-dependent state
                // rather than just the value set above.
                updateEnabledActions();
            }
        }
        /// <summary>
        /// Recomputes the save button caption and the enabled state of each launch-action control
        /// from the device state the controller reports. Does nothing until a controller is set.
        /// </summary>
        public void updateEnabledActions()
        {
            if (_controller != null)
            {
                bool isOn = _controller.isLoadedDevice();
                // isOff needs both getIsForcedOff and isV3 to report true; a forced-off flag alone
                // leaves isOff false.
                bool isOff = _controller.getIsForcedOff() && _controller.isV3();
                // Text and resource ID are both set, so a later UpdateResourceStrings keeps the
                // chosen key instead of going back to the constructor's "ui.button_save".
                if (isOn)
                {
                    _configButton.Text = localizer1.ResourceManager.GetString("ui.button_save_no_device");
                    localizer1.SetResourceID(_configButton, "ui.button_save_no_device");
                }
                else
                {
                    _configButton.Text = localizer1.ResourceManager.GetString("ui.button_save");
                    localizer1.SetResourceID(_configButton, "ui.button_save");
                }
                // A launch-action control follows _enabled only when two gates pass: it is active
                // on a loaded device or none is loaded, and it is active on an off device or the
                // device is not off. Example: isOn true with isActiveOnLoadedDevice false fails
                // the first gate, so the control is disabled even when _enabled is true. Controls
                // that are not launch actions are left as they are.
                foreach (UIElement e in _dicStringToElement.Values)
                {
                    if (e._control is ILaunchActionControl)
                    {
                        ILaunchActionControl lac = (ILaunchActionControl)e._control;
                        if (lac.isActiveOnLoadedDevice() || !isOn)
                        {
                            if (lac.isActiveOnOffDevice() || !isOff)
                            {
                                e._control.Enabled = _enabled;
                                continue;
                            }
                        }
                        e._control.Enabled = false;
                    }
                }
                // The same two gates for each group's default-action control; the continue only
                // skips the disabling line for that group.
                foreach (UIGroup g in _dicStringToGroup.Values)
                {
                    try
                    {
                        if (g._buttonDefaultAction?._control is ILaunchActionControl)
                        {
                            ILaunchActionControl lac = (ILaunchActionControl)g._buttonDefaultAction._control;
                            if (lac.isActiveOnLoadedDevice() || !isOn)
                            {
                                if (lac.isActiveOnOffDevice() || !isOff)
                                {
                                    g._buttonDefaultAction._control.Enabled = _enabled;
                                    continue;
                                }
                            }
                            g._buttonDefaultAction._control.Enabled = false;
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        #endregion

        #region local data

        private Dictionary<Control, UIGroup> _dicControlToGroup = new Dictionary<Control, UIGroup>();
        /// <summary>
        /// Groups by full name: top-level blocks, list headers ending in "[]" and list items.
        /// createGroup adds them and deleteGroup removes them; the subgroups made by createSubGroup
        /// are kept in their parent's _subGroups, not here.
        /// </summary>
        private Dictionary<string, UIGroup> _dicStringToGroup = new Dictionary<string, UIGroup>();
        /// <summary>
        /// Controls that edit a whole list, keyed by the list name up to and including '['; for
        /// "sensors[]" the key is "sensors[". isInMultiElement matches keys as prefixes, so
        /// setParams leaves those values to setMultiElementParams.
        /// </summary>
        private Dictionary<string, UIElement> _dicStringToMultiElement = new Dictionary<string, UIElement>();
        /// <summary>
        /// Field elements and group-header elements by full parameter name. getParams reads exactly
        /// these controls, and setParams and AfterParameterUpdated look values up here.
        /// </summary>
        internal Dictionary<string, UIElement> _dicStringToElement = new Dictionary<string, UIElement>();
        private bool _enabled = true;
        /// <summary>
        /// Elements whose display depends on other values: those that link to another field, take
        /// their unit from another value, or show post-text. UpdateElementLinks fills it; setParams
        /// and refreshAllComputed refresh it.
        /// </summary>
        public List<UIElement> _elementsToUpdate = new List<UIElement>();
        /// <summary>
        /// Last visibility set through setVisible, per control. A control without an entry counts
        /// as visible.
        /// </summary>
        private Dictionary<Control, bool> _visibleDic = new Dictionary<Control, bool>();
        private System.ComponentModel.IContainer components;
        private Localizer.Localizer localizer1;
        /// <summary>
        /// Defaults only; the constructor and createUI replace all four colors with the Settings
        /// values.
        /// </summary>
        System.Drawing.Color _titleColor = System.Drawing.Color.FromArgb(255, 230, 241, 246);
        System.Drawing.Color _separatorColor = System.Drawing.Color.FromArgb(255, 214, 225, 230);
        System.Drawing.Color _groupColor = System.Drawing.Color.FromArgb(255, 250, 250, 250);
        System.Drawing.Color _subtitleColor = System.Drawing.Color.FromArgb(255, 218, 218, 218);
        #endregion

        #region constructor
        /// <summary>
        /// Builds the fixed shell: the root layout filling the panel and the bottom button panel
        /// with the save button. _isloading stays at 1 meanwhile, so nothing done here counts as a
        /// user edit. createUI adds the groups later.
        /// </summary>
        public VConfig(VBridgeBox principalView)
        {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            _isloading = 1;
            if (principalView != null)
            {
                // The font is copied first because the save button font is derived from it at 1.5
                // times the size; 8.25 pt gives 12.375 pt.
                this.Font = principalView.Font;
            }
            InitializeComponent();

            _toolTips = new HtmlToolTip();
            _toolTips.ShowAlways = true;
            migLayout = new Net.Miginfocom.Winforms.MigLayout("hidemode 1,gap 0,wrap 2", "[fill, al left,pref!,800lp]0[fill, al left,pref!]0", "[al top,min!]10[al top,min!]10");
            this.migLayout.Name = "MainLayout";
            this.migLayout.AutoScroll = true;
            _principalView = principalView;
            migLayout.Dock = DockStyle.Fill;
            this.Controls.Add(migLayout);
            _buttonPanel = new FlowLayoutPanel();
            _buttonPanel.Dock = DockStyle.Bottom;
            _buttonPanel.AutoSize = true;
            _buttonPanel.AutoSizeMode = AutoSizeMode.GrowOnly;
            _configButton = new System.Windows.Forms.Button();
            _configButton.Font = new System.Drawing.Font(this.Font.FontFamily, ((this.Font.Size * 1.5f)));
            _configButton.AutoSize = true;
            _configButton.AutoSizeMode = AutoSizeMode.GrowOnly;
            _configButton.MinimumSize
                = _configButton.Size = new System.Drawing.Size(500, 35);
            _configButton.Margin = new Padding(150, 5, 0, 0);
            _configButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            _configButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            _configButton.Image = global::com.zalrenex.welrilio.view.Properties.Resources.eqz;
            // Placeholder caption. The resource key is attached just below and the localizer's
            // ResourceManager is set afterwards, so translated text replaces it when resource
            // strings are refreshed.
            _configButton.Text = "Enregistrer les paramètres";
            _configButton.Click += _configButton_Click;
            _buttonPanel.Controls.Add(_configButton);
            localizer1.SetResourceID(_configButton, "ui.button_save");
            this.Controls.Add(_buttonPanel);
            // The default translation manager is only a fallback; createUI switches to the
            // templated params' base resource manager when there is one.
            localizer1.ResourceManager = TranslationManager.Default;
            _controls = new Dictionary<string, Control>();
            FormsUtilities.AddControls(this, _controls);
            // Settings colors override the field defaults. createUI reads them again so a rebuilt
            // form uses the current settings.
            _titleColor = Settings.Instance.TitleColor;
            _subtitleColor = Settings.Instance.SubtitleColor;
            _separatorColor = Settings.Instance.SeparatorColor;
            _groupColor = Settings.Instance.GroupColor;
            this._isloading = 0;
        }
        #endregion

        #region contruction

        /// <summary>
        /// With a device loaded, the user is first asked for a configuration name; an empty or null
        /// answer stores null rather than an empty name. Then the controller saves the view
        /// parameters whether or not a device is loaded.
        /// </summary>
        private void _configButton_Click(object sender, EventArgs e)
        {
            if (_controller.isLoadedDevice())
            {
                string name = ViewServices.getInstance().AskConfigName();
                _controller.getModel().getCurrentParams().setConfigName((string.IsNullOrEmpty(name)) ? null : name);
            }
            _controller.saveViewParameters();
        }

        /// <summary>
        /// Creates the UI form a list.
        /// </summary>
        /// <param name="infos">List of blocks (groups of fields)</param>
        public void createUI(List<KeyValuePair<string, List<KeyValuePair<string, IFieldInfo>>>> infos)
        {
            // Invoke blocks until the UI thread has built the form, so a caller on another thread
            // finds the UI complete when the call returns.
            if (InvokeRequired)
            {
                Invoke(new Act<List<KeyValuePair<string, List<KeyValuePair<string, IFieldInfo>>>>>(this.createUI), infos);
                return;
            }
            // Incremented rather than set, so a createUI reached from setParams keeps the outer
            // load guard active when it decrements.
            _isloading++;
            _titleColor = Settings.Instance.TitleColor;
            _subtitleColor = Settings.Instance.SubtitleColor;
            _separatorColor = Settings.Instance.SeparatorColor;
            _groupColor = Settings.Instance.GroupColor;
            this.migLayout.SuspendLayout();

            try
            {
                List<UIGroup> reloads = new List<UIGroup>();
                // The inner try catches construction errors so localization, hiding of the
                // advanced buttons and layout resumption still run for the groups built so far.
                try
                {
                    // Element and group registries are emptied before rebuilding, so old names no
                    // longer resolve to controls that left the layout.
                    _elementsToUpdate.Clear();
                    _dicStringToElement.Clear();
                    _dicStringToGroup.Clear();
                    migLayout.Controls.Clear();
                    ResourceManager rm = getTemplatedParams().getBaseResourceManager();
                    if (rm != null)
                    {
                        localizer1.ResourceManager = rm;
                    }
                    foreach (KeyValuePair<string, List<KeyValuePair<string, IFieldInfo>>> kvp in infos)
                    {
                        // resumeLayouts is false, so each group's layouts stay suspended until the
                        // reloads loop below. A block with no fields yields null and is skipped.
                        UIGroup g = createGroup(kvp.Key, kvp.Value, false, false, false);
                        if (g == null)
                        {
                            continue;
                        }
                        reloads.Add(g);
                        migLayout.add(g._layout, "wrap 0");
                    }
                    // Links are wired only after every block is built, so any element a link names
                    // has already been created.
                    foreach (var kvp in _dicStringToElement)
                    {
                        UpdateElementLinks(kvp.Key, kvp.Value);
                    }
                }
                catch (Exception cui)
                {
                    Trace.TraceError("Error creating new UI : {0}\r\n {1}", cui.Message, cui.StackTrace);
                }
                localizer1.UpdateResourceStrings();
                // A new form starts in display mode, so each advanced-parameters button is hidden.
                // hardResumeLayout shows it again on Edit when the group has advanced fields.
                foreach (UIGroup group in _dicStringToGroup.Values)
                {
                    if (group._buttonAdvancedParameters != null)
                    {
                        setVisible(group._buttonAdvancedParameters, false);
                    }
                }
                // Resumes the layouts that createGroup left suspended, sub-layout before outer
                // layout.
                foreach (UIGroup g in reloads)
                {
                    if (g?._subLayout != null)
                    {
                        g._subLayout.ResumeLayout();
                    }
                    if (g?._layout != null)
                    {
                        g._layout.ResumeLayout();
                    }
                }
            }
            catch (Exception ce)
            {
                Trace.TraceWarning("Error CreateUI : " + ce + "\r\n" + ce.StackTrace);
            }
            this.migLayout.ResumeLayout();
            // Lets setParams skip building the form again.
            _uiCreated = true;
            _isloading--;
        }
        /// <summary>
        /// Rewires one element's dependencies. Its change handler is removed and then added, so
        /// repeated calls such as those from addSubGroup leave one subscription. Each needed
        /// variable not starting with "//" names a target; the element joins the target's _links,
        /// so a change on the target makes ValueChangedHandler refresh it. The element also joins
        /// _elementsToUpdate.
        /// </summary>
        public void UpdateElementLinks(string name, UIElement element)
        {
            try
            {
                IEnumerable<string> neededLinks = element.getNeededVariables();
                setValueChangedHandler(element, false);
                setValueChangedHandler(element, true);

                if (neededLinks != null)
                {
                    foreach (string link in neededLinks)
                    {
                        string target = link;
                        int p;
                        // Links starting with "//" name no element. "//state/..." and "//old/..."
                        // register the element for stateChanged and oldChanged; any other "//"
                        // link is ignored here.
                        if (link.IndexOf("//") == 0)
                        {
                            if (link.IndexOf("//state/") == 0)
                            {
                                if (_stateLinked == null)
                                {
                                    _stateLinked = new List<UIElement>();
                                }
                                _stateLinked.Add(element);
                            }
                            if (link.IndexOf("//old/") == 0)
                            {
                                if (_oldLinked == null)
                                {
                                    _oldLinked = new List<UIElement>();
                                }
                                _oldLinked.Add(element);
                            }
                        }
                        else
                        {
                            // A '#' after the first character cuts off the suffix before lookup,
                            // so "speed#max" looks up "speed". A '#' at index 0 gives p = 0, and
                            // the whole link is used.
                            if ((p = link.IndexOf("#")) > 0)
                            {
                                target = link.Substring(0, p);
                            }
                            UIElement el = element.findElement(target);
                            if (el != null)
                            {
                                // First dependent for this target: the target's handler is
                                // reattached with the same remove-then-add pair, so its changes
                                // reach ValueChangedHandler.
                                if (el._links == null)
                                {
                                    el._links = new List<UIElement>();
                                    setValueChangedHandler(el, false);
                                    setValueChangedHandler(el, true);
                                }
                                if (!el._links.Contains(element))
                                {
                                    el._links.Add(element);
                                }
                            }
                            if (!_elementsToUpdate.Contains(element))
                            {
                                _elementsToUpdate.Add(element);
                            }
                        }
                    }
                }
                // An element with a unit label also depends on the variables its unit text is
                // built from, so those targets list it in their _links too. getUnitLinks returns
                // null for literal units, and "//" links are skipped in this pass.
                if (element._unit != null)
                {
                    neededLinks = getUnitLinks(element._configInfos, element.getTopGroup());
                    if (neededLinks != null)
                    {
                        foreach (string link in neededLinks)
                        {
                            string target = link;
                            int p;
                            if (link.IndexOf("//") != 0)
                            {
                                if ((p = link.IndexOf("#")) > 0)
                                {
                                    target = link.Substring(0, p);
                                }
                                UIElement el = element.findElement(target);
                                if (el != null)
                                {
                                    if (el._links == null)
                                    {
                                        el._links = new List<UIElement>();
                                        setValueChangedHandler(el, false);
                                        setValueChangedHandler(el, true);
                                    }
                                    if (!el._links.Contains(element))
                                    {
                                        el._links.Add(element);
                                    }
                                }
                                if (!_elementsToUpdate.Contains(element))
                                {
                                    _elementsToUpdate.Add(element);
                                }
                            }
                        }
                    }
                }
                // Elements with post-text are refreshed by refreshAllComputed even when they link
                // to nothing.
                if ((element._postText != null) && !_elementsToUpdate.Contains(element))
                {
                    _elementsToUpdate.Add(element);
                }
                // Brings the element's display up to date with the wiring just set.
                element.updateInfos();
            }
            catch (Exception x)
            {
                // Errors are logged and swallowed, so the caller's loop goes on with the next
                // element.
                Trace.TraceInformation("Error VCONFIG.UpdateLinks : " + x + "\r\n" + x.StackTrace);
            }
        }
        public bool setControlValue(UIElement el, object value)
        {
            if (el == null)
            {
                return false;
            }
            return el.setControlValue(value);
        }
        /// <summary>
        /// Attaches or detaches ValueChangedHandler through the element; a null element returns
        /// false.
        /// </summary>
        public bool setValueChangedHandler(UIElement el, bool set)
        {
            if (el == null)
            {
                return false;
            }
            return el.setValueChangedHandler(set, ValueChangedHandler);
        }
        /// <summary>
        /// Refreshes the elements tied to "//state/" values. It is ignored while loading, and an
        /// exception from one element ends the pass silently.
        /// </summary>
        public void stateChanged(object sender, EventArgs e)
        {
            if (_isloading > 0)
            {
                return;
            }
            
            if (_stateLinked != null)
            {
                try
                {
                    foreach (UIElement el in _stateLinked)
                    {
                        el.updateInfos();
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Same as stateChanged, for elements tied to "//old/" values.
        /// </summary>
        public void oldChanged(object sender, EventArgs e)
        {
            if (_isloading > 0)
            {
                return;
            }
            if (_oldLinked != null)
            {
                try
                {
                    foreach (UIElement el in _oldLinked)
                    {
                        el.updateInfos();
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Handles a change in a user-edited control. All registered control values are saved to
        /// the holder; the group passed is null, so save skips the group-text step. Then
        /// ValuesChanged is raised and each element in the changed element's _links is refreshed.
        /// The parent's sub-layout is suspended meanwhile so layout is computed once.
        /// </summary>
        private void ValueChangedHandler(object sender, EventArgs args)
        {
            if (_isloading > 0)
            {
                return;
            }
            UIGroup g = null;
            save(g);
            ValuesChanged?.Invoke(this, args);
            Control ctrl = sender as Control;
            // The control's Tag carries its UIElement, set when the control was created. A control
            // without one only triggers the save and the event.
            if (ctrl?.Tag is UIElement element)
            {
                if (element._links != null)
                {
                    try
                    {
                        if (element._parent?._subLayout != null)
                        {
                            element._parent._subLayout.SuspendLayout();
                        }
                        foreach (UIElement el in element._links)
                        {
                            el.updateInfos();
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        if (element._parent?._subLayout != null)
                        {
                            element._parent._subLayout.ResumeLayout();
                        }
                    }
                }
            }
        }
        public object getControlValue(UIElement el)
        {
            if (el == null)
            {
                return null;
            }
            return el.getControlValue();
        }
        /// <summary>
        /// Multi-sensor choosers clear their checks only when uncheck is true; single
        /// SensorChooseControl instances are reset with false whatever is passed.
        /// </summary>
        public void initSensorsRSSI(bool uncheck)
        {
            foreach (UIElement el in _dicStringToMultiElement.Values)
            {
                if (el._control is VBridgeBoxSensorChooser)
                {
                    ((VBridgeBoxSensorChooser)el._control).initSensors(uncheck);
                }
            }
            foreach (UIElement el in _dicStringToElement.Values)
            {
                if (el._control is SensorChooseControl)
                {
                    ((SensorChooseControl)el._control).initSensors(false);
                }
            }
        }
        /// <summary>
        /// Forwards one sensor report. Multi-sensor choosers get all details; single
        /// SensorChooseControl instances get only the name and RF level.
        /// </summary>
        public void AddSensorToList(string sensorName, float rfLevel, bool check, bool showError, DateTime lastPing, int pingSeconds)
        {
            foreach (UIElement el in _dicStringToMultiElement.Values)
            {
                if (el._control is VBridgeBoxSensorChooser)
                {
                    ((VBridgeBoxSensorChooser)el._control).AddSensorToList(sensorName, rfLevel, check, showError, lastPing, pingSeconds);
                }
            }
            foreach (UIElement el in _dicStringToElement.Values)
            {
                if (el._control is SensorChooseControl)
                {
                    ((SensorChooseControl)el._control).AddSensor(sensorName, rfLevel);
                }
            }
        }
        public IFieldInfoWithContext getDefinition(string name)
        {
            return getTemplatedParams().getDefinition(name);
        }
        /// <summary>
        /// Changes visibility only when it differs from the recorded state, and returns whether
        /// anything changed. Without a record, true does nothing and returns false, because a new
        /// control is visible by default; false hides the control and records it. Example:
        /// setVisible(c, false) hides and returns true; setVisible(c, true) then shows and returns
        /// true; a second true returns false.
        /// </summary>
        public bool setVisible(Control c, bool value)
        {
            bool save;
            if (_visibleDic.TryGetValue(c, out save))
            {
                if (save != value)
                {
                    c.Visible = value;
                    _visibleDic[c] = value;
                    return true;
                }
            }
            else if (!value)
            {
                c.Visible = value;
                _visibleDic[c] = value;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Builds one group: a bordered layout l with a title row, optional image and info icon, a
        /// read-only HTML summary in _html, and a hidden edit sub-layout l1 for the field controls.
        /// The group is then registered in _dicStringToGroup. A name ending in ']' is a list
        /// header, made of one list-wide control or an Add split button; other names take their
        /// template from the first field. With resumeLayouts false, both layouts stay suspended for
        /// the caller to resume, except on the Add-button path, which resumes them itself. showEdit
        /// sets whether the summary starts shown.
        /// </summary>
        public UIGroup createGroup(string name, List<KeyValuePair<string, IFieldInfo>> controls, bool resumeLayouts, bool sub, bool showEdit)
        {
            UIGroup r = new UIGroup(this);
            r._name = name;
            MigLayout l = new MigLayout("hidemode 1,gap 0,ins 0", "[min!][fill, al left,grow]0[al right, min!]0", "[al top,min!]0");
            l.SuspendLayout();
            l.BorderStyle = ButtonBorderStyle.Solid;
            l.BorderColor = sub ? _subtitleColor : _titleColor;
            l.setRowBackColor(0, _titleColor);
            l.BorderSize = 2;
            l.Name = "Group " + name;
            l.AutoScroll = false;
            r._layout = l;
            l.BackColor = _groupColor;
            IBlockInfo infos;
            IFieldInfoWithContext definition = null;
            // List header. When the definition carries a control type, one control edits the whole
            // list instead of numbered item groups.
            if (name[name.Length - 1] == ']') //Add button
            {
                definition = getDefinition(name);
                infos = null;
                if (definition != null && definition.getControlType() != null)
                {
                    Control c = createControl(new KeyValuePair<string, IFieldInfo>(name, definition.withoutContext()), localizer1, false, r);
                    c.Padding = c.Margin = new Padding(0, 0, 0, 0);
                    r._control = new UIElement(this, name, definition.withoutContext(), r)
                    {
                        _control = c
                    };
                    // Registered by the prefix up to and including '[': "sensors[]" is stored as
                    // "sensors[", which every item name such as "sensors[2].x" starts with.
                    if (c is IMultipleElementControl)
                    {
                        _dicStringToMultiElement[name.Substring(0, name.LastIndexOf('[') + 1)] = r._control;
                    }
                }
                else
                {
                    // Without a list-wide control, items are added through this button. Its Tag
                    // points back to the group for buttonAdd_Click, and updateGroupTranslations
                    // fills its drop-down menu.
                    r._buttonAdd = new SplitButton();
                    r._buttonAdd.Padding = r._buttonAdd.Margin = new Padding(0, 0, 0, 0);
                    r._buttonAdd.Text = "Add";

                    r._buttonAdd.Tag = r;
                    r._buttonAdd.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dxw;
                    r._buttonAdd.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
                    r._buttonAdd.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
                    localizer1.SetResourceID(r._buttonAdd, "ui.button_add");
                    r._buttonAdd.Click += this.buttonAdd_Click;
                }
            }
            else
            {
                if (controls == null || controls.Count == 0)
                {
                    return null;
                }
                // All fields of an ordinary block share one template, taken from the first field.
                infos = controls[0].Value.getTemplate();
            }
            r._template = infos;
            if (infos != null)
            {
                if (infos.getImageObject() is System.Drawing.Image)
                {
                    Image img = infos.getImageObject() as System.Drawing.Image;
                    PictureBox pic = new System.Windows.Forms.PictureBox();
                    pic.Image = img;
                    pic.Size = img.Size;
                    pic.Padding = pic.Margin = new Padding(0);
                    pic.BackColor = System.Drawing.Color.Transparent;
                    l.add(pic);
                }
            }
            LabelName label = new LabelName(name);
            label.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            label.Padding = new System.Windows.Forms.Padding(10, 1, 3, 1);
            label.BackColor = _titleColor;
            label.Font = new System.Drawing.Font(label.Font.FontFamily, label.Font.Size * 1.2f);
            label.ForeColor = System.Drawing.Color.Black;
            // Title text turns white when the weighted brightness 0.33R + 0.59G + 0.11B is at most
            // 180. The default title color 230, 241, 246 gives about 245.2, so the text stays
            // black.
            if (((_titleColor.R * 0.33) + (_titleColor.G * 0.59) + (0.11 * _titleColor.B)) <= 180)
            {
                label.ForeColor = System.Drawing.Color.White;
            }
            r._title = label;
            string groupName = null;
            // Group name used in translation keys. For a list header it is the name without "[]",
            // cleaned by the holder, or the definition's full name when the cleaned name contains
            // it. Otherwise it is the part after the first "].", so "items[3].filter" gives
            // "filter"; a name without "]." leaves it null.
            if (name[name.Length - 1] == ']')
            {
                groupName = name.Replace("[]", "");
                groupName = getTemplatedParams().getParamsHolder().cleanDefinitionName(groupName);
                if (definition != null)
                {
                    if (definition.getTemplate() != null)
                    {
                        if (groupName.Contains(definition.fullName()))
                            groupName = definition.fullName();
                    }
                }
            }
            else
            {
                int p = name.IndexOf("].");
                if (p > 0) groupName = name.Substring(p + 2);
            }
            if (infos != null)
            {
                label.Text = infos.getTranslatedName(null);
            }
            else if (definition?.getTemplate() != null)
            {
                label.Text = definition.getTemplate().getTranslation(groupName, groupName);
            }
            else
            {
                label.Text = localizer1.ResourceManager.GetString(groupName);
            }
            string info = null;
            if (infos != null)
            {
                info = infos.getTranslation("info." + groupName, string.Empty, Thread.CurrentThread.CurrentUICulture);
            }
            else
            {
                TranslationManager tm = new TranslationManager();
                tm.ResourceManagers.Clear();
                tm.AddResourceManager(localizer1.ResourceManager);
                TranslatedString ts = new TranslatedString("info." + groupName, tm);
                info = ts.Translation;
                // A translation equal to its own key counts as missing, so no info panel is built.
                if (string.Equals(info, "info." + groupName)) info = null;
            }
            bool hideInfo = false;
            // When the user closed this info earlier, a "hideinfo:" setting exists. The icon is
            // then shown so the info can be reopened, and the info panel starts hidden.
            if (!string.IsNullOrEmpty(info))
            {
                hideInfo = Settings.Instance.hasConfigValue("hideinfo:" + PHU.cleanDefinitionName(r._name));
                PictureBox hideinfo = new System.Windows.Forms.PictureBox();
                hideinfo.BackColor = System.Drawing.Color.Transparent;
                hideinfo.Image = global::com.zalrenex.welrilio.view.Properties.Resources.eti;
                r._infoHtmlShow = hideinfo;
                hideinfo.Tag = r;
                hideinfo.Click += this.HideInfo_Click;
                setVisible(hideinfo, hideInfo);
            }
            // The title spans two columns unless an image occupies the first.
            if (infos != null)
            {
                if (infos.getImageObject() is System.Drawing.Image) l.add(label, "growx,shrinky");
                else l.add(label, "growx,shrinky,span 2");
            }
            else l.add(label, "growx,shrinky,span 2");
            // The last header item carries "wrap 0" to end the header row: the info icon when
            // present, otherwise the Add button.
            if (r._buttonAdd != null)
            {
                if (r._infoHtmlShow != null)
                {
                    l.add(r._buttonAdd, "");
                }
                else
                {
                    l.add(r._buttonAdd, "wrap 0");
                }
            }
            if (r._infoHtmlShow != null)
            {
                l.add(r._infoHtmlShow, "wrap 0");
            }
            // Read-only summary shown outside edit mode. This "notext" translation is only initial
            // text; updateGroupText replaces it with the group's computed text.
            HtmlPanel htmlShow = new HtmlPanel();
            htmlShow.Font = this.Font;
            htmlShow.Padding = htmlShow.Margin = new Padding(0, 0, 0, 0);
            htmlShow.BackColor = _groupColor;
            htmlShow.AutoScroll = false;
            htmlShow.VerticalScroll.Visible = false;
            htmlShow.HorizontalScroll.Visible = false;
            string cssStyle = string.Format(" style=\"font: {0}pt {1}\"", (this.Font.Size * 1.2).ToString(CultureInfo.InvariantCulture.NumberFormat), this.Font.FontFamily.Name);
            if (infos != null)
            {
                TranslationManager tm = new TranslationManager();
                tm.ResourceManagers.Clear();
                tm.AddResourceManager(infos.getResourceManager());
                htmlShow.Text = "<html><head></head><body " + cssStyle + ">" + (new TranslatedString("notext", tm)).Translation + "</body>";
            }
            else
            {
                TranslationManager tm = new TranslationManager();
                tm.ResourceManagers.Clear();
                tm.AddResourceManager(localizer1.ResourceManager);
                htmlShow.Text = "<html><head></head><body" + cssStyle + ">" + (new TranslatedString(groupName + ".notext", tm)).Translation + "</body>";
            }
            setVisible(htmlShow, !showEdit);
            l.add(htmlShow, "newline 0,growx,shrinky, wrap 0,span");
            r._html = htmlShow;
            // Edit sub-layout that holds the field controls made by createControlList. It stays
            // hidden until hardResumeLayout enters edit mode.
            MigLayout l1 = new MigLayout("hidemode 1,gap 0,ins 0", "[para]0[250lp,fill]20[para]0[35lp, grow, fill]", "0[al top,min!]0");
            l1.SuspendLayout();
            l1.Name = "Sublayout " + name;
            l1.AutoScroll = false;
            setVisible(l1, false);
            l.add(l1, "growx,shrinky, wrap 0,span");
            r._subLayout = l1;
            // Back link shown after a goto jump. Its Tag holds the name to jump back to, read by
            // GotoBackLabel_Click.
            r._gotoBackLabel = new System.Windows.Forms.Label();
            r._gotoBackLabel.Font = new System.Drawing.Font(r._gotoBackLabel.Font.FontFamily, (float)((double)r._gotoBackLabel.Font.Size * 1.2), FontStyle.Underline);
            r._gotoBackLabel.ForeColor = Color.Blue;
            r._gotoBackLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            r._gotoBackLabel.Cursor = System.Windows.Forms.Cursors.Hand;
            r._gotoBackLabel.Click += new System.EventHandler(GotoBackLabel_Click);
            // getCell, newColumn and newRow drive the group's own cell cursor. Each control placed
            // with an explicit cell is followed by moving the cursor on, so the next control
            // starts on a fresh row.
            l1.add(r._gotoBackLabel, "align right,newline 0,growx,shrinky, wrap 0,span," + r.getCell());
            r.newColumn();
            r.newRow();
            setVisible(r._gotoBackLabel, false);
            if (!string.IsNullOrEmpty(info))
            {
                HtmlPanel html = new HtmlPanel();
                html.Font = this.Font;
                html.Padding = html.Margin = new Padding(0, 0, 0, 0);
                html.BackColor = _groupColor;
                html.VerticalScroll.Visible = false;
                html.HorizontalScroll.Visible = false;
                html.AutoScroll = false;
                html.Tag = r;
                // The close() link and the res: images are served by html_LinkClicked and
                // html_ImageLoad, which find this group through the panel's Tag.
                html.Text = "<html><head><style>.round{corner-radius:10px;background-color:white;border:1px solid #A0A0A0;padding:5px}</style></head><body " + cssStyle + "><div class='round'><table border=0 width=100%><tr><td valign=top><img src='res:help'></td><td width=98% valign=top>" + info + "</td><td valign=top><a href='close()'><img src='res:cross'></a></td></tr></table></div></body>";
                html.ImageLoad += new EventHandler<TheArtOfDev.HtmlRenderer.Core.Entities.HtmlImageLoadEventArgs>(this.html_ImageLoad);
                html.LinkClicked += new EventHandler<TheArtOfDev.HtmlRenderer.Core.Entities.HtmlLinkClickedEventArgs>(this.html_LinkClicked);
                r._infoHtml = html;
                l1.add(html, "newline 0,growx,shrinky, wrap 0,span," + r.getCell());
                r.newColumn();
                r.newRow();
                setVisible(html, !hideInfo);
            }
            _dicStringToGroup[name] = r;
            if (r._control != null)
            {
                l1.add(r._control._control, "growx,shrinky, wrap 0,span");
            }
            // Add-button list headers end here. Their items come later through addSubGroup, from
            // the Add menu or from setParams, so no field controls are built now.
            if (r._buttonAdd != null)
            {
                updateGroupTranslations(r);
                l1.ResumeLayout();
                l.ResumeLayout();
                return r;
            }
            // An ordinary group, or a list header edited by one control, returns null here when no
            // fields were passed, after it has already been put in _dicStringToGroup.
            if (controls == null || controls.Count == 0)
            {
                return null;
            }
            bool advancedShown = false;
            string defaultAction = null;
            // defaultAction is null when the template names no default action, and empty
            // otherwise. The loop then replaces the empty value with the key of the field that is
            // the default action; if none matches, updateGroupAction receives an empty name.
            if (infos != null)
            {
                defaultAction = infos.getDefaultActionName() == null ? null : string.Empty;
            }
            if (r._control == null)
            {
                createControlList(controls, r, out advancedShown);
                foreach (KeyValuePair<string, IFieldInfo> pair in controls)
                {
                    if (defaultAction != null)
                    {
                        if (infos.getDefaultAction() == pair.Value)
                        {
                            defaultAction = pair.Key;
                        }
                    }
                }
            }
            // Adds the row of action buttons under the group, starting in the mode given by
            // showEdit.
            updateGroupAction(name, r, advancedShown, defaultAction, showEdit);
            localizer1.UpdateResourceStrings();
            if (resumeLayouts) l1.ResumeLayout();
            if (resumeLayouts) l.ResumeLayout();
            return r;
        }

        /// <summary>
        /// Back link: hides itself and jumps to the element named in its Tag. The null goto
        /// arguments mean the target's own back label is not shown.
        /// </summary>
        private void GotoBackLabel_Click(object sender, EventArgs e)
        {
            Label l = sender as Label;
            if (l?.Tag is string s)
            {
                setVisible(l, false);
                updateControl(s, null, null);
            }
        }

        /// <summary>
        /// Info icon click: shows the info panel again and deletes the stored choice to hide it. A
        /// picture box that is not its group's registered icon is ignored.
        /// </summary>
        private void HideInfo_Click(object sender, EventArgs e)
        {
            PictureBox pb = sender as PictureBox;
            if (pb?.Tag is UIGroup g)
            {
                if (g._infoHtmlShow == pb && g._infoHtml != null)
                {
                    setVisible(pb, false);
                    setVisible(g._infoHtml, true);
                    Settings.Instance.deleteConfigValue("hideinfo:" + PHU.cleanDefinitionName(g._name));
                }
            }
        }

        #region custom messages
        /// <summary>
        /// Links in info, summary and message panels. "close()" hides an info panel and remembers
        /// that in settings, "show:" opens content in a message box, and "goto:" jumps to another
        /// field. A close link from a panel that is not the group's info panel does nothing.
        /// </summary>
        public void html_LinkClicked(object sender, TheArtOfDev.HtmlRenderer.Core.Entities.HtmlLinkClickedEventArgs e)
        {
            bool isClose = (e.Link == "close()");
            Control c = sender as Control;
            if (isClose && c?.Tag is UIGroup closed)
            {
                if (closed._infoHtml != c) return;
                setVisible(c, false);
                e.Handled = true;
                if (closed._infoHtmlShow != null)
                {
                    setVisible(closed._infoHtmlShow, true);
                }
                Settings.Instance.setConfigValue("hideinfo:" + PHU.cleanDefinitionName(closed._name));
                return;
            }
            // "show:<..." treats the rest as inline HTML, so "show:<b>Note</b>" displays
            // "<b>Note</b>". Otherwise the rest is a file path relative to the directory of the
            // nearest group up the parent chain that has a template; a missing file does nothing.
            if (e.Link.StartsWith("show:") && c.Tag is UIGroup h)
            {
                if (e.Link.StartsWith("show:<"))
                {
                    e.Handled = true;
                    VMessageBox msgDlg = new VMessageBox(h, html_ImageLoad, html_LinkClicked);
                    msgDlg.displayMessage(string.Empty, e.Link.Substring(5));
                }
                else
                {
                    try
                    {
                        string msg = e.Link.Substring(5);
                        while ((h != null) && (h._template == null)) h = h._parent;
                        if ((h != null) && (h._template != null))
                        {
                            string p = Path.Combine(h._template.getDirectory(), msg);
                            if (File.Exists(p))
                            {
                                e.Handled = true;
                                string ex = Path.GetExtension(p)?.Trim();
                                if (ex == null) return;
                                // Text, ini and HTML files are shown as content, and images are
                                // wrapped in an img tag with a "./" prefix so html_ImageLoad
                                // resolves them against the same template directory. Any other
                                // existing file is opened through the shell. The extension test is
                                // case-sensitive, so ".TXT" goes to the shell.
                                if (ex == ".txt" || ex == ".text" || ex == ".ini" || ex.StartsWith(".htm"))
                                {
                                    VMessageBox msgDlg = new VMessageBox(h, html_ImageLoad, html_LinkClicked);
                                    msgDlg.displayMessage(string.Empty, File.ReadAllText(p));
                                }
                                else if (ex == ".png" || ex == ".gif" || ex == ".jpg" || ex == ".jpeg")
                                {
                                    if (!msg.StartsWith("./")) msg = "./" + msg;
                                    VMessageBox msgDlg = new VMessageBox(h, html_ImageLoad, html_LinkClicked);
                                    msgDlg.displayMessage(string.Empty, "<img src='" + msg + "'>");
                                }
                                else
                                {
                                    FormsUtilities.OpenWithShell(p);
                                }
                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }
            // The back link points at the place the link came from. For a top-level group, or one
            // without a header control, that is the group's first field; otherwise the group's own
            // name. The name is made absolute against the top group's name, or used as is when
            // that yields nothing.
            if (e.Link.StartsWith("goto:"))
            {
                e.Handled = true;
                string gotoLink = null;
                string gotoBack = null;
                UIGroup g = null;
                if (c.Tag is UIGroup u)
                {
                    g = u;
                }
                else if (c.Tag is UIElement elf)
                {
                    g = elf._parent;
                }
                if (g != null)
                {
                    string name = g._name;
                    if ((g == g.getTopGroup()) || (g._control == null))
                    {
                        if (g._controls.Count > 0)
                        {
                            name = g._controls[0]._name;
                        }
                    }
                    gotoLink = PHU.getAbsolutePath(name, g.getTopGroup()._name);
                    if (string.IsNullOrEmpty(gotoLink))
                    {
                        gotoLink = name;
                    }
                    // Back caption is the template's name, e.g. "<< Settings", with the group
                    // title added for a subgroup with a header control, e.g. "<< Settings :
                    // Filter".
                    if ((g == g.getTopGroup()) || (g._control == null))
                    {
                        gotoBack = "<< " + g._template.getTranslatedName(null);
                    }
                    else
                    {
                        gotoBack = "<< " + g._template.getTranslatedName(null) + " : " + g._title.Text;
                    }
                }
                // The target is the text after "goto:", so "goto:items[0].speed" jumps to
                // "items[0].speed".
                updateControl(e.Link.Substring(5), gotoLink, gotoBack);
            }
        }
        /// <summary>
        /// Jump: switches the target's top group to edit mode, sets the back label of the target's
        /// parent group, focuses the control and scrolls the group into view. An unknown name, or
        /// an element without a control, does nothing.
        /// </summary>
        private void updateControl(string href, string gotoLink, string gotoBack)
        {
            UIElement el = getUIElement(href);
            if (el != null)
            {
                UIElement e = el;
                if (e._control != null)
                {
                    updateAction(GroupAction.Edit, e._parent.getTopGroup());
                    // The label is shown only when there is a place to go back to; with a null
                    // gotoLink it keeps its text but stays hidden.
                    e._parent._gotoBackLabel.Text = (gotoBack != null) ? gotoBack : "<< Back";
                    e._parent._gotoBackLabel.Tag = gotoLink;
                    if (gotoLink != null)
                    {
                        setVisible(e._parent._gotoBackLabel, true);
                    }
                    e._control.Focus();
                    migLayout.ScrollControlIntoView(e._parent._layout);
                    int ff = migLayout.VerticalScroll.Value;
                }
            }
        }

        /// <summary>
        /// Supplies images to HTML panels. Requests already handled are left alone. Each recognised
        /// prefix returns after its attempt, so a failed lookup leaves the image unloaded rather
        /// than trying the next scheme.
        /// </summary>
        public void html_ImageLoad(object sender, TheArtOfDev.HtmlRenderer.Core.Entities.HtmlImageLoadEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }
            if (e.Src.StartsWith("res:"))
            {
                try
                {
                    // "res:" names are looked up in the dxl resource set, e.g. "res:help" or
                    // "res:cross" as used by the info panels.
                    object o = global::com.zalrenex.welrilio.view.Properties.Resources.dxl.GetObject(e.Src.Substring(4).Trim());
                    if (o is Image)
                    {
                        e.Callback((Image)o);
                        e.Handled = true;
                    }
                }
                catch
                {
                }
                return;
            }
            if (e.Src.StartsWith("property:"))
            {
                try
                {
                    object o = null;
                    // "property:" names a static property: the type's full name, then the property
                    // after the last dot. "property:Ns.Icons.Save" reads Save on type "Ns.Icons".
                    // Type.GetType needs an assembly-qualified name for types outside the calling
                    // and core assemblies.
                    string p = e.Src.Substring(9);
                    int dpos = p.LastIndexOf('.');
                    if (dpos > 0)
                    {
                        o = Type.GetType(p.Substring(0, dpos)).GetProperty(p.Substring(dpos + 1)).GetValue(null, null);
                    }
                    if (o is Image)
                    {
                        e.Callback((Image)o);
                        e.Handled = true;
                    }
                }
                catch
                {
                }
                return;
            }
            // "./" paths resolve against the template directory of the nearest ancestor group that
            // has a template, like file links in html_LinkClicked.
            if (e.Src.StartsWith("./") && (sender is Control) && ((Control)sender).Tag is UIGroup)
            {
                try
                {
                    UIGroup g = ((Control)sender).Tag as UIGroup;
                    while ((g != null) && (g._template == null)) g = g._parent;
                    if ((g != null) && (g._template != null))
                    {
                        string p = Path.Combine(g._template.getDirectory(), e.Src.Substring(2));
                        if (File.Exists(p))
                        {
                            e.Callback(p);
                            e.Handled = true;
                        }
                    }
                }
                catch
                {
                }
            }
        }
        #endregion
        public UIElement getUIElement(string name)
        {
            UIElement el;
            if (_dicStringToElement.TryGetValue(name, out el))
            {
                return el;
            }
            return null;
        }
        /// <summary>
        /// A unit starting with '$' is read from another value, so it can change when that value
        /// changes.
        /// </summary>
        public bool isChangingUnit(string unit)
        {
            if (!string.IsNullOrEmpty(unit))
            {
                if (unit[0] == '$')
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Unit prefixes: '\' escapes a literal, so "\$" yields "$"; '$' reads the named value from
        /// the context, so "$rangeUnit" yields rangeUnit's string value. Any other unit is returned
        /// as it is.
        /// </summary>
        public string resolveUnit(IBaseFieldInfo config, IContext context)
        {
            string unit = config.getUnit(context);
            if (!string.IsNullOrEmpty(unit))
            {
                if (unit[0] == '\\')
                {
                    return unit.Substring(1);
                }
                if (unit[0] == '$')
                {
                    string name = string.Empty;
                    if (context is UIGroup)
                    {
                        name = ((UIGroup)context)._name + ".";
                    }
                    name += unit.Substring(1);
                    getDefinition(name).withoutContext();
                    return context.getValue(unit.Substring(1)).getStringValue(context);
                }
            }
            return unit;
        }
        /// <summary>
        /// A unit starting with a digit is a code turned into text by Settings.getUnitString; "12"
        /// becomes getUnitString("12", true). A unit that does not parse as an int passes through
        /// unchanged.
        /// </summary>
        public string getUnitText(IBaseFieldInfo config, IContext context)
        {
            string r = resolveUnit(config, context);
            if (!string.IsNullOrEmpty(r))
            {
                if (r[0] >= '0' && r[0] <= '9')
                {
                    int? o = StringUtilities.getIntValue(r);
                    if (o != null)
                    {
                        return Settings.Instance.getUnitString(o.Value.ToString(), true);
                    }
                }
            }
            return r;
        }
        /// <summary>
        /// Variables a '$' unit depends on: the links of the first data entry parsed from the
        /// referenced value, with the referenced name appended. Example: links {"a","b"} and unit
        /// "$u" give {"a","b","u"}; no links give {"u"}. Literal and escaped units return null.
        /// </summary>
        public string[] getUnitLinks(IBaseFieldInfo config, IContext context)
        {
            string unit = config.getUnit(context);
            if (!string.IsNullOrEmpty(unit))
            {
                if (unit[0] == '\\')
                {
                    return null;
                }
                if (unit[0] == '$')
                {
                    string name = string.Empty;
                    if (context is UIGroup)
                    {
                        name = ((UIGroup)context)._name + ".";
                    }
                    name += unit.Substring(1);
                    IDataInfos[] infos = DataInfos.parseDataInfos(context.getValue(unit.Substring(1)).getStringValue(context));
                    string[] result = null;
                    if (infos != null && infos.Length != 0)
                        result = infos[0].getLinks();
                    if (result != null)
                    {
                        Array.Resize<string>(ref result, result.Length + 1);
                    }
                    else
                    {
                        result = new string[1];
                    }
                    result[result.Length - 1] = unit.Substring(1);
                    return result;
                }
            }
            return null;
        }
        /// <summary>
        /// Creates the controls for a block's fields inside the target group, putting each into the
        /// subgroup named by its group name, which getGroup creates on first use. Fields already
        /// registered are skipped, so fields are not rebuilt. advancedShown reports whether a
        /// subgroup or field has a positive advanced level, which decides whether the group gets an
        /// advanced toggle.
        /// </summary>
        private void createControlList(List<KeyValuePair<string, IFieldInfo>> list, UIGroup target, out bool advancedShown)
        {
            int start = Environment.TickCount;
            advancedShown = false;
            Dictionary<string, UIGroup> dicStringToGroup = new Dictionary<string, UIGroup>();
            Dictionary<MigLayout, int> layoutToColumn = new Dictionary<MigLayout, int>();
            IBlockInfo infos = target._template;
            MigLayout layout = target.getSubLayout();
            dicStringToGroup[string.Empty] = target;
            target._controls = new List<UIElement>();
            MigLayout initialLayout = layout;
            layoutToColumn[layout] = 0;
            int layoutColumn = 0;
            foreach (KeyValuePair<string, IFieldInfo> config in list)
            {
                if (_dicStringToElement.ContainsKey(config.Key))
                {
                    continue;
                }
                Control control = null;
                // Blocks and group headers have no control of their own. Any other field whose
                // control cannot be created is skipped entirely.
                if (config.Value.getType() != ConfigType.Block && !config.Value.getIsGroup())  //block has no control and is a whole new panel
                {
                    control = createControl(config, localizer1, false, target);
                    if (control == null)
                    {
                        continue;
                    }
                }
                UIGroup newGroup = getGroup(target, config, dicStringToGroup);
                Net.Miginfocom.Winforms.MigLayout newLayout = newGroup.getSubLayout();
                // Moving to another subgroup's layout suspends the new one and resumes the
                // previous one, so one nested layout at a time is suspended. The target's own
                // sub-layout stays under the caller's control.
                if (newLayout != initialLayout)
                {
                    if (!layoutToColumn.TryGetValue(newLayout, out layoutColumn))
                    {
                        layoutColumn = 0;
                    }
                    if (newGroup._infos != null && newGroup._infos.getAdvancedLevel(newGroup) > 0)
                    {
                        advancedShown = true;
                    }
                    if (initialLayout != layout)
                    {
                        initialLayout.ResumeLayout();
                    }
                    if (newLayout != layout)
                    {
                        newLayout.SuspendLayout();
                    }
                    initialLayout = newLayout;
                }
                // Group-header fields were fully handled inside getGroup, which builds the header
                // and its control.
                if (config.Value.getIsGroup())
                {
                    continue;
                }
                // A nested block becomes a full group named with "[]" appended, built in edit mode
                // and spanning a whole row of the current subgroup.
                if (config.Value.getType() == ConfigType.Block)
                {
                    UIGroup g = createGroup(config.Key + "[]", null, true, true, true);
                    newGroup.newRow();

                    newLayout.add(g._layout, "span, grow x," + newGroup.getCell());

                    newGroup.newColumn();
                    newGroup.newRow();

                    g._parent = newGroup;
                    g._infos = config.Value;
                    layoutColumn = -1;
                    continue;
                }
                UIElement element = new UIElement(this, config.Key, config.Value, newGroup);
                // Post-text is on when the field has a postText setting whose value is not the
                // number 0; a non-numeric value counts as on.
                bool IsPostText = (config.Value.has(FView.postText) && ((!(config.Value.find(FView.postText).getScalarValue() is double) || ((double)config.Value.find(FView.postText).getScalarValue()) != 0)));
                bool nullable = config.Value.getNullable(newGroup);
                // Bit 1 of getNewLine starts a new row before the field; bit 2 makes the control
                // span the rest of the row and ends that row after it. A value of 3 does both, 2
                // only the span.
                if (IsPostText || (config.Value.getNewLine() & 1) == 1)
                {
                    layoutColumn = 0;
                    newGroup.newRow();
                }
                Label label = null;
                // An "html" field takes the whole row and gets no label cell. A plain Label stands
                // in, as it does for a never-visible field, so element._label is never null.
                if (config.Value.getControlType() != "html") //html is full page label
                {
                    label = addControlLabel(newLayout, config, newGroup.getCell());
                    if (label == null)
                    {
                        label = new Label();
                    }
                    newGroup.newColumn();
                }
                else
                {
                    label = new Label();
                }
                element._label = label;

                IAdvancedControl ac = control as IAdvancedControl;

                // A separate unit label is added only when the field has a unit and its control
                // does not show the unit itself.
                bool hasUnit = (config.Value.getUnit(newGroup) != null) && ((ac == null) || !ac.getContainsUnit());

                element._control = control;

                control.Tag = element;
                label.Tag = element;
                if (hasUnit) element.updateUnit(false);

                CheckBoxToggle nc = null;
                // A nullable field gets an on/off toggle in front of its control. The control
                // starts disabled and nullChanged enables it when the toggle is checked. Captions
                // come from "nullable.<name>.on/off", then "_.nullable.on/off"; the toggle's own
                // text remains when neither exists.
                if (nullable)
                {
                    nc = new CheckBoxToggle();
                    string on = config.Value.getTranslation("nullable." + config.Value.name() + ".on", config.Value.getTranslation("_.nullable.on", null));
                    string off = config.Value.getTranslation("nullable." + config.Value.name() + ".off", config.Value.getTranslation("_.nullable.off", null));
                    if (on != null)
                    {
                        nc.OnText = on;
                    }
                    if (off != null)
                    {
                        nc.OffText = off;
                    }
                    nc.Padding = new System.Windows.Forms.Padding(0);
                    element._nullable = nc;
                    nc.Tag = element;
                    nc.CheckedChanged += nullChanged;
                    newLayout.add(nc, "shrinky,shrinkx," + newGroup.getCell());
                    control.Enabled = false;
                }
                string span = ((config.Value.getNewLine() & 2) == 2) ? ",span" : "";
                if (hasUnit)
                {
                    newLayout.add(control, "growx," + newGroup.getCell() + span);
                    Label u = new LabelName(getUnitText(config.Value, target));
                    element._unit = u;
                    u.Tag = element;
                    newLayout.add(u, newGroup.getCell());
                }
                else
                {
                    if (config.Value.getControlType() == "html")
                    {
                        newLayout.add(control, "growx,shrinky,span," + newGroup.getCell());
                    }
                    else
                    {
                        newLayout.add(control, "growx," + newGroup.getCell() + span);
                    }
                }
                newGroup.newColumn();
                // Post-text gets a full-width HTML panel on its own row. "TEST" is only initial
                // text: updateGroupText, called with this element, replaces it and shows or hides
                // the panel.
                if (IsPostText)
                {
                    layoutColumn = -1;
                    HtmlPanel post = new HtmlPanel();
                    post.Font = this.Font;
                    post.Margin = new Padding(30, 0, 0, 0);
                    post.Padding = new Padding(0, 0, 0, 0);
                    post.BackColor = _groupColor;
                    post.AutoScroll = false;
                    post.Text = "TEST";
                    newGroup.newRow();
                    newLayout.add(post, "growx,shrinky,span," + newGroup.getCell());
                    newGroup.newColumn();
                    newGroup.newRow();
                    setVisible(post, true);
                    element._postText = post;
                }
                newGroup._controls.Add(element);
                _dicStringToElement[element._name] = element;
                if ((config.Value.getNewLine() & 2) == 2)
                {
                    newGroup.newColumn();
                    newGroup.newRow();
                    layoutColumn = -1;
                }
                layoutToColumn[newLayout] = ++layoutColumn;
                if (element._configInfos.getAdvancedLevel(newGroup) > 0)
                {
                    advancedShown = true;
                }
            }
            if (initialLayout != layout)
            {
                initialLayout.ResumeLayout();
            }
            // Time spent building the group's controls is written to the console.
            Console.WriteLine("Create controls " + target._name + " : " + (Environment.TickCount - start) / 1000.0 + "s");
        }

        /// <summary>
        /// Rebuilds a list header's Add menu from the templates its name currently allows. The
        /// button's own Click handler is removed, so adding goes through the menu items. With no
        /// templates the button is disabled. Groups without an Add button are left unchanged.
        /// </summary>
        private void updateGroupTranslations(UIGroup g)
        {
            if (g == null)
            {
                return;
            }
            if (g._buttonAdd != null)
            {
                g._addInfos = ((ParamsHolder)_controller.getModel().getCurrentParams().getTemplatedParams().getParamsHolder()).getAvailableTemplates(g._name);
                g._buttonAdd.ShowSplit = true;
                g._buttonAdd.SplitMenuStrip = new ContextMenuStrip();
                g._buttonAdd.Click -= buttonAdd_Click;
                if (g._addInfos != null)
                {
                    if (g._addInfos.Count > 0)
                    {
                        g._buttonAdd.Enabled = true;
                        foreach (KeyValuePair<string, IBlockInfo> kvp in g._addInfos)
                        {
                            // Menu text is the key's last dotted part, looked up in the template's
                            // resource manager; "x.probe" looks up "probe". If the lookup throws,
                            // the untranslated part stays.
                            string s = kvp.Key.Substring(kvp.Key.LastIndexOf('.')+1);
                            try
                            {
                                s = kvp.Value.getResourceManager().GetString(s);
                            }
                            catch
                            {

                            }
                            Image img = kvp.Value.getImageObject() as System.Drawing.Image;
                            ToolStripButton mi = new ToolStripButton(s, img);
                            g._buttonAdd.SplitMenuStrip.Items.Add(mi);
                            // Each item carries the header group. buttonAdd_Click turns the item's
                            // position in this menu into an index into _addInfos, so the menu must
                            // keep the same order as _addInfos.
                            mi.Tag = g._buttonAdd.Tag;
                            mi.Click += this.buttonAdd_Click;
                        }
                        g._buttonAdd.SplitMenuStrip.Items.Add("bugg").Visible = false;
                        return;
                    }
                }
                g._buttonAdd.Enabled = false;
            }
        }
        #region create ui
        /// <summary>
        /// Shared toggle handler. A clicked label flips its element's nullable toggle or checkbox.
        /// A group-header control shows or hides the group body according to getGroupContentVisible
        /// for its current value. A CheckBox enables its element's control when checked and
        /// disables it otherwise.
        /// </summary>
        private void nullChanged(object sender, EventArgs args)
        {
            if (sender is Label l)
            {
                UIElement el = l.Tag as UIElement;
                if (el != null)
                {
                    if (el._nullable != null)
                    {
                        el._nullable.Checked = !el._nullable.Checked;
                        return;
                    }
                    if (el._control is CheckBox cb)
                    {
                        cb.Checked = !cb.Checked;
                    }
                }
                return;
            }
            if (!(sender is Control))
            {
                return;
            }
            UIElement element = ((Control)sender).Tag as UIElement;
            if (element != null && element._isGroup != null)
            {
                if (element._configInfos.getGroupContentVisible(element.getTopGroup(), element.getControlValue()))
                {
                    setVisible(element._isGroup._subLayout, true);
                }
                else
                {
                    setVisible(element._isGroup._subLayout, false);
                }
                return;
            }
            if (sender is CheckBox c)
            {
                if (element != null)
                {
                    if (element._control != null)
                    {
                        if (c.Checked)
                        {
                            element._control.Enabled = true;
                        }
                        else
                        {
                            element._control.Enabled = false;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds the action row under a group: the default-action control, the advanced toggle,
        /// Cancel, Apply and Edit, plus Delete for list items. All their clicks go to
        /// buttonAdd_Click, which tells them apart by comparing the sender with the group's button
        /// fields.
        /// </summary>
        private void updateGroupAction(string name, UIGroup group, bool advancedShown, string defaultAction, bool showEdit)
        {
            MigLayout migLayout = group._layout;
            if (group._template?.getDefaultAction() != null)
            {
                IFieldInfo nfo = group._template.getDefaultAction();
                Control ctrl = createControl(new KeyValuePair<string, IFieldInfo>(defaultAction, nfo), localizer1, true, group);
                if (ctrl != null)
                {
                    ctrl.Margin = ctrl.Padding = new Padding(0);
                    UIElement element = new UIElement(this, defaultAction, nfo, group);
                    element._control = ctrl;
                    ctrl.Tag = element;
                    // In edit mode the default-action control is hidden when the action is also
                    // one of the group's fields, which already shows it.
                    if (!showEdit) setVisible(ctrl, true);
                    else setVisible(ctrl, group.findElement(defaultAction) == null);
                    group._buttonDefaultAction = element;
                }


            }
            // -1 marks a group without advanced fields. buttonAdd_Click and updateAdvancedAction
            // then ignore the toggle, and hardResumeLayout keeps it hidden.
            if (!advancedShown)
            {
                group._advancedLevel = -1;
            }
            CheckBox advancedButton = new CheckBox();
            advancedButton.Text = "Voir les paramètres avancés";

            advancedButton.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
            advancedButton.Image = global::com.zalrenex.welrilio.view.Properties.Resources.gbk;
            advancedButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            advancedButton.Appearance = System.Windows.Forms.Appearance.Button;
            advancedButton.FlatStyle = FlatStyle.Flat;
            advancedButton.Tag = group;
            // The advanced toggle reacts to CheckedChanged rather than Click, so each change of
            // its checked state reaches the dispatcher.
            advancedButton.CheckedChanged += new System.EventHandler(this.buttonAdd_Click);
            advancedButton.AutoSize = true;
            try
            {
                advancedButton.Text = localizer1.ResourceManager.GetString("ui.button_viewAdvanced");
            }
            catch
            { }
            group._buttonAdvancedParameters = advancedButton;
            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            localizer1.SetResourceID(cancelButton, "ui.button_cancel");
            setVisible(cancelButton, false);
            cancelButton.Tag = group;
            cancelButton.MinimumSize = new System.Drawing.Size(80, 0);

            cancelButton.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dyu;
            cancelButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            cancelButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;

            cancelButton.Click += this.buttonAdd_Click;
            group._buttonCancel = cancelButton;
            Button validateButton = new Button();

            validateButton.Text = "Apply";
            localizer1.SetResourceID(validateButton, "ui.button_apply");
            setVisible(validateButton, false);
            validateButton.Tag = group;
            validateButton.MinimumSize = new System.Drawing.Size(80, 0);

            validateButton.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dxp;
            validateButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            validateButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;

            validateButton.Click += this.buttonAdd_Click;
            group._buttonValidate = validateButton;
            Button editButton = new Button();
            editButton.Text = "Edit";
            localizer1.SetResourceID(editButton, "ui.button_edit");
            editButton.Tag = group;
            editButton.MinimumSize = new System.Drawing.Size(80, 0);
            editButton.Image = global::com.zalrenex.welrilio.view.Properties.Resources.euz;
            editButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            editButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            editButton.Click += this.buttonAdd_Click;
            group._buttonEdit = editButton;
            // Delete exists only for list items, whose names contain '[' but do not end with ']':
            // "items[2].filter" gets one, "items[]" does not.
            if (name.Contains("[") && !name.EndsWith("]"))
            {
                Button removeButton = new Button();
                removeButton.Text = "Delete";
                localizer1.SetResourceID(removeButton, "ui.button_delete");
                removeButton.Tag = group;
                removeButton.Margin = new Padding(3, 3, 18, 3);
                removeButton.MinimumSize = new System.Drawing.Size(80, 0);

                removeButton.Image = global::com.zalrenex.welrilio.view.Properties.Resources.eni;
                removeButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
                removeButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;

                removeButton.Click += this.buttonAdd_Click;
                group._buttonRemove = removeButton;
            }
            group._buttonLayout = new MigLayout("hidemode 1,gap 0,ins 0", "[min!]0[fill, al left,grow]0[al right, min!]0", "[al top,min!]0");
            group._buttonLayout.AutoScroll = false;
            migLayout.add(group._buttonLayout, "span,growx,shrinky,wrap 0,newline 0");
            // Cell 0 holds both the default action and the advanced toggle. The others follow from
            // column 2 in the order Delete, Cancel, Apply, Edit: a list item uses 2 to 5, other
            // groups use 2 to 4 for Cancel, Apply and Edit.
            int h = 2;
            if (group._buttonDefaultAction != null)
            {
                group._buttonLayout.add(group._buttonDefaultAction._control, "cell 0 0");
            }
            if (group._buttonAdvancedParameters != null)
            {
                group._buttonLayout.add(group._buttonAdvancedParameters, "cell 0 0");
            }
            if (group._buttonRemove != null)
            {
                group._buttonLayout.add(group._buttonRemove, "cell " + h++ + " 0");
            }
            if (group._buttonCancel != null)
            {
                group._buttonLayout.add(group._buttonCancel, "cell " + h++ + " 0");
            }
            if (group._buttonValidate != null)
            {
                group._buttonLayout.add(group._buttonValidate, "cell " + h++ + " 0");
            }
            if (group._buttonEdit != null)
            {
                group._buttonLayout.add(group._buttonEdit, "cell " + h++ + " 0");
            }
        }
        private enum GroupAction
        {
            Edit,
            Validate,
            Cancel,
            Delete,
            Add,
        }
        /// <summary>
        /// Dispatcher for group buttons, the advanced toggle and Add menu items. The group comes
        /// from the sender's Tag, and the action from which of the group's button fields the sender
        /// is. Exceptions are swallowed.
        /// </summary>
        private void buttonAdd_Click(object sender, EventArgs e)
        {
            try
            {
                Control c = sender as Control;
                MenuItem mi = sender as MenuItem;
                System.Windows.Forms.ToolStripItem tsi = sender as ToolStripItem;
                UIGroup g = null;
                if (sender is Control)
                {
                    g = ((Control)sender).Tag as UIGroup;
                }
                else if (sender is MenuItem)
                {
                    g = ((MenuItem)sender).Tag as UIGroup;
                }
                else if (sender is ToolStripItem)
                {
                    g = ((ToolStripItem)sender).Tag as UIGroup;
                }
                MigLayout migLayout = g._layout;
                if (g == null)
                {
                }
                else if (g._buttonEdit == sender)
                {
                    updateAction(GroupAction.Edit, g);                    
                }
                else if (g._buttonValidate == sender)
                {
                    updateAction(GroupAction.Validate, g);
                }
                else if (g._buttonCancel == sender)
                {
                    updateAction(GroupAction.Cancel, g);
                }
                else if (g._buttonRemove == sender)
                {
                    updateAction(GroupAction.Delete, g);
                }
                else if (g._buttonAdd == sender)
                {
                    updateAction(GroupAction.Add, g);
                }
                else if (g._buttonAdvancedParameters == sender)
                {
                    // The advanced toggle switches between level 0 and the expert-dependent level;
                    // -1 means the group has nothing advanced and the click is ignored.
                    if (g._advancedLevel < 0)
                    {
                        return;
                    }
                    if (g._advancedLevel == 0)
                    {
                        updateAdvancedAction(true, g);
                    }
                    else
                    {
                        updateAdvancedAction(false, g);
                    }
                }
                else if (mi != null)
                {
                    if (g._addInfos == null || g._addInfos.Count <= 0)
                    {
                        return;
                    }
                    // A MenuItem sender chooses the template by its Index.
                    KeyValuePair<string, IBlockInfo> info = g._addInfos[mi.Index];
                    updateAction(GroupAction.Add, g, new Doublet<string, IBlockInfo>(info.Key, info.Value));
                    updateGroupTranslations(g);
                }
                else if (tsi != null)
                {
                    if (g._addInfos == null)
                    {
                        return;
                    }
                    if (g._addInfos.Count <= 0)
                    {
                        return;
                    }
                    // A split-menu item chooses the template by its position in the menu, which
                    // mirrors _addInfos.
                    KeyValuePair<string, IBlockInfo> info = g._addInfos[g._buttonAdd.SplitMenuStrip.Items.IndexOf(tsi)];
                    updateAction(GroupAction.Add, g, new Doublet<string, IBlockInfo>(info.Key, info.Value));
                    updateGroupTranslations(g);
                }
            }
            catch (Exception)
            {
            }
        }
        private void updateAction(GroupAction action, UIGroup group)
        {
            updateAction(action, group, null);
        }
        /// <summary>
        /// Runs a group action with both layouts suspended and resumes them in finally. Add returns
        /// before hardResumeLayout, so the group's mode is left as it is. The other actions end in
        /// edit mode for Edit and in display mode otherwise.
        /// </summary>
        private void updateAction(GroupAction action, UIGroup group, Doublet<string, IBlockInfo> addName)
        {
            MigLayout layout = group._layout;
            if (group._subLayout != null)
            {
                group._subLayout.SuspendLayout();
            }
            layout.SuspendLayout();
            try
            {
                switch (action)
                {
                    case GroupAction.Edit:

                        {
                            // Edit snapshots the values of the group and its sub-groups into the
                            // group, so Cancel can restore them.
                            if (group._currentValues == null)
                            {
                                group._currentValues = new Dictionary<string, object>();
                            }
                            else
                            {
                                group._currentValues.Clear();
                            }
                            readGroupParams(group, group._currentValues);
                            break;
                        }
                    case GroupAction.Validate:
                        {
                            // Apply drops the snapshot, writes all values to the holder and
                            // refreshes computed displays.
                            if ((group._currentValues != null))
                            {
                                group._currentValues.Clear();
                            }
                            save(group);
                            refreshAllComputed();
                            break;
                        }
                    case GroupAction.Cancel:

                        {
                            // Cancel restores the snapshot through setParams; without a snapshot
                            // only the mode changes.
                            if (group._currentValues != null && group._currentValues.Count > 0)
                            {
                                setParams(group._currentValues);
                                refreshAllComputed();
                            }
                            break;
                        }
                    case GroupAction.Delete:
                        {
                            // Top-level groups cannot be deleted. The value removed is the item's
                            // slot: "items[2].filter" cut after the last ']' gives "items[2]".
                            if (group._parent == null)
                            {
                                break;
                            }
                            deleteGroup(group, true);
                            ((TemplatedParams)_controller.getModel().getCurrentParams().getTemplatedParams()).deleteValue(group._name.Substring(0, group._name.LastIndexOf(']') + 1));
                            save(group._parent);
                            updateGroupTranslations(group._parent);
                            refreshAllComputed();
                            break;
                        }
                    case GroupAction.Add:
                        {
                            // Add without a chosen template uses the first available one. Passing
                            // -1 to addSubGroup lets the controller choose the slot.
                            if (addName == null && group._addInfos != null && group._addInfos.Count > 0)
                            {
                                addName = new Doublet<string, IBlockInfo>(group._addInfos[0].Key, group._addInfos[0].Value);
                            }
                            save(addSubGroup(group, -1, addName.Key, addName.Value));
                            refreshAllComputed();
                            return;
                        }
                }
                hardResumeLayout(group, layout, action == GroupAction.Edit);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error template SetVisible {2} / {3} \n{1}", ex.Message, ex.StackTrace, group);
            }
            finally
            {
                layout.ResumeLayout();
                if (group._subLayout != null)
                {
                    group._subLayout.ResumeLayout();
                }
            }
        }
        /// <summary>
        /// Shows or hides the advanced fields of a group and its subgroups, then swaps the toggle
        /// caption. Showing uses 1 plus the application's expert mode as the level, and hiding uses
        /// 0.
        /// </summary>
        private void updateAdvancedAction(bool advanced, UIGroup group)
        {
            MigLayout layout = group._layout;
            if (group._subLayout != null)
            {
                group._subLayout.SuspendLayout();
            }
            layout.SuspendLayout();
            try
            {
                if (group._advancedLevel < 0)
                {
                    return;
                }
                if (advanced)
                {
                    updateAdvanced(group, (1 + ControllerServices.getInstance().getApplication().getExpertMode()));
                }
                else
                {
                    updateAdvanced(group, 0);
                }
                try
                {
                    if (group._buttonAdvancedParameters != null)
                    {
                        // AutoSize is switched off and on again so the checkbox measures itself
                        // for the new caption.
                        group._buttonAdvancedParameters.Text = localizer1.ResourceManager.GetString(group._advancedLevel == 0 ? "ui.button_viewAdvanced" : "ui.button_hideAdvanced");
                        ((CheckBox)group._buttonAdvancedParameters).AutoSize = false;
                        ((CheckBox)group._buttonAdvancedParameters).AutoSize = true;
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Error update Advanced : {0}\n{1}", ex.Message, ex.StackTrace);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error template SetVisible {2} / {3} \n{1}", ex.Message, ex.StackTrace, group);
            }
            finally
            {
                layout.ResumeLayout();
                if (group._subLayout != null)
                {
                    group._subLayout.ResumeLayout();
                }
            }
        }
        /// <summary>
        /// Drops each list item group, meaning those with a Delete button, empties the list-wide
        /// controls, then refreshes computed displays. Marshalled to the UI thread synchronously.
        /// </summary>
        public void removeAddedGroups()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Act(removeAddedGroups));
                return;
            }
            List<UIGroup> remove = new List<UIGroup>();
            foreach (UIGroup g in _dicStringToGroup.Values)
            {
                if (g._buttonRemove != null)
                {
                    remove.Add(g);
                }
            }
            foreach (UIGroup rr in remove)
            {
                deleteGroup(rr, true);
            }
            foreach (UIElement e in _dicStringToMultiElement.Values)
            {
                ((IMultipleElementControl)e._control).setValues(string.Empty, new Dictionary<string, object>());
            }
            refreshAllComputed();
        }
        /// <summary>
        /// Unregisters a group, its header element and its fields, and recurses into sub-groups.
        /// Only the top call removes the layout from its parent, looking in the parent's sub-layout
        /// first; nested layouts leave with it.
        /// </summary>
        public void deleteGroup(UIGroup group, bool removeAsControl)
        {
            if (removeAsControl)
            {
                UIGroup parent = group._parent;
                if (parent != null && group._parent._subLayout != null)
                {
                    group._parent._subLayout.Controls.Remove(group._layout);
                }
                else
                {
                    if (group._parent != null && group._parent._layout != null)
                    {
                        group._parent._layout.Controls.Remove(group._layout);
                    }
                }
            }
            this._dicStringToGroup.Remove(group._name);
            if (group._control != null)
            {
                this._dicStringToElement.Remove(group._control._name);
            }
            foreach (UIElement el in group._controls)
            {
                this._dicStringToElement.Remove(el._name);
            }
            foreach (UIGroup g in group._subGroups)
            {
                deleteGroup(g, false);
            }
        }
        /// <summary>
        /// Switches a group between edit mode (sub-layout, Cancel, Apply, and the advanced toggle
        /// when the level is not -1) and display mode (HTML summary and Edit).
        /// </summary>
        public void hardResumeLayout(UIGroup g, MigLayout layout, bool showEdit)
        {
            bool setSub = setVisible(g._subLayout, showEdit);
            bool setHtml = setVisible(g._html, !showEdit);
            bool setCancel = setVisible(g._buttonCancel, showEdit);
            setVisible(g._buttonValidate, showEdit);
            setVisible(g._buttonEdit, !showEdit);
            setVisible(g._buttonAdvancedParameters, showEdit && (g != null) && (g._advancedLevel >= 0));
            if (g._buttonDefaultAction?._control != null)
            {
                if (!showEdit)
                {
                    setVisible(g._buttonDefaultAction._control, true);
                }
                else
                {
                    setVisible(g._buttonDefaultAction._control, g.findElement(g._buttonDefaultAction._name) == null);
                }
            }
        }

        /// <summary>
        /// Add a block
        /// </summary>
        public UIGroup addSubGroup(UIGroup g, int i, string name, IBlockInfo template)
        {
            // Slot name from the header name and the index: header "items[]" with i = 2 gives
            // "items[" + "2" + "]", that is "items[2]". With i < 0 the controller supplies a free
            // slot instead, and null ends the call with null.
            string s = g._name.Substring(0, g._name.LastIndexOf('[') + 1) + i + g._name.Substring(g._name.LastIndexOf(']'));
            if (i < 0)
            {
                s = _controller.getParametersListSlotName(g._name, template);
            }
            if (s == null)
            {
                return null;
            }
            // Item fields are named slot.template.field, e.g. "items[2].probe.speed", and sorted
            // with PHU.ControlSorter before building.
            List<KeyValuePair<string, IFieldInfo>> fields = new List<KeyValuePair<string, IFieldInfo>>();
            foreach (var field in template.getFields())
            {
                fields.Add(new KeyValuePair<string, IFieldInfo>(s + "." + template.name() + "." + field.Key, field.Value));
            }
            fields.Sort(PHU.ControlSorter);

            // A name under the header is moved into the slot: "items[].probe" becomes
            // "items[2].probe". Any other name becomes "<slot>.<template name>".
            if (name.StartsWith(g._name))
            {
                name = name.Replace(g._name, s);
            }
            else
            {
                name = s + "." + template.name();
            }
            // New items (i < 0) open in edit mode and are filled from the holder's values for the
            // slot. Items at a given index start in display mode and get their values from the
            // caller.
            UIGroup rr = this.createGroup(name, fields, false, false, (i < 0));
            rr._parent = g;
            g._subGroups.Add(rr);
            g._subLayout.SuspendLayout();
            try
            {
                setVisible(g._subLayout, true);
                setVisible(g._html, false);
                if (i >= 0)
                {
                    updateGroupText(g, null);
                }
                g._subLayout.add(rr._layout, "span,wrap 0,growx");
                if (template != null && i < 0)
                {
                    setParams(((ParamsHolder)_controller.getTemplatedParams().getParamsHolder()).getAllParameters(s, template));
                }
                // Rewires links for the elements under the new slot, which did not exist when
                // createUI wired the rest.
                foreach (KeyValuePair<string, UIElement> upEl in _dicStringToElement)
                {
                    if (upEl.Key.StartsWith(s))
                    {
                        UpdateElementLinks(upEl.Key, upEl.Value);
                    }
                }
            }
            finally
            {
                g._subLayout.ResumeLayout();
                if (i < 0)
                {
                    setVisible(rr._subLayout, true);
                }
                hardResumeLayout(rr, g._layout, i < 0);
            }
            if (rr != null && rr._subLayout != null)
            {
                rr._subLayout.ResumeLayout();
            }

            if (rr != null)
                if (rr._layout != null)
                {
                    rr._layout.ResumeLayout();
                }
            return rr;
        }
        /// <summary>
        /// Refreshes each dependent element, then recomputes the text of each group that has a
        /// summary panel.
        /// </summary>
        public void refreshAllComputed()
        {
            foreach (UIElement elUpdt in _elementsToUpdate)
            {
                elUpdt.updateInfos();
            }
            foreach (UIGroup g in _dicStringToGroup.Values)
            {
                if (g._html != null)
                {
                    updateGroupText(g, null);
                }
            }
        }
        /// <summary>
        /// Fills a text template with field values and wraps it in HTML at 1.2 times the panel
        /// font. A plain string is returned unchanged. A MathElement is evaluated to a format
        /// string, and only its placeholders present in dic get values; a parsed list gets every
        /// key in dic. Empty output gives an empty string.
        /// </summary>
        public string getTextComputed(UIGroup g, MathParser mparser, object text, Dictionary<string, KeyValuePair<IFieldInfo, object>> dic)
        {
            ISimpleDic e = null;
            List<ITextExpression> list = null;
            if (text is string)
            {
                return (string)text;
            }
            if (text is MathElement)
            {
                list = HaackFormatter.SplitFormat(((MathElement)text).getStringValue(g));
                e = HaackFormatter.getFormatDictionary(list);
                foreach (string k in dic.Keys)
                {
                    if (e.has(k))
                    {
                        e[k] = getValueForText(k, g, dic);
                    }
                }
            }
            else if (text is List<ITextExpression>)
            {
                e = new SimpleDicImpl();
                foreach (string k in dic.Keys)
                {
                    e[k] = getValueForText(k, g, dic);
                }
                list = (List<ITextExpression>)text;
            }
            if (e != null && list != null)
            {
                string str = HaackFormatter.HaackFormat(list, e, UnixTimeFormatter.instance);
                if (!string.IsNullOrEmpty(str))
                {
                    string cssStyle = string.Format(" style=\"font: {0}pt {1}\"", (this.Font.Size * 1.2).ToString(CultureInfo.InvariantCulture.NumberFormat), this.Font.FontFamily.Name);
                    str = "<html><head></head><body " + cssStyle + ">" + str + "</body>";
                    return str;
                }
            }
            return string.Empty;
        }
        private object getElementValueForText(IFieldInfo config, object value)
        {
            // The field gives the text the user reads for its value (list labels, ...).
            return config == null ? null : config.getElementValueForUserText(value);
        }
        /// <summary>
        /// Value of one named variable for display. A UIElement entry reads the control; a name
        /// entry reads the group's value, as a double when the field is stored as double and as a
        /// string otherwise. The field then turns it into user text. Names missing from dic give
        /// null.
        /// </summary>
        public object getValueForText(string name, UIGroup g, Dictionary<string, KeyValuePair<IFieldInfo, object>> dic)
        {
            KeyValuePair<IFieldInfo, object> t;
            if (dic.TryGetValue(name, out t))
            {
                UIElement el = t.Value as UIElement;
                IFieldInfo sca = t.Key;
                object r = null;
                if (el != null)
                {
                    r = getControlValue(el);
                }
                else
                {
                    ValueElement vr = g.getValue(name);
                    if (sca != null && sca.isInDouble())
                    {
                        r = vr.getDoubleValue(g);
                    }
                    else
                    {
                        r = vr.getStringValue(g);
                    }
                }
                return getElementValueForText(sca, r);
            }
            return null;
        }
        /// <summary>
        /// Collects, into dic, every variable a text template reads: variables of a MathElement
        /// plus placeholders inside its string values, or the placeholders of a parsed list. Each
        /// name maps to its field and either the UIElement showing it or the bare name when it has
        /// no control. Names without a known field are left out.
        /// </summary>
        public void updateComputeTextDictionary(UIGroup g, MathParser mparser, object text, Dictionary<string, KeyValuePair<IFieldInfo, object>> dic)
        {
            C5.HashSet<string> hs = new C5.HashSet<string>();
            if (text is string)
            {
                return;
            }
            if (text is MathElement)
            {
                Dictionary<string, MathElementVariable> variables = new Dictionary<string, MathElementVariable>();
                if (mparser.getVariables(((MathElement)text), g, variables))
                {
                    foreach (string nm in variables.Keys)
                    {
                        hs.Add(nm);
                    }
                }
                List<ValueElement> rr = new List<ValueElement>();
                if (mparser.getElements<ValueElement>(((MathElement)text), g, rr))
                {
                    foreach (ValueElement vl in rr)
                    {
                        if (vl.hasStringValue(g))
                        {
                            ISimpleDic sd = HaackFormatter.getFormatDictionary(HaackFormatter.SplitFormat(vl.getStringValue(g)));
                            foreach (string n in sd.keys())
                            {
                                hs.Add(n);
                            }
                        }
                    }
                }
            }
            else if (text is List<ITextExpression>)
            {
                foreach (string n in HaackFormatter.getFormatDictionary(((List<ITextExpression>)text)).keys())
                {
                    hs.Add(n);
                }
            }
            foreach (string s in hs)
            {
                UIElement el = g.findElement(s);
                IFieldInfo fnf = null;
                if (el != null)
                {
                    fnf = el._configInfos;
                    if (fnf != null)
                    {
                        dic[s] = new KeyValuePair<IFieldInfo, object>(fnf, el);
                    }
                }
                else
                {
                    fnf = g.getConfig(s);
                    if (fnf != null)
                    {
                        dic[s] = new KeyValuePair<IFieldInfo, object>(fnf, s);
                    }
                }
            }
        }
        /// <summary>
        /// Fetches a group's text, or an element's post-text, and parses it. It returns a
        /// MathElement when the text parses as an expression, otherwise the split placeholder list,
        /// otherwise the raw text. Key choice is the same as in updateGroupText, including null
        /// when a false post-text expression turns the element's text off.
        /// </summary>
        public object getTextValue(UIGroup g, UIElement el)
        {
            string textID = string.Empty;
            string text = null;
            if (g != null)
            {
                HtmlPanel lbl = g._html;
                MathElement tz = null;
                if (el != null)
                {
                    MathElement x = el._configInfos.find(FView.postText).getMathElement();
                    lbl = el._postText;
                    if (g._template == null)
                    {
                        textID = el._name.Replace("[]", "") + ".text";
                    }
                    else
                    {
                        textID = "options." + el._configInfos.name() + ".text";
                    }
                    if ((x != null) && !x.getBoolValue(g))
                    {
                        textID = null;
                    }
                }
                else
                {
                    if (g._template == null)
                    {
                        textID = g._name.Replace("[]", "") + ".text";
                    }
                    else
                    {
                        textID = "text";
                    }
                }
                if ((textID != null) && (lbl != null))
                {
                    if (g._template == null)
                    {
                        text = localizer1.ResourceManager.GetString(textID);
                    }
                    else
                    {
                        text = g._template.getTranslation(textID, textID);
                    }
                    if (!string.IsNullOrEmpty(text))
                    {
                        try
                        {
                            if (g._template == null)
                            {
                                tz = _controller.getTemplatedParams().getMathParser().parseInfix(text, 0);
                            }
                            else
                            {
                                tz = g._template.getMathParser().parseInfix(text, 0);
                            }
                            if (tz != null)
                            {
                                return tz;
                            }
                        }
                        catch
                        {
                        }
                        try
                        {
                            List<ITextExpression> textc = HaackFormatter.SplitFormat(text);
                            if (textc != null)
                            {
                                return textc;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// Updates the information text of a group, or the text after an element
        /// </summary>
        /// <param name="g"></param>
        /// <param name="el"></param>
        public void updateGroupText(UIGroup g, UIElement el)
        {
            // Renders a group's summary text, or with an element, that element's post-text.
            // Template groups use "text" or "options.<field>.text"; other groups use their name
            // without "[]" plus ".text". The text is parsed as an expression, evaluated, its
            // placeholders filled by updateStringValues, and wrapped in HTML. A 10 pt font gives
            // 12 pt for group text and 10 pt with auto margins for post-text.
            string textID = string.Empty;
            if (g == null)
            {
                return;
            }
            HtmlPanel lbl = g._html;
            string text = null;
            MathElement ast = null;
            MathElement x;
            if (el != null)
            {
                x = el._configInfos.find(FView.postText).getMathElement();
                lbl = el._postText;
                if (g._template == null)
                {
                    textID = el._name.Replace("[]", "") + ".text";
                }
                else
                {
                    textID = "options." + el._configInfos.name() + ".text";
                }
                // A postText expression that evaluates to false turns the element's text off,
                // which hides its panel.
                if ((x != null) && !x.getBoolValue(g))
                {
                    textID = null;
                }
            }
            else
            {
                if (g._template == null)
                {
                    textID = g._name.Replace("[]", "") + ".text";
                }
                else
                {
                    textID = "text";
                }
            }
            if (lbl == null)
            {
                return;
            }
            if (textID != null)
            {
                if (g._template == null)
                {
                    text = localizer1.ResourceManager.GetString(textID);
                }
                else
                {
                    text = g._template.getTranslation(textID, textID);
                }
                if (!string.IsNullOrEmpty(text))
                {
                    try
                    {
                        if (g._template == null)
                        {
                            ast = _controller.getTemplatedParams().getMathParser().parseInfix(text, 0);
                        }
                        else
                        {
                            ast = g._template.getMathParser().parseInfix(text, 0);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // No text, or text that does not parse: the panel is hidden if it currently shows
            // something.
            if (ast == null)
            {
                if (!string.IsNullOrEmpty(lbl.Text))
                {
                    setVisible(lbl, false);
                }
            }
            else
            {
                string txt = updateStringValues(ast.getStringValue(g), g);
                if (!string.IsNullOrEmpty(txt))
                {
                    string fontSize = (this.Font.Size * 1.2).ToString(CultureInfo.InvariantCulture.NumberFormat);
                    if (el != null)
                    {
                        fontSize = this.Font.Size.ToString(CultureInfo.InvariantCulture.NumberFormat);
                    }
                    string debut = string.Empty;
                    if (el != null)
                    {
                        debut = "margin:auto; ";
                    }
                    string cssStyle = string.Format(" style=\"{0}font: {1}pt {2}\"", debut, fontSize, this.Font.FontFamily.Name);
                    txt = "<html><head></head><body " + cssStyle + ">" + txt + "</body>";
                }
                if (lbl.Text != txt)
                {
                    if (string.IsNullOrEmpty(txt))
                    {
                        setVisible(lbl, false);
                    }
                    lbl.Text = txt;
                }
                // Only post-text panels are shown here; a group's summary panel visibility stays
                // with hardResumeLayout.
                if ((el != null) && !string.IsNullOrEmpty(txt))
                {
                    setVisible(lbl, true);
                }
            }
        }
        /// <summary>
        /// Fills each placeholder in text with the current value of the matching field: from its
        /// control when it has one, otherwise from the group's values, as a double or a string
        /// according to the field. A format error replaces the text with an error message; without
        /// placeholders the formatted text is returned as is.
        /// </summary>
        public string updateStringValues(string text, UIGroup g)
        {
            List<ITextExpression> textz = null;
            ISimpleDic dic = null;
            string echoTxt = text;
            try
            {
                textz = HaackFormatter.SplitFormat(text);
                dic = HaackFormatter.getFormatDictionary(textz);
            }
            catch (Exception ex)
            {
                echoTxt = "Error on Creating message : " + ex.Message;
            }
            if (dic != null && dic.count() > 0)
            {
                List<string> keys = new List<string>(dic.keys());
                foreach (string key in keys)
                {
                    UIElement el = g.findElement(key);
                    IFieldInfo config = null;
                    object val = null;
                    if (el != null)
                    {
                        config = el._configInfos;
                        val = getControlValue(el);
                    }
                    else
                    {
                        ValueElement valueElement = g.getValue(key);
                        config = g.getConfig(key);
                        if (config != null && config.isInDouble())
                        {
                            val = valueElement.getDoubleValue(g);
                        }
                        else
                        {
                            val = valueElement.getStringValue(g);
                        }
                    }
                    // A null display value leaves that placeholder's entry as the format
                    // dictionary had it.
                    object vr = getElementValueForText(config, val);
                    if (vr != null)
                    {
                        dic[key] = vr;
                    }
                }
            }
            if (textz != null)
            {
                echoTxt = HaackFormatter.HaackFormat(textz, dic, UnixTimeFormatter.instance);
            }
            return echoTxt;
        }
        public UIGroup getGroup(UIGroup layout, KeyValuePair<string, IFieldInfo> infos, Dictionary<string, UIGroup> groups)
        {
            return getGroup(layout, infos.Key, infos.Value, groups);
        }
        /// <summary>
        /// Finds or creates the subgroup a field belongs to, keyed by group name in groups. A name
        /// with '/' builds its parents first: "Filters/Advanced" ensures "Filters", then creates
        /// "Advanced" inside it. A group-header field gets its own subgroup named
        /// "&lt;group&gt;/&lt;name&gt;", or just its name. A field with no group name goes to the
        /// layout passed in.
        /// </summary>
        public UIGroup getGroup(UIGroup layout, string groupName, IFieldInfo infos, Dictionary<string, UIGroup> groups)
        {
            string g = groupName;
            if (infos != null)
            {
                g = infos.getGroupName();
            }
            if (g != null)
            {
                UIGroup existingGroup;
                if (groups.TryGetValue(g, out existingGroup))
                {
                    if (infos == null || !infos.getIsGroup())
                    {
                        return existingGroup;
                    }
                    layout = existingGroup;
                }
                else
                {
                    int i = g.LastIndexOf('/');
                    if (i > 0)
                    {
                        layout = getGroup(layout, g.Substring(0, i), null, groups);
                    }
                }
            }
            if ((infos == null || !infos.getIsGroup()) && string.IsNullOrEmpty(g))
            {
                return layout;
            }
            UIGroup subGroup = createSubGroup(layout, groupName, infos); 
            if (subGroup != null)
            {
                if ((infos != null) && infos.getIsGroup())
                {
                    if (!string.IsNullOrEmpty(infos.getGroupName()))
                    {
                        g = infos.getGroupName() + "/" + infos.name();
                    }
                    else
                    {
                        g = infos.name();
                    }
                }
                subGroup._name = g;
                groups[g] = subGroup;
                layout._subGroups.Add(subGroup);
                subGroup._controls = new List<UIElement>();
                return subGroup;
            }
            return layout;
        }
        public UIGroup createSubGroup(UIGroup layout, KeyValuePair<string, IFieldInfo> infos)
        {
            return createSubGroup(layout, infos.Key, infos.Value);
        }
        public UIGroup createSubGroup(UIGroup layout, string name)
        {
            return createSubGroup(layout, name, null);
        }
        /// <summary>
        /// Builds a subgroup layout and adds it to the parent's sub-layout, or to its outer layout
        /// when there is none. For a group-header field, a header row holds the field's control and
        /// title, and a body l2 holds the fields; nullChanged shows or hides the body when the
        /// control changes. Otherwise the subgroup is a title row with a separator. An info panel
        /// and a hidden back link follow in both cases.
        /// </summary>
        public UIGroup createSubGroup(UIGroup layout, string groupname, IFieldInfo infos)
        {
            string name = null;
            if (infos != null)
            {
                name = groupname; //for alarm log filters
                groupname = ((infos.getIsGroup()) ? infos.name() : infos.getGroupName());
            }
            // Background color takes the hue of the subtitle color and the saturation and value of
            // the group color.
            double[] hsv1 = FormsUtilities.color2hsv(_subtitleColor);
            double[] hsv2 = FormsUtilities.color2hsv(_groupColor);
            System.Drawing.Color color = FormsUtilities.hsv2color(new double[] { hsv1[0], hsv2[1], hsv2[2] }, 255);
            UIGroup g = new UIGroup(this);
            g._parent = layout;
            g._template = layout._template;
            g._subGroup = true;
            Net.Miginfocom.Winforms.MigLayout l = new Net.Miginfocom.Winforms.MigLayout("hidemode 1,gap 0,ins 0,nocache", "[para]0[al left,150lp,50%,fill]20[para]0[al left,150lp,50%,grow,fill]", "[al top,min!]0");
            l.Name = "SubGroup " + groupname;
            l.BorderStyle = ButtonBorderStyle.Solid;
            l.BorderColor = _subtitleColor;
            l.setRowBackColor(0, _subtitleColor);
            l.AutoScroll = false;
            l.VerticalScroll.Enabled = false;
            l.VerticalScroll.Visible = false;
            g._layout = l;
            l.BackColor = color;
            LabelName label = new LabelName();
            label.Margin = new Padding(0, 0, 0, 0);
            label.Padding = new Padding(10, 0, 0, 0);
            label.AutoSize = true;
            label.Text = (infos == null) ? layout._template.getTranslation("options." + groupname, groupname) : infos.getTranslation("options." + groupname, groupname);
            label.BackColor = _subtitleColor;
            // Same brightness test as the group titles, with a lower threshold of 128. The default
            // subtitle color 218, 218, 218 gives about 224.5, so the default text color is kept.
            if (((_subtitleColor.R * 0.33) + (_subtitleColor.G * 0.59) + (0.11 * _subtitleColor.B)) <= 128)
            {
                label.ForeColor = System.Drawing.Color.White;
            }
            g._title = label;
            string info = (infos == null) ? null : infos.getTranslation("info." + groupname, string.Empty, Thread.CurrentThread.CurrentUICulture);
            bool visible = false;
            if (string.IsNullOrEmpty(info))
            {
                info = null;
            }
            else
            {
                visible = Settings.Instance.hasConfigValue("hideinfo:" + PHU.cleanDefinitionName(name));
            }
            if (infos != null && infos.getIsGroup())
            {
                MigLayout migLayout = new MigLayout("hidemode 1,gap 0,ins 0", "[al left]0[al left,grow]20[al left]0[al left,grow]", "[al top,min!]0");
                migLayout.Name = "SubgroupHeader " + infos.name();
                migLayout.AutoScroll = false;
                migLayout.VerticalScroll.Enabled = false;
                migLayout.VerticalScroll.Visible = false;
                g._subLayout = migLayout;
                UIElement val = new UIElement(this, name, infos, layout);
                val._label = label;
                val._isGroup = g;
                Control c = null;
                // A "nocontrol" tag suppresses the header control. The title label then stands in
                // as the element's control, and the body is shown since nothing toggles it.
                if (!infos.hasTags() || !infos.getTags().has("nocontrol"))
                    c = createControl(new KeyValuePair<string, IFieldInfo>(groupname, infos), localizer1, true, g);
                else
                {
                    System.Console.WriteLine("No control");
                }
                if (c != null)
                {
                    IAdvancedControl ac = c as IAdvancedControl;
                    c.Padding = c.Margin = new Padding(0, 0, 0, 0);
                    val._control = c;
                    c.Tag = val;
                    // For a checkbox header, a click on the title also flips the box through
                    // nullChanged.
                    if (c is CheckBox)
                    {
                        ((CheckBox)c).CheckedChanged += this.nullChanged;
                        label.Click += this.nullChanged;
                    }
                    else
                    {
                        VConfigControlHelper.setValueChangedHandler(c, true, nullChanged);
                    }
                    if (infos.has(FBase.unit))
                    {
                        if (ac == null || !ac.getContainsUnit())
                        {
                            migLayout.add(c, "split,growx");
                            Label u = new LabelName(getUnitText(infos, layout));
                            val._unit = u;
                            u.Tag = val;
                            migLayout.add(u, "");
                        }
                        else
                        {
                            migLayout.add(c, "growx");
                        }
                    }
                    else
                    {
                        migLayout.add(c, "growx");
                    }
                }
                else
                {
                    val._control = label;
                    label.Tag = val;
                }
                layout.newColumn();
                layout.newRow();
                layout.newColumn();
                layout.newRow();
                g._control = val;
                g._infos = infos;
                migLayout.add(label, "span 3,growx");

                if (info != null)
                {
                    PictureBox back = new System.Windows.Forms.PictureBox();
                    back.BackColor = System.Drawing.Color.Transparent;
                    back.Image = global::com.zalrenex.welrilio.view.Properties.Resources.eti;
                    back.MaximumSize = back.Image.Size;
                    g._infoHtmlShow = back;
                    back.Tag = g;
                    back.Click += new System.EventHandler(this.HideInfo_Click);
                    migLayout.add(back, "pos n 0 100% n");
                    setVisible(back, visible);
                }

                {
                    label.Tag = val;
                    migLayout.BackColor = _subtitleColor;
                    l.add(migLayout, "growx,shrinky, wrap 0,span");
                }
                Net.Miginfocom.Winforms.MigLayout l2 = new Net.Miginfocom.Winforms.MigLayout("hidemode 1,gap 0,ins 0,nocache", "[para]0[al left,150lp,50%,fill]20[para]0[al left,150lp,50%,grow,fill]", "[al top,min!]0");
                l2.Name = "SubgroupLayout " + infos.name();
                l2.AutoScroll = false;
                l2.VerticalScroll.Enabled = false;
                l2.VerticalScroll.Visible = false;
                // The body starts visible only when there is no header control; otherwise
                // nullChanged decides once the control changes.
                setVisible(l2, c == null);
                l.add(l2, "growx,shrinky, wrap 0,span");
                g._subLayout = l2;
                // The header element is registered so its value is saved and loaded like any
                // field.
                _dicStringToElement[val._name] = val;
            }
            else if (groupname != null)
            {
                l.add(label, "growx,shrinky,span 3," + g.getCell());
                g.newColumn();
                g.newRow();
                if (info != null)
                {
                    PictureBox back = new System.Windows.Forms.PictureBox();
                    back.BackColor = System.Drawing.Color.Transparent;
                    back.Image = global::com.zalrenex.welrilio.view.Properties.Resources.eti;
                    back.MaximumSize = back.Image.Size;
                    g._infoHtmlShow = back;
                    back.Tag = g;
                    back.Click += new System.EventHandler(this.HideInfo_Click);
                    l.add(back, "pos n 0 100% n");
                    setVisible(back, visible);
                }
                addSeparator(l, 0);
                g.newColumn();
                g.newRow();
            }
            if (l != null)
            {
                layout.newColumn();
                layout.newRow();
                if (layout._subLayout != null)
                {
                    layout._subLayout.add(l, "growx,shrinky, span," + layout.getCell());
                }
                else
                {
                    layout._layout.add(l, "growx,shrinky, span," + layout.getCell());
                }
                layout.newColumn();
                layout.newRow();
            }
            layout.newColumn();
            layout.newRow();
            g._gotoBackLabel = new System.Windows.Forms.Label();
            g._gotoBackLabel.Font = new System.Drawing.Font(g._gotoBackLabel.Font.FontFamily, (float)((double)g._gotoBackLabel.Font.Size * 1.2), FontStyle.Underline);
            g._gotoBackLabel.ForeColor = Color.Blue;
            g._gotoBackLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            g._gotoBackLabel.Cursor = System.Windows.Forms.Cursors.Hand;
            g._gotoBackLabel.Click += new System.EventHandler(GotoBackLabel_Click);
            if (info != null)
            {
                HtmlPanel html = new HtmlPanel();
                html.Font = this.Font;
                html.Padding = html.Margin = new Padding(0, 0, 0, 0);
                html.BackColor = color;
                html.AutoScroll = false;
                html.Tag = g;
                string cssStyle = string.Format(" style=\"font: {0}pt {1}\"", (this.Font.Size * 1.2).ToString(CultureInfo.InvariantCulture.NumberFormat), this.Font.FontFamily.Name);
                html.Text = "<html><head><style>.round{corner-radius:10px;background-color:white;border:1px solid #A0A0A0;padding:5px}</style></head><body " + cssStyle + "><div class='round'><table border=0 width=100%><tr><td><img src='res:help'></td><td width=98%>" + info + "</td><td><a href='close()'><img src='res:cross'></a></td></tr></table></div></body>";
                html.ImageLoad += new EventHandler<TheArtOfDev.HtmlRenderer.Core.Entities.HtmlImageLoadEventArgs>(this.html_ImageLoad);
                html.LinkClicked += new EventHandler<TheArtOfDev.HtmlRenderer.Core.Entities.HtmlLinkClickedEventArgs>(this.html_LinkClicked);
                g._infoHtml = html;
                g.newColumn();
                g.newRow();
                if (g._subLayout != null)
                {
                    g._subLayout.add(html, "growx,shrinky,span," + g.getCell());
                }
                else
                {
                    g._layout.add(html, "growx,shrinky,span," + g.getCell());
                }
                g.newColumn();
                g.newRow();
                setVisible(html, !visible);
                if (!visible)
                {
                    html.Height += 1;
                }
            }
            g.newColumn();
            g.newRow();
            if (g._subLayout != null)
            {
                g._subLayout.add(g._gotoBackLabel, "align right,newline 0, wrap 0,growx,shrinky,span," + g.getCell());
            }
            else
            {
                g._layout.add(g._gotoBackLabel, "align right,newline 0, wrap 0,growx,shrinky,span," + g.getCell());
            }
            g.newColumn();
            g.newRow();
            setVisible(g._gotoBackLabel, false);
            g._parent = layout;
            return g;
        }
        public void addSeparator(MigLayout layout, int size)
        {
            Label lb = new LabelName();
            lb.Height = 2;
            lb.MaximumSize = new System.Drawing.Size(0, (size > 0) ? size + 2 : 2);
            switch (size)
            {
                case 0:
                    lb.BorderStyle = BorderStyle.Fixed3D;
                    break;
                default:
                    if (size > 0)
                    {
                        lb.BackColor = _separatorColor;
                    }
                    break;
            }
            lb.Padding = lb.Margin = new Padding(0, 0, 0, 0);
            layout.add(lb, "newline 0, wrap 2,growx,span");
        }

        /// <summary>
        /// Adds a field label unless the field is never visible, dimmed for advanced fields,
        /// optionally on a new row. A click focuses the field's control.
        /// </summary>
        public Label addControlLabel(MigLayout layout, KeyValuePair<string, IFieldInfo> infos, bool newline)
        {
            if (!infos.Value.getIsNeverVisible())
            {
                Label lb = new LabelName(infos.Value.getTranslatedName(Thread.CurrentThread.CurrentUICulture));
                lb.Click += new EventHandler(this.Label_Click);
                int advanced = infos.Value.getAdvancedLevel(null);
                if (advanced > 0)
                {
                    lb.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(80)))), ((int)(((byte)(80)))), ((int)(((byte)(80)))));
                }
                layout.add(lb, (newline ? "newline 0, " : "") + "grow,push");
                return lb;
            }
            return null;
        }
        /// <summary>
        /// Same as the other overload, but placed with an explicit cell directive and with a
        /// tooltip from the field's "info.&lt;name&gt;" translation when there is one.
        /// </summary>
        public Label addControlLabel(MigLayout layout, KeyValuePair<string, IFieldInfo> infos, string cellDirective)
        {
            if (!infos.Value.getIsNeverVisible())
            {
                Label lb = new LabelName(infos.Value.getTranslatedName(Thread.CurrentThread.CurrentUICulture));
                lb.Click += new EventHandler(this.Label_Click);
                string s = infos.Value.getTranslation("info." + infos.Value.name(), string.Empty, Thread.CurrentThread.CurrentUICulture);
                if (!string.IsNullOrEmpty(s))
                {
                    _toolTips.SetToolTip(lb, @"<div>" + s + @"</div>");
                }
                int advanced = infos.Value.getAdvancedLevel(null);
                if (advanced > 0)
                {
                    lb.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(80)))), ((int)(((byte)(80)))), ((int)(((byte)(80)))));
                }
                layout.add(lb, "grow,push," + cellDirective);
                return lb;
            }
            return null;
        }
        /// <summary>
        /// Clicking a label focuses the control of the element in its Tag; a focus failure is
        /// ignored.
        /// </summary>
        private void Label_Click(object sender, EventArgs e)
        {
            Control c = sender as Control;
            if (c?.Tag is UIElement el)
            {
                if (el._control != null)
                {
                    try
                    {
                        el._control.Focus();
                    }
                    catch { }
                }
            }
        }


        #endregion
        #endregion

        #region accessors
        public Localizer.Localizer getOldLocalizer()
        {
            return localizer1;
        }
        /// <summary>
        /// Control creation is left to VConfigControlHelper; force and context are passed through
        /// unchanged.
        /// </summary>
        public Control createControl(KeyValuePair<string, IFieldInfo> infos, Localizer.Localizer localize, bool force, IContext context)
        {
            return VConfigControlHelper.createControl(this, infos, localize, force, context);
        }
        #endregion
        #region functions
        /// <summary>
        /// Returns the UIElement stored in the sender's Tag, or null when the sender is not a
        /// control or its Tag holds no element.
        /// </summary>
        public UIElement getUIElement(object sender)
        {
            Control c = sender as Control;
            while (c != null)
            {
                if (((Control)sender).Tag is UIElement el)
                {
                    return el;
                }
                c = c.Parent;
            }
            return null;
        }
        /// <summary>
        /// PIN or modem validation. The field's top group is saved first, then the text goes to the
        /// one argument matching the control's type (technology, PIN or APN), with null in the
        /// other two.
        /// </summary>
        public void pinValidate_Click(object sender, EventArgs e)
        {
            if (sender is PinChooseControl dd)
            {
                UIElement el = getUIElement(sender);
                if (el == null)
                    return;
                save(el.getTopGroup());
                string[] doSave = dd.getDoSave();

                _controller.LaunchSetModemConfig(
                    (dd.Type() == PinChooseControl.ModemConfigType.TECHNO) ? dd.Text : null,
                    (dd.Type() == (PinChooseControl.ModemConfigType.PIN)) ? dd.Text : null,
                    (dd.Type() == PinChooseControl.ModemConfigType.APN) ? dd.Text : null,
                    doSave,
                    true);
            }
        }
        /// <summary>
        /// Saves the field's top group, then starts calibration. Unless the device is a bridge box,
        /// calibration is not allowed while "//state/IsRecording" is true; a missing or non-boolean
        /// state allows it.
        /// </summary>
        public void calibrate_Click(object sender, EventArgs e)
        {
            UIElement el = getUIElement(sender);
            if (el == null) return;
            save(el.getTopGroup());
            IUsCapabilities usc
                = new USCapabilities(_controller.getModel(), el.getTopGroup()._name);

            bool allow = true;
            if (!com.zalrenex.wijilib.DeviceInformations.isBridgeBox(_controller.getDeviceId()))
            {
                
                object rec
                    = _controller.getModel().getCurrentParams()
                    .getTemplatedParams().getValue("//state/IsRecording", false);

                if (rec is bool brec)
                {
                    if (brec)
                        allow = false;
                }
            }
            ControllerServices.getInstance().GetCalibrate().Calibrate(usc, allow);
        }
        /// <summary>
        /// Saves the field's top group, then asks the controller for a measurement using
        /// capabilities built from that group's name.
        /// </summary>
        public void v2Measure_Click(object sender, EventArgs e)
        {
            UIElement el = getUIElement(sender);
            if (el == null)
            {
                return;
            }
            save(el.getTopGroup());
            IUsCapabilities usc = new USCapabilities(_controller.getModel(), el.getTopGroup()._name);
            _controller.LaunchV2GetUsMeasurement(usc);
        }

        public void setController(ICBridgeBox controller)
        {
            _controller = controller;
        }
        public ICBridgeBox getController()
        {
            return _controller;
        }

        /// <summary>
        /// True when the name starts with a list-wide control's prefix, e.g. "sensors[3].x" under
        /// "sensors[".
        /// </summary>
        public bool isInMultiElement(string name)
        {
            foreach (KeyValuePair<string, UIElement> kvp in _dicStringToMultiElement)
            {
                if (name.StartsWith(kvp.Key))
                {
                    return true;
                }
            }
            return false;
        }
        public void setMultiElementParams(IDictionary<string, object> value)
        {
            foreach (KeyValuePair<string, UIElement> kvp in _dicStringToMultiElement)
            {
                ((IMultipleElementControl)kvp.Value._control).setValues(kvp.Value._name, value);
            }
        }
        public void addMultiElementParams(IDictionary<string, object> value)
        {
            foreach (KeyValuePair<string, UIElement> kvp in _dicStringToMultiElement)
            {
                ((IMultipleElementControl)kvp.Value._control).getValues(kvp.Value._name, value);
            }
        }
        /// <summary>
        /// Gets a group, if existing, with its number (0..n) or, if name is a blockName, its template
        /// </summary>
        /// <param name="name"></param>
        /// <param name="template"></param>
        /// <returns></returns>
        public UIGroup getGroup(string name, IBlockInfo template)
        {
            // The key is computed by PHU.getListTemplateSubName from the name and template; no
            // group under that key gives null.
            UIGroup g = null;
            if (_dicStringToGroup.TryGetValue(PHU.getListTemplateSubName(name, template), out g))
            {
                return g;
            }
            return null;
        }
        /// <summary>
        /// Only a list header with an Add button (a non-null _addInfos) counts; a header edited by
        /// one list-wide control returns null.
        /// </summary>
        public UIGroup getParentGroup(string name)
        {
            UIGroup g = null;
            if (_dicStringToGroup.TryGetValue(PHU.getListName(name) + "[]", out g))
            {
                if (g._addInfos != null)
                {
                    return g;
                }
            }
            return null;
        }
        /// <summary>
        /// Loads values into the controls. BeginInvoke queues the work on the UI thread and returns
        /// at once, so values are not yet applied when a cross-thread call returns. The UI is built
        /// on first use, and the holder's AfterUpdateFinal is unsubscribed then subscribed so
        /// repeated calls keep one subscription.
        /// </summary>
        public void setParams(IDictionary<string, object> value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Act<IDictionary<string, object>>(this.setParams), value);
                return;
            }
            _isloading++;

            if (!_uiCreated)
            {
                createUI(_controller.getParamDefinitions());
            }
            _currentValues = value;
            ((ParamsHolder)_controller.getModel().getCurrentParams().getTemplatedParams().getParamsHolder()).AfterUpdateFinal -= AfterParameterUpdated;
            ((ParamsHolder)_controller.getModel().getCurrentParams().getTemplatedParams().getParamsHolder()).AfterUpdateFinal += AfterParameterUpdated;
            try
            {
                // Each value goes to its registered control. A list key whose item group does not
                // exist yet creates that item at the index read from the key, then sets the value.
                // Keys covered by a list-wide control are left to setMultiElementParams.
                foreach (KeyValuePair<string, object> kvp in value)
                {
                    if (!isInMultiElement(kvp.Key))
                    {
                        UIElement el;
                        if (_dicStringToElement.TryGetValue(kvp.Key, out el))
                        {
                            setControlValue(el, kvp.Value);
                        }
                        else if (kvp.Key.IndexOf('[') >= 0)
                        {
                            UIGroup g;
                            IFieldInfo def = getDefinition(kvp.Key).withoutContext();
                            if (def != null)
                            {
                                if (getGroup(kvp.Key, def.getTemplate()) == null)
                                {
                                    g = getParentGroup(kvp.Key);
                                    if (g != null)
                                    {
                                        int pos = PHU.getListIndex(kvp.Key);
                                        if (pos >= 0)
                                        {
                                            g._layout.SuspendLayout();
                                            g._subLayout.SuspendLayout();
                                            addSubGroup(g, pos, g._name + "." + def.getTemplate().name(), def.getTemplate());
                                            if (_dicStringToElement.TryGetValue(kvp.Key, out el))
                                            {
                                                setControlValue(el, kvp.Value);
                                            }
                                            updateGroupTranslations(g);
                                            g._subLayout.ResumeLayout();
                                            g._layout.ResumeLayout();
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
                // Dependent elements and group texts are refreshed after all values are in, so
                // computed text sees the final values.
                setMultiElementParams(value);
                try
                {
                    foreach (UIElement el in _elementsToUpdate)
                    {
                        el.updateInfos();
                    }
                }
                catch (Exception x)
                {
                    Trace.TraceWarning("Error VCONFIG.SetParams.updateInfos : " + x + "\r\n" + x.StackTrace);
                }
                foreach (UIGroup g in _dicStringToGroup.Values)
                {
                    if (g._html != null)
                    {
                        updateGroupText(g, null);
                    }
                }
            }
            catch (Exception x)
            {
                Trace.TraceWarning("Error VCONFIG.SetParams : " + x + "\r\n" + x.StackTrace);
            }
            _isloading--;
        }
        /// <summary>
        /// Pushes a value changed in the holder into its control, with _isloading raised so the
        /// resulting control event is not saved back. Skipped while loading or saving, and for
        /// names with no control.
        /// </summary>
        private void AfterParameterUpdated(object sender, ParametersEventArgs args)
        {
            if (_isloading > 0)
            {
                return;
            }
            if (_isSaving > 0)
            {
                return;
            }
            UIElement el;
            if (_dicStringToElement.TryGetValue(args.getName(), out el))
            {
                try
                {
                    _isloading++;
                    setControlValue(el, args.getNewValue());
                }
                catch
                {
                }
                _isloading--;
            }
        }
        /// <summary>
        /// Writes each registered control value, plus list-wide control values, into the holder,
        /// then re-renders the given group's summary. A null group only writes. It returns at once
        /// while loading or during another save.
        /// </summary>
        public void save(UIGroup group)
        {
            if (_isloading > 0)
            {
                return;
            }
            if (_isSaving > 0)
            {
                return;
            }
            _isSaving++;
            IDictionary<string, object> srcParams = getParams();
            IParamsHolder t = getTemplatedParams().getParamsHolder();
            foreach (var i in srcParams)
            {
                t.setValue(i.Key, i.Value, true, true);
            }
            updateGroupText(group, null);
            _isSaving--;
        }
        /// <summary>
        /// Snapshot of registered elements that have a control, then the values of list-wide
        /// controls added into the same dictionary.
        /// </summary>
        public IDictionary<string, object> getParams()
        {
            IDictionary<string, object> r = new Dictionary<string, object>();
            foreach (var i in _dicStringToElement)
            {
                if (i.Value._control != null)
                {
                    r[i.Key] = getControlValue(i.Value);
                }
            }
            addMultiElementParams(r);
            return r;
        }
        /// <summary>
        /// Copies the values of a group, its sub-groups and any header or list-wide control into
        /// dic, used by Edit to keep a copy for Cancel.
        /// </summary>
        public void readGroupParams(UIGroup group, Dictionary<string, object> dic)
        {
            if (group == null)
            {
                return;
            }
            if (group._control != null)
            {
                IMultipleElementControl me = group._control._control as IMultipleElementControl;
                if (me != null)
                {
                    ((IMultipleElementControl)group._control._control).getValues(group._control._name, dic);
                }
                else
                {
                    dic[group._control._name] = getControlValue(group._control);
                }
            }
            if (group._controls != null)
            {
                foreach (UIElement e in group._controls)
                {
                    dic[e._name] = getControlValue(e);
                }
            }
            if (group._subGroups != null)
            {
                foreach (UIGroup g in group._subGroups)
                {
                    readGroupParams(g, dic);
                }
            }
        }
        /// <summary>
        /// Sets the advanced level on a group and its sub-groups recursively and refreshes only the
        /// elements whose field has a non-zero advanced level.
        /// </summary>
        public void updateAdvanced(UIGroup group, int advancedLevel)
        {
            if (group == null)
            {
                return;
            }
            try
            {
                if (group._subLayout != null)
                {
                    group._subLayout.SuspendLayout();
                }
                group._advancedLevel = advancedLevel;
                if (group._control != null)
                {
                    if (group._control._configInfos.getAdvancedLevel(group) != 0)
                    {
                        group._control.updateInfos();
                    }
                }
                else if (group._infos != null)
                {
                    group._infos.getAdvancedLevel(group);
                }
                if (group._controls != null)
                {
                    foreach (UIElement e in group._controls)
                    {
                        if (e._configInfos.getAdvancedLevel(group) != 0)
                        {
                            e.updateInfos();
                        }
                    }
                }
                if (group._subGroups != null)
                {
                    foreach (UIGroup g in group._subGroups)
                    {
                        updateAdvanced(g, advancedLevel);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error update Advanced : {0}\n{1}", ex.Message, ex.StackTrace);
            }
            finally
            {
                if (group._subLayout != null)
                {
                    group._subLayout.ResumeLayout();
                }
            }
        }
        #endregion

        #region code

        #region Dispose
        /// <summary>
        /// Disposes the designer container, which holds localizer1.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion
        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            localizer1 = new Localizer.Localizer(components);
            ((System.ComponentModel.ISupportInitialize)(localizer1)).BeginInit();
            this.SuspendLayout();
            localizer1.SetProperty((Component)localizer1, null);
            localizer1.SetResourceID((Component)localizer1, null);
            localizer1.ResourceManager = null;
            localizer1.Tag = "219";
            this.Name = "VConfig";
            localizer1.SetProperty((Component)this, null);
            localizer1.SetResourceID((Component)this, null);
            this.Size = new System.Drawing.Size(685, 378);
            ((System.ComponentModel.ISupportInitialize)(localizer1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
        #endregion
    }
}

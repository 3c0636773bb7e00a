/*
 * A single shared instance creates, caches and shows the application's windows and dialogs, and
 * makes sure they are built on the UI thread. Most getters check the main form's InvokeRequired.
 * When the caller is on another thread, the getter runs itself again through Invoke and returns
 * what the UI-thread call produced or stored. Many views are created lazily, kept in fields and
 * reused. Others, such as the bridge box, device view, sensor properties and web view, are built
 * anew on each call. ShowControl hosts plain controls in one shared dialog form with a help,
 * cancel and OK bar, and the help handlers use that form's Tag to find what to document.
 * getMainForm creates the application on first use, and every marshalled call depends on it. View
 * plugins are loaded from DLLs on first lookup.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using com.zalrenex.wijilib.actions;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.welrilio.view.Forms.Controls;
using com.zalrenex.welrilio.model.savedfiles;
using com.zalrenex.welrilio.view.Forms.SpecificControls;

namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// Description résumée de ViewServices.
    /// </summary>
    public class ViewServices
    {
        /// <summary>
        /// Returns object so that any parameterless getter in this class can be passed to
        /// Control.Invoke. The result comes back boxed, and each caller casts it to the type it
        /// needs.
        /// </summary>
        public delegate Object GetApplicationDelegate();

        protected IVApplication _application = null;

        protected IVSimpleWaitingBox _swb = null;

        protected IVSensorChoice _sensorChoice = null;

        protected IVBridgeBox _bridgeBox = null;

        /// <summary>
        /// Maps a device name to its graph window through weak references, so a closed window is
        /// not kept alive by this map. GetGraph removes entries whose target is dead or disposed,
        /// and RemoveGraphDeviceView drops one by name.
        /// </summary>
        protected Dictionary<string, WeakReference> _graphDevices = new Dictionary<string, WeakReference>();

        private IVHelp _help = null;

        private VStartWindow _startWindow = null;

        protected IVDevice _device = null;

        protected VAsyncMeasures _asyncMeasures = null;

        protected IVExport _exporter = null;

        protected IVCalibrate _calibrate = null;

        protected IVSensorTroubleShoot _sensorTroubleShoot = null;

        protected IVAskDeleteOnParams _askDeleteOnParams = null;

        protected IVAskGetMeasures _agm = null;

        protected IVMessageBox _mb = null;

        protected VAskExpertPassword _aexpert;

        protected VAskConfigName _askConfigName;

        protected WebView _showWebView = null;

        protected showValues _showDebugValues = null;

        protected SavedList _deviceListForm = null;

        protected VApplicationConfig _appConfig;

        protected VOpenCalibration _openCalibrationFile;

        /// <summary>
        /// Built by the static initializer, so the constructor and its wrapper registration run
        /// once, when the class is first used. getInstance always hands back this object.
        /// </summary>
        static ViewServices _instance = new ViewServices();

        /// <summary>
        /// Shared host for non-Form controls passed to ShowControl. It is created on the first such
        /// call and reused afterwards: its content is swapped on each call, while the button bar
        /// stays.
        /// </summary>
        private Form _dialogForm = null;

        private TableLayoutPanel _buttonsPanel = null;

        /// <summary>
        /// Set by b_help_GotFocus to the deepest active control inside the hosted content.
        /// OnHelpClick reads it to give focus back before help opens.
        /// </summary>
        private Control _helpActiveControl;

        protected VChangeDateForm _changeDateForm;

        /// <summary>
        /// Stays null until LoadViewPlugins runs. Keys are each plugin view's Name property.
        /// </summary>
        protected Dictionary<string, MyDockContent> _pluginViews;

        // Récupération de l'instance du service.

        public static ViewServices getInstance()
        {
            return _instance;
        }

        protected ViewServices()
        {
            // Registers an HTML renderer wrapper with the MigLayout WinForms container wrapper, so
            // layouts can handle that component type once the service exists.
            Net.Miginfocom.WinForm.WinFormContainerWrapper.AddComponentWrapper(new HtmlRendererWrapper(null));
        }

        /// <summary>
        /// Retourne l'application
        /// </summary>
        public static Form getMainForm()
        {
            // Goes through GetApplication, so the first call from any method creates the main
            // window on whichever thread made it. Every InvokeRequired check below is made against
            // this form.
            return (Form)_instance.GetApplication();
        }

        public AvelourMain createApp()
        {
            AvelourMain app = new AvelourMain();
            this._application = app;
            return app;
        }

        public IVApplication GetApplication()
        {
            // createApp always assigns the field, so this loop runs at most once.
            while (this._application == null)
            {
                this.createApp();
            }
            return this._application;
        }

        public IVSimpleWaitingBox GetSimpleWaitingBox()
        {
            while (this._swb == null)
            {
                // On a worker thread, Invoke runs this same method on the UI thread, which creates
                // the box and stores it in the field. The field is then returned here.
                if (getMainForm().InvokeRequired)
                {
                    getMainForm().Invoke(new GetApplicationDelegate(this.GetSimpleWaitingBox));
                    return _swb;
                }
                // Two threads can both pass the null test above. The second check inside the lock
                // keeps a second box from being built; the lock object is the application
                // instance.
                lock (this._application)
                {
                    // Dans le cas où il y a eu contention...
                    if (this._swb != null) return this._swb;

                    this._swb = new VSimpleWaitingBox();
                    ((Control)this._swb).CreateControl();
                    ((Form)this._swb).Owner = getMainForm();
                }
            }
            return this._swb;
        }

        public IVSensorChoice GetSensorChoice()
        {
            if (this._sensorChoice == null)
                this._sensorChoice = new VSensorChoice();
            return this._sensorChoice;
        }

        public void RemoveGraphDeviceView(string device)
        {
            this._graphDevices.Remove(device);
        }

        /// <summary>
        /// Retourne le graphique
        /// </summary>
        public VGraphWindow GetGraph(bool forceNew, string device)
        {
            // Reuses the active document when it is a graph window, or a sensor-measures view
            // whose controller has a view. For example, with forceNew false and an active
            // VSensorMeasures whose controller View is null, a new graph is created and shown
            // instead.
            object doc = ViewServices.getInstance().GetApplication().getActiveDocument();
            if (forceNew
                || !(doc is VGraphWindow) && !(doc is VSensorMeasures)
                || doc is VSensorMeasures &&
                   ((VSensorMeasures)doc).GetController().View == null)
            {
                // With forceNew set, the device name becomes null, so the new window gets no entry
                // in _graphDevices and later lookups by that device will not return it.
                VGraphWindow tmpw = ViewServices.getInstance().GetGraph(null, forceNew ? null : device);
                ViewServices.getInstance().GetApplication().ShowView(tmpw.getController().GetConfiguredGraph());
                return tmpw;
            }
            else if (doc is VGraphWindow) return (VGraphWindow)doc;
            else return ((VSensorMeasures)doc).GetController().GetView();
        }

        public VGraphWindow GetGraph(IDataProvider[] data, string device)
        {
            VGraphWindow gw = null;
            bool newGw = false;
            if (device != null)
            {
                WeakReference wr;
                // A live, undisposed window is reused. A dead or disposed reference is removed, so
                // the lookup leaves no stale entry behind.
                if (_graphDevices.TryGetValue(device, out wr))
                {
                    if (wr.IsAlive && wr.Target is VGraphWindow && !((VGraphWindow)wr.Target).IsDisposed)
                    {

                        gw = (VGraphWindow)wr.Target;
                    }
                    else
                    {
                        // garbage collected...
                        _graphDevices.Remove(device);
                    }
                }
                // True only when a device name was given and no live window was found. Only then
                // is the window created below registered under that name.
                newGw = (gw == null);
            }

            // Also covers a window that is being disposed. On a worker thread the whole method,
            // providers included, runs again on the UI thread through Invoke, and its result is
            // returned as is.
            if (gw == null || gw.IsDisposed || gw.Disposing)
            {
                if (getMainForm().InvokeRequired)
                {
                    Console.WriteLine("CreateMI");
                    // Ne pas utiliser de lambda expression ! Les semantiques de CLR et Mono sont divergentes dans les delegations de fermeture 
                    // pour les paramètres de méthode... 
                    VGraphWindow gw1 = (VGraphWindow)getMainForm().Invoke(new C5.Fun<IDataProvider[], string, VGraphWindow>(GetGraph), data, device);
                    return gw1;

                }
                Console.WriteLine("CreateM");

                // The window comes from the controller layer's graph window, and is tagged with
                // the device name, which may be null.
                gw = ControllerServices.getInstance().GetGraphWindow(null).GetView();
                gw.setForDevice(device);
                if (newGw)
                {
                    _graphDevices[device] = new WeakReference(gw);
                }
            }
            // Providers are added to the reused or new window only when the array has at least one
            // element. A null or empty array just returns the window.
            if (gw != null && data != null && data.Length > 0)
            {
                Console.WriteLine("AddP0");
                gw.getController().AddProviders(data);
            }
            return gw;
        }

        /// <summary>
        /// Retourne la fenêtre de la bridgebox.
        /// </summary>
        public IVBridgeBox GetBridgeBox()
        {
            if (getMainForm().InvokeRequired)
            {
                return (IVBridgeBox)getMainForm().Invoke(new GetApplicationDelegate(this.GetBridgeBox));
            }
            // A new bridge box is built on every call and replaces the previous one in the field.
            this._bridgeBox = new VBridgeBox();
            ((Control)this._bridgeBox).CreateControl();

            return this._bridgeBox;
        }

        public bool GetHasBridgeBox()
        {
            // Becomes true after the first GetBridgeBox call and never returns to false, since
            // nothing here clears the field.
            return (this._bridgeBox != null);
        }

        /// <summary>
        /// Retourne la fenêtre d'aide.
        /// </summary>
        public IVHelp GetHelp()
        {
            while (this._help == null)
            {
                if (getMainForm().InvokeRequired)
                {
                    return (IVHelp)getMainForm().Invoke(new GetApplicationDelegate(this.GetHelp));
                }
                this._help = new VHelp();
                ((Control)this._help).CreateControl();
            }
            return this._help;
        }

        public IVSensorProperties CreateSensorProperties()
        {
            if (getMainForm().InvokeRequired)
            {
                return (IVSensorProperties)getMainForm().Invoke(new GetApplicationDelegate(this.CreateSensorProperties));
            }
            VDeviceProperties r = new VDeviceProperties();
            r.CreateControl();
            return r;
        }

        /// <summary>
        /// Retourne la fenêtre de démarrage.
        /// </summary>
        public VStartWindow GetStartWindow()
        {
            // Also rebuilds the start window after it has been disposed, so a closed start window
            // can be shown again.
            while (_startWindow == null || _startWindow.IsDisposed)
            {
                if (getMainForm().InvokeRequired)
                {
                    return (VStartWindow)getMainForm().Invoke(new GetApplicationDelegate(this.GetStartWindow));
                }
                this._startWindow = new VStartWindow();
                this._startWindow.CreateControl();
            }

            return this._startWindow;
        }


        public IVDevice GetDevice()
        {
            if (getMainForm().InvokeRequired)
            {
                // The UI-thread call stores the new device view in the field, and that value is
                // returned to the worker thread.
                getMainForm().Invoke(new GetApplicationDelegate(this.GetDevice));
                return _device;
            }
            this._device = new VDevice();
            ((Control)this._device).CreateControl();

            return this._device;
        }


        public VAsyncMeasures GetAsyncMeasures()
        {
            while (this._asyncMeasures == null)
            {
                if (getMainForm().InvokeRequired)
                {
                    // Invoke blocks until the UI-thread call has set the field, so the loop ends
                    // on its next test.
                    getMainForm().Invoke(new GetApplicationDelegate(this.GetAsyncMeasures));
                }
                else
                {
                    this._asyncMeasures = new VAsyncMeasures();
                    this._asyncMeasures.CreateControl();
                }
            }
            return this._asyncMeasures;
        }

        public void ShowAsyncMeasures()
        {
            GetAsyncMeasures().Show();
        }

        public void HideAsyncMeasures()
        {
            // Returns without creating the window, so hiding never builds it as a side effect.
            if (_asyncMeasures == null) return;
            GetAsyncMeasures().Hide();
        }

        public bool AsyncMeasuresVisible()
        {
            // Reports false without creating the window when it was never made.
            if (_asyncMeasures == null) return false;
            return GetAsyncMeasures().Visible;
        }

        public IVExport GetExport()
        {
            while (this._exporter == null)
            {

                if (getMainForm().InvokeRequired)
                {
                    getMainForm().Invoke(new ViewServices.GetApplicationDelegate(this.GetExport));
                }
                else
                {
                    this._exporter = new VExport();
                    ((Control)this._exporter).CreateControl();
                }
            }
            return this._exporter;
        }

        public IVCalibrate GetCalibrate()
        {
            while (this._calibrate == null)
            {
                if (getMainForm().InvokeRequired)
                {
                    return (IVCalibrate)getMainForm().Invoke(new ViewServices.GetApplicationDelegate(this.GetCalibrate));
                }
                this._calibrate = new VCalibrate();
                ((Control)this._calibrate).CreateControl();
            }
            return this._calibrate;
        }

        public IVSensorTroubleShoot GetSensorTroubleShoot()
        {
            if (this._sensorTroubleShoot == null)
                this._sensorTroubleShoot = new VSensorTroubleShoot();
            return this._sensorTroubleShoot;
        }

        public IVAskDeleteOnParams GetAskDeleteOnParams()
        {
            while (this._askDeleteOnParams == null)
            {
                if (getMainForm().InvokeRequired)
                {
                    return (IVAskDeleteOnParams)getMainForm().Invoke(new ViewServices.GetApplicationDelegate(this.GetAskDeleteOnParams));
                }
                this._askDeleteOnParams = new VAskDeleteOnParams();
                ((Control)this._askDeleteOnParams).CreateControl();
            }
            return this._askDeleteOnParams;
        }

        private delegate AskGetMeasuresResponses AskGetMeasuresDelegate(int nbMeasures, int nbSurverses, int nbFrames, bool onlyFrames);

        public AskGetMeasuresResponses AskGetMeasures(int nbMeasures, int nbSurverses, int nbFrames, bool onlyFrames)
        {
            if (getMainForm().InvokeRequired)
            {
                // The arguments are passed through Invoke, and the UI-thread call's response is
                // unboxed here.
                return (AskGetMeasuresResponses)getMainForm().Invoke(new AskGetMeasuresDelegate(this.AskGetMeasures),
                         nbMeasures, nbSurverses, nbFrames, onlyFrames);
            }
            // Built once and owned by the main form. Later calls reuse it and only pass the new
            // counts to askGetMeasures.
            if (this._agm == null)
            {
                this._agm = new VAskGetMeasures();
                ((Control)this._agm).CreateControl();
                ((Form)this._agm).Owner = getMainForm();
            }
            return this._agm.askGetMeasures(nbMeasures, nbSurverses, nbFrames, onlyFrames);
        }

        public DialogResult ShowMessage(string title, string text,
            MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            if (getMainForm().InvokeRequired)
            {
                return (DialogResult)getMainForm().Invoke(new VMessageBox.showMessageDelegate(this.ShowMessage),
                        title, text, buttons, icon, defaultButton);
            }
            if (this._mb == null)
            {
                // Sets the UI thread's culture and UI culture from the settings before the box is
                // first built, so it uses the configured language. The change stays on the thread
                // after the call.
                Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(Settings.Instance.CurrentCulture);
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(Settings.Instance.CurrentCulture);
                this._mb = new VMessageBox();
                ((Control)this._mb).CreateControl();
                ((Form)this._mb).Owner = getMainForm();
            }
            return this._mb.showMessage(title, text, buttons, icon, defaultButton);
        }

        private delegate string AskStringDelegate();

        /// <summary>
        /// The dialog is built and shown on the UI thread; a call from another thread is marshalled.
        /// </summary>
        public string AskExpertPassword()
        {
            if (getMainForm().InvokeRequired)
            {
                return (string)getMainForm().Invoke(new ViewServices.AskStringDelegate(this.AskExpertPassword));
            }
            if (this._aexpert == null)
            {
                this._aexpert = new VAskExpertPassword();
                this._aexpert.CreateControl();
            }
            DialogResult res = this._aexpert.ShowDialog(getMainForm());
            // There are three outcomes: OK returns the typed password, Cancel returns null, and
            // any other dialog result returns an empty string. This lets callers tell a cancel
            // apart from other closings.
            if (res == DialogResult.OK)
            {
                return this._aexpert.getPassword();
            }
            if (res == DialogResult.Cancel)
            {
                return null;
            }
            return string.Empty;
        }

        public string AskConfigName()
        {
            if (getMainForm().InvokeRequired)
            {
                return (string)getMainForm().Invoke(new ViewServices.AskStringDelegate(this.AskConfigName));
            }
            // The dialog is shared with AskConfigNameWithFTP, so both methods reuse one instance
            // and whatever it holds from its previous showing.
            while (this._askConfigName == null)
            {
                this._askConfigName = new VAskConfigName();
                this._askConfigName.CreateControl();
            }
            if (this._askConfigName.ShowDialog(getMainForm()) == DialogResult.OK)
            {
                return this._askConfigName.getName();
            }
            return string.Empty;
        }

        public KeyValuePair<string, bool> AskConfigNameWithFTP()
        {
            if (getMainForm().InvokeRequired)
            {
                return (KeyValuePair<string, bool>)getMainForm().Invoke(
                    new Fun<KeyValuePair<string, bool>>(this.AskConfigNameWithFTP));
            }
            if (this._askConfigName == null)
            {
                this._askConfigName = new VAskConfigName();
                this._askConfigName.CreateControl();
            }
            // On OK, returns the entered name with the FTP checkbox state. On any other result,
            // returns an empty name paired with false.
            if (this._askConfigName.ShowDialog(getMainForm()) == DialogResult.OK)
            {
                return new KeyValuePair<string, bool>(this._askConfigName.getName(), this._askConfigName.isSendToFtp());
            }
            return new KeyValuePair<string, bool>(string.Empty, false);
        }

        public WebView CreateWebView()
        {
            if (getMainForm().InvokeRequired)
            {
                return (WebView)getMainForm().Invoke(new ViewServices.GetApplicationDelegate(this.CreateWebView));
            }
            WebView wv = new WebView();
            wv.CreateControl();
            return wv;
        }

        public showValues ShowDebugValues()
        {
            while (this._showDebugValues == null)
            {
                if (getMainForm().InvokeRequired)
                {
                    // The UI-thread call has already shown the view, so the worker path returns
                    // without showing it a second time.
                    getMainForm().Invoke(new ViewServices.GetApplicationDelegate(this.ShowDebugValues));
                    return this._showDebugValues;
                }
                this._showDebugValues = new showValues();
                this._showDebugValues.CreateControl();
            }
            // The view is shown again on every call, not only when it is created.
            this.GetApplication().ShowView(_showDebugValues);
            return this._showDebugValues;
        }

        public VShowDebugFileChanges ShowDebugFileChanges()
        {
            if (getMainForm().InvokeRequired)
            {
                return (VShowDebugFileChanges)getMainForm().Invoke(new ViewServices.GetApplicationDelegate(this.ShowDebugFileChanges));
            }
            VShowDebugFileChanges vShowDebugFileChanges = new VShowDebugFileChanges();
            vShowDebugFileChanges.CreateControl();
            this.GetApplication().ShowView(vShowDebugFileChanges);
            return vShowDebugFileChanges;
        }

        /// <summary>
        /// Determines if a specific type of window is visible with the IVApplication.
        /// </summary>
        /// <param name="type">The type of the window.</param>
        /// <returns></returns>
        public object isWindowVisible(Type type)
        {
            if (this._application != null && this._application is AvelourMain)
            {
                return ((AvelourMain)this._application).IsWindowVisible(type); // retour Window ou null
            }
            return null;
        }

        public void updateDeviceList(string sn, string name, DataFileInfo[] savedData, ConfigFileInfo savedConfig)
        {
            // Does nothing until ShowDeviceList has created the list form, and also while the main
            // application reports no visible SavedList window.
            if (_deviceListForm == null)
            {
                return;
            }

            object sl = isWindowVisible(typeof(SavedList));
            if (sl == null)
            {
                return;
            }

            _deviceListForm.updateDeviceList(sn, name, savedData, savedConfig);
        }

        /// <summary>
        /// Shows a list of all known devices and their saved data and config files.
        /// </summary>
        public SavedList ShowDeviceList()
        {
            while (this._deviceListForm == null)
            {
                if (getMainForm().InvokeRequired)
                {
                    // The UI-thread call creates and shows the list, and the stored form is
                    // returned here.
                    getMainForm().Invoke(new ViewServices.GetApplicationDelegate(this.ShowDeviceList));
                    return this._deviceListForm;
                }
                this._deviceListForm = new SavedList();
                this._deviceListForm.CreateControl();
            }

            this.GetApplication().ShowView(_deviceListForm);
            return this._deviceListForm;
        }

        public void ConfigureApplication()
        {
            this.ConfigureApplication(null);
        }

        public void ConfigureApplication(string tab)
        {
            if (getMainForm().InvokeRequired)
            {
                getMainForm().Invoke(new Act<string>(this.ConfigureApplication), tab);
                return;
            }
            // createControl is called once, the first time the configuration dialog is built.
            while (this._appConfig == null)
            {
                this._appConfig = new VApplicationConfig();
                _appConfig.CreateControl();
            }
            // Because the dialog is reused, a null tab leaves the selected tab unchanged by this
            // call.
            if (tab != null)
            {
                _appConfig.setTab(tab);
            }
            this._appConfig.ShowDialog(getMainForm());
        }

        public string OpenCalibrationFile()
        {
            // There is no InvokeRequired check, so this must be called on the UI thread. The
            // dialog is created without CreateControl and reused afterwards.
            while (this._openCalibrationFile == null)
            {
                this._openCalibrationFile = new VOpenCalibration();
            }
            if (_openCalibrationFile.ShowDialog(getMainForm()) == DialogResult.OK)
            {
                return this._openCalibrationFile.getFile();
            }
            return string.Empty;
        }

        private delegate bool AskQuestionDelegate(string title, string caption, bool onlyOk);

        public bool AskQuestion(string title, string caption)
        {
            return this.AskQuestion(title, caption, false);
        }

        public bool AskQuestion(string title, string caption, bool onlyOk)
        {
            if (getMainForm().InvokeRequired)
            {
                return (bool)getMainForm().Invoke(new ViewServices.AskQuestionDelegate(this.AskQuestion),
                         title, caption, onlyOk);
            }
            MessageBoxButtons btns = MessageBoxButtons.YesNo;
            if (onlyOk)
            {
                btns = MessageBoxButtons.OK;
            }
            // Only DialogResult.Yes counts as true, so No, or closing the box, gives false.
            return ViewServices.getInstance().ShowMessage(title, caption, btns, MessageBoxIcon.None, MessageBoxDefaultButton.Button1) == DialogResult.Yes;
        }

        private delegate bool AskBoolDelegate();

        public bool AskDeleteOnParams()
        {
            if (getMainForm().InvokeRequired)
            {
                return (bool)getMainForm().Invoke(new ViewServices.AskBoolDelegate(this.AskDeleteOnParams));
            }
            return this.GetAskDeleteOnParams().AskDeleteOnParams();
        }

        private delegate bool ShowDialogDelegate(Control c, bool addButtonBar);

        public bool ShowDialog(Control c, bool addButtonBar)
        {
            return ShowControl(c, addButtonBar, true);
        }


        /// <summary>
        /// Returns true when the form or dialog ends with OK, or when it is shown modelessly.
        /// Exceptions are traced, and the method then returns false.
        /// </summary>
        public bool ShowControl(Control c, bool addButtonBar, bool dialog)
        {
            bool res;
            try
            {
                if (getMainForm().InvokeRequired)
                {
                    return (bool)getMainForm().Invoke(new ViewServices.ShowDialogDelegate(this.ShowDialog),
                             c, addButtonBar);
                }

                // A Form is shown directly, stripped of its control box, minimize button, icon and
                // taskbar entry, and owned by the main form.
                if (c is Form)
                {
                    Form f = (Form)c;
                    f.ControlBox = false;
                    f.MinimizeBox = false;
                    f.MaximizeBox = true;
                    f.ShowIcon = false;
                    f.ShowInTaskbar = false;
                    getMainForm().AddOwnedForm(f);
                    if (dialog)
                    {
                        return f.ShowDialog(getMainForm()) == DialogResult.OK;
                    }
                    else
                    {
                        f.Show(getMainForm());
                        return true;
                    }
                }
                else
                {
                    // The host form is built once: a help button in column 0, a stretching column
                    // 1 that pushes Cancel and OK to the right in columns 2 and 3, and Escape
                    // mapped to Cancel through CancelButton.
                    if (this._dialogForm == null)
                    {
                        this._dialogForm = new Form();
                        this._dialogForm.HelpButton = true;
                        this._dialogForm.ControlBox = false;
                        this._dialogForm.MinimizeBox = false;
                        this._dialogForm.MaximizeBox = true;
                        this._dialogForm.ShowIcon = false;
                        this._dialogForm.ShowInTaskbar = false;
                        this._dialogForm.HelpRequested += new HelpEventHandler(this.f_HelpRequested);
                        _buttonsPanel = new TableLayoutPanel();
                        _buttonsPanel.RowCount = 1;
                        _buttonsPanel.ColumnCount = 4;
                        _buttonsPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                        _buttonsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                        _buttonsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                        _buttonsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                        _buttonsPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                        VHelpButton b_help = new VHelpButton();
                        b_help.Text = TranslationManager.Default.t("Base_HelpButtonText");
                        b_help.Click += new EventHandler(this.OnHelpClick);
                        b_help.GotFocus += new EventHandler(this.b_help_GotFocus);
                        Button b_cancel = new Button();
                        b_cancel.Text = TranslationManager.Default.t("Base_CancelButtonText");
                        b_cancel.DialogResult = DialogResult.Cancel;
                        Button b_ok = new Button();
                        b_ok.Text = TranslationManager.Default.t("Base_OkButtonText");
                        b_ok.DialogResult = DialogResult.OK;
                        _buttonsPanel.AutoSize = true;
                        _buttonsPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                        _buttonsPanel.Controls.Add(b_help, 0, 0);
                        _buttonsPanel.Controls.Add(b_cancel, 2, 0);
                        _buttonsPanel.Controls.Add(b_ok, 3, 0);
                        _buttonsPanel.Dock = DockStyle.Bottom;
                        this._dialogForm.Controls.Add(_buttonsPanel);
                        this._dialogForm.CancelButton = b_cancel;
                        getMainForm().AddOwnedForm(_dialogForm);
                        this._dialogForm.CreateControl();
                        this._dialogForm.FormBorderStyle = FormBorderStyle.SizableToolWindow;
                        // VisibleChanged disables the main form while the host form is visible and
                        // enables it again when the host is hidden.
                        this._dialogForm.VisibleChanged += this._dialogFormOnVisibleChanged;

                    }
                    else
                    {

                        foreach (Control control in this._dialogForm.Controls)
                        {
                            if (control != _buttonsPanel)
                            {
                                this._dialogForm.Controls.Remove(control);
                            }
                            
                           
                        }
                    }
                    // The bar is shown or hidden on each call, so one host form serves both
                    // content with buttons and content without them.
                    this._buttonsPanel.Visible = addButtonBar;
                    c.Dock = DockStyle.Fill;
                    this._dialogForm.WindowState = FormWindowState.Normal;
                    // The client area takes the control's width and its height plus 29 pixels. For
                    // example, a 400×300 control gives a 400×329 client area.
                    this._dialogForm.ClientSize = new Size(c.Size.Width, c.Size.Height + 29);
                    this._dialogForm.Controls.Add(c);
                    // Tag holds the hosted control so the help handlers can find it from the
                    // button's form.
                    this._dialogForm.Tag = c;
                    c.BringToFront();
                    this._dialogForm.Text = c.Text;
                    this._dialogForm.StartPosition = FormStartPosition.CenterParent;
                    // For calibration, a stored height of 0 leaves the default size, a negative
                    // height maximizes the form, and a positive height applies the whole stored
                    // size.
                    if (c is VCalibrate)
                    {
                        if (Settings.Instance.Size_Calibration.Height != 0)
                        {
                            if (Settings.Instance.Size_Calibration.Height < 0)
                            {
                                this._dialogForm.WindowState = FormWindowState.Maximized;
                            }
                            else
                            {
                                this._dialogForm.WindowState = FormWindowState.Normal;
                                this._dialogForm.Size = Settings.Instance.Size_Calibration;
                            }
                        }
                    }
                    // A normal-state form is shrunk to the primary screen's working area. For
                    // example, a height of 1200 on a 1040-pixel working area becomes 1040. A
                    // maximized form is left as is.
                    if (this._dialogForm.WindowState == FormWindowState.Normal)
                    {
                        if (Screen.PrimaryScreen.WorkingArea.Height < this._dialogForm.Height)
                        {
                            this._dialogForm.Height = Screen.PrimaryScreen.WorkingArea.Height;
                        }
                        if (Screen.PrimaryScreen.WorkingArea.Width < this._dialogForm.Width)
                        {
                            this._dialogForm.Width = Screen.PrimaryScreen.WorkingArea.Width;
                        }
                    }

                    if (dialog)
                    {
                        // The OK button carries DialogResult.OK, so only that button, or content
                        // that sets OK, makes this true.
                        bool ok = this._dialogForm.ShowDialog(getMainForm()) == DialogResult.OK;
                        // Mono destroys a modal form's handle when it closes (.NET keeps it): it is
                        // made again, so the callers' threads still read the hosted control's values.
                        IntPtr handle = this._dialogForm.Handle;
                        return ok;
                    }
                    else
                    {
                        this._dialogForm.Show(getMainForm());
                        res = true;
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError("Erreur ViewServices.ShowDialog :{0}\n{1}", e, e.StackTrace);
                return false;
            }

            return res;
        }

        public bool IsDialogVisible()
        {
            return _dialogForm != null && _dialogForm.Visible;
        }

        /// <summary>
        /// F1 and the caption help button use the same handler as the help button. Handled stops
        /// the default help processing.
        /// </summary>
        private void f_HelpRequested(object s, HelpEventArgs e)
        {
            this.OnHelpClick(s, e);
            e.Handled = true;
        }

        /// <summary>
        /// Runs when the help button gains focus. It records the hosted content's deepest active
        /// control before help is opened.
        /// </summary>
        private void b_help_GotFocus(object s, EventArgs e)
        {
            this._helpActiveControl = null;
            if (s is Control)
            {
                Form f = ((Control)s).FindForm();
                if (f != null)
                {
                    if (f.Tag is Control)
                    {
                        this.findActiveControl((Control)f.Tag);
                    }
                }
            }
        }

        /// <summary>
        /// Descends through each ContainerControl's ActiveControl down to a leaf. A container with
        /// no active control is itself recorded, and null leaves the field as cleared by the
        /// caller.
        /// </summary>
        private void findActiveControl(Control c)
        {
            if (c == null)
            {
                return;
            }
            if (!(c is ContainerControl))
            {
                this._helpActiveControl = c;
                return;
            }
            ContainerControl cc = (ContainerControl)c;
            if (cc.ActiveControl != null)
            {
                this.findActiveControl(cc.ActiveControl);
                return;
            }
            this._helpActiveControl = c;
        }

        private void OnHelpClick(object sender, EventArgs e)
        {
            // Focus is given back to the recorded control so that it is active again while help is
            // shown.
            if (this._helpActiveControl != null)
            {
                _helpActiveControl.Focus();
            }

            string url = string.Empty;
            if (sender is Control)
            {
                Form f = ((Control)sender).FindForm();
                if (f != null)
                {
                    // When the sender's form hosts content, help is shown for that control.
                    // Otherwise help is shown for an empty address.
                    if (f.Tag is Control)
                    {
                        this.GetHelp().showHelp(f.Tag as Control);
                        return;
                    }
                }
            }
            this.GetHelp().showHelp(url);
        }

        private void _dialogFormOnVisibleChanged(object s, EventArgs e)
        {
            Form f = this._dialogForm;
            bool newVisibleValue;
            // A host form that is not created, or is being disposed, counts as hidden, so the main
            // form is enabled again.
            if (f != null && this._dialogForm.Created && !this._dialogForm.Disposing)
            {
                newVisibleValue = this._dialogForm.Visible;
            }
            else
            {
                newVisibleValue = false;
            }
            getMainForm().Enabled = !newVisibleValue;
        }

        /// <summary>
        /// Retourne la fenêtre topmost
        /// </summary>
        public Form getTopForm()
        {
            // Order of preference: the visible shared dialog host, then a visible troubleshooting
            // window, and otherwise the main form.
            if (this._dialogForm != null)
            {
                if (_dialogForm.Created && !_dialogForm.Disposing && _dialogForm.Visible)
                {
                    return _dialogForm;
                }
            }
            if (_sensorTroubleShoot != null && ((Form)_sensorTroubleShoot).Created && !((Form)_sensorTroubleShoot).Disposing && ((Form)_sensorTroubleShoot).Visible)
            {
                return (Form)_sensorTroubleShoot;
            }
            return getMainForm();
        }

        /// <summary>
        /// Méthode interceptant le paramétrage d'un périhpérique
        /// connecté en bridgebox pour demander la proposition d'enregistrement
        /// des paramètres locaux utilisées pour l'expérimentation 
        /// </summary>
        public bool SaveIfParamsDifferentsOnBridgeBox()
        {
            try
            {
                // Stops at the first device whose check returns false, which leaves the remaining
                // devices unchecked.
                CDevice[] devices = ControllerServices.getInstance().getOpenedDevices();
                foreach (CDevice d in devices)
                    if (!this.SaveIfParamsDifferentsOnBridgeBox(d))
                        return false;
            }
            catch { }
            return true;
        }

        public bool SaveIfParamsDifferentsOnBridgeBox(CDevice dev)
        {
            try
            {
                // The question is asked only when a device is present and can act, its model
                // reports changed files, and hasFormatWithoutChanges is false. Otherwise the
                // result is true.
                if (dev.hasDevice() && dev.canDoActions()
                    && dev.getDeviceModel().changedFiles().Length > 0
                    && !dev.hasFormatWithoutChanges())
                {
                    // The device's view is shown first, so the question below is asked next to the
                    // matching device.
                    dev.ShowView();
                    DialogResult dr = ViewServices.getInstance().ShowMessage(
                        TranslationManager.Default.t("ViewServices_DifferentParams_Title"),
                        TranslationManager.Default.t("ViewServices_DifferentParams_BridgeBoxQuestion"),
                        MessageBoxButtons.YesNoCancel,
                        MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button1);
                    // On Yes, a web device that shows a password dialog through
                    // ShowModalIfPasswordRequired ends the check with false. Otherwise the
                    // parameters are sent, and a waiting box that returns false also ends it with
                    // false.
                    if (dr == DialogResult.Yes)
                    {
                        CDeviceWeb webDev = dev as CDeviceWeb;
                        if (webDev != null && webDev.ShowModalIfPasswordRequired(true))
                            return false;
                        BaseSendFile bsf = CommunicationServices.getInstance().GetAction_SetWijiBoxParams(false, dev.getDeviceModel());
                        if (bsf != null)
                        {
                            CommunicationServices.getInstance().LaunchAction(bsf);
                            if (!ControllerServices.getInstance().GetSimpleWaitingBox().wait())
                                return false;
                        }
                    }
                    // Cancel returns false, while No returns true without sending anything.
                    if (dr == DialogResult.Cancel)
                        return false;
                }
            }
            catch { }
            return true;
        }

        public bool TestBridgeBoxRecording(bool cancel)
        {
            ControllerServices cs = ControllerServices.getInstance();
            if (cs != null)
            {
                CDevice[] devices = ControllerServices.getInstance().getOpenedDevices();
                // Stops at the first device for which the per-device test returns false.
                foreach (CDevice d in devices)
                    if (!this.TestBridgeBoxRecording(d,cancel))
                        return false;
            }
            return true;
        }

        public bool TestBridgeBoxRecording(CDevice device, bool cancel)
        {
            return true;
        }

        public long askChangeDate(string deviceName, IDataProvider ms, long proposedTimeOffset)
        {
            if (getMainForm().InvokeRequired)
            {
                return (long)getMainForm().Invoke(
                    new Fun<string, IDataProvider, long, long>(this.askChangeDate), deviceName, ms, proposedTimeOffset);
            }
            // One element describes this single provider. The date fields start at MaxValue or
            // MinValue and are passed by reference to updateInfosFromReleve, which fills them
            // along with the counts and the list of bad positions.
            ChangeDateElement[] elements = new ChangeDateElement[1];
            DateTime firstMeasure = DateTime.MaxValue;
            DateTime firstData = DateTime.MinValue;
            DateTime lastData = DateTime.MinValue;
            DateTime firstDataDate = DateTime.MaxValue;
            IMeasurement[] measures = ms.getAsMeasurementArray();
            int nMeasures = 0;
            int nBinSafe = 0;
            List<int> nMeasPosBadChronoOrMissingTymePart = new List<int>();
            VChangeDate.updateInfosFromReleve(measures, ref nMeasures, ref nBinSafe, ref firstMeasure, ref firstData, ref firstDataDate, ref lastData, nMeasPosBadChronoOrMissingTymePart, null);
            string description = VChangeDate.getDescription(nMeasures, nBinSafe, firstMeasure, firstData, firstDataDate, lastData, nMeasPosBadChronoOrMissingTymePart, null);

            // The proposed offset is seeded into the element, so the dialog can show it and store
            // the offset the user picks back into the element.
            elements[0] = new ChangeDateElement("ms", deviceName, description, DateTime.Now, ms.getFirstDataDate(), firstData, proposedTimeOffset, ms);
            if (this._changeDateForm == null)
            {
                this._changeDateForm = new VChangeDateForm();
            }
            // When show returns true, the possibly edited offset is returned. Otherwise 0 is
            // returned, whatever offset was proposed.
            if (this._changeDateForm.show(TranslationManager.Default.t("ViewService_DataDate_Title"), TranslationManager.Default.t("ViewService_DataDate_Description"), elements))
            {
                return elements[0].offset;
            }
            return 0L;
        }

        /// Return alternative view if exists, null otherwise
        public MyDockContent getPluginView(string name)
        {
            MyDockContent g = null;
            // The first lookup loads the plugins. LoadViewPlugins always assigns the dictionary,
            // so the loop runs once.
            while (this._pluginViews == null)
            {
                this.LoadViewPlugins(false);
            }
            if (this._pluginViews.TryGetValue(name, out g))
            {
                return g;
            }
            return null;
        }

        public void LoadViewPlugins(bool force)
        {
            // Without force, an existing dictionary is kept. With force, a new dictionary of newly
            // built views replaces it.
            if (this._pluginViews != null)
            {
                if (!force)
                    return;
            }
            
            this._pluginViews = new Dictionary<string, MyDockContent>();
            // Only DLLs next to the executable whose names match plugin-view.*.dll are scanned.
            string[] files = Directory.GetFiles(LocalDirectory.ExecutablePathOnly, "plugin-view.*.dll");
            foreach (string f in files)
            {
                try
                {
                    Assembly a = Assembly.LoadFile(f);
                    Type[] tys = a.GetTypes();
                    foreach (Type t in tys)
                    {
                        // Each type assignable to MyDockContent that has a public parameterless
                        // constructor is instantiated. When two views share a Name, the later one
                        // overwrites the earlier.
                        if (typeof(MyDockContent).IsAssignableFrom(t))
                        {
                            var c = t.GetConstructor(Type.EmptyTypes);
                            if (c != null)
                            {
                                var view = (MyDockContent)c.Invoke(null);
                                this._pluginViews[view.Name] = view;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure is traced and the rest of that file's types are skipped, but views
                    // already added from it stay, and the next file is still tried.
                    System.Diagnostics.Trace.TraceWarning("View plugin {0} can't be loaded : {1}\n {2}", f, e, e.StackTrace);
                }
            }
        }
    }
}

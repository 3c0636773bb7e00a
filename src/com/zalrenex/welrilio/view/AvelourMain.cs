/*
 * Hosts the application's main docking window: it builds the controller, dock panel and event
 * subscriptions, restores the saved window layout after loading and writes it back when closing.
 * IVApplication callers pass views to ShowView and HideView, which move the work to the UI thread
 * and resolve each view to its MyDockContent before docking or hiding it. Device password prompts,
 * repeated bad passwords and remote configuration results reach the form as events from other
 * threads and are shown as modal dialogs. The three settings keys "ShowDeviceList", "ShowValues"
 * and "DockSizes" are written in OnClosing and read back in loadedEvents, so both methods must
 * keep the same formats.
 */
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.remote;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.welrilio.view.Forms.SpecificControls;
using CefSharp;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace com.zalrenex.welrilio.view
{
    public partial class AvelourMain : Form, IVApplication, IMessageFilter
    {
        SaveFileDialog saveWebD = new SaveFileDialog();
        OpenFileDialog loadWebD = new OpenFileDialog();

        /// <summary>
        /// Static, so it is shared by every instance; each constructor overwrites it with that
        /// form's Font, and getDefaultFont returns null until one has been constructed.
        /// </summary>
        protected static Font _defaultFont;
        public static Font getDefaultFont()
        {
            return _defaultFont;
        }

        private ApplicationController _controller;
        public ApplicationController Controller
        {
            get { return _controller; }
            set { _controller = value; }
        }

        public ApplicationController getController()
        {
            return _controller;
        }

        private string _lastIniSave = null;
        private VAskTemplateName _askTemplateName;
        private int baseSensSn;

        /// <summary>
        /// Builds the form and wires the handlers; only the password-request handler is attached
        /// later, in OnVisibleChanged.
        /// </summary>
        public AvelourMain()
        {
            // Stores the font the form has before InitializeComponent runs.
            _defaultFont = Font;
            // Created before InitializeComponent and given this form as its application, so the
            // controller exists before any designer-created control is set up.
            _controller = new ApplicationController(this);
            InitializeComponent();
            // Registers this form as a message filter for the whole application thread, so it sees
            // messages before they are dispatched.
            System.Windows.Forms.Application.AddMessageFilter(this);
            this.Text = @"Zalrenex - Avelour v" + System.Windows.Forms.Application.ProductVersion;
            // In demo mode the background is tinted red so the mode can be seen at a glance.
            if (DeviceUtilities.getDemoMode())
            {
                this.BackColor = System.Drawing.Color.FromArgb(200, 100, 100);
            }
            localizer1.ResourceManager = TranslationManager.Default;
            // Double-buffered user painting draws each frame off screen before it is shown, which
            // keeps the window from flickering while it repaints.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, true);
            // The cast requires the designer to give the dock panel a VS2012LightTheme; with any
            // other theme it throws InvalidCastException and the form is never built.
            VS2012LightTheme theme = (VS2012LightTheme)_dockPanel.Theme;
            _dockPanel.Theme = theme;
            // Tab captions use the form's font family at 1.3 times its size; for example, a 9 pt
            // font gives 11.7 pt tabs.
            _dockPanel.Theme.Skin.DockPaneStripSkin.TextFont = new Font(Font.FontFamily, Font.Size * 1.3f);
            _dockPanel.ShowDocumentIcon = true;
            _dockPanel.ActiveDocumentChanged += activeDocumentChanged;

            // The setting is upper-cased, so "ftp" and "Ftp" match the FTP case; any value other
            // than FTP, HTTP or MQTT subscribes to neither history.
            switch(Settings.Instance.RemoteConfigType.ToUpper())
            {
                case "FTP":
                    // FTP results come from a retrieval started here; its FtpConfigApplied event
                    // is handled by FtpConfigSent.
                    if (Settings.Instance.HasFtpConfigured)
                    {
                        FTPConfigHistory.Instance.FtpConfigApplied += FtpConfigSent;
                        FTPConfigHistory.Instance.LaunchRetrievalAsync();
                    }
                    break;
                case "HTTP":
                case "MQTT":
                    // HTTP and MQTT share one history, and a single status handler covers both as
                    // long as either one is configured.
                    if (Settings.Instance.HasHttpConfigured || Settings.Instance.HasMqttConfigured)
                    {
                        RemoteConfigHistory.Instance.ConfigStatusChanged += RemoteConfigStatusChanged;
                    }
                    break;
            }
            DevicePasswordManager.BadPasswordEnteredThreeTimes += DevicePasswordManager_BadPasswordEnteredThreeTimes;
            Settings.Instance.AllowPasswordSavingChanged += OnAllowPasswordSavingChanged;
        }

        /// <summary>
        /// Password requests are hooked here and not in the constructor, so OnPasswordRequested
        /// starts receiving them only once the form's visibility has changed.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            DevicePasswordManager.PasswordRequested += OnPasswordRequested;
        }

        /// <summary>
        /// Pushes the current AllowPasswordSaving setting to the password manager each time the
        /// setting changes.
        /// </summary>
        private void OnAllowPasswordSavingChanged(object sender, EventArgs e)
        {
            DevicePasswordManager.SetAllowPasswordSaving(Settings.Instance.AllowPasswordSaving);
        }

        private void DevicePasswordManager_BadPasswordEnteredThreeTimes(object sender, BadPasswordEventArgs e)
        {
            // The event may be raised off the UI thread; Invoke re-enters this method on the UI
            // thread and waits for it to finish.
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)(() => DevicePasswordManager_BadPasswordEnteredThreeTimes(sender, e)));
                return;
            }
            MessageBox.Show(this, TranslationManager.Default.t("password.tooManyWrong.Message"), TranslationManager.Default.t("password.tooManyWrong.Title"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// Answers a password request by filling e.Password and e.RememberPassword; a null e is
        /// ignored.
        /// </summary>
        public void OnPasswordRequested(object sender, PasswordRequestEventArgs e)
        {
            if (e == null) return;
            if (InvokeRequired)
            {
                // Invoke is synchronous, so the raising thread waits until the dialog has closed
                // and can read the password from e as soon as the event returns.
                Invoke(new Act<object, PasswordRequestEventArgs>(OnPasswordRequested), sender, e);
                return;
            }
            // The password page is looked up by the "_DEVICE_PASSWORD_" key; if it is missing or
            // is not a DevicePasswordController, the result is null and no dialog is shown.
            DevicePasswordController passwordDialog = ControllerServices.getInstance().GetGenericPageController("_DEVICE_PASSWORD_") as DevicePasswordController;
            passwordDialog?.setDeviceId(e.DeviceId);
            passwordDialog?.setMode(e.Type, e.CanRememberPassword);
            

            ShowPasswordDialog(passwordDialog, e);
        }

        /// <summary>
        /// Shows the password page modally and copies its entry into e only when the user confirms
        /// with OK; on Cancel or close, e is left as it was.
        /// </summary>
        private void ShowPasswordDialog(DevicePasswordController passwordDialog, PasswordRequestEventArgs e)
        {
            if (passwordDialog == null) return;
            if (e == null) return;
            // The view is disposed once the dialog returns, so each request gets a fresh view from
            // the controller.
            using (VGenericPage view = passwordDialog?.getView())
            {
                if (view?.ShowDialog() == DialogResult.OK)
                {
                    e.Password = passwordDialog.EnteredPassword;
                    e.RememberPassword = passwordDialog.RememberPassword;
                }
            }
        }

        /// <summary>
        /// Lists only the devices whose last FTP status is Completed, one line each: the key
        /// followed by its DoneDate in parentheses, under the translated header. If none completed,
        /// no box is shown; for example, two entries with one Completed give the header plus one
        /// line.
        /// </summary>
        private void FtpConfigSent(object sender, GEventArgs<List<KeyValuePair<string, FTPSentInfos>>> e)
        {
            string message = TranslationManager.Default.getTranslation("ftp.ConfigDone") + " \n";
            bool anyCompleted = false;
            foreach (KeyValuePair<string, FTPSentInfos> item in e.Value)
            {
                if (item.Value.LastStatus == ConfigUpdatingStatus.Completed)
                {
                    message = message + item.Key + " (" + item.Value.DoneDate.ToString() + ")\n";
                    anyCompleted = true;
                }
            }
            if (anyCompleted)
            {
                MessageBox.Show(message, TranslationManager.Default.t("ftp.info.sent.success.title"));
            }
        }

        /// <summary>
        /// Status changes arrive from the remote history and are marshalled to the UI thread first.
        /// Completed gives an information box and Failed gives a warning, each naming the protocol
        /// and device id; any other status shows nothing.
        /// </summary>
        private void RemoteConfigStatusChanged(object sender, RemoteConfigStatusChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)(() => RemoteConfigStatusChanged(sender, e)));
                return;
            }
            if (e.Config.Status == ConfigUpdateStatus.Completed)
            {
                var message = TranslationManager.Default.tf("remote.config.status.completed", new object[] { e.Config.Protocol, e.Config.DeviceId });
                // A non-empty LastMessage from the device is added on its own line below the
                // translated text.
                if (!string.IsNullOrEmpty(e.Config.LastMessage))
                {
                    message += "\n" + e.Config.LastMessage;
                }
                MessageBox.Show(message, TranslationManager.Default.t("remote.config.status.completed.title"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            if (e.Config.Status == ConfigUpdateStatus.Failed)
            {
                var message = TranslationManager.Default.tf("remote.config.status.failed", new object[] { e.Config.Protocol, e.Config.DeviceId });
                if (!string.IsNullOrEmpty(e.Config.LastMessage))
                {
                    message += "\n" + e.Config.LastMessage;
                }
                MessageBox.Show(message, TranslationManager.Default.t("remote.config.status.failed.title"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Runs whenever the dock panel's active document changes, and routes the change either to
        /// the document itself or to the shared active-device state.
        /// </summary>
        private void activeDocumentChanged(object sender, EventArgs e)
        {
            // Devices, sensor measures and graph windows handle activation themselves through
            // OnDocumentActive, and the early return skips the shared active-device update below
            // for them.
            if (_dockPanel.ActiveDocument is VDevice)
            {
                ((VDevice)_dockPanel.ActiveDocument).OnDocumentActive(this, e);
                return;
            }
            else if (_dockPanel.ActiveDocument is VSensorMeasures)
            {
                ((VSensorMeasures)_dockPanel.ActiveDocument).OnDocumentActive(this, e);
                return;
            }
            else if(_dockPanel.ActiveDocument is VGraphWindow)
            {
                ((VGraphWindow)_dockPanel.ActiveDocument).OnDocumentActive(this, e);
                return;
            }

            // Other device documents set the active device by their unique view id; CDeviceState
            // receives the controller even when it is null, while setActiveDevice is called only
            // for a non-null one.
            if (_dockPanel.ActiveDocument is IVDevice)
            {
                CDevice lastSelected = ((IVDevice)_dockPanel.ActiveDocument).getController();
                if (lastSelected != null)
                {
                    ControllerServices.getInstance().setActiveDevice(lastSelected.getUniqueViewId());
                }
                CDeviceState.Instance.setDevice(lastSelected);
            }
            else
            {
                // A document that is not a device, or no document at all, clears the active
                // device.
                ControllerServices.getInstance().setActiveDevice(null);
            }
        }

        public Object getActiveDocument()
        {
            return _dockPanel.ActiveDocument;
        }

        /// <summary>
        /// Returns the dock panel's own collection, so it reflects documents opened or closed
        /// later.
        /// </summary>
        public IEnumerable getDocuments()
        {
            return _dockPanel.Documents;
        }

        /// <summary>
        /// Runs once, queued from OnLoad, to maximize the window, scale the menu, warn about an
        /// unknown time zone and reopen the tool windows saved by OnClosing.
        /// </summary>
        protected void loadedEvents()
        {
            WindowState = FormWindowState.Maximized;
            menuStrip1.Scale(AutoScaleFactor);
            menuStrip1.Font = Font;
            fichierToolStripMenuItem.Font = Font;
            // The time-zone dialog appears only when no default time zone is set and Windows
            // reports no matching zone id.
            if (Settings.Instance.DefaultTimeZone == null && String.IsNullOrEmpty(TimeZoneUtilities.getCurrentTimezoneWinId()))
            {
                new VTimeZoneChooserError().ShowDialog(this);
            }
            string configValue = Settings.Instance.getConfigValue("ShowDeviceList");
            // Only an empty-string value skips the device list. Text that fails to parse leaves ds
            // at Unknown, so the list is shown at its own default position; a parsed Hidden keeps
            // it closed.
            if (configValue != "")
            {
                DockState ds = DockState.Unknown;
                try
                {
                    ds = JsonConvert.DeserializeObject<DockState>(configValue);
                }
                catch { }

                if (ds != DockState.Hidden)
                {
                    SavedList savedList = ViewServices.getInstance().ShowDeviceList();
                    try
                    {
                        if (ds != DockState.Unknown)
                        {
                            savedList.DockState = ds;
                        }
                    }
                    catch { }
                }
            }
            configValue = Settings.Instance.getConfigValue("ShowValues");
            // Unlike the device list, a value that fails to parse leaves ds at Hidden, so the
            // values window stays closed.
            if (configValue != null)
            {
                DockState ds = DockState.Hidden;
                try
                {
                    ds = JsonConvert.DeserializeObject<DockState>(configValue);
                }
                catch { }

                if (ds != DockState.Hidden)
                {
                    var values = ViewServices.getInstance().ShowDebugValues();
                    try
                    {
                        values.DockState = ds;
                    }
                    catch { }
                }
            }
            // The rectangle holds the four dock portions as OnClosing wrote them: X is left, Y is
            // top, Width is right and Height is bottom. For example, a saved left 0.25, top 0.2,
            // right 0.3 and bottom 0.15 restores those same portions, and a bad value leaves the
            // designer's portions unchanged.
            configValue = Settings.Instance.getConfigValue("DockSizes");
            if (configValue != null)
            {
                try
                {
                    RectangleF r = JsonConvert.DeserializeObject<RectangleF>(configValue);
                    _dockPanel.DockTopPortion = r.Y;
                    _dockPanel.DockBottomPortion = r.Height;
                    _dockPanel.DockLeftPortion = r.X;
                    _dockPanel.DockRightPortion = r.Width;
                }
                catch
                {
                }
            }
            // The debug menu shows only in super-super-expert mode, and the blocks menu only when
            // the expert mode level is above 1.
            debugToolStripMenuItem.Visible = ControllerServices.getInstance().getApplication().isSuperSuperExpert();
            blocsV7ToolStripMenuItem.Visible = ControllerServices.getInstance().getApplication().getExpertMode() > 1;
        }

        /// <summary>
        /// Loads the form unless it is opened in the designer, starts the controller and then
        /// queues loadedEvents.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (this.DesignMode)
            {
                return;
            }
            base.OnLoad(e);
            // The window handle is created and the form is made visible before OnStart, so the
            // controller can already show views in it.
            CreateControl();
            Visible = true;
            _controller.OnStart();
            // BeginInvoke queues loadedEvents on the message loop, so it runs after OnLoad and the
            // showing of the form have finished.
            this.BeginInvoke(new Act(this.loadedEvents));
        }

        [DllImport("user32.dll")]
        static extern IntPtr WindowFromPoint(System.Drawing.Point p);

        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wp, IntPtr lp);


        #region Gestion de la méthode de sauvegarde zippée sur ordi

        /// <summary>
        /// Asks for a zip file name, with a prompt before overwriting, then runs
        /// DeviceUtilities.SaveAsZip on its own thread with that name as its argument.
        /// </summary>
        private void ExportAllMenu_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveD = new SaveFileDialog();
            saveD.AddExtension = true;
            saveD.Filter = TranslationManager.Default.t("Base_Filter_Zip");
            saveD.ValidateNames = true;
            saveD.OverwritePrompt = true;
            saveD.Title = TranslationManager.Default.t("VExport_ZipExport_Title");
            if (saveD.ShowDialog() == DialogResult.OK)
            {
                // As a background thread it does not keep the process running if the application
                // exits during the export.
                Thread save = new Thread(DeviceUtilities.SaveAsZip) { IsBackground =  true};
                save.Start(saveD.FileName);
            }
        }

        /// <summary>
        /// Lets the controller refuse closing, then saves the layout that loadedEvents restores at
        /// the next start.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // When the close was already cancelled before this point, nothing is saved.
            if (e.Cancel) return;
            // The layout below is still saved when the controller refuses, because only an earlier
            // cancellation returns first.
            e.Cancel = !_controller.CanCloseApplication();
            // A window that is not open is stored as Hidden, which loadedEvents reads as "do not
            // reopen".
            IDockContent content = this.IsWindowVisible(typeof(SavedList));
            if (content != null)
            {
                Settings.Instance.setConfigValue("ShowDeviceList", JsonConvert.SerializeObject(content.DockHandler.DockState));
            } else
            {
                Settings.Instance.setConfigValue("ShowDeviceList", JsonConvert.SerializeObject(DockState.Hidden));
            }
            content = this.IsWindowVisible(typeof(showValues));
            if (content != null)
            {
                Settings.Instance.setConfigValue("ShowValues", JsonConvert.SerializeObject(content.DockHandler.DockState));
            } else
            {
                Settings.Instance.setConfigValue("ShowValues", JsonConvert.SerializeObject(DockState.Hidden));
            }
            // The four portions are packed in left, top, right, bottom order, matching how
            // loadedEvents unpacks them.
            Settings.Instance.setConfigValue("DockSizes", JsonConvert.SerializeObject(new RectangleF((float)this._dockPanel.DockLeftPortion, (float)this._dockPanel.DockTopPortion, (float)this._dockPanel.DockRightPortion, (float)this._dockPanel.DockBottomPortion)));
            Settings.Instance.Save();
        }

        #region Gestion de l'affichage et du masquage des fenêtres

        /// <summary>
        /// Shows a view from any thread; calls from other threads are re-posted with BeginInvoke
        /// and return at once, without waiting.
        /// </summary>
        public void ShowView(Object view)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Act<Object>(ShowView), view);
                return;
            }
            try
            {
                if (view is Control) // tous les formulaires sont des controles
                {
                    // A plain control is replaced by its parent or top-level MyDockContent, so
                    // showing a page shows the dock window that holds it; a control outside any
                    // MyDockContent, or a view that is not a control, is not shown.
                    if (!(view is MyDockContent))
                    {
                        if (((Control)view).Parent is MyDockContent)
                        {
                            view = ((Control)view).Parent as MyDockContent;
                        }
                        else if (((Control)view).TopLevelControl is MyDockContent)
                        {
                            view = ((Control)view).TopLevelControl as MyDockContent;
                        }
                    }
                    if (view is MyDockContent)
                    {
                        MyDockContent dockContent = (MyDockContent)view;
                        // In SystemMdi style the content becomes an MDI child of this form;
                        // otherwise it is docked at its own DefaultDockState.
                        if (_dockPanel.DocumentStyle == DocumentStyle.SystemMdi)
                        {
                            dockContent.DockState = DockState.Document;
                            dockContent.MdiParent = this;
                            dockContent.Show();
                        }
                        else
                        {
                            dockContent.Show(_dockPanel, dockContent.DefaultDockState);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Brings the main window to the front and gives it focus, posting itself to the UI thread
        /// when needed.
        /// </summary>
        public void showOnTop()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Act(showOnTop));
                return;
            }
            this.Activate();
            this.BringToFront();
            this.Select();
        }

        /// <summary>
        /// Hides a view from any thread; dock content is only set to Hidden, so it can be shown
        /// again with its state kept.
        /// </summary>
        public void HideView(object view)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Act<Object>(HideView), view);
                return;
            }
            MyDockContent dockContent = view as MyDockContent;
            if (dockContent != null)
            {
                dockContent.DockState = DockState.Hidden;
                return;
            }
            // Any other control is removed from this form's controls, and a Form is also hidden.
            Control viewControl = view as Control;
            if (viewControl != null)
            {
                Control c = (Control)view;
                this.Controls.Remove(c);

                if (c is Form)
                {
                    ((Form)c).Hide();
                }
            }

        }

        #endregion
        #endregion

        /// <summary>
        /// Designer-created components: loadedEvents uses menuStrip1, fichierToolStripMenuItem,
        /// debugToolStripMenuItem and blocsV7ToolStripMenuItem, and the constructor sets up
        /// localizer1.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fichierToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rechercherLesCapteursToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem quitterToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem modeExpertToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem actionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem récupérerLesParamètresToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem récupérerLesmesuresToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem supprimerLesMesuresToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rechargerLétatDuCapteurToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;
        private System.Windows.Forms.ToolStripMenuItem aideToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aProposToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem7;
        private System.Windows.Forms.ToolStripMenuItem aideToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem importerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem récupérerLestramesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem supprimerLesTramesToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem configurationToolStripMenuItem;
        private Localizer.Localizer localizer1;
        private System.Windows.Forms.ToolStripMenuItem diagnosticEtErreursToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fermerLePortComToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem miseÀJourDuFirmwareDuPointDaccèsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem miseÀJourDuFirmwareDeLaCentraleGsmToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem lireUnFichierDeLogToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem supprimerLesSMSToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viderLaCorbeilleToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toutExporterEnZipToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem8;
        private System.Windows.Forms.ToolStripMenuItem afficherLécranDaccueilToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem9;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem10;
        private System.Windows.Forms.ToolStripMenuItem remiseÀZéroDuCapteurréinitialisationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mesuresAsynchronesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem remiseÀZéroDuCacheToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem auxiliaryFilesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem récupérerLesMesuresAuxiliairesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem supprimerLesMesuresAuxiliairesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showProgressWindowsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem gabaritsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem miApplyConfiguration;
        private System.Windows.Forms.ToolStripMenuItem miSaveConfiguration;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem nouvelleConfigurationToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem11;
        private System.Windows.Forms.ToolStripMenuItem miViewConfiguration;
        /// <summary>
        /// Hosts every document and tool window; its active-document event drives
        /// activeDocumentChanged, and its dock portions are the values saved under "DockSizes".
        /// </summary>
        private WeifenLuo.WinFormsUI.Docking.DockPanel _dockPanel;
        private System.Windows.Forms.ToolStripMenuItem showDataWindowToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem debugToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewJsonToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem vwebMenuItem;
        private System.Windows.Forms.ToolStripMenuItem vwebMemoryMenuItem;
        private System.Windows.Forms.ToolStripMenuItem vwebConfigMenuItem;
        private System.Windows.Forms.ToolStripMenuItem vwebCacheMenuItem;
        private System.Windows.Forms.ToolStripMenuItem vwebDebugMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewDeviceListToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem windowsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator miSepEdit;
        private System.Windows.Forms.ToolStripMenuItem editerToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator _miWindowsSeparate;
        private System.Windows.Forms.ToolStripMenuItem saveIniFilesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveJsonConfigurationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem miCopyConfiguration;
        private System.Windows.Forms.ToolStripMenuItem testAllConfigsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sensorPropertiesToolStrip;
        private System.Windows.Forms.ToolStripMenuItem nouvellesFonctionnalitésDavelour7ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem updateTemplatesTranslationsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem arrêterLesMesuresToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem notifierLeChangementDePileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem afterSalesRemoteControlToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem saveChanges12vToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem12;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem6;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem13;
        private System.Windows.Forms.ToolStripMenuItem changeDeviceIdToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem webViewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem iJM0113ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem iJA0101ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem refreshToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem blocsV7ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem upgradeToBlockModeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem downgradeToTemplateModeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem refreshToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem exporterLaConfigurationEnZipToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem15;
        private System.Windows.Forms.ToolStripMenuItem reinitialiserLesTramesMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportToPdfToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem activate4DIMenuItem;
        private System.Windows.Forms.ToolStripMenuItem configurerUnEquipementADistanceToolStripMenuItem;
    }
}

/*
 * The form drives one FTP session for a device through a controller: it shows the session status,
 * lists the controller's errors as rows, and enables Send config only when the session succeeded
 * and every serious error was bypassed. setController stores the controller, subscribes to its
 * progress event and calls init. LaunchConnectionAsync shows the loading state and runs
 * retrieveFTPInfos on a new thread, which calls the controller and then updateConnectingInfos and
 * updateInfos. Those methods hop to the UI thread through Invoke before touching controls. The
 * application's expert level decides which option rows, bypass checkboxes and buttons are shown,
 * and canSend is rechecked after each status or bypass change.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using com.zalrenex.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms {
/** FTP connection wizard **/
public class VFTPConfig : Form {

    /// <summary>
    /// The three download menu items are created in the constructor, disabled at the start of
    /// updateInfos and re-enabled there only by an error whose _extraAction matches.
    /// </summary>
    private ToolStripButton _tsbSaveLastConfig;
    private ToolStripButton _tsbSaveLastData;
    private ToolStripButton _tsbViewLogs;
    /// <summary>
    /// init, updateInfos and canSend use this without a null check, so setController must run
    /// before them.
    /// </summary>
    protected FTPConfigController _controller;
    private System.ComponentModel.IContainer components = null;
    private TableLayoutPanel tableLayoutPanel1;
    private FlowLayoutPanel _pnlErrorInner;
    private PictureBox _pctError;
    private PictureBox _pctLoading;
    private Label _lblFtp;
    private Button _btnClose;
    private Label _lblParent;
    private SelectAllTextBox _txtParent;
    private CheckBoxToggle _chkTestConfigDiff;
    private CheckBoxToggle _chkForceModemConfig;
    private Label _lblForceModemConfig;
    private Label _lblTestConfigDiff;
    private Button _btnSendConfig;
    private Button _btnRetry;
    private Panel _pnlFtp;
    private PictureBox _pctOk;
    private Button _btnParentConnect;
    private Button _btnExpert;
    private Button _btnFtpConfig;
    private Panel panel1;
    private Label _lblDeleteAllSav;
    private CheckBoxToggle _chkDeleteAllSav;
    private Panel panel2;
    private Button _btnSaveZip;
    private Panel _pnlInfoList;
    private Label _lblTimeBeforeReconnect;
    private TimeControl _timeBeforeReconnect;
    private Label _lblDeviceSn;
    private SelectAllTextBox _txtDeviceSn;
    private Label _lblParentDesc;
    private SplitButton _btnDownloads;
    private Button _btnCancel;
    private Label _lblLaunch__updateBeforeReset;
    private CheckBoxToggle _chkLaunch__updateBeforeReset;

    private TranslationManager t = TranslationManager.Default;

    public VFTPConfig() {
        InitializeComponent();
        // Both limits are pinned to 24x24 because the loading picture is docked Fill with
        // StretchImage and would otherwise grow with its panel.
        _pctLoading.MinimumSize = _pctLoading.MaximumSize = new Size(24,24);
        _pnlInfoList.BackColor = Color.WhiteSmoke;
        _btnExpert.Enabled = true;
        _btnFtpConfig.Enabled = true;
        _timeBeforeReconnect.Text = "7200";

        _btnParentConnect.Text = TranslationManager.Default.getTranslation("vftp.button.parentconnect");
        _lblParent.Text = t.t("vftp.l.parent");
        _lblForceModemConfig.Text = t.t("vftp.l.ForceModemConfig");
        _lblTestConfigDiff.Text = t.t("vftp.l.ConfigDiff");
        _lblDeleteAllSav.Text = t.t("vftp.l.DeleteAllSav");
        _lblLaunch__updateBeforeReset.Text = t.t("vftp.l.launch__updateBeforeReset");
        _btnSendConfig.Text = t.t("vftp.b.SendConfig");
        _btnClose.Text = t.t("ui.button_close");
        _btnRetry.Text = t.t("ui.button_retry");
        _btnExpert.Text = TranslationManager.Default.t("AvelourMain_Menu_Options_Expert");
        _btnFtpConfig.Text = t.t("");
        _lblDeviceSn.Text = t.t("");

        _btnDownloads.ShowSplit = true;
        // The split menu is built here rather than in InitializeComponent, so its items and their
        // Click handlers exist only after the constructor runs.
        _btnDownloads.SplitMenuStrip = new ContextMenuStrip();
        _tsbSaveLastConfig = new ToolStripButton(t.t("vftp.action.retrieveLastConfig"), Properties.Resources.eqz);
        _tsbSaveLastData = new ToolStripButton(t.t("vftp.action.retrieveLast7daysData"), Properties.Resources.eqz);
        _tsbViewLogs = new ToolStripButton(t.t("vftp.action.viewLastLogs"), Properties.Resources.ero);
        _tsbSaveLastConfig.Click += startSaveConfig;
        _tsbSaveLastData.Click += startSaveData;
        _tsbViewLogs.Click += startViewLogs;
        _btnDownloads.SplitMenuStrip.Items.Add(_tsbSaveLastConfig);
        _btnDownloads.SplitMenuStrip.Items.Add(_tsbSaveLastData);
        _btnDownloads.SplitMenuStrip.Items.Add(_tsbViewLogs);
        _btnDownloads.SplitMenuStrip.Items.Add("bugg").Visible = false;
    }

    /// <summary>
    /// The progress handler formats a counter when a total is known: Value=2, Value2=5 gives "3/5".
    /// Without a total it appends Value dots to one dot, so Value=3 gives "....".
    /// </summary>
    public void setController( FTPConfigController controller ) {
        _controller = controller;
        _controller.FTPActionProgress += ( a,b)=>{
            var s = ".";
            if(b.Value2>0)
                s=(b.Value+1)+"/"+b.Value2;
            else
                s+=new String('.',b.Value);
            // addExtraConnectingInfos marshals itself to the UI thread, so this handler may be
            // raised from any thread.
            addExtraConnectingInfos(s);
        };
        // init runs after the subscription, so progress raised by later actions is shown.
        init();
    }

    /// <summary>
    /// The rest of the form compares this level against two thresholds, &gt;0 and &gt;1.
    /// </summary>
    public int        getExpertMode() {
        return ControllerServices.getInstance().getApplication().getExpertMode();
    }

    public void init() {
        // Invoke is synchronous: the caller waits while the method re-enters on the UI thread.
        if(InvokeRequired) {this.Invoke(new Act(init));return;}

        _tsbSaveLastConfig.Enabled = _tsbSaveLastData.Enabled = _tsbViewLogs.Enabled = false;

        _btnSendConfig.Enabled = false;
        if(_controller.isDiagOnly()) {
            // updateExpert, called below, recomputes this visibility with the same result in
            // diag-only mode.
            tableLayoutPanel1.Visible=getExpertMode()>1;
            panel2.Visible = false;
        }
        _btnClose.Enabled = true;
        _txtDeviceSn.Text=_controller.getDeviceSn();
        _btnRetry.Enabled = false;

        updateExpert();
        // updateInfos must follow updateExpert because the bypass checkboxes it builds depend on
        // the current expert level.
        updateInfos();
    }

    // trucs supplémentaires liés au mode expert.
    public void updateExpert() {
        if(InvokeRequired) {this.Invoke(new Act(updateExpert));return;}

        var eM = getExpertMode();
        // In diag-only mode the table shows only above level 1. Even then the advanced rows stay
        // hidden, so at level 2 only the device SN and parent rows can appear.
        tableLayoutPanel1.Visible = eM>1||(_controller!=null&&!_controller.isDiagOnly());
        _lblForceModemConfig.Visible = eM>1&&(_controller==null||!_controller.isDiagOnly());
        _chkForceModemConfig.Visible = eM>1&&(_controller==null||!_controller.isDiagOnly());

        _lblDeleteAllSav.Visible = eM>1&&(_controller==null||!_controller.isDiagOnly());
        _chkDeleteAllSav.Visible = eM>1&&(_controller==null||!_controller.isDiagOnly());
        _lblTimeBeforeReconnect.Visible = eM>1&&(_controller==null||!_controller.isDiagOnly());
        _timeBeforeReconnect.Visible = eM>1&&(_controller==null||!_controller.isDiagOnly());

        // The zip button needs only level 1, one step below the option rows.
        _btnSaveZip.Visible= eM>0;

        // The device SN fields also need a controller, because deviceSnChanged forwards their text
        // to it.
        _lblDeviceSn.Visible = eM>1 && _controller != null;
        _txtDeviceSn.Visible = eM>1 && _controller != null;

        updateShowParentStatus();
    }

    // update la visibilité du panel du master suivant le mode expert.
    // si le mode expert est > user, affichage toujours, sinon seulement si le master est forcé.
    public void updateShowParentStatus() {
        if(InvokeRequired) {this.Invoke(new Act(updateShowParentStatus));return;}

        // With no controller every parent field is hidden, whatever the expert level.
        var masterEnabled = _controller!=null&&(_controller.needMaster()||getExpertMode()>1);
        _lblParent.Visible=masterEnabled;
        _txtParent.Visible=masterEnabled;
        _lblParentDesc.Visible=masterEnabled;
        _btnParentConnect.Visible=masterEnabled;
    }

    /** Ok appuyé dans la fenêtre de connexion ET retry **/
    public void LaunchConnectionAsync() {
        if(_controller == null)return;
        // The loading state is set on the caller's thread before the worker starts, so Retry and
        // the download menu are already disabled while retrieval runs.
        updateConnectingInfos(null, null);
        // A default Thread is a foreground thread, so the process stays alive until retrieval ends
        // even if the form closes.
        var t = new Thread(retrieveFTPInfos);
        t.Start();
    }

    /// <summary>
    /// The last status text is kept so progress lines replace each other under it instead of piling
    /// up.
    /// </summary>
    protected string _currentConnectingInfosMessage = "";

    /// <summary>
    /// The three states of ok are: null for running, true for success, false for failure. A null
    /// message is replaced by the default translation for that state. Cancel shows only for a
    /// cancelable action that is still running.
    /// </summary>
    public void updateConnectingInfos(bool? ok,string message, bool cancelable = false) {
        if(InvokeRequired) {this.Invoke(new Act<bool?,string, bool>(updateConnectingInfos),ok,message,cancelable);return;}

        _pnlFtp.Visible=true;
        _pctError.Visible = ok==false;
        _btnCancel.Visible = cancelable && ok==null;
        _pctLoading.Visible = ok==null;
        _btnRetry.Enabled = ok!=null;
        // The parent connect button is touched only while visible, so masterChanged keeps its
        // enabled state otherwise.
        if(_btnParentConnect.Visible)
            _btnParentConnect.Enabled = ok!=null;
        _btnDownloads.Enabled = ok != null;
        _pctOk.Visible = ok==true;

        if(message==null) {
            if(ok!=null)
                message = ok==true?t.getTranslation("ftp.ok"):t.getTranslation("ftp.error");
            else
                message = t.getTranslation("ftp.retrieving");
        }

        _lblFtp.Text = _currentConnectingInfosMessage = message;

        // canSend reads _pctOk.Visible, set just above, so the send button follows the new state.
        _btnSendConfig.Enabled = canSend();
    }
 
    public void addExtraConnectingInfos(string msg) {
        if(this.InvokeRequired) {
            // BeginInvoke does not wait, so the thread reporting progress never blocks on the UI
            // thread.
            this.BeginInvoke(new Act<string>(addExtraConnectingInfos),msg);
            return;
        }
        _lblFtp.Text=_currentConnectingInfosMessage+"\r\n"+msg;
    }

    /** exécution du ftp dans un autre thread, lancé par la méthode Ok. **/
    public void retrieveFTPInfos() {
        // Runs on the worker thread. Errors are cleared first so the list reflects only this
        // retrieval. A null most-important error counts as success, and its message becomes the
        // status text otherwise.
        try {
            _controller.clearErrors(true,false);
            _controller.doFTPRetrieval();
            var message = _controller.getMostImportantError(true,8);
            updateConnectingInfos(message==null,message);
            updateInfos();
        } catch(Exception ex) {
            // Any exception shows the default error text, and the error list is not rebuilt.
            updateConnectingInfos(false,null);
        }
    }

    /// <summary>
    /// Levels map to images by range: 0, then below 4, below 8, and 8 or more. For example, level 5
    /// gives erm and level 9 gives eni. Negative levels fall into the below-4 branch.
    /// </summary>
    protected Image getErrorImage(int level) {
        switch(level) {
        case 0: return Properties.Resources.eym;
        default:if(level<4)return Properties.Resources.etl;
        if(level<8)return Properties.Resources.erm;
        return Properties.Resources.eni;
        }
    }
    /// <summary>
    /// The ranges match getErrorImage: levels 0 to 3 and negatives give WhiteSmoke, 4 to 7 Orange,
    /// and 8 or more OrangeRed.
    /// </summary>
    protected Color getErrorColor(int level) {
        switch(level) {
        case 0: return System.Drawing.Color.WhiteSmoke;
        default:if(level<4)return System.Drawing.Color.WhiteSmoke;
        if(level<8)return System.Drawing.Color.Orange;
        return Color.OrangeRed;
        }
    }

    // dans le panel des informations ( _pnlInfoList ) , crée un label et le place dans _pnlInfoList
    protected void updateInfos() {

        if(this.InvokeRequired) {
            this.Invoke(new Act(updateInfos));
            return;
        }

        try {
            bool hasAcknowledge = false;
            bool hasValidate = false;
            bool canNotAkonwledge = false;
            _tsbSaveLastConfig.Enabled = _tsbSaveLastData.Enabled = _tsbViewLogs.Enabled = false;

            // créer les entrées de l'ensemble des ftperrors

            _pnlInfoList.SuspendLayout();
            // les entrées retirées sont libérées, avec l'image et la police créées pour elles
            var old = new Control[_pnlInfoList.Controls.Count];
            // The controls are copied before clearing because disposing a child while enumerating
            // Controls would change the collection.
            _pnlInfoList.Controls.CopyTo(old,0);
            _pnlInfoList.Controls.Clear();
            foreach(var entry in old) {
                foreach(Control c in entry.Controls) {
                    if(c is PictureBox) (c as PictureBox).Image?.Dispose();
                    else if(c is Label) c.Font.Dispose();
                }
                entry.Dispose();
            }

            // One row is built per error. BringToFront makes each new Top-docked row dock after
            // the earlier ones, so rows appear in list order.
            var errors = _controller.getErrors();
            for(var i=0;i<errors.Count;++i) {
                var pnl = new FlowLayoutPanel();
                pnl.BackColor = getErrorColor(errors[i]._level);
                
                var pct = new PictureBox();
                pct.MinimumSize = pct.MaximumSize = pct.Size = new Size(16,16);
                pct.Image = getErrorImage(errors[i]._level);
                pnl.Controls.Add(pct);

                var lbl = new Label();
                lbl.AutoSize=true;
                lbl.Margin = new Padding(5,3,0,0);
                // Each label gets its own Font, which the cleanup loop above disposes on the next
                // rebuild.
                lbl.Font = new Font(lbl.Font.FontFamily,12);
                lbl.Text = errors[i]._message;
                if(errors[i]._isFtp)
                    hasAcknowledge=true;
                if(errors[i]._action!=null && !errors[i]._validated)
                    hasValidate=true;
                pnl.Controls.Add(lbl);

                // Bypass rule: at level 2 or more any error qualifies, level 1 allows levels below
                // 8, and level 0 only levels up to 4. Example: level 6 at expert 0 gets no
                // checkbox and sets canNotAkonwledge.
                if(errors[i]._action!=null && !_controller.isDiagOnly()) {
                    if(errors[i]._level<=4 || (errors[i]._level<8 && getExpertMode()>0 || getExpertMode()>1)) {
                        var chk = new CheckBox();
                        chk.Margin = new Padding(15,0,0,0);
                        // The checkbox shares the label's font, so the cleanup loop, which
                        // disposes only Label fonts, frees it once.
                        chk.Font = lbl.Font;
                        chk.Text = t.t("vftp.bypass");
                        chk.AutoSize=true;
                        chk.Padding=new Padding(2);
                        chk.Tag = errors[i];
                        // The error travels in Tag so the handler can flag that exact error object
                        // and then recheck canSend.
                        chk.CheckedChanged+= ( a,b)=>{
                            ((a as CheckBox).Tag as FTPConfigError)._validated = (a as CheckBox).Checked;
                            _btnSendConfig.Enabled = canSend();
                        };
                        pnl.Controls.Add(chk);
                    } else
                        canNotAkonwledge = true;
                }

                // Unknown _extraAction values are ignored, and the matching menu item stays
                // disabled.
                if(errors[i]._extraAction != null) {
                    if (errors[i]._extraAction == "viewLog")
                        _tsbViewLogs.Enabled = true;
                    else if (errors[i]._extraAction == "saveConfig")
                        _tsbSaveLastConfig.Enabled = true;
                    else if (errors[i]._extraAction == "saveData")
                        _tsbSaveLastData.Enabled = true;
                }

                pnl.AutoSize=true;
                pnl.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                pnl.Dock=DockStyle.Top;
                _pnlInfoList.Controls.Add(pnl);
                pnl.BringToFront();
            }

            // dans un expert < user, on ajoutera un message pour informer que l'on ne peut pas acquitter.
            if(hasAcknowledge && !_controller.isDiagOnly() && (hasValidate||canNotAkonwledge)) {
                var pnl = new FlowLayoutPanel();
                pnl.BackColor=Color.White;
                pnl.Dock=DockStyle.Top;
                pnl.AutoSize=true;
                pnl.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                var lbl = new Label();
                lbl.Font = new Font(lbl.Font.FontFamily,12);
                lbl.AutoSize=true;
                lbl.Text=canNotAkonwledge?t.t("vftp.hasErrors") : t.t("vftp.canAcknowledge");
                lbl.Margin = new Padding(10);
                pnl.Controls.Add (lbl);
                _pnlInfoList.Controls.Add(pnl);
                pnl.SendToBack();
            }
            // Rechecked after the rebuild because errors may have changed since the last status
            // update.
            _btnSendConfig.Enabled = canSend();
        } finally {
            // finally resumes layout even if building a row throws.
            _pnlInfoList.ResumeLayout();
        }
    }

    /** sauvegarder les données terrain **/
    private void startSaveData(object a,EventArgs b) {
        // Runs on the UI thread: it shows a cancelable loading state, then the worker overload
        // does the transfer.
        updateConnectingInfos( null, null, true);
        var thr = new Thread(startSaveData);
        thr.Start();
    }

    public void startSaveData() {
        try {
            var cnt = _controller.saveData(7,-1,null);
            // The returned count fills the translated message's placeholder.
            updateConnectingInfos( true,string.Format(TranslationManager.Default.getTranslation("ftp.DatafilesRetrieved"),cnt));
        } catch(Exception ex) {
            updateConnectingInfos(false,null);
        }
    }

    private void startSaveConfig(object a,EventArgs b) {
        // Unlike the other two menu actions, this one runs on the UI thread with no status update.
        _controller.saveRetrievedConfig();
    }

    private void startViewLogs(object a,EventArgs b) {
        // Same pattern as startSaveData: cancelable loading state first, then the worker thread.
        updateConnectingInfos( null, null, true);
        var thr = new Thread(startViewLogs);
        thr.Start();
    }

    public void startViewLogs() {
        try {
            // Logs are shown only when the controller returns something. Success is reported
            // either way.
            var prev = _controller.retrieveLastLogs();
            updateConnectingInfos( true,null);
            if(prev!=null) {
                VInfos.Show(prev,"logs");
            }

        } catch ( Exception ex) {
            updateConnectingInfos( false,null);
        }
    }

    /// <summary>
    /// Any unvalidated error above level 3 blocks sending, and so does a status other than success.
    /// Example: an unchecked level 4 error returns false while a level 3 one is ignored. With no
    /// errors, only _pctOk.Visible decides.
    /// </summary>
    public bool canSend( ) {
        var eList = _controller.getErrors();
        foreach(var e in eList) {
            if(e._level>3) {
                if(!e._validated)
                    return false;
            }
        }
        if(!_pctOk.Visible)
            return false;
        return true;
    }

    private void startSendConfig(object a,EventArgs b) {
        bool? retrieving=null;
        // Shows the running state with the sending message but without Cancel. sendConfig then
        // runs on the UI thread.
        updateConnectingInfos( retrieving, TranslationManager.Default.getTranslation("ftp.sending"), false);
        _btnSendConfig.Enabled = false;
        if(_controller.sendConfig()) {
            updateConnectingInfos( true,TranslationManager.Default.getTranslation("ftp.sent"));
            // On success the old errors are replaced by one level-0 entry and the list is rebuilt.
            _controller.clearErrors(true,true);
            _controller.addErrorFtp(0,TranslationManager.Default.getTranslation("ftp.info.sent"));
            updateInfos();
            // Disabled again after updateInfos, because canSend would return true with only a
            // level-0 entry and a visible OK picture.
            _btnSendConfig.Enabled = false;
        } else {
            updateConnectingInfos(false,TranslationManager.Default.getTranslation("ftp.sendingError"));
            // On failure the button is re-enabled so the user can resend without retrieving again.
            _btnSendConfig.Enabled = true;
        }
    }

    private void retryFTP(object a,EventArgs b) {
        // Shared by Retry and the parent connect button, so both restart a full retrieval.
        LaunchConnectionAsync();
    }

    private void cancelClose(object a,EventArgs b) {
        Close();
    }

    private void forceModemConfigChanged(object a,EventArgs b) {
        if(_controller!=null)
            _controller.setReplaceModem(_chkForceModemConfig.Checked);
        // Rebuilt because the errors may change with the modem option.
        updateInfos();
    }

    private void forceConfigDiffChanged(object a,EventArgs b) {
        if(_controller!=null)
            _controller.setForceConfigDiff(_chkTestConfigDiff.Checked);
    }

    private void resetSavChanged(object a,EventArgs b) {
        if(_controller!=null)
            _controller.setResetSav(_chkDeleteAllSav.Checked);
    }

    private void masterChanged(object a, EventArgs b) {
        if(_controller!=null) {
            // The button is enabled when the controller accepts the parent SN or the level is
            // above 1. The device is retested and the list rebuilt on every keystroke.
            _btnParentConnect.Enabled = _controller.setMasterSn(_txtParent.Text)||getExpertMode()>1;
            _controller.testDevice();
            updateInfos();
        }
    }

    private void onExpertModeClicked(object a, EventArgs b) {
        var pwd = ViewServices.getInstance().AskExpertPassword();
        ControllerServices.getInstance().getApplication().setExpert(pwd);
        // Both refreshes follow because the new level changes option visibility and bypass
        // checkboxes.
        updateExpert();
        updateInfos();
    }

    private void onConfigureApplication(object a,EventArgs b) {
        ViewServices.getInstance().ConfigureApplication("FTP");
    }

    private void onSaveDistantConfigClicked(object a,EventArgs b) {
        var ad = new FolderBrowserDialog();
        if(ad.ShowDialog() == DialogResult.OK) {
            // Writes only when the user confirms a folder.
            _controller.writeConfigToSend(ad.SelectedPath);
        }
    }

    private void VFTPConfig_Load(object sender, EventArgs e) {

    }

    private void reconnectDelayChanged(object a, EventArgs b) {
        if(_controller != null)
            _controller.setReconnectSeconds((int)_timeBeforeReconnect.Value.TotalSeconds);
    }

    private void cancelFtpEvent(object a, EventArgs b) {
        // Reached through Cancel, which is shown only while a cancelable action is running.
        if(_controller != null) _controller.cancelFtpAction();
    }

    private void launch__updateBeforeResetChanged(object a, EventArgs b) {
        if(_controller != null)
            _controller.setDoUpdateBeforeReset(_chkLaunch__updateBeforeReset.Checked);
    }

    private void deviceSnChanged(object a, EventArgs b) {
        // The SN is forwarded only above level 1, yet the retest and rebuild run for every text
        // change.
        if(getExpertMode()>1) {
            if(_controller!=null)
                _controller.setDeviceSn(_txtDeviceSn.Text);
        }
        _controller.testDevice();
        updateInfos();
    }

    protected override void Dispose(bool disposing) {
        // components is never assigned in this form, so this branch only matters if designer
        // components are added.
        if(disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Option rows 2 to 9 of the table hold parent, parent example, device SN, force modem, config
    /// diff, reconnect time, update before reset and delete sav. The top status panel, the Fill
    /// info list and the two bottom button panels are docked around them.
    /// </summary>
    private void InitializeComponent() {
        this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
        this._btnParentConnect = new System.Windows.Forms.Button();
        this._lblParent = new System.Windows.Forms.Label();
        this._txtParent = new com.zalrenex.Windows.Forms.SelectAllTextBox();
        this._chkTestConfigDiff = new CheckBoxToggle();
        this._chkForceModemConfig = new CheckBoxToggle();
        this._lblForceModemConfig = new System.Windows.Forms.Label();
        this._lblTestConfigDiff = new System.Windows.Forms.Label();
        this._lblDeleteAllSav = new System.Windows.Forms.Label();
        this._chkDeleteAllSav = new CheckBoxToggle();
        this._lblTimeBeforeReconnect = new System.Windows.Forms.Label();
        this._timeBeforeReconnect = new TimeControl();
        this._lblDeviceSn = new System.Windows.Forms.Label();
        this._txtDeviceSn = new com.zalrenex.Windows.Forms.SelectAllTextBox();
        this._lblParentDesc = new System.Windows.Forms.Label();
        this._lblLaunch__updateBeforeReset = new System.Windows.Forms.Label();
        this._chkLaunch__updateBeforeReset = new CheckBoxToggle();
        this._btnSendConfig = new System.Windows.Forms.Button();
        this._pnlErrorInner = new System.Windows.Forms.FlowLayoutPanel();
        this._pctLoading = new System.Windows.Forms.PictureBox();
        this._pctError = new System.Windows.Forms.PictureBox();
        this._pctOk = new System.Windows.Forms.PictureBox();
        this._lblFtp = new System.Windows.Forms.Label();
        this._btnClose = new System.Windows.Forms.Button();
        this._btnRetry = new System.Windows.Forms.Button();
        this._pnlFtp = new System.Windows.Forms.Panel();
        this._btnCancel = new System.Windows.Forms.Button();
        this._btnExpert = new System.Windows.Forms.Button();
        this._btnFtpConfig = new System.Windows.Forms.Button();
        this.panel1 = new System.Windows.Forms.Panel();
        this._btnDownloads = new SplitButton();
        this.panel2 = new System.Windows.Forms.Panel();
        this._btnSaveZip = new System.Windows.Forms.Button();
        this._pnlInfoList = new System.Windows.Forms.Panel();
        this.tableLayoutPanel1.SuspendLayout();
        this._pnlErrorInner.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this._pctLoading)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this._pctError)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this._pctOk)).BeginInit();
        this._pnlFtp.SuspendLayout();
        this.panel1.SuspendLayout();
        this.panel2.SuspendLayout();
        this.SuspendLayout();
        // 
        // tableLayoutPanel1
        // 
        this.tableLayoutPanel1.AutoSize = true;
        this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanel1.ColumnCount = 3;
        this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
        this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
        this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanel1.Controls.Add(this._btnParentConnect, 2, 2);
        this.tableLayoutPanel1.Controls.Add(this._lblParent, 0, 2);
        this.tableLayoutPanel1.Controls.Add(this._txtParent, 1, 2);
        this.tableLayoutPanel1.Controls.Add(this._chkTestConfigDiff, 1, 6);
        this.tableLayoutPanel1.Controls.Add(this._chkForceModemConfig, 1, 5);
        this.tableLayoutPanel1.Controls.Add(this._lblForceModemConfig, 0, 5);
        this.tableLayoutPanel1.Controls.Add(this._lblTestConfigDiff, 0, 6);
        this.tableLayoutPanel1.Controls.Add(this._lblDeleteAllSav, 0, 9);
        this.tableLayoutPanel1.Controls.Add(this._chkDeleteAllSav, 1, 9);
        this.tableLayoutPanel1.Controls.Add(this._lblTimeBeforeReconnect, 0, 7);
        this.tableLayoutPanel1.Controls.Add(this._timeBeforeReconnect, 1, 7);
        this.tableLayoutPanel1.Controls.Add(this._lblDeviceSn, 0, 4);
        this.tableLayoutPanel1.Controls.Add(this._txtDeviceSn, 1, 4);
        this.tableLayoutPanel1.Controls.Add(this._lblParentDesc, 1, 3);
        this.tableLayoutPanel1.Controls.Add(this._lblLaunch__updateBeforeReset, 0, 8);
        this.tableLayoutPanel1.Controls.Add(this._chkLaunch__updateBeforeReset, 1, 8);
        this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
        this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 30);
        this.tableLayoutPanel1.Name = "tableLayoutPanel1";
        this.tableLayoutPanel1.RowCount = 10;
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel1.Size = new System.Drawing.Size(676, 206);
        this.tableLayoutPanel1.TabIndex = 0;
        // 
        // _btnParentConnect
        // 
        this._btnParentConnect.AutoSize = true;
        this._btnParentConnect.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this._btnParentConnect.Enabled = false;
        this._btnParentConnect.Location = new System.Drawing.Point(581, 3);
        this._btnParentConnect.Name = "_btnParentConnect";
        this._btnParentConnect.Size = new System.Drawing.Size(92, 23);
        this._btnParentConnect.TabIndex = 0;
        this._btnParentConnect.Text = "Connect to FTP";
        this._btnParentConnect.UseVisualStyleBackColor = true;
        this._btnParentConnect.Click += new System.EventHandler(this.retryFTP);
        // 
        // _lblParent
        // 
        this._lblParent.AutoSize = true;
        this._lblParent.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this._lblParent.Location = new System.Drawing.Point(3, 6);
        this._lblParent.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
        this._lblParent.Name = "_lblParent";
        this._lblParent.Size = new System.Drawing.Size(60, 20);
        this._lblParent.TabIndex = 1;
        this._lblParent.Text = "Parent ";
        this._lblParent.Visible = false;
        // 
        // _txtParent
        // 
        this._txtParent.AllowEmpty = true;
        this._txtParent.BackColor = System.Drawing.SystemColors.Window;
        this._txtParent.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this._txtParent.Location = new System.Drawing.Point(292, 3);
        this._txtParent.Name = "_txtParent";
        this._txtParent.Size = new System.Drawing.Size(201, 26);
        this._txtParent.TabIndex = 10;
        this._txtParent.Visible = false;
        this._txtParent.TextChanged += new System.EventHandler(this.masterChanged);
        // 
        // _chkTestConfigDiff
        // 
        this._chkTestConfigDiff.AutoSize = true;
        this._chkTestConfigDiff.BorderColor = System.Drawing.SystemColors.ControlText;
        this._chkTestConfigDiff.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
        this._chkTestConfigDiff.BorderColorHover = System.Drawing.SystemColors.Highlight;
        this._chkTestConfigDiff.ForeColorOff = System.Drawing.SystemColors.ControlText;
        this._chkTestConfigDiff.Location = new System.Drawing.Point(292, 110);
        this._chkTestConfigDiff.Name = "_chkTestConfigDiff";
        this._chkTestConfigDiff.OffColor = System.Drawing.Color.Silver;
        this._chkTestConfigDiff.OnColor = System.Drawing.Color.LimeGreen;
        this._chkTestConfigDiff.Size = new System.Drawing.Size(33, 18);
        this._chkTestConfigDiff.TabIndex = 12;
        this._chkTestConfigDiff.Text = "Off";
        this._chkTestConfigDiff.UseSelectable = true;
        this._chkTestConfigDiff.UseVisualStyleBackColor = true;
        this._chkTestConfigDiff.Visible = false;
        this._chkTestConfigDiff.CheckedChanged += new System.EventHandler(this.forceConfigDiffChanged);
        // 
        // _chkForceModemConfig
        // 
        this._chkForceModemConfig.AutoSize = true;
        this._chkForceModemConfig.BorderColor = System.Drawing.SystemColors.ControlText;
        this._chkForceModemConfig.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
        this._chkForceModemConfig.BorderColorHover = System.Drawing.SystemColors.Highlight;
        this._chkForceModemConfig.ForeColorOff = System.Drawing.SystemColors.ControlText;
        this._chkForceModemConfig.Location = new System.Drawing.Point(292, 86);
        this._chkForceModemConfig.Name = "_chkForceModemConfig";
        this._chkForceModemConfig.OffColor = System.Drawing.Color.Silver;
        this._chkForceModemConfig.OnColor = System.Drawing.Color.LimeGreen;
        this._chkForceModemConfig.Size = new System.Drawing.Size(33, 18);
        this._chkForceModemConfig.TabIndex = 11;
        this._chkForceModemConfig.Text = "Off";
        this._chkForceModemConfig.UseSelectable = true;
        this._chkForceModemConfig.UseVisualStyleBackColor = true;
        this._chkForceModemConfig.Visible = false;
        this._chkForceModemConfig.CheckedChanged += new System.EventHandler(this.forceModemConfigChanged);
        // 
        // _lblForceModemConfig
        // 
        this._lblForceModemConfig.AutoSize = true;
        this._lblForceModemConfig.Location = new System.Drawing.Point(3, 89);
        this._lblForceModemConfig.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
        this._lblForceModemConfig.Name = "_lblForceModemConfig";
        this._lblForceModemConfig.Size = new System.Drawing.Size(129, 13);
        this._lblForceModemConfig.TabIndex = 1;
        this._lblForceModemConfig.Text = "Force send modem config";
        this._lblForceModemConfig.Visible = false;
        // 
        // _lblTestConfigDiff
        // 
        this._lblTestConfigDiff.AutoSize = true;
        this._lblTestConfigDiff.Location = new System.Drawing.Point(3, 113);
        this._lblTestConfigDiff.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
        this._lblTestConfigDiff.Name = "_lblTestConfigDiff";
        this._lblTestConfigDiff.Size = new System.Drawing.Size(81, 13);
        this._lblTestConfigDiff.TabIndex = 1;
        this._lblTestConfigDiff.Text = "Send config diff";
        this._lblTestConfigDiff.Visible = false;
        // 
        // _lblDeleteAllSav
        // 
        this._lblDeleteAllSav.AutoSize = true;
        this._lblDeleteAllSav.Location = new System.Drawing.Point(3, 188);
        this._lblDeleteAllSav.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
        this._lblDeleteAllSav.Name = "_lblDeleteAllSav";
        this._lblDeleteAllSav.Size = new System.Drawing.Size(71, 13);
        this._lblDeleteAllSav.TabIndex = 1;
        this._lblDeleteAllSav.Text = "Delete all sav";
        this._lblDeleteAllSav.Visible = false;
        // 
        // _chkDeleteAllSav
        // 
        this._chkDeleteAllSav.AutoSize = true;
        this._chkDeleteAllSav.BorderColor = System.Drawing.SystemColors.ControlText;
        this._chkDeleteAllSav.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
        this._chkDeleteAllSav.BorderColorHover = System.Drawing.SystemColors.Highlight;
        this._chkDeleteAllSav.ForeColorOff = System.Drawing.SystemColors.ControlText;
        this._chkDeleteAllSav.Location = new System.Drawing.Point(292, 185);
        this._chkDeleteAllSav.Name = "_chkDeleteAllSav";
        this._chkDeleteAllSav.OffColor = System.Drawing.Color.Silver;
        this._chkDeleteAllSav.OnColor = System.Drawing.Color.LimeGreen;
        this._chkDeleteAllSav.Size = new System.Drawing.Size(33, 18);
        this._chkDeleteAllSav.TabIndex = 12;
        this._chkDeleteAllSav.Text = "Off";
        this._chkDeleteAllSav.UseSelectable = true;
        this._chkDeleteAllSav.UseVisualStyleBackColor = true;
        this._chkDeleteAllSav.Visible = false;
        this._chkDeleteAllSav.CheckedChanged += new System.EventHandler(this.resetSavChanged);
        // 
        // _lblTimeBeforeReconnect
        // 
        this._lblTimeBeforeReconnect.AutoSize = true;
        this._lblTimeBeforeReconnect.Location = new System.Drawing.Point(3, 137);
        this._lblTimeBeforeReconnect.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
        this._lblTimeBeforeReconnect.Name = "_lblTimeBeforeReconnect";
        this._lblTimeBeforeReconnect.Size = new System.Drawing.Size(114, 13);
        this._lblTimeBeforeReconnect.TabIndex = 1;
        this._lblTimeBeforeReconnect.Text = "Time before reconnect";
        this._lblTimeBeforeReconnect.Visible = false;
        // 
        // _timeBeforeReconnect
        // 
        this._timeBeforeReconnect.AutoSize = true;
        this._timeBeforeReconnect.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this._timeBeforeReconnect.BorderColor = System.Drawing.Color.Black;
        this._timeBeforeReconnect.BorderSize = 1;
        this._timeBeforeReconnect.BorderStyle = System.Windows.Forms.ButtonBorderStyle.None;
        this._timeBeforeReconnect.ColumnConstraints = "[al left,min!]0";
        this._timeBeforeReconnect.FixedDays = 0;
        this._timeBeforeReconnect.FixedHours = -1;
        this._timeBeforeReconnect.FixedMinutes = -1;
        this._timeBeforeReconnect.FixedSeconds = -1;
        this._timeBeforeReconnect.LayoutConstraints = "hidemode 1,gap 0,ins 0, nocache,flowx";
        this._timeBeforeReconnect.Location = new System.Drawing.Point(292, 134);
        this._timeBeforeReconnect.MaximumValue = -1;
        this._timeBeforeReconnect.MinimumSize = new System.Drawing.Size(145, 19);
        this._timeBeforeReconnect.MinimumValue = 0;
        this._timeBeforeReconnect.Name = "_timeBeforeReconnect";
        this._timeBeforeReconnect.RowConstraints = "[al top, pref]0";
        this._timeBeforeReconnect.Size = new System.Drawing.Size(145, 21);
        this._timeBeforeReconnect.TabIndex = 13;
        this._timeBeforeReconnect.Text = "0";
        this._timeBeforeReconnect.Visible = false;
        this._timeBeforeReconnect.ValueChanged += new System.EventHandler(this.reconnectDelayChanged);
        this._timeBeforeReconnect.Validated += new System.EventHandler(this.VFTPConfig_Load);
        // 
        // _lblDeviceSn
        // 
        this._lblDeviceSn.AutoSize = true;
        this._lblDeviceSn.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this._lblDeviceSn.Location = new System.Drawing.Point(3, 57);
        this._lblDeviceSn.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
        this._lblDeviceSn.Name = "_lblDeviceSn";
        this._lblDeviceSn.Size = new System.Drawing.Size(147, 20);
        this._lblDeviceSn.TabIndex = 1;
        this._lblDeviceSn.Text = "   Change device sn";
        this._lblDeviceSn.Visible = false;
        // 
        // _txtDeviceSn
        // 
        this._txtDeviceSn.AllowEmpty = true;
        this._txtDeviceSn.BackColor = System.Drawing.SystemColors.Window;
        this._txtDeviceSn.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this._txtDeviceSn.Location = new System.Drawing.Point(292, 54);
        this._txtDeviceSn.Name = "_txtDeviceSn";
        this._txtDeviceSn.Size = new System.Drawing.Size(201, 26);
        this._txtDeviceSn.TabIndex = 10;
        this._txtDeviceSn.Visible = false;
        this._txtDeviceSn.TextChanged += new System.EventHandler(this.deviceSnChanged);
        // 
        // _lblParentDesc
        // 
        this._lblParentDesc.AutoSize = true;
        this._lblParentDesc.Location = new System.Drawing.Point(292, 38);
        this._lblParentDesc.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
        this._lblParentDesc.Name = "_lblParentDesc";
        this._lblParentDesc.Size = new System.Drawing.Size(117, 13);
        this._lblParentDesc.TabIndex = 1;
        this._lblParentDesc.Text = "ex : IJA0101-00001234";
        this._lblParentDesc.Visible = false;
        // 
        // _lblLaunch__updateBeforeReset
        // 
        this._lblLaunch__updateBeforeReset.AutoSize = true;
        this._lblLaunch__updateBeforeReset.Location = new System.Drawing.Point(3, 164);
        this._lblLaunch__updateBeforeReset.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
        this._lblLaunch__updateBeforeReset.Name = "_lblLaunch__updateBeforeReset";
        this._lblLaunch__updateBeforeReset.Size = new System.Drawing.Size(142, 13);
        this._lblLaunch__updateBeforeReset.TabIndex = 1;
        this._lblLaunch__updateBeforeReset.Text = "Do __update.sh before reset";
        this._lblLaunch__updateBeforeReset.Visible = false;
        // 
        // _chkLaunch__updateBeforeReset
        // 
        this._chkLaunch__updateBeforeReset.AutoSize = true;
        this._chkLaunch__updateBeforeReset.BorderColor = System.Drawing.SystemColors.ControlText;
        this._chkLaunch__updateBeforeReset.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
        this._chkLaunch__updateBeforeReset.BorderColorHover = System.Drawing.SystemColors.Highlight;
        this._chkLaunch__updateBeforeReset.ForeColorOff = System.Drawing.SystemColors.ControlText;
        this._chkLaunch__updateBeforeReset.Location = new System.Drawing.Point(292, 161);
        this._chkLaunch__updateBeforeReset.Name = "_chkLaunch__updateBeforeReset";
        this._chkLaunch__updateBeforeReset.OffColor = System.Drawing.Color.Silver;
        this._chkLaunch__updateBeforeReset.OnColor = System.Drawing.Color.LimeGreen;
        this._chkLaunch__updateBeforeReset.Size = new System.Drawing.Size(33, 18);
        this._chkLaunch__updateBeforeReset.TabIndex = 12;
        this._chkLaunch__updateBeforeReset.Text = "Off";
        this._chkLaunch__updateBeforeReset.UseSelectable = true;
        this._chkLaunch__updateBeforeReset.UseVisualStyleBackColor = true;
        this._chkLaunch__updateBeforeReset.Visible = false;
        this._chkLaunch__updateBeforeReset.CheckedChanged += new System.EventHandler(this.launch__updateBeforeResetChanged);
        // 
        // _btnSendConfig
        // 
        this._btnSendConfig.AutoSize = true;
        this._btnSendConfig.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this._btnSendConfig.BackColor = System.Drawing.SystemColors.Info;
        this._btnSendConfig.Dock = System.Windows.Forms.DockStyle.Fill;
        this._btnSendConfig.Enabled = false;
        this._btnSendConfig.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this._btnSendConfig.Image = Properties.Resources.ets;
        this._btnSendConfig.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this._btnSendConfig.Location = new System.Drawing.Point(0, 0);
        this._btnSendConfig.Margin = new System.Windows.Forms.Padding(3, 3, 3, 6);
        this._btnSendConfig.Name = "_btnSendConfig";
        this._btnSendConfig.Size = new System.Drawing.Size(646, 37);
        this._btnSendConfig.TabIndex = 0;
        this._btnSendConfig.Text = "Send config";
        this._btnSendConfig.UseVisualStyleBackColor = false;
        this._btnSendConfig.Click += new System.EventHandler(this.startSendConfig);
        // 
        // _pnlErrorInner
        // 
        this._pnlErrorInner.AutoSize = true;
        this._pnlErrorInner.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this._pnlErrorInner.Controls.Add(this._pctLoading);
        this._pnlErrorInner.Controls.Add(this._pctError);
        this._pnlErrorInner.Controls.Add(this._pctOk);
        this._pnlErrorInner.Controls.Add(this._lblFtp);
        this._pnlErrorInner.Dock = System.Windows.Forms.DockStyle.Fill;
        this._pnlErrorInner.Location = new System.Drawing.Point(0, 0);
        this._pnlErrorInner.Name = "_pnlErrorInner";
        this._pnlErrorInner.Size = new System.Drawing.Size(584, 30);
        this._pnlErrorInner.TabIndex = 1;
        // 
        // _pctLoading
        // 
        this._pctLoading.Dock = System.Windows.Forms.DockStyle.Fill;
        this._pctLoading.Image = Properties.Resources.dyn;
        this._pctLoading.Location = new System.Drawing.Point(3, 3);
        this._pctLoading.MaximumSize = new System.Drawing.Size(24, 24);
        this._pctLoading.Name = "_pctLoading";
        this._pctLoading.Size = new System.Drawing.Size(24, 24);
        this._pctLoading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
        this._pctLoading.TabIndex = 0;
        this._pctLoading.TabStop = false;
        // 
        // _pctError
        // 
        this._pctError.Image = Properties.Resources.egf;
        this._pctError.Location = new System.Drawing.Point(33, 3);
        this._pctError.Name = "_pctError";
        this._pctError.Size = new System.Drawing.Size(24, 24);
        this._pctError.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
        this._pctError.TabIndex = 0;
        this._pctError.TabStop = false;
        // 
        // _pctOk
        // 
        this._pctOk.Image = Properties.Resources.ege;
        this._pctOk.Location = new System.Drawing.Point(63, 3);
        this._pctOk.Name = "_pctOk";
        this._pctOk.Size = new System.Drawing.Size(24, 24);
        this._pctOk.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
        this._pctOk.TabIndex = 0;
        this._pctOk.TabStop = false;
        this._pctOk.Visible = false;
        // 
        // _lblFtp
        // 
        this._lblFtp.AutoSize = true;
        this._lblFtp.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this._lblFtp.Location = new System.Drawing.Point(93, 0);
        this._lblFtp.Name = "_lblFtp";
        this._lblFtp.Size = new System.Drawing.Size(66, 16);
        this._lblFtp.TabIndex = 1;
        this._lblFtp.Text = "Loading...";
        // 
        // _btnClose
        // 
        this._btnClose.AutoSize = true;
        this._btnClose.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this._btnClose.Dock = System.Windows.Forms.DockStyle.Right;
        this._btnClose.Enabled = false;
        this._btnClose.Location = new System.Drawing.Point(624, 6);
        this._btnClose.Name = "_btnClose";
        this._btnClose.Size = new System.Drawing.Size(49, 23);
        this._btnClose.TabIndex = 0;
        this._btnClose.Text = "Fermer";
        this._btnClose.UseVisualStyleBackColor = true;
        this._btnClose.Click += new System.EventHandler(this.cancelClose);
        // 
        // _btnRetry
        // 
        this._btnRetry.AutoSize = true;
        this._btnRetry.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this._btnRetry.Dock = System.Windows.Forms.DockStyle.Right;
        this._btnRetry.Enabled = false;
        this._btnRetry.Location = new System.Drawing.Point(634, 0);
        this._btnRetry.Name = "_btnRetry";
        this._btnRetry.Size = new System.Drawing.Size(42, 30);
        this._btnRetry.TabIndex = 0;
        this._btnRetry.Text = "Retry";
        this._btnRetry.UseVisualStyleBackColor = true;
        this._btnRetry.Click += new System.EventHandler(this.retryFTP);
        // 
        // _pnlFtp
        // 
        this._pnlFtp.AutoSize = true;
        this._pnlFtp.Controls.Add(this._pnlErrorInner);
        this._pnlFtp.Controls.Add(this._btnCancel);
        this._pnlFtp.Controls.Add(this._btnRetry);
        this._pnlFtp.Dock = System.Windows.Forms.DockStyle.Top;
        this._pnlFtp.Location = new System.Drawing.Point(0, 0);
        this._pnlFtp.Name = "_pnlFtp";
        this._pnlFtp.Size = new System.Drawing.Size(676, 30);
        this._pnlFtp.TabIndex = 4;
        this._pnlFtp.Visible = false;
        // 
        // _btnCancel
        // 
        this._btnCancel.AutoSize = true;
        this._btnCancel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this._btnCancel.Dock = System.Windows.Forms.DockStyle.Right;
        this._btnCancel.Location = new System.Drawing.Point(584, 0);
        this._btnCancel.Name = "_btnCancel";
        this._btnCancel.Size = new System.Drawing.Size(50, 30);
        this._btnCancel.TabIndex = 0;
        this._btnCancel.Text = "Cancel";
        this._btnCancel.UseVisualStyleBackColor = true;
        this._btnCancel.Visible = false;
        this._btnCancel.Click += new System.EventHandler(this.cancelFtpEvent);
        // 
        // _btnExpert
        // 
        this._btnExpert.AutoSize = true;
        this._btnExpert.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this._btnExpert.Dock = System.Windows.Forms.DockStyle.Left;
        this._btnExpert.Enabled = false;
        this._btnExpert.Image = Properties.Resources.eyt;
        this._btnExpert.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this._btnExpert.Location = new System.Drawing.Point(120, 6);
        this._btnExpert.Name = "_btnExpert";
        this._btnExpert.Size = new System.Drawing.Size(93, 23);
        this._btnExpert.TabIndex = 0;
        this._btnExpert.Text = "Expert Mode";
        this._btnExpert.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
        this._btnExpert.UseVisualStyleBackColor = true;
        this._btnExpert.Click += new System.EventHandler(this.onExpertModeClicked);
        // 
        // _btnFtpConfig
        // 
        this._btnFtpConfig.AutoSize = true;
        this._btnFtpConfig.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this._btnFtpConfig.Dock = System.Windows.Forms.DockStyle.Left;
        this._btnFtpConfig.Enabled = false;
        this._btnFtpConfig.Image = Properties.Resources.gbk;
        this._btnFtpConfig.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this._btnFtpConfig.Location = new System.Drawing.Point(3, 6);
        this._btnFtpConfig.Name = "_btnFtpConfig";
        this._btnFtpConfig.Size = new System.Drawing.Size(117, 23);
        this._btnFtpConfig.TabIndex = 0;
        this._btnFtpConfig.Text = "FTP configuration";
        this._btnFtpConfig.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
        this._btnFtpConfig.UseVisualStyleBackColor = true;
        this._btnFtpConfig.Click += new System.EventHandler(this.onConfigureApplication);
        // 
        // panel1
        // 
        this.panel1.Controls.Add(this._btnDownloads);
        this.panel1.Controls.Add(this._btnExpert);
        this.panel1.Controls.Add(this._btnClose);
        this.panel1.Controls.Add(this._btnFtpConfig);
        this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.panel1.Location = new System.Drawing.Point(0, 442);
        this.panel1.Name = "panel1";
        this.panel1.Padding = new System.Windows.Forms.Padding(3, 6, 3, 3);
        this.panel1.Size = new System.Drawing.Size(676, 32);
        this.panel1.TabIndex = 6;
        // 
        // _btnDownloads
        // 
        this._btnDownloads.AutoSize = true;
        this._btnDownloads.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this._btnDownloads.Image = Properties.Resources.erw;
        this._btnDownloads.Location = new System.Drawing.Point(219, 6);
        this._btnDownloads.Name = "_btnDownloads";
        this._btnDownloads.Size = new System.Drawing.Size(36, 23);
        this._btnDownloads.TabIndex = 1;
        this._btnDownloads.Text = " ";
        this._btnDownloads.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
        this._btnDownloads.UseVisualStyleBackColor = true;
        // 
        // panel2
        // 
        this.panel2.Controls.Add(this._btnSendConfig);
        this.panel2.Controls.Add(this._btnSaveZip);
        this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.panel2.Location = new System.Drawing.Point(0, 405);
        this.panel2.Name = "panel2";
        this.panel2.Size = new System.Drawing.Size(676, 37);
        this.panel2.TabIndex = 7;
        // 
        // _btnSaveZip
        // 
        this._btnSaveZip.AutoSize = true;
        this._btnSaveZip.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this._btnSaveZip.Dock = System.Windows.Forms.DockStyle.Right;
        this._btnSaveZip.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this._btnSaveZip.Image = Properties.Resources.eqz;
        this._btnSaveZip.Location = new System.Drawing.Point(646, 0);
        this._btnSaveZip.Margin = new System.Windows.Forms.Padding(3, 3, 3, 6);
        this._btnSaveZip.MinimumSize = new System.Drawing.Size(30, 0);
        this._btnSaveZip.Name = "_btnSaveZip";
        this._btnSaveZip.Size = new System.Drawing.Size(30, 37);
        this._btnSaveZip.TabIndex = 0;
        this._btnSaveZip.UseVisualStyleBackColor = true;
        this._btnSaveZip.Visible = false;
        this._btnSaveZip.Click += new System.EventHandler(this.onSaveDistantConfigClicked);
        // 
        // _pnlInfoList
        // 
        this._pnlInfoList.AutoScroll = true;
        this._pnlInfoList.Dock = System.Windows.Forms.DockStyle.Fill;
        this._pnlInfoList.Location = new System.Drawing.Point(0, 236);
        this._pnlInfoList.Name = "_pnlInfoList";
        this._pnlInfoList.Size = new System.Drawing.Size(676, 169);
        this._pnlInfoList.TabIndex = 8;
        // 
        // VFTPConfig
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(676, 474);
        this.Controls.Add(this._pnlInfoList);
        this.Controls.Add(this.panel2);
        this.Controls.Add(this.tableLayoutPanel1);
        this.Controls.Add(this._pnlFtp);
        this.Controls.Add(this.panel1);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
        this.Name = "VFTPConfig";
        this.Text = "FTP Config";
        this.tableLayoutPanel1.ResumeLayout(false);
        this.tableLayoutPanel1.PerformLayout();
        this._pnlErrorInner.ResumeLayout(false);
        this._pnlErrorInner.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this._pctLoading)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this._pctError)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this._pctOk)).EndInit();
        this._pnlFtp.ResumeLayout(false);
        this._pnlFtp.PerformLayout();
        this.panel1.ResumeLayout(false);
        this.panel1.PerformLayout();
        this.panel2.ResumeLayout(false);
        this.panel2.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
}

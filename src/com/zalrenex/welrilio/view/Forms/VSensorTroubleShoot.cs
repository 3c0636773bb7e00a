/*
 * Runs a modal WinForms dialog where a technician picks a sensor or an access point, picks one
 * troubleshooting action with radio buttons, fills in what that action needs, and passes it all to
 * an ICSensorTroubleShoot controller. The private fields hold the current choice, and each event
 * handler updates them and then calls setActionsEnabled and setParametersIfChosen to recompute
 * which panels show and whether Launch is enabled. setController must run before any button that
 * reaches the controller is used. Public methods called from other threads move to the UI thread
 * with Invoke or BeginInvoke. After the dialog closes, Show can ask for a fresh configuration
 * read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using com.zalrenex.Windows.Forms;
using com.zalrenex.welrilio.model;
using com.zalrenex.wijilib.actions;
using System.IO;
using com.zalrenex.wijilib;

namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// Permet de choisir un capteur e lancer une action de dépannage sur celui-ci
    /// </summary>
    public class VSensorTroubleShoot : Form,IVSensorTroubleShoot 
    {
        /// <summary>
        /// Name of the device that actions target, set by setSensor, by chooseSensor or by the
        /// controller's setAccessPoint. When it is null or empty, the action panel and the Launch
        /// button are disabled.
        /// </summary>
        private string _sensorName;
        /// <summary>
        /// Full path picked in ChooseFirmware. It is cleared each time access-point mode or the
        /// access point changes, and when chooseSensor returns a non-empty name.
        /// </summary>
        private string _firmwareFile;
        /// <summary>
        /// Controller set through setController. The choose, access-point, launch and state
        /// handlers all call it without a null check.
        /// </summary>
        private ICSensorTroubleShoot _controller;
        /// <summary>
        /// Set by the Launch handler and read by Show after ShowDialog returns, to decide whether
        /// to re-read the configuration.
        /// </summary>
        protected bool hasLaunchAction=false;
        /// <summary>
        /// Destination folder for GetFile. It is kept across showings and used as the start folder
        /// of the next browse.
        /// </summary>
        private string _directory;

        /// <summary>
        /// Local path of the file for SendFile, which becomes the first half of the launch
        /// parameter.
        /// </summary>
        private string _fileToSend;
        /// <summary>
        /// Text of the radio button last checked. It is passed to VInfos.Show with every result
        /// message.
        /// </summary>
        private string _selectedActionText;
        /// <summary>
        /// Action sent by Launch. It changes only through setAction, which the radio handlers call.
        /// </summary>
        private TroubleShootAction _action;

        /// <summary>
        /// Device-properties view, created by the first state-button click and then reused.
        /// </summary>
        VDeviceProperties vdev;

        #region Constructor

        public VSensorTroubleShoot()
        {
            this.InitializeComponent();
            // Reading Handle creates the window handle, so Screen.FromHandle can return the screen
            // the form is on before it is ever shown.
            Screen s=Screen.FromHandle(this.Handle);
            Location = new Point(0, 0);
            // The width is at least a third of the working area, e.g. 640 px on a 1920 px screen.
            if (this.Width < s.WorkingArea.Width / 3)
                this.Width = s.WorkingArea.Width / 3;

            // The height is 90% of the working area, e.g. 1080 − 108 = 972 px.
            this.Height = s.WorkingArea.Height - s.WorkingArea.Height / 10;
            // DesktopLocation is measured from the working-area corner, so the form ends up 10
            // pixels inside it and the (0,0) Location set above no longer applies.
            this.DesktopLocation = new Point(10, 10);
            // Gives the localizer the shared translation manager, so every control with a resource
            // ID gets translated text.
            this.localizer1.ResourceManager = TranslationManager.Default;
            // The designer placeholders for the directory and the file to send are replaced with
            // translated texts.
            this._lblDirectory.Text = TranslationManager.Default.t("VSensorTroubleShoot_OptionsPanel_NoDirectoryLabel");
            this._lblFileToSend.Text = TranslationManager.Default.t("VSensorTroubleShoot_OptionsPanel_NoFileToSendLabel") ;
        }

        /// <summary>
        /// Pour <see cref="com.zalrenex.welrilio.controller.IControllable"/>
        /// </summary>
        /// <param name="controller"></param>
        public void setController(ICSensorTroubleShoot controller)
        {
            this._controller = controller;
        }
        #endregion
        /// <summary>
        /// Affiche la boite de dialogue et rafraichit la configuration du capteur si une action a été lancée
        /// </summary>
        public new void Show()
        {
            // This flag is reset on every showing so that an action launched in an earlier session
            // does not trigger a refresh now.
            hasLaunchAction = false;
            // Re-enables the form in case setEnabled(false) left it disabled during an earlier
            // session.
            setEnabled(true);
            // The don't-refresh choice applies to one showing only, so it is cleared each time.
            _chkDontRefresh.Checked = false;
            // The lost-device recovery options appear only when update.dll sits in the executable
            // folder.
            _chkRetrieveLostSensors.Visible = _chkRetrieveLostAP.Visible = File.Exists(Path.Combine(LocalDirectory.ExecutablePathOnly, "update.dll"));
            // The check box mirrors the application-wide flag. If this changes its state, its
            // handler writes the same value back to ComLogger.
            this._chkLogCom.Checked = ComLogger.logEnabled;
            // Runs before the modal loop so the panels and Launch match the fields kept from the
            // last showing.
            setActionsEnabled();

            // ShowDialog blocks until the dialog is hidden, so everything below runs only after
            // the technician closes it. The Close button ends the dialog without disposing the
            // form, which lets the same instance be shown again.
            this.ShowDialog(ViewServices.getMainForm()); 
            if (hasLaunchAction)
            {
                if (_chkDontRefresh.Checked)
                { //L'utilisateur aimerait garder les infos de son Sensor (il sait ce qu'il fait ne lui dit pas! ;)
                }
                else if (ControllerServices.getInstance().getActiveDevice() != null && !ControllerServices.getInstance().getActiveDevice().isLoadedDevice())
                {
                        // The configuration is re-read only if an action was launched during this
                        // showing, the technician did not tick the do-not-refresh box, and the
                        // active device is not a loaded device.
                        CommunicationServices.getInstance().LaunchAction(new V3GetConfig().setTag("noupdate"));
                }
            }
        }

        /// <summary>
        /// Permet de définir le capteur sur lequel un utilisateur souhaite lancer une action
        /// </summary>
        /// <param name="sensorName"></param>
        public void setSensor(string sensorName)
        {

            if (this.InvokeRequired)
            {
                // Invoke waits for the UI thread, so the sensor is already set when a caller on
                // another thread gets control back.
                this.Invoke(new Act<String>(setSensor), sensorName);
                return;
            }
            // The label shows exactly the name given, null included, until the check-box handler
            // may replace it.
            _lblSensorName.Text=_sensorName = sensorName;
            // _sensorName is assigned before the check box changes. When the check state actually
            // flips, _chkAccessPoint_CheckedChanged runs and replaces _sensorName with whatever
            // the controller returns. When the state does not change, no event fires and the name
            // stays as given.
            _chkAccessPoint.Checked = _sensorName == null; 
            // Needed when the check state did not change, since no handler then refreshes the
            // panels.
            setActionsEnabled();
        }

        /// <summary>
        /// Enables or disables the whole form from any thread. Invoke waits, so the new state
        /// applies before the call returns.
        /// </summary>
        public void setEnabled(bool value)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Act<Boolean>(setEnabled), value);
                return;
            }
            this.Enabled = value;
        }

        /// <summary>
        /// Retourne le type de capteur 
        /// (le chiffre dans la chaine des 7 premiers caractères)
        /// </summary>
        public string getSensorType()
        {
            // With no device there is no type, and the firmware filter gets an empty type.
            if (_sensorName == null)
                return string.Empty;
            // Short names such as "IJ123" also give an empty type.
            if (_sensorName.Length < 7)
                return string.Empty;
            // For "IJ12345X", Substring(2, 5) takes the characters at positions 2 to 6 and returns
            // "12345". Any other name of seven or more characters returns the literal pattern
            // "T200*".
            if (_sensorName.StartsWith("IJ"))
                return _sensorName.Substring(2, 5);
            return "T200*";
        }

        /// <summary>
        /// Ouvre la boite de dialogue pour choisir le fichier du nouveau firmware
        /// </summary>
        public void ChooseFirmware()
        {
            // Without a device there is no type to filter the firmware list on.
            if (string.IsNullOrEmpty(_sensorName))
                return;
            // The dialog accepts a single existing file and suggests the bin extension when none
            // is typed.
            OpenFileDialog o = new OpenFileDialog();
            o.CheckFileExists = true;
            o.CheckPathExists = true;
            o.DefaultExt = "bin";
            // Browsing starts in the firmware folder from the application settings.
            o.InitialDirectory = Settings.Instance.FirmwaresPath;
            string type=this.getSensorType();
            // The type is inserted into the translated filter text, followed by a second filter
            // that shows all firmware files.
            o.Filter = string.Format(TranslationManager.Default.t("Base_Filter_Firmware"), type) + "|" + TranslationManager.Default.t("Base_Filter_FirmwareAll");
            o.Multiselect = false;
            // Only OK replaces the choice. Cancel keeps the earlier file and its label.
            if (o.ShowDialog(this) == DialogResult.OK)
            {
                this._firmwareFile = o.FileName;
                this._lblFirmware.Text=Path.GetFileName(this._firmwareFile);
                // A new file can enable Launch when UpdateFirmware is the selected action.
                setActionsEnabled();
            }
        }
        /// <summary>
        /// On choisit le capteur
        /// </summary>
        private void _btnChooseSensor_Click(object sender, EventArgs e)
        {
            // Clearing the check box first can fire its handler, which routes a null name through
            // the controller. chooseSensor then overwrites the name either way.
            _chkAccessPoint.Checked = false;
            // Whatever chooseSensor returns, null included, becomes both the current name and the
            // label. An empty result keeps the earlier firmware but disables the action panel
            // through setActionsEnabled.
            _lblSensorName.Text = _sensorName = _controller.chooseSensor();
            if (!string.IsNullOrEmpty(_sensorName))
            {
                // A firmware file chosen for the previous device is dropped when a new sensor is
                // picked, because the firmware filter depends on the sensor type.
                this._firmwareFile = null;
                this._lblFirmware.Text="";
            }
            setActionsEnabled();
        }
        /// <summary>
        /// On choisit le point d'accès sélectionné dans la liste
        /// </summary>
        private void _chkAccessPoint_CheckedChanged(object sender, EventArgs e)
        {
            if (_chkAccessPoint.Checked)
            {
                // When no access point is selected, the name becomes an empty string rather than
                // null, so the controller is still told that access-point mode is on.
                _sensorName = _cmbAp.SelectedItem as string;
                if (_sensorName == null)
                    _sensorName = string.Empty;
            }
            else
                _sensorName = null;
            // The combo box can be used only while access-point mode is on.
            _cmbAp.Enabled = _chkAccessPoint.Checked;
            // The controller decides the final name, and both the label and the field take its
            // return value. It can differ from the combo selection.
            _lblSensorName.Text = _sensorName = _controller.setAccessPoint(_sensorName);
            // Unlike the choose-sensor path, the firmware choice is dropped on every access-point
            // change, even when the controller returns an empty name.
            this._firmwareFile = null;
            this._lblFirmware.Text = "";
            setActionsEnabled();
        }

        /// <summary>
        /// This also runs when the selection changes in code, as in setAccessPoints. If the check
        /// box is clear at that moment, the rerun passes null to the controller and clears the
        /// firmware choice.
        /// </summary>
        private void _cmbAp_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Changing the selected access point reruns the check-box logic, so the chosen name
            // follows the combo box.
            _chkAccessPoint_CheckedChanged(sender, e);
        }
        private void _btnChooseDirectory_Click(object sender, EventArgs e)
        {
            // The dialog lets the technician create a folder for the files brought back by
            // GetFile.
            FolderBrowserDialog f = new FolderBrowserDialog();
            f.ShowNewFolderButton = true;
            // Browsing reopens at the last chosen folder, if there is one.
            if (!string.IsNullOrEmpty(this._directory))
                f.SelectedPath = this._directory;
            if (f.ShowDialog(this) == DialogResult.OK)
            {
                // The path is shown in full so the technician can check where the file will land.
                this._directory=f.SelectedPath;
                this._lblDirectory.Text=this._directory;
            }
            // This is recomputed even when the dialog is cancelled, so the button still matches
            // the current state.
            setParametersIfChosen();
            
        }
        

        private void _btnSendFileChoice_Click(object sender, EventArgs e)
        {
            // Only one existing file can be chosen.
            OpenFileDialog fd = new OpenFileDialog();
            fd.CheckFileExists = true;
            fd.Multiselect = false;
            if(fd.ShowDialog(this) == DialogResult.OK)
            {
                this._fileToSend = fd.FileName;
                this._lblFileToSend.Text = this._fileToSend;
                // The sensor-side name is pre-filled with the local file name, and the technician
                // can edit it before launching.
                this._txtSendFileName.Text = Path.GetFileName(_fileToSend);
            }
            // Runs even after a cancelled dialog, like the directory handler.
            setParametersIfChosen();
        }

        #region Buttons Close et Launch
        /// <summary>
        /// Fermer la boite de dialogue
        /// </summary>
        private void _btnClose_Click(object sender, EventArgs e)
        {
            // Setting DialogResult ends the modal loop in Show. Show ignores this value and checks
            // hasLaunchAction instead.
            this.DialogResult = DialogResult.Cancel;
        }
        /// <summary>
        /// Lancer l'action souhaitée sur le capteur choisi!
        /// 
        /// </summary>
        private void _btnLaunch_Click(object sender, EventArgs e)
        {
            // Set before the launch, so one launch in a showing is enough to trigger the refresh
            // on close.
            hasLaunchAction = true;
            // The switch only sets the parameter. The controller reads it when Launch runs below.
            switch (this._action)
            {
                case TroubleShootAction.DeleteFilter:
                case TroubleShootAction.Format:
                case TroubleShootAction.Reset:
                case TroubleShootAction.DeleteInfo:
                case TroubleShootAction.StressTest:
                    // These actions take no parameter. A null is passed so that a value left from
                    // an earlier launch is not reused.
                    _controller.setParameter(null);
                    break;
                case TroubleShootAction.SendCommand:
                    // The command box is multiline, so the text is sent as typed, line breaks
                    // included and without trimming.
                    _controller.setParameter(_txtCommand.Text);
                    break;
                case TroubleShootAction.UpdateFirmware:
                    // The full path is sent, not the file name shown in the label.
                    _controller.setParameter(_firmwareFile);
                    break;
                case TroubleShootAction.GetFile:
                    // The name and the destination directory travel as one parameter, separated by
                    // a newline. The name is trimmed first.
                    _controller.setParameter(_txtFileName.Text.Trim() + "\n" + _directory);
                    break;
                case TroubleShootAction.SendFile:
                    // For a send, the local path comes first and the trimmed name on the sensor
                    // second, separated by a newline.
                    _controller.setParameter(_fileToSend + "\n" + _txtSendFileName.Text.Trim());
                    break;
            }
            // The action is launched whatever the switch did. Actions not listed in it keep the
            // controller's previous parameter.
            _controller.Launch(_action);
            
        }
        #endregion
        #region toutes les activités possibles

        /// <summary>
        /// choix de l'action
        /// </summary>
        /// <param name="troubleShootAction"></param>
        private void  setAction(TroubleShootAction troubleShootAction)
        {
 	        // All radio buttons route through here. Only the newly checked button acts, because
 	        // the one being unchecked also raises CheckedChanged.
 	        this._action=troubleShootAction;
            // The panels and Launch are recomputed at once, so they follow the new action before
            // any input is typed.
            setActionsEnabled();
        }

        /// <summary>
        /// Activer ou non les options du capteurs
        /// </summary>
        private void setActionsEnabled()
        {
            // Stress test is offered only above expert level 1.
            _chkStressTest.Visible = ControllerServices.getInstance().getApplication().getExpertMode() > 1;
            // No action can be picked until a device name is known.
            _pnlAction.Enabled = !String.IsNullOrEmpty(_sensorName);
            // Recovery of lost devices is possible only in access-point mode, with a name that
            // DeviceInformations accepts as an access point.
            this._chkRetrieveLostSensors.Enabled = _chkRetrieveLostAP.Enabled = (this._chkAccessPoint.Checked && (DeviceInformations.isAccessPoint(_sensorName)));

            // These actions need no input, so the options panel is hidden.
            if (_action == TroubleShootAction.DeleteFilter ||
                _action == TroubleShootAction.Format ||
                _action == TroubleShootAction.Reset ||
                _action == TroubleShootAction.RetrieveLostSensors ||
                _action == TroubleShootAction.RetrieveLostAP ||
                _action==TroubleShootAction.DeleteInfo)
            {//aucun paramètre!
                // The hidden options panel takes its children with it, so this branch does not
                // change their visibility.
                _pnlOptions.Visible = false;//on ne propose pas de paramètres
            }
            else
            {
                _pnlOptions.Visible = true; //on propose des paramètres
                // Only one of the four option controls can show at a time. For StressTest the
                // group is shown with none of them visible.
                _txtCommand.Visible = (_action == TroubleShootAction.SendCommand);
                _pnlFirmware.Visible = (_action == TroubleShootAction.UpdateFirmware);
                _pnlFile.Visible = (_action == TroubleShootAction.GetFile);
                _pnlSendFile.Visible = (_action == TroubleShootAction.SendFile);
            }

            // Visibility changes can affect what is required, so the Launch button state is
            // recomputed every time.
            setParametersIfChosen();
        }

        /// <summary>
        /// Active le bouton de lancement si les paramètres nécessaires à l'action sont renseignés
        /// </summary>
        private void setParametersIfChosen()
        {
            // Launch needs a name plus whatever the action requires. For example, GetFile with
            // "log" typed but no folder stays disabled until a folder is picked. The lost-device
            // actions need the same access-point check that setActionsEnabled uses to enable their
            // buttons.
            this._btnLaunch.Enabled =
                !String.IsNullOrEmpty(this._sensorName) &&
                (this._action == TroubleShootAction.DeleteFilter ||
                 this._action == TroubleShootAction.Format ||
                 this._action == TroubleShootAction.Reset ||
                 this._action == TroubleShootAction.DeleteInfo ||
                 this._action == TroubleShootAction.StressTest ||
                    ((_action == TroubleShootAction.RetrieveLostAP) && _chkAccessPoint.Checked && DeviceInformations.isAccessPoint(this._sensorName)) ||
                    ((_action == TroubleShootAction.RetrieveLostSensors) && _chkAccessPoint.Checked && DeviceInformations.isAccessPoint(this._sensorName)) ||
                    ((_action == TroubleShootAction.SendCommand) && !String.IsNullOrEmpty(this._txtCommand.Text)) ||
                    ((_action == TroubleShootAction.GetFile) && !String.IsNullOrEmpty(this._txtFileName.Text) && !String.IsNullOrEmpty(this._directory)) ||
                    ((_action == TroubleShootAction.UpdateFirmware) && !String.IsNullOrEmpty(this._firmwareFile)) ||
                    ((_action == TroubleShootAction.SendFile) && !String.IsNullOrEmpty(this._txtSendFileName.Text) && !String.IsNullOrEmpty(this._fileToSend)));
        }

        /// <summary>
        /// Each radio handler acts only on the checked side. It stores the button text for result
        /// messages and then calls setAction.
        /// </summary>
        private void _chkDeleteFilter_CheckedChanged(object sender, EventArgs e)
        {
            if (this._chkDeleteFilter.Checked)
            {
                this._selectedActionText = this._chkDeleteFilter.Text;
                this.setAction(TroubleShootAction.DeleteFilter);
            }
        }
        private void _chkFormat_CheckedChanged(object sender, EventArgs e)
        {
            if (this._chkFormat.Checked)
            {
                this._selectedActionText = this._chkFormat.Text;
                this.setAction(TroubleShootAction.Format);
            }
        }

        private void _chkSendCommand_CheckedChanged(object sender, EventArgs e)
        {
            if (this._chkSendCommand.Checked)
            {
                this._selectedActionText = this._chkSendCommand.Text;
                this.setAction(TroubleShootAction.SendCommand);
            }
        }

        private void _chkUpdateFirmware_CheckedChanged(object sender, EventArgs e)
        {
            if (this._chkUpdateFirmware.Checked)
            {
                this._selectedActionText = this._chkUpdateFirmware.Text;
                this.setAction(TroubleShootAction.UpdateFirmware);
            }
        }

        /// <summary>
        /// This button can be checked only when setActionsEnabled has enabled it, in access-point
        /// mode with an accepted access-point name.
        /// </summary>
        private void _chkRetrieveLostSensors_CheckedChanged(object sender, EventArgs e)
        {
            if (this._chkRetrieveLostSensors.Checked)
            {
                this._selectedActionText = this._chkRetrieveLostSensors.Text;
                this.setAction(TroubleShootAction.RetrieveLostSensors);
            }
        }

        private void _chkRetrieveLostAP_CheckedChanged(object sender, EventArgs e)
        {
            if (this._chkRetrieveLostAP.Checked)
            {
                this._selectedActionText = this._chkRetrieveLostAP.Text;
                this.setAction(TroubleShootAction.RetrieveLostAP);
            }
        }

        private void _chkGetFile_CheckedChanged(object sender, EventArgs e)
        {
            if (this._chkGetFile.Checked)
            {
                this._selectedActionText = this._chkGetFile.Text;
                this.setAction(TroubleShootAction.GetFile);
            }
        }

        private void _chkReset_CheckedChanged(object sender, EventArgs e)
        {
            if (this._chkReset.Checked)
            {
                this._selectedActionText = this._chkReset.Text;
                this.setAction(TroubleShootAction.Reset);
            }
        }

        private void _chkSendFile_CheckedChanged(object sender, EventArgs e)
        {
            if (this._chkSendFile.Checked)
            {
                this._selectedActionText = this._chkSendFile.Text;
                this.setAction(TroubleShootAction.SendFile);
            }
        }
        
        /// <summary>
        /// DeleteInfo takes no parameter and hides the options panel.
        /// </summary>
        private void _chkDeleteInfo_CheckedChanged(object sender, EventArgs e)
        {
            if (this._chkDeleteInfo.Checked)
            {
                this._selectedActionText = this._chkDeleteInfo.Text;
                this.setAction(TroubleShootAction.DeleteInfo);
            }
        }
        #endregion
        /// <summary>
        /// ChooseFirmware returns at once when no device name is set.
        /// </summary>
        private void _btnFirmware_Click(object sender, EventArgs e)
        {
            ChooseFirmware();
        }

        /// <summary>
        /// Every keystroke in the command box re-checks whether Launch can be enabled.
        /// </summary>
        private void _txtCommand_TextChanged(object sender, EventArgs e)
        {
            setParametersIfChosen();
        }
        /// <summary>
        /// The name for GetFile is checked here untrimmed. Trimming happens only when the action is
        /// launched.
        /// </summary>
        private void _txtFileName_TextChanged(object sender, EventArgs e)
        {
            setParametersIfChosen();
        }
        /// <summary>
        /// Afficher le message de retour!
        /// </summary>
        /// <param name="p"></param>
        public void showMessage(string p)
        {
            if (this.InvokeRequired)
            {
                // BeginInvoke does not wait, so a worker thread reporting a result is never
                // blocked by the modal info box.
                this.BeginInvoke(new Act<string>(showMessage), p);
                return;
            }
            // A null action text becomes an empty string, for example when no radio handler has
            // run yet.
            VInfos.Show(p, this._selectedActionText ?? string.Empty);
        }

        private void _chkLogCom_CheckedChanged(object sender, EventArgs e)
        {
            // This switches communication logging for the whole application, not just for this
            // dialog.
            ComLogger.logEnabled = _chkLogCom.Checked;
        }

        /// <summary>
        /// Liste des points d'accès >Controller
        /// </summary>
        public void setAccessPoints(string[] ap,string currentAp)
        {
            if (this.InvokeRequired)
            {
                // This call is also queued without waiting. The caller cannot rely on the list
                // being filled when it returns.
                this.BeginInvoke(new Act<string[],string>(setAccessPoints), ap,currentAp);
                return;
            }
            // Any exception raised while filling the list, or by the handlers these assignments
            // fire, is caught and ignored, and the dialog keeps whatever state it had reached.
            try
            { 
                _cmbAp.Items.Clear();
                if (ap != null)
                {
                    // A null array leaves the list empty. The current access point can still be
                    // set below, but it is selected only if the list contains it.
                    _cmbAp.Items.AddRange(ap);
                }
                if (currentAp != null)
                {
                    // Setting SelectedItem can raise SelectedIndexChanged and so reassign
                    // _sensorName before the test below reads it.
                    _cmbAp.SelectedItem=currentAp;
                }
                // Access-point mode is forced on when no device is chosen, or when the chosen
                // device is the current access point itself.
                if (string.IsNullOrEmpty(this._sensorName) || currentAp==this._sensorName)
                {
                    // If the state really flips, _chkAccessPoint_CheckedChanged runs and sends the
                    // combo selection through the controller. For example, with currentAp "AP1"
                    // and sensor name "AP1", the box is forced on.
                    this._chkAccessPoint.Checked = true;
                }
                else
                    this._chkAccessPoint.Checked = false;
            }
            catch { }
        }
        #region properties


        /// <summary>
        /// Returns null until one of the two state buttons has been clicked.
        /// </summary>
        public VDeviceProperties getDeviceProperties()
        {
            return vdev;
        }
        /// <summary>
        /// Names from the last state request. They are kept so the refresh handler can repeat that
        /// request.
        /// </summary>
        string _stateSensor;
        string _stateAccessPoint;
        private void _btnAccessPointState_Click(object sender, EventArgs e)
        {
            // The properties view is created once and shared by both state buttons. Its refresh
            // handler is attached only at creation, so it is never attached twice.
            if (vdev == null)
            {
                this.vdev = new VDeviceProperties();
                this.vdev.BeforeRefresh += new CancelEventHandler(vdev_BeforeRefresh);
            }
            // For access-point state, the same name is passed as both the access point and the
            // sensor.
            _stateSensor = _stateAccessPoint = _cmbAp.SelectedItem as string;
            // The third argument is false here, unlike the true sent from vdev_BeforeRefresh.
            _controller.UpdateState(_stateAccessPoint, _stateSensor, false);
            // The view opens after the controller has been asked for the state.
            vdev.showProperties();
        }

        void vdev_BeforeRefresh(object sender, CancelEventArgs e)
        {
            // The view's own refresh is cancelled and replaced by a controller update with refresh
            // set to true. This uses the names stored by the last state button that was clicked.
            e.Cancel = true;
            _controller.UpdateState(_stateAccessPoint, _stateSensor, true);
        }

        private void _btnShowState_Click(object sender, EventArgs e)
        {
            if(vdev==null)
            {
                this.vdev = new VDeviceProperties();
                this.vdev.BeforeRefresh += new CancelEventHandler(vdev_BeforeRefresh);
            }
            // Sensor state is queried through the access point currently selected in the combo
            // box.
            _stateAccessPoint=_cmbAp.SelectedItem as string ;
            // The sensor name can be null or empty here, and it is passed on as it is.
            _stateSensor = _sensorName;
            _controller.UpdateState(_stateAccessPoint, _stateSensor, false);
            
            // The same view and the same refresh handler serve both state buttons.
            vdev.showProperties();
        }
        #endregion

        /// <summary>
        /// This button is visible only above expert level 1, as setActionsEnabled decides.
        /// </summary>
        private void _chkStressTest_CheckedChanged(object sender, EventArgs e)
        {
            if (this._chkStressTest.Checked)
            {
                this._selectedActionText = this._chkStressTest.Text;
                this.setAction(TroubleShootAction.StressTest);
            }
        }

        #region Boilerplate
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is the container the localizer is created in, so disposing it releases
            // the localizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._pnlChoose = new System.Windows.Forms.GroupBox();
            this._chkDontRefresh = new System.Windows.Forms.CheckBox();
            this._chkLogCom = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this._lblSensorName = new System.Windows.Forms.Label();
            this._btnShowState = new com.zalrenex.Windows.Forms.LittleButton();
            this._btnChooseSensor = new System.Windows.Forms.Button();
            this._chkAccessPoint = new System.Windows.Forms.CheckBox();
            this._cmbAp = new System.Windows.Forms.ComboBox();
            this._btnAccessPointState = new com.zalrenex.Windows.Forms.LittleButton();
            this._pnlAction = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
            this._chkDeleteFilter = new System.Windows.Forms.RadioButton();
            this._chkDeleteInfo = new System.Windows.Forms.RadioButton();
            this._chkReset = new System.Windows.Forms.RadioButton();
            this._chkFormat = new System.Windows.Forms.RadioButton();
            this._chkSendCommand = new System.Windows.Forms.RadioButton();
            this._chkUpdateFirmware = new System.Windows.Forms.RadioButton();
            this._chkGetFile = new System.Windows.Forms.RadioButton();
            this._chkSendFile = new System.Windows.Forms.RadioButton();
            this._chkRetrieveLostSensors = new System.Windows.Forms.RadioButton();
            this._chkRetrieveLostAP = new System.Windows.Forms.RadioButton();
            this._chkStressTest = new System.Windows.Forms.RadioButton();
            this._pnlOptions = new System.Windows.Forms.GroupBox();
            this._pnlSendFile = new System.Windows.Forms.FlowLayoutPanel();
            this._btnSendFileChoice = new System.Windows.Forms.Button();
            this._lblFileToSend = new System.Windows.Forms.Label();
            this._lblSendFileName = new System.Windows.Forms.Label();
            this._txtSendFileName = new System.Windows.Forms.TextBox();
            this._pnlFile = new System.Windows.Forms.FlowLayoutPanel();
            this.label2 = new System.Windows.Forms.Label();
            this._txtFileName = new System.Windows.Forms.TextBox();
            this._btnChooseDirectory = new System.Windows.Forms.Button();
            this._lblDirectory = new System.Windows.Forms.Label();
            this._pnlFirmware = new System.Windows.Forms.FlowLayoutPanel();
            this._btnChooseFirmware = new System.Windows.Forms.Button();
            this._lblFirmware = new System.Windows.Forms.Label();
            this._txtCommand = new System.Windows.Forms.TextBox();
            this._btnClose = new System.Windows.Forms.Button();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this._btnLaunch = new System.Windows.Forms.Button();
            this.localizer1 = new Localizer.Localizer(this.components);
            this._pnlChoose.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this._pnlAction.SuspendLayout();
            this.flowLayoutPanel3.SuspendLayout();
            this._pnlOptions.SuspendLayout();
            this._pnlSendFile.SuspendLayout();
            this._pnlFile.SuspendLayout();
            this._pnlFirmware.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.localizer1)).BeginInit();
            this.SuspendLayout();
            // 
            // _pnlChoose
            // 
            this._pnlChoose.AutoSize = true;
            this._pnlChoose.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._pnlChoose.Controls.Add(this._chkDontRefresh);
            this._pnlChoose.Controls.Add(this._chkLogCom);
            this._pnlChoose.Controls.Add(this.flowLayoutPanel2);
            this._pnlChoose.Dock = System.Windows.Forms.DockStyle.Top;
            this._pnlChoose.Location = new System.Drawing.Point(0, 0);
            this._pnlChoose.MinimumSize = new System.Drawing.Size(0, 48);
            this._pnlChoose.Name = "_pnlChoose";
            this.localizer1.SetProperty(this._pnlChoose, null);
            this.localizer1.SetResourceID(this._pnlChoose, "VSensorTroubleShoot_SensorChoicePanel_Title");
            this._pnlChoose.Size = new System.Drawing.Size(573, 48);
            this._pnlChoose.TabIndex = 0;
            this._pnlChoose.TabStop = false;
            this._pnlChoose.Text = "1) Choix du capteur";
            // 
            // _chkDontRefresh
            // 
            this._chkDontRefresh.AutoSize = true;
            this._chkDontRefresh.Location = new System.Drawing.Point(395, 0);
            this._chkDontRefresh.Name = "_chkDontRefresh";
            this.localizer1.SetProperty(this._chkDontRefresh, "Text");
            this.localizer1.SetResourceID(this._chkDontRefresh, null);
            this._chkDontRefresh.Size = new System.Drawing.Size(155, 17);
            this._chkDontRefresh.TabIndex = 5;
            this._chkDontRefresh.Text = "Don\'t refresh sensor on quit";
            this._chkDontRefresh.UseVisualStyleBackColor = true;
            // 
            // _chkLogCom
            // 
            this._chkLogCom.AutoSize = true;
            this._chkLogCom.Location = new System.Drawing.Point(186, 0);
            this._chkLogCom.Name = "_chkLogCom";
            this.localizer1.SetProperty(this._chkLogCom, "Text");
            this.localizer1.SetResourceID(this._chkLogCom, null);
            this._chkLogCom.Size = new System.Drawing.Size(84, 17);
            this._chkLogCom.TabIndex = 1;
            this._chkLogCom.Text = "LogComPort";
            this._chkLogCom.UseVisualStyleBackColor = true;
            this._chkLogCom.CheckedChanged += new System.EventHandler(this._chkLogCom_CheckedChanged);
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.AutoSize = true;
            this.flowLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel2.Controls.Add(this._lblSensorName);
            this.flowLayoutPanel2.Controls.Add(this._btnShowState);
            this.flowLayoutPanel2.Controls.Add(this._btnChooseSensor);
            this.flowLayoutPanel2.Controls.Add(this._chkAccessPoint);
            this.flowLayoutPanel2.Controls.Add(this._cmbAp);
            this.flowLayoutPanel2.Controls.Add(this._btnAccessPointState);
            this.flowLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.flowLayoutPanel2.Location = new System.Drawing.Point(3, 16);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.localizer1.SetProperty(this.flowLayoutPanel2, null);
            this.localizer1.SetResourceID(this.flowLayoutPanel2, null);
            this.flowLayoutPanel2.Size = new System.Drawing.Size(567, 29);
            this.flowLayoutPanel2.TabIndex = 0;
            // 
            // _lblSensorName
            // 
            this._lblSensorName.AutoSize = true;
            this._lblSensorName.Location = new System.Drawing.Point(3, 9);
            this._lblSensorName.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
            this._lblSensorName.Name = "_lblSensorName";
            this.localizer1.SetProperty(this._lblSensorName, "Text");
            this.localizer1.SetResourceID(this._lblSensorName, null);
            this._lblSensorName.Size = new System.Drawing.Size(146, 13);
            this._lblSensorName.TabIndex = 0;
            this._lblSensorName.Text = "<Aucun capteur sélectionné>";
            // 
            // _btnShowState
            // 
            this._btnShowState.AutoSize = true;
            this._btnShowState.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btnShowState.Image = global::com.zalrenex.welrilio.view.Properties.Resources.etl;
            this._btnShowState.Location = new System.Drawing.Point(155, 3);
            this._btnShowState.Name = "_btnShowState";
            this.localizer1.SetProperty(this._btnShowState, null);
            this.localizer1.SetResourceID(this._btnShowState, null);
            this._btnShowState.Size = new System.Drawing.Size(22, 22);
            this._btnShowState.TabIndex = 3;
            this._btnShowState.Text = null;
            this._btnShowState.UseVisualStyleBackColor = true;
            this._btnShowState.Click += new System.EventHandler(this._btnShowState_Click);
            // 
            // _btnChooseSensor
            // 
            this._btnChooseSensor.AutoSize = true;
            this._btnChooseSensor.Location = new System.Drawing.Point(183, 3);
            this._btnChooseSensor.Name = "_btnChooseSensor";
            this.localizer1.SetProperty(this._btnChooseSensor, null);
            this.localizer1.SetResourceID(this._btnChooseSensor, "VSensorTroubleShoot_SensorChoicePanel_Button");
            this._btnChooseSensor.Size = new System.Drawing.Size(102, 23);
            this._btnChooseSensor.TabIndex = 0;
            this._btnChooseSensor.Text = "Choisir un capteur";
            this._btnChooseSensor.UseVisualStyleBackColor = true;
            this._btnChooseSensor.Click += new System.EventHandler(this._btnChooseSensor_Click);
            // 
            // _chkAccessPoint
            // 
            this._chkAccessPoint.AutoSize = true;
            this._chkAccessPoint.Location = new System.Drawing.Point(291, 6);
            this._chkAccessPoint.Margin = new System.Windows.Forms.Padding(3, 6, 3, 3);
            this._chkAccessPoint.Name = "_chkAccessPoint";
            this.localizer1.SetProperty(this._chkAccessPoint, null);
            this.localizer1.SetResourceID(this._chkAccessPoint, "VSensorTroubleShoot_SensorChoicePanel_AccessPoint");
            this._chkAccessPoint.Size = new System.Drawing.Size(90, 17);
            this._chkAccessPoint.TabIndex = 1;
            this._chkAccessPoint.Text = "Point d\'accès";
            this._chkAccessPoint.UseVisualStyleBackColor = true;
            this._chkAccessPoint.CheckedChanged += new System.EventHandler(this._chkAccessPoint_CheckedChanged);
            // 
            // _cmbAp
            // 
            this._cmbAp.FormattingEnabled = true;
            this._cmbAp.Location = new System.Drawing.Point(387, 3);
            this._cmbAp.Name = "_cmbAp";
            this.localizer1.SetProperty(this._cmbAp, null);
            this.localizer1.SetResourceID(this._cmbAp, null);
            this._cmbAp.Size = new System.Drawing.Size(121, 21);
            this._cmbAp.TabIndex = 2;
            this._cmbAp.SelectedIndexChanged += new System.EventHandler(this._cmbAp_SelectedIndexChanged);
            // 
            // _btnAccessPointState
            // 
            this._btnAccessPointState.AutoSize = true;
            this._btnAccessPointState.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btnAccessPointState.Image = global::com.zalrenex.welrilio.view.Properties.Resources.etl;
            this._btnAccessPointState.Location = new System.Drawing.Point(514, 3);
            this._btnAccessPointState.Name = "_btnAccessPointState";
            this.localizer1.SetProperty(this._btnAccessPointState, null);
            this.localizer1.SetResourceID(this._btnAccessPointState, null);
            this._btnAccessPointState.Size = new System.Drawing.Size(22, 22);
            this._btnAccessPointState.TabIndex = 3;
            this._btnAccessPointState.Text = null;
            this._btnAccessPointState.UseVisualStyleBackColor = true;
            this._btnAccessPointState.Click += new System.EventHandler(this._btnAccessPointState_Click);
            // 
            // _pnlAction
            // 
            this._pnlAction.Controls.Add(this.flowLayoutPanel3);
            this._pnlAction.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pnlAction.Enabled = false;
            this._pnlAction.Location = new System.Drawing.Point(0, 48);
            this._pnlAction.MinimumSize = new System.Drawing.Size(508, 87);
            this._pnlAction.Name = "_pnlAction";
            this.localizer1.SetProperty(this._pnlAction, null);
            this.localizer1.SetResourceID(this._pnlAction, "VSensorTroubleShoot_ActionPanel_Title");
            this._pnlAction.Size = new System.Drawing.Size(573, 107);
            this._pnlAction.TabIndex = 1;
            this._pnlAction.TabStop = false;
            this._pnlAction.Text = "2) Action à lancer";
            // 
            // flowLayoutPanel3
            // 
            this.flowLayoutPanel3.AutoScroll = true;
            this.flowLayoutPanel3.AutoSize = true;
            this.flowLayoutPanel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel3.Controls.Add(this._chkDeleteFilter);
            this.flowLayoutPanel3.Controls.Add(this._chkDeleteInfo);
            this.flowLayoutPanel3.Controls.Add(this._chkReset);
            this.flowLayoutPanel3.Controls.Add(this._chkFormat);
            this.flowLayoutPanel3.Controls.Add(this._chkSendCommand);
            this.flowLayoutPanel3.Controls.Add(this._chkUpdateFirmware);
            this.flowLayoutPanel3.Controls.Add(this._chkGetFile);
            this.flowLayoutPanel3.Controls.Add(this._chkSendFile);
            this.flowLayoutPanel3.Controls.Add(this._chkRetrieveLostSensors);
            this.flowLayoutPanel3.Controls.Add(this._chkRetrieveLostAP);
            this.flowLayoutPanel3.Controls.Add(this._chkStressTest);
            this.flowLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel3.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel3.Location = new System.Drawing.Point(3, 16);
            this.flowLayoutPanel3.Name = "flowLayoutPanel3";
            this.localizer1.SetProperty(this.flowLayoutPanel3, null);
            this.localizer1.SetResourceID(this.flowLayoutPanel3, null);
            this.flowLayoutPanel3.Size = new System.Drawing.Size(567, 88);
            this.flowLayoutPanel3.TabIndex = 0;
            // 
            // _chkDeleteFilter
            // 
            this._chkDeleteFilter.AutoSize = true;
            this._chkDeleteFilter.Checked = true;
            this._chkDeleteFilter.Location = new System.Drawing.Point(3, 3);
            this._chkDeleteFilter.Name = "_chkDeleteFilter";
            this.localizer1.SetProperty(this._chkDeleteFilter, null);
            this.localizer1.SetResourceID(this._chkDeleteFilter, "VSensorTroubleShoot_ActionPanel_DeleteEchoFilter");
            this._chkDeleteFilter.Size = new System.Drawing.Size(155, 17);
            this._chkDeleteFilter.TabIndex = 0;
            this._chkDeleteFilter.TabStop = true;
            this._chkDeleteFilter.Text = "Suppression du filtre d\'écho";
            this._chkDeleteFilter.UseVisualStyleBackColor = true;
            this._chkDeleteFilter.CheckedChanged += new System.EventHandler(this._chkDeleteFilter_CheckedChanged);
            // 
            // _chkDeleteInfo
            // 
            this._chkDeleteInfo.AutoSize = true;
            this._chkDeleteInfo.Location = new System.Drawing.Point(3, 26);
            this._chkDeleteInfo.Name = "_chkDeleteInfo";
            this.localizer1.SetProperty(this._chkDeleteInfo, "Text");
            this.localizer1.SetResourceID(this._chkDeleteInfo, "VSensorTroubleShoot_ActionPanel_DeleteInfo");
            this._chkDeleteInfo.Size = new System.Drawing.Size(149, 17);
            this._chkDeleteInfo.TabIndex = 0;
            this._chkDeleteInfo.Text = "Suppression du fichier info";
            this._chkDeleteInfo.UseVisualStyleBackColor = true;
            this._chkDeleteInfo.CheckedChanged += new System.EventHandler(this._chkDeleteInfo_CheckedChanged);
            // 
            // _chkReset
            // 
            this._chkReset.AutoSize = true;
            this._chkReset.Location = new System.Drawing.Point(3, 49);
            this._chkReset.Name = "_chkReset";
            this.localizer1.SetProperty(this._chkReset, null);
            this.localizer1.SetResourceID(this._chkReset, "VSensorTroubleShoot_ActionPanel_ResetSensor");
            this._chkReset.Size = new System.Drawing.Size(180, 17);
            this._chkReset.TabIndex = 0;
            this._chkReset.Text = "Reset du capteur (Redémarrage)";
            this._chkReset.UseVisualStyleBackColor = true;
            this._chkReset.CheckedChanged += new System.EventHandler(this._chkReset_CheckedChanged);
            // 
            // _chkFormat
            // 
            this._chkFormat.AutoSize = true;
            this._chkFormat.Location = new System.Drawing.Point(189, 3);
            this._chkFormat.Name = "_chkFormat";
            this.localizer1.SetProperty(this._chkFormat, null);
            this.localizer1.SetResourceID(this._chkFormat, "VSensorTroubleShoot_ActionPanel_Format");
            this._chkFormat.Size = new System.Drawing.Size(367, 17);
            this._chkFormat.TabIndex = 0;
            this._chkFormat.Text = "Réinitialisation du périphérique (perte des données et de la configuration)";
            this._chkFormat.UseVisualStyleBackColor = true;
            this._chkFormat.CheckedChanged += new System.EventHandler(this._chkFormat_CheckedChanged);
            // 
            // _chkSendCommand
            // 
            this._chkSendCommand.AutoSize = true;
            this._chkSendCommand.Location = new System.Drawing.Point(189, 26);
            this._chkSendCommand.Name = "_chkSendCommand";
            this.localizer1.SetProperty(this._chkSendCommand, null);
            this.localizer1.SetResourceID(this._chkSendCommand, "VSensorTroubleShoot_ActionPanel_SendCommand");
            this._chkSendCommand.Size = new System.Drawing.Size(190, 17);
            this._chkSendCommand.TabIndex = 0;
            this._chkSendCommand.Text = "Envoi d\'une commande au capteur";
            this._chkSendCommand.UseVisualStyleBackColor = true;
            this._chkSendCommand.CheckedChanged += new System.EventHandler(this._chkSendCommand_CheckedChanged);
            // 
            // _chkUpdateFirmware
            // 
            this._chkUpdateFirmware.AutoSize = true;
            this._chkUpdateFirmware.Location = new System.Drawing.Point(189, 49);
            this._chkUpdateFirmware.Name = "_chkUpdateFirmware";
            this.localizer1.SetProperty(this._chkUpdateFirmware, null);
            this.localizer1.SetResourceID(this._chkUpdateFirmware, "VSensorTroubleShoot_ActionPanel_FirmwareUpdate");
            this._chkUpdateFirmware.Size = new System.Drawing.Size(136, 17);
            this._chkUpdateFirmware.TabIndex = 0;
            this._chkUpdateFirmware.Text = "Mise à jour du Firmware";
            this._chkUpdateFirmware.UseVisualStyleBackColor = true;
            this._chkUpdateFirmware.CheckedChanged += new System.EventHandler(this._chkUpdateFirmware_CheckedChanged);
            // 
            // _chkGetFile
            // 
            this._chkGetFile.AutoSize = true;
            this._chkGetFile.Location = new System.Drawing.Point(562, 3);
            this._chkGetFile.Name = "_chkGetFile";
            this.localizer1.SetProperty(this._chkGetFile, null);
            this.localizer1.SetResourceID(this._chkGetFile, "VSensorTroubleShoot_ActionPanel_GetFile");
            this._chkGetFile.Size = new System.Drawing.Size(143, 17);
            this._chkGetFile.TabIndex = 0;
            this._chkGetFile.Text = "Récupération d\'un fichier";
            this._chkGetFile.UseVisualStyleBackColor = true;
            this._chkGetFile.CheckedChanged += new System.EventHandler(this._chkGetFile_CheckedChanged);
            // 
            // _chkSendFile
            // 
            this._chkSendFile.AutoSize = true;
            this._chkSendFile.Location = new System.Drawing.Point(562, 26);
            this._chkSendFile.Name = "_chkSendFile";
            this.localizer1.SetProperty(this._chkSendFile, null);
            this.localizer1.SetResourceID(this._chkSendFile, "VSensorTroubleShoot_ActionPanel_SendFile");
            this._chkSendFile.Size = new System.Drawing.Size(106, 17);
            this._chkSendFile.TabIndex = 0;
            this._chkSendFile.Text = "Envoi d\'un fichier";
            this._chkSendFile.UseVisualStyleBackColor = true;
            this._chkSendFile.CheckedChanged += new System.EventHandler(this._chkSendFile_CheckedChanged);
            // 
            // _chkRetrieveLostSensors
            // 
            this._chkRetrieveLostSensors.AutoSize = true;
            this._chkRetrieveLostSensors.Location = new System.Drawing.Point(562, 49);
            this._chkRetrieveLostSensors.Name = "_chkRetrieveLostSensors";
            this.localizer1.SetProperty(this._chkRetrieveLostSensors, null);
            this.localizer1.SetResourceID(this._chkRetrieveLostSensors, "VSensorTroubleShoot_ActionPanel_RetrieveLostSensors");
            this._chkRetrieveLostSensors.Size = new System.Drawing.Size(188, 17);
            this._chkRetrieveLostSensors.TabIndex = 0;
            this._chkRetrieveLostSensors.Text = "Récupération des capteurs perdus";
            this._chkRetrieveLostSensors.UseVisualStyleBackColor = true;
            this._chkRetrieveLostSensors.CheckedChanged += new System.EventHandler(this._chkRetrieveLostSensors_CheckedChanged);
            // 
            // _chkRetrieveLostAP
            // 
            this._chkRetrieveLostAP.AutoSize = true;
            this._chkRetrieveLostAP.Location = new System.Drawing.Point(756, 3);
            this._chkRetrieveLostAP.Name = "_chkRetrieveLostAP";
            this.localizer1.SetProperty(this._chkRetrieveLostAP, null);
            this.localizer1.SetResourceID(this._chkRetrieveLostAP, "VSensorTroubleShoot_ActionPanel_RetrieveLostAccessPoint");
            this._chkRetrieveLostAP.Size = new System.Drawing.Size(175, 17);
            this._chkRetrieveLostAP.TabIndex = 0;
            this._chkRetrieveLostAP.Text = "Récupération du points d\'accès";
            this._chkRetrieveLostAP.UseVisualStyleBackColor = true;
            this._chkRetrieveLostAP.CheckedChanged += new System.EventHandler(this._chkRetrieveLostAP_CheckedChanged);
            // 
            // _chkStressTest
            // 
            this._chkStressTest.AutoSize = true;
            this._chkStressTest.Location = new System.Drawing.Point(756, 26);
            this._chkStressTest.Name = "_chkStressTest";
            this.localizer1.SetProperty(this._chkStressTest, "Text");
            this.localizer1.SetResourceID(this._chkStressTest, null);
            this._chkStressTest.Size = new System.Drawing.Size(74, 17);
            this._chkStressTest.TabIndex = 0;
            this._chkStressTest.Text = "Stress test";
            this._chkStressTest.UseVisualStyleBackColor = true;
            this._chkStressTest.CheckedChanged += new System.EventHandler(this._chkStressTest_CheckedChanged);
            // 
            // _pnlOptions
            // 
            this._pnlOptions.AutoSize = true;
            this._pnlOptions.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._pnlOptions.Controls.Add(this._pnlSendFile);
            this._pnlOptions.Controls.Add(this._pnlFile);
            this._pnlOptions.Controls.Add(this._pnlFirmware);
            this._pnlOptions.Controls.Add(this._txtCommand);
            this._pnlOptions.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._pnlOptions.Location = new System.Drawing.Point(0, 155);
            this._pnlOptions.MinimumSize = new System.Drawing.Size(508, 87);
            this._pnlOptions.Name = "_pnlOptions";
            this.localizer1.SetProperty(this._pnlOptions, null);
            this.localizer1.SetResourceID(this._pnlOptions, "VSensorTroubleShoot_OptionsPanel_Title");
            this._pnlOptions.Size = new System.Drawing.Size(573, 372);
            this._pnlOptions.TabIndex = 3;
            this._pnlOptions.TabStop = false;
            this._pnlOptions.Text = "3) Options";
            this._pnlOptions.Visible = false;
            // 
            // _pnlSendFile
            // 
            this._pnlSendFile.AutoSize = true;
            this._pnlSendFile.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._pnlSendFile.Controls.Add(this._btnSendFileChoice);
            this._pnlSendFile.Controls.Add(this._lblFileToSend);
            this._pnlSendFile.Controls.Add(this._lblSendFileName);
            this._pnlSendFile.Controls.Add(this._txtSendFileName);
            this._pnlSendFile.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pnlSendFile.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this._pnlSendFile.Location = new System.Drawing.Point(3, 108);
            this._pnlSendFile.MinimumSize = new System.Drawing.Size(508, 87);
            this._pnlSendFile.Name = "_pnlSendFile";
            this.localizer1.SetProperty(this._pnlSendFile, null);
            this.localizer1.SetResourceID(this._pnlSendFile, null);
            this._pnlSendFile.Size = new System.Drawing.Size(567, 261);
            this._pnlSendFile.TabIndex = 3;
            this._pnlSendFile.Visible = false;
            // 
            // _btnSendFileChoice
            // 
            this._btnSendFileChoice.AutoSize = true;
            this._btnSendFileChoice.Location = new System.Drawing.Point(3, 3);
            this._btnSendFileChoice.Name = "_btnSendFileChoice";
            this.localizer1.SetProperty(this._btnSendFileChoice, null);
            this.localizer1.SetResourceID(this._btnSendFileChoice, "VSensorTroubleShoot_OptionsPanel_FileChoiceButton");
            this._btnSendFileChoice.Size = new System.Drawing.Size(203, 23);
            this._btnSendFileChoice.TabIndex = 0;
            this._btnSendFileChoice.Text = "Choisir un fichier à envoyer";
            this._btnSendFileChoice.UseVisualStyleBackColor = true;
            this._btnSendFileChoice.Click += new System.EventHandler(this._btnSendFileChoice_Click);
            // 
            // _lblFileToSend
            // 
            this._lblFileToSend.AutoSize = true;
            this._lblFileToSend.Location = new System.Drawing.Point(3, 29);
            this._lblFileToSend.Margin = new System.Windows.Forms.Padding(3, 0, 3, 6);
            this._lblFileToSend.Name = "_lblFileToSend";
            this.localizer1.SetProperty(this._lblFileToSend, "Text");
            this.localizer1.SetResourceID(this._lblFileToSend, null);
            this._lblFileToSend.Size = new System.Drawing.Size(141, 13);
            this._lblFileToSend.TabIndex = 1;
            this._lblFileToSend.Text = "<Aucun Fichier sélectionné>";
            // 
            // _lblSendFileName
            // 
            this._lblSendFileName.AutoSize = true;
            this._lblSendFileName.Location = new System.Drawing.Point(3, 48);
            this._lblSendFileName.Name = "_lblSendFileName";
            this.localizer1.SetProperty(this._lblSendFileName, null);
            this.localizer1.SetResourceID(this._lblSendFileName, "VSensorTroubleShoot_OptionsPanel_SensorFileName");
            this._lblSendFileName.Size = new System.Drawing.Size(148, 13);
            this._lblSendFileName.TabIndex = 1;
            this._lblSendFileName.Text = "Nom du fichier sur le capteur :";
            // 
            // _txtSendFileName
            // 
            this._txtSendFileName.Location = new System.Drawing.Point(3, 64);
            this._txtSendFileName.Name = "_txtSendFileName";
            this.localizer1.SetProperty(this._txtSendFileName, null);
            this.localizer1.SetResourceID(this._txtSendFileName, null);
            this._txtSendFileName.Size = new System.Drawing.Size(203, 20);
            this._txtSendFileName.TabIndex = 2;
            // 
            // _pnlFile
            // 
            this._pnlFile.AutoSize = true;
            this._pnlFile.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._pnlFile.Controls.Add(this.label2);
            this._pnlFile.Controls.Add(this._txtFileName);
            this._pnlFile.Controls.Add(this._btnChooseDirectory);
            this._pnlFile.Controls.Add(this._lblDirectory);
            this._pnlFile.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pnlFile.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this._pnlFile.Location = new System.Drawing.Point(3, 108);
            this._pnlFile.MinimumSize = new System.Drawing.Size(508, 87);
            this._pnlFile.Name = "_pnlFile";
            this.localizer1.SetProperty(this._pnlFile, null);
            this.localizer1.SetResourceID(this._pnlFile, null);
            this._pnlFile.Size = new System.Drawing.Size(567, 261);
            this._pnlFile.TabIndex = 2;
            this._pnlFile.Visible = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 0);
            this.label2.Name = "label2";
            this.localizer1.SetProperty(this.label2, null);
            this.localizer1.SetResourceID(this.label2, "VSensorTroubleShoot_OptionsPanel_FileName");
            this.label2.Size = new System.Drawing.Size(81, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Nom du fichier :";
            // 
            // _txtFileName
            // 
            this._txtFileName.Location = new System.Drawing.Point(3, 16);
            this._txtFileName.Name = "_txtFileName";
            this.localizer1.SetProperty(this._txtFileName, null);
            this.localizer1.SetResourceID(this._txtFileName, null);
            this._txtFileName.Size = new System.Drawing.Size(203, 20);
            this._txtFileName.TabIndex = 2;
            this._txtFileName.TextChanged += new System.EventHandler(this._txtFileName_TextChanged);
            // 
            // _btnChooseDirectory
            // 
            this._btnChooseDirectory.AutoSize = true;
            this._btnChooseDirectory.Location = new System.Drawing.Point(3, 42);
            this._btnChooseDirectory.Name = "_btnChooseDirectory";
            this.localizer1.SetProperty(this._btnChooseDirectory, null);
            this.localizer1.SetResourceID(this._btnChooseDirectory, "VSensorTroubleShoot_OptionsPanel_DirectoryChoiceButton");
            this._btnChooseDirectory.Size = new System.Drawing.Size(203, 23);
            this._btnChooseDirectory.TabIndex = 0;
            this._btnChooseDirectory.Text = "Choisir un emplacement de sauvegarde";
            this._btnChooseDirectory.UseVisualStyleBackColor = true;
            this._btnChooseDirectory.Click += new System.EventHandler(this._btnChooseDirectory_Click);
            // 
            // _lblDirectory
            // 
            this._lblDirectory.AutoSize = true;
            this._lblDirectory.Location = new System.Drawing.Point(3, 68);
            this._lblDirectory.Margin = new System.Windows.Forms.Padding(3, 0, 3, 6);
            this._lblDirectory.Name = "_lblDirectory";
            this.localizer1.SetProperty(this._lblDirectory, "Text");
            this.localizer1.SetResourceID(this._lblDirectory, null);
            this._lblDirectory.Size = new System.Drawing.Size(159, 13);
            this._lblDirectory.TabIndex = 1;
            this._lblDirectory.Text = "<Aucun Répertoire sélectionné>";
            // 
            // _pnlFirmware
            // 
            this._pnlFirmware.AutoSize = true;
            this._pnlFirmware.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._pnlFirmware.Controls.Add(this._btnChooseFirmware);
            this._pnlFirmware.Controls.Add(this._lblFirmware);
            this._pnlFirmware.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pnlFirmware.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this._pnlFirmware.Location = new System.Drawing.Point(3, 108);
            this._pnlFirmware.MinimumSize = new System.Drawing.Size(508, 87);
            this._pnlFirmware.Name = "_pnlFirmware";
            this.localizer1.SetProperty(this._pnlFirmware, null);
            this.localizer1.SetResourceID(this._pnlFirmware, null);
            this._pnlFirmware.Size = new System.Drawing.Size(567, 261);
            this._pnlFirmware.TabIndex = 2;
            this._pnlFirmware.Visible = false;
            // 
            // _btnChooseFirmware
            // 
            this._btnChooseFirmware.AutoSize = true;
            this._btnChooseFirmware.Location = new System.Drawing.Point(3, 3);
            this._btnChooseFirmware.Name = "_btnChooseFirmware";
            this.localizer1.SetProperty(this._btnChooseFirmware, "Text");
            this.localizer1.SetResourceID(this._btnChooseFirmware, "VSensorTroubleShoot_OptionsPanel_FirmwareChoiceButton");
            this._btnChooseFirmware.Size = new System.Drawing.Size(105, 23);
            this._btnChooseFirmware.TabIndex = 0;
            this._btnChooseFirmware.Text = "Choisir un firmware";
            this._btnChooseFirmware.UseVisualStyleBackColor = true;
            this._btnChooseFirmware.Click += new System.EventHandler(this._btnFirmware_Click);
            // 
            // _lblFirmware
            // 
            this._lblFirmware.AutoSize = true;
            this._lblFirmware.Location = new System.Drawing.Point(3, 29);
            this._lblFirmware.Name = "_lblFirmware";
            this.localizer1.SetProperty(this._lblFirmware, "Text");
            this.localizer1.SetResourceID(this._lblFirmware, null);
            this._lblFirmware.Size = new System.Drawing.Size(95, 13);
            this._lblFirmware.TabIndex = 1;
            this._lblFirmware.Text = "<Aucun Firmware>";
            // 
            // _txtCommand
            // 
            this._txtCommand.Dock = System.Windows.Forms.DockStyle.Top;
            this._txtCommand.Location = new System.Drawing.Point(3, 16);
            this._txtCommand.MinimumSize = new System.Drawing.Size(4, 87);
            this._txtCommand.Multiline = true;
            this._txtCommand.Name = "_txtCommand";
            this.localizer1.SetProperty(this._txtCommand, null);
            this.localizer1.SetResourceID(this._txtCommand, null);
            this._txtCommand.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this._txtCommand.Size = new System.Drawing.Size(567, 92);
            this._txtCommand.TabIndex = 1;
            this._txtCommand.Visible = false;
            this._txtCommand.TextChanged += new System.EventHandler(this._txtCommand_TextChanged);
            // 
            // _btnClose
            // 
            this._btnClose.AutoSize = true;
            this._btnClose.Location = new System.Drawing.Point(495, 3);
            this._btnClose.Name = "_btnClose";
            this.localizer1.SetProperty(this._btnClose, null);
            this.localizer1.SetResourceID(this._btnClose, "Base_Close");
            this._btnClose.Size = new System.Drawing.Size(75, 23);
            this._btnClose.TabIndex = 0;
            this._btnClose.Text = "Fermer";
            this._btnClose.UseVisualStyleBackColor = true;
            this._btnClose.Click += new System.EventHandler(this._btnClose_Click);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this._btnClose);
            this.flowLayoutPanel1.Controls.Add(this._btnLaunch);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 527);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.localizer1.SetProperty(this.flowLayoutPanel1, null);
            this.localizer1.SetResourceID(this.flowLayoutPanel1, null);
            this.flowLayoutPanel1.Size = new System.Drawing.Size(573, 28);
            this.flowLayoutPanel1.TabIndex = 4;
            // 
            // _btnLaunch
            // 
            this._btnLaunch.AutoSize = true;
            this._btnLaunch.Location = new System.Drawing.Point(403, 3);
            this._btnLaunch.Name = "_btnLaunch";
            this.localizer1.SetProperty(this._btnLaunch, null);
            this.localizer1.SetResourceID(this._btnLaunch, "VSensorTroubleShoot_ButtonLaunchAction");
            this._btnLaunch.Size = new System.Drawing.Size(86, 23);
            this._btnLaunch.TabIndex = 0;
            this._btnLaunch.Text = "Lancer l\'action";
            this._btnLaunch.UseVisualStyleBackColor = true;
            this._btnLaunch.Click += new System.EventHandler(this._btnLaunch_Click);
            // 
            // localizer1
            // 
            this.localizer1.SetProperty(this.localizer1, null);
            this.localizer1.SetResourceID(this.localizer1, null);
            this.localizer1.ResourceManager = null;
            this.localizer1.Tag = "1629";
            // 
            // VSensorTroubleShoot
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(573, 555);
            this.Controls.Add(this._pnlAction);
            this.Controls.Add(this._pnlChoose);
            this.Controls.Add(this._pnlOptions);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Name = "VSensorTroubleShoot";
            this.localizer1.SetProperty(this, null);
            this.localizer1.SetResourceID(this, "VSensorTroubleShoot_Title");
            this.Text = "VSensorTroubleShoot";
            this._pnlChoose.ResumeLayout(false);
            this._pnlChoose.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this._pnlAction.ResumeLayout(false);
            this._pnlAction.PerformLayout();
            this.flowLayoutPanel3.ResumeLayout(false);
            this.flowLayoutPanel3.PerformLayout();
            this._pnlOptions.ResumeLayout(false);
            this._pnlOptions.PerformLayout();
            this._pnlSendFile.ResumeLayout(false);
            this._pnlSendFile.PerformLayout();
            this._pnlFile.ResumeLayout(false);
            this._pnlFile.PerformLayout();
            this._pnlFirmware.ResumeLayout(false);
            this._pnlFirmware.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.localizer1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region components
        /// <summary>
        /// Container given to localizer1 at creation and disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox _pnlChoose;
        private System.Windows.Forms.GroupBox _pnlAction;
        private System.Windows.Forms.GroupBox _pnlOptions;
        private System.Windows.Forms.Button _btnClose;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.Label _lblSensorName;
        private System.Windows.Forms.Button _btnChooseSensor;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;
        /// <summary>
        /// Starts checked in the designer. The check is set before the CheckedChanged handler is
        /// attached, so it does not call setAction.
        /// </summary>
        private System.Windows.Forms.RadioButton _chkDeleteFilter;
        private System.Windows.Forms.RadioButton _chkFormat;
        private System.Windows.Forms.RadioButton _chkSendCommand;
        private System.Windows.Forms.Button _btnLaunch;
        private System.Windows.Forms.RadioButton _chkUpdateFirmware;
        private System.Windows.Forms.RadioButton _chkGetFile;
        private System.Windows.Forms.TextBox _txtCommand;
        private System.Windows.Forms.FlowLayoutPanel _pnlFirmware;
        private System.Windows.Forms.Button _btnChooseFirmware;
        private System.Windows.Forms.Label _lblFirmware;
        private System.Windows.Forms.FlowLayoutPanel _pnlFile;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox _txtFileName;
        private System.Windows.Forms.Button _btnChooseDirectory;
        private System.Windows.Forms.Label _lblFileToSend;
        private System.Windows.Forms.CheckBox _chkLogCom;
        /// <summary>
        /// When checked, the current name comes from the access-point combo through the controller.
        /// When clear, access-point mode is off.
        /// </summary>
        private System.Windows.Forms.CheckBox _chkAccessPoint;
        private Localizer.Localizer localizer1;
        private System.Windows.Forms.RadioButton _chkReset;
        private System.Windows.Forms.RadioButton _chkSendFile;
        private System.Windows.Forms.FlowLayoutPanel _pnlSendFile;
        private System.Windows.Forms.Button _btnSendFileChoice;
        private System.Windows.Forms.Label _lblSendFileName;
        private System.Windows.Forms.TextBox _txtSendFileName;
        private System.Windows.Forms.Label _lblDirectory;
        private System.Windows.Forms.RadioButton _chkRetrieveLostSensors;
        /// <summary>
        /// Filled by setAccessPoints. Its selection feeds both the access-point mode and the state
        /// buttons.
        /// </summary>
        private ComboBox _cmbAp;
        private RadioButton _chkRetrieveLostAP;
        private RadioButton _chkDeleteInfo;
        private LittleButton _btnAccessPointState;
        private LittleButton _btnShowState;
        private RadioButton _chkStressTest;
        /// <summary>
        /// Cleared in every Show and read after the dialog closes, to skip the configuration
        /// re-read.
        /// </summary>
        private CheckBox _chkDontRefresh;

        #endregion
        #endregion
    }
}

/*
 * Drives the main window's File, Actions and expert menus. Each time one of these menus opens, its
 * handler rebuilds item visibility, enabled state and text from the active device, the open
 * communications and the expert level. It also creates buttons for bridge boxes and access points
 * and for the device's log files. Click handlers then turn a choice into an action started through
 * the communication service, a dialog or a help page. Several click handlers read state left by an
 * opening handler: a button's Tag carries a serial number or log path, the COM-port item's Tag
 * carries its mode, and the expert item's Checked flag is set on opening. So each opening handler
 * must run before the matching click.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using System.CodeDom.Compiler;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.comport;
using com.zalrenex.wijilib.config;
using Localizer;
using WeifenLuo.WinFormsUI.Docking;
using com.zalrenex.welrilio.model;

namespace com.zalrenex.welrilio.view
{
    public partial class AvelourMain : Form, IVApplication, IMessageFilter
    {
        private void deviceSearchToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Without a detected interface nothing is loaded and an error box is shown instead.
            if (CommunicationServices.getInstance().IsWijiConnected())
            {
                // When loading replaces the visible sensor, unsaved or differing bridge-box
                // parameters and a possible recording are dealt with first. Either check can
                // cancel the load before anything is cleared.
                if (Settings.Instance.ReplaceVisibleSensorOnLoad)
                { 
                    CDevice firstConnectedDevice = ControllerServices.getInstance().getFirstConnectedDevice();
                    if (firstConnectedDevice != null)
                    {
                        if (!ViewServices.getInstance().SaveIfParamsDifferentsOnBridgeBox(firstConnectedDevice))
                        {
                            return;
                        }
                
                        if (!ViewServices.getInstance().TestBridgeBoxRecording(firstConnectedDevice, true))
                        {
                            return;
                        }
                    }
                
                    // Open devices are cleared only after both checks pass, so a cancelled load
                    // leaves the current devices untouched.
                    ControllerServices.getInstance().clearOpenDevices(true);
                }

                CommunicationServices.getInstance().LoadDevice();
                return;
            }
            
            MessageBox.Show(this, TranslationManager.Default.t("VMain_Wiji_NotDetected"), TranslationManager.Default.t("CommunicationError"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        private void quitterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void modeExpertToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // The expert item's Checked flag is refreshed here, and
            // expertModeToolStripMenuItem_Click reads it to decide whether to leave or enter
            // expert mode.
            modeExpertToolStripMenuItem.Checked = ControllerServices.getInstance().getApplication().isExpert();
            diagnosticEtErreursToolStripMenuItem.Visible = true;
            fermerLePortComToolStripMenuItem.Visible = ControllerServices.getInstance().getApplication().isExpert();
            // The search stops at the first connected interface, because a single connection is
            // enough to switch the item to its "close" form.
            bool hasConnectedCommunication = false;
            foreach (var c in WijiManager.Instance.getCommunications())
            {
                if (c.CommunicationInterface.IsConnected)
                {
                    hasConnectedCommunication = true;
                    break;
                }
            }
            
            if (hasConnectedCommunication)
            {
                // A null Tag marks "close" mode for fermerLePortComToolStripMenuItem_Click. Any
                // non-null Tag (true) marks "open" mode.
                fermerLePortComToolStripMenuItem.Text = TranslationManager.Default.t("AvelourMain_Menu_CloseComPort");
                fermerLePortComToolStripMenuItem.Tag = null;
            }
            else
            {
                fermerLePortComToolStripMenuItem.Text = TranslationManager.Default.t("AvelourMain_Menu_OpenComPort");
                fermerLePortComToolStripMenuItem.Tag = true;
            }
        }

        private void expertModeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (modeExpertToolStripMenuItem.Checked)
            {
                // Passing null to setExpert leaves expert mode, and the debug and Blocks V7 items
                // are hidden straight away.
                ControllerServices.getInstance().getApplication().setExpert(null);
                debugToolStripMenuItem.Visible = false;
                blocsV7ToolStripMenuItem.Visible = false;
            }
            else
            {
                // A null result means the password prompt was cancelled, and then nothing changes.
                string text = ViewServices.getInstance().AskExpertPassword();
                if (text != null)
                {
                    // A result of zero or less counts as a rejected password. The two items below
                    // are still recomputed from whatever level the application now reports.
                    if (ControllerServices.getInstance().getApplication().setExpert(text) <= 0)
                    {
                        MessageBox.Show(TranslationManager.Default.t("VMain_Expert_BadPassword"));
                    }

                    debugToolStripMenuItem.Visible = ControllerServices.getInstance().getApplication().isSuperSuperExpert();
                    // Blocks V7 needs an expert level above 1, the same threshold that shows "new
                    // configuration" in the File menu.
                    blocsV7ToolStripMenuItem.Visible = ControllerServices.getInstance().getApplication().getExpertMode() > 1;
                }
                
            }
        }

        private void infosToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CommunicationServices.getInstance().LaunchAction(CommunicationServices.getInstance().GetAction_ReadInfos());
        }

        private void boxParametersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CDevice currentDevice = ControllerServices.getInstance().getActiveDevice();
            // Parameters are only read from a live device: one that is present and not loaded from
            // a file.
            if (currentDevice != null && currentDevice.hasDevice() && !currentDevice.isLoadedDevice())
            {
                CommunicationServices.getInstance().LaunchAction(CommunicationServices.getInstance().GetAction_GetWijiBoxParams(false), currentDevice.getDeviceId());
            }
        }

        private void recoverMeasuresToolStripMenuItem_Click(object sender, EventArgs e)
        {
            retrieveMeasures(true, false);
        }

        public void retrieveMeasures(bool main, bool aux)
        {
            // When both main and aux are false there is nothing to fetch, so the method returns
            // before touching the device.
            if (!main)
            {
                if (!aux)
                {
                    return;
                }
            }

            CDevice currentDevice = ControllerServices.getInstance().getActiveDevice();
            if (currentDevice != null && currentDevice.hasDevice())
            {
                // Unlike recoverFramesToolStripMenuItem_Click, this call passes true as the last
                // argument. Frame retrieval passes main and aux both true and the last argument
                // false.
                CommunicationServices.getInstance().LaunchAction(CommunicationServices.getInstance().GetAction_RetrieveDataFiles(currentDevice.getDeviceModel(), main, aux, true));
            }
        }

        private void supprimerLesMesuresToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(TranslationManager.Default.t("VMain_Delete_Question"), TranslationManager.Default.t("VMain_Delete_Title"), MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                deleteMeasures(true, false);
            }
        }

        public void deleteMeasures(bool main, bool aux)
        {
            if (!main)
            {
                if (!aux)
                {
                    return;
                }
            }

            // The delete action is built before the device check, but it is only launched when the
            // active device reports a device.
            IActionParameters action = CommunicationServices.getInstance().LaunchDeleteMeasuresAction(true, main, aux);
            if (ControllerServices.getInstance().getActiveDevice().hasDevice())
            {
                CommunicationServices.getInstance().LaunchAction(action);
            }
        }

        private void réinitialiserLeCapteurToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CommunicationServices.getInstance().LaunchAction(CommunicationServices.getInstance().GetAction_ReadState());
        }

        private void menuStripActions_DropDownOpening(object sender, EventArgs e)
        {
            bool isWiji = false;
            bool isBridgeBox = false;
            bool hasAccessPoint;
            bool canNotifyBatteryChange = false;
            bool canUpdateFirmware = false;
            int tmrCnt = 0;
            var logFiles = new List<string>();
            ICDevice activeDevice = ControllerServices.getInstance().getActiveDevice();
            // "isWiji" means a live device: present and not loaded from a file. Every later
            // device-specific flag depends on it.
            if (activeDevice != null && activeDevice.hasDevice() && !activeDevice.isLoadedDevice())
            {
                isWiji = true;
            }

            if (activeDevice != null && activeDevice.hasDevice() && activeDevice.isLoadedDevice())
            {
                var _ = Settings.Instance.HasRemoteConfigConfigured;
            }

            if (isWiji)
            {
                // isBridgeBox is derived only inside this branch, so it can be true only when
                // isWiji is.
                if (DeviceInformations.isBridgeBox(activeDevice.getDeviceId()))
                {
                    isBridgeBox = true;
                }

                if (activeDevice as CDevice != null)
                {
                    // The SMS queue count is read only from a CDevice. It stays 0 otherwise, which
                    // keeps "delete SMS" disabled.
                    tmrCnt = ((CDevice)activeDevice).getSMSInQueueCount();
                }
            }

            if (activeDevice != null)
            {
                logFiles = activeDevice.getLogFiles();
                // The decimal built from 2001 with scale 2 equals 20.01. A revision of 20.02
                // enables battery-change notification, while 20.01 or lower does not.
                canNotifyBatteryChange = activeDevice.getDeviceModel().getDeviceState().FirmwareRevision >
                                         new decimal(2001, 0, 0, false, 2);
                // Firmware upgrade is offered only for a live device whose state yields a non-null
                // upgrade from getFirmwareUpgrade.
                canUpdateFirmware = isWiji && CommunicationServices.getInstance()
                                                                   .getFirmwareUpgrade(activeDevice.getDeviceModel().getDeviceState(), false) !=
                                           null;
            }

            // An access point counts only when it exists and also reports a current state. The
            // same test is used in the File menu.
            hasAccessPoint = CommunicationServices.getInstance().getCurrentAccessPoint() != null &&
                             CommunicationServices.getInstance().getCurrentAccessPoint().GetCurrentAccessPointState() !=
                             null;
            rechargerLétatDuCapteurToolStripMenuItem.Enabled = isWiji | isBridgeBox;
            récupérerLesParamètresToolStripMenuItem.Enabled = isWiji | isBridgeBox;
            récupérerLesmesuresToolStripMenuItem.Enabled = isWiji | isBridgeBox;
            // Frame items need a live device; the measure items above also accept a bridge box,
            // although a bridge box is always live here.
            récupérerLestramesToolStripMenuItem.Enabled = isWiji;
            supprimerLesMesuresToolStripMenuItem.Enabled = isWiji | isBridgeBox;
            supprimerLesTramesToolStripMenuItem.Enabled = isWiji;
            reinitialiserLesTramesMenuItem.Enabled = isWiji;
            miseÀJourDuFirmwareDeLaCentraleGsmToolStripMenuItem.Visible = canUpdateFirmware;
            miseÀJourDuFirmwareDeLaCentraleGsmToolStripMenuItem.Enabled = canUpdateFirmware;
            miseÀJourDuFirmwareDuPointDaccèsToolStripMenuItem.Enabled = hasAccessPoint;
            supprimerLesSMSToolStripMenuItem.Visible = isBridgeBox;
            supprimerLesSMSToolStripMenuItem.Enabled = tmrCnt > 0;
            // The localized format receives the queue count, so the text shows, for example, 3
            // when three messages are queued.
            supprimerLesSMSToolStripMenuItem.Text = string.Format(TranslationManager.Default.t("AvelourMain_Menu_Actions_DeleteSMS2"), tmrCnt);
            auxiliaryFilesToolStripMenuItem.Enabled = isBridgeBox | isWiji;
            viderLaCorbeilleToolStripMenuItem.Visible = isBridgeBox;
            lireUnFichierDeLogToolStripMenuItem.Visible = true;
            lireUnFichierDeLogToolStripMenuItem.Enabled = logFiles != null && logFiles.Count > 0;
            remiseÀZéroDuCapteurréinitialisationToolStripMenuItem.Enabled = isWiji | isBridgeBox;
            // activeDevice cannot be null here, because isBridgeBox is only set when isWiji is true, and
            // isWiji requires a non-null device.
            remiseÀZéroDuCacheToolStripMenuItem.Visible = isBridgeBox && activeDevice.getUiVersion() > 0;
            arrêterLesMesuresToolStripMenuItem.Visible = isBridgeBox && activeDevice.canShowStopButton();
            notifierLeChangementDePileToolStripMenuItem.Visible = isBridgeBox & canNotifyBatteryChange;
            bool configureRemote = Settings.Instance.HasRemoteConfigConfigured;
            configurerUnEquipementADistanceToolStripMenuItem.Visible = configureRemote;
            configurerUnEquipementADistanceToolStripMenuItem.Enabled = configureRemote;
            // Both mode-change items start hidden. They are shown below only for a CDeviceWeb that
            // reports it can make that change.
            upgradeToBlockModeToolStripMenuItem.Visible = false;
            downgradeToTemplateModeToolStripMenuItem.Visible = false;
            
            if (activeDevice is CDeviceWeb cdw)
            {
                upgradeToBlockModeToolStripMenuItem.Visible = cdw.canUpgradeToBlockMode();
                downgradeToTemplateModeToolStripMenuItem.Visible = cdw.canDowngradeToTemplateMode();
            }
            // The null-conditional chain compared with "== true" treats any missing model, state,
            // board or mask list as false. The item then stays hidden.
            if (activeDevice is CDeviceWeb cdev && cdev.getDeviceModel()?.getDeviceId().StartsWith("IJH") == true 
                                      && (cdev.getDeviceModel()?.getDeviceState()?.getBoards()?.getMasks()?.Contains(0xCEB37) == true))
            {
                activate4DIMenuItem.Visible = isBridgeBox | isWiji;
            }
            else
            {
                activate4DIMenuItem.Visible = false;
            }

            // The log submenu is rebuilt from scratch on every opening, so files that have
            // disappeared do not linger.
            if (logFiles != null && logFiles.Count > 0)
            {
                lireUnFichierDeLogToolStripMenuItem.DropDownItems.Clear();
                ToolStripButton button = new ToolStripButton(TranslationManager.Default.t("Base_All"));
                // The logs are in the folder the device's language names. This tag asks for every
                // log at once; the buttons below it carry single files of that folder.
                string logFolder = com.zalrenex.wijilib.Languages.LanguageFactory.instance.getLanguage(activeDevice.getDeviceModel().getDeviceState()).getLogFilesName();
                button.Tag = logFolder + "/*";
                button.Click += readLogFileToolStripButtonMenuItem_Click;
                lireUnFichierDeLogToolStripMenuItem.DropDownItems.Add(button);
                lireUnFichierDeLogToolStripMenuItem.DropDownItems.Add("-");
                foreach (string logFile in logFiles)
                {
                    button = new ToolStripButton(logFile);
                    button.Tag = logFolder + "/" + logFile;
                    button.Click += readLogFileToolStripButtonMenuItem_Click;
                    lireUnFichierDeLogToolStripMenuItem.DropDownItems.Add(button);
                }

                // The empty trailing item is added hidden, after the per-file buttons.
                lireUnFichierDeLogToolStripMenuItem.DropDownItems.Add("").Visible = false;
            }
        }

        private void fichierToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            int accessPointCount = 0;
            bool isConnected = false;
            bool hasCurrentAccessPoint = false;
            ICDevice currentDevice;
            // The File menu's state depends on a present device, whether it is live or loaded from
            // a file.
            if ((currentDevice = ControllerServices.getInstance().getActiveDevice()) != null &&
                currentDevice.hasDevice())
            {
                _ = currentDevice.isLoadedDevice();
                isConnected = true;
            }

            hasCurrentAccessPoint = CommunicationServices.getInstance().getCurrentAccessPoint() != null &&
                                    CommunicationServices.getInstance().getCurrentAccessPoint()
                                                         .GetCurrentAccessPointState() != null;
            // PDF export appears only while the active docked document is a WebView.
            exportToPdfToolStripMenuItem.Visible = _dockPanel.ActiveDocument is WebView;
            // a new configuration is built with the virtual logger builder of the Blocks V7 menu, at its level
            nouvelleConfigurationToolStripMenuItem.Visible = _controller.getExpertMode() > 1;
            int netClientId = -1;
            int netAppId = -1;
            string[] communications = _controller.getCommunications();
            if (communications != null)
            {
                // Each communication serial gets a button in the File menu, tagged with the serial
                // so btnCommunication_Click and validateCommunicationCommands can find it.
                foreach (string sn in communications)
                {
                    ToolStripItem toolStripItem = getToolStripItem(sn);
                    // Any earlier button tagged with this serial is taken out first, so reopening
                    // the menu does not stack duplicates.
                    fichierToolStripMenuItem.DropDownItems.Remove(toolStripItem);
                    toolStripItem = null;
                    if (toolStripItem != null)
                    {
                        toolStripItem.Visible = true;
                    }
                    else
                    {
                        if (DeviceInformations.isBridgeBox(sn))
                        {
                            ToolStripButton button = new ToolStripButton(string.Format(TranslationManager.Default.t("AvelourMain_Menu_File_ConnectGSMBox"), sn));
                            button.Tag = sn;
                            button.Visible = true;
                            button.Click += btnCommunication_Click;
                            // Each bridge-box button is inserted directly after the search item. A
                            // box handled later therefore ends up above one handled earlier.
                            fichierToolStripMenuItem.DropDownItems.Insert(fichierToolStripMenuItem.DropDownItems.IndexOf(rechercherLesCapteursToolStripMenuItem) + 1, button);
                            if (_controller.getExpertMode() > 1)
                            {
                                int clientId = -1;
                                int appId = -1;
                                // Above expert level 1, the label gets the client id of the first
                                // active communication bound to this serial whose state is a
                                // BaseRFState.
                                foreach (WijiCom communication in WijiManager.Instance.getCommunications())
                                {
                                    if (communication.IsActive && communication.getAccessPointSn() == sn && communication.GetCurrentAccessPointState() is BaseRFState state)
                                    {
                                        clientId = state.NetClientID;
                                        appId = state.NetApplicationID;
                                        break;
                                    }
                                }
                                if (clientId >= 0)
                                {
                                    // For client id 12 and application id 3 this appends " (CID
                                    // 12:3)". An application id of 0 or 1 gives just " (CID 12)".
                                    button.Text = button.Text + " (CID " + clientId + ((appId > 1) ? (":" + appId) : "") + ")";
                                }
                            }
                        }

                        // A serial can pass both checks, in which case it gets a bridge-box button
                        // and an access-point button.
                        if (DeviceInformations.isAccessPoint(sn))
                        { 
                            ToolStripButton button = new ToolStripButton(string.Format(TranslationManager.Default.t("AvelourMain_Menu_File_UseAccessPoint"), sn));
                            accessPointCount++;
                            if (_controller.getExpertMode() > 1)
                            {
                                int clientId = -1;
                                int appId = -1;
                                foreach (WijiCom communication in WijiManager.Instance.getCommunications())
                                {
                                    if (communication.IsActive && communication.getAccessPointSn() == sn && communication.GetCurrentAccessPointState() is BaseRFState state)
                                    {
                                        // Unlike the bridge-box case, the ids are also kept in
                                        // netClientId and netAppId, for labelling the search item
                                        // further down.
                                        clientId = (netClientId = state.NetClientID);
                                        appId = (netAppId = state.NetApplicationID);
                                        break;
                                    }
                                }

                                if (clientId >= 0)
                                {
                                    button.Text = button.Text + " (CID " + clientId + ((appId > 1) ? (":" + appId) : "") + ")";
                                }
                            }

                            button.Tag = sn;
                            button.Click += btnCommunication_Click;
                            // Access-point buttons go directly after toolStripMenuItem1, inside
                            // the block that validateCommunicationCommands may hide again.
                            fichierToolStripMenuItem.DropDownItems.Insert(fichierToolStripMenuItem.DropDownItems.IndexOf(toolStripMenuItem1) + 1, button);
                            toolStripSeparator4.Visible = true;
                            button.Visible = true;
                        }
                    }
                }
            }

            // Without an access point in a usable state, searching is disabled, and the text
            // explains why.
            if (!hasCurrentAccessPoint)
            {
                rechercherLesCapteursToolStripMenuItem.Enabled = false;
                rechercherLesCapteursToolStripMenuItem.Text = TranslationManager.Default.t("AvelourMain_Menu_File_Connect") + "(" + TranslationManager.Default.t("AvelourMain_Menu_File_NoAccessPoint") + ")";
            }
            else
            {
                rechercherLesCapteursToolStripMenuItem.Enabled = true;
                rechercherLesCapteursToolStripMenuItem.Text = TranslationManager.Default.t("AvelourMain_Menu_File_Connect");
                // The CID is added to the search item only with exactly one access-point button.
                // The ids kept from the loop then belong to that single access point, and a client
                // id of 0 is not shown.
                if (accessPointCount == 1 && _controller.getExpertMode() > 1 && netClientId > 0)
                {
                    rechercherLesCapteursToolStripMenuItem.Text = rechercherLesCapteursToolStripMenuItem.Text + " (CID " + netClientId + ((netAppId > 1) ? (":" + netAppId) : "") + ")";
                }
            }
            // Runs after the buttons are rebuilt, so stale buttons are hidden and the check marks
            // match the current access point.
            validateCommunicationCommands(communications);
        }

        private void btnCommunication_Click(object sender, EventArgs e)
        {
            string sn;
            ToolStripItem toolStripItem;
            // Only items whose Tag is a string serial are handled. Other senders are ignored.
            if ((toolStripItem = sender as ToolStripItem) != null && (sn = (toolStripItem.Tag as string)) != null)
            { 
                if (DeviceInformations.isBridgeBox(sn))
                {
                    // Same save, recording-test and clear sequence as the device search, so a
                    // refusal at either check cancels the load.
                    if (Settings.Instance.ReplaceVisibleSensorOnLoad)
                    {
                        CDevice firstConnectedDevice = ControllerServices.getInstance().getFirstConnectedDevice();
                        if (firstConnectedDevice != null)
                        {
                            if (!ViewServices.getInstance().SaveIfParamsDifferentsOnBridgeBox(firstConnectedDevice))
                            {
                                return;
                            }

                            if (!ViewServices.getInstance().TestBridgeBoxRecording(firstConnectedDevice, true))
                            {
                                return;
                            }
                        }

                        ControllerServices.getInstance().clearOpenDevices(true);
                    }

                    // The box is loaded by its serial with a "//" prefix.
                    CommunicationServices.getInstance().LoadDevice("//" + sn, true);
                    return;
                }

                // Any serial that is not a bridge box is treated as an access point and becomes
                // the current one.
                CommunicationServices.getInstance().setCurrentAccessPoint(sn);
            }
        }

        private void validateCommunicationCommands(string[] communications)
        {
            WijiCom currentAccessPoint = CommunicationServices.getInstance().getCurrentAccessPoint();
            string currentSn = null;
            // currentSn stays null without an access point in a usable state, and then no
            // access-point button gets a check mark.
            if (currentAccessPoint != null && currentAccessPoint.GetCurrentAccessPointState() != null)
            {
                currentSn = currentAccessPoint.GetCurrentAccessPointState().SerialNumber;
            }

            int firstIndex = -1;
            int lastIndex = -1;
            int enabledAccessPoints = 0;
            for (int i = 0; i < fichierToolStripMenuItem.DropDownItems.Count; i++)
            {
                ToolStripItem toolStripItem = fichierToolStripMenuItem.DropDownItems[i];
                if (toolStripItem == toolStripMenuItem1)
                {
                    firstIndex = i;
                }
                if (toolStripItem == toolStripSeparator4)
                {
                    lastIndex = i;
                }
                // Only ToolStripButtons tagged with a string serial are handled. Fixed menu items
                // and untagged buttons are left alone.
                if (toolStripItem.Tag is string sn && toolStripItem is ToolStripButton)
                {
                    // A serial missing from the current communications, or any serial when there
                    // are none, leaves its button hidden and disabled rather than removed.
                    if (communications == null || Array.IndexOf(communications, sn) < 0)
                    {
                        toolStripItem.Visible = false;
                        toolStripItem.Enabled = false;
                    }
                    else if (DeviceInformations.isAccessPoint(sn))
                    {
                        // Only access-point buttons still enabled are counted. That count decides
                        // whether the block between the markers is hidden below.
                        if (toolStripItem.Enabled)
                        {
                            enabledAccessPoints++;
                        }

                        ((ToolStripButton)toolStripItem).CheckState = ((!(currentSn == sn)) ? CheckState.Unchecked : CheckState.Checked);
                    }
                }
            }
            // This block runs only when both markers were found in order and at most one access
            // point button is enabled. It hides everything after toolStripMenuItem1 up to and
            // including toolStripSeparator4. For example, with firstIndex = 5 and lastIndex = 8, it hides
            // indices 6, 7 and 8. If neither marker is found, both stay -1 and nothing is hidden.
            if (lastIndex > firstIndex && enabledAccessPoints <= 1)
            {
                int index = firstIndex + 1;
                while (index <= lastIndex)
                {
                    ToolStripItem hiddenItem = fichierToolStripMenuItem.DropDownItems[index];
                    hiddenItem.Visible = false;
                    hiddenItem.Enabled = false;
                    index++;
                }
            }
        }

        private ToolStripItem getToolStripItem(string key)
        {
            // Returns the first File-menu item whose Tag equals the key, or null when none
            // matches.
            foreach (ToolStripItem toolStripItem in fichierToolStripMenuItem.DropDownItems)
            {
                // Called on the key, so a null Tag simply fails to match. String.Equals(object)
                // compares the text ordinally and case-sensitively.
                if (key.Equals(toolStripItem.Tag))
                {
                    return toolStripItem;
                }
            }

            return null;
        }

        private OpenFileDialog createOpenFileDialog()
        {
            // The dialog starts in the folder of the running executable and accepts one existing
            // file, with "bin" as the default extension.
            return new OpenFileDialog
            {
                CheckFileExists = true, CheckPathExists = true, DefaultExt = "bin",
                InitialDirectory = Path.GetDirectoryName(Application.ExecutablePath), Multiselect = false
            };
        }

        private void sensorPropertiesToolStrip_Click(object sender, EventArgs e)
        {
            // An unchecked item shows the device properties. A checked item hides the properties
            // window, but only if one is currently visible.
            if (!sensorPropertiesToolStrip.Checked)
            {
                CDeviceState.Instance.getView().showProperties();
                return;
            }
            IDockContent dockContent;

            if ((dockContent = IsWindowVisible(typeof(VDeviceProperties))) != null)
            {
                ((VDeviceProperties)dockContent).Hide();
            }
        }

        private void aProposDuLogicielToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ViewServices.getInstance().GetHelp().showHelp("general");
        }

        private void aideavelourToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ViewServices.getInstance().GetHelp().showHelp(this);
        }

        private void processSelection()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = TranslationManager.Default.t("Base_Filter_Zip");
            openFileDialog.ValidateNames = true;
            openFileDialog.CheckFileExists = true;
            openFileDialog.Multiselect = false;
            openFileDialog.Title = TranslationManager.Default.t("VMain_ImportZip");
            // The zip is loaded on a background thread so the UI stays responsive. As a background
            // thread it does not keep the process alive at exit.
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // Thread.Start passes the chosen path as the object argument that
                // DeviceUtilities.LoadAsZip receives.
                new Thread(DeviceUtilities.LoadAsZip) { IsBackground = true }.Start(openFileDialog.FileName);
            }
        }

        private void importAMeasureFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            processSelection();
        }

        private void recoverFramesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CDevice activeDevice = ControllerServices.getInstance().getActiveDevice();
            if (activeDevice != null && activeDevice.hasDevice())
            {
                // Frames are retrieved for both main and aux, with the last argument false.
                CommunicationServices.getInstance().LaunchAction(CommunicationServices.getInstance().GetAction_RetrieveDataFiles(activeDevice.getDeviceModel(), true, true, false));
            }
        }

        private void deleteFramesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Frames are deleted only after the user answers Yes.
            if (MessageBox.Show(TranslationManager.Default.t("VMain_DeleteFrames_Question"), TranslationManager.Default.t("VMain_DeleteFrames_Title"), MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                CommunicationServices.getInstance().LaunchAction(CommunicationServices.getInstance().LaunchDeleteFramesAction());
            }
        }

        private void configurerLesPortsSériesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ViewServices.getInstance().ConfigureApplication();
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            // The base handler runs first, and the help page is opened only if nothing has handled
            // the request yet. Either way the request is marked handled.
            base.OnHelpRequested(hevent);
            if (!hevent.Handled)
            {
                ViewServices.getInstance().GetHelp().showHelp(this);
            }

            hevent.Handled = true;
        }

        private void diagnosticEtErreursToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ControllerServices.getInstance().GetTroubleShoot().Show();
        }

        private void fermerLePortComToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The Tag set in modeExpertToolStripMenuItem_DropDownOpening selects the mode:
            // non-null starts the background search and reconnects, null cancels it and
            // disconnects.
            if (fermerLePortComToolStripMenuItem.Tag != null)
            {
                FTDICom.StartSearchingWiji(true, Settings.Instance.BackgroundSearchWiji);
            }
            else
            {
                FTDICom.CancelSearching();
                // The wait is bounded. The pre-decrement allows at most 9 sleeps of 300 ms, about
                // 2.7 seconds, before interfaces are disconnected anyway.
                int waitsLeft = 10;
                while (!FTDICom.HasFinishedSearchingWiji() && --waitsLeft > 0)
                {
                    Thread.Sleep(300);
                }
            }

            // Only interfaces whose connection state differs from the target are touched.
            // Already-matching ones, and entries without an interface, are skipped.
            foreach (WijiCom communication in WijiManager.Instance.getCommunications())
            {
                if (communication != null && communication.CommunicationInterface != null &&
                    communication.CommunicationInterface.IsConnected != (fermerLePortComToolStripMenuItem.Tag != null))
                {
                    if (fermerLePortComToolStripMenuItem.Tag != null)
                    {
                        communication.CommunicationInterface.Connect();
                        // After reconnecting, the access point's state is requested again.
                        communication.GetAccessPointState();
                    }
                    else
                    {
                        communication.CommunicationInterface.Disconnect();
                    }
                }
            }
        }
    }
}

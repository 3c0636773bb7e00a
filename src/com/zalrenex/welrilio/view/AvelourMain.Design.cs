/*
 * Menu handlers of the main docking window: they rebuild the Windows menu from the contents of the
 * dock panel, open web views, send device actions through the communication services, and build
 * new virtual logger configurations. Most device handlers start from the active device of the
 * controller services and return without effect when it is null or has no loaded parameters.
 * Configurations leave as an uncompressed zip with a generated update script, as a plain zip of
 * the current parameters, or as a raw .bsz byte file that can be read back into the active web
 * device. The field baseSensSn is shared by the V7 menu, the logger builder and the test-all
 * handler; each advances it and wraps it to zero near 0xffffff.
 */
namespace com.zalrenex.welrilio.view
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using com.zalrenex.welrilio.model;
    using com.zalrenex.wijilib;
    using com.zalrenex.wijilib.config;
    using com.zalrenex.Encryption;
    using C5;
    using WeifenLuo.WinFormsUI.Docking;
    using Localizer;
    using com.zalrenex.welrilio.view.Forms.SpecificControls;
    using com.zalrenex.welrilio.view.Forms;
    
    public partial class AvelourMain : Form, IVApplication, IMessageFilter {
        /// <summary>
        /// Rebuilds the dynamic part of the Windows menu each time it runs: every item after
        /// _miWindowsSeparate is removed, then one item is added for each open document that is not
        /// one of the four fixed window kinds, so items from an earlier call never pile up.
        /// </summary>
        private void OnCheckWindows(object sender, EventArgs e) {
            this.afficherLécranDaccueilToolStripMenuItem.Checked = false;
            this.mesuresAsynchronesToolStripMenuItem.Checked = false;
            this.viewDeviceListToolStripMenuItem.Checked = false;
            bool afterSeparator = false;
            for (int i = 0; i < this.windowsToolStripMenuItem.DropDownItems.Count; i++) {
                ToolStripItem item = this.windowsToolStripMenuItem.DropDownItems[i];
                if (afterSeparator) {
                    // RemoveAt shifts the later items down by one, so i is decremented to look at
                    // the same index again; without it every second stale item would be skipped
                    // and stay in the menu.
                    this.windowsToolStripMenuItem.DropDownItems.RemoveAt(i--);
                } else if (item == this._miWindowsSeparate) {
                    afterSeparator = true;
                }
            }

            // j counts the window items added below, and the separator is shown only when at least
            // one was added.
            int j = 0;
            foreach (IDockContent document in this._dockPanel.Documents) {
                if (document is Forms.VStartWindow) {
                    this.afficherLécranDaccueilToolStripMenuItem.Checked = true;
                } else if (document is Forms.VDeviceProperties) {
                    this.sensorPropertiesToolStrip.Checked = true;
                } else if (document is Forms.SpecificControls.showValues) {
                    this.mesuresAsynchronesToolStripMenuItem.Checked = true;
                } else if (document is Forms.SpecificControls.SavedList) {
                    this.viewDeviceListToolStripMenuItem.Checked = true;
                } else if ((document != null) && (document.DockHandler != null)) {
                    System.Drawing.Image image = (document.DockHandler.Icon == null) ? null : document.DockHandler.Icon.ToBitmap();
                    ToolStripMenuItem windowItem = (ToolStripMenuItem)this.windowsToolStripMenuItem.DropDownItems.Add(document.DockHandler.TabText, image);
                    // The active document is compared both as the content itself and as its
                    // DockHandler, so the item is checked whichever of the two getActiveDocument
                    // returns.
                    if ((document == this.getActiveDocument()) || (document.DockHandler == this.getActiveDocument())) {
                        windowItem.Checked = true;
                    }
                    // The Tag keeps the document so that WindowMenuItem_Click can activate it
                    // later.
                    windowItem.Tag = document;
                    windowItem.Click += new EventHandler(this.WindowMenuItem_Click);
                    j++;
                }
            }
            this._miWindowsSeparate.Visible = j > 0;
            // These assignments replace the flags set in the loop, because IsWindowVisible also
            // searches the panes of the dock windows and not only the tabbed documents.
            this.viewDeviceListToolStripMenuItem.Checked = IsWindowVisible(typeof(Forms.SpecificControls.SavedList)) != null;
            this.mesuresAsynchronesToolStripMenuItem.Checked = IsWindowVisible(typeof(Forms.VAsyncMeasures)) != null;
            IDockContent devProp = IsWindowVisible(typeof(Forms.VDeviceProperties));
            // The properties item is checked only when such a window is found and its Visible flag
            // is set, so a hidden window leaves it unchecked.
            this.sensorPropertiesToolStrip.Checked = (devProp != null) && ((Forms.VDeviceProperties)devProp).Visible;
        }

        /// <summary>
        /// Returns the first content whose type is the given type or derives from it, searching the
        /// tabbed documents first and then the contents of each visible nested pane of every dock
        /// window. It returns null when nothing matches, and any exception during the search is
        /// swallowed and also gives null.
        /// </summary>
        public IDockContent IsWindowVisible(Type type) {
            try {
                foreach (IDockContent document in this._dockPanel.Documents) {
                    if (type.IsAssignableFrom(document.GetType())) {
                        return document;
                    }
                }
                foreach (DockWindow window in this._dockPanel.DockWindows) {
                    foreach (DockPane pane in window.VisibleNestedPanes) {
                        foreach (IDockContent content in pane.Contents) {
                            if (type.IsAssignableFrom(content.GetType())) {
                                return content;
                            }
                        }
                    }
                }
            } catch {
            }
            return null;
        }

        /// <summary>
        /// Activates the document that OnCheckWindows stored in the Tag of the clicked item; a
        /// sender without such a tag does nothing, and exceptions from the activation are
        /// swallowed.
        /// </summary>
        private void WindowMenuItem_Click(object sender, EventArgs e) {
            try {
                ToolStripItem item = sender as ToolStripItem;
                if (item != null) {
                    IDockContent tag = ((ToolStripItem)sender).Tag as IDockContent;
                    if (tag != null) {
                        tag.DockHandler.Activate();
                    }
                }
            } catch {
            }
        }

        private void OnLaunchDebugInfosClick(object sender, EventArgs args) {
            ViewServices.getInstance().ShowDebugFileChanges();
        }

        /// <summary>
        /// Opens a web view titled with the product version on the localized page returned by VHelp
        /// for "avelour".
        /// </summary>
        private void OnAddVersionClick(object sender, EventArgs e) {
            WebView webView = ViewServices.getInstance().CreateWebView();
            webView.setTitle("Avelour " + Application.ProductVersion);
            webView.Url = Forms.VHelp.getLocalizedUrl("avelour", true);
            ShowView(webView);
        }
        
        /// <summary>
        /// Asks every template returned by JsonConfigReader for a null argument to update its
        /// translation files, skipping any template with a null or empty name; the cast requires
        /// each remaining template to be a BlockInfo.
        /// </summary>
        private void refeshJson(object sender, EventArgs e){
          IEnumerable<IBlockInfo> blcks = JsonConfigReader.Instance.getConfigTemplates(null);
          foreach(IBlockInfo bl in blcks){
            if (string.IsNullOrEmpty(bl.name())) continue;
            ((BlockInfo)bl).updateTranslationFiles(null, false, true, true);
          }
        }
        
        /// <summary>
        /// Sends the record action built with false for the id of the active device, only for a
        /// live device rather than a loaded one, with loaded parameters and a visible stop button.
        /// </summary>
        private void StopRecordingOnDevice(object sender, EventArgs e){
          CDevice d = ControllerServices.getInstance().getActiveDevice();
          if ((d != null) && d.hasDevice() && (!d.isLoadedDevice() && ( (d.getDeviceModel().getLoadedParams()!=null) && d.canShowStopButton()))) {
            CommunicationServices.getInstance().LaunchAction(CommunicationServices.getInstance().GetAction_Rec(false, d.getDeviceId()));
          }
        }
        
        private void ReinitializeCalibration(object sender, EventArgs e){
          CDevice d = ControllerServices.getInstance().getActiveDevice();
          // FirmwareRevision is compared as a decimal, so a revision of 10.02 qualifies while
          // 10.01 itself does not.
          if ((d != null) && d.hasDevice() && (!d.isLoadedDevice() && ( (d.getDeviceModel().getLoadedParams()!=null) && (d.getDeviceModel().getDeviceState().FirmwareRevision>(decimal)10.01) ))) {
            CommunicationServices.getInstance().LaunchAction(
              CommunicationServices.getInstance().GetAction_RestoreReadWrite(false));
          }
        }
        
        /// <summary>
        /// Chains two modal dialogs: the remote sensor selector gives a serial number, which is
        /// resolved to a device first through RemoteConfigController.GetDeviceFromSn when that
        /// controller is used, then through getDevice, and the device is then shown in the remote
        /// config page. A cancel, an empty serial, a controller of another type or a device not
        /// found ends the handler silently.
        /// </summary>
        private void OnLaunchRemoteSensorSelectorClick(object sender, EventArgs e){
          SensorSelectorController c = ControllerServices.getInstance().GetGenericPageController("_REMOTE_SENSOR_SELECTOR_") as SensorSelectorController;
          // With a null controller v is null; the using block accepts that, and the
          // null-conditional ShowDialog result is not OK, so nothing is shown.
          using(VGenericPage v= c?.getView()){
            if (v?.ShowDialog()==DialogResult.OK){
              string sensId = c?.SelectedSn;
              if (string.IsNullOrEmpty(sensId)) return;
              ICGenericPageController configControl = ControllerServices.getInstance().GetGenericPageController("_REMOTE_CONFIG_");
              if (!(configControl is IRemoteConfigController)) return;
              // A DevicePasswordCanceledException raised while resolving or showing the device is
              // caught and ends the handler without a message.
              try{
                CDevice d = null;
                if (configControl is RemoteConfigController){d = ((RemoteConfigController)configControl).GetDeviceFromSn(sensId);}
                if (d == null) d = ControllerServices.getInstance().getDevice(sensId,true);
                if (d==null)return;
                ((IRemoteConfigController)configControl).setDevice(d);
                using (VGenericPage v2= configControl.getView()){
                  v2.ShowDialog();
                }
              } catch(DevicePasswordCanceledException){
              }
            }
          }
        }
        
        private void OnLaunchDevDocClick(object sender, EventArgs args) {
            WebView webView = ViewServices.getInstance().CreateWebView();
            webView.setTitle("Dev Doc");
            // Opens the documentation at the root route under Avelour.BaseUrl.
            webView.Url = Avelour.BaseUrl + "#/";
            ShowView(webView);
        }
        
        private void OnStartRemoteClick(object sender, EventArgs args) {
          // Starts the remote program from the directory of the running executable.
          System.Diagnostics.Process.Start(Path.Combine(LocalDirectory.ExecutablePathOnly,"Zalrenex_remote.exe"));
        }
        
        /// <summary>
        /// Exports the configuration of the active device as an uncompressed zip: either its
        /// changed files or the full current parameter set, plus a /tmp/__update.sh entry holding
        /// follow-up commands.
        /// </summary>
        private void saveDiffBtn_Click(object sender, EventArgs e){
          CDevice d = ControllerServices.getInstance().getActiveDevice();
          if ((d != null) && d.hasDevice() && (d.getDeviceModel().getLoadedParams()!=null)) {
            MemoryFile[] c = d.getDeviceModel().changedFiles();
            bool fullDiffFile=true;
            // With no changed files there is nothing to diff, so the user can accept a full config
            // instead or cancel.
            if (c.Length==0){
              if (MessageBox.Show("No changes to save, A new full config will be saved, continue ?","No changes to save",MessageBoxButtons.OKCancel)==DialogResult.Cancel) return;
              c = d.getDeviceModel().getCurrentParams().toFiles();
              fullDiffFile=false;
            } else {
              // Yes keeps the diff, No switches to the full parameter files, and Cancel leaves
              // without saving.
              DialogResult re = MessageBox.Show("Diff file save,\n A diff file will be saved with only changes from the previous config,\n continue ?\n\n if you press 'no', a full new config will be saved","Save Diff",MessageBoxButtons.YesNoCancel);
              if (re==DialogResult.Cancel) return;
              if (re==DialogResult.No){
                c = d.getDeviceModel().getCurrentParams().toFiles();
                fullDiffFile=false;
              }
            }
            SaveFileDialog dialog = new SaveFileDialog {
              AddExtension = true,
              CheckPathExists = true,
              OverwritePrompt = true,
              ValidateNames = true,
              FileName = "m_cfg_" + d.getDeviceId()+".zip",
              Filter = "zip config|*.zip",
              Title = TranslationManager.Default.t("CCalibrate_SaveLoadedSensor_Title")
            };
            if (dialog.ShowDialog() == DialogResult.OK) {
              // Both arrays have one extra slot at index c.Length for the update script; with 3
              // files, indices 0 to 2 hold them and index 3 holds the script.
              string[] files=new string[c.Length+1];
              byte[][] b=new byte[c.Length+1][];
              for(int i=0;i< c.Length;i++){
                files[i] = c[i].getAbsoluteName();
                b[i] = c[i].getContent();
              }
              files[c.Length] = "/tmp/__update.sh";
              // The script slot holds a one-byte array while getCommandsToDoAfterFilesChange runs,
              // and gets the command text once that text is built.
              b[c.Length] = new byte[1];
              string[] cmd = d.getDeviceModel().getCommandsToDoAfterFilesChange(files, b, null, fullDiffFile);
              string cmdSt = "";
              // Commands are joined with CRLF; a null result leaves the script text empty before
              // the rm lines are appended.
              if (cmd!=null) cmdSt=String.Join("\r\n",cmd);
              // A full config appends rm commands for /system, /system.old and /var; a diff
              // appends one rm per file whose new content is null or empty, and those same files
              // are left out of the zip below.
              if (!fullDiffFile){
                cmdSt+="\r\nrm /system/*\r\nrm /system.old/*\r\nrm /var/*\r\n";
              }else{
                for(int j=0;j< c.Length;j++){
                  if ((b[j]==null) || (b[j].Length==0)) cmdSt+="\r\nrm "+files[j];
                }
              }
              b[c.Length] = StringUtilities.string2Bytes(cmdSt);
              using (ICSharpCode.SharpZipLib.Zip.ZipOutputStream o = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(dialog.FileName))) {
                // Level 0, the Stored method and Zip64 off give a plain uncompressed archive;
                // entries with null or empty content are not written.
                o.SetLevel(0);
                o.UseZip64 = ICSharpCode.SharpZipLib.Zip.UseZip64.Off;
                for (int i = 0; i < b.Length; i++) {
                  if ((b[i] != null) && (b[i].Length > 0)) {
                    ICSharpCode.SharpZipLib.Zip.ZipEntry v = new ICSharpCode.SharpZipLib.Zip.ZipEntry(ICSharpCode.SharpZipLib.Zip.ZipEntry.CleanName(files[i])) {
                      DateTime = DateTime.Now,
                      Size = b[i].Length,
                      CompressionMethod = ICSharpCode.SharpZipLib.Zip.CompressionMethod.Stored
                    };
                    o.PutNextEntry(v);
                    o.Write(b[i], 0, b[i].Length);
                    o.CloseEntry();
                  }
                }
                // IsStreamOwner makes Close also close the FileStream created by File.Create.
                o.IsStreamOwner = true;
                o.Close();
              }
              // Opens the folder that holds the saved zip.
              FormsUtilities.OpenWithShell(Path.GetDirectoryName(dialog.FileName));
            }
          }
          
        }
        
        /// <summary>
        /// Lets the user edit the sensor id string of the active device state in a dialog filled
        /// with the current value; the new text is set only on OK, and the prompt warns that a
        /// reload may be needed.
        /// </summary>
        private void sensIdBtn_Click(object sender, EventArgs e){
          CDevice d = ControllerServices.getInstance().getActiveDevice();
          if ((d != null) && d.hasDevice() && (d.getDeviceModel().getLoadedParams()!=null)) {
            VAskConfigName v = new VAskConfigName();
            v.changeToBaseText("change device id","<device sn>+<board0>+<board1>+<board2>+v&<software type>&<software revision>\nboard : <board name>&<board mask>\nYou'll probably have to reload the config to make changes effective", d.getDeviceModel().getDeviceState().getSensorIdString(true));
            if (v.ShowDialog(this)==DialogResult.OK){
              d.getDeviceModel().getDeviceState().setSensorIdString(v.getName());
            }
          }
        }
        
        private void testWeb2Btn_Click(object sender, EventArgs e){
          // Opens a new configuration window for a fixed description string, with origin
          // NEW_CONFIG.
          CDeviceWeb c = new CDeviceWeb("IJM0113-00000000+v&20&2+0054B07");
          c.getDeviceModel().setOrigin(DeviceOrigin.NEW_CONFIG);
          c.ShowView();
        }
        
        private void iJA0101ToolStripMenuItem_Click(object sender, EventArgs e){
          // The IJA0101 is the V3 board logger: its uid comes from the virtual logger catalog.
          CDeviceWeb c = new CDeviceWeb(VirtualLoggerCatalog.BuildFullDescUid(VirtualLoggerCatalog.GetModel("log08v3"), MotherBoardVersion.V3, ModemType.None, null, 0));
          c.getDeviceModel().setOrigin(DeviceOrigin.NEW_CONFIG);
          c.ShowView();
        }
        
        private void OnAddBlockClick(object sender, EventArgs args) {
          // The full description uid comes from the Tag set in OnMenuOpen_V7_Click and the display
          // name from the item text.
          OnAddBlockInList(((ToolStripItem)sender).Tag as string, ((ToolStripItem)sender).Text);
        }
        
        /// <summary>
        /// Creates a new configuration from a description uid: the device is marked loaded now with
        /// origin NEW_CONFIG, its parameters are read from null files, missing base templates are
        /// added, and it opens in editing mode. setIsLoading(false) is called only after ShowView.
        /// A null or empty desc does nothing.
        /// </summary>
        private void OnAddBlockInList(string desc,string name){
          if (string.IsNullOrEmpty(desc)) return;
          IJIDevice d = IJIDevice.createFromDescUid(desc);
          d.setDeviceLoaded(DateTime.Now,null);
          d.setOrigin(DeviceOrigin.NEW_CONFIG);
          CDeviceWeb c = new CDeviceWeb(d);
          c.setDisplayName(name);
          c.getDeviceModel().getCurrentParams().fromFiles(null,null,false);
          c.getTemplatedParams().addMissingBaseTemplates();
          c.setIsEditing(true);
          c.ShowView();c.setIsLoading(false);
        }
        
        private void VirtualLogerMenuItem_Click(object sender, EventArgs e){
          // baseSensSn seeds the builder and grows by one only on OK; it wraps to zero once adding
          // 100 exceeds 0xffffff, so 16777116 wraps because 16777216 is above 16777215.
          using(VVirtualLoggerBuilder v = new VVirtualLoggerBuilder(baseSensSn)){
            if (v.ShowDialog(this)==DialogResult.OK){
              OnAddBlockInList(v.FullDescUid, v.LoggerDisplayName);
              baseSensSn++;
              if (baseSensSn+100>0xffffff) baseSensSn=0;
            }
          }
        }
        
        private void nouvelleConfiguration_Click(object sender, EventArgs e){
          // A new configuration is built from scratch with the virtual logger builder.
          VirtualLogerMenuItem_Click(sender, e);
        }
        
        private void viewConfigurations_Click(object sender, EventArgs e){
          // The saved configurations are listed in the device list.
          ViewServices.getInstance().ShowDeviceList();
        }
        
        private void testAllConfig_Click(object sender, EventArgs e){
          // Every logger of the catalog is built and opened in turn; one that fails is traced and
          // the next one is tried.
          int sn;
          // GetQuickMenuEntries also returns the next serial through sn, and that value becomes
          // baseSensSn after the loop.
          foreach (VirtualLoggerEntry v in VirtualLoggerCatalog.GetQuickMenuEntries(baseSensSn, out sn)) {
            if (v.IsSeparator) continue;
            try {
              OnAddBlockInList(v.FullDescUid, v.DisplayName);
            } catch (Exception ex) {
              Trace.TraceWarning("Test config " + v.DisplayName + " : " + ex.Message);
            }
          }
          baseSensSn = sn;
          if (baseSensSn+100>0xffffff) baseSensSn=0;
        }
        
        private void OnRefreshClick(object sender, EventArgs e) {
          // Calls doUIReplace(null) on the active device only when it is a CDeviceWeb.
          CDeviceWeb c = ControllerServices.getInstance().getActiveDevice() as CDeviceWeb;
          if (c != null) {
            c.doUIReplace(null);
          }
        }
        
        /// <summary>
        /// Writes the parameters of the active web device as a raw .bsz file through the shared
        /// saveWebD dialog; name and content are set before the dialog opens, and without a web
        /// device the dialog is never shown.
        /// </summary>
        private void OnSaveBsonClick(object sender, EventArgs args){
          byte[] content = null;
          saveWebD.AddExtension = true;
          saveWebD.CheckPathExists= true;
          saveWebD.OverwritePrompt=true;
          saveWebD.ValidateNames=true;
          saveWebD.Filter="device config|*.bsz";
          CDeviceWeb osc = ControllerServices.getInstance().getActiveDevice() as CDeviceWeb;
          if (osc != null) {
              saveWebD.FileName= "cfg_"+osc.getDeviceId()+".bsz";
              content = osc.getNParams().toConfigFile().getContent();
          }
          if (content==null) return;
          if (saveWebD.ShowDialog()==DialogResult.OK){
            File.WriteAllBytes(saveWebD.FileName,content);
          }
          
        }
        
        /// <summary>
        /// Reads a .bsz file into the parameters of the active web device under the name /sys.ijsz;
        /// the UI is replaced even when the dialog is cancelled.
        /// </summary>
        private void OnLoadBsonClick(object sender, EventArgs args){
          byte[] content = null;
          CDeviceWeb osc = ControllerServices.getInstance().getActiveDevice() as CDeviceWeb;
          if (osc == null) return;
          loadWebD.Filter="device config|*.bsz";
          if (loadWebD.ShowDialog()==DialogResult.OK){
            content = File.ReadAllBytes(loadWebD.FileName);
          }
          if (content!=null) osc.getNParams().fromConfigFile(new MemoryFile("/sys.ijsz",content));
          osc.doUIReplace(null);
        }
        
        /// <summary>
        /// Rebuilds the V7 blocks menu on every call: Refresh, save and load buttons, the logger
        /// builder entry, then one button per quick menu entry, each with its full description uid
        /// in Tag for OnAddBlockClick.
        /// </summary>
        private void OnMenuOpen_V7_Click(object sender, EventArgs args) {
          blocsV7ToolStripMenuItem.DropDownItems.Clear();
          ToolStripButton tsb = new ToolStripButton {Image = Properties.Resources.dyt,Name="refreshToolStripMenuItem",Size = new Size(152, 22),Text="Refresh" };
          tsb.Click += this.OnRefreshClick;
          blocsV7ToolStripMenuItem.DropDownItems.Add(tsb);
          
          tsb = new ToolStripButton {Image = Properties.Resources.euw,Name="Save bson config",Text="Save bson config" };
          tsb.Click += this.OnSaveBsonClick;
          blocsV7ToolStripMenuItem.DropDownItems.Add(tsb);
          tsb = new ToolStripButton {Image = Properties.Resources.eqz,Name="Load bson config",Text="Load bson config" };
          tsb.Click += this.OnLoadBsonClick;
          blocsV7ToolStripMenuItem.DropDownItems.Add(tsb);
          blocsV7ToolStripMenuItem.DropDownItems.Add("-");

          ToolStripButton v = new ToolStripButton(TranslationManager.Default.t("VVirtualLoggerBuilder_MenuItem"));
          v.Click+=VirtualLogerMenuItem_Click;
          blocsV7ToolStripMenuItem.DropDownItems.Add(v);
          blocsV7ToolStripMenuItem.DropDownItems.Add("-");
          // sn is overwritten through the out parameter, and the next serial it returns becomes
          // the starting point of the next call.
          int sn=baseSensSn;
          foreach (VirtualLoggerEntry e in VirtualLoggerCatalog.GetQuickMenuEntries(baseSensSn, out sn)) {
            if (e.IsSeparator) {
              blocsV7ToolStripMenuItem.DropDownItems.Add("-");
            } else {
              ToolStripButton set = new ToolStripButton(e.DisplayName);
              set.Tag = e.FullDescUid;
              set.Click += OnAddBlockClick;
              blocsV7ToolStripMenuItem.DropDownItems.Add(set);
            }
          }
          baseSensSn = sn;
          if (baseSensSn+100>0xffffff) baseSensSn=0;
          blocsV7ToolStripMenuItem.DropDownItems.Add("").Visible = false;
        }

        /// <summary>
        /// Passes null as the template variant of the active web device.
        /// </summary>
        private void isponible2Btn_Click(object sender, EventArgs e){
          CDevice d = ControllerServices.getInstance().getActiveDevice();
          if (d is CDeviceWeb){
            ((CDeviceWeb)d).updateTemplateVariant(null);
          }
        }
        
        /// <summary>
        /// Sets the variant to "oldv4" when DeviceInformations.isV4 holds for the device id,
        /// otherwise to "old".
        /// </summary>
        private void isponible4Btn_Click(object sender, EventArgs e){
          CDevice d = ControllerServices.getInstance().getActiveDevice();
          if (d is CDeviceWeb){
            ((CDeviceWeb)d).updateTemplateVariant(DeviceInformations.isV4(((CDeviceWeb)d).getDeviceId())?"oldv4":"old");
          }
        }
        
        /// <summary>
        /// Reloads the active document only when it is a WebView.
        /// </summary>
        private void OnReloadWebClick(object sender, EventArgs args) {
          WebView webView = this.getActiveDocument() as WebView;
          if (webView != null) {
            webView.Reload();
          }
        }
        
        /// <summary>
        /// Saves the current parameters of the active device as a zip whose default name joins the
        /// device id and the current time as yyyyMMddHHmmss; the files pass through
        /// CryptoUtilities.GetFilesToWrite with false before being written.
        /// </summary>
        private void OnSaveFileClick(object sender, EventArgs args){
          CDevice device = ControllerServices.getInstance().getActiveDevice();
          if (device != null) {
            SaveFileDialog dialog = new SaveFileDialog {
              AddExtension = true,
              CheckPathExists = true,
              OverwritePrompt = true,
              ValidateNames = true,
              Filter = TranslationManager.Default.t("Base_Filter_Zip"),
              FileName = string.Format("cfg_{0}-{1:yyyyMMddHHmmss}.zip", device.getDeviceId(), DateTime.Now)
            };
            if (dialog.ShowDialog() == DialogResult.OK) {
              string fileName = dialog.FileName;
              MemoryFile[] files = CryptoUtilities.GetFilesToWrite(device.getDeviceModel().getCurrentParams().toFiles(), device.getDeviceModel(), false);
              DeviceUtilities.writeZipContent(fileName, files);
            }
          }
        }
        
        /// <summary>
        /// After a Yes answer, sends the reinit action for the serial of the active device.
        /// </summary>
        private void OnInitializeClick(object sender, EventArgs e) {
          if (MessageBox.Show(this, TranslationManager.Default.t("VMain_InitializeSoft_Confirm_Message"), TranslationManager.Default.t("VMain_Initialize_Confirm_Title"), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes) {
            CommunicationServices.getInstance().LaunchAction(
              CommunicationServices.getInstance().GetAction_Reinit(ControllerServices.getInstance().getActiveDeviceSn()));
          }
        }
        
        private void OnPrintToPdfClick(object sender, EventArgs e) {
          // Prints to PDF only when the active document is a WebView; otherwise nothing happens.
          if (_dockPanel.ActiveDocument is WebView) {
            ((WebView)_dockPanel.ActiveDocument).printToPdf();
          }
        }
        
        private void on4DIClick(object sender, EventArgs e){
          // After a Yes answer, sends the 4DI activation action.
          if (MessageBox.Show(this, TranslationManager.Default.t("VMain_activate4DI_Confirm_Message"), TranslationManager.Default.t("VMain_activate4DI_Confirm_Title"), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes) {
            CommunicationServices.getInstance().LaunchAction(CommunicationServices.getInstance().GetAction_Activate4DI());
          }
        }
        
        
        #region release objects
        /// <summary>
        /// Disposes the designer components when disposing, then the base form; exceptions from the
        /// base dispose are swallowed, so closing the form does not throw from here.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            try {
                base.Dispose(disposing);
            } catch {
            }
        }
        #endregion
    }
}

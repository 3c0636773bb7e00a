/*
 * Handlers for the main window's Edit, tools and debug menus. Most of them fetch the active device
 * from ControllerServices and return at once when there is none. They then either build an action
 * through CommunicationServices and launch it, or show a dialog and write files. The two
 * DropDownOpening handlers rebuild item visibility and the Apply/Copy configuration submenus each
 * time a menu opens, and the buttons they create lead back to configButton_Click and
 * copyConfigButton_Click through their Tag. The save and export handlers share _lastIniSave, so
 * the folder dialog reopens at the folder last accepted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

using WeifenLuo.WinFormsUI.Docking;

using ICSharpCode.SharpZipLib.Zip;


using CefSharp;
using CefSharp.WinForms;

using com.zalrenex.binary;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.objects;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.view.Forms;

using Newtonsoft.Json;

namespace com.zalrenex.welrilio.view
{
	public partial class AvelourMain : System.Windows.Forms.Form, IVApplication, IMessageFilter
    {

		private void miSDCardFirmwareUpdate_Click(object sender, EventArgs e)
		{
			// The firmware update targets the current access point, not the active device, and
			// does nothing unless both the access point and its state exist.
			WijiCom com = CommunicationServices.getInstance().getCurrentAccessPoint();
			if (com == null)
				return;
			if (com.GetCurrentAccessPointState() == null)
				return;
			
			OpenFileDialog fd = createOpenFileDialog();

			String devType = com.GetCurrentAccessPointState().DeviceType;
			// A leading "IJ" is stripped before the type fills the filter placeholder, so a type
			// "IJX" is shown as "X".
			if (devType.StartsWith("IJ"))
				devType = devType.Substring(2);
			// The filter joins two translated entries with "|", the type-specific one first.
			// OpenFileDialog rejects the filter unless each entry is itself a description|pattern
			// pair.
			fd.Filter = string.Format(TranslationManager.Default.t("Base_Filter_Firmware"), devType) + "|" + TranslationManager.Default.t("Base_Filter_FirmwareAll");
			if (DialogResult.OK != fd.ShowDialog(this))
				return;
				
			// The access point is made current in CommunicationManager before the update action is
			// built, and the action is then launched against its serial number.
			CommunicationManager.Instance.setCurrentWijiCom(com);
			IActionParameters ua = CommunicationServices.getInstance().GetAction_UpdateFirmware(new FirmwareInfo(fd.FileName), true);
			CommunicationServices.getInstance().LaunchAction(ua, com.GetCurrentAccessPointState().SerialNumber);
		}
	
		private void onAskGlobalFirmwareUpdate(Object sender, EventArgs a)
		{
			CDevice dev = ControllerServices.getInstance().getActiveDevice();
			if (dev == null)
				return;
			if (!dev.hasDevice())
				return;
			// A firmware update is asked for only when an active device exists and hasDevice() is
			// true; its device state is what gets passed.
			CommunicationServices.getInstance().AskUpdateFirmware(dev.getDeviceModel().getDeviceState(), false);
		}
		
		void OnDeleteSMSMenuClick(Object sender, EventArgs a)
		{
			CDevice dev = ControllerServices.getInstance().getActiveDevice();
			if (dev == null)
				return;
			if (!dev.hasDevice())
				return;
			// The delete-SMS action is launched without a serial number, unlike the SD-card
			// firmware update, which names its access point explicitly.
			CommunicationServices.getInstance().LaunchAction(CommunicationServices.getInstance().GetAction_WijiBoxDeleteSMS(dev));
		}
		
		void OnEmptySMSAndDataMenuClick(Object sender, EventArgs a)
		{
			CDevice dev = ControllerServices.getInstance().getActiveDevice();
			if (dev == null)
				return;
			if (!dev.hasDevice())
				return;
			CommunicationServices.getInstance().LaunchAction(CommunicationServices.getInstance().GetAction_WijiBoxEmptySMSAndData(dev));
		}
		
		private void readLogFileToolStripButtonMenuItem_Click(object sender, EventArgs e)
		{
			// The file to read comes from the clicked item's Tag. A sender that is not a
			// ToolStripItem, or whose Tag is not a string, does nothing.
			String grp = null;
			ToolStripItem tsi = sender as ToolStripItem;
			if (tsi != null)
			{
				grp = (tsi.Tag as string);
			}
			if (grp == null) return;
			
			String fn = (sender as ToolStripItem).Tag as String;
			
			IActionParameters ua = CommunicationServices.getInstance().GetAction_ReadFiles(new String[] {fn});
			ua.setName("ReadFile");

			// The controller is registered as a state-change listener before LaunchAction, so it
			// is already in place when the read starts.
			CommunicationManager.Instance.addStateChangeListener(_controller);
			
			CommunicationServices.getInstance().LaunchAction(ua);
		}

		public void showMessage(string p, String title)
		{
		    // This may be called from any thread. Off the UI thread it re-posts itself with
		    // BeginInvoke and returns at once, so the caller does not wait for the box.
		    if (this.InvokeRequired)
		    {
		        this.BeginInvoke(new Act<string, string>(showMessage), p, title);
		    }
		    else
		    {
				VInfos.Show(p, title);
		    }
		}
		
		private void Menu_ViewLayout_Click(object sender, EventArgs e)
		{
			resetViewLayout();
		}

		private void resetViewLayout()
		{
			// Every window still shown goes back to its own default place in the dock panel.
			foreach (IDockContent content in new List<IDockContent>(_dockPanel.Contents))
			{
				// The loop walks a copy of Contents, so setting DockState never enumerates the
				// live collection. Only MyDockContent has a DefaultDockState, and Hidden or
				// Unknown windows are skipped so they stay out of view.
				MyDockContent dockContent = content as MyDockContent;
				if (dockContent != null && dockContent.DockState != DockState.Hidden && dockContent.DockState != DockState.Unknown)
					dockContent.DockState = dockContent.DefaultDockState;
			}
		}

		private void OpenHelp(object sender, EventArgs e)
		{
			// Help reopens the start window as a document tab in the dock panel.
			ViewServices.getInstance().GetStartWindow().Show(_dockPanel, DockState.Document);
		}
		
		private void OpenConfigFolder(object sender, EventArgs e)
		{
			FormsUtilities.OpenWithShell(LocalDirectory.getApplicationDataPath());
		}
		
		private void initAvelour(object sender, EventArgs e)
		{
			DialogResult rep = MessageBox.Show(this, TranslationManager.Default.t("VMain_Initialize_Confirm_Message"),
			                                   TranslationManager.Default.t("VMain_Initialize_Confirm_Title"),
			                                   MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
			if (rep == DialogResult.Yes)
			{
				// The format command for the active serial is built first. A certificate delete is
				// appended as a composite when the device supports certificates, and also when no
				// device or model is known.
				IActionParameters formatCommand = CommunicationServices.getInstance().GetAction_Format(true, ControllerServices.getInstance().getActiveDeviceSn(), true);
				CDevice dev = ControllerServices.getInstance().getActiveDevice();
				if (dev != null && dev.getDeviceModel() != null)
				{
					IJIDeviceState d = dev.getDeviceModel().getDeviceState();
					if (DeviceInformations.supportsCertificates(dev.getDeviceId(), d))
					{
						IActionParameters crc = new CertificateAction(CertificateAction.CertificateOperation.DeleteCertificate);
						// The certificate step does not retrieve state itself; retrieval is set
						// once on the final command after composition.
						crc.setRetreiveState(false);
						formatCommand = new CompositeActionParameters(formatCommand, crc);
					}
				}
                else
                {
					IActionParameters crc = new CertificateAction(CertificateAction.CertificateOperation.DeleteCertificate);
					crc.setRetreiveState(false);
					formatCommand = new CompositeActionParameters(formatCommand, crc);
                }
				formatCommand.setRetreiveState(true);
				CommunicationServices.getInstance().LaunchAction(formatCommand);
				// Web devices get their template variant reset: v4 IDs get "oldv4", all others
				// "old".
				if (dev is CDeviceWeb)
				{
					((CDeviceWeb)dev).updateTemplateVariant(DeviceInformations.isV4(((CDeviceWeb)dev).getDeviceId()) ? "oldv4" : "old");
				}
				// After launch, the stored password and encryption parameters of the active device
				// are removed and its view is hidden. The null-conditional calls let this run even
				// with no active device.
				DevicePasswordManager.RemovePassword(ControllerServices.getInstance().getActiveDeviceSn());
				ControllerServices.getInstance().getActiveDevice()?.getDeviceModel()?.RemoveAllEncryptionParameters();
				dev?.HideView();
			}
		}
		
		private void SaveAvelourConfig(object sender, EventArgs e)
		{
			CDevice dev = ControllerServices.getInstance().getActiveDevice();
			if (dev == null)
				return;
			FolderBrowserDialog fd = new FolderBrowserDialog();
			fd.ShowNewFolderButton = true;
			fd.SelectedPath = LocalDirectory.getApplicationDataPath();
			// A folder chosen earlier in this session takes priority over the application data
			// path.
			if (_lastIniSave != null)
				fd.SelectedPath = _lastIniSave;
			if (fd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
				return;
			_lastIniSave = fd.SelectedPath;

			// The answer is inverted: Yes makes saveFiles false, so saveIniFiles receives true; No
			// makes it receive false.
			bool saveFiles = (MessageBox.Show("Do you want to save the files from the current configuration ?" + "\n" +
			                                  "If you answer 'no', files retrieved on the sensors will be saved",
			                                  "Save current configuration",
			                                  MessageBoxButtons.YesNo) == DialogResult.No);
			dev.getDeviceModel().saveIniFiles(_lastIniSave, !saveFiles, true);
			// The chosen folder is opened in the shell so the user sees the written files.
			FormsUtilities.OpenWithShell(_lastIniSave);
		}
		

		void viewMeasuresAsyncMenu_Click(object sender, EventArgs e)
		{
			// The item's Checked state before the click decides the action: unchecked shows the
			// asynchronous measures view, checked hides it.
			if (!mesuresAsynchronesToolStripMenuItem.Checked)
    		{
				ShowView(ViewServices.getInstance().GetAsyncMeasures());
    		}
    		else
    		{
				ViewServices.getInstance().HideAsyncMeasures();
    		}
		}
		
		private void initAvelourCache(object sender, EventArgs e)
		{
			DialogResult rep = MessageBox.Show(this, TranslationManager.Default.t("VMain_ClearCache_Confirm_Message"),
			                                   TranslationManager.Default.t("VMain_ClearCache_Confirm_Title"),
			                                   MessageBoxButtons.YesNo, MessageBoxIcon.Information);
			if (rep == DialogResult.Yes)
			{
				CDevice dev = ControllerServices.getInstance().getActiveDevice();
				// The do/while(false) block lets break skip the action when there is no device or
				// the UI version is 0 or below.
				do
				{
					if (dev == null)
						break;
					if (dev.getDeviceModel().getUiVersion() <= 0)
						break;
					// Crontab indexes are collected from the loaded parameter files. For example,
					// "/system/crontab3" adds 3 to crontabs and "/system/_crontab7" adds 7 to
					// crontabsvar.
					MemoryFile[] mem = dev.getDeviceModel().getLoadedParams().toFiles();
					List<int> crontabs = new List<int>();
					List<int> crontabsvar = new List<int>();
					foreach (MemoryFile mf in mem)
					{
                        if(mf.getAbsoluteName() == null)
                            continue;
                        // Both prefix tests ignore case, so "/SYSTEM/_CRONTAB1" counts as well.
                        if(mf.getAbsoluteName().StartsWith("/system/_crontab",StringComparison.InvariantCultureIgnoreCase))
                        {
                            // A null result means no index could be read after the prefix, and the
                            // file is skipped.
                            int? k = StringUtilities.getIntValue(mf.getAbsoluteName(), "/system/_crontab".Length, 100);
                            if(k != null)
                                crontabsvar.Add(k.Value);
                            continue;
                        }
						if (!mf.getAbsoluteName().StartsWith("/system/crontab",
						                                     StringComparison.InvariantCultureIgnoreCase))
							continue;
						// A name equal to the bare prefix carries no index and is skipped.
						if (mf.getAbsoluteName().Length <= "/system/crontab".Length)
							continue;
						int? i = 
							StringUtilities.getIntValue(mf.getAbsoluteName(),
							                            "/system/crontab".Length,
							                            100);
						if (i == null)
							continue;
						crontabs.Add(i.Value);
					}
					// Both lists go into a single InitVar action, even when one or both are empty.
					CommunicationServices.getInstance().LaunchAction(new InitVar(crontabs.ToArray(),crontabsvar.ToArray()));
				} while(false);
			}
		}

		/// <summary>
		/// Redirects mouse-wheel messages to the control under the cursor instead of the focused
		/// one; returning true stops the original message from being dispatched. Windows only: Mono
		/// has no user32 WindowFromPoint (the wheel threw EntryPointNotFoundException and closed the
		/// program), its SendMessage stand-in does nothing and its wheel LParam is not in screen
		/// coordinates, so there the wheel stays with the focused control.
		/// </summary>
		public bool PreFilterMessage(ref Message m)
		{
			if (m.Msg == 0x20A /*WM_MOUSEWHEEL*/ && Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				// WM_MOUSEWHEEL carries screen coordinates in LParam: low 16 bits are X, the next 16
				// Y, each signed (negative on a monitor left of or above the main one); read as 64 bits,
				// a 64-bit process's LParam never overflows. Example: LParam 0x012C00C8 gives X=200, Y=300.
				IntPtr mouseWhere = WindowFromPoint(new System.Drawing.Point((short)m.LParam.ToInt64(), (short)(m.LParam.ToInt64() >> 16)));
				// The message is redirected only when the window under the cursor differs from the
				// message's own window and belongs to a WinForms control in this process;
				// otherwise false lets normal dispatch continue.
				if (mouseWhere != IntPtr.Zero && mouseWhere != m.HWnd && System.Windows.Forms.Control.FromHandle(mouseWhere) != null)
				{
					// SendMessage is synchronous, so the target control handles the wheel before
					// true suppresses the original message.
					SendMessage(mouseWhere, m.Msg, m.WParam, m.LParam);
					return true;
				}
			}
			return false;
		}


		void exportJsonConfigButton_Click(object sender, EventArgs e)
		{
			CDevice dev = ControllerServices.getInstance().getActiveDevice();
			if (dev == null)
				return;
			// The export file is named after the sensor ID string with ".json" appended.
			String s = dev.getDeviceModel().getDeviceState().getSensorIdString() + ".json";

			FolderBrowserDialog fd = new FolderBrowserDialog();
			fd.ShowNewFolderButton = true;
			fd.SelectedPath = LocalDirectory.getApplicationDataPath();
			if (_lastIniSave != null)
				fd.SelectedPath = _lastIniSave;
			if (fd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
				return;
			_lastIniSave = fd.SelectedPath;

			// The current parameters are serialized with Json.NET and written as UTF-8 without a
			// byte-order mark. WriteAllBytes replaces any file of the same name.
			IDictionary<string,object> cfg = dev.getDeviceModel().getCurrentParams().toDictionary();
			String json = JsonConvert.SerializeObject(cfg);
			File.WriteAllBytes(Path.Combine(fd.SelectedPath, s), Encoding.UTF8.GetBytes(json));
			
			FormsUtilities.OpenWithShell(fd.SelectedPath);
		}
		
		void makeTemplateButton_Click(object sender, EventArgs e)
		{
			CDevice dev = ControllerServices.getInstance().getActiveDevice();
			if (dev == null)
				return;
			do
			{
 				// The name dialog is created on first use and kept in _askTemplateName for later
 				// calls; cancelling it ends the handler.
 				if (_askTemplateName == null)
					_askTemplateName = new VAskTemplateName();
				if (DialogResult.OK != _askTemplateName.ShowDialog(this))
					return;
				string name = _askTemplateName.getTemplateName();
				bool asDefault = _askTemplateName.isDefaultTemplate();
				
				// Name = sensor ID + "+#" + template name + extension, with ".ijfz" for the
				// default template and ".ijcz" otherwise. ID "S1", name "lab" and default give
				// "S1+#lab.ijfz".
				string tn = dev.getDeviceModel().getDeviceState().getSensorIdString() + "+#" + name + (asDefault?".ijfz":".ijcz");
	
				string path = Path.Combine(LocalDirectory.getApplicationDataPath(),"userTemplates");
				if (!System.IO.Directory.Exists(path))
				{
					System.IO.Directory.CreateDirectory(path);
				}
				if (asDefault)
				{
					try
					{
						// Each existing .ijfz of this sensor is renamed to .ijcz before the new
						// default is written: dropping the last four characters keeps the dot, so
						// "S1+#a.ijfz" becomes "S1+#a.ijcz".
						foreach(string fn in Directory.GetFiles(path, dev.getDeviceModel().getDeviceState().getSensorIdString()+"*.ijfz"))
						{
							string ns = fn.Substring(0,fn.Length-4)+"ijcz";
							File.Move(fn, ns);
						}
					} catch {} // Ignore des erreurs
				}

				// The archive uses compression level 5 with Zip64 off. File.Create replaces a
				// template of the same name.
				ZipOutputStream s = new ZipOutputStream(File.Create(Path.Combine(path, tn)));
				s.SetLevel(5);
				s.UseZip64 = UseZip64.Off;
				MemoryFile[] mmr = dev.getDeviceModel().getCurrentParams().toFiles();
				for (int i = 0; i < mmr.Length; i++)
				{
					// Files with null or empty content are left out of the archive.
					if (mmr[i].getContent() != null && mmr[i].getContent().Length > 0)
					{
						// CleanName removes drive letters and leading slashes, so absolute
						// parameter paths become relative entry names.
						ZipEntry ent = new ZipEntry(ZipEntry.CleanName(mmr[i].getAbsoluteName()));
						ent.DateTime = DateTime.Now;
						ent.Size = mmr[i].getContent().Length;
						
						s.PutNextEntry(ent);
						s.Write(mmr[i].getContent(), 0, mmr[i].getContent().Length);
						s.CloseEntry();
					}
				}
				// IsStreamOwner makes Close also close the underlying FileStream.
				s.IsStreamOwner = true;
				s.Close();
				FormsUtilities.OpenWithShell(path);
			} while (false);
		}
		
		void configButton_Click(object sender, EventArgs e)
		{
			CDevice dev = ControllerServices.getInstance().getActiveDevice();
			if (dev == null)
				return;
			if (sender is ToolStripItem && (sender as ToolStripItem).Tag is String)
			{
				// The Tag holds the configuration value that miEdit_DropDownOpening stored when it
				// built the Apply submenu.
				String cn = (sender as ToolStripItem).Tag as String;
				dev.ConfigureWithDefaultParameters(cn);
			}
		}
		
		private void retrieveMeasuresButton_Click(object sender, EventArgs e)
		{
			retrieveMeasures(false, true);
		}
		
		private void deleteMeasuresButton_Click(object sender, EventArgs e)
		{
			deleteMeasures(false, true);
		}

		private void simpleWaitingTestToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ViewServices.getInstance().GetSimpleWaitingBox().VShow(true);
		}

		private void miEditMenu_DropDownOpening(object sender, EventArgs e)
		{
			// Progress windows are offered only to expert users, and refresh only when the active
			// document is a WebView.
			showProgressWindowsToolStripMenuItem.Visible = _controller != null && _controller.isExpert();
			refreshToolStripMenuItem1.Visible = getActiveDocument() is WebView;
			
		}

		private void miEdit_DropDownOpening(object sender, EventArgs e)
		{
			CDevice dev = ControllerServices.getInstance().getActiveDevice();
			miSaveConfiguration.Enabled = (dev != null);
			exporterLaConfigurationEnZipToolStripMenuItem.Enabled = (dev != null);
			// Edit is shown only for a device whose editing is available and that either cannot
			// edit or was loaded.
			miSepEdit.Visible = editerToolStripMenuItem.Visible = (dev != null) && ((!dev.canEdit()) || dev.isLoadedDevice()) && dev.isEditAvailable();
			miApplyConfiguration.Enabled = false;
			miCopyConfiguration.Visible = false;
			if (dev != null)
			{
				if (dev.hasDevice())
				{
					// The Apply submenu is rebuilt on every opening: each key becomes the label
					// and each value the Tag read by configButton_Click.
					IDictionary<string, string> cvs = dev.retrieveDefaultConfigurations(false);
					if (cvs != null)
					{
						if (cvs.Count > 0)
						{
							miApplyConfiguration.Enabled = true;
							miApplyConfiguration.DropDownItems.Clear();
							foreach (var v in cvs)
							{
								ToolStripButton tsb = new ToolStripButton(v.Key);
								tsb.Tag = v.Value;
								tsb.Click += configButton_Click;
								miApplyConfiguration.DropDownItems.Add(tsb);
							}
							miApplyConfiguration.DropDownItems.Add("").Visible = false;
						}
					}
				}
				// Copy targets are open device documents, other than the active one, that have a
				// device, were not loaded, and that the active device's templated parameters can
				// be applied to.
				TemplatedParamsInfos cfgi = new TemplatedParamsInfos(dev.getDeviceModel().getCurrentParams().getTemplatedParams());
				miCopyConfiguration.Visible = true;
				miCopyConfiguration.Enabled = false;
				miCopyConfiguration.DropDownItems.Clear();
				foreach (IDockContent content in _dockPanel.Documents)
				{
					if (content is IVDevice)
					{
						CDevice dvc = ((IVDevice)content).getController();
						if (dvc != null && content.DockHandler != null)
						{
							if (dvc.hasDevice() && dvc != dev && (!dvc.isLoadedDevice()) && cfgi != null && cfgi.canApplyTo(dvc.getDeviceModel()))
							{
								ToolStripButton tsb = new ToolStripButton(content.DockHandler.TabText);
								System.Drawing.Image imgV = null;
								if (content.DockHandler.Icon != null)
									imgV = content.DockHandler.Icon.ToBitmap();
								tsb.Image = imgV;
								// The Tag holds the dock content itself, which
								// copyConfigButton_Click reads back as an IVDevice.
								tsb.Tag = content;
								tsb.Click += copyConfigButton_Click;
								miCopyConfiguration.DropDownItems.Add(tsb);
							}
						}
					}
				}
				// Copy stays disabled unless at least one target was added.
				if (miCopyConfiguration.DropDownItems.Count > 0)
				{
					miCopyConfiguration.DropDownItems.Add("").Visible = false;
					miApplyConfiguration.DropDownItems.Add("").Visible = false;
					miCopyConfiguration.Enabled = true;
				}
			}
		}

		void copyConfigButton_Click(object sender, EventArgs e)
		{
			ToolStripButton tsd = sender as ToolStripButton;
			if (tsd != null)
			{
				IVDevice content = (sender as ToolStripButton).Tag as IVDevice;
				if (content != null)
				{
					CDevice dev = ControllerServices.getInstance().getActiveDevice();
					if (content.getController() != null)
					{
						(content.getController().getDeviceModel().getCurrentParams()).clearConfiguration(false);
						// The target's configuration is cleared, then rebuilt from the active
						// device's current parameters with an empty file list. Its parameter view
						// is refreshed and, when it is a Form, the form is activated.
						content.getController().getDeviceModel().getCurrentParams().fromFiles(new List<MemoryFile>(), dev.getDeviceModel().getCurrentParams(), false);
						content.getController().refreshParamsView();
						if (content is Form)
						{
							((Form)content).Activate();
						}
                    }
				}
			}
		}

		void openCalibrationFileMenuItem_Click(object sender, EventArgs e)
		{
			ViewServices.getInstance().OpenCalibrationFile();
		}

		void viewEditMeasuresButton_Click(object sender, EventArgs e)
		{
			// A graph is requested with null arguments, and its controller's configured graph is
			// what gets shown.
			ShowView(ViewServices.getInstance().GetGraph(null, null).getController().GetConfiguredGraph());
		}
		
		void vwebMenuItem_Click(object sender, EventArgs e)
		{
			String tg = null;
			do
			{
				// The sender is matched against each debug item in turn; a sender matching none
				// leaves tg null.
				if (sender == vwebCacheMenuItem)
				{
					tg = "about:cache?storage=&context=";
					break;
				}
				if (sender == vwebConfigMenuItem)
				{
					tg = "about:config";
					break;
				}
				if (sender == vwebMemoryMenuItem)
				{
					tg = "about:memory";
					break;
				}
				if (sender == vwebDebugMenuItem)
				{
					tg = "about:debugging";
					break;
				}
			} while(false);
			ShowView(new VWeb(tg));
		}

		void viewDebugValuesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ViewServices.getInstance().ShowDebugValues();
		}
		
		void viewDeviceListToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!viewDeviceListToolStripMenuItem.Checked)
			{
				ViewServices.getInstance().ShowDeviceList();
			}
			else
			{
				// Hiding reuses the view returned by ShowDeviceList rather than a stored
				// reference.
				ViewServices.getInstance().GetApplication().HideView(ViewServices.getInstance().ShowDeviceList());
			}
		}
		
		void editToggleMenuItem_Click(object sender, EventArgs e)
		{
			CDevice dev = ControllerServices.getInstance().getActiveDevice();
			if (dev == null)
				return;
			if (!dev.isEditAvailable())
				return;
			// When leaving edit mode with changed parameters, the user is offered a save of the
			// device state to an .iau file named after the device ID plus a " yyyy-MM-dd HHmmss"
			// timestamp. Cancelling the save does not keep the device in edit mode.
			bool wasEditing = dev.isEditing();
			if (wasEditing)
			{
				IJIDevice dm = ControllerServices.getInstance().getActiveDevice().getDeviceModel();
				if ((dm != null) && (dm.hasParametersChanged()))
				{
					SaveFileDialog d = new SaveFileDialog();
					d.AddExtension = true;
					d.CheckPathExists = true;
					d.OverwritePrompt = true;
					d.ValidateNames = true;
					d.FileName = dm.getDeviceId() + DateTime.Now.ToString(" yyyy-MM-dd HHmmss") + ".iau";
					d.Filter = TranslationManager.Default.t("Base_Filter_IAU");
					d.Title = TranslationManager.Default.t("VMain_SaveSensorState");
					d.InitialDirectory = LocalDirectory.getApplicationDataPath();
					if (d.ShowDialog() == DialogResult.OK)
					{
						DeviceUtilities.WriteDevice(dm, d.FileName);
					}
				}
			}
			// The edit state is toggled whatever the outcome of the save dialog.
			dev.setIsEditing(!dev.isEditing());
		}
		
		void importDevToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Import runs the same template creation as the template button.
			makeTemplateButton_Click(sender, e);
		}
		
		void reloadConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}
		
		void refreshToolStripMenuItem1_Click(object sender, EventArgs e)
		{
		}
    }
}

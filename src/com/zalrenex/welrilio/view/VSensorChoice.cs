/*
 * A modal Windows Forms dialog that lists the sensors heard by the current communication link and
 * hands the chosen sensor name back to the caller. A caller on any thread calls ChooseSensor,
 * which moves itself onto the UI thread and blocks in ShowDialog until Ok or Cancel hides the
 * form. The Ok and Cancel handlers leave their result in _choice. setList refreshes the rows from
 * the current link and can be called from other threads. It filters by device type unless the
 * controller turns filtering off, and it derives the shown signal level and ping interval from the
 * link's timestamps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.wijilib;
using Localizer;

namespace com.zalrenex.welrilio.view {
    /// <summary>
    /// Dialog that lists the sensors heard by the current link and returns the name the user picks,
    /// or null on cancel.
    /// </summary>
    public class VSensorChoice : Form, IVSensorChoice {

        public delegate string ChooseSensorDelegate();

        public VSensorChoice() {
            InitializeComponent();
            // InitializeComponent leaves the localizer's ResourceManager null, so it is attached
            // here, after the designer code has run.
            localizer1.ResourceManager = TranslationManager.Default;
            vSensorList1.SensorTooltip = TranslationManager.Default.t("VSensorChoice_Sensors_Tooltip");
            // These settings override the designer's FixedToolWindow and ControlBox = false, so
            // the dialog can be resized and has a close box.
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.ControlBox = true;
            this.MaximizeBox = true;
            this.MinimizeBox = false;

            vSensorList1.AutoSort = true;
        }

        /// <summary>
        /// Guards the list control in both setList and AddSensorToList. Monitor locks are
        /// reentrant, so AddSensorToList called from inside setList on the same thread does not
        /// block.
        /// </summary>
        object _locksetlistObject = new object();

        /// <summary>
        /// Returns the picked sensor name, or null on cancel, when disposed, or when the form was
        /// already visible.
        /// </summary>
        public String ChooseSensor() {
            // Cleared first so a result left over from an earlier call is never returned.
            _choice = null;
            if (!this.Visible) {
                if ((this.IsDisposed))
                    return _choice;
                // Called from a worker thread, the call re-enters itself on the UI thread and
                // blocks until the dialog closes.
                if (this.InvokeRequired) {
                    this._choice = (string)this.Invoke(new Fun<string>(this.ChooseSensor));
                    return _choice;
                }
                // Blocks until Ok or Cancel hides the form; _choice is set by those handlers.
                this.ShowDialog();
            }

            return _choice;
        }

        /// <summary>
        /// Written by the Ok and Cancel handlers, then read once ShowDialog returns or the invoked
        /// call completes.
        /// </summary>
        private string _choice;

        private TempCommunicationTests _tests = new TempCommunicationTests(null);
        

        /// <summary>
        /// Set through setController and may stay null, in which case setList applies the
        /// device-type filter.
        /// </summary>
        private ICSensorChoice _controller;

        /// <summary>
        /// Quand l'utilisateur clique sur ok, on remplit le choix avec le capteur sélectionné.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _btnOk_Click(object sender, EventArgs e) {
            String s = vSensorList1.getSelectedSensor();
            _choice = s;
            // An empty or null selection leaves the dialog open so the user must pick or cancel.
            if (_choice != null && _choice.Length > 0) {
                // Clearing the owner before hiding lets the main application window be brought
                // back to the front.
                this.Owner = null;
                this.Hide();
                
                ViewServices.getInstance().GetApplication().showOnTop();
            }
        }

        /// <summary>
        /// Quand l'utilisateur clique sur cancel, on renvoie un null et on masque la fenêtre.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _btnCancel_Click(object sender, EventArgs e) {
            // Unlike Ok, Cancel always closes the dialog, whether or not a row is selected.
            _choice = null;
            this.Owner = null;
            this.Hide();
            
            ViewServices.getInstance().GetApplication().showOnTop();
        }

        /// <summary>
        /// Only a double click on an actual row counts as Ok; clicks on empty space are ignored.
        /// </summary>
        private void VSensorList_MouseDoubleClick(object sender, MouseEventArgs e) {
            // GetItemAt returns null when the point is not on any row.
            ListViewItem info = vSensorList1.GetItemAt(e.X, e.Y);
            if (info != null) {
                _btnOk_Click(sender, e);
            }
        }

        public void setList(List<String> sensorList, bool clear) {
            // Posted asynchronously through the main form, so the caller does not wait for the
            // list to refresh.
            if (this.InvokeRequired) {
                // The reposted call runs on the UI thread, where InvokeRequired is false, so it
                // falls through to the body below.
                ViewServices.getMainForm().BeginInvoke(new Act<List<String>, bool>(this.setList), sensorList, clear);
                return;
            }
            lock (_locksetlistObject) {
                // Ok is enabled from the count of the passed list, but the rows are read from the
                // current link, so the two can differ.
                _btnOk.Enabled = sensorList.Count != 0;
                vSensorList1.BeginUpdate();
                try {
                    // When clear is false, the existing rows are kept and this link's sensors are
                    // added to them.
                    if (clear)
                        vSensorList1.ClearList();
                    // With no current link, the list is left as it is after the optional clear.
                    if (CommunicationManager.Instance.getCurrentWijiCom() != null) {
                        List<ISensorLinkInfo> sensors = CommunicationManager.Instance.getCurrentWijiCom().GetSensorLinkInfos();
                        for (int i = 0; i < sensors.Count; i++) {
                            ISensorLinkInfo iSensorLinkInfo = sensors[i];
                            if (iSensorLinkInfo != null) {
                                // Each sensor is wrapped on its own, so one entry that throws does
                                // not stop the rest from being listed.
                                try {
                                    // With no controller, or when the controller asks for
                                    // filtering, only bridge boxes, level sensors, data loggers
                                    // and stand-alone overflow devices are kept; access points are
                                    // always skipped.
                                    if (_controller == null || _controller.getFilterSensors()) {
                                        if (DeviceInformations.isAccessPoint(iSensorLinkInfo.SensorName)
                                            || (!DeviceInformations.isBridgeBox(iSensorLinkInfo.SensorName)
                                            && !DeviceInformations.isLevelSensor(iSensorLinkInfo.SensorName)
                                            && !DeviceInformations.isDataLogger(iSensorLinkInfo.SensorName)
                                            && !DeviceInformations.isStandAloneOverflow(iSensorLinkInfo.SensorName))) {
                                            continue;
                                        }
                                    }
                                    // Starts from the link's last measured level and is only
                                    // replaced when the sensor has gone quiet.
                                    float level = iSensorLinkInfo.DBM;
                                    // A sensor not heard for 30 s or more is shown at -200 dBm.
                                    // Example: last seen at tick 100000, now 131000, gives -200.
                                    if (System.Environment.TickCount >= iSensorLinkInfo.LastSeenInt + 30000) {
                                        level = -200;
                                    }
                                    int pingTime = 0;
                                    // Zero means never seen, so the interval is computed only when
                                    // both timestamps exist. Example: 52300 - 40100 = 12200 ms
                                    // rounds to 12 s.
                                    if (iSensorLinkInfo.LastSeenInt != 0 && iSensorLinkInfo.PreviousLastSeenInt != 0) {
                                        pingTime = (int)Math.Round((iSensorLinkInfo.LastSeenInt - iSensorLinkInfo.PreviousLastSeenInt) / 1000.0);
                                    }
                                    // The level, last-seen time and interval computed above are
                                    // passed per sensor; the name is the key shown in the list.
                                    AddSensorToList(iSensorLinkInfo.SensorName, level, iSensorLinkInfo.LastSeen, pingTime);
                                } catch (Exception e) {
                                    Trace.TraceWarning("Error adding to vsensorchoice list : ", e);
                                }

                            }

                        }
                    }


                } catch (Exception e) {
                    // Catches failures outside the per-sensor block, such as reading the link's
                    // sensor list.
                    Trace.TraceWarning("Error setting vsensorchoice list : ", e);
                }
                // Runs even after a caught error so the list never stays in update mode.
                vSensorList1.EndUpdate();
            }
        }

        /// <summary>
        /// Decides later, in setList, whether the device-type filter applies.
        /// </summary>
        public void setController(ICSensorChoice cSensorChoice) {
            _controller = cSensorChoice;
        }

        /// <summary>
        /// Adds a row with the given level and last-ping time, leaving the other list flags false
        /// and the extra values null.
        /// </summary>
        public void AddSensorToList(String sensorName, float rssiLevel, DateTime lastPing, int pingTime) {
            lock (_locksetlistObject) {
                vSensorList1.AddSensorToList(sensorName, rssiLevel, false, false, lastPing, null, null);
            }
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel _layout;
        private System.Windows.Forms.Label _lblMessage;
        private System.Windows.Forms.Button _btnCancel;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Button _btnOk;
        private Localizer.Localizer localizer1;
        private com.zalrenex.welrilio.view.Forms.VSensorList vSensorList1;

        /// <summary>
        /// Disposes the components container, which owns the tooltip and the localizer, before the
        /// base form.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a three-row, four-column layout: the message label spans the top row, the sensor
        /// list fills the stretching middle row, and Ok and Cancel sit in the last two columns of
        /// the bottom row. Ok starts disabled until setList sees a non-empty list, and AcceptButton
        /// lets Enter trigger it. Each visible text is given a resource ID on localizer1.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this._layout = new System.Windows.Forms.TableLayoutPanel();
            this._lblMessage = new System.Windows.Forms.Label();
            this._btnOk = new System.Windows.Forms.Button();
            this._btnCancel = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.localizer1 = new Localizer.Localizer(this.components);
            this.vSensorList1 = new com.zalrenex.welrilio.view.Forms.VSensorList();
            this._layout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.localizer1)).BeginInit();
            this.SuspendLayout();
            // 
            // _layout
            // 
            this._layout.ColumnCount = 4;
            this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._layout.Controls.Add(this._lblMessage, 0, 0);
            this._layout.Controls.Add(this._btnOk, 2, 2);
            this._layout.Controls.Add(this._btnCancel, 3, 2);
            this._layout.Controls.Add(this.vSensorList1, 0, 1);
            this._layout.Dock = System.Windows.Forms.DockStyle.Fill;
            this._layout.Location = new System.Drawing.Point(0, 0);
            this._layout.Name = "_layout";
            this.localizer1.SetProperty(this._layout, null);
            this.localizer1.SetResourceID(this._layout, null);
            this._layout.RowCount = 3;
            this._layout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this._layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this._layout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this._layout.Size = new System.Drawing.Size(300, 275);
            this._layout.TabIndex = 0;
            // 
            // _lblMessage
            // 
            this._lblMessage.AutoSize = true;
            this._layout.SetColumnSpan(this._lblMessage, 4);
            this._lblMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this._lblMessage.Location = new System.Drawing.Point(3, 3);
            this._lblMessage.Margin = new System.Windows.Forms.Padding(3);
            this._lblMessage.MinimumSize = new System.Drawing.Size(0, 30);
            this._lblMessage.Name = "_lblMessage";
            this.localizer1.SetProperty(this._lblMessage, null);
            this.localizer1.SetResourceID(this._lblMessage, "VSensorChoice_Label_Text");
            this._lblMessage.Size = new System.Drawing.Size(294, 30);
            this._lblMessage.TabIndex = 0;
            this._lblMessage.Text = "Veuillez choisir le capteur avec lequel vous souhaitez communiquer";
            // 
            // _btnOk
            // 
            this._btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnOk.AutoSize = true;
            this._btnOk.Enabled = false;
            this._btnOk.Location = new System.Drawing.Point(151, 249);
            this._btnOk.MinimumSize = new System.Drawing.Size(60, 0);
            this._btnOk.Name = "_btnOk";
            this.localizer1.SetProperty(this._btnOk, null);
            this.localizer1.SetResourceID(this._btnOk, "Base_Ok");
            this._btnOk.Size = new System.Drawing.Size(70, 23);
            this._btnOk.TabIndex = 2;
            this._btnOk.Text = "Ok";
            this._btnOk.UseVisualStyleBackColor = true;
            this._btnOk.Click += new System.EventHandler(this._btnOk_Click);
            // 
            // _btnCancel
            // 
            this._btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnCancel.AutoSize = true;
            this._btnCancel.Location = new System.Drawing.Point(227, 249);
            this._btnCancel.MinimumSize = new System.Drawing.Size(70, 0);
            this._btnCancel.Name = "_btnCancel";
            this.localizer1.SetProperty(this._btnCancel, null);
            this.localizer1.SetResourceID(this._btnCancel, "Base_Cancel");
            this._btnCancel.Size = new System.Drawing.Size(70, 23);
            this._btnCancel.TabIndex = 2;
            this._btnCancel.Text = "Annuler";
            this._btnCancel.UseVisualStyleBackColor = true;
            this._btnCancel.Click += new System.EventHandler(this._btnCancel_Click);
            // 
            // toolTip1
            // 
            this.localizer1.SetProperty(this.toolTip1, null);
            this.localizer1.SetResourceID(this.toolTip1, null);
            // 
            // localizer1
            // 
            this.localizer1.SetProperty(this.localizer1, null);
            this.localizer1.SetResourceID(this.localizer1, null);
            this.localizer1.ResourceManager = null;
            this.localizer1.Tag = "5889";
            // 
            // vSensorList1
            // 
            this._layout.SetColumnSpan(this.vSensorList1, 4);
            this.vSensorList1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vSensorList1.FullRowSelect = true;
            this.vSensorList1.GridLines = true;
            this.vSensorList1.Location = new System.Drawing.Point(3, 39);
            this.vSensorList1.MultiSelect = false;
            this.vSensorList1.Name = "vSensorList1";
            this.localizer1.SetProperty(this.vSensorList1, null);
            this.localizer1.SetResourceID(this.vSensorList1, null);
            this.vSensorList1.ShowGroups = false;
            this.vSensorList1.ShowItemToolTips = true;
            this.vSensorList1.Size = new System.Drawing.Size(294, 204);
            this.vSensorList1.TabIndex = 6;
            this.vSensorList1.UseCompatibleStateImageBehavior = false;
            this.vSensorList1.UseDefaultSort = true;
            this.vSensorList1.View = System.Windows.Forms.View.Details;
            this.vSensorList1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.VSensorList_MouseDoubleClick);
            // 
            // VSensorChoice
            // 
            this.AcceptButton = this._btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(300, 275);
            this.ControlBox = false;
            this.Controls.Add(this._layout);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "VSensorChoice";
            this.localizer1.SetProperty(this, null);
            this.localizer1.SetResourceID(this, "VSensorChoice_Title");
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Choix du capteur";
            this._layout.ResumeLayout(false);
            this._layout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.localizer1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}

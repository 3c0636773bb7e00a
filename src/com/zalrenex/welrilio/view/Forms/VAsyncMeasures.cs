/*
 * Shows sensor measurements that arrive unsolicited from WijiManager's communication channels in a
 * dockable table, with one extra column for each data type seen so far. The constructor replays
 * the last stored RF events and subscribes to each current channel. It also follows
 * WijiListChanged, so channels added later get subscribed and removed ones get unsubscribed. Every
 * event goes through _communication_SensorUnsolicitedData, which, under addDataLock, adds any
 * missing columns, converts values with the UnitHelper cached per column tag and adds a row. It
 * then hands the sensor name to OnNewTest, which moves to the UI thread and keeps the sensor
 * filter combo sorted. Text in that combo becomes the row filter, and closing the window only
 * hides it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using com.zalrenex.Windows.Forms;
using com.zalrenex.binary;
using com.zalrenex.wijilib;
using com.zalrenex.units;
using WeifenLuo.WinFormsUI.Docking;
using Localizer;

namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// Stays alive once created, because OnClosing turns a user close into Hide, so rows, columns
    /// and the filter list survive between showings.
    /// </summary>
    public class VAsyncMeasures : MyDockContent, IVAsyncMeasures
    {
        /// <summary>
        /// Maps a column tag (the data type's hash code) to the UnitHelper found when that column
        /// was created, or to null when there was none. Each incoming value reads it to decide
        /// whether to convert to user units.
        /// </summary>
        private Dictionary<int, UnitHelper> _unitHelperDic = new Dictionary<int, UnitHelper>();

        public VAsyncMeasures()
        {
            // Controls must exist before the handlers and property overrides below touch them.
            InitializeComponent_();

            // Any change to the combo text, including checking or unchecking sensors, refilters
            // the list through _txtSensor_TextChanged.
            _cmbSensors.TextChanged += new EventHandler(_txtSensor_TextChanged);

            localizer1.ResourceManager = TranslationManager.Default;

            _controlsDic = new Dictionary<string, Control>();

            // These override the designer values (ChangeDuplicates true, AutoSort false) set in
            // InitializeComponent_; ChangeDuplicates false matches _chkLastOnly starting
            // unchecked, and the checkbox switches it afterwards.
            _lstDevice.ChangeDuplicates = false;
            _lstDevice.AutoSort = true;
            _lstDevice.AutoArrange = true;

            // Replays the last stored RF events through the normal handler so the table already
            // shows data received before this form existed; for these rows the sender passed to
            // AddSensorToList is the form itself.
            foreach (var evt in WijiManager.Instance.getLastRfData().Values)
            {
                _communication_SensorUnsolicitedData(this, evt);
            }

            WijiManager.Instance.WijiListChanged += WijiManager_Instance_WijiListChanged;

            // Covers only the channels that exist now; channels created later are picked up by
            // WijiManager_Instance_WijiListChanged.
            foreach (WijiCom com in WijiManager.Instance.getCommunications())
            {
                com.SensorUnsolicitedData += _communication_SensorUnsolicitedData;
            }
        }

        /// <summary>
        /// The window opens docked along the top edge unless the docking layout chooses otherwise.
        /// </summary>
        public override DockState DefaultDockState
        {
            get
            {
                return WeifenLuo.WinFormsUI.Docking.DockState.DockTop;
            }
        }

        /// <summary>
        /// Serializes the handler body, because each call first checks for a column and then adds
        /// it, and events may come from several channels; without the lock two calls could both
        /// find a column missing.
        /// </summary>
        private object addDataLock = new object();

        /// <summary>
        /// Handles one event; an event without interpreted data adds no row, but its sensor name
        /// still reaches the filter list.
        /// </summary>
        private void _communication_SensorUnsolicitedData(object sender, BaseSensorUnsolicitedDataEvent evt)
        {
            lock (addDataLock)
            {
                IMeasurement measurement = evt.DataInterpreted;
                if (measurement != null)
                {
                    //Vérifier que les colonnes nécessaires sont présentes (if any)
                    for (int i = 0; i < measurement.getDataTypes().Length; i++)
                    {
                        // The tag is the data type's hash code, so the same type maps to the same
                        // column on every event and its column is created only once.
                        int tag = measurement.getDataTypes()[i].GetHashCode();
                        //si la colonne est absente, l'ajouter
                        if (_lstDevice.FindExtraColumnByTag(tag) < 0)
                        {
                            try
                            {
                                // The helper is looked up by the data type's string form and may
                                // be null; then the header gets no unit suffix and raw values are
                                // stored.
                                UnitHelper uh = UnitHelper.get(measurement.getDataTypes()[i].ToString(), false);
                                if (uh != null)
                                {
                                    // Header is the type's user name followed by the user unit in
                                    // parentheses, and the column carries the tag used for later
                                    // lookups.
                                    _lstDevice.AddColumn((measurement.getDataTypes()[i].toUserString()) + " (" + uh.getUserUnitString() + ")", tag);
                                }
                                else
                                {
                                    _lstDevice.AddColumn((measurement.getDataTypes()[i].toUserString()), tag);
                                }
                                // Stored even when null, so the lookup in the value loop finds an
                                // entry for every column created here; it is not reached when a
                                // call above throws.
                                _unitHelperDic[tag] = uh;
                            }
                            catch (Exception exc)
                            {
                                // An exception whose message is "GetDTError" is swallowed and that
                                // data type gets no cached helper; if the throw came before
                                // AddColumn, no column exists and the value loop skips the type.
                                // Any other exception leaves the handler and releases the lock.
                                if (exc.Message != "GetDTError")
                                    throw exc;
                            }
                        }
                    }

                    //creation du tableau de valeurs
                    object[] values = new object[_lstDevice.ExtraColumnsCount()];
                    // The values array spans all extra columns, including those created by earlier
                    // events, so a type missing from this measurement leaves its cell null.
                    for (int i = 0; i < measurement.getDataTypes().Length; i++)
                    {
                        int tag = measurement.getDataTypes()[i].GetHashCode();
                        int tagPosition = _lstDevice.FindExtraColumnByTag(tag);
                        // Skips types with no column (FindExtraColumnByTag gives a negative index)
                        // and any position outside the array.
                        if (0 <= tagPosition && tagPosition < values.Length)
                        {
                            // The value is converted with convertToUser only when a helper exists
                            // and hasConvert is true; otherwise the raw object from
                            // getValueAsObject is stored.
                            UnitHelper uhelper = _unitHelperDic[tag];
                            values[tagPosition] = ((uhelper != null) && (uhelper.hasConvert())) ? uhelper.convertToUser(measurement.getValueAsObject(i)) : measurement.getValueAsObject(i);
                        }
                    }
                    // Adds one row per event, with the sender as the row's origin and the signal
                    // level taken from evt.Infos.DBM.
                    _lstDevice.AddSensorToList(evt.SensorName, evt.Infos.DBM, false, false, measurement.getTime(), sender, values);
                }
            }
            // Runs for every event, after the lock is released, whether or not a row was added.
            OnNewTest(evt.SensorName);
        }

        /// <summary>
        /// Inserts a sensor name into the combo, keeping the items from index 1 on sorted and
        /// ignoring duplicates; item 0 is never compared. Example with items [x, "A", "C"]: "B"
        /// gives a Compare greater than zero at i=1 and less than zero at i=2, so it is inserted at
        /// 2; "A" matches and returns; "D" falls through and is appended.
        /// </summary>
        private void OnNewTest(string test)
        {
            // BeginInvoke queues the call on the UI thread and returns at once, so the channel's
            // event thread does not wait for the combo update.
            if (InvokeRequired)
            {
                BeginInvoke(new Act<string>(OnNewTest), new object[] { test });
                return;
            }

            for (int i = 1; i < _cmbSensors.Items.Count; i++)
            {
                string item = _cmbSensors.Items[i] as string;
                // string.Compare with two strings uses the current culture, so the sort order
                // follows the user's locale.
                int comp = string.Compare(test, item);
                if (comp == 0)
                    return;
                if (comp < 0)
                {
                    _cmbSensors.Items.Insert(i, test);
                    return;
                }
            }

            _cmbSensors.Items.Add(test);
        }

        /// <summary>
        /// Always removes the handler first and adds it back only for added channels; with standard
        /// event accessors this leaves one subscription for a channel reported added twice and none
        /// for a removed one.
        /// </summary>
        private void WijiManager_Instance_WijiListChanged(object sender, WijiManager.WijiListChangedEventArgs evt)
        {
            evt.getWiji().SensorUnsolicitedData -= _communication_SensorUnsolicitedData;
            if (evt.IsAdded())
                evt.getWiji().SensorUnsolicitedData += _communication_SensorUnsolicitedData;
        }

        /// <summary>
        /// Each time the window becomes visible, the list limit is reloaded from
        /// Settings.MaxAsyncMeasures, so a changed setting applies at the next showing. If that
        /// throws, the exception is swallowed and the list keeps its previous limit.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            try
            {
                if (this.Visible)
                {
                    _lstDevice.setMaximumLength(Settings.Instance.MaxAsyncMeasures);
                }
            }
            catch
            {
                //rien
            }
        }

        /// <summary>
        /// Close requests made while the form is not disposing are cancelled and the window is
        /// hidden, so subscriptions and rows are kept; during disposal the close goes ahead.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!Disposing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        /// <summary>
        /// OK hides the window just as closing does.
        /// </summary>
        private void _btnOK_Click(object sender, System.EventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// Checked sets ChangeDuplicates to true, the mode the checkbox label describes as showing
        /// only the latest measurements.
        /// </summary>
        private void _chkLastOnly_CheckedChanged(object sender, EventArgs e)
        {
            _lstDevice.ChangeDuplicates = _chkLastOnly.Checked;
        }

        /// <summary>
        /// The combo text is read as a ", "-separated list of checked sensor names, each becoming
        /// an Equals filter on list column 1. Example: "S1, S2" gives two Equals filters, "S1" and
        /// "S2". Empty text clears the filter by passing null.
        /// </summary>
        private void _txtSensor_TextChanged(object sender, EventArgs e)
        {
            string[] sensors = this._cmbSensors.Text.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
            if (sensors.Length == 0)
            {
                _lstDevice.setFilter(1, null, VAdvancedList.ComparisonOperator.Equals, false);
                return;
            }
            object[] filtres = new object[sensors.Length];
            VAdvancedList.ComparisonOperator[] comps = new VAdvancedList.ComparisonOperator[sensors.Length];
            for (int i = 0; i < sensors.Length; i++)
            {
                filtres[i] = sensors[i];
                comps[i] = VAdvancedList.ComparisonOperator.Equals;
            }
            _lstDevice.setFilter(1, filtres, comps, false);
        }

        /// <summary>
        /// Copies the list content to the clipboard.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            _lstDevice.copyToClipboard();
        }

        /// <summary>
        /// Removes the list items; _unitHelperDic is not touched here.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            _lstDevice.ClearItems();
        }

        #region GÃ©nÃ©rÃ© par le Concepteur Windows Form

        /// <summary>
        /// Owns localizer1, which is created with this container and is released when Dispose
        /// disposes it.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button _btnOK;
        private Localizer.Localizer localizer1;
        private CheckBox _chkLastOnly;
        private Label _lblDeviceFilter;
        private CheckBoxComboBox _cmbSensors;
        private VSensorList _lstDevice;
        private TableLayoutPanel tableLayoutPanel1;
        private Dictionary<string, Control> _controlsDic;
        private Button button1;
        private Button button2;

        /// <summary>
        /// Disposing the container also releases localizer1.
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

        /// <summary>
        /// Builds the layout: a filter row docked at the top, a button bar docked at the bottom and
        /// the sensor list filling the rest. Suspend/ResumeLayout and BeginInit/EndInit bracket the
        /// setup so layout and localization run once at the end.
        /// </summary>
        private void InitializeComponent_()
        {
            this.components = new System.ComponentModel.Container();
            CheckBoxProperties checkBoxProperties1 = new CheckBoxProperties();
            this.panel1 = new System.Windows.Forms.Panel();
            this.button2 = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this._btnOK = new System.Windows.Forms.Button();
            this.localizer1 = new Localizer.Localizer(this.components);
            this._chkLastOnly = new System.Windows.Forms.CheckBox();
            this._lblDeviceFilter = new System.Windows.Forms.Label();
            this._cmbSensors = new CheckBoxComboBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this._lstDevice = new VSensorList();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.localizer1)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.button2);
            this.panel1.Controls.Add(this.button1);
            this.panel1.Controls.Add(this._btnOK);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 398);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.MinimumSize = new System.Drawing.Size(0, 25);
            this.panel1.Name = "panel1";
            this.localizer1.SetProperty(this.panel1, null);
            this.localizer1.SetResourceID(this.panel1, null);
            this.panel1.Size = new System.Drawing.Size(740, 25);
            this.panel1.TabIndex = 1;
            // 
            // button2
            // 
            this.button2.AutoSize = true;
            this.button2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.button2.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button2.Dock = System.Windows.Forms.DockStyle.Left;
            this.button2.Image = global::com.zalrenex.welrilio.view.Properties.Resources.eni;
            this.button2.Location = new System.Drawing.Point(118, 0);
            this.button2.MinimumSize = new System.Drawing.Size(0, 25);
            this.button2.Name = "button2";
            this.localizer1.SetProperty(this.button2, null);
            this.localizer1.SetResourceID(this.button2, "TableControl_Empty");
            this.button2.Size = new System.Drawing.Size(57, 25);
            this.button2.TabIndex = 2;
            this.button2.Text = "Clear";
            this.button2.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button1
            // 
            this.button1.AutoSize = true;
            this.button1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Dock = System.Windows.Forms.DockStyle.Left;
            this.button1.Image = global::com.zalrenex.welrilio.view.Properties.Resources.evc;
            this.button1.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.button1.Location = new System.Drawing.Point(0, 0);
            this.button1.MinimumSize = new System.Drawing.Size(0, 25);
            this.button1.Name = "button1";
            this.localizer1.SetProperty(this.button1, null);
            // At runtime the localizer replaces the designer text with the resource for this ID.
            this.localizer1.SetResourceID(this.button1, "TableControl_Copy");
            this.button1.Size = new System.Drawing.Size(118, 25);
            this.button1.TabIndex = 1;
            this.button1.Text = "Paste to clipboard";
            this.button1.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // _btnOK
            // 
            this._btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._btnOK.Dock = System.Windows.Forms.DockStyle.Right;
            this._btnOK.Location = new System.Drawing.Point(665, 0);
            this._btnOK.MinimumSize = new System.Drawing.Size(0, 25);
            this._btnOK.Name = "_btnOK";
            this.localizer1.SetProperty(this._btnOK, null);
            this.localizer1.SetResourceID(this._btnOK, "Base_Ok");
            this._btnOK.Size = new System.Drawing.Size(75, 25);
            this._btnOK.TabIndex = 0;
            this._btnOK.Text = "OK";
            this._btnOK.UseVisualStyleBackColor = true;
            this._btnOK.Click += new System.EventHandler(this._btnOK_Click);
            // 
            // localizer1
            // 
            this.localizer1.SetProperty(this.localizer1, null);
            this.localizer1.SetResourceID(this.localizer1, null);
            this.localizer1.ResourceManager = null;
            this.localizer1.Tag = "393";
            // 
            // _chkLastOnly
            // 
            this._chkLastOnly.Appearance = System.Windows.Forms.Appearance.Button;
            this._chkLastOnly.AutoSize = true;
            this._chkLastOnly.Location = new System.Drawing.Point(3, 3);
            this._chkLastOnly.Name = "_chkLastOnly";
            // Binds the Text property to the resource ID, so the French text here is only the
            // designer default.
            this.localizer1.SetProperty(this._chkLastOnly, "Text");
            this.localizer1.SetResourceID(this._chkLastOnly, "VAsyncMeasures_Button_ShowLastMeasuresOnly");
            this._chkLastOnly.Size = new System.Drawing.Size(176, 23);
            this._chkLastOnly.TabIndex = 0;
            this._chkLastOnly.Text = "Ne voir que les dernières mesures";
            this._chkLastOnly.UseVisualStyleBackColor = true;
            this._chkLastOnly.CheckedChanged += new System.EventHandler(this._chkLastOnly_CheckedChanged);
            // 
            // _lblDeviceFilter
            // 
            this._lblDeviceFilter.AutoSize = true;
            this._lblDeviceFilter.Location = new System.Drawing.Point(185, 9);
            this._lblDeviceFilter.Margin = new System.Windows.Forms.Padding(3, 9, 3, 0);
            this._lblDeviceFilter.Name = "_lblDeviceFilter";
            this.localizer1.SetProperty(this._lblDeviceFilter, "Text");
            this.localizer1.SetResourceID(this._lblDeviceFilter, "VAsyncMeasures_Label_DeviceFilter");
            this._lblDeviceFilter.Size = new System.Drawing.Size(105, 13);
            this._lblDeviceFilter.TabIndex = 1;
            this._lblDeviceFilter.Text = "Filtre par équipement";
            // 
            // _cmbSensors
            // 
            checkBoxProperties1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,
                ((byte)(0)));
            checkBoxProperties1.ForeColor = System.Drawing.SystemColors.ControlText;
            checkBoxProperties1.Margin = new System.Windows.Forms.Padding(0);
            checkBoxProperties1.Padding = new System.Windows.Forms.Padding(0);
            this._cmbSensors.CheckBoxProperties = checkBoxProperties1;
            this._cmbSensors.DisplayMemberSingleItem = "";
            // DropDownList style means the text changes only through the checked items, which
            // _txtSensor_TextChanged then parses.
            this._cmbSensors.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cmbSensors.Anchor = ((System.Windows.Forms.AnchorStyles)((
                (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this._cmbSensors.BackColor = System.Drawing.Color.White;
            this._cmbSensors.Location = new System.Drawing.Point(296, 6);
            this._cmbSensors.Margin = new System.Windows.Forms.Padding(3, 6, 3, 3);
            this._cmbSensors.Name = "_cmbSensors";
            this.localizer1.SetProperty(this._cmbSensors, null);
            this.localizer1.SetResourceID(this._cmbSensors, null);
            this._cmbSensors.Size = new System.Drawing.Size(441, 21);
            this._cmbSensors.TabIndex = 3;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            // The third column is fixed at 447 pixels for the combo, and the other two size to the
            // checkbox and label.
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 447F));
            this.tableLayoutPanel1.Controls.Add(this._cmbSensors, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this._lblDeviceFilter, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this._chkLastOnly, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.localizer1.SetProperty(this.tableLayoutPanel1, null);
            this.localizer1.SetResourceID(this.tableLayoutPanel1, null);
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(740, 32);
            this.tableLayoutPanel1.TabIndex = 4;
            // 
            // _lstDevice
            // 
            this._lstDevice.AnimateAddSensors = false;
            this._lstDevice.AutoSort = false;
            // Overridden in the constructor to false.
            this._lstDevice.ChangeDuplicates = true;
            this._lstDevice.CheckedSensorToolTip = "";
            this._lstDevice.Dock = System.Windows.Forms.DockStyle.Fill;
            this._lstDevice.DoubleClickActivation = false;
            // Starts with no extra columns; the event handler adds one per data type.
            this._lstDevice.ExtraColumns = new System.Collections.Generic.KeyValuePair<string, object>[0];
            this._lstDevice.FullRowSelect = true;
            this._lstDevice.GridLines = true;
            this._lstDevice.Location = new System.Drawing.Point(0, 32);
            this._lstDevice.MultiSelect = false;
            this._lstDevice.Name = "_lstDevice";
            this.localizer1.SetProperty(this._lstDevice, null);
            this.localizer1.SetResourceID(this._lstDevice, null);
            this._lstDevice.RestrictedOrigins = null;
            this._lstDevice.SensorTooltip = "";
            this._lstDevice.ShowGroups = false;
            this._lstDevice.ShowItemToolTips = true;
            this._lstDevice.ShowLastSeenDate = false;
            this._lstDevice.ShowOrigin = false;
            this._lstDevice.Size = new System.Drawing.Size(740, 366);
            this._lstDevice.TabIndex = 3;
            this._lstDevice.UpdateWithMasDbm = false;
            this._lstDevice.UseCompatibleStateImageBehavior = false;
            this._lstDevice.UseDefaultSort = true;
            this._lstDevice.View = System.Windows.Forms.View.Details;
            // 
            // VAsyncMeasures
            // 
            this.AcceptButton = this._btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(740, 423);
            // The Fill control is added first because docking is applied from the last-added
            // control back to the first, so the list takes the space left after panel1 and
            // tableLayoutPanel1.
            this.Controls.Add(this._lstDevice);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.panel1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(273, 229);
            this.Name = "VAsyncMeasures";
            this.localizer1.SetProperty(this, null);
            this.localizer1.SetResourceID(this, "VAsyncMeasures_Title");
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Mesures asynchrones";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.localizer1)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}

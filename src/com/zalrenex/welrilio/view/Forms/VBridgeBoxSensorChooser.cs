using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using com.zalrenex.wijilib;

namespace com.zalrenex.welrilio.view.Forms
{
	/// <summary>
	/// Field of a bridge box configuration holding its list of sensors ("VDevices"): the sensors
	/// heard, with their signal, checked when they belong to the list. Each checked sensor is one
	/// value of the list: "x.list[0]", "x.list[1]", ...
	/// </summary>
	public class VBridgeBoxSensorChooser : UserControl, IMultipleElementControl
	{
		private ICBridgeBox _controller;
		private VSensorList _lstSensors;
		private Button _btnAdd;
		private Button _btnRemove;
		private Button _btnRefresh;
		private Localizer.Localizer localizer1;

		public VBridgeBoxSensorChooser()
		{
			InitializeComponent();
			localizer1.ResourceManager = TranslationManager.Default;
		}

		public void setController(ICBridgeBox controller)
		{
			_controller = controller;
		}

		/// <summary>
		/// Signal levels back to unknown before a new search; uncheck also empties the list choice.
		/// </summary>
		public void initSensors(bool uncheck)
		{
			_lstSensors.initSensorsRSSI(uncheck);
		}

		/// <summary>
		/// A sensor heard by the bridge box, with the period of its messages in seconds.
		/// </summary>
		public void AddSensorToList(string sensorName, float rfLevel, bool check, bool showError, DateTime lastPing, int pingSeconds)
		{
			_lstSensors.AddSensorToList(sensorName, rfLevel, check, showError, lastPing, null, new object[] { pingSeconds });
		}

		/// <summary>
		/// Key of the list value at index, from the list name "x.list[]": "x.list[index]".
		/// </summary>
		private static string getKey(string prefix, int index)
		{
			return getListStart(prefix) + index + "]";
		}

		private static string getListStart(string prefix)
		{
			int idx = prefix.LastIndexOf('[');
			return idx >= 0 ? prefix.Substring(0, idx + 1) : prefix;
		}

		public bool getValues(string prefix, IDictionary<string, object> values)
		{
			List<string> sensors = _lstSensors.getCheckedSensors();
			for (int i = 0; i < sensors.Count; i++)
			{
				values[getKey(prefix, i)] = sensors[i];
			}
			return sensors.Count > 0;
		}

		/// <summary>
		/// The list shows the sensors of the values, checked; other rows are dropped.
		/// </summary>
		public void setValues(string prefix, IDictionary<string, object> values)
		{
			if (InvokeRequired)
			{
				Invoke(new Act<string, IDictionary<string, object>>(setValues), prefix, values);
				return;
			}
			_lstSensors.ClearList();
			string start = getListStart(prefix);
			foreach (KeyValuePair<string, object> kvp in values)
			{
				if (kvp.Key.StartsWith(start) && kvp.Value is string && !string.IsNullOrEmpty((string)kvp.Value))
				{
					_lstSensors.AddSensorToList((string)kvp.Value, DeviceState.RSSI_UNKNOW, true, false, DateTime.MinValue, null, null);
				}
			}
		}

		/// <summary>
		/// Sensors added by name, or all those heard by the bridge box or by chosen access points.
		/// </summary>
		private void _btnAdd_Click(object sender, EventArgs e)
		{
			List<string> accessPoints = new List<string>();
			Dictionary<string, WijiCom> accessPointComs = new Dictionary<string, WijiCom>();
			foreach (WijiCom com in WijiManager.Instance.getCommunications())
			{
				if (com.IsActive && com.GetCurrentAccessPointState() != null && DeviceInformations.isAccessPoint(com.GetCurrentAccessPointState().SerialNumber))
				{
					string ap = com.GetCurrentAccessPointState().SerialNumber;
					if (!accessPointComs.ContainsKey(ap))
					{
						accessPoints.Add(ap);
						accessPointComs[ap] = com;
					}
				}
			}
			Dictionary<string, float> bridgeBoxSensors = _controller != null ? _controller.getCurrentBridgeBoxSensors() : null;
			List<string> knownSensors = new List<string>(Settings.Instance.SensorNames.Keys);
			if (bridgeBoxSensors != null)
			{
				foreach (string s in bridgeBoxSensors.Keys)
				{
					if (!knownSensors.Contains(s))
						knownSensors.Add(s);
				}
			}
			knownSensors.Sort();

			VBridgeBoxAddSensor dialog = new VBridgeBoxAddSensor();
			if (dialog.ShowDialog(accessPoints.ToArray(), knownSensors.ToArray()))
			{
				string name = dialog.getTextSensorName();
				if (!string.IsNullOrEmpty(name))
				{
					AddSensorToList(name, DeviceState.RSSI_UNKNOW, true, true, DateTime.MinValue, 0);
				}
				if (dialog.isBridgeBoxSelected() && bridgeBoxSensors != null)
				{
					foreach (KeyValuePair<string, float> kvp in bridgeBoxSensors)
					{
						AddSensorToList(kvp.Key, kvp.Value, true, false, DateTime.Now, 0);
					}
				}
				foreach (string ap in dialog.getSelectedAccessPoints())
				{
					WijiCom com;
					if (ap != null && accessPointComs.TryGetValue(ap, out com))
					{
						foreach (string sensor in com.GetConnectedSensors())
						{
							AddSensorToList(sensor, DeviceState.RSSI_UNKNOW, true, false, DateTime.Now, 0);
						}
					}
				}
				OnTextChanged(EventArgs.Empty);
			}
			dialog.Dispose();
		}

		/// <summary>
		/// The list is rebuilt without the selected rows, so its index by sensor name stays right.
		/// </summary>
		private void _btnRemove_Click(object sender, EventArgs e)
		{
			if (_lstSensors.SelectedItems.Count == 0)
				return;
			List<ListViewItem> keep = new List<ListViewItem>();
			foreach (ListViewItem item in _lstSensors.Items)
			{
				if (!item.Selected)
					keep.Add(item);
			}
			_lstSensors.ClearList();
			foreach (ListViewItem item in keep)
			{
				float rssi = item.SubItems[0].Tag is float ? (float)item.SubItems[0].Tag : DeviceState.RSSI_UNKNOW;
				DateTime lastTime = item.SubItems.Count > 3 && item.SubItems[3].Tag is DateTime ? (DateTime)item.SubItems[3].Tag : DateTime.MinValue;
				_lstSensors.AddSensorToList(item.SubItems[1].Text, rssi, item.Checked, false, lastTime, null, null);
			}
			OnTextChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Asks the bridge box for the sensors it hears; they come back through AddSensorToList.
		/// </summary>
		private void _btnRefresh_Click(object sender, EventArgs e)
		{
			if (_controller == null)
				return;
			initSensors(false);
			_controller.LaunchGetSensors();
		}

		private Button newButton(string resourceId, string text, EventHandler click)
		{
			Button b = new Button();
			b.AutoSize = true;
			b.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			b.Text = text;
			b.Click += click;
			localizer1.SetResourceID(b, resourceId);
			return b;
		}

		private void InitializeComponent()
		{
			localizer1 = new Localizer.Localizer();
			SuspendLayout();
			_lstSensors = new VSensorList();
			_lstSensors.CheckBoxes = true;
			_lstSensors.View = View.Details;
			_lstSensors.FullRowSelect = true;
			_lstSensors.Dock = DockStyle.Fill;
			_lstSensors.ShowLastSeenDate = true;
			_lstSensors.AddColumn(TranslationManager.Default.getTranslation("VBridgeBoxSensorChooser_Period", "Period (s)"), "period");
			_lstSensors.ItemChecked += delegate { OnTextChanged(EventArgs.Empty); };

			_btnAdd = newButton(null, TranslationManager.Default.getTranslation("VBridgeBoxSensorChooser_Add", "Add..."), _btnAdd_Click);
			_btnRemove = newButton(null, TranslationManager.Default.getTranslation("VBridgeBoxSensorChooser_Remove", "Remove"), _btnRemove_Click);
			_btnRefresh = newButton("Base_Refresh", "Refresh", _btnRefresh_Click);

			FlowLayoutPanel buttons = new FlowLayoutPanel();
			buttons.AutoSize = true;
			buttons.Dock = DockStyle.Top;
			buttons.Controls.Add(_btnAdd);
			buttons.Controls.Add(_btnRemove);
			buttons.Controls.Add(_btnRefresh);

			Controls.Add(_lstSensors);
			Controls.Add(buttons);
			Size = new Size(450, 200);
			MinimumSize = new Size(300, 150);
			Name = "VBridgeBoxSensorChooser";
			ResumeLayout(false);
			PerformLayout();
		}
	}
}

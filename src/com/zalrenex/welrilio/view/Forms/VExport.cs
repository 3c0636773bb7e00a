using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using com.zalrenex.binary.export;
using com.zalrenex.binary.export.exporter;
using com.zalrenex.welrilio.model;

namespace com.zalrenex.welrilio.view.Forms
{
	/// <summary>
	/// Export of the saved recordings: the user checks recordings, picks an export definition, a
	/// folder and optional dates; the controller exports in the background and reports back here.
	/// </summary>
	public class VExport : Form, IVExport
	{
		private ICExport _controller;
		private IExportDefinition _type;
		private IExportDefinition[] _exportDefinitions = new IExportDefinition[0];

		private Localizer.Localizer localizer1;
		private ComboBox _cmbExportType;
		private ListView _lstData;
		private TextBox _txtFilePath;
		private Button _btnFilePath;
		private DateTimePicker _dtFrom;
		private DateTimePicker _dtTo;
		private Button _btnAll;
		private Button _btnNone;
		private Button _btnInvert;
		private Button _btnExport;
		private Button _btnCancelExport;
		private Button _btnClose;
		private ProgressBar _pgExport;
		private Label _lblResult;

		public VExport()
		{
			InitializeComponent();
			localizer1.ResourceManager = TranslationManager.Default;
		}

		public void setController(ICExport controller)
		{
			_controller = controller;
		}

		/// <summary>
		/// One checkable row per saved recording, grouped by device.
		/// </summary>
		public void setSavedSensors(List<SavedDevice> _sensors)
		{
			if (InvokeRequired)
			{
				Invoke(new Act<List<SavedDevice>>(setSavedSensors), _sensors);
				return;
			}
			_lstData.BeginUpdate();
			_lstData.Items.Clear();
			_lstData.Groups.Clear();
			foreach (SavedDevice device in _sensors)
			{
				ListViewGroup group = _lstData.Groups.Add(device.getDeviceId(),
					device.getDeviceId() + (string.IsNullOrEmpty(device.getDeviceName()) ? "" : " - " + device.getDeviceName()));
				foreach (SavedDeviceData data in device.getData())
				{
					ListViewItem item = new ListViewItem(new string[] {
						data.getDeviceId(), data.getDeviceName(),
						data.getBeginningDateWithOffset().ToString(), data.getLastDateWithOffset().ToString(),
						data.getRetrievalDate().ToString() }, group);
					item.Tag = data;
					_lstData.Items.Add(item);
				}
			}
			_lstData.EndUpdate();
			_lblResult.Text = string.Empty;
		}

		/// <summary>
		/// Checks the recordings of the given sensor only; an empty name leaves the check marks.
		/// </summary>
		public void setCurrentSensor(string sensorName)
		{
			if (InvokeRequired)
			{
				Invoke(new Act<string>(setCurrentSensor), sensorName);
				return;
			}
			if (string.IsNullOrEmpty(sensorName))
				return;
			foreach (ListViewItem item in _lstData.Items)
			{
				ISavedDeviceData data = (ISavedDeviceData)item.Tag;
				item.Checked = sensorName == data.getDeviceId() || sensorName == data.getDeviceName();
				if (item.Checked)
					item.EnsureVisible();
			}
		}

		public void setAvailableExportDefinition(IExportDefinition[] exportDefinitions)
		{
			if (InvokeRequired)
			{
				Invoke(new Act<IExportDefinition[]>(setAvailableExportDefinition), new object[] { exportDefinitions });
				return;
			}
			_exportDefinitions = exportDefinitions ?? new IExportDefinition[0];
			_cmbExportType.Items.Clear();
			_cmbExportType.Items.AddRange(_exportDefinitions);
			// The last used definition is offered first, as in the graph export.
			string last = Settings.Instance.getConfigValue("export.last");
			IExportDefinition selected = null;
			foreach (IExportDefinition d in _exportDefinitions)
			{
				if (d.getName() == last)
					selected = d;
			}
			if (selected == null && _exportDefinitions.Length > 0)
				selected = _exportDefinitions[0];
			if (selected != null)
				setType(selected);
		}

		public void setType(IExportDefinition type)
		{
			if (InvokeRequired)
			{
				Invoke(new Act<IExportDefinition>(setType), type);
				return;
			}
			_type = type;
			if (_cmbExportType.SelectedItem != type)
				_cmbExportType.SelectedItem = type;
			if (type != null)
			{
				_txtFilePath.Text = type.getDirectory();
				_txtFilePath.Enabled = _btnFilePath.Enabled = type.needDirectory();
			}
		}

		public void selectAll()
		{
			foreach (ListViewItem item in _lstData.Items)
				item.Checked = true;
		}

		public void selectNone()
		{
			foreach (ListViewItem item in _lstData.Items)
				item.Checked = false;
		}

		public void selectInvert()
		{
			foreach (ListViewItem item in _lstData.Items)
				item.Checked = !item.Checked;
		}

		/// <summary>
		/// Progress from 0 to 100, sent from the export thread.
		/// </summary>
		public void setProgress(float progress)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Act<float>(setProgress), progress);
				return;
			}
			_pgExport.Value = Math.Max(_pgExport.Minimum, Math.Min(_pgExport.Maximum, (int)progress));
		}

		public void show()
		{
			if (InvokeRequired)
			{
				Invoke(new Act(show));
				return;
			}
			if (!Visible)
				Show(ViewServices.getMainForm());
			Activate();
		}

		/// <summary>
		/// Marks the exported recordings, reports write errors in a dialog and sums up in the form.
		/// </summary>
		public void exportFinished(List<ISavedDeviceData> exported, List<WriteErrorEventArgs> writeErrors, List<string> writenFiles)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Act<List<ISavedDeviceData>, List<WriteErrorEventArgs>, List<string>>(exportFinished), exported, writeErrors, writenFiles);
				return;
			}
			List<string> sensors = new List<string>();
			foreach (ISavedDeviceData data in exported)
			{
				if (data is SavedDeviceData && _type != null)
					((SavedDeviceData)data).setExported(true, _type.getName());
				if (!sensors.Contains(data.getDeviceId()))
					sensors.Add(data.getDeviceId());
			}
			if (writeErrors != null && writeErrors.Count > 0)
			{
				StringBuilder sb = new StringBuilder("<h1 color=red>").Append(TranslationManager.Default.t("VExport_WriteErrors_Title")).Append("</h1><ul>");
				foreach (WriteErrorEventArgs we in writeErrors)
				{
					sb.Append("<li><b> ").Append(TranslationManager.Default.t("VExport_WriteErrors_File")).Append(" : ").Append(we.FileName).AppendLine("</b><br /><span color=#B22222>").Append(we.Exception.Message).Append("</span></li>").AppendLine();
				}
				sb.Append("</ul>");
				ViewServices.getInstance().ShowMessage(TranslationManager.Default.t("VExport_WriteErrors_Title"), sb.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
			}
			_lblResult.Text = string.Format(TranslationManager.Default.t("VExport_Resume_Base"), writenFiles.Count, sensors.Count);
			if (_type != null && _type.needDirectory())
				_lblResult.Text += string.Format(TranslationManager.Default.t("VExport_Resume_Directory"), _txtFilePath.Text);
			if (writeErrors != null && writeErrors.Count > 0)
				_lblResult.Text += string.Format(TranslationManager.Default.t("VExport_Resume_ErrorsWrite"), writeErrors.Count);
			_lblResult.ForeColor = (writeErrors != null && writeErrors.Count > 0) ? Color.Red : Color.DarkGreen;
			setExporting(false);
		}

		private void setExporting(bool exporting)
		{
			_pgExport.Visible = exporting;
			_btnCancelExport.Visible = exporting;
			_btnExport.Enabled = !exporting;
			_cmbExportType.Enabled = !exporting;
			_lstData.Enabled = !exporting;
			_dtFrom.Enabled = _dtTo.Enabled = !exporting;
			_txtFilePath.Enabled = _btnFilePath.Enabled = !exporting && _type != null && _type.needDirectory();
		}

		private void _btnExport_Click(object sender, EventArgs e)
		{
			if (_type == null || _controller == null)
				return;
			List<ISavedDeviceData> toExport = new List<ISavedDeviceData>();
			foreach (ListViewItem item in _lstData.CheckedItems)
				toExport.Add((ISavedDeviceData)item.Tag);
			if (toExport.Count == 0)
			{
				MessageBox.Show(this, TranslationManager.Default.t("VExport_NothingToExport"));
				return;
			}
			// A folder is asked for when the definition writes files and the typed one does not exist.
			if (_type.needDirectory() && !Directory.Exists(_txtFilePath.Text))
			{
				if (!browseFolder())
					return;
			}
			if (_type.needDirectory())
				_type.setDirectory(_txtFilePath.Text);
			Settings.Instance.setConfigValue("export.last", _type.getName());

			DateTime? begin = _dtFrom.Checked ? _dtFrom.Value : null;
			DateTime? end = _dtTo.Checked ? _dtTo.Value : null;
			_pgExport.Value = 0;
			_lblResult.Text = string.Empty;
			setExporting(true);
			_controller.DoExportAsync(toExport, _type, begin, end);
		}

		private bool browseFolder()
		{
			using (FolderBrowserDialog dial = new FolderBrowserDialog())
			{
				dial.Description = TranslationManager.Default.t("VExport_FolderBrowserText");
				if (Directory.Exists(_txtFilePath.Text))
					dial.SelectedPath = _txtFilePath.Text;
				if (dial.ShowDialog(this) != DialogResult.OK)
					return false;
				_txtFilePath.Text = dial.SelectedPath;
				return true;
			}
		}

		/// <summary>
		/// Closing only hides the form, which ViewServices keeps for the next export.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{
				if (_pgExport.Visible && _controller != null)
					_controller.cancelExport();
				e.Cancel = true;
				Hide();
				return;
			}
			base.OnFormClosing(e);
		}

		private Button newButton(string resourceId, string text, EventHandler click)
		{
			Button b = new Button();
			b.AutoSize = true;
			b.Text = text;
			b.Click += click;
			localizer1.SetResourceID(b, resourceId);
			return b;
		}

		private void InitializeComponent()
		{
			localizer1 = new Localizer.Localizer();
			SuspendLayout();

			Label lblType = new Label();
			lblType.AutoSize = true;
			lblType.Text = "Export type";
			localizer1.SetResourceID(lblType, "VExport_Panel_ExportType");
			_cmbExportType = new ComboBox();
			_cmbExportType.DropDownStyle = ComboBoxStyle.DropDownList;
			_cmbExportType.Dock = DockStyle.Fill;
			_cmbExportType.SelectedIndexChanged += delegate
			{
				if (_cmbExportType.SelectedItem != null && _cmbExportType.SelectedItem != _type)
					setType((IExportDefinition)_cmbExportType.SelectedItem);
			};

			Label lblPath = new Label();
			lblPath.AutoSize = true;
			lblPath.Text = "Folder";
			localizer1.SetResourceID(lblPath, "VExport_Panel_Path");
			_txtFilePath = new TextBox();
			_txtFilePath.Dock = DockStyle.Fill;
			_btnFilePath = new Button();
			_btnFilePath.Text = "...";
			_btnFilePath.AutoSize = true;
			_btnFilePath.Click += delegate { browseFolder(); };

			Label lblDates = new Label();
			lblDates.AutoSize = true;
			lblDates.Text = "Dates";
			localizer1.SetResourceID(lblDates, "VExport_Panel_Dates");
			_dtFrom = new DateTimePicker();
			_dtTo = new DateTimePicker();
			foreach (DateTimePicker dt in new DateTimePicker[] { _dtFrom, _dtTo })
			{
				dt.Format = DateTimePickerFormat.Custom;
				dt.CustomFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " HH:mm";
				dt.ShowCheckBox = true;
				dt.Checked = false;
			}
			FlowLayoutPanel datesPanel = new FlowLayoutPanel();
			datesPanel.AutoSize = true;
			datesPanel.Controls.Add(_dtFrom);
			datesPanel.Controls.Add(_dtTo);

			_lstData = new ListView();
			_lstData.View = View.Details;
			_lstData.CheckBoxes = true;
			_lstData.FullRowSelect = true;
			_lstData.Dock = DockStyle.Fill;
			_lstData.Columns.Add("SN", 130);
			_lstData.Columns.Add("Name", 130);
			_lstData.Columns.Add("First", 130);
			_lstData.Columns.Add("Last", 130);
			_lstData.Columns.Add("Retrieval", 130);

			FlowLayoutPanel selectPanel = new FlowLayoutPanel();
			selectPanel.AutoSize = true;
			selectPanel.Dock = DockStyle.Fill;
			_btnAll = newButton("Base_All", "All", delegate { selectAll(); });
			_btnNone = newButton("Base_None", "None", delegate { selectNone(); });
			_btnInvert = newButton(null, TranslationManager.Default.getTranslation("VExport_Button_Invert", "Invert"), delegate { selectInvert(); });
			selectPanel.Controls.AddRange(new Control[] { _btnAll, _btnNone, _btnInvert });

			_pgExport = new ProgressBar();
			_pgExport.Dock = DockStyle.Fill;
			_pgExport.Minimum = 0;
			_pgExport.Maximum = 100;
			_pgExport.Visible = false;
			_lblResult = new Label();
			_lblResult.AutoSize = true;

			FlowLayoutPanel buttonsPanel = new FlowLayoutPanel();
			buttonsPanel.AutoSize = true;
			buttonsPanel.Dock = DockStyle.Fill;
			buttonsPanel.FlowDirection = FlowDirection.RightToLeft;
			_btnClose = newButton("Base_Close", "Close", delegate { Hide(); });
			_btnExport = newButton("VExport_Button_Export", "Export", _btnExport_Click);
			_btnCancelExport = newButton("Base_Cancel", "Cancel", delegate { if (_controller != null) _controller.cancelExport(); });
			_btnCancelExport.Visible = false;
			buttonsPanel.Controls.AddRange(new Control[] { _btnClose, _btnExport, _btnCancelExport });

			TableLayoutPanel table = new TableLayoutPanel();
			table.Dock = DockStyle.Fill;
			table.ColumnCount = 3;
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.Controls.Add(lblType, 0, 0);
			table.Controls.Add(_cmbExportType, 1, 0);
			table.Controls.Add(lblPath, 0, 1);
			table.Controls.Add(_txtFilePath, 1, 1);
			table.Controls.Add(_btnFilePath, 2, 1);
			table.Controls.Add(lblDates, 0, 2);
			table.Controls.Add(datesPanel, 1, 2);
			table.Controls.Add(_lstData, 0, 3);
			table.SetColumnSpan(_lstData, 3);
			table.Controls.Add(selectPanel, 0, 4);
			table.SetColumnSpan(selectPanel, 3);
			table.Controls.Add(_pgExport, 0, 5);
			table.SetColumnSpan(_pgExport, 3);
			table.Controls.Add(_lblResult, 0, 6);
			table.SetColumnSpan(_lblResult, 3);
			table.Controls.Add(buttonsPanel, 0, 7);
			table.SetColumnSpan(buttonsPanel, 3);
			table.RowCount = 8;
			for (int i = 0; i < table.RowCount; i++)
				table.RowStyles.Add(i == 3 ? new RowStyle(SizeType.Percent, 100) : new RowStyle(SizeType.AutoSize));

			Controls.Add(table);
			AcceptButton = _btnExport;
			ClientSize = new Size(700, 500);
			MinimumSize = new Size(500, 400);
			Name = "VExport";
			Text = "Export";
			localizer1.SetResourceID(this, "VExport_Title");
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			ResumeLayout(false);
			PerformLayout();
		}
	}
}

using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
	/// <summary>
	/// Asks for a calibration file: the zip of the calibrated sensor files that the calibration
	/// saves ("m_cfg_&lt;sensor&gt;.zip"). OK is only possible once the file exists.
	/// </summary>
	public class VOpenCalibration : Form
	{
		private Label _lblFile;
		private TextBox _txtFile;
		private Button _btnBrowse;
		private Button _btnOk;
		private Button _btnCancel;
		private Localizer.Localizer localizer1;

		public VOpenCalibration()
		{
			InitializeComponent();
			localizer1.ResourceManager = TranslationManager.Default;
			updateOk();
		}

		public string getFile()
		{
			return _txtFile.Text;
		}

		private void updateOk()
		{
			_btnOk.Enabled = File.Exists(_txtFile.Text);
		}

		private void _btnBrowse_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog ofd = new OpenFileDialog())
			{
				ofd.CheckFileExists = true;
				ofd.Filter = "zip config|*.zip";
				ofd.Title = Text;
				if (File.Exists(_txtFile.Text))
					ofd.InitialDirectory = Path.GetDirectoryName(_txtFile.Text);
				if (ofd.ShowDialog(this) == DialogResult.OK)
					_txtFile.Text = ofd.FileName;
			}
		}

		private void InitializeComponent()
		{
			localizer1 = new Localizer.Localizer();
			SuspendLayout();
			_lblFile = new Label();
			_lblFile.AutoSize = true;
			_lblFile.Anchor = AnchorStyles.Left;
			_lblFile.Text = TranslationManager.Default.getTranslation("VOpenCalibration_File", "Calibration file");
			_txtFile = new TextBox();
			_txtFile.Dock = DockStyle.Fill;
			_txtFile.TextChanged += delegate { updateOk(); };
			_btnBrowse = new Button();
			_btnBrowse.AutoSize = true;
			_btnBrowse.Text = "...";
			_btnBrowse.Click += new EventHandler(_btnBrowse_Click);
			_btnOk = new Button();
			_btnOk.AutoSize = true;
			_btnOk.Text = "Ok";
			_btnOk.DialogResult = DialogResult.OK;
			localizer1.SetResourceID(_btnOk, "Base_OkButtonText");
			_btnCancel = new Button();
			_btnCancel.AutoSize = true;
			_btnCancel.Text = "Cancel";
			_btnCancel.DialogResult = DialogResult.Cancel;
			localizer1.SetResourceID(_btnCancel, "Base_CancelButtonText");

			FlowLayoutPanel buttons = new FlowLayoutPanel();
			buttons.AutoSize = true;
			buttons.Dock = DockStyle.Fill;
			buttons.FlowDirection = FlowDirection.RightToLeft;
			buttons.Controls.Add(_btnCancel);
			buttons.Controls.Add(_btnOk);

			TableLayoutPanel table = new TableLayoutPanel();
			table.Dock = DockStyle.Fill;
			table.ColumnCount = 3;
			table.RowCount = 2;
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.Controls.Add(_lblFile, 0, 0);
			table.Controls.Add(_txtFile, 1, 0);
			table.Controls.Add(_btnBrowse, 2, 0);
			table.Controls.Add(buttons, 0, 1);
			table.SetColumnSpan(buttons, 3);

			Controls.Add(table);
			AcceptButton = _btnOk;
			CancelButton = _btnCancel;
			ClientSize = new Size(480, 80);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Name = "VOpenCalibration";
			Text = TranslationManager.Default.getTranslation("VOpenCalibration_Title", "Open a calibration file");
			ResumeLayout(false);
			PerformLayout();
		}
	}
}

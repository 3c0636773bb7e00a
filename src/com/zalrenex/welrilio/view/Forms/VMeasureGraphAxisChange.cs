using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using ZedGraph;
using Label = System.Windows.Forms.Label;

namespace com.zalrenex.welrilio.view.Forms
{
	/// <summary>
	/// Small window changing one value axis of a measures graph: its title and its bounds, each
	/// bound either automatic or fixed.
	/// </summary>
	public class VMeasureGraphAxisChange : Form
	{
		private Axis _axis;
		private VMeasuresGraph _graph;
		private TextBox _txtTitle;
		private CheckBox _chkMinAuto;
		private TextBox _txtMin;
		private CheckBox _chkMaxAuto;
		private TextBox _txtMax;
		private Button _btnOk;
		private Button _btnCancel;
		private Localizer.Localizer localizer1;

		public VMeasureGraphAxisChange()
		{
			InitializeComponent();
			localizer1.ResourceManager = TranslationManager.Default;
		}

		/// <summary>
		/// Takes the axis to change and the graph holding it; returns this window to show.
		/// </summary>
		public VMeasureGraphAxisChange setAxis(Axis axis, VMeasuresGraph graph)
		{
			_axis = axis;
			_graph = graph;
			if (axis != null)
			{
				_txtTitle.Text = axis.Title.Text;
				_chkMinAuto.Checked = axis.Scale.MinAuto;
				_chkMaxAuto.Checked = axis.Scale.MaxAuto;
				_txtMin.Text = axis.Scale.Min.ToString(CultureInfo.CurrentCulture);
				_txtMax.Text = axis.Scale.Max.ToString(CultureInfo.CurrentCulture);
			}
			updateEnabled();
			return this;
		}

		private void updateEnabled()
		{
			_txtMin.Enabled = !_chkMinAuto.Checked;
			_txtMax.Enabled = !_chkMaxAuto.Checked;
		}

		/// <summary>
		/// Fixed bounds must be numbers with the minimum below the maximum; otherwise the window stays.
		/// </summary>
		private void _btnOk_Click(object sender, EventArgs e)
		{
			if (_axis == null || _graph == null)
			{
				Close();
				return;
			}
			double min = _axis.Scale.Min, max = _axis.Scale.Max;
			if ((!_chkMinAuto.Checked && !double.TryParse(_txtMin.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out min))
				|| (!_chkMaxAuto.Checked && !double.TryParse(_txtMax.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out max))
				|| (!_chkMinAuto.Checked && !_chkMaxAuto.Checked && min >= max))
			{
				MessageBox.Show(this, TranslationManager.Default.getTranslation("VMeasureGraphAxisChange_Invalid", "The bounds are not valid."), Text);
				return;
			}
			_axis.Title.Text = _txtTitle.Text;
			_axis.Scale.MinAuto = _chkMinAuto.Checked;
			_axis.Scale.MaxAuto = _chkMaxAuto.Checked;
			if (!_chkMinAuto.Checked)
				_axis.Scale.Min = min;
			if (!_chkMaxAuto.Checked)
				_axis.Scale.Max = max;
			_graph.AxisChange();
			_graph.Invalidate();
			Close();
		}

		private void InitializeComponent()
		{
			localizer1 = new Localizer.Localizer();
			SuspendLayout();
			_txtTitle = new TextBox();
			_txtTitle.Dock = DockStyle.Fill;
			_txtMin = new TextBox();
			_txtMin.Dock = DockStyle.Fill;
			_txtMax = new TextBox();
			_txtMax.Dock = DockStyle.Fill;
			_chkMinAuto = new CheckBox();
			_chkMinAuto.AutoSize = true;
			_chkMinAuto.Text = "Auto";
			_chkMinAuto.CheckedChanged += delegate { updateEnabled(); };
			_chkMaxAuto = new CheckBox();
			_chkMaxAuto.AutoSize = true;
			_chkMaxAuto.Text = "Auto";
			_chkMaxAuto.CheckedChanged += delegate { updateEnabled(); };
			_btnOk = new Button();
			_btnOk.AutoSize = true;
			_btnOk.Text = "Ok";
			_btnOk.Click += new EventHandler(_btnOk_Click);
			localizer1.SetResourceID(_btnOk, "Base_OkButtonText");
			_btnCancel = new Button();
			_btnCancel.AutoSize = true;
			_btnCancel.Text = "Cancel";
			_btnCancel.Click += delegate { Close(); };
			localizer1.SetResourceID(_btnCancel, "Base_CancelButtonText");

			TableLayoutPanel table = new TableLayoutPanel();
			table.Dock = DockStyle.Fill;
			table.ColumnCount = 3;
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.Controls.Add(newLabel(TranslationManager.Default.getTranslation("VMeasureGraphAxisChange_Title", "Title")), 0, 0);
			table.Controls.Add(_txtTitle, 1, 0);
			table.SetColumnSpan(_txtTitle, 2);
			table.Controls.Add(newLabel(TranslationManager.Default.getTranslation("VMeasureGraphAxisChange_Min", "Minimum")), 0, 1);
			table.Controls.Add(_txtMin, 1, 1);
			table.Controls.Add(_chkMinAuto, 2, 1);
			table.Controls.Add(newLabel(TranslationManager.Default.getTranslation("VMeasureGraphAxisChange_Max", "Maximum")), 0, 2);
			table.Controls.Add(_txtMax, 1, 2);
			table.Controls.Add(_chkMaxAuto, 2, 2);
			FlowLayoutPanel buttons = new FlowLayoutPanel();
			buttons.AutoSize = true;
			buttons.Dock = DockStyle.Fill;
			buttons.FlowDirection = FlowDirection.RightToLeft;
			buttons.Controls.Add(_btnCancel);
			buttons.Controls.Add(_btnOk);
			table.Controls.Add(buttons, 0, 3);
			table.SetColumnSpan(buttons, 3);
			table.RowCount = 4;

			Controls.Add(table);
			AcceptButton = _btnOk;
			CancelButton = _btnCancel;
			ClientSize = new Size(320, 130);
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Name = "VMeasureGraphAxisChange";
			Text = TranslationManager.Default.getTranslation("VMeasureGraphAxisChange_Text", "Axis");
			ResumeLayout(false);
		}

		private static Label newLabel(string text)
		{
			Label l = new Label();
			l.AutoSize = true;
			l.Anchor = AnchorStyles.Left;
			l.Text = text;
			return l;
		}
	}
}

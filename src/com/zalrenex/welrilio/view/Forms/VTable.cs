using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
	/// <summary>
	/// Dialog editing a table of numbers given as text (tab-separated columns, one row a line),
	/// with a column header each.
	/// </summary>
	public class VTable : Form
	{
		private TableControl _table;
		private Button _btnOk;
		private Button _btnCancel;
		private Localizer.Localizer localizer1;

		public VTable()
		{
			InitializeComponent();
			localizer1.ResourceManager = TranslationManager.Default;
		}

		/// <summary>
		/// Translations of the column names, from the template of the edited field.
		/// </summary>
		public ResourceManager LocalizerLocal
		{
			get { return _table.LocalizerLocal; }
			set { _table.LocalizerLocal = value; }
		}

		/// <summary>
		/// Shows the table; true when the user validated it.
		/// </summary>
		public bool ShowDialog(string value, string[] columns)
		{
			_table.setColumns(columns);
			_table.Text = value;
			return ShowDialog(ViewServices.getMainForm()) == DialogResult.OK;
		}

		public string getText()
		{
			return _table.Text;
		}

		private void InitializeComponent()
		{
			localizer1 = new Localizer.Localizer();
			SuspendLayout();
			_table = new TableControl();
			_table.Dock = DockStyle.Fill;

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
			buttons.Dock = DockStyle.Bottom;
			buttons.FlowDirection = FlowDirection.RightToLeft;
			buttons.Controls.Add(_btnOk);
			buttons.Controls.Add(_btnCancel);

			Controls.Add(_table);
			Controls.Add(buttons);
			AcceptButton = _btnOk;
			CancelButton = _btnCancel;
			ClientSize = new Size(450, 400);
			MinimumSize = new Size(300, 250);
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			Name = "VTable";
			Text = "Table";
			ResumeLayout(false);
			PerformLayout();
		}
	}
}

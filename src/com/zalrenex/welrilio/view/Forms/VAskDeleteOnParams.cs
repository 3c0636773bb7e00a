using System;
using System.Drawing;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
	/// <summary>
	/// Asks, when parameters are sent, whether the data stored in the device is deleted with them.
	/// </summary>
	public class VAskDeleteOnParams : Form, IVAskDeleteOnParams
	{
		private Label _lblQuestion;
		private Button _btnDelete;
		private Button _btnKeep;
		private Localizer.Localizer localizer1;

		public VAskDeleteOnParams()
		{
			InitializeComponent();
			localizer1.ResourceManager = TranslationManager.Default;
		}

		/// <summary>
		/// True when the user chose to delete the stored data.
		/// </summary>
		public bool AskDeleteOnParams()
		{
			return ShowDialog(ViewServices.getMainForm()) == DialogResult.Yes;
		}

		private void InitializeComponent()
		{
			localizer1 = new Localizer.Localizer();
			SuspendLayout();
			_lblQuestion = new Label();
			_lblQuestion.Dock = DockStyle.Fill;
			_lblQuestion.Padding = new Padding(10);
			_lblQuestion.Text = TranslationManager.Default.getTranslation("VAskDeleteOnParams_Text", "The parameters are about to change. Delete the measures stored in the device?");
			_btnDelete = new Button();
			_btnDelete.AutoSize = true;
			_btnDelete.Text = "Yes";
			_btnDelete.DialogResult = DialogResult.Yes;
			localizer1.SetResourceID(_btnDelete, "Base_Yes");
			_btnKeep = new Button();
			_btnKeep.AutoSize = true;
			_btnKeep.Text = "No";
			_btnKeep.DialogResult = DialogResult.No;
			localizer1.SetResourceID(_btnKeep, "Base_No");

			FlowLayoutPanel buttons = new FlowLayoutPanel();
			buttons.AutoSize = true;
			buttons.Dock = DockStyle.Bottom;
			buttons.FlowDirection = FlowDirection.RightToLeft;
			buttons.Controls.Add(_btnKeep);
			buttons.Controls.Add(_btnDelete);

			Controls.Add(_lblQuestion);
			Controls.Add(buttons);
			// Keeping the data is the safe answer, also for Escape.
			AcceptButton = _btnKeep;
			CancelButton = _btnKeep;
			ClientSize = new Size(400, 120);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ControlBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Name = "VAskDeleteOnParams";
			Text = TranslationManager.Default.getTranslation("VAskDeleteOnParams_Title", "Parameters");
			ResumeLayout(false);
		}
	}
}

/*
 * Dialog that asks for a config name. The OK and save-and-send-remote buttons both close it with
 * DialogResult.OK, so the caller tells them apart afterwards through isSendToFtp and reads the
 * name through getName.
 */
using System;
using System.Windows.Forms;
using com.zalrenex.welrilio.model;

namespace com.zalrenex.welrilio.view.Forms
{
	public partial class VAskConfigName : Form
	{
		/// <summary>
		/// Reset on every Load, so a dialog shown again starts without the remote send request.
		/// </summary>
		protected bool _sendToFtp = false;

		public VAskConfigName()
		{
			InitializeComponent();
			localizer1.ResourceManager = TranslationManager.Default;

			// Enabled up front so the dialog can be confirmed with an empty name.
			_btnOk.Enabled = true;

			_btnSaveAndGo.Visible = Settings.Instance.HasRemoteConfigConfigured;
			_btnSaveAndGo.Enabled = true;
			_btnSaveAndGo.Text = TranslationManager.Default.t("VAskConfigName_Button_SaveAndSendRemote");
		}

		private void _txtName_SelectAll(object sender, EventArgs e)
		{
			if(Visible)
				_txtName.Focus();
		}

		public string getName()
		{
			return _txtName.Text;
		}

		public bool isDefaultTemplate()
		{
			return _chkAsDefault.Checked;
		}

		private void VAskConfigName_Load(object sender, EventArgs e)
		{
			if(Visible)
			{
				_txtName.Focus();
			}
			_sendToFtp = false;
			_btnSaveAndGo.Visible = Settings.Instance.HasRemoteConfigConfigured;
		}

		private void VAskConfigName_Shown(object sender, EventArgs e)
		{
			if(Visible)
				_txtName.Focus();
		}

		private void _txtName_TextChanged(object sender, EventArgs e)
		{
			_btnOk.Enabled = true;
		}

		public void changeToBaseText(string title, string comment, string value)
		{
			_chkAsDefault.Visible = false;
			Text = title;
			label1.Text = comment;
			_txtName.Text = value;
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
		}

		public bool isSendToFtp()
		{
			return _sendToFtp;
		}

		private void _btnSaveAndGo_Click(object sender, EventArgs e)
		{
			_sendToFtp = true;
			// Clicking OK closes the dialog through that button's DialogResult, after the flag has
			// been set.
			_btnOk.PerformClick();
		}
	}
}

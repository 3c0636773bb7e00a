using System;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
	/// <summary>
	/// Asks the name of a user template and whether it is the default one: the configuration name
	/// dialog without its send-to-remote button, since a template is only saved locally.
	/// </summary>
	public class VAskTemplateName : VAskConfigName
	{
		public VAskTemplateName()
		{
			Name = "VAskTemplateName";
		}

		public string getTemplateName()
		{
			return getName();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			foreach (Control c in Controls.Find("_btnSaveAndGo", true))
			{
				c.Visible = false;
			}
		}
	}
}

using System;
using System.Drawing;
using System.Windows.Forms;
using com.zalrenex.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
	/// <summary>
	/// Flat button launching an action (a test, a browse): drawn in the highlight colors so it
	/// stands apart from the fields around it, greyed while disabled (e.g. while the test runs).
	/// </summary>
	public class ActionButton : FlatButton
	{
		public ActionButton()
		{
			AutoSize = true;
			FlatAppearance.BorderColor = SystemColors.Highlight;
			FlatAppearance.MouseOverBackColor = SystemColors.GradientInactiveCaption;
			FlatAppearance.MouseDownBackColor = SystemColors.GradientActiveCaption;
			updateColors();
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			updateColors();
			base.OnEnabledChanged(e);
		}

		private void updateColors()
		{
			ForeColor = Enabled ? SystemColors.Highlight : SystemColors.GrayText;
			FlatAppearance.BorderColor = Enabled ? SystemColors.Highlight : SystemColors.ControlDark;
		}
	}
}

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
			// the designer's 23 pixels kept in the dialogs' 25-pixel rows (Mono fits a control to its
			// cell less its margins and draws no text on a button under 22 pixels)
			Margin = new Padding(3, 1, 3, 1);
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

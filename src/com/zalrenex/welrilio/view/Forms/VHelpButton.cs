using System;
using System.Drawing;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
	/// <summary>
	/// Help button of the dialogs: the question mark before its text.
	/// </summary>
	public class VHelpButton : Button
	{
		private static Image _helpImage;

		public VHelpButton()
		{
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			if (_helpImage == null)
				_helpImage = new Bitmap(SystemIcons.Question.ToBitmap(), 16, 16);
			Image = _helpImage;
			ImageAlign = ContentAlignment.MiddleLeft;
			TextImageRelation = TextImageRelation.ImageBeforeText;
		}
	}
}

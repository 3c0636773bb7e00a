using System;
using System.Drawing;
using System.Windows.Forms;

namespace com.zalrenex.Windows.Forms
{
    /// <summary>
    /// Button drawn flat, with a thin border that takes the highlight color under the mouse.
    /// </summary>
    public class FlatButton : Button
    {
        public FlatButton()
        {
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 1;
            FlatAppearance.BorderColor = SystemColors.ControlDark;
            FlatAppearance.MouseOverBackColor = SystemColors.ControlLight;
        }
    }
}

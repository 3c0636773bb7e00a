using System;
using System.Windows.Forms;

namespace com.zalrenex.Windows.Forms
{
    /// <summary>
    /// Compact button: no inner padding and a thin margin, for small actions beside fields.
    /// </summary>
    public class LittleButton : Button
    {
        public LittleButton()
        {
            Padding = new Padding(0);
            Margin = new Padding(1);
        }
    }
}

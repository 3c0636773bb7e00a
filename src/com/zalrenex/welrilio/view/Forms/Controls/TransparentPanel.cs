/*
 * Panel that adds an extra extended window style bit when its native window is created, and paints
 * its whole client area with BackColor.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms.Controls
{
    public class TransparentPanel : Panel
    {
        protected override CreateParams CreateParams
        {
            get { var p = base.CreateParams; p.ExStyle |= 0x20; return p; }
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.FillRectangle(new SolidBrush(BackColor), ClientRectangle);
        }
    }
}

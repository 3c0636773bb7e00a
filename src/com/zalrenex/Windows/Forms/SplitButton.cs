using System;
using System.Drawing;
using System.Windows.Forms;

namespace com.zalrenex.Windows.Forms
{
    /// <summary>
    /// Button that, with ShowSplit on and a SplitMenuStrip, drops its menu below itself when
    /// clicked (a small arrow marks it); otherwise a plain button raising Click.
    /// </summary>
    public class SplitButton : Button
    {
        private const int SplitWidth = 14;
        private bool _showSplit;
        private ContextMenuStrip _splitMenuStrip;

        public bool ShowSplit
        {
            get { return _showSplit; }
            set { _showSplit = value; Invalidate(); if (Parent != null) Parent.PerformLayout(); }
        }

        public ContextMenuStrip SplitMenuStrip
        {
            get { return _splitMenuStrip; }
            set { _splitMenuStrip = value; }
        }

        private bool isSplit()
        {
            return _showSplit && _splitMenuStrip != null;
        }

        protected override void OnClick(EventArgs e)
        {
            if (isSplit())
            {
                _splitMenuStrip.Show(this, new Point(0, Height));
                return;
            }
            base.OnClick(e);
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            Size s = base.GetPreferredSize(proposedSize);
            if (_showSplit)
            {
                s.Width += SplitWidth;
            }
            return s;
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            base.OnPaint(pevent);
            if (!_showSplit)
            {
                return;
            }
            // Down arrow at the right side.
            int x = Width - SplitWidth + 3;
            int y = Height / 2 - 2;
            Color c = Enabled ? ForeColor : SystemColors.GrayText;
            using (Brush b = new SolidBrush(c))
            {
                pevent.Graphics.FillPolygon(b, new Point[] { new Point(x, y), new Point(x + 7, y), new Point(x + 3, y + 4) });
            }
        }
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace com.zalrenex.Windows.Forms
{
    /// <summary>
    /// Borderless window floating above the form, shown below the control it belongs to
    /// (UserControl) and kept inside the screen; subclasses fill it and call Hide when done.
    /// </summary>
    public class FloatingPopupBase : Form
    {
        private Control _userControl;

        public FloatingPopupBase()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;
        }

        /// <summary>
        /// The control below which the popup opens.
        /// </summary>
        public Control UserControl
        {
            get { return _userControl; }
            set { _userControl = value; }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            if (Visible && _userControl != null && _userControl.IsHandleCreated)
            {
                Point p = _userControl.PointToScreen(new Point(0, _userControl.Height));
                Rectangle screen = Screen.FromControl(_userControl).WorkingArea;
                if (p.X + Width > screen.Right)
                    p.X = screen.Right - Width;
                if (p.Y + Height > screen.Bottom)
                    p.Y = _userControl.PointToScreen(Point.Empty).Y - Height;
                Location = p;
            }
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// Closing the window (Alt+F4) only hides it, so it can be shown again.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}

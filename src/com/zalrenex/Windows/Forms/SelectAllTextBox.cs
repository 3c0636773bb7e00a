using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace com.zalrenex.Windows.Forms
{
    /// <summary>
    /// TextBox that selects all on focus and validates its text by a TextType; the behaviour is
    /// held by TextBoxHelper.
    /// </summary>
    public class SelectAllTextBox : TextBox, IReadOnly
    {
        private TextBoxHelper _helper;
        private bool _settingText;

        public SelectAllTextBox()
        {
            _helper = new TextBoxHelper(this);
        }

        [Category("Behavior")]
        [Description("Type of element in the Control")]
        [DefaultValue(TextType.Text)]
        public TextType TextType
        {
            get { return _helper.TextType; }
            set { _helper.TextType = value; }
        }

        [Category("Behavior")]
        [Description("Allow Empty elements")]
        [DefaultValue(true)]
        public bool AllowEmpty
        {
            get { return _helper.AllowEmpty; }
            set { _helper.AllowEmpty = value; }
        }

        [Category("Behavior")]
        [Description("Format to use after the validation. See the string.Format fonction for description.")]
        [DefaultValue(null)]
        public string FormatOnValidating
        {
            get { return _helper.FormatOnValidating; }
            set { _helper.FormatOnValidating = value; }
        }

        /// <summary>
        /// Text set from code is validated for the TextType like typed text; a value that does
        /// not fit a number type leaves the text unchanged.
        /// </summary>
        public override string Text
        {
            get { return base.Text; }
            set
            {
                // The helper writes back through this property: that write goes to the box.
                if (_helper == null || _settingText)
                {
                    base.Text = value;
                    return;
                }
                _settingText = true;
                try
                {
                    _helper.Text = value;
                }
                finally
                {
                    _settingText = false;
                }
            }
        }

        protected override void OnEnter(EventArgs e)
        {
            _helper.OnEnter();
            base.OnEnter(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            _helper.OnLostFocus();
            base.OnLostFocus(e);
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            _helper.OnMouseUp(mevent);
            base.OnMouseUp(mevent);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            _helper.OnKeyDown(e);
            base.OnKeyDown(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            _helper.OnKeyPress(e);
            base.OnKeyPress(e);
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            _helper.OnValidating(e);
            base.OnValidating(e);
        }

        public override bool PreProcessMessage(ref Message msg)
        {
            Message m = msg;
            _helper.PreProcessMessage(ref m);
            // Ctrl+Z was turned into an undo message: run it here, it would not be dispatched.
            if (m.Msg == TextBoxHelper.WM_UNDO && msg.Msg != TextBoxHelper.WM_UNDO)
            {
                WndProc(ref m);
                return true;
            }
            // Delete already done part-wise by the helper (or refused when read-only): drop the
            // key; a plain text field deletes as usual.
            if (m.Msg == 0 && (ReadOnly || TextType != TextType.Text))
            {
                return true;
            }
            return base.PreProcessMessage(ref msg);
        }

        protected override void WndProc(ref Message m)
        {
            if (_helper.WndProc(ref m))
            {
                return;
            }
            base.WndProc(ref m);
        }
    }
}

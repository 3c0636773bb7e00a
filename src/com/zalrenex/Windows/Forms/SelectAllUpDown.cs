using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace com.zalrenex.Windows.Forms
{
    /// <summary>
    /// NumericUpDown that selects all on focus and edits its number through a TextBoxHelper
    /// (integer or decimal, signed when AllowNegative).
    /// </summary>
    public class SelectAllUpDown : NumericUpDown, IReadOnly
    {
        private TextBoxHelper _helper;
        private bool _allowNegative = true;
        private bool _validateOnTyping = true;
        private bool _typingValidation;

        public SelectAllUpDown()
        {
            _helper = new TextBoxHelper(this);
            updateTextType();
        }

        [Category("Behavior")]
        [Description("Allow a minus sign")]
        [DefaultValue(true)]
        public bool AllowNegative
        {
            get { return _allowNegative; }
            set { _allowNegative = value; updateTextType(); }
        }

        [Category("Behavior")]
        [Description("Update the value while typing instead of on validation")]
        [DefaultValue(true)]
        public bool ValidateOnTyping
        {
            get { return _validateOnTyping; }
            set { _validateOnTyping = value; }
        }

        /// <summary>
        /// The edit box inside the control.
        /// </summary>
        protected TextBox getTextBox()
        {
            foreach (Control c in Controls)
            {
                if (c is TextBox)
                {
                    return (TextBox)c;
                }
            }
            return null;
        }

        public int SelectionStart
        {
            get { TextBox t = getTextBox(); return t == null ? 0 : t.SelectionStart; }
            set { TextBox t = getTextBox(); if (t != null) t.SelectionStart = value; }
        }

        public int SelectionLength
        {
            get { TextBox t = getTextBox(); return t == null ? 0 : t.SelectionLength; }
            set { TextBox t = getTextBox(); if (t != null) t.SelectionLength = value; }
        }

        public void SelectAll()
        {
            Select(0, Text.Length);
        }

        /// <summary>
        /// The helper's type follows AllowNegative and DecimalPlaces.
        /// </summary>
        private void updateTextType()
        {
            if (DecimalPlaces > 0)
            {
                _helper.TextType = _allowNegative ? TextType.Decimal : TextType.PositiveDecimal;
            }
            else
            {
                _helper.TextType = _allowNegative ? TextType.Integer : TextType.PositiveInteger;
            }
        }

        // Read-only: the arrows do not step the value either.
        public override void UpButton()
        {
            if (!ReadOnly)
            {
                base.UpButton();
            }
        }

        public override void DownButton()
        {
            if (!ReadOnly)
            {
                base.DownButton();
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
            updateTextType();
            _helper.OnKeyDown(e);
            base.OnKeyDown(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            updateTextType();
            _helper.OnKeyPress(e);
            base.OnKeyPress(e);
        }

        /// <summary>
        /// With ValidateOnTyping, a typed number within Minimum..Maximum becomes the Value at once
        /// (ValueChanged is raised); the typed text and caret are kept.
        /// </summary>
        protected override void OnTextBoxTextChanged(object source, EventArgs e)
        {
            base.OnTextBoxTextChanged(source, e);
            if (_helper == null || !_validateOnTyping || _typingValidation || !UserEdit)
            {
                return;
            }
            decimal d;
            if (!decimal.TryParse(Text, NumberStyles.Number, _helper.getFormat(), out d) || d < Minimum || d > Maximum)
            {
                return;
            }
            _typingValidation = true;
            try
            {
                string text = Text;
                int start = SelectionStart;
                int length = SelectionLength;
                Value = d;
                // Written to the edit box itself: the control's Text would be formatted again.
                TextBox box = getTextBox();
                if (box != null && box.Text != text)
                {
                    box.Text = text;
                    box.SelectionStart = start;
                    box.SelectionLength = length;
                }
            }
            finally
            {
                _typingValidation = false;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace com.zalrenex.Windows.Forms
{
    /// <summary>
    /// ComboBox that looks up the item starting with the typed text, shows focus and change by
    /// its back color, can be read-only, sizes itself and its drop-down to its items and can
    /// draw an image of an ImageList before each item.
    /// </summary>
    public class LookupComboBox : ComboBox, IReadOnly
    {
        private bool _allowTypeAllSymbols = true;
        private bool _autoSizeDropDown;
        private bool _writeValueOnItemChanged;
        private bool _readOnly;
        private bool _changed;
        private int _lookupIndex = -1;
        private AutoSizeMode _autoSizeMode = AutoSizeMode.GrowOnly;
        private Color _backColor = Color.Empty;
        private Color _focusBackColor = Color.FromArgb(230, 230, 255);
        private Color _changedBackColor = Color.FromArgb(255, 224, 192);
        private ImageList _imageList;
        private Dictionary<object, int> _itemImages = new Dictionary<object, int>();

        /// <summary>
        /// When false, only text that leads to an item can be typed.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(true)]
        public bool AllowTypeAllSymbols
        {
            get { return _allowTypeAllSymbols; }
            set { _allowTypeAllSymbols = value; }
        }

        /// <summary>
        /// When true, the drop-down is widened to its widest item each time it opens.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(false)]
        public bool AutoSizeDropDown
        {
            get { return _autoSizeDropDown; }
            set { _autoSizeDropDown = value; }
        }

        /// <summary>
        /// When true, the item found while typing is selected at once (its value is written and
        /// the change events raised) and the rest of its text completed; when false, the item
        /// matching the text is selected when the control is left.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(false)]
        public bool WriteValueOnItemChanged
        {
            get { return _writeValueOnItemChanged; }
            set { _writeValueOnItemChanged = value; }
        }

        [Category("Layout")]
        [DefaultValue(AutoSizeMode.GrowOnly)]
        public AutoSizeMode AutoSizeMode
        {
            get { return _autoSizeMode; }
            set { _autoSizeMode = value; PerformLayout(); }
        }

        [Category("Appearance")]
        public Color FocusBackColor
        {
            get { return _focusBackColor; }
            set { _focusBackColor = value; updateBackColor(); }
        }

        /// <summary>
        /// Back color once the user has changed the value, until the code sets it again.
        /// </summary>
        [Category("Appearance")]
        public Color ChangedBackColor
        {
            get { return _changedBackColor; }
            set { _changedBackColor = value; updateBackColor(); }
        }

        /// <summary>
        /// The color set by the code; the color shown also depends on focus, change and ReadOnly.
        /// </summary>
        public override Color BackColor
        {
            get { return _backColor.IsEmpty ? base.BackColor : _backColor; }
            set { _backColor = value; updateBackColor(); }
        }

        [Category("Behavior")]
        [DefaultValue(false)]
        public bool ReadOnly
        {
            get { return _readOnly; }
            set { _readOnly = value; updateBackColor(); }
        }

        /// <summary>
        /// Images drawn before the items (owner drawn combos), chosen by SetItemImage.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(null)]
        public ImageList ImageList
        {
            get { return _imageList; }
            set { _imageList = value; Invalidate(); }
        }

        public void SetItemImage(object item, int imageIndex)
        {
            if (item == null)
            {
                return;
            }
            _itemImages[item] = imageIndex;
            Invalidate();
        }

        /// <summary>
        /// Index of the first item whose text starts with the given text (case ignored), or -1.
        /// </summary>
        public int lookup(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return -1;
            }
            return FindString(text);
        }

        private void updateBackColor()
        {
            Color c = _backColor.IsEmpty ? SystemColors.Window : _backColor;
            if (_readOnly)
            {
                c = SystemColors.Control;
            }
            else if (ContainsFocus)
            {
                if (!_focusBackColor.IsEmpty)
                    c = _focusBackColor;
            }
            else if (_changed && !_changedBackColor.IsEmpty)
            {
                c = _changedBackColor;
            }
            if (base.BackColor != c)
            {
                base.BackColor = c;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Read-only: no key may change the selection.
            if (_readOnly && e.KeyCode != Keys.Tab && e.KeyCode != Keys.Left && e.KeyCode != Keys.Right
                && e.KeyCode != Keys.Home && e.KeyCode != Keys.End && !e.Control)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            base.OnKeyDown(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (e.Handled)
            {
                return;
            }
            if (_readOnly)
            {
                e.Handled = true;
                return;
            }
            if (char.IsControl(e.KeyChar) || DropDownStyle == ComboBoxStyle.DropDownList)
            {
                return;
            }

            // The typed text is the text before the caret plus the key; what follows the caret
            // is the completion of a former lookup.
            string typed = Text.Substring(0, Math.Min(SelectionStart, Text.Length)) + e.KeyChar;
            int index = lookup(typed);
            _lookupIndex = index;
            if (index >= 0)
            {
                if (_writeValueOnItemChanged)
                {
                    e.Handled = true;
                    if (SelectedIndex != index)
                    {
                        SelectedIndex = index;
                    }
                    Text = GetItemText(Items[index]);
                    SelectionStart = typed.Length;
                    SelectionLength = Text.Length - typed.Length;
                }
            }
            else if (!_allowTypeAllSymbols)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// On leaving, text naming an item selects it; text naming none is set back to the
        /// selected item unless any text is allowed.
        /// </summary>
        protected override void OnValidating(CancelEventArgs e)
        {
            if (!_readOnly && DropDownStyle != ComboBoxStyle.DropDownList)
            {
                int index = FindStringExact(Text);
                if (index < 0 && _lookupIndex >= 0 && !_allowTypeAllSymbols)
                {
                    index = _lookupIndex;
                }
                if (index >= 0)
                {
                    if (SelectedIndex != index)
                    {
                        SelectedIndex = index;
                    }
                }
                else if (!_allowTypeAllSymbols && SelectedIndex >= 0)
                {
                    Text = GetItemText(SelectedItem);
                }
            }
            _lookupIndex = -1;
            base.OnValidating(e);
        }

        protected override void OnDropDown(EventArgs e)
        {
            if (_readOnly)
            {
                DroppedDown = false;
                return;
            }
            if (_autoSizeDropDown)
            {
                SetDropDownWidth(this);
            }
            base.OnDropDown(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (_readOnly)
            {
                HandledMouseEventArgs he = e as HandledMouseEventArgs;
                if (he != null)
                {
                    he.Handled = true;
                }
                return;
            }
            base.OnMouseWheel(e);
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            updateBackColor();
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            updateBackColor();
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            // A change made while the user is in the control is his; one made by the code clears
            // the mark.
            _changed = ContainsFocus;
            updateBackColor();
            base.OnSelectedIndexChanged(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            if (ContainsFocus)
            {
                _changed = true;
            }
            base.OnTextChanged(e);
        }

        /// <summary>
        /// With AutoSize, the width fits the widest item (never below the set width in GrowOnly).
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            Size s = base.GetPreferredSize(proposedSize);
            if (AutoSize)
            {
                int w = getItemsWidth(this) + SystemInformation.VerticalScrollBarWidth + 8;
                if (_imageList != null)
                {
                    w += _imageList.ImageSize.Width + 2;
                }
                if (_autoSizeMode == AutoSizeMode.GrowOnly && Width > w)
                {
                    w = Width;
                }
                s.Width = Math.Max(w, MinimumSize.Width);
                if (MaximumSize.Width > 0)
                {
                    s.Width = Math.Min(s.Width, MaximumSize.Width);
                }
            }
            return s;
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            base.OnMeasureItem(e);
            if (_imageList != null && e.ItemHeight < _imageList.ImageSize.Height)
            {
                e.ItemHeight = _imageList.ImageSize.Height;
            }
        }

        /// <summary>
        /// Owner drawn: the item's image (SetItemImage) then its text.
        /// </summary>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (e.Index < 0 || e.Index >= Items.Count)
            {
                base.OnDrawItem(e);
                return;
            }
            e.DrawBackground();
            object item = Items[e.Index];
            int x = e.Bounds.Left;
            int image;
            if (_imageList != null && _itemImages.TryGetValue(item, out image) && image >= 0 && image < _imageList.Images.Count)
            {
                _imageList.Draw(e.Graphics, x, e.Bounds.Top + (e.Bounds.Height - _imageList.ImageSize.Height) / 2, image);
                x += _imageList.ImageSize.Width + 2;
            }
            TextRenderer.DrawText(e.Graphics, GetItemText(item), e.Font,
                new Rectangle(x, e.Bounds.Top, e.Bounds.Right - x, e.Bounds.Height), e.ForeColor,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }

        private static int getItemsWidth(ComboBox combo)
        {
            int w = 0;
            foreach (object item in combo.Items)
            {
                w = Math.Max(w, TextRenderer.MeasureText(combo.GetItemText(item), combo.Font).Width);
            }
            return w;
        }

        /// <summary>
        /// Widens the drop-down of a combo to its widest item (plus a scroll bar when the list
        /// scrolls); never narrower than the combo.
        /// </summary>
        public static void SetDropDownWidth(ComboBox combo)
        {
            int w = getItemsWidth(combo) + 4;
            if (combo.Items.Count > combo.MaxDropDownItems)
            {
                w += SystemInformation.VerticalScrollBarWidth;
            }
            combo.DropDownWidth = Math.Max(w, combo.Width);
        }
    }
}

// Stand-in for the CheckBoxComboBox library: a combo box whose drop-down is a list of check boxes.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace com.zalrenex.Windows.Forms
{
    /// <summary>Look of the check boxes of the drop-down list.</summary>
    public class CheckBoxProperties
    {
        public Font Font { get; set; }
        public Color ForeColor { get; set; } = SystemColors.ControlText;
        public Padding Margin { get; set; }
        public Padding Padding { get; set; }
    }

    /// <summary>
    /// Shows the checked items joined by ", " as its Text; clicking opens a drop-down of check boxes, one per item.
    /// TextChanged is raised when a check changes.
    /// </summary>
    public class CheckBoxComboBox : UserControl
    {
        private readonly CheckedListBox _list;
        private readonly ToolStripDropDown _drop;
        private readonly ToolStripControlHost _host;
        private CheckBoxProperties _checkBoxProperties = new CheckBoxProperties();
        private string _text = "";

        public CheckBoxComboBox()
        {
            _list = new CheckedListBox { CheckOnClick = true, BorderStyle = BorderStyle.None, IntegralHeight = false };
            _list.ItemCheck += (s, e) => BeginInvokeIfCreated(updateText);
            _host = new ToolStripControlHost(_list) { Margin = Padding.Empty, Padding = Padding.Empty, AutoSize = false };
            _drop = new ToolStripDropDown { Padding = Padding.Empty };
            _drop.Items.Add(_host);
            SetStyle(ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            BackColor = SystemColors.Window;
            Size = new Size(121, 21);
        }

        /// <summary>The items; their check state is kept by the drop-down list.</summary>
        public CheckedListBox.ObjectCollection Items
        {
            get { return _list.Items; }
        }

        public CheckedListBox.CheckedItemCollection CheckedItems
        {
            get { return _list.CheckedItems; }
        }

        public ComboBoxStyle DropDownStyle { get; set; } = ComboBoxStyle.DropDownList;

        /// <summary>Member shown for each item in the Text; empty: the item's ToString.</summary>
        public string DisplayMemberSingleItem { get; set; } = "";

        public CheckBoxProperties CheckBoxProperties
        {
            get { return _checkBoxProperties; }
            set
            {
                _checkBoxProperties = value ?? new CheckBoxProperties();
                if (_checkBoxProperties.Font != null) _list.Font = _checkBoxProperties.Font;
                _list.ForeColor = _checkBoxProperties.ForeColor;
                _list.Margin = _checkBoxProperties.Margin;
                _list.Padding = _checkBoxProperties.Padding;
            }
        }

        public void SetItemChecked(int index, bool value)
        {
            _list.SetItemChecked(index, value);
            updateText();
        }

        public bool GetItemChecked(int index)
        {
            return _list.GetItemChecked(index);
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get { return _text; }
            set
            {
                // Checks the items named in the text.
                string[] names = (value ?? "").Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < _list.Items.Count; i++) _list.SetItemChecked(i, Array.IndexOf(names, display(_list.Items[i])) >= 0);
                updateText();
            }
        }

        private void BeginInvokeIfCreated(Action a)
        {
            // ItemCheck comes before the check changes: the text is built once it has.
            if (IsHandleCreated) BeginInvoke(a);
            else a();
        }

        private string display(object item)
        {
            if (item == null) return "";
            if (!string.IsNullOrEmpty(DisplayMemberSingleItem))
            {
                PropertyDescriptor p = TypeDescriptor.GetProperties(item).Find(DisplayMemberSingleItem, true);
                if (p != null) return Convert.ToString(p.GetValue(item));
            }
            return item.ToString();
        }

        private void updateText()
        {
            StringBuilder sb = new StringBuilder();
            foreach (object o in _list.CheckedItems)
            {
                if (sb.Length > 0) sb.Append(", ");
                sb.Append(display(o));
            }
            string t = sb.ToString();
            if (t == _text) return;
            _text = t;
            Invalidate();
            OnTextChanged(EventArgs.Empty);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            if (e.Button == MouseButtons.Left && Enabled) showDropDown();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.F4 || (e.Alt && e.KeyCode == Keys.Down) || e.KeyCode == Keys.Space)
            {
                showDropDown();
                e.Handled = true;
            }
        }

        private void showDropDown()
        {
            int h = Math.Min(300, Math.Max(_list.ItemHeight, _list.ItemHeight * _list.Items.Count) + 4);
            _host.Size = new Size(Width, h);
            _list.Size = _host.Size;
            _drop.Show(this, new Point(0, Height));
            // Mono's host leaves the list lower than its top: it is put back at the top of the drop-down.
            _list.Location = Point.Empty;
            _list.Focus();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle r = ClientRectangle;
            using (SolidBrush b = new SolidBrush(Enabled ? BackColor : SystemColors.Control)) e.Graphics.FillRectangle(b, r);
            ControlPaint.DrawBorder3D(e.Graphics, r, Border3DStyle.Sunken);
            int bw = SystemInformation.VerticalScrollBarWidth;
            Rectangle button = new Rectangle(r.Right - bw - 2, r.Top + 2, bw, r.Height - 4);
            ControlPaint.DrawComboButton(e.Graphics, button, Enabled ? ButtonState.Normal : ButtonState.Inactive);
            Rectangle text = new Rectangle(r.Left + 3, r.Top, button.Left - r.Left - 4, r.Height);
            TextRenderer.DrawText(e.Graphics, _text, Font, text, Enabled ? ForeColor : SystemColors.GrayText,
                TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
            if (Focused) ControlPaint.DrawFocusRectangle(e.Graphics, Rectangle.Inflate(text, -1, -3));
        }

        protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); Invalidate(); }
        protected override void OnLostFocus(EventArgs e) { base.OnLostFocus(e); Invalidate(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _drop.Dispose();
            base.Dispose(disposing);
        }
    }
}

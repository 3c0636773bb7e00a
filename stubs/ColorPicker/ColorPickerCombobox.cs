// Stand-in for the ColorPicker library: a drop-down list of colours, each drawn as a swatch.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ColorPicker
{
    /// <summary>
    /// Combo box listing the known web colours; "Other..." opens the colour dialog. SelectedItem is the chosen
    /// colour and SelectedItemChanged is raised when it changes.
    /// </summary>
    public class ColorPickerCombobox : ComboBox
    {
        private const string other = "...";
        private Color _selected = Color.Black;
        private bool _setting;

        public event EventHandler SelectedItemChanged;

        public ColorPickerCombobox()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            DrawMode = DrawMode.OwnerDrawFixed;
            foreach (PropertyInfo p in typeof(Color).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                if (p.PropertyType == typeof(Color))
                {
                    Color c = (Color)p.GetValue(null, null);
                    if (c.A == 255) base.Items.Add(c);
                }
            }
            base.Items.Add(other);
            select(_selected);
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public new Color SelectedItem
        {
            get { return _selected; }
            set
            {
                bool changed = value.ToArgb() != _selected.ToArgb();
                _selected = value;
                select(value);
                if (changed) onSelectedItemChanged();
            }
        }

        /// <summary>Shows the colour in the list; a colour not listed is added before "...".</summary>
        private void select(Color c)
        {
            _setting = true;
            try
            {
                for (int i = 0; i < base.Items.Count; i++)
                {
                    if (base.Items[i] is Color && ((Color)base.Items[i]).ToArgb() == c.ToArgb())
                    {
                        SelectedIndex = i;
                        return;
                    }
                }
                base.Items.Insert(base.Items.Count - 1, c);
                SelectedIndex = base.Items.Count - 2;
            }
            finally
            {
                _setting = false;
            }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (_setting || SelectedIndex < 0) return;
            object item = base.Items[SelectedIndex];
            if (item is Color)
            {
                SelectedItem = (Color)item;
                return;
            }
            using (ColorDialog d = new ColorDialog { Color = _selected, FullOpen = true })
            {
                if (d.ShowDialog(this) == DialogResult.OK) SelectedItem = d.Color;
                else select(_selected);
            }
        }

        protected virtual void onSelectedItemChanged()
        {
            if (SelectedItemChanged != null) SelectedItemChanged(this, EventArgs.Empty);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0)
            {
                object item = base.Items[e.Index];
                Rectangle r = e.Bounds;
                if (item is Color)
                {
                    Color c = (Color)item;
                    Rectangle swatch = new Rectangle(r.X + 2, r.Y + 2, Math.Min(r.Width - 4, Math.Max(10, r.Height * 2)), r.Height - 4);
                    using (SolidBrush b = new SolidBrush(c)) e.Graphics.FillRectangle(b, swatch);
                    e.Graphics.DrawRectangle(Pens.Gray, swatch);
                    if (r.Width > swatch.Width + 10)
                    {
                        TextRenderer.DrawText(e.Graphics, c.IsNamedColor ? c.Name : "#" + (c.ToArgb() & 0xFFFFFF).ToString("X6"), e.Font,
                            new Point(swatch.Right + 4, r.Y), e.ForeColor);
                    }
                }
                else
                {
                    TextRenderer.DrawText(e.Graphics, item.ToString(), e.Font, new Point(r.X + 2, r.Y), e.ForeColor);
                }
            }
            e.DrawFocusRectangle();
        }
    }
}

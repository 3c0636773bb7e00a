// Stand-in for ObjectListView: cell renderers (plain text and image; the highlight renderer
// marks the text its filter matches).
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    /// <summary>Draws one cell: background, image, then text.</summary>
    public class BaseRenderer
    {
        /// <summary>Draws the cell of the column at e.ColumnIndex for the row's model.</summary>
        public virtual void Render(ObjectListView olv, DrawListViewSubItemEventArgs e, OLVColumn column, object model)
        {
            Graphics g = e.Graphics;
            Rectangle r = e.Bounds;
            bool selected = olv.SelectedIndices.Contains(e.ItemIndex);
            bool itemStyle = e.Item.UseItemStyleForSubItems;
            Color back = selected ? (olv.Focused ? olv.HighlightBackgroundColor : olv.UnfocusedHighlightBackgroundColor) : itemStyle ? e.Item.BackColor : e.SubItem.BackColor;
            Color fore = selected ? SystemColors.HighlightText : itemStyle ? e.Item.ForeColor : e.SubItem.ForeColor;
            Font font = (itemStyle ? e.Item.Font : e.SubItem.Font) ?? olv.Font;
            using (Brush b = new SolidBrush(back)) g.FillRectangle(b, r);

            object image = e.ColumnIndex == 0 || olv.ShowImagesOnSubItems ? column.GetImage(model) : null;
            ImageList images = olv.SmallImageList;
            if (image != null && images != null)
            {
                int index = image is int ? (int)image : images.Images.IndexOfKey(image.ToString());
                if (index >= 0 && index < images.Images.Count)
                {
                    images.Draw(g, r.X + 2, r.Y + (r.Height - images.ImageSize.Height) / 2, index);
                    r = new Rectangle(r.X + images.ImageSize.Width + 4, r.Y, r.Width - images.ImageSize.Width - 4, r.Height);
                }
            }
            DrawText(g, r, e.SubItem.Text, font, fore, selected, column.TextAlign);
        }

        /// <summary>Writes the cell text, clipped with an ellipsis.</summary>
        protected virtual void DrawText(Graphics g, Rectangle r, string text, Font font, Color fore, bool selected, HorizontalAlignment align)
        {
            TextRenderer.DrawText(g, text, font, r, fore, flags(align));
        }

        internal static TextFormatFlags flags(HorizontalAlignment align)
        {
            TextFormatFlags f = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix;
            if (align == HorizontalAlignment.Right) f |= TextFormatFlags.Right;
            else if (align == HorizontalAlignment.Center) f |= TextFormatFlags.HorizontalCenter;
            return f;
        }
    }

    /// <summary>Marks with a frame the parts of the text that its filter matches.</summary>
    public class HighlightTextRenderer : BaseRenderer
    {
        public HighlightTextRenderer(TextMatchFilter filter)
        {
            Filter = filter;
        }

        public TextMatchFilter Filter { get; set; }

        protected override void DrawText(Graphics g, Rectangle r, string text, Font font, Color fore, bool selected, HorizontalAlignment align)
        {
            if (Filter != null && !string.IsNullOrEmpty(text) && align == HorizontalAlignment.Left)
            {
                foreach (KeyValuePair<int, int> m in Filter.FindMatches(text))
                {
                    TextFormatFlags f = TextFormatFlags.NoPadding | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix;
                    int x = TextRenderer.MeasureText(g, text.Substring(0, m.Key), font, r.Size, f).Width;
                    int w = TextRenderer.MeasureText(g, text.Substring(m.Key, m.Value), font, r.Size, f).Width;
                    Rectangle h = new Rectangle(r.X + 3 + x, r.Y + 1, w, r.Height - 2);
                    h.Intersect(r);
                    using (Brush b = new SolidBrush(Color.FromArgb(128, Color.Yellow))) g.FillRectangle(b, h);
                    using (Pen p = new Pen(Color.FromArgb(200, Color.DarkGoldenrod))) g.DrawRectangle(p, h);
                }
            }
            base.DrawText(g, r, text, font, fore, selected, align);
        }
    }

    /// <summary>Draws a task cell; the program gives it no description, so it draws its cells as
    /// the base renderer does.</summary>
    public class DescribedTaskRenderer : BaseRenderer
    {
    }
}

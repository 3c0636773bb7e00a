// Stand-in for the DockPanelSuite VS2012 light theme: the glyphs (close, pin, list, drop targets), drawn in code.
using System.Drawing;
using System.Drawing.Drawing2D;

namespace WeifenLuo.WinFormsUI.Docking
{
    internal class GlyphImageService : IImageService
    {
        public const int Target = 32, Gap = 4;
        private enum GlyphKind { Close, List, Dock, AutoHide, Option, Overflow }

        public GlyphImageService(DockPanelColorPalette p)
        {
            Color text = p.ToolWindowCaptionInactive.Text, active = p.ToolWindowCaptionActive.Text, hover = p.TabUnselectedHovered.Background;
            DockPane_Close = glyph(GlyphKind.Close, text); DockPane_List = glyph(GlyphKind.List, text); DockPane_Dock = glyph(GlyphKind.Dock, text);
            DockPane_Option = glyph(GlyphKind.Option, text); DockPane_OptionOverflow = glyph(GlyphKind.Overflow, text);
            DockPaneActive_AutoHide = glyph(GlyphKind.AutoHide, active); DockPaneActive_Close = glyph(GlyphKind.Close, active);
            DockPaneActive_Dock = glyph(GlyphKind.Dock, active); DockPaneActive_Option = glyph(GlyphKind.Option, active);
            DockPaneHover_Close = glyph(GlyphKind.Close, hover); DockPaneHover_List = glyph(GlyphKind.List, hover); DockPaneHover_Dock = glyph(GlyphKind.Dock, hover);
            DockPaneActiveHover_AutoHide = glyph(GlyphKind.AutoHide, hover); DockPaneHover_Option = glyph(GlyphKind.Option, hover);
            DockPaneHover_OptionOverflow = glyph(GlyphKind.Overflow, hover);
            DockPanePress_Close = glyph(GlyphKind.Close, text); DockPanePress_List = glyph(GlyphKind.List, text); DockPanePress_Dock = glyph(GlyphKind.Dock, text);
            DockPanePress_AutoHide = glyph(GlyphKind.AutoHide, text); DockPanePress_Option = glyph(GlyphKind.Option, text);
            DockPanePress_OptionOverflow = glyph(GlyphKind.Overflow, text);
            DockPaneActiveHover_Close = glyph(GlyphKind.Close, hover); DockPaneActiveHover_Dock = glyph(GlyphKind.Dock, hover);
            DockPaneActiveHover_Option = glyph(GlyphKind.Option, hover);
            TabActive_Close = glyph(GlyphKind.Close, p.TabSelectedActive.Text); TabInactive_Close = glyph(GlyphKind.Close, p.TabSelectedInactive.Text);
            TabLostFocus_Close = TabInactive_Close; TabHoverActive_Close = glyph(GlyphKind.Close, hover); TabHoverInactive_Close = TabHoverActive_Close;
            TabHoverLostFocus_Close = TabHoverActive_Close; TabPressActive_Close = TabActive_Close; TabPressInactive_Close = TabInactive_Close;
            TabPressLostFocus_Close = TabInactive_Close;
            DockTargetPalette t = p.DockTarget;
            DockIndicator_PanelTop = target(DockStyleArrow.Up, t); DockIndicator_PanelBottom = target(DockStyleArrow.Down, t);
            DockIndicator_PanelLeft = target(DockStyleArrow.Left, t); DockIndicator_PanelRight = target(DockStyleArrow.Right, t);
            DockIndicator_PanelFill = target(DockStyleArrow.None, t);
            Dockindicator_PaneDiamond = diamond(t, false);
            Dockindicator_PaneDiamond_Fill = diamond(t, true);
            Dockindicator_PaneDiamond_Hotspot = diamond(t, true);
            DockIndicator_PaneDiamond_HotspotIndex = hotspotIndex();
        }

        public Bitmap Dockindicator_PaneDiamond { get; private set; }
        public Bitmap Dockindicator_PaneDiamond_Fill { get; private set; }
        public Bitmap Dockindicator_PaneDiamond_Hotspot { get; private set; }
        public Bitmap DockIndicator_PaneDiamond_HotspotIndex { get; private set; }
        public Image DockIndicator_PanelBottom { get; private set; }
        public Image DockIndicator_PanelFill { get; private set; }
        public Image DockIndicator_PanelLeft { get; private set; }
        public Image DockIndicator_PanelRight { get; private set; }
        public Image DockIndicator_PanelTop { get; private set; }
        public Bitmap DockPane_Close { get; private set; }
        public Bitmap DockPane_List { get; private set; }
        public Bitmap DockPane_Dock { get; private set; }
        public Bitmap DockPaneActive_AutoHide { get; private set; }
        public Bitmap DockPane_Option { get; private set; }
        public Bitmap DockPane_OptionOverflow { get; private set; }
        public Bitmap DockPaneActive_Close { get; private set; }
        public Bitmap DockPaneActive_Dock { get; private set; }
        public Bitmap DockPaneActive_Option { get; private set; }
        public Bitmap DockPaneHover_Close { get; private set; }
        public Bitmap DockPaneHover_List { get; private set; }
        public Bitmap DockPaneHover_Dock { get; private set; }
        public Bitmap DockPaneActiveHover_AutoHide { get; private set; }
        public Bitmap DockPaneHover_Option { get; private set; }
        public Bitmap DockPaneHover_OptionOverflow { get; private set; }
        public Bitmap DockPanePress_Close { get; private set; }
        public Bitmap DockPanePress_List { get; private set; }
        public Bitmap DockPanePress_Dock { get; private set; }
        public Bitmap DockPanePress_AutoHide { get; private set; }
        public Bitmap DockPanePress_Option { get; private set; }
        public Bitmap DockPanePress_OptionOverflow { get; private set; }
        public Bitmap DockPaneActiveHover_Close { get; private set; }
        public Bitmap DockPaneActiveHover_Dock { get; private set; }
        public Bitmap DockPaneActiveHover_Option { get; private set; }
        public Image TabActive_Close { get; private set; }
        public Image TabInactive_Close { get; private set; }
        public Image TabLostFocus_Close { get; private set; }
        public Image TabHoverActive_Close { get; private set; }
        public Image TabHoverInactive_Close { get; private set; }
        public Image TabHoverLostFocus_Close { get; private set; }
        public Image TabPressActive_Close { get; private set; }
        public Image TabPressInactive_Close { get; private set; }
        public Image TabPressLostFocus_Close { get; private set; }

        /// <summary>A 16x16 glyph in the given colour on a transparent ground.</summary>
        private static Bitmap glyph(GlyphKind kind, Color c)
        {
            Bitmap b = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(b))
            using (Pen pen = new Pen(c, 1.6f))
            using (SolidBrush br = new SolidBrush(c))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                switch (kind)
                {
                    case GlyphKind.Close:
                        g.DrawLine(pen, 4, 4, 11, 11);
                        g.DrawLine(pen, 11, 4, 4, 11);
                        break;
                    case GlyphKind.List:
                    case GlyphKind.Option:
                        g.FillPolygon(br, new[] { new Point(4, 6), new Point(12, 6), new Point(8, 10) });
                        break;
                    case GlyphKind.Overflow:
                        g.FillPolygon(br, new[] { new Point(4, 7), new Point(12, 7), new Point(8, 11) });
                        g.DrawLine(pen, 4, 4, 12, 4);
                        break;
                    case GlyphKind.Dock:
                        // A pin standing up: the window is docked.
                        g.DrawRectangle(pen, 6, 3, 4, 6);
                        g.DrawLine(pen, 4, 9, 12, 9);
                        g.DrawLine(pen, 8, 9, 8, 13);
                        break;
                    case GlyphKind.AutoHide:
                        // A pin lying down: the window hides itself.
                        g.DrawRectangle(pen, 7, 6, 6, 4);
                        g.DrawLine(pen, 7, 4, 7, 12);
                        g.DrawLine(pen, 3, 8, 7, 8);
                        break;
                }
            }
            return b;
        }

        private enum DockStyleArrow { None, Up, Down, Left, Right }

        /// <summary>A drop target button: a window outline with an arrow towards its side.</summary>
        private static Bitmap target(DockStyleArrow a, DockTargetPalette t)
        {
            Bitmap b = new Bitmap(Target, Target);
            using (Graphics g = Graphics.FromImage(b))
            {
                drawTarget(g, new Rectangle(0, 0, Target, Target), a, t);
            }
            return b;
        }

        private static void drawTarget(Graphics g, Rectangle r, DockStyleArrow a, DockTargetPalette t)
        {
            using (SolidBrush back = new SolidBrush(t.ButtonBackground.A == 0 ? Color.White : t.ButtonBackground))
            using (Pen border = new Pen(t.ButtonBorder.A == 0 ? Color.SteelBlue : t.ButtonBorder))
            using (SolidBrush arrow = new SolidBrush(t.GlyphArrow.A == 0 ? Color.SteelBlue : t.GlyphArrow))
            {
                g.FillRectangle(back, r);
                g.DrawRectangle(border, r.X, r.Y, r.Width - 1, r.Height - 1);
                Rectangle w = Rectangle.Inflate(r, -8, -8);
                g.DrawRectangle(border, w);
                g.FillRectangle(arrow, w.X, w.Y, w.Width, 3);
                int cx = r.X + r.Width / 2, cy = r.Y + r.Height / 2;
                switch (a)
                {
                    case DockStyleArrow.Up: g.FillPolygon(arrow, new[] { new Point(cx - 4, cy + 3), new Point(cx + 4, cy + 3), new Point(cx, cy - 2) }); break;
                    case DockStyleArrow.Down: g.FillPolygon(arrow, new[] { new Point(cx - 4, cy - 1), new Point(cx + 4, cy - 1), new Point(cx, cy + 4) }); break;
                    case DockStyleArrow.Left: g.FillPolygon(arrow, new[] { new Point(cx + 2, cy - 4), new Point(cx + 2, cy + 4), new Point(cx - 3, cy) }); break;
                    case DockStyleArrow.Right: g.FillPolygon(arrow, new[] { new Point(cx - 2, cy - 4), new Point(cx - 2, cy + 4), new Point(cx + 3, cy) }); break;
                    default: g.FillRectangle(arrow, Rectangle.Inflate(w, -3, -5)); break;
                }
            }
        }

        /// <summary>The five targets of a pane in a cross.</summary>
        private static Bitmap diamond(DockTargetPalette t, bool fill)
        {
            int size = 3 * Target + 2 * Gap;
            Bitmap b = new Bitmap(size, size);
            using (Graphics g = Graphics.FromImage(b))
            {
                drawTarget(g, PaneIndicator.rect(System.Windows.Forms.DockStyle.Top), DockStyleArrow.Up, t);
                drawTarget(g, PaneIndicator.rect(System.Windows.Forms.DockStyle.Bottom), DockStyleArrow.Down, t);
                drawTarget(g, PaneIndicator.rect(System.Windows.Forms.DockStyle.Left), DockStyleArrow.Left, t);
                drawTarget(g, PaneIndicator.rect(System.Windows.Forms.DockStyle.Right), DockStyleArrow.Right, t);
                drawTarget(g, PaneIndicator.rect(System.Windows.Forms.DockStyle.Fill), DockStyleArrow.None, t);
                if (fill)
                {
                    using (SolidBrush br = new SolidBrush(Color.FromArgb(80, t.GlyphArrow)))
                        g.FillRectangle(br, PaneIndicator.rect(System.Windows.Forms.DockStyle.Fill));
                }
            }
            return b;
        }

        /// <summary>Each target of the cross in its own colour (index 1..5), for looking up the target under a point.</summary>
        private static Bitmap hotspotIndex()
        {
            int size = 3 * Target + 2 * Gap;
            Bitmap b = new Bitmap(size, size);
            using (Graphics g = Graphics.FromImage(b))
            {
                System.Windows.Forms.DockStyle[] order = { System.Windows.Forms.DockStyle.Top, System.Windows.Forms.DockStyle.Bottom, System.Windows.Forms.DockStyle.Left, System.Windows.Forms.DockStyle.Right, System.Windows.Forms.DockStyle.Fill };
                for (int i = 0; i < order.Length; i++)
                {
                    using (SolidBrush br = new SolidBrush(Color.FromArgb(i + 1, i + 1, i + 1))) g.FillRectangle(br, PaneIndicator.rect(order[i]));
                }
            }
            return b;
        }

        /// <summary>The image with a translucent highlight, for the target under the mouse.</summary>
        internal static Image highlighted(Image img, Color c)
        {
            Bitmap b = new Bitmap(img);
            using (Graphics g = Graphics.FromImage(b))
            using (SolidBrush br = new SolidBrush(Color.FromArgb(80, c)))
            {
                g.FillRectangle(br, 0, 0, b.Width, b.Height);
            }
            return b;
        }
    }
}

// Stand-in for the DockPanelSuite VS2012 light theme: the docking controls it draws (tabs, captions, splitters, drop indicators).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WeifenLuo.WinFormsUI.Docking
{
    internal static class Flat
    {
        public static DockPanelColorPalette palette(DockPanel p)
        {
            return p.Theme.ColorPalette;
        }

        public static void text(Graphics g, string s, Font f, Rectangle r, Color c, bool vertical = false)
        {
            TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix;
            if (!vertical)
            {
                TextRenderer.DrawText(g, s, f, r, c, flags);
                return;
            }
            GraphicsState st = g.Save();
            g.TranslateTransform(r.Left + r.Width, r.Top);
            g.RotateTransform(90);
            TextRenderer.DrawText(g, s, f, new Rectangle(0, 0, r.Height, r.Width), c, flags);
            g.Restore(st);
        }

        public static int textWidth(string s, Font f)
        {
            return TextRenderer.MeasureText(s ?? "", f, Size.Empty, TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine).Width;
        }
    }

    /// <summary>Tabs of a pane: documents on top with a close glyph, tool windows at the bottom when there are several.</summary>
    internal class FlatDockPaneStrip : DockPaneStripBase
    {
        private const int pad = 8, glyph = 16;
        private int _first; // first tab shown when they do not all fit
        private int _hover = -1;
        private readonly ToolTip _tip = new ToolTip();

        public FlatDockPaneStrip(DockPane pane) : base(pane)
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Font = SystemFonts.MenuFont;
        }

        /// <summary>The tab font of the skin (the program sets it), else the control's.</summary>
        private Font tabFont
        {
            get
            {
                DockPanelSkin skin = DockPane.DockPanel.Theme.Skin;
                return skin != null && skin.DockPaneStripSkin != null && skin.DockPaneStripSkin.TextFont != null ? skin.DockPaneStripSkin.TextFont : Font;
            }
        }

        private bool showIcon
        {
            get { return document && DockPane.DockPanel.ShowDocumentIcon; }
        }

        private bool document
        {
            get { return Appearance == DockPane.AppearanceStyle.Document; }
        }

        protected override int MeasureHeight()
        {
            if (!document && Tabs.Count <= 1) return 0;
            return Math.Max(tabFont.Height, glyph) + 8;
        }

        /// <summary>Tab bounds from the first shown tab; tabs before it have empty bounds.</summary>
        private Rectangle[] layoutTabs()
        {
            Rectangle[] r = new Rectangle[Tabs.Count];
            int x = 0;
            for (int i = _first; i < Tabs.Count; i++)
            {
                string t = Tabs[i].Content.DockHandler.TabText;
                int w = Flat.textWidth(t, tabFont) + 2 * pad + (document ? glyph : 0) + (showIcon ? glyph + 2 : 0);
                if (!document) w = Math.Min(w, Math.Max(30, Width / Math.Max(1, Tabs.Count)));
                r[i] = new Rectangle(x, 0, w, Height);
                x += w + (document ? 0 : 1);
            }
            return r;
        }

        protected override void EnsureTabVisible(IDockContent content)
        {
            int index = Tabs.IndexOf(content);
            if (index < 0) return;
            if (index < _first) _first = index;
            Rectangle[] r = layoutTabs();
            while (_first < index && r[index].Right > Width)
            {
                _first++;
                r = layoutTabs();
            }
            Invalidate();
        }

        protected override int HitTest(Point point)
        {
            Rectangle[] r = layoutTabs();
            for (int i = _first; i < r.Length; i++) if (r[i].Contains(point)) return i;
            return -1;
        }

        protected override Rectangle GetTabBounds(Tab tab)
        {
            int i = Tabs.IndexOf(tab.Content);
            Rectangle[] r = layoutTabs();
            return i >= 0 ? r[i] : Rectangle.Empty;
        }

        public override GraphicsPath GetOutline(int index)
        {
            Rectangle[] r = layoutTabs();
            GraphicsPath p = new GraphicsPath();
            Rectangle pane = DockPane.RectangleToScreen(DockPane.ClientRectangle);
            Rectangle tab = index >= 0 && index < r.Length ? RectangleToScreen(r[index]) : Rectangle.Empty;
            p.AddRectangle(pane);
            if (!tab.IsEmpty) p.AddRectangle(tab);
            return p;
        }

        private Rectangle closeGlyph(Rectangle tab)
        {
            return new Rectangle(tab.Right - glyph - 4, tab.Top + (tab.Height - glyph) / 2, glyph, glyph);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            DockPanelColorPalette pal = Flat.palette(DockPane.DockPanel);
            Graphics g = e.Graphics;
            g.Clear(document ? pal.MainWindowActive.Background : pal.ToolWindowTabUnselected.Background.A == 0 ? pal.MainWindowActive.Background : pal.ToolWindowTabUnselected.Background);
            Rectangle[] r = layoutTabs();
            IImageService img = DockPane.DockPanel.Theme.ImageService;
            for (int i = _first; i < Tabs.Count; i++)
            {
                IDockContent c = Tabs[i].Content;
                bool selected = c == DockPane.ActiveContent;
                Color back, fore;
                if (document)
                {
                    if (selected) { back = DockPane.IsActivated ? pal.TabSelectedActive.Background : pal.TabSelectedInactive.Background; fore = DockPane.IsActivated ? pal.TabSelectedActive.Text : pal.TabSelectedInactive.Text; }
                    else if (i == _hover) { back = pal.TabUnselectedHovered.Background; fore = pal.TabUnselectedHovered.Text; }
                    else { back = pal.MainWindowActive.Background; fore = pal.TabUnselected.Text; }
                }
                else
                {
                    back = selected ? pal.ToolWindowTabSelectedActive.Background : pal.MainWindowActive.Background;
                    fore = selected ? pal.ToolWindowTabSelectedActive.Text : i == _hover ? pal.ToolWindowTabUnselectedHovered.Text : pal.ToolWindowTabUnselected.Text;
                }
                using (SolidBrush b = new SolidBrush(back)) g.FillRectangle(b, r[i]);
                Rectangle tr = document ? new Rectangle(r[i].X, r[i].Y, r[i].Width - glyph, r[i].Height) : r[i];
                if (showIcon)
                {
                    Icon icon = c.DockHandler.Icon;
                    if (icon != null) g.DrawIcon(icon, new Rectangle(tr.X + pad / 2, tr.Y + (tr.Height - glyph) / 2, glyph, glyph));
                    tr = new Rectangle(tr.X + glyph + 2, tr.Y, tr.Width - glyph - 2, tr.Height);
                }
                Flat.text(g, c.DockHandler.TabText, tabFont, tr, fore);
                if (document && (selected || i == _hover) && c.DockHandler.CloseButton && c.DockHandler.CloseButtonVisible)
                {
                    g.DrawImage(selected && DockPane.IsActivated ? img.TabActive_Close : img.TabInactive_Close, closeGlyph(r[i]));
                }
            }
            if (document)
            {
                // The line under the tabs in the colour of the active tab.
                Color line = DockPane.IsActivated ? pal.TabSelectedActive.Background : pal.TabSelectedInactive.Background;
                using (SolidBrush b = new SolidBrush(line)) g.FillRectangle(b, 0, Height - 2, Width, 2);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int h = HitTest(e.Location);
            if (h != _hover)
            {
                _hover = h;
                Invalidate();
                _tip.SetToolTip(this, h >= 0 ? Tabs[h].Content.DockHandler.ToolTipText : null);
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _hover = -1;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            int i = HitTest(e.Location);
            if (document && i >= 0 && e.Button == MouseButtons.Left && closeGlyph(layoutTabs()[i]).Contains(e.Location))
            {
                TryCloseTab(i);
                return;
            }
            base.OnMouseUp(e);
        }

        protected override void OnRefreshChanges()
        {
            _first = Math.Max(0, Math.Min(_first, Tabs.Count - 1));
            if (DockPane.ActiveContent != null) EnsureTabVisible(DockPane.ActiveContent);
            Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _tip.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>Caption of a tool window: its title, a pin (auto-hide) glyph and a close glyph.</summary>
    internal class FlatDockPaneCaption : DockPaneCaptionBase
    {
        private const int glyph = 16;

        public FlatDockPaneCaption(DockPane pane) : base(pane)
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Font = SystemFonts.MenuFont;
        }

        protected override int MeasureHeight()
        {
            return Math.Max(Font.Height, glyph) + 6;
        }

        private Rectangle closeRect
        {
            get { return new Rectangle(Width - glyph - 4, (Height - glyph) / 2, glyph, glyph); }
        }

        private Rectangle pinRect
        {
            get { return new Rectangle(Width - 2 * glyph - 6, (Height - glyph) / 2, glyph, glyph); }
        }

        private bool canClose
        {
            get { return DockPane.ActiveContent != null && DockPane.ActiveContent.DockHandler.CloseButton && DockPane.ActiveContent.DockHandler.CloseButtonVisible; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            DockPanelColorPalette pal = Flat.palette(DockPane.DockPanel);
            ToolWindowCaptionPalette cp = DockPane.IsActivated ? pal.ToolWindowCaptionActive : pal.ToolWindowCaptionInactive;
            e.Graphics.Clear(cp.Background);
            Rectangle tr = new Rectangle(4, 0, Math.Max(0, pinRect.Left - 8), Height);
            TextRenderer.DrawText(e.Graphics, DockPane.CaptionText, Font, tr, cp.Text, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
            IImageService img = DockPane.DockPanel.Theme.ImageService;
            if (canClose) e.Graphics.DrawImage(DockPane.IsActivated ? img.DockPaneActive_Close : img.DockPane_Close, closeRect);
            e.Graphics.DrawImage(DockPane.IsAutoHide ? (DockPane.IsActivated ? img.DockPaneActive_AutoHide : img.DockPanePress_AutoHide) : (DockPane.IsActivated ? img.DockPaneActive_Dock : img.DockPane_Dock), pinRect);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && closeRect.Contains(e.Location) && canClose)
            {
                DockPane.ActiveContent.DockHandler.Close();
                return;
            }
            if (e.Button == MouseButtons.Left && pinRect.Contains(e.Location))
            {
                DockPane.DockState = DockHelper.ToggleAutoHideState(DockPane.DockState);
                return;
            }
            base.OnMouseUp(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (closeRect.Contains(e.Location) || pinRect.Contains(e.Location)) return;
            base.OnMouseDown(e);
        }

        protected override void OnRefreshChanges()
        {
            Invalidate();
        }
    }

    /// <summary>Tabs of the auto-hidden windows along the four edges of the dock panel.</summary>
    internal class FlatAutoHideStrip : AutoHideStripBase
    {
        private const int pad = 10;

        public FlatAutoHideStrip(DockPanel panel) : base(panel)
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Font = SystemFonts.MenuFont;
        }

        private Font tabFont
        {
            get
            {
                DockPanelSkin skin = DockPanel.Theme.Skin;
                return skin != null && skin.AutoHideStripSkin != null && skin.AutoHideStripSkin.TextFont != null ? skin.AutoHideStripSkin.TextFont : Font;
            }
        }

        protected override int MeasureHeight()
        {
            return tabFont.Height + 8;
        }

        /// <summary>Each tab with its bounds, edge by edge.</summary>
        private List<KeyValuePair<Tab, Rectangle>> tabs()
        {
            List<KeyValuePair<Tab, Rectangle>> r = new List<KeyValuePair<Tab, Rectangle>>();
            int h = MeasureHeight();
            foreach (DockState s in new[] { DockState.DockTopAutoHide, DockState.DockBottomAutoHide, DockState.DockLeftAutoHide, DockState.DockRightAutoHide })
            {
                bool vertical = s == DockState.DockLeftAutoHide || s == DockState.DockRightAutoHide;
                int pos = vertical ? RectangleTopLeft.Height : RectangleTopLeft.Width;
                foreach (Pane pane in GetPanes(s))
                {
                    foreach (Tab t in pane.AutoHideTabs)
                    {
                        int len = Flat.textWidth(t.Content.DockHandler.TabText, tabFont) + 2 * pad;
                        Rectangle b;
                        switch (s)
                        {
                            case DockState.DockTopAutoHide: b = new Rectangle(pos, 0, len, h); break;
                            case DockState.DockBottomAutoHide: b = new Rectangle(pos, Height - h, len, h); break;
                            case DockState.DockLeftAutoHide: b = new Rectangle(0, pos, h, len); break;
                            default: b = new Rectangle(Width - h, pos, h, len); break;
                        }
                        r.Add(new KeyValuePair<Tab, Rectangle>(t, b));
                        pos += len + 2;
                    }
                    pos += pad;
                }
            }
            return r;
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            // The strip spans the whole dock panel and shows only its edges through its region. Where regions of
            // child windows are not honoured (Mono), it would hide the dock windows: it stays behind them.
            if (Parent != null && Parent.Controls.GetChildIndex(this) != Parent.Controls.Count - 1) SendToBack();
        }

        protected override IDockContent HitTest(Point point)
        {
            foreach (var t in tabs()) if (t.Value.Contains(point)) return t.Key.Content;
            return null;
        }

        protected override Rectangle GetTabBounds(Tab tab)
        {
            foreach (var t in tabs()) if (t.Key == tab) return t.Value;
            return Rectangle.Empty;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            DockPanelColorPalette pal = Flat.palette(DockPanel);
            e.Graphics.Clear(pal.AutoHideStripDefault.Background);
            foreach (var t in tabs())
            {
                Rectangle b = t.Value;
                bool vertical = b.Width < b.Height;
                using (SolidBrush br = new SolidBrush(pal.AutoHideStripDefault.Border))
                {
                    // A bar on the edge side of the tab, then its title.
                    Rectangle bar = vertical ? new Rectangle(b.X == 0 ? 0 : b.Right - 6, b.Y, 6, b.Height) : new Rectangle(b.X, b.Y == 0 ? 0 : b.Bottom - 6, b.Width, 6);
                    e.Graphics.FillRectangle(br, bar);
                }
                Flat.text(e.Graphics, t.Key.Content.DockHandler.TabText, tabFont, b, pal.AutoHideStripDefault.Text, vertical);
            }
        }

        protected override void OnRefreshChanges()
        {
            Invalidate();
        }
    }

    internal class FlatDockWindow : DockWindow
    {
        public FlatDockWindow(DockPanel dockPanel, DockState dockState) : base(dockPanel, dockState)
        {
        }
    }

    internal class FlatPaneSplitter : DockPane.SplitterControlBase
    {
        public FlatPaneSplitter(DockPane pane) : base(pane)
        {
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.Clear(Flat.palette(DockPane.DockPanel).MainWindowActive.Background);
        }
    }

    /// <summary>Splitter between a dock window (or an auto-hide window) and the rest; dragging it resizes the window.</summary>
    internal class FlatWindowSplitter : SplitterBase
    {
        private readonly ISplitterHost _host;

        public FlatWindowSplitter(ISplitterHost host)
        {
            _host = host;
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        protected override int SplitterSize
        {
            get { return _host.IsDockWindow ? _host.DockPanel.Theme.Measures.SplitterSize : _host.DockPanel.Theme.Measures.AutoHideSplitterSize; }
        }

        protected override void StartDrag()
        {
            ISplitterDragSource source = _host as ISplitterDragSource;
            Control c = _host as Control;
            if (source != null && c != null) _host.DockPanel.BeginDrag(source, c.RectangleToScreen(Bounds));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.Clear(Flat.palette(_host.DockPanel).MainWindowActive.Background);
        }
    }

    /// <summary>The cross of five targets shown over a pane while dragging: dock left, right, top, bottom or as a tab.</summary>
    internal class PaneIndicator : PictureBox, DockPanel.IPaneIndicator
    {
        private readonly ThemeBase _theme;
        private DockStyle _status = DockStyle.None;
        private readonly GraphicsPath _path = new GraphicsPath();

        public PaneIndicator(ThemeBase theme)
        {
            _theme = theme;
            SizeMode = PictureBoxSizeMode.AutoSize;
            Image = theme.ImageService.Dockindicator_PaneDiamond;
            foreach (Rectangle r in new[] { rect(DockStyle.Top), rect(DockStyle.Left), rect(DockStyle.Fill), rect(DockStyle.Right), rect(DockStyle.Bottom) }) _path.AddRectangle(r);
            Region = new Region(_path);
        }

        internal static Rectangle rect(DockStyle d)
        {
            int s = GlyphImageService.Target, g = GlyphImageService.Gap;
            switch (d)
            {
                case DockStyle.Top: return new Rectangle(s + g, 0, s, s);
                case DockStyle.Left: return new Rectangle(0, s + g, s, s);
                case DockStyle.Right: return new Rectangle(2 * (s + g), s + g, s, s);
                case DockStyle.Bottom: return new Rectangle(s + g, 2 * (s + g), s, s);
                default: return new Rectangle(s + g, s + g, s, s);
            }
        }

        public GraphicsPath DisplayingGraphicsPath
        {
            get { return _path; }
        }

        public DockStyle Status
        {
            get { return _status; }
            set
            {
                _status = value;
                Invalidate();
            }
        }

        public DockStyle HitTest(Point pt)
        {
            if (!Visible) return DockStyle.None;
            pt = PointToClient(pt);
            foreach (DockStyle d in new[] { DockStyle.Top, DockStyle.Left, DockStyle.Fill, DockStyle.Right, DockStyle.Bottom })
            {
                if (rect(d).Contains(pt)) return d;
            }
            return DockStyle.None;
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
            if (_status == DockStyle.None) return;
            using (SolidBrush b = new SolidBrush(Color.FromArgb(80, _theme.ColorPalette.DockTarget.GlyphArrow)))
            {
                pe.Graphics.FillRectangle(b, rect(_status));
            }
        }
    }

    /// <summary>A target at an edge of the dock panel while dragging.</summary>
    internal class PanelIndicator : PictureBox, DockPanel.IPanelIndicator
    {
        private readonly DockStyle _style;
        private readonly Image _image, _active;
        private DockStyle _status = DockStyle.None;

        public PanelIndicator(DockStyle style, ThemeBase theme)
        {
            _style = style;
            IImageService s = theme.ImageService;
            _image = style == DockStyle.Top ? s.DockIndicator_PanelTop : style == DockStyle.Bottom ? s.DockIndicator_PanelBottom
                : style == DockStyle.Left ? s.DockIndicator_PanelLeft : style == DockStyle.Right ? s.DockIndicator_PanelRight : s.DockIndicator_PanelFill;
            _active = GlyphImageService.highlighted(_image, theme.ColorPalette.DockTarget.GlyphArrow);
            SizeMode = PictureBoxSizeMode.AutoSize;
            Image = _image;
        }

        public DockStyle Status
        {
            get { return _status; }
            set
            {
                _status = value;
                Image = _status == DockStyle.None ? _image : _active;
            }
        }

        public DockStyle HitTest(Point pt)
        {
            return Visible && ClientRectangle.Contains(PointToClient(pt)) ? _style : DockStyle.None;
        }
    }

    /// <summary>The translucent rectangle that shows where a dragged window will land.</summary>
    internal class FlatDockOutline : DockOutlineBase
    {
        private readonly DragForm _form = new DragForm();

        public FlatDockOutline()
        {
            _form.BackColor = SystemColors.ActiveCaption;
            _form.Opacity = 0.5;
        }

        protected override void OnShow()
        {
            Rectangle r;
            if (DockTo == null) r = FloatWindowBounds;
            else if (DockTo is DockPane)
            {
                DockPane pane = (DockPane)DockTo;
                Rectangle p = pane.RectangleToScreen(pane.ClientRectangle);
                r = part(p, Dock, 0.5);
            }
            else
            {
                DockPanel panel = (DockPanel)DockTo;
                Rectangle p = panel.RectangleToScreen(panel.ClientRectangle);
                r = part(p, Dock, Dock == DockStyle.Fill ? 1 : panel.DockLeftPortion < 1 ? panel.DockLeftPortion : 0.25);
            }
            _form.Bounds = r;
            if (!_form.Visible) _form.Show(false);
            _form.BringToFront();
        }

        private static Rectangle part(Rectangle p, DockStyle d, double f)
        {
            switch (d)
            {
                case DockStyle.Top: return new Rectangle(p.X, p.Y, p.Width, (int)(p.Height * f));
                case DockStyle.Bottom: return new Rectangle(p.X, p.Bottom - (int)(p.Height * f), p.Width, (int)(p.Height * f));
                case DockStyle.Left: return new Rectangle(p.X, p.Y, (int)(p.Width * f), p.Height);
                case DockStyle.Right: return new Rectangle(p.Right - (int)(p.Width * f), p.Y, (int)(p.Width * f), p.Height);
                default: return p;
            }
        }

        protected override void OnClose()
        {
            _form.Close();
        }
    }
}

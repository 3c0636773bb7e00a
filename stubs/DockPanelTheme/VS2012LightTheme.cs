// Stand-in for the DockPanelSuite VS2012 light theme (package ThemeVS2012, not served): colours, glyphs and the factories of the docking controls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WeifenLuo.WinFormsUI.Docking
{
    /// <summary>A light theme in the manner of Visual Studio 2012: flat tabs, blue active captions.</summary>
    public class VS2012LightTheme : ThemeBase
    {
        public VS2012LightTheme()
        {
            ColorPalette = new DockPanelColorPalette(new LightPalette());
            Skin = skin(ColorPalette);
            PaintingService = new Painting();
            ImageService = new GlyphImageService(ColorPalette);
            Extender.DockPaneCaptionFactory = new Factories();
            Extender.DockPaneStripFactory = new Factories();
            Extender.AutoHideStripFactory = new Factories();
            Extender.AutoHideWindowFactory = new Factories();
            Extender.DockWindowFactory = new Factories();
            Extender.DockPaneSplitterControlFactory = new Factories();
            Extender.WindowSplitterControlFactory = new Factories();
            Extender.DockIndicatorFactory = new Factories();
            Extender.PaneIndicatorFactory = new Factories();
            Extender.PanelIndicatorFactory = new Factories();
            Extender.DockOutlineFactory = new Factories();
        }

        /// <summary>The skin in the palette's colours, with the fonts the program may change.</summary>
        private static DockPanelSkin skin(DockPanelColorPalette p)
        {
            Func<Color, Color, DockPanelGradient> grad = (a, b) => new DockPanelGradient { StartColor = a, EndColor = b, LinearGradientMode = LinearGradientMode.Vertical };
            Func<Color, Color, TabGradient> tab = (b, t) => new TabGradient { StartColor = b, EndColor = b, TextColor = t, LinearGradientMode = LinearGradientMode.Vertical };
            Color back = p.MainWindowActive.Background;
            DockPanelSkin s = new DockPanelSkin();
            s.AutoHideStripSkin = new AutoHideStripSkin
            {
                DockStripGradient = grad(back, back),
                DockStripBackground = new DockStripBackground { StartColor = back, EndColor = back },
                TabGradient = tab(back, p.AutoHideStripDefault.Text),
                TextFont = SystemFonts.MenuFont,
            };
            s.DockPaneStripSkin = new DockPaneStripSkin
            {
                DocumentGradient = new DockPaneStripGradient
                {
                    DockStripGradient = grad(back, back),
                    ActiveTabGradient = tab(p.TabSelectedActive.Background, p.TabSelectedActive.Text),
                    HoverTabGradient = tab(p.TabUnselectedHovered.Background, p.TabUnselectedHovered.Text),
                    InactiveTabGradient = tab(back, p.TabUnselected.Text),
                },
                ToolWindowGradient = new DockPaneStripToolWindowGradient
                {
                    DockStripGradient = grad(back, back),
                    ActiveTabGradient = tab(p.ToolWindowTabSelectedActive.Background, p.ToolWindowTabSelectedActive.Text),
                    HoverTabGradient = tab(p.ToolWindowTabUnselectedHovered.Background, p.ToolWindowTabUnselectedHovered.Text),
                    InactiveTabGradient = tab(back, p.ToolWindowTabUnselected.Text),
                    ActiveCaptionGradient = tab(p.ToolWindowCaptionActive.Background, p.ToolWindowCaptionActive.Text),
                    InactiveCaptionGradient = tab(p.ToolWindowCaptionInactive.Background, p.ToolWindowCaptionInactive.Text),
                },
                TextFont = SystemFonts.MenuFont,
            };
            return s;
        }

        private class Factories :
            DockPanelExtender.IDockPaneCaptionFactory, DockPanelExtender.IDockPaneStripFactory,
            DockPanelExtender.IAutoHideStripFactory, DockPanelExtender.IAutoHideWindowFactory,
            DockPanelExtender.IDockWindowFactory, DockPanelExtender.IDockPaneSplitterControlFactory,
            DockPanelExtender.IWindowSplitterControlFactory, DockPanelExtender.IDockIndicatorFactory,
            DockPanelExtender.IPaneIndicatorFactory, DockPanelExtender.IPanelIndicatorFactory,
            DockPanelExtender.IDockOutlineFactory
        {
            public DockPaneCaptionBase CreateDockPaneCaption(DockPane pane) { return new FlatDockPaneCaption(pane); }
            public DockPaneStripBase CreateDockPaneStrip(DockPane pane) { return new FlatDockPaneStrip(pane); }
            public AutoHideStripBase CreateAutoHideStrip(DockPanel panel) { return new FlatAutoHideStrip(panel); }
            public DockPanel.AutoHideWindowControl CreateAutoHideWindow(DockPanel panel) { return new DockPanel.AutoHideWindowControl(panel); }
            public DockWindow CreateDockWindow(DockPanel dockPanel, DockState dockState) { return new FlatDockWindow(dockPanel, dockState); }
            public DockPane.SplitterControlBase CreateSplitterControl(DockPane pane) { return new FlatPaneSplitter(pane); }
            public SplitterBase CreateSplitterControl(ISplitterHost host) { return new FlatWindowSplitter(host); }
            public DockPanel.DockDragHandler.DockIndicator CreateDockIndicator(DockPanel.DockDragHandler dockDragHandler) { return new DockPanel.DockDragHandler.DockIndicator(dockDragHandler); }
            public DockPanel.IPaneIndicator CreatePaneIndicator(ThemeBase theme) { return new PaneIndicator(theme); }
            public DockPanel.IPanelIndicator CreatePanelIndicator(DockStyle style, ThemeBase theme) { return new PanelIndicator(style, theme); }
            public DockOutlineBase CreateDockOutline() { return new FlatDockOutline(); }
        }

        /// <summary>The colours of the theme.</summary>
        private class LightPalette : IPaletteFactory
        {
            public void Initialize(DockPanelColorPalette p)
            {
                Color back = Color.FromArgb(0xEE, 0xEE, 0xF2), blue = Color.FromArgb(0x00, 0x7A, 0xCC), grey = Color.FromArgb(0xCC, 0xCE, 0xDB);
                Color hover = Color.FromArgb(0x1C, 0x97, 0xEA), text = Color.FromArgb(0x1E, 0x1E, 0x1E), white = Color.White;
                p.MainWindowActive.Background = back;
                p.MainWindowStatusBarDefault.Background = blue;
                p.MainWindowStatusBarDefault.Text = white;
                p.TabSelectedActive.Background = blue;
                p.TabSelectedActive.Text = white;
                p.TabSelectedActive.Button = white;
                p.TabSelectedInactive.Background = grey;
                p.TabSelectedInactive.Text = text;
                p.TabSelectedInactive.Button = text;
                p.TabUnselected.Text = text;
                p.TabUnselectedHovered.Background = hover;
                p.TabUnselectedHovered.Text = white;
                p.TabUnselectedHovered.Button = white;
                p.ToolWindowCaptionActive.Background = blue;
                p.ToolWindowCaptionActive.Text = white;
                p.ToolWindowCaptionActive.Button = white;
                p.ToolWindowCaptionActive.Grip = Color.FromArgb(0x59, 0xA8, 0xDE);
                p.ToolWindowCaptionInactive.Background = back;
                p.ToolWindowCaptionInactive.Text = text;
                p.ToolWindowCaptionInactive.Button = text;
                p.ToolWindowCaptionInactive.Grip = Color.FromArgb(0x99, 0x99, 0x99);
                p.ToolWindowTabSelectedActive.Background = white;
                p.ToolWindowTabSelectedActive.Text = blue;
                p.ToolWindowTabSelectedInactive.Background = white;
                p.ToolWindowTabSelectedInactive.Text = blue;
                p.ToolWindowTabUnselected.Text = text;
                p.ToolWindowTabUnselectedHovered.Background = white;
                p.ToolWindowTabUnselectedHovered.Text = hover;
                p.ToolWindowBorder = grey;
                p.ToolWindowSeparator = grey;
                p.AutoHideStripDefault.Background = back;
                p.AutoHideStripDefault.Border = grey;
                p.AutoHideStripDefault.Text = text;
                p.AutoHideStripHovered.Background = back;
                p.AutoHideStripHovered.Border = hover;
                p.AutoHideStripHovered.Text = hover;
                p.DockTarget.Background = back;
                p.DockTarget.Border = blue;
                p.DockTarget.ButtonBackground = white;
                p.DockTarget.ButtonBorder = blue;
                p.DockTarget.GlyphBackground = white;
                p.DockTarget.GlyphArrow = blue;
                p.DockTarget.GlyphBorder = blue;
            }
        }

        /// <summary>Pens and brushes kept by colour and width.</summary>
        private class Painting : IPaintingService
        {
            private readonly Dictionary<long, Pen> _pens = new Dictionary<long, Pen>();
            private readonly Dictionary<int, SolidBrush> _brushes = new Dictionary<int, SolidBrush>();

            public Pen GetPen(Color color, int thickness = 1)
            {
                long key = ((long)color.ToArgb() << 8) | (uint)(thickness & 0xFF);
                Pen p;
                if (!_pens.TryGetValue(key, out p)) _pens[key] = p = new Pen(color, thickness);
                return p;
            }

            public SolidBrush GetBrush(Color color)
            {
                SolidBrush b;
                if (!_brushes.TryGetValue(color.ToArgb(), out b)) _brushes[color.ToArgb()] = b = new SolidBrush(color);
                return b;
            }

            public void CleanUp()
            {
                foreach (Pen p in _pens.Values) p.Dispose();
                foreach (SolidBrush b in _brushes.Values) b.Dispose();
                _pens.Clear();
                _brushes.Clear();
            }
        }
    }
}

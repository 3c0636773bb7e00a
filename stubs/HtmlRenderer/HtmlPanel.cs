// Stand-in for HTML Renderer (TheArtOfDev.HtmlRenderer): HtmlPanel, HtmlToolTip, HtmlRender and their event arguments.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TheArtOfDev.HtmlRenderer.Core;
using TheArtOfDev.HtmlRenderer.Core.Entities;

namespace TheArtOfDev.HtmlRenderer.Core.Entities
{
    /// <summary>Raised for each image of the HTML; a handler gives the image through Callback and sets Handled.</summary>
    public class HtmlImageLoadEventArgs : EventArgs
    {
        private readonly Action<Image> _done;

        internal HtmlImageLoadEventArgs(string src, Dictionary<string, string> attributes, Action<Image> done)
        {
            Src = src;
            Attributes = attributes;
            _done = done;
        }

        public string Src { get; private set; }

        public Dictionary<string, string> Attributes { get; private set; }

        public bool Handled { get; set; }

        /// <summary>Gives the image to draw (an Image).</summary>
        public void Callback(object image)
        {
            Handled = true;
            _done(image as Image);
        }

        /// <summary>Gives the path of a file holding the image.</summary>
        public void Callback(string path)
        {
            Handled = true;
            _done(string.IsNullOrEmpty(path) || !File.Exists(path) ? null : Image.FromFile(path));
        }
    }

    /// <summary>Raised for each linked style sheet; a handler gives its CSS text through SetStyleSheet.</summary>
    public class HtmlStylesheetLoadEventArgs : EventArgs
    {
        internal HtmlStylesheetLoadEventArgs(string src, Dictionary<string, string> attributes)
        {
            Src = src;
            Attributes = attributes;
        }

        public string Src { get; private set; }

        public Dictionary<string, string> Attributes { get; private set; }

        public string SetStyleSheet { get; set; }
    }

    /// <summary>Raised when a link is clicked; Handled stops the default action (opening the link).</summary>
    public class HtmlLinkClickedEventArgs : EventArgs
    {
        public HtmlLinkClickedEventArgs(string link, Dictionary<string, string> attributes)
        {
            Link = link;
            Attributes = attributes;
        }

        public string Link { get; private set; }

        public Dictionary<string, string> Attributes { get; private set; }

        public bool Handled { get; set; }
    }
}

namespace TheArtOfDev.HtmlRenderer.WinForms
{
    internal static class HtmlImages
    {
        /// <summary>Asks the handler for the image; a src that is a file path or a data URI is read when no handler gives one.</summary>
        public static Image resolve(object sender, EventHandler<HtmlImageLoadEventArgs> handler, string src, Dictionary<string, string> attr)
        {
            Image result = null;
            HtmlImageLoadEventArgs e = new HtmlImageLoadEventArgs(src, attr, img => result = img);
            if (handler != null) handler(sender, e);
            if (e.Handled) return result;
            try
            {
                if (src.StartsWith("data:", StringComparison.OrdinalIgnoreCase) && src.Contains("base64,"))
                {
                    byte[] b = Convert.FromBase64String(src.Substring(src.IndexOf("base64,", StringComparison.Ordinal) + 7));
                    return Image.FromStream(new MemoryStream(b));
                }
                string path = src.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(src).LocalPath : src;
                if (File.Exists(path)) return Image.FromFile(path);
            }
            catch (Exception)
            {
            }
            return null;
        }
    }

    /// <summary>A panel that shows HTML text, with links and images.</summary>
    public class HtmlPanel : Panel
    {
        private readonly HtmlContainer _html = new HtmlContainer();
        private string _baseStylesheet;
        private Frag _hover;

        public event EventHandler<HtmlLinkClickedEventArgs> LinkClicked;
        public event EventHandler<HtmlImageLoadEventArgs> ImageLoad;

        public HtmlPanel()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            BackColor = SystemColors.Window;
            AutoScroll = true;
            _html.ImageResolver = (src, attr) => HtmlImages.resolve(this, ImageLoad, src, attr);
        }

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                _html.clearImages();
                Invalidate();
                // The size of the content changed: the parent places the panel again.
                if (Parent != null) Parent.PerformLayout(this, "Text");
            }
        }

        /// <summary>CSS applied before the document's own styles.</summary>
        public string BaseStylesheet
        {
            get { return _baseStylesheet; }
            set { _baseStylesheet = value; Invalidate(); }
        }

        private SizeF layout(Graphics g, float width)
        {
            _html.set(Text, _baseStylesheet, Font, ForeColor);
            return _html.layout(g, width);
        }

        /// <summary>The size of the HTML laid out within the given width (padding included).</summary>
        public SizeF MeasureHtmlWithRestrictions(int maxWidth)
        {
            using (Graphics g = CreateGraphics())
            {
                SizeF s = layout(g, Math.Max(1, maxWidth - Padding.Horizontal));
                return new SizeF(s.Width + Padding.Horizontal, s.Height + Padding.Vertical);
            }
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            int w = proposedSize.Width > 1 && proposedSize.Width < 100000 ? proposedSize.Width : Width;
            SizeF s = MeasureHtmlWithRestrictions(w);
            return new Size((int)Math.Ceiling(s.Width), (int)Math.Ceiling(s.Height));
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int vscroll = AutoScroll && VerticalScroll.Visible ? SystemInformation.VerticalScrollBarWidth : 0;
            SizeF s = layout(e.Graphics, Math.Max(1, ClientSize.Width - Padding.Horizontal - vscroll));
            if (AutoScroll)
            {
                Size min = new Size(0, (int)Math.Ceiling(s.Height) + Padding.Vertical);
                if (AutoScrollMinSize != min) AutoScrollMinSize = min;
            }
            Point o = AutoScrollPosition;
            _html.paint(e.Graphics, new PointF(Padding.Left + o.X, Padding.Top + o.Y));
        }

        private PointF toHtml(Point p)
        {
            Point o = AutoScrollPosition;
            return new PointF(p.X - Padding.Left - o.X, p.Y - Padding.Top - o.Y);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            _hover = _html.linkAt(toHtml(e.Location));
            Cursor = _hover != null ? Cursors.Hand : Cursors.Default;
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            Frag f = _html.linkAt(toHtml(e.Location));
            if (f == null || e.Button != MouseButtons.Left) return;
            HtmlLinkClickedEventArgs args = new HtmlLinkClickedEventArgs(f.Link, f.LinkAttr);
            if (LinkClicked != null) LinkClicked(this, args);
            if (!args.Handled) HtmlRender.openLink(f.Link);
        }
    }

    /// <summary>A tooltip that shows HTML text.</summary>
    public class HtmlToolTip : ToolTip
    {
        private readonly HtmlContainer _html = new HtmlContainer();
        private const int pad = 4;

        public event EventHandler<HtmlImageLoadEventArgs> ImageLoad;

        /// <summary>CSS applied before the tooltip's own styles.</summary>
        public string BaseStylesheet { get; set; }

        /// <summary>Widest tooltip, in pixels.</summary>
        public int MaximumWidth { get; set; }

        public HtmlToolTip()
        {
            OwnerDraw = true;
            MaximumWidth = 500;
            Popup += onPopup;
            Draw += onDraw;
            _html.ImageResolver = (src, attr) => HtmlImages.resolve(this, ImageLoad, src, attr);
        }

        private void onPopup(object sender, PopupEventArgs e)
        {
            _html.set(GetToolTip(e.AssociatedControl), BaseStylesheet, e.AssociatedControl.Font, SystemColors.InfoText);
            using (Graphics g = e.AssociatedControl.CreateGraphics())
            {
                SizeF s = _html.layout(g, MaximumWidth - 2 * pad);
                e.ToolTipSize = new Size((int)Math.Ceiling(s.Width) + 2 * pad + 2, (int)Math.Ceiling(s.Height) + 2 * pad);
            }
        }

        private void onDraw(object sender, DrawToolTipEventArgs e)
        {
            e.DrawBackground();
            e.DrawBorder();
            _html.set(e.ToolTipText, BaseStylesheet, e.AssociatedControl.Font, SystemColors.InfoText);
            _html.layout(e.Graphics, MaximumWidth - 2 * pad);
            _html.paint(e.Graphics, new PointF(e.Bounds.X + pad, e.Bounds.Y + pad));
        }
    }

    /// <summary>Static HTML helpers.</summary>
    public static class HtmlRender
    {
        /// <summary>
        /// Size of the HTML laid out within maxWidth (0: no limit), in the font of the default control. Linked style
        /// sheets and images are asked from the handlers.
        /// </summary>
        public static SizeF Measure(Graphics g, string html, float maxWidth = 0, CssData cssData = null,
            EventHandler<HtmlStylesheetLoadEventArgs> stylesheetLoad = null, EventHandler<HtmlImageLoadEventArgs> imageLoad = null)
        {
            HtmlContainer c = new HtmlContainer();
            c.ImageResolver = (src, attr) => HtmlImages.resolve(null, imageLoad, src, attr);
            c.StylesheetResolver = (src, attr) =>
            {
                HtmlStylesheetLoadEventArgs e = new HtmlStylesheetLoadEventArgs(src, attr);
                if (stylesheetLoad != null) stylesheetLoad(null, e);
                return e.SetStyleSheet;
            };
            c.set(html, cssData != null ? cssData.Text : null, Control.DefaultFont, SystemColors.ControlText);
            return c.layout(g, maxWidth);
        }

        /// <summary>The default action of a link nobody handled: web and mail links open in the desktop's program.</summary>
        internal static void openLink(string link)
        {
            if (string.IsNullOrEmpty(link)) return;
            if (!(link.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || link.StartsWith("https://", StringComparison.OrdinalIgnoreCase) || link.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))) return;
            try
            {
                Process.Start(link);
            }
            catch (Exception)
            {
            }
        }
    }
}

// Stand-in for HTML Renderer (TheArtOfDev.HtmlRenderer): lays out the parsed HTML into boxes and line boxes, and paints them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Text;

namespace TheArtOfDev.HtmlRenderer.Core
{
    /// <summary>One painted piece: a word, an image, a box background, a box border or a rule.</summary>
    internal class Frag
    {
        public int Kind; // 0 text, 1 image, 2 fill, 3 border, 4 rule
        public RectangleF Bounds;
        public string Text;
        public Font Font;
        public Color Color;
        public Image Image;
        public string Link;
        public Dictionary<string, string> LinkAttr;
        public float Width;
        public DashStyle Dash;
        public float Radius;
    }

    /// <summary>Holds one HTML text, lays it out for a width and paints it.</summary>
    internal class HtmlContainer
    {
        private static readonly HashSet<string> blockTags = new HashSet<string> { "#root", "html", "body", "div", "p", "h1", "h2", "h3", "h4", "h5", "h6", "ul", "ol", "li", "table", "center", "blockquote", "hr", "form", "pre", "dl", "dt", "dd", "thead", "tbody", "tfoot", "tr", "td", "th" };

        private string _html;
        private string _baseCss;
        private HNode _root;
        private Stylesheet _sheet;
        private Font _font;
        private Color _color;
        private readonly Dictionary<string, Font> _fonts = new Dictionary<string, Font>();
        private readonly Dictionary<string, Image> _images = new Dictionary<string, Image>();
        private readonly Dictionary<Font, float> _spaces = new Dictionary<Font, float>();
        private List<Frag> _frags = new List<Frag>();
        private float _laidWidth = -1;
        private SizeF _size;
        private Graphics _g;
        private float _dpi = 96;

        /// <summary>Asked once per image source; returns the image or null.</summary>
        public Func<string, Dictionary<string, string>, Image> ImageResolver;

        /// <summary>Asked for the CSS text of each linked style sheet.</summary>
        public Func<string, Dictionary<string, string>, string> StylesheetResolver;

        public void set(string html, string baseCss, Font font, Color color)
        {
            if (html == _html && baseCss == _baseCss && Equals(font, _font) && color == _color) return;
            if (html != _html) _images.Clear();
            _html = html;
            _baseCss = baseCss;
            _font = font;
            _color = color;
            StringBuilder css = new StringBuilder();
            _root = HtmlParser.parse(html ?? "", css, StylesheetResolver);
            _sheet = new Stylesheet();
            _sheet.add(baseCss);
            _sheet.add(css.ToString());
            _laidWidth = -1;
        }

        /// <summary>Forgets the images, so they are asked for again.</summary>
        public void clearImages()
        {
            _images.Clear();
            _laidWidth = -1;
        }

        public SizeF Size
        {
            get { return _size; }
        }

        /// <summary>Lays out for the given width (≤ 0: no limit); returns the size actually used.</summary>
        public SizeF layout(Graphics g, float maxWidth)
        {
            if (maxWidth <= 0) maxWidth = 100000;
            if (_laidWidth == maxWidth && _root != null) return _size;
            _g = g;
            _dpi = g.DpiY;
            _frags = new List<Frag>();
            Style s = new Style { Family = _font.FontFamily.Name, Size = _font.SizeInPoints, Bold = _font.Bold, Italic = _font.Italic, Color = _color };
            float right;
            float h = blockContent(_root, s, 0, 0, maxWidth, out right);
            _size = new SizeF((float)Math.Ceiling(right), (float)Math.Ceiling(h));
            _laidWidth = maxWidth;
            _g = null;
            return _size;
        }

        public void paint(Graphics g, PointF offset)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            foreach (Frag f in _frags)
            {
                RectangleF r = new RectangleF(f.Bounds.X + offset.X, f.Bounds.Y + offset.Y, f.Bounds.Width, f.Bounds.Height);
                switch (f.Kind)
                {
                    case 0:
                        using (SolidBrush b = new SolidBrush(f.Color))
                        {
                            g.DrawString(f.Text, f.Font, b, r.Location, StringFormat.GenericTypographic);
                        }
                        break;
                    case 1:
                        g.DrawImage(f.Image, r);
                        break;
                    case 2:
                        using (SolidBrush b = new SolidBrush(f.Color))
                        using (GraphicsPath p = rounded(r, f.Radius))
                        {
                            g.FillPath(b, p);
                        }
                        break;
                    case 3:
                        using (Pen pen = new Pen(f.Color, f.Width) { DashStyle = f.Dash })
                        using (GraphicsPath p = rounded(new RectangleF(r.X + f.Width / 2, r.Y + f.Width / 2, r.Width - f.Width, r.Height - f.Width), f.Radius))
                        {
                            g.DrawPath(pen, p);
                        }
                        break;
                    case 4:
                        using (Pen pen = new Pen(f.Color, 1))
                        {
                            g.DrawLine(pen, r.Left, r.Top, r.Right, r.Top);
                        }
                        break;
                }
            }
        }

        /// <summary>The link under the point, or null.</summary>
        public Frag linkAt(PointF p)
        {
            foreach (Frag f in _frags)
            {
                if (f.Link != null && f.Bounds.Contains(p)) return f;
            }
            return null;
        }

        private static GraphicsPath rounded(RectangleF r, float radius)
        {
            GraphicsPath p = new GraphicsPath();
            float d = Math.Min(radius * 2, Math.Min(r.Width, r.Height));
            if (d <= 1)
            {
                p.AddRectangle(r);
                return p;
            }
            p.AddArc(r.X, r.Y, d, d, 180, 90);
            p.AddArc(r.Right - d, r.Y, d, d, 270, 90);
            p.AddArc(r.Right - d, r.Bottom - d, d, d, 0, 90);
            p.AddArc(r.X, r.Bottom - d, d, d, 90, 90);
            p.CloseFigure();
            return p;
        }

        #region styles

        private Style styleOf(HNode n, Style parent)
        {
            Style s = parent.inherit();
            float em = s.Size * _dpi / 72f;
            switch (n.Tag)
            {
                case "b": case "strong": case "th": s.Bold = true; break;
                case "i": case "em": case "cite": s.Italic = true; break;
                case "u": s.Underline = true; break;
                case "a": if (n.attr("href") != null) { s.Color = Color.Blue; s.Underline = true; } break;
                case "big": s.Size *= 1.2f; break;
                case "small": s.Size *= 0.83f; break;
                case "h1": s.Size *= 2f; s.Bold = true; s.Margin = new[] { 0.67f * em * 2, 0, 0.67f * em * 2, 0 }; break;
                case "h2": s.Size *= 1.5f; s.Bold = true; s.Margin = new[] { 0.83f * em * 1.5f, 0, 0.83f * em * 1.5f, 0 }; break;
                case "h3": s.Size *= 1.17f; s.Bold = true; s.Margin = new[] { em, 0, em, 0 }; break;
                case "h4": case "h5": case "h6": s.Bold = true; s.Margin = new[] { em, 0, em, 0 }; break;
                case "p": s.Margin = new[] { em, 0, em, 0 }; break;
                case "ul": case "ol": s.Margin = new[] { em / 2, 0, em / 2, 0 }; s.Padding = new[] { 0, 0, 0, 40f }; break;
                case "blockquote": s.Margin = new[] { em, 40f, em, 40f }; break;
                case "center": s.Align = "center"; break;
                case "pre": s.NoWrap = true; s.Family = "Courier New"; break;
            }
            Dictionary<string, string> d = new Dictionary<string, string>();
            string v;
            if ((v = n.attr("color")) != null) d["color"] = v;
            if ((v = n.attr("bgcolor")) != null) d["background-color"] = v;
            if ((v = n.attr("align")) != null && n.Tag != "img") d["text-align"] = v;
            if ((v = n.attr("valign")) != null) d["vertical-align"] = v;
            if ((v = n.attr("width")) != null && n.Tag != "img") d["width"] = v;
            if (n.Tag == "font")
            {
                if ((v = n.attr("face")) != null) d["font-family"] = v;
                int sz;
                if ((v = n.attr("size")) != null && int.TryParse(v.TrimStart('+'), out sz))
                {
                    float[] sizes = { 7.5f, 10f, 12f, 13.5f, 18f, 24f, 36f };
                    if (v.StartsWith("+")) sz = 3 + sz;
                    d["font-size"] = sizes[Math.Max(1, Math.Min(7, sz)) - 1].ToString(CultureInfo.InvariantCulture) + "pt";
                }
            }
            if (n.Tag == "div" && (v = n.attr("border")) != null && v != "0") d["border"] = v + "px solid";
            _sheet.applyTo(n, d);
            if ((v = n.attr("style")) != null) foreach (var kv in Stylesheet.parseDecls(v)) d[kv.Key] = kv.Value;
            s.apply(d, _dpi);
            return s;
        }

        private static bool isBlock(HNode n)
        {
            return n.Tag != null && blockTags.Contains(n.Tag);
        }

        #endregion

        #region inline layout

        private class Word
        {
            public string Text;
            public Font Font;
            public Color Color;
            public Image Image;
            public float W, H;
            public bool SpaceBefore, Break;
            public string Link;
            public Dictionary<string, string> LinkAttr;
        }

        private float spaceWidth(Font f)
        {
            float w;
            if (_spaces.TryGetValue(f, out w)) return w;
            w = _g.MeasureString("x x", f, PointF.Empty, StringFormat.GenericTypographic).Width - _g.MeasureString("xx", f, PointF.Empty, StringFormat.GenericTypographic).Width;
            if (w <= 0) w = f.SizeInPoints * _dpi / 72f * 0.3f;
            _spaces[f] = w;
            return w;
        }

        private void collectInline(HNode n, Style parent, string link, Dictionary<string, string> linkAttr, List<Word> words, ref bool pendingSpace)
        {
            if (n.Tag == null)
            {
                Font f = parent.font(_fonts);
                string t = n.Text;
                if (parent.NoWrap && n.Parent != null && n.Parent.Tag == "pre")
                {
                    string[] lines = t.Replace("\r", "").Split('\n');
                    for (int i = 0; i < lines.Length; i++)
                    {
                        if (i > 0) words.Add(new Word { Break = true, H = f.GetHeight(_g) });
                        if (lines[i].Length > 0) words.Add(measure(lines[i], f, parent, link, linkAttr, false));
                    }
                    return;
                }
                StringBuilder cur = new StringBuilder();
                foreach (char c in t)
                {
                    if (char.IsWhiteSpace(c) && c != '\u00a0')
                    {
                        if (cur.Length > 0) { words.Add(measure(cur.ToString(), f, parent, link, linkAttr, pendingSpace)); cur.Clear(); pendingSpace = false; }
                        pendingSpace = true;
                    }
                    else cur.Append(c);
                }
                if (cur.Length > 0) { words.Add(measure(cur.ToString(), f, parent, link, linkAttr, pendingSpace)); pendingSpace = false; }
                return;
            }
            if (n.Tag == "br")
            {
                words.Add(new Word { Break = true, H = parent.font(_fonts).GetHeight(_g) });
                pendingSpace = false;
                return;
            }
            Style s = styleOf(n, parent);
            if (n.Tag == "img")
            {
                Image img = image(n);
                float w = 0, h = 0;
                if (img != null) { w = img.Width; h = img.Height; }
                float aw = s.length(n.attr("width") ?? "", _dpi), ah = s.length(n.attr("height") ?? "", _dpi);
                if (aw > 0 && ah > 0) { w = aw; h = ah; }
                else if (aw > 0 && w > 0) { h = h * aw / w; w = aw; }
                else if (ah > 0 && h > 0) { w = w * ah / h; h = ah; }
                if (s.MaxWidth != null && !s.MaxWidth.EndsWith("%"))
                {
                    float mw = s.length(s.MaxWidth, _dpi);
                    if (mw > 0 && w > mw) { h = h * mw / w; w = mw; }
                }
                if (img != null) words.Add(new Word { Image = img, W = w, H = h, SpaceBefore = pendingSpace, Link = link, LinkAttr = linkAttr });
                pendingSpace = false;
                return;
            }
            if (n.Tag == "a" && n.attr("href") != null)
            {
                link = n.attr("href");
                linkAttr = n.Attr;
            }
            foreach (HNode k in n.Kids) collectInline(k, s, link, linkAttr, words, ref pendingSpace);
        }

        private Word measure(string text, Font f, Style s, string link, Dictionary<string, string> linkAttr, bool spaceBefore)
        {
            SizeF sz = _g.MeasureString(text, f, PointF.Empty, StringFormat.GenericTypographic);
            return new Word { Text = text, Font = f, Color = s.Color, W = sz.Width, H = f.GetHeight(_g), SpaceBefore = spaceBefore, Link = link, LinkAttr = linkAttr };
        }

        private Image image(HNode n)
        {
            string src = n.attr("src");
            if (string.IsNullOrEmpty(src)) return null;
            Image img;
            if (_images.TryGetValue(src, out img)) return img;
            img = ImageResolver != null ? ImageResolver(src, n.Attr) : null;
            _images[src] = img;
            return img;
        }

        /// <summary>Breaks the words into lines of the given width and adds their pieces; returns the height.</summary>
        private float lines(List<Word> words, string align, bool noWrap, float x, float y, float width, ref float right)
        {
            float cy = y;
            int i = 0;
            while (i < words.Count)
            {
                List<Word> line = new List<Word>();
                List<float> xs = new List<float>();
                float lx = 0, lh = 0;
                while (i < words.Count)
                {
                    Word w = words[i];
                    if (w.Break)
                    {
                        if (line.Count == 0) lh = w.H;
                        i++;
                        break;
                    }
                    float sp = w.SpaceBefore && line.Count > 0 ? spaceWidth(w.Font ?? line[line.Count - 1].Font ?? _font) : 0;
                    if (line.Count > 0 && !noWrap && lx + sp + w.W > width) break;
                    xs.Add(lx + sp);
                    lx += sp + w.W;
                    lh = Math.Max(lh, w.H);
                    line.Add(w);
                    i++;
                }
                float off = align == "center" ? Math.Max(0, (width - lx) / 2) : align == "right" ? Math.Max(0, width - lx) : 0;
                for (int k = 0; k < line.Count; k++)
                {
                    Word w = line[k];
                    // Words sit on the bottom of the line box.
                    RectangleF r = new RectangleF(x + off + xs[k], cy + lh - w.H, w.W, w.H);
                    _frags.Add(w.Image != null
                        ? new Frag { Kind = 1, Bounds = r, Image = w.Image, Link = w.Link, LinkAttr = w.LinkAttr }
                        : new Frag { Kind = 0, Bounds = r, Text = w.Text, Font = w.Font, Color = w.Color, Link = w.Link, LinkAttr = w.LinkAttr });
                }
                right = Math.Max(right, x + off + lx);
                cy += lh;
            }
            return cy - y;
        }

        #endregion

        #region block layout

        /// <summary>Lays out the children of a block: runs of inline content become lines, blocks become boxes.</summary>
        private float blockContent(HNode n, Style s, float x, float y, float width, out float right)
        {
            right = x;
            float cy = y;
            List<Word> words = new List<Word>();
            bool pendingSpace = false;
            foreach (HNode k in n.Kids)
            {
                if (k.Tag == "head") continue;
                if (isBlock(k))
                {
                    if (words.Count > 0) { cy += lines(words, s.Align, s.NoWrap, x, cy, width, ref right); words.Clear(); }
                    pendingSpace = false;
                    float r;
                    cy += blockBox(k, styleOf(k, s), x, cy, width, out r);
                    right = Math.Max(right, r);
                }
                else
                {
                    collectInline(k, s, null, null, words, ref pendingSpace);
                }
            }
            if (words.Count > 0) cy += lines(words, s.Align, s.NoWrap, x, cy, width, ref right);
            return cy - y;
        }

        private float boxWidth(Style s, float avail)
        {
            float w = avail;
            if (s.Width != null)
            {
                if (s.Width.EndsWith("%")) w = avail * float.Parse(s.Width.TrimEnd('%'), CultureInfo.InvariantCulture) / 100f;
                else if (s.length(s.Width, _dpi) > 0) w = Math.Min(avail, s.length(s.Width, _dpi));
            }
            return w;
        }

        private float blockBox(HNode n, Style s, float x, float y, float avail, out float right)
        {
            if (n.Tag == "hr")
            {
                float em = s.Size * _dpi / 72f;
                _frags.Add(new Frag { Kind = 4, Bounds = new RectangleF(x, y + em / 2, avail, 1), Color = Color.Gray });
                right = x;
                return em + 1;
            }
            if (n.Tag == "table") return table(n, s, x, y, avail, out right);
            float bx = x + s.Margin[3];
            float bw = boxWidth(s, avail - s.Margin[1] - s.Margin[3]);
            float b = s.BorderWidth;
            float cx = bx + b + s.Padding[3];
            float cw = Math.Max(1, bw - 2 * b - s.Padding[1] - s.Padding[3]);
            int at = _frags.Count;
            float top = y + s.Margin[0];
            if (n.Tag == "li")
            {
                Font f = s.font(_fonts);
                _frags.Add(new Frag { Kind = 0, Bounds = new RectangleF(cx - 14, top + b + s.Padding[0], 10, f.GetHeight(_g)), Text = "\u2022", Font = f, Color = s.Color });
            }
            float inner;
            float h = blockContent(n, s, cx, top + b + s.Padding[0], cw, out inner);
            float boxH = h + 2 * b + s.Padding[0] + s.Padding[2];
            box(at, s, new RectangleF(bx, top, bw, boxH));
            right = Math.Max(inner, cx) + s.Padding[1] + b;
            if (s.Width != null) right = Math.Max(right, bx + bw);
            return s.Margin[0] + boxH + s.Margin[2];
        }

        /// <summary>Background and border of a box, painted below its content.</summary>
        private void box(int at, Style s, RectangleF r)
        {
            if (s.BorderWidth > 0) _frags.Insert(at, new Frag { Kind = 3, Bounds = r, Color = s.BorderColor, Width = s.BorderWidth, Dash = s.BorderDash, Radius = s.Radius });
            if (s.Back.A > 0) _frags.Insert(at, new Frag { Kind = 2, Bounds = r, Color = s.Back, Radius = s.Radius });
        }

        private float table(HNode t, Style ts, float x, float y, float avail, out float right)
        {
            int spacing = intAttr(t, "cellspacing", 2), padding = intAttr(t, "cellpadding", 1);
            int border = intAttr(t, "border", 0);
            float tb = border > 0 ? border : ts.BorderWidth;
            float cb = border > 0 ? 1 : 0;
            List<HNode> rows = new List<HNode>();
            foreach (HNode k in t.Kids)
            {
                if (k.Tag == "tr") rows.Add(k);
                else if (k.Tag == "tbody" || k.Tag == "thead" || k.Tag == "tfoot") foreach (HNode r in k.Kids) if (r.Tag == "tr") rows.Add(r);
            }
            List<List<KeyValuePair<HNode, Style>>> cells = new List<List<KeyValuePair<HNode, Style>>>();
            int nCols = 0;
            foreach (HNode r in rows)
            {
                Style rs = styleOf(r, ts);
                List<KeyValuePair<HNode, Style>> row = new List<KeyValuePair<HNode, Style>>();
                foreach (HNode c in r.Kids) if (c.Tag == "td" || c.Tag == "th") row.Add(new KeyValuePair<HNode, Style>(c, cellStyle(c, rs, padding)));
                cells.Add(row);
                nCols = Math.Max(nCols, row.Count);
            }
            float[] cMin = new float[nCols], cPref = new float[nCols], pct = new float[nCols];
            List<Frag> keep = _frags;
            foreach (var row in cells)
            {
                for (int i = 0; i < row.Count; i++)
                {
                    Style cs = row[i].Value;
                    float extra = cs.Padding[1] + cs.Padding[3] + 2 * cb;
                    float r1, r2;
                    _frags = new List<Frag>();
                    blockContent(row[i].Key, cs, 0, 0, 1, out r1);
                    _frags = new List<Frag>();
                    blockContent(row[i].Key, cs, 0, 0, 100000, out r2);
                    cMin[i] = Math.Max(cMin[i], r1 + extra);
                    cPref[i] = Math.Max(cPref[i], r2 + extra);
                    if (cs.Width != null && cs.Width.EndsWith("%")) pct[i] = Math.Max(pct[i], float.Parse(cs.Width.TrimEnd('%'), CultureInfo.InvariantCulture));
                    else if (cs.Width != null && cs.length(cs.Width, _dpi) > 0) cPref[i] = Math.Max(cMin[i], cs.length(cs.Width, _dpi));
                }
            }
            _frags = keep;
            float fixedPart = 2 * tb + spacing * (nCols + 1);
            float tableW;
            bool given = ts.Width != null;
            if (given) tableW = boxWidth(ts, avail);
            else
            {
                float sum = fixedPart;
                for (int i = 0; i < nCols; i++) sum += pct[i] > 0 ? Math.Max(cPref[i], cMin[i]) : cPref[i];
                tableW = Math.Min(avail, sum);
            }
            float inner = Math.Max(0, tableW - fixedPart);
            float[] w = new float[nCols];
            float nonPct = 0, pctSum = 0, minPct = 0;
            for (int i = 0; i < nCols; i++)
            {
                if (pct[i] > 0) { pctSum += pct[i]; minPct += cMin[i]; }
                else { w[i] = cPref[i]; nonPct += w[i]; }
            }
            if (nonPct + minPct > inner)
            {
                // Not enough room: the free columns give way down to their minimum.
                float lack = nonPct + minPct - inner, shrinkable = 0;
                for (int i = 0; i < nCols; i++) if (pct[i] <= 0) shrinkable += w[i] - cMin[i];
                for (int i = 0; i < nCols; i++)
                {
                    if (pct[i] > 0 || shrinkable <= 0) continue;
                    w[i] -= Math.Min(w[i] - cMin[i], lack * (w[i] - cMin[i]) / shrinkable);
                }
                nonPct = 0;
                for (int i = 0; i < nCols; i++) if (pct[i] <= 0) nonPct += w[i];
            }
            float rest = Math.Max(0, inner - nonPct);
            for (int i = 0; i < nCols; i++) if (pct[i] > 0) w[i] = Math.Max(cMin[i], rest * pct[i] / pctSum);
            if (pctSum <= 0 && given && nonPct < inner && nonPct > 0)
            {
                for (int i = 0; i < nCols; i++) w[i] += (inner - nonPct) * w[i] / nonPct;
            }
            float tx = x + ts.Margin[3];
            int at = _frags.Count;
            float cy = y + ts.Margin[0] + tb + spacing;
            float used = 0;
            foreach (var row in cells)
            {
                float cx = tx + tb + spacing;
                float rowH = 0;
                List<int[]> ranges = new List<int[]>();
                List<float> heights = new List<float>();
                for (int i = 0; i < row.Count; i++)
                {
                    Style cs = row[i].Value;
                    int from = _frags.Count;
                    float r;
                    float ch = blockContent(row[i].Key, cs, cx + cb + cs.Padding[3], cy + cb + cs.Padding[0], Math.Max(1, w[i] - 2 * cb - cs.Padding[1] - cs.Padding[3]), out r);
                    ch += 2 * cb + cs.Padding[0] + cs.Padding[2];
                    ranges.Add(new[] { from, _frags.Count, (int)cx });
                    heights.Add(ch);
                    rowH = Math.Max(rowH, ch);
                    cx += w[i] + spacing;
                }
                // Vertical alignment, then backgrounds and borders below the content (last cell first, so indexes hold).
                for (int i = row.Count - 1; i >= 0; i--)
                {
                    Style cs = row[i].Value;
                    float shift = cs.VAlign == "top" ? 0 : cs.VAlign == "bottom" ? rowH - heights[i] : (rowH - heights[i]) / 2;
                    for (int k = ranges[i][0]; k < ranges[i][1]; k++) _frags[k].Bounds.Offset(0, shift);
                    if (cb > 0) cs.BorderWidth = Math.Max(cs.BorderWidth, cb);
                    box(ranges[i][0], cs, new RectangleF(ranges[i][2], cy, w[i], rowH));
                }
                used = Math.Max(used, cx - spacing + spacing + tb - tx);
                cy += rowH + spacing;
            }
            float tableH = cy - (y + ts.Margin[0]) + tb;
            if (border > 0) ts.BorderWidth = border;
            box(at, ts, new RectangleF(tx, y + ts.Margin[0], tableW, tableH));
            right = tx + (given ? tableW : Math.Max(used, fixedPart));
            return ts.Margin[0] + tableH + ts.Margin[2];
        }

        private Style cellStyle(HNode c, Style rowStyle, int padding)
        {
            Style s = styleOf(c, rowStyle);
            if (c.attr("style") == null || !c.attr("style").Contains("padding"))
            {
                s.Padding = new float[] { padding, padding, padding, padding };
            }
            if (s.VAlign == null) s.VAlign = "middle";
            if (c.Tag == "th" && c.attr("align") == null) s.Align = "center";
            return s;
        }

        private static int intAttr(HNode n, string name, int dflt)
        {
            int v;
            return int.TryParse((n.attr(name) ?? "").Replace("px", ""), out v) ? v : dflt;
        }

        #endregion
    }
}

// Stand-in for HTML Renderer (TheArtOfDev.HtmlRenderer): a small HTML/CSS parser and box layout drawn with GDI+.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace TheArtOfDev.HtmlRenderer.Core
{
    /// <summary>An element (Tag set) or a run of text (Tag null).</summary>
    internal class HNode
    {
        public string Tag;
        public string Text;
        public Dictionary<string, string> Attr = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public List<HNode> Kids = new List<HNode>();
        public HNode Parent;

        public string attr(string name)
        {
            string v;
            return Attr.TryGetValue(name, out v) ? v : null;
        }
    }

    internal static class HtmlParser
    {
        private static readonly HashSet<string> voidTags = new HashSet<string> { "br", "img", "hr", "meta", "link", "input", "col" };
        private static readonly Regex attrRx = new Regex(@"([a-zA-Z_:][-a-zA-Z0-9_:.]*)\s*(?:=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+)))?", RegexOptions.Compiled);

        /// <summary>Parses tolerant HTML into a tree under a root node; unclosed tags close with their parent.</summary>
        public static HNode parse(string html, StringBuilder css, Func<string, Dictionary<string, string>, string> linkedCss = null)
        {
            HNode root = new HNode { Tag = "#root" };
            HNode cur = root;
            int i = 0;
            html = html ?? "";
            while (i < html.Length)
            {
                int lt = html.IndexOf('<', i);
                if (lt < 0) lt = html.Length;
                if (lt > i) addText(cur, html.Substring(i, lt - i));
                if (lt >= html.Length) break;
                if (string.CompareOrdinal(html, lt, "<!--", 0, 4) == 0)
                {
                    int e = html.IndexOf("-->", lt + 4, StringComparison.Ordinal);
                    i = e < 0 ? html.Length : e + 3;
                    continue;
                }
                int gt = html.IndexOf('>', lt);
                if (gt < 0) { addText(cur, html.Substring(lt)); break; }
                string inner = html.Substring(lt + 1, gt - lt - 1).Trim();
                i = gt + 1;
                if (inner.StartsWith("!") || inner.StartsWith("?")) continue;
                if (inner.StartsWith("/"))
                {
                    string name = inner.Substring(1).Trim().ToLowerInvariant();
                    for (HNode n = cur; n != null && n != root; n = n.Parent)
                    {
                        if (n.Tag == name) { cur = n.Parent; break; }
                    }
                    continue;
                }
                bool selfClose = inner.EndsWith("/");
                if (selfClose) inner = inner.Substring(0, inner.Length - 1);
                int sp = 0;
                while (sp < inner.Length && !char.IsWhiteSpace(inner[sp])) sp++;
                string tag = inner.Substring(0, sp).ToLowerInvariant();
                if (tag.Length == 0) continue;
                HNode node = new HNode { Tag = tag };
                foreach (Match m in attrRx.Matches(inner.Substring(sp)))
                {
                    string v = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Success ? m.Groups[4].Value : "";
                    node.Attr[m.Groups[1].Value] = WebUtility.HtmlDecode(v);
                }
                if (tag == "style" || tag == "script" || tag == "title")
                {
                    int e = html.IndexOf("</" + tag, i, StringComparison.OrdinalIgnoreCase);
                    if (e < 0) e = html.Length;
                    if (tag == "style") css.Append(html.Substring(i, e - i)).Append('\n');
                    int close = html.IndexOf('>', e);
                    i = close < 0 ? html.Length : close + 1;
                    continue;
                }
                // A new row or cell closes the open one, as browsers do.
                if (tag == "tr" || tag == "td" || tag == "th" || tag == "li" || tag == "p")
                {
                    for (HNode n = cur; n != null && n != root; n = n.Parent)
                    {
                        if (n.Tag == tag || (tag == "tr" && (n.Tag == "td" || n.Tag == "th") && n.Parent != null && n.Parent.Tag == "tr"))
                        {
                            cur = tag == "tr" && n.Tag != "tr" ? n.Parent.Parent : n.Parent;
                            break;
                        }
                        if (n.Tag == "table" || n.Tag == "div" || n.Tag == "ul" || n.Tag == "ol") break;
                    }
                }
                if (tag == "link" && linkedCss != null && (node.attr("rel") ?? "").Equals("stylesheet", StringComparison.OrdinalIgnoreCase) && node.attr("href") != null)
                {
                    css.Append(linkedCss(node.attr("href"), node.Attr)).Append('\n');
                }
                node.Parent = cur;
                cur.Kids.Add(node);
                if (!selfClose && !voidTags.Contains(tag)) cur = node;
            }
            return root;
        }

        private static void addText(HNode parent, string raw)
        {
            if (raw.Length == 0) return;
            parent.Kids.Add(new HNode { Text = WebUtility.HtmlDecode(raw.Replace("&nbsp;", "\u00a0")), Parent = parent });
        }
    }

    /// <summary>Parsed style sheet text, given as the base of a document.</summary>
    public sealed class CssData
    {
        internal readonly string Text;

        private CssData(string text)
        {
            Text = text;
        }

        public static CssData Parse(string stylesheet)
        {
            return new CssData(stylesheet ?? "");
        }
    }

    /// <summary>Rules of simple selectors: tag, .class, tag.class, #id.</summary>
    internal class Stylesheet
    {
        private readonly List<KeyValuePair<string, Dictionary<string, string>>> rules = new List<KeyValuePair<string, Dictionary<string, string>>>();

        public void add(string css)
        {
            if (string.IsNullOrEmpty(css)) return;
            css = Regex.Replace(css, @"/\*.*?\*/", "", RegexOptions.Singleline);
            foreach (Match m in Regex.Matches(css, @"([^{}]+)\{([^}]*)\}"))
            {
                Dictionary<string, string> decls = parseDecls(m.Groups[2].Value);
                foreach (string sel in m.Groups[1].Value.Split(','))
                {
                    string s = sel.Trim().ToLowerInvariant();
                    if (s.Length > 0) rules.Add(new KeyValuePair<string, Dictionary<string, string>>(s, decls));
                }
            }
        }

        public static Dictionary<string, string> parseDecls(string s)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            foreach (string part in (s ?? "").Split(';'))
            {
                int c = part.IndexOf(':');
                if (c <= 0) continue;
                d[part.Substring(0, c).Trim().ToLowerInvariant()] = part.Substring(c + 1).Trim();
            }
            return d;
        }

        public void applyTo(HNode n, Dictionary<string, string> target)
        {
            string cls = n.attr("class") ?? "";
            string id = n.attr("id");
            foreach (var r in rules)
            {
                string sel = r.Key;
                // The last simple selector of a descendant selector is matched alone.
                int sp = sel.LastIndexOf(' ');
                if (sp >= 0) sel = sel.Substring(sp + 1);
                bool match;
                if (sel.StartsWith(".")) match = hasClass(cls, sel.Substring(1));
                else if (sel.StartsWith("#")) match = id != null && id.Equals(sel.Substring(1), StringComparison.OrdinalIgnoreCase);
                else if (sel.Contains(".")) match = sel.Substring(0, sel.IndexOf('.')) == n.Tag && hasClass(cls, sel.Substring(sel.IndexOf('.') + 1));
                else match = sel == n.Tag || sel == "*";
                if (match) foreach (var d in r.Value) target[d.Key] = d.Value;
            }
        }

        private static bool hasClass(string cls, string c)
        {
            foreach (string x in cls.Split(' ')) if (x.Equals(c, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }
    }

    /// <summary>The computed style of an element.</summary>
    internal class Style
    {
        // Inherited
        public string Family;
        public float Size; // points
        public bool Bold, Italic, Underline;
        public Color Color = Color.Black;
        public string Align = "left";
        public bool NoWrap;
        // Not inherited
        public Color Back = Color.Empty;
        public float[] Margin = new float[4], Padding = new float[4]; // top right bottom left
        public float BorderWidth;
        public Color BorderColor = Color.Black;
        public DashStyle BorderDash = DashStyle.Solid;
        public float Radius;
        public string Width, MaxWidth, VAlign;
        public bool Float;

        public Style inherit()
        {
            return new Style { Family = Family, Size = Size, Bold = Bold, Italic = Italic, Underline = Underline, Color = Color, Align = Align, NoWrap = NoWrap };
        }

        public Font font(Dictionary<string, Font> cache)
        {
            string k = Family + "|" + Size + "|" + Bold + Italic + Underline;
            Font f;
            if (cache.TryGetValue(k, out f)) return f;
            FontStyle fs = (Bold ? FontStyle.Bold : 0) | (Italic ? FontStyle.Italic : 0) | (Underline ? FontStyle.Underline : 0);
            try { f = new Font(Family, Math.Max(1f, Size), fs, GraphicsUnit.Point); }
            catch { f = new Font(FontFamily.GenericSansSerif, Math.Max(1f, Size), fs, GraphicsUnit.Point); }
            cache[k] = f;
            return f;
        }

        public static Color? color(string v)
        {
            if (string.IsNullOrEmpty(v)) return null;
            v = v.Trim();
            try
            {
                if (v.StartsWith("#"))
                {
                    string h = v.Substring(1);
                    if (h.Length == 3) h = new string(new[] { h[0], h[0], h[1], h[1], h[2], h[2] });
                    if (h.Length == 6) return Color.FromArgb(int.Parse(h.Substring(0, 2), NumberStyles.HexNumber), int.Parse(h.Substring(2, 2), NumberStyles.HexNumber), int.Parse(h.Substring(4, 2), NumberStyles.HexNumber));
                    return null;
                }
                Match m = Regex.Match(v, @"rgba?\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)");
                if (m.Success) return Color.FromArgb(Math.Min(255, int.Parse(m.Groups[1].Value)), Math.Min(255, int.Parse(m.Groups[2].Value)), Math.Min(255, int.Parse(m.Groups[3].Value)));
                if (v.Equals("transparent", StringComparison.OrdinalIgnoreCase)) return Color.Transparent;
                Color c = Color.FromName(v);
                if (c.IsKnownColor) return c;
            }
            catch (FormatException)
            {
            }
            return null;
        }

        /// <summary>A length in pixels: px, pt, em (of the font size), or a plain number.</summary>
        public float length(string v, float dpi)
        {
            v = (v ?? "").Trim().ToLowerInvariant();
            float f;
            float em = Size * dpi / 72f;
            if (v.EndsWith("px") && float.TryParse(v.Substring(0, v.Length - 2), NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return f;
            if (v.EndsWith("pt") && float.TryParse(v.Substring(0, v.Length - 2), NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return f * dpi / 72f;
            if (v.EndsWith("em") && float.TryParse(v.Substring(0, v.Length - 2), NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return f * em;
            if (float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return f;
            return 0;
        }

        private float[] box(string v, float dpi)
        {
            string[] p = v.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            float[] r = new float[4];
            if (p.Length == 0) return r;
            float a = length(p[0], dpi), b = p.Length > 1 ? length(p[1], dpi) : a, c = p.Length > 2 ? length(p[2], dpi) : a, d = p.Length > 3 ? length(p[3], dpi) : b;
            return new[] { a, b, c, d };
        }

        /// <summary>Applies CSS declarations.</summary>
        public void apply(Dictionary<string, string> d, float dpi)
        {
            foreach (var kv in d)
            {
                string v = kv.Value.Replace("!important", "").Trim();
                string lv = v.ToLowerInvariant();
                switch (kv.Key)
                {
                    case "color": Color = color(v) ?? Color; break;
                    case "background-color":
                    case "background": Back = color(v.Split(' ')[0]) ?? Back; break;
                    case "font-size": Size = fontSize(lv, dpi); break;
                    case "font-family": Family = v.Split(',')[0].Trim().Trim('\'', '"'); break;
                    case "font-weight": Bold = lv == "bold" || lv == "bolder" || lv.StartsWith("6") || lv.StartsWith("7") || lv.StartsWith("8") || lv.StartsWith("9"); break;
                    case "font-style": Italic = lv == "italic" || lv == "oblique"; break;
                    case "text-decoration": Underline = lv.Contains("underline"); break;
                    case "text-align": Align = lv; break;
                    case "white-space": NoWrap = lv == "nowrap" || lv == "pre"; break;
                    case "vertical-align": VAlign = lv; break;
                    case "width": Width = lv; break;
                    case "max-width": MaxWidth = lv; break;
                    case "float": Float = lv == "right" || lv == "left"; break;
                    case "font":
                        {
                            // font: [bold|italic] size family
                            List<string> fam = new List<string>();
                            foreach (string t in v.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                string lt = t.ToLowerInvariant();
                                if (lt == "bold") Bold = true;
                                else if (lt == "italic") Italic = true;
                                else if (lt == "normal") { }
                                else if (char.IsDigit(lt[0]) || lt[0] == '.') Size = fontSize(lt, dpi);
                                else fam.Add(t.Trim(',', '\'', '"'));
                            }
                            if (fam.Count > 0 && !(fam.Count == 1 && fam[0].Equals("system", StringComparison.OrdinalIgnoreCase))) Family = string.Join(" ", fam.ToArray());
                            break;
                        }
                    case "margin": Margin = box(lv, dpi); break;
                    case "margin-top": Margin[0] = length(lv, dpi); break;
                    case "margin-right": Margin[1] = length(lv, dpi); break;
                    case "margin-bottom": Margin[2] = length(lv, dpi); break;
                    case "margin-left": Margin[3] = length(lv, dpi); break;
                    case "padding": Padding = box(lv, dpi); break;
                    case "padding-top": Padding[0] = length(lv, dpi); break;
                    case "padding-right": Padding[1] = length(lv, dpi); break;
                    case "padding-bottom": Padding[2] = length(lv, dpi); break;
                    case "padding-left": Padding[3] = length(lv, dpi); break;
                    case "corner-radius":
                    case "border-radius": Radius = length(lv, dpi); break;
                    case "border":
                        foreach (string t in v.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            string lt = t.ToLowerInvariant();
                            if (lt == "solid") BorderDash = DashStyle.Solid;
                            else if (lt == "dotted") BorderDash = DashStyle.Dot;
                            else if (lt == "dashed") BorderDash = DashStyle.Dash;
                            else if (lt == "none") BorderWidth = 0;
                            else if (char.IsDigit(lt[0])) BorderWidth = length(lt, dpi);
                            else BorderColor = color(t) ?? BorderColor;
                        }
                        if (BorderWidth == 0 && !lv.Contains("none") && !Regex.IsMatch(lv, @"\d")) BorderWidth = 1;
                        break;
                }
            }
        }

        private float fontSize(string v, float dpi)
        {
            float f;
            if (v.EndsWith("em") && float.TryParse(v.Substring(0, v.Length - 2), NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return Size * f;
            if (v.EndsWith("%") && float.TryParse(v.Substring(0, v.Length - 1), NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return Size * f / 100f;
            if (v.EndsWith("px") && float.TryParse(v.Substring(0, v.Length - 2), NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return f * 72f / dpi;
            if (v.EndsWith("pt")) v = v.Substring(0, v.Length - 2);
            if (float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return f;
            switch (v)
            {
                case "small": return Size * 0.83f;
                case "large": return Size * 1.2f;
                case "x-large": return Size * 1.5f;
                default: return Size;
            }
        }
    }
}

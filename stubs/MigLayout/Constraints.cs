// Stand-in for MigLayout for WinForms: parsing of the constraint strings (layout, rows/columns, components).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace Net.Miginfocom.Layout
{
    /// <summary>The grid a MigLayout has built.</summary>
    public static class Grid
    {
        /// <summary>Each control of the layout with its cell: { x, y, spanx, spany }.</summary>
        public static Dictionary<object, int[]> GetGridPositions(Net.Miginfocom.Winforms.MigLayout layout)
        {
            return layout.gridPositions();
        }
    }

    /// <summary>A length: pixels, logical pixels, percent of the container, or a keyword (min, pref, para).</summary>
    internal class UnitValue
    {
        public float Value;
        public string Unit; // "px", "lp", "%", "min", "pref", "max"

        public static readonly float LpScale = readLpScale();

        private static float readLpScale()
        {
            try
            {
                using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    return g.DpiX / 96f;
                }
            }
            catch
            {
                return 1f;
            }
        }

        public static UnitValue parse(string s)
        {
            s = s.Trim().ToLowerInvariant();
            if (s.Length == 0 || s == "n" || s == "null") return null;
            if (s == "min" || s == "pref" || s == "max") return new UnitValue { Unit = s };
            // Paragraph gap of the platform.
            if (s == "para") return new UnitValue { Value = 12, Unit = "lp" };
            if (s == "rel" || s == "related") return new UnitValue { Value = 4, Unit = "lp" };
            if (s == "unrel" || s == "unrelated") return new UnitValue { Value = 7, Unit = "lp" };
            string unit = "px";
            string num = s;
            foreach (string u in new[] { "px", "lp", "%" })
            {
                if (s.EndsWith(u))
                {
                    unit = u;
                    num = s.Substring(0, s.Length - u.Length).Trim();
                    break;
                }
            }
            float v;
            if (!float.TryParse(num, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
            {
                throw new ArgumentException("Bad unit value: " + s);
            }
            return new UnitValue { Value = v, Unit = unit };
        }

        /// <summary>Pixels; refSize is the container length for percents, min/pref the content sizes for keywords.</summary>
        public int pixels(int refSize, int min, int pref)
        {
            switch (Unit)
            {
                case "lp": return (int)Math.Round(Value * LpScale);
                case "%": return refSize < 0 ? pref : (int)Math.Round(Value * refSize / 100f);
                case "min": return min;
                case "pref": return pref;
                case "max": return LayoutMath.INF;
                default: return (int)Math.Round(Value);
            }
        }
    }

    /// <summary>min:pref:max; "x!" sets all three.</summary>
    internal class BoundSize
    {
        public UnitValue Min, Pref, Max;

        public static BoundSize parse(string s)
        {
            s = s.Trim();
            BoundSize b = new BoundSize();
            if (s.EndsWith("!"))
            {
                b.Min = b.Pref = b.Max = UnitValue.parse(s.Substring(0, s.Length - 1));
                return b;
            }
            string[] p = s.Split(':');
            if (p.Length == 1) b.Pref = UnitValue.parse(p[0]);
            else if (p.Length == 2) { b.Min = UnitValue.parse(p[0]); b.Pref = UnitValue.parse(p[1]); }
            else { b.Min = UnitValue.parse(p[0]); b.Pref = UnitValue.parse(p[1]); b.Max = UnitValue.parse(p[2]); }
            return b;
        }

        public static bool looksLikeSize(string s)
        {
            s = s.Trim().ToLowerInvariant().TrimEnd('!');
            if (s.Length == 0) return false;
            if (s == "min" || s == "pref" || s == "max" || s == "para") return true;
            return char.IsDigit(s[0]) || s[0] == '.' || s[0] == '-' || s.Contains(":");
        }
    }

    internal static class LayoutMath
    {
        public const int INF = 1000000;

        /// <summary>Splits on commas (constraint parts), trimming and dropping empty parts.</summary>
        public static List<string> parts(string s)
        {
            List<string> r = new List<string>();
            if (s == null) return r;
            foreach (string p in s.Split(','))
            {
                string t = p.Trim();
                if (t.Length > 0) r.Add(t);
            }
            return r;
        }

        /// <summary>Splits "spany7" or "span 4" into the keyword and its arguments.</summary>
        public static string[] words(string part, string keyword)
        {
            string rest = part.Substring(keyword.Length).Trim();
            return rest.Length == 0 ? new string[0] : rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static bool startsWord(string part, string keyword)
        {
            if (!part.StartsWith(keyword, StringComparison.OrdinalIgnoreCase)) return false;
            if (part.Length == keyword.Length) return true;
            char c = part[keyword.Length];
            return c == ' ' || char.IsDigit(c);
        }
    }

    /// <summary>Layout constraints: insets, gaps, flow, wrap, fill, hidemode.</summary>
    internal class LC
    {
        public UnitValue[] Insets; // top, left, bottom, right; null = default panel insets
        public UnitValue GapX, GapY;
        public bool FlowY;
        public int Wrap; // 0: no automatic wrap
        public bool FillX, FillY;
        public int HideMode;
        public bool NoCache;

        public static LC parse(string s)
        {
            LC lc = new LC();
            foreach (string p0 in LayoutMath.parts(s))
            {
                string p = p0.ToLowerInvariant();
                if (LayoutMath.startsWord(p, "hidemode")) lc.HideMode = int.Parse(LayoutMath.words(p, "hidemode")[0]);
                else if (p == "nocache") lc.NoCache = true;
                else if (p == "flowy") lc.FlowY = true;
                else if (p == "flowx") lc.FlowY = false;
                else if (p == "fill") lc.FillX = lc.FillY = true;
                else if (p == "fillx") lc.FillX = true;
                else if (p == "filly") lc.FillY = true;
                else if (LayoutMath.startsWord(p, "wrap"))
                {
                    string[] w = LayoutMath.words(p, "wrap");
                    lc.Wrap = w.Length > 0 ? int.Parse(w[0]) : 1;
                }
                else if (LayoutMath.startsWord(p, "insets") || LayoutMath.startsWord(p, "ins"))
                {
                    string[] w = LayoutMath.words(p, p.StartsWith("insets") ? "insets" : "ins");
                    if (w.Length == 1 && w[0] == "dialog") w = new[] { "7" };
                    if (w.Length == 1) lc.Insets = new[] { UnitValue.parse(w[0]), UnitValue.parse(w[0]), UnitValue.parse(w[0]), UnitValue.parse(w[0]) };
                    else if (w.Length == 4) lc.Insets = new[] { UnitValue.parse(w[0]), UnitValue.parse(w[1]), UnitValue.parse(w[2]), UnitValue.parse(w[3]) };
                }
                else if (LayoutMath.startsWord(p, "gapx")) lc.GapX = UnitValue.parse(LayoutMath.words(p, "gapx")[0]);
                else if (LayoutMath.startsWord(p, "gapy")) lc.GapY = UnitValue.parse(LayoutMath.words(p, "gapy")[0]);
                else if (LayoutMath.startsWord(p, "gap"))
                {
                    string[] w = LayoutMath.words(p, "gap");
                    lc.GapX = UnitValue.parse(w[0]);
                    lc.GapY = UnitValue.parse(w.Length > 1 ? w[1] : w[0]);
                }
                else throw new ArgumentException("Unknown layout constraint: " + p0);
            }
            return lc;
        }
    }

    /// <summary>One row or column: size, grow, fill, alignment.</summary>
    internal class DimSpec
    {
        public BoundSize Size;
        public float Grow = -1; // < 0: does not grow
        public bool Fill;
        public string Align;

        public static DimSpec parse(string s)
        {
            DimSpec d = new DimSpec();
            foreach (string p0 in LayoutMath.parts(s))
            {
                string p = p0.ToLowerInvariant();
                if (LayoutMath.startsWord(p, "grow"))
                {
                    string[] w = LayoutMath.words(p, "grow");
                    d.Grow = w.Length > 0 ? float.Parse(w[0], CultureInfo.InvariantCulture) : 100;
                }
                else if (p == "fill") d.Fill = true;
                else if (p.StartsWith("shrink") || p.StartsWith("sg")) { }
                else if (LayoutMath.startsWord(p, "align") || LayoutMath.startsWord(p, "al"))
                {
                    string[] w = LayoutMath.words(p, p.StartsWith("align") ? "align" : "al");
                    d.Align = w.Length > 0 ? w[0] : null;
                    // "[al right min]": a size may follow the alignment.
                    if (w.Length > 1 && BoundSize.looksLikeSize(w[1])) d.Size = BoundSize.parse(w[1]);
                }
                else if (p == "left" || p == "right" || p == "top" || p == "bottom" || p == "center" || p == "leading" || p == "trailing") d.Align = p;
                else if (BoundSize.looksLikeSize(p)) d.Size = BoundSize.parse(p); // the last size given wins
                else throw new ArgumentException("Unknown row/column constraint: " + p0);
            }
            return d;
        }
    }

    /// <summary>Row or column constraints: the specs and the gaps around them ("15[min]0[]10[grow]").</summary>
    internal class AxisSpec
    {
        public List<DimSpec> Specs = new List<DimSpec>();
        public List<string> Gaps = new List<string>(); // Specs.Count + 1 entries, null = default gap

        public static AxisSpec parse(string s)
        {
            AxisSpec a = new AxisSpec();
            s = s ?? "";
            int i = 0;
            System.Text.StringBuilder gap = new System.Text.StringBuilder();
            while (i < s.Length)
            {
                char c = s[i];
                if (c == '[')
                {
                    int e = s.IndexOf(']', i);
                    if (e < 0) e = s.Length;
                    a.Gaps.Add(gap.ToString().Trim().Length == 0 ? null : gap.ToString().Trim());
                    gap.Clear();
                    a.Specs.Add(DimSpec.parse(s.Substring(i + 1, e - i - 1)));
                    i = e + 1;
                }
                else
                {
                    gap.Append(c);
                    i++;
                }
            }
            a.Gaps.Add(gap.ToString().Trim().Length == 0 ? null : gap.ToString().Trim());
            return a;
        }

        public DimSpec spec(int i)
        {
            if (Specs.Count == 0) return null;
            return Specs[Math.Min(i, Specs.Count - 1)];
        }

        /// <summary>Gap before line i (i == count: after the last line). Lines past the specs repeat the last gap between specs.</summary>
        public string gapBefore(int i, int count)
        {
            if (i == 0) return Gaps[0];
            if (i == count) return i < Gaps.Count ? Gaps[Gaps.Count - 1] : (Specs.Count >= 2 ? Gaps[Specs.Count - 1] : Gaps[Gaps.Count - 1]);
            if (i < Specs.Count) return Gaps[i];
            return Specs.Count >= 2 ? Gaps[Specs.Count - 1] : Gaps[Gaps.Count - 1];
        }
    }

    /// <summary>Component constraints.</summary>
    internal class CC
    {
        public int CellX = -1, CellY = -1;
        public int SpanX = 1, SpanY = 1;
        public int Split = 1;
        public bool Wrap, Newline;
        public UnitValue WrapGap, NewlineGap;
        public bool GrowX, GrowY, PushX, PushY;
        public string AlignX, AlignY;
        public UnitValue GapTop, GapLeft, GapBottom, GapRight;
        public UnitValue WMin, WPref, WMax, HMin, HPref, HMax;
        public UnitValue[] Pos; // x1 y1 x2 y2
        public int HideMode = -1;

        public static CC parse(string s)
        {
            CC cc = new CC();
            foreach (string p0 in LayoutMath.parts(s))
            {
                string p = p0.ToLowerInvariant();
                if (LayoutMath.startsWord(p, "cell"))
                {
                    string[] w = LayoutMath.words(p, "cell");
                    // a cell before the first (the drift rows' add button with no row left) takes the first
                    cc.CellX = Math.Max(0, int.Parse(w[0]));
                    cc.CellY = w.Length > 1 ? Math.Max(0, int.Parse(w[1])) : 0;
                    if (w.Length > 2) cc.SpanX = int.Parse(w[2]);
                    if (w.Length > 3) cc.SpanY = int.Parse(w[3]);
                }
                else if (LayoutMath.startsWord(p, "spanx")) cc.SpanX = spanOf(LayoutMath.words(p, "spanx"));
                else if (LayoutMath.startsWord(p, "spany")) cc.SpanY = spanOf(LayoutMath.words(p, "spany"));
                else if (LayoutMath.startsWord(p, "span"))
                {
                    string[] w = LayoutMath.words(p, "span");
                    cc.SpanX = w.Length > 0 ? int.Parse(w[0]) : LayoutMath.INF;
                    if (w.Length > 1) cc.SpanY = int.Parse(w[1]);
                }
                else if (LayoutMath.startsWord(p, "split"))
                {
                    string[] w = LayoutMath.words(p, "split");
                    cc.Split = w.Length > 0 ? int.Parse(w[0]) : LayoutMath.INF;
                }
                else if (LayoutMath.startsWord(p, "wrap"))
                {
                    cc.Wrap = true;
                    string[] w = LayoutMath.words(p, "wrap");
                    if (w.Length > 0) cc.WrapGap = UnitValue.parse(w[0]);
                }
                else if (LayoutMath.startsWord(p, "newline"))
                {
                    cc.Newline = true;
                    string[] w = LayoutMath.words(p, "newline");
                    if (w.Length > 0) cc.NewlineGap = UnitValue.parse(w[0]);
                }
                else if (p == "growx" || p == "grow x") cc.GrowX = true;
                else if (p == "growy" || p == "grow y") cc.GrowY = true;
                else if (LayoutMath.startsWord(p, "grow")) cc.GrowX = cc.GrowY = true;
                else if (p == "pushx") cc.PushX = true;
                else if (p == "pushy") cc.PushY = true;
                else if (LayoutMath.startsWord(p, "push")) cc.PushX = cc.PushY = true;
                else if (p.StartsWith("shrink")) { }
                else if (p == "center") cc.AlignX = cc.AlignY = "center";
                else if (LayoutMath.startsWord(p, "ax") || LayoutMath.startsWord(p, "alignx")) cc.AlignX = LayoutMath.words(p, p.StartsWith("alignx") ? "alignx" : "ax")[0];
                else if (LayoutMath.startsWord(p, "ay") || LayoutMath.startsWord(p, "aligny")) cc.AlignY = LayoutMath.words(p, p.StartsWith("aligny") ? "aligny" : "ay")[0];
                else if (LayoutMath.startsWord(p, "align") || LayoutMath.startsWord(p, "al"))
                {
                    foreach (string a in LayoutMath.words(p, p.StartsWith("align") ? "align" : "al"))
                    {
                        if (a == "top" || a == "bottom" || a == "baseline" || a == "base") cc.AlignY = a;
                        else cc.AlignX = a;
                    }
                }
                else if (LayoutMath.startsWord(p, "gaptop")) cc.GapTop = UnitValue.parse(LayoutMath.words(p, "gaptop")[0]);
                else if (LayoutMath.startsWord(p, "gapbottom")) cc.GapBottom = UnitValue.parse(LayoutMath.words(p, "gapbottom")[0]);
                else if (LayoutMath.startsWord(p, "gapleft")) cc.GapLeft = UnitValue.parse(LayoutMath.words(p, "gapleft")[0]);
                else if (LayoutMath.startsWord(p, "gapright")) cc.GapRight = UnitValue.parse(LayoutMath.words(p, "gapright")[0]);
                else if (LayoutMath.startsWord(p, "gapx"))
                {
                    string[] w = LayoutMath.words(p, "gapx");
                    cc.GapLeft = UnitValue.parse(w[0]);
                    if (w.Length > 1) cc.GapRight = UnitValue.parse(w[1]);
                }
                else if (LayoutMath.startsWord(p, "gapy"))
                {
                    string[] w = LayoutMath.words(p, "gapy");
                    cc.GapTop = UnitValue.parse(w[0]);
                    if (w.Length > 1) cc.GapBottom = UnitValue.parse(w[1]);
                }
                else if (LayoutMath.startsWord(p, "gap"))
                {
                    string[] w = LayoutMath.words(p, "gap");
                    cc.GapLeft = UnitValue.parse(w[0]);
                    if (w.Length > 1) cc.GapRight = UnitValue.parse(w[1]);
                    if (w.Length > 2) cc.GapTop = UnitValue.parse(w[2]);
                    if (w.Length > 3) cc.GapBottom = UnitValue.parse(w[3]);
                }
                else if (LayoutMath.startsWord(p, "wmin")) cc.WMin = UnitValue.parse(LayoutMath.words(p, "wmin")[0]);
                else if (LayoutMath.startsWord(p, "wmax")) cc.WMax = UnitValue.parse(LayoutMath.words(p, "wmax")[0]);
                else if (LayoutMath.startsWord(p, "hmin")) cc.HMin = UnitValue.parse(LayoutMath.words(p, "hmin")[0]);
                else if (LayoutMath.startsWord(p, "hmax")) cc.HMax = UnitValue.parse(LayoutMath.words(p, "hmax")[0]);
                else if (LayoutMath.startsWord(p, "width") || LayoutMath.startsWord(p, "w"))
                {
                    BoundSize b = BoundSize.parse(LayoutMath.words(p, p.StartsWith("width") ? "width" : "w")[0]);
                    cc.WMin = b.Min ?? cc.WMin; cc.WPref = b.Pref; cc.WMax = b.Max ?? cc.WMax;
                }
                else if (LayoutMath.startsWord(p, "height") || LayoutMath.startsWord(p, "h"))
                {
                    BoundSize b = BoundSize.parse(LayoutMath.words(p, p.StartsWith("height") ? "height" : "h")[0]);
                    cc.HMin = b.Min ?? cc.HMin; cc.HPref = b.Pref; cc.HMax = b.Max ?? cc.HMax;
                }
                else if (LayoutMath.startsWord(p, "hidemode")) cc.HideMode = int.Parse(LayoutMath.words(p, "hidemode")[0]);
                else if (LayoutMath.startsWord(p, "pos"))
                {
                    string[] w = LayoutMath.words(p, "pos");
                    cc.Pos = new UnitValue[4];
                    for (int i = 0; i < 4 && i < w.Length; i++) cc.Pos[i] = UnitValue.parse(w[i]);
                }
                else if (p == "left" || p == "right" || p == "leading" || p == "trailing") cc.AlignX = p;
                else if (p == "top" || p == "bottom") cc.AlignY = p;
                else throw new ArgumentException("Unknown component constraint: " + p0);
            }
            return cc;
        }

        private static int spanOf(string[] w)
        {
            return w.Length > 0 ? int.Parse(w[0]) : LayoutMath.INF;
        }
    }
}

// Stand-in for MigLayout for WinForms: a panel that lays out its child controls on a grid driven by constraint strings.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using Net.Miginfocom.Layout;
using Net.Miginfocom.WinForm;

namespace Net.Miginfocom.Winforms
{
    /// <summary>
    /// A panel that places its controls on a grid. Layout constraints (insets, gaps, flow, wrap, hidemode),
    /// column and row constraints ("[para]0[250lp,fill]20[grow]") and per control constraints ("cell 1 0, span,
    /// growx") drive it. Controls are taken in the order of the Controls collection.
    /// </summary>
    public class MigLayout : Panel
    {
        private string _layoutC = "", _colC = "", _rowC = "";
        private LC _lc = new LC();
        private AxisSpec _cols = new AxisSpec(), _rows = new AxisSpec();
        private readonly Dictionary<Control, string> _ccText = new Dictionary<Control, string>();
        private readonly Dictionary<Control, CC> _cc = new Dictionary<Control, CC>();
        private readonly Dictionary<Control, Size> _designSize = new Dictionary<Control, Size>();
        private readonly HashSet<Control> _laidOut = new HashSet<Control>();
        private readonly Dictionary<int, Color> _rowBackColors = new Dictionary<int, Color>();
        private Color _borderColor = SystemColors.ControlDark;
        private int _borderSize;
        private ButtonBorderStyle _borderStyle = ButtonBorderStyle.None;
        private readonly MigLayoutEngine _engine;
        private bool _inLayout;
        // Measure caches, emptied whenever a control, a constraint or a visibility changes.
        private MigSize? _widthCache;
        private readonly Dictionary<int, MigSize> _heightCache = new Dictionary<int, MigSize>();
        private bool _dirtyForParent;
        // Row bounds of the last layout, for the row back colours.
        private int[] _rowPos = new int[0], _rowSize = new int[0];

        public MigLayout() : this("", "", "")
        {
        }

        public MigLayout(string layoutConstraints) : this(layoutConstraints, "", "")
        {
        }

        public MigLayout(string layoutConstraints, string colConstraints) : this(layoutConstraints, colConstraints, "")
        {
        }

        public MigLayout(string layoutConstraints, string colConstraints, string rowConstraints)
        {
            _engine = new MigLayoutEngine(this);
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            LayoutConstraints = layoutConstraints;
            ColumnConstraints = colConstraints;
            RowConstraints = rowConstraints;
        }

        public string LayoutConstraints
        {
            get { return _layoutC; }
            set { _layoutC = value ?? ""; _lc = LC.parse(_layoutC); changed(null); }
        }

        public string ColumnConstraints
        {
            get { return _colC; }
            set { _colC = value ?? ""; _cols = AxisSpec.parse(_colC); changed(null); }
        }

        public string RowConstraints
        {
            get { return _rowC; }
            set { _rowC = value ?? ""; _rows = AxisSpec.parse(_rowC); changed(null); }
        }

        public Color BorderColor
        {
            get { return _borderColor; }
            set { _borderColor = value; Invalidate(); }
        }

        /// <summary>Width of the border drawn inside the panel edges (unless BorderStyle is None); the controls are laid out inside it.</summary>
        public int BorderSize
        {
            get { return _borderSize; }
            set { _borderSize = Math.Max(0, value); changed(null); Invalidate(); }
        }

        public new ButtonBorderStyle BorderStyle
        {
            get { return _borderStyle; }
            set { _borderStyle = value; changed(null); Invalidate(); }
        }

        public override LayoutEngine LayoutEngine
        {
            get { return _engine; }
        }

        public void SetControlConstraints(Control c, string constraints)
        {
            _ccText[c] = constraints ?? "";
            _cc[c] = CC.parse(constraints);
            changed(c);
        }

        public void SetComponentConstraints(Control c, string constraints)
        {
            SetControlConstraints(c, constraints);
        }

        public string GetControlConstraints(Control c)
        {
            string s;
            return _ccText.TryGetValue(c, out s) ? s : null;
        }

        public void add(Control c)
        {
            add(c, "");
        }

        public void add(Control c, string constraints)
        {
            SetControlConstraints(c, constraints);
            Controls.Add(c);
        }

        public void Add(Control c, string constraints)
        {
            add(c, constraints);
        }

        /// <summary>Paints the background of a grid row in the given colour.</summary>
        public void setRowBackColor(int row, Color color)
        {
            _rowBackColors[row] = color;
            Invalidate();
        }

        #region change tracking

        protected override void OnControlAdded(ControlEventArgs e)
        {
            Control c = e.Control;
            if (!_designSize.ContainsKey(c)) _designSize[c] = c.Size;
            c.VisibleChanged += child_Changed;
            c.SizeChanged += child_SizeChanged;
            c.TextChanged += child_Changed;
            invalidateCaches();
            base.OnControlAdded(e);
        }

        protected override void OnControlRemoved(ControlEventArgs e)
        {
            Control c = e.Control;
            c.VisibleChanged -= child_Changed;
            c.SizeChanged -= child_SizeChanged;
            c.TextChanged -= child_Changed;
            _designSize.Remove(c);
            _laidOut.Remove(c);
            invalidateCaches();
            base.OnControlRemoved(e);
        }

        private void child_Changed(object sender, EventArgs e)
        {
            invalidateCaches();
        }

        private void child_SizeChanged(object sender, EventArgs e)
        {
            if (_inLayout) return;
            // A size set from the outside becomes the control's preferred size.
            Control c = (Control)sender;
            _designSize[c] = c.Size;
            invalidateCaches();
        }

        private void changed(Control c)
        {
            invalidateCaches();
            if (IsHandleCreated || Parent != null) PerformLayout(c ?? this, "Constraints");
        }

        /// <summary>Empties the measure caches here and in the enclosing layouts.</summary>
        internal void invalidateCaches()
        {
            for (Control p = this; p is MigLayout; p = p.Parent)
            {
                MigLayout m = (MigLayout)p;
                m._widthCache = null;
                m._heightCache.Clear();
                m._dirtyForParent = true;
            }
        }

        #endregion

        #region painting

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Point o = AutoScrollPosition;
            foreach (KeyValuePair<int, Color> rb in _rowBackColors)
            {
                if (rb.Key < _rowPos.Length)
                {
                    using (SolidBrush b = new SolidBrush(rb.Value))
                    {
                        e.Graphics.FillRectangle(b, 0, _rowPos[rb.Key] + o.Y, Math.Max(ClientSize.Width, DisplayRectangle.Width), _rowSize[rb.Key]);
                    }
                }
            }
            if (_borderSize > 0 && _borderStyle != ButtonBorderStyle.None)
            {
                ControlPaint.DrawBorder(e.Graphics, ClientRectangle,
                    _borderColor, _borderSize, _borderStyle, _borderColor, _borderSize, _borderStyle,
                    _borderColor, _borderSize, _borderStyle, _borderColor, _borderSize, _borderStyle);
            }
        }

        #endregion

        #region sizes of the controls

        internal struct MigSize
        {
            public int Min, Pref, Max;
            public MigSize(int min, int pref, int max)
            {
                Min = min; Pref = Math.Max(pref, min); Max = Math.Max(max, Pref);
            }
        }

        private static readonly FieldInfo monoVisible = typeof(Control).GetField("is_visible", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly MethodInfo netGetState = typeof(Control).GetMethod("GetState", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(int) }, null);

        /// <summary>The control's own visibility, whether or not its parents are shown.</summary>
        internal static bool ownVisible(Control c)
        {
            if (monoVisible != null) return (bool)monoVisible.GetValue(c);
            if (netGetState != null) return (bool)netGetState.Invoke(c, new object[] { 2 });
            return c.Visible;
        }

        /// <summary>Controls whose width is their content's (labels, buttons, check boxes) rather than the size given to them.</summary>
        private static bool contentSized(Control c)
        {
            if (!c.AutoSize) return false;
            return !(c is TextBoxBase || c is ListControl || c is UpDownBase || c is DateTimePicker);
        }

        private static bool inputLike(Control c)
        {
            return c is TextBoxBase || c is ListControl || c is UpDownBase || c is DateTimePicker || c is TrackBar || c is ProgressBar;
        }

        private Size designSize(Control c)
        {
            Size s;
            return _designSize.TryGetValue(c, out s) ? s : c.Size;
        }

        private bool beforeCache(Control c)
        {
            return _lc.NoCache || !_laidOut.Contains(c);
        }

        internal MigSize widthOf(Control c)
        {
            int min, pref, max = LayoutMath.INF;
            MigLayout m = c as MigLayout;
            if (m != null)
            {
                MigSize s = m.measureWidth();
                min = s.Min;
                pref = s.Pref;
            }
            else
            {
                pref = contentSized(c) ? c.GetPreferredSize(Size.Empty).Width : designSize(c).Width;
                min = inputLike(c) ? Math.Min(pref, 40) : pref;
            }
            WinFormComponentWrapper w = WinFormContainerWrapper.getWrapper(c);
            if (w != null)
            {
                bool before = beforeCache(c);
                pref = w.prefWidth(before ? -1 : c.Width, before) ?? pref;
                min = w.minWidth(-1) ?? min;
            }
            if (c.MinimumSize.Width > 0) min = c.MinimumSize.Width;
            if (c.MaximumSize.Width > 0) max = c.MaximumSize.Width;
            min = Math.Min(min, max);
            pref = Math.Min(Math.Max(pref, min), max);
            return new MigSize(min, pref, max);
        }

        internal MigSize heightOf(Control c, int width)
        {
            int min, pref, max = LayoutMath.INF;
            MigLayout m = c as MigLayout;
            if (m != null)
            {
                MigSize s = m.measureHeight(width);
                min = s.Min;
                pref = s.Pref;
            }
            else
            {
                if (c.AutoSize && !(c is TextBoxBase || c is ListControl || c is UpDownBase))
                {
                    pref = contentSized(c) && !(c is ContainerControl || c is Panel) ? c.GetPreferredSize(Size.Empty).Height : c.GetPreferredSize(new Size(width, 0)).Height;
                }
                else
                {
                    pref = designSize(c).Height;
                }
                min = pref;
                // a user control filled by a layout panel (the filter settings panels) is as high
                // as that panel's grid and borders
                MigLayout inner = c.AutoSize && c.Controls.Count == 1 ? c.Controls[0] as MigLayout : null;
                if (inner != null && inner.Dock == DockStyle.Fill)
                {
                    int border = c.Height - c.ClientSize.Height;
                    MigSize s = inner.measureHeight(width - (c.Width - c.ClientSize.Width));
                    min = Math.Max(s.Min, inner.MinimumSize.Height) + border;
                    pref = Math.Max(s.Pref, inner.MinimumSize.Height) + border;
                }
            }
            WinFormComponentWrapper w = WinFormContainerWrapper.getWrapper(c);
            if (w != null && width > 0)
            {
                pref = w.prefHeight(width, true) ?? pref;
                min = w.minHeight(width) ?? min;
            }
            if (c.MinimumSize.Height > 0) min = Math.Max(min, c.MinimumSize.Height);
            if (c.MaximumSize.Height > 0) max = c.MaximumSize.Height;
            min = Math.Min(min, max);
            pref = Math.Min(Math.Max(pref, min), max);
            return new MigSize(min, pref, max);
        }

        #endregion

        #region grid

        private class MigItem
        {
            public Control Control;
            public CC Cc;
            public bool Hidden;
            public int HideMode;
            public MigCell MigCell;
            public MigSize W, H;
            public int GapL, GapR, GapT, GapB;
            public int X, Y, Width, Height;
        }

        private class MigCell
        {
            public int X, Y, SpanX = 1, SpanY = 1;
            public List<MigItem> Items = new List<MigItem>();
        }

        private class MigPlan
        {
            public List<MigCell> Cells = new List<MigCell>();
            public List<MigItem> Absolute = new List<MigItem>();
            public int ColCount, RowCount;
            public Dictionary<int, UnitValue> ColGap = new Dictionary<int, UnitValue>(), RowGap = new Dictionary<int, UnitValue>();
        }

        private CC ccOf(Control c)
        {
            CC cc;
            if (!_cc.TryGetValue(c, out cc))
            {
                cc = new CC();
                _cc[c] = cc;
            }
            return cc;
        }

        /// <summary>Each control's grid cell as { x, y, spanx, spany } (Grid.GetGridPositions).</summary>
        internal Dictionary<object, int[]> gridPositions()
        {
            Dictionary<object, int[]> positions = new Dictionary<object, int[]>();
            foreach (MigCell cell in buildPlan().Cells)
            {
                foreach (MigItem item in cell.Items)
                {
                    positions[item.Control] = new int[] { cell.X, cell.Y, cell.SpanX, cell.SpanY };
                }
            }
            return positions;
        }

        /// <summary>Puts the controls into grid cells, following cell, flow, wrap, newline, span and split.</summary>
        private MigPlan buildPlan()
        {
            MigPlan plan = new MigPlan();
            bool flowY = _lc.FlowY;
            Dictionary<long, MigCell> occupied = new Dictionary<long, MigCell>();
            Dictionary<int, int> fullFrom = new Dictionary<int, int>(); // line -> first index taken by an endless span
            Func<int, int, long> key = (x, y) => ((long)x << 32) | (uint)y;
            Func<int, int, bool> isTaken = (x, y) =>
            {
                int f;
                if (occupied.ContainsKey(key(x, y))) return true;
                return fullFrom.TryGetValue(flowY ? x : y, out f) && (flowY ? y : x) >= f;
            };
            int cx = 0, cy = 0;
            MigCell splitCell = null;
            int splitLeft = 0;
            // Moves the cursor to the start of the next row (next column when flowing down).
            Action<UnitValue> wrap = gap =>
            {
                if (flowY) { cy = 0; cx++; if (gap != null) plan.ColGap[cx] = gap; }
                else { cx = 0; cy++; if (gap != null) plan.RowGap[cy] = gap; }
            };
            Action advance = () =>
            {
                if (flowY)
                {
                    cy++;
                    if (_lc.Wrap > 0 && cy >= _lc.Wrap) wrap(null);
                }
                else
                {
                    cx++;
                    if (_lc.Wrap > 0 && cx >= _lc.Wrap) wrap(null);
                }
            };
            foreach (Control c in Controls)
            {
                CC cc = ccOf(c);
                MigItem it = new MigItem { Control = c, Cc = cc, HideMode = cc.HideMode >= 0 ? cc.HideMode : _lc.HideMode };
                it.Hidden = !ownVisible(c);
                if (it.Hidden && it.HideMode == 3) continue;
                if (cc.Pos != null)
                {
                    plan.Absolute.Add(it);
                    continue;
                }
                MigCell cell;
                if (cc.CellX >= 0)
                {
                    splitLeft = 0;
                    if (!occupied.TryGetValue(key(cc.CellX, cc.CellY), out cell) || cell.X != cc.CellX || cell.Y != cc.CellY)
                    {
                        cell = new MigCell { X = cc.CellX, Y = cc.CellY, SpanX = cc.SpanX, SpanY = cc.SpanY };
                        plan.Cells.Add(cell);
                    }
                    cx = cell.X;
                    cy = cell.Y;
                }
                else if (splitLeft > 0 && splitCell != null && !cc.Newline)
                {
                    cell = splitCell;
                    splitLeft--;
                    cell.Items.Add(it);
                    it.MigCell = cell;
                    if (cc.Wrap) { splitLeft = 0; wrap(cc.WrapGap); }
                    continue;
                }
                else
                {
                    splitLeft = 0;
                    if (cc.Newline && (flowY ? cy : cx) != 0) wrap(cc.NewlineGap);
                    else if (cc.Newline && cc.NewlineGap != null) { if (flowY) plan.ColGap[cx] = cc.NewlineGap; else plan.RowGap[cy] = cc.NewlineGap; }
                    int guard = 0;
                    while (isTaken(cx, cy) && guard++ < 100000) advance();
                    cell = new MigCell { X = cx, Y = cy, SpanX = cc.SpanX, SpanY = cc.SpanY };
                    plan.Cells.Add(cell);
                }
                cell.Items.Add(it);
                it.MigCell = cell;
                // Marks the cells it covers; an endless span takes the rest of the line.
                int sx = Math.Min(cell.SpanX, 1000), sy = Math.Min(cell.SpanY, 1000);
                for (int i = 0; i < sx; i++)
                    for (int j = 0; j < sy; j++)
                        if (!occupied.ContainsKey(key(cell.X + i, cell.Y + j))) occupied[key(cell.X + i, cell.Y + j)] = cell;
                if (!flowY && cell.SpanX >= LayoutMath.INF) for (int j = 0; j < sy; j++) fullFrom[cell.Y + j] = cell.X;
                if (flowY && cell.SpanY >= LayoutMath.INF) for (int i = 0; i < sx; i++) fullFrom[cell.X + i] = cell.Y;
                if (cc.Split > 1)
                {
                    splitCell = cell;
                    splitLeft = cc.Split - 1;
                }
                if (cc.Wrap)
                {
                    splitLeft = 0;
                    wrap(cc.WrapGap);
                }
                else
                {
                    for (int i = 0; i < (flowY ? sy : sx); i++) advance();
                }
            }
            int cols = _cols.Specs.Count, rows = _rows.Specs.Count;
            foreach (MigCell cell in plan.Cells)
            {
                cols = Math.Max(cols, cell.X + (cell.SpanX >= LayoutMath.INF ? 1 : cell.SpanX));
                rows = Math.Max(rows, cell.Y + (cell.SpanY >= LayoutMath.INF ? 1 : cell.SpanY));
            }
            foreach (MigCell cell in plan.Cells)
            {
                if (cell.SpanX >= LayoutMath.INF) cell.SpanX = Math.Max(1, cols - cell.X);
                if (cell.SpanY >= LayoutMath.INF) cell.SpanY = Math.Max(1, rows - cell.Y);
            }
            plan.ColCount = cols;
            plan.RowCount = rows;
            return plan;
        }

        #endregion

        #region solving one axis

        private class MigNeed
        {
            public int Start, Span;
            public MigSize Size;
            public bool Push;
        }

        private int defaultGap(bool x)
        {
            UnitValue g = x ? _lc.GapX : _lc.GapY;
            return g == null ? (int)Math.Round(4 * UnitValue.LpScale) : g.pixels(0, 0, 0);
        }

        private int[] insets()
        {
            int[] r = new int[4];
            for (int i = 0; i < 4; i++)
            {
                r[i] = (_lc.Insets == null ? (int)Math.Round(7 * UnitValue.LpScale) : _lc.Insets[i].pixels(0, 0, 0)) + (_borderStyle == ButtonBorderStyle.None ? 0 : _borderSize);
            }
            return r; // top, left, bottom, right
        }

        private class MigAxis
        {
            public int[] Pos, Size;
            public int Min, Pref;
        }

        /// <summary>
        /// Sizes the rows or columns of one axis: each line takes its spec's size, bounded by the sizes of the
        /// controls in it; then spare room goes to growing lines and push gaps, a lack of room shrinks lines to their minimum.
        /// available &lt; 0 only measures.
        /// </summary>
        private MigAxis solve(bool x, int count, List<MigNeed> needs, Dictionary<int, UnitValue> gapOverride, int available, bool fillAll)
        {
            AxisSpec axis = x ? _cols : _rows;
            int refSize = available;
            int[] min = new int[count], pref = new int[count], max = new int[count];
            float[] grow = new float[count];
            int[] cMin = new int[count], cPref = new int[count];
            foreach (MigNeed n in needs)
            {
                if (n.Span != 1) continue;
                cMin[n.Start] = Math.Max(cMin[n.Start], n.Size.Min);
                cPref[n.Start] = Math.Max(cPref[n.Start], n.Size.Pref);
            }
            for (int i = 0; i < count; i++)
            {
                DimSpec s = axis.spec(i);
                BoundSize b = s?.Size;
                min[i] = b?.Min != null ? b.Min.pixels(refSize, cMin[i], cPref[i]) : cMin[i];
                pref[i] = b?.Pref != null ? b.Pref.pixels(refSize < 0 ? -1 : refSize, cMin[i], cPref[i]) : cPref[i];
                if (b?.Pref != null && b.Pref.Unit == "%" && refSize < 0) pref[i] = cPref[i];
                max[i] = b?.Max != null ? b.Max.pixels(refSize, cMin[i], cPref[i]) : LayoutMath.INF;
                pref[i] = Math.Max(pref[i], min[i]);
                if (max[i] < pref[i]) max[i] = pref[i];
                grow[i] = s != null && s.Grow >= 0 ? s.Grow : 0;
            }
            foreach (MigNeed n in needs)
            {
                if (n.Push)
                {
                    int last = Math.Min(n.Start + n.Span, count) - 1;
                    if (grow[last] <= 0) grow[last] = 100;
                }
            }
            // Gaps: gaps[i] is before line i, gaps[count] after the last line.
            int[] gaps = new int[count + 1];
            float[] gapGrow = new float[count + 1];
            for (int i = 0; i <= count; i++)
            {
                string g = axis.Gaps.Count > 0 ? axis.gapBefore(i, count) : null;
                UnitValue ov;
                if (gapOverride.TryGetValue(i, out ov) && i > 0 && i < count) gaps[i] = ov.pixels(refSize, 0, 0);
                else if (g == null) gaps[i] = (i == 0 || i == count) ? 0 : defaultGap(x);
                else if (g.Trim().ToLowerInvariant() == "push") { gaps[i] = 0; gapGrow[i] = 100; }
                else gaps[i] = UnitValue.parse(g.Replace("push", "").Trim().Length == 0 ? "0" : g.Replace("push", "").Trim()).pixels(refSize, 0, 0);
            }
            // Controls spanning several lines widen the lines they cross when needed.
            foreach (MigNeed n in needs)
            {
                if (n.Span == 1) continue;
                int end = Math.Min(n.Start + n.Span, count);
                int sumMin = 0, sumPref = 0;
                for (int i = n.Start; i < end; i++)
                {
                    sumMin += min[i];
                    sumPref += pref[i];
                    if (i > n.Start) { sumMin += gaps[i]; sumPref += gaps[i]; }
                }
                int target = end - 1;
                for (int i = end - 1; i >= n.Start; i--) if (grow[i] > 0) { target = i; break; }
                if (n.Size.Min > sumMin) { min[target] += n.Size.Min - sumMin; pref[target] = Math.Max(pref[target], min[target]); sumPref = Math.Max(sumPref, sumMin); }
                if (n.Size.Pref > sumPref) pref[target] += n.Size.Pref - sumPref;
                if (max[target] < pref[target]) max[target] = pref[target];
            }
            MigAxis r = new MigAxis { Pos = new int[count], Size = new int[count] };
            int gapSum = 0;
            foreach (int g in gaps) gapSum += g;
            int totalMin = gapSum, totalPref = gapSum;
            for (int i = 0; i < count; i++) { totalMin += min[i]; totalPref += pref[i]; }
            r.Min = totalMin;
            r.Pref = totalPref;
            int[] size = (int[])pref.Clone();
            if (available >= 0)
            {
                if (available > totalPref)
                {
                    int extra = available - totalPref;
                    float weights = 0;
                    for (int i = 0; i < count; i++) weights += grow[i];
                    for (int i = 0; i <= count; i++) weights += gapGrow[i];
                    if (weights <= 0 && fillAll)
                    {
                        for (int i = 0; i < count; i++) grow[i] = 100;
                        weights = 100 * count;
                    }
                    // Shares the room by weight; lines stopped by their maximum give the rest back.
                    for (int pass = 0; pass < 4 && extra > 0 && weights > 0; pass++)
                    {
                        int given = 0;
                        float nextWeights = 0;
                        for (int i = 0; i < count; i++)
                        {
                            if (grow[i] <= 0) continue;
                            int add = (int)(extra * grow[i] / weights);
                            int room = max[i] - size[i];
                            if (add >= room) { add = room; grow[i] = 0; } else nextWeights += grow[i];
                            size[i] += add;
                            given += add;
                        }
                        for (int i = 0; i <= count; i++)
                        {
                            if (gapGrow[i] <= 0) continue;
                            int add = (int)(extra * gapGrow[i] / weights);
                            gaps[i] += add;
                            given += add;
                            nextWeights += gapGrow[i];
                        }
                        extra -= given;
                        weights = nextWeights;
                        if (given == 0) break;
                    }
                }
                else if (available < totalPref)
                {
                    int lack = totalPref - available;
                    int shrinkable = totalPref - totalMin;
                    for (int i = 0; i < count && shrinkable > 0; i++)
                    {
                        int cut = (int)Math.Ceiling((double)lack * (pref[i] - min[i]) / shrinkable);
                        size[i] = Math.Max(min[i], size[i] - cut);
                    }
                }
            }
            int pos = gaps[0];
            for (int i = 0; i < count; i++)
            {
                r.Pos[i] = pos;
                r.Size[i] = size[i];
                pos += size[i] + gaps[i + 1];
            }
            return r;
        }

        #endregion

        #region measure and layout

        private static int align(string a)
        {
            // -1 leading, 0 centre, 1 trailing
            switch (a)
            {
                case "right": case "r": case "trailing": case "bottom": case "b": return 1;
                case "center": case "c": case "centre": return 0;
                default: return -1;
            }
        }

        private int gapPx(UnitValue v, int fallback, int refSize)
        {
            return v != null ? v.pixels(refSize, 0, 0) : fallback;
        }

        /// <summary>Sizes of the controls in the horizontal direction, with their gaps.</summary>
        private void measureItemsX(MigPlan plan, int refW)
        {
            foreach (MigItem it in allItems(plan))
            {
                bool zero = it.Hidden && it.HideMode >= 1;
                it.W = zero ? new MigSize(0, 0, 0) : widthOf(it.Control);
                CC cc = it.Cc;
                if (!zero)
                {
                    int mn = cc.WMin != null ? cc.WMin.pixels(refW, it.W.Min, it.W.Pref) : it.W.Min;
                    int pf = cc.WPref != null ? cc.WPref.pixels(refW, it.W.Min, it.W.Pref) : it.W.Pref;
                    int mx = cc.WMax != null && !(cc.WMax.Unit == "%" && refW < 0) ? cc.WMax.pixels(refW, it.W.Min, it.W.Pref) : it.W.Max;
                    it.W = new MigSize(Math.Min(mn, mx), Math.Min(pf, mx), mx);
                }
                bool noGaps = it.Hidden && it.HideMode >= 2;
                it.GapL = noGaps ? 0 : gapPx(cc.GapLeft, it.Control.Margin.Left, refW);
                it.GapR = noGaps ? 0 : gapPx(cc.GapRight, it.Control.Margin.Right, refW);
                it.GapT = noGaps ? 0 : gapPx(cc.GapTop, it.Control.Margin.Top, -1);
                it.GapB = noGaps ? 0 : gapPx(cc.GapBottom, it.Control.Margin.Bottom, -1);
            }
        }

        private static IEnumerable<MigItem> allItems(MigPlan plan)
        {
            foreach (MigCell c in plan.Cells) foreach (MigItem it in c.Items) yield return it;
        }

        /// <summary>Size of a cell along one axis: its controls side by side along the flow, else the largest.</summary>
        private MigSize cellSize(MigCell cell, bool x)
        {
            bool along = x != _lc.FlowY && cell.Items.Count > 1;
            int mn = 0, pf = 0, mx = 0;
            int gap = defaultGap(x);
            for (int i = 0; i < cell.Items.Count; i++)
            {
                MigItem it = cell.Items[i];
                MigSize s = x ? it.W : it.H;
                int g = x ? it.GapL + it.GapR : it.GapT + it.GapB;
                if (along)
                {
                    int between = i > 0 ? gap : 0;
                    mn += s.Min + g + between;
                    pf += s.Pref + g + between;
                    mx = Math.Min(LayoutMath.INF, mx + s.Max + g + between);
                }
                else
                {
                    mn = Math.Max(mn, s.Min + g);
                    pf = Math.Max(pf, s.Pref + g);
                    mx = Math.Max(mx, Math.Min(LayoutMath.INF, s.Max + g));
                }
            }
            return new MigSize(mn, pf, mx);
        }

        private List<MigNeed> needs(MigPlan plan, bool x)
        {
            List<MigNeed> r = new List<MigNeed>();
            foreach (MigCell cell in plan.Cells)
            {
                bool push = false;
                foreach (MigItem it in cell.Items) push |= x ? it.Cc.PushX : it.Cc.PushY;
                r.Add(new MigNeed { Start = x ? cell.X : cell.Y, Span = x ? cell.SpanX : cell.SpanY, Size = cellSize(cell, x), Push = push });
            }
            return r;
        }

        /// <summary>Places the controls of each cell along one axis inside the cell bounds.</summary>
        private void place(MigPlan plan, bool x, MigAxis ar, int offset)
        {
            AxisSpec axis = x ? _cols : _rows;
            int gap = defaultGap(x);
            foreach (MigCell cell in plan.Cells)
            {
                int first = x ? cell.X : cell.Y;
                int last = Math.Min(first + (x ? cell.SpanX : cell.SpanY), ar.Pos.Length) - 1;
                int start = offset + ar.Pos[first];
                int len = ar.Pos[last] + ar.Size[last] - ar.Pos[first];
                DimSpec spec = axis.spec(first);
                bool along = x != _lc.FlowY && cell.Items.Count > 1;
                if (along)
                {
                    // Controls side by side in a split cell: growing ones share the spare room.
                    int total = 0, growers = 0;
                    for (int i = 0; i < cell.Items.Count; i++)
                    {
                        MigItem it = cell.Items[i];
                        MigSize s = x ? it.W : it.H;
                        total += s.Pref + (x ? it.GapL + it.GapR : it.GapT + it.GapB) + (i > 0 ? gap : 0);
                        if (x ? it.Cc.GrowX : it.Cc.GrowY) growers++;
                    }
                    int extra = len - total;
                    int pos = start;
                    if (extra > 0 && growers == 0)
                    {
                        int a = align((x ? cell.Items[0].Cc.AlignX : cell.Items[0].Cc.AlignY) ?? spec?.Align ?? (x ? "left" : "center"));
                        pos += a < 0 ? 0 : a == 0 ? extra / 2 : extra;
                    }
                    for (int i = 0; i < cell.Items.Count; i++)
                    {
                        MigItem it = cell.Items[i];
                        MigSize s = x ? it.W : it.H;
                        int size = s.Pref;
                        if (extra > 0 && (x ? it.Cc.GrowX : it.Cc.GrowY)) size = Math.Min(s.Max, size + extra / growers);
                        if (extra < 0) size = Math.Max(s.Min, size + extra / cell.Items.Count);
                        if (i > 0) pos += gap;
                        pos += x ? it.GapL : it.GapT;
                        if (x) { it.X = pos; it.Width = size; } else { it.Y = pos; it.Height = size; }
                        pos += size + (x ? it.GapR : it.GapB);
                    }
                }
                else
                {
                    foreach (MigItem it in cell.Items)
                    {
                        MigSize s = x ? it.W : it.H;
                        int g1 = x ? it.GapL : it.GapT, g2 = x ? it.GapR : it.GapB;
                        int room = Math.Max(0, len - g1 - g2);
                        bool fill = (x ? it.Cc.GrowX : it.Cc.GrowY) || (spec != null && spec.Fill);
                        int size = fill ? Math.Min(room, s.Max) : Math.Min(s.Pref, room);
                        int a = align((x ? it.Cc.AlignX : it.Cc.AlignY) ?? spec?.Align ?? (x ? "left" : "center"));
                        int pos = start + g1 + (a < 0 ? 0 : a == 0 ? (room - size) / 2 : room - size);
                        if (x) { it.X = pos; it.Width = size; } else { it.Y = pos; it.Height = size; }
                    }
                }
            }
        }

        private void measureItemsY(MigPlan plan)
        {
            foreach (MigItem it in allItems(plan))
            {
                bool zero = it.Hidden && it.HideMode >= 1;
                it.H = zero ? new MigSize(0, 0, 0) : heightOf(it.Control, it.Width);
                CC cc = it.Cc;
                if (!zero && (cc.HMin != null || cc.HPref != null || cc.HMax != null))
                {
                    int mn = cc.HMin != null ? cc.HMin.pixels(-1, it.H.Min, it.H.Pref) : it.H.Min;
                    int pf = cc.HPref != null ? cc.HPref.pixels(-1, it.H.Min, it.H.Pref) : it.H.Pref;
                    int mx = cc.HMax != null ? cc.HMax.pixels(-1, it.H.Min, it.H.Pref) : it.H.Max;
                    it.H = new MigSize(Math.Min(mn, mx), Math.Min(pf, mx), mx);
                }
            }
        }

        /// <summary>Minimum and preferred width of the whole layout, insets included.</summary>
        internal MigSize measureWidth()
        {
            if (_widthCache.HasValue) return _widthCache.Value;
            MigPlan plan = buildPlan();
            measureItemsX(plan, -1);
            MigAxis ar = solve(true, plan.ColCount, needs(plan, true), plan.ColGap, -1, _lc.FillX);
            int[] ins = insets();
            MigSize r = new MigSize(ar.Min + ins[1] + ins[3], ar.Pref + ins[1] + ins[3], LayoutMath.INF);
            _widthCache = r;
            _dirtyForParent = false;
            return r;
        }

        /// <summary>Minimum and preferred height of the whole layout when it is the given width wide.</summary>
        internal MigSize measureHeight(int width)
        {
            MigSize r;
            if (_heightCache.TryGetValue(width, out r)) return r;
            MigPlan plan = buildPlan();
            int[] ins = insets();
            int inner = Math.Max(0, width - ins[1] - ins[3]);
            measureItemsX(plan, inner);
            MigAxis ax = solve(true, plan.ColCount, needs(plan, true), plan.ColGap, inner, _lc.FillX);
            place(plan, true, ax, 0);
            measureItemsY(plan);
            MigAxis ay = solve(false, plan.RowCount, needs(plan, false), plan.RowGap, -1, _lc.FillY);
            r = new MigSize(ay.Min + ins[0] + ins[2], ay.Pref + ins[0] + ins[2], LayoutMath.INF);
            if (_heightCache.Count > 16) _heightCache.Clear();
            _heightCache[width] = r;
            _dirtyForParent = false;
            return r;
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            MigSize w = measureWidth();
            int width = w.Pref;
            if (proposedSize.Width > 1 && proposedSize.Width < LayoutMath.INF && Dock != DockStyle.None) width = Math.Max(w.Min, proposedSize.Width);
            return new Size(width, measureHeight(width).Pref);
        }

        /// <summary>Lays the controls out in the client area; called by the layout engine.</summary>
        internal void layoutNow(LayoutEventArgs e)
        {
            if (_inLayout) return;
            if (e == null || e.AffectedControl != this) invalidateCaches();
            _inLayout = true;
            try
            {
                MigPlan plan = buildPlan();
                int[] ins = insets();
                Size client = ClientSize;
                int inner = Math.Max(0, client.Width - ins[1] - ins[3]);
                measureItemsX(plan, inner);
                List<MigNeed> nx = needs(plan, true);
                MigAxis ax = solve(true, plan.ColCount, nx, plan.ColGap, -1, _lc.FillX);
                if (AutoScroll && inner < ax.Min) inner = ax.Min;
                ax = solve(true, plan.ColCount, nx, plan.ColGap, inner, _lc.FillX);
                place(plan, true, ax, ins[1]);
                measureItemsY(plan);
                List<MigNeed> ny = needs(plan, false);
                int innerH = Math.Max(0, client.Height - ins[0] - ins[2]);
                MigAxis ay = solve(false, plan.RowCount, ny, plan.RowGap, -1, _lc.FillY);
                if (AutoScroll && innerH < ay.Pref) innerH = ay.Pref;
                ay = solve(false, plan.RowCount, ny, plan.RowGap, innerH, _lc.FillY);
                place(plan, false, ay, ins[0]);
                _rowPos = new int[ay.Pos.Length];
                _rowSize = ay.Size;
                for (int i = 0; i < ay.Pos.Length; i++) _rowPos[i] = ay.Pos[i] + ins[0];
                Point o = AutoScrollPosition;
                foreach (MigItem it in allItems(plan))
                {
                    it.Control.SetBounds(it.X + o.X, it.Y + o.Y, Math.Max(0, it.Width), Math.Max(0, it.Height));
                    _laidOut.Add(it.Control);
                }
                // Absolute positions: "pos x1 y1 x2 y2", n for none, percents of the client area.
                foreach (MigItem it in plan.Absolute)
                {
                    MigSize w = widthOf(it.Control);
                    MigSize h = heightOf(it.Control, w.Pref);
                    UnitValue[] p = it.Cc.Pos;
                    int x1 = p[0] != null ? p[0].pixels(client.Width, 0, 0) : int.MinValue;
                    int y1 = p[1] != null ? p[1].pixels(client.Height, 0, 0) : int.MinValue;
                    int x2 = p[2] != null ? p[2].pixels(client.Width, 0, 0) : int.MinValue;
                    int y2 = p[3] != null ? p[3].pixels(client.Height, 0, 0) : int.MinValue;
                    int width = x1 != int.MinValue && x2 != int.MinValue ? x2 - x1 : w.Pref;
                    int height = y1 != int.MinValue && y2 != int.MinValue ? y2 - y1 : h.Pref;
                    int x = x1 != int.MinValue ? x1 : x2 != int.MinValue ? x2 - width : 0;
                    int y = y1 != int.MinValue ? y1 : y2 != int.MinValue ? y2 - height : 0;
                    it.Control.SetBounds(x + o.X, y + o.Y, width, height);
                    it.Control.BringToFront();
                }
                if (AutoScroll)
                {
                    AutoScrollMinSize = new Size(ax.Min + ins[1] + ins[3], ay.Pref + ins[0] + ins[2]);
                }
            }
            finally
            {
                _inLayout = false;
            }
            Invalidate();
            // A change inside a nested layout may change its size: the enclosing layout places it again.
            MigLayout parent = Parent as MigLayout;
            if (_dirtyForParent && parent != null && !parent._inLayout)
            {
                _dirtyForParent = false;
                parent.PerformLayout(this, "PreferredSize");
            }
            else if (_dirtyForParent && AutoSize && Parent != null)
            {
                _dirtyForParent = false;
                Parent.PerformLayout(this, "PreferredSize");
            }
        }

        #endregion

        private class MigLayoutEngine : LayoutEngine
        {
            private readonly MigLayout _owner;

            public MigLayoutEngine(MigLayout owner)
            {
                _owner = owner;
            }

            public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
            {
                _owner.layoutNow(layoutEventArgs);
                return _owner.AutoSize;
            }
        }
    }
}

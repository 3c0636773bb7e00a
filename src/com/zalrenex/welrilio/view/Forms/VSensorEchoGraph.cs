/*
 * Draws one ultrasonic echo on a ZedGraph chart and lets an expert user edit the echo filter drawn
 * over it. setEcho loads an EchoInfo into _currentEcho and rebuilds every point list that backs a
 * curve: echo, filter, user filter, power helper, end line, detected edges and value indicator.
 * Optional overlays (exclusion zone, dead zone, noise threshold, P6/P7 filter, threshold) are
 * built once in initGraph, and their setters add them to the pane only while their visibility flag
 * is on. In expert mode, dragging on the X axis marks a range of filter points, and the mouse-up
 * handler turns it into point indices that MoveSelection changes from keys. When an EchoRecalc is
 * set, treatCalculatedEcho runs it on the current echo and filter and shows the calculated curve,
 * its distance line and any extra curves or text it returns.
 */
using 
System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

using com.zalrenex;
using com.zalrenex.welrilio;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.welrilio.view.Forms.Controls;
using ZedGraph;

namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// Setters that may be called off the UI thread check InvokeRequired, re-post themselves with
    /// BeginInvoke and return. The overlay setters, clear and MoveSelection have no such check, so
    /// they must be called on the UI thread like any WinForms control member.
    /// </summary>
    public class VSensorEchoGraph : ZedGraphControl, IExpertChangeListener
    {
        /// <summary>
        /// D0 to D9 have ordinals 0 to 9, so a digit character minus '0' casts straight to its
        /// member. MoveSelection compares ordinals with R and with 10 (Plus), so inserting or
        /// reordering members changes which keys need a selection and which branch runs.
        /// </summary>
        public enum SelectionMoveType { D0, D1, D2, D3, D4, D5, D6, D7, D8, D9, Plus, Minus, PageUp, PageDown, Home, End, Enter, M, R, C, D, P, S };

        /// <summary>
        /// When false, drawEdges clears the edge curves and draws none.
        /// </summary>
        protected bool _showEdges = true;
        /// <summary>
        /// Drives the visibility of the filter curve, the user filter curve and the filter's legend
        /// entry together.
        /// </summary>
        protected bool _showEchoFilter = true;

        /// <summary>
        /// Built in initGraph but kept out of CurveList except while the D or P toggle in
        /// MoveSelection is on.
        /// </summary>
        protected LineItem _derivativeCurve;
        protected LineItem _realEchoFilterLine;
        protected LineItem _calculatedEchoLine;
        protected LineItem _echoFilterLine;
        // the one curve whose points the user may move up and down (EditButtons with EditModifierKeys)
        protected LineItem _vEditableLine;
        protected LineItem _fakeEchoFilterLine;
        protected LineItem _echoLine;
        protected LineItem _powerHelperLine;
        protected LineItem _endLine;

        /// <summary>
        /// These lists are cleared and refilled in place, so the LineItems created in initGraph
        /// keep pointing at them and need no reassignment.
        /// </summary>
        protected PointPairList _realEchoFilter = new PointPairList();
        protected PointPairList _calculatedEcho = new PointPairList();
        protected PointPairList _echoFilter = new PointPairList();
        protected PointPairList _fakeEchoFilter = new PointPairList();
        /// <summary>
        /// Unlike the other lists, this one is replaced on each setEcho and clear, so
        /// _echoLine.Points is reassigned each time. expertChanged limits its X range and point
        /// count with SetBounds.
        /// </summary>
        protected FilteredPointList _echo = new FilteredPointList(new double[] {}, new double[] {});
        protected PointPairList _powerHelperPoints = new PointPairList();
        /// <summary>
        /// Two points forming a vertical line at the sensor height, from Y 0 to 255.
        /// </summary>
        protected PointPairList _enPoints = new PointPairList();

        /// <summary>
        /// Null until the first setEcho; from then on setEcho substitutes an empty EchoInfo for
        /// null, so only code that may run before the first echo needs its own null checks.
        /// </summary>
        private EchoInfo _currentEcho;

        /// <summary>
        /// The text box and its window are created on first use by setCalculatedEchoInfos and
        /// reused afterwards.
        /// </summary>
        private RichTextBox _calculatedEchoInfos;
        private Form _calculatedEchoInfosForm;

        /// <summary>
        /// Every box and text added by setShowStats, kept so the next call can remove exactly those
        /// objects from GraphObjList.
        /// </summary>
        private List<GraphObj> _statsObjects = new List<GraphObj>();

        /// <summary>
        /// Uses X scale units and chart fraction for Y, with Y 0, height 1 and top alignment, so it
        /// always spans the full chart height; only X and Width follow the data.
        /// </summary>
        private BoxObj _selectionBox;
        /// <summary>
        /// Extra curves from the last recalculation, currently in CurveList; treatCalculatedEcho
        /// reuses them by label text.
        /// </summary>
        private List<LineItem> _calculatedEchoes = new List<LineItem>();
        /// <summary>
        /// Edge curves currently in CurveList, removed together by clearEdges.
        /// </summary>
        private List<LineItem> _edges = new List<LineItem>();

        /// <summary>
        /// Inclusive indices into the editable filter points, set by the mouse-up handler; -1 means
        /// no range has been computed.
        /// </summary>
        private int _selectionPointStart = -1;
        private int _selectionPointEnd = -1;

        /// <summary>
        /// Data X where a selection drag started; NaN means no drag is in progress, which the move
        /// and up handlers test first.
        /// </summary>
        private double _selectionMoveStart = double.NaN;

        /// <summary>
        /// Null means no calculated echo: the calculated curve and its distance line stay hidden.
        /// </summary>
        private EchoRecalc _myEchoRecalc;

        /// <summary>
        /// Label object shared by every edge curve so the legend shows a single obstacles entry.
        /// </summary>
        private ZedGraph.Label edgesSharedLabel;

        /// <summary>
        /// The overlays from here down are created once in initGraph; the matching bool flags
        /// record whether each should be on the pane, so the value setters re-add an overlay only
        /// when its flag is set.
        /// </summary>
        private LineItem _filterP6P7;
        private LineItem _valueIndicator, _valueIndicator2;
        private LineItem _zoneExclusion;
        private BoxObj _zoneExclusionFill;
        private bool _zoneExclusionVisible = false;
        private LineItem _seuilBruit;
        private bool _seuilBruitVisible = false;
        private bool _filtreVisible = false;
        private LineItem _zoneMorte;
        private BoxObj _zoneMorteFill;
        private bool _zoneMorteVisible = false;
        private LineItem _seuil;
        private bool _seuilVisible = false;

        private int _derivativeType = 0; // 0:No, 1:D, 2:P
        private bool _isExpert;

        public bool getShowEdges()
        {
            return _showEdges;
        }

        /// <summary>
        /// Does nothing when the value is unchanged. Any exception, such as a null _currentEcho
        /// before the first setEcho, is swallowed after the flag has already been stored.
        /// </summary>
        public void setShowEdges(bool value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Act<bool>(setShowEdges), value);
                return;
            }

            try
            {
                if (_showEdges != value)
                {
                    _showEdges = value;
                    if (_showEdges)
                    {
                        // Redraws from the current echo's edge list, which setEcho has already
                        // purged of the first edge holding the value.
                        drawEdges(_currentEcho.getEdges());
                    }
                    else
                    {
                        clearEdges();
                    }
                }
            } catch { }
        }

        /// <summary>
        /// Each call removes the previous stats objects and rebuilds them from the current echo;
        /// the whole body is in a try that swallows any failure.
        /// </summary>
        public void setShowStats(bool value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Act<bool>(setShowStats), value);
                return;
            }

            try
            {
                foreach (GraphObj gbox in _statsObjects)
                {
                    GraphPane.GraphObjList.Remove(gbox);
                }
                _statsObjects.Clear();

                // Both calls use index 0; a null white zone skips its box and text but the two
                // boxes below are still added.
                Doublet<double, double> wz = _currentEcho.findWhiteZone(0);
                Stats s = _currentEcho.getWhiteZoneStats(0);
                if (wz != null)
                {
                    // The box is anchored at its top-left in axis units: for a zone from 2.0 to
                    // 3.5 with max 80 and amplitude 30, it starts at X 2.0, top 90, width 1.5 and
                    // height 50, so it reaches down to 40.
                    BoxObj gbox = new BoxObj(wz.Key, s.max() + 10, wz.Value - wz.Key, s.amplitude() + 20, Color.Bisque, Color.FromArgb(40, Color.Bisque));
                    _statsObjects.Add(gbox);
                    GraphPane.GraphObjList.Add(gbox);

                    // Text sits on the box's top edge, left aligned and bottom aligned, so it is
                    // drawn just above the box.
                    TextObj textwz = new TextObj("White Zone : Amplitude=" + s.amplitude() + " / Mean=" + s.mean() + " / StdV=" + s.standardDeviation() + " /stdE=" + s.standardError(), wz.Key, s.max() + 10, CoordType.AxisXYScale, AlignH.Left, AlignV.Bottom);
                    _statsObjects.Add(textwz);
                    GraphPane.GraphObjList.Add(textwz);
                }

                // Top at 258 with height 258 spans Y 258 down to 0; its width, measured from X 0,
                // is what getFirstValueSmallerThan returns for twice the noise level.
                BoxObj bbox = new BoxObj(0, 258, _currentEcho.getFirstValueSmallerThan(_currentEcho.getBruit() * 2, 0d), 258, Color.BlueViolet, Color.FromArgb(40, Color.BlueViolet));
                _statsObjects.Add(bbox);
                GraphPane.GraphObjList.Add(bbox);

                // Same full-height box, with a width taken from getFirstValueSmallerThan for 250
                // instead of a noise-based limit.
                BoxObj cbox = new BoxObj(0, 258, _currentEcho.getFirstValueSmallerThan(250, 0d), 258, Color.BlueViolet, Color.FromArgb(40, Color.BlueViolet));
                _statsObjects.Add(cbox);
                GraphPane.GraphObjList.Add(cbox);
            }
            catch { }
        }

        public bool getShowEchoFilter()
        {
            return _showEchoFilter;
        }

        /// <summary>
        /// Unlike setShowEdges there is no try, so this needs initGraph to have created both filter
        /// curves.
        /// </summary>
        public void setShowEchoFilter(bool value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Act<bool>(setShowEchoFilter), value);
                return;
            }
            if (_showEchoFilter != value)
            {
                _showEchoFilter = value;
                // The chained assignment gives both filter curves and the legend entry the same
                // visibility.
                _echoFilterLine.IsVisible = _fakeEchoFilterLine.IsVisible = _echoFilterLine.Label.IsVisible = _showEchoFilter;
            }
        }

        public VSensorEchoGraph()
        {
            initGraph();
        }

        /// <summary>
        /// Called once by the constructor; calling it again would add every curve and subscribe
        /// every handler a second time.
        /// </summary>
        public void initGraph()
        {
            // With IsEnableVEdit, which expertChanged switches on in expert mode, ZedGraph lets a
            // left drag with Alt held move points vertically; HandleMouseDown restricts this to
            // _vEditableLine.
            EditButtons = MouseButtons.Left;
            EditModifierKeys = Keys.Alt;

            GraphPane.IsFontsScaled = false;

            GraphPane.Margin.All = 0;
            GraphPane.TitleGap = 0;
            GraphPane.Title.IsVisible = false;
            GraphPane.Title.Text = "";
            GraphPane.XAxis.Title.Text = TranslationManager.Default.t("VSensorEchoGraph_XAxis_Title");
            GraphPane.YAxis.Title.Text = TranslationManager.Default.t("VSensorEchoGraph_YAxis_Title");
            // Y runs 0 to 270 in steps of 32 and 8, enough to show the byte range 0 to 255 with
            // room above.
            GraphPane.YAxis.Scale.Min = 0;
            GraphPane.YAxis.Scale.Max = 270;
            GraphPane.YAxis.Scale.MajorStep = 32;
            GraphPane.YAxis.Scale.MinorStep = 8;
            GraphPane.YAxis.MajorGrid.IsVisible = true;
            GraphPane.YAxis.MinorGrid.IsVisible = true;
            GraphPane.YAxis.MinorGrid.DashOff = 0;
            GraphPane.YAxis.MinorGrid.PenWidth = 1;
            GraphPane.YAxis.MinorGrid.Color = Color.FromArgb(230, 230, 230);
            // Starting X range only; setEcho replaces it when it resets the axes.
            GraphPane.XAxis.Scale.Min = 0;
            GraphPane.XAxis.Scale.Max = 20;
            GraphPane.XAxis.Scale.MajorStep = 1;
            GraphPane.XAxis.Scale.MinorStep = 0.5;
            GraphPane.XAxis.MajorGrid.IsVisible = true;
            GraphPane.XAxis.MinorGrid.IsVisible = true;
            GraphPane.XAxis.MinorGrid.DashOff = 0;
            GraphPane.XAxis.MinorGrid.PenWidth = 1;
            GraphPane.XAxis.MinorGrid.Color = Color.FromArgb(230, 230, 230);

            // Created over the initially empty _echo; setEcho swaps in a new list and reassigns
            // Points.
            _echoLine = GraphPane.AddCurve(TranslationManager.Default.t("VSensorEchoGraph_Curve_Echo_Title"), _echo, Settings.Instance.Color_Echo, SymbolType.None);
            _echoLine.IsSelectable = false;

            _powerHelperLine = GraphPane.AddCurve(TranslationManager.Default.t("VSensorEchoGraph_Curve_PowerHelper_Title"), _powerHelperPoints, Color.FromArgb(220, 250, 218, 55), SymbolType.None);
            _powerHelperLine.Line.Style = DashStyle.Dash;
            _powerHelperLine.Line.Width = 2;

            // Empty title and hidden label keep the sensor-height line out of the legend.
            _endLine = GraphPane.AddCurve("", _enPoints, Color.FromArgb(100, Color.Firebrick), SymbolType.None);
            _endLine.Line.Style = DashStyle.Dot;
            _endLine.Line.Width = 3;
            _endLine.Label.IsVisible = false;

            _echoFilterLine = GraphPane.AddCurve(TranslationManager.Default.t("VSensorEchoGraph_Curve_EchoFilter_Title"), _echoFilter, Color.FromArgb(200, Color.Firebrick), SymbolType.None);
            _echoFilterLine.Line.Fill.IsVisible = true;

            // The user filter is drawn as a faint solid fill under the filter line and shares its
            // visibility toggle.
            _fakeEchoFilterLine = GraphPane.AddCurve(TranslationManager.Default.t("VSensorEchoGraph_Curve_UserEchoFilter_Title"), _fakeEchoFilter, Color.FromArgb(60, Color.Firebrick), SymbolType.None);
            _fakeEchoFilterLine.Line.Fill.IsVisible = true;
            _fakeEchoFilterLine.Line.Fill.Color = Color.FromArgb(60, Color.Firebrick);
            _fakeEchoFilterLine.Line.Fill.Type = FillType.Solid;
            _fakeEchoFilterLine.Label.IsVisible = false;

            // Only this curve may be edited with Alt and the left button; drawDerivative sets the
            // same curve again.
            _echoFilterLine.IsSelectable = true;
            _vEditableLine = _echoFilterLine;

            // Hidden until the R key toggles it; setEcho fills its points only while it is
            // visible.
            _realEchoFilterLine = GraphPane.AddCurve(TranslationManager.Default.t("VSensorEchoGraph_Curve_RealEchoFilter_Title"), _realEchoFilter, Color.Firebrick, SymbolType.None);
            _realEchoFilterLine.IsSelectable = false;
            _realEchoFilterLine.IsVisible = false;
            _realEchoFilterLine.Label.IsVisible = false;

            // Hidden until setEchoRecalc receives a recalculator; expertChangeColors hides it
            // again when expert mode is turned off.
            _calculatedEchoLine = GraphPane.AddCurve("Calcul", _calculatedEcho, Color.FromArgb(88, 15, 186), SymbolType.None);
            _calculatedEchoLine.IsSelectable = false;
            _calculatedEchoLine.IsVisible = false;
            _calculatedEchoLine.Label.IsVisible = false;

            {
                // Two points at the origin, used as a placeholder list by several overlays until
                // their setters assign their own lists.
                PointPairList samplePts = new PointPairList();
                samplePts.Add(0, 0);
                samplePts.Add(0, 0);
                _valueIndicator = GraphPane.AddCurve(TranslationManager.Default.t("VSensorEchoGraph_Curve_ValueIndicator_Title"), samplePts, Color.FromArgb(58, 196, 15), SymbolType.None);
                _valueIndicator.Line.Width = 3;
                // Its line stays hidden until setEchoRecalc receives a recalculator;
                // drawCalculatedValueIndicator places it.
                _valueIndicator2 = GraphPane.AddCurve("CalcValue", samplePts, Color.FromArgb(158, 15, 156), SymbolType.None);
                _valueIndicator2.Line.IsVisible = false;
                _valueIndicator2.Label.IsVisible = false;
                _valueIndicator2.Line.Width = 4;

                // Built with new LineItem rather than AddCurve, so these overlays are not on the
                // pane until a setter or visibility toggle adds them.
                _seuilBruit = new LineItem(TranslationManager.Default.t("VSensorEchoGraph_Curve_NoiseTreshold_Title"), samplePts, Color.FromArgb(100, 100, 100), SymbolType.None);
                _seuilBruit.Line.Fill = new Fill(Color.FromArgb(40, 100, 100, 100));
                _filterP6P7 = new LineItem(TranslationManager.Default.t("VSensorEchoGraph_Curve_LeanFilter_Title"), samplePts, Color.FromArgb(120, 166, 123, 36), SymbolType.None);
                _filterP6P7.Line.Fill = new Fill(Color.FromArgb(60, 166, 123, 36));
                _zoneExclusion = new LineItem(TranslationManager.Default.t("VSensorEchoGraph_Curve_ExclusionArea_Title"), samplePts, Color.FromArgb(80, 255, 10, 10), SymbolType.None);
                // Full-height fill from X 0, with zero width until setZoneExclusion sets it; drawn
                // behind the curves so the echo stays readable.
                _zoneExclusionFill = new BoxObj(0, 0, 0, 1, Color.FromArgb(0, 255, 10, 10), Color.FromArgb(40, 255, 10, 10));
                _zoneExclusionFill.Location.AlignV = AlignV.Top;
                _zoneExclusionFill.Location.CoordinateFrame = CoordType.XScaleYChartFraction;
                _zoneExclusionFill.ZOrder = ZOrder.E_BehindCurves;
                _zoneMorte = new LineItem(TranslationManager.Default.t("VSensorEchoGraph_Curve_MaximumDeadZone_Title"), samplePts, Color.FromArgb(80, 120, 200, 120), SymbolType.None);
                _zoneMorteFill = new BoxObj(0, 0, 0, 1, Color.FromArgb(0, 120, 200, 120), Color.FromArgb(40, 120, 200, 120));
                _zoneMorteFill.ZOrder = ZOrder.E_BehindCurves;
                _zoneMorteFill.Location.AlignV = AlignV.Top;
                _zoneMorteFill.Location.CoordinateFrame = CoordType.XScaleYChartFraction;
            }

            // Shows point values in a tooltip while hovering.
            IsShowPointValues = true;
            // Created here but added to GraphObjList only on the first drag start or selectEdge.
            _selectionBox = new BoxObj(0, 0, 0, 1, Color.FromArgb(0, Color.LightBlue), Color.FromArgb(120, Color.LightBlue));
            _selectionBox.ZOrder = ZOrder.E_BehindCurves;
            _selectionBox.Location.AlignV = AlignV.Top;
            _selectionBox.Location.CoordinateFrame = CoordType.XScaleYChartFraction;
            _derivativeCurve = new LineItem(TranslationManager.Default.t("VSensorEchoGraph_Curve_Derivative_Title"), new PointPairList(), Color.BlueViolet, SymbolType.None);
            _derivativeCurve.Line.Fill.IsVisible = true;
            _derivativeCurve.Line.Fill.Color = Color.FromArgb(150, Color.BlueViolet);

            // ZedGraph calls these before its own mouse handling; a handler returning true stops
            // the default action, such as panning or zooming.
            this.MouseDownEvent += new ZedGraphControl.ZedMouseEventHandler(HandleMouseDown);
            this.MouseUpEvent += new ZedGraphControl.ZedMouseEventHandler(HandleMouseUp);
            this.MouseMoveEvent += new ZedGraphControl.ZedMouseEventHandler(HandleMouseMove);
            // KeyPress carries the characters '+', '-' and digits; KeyDown carries navigation keys
            // and letters.
            this.KeyPress += new KeyPressEventHandler(HandleKeyPress);
            this.KeyDown += new KeyEventHandler(HandleKeyDown);
            new ZedGraphChangeColors(this);

            GraphPane.CalcScaleFactor();
        }

        /// <summary>
        /// True only for a finished selection: non-zero width, no drag under way, valid inclusive
        /// indices and a visible box.
        /// </summary>
        private bool hasFilterSelection()
        {
            return _selectionBox.Location.Width > 0
                && double.IsNaN(_selectionMoveStart)
                && _selectionPointStart >= 0
                && _selectionPointEnd >= _selectionPointStart
                && _selectionBox.IsVisible;
        }

        /// <summary>
        /// Clamps each filter point to 0..255 in place, so the drawn curve is corrected as well,
        /// then casts to byte: 12.7 becomes 12 and 300 becomes 255.
        /// </summary>
        public byte[] getEchoFilter()
        {
            byte[] res = new byte[_echoFilter.Count];
            bool allZero = true;
            if (_echoFilter != null)
            {
                for (int i = 0; i < _echoFilter.Count; i++)
                {
                    if (_echoFilter[i].Y > 255)
                    {
                        _echoFilter[i].Y = 255;
                    }
                    if (_echoFilter[i].Y < 0)
                    {
                        _echoFilter[i].Y = 0;
                    }
                    //we truncate from the left the value precision here
                    res[i] = (byte) _echoFilter[i].Y;
                    if (res[i] != 0)
                    {
                        allZero = false;
                    }
                }
            }
            // An all-zero filter, like an empty one, gives an empty array rather than a
            // zero-filled one.
            if (allZero)
            {
                return new byte[0];
            }
            return res;
        }

        /// <summary>
        /// Asks the current echo to compute a filter when none is drawn, then rebuilds the curves
        /// from it; this needs a current echo.
        /// </summary>
        public void CreateEchoFilterIfNeeded()
        {
            if (_echoFilter == null || _echoFilter.Count == 0)
            {
                getEcho().CalculateEchoFilter(null, null, false);
                RedrawEchoFilter();
            }
        }

        /// <summary>
        /// Re-posts to the UI thread when needed. Setting the same echo again returns at once. A
        /// null echo is replaced by an empty EchoInfo so the rest of the method can dereference
        /// _currentEcho. The edges are drawn where the axes are reset: an echo chosen among the
        /// frames (one argument) resets them, or its edges would not be shown.
        /// </summary>
        public void setEcho(EchoInfo value, bool resetAxis = true)
        {
            // Reference comparison: passing the same EchoInfo again, even after its data changed,
            // redraws nothing.
            if (value == _currentEcho) return;

            // Re-posts with both arguments so the default resetAxis is kept.
            if (InvokeRequired)
            {
                BeginInvoke(new Act<EchoInfo, bool>(setEcho), value, resetAxis);
                return;
            }

            // When the previous echo had no points, the axes are reset whatever the caller passed,
            // so the first real echo always gets a fitted view.
            if (_currentEcho == null || _currentEcho.getPoints() == null || _currentEcho.getPoints().Length == 0) resetAxis = true;

            _currentEcho = value;

            if (_currentEcho == null)
            {
                _currentEcho = new EchoInfo(new byte[0], 0);
            }
            // Points value at the substituted echo so the code below never reads a null echo
            // through it.
            value = _currentEcho;
            // Cancels any drag in progress and hides the selection by width, then clears every
            // list that is rebuilt from the new echo.
            _selectionMoveStart = double.NaN;
            _selectionBox.Location.Width = 0;
            _powerHelperPoints.Clear();
            _enPoints.Clear();
            _echoFilter.Clear();
            _fakeEchoFilter.Clear();

            if (resetAxis)
            {
                // Clearing the zoom history makes the later autoscale the base view that a
                // double-click returns to.
                GraphPane.ZoomStack.Clear();
            }

            _realEchoFilter.Clear();
            if (_currentEcho.getPoints() != null)
            {
                double[] xvalues = _currentEcho.getXValues();
                // Built from the echo's own X and Y arrays; _echoLine gets this list further down.
                _echo = new FilteredPointList(xvalues, _currentEcho.getYValues());

                _powerHelperLine.IsVisible = false;
                if (value.getParams() != null)
                {
                    // The helper line falls from (0, 224) to (capheight, 64), a drop of 160
                    // whatever the height. With capheight 4 and a last X of 6, the third point is
                    // at 224 - 40 * 6 = -16.
                    double capheight = value.getParams().getHauteurCapteur();
                    _powerHelperPoints.Add(0, 224);
                    // With fewer than two X values only the first point is added and the helper
                    // stays hidden.
                    if (xvalues != null && xvalues.Length > 1)
                    {
                        _powerHelperPoints.Add(capheight, 224 - (64 / capheight) * 2.5 * capheight);
                        _powerHelperPoints.Add(xvalues[xvalues.Length - 1], 224 - (64 / capheight) * 2.5 * xvalues[xvalues.Length - 1]);
                        _powerHelperLine.IsVisible = true;
                    }
                    // The end line marks the sensor height from Y 0 to 255; it is hidden when the
                    // echo has no parameters.
                    _enPoints.Add(capheight, 0);
                    _enPoints.Add(capheight, 255);
                    _endLine.IsVisible = true;
                }
                else
                {
                    _endLine.IsVisible = false;
                }

                _echoLine.Points = _echo;
                _echoLine.Color = Settings.Instance.Color_Echo;
                _echoLine.IsSelectable = false;

                // Removes the first edge flagged ContainsValue from the echo's own list, so it is
                // gone for later drawEdges calls too; drawEdges skips such edges anyway.
                List<EdgeInfo> edges = value.getEdges();
                for (int i = 0; i < edges.Count; i++)
                {
                    if (edges[i].ContainsValue)
                    {
                        edges.Remove(edges[i]);
                        break;
                    }
                }

                _echoFilterLine.IsVisible = _fakeEchoFilterLine.IsVisible = _echoFilterLine.Label.IsVisible = _showEchoFilter;

                _echoFilter.Add(value.getEchoFilterXValues(), value.getEchoFilterYValues());
                _fakeEchoFilter.Add(value.getEchoFilterXValues(), value.getFakeEchoFilterYValues());

                // The real filter is filled only while its curve is visible; the R key fills it
                // later if it was empty.
                if (_realEchoFilterLine.IsVisible)
                {
                    _realEchoFilter.Add(value.getXValues(), value.getRealEchoFilterYValues());
                }

                // Rebuilds the calculated echo with sensor parameters cloned from the nearest
                // VCalibrate ancestor and overlaid with that dialog's current values; with no such
                // ancestor, null is passed.
                if (_myEchoRecalc != null)
                {
                    Control parent = Parent;
                    while (parent != null)
                    {
                        if (parent is VCalibrate) break;
                        parent = parent.Parent;
                    }
                    IUsCapabilities us = null;
                    if (parent != null)
                    {
                        us = ((VCalibrate)parent).getController().getUsParams().clone();
                        us.fromDictionary(((VCalibrate)parent).getParams());
                    }
                    treatCalculatedEcho(us);
                }

                // Leaves a tenth of margin past the last sample: a last X of 10 gives an X maximum
                // of 11.
                double xvlast = _echo[_echo.Count - 1].X;
                if (resetAxis)
                {
                    GraphPane.XAxis.Scale.Max = xvlast + xvlast / 10;
                }

                // Draws the value line
                drawValueIndicator(_currentEcho.getValue());
            }
            else
            {
                // No points: an empty curve, and the value line is removed.
                _echo = new FilteredPointList(new double[] { }, new double[] { });
                _echoLine.Points = _echo;
                removeValueIndicator();
            }

            // Axis titles are format strings filled with the echo's temperature and noise level.
            GraphPane.XAxis.Title.Text = string.Format(TranslationManager.Default.t("VSensorEchoGraph_XAxis_RealTitle"), _currentEcho.getTemp());
            GraphPane.YAxis.Title.Text = string.Format(TranslationManager.Default.t("VSensorEchoGraph_YAxis_RealTitle"), _currentEcho.getBruit());
            // Edges are redrawn only on this path, after the scales are recomputed.
            if (resetAxis)
            {
                GraphPane.YAxis.Scale.Max = 260;
                GraphPane.YAxis.Scale.Min = 0;

                GraphPane.CalcScaleFactor();

                PerformAutoScale();

                // ResetAutoScale needs a Graphics to measure the axis labels.
                Graphics g = CreateGraphics();
                GraphPane.XAxis.ResetAutoScale(GraphPane, g);

                drawEdges(_currentEcho.getEdges());
            }
            else if (GraphPane.XAxis.Scale.Min != 0 && GraphPane.ZoomStack.Count == 0)
            {
                // Returns to a full view when scrolled away from 0 with no zoom history: 200
                // points at a resolution of 0.05 give an X range of 0 to 14.
                GraphPane.YAxis.Scale.Max = 260;
                GraphPane.YAxis.Scale.Min = 0;
                GraphPane.XAxis.Scale.Min = 0;
                GraphPane.XAxis.Scale.Max = _currentEcho.getNbPoints() * _currentEcho.getResolution() * 1.4;
            }


            // Refresh repaints at once rather than queuing like Invalidate.
            Refresh();
        }

        /// <summary>
        /// Empties every curve but keeps _currentEcho, so a later setEcho with that same echo
        /// returns early and leaves the chart empty.
        /// </summary>
        public void clear()
        {
            _powerHelperPoints.Clear();
            _enPoints.Clear();
            _echoFilter.Clear();
            _fakeEchoFilter.Clear();
            GraphPane.ZoomStack.Clear();
            _realEchoFilter.Clear();
            _echoLine.Clear();
            _echo = new FilteredPointList(new double[] { }, new double[] { });
            _echoLine.Points = _echo;
            // An empty list makes drawEdges remove the old edge curves and add none.
            drawEdges(new List<EdgeInfo>());
            Invalidate();
        }

        /// <summary>
        /// Stores the recalculator, then shows its curves at once or removes them; any exception is
        /// written to the console instead of thrown.
        /// </summary>
        public void setEchoRecalc(EchoRecalc recalc)
        {
            _myEchoRecalc = recalc;
            try
            {
                if (recalc != null)
                {
                    _calculatedEchoLine.IsVisible = true;
                    _calculatedEchoLine.Label.IsVisible = true;
                    _valueIndicator2.Line.IsVisible = true;
                    
                    // Walks up the parent chain to the first VCalibrate, whose controller supplies
                    // the sensor parameters.
                    Control parent = Parent;
                    while (parent != null)
                    {
                        if (parent is VCalibrate) break;
                        parent = parent.Parent;
                    }
                    IUsCapabilities us = null;
                    if (parent != null)
                    {
                        // The clone receives the dialog's current values through fromDictionary
                        // before the recalculation.
                        us = ((VCalibrate)parent).getController().getUsParams().clone();
                        us.fromDictionary(((VCalibrate)parent).getParams());
                    }
                    treatCalculatedEcho(us);
                } else
                {
                    _calculatedEchoLine.IsVisible = false;
                    _calculatedEchoLine.Label.IsVisible = false;
                    _valueIndicator2.Line.IsVisible = false;
                    // Removing the extra curves from the pane and clearing the list lets the next
                    // recalculator start with fresh curves.
                    foreach ( var val in _calculatedEchoes)
                    {
                        GraphPane.CurveList.Remove(val);
                    }
                    _calculatedEchoes.Clear();
                }
                Invalidate();
            }
            catch (Exception e)
            {
                Console.WriteLine("Calculated Echo Filter ERROR : " + e.Message+ "\n"+e);
            }
            
        }

        public bool hasSensorCalc()
        {
            return _myEchoRecalc != null;
        }

        /// <summary>
        /// Null when no recalculator is set; otherwise it configures it with the parameters and
        /// filter bytes, then runs it on the echo.
        /// </summary>
        private EchoRecalcResult recalculateEcho(EchoInfo echo, byte[] filter, IUsCapabilities sensorParams)
        {
            if (_myEchoRecalc == null) return null;
            _myEchoRecalc.setVerbose(2);
            _myEchoRecalc.setConfiguration(sensorParams, filter);
            return _myEchoRecalc.treatEcho(echo);
        }

        /// <summary>
        /// Saves the current filter bytes, gives the echo a zeroed filter of the same length for
        /// resampling, then puts the saved bytes back and redraws from the echo.
        /// </summary>
        public void resample(double decEchelle, int resindice, int nbpoints)
        {
            if (_currentEcho == null) return;
            {
                // Empty when every filter value is zero.
                byte[] savedFilter = getEchoFilter();
                byte[] filter = null;
                // A zero-filled array the size of the drawn filter, or null when no filter is
                // drawn.
                if (_echoFilter != null && _echoFilter.Count > 0)
                {
                    filter = new byte[_echoFilter.Count];
                }
                _currentEcho.setEchoFilter(filter, _currentEcho.getFakeEchoFilter());
                _currentEcho.resampleEchoFilter(decEchelle, resindice, nbpoints, false);
                _currentEcho.setEchoFilter(savedFilter, _currentEcho.getFakeEchoFilter());
            }
            RedrawEchoFilter();
        }

        /// <summary>
        /// Same steps as the other overload, but the scale shift is derived from the pulse count
        /// and the echo's frequency.
        /// </summary>
        public void resample(int nbpulses, int resindice, int nbpoints)
        {
            if (_currentEcho == null) return;
            {
                byte[] savedFilter = getEchoFilter();
                byte[] filter = null;
                if (_echoFilter != null && _echoFilter.Count > 0)
                {
                    filter = new byte[_echoFilter.Count];
                }
                _currentEcho.setEchoFilter(filter, _currentEcho.getFakeEchoFilter());
                _currentEcho.resampleEchoFilter(_currentEcho.getDecallageEchelle(nbpulses, _currentEcho.getHertz(), 15), resindice, nbpoints, false);
                _currentEcho.setEchoFilter(savedFilter, _currentEcho.getFakeEchoFilter());
            }
            RedrawEchoFilter();
        }

        /// <summary>
        /// Rebuilds both filter curves from the current echo and reapplies _showEchoFilter; any
        /// edits made on the curve that were not written back to the echo are discarded.
        /// </summary>
        public void RedrawEchoFilter()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Act(RedrawEchoFilter));
                return;
            }

            _echoFilterLine.IsVisible = _fakeEchoFilterLine.IsVisible = _echoFilterLine.Label.IsVisible = _showEchoFilter;

            _echoFilter.Clear();
            _fakeEchoFilter.Clear();
            if (_currentEcho != null)
            {
                _echoFilter.Add(_currentEcho.getEchoFilterXValues(), _currentEcho.getEchoFilterYValues());
                _fakeEchoFilter.Add(_currentEcho.getEchoFilterXValues(), _currentEcho.getFakeEchoFilterYValues());
            }

            Invalidate();
        }

        /// <summary>
        /// Only a left double-click inside the plot area zooms out to the base view; the base
        /// handler still runs afterwards.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                //double click inside the chart
                //we reset the view
                if (GraphPane.Chart.Rect.Contains(e.Location))
                {
                    ZoomOutAll(GraphPane);
                }
            }

            base.OnMouseDoubleClick(e);
        }

        /// <summary>
        /// Hides each curve and its label before removing it; the hidden state matters because the
        /// label object is shared by all edge curves.
        /// </summary>
        private void clearEdges()
        {
            foreach (LineItem li in _edges)
            {
                li.IsVisible = false;
                li.Label.IsVisible = false;
                GraphPane.CurveList.Remove(li);
            }
            _edges.Clear();
        }

        /// <summary>
        /// Always clears first, so turning edges off or passing null still removes the old ones.
        /// </summary>
        private void drawEdges(List<EdgeInfo> edges)
        {
            clearEdges();
            if (!_showEdges) return;

            if (edges == null) return;

            if (_currentEcho != null)
            {
                for (int i = 0; i < edges.Count; i++)
                {
                    // Skips edges flagged ContainsValue; outside expert mode with CutEchoOnMax
                    // set, it also skips edges beyond the sensor height of their echo.
                    if (edges[i].ContainsValue ||
                        !_isExpert && Settings.Instance.CutEchoOnMax && edges[i].EchoInfo.getParams() != null && edges[i].EdgeDistance > edges[i].EchoInfo.getParams().getHauteurCapteur())
                        continue;
                    // Each edge is a vertical line at its distance, from Y 0 to 200.
                    double sx = edges[i].EdgeDistance;
                    PointPairList ppl2 = new PointPairList();
                    ppl2.Add(sx, 0);
                    ppl2.Add(sx, 200);
                    {
                        string tmps = string.Empty;
                        tmps = TranslationManager.Default.t("VSensorEchoGraph_Curve_Obstacles_Title");

                        // Critical edges are bright red, the others dark red.
                        Color cec = Color.FromArgb(255, 0, 0);
                        if (!edges[i].isCritical())
                        {
                            cec = Color.FromArgb(100, 0, 0);
                        }

                        LineItem cpli = GraphPane.AddCurve(tmps, ppl2, cec, SymbolType.None);
                        // The first edge curve ever drawn supplies the label object; later curves
                        // share it so the legend shows one entry.
                        if (edgesSharedLabel == null)
                        {
                            edgesSharedLabel = cpli.Label;
                        }
                        else
                        {
                            cpli.Label = edgesSharedLabel;
                        }
                        edgesSharedLabel.IsVisible = true;
                        cpli.Line.Width = 1;
                        cpli.Points = ppl2;
                        _edges.Add(cpli);
                    }
                }
            }
        }

        public EchoInfo getEcho()
        {
            return _currentEcho;
        }

        /// <summary>
        /// Removes the old line before building the new one, so the curve is never in CurveList
        /// twice.
        /// </summary>
        public void setFilters(int p6, int p7, double decEchelle, int nPoints, double resolution)
        {
            removeFilterP6P7();
            if (_currentEcho != null)
            {
                // The echo maps P6 and P7 to two chart points, which become the ends of the filter
                // line.
                KeyValuePair<PointF, PointF> nl = _currentEcho.transformP6P7ToCoordinates(p6,p7,decEchelle,nPoints,resolution);
                PointPairList ppl = new PointPairList();
                ppl.Add(nl.Key.X, nl.Key.Y);
                ppl.Add((double)nl.Value.X, (double)nl.Value.Y);
                _filterP6P7.Points = ppl;
                // The points are kept while hidden; setFiltreVisible adds the curve back when
                // turned on.
                if (_filtreVisible)
                {
                    GraphPane.CurveList.Add(_filterP6P7);
                }                
                
            }
            Invalidate();
        }
        private void removeFilterP6P7()
        {
            GraphPane.CurveList.Remove(_filterP6P7);
        }

        /// <summary>
        /// A negative position means no value: the old line is removed and nothing is drawn.
        /// Otherwise a vertical line from 0 to 255 marks the value.
        /// </summary>
        private void drawValueIndicator(double pos)
        {
            removeValueIndicator();
            if (pos >= 0)
            {
                if (_currentEcho != null)
                {
                    PointPairList ppl = new PointPairList();
                    ppl.Add(pos, 0);
                    ppl.Add(pos, 255);
                    _valueIndicator.Points = ppl;
                    GraphPane.CurveList.Add(_valueIndicator);
                }

            }
        }

        /// <summary>
        /// Same scheme as drawValueIndicator for the recalculated distance; whether the line shows
        /// depends on the visibility set by setEchoRecalc.
        /// </summary>
        private void drawCalculatedValueIndicator(double pos)
        {
            GraphPane.CurveList.Remove(_valueIndicator2);
            if (pos >= 0)
            {
                if (_currentEcho != null)
                {
                    PointPairList ppl = new PointPairList();
                    ppl.Add(pos, 0);
                    ppl.Add(pos, 255);
                    _valueIndicator2.Points = ppl;
                    GraphPane.CurveList.Add(_valueIndicator2);
                }

            }

        }
        private void removeValueIndicator()
        {
            GraphPane.CurveList.Remove(_valueIndicator);
        }

        /*
         * Capteur zone d'exclusion
         */
        public void setZoneExclusionVisible(bool visible)
        {
            // Acts only on a change of the flag, so the line and its fill are never added twice.
            if (visible != _zoneExclusionVisible)
            {
                _zoneExclusionVisible = visible;
                if (visible)
                {
                    GraphPane.CurveList.Add(_zoneExclusion);
                    GraphPane.GraphObjList.Add(_zoneExclusionFill);
                }
                else
                {
                    removeZoneExclusion();
                }


                Invalidate();
            }
        }
        /// <summary>
        /// Removes first so values of 0 or less clear the zone.
        /// </summary>
        public void setZoneExclusion(int value)
        {
            removeZoneExclusion();
            if (value > 0)
            {
                if (_currentEcho != null)
                {
                    {
                        PointPairList ppl = new PointPairList();
                        // The value is scaled by 10 on X: a value of 3 puts the line at X 30 and
                        // gives the fill a width of 30.
                        ppl.Add(value * 10, 0);
                        ppl.Add(value * 10, 255);
                        _zoneExclusion.Points = ppl;
                    }
                    _zoneExclusionFill.Location.Width = value * 10;
                    if (_zoneExclusionVisible)
                    {
                        GraphPane.CurveList.Add(_zoneExclusion);
                        GraphPane.GraphObjList.Add(_zoneExclusionFill);
                    }

                }
            }
            Invalidate();
        }
        private void removeZoneExclusion()
        {
            GraphPane.GraphObjList.Remove(_zoneExclusionFill);
            GraphPane.CurveList.Remove(_zoneExclusion);
        }

        /*
         * Capteur Seuil de bruit
         */
        public void setSeuilBruitVisible(bool visible)
        {
            // Acts only when the flag changes.
            if (visible != _seuilBruitVisible)
            {
                _seuilBruitVisible = visible;
                if (!visible)
                {
                    removeSeuilBruit();
                }
                else
                {
                    GraphPane.CurveList.Add(_seuilBruit);
                }
                Invalidate();
            }
        }
        /// <summary>
        /// Draws a horizontal line at the echo's noise level plus the value, from X 0 to the last
        /// echo point.
        /// </summary>
        public void setSeuilBruit(int value)
        {
            try // We put a try there because this test is made on all boards, we don't want evenlace drawing an echo crash the whole thing
            {
                removeSeuilBruit();
                if(value>0){
                    if (_currentEcho != null)
                    {
                        {
                            PointPairList ppl = new PointPairList();
                            // With a noise level of 20 and a value of 15, the line is drawn at Y
                            // 35.
                            ppl.Add(0, _currentEcho.getBruit() + value);
                            // An empty echo curve makes this index fail; the surrounding catch
                            // swallows it and leaves the threshold off the pane.
                            double lastX = _echoLine.Points[_echoLine.Points.Count - 1].X;
                            ppl.Add(lastX, _currentEcho.getBruit() + value);
                            _seuilBruit.Points = ppl;
                        }
                        if (_seuilBruitVisible)
                        {
                            GraphPane.CurveList.Add(_seuilBruit);
                        }

                    }
                }
            } catch { }
            
            Invalidate();
        }
        private void removeSeuilBruit()
        {
            GraphPane.CurveList.Remove(_seuilBruit);
        }

        /*
         * Capteur Filtre
         */
        public void setFiltreVisible(bool visible)
        {
            // Acts only when the flag changes; turning it on adds the curve with whatever points
            // setFilters last gave it.
            if (visible != _filtreVisible)
            {
                _filtreVisible = visible;
                if (!visible)
                {
                    removeFilterP6P7();
                }
                else
                {
                    GraphPane.CurveList.Add(_filterP6P7);
                }
                Invalidate();
            }
        }

        /*
         *	Sensor: Dead Zone maximum
         */
        public void setZoneMorteVisible(bool visible)
        {
            // Acts only when the flag changes, adding or removing both the line and its fill.
            if (visible != _zoneMorteVisible)
            {
                _zoneMorteVisible = visible;
                if (visible)
                {
                    GraphPane.CurveList.Add(_zoneMorte);
                    GraphPane.GraphObjList.Add(_zoneMorteFill);
                }
                else
                {
                    removeZoneMorte();
                }
                Invalidate();
            }
        }
        /// <summary>
        /// Unlike the exclusion zone, the value is used unscaled: 12 puts the line at X 12 and
        /// gives the fill a width of 12.
        /// </summary>
        public void setZoneMorte(int value)
        {
            removeZoneMorte();
            if (value > 0)
            {
                if (_currentEcho != null)
                {
                    {
                        PointPairList ppl = new PointPairList();
                        ppl.Add(value, 0);
                        ppl.Add(value, 255);
                        _zoneMorte.Points = ppl;
                    }
                    _zoneMorteFill.Location.Width = value;
                    if (_zoneMorteVisible)
                    {
                        GraphPane.GraphObjList.Add(_zoneMorteFill);
                        GraphPane.CurveList.Add(_zoneMorte);
                    }

                }
            }
            Invalidate();
        }
        private void removeZoneMorte()
        {
            GraphPane.GraphObjList.Remove(_zoneMorteFill);
            GraphPane.CurveList.Remove(_zoneMorte);
        }

        /// <summary>
        /// Only stores the flag; it takes effect at the next setSeuil call.
        /// </summary>
        public void setSeuilVisible(bool visible)
        {
            _seuilVisible = visible;
        }
        /// <summary>
        /// Builds a new red horizontal line at Y equal to the value across the echo; nothing is
        /// drawn for 0 or less, or when the echo has no points. No redraw is requested here.
        /// </summary>
        public void setSeuil(int value)
        {
            removeSeuil();
            if (value > 0)
            {
                if (_currentEcho != null && _currentEcho.getPoints() != null && _currentEcho.getPoints().Length != 0)
                {
                    {
                        PointPairList ppl = new PointPairList();
                        ppl.Add(0, value);
                        double lastX = _echoLine.Points[_echoLine.Points.Count - 1].X;
                        ppl.Add(lastX, value);
                        _seuil = new LineItem("Seuil", ppl, Color.FromArgb(255, 10, 10), SymbolType.None);
                    }
                    if (_seuilVisible)
                    {
                        GraphPane.CurveList.Add(_seuil);
                    }

                }
            }
        }
        private void removeSeuil()
        {
            GraphPane.CurveList.Remove(_seuil);
        }

        /// <summary>
        /// Computes a slope curve over the echo, skipping the first and last points, and adds it to
        /// the pane if it is not already there.
        /// </summary>
        private void drawDerivative(bool isDP2)
        {
            _vEditableLine = _echoFilterLine;
            _derivativeCurve.Clear();
            for (int i = 1; i < _echoLine.Points.Count - 1; i++)
            {
                double newLine;
                // Central difference over the two neighbours: for Y values 10, 14 and 20, the
                // middle point gets 10.
                double d = _echoLine[i + 1].Y - _echoLine[i - 1].Y;
                if (isDP2)
                {
                    // In this mode the echo is sampled 0.005 on either side of X and the
                    // difference is multiplied by 2000; a difference of 0.5 gives 1000.
                    newLine = _currentEcho.getYValueAt(_echoLine[i].X + 0.005);
                    newLine -= _currentEcho.getYValueAt(_echoLine[i].X - 0.005);
                    newLine *= 2000;

                } else
                {
                    newLine = d;
                }
                if (d != 0)
                    Console.Write(true);
                _derivativeCurve.AddPoint(_echoLine[i].X, newLine);
            }
            if (!GraphPane.CurveList.Contains(_derivativeCurve))
            {
                GraphPane.CurveList.Add(_derivativeCurve);
            }
            Invalidate();
        }

        /// <summary>
        /// An empty or null text hides the window and clears it; any other text replaces the
        /// content and shows the window.
        /// </summary>
        public void setCalculatedEchoInfos(string infos)
        {
            if (_calculatedEchoInfos == null)
            {
                _calculatedEchoInfos = new RichTextBox();
                _calculatedEchoInfos.Dock = DockStyle.Fill;
                _calculatedEchoInfosForm = new Form();
                _calculatedEchoInfosForm.Text = "Debug Infos";
                _calculatedEchoInfosForm.Controls.Add(_calculatedEchoInfos);
                _calculatedEchoInfos.Size = new System.Drawing.Size(300, 600);
                // The closing handler keeps the window alive so it can be shown again.
                _calculatedEchoInfosForm.FormClosing += _calculatedEchoInfosForm_FormClosing;
            }
            if (string.IsNullOrEmpty(infos))
            {
                _calculatedEchoInfosForm.Hide();
                _calculatedEchoInfos.Text = "";
            }
            else
            {
                _calculatedEchoInfos.Text = infos;
                _calculatedEchoInfosForm.Show();
            }
        }

        /// <summary>
        /// Cancels a close by the user and hides the window instead; other close reasons proceed.
        /// </summary>
        private void _calculatedEchoInfosForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                _calculatedEchoInfosForm.Hide();
            }
        }



        /// <summary>
        /// Runs the recalculator on the current echo and the clamped filter bytes, then updates the
        /// calculated curve, the distance line, the extra curves and the text window.
        /// </summary>
        public void treatCalculatedEcho(IUsCapabilities sp)
        {
            // Every previous extra curve starts as a removal candidate; those matched by title
            // below are taken out of this list and reused.
            List<LineItem> lineItemsToDelete = new List<LineItem>(_calculatedEchoes);

            _calculatedEchoes.Clear();

            string strextra = string.Empty;
            // getEchoFilter clamps the editable filter curve in place before the bytes are passed
            // on.
            EchoRecalcResult eva = recalculateEcho(_currentEcho, getEchoFilter(), sp);
            if (eva != null)
            {
                _calculatedEcho.Clear();
                // The calculated values are copied into doubles and plotted against the echo's X
                // values.
                if (eva.CalculatedEcho != null && eva.CalculatedEcho.Length > 0)
                {
                    double[] newCalc = new double[eva.CalculatedEcho.Length];
                    System.Array.Copy(eva.CalculatedEcho, newCalc, newCalc.Length);
                    _calculatedEcho.Add(_currentEcho.getXValues(), newCalc);
                }
                
                drawCalculatedValueIndicator(eva.CalculatedDistance);
                if (eva.Extras != null && eva.Extras.Count > 0)
                {
                    for (int i = 0; i < eva.Extras.Count; i++)
                    {
                        // Extras may be plain strings, key/value pairs shown as "key : value", or
                        // curve descriptions; each text item goes on its own line.
                        if (eva.Extras[i] is string)
                        {
                            if (!string.IsNullOrEmpty(strextra)) strextra += "\n";
                            strextra += (string) eva.Extras[i];
                        } else if (eva.Extras[i] is KeyValuePair<string, string>)
                        {
                            if (!string.IsNullOrEmpty(strextra)) strextra += "\n";
                            strextra += ((KeyValuePair<string, string>) eva.Extras[i]).Key+" : "+ ((KeyValuePair<string, string>)eva.Extras[i]).Value;

                        }
                        else if (eva.Extras[i] is object[])
                        {
                            object[] curve = (object[]) eva.Extras[i];
                            // A curve must be exactly {title, three RGB ints, byte Y values};
                            // anything else is ignored.
                            if (curve.Length == 3 && curve[0] is string && curve[1] is int[] && ((int[])curve[1]).Length == 3 && curve[2] is byte[])
                            {
                                double[] yvalues = new double[((byte[])curve[2]).Length];
                                System.Array.Copy((byte[])curve[2], yvalues, yvalues.Length);

                                string title = (string)curve[0];

                                LineItem toDisplay = null;
                                // Reuses an existing curve with the same title, keeping its colour
                                // and width, and removes it from the removal candidates.
                                for (int j = 0; j < lineItemsToDelete.Count; j++)
                                {
                                    if (lineItemsToDelete[j].Label.Text == title)
                                    {
                                        toDisplay = lineItemsToDelete[j];
                                        lineItemsToDelete.RemoveAt(j--);
                                        break;
                                    }
                                }
                                if (toDisplay == null)
                                {
                                    // New curves take their colour from the three ints and are
                                    // drawn three pixels wide.
                                    Color newColor = Color.FromArgb(((int[])curve[1])[0], ((int[])curve[1])[1], ((int[])curve[1])[2]);
                                    toDisplay = new LineItem(title, _currentEcho.getXValues(), yvalues, newColor, SymbolType.None);
                                    toDisplay.Line.Width = 3;
                                    GraphPane.CurveList.Add(toDisplay);

                                } else
                                {
                                    toDisplay.Points = new PointPairList(_currentEcho.getXValues(), yvalues);
                                }
                                _calculatedEchoes.Add(toDisplay);
                            }
                        }
                    }
                }
            }
            // Curves that were not returned this time are removed from the pane.
            if (lineItemsToDelete.Count>0) foreach (LineItem item in lineItemsToDelete) GraphPane.CurveList.Remove(item);
           
            // Shows the collected text, or hides the window when there is none.
            setCalculatedEchoInfos(strextra);
        }

        /// <summary>
        /// Acts only in expert mode and returns whether the key was consumed, which lets the key
        /// handlers mark the event handled.
        /// </summary>
        public bool MoveSelection(SelectionMoveType type)
        {
            if (_isExpert)
            {
                bool selected = hasFilterSelection();

                // Without a selection only the display toggles apply
                if (selected == false && (int)type < (int)SelectionMoveType.R)
                {
                    return false;
                }

                // Home sets every selected point to the highest value in the range and End to the
                // lowest: for 10, 40 and 25, Home gives 40, 40, 40.
                if (type == SelectionMoveType.Home || type == SelectionMoveType.End)
                {
                    double minY = double.MaxValue;
                    double maxY = double.MinValue;
                    double meanY = 0;
                    // Indices come from the mouse-up handler and index the editable filter points
                    // inclusively.
                    for (int i = _selectionPointStart; i <= _selectionPointEnd; i++)
                    {
                        meanY += _echoFilterLine.Points[i].Y;
                        if (_echoFilterLine.Points[i].Y < minY) minY = _echoFilterLine.Points[i].Y;
                        if (_echoFilterLine.Points[i].Y > maxY) maxY = _echoFilterLine.Points[i].Y;
                    }
                    meanY /= (_selectionPointEnd - _selectionPointStart + 1);
                    double diff = maxY;
                    if (type == SelectionMoveType.End)
                    {
                        diff = minY;
                    }
                    if (type == SelectionMoveType.Enter)
                    {
                        diff = meanY;
                    }
                    if (diff < 0)
                    {
                        diff = 0;
                    }
                    if (diff > 255)
                    {
                        diff = 255;
                    }
                    // The chosen value is clamped to 0..255 before it is written to every selected
                    // point.
                    for (int i = _selectionPointStart; i <= _selectionPointEnd; i++)
                    {
                        _echoFilterLine.Points[i].Y = diff;
                    }
                }
                else if (type == SelectionMoveType.Enter)
                {
                    // Raises interior points only, never the two ends. Each point moves up by half
                    // of its larger rise to a neighbour, rounded.
                    double prevY = -1;
                    double nextY = -1;
                    for (int i = _selectionPointStart+1; i<_selectionPointEnd; i++)
                    {
                            // With a left neighbour at 50, a right one at 30 and the point at 20,
                            // the halves are 15 and 5; the point rises by Math.Round(15.1) = 15 to
                            // 35. Points are updated in order, so the next point sees the new
                            // value.
                            prevY = (_echoFilterLine.Points[i - 1].Y - _echoFilterLine.Points[i].Y) / 2;
                            nextY = (_echoFilterLine.Points[i + 1].Y - _echoFilterLine.Points[i].Y) / 2;
                            if (nextY > prevY) prevY = nextY;
                            if (prevY>0) _echoFilterLine.Points[i].Y += Math.Round(prevY +.1);
                       
                    }
                }
                else if (type == SelectionMoveType.M || type == SelectionMoveType.C)
                {
                    // these keys leave the filter unchanged
                }
                else if (type == SelectionMoveType.D)
                {
                    // D switches to the plain derivative; pressing it again while it is shown
                    // removes it. Switching from P redraws it with the plain formula.
                    if (_derivativeType != 1)
                    {
                        _derivativeType = 1;
                        drawDerivative(false);
                    }
                    else
                    { // Derivative was visible and we toggle it off
                        // The toggle resets only when the curve is actually on the pane.
                        if (GraphPane.CurveList.Contains(_derivativeCurve))
                        {
                            _derivativeType = 0;
                            GraphPane.CurveList.Remove(_derivativeCurve);
                            Invalidate();
                        }
                    }
                }
                else if (type == SelectionMoveType.P)
                {
                    if (_derivativeType != 2)
                    {
                        _derivativeType = 2;
                        drawDerivative(true);
                    } else
                    { // Double Derivative was visible and we toggle it off
                        if (GraphPane.CurveList.Contains(_derivativeCurve))
                        {
                            _derivativeType = 0;
                            GraphPane.CurveList.Remove(_derivativeCurve);
                            Invalidate();
                        }
                    }
                }
                else if (type == SelectionMoveType.R)
                {
                    // Flips the real filter curve and its legend entry, filling its points the
                    // first time it is shown.
                    _realEchoFilterLine.IsVisible = !_realEchoFilterLine.IsVisible;
                    _realEchoFilterLine.Label.IsVisible = _realEchoFilterLine.IsVisible;
                    if (_realEchoFilterLine.IsVisible)
                    {
                        if (_realEchoFilter.Count == 0)
                        {
                            _realEchoFilter.Add(_currentEcho.getXValues(), _currentEcho.getRealEchoFilterYValues());
                        }
                    }
                    Invalidate();
                }
                else if (type == SelectionMoveType.S)
                {
                    // Passes whether no stats objects are currently on the pane.
                    setShowStats(_statsObjects.Count == 0);
                    Invalidate();
                }
                else if ((int)type >= 10)
                {
                    // Plus, Minus, PageUp and PageDown shift every selected point by 1, -1, 5 and
                    // -5, each clamped to 0..255.
                    int rate = 1;
                    if (type == SelectionMoveType.Minus)
                    {
                        rate = -1;
                    }
                    else if (type == SelectionMoveType.PageUp)
                    {
                        rate = 5;
                    }
                    else if (type == SelectionMoveType.PageDown)
                    {
                        rate = -5;
                    }
                    for (int i = _selectionPointStart; i <= _selectionPointEnd; i++)
                    {
                        _echoFilterLine.Points[i].Y += rate;
                        if (_echoFilterLine.Points[i].Y < 0)
                        {
                            _echoFilterLine.Points[i].Y = 0;
                        }
                        else if (_echoFilterLine.Points[i].Y > 255)
                        {
                            _echoFilterLine.Points[i].Y = 255;
                        }
                    }
                }
                else
                {
                    // Digit keys set each selected point to the echo value at its X plus the
                    // digit, clamped: an echo value of 120 and key 3 give 123.
                    for (int i = _selectionPointStart; i <= _selectionPointEnd; i++)
                    {
                        _echoFilterLine.Points[i].Y = (double)_currentEcho.getYValueAt(_echoFilterLine.Points[i].X, true) + (int)type;
                        if (_echoFilterLine.Points[i].Y < 0)
                        {
                            _echoFilterLine.Points[i].Y = 0;
                        }
                        else if (_echoFilterLine.Points[i].Y > 255)
                        {
                            _echoFilterLine.Points[i].Y = 255;
                        }
                    }
                }
                // Every expert-mode path reaches this point, so the key is always reported as
                // handled there.
                Invalidate();
                return true;
            }
            return false;
        }

        /// <summary>
        /// KeyData includes modifier bits, so Shift+Home or Ctrl+M match none of these keys.
        /// </summary>
        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.PageUp ||
                e.KeyData == Keys.PageDown ||
                e.KeyData == Keys.Home ||
                e.KeyData == Keys.End ||
                e.KeyData == Keys.Return ||
                e.KeyData == Keys.M ||
                e.KeyData == Keys.R ||
                e.KeyData == Keys.D ||
                e.KeyData == Keys.P ||
                e.KeyData == Keys.C  ||
                e.KeyData == Keys.S
               )
            {
                // PageUp is the default, which the checks below replace for every other listed
                // key.
                SelectionMoveType val = SelectionMoveType.PageUp;
                if (e.KeyData == Keys.PageDown)
                {
                    val = SelectionMoveType.PageDown;
                }
                else if (e.KeyData == Keys.Home)
                {
                    val = SelectionMoveType.Home;
                }
                else if (e.KeyData == Keys.End)
                {
                    val = SelectionMoveType.End;
                }
                else if (e.KeyData == Keys.Return)
                {
                    val = SelectionMoveType.Enter;
                }
                else if (e.KeyData == Keys.M)
                {
                    val = SelectionMoveType.M;
                }
                else if (e.KeyData == Keys.C)
                {
                    val = SelectionMoveType.C;
                }
                else if (e.KeyData == Keys.R)
                {
                    val = SelectionMoveType.R;
                }
                else if (e.KeyData == Keys.D)
                {
                    val = SelectionMoveType.D;
                }
                else if (e.KeyData == Keys.P)
                {
                    val = SelectionMoveType.P;
                }
                else if (e.KeyData == Keys.S)
                {
                    val = SelectionMoveType.S;
                }
                if (MoveSelection(val))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Characters 48 to 57 are the digits '0' to '9'.
        /// </summary>
        private void HandleKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '+' ||
                e.KeyChar == '-' ||
                e.KeyChar >= 48 && e.KeyChar <= 57
               )
            {
                SelectionMoveType val = SelectionMoveType.D0;
                if (e.KeyChar == '+')
                {
                    val = SelectionMoveType.Plus;
                }
                else if (e.KeyChar == '-')
                {
                    val = SelectionMoveType.Minus;
                }
                else
                {
                    // '7' minus '0' is 7, which casts to D7.
                    val = (SelectionMoveType)(e.KeyChar - '0');
                }

                if (MoveSelection(val))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// While a drag is in progress, stretches the box from the start X to the mouse X and
        /// consumes the move.
        /// </summary>
        private bool HandleMouseMove(ZedGraphControl control, MouseEventArgs e)
        {
            if (!double.IsNaN(_selectionMoveStart))
            {
                double x2 = base.GraphPane.XAxis.Scale.ReverseTransform(e.X);
                _selectionBox.Location.X = _selectionMoveStart;
                _selectionBox.Location.Width = x2 - _selectionMoveStart;
                _selectionBox.ZOrder = ZOrder.E_BehindCurves;
                // Dragging left gives a negative width, which is turned around: a start of 5 and a
                // mouse X of 3 give X 3 and width 2.
                if (_selectionBox.Location.Width < 0)
                {
                    _selectionBox.Location.X += _selectionBox.Location.Width;
                    _selectionBox.Location.Width = Math.Abs(_selectionBox.Location.Width);
                }
                Invalidate();
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the box is visible with a width above zero, whether it came from a drag or
        /// from selectEdge.
        /// </summary>
        public bool HasSelectionBox()
        {
            if (_selectionBox != null)
            {
                if (_selectionBox.IsVisible)
                {
                    return _selectionBox.Location.Width > 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Ends a drag: fixes the box as in the move handler, clears the drag start, then converts
        /// the box to inclusive filter point indices.
        /// </summary>
        private bool HandleMouseUp(ZedGraphControl control, MouseEventArgs e)
        {
            if (!double.IsNaN(_selectionMoveStart))
            {
                double x2 = base.GraphPane.XAxis.Scale.ReverseTransform(e.X);
                _selectionBox.Location.X = _selectionMoveStart;
                _selectionBox.Location.Width = x2 - _selectionMoveStart;
                _selectionBox.ZOrder = ZOrder.E_BehindCurves;
                if (_selectionBox.Location.Width < 0)
                {
                    _selectionBox.Location.X += _selectionBox.Location.Width;
                    _selectionBox.Location.Width = Math.Abs(_selectionBox.Location.Width);
                }
                _selectionMoveStart = double.NaN;
                Invalidate();
                _selectionPointEnd = -1;
                _selectionPointStart = -1;
                // Start is the first point right of the box, end the point before the first right
                // of its far side. Points at 0, 0.5, 1.0 and 1.5 with a box from 0.3 to 1.2 give
                // indices 1 to 2.
                for (int i = 0; i < _echoFilterLine.NPts; i++)
                {
                    if (_selectionPointStart == -1 && _echoFilterLine.Points[i].X > _selectionBox.Location.X)
                    {
                        _selectionPointStart = i;
                    }
                    if (_selectionPointEnd == -1 && _echoFilterLine.Points[i].X > _selectionBox.Location.X2)
                    {
                        _selectionPointEnd = i - 1;
                        break;
                    }
                }

                // An index still -1 after the scan falls back to 0 or to the last point, so the
                // range is always inside the curve.
                if (_selectionPointStart == -1)
                {
                    _selectionPointStart = 0;
                }
                if (_selectionPointEnd == -1)
                {
                    _selectionPointEnd = _echoFilterLine.NPts - 1;
                }

                return true;
            }

            return false;
        }

        private bool HandleMouseDown(ZedGraphControl control, MouseEventArgs e)
        {
            float mouseX = e.X;
            float mouseY = e.Y;


            PointF pf = new PointF(mouseX, mouseY);
            // ZedGraph would move the nearest point of any curve: only the editable line's are moved.
            CurveItem nearestCurve;
            int nearestPoint;
            if (IsEnableVEdit && e.Button == EditButtons && Control.ModifierKeys == EditModifierKeys
                && GraphPane.FindNearestPoint(pf, out nearestCurve, out nearestPoint) && nearestCurve != _vEditableLine)
                return true;
            // In expert mode a press that lands on the X axis starts a selection drag at that data
            // X; any other press cancels a pending drag and lets ZedGraph proceed.
            if (_isExpert) {
                RectangleF zgRect = GraphPane.Rect;
                object nearestObject;
                int nearestIndex;
                // FindNearestObject reports which pane part is under the mouse; only the X axis
                // itself starts a selection.
                if (zgRect.Contains(pf) && base.GraphPane.FindNearestObject(pf,this.CreateGraphics(), out nearestObject, out nearestIndex) && nearestObject == base.GraphPane.XAxis)
                {
                    double xat = base.GraphPane.XAxis.Scale.ReverseTransform(e.X);
                    _selectionMoveStart = xat;
                    _selectionBox.Location.X = xat;
                    _selectionBox.Location.Width = 0;
                    _selectionBox.IsVisible = true;
                    _selectionBox.ZOrder = ZOrder.E_BehindCurves;
                    if (!GraphPane.GraphObjList.Contains(_selectionBox))
                    {
                        GraphPane.GraphObjList.Add(_selectionBox);
                    }
                    Invalidate();
                    return true;
                }
                _selectionMoveStart = double.NaN;
            }

            return false;
        }

        /// <summary>
        /// Shows the box over an edge's begin-to-end span, or hides it for null. Only the box
        /// changes; the point indices from the last mouse-up stay as they were.
        /// </summary>
        internal void selectEdge(EdgeInfo edge)
        {
            if (edge != null)
            {
                _selectionBox.IsVisible = true;
                _selectionBox.ZOrder = ZOrder.E_BehindCurves;
                _selectionBox.Location.X = edge.EdgeBegin;
                _selectionBox.Location.Width = edge.EdgeEnd - edge.EdgeBegin;
                if (!GraphPane.GraphObjList.Contains(_selectionBox))
                {
                    GraphPane.GraphObjList.Add(_selectionBox);
                }
            }
            else
            {
                _selectionBox.Location.Width = 0;
                _selectionBox.IsVisible = false;
            }
            Invalidate();
        }

        /// <summary>
        /// Point editing follows the value on every call, while the bounds and colours change only
        /// when expert mode actually toggles.
        /// </summary>
        public void expertChanged(bool value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Act<bool>(expertChanged), value);
                return;
            }
            IsEnableVEdit = value;
            if (_isExpert != value)
            {
                _isExpert = value;
                if (_currentEcho != null && _currentEcho.getSensor() != null)
                {
                    if (_isExpert)
                    {
                        // Expert mode shows the whole echo, otherwise only up to the sensor
                        // height; both cap the drawn points at 1000.
                        _echo.SetBounds(0, double.MaxValue, 1000);
                    }
                    else
                    {
                        _echo.SetBounds(0, _currentEcho.getParams().getHauteurCapteur(), 1000);
                    }
                }
                this.expertChangeColors();
            }
        }

        /// <summary>
        /// Outside expert mode the filter is a plain line and the real filter and calculated echo
        /// curves are hidden; in expert mode the filter becomes orange with a solid fill.
        /// </summary>
        private void expertChangeColors()
        {
            if (!_isExpert)
            {
                _echoFilterLine.Symbol.Type = SymbolType.None;
                _echoFilterLine.Color = Color.FromArgb(200, Color.Firebrick);
                _echoFilterLine.Line.Fill.Type = FillType.None;
                _realEchoFilterLine.IsVisible = false;
                _realEchoFilterLine.Label.IsVisible = false;
                _calculatedEchoLine.IsVisible = false;
                _calculatedEchoLine.Label.IsVisible = false;
            }
            else
            {
                _echoFilterLine.Symbol.Type = SymbolType.None;
                _echoFilterLine.Color = Color.Orange;
                _echoFilterLine.Line.Fill.Color = Color.FromArgb(100, Color.Orange);
                _echoFilterLine.Line.Fill.Type = FillType.Solid;
            }
            Invalidate();
        }
    }
}

/*
 * Plots time series measurements on a ZedGraph chart and keeps the chart's axes, legend,
 * statistics and tooltips in step with them. addMeasures reads a data provider's measurements;
 * AddLine turns them into OA-date and value arrays, getPresentation picks a style and colour per
 * unit string, and CreateLine builds the curve through UpdateCurvePresentation and places it on
 * the axis that getAxis gives for that unit. AddAreas draws boolean periods as boxes, tracked per
 * provider in _objects together with a legend item in _objectsLegends. Every series widens the
 * shared _minXValue/_maxXValue range that setXScale uses. Zoom and axis changes run
 * OnBoundsChange, which picks tick units and rebuilds the per-curve statistics that the legend
 * tooltip reads. Legend clicks toggle curves through _userHiddenCurves, and ChangeDataVisibility
 * respects that set when it shows curves again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net.Mime;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.welrilio.view.Forms.Controls;
using com.zalrenex.units;
using ZedGraph;
using GraphPane = ZedGraph.GraphPane;
using Label = ZedGraph.Label;
using TextBox = System.Windows.Forms.TextBox;
using Control = System.Windows.Forms.Control;
using Point = System.Drawing.Point;

// ReSharper disable InconsistentNaming

namespace com.zalrenex.welrilio.view
{
    public partial class VMeasuresGraph : ZedGraphControl, IVMeasuresGraph
    {
        /// <summary>
        /// Orders curves by where their provider stands in a reference array, for updateOrder to
        /// sort CurveList in place. A provider is matched first by reference, then by its
        /// "device~probe" key.
        /// </summary>
        public class CurveListSorter : IComparer<CurveItem>
        {
            /// <summary>
            /// The array is kept as given, so later changes to it change the order this sorter
            /// produces.
            /// </summary>
            protected IOneDataProvider[] _refList;

            public CurveListSorter(IOneDataProvider[] refList)
            {
                _refList = refList;
            }

            /// <summary>
            /// Both Tags are cast to IOneDataProvider, so every curve in the sorted list must carry
            /// a provider as its Tag.
            /// </summary>
            public int Compare(CurveItem x, CurveItem y)
            {
                IOneDataProvider dcx = (IOneDataProvider) x.Tag;
                IOneDataProvider dcy = (IOneDataProvider) y.Tag;

                string dcxn = dcx.getDevice() + "~" + dcx.getDataTypeProbe();
                string dcyn = dcy.getDevice() + "~" + dcy.getDataTypeProbe();
                // Curves that share device and probe compare as equal whatever their position in
                // the reference list.
                if (dcxn == dcyn)
                    return 0;

                // Array.IndexOf matches by reference; when a provider is an equal but different
                // instance, the loop below falls back to matching on the same "device~probe" key
                // used above.
                int indexx = Array.IndexOf(_refList, dcx);
                int indexy = Array.IndexOf(_refList, dcy);

                // The scan stops filling an index once one is found, so the first listed entry
                // with a matching key wins.
                for (int i = 0; i < _refList.Length; ++i)
                {
                    string dcn = _refList[i].getDevice() + "~" + _refList[i].getDataTypeProbe();
                    if (indexx < 0 && dcn.Equals(dcxn))
                        indexx = i;
                    if (indexy < 0 && dcn.Equals(dcyn))
                        indexy = i;
                }

                // Curves whose provider is not in the reference list sort before the listed ones.
                // Two unlisted curves compare as -1 in both directions, so their relative order is
                // not stable.
                if (indexx < 0)
                    return -1;
                if (indexy < 0)
                    return 1;

                // Example: x at index 3 and y at index 1 give 2, so x sorts after y.
                return indexx - indexy;
            }
        }

        public partial class PointCompareX : IComparer<PointPair>
        {
            public PointCompareX()
            {
            }

            public int Compare(PointPair x, PointPair y)
            {
                // Points are ordered by their X value (an OA date) only.
                return x.X.CompareTo(y.X);
            }
        }



        /// <summary>
        /// Read-only indexed view over a curve's IPointList, so the binary search helper can run
        /// over the points without copying them.
        /// </summary>
        public class PointPairListProxy : ReadArrayProxy<PointPair>
        {
            private IPointList _pl;

            /// <summary>
            /// The list is wrapped, not copied, so reads through the proxy always see its current
            /// contents.
            /// </summary>
            public PointPairListProxy(IPointList pl)
            {
                _pl = pl;
            }

            public override PointPair this[int index]
            {
                get { return _pl[index]; }
            }

            public override int Count
            {
                get { return _pl.Count; }
            }
        }

        /// <summary>
        /// One stateless instance is shared by every search.
        /// </summary>
        protected static PointCompareX XComparer = new PointCompareX();

        public bool _addSensorNameToDataProviderLabel;
        
        
        /// <summary>
        /// Point lists of the curves AddLine built. hasValues reports whether any remain, and
        /// RemoveMeasures and RemoveAllDatas prune the list.
        /// </summary>
        private List<IntelligentFilteredPointList> _values = new List<IntelligentFilteredPointList>();
        /// <summary>
        /// Curves built for providers, each tagged with its provider. findCurveExact,
        /// OnBoundsChange and ChangeDataVisibility walk this list rather than CurveList, so the
        /// legend items that AddAreas adds are not in it.
        /// </summary>
        private List<CurveItem> _lines = new List<CurveItem>();
        /// <summary>
        /// Boxes drawn by AddAreas, per provider. RemoveMeasures, ChangeDataVisibility and the
        /// highlight methods find them here.
        /// </summary>
        private Dictionary<IOneDataProvider, List<BoxObj>> _objects = new Dictionary<IOneDataProvider, List<BoxObj>>();
        /// <summary>
        /// The legend curve AddAreas created for each provider's boxes. Its Label links a legend
        /// click back to the boxes, and its Color is what SetBoxColor restores.
        /// </summary>
        private Dictionary<IOneDataProvider, LineItem> _objectsLegends = new Dictionary<IOneDataProvider, LineItem>();
        // curves the user hid by a click on their legend entry
        private HashSet<Label> _userHiddenCurves = new HashSet<Label>();

        /// <summary>
        /// Raised by OnLegendClick after a curve's visibility has been toggled. The bool that
        /// handlers return is not read there.
        /// </summary>
        public delegate bool UserChangeVisibilityHandler(ZedGraphControl sender, Label label, bool newState);
        public event UserChangeVisibilityHandler UserChangeVisibility;

        /// <summary>
        /// Legend tooltip. Its Tag holds the legend index the text was built for, or null when
        /// nothing is showing.
        /// </summary>
        private ToolTip _toolTipLabel = new ToolTip();

        /// <summary>
        /// Pane width recorded in addMeasures each time a series is added.
        /// </summary>
        private int _savedGraphPaneWidth;

        /// <summary>
        /// State for XAxisOnScaleFormatEvent. The starting value 100 means the first call (index 0)
        /// is treated as the start of a new labelling pass.
        /// </summary>
        protected int lastXaxisScaleFormatEventIndex = 100;
        /// <summary>
        /// Date of the previously labelled tick. MinValue stands for "no previous tick in this
        /// pass".
        /// </summary>
        protected DateTime lastXaxisScaleFormatEventDate = DateTime.MinValue;

        /// <summary>
        /// Statistics for the visible X range, keyed by the curve's Label object. OnBoundsChange
        /// clears and rebuilds them; the legend tooltip reads them.
        /// </summary>
        private Dictionary<Label, Stats> _linesExtraInfo = new Dictionary<Label, Stats>();
        
        /// <summary>
        /// Unused by the shown code.
        /// </summary>
        private int[] _majorSteps = new int[] {50, 100, 200};

        /// <summary>
        /// Lowest and highest Y value per unit string, in user units, widened by each AddLine. A
        /// series with no usable point stores Double.MaxValue and Double.MinValue.
        /// </summary>
        private Dictionary<string, double> _minValues = new Dictionary<string, double>();
        private Dictionary<string, double> _maxValues = new Dictionary<string, double>();

        /// <summary>
        /// The float extremes act as "no data yet" sentinels: the first real OA date seen replaces
        /// each one. RemoveAllDatas restores the same values.
        /// </summary>
        private double _minXValue = float.MaxValue;
        private double _maxXValue = float.MinValue;
 
        /// <summary>
        /// How many times getColor has seen each base colour; the count drives the shift applied on
        /// the next request.
        /// </summary>
        protected Dictionary<Color, int> colorList = new Dictionary<Color, int>();


        /// <summary>
        /// Presentations keyed by the unit string from UnitHelper.getUnitString, so all providers
        /// with the same unit string share one style and colour.
        /// </summary>
        private Dictionary<string, DataProviderPresentation> _presentations = new Dictionary<string, DataProviderPresentation>();

        /// <summary>
        /// Symbol picked for each line whose config asks for an automatic (ALEA) symbol, so a line
        /// keeps its symbol between updates.
        /// </summary>
        protected Dictionary<LineItem, SymbolType> _autoSymbols = new Dictionary<LineItem, SymbolType>();

        /// <summary>
        /// Rotation of eight symbols handed out in turn by translateSymbol.
        /// </summary>
        protected SymbolType[] usedSymbols = 
            new SymbolType[] { SymbolType.Square, SymbolType.Diamond, SymbolType.Triangle, SymbolType.Circle,
                                            SymbolType.XCross, SymbolType.Plus, SymbolType.Star,
                                            SymbolType.TriangleDown };
        
        /// <summary>
        /// Index in usedSymbols of the next automatic symbol.
        /// </summary>
        protected int nAutoSymbols;

        /// <summary>
        /// Set by setParent.
        /// </summary>
        private VSensorMeasures _parent;

        /// <summary>
        /// Sets fixed starting scales for the primary Y axis (0 to 270) and Y2 axis (-30 to 80), a
        /// date X axis, and wires the mouse, zoom, axis and tooltip handlers.
        /// </summary>
        public VMeasuresGraph()
        {
            PointDateFormat = "G";
            GraphPane.IsFontsScaled = false; // Disable automatically font scaling. Manual control
          
            GraphPane.Margin.All = 3;
            GraphPane.TitleGap = 0;

            GraphPane.Title.IsVisible = false;
            GraphPane.Title.Text = "";

            GraphPane.YAxis.Title.IsVisible = false;
            GraphPane.YAxis.Title.Text = TranslationManager.Default.t("VMeasuresGraph_YAxis_Title");
            // Starting values only: convertVisibleAxis recomputes the steps, and addMeasures
            // resets the Y axes to autoscale once data arrives.
            GraphPane.YAxis.Scale.Min = 0;
            GraphPane.YAxis.Scale.Max = 270;
            GraphPane.YAxis.Scale.MajorStep = 10;
            GraphPane.YAxis.Scale.MinorStep = 5;
            GraphPane.YAxis.MajorGrid.IsVisible = true;
            GraphPane.YAxis.MinorGrid.IsVisible = true;
            GraphPane.YAxis.MinorGrid.DashOff = 0;
            GraphPane.YAxis.MinorGrid.PenWidth = 1;
            GraphPane.YAxis.MinorGrid.Color = Color.FromArgb(230,230,230);
            GraphPane.YAxis.ScaleFormatEvent += YAxisOnScaleFormatEvent;
            
            GraphPane.Y2Axis.Title.IsVisible = false;
            GraphPane.Y2Axis.Title.Text = TranslationManager.Default.t("VMeasuresGraph_Y2Axis_Title");
            GraphPane.Y2Axis.Scale.Min = -30;
            GraphPane.Y2Axis.Scale.Max = 80;
            GraphPane.Y2Axis.Scale.MajorStep = 10;
            GraphPane.Y2Axis.Scale.MinorStep = 5;
            GraphPane.Y2Axis.MajorGrid.IsVisible = false;
            GraphPane.Y2Axis.MinorGrid.IsVisible = false;
            GraphPane.Y2Axis.ScaleFormatEvent += Y2AxisOnScaleFormatEvent;
            
            GraphPane.XAxis.Title.IsVisible = false;
            GraphPane.XAxis.Title.Text = TranslationManager.Default.t("VMeasuresGraph_XAxis_Title");
            GraphPane.XAxis.Type = AxisType.Date;
            // Both ends start at the current time, an empty range until setXScale sets the real
            // span from the data.
            GraphPane.XAxis.Scale.Min = DateTime.Now.ToOADate();
            GraphPane.XAxis.Scale.Max = DateTime.Now.ToOADate();
            GraphPane.XAxis.Scale.MajorUnit = DateUnit.Month;
            GraphPane.XAxis.Scale.MinorUnit = DateUnit.Day;
            GraphPane.XAxis.Scale.MajorStep = 1;
            GraphPane.XAxis.Scale.MinorStep = 1;
            GraphPane.XAxis.MajorGrid.IsVisible = true;
            GraphPane.XAxis.MinorGrid.IsVisible = true;
            GraphPane.XAxis.MinorGrid.DashOff = 0;
            GraphPane.XAxis.MinorGrid.PenWidth = 1;
            GraphPane.XAxis.MinorGrid.Color = Color.FromArgb(230,230,230);
            GraphPane.XAxis.ScaleFormatEvent += XAxisOnScaleFormatEvent;


            // Mouse-up handles double-click halving of a Y axis; mouse-down opens the axis dialog
            // on a double click.
            MouseUpEvent += VMeasuresGraphMouseUpEvent;
            MouseDownEvent += VMeasuresGraphMouseDownEvent;
            // Any axis rescale, like a zoom, rebuilds tick units and statistics through
            // OnBoundsChange.
            GraphPane.AxisChangeEvent += GraphPaneOnAxisChangeEvent;

            ZoomEvent += VMeasuresGraphOnZoomEvent;

            // The control listens to its own event so that area boxes follow their legend entry
            // when it is clicked.
            UserChangeVisibility += OnUserChangeVisibility;
            // Legend clicks come from the WinForms MouseClick event, separate from ZedGraph's
            // mouse events.
            MouseClick += OnLegendClick;

            MouseMoveEvent += VMeasuresGraphOnMouseMoveEvent;
            
            this.CursorValueEvent += OnCursorValueEvent;

            PointValueEvent += VMeasuresGraphOnPointValueEvent;
            // Turns on the point tooltip whose text VMeasuresGraphOnPointValueEvent builds.
            IsShowPointValues = true;
            
            
            // Computes the pane's scale factor once the fixed font setting above is in place.
            GraphPane.CalcScaleFactor();
        }

        /// <summary>
        /// Shows statistics for the legend entry under the pointer. It returns true while the
        /// pointer is on an entry, telling ZedGraph the move was handled; otherwise it returns
        /// false.
        /// </summary>
        private bool VMeasuresGraphOnMouseMoveEvent(ZedGraphControl sender, MouseEventArgs e)
        {
            try {
                
                // The pane, then the legend entry, are found at the pointer position; the index is
                // checked against CurveList before use.
                GraphPane pane = this.MasterPane.FindPane(e.Location);
                if (pane != null &&
                    pane.Legend.FindPoint(e.Location, pane, pane.CalcScaleFactor(), out int index) &&
                    index >= 0 && index < pane.CurveList.Count) {
                    CurveItem nearestCurve = pane.CurveList[index];
                    // The tooltip Tag holds the legend index it was built for. Hovering over the
                    // same entry again returns early, so the statistics are not rebuilt on every
                    // mouse move.
                    if (index.Equals(_toolTipLabel.Tag)) {
                        //the ToolTip is already set for this index, so do nothing
                        return true;
                    }

                    string ttext = "";
                    // Stats are keyed by the curve's Label object and are rebuilt by
                    // OnBoundsChange. A curve without an entry, such as one whose line is hidden,
                    // shows a count of zero.
                    if (_linesExtraInfo.TryGetValue(nearestCurve.Label, out Stats stats)) {
                        // OnBoundsChange stores the first and last visible point times as a
                        // two-element DateTime array in Tag.
                        if (stats.Tag is DateTime[] minmaxTime && minmaxTime.Length == 2) {
                            ttext =
                                string.Format(
                                    TranslationManager.Default.t("VMeasureGraph_Stats_Date"),
                                    minmaxTime[0], minmaxTime[1]) +
                                "\n";
                        }

                        ttext += TranslationManager.Default.t(
                            "VMeasureGraph_Stats_Points") + " : " + stats.length() +
                                 "\n";
                        // Min, max and the other figures are shown only when at least one point
                        // lies in the visible range.
                        if (stats.length() > 0) {
                            // Each figure is followed by the value axis title, which is the unit
                            // without any "~" prefix.
                            ttext +=
                                TranslationManager.Default.t(
                                    "VMeasureGraph_Stats_Min")
                                + " : " + stats.min() + " " + nearestCurve.ValueAxis(pane).Title.Text + "\n" +

                                TranslationManager.Default.t(
                                    "VMeasureGraph_Stats_Max") + " : " + stats.max() +
                                " " + nearestCurve.ValueAxis(pane).Title.Text + "\n" +

                                TranslationManager.Default.t(
                                    "VMeasureGraph_Stats_Amplitude") + " : " +
                                $"{stats.amplitude():0.###}" + " " + nearestCurve.ValueAxis(pane).Title.Text + "\n" +

                                TranslationManager.Default.t(
                                    "VMeasureGraph_Stats_Mean") +
                                " : " + $"{stats.mean():0.###}" + " " + nearestCurve.ValueAxis(pane).Title.Text + "\n";
                            // Variance, standard deviation and standard error are listed only in
                            // expert mode.
                            if (ControllerServices.getInstance().getApplication().isExpert()) {
                                ttext +=
                                    TranslationManager.Default.t(
                                        "VMeasureGraph_Stats_Variance") +
                                    " : " + $"{stats.variance():0.###}" + " " +
                                    nearestCurve.ValueAxis(pane).Title.Text + "\n" +

                                    TranslationManager.Default.t(
                                        "VMeasureGraph_Stats_StdDeviation")
                                    + " : " + $"{stats.standardDeviation():0.###} " +
                                    nearestCurve.ValueAxis(pane).Title.Text + "\n" +


                                    TranslationManager.Default.t(
                                        "VMeasureGraph_Stats_StdError")
                                    + " : " + $"{stats.standardError():0.###} " +
                                    nearestCurve.ValueAxis(pane).Title.Text + "\n";
                            }
                        }
                    }
                    else {
                        ttext = TranslationManager.Default.t(
                            "VMeasureGraph_Stats_Points") + " : " + 0 + "\n";
                    }

                    // The tooltip is placed at the pointer, in this control's coordinates.
                    _toolTipLabel.Show(ttext, this, e.Location);
                    _toolTipLabel.Tag = index;
                    return true;
                }
                else {
                    // Leaving the legend hides the tooltip only if one is showing. Clearing Tag
                    // lets the same entry show its tooltip again the next time it is hovered.
                    if (_toolTipLabel.Tag != null) {
                        _toolTipLabel.Hide(this);
                    }

                    _toolTipLabel.Tag = null;
                }

            
            } catch (Exception x) { Trace.TraceWarning("Error on VMeasureGraph MouseMove : {0}\n{1}", x.Message, x.StackTrace); }

            // Reached when the pointer is off the legend, or after a caught error; false lets
            // ZedGraph carry on with its own handling.
            return false;
        }

        /// <summary>
        /// Text for ZedGraph's cursor tooltip: the date under the pointer and the value it maps to.
        /// </summary>
        private string OnCursorValueEvent(ZedGraphControl sender, GraphPane pane, Point mousePt)
        {
            PointF mouseCoord = mousePt;

            // Converts pixel coordinates to scale values. On the date axis, x is an OA date, so it
            // can be shown as a date with the value to two decimals.
            pane.ReverseTransform(mouseCoord, out var x, out var y);

            // FromOADate throws for values outside the OA date range.
            DateTime datev = DateTime.FromOADate(x);
            return datev.ToString("G") + "\n " + y.ToString("f2");
        }

        /// <summary>
        /// iPt indexes the curve's point list, as ZedGraph passes it.
        /// </summary>
        private string VMeasuresGraphOnPointValueEvent(ZedGraphControl sender, GraphPane pane, CurveItem curve, int iPt)
        {
            // The point under the mouse: its curve, its date (x is an OA date) and its value with
            // the unit shown on its axis.
            PointPair pt = curve[iPt];
            return curve.Label.Text + "\n" + DateTime.FromOADate(pt.X).ToString("G") + "\n " + pt.Y.ToString("f2") + " " + curve.ValueAxis(pane).Title.Text;
        }

        /// <summary>
        /// Formats each X tick label, choosing how much of the date to print from the current major
        /// unit and from the previous tick's date.
        /// </summary>
        string XAxisOnScaleFormatEvent(GraphPane pane, Axis axis, double val, int index)
        {
            // ZedGraph formats the tick labels in ascending index order on each pass, so an index
            // lower than the previous one means a new pass has started; resetting the remembered
            // date makes the first label of the pass show the full date again.
            if (index < lastXaxisScaleFormatEventIndex)
            {
                lastXaxisScaleFormatEventDate = DateTime.MinValue;
            }
            
            string str = "";
            
            // OLE Automation dates are only valid from -657435 to 2958466 exclusive;
            // DateTime.FromOADate throws outside that range, so values at or past either end are
            // pulled one day inside it before converting.
            if (val <= -657435)
            {
                val = -657434;
            }

            if (val >= 2958466)
            {
                val = 2958465;
            }

            DateTime date = DateTime.FromOADate(val);

            // FromOADate throws if the axis minimum lies outside the OA range.
            DateTime mindt = DateTime.FromOADate(GraphPane.XAxis.Scale.Min);
            XDate xdt = new XDate(GraphPane.XAxis.Scale.Min);

            // xdt is advanced by one major step here, but the result is not used by the label
            // formatting that follows.
            double i = GraphPane.XAxis.Scale.MajorStep;
            switch (GraphPane.XAxis.Scale.MajorUnit)
            {
                case DateUnit.Year:
                    xdt.AddYears(i);
                    break;
                case DateUnit.Month:
                    xdt.AddMonths(i);
                    break;
                case DateUnit.Day:
                    xdt.AddDays(i);
                    break;
                case DateUnit.Hour:
                    xdt.AddHours(i);
                    break;
                case DateUnit.Minute:
                    xdt.AddMinutes(i);
                    break;
                case DateUnit.Second:
                    xdt.AddSeconds(i);
                    break;
                case DateUnit.Millisecond:
                    xdt.AddMilliseconds(i);
                    break;
                default:
                    xdt.AddYears(i);
                    break;
            }

            // Stored so the next call can tell whether a new labelling pass has begun.
            lastXaxisScaleFormatEventIndex = index;
            string t;

            // Example with MajorUnit Day: ticks on the 30th and 31st of one month and the 1st of
            // the next print the full date on the first tick, "dd/MM" on the 31st, and the full
            // date again on the 1st.
            if (GraphPane.XAxis.Scale.MajorUnit == DateUnit.Year) {
                t = date.ToString("yyyy");
            }
            else if (this.GraphPane.XAxis.Scale.MajorUnit == DateUnit.Month)
                t = date.ToString("MM/yyyy");
            else if (this.GraphPane.XAxis.Scale.MajorUnit == DateUnit.Day) {
                // The full date is printed only on the first tick or when the month or year
                // changes; the other ticks show only day and month. This relies on
                // lastXaxisScaleFormatEventDate holding the previous tick of the same pass.
                if (index == 0 || this.lastXaxisScaleFormatEventDate.Year != date.Year ||
                    this.lastXaxisScaleFormatEventDate.Month != date.Month)
                {
                    t = date.ToShortDateString();
                }
                else
                    t = date.ToString("dd/MM");
            }
            else if (GraphPane.XAxis.Scale.MajorUnit == DateUnit.Hour) {
                // Hour ticks: the date and time on the first tick of a pass or on a new day,
                // otherwise the short time only.
                if (index == 0 || this.lastXaxisScaleFormatEventDate.Year != date.Year ||
                    this.lastXaxisScaleFormatEventDate.Month != date.Month || this.lastXaxisScaleFormatEventDate.Day != date.Day)
                {
                    t = date.ToShortDateString() + "\n" + date.ToShortTimeString();
                }
                else
                    t = date.ToShortTimeString();
            }
            else {
                // Minute and finer units: the long time, prefixed with the date on the first tick
                // of a pass or when the day changes.
                str = "";
                if (index == 0 || this.lastXaxisScaleFormatEventDate.Year != date.Year ||
                    this.lastXaxisScaleFormatEventDate.Month != date.Month ||
                    this.lastXaxisScaleFormatEventDate.Day != date.Day)
                {
                    str = date.ToShortDateString() + "\n";
                }

                t = str + date.ToLongTimeString();
            }

            // Remembered so that the next tick can tell whether the day, month or year has changed
            // since this one.
            lastXaxisScaleFormatEventDate = date;
            return t;
        }


        /// <summary>
        /// A click on a legend entry hides its curve, or shows it again; the UserChangeVisibility
        /// listeners are told once it is done.
        /// </summary>
        void OnLegendClick(object sender, MouseEventArgs e)
        {
            // Only a left click on a legend entry with a valid curve index is handled; anything
            // else returns at once.
            int index;
            if (e.Button != MouseButtons.Left || !GraphPane.Legend.FindPoint(e.Location, GraphPane, GraphPane.CalcScaleFactor(), out index)
                || index < 0 || index >= GraphPane.CurveList.Count)
                return;
            CurveItem ci = GraphPane.CurveList[index];
            // Remove returns true when the label was in the hidden set, so one call both tests and
            // clears it: a hidden curve becomes visible, and a visible one is added to the set and
            // hidden.
            bool visible = _userHiddenCurves.Remove(ci.Label);
            if (!visible)
                _userHiddenCurves.Add(ci.Label);
            ci.IsVisible = visible;
            if (UserChangeVisibility != null)
                UserChangeVisibility(this, ci.Label, visible);
            // Redraws the control with the new visibility.
            Invalidate();
        }

        /// <summary>
        /// Matches the clicked label against the AddAreas legend items and shows or hides that
        /// provider's boxes. Labels of ordinary curves match none, so nothing happens for them.
        /// </summary>
        bool OnUserChangeVisibility(ZedGraphControl sender, Label line, bool visible)
        {
            IOneDataProvider odp = null;
            foreach (KeyValuePair<IOneDataProvider, LineItem> kvp in _objectsLegends)
            {
                if (kvp.Value.Label == line)
                {
                    odp = kvp.Key;
                    break;
                }
            }

            // A provider with a legend item but no boxes leaves objs null and the loop is skipped.
            List<BoxObj> objs = null;
            if (odp != null && _objects.TryGetValue(odp, out objs))
            {
                foreach (BoxObj o in objs)
                {
                    o.IsVisible = visible;
                }

            }
            return false;
        }

        /// <summary>
        /// Tick values print with default formatting in the current culture.
        /// </summary>
        private string YAxisOnScaleFormatEvent(GraphPane pane, Axis axis, double val, int index)
        {
            return val.ToString();
        }

        private string Y2AxisOnScaleFormatEvent(GraphPane pane, Axis axis, double val, int index)
        {
            return val.ToString();
        }

        /// <summary>
        /// A zoom changes the visible range, so ticks and statistics are recomputed.
        /// </summary>
        void VMeasuresGraphOnZoomEvent(ZedGraphControl sender, ZoomState oldState, ZoomState newState)
        {
            this.OnBoundsChange();
        }

        /// <summary>
        /// Runs after a zoom or an axis change. It rescales the Y-axis steps, chooses date units
        /// for the X axis from the visible span, then recomputes per-curve statistics over that
        /// span.
        /// </summary>
        public void OnBoundsChange()
        {
            // Y steps are recomputed first from the current chart height and axis ranges.
            convertVisibleAxis();
            double width = GraphPane.Chart.Rect.Width;
            double min = GraphPane.XAxis.Scale.Min;
            double max = GraphPane.XAxis.Scale.Max;
            // The visible span as a TimeSpan, used to pick the X tick units below.
            TimeSpan diffd = DateTime.FromOADate(max) - DateTime.FromOADate(min);

            GraphPane.XAxis.MinorGrid.IsVisible = true;
            // Both steps are reset to 1 first, so each band below only needs to set the steps that
            // differ from 1.
            GraphPane.XAxis.Scale.MajorStep = 1;
            GraphPane.XAxis.Scale.MinorStep = 1;
            // The thresholds go from finest to coarsest: for example, a 2-day span falls in the "<
            // 3 days" band, giving hourly major ticks and a minor tick every 30 minutes.
            if (diffd.TotalMinutes < 40) {
                // Under 40 minutes: a major tick each minute, a minor tick every 30 seconds.
                GraphPane.XAxis.Scale.MajorUnit = DateUnit.Minute;
                GraphPane.XAxis.Scale.MinorUnit = DateUnit.Second;
                GraphPane.XAxis.Scale.MinorStep = 30;
            }
            else if (diffd.TotalMinutes < 2 * 60) {
                // From 40 minutes to 2 hours: major ticks every 10 minutes, minor ticks each
                // minute.
                GraphPane.XAxis.Scale.MajorUnit = DateUnit.Minute;
                GraphPane.XAxis.Scale.MajorStep = 10;
                GraphPane.XAxis.Scale.MinorUnit = DateUnit.Minute;
            }
            else if (diffd.TotalDays < 1) {
                // From 2 hours to 1 day: hourly major ticks, minor ticks every 10 minutes.
                GraphPane.XAxis.Scale.MajorUnit = DateUnit.Hour;
                GraphPane.XAxis.Scale.MinorUnit = DateUnit.Minute;
                GraphPane.XAxis.Scale.MinorStep = 10;
            }
            else if (diffd.TotalDays < 3) {
                // From 1 to 3 days: hourly major ticks, minor ticks every 30 minutes.
                GraphPane.XAxis.Scale.MajorUnit = DateUnit.Hour;
                GraphPane.XAxis.Scale.MinorUnit = DateUnit.Minute;
                GraphPane.XAxis.Scale.MinorStep = 30;
            }
            else if (diffd.TotalDays < 10) {
                // From 3 to 10 days: daily major ticks, hourly minor ticks.
                GraphPane.XAxis.Scale.MajorUnit = DateUnit.Day;
                GraphPane.XAxis.Scale.MinorUnit = DateUnit.Hour;
            }
            else if (diffd.TotalDays < 50) {
                // From 10 to 50 days: daily major ticks, minor ticks every 12 hours.
                GraphPane.XAxis.Scale.MajorUnit = DateUnit.Day;
                GraphPane.XAxis.Scale.MinorUnit = DateUnit.Hour;
                GraphPane.XAxis.Scale.MinorStep = 12;
            }
            else if (diffd.TotalDays < 300) {
                // From 50 to 300 days: monthly major ticks, weekly minor ticks.
                GraphPane.XAxis.Scale.MajorUnit = DateUnit.Month;
                GraphPane.XAxis.Scale.MinorUnit = DateUnit.Day;
                GraphPane.XAxis.Scale.MinorStep = 7;
            }
            else if (diffd.TotalDays < 800) {
                // From 300 to 800 days: a major and a minor tick each month.
                GraphPane.XAxis.Scale.MajorUnit = DateUnit.Month;
                GraphPane.XAxis.MinorGrid.IsVisible = true;
                GraphPane.XAxis.Scale.MinorUnit = DateUnit.Month;
                GraphPane.XAxis.Scale.MinorStep = 1;
            }
            else {
                // Spans of 800 days and more are labelled by year.
                GraphPane.XAxis.Scale.MajorUnit = DateUnit.Year;
                // Past six years the minor ticks become yearly; otherwise they stay monthly.
                GraphPane.XAxis.Scale.MinorUnit = (diffd.TotalDays > 6 * 365) ? DateUnit.Year : DateUnit.Month;
                GraphPane.XAxis.Scale.MinorStep = 1;
            }

            // Statistics are rebuilt from nothing for the new range, so no figure from an earlier
            // range survives.
            _linesExtraInfo.Clear();

            for (int i = 0; i < _lines.Count; i++)
            {
                // Only LineItems with a visible line and a provider tag get statistics.
                // Points-style curves hide their line, and bars and sticks are not LineItems, so
                // their tooltip shows a count of zero.
                if (_lines[i] is LineItem && ((LineItem) _lines[i]).Line.IsVisible && _lines[i].Tag is IOneDataProvider)
                {
                    IOneDataProvider dp = (IOneDataProvider) _lines[i].Tag;
                    // The proxy lets the binary search read the curve's points in place.
                    PointPairListProxy ppl = new PointPairListProxy(_lines[i].Points);
                    if (ppl.Count == 0)
                        continue;
                    // istart and iend bracket the visible X range. A negative result means no
                    // match, so the range falls back to the start or the end of the series.
                    int istart = ArrayUtilities.BinarySearchGL<PointPair>(ppl, 
                        new PointPair(min, 0), true, XComparer);
                    int iend = ArrayUtilities.BinarySearchGL<PointPair>(ppl,
                        new PointPair(max, 0), false, XComparer);
                    if (istart < 0)
                        istart = 0;
                    if (iend < 0)
                        iend = ppl.Count - 1;
                    
                    // Symbols appear only when 300 or fewer points are visible, and are removed
                    // above that count. For example, a range of 250 points restores the configured
                    // symbol, while 400 points clears it.
                    if (iend - istart <= 300 && ((LineItem) _lines[i]).Symbol.Type == SymbolType.None)
                    {
                        SymbolType st = SymbolType.Default;
                        // The cast to DataProviderGraphLine holds because only curves with a
                        // visible line get here. Without a stored presentation, SymbolType.Default
                        // is used.
                        if (_presentations.TryGetValue(dp.getDataTypeProbe().ToString(), out DataProviderPresentation dpp))
                        {
                            st = translateSymbol(((DataProviderGraphLine)dpp.GraphConfig).SymbolType, (LineItem) _lines[i]);
                        }
                        ((LineItem) _lines[i]).Symbol.Type = st;
                    }
                    else if (iend - istart > 300 && ((LineItem) _lines[i]).Symbol.Type != SymbolType.None && 
                             ((LineItem) _lines[i]).Line.IsVisible)
                    {
                        ((LineItem) _lines[i]).Symbol.Type = SymbolType.None;
                    }

                    // The Label object, not its text, is the key, so two curves with the same text
                    // still get separate entries.
                    Label ttl = _lines[i].Label;
                    if (!_linesExtraInfo.TryGetValue(ttl, out Stats stats))
                    {
                        _linesExtraInfo[ttl] = stats = new Stats();
                    }

                    // iend is excluded here, but its X is still used as the end time of the range
                    // below.
                    for (int s = istart; s < ppl.Count && s < iend; ++s)
                    {
                        // Every Y value in the bracket is pushed into the running statistics.
                        stats.push(ppl[s].Y);
                    }

                    // Several curves can share a Label, so the time range is widened to cover all
                    // of them rather than replaced.
                    DateTime[] minmaxTime = new DateTime[2] {DateTime.FromOADate(ppl[istart].X), DateTime.FromOADate(ppl[iend].X)};
                    if (stats.Tag is DateTime[])
                    {
                        DateTime[] already = (stats.Tag ) as DateTime[];
                        if (already != null && already.Length == 2)
                        {
                            if (minmaxTime[0] < already[0])
                                already[0] = minmaxTime[0];
                            if (minmaxTime[1] > already[1])
                                already[1] = minmaxTime[1];
                        }
                    }
                    else 
                    {
                        stats.Tag = minmaxTime;
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the user's view configuration for each changed provider and applies it to the
        /// matching curve. It redraws once at the end if any curve changed.
        /// </summary>
        public void updatePresentation(List<IOneDataProvider> presChanged)
        {
            // Marshals the call to the UI thread, because ZedGraph objects and the control are
            // owned by that thread.
            if (this.InvokeRequired)
            {
                // Invoke blocks until the UI thread has run the call.
                this.Invoke(new Act<List<IOneDataProvider>>(updatePresentation), presChanged);
                return;
            }
            bool invalidated = false;
            foreach (IOneDataProvider val in presChanged)
            {
                try
                {
                    // The lookup matches by device and probe, so an equal but different provider
                    // instance still finds its curve.
                    CurveItem ci = findCurve(val);
                    if (ci != null)
                    {
                        // The unit helper's user configuration replaces the cached presentation.
                        // If that configuration is null, null is stored, and
                        // UpdateCurvePresentation then falls back to getPresentation, which builds
                        // a fresh default.
                        var pres = UnitHelper.get(UnitHelper.getUnitString(val), false).getUserViewConfig() as DataProviderPresentation;
                        _presentations[UnitHelper.getUnitString(val)] = pres;
                        // A presentation passed explicitly sets firstTime to false inside
                        // UpdateCurvePresentation, so its stored colour is used as it is, without
                        // shifting.
                        invalidated |= UpdateCurvePresentation(ci, null, null, pres);
                    }
                }
                catch (Exception e)
                {
                    // A failure on one provider is logged, and the others are still processed.
                    Trace.TraceWarning("AddToGraph Error : " + e.Message + "\n" + e.StackTrace);
                }
            }
            // The control is redrawn only when at least one curve actually changed.
            if(invalidated)
            {
                // Refresh repaints at once instead of waiting for the next paint message.
                this.Invalidate();
                this.Refresh();
            }
        }

        /// <summary>
        /// Builds or updates a curve from a presentation. If the configured style needs a different
        /// curve type (line, bar or stick), a new item replaces the old one at the same position in
        /// CurveList and takes over its Y axis. Returns true when a redraw is needed.
        /// </summary>
        public bool UpdateCurvePresentation(CurveItem ci, IOneDataProvider odp, IPointList points, DataProviderPresentation pres)
        {
            // With no curve given, the provider's own curve is looked up by reference.
            if (ci == null && odp != null)
                ci = findCurveExact(odp, true);
            CurveItem oldCi = ci;
            bool invalidated = false;
            bool firstTime = true;
            // Missing arguments are filled from the curve: its Tag as the provider and its Points
            // as the data. This happens before the presentation check below, so that check can use
            // the provider.
            if (odp == null && ci != null && ci.Tag is IOneDataProvider)
            {
                odp = (IOneDataProvider) ci.Tag;
            }
            if (points == null && ci != null)
            {
                points = ci.Points;
            }

            if (pres == null && odp != null)
            {
                pres = getPresentation(odp, ref firstTime);
            }
            else
            {
                firstTime = false;
            }

            // If any of presentation, provider or points is still missing, nothing changes and
            // false is returned.
            if (pres != null && odp != null && points != null)
            {
                // Only a presentation created just now gets its colour shifted by getColor. This
                // keeps saved colours unchanged and stops them drifting with each call.
                if (firstTime)
                {
                    pres.Color = getColor(pres.Color);
                }

                // Points style also uses LineItem; only the line itself is hidden further down.
                if ((pres.GraphConfig is DataProviderGraphLine || pres.GraphConfig is DataProviderGraphPoints) &&
                    (ci == null || ci.GetType() != typeof(LineItem)))
                {
                    // A new item starts with no symbol; the style branches below set it.
                    ci = new LineItem(odp.getName(), points, pres.Color, SymbolType.None);
                }
                else if (pres.GraphConfig is DataProviderGraphBar && !(ci is BarItem))
                {
                    ci = new BarItem(odp.getName(), points, pres.Color);
                }
                else if (pres.GraphConfig is DataProviderGraphStick && !(ci is StickItem))
                {
                    ci = new StickItem(odp.getName(), points, pres.Color);
                }

                // Colour and points are compared against the current item, so a call with no
                // changes returns false and causes no redraw.
                if (pres.Color != ci.Color)
                {
                    ci.Color = pres.Color;
                    invalidated = true;
                }

                // Reference comparison: only a different list object replaces the points.
                if (points != ci.Points)
                {
                    ci.Points = points;
                    invalidated = true;
                }

                if (pres.GraphConfig is DataProviderGraphLine)
                {
                    DataProviderGraphLine conf = (DataProviderGraphLine) pres.GraphConfig;
                    LineItem li = (LineItem) ci;
                    // Line style draws with ZedGraph's optimised path; the Points branch turns
                    // this off.
                    li.Line.IsOptimizedDraw = true;
                    if (li.Line.Width != conf.Width)
                    {
                        li.Line.Width = (float) conf.Width;
                        // The symbol border follows the line width.
                        li.Symbol.Border.Width = li.Line.Width;
                        invalidated = true;
                    }

                    // For an ALEA config this call also assigns an automatic symbol to the line,
                    // if it has none yet.
                    SymbolType st = translateSymbol(conf.SymbolType, li);
                    // At 300 points or more, symbols are left as they are, matching the limit that
                    // OnBoundsChange applies to the visible range.
                    if (points.Count < 300)
                    {
                        // For ALEA, any symbol other than None counts as already assigned, so the
                        // symbol picked automatically stays stable between updates.
                        if ((conf.SymbolType == DataProviderGraphLine.GraphSymbolType.ALEA &&
                             li.Symbol.Type == SymbolType.None) || 
                             (conf.SymbolType != DataProviderGraphLine.GraphSymbolType.ALEA &&
                             li.Symbol.Type != st))
                        {
                            li.Symbol.Type = translateSymbol(conf.SymbolType, li);
                            invalidated = true;
                        }
                    }

                    // TranslateLineType returns true only when smoothing or step type changed.
                    invalidated |= TranslateLineType(li.Line, conf.LineType);
                    // The line may have been hidden earlier by a Points configuration, so it is
                    // shown again.
                    if (!li.Line.IsVisible)
                    {
                        li.Line.IsVisible = true;
                        invalidated = true;
                    }

                    // A fill colour turns on a solid fill under the line; no fill colour turns the
                    // fill off.
                    Color? colorFill = conf.FillColor;
                    if (colorFill != null)
                    {
                        if ((!li.Line.Fill.IsVisible) || (li.Line.Fill.Color != colorFill))
                        {
                            li.Line.Fill.Color = (Color) colorFill;
                            li.Line.Fill.Type = FillType.Solid;
                            li.Line.Fill.IsVisible = true;

                            invalidated = true;
                        }
                    }
                    else if (colorFill == null && li.Line.Fill.IsVisible)
                    {
                        li.Line.Fill.IsVisible = false;
                        invalidated = true;
                    }
                }
                else if (pres.GraphConfig is DataProviderGraphBar)
                {
                    DataProviderGraphBar conv = (DataProviderGraphBar) (pres.GraphConfig);
                    BarItem li = (BarItem) ci;
                    // The bar border follows the configured flag.
                    if (li.Bar.Border.IsVisible != conv.BorderVisible)
                    {
                        li.Bar.Border.IsVisible = conv.BorderVisible;
                        invalidated = true;
                    }

                    // A null SecondColor falls back to the main colour, so the gradient becomes
                    // flat.
                    if (li.Bar.Fill.SecondaryValueGradientColor != (conv.SecondColor ?? pres.Color))
                    {
                        li.Bar.Fill.SecondaryValueGradientColor = conv.SecondColor ?? pres.Color;
                        invalidated = true;
                    }

                    // A second colour turns on an X gradient between the two colours; without one
                    // the fill goes back to solid.
                    if (li.Bar.Fill.Type == FillType.Solid && conv.SecondColor != null)
                    {
                        li.Bar.Fill.Type = FillType.GradientByX;
                        invalidated = true;
                    }

                    if (li.Bar.Fill.Type != FillType.Solid && conv.SecondColor == null)
                    {
                        li.Bar.Fill.Type = FillType.Solid;
                        invalidated = true;
                    }
                }
                else if (pres.GraphConfig is DataProviderGraphPoints)
                {
                    // Points style: the symbols are shown and the connecting line is hidden.
                    DataProviderGraphPoints conf = (DataProviderGraphPoints) pres.GraphConfig;
                    LineItem li = (LineItem) ci;
                    if (!li.Symbol.IsVisible)
                    {
                        li.Symbol.IsVisible = true;
                        invalidated = true;
                    }

                    li.Line.IsOptimizedDraw = false;
                    if (li.Line.IsVisible)
                    {
                        li.Line.IsVisible = false;
                        invalidated = true;
                    }

                    SymbolType st = translateSymbol(conf.SymbolType, li);
                    if ((conf.SymbolType == DataProviderGraphLine.GraphSymbolType.ALEA &&
                         li.Symbol.Type == SymbolType.None) ||
                        (conf.SymbolType != DataProviderGraphLine.GraphSymbolType.ALEA &&
                         li.Symbol.Type != st))
                    {
                        li.Symbol.Type = translateSymbol(conf.SymbolType, li);
                        invalidated = true;
                    }

                    // Symbol size follows the configured size.
                    if (li.Symbol.Size != conf.Size)
                    {
                        li.Symbol.Size = (float) conf.Size;
                        invalidated = true;
                    }

                    // The fill colour is reset only when the fill is turned on or off.
                    if (li.Symbol.Fill.IsVisible != conf.Fill)
                    {
                        li.Symbol.Fill.IsVisible = conf.Fill;
                        li.Symbol.Fill.Type = FillType.Solid;
                        // The fill alpha is 80% of the line alpha; for example, 255 becomes 204.
                        li.Symbol.Fill.Color = Color.FromArgb(
                            (int) (pres.Color.A * 0.8),
                            pres.Color);
                    }
                }
                else if (pres.GraphConfig is DataProviderGraphStick)
                {
                    DataProviderGraphStick conf = (DataProviderGraphStick) pres.GraphConfig;
                    StickItem li = (StickItem) ci;
                    // Sticks always get a circle symbol at their tip, set again on every call.
                    li.Symbol.Type = SymbolType.Circle;
                    li.Symbol.IsVisible = true;
                    if (li.Line.Width != conf.Width)
                    {
                        li.Line.Width = (float) conf.Width;
                        invalidated = true;
                    }
                }

                // The new item is inserted at the old item's index before the old one is removed,
                // so the draw and legend order is kept.
                if (ci != oldCi)
                {
                    invalidated = true;
                    if (oldCi == null)
                    {
                        GraphPane.CurveList.Add(ci);
                    }
                    else
                    {
                        GraphPane.CurveList.Insert(GraphPane.CurveList.IndexOf(oldCi), ci);
                    }

                    if (oldCi != null)
                    {
                        GraphPane.CurveList.Remove(oldCi);
                        // The new item takes over the old item's axis, so it stays on the same
                        // scale.
                        ci.IsY2Axis = oldCi.IsY2Axis;
                        ci.YAxisIndex = oldCi.YAxisIndex;
                        // _lines now holds the new item, so later lookups by reference find it
                        // instead of the old one.
                        _lines.Remove(oldCi);
                    }

                    ci.Tag = odp;
                    _lines.Add(ci);
                    // A null provider name gives an empty label.
                    ci.Label.Text = odp.getName() ?? "";

                }
            }

            return invalidated;
        }

        /// <summary>
        /// Sorts CurveList into the providers' order, which sets draw and legend order, and
        /// refreshes only if the order actually changed. A null or empty array leaves the order
        /// alone.
        /// </summary>
        public void updateOrder(IOneDataProvider[] providers)
        {
            if (providers != null)
            {
                int normalCount = providers.Length;

                if (normalCount > 0 )
                {
                    // A copy of the old order, kept to compare with the sorted list.
                    CurveList oldSorted = GraphPane.CurveList.Clone();
                    ((List<CurveItem>)GraphPane.CurveList).Sort(new CurveListSorter(providers));
                    for (int i = 0; i < oldSorted.Count; ++i)
                    {
                        if (oldSorted[i] != GraphPane.CurveList[i])
                        {
                            if (this.InvokeRequired)
                            {
                                // BeginInvoke queues the refresh on the UI thread without waiting
                                // for it.
                                this.BeginInvoke(new Act(Refresh));
                            }
                            else
                            {
                                this.Refresh();
                            }

                            // One difference is enough, so the comparison stops there.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A double click on a left Y axis halves its maximum (270 becomes 135, for example) and
        /// then rescales. Y2 axes are a separate class and do not match. Returns false so ZedGraph
        /// continues.
        /// </summary>
        private bool VMeasuresGraphMouseUpEvent(ZedGraphControl sender, MouseEventArgs e)
        {
            Graphics g = CreateGraphics();
            float mouseX = e.X;
            float mouseY = e.Y;
            PointF mousePt = new PointF(mouseX, mouseY);
            bool isFound = GraphPane.FindNearestObject(mousePt, g, out var nearestObj, out var index);
            if (isFound && nearestObj is YAxis && e.Clicks >= 2)
            {
                ((YAxis)nearestObj).Scale.Max = ((YAxis)nearestObj).Scale.Max/2;
                // Recomputes the axis layout with the new maximum before the repaint.
                GraphPane.AxisChange(g);
                this.Refresh();
            }

            return false;
        }

        /// <summary>
        /// Rescales all axes on the UI thread and repaints; through AxisChangeEvent this also runs
        /// OnBoundsChange.
        /// </summary>
        public void AxisChange()
        {
            if (this.InvokeRequired)
            {
                // Invoke blocks until the UI thread has run the call.
                this.Invoke(new Act(AxisChange));
                return;
            }
            else
            {
                GraphPane.AxisChange();
            }
            this.Refresh();
        }

        /// <summary>
        /// Runs on each mouse-down but acts only on double clicks.
        /// </summary>
        private bool VMeasuresGraphMouseDownEvent(ZedGraphControl sender, MouseEventArgs e)
        {
            if (e.Clicks >= 2)
            {
                Graphics g = CreateGraphics();
                float mouseX = e.X;
                float mouseY = e.Y;
                PointF mousePt = new PointF(mouseX, mouseY);
                bool isFound = GraphPane.FindNearestObject(mousePt, g, out var nearestObj, out var index);
                if (!isFound)
                    return false;

                if (nearestObj is YAxis || nearestObj is Y2Axis)
                {
                    // A double click on a Y or Y2 axis opens the dialog for changing that axis.
                    new VMeasureGraphAxisChange().setAxis(nearestObj as Axis, this).Show();
                }
            }

            // Returns false so ZedGraph's own mouse-down handling still runs.
            return false;
        }
        
        /// <summary>
        /// Any rescale of the pane's axes recomputes ticks and statistics.
        /// </summary>
        private void GraphPaneOnAxisChangeEvent(GraphPane pane)
        {
            OnBoundsChange();
        }


        /// <summary>
        /// Applies the tick-step rule to every left and every right axis in turn.
        /// </summary>
        private void convertVisibleAxis()
        {
            foreach (YAxis axis in GraphPane.YAxisList)
            {
                convertVisibleAxis(axis);
            }

            foreach (Y2Axis axis in GraphPane.Y2AxisList)
            {
                convertVisibleAxis(axis);
            }
        }

        /// <summary>
        /// Picks round tick steps so that there is about one major tick per 25 pixels of chart
        /// height.
        /// </summary>
        private void convertVisibleAxis(Axis axis)
        {
            // Hidden axes keep their current steps.
            if (!axis.IsVisible)
            {
                return;
            }

            RectangleF rectf = GraphPane.Chart.Rect;

            // How many 25-pixel slices fit into the chart height.
            double heightpixel = Math.Abs(rectf.Height/25);

            // Axis units per slice. A zero chart height gives infinity, and an empty range gives
            // zero; the next test skips both.
            double ppixel = Math.Abs(axis.Scale.Max - axis.Scale.Min)/heightpixel;
            if (double.IsInfinity(ppixel) || double.IsNaN(ppixel) || ppixel <= 0)
                return;
            
              double factor = 1;
              int i = 0;

            // The loop normalises the range per pixel into (1, 5] and records the scale in factor.
            // Example: a span of 270 over 10 slices gives 27, then 2.7 with factor 10, so the
            // major step becomes round(2.7)·5·10 = 150 and the minor step 30.
            while (true)
            {
                if (ppixel < 1)
                {
                    ppixel = ppixel*10;
                    factor /= 10;
                    i++;
                }
                else if (ppixel > 10)
                {
                    ppixel = ppixel / 10;
                    factor *= 10;
                }
                else if (ppixel > 5)
                {
                    ppixel = ppixel / 5;
                    factor *= 5;
                }
                else
                {
                    break;
                }
            }

            
            // Math.Round rounds halves to even, so 2.5 becomes 2; the major step is then 10 times
            // factor.
            ppixel = Math.Round(ppixel)*5;
            double ppixelminor = ppixel/5;
           

 

              // The minor step is a fifth of the major step, so each major interval has five minor
              // ones.
              axis.Scale.MinorStep = ppixelminor*factor;
              axis.Scale.MajorStep = ppixel*factor;
            

            // Repaints invalidated areas right away.
            this.Update();
        }


        /// <summary>
        /// Each repeat of a base colour shifts hue, saturation or value by the number of times that
        /// colour has been seen. The first use returns the colour unchanged; index 0 also means
        /// "not seen".
        /// </summary>
        public Color getColor(Color c)
        {
            var color = c;
            // The first request for a colour finds no entry, so index stays 0 and the colour comes
            // back unchanged.
            if (colorList.TryGetValue(c, out int index))
            {
                // s takes hsb[2] divided by 255, and v takes hsb[1].
                double[] hsb = FormsUtilities.rgb2hsv(c.R, c.G, c.B);
                double s = hsb[2] / 255;
                double v = (hsb[1]);
                // Even repeats shift s and odd repeats shift v. Example: index 1 gives cv 0.07 on
                // v; index 2 gives 0.14 on s; at index 10, 0.7 % 0.7 gives no shift.
                if (index % 2 == 0)
                {
                    // The shift cycles within [0, 0.7). It is added when the result stays below 1,
                    // and subtracted otherwise.
                    double cv = 0.7 * index / 10.0 % 0.7;
                    if (s + cv < 1)
                        s += cv;
                    else
                        s -= cv;
                }
                else
                {
                    double cv = 0.7 * index / 10.0 % 0.7;
                    if (v + cv < 1)
                        v += cv;
                    else
                        v -= cv;
                }

                // The hue turns by 36 * index / 10 in integer arithmetic: 3 degrees for index 1, 7
                // for index 2, 36 for index 10, wrapped into 0 to 360.
                color = FormsUtilities.hsv2color(
                    (hsb[0] + 36 * index / 10) % 360
                    , v, s, c.A);
            }

            // The count grows on every call, so the next request for the same colour gets the next
            // shift.
            colorList[c] = index + 1;
            return color;
        }


        /// <summary>
        /// Adds one provider's measurements as a curve, then refits the X range and resets the Y
        /// autoscale.
        /// </summary>
        public void addMeasures(IOneDataProvider values)
        {
            bool inv = this.InvokeRequired;
            if (inv)
            {
                // Invoke blocks until the UI thread has added the curve.
                this.Invoke(new Act<IOneDataProvider>(addMeasures), values);
                return;
            }

            // A missing pane is replaced with a new one before anything is added.
            GraphPane oldGraph = GraphPane;
            if (oldGraph == null)
                GraphPane = new GraphPane();

            // Zoom history no longer matches once a series is added, so it is cleared.
            GraphPane.ZoomStack.Clear();

            // Times the measurement fetch for the console line below.
            int tc = Environment.TickCount;
            IMeasurement[] imeas = values.getAsMeasurementArray();
            
            
            Console.WriteLine("get IMeasurements "+values.getDataTypeProbe()+" : " + (Environment.TickCount-tc)/1000.0 +"s "+(imeas != null ? imeas.Length : 0));
            // A provider with no measurement array adds nothing and leaves the scales as they
            // were.
            if (imeas == null)
                return;

            
            // AddLine returns the curve; its Tag is set to the provider here as well.
            AddLine(imeas, values).Tag = values;

            
            // A Y2 axis stays visible only while at least one curve uses it.
            for (int i = 0; i < GraphPane.Y2AxisList.Count; ++i)
            {
                bool exist = false;
                foreach (CurveItem ci in GraphPane.CurveList)
                {
                    if (ci.YAxisIndex == i && ci.IsY2Axis)
                    {
                        exist = true;
                        break;
                    }
                }
                GraphPane.Y2AxisList[i].IsVisible = exist;
            }

            _savedGraphPaneWidth = (int)GraphPane.Rect.Width;
            Graphics a = CreateGraphics();
            
                 // The X range comes from the extents that AddLine and AddAreas gathered. Only the
                 // primary Y and Y2 axes are reset to autoscale.
                 setXScale();
                 GraphPane.YAxis.ResetAutoScale(GraphPane, a);
                 if (GraphPane.Y2Axis != null)
                     GraphPane.Y2Axis.ResetAutoScale(GraphPane, a);
        }

        /// <summary>
        /// Lists each tagged curve as its label text, its provider and whether the user hid it from
        /// the legend. AddAreas legend items carry a provider tag, so they are listed too.
        /// </summary>
        public List<Triplet<string, IOneDataProvider, bool>> getDataProviders()
        {
            // A missing pane is replaced by an empty one, so the result is then an empty list.
            if (GraphPane == null)
                GraphPane = new GraphPane();

            List<Triplet<string, IOneDataProvider, bool>> ret = new List<Triplet<string, IOneDataProvider, bool>>();
            foreach (CurveItem ci in GraphPane.CurveList)
            {
                if (ci != null && ci.Label != null && ci.Tag is IOneDataProvider)
                    ret.Add(new Triplet<string, IOneDataProvider, bool>(ci.Label.Text, ci.Tag as IOneDataProvider, _userHiddenCurves.Contains(ci.Label)));
            }
            return ret;
        }

        /// <summary>
        /// Maps label text to provider for curves whose label is shown and which the user has not
        /// hidden. When two curves share a text, the later one in CurveList wins.
        /// </summary>
        public Dictionary<string, IOneDataProvider> getVisibleData()
        {
            if (GraphPane == null)
                GraphPane = new GraphPane();

            Dictionary<string, IOneDataProvider> ret = new Dictionary<string, IOneDataProvider>();
            foreach (CurveItem ci in GraphPane.CurveList)
            {
                if (ci != null && ci.Label != null && ci.Label.IsVisible && ci.Tag is IOneDataProvider && !_userHiddenCurves.Contains(ci.Label))
                    ret[ci.Label.Text] = ci.Tag as IOneDataProvider;
            }
            return ret;
        }
        
        /// <summary>
        /// Shades the periods of boolean measurements as boxes across the full chart height. A true
        /// value opens a period and a false value closes it. An invisible LineItem with the same
        /// colour provides the legend entry for the boxes.
        /// </summary>
        public void AddAreas(IMeasurement[] rels, IOneDataProvider dp, Color color)
        {
            if (rels == null || rels.Length == 0)
                return;

            IDataTypeProbe key = dp.getDataTypeProbe();
            // Only the alpha of the settings colour is used; the colour itself comes from the
            // argument.
            Color c = Settings.Instance.Color_Surverses;
            {
                Color fillC = Color.FromArgb(c.A, color);
                // AddCurve places the legend item in CurveList. With no points, it shows only in
                // the legend.
                LineItem li = GraphPane.AddCurve(dp.getName(), new PointPairList(),
                    fillC);
                li.Line.Fill.Color = fillC;
                li.Line.Fill.IsVisible = true;
                li.Label.IsVisible = true;
                li.Tag = dp;

                // lastdt at MinValue means no period has opened yet. dt at MaxValue means a period
                // is open.
                DateTime lastdt = DateTime.MinValue;
                DateTime dt = DateTime.MaxValue;

                List<BoxObj> os = new List<BoxObj>();
                bool? lastvalue = null;
                // An existing box list is reused, so a second call for the same provider adds its
                // boxes to the same list.
                if (_objects.ContainsKey(dp))
                {
                    os = _objects[dp];
                }
                else
                {
                    _objects.Add(dp, os);
                }

                // Only the first legend item for a provider is kept in the map.
                if (!_objectsLegends.ContainsKey(dp))
                {
                    _objectsLegends.Add(dp, li);
                }

                // Boxes fill the whole chart height, as a chart fraction of 1.
                double lastp = 1.0;

                for (int ir = 0; ir < rels.Length; ++ir)
                {
                    IMeasurement iReline = rels[ir];
                    // The first value of each sample must be a bool, or the cast throws.
                    bool value = (bool)iReline.getValueAsObject(0);
                    // Only changes of state are handled, so repeated true or false samples are
                    // ignored.
                    if (!lastvalue.HasValue || (value != lastvalue.Value))
                    {
                        if (!value)
                        {
                            try
                            {
                                // dt holds the closing time, no longer MaxValue, so the block
                                // after the loop does not draw this period again.
                                dt = iReline.getTime();
                                if (_minXValue > dt.ToOADate())
                                {
                                    _minXValue = dt.ToOADate();
                                }

                                if (_maxXValue < dt.ToOADate())
                                {
                                    _maxXValue = dt.ToOADate();
                                }

                                // A false value before any true one only widens the X range; no
                                // box is drawn for it.
                                if (lastdt == DateTime.MinValue)
                                {
                                    // The continue also skips recording lastvalue, so later false
                                    // samples before the first true one are each handled the same
                                    // way.
                                    continue;
                                }

                                // The box starts at the opening time, and its width is the period
                                // in days. Example: true at OA 45000.0 and false at 45000.5 give a
                                // box 0.5 wide starting at 45000.0.
                                BoxObj box = new BoxObj(lastdt.ToOADate(), 0,
                                    dt.ToOADate() - lastdt.ToOADate(), lastp, fillC, fillC);
                                box.Border.IsVisible = true;
                                box.Border.Width = 2;
                                // X is in date units and Y is a fraction of the chart, so lastp is
                                // the chart fraction used for the box's height from the chart top,
                                // not a value on the Y scale.
                                box.Location.CoordinateFrame = CoordType.XScaleYChartFraction;
                                os.Add(box);
                                box.Fill.IsVisible = true;
                                box.IsVisible = true;
                                box.ZOrder = ZOrder.D_BehindAxis;
                                // The box is added to the pane and also kept in os, so visibility,
                                // highlighting and removal can find it.
                                GraphPane.GraphObjList.Add(box);
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            // A true sample opens a period at its time and marks it open by
                            // resetting dt.
                            lastdt = iReline.getTime();
                            if (_minXValue > lastdt.ToOADate())
                            {
                                _minXValue = lastdt.ToOADate();
                            }

                            if (_maxXValue < lastdt.ToOADate())
                            {
                                _maxXValue = lastdt.ToOADate();
                            }

                            dt = DateTime.MaxValue;
                        }

                        lastvalue = value;
                    }
                }

                // A period still open at the end runs to DateTime.MaxValue. Any error while
                // building this box is swallowed.
                if (dt == DateTime.MaxValue)
                {
                    try
                    {
                        // The end is DateTime.MaxValue as an OA date, so the box reaches past any
                        // data on the axis.
                        BoxObj box = new BoxObj(lastdt.ToOADate(), 0, dt.ToOADate() - lastdt.ToOADate(), lastp,
                            fillC, fillC);
                        box.Border.IsVisible = true;
                        box.Border.Width = 2;
                        box.Location.CoordinateFrame = CoordType.XScaleYChartFraction;
                        os.Add(box);
                        box.Fill.IsVisible = true;
                        box.IsVisible = true;
                        box.ZOrder = ZOrder.D_BehindAxis;
                        GraphPane.GraphObjList.Add(box);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Looks up, or builds, the presentation for the provider's unit. create is an in/out flag:
        /// on input it allows a new default to be built; on output it tells whether one was built.
        /// </summary>
        public DataProviderPresentation getPresentation(IOneDataProvider dp, ref bool create)
        {
            if (dp == null)
                return null;
            // The caller's permission is kept in superCreate, and create is cleared, so it is true
            // on return only if a default was built below.
            bool superCreate = create;
            create = false;
            
            // A cached entry, even one from an earlier lookup, is used without asking the unit
            // helper again.
            _presentations.TryGetValue(UnitHelper.getUnitString(dp), out DataProviderPresentation pres);
            if (pres == null)
            {
                // The user's saved configuration for this unit comes next.
                UnitHelper uh = getUnitHelperForProvider(dp);
                
                pres = (DataProviderPresentation) uh.getUserViewConfig();
                if (pres == null && superCreate)
                {
                    create = true;
                    pres = new DataProviderPresentation();
                    // Names to look up in the colour settings, in order.
                    string[] toSearch = uh.getUnitDefinition().getViewConfigSearchNames();
                    // Transparent is kept when no colour is found below.
                    Color colorNoUserConf = Color.Transparent;
                    // Filtered series get a random colour, and bars when they are aggregated. This
                    // default is also saved to the settings.
                    if (SimpleDataProvider.isFilter(dp))
                    {
                        colorNoUserConf = FormsUtilities.getNextRandomColor();
                        // aggregation 
                        if (SimpleDataProvider.retrieveFilter(dp, typeof(AggregationFilterDefinition)) != null)
                        {
                            pres.GraphConfig = new DataProviderGraphBar();
                        }
                        else
                        {
                            IUserFilter uf2 = SimpleDataProvider.retrieveFilter(dp, typeof(VolumeFilterDefinition));
                            if (uf2 != null && 
                                uf2.Definition is VolumeFilterDefinition && 
                                ((VolumeFilterDefinition)uf2.Definition).IsAggregation)
                            {
                                pres.GraphConfig = new DataProviderGraphBar();
                            }
                            
                        }

                        // Filtered lines are drawn 2 wide.
                        if (pres.GraphConfig is DataProviderGraphLine)
                            ((DataProviderGraphLine) pres.GraphConfig).Width = 2;
                        Settings.Instance.setDataTypeVisualisation(UnitHelper.getUnitString(dp), pres);
                    }
                    else
                    {
                        bool assigned = false;
                        // The first search name with a configured colour wins.
                        foreach (string str in toSearch)
                        {
                            if (Settings.Instance.DataTypesColors.TryGetValue(
                                str,
                                out colorNoUserConf))
                            {
                                assigned = true;
                                break;
                            }
                        }

                        if (!assigned && uh.getDataTypeInfo() != null)
                            colorNoUserConf = Settings.Instance.getDataTypeColor(uh.getDataTypeInfo().getBaseId().ToString() + "[]");
                    }

                    pres.Color = colorNoUserConf;
                    
                    if (dp.getDataTypeProbe().getDataType() == DataTypeId.ALTITUDE ||
                        dp.getDataTypeProbe().getDataType() == DataTypeId.PRESSURE)
                    {
                        if (pres.GraphConfig is DataProviderGraphLine)
                        {
                            DataProviderGraphLine confl = ((DataProviderGraphLine) pres.GraphConfig);
                            // Altitude and pressure draw as forward steps with a see-through fill
                            // that takes its alpha from the line colour.
                            confl.FillColor = Color.FromArgb(((int) colorNoUserConf.A-100) % 100,colorNoUserConf);
                            confl.LineType = DataProviderGraphLine.GraphLineType.FORWARD_STEP;
                        }
                    }
                }

                // The result is cached even when null, for example when creation was not allowed.
                _presentations[UnitHelper.getUnitString(dp)] = pres;
            }

            return pres;
        }
        
        /// <summary>
        /// The helper is found by the provider's unit string; false is passed as the second
        /// argument.
        /// </summary>
        public UnitHelper getUnitHelperForProvider(IOneDataProvider dp)
        {
            IDataTypeProbe key = dp.getDataTypeProbe();
            return UnitHelper.get(UnitHelper.getUnitString(dp), false);
        }

        public CurveItem AddLine(IMeasurement[] rels, IOneDataProvider dp)
        {
            IDataTypeProbe key = dp.getDataTypeProbe();
                UnitHelper unitHelper = getUnitHelperForProvider(dp);

                // Asks for a presentation to be built if none exists; created then says whether
                // one was.
                bool created = true;
                DataProviderPresentation repr = getPresentation(dp, ref created);
            if (created)
                repr.Color = getColor(repr.Color);
            double min = Double.MaxValue;
            double max = Double.MinValue;
            // Both arrays have one slot per measurement, whatever the validity of each sample.
            double[] xdata = new double[rels.Length];
            double[] ydata = new double[rels.Length];
            int index = 0;
            // With no unit helper, the unit is empty and values are used without conversion.
            string unit = unitHelper != null ? unitHelper.getUserUnitString() : string.Empty;
            
            // A "~" prefix marks a unit for a reversed axis; getAxis reverses the scale, and
            // UpdateAxis removes the prefix from the title.
            if (key != null && key.getImportNum() == (int) PImportId.IMP_Z1D)
            {
                unit = "~" + unit;
            }
            for (int i = 0; i < rels.Length; ++i)
            {
                IMeasurement iMeasurement = rels[i];
                // Values are converted into the user's unit when the helper has a conversion, so
                // axes and statistics use user units.
                double value = iMeasurement.getDataAsDouble(0);
                if (unitHelper != null && unitHelper.hasConvert())
                    value = unitHelper.convertToUser(value);

                try
                {
                    double x = iMeasurement.getTime().ToOADate();
                    // Samples whose time is not after the OA epoch, or whose conversion throws,
                    // leave zeros in their slot; index still advances, so the arrays stay aligned
                    // with rels.
                    if (x > 0)
                    {
                        {
                            xdata[index] = x;
                            ydata[index] = value;

                            if (min > value)
                            {
                                min = value;
                            }

                            if (max < value)
                            {
                                max = value;
                            }

                            // Every valid sample widens the shared X range that setXScale reads.
                            if (_minXValue > x)
                            {
                                _minXValue = x;
                            }

                            if (_maxXValue < x)
                            {
                                _maxXValue = x;
                            }
                        }
                    }
                }
                catch
                {
                }

                index++;
            }

            // The point list is built from the full arrays, including any zero slots left for
            // skipped samples.
            IntelligentFilteredPointList ppl = new IntelligentFilteredPointList(xdata, ydata);
            CurveItem ci = CreateLine(ppl, dp, unit, repr);
            if (ci != null)
            {
                // The list is recorded only when a curve came back, so hasValues tracks curves
                // actually built.
                _values.Add(ppl);
            }

            // Per-unit extremes only ever widen. Example: minimums of 3 and then 1 for the same
            // unit leave 1.
            if (!_minValues.ContainsKey(unit))
            {
                _minValues.Add(unit, min);
            }
            else if (_minValues[unit] > min)
                _minValues[unit] = min;

            if (!_maxValues.ContainsKey(unit))
            {
                _maxValues.Add(unit, max);
            }
            else if (_maxValues[unit] < max)
                _maxValues[unit] = max;
            
            return ci;
        }

        
        /// <summary>
        /// Maps a configured symbol to ZedGraph's symbol. An automatic (ALEA) symbol is picked from
        /// the rotation the first time a line asks and then kept for that line.
        /// </summary>
        protected SymbolType translateSymbol(DataProviderGraphLine.GraphSymbolType symbol, LineItem li)
        {
            switch (symbol)
            {
                case DataProviderGraphLine.GraphSymbolType.ALEA:
                    if (! _autoSymbols.TryGetValue(li, out SymbolType st))
                    {
                        // Automatic symbols are used in turn and wrap round after the eighth. Each
                        // line keeps the first symbol it was given.
                        if (nAutoSymbols > usedSymbols.Length - 1)
                            nAutoSymbols = 0;
                        _autoSymbols[li] = st = usedSymbols[nAutoSymbols++];
                    }
                    return st;
                case DataProviderGraphLine.GraphSymbolType.NONE: return SymbolType.None;
                case DataProviderGraphLine.GraphSymbolType.Square: return SymbolType.Square;
                case DataProviderGraphLine.GraphSymbolType.Diamond: return SymbolType.Diamond;
                case DataProviderGraphLine.GraphSymbolType.Triangle: return SymbolType.Triangle;
                case DataProviderGraphLine.GraphSymbolType.Circle: return SymbolType.Circle;
                case DataProviderGraphLine.GraphSymbolType.XCross: return SymbolType.XCross;
                case DataProviderGraphLine.GraphSymbolType.Plus: return SymbolType.Plus;
                case DataProviderGraphLine.GraphSymbolType.Star: return SymbolType.Star;
                case DataProviderGraphLine.GraphSymbolType.TriangleDown: return SymbolType.TriangleDown;
                case DataProviderGraphLine.GraphSymbolType.HDash: return SymbolType.HDash;
                case DataProviderGraphLine.GraphSymbolType.VDash:
                    return SymbolType.VDash;
                default:
                    return SymbolType.None;
            }
        }

        /// <summary>
        /// Maps a configured line type onto smoothing and step type, and returns true only if
        /// either changed. Example: SMOOTH sets IsSmooth and NonStep; STANDARD clears both.
        /// </summary>
        public bool TranslateLineType(ZedGraph.Line li, DataProviderGraphLine.GraphLineType lineType)
        {
            bool smooth = false;
            StepType st = StepType.NonStep;
            switch (lineType)
            {
                case DataProviderGraphLine.GraphLineType.SMOOTH:
                    smooth = true;
                    break;
                case DataProviderGraphLine.GraphLineType.STANDARD:
                    break;
                case DataProviderGraphLine.GraphLineType.FORWARD_STEP:
                    st = StepType.ForwardStep;
                    break;
                case DataProviderGraphLine.GraphLineType.REARWARD_STEP:
                    st = StepType.RearwardStep;
                    break;
                case DataProviderGraphLine.GraphLineType.FORWARD_SEGMENT:
                    st = StepType.ForwardSegment;
                    break;
                case DataProviderGraphLine.GraphLineType.REARWARD_SEGMENT:
                    st = StepType.RearwardSegment;
                    break;
                default:
                    st = StepType.NonStep;
                    break;

            }

            if (smooth != li.IsSmooth || st != li.StepType)
            {
                li.IsSmooth = smooth;
                li.StepType = st;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Builds the curve through UpdateCurvePresentation, looks it up again by reference, and
        /// places it on the axis for its unit.
        /// </summary>
        public CurveItem CreateLine(IntelligentFilteredPointList pl, IOneDataProvider dp, string unit, DataProviderPresentation repr)
        {
            IDataTypeProbe key = dp.getDataTypeProbe();
            
            // Opens the filter bounds to the whole X range.
            pl.SetBounds(double.MinValue, Double.MaxValue, -1);
            
            
            CurveItem ci = null;
            // No curve is passed in, so UpdateCurvePresentation looks for the provider's curve by
            // reference, creates one if none is found, and tags it.
            UpdateCurvePresentation(null, dp, pl, repr);
            ci = findCurveExact(dp, true);
            // getAxis may create a new axis, or take the primary Y or Y2 axis if it is still free.
            Axis yaxis = getAxis(unit);
            
            // Altitude and pressure curves do not show a value axis.
            bool visible = key.getDataType() != DataTypeId.ALTITUDE &&
                           !(key.getDataType() == DataTypeId.PRESSURE);

            // The curve's YAxisIndex is the position of that axis in its own list, found by
            // reference.
            if (yaxis is Y2Axis)
            {
                ci.IsY2Axis = true;
                for (int i = 0; i < GraphPane.Y2AxisList.Count; ++i)
                {
                    if (GraphPane.Y2AxisList[i] == yaxis)
                    {
                        ci.YAxisIndex = i;
                        break;
                    }
                }

                if (visible)
                    GraphPane.Y2Axis.IsVisible = true;
            }
            else
            {
                for (int i = 0; i < GraphPane.YAxisList.Count; ++i)
                {
                    if (GraphPane.YAxisList[i] == yaxis)
                    {
                        ci.YAxisIndex = i;
                        break;
                    }
                }

                if (visible)
                    GraphPane.Y2Axis.IsVisible = true;
            }


            // The curve's data type decides whether its axis and axis title are shown, even when
            // the axis is shared with other curves.
            yaxis.IsVisible = visible;

            yaxis.Title.IsVisible = visible;

            return ci;
        }


        /// <summary>
        /// Gives each distinct unit string its own axis. The main Y axis is used first, then the
        /// main Y2 axis; after that, new axes alternate between the left and the right, adding to
        /// whichever side has fewer.
        /// </summary>
        public Axis getAxis(string unitString)
        {
            // A null unit is treated as the empty string, which then gets an axis of its own like
            // any other.
            if (unitString == null)
            {
                unitString = "";
            }

            // A null Tag marks the primary Y axis as free. The first unit takes it and reverses
            // the scale if the unit has a "~" prefix.
            if (GraphPane.YAxis.Tag == null)
            {
                if (unitString.StartsWith("~"))
                {
                    GraphPane.YAxis.Scale.IsReverse = true;
                }
                UpdateAxis(GraphPane.YAxis, unitString);
                return GraphPane.YAxis;
            }
            else if (unitString.Equals(GraphPane.YAxis.Tag))
            {
                return GraphPane.YAxis;
            }
            else
            {
                // Example: with units A, B, C and D, A takes the Y axis and B the Y2 axis. C finds
                // one axis on each side and gets a new left axis; D finds two on the left and one
                // on the right and gets a new right axis.
                if (GraphPane.Y2Axis != null && GraphPane.Y2Axis.Tag == null)
                {
                    if (unitString.StartsWith("~"))
                    {
                        GraphPane.Y2Axis.Scale.IsReverse = true;
                    }
                    UpdateAxis(GraphPane.Y2Axis, unitString);
                    return GraphPane.Y2Axis;
                }
                else
                {
                    // A unit that already has an axis in either list reuses it, so "m" and "~m"
                    // get separate axes.
                    foreach (Axis axis in GraphPane.YAxisList)
                    {
                        if (unitString.Equals(axis.Tag))
                            return axis;
                    }

                    foreach (Axis axis in GraphPane.Y2AxisList)
                    {
                        if (unitString.Equals(axis.Tag))
                            return axis;
                    }

                    if (GraphPane.YAxisList.Count <= GraphPane.Y2AxisList.Count)
                    {
                        YAxis ax = new YAxis();
                        if (unitString.StartsWith("~"))
                        {
                            ax.Scale.IsReverse = true;
                        }


                        UpdateAxis(ax, unitString);
                        GraphPane.YAxisList.Add(ax);
                        return ax;
                    }
                    else
                    {
                        Y2Axis ax = new Y2Axis();
                        if (unitString.StartsWith("~"))
                        {
                            ax.Scale.IsReverse = true;
                        }

                        UpdateAxis(ax, unitString);
                        GraphPane.Y2AxisList.Add(ax);
                        return ax;
                    }
                }
            }
        }
        
        /// <summary>
        /// Tags the axis with the full unit string, so matching in getAxis includes the "~" prefix,
        /// and titles it with the prefix removed. Example: "~m" becomes tag "~m" and title "m".
        /// </summary>
        public void UpdateAxis(Axis axis, string unit)
        {
                    if (unit == null)
                    {
                        unit = "";
                    }

                    axis.Tag = unit;
                    try
                    {
                        // The prefix is cut from the local copy only, after the Tag has taken the
                        // full string.
                        if (unit.StartsWith("~"))
                        {
                            unit = unit.Substring(1);
                        }

                        axis.Title.Text = unit;
                    }
                    catch
                    {
                    }
        }
        


        /// <summary>
        /// With exact set, the provider must be the same reference; otherwise any provider with the
        /// same device and probe matches.
        /// </summary>
        public CurveItem findCurveExact(IOneDataProvider value, bool exact = false)
        {
            if (value == null) return null;
            // The "device~probe" key used for the loose match.
            String refN = value.getDevice() + "~" + value.getDataTypeProbe();
            for (int i = 0; i < _lines.Count; ++i)
            {
                CurveItem ci = _lines[i];
                if (ci.Tag is IOneDataProvider)
                {
                    IOneDataProvider dp1 = (IOneDataProvider) ci.Tag;
                    if (exact)
                    {
                        if (dp1 == value) return ci;
                        // In exact mode, providers that are not the same reference are skipped
                        // before any key comparison.
                        continue;
                    }
                    String refN2 =
                        dp1.getDevice() + "~" + dp1.getDataTypeProbe();

                    if (refN == refN2)
                    {
                        return ci;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Loose lookup: any provider with the same device and probe matches.
        /// </summary>
        public CurveItem findCurve(IOneDataProvider value)
        {
            return findCurveExact(value, false);
        }

        /// <summary>
        /// Removes a provider's curves, boxes and legend item, then updates axis visibility if any
        /// curve went away.
        /// </summary>
        public void RemoveMeasures(IOneDataProvider values)
        {
            List<CurveItem> removed = new List<CurveItem>();
            // Matches by reference. _lines is left untouched inside the loop so its indexes stay
            // valid, and it is pruned afterwards.
            for (int i = 0; i < _lines.Count; ++i)
            {
                CurveItem ci = _lines[i];
                if (ci.Tag is IOneDataProvider)
                {
                    IOneDataProvider dcp = (IOneDataProvider) ci.Tag;
                    if (values == dcp)
                    {
                        removed.Add(ci);
                        GraphPane.CurveList.Remove(ci);
                    }
                }
            }
            
            // Fallback: this searches by exact reference as well, so it can only find what the
            // loop above did not.
            if (removed.Count == 0)
            {
                CurveItem ci = findCurveExact(values, true);
                if (ci != null)
                {
                    removed.Add(ci);
                    GraphPane.CurveList.Remove(ci);
                }
            }
            
            // Each removed curve leaves _lines and drops its presentation, looked up by probe
            // string, and its point list from _values.
            foreach (CurveItem ci in removed)
            {
                _lines.Remove(ci);
                if (ci.Tag is IOneDataProvider)
                {
                    string presName = ((IOneDataProvider) ci.Tag).getDataTypeProbe().ToString();
                    _presentations.Remove(presName);
                }

                if (ci.Points is IntelligentFilteredPointList)
                {
                    _values.Remove((IntelligentFilteredPointList) ci.Points);
                }
            }


            List<BoxObj> objs = null;

            // The provider's boxes are taken off the pane and its entry dropped.
            if (_objects.TryGetValue(values, out objs))
            {
                foreach (BoxObj o in objs)
                {
                    GraphPane.GraphObjList.Remove(o);
                }

                _objects.Remove(values);
            }


            LineItem legendItem = null;

            // The area legend item is removed from the pane and from the map.
            if (_objectsLegends.TryGetValue(values, out legendItem))
            {
                GraphPane.CurveList.Remove(legendItem);
                _objectsLegends.Remove(values);
            }
            
            if (removed.Count > 0)
            {
                updateAxisVisibility();
            }
        }

        /// <summary>
        /// Renames the provider's curves, matched by reference, and its area legend item.
        /// </summary>
        public void updateMeasureName(IOneDataProvider values, string text)
        {
            foreach (CurveItem ci in _lines)
            {
                if (ci.Tag is IOneDataProvider)
                {
                    Label l = ci.Label;
                    if (l != null)
                    {
                        IOneDataProvider dcp = (IOneDataProvider) ci.Tag;
                        if (values == dcp)
                        {
                            // A null text becomes an empty label on curves.
                            ci.Label.Text = text ?? string.Empty;
                        }
                    }
                }
            }

            LineItem legendItem = null;
            if (_objectsLegends.TryGetValue(values, out legendItem))
            {
                // The legend item takes the text as it is, null included.
                legendItem.Label.Text = text;
            }
        }
        
        /// <summary>
        /// Axes with no curves are removed, keeping at least one on each side. Axes whose curves
        /// are all hidden are made invisible.
        /// </summary>
        public void updateAxisVisibility()
        {
            bool mainAxisVisibility = false;
            for (int j = 0; j < GraphPane.YAxisList.Count; ++j)
            {
                bool ax = false;
                bool vis = false;
                foreach (CurveItem ci in GraphPane.CurveList)
                {
                    if (ci.Label != null &&
                        !ci.IsY2Axis &&
                        ci.YAxisIndex == j)
                    {
                        ax = true;
                        // A curve counts as visible when either its label or the curve itself is
                        // shown.
                        if (ci.Label.IsVisible || ci.IsVisible)
                        {
                            vis = true;
                            break;
                        }
                    }
                }
                
                if (! ax)
                {
                    if (GraphPane.YAxisList.Count > 1)
                    {
                        // Curves on later axes move down by one, and j steps back so the axis now
                        // at j is checked. Example: with three axes and the middle one unused,
                        // curves on axis 2 move to 1, and j returns to 1.
                        GraphPane.YAxisList.Remove(GraphPane.YAxisList[j]);
                        foreach (CurveItem ci in GraphPane.CurveList)
                            if (!ci.IsY2Axis && ci.YAxisIndex > j)
                                ci.YAxisIndex--;
                        j--;
                    }
                }
                else if (!vis)
                {
                    GraphPane.YAxisList[j].IsVisible = false;
                }
                else
                {
                    mainAxisVisibility = true;
                    GraphPane.YAxisList[j].IsVisible = true;
                }
            }

            // The primary Y axis is shown only if at least one left axis has a visible curve.
            GraphPane.YAxis.IsVisible = mainAxisVisibility;

            mainAxisVisibility = false;

            for (int j = 0; j < GraphPane.Y2AxisList.Count; ++j)
            {
                bool vis = false;
                bool ax = false;
                foreach (CurveItem ci in GraphPane.CurveList)
                {
                    if (ci.Label != null &&
                        ci.IsY2Axis &&
                        ci.YAxisIndex == j)
                    {
                        ax = true;
                        if (ci.Label.IsVisible || ci.IsVisible)
                        {
                            vis = true;
                            break;
                        }
                    }
                }
                
                if (! ax)
                {
                    if (GraphPane.Y2AxisList.Count > 1)
                    {
                        GraphPane.Y2AxisList.Remove(GraphPane.Y2AxisList[j]);
                        foreach (CurveItem ci in GraphPane.CurveList)
                            if (ci.IsY2Axis && ci.YAxisIndex > j)
                                ci.YAxisIndex--;
                        j--;
                    }
                }
                else if (!vis)
                {
                    GraphPane.Y2AxisList[j].IsVisible = false;
                }
                else
                {
                    mainAxisVisibility = true;
                    GraphPane.Y2AxisList[j].IsVisible = true;
                }
            }

            if (GraphPane.Y2Axis != null)
                GraphPane.Y2Axis.IsVisible = mainAxisVisibility;

        }

        /// <summary>
        /// Shows or hides the curves and area boxes that match a device and probe, then updates
        /// axis visibility.
        /// </summary>
        public void ChangeDataVisibility(string device, DataTypeProbe dtp, bool visible)
        {
            foreach (CurveItem c in _lines)
            {
                if (!(c.Tag is IOneDataProvider))
                {
                    continue;
                }

                IOneDataProvider odp = (IOneDataProvider) c.Tag;

                // A null device or probe acts as a wildcard.
                if (device != null && device != odp.getDevice() ||
                    dtp != null && !dtp.equals(odp.getDataTypeProbe()))
                {
                    continue;
                }

                // The label state is set first, so the check below sees it.
                c.Label.IsVisible = visible;
                // When shown again, a curve the user hid from the legend stays hidden.
                if (visible && c.Label.IsVisible)
                {
                    c.IsVisible = !_userHiddenCurves.Contains(c.Label);
                }
                else
                {
                    c.IsVisible = visible;
                }
            }
            
            // Boxes follow the same filter. Their visibility also respects a legend hide from the
            // user when they are shown again.
            foreach (KeyValuePair<IOneDataProvider, List<BoxObj>> kvp in _objects)
            {
                if (device != null && device != kvp.Key.getDevice() ||
                    dtp != null && !dtp.equals(kvp.Key.getDataTypeProbe()))
                {
                    continue;
                }

                bool objvis = visible;
                LineItem label;
                if (_objectsLegends.TryGetValue(kvp.Key, out label))
                {
                    label.Label.IsVisible = visible;
                    if (visible && label.Label.IsVisible)
                    {
                        objvis = ! _userHiddenCurves.Contains(label.Label);
                    }
                }

                foreach (BoxObj bo in kvp.Value)
                {
                    bo.IsVisible = objvis;
                }
            }

            // Axes are shown or hidden to match the curves now visible.
            updateAxisVisibility();
        }

        /// <summary>
        /// Clears every curve, box, cached presentation, colour count and X extent, and puts the
        /// axes back to their free, hidden state.
        /// </summary>
        public void RemoveAllDatas()
        {

            GraphPane g = GraphPane;
            if (g != null)
            {
                foreach (CurveItem c in _lines)
                {
                    GraphPane.CurveList.Remove(c);
                }
            }
  
            var linestmp = _lines;
            // The shared list is cleared in place.
            linestmp.Clear();


            _values.Clear();
            _minValues.Clear();
            _maxValues.Clear();

            _presentations.Clear();
            colorList.Clear();
            
            // The "no data yet" sentinels return, so the next series sets the X range afresh.
            _minXValue = float.MaxValue;
            _maxXValue = float.MinValue;
            
            if (g != null)
            {
                foreach (List<BoxObj> b in _objects.Values)
                {
                    foreach (BoxObj bo in b)
                    {
                        GraphPane.GraphObjList.Remove(bo);
                    }
                }    
            }
            _objects.Clear();
                      
            if (g != null)
            {
                foreach (CurveItem li in _objectsLegends.Values)
                {
                    GraphPane.CurveList.Remove(li);
                }
                // CurveList is then emptied completely, including any curve not tracked in _lines.
                GraphPane.CurveList.Clear();
            }
            
            _objectsLegends.Clear();
                    
            if (g != null)
            {

                // The first Y and Y2 axes are kept, with their unit tags cleared, so getAxis
                // reassigns them first.
                while (GraphPane.YAxisList.Count > 1)
                    GraphPane.YAxisList.RemoveAt(1);
                while (GraphPane.Y2AxisList.Count > 1)
                    GraphPane.Y2AxisList.RemoveAt(1);
                GraphPane.YAxis.IsVisible = false;
                GraphPane.YAxis.Tag = null;
                GraphPane.Y2Axis.IsVisible = false;
                GraphPane.Y2Axis.Tag = null;
            }
        }

        /// <summary>
        /// Highlights the first of the provider's boxes that starts or ends exactly at the given
        /// time; the match needs the same OA date value.
        /// </summary>
        public void HighlightSurverse(DateTime dt, IOneDataProvider dtp)
        {
            try
            {
                double oaDate = dt.ToOADate();
                
                // Throws if the provider has no areas; the exception is swallowed.
                foreach (BoxObj bo in _objects[dtp])
                {
                    if (bo.Location.X1 == oaDate || bo.Location.X2 == oaDate)
                    {
                        SetBoxColor(bo, true, dtp);
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Paints a box with the selected-area colour, or with its legend item's colour to restore
        /// it. The provider must have a legend item in _objectsLegends.
        /// </summary>
        private void SetBoxColor(BoxObj box, bool color, IOneDataProvider dp)
        {
            if (box != null)
            {
                Color tmpC = _objectsLegends[dp].Color;
                Color col = color ? Settings.Instance.Color_SurversesSelected : tmpC;
                box.Fill.Color = box.Border.Color = col;
                box.Fill.Type = FillType.Solid;
                // Tag marks a highlighted box so that unHighlightSurverses can restore only those
                // boxes.
                box.Tag = true;

                Invalidate();
            }
        }

        /// <summary>
        /// Restores every highlighted box to its legend colour and clears its mark.
        /// </summary>
        public void unHighlightSurverses()
        {
            foreach (KeyValuePair<IOneDataProvider, List<BoxObj>> kvp in _objects)
            {
                foreach (BoxObj bo in kvp.Value)
                {
                    if (bo.Tag != null)
                    {
                        SetBoxColor(bo, false, kvp.Key);
                        bo.Tag = null;
                    }
                }
            }
        }
        
        
        /// <summary>
        /// Sets the X axis to the data's full range with a fixed label format taken from the
        /// translations.
        /// </summary>
        public void setXScale()
        {
            GraphPane.XAxis.Scale.FormatAuto = false;
            GraphPane.XAxis.Scale.Format = TranslationManager.Default.t("VMeasuresGraph_XAxis_Format");
            // A single instant would give an empty range, so it is widened by one day on each
            // side.
            if (_maxXValue == _minXValue)
            {
                _maxXValue++;
                _minXValue--;
            }

            // Adds 5% margin on each side; for example, a 10-day span adds half a day before and
            // after.
            double x = (_maxXValue - _minXValue) * 0.05;
            GraphPane.XAxis.Scale.MaxAuto = false;
            GraphPane.XAxis.Scale.MinAuto = false;
            GraphPane.XAxis.Scale.Min = _minXValue - x;
            GraphPane.XAxis.Scale.Max = _maxXValue + x;
        }


        /// <summary>
        /// True once at least one curve built by AddLine remains.
        /// </summary>
        public bool hasValues()
        {
            return _values.Count != 0;
        }

        /// <summary>
        /// Before any data, the sentinel lies outside the OA date range, FromOADate throws, and
        /// DateTime.MinValue is returned.
        /// </summary>
        public DateTime getMinDate()
        {
            try
            {
                return DateTime.FromOADate(_minXValue);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// As with getMinDate, DateTime.MinValue is returned when no data has set the extent.
        /// </summary>
        public DateTime getMaxDate()
        {
            try
            {
                return DateTime.FromOADate(_maxXValue);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Size changes are passed on to the base control.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Stores the owning view.
        /// </summary>
        internal void setParent(VSensorMeasures parent)
        {
            _parent = parent;
        }
    }
}

/*
 * Describes one series on a graph: the display settings written to JSON, plus JSON-ignored
 * bookkeeping of which date ranges of its data are already loaded. GetAvailableMeasuresIntervals
 * compares a provider's first and last dates with DatasMetadatas and returns the uncovered gaps as
 * MeasuresInterval objects, each linked to a neighbouring record to find its first index. The Add
 * methods insert a record at the interval's position and queue it for sending, the Update methods
 * shift indices after an insertion, and ClearDatasMetadatasToSend empties that queue.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using com.zalrenex.welrilio.model;

namespace com.zalrenex.welrilio.view
{
    public class GraphInfo : GraphBaseInfo
    {
        /// <summary>
        /// Position of this series' provider in the owning graph window's DataProviders list.
        /// </summary>
        [JsonIgnore]
        public int DataProviderIndex { get; set; }
        public List<string> availableUnits { get; set; }
        public GraphBar bar { get; set; }
        /// <summary>
        /// Red, green and blue stay in 0 to 255, but alpha is scaled to 0 to 1, so a colour with
        /// alpha 128 is stored with about 0.502.
        /// </summary>
        public float[] color { get; set; }
        public bool? customAxe { get; set; }
        public string customAxeName { get; set; }
        public bool? isCalculated { get; set; }
        public bool? isVisible { get; set; }
        public GraphLine line { get; set; }
        public GraphPoint point { get; set; }
        public GraphStick stick { get; set; }
        public GraphType? type { get; set; }
        public string unit { get; set; }
        [JsonIgnore]
        public DateTime? LastDataDate { get; set; }
        [JsonIgnore]
        public DateTime? FirstDataDate { get; set; }
        /// <summary>
        /// GetAvailableMeasuresIntervals reads these records as ascending, non-overlapping ranges.
        /// New records are inserted at an interval's NewMetadataIndex so that order holds.
        /// </summary>
        [JsonIgnore]
        public List<GraphInfoDatasMetadata> DatasMetadatas { get; set; } = new List<GraphInfoDatasMetadata>();

        /// <summary>
        /// These are the same objects held in DatasMetadatas, so clearing one here also clears its
        /// segment there.
        /// </summary>
        [JsonIgnore]
        public List<GraphInfoDatasMetadata> DatasMetadatasToSend { get; set; } = new List<GraphInfoDatasMetadata>();

        public GraphInfo()
        { }

        /// <summary>
        /// Device and index come from the source series, and index.Value throws if that index is
        /// null. The style objects and colour array are shared by reference, so editing one series'
        /// style changes the other's.
        /// </summary>
        public GraphInfo(GraphInfo graphInfo, string name, int nameNumber, string unit, bool isCalculated, List<string> availableUnits) : base(graphInfo.device, graphInfo.index.Value, name, nameNumber)
        {
            this.isCalculated = isCalculated;
            this.unit = unit;
            this.availableUnits = availableUnits;

            this.DataProviderIndex = graphInfo.DataProviderIndex;
            this.type = graphInfo.type;
            this.color = graphInfo.color;
            if (graphInfo.bar != null)
                this.bar = graphInfo.bar;
            if (graphInfo.isVisible != null)
                this.isVisible = graphInfo.isVisible;
            if (graphInfo.line != null)
                this.line = graphInfo.line;
            if (graphInfo.point != null)
                this.point = graphInfo.point;
            if (graphInfo.stick != null)
                this.stick = graphInfo.stick;
        }

        public GraphInfo(int index, int dataProviderIndex, System.Drawing.Color color, string device, string name, int nameNumber, string unit, bool isCalculated, List<string> availableUnits, IDataTypeProbe dtp) : base(device, index, name, nameNumber)
        {
            DataProviderIndex = dataProviderIndex;
            this.color = new float[] { color.R, color.G, color.B, color.A / 255f };
            this.isCalculated = isCalculated;
            this.unit = unit;
            this.availableUnits = availableUnits;

            SetTypeDependingOnDataTypeProbe(dtp, color);
        }

        /// <summary>
        /// A BAR chosen for an aggregated calculated series wins, because the data type rules run
        /// only while type is still null. A calculated series needs an AdvancedDataTypeProbe, or
        /// the cast throws.
        /// </summary>
        private void SetTypeDependingOnDataTypeProbe(IDataTypeProbe dtp, System.Drawing.Color color)
        {
            if (this.isCalculated == true)
            {
                var advDtp = (AdvancedDataTypeProbe)dtp;
                if (advDtp.getFilter() is AggregationFilterDefinition || (advDtp.getFilter() is VolumeFilterDefinition && ((VolumeFilterDefinition)advDtp.getFilter()).IsAggregation))
                    type = GraphType.BAR;
            }
            if (type == null)
            {
                if(dtp.getDataType() == (byte)units.DataTypeEnum.MULTIMEASURE)
                { 
                    type = GraphType.BAR;
                    // The translation is appended in parentheses to the unit and to each available
                    // unit, in place: unit "u" with translation "t" becomes "u (t)".
                    // availableUnits must not be null.
                    string translateUnit = " (" + units.DataTypeManager.Instance.getTranslation(dtp.getDataTypeInfo(), System.Threading.Thread.CurrentThread.CurrentUICulture) + ")";
                    unit += translateUnit;
                    for (int i = 0; i < availableUnits.Count; i++)
                        availableUnits[i] += translateUnit;
                }
                else
                    type = GraphType.LINE;
                // ENERGY and MULTYPULSE types become a line with the area under it filled,
                // whatever the branch above chose.
                if (dtp.getDataType() == (byte)units.DataTypeEnum.ENERGY || dtp.getDataType() == (byte)units.DataTypeEnum.MULTYPULSE)
                {
                    type = GraphType.LINE;

                    // The fill keeps the series' RGB with alpha (A - 100) mod 100, which is always
                    // 0 to 99. A = 255 gives 55, and A = 50 gives 50; the + 100 and second % 100
                    // keep a negative remainder positive.
                    System.Drawing.Color newColor = System.Drawing.Color.FromArgb(((color.A - 100) % 100 + 100) % 100, color);
                    line = new GraphLine();
                    line.fill = true;
                    line.fillingColor = new float[] { newColor.R, newColor.G, newColor.B, newColor.A / 255f };
                    line.type = GraphLine.GraphLineType.END;
                }
            }
        }


        /// <summary>
        /// Returns the custom name only when customAxe is true, and otherwise the unit, which may
        /// carry the multimeasure suffix.
        /// </summary>
        public string GetGraphAxeName()
        {
            if (this.customAxe == true)
                return customAxeName;
            return unit;
        }

        /// <summary>
        /// Each measure takes MeasureOffset index slots. With StartingIndex 10, three measures and
        /// offset 2, the indices run 10 to 15, and a segment starting at HeaderLength 4 runs 4 to
        /// 9. With no segment measures, both segment indices and the segment are null.
        /// </summary>
        public void AddDatasMetadata(MeasuresInterval measureInterval, int measuresCount, List<double> graphInfoDatasSegment, int datasSegmentMeasuresCount)
        {
            var datasMetadataEndIndex = measureInterval.StartingIndex + (measuresCount * measureInterval.MeasureOffset) - 1;
            int? graphInfoDatasSegmentStartIndex;
            int? graphInfoDatasSegmentEndIndex;
            if (datasSegmentMeasuresCount > 0)
            {
                graphInfoDatasSegmentStartIndex = measureInterval.GetGraphInfoDatasSegmentCurrentIndex();
                graphInfoDatasSegmentEndIndex = measureInterval.GetGraphInfoDatasSegmentCurrentIndex() + (datasSegmentMeasuresCount * measureInterval.MeasureOffset) - 1;
            }
            else
            {
                graphInfoDatasSegmentStartIndex = null;
                graphInfoDatasSegmentEndIndex = null;
            }
            var newMetadata = new GraphInfoDatasMetadata(new GraphInfoDatasMetadataIndex(measureInterval.StartDate, measureInterval.StartingIndex, graphInfoDatasSegmentStartIndex),
                                                         new GraphInfoDatasMetadataIndex(measureInterval.EndDate, datasMetadataEndIndex, graphInfoDatasSegmentEndIndex),
                                                         datasSegmentMeasuresCount > 0 ? graphInfoDatasSegment : null);
            // Inserting moves later records up one position, so intervals after this one need
            // UpdateMeasuresIntervalsIndices and the following records may need
            // UpdateMetadatasIndices.
            this.DatasMetadatas.Insert(measureInterval.NewMetadataIndex, newMetadata);
            this.DatasMetadatasToSend.Add(newMetadata);
        }

        /// <summary>
        /// The single measure has the same start and end date and spans exactly MeasureOffset
        /// slots. Unlike AddDatasMetadata, the segment and its indices are always set.
        /// </summary>
        public GraphInfoDatasMetadata AddUniqueMeasureMetadata(MeasuresInterval measureInterval, DateTime date, List<double> graphInfoDatasSegment)
        {
            var datasMetadataEndIndex = measureInterval.StartingIndex + measureInterval.MeasureOffset - 1;
            var graphInfoDatasSegmentEndIndex = measureInterval.GetGraphInfoDatasSegmentCurrentIndex() + measureInterval.MeasureOffset - 1;
            var newMetadata = new GraphInfoDatasMetadata(new GraphInfoDatasMetadataIndex(date, measureInterval.StartingIndex, measureInterval.GetGraphInfoDatasSegmentCurrentIndex()),
                                                         new GraphInfoDatasMetadataIndex(date, datasMetadataEndIndex, graphInfoDatasSegmentEndIndex),
                                                         graphInfoDatasSegment);
            this.DatasMetadatas.Insert(measureInterval.NewMetadataIndex, newMetadata);
            this.DatasMetadatasToSend.Add(newMetadata);
            return newMetadata;
        }

        /// <summary>
        /// With one record from day 5 to day 10 and a provider from day 1 to day 20, the loop adds
        /// day 1 to just before day 5 at position 0 and moves start to 1 ms after day 10. The check
        /// after the loop then adds the rest, up to day 20, at position 1.
        /// </summary>
        public List<MeasuresInterval> GetAvailableMeasuresIntervals(IDataProvider dp, int measureOffset, int headerLength)
        {
            List<MeasuresInterval> measuresIntevals = new List<MeasuresInterval>();
            DateTime start = dp.getFirstDataDate(), end = dp.getLastDataDate();

            for (int i = 0; i < DatasMetadatas.Count; i++)
            {
                if (start == DatasMetadatas[i].Start.Date && end == DatasMetadatas[i].End.Date)
                    break;
                if (start < DatasMetadatas[i].Start.Date && end < DatasMetadatas[i].Start.Date)
                {
                    measuresIntevals.Add(new MeasuresInterval(start, end, i, measureOffset, headerLength, DatasMetadatas));
                    break;
                }
                if (start < DatasMetadatas[i].Start.Date)
                {
                    measuresIntevals.Add(new MeasuresInterval(start, DatasMetadatas[i].Start.Date.AddMilliseconds(-1), i, measureOffset, headerLength, DatasMetadatas));
                    if (end <= DatasMetadatas[i].End.Date)
                        break;
                    start = DatasMetadatas[i].End.Date.AddMilliseconds(1);
                }
                else if (start <= DatasMetadatas[i].End.Date)
                {
                    if (end <= DatasMetadatas[i].End.Date)
                        break;
                    start = DatasMetadatas[i].End.Date.AddMilliseconds(1);
                }
            }
            // Catches an empty list, where the whole span is one gap, and any remainder past the
            // last record's end.
            if (DatasMetadatas.Count == 0 || start > DatasMetadatas[DatasMetadatas.Count - 1].End.Date)
                measuresIntevals.Add(new MeasuresInterval(start, end, DatasMetadatas.Count, measureOffset, headerLength, DatasMetadatas));

            return measuresIntevals;
        }

        public void UpdateMeasuresIntervalsIndices(List<MeasuresInterval> measuresIntevals, int measureIntervalStartIndex, int metadataIndexShiftSize, int startingIndexShiftSize)
        {
            for(var i = measureIntervalStartIndex; i < measuresIntevals.Count; i++)
            {
                measuresIntevals[i].NewMetadataIndex += metadataIndexShiftSize;
                measuresIntevals[i].StartingIndex += startingIndexShiftSize;
            }
        }

        /// <summary>
        /// Segment indices move only for records sharing the very same segment list object as the
        /// first shifted record, since they are positions in that list; if that record has no
        /// segment, none move. A shift of 4 turns 10 and 15 into 14 and 19.
        /// </summary>
        public void UpdateMetadatasIndices(int metadatasStartIndex, int indicesShiftSize)
        {
            for (var i = metadatasStartIndex; i < DatasMetadatas.Count; i++)
            {
                DatasMetadatas[i].Start.Index += indicesShiftSize;
                DatasMetadatas[i].End.Index += indicesShiftSize;
                if (DatasMetadatas[i].GraphInfoDatasSegment != null &&
                    DatasMetadatas[metadatasStartIndex].GraphInfoDatasSegment == DatasMetadatas[i].GraphInfoDatasSegment)
                {
                    if (DatasMetadatas[i].Start.GraphInfoDatasSegmentIndex != null)
                        DatasMetadatas[i].Start.GraphInfoDatasSegmentIndex += indicesShiftSize;
                    if (DatasMetadatas[i].End.GraphInfoDatasSegmentIndex != null)
                        DatasMetadatas[i].End.GraphInfoDatasSegmentIndex += indicesShiftSize;
                }
            }
        }

        /// <summary>
        /// Walks backwards so RemoveAt never moves an unvisited entry. Nulling segments on shared
        /// objects makes intervals linked to them fall back to HeaderLength.
        /// </summary>
        public void ClearDatasMetadatasToSend()
        {
            for (var i = this.DatasMetadatasToSend.Count - 1; i > -1; i--)
            {
                var metadata = this.DatasMetadatasToSend[i];
                metadata.ClearGraphInfoDatasSegment();
                this.DatasMetadatasToSend.RemoveAt(i);
            }
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public enum GraphSymbolType
        {
            NONE,
            ALEA,
            SQUARE,
            DIAMOND,
            TRIANGLE,
            CIRCLE,
            XCROSS,
            PLUS,
            STAR,
            TRIANGLEDOWN,
            HDASH,
            VDASH
        }

        /// <summary>
        /// The true argument makes names camel case, such as "bar", while GraphSymbolType and
        /// GraphLineType keep upper case.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter), true)]
        public enum GraphType
        {
            LINE,
            BAR,
            STICK,
            POINT
        }

        public class GraphLine
        {
            public bool? fill { get; set; }
            public float[] fillingColor { get; set; }
            public GraphSymbolType? symbol { get; set; }
            public GraphLineType? type { get; set; }
            public int? width { get; set; }

            [JsonConverter(typeof(StringEnumConverter))]
            public enum GraphLineType
            {
                STANDARD,
                START,
                MIDDLE,
                END
            }
        }

        public class GraphBar
        {
            public bool? border { get; set; }
        }

        public class GraphStick
        {
            public int? width { get; set; }
        }

        public class GraphPoint
        {
            public bool? fill { get; set; }
            public GraphSymbolType? symbol { get; set; }
            public int? symbolSize { get; set; }
        }
    }

    /// <summary>
    /// A gap to load: its dates, the position its record will take in DatasMetadatas, its first
    /// index, the slots per measure, and the segment index used when no neighbour has a segment.
    /// </summary>
    public class MeasuresInterval
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int NewMetadataIndex { get; set; }
        public int StartingIndex { get; set; }
        public int MeasureOffset { get; set; }
        public int HeaderLength { get; set; }
        public GraphInfoDatasMetadata LinkedMetadata { get; set; }
        public bool LinkedMetadataIsBefore { get; set; }

        public MeasuresInterval(DateTime startDate, DateTime endDate, int newMetadataIndex, int measureOffset, int headerLength, List<GraphInfoDatasMetadata> datasMetadatas)
        {
            this.StartDate = startDate;
            this.EndDate = endDate;
            this.NewMetadataIndex = newMetadataIndex;
            this.MeasureOffset = measureOffset;
            this.HeaderLength = headerLength;
            this.StartingIndex = 0;
            this.LinkedMetadata = null;
            InitMeasuresInterval(datasMetadatas);
        }

        /// <summary>
        /// It links to the preceding record when inserting at the end, or when the record at that
        /// point lacks a segment but the one before has one; an End.Index of 15 then gives 16.
        /// Otherwise it takes over the following record's Start.Index, so that record must be
        /// shifted. An empty list leaves no link and a StartingIndex of 0.
        /// </summary>
        public void InitMeasuresInterval(List<GraphInfoDatasMetadata> datasMetadatas)
        {
            var datasMetadatasCount = datasMetadatas.Count;
            if (datasMetadatasCount > 0)
            {
                if (this.NewMetadataIndex > datasMetadatas.Count - 1 ||
                    (datasMetadatas[this.NewMetadataIndex].GraphInfoDatasSegment == null && this.NewMetadataIndex - 1 >= 0 && datasMetadatas[this.NewMetadataIndex - 1].GraphInfoDatasSegment != null))
                {
                    this.LinkedMetadataIsBefore = true;
                    this.LinkedMetadata = datasMetadatas[this.NewMetadataIndex - 1];
                    this.StartingIndex = this.LinkedMetadata.End.Index + 1;
                    return;
                }
                this.LinkedMetadataIsBefore = false;
                this.LinkedMetadata = datasMetadatas[this.NewMetadataIndex];
                this.StartingIndex = this.LinkedMetadata.Start.Index;
            }
        }

        /// <summary>
        /// New values go one past the linked segment's end when the link precedes, at its start
        /// when the link follows, and at HeaderLength when there is no link or no segment.
        /// </summary>
        public int GetGraphInfoDatasSegmentCurrentIndex()
        {
            if (this.LinkedMetadata != null)
            {
                if (this.LinkedMetadata.GraphInfoDatasSegment != null)
                {
                    if (this.LinkedMetadataIsBefore)
                        return this.LinkedMetadata.End.GraphInfoDatasSegmentIndex.Value + 1;
                    return this.LinkedMetadata.Start.GraphInfoDatasSegmentIndex.Value;
                }
            }
            return this.HeaderLength;
        }
    }

    /// <summary>
    /// Start and End hold the dates and indices of a loaded range. Several records can share one
    /// segment list, which UpdateMetadatasIndices compares by reference.
    /// </summary>
    public class GraphInfoDatasMetadata
    {
        public GraphInfoDatasMetadataIndex Start { get; set; }
        public GraphInfoDatasMetadataIndex End { get; set; }
        public List<double> GraphInfoDatasSegment { get; set; }

        public GraphInfoDatasMetadata(GraphInfoDatasMetadataIndex start, GraphInfoDatasMetadataIndex end, List<double> graphInfoDatasSegment)
        {
            this.Start = start;
            this.End = end;
            this.GraphInfoDatasSegment = graphInfoDatasSegment;
        }

        public void ClearGraphInfoDatasSegment()
        {
            this.Start.GraphInfoDatasSegmentIndex = null;
            this.End.GraphInfoDatasSegmentIndex = null;
            this.GraphInfoDatasSegment = null;
        }
    }

    public class GraphInfoDatasMetadataIndex
    {
        public DateTime Date { get; set; }
        public int Index { get; set; }
        public int? GraphInfoDatasSegmentIndex { get; set; }

        public GraphInfoDatasMetadataIndex(DateTime date, int index, int? graphInfoDatasSegmentIndex)
        {
            this.Date = date;
            this.Index = index;
            this.GraphInfoDatasSegmentIndex = graphInfoDatasSegmentIndex;
        }
    }
}

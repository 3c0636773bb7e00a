/*
 * Holds the graph model types: a base element with a nullable index and a name that sorts by
 * index, a subclass that adds a device and a number to build a compound name, and a general
 * settings object for display and date-range options with a reset to defaults.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using com.zalrenex.welrilio.view;

namespace com.zalrenex.welrilio.model
{
    public abstract class GraphElement : IComparable<GraphElement>
    {
        /// <summary>
        /// Nullable, so a deserialized element may carry no index, but sorting through CompareTo
        /// requires it on both sides.
        /// </summary>
        public int? index { get; set; }

        public string name { get; set; }

        public GraphElement()
        {
        }

        public GraphElement(int index, string name)
        {
            this.index = index;
            this.name = name;
        }


        public virtual string GetJName()
        {
            return name;
        }

        public virtual int CompareTo(GraphElement graphEl)
        {
            // Orders ascending by index; .Value throws InvalidOperationException when either
            // element has no index.
            return index.Value.CompareTo(graphEl.index.Value);
        }
    }

    public class GraphBaseInfo : GraphElement
    {
        public string device { get; set; }

        public int nameNumber { get; set; }

        public GraphBaseInfo()
        {
        }

        public GraphBaseInfo(string device, int index, string name, int nameNumber) : base(index, name)
        {
            this.device = device;
            this.nameNumber = nameNumber;
        }

        /// <summary>
        /// Copies the base fields from a GraphInfo, whose index must be set because .Value is read
        /// here.
        /// </summary>
        public GraphBaseInfo(GraphInfo graphInfo) : this(graphInfo.device, graphInfo.index.Value, graphInfo.name, graphInfo.nameNumber)
        {
        }

        public override string GetJName()
        {
            // Joins name, number and device with underscores, e.g. name "temp", nameNumber 2,
            // device "A1" gives "temp_2_A1".
            return base.GetJName() + '_' + nameNumber.ToString() + "_" + device;
        }
    }

    public class GraphGeneral
    {
        public int[] backgroundColor { get; set; }

        public string dateRangeSelectedId { get; set; }

        public DateTime? endDateRange { get; set; }

        public DateTime? from { get; set; }

        public bool? isDefault { get; set; }

        public bool? showGridX { get; set; }

        public DateTime? startDateRange { get; set; }

        public int? tableFractionDigitsNumber { get; set; }

        public bool? tableRound { get; set; }

        public DateTime? to { get; set; }

        public void ToDefault()
        {
            // Resets display options only; startDateRange and endDateRange keep their current
            // values.
            backgroundColor = null;
            dateRangeSelectedId = null;
            from = null;
            isDefault = true;
            showGridX = true;
            tableFractionDigitsNumber = 4;
            tableRound = true;
            to = null;
        }
    }
}

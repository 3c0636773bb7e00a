/*
 * Bundles how a data series is shown, with its colour and a graph settings object, plus a separate
 * class for axis settings. Both classes implement IDataProviderPresentation and only store values.
 */
using System.Drawing;

namespace com.zalrenex.welrilio.view
{
    public class DataProviderPresentation : IDataProviderPresentation
    {
        /*
        * Members
        */
        private Color _color;
        /// <summary>
        /// A new presentation starts with default line settings. Assigning GraphConfig replaces
        /// them with any other IDataProviderGraph.
        /// </summary>
        private IDataProviderGraph _graphConfig = new DataProviderGraphLine();

        /*
        * Constructors
        */
        public DataProviderPresentation() { }

        /*
         * Accessors
         */
        public Color Color
        {
            get { return _color; }
            set { _color = value; }
        }
        public IDataProviderGraph GraphConfig
        {
            get { return _graphConfig; }
            set { _graphConfig = value; }
        }
    }

    public class DataProviderGraphAxis : IDataProviderPresentation
    {
        /*
         * Members
         */
        private AxisSide _side = AxisSide.UNDEFINED;
        /// <summary>
        /// Both bounds stay null until set.
        /// </summary>
        private double? _min = null;
        private double? _max = null;
        private bool _showGrid = true;

        /*
         * Constructors
         */
        public DataProviderGraphAxis() { }

        /*
        * Accessors
        */
        public AxisSide Side
        {
            get { return _side; }
            set { _side = value; }
        }
        public double? Min
        {
            get { return _min; }
            set { _min = value; }
        }
        public double? Max
        {
            get { return _max; }
            set { _max = value; }
        }
        public bool ShowGrid
        {
            get { return _showGrid; }
            set { _showGrid = value; }
        }

        public enum AxisSide
        {
            NONE,
            LEFT,
            RIGHT,
            UNDEFINED
        }
    }
}

/*
 * Holds per-series drawing settings for graphs, with one class for each style (line, stick,
 * points, bar). All of them implement IDataProviderGraph, so a presentation can carry any of them.
 * The classes only hold properties and have no logic; their field initialisers set the values a
 * new instance starts with. The points settings reuse the symbol enumeration nested in the line
 * settings.
 */
using System;
using System.Drawing;

namespace com.zalrenex.welrilio.view
{
    public class DataProviderGraphLine : IDataProviderGraph
    {
        /*
        * Members
        */
        private GraphLineType _lineType;
        /// <summary>
        /// The line width defaults to 0.5, half the stick default of 1.
        /// </summary>
        private double _width = 0.5;
        private Color? _fillColor = null;
        /// <summary>
        /// Stays null until set; the string is stored as given.
        /// </summary>
        private string _fillTo = null;
        /// <summary>
        /// Line symbols start at ALEA, while point series start at NONE.
        /// </summary>
        private GraphSymbolType _symbolType = GraphSymbolType.ALEA;

        /*
         * Constructors
         */
        public DataProviderGraphLine() { }

        /*
         * Accessors
         */
        public double Width
        {
            get { return _width; }
            set { _width = value; }
        }
       
        public Color? FillColor
        {
            get { return _fillColor; }
            set { _fillColor = value; }
        }
        public string FillTo
        {
            get { return _fillTo; }
            set { _fillTo = value; }
        }
        public GraphLineType LineType
        {
            get { return _lineType; }
            set { _lineType = value; }
        }
        public GraphSymbolType SymbolType
        {
            get { return _symbolType; }
            set { _symbolType = value; }
        }

        /*
         * Enum
         */
        public enum GraphLineType {
            STANDARD,
            SMOOTH,
            FORWARD_STEP,
            REARWARD_STEP,
            FORWARD_SEGMENT,
            REARWARD_SEGMENT
        }

        public enum GraphSymbolType {
            NONE,
            ALEA,
            Square,
            Diamond,
            Triangle,
            Circle,
            XCross,
            Plus,
            Star,
            TriangleDown,
            HDash,
            VDash
        }
    }

    public class DataProviderGraphStick : IDataProviderGraph
    {
        /*
        * Members
        */
        private double _width = 1;

        /*
         * Constructors
         */
        public DataProviderGraphStick() { }

        /*
         * Accessors
         */
        public double Width
        {
            get { return _width; }
            set { _width = value; }
        }
    }

    public class DataProviderGraphPoints : IDataProviderGraph
    {
        /*
        * Members
        */
        private double _size = 7;
        /// <summary>
        /// Has no initialiser, so this starts as NONE, the first member of the shared enumeration.
        /// </summary>
        private DataProviderGraphLine.GraphSymbolType _symbolType;
        /// <summary>
        /// False unless set.
        /// </summary>
        private bool _fill;

        /*
         * Constructors
         */
        public DataProviderGraphPoints() { }

        /*
         * Accessors
         */
        public DataProviderGraphLine.GraphSymbolType SymbolType
        {
            get { return _symbolType; }
            set { _symbolType = value; }
        }
        public double Size
        {
            get { return _size; }
            set { _size = value; }
        }
        public bool Fill
        {
            get { return _fill; }
            set { _fill = value; }
        }
    }

    public class DataProviderGraphBar : IDataProviderGraph
    {
        /*
         * Members
         */
        private bool _borderVisible = true;
        /// <summary>
        /// Stays null until a second colour is assigned.
        /// </summary>
        private Color? _secondColor = null;

        /*
         * Constructors
         */
        public DataProviderGraphBar() { }

        /*
         * Accessors
         */
        public Color? SecondColor
        {
            get { return _secondColor; }
            set { _secondColor = value; }
        }
        public bool BorderVisible
        {
            get { return _borderVisible; }
            set { _borderVisible = value; }
        }
    }
}

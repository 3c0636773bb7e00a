using com.zalrenex.wijilib;
using System;

namespace com.zalrenex.welrilio.model
{
    /// <summary>
    /// Describes one edge found in an echo trace. Positions are stored as sample indices into the
    /// echo and are turned into distances only on read, through the echo's getXValue.
    /// </summary>
    public class EdgeInfo
    {
        private EchoInfo _echo;

        /// <summary>
        /// the distance at which an echo was received as an index in the sonarsamples values.<br />
        /// Multiply by sample rate to get the distance.
        /// </summary>
        private int _edgeIndice;

        private int _edgeBeginIndice;

        private int _edgeEndIndice;

        /// <summary>
        /// Index from which the echo held no edge, read back through NothingSince.
        /// </summary>
        private int _nothingSinceIndice;

        /// <summary>
        /// The value of the echo at EdgeDistance (in percentage)
        /// </summary>
        private byte _edgeValue;

        private bool _containsValue;

        /// <summary>
        /// Starts false and is set only through setCritical; the constructor also clears it.
        /// </summary>
        private bool _isCritical = false;

        /// <summary>
        /// the echo in which this information is found.
        /// </summary>
        public EchoInfo EchoInfo
        {
            get { return _echo; }
        }

        /// <summary>
        /// the distance at which an edge was found. In the samples distance, not in cm!
        /// </summary>
        public double EdgeDistance
        {
            get { return _echo.getXValue(_edgeIndice); }
        }

        public int EdgeIndice
        {
            get { return _edgeIndice; }
        }

        internal int EdgeBeginIndice
        {
            get { return _edgeBeginIndice; }
        }

        public double EdgeBegin
        {
            get { return _echo.getXValue(_edgeBeginIndice); }
        }

        internal int EdgeEndIndice
        {
            get { return _edgeEndIndice; }
        }

        public double EdgeEnd
        {
            get { return _echo.getXValue(_edgeEndIndice); }
        }

        /// <summary>
        /// Only the end index can change after construction, so a caller that widens an edge keeps
        /// its begin and peak positions.
        /// </summary>
        internal void ChangeEndIndice(int endIndice)
        {
            _edgeEndIndice = endIndice;
        }

        public double NothingSince
        {
            get { return _echo.getXValue(_nothingSinceIndice); }
        }

        public byte EdgeValue
        {
            get { return _edgeValue; }
        }

        public bool ContainsValue => _containsValue;

        /// <summary>
        /// The indices are taken as given, with no check that nothingsince &lt;= edgeBegin &lt;=
        /// edgeDistance &lt;= edgeEnd or that they lie inside the echo's samples.
        /// </summary>
        public EdgeInfo(EchoInfo echo, int nothingsince, int edgeBegin, int edgeDistance, int edgeEnd, byte value, bool containsValue)
        {
            _echo = echo;
            _nothingSinceIndice = nothingsince;
            _edgeBeginIndice = edgeBegin;
            _edgeIndice = edgeDistance;
            _edgeEndIndice = edgeEnd;
            _edgeValue = value;
            _containsValue = containsValue;
            _isCritical = false;
        }

        internal void setHasValue(bool p)
        {
            this._containsValue = p;
        }

        internal void setCritical(bool p)
        {
            this._isCritical = p;
        }

        public Boolean isCritical()
        {
            return this._isCritical;
        }
    }
}

/*
 * Records one edge found in an echo: the sample indices where it lies, begins and ends, and since
 * when nothing was seen, plus a byte value, a flag saying whether that value is present, and a
 * critical mark that starts false. Each position is kept as an index and turned into an x value
 * through the echo's getXValue on every read.
 */
using System;

namespace com.zalrenex.binary
{
    public class EdgeInfo
    {
        private EchoInfo _echo;

        private int _edgeIndice;
        private int _edgeBeginIndice;
        private int _edgeEndIndice;

        private int _nothingSinceIndice;

        private Byte _edgeValue;
        private Boolean _containsValue;

        private Boolean _isCritical;


        public EchoInfo EchoInfo => _echo;
        public double EdgeDistance => _echo.getXValue(_edgeIndice);

        internal int EdgeBeginIndice => _edgeBeginIndice;

        public double EdgeBegin => _echo.getXValue(_edgeBeginIndice);
        internal int EdgeEndIndice => _edgeEndIndice;

        public double EdgeEnd => _echo.getXValue(_edgeEndIndice);

        /// <summary>
        /// Only the end index can change after construction; the begin, edge and nothing-since
        /// indices keep the values the constructor was given.
        /// </summary>
        internal void ChangeEndIndice(int endIndice)
        {
            _edgeEndIndice = endIndice;
        }

        public double NothingSince => _echo.getXValue(_nothingSinceIndice);
        public Byte EdgeValue => _edgeValue;
        public Boolean ContainsValue => _containsValue;

        public EdgeInfo(EchoInfo echo, int nothingsince, int edgeBegin, int edgeDistance, int edgeEnd, Byte value, Boolean containsValue)
        {
            this._echo = echo;
            _nothingSinceIndice = nothingsince;
            this._edgeBeginIndice = edgeBegin;
            this._edgeIndice = edgeDistance;
            this._edgeEndIndice = edgeEnd;
            this._edgeValue = value;
            this._containsValue = containsValue;
            this._isCritical = false;
        }

        internal void setCritical(Boolean p)
        {
            this._isCritical = p;
        }

        public Boolean isCritical() {
            return this._isCritical;
        }
   }

}

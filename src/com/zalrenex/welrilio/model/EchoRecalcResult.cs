/*
 * Holds the result of an echo recalculation: computed echo bytes, distance, flags and extra
 * values, all set once by the constructor.
 */
using System;
using System.Collections.Generic;

namespace com.zalrenex.welrilio.model
{
    public class EchoRecalcResult
    {
        public byte[] CalculatedEcho;
        public int CalculatedDistance;
        public int Flags;
        public List<object> Extras;

        public EchoRecalcResult(byte[] calcEcho, int distance, int flags, List<object> extras)
        {
            this.CalculatedDistance = distance;
            this.CalculatedEcho = calcEcho;
            this.Flags = flags;
            this.Extras = extras;
        }

    }
}

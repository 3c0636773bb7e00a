/*
 * Read-only snapshot of a sensor's link: name, id, address, signal level in dBm, timing and
 * polling state, plus a Previous copy of several of these values for comparison with the current
 * ones.
 */
using System;

namespace com.zalrenex.wijilib
{
    public interface ISensorLinkInfo
    {
        string SensorName { get; }
        ulong SensorId { get; }
        int TimeElapsed { get; }
        int Address { get; }
        float DBM { get; }
        int getTimeBeforeNextPoll();
        int KnownTimer { get; }
        DateTime LastSeen { get; }
        int LastSeenInt { get; }
        bool Poll { get; }

        int PreviousAddress { get; }
        float PreviousDBM { get; }
        DateTime PreviousLastSeen { get; }
        int PreviousLastSeenInt { get; }
        bool PreviousPoll { get; }
    }
}

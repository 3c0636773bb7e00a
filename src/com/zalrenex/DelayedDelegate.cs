/*
 * Runs delegates after a delay by keeping one shared list of entries, each pairing a delegate with
 * its due time and arguments, and polling that list with a timer every 250 ms. Add appends an
 * entry under the list lock. On each tick RunDelegates collects the due entries, then removes and
 * invokes each one in turn, discarding any exception. The lock on the timer keeps the work of
 * different ticks from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Timers;

namespace com.zalrenex
{
    public static class DelayedDelegate
    {
        static Timer runDelegates = null;

        static List<KeyValuePair<Delegate, KeyValuePair<DateTime, Object[]>>> delayedDelegates = new List<KeyValuePair<Delegate, KeyValuePair<DateTime, object[]>>>();
        static bool _isRunning = false;

        static DelayedDelegate()
        {
            runDelegates = new Timer();
            runDelegates.Interval = 250;

            runDelegates.Elapsed += RunDelegates;

            runDelegates.Enabled = true;
        }

        /// <summary>
        /// delay is in milliseconds from now, and a zero or negative delay is due at the next tick.
        /// Example: a delay of 1000 runs at the first tick at least one second later, so it can be
        /// up to about 250 ms late.
        /// </summary>
        public static void Add(Delegate method, int delay, params Object[] parameters)
        {
            lock (delayedDelegates)
                delayedDelegates.Add(new KeyValuePair<Delegate, KeyValuePair<DateTime, object[]>>(method, new KeyValuePair<DateTime, object[]>(DateTime.Now + TimeSpan.FromMilliseconds(delay), parameters)));
        }

        static void RunDelegates(object sender, EventArgs e)
        {
            try
            {
                // Quick exit for a tick that overlaps a running one. The flag is tested again
                // under the lock because two ticks can both pass this first test.
                if (_isRunning)
                {
                    return;
                }

                lock (runDelegates)
                {
                    if (_isRunning)
                    {
                        return;
                    }
                    _isRunning = true;

                    List<KeyValuePair<Delegate, KeyValuePair<DateTime, object[]>>> toRun = null;
                    try
                    {
                        // Add takes the list lock too, so the list cannot change during the scan. The
                        // empty catch drops a failed scan, and due entries are picked up on a later tick.
                        lock (delayedDelegates)
                        foreach (KeyValuePair<Delegate, KeyValuePair<DateTime, object[]>> kvp in delayedDelegates)
                        {
                            if (DateTime.Now >= kvp.Value.Key)
                            {
                                if (toRun == null)
                                {
                                    toRun = new List<KeyValuePair<Delegate, KeyValuePair<DateTime, object[]>>>();
                                }
                                toRun.Add(kvp);
                            }
                        }
                    }
                    catch
                    {
                    }
                    if (toRun != null)
                    {
                        foreach (KeyValuePair<Delegate, KeyValuePair<DateTime, object[]>> kvp in toRun)
                        {
                            // Each entry leaves the list before its delegate runs. A delegate that
                            // calls Add again therefore schedules a fresh entry, and a delegate
                            // that throws is not retried.
                            lock (delayedDelegates)
                                delayedDelegates.Remove(kvp);
                            try
                            {
                                // The stored array is passed as the arguments, and a count or type
                                // mismatch throws and is dropped. The call runs on the timer's
                                // thread, not on the thread that called Add.
                                kvp.Key.DynamicInvoke(kvp.Value.Value);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            _isRunning = false;
        }
    }
}

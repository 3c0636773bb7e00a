/*
 * Provides one process-wide ArrayList, wrapped for synchronized access and shared through a static
 * field.
 */
using System.Collections;

namespace com.zalrenex.comport
{
    public static class Threads
    {
        public static ArrayList threads = ArrayList.Synchronized(new ArrayList());
    }
}

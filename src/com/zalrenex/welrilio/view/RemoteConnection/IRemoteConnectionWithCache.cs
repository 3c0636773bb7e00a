/*
 * Remote connection that adds only InvalidateCache to IRemoteConnection.
 */
using System;

namespace com.zalrenex.welrilio.view.RemoteConnection
{
    public interface IRemoteConnectionWithCache : IRemoteConnection, IDisposable
    {
        void InvalidateCache();
    }
}

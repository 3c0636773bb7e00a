using System;

namespace com.zalrenex.welrilio.view.RemoteConnection
{
    /// <summary>
    /// A remote connection was opened or lost; Exception is the cause of a loss, when there is one.
    /// </summary>
    public class ConnectionStatusChangedEventArgs : EventArgs
    {
        public ConnectionStatusChangedEventArgs(bool isConnected, string message, Exception exception)
        {
            IsConnected = isConnected;
            Message = message;
            Exception = exception;
        }

        public bool IsConnected { get; private set; }

        public string Message { get; private set; }

        public Exception Exception { get; private set; }
    }
}

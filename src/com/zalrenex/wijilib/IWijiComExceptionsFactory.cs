using System;

namespace com.zalrenex.wijilib
{
    /// <summary>
    /// Builds the exceptions thrown by the communication layer (see WijiComExceptionsFactory).
    /// </summary>
    public interface IWijiComExceptionsFactory
    {
        Exception getCommandException(string command);
        Exception getCanceledException();
        Exception getSensorNameException();
        Exception getSensorNameException(string message);
        Exception getComException(String message, Exception ex);
        bool isCriticalException(Exception ex);
    }
}

using System;

namespace com.zalrenex.welrilio.view.RemoteConnection
{
    /// <summary>
    /// A remote operation that failed; ErrorCode is one of RemoteConnectionErrorCodes.
    /// </summary>
    public class RemoteConnectionException : Exception
    {
        public RemoteConnectionException(string errorCode, string protocol, string operation, string details, Exception innerException = null)
            : base(protocol + " " + operation + ": " + (details ?? innerException?.Message ?? errorCode), innerException)
        {
            ErrorCode = errorCode;
            Protocol = protocol;
            Operation = operation;
        }

        public string ErrorCode { get; private set; }

        public string Protocol { get; private set; }

        public string Operation { get; private set; }
    }
}

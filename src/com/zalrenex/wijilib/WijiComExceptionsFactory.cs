/*
 * Single shared factory for the library's communication exceptions. Each creator is paired with a
 * method that returns the matching type, so callers can test caught exceptions without naming the
 * classes. It also sorts exceptions into critical and cancellation cases.
 */
using com.zalrenex.wijilib;
using System;

namespace com.zalrenex.wijilib {
    public sealed class WijiComExceptionsFactory : IWijiComExceptionsFactory {
        private static WijiComExceptionsFactory _instance = new WijiComExceptionsFactory();

        public static WijiComExceptionsFactory Instance { get { return _instance; } }

        private WijiComExceptionsFactory() { }

        public Exception getCommandException(string command) {
            return new CommunicationException(command);
        }

        public Type getCommandExceptionType() {
            return typeof(CommunicationException);
        }

        public Exception getCanceledException() {
            return new CommunicationCanceledException();
        }

        public Type getCanceledExceptionType() {
            return typeof(CommunicationCanceledException);
        }

        public Exception getSensorNameException() {
            return new SensorNameException();
        }

        public Exception getSensorNameException(string message) {
            return new SensorNameException(message);
        }

        public Type getSensorNameExceptionType() {
            return typeof(SensorNameException);
        }

        public Exception getComException(String message, Exception ex) {
            return new ComException(message, ex);
        }

        public Type getComExceptionType() {
            return typeof(ComException);
        }

        /// <summary>
        /// Compares exact types: null is not critical and neither is a plain
        /// CommunicationException, but any other type is, even one derived from
        /// CommunicationException.
        /// </summary>
        public bool isCriticalException(Exception ex) {
            return ex != null && ex.GetType() != typeof(CommunicationException);
        }

        /// <summary>
        /// Uses is, so types derived from the cancel exception also count as a cancel.
        /// </summary>
        public bool isCancel(Exception ex) {
            return ex is CommunicationCanceledException;
        }
    }
}

/*
 * Defines the exception types this library uses for communication failures. Each type offers the
 * usual message, inner-exception and serialization constructors. LongCommunicationException and
 * CommunicationCanceledException put fixed Japanese text before the caller's message, and their
 * parameterless forms use a fixed text as well. The other types pass the message through
 * unchanged. ComException derives from ApplicationException, while the rest derive from Exception
 * directly, so a handler that catches only ApplicationException will not see the other types.
 */
using System;

namespace com.zalrenex.wijilib
{
    public class CommunicationException : Exception
    {
        public CommunicationException() { }
        public CommunicationException(String message) : base(message) { }
        public CommunicationException(String message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Protected constructor that rebuilds the exception from SerializationInfo, as base
        /// Exception serialization expects.
        /// </summary>
        protected CommunicationException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Signals that communication stayed blocked too long; the given detail follows the fixed
    /// prefix in both message constructors.
    /// </summary>
    public class LongCommunicationException : Exception
    {
        public LongCommunicationException() : base("torLongCommunicationExceptionMsg") { }
        public LongCommunicationException(String message) : base("通信が長時間ブロックされました。詳細:" + message) { }
        public LongCommunicationException(String message, Exception inner) : base("通信が長時間ブロックされました。詳細：" + message, inner) { }
        protected LongCommunicationException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Signals a cancelled communication; the given reason is appended after the fixed prefix.
    /// </summary>
    public class CommunicationCanceledException : Exception
    {
        public CommunicationCanceledException() : base("通信がキャンセルされました。") { }
        public CommunicationCanceledException(String message) : base("通信がキャンセルされました。原因:" + message) { }
        public CommunicationCanceledException(String message, Exception inner) : base("通信がキャンセルされました。原因:" + message, inner) { }
        protected CommunicationCanceledException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// 適切な通信対象を見つけることができなかったとき
    /// </summary>
    public class SensorNameException : Exception
    {
        public SensorNameException() { }
        public SensorNameException(String message) : base(message) { }
        public SensorNameException(String message, Exception inner) : base(message, inner) { }
        protected SensorNameException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

    }

    /// <summary>
    /// Unlike the other types, it derives from ApplicationException, so code catching that base
    /// type also catches this one.
    /// </summary>
    public class ComException : ApplicationException
    {
        public ComException() { }
        public ComException(String message) : base(message) { }
        public ComException(String message, Exception inner) : base(message, inner) { }
        protected ComException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}

// Stand-in for M2Mqtt (uPLibrary.Networking.M2Mqtt.Messages and .Exceptions): event arguments, CONNACK codes, exception.
using System;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// Return codes of the broker's CONNACK.
    /// </summary>
    public static class MqttMsgConnack
    {
        public const byte CONN_ACCEPTED = 0x00;
    }

    /// <summary>
    /// A message received on a subscribed topic.
    /// </summary>
    public class MqttMsgPublishEventArgs : EventArgs
    {
        public string Topic { get; private set; }
        public byte[] Message { get; private set; }

        public MqttMsgPublishEventArgs(string topic, byte[] message)
        {
            Topic = topic;
            Message = message;
        }
    }

    /// <summary>
    /// A published message has left (QoS 0) or the broker has acknowledged it (QoS 1 and 2).
    /// </summary>
    public class MqttMsgPublishedEventArgs : EventArgs
    {
        public ushort MessageId { get; private set; }

        public MqttMsgPublishedEventArgs(ushort messageId)
        {
            MessageId = messageId;
        }
    }
}

namespace uPLibrary.Networking.M2Mqtt.Exceptions
{
    /// <summary>
    /// The broker could not be reached or the connection to it failed.
    /// </summary>
    public class MqttCommunicationException : Exception
    {
        public MqttCommunicationException(string message)
            : base(message)
        {
        }

        public MqttCommunicationException(string message, Exception innerException)
            : base(message + ": " + innerException.Message, innerException)
        {
        }
    }
}

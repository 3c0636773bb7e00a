using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Remoting.Messaging;
using WebSockets.Common;

namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// Record of a web socket message received or sent by a <see cref="BaseWebService"/>.
    /// </summary>
    public class WSMsg
    {
        #region Static members

        /// <summary>
        /// Recording is off until this is set; while false, Send and Receive create nothing.
        /// </summary>
        public static bool AddMessages = false;
        /// <summary>
        /// Messages received and sent.
        /// </summary>
        public static BindingList<WSMsg> Messages = new BindingList<WSMsg>();

        /// <summary>
        /// Adds a sent message in Messages.
        /// </summary>
        public static void Send(string id, string message, BaseWebService origin)
        {
            if (AddMessages)
                new WSMsg(id, false, message, origin);
        }

        /// <summary>
        /// Adds a received message in Messages.
        /// </summary>
        public static void Receive(string id, string message, BaseWebService origin)
        {
            if (AddMessages)
                new WSMsg(id, true, message, origin);
        }
        #endregion
        #region Members
        private string _id;
        private DateTime _date;
        private bool _received;
        private string _msg;
        private string _type;
        /// <summary>
        /// Held weakly so the log does not keep a closed service alive.
        /// </summary>
        private WeakReference _origin;
        #endregion
        #region Constructor

        /// <summary>
        /// Constructs a new WSMsg.
        /// Register the message in <see cref="Messages"/>.
        /// </summary>
        public WSMsg(string id, bool received, string message, BaseWebService origin)
        {
            _id = id;
            _received = received;
            _msg = message;
            _date = DateTime.Now;

            try
            {
                // Non-JSON text is kept as sent, with no type and no origin, because the catch
                // skips the remaining assignments.
                var jsonMessageReceived = Newtonsoft.Json.Linq.JObject.Parse(_msg);
                string type = jsonMessageReceived.Value<string>("type");
                _type = type;
                _msg = jsonMessageReceived.ToString(Newtonsoft.Json.Formatting.Indented);
                _origin = new WeakReference(origin);
            }
            catch { }

            // The list is capped at 100 entries; once full, the oldest is dropped before each new
            // one is added.
            if (Messages.Count < 100)
                Messages.Add(this);
            else
            {
                Messages.RemoveAt(0);
                Messages.Add(this);
            }

        }
        #endregion
        public string ID { get { return _id; } }
        public DateTime At { get { return _date; } }
        public bool Received { get { return _received; } }
        public string Message { get { return _msg; } }
        public string Type { get { return _type; } }
        public BaseWebService Origin
        {
            get { if (_origin != null)
                    if (_origin.IsAlive)
                        return ((BaseWebService) _origin.Target);
                return null;
            } }
        public override string ToString()
        {
            return (_received ? "<< " : ">> ") + (_type != null ? _type + " " : "") + _date.ToString("HH:mm:ss");
            
        }
        // Equals() and GetHashCode() compare id, direction and date
        public override bool Equals(object obj)
        {
            WSMsg wsMsg = obj as WSMsg;
            if (wsMsg == null)
                return false;
            else
                return ((WSMsg)obj).ID == _id && ((WSMsg)obj)._received == _received && ((WSMsg)obj)._date == _date;
        }

        public override int GetHashCode()
        {
            // A null id makes this throw.
            return _id.GetHashCode() + _received.GetHashCode() + _date.GetHashCode();
        }

        /// <summary>
        /// Exposes the message itself and its summary text for list binding.
        /// </summary>
        public object Value { get { return this; } }
        public string Display { get { return ToString(); } }
    }

    /// <summary>
    /// This class can be used to write logs to the debug console (for services)
    /// or to the output window.
    /// </summary>
    public class WebSocketLogger : IWebSocketLogger
    {
        public void Information(Type type, string format, params object[] args)
        {
            // not important enough to output traces
        }

        public void Warning(Type type, string format, params object[] args)
        {
            System.Diagnostics.Trace.TraceWarning(format, args);
        }

        public void Error(Type type, string format, params object[] args)
        {
            System.Diagnostics.Trace.TraceError(format, args);
        }

        public void Error(Type type, Exception exception)
        {
            // The exception is passed as an argument so its text is not parsed as a format string.
            Error(type, "{0}", exception);
        }
    }
}

/*
 * Routes messages either to subscribers of a process-wide singleton or to the trace output. A
 * message whose type includes the forUser flag is raised through MessageForUserReceived when a
 * handler is attached, and in that case is not traced; every other message is written to Trace
 * with a timestamp.
 */
using System;
using System.Diagnostics;

namespace com.zalrenex
{
    public class MessageEventArgs : EventArgs
    {
        private TypeMessage _type;
        private string _message;
        private string _title;
        /// <summary>
        /// Handlers may set this to report that they dealt with the message.
        /// </summary>
        private bool _handled = false;

        public bool Handled
        {
            get { return _handled; }
            set { _handled = value; }
        }

        public TypeMessage Type
        {
            get { return _type; }
        }

        public string Message
        {
            get { return _message; }
        }

        public string Title
        {
            get { return _title; }
        }

        public MessageEventArgs(TypeMessage type, string message)
        {
            _type = type;
            _message = message;
        }

        public MessageEventArgs(TypeMessage type, string title, string message)
        {
            _type = type;
            _title = title;
            _message = message;
        }
    }
    public class MessageUriEventArgs : EventArgs
    {
        private TypeMessage _type;
        private string _message;

        public TypeMessage Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string Uri
        {
            get { return _message; }
            set { _message = value; }
        }

        public MessageUriEventArgs(TypeMessage type, string uri)
        {
            _type = type;
            _message = uri;
        }
    }
    public class MessageManager
    {
        public static bool isRunning = true;

        /// <summary>
        /// Created eagerly; the private constructor makes this the only instance.
        /// </summary>
        private static MessageManager _instance = new MessageManager();

        public event EventHandler<MessageEventArgs> MessageForUserReceived;
        public event EventHandler<MessageUriEventArgs> UriMessageForUserReceived;

        private MessageManager()
        {
        }

        public static MessageManager Instance
        {
            get { return _instance; }
        }

        public void sendMessage(TypeMessage type, string message)
        {
            // The forUser flag must be fully set in the type; other bits may be combined with it.
            if ((type & TypeMessage.forUser)==TypeMessage.forUser)
            {
                if (MessageForUserReceived != null)
                {
                    MessageForUserReceived(this, new MessageEventArgs(type,message));
                    // Returning here keeps handled user messages out of the trace.
                    return;
                }
            }
            Trace.WriteLine(DateTime.Now.ToString() + " : " + type.ToString() + " : " + message);
        }

        /// <summary>
        /// A call with no extra arguments binds to the two-parameter overload instead, so message
        /// is not formatted there.
        /// </summary>
        public void sendMessage(TypeMessage type, string message, params object[] args)
        {
            string str = message;
            try
            {
                // If formatting fails, for example from a placeholder index beyond args, the
                // unformatted message is sent.
                str = string.Format(message, args);
            }
            catch
            {
            }
            sendMessage(type,str);
        }
    }
}

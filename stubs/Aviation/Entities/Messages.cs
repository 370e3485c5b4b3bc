// Stand-in for the message log of the outside Garvelix.Aviation library: the messages the program
// shows (errors, warnings), kept in order, with an event for each new one.
using System;
using System.Collections.Generic;

namespace Garvelix.Aviation
{
    public enum MessageSeverity
    {
        Information,
        Warning,
        Error
    }

    /// <summary>One message for the user: its text, how serious it is and when it was raised.</summary>
    public class Message
    {
        readonly string text;
        readonly MessageSeverity severity;
        readonly DateTime time;

        public Message(string text, MessageSeverity severity)
        {
            this.text = text ?? string.Empty;
            this.severity = severity;
            this.time = DateTime.Now;
        }

        public string Text { get { return text; } }
        public MessageSeverity Severity { get { return severity; } }
        public DateTime Time { get { return time; } }

        public override string ToString()
        {
            return severity + ": " + text;
        }
    }

    public class MessageEventArgs : EventArgs
    {
        readonly Message message;

        public MessageEventArgs(Message message)
        {
            this.message = message;
        }

        public Message Message { get { return message; } }
    }

    /// <summary>
    /// The messages shown so far. ShowMessage may be called from any thread; MessageAdded is raised
    /// on the caller's thread after the message is stored.
    /// </summary>
    public class MessageLog
    {
        readonly List<Message> messages = new List<Message>();

        public event EventHandler<MessageEventArgs> MessageAdded;

        public void ShowMessage(Message message)
        {
            if (message == null) throw new ArgumentNullException("message");
            lock (messages)
            {
                messages.Add(message);
            }
            EventHandler<MessageEventArgs> handler = MessageAdded;
            if (handler != null) handler(this, new MessageEventArgs(message));
        }

        /// <summary>A copy of the messages so far, oldest first, taken under the log's lock.</summary>
        public Message[] GetMessagesSynchronized()
        {
            lock (messages)
            {
                return messages.ToArray();
            }
        }
    }
}

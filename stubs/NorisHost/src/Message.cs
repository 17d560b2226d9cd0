// Stands in for the ERP application server: its messages (Noris.Message, Noris.Srv.Message, MessageContainer).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Noris
{
    /// <summary>
    /// The host's messages. The host resolves a key from its catalogue; the stand-in shows the
    /// key (or text) with %0, %1… replaced by the arguments. Info and Warning are kept for the
    /// caller (NorisHost.Host.Messages); Error keeps the message and ends the function with an
    /// NrsException, as the host does.
    /// </summary>
    public partial class Message
    {
        protected Message() { }

        /// <summary>The key with its arguments, as the stand-in's catalogue "resolves" it.</summary>
        public static string GetMessage(string key, params object[] args) => Fill(key, args);

        public static string GetValue(string key) => GetMessage(key);

        public static void Info(string text, params object[] args) => NorisHost.Host.AddMessage("Info", Fill(text, args));

        public static void Warning(string text, params object[] args) => NorisHost.Host.AddMessage("Warning", Fill(text, args));

        public static void Error(string text, params object[] args)
        {
            string message = Fill(text, args);
            NorisHost.Host.AddMessage("Error", message);
            throw new Noris.Srv.NrsException(message);
        }

        /// <summary>Ends the function with the message when the condition holds.</summary>
        public static void Error(bool condition, string text, params object[] args)
        {
            if (condition) Error(text, args);
        }

        public static void Info(Noris.Srv.MessageContainer messages) => Info(messages.ToString());
        public static void Warning(Noris.Srv.MessageContainer messages) => Warning(messages.ToString());
        public static void Error(Noris.Srv.MessageContainer messages) => Error(messages.ToString());

        public static void InfoWithContext(int classNumber, int folderNumber, int recordNumber, string text, params object[] args) => Info(Context(classNumber, folderNumber, recordNumber) + Fill(text, args));
        public static void WarningWithContext(int classNumber, int folderNumber, int recordNumber, string text, params object[] args) => Warning(Context(classNumber, folderNumber, recordNumber) + Fill(text, args));
        public static void InfoWithContext(int classNumber, int folderNumber, int recordNumber, Noris.Srv.MessageContainer messages) => InfoWithContext(classNumber, folderNumber, recordNumber, messages.ToString());
        public static void WarningWithContext(int classNumber, int folderNumber, int recordNumber, Noris.Srv.MessageContainer messages) => WarningWithContext(classNumber, folderNumber, recordNumber, messages.ToString());
        public static void ErrorWithContext(int classNumber, int folderNumber, int recordNumber, Noris.Srv.MessageContainer messages) => ErrorWithContext(classNumber, folderNumber, recordNumber, messages.ToString());
        public static void ErrorWithContext(int classNumber, int folderNumber, int recordNumber, string text, params object[] args) => Error(Context(classNumber, folderNumber, recordNumber) + Fill(text, args));

        /// <summary>The text of a menu item (a catalogue key, shown as the key).</summary>
        public static string GetMenuMessage(string key, params object[] args) => GetMessage(key, args);

        public static void SysWarning(string text, params object[] args) => Warning(text, args);

        /// <summary>Ends the function without a message, as the host does.</summary>
        public static void StopProcess() => throw new Noris.Srv.NrsException("Process stopped.");

        /// <summary>The exception's messages, inner ones included, one a line.</summary>
        public static string BuildExceptionString(Exception ex)
        {
            List<string> lines = new List<string>();
            for (Exception e = ex; e != null; e = e.InnerException) lines.Add(e.GetType().Name + ": " + e.Message);
            return string.Join(Environment.NewLine, lines);
        }

        private static string Context(int classNumber, int folderNumber, int recordNumber) => "[" + classNumber + "/" + folderNumber + "/" + recordNumber + "] ";

        /// <summary>Replaces %0, %1… by the arguments; arguments without a place are shown after the key.</summary>
        internal static string Fill(string text, object[] args)
        {
            if (args == null || args.Length == 0) return text;
            string result = text ?? "";
            List<object> unused = new List<object>();
            for (int i = args.Length - 1; i >= 0; i--)
            {
                string place = "%" + i;
                if (result.Contains(place)) result = result.Replace(place, Convert.ToString(args[i]));
                else unused.Insert(0, args[i]);
            }
            return unused.Count == 0 ? result : result + " (" + string.Join(", ", unused.Select(a => Convert.ToString(a))) + ")";
        }
    }
}

namespace Noris.Srv
{
    /// <summary>The host's messages under Noris.Srv: the same as Noris.Message.</summary>
    public partial class Message : Noris.Message
    {
        protected Message() { }
    }

    /// <summary>Messages gathered to be shown together.</summary>
    public partial class MessageContainer
    {
        private readonly List<string> _Messages = new List<string>();

        public int Count => _Messages.Count;

        public void Add(string text, params object[] args) => _Messages.Add(Noris.Message.Fill(text, args));

        public override string ToString() => string.Join(Environment.NewLine, _Messages);
    }
}

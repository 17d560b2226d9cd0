/*
 * Forwards each message call unchanged to the same-named method of Noris.Message, so the server
 * parts show texts, warnings and errors through the host while calling only this class.
 */
using System;

namespace Noris.Cyvelin.Srv
{
    /// <summary>The server parts' messages: shown through the host's messages.</summary>
    public static partial class Message
    {
        public static string GetMessage(string key, params object[] args) => Noris.Message.GetMessage(key, args);

        public static string GetValue(string key) => Noris.Message.GetValue(key);

        /// <summary>
        /// The text and args go through as given, so placeholders such as %0 in the text
        /// CheckRunable passes to Error are left to the host.
        /// </summary>
        public static void Info(string text, params object[] args) => Noris.Message.Info(text, args);

        public static void Warning(string text, params object[] args) => Noris.Message.Warning(text, args);

        public static void Warning(Noris.Srv.MessageContainer messages) => Noris.Message.Warning(messages);

        public static void Error(string text, params object[] args) => Noris.Message.Error(text, args);

        /// <summary>
        /// The context variants add the class, folder and record numbers before the text.
        /// </summary>
        public static void InfoWithContext(int classNumber, int folderNumber, int recordNumber, string text, params object[] args) => Noris.Message.InfoWithContext(classNumber, folderNumber, recordNumber, text, args);

        public static void WarningWithContext(int classNumber, int folderNumber, int recordNumber, string text, params object[] args) => Noris.Message.WarningWithContext(classNumber, folderNumber, recordNumber, text, args);

        public static void ErrorWithContext(int classNumber, int folderNumber, int recordNumber, string text, params object[] args) => Noris.Message.ErrorWithContext(classNumber, folderNumber, recordNumber, text, args);
    }
}

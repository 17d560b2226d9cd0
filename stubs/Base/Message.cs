// Stands in for the client framework library Base: user messages shown in real message boxes.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Base
{
    /// <summary>
    /// Translates texts through the loaded table, shows them in message boxes and returns the answer.
    /// </summary>
    public static class Message
    {
        private static readonly Dictionary<string, string> _Translates = new Dictionary<string, string>();

        public static string Language = "CZ";

        /// <summary>Button captions of a yes/no question; index 0 is yes.</summary>
        public static string[] AnoNe
        {
            get { return new string[] { GetMessage("Ano"), GetMessage("Ne") }; }
        }

        public static void AddTranslates(Dictionary<string, string> translates)
        {
            foreach (KeyValuePair<string, string> pair in translates)
                _Translates[pair.Key] = pair.Value;
        }

        /// <summary>Translates the text for a language other than CZ and fills in the arguments.</summary>
        public static string GetMessage(string text, params object[] args)
        {
            if (text == null) return string.Empty;
            string translated;
            if (Language != "CZ" && _Translates.TryGetValue(text, out translated))
                text = translated;
            return args == null || args.Length == 0 ? text : string.Format(text, args);
        }

        public static void Info(string text, params object[] args)
        {
            _Show(GetMessage(text, args), null, MessageBoxIcon.Information);
        }

        public static void Warning(string text, params object[] args)
        {
            _Show(GetMessage(text, args), null, MessageBoxIcon.Warning);
        }

        public static void Error(string text, params object[] args)
        {
            _Show(GetMessage(text, args), null, MessageBoxIcon.Error);
        }

        public static void DetailWarning(string text, string detail, params object[] args)
        {
            _Show(GetMessage(text, args), detail, MessageBoxIcon.Warning);
        }

        public static void DetailError(string text, string detail, params object[] args)
        {
            _Show(GetMessage(text, args), detail, MessageBoxIcon.Error);
        }

        /// <summary>Button captions of an OK/cancel question; index 0 is OK.</summary>
        public static string[] OKCancel
        {
            get { return new string[] { GetMessage("OK"), GetMessage("Storno") }; }
        }

        private static void _Show(string text, string detail, MessageBoxIcon icon)
        {
            Auditlog.AddToAuditlog(icon + ": " + text + (string.IsNullOrEmpty(detail) ? "" : "\r\n" + detail));
            MessageBox.Show(string.IsNullOrEmpty(detail) ? text : text + "\r\n\r\n" + detail, Application.ProductName, MessageBoxButtons.OK, icon);
        }
    }
}

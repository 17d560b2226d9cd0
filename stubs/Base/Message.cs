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
            if (string.IsNullOrEmpty(detail))
            {
                MessageBox.Show(text, Application.ProductName, MessageBoxButtons.OK, icon);
                return;
            }
            // With a detail the text stays on top and the detail scrolls below it.
            using (Form form = new Form())
            {
                form.Text = Application.ProductName + " - " + icon;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.ClientSize = new System.Drawing.Size(400, 300);
                Label label = new Label();
                label.Text = text;
                label.Dock = DockStyle.Top;
                label.Height = 60;
                TextBox box = new TextBox();
                box.Multiline = true;
                box.ReadOnly = true;
                box.ScrollBars = ScrollBars.Both;
                box.WordWrap = false;
                box.Text = detail;
                box.Dock = DockStyle.Fill;
                Button ok = new Button();
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.Dock = DockStyle.Bottom;
                form.Controls.AddRange(new Control[] { box, ok, label });
                form.AcceptButton = ok;
                form.ShowDialog();
            }
        }
    }
}

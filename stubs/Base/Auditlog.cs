// Stands in for the client framework library Base: the audit log kept in a file next to the program.
using System;
using System.IO;
using System.Windows.Forms;

namespace Base
{
    /// <summary>
    /// Appends lines to auditlog.txt in the application folder and shows them on request.
    /// </summary>
    public static class Auditlog
    {
        private static readonly object _Lock = new object();

        public static string FileName
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "auditlog.txt"); }
        }

        public static void AddToAuditlog(string text)
        {
            try
            {
                lock (_Lock)
                    File.AppendAllText(FileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + text + Environment.NewLine);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        public static void ShowAuditlog()
        {
            using (Form f = new Form())
            using (TextBox t = new TextBox())
            {
                f.Text = "Auditlog";
                t.Multiline = true;
                t.ReadOnly = true;
                t.ScrollBars = ScrollBars.Both;
                t.Dock = DockStyle.Fill;
                t.Text = File.Exists(FileName) ? File.ReadAllText(FileName) : string.Empty;
                f.Controls.Add(t);
                f.ShowDialog();
            }
        }
    }
}

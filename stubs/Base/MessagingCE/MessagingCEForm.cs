// Stands in for the client framework library Base: the form base that keeps the list of open forms and hands scanned codes to the active one.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Base.MessagingCE
{
    /// <summary>
    /// A Form that registers itself while open. SendMessage hands a text (a scanned code) to the
    /// form opened last, on that form's thread.
    /// </summary>
    public class MessagingCEForm : Form
    {
        private static readonly List<MessagingCEForm> _OpenedForms = new List<MessagingCEForm>();

        public static bool FullScreenMode;
        public static bool ShowIconBattery;
        public static bool ShowIconKeyboard;
        public static bool ShowIconWLAN;

        public static event KeyEventHandler StaticKeyDown;
        public static event KeyEventHandler StaticKeyUp;

        public static MessagingCEForm[] OpenedForms
        {
            get { lock (_OpenedForms) return _OpenedForms.ToArray(); }
        }

        public static MessagingCEForm LastOpenedForm
        {
            get { lock (_OpenedForms) return _OpenedForms.Count > 0 ? _OpenedForms[_OpenedForms.Count - 1] : null; }
        }

        /// <summary>Delivers the text to the form opened last; nothing happens when no form is open.</summary>
        public static void SendMessage(string message)
        {
            MessagingCEForm form = LastOpenedForm;
            if (form != null && form.IsHandleCreated && !form.IsDisposed)
                form.BeginInvoke(new Action<string>(form.OnRetrieveMessage), message);
        }

        /// <summary>This stand-in starts no worker threads of its own, so there is none to end.</summary>
        public static void KillThreadsWithAbort()
        {
        }

        public MessagingCEForm()
        {
            KeyPreview = true;
        }

        public virtual void OnRetrieveMessage(string message)
        {
        }

        /// <summary>Fits the form to the screen's working area (the area the input panel leaves free).</summary>
        public virtual void ResizeFormAccordingInputPanel()
        {
            if (WindowState == FormWindowState.Maximized) return;
            System.Drawing.Rectangle area = Screen.FromControl(this).WorkingArea;
            if (Height > area.Height) Height = area.Height;
        }

        protected override void OnLoad(EventArgs e)
        {
            lock (_OpenedForms) _OpenedForms.Add(this);
            if (FullScreenMode)
            {
                FormBorderStyle = FormBorderStyle.None;
                WindowState = FormWindowState.Maximized;
            }
            base.OnLoad(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            lock (_OpenedForms) _OpenedForms.Remove(this);
            base.OnClosed(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            StaticKeyDown?.Invoke(this, e);
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            StaticKeyUp?.Invoke(this, e);
            base.OnKeyUp(e);
        }
    }
}

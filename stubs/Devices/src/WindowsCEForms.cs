// Plain stand-in for Microsoft.WindowsCE.Forms (MessageWindow, Message, InputPanel) of the .NET Compact Framework. No window is created and no message arrives.
using System;

namespace Microsoft.WindowsCE.Forms
{
    public struct Message
    {
        public int Msg;
    }

    public class MessageWindow : IDisposable
    {
        public IntPtr Hwnd { get { return IntPtr.Zero; } }

        protected virtual void WndProc(ref Message m) { }

        public void Dispose() { }
    }

    public class InputPanel
    {
        public event EventHandler EnabledChanged;
    }
}

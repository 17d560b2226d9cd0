// Plain stand-in for the Unitech handheld SDK (USICF). No device is attached: the scanner never reads.
using System;
using System.Windows.Forms;

namespace USICF
{
    public class USIEventArgs : EventArgs
    {
        public uint BarcodeType { get; set; }
        public string BarcodeData { get; set; }
    }

    public class USIClass
    {
        public delegate void USIEventHandler(object sender, USIEventArgs e);

        public event USIEventHandler DataReady;

        public USIClass(Form owner) { }

        public void EnableScanner(bool enable) { }
    }
}

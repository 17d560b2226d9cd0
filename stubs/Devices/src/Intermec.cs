// Plain stand-in for the Intermec handheld SDK (Intermec.DataCollection). No device is attached: the reader never reads.
using System;

namespace Intermec.DataCollection
{
    public class SymbologyOptions
    {
        public enum SymbologyType { Codabar, Code128, Code39, Code93, UPCEAN, UPCEAN2, PDF417, Plessey, Triop39 }
    }

    public class BarcodeReadEventArgs : EventArgs
    {
        public int SymbologyDetail { get; set; }
        public string strDataBuffer { get; set; }
    }

    public delegate void BarcodeReadEventHandler(object sender, BarcodeReadEventArgs bre);

    public class BarcodeReader : IDisposable
    {
        public event BarcodeReadEventHandler BarcodeRead;

        public void ThreadedRead(bool start) { }

        public void Dispose() { }
    }
}

// Plain stand-in for the Bluebird handheld SDK (Bluebird.Barcode). No device is attached: the reader does not open.
using System;
using System.Text;

namespace Bluebird.Barcode
{
    public class Barcode
    {
        public bool Open(bool exclusive) { return false; }
        public bool IsOpened() { return false; }
        public void Close() { }
        public bool SetClientHandle(IntPtr hwnd) { return false; }
        public void ReleaseClientHandle() { }
        public bool GetVirtualWedge() { return false; }
        public int SetVirtualWedge(bool enable) { return 0; }
        public void ScanEnable(bool enable) { }
        public void SymbologyAllEnable() { }
        public void SymbologyAllDisable() { }

        public bool GetDecodeDataNType(StringBuilder data, ref byte type, int bufferSize, ref int dataLength)
        {
            return false;
        }
    }
}

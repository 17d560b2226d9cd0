// Plain stand-in for the Datalogic handheld SDK (Datalogic.API). No device is attached: the decoder never reads.
using System;

namespace Datalogic.API
{
    [Flags]
    public enum DecodeDeviceCap { LASER = 1, IMAGER = 2 }

    [Flags]
    public enum DecodeRequest { Next = 1, PostRecurring = 2 }

    public enum CodeId { NONE, EAN13, EAN8, CODE128, CODE39, CODE93, CODABAR, QRCODE, DATAMATRIX, PDF417, MAXICODE, UPCA }

    public enum Param { CODE128_ENABLE_GS1_128, LABEL_PREFIX, LABEL_SUFFIX, LABEL_SEPARATOR }

    public class DecodeException : Exception { }

    public class DecodeEventArgs : EventArgs
    {
        public int RequestID { get; set; }
    }

    public delegate void DecodeScanned(object sender, DecodeEventArgs e);

    public class DecodeHandle : IDisposable
    {
        public DecodeHandle(DecodeDeviceCap capabilities) { }

        /// <summary>
        /// Always returns an empty string and leaves codeId and length as passed, unlike
        /// Datalogic's DecodeHandle, which returns the label read for the request.
        /// </summary>
        public string ReadString(int requestId, ref CodeId codeId, ref int length)
        {
            return string.Empty;
        }

        public void Dispose() { }
    }

    public class DecodeEvent
    {
        public event DecodeScanned Scanned;

        public DecodeEvent(DecodeHandle handle, DecodeRequest request) { }

        public bool IsListening { get { return false; } }

        public void StopScanListener() { }
    }

    public static class Decode
    {
        public static void SetParam(Param param, int value) { }

        public static void SetParamString(Param param, string value) { }
    }

    public static class Device
    {
        public enum TriggerId { Front, Left, Right, Pistol }

        public enum TriggerInputType { Disabled, Keyboard, Scanner, Default }

        public static void SetTriggerType(TriggerId trigger, TriggerInputType inputType) { }
    }
}

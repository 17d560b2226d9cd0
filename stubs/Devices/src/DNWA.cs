// Plain stand-in for the Denso handheld SDK (DNWA.BHTCL). No device is attached: the scanner port never opens and the beeper stays silent.
using System;

namespace DNWA.BHTCL
{
    public class Beep
    {
        public enum EN_CTRL { OFF, ON }

        public static class Settings
        {
            public enum EN_VOLUME { OFF, LOW, MID, HIGH, TOP, FULL }

            public enum EN_DEVICE { SOUNDER, VIBRATOR }

            public static EN_VOLUME Volume { get; set; }
        }

        public int OnTime { get; set; }
        public int OffTime { get; set; }
        public int Count { get; set; }
        public int Frequency { get; set; }

        public EN_CTRL this[Settings.EN_DEVICE device]
        {
            get { return EN_CTRL.OFF; }
            set { }
        }
    }

    public class Scanner : IDisposable
    {
        public string DEFAULT_RD_TYPE { get { return string.Empty; } }
        public string DEFAULT_RD_MODE { get { return string.Empty; } }

        public string RdType { get; set; }
        public string RdMode { get; set; }

        public event EventHandler OnDone;

        public char InBufferType { get { return '\0'; } }

        /// <summary>
        /// PortOpen always reads false and ignores assignment, unlike the Denso SDK, where setting
        /// it opens or closes the scanner port.
        /// </summary>
        public bool PortOpen
        {
            get { return false; }
            set { }
        }

        public string Input(int length)
        {
            return string.Empty;
        }

        public void Dispose() { }
    }
}

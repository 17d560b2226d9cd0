using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BarCodeScanner
{
    /// <summary>
    /// Aktuální zařízení: čtečka, zvuk, klávesnice, WLAN, baterie a SIP podle výrobce.
    /// InitCurrentDevice musí proběhnout před prvním použitím.
    /// </summary>
    public static class MobileDevice
    {
        #region ENUMS

        /// <summary>
        /// Hlasitost zvuku zařízení
        /// </summary>
        public enum Volumes
        {
            OFF,
            LOW,
            NORMAL,
            MEDIUM,
            HIGH,
            VERY_HIGH
        }

        /// <summary>
        /// Druh oznámení pro Notification.BeepVibrate
        /// </summary>
        public enum SoundType
        {
            Warning,
            Error,
            OK,
            Beep,
            Info
        }

        /// <summary>
        /// Speciální složky Windows CE (hodnoty CSIDL)
        /// </summary>
        public enum SpecialFolder
        {
            Startup = 0x0007
        }

        /// <summary>
        /// Stav napájení, jak jej vrací coredll GetSystemPowerStatusEx2; pořadí a typy polí drží nativní strukturu.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEM_POWER_STATUS_EX2
        {
            public byte ACLineStatus;
            public byte BatteryFlag;
            public byte BatteryLifePercent;
            public byte Reserved1;
            public uint BatteryLifeTime;
            public uint BatteryFullLifeTime;
            public byte Reserved2;
            public byte BackupBatteryFlag;
            public byte BackupBatteryLifePercent;
            public byte Reserved3;
            public uint BackupBatteryLifeTime;
            public uint BackupBatteryFullLifeTime;
            public uint BatteryVoltage;
            public uint BatteryCurrent;
            public uint BatteryAverageCurrent;
            public uint BatteryAverageInterval;
            public uint BatterymAHourConsumed;
            public uint BatteryTemperature;
            public uint BackupBatteryVoltage;
            public byte BatteryChemistry;
        }

        #endregion

        #region COREDLL

        private const uint SPI_GETPLATFORMTYPE = 257;
        private const uint SPI_GETOEMINFO = 258;
        private const int SW_HIDE = 0;
        private const int SW_SHOW = 5;

        [DllImport("coredll.dll")]
        private static extern int SystemParametersInfo(uint uiAction, uint uiParam, StringBuilder pvParam, uint fWinIni);

        [DllImport("coredll.dll", EntryPoint = "GetSystemPowerStatusEx2")]
        private static extern int GetSystemPowerStatusEx2(out SYSTEM_POWER_STATUS_EX2 pSystemPowerStatusEx2, int dwLen, bool fUpdate);

        [DllImport("coredll.dll")]
        private static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, StringBuilder lpszPath, int nFolder, bool fCreate);

        [DllImport("coredll.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("coredll.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        #endregion

        #region PROPERTIES

        /// <summary>
        /// True na platformě Windows CE
        /// </summary>
        public static bool IsWinCE
        {
            get { return Environment.OSVersion.Platform == PlatformID.WinCE; }
        }

        /// <summary>
        /// True na Windows Mobile (PocketPC, SmartPhone), ne na čistém Windows CE
        /// </summary>
        public static bool IsWinMobile
        {
            get
            {
                if (!IsWinCE) return false;
                string platform = _GetSystemParameter(SPI_GETPLATFORMTYPE);
                return platform.IndexOf("PocketPC", StringComparison.OrdinalIgnoreCase) >= 0
                    || platform.IndexOf("SmartPhone", StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        /// <summary>
        /// Hlasitost, kterou Notification nastaví při vytvoření
        /// </summary>
        public static Volumes Volume = Volumes.NORMAL;

        public static BarCodeReader Scanner { get; private set; }

        public static Notification Notification { get; private set; }

        public static KeyboardManager KeyBoard { get; private set; }

        public static WLANManager WLAN { get; private set; }

        public static BatteryManager Battery { get; private set; }

        public static SIPManager SIP { get; private set; }

        #endregion

        #region METHODS

        /// <summary>
        /// Vybere výrobce podle OEM informace zařízení a vytvoří jeho čtečku a správce. Mimo
        /// Windows CE, nebo u neznámého zařízení, se použije prázdná čtečka.
        /// </summary>
        public static void InitCurrentDevice()
        {
            DeviceFactory factory = _GetDeviceFactory(IsWinCE ? _GetSystemParameter(SPI_GETOEMINFO) : string.Empty);

            Notification = factory.GetAudio();
            KeyBoard = factory.GetKeyBoardManager();
            WLAN = factory.GetWLANManager();
            Battery = factory.GetBatteryManager();
            SIP = new SIPManager();
            Scanner = factory.GetBarcodeScanner();
        }

        /// <summary>
        /// Uvolní čtečku a správce vytvořené v InitCurrentDevice
        /// </summary>
        public static void Dispose()
        {
            if (Scanner != null) Scanner.Dispose();
            if (Notification != null) Notification.Dispose();
            if (KeyBoard != null) KeyBoard.Dispose();
            if (WLAN != null) WLAN.Dispose();
            if (Battery != null) Battery.Dispose();
            Scanner = null;
            Notification = null;
            KeyBoard = null;
            WLAN = null;
            Battery = null;
            SIP = null;
        }

        /// <summary>
        /// Zobrazí nebo skryje hlavní panel Windows CE; jinde nedělá nic.
        /// </summary>
        public static void ShowHideTaskBar(bool show)
        {
            if (!IsWinCE) return;
            IntPtr taskBar = FindWindow("HHTaskBar", null);
            if (taskBar != IntPtr.Zero) ShowWindow(taskBar, show ? SW_SHOW : SW_HIDE);
        }

        /// <summary>
        /// Cesta ke speciální složce Windows CE, null pokud ji nelze zjistit
        /// </summary>
        public static string GetSpecilaFolderPath(SpecialFolder folder)
        {
            StringBuilder path = new StringBuilder(260);
            return SHGetSpecialFolderPath(IntPtr.Zero, path, (int)folder, false) ? path.ToString() : null;
        }

        /// <summary>
        /// Stav napájení (jen Windows CE); vrací délku vyplněných dat, 0 při chybě.
        /// </summary>
        public static int GetSystemPowerStatus(out SYSTEM_POWER_STATUS_EX2 status)
        {
            return GetSystemPowerStatusEx2(out status, Marshal.SizeOf(typeof(SYSTEM_POWER_STATUS_EX2)), true);
        }

        #endregion

        #region PRIVATE

        private static string _GetSystemParameter(uint action)
        {
            StringBuilder value = new StringBuilder(256);
            if (SystemParametersInfo(action, (uint)value.Capacity, value, 0) == 0) return string.Empty;
            return value.ToString();
        }

        /// <summary>
        /// Továrna podle výrobce v OEM informaci, jinak prázdné zařízení
        /// </summary>
        private static DeviceFactory _GetDeviceFactory(string oemInfo)
        {
            string oem = oemInfo.ToUpperInvariant();
            if (oem.Contains("SYMBOL") || oem.Contains("MOTOROLA")) return new SymbolBarcodeScannerFactory();
            if (oem.Contains("UNITECH")) return new UnitechBarcodeScannerFactory();
            if (oem.Contains("DOLPHIN") || oem.Contains("HONEYWELL")) return new DolphinBarcodeScannerFactory();
            if (oem.Contains("INTERMEC")) return new IntermecBarcodeScannerFactory();
            if (oem.Contains("DENSO") || oem.Contains("BHT")) return new DensoBarcodeScannerFactory();
            if (oem.Contains("PSION")) return new PsionBarcodeScannerFactory();
            if (oem.Contains("DATALOGIC")) return new DataLogicScannerFactory();
            if (oem.Contains("NAUTIZ")) return new NautizScannerFactory();
            if (oem.Contains("DT-X8")) return new CasioDTX8ScannerFactory();
            return new EmptyDeviceFactory();
        }

        #endregion
    }
}

using System;

namespace BarCodeScanner
{
    /// <summary>
    /// Jakost radiového signálu
    /// </summary>
    public enum WLANSignalQuality
    {
        NoSignal,
        Poor,
        Fair,
        Good,
        VeryGood,
        Excelent,
        PowerOff
    }

    /// <summary>
    /// Událost změny indikátoru WLAN
    /// </summary>
    public delegate void OnWLANIndikatorHandler(object sender, WLANIndikatorEventArgs e);

    /// <summary>
    /// Událost změny indikátoru baterie, level je hodnota BatteryManager.BatteryLevel
    /// </summary>
    public delegate void OnBatteryIndikatorHandler(object sender, int level);

    /// <summary>
    /// Jakost a síla signálu WLAN
    /// </summary>
    public class WLANIndikatorEventArgs : EventArgs
    {
        private WLANSignalQuality _SignalQuality;
        private int _SignalStrength;

        public WLANIndikatorEventArgs(WLANSignalQuality quality, int strength)
        {
            _SignalQuality = quality;
            _SignalStrength = strength;
        }

        public WLANSignalQuality SignalQuality { get { return _SignalQuality; } }

        public int SignalStrength { get { return _SignalStrength; } }
    }
}

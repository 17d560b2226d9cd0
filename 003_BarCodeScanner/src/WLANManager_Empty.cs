/*
 * Placeholder WLAN and battery managers for devices without those features: every reading is a
 * fixed no-signal, zero or false value, and the lifecycle methods do nothing.
 */
namespace BarCodeScanner
{
    class EmptyWLANManager : WLANManager
    {
        internal override void _Dispose()
        {
        }

        public override WLANSignalQuality SignalQuality
        {
            get { return WLANSignalQuality.NoSignal; }
        }

        public override int SignalStrength
        {
            get { return 0; }
        }

        public override void PowerOnAdapter()
        {
        }

        public override bool GetPowerOnAdapter()
        {
            return false;
        }

        public override bool TestWLANAdapter()
        {
            return false;
        }

        public override bool EnableWLANManager
        {
            get
            {
                return false;
            }
            set
            {
                // The value is stored in the base field, but the getter above always returns
                // false.
                _EnableWLANManager = value;
            }
        }

        public override bool IsEnableWLANManager
        {
            get { return false; }
        }

        internal override void _Init()
        {
        }
    }

    class EmptyBatteryManager : BatteryManager
    {
        internal override void _Dispose()
        {
        }

        public override int BatteryLevel
        {
            // Always 0, whatever the real battery state.
            get { return 0; }
        }

        public override bool IsBatteryDisposabled
        {
            get { return false; }
        }

        public override bool EnableBatteryManager
        {
            get
            {
                return false;
            }
            set
            {
                // Stores the flag for the base class, but this getter still always reports false.
                _EnableBatteryManager = value;
            }
        }

        public override bool IsEnableBatteryManager
        {
            get { return false; }
        }

        internal override void Init()
        {
        }
    }
}

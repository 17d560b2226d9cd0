using System;

using System.Windows.Forms;
using System.Threading;

namespace BarCodeScanner
{
    /// <summary>
    /// Je basová třída pro jednotlivé device pří získaní indikátoru BATERIE
    /// </summary>
    public abstract class BatteryManager : IDisposable
    {
        #region VLASTNOSTI

        /// <summary>
        /// Hodnota o stavu baterie
        /// </summary>
        public abstract int BatteryLevel { get; }

        /// <summary>
        /// Je indikátor baterie uvolněn?
        /// </summary>
        public abstract bool IsBatteryDisposabled { get; }


        /// <summary>
        ///  Aktivovat jednotku
        /// </summary>
        public abstract bool EnableBatteryManager { get; set; }

        /// <summary>
        ///  Je povoleny Adaptyér?
        /// </summary>
        public abstract bool IsEnableBatteryManager { get; }
        #endregion

        #region EVENT

        /// <summary>
        /// Event pro změnu položky v battery
        /// </summary>
        public event OnBatteryIndikatorHandler OnBatteryIndikatorChange;

        #endregion

        protected bool _EnableBatteryManager = false;
        protected bool _IsEnableBatteryManager = false;
        /// <summary>
        /// Init is abstract and runs before derived constructors and their field initializers.
        /// </summary>
        internal BatteryManager()
        {
            Init();
        }



        internal abstract void _Dispose();
        internal abstract void Init();
        

        public void Dispose()
        {
            _Dispose();
        }





        #region METODY

        /// <summary>
        /// Oznámení hodnoty pro indikator
        /// </summary>
        protected void BatteryIndikatorChangeEvent()
        {
            // Nothing is raised while the manager is disabled, even if a handler is attached.
            if (_EnableBatteryManager && OnBatteryIndikatorChange != null) OnBatteryIndikatorChange(this, BatteryLevel);
        }
        #endregion 
    }

    /// <summary>
    /// Zjištění hodnoty BATTERY indikátoru pro základní device wm
    /// </summary>
    internal class CoreBatteryManager : BatteryManager
    {

        #region PROPERTIES

        public override int BatteryLevel
        {
            get
            {
                int indikator = 0;
                // Returns 0 when disabled. The indicator counts downward: above 75% gives 1, above
                // 50% gives 2, above 25% gives 3, and 25% or less gives 0, the same as disabled.
                // For example, 60% gives 2.
                if (_EnableBatteryManager)
                {
                    int battery = _GetBatteryLevel();
                    if (battery > 75) indikator =  1;
                    else
                        if (battery > 50) indikator = 2;
                        else
                            if (battery > 25) indikator =  3;
                }
                return indikator;
            }
        }
        #endregion





       


        #region PRIVATE METHODS
        /// <summary>
        /// Vrací aktuální hodnotu baterie v procentech
        /// </summary>
        private int _GetBatteryLevel()
        {
            // Defaults to 100 when the platform is not CE, the call fails, or the device is not
            // running on battery.
            int percent = 100;
            try
            {
                MobileDevice.SYSTEM_POWER_STATUS_EX2 batteryPowerStatus;
                if (MobileDevice.IsWinCE)
                {
                    if (MobileDevice.GetSystemPowerStatus(out batteryPowerStatus) > 0)
                    {
                        // ACLineStatus 0 means running on battery; otherwise the reading is
                        // ignored and 100 is kept.
                        if (batteryPowerStatus.ACLineStatus == 0) percent = batteryPowerStatus.BatteryLifePercent;
                    }
                }
            }
            catch (ObjectDisposedException)
            { } // Nastava se pri Prime L Wince v SystemPowerStatusEx2 - neznámá príčina        
            return percent;
        }

        /// <summary>
        /// Metoda pro provedení obnovy signálu každých 5 minut
        /// </summary>
        private void _obnovaSignalu_Tick(object sender, EventArgs e)
        {
            BatteryIndikatorChangeEvent();
        }


        #region VARIABLE
      
        private System.Windows.Forms.Timer _ObnovaSignalu = null;

        /// <summary>
        /// Indikátor uvolnění správce baterie
        /// </summary>
        private bool _BatDisposabled = false;
        #endregion
        #endregion

        /// <summary>
        /// Volani BatteryManager pro device typu CoreDevice
        /// </summary>
        public CoreBatteryManager():
            base()
        {
         
        }

        // ancestor method Dispose - dispose all memory
        internal override void _Dispose()
        {
            // The timer is disabled before disposal so no Tick arrives during or after cleanup.
            _BatDisposabled = true;
            if (_ObnovaSignalu != null)
            {
                _ObnovaSignalu.Enabled = false;
                _ObnovaSignalu.Dispose();
                _ObnovaSignalu = null;
            }
        }

        internal override void Init()
        {
            _BatDisposabled = false;
            _ObnovaSignalu = new System.Windows.Forms.Timer();
            _ObnovaSignalu.Tick += new EventHandler(_obnovaSignalu_Tick);
            // 300000 ms is 5 minutes between battery notifications.
            _ObnovaSignalu.Interval = 300000; // 300000
            // Runs from the base constructor, when _EnableBatteryManager is still its initial
            // false, so the timer starts stopped.
            _ObnovaSignalu.Enabled = _EnableBatteryManager;
            _IsEnableBatteryManager = true;
        }

        public override bool IsBatteryDisposabled
        {
            get { return _BatDisposabled; }
        }

        public override bool EnableBatteryManager
        {
            get
            {
                return _EnableBatteryManager;
            }
            set
            {
                _EnableBatteryManager = value;
                // The timer follows the flag; setting this after Dispose throws because
                // _ObnovaSignalu is then null.
                _ObnovaSignalu.Enabled = _EnableBatteryManager;
            }
        }

        /// <summary>
        ///  Je povoleny Adaptyér?
        /// </summary>
        public override bool IsEnableBatteryManager
        {
            get
            {
                return _IsEnableBatteryManager;
            }
        }
    }


}

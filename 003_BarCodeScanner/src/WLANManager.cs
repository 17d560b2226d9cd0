/*
 * Reports Wi-Fi signal state for the device. The abstract base keeps the enable flags and raises
 * OnWLANIndikatorChange only while _EnableWLANManager is set. Its constructor calls _Init, so
 * derived setup runs before the derived constructor body. SymbolWLANManager uses the Symbol Fusion
 * WLAN API with one long-lived statistics-mode handle for signal values and change notifications.
 * It opens short-lived command-mode handles to power the adapter or test it. Only the first
 * adapter is ever consulted.
 */
using System;


using Symbol.Fusion;
using Symbol.Fusion.WLAN;
using System.Windows.Forms;

namespace BarCodeScanner
{
    /// <summary>
    /// Je základ pro získání Indikátoru WiFi 
    /// </summary>
    public abstract class WLANManager : IDisposable
    {

        #region VLASTNOSTI

        /// <summary>
        /// Hodnota o jakost signálu
        /// </summary>
        public abstract WLANSignalQuality SignalQuality { get;}

        /// <summary>
        /// Hodnota o síle signálu
        /// </summary>
        public abstract int SignalStrength { get;}

        /// <summary>
        /// Aktivovat jednotku
        /// </summary>
        public abstract bool EnableWLANManager { get; set;}

        /// <summary>
        /// Je povoleny Adaptyér?
        /// </summary>
        public abstract bool IsEnableWLANManager { get;}

        #endregion

        #region EVENT

        /// <summary>
        /// Event pro změnu indikátoru WLAN
        /// </summary>
        public event OnWLANIndikatorHandler OnWLANIndikatorChange;

        /// <summary>
        /// Gate for raising events; the derived class sets it from the adapter test result.
        /// </summary>
        protected bool _EnableWLANManager = false;
        /// <summary>
        /// Set to true once derived initialization has completed.
        /// </summary>
        protected bool _IsEnableWLANManager = false;
        #endregion


        internal WLANManager()
        {
            _Init();
        }

        internal abstract void _Dispose();
        internal abstract void _Init();
        

        public void Dispose()
        {
            _Dispose();
        }

        #region METODY

        /// <summary>
        /// Oznámení změny stavu radiového signálu
        /// </summary>
        public void WLANIndikatorChangeEvent(WLANSignalQuality quality, int strength)
        {
            // Notifications are dropped, not queued, while the manager is disabled or has no
            // subscriber.
            if (_EnableWLANManager &&  OnWLANIndikatorChange != null)
                OnWLANIndikatorChange(this, new WLANIndikatorEventArgs(quality, strength));
        }


        /// <summary>
        /// Zapne adaptér
        /// </summary>
        public abstract void PowerOnAdapter();

        /// <summary>
        /// Zjistí jestli je zapnut adaptér
        /// </summary>
        /// <returns></returns>
        public abstract bool GetPowerOnAdapter();


        /// <summary>
        /// Otestovani wlanové karty
        /// </summary>
        /// <returns></returns>
        public abstract bool TestWLANAdapter();

        #endregion 
    }



    internal class SymbolWLANManager : WLANManager
    {
        
        #region PROPERTIES

        public override WLANSignalQuality SignalQuality
        {
            get 
            {
                // Power state is checked first, so an adapter that is off reports PowerOff rather
                // than a mapped quality.
                if (_StatisticsWLAN.Adapters[0].PowerState == Adapter.PowerStates.Off)
                {
                    return WLANSignalQuality.PowerOff;
                }

                return _SignalQualityRange2WLANSignalQuality(_SignalQuality());
            }
        }

        /// <summary>
        ///  Aktivovat jednotku
        /// </summary>
        public override bool EnableWLANManager
        {
            get
            {
                return _EnableWLANManager;
            }
            set
            {
                // Only stores the flag and starts or stops nothing; the flag gates
                // WLANIndikatorChangeEvent.
                _EnableWLANManager = value;
               
            }
        }

        /// <summary>
        ///  Je povoleny Adaptyér?
        /// </summary>
        public override bool IsEnableWLANManager
        {
            get
            {
                return _IsEnableWLANManager;
            }
        }

        #endregion

        /// <summary>
        /// Zapne adaptér
        /// </summary>
        public override void PowerOnAdapter()
        {
            try
            {
                using (Symbol.Fusion.WLAN.WLAN adapter = new Symbol.Fusion.WLAN.WLAN(FusionAccessType.COMMAND_MODE))
                {
                    Adapter adap = adapter.Adapters[0];
                    // Vypnutý adaptér se zapne, zapnutý se vypne a znovu zapne
                    if (adap.PowerState == Adapter.PowerStates.Off) adap.PowerState = Adapter.PowerStates.Active; 
                    else
                    {
                        // An adapter that is already on has its power cycled off and then on.
                        // Afterwards every disabled profile is enabled again; the off-to-on branch
                        // leaves profiles as they are.
                        adap.PowerState = Adapter.PowerStates.Off; // OFF ON se může provést iba takto!
                        adap.PowerState = Adapter.PowerStates.Active; // OFF ON se může provést iba takto!

                        // Aktivace profilů
                        Symbol.Fusion.WLAN.Profiles profiles = adapter.Profiles;
                        for (int i = 0; i < profiles.Length; i++)
                        {
                            Symbol.Fusion.WLAN.Profile profile = profiles[i];
                            if (profile.Enabled == false) profile.Enabled = true;
                        }

                    }
                }

                // Reached only if the power change did not throw. A thrown exception is swallowed
                // and leaves the enabled flag unchanged.
                EnableWLANManager = TestWLANAdapter();

            }
            catch { }
        }

        /// <summary>
        /// Zjistí jestli je zapnut adaptér
        /// </summary>
        /// <returns></returns>
        public override bool GetPowerOnAdapter()
        {
            bool ret = false;
            try
            {
                using (Symbol.Fusion.WLAN.WLAN adapter = new Symbol.Fusion.WLAN.WLAN(FusionAccessType.COMMAND_MODE))
                {
                    Adapter adap = adapter.Adapters[0];
                    // Any power state other than Active, or any exception, yields false.
                    if (adap.PowerState == Adapter.PowerStates.Active) ret = true; 
                }

            }
            catch { ret = false; }
            return ret;
        }
        

        public override bool TestWLANAdapter()
        {

            // The previous cursor is restored in finally, including when the test fails.
            Cursor current = Cursor.Current;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // The result depends only on whether opening the handle and reading the connection
                // status throw.
                using (Symbol.Fusion.WLAN.WLAN adapter = new Symbol.Fusion.WLAN.WLAN(FusionAccessType.COMMAND_MODE))
                {
                    Adapter adap = adapter.Adapters[0];
                    FusionResults r = adap.ConnectionStatus;
                }

            }
            catch (Exception)
            {
                return false;
            }
            finally { Cursor.Current = current; }

            return true;

        }

        /// <summary>
        /// Získání síly radiového signálu
        /// </summary>
        public override int SignalStrength
        {
            get
            {
                // -100 is returned when the statistics handle cannot be read.
                int strength = -100;
                try
                {
                    strength = _StatisticsWLAN.Adapters[0].SignalStrength;
                }
                catch (Exception)
                { strength = -100; }

                return strength;
            }
        }

        #region PRIVATE METHOD

        private Adapter.SignalQualityRange _SignalQuality()
        {
            // NoSignal is the fallback value when the read throws.
            Adapter.SignalQualityRange strength = Adapter.SignalQualityRange.NoSignal;
            try
            {
                strength = _StatisticsWLAN.Adapters[0].SignalQuality;
            }
            catch (Exception)
            { strength = Adapter.SignalQualityRange.NoSignal; }


            return strength;
        }

        private Symbol.Fusion.WLAN.WLAN _StatisticsWLAN = null;

        /// <summary>
        /// Only the statistics handle needs disposal here; command-mode handles are disposed by
        /// their using blocks.
        /// </summary>
        internal override void _Dispose()
        {
            if (_StatisticsWLAN != null)
            {
                _StatisticsWLAN.Dispose();
                _StatisticsWLAN = null;
            }
        }

        #endregion

        /// <summary>
        /// Informace o WLAN karte
        /// </summary>
        public SymbolWLANManager():
            base()
        {
        }

        internal override void _Init()
        {
            // This handle is kept open for the manager's lifetime, because the change handler is
            // attached to its adapter. If it throws, construction fails before
            // _IsEnableWLANManager is set.
            _StatisticsWLAN = new Symbol.Fusion.WLAN.WLAN(FusionAccessType.STATISTICS_MODE);
            Adapter wlan = _StatisticsWLAN.Adapters[0];
            wlan.SignalQualityChanged+=new Adapter.SignalQualityHandler(_Adapter_SignalQualityChanged);
                
            EnableWLANManager = TestWLANAdapter();
            // Set even when the adapter test failed, so it marks initialization as done, not a
            // working adapter.
            _IsEnableWLANManager = true;
        }

        void _Adapter_SignalQualityChanged(object sender, StatusChangeArgs e)
        {
            WLANSignalQuality quality = WLANSignalQuality.NoSignal;
            // A powered-off adapter reports PowerOff regardless of the quality carried in the
            // event.
            if (e.Adapter.PowerState == Adapter.PowerStates.Off)
            {
                quality = WLANSignalQuality.PowerOff;
            }
            else
            {
                quality = _SignalQualityRange2WLANSignalQuality(e.SignalQuality);
            }
            // Strength is passed straight through from the event, without mapping.
            WLANIndikatorChangeEvent(quality,e.SignalStrength);
        }



        /// <summary>
        /// Moves each Fusion level one step up the local scale: VeryPoor becomes Poor, Poor becomes
        /// Fair, Fair becomes Good, Good becomes VeryGood, and Excellent becomes Excelent. NoSignal
        /// and any unlisted value give NoSignal.
        /// </summary>
        private WLANSignalQuality _SignalQualityRange2WLANSignalQuality(Adapter.SignalQualityRange signalQuality)
        {
            WLANSignalQuality quality = WLANSignalQuality.NoSignal;
            
            switch (signalQuality)
            {
                case Adapter.SignalQualityRange.NoSignal:
                    quality = WLANSignalQuality.NoSignal;             
                    break;
                case Adapter.SignalQualityRange.VeryPoor:
                    quality = WLANSignalQuality.Poor;
                    break;
                case Adapter.SignalQualityRange.Poor:
                    quality = WLANSignalQuality.Fair;
                    break;
                case Adapter.SignalQualityRange.Fair:
                    quality = WLANSignalQuality.Good;
                    break;
                case Adapter.SignalQualityRange.Good:
                    quality = WLANSignalQuality.VeryGood;
                    break;
                case Adapter.SignalQualityRange.Excellent:
                    quality = WLANSignalQuality.Excelent;
                    break;
            }

            return quality;

        }
    }
}

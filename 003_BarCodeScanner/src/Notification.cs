using System;

using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;

namespace BarCodeScanner
{
    /// <summary>
    /// Třída pro nastavení Notifi na zařízení pomocí Vibrací, nebo Zvuku
    /// </summary>
    public class Notification : IDisposable
    {

        [DllImport("CoreDll.DLL", EntryPoint = "PlaySound", SetLastError = true)]
        private static extern bool WCE_PlaySound(string szSound, IntPtr hMod, int flags);

        /// <summary>
        /// Scope INTEGER SND params.
        /// </summary>
        private enum Flags
        {
            SND_SYNC = 0x0000, /* play synchronously (default) */
            SND_ASYNC = 0x0001, /* play asynchronously */
            SND_NODEFAULT = 0x0002, /* silence not default, if sound not found */
            SND_MEMORY = 0x0004, /* pszSound points to a memory file */
            SND_LOOP = 0x0008, /* loop the sound until next sndPlaySound */
            SND_NOSTOP = 0x0010, /* don't stop any currently playing sound */
            SND_NOWAIT = 0x00002000, /* don't wait if the driver is busy */
            SND_ALIAS = 0x00010000, /* name is a registry alias */
            SND_ALIAS_ID = 0x00110000, /* alias is a predefined ID */
            SND_FILENAME = 0x00020000, /* name is file name */
            SND_RESOURCE = 0x00040004 /* name is resource name or atom */
        }

        /// <summary>
        /// Vnitrní aktiv DeviceWorkMode 
        /// </summary>
        protected enum PlayMode
        {
            Silent,
            Sound,
            Vibration
        }

        /// <summary>
        /// Vnitřní aktivita přehrávání, pokud při zapnuté vibraci je povolen i zvuk, tak
        /// se nastaví mode Sound, při vibro a OFF zvuku tak se nastaví Vibration
        /// </summary>
        private PlayMode _DevicePlayMode = PlayMode.Silent;

        #region VARIABLES

        #region CORE
        private LED _CoreLED;

        #endregion

        #endregion
        private bool _VibrationReady = false;

        internal Notification()
        {
            #region INITS_LED
            if (MobileDevice.IsWinMobile) _CoreLED = new LED();
                #endregion
            
            _VibrationReady = InitVibration();
            // With volume off, vibration is used if available; otherwise sound depends on
            // InitAudio. Vibration is never used while volume is on.
            if (MobileDevice.Volume == MobileDevice.Volumes.OFF) _DevicePlayMode = _VibrationReady ? PlayMode.Vibration : PlayMode.Silent;
                else
                    _DevicePlayMode = InitAudio(MobileDevice.Volume)?PlayMode.Sound:PlayMode.Silent;
        }

        #region INITIALIZE DEVICES

        /// <summary>
        /// Virtualní metoda pro inicializaci vibrace
        /// </summary>
        /// <returns>True, pokud je k dispozici LED pro vibraci</returns>
        protected virtual bool InitVibration()
        {
            // Runs from the constructor after _CoreLED is set, so vibration is available only on
            // Windows Mobile devices.
            return _CoreLED != null;
        }

        /// <summary>
        /// Virtualní metoda pro inicializaci tónu
        /// </summary>
        /// <returns>True, pokud není zvuk vypnut</returns>
        protected virtual bool InitAudio(MobileDevice.Volumes volume)
        {
            return volume != MobileDevice.Volumes.OFF;
        }


        #endregion


        public void BeepVibrate(MobileDevice.SoundType type)
        {
            if (_DevicePlayMode == PlayMode.Sound)
            {
                switch (type)
                {
                    case MobileDevice.SoundType.Warning:
                        WarningSound();
                        break;
                    case MobileDevice.SoundType.Error:
                        ErrorSound();
                        break;
                    case MobileDevice.SoundType.OK:
                        OKsound();
                        break;
                    case MobileDevice.SoundType.Beep:
                        BeepSound();
                        break;
                    case MobileDevice.SoundType.Info:
                        InfoSound();
                        break;
                }
            }
            else 
                if (_DevicePlayMode == PlayMode.Vibration)
                {
                    switch (type)
                    {
                        case MobileDevice.SoundType.Warning:
                            // Pulse counts distinguish the types: warning 2, error 3, OK or beep
                            // 1, and info 4 shorter pulses.
                            Vibrate(500, 2);
                            break;
                        case MobileDevice.SoundType.Error:
                            Vibrate(500, 3);
                            break;
                        case MobileDevice.SoundType.OK:
                        case MobileDevice.SoundType.Beep:
                            Vibrate(200, 1);
                            break;
                        case MobileDevice.SoundType.Info:
                            Vibrate(200, 4);
                            break;

                            

                    }
                }
        }

        /// <summary>
        /// Vibrace
        /// </summary>
        /// <param name="miliseconds">Délka jedné vibrace</param>
        /// <param name="count">Počet vibrací</param>
        public void Vibrate(int miliseconds, int count)
        {
            // Blocks the caller for count pulses plus 150 ms gaps; zero or negative counts do
            // nothing.
            if (!_VibrationReady || count <= 0) return;

            for (int i = 0;i<count;i++)
            {
                if (i > 0) Thread.Sleep(150);
                Vibrate(miliseconds);
            }
}
       
        /// <summary>
        /// Vibrace
        /// </summary>
        /// <param name="miliseconds">Délka vibrace</param>
        protected virtual void Vibrate(int miliseconds)
        {
            if (_CoreLED != null) _CoreLED.Vibrate(miliseconds);
        }

        protected virtual void ErrorSound()
        {
            // Three beeps 200 ms apart; the calling thread is blocked during the gaps.
            for (int i = 0; i < 3; i++)
            {
                if (i > 0) Thread.Sleep(200);
                BeepSound();
            }
        }

        protected virtual void WarningSound()
        {
            BeepSound();
            Thread.Sleep(200);
            BeepSound();
        }

        protected virtual void InfoSound()
        {
        }

        protected virtual void OKsound()
        {
            BeepSound();
        }

        public void Dispose()
        {
            Terminate();
        }

        protected virtual void Terminate()
        {
          
        }

        protected virtual void BeepSound()
        {
            // An asynchronous beep returns immediately; back-to-back calls rely on the caller's
            // sleeps for spacing.
            WCE_PlaySound("\\Windows\\Voicbeep", IntPtr.Zero, (int)(Flags.SND_FILENAME | Flags.SND_ASYNC));
        }

        private void _ABeep(object ms)
        {
            // The sound loops for ms milliseconds and is then stopped by playing null; if it never
            // starts, no stop is sent.
            if (WCE_PlaySound("\\Windows\\Voicbeep", IntPtr.Zero, (int)(Flags.SND_FILENAME | Flags.SND_ASYNC | Flags.SND_NOSTOP | Flags.SND_LOOP)))
            {
                Thread.Sleep((int)ms);
                WCE_PlaySound(null, IntPtr.Zero, (int)Flags.SND_ASYNC); // Stop
            }

        }

        /// <summary>
        /// beep jen WCE platformě
        /// </summary>
        public virtual void AsyncBeep(int ms)
        {
            // PlaySound lives in coredll, so the beep is queued only on Windows CE.
            if (!MobileDevice.IsWinCE) return;
            WaitCallback wc = new WaitCallback(_ABeep);
            // Runs on a thread-pool thread so the sleep in _ABeep does not block the caller.
            ThreadPool.QueueUserWorkItem(wc, ms);


        }

        public virtual void AsyncVibrate(int ms)
        {
            if (_CoreLED != null) _CoreLED.AsyncVibrate(ms);
        }

        public void AsyncNotify(int ms, bool beep, bool vibrate)
        {
            if (beep) AsyncBeep(ms);
            if (vibrate) AsyncVibrate(ms);
        }

    }
}

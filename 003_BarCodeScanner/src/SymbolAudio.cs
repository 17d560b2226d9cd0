/*
 * Provides sounds and vibration on Symbol devices through the Symbol.Audio and Symbol.Notification
 * libraries. InitAudio picks the first standard audio device and sets its beeper volume, and
 * InitVibration picks the first vibrator. The sound methods play fixed tones on the audio
 * controller, and Terminate disposes both handles. The sound methods use AudioController without a
 * null check, so InitAudio must have succeeded first.
 */
using System;
using Symbol.Audio;
using Symbol.Notification;
using System.Threading;

namespace BarCodeScanner
{
    /// <summary>
    /// Audio peripheral interface for Symbol devices
    /// </summary>
    internal sealed class SymbolAudio : Notification
    {
        /// <summary>
        /// Audio device handle
        /// </summary>
        private StandardAudio AudioController = null;

        /// <summary>
        /// Vibrator device handle
        /// </summary>
        private Vibrator vibrator = null;

        protected override bool InitAudio(MobileDevice.Volumes volume)
        {
            try
            {
                // Stops at the first STANDARD_AUDIO device; if there is none, AudioController
                // stays null and the method returns false.
                foreach (Symbol.Audio.Device d in Symbol.Audio.Device.AvailableDevices)
                {
                    if (d.AudioType == AudioType.STANDARD_AUDIO)
                    {
                        AudioController = new StandardAudio(d);

                        // The volume range 0 to levels-1 is split into six steps and rounded up.
                        // With 7 levels, maxvol is 6 and step is 1, giving LOW 1, NORMAL 2, MEDIUM
                        // 3, HIGH 4 and VERY_HIGH the full 6.
                        float maxvol = (AudioController.BeeperVolumeLevels - 1);
                        float step = maxvol / 6;

                        switch (volume)
                        {
                            case MobileDevice.Volumes.OFF:
                                AudioController.BeeperVolume = 0;
                                break;
                            case MobileDevice.Volumes.LOW:
                                AudioController.BeeperVolume = ceilNumber(1 * step);
                                break;
                            case MobileDevice.Volumes.NORMAL:
                                AudioController.BeeperVolume = ceilNumber(2 * step);
                                break;
                            case MobileDevice.Volumes.MEDIUM:
                                AudioController.BeeperVolume = ceilNumber(3 * step);
                                break;
                            case MobileDevice.Volumes.HIGH:
                                AudioController.BeeperVolume = ceilNumber(4 * step);
                                break;
                            case MobileDevice.Volumes.VERY_HIGH:
                                AudioController.BeeperVolume = AudioController.BeeperVolumeLevels - 1;
                                break;

                        }

                        break;
                    }
                }
            }
            catch (Symbol.Exceptions.InvalidDataTypeException)
            {
                // A data-type failure during setup discards the controller, so the method reports
                // failure.
                AudioController = null;

            }

            return (AudioController != null);

        }

        private int ceilNumber(float number)
        {
            return Convert.ToInt32(Math.Ceiling(number));
        }

        protected override bool InitVibration()
        {
            try
            {
                // Uses the first VIBRATOR; if none is found or an operation fails, vibrator stays
                // null and the method returns false.
                foreach (Symbol.Notification.Device d in Symbol.Notification.Device.AvailableDevices)
                {
                    if (d.ObjectType == NotifyType.VIBRATOR)
                    {
                        vibrator = new Vibrator(d);
                        break;
                    }
                }
            }
            catch (Symbol.Exceptions.OperationFailureException)
            {
                vibrator = null;
            }

            return (vibrator != null);
        }

        /// <summary>
        /// Blocks the calling thread for ms milliseconds between switching the vibrator on and off;
        /// does nothing if no vibrator was found.
        /// </summary>
        protected override void Vibrate(int ms)
        {
            if (vibrator != null)
            {
                vibrator.State = NotifyState.ON;
                Thread.Sleep(ms);
                vibrator.State = NotifyState.OFF;
            }
        }

        private void _AVibrate(object ms)
        {
            Vibrate((int)ms);
        }

        /// <summary>
        /// Runs Vibrate on a thread-pool thread so the caller is not blocked by its Sleep; ms is
        /// boxed here and unboxed in _AVibrate.
        /// </summary>
        public override void AsyncVibrate(int ms)
        {
            WaitCallback callBack = new WaitCallback(this._AVibrate);
            ThreadPool.QueueUserWorkItem(callBack, ms);
        }

        protected override void InfoSound()
        {
            AudioController.PlayAudio(800, 800);
        }

        protected override void ErrorSound()
        {
            AudioController.PlayAudio(1500, 2500);
        }

        protected override void WarningSound()
        {
            AudioController.PlayAudio(500, 60);
        }

        protected override void BeepSound()
        {
            AudioController.PlayAudio(150, 2000);
        }

        /// <summary>
        /// Each handle is disposed only if present and is then cleared, so repeated calls do
        /// nothing further.
        /// </summary>
        protected override void Terminate()
        {
            if (AudioController != null)
            {
                AudioController.Dispose();
                AudioController = null;
            }

            if (vibrator != null)
            {
                vibrator.Dispose();
                vibrator = null;
            }
        }

    }
}

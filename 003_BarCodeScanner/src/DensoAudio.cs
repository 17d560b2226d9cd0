/*
 * Drives the handheld's beeper and vibrator through the DNWA.BHTCL Beep class. InitAudio, or
 * InitVibration which reuses it, must run first, because it creates the single Beep object that
 * every sound and vibration call then reconfigures and switches on. Timing values are in units of
 * 100 ms.
 */
using System;

namespace BarCodeScanner
{
    /// <summary>
    /// Audio peripheral interface for Denso devices
    /// </summary>
    class DensoAudio : Notification
    {
        /// <summary>
        /// Audio device handle
        /// </summary>
        private DNWA.BHTCL.Beep beeper;

        /// <summary>
        /// Maps the six Volumes levels onto the device's beep volume, shifted one name up from
        /// NORMAL: NORMAL to MID, MEDIUM to HIGH, HIGH to TOP and VERY_HIGH to FULL. The setting is
        /// static on Beep.Settings, so it applies to the whole device and not only to this beeper.
        /// </summary>
        protected override bool InitAudio(MobileDevice.Volumes volume)
        {

            beeper = new DNWA.BHTCL.Beep();

            switch (volume)
            {
                case MobileDevice.Volumes.OFF:
                    DNWA.BHTCL.Beep.Settings.Volume = DNWA.BHTCL.Beep.Settings.EN_VOLUME.OFF;
                    break;
                case MobileDevice.Volumes.LOW:
                    DNWA.BHTCL.Beep.Settings.Volume = DNWA.BHTCL.Beep.Settings.EN_VOLUME.LOW;
                    break;
                case MobileDevice.Volumes.NORMAL:
                    DNWA.BHTCL.Beep.Settings.Volume = DNWA.BHTCL.Beep.Settings.EN_VOLUME.MID;
                    break;
                case MobileDevice.Volumes.MEDIUM:
                    DNWA.BHTCL.Beep.Settings.Volume = DNWA.BHTCL.Beep.Settings.EN_VOLUME.HIGH;
                    break;
                case MobileDevice.Volumes.HIGH:
                    DNWA.BHTCL.Beep.Settings.Volume = DNWA.BHTCL.Beep.Settings.EN_VOLUME.TOP;
                    break;
                case MobileDevice.Volumes.VERY_HIGH:
                    DNWA.BHTCL.Beep.Settings.Volume = DNWA.BHTCL.Beep.Settings.EN_VOLUME.FULL;
                    break;

            }

            // A constructor never yields null, so this is true unless new Beep() threw.
            return (beeper != null);

        }

        protected override bool InitVibration()
        {
            // Creates a fresh Beep and sets the shared volume to OFF, replacing any beeper and
            // volume set by an earlier InitAudio.
            return InitAudio(MobileDevice.Volumes.OFF);
        }

        protected override void ErrorSound()
        {
            // Three 400 ms tones separated by 100 ms gaps.
            beeper.OffTime = 1;
            beeper.OnTime = 4; // *100 ms
            beeper.Count = 3;
            beeper.Frequency = 2;
            beeper[DNWA.BHTCL.Beep.Settings.EN_DEVICE.SOUNDER] = DNWA.BHTCL.Beep.EN_CTRL.ON;
        }

        protected override void WarningSound()
        {
            // A single 400 ms tone.
            beeper.OffTime = 1;
            beeper.OnTime = 4; // *100 ms
            beeper.Count = 1;
            beeper.Frequency = 0;
            beeper[DNWA.BHTCL.Beep.Settings.EN_DEVICE.SOUNDER] = DNWA.BHTCL.Beep.EN_CTRL.ON;
        }

        protected override void Vibrate(int miliseconds)
        {
            // Integer division rounds down to whole 100 ms units: 250 ms gives 2 (200 ms), and
            // anything under 100 gives 0. Count and Frequency keep whatever the last sound set.
            beeper.OnTime = Convert.ToInt32(miliseconds / 100); // *100 ms
            beeper.OffTime = 1;
            beeper[DNWA.BHTCL.Beep.Settings.EN_DEVICE.VIBRATOR] = DNWA.BHTCL.Beep.EN_CTRL.ON;
        }
    }
}

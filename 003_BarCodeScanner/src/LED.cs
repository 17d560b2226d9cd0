/*
 * Drives the device's notification LEDs through the Windows CE NLed functions in coredll, and its
 * own comments refer to them as the vibrator. The constructor reads how many LEDs the driver
 * reports and switches them all off. Vibrate turns every LED on, blocks for the given time, then
 * turns them off. AsyncVibrate does the same on a thread-pool thread, but only lights LEDs that
 * were off.
 */
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace BarCodeScanner
{
    public class LED
    {
        /// <summary>
        /// Instances are passed to the NLed calls, which read and write the fields in this declared
        /// order.
        /// </summary>
        private class NLED_SETTINGS_INFO
        {
            public uint LedNum;
            public int OffOnBlink;
            public long TotalCycleTime;
            public long OnTime;
            public long OffTime;
            public int MetaCycleOn;
            public int MetaCycleOff;
        }

        private class NLED_COUNT_INFO
        {
            public int cLeds;
        }

        //LED status
        public enum Status
        {
            OFF = 0,
            ON = 1,
            BLINK = 2
        }

        /// <summary>
        /// Values passed as nID to select the query: the LED count or one LED's settings.
        /// </summary>
        private const int NLED_COUNT_INFO_ID = 0;
        private const int NLED_SETTINGS_INFO_ID = 2;
        /// <summary>
        /// Read once in the constructor; 0 if the count query fails, which makes every loop below
        /// do nothing.
        /// </summary>
        private int _LedCount;

        [DllImport("coredll.dll")]
        private static extern bool NLedGetDeviceInfo(uint nID, NLED_COUNT_INFO pOutput);

        [DllImport("coredll.dll")]
        private static extern bool NLedGetDeviceInfo(uint nID, NLED_SETTINGS_INFO pOutput);

        [DllImport("coredll.dll")]
        private static extern bool NLedSetDevice(uint nID, NLED_SETTINGS_INFO pOutput);

        public int LedCount { get { return _LedCount; } }

        public LED()
        {
            _LedCount = _GetLedCount();	//read vibrator count
            _SetLedStatus(Status.OFF);	//clear vibrator
        }


        private void _SetLedStatus(Status status)
        {
            //set all LEDs to specified status
            for (int i = 0; i < LedCount; i++)
            {
                _SetLedStatus(status, i);
            }
        }

        private void _SetLedStatus(Status status, int ledNum)
        {
            //set LED to specified status
            NLED_SETTINGS_INFO pInfo = new NLED_SETTINGS_INFO();
            pInfo.LedNum = (uint)ledNum;
            // Current settings are read first so that only OffOnBlink changes and the LED's timing
            // fields are kept; return values of both calls are ignored.
            NLedGetDeviceInfo(NLED_SETTINGS_INFO_ID, pInfo);
            pInfo.OffOnBlink = (int)status;
            NLedSetDevice(NLED_SETTINGS_INFO_ID, pInfo);
        }

        private Status _GetLedStatus(int ledNum)
        {
            //get LED status
            NLED_SETTINGS_INFO pInfo = new NLED_SETTINGS_INFO();
            pInfo.LedNum = (uint)ledNum;
            NLedGetDeviceInfo(NLED_SETTINGS_INFO_ID, pInfo);
            return (Status)pInfo.OffOnBlink;
        }

        /// <summary>
        /// Blocks the calling thread for the whole duration, so calling it on the UI thread freezes
        /// the UI.
        /// </summary>
        public void Vibrate(int millisecondsTimeout)
        {
            _SetLedStatus(Status.ON);
            System.Threading.Thread.Sleep(millisecondsTimeout);
            _SetLedStatus(Status.OFF);
        }

        /// <summary>
        /// Lights only LEDs currently OFF, and sleeps only if it lit at least one. Afterwards it
        /// switches off every LED, including ones that were already on or blinking. ms arrives
        /// boxed and must be an int.
        /// </summary>
        private void _AVibrate(object ms)
        {
            bool blinkFlag = false;

            for (int i = 0; i < LedCount; i++)
            {
                if (_GetLedStatus(i) != Status.OFF)
                    continue;
                blinkFlag = true;
                _SetLedStatus(Status.ON, i);
            }

            if (blinkFlag)
            {
                System.Threading.Thread.Sleep((int)ms);

                for (int i = 0; i < LedCount; i++)
                    _SetLedStatus(Status.OFF, i);
            }
        }

        public void AsyncVibrate(int ms)
        {
            //call assynchronously to vibrate (use with Windows CE worker thread)
            System.Threading.WaitCallback wc = new System.Threading.WaitCallback(_AVibrate);
            // Returns at once. If a second call arrives while a first is still running, it finds
            // the LEDs on, lights nothing and returns without sleeping.
            System.Threading.ThreadPool.QueueUserWorkItem(wc, ms);
        }

        private int _GetLedCount()
        {
            int ret = 0;
            NLED_COUNT_INFO nLedCountInfo = new NLED_COUNT_INFO();
            // The count is used only when the call reports success; otherwise 0 is kept.
            if (NLedGetDeviceInfo(NLED_COUNT_INFO_ID, nLedCountInfo))
            {
                ret = nLedCountInfo.cLeds; //number of LEDs available
            }
            return ret;
        }
    }
}

/*
 * Reads barcodes from a Bluebird.Barcode device that delivers results as window messages rather
 * than as events. Initialize creates the Barcode object and a hidden MsgHandler window that holds
 * a delegate to GetData. EnableDeviceScanner opens the device and registers that window's handle
 * as the client, so a WM_SCANTRIGGER message makes WndProc call GetData, which fetches the decoded
 * text and type and raises OnBarcodeScan. BarcodeInitialize must fill the type table before a scan
 * arrives, and Terminate releases the client handle before closing the device.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Bluebird.Barcode;
using Microsoft.WindowsCE.Forms;

namespace BarCodeScanner
{
    class NautizReader : BarCodeReader
    {

        /// <summary>
        /// Barcode instance
        /// </summary>
        private Barcode _NautizReader = null;

        /// <summary>
        /// WM-Message handler for barcode
        /// </summary>
        private MsgHandler handler = null;

        public NautizReader()
        {
        }

        /// <summary>
        /// BarCode type deictionary
        /// </summary>
        private Dictionary<byte, BarCodeTypes> _BarCodeTypes;

        /// <summary>
        /// Delegate for get-data-function in message handler
        /// </summary>
        NautizReader.GetDataDelegate getdatafunc = null;

        /// <summary>
        /// Returns false without changes if the reader already exists, so a second call replaces
        /// neither the device nor the message window.
        /// </summary>
        protected override bool Initialize()
        {
            if (_NautizReader != null)
                return false;
            getdatafunc = new GetDataDelegate(GetData);
            _NautizReader = new Barcode();
            handler = new MsgHandler(getdatafunc);

            return true;
        }

        private void GetData()
        {
            byte outType = 0;
            int inBufferSize = 0;            
            // The builder's capacity, 1024 characters, is passed to the device as the buffer size.
            StringBuilder Data = new StringBuilder(1024);
            inBufferSize = Data.Capacity;

            int outDataLength = 0;
            string s = "";
            // Any exception from the device call is swallowed, so a failed read raises no event
            // and nothing propagates into WndProc.
            try
            {
                // Only a true return produces an event. outType codes missing from the table map
                // to NONAME, and code 0 is also listed explicitly as NONAME.
                if (_NautizReader.GetDecodeDataNType(Data, ref outType, inBufferSize, ref outDataLength))
                {
                    BarCodeTypes b = _BarCodeTypes.ContainsKey(outType) ?
                        (BarCodeTypes)_BarCodeTypes[outType] :
                        BarCodeTypes.NONAME;
                    s = Data.ToString();
                    BarCodeReaderEventArgs BarCodeReaderEventArgs = new BarCodeReaderEventArgs(s, b);
                    OnBarcodeScan(BarCodeReaderEventArgs);

                }
            }
            catch (Exception)
            {
            }
        }

        protected override void Terminate()
        {
            if (_NautizReader != null)
            {
                // The client handle and the device are released only if the device is open; the
                // reference is cleared either way, so Initialize can build a new one.
                if (_NautizReader.IsOpened())
                {
                    _NautizReader.ReleaseClientHandle();
                    _NautizReader.Close();
                }
                _NautizReader = null;
            }
        }

        protected override void BarcodeInitialize()
        {

            _BarCodeTypes = new Dictionary<byte, BarCodeTypes>();

            _BarCodeTypes.Add(0, BarCodeTypes.NONAME);
            _BarCodeTypes.Add(24, BarCodeTypes.BCT_CODE_39);
            _BarCodeTypes.Add(29, BarCodeTypes.BCT_CODABAR);
            _BarCodeTypes.Add(26, BarCodeTypes.BCT_CODE_128);
            _BarCodeTypes.Add(64, BarCodeTypes.BCT_DISCRETE_2OF5);
            _BarCodeTypes.Add(37, BarCodeTypes.BCT_IATA_2OF5);
            _BarCodeTypes.Add(27, BarCodeTypes.BCT_INTERLEAVED_2OF5);
            _BarCodeTypes.Add(25, BarCodeTypes.BCT_CODE_93);
            _BarCodeTypes.Add(17, BarCodeTypes.BCT_UPC_A);
            _BarCodeTypes.Add(18, BarCodeTypes.BCT_UPC_E0);
            _BarCodeTypes.Add(20, BarCodeTypes.BCT_EAN_8);
            _BarCodeTypes.Add(21, BarCodeTypes.BCT_EAN_13);
            _BarCodeTypes.Add(19, BarCodeTypes.BCT_UPC_E1);
            _BarCodeTypes.Add(46, BarCodeTypes.BCT_TRIOPTIC_CODE_39);
            _BarCodeTypes.Add(32, BarCodeTypes.BCT_MSI);
            _BarCodeTypes.Add(48, BarCodeTypes.BCT_CODE_32);
            _BarCodeTypes.Add(31, BarCodeTypes.BCT_CODE_11_TELPEN);
            _BarCodeTypes.Add(35, BarCodeTypes.BCT_PDF417);
            _BarCodeTypes.Add(45, BarCodeTypes.BCT_QRCODE);
            _BarCodeTypes.Add(41, BarCodeTypes.BCT_DATAMATRIX);
            _BarCodeTypes.Add(57, BarCodeTypes.BCT_AZTEK);
            _BarCodeTypes.Add(42, BarCodeTypes.BCT_MAXICODE);
        }

        protected override bool EnableDeviceScanner()
        {
            // When the device is already open, this only re-enables scanning and all symbologies,
            // which is the state DisableDeviceScanner leaves it in.
            if (_NautizReader.IsOpened())
            {
                _NautizReader.ScanEnable(true);
                _NautizReader.SymbologyAllEnable();
                return true;
            }
            else
            {

                // A failed Open only shows a message; the SetClientHandle check below decides
                // whether the method returns false.
                if (!_NautizReader.Open(false))
                {
                    System.Windows.Forms.MessageBox.Show("Nastavení barcode pro NAUTIZ X5 selhalo");
                }

                // Registering the MsgHandler window's handle is what routes scan messages to
                // WndProc; without it GetData is never called.
                if (!_NautizReader.SetClientHandle(handler.Hwnd))
                {
                    _NautizReader.Close();
                    System.Windows.Forms.MessageBox.Show("Nastavení klient handle pro NAUTIZ X5 selhalo");
                    return false;
                }

                // Records whether virtual wedge was on before turning it off. A non-zero return
                // from SetVirtualWedge is reported with a message but does not stop enabling.
                bPreVirtualWedgeEnabled = _NautizReader.GetVirtualWedge();
                if (bPreVirtualWedgeEnabled && (_NautizReader.SetVirtualWedge(false) != 0))
                {
                    System.Windows.Forms.MessageBox.Show("Nastavení virt. API NAUTIZ X5 selhalo");
                }

                bScanEnabled = true;
                // An exception here is treated as the device API being unavailable, and the method
                // returns false.
                try
                {
                    _NautizReader.ScanEnable(bScanEnabled);
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show("API NAUTIZ X5 není podporováno");
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Last value passed to ScanEnable: true after enabling, false after disabling.
        /// </summary>
        private bool bScanEnabled = true;

        /// <summary>
        /// Virtual-wedge state read just before EnableDeviceScanner turned it off.
        /// </summary>
        private bool bPreVirtualWedgeEnabled = false;

        /// <summary>
        /// Turns off scanning and all symbologies without closing the device, so a later
        /// EnableDeviceScanner takes its already-open path. Returns false both on success and when
        /// the call throws.
        /// </summary>
        protected override bool DisableDeviceScanner()
        {
            bScanEnabled = false;
            try
            {
                _NautizReader.ScanEnable(bScanEnabled);
                _NautizReader.SymbologyAllDisable();
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("API NAUTIZ X5 není podporováno");
                return false;
            }
            return false;
        }

        /// <summary>
        /// Hidden message-only window whose handle the device receives as its client; it turns scan
        /// messages into calls to the GetData delegate.
        /// </summary>
        private class MsgHandler : MessageWindow
        {
            /// <summary>
            /// Base of user-defined window messages
            /// </summary>
            public const int WM_USER = 0x0400;
            /// <summary>
            /// ScanTrigger
            /// </summary>
            public const int WM_SCANTRIGGER = WM_USER + 702;

            /// <summary>
            /// Get-data-function delegate reference
            /// </summary>
            private GetDataDelegate getdata = null;

            public MsgHandler(GetDataDelegate func)
            {
                getdata = func;
            }

            /// <summary>
            /// Overridng window-procedure
            /// </summary>
            /// <param name="msg">Message</param>
            protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message msg)
            {
                switch (msg.Msg)
                {
                    // WM_SCANTRIGGER is 0x0400 + 702 = 1726; every other message is ignored here.
                    case WM_SCANTRIGGER: if (getdata != null) getdata(); break;
                    default: break;        
                }
            }
        }

        /// <summary>
        /// Get-data-delegate declaration
        /// </summary>
        public delegate void GetDataDelegate();

    }
}

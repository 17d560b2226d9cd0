/*
 * Adapts two vendor scanner SDKs to the common BarCodeReader base. Each reader fills a table
 * mapping vendor symbology codes to BarCodeTypes in BarcodeInitialize. It hooks the vendor's scan
 * event in Initialize and switches the hardware on or off in Enable/DisableDeviceScanner. When a
 * scan arrives, the handler looks up the type in that table, with BCT_UNKNOWN for codes not
 * listed. It then hands the text and type to OnBarcodeScan. The handlers read the table, so
 * BarcodeInitialize must have run before the first scan arrives.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using USICF;

namespace BarCodeScanner
{
    internal class DataLogicReader : BarCodeReader
    {
        /// <summary>
        /// Delivers scan notifications; stays null if setup in Initialize threw.
        /// </summary>
        Datalogic.API.DecodeEvent dcdEvent;
        /// <summary>
        /// Decode handle used both to build the event and to read each scanned string.
        /// </summary>
        Datalogic.API.DecodeHandle hDcd;

        // Variabili Datalogic decodico
        private Dictionary<Datalogic.API.CodeId, BarCodeTypes> _BarCodeTypes;

        /// <summary>
        /// Opens one handle for both laser and imager, then asks for recurring notifications of the
        /// next decode. A DecodeException is swallowed, and the result is true only when the event
        /// object was created.
        /// </summary>
        protected override bool Initialize()
        {
            try
            {
                // Preparing the decode handle for allowing the use of aalaser and IMager
                hDcd = new Datalogic.API.DecodeHandle(Datalogic.API.DecodeDeviceCap.LASER | Datalogic.API.DecodeDeviceCap.IMAGER);
                // Preparing the listener for laser and IMager
                Datalogic.API.DecodeRequest requestType = Datalogic.API.DecodeRequest.Next | Datalogic.API.DecodeRequest.PostRecurring;
                dcdEvent = new Datalogic.API.DecodeEvent(hDcd, requestType);
                dcdEvent.Scanned += new Datalogic.API.DecodeScanned(dcdEvent_Scanned);

            }
            catch (Datalogic.API.DecodeException)
            {
            }

            return (dcdEvent != null);
        }

        private void dcdEvent_Scanned(object sender, Datalogic.API.DecodeEventArgs e)
        {

            // codeId and len are filled by ReadString through ref; len starts at -1 so the EAN-128
            // test below can tell whether the SDK set it.
            Datalogic.API.CodeId codeId = Datalogic.API.CodeId.NONE;
            string readString = string.Empty;
            // Reading received data and codeid
            try
            {
                int len = -1;

                readString = hDcd.ReadString(e.RequestID, ref codeId, ref len);

                BarCodeTypes barcodeT = _BarCodeTypes.ContainsKey(codeId) ? _BarCodeTypes[codeId] : BarCodeTypes.BCT_UNKNOWN;

                // Controlla se è un barcode EAN128 C1, nel qual caso gli tiene solo il payload senza C1
                if (barcodeT == BarCodeTypes.BCT_CODE_128)
                {
                    // A Code 128 read is reported as EAN-128 when len comes back as 1, or when len
                    // is still -1 and the text starts with "]C1". In the second case every "]C1"
                    // is removed, so "]C101234" becomes "01234".
                    if (len == 1 || (len == -1 && readString.StartsWith("]C1")))
                    {
                        barcodeT = BarCodeTypes.BCT_EAN_128;
                        if (len == -1)
                            readString = readString.Replace("]C1", String.Empty);
                    }
                }

                BarCodeReaderEventArgs eAb = new BarCodeReaderEventArgs(readString, barcodeT);
                OnBarcodeScan(eAb);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stops the listener before disposing the handle it was built on.
        /// </summary>
        protected override void Terminate()
        {
            if (dcdEvent.IsListening)
                dcdEvent.StopScanListener();

            if (hDcd != null)
                hDcd.Dispose();
        }

        protected override void BarcodeInitialize()
        {
            // A new dictionary is built on each call, so repeated calls do not hit duplicate-key
            // errors from Add.
            _BarCodeTypes = new Dictionary<Datalogic.API.CodeId, BarCodeTypes>();
            _BarCodeTypes.Add(Datalogic.API.CodeId.EAN13, BarCodeTypes.BCT_EAN_13);
            _BarCodeTypes.Add(Datalogic.API.CodeId.EAN8, BarCodeTypes.BCT_EAN_8);
            _BarCodeTypes.Add(Datalogic.API.CodeId.CODE128, BarCodeTypes.BCT_CODE_128);
            _BarCodeTypes.Add(Datalogic.API.CodeId.CODE39, BarCodeTypes.BCT_CODE_39);
            _BarCodeTypes.Add(Datalogic.API.CodeId.CODE93, BarCodeTypes.BCT_CODE_93);
            _BarCodeTypes.Add(Datalogic.API.CodeId.CODABAR, BarCodeTypes.BCT_CODABAR);
            _BarCodeTypes.Add(Datalogic.API.CodeId.QRCODE, BarCodeTypes.BCT_QRCODE);
            _BarCodeTypes.Add(Datalogic.API.CodeId.DATAMATRIX, BarCodeTypes.BCT_DATAMATRIX);
            _BarCodeTypes.Add(Datalogic.API.CodeId.PDF417, BarCodeTypes.BCT_PDF417);
            _BarCodeTypes.Add(Datalogic.API.CodeId.MAXICODE, BarCodeTypes.BCT_MAXICODE);
            _BarCodeTypes.Add(Datalogic.API.CodeId.UPCA, BarCodeTypes.BCT_UPC_A);
            // Turns on the GS1-128 decoder parameter, which is what lets Code 128 reads carry the
            // "]C1" marker handled above.
            Datalogic.API.Decode.SetParam(Datalogic.API.Param.CODE128_ENABLE_GS1_128, 1);
        }

        /// <summary>
        /// Mode 2 clears prefix, suffix and separator before routing triggers to the scanner, so
        /// the read string holds only the label data. Disable returns false where Enable returns
        /// true.
        /// </summary>
        protected override bool EnableDeviceScanner()
        {
            setTriggerType(2);
            return true;
        }

        protected override bool DisableDeviceScanner()
        {
            setTriggerType(0);
            return false;
        }

        /// <summary>
        /// Modes: 0 disables the triggers and 1 routes them to the keyboard. Mode 2 routes them to
        /// the scanner, and any other value restores the default. Only 0 and 2 are used in this
        /// class.
        /// </summary>
        private void setTriggerType(int i)
        {
            switch (i)
            {
                case 0:
                    SetAllTriggers(Datalogic.API.Device.TriggerInputType.Disabled);
                    break;
                case 1:
                    SetAllTriggers(Datalogic.API.Device.TriggerInputType.Keyboard);
                    break;
                case 2:
                    Datalogic.API.Decode.SetParamString(Datalogic.API.Param.LABEL_PREFIX, "");
                    Datalogic.API.Decode.SetParamString(Datalogic.API.Param.LABEL_SUFFIX, "");
                    Datalogic.API.Decode.SetParamString(Datalogic.API.Param.LABEL_SEPARATOR, "");
                    SetAllTriggers(Datalogic.API.Device.TriggerInputType.Scanner);
                    break;
                default:
                    SetAllTriggers(Datalogic.API.Device.TriggerInputType.Default);
                    break;
            }
        }

        /// <summary>
        /// Applies the same input type to the front, left, right and pistol triggers.
        /// </summary>
        private static void SetAllTriggers(Datalogic.API.Device.TriggerInputType inputType)
        {
            Datalogic.API.Device.SetTriggerType(Datalogic.API.Device.TriggerId.Front, inputType);
            Datalogic.API.Device.SetTriggerType(Datalogic.API.Device.TriggerId.Left, inputType);
            Datalogic.API.Device.SetTriggerType(Datalogic.API.Device.TriggerId.Right, inputType);
            Datalogic.API.Device.SetTriggerType(Datalogic.API.Device.TriggerId.Pistol, inputType);
        }
    }

    internal class UnitechBarCodeReader : BarCodeReader
    {
        private USICF.USIClass _Usi;

        // Variabili uniTech decodico
        private Dictionary<uint, BarCodeTypes> _BarCodeTypes;

        protected override bool Initialize()
        {
            // USIClass is given a newly created Form; DataReady is the only path by which scans
            // reach this reader.
            _Usi = new USIClass(new Form());
            _Usi.DataReady += new USIClass.USIEventHandler(_Usi_DataReady);
            return true;
        }

        protected override void BarcodeInitialize()
        {
            // Keys are the numeric types reported in USIEventArgs.BarcodeType; each supplement
            // variant has its own key, and unlisted values map to BCT_UNKNOWN.
            _BarCodeTypes = new Dictionary<uint, BarCodeTypes>();
            _BarCodeTypes.Add(1, BarCodeTypes.BCT_CODE_39);
            _BarCodeTypes.Add(2, BarCodeTypes.BCT_CODABAR);
            _BarCodeTypes.Add(3, BarCodeTypes.BCT_CODE_128);
            _BarCodeTypes.Add(4, BarCodeTypes.BCT_DISCRETE_2OF5);
            _BarCodeTypes.Add(5, BarCodeTypes.BCT_IATA_2OF5);
            _BarCodeTypes.Add(6, BarCodeTypes.BCT_INTERLEAVED_2OF5);
            _BarCodeTypes.Add(7, BarCodeTypes.BCT_CODE_93);
            _BarCodeTypes.Add(8, BarCodeTypes.BCT_UPC_A);
            _BarCodeTypes.Add(72, BarCodeTypes.BCT_UPC_A_2SUPPS);
            _BarCodeTypes.Add(136, BarCodeTypes.BCT_UPC_A_5SUPPS);
            _BarCodeTypes.Add(9, BarCodeTypes.BCT_UPC_E0);
            _BarCodeTypes.Add(73, BarCodeTypes.BCT_UPC_E0_2SUPPS);
            _BarCodeTypes.Add(137, BarCodeTypes.BCT_UPC_E0_5SUPPS);
            _BarCodeTypes.Add(10, BarCodeTypes.BCT_EAN_8);
            _BarCodeTypes.Add(74, BarCodeTypes.BCT_EAN_8_2SUPPS);
            _BarCodeTypes.Add(138, BarCodeTypes.BCT_EAN_8_5SUPPS);
            _BarCodeTypes.Add(11, BarCodeTypes.BCT_EAN_13);
            _BarCodeTypes.Add(75, BarCodeTypes.BCT_EAN_13_2SUPPS);
            _BarCodeTypes.Add(139, BarCodeTypes.BCT_EAN_13_5SUPPS);
            _BarCodeTypes.Add(14, BarCodeTypes.BCT_MSI_PLESSEY);
            _BarCodeTypes.Add(15, BarCodeTypes.BCT_EAN_128);
            _BarCodeTypes.Add(16, BarCodeTypes.BCT_UPC_E1);
            _BarCodeTypes.Add(80, BarCodeTypes.BCT_UPC_E1_2SUPPS);
            _BarCodeTypes.Add(144, BarCodeTypes.BCT_UPC_E1_5SUPPS);
            _BarCodeTypes.Add(21, BarCodeTypes.BCT_TRIOPTIC_CODE_39);
            _BarCodeTypes.Add(22, BarCodeTypes.BCT_BOOKLAND_EAN);
            _BarCodeTypes.Add(23, BarCodeTypes.BCT_COUPON_CODE);
            _BarCodeTypes.Add(17, BarCodeTypes.BCT_PDF417);
            _BarCodeTypes.Add(266, BarCodeTypes.BCT_STANDARD_2OF5);
            _BarCodeTypes.Add(267, BarCodeTypes.BCT_MSI);
            _BarCodeTypes.Add(269, BarCodeTypes.BCT_CODE_32);
            _BarCodeTypes.Add(270, BarCodeTypes.BCT_DELTA_CODE);
            _BarCodeTypes.Add(271, BarCodeTypes.BCT_LABEL_CODE);
            _BarCodeTypes.Add(272, BarCodeTypes.BCT_PLESSEY_CODE);
            _BarCodeTypes.Add(273, BarCodeTypes.BCT_CODE_11_TELPEN);
            _BarCodeTypes.Add(274, BarCodeTypes.BCT_TOSHIBA_CODE);
        }

        /// <summary>
        /// Nothing is released here; the DataReady subscription and the USIClass object remain.
        /// </summary>
        protected override void Terminate()
        {
        }

        protected override bool EnableDeviceScanner()
        {
            _Usi.EnableScanner(true);
            return true;
        }

        protected override bool DisableDeviceScanner()
        {
            _Usi.EnableScanner(false);
            return false;
        }

        /// <summary>
        /// Trailing CR and LF are trimmed, so "12345\r\n" is reported as "12345". There is no try
        /// block here, so an exception propagates to the USI caller.
        /// </summary>
        private void _Usi_DataReady(object sender, USIEventArgs e)
        {
            BarCodeTypes barcodeT = _BarCodeTypes.ContainsKey(e.BarcodeType) ? _BarCodeTypes[e.BarcodeType] : BarCodeTypes.BCT_UNKNOWN;

            BarCodeReaderEventArgs eAb = new BarCodeReaderEventArgs(e.BarcodeData.TrimEnd('\r', '\n'), barcodeT);
            OnBarcodeScan(eAb);
        }
    }
}

/*
 * Adapts the Intermec data-collection barcode reader to the BarCodeReader base. The base
 * constructor calls Initialize, which creates the reader and hooks its read event. It then calls
 * BarcodeInitialize to build the symbology map, and finally EnableDeviceScanner to start threaded
 * reading. Each read is translated into BarCodeReaderEventArgs with a mapped barcode type and
 * passed to OnBarcodeScan, which may stop scanning again.
 */
using System.Collections.Generic;


namespace BarCodeScanner
{
    /// <summary>
    /// BarCode reader for class Intermec
    /// </summary>
    internal class IntermecBarCodeReader :BarCodeReader 
    {
        
        
        /// <summary>
        /// object Reader for Intermec devices
        /// </summary>
        private Intermec.DataCollection.BarcodeReader intermecReader = null;

        /// <summary>
        /// Dictionary of BarCode Types
        /// </summary>
        private Dictionary<Intermec.DataCollection.SymbologyOptions.SymbologyType, BarCodeTypes> _BarCodeTypes;

        /// <summary>
        /// Constructor of class Core for Intermec
        /// </summary>
        public IntermecBarCodeReader()
        {
        }

        protected override bool Initialize()
        {
            // If a reader already exists, this returns false, so the base skips symbology setup
            // and scanner start.
            if (intermecReader != null) return false;

            intermecReader = new Intermec.DataCollection.BarcodeReader();
            intermecReader.BarcodeRead += new Intermec.DataCollection.BarcodeReadEventHandler(intermecReader_BarcodeRead);
            return true;
        }

        protected override void Terminate()
        {
            if (intermecReader != null)
            {
                intermecReader.Dispose();
                intermecReader = null;
            }
        }


        protected override void BarcodeInitialize()
        {
            // Built before the base constructor starts scanning, so reads arriving after the start
            // find the map ready.
            _BarCodeTypes = new Dictionary<Intermec.DataCollection.SymbologyOptions.SymbologyType, BarCodeTypes>();
            _BarCodeTypes.Add(Intermec.DataCollection.SymbologyOptions.SymbologyType.Codabar, BarCodeTypes.BCT_CODABAR);
            _BarCodeTypes.Add(Intermec.DataCollection.SymbologyOptions.SymbologyType.Code128, BarCodeTypes.BCT_CODE_128);
            _BarCodeTypes.Add(Intermec.DataCollection.SymbologyOptions.SymbologyType.Code39, BarCodeTypes.BCT_CODE_39);
            _BarCodeTypes.Add(Intermec.DataCollection.SymbologyOptions.SymbologyType.Code93, BarCodeTypes.BCT_CODE_93);
            _BarCodeTypes.Add(Intermec.DataCollection.SymbologyOptions.SymbologyType.UPCEAN, BarCodeTypes.BCT_EAN_13);
            _BarCodeTypes.Add(Intermec.DataCollection.SymbologyOptions.SymbologyType.UPCEAN2, BarCodeTypes.BCT_EAN_8);
            _BarCodeTypes.Add(Intermec.DataCollection.SymbologyOptions.SymbologyType.PDF417, BarCodeTypes.BCT_PDF417);
            _BarCodeTypes.Add(Intermec.DataCollection.SymbologyOptions.SymbologyType.Plessey, BarCodeTypes.BCT_PLESSEY_CODE);
            _BarCodeTypes.Add(Intermec.DataCollection.SymbologyOptions.SymbologyType.Triop39, BarCodeTypes.BCT_TRIOPTIC_CODE_39);
        }

        protected override bool EnableDeviceScanner()
        {
            try
            {
                // Any exception here returns false, which the base stores as scanner not enabled.
                intermecReader.ThreadedRead(true);
            }
            catch
            {
                return false;
            }
            return true;
        }

        protected override bool DisableDeviceScanner()
        {
            intermecReader.ThreadedRead(false);
            // The base assigns this result to its enabled flag, so returning false marks the
            // scanner as stopped.
            return false;
        }

        private void intermecReader_BarcodeRead(object sender, Intermec.DataCollection.BarcodeReadEventArgs bre)
        {
            Intermec.DataCollection.SymbologyOptions.SymbologyType sType = (Intermec.DataCollection.SymbologyOptions.SymbologyType)bre.SymbologyDetail;
            // Symbologies missing from the map are reported as BCT_OTHER instead of causing a
            // lookup exception.
            BarCodeTypes type = _BarCodeTypes.ContainsKey(sType) ? _BarCodeTypes[sType] : BarCodeTypes.BCT_OTHER;
            BarCodeReaderEventArgs e = new BarCodeReaderEventArgs(bre.strDataBuffer, type);
            OnBarcodeScan(e);
        }

    }
}

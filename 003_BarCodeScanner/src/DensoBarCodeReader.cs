/*
 * Reads barcodes through the DNWA.BHTCL Scanner and reports each completed read as a
 * BarCodeReaderEventArgs through OnBarcodeScan. Initialize creates the scanner and hooks its
 * OnDone event. BarcodeInitialize fills the symbology-letter table that scanner_OnDone needs.
 * EnableDeviceScanner and DisableDeviceScanner open and close the port that gates reading.
 */
using System;
using System.Collections.Generic;
using DNWA.BHTCL;

namespace BarCodeScanner
{
    /// <summary>
    /// Barcode reader for Denso 300CH
    /// </summary>
    class DensoBarCodeReader : BarCodeReader
    {
        /// <summary>
        /// BHT component
        /// </summary>
        private DNWA.BHTCL.Scanner scanner = null;

        /// <summary>
        /// Barcode types dictionary
        /// </summary>
        private Dictionary<char, BarCodeTypes> _BarCodeTypes;

        protected override bool Initialize()
        {
            // Repeated calls keep the existing scanner, so OnDone is subscribed only once; after
            // Terminate a new scanner is built.
            if (scanner == null)
            {
                scanner = new Scanner();
                scanner.RdType = scanner.DEFAULT_RD_TYPE;
                scanner.RdMode = scanner.DEFAULT_RD_MODE;
                scanner.OnDone += new EventHandler(scanner_OnDone);
            }

            return (scanner != null);
        }

        private void scanner_OnDone(object sender, EventArgs e)
        {
            // InBufferType is a letter code; any letter other than the eight in the table becomes
            // NONAME. BarcodeInitialize must have run before a read completes.
            BarCodeTypes b = _BarCodeTypes.ContainsKey(scanner.InBufferType) ?
                (BarCodeTypes)_BarCodeTypes[scanner.InBufferType] :
                BarCodeTypes.NONAME;

            string s = scanner.Input(-1);

            BarCodeReaderEventArgs BarCodeReaderEventArgs = new BarCodeReaderEventArgs(s, b);
            OnBarcodeScan(BarCodeReaderEventArgs);
        }

        protected override void Terminate()
        {
            scanner.Dispose();
            scanner = null;
        }

        protected override void BarcodeInitialize()
        {
            _BarCodeTypes = new Dictionary<char, BarCodeTypes>();

            _BarCodeTypes.Add('A', BarCodeTypes.BCT_EAN_13);
            _BarCodeTypes.Add('B', BarCodeTypes.BCT_EAN_8);
            _BarCodeTypes.Add('C', BarCodeTypes.BCT_UPC_E0);
            _BarCodeTypes.Add('M', BarCodeTypes.BCT_CODE_39);
            _BarCodeTypes.Add('N', BarCodeTypes.BCT_CODABAR);
            _BarCodeTypes.Add('W', BarCodeTypes.BCT_EAN_128);
            _BarCodeTypes.Add('Y', BarCodeTypes.BCT_PDF417);
            _BarCodeTypes.Add('K', BarCodeTypes.BCT_CODE_128);
        }

        protected override bool EnableDeviceScanner()
        {
            scanner.PortOpen = true;
            // Reads the state back, so this is true only if the port actually opened.
            return scanner.PortOpen;
        }

        protected override bool DisableDeviceScanner()
        {
            scanner.PortOpen = false;
            // Returns the port state after closing, so false here means the port is closed.
            return scanner.PortOpen;
        }
    }
}

/*
 * Reads barcodes with the Symbol.Barcode Reader, keeping one asynchronous read pending at a time.
 * Initialize creates the reader and a single reusable ReaderData buffer and hooks ReadNotify.
 * EnableDeviceScanner enables actions and decoders and arms the first read; each completed read
 * fires symbolReader_ReadNotify, which raises OnBarcodeScan and re-arms through _InitNextRead
 * unless the handler cleared AllowNextScan. _Armed tracks whether a read is pending and is what
 * Enable and Disable return. The class also reports imager availability and supplies a
 * SymbolImager.
 */
using System;
using System.Collections.Generic;
using Symbol;
using Symbol.Barcode;
using System.Threading;

namespace BarCodeScanner
{
    /// <summary>
    /// Barcode reader for Symbol devices
    /// </summary>
    class SymbolBarCodeReader : BarCodeReader
    {
        /// <summary>
        /// Indicate if reader is armed
        /// </summary>
        private bool _Armed = false;

        /// <summary>
        /// Symbol reader handle
        /// </summary>
        private Reader _SymbolReader = null;

        /// <summary>
        /// Symbol readerar data handle
        /// </summary>
        private ReaderData _SymbolReaderData = null;

        /// <summary>
        /// Barcode types dictionary
        /// </summary>
        private Dictionary<DecoderTypes, BarCodeTypes> _BarCodeTypes;

        /// <summary>
        /// Returns false if a reader already exists, leaving it as it is.
        /// </summary>
        protected override bool Initialize()
        {
            if (_SymbolReader != null)
                return false;

            _SymbolReader = new Reader();
            _SymbolReaderData = new ReaderData(ReaderDataTypes.Text, ReaderDataLengths.MaximumLabel);
            _SymbolReader.ReadNotify += new EventHandler(symbolReader_ReadNotify);

            return true;
        }

        protected override bool EnableDeviceScanner()
        {
            // Does nothing while a read is already armed.
            if ((_Armed == false) && (_SymbolReader != null))
            {
                // Failures to enable actions are ignored. A failure later in the block below
                // leaves _Armed false, and that is what the caller receives.
                try
                {
                    _SymbolReader.Actions.Enable();
                }
                catch
                {
                }

                try
                {
                    // Each decoder is switched on only when the hardware reports support for it.
                    if (_SymbolReader.Decoders.CODE39.IsSupported)
                    {
                        _SymbolReader.Decoders.CODE39.Enabled = true;
                    }
                    if (_SymbolReader.Decoders.D2OF5.IsSupported)
                    {
                        _SymbolReader.Decoders.D2OF5.Enabled = true;
                        _SymbolReader.Decoders.D2OF5.MaximumLength = 0;
                        _SymbolReader.Decoders.D2OF5.MinimumLength = 0;
                    }
                    if (_SymbolReader.Decoders.I2OF5.IsSupported)
                    {
                        _SymbolReader.Decoders.I2OF5.Enabled = true;
                        _SymbolReader.Decoders.I2OF5.MaximumLength = 20;
                        _SymbolReader.Decoders.I2OF5.MinimumLength = 1;
                    }
                    if (_SymbolReader.Decoders.CODE93.IsSupported)
                        _SymbolReader.Decoders.CODE93.Enabled = true;
                    if (_SymbolReader.Decoders.DATAMATRIX.IsSupported)
                    {
                        _SymbolReader.Decoders.DATAMATRIX.Enabled = true;
                    }

                    _SymbolReader.Parameters.Feedback.Success.BeepTime = 0;

                    // Arms the first read; after this, each ReadNotify re-arms.
                    _InitNextRead();
                }
                catch
                {
                }
            }

            // True only if _InitNextRead ran, meaning a read is pending.
            return _Armed;
        }

        protected override bool DisableDeviceScanner()
        {
            // Flush clears the pending read before actions are disabled. _Armed then reads false,
            // so a return of false means disabled.
            if ((_Armed == true) && (_SymbolReader != null))
            {
                _SymbolReader.Actions.Flush();
                _SymbolReader.Actions.Disable();
                _Armed = false;
            }
            return _Armed;
        }

        protected override void Terminate()
        {
            if (_SymbolReader != null)
            {
                // Disables actions before disposing the reader, then frees the shared ReaderData
                // buffer.
                _SymbolReader.Actions.Disable();
                _SymbolReader.Dispose();
                _SymbolReader = null;
            }
            if (_SymbolReaderData != null)
            {
                _SymbolReaderData.Dispose();
                _SymbolReaderData = null;
            }
        }

        protected override void BarcodeInitialize()
        {
            // Maps the library's DecoderTypes to the program's BarCodeTypes; any type not listed
            // is reported as NONAME in symbolReader_ReadNotify.
            _BarCodeTypes = new Dictionary<DecoderTypes, BarCodeTypes>();

            _BarCodeTypes.Add(DecoderTypes.CODE39, BarCodeTypes.BCT_CODE_39);
            _BarCodeTypes.Add(DecoderTypes.CODABAR, BarCodeTypes.BCT_CODABAR);
            _BarCodeTypes.Add(DecoderTypes.CODE128, BarCodeTypes.BCT_CODE_128);
            _BarCodeTypes.Add(DecoderTypes.D2OF5, BarCodeTypes.BCT_DISCRETE_2OF5);
            _BarCodeTypes.Add(DecoderTypes.IATA2OF5, BarCodeTypes.BCT_IATA_2OF5);
            _BarCodeTypes.Add(DecoderTypes.I2OF5, BarCodeTypes.BCT_INTERLEAVED_2OF5);
            _BarCodeTypes.Add(DecoderTypes.CODE93, BarCodeTypes.BCT_CODE_93);
            _BarCodeTypes.Add(DecoderTypes.UPCA, BarCodeTypes.BCT_UPC_A);
            _BarCodeTypes.Add(DecoderTypes.UPCE0, BarCodeTypes.BCT_UPC_E0);
            _BarCodeTypes.Add(DecoderTypes.EAN8, BarCodeTypes.BCT_EAN_8);
            _BarCodeTypes.Add(DecoderTypes.EAN13, BarCodeTypes.BCT_EAN_13);
            _BarCodeTypes.Add(DecoderTypes.EAN128, BarCodeTypes.BCT_EAN_128);
            _BarCodeTypes.Add(DecoderTypes.UPCE1, BarCodeTypes.BCT_UPC_E1);
            _BarCodeTypes.Add(DecoderTypes.TRIOPTIC, BarCodeTypes.BCT_TRIOPTIC_CODE_39);
            _BarCodeTypes.Add(DecoderTypes.BOOKLAND_EAN, BarCodeTypes.BCT_BOOKLAND_EAN);
            _BarCodeTypes.Add(DecoderTypes.COUPON, BarCodeTypes.BCT_COUPON_CODE);
            _BarCodeTypes.Add(DecoderTypes.MSI, BarCodeTypes.BCT_MSI);
            _BarCodeTypes.Add(DecoderTypes.CODE32, BarCodeTypes.BCT_CODE_32);
            _BarCodeTypes.Add(DecoderTypes.CODE11, BarCodeTypes.BCT_CODE_11_TELPEN);
            _BarCodeTypes.Add(DecoderTypes.PDF417, BarCodeTypes.BCT_PDF417);
            _BarCodeTypes.Add(DecoderTypes.QR, BarCodeTypes.BCT_QRCODE);
            _BarCodeTypes.Add(DecoderTypes.DATAMATRIX, BarCodeTypes.BCT_DATAMATRIX);
            _BarCodeTypes.Add(DecoderTypes.AZTEC, BarCodeTypes.BCT_AZTEK);
            _BarCodeTypes.Add(DecoderTypes.MAXICODE, BarCodeTypes.BCT_MAXICODE);
            _BarCodeTypes.Add(DecoderTypes.DECODER_MATRIX_2OF5, BarCodeTypes.BCT_MATRIX_2OF5);
        }

        private void symbolReader_ReadNotify(object sender, EventArgs e)
        {
            bool allowNextScan = true;

            ReaderData nextReaderData = _SymbolReader.GetNextReaderData();

            // Canceled results are ignored entirely: _Armed is left as it is and no new read is
            // armed.
            if (nextReaderData.Result != Symbol.Results.CANCELED)
            {
                // Cleared before the handler runs, so the guard in _InitNextRead lets the reader
                // re-arm.
                _Armed = false;
                try
                {

                    // A failed read that was not canceled raises no event but still re-arms, since
                    // allowNextScan stays true.
                    if (nextReaderData.Result == Results.SUCCESS)
                    {
                        BarCodeTypes b = _BarCodeTypes.ContainsKey(nextReaderData.Type) ?
                            (BarCodeTypes)_BarCodeTypes[nextReaderData.Type] :
                            BarCodeTypes.NONAME;

                        BarCodeReaderEventArgs barcodeReaderEventArgs = new BarCodeReaderEventArgs(nextReaderData.Text, b);
                        OnBarcodeScan(barcodeReaderEventArgs);
                        // The scan handler can set AllowNextScan to false to leave the reader
                        // unarmed; a later EnableDeviceScanner call arms it again.
                        allowNextScan = barcodeReaderEventArgs.AllowNextScan;

                    }
                }
                finally
                {
                    // Placed in finally so that an exception from a handler still re-arms the
                    // reader before it propagates.
                    if (allowNextScan)
                        _InitNextRead();
                }
            }
        }

        private void _InitNextRead()
        {
            // Arms only when no read is pending and both the reader and the buffer exist; the same
            // ReaderData object is reused for every read.
            if (((_Armed == false) && (_SymbolReader != null)) && (_SymbolReaderData != null))
            {
                Thread.Sleep(150); // zbrzdeni druheho softwaroveho triggru (hardware trigger pak nefunguje)
                // When called from ReadNotify, the sleep above also delays that handler's return
                // by 150 ms.
                _SymbolReader.Actions.Read(_SymbolReaderData);
                _Armed = true;
            }
        }

        /// <summary>
        /// Symbol Devices
        /// </summary>
        private Symbol.Imaging2.Device[] devices = null;

        /// <summary>
        /// Returns a new SymbolImager on every call.
        /// </summary>
        internal override CaptureImageForm GetDeviceImager()
        {
            return new SymbolImager();
        }

        public override bool HasImager
        {
            get
            {
                try
                {
                    // The device list is cached once fetched. If fetching throws, nothing is
                    // cached, the base class answer is returned, and the next call tries again.
                    if (devices == null)
                        devices = Symbol.Imaging2.Devices.AvailableDevices;

                    return (devices.Length > 0);
                }
                catch
                {
                    return base.HasImager;
                }
            }
        }
    }
}

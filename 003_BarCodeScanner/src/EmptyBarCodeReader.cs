/*
 * Stands in for a barcode reader on platforms without a scanner: initializing and enabling report
 * failure, disabling reports success, and no scan event is ever raised.
 */
namespace BarCodeScanner
{
    /// <summary>
    /// Empty reader for platforms without barcode scanner
    /// </summary>
    class EmptyBarCodeReader : BarCodeReader
    {

        protected override bool Initialize()
        {
            return false;
        }

        protected override void Terminate()
        {
        }

        protected override void BarcodeInitialize()
        {
        }

        protected override bool EnableDeviceScanner()
        {
            return false;
        }

        protected override bool DisableDeviceScanner()
        {
            return true;
        }
    }
}

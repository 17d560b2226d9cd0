namespace BarCodeScanner
{
    /// <summary>
    /// Barcode reader for Dolphin devices. The maker's decoding library is not part of this source,
    /// so the reader behaves as the empty reader and reports no scanner.
    /// </summary>
    class DolphinBarcodeReader : EmptyBarCodeReader
    {
    }
}

namespace BarCodeScanner
{
    /// <summary>
    /// Barcode reader for Casio DT-X8. The maker's scanner library is not part of this source, so
    /// the reader behaves as the empty reader and reports no scanner.
    /// </summary>
    class CasioDTX8Reader : EmptyBarCodeReader
    {
    }
}

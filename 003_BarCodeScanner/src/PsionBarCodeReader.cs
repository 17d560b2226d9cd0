namespace BarCodeScanner
{
    /// <summary>
    /// Barcode reader for Psion devices. The maker's scanner library is not part of this source,
    /// so the reader behaves as the empty reader and reports no scanner.
    /// </summary>
    class PsionBarCodeReader : EmptyBarCodeReader
    {
    }

    /// <summary>
    /// Audio for Psion devices; without the maker's library it plays through the base Notification.
    /// </summary>
    class PsionAudio : Notification
    {
    }
}

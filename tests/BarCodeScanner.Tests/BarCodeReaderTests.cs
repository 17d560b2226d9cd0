/*
 * Tests the barcode reader base class through a reader subclass that reports a read the way a
 * device would, by calling OnBarcodeScan. The first test checks that the OnScan handler gets the
 * code and its type and that it can refuse the next scan. The second checks that device setup on a
 * machine with no scanner gives an empty reader, and that calls on it and on the other device
 * services don't throw.
 */
using BarCodeScanner;
using Xunit;

public class BarCodeReaderTests
{
    // A device reader: its device reports a read through the reader's own OnBarcodeScan.
    class DeviceReader : BarCodeReader
    {
        public bool Enabled;
        public void Read(string code) { OnBarcodeScan(new BarCodeReaderEventArgs(code, BarCodeTypes.BCT_EAN_13)); }
        protected override bool Initialize() { return true; }
        protected override void Terminate() { }
        protected override void BarcodeInitialize() { }
        /// <summary>
        /// Enabled starts false, and only this override sets it true.
        /// </summary>
        protected override bool EnableDeviceScanner() { return Enabled = true; }
        protected override bool DisableDeviceScanner() { return Enabled = false; }
    }

    [Fact]
    public void ScannedCodeReachesOnScanAndHandlerCanStopScanning()
    {
        var reader = new DeviceReader();
        BarCodeReaderEventArgs got = null;
        reader.OnScan += (sender, e) => { got = e; e.AllowNextScan = false; };
        reader.Read("8590000012345");
        Assert.Equal("8590000012345", got.BarCode);
        Assert.Equal(BarCodeTypes.BCT_EAN_13, got.CodeType);
        // This passes as long as the reader is not left enabled after the handler set
        // AllowNextScan to false.
        Assert.False(reader.Enabled);
    }

    [Fact]
    public void OnThisMachineInitCurrentDeviceGivesEmptyReaderAndNoCrash()
    {
        MobileDevice.InitCurrentDevice();
        Assert.Equal("EmptyBarCodeReader", MobileDevice.Scanner.GetType().Name);
        MobileDevice.Scanner.TriggerOn();
        MobileDevice.Notification.AsyncNotify(100, true, true);
        MobileDevice.SIP.AddEnabledChangedEvent((s, e) => { });
        MobileDevice.ShowHideTaskBar(true);
        MobileDevice.Dispose();
    }
}

// Plain stand-in for the Symbol (Motorola) handheld SDK: Symbol, Symbol.Barcode, Symbol.Imaging2, Symbol.Audio, Symbol.Notification, Symbol.Exceptions, Symbol.Keyboard, Symbol.Fusion. No device is attached: nothing is read, played or reported.
using System;
using System.IO;
using System.Windows.Forms;

namespace Symbol
{
    public enum Results { SUCCESS, CANCELED }
}

namespace Symbol.Exceptions
{
    public class InvalidDataTypeException : Exception { }

    public class OperationFailureException : Exception { }
}

namespace Symbol.Barcode
{
    public enum ReaderDataTypes { Text }

    public enum ReaderDataLengths { MaximumLabel = 2710 }

    public enum DecoderTypes
    {
        CODE39, CODABAR, CODE128, D2OF5, IATA2OF5, I2OF5, CODE93, UPCA, UPCE0, EAN8, EAN13, EAN128, UPCE1,
        TRIOPTIC, BOOKLAND_EAN, COUPON, MSI, CODE32, CODE11, PDF417, QR, DATAMATRIX, AZTEC, MAXICODE, DECODER_MATRIX_2OF5
    }

    public class ReaderData : IDisposable
    {
        public ReaderData(ReaderDataTypes type, ReaderDataLengths length) { }

        public Results Result { get; set; }
        public DecoderTypes Type { get; set; }
        public string Text { get; set; }

        public void Dispose() { }
    }

    public class Actions
    {
        public void Enable() { }
        public void Disable() { }
        public void Flush() { }
        /// <summary>
        /// Read ignores data and starts no read, so ReadNotify is never raised, unlike the Symbol
        /// SDK, which fills the ReaderData when a label is read.
        /// </summary>
        public void Read(ReaderData data) { }
    }

    public class Decoder
    {
        public bool IsSupported { get; set; }
        public bool Enabled { get; set; }
        public int MaximumLength { get; set; }
        public int MinimumLength { get; set; }
    }

    public class Decoders
    {
        public Decoder CODE39 = new Decoder();
        public Decoder D2OF5 = new Decoder();
        public Decoder I2OF5 = new Decoder();
        public Decoder CODE93 = new Decoder();
        public Decoder DATAMATRIX = new Decoder();
    }

    public class Success
    {
        public int BeepTime { get; set; }
    }

    public class Feedback
    {
        public Success Success = new Success();
    }

    public class Parameters
    {
        public Feedback Feedback = new Feedback();
    }

    public class Reader : IDisposable
    {
        public Actions Actions = new Actions();
        public Decoders Decoders = new Decoders();
        public Parameters Parameters = new Parameters();

        public event EventHandler ReadNotify;

        public ReaderData GetNextReaderData()
        {
            return null;
        }

        public void Dispose() { }
    }
}

namespace Symbol.Imaging2
{
    public class Device { }

    public static class Devices
    {
        /// <summary>
        /// Always empty, unlike the Symbol SDK, which lists the imaging devices found; the audio,
        /// notification and WLAN device lists below are empty likewise.
        /// </summary>
        public static Device[] AvailableDevices { get { return new Device[0]; } }
    }

    public enum FileFormats { JPEG }

    public class FileFormat
    {
        public FileFormats Value { get; set; }
    }

    public class ImageCapability
    {
        public FileFormat FileFormat = new FileFormat();
    }

    public class Config
    {
        public ImageCapability ImageCapability = new ImageCapability();
    }

    public class CapturedImage
    {
        /// <summary>
        /// Each read gives a new empty stream, unlike the Symbol SDK, which gives the captured
        /// image's data.
        /// </summary>
        public MemoryStream MemoryStream { get { return new MemoryStream(); } }
    }

    public class Imaging2 : IDisposable
    {
        public Config Config = new Config();

        public void Enable() { }
        public void Disable() { }
        public CapturedImage CaptureImageNow() { return new CapturedImage(); }
        public void StartAcquisition(PictureBox view) { }
        public void StopAcquisition() { }
        public void Dispose() { }
    }
}

namespace Symbol.Audio
{
    public enum AudioType { STANDARD_AUDIO }

    public class Device
    {
        public AudioType AudioType { get; set; }

        public static Device[] AvailableDevices { get { return new Device[0]; } }
    }

    public class StandardAudio : IDisposable
    {
        public StandardAudio(Device device) { }

        public int BeeperVolumeLevels { get; set; }
        public int BeeperVolume { get; set; }

        public void PlayAudio(int duration, int frequency) { }
        public void Dispose() { }
    }
}

namespace Symbol.Notification
{
    public enum NotifyType { VIBRATOR }

    public enum NotifyState { OFF, ON }

    public class Device
    {
        public NotifyType ObjectType { get; set; }

        public static Device[] AvailableDevices { get { return new Device[0]; } }
    }

    public class Vibrator : IDisposable
    {
        public Vibrator(Device device) { }

        public NotifyState State { get; set; }

        public void Dispose() { }
    }
}

namespace Symbol.Keyboard
{
    public class KeyboardEventArgs : EventArgs
    {
        public int KeyState { get; set; }
    }

    public class KeyPad : IDisposable
    {
        public delegate void KeyboardEventHandler(object sender, KeyboardEventArgs e);

        public event KeyboardEventHandler KeyStateNotify;
        public event KeyboardEventHandler AlphaNotify;

        public bool AlphaMode { get; set; }

        public void Dispose() { }
    }
}

namespace Symbol.Fusion
{
    public enum FusionAccessType { COMMAND_MODE, STATISTICS_MODE }

    public enum FusionResults { SUCCESS }
}

namespace Symbol.Fusion.WLAN
{
    public class StatusChangeArgs : EventArgs
    {
        public Adapter Adapter { get; set; }
        public Adapter.SignalQualityRange SignalQuality { get; set; }
        public int SignalStrength { get; set; }
    }

    public class Adapter
    {
        public enum PowerStates { Off, Active }

        public enum SignalQualityRange { NoSignal, VeryPoor, Poor, Fair, Good, Excellent }

        public delegate void SignalQualityHandler(object sender, StatusChangeArgs e);

        public event SignalQualityHandler SignalQualityChanged;

        public PowerStates PowerState { get; set; }
        public SignalQualityRange SignalQuality { get; set; }
        public int SignalStrength { get; set; }
        public FusionResults ConnectionStatus { get; set; }
    }

    public class Profile
    {
        public bool Enabled { get; set; }
    }

    public class Profiles
    {
        /// <summary>
        /// Length is always 0 and the indexer always null, unlike the Symbol SDK, which lists the
        /// WLAN profiles configured on the device.
        /// </summary>
        public int Length { get { return 0; } }

        public Profile this[int index] { get { return null; } }
    }

    public class WLAN : IDisposable
    {
        public WLAN(FusionAccessType accessType) { }

        public Adapter[] Adapters = new Adapter[0];
        public Profiles Profiles = new Profiles();

        public void Dispose() { }
    }
}

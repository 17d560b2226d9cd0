/*
 * Chooses the scanner driver and helper objects for one device family through an abstract factory.
 * The caller creates one concrete factory and asks it for the reader, audio, keyboard, WLAN and
 * battery objects. The base class gives every family a plain Notification and the Empty keyboard,
 * WLAN and battery managers. Each subclass therefore overrides only the parts its hardware
 * actually provides.
 */
using System.Windows.Forms;

namespace BarCodeScanner
{
    /// <summary>
    /// Subclasses must supply a reader; all other getters fall back to the defaults below unless
    /// overridden.
    /// </summary>
    internal abstract class DeviceFactory
    {
        /// <summary>
        /// The only member every family is required to implement.
        /// </summary>
        public abstract BarCodeReader GetBarcodeScanner();

        /// <summary>
        /// Default audio used by every family that does not override it, for example Unitech,
        /// Intermec or Dolphin.
        /// </summary>
        public virtual Notification GetAudio()
        {
            return new Notification();
        }

        /// <summary>
        /// Families with no keyboard support get an Empty manager rather than null, so callers need
        /// no null checks.
        /// </summary>
        public virtual KeyboardManager GetKeyBoardManager()
        {
            return new EmptyKeyBoardManager();
        }

        public virtual WLANManager GetWLANManager()
        {
            return new EmptyWLANManager();
        }

        public virtual BatteryManager GetBatteryManager()
        {
            return new EmptyBatteryManager();
        }
    }

    /// <summary>
    /// Overrides every getter, so none of the base defaults are used on this family.
    /// </summary>
    internal class SymbolBarcodeScannerFactory : DeviceFactory
    {
        public override BarCodeReader GetBarcodeScanner()
        {
            return new SymbolBarCodeReader();
        }

        public override Notification GetAudio()
        {
            return new SymbolAudio();
        }

        public override KeyboardManager GetKeyBoardManager()
        {
            return new SymbolKeyBoardManager();
        }

        public override WLANManager GetWLANManager()
        {
            return new SymbolWLANManager();
        }

        /// <summary>
        /// The same CoreBatteryManager is also returned by the Dolphin factory.
        /// </summary>
        public override BatteryManager GetBatteryManager()
        {
            return new CoreBatteryManager();
        }
    }

    internal class UnitechBarcodeScannerFactory : DeviceFactory
    {
        public override BarCodeReader GetBarcodeScanner()
        {
            return new UnitechBarCodeReader();
        }
    }

    internal class DolphinBarcodeScannerFactory : DeviceFactory
    {
        public override BarCodeReader GetBarcodeScanner()
        {
            return new DolphinBarcodeReader();
        }

        public override KeyboardManager GetKeyBoardManager()
        {
            // If the Dolphin keyboard manager constructor throws any exception, the base Empty
            // manager is returned instead, so this getter never throws.
            try
            {
                return new DoplphinKeyBoardmanager();
            }
            catch
            {
                return base.GetKeyBoardManager();
            }
        }

        public override BatteryManager GetBatteryManager()
        {
            return new CoreBatteryManager();
        }
    }

    internal class IntermecBarcodeScannerFactory : DeviceFactory
    {
        public override BarCodeReader GetBarcodeScanner()
        {
            return new IntermecBarCodeReader();
        }
    }

    internal class DensoBarcodeScannerFactory : DeviceFactory
    {
        public override BarCodeReader GetBarcodeScanner()
        {
            return new DensoBarCodeReader();
        }

        public override Notification GetAudio()
        {
            return new DensoAudio();
        }
    }

    internal class PsionBarcodeScannerFactory : DeviceFactory
    {
        public override BarCodeReader GetBarcodeScanner()
        {
            return new PsionBarCodeReader();
        }

        public override Notification GetAudio()
        {
            return new PsionAudio();
        }
    }

    internal class DataLogicScannerFactory : DeviceFactory
    {
        public override BarCodeReader GetBarcodeScanner()
        {
            return new DataLogicReader();
        }
    }
    internal class NautizScannerFactory : DeviceFactory
    {
        public override BarCodeReader GetBarcodeScanner()
        {
            return new NautizReader();
        }
    }

    internal class CasioDTX8ScannerFactory : DeviceFactory
    {
        public override BarCodeReader GetBarcodeScanner()
        {
            return new CasioDTX8Reader();
        }
    }

    /// <summary>
    /// A machine that is none of the families above: no scanner, default helpers.
    /// </summary>
    internal class EmptyDeviceFactory : DeviceFactory
    {
        /// <summary>
        /// Returns an Empty reader, so a caller on an unrecognised machine still gets a usable
        /// object.
        /// </summary>
        public override BarCodeReader GetBarcodeScanner()
        {
            return new EmptyBarCodeReader();
        }
    }
}

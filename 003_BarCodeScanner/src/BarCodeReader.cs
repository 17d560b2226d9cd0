using System;

using System.Threading;
using System.IO;
using System.Windows.Forms;

namespace BarCodeScanner
{
        /// <summary>
        /// Basic Ancestor of Barcode Reader of Device in namespace Core
        /// </summary>
        public abstract class BarCodeReader:IDisposable
        {
            #region VLASTNOSTI

            /// <summary>
            /// Test na přítomnost snímání obrazu pomocí vlastního zařízení. Pokud není,
            /// funkce ImageRequest() vrátí null.
            /// </summary>
            public virtual bool HasImager { get { return false; } }

            #endregion

            /// <summary>
            /// EVENT OF Success Scan
            /// </summary>
            public event BarCodeHandler OnScan;

            /// <summary>
            /// Událost při provedené požadavky snímaní obrazu
            /// </summary>
            public event ImageHandler OnImageCaptured;

            /// <summary>
            /// True if Scaner is in scanning state
            /// </summary>
            private bool _ScannerEnabled = false;

            private CaptureImageForm _CaptureImageForm = null;
        
            /// <summary>
            /// konstruktor
            /// </summary>
            internal BarCodeReader()
            {
                // Construction calls abstract members before the derived constructor body runs; if
                // Initialize returns false, no symbologies are set and scanning is never enabled.
                if (Initialize())
                {
                    BarcodeInitialize();
                    _EnableScanner();
                }
            }

            /// <summary>
            /// Start or Stop scanning in Device
            /// </summary>
            /// <param name="aktivovat">true - for Start, False - for stop</param>
            public void ScannerStartStop(bool aktivovat)
            {
                // Exceptions from the device layer are swallowed, so a failed start leaves
                // _ScannerEnabled false and a failed stop leaves it as DisableDeviceScanner
                // returned.
                try
                {
                    if (aktivovat) _EnableScanner();
                    else
                        _DisableScanner();
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Virtual metoda pro hardwarovou akci, kterou mame při požadavku TriggerOn
            /// </summary>
            protected virtual void _TriggerOn()
            {
            }

            /// <summary>
            /// Virtual metoda pro hardwarovou akci, kterou mame při požadavku TriggerOFF
            /// </summary>
            protected virtual void _TriggerOFF()
            { }

            /// <summary>
            /// Public Scan is starting call this method for Trigger On
            /// </summary>
            public void TriggerOn()
            {
                // Trigger requests are ignored while scanning is disabled.
                if (_ScannerEnabled) _TriggerOn();
            }

            /// <summary>
            /// Public Scan is starting call this method for Trigger Off
            /// </summary>
            public void TriggerOFF()
            {
                if (_ScannerEnabled) _TriggerOFF();
            }

            #region PROTECTED

            /// <summary>
            /// Call when Event OnScan
            /// </summary>
            /// <param name="e"></param>
            protected void OnBarcodeScan(BarCodeReaderEventArgs e)
            {
                if (OnScan != null)
                {
                    OnScan(this,e);
                    // Handlers can stop further scans by clearing AllowNextScan; the scanner is
                    // not disabled when no handler is attached.
                    if (!e.AllowNextScan) _DisableScanner();        
                }
            }

            #endregion

            #region ABSTRACT METHODS
            /// <summary>
            /// Method for Initialization of reader. If false is returned, the scanner is not started
            /// </summary>
            /// <returns></returns>
            protected abstract bool Initialize();

            /// <summary>
            /// Method for Terminate of reader
            /// </summary>
            protected abstract void Terminate();

            /// <summary>
            /// By This method is set kind of Barcode
            /// </summary>
            protected abstract void BarcodeInitialize();

            /// <summary>
            /// Start scanning in device
            /// </summary>
            /// <returns></returns>
            protected abstract bool EnableDeviceScanner();

            /// <summary>
            /// Stop scanning in device
            /// </summary>
            /// <returns></returns>
            protected abstract bool DisableDeviceScanner();
        #endregion

            /// <summary>
            /// Metoda pro zapnuti skeneru
            /// </summary>
            private void _EnableScanner()
            {
                // _ScannerEnabled takes the device result, so it stays false if the device refuses
                // to start.
                if (!_ScannerEnabled) _ScannerEnabled = EnableDeviceScanner();
            }

            /// <summary>
            /// Method for disabling scanner
            /// </summary>
            private void _DisableScanner()
            {
                // The new state is whatever DisableDeviceScanner returns, so an implementation
                // must return false to mark the scanner stopped.
                if (_ScannerEnabled) _ScannerEnabled = DisableDeviceScanner();
            }

            #region PUBLIC
            /// <summary>
            /// Request for obtaining PictureStream from device. 
            /// </summary>
            /// <returns>Memory stream - Can be NULL, if request is canceled</returns>
            public MemoryStream ImageRequest()
            {
                MemoryStream ret = null;
                bool restartScanner = false;
                // Returns null without showing anything on non-CE platforms or when the reader has
                // no imager.
                if (MobileDevice.IsWinCE && HasImager)
                {
                    try
                    {
                        // The scanner is stopped while the camera dialog is open and restarted
                        // afterwards only if it was running before.
                        if (_ScannerEnabled)
                        {
                            restartScanner = true;
                            ScannerStartStop(false);
                        }
                        // _CaptureImageForm is kept in a field so CancelImageRequest can close the
                        // dialog from another thread.
                        using(_CaptureImageForm = GetDeviceImager())
                        {
                            if (_CaptureImageForm.ShowDialog() == DialogResult.OK)
                            {
                                ret = _CaptureImageForm.Picture;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    finally
                    {
                        _CaptureImageForm = null;
                        // restartScanner is true here, so this call re-enables scanning.
                        if (restartScanner) ScannerStartStop(restartScanner);
                    }
                }
                return ret;
            }

            /// <summary>
            /// Zrušení požadavku snímání obrazu
            /// </summary>
            public void CancelImageRequest()
            {
                // Does nothing when no capture dialog is open; errors while closing are ignored.
                if (_CaptureImageForm != null)
                {
                    try
                    {
                        if (_CaptureImageForm.InvokeRequired)
                            _CaptureImageForm.Invoke(new voidHandler(_CaptureImageForm.Close));
                        else
                            _CaptureImageForm.Close();
                    } catch
                    {}
                }
            }

            /// <summary>
            /// Pokus o snímek bez blokování aplikace.
            /// Format JPEG. Nemelo by dojit k vyjimce - staci nastavit event OnImageCaptured
            /// </summary>
            public void GetImageAsyncRequest()
            {
                // A handler is required up front because the background thread reports its result
                // only through OnImageCaptured.
                if (OnImageCaptured != null)
                {
                    Thread scThread = new Thread(new ThreadStart(_getImageThread));
                    // A background thread does not keep the process alive if the application exits
                    // during capture.
                    scThread.IsBackground = true;
                    scThread.Start();
                }
                else
                    throw new NotImplementedException("Událost OnImageCaptured musi byt implementována!");

            }

            private delegate void voidHandler();

            #endregion

            private void _getImageThread()
            {
                try
                {
                    // A cancelled dialog yields null, and no event is raised in that case.
                    MemoryStream stream = ImageRequest();
                    if (stream != null)
                        OnImageCaptured(this, stream);
                }
                catch { }
            }
            /// <summary>
            /// Get memory Stream from device imager
            /// </summary>
            /// <returns></returns>
            internal virtual CaptureImageForm GetDeviceImager()
            {
                // Readers with HasImager true must override this; otherwise ImageRequest catches
                // this exception and shows its message.
                throw new NotImplementedException("Popora fotoaparatu neni na tomto zařízení implemntovana");
            }

            /// <summary>
            /// Destructor of class
            /// </summary>
            public void Dispose()
            {
                // Scanning is stopped before Terminate releases the device.
                _DisableScanner();
                Terminate();
            }
        }
}

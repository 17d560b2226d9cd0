/*
 * Captures still images with the Symbol.Imaging2 imager for the CaptureImageForm base form.
 * InitImager must run first: it creates the imager, sets JPEG output and enables it. StartPreview
 * streams live frames into the form's pictureView, CaptureImage hands the captured JPEG memory
 * stream to SetCapturedStream, and DisposeImager stops acquisition and releases the device.
 */
using System.IO;
using System.Windows.Forms;
using Symbol.Imaging2;

namespace BarCodeScanner
{
    class SymbolImager : CaptureImageForm
    {
        /// <summary>
        /// Imager instance
        /// </summary>
        private Symbol.Imaging2.Imaging2 Imager;

        protected override void InitImager()
        {
            Imager = new Symbol.Imaging2.Imaging2();
            Imager.Config.ImageCapability.FileFormat.Value = Symbol.Imaging2.FileFormats.JPEG;
            Imager.Enable();
        }

        protected override void CaptureImage()
        {
            SetCapturedStream(Imager.CaptureImageNow().MemoryStream);
        }

        protected override void DisposeImager()
        {
            if (Imager != null)
            {
                Imager.StopAcquisition();
                Imager.Disable();
                Imager.Dispose();
                Imager = null;
            }
        }

        protected override bool StartPreview()
        {
            Imager.StartAcquisition(pictureView);
            return true;
        }

        protected override void StopPreview()
        {
            Imager.StopAcquisition();
        }
    }

}

using System.Drawing;

namespace BarCodeScanner.Properties
{
    internal class Resources
    {
        /// <summary>
        /// Placeholder shown when the imager preview cannot start: a blank white image.
        /// </summary>
        internal static Bitmap viewNotAvailable
        {
            get
            {
                Bitmap image = new Bitmap(64, 64);
                using (Graphics g = Graphics.FromImage(image))
                    g.Clear(Color.White);
                return image;
            }
        }
    }
}

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Noris.Cyvelin.General
{
	/// <summary>
	/// Rozdělení vícestránkového obrázku TIFF na jednotlivé stránky.
	/// </summary>
	public class TiffImageSplitter
	{
		/// <summary>
		/// Vrátí počet stránek obrázku v souboru.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public int getPageCount(string fileName)
		{
			// Failure yields 0 instead of an exception. -1 is always overwritten.
			int totalTiff = -1;
			try
			{
				// Image.FromFile locks the file until Dispose, hence the dispose right after
				// counting.
				Image tiffImg = Image.FromFile(fileName);
				totalTiff = tiffImg.GetFrameCount(FrameDimension.Page);
				tiffImg.Dispose();
			}
			catch (Exception)
			{
				totalTiff = 0;
			}
			return totalTiff;
		}

		/// <summary>
		/// Vrátí počet stránek obrázku.
		/// </summary>
		/// <param name="img"></param>
		/// <returns></returns>
		public int getPageCount(Image img)
		{
			int totalTiff = -1;
			try
			{
				// Failure yields 0 instead of an exception.
				totalTiff = img.GetFrameCount(FrameDimension.Page);
			}
			catch (Exception)
			{
				totalTiff = 0;
			}
			return totalTiff;
		}
		/// <summary>
		/// Vrátí zadanou stránku obrázku ze souboru.
		/// </summary>
		/// <param name="sourceFile"></param>
		/// <param name="pageNumber"></param>
		/// <param name="imageFormat"></param>
		/// <returns></returns>
		public Image getTiffImage(string sourceFile, int pageNumber, ImageFormat imageFormat)
		{
			Image retImg = null;
			try
			{
				// The file is reopened for every page, so an N-page TIFF is opened N times.
				Image sourceImage = Image.FromFile(sourceFile);
				retImg = getImagePage(sourceImage, pageNumber, imageFormat);
				sourceImage.Dispose();
			}
			catch (Exception)
			{
				// Returns null on failure, and TiffToPdf passes that on unchecked.
				retImg = null;
			}
			return retImg;
		}
		/// <summary>
		/// Vrátí zadanou stránku obrázku v požadovaném formátu.
		/// </summary>
		/// <param name="sourceImage"></param>
		/// <param name="pageNumber"></param>
		/// <param name="imageFormat"></param>
		/// <returns></returns>
		public Image getImagePage(Image sourceImage, int pageNumber, ImageFormat imageFormat)
		{
			MemoryStream ms = null;
			Image retImg = null;
			try
			{
				ms = new MemoryStream();
				// Uses the first frame dimension, which for a multipage TIFF is the page
				// dimension.
				Guid objGuid = sourceImage.FrameDimensionsList[0];
				FrameDimension frameDimensions = new FrameDimension(objGuid);
				sourceImage.SelectActiveFrame(frameDimensions, pageNumber);
				sourceImage.Save(ms, imageFormat);
				// The stream is left open because Image.FromStream needs it for the image's whole
				// lifetime.
				retImg = Image.FromStream(ms);
			}
			catch (Exception)
			{
				retImg = null;
			}
			return retImg;
		}

	}
}

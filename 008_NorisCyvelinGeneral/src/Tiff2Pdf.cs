using System.Drawing;
using System.Drawing.Imaging;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System.Drawing.Printing;

namespace Noris.Cyvelin.General
{
	/// <summary>
	/// Převod vícestránkového obrázku TIFF do PDF.
	/// </summary>
	public class Tiff2Pdf
	{
		/// <summary>
		/// Převede stránky TIFF souboru do PDF a uloží jej pod stejným názvem.
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="imageFormat"></param>
		/// <returns></returns>
		public static string TiffToPdf(string fileName, ImageFormat imageFormat)
		{
			TiffImageSplitter imageSplitter = new TiffImageSplitter();
			// An unreadable file counts as 0 pages, so an empty PDF is saved.
			int totalTiffPages = imageSplitter.getPageCount(fileName);

			PdfDocument pdfDocument = new PdfDocument();
			
			PdfPages pdfPages = pdfDocument.Pages;
			for (int i = 0; i < totalTiffPages; i++)
			{
				PdfSharp.Pdf.PdfPage pdfPage = new PdfSharp.Pdf.PdfPage();
				Image tiffPageImg = imageSplitter.getTiffImage(fileName, i, imageFormat);
				PdfSharp.Drawing.XImage xImage = FromImage(tiffPageImg);
				
				// The page is sized to the image in points, so drawing at 0,0 fills it exactly.
				pdfPage.Width = xImage.PointWidth;
				pdfPage.Height = xImage.PointHeight;
				pdfPages.Add(pdfPage);
				PdfSharp.Drawing.XGraphics xGraphics = PdfSharp.Drawing.XGraphics.FromPdfPage(pdfPage);
				xGraphics.DrawImage(xImage, 0, 0);
			}
			// The PDF is saved under the input name, replacing the TIFF while keeping its
			// extension.
			pdfDocument.Save(fileName);
			pdfDocument.Close();
			return fileName;
		}

		/// <summary>The page image as PdfSharp reads it: saved in its own format and read back from a stream.</summary>
		private static PdfSharp.Drawing.XImage FromImage(Image image)
		{
			System.IO.MemoryStream stream = new System.IO.MemoryStream();
			// GDI+ has no encoder for MemoryBmp, so such bitmaps are written as PNG. The stream
			// stays open because XImage reads from it.
			image.Save(stream, image.RawFormat.Equals(ImageFormat.MemoryBmp) ? ImageFormat.Png : image.RawFormat);
			stream.Position = 0;
			return PdfSharp.Drawing.XImage.FromStream(stream);
		}
	}
}

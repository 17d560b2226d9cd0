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
			int totalTiffPages = imageSplitter.getPageCount(fileName);

			PdfDocument pdfDocument = new PdfDocument();
			
			PdfPages pdfPages = pdfDocument.Pages;
			for (int i = 0; i < totalTiffPages; i++)
			{
				PdfPage pdfPage = new PdfPage();
				Image tiffPageImg = imageSplitter.getTiffImage(fileName, i, imageFormat);
				XImage xImage = XImage.FromGdiPlusImage(tiffPageImg);
				
				pdfPage.Width = xImage.PointWidth;
				pdfPage.Height = xImage.PointHeight;
				pdfPages.Add(pdfPage);
				XGraphics xGraphics = XGraphics.FromPdfPage(pdfPage);
				xGraphics.DrawImage(xImage, 0, 0);
			}
			pdfDocument.Save(fileName);
			pdfDocument.Close();
			return fileName;
		}
	}
}

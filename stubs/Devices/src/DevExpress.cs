// Plain stand-in for the DevExpress PDF viewer's printing (DevExpress.XtraPdfViewer.PdfViewer, DevExpress.Pdf.PdfPrinterSettings): the PDF is handed to the system's print spooler (CUPS lp).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using DevExpress.Pdf;

namespace DevExpress.Pdf
{
    public enum PdfPrintPageOrientation { Auto, Portrait, Landscape }

    public enum PdfPrintScaleMode { Fit, ActualSize }

    public class PdfPrinterSettings
    {
        public PdfPrinterSettings(PrinterSettings settings) { Settings = settings; }

        public PrinterSettings Settings { get; }
        public PdfPrintPageOrientation PageOrientation { get; set; }
        public bool PrintInGrayscale { get; set; }
        public PdfPrintScaleMode ScaleMode { get; set; }
    }
}

namespace DevExpress.XtraPdfViewer
{
    /// <summary>Loads a PDF file and prints it through the spooler, which renders PDF itself.</summary>
    public class PdfViewer : IDisposable
    {
        private string _FileName;

        public void LoadDocument(string fileName)
        {
            using (FileStream stream = File.OpenRead(fileName))
            {
                byte[] head = new byte[5];
                if (stream.Read(head, 0, 5) < 5 || System.Text.Encoding.ASCII.GetString(head) != "%PDF-")
                    throw new InvalidDataException(fileName + " is not a PDF document.");
            }
            _FileName = fileName;
        }

        /// <summary>lp -d printer -n copies [-o landscape|portrait] [-o print-scaling=none|fit] [-o ColorModel=Gray] file (the setting PRINT_SPOOLER names another spooler command).</summary>
        public void Print(PdfPrinterSettings settings)
        {
            if (_FileName == null) throw new InvalidOperationException("No document is loaded.");
            List<string> args = new List<string> { "-d", Quote(settings.Settings.PrinterName), "-n", settings.Settings.Copies.ToString() };
            if (settings.PageOrientation != PdfPrintPageOrientation.Auto) args.AddRange(new[] { "-o", settings.PageOrientation.ToString().ToLowerInvariant() });
            args.AddRange(new[] { "-o", settings.ScaleMode == PdfPrintScaleMode.ActualSize ? "print-scaling=none" : "fit-to-page" });
            if (settings.PrintInGrayscale) args.AddRange(new[] { "-o", "ColorModel=Gray" });
            args.Add(Quote(_FileName));
            // The file goes to an external spooler command here, unlike the DevExpress PdfViewer,
            // which renders the pages itself and prints them to the named printer through the
            // system's printing.
            using (Process lp = Process.Start(new ProcessStartInfo(Environment.GetEnvironmentVariable("PRINT_SPOOLER") ?? "lp", string.Join(" ", args)) { UseShellExecute = false, RedirectStandardError = true }))
            {
                string error = lp.StandardError.ReadToEnd();
                lp.WaitForExit();
                if (lp.ExitCode != 0) throw new InvalidOperationException("lp ended with code " + lp.ExitCode + ": " + error);
            }
        }

        private static string Quote(string value) => "\"" + (value ?? "").Replace("\"", "") + "\"";

        public void Dispose() { }
    }
}

/*
 * Prints PDF files with one of two engines. An external program is used when custom config key
 * Cyvelin/gsprint exists; otherwise the DevExpress PdfViewer prints. Init picks the engine, and
 * CheckParams validates the form and builds the _GSprint helper. Then print_pdf_file prints one
 * server file, or print_pdf_documents prints a temporary copy of each selected external document
 * with progress and cancel. Both engines read printer, copies, orientation and colour from the
 * same form; scale_mode is used only by DevExpress.
 */
using System;
using System.Linq;
using Noris.UI.DataForm;
using Noris.LCS.Base;
using Noris.LCS.Helios;
using Noris.Kernel;
using Noris.Srv;
using System.IO;
using System.Diagnostics;
using Noris.Repo;
using System.Drawing.Printing;
using DevExpress.XtraPdfViewer;
using DevExpress.Pdf;

namespace Noris.Cyvelin.General
{
  internal class PrintPDFdocumentsCwl : NrsCowley
  {
    /// <summary>
    /// Set in Init as soon as the config key exists, even if the configured program file is
    /// missing.
    /// </summary>
    bool _UseGSprint = false;
    string _MajorKey = "Cyvelin";
    string _MinorKey = "gsprint";

    /// <summary>
    /// Created only in CheckParams when _UseGSprint is true; both print methods use it, so
    /// CheckParams must run before them.
    /// </summary>
    private _GSprint _GSprinter = null;

    #region Override metody

    #region property _DevExpress

    /// <summary>
    /// PdfPrinterSettings nastavení tisku pro DevExpress
    /// </summary>
    private PdfPrinterSettings _DevExpressPrinterSetup()
    {
      // Printer name is used unchecked here; CheckParams requires it to be non-empty.
      string printerName = Params.GetItemString(0, "printer");
      short copies = (short)Params.GetItemInt32(0, "copies", 1);
      string orientation = Params.GetItemString(0, "orientation", "auto");
      bool printGray = Params.GetItemString(0, "color", "color") == "gray";

      // Values other than "landscape" and "portrait" fall back to Auto.
      PdfPrintPageOrientation pageOrientation = PdfPrintPageOrientation.Auto;
      if (orientation == "landscape")
        pageOrientation = PdfPrintPageOrientation.Landscape;
      else if (orientation == "portrait")
        pageOrientation = PdfPrintPageOrientation.Portrait;

      PrinterSettings settings = new PrinterSettings();
      settings.PrinterName = printerName;
      settings.Copies = copies;

      PdfPrinterSettings printerSettings = new PdfPrinterSettings(settings);
      printerSettings.PageOrientation = pageOrientation;
      printerSettings.PrintInGrayscale = printGray;
      // Only "actual" changes ScaleMode; "fit" or any other value keeps the DevExpress default.
      if (Params.GetItemString(0, "scale_mode", "fit") == "actual")
        printerSettings.ScaleMode = PdfPrintScaleMode.ActualSize;

      return printerSettings;
    }
    #endregion

    protected override void Init(InitEventArgs e)
    {
      if (!ConfigMode)
      {
        if (CustomConfig.KeyExists(_MajorKey, _MinorKey))
        {
          _UseGSprint = true;
          if (!File.Exists(CustomConfig.GetStringValue(_MajorKey, _MinorKey)))
          {
            Message.Error("GatGeneral000038", CustomConfig.GetStringValue(_MajorKey, _MinorKey));
          }
        }

        // The progress range equals the number of records, and each record advances it by one.
        if (Action == "print_pdf_documents" && RecordNumbers.Count > 0)
          Progress.Init("Tisk PDF souborů", 0, RecordNumbers.Count, true);
      }
    }

    protected override void FormCodeTable(object dataForm, CodeTableEventArgs e)
    {
      switch (e.ActualItem)
      {
        case "printer":
          // Printers list
          PrinterSettings.StringCollection installedPrinters = PrinterSettings.InstalledPrinters;
          foreach (string printer in installedPrinters)
            e.CodeTable.AddCodeTableItem(printer, printer, true);
          break;
        case "orientation":
          e.CodeTable.AddCodeTableItem("portrait", "Na výšku", true);
          e.CodeTable.AddCodeTableItem("landscape", "Na šířku", true);
          e.CodeTable.AddCodeTableItem("auto", "Automaticky", true);
          break;
        case "scale_mode":
          e.CodeTable.AddCodeTableItem("actual", "Skutečná velikost", true);
          e.CodeTable.AddCodeTableItem("fit", "Přizpůsobit", true);
          break;
        case "color":
          e.CodeTable.AddCodeTableItem("color", "Ano", true);
          e.CodeTable.AddCodeTableItem("gray", "Ne", true);
          break;
        default:
          break;
      }
    }

    protected override void FormDataChanged(FormDataChangedEventArgs e)
    {
      // server_file is hidden for the documents action, which prints records instead of a single
      // file.
      Params.Form.ColumnInvisible("server_file", Action == "print_pdf_documents");
    }

    protected override void CheckParams(CheckParamsEventArgs e)
    {
      if (!ConfigMode)
      {
        if (string.IsNullOrEmpty(Params.GetItemString(0, "printer", String.Empty)))
          Message.Error("GatGeneral000039");

        if (Action == "print_pdf_file")
        {
          string serverFile = Params.GetItemString(0, "server_file", String.Empty);
          if (string.IsNullOrEmpty(serverFile))
            Message.Error("GatGeneral000040");
          else if (!File.Exists(serverFile))
            Message.Error("GatGeneral000041", serverFile);
        }
        // Built here so the helper holds the validated Params that the print methods will use.
        if (_UseGSprint)
          _GSprinter = new _GSprint(Params);
      }
    }
    #endregion

    public void print_pdf_file()
    {
      string fileName = Params.GetItemString(0, "server_file");

      if (_UseGSprint)
      {
        int ret = _GSprinter.PrintPDFFile(fileName);
        // Exit code 0 is reported as info and any other code as an error.
        if (ret == 0)
          Message.Info("Tisk PDF souboru ukončen s kódem %0.", ret.ToString());
        else
          Message.Error("Tisk PDF souboru ukončen s kódem %0.", ret.ToString());
      }
      else
      {
        PdfPrinterSettings printerSettings = _DevExpressPrinterSetup();

        using (PdfViewer viewer = new PdfViewer())
        {
          viewer.LoadDocument(fileName);
          viewer.Print(printerSettings);
          Message.Info("Proběhl Tisk PDF souboru pomocí DevExpress.");
        }
      }
    }

    public void print_pdf_documents()
    {
      string localFile = String.Empty;
      foreach (int recno in RecordNumbers)
      {
        // Progress advances before the cancel check, so cancelling stops before the next record is
        // printed.
        Progress.DoProgressRelative(1);
        if (Progress.Canceled)
        {
          break;
        }

        try
        {
          localFile = ExternalDocument.GetTempCopy(recno, ExternalDocument.DocumentLocationType.FileServer);

          if (_UseGSprint)
          {
            int ret = _GSprinter.PrintPDFFile(localFile);
            Message.InfoWithContext(145, SqlSelect.GetFolderNumber(recno), recno, "Tisk PDF souboru ukončen s kódem %0.", ret.ToString());
          }
          else
          {
            // Printer settings are rebuilt from Params for every record.
            PdfPrinterSettings printerSettings = _DevExpressPrinterSetup();

            using (PdfViewer viewer = new PdfViewer())
            {
              viewer.LoadDocument(localFile);
              viewer.Print(printerSettings);
              Message.InfoWithContext(145, SqlSelect.GetFolderNumber(recno), recno, "Tisk PDF souboru úspěšně ukončen.");
            }
          }
        }
        finally
        {
          // dočasný soubor smažu a zrušim i read-only atribut
          if (!String.IsNullOrEmpty(localFile))
          {
            // File.Delete throws on a read-only file, so attributes are reset first.
            File.SetAttributes(localFile, FileAttributes.Normal);
            File.Delete(localFile);
          }
          // Cleared so that if GetTempCopy fails for the next record, the previous, already
          // deleted path is not deleted again.
          localFile = String.Empty;
        }
      }
    }

    #region _GS
    private class _GSprint
    {
      private ProcessStartInfo gsProcessInfo;
      private Datastore _Params;
      private Process gsProcess;

      string _MajorKey = "Cyvelin";
      string _MinorKey = "gsprint";

      public _GSprint(Datastore Params)
      {
        gsProcessInfo = new ProcessStartInfo();
        gsProcessInfo.FileName = CustomConfig.GetStringValue(_MajorKey, _MinorKey);
        gsProcessInfo.WindowStyle = ProcessWindowStyle.Hidden;
        _Params = Params;
      }

      /// <summary>
      /// Returns -1 when the file is missing or has no .pdf extension; otherwise returns the
      /// external program's exit code.
      /// </summary>
      public int PrintPDFFile(string filePath)
      {
        //https://www.ghostscript.com/doc/current/Use.htm#Printer_switches
        int exitCode = -1;
        if (File.Exists(filePath))
        {
          string orientation = string.Empty;
          // ToUpper makes the extension check case-insensitive, so ".pdf" and ".PDF" both pass.
          if (Path.GetExtension(filePath).ToUpper() == ".PDF")
          {

            orientation = _Params.GetItemString(0, "orientation", "auto");
            int copies = _Params.GetItemInt32(0, "copies", 1);

            try
            {
              // Only "auto" inspects the file. The first page's width and height in points decide
              // the result, so an 842 x 595 page becomes landscape.
              if (orientation == "auto")
              {
                // Automatic nastavení orientace tisku
                var _pDFDocument = PdfSharp.Pdf.IO.PdfReader.Open(filePath);
                if (_pDFDocument.Pages.Count > 0 && _pDFDocument.Pages[0].Width.Point > _pDFDocument.Pages[0].Height.Point)
                  orientation = "landscape";
              }
            }
            catch (Exception)
            {

            }
            finally
            {
              // Exceptions from reading the PDF are ignored. Whatever is not landscape, including
              // "auto" after a failure, becomes portrait.
              if (orientation != "landscape")
                orientation = "portrait";
            }

            // Double quotes are removed from the printer and path so they cannot end the quoted
            // arguments early. For printer HP, file C:\a.pdf, colour, landscape and 2 copies this
            // gives: -noquery -copies 2 -color -landscape -printer "HP" "C:\a.pdf".
            gsProcessInfo.Arguments = string.Format("-noquery -copies {4} -{2} -{3} -printer \"{0}\" \"{1}\""
              , (_Params.GetItemString(0, "printer") ?? string.Empty).Replace("\"", string.Empty)
              , filePath.Replace("\"", string.Empty)
              , _Params.GetItemString(0, "color") == "gray" ? "gray" : "color"
              , orientation
              , copies.ToString());

            gsProcess = Process.Start(gsProcessInfo);
            // Blocks until the external program finishes so its exit code can be read.
            gsProcess.WaitForExit();
            exitCode = gsProcess.ExitCode;
          }
          else
          {
            // Přípona souboru není '.pdf'. Nelze otevřít.
            Message.Warning("GatGeneral000037");
          }
        }
        else
          Message.Error("GatGeneral000041", filePath);

        return exitCode;
      }
    }
    #endregion _GS
  }
}

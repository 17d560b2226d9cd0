/*
 * Prints the selected records on the server from the chosen form template, or exports them to a
 * PDF. In PDF mode all records go in one export to the pdf_name path with one copy. In print mode
 * the copy count and printer from the parameters are used, and the records are printed either one
 * call per record or in a single call. Every processed record is added to the result set. The
 * printer list comes from the printers installed where this code runs.
 */
using System.Drawing.Printing;
using Noris.Repo;
using Noris.Srv;
using static Noris.Srv.PrintPages;
using Noris.UI;
using Noris.UI.DataForm;
using Noris.UI.DynamicPage_Data;

namespace Noris.Cyvelin.General;

[NrsCowley(80550, 22668)]
internal class PrintDocumentCwl : NrsCowley
{
	protected override void Init(NrsCowley.InitEventArgs e)
	{
		int num = 22668;
		if (!Functions.IsLicensed(num))
		{
			Message.Error("GatGeneral000042", num);
		}
	}

	public void PrintDocument()
	{
		PrintPagesArgs printPagesArgs = new PrintPagesArgs(base.Params.GetItemInt32(0, "sablona"));
		printPagesArgs.ActiveSide = PrintPagesArgs.ActiveSideType.Server;
		if (base.Params.GetItemString(0, "pdf", "A") == "A")
		{
			// PDF export always uses one copy, whatever pocet_kopie holds.
			printPagesArgs.Copies = 1;
			printPagesArgs.Action = PrintPagesArgs.ActionType.SaveToFile;
			printPagesArgs.ExportType = PrintPagesArgs.FileSaveAsType.PDF;
			printPagesArgs.ExportPath = base.Params.GetItemString(0, "pdf_name");
			printPagesArgs.RecordNumbers = base.RecordNumbers;
			string pdfDocument = PrintPages.PrintTemplate(printPagesArgs, showResults: true);
			base.ResultSet.AddRange(base.RecordNumbers);
			return;
		}
		printPagesArgs.Copies = base.Params.GetItemInt32(0, "pocet_kopie", 1);
		printPagesArgs.Action = PrintPagesArgs.ActionType.Print;
		printPagesArgs.PrinterName = base.Params.GetItemString(0, "tiskarna");
		// The default "A" prints each record separately and adds each one to the result set right
		// after its print call.
		if (base.Params.GetItemString(0, "jednotlive", "A") == "A")
		{
			foreach (int recordNumber in base.RecordNumbers)
			{
				printPagesArgs.RecordNumbers = new Int32Array(new int[1] { recordNumber });
				PrintPages.PrintTemplate(printPagesArgs, showResults: true);
				base.ResultSet.Add(recordNumber);
			}
			return;
		}
		printPagesArgs.RecordNumbers = base.RecordNumbers;
		PrintPages.PrintTemplate(printPagesArgs, showResults: true);
		base.ResultSet.AddRange(base.RecordNumbers);
	}

	protected override void FormCodeTable(object dataForm, CodeTableEventArgs e)
	{
		if (e.ActualItem == "tiskarna")
		{
			PrinterSettings.StringCollection installedPrinters = PrinterSettings.InstalledPrinters;
			foreach (string item in installedPrinters)
			{
				e.CodeTable.AddCodeTableItem(item, item, true);
			}
		}
	}

	protected override void RelationFill(RelationFillEventArgs e)
	{
		if (e.RelationData.RelationColumnName == "sablona")
		{
			e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.template.typ", "=", "F");
			// Templates are filtered by the class of the selected records, not by this function's
			// class.
			e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6252, "lcs.template.cislo_tridy", "=", base.RecordNumbersClassNumber);
		}
	}

	protected override void CheckParams(NrsCowley.CheckParamsEventArgs e)
	{
		if (base.Params.GetItemInt32(0, "sablona", 0) == 0)
		{
			Message.Error("Není vybrána žádná tisková šablona!");
		}
		// The copy count is checked in PDF mode as well, even though that mode always exports one
		// copy.
		if (base.Params.GetItemInt32(0, "pocet_kopie", 0) <= 0)
		{
			Message.Error("Počet kopií musí být nejmeně 1");
		}
		// The printer is required whenever PDF mode is off; the PDF
		// path is checked only for PDF mode.
		if (base.Params.GetItemString(0, "pdf", "A") != "A")
		{
			if (string.IsNullOrEmpty(base.Params.GetItemString(0, "tiskarna")))
			{
				Message.Error("Tiskárna musí být zadána!");
			}
		}
		else if (string.IsNullOrEmpty(base.Params.GetItemString(0, "pdf_name")))
		{
			Message.Error("Cesta k pdf souboru musí být zadána");
		}
	}
}

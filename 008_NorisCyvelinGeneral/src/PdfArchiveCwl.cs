/*
 * Archives a PDF for each selected record, printed from the chosen form template. Init checks the
 * license and, in run mode, checks that records are selected and may lock the parameters;
 * CheckParams requires a template. ArchivaceDokladu decides where each file is printed and tries
 * up to three times to get a PDF with content. A good PDF is signed and gets an external document
 * record, which goes to the result set. On an NrsException the created file is deleted and a
 * warning names the record.
 */
using System;
using System.IO;
using System.Threading;
using Noris.LCS.Base;
using Noris.Repo;
using Noris.Srv;
using Noris.Srv.Cryptography;
using static Noris.Srv.ExternalDocument;
using static Noris.Srv.PrintPages;
using Noris.UI;
using Noris.UI.DataForm;
using Noris.UI.DynamicPage_Data;

namespace Noris.Cyvelin.General;

[NrsCowley(80466, 22473)]
public class PdfArchiveCwl : ArchiveCwl
{
	protected override void Init(NrsCowley.InitEventArgs e)
	{
		// The license number checked here is the same one given in the class attribute.
		int num = 22473;
		if (!Functions.IsLicensed(num))
		{
			Message.Error("GatGeneral000042", num);
		}
		if (!base.ConfigMode)
		{
			if (base.RecordNumbers.Count == 0)
			{
				Message.Error("GatGeneral000001");
			}
			base.Progress.Init(0, base.RecordNumbers.Length);
		}
		if (!base.ConfigMode)
		{
			// In run mode the lock flag is hidden. When it is "A", FormProtectDatastore is applied
			// to the parameters with a list that names only "sablona".
			base.Params.Form.ColumnInvisible("protekovat_ostatni_parametry", invisible: true);
		}
		if (!base.ConfigMode && base.Params.GetItemString(0, "protekovat_ostatni_parametry", "N") == "A")
		{
			Globals.FormProtectDatastore(base.Params, new StringArray(new string[1] { "sablona" }));
		}
	}

	protected override void RelationFill(RelationFillEventArgs e)
	{
		if (e.RelationData.RelationColumnName == "sablona")
		{
			// Offers only templates of type F that belong to this function's own class.
			e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.template.typ", "=", "F");
			e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6252, "lcs.template.cislo_tridy", "=", base.ClassNumber);
		}
		base.RelationFill(e);
	}

	protected override void ItemChangedAfter(ItemChangedEventArgs e)
	{
		base.ItemChangedAfter(e);
		// Signing stays allowed only with server printing "A"; the value is upper-cased before the
		// test, so "a" also counts.
		if (base.Params.GetItemString(0, "server_printing", "").ToUpper() != "A")
		{
			base.Params.SetItem(0, "signature", "N");
		}
	}

	protected override void CheckParams(NrsCowley.CheckParamsEventArgs e)
	{
		// A template is required only outside configuration mode.
		if (!base.ConfigMode && base.Params.GetItemInt32(0, "sablona", 0) == 0)
		{
			Message.Error("GatGeneral000006");
		}
		base.CheckParams(e);
	}

	public override string GetFileExtension()
	{
		return "pdf";
	}

	public override int GetExtFileRelation()
	{
		return 22394;
	}

	public void ArchivaceDokladu()
	{
		int sablona = base.Params.GetItemInt32(0, "sablona", 0);
		bool serverPrinting = base.Params.GetItemString(0, "server_printing", "N") == "A";
		InitProvider(serverPrinting);
		string fileName;
		PrintPagesArgs printPagesArgs = new PrintPagesArgs(sablona);
		printPagesArgs.Action = PrintPagesArgs.ActionType.SaveToFile;
		printPagesArgs.ExportType = PrintPagesArgs.FileSaveAsType.PDF;
		ArchiveCwl.FileLocation file = new ArchiveCwl.FileLocation();
		printPagesArgs.ActiveSide = (serverPrinting ? PrintPagesArgs.ActiveSideType.Server : PrintPagesArgs.ActiveSideType.Client);
		file.Location = (serverPrinting ? DocumentLocationType.Server : DocumentLocationType.Client);
		foreach (int recordNumber in base.RecordNumbers)
		{
			bool fileCreated = false;
			try
			{
				string fullPath = GenerateTargetFile(recordNumber, out fileName);
				// When the printing side differs from where the document provider works, the PDF
				// goes to that side's temporary directory. Otherwise it goes straight to the
				// target path.
				if (serverPrinting && ProviderLocation == DocumentLocationType.Client)
				{
					file.Path = Path.Combine(ArchiveCwl._GetTempDirectoryOnServer(), fileName);
				}
				else if (!serverPrinting && ProviderLocation == DocumentLocationType.Server)
				{
					file.Path = Path.Combine(ArchiveCwl._GetTempDirectoryOnClient(), fileName);
				}
				else
				{
					file.Path = fullPath;
				}
				printPagesArgs.RecordNumbers = new Int32Array(new int[1] { recordNumber });
				printPagesArgs.ExportPath = file.Path;
				bool pdfOk = false;
				int attempt = 0;
				// Up to three attempts. Each attempt starts as a success and is set back to
				// failure when the file is missing or empty, with a 3000 ms pause before the next
				// attempt but none after the last.
				while (!pdfOk && attempt < 3)
				{
					pdfOk = true;
					attempt++;
					Noris.Diagnostics.Trace.Debug(typeof(PdfArchiveCwl), "ExportToPDFData", "CYVELIN_ARCHIVACE_DEBUG", $"RecordNumber: {recordNumber}", $"TemplateNumber: {sablona}", $"ServerPrinting: {serverPrinting}", $"ActiveSide: {printPagesArgs.ActiveSide}", $"Location: {file.Location}", $"ProviderLocation: {ProviderLocation}", "ExportPath: " + file.Path, $"AttemptNumber: {attempt}");
					PrintPages.PrintTemplate(printPagesArgs, showResults: true);
					if (FileExists(file))
					{
						base.CurrentFile = file;
						fileCreated = true;
						// A server-printed file is read from the local file system; a
						// client-printed file is read through IOTunnel.
						pdfOk = (serverPrinting ? Pkcs.CheckContentOfPdf(File.ReadAllBytes(base.CurrentFile.Path)) : Pkcs.CheckContentOfPdf(IOTunnel.File.Read(base.CurrentFile.Path)));
						if (!pdfOk)
						{
							Message.Info("Vygenerované PDF je prázdné.");
						}
						else
						{
							// Signing and the external document record happen only after the
							// content check passes, so an empty PDF never gets a record.
							SignPDF();
							int extDocRecord = GenerateExtDocRecord(recordNumber);
							if (extDocRecord > 0)
							{
								base.ResultSet.Add(extDocRecord);
							}
						}
					}
					else
					{
						pdfOk = false;
					}
					if (!pdfOk && attempt < 3)
					{
						Thread.Sleep(3000);
					}
				}
				if (!pdfOk)
				{
					Message.ErrorWithContext(base.ClassNumber, base.FolderNumber, recordNumber, "PDF dokument nebyl vytvořen.");
				}
				base.Progress.DoProgressRelative(1);
			}
			catch (NrsException)
			{
				// fileCreated is set as soon as a file exists, even if its content check failed,
				// so any file left by the attempts is removed. The loop then continues with the
				// next record.
				if (fileCreated)
				{
					DeleteFile(base.CurrentFile);
				}
				Message.WarningWithContext(base.ClassNumber, base.FolderNumber, recordNumber, "GatGeneral000019");
			}
		}
	}
}

/*
 * A document-scanning Cowley for one selected record: it obtains a file, stores it as an external
 * document (class 145) or a DMS document (class 1132), and links that document to the record. The
 * "rozhrani" parameter picks the file source: a scan through the Skenovani plugin (T), a fixed
 * template (A), a file dialog (B), or no file (N). ScanovaniDokladuNOVE sets CurrentFile first and
 * then hands it to the storing path. The storing path reads CurrentFile, so CurrentFile must be
 * set before it runs. For class 1132, GetTempServerFilePath copies the file to the server and
 * applies the "if_exists" rule, and GenerateDmsDocRecord creates the document or a new version of
 * it. The other overrides are form hooks: code tables, relation filtering, resetting fields and
 * checking parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Noris.Srv;
using Noris.Repo;
using Noris.UI.DataForm;
using Noris.Diagnostics;
using Noris.LCS.Base;
using Noris.Kernel;
using ImageFormat = System.Drawing.Imaging.ImageFormat;
using Path = System.IO.Path;
using Directory = Noris.Srv.IOTunnel.Directory;
using File = Noris.Srv.IOTunnel.File;
using Plugin = Noris.Srv.IOTunnel.Plugin;
using Message = Noris.Cyvelin.Srv.Message;

namespace Noris.Cyvelin.General
{
	/// <summary>Cowley provádějící skenování sbírek dokladů</summary>
	public class ScanArchiveNoveCwl : ArchiveCwl
	{
		#region Params

		#region Output

		/// <summary>Třída, do které se ukládá naskenovaný dokument (externí dokument nebo DMS dokument).</summary>
		protected int Param_UlozitDo { get { return Params.GetItem<int>(0, "ulozit_do"); } }
		/// <summary>Pořadače, do kterých se zakládají externí soubory a DMS dokumenty.</summary>
		protected int Param_PoradacExterniSoubory { get { return Params.GetRelation(0, "externi_soubory"); } }
		/// <summary>
		/// Holds the folder for DMS documents. CheckParams requires it when the target class is
		/// 1132, and _ExistingDocumentRecord uses it to look for existing documents.
		/// </summary>
		protected int Param_PoradacDmsDokumenty { get { return Params.GetRelation(0, "dms_dokumenty"); } }
		/// <summary>Do této třídy budou zakládány dokumenty při zaškrnuté volbě dynamický vztah.</summary>
		protected int Param_DynamickyVztah { get { return Params.GetRelation(0, "dynamicky_vztah"); } set { DataContainer.SetRelation(Params, 0, "dynamicky_vztah", value); } }

		#endregion Output

		#endregion Params

		#region Base

		/// <summary>Event při vytvoření datového kontejneru a načtení vstupu služby Gates. Vstup byl již zpracován, ale Cowley ne. Pokud je "ConfigMode", pak nemají ještě nastaveny parametry. Tato metoda volá event InitEvent.
		/// </summary>
		protected override void Init(NrsCowley.InitEventArgs e)
		{
			// In ConfigMode the parameters are not filled yet, so the single-record check and the
			// progress setup are skipped.
			if (!ConfigMode)
			{
				if (RecordNumbers.Count != 1) Message.Error("GatGeneral000023");
				Progress.Init(0, RecordNumbers.Length);
			}
		}

		/// <summary>Metoda kontroluje datové parametry Cowley. Vyvolá error akci, pokud je něco špatně. Pokud je "ConfigMode", pak nemají ještě nastaveny parametry. Tato metoda volá event CheckParamEvent.</summary>
		protected override void CheckParams(NrsCowley.CheckParamsEventArgs e)
		{
			if (ConfigMode) return;

			#region není nastavena přípona

			// File-name mode "M" needs a mask relation, and interface "A" needs a template path.
			// Without the template, ScanovaniDokladuNOVE would set an empty CurrentFile.Path for
			// interface A.
			if (Params.GetItem<string>(0, "filename") == "M" && Params.GetRelation(0, "filename_mask") == 0) Message.Error("GatGeneral000020");
			if (Params.GetItem<string>(0, "rozhrani") == "A" && string.IsNullOrEmpty(Params.GetItem<string>(0, "template_file"))) Message.Error("GatGeneral000029");

			// Each target class needs its own folder. Any other class value passes this check, but
			// GetExtFileRelation later rejects it unless a dynamic relation is set.
			switch (Param_UlozitDo)
			{
				case 145:
					if (Param_PoradacExterniSoubory == 0) Message.Error("GatGeneral000046");
					break;
				case 1132:
					if (Param_PoradacDmsDokumenty == 0) Message.Error("GatGeneral000047");
					break;
			} 

			#endregion
		}
		/// <summary>Metoda je volána Gatesem</summary>
		protected override void FormCodeTable(object dataForm, CodeTableEventArgs e)
		{
			base.FormCodeTable(dataForm, e);
			switch (e.ActualItem)
			{
				// These four codes are the only interface values handled by the switches in
				// GetFileExtension and ScanovaniDokladuNOVE.
				case "rozhrani":
					e.CodeTable.AddCodeTableItem("T", Message.GetMessage("GatGeneral000027"), true);
					e.CodeTable.AddCodeTableItem("A", Message.GetMessage("GatGeneral000026"), true);
					e.CodeTable.AddCodeTableItem("B", Message.GetMessage("GatGeneral000043"), true);
					e.CodeTable.AddCodeTableItem("N", Message.GetMessage("GatGeneral000036"), true);
					break;
				case "ulozit_do":
					// The code table shows the repository names of the two supported classes, so
					// the stored value stays the class number.
					e.CodeTable.AddCodeTableItem(145, Classes.GetInfo(145).Name, true);
					e.CodeTable.AddCodeTableItem(1132, Classes.GetInfo(1132).Name, true);
					break;
			}
		}

		/// <summary>Metoda je volána Gatesem</summary>
		protected override void RelationFill(RelationFillEventArgs e)
		{
			BigFilter bigFilter = e.Omd.BrowseData.BigFilter;
			string sql;
			Int32Array folders = null;
			switch (e.RelationData.RelationColumnName)
			{
				case "dynamicky_vztah":
					// Finds every relation that joins this Cowley's class and the target class in
					// either direction, limited to relations that have a folder assignment.
					sql = String.Format(@"SELECT DISTINCT
	                        v.cislo_vztahu
                        FROM lcs.vztahporadac vp
	                        JOIN lcs.vztahy v ON v.cislo_vztahu = vp.cislo_vztahu
	                        JOIN lcs.poradace p ON p.cislo_poradace = vp.cislo_poradace
                        WHERE (v.cislo_tridy = {0} AND p.cislo_tridy = {1})
                            OR (v.cislo_tridy = {2} AND p.cislo_tridy = {3})"
						, ClassNumber, Param_UlozitDo
						, Param_UlozitDo, ClassNumber);
					SqlSelect.GetInt32Array(sql, ref folders);
					// When nothing is found, a 0 is added so the IN list is never empty. A
					// relation number of 0 then matches no row, and the lookup offers nothing.
					if (folders.Count == 0) folders.Add(0);
					// The lookup is also limited to relations whose statdyn column is 'D'.
					bigFilter.AddFilterAttribute(0, "lcs.vztahy.statdyn", "=", "D");
					bigFilter.AddFilterExpression(0, "lcs.vztahy.cislo_vztahu", "lcs.vztahy.cislo_vztahu in (" + Format.ToSql(folders) + ")");
					break;
			}
		}

		/// <summary>Metoda je volána Gatesem Pokud se mění jakýkoliv atribut, pak je tato metoda volána.</summary>
		protected override void ItemChangedAfter(ItemChangedEventArgs e)
		{
			switch (e.ActualItem)
			{
				case "ulozit_do":
					// The relation list depends on the target class, so a relation chosen for the
					// old class is cleared when the class changes.
					Param_DynamickyVztah = 0;
					break;
			}
		}

		#endregion

		#region GetFileExtension()

		/// <summary>Overload metody je přepisováno v rodičovské třídě.</summary>
		public override string GetFileExtension()
		{
			string rozhrani = Params.GetItemString(0, "rozhrani", "");
			string ext = "";
			switch (rozhrani)
			{
				// For interface T the scan is saved as PDF, so the extension is fixed. For A and B
				// it comes from the chosen file. For N it comes from the "extension" parameter.
				// Any other code leaves it empty.
				case "T":
					ext = "PDF";
					break;
				case "A":
				case "B":
					ext = Path.GetExtension(CurrentFile.Path);
					break;
				case "N":
					ext = Params.GetItem<string>(0, "extension");
					break;
			}
			// Removes a leading dot, so ".pdf" becomes "pdf".
			if (ext.StartsWith(".")) ext = ext.Remove(0, 1);
			return ext;
		}

		#endregion

		#region GetExtFileRelation()

		/// <summary>Overload metody je přepisováno v rodičovské třídě.</summary>
		public override int GetExtFileRelation()
		{
			// Relation used to link the stored document to the record. A dynamic relation chosen
			// by the user takes priority; otherwise a fixed relation is picked for each supported
			// class.
			int extFileRelation;
			//Pokud se zaškrtnul Dynamický vztah, použije se ten
			if (Param_DynamickyVztah > 0) extFileRelation = Param_DynamickyVztah;
			else
				switch (Param_UlozitDo)
				{
					case 145:
						extFileRelation = 22491;
						break;
					case 1132:
						extFileRelation = 24224;
						break;
					default:
						// Any class other than 145 or 1132 stops the run with an exception, unless
						// a dynamic relation is set.
						throw new NotImplementedException(string.Format(@"Číslo třídy {0} není podporováno.", Param_UlozitDo));
				}
			return extFileRelation;
		}

		#endregion

		#region Scan2PDF(string file)

		private void Scan2PDF(string file)
		{
			Tiff2Pdf.TiffToPdf(file, ImageFormat.Jpeg);
		}

		#endregion

		#region ScanovaniDokladuNOVE()

		/// <summary>Metoda, kterou volá Cowley.</summary>
		public void ScanovaniDokladuNOVE()
		{
			// Only the first selected record is processed; Init reports an error when the
			// selection is not exactly one record.
			int subject = RecordNumbers[0];
			FileLocation file = new FileLocation();

			// Only the external-document path (145) initialises the provider with true, and it
			// does so before any file is obtained.
			if (Param_UlozitDo == 145) InitProvider(true);

			string rozhrani = Params.GetItemString(0, "rozhrani", "");
			switch (rozhrani)
			{
				case "T":
					// After a scan, SignPDF runs on the scanned file before it is stored.
					_TwainScanNove();
					SignPDF();
					break;
				case "A":
					file.Location = Noris.Srv.ExternalDocument.DocumentLocationType.Server;
					file.Path = Params.GetItemString(0, "template_file");
					// A template or a picked file belongs to the user, so it is not temporary and
					// is never deleted after upload.
					file.IsTemporary = false;
					CurrentFile = file;
					break;
				case "B":
					file.Location = Noris.Srv.ExternalDocument.DocumentLocationType.Server;
					string[] dialogResult = Noris.Srv.IOTunnel.File.OpenFileDialog("", "PDF files|*.PDF|All files (*.*)|*.*", 0, false, true, Message.GetMessage("GatGeneral000045"));
					// Only the first selected file is used.
					if (dialogResult.Length > 0) { file.Path = dialogResult[0]; }
					else
					{
						Message.Error("GatGeneral000044");
					}
					file.IsTemporary = false;
					CurrentFile = file;
					break;
				case "N":
					// Interface N stores no file, so CurrentFile is an empty location. For class
					// 1132 this gives an empty server path, and the DMS record is then created
					// without content.
					CurrentFile = new FileLocation();
					break;
			}

			int newDocRecord = 0;
			switch (Param_UlozitDo)
			{
				case 145:
					string targetFile;
					// An external-document record is created only when GenerateTargetFile produces
					// a non-empty target path.
					if (GenerateTargetFile(subject, out targetFile).Length > 0)
						newDocRecord = GenerateExtDocRecord(subject);
					break;
				case 1132:
					//Pokud již existuje soubor vracíme existující záznam
					string serverFilePath = GetTempServerFilePath(subject, out newDocRecord);
					if (serverFilePath != null) newDocRecord = GenerateDmsDocRecord(subject, newDocRecord, serverFilePath);
					break;
			}

			// Only positive record numbers reach ResultSet, which Done reads afterwards.
			if (newDocRecord > 0) ResultSet.Add(newDocRecord);
		}

		//Kontrola existence dokumentu s daným jménem. Pokud existuje vrátí jeho recnum.
		private int _ExistingDocumentRecord(string filename)
		{
			int result = 0;
			string sql = @"SELECT
	                ed.cislo_subjektu
                FROM lcs.edm_doc ed
                WHERE ed.cislo_poradace = " + Format.ToSql(Param_PoradacDmsDokumenty) + @"
	                AND ed.physical_name = " + Format.ToSql(filename);
			// Returns the subject number of a DMS document in the configured folder whose physical
			// name equals the file name, or 0 when there is none.
			result = SqlSelect.GetInt32(sql, 0);
			return result;
		}

		/// <summary>
		/// Naplní jméno pro nově stahovaný soubor
		/// </summary>
		/// <param name="subject"></param>
		/// <param name="existingDoc">V případě existujícího dokumentu - je vráceno jeho ID</param>
		/// <returns>Cesta k dočasnému souboru na serveru; null, pokud dokument existuje a nový se nepřidává</returns>
		protected string GetTempServerFilePath(int subject, out int existingDoc)
		{
			existingDoc = 0;
			string filenameBeginning = GenerateTargetFilename(subject);
			string extension = GetTargetFileExtension();
			string filename = filenameBeginning + extension;
			// A missing "if_exists" value is treated as "I". An unknown code matches no case and
			// leaves the file name as it is.
			switch (Params.GetItem<string>(0, "if_exists", "I"))
			{
				case "V": //verzovat - pokud existuje dokument, nepřidává se nový
					if (_ExistingDocumentRecord(filename) > 0)
					{
						Message.WarningWithContext(ClassNumber, FolderNumber, subject, "GatGeneral000016", Path.GetFileName(filename));
						// Returning null makes ScanovaniDokladuNOVE skip creating the document.
						return null;
					}
					break;
				case "P": //upozornit chybou - pokud existuje dokument, chyba - POUZE WARNING
					// In "P" mode the existing record number is passed back through the out
					// parameter, and GenerateDmsDocRecord then saves the file as a new version of
					// that record.
					existingDoc = _ExistingDocumentRecord(filename);
					if (existingDoc > 0)
					{
						Message.WarningWithContext(ClassNumber, FolderNumber, subject, "GatGeneral000017", Path.GetFileName(filename));
					}
					break;
				case "I": //ignorovat - přidávat za název index _01
					int i = 0;
					string basePath = filenameBeginning;
					// Appends a two-digit suffix until the name is free. If "doc.pdf" exists,
					// "doc_01.pdf" is tried, then "doc_02.pdf", and so on. From 100 the suffix
					// grows to three digits.
					while (_ExistingDocumentRecord(filename) > 0)
					{
						i++;
						filenameBeginning = basePath + "_" + i.ToString().PadLeft(2, '0');
						filename = filenameBeginning + extension;
					}
					break;
			}
			string serverFilePath = string.Empty;
			// With no source file, the method returns the empty string rather than null, so the
			// caller still creates a record.
			if (!string.IsNullOrEmpty(CurrentFile.Path))
			{
				try
				{
					//Vytvoření dočasného souboru na serveru
					string serverClientFilePath = Noris.Srv.Files.GetTempFileName(@"ScanArchiv\" + filenameBeginning, extension, false, true);
					string serverClientDirectory = Path.GetDirectoryName(serverClientFilePath);
					if (!System.IO.Directory.Exists(serverClientDirectory)) System.IO.Directory.CreateDirectory(serverClientDirectory);
					// Copies the file from the client to the server path, and only then records
					// the server path as the result.
					File.TransferFileFromClient(serverClientFilePath, CurrentFile.Path);
					serverFilePath = serverClientFilePath;
					// Only files marked temporary are deleted after the copy, such as plugin
					// scans. Template and dialog files are kept.
					if (CurrentFile.IsTemporary) File.Delete(CurrentFile.Path);
				}
				catch (Exception)
				{
					throw;
				}
			}
			return serverFilePath;
		}

		/// <summary>
		/// Vygeneruje DMS dokument.
		/// <param name="subject"></param>
		/// <param name="documentRecord">O zadáno, pokud existuje dokument co je nově skenován</param>
		/// </summary>
		/// <param name="serverFilePath">Cesta k dočasnému souboru na serveru</param>
		protected int GenerateDmsDocRecord(int subject, int documentRecord, string serverFilePath)
		{
			Noris.Repo.Folders.Info dmsDocFolder = Noris.Repo.Folders.GetInfo(Param_PoradacDmsDokumenty);
			Relations.Info FileRelation = Noris.Repo.Relations.GetInfo(GetExtFileRelation());
			int resultDocRecord = 0;
			try
			{
				// The instance is opened on the DMS folder's class and folder. It is disposed at
				// the end of the using block, after Update and the optional timestamping.
				using (INrsInstance instance = NrsInstance.GetInstance(dmsDocFolder.ClassNumber, dmsDocFolder.FolderNumber))
				{
					if (documentRecord > 0)
					{
						//Nalezen existující dokument - vytvoření nové verze
						instance.Retrieve(documentRecord);

						(instance as EdmDocInstance).OdverzujDokument();

						decimal newVersion = instance.Master.GetItem<decimal>(0, "version_number", 0M);
						// Raises the stored version by one hundredth and rounds to two places, so
						// 1.00 becomes 1.01 and 1.09 becomes 1.10.
						newVersion = Math.Round(newVersion + 0.01M, 2);
						instance.Master.SetItem(0, "version_number", newVersion);
					}
					else
					{
						//Vytvoření nového dokumentu
						instance.Reset();
						DateTime now = Noris.LCS.Base.Globals.GetDate();
						instance.DataContainer.SetItem(instance.Master, 0, "created", now);
						instance.DataContainer.SetItem(instance.Master, 0, "effective_date", now);
						instance.DataContainer.SetItem(instance.Master, 0, "valid_from", now);
						instance.DataContainer.SetItem(instance.Master, 0, "last_upload_date", now);
						instance.DataContainer.SetItem(instance.Master, 0, "valid", "A");
						instance.DataContainer.SetItem(instance.Master, 0, "approved", "N");
						instance.DataContainer.SetItem(instance.Master, 0, "version_indelible", "N");
						instance.DataContainer.SetItem(instance.Master, 0, "frozen", "N");
						string versionMask = instance.Configuration.GetItem<string>("version_mask");
						// A missing version mask falls back to "0.00i"; GetNextVersion then gives
						// the first version string for an empty previous version.
						if (string.IsNullOrEmpty(versionMask)) versionMask = "0.00i";
						string maxVersion = EdmVersion.GetNextVersion("", versionMask);
						instance.DataContainer.SetItem<string>(instance.Master, 0, "version_number", maxVersion);
						// Sets the document name from cString.Right applied with 40 to the server
						// file name without extension.
						instance.Name = cString.Right(Path.GetFileNameWithoutExtension(serverFilePath), 40);

						// The record is attached on side A when the relation belongs to the DMS
						// document's class, and on side B otherwise. This lets a dynamic relation
						// defined in either direction work.
						RelationSide side = FileRelation.ClassNumber == instance.ClassNumber
							? RelationSide.A
							: RelationSide.B;

						instance.DataContainer.AddDynamicRelation(FileRelation.RelationNumber, subject, side);
					}

					// An empty path, which comes from interface N, leaves the document without
					// file content.
					if (!string.IsNullOrEmpty(serverFilePath)) (instance as EdmDocInstance).SaveFromFileOnServer(serverFilePath, false);

					instance.Update();

					// Timestamping happens only when the custom config switch is on. It runs after
					// Update, so the document already has a record number.
					if (Noris.Cyvelin.Srv.Globals.CustomConfig.GetItemBool("F_SCAN_GAT", "TimeStampDMSDoc", false))
					{
						Int32Array allowedFolders = Noris.Cyvelin.Srv.Globals.CustomConfig.GetItemInt32Array("F_SCAN_GAT", "AllowedFolders");
						Noris.Cyvelin.Srv.Globals.TimeStampEdmFiles(instance.RecordNumber, this, allowedFolders);
					}
					resultDocRecord = instance.RecordNumber;
				}
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				// The temporary server copy is deleted on both success and failure, because by
				// then its content is already in the DMS document.
				if (!string.IsNullOrEmpty(serverFilePath) && System.IO.File.Exists(serverFilePath))
					System.IO.File.Delete(serverFilePath);
			}
			return resultDocRecord;
		}

		#endregion

		#region _TwainScan()

		/// <summary>Metoda zprostředkovává naskenování dokladu na GUI klienta a následné uložení do dočasného souboru na klientovi.</summary>
		private void _TwainScan()
		{
			// Missing parameters default to 72 DPI, depth 1 and one page. The values are cast to
			// short to match the scanner call.
			short xRes = (short)Params.GetItemInt32(0, "dpi_x", 72);
			short yRes = (short)Params.GetItemInt32(0, "dpi_y", 72);
			short barevnaHlouba = (short)Params.GetItemInt32(0, "barevna_hloubka", 1);
			short pocetStranek = (short)Params.GetItemInt32(0, "pocet_stranek", 1);

			string zobrazitRozhrani = Params.GetItemString(0, "zobrazit_rozhrani", "");
			bool zobrazitScanDialog = true;
			if (zobrazitRozhrani == "N") zobrazitScanDialog = false;

			// The scanner returns the whole scan as one TIFF byte array.
			byte[] scannedData = Noris.Srv.IOTunnel.ExternalServices.Scanner.Scan("TIFF", barevnaHlouba, zobrazitScanDialog, pocetStranek, xRes, yRes);

			if (scannedData.Length < 1)
			{
				Message.Error("GatGeneral000024");
			}

			FileLocation currentFileLocal = new FileLocation();
			currentFileLocal.Location = Noris.Srv.ExternalDocument.DocumentLocationType.Server;
			// Every scan is written to the same fixed file name in the client temp directory, so
			// each scan overwrites the previous one.
			currentFileLocal.Path = Path.Combine(ArchiveCwl._GetTempDirectoryOnClient(), "TempScanFile");

			if (!string.IsNullOrEmpty(currentFileLocal.Path))
			{
				CurrentFile = currentFileLocal;
				File.Write(currentFileLocal.Path, scannedData);
			}
			else Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumbers[0], "GatGeneral000035");
		}

		private void _TwainScanNove()
		{
			#region Vstupni parametry

			// The parameters are passed to the plugin as strings, so empty values are sent as they
			// are instead of being replaced by numeric defaults.
			string barevnaHlouba = Params.GetItemString(0, "barevna_hloubka", "");
			string xRes = Params.GetItemString(0, "dpi_x", "");
			string yRes = Params.GetItemString(0, "dpi_y", "");

			string zobrazitUI = Params.GetItemString(0, "zobrazit_rozhrani", "N");

			string vychoziZarizeni = Params.GetItemString(0, "vychozi_zarizeni", "");
			string horniPodavac = Params.GetItemString(0, "horni_podavac", "N");
			string oboustrannyScan = Params.GetItemString(0, "oboustranny_scan", "N");
			string vybratPodavacAutomaticky = Params.GetItemString(0, "vybrat_zarizeni", "N");

			#endregion Vstupni parametry

			string directory = Directory.GetTempDirectory();
			string scannedPath = string.Empty;

			// Without the Skenovani plugin, no scan is attempted and scannedPath stays empty,
			// which leads to the error below.
			if (Plugin.Exists("Cyvelin", "Skenovani"))
			{
				directory = Path.Combine(directory, "SkenovaniSouboru");
				// The plugin saves into a SkenovaniSouboru subfolder of the temp directory,
				// created through the IOTunnel Directory alias when missing.
				if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);

				Noris.Srv.XmlString xmlData = new Noris.Srv.XmlString();
				xmlData.AddXmlStr("Cesta");
				xmlData["Cesta"] = directory;
				xmlData.AddXmlStr("VybraneZarizeni");
				xmlData["VybraneZarizeni"] = vychoziZarizeni;

				xmlData.AddXmlStr("RozliseniX");
				xmlData["RozliseniX"] = xRes;
				xmlData.AddXmlStr("RozliseniY");
				xmlData["RozliseniY"] = yRes;
				xmlData.AddXmlStr("ZobrazUI");
				xmlData["ZobrazUI"] = zobrazitUI;

				xmlData.AddXmlStr("SpustitScanAutomaticky");
				// SpustitScanAutomaticky is always "A"; the other flags come from the parameters.
				xmlData["SpustitScanAutomaticky"] = "A";

				xmlData.AddXmlStr("PodavacHorni");
				xmlData["PodavacHorni"] = horniPodavac;
				xmlData.AddXmlStr("OboustrannyScan");
				xmlData["OboustrannyScan"] = oboustrannyScan;
				xmlData.AddXmlStr("VybratZarizeni");
				xmlData["VybratZarizeni"] = vybratPodavacAutomaticky;

				xmlData.AddXmlStr("BarevnaHloubka");
				xmlData["BarevnaHloubka"] = barevnaHlouba;

				XmlString result = Plugin.Call("Cyvelin", "Skenovani", "OPEN_WINDOW", xmlData);

				// The plugin returns the path of the saved scan in UlozenySoubor.
				scannedPath = result["UlozenySoubor"];
			}

			if (string.IsNullOrEmpty(scannedPath))
			{
				Message.Error("GatGeneral000024");
			}

			FileLocation currentFileLocal = new FileLocation();
			currentFileLocal.Location = Noris.Srv.ExternalDocument.DocumentLocationType.Server;
			currentFileLocal.Path = scannedPath;
			// Marking the file temporary makes GetTempServerFilePath delete it after copying it to
			// the server.
			currentFileLocal.IsTemporary = true;

			CurrentFile = currentFileLocal;
		}

		#endregion

		#region Events

		/// <summary>Event when item button is clicked</summary>
		/// <param name="e">Event parameters</param>
		protected override void ItemButtonClicked(ItemButtonClickedEventArgs e)
		{
			base.ItemButtonClicked(e);

			switch (e.ActualItem)
			{
				case "btn_vybrat_vychozi_zarizeni":

					// The device picker runs only when the Skenovani plugin exists; otherwise the
					// button does nothing.
					bool exists = Noris.Srv.IOTunnel.Plugin.Exists("Cyvelin", "Skenovani");
					if (exists)
					{
						string vychoziZarizeni = Params.GetItemString(0, "vychozi_zarizeni", "");

						Noris.Srv.XmlString xmlData = new Noris.Srv.XmlString();
						xmlData.AddXmlStr("VybraneZarizeni");
						xmlData["VybraneZarizeni"] = vychoziZarizeni;

						XmlString result = Plugin.Call("Cyvelin", "Skenovani", "OPEN_WINDOW_VYBER", xmlData);
						vychoziZarizeni = result["VybraneZarizeni"];

						// Cancelling the picker returns an empty name, so the stored device is
						// kept.
						if (!String.IsNullOrEmpty(vychoziZarizeni)) Params.SetItem(0, "vychozi_zarizeni", vychoziZarizeni);
					}

					break;
			}
		}

		#endregion Events

		#region Done(NrsCowley.DoneEventArgs e)

		/// <summary>Je zavolano na konci metody Run, pokud není výstupem, tak je doběhnuto dřív. Jestliže je "ConfigMode" ("crt" položky z datového kontejneru), pak event neproběhne.</summary>
		protected override void Done(NrsCowley.DoneEventArgs e)
		{
			// Pokud je vse v poradku, je otevren do spusteni
			if (Params.GetItem<string>(0, "rozhrani") == "A" && Params.GetItem<string>(0, "open_file", "A") == "A" && ResultSet.Count == 1)
			{
				// Opens the created document only when a template was used (A), "open_file" allows
				// it (default "A"), and exactly one record was produced.
				int i = ResultSet[0];
				// Gets the "spusteni" Cowley of class 145 for the folder of the new record,
				// initialises it with that record, marks its parameters as valid and runs it.
				INrsCowley cowley = Noris.Srv.NrsCowley.GetCowley(145, "spusteni", SqlSelect.GetFolderNumber(i), true);
				cowley.Initialize(i, this);
				cowley.ParamsOK = true;
				cowley.Run();
			}
		}

		#endregion Done(NrsCowley.DoneEventArgs e)
	}
}

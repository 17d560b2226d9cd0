/*
 * Cowley procedure that brings one file into an external document for a single selected record.
 * The rozhrani parameter chooses the source: a scanner, a fixed template file, a file picked on
 * the client, or no file at all. Init checks the module licence and that one record is selected,
 * and CheckParams requires a template path for option A. ScanovaniDokladu sets CurrentFile for the
 * chosen source, then GenerateTargetFile and GenerateExtDocRecord store it. GetFileExtension and
 * GetExtFileRelation tell the base class how to type and link the file, and Done can start cowley
 * 145 on the new record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing.Imaging;

using Noris.Srv;
using static Noris.Srv.ExternalDocument;
using Noris.Repo;

namespace Noris.Cyvelin.General
{
	/// <summary> 
	/// Cowley - Masově načte externí soubory do ext.dokumenty. 
	/// </summary>
	public class ScanArchiveCwl : ArchiveCwl
	{
        /// <summary>
        /// Inicializace
        /// </summary>
        protected override void Init(Noris.Srv.NrsCowley.InitEventArgs e)
		{
			int programModuleCode = 22576; // licencovaný modul

			if (Functions.IsLicensed(programModuleCode) == false)
			{
                Message.Error("GatGeneral000042", programModuleCode);
			}

            if (ConfigMode == false)
            {
                // Exactly one record must be selected, because ScanovaniDokladu works only on
                // RecordNumbers[0]; configuration mode skips this check.
                if (RecordNumbers.Count != 1)
                {
					Message.Error("GatGeneral000023");
				}

                // inicializace progressu
                Progress.Init(0, this.RecordNumbers.Length);
            }
		}

        protected override void  FormCodeTable(object dataForm, Noris.UI.DataForm.CodeTableEventArgs e)
        {
 	        base.FormCodeTable(dataForm, e);
            
            // Offers the four sources that ScanovaniDokladu handles: T scanner, A template file, B
            // client file dialog and N no file.
            if (e.ActualItem == "rozhrani")
            {
                e.CodeTable.AddCodeTableItem("T", Message.GetMessage("GatGeneral000027"), true);
                e.CodeTable.AddCodeTableItem("A", Message.GetMessage("GatGeneral000026"), true);
                e.CodeTable.AddCodeTableItem("B", Message.GetMessage("GatGeneral000043"), true);
                e.CodeTable.AddCodeTableItem("N", Message.GetMessage("GatGeneral000036"), true);
            }
        }

        /// <summary>
        /// Kontrola vstupních parametrů před zpracováním cowley procedury.
        /// </summary>
        protected override void CheckParams(NrsCowley.CheckParamsEventArgs e)
        {
            base.CheckParams(e);
            // Option A reads its file from template_file, so an empty path is rejected before the
            // run.
            if ((this.Params.GetItemString(0,"rozhrani","") == "A") && (this.Params.GetItemString(0,"template_file","") == ""))
            {
				Message.Error("GatGeneral000029");
			}
        }

        /// <summary>
        /// Aktuální přípona načteného souboru.
        /// </summary>
        /// <returns></returns>
        public override string GetFileExtension()
        {
            // T gives PDF when scan_to_pdf is A and TIFF otherwise; A and B take the extension of
            // the actual file; N uses the extension parameter; any other value gives an empty
            // string. A leading dot is stripped, so C:\doc\a.pdf yields .pdf and then pdf.
            string rozhrani = this.Params.GetItemString(0, "rozhrani", "");
            string ext = "";
            switch (rozhrani)
            {
                case "T": if (this.Params.GetItemString(0, "scan_to_pdf", "") == "A") ext = "PDF"; else ext = "TIFF"; break;
                case "A": ext = System.IO.Path.GetExtension(this.CurrentFile.Path); break;
                case "B": ext = System.IO.Path.GetExtension(this.CurrentFile.Path); break;
                case "N": ext = this.Params.GetItemString(0, "extension", ""); break;
            }

            //Odstranění tečky
            if (ext.StartsWith("."))
                ext = ext.Remove(0, 1);

            return ext;
        }

        /// <summary>
        /// Vztah externích souborů - jediný
        /// </summary>
        /// <returns></returns>
        public override int GetExtFileRelation()
        {
            return 22491;       //Dokument_act_dokument
        }

        //Konverze scanu do pdf
        private void Scan2PDF(string file)
        {
            // Converts the scanned file, passing ImageFormat.Jpeg as the image format.
            Tiff2Pdf.TiffToPdf(file, ImageFormat.Jpeg);
        }

        /// <summary>
        /// Načítá soubory podle vstupu
        /// </summary>
        public void ScanovaniDokladu()
        {
            // Only the first record is processed.
            int record = this.RecordNumbers[0];
            string targetFile;

            ArchiveCwl.FileLocation cf = new ArchiveCwl.FileLocation();

            InitProvider(true);

            string rozhrani = this.Params.GetItemString(0, "rozhrani", "");
            switch (rozhrani)
            {
                case "T":
                    try
                    {
                        _TwainScan();

                        if (this.Params.GetItemString(0, "scan_to_pdf", "") == "A")
                        {
                            // Conversion and signing run only when scan_to_pdf is A, which is also
                            // the case in which GetFileExtension reports PDF.
                            RunServerFunction(Scan2PDF);
                            SignPDF();
                        }
                    }
                    catch
                    {
                        // On any failure the current file is deleted before the exception is
                        // rethrown, so no partial scan is left behind.
                        DeleteFile(CurrentFile);
                        throw;
                    }
                    break;
                case "A":
                    cf.Location = DocumentLocationType.Client;
                    cf.Path = this.Params.GetItemString(0, "template_file");
                    cf.IsTemporary = false;
                    CurrentFile = cf;
                    break;
                case "B":
                    cf.Location = DocumentLocationType.Client;
                    string[] clientPath = IOTunnel.File.OpenFileDialog("", "PDF files|*.PDF|All files (*.*)|*.*", 0, false, true, Message.GetMessage("GatGeneral000045"));
                    // Only the first selected file is used.
                    if (clientPath.Length != 0)
                        cf.Path = clientPath[0];
                    else
                        Message.Error("GatGeneral000044");
                    cf.IsTemporary = false;
                    CurrentFile = cf;
                    break;
                case "N":
                    // N stores no file, and the extension parameter supplies the type.
                    CurrentFile = new ArchiveCwl.FileLocation();
                    break;
            }

            //Načtení souborů
            if (GenerateTargetFile(record, out targetFile).Length == 0) return;

            //Vložení do externího dokumentu
            int ext_doc = GenerateExtDocRecord(record);
            // Only a positive record number goes into ResultSet, which Done then inspects.
            if (ext_doc > 0)
                ResultSet.Add(ext_doc);
        }

        //Klasický sken.
        private void _TwainScan()
        {
            // Defaults are 72 dpi in each direction, colour depth 2 and one page; each value is
            // cast to short for the scanner call.
            short horizontalResolution = (short)this.Params.GetItemInt32(0, "dpi_x", 72);
            short verticalResolution = (short)this.Params.GetItemInt32(0, "dpi_y", 72);
            short bits = (short)this.Params.GetItemInt32(0, "barevna_hloubka", 2);
            short pageCount = (short)this.Params.GetItemInt32(0, "pocet_stranek", 1);
            string scannerGUIText = this.Params.GetItemString(0, "zobrazit_rozhrani", "");
            bool scannerGUI = true;
            // The scanner's own interface is shown unless zobrazit_rozhrani is N.
            if (scannerGUIText == "N")
                scannerGUI = false;

            byte[] scannedImage = Noris.Srv.IOTunnel.ExternalServices.Scanner.Scan("TIFF", bits, scannerGUI, pageCount, horizontalResolution, verticalResolution);
            if (scannedImage.Length < 1)
            {
				Message.Error("GatGeneral000024");
			}

            ArchiveCwl.FileLocation sk = new ArchiveCwl.FileLocation();
            sk.Location = DocumentLocationType.Client;
            // The scan is written under a fixed name in the client temp directory, so each run
            // replaces the previous temporary scan.
            sk.Path = Path.Combine(ArchiveCwl._GetTempDirectoryOnClient(), "TempScanFile");
            if (!String.IsNullOrEmpty(sk.Path))
            {
                CurrentFile = sk;
                IOTunnel.File.Write(sk.Path, scannedImage);
            }
            else
				Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumbers[0], "GatGeneral000035");
		}

        /// <summary>
        /// Po dokončení cowley procedury.
        /// </summary>
        protected override void Done(NrsCowley.DoneEventArgs e)
        {
            // Runs only for option A, with open_file A (the default) and exactly one created
            // record. The new document is then passed to cowley 145 with action spusteni in the
            // record's folder, with its parameters marked as valid before it runs.
            if ((this.Params.GetItemString(0,"rozhrani","") == "A") && (this.Params.GetItemString(0,"open_file","A") == "A") && (this.ResultSet.Count == 1))
            {
                int recordNumber = ResultSet[0];
                INrsCowley cwl = NrsCowley.GetCowley(145, "spusteni", SqlSelect.GetFolderNumber(recordNumber), true);
                cwl.Initialize(recordNumber, this);
                cwl.ParamsOK = true;
                cwl.Run();
            }
        }
	}
}

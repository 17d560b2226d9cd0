using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using Noris.Srv;
using Noris.Srv.Cryptography;
using Noris.UI.DataForm;
using Noris.Diagnostics;
using Noris.Repo;
using Noris.Kernel;
using Noris.Cyvelin.VD;

namespace Noris.Cyvelin.General
{
    /// <summary>
    /// Jednotna server base cowle pro archivaci
    /// </summary>
    public abstract class ArchiveCwl : NrsCowley
    {

        #region Zobecneni pod tridu ExternalDocument, nove verze 5.0 +



        /// <summary>
        /// The storage object is set only by InitProvider; ContentMode and the other members that
        /// use it need InitProvider to have run first.
        /// </summary>
        private ExternalDocumentObject _Edo;
        private string _BasePath;


        /// <summary>
        /// Pomocna trida pro uchovani dat o lokaci a cestě souboru
        /// </summary>
        protected class FileLocation
        {
            /// <summary>
            /// A new location is marked temporary by default, so moving it away later deletes the
            /// original.
            /// </summary>
            public FileLocation()
            {
                IsTemporary = true;
                Location = ExternalDocument.DocumentLocationType.None;
            }

            /// <summary>
            /// Umístění souboru
            /// </summary>
            public ExternalDocument.DocumentLocationType Location { get; set; }
            /// <summary>
            /// cesta k souboru
            /// </summary>
            public string Path { get; set; }
            /// <summary>
            /// Priznak, že soubor jen slouží jako pomocny a má se poté smazat
            /// </summary>
            public bool IsTemporary { get; set; }
        }

        #region Ziskani konkretnich informaci z konfigurace pro jednotlive potomky

        /// <summary>
        /// Vrací příponu souboru na základě konkretni implementace. 
        /// Musí byt implementováno konkretne v tomku dle toho jaky formát souboru doopravdy vzniká
        /// </summary>
        public abstract string GetFileExtension();

        #endregion

        #region Zakladaci a ziskavaci procedury / funkce

        protected delegate void DoWithFile(string path);

        /// <summary>
        /// Vrati nebo vytvori dočasný adresář pro ukládání dočasných souborů na serveru
        /// </summary>
        public static string _GetTempDirectoryOnServer()
        {
            // Server temp files sit in an ExtDocTemp sub-folder of the download path, which is
            // created on first use.
            string tempDir = Path.Combine(gCache.GetDownloadPath(), "ExtDocTemp");
            if (!Directory.Exists(tempDir)) Directory.CreateDirectory(tempDir);
            return tempDir;
        }


        /// <summary>
        /// Vrati puvodni cestu k souboru v pokud je aktualne na serveru
        /// pokud jsou data na klientovi, zkopiruji se do temp adresare serveru a vrati se cesta k nove nakopirovanemu souboru
        /// 
        /// </summary>
        protected string GetServerFilePath()
        {
            // A file on the client is first copied into the server temp folder; CurrentFile then
            // points at that server copy, so repeated calls do not copy it again.
            if (CurrentFile.Location == ExternalDocument.DocumentLocationType.Local)
            {
                FileLocation tempLoc = new FileLocation
                {
                    Location = ExternalDocument.DocumentLocationType.Private,
                    Path = Path.Combine(_GetTempDirectoryOnServer(), Path.GetFileName(CurrentFile.Path))
                };

                // An empty string means the transfer failed; callers must check for it.
                if (!MoveFileToLocation(tempLoc)) return string.Empty;
            }
            return CurrentFile.Path;
        }

        /// <summary>
        /// Vrati nebo vytvori dočasný adresář pro ukládání dočasných souborů na klientovi
        /// </summary>
        public static string _GetTempDirectoryOnClient()
        {
            // The directory belongs to the client machine and is reached through the IO tunnel,
            // not through the server file system.
            string tempDir = Noris.Srv.IOTunnel.Directory.GetTempDirectory();
            if (!Noris.Srv.IOTunnel.Directory.Exists(tempDir))
                Noris.Srv.IOTunnel.Directory.CreateDirectory(tempDir);
            return tempDir;
        }


        /// <summary>
        /// Provede zadanou funkci nad souborem
        /// Soubor se priprve da na server, i s tim ze pokud je uz na serveru, nema to vliv
        /// vola se callback
        /// </summary>
        /// <param name="function">metoda delegate na kterou se ma aplikovat</param>
        protected void RunServerFunction(DoWithFile function)
        {
            // An empty path means the file could not be brought to the server, so the callback is
            // skipped without an error.
            string serveFilePath = GetServerFilePath();
            if (string.IsNullOrEmpty(serveFilePath)) return; // soubor se nepodaril presunout na server
            function(serveFilePath);
        }

        /// <summary>
        /// Pokud jre povoleno podepisovani, tak se soubor podepise
        /// </summary>
        protected void SignPDF()
        {
            // Signing is done only when the "signature" parameter is "A"; the file is signed where
            // it lies on the server.
            if (Params.GetItemString(0, "signature", "N").ToUpper() == "A")
            {
                string sourceFileName = GetServerFilePath();

                if (string.IsNullOrEmpty(sourceFileName)) return; // soubor se nepodaril presunout na server

                int certId = 0;
                if (Params.ColumnsContains("signature_certificate"))
                    certId = Params.GetRelation(0, "signature_certificate");

                // A chosen certificate takes priority; with none chosen, the overload that takes
                // only a path is used.
                if (certId > 0)
                {
                    //vezme se konkretni certifikat, nejen ten z lastnich vlastnosti
                    CertificateInfo certInfo = Certificates.GetCertificateInfo(certId);
                    var p = new Pkcs.ParamsForSignPdf(
                        sourceFileName,
                        certInfo.Id,
                        certInfo.StoreName,
                        certInfo.Location
                        );
                    Pkcs.SignPdf(p);
                }
                else
                {
                    Pkcs.SignPdf(sourceFileName);

                }
            }
        }

        /// <summary>
        /// Naplni struktura kterou pak pouzijem k podpisu souboru z dat, ktera jsou aktualni v nastaveni editoru. 
        /// Tato data se pri otevreni prevezmou z rady.
        /// </summary>
        /// <param name="folderNumber">Srovnaci rada, ze ktere se meji cerpat data</param>
        internal static Pkcs.ParamsForFileTimeStamp GetParamsForTimeStampFromConfigRow(int folderNumber)
        {
            Pkcs.ParamsForFileTimeStamp p = new Pkcs.ParamsForFileTimeStamp();

            var cc = Folders.GetConfiguration(folderNumber);
            p.TsaUrl = cc.GetItem<string>("tsa_sever_url", string.Empty);
            p.TsaLoginUser = cc.GetItem<string>("tsa_login", string.Empty);

            // The stored TSA password is encrypted and is decrypted only when it is not empty.
            string pwd = cc.GetItem<string>("tsa_password", string.Empty);
            if (!string.IsNullOrEmpty(pwd))
                pwd = Crypto.Decrypt(pwd);
            p.TsaLoginPassword = pwd;

            int certId = cc.GetItem<int>("tsa_certificate", 0);
            // Certificate fields stay unset when no TSA certificate is configured.
            if (certId != 0)
            {

                CertificateInfo certInfo = Certificates.GetCertificateInfo(certId);
                p.CertId = certInfo.Id;
                p.CertSl = certInfo.Location;
                p.CertSn = certInfo.StoreName;
            }


            // The hash algorithm defaults to 1 when the configuration does not set it.
            p.HashAlg = cc.GetItem<int>("hash_alg", 1);
            p.Oid = cc.GetItem<string>("policy_oid", string.Empty);

            return p;
        }


        /// <summary>
        /// /nastaví provider podle rady formuláře
        /// </summary>
        /// <param name="OnServerSide">Pokud je false,pak se pouziva soubor na lokalnim hdd klienta jako provider, pokud je true, pouziva se na serveru v dod. adresari</param>
        protected void InitProvider(bool OnServerSide)
        {
            //vztah na řadu, ze které se bere konfigurace úložiště
            _Edo = ExternalDocumentObject.GetForFolder(Params.GetItemInt32(0, "externi_soubory", 0));

            // ProviderLocation decides whether later file operations go to the server disk or
            // through the client tunnel.
            _BasePath = _Edo.ProviderBasePath;
            this.ProviderLocation = _Edo.ProviderBaseLocation;


            // With content stored in the database, files are staged in the server temp folder and
            // uploaded from there, so no configured base path is needed.
            if (ContentMode == ExternalDocumentStorageCapabilities.StorageContentMode.Content)
            {
                //pokud je externi uložiště db jako v DB, pak nastavím provider na serverovy temp, a místo původní cesty vrátim serveroví temp v dod. adresari
                _BasePath = _GetTempDirectoryOnServer();
                this.ProviderLocation = ExternalDocument.DocumentLocationType.Private;
            }
            else
            {
                //pokud je uloziste v souborech, a neni nastavena dod. cesta v rade, pak nelze provest archivaci
                if (string.IsNullOrEmpty(_Edo.ProviderBasePath)) Message.Error("GatGeneral000025");

            }
        }

        protected ExternalDocumentStorageCapabilities.StorageContentMode ContentMode
        {
            get { return _Edo.StorageCapabilities.ContentMode; }
        }


        /// <summary>
        /// Umístění ze kterého hodláme ukládat soubory do úložiště
        /// </summary>
        protected ExternalDocument.DocumentLocationType ProviderLocation { get; private set; }



        /// <summary>
        /// Aktuální pozice souboru, ze kterého hodlám pracovat
        /// </summary>
        protected FileLocation CurrentFile { get; set; }
        /// <summary>
        /// Informace o cíli, kde se bude můj soubor ukládat - ten generuji při vytváření cílové cesty
        /// </summary>
        private FileLocation TargetFile { get; set; }

        /// <summary>
        /// Pokud se umístění liší, pak přesune soubor natvrdo dle specifikace
        /// </summary>
        /// <param name="destination">Cíl zdroj nastav</param>
        protected bool MoveFileToLocation(FileLocation destination)
        {
            // A file with location None cannot be moved; false is returned and CurrentFile stays
            // as it was.
            if (CurrentFile.Location != ExternalDocument.DocumentLocationType.None)
            {
                if (CurrentFile.Location == ExternalDocument.DocumentLocationType.Local)
                {
                    // Transfers between client and server copy the file and delete the original
                    // when it is temporary. A move on the same side with the same path only
                    // re-points CurrentFile.
                    if (destination.Location == ExternalDocument.DocumentLocationType.Private) // to cíl je server
                    {
                        if (string.IsNullOrEmpty(CopyFileFromClient(CurrentFile.Path, destination.Path, CurrentFile.IsTemporary))) return false;
                    }
                    else if (CurrentFile.Path != destination.Path) // aktualní pozice je na klientovi, ale soubor chceme uložit na klientovi a jedná se o jiný soubor
                    {
                        Noris.Srv.IOTunnel.File.Copy(CurrentFile.Path, destination.Path);
                        if (CurrentFile.IsTemporary)
                            Noris.Srv.IOTunnel.File.Delete(CurrentFile.Path);
                    }
                }
                else if (CurrentFile.Location == ExternalDocument.DocumentLocationType.Private)
                {
                    if (destination.Location == ExternalDocument.DocumentLocationType.Local) // to cíl je klient
                    {
                        if (string.IsNullOrEmpty(CopyFileToClient(CurrentFile.Path, destination.Path, CurrentFile.IsTemporary))) return false;
                    }
                    else if (CurrentFile.Path != destination.Path) // aktualní pozice je na serverovím disku, ale soubor chceme uložit na jiném místě serveru a jedná se o jiný soubor
                    {
                        File.Copy(CurrentFile.Path, destination.Path);
                        if (CurrentFile.IsTemporary) File.Delete(CurrentFile.Path);
                    }
                }
                // After a successful move CurrentFile becomes the destination object itself,
                // including its IsTemporary flag.
                CurrentFile = destination;
                return true;
            }
            return false;
        }



        /// <summary>
        /// Pokud je to vyžadováno, generuje název pro nově vytvořený soubor z konfigurace
        /// </summary>

        protected string GenerateTargetFilename(int subject)
        {
            string result = string.Empty;
            // A file name given in UserData takes priority over the naming rule in the parameters.
            if (UserData.ContainsKey("Filename"))
            {
                result = UserData.GetString("Filename", string.Empty);
                if (!string.IsNullOrEmpty(result)) return result;
            }

            // Naming rules: R = subject reference, N = name, S = subject number, M = expression
            // from a mask. An unknown code leaves only the prefix and postfix.
            switch (Params.GetItem<string>(0, "filename", "R"))
            {

                case "R":
                    result = SqlSelect.GetReference(subject);
                    break;
                case "N":
                    result = SqlSelect.GetName(subject);
                    break;
                case "S":
                    result = subject.ToString();
                    break;
                case "M":
                    int maskNumber = Params.GetRelation(0, "filename_mask");
                    result = _GetMaskValueForSubject(maskNumber, subject);
                    break;

            }

            // Prefix and postfix are added before sanitising, so invalid characters in them are
            // replaced as well.
            result = Params.GetItem<string>(0, "filename_prefix") + result + Params.GetItem<string>(0, "filename_postfix");


            //odstraní se nezadouci znaky
            char[] invalids = Path.GetInvalidFileNameChars();
            // Characters that are invalid in file names become '_', for example "FA:2024/1"
            // becomes "FA_2024_1".
            for (int i = 0; i < invalids.Length; i++) result = result.Replace(invalids[i], '_');
            result = result.Replace('*', '_');
            result = result.Replace('?', '_');
            result = result.Replace(':', '_');

            return result;
        }

        /// <summary>
        ///  Vrací příponu souboru, tak jak jí vytvoříme pro nový soubor
        /// </summary>
        protected string GetTargetFileExtension()
        {
            string ext = GetFileExtension();
            // The dot is added only for a non-empty extension, so a descendant can return "" to
            // get a file with no extension.
            if (ext.Length > 0) ext = "." + ext;
            return ext;

        }

        /// <summary>
        /// Builds the target path from the base path, an optional mask sub-folder, the file name
        /// and the extension. The result is also stored as TargetFile for GenerateExtDocRecord. An
        /// empty return means the "V" conflict rule applied.
        /// </summary>
        protected string GenerateTargetFile(int subject, out string fileName)
        {

            fileName = string.Empty;


            string newPath = _BasePath;

            FileLocation fileInfo = new FileLocation
            {
                Location = ProviderLocation
            };

            //K samotne zakladni dod. ceste muzu pokud je to pozadovano jeste pripojit pomocny adresar
            if (ContentMode == ExternalDocumentStorageCapabilities.StorageContentMode.ExternalFile)
            {
                int maskNumber = 0;
                if (Params.Columns.Contains("subfolder_mask")) maskNumber = Params.GetItemInt32(0, "subfolder_mask", 0);
                if (maskNumber > 0)
                {
                    string subFolder = _GetMaskValueForSubject(maskNumber, subject);
                    // Path characters are used here, not file-name characters, so a mask value may
                    // hold separators and produce nested folders.
                    char[] invalids = Path.GetInvalidPathChars();
                    for (int i = 0; i < invalids.Length; i++) subFolder = subFolder.Replace(invalids[i], '_');
                    subFolder = subFolder.Replace('*', '_');
                    subFolder = subFolder.Replace('?', '_');
                    subFolder = subFolder.Replace(':', '_');

                    if (!string.IsNullOrEmpty(subFolder))
                        newPath = Path.Combine(newPath, subFolder);
                }
            }
            // The target directory is created on the side where the provider stores files.
            if (ProviderLocation == ExternalDocument.DocumentLocationType.Private)
            {
                if (!System.IO.Directory.Exists(newPath)) System.IO.Directory.CreateDirectory(newPath);
            }
            else
            {

                if (!Noris.Srv.IOTunnel.Directory.Exists(newPath)) Noris.Srv.IOTunnel.Directory.CreateDirectory(newPath);

            }

            string fn = GenerateTargetFilename(subject);
            string ext = GetTargetFileExtension();

            fileInfo.Path = Path.Combine(newPath, fn + ext);

            switch (Params.GetItemString(0, "if_exists", "I"))
            {
                case "V":
                    if (_ExternalDocumentExists(fileInfo))
                    {
                        Message.WarningWithContext(ClassNumber, FolderNumber, subject, "GatGeneral000016", Path.GetFileName(fileInfo.Path));
                        return string.Empty;
                    }
                    break;
                case "P":
                    if (_ExternalDocumentExists(fileInfo))
                    {

                        Message.WarningWithContext(ClassNumber, FolderNumber, subject, "GatGeneral000017", System.IO.Path.GetFileName(fileInfo.Path));
                        if (ContentMode == ExternalDocumentStorageCapabilities.StorageContentMode.ExternalFile)
                        {
                            if (ProviderLocation == ExternalDocument.DocumentLocationType.Private)
                            {
                                File.Delete(fileInfo.Path);
                            }
                            else
                            {
                                Noris.Srv.IOTunnel.File.Delete(fileInfo.Path);
                            }
                        }
                    }
                    break;
                case "I":
                    // The counter restarts from the base name each time and is padded to two
                    // digits, for example "inv.pdf" becomes "inv_01.pdf", then "inv_02.pdf"; the
                    // number can grow past 99.
                    for (int i = 1; _ExternalDocumentExists(fileInfo); i++)
                    {
                        fileInfo.Path = Path.Combine(newPath, fn + "_" + i.ToString().PadLeft(2, '0') + ext);
                    }
                    break;



            }

            if (!string.IsNullOrEmpty(fileInfo.Path)) fileName = Path.GetFileName(fileInfo.Path);
            this.TargetFile = fileInfo;

            return fileInfo.Path;
        }

        /// <summary>
        /// Pokud se jedná o soubor, pak se ověří jestli soubor existuje
        /// </summary>
        protected bool FileExists(FileLocation fileInfo)
        {
            bool result = false;
            // A location of None is treated as not existing.
            if (fileInfo.Location == ExternalDocument.DocumentLocationType.Private)
            {
                result = System.IO.File.Exists(fileInfo.Path);
            }
            else
                if (fileInfo.Location == ExternalDocument.DocumentLocationType.Local)
            {
                result = Noris.Srv.IOTunnel.File.Exists(fileInfo.Path);
            }
            return result;
        }

        protected void DeleteFile(FileLocation file)
        {
            if (file != null)
            {
                if (FileExists(file))
                {
                    if (file.Location == ExternalDocument.DocumentLocationType.Local)
                        Noris.Srv.IOTunnel.File.Delete(file.Path);
                    else if (file.Location == ExternalDocument.DocumentLocationType.Private)
                        System.IO.File.Delete(file.Path);
                }
            }
        }



        /// <summary>
        /// Vygeneruje externi Dokument zaznam v externích souborech.
        /// </summary>
        /// <param name="subject">Subjekt, na který se MUSÍ vytvořit externí vazba</param>
        protected int GenerateExtDocRecord(int subject)
        {
            int newID = 0;
            Trace.Debug(typeof(PdfArchiveCwl), "GenerateExtDocRecord", "CYVELIN_ARCHIVACE_DEBUG", new string[]{
                string.Format("Interactive: {0}",Interactive),
                string.Format("DbTransaction: {0}",DbTransaction.IsTransaction),
                string.Format("ContentMode: {0}",ContentMode),
            });
            // The file is moved to the target before the record is created, so a copy exists on
            // the target side.
            MoveFileToLocation(TargetFile); // aby na serveru byla záloha kterou vracím při chybě

            using (INrsInstance instance = NrsInstance.GetInstance(ConfigExD.NrsExD_CN))
            {
                instance.SetFolder(Params.GetItemInt32(0, "externi_soubory"));

                instance.Reset();              // vytvořím nový záznam

                instance.Name = SqlSelect.GetName(subject); // Nazev ext. dokumentu

                // nastavim path relativne k externimu uloziti

                if (ContentMode == ExternalDocumentStorageCapabilities.StorageContentMode.ExternalFile)
                    instance.Master.SetItem<string>(0, ConfigExD.NrsExD_File, TargetFile.Path);



                Relations.Info rInfo = Relations.GetInfo(GetExtFileRelation());
                // The side of the relation depends on whether the external-document class is the
                // left class of the relation returned by GetExtFileRelation.
                RelationSide relSide = instance.ClassNumber == rInfo.ClassNumber ? RelationSide.LEFT : RelationSide.RIGHT;

                instance.MasterRelations.AddRelation(rInfo.RelationNumber, subject, relSide);
                // When a file exists, the record is saved through AddOrUpload; without a file,
                // only the record itself is written by Update.
                if (FileExists(TargetFile))
                { // pokud existuje soubor na disku
                    _Edo.AddOrUpload(TargetFile.Path, TargetFile.Location, instance);
                    // In database mode the staged file is deleted once it is uploaded, since its
                    // content is now held in the database.
                    if (ContentMode == ExternalDocumentStorageCapabilities.StorageContentMode.Content)
                        switch (TargetFile.Location)
                        {
                            case ExternalDocument.DocumentLocationType.Local:
                                Noris.Srv.IOTunnel.File.Delete(TargetFile.Path);
                                break;
                            case ExternalDocument.DocumentLocationType.Private:
                                System.IO.File.Delete(TargetFile.Path);
                                break;
                        }
                    else
                    {
                        // ... uložím na clipboard pokud se nejedná o db transakci
                        if (!Noris.Srv.DbTransaction.IsTransaction)
                        {
                            try
                            {
                                if (Noris.Srv.IOTunnel.IOTunnelSupport.IsIOTunnelAvailable() && Noris.Srv.IOTunnel.File.Exists(TargetFile.Path))
                                {
                                    Trace.Debug(typeof(PdfArchiveCwl), "GenerateExtDocRecord", "CYVELIN_ARCHIVACE_DEBUG", new string[]{
                                        "Clipboard_BeforeSetData",
                                    });
                                    Noris.Srv.IOTunnel.Clipboard.SetData("FileDrop", new String[] { TargetFile.Path });
                                    Trace.Debug(typeof(PdfArchiveCwl), "GenerateExtDocRecord", "CYVELIN_ARCHIVACE_DEBUG", new string[]{
                                        "Clipboard_AfterSetData",
                                    });
                                }
                            }
                            catch { }
                        }
                    }
                }
                else
                {
                    instance.Update();
                }
                newID = instance.RecordNumber;
            }

            return newID;
        }

        /// <summary>
        /// Zjisti existenci Externiho Dokumentu detekcí souboru na disku nebo v databazi dle zvoleneho modu
        /// </summary>
        /// <param name="file">Jmeno souboru, relativn eb absolutni</param>
        private bool _ExternalDocumentExists(FileLocation file)
        {
            bool result = false;
            // File mode checks the path resolved by the provider; database mode matches only on
            // the bare file name.
            if (ContentMode == ExternalDocumentStorageCapabilities.StorageContentMode.ExternalFile)
            {
                ExternalDocumentItem edi = new ExternalDocumentItem(file.Path, _Edo.ProviderBaseLocation);
                ExternalDocumentItem edi2 = _Edo.Provider.GetInstanceForFile(edi, true);

                result = _Edo.Exist(edi2.DocumentPath);
            }
            else
            {
                string tmp = Path.GetFileName(file.Path);
                result = _Edo.Exist(tmp);
            }
            return result;
        }

        /// <summary>
        /// Vraci hodnotu masky pro konkrétní subjekt
        /// </summary>
        private string _GetMaskValueForSubject(int mask, int subjekt)
        {

            // A mask (class 1223) supplies a class and an SQL expression. The expression is
            // inserted into the query text as it stands and is read from the first matching row of
            // the subject.
            int cislo_tridy = SqlSelect.GetAttributeInt32(1223, mask, "trida", false);
            string vyraz = SqlSelect.GetAttributeString(1223, mask, "vyraz", false);

            string masterTable = Classes.GetMasterTable(cislo_tridy);
            string _join = masterTable;
            // For subject classes the subjects table is joined, so the expression can use its
            // columns.
            if (Noris.Repo.Classes.IsSubject(cislo_tridy))
                _join = _join + " JOIN lcs.subjekty ON lcs.subjekty.cislo_subjektu=" + masterTable + ".cislo_subjektu ";
            string sql = "SELECT TOP 1 " + vyraz + " FROM " + _join + " WHERE " + masterTable + ".cislo_subjektu = " + subjekt.ToString();
            return SqlSelect.GetString(sql);

        }

        /// <summary>
        /// Musi byt implementováno konkretne v tomto vsem, protože deklaruje vazbu v tom/tom pripade na externi soubor 
        /// (Při vytvarení nového externího souboru ze zafiltrování na původním dokumentu), které musí byt v tom cmd archivace realizovány samostatné
        /// (viz. GetExtFileRelation)
        /// </summary>
        public virtual int GetExtFileRelation() { return 0; }

        /// <summary>
        /// vraci základni cestu pro archivaci v závislosti na zadaném externim uložišti
        /// </summary>
        protected string _GetBasePath(bool serverSide)
        {


            int folderNumber = Params.GetItemInt32(0, "externi_soubory", 0);
            INrsInstance instance = NrsInstance.GetInstance(145, folderNumber);

            string uloz = VD.VD.Configuration_GetItem<string>(instance, "ulozeni");
            // Archiving needs storage mode "1" and a non-empty path that exists on the chosen
            // side; otherwise an error message stops the run.
            if (uloz != "1") Message.Error("GatGeneral000014");
            string path = VD.VD.Configuration_GetItem<string>(instance, "cesta");

            if (string.IsNullOrEmpty(path)) Message.Error("GatGeneral000025");

            if (serverSide) // na serveru
            {
                if (!System.IO.Directory.Exists(path))
                    Message.Error("GatGeneral000022", path);
            }
            else
            {
                if (!Noris.Srv.IOTunnel.Directory.Exists(path))
                    Message.Error("GatGeneral000015", path);
            }
            return path;
        }

        /// <summary>
        /// On failure an empty string is returned and the error is only traced, so callers must
        /// test the result. The whole file is held in memory during the copy.
        /// </summary>
        public static string CopyFileFromClient(string clientFileName, string serverFileName, bool deleteOriginalFile)
        {
            string result = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(serverFileName))
                    serverFileName = System.IO.Path.Combine(gCache.GetDownloadPath(), System.IO.Path.GetFileName(clientFileName));

                byte[] data = Noris.Srv.IOTunnel.File.Read(clientFileName);
                using (System.IO.FileStream fs = System.IO.File.Create(serverFileName))
                {
                    fs.Write(data, 0, data.Length);
                    fs.Close();
                }
                result = serverFileName;
                if (deleteOriginalFile)
                    Noris.Srv.IOTunnel.File.Delete(clientFileName);
            }
            catch (Exception ex)
            {
                Trace.IgnoreError(ex);

            }
            return result;
        }

        /// <summary>
        /// Works like CopyFileFromClient in the other direction: an empty target name means the
        /// client temp folder, and failure returns an empty string.
        /// </summary>
        public static string CopyFileToClient(string serverFileName, string clientFileName, bool deleteOriginalFile)
        {
            string result = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(clientFileName))
                    clientFileName = System.IO.Path.Combine(Noris.Srv.IOTunnel.Directory.GetTempDirectory(), System.IO.Path.GetFileName(serverFileName));

                using (FileStream fs = new FileStream(serverFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (BinaryReader binaryReader = new BinaryReader(fs))
                    {
                        byte[] data = binaryReader.ReadBytes((int)new System.IO.FileInfo(serverFileName).Length);
                        Noris.Srv.IOTunnel.File.Write(clientFileName, data);
                        binaryReader.BaseStream.Flush();
                        binaryReader.Close();
                        result = clientFileName;
                    }
                }
                if (deleteOriginalFile)
                    System.IO.File.Delete(serverFileName);
            }
            catch (Exception ex)
            {
                Trace.IgnoreError(ex);
            }
            return result;
        }



        #endregion
        #endregion




        #region Systémové funkce COWLE

        protected override void RelationFill(RelationFillEventArgs e)
        {
            BigFilter bigFilter = e.Omd.BrowseData.BigFilter;

            switch (e.RelationData.RelationColumnName)
            {
                case "subfolder_mask":
                case "filename_mask":
                    // Masks offered are limited to those defined for this function's class.
                    bigFilter.AddFilterRelation(0, 9219, "lcs.maska.trida", "=", ClassNumber);
                    break;
                case "externi_vztah":
                    // External relations offered are those of this class or this folder, and only
                    // those whose right-hand folder belongs to class 145.
                    int childQueryBase = bigFilter.NewChildRelation(0, 794, 6267, "lcs.vztahporadac.cislo_vztahu", RelationSide.RIGHT);
                    int childQuery = bigFilter.NewChildRelation(childQueryBase, 9, 6268, "lcs.vztahporadac.cislo_poradace", RelationSide.LEFT);
                    int par = bigFilter.AddFilterRelation(0, 6265, "lcs.vztahy.cislo_tridy", "=", ClassNumber);
                    bigFilter.SetParenthesis(par, "((", "");
                    bigFilter.SetLogicalOperator(par, "OR");
                    par = bigFilter.AddFilterRelation(0, 6266, "lcs.vztahy.cislo_poradace", "=", FolderNumber);
                    bigFilter.SetParenthesis(par, "", ")");
                    bigFilter.SetLogicalOperator(par, "AND");
                    par = bigFilter.AddFilterRelation(childQuery, 6259, "lcs.poradace.cislo_tridy", "=", 145); // na třídu 145
                    bigFilter.SetParenthesis(par, "", ")");
                    break;
            }
        }

        protected override void RelationChangedAfter(RelationChangedEventArgs e)
        {

            string name = e.RelationData.RelationColumnName;
            switch (name)
            {
                case "externi_soubory":

                    // In database mode sub-folders have no meaning, so the mask field is locked.
                    if (e.InsertMode)
                    {
                        ExternalDocumentProvider edp = (ExternalDocumentProvider)ExternalDocProvider.GetProviderForFolder(e.NewValue);
                        if (edp.StorageCapabilities.ContentMode == ExternalDocumentStorageCapabilities.StorageContentMode.Content)
                            Params.Form.ColumnProtect("subfolder_mask_nazev", true);
                    }
                    else
                        Params.Form.ColumnProtect("subfolder_mask_nazev", false);
                    break;
            }
        }

        protected override void CheckParams(NrsCowley.CheckParamsEventArgs e)
        {
            if (Params.GetItemInt32(0, "externi_soubory", 0) == 0) Message.Error("GatGeneral000007");
            // Naming by mask needs a mask to be chosen.
            if (Params.GetItemString(0, "filename", "") == "M" && Params.GetItemInt32(0, "filename_mask", 0) == 0) Message.Error("GatGeneral000020");

        }

        /// <summary>
        /// Metoda pro definici vazby v pripade specialniho vyberu hodnot z ciselniku na zventnetem parametru.
        /// </summary>
        protected override void FormCodeTable(object dataForm, CodeTableEventArgs e)
        {
            if (e.ActualItem == "filename")
            {
                e.CodeTable.AddCodeTableItem("R", NrsCowley.Message.GetMessage("GatGeneral000008"), true);
                e.CodeTable.AddCodeTableItem("N", NrsCowley.Message.GetMessage("GatGeneral000009"), true);
                e.CodeTable.AddCodeTableItem("S", NrsCowley.Message.GetMessage("GatGeneral000010"), true);
                e.CodeTable.AddCodeTableItem("M", NrsCowley.Message.GetMessage("GatGeneral000021"), true);
            }
            if (e.ActualItem == "if_exists")
            {
                e.CodeTable.AddCodeTableItem("P", NrsCowley.Message.GetMessage("GatGeneral000011"), true);
                e.CodeTable.AddCodeTableItem("V", NrsCowley.Message.GetMessage("GatGeneral000012"), true);
                e.CodeTable.AddCodeTableItem("I", NrsCowley.Message.GetMessage("GatGeneral000013"), true);
            }
        }

        #endregion
    }
}

// Stands in for the ERP application server: its external documents (Noris.Srv.ExternalDocument and its storage), kept on this machine's disk.
using System;
using System.IO;
using System.Linq;
using NorisHost;

namespace Noris.Srv
{
    /// <summary>
    /// External documents (class 145). A folder of the class says in its configuration how its
    /// files are stored: "ulozeni" = "1" in files under the path "cesta", else in the database.
    /// The stand-in keeps both on this machine's disk; the file of a record is its "soubor".
    /// </summary>
    public static partial class ExternalDocument
    {
        public enum DocumentLocationType { None, Local, Private, FileServer, HTTP, Client = Local, Server = Private }

        /// <summary>The record's document: its name and where its file lies.</summary>
        public static ExternalDocumentItem GetItem(int recordNumber)
        {
            string file = SqlSelect.GetAttributeString(ConfigExD.NrsExD_CN, recordNumber, ConfigExD.NrsExD_File);
            if (string.IsNullOrEmpty(file))
                throw new NrsException("The external document " + recordNumber + " has no file.");
            string path = Path.Combine(ExternalDocumentObject.GetForFolder(SqlSelect.GetFolderNumber(recordNumber)).ProviderBasePath ?? "", file);
            return new ExternalDocumentItem(path, DocumentLocationType.Private);
        }

        /// <summary>Copies the record's file to the path.</summary>
        public static void Get(int recordNumber, string destination, DocumentLocationType location)
        {
            File.Copy(GetItem(recordNumber).DocumentPath, destination, true);
        }

        /// <summary>A copy of the record's file in the server's temp folder.</summary>
        public static string GetTempCopy(int recordNumber, DocumentLocationType location)
        {
            ExternalDocumentItem item = GetItem(recordNumber);
            string copy = Path.Combine(gCache.GetDownloadPath(), item.DocumentName);
            File.Copy(item.DocumentPath, copy, true);
            return copy;
        }

        public static ExternalDocumentItem GetContent(int recordNumber) => GetItem(recordNumber);
    }

    /// <summary>The class of external documents and its file column.</summary>
    public static partial class ConfigExD
    {
        public const int NrsExD_CN = 145;
        public const string NrsExD_File = "soubor";
    }

    public partial class ExternalDocumentItem
    {
        public ExternalDocumentItem(string path, ExternalDocument.DocumentLocationType location)
        {
            DocumentPath = path;
            Location = location;
        }

        public string DocumentPath { get; }
        public string DocumentName => Path.GetFileName(DocumentPath);
        public ExternalDocument.DocumentLocationType Location { get; }
    }

    public partial class ExternalDocumentStorageCapabilities
    {
        public enum StorageContentMode { ExternalFile, Content, Local, ServerFilesystem }

        public StorageContentMode ContentMode { get; set; }
    }

    /// <summary>The storage of a folder of external documents.</summary>
    public partial class ExternalDocumentProvider
    {
        public int FolderNumber { get; set; }
        public string BasePath { get; set; }
        public ExternalDocumentStorageCapabilities StorageCapabilities { get; } = new ExternalDocumentStorageCapabilities();

        /// <summary>The item with its path under the storage's base path.</summary>
        public ExternalDocumentItem GetInstanceForFile(ExternalDocumentItem item, bool relative) =>
            new ExternalDocumentItem(Path.IsPathRooted(item.DocumentPath) ? item.DocumentPath : Path.Combine(BasePath ?? "", item.DocumentPath), item.Location);
    }

    public static partial class ExternalDocProvider
    {
        public static ExternalDocumentProvider GetProviderForFolder(int folderNumber)
        {
            KeyValueList config = Database.GetConfiguration(ConfigExD.NrsExD_CN, folderNumber);
            ExternalDocumentProvider provider = new ExternalDocumentProvider { FolderNumber = folderNumber, BasePath = config.GetString("cesta", null) };
            provider.StorageCapabilities.ContentMode = config.GetString("ulozeni", null) == "1"
                ? ExternalDocumentStorageCapabilities.StorageContentMode.ExternalFile
                : ExternalDocumentStorageCapabilities.StorageContentMode.Content;
            return provider;
        }
    }

    /// <summary>Access to the storage of a folder: its base path, what it holds, adding files.</summary>
    public partial class ExternalDocumentObject
    {
        public ExternalDocumentProvider Provider { get; private set; }

        public static ExternalDocumentObject GetForFolder(int folderNumber) => new ExternalDocumentObject { Provider = ExternalDocProvider.GetProviderForFolder(folderNumber) };

        public string ProviderBasePath => Provider.BasePath;

        /// <summary>The stand-in's storage lies on the application server.</summary>
        public ExternalDocument.DocumentLocationType ProviderBaseLocation => ExternalDocument.DocumentLocationType.Private;

        public ExternalDocumentStorageCapabilities StorageCapabilities => Provider.StorageCapabilities;

        /// <summary>Whether the storage holds the file: by path for files, by name among the stored records for the database.</summary>
        public bool Exist(string path)
        {
            if (StorageCapabilities.ContentMode == ExternalDocumentStorageCapabilities.StorageContentMode.ExternalFile)
                return File.Exists(path);
            return Database.Records.Any(r => r.ClassNumber == ConfigExD.NrsExD_CN && r.FolderNumber == Provider.FolderNumber
                && string.Equals(Datastore.ConvertTo<string>(r.Master.Columns.Contains(ConfigExD.NrsExD_File) ? r.Master.Rows[0][ConfigExD.NrsExD_File] : null, null), Path.GetFileName(path), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Stores the file for the record and saves it: a database storage takes a copy under the storage's name.</summary>
        public void AddOrUpload(string path, ExternalDocument.DocumentLocationType location, INrsInstance instance)
        {
            if (location != ExternalDocument.DocumentLocationType.Private)
                throw new NrsException("No client is connected to hand over the file " + path + ".");
            if (StorageCapabilities.ContentMode == ExternalDocumentStorageCapabilities.StorageContentMode.Content)
            {
                string stored = Path.Combine(gCache.GetDownloadPath(), "ExtDocContent", Provider.FolderNumber.ToString());
                Directory.CreateDirectory(stored);
                File.Copy(path, Path.Combine(stored, Path.GetFileName(path)), true);
                instance.Master.SetItem(0, ConfigExD.NrsExD_File, Path.GetFileName(path));
            }
            else
                instance.Master.SetItem(0, ConfigExD.NrsExD_File, path);
            instance.Update();
        }
    }

    /// <summary>The application server's own folders.</summary>
    public static partial class gCache
    {
        /// <summary>The signed-in user the function runs for (the stand-in's session has one; a test or the runner sets it).</summary>
        public static int UserNumber { get; set; }
        public static string UserName { get; set; }
        /// <summary>The user's language id.</summary>
        public static int LangID { get; set; }

        public static int GetUserNumber() => UserNumber;

        /// <summary>The server's download folder: NorisHost in this machine's temp folder.</summary>
        public static string GetDownloadPath()
        {
            string path = Path.Combine(Path.GetTempPath(), "NorisHost");
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public static partial class Files
    {
        /// <summary>A new file name of the form name_n.ext in the server's download folder.</summary>
        public static string GetTempFileName(string name, string extension, bool createFile, bool unique)
        {
            string path = Path.Combine(gCache.GetDownloadPath(), name.Replace('\\', Path.DirectorySeparatorChar) + extension);
            for (int i = 1; unique && File.Exists(path); i++)
                path = Path.Combine(gCache.GetDownloadPath(), name.Replace('\\', Path.DirectorySeparatorChar) + "_" + i + extension);
            if (createFile) File.WriteAllBytes(path, new byte[0]);
            return path;
        }
    }
}

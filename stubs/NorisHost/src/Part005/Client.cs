// Stands in for the ERP application server: the client platform, download, client file and function context members that 005 calls.
using System;
using System.IO;
using System.Linq;

namespace Noris.Srv.Platforms
{
    /// <summary>The kind of client the user works in.</summary>
    public partial class Platform { }

    /// <summary>The Windows desktop client, which reaches the user's files through IOTunnel.</summary>
    public partial class WIN32 : Platform { }
}

namespace Noris
{
    public static partial class Current
    {
        /// <summary>The client of the session: the stand-in has no Windows client, so a plain platform.</summary>
        public static Noris.Srv.Platforms.Platform Platform { get; set; } = new Noris.Srv.Platforms.Platform();
    }
}

namespace Noris.Srv
{
    /// <summary>Hands a server file to the user's browser as a download (the stand-in copies it into its download folder and notes it).</summary>
    public static partial class Download
    {
        public static void File(string path)
        {
            string target = Path.Combine(gCache.GetDownloadPath(), Path.GetFileName(path));
            if (Path.GetFullPath(target) != Path.GetFullPath(path)) System.IO.File.Copy(path, target, true);
            NorisHost.Host.AddMessage("Download", target);
        }
    }

    public static partial class IOTunnel
    {
        public static partial class File
        {
            public static string SaveFileDialog(string initialDirectory, string fileName, string filter, int filterIndex, bool overwritePrompt, string title) => throw NoClient("the file dialog");
            public static void Create(string path) => throw NoClient("client file " + path);
            public static void Append(string path, byte[] data) => throw NoClient("client file " + path);
        }
    }

    public partial class NrsCowley
    {
        /// <summary>Whether the function runs inside another function (called by it, not started by the user).</summary>
        public bool InnerCowley { get; set; }

        /// <summary>Whether the records the function runs on lie in more than one folder.</summary>
        public bool HasMoreFolders => RecordNumbers.Select(r => SqlSelect.GetFolderNumber(r)).Distinct().Count() > 1;

        /// <summary>The folder the function was started in.</summary>
        public int GetFolderNumber() => FolderNumber;
    }
}

namespace Noris.Srv
{
    public static partial class IOTunnel
    {
        public static partial class File
        {
            public static void Write(string path, Stream data) => throw NoClient("client file " + path);
        }
    }

    public static partial class ModalWindows
    {
        /// <summary>Asks for a folder of the class; returns its number (the next queued answer, else 0: none chosen).</summary>
        public static int SelectFolderClass(int classNumber) => Answer("Select a folder of class " + classNumber, 0);
    }

    public static partial class SqlSelect
    {
        public static T GetAttribute<T>(RecordId record, string attribute) => GetAttribute<T>(record.ClassNumber, record.RecordNumber, attribute);

        public static DateTime GetAttributeDateTime(int classNumber, long recordNumber, string attribute, bool entry) => GetAttributeDateTime(classNumber, recordNumber, attribute, entry, default(DateTime));
    }
}

namespace NorisHost
{
    public static partial class Database
    {
        /// <summary>Moves the stored record into the folder.</summary>
        public static void SetFolder(int classNumber, int recordNumber, int folderNumber)
        {
            if (!_Records.TryGetValue((classNumber, recordNumber), out StoredRecord record)) return;
            record.FolderNumber = folderNumber;
            Changes.Add("folder " + classNumber + "/" + recordNumber + " -> " + folderNumber);
        }
    }
}

namespace Noris.Srv
{
    public static partial class SqlSelect
    {
        /// <summary>Moves the record into the folder.</summary>
        public static void SetFolder(RecordId record, int folderNumber) => NorisHost.Database.SetFolder(record.ClassNumber, record.RecordNumber, folderNumber);
    }
}

namespace Noris.Srv
{
    /// <summary>The server's folders.</summary>
    public static partial class Directories
    {
        /// <summary>The server's temporary folder for files of the name (under the stand-in's NorisHost temp folder); created when create is set.</summary>
        public static string GetTempDirectory(string name, bool perUser, bool create)
        {
            string path = Path.Combine(Path.GetTempPath(), "NorisHost", "temp", perUser ? gCache.UserNumber.ToString() : "", name);
            if (create) System.IO.Directory.CreateDirectory(path);
            return path;
        }
    }
}

// Stands in for the ERP application server: its tunnel to the files, dialogs, clipboard and scanner of the client's machine (Noris.Srv.IOTunnel); none of these is at hand here.
using System;

namespace Noris.Srv
{
    /// <summary>
    /// The host's channel to the files, dialogs, clipboard and scanner of the client that
    /// started the function. The stand-in has none of these at hand: every request that
    /// would reach them ends with NrsException. Client plug-ins: see Plugin.
    /// </summary>
    public static partial class IOTunnel
    {
        internal static NrsException NoClient(string what) => new NrsException("No client is connected: " + what + " is not available.");

        public static partial class IOTunnelSupport
        {
            public static bool IsIOTunnelAvailable() => false;
        }

        public static partial class File
        {
            public static bool Exists(string path) => throw NoClient("client file " + path);
            public static byte[] Read(string path) => throw NoClient("client file " + path);
            public static void Write(string path, byte[] data) => throw NoClient("client file " + path);
            public static void Delete(string path) => throw NoClient("client file " + path);
            public static void Copy(string source, string destination) => throw NoClient("client file " + source);
            public static void TransferFileFromClient(string serverPath, string clientPath) => throw NoClient("client file " + clientPath);
            public static string[] OpenFileDialog(string initialDirectory, string filter, int filterIndex, bool multiSelect, bool checkFileExists, string title) => throw NoClient("the file dialog");
        }

        public static partial class Directory
        {
            public static string GetTempDirectory() => throw NoClient("the client's temp folder");
            public static bool Exists(string path) => throw NoClient("client folder " + path);
            public static void CreateDirectory(string path) => throw NoClient("client folder " + path);
        }

        public static partial class Process
        {
            public static void Start(string fileName) => throw NoClient("a client program");
        }

        public static partial class Clipboard
        {
            public static void SetData(string format, object data) => throw NoClient("the clipboard");
        }

        public static partial class ExternalServices
        {
            public static partial class Scanner
            {
                public static byte[] Scan(string format, short bits, bool showUI, short pageCount, short horizontalResolution, short verticalResolution) => throw NoClient("the scanner");
            }
        }
    }
}

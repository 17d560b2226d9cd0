// Stands in for the ERP application server: its tunnel to the client's machine (Noris.Srv.IOTunnel) and the XML strings it carries; no client is connected here.
using System;
using System.Collections.Generic;

namespace Noris.Srv
{
    /// <summary>
    /// The host's channel to the files, dialogs, clipboard, scanner and plug-ins of the client that
    /// started the function. The stand-in runs with no client connected: it says so when asked,
    /// and every request that would reach the client ends with NrsException.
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

        public static partial class Clipboard
        {
            public static void SetData(string format, object data) => throw NoClient("the clipboard");
        }

        public static partial class Plugin
        {
            /// <summary>Whether the client has the plug-in (no client, so none).</summary>
            public static bool Exists(string major, string minor) => false;

            public static XmlString Call(string major, string minor, string command, XmlString data) => throw NoClient("client plug-in " + major + "." + minor);
        }

        public static partial class ExternalServices
        {
            public static partial class Scanner
            {
                public static byte[] Scan(string format, short bits, bool showUI, short pageCount, short horizontalResolution, short verticalResolution) => throw NoClient("the scanner");
            }
        }
    }

    /// <summary>Named string values carried to and from a client plug-in.</summary>
    [Serializable]
    public partial class XmlString
    {
        private readonly Dictionary<string, string> _Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void AddXmlStr(string name)
        {
            if (!_Values.ContainsKey(name)) _Values[name] = null;
        }

        public string this[string name]
        {
            get => _Values.TryGetValue(name, out string value) ? value : null;
            set => _Values[name] = value;
        }
    }
}

// Stands in for the ERP application server's ClientUpdate web service, from which the client's WMSDownloader (017) fetches client updates; it offers the files of one folder (namespace NorisHost).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using WMSDownloader;

namespace NorisHost
{
    /// <summary>
    /// SOAP 1.1 (document/literal, namespace http://elrolia.cz/webservices/) at paths ending in
    /// clientupdate.asmx, for the calls the Downloader makes: GetMessages gives the message codes back as
    /// their texts; GetClientManifestInfo the update manifest, which lists every file of Folder as a
    /// direct update with its CRC-32; LoadClientFile one of those files (not zipped), or an error message.
    /// Without a folder the manifest lists no file.
    /// </summary>
    public static class ClientUpdateServer
    {
        private static readonly XNamespace Ns = "http://elrolia.cz/webservices/";
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        /// <summary>The folder whose files are offered as the client's update (--update folder).</summary>
        public static string Folder;

        public static void Answer(HttpListenerContext context)
        {
            XElement response;
            try
            {
                XElement call = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
                string method = call.Name.LocalName;
                object result;
                if (method == "GetMessages")
                    result = call.Element(Ns + "codes").Elements(Ns + "string").Select(code => new XElement(Ns + "string", code.Value));
                else if (method == "GetClientManifestInfo")
                    result = new object[] { new XElement(Ns + "WasError", false), new XElement(Ns + "Data", Convert.ToBase64String(Encoding.UTF8.GetBytes(Manifest().ToString()))) };
                else if (method == "LoadClientFile")
                    result = LoadFile((string)call.Element(Ns + "fileName"));
                else
                    throw new InvalidOperationException("No method " + method + " at ClientUpdate.asmx.");
                Console.WriteLine("/clientupdate.asmx " + method);
                response = new XElement(Ns + (method + "Response"), new XElement(Ns + (method + "Result"), result));
                context.Response.StatusCode = 200;
            }
            catch (Exception ex)
            {
                Console.WriteLine("/clientupdate.asmx: " + ex.Message);
                response = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", ex.Message));
                context.Response.StatusCode = 500;
            }
            ServiceGateServer.Reply(context, response);
        }

        private static string[] Files() => Folder == null ? new string[0] : Directory.GetFiles(Folder).OrderBy(f => f, StringComparer.Ordinal).ToArray();

        /// <summary>UpdateManifest/Files/DirectUpdate/File name, crc in the manifest namespace the Downloader reads.</summary>
        public static XElement Manifest()
        {
            XNamespace mu = Downloader._ManifestXsdSchemaUrl;
            return new XElement(mu + "UpdateManifest", new XElement(mu + "Files", new XElement(mu + "DirectUpdate",
                Files().Select(f => new XElement(mu + "File", new XAttribute("name", Path.GetFileName(f)), new XAttribute("crc", Crc(File.ReadAllBytes(f))))))));
        }

        private static object[] LoadFile(string name)
        {
            string file = Files().FirstOrDefault(f => Path.GetFileName(f) == name);
            if (file == null)
                return new object[] { new XElement(Ns + "ErrorMessage", "No file " + name + " in the update.") };
            return new object[] { new XElement(Ns + "Data", Convert.ToBase64String(File.ReadAllBytes(file))), new XElement(Ns + "Name", name),
                new XElement(Ns + "Modified", XmlConvert.ToString(File.GetLastWriteTimeUtc(file), XmlDateTimeSerializationMode.Utc)), new XElement(Ns + "ZipUsed", false) };
        }

        /// <summary>CRC-32 (IEEE) of the content, as eight hex digits.</summary>
        private static string Crc(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            return (~crc).ToString("X8");
        }
    }
}

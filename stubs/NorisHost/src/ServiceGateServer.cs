// Stands in for the ERP application server's ServiceGate web service (with its Data service): a small SOAP server on this machine that hands each request to the plug-ins through the host (namespace NorisHost).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Noris.Srv;
using Noris.Srv.ServiceGate;

namespace NorisHost
{
    /// <summary>
    /// SOAP 1.1 (document/literal, namespace http://elrolia.cz/webservices/) at paths ending in
    /// data.asmx — GetInfo: GETREDIRECTINFO gives this server's URL, GETPROFILES the profiles (data
    /// file line "config 0 0 profiles=A;B", else one profile WMS) — and servicegate.asmx — LogOn
    /// (every user is accepted), LogOff, KeepAlive, ProcessXml: INSERTUPDATE and DELETE go to
    /// ServiceGateProcessor, RUN calls the function registered under FUNCTIONID (or FUNCTIONNAME of
    /// CLASSID) with the RECORDs, the other attributes as parameters and the USERDATA data stores,
    /// and answers RUNRESULT with OUTPUTPARAMS, RESULTEDRECORDS and the messages (auditlog), or
    /// STATE FAIL with DETAIL errorMessage. Requests are handled one at a time.
    /// </summary>
    public sealed class ServiceGateServer : IDisposable
    {
        private const string Namespace = "http://elrolia.cz/webservices/";
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly string[] RunAttributes = { "CLASSID", "FOLDERID", "FUNCTIONID", "FUNCTIONNAME" };
        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>
        {
            { "string", typeof(string) }, { "int", typeof(int) }, { "long", typeof(long) }, { "short", typeof(short) },
            { "decimal", typeof(decimal) }, { "double", typeof(double) }, { "float", typeof(float) },
            { "boolean", typeof(bool) }, { "dateTime", typeof(DateTime) }, { "base64Binary", typeof(byte[]) }
        };

        private readonly HttpListener _Listener = new HttpListener();
        private readonly HashSet<string> _Sessions = new HashSet<string>();
        private readonly string _Url;

        /// <param name="url">http://127.0.0.1:PORT/ — only this machine is served.</param>
        public ServiceGateServer(string url)
        {
            Uri uri = new Uri(url);
            if (!uri.IsLoopback)
                throw new ArgumentException("The stand-in serves this machine only: use http://127.0.0.1:PORT/.", nameof(url));
            _Url = url.TrimEnd('/');
            _Listener.Prefixes.Add(uri.GetLeftPart(UriPartial.Authority) + "/");
        }

        public void Start()
        {
            _Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private volatile bool _Disposed;

        public void Dispose()
        {
            _Disposed = true;
            _Listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = _Listener.GetContext(); }
                catch (Exception) when (_Disposed || !_Listener.IsListening) { return; }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.ToLowerInvariant();
            if (path.EndsWith("/clientupdate.asmx")) { ClientUpdateServer.Answer(context); return; }
            XElement response;
            try
            {
                XElement call = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
                string method = call.Name.LocalName;
                Func<string, string> arg = name => (string)call.Element(XName.Get(name, Namespace)) ?? "";
                string result;
                if (path.EndsWith("/data.asmx") && method == "GetInfo")
                    result = GetInfo(arg("myCode"), arg("myValue"));
                else if (path.EndsWith("/servicegate.asmx") && method == "LogOn")
                    result = LogOn();
                else if (path.EndsWith("/servicegate.asmx") && method == "LogOff")
                    result = _Sessions.Remove(arg("sessionToken")) ? "" : "ERROR: unknown session";
                else if (path.EndsWith("/servicegate.asmx") && method == "KeepAlive")
                    result = _Sessions.Contains(arg("sessionToken")) ? _Sessions.Count.ToString() : "0";
                else if (path.EndsWith("/servicegate.asmx") && method == "ProcessXml")
                    result = _Sessions.Contains(arg("sessionToken"))
                        ? Process(arg("inputXml"))
                        : Fail("RUNRESULT", "APPLICATION", "ERROR: ServerToClientData is null. Session is not defined on server.").ToString();
                else
                    throw new InvalidOperationException("No method " + method + " at " + path + ".");
                Console.WriteLine(path + " " + method + ": " + (result.Length > 300 ? result.Substring(0, 300) + "…" : result));
                response = new XElement(XName.Get(method + "Response", Namespace), new XElement(XName.Get(method + "Result", Namespace), result));
                context.Response.StatusCode = 200;
            }
            catch (Exception ex)
            {
                Console.WriteLine(path + ": " + ex.Message);
                response = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", ex.Message));
                context.Response.StatusCode = 500;
            }
            Reply(context, response);
        }

        /// <summary>Sends the SOAP envelope around the response.</summary>
        internal static void Reply(HttpListenerContext context, XElement response)
        {
            XElement envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", response));
            byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting));
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private string GetInfo(string code, string value)
        {
            switch (code)
            {
                case "GETREDIRECTINFO":
                    return _Url;
                case "GETPROFILES":
                    string delimiter = value.StartsWith("delimiter=") ? value.Substring("delimiter=".Length) : ";";
                    return string.Join(delimiter, Database.GetConfiguration(0, 0).Get("profiles", "WMS").ToString().Split(';'));
                default:
                    return "ERROR: unknown code " + code;
            }
        }

        private string LogOn()
        {
            string token = Guid.NewGuid().ToString("N");
            _Sessions.Add(token);
            return token;
        }

        /// <summary>Processes a ServiceGate request as the server does; returns the answer XML.</summary>
        public static string Process(string inputXml)
        {
            XElement request = XDocument.Parse(inputXml).Root;
            switch (request.Name.LocalName)
            {
                case "INSERTUPDATE":
                case "DELETE":
                    return new ServiceGateProcessor().ProcessRequest(inputXml);
                case "RUN":
                    return Run(request).ToString();
                case "BROWSE":
                    return Browse(request).ToString();
                case "PRINT":
                    // Recorded, not printed: no printer is at hand.
                    Printed.Add("report " + request.Attribute("reportId")?.Value + " of class " + request.Attribute("CLASSID")?.Value + " records "
                        + string.Join(",", request.Descendants("RECORD").Select(r => (string)r.Attribute("SUBJECTID"))) + " to " + request.Attribute("target")?.Value
                        + " " + request.Attribute("printerName")?.Value + " x" + request.Attribute("copies")?.Value);
                    return new XElement("PRINTRESULT", new XAttribute("STATE", "SUCCESS")).ToString();
                default:
                    return Fail(request.Name.LocalName + "RESULT", "SYSTEM", "The host stand-in serves no " + request.Name.LocalName + " requests.").ToString();
            }
        }

        private static XElement Run(XElement request)
        {
            Host.Messages.Clear();
            XElement result;
            try
            {
                int functionNumber = Int(request, "FUNCTIONID");
                int folder = Int(request, "FOLDERID");
                int[] records = request.Elements("RECORD").Select(r => Int(r, "SUBJECTID")).ToArray();
                Dictionary<string, object> parameters = request.Attributes().Where(a => !RunAttributes.Contains(a.Name.LocalName))
                    .ToDictionary(a => a.Name.LocalName, a => (object)a.Value);
                // Parameters kept in a stored record (storedParams): its header values, as NrsCowley.Initialize(…, RecordId) takes them.
                foreach (Database.StoredRecord stored in request.Elements("storedParams").Elements("RECORD").Select(r => Database.Load(Int(r, "CLASSID"), Int(r, "SUBJECTID"))).Where(r => r != null))
                    foreach (DataColumn column in stored.Master.Columns)
                        if (!parameters.ContainsKey(column.ColumnName)) parameters[column.ColumnName] = stored.Master.Rows[0][column];
                List<Datastore> userData = request.Elements("USERDATA").Elements("Datastores").Elements("Datastore").Select(ReadDatastore).ToList();
                NrsCowley cowley = functionNumber > 0
                    ? Host.Call(functionNumber, records, parameters, userData, folder)
                    : Host.Call(Int(request, "CLASSID"), (string)request.Attribute("FUNCTIONNAME"), records, parameters, userData, folder);
                result = new XElement("RUNRESULT", new XAttribute("STATE", "SUCCESS"),
                    new XElement("OUTPUTPARAMS", new XElement("Datastores", WriteDatastore(cowley.OutputParams))),
                    new XElement("RESULTEDRECORDS", cowley.ResultSet.Select(r => new XElement("RECORD", new XAttribute("CLASSID", cowley.ResultSetClass), new XAttribute("SUBJECTID", r)))));
            }
            catch (Exception ex)
            {
                result = Fail("RUNRESULT", ex is NrsException ? "APPLICATION" : "SYSTEM", ex.Message);
            }
            if (Host.Messages.Count > 0)
                result.Add(new XElement("auditlog", new XAttribute("id", 0),
                    new XAttribute("state", (string)result.Attribute("STATE") == "FAIL" ? "fail" : Host.Messages.Any(m => m.StartsWith("Warning")) ? "successWithWarning" : "success"),
                    Host.Messages.Select(m => new XElement("entry", new XAttribute("level", "application"),
                        new XAttribute("severity", m.Substring(0, m.IndexOf(':')).ToLowerInvariant()), new XElement("text", m.Substring(m.IndexOf(':') + 2))))));
            return result;
        }

        /// <summary>The PRINT requests answered, one line each (report, class, records, target, copies).</summary>
        public static List<string> Printed { get; } = new List<string>();

        /// <summary>
        /// A BROWSE of a template or view is answered with the rows the data registered for
        /// "browse template|view NUMBER folder FOLDER" (sql block), filtered by the rowFilter's
        /// Equal/NotEqual/StartsWith/Contains conditions and cut to the 1-based bounds (upper 0 or -1: to the end).
        /// </summary>
        private static XElement Browse(XElement request)
        {
            XElement id = request.Element("browseId");
            Datastore rows = Database.Query("browse " + (string)id?.Attribute("type") + " " + (string)id?.Attribute("number") + " folder " + (string)request.Attribute("folderId"), null);
            List<DataRow> found = rows.Rows.Cast<DataRow>().Where(row => request.Elements("rowFilter").Elements("items").Elements("item").All(item =>
            {
                XElement condition = item.Elements().Skip(1).First();
                string value = Convert.ToString(row[(string)item.Element("column").Attribute("name")], CultureInfo.InvariantCulture), wanted = condition.Elements().First().Value;
                switch ((string)condition.Attribute("operator"))
                {
                    case "Equal": return value == wanted;
                    case "NotEqual": return value != wanted;
                    case "StartsWith": return value.StartsWith(wanted, StringComparison.OrdinalIgnoreCase);
                    case "Contains": return value.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0;
                    default: throw new NotSupportedException("The host stand-in does not filter browses by " + (string)condition.Attribute("operator") + ".");
                }
            })).ToList();
            int lower = Int(request.Element("bounds") ?? request, "lower"), upper = Int(request.Element("bounds") ?? request, "upper");
            found = found.Skip(Math.Max(lower - 1, 0)).Take(upper > 0 ? Math.Max(upper - Math.Max(lower, 1) + 1, 0) : int.MaxValue).ToList();
            DataTable answer = rows.Clone();
            found.ForEach(row => answer.ImportRow(row));
            XElement datastore = WriteDatastore(answer);
            foreach (XElement row in datastore.Descendants("DataRow"))
                row.ReplaceAll(row.Elements().Select(cell => new XAttribute(cell.Name, cell.Value)));
            return new XElement("BROWSERESULT", new XAttribute("STATE", "SUCCESS"),
                new XElement("browse", new XAttribute("id", (string)id?.Attribute("number") ?? ""), new XAttribute("folderId", (string)request.Attribute("folderId") ?? ""),
                    new XElement("rowsInfo", new XAttribute("totalIndexCount", answer.Rows.Count)),
                    new XElement("columnsInfo", answer.Columns.Cast<DataColumn>().Select(c => new XElement("column",
                        new XAttribute("name", XmlConvert.EncodeName(c.ColumnName)), new XAttribute("headerText", c.ColumnName), new XAttribute("visible", "true")))),
                    new XElement("data", datastore)));
        }

        private static XElement Fail(string name, string level, string text) =>
            new XElement(name, new XAttribute("STATE", "FAIL"), new XElement("DETAIL", new XAttribute("LEVEL", level), new XAttribute("errorMessage", text)));

        private static int Int(XElement e, string name) => e.Attribute(name) == null ? 0 : int.Parse(e.Attribute(name).Value, CultureInfo.InvariantCulture);

        /// <summary>A USERDATA data store: Definition/Columns/Column Name, DataType; DataRows/DataRow with one element a non-null cell.</summary>
        private static Datastore ReadDatastore(XElement element)
        {
            Datastore ds = new Datastore((string)element.Attribute("TableName"));
            foreach (XElement column in element.Elements("Definition").Elements("Columns").Elements("Column"))
                ds.Columns.Add((string)column.Attribute("Name"), Types.TryGetValue((string)column.Attribute("DataType"), out Type type) ? type : typeof(string));
            foreach (XElement dataRow in element.Elements("DataRows").Elements("DataRow"))
            {
                DataRow row = ds.NewRow();
                foreach (XElement cell in dataRow.Elements())
                    row[cell.Name.LocalName] = ds.Columns[cell.Name.LocalName].DataType == typeof(byte[])
                        ? Convert.FromBase64String(cell.Value)
                        : Datastore.ToColumn(cell.Value, ds.Columns[cell.Name.LocalName].DataType);
                ds.Rows.Add(row);
            }
            return ds;
        }

        /// <summary>An output data store as XmlResult reads it: TableName "name#rows", encoded column names, null cells left out.</summary>
        private static XElement WriteDatastore(DataTable table)
        {
            Func<DataColumn, string> name = c => XmlConvert.EncodeName(c.ColumnName);
            return new XElement("Datastore", new XAttribute("TableName", table.TableName + "#" + table.Rows.Count),
                new XElement("Definition", new XElement("Columns", table.Columns.Cast<DataColumn>().Select(c => new XElement("Column",
                    new XAttribute("Name", name(c)), new XAttribute("DataType", Types.FirstOrDefault(t => t.Value == c.DataType).Key ?? "string"))))),
                new XElement("DataRows", table.Rows.Cast<DataRow>().Select(row => new XElement("DataRow",
                    table.Columns.Cast<DataColumn>().Where(c => row[c] != DBNull.Value).Select(c => new XElement(name(c),
                        row[c] is byte[] bytes ? Convert.ToBase64String(bytes)
                        : row[c] is DateTime date ? date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                        : Convert.ToString(row[c], CultureInfo.InvariantCulture)))))));
        }
    }
}

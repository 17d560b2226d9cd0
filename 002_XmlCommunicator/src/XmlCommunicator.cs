using System;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.Xml;

namespace XmlCommunicator
{
    /// <summary>
    /// Class with main methods.
    /// </summary>
    public class XmlCommunicator
    {
        /// <summary>
        /// The XML declaration string is declared here but not used by the methods shown.
        /// </summary>
        private const string _XMLHeader = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
        /// <summary>
        /// Class number of the stock item card (016 Classes.KmenovaKartaZbozi).
        /// </summary>
        public const int C_trida_kmenova_polozka = 343;

        #region support conversions

        /// <summary>
        /// Converts to decimal. If conversion fails, the method returns def.
        /// </summary>
        /// <param name="source">Object to convert.</param>
        /// <param name="def">Default value.</param>
        /// <returns>Decimal.</returns>
        public static decimal ConvertToDecimal(object source, decimal def)
        {
            try
            {
                // Invariant culture is cloned because its own number format is read-only.
                CultureInfo culture = CultureInfo.InvariantCulture.Clone() as CultureInfo;
                culture.NumberFormat.NumberDecimalSeparator = ".";
                // Commas become dots, so "1,5" and "1.5" both give 1.5. A null source or
                // unparseable text returns def.
                return Convert.ToDecimal(source.ToString().Replace(",", "."), culture);
            }
            catch
            {
                return def;
            }            
        }

        /// <summary>
        /// Converts the yymmdd value as string (rrmmdd) to the System.DateTime.
        /// </summary>
        /// <param name="rrmmdd">yymmdd as string.</param>
        /// <returns>DateTime.</returns>
        public static DateTime ConvertToDateTime(string rrmmdd)
        {
            // Only years 2000 to 2099 result: "240315" gives 15 March 2024. Text shorter than six
            // characters or a date that does not exist throws.
            int year = Convert.ToInt32("20" + rrmmdd.Substring(0, 2));
            int month = Convert.ToInt32(rrmmdd.Substring(2, 2));
            int day = Convert.ToInt32(rrmmdd.Substring(4, 2));

            return new DateTime(year, month, day);
        }
        
        /// <summary>
        /// Converts the XML data type as string (int, double, decimal, ...) to the common C# type that corresponds to the XML type.
        /// If XML data does not exist in the C#, the method throws an exception.
        /// </summary>
        /// <param name="type">XML data type as a string.</param>
        /// <returns>Type.</returns>
        public static Type XmlDataTypeNameInverse(string type)
        {
            switch (type)
            {
                // "_" pairs with the same Char mapping in XmlDataTypeName, so the two methods
                // round-trip.
                case "_": return typeof(Char);
                case "base64Binary": return typeof(byte[]);
                case "dateTime": return typeof(DateTime);
                case "duration": return typeof(TimeSpan);
                case "decimal": return typeof(Decimal);
                case "boolean": return typeof(Boolean);
                case "float": return typeof(Single);
                case "double": return typeof(Double);
                // XML "byte" is signed, so it maps to SByte; "unsignedByte" maps to Byte.
                case "byte": return typeof(SByte);
                case "unsignedByte": return typeof(Byte);
                case "short": return typeof(Int16);
                case "int": return typeof(Int32);
                case "long": return typeof(Int64);
                case "unsignedShort": return typeof(UInt16);
                case "unsignedInt": return typeof(UInt32);
                case "unsignedLong": return typeof(UInt64);
                case "anyURI": return typeof(Uri);
                case "hexBinary": return typeof(SqlBinary);
                case "string": return typeof(String);
                case "anyType": return typeof(Object);
                // Unknown names throw, while the reverse method returns an empty string.
                default: throw new ArgumentException(String.Format("Invalid type '{0}'", type), "type");
            }
        }

        /// <summary>
        /// Converts the XML data type as C# Type to the Xml data type.
        /// </summary>
        /// <param name="type">Type to be converted to the Xml type.</param>
        /// <returns>Xml data type.</returns>
        public static string XmlDataTypeName(Type type)
        {
            // Several Sql* types collapse to one XML name, so converting back returns the plain
            // CLR type, for example SqlMoney to "decimal" to Decimal.
            if (type == typeof(Char))
            {
                return "_";
            }
            else if (type == typeof(Byte[]) || type == typeof(SqlBytes))
            {
                return "base64Binary";
            }
            else if (type == typeof(DateTime) || type == typeof(SqlDateTime))
            {
                return "dateTime";
            }
            else if (type == typeof(TimeSpan))
            {
                return "duration";
            }
            else if (type == typeof(Decimal) || type == typeof(SqlDecimal) || type == typeof(SqlMoney))
            {
                return "decimal";
            }
            else if (type == typeof(Int32))
            {
                return "int";
            }
            else if (type == typeof(Boolean) || type == typeof(SqlBoolean))
            {
                return "boolean";
            }
            else if (type == typeof(Single) || type == typeof(SqlSingle))
            {
                return "float";
            }
            else if (type == typeof(Double) || type == typeof(SqlDouble))
            {
                return "double";
            }
            else if (type == typeof(SByte) || type == typeof(SqlByte))
            {
                return "byte";
            }
            else if (type == typeof(Byte))
            {
                return "unsignedByte";
            }
            else if (type == typeof(Int16) || type == typeof(SqlInt16))
            {
                return "short";
            }
            else if (type == typeof(Int32) || type == typeof(SqlInt32))
            {
                return "int";
            }
            else if (type == typeof(Int64) || type == typeof(SqlInt64))
            {
                return "long";
            }
            else if (type == typeof(UInt16))
            {
                return "unsignedShort";
            }
            else if (type == typeof(UInt32))
            {
                return "unsignedInt";
            }
            else if (type == typeof(UInt64))
            {
                return "unsignedLong";
            }
            else if (type == typeof(Uri))
            {
                return "anyURI";
            }
            else if (type == typeof(SqlBinary))
            {
                return "hexBinary";
            }
            else if (type == typeof(String) || type == typeof(SqlGuid) || type == typeof(SqlString) ||
                type == typeof(SqlChars))
            {
                return "string";
            }
            else if (type == typeof(Object) || type == typeof(SqlXml))
            {
                return "anyType";
            }
            else
            {
                // Types without a mapping give an empty string rather than an exception.
                return String.Empty;
            }

        }

        #endregion

        /// <summary>
        /// Type of return from the XmlQuerySelect.
        /// </summary>
        public enum XmlQuerySelectTypes { ADORECORDSET, DATASET, RECORDIDS, RECORDS };

        /// <summary>
        /// Executes XML request.
        /// </summary>
        /// <param name="c">XmlConnector.</param>
        /// <param name="classId">ClassID.</param>
        /// <param name="type">XmlQuerySelectTypes.</param>
        /// <param name="select">Select query.</param>
        /// <returns>Returns string with Xml data.</returns>
        public static string XmlQuerySelect(XmlConnector c, int classId, XmlQuerySelectTypes type, string select)
        {
            XmlDocument xml = new XmlDocument();

            XmlElement elem = xml.CreateElement("QUERYSELECT");
            // The enum member name is sent literally, for example "DATASET".
            elem.SetAttribute("RESULTTYPE", type.ToString());
            elem.SetAttribute("CLASSID", classId.ToString());
            elem.SetAttribute("SELECT", select);

            // The element is sent without an XML declaration and without being appended to the
            // document.
            string result = c.ProcessXml(elem.OuterXml);
            return result;
        }

        /// <summary>
        /// Implementation of the XmlQuerySelect method. Converts returned string with Xml data to the System.Data.DataTable.
        /// </summary>
        /// <param name="c">XmlConnector.</param>
        /// <param name="classId">ClassID.</param>
        /// <param name="type">XmlQuerySelectTypes.</param>
        /// <param name="select">Select query.</param>
        /// <returns>Returns DataTable with Xml data.</returns>
        public static DataTable XmlQuerySelectDT(XmlConnector c, int classId, XmlQuerySelectTypes type, string select)
        {
            string XMLresult = XmlQuerySelect(c, classId, type, select);
            // The reply is read as a table named "Table1".
            DataTable dt = MyXmlReader.ReadToDataTable(XMLresult, "Table1");
            foreach (DataColumn dc in dt.Columns)
            {
                // Column names come back XML-encoded; decoding turns "_x0020_" into a space, for
                // example.
                dc.ColumnName = XmlConvert.DecodeName(dc.ColumnName);
            }
            return dt;
        }

        /// <summary>
        /// Retrieves XML request as a string.
        /// </summary>
        /// <param name="c">XmlConnector.</param>
        /// <param name="classId">ClassID.</param>
        /// <param name="folderId">FolderID.</param>
        /// <param name="subjectId">SubjectID.</param>
        /// <returns>Returns XML request as a string.</returns>
        public static string XmlRetrieveXml(XmlConnector c, int classId, int folderId, int subjectId)
        {
            XmlDocument xml = new XmlDocument();
            XmlElement root;
            // A SubjectID of 0 means a new blank record for the class and folder is requested
            // instead of an existing one.
            if (subjectId != 0) {
                root = xml.CreateElement("RETRIEVE");
                xml.AppendChild(root);
                XmlElement selement = xml.CreateElement("RECORD");
                selement.SetAttribute("CLASSID", classId.ToString());
                selement.SetAttribute("SUBJECTID", subjectId.ToString());                
                // The root has no other children at this point, so prepending has the same effect
                // as appending.
                xml.DocumentElement.PrependChild(selement);
            }
            else {
                root = xml.CreateElement("NEW");
                root.SetAttribute("CLASSID", classId.ToString());
                root.SetAttribute("FOLDERID", folderId.ToString());
                xml.AppendChild(root);
            }            

            string strResult = c.ProcessXml(xml.OuterXml);
            return strResult;
        }

        /// <summary>
        /// Inserts or updates record with given Xml data.
        /// </summary>
        /// <param name="c">XmlConnector.</param>
        /// <param name="xmlIn">Input Xml data.</param>
        /// <returns>XmlResult.</returns>
        public static XmlResult XmlInsertUpdate(XmlConnector c, string xmlIn)
        {
            XmlDocument xml = new XmlDocument();
            XmlElement elem = xml.CreateElement("INSERTUPDATE");
            // xmlIn has to be well-formed XML content, for example RECORD elements, or setting
            // InnerXml throws before anything is sent.
            elem.InnerXml = xmlIn;
            xml.AppendChild(elem);
            string strResult = c.ProcessXml(xml.OuterXml);
            XmlResult result = new XmlResult(strResult);
            // Application failures are checked before system failures, so when both are set, the
            // application text is reported.
            if ( result.IsNotEmpty(result.FailTextApp) || result.IsNotEmpty(result.FailTextAppDetail))
                throw new UnsuccessfulXmlDataException(result.FailTextApp, result.FailTextAppDetail, null);
            if (result.IsNotEmpty(result.FailTextSys) || result.IsNotEmpty(result.FailTextSysDetail))
                throw new UnsuccessfulXmlDataException(result.FailTextSys, result.FailTextSysDetail, null);
         
            return result;

        }

        /// <summary>
        /// Retrieves Xml and converts it to the NInstance.
        /// </summary>
        /// <param name="c">XmlConnector.</param>
        /// <param name="classId">ClassID.</param>
        /// <param name="folderId">FolderID.</param>
        /// <param name="subjectId">SubjectID.</param>
        /// <returns>NInstance.</returns>
        public static NInstance XmlRetrieve(XmlConnector c, int classId, int folderId, int subjectId)
        {
            string xml = XmlRetrieveXml(c, classId, folderId, subjectId);

            NInstance ni = new NInstance();
            // The retrieved text is parsed as-is, without any failure check.
            ni.FillInstance(xml);

            return ni;
        }

        /// <summary>
        /// Exception raised inside of the XmlInsertUpdate method. Throws when Application fail or System fail text is not empty after XML data processing.
        /// </summary>
        public class UnsuccessfulXmlDataException : ApplicationException
        {
            /// <summary>
            /// Exception text.
            /// </summary>
            public string Text;
            /// <summary>
            /// Exception detail.
            /// </summary>
            public string Detail;

            /// <summary>
            /// Creates new UnsuccessfulXmlDataException.
            /// </summary>
            /// <param name="text">Exception text.</param>
            /// <param name="detail">Exception detail.</param>
            /// <param name="innerException">Inner exception.</param>
            public UnsuccessfulXmlDataException(string text, string detail, System.Exception innerException = null)
                : base("Chyba zpracování XML zprávy: " + text, innerException)
            {
                Text = text;
                Detail = detail;
            }
        }

    }
}

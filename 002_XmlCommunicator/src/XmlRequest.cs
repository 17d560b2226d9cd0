using System;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace XmlCommunicator
{
    /// <summary>
    /// Generick parent for XML requests.
    /// </summary>
    public abstract class XmlRequest
    {
        /// <summary>
        /// Returns message name 
        /// </summary>
        /// <returns>Message name.</returns>
        internal abstract string MessageName();

        /// <summary>
        /// Writes message attributes.
        /// </summary>
        /// <param name="writer">XmlWriter.</param>
        internal abstract void WriteMessageAttributes(XmlWriter writer);

        /// <summary>
        /// Ad Hoc filter.
        /// </summary>
        public AdHocFilter AHFilter { get { return _AHFilter; } set { _AHFilter = value; } }
        /// <summary>
        /// Writes Ad Hoc Filter.
        /// </summary>
        /// <param name="writer">XmlWriter.</param>
        protected virtual void WriteAdHocFilter(XmlWriter writer)
        {
            // No FILTER element is written when no filter is set, so a request can be sent with
            // records only.
            if (_AHFilter != null) _AHFilter.WriteFilter(writer);
        }

        /// <summary>
        /// Specifies record. Usaully one.
        /// </summary>
        public List<Record> Records { get { return _Records; } set { _Records = value; } }
        /// <summary>
        /// Writes records.
        /// </summary>
        /// <param name="writer">XmlWriter.</param>
        protected virtual void WriteRecords(XmlWriter writer)
        {
            // Records are written in list order; an empty list writes no RECORD element, and a
            // null list throws here.
            foreach (Record pRecord in _Records)
            {
                pRecord.WriteRecord(writer);
            }
        }

        /// <summary>
        /// Default XmlWriter settings. Indent = true, CheckCharaters = true, NewLineOnAttributes = true.
        /// </summary>
        /// <returns>XmlWriterSettings.</returns>
        public static XmlWriterSettings GetXmlWriterSettings()
        {
            XmlWriterSettings pSettings = new XmlWriterSettings();
            // Text containing characters invalid in XML throws on write instead of being sent,
            // which is why attribute values pass through CleanInvalidXmlChars first.
            pSettings.CheckCharacters = true;
            pSettings.Indent = true;
            // Attributes go on separate lines only for readability; the receiver sees the same XML
            // either way.
            pSettings.NewLineOnAttributes = true;
            return pSettings;
        }

        /// <summary>
        /// Cleans XML document from invalid chars.
        /// </summary>
        /// <param name="text">Text to clean.</param>
        /// <returns>Cleaned text.</returns>
        public static string CleanInvalidXmlChars(string text)
        {
            // From xml spec valid chars:
            // #x9 | #xA | #xD | [#x20-#xD7FF] | [#xE000-#xFFFD] | [#x10000-#x10FFFF] 	
            // any Unicode character, excluding the surrogate blocks, FFFE, and FFFF.
            // [#x10000-#x10FFFF] stands in a .NET string as a surrogate pair, which is kept whole.
            String re = @"[\uD800-\uDBFF][\uDC00-\uDFFF]|[^\u0009\u000A\u000D\u0020-\uD7FF\uE000-\uFFFD]";
            // Every character outside the allowed set is removed, not replaced, so the text can
            // get shorter. A null text throws here.
            return Regex.Replace(text, re, m => m.Length == 2 ? m.Value : "");
        }
        
        /// <summary>
        /// Creates XML document.
        /// </summary>
        /// <returns>XML document.</returns>
        public string GetXML()
            {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter xmlWriter = XmlWriter.Create(sb, GetXmlWriterSettings()))
                {
                // The order of the steps below is the order of the message body: element,
                // attributes, then records, then the filter. Attributes must be written before any
                // child element, or XmlWriter throws.
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement(MessageName());
                WriteMessageAttributes(xmlWriter);
                WriteRecords(xmlWriter);
                WriteAdHocFilter(xmlWriter);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
                // The StringBuilder is filled only when the writer is flushed, so the text is read
                // after Close.
                xmlWriter.Close();
                return sb.ToString();
                }
            }
        /// <summary>
        /// Process. Creates XML and sends them to the server over the XmlConnector.
        /// </summary>
        /// <param name="server">XmlConnector.</param>
        /// <returns>XmlResult.</returns>
        public XmlResult Process(XmlConnector server)
        {
            // The reply text is wrapped in an XmlResult without any check for failure; callers
            // have to inspect it themselves.
            string result = server.ProcessXml(GetXML());
            XmlResult pXml = new XmlResult(result);
            return pXml;
        }

        /// <summary>
        /// The list starts out empty, so adding records never needs a null check.
        /// </summary>
        private List<Record> _Records = new List<Record>();
        private AdHocFilter _AHFilter = null;

        /// <summary>
        /// Creates new XmlRequest instance.
        /// </summary>
        protected XmlRequest() { }
    }
}

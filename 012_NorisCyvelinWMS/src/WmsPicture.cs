/*
 * A picture written as a Picture element whose bytes go inside it as base64 text, with an optional
 * Url attribute.
 */
using System; 
using System.Xml;

namespace Noris.Cyvelin.WMS
{
    [Serializable]
    public class WmsPicture : WmsControl
    {
        public string Url;
        public byte[] Data;

        public WmsPicture(string id, string url) { ID = id; Url = url;}
        public WmsPicture(string id, byte[] data) { ID = id; Data = data; }
        public WmsPicture(string id) { ID = id; }

        public override void WriteXmlAttributes(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            if (!String.IsNullOrEmpty(Url)) writer.WriteAttributeString("Url", Url);
        }

        public override void WriteXmlElement(XmlWriter writer)
        {
            // Only byte data produces output: a picture built with just a Url, or with null or
            // empty data, writes nothing, and child controls are never written.
            if (Data != null && Data.Length>0 && !Invisible)
            {
                writer.WriteStartElement(WriteToXmlName());
                WriteXmlAttributes(writer);
                writer.WriteBase64(Data, 0, Data.Length);
                writer.WriteEndElement();
            }
        }

        public override string WriteToXmlName() { return "Picture"; }
    }
}

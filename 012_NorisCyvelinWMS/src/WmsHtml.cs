/*
 * Wraps an HTML fragment as a NestedHtml element. The content is written raw, unescaped, inside
 * the element, and also escaped as the Content attribute.
 */
using System; 
using System.Xml;

namespace Noris.Cyvelin.WMS
{
    [Serializable]
    public class WmsHtml : WmsControl
    {
        public string Content = ""; 

        public WmsHtml(string id, string contens) { ID = id; Content = contens; }

        public WmsHtml(string content) { Content = content; }

        public override void WriteXmlAttributes(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            if (!String.IsNullOrEmpty(Content)) writer.WriteAttributeString("Content", Content.ToString());
        }

        public override void WriteXmlElement(XmlWriter writer)
        {  
            // Nothing is written when the content is empty or the control is invisible, and child
            // controls are never written.
            if (!String.IsNullOrEmpty(Content) && !Invisible )
            {
                writer.WriteStartElement(WriteToXmlName()); WriteXmlAttributes(writer);
                writer.WriteRaw(Content);
                writer.WriteEndElement();
            }
        }

        public override string WriteToXmlName() { return "NestedHtml"; }
    }
}

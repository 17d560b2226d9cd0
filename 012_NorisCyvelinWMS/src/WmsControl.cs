/*
 * Base of every control in the form tree. WriteXmlElement walks the tree depth-first: start
 * element, attributes, then each non-null child, then end element. An invisible control is skipped
 * together with its whole subtree. ContainsControl gathers every control with a non-blank ID into
 * a dictionary and checks whether the given control is among them.
 */
using System; 
using System.Xml;
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    [Serializable]
    public abstract class WmsControl 
    {
        public List<WmsControl> Controls = new List<WmsControl>();

        public abstract string WriteToXmlName();

        public string ID { get; protected set; } 

        public string Text { get; set; } = "";

        public string Dock = "Top";

        public bool Invisible = false;
 
        public virtual void WriteXmlAttributes(XmlWriter writer)
        {
            if (!String.IsNullOrWhiteSpace(ID)) writer.WriteAttributeString("ID", ID);

            if (!String.IsNullOrWhiteSpace(Text)) writer.WriteAttributeString("Text", Text);
        }

        public virtual void WriteXmlElement(XmlWriter writer)
        {
            if (!Invisible)
            {
                writer.WriteStartElement(WriteToXmlName());
                WriteXmlAttributes(writer);
                foreach (WmsControl c in Controls) if (c != null) c.WriteXmlElement(writer);
                writer.WriteEndElement();
            }
        }

        protected void IdControls(Dictionary<string, WmsControl> dic)
        {
            // Dictionary.Add throws ArgumentException if two controls in the tree share an ID, so
            // IDs must be unique.
            if (!String.IsNullOrWhiteSpace(ID)) dic.Add(ID, this);
            foreach (WmsControl c in Controls) if (c != null) c.IdControls(dic);
        }

        public bool ContainsControl(WmsControl control)
        {
            Dictionary<string, WmsControl> dic = new Dictionary<string, WmsControl>();
            IdControls(dic);
            return dic.ContainsValue(control);
        }
    }
}

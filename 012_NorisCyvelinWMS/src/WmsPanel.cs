/*
 * A named docking panel written as a Panel element that always writes its Dock and Name attributes
 * after ID and Text; Name must not be null, since ToString is called on it.
 */
using System; 
using System.Xml;

namespace Noris.Cyvelin.WMS
{
    [Serializable]
    public class WmsPanel : WmsControl
    {
        public string Name { get; protected set; }

        public WmsPanel(string name, string dock)
        {
            Name = name;
            Dock = dock;
        }

        public override string WriteToXmlName() { return "Panel"; }

        public override void WriteXmlAttributes(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            writer.WriteAttributeString("Dock", Dock.ToString());
            writer.WriteAttributeString("Name", Name.ToString());
        }
    }
}

/*
 * Defines a button strip written as a Buttons element and a single button written as a Button
 * element; buttons are added to the strip's Controls and written as its children by the base
 * element writer.
 */
using System; 
using System.Xml;

namespace Noris.Cyvelin.WMS
{
    [Serializable]
    public class WmsButtons : WmsControl
    {
        /// <summary>
        /// Written verbatim as the Direction attribute; Dock is written here too, after the base ID
        /// and Text attributes.
        /// </summary>
        public string Direction = "Vertical";

        public WmsButtons() { Dock = "Top"; }

        public WmsButtons(string direction ) { Direction = direction; Dock = "Top"; }

        public WmsButtons(string direction, string dock) { Direction = direction; Dock = dock;}

        public override void WriteXmlAttributes(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            writer.WriteAttributeString("Direction", Direction);
            writer.WriteAttributeString("Dock", Dock.ToString());
        }

        public override string WriteToXmlName() { return "Buttons"; }
    }

    [Serializable]
    public class WmsButton : WmsControl
    {
        public string Label;
        public bool Enabled = true;

        public WmsButton(string id, string label) { ID = id; Label = label; }

        public override void WriteXmlAttributes(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            writer.WriteAttributeString("Label", Label);
            // Enabled is written only when false, so a missing attribute means enabled.
            if ( !Enabled ) writer.WriteAttributeString("Enabled", Enabled.ToString());
        }

        public override string WriteToXmlName() { return "Button"; }
    }
}

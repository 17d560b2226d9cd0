/*
 * A text label written as a Label element. Its text goes out in the base Text attribute, Bold is
 * written only when set, and the text colour is written as #RRGGBB only when it is not empty.
 */
using System; 
using System.Xml;
using System.Drawing;

namespace Noris.Cyvelin.WMS
{
    [Serializable]
    public class WmsLabel : WmsControl
    {
        public bool Bold; 
        public Color TextColor { get; set; } = Color.Empty;

        public WmsLabel(string text) { Text = text; }

        public WmsLabel(string id, string text) { ID = id; Text = text; }

        public override void WriteXmlAttributes(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            if (Bold) writer.WriteAttributeString("Bold", Bold.ToString());
            if (TextColor != Color.Empty) writer.WriteAttributeString("TextColor", "#" + TextColor.R.ToString("X2") + TextColor.G.ToString("X2") + TextColor.B.ToString("X2"));
        }

        public override string WriteToXmlName() { return "Label"; }
    }
}

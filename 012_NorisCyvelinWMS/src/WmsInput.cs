/*
 * Defines an input group written as an Inputs element and a text input written as an Input
 * element. Each adds its options as attributes after the base ID and Text. Most input options are
 * written only when they differ from their defaults, so a reader must assume those defaults when
 * an attribute is absent.
 */
using System; 
using System.Xml;
using System.Drawing;

namespace Noris.Cyvelin.WMS
{
    [Serializable]
    public class WmsInputs : WmsControl
    {
        /// <summary>
        /// Written only when positive; the default 0 leaves the attribute out.
        /// </summary>
        public int Proportional = 0; 
        public string LabelPosition = "None";

        public WmsInputs() { }

        public WmsInputs(string labelPosition) { LabelPosition = labelPosition; }

        public WmsInputs(string labelPosition, int proportional) { Proportional = proportional; LabelPosition = labelPosition; }

        public override void WriteXmlAttributes(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            writer.WriteAttributeString("LabelPosition", LabelPosition.ToString());
            if ( Proportional > 0 ) writer.WriteAttributeString("Proportional", Proportional.ToString());
        }

        public override string WriteToXmlName() { return "Inputs"; }
    }

    [Serializable]
    public class WmsInput : WmsControl
    {
        public string Label = "";
        public string Placeholder = "";
        public int? Lines;
        public bool Multiline = false;
        public bool SelectAll = true;
        public bool ClearButton = false;
        public bool Enabled = true;
        public bool TriggerInputChanged = false;
        public Color LabelColor { get; set; } = Color.Empty;

        public WmsInput(string id) { ID = id; }

        public WmsInput(string id, string label) { ID = id; Label = label; }

        public override void WriteXmlAttributes(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            if (!String.IsNullOrEmpty(Label)) writer.WriteAttributeString("Label", Label);
            // The colour becomes #RRGGBB with alpha dropped, as in the other controls.
            if (LabelColor != Color.Empty) writer.WriteAttributeString("LabelColor", "#" + LabelColor.R.ToString("X2") + LabelColor.G.ToString("X2") + LabelColor.B.ToString("X2"));
            if (Multiline)
            {
                writer.WriteAttributeString("Multiline", Multiline.ToString());
                // Lines counts only for a multiline input and only above 1; e.g. Lines=3 writes
                // Lines="3", while Lines=1 or null writes nothing.
                if (Lines.HasValue && Lines.Value > 1) writer.WriteAttributeString("Lines", Lines.ToString());
            }
            // SelectAll and Enabled default to true, so only false is written; ClearButton and
            // TriggerInputChanged default to false, so only true is written.
            if (!SelectAll) writer.WriteAttributeString("SelectAll", SelectAll.ToString());
            if (!Enabled) writer.WriteAttributeString("Enabled", Enabled.ToString());
            if (ClearButton) writer.WriteAttributeString("ClearButton", ClearButton.ToString());
            if (!string.IsNullOrWhiteSpace(Placeholder)) writer.WriteAttributeString("Placeholder", Placeholder);
            if (TriggerInputChanged) writer.WriteAttributeString("TriggerInputChanged", TriggerInputChanged.ToString());
        }

        public override string WriteToXmlName() { return "Input"; }
    }
}

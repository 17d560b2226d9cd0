/*
 * Builds a tab control written as a TabControl element that lists one Tab per page with its label
 * and position. The selected page's full element is written after it as a sibling. Tab pages are
 * fill-docked panels named PagePanel whose label is looked up as a message, and a page can hold a
 * browse added as a child. InfoTabPage adds an index and a type code.
 */
using System;
using System.Xml;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    [Serializable]
    public class WmsTabControl : WmsControl
    {
        public int SelectedIndex = 0;

        public override void WriteXmlAttributes(XmlWriter writer)
        {
            // Only SelectedIndex is written, so the control's own ID and Text are not sent.
            writer.WriteAttributeString("SelectedIndex", SelectedIndex.ToString());
        }

        public override string WriteToXmlName() { return "TabControl"; }

        /// <summary>
        /// Zapíše informaci o panelu, který je právě aktivní a která je na něm aktivni záložka.
        /// </summary>
        public override void WriteXmlElement(XmlWriter writer)
        {
            writer.WriteStartElement(WriteToXmlName());
            WriteXmlAttributes(writer);
            for (int i = 0; i < Controls.Count; i++) 
            {
                writer.WriteStartElement("Tab");
                // Each child must be a WmsTabPage; the Tab ID is the page's position, e.g. the
                // third page gets ID "2".
                writer.WriteAttributeString("Label", (Controls[i] as WmsTabPage).Label);
                writer.WriteAttributeString("ID", i.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            // SelectedIndex must be a valid index into Controls, and only that page's contents are
            // written.
            Controls[SelectedIndex].WriteXmlElement(writer);
        }
    }

    [Serializable]
    public class WmsTabPage : WmsPanel
    {  
        public string Label { get; private set; }

        public bool Refreshable { get; set; }

        public bool Activated { get; private set; }= false;

        public WmsBrowse Browse { get; private set; }

        public WmsTabPage(string label, bool refreshable) : base("PagePanel", "Fill")
        { 
            Label = Message.GetMessage(label);
            Refreshable = refreshable;
        }

        public WmsTabPage(string id, string label, bool refreshable) : this(label, refreshable) { ID = id; }

        public override string WriteToXmlName() { return base.WriteToXmlName(); }

        public void AddBrowse(WmsBrowse browse)
        {
            Browse = browse;
            Controls.Add(Browse);
        }
    }

    [Serializable()]
    public class InfoTabPage : WmsTabPage
    {
        public int Index { get; private set; } = 0;

        public string Typ { get; private set; }= "P";

        public InfoTabPage(string label, int index, string typ) : base(label, true)
        {
            Index = index;
            Typ = typ;
        }
    }
}

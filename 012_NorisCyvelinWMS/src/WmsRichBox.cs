/*
 * Defines a group written as RichBoxes and a keyed box written as RichBox, an input tied to a
 * WMSTextBoxesEnum key with label, note, placeholder, validation, pin and confirm state. The
 * constructor builds the ID from a prefix and the key, takes the label from WmsGlobals, and sets a
 * decimal or DateTime data type for some keys. Values move in and out through RichBoxValues, and
 * KontextText and KontextSubjekt fall back to the defaults when nothing is set.
 */
using System; 
using System.Xml;
using System.Drawing;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    [Serializable]
    public class WmsRichBoxes : WmsControl
    {
        public override string WriteToXmlName() { return "RichBoxes"; }
    }

    [Serializable]
    public class WmsRichBox : WmsControl
    {
        private WMSTextBoxesEnum _Key;
        private bool _ReadOnly = false;
        private bool _HasText;

        public override string WriteToXmlName() { return "RichBox"; }

        public override void WriteXmlAttributes(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            // A box without text writes InputText="False"; a box with text leaves the attribute
            // out.
            if (!HasText) writer.WriteAttributeString("InputText", HasText.ToString());
            if (!String.IsNullOrEmpty(Label)) writer.WriteAttributeString("Label", Label);
            if (LabelColor != Color.Empty) writer.WriteAttributeString("LabelColor", "#" + LabelColor.R.ToString("X2") + LabelColor.G.ToString("X2") + LabelColor.B.ToString("X2"));
            if (!String.IsNullOrEmpty(Note)) writer.WriteAttributeString("Note", Note);
            if (NoteColor != Color.Empty) writer.WriteAttributeString("NoteColor", "#" + NoteColor.R.ToString("X2") + NoteColor.G.ToString("X2") + NoteColor.B.ToString("X2"));
            if (ReadOnly) writer.WriteAttributeString("ReadOnly", ReadOnly.ToString());
            // Pinned is offered only for a pinnable, validated, editable box; an unvalidated box
            // writes Valid="False" instead.
            if (PinAble && IsValidated && !ReadOnly) writer.WriteAttributeString("Pinned", Pinned.ToString());
            if (!IsValidated) writer.WriteAttributeString("Valid", IsValidated.ToString());
            // DefaultText is sent as the input's Placeholder.
            if (!String.IsNullOrWhiteSpace(DefaultText)) writer.WriteAttributeString("Placeholder", DefaultText);
            if (Confirmed) writer.WriteAttributeString("Confirmed", Confirmed.ToString());
        }

      
        public WMSTextBoxesEnum Key { get { return _Key; } private set { _Key = value; } }

        /// <summary>
        /// Setting ReadOnly to true also marks the box validated; setting it to false leaves
        /// IsValidated unchanged.
        /// </summary>
        public bool ReadOnly { get { return _ReadOnly; } set { if (value) IsValidated = true; _ReadOnly = value; } }

        /// <summary>
        /// Setting HasText to true clears IsValidated and setting it to false sets it, so set
        /// HasText before IsValidated or ReadOnly, or their effect is overwritten.
        /// </summary>
        public bool HasText { get { return _HasText; } set { IsValidated = !value; _HasText = value; } }

        public bool HasNote { get; set; }

        public string Label { get; set; }

        public string DefaultText { get; set; }

        public string Note { get; set; }

        public bool Confirmed { get; set; } = false;

        public bool QuickConfirm { get; set; } = false;

        public bool ValidateEmptyTextOnEnter { get; set; } = false;

        public bool IsValidated { get; set; } = false;

        public int Subject { get; set; } = 0;

        public int DefaultSubject { get; set; } = 0;

        public bool SetAble { get; set; } = true;

        public bool PinAble { get; set; } = false;

        public bool Pinned { get; set; } = false;

        public Color LabelColor { get; set; } = Color.Empty;

        public Color NoteColor { get; set; } = Color.Empty;

        public Type DataType { get; private set; }= typeof(string);
        public WmsRichBox ( WMSTextBoxesEnum key, string id_prefix ) : base()
        {
            Key = key;
            // E.g. prefix "RB" with key datum_expir gives the ID "RB_datum_expir".
            ID = id_prefix + "_" + key.ToString();
            HasNote = false;
            // HasText=false here also sets IsValidated to true, so a new box without text starts
            // out valid.
            HasText = false;
            Label = WmsGlobals.WMSTextBoxName(key);
            // Keys not listed keep the string data type.
            switch ( key )
            {
                case WMSTextBoxesEnum.cena_jedn: 
                case WMSTextBoxesEnum.pocet_jednotka: 
                    DataType = typeof( decimal );
                    break;
                case WMSTextBoxesEnum.datum_expir: 
                case WMSTextBoxesEnum.datum_skladu: 
                    DataType = typeof( DateTime );
                    break;
            }
        }

        public RichBoxValues GetRichBoxValues()
        {
            return new RichBoxValues
            {
                Subject = Subject,
                TextValue = Text,
                Pinned = Pinned

            };
        }

        public void SetRichBoxValues ( RichBoxValues richBoxValues, bool validated )
        {
            // Ignored for boxes without text; Pinned is kept only when the box ends up validated.
            if ( HasText )
            {
                Subject = richBoxValues.Subject;
                Text = richBoxValues.TextValue;
                IsValidated = validated;
                Pinned = richBoxValues.Pinned && IsValidated;
            }
        }

        public string KontextText { get { return ( String.IsNullOrEmpty(Text) ) ? DefaultText : Text; } }

        /// <summary>
        /// Subject 0 means unset; e.g. Subject 0 with DefaultSubject 15 returns 15.
        /// </summary>
        public int KontextSubjekt { get { return ( Subject == 0 ) ? DefaultSubject : Subject; } }
    }
}

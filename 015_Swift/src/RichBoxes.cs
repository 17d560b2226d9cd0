/*
 * Describes the dimension input fields a form shows, where each RichBox carries a label, note,
 * colours, placeholder, subject and pin state and writes them as XML attributes. RichBoxValues
 * copies a box's subject, text and pin state out through GetRichBoxValues and back in through
 * SetRichBoxValues. The ReadOnly and HasText setters also change IsValidated, so the order of
 * assignments decides the validation state that remains. Caller exposes one value read from the
 * session user data.
 */
using System;
using System.Drawing;
using System.Linq;

namespace Swift
{
    /// <summary>
    /// A plain value holder with no logic; a default instance has subject 0, null text and no pin.
    /// </summary>
    [Serializable()]
    public struct RichBoxValues
    {
        public int Subject;
        public string TextValue;
        public bool Pinned;

        public RichBoxValues(int subjekt, string textValue, bool pinned)
        {
            Subject = subjekt;
            TextValue = textValue;
            Pinned = pinned;
        }
    }

    /// <summary>
    /// A container element that only names itself "RichBoxes" and adds no attributes of its own.
    /// </summary>
    [Serializable()]
    public class RichBoxes : Control
    {
        public override string WriteToXmlName()
        {
            return "RichBoxes";
        }

        public RichBoxes() : base() { }
    }

    [Serializable()]
    public class RichBox : ValidatableControl
    {
        /// <summary>
        /// Zda požadovat potvrzení hodnoty po přečtení čar. kódu. Nastavuje se na objektu.
        /// </summary>
        public bool Confirmed { get; set; } = false;

        /// <summary>
        /// Zda požadovat rychlé potvrzení hodnoty.
        /// </summary>
        public bool QuickConfirm { get; set; } = false;

        /// <summary>
        /// Zda kontrolovat prázdný text při potvrzení.
        /// </summary>
        public bool ValidateEmptyTextOnEnter { get; set; } = false;

        /// <summary>
        /// Subjekt hodnoty.
        /// </summary>
        public int Subject { get; set; } = 0;

        /// <summary>
        /// Subjekt použitý, pokud není nastavena hodnota 'Subject' (0).
        /// </summary>
        public int DefaultSubject { get; set; } = 0;

        /// <summary>
        /// Set only by the dimension constructor and the copy constructor, so a box made with the
        /// parameterless constructor keeps the enum's default.
        /// </summary>
        public SwiftDimension Key { get; private set; }

        /// <summary>
        /// Objekt je pouze pro čtení
        /// </summary>
        private bool _ReadOnly = false;

        /// <summary>
        /// Objekt je pouze pro čtení
        /// Příkaz IsValidated je obalen kvůli tomu, aby se pro ReadOnly hodnotu IsValidated automaticky nastavila na true,
        /// protože spojení ReadOnly = true, IsValidated = false, může změnit chování logiky
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return _ReadOnly;
            }
            set
            {
                // Setting ReadOnly to true forces IsValidated to true, while setting it back to
                // false leaves IsValidated unchanged.
                if (value)
                    IsValidated = true;
                _ReadOnly = value;
            }
        }

        /// <summary>
        /// Zda je nastavitelný Subjekt z řádku
        /// </summary>
        public bool SetAble { get; set; } = true;

        /// <summary>
        /// Zda je povoleno pinnutí
        /// </summary>
        public bool PinAble { get; set; } = false;

        /// <summary>
        /// Zda je pinnuto
        /// </summary>
        public bool Pinned { get; set; } = false;

        private bool _HasText;

        /// <summary>
        /// Nastaví, zda je povoleno zadat také text
        /// </summary>
        public bool HasText
        {
            get
            {
                return _HasText;
            }
            set
            {
                // Enabling text input marks the box unvalidated and disabling it marks it
                // validated, for example HasText = true gives IsValidated false.
                IsValidated = !value;
                _HasText = value;
            }
        }

        public bool HasNote { get; set; }

        public string Label { get; set; }

        public System.Drawing.Color LabelColor { get; set; } = System.Drawing.Color.Empty;

        public string DefaultText { get; set; }

        public string Note { get; set; }

        public System.Drawing.Color NoteColor { get; set; } = System.Drawing.Color.Empty;

        /// <summary>
        /// Only the dimension constructor changes this; decimal is the only type that affects XML,
        /// where it emits InputType="Number".
        /// </summary>
        public System.Type DataType { get; private set; } = typeof(string);

        public string CodeType { get; set; } = "Undefined";

        public RichBox() : base() { }

        /// <summary>
        /// HasText is assigned after ReadOnly, so IsValidated ends as !from.HasText even for a
        /// read-only source.
        /// </summary>
        public RichBox(RichBox from) : base(from)
        {
            Key = from.Key;
            ReadOnly = from.ReadOnly;
            Confirmed = from.Confirmed;
            QuickConfirm = from.QuickConfirm;
            HasText = from.HasText;
            HasNote = from.HasNote;
            ValidateEmptyTextOnEnter = from.ValidateEmptyTextOnEnter;
            Subject = from.Subject;
            DefaultSubject = from.DefaultSubject;
            SetAble = from.SetAble;
            PinAble = from.PinAble;
            Pinned = from.Pinned;
            Label = from.Label;
            LabelColor = from.LabelColor;
            DefaultText = from.DefaultText;
            Note = from.Note;
            NoteColor = from.NoteColor;
            DataType = from.DataType;
            CodeType = from.CodeType;
        }

        public override string WriteToXmlName()
        {
            return "RichBox";
        }

        /// <summary>
        /// Writes only values that differ from the defaults; InputText is written only as "False",
        /// and colours become "#RRGGBB" without alpha, for example RGB 255,0,128 gives "#FF0080".
        /// </summary>
        public override void WriteXmlAttributes(System.Xml.XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            if (!HasText)
                writer.WriteAttributeString("InputText", HasText.ToString());
            if (!string.IsNullOrEmpty(Label))
                writer.WriteAttributeString("Label", Label);
            if (LabelColor != System.Drawing.Color.Empty)
                writer.WriteAttributeString("LabelColor", "#" + LabelColor.R.ToString("X2") +
                    LabelColor.G.ToString("X2") + LabelColor.B.ToString("X2"));
            if (!string.IsNullOrEmpty(Note))
                writer.WriteAttributeString("Note", Note);
            if (NoteColor != System.Drawing.Color.Empty)
                writer.WriteAttributeString("NoteColor", "#" + NoteColor.R.ToString("X2") +
                    NoteColor.G.ToString("X2") + NoteColor.B.ToString("X2"));
            if (ReadOnly)
                writer.WriteAttributeString("ReadOnly", ReadOnly.ToString());
            // Pinned is written only for a pinnable, validated and editable box.
            if (PinAble && IsValidated && !ReadOnly)
                writer.WriteAttributeString("Pinned", Pinned.ToString());
            if (!string.IsNullOrWhiteSpace(DefaultText))
                writer.WriteAttributeString("Placeholder", DefaultText);
            if (Confirmed)
                writer.WriteAttributeString("Confirmed", Confirmed.ToString());
            if (DataType == typeof(decimal))
                writer.WriteAttributeString("InputType", "Number");
        }

        /// <summary>
        /// The ID joins the prefix and the dimension name, for example prefix "rb" with sarze gives
        /// "rb_sarze". The HasText = false assignment also sets IsValidated to true.
        /// </summary>
        public RichBox(SwiftDimension key, string id_prefix) : base()
        {
            Key = key;
            ID = id_prefix + "_" + key.ToString();
            HasNote = false;
            HasText = false;
            Label = DimensionName(key);
            // Dimensions not listed keep the string data type.
            switch (key)
            {
                case SwiftDimension.cena_jedn:
                case SwiftDimension.pocet_jednotka:
                    DataType = typeof(decimal);
                    break;

                case SwiftDimension.datum_vyroby:
                case SwiftDimension.exspirace:
                    DataType = typeof(DateTime);
                    break;
            }
        }

        public RichBoxValues GetRichBoxValues()
        {
            return new RichBoxValues()
            {
                Subject = Subject,
                TextValue = Text,
                Pinned = Pinned
            };
        }

        /// <summary>
        /// Does nothing when HasText is false. Otherwise Pinned survives only if the box ends up
        /// validated, so validated = false always clears the pin.
        /// </summary>
        public void SetRichBoxValues(RichBoxValues richBoxValues, bool validated)
        {
            if (HasText)
            {
                Subject = richBoxValues.Subject;
                Text = richBoxValues.TextValue;
                IsValidated = validated;
                Pinned = richBoxValues.Pinned && IsValidated;
            }
        }

        /// <summary>
        /// Vrací zobrazený text; pokud je prázdný text, pak default text
        /// </summary>
        public string KontextText
        {
            get
            {
                // An empty Text falls back to DefaultText, which may itself be null.
                return string.IsNullOrEmpty(Text) ? DefaultText : Text;
            }
        }

        /// <summary>
        /// Vrací subjekt, za který se operuje. Pokud je subject nevyplněný, tak se bere
        /// subjekt z default subjektu.
        /// </summary>
        public int KontextSubjekt
        {
            get
            {
                // Subject 0 means not set, for example Subject 0 with DefaultSubject 7 gives 7.
                return Subject == 0 ? DefaultSubject : Subject;
            }
        }

        /// <summary>
        /// Maps each dimension to a message key and resolves it through Noris.Message.GetMessage.
        /// The string_1 and string_2 cases and any unlisted dimension pass literal text or the enum
        /// name to GetMessage instead of a key.
        /// </summary>
        public static string DimensionName(SwiftDimension dimension)
        {
            string msg = "";
            switch (dimension)
            {
                case SwiftDimension.baleni: msg = "GatWMS000082"; break;
                case SwiftDimension.cena_jedn: msg = "GatWMS022510"; break;
                case SwiftDimension.datum_vyroby: msg = "GatWMS022518"; break;
                case SwiftDimension.exspirace: msg = "GatWMS022531"; break;
                case SwiftDimension.jakost: msg = "GatWMS022547"; break;
                case SwiftDimension.merna_jednotka: msg = "GatWMS022569"; break;
                case SwiftDimension.nakladovy_okruh: msg = "GatWMS022582"; break;
                case SwiftDimension.note: msg = "GatWMS023318"; break;
                case SwiftDimension.obchodni_pripad: msg = "GatWMS000047"; break;
                case SwiftDimension.operace_vp: msg = "GatWMS022637"; break;
                case SwiftDimension.pocet_jednotka: msg = "GatWMS000011"; break;
                case SwiftDimension.podklad: msg = "GatWMS000001"; break;
                case SwiftDimension.sarze: msg = "GatWMS000015"; break;
                case SwiftDimension.string_1: msg = "String 1"; break;
                case SwiftDimension.string_2: msg = "String 2"; break;
                case SwiftDimension.umisteni1: msg = "GatWMS022658"; break;
                case SwiftDimension.umisteni2: msg = "GatWMS022659"; break;
                case SwiftDimension.utvar: msg = "GatWMS022712"; break;
                case SwiftDimension.uz_id1: msg = "GatWMS022719"; break;
                case SwiftDimension.uz_id2: msg = "GatWMS022720"; break;
                case SwiftDimension.varianta: msg = "GatWMS022731"; break;
                case SwiftDimension.vyrobni_cislo: msg = "GatWMS022796"; break;
                case SwiftDimension.vyrobni_prikaz: msg = "GatWMS022800"; break;
                case SwiftDimension.zbozi: msg = "GatWMS000010"; break;
                case SwiftDimension.zdroj: msg = "GatWMS000086"; break;
                default: msg = dimension.ToString(); break;                
            }
            return Noris.Message.GetMessage(msg);
        }
    }

    /// <summary>
    /// Cowley casts Session.UserData to Noris.Srv.KeyValueList, so the user data must be of that
    /// type, and it returns null when "SwiftCallerCowley" is absent.
    /// </summary>
    public static class Caller
    {
        /// <summary>
        /// Read from the current session on each access.
        /// </summary>
        public static object Cowley { get { return ((Noris.Srv.KeyValueList)Noris.Current.Session.UserData).Get("SwiftCallerCowley", null); } }
    }

}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;

namespace Swift
{
    /// <summary>
    /// Pomocná třída pro metody ReadFlowParams/WriteFlowParams - uchovává a vrací hodnoty jako object
    /// </summary>
    [Serializable()]
    public class SwiftKeyValueList : Dictionary<string, object>
    {
        /// <summary>
        /// Needed by binary serialization: Dictionary&lt;TKey,TValue&gt; implements ISerializable,
        /// so a [Serializable] subclass must provide this constructor or deserializing an instance
        /// fails at runtime.
        /// </summary>
        private SwiftKeyValueList(System.Runtime.Serialization.SerializationInfo si, System.Runtime.Serialization.StreamingContext sc) : base(si, sc)
        {
        }

        /// <summary>
        /// Inicializuje novou instanci třídy SwiftKeyValueList
        /// </summary>
        public SwiftKeyValueList()
        { }

        /// <summary>
        /// Inicializuje novou instanci třídy SwiftKeyValueList
        /// </summary>
        /// <param name="keyValueList"></param>
        public SwiftKeyValueList(Noris.Srv.KeyValueList keyValueList)
        {
            // Copies every key of the Noris list one by one; a key already present would make Add
            // throw, so the source list is expected to hold each key once.
            foreach (string key in keyValueList.GetKeys())
                Add(key, keyValueList[key]);
        }

        /// <summary>
        /// Vrací instanci Noris.Srv.KeyValueList vytvořenou z hodnot aktuální instance
        /// </summary>
        /// <returns>Noris.Srv.KeyValueList</returns>
        public Noris.Srv.KeyValueList ToKeyValueList()
        {
            // A fresh list is built each call, so changes made to the result do not flow back into
            // this dictionary.
            var result = new Noris.Srv.KeyValueList(true);
            foreach (string key in Keys)
                result.Add(key, this[key]);
            return result;
        }

        /// <summary>
        /// Replaces a value by removing and re-adding it. A null newValue only deletes the key, so
        /// a later Get* call returns its default instead of null.
        /// </summary>
        public void Reset(string key, object newValue)
        {
            if (ContainsKey(key))
                Remove(key);
            if (newValue != null)
                Add(key, newValue);
        }

        /// <summary>
        /// Vrací boolean hodnotu klíče.
        /// Pokud klíč neexistuje nebo je null, vrací defaultValue.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public bool GetBoolean(string key, bool defaultValue = false)
        {
            // A missing key and a key stored with null are treated alike and both return
            // defaultValue; any other value goes through Convert, which throws if it cannot be
            // converted.
            if (!ContainsKey(key) || this[key] == null)
                return defaultValue;
            return Convert.ToBoolean(this[key]);
        }

        /// <summary>
        /// Vrací integer hodnotu klíče.
        /// Pokud klíč neexistuje nebo je null, vrací defaultValue.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public int GetInt32(string key, int defaultValue = 0)
        {
            if (!ContainsKey(key) || this[key] == null)
                return defaultValue;
            // Convert.ToInt32 rounds a double or decimal value to the nearest integer and throws
            // on text that is not a number or on values outside the Int32 range.
            return Convert.ToInt32(this[key]);
        }

        /// <summary>
        /// Vrací string hodnotu klíče.
        /// Pokud klíč neexistuje nebo je null, vrací defaultValue.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public string GetString(string key, string defaultValue = null)
        {
            if (!ContainsKey(key) || this[key] == null)
                return defaultValue;
            // Any non-null object is turned into text with ToString, so numbers and dates are
            // formatted with the current culture.
            return this[key].ToString();
        }

        /// <summary>
        /// Vrací hodnotu klíče jako object.
        /// Pokud klíč neexistuje nebo je null, vrací defaultValue.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public object Get(string key, object defaultValue = null)
        {
            // A key stored with null returns defaultValue here too, so the caller can never tell a
            // stored null from a missing key.
            if (!ContainsKey(key) || this[key] == null)
                return defaultValue;
            return this[key];
        }
    }

    /// <summary>
    /// Základní třída pro Form Swift zařízení.
    /// </summary>
    [Serializable()]
    public abstract class SwiftForm : Control
    {
        /// <summary>
        /// Název akce. Projeví se v horním řádku na Swift
        /// </summary>
        protected string _title;

        /// <summary>
        /// Název akce. Projeví se v horním řádku na Swift
        /// </summary>
        public virtual string Title { get => _title; set => _title = value; }

        /// <summary>
        /// Head - horní část okna.
        /// </summary>
        public Panel Head;

        /// <summary>
        /// Body - hlavní část okna.
        /// </summary>
        public Panel Body;

        /// <summary>
        /// Set only by MakePanels(true); in that case Body stays null, so code that writes to Body
        /// must know which layout the form uses.
        /// </summary>
        public TabControl TabControl;

        /// <summary>
        /// Tail - spodní část okna.
        /// </summary>
        public Panel Tail;

        /// <summary>
        /// ID skladu, kde bude Swift provádět AJAX volání funkce FuserData.
        /// </summary>
        public int Sklad { get; set; }

        /// <summary>
        /// ID uživatele, kde bude Swift provádět AJAX volání funkce FuserData.
        /// </summary>
        public int Uzivatel { get; set; }

        /// <summary>
        /// Dílčí formulář, o jehož zobrazení formulář žádá.
        /// </summary>
        public SwiftForm ChildForm { get; set; }
        /// <summary>
        /// Uchovává ID Objektu, na kterém je editační kurzor.
        /// </summary>
        public Control FocusedObject = null;

        /// <summary>
        /// Výběr větvení formuláře.
        /// </summary>
        public string FlowKey = "";

        /// <summary>
        /// Output of the last handled event. ZpracujUdalost replaces it on every call, including
        /// with an empty list when the event has no valid CID.
        /// </summary>
        public SwiftKeyValueList FlowParams = new SwiftKeyValueList();

        /// <summary>
        /// Určuje, zda formulář reaguje na načtení čárového kódu.
        /// </summary>
        public bool TriggerCodeScanned = true;

        /// <summary>
        /// Zda se po zobrazeni formu rovnou nacte snimek
        /// </summary>
        public bool AutoGetPicture = false;

        /// <summary>
        /// Zdroj snímku
        /// </summary>
        public PictureSourceType PictureSource = PictureSourceType.All;

        /// <summary>
        /// Protože při přepínání formů není možno vytvořit současně více formů, uloží si převzaté parametry sem.
        /// </summary>
        protected SwiftKeyValueList FlowValues = new SwiftKeyValueList();

        /// <summary>
        /// Barva pozadí
        /// </summary>
        public Color BgColor = Color.Empty;

        /// <summary>
        /// Url audio souboru
        /// </summary>
        public string Audio = string.Empty;

        /// <summary>
        /// Trvání vibrace v milisekundách.
        /// </summary>
        public int? Vibrate = null;

        /// <summary>
        /// Konstruktor formu
        /// </summary>
        /// <param name="sklad">ID skladu</param>
        /// <param name="uzivatel">ID uzivatele</param>
        public SwiftForm(int sklad, int uzivatel)
        {
            // Both IDs are returned by FuserData for AJAX calls, so a derived form that overrides
            // FuserData should keep the keys "sklad" and "userid".
            Sklad = sklad;
            Uzivatel = uzivatel;
        }

        /// <summary>
        /// Vrací tabulku s uživatelskými daty pro formulář. Využívají ji AJAX volání.
        /// </summary>
        /// <returns>KeyValueList</returns>
        public virtual Noris.Srv.KeyValueList FuserData()
        {
            Noris.Srv.KeyValueList result = new Noris.Srv.KeyValueList(true);
            result.Add("sklad", Sklad);
            result.Add("userid", Uzivatel);
            return result;
        }

        /// <summary>
        /// Vytvoří Head, Body (popř. TabControl), Tail a přidá je jako podřízené prvky.
        /// </summary>
        /// <param name="tabs">Zda na obrazovce zobrazit záložky (TabControl) nebo ne.</param>
        protected void MakePanels(bool tabs = true)
        {
            // Head, Body or TabControl, and Tail are added in this order; the device gets the
            // children in the same order they appear in the XML.
            Head = new Panel("Head", DockType.Top);
            if (tabs)
            {
                TabControl = new TabControl();
                // The first tab starts out selected; tab_changed events later set SelectedIndex
                // from the device.
                TabControl.SelectedIndex = 0;
            }
            else
                Body = new Panel("Body", DockType.Fill);
            Tail = new Panel("Tail", DockType.Bottom);

            // Exactly one of TabControl and Body is added, depending on the tabs argument.
            AddChildControl(Head);
            if (TabControl != null)
                AddChildControl(TabControl);
            else
                AddChildControl(Body);
            AddChildControl(Tail);
        }

        /// <summary>
        /// Zapíše atributy formu do elementu XML.
        /// </summary>
        /// <param name="writer"></param>
        public override void WriteXmlAttributes(XmlWriter writer)
        {
            writer.WriteAttributeString("Title", Title);
            // Color.Empty means no color and writes no attribute. Alpha is dropped, so for example
            // Color.FromArgb(153, 204, 255) is written as "#99CCFF".
            if (BgColor != Color.Empty)
                writer.WriteAttributeString("BgColor", "#" + BgColor.R.ToString("X2") + BgColor.G.ToString("X2") + BgColor.B.ToString("X2"));
            if (!string.IsNullOrEmpty(Audio))
                writer.WriteAttributeString("Audio", Audio);
            // A vibration of zero or a negative length is left out, the same as null.
            if (Vibrate != null && Vibrate > 0)
                writer.WriteAttributeString("Vibrate", Vibrate.ToString());
            // Only written when it differs from the default true, so scanning stays on unless the
            // attribute is present.
            if (!TriggerCodeScanned)
                writer.WriteAttributeString("TriggerCodeScanned", TriggerCodeScanned.ToString());
            // A focused control with an empty ID cannot be addressed on the device and is not
            // written.
            if (FocusedObject != null && !string.IsNullOrEmpty(FocusedObject.ID))
                writer.WriteAttributeString("FocusedObject", FocusedObject.ID);
            if (AutoGetPicture)
                writer.WriteAttributeString("AutoGetPicture", AutoGetPicture.ToString());
            if (PictureSource != PictureSourceType.All)
                writer.WriteAttributeString("PictureSource", PictureSource.ToString());
        }

        /// <summary>
        /// Vrací název této instance do XML souboru.
        /// </summary>
        /// <returns>String</returns>
        public override string WriteToXmlName()
        {
            return "WmsForm";
        }

        /// <summary>
        /// Zpracuje událost ze zařízení, naplní prvky formu aktuálními hodnotami a zavolá ZpracujUdalostBody.
        /// </summary>
        /// <param name="inputParams"></param>
        /// <param name="formValues"></param>
        /// <param name="newForm"></param>
        /// <returns>Bool</returns>
        public bool ZpracujUdalost(Noris.Srv.Datastore inputParams, Noris.Srv.Datastore formValues, out SwiftForm newForm)
        {
            // Returns whether the form should close. newForm is non-null when the handler asks for
            // another form to be shown.
            bool closed = false;
            SwiftKeyValueList outputParams = new SwiftKeyValueList();
            newForm = null;
            // A missing CID or a CID of zero or less means there is no event; nothing is processed
            // and FlowParams ends up as an empty list.
            if (inputParams.GetItemInt32(0, "CID", 0) > 0)
            {
                string eventType = inputParams.GetItemString(0, "event_type", "");
                // The event name must match a SwiftEvent member exactly, case-sensitively; an
                // unknown or empty name makes Enum.Parse throw.
                SwiftEvent udalost = (SwiftEvent)Enum.Parse(typeof(SwiftEvent), eventType, false);
                string objectID = inputParams.GetItemString(0, "event_object_id", "");
                // Copies the values sent by the device into the controls before the handler runs,
                // so handlers see the texts as they are on the device.
                Dictionary<String, Control> dic = CreateDic(formValues);
                if (inputParams.ColumnsContains("focused_object_id"))
                {
                    string focusedObjectID = inputParams.GetItemString(0, "focused_object_id", "");
                    // A focused ID that is not in this form's control tree is ignored, and the
                    // previous FocusedObject is kept.
                    if (dic.ContainsKey(focusedObjectID))
                        FocusedObject = dic[focusedObjectID];
                }
                ZpracujUdalostBody(ref closed, udalost, objectID, dic, inputParams, ref outputParams, ref newForm);
            }
            // Replaced even when the handler did not write anything, so values from a previous
            // event never carry over.
            FlowParams = outputParams;
            return closed;
        }

        /// <summary>
        /// Obsluhuje jednotlivé události z metody ZpracujUdalost.
        /// </summary>
        /// <param name="closed">Ukazatel na uzavření aktuálního formu</param>
        /// <param name="udalost">Typ události</param>
        /// <param name="objectID">Vstupní parametr pro object události</param>
        /// <param name="dic">Pole objektů</param>
        /// <param name="inputParams">Vstupní parametry</param>
        /// <param name="outputParams">Výstupní parametry</param>
        /// <param name="newForm">Vstupní parametr pro získání a tvorbu nového formu</param>
        protected virtual void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectID, Dictionary<String, Control> dic, Noris.Srv.Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            switch (udalost)
            {
                case SwiftEvent.hotkey_pressed:
                    string hotkey = inputParams.GetItemString(0, "hotkey", "");
                    Noris.Message.Warning("GatWMS023254", new object[] { hotkey });
                    break;

                case SwiftEvent.new_message:
                    // The base NewMessage returns null, and then no new form is shown unless a
                    // derived form overrides NewMessage.
                    newForm = NewMessage(0, Sklad, Uzivatel);
                    if (newForm != null)
                        newForm.BgColor = System.Drawing.Color.FromArgb(153, 204, 255);
                    break;

                case SwiftEvent.form_closed:
                    closed = true;
                    break;

                case SwiftEvent.tab_changed:
                    // For tab_changed the object ID holds the tab index as text; text that is not
                    // a number makes Convert throw.
                    int index = Convert.ToInt32(objectID);
                    if (TabControl != null)
                        TabControl.SelectedIndex = index;
                    break;

                case SwiftEvent.input_changed:
                    // Focus moves to the next focusable control after the edited one. When there
                    // is none it wraps to the first focusable control, and failing that focus
                    // stays where it was.
                    FocusedObject = GetNextFocusAble(dic, objectID) ?? FocusedObject;
                    break;

                case SwiftEvent.button_clicked:
                case SwiftEvent.button_pictured:
                    // The indexer throws KeyNotFoundException when the ID is not in this form.
                    FocusedObject = dic[objectID];
                    break;

                case SwiftEvent.row_selected:
                case SwiftEvent.row_deleted:
                case SwiftEvent.row_edited:
                case SwiftEvent.row_customed:
                case SwiftEvent.column_sorted:
                case SwiftEvent.browse_filtered:
                case SwiftEvent.browse_new:
                case SwiftEvent.nav_next:
                case SwiftEvent.nav_prev:
                    // The indexer throws for an unknown ID, while the 'as' cast only sends a
                    // warning when the control exists but is not a Browse.
                    Browse b = dic[objectID] as Browse;
                    if (b != null)
                    {
                        // The acknowledgement returned by the Browse is not used here.
                        b.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.undefined, out bool ack);
                    }
                    else
                        Noris.Message.Warning("GatWMS023252", new object[] { udalost.ToString(), this.GetType().ToString() });
                    break;

                default:
                    Noris.Message.Warning("GatWMS023252", new object[] { udalost.ToString(), this.GetType().ToString() });
                    break;
            }
        }

        /// <summary>
        /// Umožňuje vytvořit MessageForm a vrátit odkaz na něj (nezobrazuje se).
        /// </summary>
        /// <param name="cisloZpravy"></param>
        /// <param name="sklad"></param>
        /// <param name="uzivatel"></param>
        /// <returns></returns>
        public virtual SwiftForm NewMessage(int cisloZpravy, int sklad, int uzivatel)
        {
            return null;
        }

        /// <summary>
        /// Zpracuje návrat do formu z jiného formu.
        /// </summary>
        /// <param name="flowKey"></param>
        /// <param name="inputParams"></param>
        /// <param name="newForm"></param>
        /// <returns></returns>
        public bool ZpracujComeBack(string flowKey, SwiftKeyValueList inputParams, out SwiftForm newForm)
        {
            bool closed = false;
            newForm = null;
            // No device values are available on a come-back, so the controls keep the texts they
            // had before the child form was shown.
            Dictionary<String, Control> dic = new Dictionary<String, Control>();
            IdControls(dic);
            ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
            return closed;
        }

        /// <summary>
        /// Obsluhuje / zpracovává události z ZpracujComeBack funkce.
        /// </summary>
        /// <param name="flowKey">Událost, která tuto funkci vyvolala</param>
        /// <param name="closed">Ukazatel na uzavření aktuálního formu</param>
        /// <param name="dic">Pole objektů</param>
        /// <param name="inputParams">Vstupní parametry</param>
        /// <param name="newForm">Vstupní parametr pro získání a tvorbu nového formu</param>
        protected virtual void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<String, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                // An empty flow key is the ordinary return from a child dialog and needs no
                // action. Any other key must be handled by an override, otherwise it is reported
                // as an error.
                case "":
                    //obvyklý návrat do Messageboxu
                    break;

                default:
                    Noris.Message.Error("GatWMS023255", new object[] { flowKey });
                    break;
            }
        }

        /// <summary>
        /// Převede získaná data do formátu slovníku / pole.
        /// </summary>
        /// <param name="formValues">Data</param>
        /// <returns></returns>
        public Dictionary<String, Control> CreateDic(Noris.Srv.Datastore formValues)
        {
            Dictionary<String, Control> dic = new Dictionary<String, Control>();
            IdControls(dic);
            // Every object_id sent must exist in the form, or the indexer throws.
            for (int i = 0; i < formValues.RowCount(); i++)
            {
                string text = formValues.GetItemString(i, "text");
                Control c = dic[formValues.GetItemString(i, "object_id")];
                // IsSubclassOf does not match ValidatableControl itself, only types derived from
                // it. The comparison ignores leading and trailing spaces, so a change of
                // whitespace alone keeps validation. A null text in the data throws at Trim.
                if (c.GetType().IsSubclassOf(typeof(ValidatableControl)) &&
                    (c.Text ?? "").Trim() != text.Trim())
                    ((ValidatableControl)c).IsValidated = false;
                c.Text = text;
            }
            return dic;
        }

        /// <summary>
        /// Walks the controls in dictionary enumeration order. It returns the first focusable
        /// control after 'from' or, failing that, the first focusable control before it; the result
        /// is null when 'from' is unknown or nothing is focusable.
        /// </summary>
        public Control GetNextFocusAble(Dictionary<String, Control> dic, string from)
        {
            Control firstBefore = null;
            Control firstAfter = null;
            if (dic.ContainsKey(from))
            {
                bool fromPassed = false;
                foreach (Control c in dic.Values)
                {
                    if (c == dic[from])
                        fromPassed = true;
                    else if (!fromPassed && firstBefore == null && c.FocusAble())
                        firstBefore = c;
                    else if (fromPassed && firstAfter == null && c.FocusAble())
                    {
                        firstAfter = c;
                        break;
                    }
                }
            }
            return firstAfter ?? firstBefore;
        }
    }

}

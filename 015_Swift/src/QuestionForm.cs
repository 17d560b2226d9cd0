using System;
using System.Collections.Generic;

namespace Swift
{
    /// <summary>
    /// Objekt QuestionForm umožňuje vygenerovat dotaz s libovolnými tlačítky.
    /// </summary>
    [Serializable()]
    public class QuestionForm : SwiftForm
    {
        /// <summary>
        /// Raised after closed is already true and "answer" has been decided; the handler may set
        /// closed back to false or fill newForm.
        /// </summary>
        public delegate void ButtonClickedHandler(ref bool closed, string objectID, Dictionary<String, Control> dic, Noris.Srv.Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm);
        public event ButtonClickedHandler ButtonClickedEvent;
        public delegate void ComeBackHandler(string flowKey, ref bool closed, Dictionary<String, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm);
        public event ComeBackHandler ComeBackEvent;
        private Buttons _Buttons = new Buttons();

        /// <summary>
        /// Konstruktor pro objekt QuestionForm (společně s titlem formu - horní lištou na WMS zařízení)
        /// </summary>
        /// <param name="sklad">ID skladu</param>
        /// <param name="uzivatel">ID uživatele</param>
        /// <param name="question">Otázka, která bude zobrazena na hlavním panelu (Body -> label(bold))</param>
        /// <param name="flowKey">Klíč pro větvení</param>
        /// <param name="okCancel">Zobrazení tlačítek "OK" a "Storno", jinak "Ano" a "Ne"</param>
        public QuestionForm(int sklad, int uzivatel, string question, string flowKey, bool okCancel = false) :
            this(sklad, uzivatel, Noris.Message.GetMessage("GatWMS022524"), question, flowKey, okCancel)
        {
        }

        /// <summary>
        /// Konstruktor pro objekt QuestionForm s možností nastavení title
        /// </summary>
        /// <param name="sklad">ID skladu</param>
        /// <param name="uzivatel">ID uživatele</param>
        /// <param name="title">Název formu, který bude zobrazen
        /// v horní liště na Swift zařízení</param>
        /// <param name="question">Otázka, která bude zobrazena na hlavním
        /// panelu (Body -> label(bold))</param>
        /// <param name="flowKey">Klíč pro větvení</param>
        /// <param name="okCancel">Zobrazení tlačítek "OK" a "Storno", jinak "Ano" a "Ne"</param>
        public QuestionForm(int sklad, int uzivatel, string title, string question, string flowKey, bool okCancel = false)
            : this(sklad, uzivatel, title, question, DirectionType.Horizontal, flowKey)
        {
            // The first button added becomes the default focus, so cancel is focused in the
            // OK/cancel layout and yes in the yes/no layout.
            if (okCancel)
            {
                AddButton(Noris.Message.GetMessage("GatWMS022829"), "cancel");
                AddButton(Noris.Message.GetMessage("GatWMS023036"), "ok");
            }
            else
            {
                AddButton(Noris.Message.GetMessage("GatWMS023256"), "yes");
                AddButton(Noris.Message.GetMessage("GatWMS023257"), "no");
            }

            // Requires at least one button to exist; both branches above add two.
            FocusedObject = _Buttons.Controls[0];
        }

        /// <summary>
        /// Konstruktor pro objekt QuestionForm s možností definování směru zobrazení tlačítek
        /// </summary>
        /// <param name="sklad">ID skladu</param>
        /// <param name="uzivatel">ID uživatele</param>
        /// <param name="title">Název formu, který bude zobrazen v horní liště na Swift zařízení</param>
        /// <param name="question">Otázka, která bude zobrazena na hlavním panelu (Body -> label(bold))</param>
        /// <param name="direction">Směr, ve kterém se budou zobrazovat tlačítka na formě</param>
        /// <param name="flowKey">Klíč pro větvení</param>
        public QuestionForm(int sklad, int uzivatel, string title, string question,
            DirectionType direction, string flowKey) : base(sklad, uzivatel)
        {
            Title = title;
            FlowKey = flowKey;

            // Uses the layout without tabs, so Body is always set for the code below.
            MakePanels(false);

            if (!string.IsNullOrEmpty(question))
            {
                Label qLabel = new Label(question);
                qLabel.Bold = true;
                Body.AddChildControl(qLabel);
            }
            _Buttons.Direction = direction;
            Body.AddChildControl(_Buttons);

            // Question dialogs ignore scans, so a stray scan cannot answer the question.
            TriggerCodeScanned = false;
        }

        /// <summary>
        /// Přidá tlačítko do ovládacího prvku Buttons, který je součástí Body elementu. Id tlačítka je
        /// "BUT_" + name, což umožňuje odhalit kliknutí na tlačítko v metodě ZpracujUdalostBody.
        /// </summary>
        /// <param name="label">Ovlivňuje text tlačítka</param>
        /// <param name="name">Unikátní název tlačítka doplňující ID, ale i charakter tlačítka</param>
        public void AddButton(string label, string name)
        {
            // The ID prefix is exactly four characters, which ZpracujUdalostBody strips with
            // Substring(4). Two buttons with the same name get the same ID.
            Button but = new Button("BUT_" + name, label);
            _Buttons.AddChildControl(but);
        }

        /// <summary>
        /// Vloží tlačítko pro zvolený index.
        /// </summary>
        /// <param name="label"></param>
        /// <param name="name"></param>
        /// <param name="index"></param>
        public void InsertButton(string label, string name, int index = -1)
        {
            // An index of -1 inserts in front of the last button, not after it. With no buttons
            // this gives -1, and Insert throws.
            if (index == -1)
                index = _Buttons.Controls.Count - 1;

            Button but = new Button("BUT_" + name, label);
            // Inserted directly into Controls, so any step AddChildControl performs beyond adding
            // is skipped.
            _Buttons.Controls.Insert(index, but);
        }

        public Control GetFirstButton()
        {
            Control result = null;
            if (_Buttons.Controls.Count > 0)
                result = _Buttons.Controls[0];

            return result;
        }

        /// <summary>
        /// Předá návrat do formu obsluze ComeBackEvent, pokud je nastavena, jinak zděděné metodě.
        /// </summary>
        /// <param name="flowKey">string</param>
        /// <param name="closed">bool</param>
        /// <param name="dic">Dictionary&lt;String, Control&gt;</param>
        /// <param name="inputParams">SwiftKeyValueList</param>
        /// <param name="newForm">SwiftForm</param>
        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<String, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            // When a handler is attached, the base handling, including the error for unknown flow
            // keys, is skipped completely.
            if (ComeBackEvent != null)
                ComeBackEvent(flowKey, ref closed, dic, inputParams, ref newForm);
            else
                base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
        }

        /// <summary>
        /// Obsluhuje / zpracovává události z metody ZpracujUdalost.
        /// Při kliknutí na tlačítko uzavře form, jako odpověď vrátí název tlačítka (ID bez prefixu "BUT_")
        /// a zavolá ButtonClickedEvent. Při zavření formu vrátí odpověď "cancel".
        /// Ostatní události předá zděděné metodě ZpracujUdalostBody.
        /// </summary>
        /// <param name="closed"></param>
        /// <param name="udalost">Událost - typ eventu</param>
        /// <param name="objectID">Hodnota pro objekt button</param>
        /// <param name="dic">Slovník - pole</param>
        /// <param name="inputParams">Vstupní parametry</param>
        /// <param name="outputParams">Výstupí parametry</param>
        /// <param name="newForm">Nový form pro provedení akce</param>
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectID, Dictionary<String, Control> dic, Noris.Srv.Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            // Every event writes "answer" and "canceled", even events passed to the base class,
            // and those report "cancel".
            string answer = "cancel";
            switch (udalost)
            {
                case SwiftEvent.button_clicked:
                    closed = true;
                    // Relies on the "BUT_" prefix from AddButton; an ID shorter than four
                    // characters throws.
                    answer = objectID.Substring(4);
                    if (ButtonClickedEvent != null)
                        ButtonClickedEvent(ref closed, objectID, dic, inputParams, ref outputParams, ref newForm);
                    break;
                case SwiftEvent.form_closed:
                    closed = true;
                    answer = "cancel";
                    break;
                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectID, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }
            outputParams.Reset("answer", answer);
            // A button named "cancel" counts as canceled, the same as closing the form.
            outputParams.Reset("canceled", answer == "cancel");
        }
    }
}

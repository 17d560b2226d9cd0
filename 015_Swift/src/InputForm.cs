/*
 * Shows one text input with OK and Cancel buttons and returns the typed or scanned value to the
 * caller through outputParams. The constructor builds the Body panel, the input with ID "input"
 * and the BUT_ok/BUT_cancel buttons. ZpracujUdalostBody then turns each device event into a value
 * and a closed flag. Before the form closes, an optional CheckValueEvent handler and the required
 * check run on that value.
 */
using System;
using System.Collections.Generic;

namespace Swift
{
    /// <summary>
    /// Objekt InputForm umožňuje zadat nebo načíst čtečkou jednu textovou hodnotu.
    /// </summary>
    [Serializable()]
    public class InputForm : SwiftForm
    {
        /// <summary>
        /// The handler may rewrite the value through ref, and its return value replaces closed, so
        /// returning false keeps the form open.
        /// </summary>
        public delegate bool CheckValue(ref string value);
        public event CheckValue CheckValueEvent;
        /// <summary>
        /// When set, a blank value on closing makes the form call Noris.Message.Error.
        /// </summary>
        private bool _Required;

        /// <summary>
        /// When set, a scanned value only fills the input and moves focus to the OK button instead
        /// of closing the form.
        /// </summary>
        private bool _ConfirmScannedValue;
        /// <summary>
        /// Uses label as the title too, with required true, single line, typing allowed, scanned
        /// values confirmed and no dimension for barcode parsing.
        /// </summary>
        public InputForm(int sklad, int uzivatel, string flowKey, string label, string defaultValue) :
            this(sklad, uzivatel, flowKey, label, defaultValue, label, true, false, false, true, SwiftDimension.undefined)
        {
        }

        /// <summary>
        /// Passed to ParsovaniCarovehoKodu so scanned codes are parsed for this dimension.
        /// </summary>
        protected SwiftDimension _Dimension = SwiftDimension.undefined;

        /// <summary>
        /// Textový input
        /// </summary>
        /// <param name="sklad">ID skladu</param>
        /// <param name="uzivatel">ID uživatel</param>
        /// <param name="flowKey">Klíč pro větvení</param>
        /// <param name="label">Název inputu, který se zobrazí nad inputem</param>
        /// <param name="defaultValue">Vstupní parametr (na začátku se v inputu zobrazí)</param>
        /// <param name="title">Text v horním titulku</param>
        /// <param name="required">Vstup dat do inputu je povinný pro pokračování</param>
        /// <param name="multiline"></param>
        /// <param name="scanonly"></param>
        /// <param name="confirmScannedValue"></param>
        /// <param name="dimension"></param>
        public InputForm(int sklad, int uzivatel, string flowKey, string label,
            string defaultValue, string title, bool required, bool multiline,
            bool scanonly, bool confirmScannedValue, SwiftDimension dimension) : base(sklad, uzivatel)
        {
            Title = title;
            FlowKey = flowKey;

            _Dimension = dimension;
            _Required = required;
            _ConfirmScannedValue = confirmScannedValue;

            // With false, MakePanels creates Body rather than a TabControl, and Body must exist
            // before the AddChildControl calls below.
            MakePanels(false);
            Inputs inputs = new Inputs(PositionType.Up);
            Body.AddChildControl(inputs);
            // The ID "input" is the key the event handler reads from dic, so renaming it breaks
            // that handler.
            Input inp = new Input("input", label);
            inp.Text = defaultValue;
            // A scan-only input cannot be typed into, so its value arrives only through
            // code_scanned.
            if (scanonly) inp.Enabled = false;
            inp.Multiline = multiline;
            // Needed so the device sends input_changed, which this form treats as confirming the
            // value.
            inp.TriggerInputChanged = true;
            inputs.AddChildControl(inp);
            Buttons buts = new Buttons();
            Body.AddChildControl(buts);
            buts.Direction = DirectionType.Horizontal;
            buts.AddChildControl(new Button("BUT_ok", Noris.Message.GetMessage("GatWMS023036")));
            buts.AddChildControl(new Button("BUT_cancel", Noris.Message.GetMessage("GatWMS022829")));
            FocusedObject = inp;
            TriggerCodeScanned = true;
        }

        /// <summary>
        /// Obsluhuje / zpracovává události z metody ZpracujUdalost.
        /// </summary>
        /// <param name="closed">Ukazatel na uzavření aktuálního formu</param>
        /// <param name="udalost">Událost - typ eventu</param>
        /// <param name="objectID">Hodnota pro objekt button</param>
        /// <param name="dic">Slovník - pole</param>
        /// <param name="inputParams">Vstupní parametry</param>
        /// <param name="outputParams">Výstupní parametry</param>
        /// <param name="newForm">Nový form pro vytvoření a zobrazení dalšího formu</param>
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectID, Dictionary<String, Control> dic, Noris.Srv.Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            // Stays "cancel" for cancel, close and events handled by the base class.
            string value = "cancel";
            string codeValue = "";
            string codeType = "";
            bool canceled = false;
            // Closing is the default, so every branch closes the form unless it or the base
            // handler sets closed to false.
            closed = true;
            switch (udalost)
            {
                case SwiftEvent.button_clicked:
                    switch (objectID)
                    {
                        case "BUT_ok":
                            value = dic["input"].Text;
                            break;
                        case "BUT_cancel":
                            canceled = true;
                            break;
                        default:
                            // Other buttons fall through to the base handler, which only moves
                            // focus to the clicked control.
                            base.ZpracujUdalostBody(ref closed, udalost, objectID, dic, inputParams, ref outputParams, ref newForm);
                            break;
                    }
                    break;

                case SwiftEvent.form_closed:
                    canceled = true;
                    break;

                case SwiftEvent.input_changed:
                    value = dic["input"].Text;
                    break;

                case SwiftEvent.code_scanned:
                    codeValue = inputParams.GetItemString(0, "code_value", "");
                    codeType = inputParams.GetItemString(0, "code_type", "");
                    // codeValue and codeType come from the first row of inputParams, and both are
                    // also returned raw alongside the parsed value.
                    value = ParsovaniCarovehoKodu(codeType, codeValue, _Dimension);
                    dic["input"].Text = value;

                    if (_ConfirmScannedValue)
                    {
                        // Because closed is false here, the check block below is skipped until OK
                        // is pressed.
                        closed = false;
                        FocusedObject = dic["BUT_ok"];
                    }
                    break;

                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectID, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }
            // Validation runs only for an accepted value, never for cancel or form close.
            if (closed && !canceled)
            {
                if (CheckValueEvent != null)
                    closed = CheckValueEvent(ref value);
                if (closed && _Required && String.IsNullOrWhiteSpace(value))
                    Noris.Message.Error(Noris.Message.GetMessage("GatWMS022541"));
            }
            // Reset removes any old entry first, so all four keys always reflect this event; for
            // example, Cancel gives canceled true, value "cancel" and empty code fields.
            outputParams.Reset("canceled", canceled);
            outputParams.Reset("value", value);
            outputParams.Reset("code_value", codeValue);
            outputParams.Reset("code_type", codeType);
        }
    }
}

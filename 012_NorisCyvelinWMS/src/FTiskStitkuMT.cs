/*
 * Prints labels for a set of records with a fixed template and printer, asking the user for a copy
 * count and a quantity. The constructor shows both inputs and one or two print buttons, chosen by
 * the two batch flags. Printing starts on a button click or, when tiskSarze is false, as soon as
 * the quantity input changes to non-empty text. A scan fills the quantity input. Every event ends
 * by writing result ok or ko to the output parameters.
 */
using System;
using Noris.Srv;
using System.Collections.Generic;
using Swift;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Tiskova forma
    /// </summary>
    [Serializable]
    public class FTiskStitkuMT : WmsForm
    {
        int _cisloSablony;
        Int32Array _records;

        bool _tiskSarze;
        /// <summary>
        /// Together with _tiskSarze, these flags select the visible buttons and whether a quantity
        /// change prints batch labels.
        /// </summary>
        bool _tiskSarzeChecked = false;

        string _tiskarna = "";

        Input _pocetKopiiInput = new Input("pocet_kopii", Message.GetMessage("GatWMS022647"));
        Input _mmnozstviInput = new Input("mnozstvi", Message.GetMessage("GatWMS000011"));

        public FTiskStitkuMT(int sklad, int uzivatel, string flowKey, int sablona, string tiskarna, int pocetKopii, Int32Array records, bool tiskSarze = false, bool tiskSarzeChecked = false)
            : base(sklad, uzivatel)
        {
            MakePanels(false);
            FlowKey = flowKey;
            _records = records;
            _cisloSablony = sablona;
            Sklad = sklad;
            _tiskarna = tiskarna;
            _tiskSarze = tiskSarze;
            _tiskSarzeChecked = tiskSarzeChecked;

            this.TriggerCodeScanned = true;

            Title = Message.GetMessage("GatWMS022702");

            SqlSelect.GetName(sablona, (int)NazvyTabulek.TiskoveSestavy);

            Inputs head = new Inputs(PositionType.None);

            // A count of zero or less leaves the input empty, so a count has to be typed before
            // printing.
            if (pocetKopii > 0)
            {
                _pocetKopiiInput.Text = pocetKopii.ToString();
                _pocetKopiiInput.ClearButton = true;
            }

            head.AddChildControl(_pocetKopiiInput);


            _mmnozstviInput.TriggerInputChanged = true;
            _mmnozstviInput.ClearButton = true;

            head.AddChildControl(_mmnozstviInput);

            Body.AddChildControl(head);

            Buttons buttons = new Buttons(DirectionType.Horizontal);

            // Buttons by the pair (tiskSarze, tiskSarzeChecked): false/false shows only BUT_Tisk,
            // false/true shows only BUT_TiskSarze, and true with either value shows both.
            if (tiskSarze || !tiskSarzeChecked)
            {
                Button btnTisk = new Button("BUT_Tisk", Message.GetMessage("GatWMS022700"));


                buttons.AddChildControl(btnTisk);
            }

            if (tiskSarze | tiskSarzeChecked)
            {
                Button btnTiskSarze = new Button("BUT_TiskSarze", Message.GetMessage("GatWMS023242"));

                buttons.AddChildControl(btnTiskSarze);
            }


            Body.AddChildControl(buttons);


            FocusedObject = _mmnozstviInput;
        }


        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId,
            Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams,
            ref SwiftForm newForm)
        {

            // Stays ko unless a print was started in this event. It is written to outputParams
            // after every branch, including those handled by the base form.
            string result = "ko";

            switch (udalost)
            {
                case (SwiftEvent.code_scanned):
                    {
                        string identCode = inputParams.GetItemString(0, "code_value"); ;

                        // This branch only fills the quantity and does not print.
                        _mmnozstviInput.Text = identCode;
                    }
                    break;

                case (SwiftEvent.button_clicked):

                    switch (objectId)
                    {
                        case "BUT_Tisk":
                            {
                                _Tisk(false);
                                result = "ok";
                            }
                            break;

                        case "BUT_TiskSarze":
                            _Tisk(true);
                            result = "ok";
                            break;


                        case "BUT_cancel":
                            closed = true;
                            break;
                        default:
                            base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                            break;
                    }
                    break;
                case (SwiftEvent.input_changed):
                    {
                        if (objectId == _mmnozstviInput.ID && !String.IsNullOrEmpty(_mmnozstviInput.Text))
                        {
                            // Printing on quantity entry happens only when one button is shown. It
                            // prints batch labels exactly when that button is BUT_TiskSarze.
                            if (!_tiskSarze)
                            {
                                _Tisk(_tiskSarzeChecked);
                                result = "ok";
                            }
                        }
                    }
                    break;
                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);

                    break;

            }
            outputParams.Reset("result", result);
        }


        /// <summary>
        /// Builds one argument list and sends it, with the template, printer and records, once per
        /// copy.
        /// </summary>
        void _Tisk(bool tiskSarze)
        {

            string tiskarna = _tiskarna;
            // An empty or non-numeric copy count is reported as an error; a count of zero or
            // less prints nothing.
            int pocetKopii;
            if (!int.TryParse(_pocetKopiiInput.Text, out pocetKopii))
                Message.Error("GatWMS022648");

            // The quantity reaches the print template as the numeric argument mnozstvi.
            decimal mn = Services.ConvertToDecimal(_mmnozstviInput.Text);
            ArgumentList tiskArgs = new ArgumentList();
            Argument mnozstvi = new Argument(){Name = "mnozstvi", Type = "number", Value = mn};
            tiskArgs.Add(mnozstvi);

            // The batch choice reaches the print template as A or N in tisk_sarze.
            Argument sarze = new Argument(){Name = "tisk_sarze", Type = "string", Value = tiskSarze ? "A" : "N"};
            tiskArgs.Add(sarze);

            // Example: a copy count of 3 makes three TiskDokladu calls with the same arguments; 0
            // or a negative count makes none.
            for (int i = 1; i <= pocetKopii; i++)
            {
                WmsGlobals.TiskDokladu(Caller.Cowley, _records, _cisloSablony, tiskarna, 1, null, false, Sklad, null, tiskArgs, false);
            }
        }


        
    }
}

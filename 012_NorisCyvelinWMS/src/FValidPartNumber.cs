/*
 * Asks for a part number, and for check type "S" also a producer, and checks the pair against a
 * list loaded in the constructor for the given goods and check type. Each pair is stored uppercase
 * as "PARTNUMBER\tPRODUCER", so the check is a case-insensitive exact match. Typed or scanned
 * values move focus between the two inputs. Once the part number is filled, and the producer is
 * filled or the type is "A", the pair is checked. A match closes the form with result "ok"; a
 * mismatch shows a red error and focuses the part number. Every event this form handles adds a
 * "result" value to the output parameters.
 */
using System;
using System.Collections.Generic;
using Noris;
using Noris.Srv;
using Swift;
using System.Drawing;
using System.IO.Ports;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Kontrola Part number po provedení kontroly na CWL100.
    /// 
    /// </summary>
    [SerializableAttribute()]
    public class FValidPartNumber : WmsForm
    {
        Swift.Input _editProducer = new Swift.Input("_EditProducer", Message.GetMessage("GatWMS023094"));
        Swift.Input _editPrNm = new Swift.Input("_EditPrNm", Message.GetMessage("GatWMS022644"));
        Swift.Label _labelError = new Swift.Label("");
        int _zbozi;
        string _zboziInfo;
        string _typKontroly;
        /// <summary>
        /// Holds the allowed combinations, each built as uppercase part number, a tab, then
        /// uppercase producer.
        /// </summary>
        private List<string> _listPrNm = new List<string>();

        public FValidPartNumber(int sklad, int uzivatel, string flowKey, int zbozi, string typKontroly, string info)
            : base(sklad, uzivatel)
        {
            MakePanels(false);
            this.FlowKey = flowKey;
            _zbozi = zbozi;
            _zboziInfo = info;
            _typKontroly = typKontroly;
            _listPrNm.Clear();
            var userData = FuserData();
            userData.Reset("zdroj", _zbozi);
            userData.Reset("typ", _typKontroly);
            KeyValueList ciselnikKListProducerPrNm;
            Noris.Srv.Datastore ciselnikDsProducerPrNm = GetDataCwl.GetDatastore(Swift.Caller.Cowley, "part_numbers_producer", userData, out ciselnikKListProducerPrNm);
            // For example, partnumber "ab1" with producer "p" is stored as "AB1\tP".
            for (int i = 0; i < ciselnikDsProducerPrNm.RowCount(); i++)
                _listPrNm.Add(ciselnikDsProducerPrNm.GetItemString(i, "partnumber").ToUpper() + "\t" + ciselnikDsProducerPrNm.GetItemString(i, "producer").ToUpper());
            TriggerCodeScanned = true;
            Title = Message.GetMessage("GatWMS022563");
            var labZbozi = new Label(info) { Bold = true };
            Body.AddChildControl(labZbozi);
            Body.AddChildControl(new Label(""));
            var inputs = new Inputs(PositionType.Horizontal);
            // The producer input exists only for type "S". Otherwise focus starts on the part
            // number.
            if (typKontroly == "S")
            {
                _editProducer.TriggerInputChanged = true;
                inputs.AddChildControl(_editProducer);
                FocusedObject = _editProducer;
            }
            else
                FocusedObject = _editPrNm;
            _editPrNm.TriggerInputChanged = true;
            inputs.AddChildControl(_editPrNm);
            Body.AddChildControl(inputs);
            Body.AddChildControl(new Label(""));
            _labelError.Bold = true;
            _labelError.TextColor = Color.Red;
            // The error label stays hidden until a failed check.
            _labelError.Invisible = true;
            Body.AddChildControl(_labelError);
        }
        /// <summary>
        /// get dohledanou hodnotu z číselníku partnumberu a producera
        /// </summary>
        bool _KontrolaPartNumber()
        {
            // With an empty producer the key ends with the tab, e.g. "AB1\t", and matches only
            // entries whose producer is empty.
            string vzor = _editPrNm.Text.ToUpper() + "\t" + _editProducer.Text.ToUpper();
            if (!_listPrNm.Contains(vzor))
            {
                _labelError.Invisible = false;
                _labelError.Text = Message.GetMessage("GatWMS023095", _editPrNm.Text);
                FocusedObject = _editPrNm;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Zpracuje události které přenděl obecný WmsForm.
        /// </summary>
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Noris.Srv.Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            // Starts as "ko" and becomes "ok" only when a check passes. It is added to the output
            // on every path, including the default one.
            string result = "ko";
            switch (udalost)
            {
                #region SE_CODE_SCANNED
                case SwiftEvent.code_scanned:
                    {
                        string cv = inputParams.GetItemString(0, "code_value", "");
                        // The scanned value goes into the focused input, and focus moves to the
                        // other one.
                        if (FocusedObject == _editProducer)
                        {
                            _editProducer.Text = cv;
                            FocusedObject = _editPrNm;
                        }
                        else
                        {
                            _editPrNm.Text = cv;
                            // The producer control is present in dic only when it was added for
                            // type "S".
                            if (dic.ContainsKey("_EditProducer")) FocusedObject = _editProducer;
                        }
                        // The check waits until the part number, and the producer unless the type
                        // is "A", are filled.
                        if (!string.IsNullOrEmpty(_editPrNm.Text) && (!string.IsNullOrEmpty(_editProducer.Text) || _typKontroly == "A"))
                        {
                            // valdituj Part number
                            if (_KontrolaPartNumber())
                            {
                                // The form closes only on a match. On a mismatch it stays open
                                // with the error label shown.
                                closed = true;
                                result = "ok";
                            }
                        }
                        break;
                    }
                #endregion
                #region SE_INPUT_CHANGED
                case SwiftEvent.input_changed:
                    {
                        switch (objectId)
                        {
                            case "_EditProducer":
                                FocusedObject = _editPrNm;
                                break;
                            case "_EditPrNm":
                                if (dic.ContainsKey("_EditProducer")) FocusedObject = _editProducer;
                                break;
                        }
                        // Same condition as for scanning, so a typed value is checked after every
                        // change.
                        if (!string.IsNullOrEmpty(_editPrNm.Text) && (!string.IsNullOrEmpty(_editProducer.Text) || _typKontroly == "A"))
                        {
                            // provdi kontrolu po každé změně hodnot :-) Part number
                            if (_KontrolaPartNumber())
                            {
                                closed = true;
                                result = "ok";
                            }
                        }
                        break;
                    }
                #endregion
                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }
            outputParams.Add("result", result);
        }
    }
}

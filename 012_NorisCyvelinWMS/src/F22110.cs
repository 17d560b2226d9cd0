/*
 * Runs a drawing check for the organization and goods source taken from the start context.
 * Inicializace reads both into fields, then offers a drawing selection filtered by them. No rows
 * reports an error, one row is taken at once, and several rows return the selection form, whose
 * answer arrives in ZpracujUdalostComeBack under "VyberVykresu". Once a drawing is chosen,
 * _KontrolaVykresu runs the Cowley procedure on it and Finalizace shows a message with an OK
 * button, which closes the function.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Swift;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Kondiční zkoušky
    /// </summary>
    [Serializable()]
    public class F22110 : FFunction
    {
        /// <summary>
        /// Organization and goods source feed the drawing selection; _vykres holds the chosen
        /// drawing for _KontrolaVykresu.
        /// </summary>
        private int _organizace;
        private int _zdroj;
        private int _vykres;

        public F22110(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        protected override void Finalizace()
        {
            MakePanels(false);
            // Empty labels act as spacing around the message.
            Body.AddChildControl(new Label(""));
            Body.AddChildControl(new Label(Message.GetMessage("GatWMS023096")));
            Body.AddChildControl(new Label(""));
            var panButtons = new Buttons(DirectionType.Vertical);
            var butOk = new Button("BUT_OK", "OK");
            panButtons.AddChildControl(butOk);

            Body.AddChildControl(panButtons);
            // Scanning is switched off and focus moves to OK, so the only action left is
            // confirming.
            TriggerCodeScanned = false;
            FocusedObject = butOk;
        }

        /// <summary>
        /// Při prvním spuštění zjisti jakej je on :-)
        /// </summary>
        protected override SwiftForm Inicializace()
        {
            SwiftForm result = null;

            // When a key is missing an error message is raised and the field keeps its default 0.
            if(InfoKontext.ContainsKey(KontextKeys.HT_KEY_ORGANIZACE))
                _organizace = InfoKontext.Get<int>(KontextKeys.HT_KEY_ORGANIZACE);
            else
                Message.Error("GatWMS022533");

            if(InfoKontext.ContainsKey(KontextKeys.KEY_OS_ZBOZI))
                _zdroj = InfoKontext.Get<int>(KontextKeys.KEY_OS_ZBOZI);
            else
                Message.Error("GatWMS022534");

            result = _VyberVykresu();
            return result;
        }

        /// <summary>  
        /// Vyber výkresu podle aktuální stanice a zdroje
        /// </summary>
        private SwiftForm _VyberVykresu()
        {
            SwiftForm result = null;
            SelectForm.Config config = new SelectForm.Config
            {
                Reference = "",
                Subjekt = 0,
                AlwaysShowDialog = false,
                RowFilter = true,
                AllowBarCodeRead = true,
                Buttons = SelectForm.ButtonsEnum.OkStorno,
                UserData = FuserData()
            };
            // The organization and source go into the user data that filters the "vykres"
            // selection.
            config.UserData.Reset("organizace", _organizace);
            config.UserData.Reset("zdroj", _zdroj);
            config.Code = "vykres";
            config.Nadpis = Message.GetMessage("GatWMS022774");
            SelectForm sfTmp = new SelectForm(Sklad, Uzivatel, "VyberVykresu", config);
            // Zero, one or several rows decide between an error, a direct choice, and returning
            // the form for the user.
            if (sfTmp.RowCount == 0)
            {
                Message.Error("GatWMS022596");
            }
            else if (sfTmp.RowCount == 1)
            {
                // The first column of the only row is taken as the drawing number.
                _vykres = Convert.ToInt32(sfTmp.DataStore.Rows[0][0]);
                _KontrolaVykresu();
                // The form is built here because no selection form is returned, so the result
                // stays null.
                Finalizace();
            }
            else
            {
                result = sfTmp;
            }
            return result;
        }

        /// <summary>
        /// Obsluha událostí které jdou do této funkce
        /// </summary>
        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "VyberVykresu":
                    // A missing "canceled" flag counts as confirmed. A missing "value" gives
                    // drawing 0.
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        _vykres = inputParams.GetInt32("value", 0);
                        _KontrolaVykresu();
                        Finalizace();
                    }
                    else
                    {
                        closed = true;
                    }
                    break;
                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }

        /// <summary>
        /// Obsluha událostí na tomto formuláři
        /// </summary>
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            switch (udalost)
            {
                case SwiftEvent.button_clicked:
                    switch (objectId)
                    {
                        case "BUT_OK":
                            closed = true;
                            break;
                        default:
                            base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                            break;
                    }
                    break;
                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }
        }

        private void _KontrolaVykresu()
        {
            // The Cowley procedure is obtained for the folder of the chosen drawing. The using
            // block disposes it after Run.
            var kontrolaWhSrv = NrsCowley.GetCowley(
                    145,
                    "nsp_wms_kontrola_vykresu",
                    SqlSelect.GetFolderNumber(_vykres),
                    true);
            using (INrsCowley cwl = kontrolaWhSrv)
            {
                cwl.Initialize(_vykres, Caller.Cowley);
                // ParamsOK is set before Run, so the call runs with the drawing passed to
                // Initialize.
                cwl.ParamsOK = true;
                cwl.Run();
            }
        }
        protected override CloseDialog CloseDialogForm()
        {
            return null;
        }
    }
}

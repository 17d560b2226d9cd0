/*
 * Drives a handheld workflow that scans a package barcode, shows its shipment data, and then
 * releases the package either without defects or with defects the user picks. Inicializace builds
 * the body and opens the scan form; each child form returns through ZpracujUdalostComeBack by its
 * flow key, and the body buttons go through ZpracujUdalostBody. _subjekt carries the scanned
 * package between the scan and the release step. After a release, _PredatVysledek may hand the
 * result to another configured WMS function. Otherwise _Opakuj reopens the scan so the next
 * package can be processed.
 */
using Noris.Cyvelin.Srv;
using Noris.Srv;
using Swift;
using System;
using System.Collections.Generic;
using System.Data;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// F22135 - Uvolnit bez závad/Vybrat závady
    /// </summary>
    [Serializable]
    public class F22135 : FFunction
    {
        /// <summary>
        /// The three labels are filled from row 0 of the shipment query after a scan: the shipment
        /// reference, the stock card reference and the stock card name.
        /// </summary>
        private Swift.Label _idLabel = new Swift.Label(System.Drawing.Color.DarkRed, true);
        private Swift.Label _zboziLabel = new Swift.Label(System.Drawing.Color.DarkGreen, true);
        private Swift.Label _nazevLabel = new Swift.Label(System.Drawing.Color.Blue, true);
        /// <summary>
        /// Set true in Inicializace, and nowhere set false here; _Opakuj loops back to the scan
        /// form only while it is true.
        /// </summary>
        private bool _repeat;
        /// <summary>
        /// Number of the scanned package taken from the scan form's "value". It is the subject the
        /// release runs on and is reset to 0 before each new scan.
        /// </summary>
        private int _subjekt;

        //***************************************************************************************
        #region Construktor
        /// <summary>
        /// construktor funkce
        /// </summary>
        /// <param name="cislo"></param>
        /// <param name="sklad"></param>
        /// <param name="uzivatel"></param>
        /// <param name="modul"></param>
        /// <param name="kontext"></param>
        public F22135(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
          : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }
        #endregion

        //***************************************************************************************
        //***************************************************************************************
        protected override void Finalizace()
        {
            // nadpis a šablonu
            this.MakePanels(false);
            // body

            Body.AddChildControl(new Swift.Label(""));
            // The labels are the same instances for the whole function, so later Text changes show
            // on this body without rebuilding it.
            Body.AddChildControl(_idLabel);
            Body.AddChildControl(_zboziLabel);
            Body.AddChildControl(_nazevLabel);
            Body.AddChildControl(new Swift.Label(""));

            // sekce tlačítek
            Buttons buttons = new Buttons(DirectionType.Horizontal);
            Button bezZavad = new Button("BUT_bez_zavad", "Uvolnit bez závad");
            buttons.AddChildControl(bezZavad);
            Button zavady = new Button("BUT_zavady", "Vybrat závady");
            buttons.AddChildControl(zavady);

            // přidám sekci tlačítek
            Body.AddChildControl(buttons);

            // focus
            this.TriggerCodeScanned = false;
            // Focus starts on the release-without-defects button.
            this.FocusedObject = bezZavad;
        }

        protected override Swift.SwiftForm Inicializace()
        {
            // Enables the scan loop before the body is built and the first scan form is returned.
            _repeat = true;
            this.Finalizace();
            return _SelectBaleni();
        }

        private Swift.SwiftForm _SelectBaleni()
        {
            SelectForm.Config config = new SelectForm.Config();
            config.AlwaysShowDialog = true;
            config.AllowBarCodeRead = true;
            // The scan form accepts only a read barcode and offers Storno as its only button.
            config.OnlyBarCodeRead = true;
            config.SelectFirstRow = false;
            config.Dimension = SwiftDimension.Barcode;
            config.Buttons = SelectForm.ButtonsEnum.Storno;
            config.Code = "select_0";
            config.UserData = this.FuserData();
            // The heading comes from parameter zalozka_0, with the given text as the default.
            config.Nadpis = GetParametr($"zalozka_0", "Načti kód balení");

            return new SelectForm(Sklad, Uzivatel, "SelectBaleni", config);
        }

        private Swift.SwiftForm _SelectZavady()
        {
            string sqlSource = @"SELECT n.cislo_subjektu
,n.reference_subjektu AS [Reference]
,n.nazev_subjektu AS [Název]
,n.typ AS [Typ]
FROM lcs.neshoda_22 n
WHERE n.cislo_poradace = 22645
ORDER BY 2";
            string sql = GetParametr($"select_podklad", sqlSource);

            SelectForm.Config config = new SelectForm.Config();
            config.AlwaysShowDialog = true;
            config.RowFilter = false;
            config.AllowBarCodeRead = false;
            config.OnlyBarCodeRead = false;
            config.SelectFirstRow = false;
            config.Buttons = SelectForm.ButtonsEnum.OkStorno;
            config.Code = "select_1";
            // Multi-select makes the form return its choices as the "values" array read in the
            // SelectZavady come-back.
            config.MultiSelect = true;

            config.UserData = this.FuserData();
            config.Nadpis = GetParametr("zalozka_1", "Vyber závady");

            return new SelectForm(Sklad, Uzivatel, "SelectZavady", config);
        }

        private SwiftForm _Uvolnit(bool uvolnitBezZavad, Int32Array zavady)
        {
            int result = 0;
            // Releasing with defects needs at least one defect id; a null or empty array reports
            // an error.
            if (!uvolnitBezZavad && (zavady is null || zavady.Count == 0)) Message.Error("Závady musí být zadány");
            // The Cowley call receives the flag and the defect ids through UserData. It is
            // initialized on the scanned package and marked ParamsOK before Run.
            using (var cow = NrsCowley.GetCowley(22351, "UvolnitBaleni", 0, true))
            {
                cow.UserData.Add("UvolnitBezZavad", uvolnitBezZavad);
                cow.UserData.Add("Zavady", zavady);
                cow.Initialize(_subjekt, Swift.Caller.Cowley);
                cow.ParamsOK = true;
                cow.Run();
                // Only the first result entry is used. An empty result set leaves 0, which later
                // skips the hand-off and goes straight to the next scan.
                if (cow.ResultSet.Count > 0) result = cow.ResultSet[0];
            }

            return _PredatVysledek(result);
        }

        private SwiftForm _PredatVysledek(int vysledek)
        {
            SwiftForm form = null;
            // Hand-off target function number; the default "0" disables the hand-off. For example,
            // result 1234, predat_vysledek_do 50 and predat_vysledek_vyraz 7: if expression 7
            // evaluated for subject 1234 gives a value above 0, function 50 runs with kontext
            // {key: 1234}.
            int predatDo = Convert.ToInt32(GetParametr("predat_vysledek_do", "0"));
            if (vysledek > 0 && predatDo > 0)
            {
                int vyraz = Convert.ToInt32(GetParametr("predat_vysledek_vyraz", "0"));
                if (vyraz > 0)
                {
                    // The configured expression is evaluated for the result subject, and any value
                    // above 0 allows the hand-off.
                    if (SqlSelect.GetInt32(SqlVyrazInst.GetBoolForSubject(vyraz, vysledek)) > 0)
                    {
                        // The kontext key is parsed by name from parameter predat_vysledek_jako,
                        // and the result number is stored under it.
                        KontextKeys kontextKey = (KontextKeys)Enum.Parse(typeof(KontextKeys), GetParametr("predat_vysledek_jako", string.Empty));
                        Dictionary<KontextKeys, object> kontext = new Dictionary<KontextKeys, object>();
                        kontext.Reset(kontextKey, vysledek);

                        form = FModul.RunWmsFunction(predatDo, Sklad, Uzivatel, this.Modul, kontext, "PredatVysledek");
                    }
                }
            }

            // When no hand-off form was produced, the workflow falls back to repeating the scan.
            return form ?? _Opakuj();
        }

        private SwiftForm _Opakuj()
        {
            SwiftForm form = null;
            if (_repeat)
            {
                // Clears the previous package before the new scan, so a later release cannot reuse
                // it.
                _subjekt = 0;
                form = _SelectBaleni();
            }
            // Returns null when _repeat is false.
            return form;
        }

        /// <summary>
        /// Metoda obsluhující události ve form v doméně Body
        /// </summary>
        /// <param name="closed">ukončení funkce</param>
        /// <param name="udalost">událost</param>
        /// <param name="objectId">ID objektu, nad kterým nastala událost</param>
        /// <param name="inputParams">vstupní parametry z form</param>
        /// <param name="dic">list ovládacích prvků dané form</param>
        /// <param name="outputParams">výstupní parametry pro nastavení form a ovládacích prvků</param>
        /// <param name="newForm">nová zobrazovaná form; null = zůstane zachována aktuální form</param>
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Swift.Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            switch (udalost)
            {
                case SwiftEvent.button_clicked:
                    switch (objectId)
                    {
                        case "BUT_bez_zavad":
                            // Releasing without defects passes a null defect array.
                            newForm = _Uvolnit(true, null);
                            break;

                        case "BUT_zavady":
                            // Opens the defect list; the release runs when it returns with a
                            // selection.
                            newForm = _SelectZavady();
                            break;

                        case "BUT_cancel": // Storno
                            break;

                        default:
                            // Unhandled button ids go to the base handler, which sets closed
                            // itself.
                            base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                            return;
                    }
                    break;

                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    return;
            }
            // Any handled button with no next form closes the function.
            closed = newForm is null;
        }
        /// <summary>
        /// Metoda obsluhující události w fromách v doméně Body (návratové z jiné funkce)
        /// </summary>
        /// <param name="flowKey">klíč funkce, ze které se vrací návratová form</param>
        /// <param name="newForm">nová zobrazovaná form; null = zůstane zachována aktuální form</param>
        /// <param name="closed">ukončení funkce</param>
        /// <param name="dic">list ovládacích prvků dané form</param>
        /// <param name="inputParams">vstupní parametry z form</param>
        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Swift.Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "SelectBaleni":
                    // A missing "canceled" entry counts as not cancelled.
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        _subjekt = inputParams.GetInt32("value", 0);
                        // Joins the shipment with its stock card for the scanned subject;
                        // Format.ToSql formats the number into the statement.
                        string sqlSub = "select wz.reference_subjektu id\r\n,kks.reference_subjektu refer\r\n,kks.nazev_subjektu nazev\r\nfrom lcs.wms_zasilka_22 wz \r\njoin lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = wz.zdroj\r\nwhere wz.cislo_subjektu = " + Format.ToSql(_subjekt);
                        Datastore dsSub = SqlSelect.RetrieveDatastore(sqlSub);
                        // Row 0 fills the labels; when no shipment row matched, the labels are cleared.
                        bool found = dsSub.RowCount() > 0;
                        _idLabel.Text = found ? dsSub.GetItemString(0, "id") : string.Empty;
                        _zboziLabel.Text = found ? dsSub.GetItemString(0, "refer") : string.Empty;
                        _nazevLabel.Text = found ? dsSub.GetItemString(0, "nazev") : string.Empty;
                        // Leaves closed and newForm untouched after filling the labels, so the
                        // workflow stays on the body with its buttons.
                        break;
                    }
                    // Cancelling the scan ends the function.
                    closed = true;
                    break;

                case "SelectZavady":
                    if (inputParams.GetBoolean("canceled", false)) { closed = true; break; }
                    Int32Array vals = (Int32Array)inputParams.Get("values");
                    // Confirming with nothing selected closes the function; otherwise the selected
                    // defect ids are released.
                    if (vals is null || vals.Count == 0) closed = true; else newForm = _Uvolnit(false, vals);
                    break;

                case "PredatVysledek":
                    // After the handed-off function returns, the scan loop continues.
                    newForm = _Opakuj();
                    break;

                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }

        protected override CloseDialog CloseDialogForm()
        {
            // No CloseDialog is supplied for this function.
            return null;
        }
    }
}

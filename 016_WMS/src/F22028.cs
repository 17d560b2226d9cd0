/*
 * Packing variant of F22002 that ties a new WMS document to a shipment and prints output when a
 * package starts and ends. CreateNewWmsDocument takes the shipment from the form parameters or
 * from a selection dialog and sets _NovaZasilka when none was obtained; BeforeLoadFunction then
 * prints the new-package output. The close menu item Nové balení leads to _NoveBaleni, which sets
 * _ZakladatNoveBaleni so that RealizeCheck skips its not-fully-packed question, realizes the
 * current document, inserts a fresh one for the same source and resets the form to it.
 * RealizeAfter can close the shipment and then runs the end-of-package print.
 */
using System;
using System.Collections;
using System.Data;
using XmlCommunicator;
using Base;
using Base.ExternalFunctions;

namespace WMS
{
	class F22028 : WMS.F22002
	{
        /// <summary>
        /// Set when CreateNewWmsDocument ends without a shipment id above zero; BeforeLoadFunction
        /// reads it to print the new-package output.
        /// </summary>
        bool _NovaZasilka = false;
        /// <summary>
        /// True only while _NoveBaleni runs, so RealizeCheck does not ask about unpacked items
        /// while a new package is being started.
        /// </summary>
        bool _ZakladatNoveBaleni = false;

		public F22028(FunctionInfo fi, Hashtable ht) : base(fi, ht)
		{
		}

        protected override int CreateNewWmsDocument(Globals.DokladWMSArgs dokladArgs)
        {
            int prijemce_id, dopravce_id;
            // For source class numbers -214 and 211, the source document's data is copied into the
            // arguments first; with BratVsechnySklady the warehouse is also switched to match the
            // source.
            switch (PodkladClassNumber)
            {
                case -214:
                case 211:
                    VyberPodklad2DokladWMS(ref dokladArgs);
                    if (BratVsechnySklady) ZmenaSkladuPodlePodkladu(dokladArgs.Podklad.Value);
                    break;
                default:
                    break;
            }

            UtvarZakazka2DokladWMS(dokladArgs);

            // Both ids stay 0 when sk_doklad_prijemce returns no rows; only the first row is read
            // otherwise.
            prijemce_id = 0;
            dopravce_id = 0;

            Retrieve rse = new Retrieve("sk_doklad_prijemce");
            rse.AddParameter("cislo_subjektu", (object)dokladArgs.Podklad);
            System.Data.DataTable dt = rse.RetrieveDT();
            if (dt.Rows.Count > 0)
            {
                prijemce_id = Others.ConvertToInt(dt.Rows[0]["prijemce"], -1);
                dopravce_id = Others.ConvertToInt(dt.Rows[0]["druh_prepravy"], -1);
            }

            // A shipment passed in the form parameters under HT_KEY_ZASILKA takes precedence; 0
            // means none was passed, and a selection dialog is offered instead.
            int zasilka = 0;
            if (Parametry != null && Parametry.Contains(HT_KEY_ZASILKA))
                zasilka = Others.ConvertToInt(Parametry[HT_KEY_ZASILKA], 0);

            if (zasilka == 0)
            {
                // The trida_baleni parameter (default 445) chooses the dialog: 445 calls
                // VyberTransportnibaleni, 22351 calls VyberZasilky, and any other value leaves
                // zasilka at 0.
                switch (Params.GetInt32Value("trida_baleni", 445))
                {
                    case 445:
                        zasilka = Globals.VyberTransportnibaleni(prijemce_id, "V", true);
                        break;
                    case 22351:
                        zasilka = Globals.VyberZasilky(prijemce_id, dopravce_id, true);
                        break;
                    default:
                        break;
                }
            }

            // Example: a result of 0 or -1 leaves Zasilka unset and sets _NovaZasilka, so the
            // document is inserted without a shipment and the new-package print follows in
            // BeforeLoadFunction.
            if (zasilka > 0) dokladArgs.Zasilka = zasilka;
            else _NovaZasilka = true;

            return Globals.InsertUpdateDokladWMS(dokladArgs);
        }

        protected override void BeforeLoadFunction()
        {
            base.BeforeLoadFunction();

            // Runs after the base load step and only when no shipment was obtained at creation.
            if (_NovaZasilka) _TiskNoveZasilky();
        }

        /// <summary>
        /// Prints only when both the template id and the copy-count expression id are above zero.
        /// The copy count is obtained by evaluating that expression for the current document
        /// through sql_vyraz; no row or a count of 0 also skips printing. The print uses class
        /// 22264 with the current document as the only key.
        /// </summary>
        private void _TiskNoveZasilky()
        {
            int sablona_nove_baleni = Params.GetInt32Value("sablona_nove_baleni", 0);
            int vyraz_nove_baleni = Params.GetInt32Value("vyraz_pocet_kopii_nove_baleni", 0);
            if (sablona_nove_baleni > 0 && vyraz_nove_baleni > 0)
            {
                Retrieve r = new Retrieve("sql_vyraz");
                r.AddParameter("subjekt", (object)DokladWMSArgs.DokladWMS);
                r.AddParameter("vyraz", (object)vyraz_nove_baleni);
                using (System.Data.DataTable table = r.RetrieveDT())
                {
                    if (table.Rows.Count > 0)
                    {
                        int kopii = Others.ConvertToInt(table.Rows[0]["expr"], 0);
                        if (kopii > 0)
                        {
                            string sablona_nove_baleni_nazev = Params.GetStringValue(
                                "sablona_nove_baleni_nazev", "");
                            string transformace_nove_baleni = Params.GetStringValue(
                                "transformace_nove_baleni", "");
                            string tiskarna_nove_baleni = Params.GetStringValue(
                                "tiskarna_nove_baleni", "");
                            ArrayList keys = new ArrayList();
                            keys.Add(DokladWMSArgs.DokladWMS);
                            Globals.TiskDokladu(22264, transformace_nove_baleni,
                                sablona_nove_baleni, sablona_nove_baleni_nazev,
                                tiskarna_nove_baleni, kopii, keys, false, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as _TiskNoveZasilky but driven by the konec_baleni parameters; called at the
        /// end of RealizeAfter.
        /// </summary>
        private void _TiskKonecZasilky()
        {
            int sablona_konec_baleni = Params.GetInt32Value("sablona_konec_baleni", 0);
            int vyraz_konec_baleni = Params.GetInt32Value("vyraz_pocet_kopii_konec_baleni", 0);
            if (sablona_konec_baleni > 0 && vyraz_konec_baleni > 0)
            {
                Retrieve r = new Retrieve("sql_vyraz");
                r.AddParameter("subjekt", (object)DokladWMSArgs.DokladWMS);
                r.AddParameter("vyraz", (object)vyraz_konec_baleni);
                using (System.Data.DataTable table = r.RetrieveDT())
                {
                    if (table.Rows.Count > 0)
                    {
                        int kopii = Others.ConvertToInt(table.Rows[0]["expr"], 0);
                        if (kopii > 0)
                        {
                            string sablona_konec_baleni_nazev = Params.GetStringValue(
                                "sablona_konec_baleni_nazev", "");
                            string transformace_konec_baleni = Params.GetStringValue(
                                "transformace_konec_baleni", "");
                            string tiskarna_konec_baleni = Params.GetStringValue(
                                "tiskarna_konec_baleni", "");
                            ArrayList keys = new ArrayList();
                            keys.Add(DokladWMSArgs.DokladWMS);
                            Globals.TiskDokladu(22264, transformace_konec_baleni,
                                sablona_konec_baleni, sablona_konec_baleni_nazev,
                                tiskarna_konec_baleni, kopii, keys, false, false);
                        }
                    }
                }
            }
        }

        protected override void SetFormTitle()
        {
            // Title shows the shipment reference first and the source document reference second.
            Text = Message.GetMessage("Balení {0} dokladu {1}",
                DokladWMSArgs.ZasilkaRefer, DokladWMSArgs.PodkladRefer);
        }

        protected override string DocumentTabName
        {
            get
            {
                return Message.GetMessage("K zabalení");
            }
        }

        protected override void CloseMenuAddItems(ref QuestionForm.MenuButtons menuButtons)
        {
            // Nové balení is offered only while the document is not fully issued; its return value
            // 1 is handled in CloseMenuOnClick.
            if (!JeVseVydano()) menuButtons.Add(Message.GetMessage("Nové balení"), 1);
        }

        protected override void CloseMenuOnClick(int return_value, ref bool zavritFormular, ref bool pokracovat)
        {
            switch (return_value)
            {
                case 1:
                    // pokracovat is assigned only in this branch; other values leave it as the
                    // caller passed it.
                    zavritFormular = _NoveBaleni(out pokracovat);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns whether the form should close; pokracovat becomes true only when the new
        /// document was inserted and the form was reset to it.
        /// </summary>
        private bool _NoveBaleni(out bool pokracovat)
        {
            using (Base.Trace.TraceScope ts = Others.Trace.CreateScope("_NoveBaleni", this))
            {
                bool zavritFormular = false;
                pokracovat = false;

                try
                {
                    // Must be set before RealizeWmsDocument so RealizeCheck skips its
                    // not-fully-packed question; the finally block clears it on every path.
                    _ZakladatNoveBaleni = true;

                    // The menu offers this item only while JeVseVydano is false, so this question
                    // appears if that has changed since; any answer other than 0 stops without
                    // closing.
                    if (JeVseVydano() && QuestionForm.Show(Message.AnoNe, 0,
                        Message.GetMessage("Všechny položky dokladu jsou již plně zabaleny! " +
                        "Chcete skutečně zakládat nové balení?")) != 0)
                    {
                        zavritFormular = false;
                    }
                    else if (RealizeWmsDocument(false))
                    {
                        zavritFormular = true;

                        // The new document copies only the function and the source from the
                        // current one; no shipment is set here.
                        Globals.DokladWMSArgs args = new Globals.DokladWMSArgs();
                        args.FunkceWMS = Finfo.Funkce;
                        args.Podklad = DokladWMSArgs.Podklad;

                        // An insert failure is reported but leaves zavritFormular true, because
                        // the current document has already been realized at this point.
                        try
                        {
                            int newDokladWMS;
                            if (Globals.InsertUpdateDokladWMS(args, out newDokladWMS))
                            {
                                pokracovat = true;
                                // The form switches to the new document before its new-package
                                // output is printed, so the print uses the new document id.
                                ResetFormToNewDWMS(newDokladWMS);
                                _TiskNoveZasilky();
                            }
                        }
                        catch (Exception ex)
                        {
                            Globals.CatchEx(ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Globals.CatchEx(ex, ts);
                    zavritFormular = false;
                }
                finally
                {
                    _ZakladatNoveBaleni = false;
                }

                return zavritFormular;
            }
        }

        protected override bool RealizeCheck()
        {
            bool pokracovat = true;

            // Asks only for documents with a source, outside _NoveBaleni and while not everything
            // is issued; answer 0 continues, anything else stops realization.
            if (DokladSPodkladem && !_ZakladatNoveBaleni && !JeVseVydano())
                pokracovat = QuestionForm.Show(Message.AnoNe, 0,
                        Message.GetMessage("Podkladový doklad není dosud zcela zabalen! " +
                        "Ukončit balení?")) == 0;

            return pokracovat;
        }

        protected override void RealizeAfter(XmlResult result)
        {
            // Closing the shipment is offered only when exactly one record came back,
            // parametry_uzavreni_baleni is above zero and a shipment is set.
            if (result.ResultedRecords.Count == 1 &&
                Params.GetInt32Value("parametry_uzavreni_baleni", 0) > 0 &&
                !DokladWMSArgs.Zasilka.IsNull)
            {
                if (QuestionForm.Show(Message.AnoNe, 0,
                    Message.GetMessage("Uzavřít zásilku {0}?", DokladWMSArgs.ZasilkaRefer)) == 0)
                {
                    try
                    {
                        if (!UzavreniZasilky(DokladWMSArgs.Zasilka.Value,
                            Params.GetInt32Value("trida_baleni", 0), false))
                            Message.Error("Nepodařilo se uzavřít zásilku.");
                    }
                    catch (FSilentException)
                    {
                        Message.Warning("Uzavření zásilky bylo přerušeno uživatelem.");
                    }
                    catch (Exception ex)
                    {
                        Globals.CatchEx(ex, null,
                            "Nepodařilo se uzavřít zásilku.");
                    }
                }
            }
            // Runs whether or not the shipment was closed.
            _TiskKonecZasilky();
        }

    }
}

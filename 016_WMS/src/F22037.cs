/*
 * Closes a shipment record chosen from the call context or from a selection dialog, then
 * optionally prints a document for it. BeforeLoadFunction first checks that the two required
 * configuration values are set, then runs a loop. Each pass gets a record id, asks for
 * confirmation unless that is switched off, and passes the id to UzavreniZasilky. When that call
 * returns true and a template relation is configured, it prints through Globals.TiskDokladu. The
 * loop repeats only while function_repeat is "A" and a positive id was obtained. The method always
 * ends by throwing FSilentException.
 */
using System;
using System.Collections;
using Base;

namespace WMS
{
    /// <summary>
    /// Funkce slouží k uzavření zásilek. Funkce provede vytištění požadovaného dokladu.
    /// </summary>
    class F22037 : FFunction
    {
        public F22037(FunctionInfo fi, Hashtable param) : base(fi, param) { }

        protected override void BeforeLoadFunction()
        {
            base.BeforeLoadFunction();

            // Both configuration checks run before any record is chosen, so a misconfigured
            // function fails without showing the selection dialog.
            int SerieProTisk = Params.GetInt32Value("uzavreni_zasilky_sablona_poradac", 0);
            if (SerieProTisk == 0) throw new FFunctionException("V konfiguraci funkce není navázán pořadač.");

            int Sablona = Params.GetInt32Value("uzavreni_zasilky_sablona", 0);
            if (Sablona == 0) throw new FFunctionException("V konfiguraci funkce není navázána přehledová šablona.");

            // With ask_before set to N, the question is skipped. Any other value shows a
            // confirmation question before closing.
            bool automaticky = Params.GetStringValue("ask_before", "N") == "N";
            // This is true when show_result_info is "N" or missing. The value goes to both the
            // closing call and the print call.
            bool zobrazitOznameni = Params.GetStringValue("show_result_info", "N") == "N";
            // Only the exact value "A" turns on repetition; the default "N" runs a single pass.
            bool autoKolotoc = Params.GetStringValue("function_repeat", "N") == "A";

            int zprac = 0;

            do
            {

                #region Vyber zasilek
                // kontext_subjekt holds the name of a context key rather than the id itself. When
                // the context contains that key, the id is read directly, with 0 on conversion
                // failure, and no dialog appears.
                string klic = Params.GetStringValue("kontext_subjekt", string.Empty);

                if (Parametry.Contains(klic))
                {
                    zprac = Others.ConvertToInt(Parametry[klic], 0);
                }
                else
                {
                    // When there is no context id, an OK/Cancel selection dialog is used. It is
                    // pre-filled with the reference from the context key named by
                    // kontext_reference, if that key is present.
                    FSelect.Config cnf = new FSelect.Config("uzavreni_zasilky", FSelect.ButtonsEnum.OkStorno, true, true, Message.GetMessage("Výběr zásilky"));

                    klic = Params.GetStringValue("kontext_reference", string.Empty);
                    if (Parametry.Contains(klic))
                        cnf.Reference = Parametry[klic].ToString();

                    using (FSelect fs = new FSelect(cnf))
                    {
                        zprac = fs.GetIntValue;
                    }
                }

                // The id is passed to TestReturnValue before the branch below, along with the
                // message for when nothing is found.
                TestReturnValue(zprac, Message.GetMessage("Nebyl nalezen žádný doklad ke zpracování."));
                #endregion

                // A zero or negative id, such as a cancelled selection, ends the repetition after
                // this pass.
                if (zprac > 0)
                {
                    try
                    {
                        // Answer index 0 of the yes/no question counts as consent; any other
                        // answer skips closing and printing for this record.
                        if (automaticky || QuestionForm.Show(Message.AnoNe, 0, Message.GetMessage("Spustit funkci {0} nad vybranými záznamy?", "Uzavření zásilky")) == 0)
                        {
                            // PAR_TRIDA falls back to 445. The same class value is used for both
                            // closing and printing.
                            int tiskTrida = Params.GetInt32Value(PAR_TRIDA, 445);
                            bool uzavreno = UzavreniZasilky(zprac, tiskTrida, zobrazitOznameni);

                            DataRecord tiskSablona = Params.GetRelationValue("sablona_info");
                            // Printing needs both a successful close and a template relation whose
                            // Subjekt is positive.
                            if (uzavreno && tiskSablona.Subjekt > 0)
                            {
                                // After a confirmed question the document goes straight to the
                                // printer; without the question the print dialog is shown.
                                bool nahledTisku = !automaticky; // automatika znamena tichy tisk, cili zadne okno pro nahled
                                int PocetKopii = Params.GetInt32Value("pocet_kopie", 1);
                                string transInfo = Params.GetStringValue("transformace_info", "");
                                string tiskarna = Params.GetStringValue("tiskarna", string.Empty);

                                // The print call takes a list of marked records; here it holds
                                // only the one closed id.
                                ArrayList oznZaznamy = new ArrayList();
                                oznZaznamy.Add(zprac);
                                
                                Globals.TiskDokladu(tiskTrida, transInfo, tiskSablona.Subjekt, tiskSablona.Nazev,
                                    tiskarna, PocetKopii, oznZaznamy, nahledTisku, zobrazitOznameni);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures in closing or printing are reported here, and when repetition
                        // is on, the loop moves to the next record.
                        Globals.CatchEx(ex);
                    }
                }
                else
                {
                    autoKolotoc = false;
                }
            }
            while (autoKolotoc);

            // Even after success the function leaves BeforeLoadFunction through this exception,
            // never by a normal return.
            throw new FSilentException();
        }
    }
}

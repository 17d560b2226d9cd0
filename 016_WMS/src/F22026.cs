/*
 * Runs a configured follow-up server function over records the user picks, and can also print
 * them. BeforeLoadFunction reads the parameters and chooses a browse, either "obecna_funkce" or
 * "select_podklad". Record ids come from the caller's context parameter, a single-pick FSelect or
 * an FMultiSelect, and go to XML.RunFunction and Globals.TiskDokladu. When "function_repeat" is
 * "A", the pick-and-run cycle repeats until nothing is picked. The method never returns normally;
 * it ends by throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using Base;
using Message = Base.Message;
using XmlCommunicator;
namespace WMS
{
    internal class F22026 : FFunction
    {
        #region "Methods"
        public F22026(FunctionInfo fi, Hashtable param)
            : base(fi, param)
        {
        }

        protected override void BeforeLoadFunction()
        {
            base.BeforeLoadFunction();

            int trida = Params.GetInt32Value(PAR_TRIDA, 0);
            int sablonaPoradac = Params.GetInt32Value("obecna_funkce_sablona_poradac", 0);
            string tridaFun = Params.GetStringValue("select_podklad", "");

            string browse = "obecna_funkce";

            // Without "select_podklad", the general browse is used, and it needs both a template
            // and a folder configured; if either is missing, loading fails with
            // FFunctionException.
            if (string.IsNullOrEmpty(tridaFun))
            {
                if (Params.GetInt32Value("obecna_funkce_sablona", 0) == 0)
                    throw new FFunctionException("V konfiguraci funkce není navázána přehledová šablona.");

                if (sablonaPoradac == 0)
                    throw new FFunctionException("V konfiguraci funkce není navázán pořadač.");
            }
            else
                browse = "select_podklad";

            DataRecord doklad = Params.GetRelationValue("navazna_funkce");
            DataRecord info = Params.GetRelationValue("sablona_info");
            // The default "N" runs without confirmation; any other value asks before running.
            bool automaticky = Params.GetStringValue("ask_before", "N") == "N";
            bool printNotSuccessMsg = Params.GetStringValue("show_result_info", "N") == "N";

            bool repeatFunction = Params.GetStringValue("function_repeat", "N") == "A"; //nastavení pro opakování funkce

            FMultiSelect.FCreateConfig fc = new FMultiSelect.FCreateConfig(Finfo, browse);
            fc.Nadpis = Message.GetMessage("Výběr záznamů");

            string paramKontextSubjekt = Params.GetStringValue("kontext_subjekt", string.Empty);
            string paramKontextReference = Params.GetStringValue("kontext_reference", string.Empty);
            
            do
            {
                ArrayList VybraneDocs = new ArrayList();

                // A context subject passed by the caller is used as the only record, and repeating
                // is switched off. Without that, the loop would rerun on the same id with nothing
                // to stop it.
                if (Parametry.Contains(paramKontextSubjekt) && browse == "obecna_funkce")
                {
                    VybraneDocs.Add(Others.ConvertToInt(Parametry[paramKontextSubjekt], 0));
                    repeatFunction = false;
                }
                else
                {
                    // For select_podklad, the context subject and reference are passed into the
                    // browse as parameters, defaulting to 0 and "" when absent. The general browse
                    // receives only the reference.
                    if (browse == "select_podklad")
                    {
                        int kontext_subjekt = 0;
                        string reference = "";
                        if (Parametry.Contains(paramKontextSubjekt))
                            kontext_subjekt = Others.ConvertToInt(Parametry[paramKontextSubjekt], 0);
                        if (Parametry.Contains(paramKontextReference))
                            reference = Parametry[paramKontextReference].ToString();

                        fc.AddParameter("kontext_subjekt", kontext_subjekt);
                        fc.AddParameter("kontext_reference", reference);
                    }
                    else
                        if (Parametry.Contains(paramKontextReference))
                            fc.Reference = Parametry[paramKontextReference].ToString();
                    // Single pick: a result of 0 or less throws FFunctionException, which leaves
                    // the loop and the method at once, outside the catch below.
                    if (Params.GetStringValue("multi_select", "N") == "N")
                    {
                        FSelect.Config fconfig = fc;
                        fconfig.Buttons = FSelect.ButtonsEnum.OkStorno;
                        using (FSelect sel = new FSelect(fconfig))
                        {
                            int vybranyDok = sel.GetIntValue;

                            if (vybranyDok > 0)
                                VybraneDocs.Add(vybranyDok);
                            else
                                throw new FFunctionException("Nebyl nalezen žádný doklad ke zpracování.");
                        }
                    }
                    else
                    {
                        // Multi pick: an empty selection leaves VybraneDocs empty, which ends the
                        // loop below.
                        using (FMultiSelect sel = new FMultiSelect(fc))
                            VybraneDocs.AddRange(sel.GetDocuments());
                    }
                }
                
                if (VybraneDocs.Count > 0)
                {
                    try
                    {
                        // The follow-up function runs only when one is linked; the print below can
                        // still run without it.
                        if (doklad.Subjekt > 0)
                        {
                            if (automaticky || QuestionForm.Show(Message.AnoNe, 0, Message.GetMessage("Spustit funkci {0} nad vybranými záznamy?", doklad.Nazev)) == 0)
                            {
                                XMLRunArgs args = new XMLRunArgs(doklad.Subjekt, trida);
                                args.SupressSuccessMsg = !printNotSuccessMsg;
                                // The folder and the warehouse from Cache travel with the call,
                                // inside a "params" user-data table with a single "sklad" column.
                                args.FolderID = sablonaPoradac;

                                UserDataParams skladParams = new UserDataParams();
                                skladParams.AddParameter("sklad", Cache.Sklad);
                                args.UserData.Add(skladParams);

                                // Copying the ArrayList into int[] unboxes each entry, so every
                                // selected id must be a boxed int; otherwise the copy throws and
                                // the catch below reports it.
                                int[] array = new int[VybraneDocs.Count];
                                VybraneDocs.CopyTo(0, array, 0, array.Length);
                                args.SubjectID.AddRange(array);
                                int navaznaFunkceParam = Params.GetInt32Value("navazna_funkce_param", 0);
                                if (navaznaFunkceParam > 0)
                                    args.StoredParams.Add(new Record(1496, navaznaFunkceParam));

                                //zadavani explicitniho parametru pro navaznou funkci
                                ZadejExplicitniParametr(args);

                                //zadavani explicitniho vztahu pro navaznou funkci
                                ZadejExplicitniVztah(args);

                                XmlResult result;
                                XML.RunFunction(args, out result);

                                // Each module function whose id matches "predat_vysledek_do" is
                                // opened. Only the first resulting record is passed on, under the
                                // name from "predat_vysledek_jako"; with no name, the target gets
                                // an empty table.
                                if (result.ResultedRecords.Count > 0)
                                {
                                    int funkceId = Params.GetInt32Value("predat_vysledek_do", 0);
                                    if (funkceId > 0)
                                    {
                                        for (int i = 0; i < Cache.ModulFIs.Length; i++)
                                        {
                                            if (Cache.ModulFIs[i].Funkce == funkceId)
                                            {
                                                Hashtable ht = new Hashtable();
                                                string parametrName = Params.GetStringValue("predat_vysledek_jako", "");
                                                if (!string.IsNullOrEmpty(parametrName))
                                                    ht.Add(parametrName, result.ResultedRecords[0]);
                                                FModul.MenuAction(Cache.ModulFIs[i], ht);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Printing runs whenever an info template is linked, whether or not a
                        // follow-up function ran.
                        if (info.Subjekt > 0)
                        {
                            // The document goes straight to the printer only when the user was
                            // asked before running.
                            bool primyTisk = !automaticky;
                            int pocetKopii = Params.GetInt32Value("pocet_kopie", 1);
                            string transformace = Params.GetStringValue("transformace_info", "");
                            string tiskarna = Params.GetStringValue("tiskarna", string.Empty);
                            Globals.TiskDokladu(trida, transformace, info.Subjekt, info.Nazev, tiskarna, pocetKopii, VybraneDocs, primyTisk, printNotSuccessMsg);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors from the run or the print are reported here, and the loop
                        // continues if repeating is on.
                        Globals.CatchEx(ex, null);
                    }
                }
                else
                    repeatFunction = false;

            } while (repeatFunction);

            // Every way out of the loop ends here or in an earlier exception, so
            // BeforeLoadFunction never returns normally.
            throw new FSilentException();
        }
        #endregion
    }
}

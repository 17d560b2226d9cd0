/*
 * Lets the user pick a document to pick goods from and an issue position, shows the document's
 * information, and on OK starts the follow-up function configured for that document's class.
 * ProcessParametres takes the document from the passed parameters or from a selection dialog, then
 * asks for the position. Only when both values are positive does it set the SQL parameters and
 * refresh the visible tab. BtnOK_Click looks up the document's class and maps it to a function
 * number from Params. It then finds that function in Cache.ModulFIs, opens it with the document
 * and position in a Hashtable, and closes this form.
 */
using System;
using System.Collections;
using Base;

namespace WMS
{
    /// <summary>
    /// Jedná se o funkci pro výběr podkladu, odkud se bude vychystávt
    /// </summary>
    internal class F22101 : FInfo
    {
        /// <summary>
        /// Position chosen in ProcessParametres; zero or less makes OK do nothing and clears the
        /// shown information.
        /// </summary>
        private int _Pozice;

        public F22101(FFunction.FunctionInfo fi, Hashtable ht) : base(fi, ht) { }

        #region Private methody

        /// <summary>
        /// Uses the document number from Parametry when it is present and non-zero. Otherwise it
        /// opens an FSelect dialog prefilled with the given reference and takes its integer result.
        /// </summary>
        private int _SelectDoklad(string reference)
        {
            int podklad = 0;

            if (Parametry != null && Parametry.Contains(HT_KEY_PODKLAD))
                podklad = Others.ConvertToInt(Parametry[HT_KEY_PODKLAD], 0);

            if (podklad == 0)
            {
                UserDataParams udp = new UserDataParams(Finfo.Funkce);
                FSelect.Config config = new FSelect.Config(PAR_PODKLAD, FSelect.ButtonsEnum.OkStorno, udp, true, true, Message.GetMessage("Výběr dokladů"));
                config.Reference = reference;
                if (config.Reference == null)
                    config.Reference = string.Empty;

                using (FSelect f = new FSelect(config))
                {
                    podklad = f.GetIntValue;
                }
            }

            // A cancelled or empty selection ends with an exception, so callers only ever receive
            // a positive number, which is also used to switch the warehouse.
            if (!(podklad > 0))
                throw new FFunction.FFunctionException("Nebyl vybrán žádný doklad.");

            ZmenaSkladuPodlePodkladu(podklad);
            return podklad;
        }

        /// <summary>
        /// Leaves trida at 0 when the retrieve does not return exactly one row (after an error
        /// message) and when an exception is caught and reported. BtnOK_Click then falls into its
        /// default branch and shows a second error.
        /// </summary>
        private void _GetTridaSklad(int podklad, out int trida)
        {
            trida = 0;

            try
            {
                Retrieve r = new Retrieve("trida_from_podklad");
                r.AddParameter(PAR_PODKLAD, podklad);

                System.Data.DataTable dt = r.RetrieveDT();

                if (dt.Rows.Count != 1)
                {
                    Message.Error("Nebyla jednoznačně nalezena třída dokladu!");
                    return;
                }

                trida = Convert.ToInt32(dt.Rows[0][PAR_TRIDA]);
            }
            catch (Exception ex)
            {
                Globals.CatchEx(ex, null);
            }
        }

        #endregion Private methody

        #region Virtual methody

        protected override int InfoClassNumber()
        {
            return GetClassFromPodklad(Subject);
        }

        protected override bool ShowInputBox()
        {
            return false;
        }

        protected override bool ShowButtons()
        {
            return true;
        }

        protected override void ProcessParametres(Hashtable ht)
        {
            // Document first, then position. An exception from _SelectDoklad stops here before the
            // position dialog appears.
            Subject = _SelectDoklad(string.Empty);
            _Pozice = Globals.VyberVydejovePozice(true);

            if (Subject > 0 && _Pozice > 0)
            {
                SetSqlParam(":misto", _Pozice);
                string paramName = GetParameterName();
                SetSqlParam(paramName, Subject);
                RefreshVisibleTabPage();
            }
            else VymazInformace();
        }

        protected override void BtnOK_Click()
        {
            using (Base.Trace.TraceScope ts = Others.Trace.CreateScope("BtnOK_Click", this))
            {
                try
                {
                    if (Subject > 0 && _Pozice > 0)
                    {
                        int funkce = 0;
                        int trida;

                        _GetTridaSklad(Subject, out trida);

                        // Class 211 uses the funkce_pro_vydejky parameter and 214 uses
                        // funkce_pro_zapujcky. For example, class 214 with that parameter at 0
                        // ends in the error about the undefined function below. Any other class,
                        // including the 0 from a failed lookup, stops with an error.
                        switch (trida)
                        {
                            case 211:
                                funkce = Params.GetInt32Value("funkce_pro_vydejky", 0);
                                break;
                            case 214:
                                funkce = Params.GetInt32Value("funkce_pro_zapujcky", 0);
                                break;
                            default:
                                Message.Error("Funkci lze spustit jen nad výdejkou nebo smlouvou o zápůjčce.");
                                return;
                        }

                        if (funkce > 0)
                        {
                            bool founded = false;
                            foreach (FFunction.FunctionInfo fi in Cache.ModulFIs)
                            {
                                // founded is overwritten on each pass, so it stays true only when
                                // the loop ends through the break.
                                founded = fi.Funkce == funkce;
                                if (founded)
                                {
                                    Hashtable ht = new Hashtable();
                                    ht.Add(HT_KEY_PODKLAD, Subject);
                                    ht.Add(HT_POZICE_VYDEJ, _Pozice);
                                    ht.Add(HT_KEY_FIND_IN_PROCESS_DOCUMENTS, false);
                                    FModul.MenuAction(fi, ht);
                                    break;
                                }
                            } // foreach

                            if (!founded)
                                Message.Error("Návazná funkce není v modulu {0} definována.", Cache.ModulName);
                            // The form closes after the search whether or not the function was
                            // found.
                            Close();
                        }
                        else
                            Message.Error("Pro zvolený doklad není konfiguraci definována funkce pro vychystání.");
                    }

                }
                catch (Exception ex)
                {
                    Globals.CatchEx(ex, ts);
                }
            }
        }

        protected override string GetParameterName()
        {
            return ":podklad";
        }

        protected override int GetParameterValue(string barcode, BarCodeScanner.BarCodeTypes CodeType)
        {
            // A scanned barcode becomes the dialog's reference. If Parametry already holds a
            // document, that document is returned and the barcode is ignored.
            return _SelectDoklad(barcode);
        }
        #endregion Virtual methody
    }
}

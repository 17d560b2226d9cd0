/*
 * Drives a form that edits the planned quantity and position of one WMS item record, which must be
 * of type P in state Z. Init rejects any other selection, and SetParams prefills the quantity from
 * pocet_plan and the position from umisteni_1. CheckParams rejects a missing position or quantity,
 * or a quantity below what is already counted. EditacePolozkyWms then works in one transaction: it
 * deletes linked state-Z items and resets pocet_plan. It checks any extra quantity against the
 * position through KontrolaPozice, then saves the new quantity and position.
 */
using Noris.LCS.PrimaryVATDocument;
using Noris.LCS.Warehouse;
using Noris.Repo;
using Noris.Srv;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Data.SqlClient;
using static Noris.Srv.NrsCowley;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Blank application code for "EditacePolozkyWms".
    /// This file can be edited.
    /// </summary>
    public class EditacePolozkyWmsCwl : NrsCowley
    {
        /// <summary>
        /// Every later step reads RecordNumbers[0], so the edit is limited to exactly one record,
        /// and its type and state are read straight from the database.
        /// </summary>
        protected override void Init(InitEventArgs e)
        {
            if (RecordNumbers.Count != 1)
                Message.Error("GatWMS022008"); //Nelze otevřít editaci pro více než jeden objekt.
            if(SqlSelect.GetAttributeString(RecordNumbersClassNumber, RecordNumbers[0], "typ") != "P")//"polozka"
                Message.Error("GatWMS022030", EditStyles.GetDisplayValue("wms_typ_polozky_22", "P"));//Ověření, že edituje se objekt typu {0}
            if (SqlSelect.GetAttributeString(RecordNumbersClassNumber, RecordNumbers[0], "stav") != "Z")//"z delavala"
                Message.Error("GatWMS022031", EditStyles.GetDisplayValue("wms_stav_polozky_22", "Z"));//Ověření, že edituje se objekt ve stavu {0}
        }

        protected override void SetParams(SetParamsEventArgs e)
        {
            // The position's reference and name are filled next to its number so the form can
            // display them.
            Params.SetItem(0, "mnozstvi", SqlSelect.GetAttributeDecimal(RecordNumbersClassNumber, RecordNumbers[0], "pocet_plan"/* polozka.pocet_plan */));
            int umistni = SqlSelect.GetAttributeInt32(RecordNumbersClassNumber, RecordNumbers[0], "umisteni_1" /* polozka.umisteni_1 */);
            Params.SetItem(0, "pozice", umistni);
            Params.SetItem(0, "pozice_refer", SqlSelect.GetReference(umistni));
            Params.SetItem(0, "pozice_nazev", SqlSelect.GetName(umistni));            
        }

        protected override void CheckParams(CheckParamsEventArgs e)
        {
            if (Params.IsNull(0, "pozice"))
            {
                //Provedení nelze. Nezadaná pozice.
                Message.Error("GatWMS022033");
            }
            if (Params.IsNull(0, "mnozstvi"))
            {
                //Nelze detailně zkontrolovat zadanou pozici bez zadání množství.
                Message.Error("GatWMS022034");
            }

            decimal pocet = SqlSelect.GetAttributeDecimal(RecordNumbersClassNumber, RecordNumbers[0], "pocet");
            decimal pocetNenalezeno = SqlSelect.GetAttributeDecimal(RecordNumbersClassNumber, RecordNumbers[0], "pocet_nenalezeno");
            // The new quantity may not drop below what was already counted plus what was not
            // found; with mnozstvi 10, pocet 7 and pocet_nenalezeno 4, zbyva is -1 and
            // GatWMS022035 is raised.
            decimal zbyva = Params.GetItemDecimal(0, "mnozstvi") - pocet - pocetNenalezeno;
            if(zbyva<0)
            {
                //výsledné množství je menší než dosud nalezené. Chybný vstup.
                Message.Error("GatWMS022035");
            }
        }

        protected override void RelationChangedAfter(RelationChangedEventArgs e)
        {
            // Keeps the pozice parameter in step with the value picked on the form.
            Params.SetRelation(0, "pozice", e.NewValue);
        }

        public void EditacePolozkyWms()
        {
            try
            {
                try
                {
                    // Paired with SetComplete at the end of the block and with End in the finally
                    // clause.
                    DbTransaction.Current.Begin();
                    int polozkaCislo = RecordNumbers[0];
                    //vyhledani vsech nenalezenych pozic, ktere k operaci nalezne
                    string sql = "select vs.cislo_vztaz_subjektu from lcs.vztahysubjektu vs " +
                        "join lcs.wms_polozka_22 wp2 on wp2.cislo_nonsubjektu = vs.cislo_vztaz_subjektu " +
                        " and wp2.stav='Z' and "+
                        " vs.cislo_vztahu = 22683 " +
                        "and vs.cislo_subjektu ="+  polozkaCislo.ToSql();
                    // Collects items in state Z linked to the edited item through relation 22683.
                    SqlSelect.GetInt32Array(sql ,out Int32Array wpsozky);
                    foreach (int p in wpsozky)
                    {
                        // Each linked item is deleted before the item itself is changed.
                        NrsInstance.Delete(RecordNumbersClassNumber, p); //wms_polozka_22
                    }

                    /*nastaveni poslojky - originalni cislo pozice nechava nezmenene, pridava se 
                     * ke zdrojovemu mnozstvi nenalezeny pocet*/

                    INrsInstance polo22 = NrsInstance.GetInstance(RecordNumbersClassNumber, 22164);
                    polo22.Retrieve(polozkaCislo);
                    // Type and state are checked again on the retrieved instance, now inside the
                    // transaction.
                    if (polo22.Master.GetItemString(0, "typ") != "P")//"polozka"
                        Message.Error("GatWMS022030", EditStyles.GetDisplayValue("wms_typ_polozky_22", "P"));//Ověření, že edituje se objekt typu {0}
                    if (polo22.Master.GetItemString(0, "stav") != "Z")//"z delavala"
                        Message.Error("GatWMS022031", EditStyles.GetDisplayValue("wms_stav_polozky_22", "Z"));//Ověření, že edituje se objekt ve stavu {0}

                    decimal puvodni = polo22.Master.GetItemDecimal(0, "pocet");
                    decimal puvodniNenalezeno = polo22.Master.GetItemDecimal(0, "pocet_nenalezeno");
                    // Planned quantity is first reset to what is already handled (pocet +
                    // pocet_nenalezeno) and saved, so KontrolaPozice reads that value.
                    polo22.Master.SetItem(0, "pocet_plan", puvodni + puvodniNenalezeno);
                    polo22.Update();

                    decimal zmMnozstvi = Params.GetItemDecimal(0, "mnozstvi");
                    decimal zbyva = zmMnozstvi - puvodni - puvodniNenalezeno;
                    // Only the amount above what is already handled is checked against the
                    // position; an equal or smaller quantity skips the check.
                    if (zbyva > 0)
                        KontrolaPozice(Params.GetItemInt32(0, "pozice"), zbyva, polozkaCislo);

                    polo22.Master.SetItem(0, "pocet_plan", zmMnozstvi);

                    polo22.Master.SetRelation(0, "umisteni_1", Params.GetItemInt32(0, "pozice") ); // cislo pozice k prehrani
                    polo22.Update();

                    DbTransaction.Current.SetComplete();
                }
                catch (NrsException)
                {
                    // Inside a nested transaction the exception propagates to the caller;
                    // otherwise it ends here with SetComplete never reached.
                    if (DbTransaction.Current.IsNested)
                        throw;
                }
            }
            finally
            {
                DbTransaction.Current.End();
            }
        }

        public static void KontrolaPozice(int pozice, decimal zbyva, int polozka)
        {  

            // Loads the item's own row; only row 0 is read below.
            string sql = "select p.zdroj, p.rozpad, p.pocet, p.pocet_nenalezeno, p.pocet_plan, p.sklad, p.operator " +
                    "from lcs.wms_polozka_22 p where p.cislo_nonsubjektu= " + polozka.ToSql();

            Datastore dsp = SqlSelect.CreateDatastore(sql);
            dsp.Retrieve();

            int rozpad = dsp.GetItemInt32(0, "rozpad");
            int zdroj = dsp.GetItemInt32(0, "zdroj");
            int sklad = dsp.GetItemInt32(0, "sklad");
            int operatorWms = dsp.GetItemInt32(0, "operator");
            // NajdiPozici takes the quantity by ref, so a copy is passed and zbyva keeps its value
            // for the comparison below.
            decimal puvodni = zbyva;


            StavSkRozpadSrv.Rozpad rozp  = new StavSkRozpadSrv.Rozpad(rozpad);
            int akce = 0; //id programu z instance pozice, pri zadani pozice na operaci je zde 0
            string nazevPozice;
            decimal nalezeno;
            // Returns 0 when the position is not valid, and reports the quantity found there in
            // nalezeno and the position name in nazevPozice.
            int pos = WmsGlobals.NajdiPozici(operatorWms, zdroj, sklad, ref rozp, ref puvodni, out nalezeno, out nazevPozice, pozice, akce); 

             
            if(pos == 0)//chyba nastala (WmsGlobals.PoziceNalezena = bad)
                Message.Error("GatWMS022036",  nazevPozice);  //Vkládaná pozice {0} neexistuje.



            if (nalezeno < zbyva)
            {
                decimal pocet = dsp.GetItemDecimal(0, "pocet");
                decimal pocetNenalezeno = dsp.GetItemDecimal(0, "pocet_nenalezeno");
                decimal pocetPlan = dsp.GetItemDecimal(0, "pocet_plan");
                // Since pocet_plan was just saved as pocet + pocet_nenalezeno, the reported
                // shortfall usually equals zbyva; for example, pocet 3, pocet_nenalezeno 1 and a
                // new quantity of 10 give zbyva 6, and with nalezeno 5 the message shows 5 and 6.
                Message.Error("GatWMS022037", nalezeno, zbyva + pocetPlan - pocet - pocetNenalezeno);
            }
        }

    }
}

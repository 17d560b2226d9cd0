/*
 * Creates one WMS message record from the parameter form, then one status record per recipient,
 * each linked to the message by its record number. SetParams prefills the form: switch "V" and
 * locked when several records are selected, otherwise "U", and validity 24. FormCodeTable offers
 * the switch values, and CheckParams requires a user or category plus the message text.
 * PoslatWMSZpravu then collects the recipients and writes the message and all status rows inside
 * one transaction. Recipients are the selected records, a single user, or every subject of a
 * category read by SQL.
 */
using Noris.LCS.Base;
using Noris.Srv;
using Noris.UI.DataForm;
using System;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Program pri vytvareni WMS zprav
    /// </summary>
    class PoslatWmsZpravuCwl : NrsCowley
    {
        /// <summary>
        /// Vytvori WMS zpravu a pripradi ji uzivatelum
        /// </summary>
        public void PoslatWMSZpravu()
        {
            Int32Array uzivatele = new Int32Array();
            // Several selected records always win over the switch. With zero or one record the
            // switch decides, and any value other than "U" or "K" leaves the list empty, so the
            // message is saved with no status rows.
            if (RecordNumbers.Count > 1)
                uzivatele.AddRange(RecordNumbers); //zprava se poslala na vice vybranych uzivatelu
            else
            {
                string prepinac = Params.GetItemString(0, "prepinac", "");
                //zprava se poslala na jednoho uzivatele
                if (prepinac == "U")
                {
                    uzivatele.Add(Params.GetItemInt32(0, "uzivatel"));
                }
                //zprava se poslala na celou kategorii
                else if (prepinac == "K")
                {
                    // The out parameter replaces the empty array created above with the query
                    // result.
                    UzivateleKategorie(Params.GetItemInt32(0, "kategorie"), out uzivatele);
                }
            }

            try
            {   //cele pust v transakci
                // Begin, SetComplete and End bracket the message and all its status rows together,
                // and End sits in finally so it runs on every path.
                DbTransaction.Current.Begin();
                //vytvoreni zpravy
                using (INrsInstance zprava = NrsInstance.GetInstance(22323, 22263))
                {
                    zprava.Reset();
                    zprava.Master.SetItem(0, "platnost", Params.Rows[0]["platnost"]);
                    zprava.Master.SetItem(0, "potvrzovat_jednotlive", Params.Rows[0]["potvrzovat_jednotlive"]);
                    zprava.Master.SetItem(0, "zprava", Params.Rows[0]["zprava"]);
                    zprava.Master.SetItem(0, "odesilatel", gCache.UserNumber);
                    // The loop below reads zprava.RecordNumber after this Update, which links each
                    // status row to the saved message.
                    zprava.Update();

                    //vytvareni instanci WMS z prav pro uzivatele
                    using (INrsInstance stavZprava = NrsInstance.GetInstance(StavWmsZpravyInst.CisloTridy, StavWmsZpravyInst.CisloPoradace))
                    {
                        foreach (int uzivatel in uzivatele)
                        {
                            // One instance serves every recipient. Reset clears the previous
                            // recipient's values, and StavWmsZpravyInst.ResetAfter sets state "N",
                            // before the new user and message are filled in.
                            stavZprava.Reset();
                            stavZprava.Master.SetItem(0, "uzivatel", uzivatel);
                            stavZprava.Master.SetItem(0, "zprava_wms", zprava.RecordNumber);

                            stavZprava.Update();
                        }
                    }
                }

                //size transakce a ukonceni
                DbTransaction.Current.SetComplete();
            }
            catch (NrsException)
            {
                if (DbTransaction.Current.IsNested) // transakce nestartovala pri startu, ale uz byla pred spustenim
                    throw; // dal necham propagovat vyjimku, uz se o transakci stara jiny Cowley, ktery ji zavolal
            }
            finally
            {
                DbTransaction.Current.End();
            }

        }

        /// <summary>
        /// Lists the switch choices. "V" is offered only with more than one selected record,
        /// matching the value SetParams sets and locks in that case.
        /// </summary>
        protected override void FormCodeTable(object dataForm, CodeTableEventArgs e)
        {
            if (e.ActualItem == "prepinac")
            {
                e.CodeTable.AddCodeTableItem("U", "Uživatel", true);
                e.CodeTable.AddCodeTableItem("K", "Kategorie", true);
                if (RecordNumbers.Count > 1)    //jen pokud je vybrano vice uzivatelu (tj. je nastaveny prepinac V)
                    e.CodeTable.AddCodeTableItem("V", "Vybraní uživatelé", true);
            }
        }

        protected override void SetParams(SetParamsEventArgs e)
        {
            // Defaults apply only when no implicit parameters were given. With exactly one
            // selected record it becomes the user, and its name is looked up in the current class.
            // With none, the user stays empty for CheckParams to report.
            if (!HasImplicitParams)
            {
                if (RecordNumbers.Count > 1)
                {
                    Params.SetItem(0, "prepinac", "V");
                    Params.Form.ColumnProtect("prepinac", true);
                }
                else
                {
                    Params.SetItem(0, "prepinac", "U");
                    if (RecordNumbers.Count == 1)
                    {
                        Params.SetItem(0, "uzivatel", RecordNumbers[0]);
                        Params.SetItem(0, "uzivatel_nazev", Noris.Srv.SqlSelect.GetName(RecordNumbers[0], ClassNumber));
                    }
                }

                Params.SetItem(0, "platnost", 24);
            }
        }

        protected override void CheckParams(CheckParamsEventArgs e)
        {
            // With more than one record the recipients come from the selection, so only the
            // single-user and category branches need a value, where 0 means nothing chosen.
            if (RecordNumbers.Count <= 1)
            {
                string prepinac = Params.GetItemString(0, "prepinac", "");
                if (prepinac == "U")
                {
                    if (Params.GetItemInt32(0, "uzivatel", 0) == 0)
                        Message.Error("GatWMS022382");
                }
                else if (prepinac == "K")
                {
                    if (Params.GetItemInt32(0, "kategorie", 0) == 0)
                        Message.Error("GatWMS022381");
                }
            }
            if (string.IsNullOrEmpty(Params.GetItemString(0, "zprava", "")))
                Message.Error("GatWMS022302");
        }

        /// <summary>
        /// Reads the subject numbers linked to the category through lcs.subjekt_hledspec, keeping
        /// only those that also exist in lcs.subjekty.
        /// </summary>
        private void UzivateleKategorie(int kategorie, out Int32Array uzivatele)
        {
            string select =
@"select sh.cislo_subjektu uzivatel
from lcs.kategorie k
join lcs.subjekt_hledspec sh on sh.cislo_selected = k.cislo_kategorie
join lcs.subjekty uz on uz.cislo_subjektu = sh.cislo_subjektu
where k.cislo_kategorie =" + Format.ToSql(kategorie);

            SqlSelect.GetInt32Array(select, out uzivatele);
        }
    }
}

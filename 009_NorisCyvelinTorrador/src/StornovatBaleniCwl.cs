/*
 * Cancels each selected package, which receipt items reference through uz_id1. Each package is
 * checked against its open receipt item and against the breakdown row found by _DohledejRozpad. A
 * package with neither breakdown stock nor an open receipt item is simply marked cancelled. A
 * package in stock must match its receipt in quantity and location; its operation report may be
 * cancelled first, and then the receipt is reversed before the package is marked. All selected
 * packages share one transaction, so an exception on any package ends the loop for the rest.
 */
using Noris.LCS.Base;
using static Noris.Repo.Classes;
using Noris.Srv;
using System;
using System.Linq;

namespace Noris.Cyvelin.Torrador
{
    public class StornovatBaleniCwl : NrsCowley
    {
        protected override void Init(NrsCowley.InitEventArgs e)
        {
            // At least one record is required; unlike NoveBaleniHv, any number of packages may be
            // cancelled in one run.
            if (RecordNumbers.Count < 1)
            {
                Message.Error("Funkce musí být spuštěna nad alespoň jedním záznamem.");
            }
        }

        public void StornovatBaleni()
        {
            try
            {
                DbTransaction.Current.Begin();

                for (int i = 0; i < RecordNumbers.Count; i++)
                {
                    int baleni = RecordNumbers[i];
                    // Only receipt items with typ '1' and a remaining uncancelled quantity count.
                    // Because the query aggregates without GROUP BY, it returns one row even when
                    // nothing matches; pocet is then 0 and the min columns are NULL, so prijemka
                    // is read with its default 0.
                    string sql = "select min(cislo_objektu) cislo_objektu , min(p.stav) stav, count(*) pocet from lcs.sk_polozka p where p.typ = '1' and (p.pocet - p.pocet_stornovano) > 0 and p.uz_id1 = " + Format.ToSql(baleni);
                    var prijemkaTable = SqlSelect.RetrieveDatastore(sql);

                    if (prijemkaTable.RowCount() == 0)
                    {
                        Message.ErrorWithContext(22351, 0, baleni, "Pro balení '%0' se nepodařilo dohledat podkladovou příjemku.", SqlSelect.GetReference(baleni));
                    }

                    // More than one open receipt item for the same package is rejected, and so is
                    // an item whose stav is "0", which the message calls an unrealised receipt.
                    if (prijemkaTable.GetItemInt32(0, "pocet", 0) > 1)
                    {
                        Message.ErrorWithContext(22351, 0, baleni, "Balení '%0' je použito na více příjemkách.", SqlSelect.GetReference(baleni));
                    }

                    if (prijemkaTable.GetItemString(0, "stav", "") == "0")
                    {
                        Message.ErrorWithContext(22351, 0, baleni, "Balení '%0' je použito na nezrealizované příjemce.", SqlSelect.GetReference(baleni));
                    }

                    int prijemka = prijemkaTable.GetItemInt32(0, "cislo_objektu", 0);


                    int sklad;
                    int zdroj;
                    decimal pocetStav;
                    // A result of 0 means no breakdown row with positive stock refers to this
                    // package; pocetStav holds the breakdown quantity that is compared with the
                    // receipt below.
                    int idRozpadBaleni = _DohledejRozpad(RecordNumbers[i], out sklad, out zdroj, out pocetStav);

                    // Without breakdown stock, an open receipt item means the package was received
                    // and has since left stock, so it is refused. Only a package with neither is
                    // cancelled directly.
                    if (idRozpadBaleni == 0)
                    {
                        // Balení není vzato na rozpad = není přijato na sklad

                        if (prijemka > 0)
                        {
                            Message.ErrorWithContext(22351, 0, baleni, "Přijaté balení '%0' již bylo vydáno nebo stornováno (není stavem).", SqlSelect.GetReference(baleni));
                        }

                        // Balení není na rozpadu ani na dokladu, což značí, že není naskladněno ani přijato.

                        using (INrsInstance instB = NrsInstance.GetInstance(22351))
                        {
                            instB.Retrieve(baleni);
                            // stav_zasilky 40 is the value both cancel paths write; NoveBaleniHv
                            // treats packages with stav_zasilky 10 as open.
                            instB.DataContainer.SetItem(instB.Master, 0, "stav_zasilky", 40);
                            instB.Update();

                            Message.InfoWithContext(22351, 0, baleni, "Nepřijaté balení '%0' bylo stornováno.", SqlSelect.GetReference(baleni));
                        }

                        // Skips the receipt checks below, which need a breakdown row.
                        continue;
                    }

                    // Balení je vzato na rozpad = je na skladu

                    if (prijemka == 0)
                    {
                        // From here the package has breakdown stock, so a receipt item must exist
                        // to reverse.
                        Message.ErrorWithContext(22351, 0, baleni, "Pro balení '%0' se nepodařilo dohledat podkladovou příjemku.", SqlSelect.GetReference(baleni));
                    }

                    // Reads the receipt item by its object number together with its document
                    // header. Through relation 100575 it also reads the operation report that
                    // produced the item, that report's cancel flag and its order's status. The
                    // left joins keep the row when no report exists, and odvedeni is then read as
                    // 0.
                    sql = @"select h.cislo_subjektu, (p.pocet - p.pocet_stornovano) pocet, p.umisteni, orep.cislo_nonsubjektu odvedeni, orep.cancel, po.status po_status
from lcs.sk_polozka p
left outer join lcs.objektsubjekt os on os.cislo_objektu = p.cislo_objektu and os.cislo_dokladu = p.cislo_subjektu and os.cislo_vztahu = 100575
left outer join lcs.operation_report orep on orep.cislo_nonsubjektu = os.cislo_subjektu
left outer join lcs.product_order po on po.cislo_subjektu = orep.product_order
join lcs.sk_hlavicka h on h.cislo_subjektu = p.cislo_subjektu
where p.cislo_objektu = " + Format.ToSql(prijemka);

                    prijemkaTable = SqlSelect.RetrieveDatastore(sql);

                    decimal pocetNaPrijemce = prijemkaTable.GetItemDecimal(0, "pocet", 0m);

                    // The quantities must agree exactly; for example, 5 remaining on the receipt
                    // against 4 on the breakdown is reported as an error.
                    if (pocetNaPrijemce != pocetStav)
                    {
                        Message.ErrorWithContext(22351, 0, baleni, "Množství balení '%0' na příjemce se liší od množství na rozpadu.", SqlSelect.GetReference(baleni));
                    }

                    int umisteniPrijemka = prijemkaTable.GetItemInt32(0, "umisteni", 0);
                    // The breakdown's current location is read from attribute umisteni of record
                    // idRozpadBaleni in class 816, and it must equal the location recorded on the
                    // receipt item.
                    int umisteniRozpad = SqlSelect.GetAttributeInt32(816, idRozpadBaleni, "umisteni", Noris.Repo.Classes.AttributeTypes.Attribute, 0);

                    if (umisteniPrijemka != umisteniRozpad)
                    {
                        Message.ErrorWithContext(22351, 0, baleni, "Balení '%0' se nachází na jiném umístěni (%1) než bylo přijato (%2).", SqlSelect.GetReference(baleni), SqlSelect.GetReference(umisteniRozpad), SqlSelect.GetReference(umisteniPrijemka));
                    }

                    int dokladPrijemka = prijemkaTable.GetItemInt32(0, "cislo_subjektu");

                    int odvedeni = prijemkaTable.GetItemInt32(0, "odvedeni", 0);
                    // If the operation report is already cancelled, or its order is no longer in N
                    // or J, only a warning is issued and the receipt is reversed directly below.
                    if (odvedeni > 0) // Balení přijato odváděcím dokladem (ještě ne na stavu)
                    {
                        string cancel = prijemkaTable.GetItemString(0, "cancel", "N");
                        if (cancel == "A")
                        {
                            Message.WarningWithContext(22351, 0, baleni, "Odváděcí doklad, kterým bylo balení '%0' přijato již byl stornován.", SqlSelect.GetReference(baleni));

                        }
                        else
                        {
                            string status = prijemkaTable.GetItemString(0, "po_status", "");
                            if (status != "N" && status != "J")
                            {
                                Message.WarningWithContext(22351, 0, baleni, "Výrobní příkaz, kterým bylo balení '%0' přijato již byl ukončen.", SqlSelect.GetReference(baleni));

                            }
                            else
                            {
                                // Runs CancelOR on the operation report as a child of this
                                // function, with its parameters marked as accepted before Run.
                                using (var cwlOR = Noris.Srv.NrsCowley.GetCowley(1232, "CancelOR", Repo.Classes.GetClassFirstFolder(1232), true))
                                {
                                    cwlOR.Initialize(odvedeni, this);
                                    cwlOR.ParamsOK = true;
                                    cwlOR.Run();

                                    // Cancelling the report may already reduce the receipt, so the
                                    // remaining quantity is read again; if it reaches 0, the
                                    // storno below is skipped.
                                    pocetNaPrijemce = SqlSelect.GetDecimal("select (p.pocet - p.pocet_stornovano) from lcs.sk_polozka p where p.cislo_objektu = " + Format.ToSql(prijemka));
                                }
                            }
                        }
                    }

                    // Storno příjemky použité na rozpadu
                    if (pocetNaPrijemce > 0)
                    {
                        // Runs vystav_storno in the class and folder of the receipt document for
                        // this one item and cancels exactly the remaining quantity, e.g. 5 when 5
                        // of 5 are still open.
                        using (var cwlSp = Noris.Srv.NrsCowley.GetCowley(SqlSelect.GetClassNumber(dokladPrijemka), "vystav_storno", SqlSelect.GetFolderNumber(dokladPrijemka), true))
                        {
                            cwlSp.Initialize(new Int32Array(prijemka), this);
                            cwlSp.Params.SetItem<decimal>(0, "stornovat", pocetNaPrijemce);
                            cwlSp.ParamsOK = true;
                            cwlSp.Run();
                        }
                    }

                    // Reads the remaining quantity a final time; only 0 shows the receipt was
                    // fully reversed and lets the package be marked cancelled.
                    pocetNaPrijemce = SqlSelect.GetDecimal("select (p.pocet - p.pocet_stornovano) from lcs.sk_polozka p where p.cislo_objektu = " + Format.ToSql(prijemka));

                    if (pocetNaPrijemce == 0)
                    {

                        using (INrsInstance instB = NrsInstance.GetInstance(22351))
                        {
                            instB.Retrieve(baleni);
                            instB.DataContainer.SetItem(instB.Master, 0, "stav_zasilky", 40);
                            instB.Update();

                            Message.InfoWithContext(22351, 0, baleni, "Přijaté balení '%0' bylo stornováno.", SqlSelect.GetReference(baleni));
                        }
                    }
                    else
                    {
                        // Any leftover quantity is reported as an error instead of changing the
                        // package.
                        Message.ErrorWithContext(22351, 0, baleni, "Nepodařilo se vystornovat příjem balení '%0'.", SqlSelect.GetReference(baleni));
                    }
                }

                // Reached only after every package has passed; the catch and End behave as in
                // NoveBaleniHv.
                DbTransaction.Current.SetComplete();
            }
            catch (NrsException)
            {
                if (DbTransaction.Current.IsNested)
                    throw;
            }
            finally
            {
                DbTransaction.Current.End();
            }
        }

        /// <summary>
        /// Dohledá dokument rozpadu a skladovou kartu
        /// </summary>
        /// <param name="baleni"></param>
        /// <param name="sklad"></param>
        /// <param name="zdroj"></param>
        /// <param name="pocetStav"></param>
        /// <returns>Výstupní dokument</returns>
        private int _DohledejRozpad(int baleni, out int sklad, out int zdroj, out decimal pocetStav)
        {
            // The outputs start at 0, so the caller gets zeros when no row or several rows are
            // found.
            sklad = 0;
            zdroj = 0;
            pocetStav = 0;
            string sql = @"select r.cislo_nonsubjektu rozpad, r.sklad, r.zdroj, r.pocet_stav
from lcs.stav_sk_rozpad r
where r.pocet_stav > 0 
and r.uz_id1 = " + Format.ToSql(baleni);

            Datastore ds = SqlSelect.RetrieveDatastore(sql);

            // With no breakdown row holding positive stock the method returns 0, which
            // StornovatBaleni treats as not in stock.
            if (ds.RowCount() == 0) return 0;

            // Several rows are reported as an error; the outputs are left at 0, but the first
            // row's breakdown number is still returned.
            if (ds.RowCount() > 1)
            {
                Message.ErrorWithContext(22351, 0, baleni, "Balení '%0' je stavem na více rozpadech.", SqlSelect.GetReference(baleni));
            }
            else
            {
                sklad = ds.GetItemInt32(0, "sklad");
                zdroj = ds.GetItemInt32(0, "zdroj");
                pocetStav = ds.GetItemDecimal(0, "pocet_stav");
            }
            // With exactly one row, returns its breakdown number after filling sklad, zdroj and
            // pocetStav from the same row.
            return ds.GetItemInt32(0, "rozpad");
        }
    }
}

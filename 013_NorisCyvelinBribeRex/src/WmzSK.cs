/*
 * Manages warehouse storage positions for goods, and adds checks and status changes around WMS
 * documents and their items. ZmenyPoziceCwl works on one selected record and a 'pozice' parameter.
 * It adds or removes rows in lcs.vztahysubjektu under relation 11072 (alternative position) and
 * relation 2803 (implicit position), and does its writes inside a DbTransaction.
 * RealizaceDokladuWmsFuncExt runs before a WMS document is updated. It writes receipt differences
 * and a user status into the base document, and sets reservation header states. WmsPolozkaClassExt
 * validates and adjusts a WMS item around its own update events.
 */
using System;
using System.Data;
using System.Text;
using Noris.Repo;
using static Noris.Repo.Classes;
using Noris.Srv;
using Noris.Cyvelin.WMS;
using System.Xml.Xsl;
using System.Xml.XPath;
using Noris.Cyvelin.VD;

namespace Noris.Cyvelin.BribeRex
{
    /// <summary>
    /// The three public methods share one pattern. Each reads the warehouse and goods of the
    /// record, checks that the position belongs to the same warehouse, checks the current link
    /// rows, and then writes in a transaction.
    /// </summary>
    internal class ZmenyPoziceCwl : NrsCowley
    {
        /// <summary>
        /// The functions read RecordNumbers[0] only, so a run on several records is reported as an
        /// error. In configuration mode the check is skipped.
        /// </summary>
        protected override void Init(InitEventArgs e)
        {
            if ((RecordNumbers.Count != 1) && !ConfigMode)
                Message.Error("Funkci lze spustit jen pro jeden záznam");
        }


        /// <summary>
        /// The methods read parameter row 0, column "pozice", with no default, so a missing value
        /// is reported here, before any method body runs.
        /// </summary>
        protected override void CheckParams(CheckParamsEventArgs e)
        {
            if (Params.IsNull(0, "pozice") && !ConfigMode)
                Message.Error("Vztah na pozici musí být zadán.");
        }

        /// <summary>
        /// Adds a relation 11072 row linking the goods to the chosen position. A position that
        /// already holds the goods' relation 2803 (implicit) link cannot be added. A position
        /// already linked by relation 11072 cannot be added twice.
        /// </summary>
        public void PridaniAlternativniPozice()
        {
            // odesílaný parametr funkce
            int zdrojRn = RecordNumbers[0];

            // Both attributes come from class 195 for the selected record. The "zdroj" value is
            // the subject that the relation rows below are keyed on.
            int skladZdroj = SqlSelect.GetAttributeInt32(195, zdrojRn, "sklad");
            int zdrojZdroj = SqlSelect.GetAttributeInt32(195, zdrojRn, "zdroj");
            int poziceZdroj = Params.GetItemInt32(0, "pozice");

            // The default of 0 makes a position whose warehouse cannot be read compare as 0, which
            // differs from any real warehouse number.
            if (skladZdroj != SqlSelect.GetAttributeInt32(414, poziceZdroj, "sklad", 0))
                Message.Error("Zadaná pozice leží na jiném skladě.");

            // kontrola jestli pozice neni implicitni pozice
            string select = "select vs.cislo_subjektu " + Environment.NewLine +
                            "from lcs.vztahysubjektu vs " + Environment.NewLine +
                            "where vs.cislo_vztahu = 2803 and vs.cislo_subjektu = " + Format.ToSql(zdrojZdroj) + " and vs.cislo_vztaz_subjektu = " + Format.ToSql(poziceZdroj);
            // The query selects vs.cislo_subjektu, which equals zdrojZdroj when the row exists. A
            // positive result therefore means the link is present.
            if (SqlSelect.GetInt32(select) > 0)
                Message.Error("Zadaná pozice je implicitní pozicí pro dané zboží a nelze ji současně nastavit jako alternativní.");

            // kontrola jestli pozice jiz neni nastavena jako alternativni pozice
            select = "select vs.cislo_subjektu " + Environment.NewLine +
                     "from lcs.vztahysubjektu vs " + Environment.NewLine +
                     "where vs.cislo_vztahu = 11072 and vs.cislo_subjektu = " + Format.ToSql(zdrojZdroj) + " and vs.cislo_vztaz_subjektu = " + Format.ToSql(poziceZdroj);
            if (SqlSelect.GetInt32(select) > 0)
                Message.Error("Zadaná pozice je pro dané zboží již nastavena jako alternativní.");

            // In a nested transaction an NrsException is rethrown to the caller. Otherwise it is
            // caught here, and End runs without SetComplete having been called.
            try
            {
                // The insert and the info message are in the same transaction, so SetComplete is
                // reached only after both have run.
                DbTransaction.Current.Begin();
                // pridani alternativni pozice
                SqlSelect.ExecuteNonQuery("insert lcs.vztahysubjektu (cislo_vztahu, cislo_subjektu, cislo_vztaz_subjektu) " +
                                          "values(11072, " + Format.ToSql(zdrojZdroj) + ", " + Format.ToSql(poziceZdroj) + ")");

                //napsani info zpravy
                Message.InfoWithContext(343, 0, zdrojZdroj, "Pro KKZM '%0' byla přidána nová alternativní pozice '%1'.",
                                        SqlSelect.GetReference(zdrojZdroj), SqlSelect.GetReference(poziceZdroj));
                // SetComplete must stay the last step in the try. If anything above it fails, the
                // transaction is ended without being marked complete.
                DbTransaction.Current.SetComplete(); //OK akce je potvrzena
            }
            catch (NrsException)
            {
                if (DbTransaction.Current.IsNested) throw;
                //vnejsi transakci nebudu uzavirat, uzavira ji hl. funkce
            }
            finally
            {
                //transakci MUSIM uzavrit vzdy v teto casti, tedy i pri chybe
                DbTransaction.Current.End();
            }
        }

        /// <summary>
        /// Removes the relation 11072 row between the goods and the chosen position. Unlike the
        /// add, it does not look at relation 2803, because only an existing alternative link can be
        /// removed.
        /// </summary>
        public void OdebraniAlternativniPozice()
        {
            // odesílaný parametr funkce
            int zdrojRn = RecordNumbers[0];

            int skladZdroj = SqlSelect.GetAttributeInt32(195, zdrojRn, "sklad");
            int zdrojZdroj = SqlSelect.GetAttributeInt32(195, zdrojRn, "zdroj");
            int poziceZdroj = Params.GetItemInt32(0, "pozice");

            if (skladZdroj != SqlSelect.GetAttributeInt32(414, poziceZdroj, "sklad", 0))
                Message.Error("Zadaná pozice leží na jiném skladě.");

            // kontrola jestli je pozice nastavena jako alternativni pozice
            string select = "select vs.cislo_subjektu " + Environment.NewLine +
                            "from lcs.vztahysubjektu vs " + Environment.NewLine +
                            "where vs.cislo_vztahu = 11072 and vs.cislo_subjektu = " + Format.ToSql(zdrojZdroj) + " and vs.cislo_vztaz_subjektu = " + Format.ToSql(poziceZdroj);
            // A result of 0 means no alternative link exists, and then there is nothing to delete.
            if (SqlSelect.GetInt32(select) == 0)
                Message.Error("Zadaná pozice není pro dané zboží nastavena jako alternativní.");

            try
            {
                // The delete matches all three key columns, so any other alternative positions of
                // the same goods are left in place.
                DbTransaction.Current.Begin();
                // odebrani alternativni pozice
                SqlSelect.ExecuteNonQuery("delete lcs.vztahysubjektu where cislo_vztahu = 11072 and cislo_subjektu = " + Format.ToSql(zdrojZdroj) + " and cislo_vztaz_subjektu = " + Format.ToSql(poziceZdroj));

                //napsani info zpravy
                Message.InfoWithContext(343, 0, zdrojZdroj, "Pro KKZM '%0' byla odebrána alternativní pozice '%1'.",
                                        SqlSelect.GetReference(zdrojZdroj), SqlSelect.GetReference(poziceZdroj));
                DbTransaction.Current.SetComplete(); //OK akce je potvrzena
            }
            catch (NrsException)
            {
                if (DbTransaction.Current.IsNested) throw;
                //vnejsi transakci nebudu uzavirat, uzavira ji hl. funkce
            }
            finally
            {
                //transakci MUSIM uzavrit vzdy v teto casti, tedy i pri chybe
                DbTransaction.Current.End();
            }
        }

        /// <summary>
        /// Replaces the goods' relation 2803 (implicit position) link within the warehouse of the
        /// selected record. Links to positions in other warehouses are left untouched. For example,
        /// with implicit links to position 501 in warehouse 1 and position 702 in warehouse 2, a
        /// run for warehouse 1 finds only 501 and deletes it, and 702 stays.
        /// </summary>
        public void ZmenaImplicitniPozice()
        {
            // odesílaný parametr funkce
            int zdrojRn = RecordNumbers[0];

            int skladZdroj = SqlSelect.GetAttributeInt32(195, zdrojRn, "sklad");
            int zdrojZdroj = SqlSelect.GetAttributeInt32(195, zdrojRn, "zdroj");
            // Stays 0 when the goods have no implicit position in this warehouse. In that case
            // nothing is deleted, and the new link is only inserted.
            int stavaRn = 0;
            int poziceZdroj = Params.GetItemInt32(0, "pozice");

            if (skladZdroj != SqlSelect.GetAttributeInt32(414, poziceZdroj, "sklad", 0))
                Message.Error("Zadaná pozice leží na jiném skladě.");

            // kontrola jestli pozice neni alternativni pozice
            string select = "select vs.cislo_subjektu " + Environment.NewLine +
                            "from lcs.vztahysubjektu vs " + Environment.NewLine +
                            "where vs.cislo_vztahu = 11072 and vs.cislo_subjektu = " + Format.ToSql(zdrojZdroj) + " and vs.cislo_vztaz_subjektu = " + Format.ToSql(poziceZdroj);
            // A position cannot be both alternative and implicit for the same goods, so a position
            // already linked by relation 11072 is refused here.
            if (SqlSelect.GetInt32(select) > 0)
                Message.Error("Zadaná pozice je pro dané zboží již nastavena jako alternativní a nelze ji současně nastavit jako implicitní.");

            // kontrola jestli existuje implicitní pozice pro vybraný stav skladu
            select = "select m.cislo_subjektu " + Environment.NewLine +
                            "from lcs.vztahysubjektu vs " + Environment.NewLine +
                            "join lcs.misto m on m.cislo_subjektu = vs.cislo_vztaz_subjektu and m.sklad = " + Format.ToSql(skladZdroj) + Environment.NewLine +
                            "where vs.cislo_vztahu = 2803 and vs.cislo_subjektu = " + Format.ToSql(zdrojZdroj);
            // The join to lcs.misto on m.sklad limits the search to positions in the record's
            // warehouse. More than one match is reported as an ambiguity, and exactly one match
            // becomes stavaRn.
            int pocetPozic;
            Int32Array rns = null;
            pocetPozic = SqlSelect.GetInt32Array(select, ref rns);
            // After this block, the new position is also compared with stavaRn. Choosing the
            // current implicit position again is reported as an error instead of deleting and
            // reinserting the same row.
            if (pocetPozic > 1 )
                Message.Error("Nepodařilo se jednoznačně dohledat implicitní pozici pro vybraý stav skladu.");
            else if (pocetPozic == 1)
                stavaRn = rns[0];

            // pokud je pozice stejna jako puvodni implicitni pozice
            if (stavaRn == poziceZdroj)
               Message.Error("Nová implicitní pozice se musí lišit od původní implicitní pozice.");

            try
            {
                // The old link is deleted before the new one is inserted, so at most one implicit
                // link per warehouse is left after a successful run.
                DbTransaction.Current.Begin();

                // odebrani puvodni implicitni pozice
                if (stavaRn > 0)
                    SqlSelect.ExecuteNonQuery("delete lcs.vztahysubjektu where cislo_vztahu = 2803 and cislo_subjektu = " + Format.ToSql(zdrojZdroj) + " and cislo_vztaz_subjektu = " + Format.ToSql(stavaRn));
                // pridani nove implicitni pozice
                SqlSelect.ExecuteNonQuery("insert lcs.vztahysubjektu (cislo_vztahu, cislo_subjektu, cislo_vztaz_subjektu) " +
                                          "values(2803, " + Format.ToSql(zdrojZdroj) + ", " + Format.ToSql(poziceZdroj) + ")");

                //napsani info zpravy
                Message.InfoWithContext(343, 0, zdrojZdroj, "Pro KKZM '%0' byla nastavena nová implicitní pozice '%1'.",
                                        SqlSelect.GetReference(zdrojZdroj), SqlSelect.GetReference(poziceZdroj));
                DbTransaction.Current.SetComplete(); //OK akce je potvrzena
            }
            catch (NrsException)
            {
                if (DbTransaction.Current.IsNested) throw;
                //vnejsi transakci nebudu uzavirat, uzavira ji hl. funkce
            }
            finally
            {
                //transakci MUSIM uzavrit vzdy v teto casti, tedy i pri chybe
                DbTransaction.Current.End();
            }
        }
    }

    /// <summary>
    /// Hooks into RealizaceDokladuCwl and acts by the reference of the document's WMS function. A
    /// goods receipt writes differences and a status into the base document and sets reservation
    /// states. A dispatch moves linked reservation headers to status 70.
    /// </summary>
    class RealizaceDokladuWmsFuncExt : IFunctionExtender
    {
        /// <summary>
        /// Set in Register, by casting the sender. The subscription below uses it directly, so the
        /// sender must be a RealizaceDokladuCwl.
        /// </summary>
        private RealizaceDokladuCwl _Cwl = null;  // zdrojovy Cwl

        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            // zde tvorim nove instance a pripojuji priponadne eventy
            _Cwl = sender as RealizaceDokladuCwl;
            // This is the only handler attached, so only the before-update path runs for this
            // extender.
            _Cwl.UpdateBeforeDocumentEvent += new RealizaceDokladuCwl.UpdateBeforeDocumentEventHandler(_Cwl_UpdateBeforeDocumentEvent);
        }


        private void _Cwl_CheckBeforeRunEvent(object sender, RealizaceDokladuCwl.CheckBeforeRunEventArgs e)
        {
            int wmsFunkce = e.WmsDoklad.Master.GetItemInt32(0, "wms_funkce");
            WMSFunkce standardFnkRef = (WMSFunkce)SqlSelect.GetAttributeInt32(22257, wmsFunkce, "standardni_funkce", false);
            string wmsFnkRef = SqlSelect.GetReference(wmsFunkce);
            int podklad = e.WmsDoklad.Master.GetItemInt32(0, "podklad", 0);
        }

        /// <summary>
        /// Event před aktualizací WMS dokladu
        /// </summary>
        private void _Cwl_UpdateBeforeDocumentEvent(object sender, RealizaceDokladuCwl.UpdateBeforeDocumentEventArgs e)
        {
            // The WMS function is read from master row 0. Its reference string chooses the branch
            // below.
            int wmsFunkce = e.WmsDoklad.Master.GetItemInt32(0, "wms_funkce");
            WMSFunkce standardFnkRef = (WMSFunkce)SqlSelect.GetAttributeInt32(22257, wmsFunkce, "standardni_funkce", false);
            string wmsFnkRef = SqlSelect.GetReference(wmsFunkce);
            // Defaults to 0 when empty. The receipt branch does nothing unless a base document is
            // set.
            int podklad = e.WmsDoklad.Master.GetItemInt32(0, "podklad", 0);
            string select;

            switch (wmsFnkRef)
            {
                case "cwh_prijem_zbozi_cat": // Příjem zboží
                    if (podklad > 0 )
                    {
                        // The instance class is looked up from the base document's number. The
                        // using block disposes it after its changes are saved.
                        using (INrsInstance podkladInst = NrsInstance.GetInstance(SqlSelect.GetClassNumber(podklad)))
                        {
                            podkladInst.Retrieve(podklad);

                            // The first half gives one row per base document line, with its
                            // planned quantity and the sum received against it. The second half
                            // adds received items with no base line, with plan 0 and line number
                            // null. ORDER BY 6 sorts by cislo_radky. When there are no unlinked
                            // items, the left join still yields one row with plan 0 and received
                            // 0, and the loop below skips it.
                            select = @"SELECT wd.cislo_nonsubjektu, sp.cislo_objektu, min(kks.reference_subjektu) zdroj_refer, min(kks.nazev_subjektu) zdroj_nazev, min(sp.pocet_jednotka) pocet_jednotka, min(sp.cislo_radky) cislo_radky,
isnull(sum(wp.pocet_jednotka),0) prijato, min(mj.reference_subjektu) jednotka
FROM lcs.wms_doklad_22 wd
JOIN lcs.sk_polozka sp ON sp.cislo_subjektu = wd.podklad
LEFT OUTER JOIN lcs.wms_polozka_22 wp ON wp.podklad_polozka = sp.cislo_objektu and wp.wms_doklad = wd.cislo_nonsubjektu
LEFT OUTER JOIN lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = sp.zdroj
LEFT OUTER JOIN lcs.merna_jednotka mj on mj.cislo_subjektu = sp.jednotka
WHERE wd.cislo_nonsubjektu= " + Format.ToSql(e.WmsDoklad.RecordNumber) + @"
GROUP BY wd.cislo_nonsubjektu, sp.cislo_objektu
UNION
SELECT wd.cislo_nonsubjektu, wp.zdroj, min(kks.reference_subjektu) zdroj_refer, min(kks.nazev_subjektu) zdroj_nazev, 0 pocet_jednotka, null cislo_radky,
isnull(sum(wp.pocet_jednotka),0) prijato, min(mj.reference_subjektu) jednotka
FROM lcs.wms_doklad_22 wd
LEFT OUTER JOIN lcs.wms_polozka_22 wp ON wp.podklad_polozka is null and wp.wms_doklad = wd.cislo_nonsubjektu
LEFT OUTER JOIN lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = wp.zdroj
LEFT OUTER JOIN lcs.merna_jednotka mj on mj.cislo_subjektu = wp.merna_jednotka
WHERE wd.cislo_nonsubjektu= " + Format.ToSql(e.WmsDoklad.RecordNumber) + @"
GROUP BY wd.cislo_nonsubjektu, wp.zdroj
ORDER BY 6
";

                            // Collects one text line per row where the plan and the received
                            // amount differ. An empty result means the receipt matched.
                            string poznamka = string.Empty;
                            using (Datastore ds = VD.VD.SqlSelect_CreateDatastore(select))
                            {
                                // The row count comes from Retrieve, which is called once, as the
                                // loop's initializer.
                                for (int rowNr = ds.Retrieve(), i = 0; i < rowNr; i++)
                                {
                                    decimal plan = ds.GetItemDecimal(i, "pocet_jednotka");
                                    decimal prijato = ds.GetItemDecimal(i, "prijato");
                                    if (plan != prijato)
                                    {
                                        string cislo_radky = "";
                                        // A row with line number 3, goods reference A1, name Bolt,
                                        // plan 10, received 8 and unit ks gives "3. " padded to "
                                        // 3. ", then " A1 - Bolt: 10 --> 8 ks". Rows without a
                                        // base line show " - " in place of a number. The format
                                        // "0.######" drops trailing zeros, so 10.500 prints as
                                        // 10.5.
                                        if (ds.IsNull(i, "cislo_radky")) cislo_radky = " - "; else cislo_radky = ds.GetItemString(i, "cislo_radky") + ". ";
                                        cislo_radky = cislo_radky.PadLeft(5);
                                        poznamka = poznamka + cislo_radky + " " +
                                            ds.GetItemString(i, "zdroj_refer") + " - " + ds.GetItemString(i, "zdroj_nazev") + ": " + plan.ToString("0.######") + " --> " + prijato.ToString("0.######") + " " + ds.GetItemString(i, "jednotka") + "\r\n";
                                    }
                                }
                            }

                            // If there are differences, they are appended to the base document
                            // note under a heading, and its user status becomes 40. A matching
                            // receipt sets status 30 instead.
                            if (!string.IsNullOrWhiteSpace(poznamka))
                            {
                                poznamka = "Rozdíly při příjmu:\r\n" + poznamka;

                                string ustarPoznamka = podkladInst.Master.GetItemString(0, "poznamka", "");
                                // A line break is added only when an existing note does not
                                // already end with one, so the heading starts on its own line.
                                if (!string.IsNullOrWhiteSpace(ustarPoznamka) && !ustarPoznamka.EndsWith("\r") && !ustarPoznamka.EndsWith("\n"))
                                    poznamka = (Environment.NewLine + poznamka);

                                podkladInst.DataContainer.SetItem(podkladInst.Master, 0, "poznamka", ustarPoznamka + poznamka);
                                podkladInst.DataContainer.SetItem(podkladInst.Master, 0, "uzivatelsky_stav", "40");
                            }
                            else
                            {
                                podkladInst.DataContainer.SetItem(podkladInst.Master, 0, "uzivatelsky_stav", "30");
                            }
                            // Update is called only when SetItem actually changed something, for
                            // example when the status or note was already the same.
                            if (podkladInst.HasChanges) podkladInst.Update();
                        }

                        // Na zdroji rezervace vložit rezervované množství v KJ
                        select = @"select distinct ps.zdroj, vv.vyrizeno, vv.rezervace
from lcs.wms_doklad_22 wd
join lcs.sk_polozka ps on ps.cislo_subjektu = wd.podklad
join lcs.sk_polozka pp on pp.cislo_objektu = ps.pohyb_polozka and pp.cislo_subjektu = ps.pohyb
join lcs.ino_poptavka_vyrizeni_vazba vv on vv.prijemka=pp.cislo_subjektu and vv.prijemka_polozka = pp.cislo_objektu
where wd.cislo_nonsubjektu = " + Format.ToSql(e.WmsDoklad.RecordNumber) + @"
order by vv.vyrizeno";
                        // Each row is one reservation for a goods item of the base document,
                        // linked through the receipt line, with the quantity settled on it. Rows
                        // are ordered by the settled quantity.
                        Datastore parmsDs = SqlSelect.RetrieveDatastore(select);
                        if (parmsDs.RowCount() > 0)
                        {
                            KeyValueList params1 = new KeyValueList(true) { { "wmsDoklad", e.WmsDoklad.RecordNumber } };
                            // The grouper calls _NastavRezervace once per run of rows with the
                            // same "zdroj", ordered by "vyrizeno". The WMS document number reaches
                            // the handler through UserData under the key "wmsDoklad".
                            DsGroupVisitor grouper = new DsGroupVisitor(parmsDs, _NastavRezervace, "zdroj", "vyrizeno", params1);
                            grouper.Grouping();
                        }
                    }
                    break;
                // The reservation headers reached through relations 22431 and 23122 from this WMS
                // document get user status 70. This runs as one statement with no status checks in
                // C#.
                case "cwh_expedice": // Expedice

                    // Převést rezervace do stavu Připraveno k expedici
                    select = @"update lcs.sk_hlavicka set uzivatelsky_stav = '70'
                    from lcs.sk_hlavicka r
join lcs.sk_polozka p on r.cislo_subjektu = p.pohyb
join lcs.vztahysubjektu vs2 on p.cislo_subjektu = vs2.cislo_subjektu and vs2.cislo_vztahu = 22431
join lcs.vztahysubjektu vs1 on vs1.cislo_vztaz_subjektu = vs2.cislo_vztaz_subjektu and vs1.cislo_vztahu = 23122
where vs1.cislo_subjektu = " + Format.ToSql(e.WmsDoklad.RecordNumber);
                    SqlSelect.ExecuteNonQuery(select);
                    break;
            }

        }

        /// <summary>
        /// Pro každou rezervaci na zdroji
        /// - stav 40 je-li kompletní realizace
        /// - stav 50 jsou-li realizace dílčí
        /// - stav 52 není-li již na rezervaci žádné množství
        /// </summary>
        private static void _NastavRezervace(DsGroupVisitor.DsGroupEventArgs e1)
        {
            // Every row in the group has the same "zdroj", so the first row supplies it for the
            // whole group.
            int zdrojRef = (int)e1.View[e1.StartGroup]["zdroj"];
            int wmsDokladRef = e1.UserData.GetInt32("wmsDoklad", 0);

            // cbm is the total quantity on this WMS document for the goods. It is used up across
            // the group's reservations in row order.
            decimal cbm = SqlSelect.GetDecimal("select sum(pocet) from lcs.wms_polozka_22 where wms_doklad = " + Format.ToSql(wmsDokladRef) + " and zdroj = " + Format.ToSql(zdrojRef));
            // Example with cbm 10 and settled quantities 4, 5, 3 and 2. The first row leaves 6
            // (status 40). The second leaves 1 (status 40). The third leaves -2 (status 50,
            // partial). The fourth finds cbm at or below zero (status 52).
            for (int rowNr = e1.StartGroup; rowNr <= e1.EndGroup; rowNr++)
            {
                decimal rez = (decimal)e1.View[rowNr]["vyrizeno"];
                int idRez = (int)e1.View[rowNr]["rezervace"];
                string stav = "40";
                // pokud bylo množství již rozděleno na předchozí rezervace, nastaví se stav 52
                if (cbm <= decimal.Zero)
                    stav = "52";
                else
                {
                    cbm -= rez;
                    if (cbm < decimal.Zero) // odesilana rezervace je dilci
                        stav = "50";
                }
                // Each reservation header is updated on its own with the status found for its row.
                string select = @"update lcs.sk_hlavicka set uzivatelsky_stav = " + Format.ToSql(stav) + @"
from lcs.sk_hlavicka h
where h.cislo_subjektu = " + Format.ToSql(idRez);
                SqlSelect.ExecuteNonQuery(select);
            }
        }

    }

    /// <summary>
    /// Registered as a class extender for WMS documents. Register keeps nothing and attaches no
    /// events.
    /// </summary>
    class WmsDokladClassExt : INrsClassExtender
    {
        // Tento instanční proxy typ je vhodné vždy ukládat jako slabý referenci, jinak dojde k zacyklení záporného definitivního uvolňování této instance ze strany NrsInstance
        // (INrsClassExtender je přímou součástí NrsInstance).
        private WeakReference<NrsInstance> _InstWeakReference;

        /// <summary>
        /// Returns null once the instance has been collected, or when no weak reference was stored.
        /// </summary>
        private NrsInstance _Inst
        {
            get
            {
                NrsInstance inst;
                return _InstWeakReference.TryGetTarget(out inst) ? inst : null;
            }
        }


        public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
        {

            NrsInstance inst = sender as NrsInstance;
            if (inst != null)
            {
            }
        }

        private void _Inst_UpdateBeforeEvent(object sender, UpdateEventArgs e)
        {

        }
    }


    /// <summary>
    /// Checks a WMS item before it is saved and may change its target location. After save, one WMS
    /// function can raise a warning. Both handlers reach the item through the weak reference set in
    /// Register.
    /// </summary>
    class WmsPolozkaClassExt : INrsClassExtender
    {
        // Tento instanční proxy typ je vhodné vždy ukládat jako slabý referenci, jinak dojde k zacyklení záporného definitivního uvolňování této instance ze strany NrsInstance
        // (INrsClassExtender je přímou součástí NrsInstance).
        private WeakReference<WmsPolozkaInst> _InstWeakReference;

        /// <summary>
        /// Both event handlers read the item through this property. It yields null if the weak
        /// target is gone.
        /// </summary>
        private WmsPolozkaInst _Inst
        {
            get
            {
                WmsPolozkaInst inst;
                return _InstWeakReference.TryGetTarget(out inst) ? inst : null;
            }
        }


        /// <summary>
        /// Only a WmsPolozkaInst sender is stored and subscribed. Any other sender leaves this
        /// extender with no events.
        /// </summary>
        public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
        {

            WmsPolozkaInst inst = sender as WmsPolozkaInst;
            if (inst != null)
            {
                _InstWeakReference = new WeakReference<WmsPolozkaInst>(inst);

                inst.MyUpdateBeforeEvent += new WmsPolozkaInst.MyUpdateBeforeHandler(_Inst_MyUpdateBeforeEvent);
                inst.UpdateAfterEvent += new UpdateEventHandler(_Inst_UpdateAfterEvent);
            }
        }

        private void _Inst_MyUpdateBeforeEvent(object sender, UpdateEventArgs e)
        {
            // The branch depends on the reference of the WMS function in the item's context, not
            // on the item's own data.
            string wmsFnk = SqlSelect.GetReference(_Inst.KontextInfo.WmsFunkce);

            switch (wmsFnk)
            {
                case "cwh_zaskladneni_rucni": // Zaskladneni (rucni vychystani)

                    int zdroj = _Inst.Master.GetItemInt32(0, "zdroj");
                    int sklad = _Inst.Master.GetItemInt32(0, "sklad");
                    int umisteniZ = _Inst.Master.GetItemInt32(0, "umisteni_1"); // Zdrojové umístění (výdej)
                    int umisteniN = _Inst.Master.GetItemInt32(0, "umisteni_2"); // Cílové umístění (příjem)
                    // The quantity defaults to 0 when empty, so only a missing stock at the source
                    // location stops it.
                    decimal pocet = _Inst.Master.GetItemDecimal(0, "pocet", 0);
                    int implVSkladu = GetZboziInfoFuncExt.GetImplicitniUmisteni(sklad, zdroj);

                    // Nemuze se vychystavat vice, nez je stav na umisteni_1
                    string select = @"SELECT sum(rozpad.pocet_stav) FROM lcs.stav_sk_rozpad rozpad WHERE rozpad.umisteni=" + Format.ToSql(umisteniZ) + " and rozpad.zdroj=" + Format.ToSql(zdroj);
                    // The stock is summed from lcs.stav_sk_rozpad for the source location and
                    // goods. A total of 0 and a total below the requested quantity are reported as
                    // separate errors.
                    decimal stav = SqlSelect.GetDecimal(select);
                    if (stav == 0)
                        Message.Error("Zboží '%0' není stavem na zdrojové pozici '%1'", SqlSelect.GetReference(zdroj), SqlSelect.GetReference(umisteniZ));
                    if (stav < pocet)
                        Message.Error("Nelze zaskladnit větší množství (%0) než stavem (%1) na skladě.", pocet.ToString("0.0#####"), stav.ToString("0.0#####"));

                    // When the goods have no implicit location in this warehouse, or have the
                    // warehouse-wide default one, the target location becomes the new relation
                    // 2803 link. Any old link is deleted first.
                    if ((implVSkladu == 0) || (implVSkladu == WmsGlobals.GetImplicitniUmisteni(sklad))) // nastaveni novego implicitniho umisteni                         
                    {
                        if (implVSkladu > 0)
                            SqlSelect.ExecuteNonQuery("delete lcs.vztahysubjektu where cislo_vztahu = 2803 and cislo_subjektu = " + Format.ToSql(zdroj) + " and cislo_vztaz_subjektu = " + Format.ToSql(implVSkladu));
                        SqlSelect.ExecuteNonQuery("insert lcs.vztahysubjektu (cislo_vztahu, cislo_subjektu, cislo_vztaz_subjektu) " +
                                                 "values(2803, " + Format.ToSql(zdroj) + ", " + Format.ToSql(umisteniN) + ")");
                    }
                    else // kdyz je na karte zbozi nastaveno neco jineho jako v implicitnim umisteni ve skladu, 
                         // tak se chybou konci, jestli je novy naskeny kod v seznamu alt. pozic, tak jen vymeni implicitni umisteni na implicitni danem skladu
                    {
                        // The allowed targets are the goods' alternative locations (relation
                        // 11072) plus the implicit one. A target outside this list is refused. An
                        // allowed target that is not the implicit one is replaced in umisteni_2 by
                        // the implicit location.
                        Int32Array altZbUmisteni = null;
                        SqlSelect.GetInt32Array("select vs.cislo_vztaz_subjektu from lcs.vztahysubjektu vs where cislo_vztahu = 11072 and vs.cislo_subjektu = " + Format.ToSql(zdroj), ref altZbUmisteni);
                        altZbUmisteni.AddWhenNotExists(implVSkladu);
                        if (!altZbUmisteni.Contains(umisteniN))
                            Message.Error("Zboží je možné zaskladnit pouze na jeho implicitní nebo alternativní umístění.");
                        else if (umisteniN != implVSkladu)
                            _Inst.Master.SetItem(0, "umisteni_2", implVSkladu);
                    }
                    break;
                // For packing, the reservation header behind the base line must have user status
                // 45. Its current status is shown through the display value of the
                // "uzivatelsky_stav" attribute of class 212.
                case "cwh_baleni": // Baleni
                    int podklad_polozka = _Inst.Master.GetItemInt32(0, "podklad_polozka", 0);
                    if (podklad_polozka > 0)
                    {
                        select = @"select r.uzivatelsky_stav
from lcs.sk_polozka ps
join lcs.sk_hlavicka r on r.cislo_subjektu = ps.pohyb
where ps.cislo_objektu = " + Format.ToSql(podklad_polozka);
                        string status = SqlSelect.GetString(select);
                        if (status != "45")
                            Message.Error("Podkladová rezervace není vychystána, ale je ve stavu '%0'.", EditStyles.GetValuatedAttributeDisplayValue(212, 0, "uzivatelsky_stav", status));
                    }

                    break;

            }

        }


        /// <summary>
        /// Runs after the item is saved. Only WMS function reference "0000013" is handled.
        /// </summary>
        private void _Inst_UpdateAfterEvent(object sender, UpdateEventArgs e)
        {
            // volat jen v pripade, ze je to ID 0000013
            string wmsFnk = SqlSelect.GetReference(_Inst.KontextInfo.WmsFunkce);

            switch (wmsFnk)
            {
                case "0000013":
                    // Subquery y sums the planned quantities of the base document per goods, and x
                    // sums the WMS item quantities per goods. The count covers base goods for
                    // which no x row reaches the planned amount, only while the document has stav
                    // 'Z' and function '0000013'. A base row with null goods never equals an x
                    // row, so it always counts as short.
                    string select = "select count(*) as pocet ";
                    select += "from ";
                    select += "( ";
                    select += "select p.zdroj, sum(p.pocet_jednotka) as mnozstvo, w.stav, s.reference_subjektu as wms_funkcia ";
                    select += "  from lcs.wms_doklad_22 w ";
                    select += "  left outer join lcs.sk_polozka p on p.cislo_subjektu = w.podklad ";
                    select += "  left outer join lcs.subjekty s on s.cislo_subjektu = w.wms_funkce ";
                    select += " where w.cislo_nonsubjektu = " + _Inst.Master.GetItemInt32(0, "wms_doklad").ToString() + " ";
                    select += " group by p.zdroj, w.stav, s.reference_subjektu ";
                    select += ") as y ";
                    select += "where not exists ( ";
                    select += "select x.zdroj ";
                    select += "from ";
                    select += "( ";
                    select += "select wp.zdroj, SUM(wp.pocet_jednotka) AS mnozstvo ";
                    select += "  from lcs.wms_doklad_22 w ";
                    select += "  left outer join lcs.wms_polozka_22 wp on wp.wms_doklad = w.cislo_nonsubjektu ";
                    select += " where w.cislo_nonsubjektu = " + _Inst.Master.GetItemInt32(0, "wms_doklad").ToString() + " ";
                    select += " group by wp.zdroj ";
                    select += ") as x ";
                    select += "where x.zdroj = y.zdroj and x.mnozstvo >= y.mnozstvo ";
                    select += ") and y.stav = 'Z' and y.wms_funkcia = '0000013' ";

                    int pocet = SqlSelect.GetInt32(select);
                    // A count of 0 means every base goods is covered by the items, or that the
                    // status and function filters excluded the document. In both cases the warning
                    // is issued.
                    if (pocet <= 0)
                    {
                        Message.Warning("EASTWMS0030");
                    }
                    break;
            }
        }

        }

}

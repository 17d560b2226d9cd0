/*
 * Turns the positive-quantity items of a WMS document into rows of a warehouse document, then
 * saves that document, links it back to the WMS document and may realize and print it. When the
 * WMS header names a source document, each item consumes quantity from matching source rows: a row
 * is reduced and duplicated, and the duplicate carries the issued quantity. Without a source, one
 * new row is built per item. In both paths the static PrenosDimenzi copies batch, location, order,
 * packaging, routing and serial-number data onto each new row, and the source rows left unpicked
 * are then deleted or moved into a copied document. The production-order split,
 * RecalcMasterFromEntries and Update must run before the record number is used for realization and
 * printing.
 */
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.WMS;
using Noris.Cyvelin.WMS.Stores;
using Noris.LCS.PrimaryVATDocument;
using Noris.LCS.Warehouse;
using Globals = Noris.Cyvelin.Srv.Globals;
using Noris.Srv;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Noris.Cyvelin.WMS
{
    public partial class RealizaceDokladuCwl : NrsCowley
    {
        /// <summary>
        /// Výdej položek
        /// </summary>
        /// <param name="wmsDokladInst"></param>
        /// <param name="mazatNevychystane"></param>
        private void _VydejPozice(WmsDokladInst wmsDokladInst, bool mazatNevychystane)
        {
            // Declared once and passed by ref to every ShodaDimenzi call in the item loop, so it
            // is never reset between items.
            string dimenzePCTP = null;
            Noris.LCS.Warehouse.StavSkRozpadSrv.VlastnostiRozpadu vlastnostiRozpadu;
            int wmsFunkce = wmsDokladInst.Master.GetItemInt32(0, "wms_funkce");
            int rezervaceOperator = wmsDokladInst.Master.GetItemInt32(0, "operator", 0);
            // True only when the function parameter is exactly "A"; it later makes a failed
            // realization an error instead of a warning and triggers the transfer documents.
            bool meziskladovyPrevod = WmsFunkceInst.GetParametr(wmsFunkce, "meziskladovy_prevod", "N").Equals("A");
            int sklad = wmsDokladInst.Master.GetItemInt32(0, "sklad", 0);
            int podklad = wmsDokladInst.Master.GetItemInt32(0, "podklad", 0);
            // Selects the item record numbers with positive quantity and types T, U, V or O,
            // ordered by card, quantity and sequence; this order decides which item takes source
            // quantity first, e.g. two items for one card with 3 and 5 pieces, the 3 is served
            // first.
            string sqlP =
                  "select p.cislo_nonsubjektu from lcs.wms_polozka_22 p "
                + " where p.wms_doklad=" + Format.ToSql(wmsDokladInst.RecordNumber)
                + " and p.pocet > 0 "
                + " and p.typ in ('T','U','V', 'O')"
                + " order by p.zdroj, p.pocet, p.poradi_1";
            /* Typ O přenášíme proto, že může vzniknout na kartě Výrobek (Výrobek - Konkretizovat). Pamatujeme,
             * že se nejedná o konkretizaci u operace VP z TDS, protože tam naopak deklarované ("nekonkretní") i_kart 
             * je vyčerpáváno celé (speciální režim skupinového plánování).
             * Níže jsou předaná "wms_polozky" využívány pouze pro získání (pokud existuje) rozpadu dokladu a pro  
             * rozdělování do více ReV atp. */
            Int32Array wmsPolozky;
            // On zero items the method only warns and carries on; the loops below then run zero
            // times and the rest of the method still runs.
            if (SqlSelect.GetInt32Array(sqlP, out wmsPolozky) == 0)
            {
                // Najdeme doklad bez položek nebo takový, kde všechny položky mají počet <= 0    
                Message.WarningWithContext(RecordNumbersClassNumber, FolderNumber, wmsDokladInst.RecordNumber, "GatWMS022104"); // Doklad nemá položky, které se mají realizovat
            }
            // Otevřu doklad výdej, do kterého budu přenášet položky
            WhdInst podkladInst = this._GetPodkladInst(wmsDokladInst);

            // Reused as the out target of every GetRelations call below; a non-empty result marks
            // a source row that already has a linked follow-up document.
            Int32Array navazujYzd; // Sem dám odkazy na dodacky
            // Jedna se o výdejku, navazuje opak výdejky?
            int refOpakVyd = podkladInst.ClassNumber == 211 ? 22432 : 22722;
            // A source document is set on the header, so its rows are consumed; otherwise the else
            // branch builds the document from scratch.
            if (podklad > 0) // mám nastaven podklad
            {
                // Row count taken before any duplicate is added: the matching loop scans only
                // these rows, and the cleanup loop treats indexes at or above this count as rows
                // created by this run.
                int pocetRadkuWsP = podkladInst.Entries.RowCount();
                // Projdu položky Wms dokladu
                using (WmsPolozkaInst wmsPolItmInst = (WmsPolozkaInst)NrsInstance.GetInstance(22265))
                {
                    for (int i = 0; i < wmsPolozky.Count; i++)
                    {
                        // One instance is reloaded per item, so every read of Master row 0 below
                        // refers to the current item.
                        wmsPolItmInst.Retrieve(wmsPolozky[i]);
                        int cisloSkladoveKarty = wmsPolItmInst.Master.GetItemInt32(0, "zdroj");
                        // rozpad_2 is the default breakdown; with planovat_podle_dimenze equal to
                        // "U" the rozpad column is used instead.
                        int rozpad = wmsPolItmInst.Master.GetItemInt32(0, "rozpad_2", 0);
                        //210829 zajištění jednoduchého přenosu dimenzí
                        if (WmsFunkceInst.GetParametr(wmsFunkce, "planovat_podle_dimenze", "C") == "U")
                            rozpad = wmsPolItmInst.Master.GetItemInt32(0, "rozpad");
                        StavSkRozpadSrv.Rozpad rozpadDoPolozky = new StavSkRozpadSrv.Rozpad(rozpad);
                        // Remaining quantity of this item still to be placed onto source rows; it
                        // decreases as rows are consumed.
                        decimal pocetAVYD = wmsPolItmInst.Master.GetItemDecimal(0, "pocet", 0); // Nekrátím to o vychyštané, chci dodat celkový počet
                        // Index of the last duplicate row made for this item; stays -1 when no
                        // source row matched, which selects the first warning below.
                        int rowCisloPodkladu = -1;

                        // Projdu položky Podkladu
                        for (int podkladInstRow = 0; podkladInstRow < pocetRadkuWsP; podkladInstRow++)
                        {
                            // The item is fully placed, so the remaining source rows are left for
                            // later items.
                            if (pocetAVYD <= 0) break;
                            // Nalezení dokladu, který navazuje na položku podkladu
                            podkladInst.EntriesRelations.GetRelations(refOpakVyd, podkladInstRow, out navazujYzd);
                            // Rows already linked to a follow-up document are not touched again.
                            if (navazujYzd.Count > 0)
                                continue;
                            int cisloPolSkladove = podkladInst.Entries.GetItemInt32(podkladInstRow, "zdroj");
                            int skladPol2 = podkladInst.Entries.GetItemInt32(podkladInstRow, "sklad");
                            // Breakdown properties of the row's card and warehouse, used both to
                            // clear untracked dimensions before comparing and to fill tracked ones
                            // onto the new row.
                            vlastnostiRozpadu = WmsGlobals.VlastnostiRozpadu(cisloPolSkladove, skladPol2);

                            // The row's breakdown is built and its untracked dimensions are
                            // cleared so the match only compares tracked dimensions.
                            StavSkRozpadSrv.Rozpad rozpCiloveHledane = new StavSkRozpadSrv.Rozpad(podkladInst, podkladInstRow);
                            // Kontrola shody čísla karty a rozpadu

                            rozpCiloveHledane.VymazatNesledovane(vlastnostiRozpadu);
                            // A row matches when it has the same card and either the dimension
                            // check is switched off by bez_kontroly_dimenzi = "A" or all
                            // dimensions agree.
                            if (cisloSkladoveKarty == cisloPolSkladove &&
                                (WmsFunkceInst.GetParametr(wmsFunkce, "bez_kontroly_dimenzi", "N") == "A" ||
                                 rozpCiloveHledane.ShodaDimenzi(rozpadDoPolozky,
                                     StavSkRozpadSrv.Rozpad.ShodaDimenziRozsahEnum.Cely,
                                     ref dimenzePCTP)))
                            {
                                // Chci vydat tolik, kolik zbývá
                                decimal pocetCilovyPole = podkladInst.Entries.GetItemDecimal(podkladInstRow, "pocet");
                                // Zero-quantity rows consume nothing and are skipped; the cleanup
                                // later deletes them.
                                if (pocetCilovyPole == 0) // nulová položka, není co realizovat
                                    continue;
                                // Amount this row gives to the item. Example: row 10, remaining 4
                                // gives pocet 4, the row keeps 6 and remaining becomes 0; row 3,
                                // remaining 5 gives pocet 3, the row drops to 0 and 2 stay for the
                                // next row.
                                decimal pocet = Math.Min(pocetCilovyPole, pocetAVYD);
                                if (pocetAVYD >= pocetCilovyPole)
                                {
                                    pocetAVYD -= pocetCilovyPole; // odečítat se to má v jedné větvi, nebo v druhé
                                    pocetCilovyPole = 0;
                                }
                                else
                                {
                                    pocetCilovyPole -= pocetAVYD;               // Rozdělí se na 2 pol.
                                    pocetAVYD = 0;
                                }
                                // The price lock is set before the quantity changes, when
                                // configured.
                                if (WmsConfig.Current.zamek_ceny)
                                    podkladInst.Entries.SetItem(podkladInstRow, "zamek_ceny", "A");
                                // The original row keeps only the leftover, possibly 0, while its
                                // unit price stays the same.
                                podkladInst.ChangeQuantityWithoutChangingUnitPrice(podkladInstRow, pocetCilovyPole);

                                // The reduced row is copied into a new row, which receives this
                                // item's dimensions and, at the end, the issued quantity.
                                int cisloPolPodkladu = Globals.DuplicateEntry(podkladInst, podkladInstRow); // Vytvořím Rev
                                rowCisloPodkladu = cisloPolPodkladu;
                                // Fills the item's tracked breakdown dimensions onto the new row.
                                rozpadDoPolozky.NaplnDoPolozkySledovane(podkladInst, cisloPolPodkladu,
                                    vlastnostiRozpadu);
                                // Maps the item's product to the item record; holds at most one
                                // entry, and only when the product is positive.
                                Dictionary<int, int> sr = new Dictionary<int, int>();
                                if ((wmsPolItmInst.Master.GetItemInt32(0, "vyrobni_cislo_rel", 0)) > 0)
                                    sr.Add(wmsPolItmInst.Master.GetItemInt32(0, "vyrobni_cislo_rel", 0), wmsPolItmInst.Master.GetItemInt32(0, "cislo_nonsubjektu"));
                                int baleni = wmsPolItmInst.Master.GetItemInt32(0, "baleni", 0);
                                // Passes ds row 0 and the single item record; the item's packaging
                                // serves as the default package when ds has none.
                                PrenosDimenzi(wmsFunkce, podkladInst, cisloPolPodkladu, wmsPolItmInst.Master, 0, new Int32Array(new[] { wmsPolItmInst.Master.GetItemInt32(0, "cislo_nonsubjektu") }), sr, baleni);
                                wmsPolItmInst.CallPrenosPolozkyEvent(podkladInst, cisloPolPodkladu);

                                // Nové položce nastavím vydávaný počet
                                podkladInst.ChangeQuantityWithoutChangingUnitPrice(cisloPolPodkladu,
                                    pocet);
                            }
                        }
                        // Quantity of this item that no source row could take.
                        if (pocetAVYD > 0)
                        {
                            // No row matched at all: only a warning, and nothing is issued for the
                            // item.
                            if (rowCisloPodkladu < 0)
                                Message.WarningWithContext(816, 0, rozpad, "GatWMS022455",
                                    SqlSelect.GetReference(cisloSkladoveKarty), pocetAVYD.ToString());
                            else if (WmsFunkceInst.GetParametr(wmsFunkce, "preplnovat_vydejku", "N") == "A")
                            {
                                podkladInst.ChangeQuantityWithoutChangingUnitPrice(rowCisloPodkladu,
                                    podkladInst.Entries.GetItemDecimal(rowCisloPodkladu,
                                        "pocet") + pocetAVYD);
                                var nr = podkladInst.Entries.GetItemInt32(rowCisloPodkladu,
                                    "cislo_radky");
                                Message.WarningWithContext(podkladInst.ClassNumber, podkladInst.FolderNumber,
                                    podkladInst.RecordNumber, "GatWMS022965",
                                    nr,
                                    SqlSelect.GetReference(cisloSkladoveKarty), pocetAVYD.ToString());
                            }
                            else
                                Message.WarningWithContext(816, 0, rozpad, "GatWMS022105",
                                    SqlSelect.GetReference(cisloSkladoveKarty), pocetAVYD.ToString());
                        }
                    }
                }
                bool odsunout_nevychystane = false;
                // A second instance of the same class and folder; it is filled and saved only when
                // unpicked rows are moved.
                WhdInst podkladInst2 = (WhdInst)NrsInstance.GetInstance(podkladInst.ClassNumber, podkladInst.FolderNumber);
                // Moving unpicked rows applies only when the function's podklad parameter is 211
                // and odsunout_nevychystane_polozky is "A".
                if (Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "podklad", "0")) == 211 &&
                    WmsFunkceInst.GetParametr(wmsFunkce, "odsunout_nevychystane_polozky", "N") == "A")
                {
                    odsunout_nevychystane = true;
                    // The copy is reset and filled from the source with a Store transform, so it
                    // holds the same rows in the same order; the cleanup relies on this to delete
                    // by the same index in both.
                    podkladInst2.Reset();

                    TransformInstanceParams ct = new TransformInstanceParams(TransformInstanceMode.Store, null, null, null, null);
                    TransformInstance.TransformInstances(podkladInst, podkladInst2, ct);
                    podkladInst2.Name = podkladInst.Name;

                    // The copy drops these header relations and gets a secondary link to the
                    // source document instead.
                    podkladInst2.MasterRelations.DeleteRelations(22692, RelationSide.AuxUnique);
                    podkladInst2.MasterRelations.DeleteRelations(22688, RelationSide.AuxUnique);
                    podkladInst2.MasterRelations.DeleteRelations(23623, RelationSide.Secondary);
                    podkladInst2.MasterRelations.AddRelation(23623, podkladInst.RecordNumber, RelationSide.Secondary);
                }
                // Walks backwards so each DeleteEntry only shifts rows already visited, in both
                // instances alike.
                for (int podkladInstRow = podkladInst.Entries.RowCount() - 1; podkladInstRow >= 0; podkladInstRow--)
                {
                    // Rows created by this run stay in the source and are removed from the copy.
                    if (podkladInstRow >= pocetRadkuWsP)
                    {
                        if (odsunout_nevychystane)
                        {
                            // In each skipped case the copy loses the row, so the copy ends with
                            // only original, unlinked stock rows of status 1 with positive
                            // quantity.
                            podkladInst2.Entries.SetNull(podkladInstRow, "souhrn_polozka");
                            podkladInst2.DeleteEntry(podkladInstRow);
                        }
                        continue; // právě vystavené položky nemažu
                    }

                    int cisloPolSkladove = podkladInst.Entries.GetItemInt32(podkladInstRow, "zdroj");
                    int row = podkladInst.Entries.GetItemInt32(podkladInstRow, "cislo_radky");
                    // Rows whose source is not of class 343 are kept in the source.
                    if (SqlSelect.GetClassNumber(cisloPolSkladove) != 343)
                    {
                        if (odsunout_nevychystane)
                        {
                            podkladInst2.Entries.SetNull(podkladInstRow, "souhrn_polozka");
                            podkladInst2.DeleteEntry(podkladInstRow);
                        }
                        continue; // není skladová karta
                    }
                    string typ = SqlSelect.GetAttributeString(343, cisloPolSkladove, "typ_kmen_karta", false, "");
                    // Services and tasks are never zeroed or deleted.
                    if (typ == "S" || typ == "U") // Nenulovat služby, ani úkony
                    {
                        if (odsunout_nevychystane)
                        {
                            podkladInst2.Entries.SetNull(podkladInstRow, "souhrn_polozka");
                            podkladInst2.DeleteEntry(podkladInstRow);
                        }
                        continue;
                    }
                    // A null status counts as "1"; any other status keeps the row.
                    if (podkladInst.Entries.GetItemString(podkladInstRow, "status_dokladu", "1") != "1")
                    {
                        if (odsunout_nevychystane)
                        {
                            podkladInst2.Entries.SetNull(podkladInstRow, "souhrn_polozka");
                            podkladInst2.DeleteEntry(podkladInstRow);
                        }
                        continue;
                    }
                    // Nalezení dokladu, který navazuje na položku podkladu
                    podkladInst.EntriesRelations.GetRelations(refOpakVyd, podkladInstRow, out navazujYzd);
                    if (navazujYzd.Count > 0)
                    {
                        if (odsunout_nevychystane)
                        {
                            podkladInst2.Entries.SetNull(podkladInstRow, "souhrn_polozka");
                            podkladInst2.DeleteEntry(podkladInstRow);
                        }
                        continue;
                    }
                    // Non-positive rows leave the copy; positive rows raise a warning when
                    // mazatNevychystane is set.
                    if (podkladInst.Entries.GetItemDecimal(podkladInstRow, "pocet") <= 0)
                    {
                        if (odsunout_nevychystane)
                        {
                            podkladInst2.Entries.SetNull(podkladInstRow, "souhrn_polozka");
                            podkladInst2.DeleteEntry(podkladInstRow);
                        }
                    }
                    else if (mazatNevychystane)
                        Message.Warning("GatWMS022106", row, SqlSelect.GetReference(cisloPolSkladove));
                    // The source loses every non-positive row, and every remaining positive row as
                    // well when mazatNevychystane is set.
                    if (mazatNevychystane
                        || podkladInst.Entries.GetItemDecimal(podkladInstRow, "pocet") <= 0)
                    {
                        // As in the copy, souhrn_polozka is cleared before the row is deleted.
                        podkladInst.Entries.SetNull(podkladInstRow, "souhrn_polozka");
                        podkladInst.DeleteEntry(podkladInstRow);
                    }
                }
                // The copy is saved, with its header totals recalculated, only if any row remains.
                if (odsunout_nevychystane && podkladInst2.Entries.RowCount() > 0)
                {
                    ((PvdInst)podkladInst2).RecalcMasterFromEntries();
                    podkladInst2.Update();
                    Message.WarningWithContext(podkladInst2.ClassNumber,
                        podkladInst2.FolderNumber, podkladInst2.RecordNumber, "GatWMS022966", podkladInst2.Reference);
                }
            }
            else // Vytvoření nového podkladu
            {
                // The new document gets the header's operator as a secondary relation and, when
                // set, the header location.
                podkladInst.MasterRelations.AddRelation(22688, rezervaceOperator, RelationSide.Secondary); // Prodejce
                int umisteni_2 = wmsDokladInst.Master.GetItemInt32(0, "umisteni_2", 0);
                if (umisteni_2 > 0) podkladInst.MasterRelations.AddRelation(22692, umisteni_2, RelationSide.Secondary);
                // Vytvoření nového výdejkového dokladu
                using (WmsPolozkaInst wmsPolItmInst = (WmsPolozkaInst)NrsInstance.GetInstance(22265))
                {
                    for (int i = 0; i < wmsPolozky.Count; i++)
                    {
                        // Přenos do podkladového
                        wmsPolItmInst.Retrieve(wmsPolozky[i]);
                        // This path never splits rows: each item yields exactly one new row, plus
                        // any serial-number duplicates made by PrenosDimenzi.
                        int rozpad = wmsPolItmInst.Master.GetItemInt32(0, "rozpad_2");
                        int sklad2 = wmsPolItmInst.Master.GetItemInt32(0, "sklad");
                        int zdroj2 = wmsPolItmInst.Master.GetItemInt32(0, "zdroj");
                        decimal pocet = wmsPolItmInst.Master.GetItemDecimal(0, "pocet", 0);

                        vlastnostiRozpadu = WmsGlobals.VlastnostiRozpadu(zdroj2, sklad2);
                        StavSkRozpadSrv.Rozpad rozpadDoPolozky = new StavSkRozpadSrv.Rozpad(rozpad);

                        // The new row gets warehouse, card, the card's base unit and the item
                        // quantity in that unit.
                        int cisloPolPodkladu = podkladInst.NewEntry();
                        podkladInst.DataContainer.SetRelation(podkladInst.Entries, cisloPolPodkladu, "sklad", sklad2);
                        podkladInst.DataContainer.SetRelation(podkladInst.Entries, cisloPolPodkladu, "zdroj", zdroj2);
                        podkladInst.DataContainer.SetRelation(podkladInst.Entries, cisloPolPodkladu, "jednotka", WmsGlobals.GetMjZaklad(zdroj2, sklad2));
                        podkladInst.DataContainer.SetItem(podkladInst.Entries, cisloPolPodkladu, "pocet_jednotka", pocet);
                        rozpadDoPolozky.NaplnDoPolozkySledovane(podkladInst, cisloPolPodkladu,
                            vlastnostiRozpadu);
                        Dictionary<int, int> sr = new Dictionary<int, int>();
                        if ((wmsPolItmInst.Master.GetItemInt32(0, "vyrobni_cislo_rel", 0)) > 0)
                            sr.Add(wmsPolItmInst.Master.GetItemInt32(0, "vyrobni_cislo_rel", 0), wmsPolItmInst.Master.GetItemInt32(0, "cislo_nonsubjektu"));
                        int baleni = wmsPolItmInst.Master.GetItemInt32(0, "baleni", 0);

                        PrenosDimenzi(wmsFunkce, podkladInst, cisloPolPodkladu, wmsPolItmInst.Master, 0, new Int32Array(new[] { wmsPolItmInst.Master.GetItemInt32(0, "cislo_nonsubjektu") }), sr, baleni);
                        wmsPolItmInst.CallPrenosPolozkyEvent(podkladInst, cisloPolPodkladu);
                    }
                }
            }
            // realizace rozpadu do výrobních příkazů
            if ("A" == WmsFunkceInst.GetParametr(wmsFunkce, "rozdelovatVP", "N"))
            {
                Int32Array cisloOd;
                wmsDokladInst.MasterRelations.GetRelations(22800, RelationSide.AuxUnique, out cisloOd);
                if (cisloOd.Length > 0)
                    _RozpadDoVP(podkladInst, cisloOd, null);
            }
            // Mode "D" reads related operations and looks up each one's production order, with 0
            // as the fallback.
            if ("D" == WmsFunkceInst.GetParametr(wmsFunkce, "rozdelovatVP", "N"))
            {
                Int32Array cisloOd;
                wmsDokladInst.MasterRelations.GetRelations(23024, RelationSide.AuxUnique, out cisloOd);
                if (cisloOd.Length > 0)
                {
                    // Filled in step with cisloOd, so the i-th order belongs to the i-th
                    // operation.
                    Int32Array cisloVp = new Int32Array();
                    for (int i = 0; i < cisloOd.Count; i++)
                    {
                        var vp = SqlSelect.GetInt32(
                            "select product_order from lcs.product_order_operation where cislo_nonsubjektu = " +
                            Format.ToSql(cisloOd[i]), 0);
                        cisloVp.Add(vp);
                    }
                    _RozpadDoVP(podkladInst, cisloVp, cisloOd);
                }
            }
            ((PvdInst)podkladInst).RecalcMasterFromEntries();
            podkladInst.Update();
            int podkladCislo = podkladInst.RecordNumber;
            // An existing podklad value on the header is never overwritten.
            if (wmsDokladInst.Master.IsNull(0, "podklad"))
                wmsDokladInst.Master.SetItem(0, "podklad", podkladCislo);

            // Vznikl doklad - Zkusíme jeho realizaci
            if (SqlSelect.GetClassNumber(podkladCislo) == 211)
            {
                // Realization runs when realizovat_vydejku is "A" or for a warehouse transfer;
                // both operands are always evaluated.
                if ((WmsFunkceInst.GetParametr(wmsFunkce, "realizovat_vydejku", "N").Equals("A")) | meziskladovyPrevod)
                {
                    // zvalidovat a realizovat
                    if (_RealizujVydejku(podkladCislo, wmsFunkce, sklad) == 0)
                    {
                        // Realizace se nepovedla
                        if (meziskladovyPrevod)
                            Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "GatWMS022099");
                        else
                            Message.WarningWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "GatWMS022099");
                    }
                    // The transfer follow-up documents are issued whatever the realization
                    // returned.
                    if (meziskladovyPrevod)
                        _VystavPrevodkuPrijemkuZVydejky(podkladCislo, wmsFunkce, wmsDokladInst);
                }

                // Printing happens only when a template greater than 0 is configured.
                int sablona = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "sablona_vydejka", "0"));
                if (sablona > 0)
                {
                    string tiskarna = WmsFunkceInst.GetParametr(wmsFunkce, "tiskarna", null);
                    // GEMS 2023-05-31: Zavedení možnosti určit počet kopií výrazem
                    // Jedná se zatím o jednoduchaý návrh, kde specifikace vzorce je 
                    // uložena jako hodnota parametru výdejové funkce "vyraz_pocet_kopie_vydejka"
                    int pc = 1;
                    // When this parameter converts to a positive number, the copy count comes from
                    // that expression run for the saved document, with 0 as the fallback.
                    string vyraz = WmsFunkceInst.GetParametr(wmsFunkce, "vyraz_pocet_kopie_vydejka", "");
                    if (!string.IsNullOrEmpty(vyraz))
                    {
                        //  Jedná se o zadání čísla funkce, kterému odpovídá záznam v IS324
                        var vyrazIS = Services.ConvertToInt(vyraz, 0);

                        if (vyrazIS > 0)
                        {// IS324 - vyraz
                            pc = SqlSelect.GetInt32(SqlVyrazInst.GetSelectForSubject(vyrazIS, podkladCislo), 0);
                        }
                    }
                    else
                        pc = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "pocet_kopie_vydejka", "1"));
                    // A copy count of 0 or less skips printing.
                    if (pc > 0)
                        WmsGlobals.TiskDokladu(this, new Int32Array(new[] { podkladCislo }), sablona, tiskarna, pc, null, true, sklad);
                }
            }
            else // Jinak zápůjčka
            {
                // zvalidovat a realizovat
                if (WmsFunkceInst.GetParametr(wmsFunkce, "realizovat_zapujcku", "A") == "A")
                {
                    // The loan path runs the contract realization for the saved document, here
                    // enabled by default with "A".
                    INrsCowley realizaceSmlouvy = NrsCowley.GetCowley(214, "RealizaceSmlouvy", SqlSelect.GetFolderNumber(podkladCislo), true);
                    realizaceSmlouvy.Initialize(podkladCislo, this);
                    realizaceSmlouvy.ParamsOK = true;
                    realizaceSmlouvy.Run();
                }
                int sablona = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "sablona_zapujcka", "0"));
                if (sablona > 0)
                {
                    string tiskarna = WmsFunkceInst.GetParametr(wmsFunkce, "tiskarna", null);
                    // The loan copy count has no positivity check before printing.
                    int pc = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "pocet_kopie_zapujcka", "1"));
                    WmsGlobals.TiskDokladu(this, new Int32Array(new[] { podkladCislo }), sablona, tiskarna, pc, null, true,
                        sklad);
                }
            }
        }

        /// <summary>
        /// Metoda zajištující přenos dimenzí na pol.
        /// </summary>
        /// <param name="wmsFunkce"></param>
        /// <param name="podkladInst"></param>
        /// <param name="row"></param>
        /// <param name="ds">pro odesílaný DS musí být nastaven kurzor na požadovaný řádek!</param>
        /// <returns>Pole vzniklých polozek</returns>
        public static Int32Array PrenosDimenzi(int wmsFunkce, WhdInst podkladInst, int row, Datastore ds, int i, Int32Array wmsPolozky, Dictionary<int, int> serialNumbers, int zasilka)
        {
            // Collects only rows added by DuplicateEntry in the one-serial-per-row case; the
            // starting row is never included, so the array is empty in every other case.
            Int32Array vytvorene = new Int32Array();
            // The batch is written whenever it differs from the row's value, including writing 0
            // when ds has no batch.
            int vyrobni_sarze_rel = ds.GetItemInt32(i, "vyrobni_sarze_rel", 0);
            if (vyrobni_sarze_rel != (podkladInst.Entries.GetItemInt32(row, "vyrobni_cislo", 0)))
                podkladInst.DataContainer.SetRelation(podkladInst.Entries, row, "vyrobni_cislo", vyrobni_sarze_rel);
            // The location is written only when positive and different.
            int umisteni_2 = ds.GetItemInt32(i, "umisteni_2", 0);
            if (umisteni_2 > 0)
                if ((umisteni_2 != (podkladInst.Entries.GetItemInt32(row, "umisteni", 0))))
                    podkladInst.DataContainer.SetRelation(podkladInst.Entries, row, "umisteni", umisteni_2);
            // Copied only when the row has the column and the function parameter is anything other
            // than "N".
            if (podkladInst.Entries.Columns.Contains("obchodni_pripad"))
                if (WmsFunkceInst.GetParametr(wmsFunkce, "evidovat_zakazku", "N") != "N")
                    podkladInst.DataContainer.SetRelation(podkladInst.Entries, row, "obchodni_pripad", ds.GetItemInt32(i, "obchodni_pripad", 0));
            if (podkladInst.Entries.Columns.Contains("utvar"))
                if (WmsFunkceInst.GetParametr(wmsFunkce, "evidovat_utvar", "N") != "N")
                    podkladInst.DataContainer.SetRelation(podkladInst.Entries, row, "utvar", ds.GetItemInt32(i, "utvar", 0));
            if (!ds.IsNull(0, "katalogove_cislo") && WmsFunkceInst.GetParametr(wmsFunkce, "prenaset_katalogove_cislo", "N") != "N")
                podkladInst.Entries.SetItem(row, "katalogove_cislo", ds.GetItemInt32(0, "katalogove_cislo", 0));
            //vazby
            int nakladovyOkruh = ds.GetItemInt32(i, "nakladovy_okruh", 0);
            // The cost relation exists only for classes 210, 211 and 214; delete-then-add leaves
            // one such relation on the row.
            if (nakladovyOkruh > 0)
            {
                int noRelation = 0;
                switch (podkladInst.ClassNumber)
                {
                    case 210: noRelation = 2307; break;
                    case 211: noRelation = 2310; break;
                    case 214: noRelation = 2308; break;
                    default: break;
                }
                if (noRelation > 0)
                {
                    podkladInst.EntriesRelations.DeleteRelations(noRelation, row);
                    podkladInst.EntriesRelations.AddRelation(noRelation, nakladovyOkruh, row);
                }
            }
            // Falls back to zasilka when ds has no packaging value.
            int baleni = ds.GetItemInt32(i, "baleni", zasilka);
            if (baleni > 0)
            {
                int relationPol = 0;
                int relationDok = 0;
                // The row-level packaging relation is replaced for 210, 211 and 214; for 211 and
                // 214 the packaging is also added on the header.
                switch (podkladInst.ClassNumber)
                {
                    case 210:
                        relationPol = 23637;
                        break;
                    case 211:
                        relationPol = 22432;
                        relationDok = 22431;
                        break;
                    case 214:
                        relationPol = 22722;
                        relationDok = 22721;
                        break;
                    default: break;
                }
                if (relationPol > 0)
                {
                    podkladInst.EntriesRelations.DeleteRelations(relationPol, row);
                    podkladInst.EntriesRelations.AddRelation(relationPol, baleni, row);
                }
                if (relationDok > 0)
                {
                    podkladInst.MasterRelations.AddRelation(relationDok, baleni, RelationSide.AuxUnique);
                }
            }
            //vazby routingu
            int vyrobniPrikaz = ds.GetItemInt32(i, "vyrobni_prikaz", 0);
            int operaceVp = ds.GetItemInt32(i, "operace_vp", 0);
            // An operation overrides the ds production order with the operation's order, with 0 as
            // the fallback, and is itself linked to the row.
            if (operaceVp > 0)
            {
                vyrobniPrikaz = SqlSelect.GetInt32("select product_order from lcs.product_order_operation where cislo_nonsubjektu = " + Format.ToSql(operaceVp), 0);
                // Relation numbers come from WarehouseRelations, keyed by the document class and
                // the codes 1190 and 1188.
                podkladInst.EntriesRelations.AddRelation(WarehouseRelations.Current.Item[podkladInst.ClassNumber][1190]
                                                        , operaceVp, row);
            }
            // The production order is linked both on the row and on the header.
            if (vyrobniPrikaz > 0)
            {
                podkladInst.EntriesRelations.AddRelation(WarehouseRelations.Current.Item[podkladInst.ClassNumber][1188],
                    vyrobniPrikaz, row);
                podkladInst.MasterRelations.AddRelation(WarehouseRelations.Current.Header[podkladInst.ClassNumber][1188],
                    vyrobniPrikaz, RelationSide.AuxUnique);
            }

            // Vyrobek
            podkladInst.DataContainer.SetRelation(podkladInst.Entries, row, "vyrobek", ds.GetItemInt32(i, "vyrobni_cislo_rel", 0));

            // Sériová čísla (číslo výrobku)
            int refSeriova = 0;
            // Only classes 211 and 210 get serial-number relations.
            switch (podkladInst.ClassNumber)
            {
                case 211: refSeriova = 23578; break;
                case 210: refSeriova = 23559; break;
            }
            if (serialNumbers.Count > 0)  // byla zadaná sériová čísla
            {
                var tabulkaAkce = Globals.GetUDAtableName(197);
                // The threshold comes from the folder's setting, falling back to the config value.
                int pocetSCvPolozce = SqlSelect.GetInt32("select sady_vc_od from " + tabulkaAkce
                                                 + " where cislo_poradace = " + Format.ToSql(podkladInst.FolderNumber),
                    WmsConfig.Current.sady_vc_od);
                // Example: threshold 5 and 6 serials on a class other than 214 gives one row of
                // quantity 6 carrying a serial list; threshold 0 or fewer serials than the
                // threshold uses one row per serial.
                if (pocetSCvPolozce > 0 && serialNumbers.Count >= pocetSCvPolozce && podkladInst.ClassNumber != 214)
                { // sériová čísla jako seznam na jedné položce
                    var zdroj = podkladInst.Entries.GetItemInt32(row, "zdroj", 0);
                    podkladInst.DataContainer.SetRelation(podkladInst.Entries, row,
                        "vyrobek",
                        Globals.CreateListOfSerialNumbers(podkladInst.Reference, zdroj, serialNumbers.Keys.ToList()));
                    podkladInst.ChangeQuantityWithoutChangingUnitPrice(row, serialNumbers.Count);
                    if (refSeriova > 0) podkladInst.EntriesRelations.AddRelations(refSeriova, new Int32Array(serialNumbers.Values.ToList<int>()), row);
                }
                else
                { // na každou pol. jen 1 sériové číslo
                    // The first serial goes on the starting row set to quantity 1; each further
                    // serial duplicates that row, so 3 serials give the starting row plus 2 new
                    // ones, each of quantity 1.
                    int novyReV = row;
                    List<int> klice = serialNumbers.Keys.ToList();
                    for (int x = 0; x < klice.Count; x++)
                    {
                        if (x == 0)
                            podkladInst.ChangeQuantityWithoutChangingUnitPrice(row, 1); // trochu sloppy (odlišné chování), ale normálně wms doklad nemění pol. mn.
                        else
                        {
                            novyReV = Globals.DuplicateEntry(podkladInst, row);
                            vytvorene.Add(novyReV);
                        }
                        podkladInst.DataContainer.SetRelation(podkladInst.Entries, novyReV,
                            "vyrobek",
                            klice[x]);
                        // Each row links to the item record that supplied its serial.
                        if (refSeriova > 0) podkladInst.EntriesRelations.AddRelation(refSeriova, serialNumbers[klice[x]], novyReV);
                    }
                }
            }
            else if (refSeriova > 0) podkladInst.EntriesRelations.AddRelations(refSeriova, wmsPolozky, row);
            // The caller learns which extra rows were created.
            return vytvorene;

        }
    }
}

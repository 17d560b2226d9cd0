/*
 * Creates supplier measurement orders for samples against one chosen defined test. The samples are
 * either the selected records ("V") or new samples made at run time from the packages gathered in
 * BaleniDict ("B"). GetData loads one row per defined-test line and sample and checks it; the rows
 * are grouped by organization, and one order is written per group with an entry per row. Each
 * sample's "stav" is then set to "O". CheckParams runs the same GetData checks in advance without
 * the existing-order test. The public ZalozitObjednavkuMereni wraps sample creation, loading and
 * order writing in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.Srv.Extensions;
using Noris.Cyvelin.Zkouska;
using Noris.Kernel;
using Noris.Repo;
using Noris.Srv;
using Noris.UI.DataForm;

namespace Noris.Cyvelin.Torrador
{
    public class ZalozitObjednavkuMereniCwl : NrsCowley
    {
        /// <summary>
        /// Required in CheckParams (must be &gt; 0) and written as "sklad" on every order header
        /// created in ZalozitObjednavkuMereni(Datastore).
        /// </summary>
        protected int Param_Sklad
        {
            get { return Params.GetRelation(0, "sklad"); }
        }

        /// <summary>
        /// Folder in which the class 213 order instance is opened, so every order created by one
        /// run lands in this folder.
        /// </summary>
        protected int Param_PoradacObjednavekMereni
        {
            get { return Params.GetRelation(0, "poradac_objednavek_mereni"); }
        }

        /// <summary>
        /// The getter reads Params, while the setter writes through DataContainer; the setter is
        /// used only by the defined-test dialog button.
        /// </summary>
        protected int Param_DefinovanaZkouska
        {
            get { return Params.GetRelation(0, "definovana_zkouska"); }
            set { DataContainer.SetRelation(Params, 0, "definovana_zkouska", value); }
        }

        /// <summary>
        /// The third argument "V" is passed as the default; "V" means the selected samples and "B"
        /// means the selected packages, and FormDataChanged and both mode switches compare against
        /// these literals.
        /// </summary>
        protected string Param_Zalozit
        {
            get { return Params.GetItem<string>(0, "zalozit", "V");}
        }

        /// <summary>
        /// Display text only: newline-joined references from BaleniDict. Sample creation reads the
        /// dictionary keys, not this text.
        /// </summary>
        protected string Param_Baleni
        {
            get { return Params.GetItem<string>(0, "baleni"); }
            set { Params.SetItem(0, "baleni", value);}
        }

        /// <summary>
        /// Shipment (wms_zasilka) record number to its reference; filled by button_vybrat_baleni,
        /// emptied only by button_smazat_baleni, and read by CheckParams and CreateVzorky.
        /// </summary>
        protected Dictionary<int, string> BaleniDict { get; set; } = new Dictionary<int, string>();

        protected override void FormCodeTable(object dataForm, CodeTableEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "zalozit":
                    e.CodeTable.AddCodeTableItem("V", "Pro vybrané vzorky");
                    e.CodeTable.AddCodeTableItem("B", "Pro vybraná balení");
                    break;
            }
        }

        protected override void ItemButtonClicked(ItemButtonClickedEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "button_definovana_zkouska":
                    // Opens the defined-test form as a dialog; only a positive RecordNumber after
                    // the dialog closes replaces the parameter, so cancelling keeps the earlier
                    // choice.
                    using(Noris.UI.FormPageDP dp = Noris.UI.FormPageDP.GetFormPageDP(DefinovanaZkouskaInst.CisloTridy, Classes.GetClassFirstFolder(DefinovanaZkouskaInst.CisloTridy), 0, PageId))
                    {
                        var instance = dp.Instance;

                        instance.OpenDialog();
                        
                        if(instance.RecordNumber > 0)
                        {
                            Param_DefinovanaZkouska = instance.RecordNumber;
                        }
                    }
                    break;
                case "button_vybrat_baleni":
                    {
                        var openBrowseDataBalíčky = new OpenBrowseData
                        {
                            ClassNumber = 816
                        };

                        const string balíčekIDItemName = "lcs.stav_sk_rozpad.uz_id1";
                        // The filter needs the column index of uz_id1 in class 816, so only browse
                        // rows that carry a shipment link are offered.
                        var balíčekIDIndex = Relations.GetNumber(openBrowseDataBalíčky.ClassNumber, balíčekIDItemName);

                        openBrowseDataBalíčky.BigFilter.AddFilterRelation(0, balíčekIDIndex, balíčekIDItemName, "IS NOT NULL");
                        var selectedBalíčky = ModalWindows.OpenBrowse(openBrowseDataBalíčky);

                        // An empty selection leaves BaleniDict and Param_Baleni untouched.
                        if (selectedBalíčky.Any())
                        {
                            var selectedBalíčkyParameter = selectedBalíčky.ToDbParameter("Rozpady");

                            #region SQL
                            // Maps the chosen rows to their shipments; the inner join to
                            // kmenova_karta_skladu drops any shipment whose zdroj has no stock
                            // card, so such a shipment never enters BaleniDict.
                            var sqlSelect = $@"
                            SELECT DISTINCT
                                wms_zasilka.cislo_subjektu AS wms_zasilka,
                                wms_zasilka.reference_subjektu AS wms_zasilka_refer
                            FROM lcs.stav_sk_rozpad stav_sk_rozpad
                                JOIN lcs.wms_zasilka_22 wms_zasilka ON wms_zasilka.cislo_subjektu = stav_sk_rozpad.uz_id1
                                JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = wms_zasilka.zdroj
                            WHERE stav_sk_rozpad.cislo_nonsubjektu IN ({selectedBalíčkyParameter})";
                            #endregion

                            var dataset = SqlSelect.RetrieveDatastore(sqlSelect, selectedBalíčkyParameter);

                            // DISTINCT returns each shipment number with its reference once, so
                            // ToDictionary receives unique keys.
                            var dict = dataset.AsEnumerable().ToDictionary(row => Datastore.GetRelation(row, "wms_zasilka"), row => Datastore.GetItem<string>(row, "wms_zasilka_refer"));

                            // Merges instead of replacing: selecting A,B and later B,C leaves
                            // A,B,C, with B's reference overwritten by the later read.
                            foreach (var item in dict)
                            {
                                this.BaleniDict[item.Key] = item.Value;
                            }

                            // Rebuilt from the whole dictionary, so the text always lists every
                            // package gathered so far, not just the latest pick.
                            Param_Baleni = string.Join(Environment.NewLine, BaleniDict.Values);
                        }
                    }
                    break;
                case "button_smazat_baleni":
                    this.BaleniDict.Clear();
                    this.Param_Baleni = null;
                    break;
                default:
                    break;
            }
        }

        protected override void FormDataChanged(FormDataChangedEventArgs e)
        {
            // The package field and its two buttons are hidden only when the mode is "V"; "B" (or
            // any other value) shows them.
            base.Params.Form.ColumnInvisible("baleni,button_vybrat_baleni,button_smazat_baleni", Param_Zalozit == "V");
        }

        protected override void CheckParams(CheckParamsEventArgs e)
        {
            // In configuration mode none of the run-time checks below apply.
            if (ConfigMode) return;

            if (Param_Sklad <= 0)
            {
                Message.Error("Pokročilý parametr 'Sklad' musí být zadán. Kontaktujte svého správce systému.");
            }
            if (Param_PoradacObjednavekMereni <= 0)
            {
                Message.Error("Není zadán pořadač objednávek měření!");
            }
            if (Param_DefinovanaZkouska <= 0)
            {
                Message.Error("Není zadána definovaná zkouška!");
            }

            // Mode-specific checks: "V" runs CheckRunable on the selected records, while "B" needs
            // at least one package, because the selected records are not used as samples in that
            // mode.
            switch(Param_Zalozit)
            {
                case "V":
                    Srv.Globals.CheckRunable(this, false);
                    break;
                case "B":
                    if (!this.BaleniDict.Any())
                    {
                        Message.Error("Není vybráno balení pro založení vzorků!");
                    }
                    break;
            }

            var vzorky = RecordNumbers;

            if (Param_Zalozit == "B")
            {
                // In "B" mode no samples exist yet, so the check runs on one number from vzorek_22
                // (TOP 1, no ORDER BY). The checks that remain (row count, stock-card count,
                // organization) depend only on the defined-test lines, because the existing-order
                // test is switched off.
                vzorky = new Int32Array(new[]{ SqlSelect.GetValue<int>("SELECT TOP 1 cislo_subjektu FROM lcs.vzorek_22") });
            }

            // False skips the existing-order test; the returned data is discarded, so this call
            // only validates.
            this.GetData(vzorky, false);
        }

        /// <summary>
        /// Public entry point. Sample creation, data loading and order writing share one
        /// transaction; SetComplete is reached only if all of them finish, and End runs in every
        /// case through finally.
        /// </summary>
        public void ZalozitObjednavkuMereni()
        {
            try
            {
                DbTransaction.Current.Begin();

                Int32Array vzorky = RecordNumbers;

                if (this.Param_Zalozit == "B")
                {
                    // In "B" mode the new samples are created inside the same transaction, and
                    // only their numbers are passed on; the selected records are not used.
                    vzorky = CreateVzorky();
                }

                // Runs with the existing-order test on, so samples that already appear on a type
                // '3' order are reported before anything is written.
                Datastore data = GetData(vzorky);
                ZalozitObjednavkuMereni(data);

                DbTransaction.Current.SetComplete();
            }
            catch (NrsException)
            {
                throw;
            }
            finally
            {
                DbTransaction.Current.End();
            }
        }

        /// <summary>
        /// Creates one sample per package key in BaleniDict and returns the new sample numbers in
        /// row order.
        /// </summary>
        private Int32Array CreateVzorky()
        {
            var vzorky = new Int32Array();
            var baleniParam = this.BaleniDict.Keys.ToDbParameter("Baleni");

            #region SQL
            // The inner join to kmenova_karta_skladu means a package whose zdroj has no stock card
            // produces no sample.
            var sqlSelect = $@"
                SELECT
	                wms_zasilka.cislo_subjektu AS wms_zasilka,
	                kks.nazev_subjektu AS zdroj_nazev,
	                kks.reference_subjektu AS zdroj_refer
                FROM lcs.wms_zasilka_22 wms_zasilka
	                JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = wms_zasilka.zdroj
                WHERE wms_zasilka.cislo_subjektu IN ({baleniParam})";
            #endregion
            var datataable = SqlSelect.RetrieveDatastore(sqlSelect, baleniParam);

            // One instance is reused; Reset before each row clears the previous sample's values,
            // so fields from one package do not carry over to the next.
            using (INrsInstance vzorekInst = NrsInstance.GetInstance(22546, Classes.GetClassFirstFolder(22546)))
            {
                foreach (DataRow row in datataable.Rows)
                {
                    vzorekInst.Reset();

                    vzorekInst.DataContainer.SetItem(vzorekInst.Master, 0, "specifikace", Datastore.GetItem<string>(row, "zdroj_refer"));
                    vzorekInst.DataContainer.SetItem(vzorekInst.Master, 0, "typ_materialu", Datastore.GetItem<string>(row, "zdroj_nazev"));

                    // Links the new sample to its shipment through dynamic relation 24883, with
                    // the shipment on the parent side.
                    vzorekInst.DataContainer.AddDynamicRelation(24883, Datastore.GetRelation(row, "wms_zasilka"), RelationSide.Parent);

                    vzorekInst.Update();

                    // RecordNumber is read after Update, when the saved sample has its number.
                    vzorky.Add(vzorekInst.RecordNumber);
                }
            }

            return vzorky;
        }

        /// <summary>
        /// Writes one order per organization. Each order has one entry for each row of the
        /// datastore, that is, for each defined-test line and sample pair.
        /// </summary>
        private void ZalozitObjednavkuMereni(Datastore datastore)
        {
            var result = new Int32Array();

            // Organization is the grouping key; GetData has already checked that it is never null.
            // GroupBy keeps groups in order of first appearance and rows in their SQL order (by
            // cislo_radky).
            var organizaceGroups = datastore.AsEnumerable().GroupBy(x => Datastore.GetRelation(x, "organizace"));
            
            using(INrsInstance objednávka12Inst = NrsInstance.GetInstance(213, Param_PoradacObjednavekMereni))
            {
                foreach (var organizaceGroup in organizaceGroups)
                {
                    var firstRow = organizaceGroup.First();
                    var organizaceId = Datastore.GetRelation(firstRow, "organizace");

                    #region Nová objednávka
                    // Reset starts a new order header for each organization on the reused
                    // instance.
                    objednávka12Inst.Reset();
                    objednávka12Inst.DataContainer.SetRelation(objednávka12Inst.Master, 0, "sklad", Param_Sklad);
                    objednávka12Inst.DataContainer.SetRelation(objednávka12Inst.Master, 0, "organizace", organizaceId);

                    // Example: two samples and a defined test with three lines, all for one
                    // organization, give one order with six entries, each with pocet 1 from the
                    // SQL.
                    foreach (var row in organizaceGroup)
                    {
                        var entryIndex = objednávka12Inst.NewEntry();

                        objednávka12Inst.DataContainer.SetRelation(objednávka12Inst.Entries, entryIndex, "zdroj", Datastore.GetRelation(row, "zdroj"));
                        objednávka12Inst.DataContainer.SetItem(objednávka12Inst.Entries, entryIndex, "pocet", Datastore.GetItem<decimal?>(row, "pocet"));

                        objednávka12Inst.DataContainer.SetRelation(objednávka12Inst.Entries, entryIndex, objednávka12Inst.GetUdaEntriesPrefix() + "definovana_zkouska", Param_DefinovanaZkouska);

                        var podmínkyMěřeníId = Datastore.GetRelation(row, "podminky_mereni");
                        var vzorekId = Datastore.GetRelation(row, "vzorek");

                        objednávka12Inst.DataContainer.SetRelation(objednávka12Inst.Entries, entryIndex, objednávka12Inst.GetUdaEntriesPrefix() + "podminky_mereni", podmínkyMěřeníId);
                        objednávka12Inst.DataContainer.SetRelation(objednávka12Inst.Entries, entryIndex, objednávka12Inst.GetUdaEntriesPrefix() + "vzorek", vzorekId);

                        var vysledekZkouskyId = Datastore.GetRelation(row, "vysledek_zkousky");

                        // When the test line carries a test result, a copy is made for this sample
                        // and its measurement conditions, so each entry points at its own result
                        // record.
                        if(vysledekZkouskyId > 0)
                        {
                            var newVysledekZkouskyId = VysledekZkouskyInst.DuplicateVysledekZkousky(vysledekZkouskyId, vzorekId, podmínkyMěřeníId); 

                            objednávka12Inst.DataContainer.SetRelation(objednávka12Inst.Entries, entryIndex, objednávka12Inst.GetUdaEntriesPrefix() + "vysledek_zkousky", newVysledekZkouskyId);
                        }
                    }

                    objednávka12Inst.Update();
                    objednávka12Inst.MessageInfoWithContext("Založena nová dodavatelská objednávka.");

                    #endregion

                    result.Add(objednávka12Inst.RecordNumber);
                }
            }

            // Each sample is updated once, even though it appears on several entries and possibly
            // several orders.
            var reservedVzokry = datastore.AsEnumerable().Select(row => Datastore.GetRelation(row, "vzorek")).Distinct();

            using(INrsInstance vzorek12Inst = NrsInstance.GetInstance(22546))
            {
                foreach (var vzorekId in reservedVzokry)
                {
                    vzorek12Inst.Retrieve(vzorekId);
                    vzorek12Inst.DataContainer.SetItem(vzorek12Inst.Master, 0, "stav", "O");
                    vzorek12Inst.Update();
                }
            }

            // ResultSet receives only the new order numbers, not the samples.
            ResultSet.AddRange(result);
        }

        private Datastore GetData(Int32Array vzorky, bool kontrolaExistujiciObjednavky = true)
        {
            var vzorkyDbParam = vzorky.ToDbParameter("Vzorky");
            var definovanaZkouskaParam = Param_DefinovanaZkouska.ToDbParameter("DefinovanaZkouska");

            #region SQL
            // The sample join has no condition on the test, so every selected sample pairs with
            // every line of the defined test. For each line, zdroj takes one stock card whose
            // zkouska, norma and provedeni_mereni match; a null on the line matches any value.
            // zdroj_pocet counts the cards under the same rule, and existujici_objednavka finds a
            // type '3' order whose entry references the sample.
            var selectDataSql = $@"
                SELECT
	                dzp.organizace AS organizace,
	                (
		                SELECT TOP 1
			                novy_zdroj.cislo_subjektu
		                FROM lcs.uda_kmenova_karta_skladu novy_zdroj
		                WHERE (dzp.zkouska IS NULL OR novy_zdroj.zkouska = dzp.zkouska)
			                AND (dzp.norma IS NULL OR novy_zdroj.norma = dzp.norma)
			                AND (dzp.provedeni_mereni IS NULL OR novy_zdroj.provedeni_mereni = dzp.provedeni_mereni)
	                ) AS zdroj,
	                (
		                SELECT
			                COUNT(1)
		                FROM lcs.uda_kmenova_karta_skladu novy_zdroj
		                WHERE (dzp.zkouska IS NULL OR novy_zdroj.zkouska = dzp.zkouska)
			                AND (dzp.norma IS NULL OR novy_zdroj.norma = dzp.norma)
			                AND (dzp.provedeni_mereni IS NULL OR novy_zdroj.provedeni_mereni = dzp.provedeni_mereni)
	                ) AS zdroj_pocet,
	                1 AS pocet,
	                dzp.podminky_mereni AS podminky_mereni,
	                vzorek.cislo_subjektu AS vzorek,
	                dzp.vysledek_zkousky AS vysledek_zkousky,

	                dzh_subj.reference_subjektu AS dzh_refer,
	                dzp.cislo_radky AS dzp_cislo_radky,
                    (
		                SELECT TOP 1
			                skh.reference_subjektu
		                FROM lcs.sk_hlavicka skh
			                JOIN lcs.uda_sk_polozka udaskp ON udaskp.cislo_subjektu = skh.cislo_subjektu
		                WHERE skh.typ = '3' /*Dodavatelská objednávka*/
			                AND udaskp.vzorek = vzorek.cislo_subjektu
	                ) AS existujici_objednavka
                FROM lcs.definovana_zkouska_22_hlavicka dzh
	                JOIN lcs.subjekty dzh_subj ON dzh_subj.cislo_subjektu = dzh.cislo_subjektu
	                JOIN lcs.definovana_zkouska_22_polozka dzp ON dzp.cislo_subjektu = dzh.cislo_subjektu
	                JOIN lcs.vzorek_22 vzorek ON vzorek.cislo_subjektu IN ({vzorkyDbParam})
                WHERE dzh.cislo_subjektu = {definovanaZkouskaParam}
                ORDER BY dzp.cislo_radky ASC";
            #endregion

            var data = SqlSelect.RetrieveDatastore(selectDataSql, vzorkyDbParam, definovanaZkouskaParam);

            // No rows occur when the defined test has no lines, or when no sample number matches.
            if (data.RowCount() == 0)
            {
                Message.Error("Nebyla nalezena žádná data ke zpracování. Zkontrolujte definovanou zkoušku.");
            }

            if (kontrolaExistujiciObjednavky)
            {
                // Collects the distinct references of orders already holding these samples, so
                // each order is listed only once in the message.
                var existingIntents = data.AsEnumerable().Where(row => !Datastore.IsNull(row, "existujici_objednavka")).Select(row => Datastore.GetItem<string>(row, "existujici_objednavka")).Distinct();

                if (existingIntents.Any())
                {
                    Message.Error("Pro některé vzorky již existuje dodavatelská objednávka měření: %0", string.Join(", ", existingIntents));
                }
            }

            // A count other than 1 means zdroj was picked from zero or several cards. For example,
            // a line with only zkouska filled matches every card having that zkouska, so two such
            // cards give 2.
            var badKmKRows = data.AsEnumerable().Where(row => Datastore.GetItem<int>(row, "zdroj_pocet") != 1);

            if (badKmKRows.Any())
            {
                // Each distinct test reference and line number is reported separately before the
                // closing error.
                badKmKRows.Select(x => "'" + Datastore.GetItem<string>(x, "dzh_refer") + "', řádek " + Datastore.GetItem<string>(x, "dzp_cislo_radky")).Distinct().ToList()
                    .ForEach(definceZkouskyInfo => Srv.Globals.ErrorMessageWithoutException("Pro definci zkoušky %0 nebyla dohledána právě jedna kmenové karta.", definceZkouskyInfo));

                Message.Error("Došlo k chybě při dohledání kmenových karet.");
            }

            // A missing organization would leave the order header without its organization and
            // break the grouping.
            var organizaceMissing = data.AsEnumerable().Where(row => Datastore.IsNull(row, "organizace"));

            if(organizaceMissing.Any())
            {
                Message.Error("Na definované zkoušce musí být vyplněná organizace.");
            }

            return data;
        }
    }
}

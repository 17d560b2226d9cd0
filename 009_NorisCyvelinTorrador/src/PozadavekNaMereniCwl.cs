/*
 * Creates measurement orders for selected records. For each record, GetData loads one row per line
 * of a defined test, with the rows coming from a document's items for class 213 or from
 * lcs.product_order for class 1188, and stops with an error unless each row matched exactly one
 * stock card. PozadavekNaMereni(int) then groups the rows by organizace and saves one class-213
 * record per organization in ordering folder Param_Poradac with warehouse Param_Sklad, one entry
 * per row, and links each record back to the source record through relation 25093. Afterwards
 * every distinct sample gets stav "O". Each selected record runs in its own transaction. Errors
 * are reported per record and processing continues unless the transaction is nested. A
 * DefinovanaZkouskaVzor key in UserData switches class 1188 to reading its test lines from the
 * given template record.
 */
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.Srv.Extensions;
using Noris.Cyvelin.Zkouska;
using Noris.Repo;
using Noris.Srv;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Noris.Cyvelin.Srv.Globals;

namespace Noris.Cyvelin.Torrador
{
    public class PozadavekNaMereniCwl : NrsCowley
    {
        /// <summary>
        /// UserData key names shared with callers that set up a quick release before running this
        /// function.
        /// </summary>
        public class UserDataKeys
        {
            public const string DefinovanaZkouskaVzor = "DefinovanaZkouskaVzor";
        }

        /// <summary>
        /// Only the presence of the key counts here; GetData uses the template record only when its
        /// value is above 0, yet akreditovana_zkouska is still forced to "N" for any value.
        /// </summary>
        protected bool IsRychleUvolneni => UserData.ContainsKey(UserDataKeys.DefinovanaZkouskaVzor);

        protected int Param_Poradac => Params.GetRelation(0, "poradac");
        protected int Param_Sklad => Params.GetRelation(0, "sklad");

        /// <summary>
        /// Runs CheckRunable before anything else and enables the progress bar that
        /// PozadavekNaMereni() advances once per record.
        /// </summary>
        protected override void Init(InitEventArgs e)
        {
            Srv.Globals.CheckRunable(this, false);
            UseProgress = true;
        }

        protected override void CheckParams(CheckParamsEventArgs e)
        {
            // In configuration mode the parameters are not required, so the checks are skipped.
            if (ConfigMode) return;

            if (!(Param_Poradac > 0)) Message.Error("Parametr 'Pořadač' musí být zadán.");
            if (!(Param_Sklad > 0)) Message.Error("Pokročilý parametr 'Sklad' musí být zadán. Kontaktujte svého správce systému.");
        }

        public void PozadavekNaMereni()
        {
            // The range equals the record count. The progress step sits in finally, so it also
            // advances for records that failed.
            this.Progress.Init("Zpracování záznamů", 0, RecordNumbers.Count);
            foreach (int record in RecordNumbers)
            {
                try
                {
                    DbTransaction.Current.Begin();
                    // Collects the numbers of every order created for this record, so ResultSet
                    // ends up with all orders from all successful records.
                    ResultSet.AddRange(PozadavekNaMereni(record));
                    DbTransaction.Current.SetComplete();
                }
                catch (NrsException exc)
                {
                    // Reports the failure with the record's reference and continues with the next
                    // record, where a Message.Error call would end the whole run.
                    Srv.Globals.ErrorMessageWithoutException("Při zpracování záznamu '%0' došlo k chybě: %1", SqlSelect.GetReference(record), exc.Message);
                    // IsTransaction is checked first because the failure may come before or after
                    // the transaction exists.
                    if (DbTransaction.IsTransaction && DbTransaction.Current.IsNested)
                        throw;
                }
                finally
                {
                    if (DbTransaction.IsTransaction)
                        DbTransaction.Current.End();
                    this.Progress.DoProgressRelative(1);
                }
            }
        }

        public NrsArray<int> PozadavekNaMereni(int doklad)
        {
            NrsArray<int> result = new NrsArray<int>();
            var data = GetData(doklad);

            // Each group becomes one order. Example: rows with organizace 5, 5, 7 give two orders,
            // the first with two entries and the second with one.
            var groupedByOrganizace = data.AsEnumerable().GroupBy(x => Datastore.GetRelation(x, "organizace"));

            // For class 213 and for quick release the entry field is always "N". For class 1188
            // outside quick release it stays "N" only when cetnost_mereni is "P"; otherwise it
            // becomes null and the field is not written at all.
            string akreditovana_zkouska = "N";
            if(ClassNumber == 1188)
            {
                if(!IsRychleUvolneni)
                {
                    string poleCetnostMereni = SqlSelect.GetAttribute<string>(ClassNumber, doklad, "cetnost_mereni");
                    if(poleCetnostMereni != "P")
                    {
                        akreditovana_zkouska = null;
                    }
                }
            }

            // One instance is reused for every organization; Reset at the start of each group
            // makes each Update create a separate record.
            using (var objednavkaMereni = NrsInstance.GetInstance(213, Param_Poradac))
            {
                foreach (var organizace in groupedByOrganizace)
                {
                    var firstRow = organizace.First();
                    var companyRelation = Datastore.GetRelation(firstRow, "organizace");

                    objednavkaMereni.Reset();
                    objednavkaMereni.DataContainer.SetRelation(objednavkaMereni.Master, 0, "sklad", Param_Sklad);
                    objednavkaMereni.DataContainer.SetRelation(objednavkaMereni.Master, 0, "organizace", companyRelation);

                    foreach (var row in organizace)
                    {
                        // Each source row gets its own entry. Its pocet is always 1 because the
                        // SQL selects the constant 1.
                        var rowNumber = objednavkaMereni.NewEntry();
                        objednavkaMereni.DataContainer.SetRelation(objednavkaMereni.Entries, rowNumber, "zdroj",
                            Datastore.GetRelation(row, "zdroj"));
                        objednavkaMereni.DataContainer.SetItem(objednavkaMereni.Entries, rowNumber, "pocet",
                            Datastore.GetItem<decimal?>(row, "pocet"));
                        if(!string.IsNullOrEmpty(akreditovana_zkouska))
                        {
                            // Entry UDA columns are addressed by the instance's entries prefix
                            // plus the column name.
                            objednavkaMereni.DataContainer.SetItem(objednavkaMereni.Entries, rowNumber, objednavkaMereni.GetUdaEntriesPrefix() + "akreditovana_zkouska",
                                akreditovana_zkouska);
                        }

                        int podminkyMereni = Datastore.GetRelation(row, "podminky_mereni");
                        int vzorek = Datastore.GetRelation(row, "vzorek");
                        objednavkaMereni.DataContainer.SetRelation(objednavkaMereni.Entries, rowNumber, objednavkaMereni.GetUdaEntriesPrefix() + "podminky_mereni",
                            podminkyMereni);
                        objednavkaMereni.DataContainer.SetRelation(objednavkaMereni.Entries, rowNumber, objednavkaMereni.GetUdaEntriesPrefix() + "vzorek",
                            vzorek);

                        int vysledekZkouskyKopirovat = Datastore.GetRelation(row, "vysledek_zkousky");
                        // Only rows whose test line carries a test result get a copy. The entry is
                        // linked to the number returned for this sample and these conditions.
                        if (vysledekZkouskyKopirovat > 0)
                        {
                            int duplikat = VysledekZkouskyInst.DuplicateVysledekZkousky(vysledekZkouskyKopirovat, vzorek, podminkyMereni);
                            objednavkaMereni.DataContainer.SetRelation(objednavkaMereni.Entries, rowNumber, objednavkaMereni.GetUdaEntriesPrefix() + "vysledek_zkousky",
                                duplikat);
                        }
                    }

                    // The back link is saved with the order. The class-213 branch of GetData looks
                    // up this same relation and refuses to create a second order for that
                    // document.
                    objednavkaMereni.MasterRelations.AddRelation(25093, doklad);
                    objednavkaMereni.Update();
                    objednavkaMereni.MessageInfoWithContext("Založena nová dodavatelská objednávka.");
                    result.Add(objednavkaMereni.RecordNumber);
                }
            }

            // Samples are updated after all orders exist and within the same transaction, so a
            // failure here also leaves the orders uncommitted.
            var vzorky = data.AsEnumerable().Select(row => Datastore.GetRelation(row, "vzorek")).Distinct();
            using (var vzorek = NrsInstance.GetInstance(22546))
            {
                foreach (var vz in vzorky)
                {
                    vzorek.Retrieve(vz);
                    vzorek.DataContainer.SetItem(vzorek.Master, 0, "stav", "O");
                    vzorek.Update();
                }
            }

            return result;
        }

        protected Datastore GetData(int doklad)
        {
            // The parameter object is interpolated into the SQL text and the same object is passed
            // in parameters to RetrieveDatastore, so the two must stay together.
            DbParameter docNumberParam = doklad.ToDbParameter("Doklad");
            var parameters = new List<DbParameter>() { docNumberParam };

            string sql;
            // Only classes 213 and 1188 are handled; any other class throws
            // NotImplementedException.
            switch(ClassNumber)
            {
                case 213:
                    int[] ridgs;
                    SqlSelect.GetRecordsForRelation(25093, doklad, RelationSide.Child, out ridgs);
                    // A document that is already the child side of relation 25093 already has a
                    // measurement order, so it is rejected before any data is read.
                    if (ridgs.Any())
                    {
                        Message.Error("Pro doklad '%0' již byla založena objednávka měření.", SqlSelect.GetReference(doklad, 213));
                    }

                    // One row for each line of the defined test attached to each document item
                    // that has a sample. The zdroj column picks a stock card whose zkouska, norma
                    // and provedeni_mereni match the line, where a null value on the line matches
                    // any card. zdroj_pocet counts all such cards, so requiring exactly one match
                    // below makes the TOP 1 pick unambiguous.
                    sql = $@"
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
	                        udaskp.vzorek AS vzorek,
                            dzp.vysledek_zkousky AS vysledek_zkousky,

	                        dzh_subj.reference_subjektu AS dzh_refer,
	                        dzp.cislo_radky AS dzp_cislo_radky
                        FROM lcs.sk_hlavicka skh
	                        JOIN lcs.sk_polozka skp ON skp.cislo_subjektu = skh.cislo_subjektu
	                        JOIN lcs.uda_sk_polozka udaskp ON udaskp.cislo_subjektu = skp.cislo_subjektu
		                        AND udaskp.cislo_objektu = skp.cislo_objektu
	                        JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = skp.zdroj
	                        JOIN lcs.uda_kmenova_karta_skladu udakks ON udakks.cislo_subjektu = kks.cislo_subjektu

	                        JOIN lcs.definovana_zkouska_22_hlavicka dzh ON dzh.cislo_subjektu = udaskp.definovana_zkouska
                            JOIN lcs.subjekty dzh_subj ON dzh_subj.cislo_subjektu = dzh.cislo_subjektu
	                        JOIN lcs.definovana_zkouska_22_polozka dzp ON dzp.cislo_subjektu = dzh.cislo_subjektu
                        WHERE skh.cislo_subjektu = {docNumberParam} AND udaskp.vzorek IS NOT NULL
                        ORDER BY skp.cislo_radky ASC";
                    break;
                case 1188:
                    // The ordering folder parameter drives the NOT EXISTS filter: samples already
                    // on an item of a document in that folder are excluded, so running again only
                    // handles new samples.
                    DbParameter poradacParam = Param_Poradac.ToDbParameter("Poradac");
                    parameters.Add(poradacParam);

                    // By default the test lines come from the definition named in the production
                    // order's UDA column definovana_zkouska.
                    int masterClass = DefinovanaZkouskaInst.CisloTridy;
                    string definovanaZkouskaColumn = "udapo.definovana_zkouska";
                    if(IsRychleUvolneni)
                    {
                        int definovanaZkouskaVzor = UserData.GetInt32(UserDataKeys.DefinovanaZkouskaVzor, 0); //Hledaný vzorek
                        if(definovanaZkouskaVzor > 0)
                        {
                            masterClass = DefinovanaZkouskaVzorInst.CisloTridy;
                            DbParameter definovanaZkouskaVzorParam = definovanaZkouskaVzor.ToDbParameter(UserDataKeys.DefinovanaZkouskaVzor);
                            // The join column is replaced by the parameter placeholder, so every
                            // sample is joined to the one template record, read through the
                            // template class's own master and entries tables.
                            definovanaZkouskaColumn = $"{definovanaZkouskaVzorParam}";
                            parameters.Add(definovanaZkouskaVzorParam);
                        }
                    }

                    // One row for each sample of the production order combined with each line of
                    // the chosen test definition, with zdroj and zdroj_pocet computed as in the
                    // class-213 query.
                    sql = $@"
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
	                        v.cislo_subjektu AS vzorek,
                            dzp.vysledek_zkousky AS vysledek_zkousky,

	                        dzh_subj.reference_subjektu AS dzh_refer,
	                        dzp.cislo_radky AS dzp_cislo_radky
                        FROM lcs.product_order po
                            JOIN lcs.uda_product_order udapo ON udapo.cislo_subjektu = po.cislo_subjektu
	                        JOIN lcs.constr_element ce ON ce.cislo_subjektu = po.constr_element
	                        JOIN lcs.uda_kmenova_karta_skladu udakks ON udakks.cislo_subjektu = ce.source
	                        JOIN lcs.vzorek_22 v ON v.vyrobni_prikaz = po.cislo_subjektu

	                        JOIN {Classes.GetInfo(masterClass).MasterTable} dzh ON dzh.cislo_subjektu = {definovanaZkouskaColumn}
                            JOIN lcs.subjekty dzh_subj ON dzh_subj.cislo_subjektu = dzh.cislo_subjektu
	                        JOIN {Classes.GetInfo(masterClass).EntriesTable} dzp ON dzp.cislo_subjektu = dzh.cislo_subjektu
                        WHERE po.cislo_subjektu = {docNumberParam}
                            AND NOT EXISTS
                                (SELECT
                                    1
                                FROM lcs.sk_hlavicka dod_obj_mereni_hlav
                                    JOIN lcs.sk_polozka dod_obj_mereni_pol ON dod_obj_mereni_pol.cislo_subjektu = dod_obj_mereni_hlav.cislo_subjektu
                                    JOIN lcs.uda_sk_polozka uda_dod_obj_mereni_pol ON uda_dod_obj_mereni_pol.cislo_subjektu = dod_obj_mereni_pol.cislo_subjektu
                                        AND uda_dod_obj_mereni_pol.cislo_objektu = dod_obj_mereni_pol.cislo_objektu
                                WHERE dod_obj_mereni_hlav.cislo_poradace = {poradacParam}
                                    AND uda_dod_obj_mereni_pol.vzorek = v.cislo_subjektu)"; //stačí porovnat pouze cisla_subjektu
                    break;
                default:
                    throw new NotImplementedException($"Zpracování pro třídu {Classes.GetName(ClassNumber)} není implementováno.");
            }

            var data = SqlSelect.RetrieveDatastore(sql, parameters);

            // This also happens when every sample is already ordered in this folder or no item
            // carries a sample, and Message.Error ends the record.
            if (data.RowCount() == 0)
            {
                Message.Error("Pro záznam '%0' nebyly dohledány žádná data ke zpracování.", SqlSelect.GetReference(doklad));
            }

            // Pokud pro danou definici zkoušky nebyla nalezena právě 1 kmenová karta, zobrazí se chyba
            var atLeastOneDataRowWithProblem = data.AsEnumerable().Where(x => Datastore.GetItem<int>(x, "zdroj_pocet") != 1);

            if (atLeastOneDataRowWithProblem.Any())
            {
                // Several samples can share one test line, so the messages are made distinct by
                // test reference and line number before each is shown. Message.Error below then
                // stops the record.
                atLeastOneDataRowWithProblem.Select(x => "'" + Datastore.GetItem<string>(x, "dzh_refer") + "', řádek " + Datastore.GetItem<string>(x, "dzp_cislo_radky"))
                    .Distinct()
                    .ToList()
                    .ForEach(definceZkouskyInfo =>
                    {
                        Srv.Globals.ErrorMessageWithoutException("Pro definci zkoušky %0 nebyla dohledána právě jedna kmenové karta.",
                                                            definceZkouskyInfo);
                    });

                Message.Error("Pro záznam '%0' došlo k chybě při dohledání kmenových karet.",
                    SqlSelect.GetReference(doklad));
            }

            return data;
        }
    }
}

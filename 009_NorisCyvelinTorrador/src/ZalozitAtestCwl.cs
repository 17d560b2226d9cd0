/*
 * Creates atest records for the command's master record, one for each combination of catalogue
 * number and batch in the parameter rows, and then relinks the master record to every matching
 * atest. LoadParams runs from Init and queries the candidate measured properties for each
 * parameter row. A row with a single candidate is filled in automatically, and a row with several
 * is recorded in RadekMereneVlastnostiDict, which RelationFill uses to restrict the lookup.
 * RelationChangedAfter copies the chosen measurement's values into the row, and CheckParams blocks
 * rows still missing a required choice. ZalozitAtest then builds the records and rewrites the
 * relation from GetAtesty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Noris.Srv;
using Noris.Repo;
using Noris.Cyvelin.Srv.Extensions;
using Noris.Cyvelin.Srv;

namespace Noris.Cyvelin.Torrador
{
    public class ZalozitAtestCwl : NrsCowley
    {
        /// <summary>
        /// Maps a parameter row index to its candidate measured-property record numbers. Only rows
        /// with two or more candidates get an entry, and the map is cleared and rebuilt on every
        /// LoadParams call.
        /// </summary>
        private Dictionary<int, IEnumerable<int>> RadekMereneVlastnostiDict
        {
            get;
            set;
        } = new Dictionary<int, IEnumerable<int>>();

        /// <summary>
        /// Atributy
        /// </summary>
        public class Attributes
        {
            public const string MaterialovyListPolozka = "materialovy_list_polozka";
            public const string MaterialovyListCisloRadky = "materialovy_list_cislo_radky";
            public const string VysledekMereni = "vysledek_mereni";
            public const string MerenaVlastnostPocet = "merena_vlastnost_pocet";
        }

        public class StaticRelations
        {
            public const string KatalogoveCislo = "katalogove_cislo";
            public const string Sarze = "sarze";
            public const string MaterialovyList = "materialovy_list";
            public const string VlastnostZkousky = "vlastnost_zkousky";
            public const string MerenaVlastnost = "merena_vlastnost";
            public const string VyslednaHodnota = "vysledna_hodnota";
        }

        protected override void Init(InitEventArgs e)
        {
            Noris.Cyvelin.Srv.Globals.CheckRunable(this, true);
            this.LoadParams();
            this.UseProgress = true;
        }

        private void LoadParams()
        {
            // When no rows are stored and no matching atest exists either, the command stops with
            // an error, because there is nothing to create or link.
            this.Params.Retrieve(this.MasterRecordNumber);
            if (this.Params.RowCount() == 0)
            {
                var atesty = GetAtesty();

                //pokud žádný atest, tak není co vyřešit
                if (!atesty.Any())
                {
                    Noris.Srv.Message.Error("Pro objednávku není potřeba založit / navázat Atest.");
                }
            }
            // Both parameters are created once and reused for every row's query; only their values
            // change.
            var parVlastnostZkousky = 0.ToDbParameter("VlastnostZkousky");
            var parSarze = 0.ToDbParameter("Sarze");
            // Returns the highest measured-property id for each distinct pair of measured result
            // and result value, for the row's batch and test property, counting only results that
            // have a measurement date. For example, three measurements with results 5.0, 5.0 and
            // 6.1 give two candidates.
            var irq = $@"
                SELECT
	                MAX(merena_vlastnost.cislo_nonsubjektu) AS merena_vlastnost
                FROM lcs.wms_zasilka_22 wms_zasilka
	                JOIN lcs.vztahysubjektu vs_vzorek ON vs_vzorek.cislo_vztahu IN ({24883}, {25098})
		                AND vs_vzorek.cislo_vztaz_subjektu = wms_zasilka.cislo_subjektu
	                JOIN lcs.vysledek_zkousky_22 vysledek_zkousky ON vysledek_zkousky.vzorek = vs_vzorek.cislo_subjektu
	                JOIN lcs.merena_vlastnost_22 merena_vlastnost ON merena_vlastnost.vysledek_zkousky = vysledek_zkousky.cislo_nonsubjektu
		                AND merena_vlastnost.vlastnost_zkousky = {parVlastnostZkousky}
	                LEFT OUTER JOIN lcs.subjekty vysledna_hodnota_subj ON vysledna_hodnota_subj.cislo_subjektu = merena_vlastnost.vysledna_hodnota
                WHERE wms_zasilka.sarze = {parSarze}
	                AND vysledek_zkousky.datum_mereni IS NOT NULL
                GROUP BY merena_vlastnost.vysledek_mereni, merena_vlastnost.vysledna_hodnota";
            this.RadekMereneVlastnostiDict.Clear();
            // Unprotects the whole column first, so that each row below is protected only when it
            // has zero or one candidate.
            this.Params.Form.ColumnStaticRelationProtect("merena_vlastnost", false);
            for (var i = 0; i < this.Params.RowCount(); i++)
            {
                parSarze.Value = this.Params.GetRelation(i, "sarze");
                parVlastnostZkousky.Value = this.Params.GetRelation(i, "vlastnost_zkousky");
                var mvary = SqlSelect.GetValues<int>(irq, new[] { parVlastnostZkousky, parSarze });

                // Stored in the row so CheckParams can tell which rows require a user choice.
                this.Params.SetItem(i, "merena_vlastnost_pocet", mvary.Count);
                switch (mvary.Count)
                {
                    case 0:
                        this.Params.Form.CellStaticRelationProtect(i, "merena_vlastnost", true);
                        break;
                    case 1:
                        this.Params.Form.CellStaticRelationProtect(i, "merena_vlastnost", true);
                        // With exactly one candidate, the value is filled in and the cell locked,
                        // leaving nothing for the user to pick.
                        this.DataContainer.SetRelation(this.Params, i, "merena_vlastnost", mvary.First());
                        break;
                    default:

                        // Two or more candidates leave the cell editable and store the list for
                        // RelationFill.
                        RadekMereneVlastnostiDict.Add(i, mvary);
                        break;
                }
            }

            if (!this.RadekMereneVlastnostiDict.Any())
            {
                // When no row needs a choice, the parameters are marked as already valid.
                this.ParamsOK = true;
            }
        }

        protected override void RelationData(RelationDataEventArgs e)
        {
            switch (e.RelationColumnName)
            {
                case "katalogove_cislo":
                    e.ClassNumber = 392;
                    break;
                case "sarze":
                    e.ClassNumber = 161;
                    break;
                case "vlastnost_zkousky":
                    e.ClassNumber = 22646;
                    break;
                case "merena_vlastnost":
                    e.ClassNumber = 22673;
                    break;
                case "vysledna_hodnota":
                    e.ClassNumber = 22664;
                    break;
            }
        }

        protected override void RelationFill(RelationFillEventArgs e)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case "merena_vlastnost":
                    var class_merena_vlastnost = Repo.Classes.GetInfo(22673);
                    var sql_merena_vlastnost = class_merena_vlastnost.MasterTable + ".cislo_nonsubjektu";
                    // Restricts the lookup to this row's candidates as an IN list of ids. Only
                    // rows present in RadekMereneVlastnostiDict keep an editable cell.
                    e.Omd.BrowseData.BigFilter.AddFilterExpression(0, sql_merena_vlastnost, sql_merena_vlastnost + " in (" + string.Join(",", this.RadekMereneVlastnostiDict[e.ActualRow]) + ")");
                    break;
            }
        }

        protected override void RelationChangedAfter(RelationChangedEventArgs e)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case "merena_vlastnost":
                    var hodnotaMereni = 0;
                    decimal? zmereno = null;
                    // Outside insert mode, or when the selected record is not found, the row
                    // receives 0 and null, which clears any previously copied values.
                    if (e.InsertMode)
                    {
                        // Reads only the declared result and result-value attributes of the
                        // selected measured property.
                        var urow = Noris.Srv.SqlSelect.GetAttributes(22673, e.NewValue, $"{Attributes.VysledekMereni},{StaticRelations.VyslednaHodnota}", Noris.Repo.Classes.AttributeTypes.DeclaredOnly);
                        if (urow != null)
                        {
                            hodnotaMereni = urow.GetRelation(StaticRelations.VyslednaHodnota);
                            zmereno = urow.GetItem<decimal?>(Attributes.VysledekMereni);
                        }
                    }
                    DataContainer.SetRelation(e.ActualDs, e.ActualRow, StaticRelations.VyslednaHodnota, hodnotaMereni);
                    DataContainer.SetItem(e.ActualDs, e.ActualRow, Attributes.VysledekMereni, zmereno);

                    break;
            }
        }

        protected override void CheckParams(CheckParamsEventArgs e)
        {
            if (this.ConfigMode)
            {
                return;
            }

            // A row fails when its measured property is empty but LoadParams found more than one
            // candidate. Rows with zero candidates may stay empty.
            if (this.Params.AsEnumerable().Where(row => Datastore.IsNull(row, StaticRelations.MerenaVlastnost) && row.GetItem<int>(Attributes.MerenaVlastnostPocet, 0) > 1).Any())
            {
                Message.Error("U některých řádků není vybrána měřená vlastnost.");
                return;
            }
        }

        /// <summary>
        /// Založení atestu
        /// </summary>
        public void ZalozitAtest()
        {
            // Groups rows by the (katalogove_cislo, sarze) pair. Each group becomes one atest
            // record with one entry per row.
            var params_groups = this.Params.AsEnumerable().GroupBy(row => (katalogove_cislo: row.GetRelation(StaticRelations.KatalogoveCislo), 
                sarze: row.GetRelation(StaticRelations.Sarze)));
            this.Progress.Init("Založení atestů", 0, params_groups.Count());
            foreach (var group in params_groups)
            {
                try
                {
                    // Each group runs in its own transaction, so a failing group does not undo the
                    // others.
                    DbTransaction.Current.Begin();
                    this.ResultSet.AddRange(this.ZalozitAtestOne(group));
                    DbTransaction.Current.SetComplete();
                }
                catch (NrsException e)
                {
                    // Reports the failing group by its references and the error text without
                    // throwing, so the loop continues. Inside a nested transaction the exception
                    // is still rethrown.
                    Noris.Cyvelin.Srv.Globals.ErrorMessageWithoutException("Při zpracování katalogového čísla '%0' a šarže '%1' došlo k chybě: %2",
                        new object[] { SqlSelect.GetReference(group.Key.katalogove_cislo), SqlSelect.GetReference(group.Key.sarze), e.Message });
                    if (DbTransaction.IsTransaction && DbTransaction.Current.IsNested)
                    {
                        throw;
                    }
                }
                finally
                {
                    // End is called only while a transaction is active.
                    if (DbTransaction.IsTransaction)
                        DbTransaction.Current.End();
                    this.Progress.DoProgressRelative(1);
                }
            }

            // Queried after the loop, so the relation is built from the state left by all the
            // committed groups.
            var atesty = GetAtesty();

            using (var nrsInstance = NrsInstance.GetInstance(this.ClassNumber))
            {
                nrsInstance.Retrieve(this.MasterRecordNumber);
                // Existing right-side links of relation 25082 are deleted before the current set
                // is added, so the relation ends up holding exactly the ids that GetAtesty
                // returned.
                nrsInstance.MasterRelations.DeleteRelations(25082, RelationSide.Right);
                nrsInstance.DataContainer.AddDynamicRelations(25082, atesty, RelationSide.Right);
                nrsInstance.Update();
            }
        }

        private NrsArray<int> ZalozitAtestOne(IGrouping<(int katalogove_cislo, int sarze),DataRow> group)
        {
            var result = new NrsArray<int>();
            using (var instance = NrsInstance.GetInstance(22689, 
                Noris.Repo.Classes.GetClassFirstFolder(22689)))
            {
                // Starts a new record whose header carries the group's catalogue number and batch.
                instance.Reset();
                instance.DataContainer.SetRelation(instance.Master, 0, "katalogove_cislo", group.Key.katalogove_cislo);
                instance.DataContainer.SetRelation(instance.Master, 0, "sarze", group.Key.sarze);
                // Entries are added in ascending materialovy_list_cislo_radky order, regardless of
                // the parameter row order.
                foreach (var row in group.OrderBy(x => x.GetItem<int>(ZalozitAtestCwl.Attributes.MaterialovyListCisloRadky)))
                {
                    var i = instance.NewEntry();
                    instance.DataContainer.SetRelation(instance.Entries, i, "materialovy_list", 
                        row.GetRelation(ZalozitAtestCwl.StaticRelations.MaterialovyList));
                    instance.DataContainer.SetItem(instance.Entries, i, "materialovy_list_polozka", 
                        row.GetItem<int>(ZalozitAtestCwl.Attributes.MaterialovyListPolozka));
                    instance.DataContainer.SetRelation(instance.Entries, i, "vlastnost_zkousky", 
                        row.GetRelation(ZalozitAtestCwl.StaticRelations.VlastnostZkousky));
                    // The chosen result value and the measured result are each written twice, into
                    // the plain field and its _atest counterpart, so both start out equal.
                    instance.DataContainer.SetRelation(instance.Entries, i, "hodnota_mereni", 
                        row.GetRelation(ZalozitAtestCwl.StaticRelations.VyslednaHodnota));
                    instance.DataContainer.SetRelation(instance.Entries, i, "hodnota_mereni_atest", 
                        row.GetRelation(ZalozitAtestCwl.StaticRelations.VyslednaHodnota));
                    instance.DataContainer.SetItem(instance.Entries, i, "zmereno", 
                        row.GetItem<decimal?>(ZalozitAtestCwl.Attributes.VysledekMereni));
                    instance.DataContainer.SetItem(instance.Entries, i, "zmereno_atest", 
                        row.GetItem<decimal?>(ZalozitAtestCwl.Attributes.VysledekMereni));
                }

                instance.Update();
                instance.MessageInfoWithContext("Založen atest '%0'.", new object[] { instance.Reference });
                result.Add(instance.RecordNumber);
            }
            // Holds only the single record number saved above.
            return result;
        }

        private Int32Array GetAtesty()
        {
            // Binds the master record number as the order parameter of the query.
            var parZakaznickaObj = this.MasterRecordNumber.ToDbParameter("ZakaznickaObjednavka");

            // Selects distinct header subjects whose catalogue number and batch match a line of
            // the master record, comparing the batch with the line's vyrobni_cislo. Lines missing
            // either value are skipped.
            var irq = $@"
                SELECT DISTINCT
	                atest_rem_hlav.cislo_subjektu
                FROM lcs.sk_polozka zak_obj_pol
	                JOIN lcs.atest_rem_22_hlavicka atest_rem_hlav ON atest_rem_hlav.katalogove_cislo = zak_obj_pol.katalogove_cislo
		                AND atest_rem_hlav.sarze = zak_obj_pol.vyrobni_cislo
                WHERE zak_obj_pol.cislo_subjektu = {parZakaznickaObj}
	                AND zak_obj_pol.katalogove_cislo IS NOT NULL
	                AND zak_obj_pol.vyrobni_cislo IS NOT NULL";

            SqlSelect.GetInt32Array(irq, new[] { parZakaznickaObj }, out Int32Array atesty_co_uz_jsou);
            return atesty_co_uz_jsou;
        }
    }
}

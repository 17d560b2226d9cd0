/*
 * Builds one transport record from all selected warehouse documents. It gets a CisloPrepravyInst
 * through NrsInstance.GetInstance(22219, 22069) and sets its type for source classes 802, 825 and
 * 211. It then loops over every selected record: it adds up item weight, reads the ordering
 * organisation and requires exactly one folder for it through relation 10708, and links the record
 * through a relation chosen by class. The running weight total, the first address found, the first
 * folder and the latest planned date are kept across the loop. The address and date are written to
 * the master row after the loop, followed by Update and adding the new record number to ResultSet.
 */
using System;
using Noris.Cyvelin.Srv;
using static Noris.Repo.Classes;
using Noris.Srv;

namespace Noris.Cyvelin.Honeywell
{
    /// <summary>
    /// EX_GAT_HONEYWELL_PRT1 - Globalni akce v entite: Příjemky skladu (HR=203) | Generování přepravy dle položek
    /// EX_GAT_HONEYWELL_PRT - Globalni akce v entite: Příjemky skladu (HR=203) | Generování přepravy
    /// EX_GAT_HONEYWELL_PVM - Globalni akce v entite: Vydání z vnitřní skladu (HR=825) | Generování přepravy
    /// EX_PRT1 - Globalni akce v entite: Výdejky skladu (HR=213) | Generování přepravy dle položek
    /// EX_PRT - Globalni akce v entite: Výdejky skladu (HR=213) | Generování přepravy
    /// </summary>
    public class GenerovaniPrepravyCwl : NrsCowley
    {
        #region override
        /// <summary>
        /// Inicializace akce
        /// </summary>
        /// <param name="e"></param>
        protected override void Init(NrsCowley.InitEventArgs e)
        {
            Srv.Globals.CheckRunable(this, false);

            this.Progress.Init(0, this.RecordNumbers.Length);
        }
        #endregion

        public void generovani_prepravy()
        {
            // When true, folder mismatches raise warnings instead of errors. It is set only for
            // classes 825 and 211.
            bool ignoreErrors = false;
            // adresa_p and folder keep the first nonzero value found across the loop.
            // objednavatel_p is re-read for each record.
            int adresa_p = 0, objednavatel_p = 0, folder = 0;
            string error_empty, error_part;
            // hmotnost is the total over all records processed so far. hmotnost_pole holds the
            // weight of the current record only.
            decimal hmotnost = 0M, hmotnost_pole = 0M;

            string error_total;
            // The using block disposes the instance when the method leaves, also when it leaves
            // through an exception.
            using (CisloPrepravyInst zadost = (CisloPrepravyInst)NrsInstance.GetInstance(22219, 22069))
            {
                // Reset is called before any item or relation is set, so every later SetItem and
                // AddRelation call targets the record being built here.
                zadost.Reset();
                // Each class gets three message keys. error_total is used when no ordering
                // organisation is found, error_part when relation 10708 does not return exactly
                // one folder, and error_empty when a later record's folder differs from the first
                // one.
                switch (this.ClassNumber)
                {
                    case 802://Výdej skladu EX
                        error_total = "GatHoney000089";
                        error_part = "GatHoney000090";
                        error_empty = "GatHoney000091";
                        zadost.DataContainer.SetItem(zadost.Master, 0, "typ", "1"/*Vydání*/);
                        break;
                    case 825: // Vydání z vnitřní skladu
                        error_total = "GatHoney000092";
                        error_part = "GatHoney000093";
                        error_empty = "GatHoney000094";
                        zadost.DataContainer.SetItem(zadost.Master, 0, "typ", "2"/*Přesun*/);
                        ignoreErrors = true;
                        break;
                    // Covers every class not listed above. Only 211 also sets type "0" and relaxes
                    // errors, so for example 213 and 214 leave the type unset and keep errors
                    // strict.
                    default: //Příjemka skladu IM
                        error_total = "GatHoney000095";
                        error_part = "GatHoney000096";
                        error_empty = "GatHoney000097";
                        if (this.ClassNumber == 211/*Výdejka skladu IM*/)
                        {
                            zadost.DataContainer.SetItem(zadost.Master, 0, "typ", "0"/*Příjem*/);
                            ignoreErrors = true;
                        }
                        break;
                }

                // Starts at GetDate and only ever moves later. For example, planned dates two and
                // five days ahead end as the five-day date, and a past planned date never lowers
                // it.
                DateTime svozDate = Noris.LCS.Base.Globals.GetDate();
                foreach (int subjekt in this.RecordNumbers)
                {
                    // Get count of weight
                    if (this.ClassNumber == 825) // Vydání z vnitřní skladu
                    {
                        // Only items with typ '1' count here. For example, rows 3 × 2.5 and 1 × 4
                        // sum to 11.5, and 0M is the default when the query yields no value.
                        string sql_subjekt = @"SELECT sum(sp.pocet * kks.hmotnost) FROM lcs.vnitro_sk_polozka sp JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu=sp.zdroj WHERE typ = '1' AND sp.cislo_subjektu=" + Format.ToSql(subjekt);
                        hmotnost_pole = SqlSelect.GetDecimal(sql_subjekt, 0M);
                        // For internal issues the ordering party is read from attribute prijemce;
                        // other classes use organizace.
                        objednavatel_p = SqlSelect.GetAttributeInt32(this.ClassNumber, subjekt, "prijemce", false, 0);

                        // The address query runs only until a nonzero result is found, so the
                        // first record whose warehouse has a relation 10820 decides the address
                        // for the whole transport.
                        if (adresa_p == 0)
                        {
                            adresa_p = SqlSelect.GetInt32("select top 1 v.cislo_subjektu from lcs.vnitro_sk_hlavicka sh join lcs.vztahysubjektu v on v.cislo_vztahu = 10820 and sh.sklad = v.cislo_vztaz_subjektu where sh.cislo_subjektu =" + Format.ToSql(subjekt), 0);
                        }
                    }
                    else
                    {
                        // Same weight sum as above but over lcs.sk_polozka, with no typ filter.
                        string sql_subjekt = @"SELECT sum(sp.pocet * kks.hmotnost) FROM lcs.sk_polozka sp JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu=sp.zdroj WHERE sp.cislo_subjektu=" + Format.ToSql(subjekt);
                        hmotnost_pole = SqlSelect.GetDecimal(sql_subjekt, 0M);
                        objednavatel_p = SqlSelect.GetAttributeInt32(this.ClassNumber, subjekt, "organizace", false, 0);

                        if (adresa_p == 0)
                        {
                            adresa_p = SqlSelect.GetInt32("select top 1 v.cislo_subjektu from lcs.sk_hlavicka sh join lcs.vztahysubjektu v on v.cislo_vztahu = 10820 and sh.sklad = v.cislo_vztaz_subjektu where sh.cislo_subjektu =" + Format.ToSql(subjekt), 0);
                        }
                    }
                    hmotnost += hmotnost_pole;

                    // A zero organisation means the attribute was empty or missing on this record.
                    if (objednavatel_p == 0) Message.Error(error_total);
                    int retrieve = SqlSelect.GetRecordsForRelation(10708, objednavatel_p, RelationSide.B, out Int32Array folders ); //vztah = 10708 (Objedn.=Organizace příjemky=Organizace výdejky)
                    // Any count other than one, including zero, raises error_part, or a warning
                    // when ignoreErrors is set.
                    if (retrieve != 1) { if (ignoreErrors) Message.Warning(error_part); else Message.Error(error_part); }

                    // The first folder found is linked through relation 22292 just once. Each
                    // later record must resolve to that same first folder or error_empty is
                    // raised.
                    if (folders.Count > 0)
                    {
                        if (folder == 0) { folder = folders[0]; zadost.MasterRelations.AddRelation(22292, folder, RelationSide.B); }
                        if (folder != folders[0]) { if (ignoreErrors) Message.Warning(error_empty); else Message.Error(error_empty); }
                    }
                    DateTime? datum_plan = SqlSelect.GetAttribute<DateTime?>(this.ClassNumber, subjekt, "datum_plan", AttributeTypes.Database);
                    if (datum_plan.HasValue && datum_plan > svozDate) svozDate = datum_plan.Value;

                    // Class 212 and any unlisted class keep relation 0 and an empty sError, so no
                    // link is added and the weight text gets no prefix.
                    int relation = 0;
                    string sError = string.Empty;
                    switch (this.ClassNumber)
                    {
                        case 802: // Výdej skylu EX
                            relation = 22274;
                            sError = "GatHoney000098";
                            break;
                        case 825: // Vydání z vnitřní skladu
                            relation = 22628;
                            sError = "GatHoney000099";
                            break;
                        case 213: // Výdejka skladu IM/EX
                            relation = 22627;
                            sError = "GatHoney000100";
                            break;
                        case 211: // Příjemka skladu IM                    
                            relation = 22626;
                            sError = "GatHoney000101";
                            break;
                        case 214: // Příjemka skladu EX
                            relation = 22625;
                            sError = "GatHoney000102";
                            break;
                        case 212:
                            break;
                    }

                    if (relation != 0) zadost.MasterRelations.AddRelation(relation, subjekt, RelationSide.B);
                    // Rewritten on every pass with the running total, so after the loop it shows
                    // the grand total. For example, 11.46 is formatted as "11.5 kg" after the
                    // message text.
                    zadost.Master.SetItem<string>(0, "hmotnost", Message.GetMessage(sError) + hmotnost.ToString("0.0") + " kg");
                }

                // The address relation is added only when some record produced one.
                if (adresa_p > 0) zadost.MasterRelations.AddRelation(22269, adresa_p, RelationSide.B);
                zadost.Master.SetItem<DateTime>(0, "plan_dodavka", svozDate);
                // Update runs only after all records have been linked and the totals set. Its
                // record number is then returned through ResultSet.
                zadost.Update();
                this.ResultSet.Add(zadost.RecordNumber);
            }
        }

    }
}

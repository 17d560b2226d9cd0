/*
 * Recomputes production bonuses for one period and department and turns them into records of this
 * function's class, which live in lcs.work_evidence. VypocetBonusuVyroba runs everything in one
 * transaction. SmazaniDat removes the previous bonus rows and the flagged records; then the stored
 * procedure lcs.nsp_22_vypocet_bonusu_vyroba runs and UlozeniDat creates one record per matching
 * row and writes its number back. Optionally, function 4306 then generates class 1239 work
 * reports. SetParams proposes the period, and CheckParams requires all three parameters and asks
 * before a result that already exists is recomputed.
 */
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.Srv.Extensions;
using static Noris.Repo.Classes;

using Noris.Srv;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Noris.Cyvelin.Torrador
{
    public class VypocetBonusuVyrobaCwl : Noris.Srv.NrsCowley // Standardni trida je Noris.Srv.NrsCowley
    {
        /// <summary>
        /// Holds the computed rows, keyed by obdobi and utvar; evidence_cinnosti links a row to the
        /// record created from it.
        /// </summary>
        protected const string VyrobaBonusZamestnanecTabulka = "lcs.vyroba_bonus_zamestnanec_22";

        protected int Param_MzdovaSlozka
        {
            get => Params.GetRelation(0, "mzdova_slozka");
        }
        protected DateTime? Param_Obdobi
        {
            get => Params.GetItem<DateTime?>(0, "obdobi");
            set => Params.SetItem<DateTime?>(0, "obdobi", value);
        }
        protected int Param_Utvar
        {
            get => Params.GetRelation(0, "utvar");
        }
        /// <summary>
        /// Only "A" turns on work report generation; a missing or any other value leaves it off.
        /// </summary>
        protected bool Param_GenerovatPracovniVykaz
        {
            get => Params.GetItem<string>(0, "generovat_pracovni_vykaz", "N") == "A";
        }

        protected override void Init(NrsCowley.InitEventArgs e)
        {
            // Turns on the progress display that the steps of VypocetBonusuVyroba advance.
            UseProgress = true;
            Progress.Init();
        }

        protected override void SetParams(NrsCowley.SetParamsEventArgs e)
        {
            var dat = Noris.LCS.HumanResources.Globals.PaymentPeriod;
            // The proposed period is always the first day of the payment period's month; any day
            // in a month becomes day 1 of that month.
            Param_Obdobi = new DateTime(dat.Year, dat.Month, 1);
        }
        protected override void CheckParams(NrsCowley.CheckParamsEventArgs e)
        {
            if (ConfigMode)
            {

            }
            else
            {
                if (!(Param_MzdovaSlozka > 0))
                {
                    Message.Error("Parametr 'Mzdová složka' musí být vyplněn");
                }

                if (!Param_Obdobi.HasValue)
                {
                    Message.Error("Parametr 'Období' musí být vyplněn.");
                }

                if (!(Param_Utvar > 0))
                {
                    Message.Error("Parametr 'Útvar' musí být vyplněn.");
                }

                // Kontrola existence výpočtu
                var obdobiParam = Param_Obdobi.Value.ToDbParameter("Obdobi");
                var utvarParam = Param_Utvar.ToDbParameter("Utvar");

                // Checks whether any bonus row exists for the period and department. The parameter
                // objects are placed in the SQL text and also passed with the query, and the
                // default 0 means no row.
                string sql = $@"
                SELECT TOP 1
                    1
                FROM {VyrobaBonusZamestnanecTabulka}
                WHERE obdobi = {obdobiParam}
                    AND utvar = {utvarParam}";
                bool existujiBonusy = SqlSelect.GetValue<int>(sql, 0, obdobiParam, utvarParam) == 1;

                if (existujiBonusy)
                {
                    // The user is asked only when results already exist. An answer of 1 stops the
                    // process; any other answer lets the run continue and replace the earlier
                    // result.
                    int odp = ModalWindows.YesNo(0, "Bonus již byl vypočítán pro zadané období a útvar, chcete pokračovat?");

                    if (odp == 1)
                    {
                        Message.StopProcess();
                    }
                }
            }
        }

        public void VypocetBonusuVyroba()
        {
            // One progress step per phase (delete, compute, save), plus one for work reports,
            // giving 3 or 4.
            int stepCount = Param_GenerovatPracovniVykaz ? 4 : 3;
            Progress.Init(0, stepCount);

            try
            {
                DbTransaction.Current.Begin();

                Progress.DoProgressRelative(1, "Mazání předchozího výpočtu");
                // Deleting first matters because UlozeniDat picks only rows without
                // evidence_cinnosti, and after this delete any such rows for this period and
                // department were written later in the run.
                SmazaniDat();

                Progress.DoProgressRelative(1, "Výpočet bonusů");
                // The procedure receives the wage component, the period date without its time
                // part, and the department.
                Cyvelin.Srv.Globals.ExecuteNonQuerySqlProcedure("lcs.nsp_22_vypocet_bonusu_vyroba",
                new List<DbParameter>()
                {
                    Param_MzdovaSlozka.ToDbParameter("MzdovaSlozka"),
                    Param_Obdobi.Value.Date.ToDbParameter("Obdobi"),
                    Param_Utvar.ToDbParameter("Utvar")
                });

                Progress.DoProgressRelative(1, "Ukládání bonusů");
                UlozeniDat();

                if (Param_GenerovatPracovniVykaz)
                {
                    Progress.DoProgressRelative(1, "Generování pracovních výkazů");
                    KeyValueList kvl = new KeyValueList(false);
                    kvl.Add("mzd_obdobi", Param_Obdobi.Value.Date);
                    kvl.Add("utvar", Param_Utvar);
                    // Function 4306 runs in this folder with mzd_obdobi and utvar. The record
                    // numbers it returns become the result set as class 1239, the same class
                    // SmazaniDat deletes work reports from.
                    Int32Array pv = Noris.Cyvelin.Srv.Globals.RunFunction(4306, 0, FolderNumber, kvl, this);
                    if (pv.Any())
                    {
                        ResultSetClass = 1239;
                        ResultSet.AddRange(pv);
                    }
                }

                DbTransaction.Current.SetComplete();
            }
            catch (Exception)
            {
                // Every exception is rethrown; finally still ends the transaction, which has then
                // not been marked complete.
                throw;
            }
            finally
            {
                DbTransaction.Current.End();
            }
        }

        /// <summary>
        /// Smaže bonusy a pracovní výkazy z předchozího výpočtu.
        /// </summary>
        private void SmazaniDat()
        {
            var obdobiParam = Param_Obdobi.Value.ToDbParameter("Obdobi");
            var utvarParam = Param_Utvar.ToDbParameter("Utvar");

            // Removes the earlier computed rows for the period and department.
            string sql = $@"
                DELETE FROM {VyrobaBonusZamestnanecTabulka}
                WHERE obdobi = {obdobiParam}
                    AND utvar = {utvarParam}";
            // Smaže staré výpočty
            SqlSelect.ExecuteNonQuery(sql, obdobiParam, utvarParam);

            DbParameter anoParam = "A".ToDbParameter("Ano");

            // Wages of the flagged bonus records in work evidence are set to zero before they are deleted.
            sql = $@"
                UPDATE lcs.work_evidence
                    SET wage = 0
                WHERE period = {obdobiParam}
                    AND department = {utvarParam}
                    AND cislo_nonsubjektu IN (SELECT cislo_nonsubjektu FROM {Repo.Classes.GetInfo(ClassNumber).MasterTableUDA} WHERE vypocet_bonusu = {anoParam})";
            // Aktualizuje hodnoty bonusů v docházce
            SqlSelect.ExecuteNonQuery(sql, obdobiParam, utvarParam, anoParam);

            // Selects records of this class in the same period and department whose UDA flag
            // vypocet_bonusu is "A", such as those UlozeniDat creates; records without the flag
            // are left untouched.
            sql = $@"
                SELECT
                    we.cislo_nonsubjektu
                FROM lcs.work_evidence we
                    JOIN {Repo.Classes.GetInfo(ClassNumber).MasterTableUDA} udawe ON udawe.cislo_nonsubjektu = we.cislo_nonsubjektu
                WHERE we.period = {obdobiParam}
                    AND we.department = {utvarParam}
                    AND udawe.{"vypocet_bonusu"} = {anoParam}";
            // Najde evidence činností s výpočtem bonusů
            var vypocty = SqlSelect.GetValues<int>(sql, obdobiParam, utvarParam, anoParam);

            // Nastaví záznamům, které chceme smazat, jejich status na "Zadaný"
            foreach (int vypocetBonusuVyroba in vypocty)
            {
                // Nastaví status v DB na "Zadaný"
                SqlSelect.SetAttribute(ClassNumber, vypocetBonusuVyroba, "status", Noris.Repo.Classes.AttributeTypes.Attribute, "Z");
                // starší záznam smažeme
                NrsInstance.Delete(ClassNumber, vypocetBonusuVyroba);
            }

            // Smazání pracovních výkazů
            if (!Param_GenerovatPracovniVykaz)
            {
                // Work reports are deleted only when this run generates new ones; otherwise the
                // existing reports for the period and department are kept.
                return;
            }

            sql = $@"
                SELECT
                    cislo_subjektu
                FROM lcs.pracovni_vykaz_hlavicka
                WHERE mzd_obdobi = {obdobiParam}
                    AND utvar = {utvarParam}";
            // Deletes every class 1239 record whose header has this mzd_obdobi and utvar, the same
            // keys function 4306 receives.
            var workReports = SqlSelect.GetValues<int>(sql, obdobiParam, utvarParam);
            foreach (int pvId in workReports)
            {
                NrsInstance.Delete(1239, pvId);
            }
        }

        /// <summary>
        /// Uloží vypočtený bonus.
        /// </summary>
        private void UlozeniDat()
        {
            var obdobiParam = Param_Obdobi.Value.ToDbParameter("Obdobi");
            var utvarParam = Param_Utvar.ToDbParameter("Utvar");
            // Only rows of typ_bonusu "S" become records; other bonus types stay in the table
            // without a record.
            var typBonus = "S".ToDbParameter("ProdukceSpotreba");

            string sql = $@"
                SELECT
                    *
                FROM {VyrobaBonusZamestnanecTabulka}
                WHERE obdobi = {obdobiParam}
                    AND utvar = {utvarParam}
                    AND typ_bonusu = {typBonus}
                    AND evidence_cinnosti IS NULL";
            var vypoctyBonusu = SqlSelect.RetrieveDatastore(sql, obdobiParam, utvarParam, typBonus);
            // With no matching rows there is nothing to save.
            if (vypoctyBonusu.RowCount() == 0)
            {
                return;
            }

            // One instance in this function's own class and folder is reused for all rows.
            using (INrsInstance instPv = NrsInstance.GetInstance(ClassNumber, FolderNumber))
            {
                foreach (DataRow dr in vypoctyBonusu.Table.Rows)
                {
                    // Reset runs for each row, so each row becomes a separate record.
                    instPv.Reset();

                    instPv.DataContainer.SetRelation(instPv.Master, 0, "worker", dr.GetRelation("zamestnanec"));
                    instPv.DataContainer.SetRelation(instPv.Master, 0, "cost_range", dr.GetRelation("nakladovy_okruh"));
                    instPv.DataContainer.SetRelation(instPv.Master, 0, "department", dr.GetRelation("utvar"));
                    instPv.DataContainer.SetRelation(instPv.Master, 0, "wage_part", Param_MzdovaSlozka);

                    // The UDA flag vypocet_bonusu "A" marks the record so that the next run's
                    // SmazaniDat zeroes its wage and deletes it; datum fills both date_from and
                    // the UDA attendance date.
                    instPv.DataContainer.SetItem(instPv.Master, 0, instPv.GetUdaMasterPrefix() + "vypocet_bonusu", "A");
                    instPv.DataContainer.SetItem(instPv.Master, 0, "period", dr.GetItem<DateTime>("obdobi"));
                    instPv.DataContainer.SetItem(instPv.Master, 0, "date_from", dr.GetItem<DateTime>("datum"));
                    instPv.DataContainer.SetItem(instPv.Master, 0, instPv.GetUdaMasterPrefix() + "datum_dochazka", dr.GetItem<DateTime>("datum"));
                    instPv.DataContainer.SetItem(instPv.Master, 0, "wage", dr.GetItem<decimal>("bonus", 0m));
                    // Status "R" is set here; SmazaniDat switches it to "Z" before deleting such
                    // records.
                    instPv.DataContainer.SetItem(instPv.Master, 0, "status", "R");

                    instPv.Update();

                    // After Update the new record number is written into evidence_cinnosti of the
                    // source row. This links the two and keeps the row out of the IS NULL filter
                    // on any later call.
                    DbParameter idBonusValue = instPv.RecordNumber.ToDbParameter("EvidenceCinnosti");
                    int bonusZamestnanec = dr.GetRelation("cislo_nonsubjektu");
                    DbParameter idBonusBonus = bonusZamestnanec.ToDbParameter("VyrobaBonusyZamestnanec");

                    SqlSelect.ExecuteNonQuery($@"
                        UPDATE {VyrobaBonusZamestnanecTabulka}
                            SET evidence_cinnosti = {idBonusValue}
                        WHERE cislo_nonsubjektu = {idBonusBonus}", idBonusValue, idBonusBonus);
                }
            }
        }
    }
}

/*
 * Rebuilds the records selected by the query for the current payment period: those that hold
 * entries with both the original CMS and the reduction CMS. Init and CheckParams require the three
 * CMS parameters to differ. UpravaVypoctuMzdy then handles each record in its own transaction. It
 * computes the remaining hours and amount, deletes the record, and inserts or updates an
 * lcs.predzpracovani row with the new CMS. It then runs function 530 for the employee, removes the
 * original-CMS entries from the header found again for the period, and runs the "prepocet"
 * function on it. A failing record is rolled back and skipped unless the transaction is nested.
 */
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.Srv.Extensions;
using Noris.Repo;
using Noris.Srv;
using Noris.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Noris.Cyvelin.Torrador
{
    public class UpravaVypoctuMzdyCwl : NrsCowley
    {
        protected int Param_CmsPuvodni => this.Params.GetRelation(0, "cms_puvodni");
        protected int Param_CmsSnizeni => this.Params.GetRelation(0, "cms_snizeni");
        protected int Param_CmsNove => this.Params.GetRelation(0, "cms_nove");

        // Почва инициализация модуля до създаването на обекта и преди нанасяне на конфигурационните данни
        // NrsCowley v4-версия.
        protected override void Init(InitEventArgs e)
        {
            // Configuration mode skips both the confirmation question and progress setup.
            if (ConfigMode) return;

            // With no records selected, the whole period would be processed, so an interactive
            // user is asked first. An OkCancel result of 1 stops the process.
            if (RecordNumbers.Count == 0 && Interactive)
            {
                if (ModalWindows.OkCancel(0, Message.GetMessage("GatTorrador001")) == 1)
                    Message.StopProcess();
            }
            UseProgress = true;
        }
        // Непосредствен(o) предпоставен(o) услов(ия), на който (които) трябва да е отговорил потребителя при Ok за продължаване на
        // обработката.
        protected override void CheckParams(CheckParamsEventArgs e)
        {
            if (ConfigMode) return;

            Int32Array cmsy = new Int32Array(Param_CmsPuvodni, Param_CmsSnizeni, Param_CmsNove);
            // All three CMS values must differ; for 100, 100, 200, Distinct yields 2 and the check
            // fails.
            if (cmsy.Distinct().Count() != 3)
                Message.Error("GatTorrador002");
        }
        public void UpravaVypoctuMzdy()
        {
            DbParameter rok = new DbParameter("Rok", Noris.LCS.HumanResources.Globals.PaymentPeriod.Year);
            DbParameter mesic = new DbParameter("Mesic", Noris.LCS.HumanResources.Globals.PaymentPeriod.Month);
            DbParameter cmsPuvodni = new DbParameter("CmsPuvodni", Param_CmsPuvodni);
            DbParameter cmsSnizeni = new DbParameter("CmsSnizeni", Param_CmsSnizeni);
            List<DbParameter> prms = new List<DbParameter>() { rok, mesic, cmsPuvodni, cmsSnizeni };

            // Only headers in the period that contain both an original-CMS entry and a
            // reduction-CMS entry qualify.
            string cmd = $@"
                SELECT
	                h.cislo_subjektu
                FROM lcs.mzdy_hlavicka h
                WHERE h.rok = {rok} AND h.mesic = {mesic}
                    AND EXISTS (SELECT 1 FROM lcs.mzdy_polozka p WHERE p.cislo_subjektu = h.cislo_subjektu AND p.cms = {cmsPuvodni})
	                AND EXISTS (SELECT 1 FROM lcs.mzdy_polozka p WHERE p.cislo_subjektu = h.cislo_subjektu AND p.cms = {cmsSnizeni})";

            // When records are selected, the query is further limited to those record numbers.
            if (RecordNumbers.Count > 0)
            {
                DbParameter cislaSubjektu = new DbParameter("CislaSubjektu", RecordNumbers);
                cmd += $@"
                    AND h.cislo_subjektu IN ({cislaSubjektu})";
                prms.Add(cislaSubjektu);
            }

            SqlSelect.GetInt32Array(cmd, prms, out Int32Array rs);
            // An empty result produces an information message and stops the process.
            if (rs.Count == 0)
            {
                Message.Info("Nebyly dohledány žádné záznamy, které by bylo potřeba upravit.");
                Message.StopProcess();
            }

            Progress.Init(0, rs.Count);
            using (INrsInstance insPresentation = NrsInstance.GetInstance(this.ClassNumber))
            using (INrsInstance insNewVypocet = NrsInstance.GetInstance(483, Repo.Classes.GetClassFirstFolder(483)))
            {
                // zam, cms and the lookup command are created once. Their values are set again for
                // each record before the query runs.
                DbParameter zam = new DbParameter("Zamestnanec", 0);
                DbParameter cms = new DbParameter("Cms", 0);
                cmd = $@"
                    SELECT
	                    cislo_subjektu
                    FROM lcs.predzpracovani
                    WHERE rok = {rok} AND mesic = {mesic} AND zamestnanec = {zam} AND cms = {cms}";

                foreach (int crNumber in rs)
                {
                    try
                    {
                        DbTransaction.Current.Begin();
                        insPresentation.Retrieve(crNumber);

                        // FindRow returns a negative index when no entry matches, which is checked
                        // just below.
                        int rPuvodni = insPresentation.Entries.FindRow($"cms = {Format.ToDataExpression(Param_CmsPuvodni)}");
                        int rSnizeni = insPresentation.Entries.FindRow($"cms = {Format.ToDataExpression(Param_CmsSnizeni)}");

                        if (rPuvodni < 0)
                            insPresentation.MessageErrorWithContext("Na záznamu není v položce CMS původní.");
                        if (rSnizeni < 0)
                            insPresentation.MessageErrorWithContext("Na záznamu není v položce CMS snížení.");

                        int rokZaznamu = insPresentation.Master.GetItem<int>(0, "rok");
                        int mesicZaznamu = insPresentation.Master.GetItem<int>(0, "mesic");
                        int zamestnanec = insPresentation.Master.GetRelation(0, "zamestnanec");
                        // The hours are the original hours minus the reduction hours. The amount
                        // is the koruny attribute of the pausal record times those hours, rounded
                        // to 0 decimals: 160 − 20 = 140 hours at 50 gives 7000.
                        decimal hodiny = insPresentation.Entries.GetItem<decimal>(rPuvodni, "hodiny") - insPresentation.Entries.GetItem<decimal>(rSnizeni, "hodiny");
                        int pausal = insPresentation.Entries.GetRelation(rPuvodni, "id_srazky");
                        if (pausal == 0)
                            insPresentation.MessageErrorWithContext("Na položce s původním CMS není zadán 'Paušál / srážka'.");
                        decimal sazba = SqlSelect.GetAttribute<decimal>(359, pausal, "koruny", Repo.Classes.AttributeTypes.Position);
                        decimal koruny = Pb2c.Round(sazba * hodiny, 0);

                        // A negative difference, such as 10 − 12 = −2, sets both hours and amount
                        // to 0.
                        if (hodiny < 0m)
                        {
                            hodiny = 0;
                            koruny = 0;
                        }

                        zam.Value = zamestnanec;
                        cms.Value = Param_CmsNove;

                        // The source record is deleted after its values were read, so the header
                        // is looked up again later by period and employee.
                        NrsInstance.Delete(insPresentation.ClassNumber, insPresentation.RecordNumber);

                        // A matching lcs.predzpracovani row for the employee and new CMS is
                        // updated. If there is none, a new one is created from the reset instance.
                        int crVypocet = SqlSelect.GetValue<int>(cmd, 0, rok, mesic, zam, cms);
                        if (crVypocet > 0)
                            insNewVypocet.Retrieve(crVypocet);
                        else
                            insNewVypocet.Reset();

                        insNewVypocet.DataContainer.SetItem(insNewVypocet.Master, 0, "rok", rokZaznamu);
                        insNewVypocet.DataContainer.SetItem(insNewVypocet.Master, 0, "mesic", mesicZaznamu);
                        insNewVypocet.DataContainer.SetRelation(insNewVypocet.Master, 0, "zamestnanec", zamestnanec);
                        insNewVypocet.DataContainer.SetRelation(insNewVypocet.Master, 0, "cms", Param_CmsNove);
                        insNewVypocet.DataContainer.SetItem(insNewVypocet.Master, 0, "hodiny", hodiny);
                        insNewVypocet.DataContainer.SetItem(insNewVypocet.Master, 0, "sazba", sazba);
                        insNewVypocet.DataContainer.SetItem(insNewVypocet.Master, 0, "koruny", koruny);
                        insNewVypocet.Update();

                        Noris.Cyvelin.Srv.Globals.RunFunction(530, zamestnanec, 0, this);

                        string cmd_num = $@"
                            SELECT
	                            cislo_subjektu
                            FROM lcs.mzdy_hlavicka
                            WHERE rok = {rok} AND mesic = {mesic} AND zamestnanec = {zam}";
                        // The header is found by year, month and employee, so the original-CMS
                        // entries are removed from whichever header now exists for that period.
                        int crPaydayHeader = SqlSelect.GetValue<int>(cmd_num, 0, rok, mesic, zam);
                        insPresentation.Retrieve(crPaydayHeader);
                        insPresentation.Entries.DeleteFiltered($"cms = {Format.ToDataExpression(Param_CmsPuvodni)}");
                        insPresentation.Update();
                        // The "prepocet" function runs on the saved header, with ParamsOK set so
                        // it needs no parameter input.
                        using (INrsCowley ncPresentation = NrsCowley.GetCowley(insPresentation.ClassNumber, "prepocet", insPresentation.FolderNumber, true))
                        {
                            ncPresentation.Initialize(insPresentation);
                            ncPresentation.ParamsOK = true;
                            ncPresentation.Run();
                        }

                        insPresentation.MessageInfoWithContext("Záznam úspěšně upraven.");
                        // Only records that complete every step are added to ResultSet.
                        ResultSet.Add(insPresentation.RecordNumber);
                        DbTransaction.Current.SetComplete();
                    }
                    catch (NrsException)
                    {
                        // A failure on one record rolls its changes back and the loop continues.
                        // Inside a nested transaction the error is rethrown, so the outer
                        // transaction can handle it.
                        if (DbTransaction.IsTransaction && DbTransaction.Current.IsNested)
                            throw;
                    }
                    finally
                    {
                        DbTransaction.Current.End();
                    }

                    // Progress advances once per record, including records whose error was caught
                    // and skipped.
                    Progress.DoProgress(1);
                }
            }
        }
    }
}

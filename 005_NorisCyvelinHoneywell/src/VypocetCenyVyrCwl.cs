/*
 * Computes a price for each selected record of the cowley's class and stores it in the record's
 * cena. The price comes from the items of the card named in the record's zdroj, valued with offer
 * prices at the record's price level. One instance is retrieved, filled and updated per record
 * number, and progress advances after each update.
 */
using System;
using System.Data;
using Noris.LCS.Base;
using Noris.Repo;
using Noris.Srv;
using Noris.UI;
using Noris.Cyvelin.VD;
using NrsSystem = Noris.Srv;

namespace Noris.Cyvelin.Honeywell
{
    class VypocetCenyVyrCwl : Noris.Srv.NrsCowley
    {
        public void vypocet_ceny_vyr()
        {
            NrsInstance vyroba = (NrsInstance)NrsInstance.GetInstance(base.ClassNumber);

            base.Progress.Init("Výpočet ceny pro výrobky.", 0, this.RecordNumbers.Count);
            foreach (int vyrobekCislo in this.RecordNumbers)
            {
                vyroba.Retrieve(vyrobekCislo);
                // zdroj picks the card whose items are priced, and cenova_uroven picks the offer
                // price level.
                int? skladKK = ((INrsInstance)vyroba).Master.GetItem<int?>(0, "zdroj");
                int? cenUrKK = ((INrsInstance)vyroba).Master.GetItem<int?>(0, "cenova_uroven");
                // Takes the first subject linked through relation 22263 to any item of the card;
                // the sum below counts only items linked to that subject or linked to none.
                int? cenikPolDobzboDleKK = NrsSystem.SqlSelect.GetInt32("SELECT top 1 ps.cislo_subjektu FROM lcs.kmenova_karta_polozka kkp join lcs.objektsubjekt ps ON ps.cislo_objektu=kkp.cislo_objektu AND ps.cislo_vztahu=22263 WHERE kkp.cislo_subjektu=" + NrsSystem.Format.ToSql(skladKK), 0);
                // Items with no offer price at that level drop out through the inner join;
                // pocet_nulovych counts items whose quantity times price is zero or null. E.g.
                // items 2×10 and 3×0 give cena 20, pocet_polozek 2 and pocet_nulovych 1.
                string queryCena = "select sum(kkp.pocet*nc.cena) cena ,count(kkp.cislo_subjektu)pocet_polozek,sum(case isnull(kkp.pocet*nc.cena,0)  when 0 then 1 else 0 end)pocet_nulovych from lcs.kmenova_karta_polozka kkp join lcs.nabidkova_cena nc on nc.zdroj = kkp.zdroj and nc.cenova_uroven=" + NrsSystem.Format.ToSql(cenUrKK) +
                    " join lcs.kmenova_karta_skladu kks on kks.cislo_subjektu=kkp.zdroj left outer join lcs.objektsubjekt ps ON ps.cislo_objektu=kkp.cislo_objektu AND ps.cislo_vztahu=22263"+
                    " WHERE kkp.cislo_subjektu =" + NrsSystem.Format.ToSql(skladKK)+ " AND (ps.cislo_subjektu=" + NrsSystem.Format.ToSql(cenikPolDobzboDleKK) +" or ps.cislo_subjektu is null)";

                DataRow dr = VD.VD.SqlSelect_RetrieveDataRow(queryCena);
                // A card with no priced items leaves the record unchanged and skips its progress
                // step.
                if (Datastore.GetItemInt32(dr, "pocet_polozek", 0) < 1)
                    continue;
                // A zero line only raises a warning; the total is still written.
                if (Datastore.GetItemInt32(dr, "pocet_nulovych", 0) > 0)
                    Message.Warning("Pro některou položku kmenové karty je cena nulová.");
                decimal cenaCely = Datastore.GetItemDecimal(dr, "cena", 0M);
                vyroba.DataContainer.SetItem(vyroba.Master, 0, "cena", cenaCely);
                vyroba.Update();
                base.Progress.DoProgressRelative(1);
            }
        }
    }
}

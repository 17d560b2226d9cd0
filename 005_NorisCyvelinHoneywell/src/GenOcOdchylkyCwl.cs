/*
 * Generates additional-cost records for each selected document by running the vygenerovani_ocn
 * cowley of the same class and folder on that document's item objects. Before each run, _SetParams
 * fills the inner cowley's parameters. The amount comes from one of three SQL formulas, and the
 * cost type, cost card and target folder are looked up by reference. Results of every run are
 * collected into this cowley's ResultSet. For class 211 they are also linked back to the source
 * record. A failing record does not stop the loop, and progress advances once per record either
 * way.
 */
using System;
using System.Collections.Generic;
using Noris.LCS.Base;
using Noris.LCS.Warehouse;
using Noris.Srv;
using Noris.Cyvelin.Srv;
using Noris.Repo;

namespace Noris.Cyvelin.Honeywell {
    public class GenOcOdchylkyCwl : NrsCowley {
        protected override void Init(NrsCowley.InitEventArgs e) {
            // Progress counts one step per selected record, matching the single DoProgressRelative
            // in the loop's finally block.
            this.Progress.Init(0, this.RecordNumbers.Count);
        }
        #region parametry daného OCOdVysData

        /// <summary>
        /// Fills the inner cowley's params for one item object. The item decides the branch: class
        /// 211 takes the first branch. Otherwise, if the item's header is the target of relation
        /// 5330 (cnt &gt; 0), the DOBROPISY branch is taken, and if not, the VÝROBA branch.
        /// </summary>
        private void _SetParams(Datastore paramsDs, int objekt) {
            string ssql = "select count(*) from lcs.sk_hlavicka sh join lcs.sk_polozka sp ";
            ssql += "on sp.cislo_subjektu = sh.cislo_subjektu join lcs.vztahysubjektu v ";
            ssql += "on v.cislo_vztahu = 5330 and v.cislo_vztaz_subjektu = sh.cislo_subjektu ";
            ssql += "where sp.cislo_objektu = " + Format.ToSql(objekt);
            string SelectOC;
            string typDN;
            string karta;
            int numResults;
            Int32Array result;
            int cnt = SqlSelect.GetInt32(ssql, 0);
            if (this.ClassNumber == 211) { //VÝDEJ
                // Amount: sum of the four zaklad bases of the invoice linked through relation
                // 22356, plus the header's cena_evid_celkem. Without an invoice it is 0. For
                // example, zaklad1 100, zaklad2 20 and cena 90 give 210.
                SelectOC = "select case when fv.cislo_subjektu is null then " +
                "0 else isnull(fv.zaklad1,0)+ isnull(fv.zaklad2,0)+" +
                "isnull(fv.zaklad3,0)+isnull(fv.zaklad4,0) + sh.cena_evid_celkem end " +
                "from lcs.sk_hlavicka sh join lcs.sk_polozka sp on sp.cislo_subjektu = " +
                "sh.cislo_subjektu left outer join lcs.vztahysubjektu v on v.cislo_vztahu" +
                " = 22356 and v.cislo_vztaz_subjektu = sh.cislo_subjektu left outer" +
                " join lcs.faktura_dosla_hlavicka fv on fv.cislo_subjektu = v.cislo_subjektu" +
                " where sp.cislo_objektu =" + Format.ToSql(objekt);
                typDN = "ZBOŽÍ";
                karta = "ODCHYLKA";
            } else if (cnt > 0) { //DOBROPIS
                // Amount: the negated bases of the invoice linked through relation 5330, minus
                // cena_evid_celkem. Without an invoice it is 0. The same numbers as above give
                // -120 - 90 = -210.
                SelectOC = "select top 1 case when fv.cislo_subjektu is null then 0 else " +
                " -1*(isnull(fv.zaklad1,0)+ isnull(fv.zaklad2,0)+" +
                "\tisnull(fv.zaklad3,0)+isnull(fv.zaklad4,0)) - sh.cena_evid_celkem" +
                " end " +
                " from lcs.sk_hlavicka sh join lcs.sk_polozka sp on sp.cislo_subjektu = " +
                "sh.cislo_subjektu " +
                " left outer join lcs.vztahysubjektu v on v.cislo_vztahu = 5330 and v.cislo_vztaz_subjektu = sh.cislo_subjektu " +
                " left outer join lcs.faktura_vydana_hlavicka fv on fv.cislo_subjektu = v.cislo_subjektu " +
                " where sp.cislo_objektu = " + Format.ToSql(objekt);
                typDN = "DOBROPISY";
                karta = "DOBROPISY";
            } else {// VÝROBA
                // Amount: a sum of related headers' cena_evid_celkem, minus this header's
                // cena_evid_celkem. The first coalesce term applies when the header is not the
                // target of relation 192, the second when it is.
                SelectOC = "select top 1 coalesce( (select sum(vyd.cena_evid_celkem) from lcs.sk_hlavicka vyd where" +
                  " exists (select * from lcs.vztahysubjektu v4 " +
                  " left outer join lcs.vztahysubjektu v3 on v3.cislo_vztahu = 188 and v4.cislo_vztaz_subjektu = v3.cislo_subjektu " +
                  " left outer join lcs.vztahysubjektu v2 on v2.cislo_vztahu = 189 and v3.cislo_vztaz_subjektu = v2.cislo_subjektu " +
                  " where vyd.cislo_subjektu = v4.cislo_subjektu and v4.cislo_vztahu = 189 and v2.cislo_vztaz_subjektu = sh.cislo_subjektu) " +
                  " and not exists " +
                  " (select * from lcs.vztahysubjektu v where v.cislo_vztahu = 192 and v.cislo_vztaz_subjektu = sh.cislo_subjektu)), " +
                  " (select sum(hl.cena_evid_celkem)" +
                  "from lcs.sk_hlavicka hl where exists " +
                  "  (select * from lcs.objektsubjekt os " +
                  "  left outer join lcs.sk_polozka obj on obj.cislo_objektu = os.cislo_objektu and os.cislo_vztahu = 22250" +
                  " left outer join lcs.sk_polozka sp2 on sp2.pohyb_polozka = obj.cislo_objektu " +
                  " where os.cislo_subjektu = hl.cislo_subjektu and sp2.cislo_subjektu = sh.cislo_subjektu)" +
                  " and exists " +
                  "  (select * from lcs.vztahysubjektu v where v.cislo_vztahu = 192 and v.cislo_vztaz_subjektu = sh.cislo_subjektu))) " +
                  " - sh.cena_evid_celkem  " +
                  " from lcs.sk_hlavicka sh join lcs.sk_polozka sp on sp.cislo_subjektu = sh.cislo_subjektu " +
                  " where sp.cislo_objektu = " + Format.ToSql(objekt);
                typDN = "VÝROBA";
                karta = "VÝROBA";
            }
            decimal castka = SqlSelect.GetDecimal(SelectOC, decimal.Zero);
            //implicitní typ dn konkrétní reference
            numResults = SqlSelect.GetInt32Array("select cislo_subjektu from lcs.subjekty where cislo_poradace = 1351 and reference_subjektu =" +
                Format.ToSql(typDN), out result);
            // Exactly one cost type with the reference typDN must exist. The count and the
            // reference are reported otherwise, and the first match is taken as typId.
            if (numResults != 1) Message.Error("Nedohledal se právě 1 záznam (ale %0) typu dodatečných " +
                    "nákladů s referencí %1.", numResults, typDN);
            int typId = result[0];
            //implicitní karta dn konkrétní reference
            numResults = SqlSelect.GetInt32Array("select cislo_subjektu from lcs.karta_dn where reference_subjektu =" +
                Format.ToSql(karta), out result);
            // The same exactly-one rule applies to the cost card with reference karta.
            if (numResults != 1) Message.Error("Nedohledal se právě 1 záznam (ale %0) karet dodatečných " +
                    "nákladů s referencí %1.", numResults, karta);
            int ocnKarta = result[0];
            // The target folder is the class 394 folder whose CZ translated name is shortest.
            ssql = "select top 1 f.cislo_poradace from lcs.noris_folders f " +
            " join lcs.repository_translate t on t.cislo_tridy = 9 and t.cislo = f.cislo_poradace and t.langid = 'CZ' " +
            " where f.cislo_tridy = 394 order by len(t.nazev) ";
            int poradac = SqlSelect.GetInt32(ssql);
            string poradacNas = Folders.GetName(poradac);
            paramsDs.SetItem<string>(0, "zpusob", "2");
            paramsDs.SetItem<decimal>(0, "castka", castka);
            paramsDs.SetItem<int>(0, "typ_dn", typId);
            paramsDs.SetItem<string>(0, "typ_dn_refer", typDN);
            paramsDs.SetItem<int>(0, "kartadn", ocnKarta);
            paramsDs.SetItem<string>(0, "kartadn_refer", karta);
            paramsDs.SetItem<string>(0, "zmiz", "N");
            paramsDs.SetItem<int>(0, "ocn", poradac);
            paramsDs.SetItem<string>(0, "ocn_nazpor", poradacNas);
        }
        #endregion
        #region parametry daného OCOdpisoDist
        /// <summary>
        /// Returns every item object number of the given header, in whatever order the query
        /// returns them.
        /// </summary>
        private Int32Array _GetObjects(int subjekt) {
            string ssql = "select cislo_objektu from lcs.sk_polozka where cislo_subjektu = " + Format.ToSql(subjekt);
            Int32Array retArr;
            SqlSelect.GetInt32Array(ssql, out retArr);
            return retArr;
        }
        #endregion OcOdpDist
        #region OcOdVysData
        public void vygenerovani_ocn_gat() {
            // The inner cowley is created once and reinitialized for each record, so its ResultSet
            // is read right after each Run.
            INrsCowley OdVysDataCwl = NrsCowley.GetCowley(this.ClassNumber, "vygenerovani_ocn", this.FolderNumber,
            true);
            foreach (int recnum in this.RecordNumbers) {
                try {
                    Int32Array objekty = _GetObjects(recnum);
                    OdVysDataCwl.Initialize(objekty, this);
                    // Params are set from the first item only, which assumes each record has at
                    // least one item. Because the params are filled in code, ParamsOK is set
                    // before Run.
                    _SetParams(OdVysDataCwl.Params, objekty[0]);
                    OdVysDataCwl.ParamsOK = true;
                    OdVysDataCwl.Run();
                    if (OdVysDataCwl.ResultSet.Count > 0) {
                        this.ResultSet.AddRange(OdVysDataCwl.ResultSet);
                        // Only for class 211 are the new records attached to the source record
                        // through relation 22357, with the source on the master side.
                        if (this.ClassNumber == 211)
                            SqlSelect.AddDynamicRelations(recnum, OdVysDataCwl.ResultSet, 22357, RelationSide.Slave);
                    }
                } catch (NrsException) {
                } finally {
                    // An NrsException only skips the current record. Progress is advanced in
                    // finally so that it still counts that record.
                    this.Progress.DoProgressRelative(1);
                }
            }
        }

        #endregion OcOdDispOcOdVysData
    }
}

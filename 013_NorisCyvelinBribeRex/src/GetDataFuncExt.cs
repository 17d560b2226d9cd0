/*
 * Rewrites the SQL of a data-fetch function before it runs. Register keeps the sender as a
 * GetDataCwl and subscribes to its GetSelectEvent. The handler reads the event code, the WMS
 * function and the user parameters, and writes the final statement back to e.Sql. For
 * "get_umisteni2" under the "cwh_zaskladneni_rucni" function, the query is replaced by a fixed
 * one. For the three goods codes, the incoming query gets a filter that limits goods to stock
 * cards whose cislo_poradace is related to the warehouse. Any other code leaves e.Sql as it came
 * in.
 */
using System;
using System.Linq;
using Noris.Srv;
using static Noris.Repo.Classes;
using Noris.Cyvelin.WMS;


namespace Noris.Cyvelin.BribeRex
{
    public class GetDataFuncExt : IFunctionExtender
    {
        private GetDataCwl _Cwl;

        //----------------------------------------------------------------------
        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            // The "as" cast gives null when sender is not a GetDataCwl, so the subscription on the
            // next line needs this extender to be registered only on that function.
            _Cwl = sender as GetDataCwl;
            _Cwl.GetSelectEvent += _Cwl_GetSelectEvent;
        }
        private void _Cwl_GetSelectEvent(object sender, GetDataCwl.GetSelectEventHandlerArgs e)
        {
            Int32Array ia;
            string refer = "";
            WMSFunkce wMSFunkce = 0;
            // Without a WMS function, refer stays empty, so the "cwh_zaskladneni_rucni" case below
            // cannot match and get_umisteni2 keeps its incoming SQL.
            if (e.FunkceWMS > 0)
            {
                wMSFunkce = (WMSFunkce)SqlSelect.GetAttributeInt32(22257, e.FunkceWMS, "standardni_funkce", false);
                refer = SqlSelect.GetReference(e.FunkceWMS);
            }
            // sql starts as the incoming statement, so any branch that does not replace it writes
            // back the same text at the end.
            String sql = e.Sql;
            switch (e.Code)
            {
                case "get_umisteni2":
                    switch (refer)
                    {
                        case "cwh_zaskladneni_rucni":
                            // Returns storable places of the warehouse bound to :sklad whose
                            // wms_typ is 'R' or 'V', ordered by fill weight (column 4) and then by
                            // reference (column 2).
                            sql = "SELECT m.cislo_subjektu, m.reference_subjektu as 'GatWMS000044', m.nazev_subjektu as 'GatWMS000043',\r\n" +
                                                                "m.hmotnost_zaplneni as 'Zaplnění [kg]'\r\n" +
                                                                "FROM lcs.misto m\r\n" +
                                                                 "LEFT OUTER JOIN lcs.uda_misto u on u.cislo_subjektu = m.cislo_subjektu\r\n" +
                                                                "WHERE m.skladovatelne_misto='A' and u.wms_typ in ('R', 'V') and m.sklad= :sklad\r\n" +
                                                                "ORDER BY 4 ASC, 2 ASC";
                            break;
                    }
                    break;

                case "get_zbozi": 
                case "get_zdroj_zbozi":  
                case "get_zbozi_zdroj": 
                    int sklad;
                    int idDoklad;
                    int idPodklad;
                    sklad = 0;
                    idDoklad = 0;
                    idPodklad = 0;
                    // The warehouse is taken from the first parameter row only when a "sklad"
                    // column exists; otherwise it stays 0.
                    if (e.UserDataParams != null && e.UserDataParams.RowCount() > 0 && e.UserDataParams.ColumnsContains("sklad"))
                    {
                        sklad = e.UserDataParams.GetItemInt32(0, "sklad", 0);
                    }
                    if (e.UserDataParams != null && e.UserDataParams.RowCount() > 0 && e.UserDataParams.ColumnsContains("wms_doklad"))
                    {
                        idDoklad = e.UserDataParams.GetItemInt32(0, "wms_doklad", 0);
                        if (idDoklad > 0)
                        {
                            // An explicit sklad parameter wins, and the warehouse is read from the
                            // WMS document only when it is still 0.
                            if (sklad == 0)
                                sklad = SqlSelect.GetAttributeInt32(22264, idDoklad, "sklad", AttributeTypes.Synchro, 0);
                            idPodklad = SqlSelect.GetAttributeInt32(22264, idDoklad, "podklad", AttributeTypes.Synchro, 0);
                        };
                    }
                    if (sklad > 0)
                    {
                        // With no related records, ia is empty and no filter is added, so the
                        // query runs unchanged.
                        SqlSelect.GetRecordsForRelation(24330, sklad, RelationSide.Right, out ia);
                        if (ia.Count > 0) {
                            // The parser starts from e.Sql. The filter keeps only goods whose
                            // stock card has cislo_poradace in ia, and the parser's order text is
                            // appended after the built statement. Example: related records 10 and
                            // 11 limit a.zbozi to cards in those two.
                            SqlParser par = new SqlParser(e.Sql);
                            String f = " AND a.zbozi in (select kks.cislo_subjektu from lcs.kmenova_karta_skladu /*join lcs.stav_sk sk on sk.zdroj = kks.cislo_subjektu*/ kks where kks.cislo_poradace in (" + Format.ToSql(ia) + "))";
                            par.SetFilter(f);                             
                            sql = par.BuildSql();
                            String ord = par.GetOrder();
                            sql += ord;
                            e.Sql = sql;                        
                        }
                    };

                    break;
            }
            e.Sql = sql;
        }
    }
}

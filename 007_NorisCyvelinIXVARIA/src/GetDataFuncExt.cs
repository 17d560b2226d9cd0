/*
 * Narrows the goods-source lookup that GetDataCwl runs for code get_zbozi_zdroj, but only when the
 * WMS function's reference is one of the listed IXVARIA terminal functions. Register subscribes to
 * GetSelectEvent. The handler reads the warehouse and the WMS document from the first row of
 * e.UserDataParams, builds an extra condition on the first selected column, and writes the rebuilt
 * SQL back to e.Sql. Receiving against a source document limits sources to that document's items
 * plus the NESHODA card; otherwise a known warehouse limits them to sources recorded there. With
 * no condition the SQL is left unchanged.
 */
using Noris.Cyvelin.Srv;
using Noris.Srv;
using Noris.Cyvelin.VD;
using Noris.Repo;
using static Noris.Repo.Classes;
using System;
using Noris.Cyvelin.WMS;

namespace Noris.Cyvelin.IXVARIA
{
    public class GetDataFuncExt : IFunctionExtender
    {
        private GetDataCwl _Cwl;

        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            // The cast assumes the sender is a GetDataCwl; the handler is attached only through
            // this instance.
            _Cwl = sender as GetDataCwl;
            _Cwl.GetSelectEvent += _Cwl_GetSelectEvent;
        }

        private void _Cwl_GetSelectEvent(object sender, GetDataCwl.GetSelectEventHandlerArgs e)
        {
            WMSFunkce funkceType = 0;
            string wmsFunkceRefer = "";
            // With no WMS function the reference stays empty, so the inner switch falls to default
            // and e.Sql is not touched.
            if (e.FunkceWMS > 0)
            {
                funkceType = (WMSFunkce)SqlSelect.GetAttributeInt32(22257, e.FunkceWMS, "standardni_funkce");   // A_WMS_FUNKCE
                wmsFunkceRefer = SqlSelect.GetReference(e.FunkceWMS);
            }
            

            string newSql = e.Sql;
            string code = e.Code;

            switch (code)
            {
                case "get_zbozi_zdroj":
                    switch (wmsFunkceRefer)
                    {
                        case "IXVARIA_informace_o_zbozi":
                        case "IXVARIA_prijem_zbozi":
                        case "IXVARIA_zaskladneni":
                        case "IXVARIA_rucni_presun_zbozi":
                        case "IXVARIA_zmena_jakosti":
                        case "IXVARIA_vychystani_vydejky":
                        case "IXVARIA_inventura_pozice":
                        case "IXVARIA_inventura_zbozi":
                            int sklad = 0;
                            int doklad = 0;
                            int podklad = 0;
                            // Only the first row of UserDataParams is read; a missing column, a
                            // null table or an empty table leaves the value at 0.
                            if (e.UserDataParams != null && e.UserDataParams.RowCount() > 0 && e.UserDataParams.ColumnsContains("sklad"))
                            {
                                sklad = e.UserDataParams.GetItemInt32(0, "sklad", 0);
                            }
                            if (e.UserDataParams != null && e.UserDataParams.RowCount() > 0 && e.UserDataParams.ColumnsContains("wms_doklad"))
                            {
                                doklad = e.UserDataParams.GetItemInt32(0, "wms_doklad", 0);
                                if(doklad > 0)
                                {
                                    // A warehouse passed in UserDataParams wins; the document's
                                    // own warehouse is used only when none was given, while
                                    // podklad is read whenever the document number is positive.
                                    if (sklad == 0) sklad = SqlSelect.GetAttributeInt32(22264, doklad, "sklad", AttributeTypes.Int);    // A_WMS_DOKLAD
                                    podklad = SqlSelect.GetAttributeInt32(22264, doklad, "podklad", AttributeTypes.Int);
                                }
                            }

                            SqlParser parser = new SqlParser(e.Sql);
                            Int32Array neshody = new Int32Array();
                            Int32Array ids = new Int32Array();
                            StringArray cols = new StringArray();
                            // The column list is needed only to recover the expression behind each
                            // selected column, so the filter can name that expression rather than
                            // an alias.
                            var colsCount = parser.GetColumnsList(out cols);
                            string[] select = new string[colsCount];

                            for (int i = 0; i < cols.Count; i += 1)
                            {
                                string col = cols[i];
                                // GetColumnAlias takes col by ref and leaves it without its alias;
                                // the text from the last space onward is then kept and stored at
                                // the column's index.
                                string alias = SqlParser.GetColumnAlias(ref col);
                                int pos = col.LastIndexOf(' ');
                                if (pos > 0) col = col.Substring(pos++);
                                select[i] = col;

                            }
                            // The first selected column is treated as the source identifier that
                            // every filter below tests.
                            var zdroj = select[0];
                            string filter = "";

                            if (wmsFunkceRefer == "IXVARIA_prijem_zbozi" && podklad > 0)
                            {
                                var subjektPol = select[2];

                                // Exactly one returnable-packaging card with reference NESHODA is
                                // expected, and it is added to the allowed sources so it can be
                                // received even when no document item names it.
                                SqlSelect.GetInt32Array("select cislo_subjektu from lcs.kmenova_karta_skladu where typ_kmen_karta = 'V' and reference_subjektu = 'NESHODA'", ref neshody);
                                if (neshody.Count != 1) Message.Error("Musí existovat právě jedna kmenová karta typu 'Vratný obal' s referencí 'NESHODA'.");

                                SqlSelect.GetInt32Array($"select distinct zdroj from lcs.sk_polozka where cislo_subjektu = {Format.ToSql(podklad)}", ref ids);
                                // AddWhenNotExists keeps the list free of a duplicate when the
                                // document already has an item with that card.
                                ids.AddWhenNotExists(neshody[0]);
                                filter = $" AND {zdroj} in ({Format.ToSql(ids)})";
                            }
                            else if (sklad > 0)
                            {
                                // The subquery is left open so a stock condition can be added
                                // before the bracket is closed. For sklad 5 under
                                // IXVARIA_zaskladneni the filter becomes " AND <first column> IN
                                // (select zdroj from lcs.stav_sk where sklad = 5 and pocet_stav >
                                // 0)".
                                filter = $" AND {zdroj} IN (select zdroj from lcs.stav_sk where sklad = {Format.ToSql(sklad)}";
                                // These four functions work with stock already on hand, so they
                                // also require a positive quantity; receiving and inventory accept
                                // any source recorded in the warehouse.
                                switch (wmsFunkceRefer)
                                {
                                    case "IXVARIA_zaskladneni":
                                    case "IXVARIA_rucni_presun_zbozi":
                                    case "IXVARIA_zmena_jakosti":
                                    case "IXVARIA_vychystani_vydejky":
                                        filter += " and pocet_stav > 0";
                                        break;
                                }
                                filter += ")";
                            }

                            if (!string.IsNullOrEmpty(filter))
                            {
                                parser.SetFilter(filter);
                                newSql = parser.BuildSql();
                                // The ORDER BY part is read back from the parser and appended
                                // after BuildSql, so the original ordering survives the added
                                // filter.
                                string order = parser.GetOrder();
                                newSql += order;

                                e.Sql = newSql;
                            }

                            break;
                        default:
                            break;
                    }

                    break;
                default:
                    break;
            }
        }
    }
}

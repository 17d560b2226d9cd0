/*
 * After the return-slip function finishes with results, sets user state '2' on the first selected
 * document when none of its items still has a lent quantity. It then does the same for the first
 * document linked through relation 22695, but only when that document has no item marked
 * unfulfilled and no linked item still lent.
 */
using Noris.Cyvelin.WMS;
using Noris.Srv;
using System.Data;
using System.Linq;

namespace Noris.Cyvelin.Honeywell
{
    public partial class GenerovaniVracenkyExt : Noris.Srv.IFunctionExtender
    {
        GenerovaniVracenkyCwl _Cwl;

        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            // The function is kept so the done handler can read its ResultSet and RecordNumbers.
            _Cwl = sender as GenerovaniVracenkyCwl;
            _Cwl.DoneEvent += new NrsCowley.DoneEventHandler(_Cwl_DoneEvent);
            _Cwl.UpravaVracenkyEvent += _Cwl_UpravaVracenkyEvent;
        }

        private void _Cwl_DoneEvent(object sender, NrsCowley.DoneEventArgs e)
        {
            if (_Cwl.ResultSet.Count > 0)
            {
                int cislo_subjektu = _Cwl.RecordNumbers[0];
                string sql;

                #region nastaveni stavu zaznamu

                sql = "select top 1 cislo_objektu from lcs.sk_polozka where pocet_zapujceno > 0 and cislo_subjektu = " + Format.ToSql(cislo_subjektu);
                if (SqlSelect.GetInt32(sql, 0) == 0)
                {
                    SqlSelect.SetAttribute(214, cislo_subjektu, "uzivatelsky_stav", false, "2");
                    Int32Array navaz;
                    if (SqlSelect.GetRecordsForRelation(22695, cislo_subjektu, RelationSide.FromTarget, out navaz) > 0)
                    {
                        int doklad_POPT = navaz[0];
                        // The left join adds, for each item of the linked document, the items that
                        // point to it through pohyb_polozka, so lent quantities on those items
                        // also block the state change.
                        sql = "select top 1 o.cislo_objektu from lcs.sk_polozka o left outer join lcs.sk_polozka s on s.pohyb_polozka = o.cislo_objektu " +
                            "where (o.splneno_uziv = 'N' or s.pocet_zapujceno > 0) and o.cislo_subjektu = " + Format.ToSql(doklad_POPT);
                        if (SqlSelect.GetInt32(sql, 0) == 0)
                        {
                            SqlSelect.SetAttribute(214, doklad_POPT, "uzivatelsky_stav", false, "2");
                        }
                    }
                }


                #endregion
            }

        }
    }
}

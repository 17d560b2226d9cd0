/*
 * Handles each issue document packed into a shipment after the shipment closes. Per document, in
 * order: it runs function B10243 of class 211 in the document's folder and sets its user state to
 * "040". It then sets state '60' on headers that the document's lines reference through pohyb.
 * When the document has a business case, it deletes relation-24357 rows whose related subject is
 * that case.
 */
using System.Linq;
using Noris.Srv;
using static Noris.Repo.Classes;
using Noris.Cyvelin.WMS;

namespace Noris.Cyvelin.BribeRex
{
    internal class UzavreniZasilkyFuncExt : IFunctionExtender
    {
        private UzavreniZasilkyCwl _Cwl;

        //--------------------------------------------------------------------------------
        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            _Cwl = sender as UzavreniZasilkyCwl;
            _Cwl.UzavreniZasilkyAfterEvent += _Cwl_UzavreniZasilkyAfterEvent;
        }
        private void _Cwl_UzavreniZasilkyAfterEvent(object sender, UzavreniZasilkyCwl.UzavreniZasilkyAfterDocumentEventArgs e)
        {
            foreach (int id in e.ZabaleneVydejky)
            {
                using (INrsCowley cwl = NrsCowley.GetCowley(211, "B10243", SqlSelect.GetFolderNumber(id), true))
                {
                    cwl.Initialize(id, this);
                    cwl.ParamsOK = true;
                    cwl.Run();
                }
                // The state is set only after B10243 has run, so that function still sees the
                // document's earlier state.
                SqlSelect.SetAttribute(211, id, "uzivatelsky_stav", AttributeTypes.Synchro, "040");
                // update stavu
                string sql = "update lcs.sk_hlavicka set uzivatelsky_stav = '60'\r\n" +
                                "from lcs.sk_hlavicka r\r\n" +
                                "join lcs.sk_polozka p on p.pohyb = r.cislo_subjektu\r\n" +
                                "where p.cislo_subjektu = " + Format.ToSql(id);
                // Every header referenced through p.pohyb by a line of this issue document gets
                // state '60'.
                SqlSelect.ExecuteNonQuery(sql);
                // zruseni vazby na vydejku zasilky
                int cislo_opc = SqlSelect.GetAttributeInt32(211, id, "obchodni_pripad", AttributeTypes.Synchro);
                if (cislo_opc > 0)
                {
                    // Deletes every relation-24357 row whose related subject is this business
                    // case, whatever the left side is.
                    string cmd = "delete lcs.vztahysubjektu where cislo_vztahu = " + Format.ToSql(24357) + " and cislo_vztaz_subjektu = " + Format.ToSql(cislo_opc);
                    SqlSelect.ExecuteNonQuery(cmd);
                }
            } 
        }
    }
}

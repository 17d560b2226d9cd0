using System;
using System.Collections.Generic;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Převod výbušnin (22105): stock is transferred by the identifiers of its package labels. The
    /// statics find the stock of a label and its older batches; F22111 checks batches with them.
    /// </summary>
    [Serializable]
    public class F22105 : FFunction
    {
        public F22105(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        /// <summary>
        /// Finds the available stock breakdowns of the package level with the identifier. A given
        /// warehouse narrows the search; with none and no production unit, the warehouse of the
        /// stock found is returned in sklad. The label must lie on one warehouse and one source.
        /// </summary>
        public static void NajdiRozpady(string identifikator, ref int sklad, int utvar, out int zdroj, out decimal pocet, out Int32Array rozpady, out int mj)
        {
            string sql =
                "SELECT DISTINCT r.cislo_nonsubjektu, r.sklad, r.zdroj, r.pocet_disp\r\n" +
                "FROM lcs.stav_sk_rozpad r\r\n" +
                "JOIN lcs.uzivatelske_baleni_22 baleni ON baleni.cislo_subjektu = r.uz_id1\r\n" +
                "JOIN lcs.uroven_baleni_22 uroven ON uroven.cislo_nonsubjektu IN(baleni.uroven_1, baleni.uroven_2, baleni.uroven_3)\r\n" +
                "WHERE baleni.storno = 0 and uroven.storno = 0 and r.pocet_disp > 0 and uroven.identifikator = @identifikator and (@sklad = 0 or r.sklad = @sklad)";
            Datastore ds = SqlSelect.RetrieveDatastore(sql, new DbParameter("identifikator", identifikator), new DbParameter("sklad", sklad));
            if (ds.RowCount() == 0) Message.Error("GatWMS023100", identifikator);

            zdroj = ds.GetItemInt32(0, "zdroj", 0);
            mj = SqlSelect.GetAttributeInt32(343, zdroj, "merna_jednotka", Noris.Repo.Classes.AttributeTypes.Master);
            pocet = 0;
            rozpady = new Int32Array();
            for (int i = 0; i < ds.RowCount(); i++)
            {
                if (ds.GetItemInt32(i, "zdroj", 0) != zdroj || ds.GetItemInt32(i, "sklad", 0) != ds.GetItemInt32(0, "sklad", 0)) Message.Error("GatWMS023101", identifikator);
                rozpady.Add(ds.GetItemInt32(i, "cislo_nonsubjektu", 0));
                pocet += ds.GetItemDecimal(i, "pocet_disp");
            }
            if (sklad == 0 && utvar == 0) sklad = ds.GetItemInt32(0, "sklad", 0);
        }

        /// <summary>
        /// True when the warehouse holds available stock of the same source in a batch that goes
        /// out before the given one (earlier shelf life, then lower number, as FIFO picks them).
        /// Packages in uzid are left out; a variant other than 0 must match. skladRozpad lists the
        /// references of the older batches.
        /// </summary>
        public static bool ExistujiStarsiSarze(int sklad, int sarze, int varianta, Int32Array uzid, out StringArray skladRozpad)
        {
            string sql =
                "SELECT DISTINCT s.reference_subjektu\r\n" +
                "FROM lcs.stav_sk_rozpad r\r\n" +
                "JOIN lcs.vyrobni_cislo s ON s.cislo_subjektu = r.sarze\r\n" +
                "JOIN lcs.vyrobni_cislo a ON a.cislo_subjektu = @sarze\r\n" +
                "WHERE r.sklad = @sklad and r.pocet_disp > 0 and r.sarze <> @sarze\r\n" +
                "and r.zdroj IN (SELECT z.zdroj FROM lcs.stav_sk_rozpad z WHERE z.sarze = @sarze)\r\n" +
                "and (s.datum_trvanlivost < a.datum_trvanlivost or (s.datum_trvanlivost = a.datum_trvanlivost and r.sarze < @sarze))\r\n" +
                "and (@varianta = 0 or r.varianta_zbozi = @varianta)";
            if (uzid != null && uzid.Count > 0) sql += "\r\nand isnull(r.uz_id1, 0) NOT IN (@uzid)";
            Datastore ds = SqlSelect.RetrieveDatastore(sql, new DbParameter("sarze", sarze), new DbParameter("sklad", sklad), new DbParameter("varianta", varianta), (uzid ?? new Int32Array()).ToDbParameter("uzid"));
            skladRozpad = new StringArray();
            for (int i = 0; i < ds.RowCount(); i++) skladRozpad.Add(ds.GetItemString(i, 0));
            return skladRozpad.Count > 0;
        }
    }
}

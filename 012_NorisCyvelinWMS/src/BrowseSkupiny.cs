using System;
using System.Collections.Generic;
using Noris.Srv;

namespace Noris.Cyvelin.WMS {
    /// <summary>
    /// Choice of one group of a WMS function's group expression (lcs.sql_vyraz): for an expression
    /// of class 343 the groups of the stock cards, for class 414 the groups of the locations. The
    /// chosen group is the expression's value, written into skupina_zbozi or skupina_umisteni.
    /// </summary>
    public class BrowseSkupiny : IDisposable {
        /// <summary>Limits the stock cards offered: with a stock document only its items.</summary>
        public class SelectKmenovaKarta {
            public int SkladovyDodklad { get; set; }
        }

        readonly int _vyraz;

        public BrowseSkupiny(int vyraz) {
            _vyraz = vyraz;
        }

        public SelectKmenovaKarta OmezeniKmenovychKaret { get; } = new SelectKmenovaKarta();
        public int Sklad { get; set; }
        public int Uzivatel { get; set; }
        public bool Cancel { get; private set; } = true;
        public string SelectedValue { get; private set; }

        /// <summary>The expression's text and the class it is written over.</summary>
        public static void GetVyraz(int vyraz, out string klasatag, out int tridaVyrazu) {
            klasatag = SqlSelect.GetAttributeString(Cyvelin.Srv.SqlVyrazInst.CisloTridy, vyraz, "vyraz", false, "");
            tridaVyrazu = SqlSelect.GetAttributeInt32(Cyvelin.Srv.SqlVyrazInst.CisloTridy, vyraz, "trida", false, 0);
        }

        /// <summary>The distinct groups of the stock cards, of the document's items when a document is given (parameter @doklad added to parametry).</summary>
        public static string GeSelectSkupinaKks(string klasatag, SelectKmenovaKarta omezeni, List<DbParameter> parametry) {
            string sql = "SELECT DISTINCT " + klasatag + " AS skupina FROM lcs.kmenova_karta_skladu";
            if (omezeni != null && omezeni.SkladovyDodklad > 0) {
                sql += " WHERE lcs.kmenova_karta_skladu.cislo_subjektu IN (SELECT zdroj FROM lcs.sk_polozka WHERE cislo_subjektu = @doklad)";
                parametry.Add(new DbParameter("@doklad", omezeni.SkladovyDodklad));
            }
            return sql + " ORDER BY 1";
        }

        /// <summary>The distinct groups of the warehouse's locations (parameter @sklad added to parametry); the user is not a limit.</summary>
        public static string GeSelectSkupinaMisto(string klasatag, int sklad, int userid, List<DbParameter> parametry) {
            string sql = "SELECT DISTINCT " + klasatag + " AS skupina FROM lcs.misto";
            if (sklad > 0) {
                sql += " WHERE lcs.misto.sklad = @sklad";
                parametry.Add(new DbParameter("@sklad", sklad));
            }
            return sql + " ORDER BY 1";
        }

        /// <summary>
        /// Reads the groups. The choice among several is the host's browse window; a single group
        /// needs no choice and is taken. Without a group, or when the user picks none, Cancel stays set.
        /// </summary>
        public void OpenDialog() {
            GetVyraz(_vyraz, out string klasatag, out int trida);
            List<DbParameter> parametry = new List<DbParameter>();
            string sql = trida == 343 ? GeSelectSkupinaKks(klasatag, OmezeniKmenovychKaret, parametry)
                : trida == 414 ? GeSelectSkupinaMisto(klasatag, Sklad, Uzivatel, parametry) : null;
            if (string.IsNullOrEmpty(sql) || string.IsNullOrEmpty(klasatag)) return;
            Datastore skupiny = SqlSelect.CreateDatastore(sql, parametry.ToArray());
            skupiny.Retrieve();
            int radek = 0;
            if (skupiny.RowCount() > 1) {
                // The rows are offered by their order (column radek), the picked one's group is taken.
                skupiny.Columns.Add("radek", typeof(int));
                for (int i = 0; i < skupiny.RowCount(); i++) skupiny.Rows[i]["radek"] = i;
                List<ListBoxResult> vyber = ModalWindows.ListBox(new Noris.UI.ListBoxArgs { WindowTitle = "Skupina", ColumnNameId = "radek", DataTable = skupiny });
                radek = vyber.Count == 1 ? vyber[0].RowId : -1;
            }
            if (radek < 0 || radek >= skupiny.RowCount()) return;
            SelectedValue = skupiny.GetItemString(radek, "skupina");
            Cancel = false;
        }

        public void Dispose() { }
    }
}

/*
 * Generates class 825 documents, grouped on the sklad column, in the folder given by the
 * por_zapujcky parameter. CheckParams and SetParams make sure that folder and a receiver
 * (organizace or expozitura) are set. The two relation handlers keep expozitura and organizace
 * consistent with each other. gen_externi_opravy starts the base grouping. Each GenerujDoklad call
 * then turns the rows from StartGroup to EndGroup into one document, adding a pair of entries per
 * row. Quantity, location and goods for each row come from a linked warehouse item or from an
 * internal transfer item.
 */
using System;
using Noris.LCS.Base;
using Noris.LCS.Warehouse;
using Noris.Srv;
using Noris.Cyvelin.Srv;

namespace Noris.Cyvelin.Honeywell {
    public class GenExterniOpravyCwl : GenSrvCwl {
        protected override void CheckParams(CheckParamsEventArgs e) {
            // A folder for the generated documents is required.
            if (this.Params.GetItemInt32(0, "por_zapujcky", 0) == 0) Message.Error("GatHoney000052");
            // At least one receiver is required; either organizace or expozitura is enough.
            if ((this.Params.GetItemInt32(0, "organizace", 0) == 0) && (this.Params.GetItemInt32(0, "expozitura", 0) == 0)) Message.Error("GatHoney000053");
        }

        protected override void SetParams(SetParamsEventArgs e) {
            // The service configuration is looked up with the folder number first. If that does
            // not give exactly one value, it is looked up again with the negated folder number.
            string[] porJmeno = Globals.GetKonfiguraceServisu(this.FunctionNumber, this.FolderNumber);
            if (porJmeno.Length != 1) {
                porJmeno = Globals.GetKonfiguraceServisu(this.FunctionNumber, (-1) * this.FolderNumber);
            }
            // Only a single non-empty value is used. It must parse as an integer; for example
            // "1234" sets por_zapujcky to 1234 and fills in that folder's name. With zero values,
            // several values or an empty value, the parameter is left as it was.
            if ((porJmeno.Length == 1) && (porJmeno[0].CompareTo("") != 0)) {
                int porCislo = Convert.ToInt32(porJmeno[0]);
                this.Params.SetItem<int>(0, "por_zapujcky", porCislo);
                this.Params.SetItem<string>(0, "por_zapujcky_nazpor", Noris.Repo.Folders.GetName(porCislo));
            }
        }

        protected override void RelationFill(RelationFillEventArgs e) {
            string columnName = e.RelationData.RelationColumnName;
            // When an organizace is already chosen, the expozitura lookup is filtered to records
            // whose cislo_organizace equals it.
            if (columnName == "expozitura") {
                int org = this.Params.GetItemInt32(0, "organizace", 0);
                if (org > 0) e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 1146, "lcs.expozitura_cizi.cislo_organizace", "=", org);
            }
        }

        protected override void RelationChangedAfter(RelationChangedEventArgs e) {
            string columnName = e.RelationData.RelationColumnName;
            if (columnName == "expozitura") {
                int org = this.Params.GetItemInt32(0, "organizace", 0);
                // Picking an expozitura while organizace is empty fills organizace from the
                // cislo_organizace attribute of the picked record. An organizace already chosen is
                // kept.
                if (org == 0) {
                    org = SqlSelect.GetAttributeInt32(40, e.NewValue, "cislo_organizace", false);
                    this.DataContainer.SetRelation(this.Params, 0, "organizace", org);
                }
            }
        }

        protected override string GetDelimiter() {
            // Names the sklad column to the base class as the delimiter.
            return "sklad";
        }

        public void gen_externi_opravy() {
            _Grouping();
        }

        protected override void GenerujDoklad(DsGroupVisitor.DsGroupEventArgs e) {
            int? prijem;
            // Receiver for the second entry of each pair: expozitura when it is set, otherwise
            // organizace. For example, organizace 5 with expozitura 0 gives prijem 5.
            if (this.Params.GetItemInt32(0, "expozitura", 0) == 0) {
                prijem = this.Params.GetItem<int?>(0, "organizace");
            } else {
                prijem = this.Params.GetItem<int?>(0, "expozitura");
            }
            // The warehouse is taken from the first row of the group and used for every entry. A
            // zero warehouse raises GatHoney000005 in the context of that row's aktivita.
            int sklad = Datastore.GetItemInt32(e.View[e.StartGroup].Row, "sklad", 0);
            if (sklad == 0) Message.ErrorWithContext(this.ClassNumber, this.FolderNumber, Datastore.GetItemInt32(e.View[e.StartGroup].Row,
                "aktivita", 0), "GatHoney000005");

            // A fresh instance is created in the por_zapujcky folder and reset, so each group
            // produces its own document.
            INrsInstance pohyb = NrsInstance.GetInstance(825, this.Params.GetItemInt32(0, "por_zapujcky"));
            pohyb.Reset();
            EuroGlobals.SetDomesticCurrencyCode(pohyb.Master, EuroGlobals.DomesticCurrencyCodeFillingMode.InitFill);
            pohyb.DataContainer.SetRelation(pohyb.Master, 0, "sklad", sklad);
            pohyb.DataContainer.SetRelation(pohyb.Master, 0, "prijemce", VersionDependence.GetItemIntNullable(this.Params, "organizace"));
            pohyb.DataContainer.SetRelation(pohyb.Master, 0, "expozitura_prijemce", VersionDependence.GetItemIntNullable(this.Params, "expozitura"));

            for (int i = e.StartGroup; i <= e.EndGroup; i++) {
                this.Progress.DoProgressRelative(1);
                int aktivita = Datastore.GetItemInt32(e.View[i].Row, "aktivita", 0);
                // First choice: the object linked to aktivita through PrijemkaPrevodkaPolAktivita.
                // When there are several, the one whose header has the latest sk.datum wins.
                string ssql = "select top 1 os.cislo_objektu from lcs.objektsubjekt os join lcs.sk_hlavicka sk on " +
                    " os.cislo_dokladu=sk.cislo_subjektu where os.cislo_subjektu =" + Format.ToSql(aktivita) +
                    " and os.cislo_vztahu=" + Format.ToSql(ServisRelations.PrijemkaPrevodkaPolAktivita) + " order by sk.datum desc";
                int podsub = SqlSelect.GetInt32(ssql, 0);
                // When no such link exists, a direct PrijemkaPolAktivita link is tried.
                if (podsub == 0) {
                    ssql = "select cislo_objektu from lcs.objektsubjekt where cislo_subjektu =" + Format.ToSql(aktivita) +
                    " and cislo_vztahu=" + Format.ToSql(ServisRelations.PrijemkaPolAktivita);
                    podsub = SqlSelect.GetInt32(ssql, 0);
                }
                decimal? pocet = null;
                int? umisteni = null;
                int? zbozi = null;
                int? sarze = null;
                int? vyrobek = null;
                int? var = null;
                if (podsub != 0) {
                    //jde o pohyb v kvalite
                    //tak hodime z jeho polozky pocet, umisteni a zbozi - vsechny ukoly jsou jednopolozkove (?)
                    pocet = SqlSelect.GetAttribute<decimal?>(210, podsub, "pocet", Noris.Repo.Classes.AttributeTypes.Real);
                    umisteni = SqlSelect.GetAttribute<int?>(210, podsub, "umisteni", Noris.Repo.Classes.AttributeTypes.Real);
                    // When the linked item has no location, the warehouse's implicitni_umisteni is
                    // used instead.
                    if (umisteni == null) umisteni = SqlSelect.GetAttribute<int?>(151, sklad, "implicitni_umisteni",
                        Noris.Repo.Classes.AttributeTypes.Std);
                    // In this branch the goods, batch, product and variant come from the grouped
                    // row, while quantity and location come from the linked item.
                    zbozi = Datastore.GetItem<int?>(e.View[i].Row, "kmen");
                    sarze = Datastore.GetItem<int?>(e.View[i].Row, "sarze");
                    vyrobek = Datastore.GetItem<int?>(e.View[i].Row, "vyr_cis");
                    var = Datastore.GetItem<int?>(e.View[i].Row, "varianta");
                } else {
                    // Without any warehouse item link, the values come from an internal transfer
                    // item linked through VnitroSkPolAktivitaPrijem. All six fields are read from
                    // row 0 of that item. With no link of either kind, GatHoney000069 is raised
                    // for the aktivita.
                    ssql = "select cislo_objektu from lcs.objektsubjekt where cislo_subjektu =" + Format.ToSql(aktivita) +
                    " and cislo_vztahu=" + Format.ToSql(ServisRelations.VnitroSkPolAktivitaPrijem);
                    int vnit = SqlSelect.GetInt32(ssql, 0);
                    if (vnit != 0) {
                        ssql = "select pocet, umisteni, zdroj, sarze, vyrobek, varianta_zbozi from lcs.vnitro_sk_polozka where cislo_objektu=" + Format.ToSql(vnit);
                        Datastore vn = VD.VD.SqlSelect_CreateDatastore(ssql);
                        vn.Retrieve();
                        pocet = VersionDependence.GetItemDecimalNullable(vn, 0, "pocet");
                        umisteni = VersionDependence.GetItemIntNullable(vn, 0, "umisteni");
                        zbozi = vn.GetItem<int?>(0, "zdroj");
                        sarze = vn.GetItem<int?>(0, "sarze");
                        vyrobek = vn.GetItem<int?>(0, "vyrobek");
                        var = vn.GetItem<int?>(0, "varianta_zbozi");
                    } else {
                        Message.ErrorWithContext(this.ClassNumber, this.FolderNumber, aktivita, "GatHoney000069");
                    }
                }
                // The code writes to both pohybEntry and pohybEntry + 1, so it relies on NewEntry
                // having created a pair of rows. Both rows get the same goods, warehouse,
                // quantity, batch, product and variant.
                int pohybEntry = pohyb.NewEntry();
                pohyb.Entries.SetItem<int?>(pohybEntry, "zdroj", zbozi);
                pohyb.Entries.SetItem<int?>(pohybEntry + 1, "zdroj", zbozi);
                pohyb.Entries.SetItem<int>(pohybEntry, "sklad", sklad);
                pohyb.Entries.SetItem<int>(pohybEntry + 1, "sklad", sklad);
                pohyb.Entries.SetItem<decimal?>(pohybEntry, "pocet", pocet);
                pohyb.Entries.SetItem<decimal?>(pohybEntry + 1, "pocet", pocet);
                pohyb.Entries.SetItem<int?>(pohybEntry, "sarze", sarze);
                pohyb.Entries.SetItem<int?>(pohybEntry + 1, "sarze", sarze);
                pohyb.Entries.SetItem<int?>(pohybEntry, "vyrobek", vyrobek);
                pohyb.Entries.SetItem<int?>(pohybEntry + 1, "vyrobek", vyrobek);
                pohyb.Entries.SetItem<int?>(pohybEntry, "varianta_zbozi", var);
                pohyb.Entries.SetItem<int?>(pohybEntry + 1, "varianta_zbozi", var);
                // The rows differ in location: the first gets the source location, and the second
                // gets the receiver number prijem.
                pohyb.Entries.SetItem<int?>(pohybEntry, "umisteni", umisteni);
                pohyb.Entries.SetItem<int?>(pohybEntry + 1, "umisteni", prijem);

                //nastavime jeste priznak 
                pohyb.Entries.SetItem<string>(pohybEntry + 1, "zapujcka", "A");

                pohyb.EntriesRelations.AddRelation(22317, aktivita, pohybEntry); // 22317=Zakazka souvisejici na SK_polozka

                string popis = Datastore.GetItemString(e.View[i].Row, "poznamka", "");
                // Only the text before the first newline of poznamka goes to both rows. An empty
                // note gives an empty string, because Split always returns at least one element.
                string[] popisy = popis.Split('\n');
                if (popisy.Length > 0) {
                    pohyb.Entries.SetItem<string>(pohybEntry, "lcs_uda_vnitro_sk_polozka_poznamka", popisy[0]);
                    pohyb.Entries.SetItem<string>(pohybEntry + 1, "lcs_uda_vnitro_sk_polozka_poznamka", popisy[0]);
                }
                int stavreal = Datastore.GetItemInt32(e.View[i].Row, "stav_real", 0);
                // When the row has a stav_real, the state related to it through relation 7710 with
                // the lowest poradi_real is written back to the aktivita's stav_real. If no
                // related state is found, nothing is changed.
                if (stavreal != 0) {
                    ssql = "select top 1 vs.cislo_vztaz_subjektu from lcs.vztahysubjektu vs " +
                         " join lcs.zakazka_stav s on s.cislo_subjektu =vs.cislo_vztaz_subjektu where vs.cislo_subjektu" +
                         "=" + Format.ToSql(stavreal) + " and vs.cislo_vztahu=7710 order by s.poradi_real";
                    int zakazkaStav = SqlSelect.GetInt32(ssql, 0);
                    if (zakazkaStav != 0) SqlSelect.SetAttribute(37, aktivita, "stav_real", false, zakazkaStav);
                }
            }
            // The document is saved and reported in ResultSet only when at least one entry was
            // added.
            if (pohyb.Entries.RowCount() > 0) {
                pohyb.Update();
                this.ResultSet.Add(pohyb.RecordNumber);
            }
        }
    }
}

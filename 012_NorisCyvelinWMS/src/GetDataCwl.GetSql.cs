/*
 * Builds the SQL text that the warehouse handheld screens and lookups run, chosen by a code
 * string. GetSql first resolves the standard function, the movement type and the document class
 * behind the WMS function id, then switches on the code. Most branches return fixed statements
 * with named parameters that the caller binds. The source-document lists ("podklad",
 * "vyber_podklad") instead assemble select, join and where fragments and add class, folder,
 * warehouse and user-state filters. NewSqlForDoklady supplies one shared set of those fragments
 * and can add a value to _sqlParametry, and the group builders also receive that list, so running
 * the statement needs both the text and those values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Noris.Repo;
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.WMS.Stores;
using Noris.Srv;


namespace Noris.Cyvelin.WMS
{
    public partial class GetDataCwl : NrsCowley
    {
        /// <summary>
        /// Relation from a source document of the class to the open document that locks it: none (0),
        /// so no source document shows as locked.
        /// </summary>
        private int VztahSubjektu(int trida) => 0;

        /// <summary>Line type of the source documents listed: '1', as this Cowley's other source lists filter.</summary>
        private string PodkladTyp(int trida) => "1";

        /// <summary>Values of the parameters (@name) of the statement GetSql builds.</summary>
        private readonly List<DbParameter> _sqlParametry = new List<DbParameter>();

        /// <summary>
        /// The shared builder of the open-document list (issues, loans, plan moves of other
        /// classes): open documents whose transport type the function allows, with no picker
        /// assigned, in the target warehouse unless it is implicit, of the function's movement type.
        /// </summary>
        private void NewSqlForDoklady(out string sqlSelect, out string sqlFrom, out string sqlWhere, int funkceWms)
        {
            // The leading space matters: GetSql appends this list after "SELECT DISTINCT
            // h.cislo_subjektu,", so these become columns 2 onward. Only the first 30 characters
            // of the organisation name are kept. The GatWMS codes are used as the column aliases.
            sqlSelect = @" h.reference_subjektu AS 'GatWMS000027',h.datum AS 'GatWMS000037',substring(org.nazev_subjektu,1,30) AS 'GatWMS000069',zd.nazev_subjektu AS 'GatWMS000006', h.datum_plan AS 'GatWMS000038'";
            // These joins add display columns and one test. Each is an outer join, so documents
            // without an organisation, transport mode or target warehouse still appear. vs2 looks
            // for a relation-22688 row that points at the document, and the WHERE tests it further
            // down.
            sqlFrom = @" LEFT OUTER JOIN lcs.vztahysubjektu vs2 ON vs2.cislo_vztahu=22688 AND vs2.cislo_vztaz_subjektu=h.cislo_subjektu LEFT OUTER JOIN lcs.organizace org ON org.cislo_subjektu =h.organizace LEFT OUTER JOIN lcs.zpusob_dopravy zd ON zd.cislo_subjektu =h.zpus_dopravy LEFT OUTER JOIN lcs.subjekty sk2 ON sk2.cislo_subjektu = h.sklad2";
            // Transport-mode test, traced: when the function has no relation-22752 row, vs is
            // null, so isnull(vs..., zd.cislo_subjektu) compares zd with itself and the subquery
            // returns every mode. With relation rows, only the linked modes qualify. A document
            // with no mode always passes. The subquery has its own zd alias, apart from the outer
            // zd join. The caller must bind :funkceWMS.
            sqlWhere = @" h.stav = '0' AND (h.zpus_dopravy IS NULL OR h.zpus_dopravy in  (select zd.cislo_subjektu from lcs.wms_funkce_22 fce left outer join lcs.vztahysubjektu vs on vs.cislo_vztahu=22752 and vs.cislo_subjektu=fce.cislo_subjektu left outer join lcs.zpusob_dopravy zd on zd.cislo_subjektu = isnull(vs.cislo_vztaz_subjektu,zd.cislo_subjektu) where fce.cislo_subjektu = :funkceWMS ))";
            // With "implicitni_sklad2" at 'N', the document's target warehouse must agree with
            // :sklad2. Traced: h.sklad2 5 and :sklad2 5 give 5 = 5; 5 against a null :sklad2 gives
            // 5 = 5 and passes; 5 against 7 gives 5 = 7 and fails; both null give 0 = 0. Any other
            // parameter value leaves the target warehouse unchecked.
            if (WmsFunkceInst.GetParametr(funkceWms, "implicitni_sklad2", "N").Equals("N"))
                sqlWhere += " AND coalesce(h.sklad2, :sklad2, 0) = coalesce(:sklad2, h.sklad2, 0)";
            // Read again here instead of taken from GetSql's local, so the builder works from the
            // function id alone. Convert.ToInt32 throws a FormatException when the text is not an
            // integer. A value of 0 or less adds no filter.
            int typPokladu = Convert.ToInt32(WmsFunkceInst.GetParametr(funkceWms, "druh_sk_pohyb", "0"));
            if (typPokladu > 0)
            {
                // This movement-type filter uses a named placeholder, and its value is placed in
                // _sqlParametry on the next line instead of being pasted into the text.
                sqlWhere += " AND h.druh_sk_pohyb = @druh_sk_pohyb";
                // The name added here must match the placeholder in the text exactly; the
                // statement cannot run unless this entry is bound.
                _sqlParametry.Add(new DbParameter("@druh_sk_pohyb", typPokladu));
            }
            // Keeps only documents with no relation-22688 row from the vs2 join, so a document
            // leaves the list as soon as that relation exists.
            sqlWhere += " AND vs2.cislo_subjektu IS NULL";
            // ORDER BY sits at the end of the WHERE fragment, which works only because GetSql
            // appends sqlWhere as the last piece. Column 2 of the final select is
            // h.reference_subjektu. Column 1 is h.cislo_subjektu, and the warehouse column
            // inserted for all-warehouse functions goes after the reference, not before it.
            sqlWhere += " ORDER BY 2";
        }

        /// <summary>
        /// Builds the SQL text for one handheld screen or lookup code. Most branches return a fixed
        /// statement with named parameters (":sklad", ":userid", ":wms_doklad" and so on) that the
        /// caller binds; a few concatenate values through Format.ToSql. The result depends on the
        /// standard function behind funkceWms, its configured parameters and the class taken from
        /// the user data or the function's source document. An unknown code raises GatWMS022055.
        /// </summary>
        protected virtual string GetSql(string code, int funkceWms, int sklad)
        {
            // Receives the table alias from Globals.GetClassFromClause in the class-based branches
            // ("kontrolni_retezec_filtr", "zakazka").
            string tableAlias;
            int vychoziTrida;
            int vychoziTrida2;
            // Starting empty matters: branches that set sql only under a condition
            // ("select_podklad" without a default, "vykres" without a parameter,
            // "skupina_zbozi_misto" for other classes, an unknown code) return this empty string.
            string sql = string.Empty;
            // The three fragments are filled by the source-document branches and by
            // NewSqlForDoklady, then joined in the "podklad" case. "zakazka" and "22025" reuse
            // them for their own column and join text.
            string sqlSelect = string.Empty;
            string sqlFrom = string.Empty;
            // Starts empty so that PrijemZbozi can build its conditions with +=, each piece ending
            // in AND except the last.
            string sqlWhere = string.Empty;
            // A class passed in the user data wins; the function's source document class is used
            // only when this is zero.
            int trida = this.UserDataParamsTrida;
            // Movement-type filter. It stays 0, meaning no filter, when no function is given.
            int typPokladu = 0;
            WMSFunkce standardFce = WMSFunkce.None;

            // With funkceWms of zero or less, standardFce stays None, typPokladu stays 0 and the
            // class is never filled from the function, so branches that test them fall back to
            // their generic forms.
            if (funkceWms > 0)
            {
                // The configured function is reduced to its standard function, and the branches
                // test that enum instead of the function id. Two configured functions with the
                // same standard function therefore get the same statement shape.
                standardFce = (WMSFunkce)WmsFunkce.GetInfo(funkceWms).BaseFce;
                // GetPodklad supplies the class from the function's source document. Its value
                // drives the class filters, and the code below gives -214 special handling.
                if (trida == 0) trida = this.GetPodklad(funkceWms);
                // The "druh_sk_pohyb" parameter is read as text and converted, so it must hold an
                // integer. 0 means no movement-type filter is added later.
                typPokladu = Convert.ToInt32(WmsFunkceInst.GetParametr(funkceWms, "druh_sk_pohyb", "0"));
                // An info-position function asks for "get_umisteni" but gets the variant that may
                // list locations across all warehouses. The code is rewritten before the switch so
                // that the redirected case is the one matched.
                if (standardFce == WMSFunkce.InfoPozice && code == "get_umisteni")
                    code = "get_umisteni_info";
            }

            // -214 is turned into 214 for the filters on nf.cislo_tridy and the class-folder join,
            // while trida keeps its sign. PresunPodlePlanu tests the signed value (-214 or 211).
            // Other negative values stay negative, so they skip the class filters and the folder
            // check below.
            int tridaAbsolute = trida;
            if (tridaAbsolute == -214)
                tridaAbsolute = Math.Abs(tridaAbsolute);

            // String switch: labels match exactly and case-sensitively, so "Podklad" falls to the
            // default and raises GatWMS022055. Each branch leaves its text in sql, and only the
            // return runs after the switch.
            switch (code)
            {
                // The generic select_0..select_6 slots. The function's own parameter of the same
                // name comes first, then the column of that name in the standard function row.
                case "select_0":
                case "select_1":
                case "select_2":
                case "select_3":
                case "select_4":
                case "select_5":
                case "select_6":
                    // For these codes the whole statement is configuration text. This method adds
                    // nothing to it, so its parameters are whatever that text names.
                    sql = WmsFunkceInst.GetParametr(funkceWms, code, string.Empty);
                    if (string.IsNullOrEmpty(sql))
                    {
                        // The code value is pasted into the statement as a column name. This is
                        // only possible because the case labels limit it to the seven fixed names.
                        string sqlFunkceStd = "select " + code + @" from lcs.wms_funkce_22 f
join lcs.wms_funkce_standard_22 sf on sf.cislo_nonsubjektu=f.standardni_funkce
where f.cislo_subjektu = " + Format.ToSql(funkceWms);
                        // The statement read here comes from configuration and is returned
                        // unchanged. funkceWms is pasted in through Format.ToSql, so this lookup
                        // does not depend on the caller's parameters.
                        sql = SqlSelect.GetString(sqlFunkceStd);
                    }
                    // An error is raised only when neither the function nor its standard function
                    // defines the statement.
                    if (string.IsNullOrEmpty(sql))
                    {
                        // The code name is passed as context for the message. If the call returns
                        // instead of throwing, sql is still empty and the empty string is
                        // returned.
                        Message.ErrorWithContext(0, 0, funkceWms, "GatWMS022175", code);
                    }
                    break;
                // Needs :zasilka. Relations 23409 and 24270 are outer joins on the carrier type,
                // so a type with several rows of one relation returns the shipment row once per
                // combination.
                case "wms_zasilka_info":
                    // The user-defined attribute table of class 1495 is resolved at run time, so
                    // the join below follows whatever table the repository reports.
                    string masterTable = Noris.Repo.Classes.GetInfo(1495).MasterTableUDA;
                    // Each "wms_dotaz_na_*" flag defaults to 'N' when the carrier type has no
                    // attribute row. "sablona" and "kontrolni_retezec_filtr" default to 0 when the
                    // relations are missing.
                    sql = @"SELECT 
z.reference_subjektu, z.nazev_subjektu, z.stav_zasilky, z.sirka, z.vyska, z.hloubka, z.hmotnost, z.manipulacni_jednotka, isnull(vs.cislo_vztaz_subjektu, 0) sablona,
isnull(uda.wms_dotaz_na_sirku, 'N') wms_dotaz_na_sirku,
isnull(uda.wms_dotaz_na_vysku, 'N') wms_dotaz_na_vysku, 
isnull(uda.wms_dotaz_na_hloubku, 'N') wms_dotaz_na_hloubku, 
isnull(uda.wms_dotaz_na_hmotnost, 'N') wms_dotaz_na_hmotnost, 
isnull(uda.wms_dotaz_na_manipupacni_jednotku, 'N') wms_dotaz_na_manipupacni_jednotku,
isnull(uda.wms_dotaz_na_cislo, 'N') wms_dotaz_na_cislo,
isnull(vs2.cislo_vztaz_subjektu, 0) kontrolni_retezec_filtr
FROM lcs.wms_zasilka_22 z
LEFT OUTER JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 23409 and vs.cislo_subjektu = z.druh_prepravy
LEFT OUTER JOIN lcs.vztahysubjektu vs2 ON vs2.cislo_vztahu = 24270 and vs2.cislo_subjektu = z.druh_prepravy
LEFT OUTER JOIN " + masterTable + @" uda ON uda.cislo_subjektu = z.druh_prepravy
WHERE z.cislo_subjektu = :zasilka";
                    break;
                // Both shipment lookups take :podklad and :poradac_zasilek, and relations 22431
                // and 22721 lead from the source document to its shipments. Here TOP 1 has no
                // ORDER BY, so the row returned is any one of the matches. The caller can rely
                // only on whether a row exists.
                case "zasilky_jinych_poradacu":
                    // Finds any live shipment for the source document that lies in a different
                    // shipment folder from :poradac_zasilek. "stornovano is null" skips cancelled
                    // shipments.
                    sql = @"SELECT top 1 s.cislo_subjektu FROM lcs.vztahysubjektu vs JOIN lcs.subjekty s on vs.cislo_vztahu in (22431,22721) and s.cislo_subjektu = vs.cislo_vztaz_subjektu JOIN lcs.zasilka_22 zs on zs.cislo_subjektu = vs.cislo_vztaz_subjektu WHERE zs.stornovano is null and vs.cislo_subjektu = :podklad and s.cislo_poradace <> :poradac_zasilek";
                    break;
                case "posledni_zasilka":
                    // Same relations as the previous case, but limited to the given folder.
                    // Sorting by reference descending returns the highest reference as the "last"
                    // shipment.
                    sql = @"SELECT top 1 s.cislo_subjektu FROM lcs.vztahysubjektu vs JOIN lcs.subjekty s on vs.cislo_vztahu in (22431,22721) and s.cislo_subjektu = vs.cislo_vztaz_subjektu JOIN lcs.zasilka_22 zs on zs.cislo_subjektu = vs.cislo_vztaz_subjektu WHERE zs.stornovano is null and vs.cislo_subjektu = :podklad and s.cislo_poradace = :poradac_zasilek  ORDER BY s.reference_subjektu desc";
                    break;
                // Needs :poradac_zasilek and :podklad. The config join is inner, so no row comes
                // back when the folder has no lcs.zasilky_22_config row or :podklad is not a stock
                // header.
                case "doprava_nova_zasilka":
                    // The transport mode for a new shipment comes from the folder configuration
                    // and is shown next to the one on the issue document. Missing modes come back
                    // as 0 with a null name.
                    sql = @"SELECT k.cislo_poradace as 'poradac_zasilek', isnull(k.zpus_dopravy,0) as 'zpus_dopravy_zasilka', dp.nazev_subjektu as 'zpus_dopravy_zasilka_nazev', isnull(h.zpus_dopravy,0) as 'zpus_dopravy_vydejka', dd.nazev_subjektu as 'zpus_dopravy_vydejka_nazev' FROM lcs.sk_hlavicka h JOIN lcs.zasilky_22_config k on k.cislo_poradace = :poradac_zasilek LEFT OUTER JOIN lcs.zpusob_dopravy dd on dd.cislo_subjektu=h.zpus_dopravy LEFT OUTER JOIN lcs.zpusob_dopravy dp on dp.cislo_subjektu=k.zpus_dopravy WHERE h.cislo_subjektu=:podklad";
                    break;
                // Needs :zasilka and :podklad. The issue is outer-joined, so a missing issue still
                // gives a row with zpus_dopravy_vydejka 0 and a null name. The row is missing only
                // when the shipment's folder has no config row.
                case "doprava_existujici_zasilka":
                    // For an existing shipment, the folder is taken from the shipment's own
                    // subject row rather than from a parameter.
                    sql = @"SELECT k.cislo_poradace as 'poradac_zasilek', isnull(k.zpus_dopravy,0) as 'zpus_dopravy_zasilka' ,dp.nazev_subjektu as 'zpus_dopravy_zasilka_nazev', isnull(h.zpus_dopravy,0) as 'zpus_dopravy_vydejka', dd.nazev_subjektu as 'zpus_dopravy_vydejka_nazev' FROM lcs.subjekty s JOIN lcs.zasilky_22_config k on k.cislo_poradace = s.cislo_poradace LEFT OUTER JOIN lcs.sk_hlavicka h on h.cislo_subjektu=:podklad LEFT OUTER JOIN lcs.zpusob_dopravy dd on dd.cislo_subjektu=h.zpus_dopravy LEFT OUTER JOIN lcs.zpusob_dopravy dp on dp.cislo_subjektu=k.zpus_dopravy WHERE s.cislo_subjektu =:zasilka";
                    break;
                // Needs :wms_doklad. One row is returned per linked shipment, and poradac_zasilek
                // is 0 when the shipment has no subject row.
                case "get_poradac_zasilek":
                    // The WHERE on vs turns the outer join into an inner one, so only shipments
                    // linked through relation 22694 are returned.
                    sql = @"SELECT isnull(s.cislo_poradace,0) as 'poradac_zasilek', z.cislo_subjektu as 'zasilka' FROM lcs.zasilka_22 z LEFT OUTER JOIN lcs.subjekty s on s.cislo_subjektu =z.cislo_subjektu LEFT OUTER JOIN lcs.vztahysubjektu vs on vs.cislo_vztaz_subjektu = z.cislo_subjektu WHERE vs.cislo_vztahu = 22694 and vs.cislo_subjektu =:wms_doklad";
                    break;
                // Needs :wms_doklad on both sides of the full outer join. Traced for one line: 5
                // source units against 3 WMS units gives 2, so the group stays. 5 against 5 gives
                // 0 and the group is dropped. A WMS line with no source line gives 0 - 3 and also
                // stays.
                case "pocet_k_zabaleni_intelek":
                    // Compares source-document quantities with WMS line quantities per source line
                    // and item; the full outer join keeps lines that exist on only one side.
                    // Service and 'U' type cards are excluded, as are lines already linked to a
                    // package (relations 22722/22432). Each surviving group is one line still to
                    // pack.
                    sql = @"SELECT count (*) as 'pocet' FROM (lcs.wms_polozka_22 wp join lcs.wms_doklad_22 d1 on d1.cislo_nonsubjektu=wp.wms_doklad and d1.cislo_nonsubjektu= :wms_doklad ) FULL OUTER JOIN (lcs.sk_polozka p join lcs.wms_doklad_22 d2 on d2.podklad=p.cislo_subjektu and d2.cislo_nonsubjektu= :wms_doklad join lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = p.zdroj and kks.typ_kmen_karta not in ('S','U')) on p.cislo_objektu = wp.podklad_polozka LEFT OUTER JOIN lcs.sk_hlavicka h on h.cislo_subjektu = d2.podklad LEFT OUTER JOIN lcs.objektsubjekt os on os.cislo_vztahu in (22722, 22432) and os.cislo_objektu=p.cislo_objektu WHERE os.cislo_subjektu is null GROUP BY isnull(wp.podklad_polozka, p.cislo_objektu),isnull(wp.zdroj, p.zdroj) HAVING isnull(sum(p.pocet_jednotka),0) - isnull(sum(wp.pocet_jednotka), 0) <>0";
                    break;
                // Needs :vydejka. Worked: with expozitura2 and organizace2 null and expozitura
                // set, the branch becomes the address and its subject name is shown. Several
                // shipment relations repeat the row.
                case "dodaci_adresa":
                    // The delivery address takes the first non-null of branch2, org2, branch and
                    // org. "zabaleno" is 'A' as soon as any shipment relation exists for the
                    // issue.
                    sql = @"SELECT coalesce(h.expozitura2,h.organizace2,h.expozitura,h.organizace) dodaci_adresa, sh.nazev_subjektu dodaci_adresa_nazev, case when vs2.cislo_subjektu IS NULL then 'N' else 'A' end zabaleno FROM lcs.sk_hlavicka h LEFT OUTER JOIN lcs.subjekty sh on sh.cislo_subjektu = coalesce(h.expozitura2,h.organizace2,h.expozitura,h.organizace) LEFT OUTER JOIN lcs.vztahysubjektu vs2 ON vs2.cislo_vztahu in (22431,22721) and vs2.cislo_subjektu=h.cislo_subjektu WHERE h.cislo_subjektu = :vydejka";
                    break;
                // Needs :wms_doklad. The warehouse join is the only inner join, so a document
                // whose sklad has no subject row returns nothing. operace_vp_refer is the id cast
                // to text, not a looked-up reference.
                case "dokladWMS":
                    // Loads one WMS document with the reference texts of every linked subject. All
                    // relations are outer joins, so missing links give nulls. If a relation has
                    // several rows, the document row repeats.
                    sql = @"SELECT d.*, m0.reference_subjektu as prepravni_zarizeni_refer, m1.reference_subjektu as umisteni_1_refer, m2.reference_subjektu as umisteni_2_refer, sd.reference_subjektu as podklad_refer, k.reference_subjektu as zbozi, zas.cislo_subjektu as zasilka, zas.reference_subjektu as zasilka_refer, vp.cislo_subjektu as vyrobni_prikaz, vp.reference_subjektu as vyrobni_prikaz_refer, utvar.reference_subjektu as utvar_refer, nakladovy_okruh.reference_subjektu as nakladovy_okruh_refer, zakazka.reference_subjektu as obchodni_pripad_refer, exped.reference_subjektu as exped_podklad, sklad.reference_subjektu as sklad_refer, sklad2.reference_subjektu as sklad2_refer, vs4.cislo_vztaz_subjektu as operace_vp, cast(vs4.cislo_vztaz_subjektu as varchar) as operace_vp_refer, tbp.reference_subjektu as tr_baleni_slave_refer, tbp.cislo_subjektu as tr_baleni_slave, pdd.reference_subjektu as pdd_refer, pdd.cislo_subjektu as pdd, dp.cislo_subjektu as druh_prepravy, dp.reference_subjektu as druh_prepravy_refer, prijemce.cislo_subjektu as prijemce, prijemce.reference_subjektu as prijemce_refer, expedice.cislo_subjektu as expedice, expedice.reference_subjektu as expedice_refer FROM lcs.wms_doklad_22 d JOIN lcs.subjekty sklad on sklad.cislo_subjektu = d.sklad LEFT OUTER JOIN lcs.misto m0 on m0.cislo_subjektu=d.prepravni_zarizeni LEFT OUTER JOIN lcs.subjekty m1 on m1.cislo_subjektu=d.umisteni_1 LEFT OUTER JOIN lcs.subjekty m2 on m2.cislo_subjektu=d.umisteni_2 LEFT OUTER JOIN lcs.subjekty sd on sd.cislo_subjektu=d.podklad LEFT OUTER JOIN lcs.kmenova_karta_skladu k on k.cislo_subjektu=d.zdroj LEFT OUTER JOIN lcs.vztahysubjektu vs1 on vs1.cislo_vztahu=22694 and vs1.cislo_subjektu=d.cislo_nonsubjektu LEFT OUTER JOIN lcs.subjekty zas on zas.cislo_subjektu=vs1.cislo_vztaz_subjektu LEFT OUTER JOIN lcs.vztahysubjektu vs2 on vs2.cislo_vztahu=22800 and vs2.cislo_subjektu=d.cislo_nonsubjektu LEFT OUTER JOIN lcs.subjekty vp on vp.cislo_subjektu=vs2.cislo_vztaz_subjektu LEFT OUTER JOIN lcs.subjekty utvar on utvar.cislo_subjektu =d.utvar LEFT OUTER JOIN lcs.subjekty nakladovy_okruh on nakladovy_okruh.cislo_subjektu =d.nakladovy_okruh LEFT OUTER JOIN lcs.subjekty zakazka on zakazka.cislo_subjektu =d.obchodni_pripad LEFT OUTER JOIN lcs.vztahysubjektu vs3 on vs3.cislo_vztahu = 22692 and vs3.cislo_vztaz_subjektu= d.podklad LEFT OUTER JOIN lcs.subjekty exped on exped.cislo_subjektu = vs3.cislo_subjektu LEFT OUTER JOIN lcs.subjekty sklad2 on sklad2.cislo_subjektu = d.sklad2 LEFT OUTER JOIN lcs.vztahysubjektu vs4 on vs4.cislo_subjektu = d.cislo_nonsubjektu and vs4.cislo_vztahu = 23024 LEFT OUTER JOIN lcs.vztahysubjektu vs6 on vs6.cislo_subjektu = d.cislo_nonsubjektu and vs6.cislo_vztahu = 23122 LEFT OUTER JOIN lcs.subjekty tbp on tbp.cislo_subjektu=vs6.cislo_vztaz_subjektu LEFT OUTER JOIN lcs.vztahysubjektu vs7 on vs7.cislo_subjektu = d.cislo_nonsubjektu and vs7.cislo_vztahu = 23008 LEFT OUTER JOIN lcs.subjekty pdd on pdd.cislo_subjektu=vs7.cislo_vztaz_subjektu LEFT OUTER JOIN lcs.vztahysubjektu vs8 on vs8.cislo_subjektu = d.cislo_nonsubjektu and vs8.cislo_vztahu = 23417 LEFT OUTER JOIN lcs.subjekty dp on dp.cislo_subjektu=vs8.cislo_vztaz_subjektu LEFT OUTER JOIN lcs.vztahysubjektu vs9 on vs9.cislo_subjektu = d.cislo_nonsubjektu and vs9.cislo_vztahu = 23585 LEFT OUTER JOIN lcs.subjekty expedice on expedice.cislo_subjektu=vs9.cislo_vztaz_subjektu LEFT OUTER JOIN lcs.vztahysubjektu vs10 on vs10.cislo_subjektu = d.cislo_nonsubjektu and vs10.cislo_vztahu = 23744 LEFT OUTER JOIN lcs.subjekty prijemce on prijemce.cislo_subjektu=vs10.cislo_vztaz_subjektu WHERE d.cislo_nonsubjektu=:wms_doklad";
                    break;
                // Needs :wms_polozka. Every join is an outer join on a key, so an existing line
                // returns one row and an unknown id returns none.
                case "polozkaWMS":
                    // Loads one WMS line with the reference texts of the linked entities.
                    // operace_vp is cast to varchar so it can be shown as its own reference text.
                    sql = @"SELECT p.*,m0.reference_subjektu as umisteni_1_refer, m1.reference_subjektu as umisteni_2_refer, k.reference_subjektu as zdroj_refer, mj.reference_subjektu as merna_jednotka_refer, z.reference_subjektu as obchodni_pripad_refer, nor.reference_subjektu as jakost_refer, v.reference_subjektu as varianta_zbozi_refer, uzid.reference_subjektu as uz_id1_refer, utvar.reference_subjektu as utvar_refer, nakladovy_okruh.reference_subjektu as nakladovy_okruh_refer, vp.cislo_subjektu as vyrobni_prikaz, vp.reference_subjektu as vyrobni_prikaz_refer, p.operace_vp as operace_vp, cast(p.operace_vp as varchar) as operace_vp_refer, kc.cislo_subjektu as katalogove_cislo, kc.reference_subjektu as katalogove_cislo_refer, baleni.cislo_subjektu as baleni, baleni.reference_subjektu as baleni_refer, podklad.reference_subjektu as podklad_refer FROM lcs.wms_polozka_22 p LEFT OUTER JOIN lcs.misto m0 on m0.cislo_subjektu=p.umisteni_1 LEFT OUTER JOIN lcs.misto m1 on m1.cislo_subjektu=p.umisteni_2 LEFT OUTER JOIN lcs.kmenova_karta_skladu k on k.cislo_subjektu=p.zdroj LEFT OUTER JOIN lcs.merna_jednotka mj on mj.cislo_subjektu=p.merna_jednotka LEFT OUTER JOIN lcs.zakazka z on z.cislo_subjektu = p.obchodni_pripad LEFT OUTER JOIN lcs.norma nor on nor.cislo_subjektu = p.jakost LEFT OUTER JOIN lcs.varianta_zbozi v on v.cislo_subjektu = p.varianta_zbozi LEFT OUTER JOIN lcs.subjekty uzid on uzid.cislo_subjektu = p.uz_id1 LEFT OUTER JOIN lcs.subjekty utvar on utvar.cislo_subjektu =p.utvar LEFT OUTER JOIN lcs.subjekty nakladovy_okruh on nakladovy_okruh.cislo_subjektu =p.nakladovy_okruh LEFT OUTER JOIN lcs.subjekty podklad on podklad.cislo_subjektu = p.podklad LEFT OUTER JOIN lcs.subjekty vp on vp.cislo_subjektu  = p.vyrobni_prikaz LEFT OUTER JOIN lcs.katalogove_cislo kc on kc.cislo_subjektu  = p.katalogove_cislo LEFT OUTER JOIN lcs.subjekty baleni on baleni.cislo_subjektu  = p.baleni WHERE p.cislo_nonsubjektu= :wms_polozka";
                    break;
                // Needs :prepravni_zarizeni. Worked: stock rows of 3 and 2, with 1 extra on one of
                // them, give 6. A device with no rows gives 0, because both sums are wrapped in
                // isnull.
                case "volny_vozik":
                    // Stock on a transport device is counted as recorded stock plus the WMS
                    // "extra" quantity. The location must belong to the same warehouse as the
                    // stock row.
                    sql = @"SELECT isnull(sum(stav.pocet_stav),0) + isnull(sum(ur.pocet_navic),0) as 'pocet_stav'
FROM lcs.stav_sk_rozpad stav
JOIN lcs.misto m on m.sklad = stav.sklad and m.cislo_subjektu=stav.umisteni
LEFT OUTER JOIN lcs.wms_uda_stav_sk_rozpad_22 ur on ur.cislo_nonsubjektu = stav.cislo_nonsubjektu 
WHERE m.cislo_subjektu= :prepravni_zarizeni";
                    break;
                // Needs :prepravni_zarizeni and :zdroj. With no qualifying row, the count is 0 and
                // cislo_nonsubjektu is null.
                case "pocet_na_voziku":
                    // Counts stock rows of the item on the device that hold recorded or extra
                    // quantity. The highest row id is returned so a single row can be reused.
                    sql = @"SELECT count(*) as 'pocet_rozpadu', max(r1.cislo_nonsubjektu) as 'cislo_nonsubjektu'
FROM lcs.stav_sk_rozpad r1
LEFT OUTER JOIN lcs.wms_uda_stav_sk_rozpad_22 ur1 on ur1.cislo_nonsubjektu = r1.cislo_nonsubjektu 
WHERE r1.umisteni= :prepravni_zarizeni
and r1.zdroj = :zdroj
and (r1.pocet_stav>0 OR ur1.pocet_navic>0)";
                    break;
                // Needs :wms_doklad and :misto. The stock-card and master-card joins are inner, so
                // a stock row that lacks either is not listed.
                case "hromadny_presun":
                    // Lists every non-empty stock row at the location within the warehouse of the
                    // given WMS document. The unit comes from the stock card, else from the master
                    // card.
                    sql = @"SELECT r.zdroj,isnull(r.pocet_stav,0) as 'pocet',isnull(ur.pocet_navic,0) as 'navic',isnull(st.merna_jednotka,kks.merna_jednotka) as 'mj',r.vyrobek as 'vc',r.sarze as 'sarze' FROM lcs.stav_sk_rozpad r JOIN lcs.wms_doklad_22 wd on wd.cislo_nonsubjektu = :wms_doklad JOIN lcs.stav_sk st on st.cislo_nonsubjektu=r.stav_skladu JOIN lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = r.zdroj LEFT OUTER JOIN lcs.wms_uda_stav_sk_rozpad_22 ur on ur.cislo_nonsubjektu = r.cislo_nonsubjektu WHERE r.sklad= wd.sklad and (r.pocet_stav<>0 OR isnull(ur.pocet_navic,0)<>0) and r.umisteni= :misto";
                    break;
                // Needs :wms_doklad. The statement is built in two parts because the item
                // condition has to sit inside the ON clause of the document join. The second part
                // then continues with the line join and the WHERE.
                case "kontrola_zbozi_pozice":
                    // Counts rows whose counted quantity differs from stock at the document's
                    // position. The item join is added only for the item-at-position check;
                    // otherwise every item at the position counts.
                    sql = @"SELECT count(*) as 'pocet' FROM lcs.stav_sk_rozpad r LEFT OUTER JOIN lcs.wms_doklad_22 d on d.sklad=r.sklad and isnull(r.umisteni,0)=isnull(d.umisteni_1,0)";
                    if (standardFce == WMSFunkce.KontrolaZboziNaPozici)
                        sql += @" and d.zdroj = r.zdroj";
                    // Rows with no counted line compare 0 with stock, so unvisited stock shows up
                    // as a difference.
                    sql += @" LEFT OUTER JOIN lcs.wms_polozka_22 p on p.rozpad=r.cislo_nonsubjektu and p.wms_doklad=d.cislo_nonsubjektu WHERE d.cislo_nonsubjektu = :wms_doklad and (r.pocet_stav>0 OR p.cislo_nonsubjektu is not null) and isnull(p.pocet,0)-r.pocet_stav <> 0 ";
                    break;
                // The remaining-quantity checks below need :podklad, :wms_doklad, :wms_polozka and
                // either :objekt or :zdroj. If no source line matches, the first subquery is null
                // and so is the result. If :wms_polozka is bound as null, the <> test is never
                // true, so the second sum is 0.
                case "kontrola_mnozstvi_jedno":
                    // Remaining quantity for one source line = ordered minus what other lines of
                    // this WMS document already hold. For example, 10 ordered and 4 on other lines
                    // gives 6. The line being edited is excluded so that its own value is not
                    // counted twice.
                    sql = @"SELECT (select sum(sp.pocet) from lcs.sk_polozka sp where sp.cislo_subjektu=:podklad and sp.cislo_objektu =:objekt)-(select isnull(sum(wp.pocet),0) from lcs.wms_polozka_22 wp where wp.wms_doklad= :wms_doklad and wp.cislo_nonsubjektu <> :wms_polozka and wp.podklad_polozka= :objekt)";
                    break;
                // Worked: two source lines of one item with 4 and 6 ordered give 10. If other WMS
                // lines of that item hold 7, then 3 remain.
                case "get_mnozstvi_zbozi":
                    // Same calculation aggregated by item instead of by source line.
                    sql = @"SELECT (select sum(sp.pocet) from lcs.sk_polozka sp where sp.cislo_subjektu= :podklad and sp.zdroj =:zdroj)-(select isnull(sum(wp.pocet),0) from lcs.wms_polozka_22 wp where wp.wms_doklad= :wms_doklad and wp.cislo_nonsubjektu <> :wms_polozka and wp.zdroj =:zdroj)";
                    break;
                // Worked: 10 ordered and 2 cancelled give 8. With 3 on other lines, 5 remain.
                case "22009_kontrola1":
                    // Variant for documents with cancellations: cancelled quantity is taken off
                    // the ordered quantity first.
                    sql = @"SELECT (select sum(sp.pocet -sp.pocet_stornovano) from lcs.sk_polozka sp where sp.cislo_subjektu=:podklad and sp.cislo_objektu = :objekt)-(select isnull(sum(wp.pocet),0) from lcs.wms_polozka_22 wp where wp.wms_doklad= :wms_doklad and wp.cislo_nonsubjektu <> :wms_polozka and wp.podklad_polozka= :objekt)";
                    break;
                // Same as 22009_kontrola1, but summed over every source line of :zdroj.
                case "22009_kontrola2":
                    sql = @"SELECT (select sum(sp.pocet -sp.pocet_stornovano) from lcs.sk_polozka sp where sp.cislo_subjektu= :podklad and sp.zdroj = :zdroj)-(select isnull(sum(wp.pocet),0) from lcs.wms_polozka_22 wp where wp.wms_doklad= :wms_doklad and wp.cislo_nonsubjektu <> :wms_polozka  and wp.zdroj = :zdroj )";
                    break;
                // Worked: 10 issued and 4 returned give 6. With nothing on other lines, 6 remain.
                case "22019_kontrola1":
                    // Variant on internal issue lines: quantity already returned is taken off.
                    sql = @"SELECT (select sum(sp.pocet - sp.mnozstvi_vraceno) from lcs.vnitro_sk_polozka sp where sp.cislo_subjektu=:podklad and sp.cislo_objektu =:objekt)-(select isnull(sum(wp.pocet),0) from lcs.wms_polozka_22 wp where wp.wms_doklad= :wms_doklad and wp.cislo_nonsubjektu <> :wms_polozka and wp.podklad_polozka= :objekt)";
                    break;
                // Item-level form of 22019_kontrola1, summed over every internal line of :zdroj.
                case "22019_kontrola2":
                    sql = @"SELECT (select sum(sp.pocet - sp.mnozstvi_vraceno) from lcs.vnitro_sk_polozka sp where sp.cislo_subjektu= :podklad and sp.zdroj =:zdroj)-(select isnull(sum(wp.pocet),0) from lcs.wms_polozka_22 wp where wp.wms_doklad= :wms_doklad and wp.cislo_nonsubjektu <> :wms_polozka and wp.zdroj =:zdroj)";
                    break;
                // Needs :sklad and :misto_refer. A reference that belongs to another warehouse, or
                // to a location that is not storable, gives no row.
                case "retrieve_umisteni":
                    sql = @"SELECT cislo_subjektu FROM lcs.misto WHERE sklad  = :sklad and skladovatelne_misto = 'A' and reference_subjektu= :misto_refer";
                    break;
                // Needs :podklad. The outer join keeps a row with a null position when the related
                // subject is not a location. Several relations give several rows.
                case "navazana_pozice":
                    // The position linked to a source document through relation 22692.
                    sql = @"SELECT m.cislo_subjektu, m.reference_subjektu as 'pozice' FROM lcs.vztahysubjektu vs LEFT OUTER JOIN lcs.misto m on m.cislo_subjektu =vs.cislo_subjektu WHERE vs.cislo_vztahu = 22692 and cislo_vztaz_subjektu = :podklad";
                    break;
                // Each of these three lookups returns the item of one line, or no row for an
                // unknown key.
                case "zdroj_from_objekt":
                    sql = @"SELECT p.zdroj FROM lcs.sk_polozka p WHERE p.cislo_objektu=:objekt";
                    break;
                case "zdroj_from_polozka":
                    sql = @"SELECT zdroj FROM lcs.wms_polozka_22 WHERE cislo_nonsubjektu=:wms_polozka";
                    break;
                case "zdroj_from_polozka_vnitro":
                    sql = @"SELECT p.zdroj FROM lcs.vnitro_sk_polozka p WHERE p.cislo_objektu=:objekt";
                    break;
                // Needs :podklad. Worked: a document in a folder of class 211 returns 211. A
                // folder with no lcs.poradace row returns 0, and an unknown document returns no
                // row.
                case "trida_from_podklad":
                    sql = @"SELECT isnull(p.cislo_tridy,0) as 'trida' FROM lcs.sk_hlavicka sh LEFT OUTER JOIN lcs.poradace p on p.cislo_poradace = sh.cislo_poradace WHERE sh.cislo_subjektu =:podklad";
                    break;
                // Needs :podklad. The inner join drops the row when the document has no warehouse.
                case "sklad_from_podklad":
                    sql = @"SELECT h.sklad,s.reference_subjektu nazev FROM lcs.sk_hlavicka h JOIN lcs.subjekty s on s.cislo_subjektu =h.sklad WHERE h.cislo_subjektu =:podklad";
                    break;
                // Needs :podklad. The result is grouped by source line, so each unpicked line
                // gives its own row. Worked: a line quantity of 10 with realised plan quantities 4
                // and 3 gives 10 - 7 = 3, so the line is listed. min(skp.pocet) is used because
                // the line quantity repeats once per joined WMS row.
                case "kontrola_vychystani":
                    // Counts unpicked lines of a source document: quantity minus realised plan
                    // quantity > 0. Service/'U' items and lines already linked through relations
                    // 22432/22722/7369 are ignored. Zero means picking is complete.
                    sql = @"SELECT count(*) as 'pocet' FROM lcs.sk_polozka skp JOIN lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = skp.zdroj and kks.typ_kmen_karta not in ('U','S') LEFT OUTER JOIN lcs.wms_polozka_22 p on p.podklad_polozka = skp.cislo_objektu and p.typ = 'P' LEFT OUTER JOIN lcs.objektsubjekt os on os.cislo_objektu =skp.cislo_objektu and os.cislo_dokladu =skp.cislo_subjektu and cislo_vztahu in(22432,22722,7369) WHERE skp.status_dokladu = '1' and os.cislo_objektu is null and skp.cislo_subjektu= :podklad GROUP BY skp.cislo_objektu HAVING isnull(min(skp.pocet), 0) - isnull(sum(p.pocet_real),0) >0";
                    break;
                // Needs :zasilka. The master-card join is inner and excludes 'U' and 'S' cards, so
                // such lines never block closing. DISTINCT leaves one reference per issue.
                case "kontrola_uzavreni_zasilky":
                    // Returns the references of issues in the shipment that still have a stock
                    // line without a package link (relation 22432).
                    sql = @"SELECT DISTINCT h.reference_subjektu FROM lcs.sk_polozka p LEFT OUTER JOIN lcs.objektsubjekt os on os.cislo_dokladu = p.cislo_subjektu and os.cislo_objektu=p.cislo_objektu  and os.cislo_vztahu = 22432 LEFT OUTER JOIN lcs.vztahysubjektu vs on vs.cislo_subjektu = p.cislo_subjektu and vs.cislo_vztahu in (22431,22721) LEFT OUTER JOIN lcs.sk_hlavicka h on h.cislo_subjektu = vs.cislo_subjektu JOIN lcs.kmenova_karta_skladu kks on kks.cislo_subjektu =p.zdroj and kks.typ_kmen_karta not in('U', 'S') WHERE os.cislo_subjektu is null and vs.cislo_vztaz_subjektu =:zasilka";
                    break;
                // Needs :podklad. An issue with several such WMS documents is returned once per
                // document, because there is no DISTINCT.
                case "souvisejici_vydejky_balene":
                    // Related issues already processed by a function of standard 22102.
                    sql = @"SELECT sv.souvisejici FROM lcs.souvisejici_vydejky_22 sv JOIN (lcs.wms_doklad_22 d JOIN lcs.wms_funkce_22 f ON f.cislo_subjektu= d.wms_funkce and f.standardni_funkce=22102) ON d.podklad = sv.souvisejici WHERE sv.vydejka =:podklad";
                    break;
                // Needs :podklad. The WHERE on d.cislo_nonsubjektu being null turns the outer join
                // into an anti-join.
                case "souvisejici_vydejky_nebalene":
                    // Related issues not yet processed by any standard 22102 function.
                    sql = @"SELECT sv.souvisejici FROM lcs.souvisejici_vydejky_22 sv LEFT OUTER JOIN (lcs.wms_doklad_22 d JOIN lcs.wms_funkce_22 f ON f.cislo_subjektu= d.wms_funkce and f.standardni_funkce=22102) ON d.podklad = sv.souvisejici WHERE d.cislo_nonsubjektu is null and sv.vydejka =:podklad";
                    break;
                // Needs :zasilka. The shipment's issues are found through relations 22431 and
                // 22721, and their related issues are then checked the same way.
                case "kontrola_vydejky_nebalene":
                    // Related issues of a whole shipment not yet processed by standard 22102.
                    sql = @"SELECT DISTINCT sv.souvisejici FROM lcs.souvisejici_vydejky_22 sv JOIN lcs.vztahysubjektu vs on vs.cislo_subjektu = sv.vydejka and vs.cislo_vztahu in (22431,22721) LEFT OUTER JOIN (lcs.wms_doklad_22 d JOIN lcs.wms_funkce_22 f ON f.cislo_subjektu= d.wms_funkce and f.standardni_funkce=22102) ON d.podklad = sv.souvisejici WHERE d.cislo_nonsubjektu is null and vs.cislo_vztaz_subjektu =:zasilka";
                    break;
                // This group of lookups each take :wms_doklad and read only the WMS line table.
                case "polozek_na_dokladu":
                    sql = @"SELECT cislo_nonsubjektu FROM lcs.wms_polozka_22 WHERE wms_doklad = :wms_doklad";
                    break;
                case "polozky_zavedeno":
                    sql = @"SELECT count(*) as 'pocet' FROM lcs.wms_polozka_22 p WHERE p.stav ='Z' and p.wms_doklad = :wms_doklad";
                    break;
                // Returns one line whose type is not 'Z'. No row means that every line of the
                // document has type 'Z'.
                case "nenacteno":
                    sql = @"SELECT top 1 cislo_nonsubjektu FROM lcs.wms_polozka_22 WHERE typ <> 'Z' and wms_doklad = :wms_doklad";
                    break;
                case "pocet_realizovano_presunuto":
                    sql = @"SELECT count(*) as 'pocet' FROM lcs.wms_polozka_22 WHERE wms_doklad =:wms_doklad and stav <> 'Z'";
                    break;
                // Needs :wms_doklad. Returns the function that the document was started with.
                case "22012_headerstart":
                    sql = @"SELECT wms_funkce FROM lcs.wms_doklad_22 WHERE cislo_nonsubjektu= :wms_doklad";
                    break;
                // Needs :sklad and :doklad_refer. The reference must match exactly within that
                // warehouse.
                case "doklad_barcode":
                    sql = @"SELECT cislo_subjektu FROM lcs.sk_hlavicka WHERE sklad = :sklad and reference_subjektu =:doklad_refer";
                    break;
                case "nepresunuto_plan":
                    // Plan lines where plan ≠ done + not found. Nulls count as 0, so a plan of 5
                    // with 3 done and 2 not found is settled.
                    sql = @"SELECT count(*) pocet FROM lcs.wms_polozka_22 WHERE isnull(pocet_plan,0) <> (isnull(pocet,0) + isnull(pocet_nenalezeno,0)) and typ ='P' and wms_doklad = :wms_doklad";
                    break;
                // Needs :podklad and :wms_doklad. Worked for a loan return: 5 loaned with 3
                // already on this WMS document leaves 2, so the line counts.
                case "je_vydano_vracenka":
                    // Loan returns compare against the loaned quantity on stock lines. Other
                    // functions use internal lines of type '1' in base units.
                    if (standardFce == WMSFunkce.VraceniZapujcky)
                        sql = @"SELECT count(*) as 'pocet' FROM lcs.sk_polozka sp WHERE sp.cislo_subjektu= :podklad and (sp.pocet_zapujceno-(select isnull(sum(wp.pocet),0) from lcs.wms_polozka_22 wp where wp.podklad_polozka=sp.cislo_objektu and wp.wms_doklad= :wms_doklad ))>0";
                    else
                        sql = @"SELECT count(*) as 'pocet' FROM lcs.vnitro_sk_polozka sp WHERE sp.typ ='1' and sp.cislo_subjektu= :podklad and (sp.pocet_jednotka-(select isnull(sum(wp.pocet_jednotka),0) from lcs.wms_polozka_22 wp where wp.podklad_polozka=sp.cislo_objektu and wp.wms_doklad= :wms_doklad ))>0";
                    break;
                // Needs :podklad and :wms_doklad. Worked: 10 ordered, 2 cancelled and 8 on the WMS
                // document leave 0, so the line is settled and not counted. The master-card outer
                // join does not remove rows.
                case "je_vydano_storno":
                    sql = @"SELECT COUNT(*) as 'pocet' FROM lcs.sk_polozka sp
                        LEFT OUTER JOIN lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = sp.zdroj                        
                        WHERE sp.cislo_subjektu= :podklad 
                        and (sp.pocet-sp.pocet_stornovano-(select isnull(sum(wp.pocet),0) 
                        from lcs.wms_polozka_22 wp where wp.podklad_polozka=sp.cislo_objektu and wp.wms_doklad= :wms_doklad ))>0";
                    break;
                // Like je_vydano_storno, but compared against pocet_kontrola with no cancellation
                // deducted.
                case "je_vydano_rezervace":
                    sql = @"SELECT COUNT(*) as 'pocet' FROM lcs.sk_polozka sp
                        LEFT OUTER JOIN lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = sp.zdroj                        
                        WHERE sp.cislo_subjektu= :podklad 
                        and (sp.pocet_kontrola-(select isnull(sum(wp.pocet),0) 
                        from lcs.wms_polozka_22 wp where wp.podklad_polozka=sp.cislo_objektu and wp.wms_doklad= :wms_doklad ))>0";
                    break;
                // Needs :wms_doklad. Worked: a packing line of 6 with 6 on the WMS document gives
                // 0 and is not counted; with 4 on it, the result is 2 and the line counts.
                case "je_vydano":
                    // Only lines flagged for packing and not yet in a package count. A count above
                    // zero means something is still to issue.
                    sql = @"SELECT count(*) as 'pocet'
FROM lcs.wms_doklad_22 d
JOIN lcs.sk_polozka_baleni_22 sp ON sp.cislo_subjektu = d.podklad AND sp.baleni is null AND sp.balit = 'A'
WHERE(sp.pocet - (select isnull(sum(wp.pocet), 0) from lcs.wms_polozka_22 wp where wp.podklad_polozka = sp.cislo_objektu and wp.wms_doklad = d.cislo_nonsubjektu)) > 0
AND d.cislo_nonsubjektu = :wms_doklad";
                    break;
                // Needs :misto. Counts rows at the location whose extra quantity is above 0. The
                // location join is inner, so an unknown location gives 0.
                case "mnozstvi_navic_vydej_pozice":
                    sql = @"SELECT count(*) as 'pocet' FROM lcs.uda_stav_sk_rozpad u JOIN lcs.stav_sk_rozpad r on r.cislo_nonsubjektu = u.cislo_nonsubjektu JOIN lcs.misto m on m.cislo_subjektu = r.umisteni WHERE u.pocet_navic>0 and r.umisteni = :misto";
                    break;
                // Needs :sklad, :zdroj and :misto. Grouping by item and units gives one row for
                // the location, and an unknown location gives no row. Worked: 12 in stock with a
                // factor of 0.5 from lcs.nf_get_prepocet_mj gives 6. A null factor gives 0 through
                // the isnull.
                case "inventurni_mnozstvi":
                    // Location stock is converted into the customer unit. The customer unit falls
                    // back through the stock card and the master card to the base unit. The outer
                    // joins keep a row for an empty location with a quantity of 0.
                    sql = @"SELECT isnull(sum(rozpad.pocet_stav) * lcs.nf_get_prepocet_mj(mj_odb.cislo_subjektu, mj.cislo_subjektu, kks.cislo_subjektu),0) as pocet_odb, isnull(uda_m.wms_typ,'') as wms_typ FROM lcs.misto m  LEFT OUTER JOIN lcs.wms_uda_misto_22 uda_m on uda_m.cislo_subjektu=m.cislo_subjektu LEFT OUTER JOIN lcs.stav_sk_rozpad rozpad on rozpad.sklad= :sklad and rozpad.zdroj= :zdroj and rozpad.umisteni=m.cislo_subjektu LEFT OUTER JOIN lcs.stav_sk stav on stav.zdroj=rozpad.zdroj and stav.sklad=rozpad.sklad  LEFT OUTER JOIN lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = stav.zdroj  LEFT OUTER JOIN lcs.merna_jednotka mj_odb on mj_odb.cislo_subjektu = coalesce(stav.merna_jednotka_odberatel, kks.merna_jednotka_odberatel, stav.merna_jednotka, kks.merna_jednotka)  LEFT OUTER JOIN lcs.merna_jednotka mj on mj.cislo_subjektu = isnull(stav.merna_jednotka,kks.merna_jednotka)  WHERE m.cislo_subjektu=:misto GROUP BY kks.cislo_subjektu, mj_odb.cislo_subjektu, mj.cislo_subjektu,uda_m.wms_typ";
                    break;
                // Needs :login and :domain. The default module must be active; otherwise the modul
                // columns are null while the user row is still returned.
                case "userinfo":
                    // The cross join to the module config assumes that table has exactly one row.
                    // The message template defaults to 22318 and the interval to 0. A null domain
                    // matches an empty :domain.
                    sql = @"SELECT DISTINCT
isnull(u.osoba, 0) as 'userid',
s.nazev_subjektu as 'username',
mzs.cislo_subjektu as 'modul',
mzs.reference_subjektu as 'modul_refer',
mzs.nazev_subjektu as 'modul_nazev',
szs.cislo_subjektu as 'sklad',
szs.reference_subjektu as 'sklad_refer',
szs.nazev_subjektu as 'sklad_nazev',
isnull(mc.interval_zprav_wms, 0) as 'interval_zprav_wms',
isnull(mc.sablona_zprav_wms, 22318) as 'sablona_zprav_wms'
FROM lcs.noris_user u 
JOIN lcs.subjekty s on s.cislo_subjektu = u.osoba
JOIN lcs.wms_modul_config_22 mc on 1=1
LEFT OUTER JOIN lcs.wms_modul_22_hlavicka mz on mz.aktivni = 'A' and  mz.cislo_subjektu = lcs.nf_wms_vychozi_modul_22 (u.osoba)
LEFT OUTER JOIN lcs.subjekty mzs on mzs.cislo_subjektu=mz.cislo_subjektu
LEFT OUTER JOIN lcs.subjekty szs on szs.cislo_subjektu = lcs.nf_wms_vychozi_sklad_22 (u.osoba)
WHERE u.login = :login and isnull(u.domena, '') = :domain";
                    break;
                case "verze_noris":
                    // Runs a stored procedure instead of a select, so the result set is whatever
                    // lcs.nsp_wms_version returns.
                    sql = @"execute lcs.nsp_wms_version";
                    break;
                case "server_date":
                    // Reads the database server's clock, not the handheld's.
                    sql = @"select getdate() as server_date";
                    break;
                case "nazev_skladu":
                    // Needs :sklad. Returns the warehouse reference under the column name nazev.
                    sql = @"SELECT reference_subjektu as 'nazev' FROM lcs.subjekty WHERE cislo_subjektu =:sklad";
                    break;
                case "je_pozice_kardex":
                    // Returns a single literal column, so the screen always gets one row 'A' or
                    // 'N'. 'A' requires Kardex support on, a position id in the user data, a
                    // warehouse found for it, and both the warehouse and the position marked as
                    // Kardex.
                    string jeKardex = "N";
                    // The Kardex check runs in C#, not in SQL, so only its outcome reaches the
                    // statement.
                    if (WmsConfig.Current.podpora_kardex)
                    {
                        // The position id comes from the first user-data row, with 0 as the
                        // fallback when it is missing.
                        int pozice = UserDataParams.GetItemInt32(0, "pozice", 0);
                        if (pozice > 0)
                        {
                            // Reads the position's sklad attribute. A value of 0 or less ends the
                            // check with 'N'.
                            int skladId = SqlSelect.GetAttributeInt32(414, pozice, "sklad");
                            if (skladId > 0)
                            {
                                // && stops after the warehouse test, so Kardex.JePoziceKardex runs
                                // only for a Kardex warehouse.
                                if (Kardex.JeSkladKardex(skladId) && Kardex.JePoziceKardex(pozice))
                                    jeKardex = "A";
                            }
                        }
                    }
                    // The value is pasted into the text, so this statement needs no parameters.
                    sql = @"SELECT " + Format.ToSql(jeKardex) + " as kardex";
                    break;
                // Needs :sklad, :userid and :modul, while the language id is pasted into the text.
                // One row is returned per menu line of the module, ordered by line number.
                case "create_menu":
                    // A menu item is shown in the warehouse when it has no warehouse link
                    // (relation 23588) or is linked to :sklad. Only active functions the user may
                    // use are listed. Names are translated into the current language when a
                    // translation exists.
                    sql = @"SELECT DISTINCT p.cislo_radky, p.wms_funkce as 'funkce', isnull(cjn.nazev_cij, s.nazev_subjektu) as 'funkce_nazev', p.hotkey, p.zobrazit_v_menu, f.standardni_funkce,
case when isnull(os.cislo_subjektu, :sklad) = :sklad then 'A' else 'N' end 'zobrazit_na_sklade'
FROM lcs.wms_modul_22_polozka p
JOIN (lcs.wms_funkce_22 f join lcs.subjekty s on s.cislo_subjektu = f.cislo_subjektu) on p.wms_funkce = f.cislo_subjektu
LEFT OUTER JOIN (lcs.cizjaznaz cjn JOIN lcs.subjekty j ON cjn.jazyk = j.cislo_subjektu AND j.reference_subjektu = " + Format.ToSql(Noris.Srv.gCache.LangID) + @") ON cjn.subjekt_cij = f.cislo_subjektu
JOIN lcs.wms_funkce_standard_22 std on std.cislo_nonsubjektu = f.standardni_funkce
LEFT OUTER JOIN lcs.objektsubjekt os on os.cislo_vztahu = 23588 and os.cislo_dokladu = p.cislo_subjektu and os.cislo_objektu = p.cislo_objektu
WHERE f.aktivni = 'A'
and p.wms_funkce in (select cislo_subjektu from lcs.nf_wms_dostupne_funkce_22 (:userid))
and p.cislo_subjektu = :modul
ORDER BY p.cislo_radky";
                    break;
                case "klik_rozpracovano":
                    // Needs :wms_doklad. The function and subject joins are inner, so a document
                    // whose function row is missing returns nothing.
                    sql = @"SELECT d.cislo_nonsubjektu, f.cislo_subjektu as 'funkce', s.nazev_subjektu as 'funkce_nazev', f.standardni_funkce, d.sklad, sklad.reference_subjektu as 'sklad_refer', d.operator, d.podklad FROM lcs.wms_doklad_22 d JOIN lcs.wms_funkce_22 f join lcs.subjekty s on s.cislo_subjektu=f.cislo_subjektu on f.cislo_subjektu=d.wms_funkce LEFT OUTER JOIN lcs.subjekty sklad on d.sklad = sklad.cislo_subjektu WHERE d.cislo_nonsubjektu=:wms_doklad";
                    break;
                case "xml_params":
                    // Needs :funkceWMS. Returns the raw parameter text together with the standard
                    // function.
                    sql = @"SELECT f.parametry, f.standardni_funkce FROM lcs.wms_funkce_22 f WHERE f.cislo_subjektu= :funkceWMS";
                    break;
                case "wms_config":
                    // No filter: every module configuration row is returned.
                    sql = @"SELECT * FROM lcs.wms_modul_config_22";
                    break;
                case "stdfunkce_from_funkceWMS":
                    sql = @"SELECT f.standardni_funkce FROM lcs.wms_funkce_22 f WHERE f.cislo_subjektu=:funkceWMS";
                    break;
                case "mnozstvi_rozpad":
                    // Needs :zdroj, :sklad, :misto, :vyrobni_cislo, :sarze, :varianta,
                    // :obchodni_pripad and :exspirace. A batch or serial test applies only when
                    // the stock card tracks it, so with sledovat_sarze 'N' any batch matches. A
                    // :misto of 0 matches rows with no location, and a null expiry on both sides
                    // meets at '1950.01.01'.
                    sql = @"SELECT count(*) as 'pocet', isnull(sum(r.pocet_stav),0) as 'stavem',isnull(sum(ur.pocet_navic),0) as 'navic', isnull(sum(ur.pocet_zamceno),0) as 'zamceno' FROM lcs.stav_sk_rozpad r JOIN lcs.stav_sk sk on r.stav_skladu = sk.cislo_nonsubjektu LEFT OUTER JOIN lcs.vyrobni_cislo vc on vc.zdroj= r.zdroj and vc.typ='V' and vc.reference_subjektu=:vyrobni_cislo LEFT OUTER JOIN lcs.vyrobni_cislo sarze on sarze.zdroj= r.zdroj and sarze.typ='S' and sarze.reference_subjektu=:sarze LEFT OUTER JOIN lcs.wms_uda_stav_sk_rozpad_22 ur on ur.cislo_nonsubjektu = r.cislo_nonsubjektu WHERE r.zdroj=:zdroj and r.sklad=:sklad and isnull(r.umisteni,0)=:misto and (isnull(r.sarze,0)=isnull(sarze.cislo_subjektu,0) or sk.sledovat_sarze != 'A') and (isnull(r.vyrobek,0)=isnull(vc.cislo_subjektu,0) or sk.sledovat_vyrobek != 'A') and isnull(r.varianta_zbozi,0)=isnull(:varianta,0) and isnull(r.obchodni_pripad,0)=isnull(:obchodni_pripad,0) and isnull(r.exspirace,'1950.01.01')=isnull(:exspirace,'1950.01.01')";
                    break;
                case "delitelnost":
                    // The cross join gives one row whenever both the item and the location exist.
                    // It is empty if either is missing.
                    sql = @"SELECT isnull(uda.zohlednovat_delitele,'N') as 'zohlednovat_delitele' FROM lcs.kmenova_karta_skladu kks join lcs.misto m on 1=1 LEFT OUTER JOIN lcs.wms_uda_misto_22 uda on uda.cislo_subjektu=m.cislo_subjektu WHERE kks.cislo_subjektu=:zdroj and m.cislo_subjektu=:misto";
                    break;
                // Needs :misto. The WHERE fixes one location, so max(m.cislo_subjektu) is that
                // location's id, which lets the subqueries refer to it inside the aggregate query.
                case "check_position":
                    // One row per location. The subqueries use max(m.cislo_subjektu) because they
                    // sit inside an aggregate query over a single location. They count open stock
                    // documents linked to the location and open WMS documents that use it as
                    // device or position.
                    sql = @"SELECT isnull(sum(r.pocet_stav),0) as 'pocet_stav',
isnull(sum(ur.pocet_navic),0) as 'pocet_navic',
(select count(*) from lcs.vztahysubjektu vs join lcs.sk_hlavicka h on h.cislo_subjektu=vs.cislo_vztaz_subjektu and h.stav='0' where vs.cislo_vztahu=22692 and vs.cislo_subjektu=max(m.cislo_subjektu)) pocet_sk_dokladu,
(select count(*) from lcs.wms_doklad_22 wd where wd.stav='Z' and (wd.prepravni_zarizeni=max(m.cislo_subjektu) OR wd.umisteni_1=max(m.cislo_subjektu) OR wd.umisteni_2=max(m.cislo_subjektu))) pocet_wms_dokladu
FROM lcs.misto m
LEFT OUTER JOIN lcs.stav_sk_rozpad r on r.sklad = m.sklad and r.umisteni = m.cislo_subjektu
LEFT OUTER JOIN lcs.wms_uda_stav_sk_rozpad_22 ur on ur.cislo_nonsubjektu=r.cislo_nonsubjektu
WHERE m.cislo_subjektu= :misto";
                    break;
                // Every placeholder in the base text (:wms_doklad, :zdroj, :objekt, :umisteni1,
                // :jakost, :obchodni_pripad, :varianta, :cena_jedn, :uz_id1, :utvar,
                // :nakladovy_okruh) must be bound. Only the conditions added below are optional.
                case "kumulace":
                    // Finds an existing line with the same attributes so a new scan adds to it.
                    // Each optional attribute is compared only when the caller sent that
                    // parameter; otherwise it does not split lines. '???' stands in for null so
                    // that null equals null.
                    sql = @"SELECT cislo_nonsubjektu AS 'nonsubjekt', pocet_jednotka AS 'mnozstvi' FROM lcs.wms_polozka_22 WHERE wms_doklad= :wms_doklad AND isnull(zdroj,0)=isnull(:zdroj,0) AND isnull(podklad_polozka,0) = isnull(:objekt,0) AND isnull(umisteni_1,0)= isnull(:umisteni1,0) AND isnull(jakost,0) = isnull(:jakost,0) AND isnull(obchodni_pripad,0)= isnull(:obchodni_pripad,0) AND isnull(varianta_zbozi,0)= isnull(:varianta,0) AND isnull(cena_jedn,0)= isnull(:cena_jedn,0) AND isnull(uz_id1,0)= isnull(:uz_id1,0) AND isnull(utvar,0)= isnull(:utvar,0) AND isnull(nakladovy_okruh,0)= isnull(:nakladovy_okruh,0)";
                    // ParametrExists tests whether the caller sent that parameter, so the text and
                    // the bound set agree. Worked: a line with a null expiry and a null :exspirace
                    // both become '1950.01.01' and match.
                    if (ParametrExists("exspirace"))
                        sql += @" AND isnull(exspirace,'1950.01.01')=isnull(:exspirace,'1950.01.01')";
                    if (ParametrExists("sklad"))
                        sql += @" AND isnull(sklad,0)=isnull(:sklad,0)";
                    if (ParametrExists("uz_id2"))
                        sql += @" AND isnull(uz_id2,'???')= isnull(:uz_id2,'???')";
                    if (ParametrExists("vyrobni_cislo"))
                        sql += @" AND isnull(vyrobni_cislo,'???')= isnull(:vyrobni_cislo,'???')";
                    if (ParametrExists("sarze"))
                        sql += @" AND isnull(vyrobni_sarze,'???')= isnull(:sarze,'???')";
                    if (ParametrExists("string_1"))
                        sql += @" AND isnull(string_1,'???')= isnull(:string_1,'???')";
                    if (ParametrExists("string_2"))
                        sql += @" AND isnull(string_2,'???')= isnull(:string_2,'???')";
                    break;
                case "part_numbers":
                    // Needs :zdroj. The rows come from the table function
                    // lcs.nf_MT_Get_PartNumbers_22.
                    sql = @"select partnumber from lcs.nf_MT_Get_PartNumbers_22(:zdroj)";
                    break;
                case "part_numbers_producer":
                    // Needs :zdroj and :typ.
                    sql = @"select partnumber, producer from lcs.nf_MT_Get_PartNumbers_Producer_22(:zdroj, :typ)";
                    break;
                // Needs :zdroj and :organizace. Only rows with something left (zbyva > 0) are
                // offered.
                case "mt_parovani_objednavek":
                    // "zbyva - zbyva" gives a numeric column of 0 with the type of zbyva, used as
                    // the starting suggestion. Oldest planned date first.
                    sql = @"SELECT cislo_objektu, reference_subjektu, zbyva, zbyva - zbyva AS navrh
FROM lcs.mt_parovani_objednavek_22
WHERE zdroj = :zdroj and organizace = :organizace
AND zbyva > 0
ORDER BY datum_plan, cislo_objektu";
                    break;
                // Needs :zdroj, :wms_doklad and :sarze.
                case "mt_parovani_prijemek":
                    // isnull(sarze, :sarze) = :sarze lets a row without a batch match any batch:
                    // with :sarze 'B1', a null row becomes 'B1' = 'B1'. A null :sarze matches
                    // nothing, because a comparison with null is never true.
                    sql = @"SELECT cislo_objektu, reference_subjektu, zbyva_obj, zbyva, zbyva - zbyva AS navrh
FROM lcs.mt_parovani_prijemek_22
WHERE zdroj = :zdroj and wms_doklad = :wms_doklad and isnull(sarze, :sarze) = :sarze
AND zbyva > 0
ORDER BY datum_plan, cislo_objektu";
                    break;
                // Needs :wms_doklad and :zdroj. Only open ('Z') plan lines are considered.
                case "mt_najdi_plan_dle_zdroje":
                    // The first unfinished plan line for the item by order (plan minus done minus
                    // not found > 0).
                    sql = @"select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where typ = 'P' and stav = 'Z' and isnull(pocet_plan,0)-isnull(pocet,0)-isnull(pocet_nenalezeno,0) > 0 and wms_doklad = :wms_doklad and zdroj = :zdroj  order by poradi_1";
                    break;
                case "najdi_inv_plan_dle_zdroje_pozice":
                    // Needs :wms_doklad, :zdroj and :pozice. Inventory lines have type 'Q', and
                    // the first by poradi_1 is returned.
                    sql = @"select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where typ = 'Q' and stav = 'Z' and wms_doklad = :wms_doklad and zdroj = :zdroj and umisteni_1 = :pozice  order by poradi_1";
                    break;
                // The next three lookups take :cislo_subjektu and return no row for an unknown id.
                case "dosla_posta_cislo_organizace":
                    sql = @"SELECT cislo_organizace FROM lcs.dosla_posta WHERE cislo_subjektu = :cislo_subjektu";
                    break;
                case "sk_doklad_organizace":
                    sql = @"SELECT organizace FROM lcs.sk_hlavicka WHERE cislo_subjektu = :cislo_subjektu";
                    break;
                case "sk_doklad_prijemce":
                    // The recipient follows the same fallback as the delivery address in
                    // "dodaci_adresa".
                    sql = @"SELECT coalesce(expozitura2, organizace2, expozitura, organizace) prijemce, druh_prepravy FROM lcs.sk_hlavicka WHERE cislo_subjektu = :cislo_subjektu";
                    break;
                case "wms_expedice_druh_prepravy":
                    // Needs :cislo_subjektu. The inner join gives no row when the expedition has
                    // no transport type.
                    sql = @"SELECT s.cislo_subjektu druh_prepravy, s.reference_subjektu druh_prepravy_refer FROM lcs.subjekty s JOIN lcs.wms_expedice_22 exp on exp.druh_prepravy = s.cislo_subjektu WHERE exp.cislo_subjektu = :cislo_subjektu";
                    break;
                // Needs :cislo_subjektu. Both outer joins are limited to that id, and the WHERE
                // keeps only the transport-type subject that one of them matched.
                case "zasilka_druh_prepravy":
                    // The transport type comes from either a WMS shipment or a stock document that
                    // has the same id as :cislo_subjektu.
                    sql = @"SELECT s.cislo_subjektu druh_prepravy, s.reference_subjektu druh_prepravy_refer FROM lcs.subjekty s LEFT OUTER JOIN lcs.wms_zasilka_22 z on z.druh_prepravy = s.cislo_subjektu and z.cislo_subjektu = :cislo_subjektu LEFT OUTER JOIN lcs.sk_hlavicka h on h.druh_prepravy = s.cislo_subjektu and h.cislo_subjektu = :cislo_subjektu WHERE (z.cislo_subjektu = :cislo_subjektu or h.cislo_subjektu = :cislo_subjektu)";
                    break;
                case "sql_vyraz":
                    // The expression and the subject are read from the user data, not from the
                    // function parameters.
                    int funkceWmsFilter = this.UserDataParams.GetItemInt32(0, "vyraz", 0);
                    // Both values come from the first user-data row, with 0 as the fallback.
                    int podkladFilter = this.UserDataParams.GetItemInt32(0, "subjekt", 0);
                    // The select text comes from SqlVyrazInst.GetSelectForSubject, so its columns
                    // and parameters are defined there.
                    sql = SqlVyrazInst.GetSelectForSubject(funkceWmsFilter, podkladFilter);
                    break;
                case "ukol_wms_doklad":
                    sql = @"select top 1 vs.cislo_vztaz_subjektu wms_doklad from lcs.vztahysubjektu vs where vs.cislo_vztahu = 23285 and vs.cislo_subjektu = :ukol";
                    break;
                // Filter and shipment ids come from user data, and the shipment id is pasted into
                // the text, so the base statement has no placeholders.
                case "kontrolni_retezec_filtr":
                    // 0 means no filter, which leaves only the plain existence check.
                    int filtr = this.UserDataParams.GetItemInt32(0, "filtr", 0);
                    int zasilka = this.UserDataParams.GetItemInt32(0, "zasilka", 0);
                    // A one-row check of whether the shipment passes the filter. The class-22351
                    // FROM clause is built first, so the filter is applied to the same class.
                    sql = "SELECT TOP 1 lcs.wms_zasilka_22.cislo_subjektu FROM " + Globals.GetClassFromClause(22351, out tableAlias, out sqlFrom) + " WHERE lcs.wms_zasilka_22.cislo_subjektu = " + Format.ToSql(zasilka);
                    // Without a filter, the statement only tests that the shipment exists in class
                    // 22351.
                    if (filtr > 0)
                    {
                        // ClearPeriod removes the period restriction so that only the filter
                        // decides. Parenthesize keeps the filter's OR terms from mixing with the
                        // existing WHERE.
                        SqlParser parser = new SqlParser(sql, 22351, -1, 0);
                        parser.ClearPeriod();
                        BigFilter bigF = new BigFilter(filtr);
                        bigF.Parenthesize();
                        bigF.Apply(parser);
                        // BuildSql returns the rewritten text, which replaces the plain statement.
                        sql = parser.BuildSql();
                    }
                    break;
                case "poradac_pvnd_zakazek":
                    // Needs :userid. Lists folders of class 20365 configured for service type 'SV'
                    // in a warehouse the user may use. 'Číslo' and 'Název' are literal aliases,
                    // and ORDER BY 2 sorts by folder number.
                    sql = @"SELECT p.cislo_poradace, p.cislo_poradace AS 'Číslo', p.nazev AS 'Název'
FROM lcs.poradace p 
JOIN lcs.ino_srvszak_config c on c.cislo_poradace = p.cislo_poradace
JOIN lcs.nf_wms_dostupne_sklady_22(:userid) sk ON sk.cislo_subjektu = c.sklad
WHERE cislo_tridy = 20365
and c.servis_typ = 'SV'
ORDER BY 2";
                    break;
                case "zakazka":
                    // The automotive issue uses class 20365; all others use class 111.
                    int tridaZakazka = standardFce == WMSFunkce.AutomobileVydejZbozi ? 20365 : 111;
                    // GetClassFromClause returns the FROM text for the class and sets tableAlias,
                    // which the select below uses for its columns. Its other output overwrites
                    // sqlFrom.
                    string classfrom = Globals.GetClassFromClause(tridaZakazka, out tableAlias, out sqlFrom);
                    // Joins the folder table to lcs.subjekty by its full name, which relies on the
                    // class clause exposing lcs.subjekty.
                    classfrom += " JOIN lcs.poradace p ON p.cislo_poradace = lcs.subjekty.cislo_poradace";
                    // Column 2 is the reference, which the ORDER BY 2 added at the end sorts on.
                    sqlSelect = "SELECT DISTINCT " + tableAlias + ".cislo_subjektu, " + tableAlias + ".reference_subjektu AS [GatWMS000044], " + tableAlias + ".nazev_subjektu AS [GatWMS000043], p.nazev AS [GatWMS000035] ";
                    // The statement is complete here without a WHERE, so a function with no filter
                    // lists every order of the class.
                    sql = sqlSelect + " FROM " + classfrom;

                    // The ORDER BY is added only after filtering so that the parser receives a
                    // statement without sorting.
                    int filtr_pro_zakazku = System.Convert.ToInt32(WmsFunkceInst.GetParametr(funkceWms, "filtr_pro_zakazku", "0"));
                    // A value of 0 or less skips the parser and keeps the unfiltered list. A
                    // non-numeric parameter throws in Convert.ToInt32.
                    if (filtr_pro_zakazku > 0)
                    {
                        SqlParser parser = new SqlParser(sql, tridaZakazka, -1, 0);
                        parser.ClearPeriod();
                        BigFilter bigF = new BigFilter(filtr_pro_zakazku);
                        bigF.Parenthesize();
                        bigF.Apply(parser);
                        sql = parser.BuildSql();
                    }

                    sql += " ORDER BY 2";
                    break;
                // The supplier choice of the receipt functions (F22106, F22107 and the client's twin) lists the organisations.
                case "dodavatel":
                // Both codes return the same organisation list, with reference and name, sorted by
                // reference.
                case "organizace":
                    sql = @"SELECT o.cislo_subjektu, o.reference_subjektu AS 'GatWMS000044', o.nazev_subjektu AS 'GatWMS000043' FROM lcs.organizace o ORDER BY 2";
                    break;
                case "expozitura":
                    // Branches are joined to lcs.subjekty for their texts, so a branch without a
                    // subject row is dropped by the inner join.
                    sql = @"SELECT e.cislo_subjektu, s.reference_subjektu AS 'GatWMS000044', s.nazev_subjektu AS 'GatWMS000043' 
FROM lcs.expozitura_cizi e
JOIN lcs.subjekty s ON s.cislo_subjektu = e.cislo_subjektu
ORDER BY 2";
                    break;
                case "utvar":
                    // The outer join keeps a unit that has no subject row, with null texts.
                    sql = @"SELECT u.cislo_subjektu,s.reference_subjektu AS 'GatWMS000044',s.nazev_subjektu AS 'GatWMS000043' FROM lcs.utvar u LEFT OUTER JOIN lcs.subjekty s on s.cislo_subjektu = u.cislo_subjektu ORDER BY 2";
                    break;
                case "baleni":
                    // Lists every WMS shipment, unsorted and unfiltered.
                    sql = @"SELECT z.cislo_subjektu,z.reference_subjektu AS 'GatWMS000082',z.nazev_subjektu AS 'GatWMS000064' FROM lcs.wms_zasilka_22 z";
                    break;
                case "nakladovy_okruh":
                    // Same shape as the unit list, over lcs.cost_profit_centrum.
                    sql = @"SELECT u.cislo_subjektu,s.reference_subjektu AS 'GatWMS000044',s.nazev_subjektu AS 'GatWMS000043' FROM lcs.cost_profit_centrum u LEFT OUTER JOIN lcs.subjekty s on s.cislo_subjektu = u.cislo_subjektu ORDER BY 2";
                    break;
                case "jakost":
                    sql = @"SELECT cislo_subjektu,reference_subjektu AS 'GatWMS000044',nazev_subjektu AS 'GatWMS000043' FROM lcs.norma ORDER BY 2";
                    break;
                case "varianta":
                    // Needs :zdroj. AND binds tighter than OR, so a variant matches when it
                    // belongs to the item, or when its prefix equals the item's non-null prefix. A
                    // null prefix never links variants of other items.
                    sql = @"SELECT vz.cislo_subjektu,vz.reference_subjektu AS 'GatWMS000044' FROM lcs.varianta_zbozi vz JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = :zdroj WHERE (vz.zdroj= kks.cislo_subjektu or vz.prefix = kks.prefix and kks.prefix is not null)";
                    // For an issue, only variants with positive stock in the warehouse are
                    // offered.
                    if (standardFce == WMSFunkce.VydejZbozi)
                        sql += " AND (select sum(r.pocet_stav) from lcs.stav_sk_rozpad r where r.varianta_zbozi=vz.cislo_subjektu and r.sklad= :sklad )>0 ";
                    // Added after the optional stock test so that the sort ends the text. For an
                    // issue, the text also names :sklad, which must then be bound.
                    sql += " ORDER BY 2";
                    break;
                // Needs :zdroj, :sklad and :misto, and only rows with positive stock count.
                // Worked: :misto 0 turns the test into r.umisteni = r.umisteni, which is true for
                // any location; rows with no location fail it, because null = null is not true.
                case "vyrobni_cislo_rozpad":
                    // A :misto of 0 means any location.
                    sql = @"SELECT DISTINCT vc.cislo_subjektu, vc.reference_subjektu AS 'GatWMS000062' FROM lcs.stav_sk_rozpad r JOIN lcs.vyrobni_cislo vc ON r.vyrobek = vc.cislo_subjektu WHERE r.pocet_stav > 0 AND r.zdroj = :zdroj AND r.sklad = :sklad AND r.umisteni = case when :misto = 0 then r.umisteni else :misto end ORDER BY 2";
                    break;
                case "sarze_rozpad":
                    // Same filter as the serial list, reading batches through r.sarze.
                    sql = @"SELECT DISTINCT vc.cislo_subjektu, vc.reference_subjektu AS 'GatWMS000015' FROM lcs.stav_sk_rozpad r JOIN lcs.vyrobni_cislo vc ON r.sarze = vc.cislo_subjektu WHERE r.pocet_stav > 0 AND r.zdroj = :zdroj AND r.sklad = :sklad AND r.umisteni = case when :misto = 0 then r.umisteni else :misto end ORDER BY 2";
                    break;
                case "sarze":
                    // Needs :zdroj. Returns every lcs.vyrobni_cislo record of the item, with no
                    // type filter and no stock test.
                    sql = @"SELECT DISTINCT vc.cislo_subjektu, vc.reference_subjektu AS 'GatWMS000015' FROM lcs.vyrobni_cislo vc WHERE vc.zdroj = :zdroj ORDER BY 2";
                    break;
                case "uzID1":
                    // The root folder number is fixed here.
                    int cisloPoradaceUzBaleni = 6422;
                    // The array starts with one 0 element before the child folders of folder 6422
                    // are added, so the IN list is never empty.
                    Int32Array poradace = new Int32Array(new int[1]);
                    // GetSlaveFolders is called with true, and the returned folders are appended
                    // after the leading 0.
                    poradace.AddRange(Noris.Repo.Relations.GetSlaveFolders(cisloPoradaceUzBaleni, true));
                    // The whole array goes into the IN list through Format.ToSql, so this lookup
                    // needs no parameters.
                    sql = "SELECT s.cislo_subjektu, s.reference_subjektu as 'GatWMS000044', s.nazev_subjektu as 'GatWMS000043', p.nazev as 'GatWMS000035' FROM lcs.subjekty s JOIN lcs.poradace p on p.cislo_poradace = s.cislo_poradace WHERE p.cislo_poradace in (" + Format.ToSql(poradace) + ") ORDER BY 2";
                    break;
                case "getzbozi":
                    // Reads lcs.wms_getzbozi_22, sorted by reference.
                    sql = @"SELECT zdroj, reference_subjektu as 'GatWMS000044', zdroj_refer as 'GatWMS000057', zdroj_nazev as 'GatWMS000043', poradac as 'GatWMS000035' FROM lcs.wms_getzbozi_22 ORDER BY 2";
                    break;
                case "get_zbozi":
                case "get_zdroj_zbozi":
                    // Both codes key the rows by the item id (zdroj) and carry the goods id in the
                    // '_zbozi' column.
                    sql = @"SELECT a.zdroj, a.zdroj_refer as 'GatWMS000044', a.zbozi_refer as 'GatWMS000057', a.zbozi_nazev as 'GatWMS000043', a.poradac_nazev as 'GatWMS000035', a.zbozi as '_zbozi' FROM lcs.wms_get_zbozi_22 a ORDER BY 2";
                    break;
                case "get_zbozi_zdroj":
                    // Keyed by goods instead, and carries both ids and both references in
                    // underscore columns.
                    sql = @"SELECT a.zbozi, a.zdroj_refer as 'GatWMS000044', a.zbozi_refer as 'GatWMS000057', a.zbozi_nazev as 'GatWMS000043', a.poradac_nazev as 'GatWMS000035', a.zdroj as '_zdroj', a.zdroj_refer as '_zdroj_refer', a.zbozi as '_zbozi', a.zbozi_refer as '_zbozi_refer' FROM lcs.wms_get_zbozi_22 a ORDER BY 2";
                    break;
                case "get_stav_sk_zdroj":
                    // Needs :sklad. One row is returned per stock record of the warehouse, keyed
                    // by the stock record id.
                    sql = @"SELECT ss.cislo_nonsubjektu, 
a.zdroj_refer as 'GatWMS000044', 
a.zbozi_refer as 'GatWMS000057', 
a.zbozi_nazev as 'GatWMS000043', 
a.poradac_nazev as 'GatWMS000035'
FROM lcs.stav_sk ss
JOIN lcs.wms_get_zbozi_22 a on ss.zdroj = a.zbozi
WHERE ss.sklad = :sklad";
                    break;
                case "osoba_prijemce":
                    // Lists only employees with je_zamestnanec = 'A'.
                    sql = @"SELECT s.cislo_subjektu, s.reference_subjektu AS 'GatWMS000044',s.nazev_subjektu AS 'GatWMS000058' FROM lcs.subjekty s JOIN lcs.zamestnanci z ON z.cislo_subjektu = s.cislo_subjektu WHERE z.je_zamestnanec='A' ORDER BY 2";
                    break;
                case "get_umisteni_info":
                    // When every warehouse is allowed, the warehouse column is added and the
                    // :sklad filter is dropped.
                    bool bratVsechnySklady = BratVsechnySklady(funkceWms);
                    // Needs :userid, and also :sklad unless every warehouse is allowed. The
                    // optional column is placed inside the select list, before FROM.
                    sql = @"SELECT m.cislo_subjektu, 
m.reference_subjektu as 'GatWMS000044', 
m.nazev_subjektu as 'GatWMS000043'" + (bratVsechnySklady ? ", s.reference_subjektu as 'GatWMS000005'" : "") + @"
FROM lcs.misto m
JOIN lcs.nf_wms_dostupne_sklady_22(:userid) s ON s.cislo_subjektu = m.sklad
LEFT OUTER JOIN lcs.uda_misto u on u.cislo_subjektu = m.cislo_subjektu
WHERE m.skladovatelne_misto='A'";
                    if (!bratVsechnySklady)
                        sql += " and m.sklad = :sklad";
                    sql += @" ORDER BY 2";
                    break;
                case "get_umisteni":
                case "get_umisteni_zdroj":
                    // Both codes need :userid and :sklad. The user's warehouse list and the :sklad
                    // test both apply, so a :sklad outside the user's warehouses gives no rows.
                    sql = @"SELECT m.cislo_subjektu, 
m.reference_subjektu as 'GatWMS000044', 
m.nazev_subjektu as 'GatWMS000043'
FROM lcs.misto m
JOIN lcs.nf_wms_dostupne_sklady_22(:userid) s ON s.cislo_subjektu = m.sklad
LEFT OUTER JOIN lcs.uda_misto u on u.cislo_subjektu = m.cislo_subjektu
WHERE m.skladovatelne_misto='A'
and m.sklad = :sklad
ORDER BY 2";
                    break;
                case "get_umisteni2":
                    // Inter-warehouse transfer lists all available warehouses. Otherwise the
                    // target warehouse is :sklad2 only when the caller sends use_sklad2 = 'A'.
                    bool allSklads = WmsFunkceInst.GetParametr(funkceWms, "povolit_meziskladovy_prevod", "N").Equals("A");
                    // Needs :userid, plus :sklad or :sklad2 when the warehouse filter is added.
                    sql = @"SELECT m.cislo_subjektu, 
m.reference_subjektu as 'GatWMS000044', 
m.nazev_subjektu as 'GatWMS000043'" + (allSklads ? ", s.reference_subjektu as 'GatWMS000005'" : "") + @"
FROM lcs.misto m
JOIN lcs.nf_wms_dostupne_sklady_22(:userid) s ON s.cislo_subjektu = m.sklad
LEFT OUTER JOIN lcs.uda_misto u on u.cislo_subjektu = m.cislo_subjektu
WHERE m.skladovatelne_misto='A'";
                    // Worked: use_sklad2 'A' filters on :sklad2, while 'N', any other value or a
                    // missing parameter filters on :sklad. Unlike the other location lists, this
                    // one has no ORDER BY.
                    if (!allSklads)
                        sql += " and m.sklad = " + (ParametrExists("use_sklad2") && (UserDataParams.GetItemString(0, "use_sklad2", "N") == "A") ? ":sklad2" : ":sklad");
                    break;
                case "sklad":
                    // Needs :userid. Lists the warehouses available to the user.
                    sql = @"SELECT sk.cislo_subjektu,s.reference_subjektu AS 'GatWMS000005',s.nazev_subjektu AS 'GatWMS000043' FROM lcs.nf_wms_dostupne_sklady_22(:userid) sk JOIN lcs.subjekty s ON s.cislo_subjektu = sk.cislo_subjektu ORDER BY 2";
                    break;
                case "sklad2":
                    // Not limited by user: every warehouse without an active lock row in
                    // lcs.zamky_subjektu.
                    sql = @"SELECT sk.cislo_subjektu,s.reference_subjektu AS 'GatWMS000005',s.nazev_subjektu AS 'GatWMS000043' FROM lcs.sk_sklad sk JOIN lcs.subjekty s ON s.cislo_subjektu = sk.cislo_subjektu LEFT OUTER JOIN lcs.zamky_subjektu z on z.subjekt = sk.cislo_subjektu and z.active = 'A' WHERE z.cislo_nonsubjektu is null ORDER BY 2";
                    break;
                case "umisteni2":
                    // Every location of every unlocked warehouse, with its warehouse; no
                    // parameters.
                    sql = @"SELECT m.cislo_subjektu,m.reference_subjektu AS 'GatWMS000013',m.nazev_subjektu AS 'GatWMS000043',s.reference_subjektu AS 'GatWMS000005',s.nazev_subjektu AS 'GatWMS000043' FROM lcs.sk_sklad sk JOIN lcs.subjekty s ON s.cislo_subjektu = sk.cislo_subjektu JOIN lcs.misto m ON m.sklad = sk.cislo_subjektu LEFT OUTER JOIN lcs.zamky_subjektu z on z.subjekt = sk.cislo_subjektu and z.active = 'A' WHERE z.cislo_nonsubjektu is null ORDER BY 2";
                    break;
                case "vyrobni_utvar_iss":
                    // No parameters and no ORDER BY. Returns every location of every warehouse
                    // that has a unit, with that unit's reference.
                    sql = @"SELECT u.cislo_subjektu, m.reference_subjektu AS 'Umístění', su.reference_subjektu AS 'Útvar' 
FROM lcs.utvar u 
JOIN lcs.subjekty su ON su.cislo_subjektu = u.cislo_subjektu
JOIN lcs.sk_sklad sklad ON sklad.utvar = u.cislo_subjektu
JOIN lcs.misto m ON m.sklad = sklad.cislo_subjektu";
                    break;
                case "druh_prepravy":
                    // A custom select on the function replaces the default list. A whitespace-only
                    // value counts as empty.
                    if (funkceWms > 0)
                        sql = WmsFunkceInst.GetParametr(funkceWms, "select_druh_prepravy", string.Empty);
                    // With funkceWms of 0 or less, sql is still empty here, so the default list is
                    // used.
                    if (string.IsNullOrWhiteSpace(sql))
                    {
                        // Outer join: a transport type without a subject row is listed with null
                        // texts.
                        sql = @"SELECT sk.cislo_subjektu,s.reference_subjektu AS 'GatWMS000106',s.nazev_subjektu AS 'GatWMS000043' FROM lcs.druh_prepravy sk LEFT OUTER JOIN lcs.subjekty s ON s.cislo_subjektu = sk.cislo_subjektu ORDER BY 2";
                    }
                    break;
                case "wms_expedice":
                    if (funkceWms > 0)
                        sql = WmsFunkceInst.GetParametr(funkceWms, "select_expedice", string.Empty);
                    // Same pattern as druh_prepravy: a configured select wins, and blank text
                    // falls back to the default.
                    if (string.IsNullOrWhiteSpace(sql))
                    {
                        // The expedition's transport type is outer-joined, so an expedition
                        // without one is still listed.
                        sql = @"SELECT exp.cislo_subjektu, exp.reference_subjektu AS 'GatWMS000065', dp.reference_subjektu AS 'GatWMS000106', exp.datum_plan 'GatWMS000038' FROM lcs.wms_expedice_22 exp LEFT OUTER JOIN lcs.subjekty dp ON dp.cislo_subjektu = exp.druh_prepravy WHERE exp.stav_expedice < 30";
                        // Only shipments below state 30 are listed, optionally limited to one
                        // transport type.
                        if (ParametrExists("druh_prepravy"))
                            sql += " and exp.druh_prepravy = :druh_prepravy";
                        sql += @" ORDER BY exp.datum_plan, exp.reference_subjektu";
                    }
                    break;
                // Needs :sklad. A device used by several open documents is listed once per
                // document, each with its operator and function. ORDER BY 3, 2 puts free ('ANO')
                // and busy ('NE') devices in separate blocks, each sorted by reference.
                case "prepravni_zarizeni":
                    // A device is free ('ANO') only when its state is 0 and no open WMS document
                    // by a named operator uses it.
                    sql = @"SELECT v.cislo_subjektu, v.reference_subjektu AS 'GatWMS000044',
case when v.stav > 0 OR(zam.prijmeni IS not NULL AND zam.jmeno IS not NULL) THEN 'NE' else 'ANO'end AS 'GatWMS000060',
zam.prijmeni + ' ' + zam.jmeno AS 'GatWMS000061',
f.nazev_subjektu AS 'GatWMS000002'
FROM lcs.wms_prepravni_zarizeni_22 v
LEFT OUTER JOIN lcs.wms_doklad_22 d ON(d.prepravni_zarizeni = v.cislo_subjektu OR d.umisteni_1 = v.cislo_subjektu OR d.umisteni_2 = v.cislo_subjektu) AND d.stav = 'Z' AND d.sklad = v.sklad
LEFT OUTER JOIN lcs.zamestnanci zam ON zam.cislo_subjektu = d.operator
LEFT JOIN lcs.subjekty f ON f.cislo_subjektu = d.wms_funkce
WHERE v.sklad = :sklad
ORDER BY 3, 2";
                    break;
                // Needs :sklad. ORDER BY 4, 2 sorts by the free/busy column, then by reference.
                // The stock column GatWMS000011 is null for a position with no stock rows, and a
                // position used by several open documents repeats.
                case "pozice_vydej":
                    // A dispatch position ('E') is busy when an open WMS document uses it, an open
                    // stock document is linked to it, or it holds stock or extra quantity. The
                    // shown document is the oldest linked open one, otherwise the document of the
                    // open WMS document.
                    sql = @"SELECT m.cislo_subjektu, m.reference_subjektu as 'GatWMS000044', m.nazev_subjektu as 'GatWMS000043',
case
when exists (select * from lcs.wms_doklad_22 wd where (wd.umisteni_1 = m.cislo_subjektu or wd.umisteni_2 = m.cislo_subjektu or wd.prepravni_zarizeni = m.cislo_subjektu) and wd.stav = 'Z') then 'NE'
when exists(select* from lcs.vztahysubjektu vs1 join lcs.sk_hlavicka sh1 on sh1.cislo_subjektu= vs1.cislo_vztaz_subjektu and sh1.stav= '0' where vs1.cislo_vztahu= 22692 and vs1.cislo_subjektu= m.cislo_subjektu) then 'NE'
when(select sum(isnull(ur.pocet_navic, 0) + isnull(r.pocet_stav, 0)) from lcs.stav_sk_rozpad r left outer join lcs.wms_uda_stav_sk_rozpad_22 ur on ur.cislo_nonsubjektu = r.cislo_nonsubjektu where r.sklad = m.sklad and r.umisteni = m.cislo_subjektu) > 0 then 'NE'
else 'ANO' end AS 'GatWMS000060',
zam.prijmeni + ' ' + zam.jmeno as 'GatWMS000026',
f.nazev_subjektu as 'GatWMS000002',
case when exists (select * from lcs.vztahysubjektu vs1 join lcs.sk_hlavicka sh1 on sh1.cislo_subjektu = vs1.cislo_vztaz_subjektu and sh1.stav = '0' where vs1.cislo_vztahu = 22692 and vs1.cislo_subjektu = m.cislo_subjektu) 
then(select top 1 sh1.reference_subjektu from lcs.vztahysubjektu vs1 join lcs.sk_hlavicka sh1 on sh1.cislo_subjektu = vs1.cislo_vztaz_subjektu and sh1.stav = '0' where vs1.cislo_vztahu = 22692 and vs1.cislo_subjektu = m.cislo_subjektu order by sh1.datum)
else pod.reference_subjektu end as 'GatWMS000027'
,(select sum(isnull(ur.pocet_navic, 0) + isnull(r.pocet_stav, 0))
from lcs.stav_sk_rozpad r
left outer join lcs.wms_uda_stav_sk_rozpad_22 ur on ur.cislo_nonsubjektu = r.cislo_nonsubjektu
where r.sklad = m.sklad and r.umisteni = m.cislo_subjektu) as 'GatWMS000011'
FROM lcs.misto m
JOIN lcs.wms_uda_misto_22 um on um.cislo_subjektu = m.cislo_subjektu and um.wms_typ = 'E'
LEFT OUTER JOIN lcs.wms_doklad_22 d on(d.umisteni_1 = m.cislo_subjektu or d.umisteni_2 = m.cislo_subjektu) and d.stav = 'Z' and d.sklad = m.sklad
LEFT OUTER JOIN lcs.zamestnanci zam on zam.cislo_subjektu = d.operator
LEFT JOIN lcs.subjekty f on f.cislo_subjektu = d.wms_funkce
LEFT OUTER JOIN lcs.sk_hlavicka pod on pod.cislo_subjektu = d.podklad
WHERE m.sklad =:sklad
ORDER BY 4,2";
                    break;
                case "pozice_sklad":
                    // Needs :sklad. Returns every storable location of the warehouse, sorted by
                    // reference.
                    sql = @"SELECT cislo_subjektu, reference_subjektu AS 'GatWMS000044', nazev_subjektu AS 'GatWMS000043' FROM lcs.misto WHERE skladovatelne_misto='A' AND sklad= :sklad ORDER BY reference_subjektu";
                    break;
                case "pozice_zbozi":
                    // Needs :sklad, :userid and :zdroj. One row is returned per positive stock
                    // row, so a position holding several rows of the item appears more than once.
                    sql = @"SELECT m.cislo_subjektu,m.reference_subjektu AS 'GatWMS000013',m.nazev_subjektu AS 'GatWMS000043', (select sum(isnull(pocet_stav,0)) from lcs.stav_sk_rozpad where zdroj = r.zdroj and umisteni =m.cislo_subjektu) AS 'GatWMS000011' FROM lcs.misto m JOIN lcs.nf_wms_dostupne_pozice_22( :sklad ,:userid ) dp ON dp.cislo_subjektu=m.cislo_subjektu JOIN lcs.stav_sk_rozpad r on r.umisteni = m.cislo_subjektu and r.zdroj = :zdroj and r.pocet_stav>0 ORDER BY m.reference_subjektu";
                    break;
                // Needs :zdroj, :umisteni1, :umisteni2, :sklad2, :prepravni_zarizeni, :funkceWMS,
                // :sklad, :userid, :utvar, :nakladovy_okruh and :obchodni_pripad. The lowest
                // document id comes first.
                case "hledej_doklad":
                    // Finds an open document of the same user and function whose key attributes
                    // all match; nulls match as 0. The display text depends on the standard
                    // function.
                    sql = @"SELECT d.cislo_nonsubjektu, case when f.standardni_funkce in (22017,22008) THEN m.reference_subjektu when f.standardni_funkce in (22015,22018) THEN m.reference_subjektu+' , '+ substring (kks.reference_subjektu,0,10) when f.standardni_funkce in (22006,22011) THEN m1.reference_subjektu else sh.reference_subjektu  end AS 'GatWMS000001',d.datum_vzniku AS 'GatWMS000003' FROM lcs.wms_doklad_22 d LEFT OUTER JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = d.zdroj LEFT OUTER JOIN lcs.sk_hlavicka sh ON sh.cislo_subjektu=d.podklad LEFT OUTER JOIN lcs.wms_funkce_22 f ON f.cislo_subjektu = d.wms_funkce LEFT OUTER JOIN lcs.misto m ON m.cislo_subjektu = d.umisteni_1 LEFT OUTER JOIN lcs.misto m1 ON m1.cislo_subjektu = d.prepravni_zarizeni WHERE d.stav='Z' AND isnull(d.zdroj,0) = isnull(:zdroj,0) AND isnull(d.umisteni_1,0) =  isnull(:umisteni1,0) AND isnull(d.umisteni_2,0) = isnull(:umisteni2,0) AND isnull(d.sklad2,0) = isnull(:sklad2,0) AND isnull(d.prepravni_zarizeni,0) =isnull(:prepravni_zarizeni,0) AND isnull(d.wms_funkce,0) = isnull(:funkceWMS,0) AND isnull(d.sklad,0) = isnull(:sklad,0) AND isnull(d.operator,0) =  isnull(:userid,0) AND isnull(d.utvar,0) =  isnull(:utvar,0) AND isnull(d.nakladovy_okruh,0) =  isnull(:nakladovy_okruh,0) AND isnull(d.obchodni_pripad,0) = isnull(:obchodni_pripad,0) ORDER BY d.cislo_nonsubjektu";
                    break;
                case "get_navazana_zasilka":
                    // Needs :wms_doklad. The subject join is inner, so a relation to a missing
                    // subject gives no row.
                    sql = @"SELECT isnull(vs.cislo_vztaz_subjektu,0) AS 'GatWMS000050',s.reference_subjektu AS 'GatWMS000051' FROM lcs.vztahysubjektu vs JOIN lcs.subjekty s ON s.cislo_subjektu =vs.cislo_vztaz_subjektu WHERE vs.cislo_vztahu = 22694 AND vs.cislo_subjektu = :wms_doklad";
                    break;
                case "select_podklad":
                    // Only the automotive inventory has a default here. For other functions
                    // without a parameter, the result is an empty string.
                    sql = WmsFunkceInst.GetParametr(funkceWms, "select_podklad", string.Empty);
                    // An empty configured value falls to the built-in defaults. Unlike in
                    // "podklad", whitespace-only text is kept as the statement.
                    if (string.IsNullOrEmpty(sql))
                    {
                        WMSFunkce standardFceEnum = standardFce;
                        switch (standardFceEnum)
                        {
                            case WMSFunkce.AutomobileInventura:
                                // Needs :userid. Lists open ('Z') inventories in warehouses
                                // available to the user, sorted by reference.
                                sql = @"SELECT 
inv.cislo_subjektu, 
inv.reference_subjektu AS 'Inventura', 
sklad.reference_subjektu AS 'Sklad',
inv.datum AS 'Ke dni'
FROM lcs.inventura_hlavicka inv
JOIN lcs.subjekty sklad ON sklad.cislo_subjektu = inv.sklad
WHERE inv.stav = 'Z'
and inv.sklad in (select cislo_subjektu from lcs.nf_wms_dostupne_sklady_22(:userid))
ORDER BY 2
";
                                break;
                        }
                    }
                    break;
                // Builds the source-document list for the function. A configured "select_podklad"
                // replaces all of the assembly below.
                case "podklad":
                    // A missing function only raises a message. The code continues, so the
                    // behaviour depends on whether Message.Error throws.
                    if (!(funkceWms > 0))
                    {
                        Message.Error("GatWMS022148");
                    }
                    // When this value is not blank, it is returned as is, with no class, folder or
                    // warehouse filter added.
                    sql = WmsFunkceInst.GetParametr(funkceWms, "select_podklad", string.Empty);
                    if (string.IsNullOrWhiteSpace(sql))
                    {
                        // The folder used by the folder filter at the end. It also decides the
                        // GatWMS022149 check.
                        int poradac = 0;
                        // The default folder is looked up only for a known class. With trida 0,
                        // poradac stays 0.
                        if (trida != 0)
                            poradac = WmsGlobals.GetVychoziPoradac(sklad, funkceWms, out vychoziTrida, out vychoziTrida2);

                        // Each case only fills sqlSelect, sqlFrom and sqlWhere. A standard
                        // function without a case here leaves them empty, and the list then shows
                        // only the id and reference under the shared filters.
                        switch (standardFce)
                        {
                            case WMSFunkce.None:
                                // Raised for a missing function. The fragments stay empty if the
                                // call returns.
                                Message.Error("GatWMS022148");
                                break;
                            // "pouze_kontrola" N = only open receipts, Z = only realised, A =
                            // both, with a state column added. Documents already used by this
                            // function, linked through 23020, or having financial lines are
                            // skipped.
                            case WMSFunkce.PrijemZbozi:
                                // Read as text and compared exactly with 'A', 'N' and 'Z'. Any
                                // other value adds no state filter, as 'A' does, but without the
                                // state column.
                                string pouzeKontrola = WmsFunkceInst.GetParametr(funkceWms, "pouze_kontrola", "N");
                                sqlSelect = @" h.reference_subjektu AS 'GatWMS000027',h.nazev_subjektu AS 'GatWMS000064',podklad.reference_subjektu AS 'GatWMS000001',h.datum AS 'GatWMS000037'";
                                // Worked: a realised receipt (stav '1') shows 'R', and any other
                                // state shows 'Z'.
                                if (pouzeKontrola == "A") sqlSelect += ",case h.stav when '1' then 'R' else 'Z'  end as Stav";
                                // The linked source document is the first of relations 192, 3518
                                // and 189 found for the receipt, through coalesce. vss looks for a
                                // relation-23020 row, which the WHERE tests.
                                sqlFrom = @" LEFT OUTER JOIN lcs.vztahysubjektu po ON po.cislo_vztaz_subjektu =h.cislo_subjektu AND po.cislo_vztahu=192 LEFT OUTER JOIN lcs.vztahysubjektu ppo ON ppo.cislo_vztaz_subjektu = h.cislo_subjektu AND ppo.cislo_vztahu =3518 LEFT OUTER JOIN lcs.vztahysubjektu pv ON pv.cislo_vztaz_subjektu =h.cislo_subjektu AND pv.cislo_vztahu =189 LEFT OUTER JOIN lcs.sk_hlavicka podklad ON podklad.cislo_subjektu =coalesce(po.cislo_subjektu,ppo.cislo_subjektu,pv.cislo_subjektu) LEFT OUTER JOIN lcs.vztahysubjektu vss ON vss.cislo_vztaz_subjektu = h.cislo_subjektu and vss.cislo_vztahu = 23020";
                                if (pouzeKontrola == "N")
                                {
                                    sqlWhere += @" h.stav='0' AND";
                                }
                                else if (pouzeKontrola == "Z")
                                {
                                    sqlWhere += @" h.stav='1' AND";
                                }
                                // Here the movement type is pasted as a literal instead of being
                                // bound.
                                if (typPokladu > 0) sqlWhere += " h.druh_sk_pohyb=" + Format.ToSql(typPokladu) + " AND";
                                // Worked with 'N' and no movement type, the fragment reads "
                                // h.stav='0' AND NOT EXISTS (...) AND vss.cislo_subjektu is null
                                // AND (select count(*) ...)=0" and then the sort. Each piece ends
                                // with AND, so the next one joins on.
                                sqlWhere += " NOT EXISTS (select * from lcs.wms_doklad_22 d where d.podklad =h.cislo_subjektu and d.wms_funkce=" + Format.ToSql(funkceWms) + " ) AND";
                                sqlWhere += " vss.cislo_subjektu is null AND";
                                // A line whose financni_doklad is null is not counted, because
                                // null <> 'N' is not true. Only lines with another non-null value
                                // exclude the receipt.
                                sqlWhere += " (select count(*) from lcs.sk_polozka sp where sp.cislo_subjektu =h.cislo_subjektu and sp.financni_doklad <>'N')=0";
                                // ORDER BY is part of sqlWhere, so it must remain the last piece
                                // appended to the statement.
                                sqlWhere += @" ORDER BY 2";
                                break;
                            case WMSFunkce.VydejZbozi:
                            case WMSFunkce.Zapujcka:
                                // Issues and loans share the builder, so they get the same
                                // columns, joins and filters.
                                NewSqlForDoklady(out sqlSelect, out sqlFrom, out sqlWhere, funkceWms);
                                break;
                            case WMSFunkce.BaleniVydejky:
                                // The 'V' column is 'A' when no stock line (apart from 'U'/'S'
                                // cards) still has quantity above its realised plan quantity, and
                                // 'N' otherwise. Worked: a line of 4 with 4 realised leaves 0,
                                // while 4 with 3 realised leaves 1 and gives 'N'.
                                sqlSelect = @"m.reference_subjektu AS 'GatWMS000065',case when exists(select * from lcs.sk_polozka skp
join lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = skp.zdroj and kks.typ_kmen_karta not in ('U', 'S')
left outer join lcs.wms_polozka_22 wp on wp.podklad_polozka = skp.cislo_objektu and wp.typ = 'P'
where skp.cislo_subjektu = h.cislo_subjektu
group by skp.cislo_objektu
having(isnull(min(skp.pocet), 0) - isnull(sum(wp.pocet_real), 0)) > 0) then 'N' else 'A' end AS 'V',
h.reference_subjektu AS 'GatWMS000027', o.nazev_subjektu AS 'GatWMS000004',z.nazev_subjektu AS 'Operator',h.datum_plan AS 'GatWMS000038'
";
                                // The location comes through relation 22692 and the assigned
                                // subject through relation 22688. Both are outer joins, so
                                // unlinked issues still show, with nulls.
                                sqlFrom = @"LEFT OUTER JOIN lcs.vztahysubjektu vs3 ON vs3.cislo_vztaz_subjektu = h.cislo_subjektu AND vs3.cislo_vztahu = 22692
LEFT OUTER JOIN lcs.misto m ON m.cislo_subjektu = vs3.cislo_subjektu
LEFT OUTER JOIN lcs.vztahysubjektu vs2 ON vs2.cislo_vztaz_subjektu = h.cislo_subjektu AND vs2.cislo_vztahu = 22688
LEFT OUTER JOIN lcs.subjekty z ON z.cislo_subjektu = vs2.cislo_subjektu
LEFT OUTER JOIN lcs.zpusob_dopravy dd ON dd.cislo_subjektu = h.zpus_dopravy
LEFT OUTER JOIN lcs.organizace o ON o.cislo_subjektu = h.organizace
";
                                // Transport mode must be empty or allowed for the function through
                                // relation 22752; with no relation, every mode matches. Only
                                // issues with unpacked lines are listed.
                                sqlWhere = @" h.stav = '0' AND (h.zpus_dopravy IS NULL OR h.zpus_dopravy in  (select zd.cislo_subjektu from lcs.wms_funkce_22 fce left outer join lcs.vztahysubjektu vs on vs.cislo_vztahu=22752 and vs.cislo_subjektu=fce.cislo_subjektu left outer join lcs.zpusob_dopravy zd on zd.cislo_subjektu = isnull(vs.cislo_vztaz_subjektu,zd.cislo_subjektu) where fce.cislo_subjektu = :funkceWMS )) and " + WmsGlobals.GetSqLproPocetNezabalenychPolozek("h.cislo_subjektu") + @"<>0  ORDER BY h.datum_plan";
                                break;
                            case WMSFunkce.IntelekBaleni:
                                // Same 'V' test as for packing issues, but lines already linked
                                // through relations 22432 or 22722 are left out.
                                sqlSelect = @" m.reference_subjektu AS 'GatWMS000065',case when exists ( select * from lcs.sk_polozka skp join lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = skp.zdroj and kks.typ_kmen_karta not in ('U','S') left outer join lcs.wms_polozka_22 wp on wp.podklad_polozka = skp.cislo_objektu and wp.typ = 'P' left outer join lcs.objektsubjekt os on os.cislo_objektu =skp.cislo_objektu and os.cislo_dokladu =skp.cislo_subjektu and cislo_vztahu in (22432,22722) where os.cislo_objektu is null and skp.cislo_subjektu=h.cislo_subjektu group by skp.cislo_objektu having (isnull(min(skp.pocet), 0) - isnull(sum(wp.pocet_real),0)) >0) then 'N' else 'A' end AS 'V', h.reference_subjektu AS 'GatWMS000027',zd.nazev_subjektu AS 'GatWMS000006', o.reference_subjektu AS 'GatWMS000004', o.nazev_subjektu AS 'GatWMS000043', z.nazev_subjektu AS 'GatWMS000026', h.datum_plan AS 'GatWMS000038'";
                                // vs3 is relation 22688, and the WHERE requires it, so only issues
                                // with an assigned subject are listed.
                                sqlFrom = @" LEFT OUTER JOIN lcs.vztahysubjektu vs3 ON vs3.cislo_vztahu=22688 AND vs3.cislo_vztaz_subjektu=h.cislo_subjektu LEFT OUTER JOIN lcs.subjekty z ON z.cislo_subjektu=vs3.cislo_subjektu LEFT OUTER JOIN lcs.organizace o ON o.cislo_subjektu = h.organizace LEFT OUTER JOIN lcs.vztahysubjektu vs4 ON vs4.cislo_vztaz_subjektu = h.cislo_subjektu AND vs4.cislo_vztahu=22692 LEFT OUTER JOIN lcs.misto m ON m.cislo_subjektu = vs4.cislo_subjektu LEFT OUTER JOIN lcs.zpusob_dopravy zd ON zd.cislo_subjektu =h.zpus_dopravy";
                                // Relation code comes from VztahZasilkaPolozka(trida); an issue is
                                // listed while it has a stock line not yet linked to a shipment.
                                sqlWhere = @" h.stav = '0' AND vs3.cislo_subjektu IS NOT NULL AND exists (select * from lcs.sk_polozka pp left outer join lcs.objektsubjekt os on os.cislo_vztahu=" + this.VztahZasilkaPolozka(trida) + " AND os.cislo_objektu=pp.cislo_objektu AND os.cislo_dokladu =pp.cislo_subjektu JOIN lcs.kmenova_karta_skladu k ON k.cislo_subjektu = pp.zdroj AND k.typ_kmen_karta NOT IN ('U','S') where pp.cislo_subjektu = h.cislo_subjektu and os.cislo_subjektu is null) ORDER BY h.datum_plan";
                                break;
                            case WMSFunkce.IntelekBaleniRMA:
                                // 'Ano' when a relation-22431 row exists for the issue, 'Ne'
                                // otherwise. Several such rows repeat the document until DISTINCT
                                // merges identical ones.
                                sqlSelect = @" h.reference_subjektu as 'GatWMS000027', sh.nazev_subjektu as 'GatWMS000068', zd.nazev_subjektu AS 'GatWMS000006', h.datum_plan AS 'GatWMS000038', ss.reference_subjektu AS 'GatWMS000005', case when vs2.cislo_subjektu IS NULL then 'Ne' else 'Ano' end as 'GatWMS000067' ";
                                sqlFrom = @" LEFT OUTER JOIN lcs.subjekty sh on sh.cislo_subjektu = coalesce(h.expozitura2,h.organizace2,h.expozitura,h.organizace) LEFT OUTER JOIN lcs.subjekty ss ON ss.cislo_subjektu  = h.sklad LEFT OUTER JOIN lcs.zpusob_dopravy zd ON zd.cislo_subjektu = h.zpus_dopravy LEFT OUTER JOIN lcs.vztahysubjektu vs2 ON vs2.cislo_vztahu = 22431 and vs2.cislo_subjektu=h.cislo_subjektu";
                                // Lists realised ('1') issues by planned date. No movement-type or
                                // transport-mode filter is added here.
                                sqlWhere = @" h.stav = '1' ORDER BY h.datum_plan";
                                break;
                            case WMSFunkce.BaleniZasilkyHlavickove:
                                // Needs :vzor, together with the shared :userid and :sklad.
                                sqlSelect = @"m.reference_subjektu as 'GatWMS000013', h.reference_subjektu as 'GatWMS000027', preprava.nazev_subjektu as 'Přeprava', prijemce.nazev_subjektu as 'GatWMS000055'";
                                // :vzor 0 makes every document its own template. Otherwise
                                // candidates must match the template's recipient, carrier relation
                                // (5509/5510) and cash-on-delivery flag. They must be type 2 or 4,
                                // open, and without an active WMS document.
                                sqlFrom = @" JOIN lcs.sk_hlavicka vzor ON CASE WHEN :vzor IN (0) THEN h.cislo_subjektu ELSE :vzor END = vzor.cislo_subjektu JOIN lcs.vztahysubjektu vsm ON vsm.cislo_vztahu = 22692 AND vsm.cislo_vztaz_subjektu = h.cislo_subjektu JOIN lcs.misto m ON m.cislo_subjektu = vsm.cislo_subjektu LEFT OUTER JOIN lcs.wms_doklad_22 wms ON wms.podklad = h.cislo_subjektu and wms.stav <> 'R' LEFT OUTER JOIN lcs.subjekty prijemce ON prijemce.cislo_subjektu=coalesce(vzor.expozitura2,vzor.organizace2,vzor.expozitura,vzor.organizace,0) LEFT OUTER JOIN lcs.vztahysubjektu vsos1 ON vsos1.cislo_subjektu = h.cislo_subjektu AND vsos1.cislo_vztahu IN ( 5509, 5510 ) LEFT OUTER JOIN lcs.vztahysubjektu vsos2 ON vsos2.cislo_subjektu = vzor.cislo_subjektu AND vsos2.cislo_vztahu IN ( 5509, 5510 ) LEFT OUTER JOIN lcs.subjekty preprava ON preprava.cislo_subjektu = h.druh_prepravy";
                                // Worked: with :vzor 0, vzor is h itself, so the recipient,
                                // carrier-relation and payment comparisons can all be met, and
                                // type, state and the missing WMS document decide. A WMS document
                                // in state 'R' does not block, because the wms join skips it.
                                sqlWhere = @" h.typ in ('2', '4') AND h.stav = '0' AND wms.cislo_nonsubjektu IS NULL AND coalesce(vzor.expozitura2, vzor.organizace2, vzor.expozitura, vzor.organizace, 0) = coalesce(h.expozitura2, h.organizace2, h.expozitura, h.organizace, 0) AND isnull(vsos1.cislo_vztaz_subjektu, 0) = isnull(vsos2.cislo_vztaz_subjektu, 0) AND case when h.typ_uhrady = 'D' then 1 else 0 end = case when vzor.typ_uhrady = 'D' then 1 else 0 end";
                                // Unless "explicitni_druh_prepravy" is 'N', the transport type
                                // does not have to match the template.
                                if (WmsFunkceInst.GetParametr(funkceWms, "explicitni_druh_prepravy", "N").Equals("N"))
                                    sqlWhere += " AND h.druh_prepravy IS NOT NULL AND vzor.druh_prepravy = h.druh_prepravy";
                                break;
                            case WMSFunkce.MeziskladovyPrevod:
                                // Same 'V' test as for packing issues, without the relation
                                // exclusion. The alias 'GatWMS000005 2' names the target warehouse
                                // column.
                                sqlSelect = @" m.reference_subjektu AS 'GatWMS000065', case when exists ( select * from lcs.sk_polozka skp	join lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = skp.zdroj and kks.typ_kmen_karta not in ('U','S') left outer join lcs.wms_polozka_22 wp on wp.podklad_polozka = skp.cislo_objektu and wp.typ = 'P' where skp.cislo_subjektu=h.cislo_subjektu group by skp.cislo_objektu having (isnull(min(skp.pocet), 0) - isnull(sum(wp.pocet_real),0)) >0) then 'N' else 'A' end AS 'V',";
                                sqlSelect += @" h.reference_subjektu AS 'GatWMS000027',z.nazev_subjektu 'GatWMS000026',h.datum_plan AS 'GatWMS000038',sk2.reference_subjektu AS 'GatWMS000005 2'";
                                sqlFrom = @" LEFT OUTER JOIN lcs.vztahysubjektu vs3 ON vs3.cislo_vztaz_subjektu = h.cislo_subjektu AND vs3.cislo_vztahu=22692 LEFT OUTER JOIN lcs.misto m ON m.cislo_subjektu = vs3.cislo_subjektu LEFT OUTER JOIN lcs.vztahysubjektu vs2 ON vs2.cislo_vztaz_subjektu = h.cislo_subjektu AND vs2.cislo_vztahu=22688 LEFT OUTER JOIN lcs.subjekty z ON z.cislo_subjektu = vs2.cislo_subjektu LEFT OUTER JOIN lcs.subjekty sk2 ON sk2.cislo_subjektu = h.sklad2";
                                // Same transport-mode test as NewSqlForDoklady, without the picker
                                // and movement-type parts. The filters after this line add the
                                // target warehouse and movement type instead.
                                sqlWhere = @" h.stav='0' AND (h.zpus_dopravy IS NULL OR h.zpus_dopravy in  (select zd.cislo_subjektu from lcs.wms_funkce_22 fce left outer join lcs.vztahysubjektu vs on vs.cislo_vztahu=22752 and vs.cislo_subjektu=fce.cislo_subjektu left outer join lcs.zpusob_dopravy zd on zd.cislo_subjektu = isnull(vs.cislo_vztaz_subjektu,zd.cislo_subjektu) where fce.cislo_subjektu = :funkceWMS ))";

                                // With a non-implicit target warehouse, the documents must match
                                // :sklad2. The coalesce lets a null on either side match anything.
                                if (WmsFunkceInst.GetParametr(funkceWms, "implicitni_sklad2", "N").Equals("N"))
                                    sqlWhere += " AND coalesce(h.sklad2, :sklad2, 0) = coalesce(:sklad2, h.sklad2, 0)";
                                if (typPokladu > 0) sqlWhere += " AND h.druh_sk_pohyb=" + Format.ToSql(typPokladu);
                                // The sort by planned date ends the fragment, after the optional
                                // filters.
                                sqlWhere += @" ORDER BY h.datum_plan";
                                break;
                            case WMSFunkce.StornoDokladu:
                                sqlSelect = @" h.reference_subjektu AS 'GatWMS000027',h.datum AS 'GatWMS000037'";
                                // Realised, not cancelled, not a correction and with no financial
                                // lines, newest first. sqlFrom stays empty, so only the base joins
                                // apply.
                                sqlWhere = @"h.stornovano<>'1' and h.stav='1' and h.korekce='N' and (select count(*) from lcs.sk_polozka sp where sp.cislo_subjektu =h.cislo_subjektu  and sp.financni_doklad <>'N')=0 ORDER BY h.datum desc";
                                break;
                            case WMSFunkce.PresunPodlePlanu:
                                // The signed class is tested here, so -214 and 211 take the custom
                                // statement, and everything else uses the shared builder.
                                if (trida == -214 || trida == 211)
                                {
                                    // The same columns and joins as NewSqlForDoklady. The
                                    // difference is the target-warehouse rule below.
                                    sqlSelect = @" h.reference_subjektu AS 'GatWMS000027',h.datum AS 'GatWMS000037',substring(org.nazev_subjektu,1,30) AS 'GatWMS000069',zd.nazev_subjektu AS 'GatWMS000006', h.datum_plan AS 'GatWMS000038'";
                                    sqlFrom = @" LEFT OUTER JOIN lcs.vztahysubjektu vs2 ON vs2.cislo_vztahu=22688 AND vs2.cislo_vztaz_subjektu=h.cislo_subjektu LEFT OUTER JOIN lcs.organizace org ON org.cislo_subjektu =h.organizace LEFT OUTER JOIN lcs.zpusob_dopravy zd ON zd.cislo_subjektu =h.zpus_dopravy LEFT OUTER JOIN lcs.subjekty sk2 ON sk2.cislo_subjektu = h.sklad2";
                                    sqlWhere = @" h.stav = '0' AND (h.zpus_dopravy IS NULL OR h.zpus_dopravy in  (select zd.cislo_subjektu from lcs.wms_funkce_22 fce left outer join lcs.vztahysubjektu vs on vs.cislo_vztahu=22752 and vs.cislo_subjektu=fce.cislo_subjektu left outer join lcs.zpusob_dopravy zd on zd.cislo_subjektu = isnull(vs.cislo_vztaz_subjektu,zd.cislo_subjektu) where fce.cislo_subjektu = :funkceWMS ))";
                                    // Here the :sklad2 test needs all three parameters: issue from
                                    // position 'A', inter-warehouse transfer 'A' and implicit
                                    // target 'N'. Otherwise the target warehouse is not checked.
                                    if (WmsFunkceInst.GetParametr(funkceWms, "vydej_z_pozice", "N").Equals("A") && WmsFunkceInst.GetParametr(funkceWms, "meziskladovy_prevod", "N").Equals("A") && WmsFunkceInst.GetParametr(funkceWms, "implicitni_sklad2", "N").Equals("N"))
                                        sqlWhere += " AND coalesce(h.sklad2, :sklad2, 0) = coalesce(:sklad2, h.sklad2, 0)";
                                    if (typPokladu > 0) sqlWhere += " AND h.druh_sk_pohyb=" + Format.ToSql(typPokladu);
                                    // Only documents with no assigned picker are listed.
                                    sqlWhere += " AND vs2.cislo_subjektu IS NULL";
                                    sqlWhere += " ORDER BY 2";
                                }
                                else
                                    NewSqlForDoklady(out sqlSelect, out sqlFrom, out sqlWhere, funkceWms);
                                break;
                            case WMSFunkce.VytvoreniPoptavky:
                                // Open documents only, with no picker test and no ORDER BY.
                                sqlSelect = @" h.reference_subjektu AS 'GatWMS000027',h.datum AS 'GatWMS000037',substring(org.nazev_subjektu,1,30) AS 'GatWMS000069',zd.nazev_subjektu AS 'GatWMS000006', h.datum_plan AS 'GatWMS000038'";
                                sqlFrom = @" LEFT OUTER JOIN lcs.organizace org ON org.cislo_subjektu =h.organizace LEFT OUTER JOIN lcs.zpusob_dopravy zd ON zd.cislo_subjektu =h.zpus_dopravy";
                                sqlWhere = @" h.stav = '0'";
                                if (typPokladu > 0) sqlWhere += " AND h.druh_sk_pohyb=" + Format.ToSql(typPokladu);
                                break;
                            case WMSFunkce.VydejRezervace:
                                // Same columns as VytvoreniPoptavky, but for realised ('1')
                                // documents.
                                sqlSelect = @" h.reference_subjektu AS 'GatWMS000027',h.datum AS 'GatWMS000037',substring(org.nazev_subjektu,1,30) AS 'GatWMS000069',zd.nazev_subjektu AS 'GatWMS000006', h.datum_plan AS 'GatWMS000038'";
                                sqlFrom = @" LEFT OUTER JOIN lcs.organizace org ON org.cislo_subjektu =h.organizace LEFT OUTER JOIN lcs.zpusob_dopravy zd ON zd.cislo_subjektu =h.zpus_dopravy";
                                sqlWhere = @" h.stav = '1'";
                                if (typPokladu > 0) sqlWhere += " AND h.druh_sk_pohyb=" + Format.ToSql(typPokladu);
                                break;
                            case WMSFunkce.IntelekZahajeniVychystani:
                                // The folder join is inner, so a document with no lcs.poradace row
                                // is not listed.
                                sqlSelect = @" h.reference_subjektu AS 'GatWMS000027',spohyb.reference_subjektu as Druh,substring(org.nazev_subjektu,1,30) AS 'GatWMS000069',ss.reference_subjektu AS 'GatWMS000005',zd.nazev_subjektu AS 'GatWMS000006',h.cena_celkem AS 'GatWMS000070',h.datum_plan AS 'GatWMS000038',f.nazev AS 'GatWMS000035',h.datum AS 'GatWMS000037'";
                                sqlFrom = @" LEFT OUTER JOIN lcs.subjekty ss ON ss.cislo_subjektu  = h.sklad JOIN lcs.poradace f ON f.cislo_poradace=h.cislo_poradace LEFT OUTER JOIN lcs.vztahysubjektu vs2 ON vs2.cislo_vztahu=22688 AND vs2.cislo_vztaz_subjektu=h.cislo_subjektu LEFT OUTER JOIN lcs.zpusob_dopravy zd ON zd.cislo_subjektu =h.zpus_dopravy LEFT OUTER JOIN lcs.organizace org ON org.cislo_subjektu =h.organizace LEFT OUTER JOIN lcs.druh_sk_pohyb spohyb on spohyb.cislo_subjektu = h.druh_sk_pohyb";
                                // No sort is added. Lists only open documents with no
                                // relation-22688 row.
                                sqlWhere = @" h.stav = '0' AND  vs2.cislo_subjektu IS NULL";
                                break;
                            case WMSFunkce.ZahajeniVychystani:
                            case WMSFunkce.ZahajeniKooperace:
                                // Picking start and cooperation share one builder; cooperation
                                // adds a person column and a location column.
                                sqlSelect = @" h.reference_subjektu AS 'GatWMS000027',h.datum AS 'GatWMS000037'";
                                if (standardFce == WMSFunkce.ZahajeniKooperace) sqlSelect += ", z.prijmeni+' '+z.jmeno AS 'GatWMS000026', m.reference_subjektu AS 'GatWMS000071' ";
                                sqlSelect += @",zd.nazev_subjektu AS 'GatWMS000006', h.datum_plan AS 'GatWMS000038'";
                                sqlFrom = @" LEFT OUTER JOIN lcs.vztahysubjektu vs2 ON vs2.cislo_vztahu=22688 AND vs2.cislo_vztaz_subjektu=h.cislo_subjektu LEFT OUTER JOIN lcs.zamestnanci z ON z.cislo_subjektu=vs2.cislo_subjektu LEFT OUTER JOIN lcs.zpusob_dopravy zd ON zd.cislo_subjektu =h.zpus_dopravy";
                                if (standardFce == WMSFunkce.ZahajeniKooperace)
                                {
                                    // The inner joins to lines and master cards give one row per
                                    // eligible line, and DISTINCT merges rows whose shown values
                                    // are equal.
                                    sqlFrom += @" LEFT OUTER JOIN lcs.vztahysubjektu vs3 ON vs3.cislo_vztahu=22692 AND vs3.cislo_vztaz_subjektu=h.cislo_subjektu LEFT OUTER JOIN lcs.misto m ON m.cislo_subjektu=vs3.cislo_subjektu JOIN lcs.sk_polozka sp ON sp.cislo_subjektu=h.cislo_subjektu JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = sp.zdroj AND kks.typ_kmen_karta NOT IN ('U','S')";
                                }
                                // Worked for cooperation: a line of 10 with plan quantities of 6
                                // and 1 not found gives 10 > 5, so the document is listed.
                                sqlWhere = @" h.stav = '0'";
                                // Cooperation needs an assigned person and a line whose quantity
                                // exceeds the planned quantity minus not found.
                                if (standardFce == WMSFunkce.ZahajeniKooperace)
                                    sqlWhere += " AND vs2.cislo_subjektu IS NOT NULL AND sp.pocet > isnull((select sum(wp.pocet_plan-isnull(wp.pocet_nenalezeno,0)) from lcs.wms_polozka_22 wp where wp.typ='P' and wp.podklad_polozka=sp.cislo_objektu),0)";
                                else
                                    sqlWhere += " AND vs2.cislo_subjektu IS NULL ORDER BY 2";
                                break;
                            case WMSFunkce.StavVychystani:
                                // Documents with an assigned person, showing that person's name.
                                sqlSelect = @" h.reference_subjektu AS 'GatWMS000044', h.datum AS 'GatWMS000037', z.prijmeni+' '+z.jmeno AS 'GatWMS000026'";
                                sqlFrom = @" LEFT OUTER JOIN lcs.vztahysubjektu vs2 ON vs2.cislo_vztahu=22688 AND vs2.cislo_vztaz_subjektu=h.cislo_subjektu LEFT OUTER JOIN lcs.zamestnanci z ON z.cislo_subjektu=vs2.cislo_subjektu";
                                sqlWhere = @" h.stav = '0' AND vs2.cislo_subjektu IS NOT NULL ORDER BY 2";
                                break;
                        }

                        // A function id of 0 means no configured function. This is reported only
                        // after the switch has run.
                        if (funkceWms == 0)
                            Message.Error("GatWMS022058");

                        // Non-negative classes need a default folder. 0 also counts here, so the
                        // check also fails when the class is unknown.
                        if (tridaAbsolute >= 0)
                            if (poradac == 0)
                                Message.Error("GatWMS022149");

                        // The final statement is assembled in a fixed order: select, base joins,
                        // extra joins, WHERE 1=1, class and folder filters, warehouse, user state,
                        // then the case's own conditions. The case text may start with ORDER BY
                        // only because it is appended last.
                        sql = "SELECT DISTINCT h.cislo_subjektu,";
                        // Worked: StornoDokladu sets " h.reference_subjektu AS
                        // 'GatWMS000027',h.datum AS 'GatWMS000037'". With every warehouse allowed,
                        // the warehouse column goes after the first comma, between the reference
                        // and the date.
                        if (string.IsNullOrEmpty(sqlSelect)) sqlSelect += "h.reference_subjektu";
                        // The warehouse name is inserted after the first comma of the select list.
                        // A select with no comma has it inserted at the start.
                        if (this.BratVsechnySklady(funkceWms) && !sqlSelect.Contains("'GatWMS000005'")) sqlSelect = sqlSelect.Insert(sqlSelect.IndexOf(',', 0) + 1, "_sklad.nazev_subjektu AS 'GatWMS000005',");
                        // The line join is inner, so documents without lines never appear, and
                        // DISTINCT folds the repeats it makes. The user's warehouses are matched
                        // on the line's warehouse, and noris_folders supplies the folder's class.
                        sql += sqlSelect + @" FROM lcs.sk_hlavicka h
JOIN lcs.sk_polozka p ON p.cislo_subjektu = h.cislo_subjektu
JOIN lcs.nf_wms_dostupne_sklady_22(:userid) ds ON ds.cislo_subjektu = p.sklad
JOIN lcs.noris_folders nf ON nf.cislo_poradace=h.cislo_poradace
";
                        // Needed only for the warehouse-name column inserted above.
                        if (this.BratVsechnySklady(funkceWms)) sql += " LEFT OUTER JOIN lcs.subjekty _sklad ON _sklad.cislo_subjektu =h.sklad ";
                        // Case-specific joins follow the base joins, so they can refer to h and
                        // the base aliases.
                        if (!string.IsNullOrEmpty(sqlFrom)) sql += sqlFrom;
                        // 1=1 lets every later condition start with AND, whichever filters apply.
                        sql += " WHERE 1=1";
                        // The class filter applies only to positive classes; the folder filter is
                        // skipped when the whole class is allowed.
                        if (tridaAbsolute > 0) sql = sql + " AND nf.cislo_tridy = " + Format.ToSql(tridaAbsolute);
                        // Worked: class 211 with default folder 37 and BratCelouTridu false adds
                        // both a class test and a folder test. A negative class such as -5 adds
                        // neither.
                        if (tridaAbsolute > 0 && !this.BratCelouTridu(funkceWms)) sql = sql + " AND h.cislo_poradace = " + Format.ToSql(poradac);
                        // The document's own warehouse must equal :sklad unless the function
                        // allows every warehouse.
                        if (!this.BratVsechnySklady(funkceWms)) sql += " AND h.sklad= :sklad";
                        // Empty text means no user-state filter; otherwise the value is pasted in
                        // as a literal.
                        string uzivatelskyStavFiltr = WmsFunkceInst.GetParametr(funkceWms, "uzivatelsky_stav_filtr", "");
                        if (!string.IsNullOrEmpty(uzivatelskyStavFiltr))
                        {
                            sql = sql + " AND h.uzivatelsky_stav = " + Format.ToSql(uzivatelskyStavFiltr);
                        }
                        // The case fragment goes last and may end in ORDER BY. Worked:
                        // NewSqlForDoklady's text starts " h.stav = '0'", giving " AND  h.stav =
                        // '0' ...", and ends with " ORDER BY 2".
                        if (!string.IsNullOrEmpty(sqlWhere)) sql = sql + " AND " + sqlWhere;
                    }
                    break;
                case "get_podklad":
                    // No filter and no sort: every stock document, with its movement type shown
                    // through lcs.nf_edit_style.
                    sql = @"SELECT cislo_subjektu,reference_subjektu as 'GatWMS000027',lcs.nf_edit_style('typ_sk_pohyb',typ) as 'GatWMS000046' FROM lcs.sk_hlavicka";
                    break;
                case "22021":
                    // Needs :sklad. The columns use full table names, with no aliases.
                    sql = @"SELECT lcs.sk_hlavicka.cislo_subjektu,lcs.sk_hlavicka.reference_subjektu AS 'GatWMS000027',lcs.noris_classes.nazev_tridy AS 'GatWMS000034', lcs.poradace.nazev AS 'GatWMS000035' FROM lcs.sk_hlavicka LEFT OUTER JOIN lcs.poradace ON lcs.poradace.cislo_poradace = lcs.sk_hlavicka.cislo_poradace LEFT OUTER JOIN lcs.noris_classes ON lcs.noris_classes.cislo_tridy = lcs.poradace.cislo_tridy WHERE lcs.sk_hlavicka.sklad =:sklad";
                    // Class and folder come from this case's own parameters, which overwrite the
                    // class computed at the start.
                    trida = Convert.ToInt32(WmsFunkceInst.GetParametr(funkceWms, "trida", "0"));
                    // A class of 0 or less lists every document of the warehouse, with no folder
                    // test and no filter.
                    if (trida > 0)
                    {
                        sql = sql + " and lcs.poradace.cislo_tridy =" + Format.ToSql(trida);
                        int poradac = Convert.ToInt32(WmsFunkceInst.GetParametr(funkceWms, "poradac", "0"));
                        // A folder of 0 or less keeps all folders of the class.
                        if (poradac > 0)
                        {
                            sql = sql + " and lcs.poradace.cislo_poradace = " + Format.ToSql(poradac);
                        }
                        // _FilterToSelect takes sql by ref and can rewrite it. It runs before
                        // ORDER BY is appended.
                        _FilterToSelect(funkceWms, trida, poradac, ref sql);
                    }
                    sql += " ORDER BY lcs.sk_hlavicka.reference_subjektu";
                    break;
                case "22025":
                    // Cleared so that classes other than 161 add no columns or joins.
                    sqlSelect = string.Empty;
                    sqlFrom = string.Empty;

                    trida = Convert.ToInt32(WmsFunkceInst.GetParametr(funkceWms, "trida", "0"));
                    // Only class 161 adds item columns; any other class keeps the plain subject
                    // list.
                    switch (trida)
                    {
                        case 161:
                            // The leading comma joins these columns onto the reference column.
                            sqlSelect = @",kk.reference_subjektu as 'GatWMS000010',substring(kk.nazev_subjektu,1,30) as 'GatWMS000016'";
                            sqlFrom = @" LEFT OUTER JOIN lcs.vyrobni_cislo vc on vc.cislo_subjektu = lcs.subjekty.cislo_subjektu LEFT OUTER JOIN lcs.kmenova_karta_skladu kk on kk.cislo_subjektu = vc.zdroj";
                            break;
                    }
                    sql = @"SELECT lcs.subjekty.cislo_subjektu,lcs.subjekty.reference_subjektu as 'GatWMS000044'" + sqlSelect;
                    // TrimEnd removes a trailing comma before FROM when the added columns end with
                    // one.
                    sql = sql.TrimEnd(',');
                    // FROM follows the trimmed column list. The folder join is outer, so subjects
                    // without a folder are kept until the class filter below.
                    sql += @" FROM lcs.subjekty LEFT OUTER JOIN lcs.poradace  on lcs.poradace.cislo_poradace = lcs.subjekty.cislo_poradace";
                    if (!string.IsNullOrEmpty(sqlFrom)) sql += sqlFrom;
                    // A class of 0 or less adds no WHERE, so every subject is listed. No ORDER BY
                    // is added in either case.
                    if (trida > 0)
                    {
                        sql = sql + " WHERE lcs.poradace.cislo_tridy =" + Format.ToSql(trida);
                        int poradac = Convert.ToInt32(WmsFunkceInst.GetParametr(funkceWms, "poradac", "0"));
                        if (poradac > 0)
                        {
                            sql = sql + " AND lcs.poradace.cislo_poradace = " + Format.ToSql(poradac);
                        }
                        // Same filter step as in "22021", run after the folder test.
                        _FilterToSelect(funkceWms, trida, poradac, ref sql);
                    }
                    break;
                // Loan list. A configured "select_podklad" replaces the built-in one, which needs
                // :sklad.
                case "zapujcky":
                    if (!(funkceWms > 0))
                    {
                        Message.Error("GatWMS022148");
                    }
                    sql = WmsFunkceInst.GetParametr(funkceWms, "select_podklad", string.Empty);
                    // The folder condition compares with a scalar subquery, so a warehouse needs
                    // at most one relation-22703 row; with none, nothing is listed. Worked for
                    // GatWMS000074: 5 issued and 2 returned leave 3.
                    if (string.IsNullOrWhiteSpace(sql))
                    {
                        // Built in pieces: the first column depends on the standard function, and
                        // the rest is shared.
                        sql = @"SELECT";
                        // Return generation lists internal documents; other functions list the
                        // linked source stock documents.
                        if (standardFce == WMSFunkce.GenerovaniVracenky)
                            sql += " vsh.cislo_subjektu,";
                        else
                            sql += " pod.cislo_subjektu,";
                        // Lists open internal issues (outstanding quantity > 0) in the warehouse
                        // folder configured through relation 22703.
                        sql += @" obj.reference_subjektu AS 'GatWMS000073', pod.reference_subjektu AS 'GatWMS000072', o.reference_subjektu AS 'GatWMS000004', o.nazev_subjektu AS 'GatWMS000043', (select sum(isnull(pocet,0)-isnull(mnozstvi_vraceno,0)) from lcs.vnitro_sk_polozka where typ='1' and cislo_subjektu =vsh.cislo_subjektu group by cislo_subjektu) as 'GatWMS000074' FROM lcs.vnitro_sk_hlavicka vsh JOIN lcs.organizace o ON o.cislo_subjektu = vsh.prijemce JOIN lcs.subjekty s ON s.cislo_subjektu = vsh.cislo_subjektu JOIN lcs.vztahysubjektu vs1 ON vs1.cislo_vztahu=8562 AND vs1.cislo_vztaz_subjektu=vsh.cislo_subjektu JOIN lcs.sk_hlavicka pod ON pod.cislo_subjektu=vs1.cislo_subjektu JOIN lcs.vztahysubjektu vs3 ON vs3.cislo_vztahu=22695 AND vs3.cislo_vztaz_subjektu=pod.cislo_subjektu JOIN lcs.sk_hlavicka obj ON obj.cislo_subjektu=vs3.cislo_subjektu WHERE vsh.sklad= :sklad and  vsh.cislo_subjektu in (select cislo_subjektu from lcs.vnitro_sk_polozka where (isnull(pocet,0) - isnull(mnozstvi_vraceno,0))>0 and typ='1') and s.cislo_poradace=(select vs2.cislo_vztaz_subjektu from lcs.vztahysubjektu vs2 where vs2.cislo_vztahu=22703 and vs2.cislo_subjektu=vsh.sklad) ORDER BY 2";
                    }
                    break;
                // No built-in statement: without a configured "select_podklad", the empty string
                // is returned.
                case "vykres":
                    if (!(funkceWms > 0))
                    {
                        Message.Error("GatWMS022148");
                    }
                    sql = WmsFunkceInst.GetParametr(funkceWms, "select_podklad", string.Empty);
                    break;
                case "wms_ukoly":
                    // With funkceWms of 0 or less, the default task list is used directly.
                    if (funkceWms > 0)
                        sql = WmsFunkceInst.GetParametr(funkceWms, "select_podklad", string.Empty);
                    // Needs :userid. Worked: a task with no operator makes isnull(u.operator,
                    // :userid) equal :userid, so every user sees it. A task of another operator is
                    // hidden.
                    if (string.IsNullOrWhiteSpace(sql))
                    {
                        // Tasks that are unassigned or assigned to the user, in the user's
                        // warehouses and with no WMS document linked yet. Highest priority first.
                        sql = @"SELECT DISTINCT u.cislo_nonsubjektu,
     subj_3.reference_subjektu AS 'GatWMS000001',
     CASE when u.operator is null then 'N' else 'A' end AS 'P',
     subj_5.nazev_subjektu AS 'GatWMS000002',
     subj_6.nazev_subjektu AS 'GatWMS000004',
     subj_4.reference_subjektu AS 'GatWMS000005',
     subj_7.reference_subjektu AS 'GatWMS000005 2',
     zd.nazev_subjektu AS 'GatWMS000006',
     u.priorita AS 'GatWMS000007'
     FROM lcs.wms_ukol_22 u
     LEFT OUTER JOIN lcs.subjekty subj_3 on subj_3.cislo_subjektu=u.podklad
     LEFT OUTER JOIN lcs.subjekty subj_4 on subj_4.cislo_subjektu=u.sklad
     LEFT OUTER JOIN lcs.subjekty subj_5 on subj_5.cislo_subjektu=u.wms_funkce
     LEFT OUTER JOIN lcs.vztahysubjektu vs on vs.cislo_vztahu = 23285 and vs.cislo_subjektu = u.cislo_nonsubjektu
     LEFT OUTER JOIN lcs.sk_hlavicka h on h.cislo_subjektu = u.podklad
     LEFT OUTER JOIN lcs.subjekty subj_6 on subj_6.cislo_subjektu=h.organizace
     LEFT OUTER JOIN lcs.subjekty subj_7 on subj_7.cislo_subjektu=h.sklad2
     LEFT OUTER JOIN lcs.zpusob_dopravy zd ON zd.cislo_subjektu =h.zpus_dopravy
     WHERE isnull(u.operator, :userid) = :userid
     AND u.sklad in (select cislo_subjektu from lcs.nf_wms_dostupne_sklady_22(:userid))
     AND vs.cislo_vztaz_subjektu IS NULL
     ORDER BY u.priorita DESC, u.cislo_nonsubjektu DESC";
                    }
                    break;
                // Needs :userid and :podklad. Lists shipments with no printed label that are not
                // cancelled and whose delivery address equals the issue's. A shipment and an issue
                // that both lack an address match as 0 = 0. Every row carries the current user's
                // login.
                case "zasilka_intelek":
                    sql = @"SELECT z.cislo_subjektu,s.reference_subjektu AS 'GatWMS000051',o.nazev_subjektu AS 'GatWMS000055',zam.login_id AS 'Login', z.depo AS 'GatWMS000053',z.trasa AS 'GatWMS000056' 
FROM lcs.zasilka_22 z
LEFT OUTER JOIN lcs.subjekty s ON s.cislo_subjektu =z.cislo_subjektu
LEFT OUTER JOIN lcs.poradace pp ON pp.cislo_poradace = s.cislo_poradace
LEFT OUTER JOIN lcs.organizace o ON o.cislo_subjektu = z.dodaci_adresa
LEFT OUTER JOIN lcs.zamestnanci zam ON zam.cislo_subjektu = :userid
WHERE z.stitek_tisten IS NULL AND z.stornovano IS NULL
AND isnull(z.dodaci_adresa,0) =(select isnull(coalesce(sh.expozitura2, sh.organizace2, sh.expozitura, sh.organizace),0) from lcs.sk_hlavicka sh where sh.cislo_subjektu =:podklad ) ORDER BY 2";
                    break;
                // Needs :sklad. Worked: a folder with no relation-23630 row becomes :sklad =
                // :sklad and is listed, while one linked to another warehouse is not.
                case "poradac_zasilek":
                    // Folders of class 22236 that are unlinked or linked to :sklad.
                    sql = @"SELECT p.cislo_poradace,p.nazev AS 'GatWMS000035' FROM lcs.poradace p JOIN lcs.nis_tridy t ON  t.cislo_tridy =p.cislo_tridy LEFT OUTER JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 23630 AND vs.cislo_vztaz_subjektu = p.cislo_poradace  WHERE t.cislo_tridy = 22236 AND isnull(vs.cislo_subjektu, :sklad) = :sklad ORDER BY 2";
                    break;
                case "nakladovy_kus":
                    // Needs :poradac_zasilek. Folder 22125 and class 13 are fixed in the text.
                    sql = @"SELECT s.cislo_subjektu, s.reference_subjektu AS 'GatWMS000066', nazev_subjektu AS 'GatWMS000043' FROM lcs.subjekty s JOIN lcs.poradace p ON p.cislo_poradace =s.cislo_poradace JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu=22723 AND vs.cislo_subjektu=s.cislo_subjektu WHERE s.cislo_poradace = 22125 AND p.cislo_tridy=13 AND vs.cislo_vztaz_subjektu= :poradac_zasilek ORDER BY 2";
                    break;
                case "tr_baleni":
                    // Needs :typ_baleni. Lists packages of character 'B' in state '0' or 'R' whose
                    // WMS packing state is 'Z' or unset.
                    sql = @"SELECT h.cislo_subjektu, (select top 1 m.reference_subjektu from lcs.subjekty m join lcs.transport_polozka tp on tp.umisteni = m.cislo_subjektu where tp.cislo_subjektu = h.cislo_subjektu) 'GatWMS000065',  h.reference_subjektu as 'GatWMS000044', h.nazev_subjektu as 'GatWMS000043',h.datum_baleni as 'GatWMS000075' FROM lcs.transport_hlavicka h left outer join lcs.uda_transportni_baleni_22 u on u.cislo_subjektu = h.cislo_subjektu WHERE h.typ = :typ_baleni and h.charakter_tr_baleni = 'B' and h.stav in ('0','R') and isnull(u.wms_stav_baleni,'Z') = 'Z'";
                    // The recipient falls back from org2 through branch to org and finally to -1,
                    // so a null recipient never matches.
                    if (ParametrExists("prijemce"))
                        sql += " and coalesce(h.organizace2, h.expozitura, h.organizace, -1) = :prijemce";
                    // Added only when "master_baleni" was sent, and the text then names
                    // :master_baleni.
                    if (ParametrExists("master_baleni"))
                    {
                        // For higher-level packing, only packages that are not already nested and
                        // are not the master itself.
                        sql += " and ((select count(*) from lcs.transport_polozka tp where tp.zdroj = h.cislo_subjektu)=0) and h.cislo_subjektu <> :master_baleni";
                    }
                    break;
                case "wms_zasilka":
                    // Needs :userid. Lists shipments in state 10 that belong to no warehouse or to
                    // one the user may use.
                    sql = @"SELECT z.cislo_subjektu, z.reference_subjektu as 'GatWMS000050', dp.reference_subjektu as 'GatWMS000106', o.nazev_subjektu as 'GatWMS000055', zam.login_id AS 'Login' 
FROM lcs.wms_zasilka_22 z
LEFT OUTER JOIN lcs.subjekty dp ON dp.cislo_subjektu=z.druh_prepravy
LEFT OUTER JOIN lcs.zamestnanci zam ON zam.cislo_subjektu = :userid
LEFT OUTER JOIN lcs.subjekty o ON o.cislo_subjektu=z.prijemce 
WHERE z.stav_zasilky in (10) and (z.sklad is null or z.sklad in (select cislo_subjektu from lcs.nf_wms_dostupne_sklady_22(:userid)))";
                    // Worked: a shipment with no recipient becomes -1, so it never equals a real
                    // :prijemce.
                    if (ParametrExists("prijemce"))
                        sql += " and coalesce(z.prijemce, -1) = :prijemce";
                    // The same -1 rule applies to a missing transport type.
                    if (ParametrExists("druh_prepravy"))
                        sql += " and coalesce(z.druh_prepravy, -1) = :druh_prepravy";
                    break;
                case "zasilky_pro_expedici":
                    if (funkceWms > 0)
                        sql = WmsFunkceInst.GetParametr(funkceWms, "select_podklad", string.Empty);
                    if (string.IsNullOrWhiteSpace(sql))
                    {
                        // Needs :userid. Lists shipments in state 20. vs1 reaches the issues
                        // through relation 22431, and vs2 and vs3 reach an expedition through
                        // relation 23582 from the issue or from the shipment. DISTINCT removes
                        // repeats from several issues.
                        sql = @"SELECT DISTINCT z.cislo_subjektu, isnull(z.nazev_subjektu, z.reference_subjektu) as 'GatWMS000050', dp.reference_subjektu as 'GatWMS000106', o.nazev_subjektu as 'GatWMS000055'
FROM lcs.wms_zasilka_22 z
LEFT OUTER JOIN lcs.subjekty dp ON dp.cislo_subjektu=z.druh_prepravy
LEFT OUTER JOIN lcs.zamestnanci zam ON zam.cislo_subjektu = :userid
LEFT OUTER JOIN lcs.subjekty o ON o.cislo_subjektu=z.prijemce 
LEFT OUTER JOIN lcs.vztahysubjektu vs1 on vs1.cislo_vztahu = 22431 and vs1.cislo_vztaz_subjektu = z.cislo_subjektu
LEFT OUTER JOIN lcs.vztahysubjektu vs2 on vs2.cislo_vztahu = 23582 and vs2.cislo_vztaz_subjektu = vs1.cislo_subjektu 
LEFT OUTER JOIN lcs.vztahysubjektu vs3 on vs3.cislo_vztahu = 23582 and vs3.cislo_vztaz_subjektu = z.cislo_subjektu 
WHERE z.stav_zasilky in (20) and (z.sklad is null or z.sklad in (select cislo_subjektu from lcs.nf_wms_dostupne_sklady_22(:userid)))";
                        // An expedition, given either through the issue or directly on the
                        // shipment, replaces the transport-type and recipient filters.
                        if (ParametrExists("expedice"))
                            sql += " and :expedice in (vs2.cislo_subjektu, vs3.cislo_subjektu)";
                        else
                        {
                            // Applied only when no expedition was sent, and each filter is added
                            // only when its own parameter was sent.
                            if (ParametrExists("druh_prepravy"))
                                sql += " and z.druh_prepravy = :druh_prepravy";
                            if (ParametrExists("prijemce"))
                                sql += " and z.prijemce = :prijemce";
                        }
                    }
                    break;
                case "prijemce":
                    // Needs :userid. Lists recipients of shipments in state 20, optionally for one
                    // transport type.
                    sql = @"SELECT DISTINCT o.cislo_subjektu, o.nazev_subjektu as 'GatWMS000055'
FROM lcs.wms_zasilka_22 z
LEFT OUTER JOIN lcs.subjekty o ON o.cislo_subjektu=z.prijemce 
WHERE z.stav_zasilky in (20) and (z.sklad is null or z.sklad in (select cislo_subjektu from lcs.nf_wms_dostupne_sklady_22(:userid)))";
                    if (ParametrExists("druh_prepravy"))
                        sql += " and z.druh_prepravy = :druh_prepravy";
                    break;
                case "rozpracovane":
                    // A configured "select_rozpracovane" replaces the whole per-function list.
                    sql = WmsFunkceInst.GetParametr(funkceWms, "select_rozpracovane", string.Empty);
                    if (string.IsNullOrWhiteSpace(sql))
                    {
                        WMSFunkce standardFceEnum2 = standardFce;
                        // Every branch lists the user's open ('Z') documents of this function; the
                        // case decides only the columns and the warehouse filter.
                        switch (standardFceEnum2)
                        {
                            case WMSFunkce.PodkladProPresun:
                            case WMSFunkce.StornoDokladu:
                            case WMSFunkce.VytvoreniPlanu:
                            case WMSFunkce.StavVychystani:
                            case WMSFunkce.KontrolaZbozi:
                            case WMSFunkce.InfoDoklad:
                            case WMSFunkce.ImportVCaSarzi:
                            case WMSFunkce.InfoSubjekt:
                            case WMSFunkce.ObecnaFunkce:
                            case WMSFunkce.VytvoreniPoptavky:
                            // The default branch and the labelled cases share one statement; the
                            // labels are there only for readability.
                            default:
                                // Needs :funkceWMS and :userid, plus :sklad when the filter is
                                // added. The subquery counts the WMS lines of each document.
                                sql = @"SELECT d.cislo_nonsubjektu AS cislo, h.reference_subjektu AS 'GatWMS000044', h.nazev_subjektu AS 'GatWMS000043', d.datum_vzniku AS 'GatWMS000003', (select isnull(COUNT(cislo_nonsubjektu),0) from lcs.wms_polozka_22 where wms_doklad = d.cislo_nonsubjektu) AS 'GatWMS000076'";
                                // When documents exist, the warehouse column is shown and the
                                // warehouse filter is dropped.
                                if (this.DocumentsExists) sql = sql + @",ss.nazev_subjektu AS 'GatWMS000005'";
                                sql += @" FROM lcs.wms_doklad_22 d 
 LEFT OUTER JOIN lcs.sk_hlavicka h ON h.cislo_subjektu = d.podklad
 LEFT OUTER JOIN lcs.subjekty ss ON ss.cislo_subjektu  = d.sklad
  WHERE d.stav = 'Z' AND d.wms_funkce = :funkceWMS AND d.operator = :userid";
                                // Worked: with DocumentsExists false and the function limited to
                                // one warehouse, only documents of :sklad show. Otherwise no
                                // warehouse filter is added.
                                if (!this.DocumentsExists && !this.BratVsechnySklady(funkceWms)) sql += " AND d.sklad = :sklad";
                                sql += @" ORDER BY d.cislo_nonsubjektu";
                                break;
                            case WMSFunkce.IndetVychystaniKanbanu:
                                // Kanban picking always filters on :sklad. The location join is
                                // inner, so documents without umisteni_2 are not listed.
                                sql = @"
SELECT  d.cislo_nonsubjektu AS cislo,
m.reference_subjektu AS 'Cílové místo',
d.datum_vzniku AS 'GatWMS000003'
FROM lcs.wms_doklad_22 d 
JOIN lcs.misto m ON m.cislo_subjektu = d.umisteni_2
WHERE d.stav = 'Z'
AND d.wms_funkce = :funkceWMS
AND d.sklad = :sklad
AND d.operator = :userid
ORDER BY d.cislo_nonsubjektu";
                                break;

                            case WMSFunkce.PresunRucni:
                                // Shows the target location under 'V', and the warehouse when
                                // DocumentsExists is true; the same flag also drops the :sklad
                                // filter.
                                sql = @"SELECT d.cislo_nonsubjektu AS cislo, h.nazev_subjektu AS 'GatWMS000043', exp.reference_subjektu AS 'V', d.datum_vzniku AS 'GatWMS000003', (select isnull(COUNT(cislo_nonsubjektu),0) from lcs.wms_polozka_22 where wms_doklad  = d.cislo_nonsubjektu) AS 'GatWMS000076'";
                                if (this.DocumentsExists) sql += @",ss.nazev_subjektu AS 'GatWMS000005'";
                                sql += @" FROM lcs.wms_doklad_22 d 
 LEFT OUTER JOIN lcs.sk_hlavicka h ON h.cislo_subjektu=d.podklad
 LEFT OUTER JOIN lcs.misto exp ON exp.cislo_subjektu = d.umisteni_2
 LEFT OUTER JOIN lcs.subjekty ss ON ss.cislo_subjektu  = d.sklad
  WHERE d.stav='Z' AND d.wms_funkce = :funkceWMS AND d.operator = :userid";
                                if (!this.DocumentsExists) sql += " AND d.sklad = :sklad";
                                sql += @" ORDER BY d.cislo_nonsubjektu";
                                break;

                            case WMSFunkce.PresunSvozikem:
                                // Shows the transport device and the operator's login, always
                                // filtered on :sklad.
                                sql = @"SELECT d.cislo_nonsubjektu AS cislo, m.reference_subjektu AS 'GatWMS000077', d.datum_vzniku AS 'GatWMS000003', nu.login_id AS 'GatWMS000078', (select isnull(COUNT(cislo_nonsubjektu),0) from lcs.wms_polozka_22 where wms_doklad  = d.cislo_nonsubjektu) AS 'GatWMS000076' FROM lcs.wms_doklad_22 d 
 LEFT OUTER JOIN lcs.misto m ON m.cislo_subjektu=d.prepravni_zarizeni
 LEFT OUTER JOIN lcs.zamestnanci nu ON nu.cislo_subjektu=d.operator
  WHERE d.stav='Z' AND d.wms_funkce = :funkceWMS AND d.sklad = :sklad AND d.operator = :userid";
                                sql += @" ORDER BY d.cislo_nonsubjektu";
                                break;

                            case WMSFunkce.KontrolaPozice:
                            case WMSFunkce.KontrolaZboziNaPozici:
                                // The item column is added only for the item-at-position check.
                                // Rows are sorted by the location's pruchod_skladem, then by
                                // reference.
                                sql = @"SELECT d.cislo_nonsubjektu AS cislo, m.reference_subjektu AS 'GatWMS000013',";
                                if (standardFce == WMSFunkce.KontrolaZboziNaPozici) sql += " k.reference_subjektu AS 'GatWMS000010',";
                                sql += @" d.datum_vzniku AS 'GatWMS000003', (select isnull(COUNT(cislo_nonsubjektu),0) from lcs.wms_polozka_22 where wms_doklad  = d.cislo_nonsubjektu) AS 'GatWMS000076' FROM lcs.wms_doklad_22 d 
 LEFT OUTER JOIN lcs.sk_hlavicka h ON h.cislo_subjektu=d.podklad
 LEFT OUTER JOIN lcs.misto m ON m.cislo_subjektu = d.umisteni_1
 LEFT OUTER JOIN lcs.kmenova_karta_skladu k ON k.cislo_subjektu = d.zdroj
  WHERE d.stav='Z' AND d.wms_funkce = :funkceWMS AND d.sklad = :sklad AND d.operator = :userid ORDER BY m.pruchod_skladem, m.reference_subjektu";
                                break;

                            case WMSFunkce.InventuraPozice:
                            case WMSFunkce.InventuraZboziPozice:
                            case WMSFunkce.AutomobileInventura:
                                // Position and item inventories share this text, and only
                                // InventuraPozice gets the position column.
                                if (standardFce != WMSFunkce.AutomobileInventura)
                                {
                                    sql = @"SELECT d.cislo_nonsubjektu AS cislo,";
                                    if (standardFce == WMSFunkce.InventuraPozice) sql += " m.reference_subjektu AS 'GatWMS000013',";
                                    sql += @" ih.reference_subjektu AS 'GatWMS000079', d.kolo AS 'GatWMS000080', d.datum_vzniku AS 'GatWMS000003', (select COUNT(cislo_nonsubjektu) from lcs.wms_polozka_22 where wms_doklad  = d.cislo_nonsubjektu) AS 'GatWMS000076' FROM lcs.wms_doklad_22 d 
 LEFT OUTER JOIN lcs.sk_hlavicka h ON h.cislo_subjektu=d.podklad
 LEFT OUTER JOIN lcs.inventura_hlavicka ih ON ih.cislo_subjektu =d.podklad
 LEFT OUTER JOIN lcs.misto m ON m.cislo_subjektu = d.umisteni_1
  WHERE d.stav='Z' AND d.wms_funkce = :funkceWMS AND d.sklad = :sklad AND d.operator = :userid";
                                    sql += @" ORDER BY d.cislo_nonsubjektu";
                                }
                                else
                                {
                                    // Automotive inventory: no :sklad filter, and the inventory
                                    // and warehouse joins are inner.
                                    sql = @"SELECT 
d.cislo_nonsubjektu AS cislo,
ih.reference_subjektu AS 'GatWMS000079', 
s.reference_subjektu AS 'GatWMS000005',
d.kolo AS 'GatWMS000080', 
d.datum_vzniku AS 'GatWMS000003', 
(select COUNT(cislo_nonsubjektu) from lcs.wms_polozka_22 where wms_doklad  = d.cislo_nonsubjektu) AS 'GatWMS000076'
FROM lcs.wms_doklad_22 d 
JOIN lcs.inventura_hlavicka ih ON ih.cislo_subjektu =d.podklad
JOIN lcs.subjekty s ON s.cislo_subjektu = d.sklad
WHERE d.stav='Z'
AND d.wms_funkce = :funkceWMS
AND d.operator = :userid
ORDER BY d.cislo_nonsubjektu";
                                }
                                break;

                            case WMSFunkce.PresunPodlePlanu:
                                sql = @"SELECT d.cislo_nonsubjektu AS cislo, h.reference_subjektu AS 'GatWMS000044', h.nazev_subjektu AS 'GatWMS000043', d.datum_vzniku AS 'GatWMS000003', (select isnull(COUNT(cislo_nonsubjektu),0) from lcs.wms_polozka_22 where wms_doklad  = d.cislo_nonsubjektu) AS 'GatWMS000076' FROM lcs.wms_doklad_22 d 
 LEFT OUTER JOIN lcs.sk_hlavicka h ON h.cislo_subjektu=d.podklad
  WHERE d.stav='Z' AND d.wms_funkce = :funkceWMS AND d.sklad = :sklad AND d.operator = :userid";
                                sql += @" ORDER BY d.cislo_nonsubjektu";
                                break;

                            case WMSFunkce.ZahajeniVychystani:
                            case WMSFunkce.ZahajeniKooperace:
                                            // Shows the position from umisteni_1.
                                            sql = @"SELECT d.cislo_nonsubjektu AS cislo, h.reference_subjektu AS 'GatWMS000044', h.nazev_subjektu AS 'GatWMS000043', m.reference_subjektu AS 'GatWMS000071',  d.datum_vzniku AS 'GatWMS000003', (select isnull(COUNT(cislo_nonsubjektu),0) from lcs.wms_polozka_22 where wms_doklad  = d.cislo_nonsubjektu) AS 'GatWMS000076' FROM lcs.wms_doklad_22 d 
 LEFT OUTER JOIN lcs.sk_hlavicka h ON h.cislo_subjektu=d.podklad
 LEFT OUTER JOIN lcs.misto m ON m.cislo_subjektu=d.umisteni_1
  WHERE d.stav='Z' AND d.wms_funkce = :funkceWMS AND d.sklad = :sklad AND d.operator = :userid";
                                sql += @" ORDER BY d.cislo_nonsubjektu";
                                break;

                            case WMSFunkce.GenerovaniVracenky:
                                // The source is an internal document here, and its recipient is
                                // shown.
                                sql = @"SELECT d.cislo_nonsubjektu AS cislo, s1.reference_subjektu AS 'GatWMS000044', s1.nazev_subjektu AS 'GatWMS000043', o.nazev_subjektu AS 'GatWMS000004', d.datum_vzniku AS 'GatWMS000003', (select isnull(COUNT(cislo_nonsubjektu),0) from lcs.wms_polozka_22 where wms_doklad  = d.cislo_nonsubjektu) AS 'GatWMS000076' FROM lcs.wms_doklad_22 d
 LEFT OUTER JOIN lcs.vnitro_sk_hlavicka h ON h.cislo_subjektu=d.podklad
 LEFT OUTER JOIN lcs.subjekty s1 ON s1.cislo_subjektu=h.cislo_subjektu
 LEFT OUTER JOIN lcs.organizace o ON o.cislo_subjektu=h.prijemce
  WHERE d.stav='Z' AND d.wms_funkce = :funkceWMS AND d.sklad = :sklad AND d.operator = :userid";
                                sql += @" ORDER BY d.cislo_nonsubjektu";
                                break;

                            case WMSFunkce.Zapujcka:
                            case WMSFunkce.VraceniZapujcky:
                                // Loans and returns show the stock document's organisation.
                                sql = @"SELECT d.cislo_nonsubjektu AS cislo,s1.reference_subjektu AS 'GatWMS000044', s1.nazev_subjektu AS 'GatWMS000043', o.nazev_subjektu AS 'GatWMS000004',d.datum_vzniku AS 'GatWMS000003', (select isnull(COUNT(cislo_nonsubjektu),0) from lcs.wms_polozka_22 where wms_doklad  = d.cislo_nonsubjektu) AS 'GatWMS000076' FROM lcs.wms_doklad_22 d
 LEFT OUTER JOIN lcs.sk_hlavicka h ON h.cislo_subjektu=d.podklad
 LEFT OUTER JOIN lcs.subjekty s1 ON s1.cislo_subjektu=h.cislo_subjektu
 LEFT OUTER JOIN lcs.organizace o ON o.cislo_subjektu=h.organizace
  WHERE d.stav='Z' AND d.wms_funkce = :funkceWMS AND d.sklad = :sklad AND d.operator = :userid";
                                sql += @" ORDER BY d.cislo_nonsubjektu";
                                break;

                            case WMSFunkce.PlanZaskladneni:
                                sql = @"SELECT d.cislo_nonsubjektu AS cislo, h.reference_subjektu AS 'GatWMS000044', h.nazev_subjektu AS 'GatWMS000043', d.datum_vzniku AS 'GatWMS000003', (select isnull(COUNT(cislo_nonsubjektu),0) from lcs.wms_polozka_22 where wms_doklad  = d.cislo_nonsubjektu) AS 'GatWMS000076' FROM lcs.wms_doklad_22 d 
 LEFT OUTER JOIN lcs.sk_hlavicka h ON h.cislo_subjektu=d.podklad
  WHERE d.stav='Z' AND d.wms_funkce = :funkceWMS AND d.sklad = :sklad AND d.operator = :userid";
                                sql += @" ORDER BY d.cislo_nonsubjektu";
                                break;

                            case WMSFunkce.MeziskladovyPrevod:
                                // Shows the source warehouse and the target warehouse ('Cílový
                                // sklad'), and drops :sklad when DocumentsExists is true.
                                sql = @"SELECT d.cislo_nonsubjektu AS cislo, h.reference_subjektu AS 'GatWMS000044', h.nazev_subjektu AS 'GatWMS000043', d.datum_vzniku AS 'GatWMS000003', ss.reference_subjektu AS 'GatWMS000005', ss2.reference_subjektu AS 'Cílový sklad', (select isnull(COUNT(cislo_nonsubjektu),0) from lcs.wms_polozka_22 where wms_doklad  = d.cislo_nonsubjektu) AS 'GatWMS000076' FROM lcs.wms_doklad_22 d 
 LEFT OUTER JOIN lcs.sk_hlavicka h ON h.cislo_subjektu=d.podklad
 LEFT OUTER JOIN lcs.subjekty ss ON ss.cislo_subjektu  = d.sklad
 LEFT OUTER JOIN lcs.subjekty ss2 ON ss2.cislo_subjektu = d.sklad2
  WHERE d.stav='Z' AND d.wms_funkce = :funkceWMS AND d.operator = :userid";
                                if (!this.DocumentsExists) sql += " AND d.sklad = :sklad";
                                sql += @" ORDER BY d.cislo_nonsubjektu";
                                break;

                            case WMSFunkce.BaleniVydejky:
                                            // Shows the package linked through relation 22694 in
                                            // column GatWMS000081.
                                            sql = @"SELECT d.cislo_nonsubjektu AS cislo, h.reference_subjektu AS 'GatWMS000044', h.nazev_subjektu AS 'GatWMS000043', tb.reference_subjektu AS 'GatWMS000081', d.datum_vzniku AS 'GatWMS000003', (select isnull(COUNT(cislo_nonsubjektu),0) from lcs.wms_polozka_22 where wms_doklad  = d.cislo_nonsubjektu) AS 'GatWMS000076'";
                                if (this.DocumentsExists) sql += @",ss.nazev_subjektu AS 'GatWMS000005'";
                                sql += @" FROM lcs.wms_doklad_22 d 
 LEFT OUTER JOIN lcs.sk_hlavicka h ON h.cislo_subjektu=d.podklad
 LEFT OUTER JOIN lcs.misto exp ON exp.cislo_subjektu = d.umisteni_2
 LEFT OUTER JOIN lcs.subjekty ss ON ss.cislo_subjektu  = d.sklad
 LEFT OUTER JOIN lcs.vztahysubjektu vtb on vtb.cislo_vztahu = 22694 and vtb.cislo_subjektu =d.cislo_nonsubjektu
 LEFT OUTER JOIN lcs.transport_hlavicka tb on tb.cislo_subjektu  = vtb.cislo_vztaz_subjektu
  WHERE d.stav='Z' AND d.wms_funkce = :funkceWMS AND d.operator = :userid";
                                if (!this.DocumentsExists) sql += " AND d.sklad = :sklad";
                                sql += @" ORDER BY d.cislo_nonsubjektu";
                                break;

                            case WMSFunkce.IntelekBaleni:
                                // Shows the shipment and its delivery organisation. The warehouse
                                // filter depends on BratVsechnySklady, not on DocumentsExists.
                                sql = @"SELECT d.cislo_nonsubjektu AS cislo, h.reference_subjektu AS 'GatWMS000027', zas.reference_subjektu AS 'GatWMS000051', o.nazev_subjektu AS 'GatWMS000055', d.datum_vzniku AS 'GatWMS000003',  (select isnull(COUNT(cislo_nonsubjektu),0) from lcs.wms_polozka_22 where wms_doklad  = d.cislo_nonsubjektu) AS 'GatWMS000076' FROM lcs.wms_doklad_22 d 
 LEFT OUTER JOIN lcs.sk_hlavicka h ON h.cislo_subjektu=d.podklad
 LEFT OUTER JOIN lcs.vztahysubjektu vs1 ON vs1.cislo_vztahu=22694 AND vs1.cislo_subjektu=d.cislo_nonsubjektu
 LEFT OUTER JOIN lcs.subjekty zas ON zas.cislo_subjektu=vs1.cislo_vztaz_subjektu
 LEFT OUTER JOIN lcs.zasilka_22 z ON z.cislo_subjektu =zas.cislo_subjektu
 LEFT OUTER JOIN lcs.organizace o ON o.cislo_subjektu = z.dodaci_adresa
  WHERE d.stav='Z' AND d.wms_funkce = :funkceWMS AND d.operator = :userid";
                                if (!this.BratVsechnySklady(funkceWms)) sql += " AND d.sklad =:sklad";
                                sql += @" ORDER BY d.cislo_nonsubjektu";
                                break;

                            case WMSFunkce.BaleniVyssiUrovne:
                                // No operator or warehouse filter: every open document of the
                                // function, with its package counts.
                                sql = @"SELECT d.cislo_nonsubjektu,bal.reference_subjektu as 'GatWMS000082',lcs.nf_edit_style('typ_transportni_baleni',bal.typ) as 'GatWMS000046', (select count(tp.zdroj) from lcs.transport_polozka tp join lcs.transport_hlavicka ths on ths.cislo_subjektu  = tp.zdroj and ths.charakter_tr_baleni = 'B' where  tp.cislo_subjektu = bal.cislo_subjektu) as 'GatWMS000083', (select COUNT(cislo_vztaz_subjektu) from lcs.vztahysubjektu where cislo_vztahu  = 23122 and cislo_subjektu  =d.cislo_nonsubjektu) as 'GatWMS000084' FROM lcs.wms_doklad_22 d left outer join lcs.vztahysubjektu vs on vs.cislo_subjektu  = d.cislo_nonsubjektu and vs.cislo_vztahu  = 22694 left outer join lcs.transport_hlavicka bal on bal.cislo_subjektu  = vs.cislo_vztaz_subjektu WHERE d.stav ='Z' and d.wms_funkce = :funkceWMS";
                                sql += @" ORDER BY d.cislo_nonsubjektu";
                                break;

                            case WMSFunkce.AutomobilePlanPrijmu:
                                // Needs :funkceWMS and :userid. Lists documents in any of the
                                // user's warehouses, narrowed to :sklad unless all warehouses are
                                // allowed.
                                sql = @"SELECT d.cislo_nonsubjektu AS cislo,
ss.nazev_subjektu AS 'GatWMS000005',
d.datum_vzniku AS 'GatWMS000003',
(select isnull(COUNT(cislo_nonsubjektu),0) from lcs.wms_polozka_22 where wms_doklad = d.cislo_nonsubjektu) AS 'GatWMS000076'
FROM lcs.wms_doklad_22 d 
JOIN lcs.subjekty ss ON ss.cislo_subjektu  = d.sklad
WHERE d.stav = 'Z'
AND d.wms_funkce = :funkceWMS
AND d.sklad in (select cislo_subjektu from lcs.nf_wms_dostupne_sklady_22(:userid))";
                                if (!this.BratVsechnySklady(funkceWms)) sql += " AND d.sklad = :sklad";
                                sql += @" ORDER BY d.cislo_nonsubjektu";
                                break;
                        }
                    }
                    break;
                // The display column follows the same standard-function rules as hledej_doklad,
                // plus the package reference for 22029.
                case "rozpracovano_view":
                    // :userid 0 shows open documents of every operator.
                    sql = @"SELECT d.cislo_nonsubjektu, /*ROW_NUMBER() OVER(ORDER BY d.cislo_nonsubjektu) AS 'Ř.', */ case when f.standardni_funkce in (22017,22008) THEN m.nazev_subjektu when f.standardni_funkce in (22015,22018) THEN m.nazev_subjektu+' , '+ substring (kks.reference_subjektu,0,10) when f.standardni_funkce in (22006,22011) THEN m1.reference_subjektu when f.standardni_funkce = 22029 THEN bal.reference_subjektu else sh.reference_subjektu  end AS 'GatWMS000001', s1.nazev_subjektu AS 'GatWMS000002', d.datum_vzniku AS 'GatWMS000003', sklad.reference_subjektu AS 'GatWMS000005' FROM lcs.wms_doklad_22 d LEFT OUTER JOIN lcs.sk_hlavicka sh ON sh.cislo_subjektu=d.podklad LEFT OUTER JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = d.zdroj JOIN lcs.subjekty s1 ON s1.cislo_subjektu=d.wms_funkce LEFT OUTER JOIN lcs.wms_funkce_22 f ON f.cislo_subjektu = d.wms_funkce LEFT OUTER JOIN lcs.misto m ON m.cislo_subjektu = d.umisteni_1 LEFT OUTER JOIN lcs.misto m1 ON m1.cislo_subjektu = d.prepravni_zarizeni LEFT OUTER JOIN lcs.vztahysubjektu vs on vs.cislo_subjektu =d.cislo_nonsubjektu and vs.cislo_vztahu=22694 LEFT OUTER JOIN lcs.subjekty bal on bal.cislo_subjektu = vs.cislo_vztaz_subjektu LEFT OUTER JOIN lcs.subjekty sklad on sklad.cislo_subjektu = d.sklad WHERE d.stav = 'Z' AND d.operator = case when :userid = 0 then d.operator else :userid end ORDER BY d.cislo_nonsubjektu";
                    break;
                case "select_modulu":
                    // Needs :userid. Lists active modules the user may use, with names translated
                    // when a row for the current language exists.
                    sql = @"SELECT DISTINCT m.cislo_subjektu, 
isnull(cjn.reference_cij, s.reference_subjektu) AS 'GatWMS000044', 
isnull(cjn.nazev_cij, s.nazev_subjektu) AS 'GatWMS000043'
FROM lcs.wms_modul_22_hlavicka m
JOIN lcs.subjekty s ON s.cislo_subjektu = m.cislo_subjektu
LEFT OUTER JOIN (lcs.cizjaznaz cjn JOIN lcs.subjekty j ON cjn.jazyk = j.cislo_subjektu AND j.reference_subjektu = " + Format.ToSql(Noris.Srv.gCache.LangID) + @") ON cjn.subjekt_cij = s.cislo_subjektu
WHERE m.aktivni = 'A' 
AND m.cislo_subjektu in (select cislo_subjektu from lcs.nf_wms_dostupne_moduly_22(:userid))
ORDER BY 2";
                    break;
                case "select_skladu":
                    // Needs :userid.
                    sql = @"SELECT DISTINCT sk.cislo_subjektu, s.reference_subjektu AS 'GatWMS000044', s.nazev_subjektu AS 'GatWMS000043'
FROM lcs.nf_wms_dostupne_sklady_22(:userid) sk
JOIN lcs.subjekty s ON s.cislo_subjektu = sk.cislo_subjektu
ORDER BY 2";
                    break;
                case "vyrobni_prikaz":
                    // Production orders in status 'N' or 'J', sorted by reference.
                    sql = @"SELECT h.cislo_subjektu,h.reference_subjektu as 'GatWMS000044', ce.reference_subjektu as 'GatWMS000085',ce.nazev_subjektu as 'GatWMS000043',kks.reference_subjektu as 'GatWMS000086',h.qty as 'GatWMS000087', h.qty_real as 'GatWMS000088' FROM lcs.product_order h LEFT OUTER JOIN lcs.constr_element ce on ce.cislo_subjektu = h.constr_element LEFT OUTER JOIN lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = h.source WHERE h.status IN ('N','J')";
                    sql += @" ORDER BY h.reference_subjektu";
                    break;
                case "operace_vyrobniho_prikazu":
                    // Operations of orders in status 'N' or 'J'. The operation id is also shown as
                    // text.
                    sql = @"SELECT op.cislo_nonsubjektu,convert(varchar,op.cislo_nonsubjektu) AS 'GatWMS000089', op.line AS 'GatWMS000017', op.op_name AS 'GatWMS000090', s.reference_subjektu AS 'GatWMS000091', op.qty AS 'GatWMS000087', op.qty_real AS 'GatWMS000088' FROM lcs.product_order_operation op LEFT OUTER JOIN lcs.subjekty s on s.cislo_subjektu = op.product_order WHERE op.product_order_status in ('N','J')";
                    sql += @" ORDER BY s.reference_subjektu,op.line ";
                    break;
                case "vyber_manipulacni_jednotky":
                    // Needs :zasilka. Lists handling units of the shipment's carrier. A shipment
                    // with no carrier matches units with none, as both become 0.
                    sql = @"SELECT m.cislo_subjektu, 
m.reference_subjektu AS 'Reference',
m.nazev_subjektu AS 'Název'
FROM lcs.wms_zasilka_22 z
LEFT OUTER JOIN lcs.wms_bb_dopravce_22 d ON d.reference_subjektu = z.bb_dopravce
LEFT OUTER JOIN lcs.wms_manipulacni_jednotka_22 m ON isnull(m.wms_bb_dopravce,0) = isnull(d.cislo_subjektu,0)
WHERE m.aktivni = 'A'
and z.cislo_subjektu = :zasilka
ORDER BY 2 ASC";
                    break;
                case "vyber_podkladu":
                    if (!(funkceWms > 0))
                    {
                        Message.Error("GatWMS022148");
                    }
                    sql = WmsFunkceInst.GetParametr(funkceWms, "select_podklad", string.Empty);
                    // Without a configured select, the list's shape is chosen by the signed class
                    // trida.
                    if (string.IsNullOrWhiteSpace(sql))
                    {
                        // Inter-warehouse transfers, and plan moves that issue from a position and
                        // transfer, show the target warehouse and filter on :sklad2.
                        bool nepouzitFiltrSklad = false;
                        // Worked: MeziskladovyPrevod always shows the target warehouse.
                        // PresunPodlePlanu shows it only when "vydej_z_pozice" and
                        // "meziskladovy_prevod" are both 'A'.
                        if (standardFce == WMSFunkce.MeziskladovyPrevod)
                            nepouzitFiltrSklad = true;
                        else if (standardFce == WMSFunkce.PresunPodlePlanu && WmsFunkceInst.GetParametr(funkceWms, "vydej_z_pozice", "N").Equals("A") && WmsFunkceInst.GetParametr(funkceWms, "meziskladovy_prevod", "N").Equals("A"))
                            nepouzitFiltrSklad = true;

                        // Switches on the signed class, so -214 goes to the default branch, which
                        // uses tridaAbsolute 214 in its folder join.
                        switch (trida)
                        {
                            case 20365:
                                // No parameters. Lists top-level orders with stav_real 1.
                                sql = @"SELECT h.cislo_subjektu, h.reference_subjektu as 'GatWMS000044', h.nazev_subjektu as 'GatWMS000043' FROM lcs.ino_srvszak_hlavicka h
WHERE h.zakazka_nad is null and h.stav_real=1
ORDER BY h.reference_subjektu";
                                break;
                            case 22393:
                                // Kanban cards. The warehouse column and the :sklad filter depend
                                // on BratVsechnySklady.
                                sql = @"SELECT h.cislo_subjektu, h.reference_subjektu as 'GatWMS000044',";
                                if (this.BratVsechnySklady(funkceWms))
                                    sql += " sklad.reference_subjektu AS 'GatWMS000005',";
                                sql += @" h.nazev_subjektu as 'GatWMS000043' FROM lcs.wms_kanbanova_karta_22 h LEFT OUTER JOIN lcs.subjekty sklad ON sklad.cislo_subjektu = h.sklad";
                                sql += @" WHERE 1=1";
                                if (!this.BratVsechnySklady(funkceWms))
                                    sql += " AND h.sklad= :sklad";
                                sql += @" ORDER BY h.reference_subjektu";
                                break;
                            case 1188:

                                // Production orders. The warehouse join is inner, so orders
                                // without a warehouse are never listed.
                                sql = @"SELECT h.cislo_subjektu,h.reference_subjektu as 'GatWMS000044',";
                                if (standardFce == WMSFunkce.PrijemZbozi && this.BratVsechnySklady(funkceWms))
                                {
                                    sql += " sklad.reference_subjektu AS 'GatWMS000005',";
                                }
                                sql += @" ce.reference_subjektu as 'GatWMS000085',ce.nazev_subjektu as 'GatWMS000043',kks.reference_subjektu as 'GatWMS000086',h.qty as 'GatWMS000087', h.qty_real as 'GatWMS000088' FROM lcs.product_order h LEFT OUTER JOIN lcs.constr_element ce on ce.cislo_subjektu = h.constr_element LEFT OUTER JOIN lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = h.source JOIN lcs.subjekty sklad ON sklad.cislo_subjektu =h.stock  WHERE h.status IN ('N','J')";
                                // Only receipts add a warehouse filter; other functions list
                                // orders from every warehouse.
                                if (standardFce == WMSFunkce.PrijemZbozi)
                                {
                                    if (this.BratVsechnySklady(funkceWms))
                                        sql += "AND h.stock in (select cislo_subjektu from lcs.nf_wms_dostupne_sklady_22(:userid))";
                                    else
                                        sql += " AND h.stock = :sklad";
                                }
                                sql += @" ORDER BY h.reference_subjektu";
                                break;
                            case 1190:
                                // Same operation list as "operace_vyrobniho_prikazu".
                                sql = @"SELECT op.cislo_nonsubjektu,convert(varchar,op.cislo_nonsubjektu) AS 'GatWMS000089', op.line AS 'GatWMS000017', op.op_name AS 'GatWMS000090', s.reference_subjektu AS 'GatWMS000091', op.qty AS 'GatWMS000087', op.qty_real AS 'GatWMS000088' FROM lcs.product_order_operation op LEFT OUTER JOIN lcs.subjekty s on s.cislo_subjektu = op.product_order WHERE op.product_order_status in ('N','J') ORDER BY s.reference_subjektu,op.line ";
                                break;
                            default:
                                // Needs :userid or :sklad, depending on BratVsechnySklady, plus
                                // :sklad2 when the target test is added.
                                sql = @"SELECT DISTINCT  h.cislo_subjektu, h.reference_subjektu as 'GatWMS000044',";
                                // GatWMS000092 is the number of days since the planned date: a
                                // plan 3 days ago gives 3, and a future plan gives a negative
                                // number.
                                sql += @" o.nazev_subjektu as 'GatWMS000004',  datediff(day, h.datum_plan,  getdate()) as 'GatWMS000092', h.datum_plan as 'GatWMS000038',";

                                // && binds tighter than ||, so the target column shows for
                                // transfers or for all-warehouse receipts of class 211.
                                if (nepouzitFiltrSklad || this.BratVsechnySklady(funkceWms)
                                    && standardFce == WMSFunkce.PrijemZbozi && tridaAbsolute == 211)
                                    sql += " sklad2.reference_subjektu as 'GatWMS0000052',";

                                // The lock column is 'A' when an open document is linked through
                                // VztahSubjektu(trida). Only realised lines of type
                                // PodkladTyp(trida) with a reservation or unfulfilled quantity are
                                // listed.
                                sql += " case when (select top 1 r.cislo_subjektu from lcs.sk_hlavicka r join lcs.vztahysubjektu vs on vs.cislo_vztahu=" + this.VztahSubjektu(trida) + " and vs.cislo_subjektu=h.cislo_subjektu and vs.cislo_vztaz_subjektu= r.cislo_subjektu and r.stav=0) is null then 'N' else 'A' end as 'Zámek' FROM lcs.sk_hlavicka h JOIN lcs.sk_polozka p on p.cislo_subjektu=h.cislo_subjektu JOIN lcs.subjekty sklad ON sklad.cislo_subjektu = p.sklad  JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = p.zdroj and kks.typ_kmen_karta not in ('U','S') JOIN lcs.noris_folders nf ON nf.cislo_poradace=h.cislo_poradace and nf.cislo_tridy=" + Format.ToSql(tridaAbsolute) + @" LEFT OUTER JOIN lcs.subjekty sklad2 ON sklad2.cislo_subjektu=h.sklad2 LEFT OUTER JOIN lcs.organizace o ON o.cislo_subjektu=h.organizace WHERE p.typ=" + Format.ToSql(this.PodkladTyp(trida)) + @" AND p.stav ='1' AND (p.pocet_rezervace > 0 OR p.splneno='N')";
                                if (this.BratVsechnySklady(funkceWms))
                                {
                                    // Receipts of class 211 filter on the target warehouse; others
                                    // filter on the line's warehouse.
                                    if (standardFce == WMSFunkce.PrijemZbozi && tridaAbsolute == 211)
                                        sql += " AND sklad2.cislo_subjektu in (select cislo_subjektu from lcs.nf_wms_dostupne_sklady_22(:userid))";
                                    else
                                        sql += " AND sklad.cislo_subjektu in (select cislo_subjektu from lcs.nf_wms_dostupne_sklady_22(:userid))";
                                }
                                else
                                {
                                    if (standardFce == WMSFunkce.PrijemZbozi && tridaAbsolute == 211)
                                        sql += " AND sklad2.cislo_subjektu = :sklad";
                                    else
                                        sql += " AND sklad.cislo_subjektu = :sklad";
                                }

                                // Same coalesce rule as NewSqlForDoklady, used here only for
                                // transfers.
                                if (nepouzitFiltrSklad && WmsFunkceInst.GetParametr(funkceWms, "implicitni_sklad2", "N").Equals("N")) sql += " AND coalesce(h.sklad2, :sklad2, 0) = coalesce(:sklad2, h.sklad2, 0)";
                                // The movement type is taken from the line, p.druh_sk_pohyb, not
                                // from the header.
                                if (typPokladu > 0) sql = sql + " AND p.druh_sk_pohyb = " + Format.ToSql(typPokladu);
                                // The folder test is skipped when the whole class is allowed.
                                if (!this.BratCelouTridu(funkceWms))
                                {
                                    // The out parameters are passed in the reverse order from the
                                    // earlier call, which does not matter here because both are
                                    // discarded.
                                    int poradac = WmsGlobals.GetVychoziPoradac(sklad, funkceWms, out vychoziTrida2, out vychoziTrida);

                                    sql = sql + " AND h.cislo_poradace= " + Format.ToSql(poradac);
                                }
                                string uzivatelskyStavFiltr = WmsFunkceInst.GetParametr(funkceWms, "uzivatelsky_stav_filtr", "");
                                if (!string.IsNullOrEmpty(uzivatelskyStavFiltr))
                                {
                                    sql = sql + " AND h.uzivatelsky_stav = " + Format.ToSql(uzivatelskyStavFiltr);
                                }
                                sql += @" ORDER BY 2 ASC";
                                break;
                        }
                    }
                    break;
                case "EKK_select_podklad":
                    if (funkceWms > 0)
                        sql = WmsFunkceInst.GetParametr(funkceWms, "select_podklad", string.Empty);
                    if (string.IsNullOrWhiteSpace(sql))
                    {
                        // No parameters. Requests are grouped by source type and target location,
                        // counting lines in state 'Z' that have no WMS line yet. Volume is
                        // packages times width, depth and height, kept to 2 decimals: 4 packages
                        // of 0.5 × 0.4 × 0.3 give 0.24.
                        sql = @"
SELECT min(h.cislo_subjektu) AS ekk_pozadavek,
min(typ_zdroje.reference_subjektu) AS 'Zdroj', 
min(m.reference_subjektu) AS 'Cíl', 
count(p.cislo_objektu) AS 'Položek', 
sum(p.pocet_baleni) AS 'Balení', 
cast(sum(p.pocet_baleni * ekk.sirka_m * ekk.hloubka_m * ekk.vyska_m) as numeric(14, 2)) AS 'Objem'
FROM lcs.ekk_pozadavek_22_hlavicka h
JOIN lcs.ekk_pozadavek_22_polozka p ON p.cislo_subjektu = h.cislo_subjektu
JOIN lcs.uda_sk_sklad uda_sklad ON uda_sklad.cislo_subjektu = h.zdroj_pozadavku
JOIN lcs.subjekty typ_zdroje ON typ_zdroje.cislo_subjektu = uda_sklad.ekk_typ_zdroje
LEFT OUTER JOIN lcs.vztahysubjektu vs on vs.cislo_vztahu = 24444 and vs.cislo_vztaz_subjektu = h.umisteni_cil
JOIN lcs.misto m ON m.cislo_subjektu = isnull(vs.cislo_subjektu, h.umisteni_cil)
JOIN lcs.stav_sk ss ON ss.zdroj = p.zdroj AND ss.sklad = h.cil_pozadavku
JOIN lcs.ekk_karta_22_hlavicka ekk ON ekk.stav_skladu = ss.cislo_nonsubjektu and ekk.umisteni = h.umisteni_cil
LEFT OUTER JOIN lcs.wms_polozka_22 wp ON wp.podklad_polozka = p.cislo_objektu
WHERE wp.cislo_nonsubjektu is NULL and  p.stav = 'Z'
GROUP BY uda_sklad.ekk_typ_zdroje, m.cislo_subjektu";
                    }
                    break;
                case "EKK_pozadovano":
                    if (funkceWms > 0)
                        sql = WmsFunkceInst.GetParametr(funkceWms, "select_pozadovano", string.Empty);
                    if (string.IsNullOrWhiteSpace(sql))
                    {
                        // Needs :wms_doklad. Remaining is plan minus done, so a plan of 8 with 5
                        // done shows 3. The suggested position is the first stock row with
                        // available quantity, in batch order, skipping rows whose packaging level
                        // is linked through relation 24100 to a type 'T' line of this document.
                        sql = @"
SELECT p.cislo_nonsubjektu, 
kks.reference_subjektu AS 'Zboží', 
cast(isnull(p.pocet_plan, 0) - isnull(p.pocet, 0) as int) AS 'Zbývá', 
cast(p.pocet as int) AS 'Hotovo', 
kks.nazev_subjektu AS 'Název',
(select top 1 m.reference_subjektu from lcs.stav_sk_rozpad r 
join lcs.misto m on m.cislo_subjektu = r.umisteni
where r.pocet_disp > 0 and r.sklad = p.sklad and r.zdroj = p.zdroj 
and coalesce(r.varianta_zbozi, p.varianta_zbozi, 0) = coalesce(p.varianta_zbozi, r.varianta_zbozi, 0)
and r.cislo_nonsubjektu not in (select rr.cislo_nonsubjektu from lcs.stav_sk_rozpad rr join lcs.uzivatelske_baleni_22 ub on ub.cislo_subjektu = rr.uz_id1 join lcs.uroven_baleni_22 ur on ur.cislo_nonsubjektu in (ub.uroven_1, ub.uroven_2, ub.uroven_3)
join lcs.vztahysubjektu vs on vs.cislo_vztahu = 24100 and ur.cislo_nonsubjektu = vs.cislo_vztaz_subjektu
join lcs.wms_polozka_22 wp on wp.cislo_nonsubjektu = vs.cislo_subjektu and wp.wms_doklad = w.cislo_nonsubjektu and wp.typ = 'T')
order by r.sarze) AS 'Pozice'
FROM lcs.wms_doklad_22 w
JOIN lcs.wms_polozka_22 p ON p.wms_doklad = w.cislo_nonsubjektu
JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = p.zdroj
WHERE p.typ = 'P' and w.cislo_nonsubjektu = :wms_doklad and isnull(p.pocet_plan, 0) - isnull(p.pocet, 0) > 0
ORDER BY p.poradi_1
";
                    }
                    break;
                case "EKK_vychystano":
                    if (funkceWms > 0)
                        sql = WmsFunkceInst.GetParametr(funkceWms, "select_vychystano", string.Empty);
                    if (string.IsNullOrWhiteSpace(sql))
                    {
                        // Needs :wms_doklad. Lists type 'T' lines with their packaging identifier
                        // through relation 24100, newest first.
                        sql = @"SELECT p.cislo_nonsubjektu, 
p.poradi_2 AS 'P.',
kks.reference_subjektu AS 'Zboží', 
cast(p.pocet as int) AS 'Počet', 
kks.nazev_subjektu AS 'Název',
u.identifikator AS 'Identifikátor'
FROM lcs.wms_doklad_22 w
JOIN lcs.wms_polozka_22 p ON p.wms_doklad = w.cislo_nonsubjektu
JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = p.zdroj
JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 24100 and vs.cislo_subjektu = p.cislo_nonsubjektu
JOIN lcs.uroven_baleni_22 u ON u.cislo_nonsubjektu = vs.cislo_vztaz_subjektu
WHERE p.typ = 'T' and w.cislo_nonsubjektu = :wms_doklad  
ORDER BY p.poradi_2 DESC
";
                    }
                    break;

                case "2VV_vyber_voziku":
                    // Needs :userid. Lists locations holding open type '1' lines that are linked
                    // through relation 9280 and carry a batch or a serial.
                    sql = @"SELECT DISTINCT m.cislo_subjektu, m.reference_subjektu AS 'Reference', m.nazev_subjektu AS 'Název'
FROM lcs.sk_polozka p
JOIN lcs.misto m ON m.cislo_subjektu = p.umisteni
JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = p.zdroj
JOIN lcs.objektsubjekt os ON os.cislo_objektu = p.cislo_objektu and p.cislo_subjektu = os.cislo_dokladu and os.cislo_vztahu = 9280
JOIN lcs.nf_wms_dostupne_sklady_22(:userid) ds ON ds.cislo_subjektu = p.sklad
LEFT OUTER JOIN lcs.vyrobni_cislo sarze ON sarze.cislo_subjektu = p.vyrobni_cislo
LEFT OUTER JOIN lcs.seznam_vyrobnich_cisel_polozka sp ON sp.cislo_subjektu = p.vyrobek
LEFT OUTER JOIN lcs.vyrobni_cislo vc ON ISNULL(sp.vyrobni_cislo,p.vyrobek) = vc.cislo_subjektu
WHERE 1=1
AND p.stav = '0' 
AND p.typ = '1' 
AND (sarze.cislo_subjektu is not null or vc.cislo_subjektu is not null)
ORDER BY 2";
                    break;

                // Needs :userid, :wms_doklad and :vozik.
                case "2VV_ke_kontrole":
                    // A serial-tracked line expects a count of 1; other lines expect their full
                    // quantity. Lists lines on the cart not yet checked.
                    sql = @"SELECT p.cislo_objektu
,sarze.reference_subjektu AS [Šarže]
,vc.reference_subjektu AS [VČ]
,iif(vc.cislo_subjektu is null, p.pocet, 1) AS [Počet]
,kks.reference_subjektu AS [Polotovar]
,kks.nazev_subjektu AS [Název]
FROM lcs.sk_polozka p
JOIN lcs.misto m ON m.cislo_subjektu = p.umisteni
JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = p.zdroj
JOIN lcs.objektsubjekt os ON os.cislo_objektu = p.cislo_objektu and p.cislo_subjektu = os.cislo_dokladu and os.cislo_vztahu = 9280
JOIN lcs.nf_wms_dostupne_sklady_22(:userid) ds ON ds.cislo_subjektu = p.sklad
LEFT OUTER JOIN lcs.vyrobni_cislo sarze ON sarze.cislo_subjektu = p.vyrobni_cislo
LEFT OUTER JOIN lcs.seznam_vyrobnich_cisel_polozka sp ON sp.cislo_subjektu = p.vyrobek
LEFT OUTER JOIN lcs.vyrobni_cislo vc ON ISNULL(sp.vyrobni_cislo,p.vyrobek) = vc.cislo_subjektu
LEFT OUTER JOIN lcs.wms_polozka_22 wp ON wp.podklad_polozka = p.cislo_objektu 
  AND ISNULL(vc.reference_subjektu, '') = ISNULL(wp.vyrobni_cislo, '') 
  AND wp.wms_doklad = :wms_doklad
WHERE 1=1
AND p.stav = '0' 
AND p.typ = '1' 
AND (sarze.cislo_subjektu is not null or vc.cislo_subjektu is not null)
AND p.umisteni = :vozik
AND wp.cislo_nonsubjektu is null
ORDER BY 2
";
                    break;

                case "2VV_kontrola_ok":
                    // Lines already checked with the expected count: a serial-tracked line must
                    // have wp.pocet 1, and other lines their full quantity.
                    sql = @"SELECT p.cislo_objektu
,sarze.reference_subjektu AS [Šarže]
,vc.reference_subjektu AS [VČ]
,iif(vc.cislo_subjektu is null, p.pocet, 1) AS [Počet]
,kks.reference_subjektu AS [Polotovar]
,kks.nazev_subjektu AS [Název]
FROM lcs.sk_polozka p
JOIN lcs.misto m ON m.cislo_subjektu = p.umisteni
JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = p.zdroj
JOIN lcs.objektsubjekt os ON os.cislo_objektu = p.cislo_objektu and p.cislo_subjektu = os.cislo_dokladu and os.cislo_vztahu = 9280
JOIN lcs.nf_wms_dostupne_sklady_22(:userid) ds ON ds.cislo_subjektu = p.sklad
LEFT OUTER JOIN lcs.vyrobni_cislo sarze ON sarze.cislo_subjektu = p.vyrobni_cislo
LEFT OUTER JOIN lcs.seznam_vyrobnich_cisel_polozka sp ON sp.cislo_subjektu = p.vyrobek
LEFT OUTER JOIN lcs.vyrobni_cislo vc ON ISNULL(sp.vyrobni_cislo,p.vyrobek) = vc.cislo_subjektu
LEFT OUTER JOIN lcs.wms_polozka_22 wp ON wp.podklad_polozka = p.cislo_objektu 
  AND ISNULL(vc.reference_subjektu, '') = ISNULL(wp.vyrobni_cislo, '') 
  AND wp.wms_doklad = :wms_doklad
WHERE 1=1
AND p.stav = '0' 
AND p.typ = '1' 
AND (sarze.cislo_subjektu is not null or vc.cislo_subjektu is not null)
AND p.umisteni = :vozik
AND wp.pocet = iif(vc.cislo_subjektu is null, p.pocet, 1)
ORDER BY 2
";
                    break;

                case "2VV_kontrola_ko":
                    // Checked lines whose count differs, with the found quantity under 'Nalezeno'.
                    // Lines not yet checked are absent, because a null compared with <> is not
                    // true.
                    sql = @"SELECT p.cislo_objektu
,sarze.reference_subjektu AS [Šarže]
,vc.reference_subjektu AS [VČ]
,iif(vc.cislo_subjektu is null, p.pocet, 1) AS [Počet]
,wp.pocet AS [Nalezeno]
,kks.reference_subjektu AS [Polotovar]
,kks.nazev_subjektu AS [Název]
FROM lcs.sk_polozka p
JOIN lcs.misto m ON m.cislo_subjektu = p.umisteni
JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = p.zdroj
JOIN lcs.objektsubjekt os ON os.cislo_objektu = p.cislo_objektu and p.cislo_subjektu = os.cislo_dokladu and os.cislo_vztahu = 9280
JOIN lcs.nf_wms_dostupne_sklady_22(:userid) ds ON ds.cislo_subjektu = p.sklad
LEFT OUTER JOIN lcs.vyrobni_cislo sarze ON sarze.cislo_subjektu = p.vyrobni_cislo
LEFT OUTER JOIN lcs.seznam_vyrobnich_cisel_polozka sp ON sp.cislo_subjektu = p.vyrobek
LEFT OUTER JOIN lcs.vyrobni_cislo vc ON ISNULL(sp.vyrobni_cislo,p.vyrobek) = vc.cislo_subjektu
LEFT OUTER JOIN lcs.wms_polozka_22 wp ON wp.podklad_polozka = p.cislo_objektu 
  AND ISNULL(vc.reference_subjektu, '') = ISNULL(wp.vyrobni_cislo, '') 
  AND wp.wms_doklad = :wms_doklad
WHERE 1=1
AND p.stav = '0' 
AND p.typ = '1' 
AND (sarze.cislo_subjektu is not null or vc.cislo_subjektu is not null)
AND p.umisteni = :vozik
AND wp.pocet <> iif(vc.cislo_subjektu is null, p.pocet, 1)
ORDER BY 2
";
                    break;

                case "APO_nacteno":
                    if (funkceWms > 0)
                        sql = WmsFunkceInst.GetParametr(funkceWms, "select_nacteno", string.Empty);
                    if (string.IsNullOrWhiteSpace(sql))
                    {
                        // Needs :wms_doklad. Lists every line, highest sequence number first.
                        sql = @"SELECT p.cislo_nonsubjektu, 
p.poradi_1 AS 'Ř.',
kks.reference_subjektu AS 'Zboží', 
p.pocet AS 'Počet', 
m.reference_subjektu as 'Místo',
kks.nazev_subjektu AS 'Název'
FROM lcs.wms_doklad_22 w
JOIN lcs.wms_polozka_22 p ON p.wms_doklad = w.cislo_nonsubjektu
JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = p.zdroj
LEFT OUTER JOIN lcs.misto m ON m.cislo_subjektu = p.umisteni_1
WHERE w.cislo_nonsubjektu = :wms_doklad  
ORDER BY p.poradi_1 DESC
";
                    }
                    break;
                // Both group builders receive _sqlParametry together with the expression's tag.
                case "skupina_zbozi_misto":

                    // The expression's class decides the select: 343 builds an item group, 414 a
                    // location group. Any other class leaves sql empty.
                    BrowseSkupiny.GetVyraz(this.UserDataParams.GetItemInt32(0, "vyraz"), out var klasatag, out var tridaVyrazu);
                    if (tridaVyrazu == 343)
                    {
                        // The source document is read from the first user-data row, with 0 when it
                        // is missing.
                        var selectKmenovaKarta = new BrowseSkupiny.SelectKmenovaKarta
                        {
                            SkladovyDodklad = this.UserDataParams.GetItemInt32(0, "podklad", 0)
                        };
                        sql = BrowseSkupiny.GeSelectSkupinaKks(klasatag, selectKmenovaKarta, _sqlParametry);
                    }
                    else if (tridaVyrazu == 414)
                    {
                        // Reads sklad and userid from Params, not from UserDataParams as the item
                        // branch does.
                        sql = BrowseSkupiny.GeSelectSkupinaMisto(klasatag, this.Params.GetItemInt32(0, "sklad"), this.Params.GetItemInt32(0, "userid"), _sqlParametry);
                    }

                    break;
                default:
                    // An unknown code is reported and an empty string is returned.
                    Message.Error("GatWMS022055", code);
                    break;
            }
            return sql;
        }
    }
}

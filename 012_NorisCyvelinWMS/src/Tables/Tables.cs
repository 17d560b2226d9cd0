/*
 * Gathers the table names, column names and class numbers that the WMS code writes into its SQL
 * and data calls, with one static class per table or record kind. The classes hold only constants
 * and share no state, so they need no calls in any order. Every member is a const, so C# copies
 * its value into each assembly that uses it at compile time; a changed value takes effect there
 * only after that assembly is rebuilt. Column strings are the database spellings, which do not
 * always follow the member names.
 */
namespace Noris.Cyvelin.WMS.Tables
{
    /// <summary>Columns of the WMS item (lcs.wms_polozka_22).</summary>
    public static class cWmsPolozka
    {
        /// <summary>
        /// The schema prefix lcs. is part of the name, so the constant can go straight into a FROM
        /// clause, as the queries elsewhere write lcs.stav_sk_rozpad or lcs.sk_sklad.
        /// </summary>
        public const string TableName = "lcs.wms_polozka_22";
        public const string CenaJedn = "cena_jedn";
        public const string DatumVyroby = "datum_vyroby";
        public const string Exspirace = "exspirace";
        public const string Jakost = "jakost";
        public const string MerJednotka = "merna_jednotka";
        public const string NakladovyOkruh = "nakladovy_okruh";
        public const string ObchodniPripad = "obchodni_pripad";
        public const string PocetJednotka = "pocet_jednotka";
        public const string PocetNavic = "pocet_navic";
        public const string PocetNenalezeno = "pocet_nenalezeno";
        public const string PocetPlan = "pocet_plan";
        public const string Sklad = "sklad";
        public const string Stav = "stav";
        public const string Typ = "typ";
        /// <summary>
        /// The item table writes its two places with an underscore (umisteni_1, umisteni_2), but
        /// the goods-information row that ZboziInfoArgs reads names them umisteni1 and umisteni2,
        /// so the two sets of names cannot be swapped.
        /// </summary>
        public const string Umisteni1 = "umisteni_1";
        public const string Umisteni2 = "umisteni_2";
        public const string Utvar = "utvar";
        public const string UzId1 = "uz_id1";
        public const string UzId2 = "uz_id2";
        public const string VariantaZbozi = "varianta_zbozi";
        public const string VyrobniCislo = "vyrobni_cislo";
        public const string VyrobniCisloRel = "vyrobni_cislo_rel";
        public const string VyrobniSarze = "vyrobni_sarze";
        public const string VyrobniSarzeRel = "vyrobni_sarze_rel";
        public const string WmsDoklad = "wms_doklad";
        public const string Zdroj = "zdroj";
    }

    /// <summary>The stock breakdown (lcs.stav_sk_rozpad).</summary>
    public static class cStavSkRozpad
    {
        /// <summary>
        /// Only the class number is kept here; the breakdown's columns, such as pocet_disp, sarze
        /// and uz_id1, are written out directly in the queries that read it.
        /// </summary>
        public const int ClassNumber = 816;
    }

    /// <summary>The WMS function (lcs.wms_funkce_22).</summary>
    public static class cWmsFunkce
    {
        /// <summary>
        /// Bound to WmsFunkceInst.CisloTridy rather than a literal, so the two numbers cannot
        /// differ; this compiles only while CisloTridy is itself a constant.
        /// </summary>
        public const int ClassNumber = WmsFunkceInst.CisloTridy;
    }

    /// <summary>Columns of the WMS document (lcs.wms_doklad_22).</summary>
    public static class cWmsDoklad
    {
        /// <summary>
        /// 22264 is also the class on which ParsovaniCarovehoKoduCwl asks for
        /// ParsovaniCarovehoKodu, but that call writes the literal, so changing this constant does
        /// not move it.
        /// </summary>
        public const int ClassNumber = 22264;
        public const string TableName = "lcs.wms_doklad_22";
        public const string CisloNonsubjektu = "cislo_nonsubjektu";
        public const string NakladovyOkruh = "nakladovy_okruh";
        public const string ObchodniPripad = "obchodni_pripad";
        public const string Operator = "operator";
        public const string Podklad = "podklad";
        public const string PrepravniZarizeni = "prepravni_zarizeni";
        public const string Sklad = "sklad";
        /// <summary>
        /// sklad_2 has an underscore, unlike the sklad2 relation that PrevodDleIdentifikatoruCwl
        /// sets on its issue master; the two belong to different records.
        /// </summary>
        public const string Sklad2 = "sklad_2";
        public const string Stav = "stav";
        public const string Umisteni1 = "umisteni_1";
        public const string Umisteni2 = "umisteni_2";
        public const string Utvar = "utvar";
        public const string WmsFunkce = "wms_funkce";
    }

    /// <summary>Columns of the goods information of a warehouse item (WmsGlobals.GetZboziInfo).</summary>
    public static class cStavSk
    {
        /// <summary>
        /// These are the columns of the rows that WmsGlobals.GetZboziInfo returns. ZboziInfoArgs
        /// writes the same strings out again as literals, so a column renamed here must be renamed
        /// there as well.
        /// </summary>
        public const string TypKmenKarta = "typ_kmen_karta";
        /// <summary>
        /// Every Sledovat member has a PovinDim partner for the same dimension, except String1,
        /// String2 and Baleni.
        /// </summary>
        public const string SledovatUmisteni = "sledovat_umisteni";
        public const string SledovatVyrobek = "sledovat_vyrobek";
        /// <summary>
        /// The member is SledovatSarzi, but the column is sledovat_sarze; only the string reaches
        /// the data.
        /// </summary>
        public const string SledovatSarzi = "sledovat_sarze";
        public const string SledovatMjSpecial = "sledovat_mj_special";
        public const string SledovatRozpadCenaJedn = "sledovat_rozpad_cena_jedn";
        public const string SledovatVariantaZbozi = "sledovat_varianta_zbozi";
        public const string SledovatObchodniPripad = "sledovat_obchodni_pripad";
        /// <summary>
        /// The database spells these columns exspirace, with an s, while member names elsewhere
        /// write Expirace; a query must use the constant's spelling.
        /// </summary>
        public const string SledovatExspirace = "sledovat_exspirace";
        public const string SledovatJakost = "sledovat_jakost";
        public const string SledovatUzId1 = "sledovat_uz_id1";
        public const string SledovatUzId2 = "sledovat_uz_id2";
        public const string SledovatString1 = "sledovat_string_1";
        public const string SledovatString2 = "sledovat_string_2";
        public const string SledovatBaleni = "sledovat_baleni";
        public const string PovinDimUmisteni = "povin_dim_umisteni";
        public const string PovinDimSarze = "povin_dim_sarze";
        public const string PovinDimVyrobek = "povin_dim_vyrobek";
        public const string PovinDimMjSpecial = "povin_dim_mj_special";
        public const string PovinDimRozpadCenaJedn = "povin_dim_rozpad_cena_jedn";
        public const string PovinDimVariantaZbozi = "povin_dim_varianta_zbozi";
        public const string PovinDimObchodniPripad = "povin_dim_obchodni_pripad";
        public const string PovinDimExspirace = "povin_dim_exspirace";
        public const string PovinDimJakost = "povin_dim_jakost";
        public const string PovinDimUzId1 = "povin_dim_uz_id1";
        public const string PovinDimUzId2 = "povin_dim_uz_id2";
        public const string VyrobniCisloOdDodavatele = "vyrobni_cislo_od_dodavatele";
        public const string SarzeOdDodavatele = "sarze_od_dodavatele";
        public const string VlastniVC = "vlastni_vc";
        public const string VlastniSarze = "vlastni_sarze";
        public const string SarzeSledovatExspiraci = "sarze_sledovat_exspiraci";
        public const string SarzeSledovatDatumVyroby = "sarze_sledovat_datum_vyroby";
        public const string MjZaklad = "mj_zaklad";
    }

    /// <summary>Columns of a serial number or batch (lcs.vyrobni_cislo).</summary>
    public static class cVyrobniCislo
    {
        /// <summary>
        /// One table holds both serial numbers and batches, so both kinds share class 161 and these
        /// columns.
        /// </summary>
        public const int ClassNumber = 161;
        public const string TableName = "lcs.vyrobni_cislo";
        public const string CisloSubjektu = "cislo_subjektu";
        public const string DatumTrvanlivost = "datum_trvanlivost";
        public const string DatumVyroba = "datum_vyroba";
        public const string NazevSubjektu = "nazev_subjektu";
        public const string ReferenceSubjektu = "reference_subjektu";
    }

    /// <summary>A storage place.</summary>
    public static class cMisto
    {
        /// <summary>
        /// PrevodDleIdentifikatoruCwl reads the sklad attribute of class 414 for a place to learn
        /// which warehouse the place belongs to.
        /// </summary>
        public const int ClassNumber = 414;
    }

    /// <summary>Columns of the WMS shipment (lcs.wms_zasilka_22).</summary>
    public static class WmsZasilkaSchema
    {
        /// <summary>
        /// Each member is its column name with a leading underscore, so _sklad is the column sklad.
        /// </summary>
        public const string _bb_branch_id = "bb_branch_id";
        public const string _bb_carrier_id = "bb_carrier_id";
        public const string _bb_cod_price = "bb_cod_price";
        public const string _bb_customs_url = "bb_customs_url";
        public const string _bb_dopravce = "bb_dopravce";
        public const string _bb_eid = "bb_eid";
        public const string _bb_height = "bb_height";
        public const string _bb_label_url = "bb_label_url";
        public const string _bb_length = "bb_length";
        public const string _bb_mu_type = "bb_mu_type";
        public const string _bb_order_id = "bb_order_id";
        public const string _bb_order_number = "bb_order_number";
        public const string _bb_package_id = "bb_package_id";
        public const string _bb_pod_url = "bb_pod_url";
        public const string _bb_price = "bb_price";
        public const string _bb_rec_city = "bb_rec_city";
        public const string _bb_rec_country = "bb_rec_country";
        public const string _bb_rec_email = "bb_rec_email";
        public const string _bb_rec_firm = "bb_rec_firm";
        public const string _bb_rec_name = "bb_rec_name";
        public const string _bb_rec_phone = "bb_rec_phone";
        public const string _bb_rec_street = "bb_rec_street";
        public const string _bb_rec_zip = "bb_rec_zip";
        public const string _bb_service_type = "bb_service_type";
        public const string _bb_services = "bb_services";
        public const string _bb_track_url = "bb_track_url";
        public const string _bb_trackstatus = "bb_trackstatus";
        public const string _bb_vicekus_zasilka = "bb_vicekus_zasilka";
        public const string _bb_volume = "bb_volume";
        public const string _bb_weight = "bb_weight";
        public const string _bb_width = "bb_width";
        public const string _cena_dobirky = "cena_dobirky";
        public const string _cena_zasilky = "cena_zasilky";
        public const string _datum_predani = "datum_predani";
        public const string _datum_stornovani = "datum_stornovani";
        public const string _datum_uzavreni = "datum_uzavreni";
        public const string _druh_prepravy = "druh_prepravy";
        public const string _expozitura_vlastni = "expozitura_vlastni";
        public const string _hloubka = "hloubka";
        public const string _hmotnost = "hmotnost";
        public const string _merna_jednotka = "merna_jednotka";
        public const string _pocet_tisku = "pocet_tisku";
        public const string _prijemce = "prijemce";
        public const string _sirka = "sirka";
        public const string _sklad = "sklad";
        /// <summary>
        /// stav_zasilky holds integer shipment states, the values kept as the StavZasilkaID
        /// constants in Pomocne, such as 10 or 20.
        /// </summary>
        public const string _stav_zasilky = "stav_zasilky";
        public const string _typ_ciselne_rady = "typ_ciselne_rady";
        public const string _vyska = "vyska";
        public const string _wms_balikobot = "wms_balikobot";
        public const string _wms_balikobot_nazev = "wms_balikobot_nazev";
        public const string _wms_balikobot_refer = "wms_balikobot_refer";
        public const string _zdroj = "zdroj";
    }
}

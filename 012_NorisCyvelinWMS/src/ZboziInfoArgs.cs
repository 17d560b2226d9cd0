using System;
using System.Data;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    /// <summary>Values of a flag as the data and parameters hold it: holds (A) or not (N).</summary>
    public static class Evaluation
    {
        public const string N = "N";
        public const string A = "A";
    }

    /// <summary>
    /// Goods information of one item collected on a terminal: what the goods track and require, their
    /// units, the values of the source-document item (or of the saved WMS item) and the defaults (…Def).
    /// Read from a row of the goods-information function (GetZboziInfoCwl); a missing column keeps the default.
    /// </summary>
    [Serializable]
    public class ZboziInfoArgs
    {
        public int Baleni;
        public string BaleniRefer = "";
        public decimal CenaJednotka;
        public decimal CenaJednotkaDef;
        public int CisloSubjektu;
        public int CisloSubjektuDef;
        public DateTime? DatumVyroby;
        public DateTime? DatumVyrobyDef;
        public DateTime? Expirace;
        public DateTime? ExpiraceDef;
        public string FifoSarze = "N";
        public int Jakost;
        public int JakostDef;
        public string JakostRefer = "";
        public string JakostReferDef = "";
        public int KatalogoveCislo;
        public int MernaJednotka;
        public int MjSpecial;
        public string MjSpecialRefer = "";
        public string MjZakladRefer = "";
        public int NakladovyOkruh;
        public int NakladovyOkruhDef;
        public string NakladovyOkruhRefer = "";
        public string NakladovyOkruhReferDef = "";
        public string Nazev = "";
        public int OperaceVp;
        public string OperaceVpRefer = "";
        public decimal PocetJednotka;
        public decimal? PocetJednotkaDef;
        public decimal PocetPlan;
        public int Podklad;
        public int PodkladObjekt;
        public string PodkladRefer = "";
        public string PovinnaCenaZaJednotku = "N";
        public string PovinnaExpirace = "N";
        public string PovinnaJakost = "N";
        public string PovinnaVarianta = "N";
        public string PovinnaZakazka = "N";
        public string PovinneMjSpecial = "N";
        public string PovinneUmisteni = "N";
        public string PovinneUzId1 = "N";
        public string PovinneUzId2 = "N";
        public string PovinneVyrobniCislo = "N";
        public string PovinneVyrobniSarze = "N";
        public decimal PrepocetMj = 1m;
        public string Reference = "";
        public int Sarze;
        public string SarzeDodavatel = "N";
        public string SarzeNote = "";
        public string SarzeRefer = "";
        public string SarzeReferDef = "";
        public string SarzeSledovatDatumVyroby = "N";
        public string SarzeSledovatExpiraci = "N";
        public int SkladPolozka;
        public string SledovatCenuZaJednotku = "N";
        public string SledovatExpiraci = "N";
        public string SledovatJakost = "N";
        public string SledovatMjSpecial = "N";
        public string SledovatString1 = "N";
        public string SledovatString2 = "N";
        public string SledovatUmisteni = "N";
        public string SledovatUzId1 = "N";
        public string SledovatUzId2 = "N";
        public string SledovatVariantu = "N";
        public string SledovatVyrobniCislo = "N";
        public string SledovatVyrobniSarzi = "N";
        public string SledovatZakazku = "N";
        public string StavWmsPolozky = "";
        public string String1 = "";
        public string String1Def = "";
        public string String2 = "";
        public string String2Def = "";
        public int Umisteni1;
        public int Umisteni1Def;
        public string Umisteni1Kardex = Evaluation.N;
        public string Umisteni1Refer = "";
        public string Umisteni1ReferDef = "";
        public int Umisteni2;
        public int Umisteni2Def;
        public string Umisteni2Kardex = Evaluation.N;
        public string Umisteni2Refer = "";
        public string Umisteni2ReferDef = "";
        public int Utvar;
        public int UtvarDef;
        public string UtvarRefer = "";
        public string UtvarReferDef = "";
        public int UzId1;
        public int UzId1Def;
        public string UzId1Refer = "";
        public string UzId1ReferDef = "";
        public string UzId2Refer = "";
        public string UzId2ReferDef = "";
        public int Varianta;
        public int VariantaDef;
        public string VariantaRefer = "";
        public string VariantaReferDef = "";
        public int VyrobniCislo;
        public string VyrobniCisloDodavatel = "N";
        public string VyrobniCisloRefer = "";
        public string VyrobniCisloReferDef = "";
        public int VyrobniPrikaz;
        public string VyrobniPrikazRefer = "";
        public int Zakazka;
        public int ZakazkaDef;
        public string ZakazkaRefer = "";
        public string ZakazkaReferDef = "";

        public ZboziInfoArgs() { }

        public ZboziInfoArgs(DataRow row)
        {
            if (row.Table.Columns.Contains("baleni") && !row.IsNull("baleni")) Baleni = Convert.ToInt32(row["baleni"]);
            if (row.Table.Columns.Contains("baleni_refer") && !row.IsNull("baleni_refer")) BaleniRefer = Convert.ToString(row["baleni_refer"]);
            if (row.Table.Columns.Contains("cena_jedn") && !row.IsNull("cena_jedn")) CenaJednotka = Convert.ToDecimal(row["cena_jedn"]);
            if (row.Table.Columns.Contains("cena_jedn_def") && !row.IsNull("cena_jedn_def")) CenaJednotkaDef = Convert.ToDecimal(row["cena_jedn_def"]);
            if (row.Table.Columns.Contains("zdroj") && !row.IsNull("zdroj")) CisloSubjektu = Convert.ToInt32(row["zdroj"]);
            if (row.Table.Columns.Contains("zdroj_def") && !row.IsNull("zdroj_def")) CisloSubjektuDef = Convert.ToInt32(row["zdroj_def"]);
            if (row.Table.Columns.Contains("datum_vyroby") && !row.IsNull("datum_vyroby")) DatumVyroby = Convert.ToDateTime(row["datum_vyroby"]);
            if (row.Table.Columns.Contains("datum_vyroby_def") && !row.IsNull("datum_vyroby_def")) DatumVyrobyDef = Convert.ToDateTime(row["datum_vyroby_def"]);
            if (row.Table.Columns.Contains("exspirace") && !row.IsNull("exspirace")) Expirace = Convert.ToDateTime(row["exspirace"]);
            if (row.Table.Columns.Contains("exspirace_def") && !row.IsNull("exspirace_def")) ExpiraceDef = Convert.ToDateTime(row["exspirace_def"]);
            if (row.Table.Columns.Contains("fifo_sarze") && !row.IsNull("fifo_sarze")) FifoSarze = Convert.ToString(row["fifo_sarze"]);
            if (row.Table.Columns.Contains("jakost") && !row.IsNull("jakost")) Jakost = Convert.ToInt32(row["jakost"]);
            if (row.Table.Columns.Contains("jakost_def") && !row.IsNull("jakost_def")) JakostDef = Convert.ToInt32(row["jakost_def"]);
            if (row.Table.Columns.Contains("jakost_refer") && !row.IsNull("jakost_refer")) JakostRefer = Convert.ToString(row["jakost_refer"]);
            if (row.Table.Columns.Contains("jakost_refer_def") && !row.IsNull("jakost_refer_def")) JakostReferDef = Convert.ToString(row["jakost_refer_def"]);
            if (row.Table.Columns.Contains("katalogove_cislo") && !row.IsNull("katalogove_cislo")) KatalogoveCislo = Convert.ToInt32(row["katalogove_cislo"]);
            if (row.Table.Columns.Contains("merna_jednotka") && !row.IsNull("merna_jednotka")) MernaJednotka = Convert.ToInt32(row["merna_jednotka"]);
            if (row.Table.Columns.Contains("mj_special") && !row.IsNull("mj_special")) MjSpecial = Convert.ToInt32(row["mj_special"]);
            if (row.Table.Columns.Contains("mj_special_refer") && !row.IsNull("mj_special_refer")) MjSpecialRefer = Convert.ToString(row["mj_special_refer"]);
            if (row.Table.Columns.Contains("mj_zaklad_refer") && !row.IsNull("mj_zaklad_refer")) MjZakladRefer = Convert.ToString(row["mj_zaklad_refer"]);
            if (row.Table.Columns.Contains("nakladovy_okruh") && !row.IsNull("nakladovy_okruh")) NakladovyOkruh = Convert.ToInt32(row["nakladovy_okruh"]);
            if (row.Table.Columns.Contains("nakladovy_okruh_def") && !row.IsNull("nakladovy_okruh_def")) NakladovyOkruhDef = Convert.ToInt32(row["nakladovy_okruh_def"]);
            if (row.Table.Columns.Contains("nakladovy_okruh_refer") && !row.IsNull("nakladovy_okruh_refer")) NakladovyOkruhRefer = Convert.ToString(row["nakladovy_okruh_refer"]);
            if (row.Table.Columns.Contains("nakladovy_okruh_refer_def") && !row.IsNull("nakladovy_okruh_refer_def")) NakladovyOkruhReferDef = Convert.ToString(row["nakladovy_okruh_refer_def"]);
            if (row.Table.Columns.Contains("zdroj_nazev") && !row.IsNull("zdroj_nazev")) Nazev = Convert.ToString(row["zdroj_nazev"]);
            if (row.Table.Columns.Contains("operace_vp") && !row.IsNull("operace_vp")) OperaceVp = Convert.ToInt32(row["operace_vp"]);
            if (row.Table.Columns.Contains("operace_vp_refer") && !row.IsNull("operace_vp_refer")) OperaceVpRefer = Convert.ToString(row["operace_vp_refer"]);
            if (row.Table.Columns.Contains("pocet_jednotka") && !row.IsNull("pocet_jednotka")) PocetJednotka = Convert.ToDecimal(row["pocet_jednotka"]);
            if (row.Table.Columns.Contains("pocet_jednotka_def") && !row.IsNull("pocet_jednotka_def")) PocetJednotkaDef = Convert.ToDecimal(row["pocet_jednotka_def"]);
            if (row.Table.Columns.Contains("pocet_plan") && !row.IsNull("pocet_plan")) PocetPlan = Convert.ToDecimal(row["pocet_plan"]);
            if (row.Table.Columns.Contains("podklad") && !row.IsNull("podklad")) Podklad = Convert.ToInt32(row["podklad"]);
            if (row.Table.Columns.Contains("cislo_objektu") && !row.IsNull("cislo_objektu")) PodkladObjekt = Convert.ToInt32(row["cislo_objektu"]);
            if (row.Table.Columns.Contains("podklad_refer") && !row.IsNull("podklad_refer")) PodkladRefer = Convert.ToString(row["podklad_refer"]);
            if (row.Table.Columns.Contains("povin_dim_rozpad_cena_jedn") && !row.IsNull("povin_dim_rozpad_cena_jedn")) PovinnaCenaZaJednotku = Convert.ToString(row["povin_dim_rozpad_cena_jedn"]);
            if (row.Table.Columns.Contains("povin_dim_exspirace") && !row.IsNull("povin_dim_exspirace")) PovinnaExpirace = Convert.ToString(row["povin_dim_exspirace"]);
            if (row.Table.Columns.Contains("povin_dim_jakost") && !row.IsNull("povin_dim_jakost")) PovinnaJakost = Convert.ToString(row["povin_dim_jakost"]);
            if (row.Table.Columns.Contains("povin_dim_varianta_zbozi") && !row.IsNull("povin_dim_varianta_zbozi")) PovinnaVarianta = Convert.ToString(row["povin_dim_varianta_zbozi"]);
            if (row.Table.Columns.Contains("povin_dim_obchodni_pripad") && !row.IsNull("povin_dim_obchodni_pripad")) PovinnaZakazka = Convert.ToString(row["povin_dim_obchodni_pripad"]);
            if (row.Table.Columns.Contains("povin_dim_mj_special") && !row.IsNull("povin_dim_mj_special")) PovinneMjSpecial = Convert.ToString(row["povin_dim_mj_special"]);
            if (row.Table.Columns.Contains("povin_dim_umisteni") && !row.IsNull("povin_dim_umisteni")) PovinneUmisteni = Convert.ToString(row["povin_dim_umisteni"]);
            if (row.Table.Columns.Contains("povin_dim_uz_id1") && !row.IsNull("povin_dim_uz_id1")) PovinneUzId1 = Convert.ToString(row["povin_dim_uz_id1"]);
            if (row.Table.Columns.Contains("povin_dim_uz_id2") && !row.IsNull("povin_dim_uz_id2")) PovinneUzId2 = Convert.ToString(row["povin_dim_uz_id2"]);
            if (row.Table.Columns.Contains("povin_dim_vyrobek") && !row.IsNull("povin_dim_vyrobek")) PovinneVyrobniCislo = Convert.ToString(row["povin_dim_vyrobek"]);
            if (row.Table.Columns.Contains("povin_dim_sarze") && !row.IsNull("povin_dim_sarze")) PovinneVyrobniSarze = Convert.ToString(row["povin_dim_sarze"]);
            if (row.Table.Columns.Contains("prepocet_mj") && !row.IsNull("prepocet_mj")) PrepocetMj = Convert.ToDecimal(row["prepocet_mj"]);
            if (row.Table.Columns.Contains("zdroj_refer") && !row.IsNull("zdroj_refer")) Reference = Convert.ToString(row["zdroj_refer"]);
            if (row.Table.Columns.Contains("sarze") && !row.IsNull("sarze")) Sarze = Convert.ToInt32(row["sarze"]);
            if (row.Table.Columns.Contains("sarze_od_dodavatele") && !row.IsNull("sarze_od_dodavatele")) SarzeDodavatel = Convert.ToString(row["sarze_od_dodavatele"]);
            if (row.Table.Columns.Contains("sarze_note") && !row.IsNull("sarze_note")) SarzeNote = Convert.ToString(row["sarze_note"]);
            if (row.Table.Columns.Contains("sarze_refer") && !row.IsNull("sarze_refer")) SarzeRefer = Convert.ToString(row["sarze_refer"]);
            if (row.Table.Columns.Contains("sarze_refer_def") && !row.IsNull("sarze_refer_def")) SarzeReferDef = Convert.ToString(row["sarze_refer_def"]);
            if (row.Table.Columns.Contains("sarze_sledovat_datum_vyroby") && !row.IsNull("sarze_sledovat_datum_vyroby")) SarzeSledovatDatumVyroby = Convert.ToString(row["sarze_sledovat_datum_vyroby"]);
            if (row.Table.Columns.Contains("sarze_sledovat_exspiraci") && !row.IsNull("sarze_sledovat_exspiraci")) SarzeSledovatExpiraci = Convert.ToString(row["sarze_sledovat_exspiraci"]);
            if (row.Table.Columns.Contains("sklad_polozka") && !row.IsNull("sklad_polozka")) SkladPolozka = Convert.ToInt32(row["sklad_polozka"]);
            if (row.Table.Columns.Contains("sledovat_rozpad_cena_jedn") && !row.IsNull("sledovat_rozpad_cena_jedn")) SledovatCenuZaJednotku = Convert.ToString(row["sledovat_rozpad_cena_jedn"]);
            if (row.Table.Columns.Contains("sledovat_exspirace") && !row.IsNull("sledovat_exspirace")) SledovatExpiraci = Convert.ToString(row["sledovat_exspirace"]);
            if (row.Table.Columns.Contains("sledovat_jakost") && !row.IsNull("sledovat_jakost")) SledovatJakost = Convert.ToString(row["sledovat_jakost"]);
            if (row.Table.Columns.Contains("sledovat_mj_special") && !row.IsNull("sledovat_mj_special")) SledovatMjSpecial = Convert.ToString(row["sledovat_mj_special"]);
            if (row.Table.Columns.Contains("sledovat_string_1") && !row.IsNull("sledovat_string_1")) SledovatString1 = Convert.ToString(row["sledovat_string_1"]);
            if (row.Table.Columns.Contains("sledovat_string_2") && !row.IsNull("sledovat_string_2")) SledovatString2 = Convert.ToString(row["sledovat_string_2"]);
            if (row.Table.Columns.Contains("sledovat_umisteni") && !row.IsNull("sledovat_umisteni")) SledovatUmisteni = Convert.ToString(row["sledovat_umisteni"]);
            if (row.Table.Columns.Contains("sledovat_uz_id1") && !row.IsNull("sledovat_uz_id1")) SledovatUzId1 = Convert.ToString(row["sledovat_uz_id1"]);
            if (row.Table.Columns.Contains("sledovat_uz_id2") && !row.IsNull("sledovat_uz_id2")) SledovatUzId2 = Convert.ToString(row["sledovat_uz_id2"]);
            if (row.Table.Columns.Contains("sledovat_varianta_zbozi") && !row.IsNull("sledovat_varianta_zbozi")) SledovatVariantu = Convert.ToString(row["sledovat_varianta_zbozi"]);
            if (row.Table.Columns.Contains("sledovat_vyrobek") && !row.IsNull("sledovat_vyrobek")) SledovatVyrobniCislo = Convert.ToString(row["sledovat_vyrobek"]);
            if (row.Table.Columns.Contains("sledovat_sarze") && !row.IsNull("sledovat_sarze")) SledovatVyrobniSarzi = Convert.ToString(row["sledovat_sarze"]);
            if (row.Table.Columns.Contains("sledovat_obchodni_pripad") && !row.IsNull("sledovat_obchodni_pripad")) SledovatZakazku = Convert.ToString(row["sledovat_obchodni_pripad"]);
            if (row.Table.Columns.Contains("stav") && !row.IsNull("stav")) StavWmsPolozky = Convert.ToString(row["stav"]);
            if (row.Table.Columns.Contains("string_1") && !row.IsNull("string_1")) String1 = Convert.ToString(row["string_1"]);
            if (row.Table.Columns.Contains("string_1_def") && !row.IsNull("string_1_def")) String1Def = Convert.ToString(row["string_1_def"]);
            if (row.Table.Columns.Contains("string_2") && !row.IsNull("string_2")) String2 = Convert.ToString(row["string_2"]);
            if (row.Table.Columns.Contains("string_2_def") && !row.IsNull("string_2_def")) String2Def = Convert.ToString(row["string_2_def"]);
            if (row.Table.Columns.Contains("umisteni1") && !row.IsNull("umisteni1")) Umisteni1 = Convert.ToInt32(row["umisteni1"]);
            if (row.Table.Columns.Contains("umisteni1_def") && !row.IsNull("umisteni1_def")) Umisteni1Def = Convert.ToInt32(row["umisteni1_def"]);
            if (row.Table.Columns.Contains("umisteni1_kardex")) Umisteni1Kardex = Convert.ToString(row["umisteni1_kardex"]) == Evaluation.A ? Evaluation.A : Evaluation.N;
            if (row.Table.Columns.Contains("umisteni1_refer") && !row.IsNull("umisteni1_refer")) Umisteni1Refer = Convert.ToString(row["umisteni1_refer"]);
            if (row.Table.Columns.Contains("umisteni1_refer_def") && !row.IsNull("umisteni1_refer_def")) Umisteni1ReferDef = Convert.ToString(row["umisteni1_refer_def"]);
            if (row.Table.Columns.Contains("umisteni2") && !row.IsNull("umisteni2")) Umisteni2 = Convert.ToInt32(row["umisteni2"]);
            if (row.Table.Columns.Contains("umisteni2_def") && !row.IsNull("umisteni2_def")) Umisteni2Def = Convert.ToInt32(row["umisteni2_def"]);
            if (row.Table.Columns.Contains("umisteni2_kardex")) Umisteni2Kardex = Convert.ToString(row["umisteni2_kardex"]) == Evaluation.A ? Evaluation.A : Evaluation.N;
            if (row.Table.Columns.Contains("umisteni2_refer") && !row.IsNull("umisteni2_refer")) Umisteni2Refer = Convert.ToString(row["umisteni2_refer"]);
            if (row.Table.Columns.Contains("umisteni2_refer_def") && !row.IsNull("umisteni2_refer_def")) Umisteni2ReferDef = Convert.ToString(row["umisteni2_refer_def"]);
            if (row.Table.Columns.Contains("utvar") && !row.IsNull("utvar")) Utvar = Convert.ToInt32(row["utvar"]);
            if (row.Table.Columns.Contains("utvar_def") && !row.IsNull("utvar_def")) UtvarDef = Convert.ToInt32(row["utvar_def"]);
            if (row.Table.Columns.Contains("utvar_refer") && !row.IsNull("utvar_refer")) UtvarRefer = Convert.ToString(row["utvar_refer"]);
            if (row.Table.Columns.Contains("utvar_refer_def") && !row.IsNull("utvar_refer_def")) UtvarReferDef = Convert.ToString(row["utvar_refer_def"]);
            if (row.Table.Columns.Contains("uz_id1") && !row.IsNull("uz_id1")) UzId1 = Convert.ToInt32(row["uz_id1"]);
            if (row.Table.Columns.Contains("uz_id1_def") && !row.IsNull("uz_id1_def")) UzId1Def = Convert.ToInt32(row["uz_id1_def"]);
            if (row.Table.Columns.Contains("uz_id1_refer") && !row.IsNull("uz_id1_refer")) UzId1Refer = Convert.ToString(row["uz_id1_refer"]);
            if (row.Table.Columns.Contains("uz_id1_refer_def") && !row.IsNull("uz_id1_refer_def")) UzId1ReferDef = Convert.ToString(row["uz_id1_refer_def"]);
            if (row.Table.Columns.Contains("uz_id2_refer") && !row.IsNull("uz_id2_refer")) UzId2Refer = Convert.ToString(row["uz_id2_refer"]);
            if (row.Table.Columns.Contains("uz_id2_refer_def") && !row.IsNull("uz_id2_refer_def")) UzId2ReferDef = Convert.ToString(row["uz_id2_refer_def"]);
            if (row.Table.Columns.Contains("varianta") && !row.IsNull("varianta")) Varianta = Convert.ToInt32(row["varianta"]);
            if (row.Table.Columns.Contains("varianta_def") && !row.IsNull("varianta_def")) VariantaDef = Convert.ToInt32(row["varianta_def"]);
            if (row.Table.Columns.Contains("varianta_refer") && !row.IsNull("varianta_refer")) VariantaRefer = Convert.ToString(row["varianta_refer"]);
            if (row.Table.Columns.Contains("varianta_refer_def") && !row.IsNull("varianta_refer_def")) VariantaReferDef = Convert.ToString(row["varianta_refer_def"]);
            if (row.Table.Columns.Contains("vyrobni_cislo") && !row.IsNull("vyrobni_cislo")) VyrobniCislo = Convert.ToInt32(row["vyrobni_cislo"]);
            if (row.Table.Columns.Contains("vyrobni_cislo_od_dodavatele") && !row.IsNull("vyrobni_cislo_od_dodavatele")) VyrobniCisloDodavatel = Convert.ToString(row["vyrobni_cislo_od_dodavatele"]);
            if (row.Table.Columns.Contains("vyrobni_cislo_refer") && !row.IsNull("vyrobni_cislo_refer")) VyrobniCisloRefer = Convert.ToString(row["vyrobni_cislo_refer"]);
            if (row.Table.Columns.Contains("vyrobni_cislo_refer_def") && !row.IsNull("vyrobni_cislo_refer_def")) VyrobniCisloReferDef = Convert.ToString(row["vyrobni_cislo_refer_def"]);
            if (row.Table.Columns.Contains("vyrobni_prikaz") && !row.IsNull("vyrobni_prikaz")) VyrobniPrikaz = Convert.ToInt32(row["vyrobni_prikaz"]);
            if (row.Table.Columns.Contains("vyrobni_prikaz_refer") && !row.IsNull("vyrobni_prikaz_refer")) VyrobniPrikazRefer = Convert.ToString(row["vyrobni_prikaz_refer"]);
            if (row.Table.Columns.Contains("obchodni_pripad") && !row.IsNull("obchodni_pripad")) Zakazka = Convert.ToInt32(row["obchodni_pripad"]);
            if (row.Table.Columns.Contains("obchodni_pripad_def") && !row.IsNull("obchodni_pripad_def")) ZakazkaDef = Convert.ToInt32(row["obchodni_pripad_def"]);
            if (row.Table.Columns.Contains("obchodni_pripad_refer") && !row.IsNull("obchodni_pripad_refer")) ZakazkaRefer = Convert.ToString(row["obchodni_pripad_refer"]);
            if (row.Table.Columns.Contains("obchodni_pripad_refer_def") && !row.IsNull("obchodni_pripad_refer_def")) ZakazkaReferDef = Convert.ToString(row["obchodni_pripad_refer_def"]);
        }
    }
}

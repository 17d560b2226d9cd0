/*
 * Fills a ZboziInfoArgs from one result row of the goods-information function, and defines
 * Evaluation, the two letters that flag columns use for yes and no. The constructor first runs
 * this(), which sets every field of the struct to its default, so any field it does not assign
 * keeps 0 or null. Most values come in a group of four: the value, its default (_def), and their
 * display references (_refer, _refer_def). The sledovat_ and povin_dim_ flags arrive as plain
 * strings, not booleans.
 */
using System.Data;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    /// <summary>Values of a flag as the data and parameters hold it: holds (A) or not (N).</summary>
    public static class Evaluation
    {
        /// <summary>
        /// C# string == is case-sensitive, so a lower-case a in the data does not equal A.
        /// PrevodDleIdentifikatoruCwl, for example, tests kontrola_fifo_pri_vydeji against A, with
        /// N as the default.
        /// </summary>
        public const string N = "N";
        public const string A = "A";
    }

    public partial struct ZboziInfoArgs
    {
        /// <summary>
        /// Reads a row of the goods-information function (GetZboziInfoCwl); a column the row lacks leaves
        /// the field empty, a conversion factor of 0 reads as 1.
        /// </summary>
        public ZboziInfoArgs(DataRow row) : this()
        {
            // Each GetItem call names the C# type the column is read as: int for record numbers
            // such as baleni, string for _refer texts and flags, and decimal or DateTime for
            // amounts and dates.
            Baleni = Datastore.GetItem<int>(row, "baleni");
            BaleniRefer = Datastore.GetItem<string>(row, "baleni_refer");
            // The unit price is read as decimal?, so a missing price can stay null and be told
            // apart from 0. The dates and PocetJednotkaDef work the same way, while PocetJednotka
            // and PocetPlan are plain decimal and have no null state.
            CenaJednotka = Datastore.GetItem<decimal?>(row, "cena_jedn");
            CenaJednotkaDef = Datastore.GetItem<decimal?>(row, "cena_jedn_def");
            // Some fields are named for their meaning rather than their column: zdroj fills
            // CisloSubjektu, zdroj_nazev fills Nazev and zdroj_refer fills Reference.
            CisloSubjektu = Datastore.GetItem<int>(row, "zdroj");
            CisloSubjektuDef = Datastore.GetItem<int>(row, "zdroj_def");
            DatumVyroby = Datastore.GetItem<System.DateTime?>(row, "datum_vyroby");
            DatumVyrobyDef = Datastore.GetItem<System.DateTime?>(row, "datum_vyroby_def");
            // The column is exspirace, with an s, while the fields are Expirace and ExpiraceDef.
            Expirace = Datastore.GetItem<System.DateTime?>(row, "exspirace");
            ExpiraceDef = Datastore.GetItem<System.DateTime?>(row, "exspirace_def");
            // FifoSarze is read as a string, unlike Sarze, which is a record number.
            FifoSarze = Datastore.GetItem<string>(row, "fifo_sarze");
            Jakost = Datastore.GetItem<int>(row, "jakost");
            JakostDef = Datastore.GetItem<int>(row, "jakost_def");
            JakostRefer = Datastore.GetItem<string>(row, "jakost_refer");
            JakostReferDef = Datastore.GetItem<string>(row, "jakost_refer_def");
            KatalogoveCislo = Datastore.GetItem<int>(row, "katalogove_cislo");
            MernaJednotka = Datastore.GetItem<int>(row, "merna_jednotka");
            MjSpecial = Datastore.GetItem<int>(row, "mj_special");
            MjSpecialRefer = Datastore.GetItem<string>(row, "mj_special_refer");
            MjZakladRefer = Datastore.GetItem<string>(row, "mj_zaklad_refer");
            NakladovyOkruh = Datastore.GetItem<int>(row, "nakladovy_okruh");
            NakladovyOkruhDef = Datastore.GetItem<int>(row, "nakladovy_okruh_def");
            NakladovyOkruhRefer = Datastore.GetItem<string>(row, "nakladovy_okruh_refer");
            NakladovyOkruhReferDef = Datastore.GetItem<string>(row, "nakladovy_okruh_refer_def");
            Nazev = Datastore.GetItem<string>(row, "zdroj_nazev");
            OperaceVp = Datastore.GetItem<int>(row, "operace_vp");
            OperaceVpRefer = Datastore.GetItem<string>(row, "operace_vp_refer");
            PocetJednotka = Datastore.GetItem<decimal>(row, "pocet_jednotka");
            PocetJednotkaDef = Datastore.GetItem<decimal?>(row, "pocet_jednotka_def");
            PocetPlan = Datastore.GetItem<decimal>(row, "pocet_plan");
            Podklad = Datastore.GetItem<int>(row, "podklad");
            PodkladObjekt = Datastore.GetItem<int>(row, "cislo_objektu");
            PodkladRefer = Datastore.GetItem<string>(row, "podklad_refer");
            // These povin_dim_ strings are the columns that cStavSk names, written out again here
            // as literals, so both places must change together.
            PovinnaCenaZaJednotku = Datastore.GetItem<string>(row, "povin_dim_rozpad_cena_jedn");
            PovinnaExpirace = Datastore.GetItem<string>(row, "povin_dim_exspirace");
            PovinnaJakost = Datastore.GetItem<string>(row, "povin_dim_jakost");
            PovinnaVarianta = Datastore.GetItem<string>(row, "povin_dim_varianta_zbozi");
            PovinnaZakazka = Datastore.GetItem<string>(row, "povin_dim_obchodni_pripad");
            PovinneMjSpecial = Datastore.GetItem<string>(row, "povin_dim_mj_special");
            PovinneUmisteni = Datastore.GetItem<string>(row, "povin_dim_umisteni");
            PovinneUzId1 = Datastore.GetItem<string>(row, "povin_dim_uz_id1");
            PovinneUzId2 = Datastore.GetItem<string>(row, "povin_dim_uz_id2");
            // In column names, vyrobek maps to the VyrobniCislo fields and sarze to VyrobniSarze;
            // povin_dim_vyrobek, for example, fills PovinneVyrobniCislo.
            PovinneVyrobniCislo = Datastore.GetItem<string>(row, "povin_dim_vyrobek");
            PovinneVyrobniSarze = Datastore.GetItem<string>(row, "povin_dim_sarze");
            PrepocetMj = Datastore.GetItem<decimal>(row, "prepocet_mj");
            // Example: prepocet_mj 0 leaves PrepocetMj at 1, and 2.5 stays 2.5; only exactly 0 is
            // replaced, so a negative factor passes through unchanged.
            if (PrepocetMj == 0) PrepocetMj = 1;
            Reference = Datastore.GetItem<string>(row, "zdroj_refer");
            // Sarze is the batch's record number. Its texts come from sarze_refer and
            // sarze_refer_def, and the supplier's batch text comes from sarze_od_dodavatele.
            Sarze = Datastore.GetItem<int>(row, "sarze");
            SarzeDodavatel = Datastore.GetItem<string>(row, "sarze_od_dodavatele");
            SarzeNote = Datastore.GetItem<string>(row, "sarze_note");
            SarzeRefer = Datastore.GetItem<string>(row, "sarze_refer");
            SarzeReferDef = Datastore.GetItem<string>(row, "sarze_refer_def");
            SarzeSledovatDatumVyroby = Datastore.GetItem<string>(row, "sarze_sledovat_datum_vyroby");
            SarzeSledovatExpiraci = Datastore.GetItem<string>(row, "sarze_sledovat_exspiraci");
            SkladPolozka = Datastore.GetItem<int>(row, "sklad_polozka");
            SledovatCenuZaJednotku = Datastore.GetItem<string>(row, "sledovat_rozpad_cena_jedn");
            SledovatExpiraci = Datastore.GetItem<string>(row, "sledovat_exspirace");
            SledovatJakost = Datastore.GetItem<string>(row, "sledovat_jakost");
            SledovatMjSpecial = Datastore.GetItem<string>(row, "sledovat_mj_special");
            SledovatString1 = Datastore.GetItem<string>(row, "sledovat_string_1");
            SledovatString2 = Datastore.GetItem<string>(row, "sledovat_string_2");
            SledovatUmisteni = Datastore.GetItem<string>(row, "sledovat_umisteni");
            SledovatUzId1 = Datastore.GetItem<string>(row, "sledovat_uz_id1");
            SledovatUzId2 = Datastore.GetItem<string>(row, "sledovat_uz_id2");
            SledovatVariantu = Datastore.GetItem<string>(row, "sledovat_varianta_zbozi");
            SledovatVyrobniCislo = Datastore.GetItem<string>(row, "sledovat_vyrobek");
            // sledovat_sarze fills SledovatVyrobniSarzi, the same column that cStavSk names
            // SledovatSarzi.
            SledovatVyrobniSarzi = Datastore.GetItem<string>(row, "sledovat_sarze");
            SledovatZakazku = Datastore.GetItem<string>(row, "sledovat_obchodni_pripad");
            StavWmsPolozky = Datastore.GetItem<string>(row, "stav_wms_polozky");
            String1 = Datastore.GetItem<string>(row, "string_1");
            String1Def = Datastore.GetItem<string>(row, "string_1_def");
            String2 = Datastore.GetItem<string>(row, "string_2");
            String2Def = Datastore.GetItem<string>(row, "string_2_def");
            // Here the places have no underscore, unlike umisteni_1 in lcs.wms_polozka_22, and
            // each place has a _kardex text next to its references.
            Umisteni1 = Datastore.GetItem<int>(row, "umisteni1");
            Umisteni1Def = Datastore.GetItem<int>(row, "umisteni1_def");
            Umisteni1Kardex = Datastore.GetItem<string>(row, "umisteni1_kardex");
            Umisteni1Refer = Datastore.GetItem<string>(row, "umisteni1_refer");
            Umisteni1ReferDef = Datastore.GetItem<string>(row, "umisteni1_refer_def");
            Umisteni2 = Datastore.GetItem<int>(row, "umisteni2");
            Umisteni2Def = Datastore.GetItem<int>(row, "umisteni2_def");
            Umisteni2Kardex = Datastore.GetItem<string>(row, "umisteni2_kardex");
            Umisteni2Refer = Datastore.GetItem<string>(row, "umisteni2_refer");
            Umisteni2ReferDef = Datastore.GetItem<string>(row, "umisteni2_refer_def");
            Utvar = Datastore.GetItem<int>(row, "utvar");
            UtvarDef = Datastore.GetItem<int>(row, "utvar_def");
            UtvarRefer = Datastore.GetItem<string>(row, "utvar_refer");
            UtvarReferDef = Datastore.GetItem<string>(row, "utvar_refer_def");
            UzId1 = Datastore.GetItem<int>(row, "uz_id1");
            UzId1Def = Datastore.GetItem<int>(row, "uz_id1_def");
            UzId1Refer = Datastore.GetItem<string>(row, "uz_id1_refer");
            UzId1ReferDef = Datastore.GetItem<string>(row, "uz_id1_refer_def");
            // uz_id2 is read only through its two references; no number column for it is read.
            UzId2Refer = Datastore.GetItem<string>(row, "uz_id2_refer");
            UzId2ReferDef = Datastore.GetItem<string>(row, "uz_id2_refer_def");
            Varianta = Datastore.GetItem<int>(row, "varianta");
            VariantaDef = Datastore.GetItem<int>(row, "varianta_def");
            VariantaRefer = Datastore.GetItem<string>(row, "varianta_refer");
            VariantaReferDef = Datastore.GetItem<string>(row, "varianta_refer_def");
            VyrobniCislo = Datastore.GetItem<int>(row, "vyrobni_cislo");
            VyrobniCisloDodavatel = Datastore.GetItem<string>(row, "vyrobni_cislo_od_dodavatele");
            VyrobniCisloRefer = Datastore.GetItem<string>(row, "vyrobni_cislo_refer");
            VyrobniCisloReferDef = Datastore.GetItem<string>(row, "vyrobni_cislo_refer_def");
            VyrobniPrikaz = Datastore.GetItem<int>(row, "vyrobni_prikaz");
            VyrobniPrikazRefer = Datastore.GetItem<string>(row, "vyrobni_prikaz_refer");
            // obchodni_pripad fills the Zakazka fields, and the sledovat_ and povin_dim_
            // obchodni_pripad flags above fill SledovatZakazku and PovinnaZakazka.
            Zakazka = Datastore.GetItem<int>(row, "obchodni_pripad");
            ZakazkaDef = Datastore.GetItem<int>(row, "obchodni_pripad_def");
            ZakazkaRefer = Datastore.GetItem<string>(row, "obchodni_pripad_refer");
            ZakazkaReferDef = Datastore.GetItem<string>(row, "obchodni_pripad_refer_def");
        }
    }
}

// Stands in for the ERP application server: the constants of its generated repository interface that 009 reads
// (Cyvelin.LCS.Interface.Tables, Noris.LCS.Interface.EEditStyles, Noris.Repo.SubjectHierarchy). Each value is the one 009's own
// code names: table and column names of its SQL and of the same attributes read elsewhere in 009 (PrefakturaceFdDoFvCwl), class
// numbers of its calls and comments. Relation numbers that no file names are numbered 900001… by the stand-in.
namespace Cyvelin.LCS.Interface.Tables
{
    /// <summary>Received invoice header (lcs.faktura_dosla_hlavicka, class 46), as the rows of lcs.nsp_22_prefakturace hold it.</summary>
    public static class L_Faktura_Dosla_Hlavicka
    {
        public static class AttributeName
        {
            public const string TableAlias = "cislo_subjektu";
            public const string Poradac = "poradac";
            public const string Organizace = "organizace";
            public const string DatumPoriz = "datum_porizeni";
            public const string DatumDuzp = "datum_duzp";
            // The procedure's rows carry the header's values beside the line's under their own names.
            public const string HeaderUtvar = "header_utvar";
            public const string HeaderObchodniPripad = "header_obchodni_pripad";
            public const string HeaderAktivita = "header_aktivita";
            public const string HeaderNakladovyOkruh = "header_nakladovy_okruh";
            public const string HeaderOkruhCinnosti = "header_okruh_cinnosti";
            public const string HeaderKonsolidacniVztah = "header_konsolidacni_vztah";
        }
    }

    /// <summary>Received invoice line (lcs.faktura_dosla_polozka).</summary>
    public static class L_Faktura_Dosla_Polozky
    {
        public static class AttributeName
        {
            public const string TableAlias = "cislo_objektu";
            public const string SazbaDph = "sazba_dph";
            public const string Protiucet = "ucet_prijemce";
            public const string Pocet = "pocet";
            public const string Nazev = "nazev";
            public const string CenaZaklad = "cena_zaklad";
            public const string InvestMajetek = "investicni_majetek";
            public const string Utvar = "utvar";
            public const string ObchodniPripad = "obchodni_pripad";
            public const string Aktivita = "aktivita";
            public const string NakladovyOkruh = "nakladovy_okruh";
            public const string OkruhCinnosti = "okruh_cinnosti";
            public const string KonsolidacniVztah = "konsolidacni_vztah";
        }
    }

    /// <summary>Issued invoice header (lcs.faktura_vydana_hlavicka, class 70).</summary>
    public static class L_Faktura_Vydana_Hlavicka
    {
        public const int TableNumber = 70;
        public const int ER_NakladovyUkol_HeaderNumber = 900001;
        public const int ER_PrimVyd_HeaderOkruhCinnosti = 900002;
        public const int ER_KonsolidacniVztah_Partner_HeaderNumber = 900003;

        public static class AttributeName
        {
            public const string Organizace = "organizace";
            public const string DicVlastni = "dic_vlastni";
            public const string KodMeny = "kod_meny";
            public const string CisloBankovniSpojeni = "cislo_bankovni_spojeni";
            public const string DatumPoriz = "datum_porizeni";
            public const string DatumDuzp = "datum_duzp";
            public const string Utvar = "utvar";
            public const string ObchodniPripad = "obchodni_pripad";
            public const string Aktivita = "aktivita";
        }
    }

    /// <summary>Issued invoice line (lcs.faktura_vydana_polozka).</summary>
    public static class L_Faktura_Vydana_Polozky
    {
        public const int ER_PrimVydNakUk_Polozka_Number = 900004;
        public const int ER_PrimVydOkrCin_Polozka_Number = 900005;
        public const int ER_KonsolidacniVztah_Partner_Polozka = 900006;
        public const int ER_KonsolidacniFD_To_SISDocumentPolozky_Number = 900007;

        public static class AttributeName
        {
            public const string KodDph = "kod_dph";
            public const string Protiucet = "ucet_prijemce";
            public const string VlastniPuvodniUcet = "vlastni_puvodni_ucet";
            public const string Pocet = "pocet";
            public const string Nazev = "nazev";
            public const string CenaZaklad = "cena_zaklad";
            public const string InvestMajetek = "investicni_majetek";
            public const string Utvar = "utvar";
            public const string ObchodniPripad = "obchodni_pripad";
            public const string Aktivita = "aktivita";
            public const string Podklad = "podklad";
            public const string PodkladPolozka = "podklad_polozka";
        }
    }

    /// <summary>Consolidation partners of an organization (the relation read from the organization).</summary>
    public static class L_Konsolidacni_Vztah_Partneri
    {
        public const int TableNumber = 900008;
    }
}

namespace Noris.LCS.Interface
{
    public static partial class EEditStyles
    {
        /// <summary>Kind of a stock card (typ_kmen_karta): U fastening material, S screws; any other letter is Other.</summary>
        public enum EPrimaryCardType { Other, FasteningMaterialCard, SkrewCard }
    }
}

namespace Noris.Repo
{
    public static partial class SubjectHierarchy
    {
        /// <summary>The relation of a record to the record it was made from.</summary>
        public static class SisRecordRelationship
        {
            public const int Number = 900009;
        }
    }
}

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Keys of the values that the terminal functions hand on to each other in their context (kontext).
    /// The names the client uses (FFunction/FormTabPage constants) keep their values.
    /// </summary>
    public static class KontextKeys
    {
        public const string Datum = "Datum";
        public const string HT_KEY_DOKLAD_WMS = "dokladWms";
        public const string HT_KEY_ORGANIZACE = "HT_KEY_ORGANIZACE";
        public const string HT_KEY_PODKLAD = "HT_KEY_PODKLAD";
        public const string HT_KEY_PODKLAD_REFER = "HT_KEY_PODKLAD_REFER";
        public const string HT_KEY_REFERENCE = "HT_KEY_REFERENCE";
        public const string HT_KEY_SUBJECT = "HT_KEY_SUBJECT";
        public const string HT_KEY_ZAKAZKA = "HT_KEY_ZAKAZKA";
        public const string HT_KEY_ZASILKA = "HT_KEY_ZASILKA";
        public const string HT_POZICE_ODKUD = "HT_POZICE_ODKUD";
        public const string KEY_OS_BALENI = "KEY_OS_BALENI";
        public const string KEY_OS_MISTO = "KEY_OS_MISTO";
        public const string KEY_OS_SARZE = "KEY_OS_SARZE";
        public const string KEY_OS_SKLAD = "KEY_OS_SKLAD";
        public const string KEY_OS_TRANSPORT = "KEY_OS_TRANSPORT";
        public const string KEY_OS_TRANSPORT_REFER = "KEY_OS_TRANSPORT_REFER";
        public const string KEY_OS_UZID = "KEY_OS_UZID";
        public const string KEY_OS_ZBOZI = "KEY_OS_ZBOZI";
        public const string KEY_OS_ZBOZI_REFER = "KEY_OS_ZBOZI_REFER";
        public const string KodAkce = "KodAkce";
        public const string NabizetRozpracovaneDoklady = "NabizetRozpracovaneDoklady";
        public const string Odvedeni = "Odvedeni";
        public const string OnlineInventura = "OnlineInventura";
        public const string Podklad = "Podklad";
        public const string Pozice = "Pozice";
        public const string PoziceOdkudRefer = "PoziceOdkudRefer";
        public const string Reference = "Reference";
        public const string Subjekt = "Subjekt";
        public const string VyrobniPrikaz = "VyrobniPrikaz";
        public const string Zamestnanci = "Zamestnanci";
        public const string Zbozi = "Zbozi";
    }

    /// <summary>How serial numbers entered on a terminal are checked against the stock.</summary>
    public enum KontrolaStavuVC
    {
        BezKontroly = 0,
        PoNacteniVsech = 1,
        JeStavem = 2,
        NeniStavem = 3,
        Existuje = 4
    }
}

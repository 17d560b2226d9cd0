namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Keys of the values that the terminal functions hand on to each other in their context (kontext).
    /// </summary>
    public enum KontextKeys
    {
        Datum,
        HT_KEY_DOKLAD_WMS,
        HT_KEY_ORGANIZACE,
        HT_KEY_PODKLAD,
        HT_KEY_PODKLAD_REFER,
        HT_KEY_REFERENCE,
        HT_KEY_SUBJECT,
        HT_KEY_ZAKAZKA,
        HT_KEY_ZASILKA,
        HT_POZICE_ODKUD,
        KEY_OS_BALENI,
        KEY_OS_MISTO1,
        KEY_OS_MISTO1_REFER,
        KEY_OS_MISTO2,
        KEY_OS_MISTO2_REFER,
        KEY_OS_SARZE,
        KEY_OS_SKLAD,
        KEY_OS_TRANSPORT,
        KEY_OS_TRANSPORT_REFER,
        KEY_OS_UZID1,
        KEY_OS_ZBOZI,
        KEY_OS_ZBOZI_REFER,
        KodAkce,
        NabizetRozpracovaneDoklady,
        Odvedeni,
        OnlineInventura,
        Podklad,
        Pozice,
        PoziceOdkudRefer,
        Reference,
        Subjekt,
        VyrobniPrikaz,
        Zamestnanci,
        Zbozi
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

namespace Noris.Cyvelin.WMS
{
    /// <summary>The WMS line (lcs.wms_polozka_22) as named by its class; further columns are in Tables.cWmsPolozka.</summary>
    public static class WmsPolozka
    {
        public static class Columns
        {
            public const string Pocet = "pocet";
        }
    }
}

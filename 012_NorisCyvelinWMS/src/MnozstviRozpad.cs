namespace Noris.Cyvelin.WMS
{
    /// <summary>Quantities on one stock breakdown: in stock, extra and locked (Services.MnozstviNaRozpadu).</summary>
    public struct MnozstviRozpad
    {
        public decimal Stavem;
        public decimal Navic;
        public decimal Zamceno;
    }
}

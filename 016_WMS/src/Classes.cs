namespace WMS
{
    /// <summary>
    /// Obsahuje ciselniky typu tříd.
    /// </summary>
    public static class Classes
    {
        /// <summary>
        /// These numbers identify record classes and are used as fixed identifiers, so changing one
        /// changes which class of records it refers to.
        /// </summary>
        public const int Organizace = 12;
        /// <summary>
        /// Trida ukoly wms.
        /// </summary>
        public const int UkolWMS = 22342;
        /// <summary>
        /// Trida dokladu wms.
        /// </summary>
        public const int DokladWMS = 22264;
        /// <summary>
        /// Trida polozky wms.
        /// </summary>
        public const int PolozkaWMS = 22265;
        /// <summary>
        /// Trida vydejky.
        /// </summary>
        public const int ObecnaVydejka = 211;
        /// <summary>
        /// Trida výrobního příkazu.
        /// </summary>
        public const int VyrobniPrikaz = 1188;
        /// <summary>
        /// Trida operace výrobního příkazu.
        /// </summary>
        public const int OperaceVyrobnihoPrikazu = 1190;
        /// <summary>
        /// Trida rezervace.
        /// </summary>
        public const int ObecnaRezervace = 212;
        /// <summary>
        /// Trida poptávky.
        /// </summary>
        public const int ObecnaPoptavka = 214;
        /// <summary>
        /// Trida zápujčky.
        /// </summary>
        public const int SmlouvaOZapujcce = -214;
        /// <summary>
        /// Trida přijemky.
        /// </summary>
        public const int ObecnaPrijemka = 210;
        /// <summary>
        /// Trida objednavky.
        /// </summary>
        public const int ObecnaObjednavka = 213;
        /// <summary>
        /// Trida soupisky.
        /// </summary>
        public const int ObecnaSoupiska = 479;
        /// <summary>
        /// Trida závěrky.
        /// </summary>
        public const int ObecnaPotvrzenaObjednavka = 802;
        /// <summary>
        /// Trida vntroskladového převodu.
        /// </summary>
        public const int VntroskladovyPrevod = 825;
        /// <summary>
        /// Trida skladu.
        /// </summary>
        public const int Sklad = 151;
        /// <summary>
        /// Trida místa ve skladu.
        /// </summary>
        public const int Misto = 414;
        /// <summary>
        /// Trida kmenové karty zboží.
        /// </summary>
        public const int KmenovaKartaZbozi = 343;
        /// <summary>
        /// Trida měrné jednotky.
        /// </summary>
        public const int MernaJednotka = 342;
        /// <summary>
        /// Trida výrobního čísla.
        /// </summary>
        public const int VyrobniCislo = 161;
        /// <summary>
        /// Trida zasilky.
        /// </summary>
        public const int Zasilka = 22236;
        /// <summary>
        /// Trida normy jakosti.
        /// </summary>
        public const int NormaJakost = 605;
        /// <summary>
        /// Trida katalogoveho cisla.
        /// </summary>
        public const int KatalogoveCislo = 392;
        /// <summary>
        /// Trida baleni.
        /// </summary>
        public const int TransportniBaleni = 445;
        /// <summary>
        /// Trida řádku protokolu ve sborníku procesů.
        /// </summary>
        public const int StavZpravy = 22322;
        /// <summary>
        /// Trida zasilky wms.
        /// </summary>
        public const int ZasilkaWMS = 22351;
    }
}

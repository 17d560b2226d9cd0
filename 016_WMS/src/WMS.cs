namespace WMS
{
    /// <summary>
    /// Obsahuje ciselniky typovych funkci aplikace.
    /// </summary>
    public enum WMSFunkce
    {
        /// <summary>
        /// The numbers are function codes for the application's screens, so an existing value
        /// should not be renumbered.
        /// </summary>
        None = 0,
        /// <summary>
        /// Standard warehouse functions use consecutive codes from 22001 upward.
        /// </summary>
        PrijemZbozi = 22001,
        VydejZbozi = 22002,
        InfoZbozi = 22003,
        InfoPozice = 22004,
        PresunRucni = 22005,
        PresunSvozikem = 22006,
        PodkladProPresun = 22007,
        KontrolaPozice = 22008,
        StornoDokladu = 22009,
        PresunPodlePlanu = 22010,
        VytvoreniPlanu = 22011,
        ZahajeniVychystani = 22012,
        ZahajeniKooperace = 22013,
        StavVychystani = 22014,
        KontrolaZboziNaPozici = 22015,
        KontrolaZbozi = 22016,
        InventuraPozice = 22017,
        InventuraZboziPozice = 22018,
        GenerovaniVracenky = 22019,
        Zapujcka = 22020,
        InfoDoklad = 22021,
        PlanZaskladneni = 22022,
        MeziskladovyPrevod = 22023,
        ImportVCaSarzi = 22024,
        InfoSubjekt = 22025,
        ObecnaFunkce = 22026,
        VytvoreniPoptavky = 22027,
        BaleniVydejky = 22028,
        BaleniVyssiUrovne = 22029,
        VraceniZapujcky = 22030,
        PrevzetiUkolu = 22031,
        BaleniZasilkyHlavickove = 22032,
        InfoWmsDoklad = 22033,
        /// Nastaveni umisteni na displeji terminalu
        NastaveniImplicitnihoUmisteni = 22034,
        /// <summary>
        /// A new standard function should take the next free code after 22037, below 22101.
        /// </summary>
        PredaniZasilek = 22035,
        VydejRezervace = 22036,
        UzavreniZasilky = 22037,
        /// <summary>
        /// Codes from 22101 form a separate block, apart from the standard range.
        /// </summary>
        PelnorixZahajeniVychystani = 22101,
        PelnorixBaleni = 22102,
        PelnorixUzavreniZasilky = 22103,
        PelnorixBaleniRMA = 22104,
        CytenixPrevodVybusnin = 22105,
        MtTvorbaPrijemky = 22106,
        MtKontrolaPrijemky = 22107,
        MtZaskladneni = 22108,
        MtBaleniVydej = 22109,
        MtKontrolaVykresu = 22110,
        /// <summary>
        /// Kardex call with the parameters of the position (made as 22994 in FormTabPage).
        /// </summary>
        Parametry_SetParams = 22994,
    }



    /// <summary>
    /// Určuje mód, konkrétně skutečnost, zda je dané sestavě povoleno editovat data.
    /// </summary>
    public struct EditMode
    {
        /// <summary>
        /// povinnost zadani
        /// </summary>
        public bool Potvrzovany;
        /// <summary>
        /// propnana sestava
        /// </summary>
        public bool Protekovany;
        /// <summary>
        /// Je povoleno editovat data - soupiska, podsestavy? 
        /// </summary>
        public bool ReadOnly;
        /// <summary>
        /// Implicitni hodnota editu
        /// </summary>
        public string DefaultText;
        /// <summary>
        /// Implicitni subjekt editu
        /// </summary>
        public int DefaulSubject;
        /// <summary>
        /// Implicitni hodnota editu
        /// </summary>
        public string DefaultLabelValue;
        /// <summary>
        /// Implicitni poznamka
        /// </summary>
        public string DefaultNote;
        /// <summary>
        /// Hodnota složce, kterou je třeba uložit
        /// </summary>
        public int EditSubject;
        /// <summary>
        /// Hodnota složce, kterou je třeba uložit
        /// </summary>
        public string EditText;

        /// <summary>
        /// Určuje, zda konec editace musí mít nenulový text
        /// </summary>
        public bool ValidateEmptyTextOnEnter;

        /// <summary>
        /// Určuje, zda se automaticky potvrzuje aktivní element
        /// </summary>
        public bool AutoConfirm;

        /// <summary>
        /// Barva poznamky
        /// </summary>
        public System.Drawing.Color NoteColor;
    }

    /// <summary>
    /// Identifikuje pravidlo naplnovani.
    /// </summary>
    public struct DataRecord
    {
        /// <summary>
        /// Titulek subjektu.
        /// </summary>
        public int Subjekt;            
        /// <summary>
        /// Onacte referenci
        /// </summary>
        public string Reference;
        /// <summary>
        /// Nazev
        /// </summary>
        public string Nazev;
    }

    /// <summary>
    /// Určuje, jak se management postará o editační políčka.
    /// </summary>
    public enum RichBoxControlMode
    {
        /// <summary>
        /// Nevkládá vůbec žádný objekt.
        /// </summary>
        No = 0,
        /// <summary>
        /// The values are distinct bits so they can be combined with bitwise OR; No (0) means that
        /// no control is inserted.
        /// </summary>
        Label = 1,
        TextBox = 2,
        CheckBox = 4,
        Note = 8
    }
    /// <summary>
    /// Class numbers of WMS subjects: the stored run parameters are class 1496, as in the other
    /// RUN calls of the client.
    /// </summary>
    public enum Subject_WMS { Parametry = 1496 }
    /// <summary>
    /// Managment documentu.
    /// </summary>
    public enum RichBoxEditMode
    {
        /// <summary>
        /// Normální editační režim.
        /// </summary>
        Normal = 0,
        /// <summary>
        /// Editační režim readonly.
        /// </summary>
        ReadOnly = 1,
        /// <summary>
        /// Potvrzující editační režim.
        /// </summary>
        Confirmed = 2,
        /// <summary>
        /// A bit flag like ReadOnly and Confirmed, so these modes can be combined with Normal (0)
        /// as the empty set.
        /// </summary>
        AutoConfirm = 4,
        MustBeType = Confirmed, CanBeOnlyDefaultOnEnterOutOfEditControl = AutoConfirm
    }

    /// <summary>
    /// Has no explicit values, so members take 0, 1, 2 in declaration order; reordering them
    /// changes any stored numbers.
    /// </summary>
    enum TypPresunu
    {
        /// <summary>
        /// Loading onto a cart.
        /// </summary>
        Nalozeni,
        /// <summary>
        /// Unloading from a cart.
        /// </summary>
        Vylozeni,
        /// <summary>
        /// A transfer that uses no cart.
        /// </summary>
        Presun_Bez_Voziku
    }
}

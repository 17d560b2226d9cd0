using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
	/// <summary>
	/// Values are the function numbers of the mobile functions. 22001–22038 are the standard
	/// functions and 221xx are the customer-specific ones. Changing a number breaks any data or
	/// client that stores it.
	/// </summary>
	public enum WMSFunkce
	{
		/// <summary>
		/// Dlouhý název / Short name
		/// </summary>
		None = 0,//AndroidWMS

		/// <summary>
		/// Příjem zboží
		/// </summary>
		PrijemZbozi = 22001,//Android 00_1_3.cwl

		/// <summary>
		/// Výdej zboží
		/// </summary>
		VydejZbozi = 22002,//Android 00_2_3.cwl

		/// <summary>
		/// Informace o zboží
		/// </summary>
		InfoZbozi = 22003,//Android 00_3_3.cwl

		/// <summary>
		/// Informace o pozici
		/// </summary>
		InfoPozice = 22004,//Android 00_4_3.cwl

		/// <summary>
		/// Rychlý přesun
		/// </summary>
		PresunRucni = 22005,//Android 00_5_3.cwl

		/// <summary>
		/// Řízený přesun
		/// </summary>
		PresunSvozikem = 22006,//Android 00_6_3.cwl

		/// <summary>
		/// Vytvoření předlohy pro řízený přesun
		/// </summary>
		PodkladProPresun = 22007,//Android 00_7_3.cwl

		/// <summary>
		/// Kontrola pozice
		/// </summary>
		KontrolaPozice = 22008,//Android 00_8_3.cwl

		/// <summary>
		/// Storno dokladu
		/// </summary>
		StornoDokladu = 22009,//Android 00_9_3.cwl

		/// <summary>
		/// Přesun dle plánu
		/// </summary>
		PresunPodlePlanu = 22010,//Android 00_10_3.cwl

		/// <summary>
		/// Vytvoření plánu zaskladnění
		/// </summary>
		VytvoreniPlanu = 22011,//Android 00_11_3.cwl

		/// <summary>
		/// Zahájení vychystání objednávky
		/// </summary>
		ZahajeniVychystani = 22012,//Android 00_12_3

		/// <summary>
		/// Zahájení vychystání z VV do PR
		/// </summary>
		ZahajeniKooperace = 22013,//Android 00_13_3

		/// <summary>
		/// Stav vychystání objednávky
		/// </summary>
		StavVychystani = 22014,//Android 00_14_3

		/// <summary>
		/// Kontrola zboží na pozici
		/// </summary>
		KontrolaZboziNaPozici = 22015,//Android 00_15_3

		/// <summary>
		/// Kontrola zboží
		/// </summary>
		KontrolaZbozi = 22016,//Android 00_16_3

		/// <summary>
		/// Inventura pozice na XLS
		/// </summary>
		InventuraPozice = 22017,//Android 00_17_3

		/// <summary>
		/// Inventura zboží pozice na RFID tag
		/// </summary>
		InventuraZboziPozice = 22018,//Android 00_18_3

		/// <summary>
		/// Generování vracenky
		/// </summary>
		GenerovaniVracenky = 22019,//Android 00_19_3

		/// <summary>
		/// Zápůjčka
		/// </summary>
		Zapujcka = 22020,//Android 00_20_3

		/// <summary>
		/// Informace o dokladu
		/// </summary>
		InfoDoklad = 22021,//Android 00_21_3

		/// <summary>
		/// Plán zaskladnění
		/// </summary>
		PlanZaskladneni = 22022,//Android 00_22_3

		/// <summary>
		/// Meziskladový přesun
		/// </summary>
		MeziskladovyPrevod = 22023,//Android 00_23_3

		/// <summary>
		/// Import vyrobních čísel a šarží
		/// </summary>
		ImportVCaSarzi = 22024,//Android 00_24_3

		/// <summary>
		/// Info o organizaci
		/// </summary>
		InfoSubjekt = 22025,//Android 00_25_3

		/// <summary>
		/// Obecná funkce
		/// </summary>
		ObecnaFunkce = 22026,//Android 00_26_3

		/// <summary>
		/// Vytvoření poptávky na zboží
		/// </summary>
		VytvoreniPoptavky = 22027,//Android 00_27_3

		/// <summary>
		/// Baleni vydejky
		/// </summary>
		BaleniVydejky = 22028,//Android 00_28_3

		/// <summary>
		/// Baleni vyssi urovne
		/// </summary>
		BaleniVyssiUrovne = 22029,//Android 00_29_3

        /// <summary>
        /// Vraceni zapujcky
        /// </summary>
        VraceniZapujcky = 22030,//Android 00_30_3

		/// <summary>
		/// PrevzetiUkolu
		/// </summary>
		PrevzetiUkolu = 22031,//Android 00_31_3

		/// <summary>
		/// BaleniZasilkyHlavickove
		/// </summary>
		BaleniZasilkyHlavickove = 22032,//Android 00_32_3

		/// <summary>
		/// Zobrazení WMS dokumentu dle zelezničního čísla
		/// </summary>
		InfoWmsDoklad = 22033,//Android 00_33_3

		/// <summary>
		/// NastaveniImplicitnihoUmisteni
		/// </summary>
		NastaveniImplicitnihoUmisteni = 22034,//Android 00_34_3

		/// <summary>
		/// ExpediceZasilek
		/// </summary>
		ExpediceZasilek = 22035,//Android 00_35_3

		/// <summary>
		/// VydejRezervace
		/// </summary>
		VydejRezervace = 22036,//Android 00_36_3

		/// <summary>
		/// UzavreniZasilky
		/// </summary>
		UzavreniZasilky = 22037,//Android 00_37_3

		/// <summary>
		/// Fotodokumentace
		/// </summary>
		Fotodokumentace = 22038,//Android 00_38_3

		// Further standard functions.
		ZpracovaniDokladu = 22039,
		InfoInventura = 22040,
		InfoRozpracovaneVydejVychystavani = 22041,
		RozpracovaneVydejVychystavani = 22042,
		RozpracovanePrechozi = 22043,

		#region Speciální funkce pro zákazníky 

		/// <summary>
        /// Zahájení vychystání
        /// </summary>
        PelnorixZahajeniVychystani = 22101,//Android 81_00_82.cwl

        /// <summary>
        /// Baleni
        /// </summary>
        PelnorixBaleni = 22102,//Android 81_01_82.cwl

        /// <summary>
        /// Uzavreni
        /// </summary>
        PelnorixUzavreniZasilky = 22103,//Android 81_02_82.cwl

        /// <summary>
        /// Baleni RMA
        /// </summary>
        PelnorixBaleniRMA = 22104,//Android 81_03_82.cwl

        /// <summary>
        /// Prevod vybusnin
        /// </summary>
        CytenixPrevodVybusnin = 22105,//Android 81_04_82.cwl

        /// <summary>
        /// Tvorba prijemky
        /// </summary>
        MtTvorbaPrijemky = 22106,//Android 81_05_82.cwl

        /// <summary>
        /// kontrola prijemky
        /// </summary>
        MtKontrolaPrijemky = 22107,//Android 81_06_82.cwl

        /// <summary>
        /// Baleni vydej
        /// </summary>
        MtBaleniVydej = 22109,//Android 81_08_82.cwl

        /// <summary>
        /// zaskladneni
        /// </summary>
        MtZaskladneni = 22108,//Android 81_07_82.cwl

        /// <summary>
        /// Kontrola vykresu
        /// </summary>
        MtKontrolaVykresu = 22110,//Android 81_09_82.cwl

        /// <summary>
        /// Vychystani kanbanu
        /// </summary>
        CytenixVychystaniKanbanu = 22111,//Android 81_10_82.cwl

        /// <summary>
        /// Baleni vyssi urovne
        /// </summary>
        CytenixBaleniVyssiUrovne = 22112,//Android 81_11_82.cwl

        /// <summary>
        /// Vydejka
        /// </summary>
        AutomobileVydejZbozi = 22113,//Android 81_12_82.cwl

        /// <summary>
        /// Kontrola rozpracovanych ctverecu
        /// </summary>
        DveVVKontrolaPolotovaru = 22114,//Android 81_13_82.cwl

        /// <summary>
        /// Vydej
        /// </summary>
        EvvaraVychystani = 22115,//Android 81_14_82.cwl

        /// <summary>
        /// Inventura
        /// </summary>
        APOInventura = 22116,//Android 81_15_82.cwl

        /// <summary>
        /// Kontrola pozice
        /// </summary>
        AutomobileKontrolaPozice = 22117,//Android 81_16_82.cwl

        /// <summary>
        /// Kontrola prijmu
        /// </summary>
        AutomobileKontrolaPrijmu = 22118,//Android 81_17_82.cwl

        /// <summary>
        /// Preskladneni
        /// </summary>
        EvvaraPreskladneni = 22119,//Android 81_18_82.cwl

        /// <summary>
        /// Prijem
        /// </summary>
        AutomobilePlanPrijmu = 22120,//Android 81_19_1_82.cwl a Android 81_19_82.cwl

        /// <summary>
        /// prebaleni palety
        /// </summary>
        IXVARIAPrebaleniPalety = 22121,//Android 81_21_82.cwl

        /// <summary>
        /// presun palety
        /// </summary>
        IXVARIAPresunPalety = 22122,//Android 81_22_82.cwl

        /// <summary>
        /// vnitrni obaly
        /// </summary>
        IXVARIAVnitrniObaly = 22123,//Android 81_23_82.cwl

        /// <summary>
        /// Zaskladneni
        /// </summary>
        ValbelorZaskladneni = 22124,//Android 81_24_82.cwl

        /// <summary>
        /// Vychystani
        /// </summary>
        ValbelorVychystani = 22125,//Android 81_25_82.cwl

        /// <summary>
        /// Inventura
        /// </summary>
        AutomobileInventura = 22126,//Android 81_26_82.cwl

        /// <summary>
        /// Baleni a uzavreni zasilky v jednom kroku
        /// </summary>
        PelnorixExpedice = 22127,//Android 81_27_82.cwl

        /// <summary>
        /// Priprava expedice
        /// </summary>
        IxrivoPripravaExpedice = 22128,//Android 81_28_82.cwl

        /// <summary>
        /// Evidence expedice
        /// </summary>
        IxrivoExpedice = 22129,//Android 81_29_82.cwl

        /// <summary>
        /// Vychystani receptury
        /// </summary>
        TorraDorVychystaniReceptury = 22130,//Android 81_30_82.cwl

        /// <summary>
        /// Vazeni scrapu
        /// </summary>
        TorraDorVazeniScrapu = 22131,//Android 81_31_82.cwl

        /// <summary>
        /// Evidence cinnosti pracovniku
        /// </summary>
        TorraDorEvidenceCinnosti = 22132,//Android 81_32_82.cwl

        /// <summary>
        /// Pracovni vykaz
        /// </summary>
        TorraDorPracovniVykaz = 22133,//Android 81_33_82.cwl

        /// <summary>
        /// Prijem HV
        /// </summary>
        TorraDorPrijemHV = 22134,//Android 81_34_82.cwl

        /// <summary>
        /// Uvolneni
        /// </summary>
        TorraDorUvolneniBaleni = 22135,//Android 81_35_82.cwl

        /// <summary>
        /// Prijem scrapu
        /// </summary>
        TorraDorPrijemScrapu = 22136,//Android 81_36_82.cwl

        /// <summary>
        /// Rozdeleni palety 
        /// </summary>
        IXVARIARozdeleniPalety = 22137,//Android 81_37_82.cwl

        /// <summary>
        /// Vyroba scrapu
        /// </summary>
        TorraDorVyrobaScrapu = 22138,//Android 81_38_82.cwl

        /// <summary>
        /// Vydej materialu
        /// </summary>
        TorraDorVydejMaterialu = 22139,//Android 81_39_82.cwl

        /// <summary>
        /// Prihlaseni VP
        /// </summary>
        TorraDorPrihlaseniVP = 22140,//Android 81_40_82.cwl

        /// <summary>
        /// ZapisMereni
        /// </summary>
        TorraDorZapisMereni = 22141,//Android 81_41_82.cwl

        // The same customer functions under the names other callers use.
        IntelekZahajeniVychystani = PelnorixZahajeniVychystani,
        IntelekBaleni = PelnorixBaleni,
        IntelekBaleniRMA = PelnorixBaleniRMA,
        IndetVychystaniKanbanu = CytenixVychystaniKanbanu,
        ElisVychystani = EvvaraVychystani,
        ZeppelinVychystani = ValbelorVychystani,
        AtekPripravaExpedice = IxrivoPripravaExpedice,
        AtekExpedice = IxrivoExpedice,

        // Further customer functions.
        MtPrijemZbozi = 22142,
        MtVydejZbozi = 22143,
        GORPrijem = 22144,
        IXVARIA_zmena_jakosti = 22145,
        IXVARIA_vychystani_vydejky = 22146,
        Vychystani = 22147,
        // Automatic picking.
        RpVychystaniAutomat = 22148,
        // Customer functions of 005.
        PVD_PrijPorKEt = 22149,
        PVD_PresunZboziNaPolici = 22150,
        PVD_PresunZboziZPolice = 22151,
        PVD_PrijZbKEt = 22152,
        PVD_ZbozExp = 22153,
        // Picking of an issue slip and of a transfer.
        VychystaniVydejky = 22017,
        VychystaniPresunka = 22018,

        #endregion
    }

    /// <summary>
    /// The values 0–5 select which unit of measure is meant. Stored or passed values depend on
    /// these exact numbers.
    /// </summary>
    public enum TypMerneJednotky
	{
		/// <summary>
		/// Základní měrná jednotka
		/// </summary>
		Zakladni = 0,

		/// <summary>
		/// Dodavatelská měrná jednotka
		/// </summary>
		Dodavatelska = 1,

		/// <summary>
		/// Odběratelská měrná jednotka
		/// </summary>
		Odberatelska = 2,

		/// <summary>
		/// Dokladová měrná jednotka
		/// </summary>
		Dokladova = 3,

		/// <summary>
		/// Inventurní měrná jednotka
		/// </summary>
		Inventurni = 4,

		/// <summary>
		/// Technologická měrná jednotka
		/// </summary>
		Technologicka = 5,

		// The same units under the names other forms use (as the client's list names them: Skladova, Nakupni, Podkladu).
		Skladova = Zakladni,
		Nakup = Dodavatelska,
		VstupniPodklad = Dokladova,
		VOL_PODKLAD = Dokladova,
		VOL_TAB = Zakladni,
		JednotkaOsoby = Zakladni,

		// The units permitted on the document, the unit read from the bar code.
		PripustneMj = 6,
		CwlBarcode = 7
	}
}

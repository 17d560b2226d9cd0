/*
 * Relation numbers shared by the service code. `GenSrvZakAkt` uses the Prijemka pair for class 210
 * and the VnitroSk pair for class 825, plus the Aktivita and Org links. `Globals` uses
 * PrijemkaPolAktivita to find the entry behind an activity.
 */
namespace Noris.Cyvelin.Honeywell
{
	/// <summary>
	/// Summary description for ServisRelations.
	/// </summary>
	public class ServisRelations
	{
        /// <summary>
        /// Document-to-order link; the source document sits on its left side.
        /// </summary>
        public const int PrijemkaZakazka = 10749;
        public const int VydejkaZakazka = 10750;

        public const int PrijemkaPolAktivita = 10746;
        public const int VydejkaPolAktivita = 10747;

        public const int VnitroSkZakazkaPrijem = 10802;
        public const int VnitroSkPolAktivitaPrijem = 10804;
        public const int VnitroSkPolAktivitaVydej = 10805;

        public const int AktivitaVarianta = 10808;
        public const int AktivitaVyrCis = 10780;
        public const int AktivitaSarze = 10744;
        public const int AktivitaKkzm = 10745;

        public const int OrgZpDoprOdb = 10707;
        public const int AktZpDoprOdb = 10796;

        public const int AktivitaExpozitura = 10799;

        public const int AktivitaKopieAktivity = 10755;
        public const int AktivitaKopieAktivityUsr = 10801;

        public const int PrijemkaPrevodkaPolAktivita = 10753;
        public const int VydejkaPrevodkaPolAktivita = 10754;
    }
}

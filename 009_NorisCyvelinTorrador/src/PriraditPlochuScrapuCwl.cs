/*
 * Assigns the scrap area chosen in the "plocha" parameter to the item of the single selected
 * record. It resolves the record's source, its warehouse and that warehouse's branch (through
 * _GetSklad), and also a supplier when the source tracks scrap areas per supplier. It refuses when
 * the item already holds an area in that branch. It also refuses unless the chosen area lies in
 * the same branch, is empty and holds no item. Only then does it write the item and supplier onto
 * the area. RelationFill uses the same branch lookup to limit the area picker to that branch.
 */
using System.Linq;


using Noris.LCS.Base;

using Noris.Srv;


namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Cowley pro přidělení plochy scrapu k položce.
    /// Spouští se nad právě jedním záznamem.
    /// Pokud má zdroj zaškrtnuto sledování ploch scrapu po dodavatelích, hledá se plocha scrapu i podle dodavatele.
    ///</summary>
    public class PriraditPlochuScrapuCwl : NrsCowley
    {
        /// <summary>
        /// Both PriraditPlochuScrapu and RelationFill read RecordNumbers[0], so exactly one
        /// selected record is required before anything else runs.
        /// </summary>
        protected override void Init(InitEventArgs e)
        {
            if (this.RecordNumbers.Count != 1)
                Message.Error("Funkci lze spouštět pouze nad právě jedním záznamem.");
        }

        public void PriraditPlochuScrapu()
        {
            // vstupní informace         
            int recordNumbers1ClassNumber = this.RecordNumbersClassNumber;
            int recordNumbers = this.RecordNumbers[0];
            // A source of 0 means the record has none, and processing stops with an error tied to
            // that record.
            int zdroj = SqlSelect.GetAttributeInt32(recordNumbers1ClassNumber, recordNumbers, "zdroj", Repo.Classes.AttributeTypes.Master);
            if (zdroj == 0) Message.ErrorWithContext(recordNumbers1ClassNumber, 0, recordNumbers, "K vybranému záznamu se nepodařilo dohledat zdroj.");

            // vstupní informace: sklad, expozitura
            int sklad = this._GetSklad(recordNumbers, out int expozitura);
            int? dodavatel = null;
            // The default "N" means a source without this flag is treated as not tracking
            // suppliers, so dodavatel stays null.
            if ("A" == SqlSelect.GetAttributeString(343, zdroj, "plochy_scrapu_po_dodavatelich", Repo.Classes.AttributeTypes.MasterUda, "N"))
            {
                // plochy scrapu se sledují po dodavatelích, dohledám dodavatele
                int zaznamDodavatele = recordNumbers;
                // A record of class 22351 is used directly. A record of any other class points to
                // one through uz_id1, and its default 0 skips the supplier lookup.
                if (recordNumbers1ClassNumber != 22351)
                    zaznamDodavatele = SqlSelect.GetAttributeInt32(recordNumbers1ClassNumber, recordNumbers, "uz_id1", Repo.Classes.AttributeTypes.Master, 0);
                if (zaznamDodavatele > 0) dodavatel = SqlSelect.GetAttribute<int?>(22351, zaznamDodavatele, "dodavatel", Repo.Classes.AttributeTypes.Master);
            }

            int plocha = this.Params.GetItemInt32(0, "plocha");
            // When no merged item is set, the default is the source itself, so the source number
            // becomes the item key.
            int sloucena_polozka = SqlSelect.GetAttributeInt32(343, zdroj, "sloucena_polozka", Repo.Classes.AttributeTypes.MasterUda, zdroj);

            // načtu si informaci o tom, zda je pro požadovanou položku již scrapová plocha přiřazena            
            string sql = "select top 1 cislo_subjektu from lcs.plocha_scrapu_22 where stav_zaplneni = 2 and expozitura = " + Format.ToSql(expozitura) + " and aktualni_polozka = " + Format.ToSql(sloucena_polozka);            
            if (dodavatel.HasValue)
                sql += " and dodavatel = " + Format.ToSql(dodavatel.Value);
            int scrapova_plocha = SqlSelect.GetInt32(sql, 0);

            // The query's default 0 means no area holds the item. Any other result stops here: one
            // message covers the chosen area and another names a different area.
            if (scrapova_plocha == plocha) Message.Error("Vybraná plocha scrapu je již přiřazena k této položce.");
            else if (scrapova_plocha != 0) Message.Error("Vybrana položka již má přiřazenou jinou plochu: %0", SqlSelect.GetReference(scrapova_plocha));

            // zkontroluji plochu scrapu
            sql = "select expozitura, stav_zaplneni, aktualni_polozka from lcs.plocha_scrapu_22 where cislo_subjektu = " + Format.ToSql(plocha);
            using (Datastore dstPlochaScrapu = SqlSelect.RetrieveDatastore(sql))
            {
                if (dstPlochaScrapu.RowCount() != 1)
                    Message.Error("Nepodařilo se načíst údaje o ploše s číslem subjektu '%0'.", plocha.ToString());

                int expoziturascrapu = dstPlochaScrapu.GetItemInt32(0, "expozitura", 0);
                if (expoziturascrapu != expozitura) Message.Error("Vybraná plocha scrapu leží jiném expozituře (%0) než vybraná položka (%1).", SqlSelect.GetName(expoziturascrapu), SqlSelect.GetName(expozitura));

                int stav_zaplneni = dstPlochaScrapu.GetItemInt32(0, "stav_zaplneni", 0);
                if (stav_zaplneni != 0) Message.Error("Vybraná plocha scrapu není prázdná.");

                int aktualni_polozka = dstPlochaScrapu.GetItemInt32(0, "aktualni_polozka", 0);
                if (aktualni_polozka != 0) Message.Error("Vybraná plocha scrapu je již použita pro jinou položku: %0.", SqlSelect.GetReference(aktualni_polozka));
            }

            // ok, všechno je v pořádku, přiřadím scrapovou plochu
            using (INrsInstance iScrapPlocha = NrsInstance.GetInstance(22647))
            {
                iScrapPlocha.Retrieve(plocha);
                iScrapPlocha.DataContainer.SetRelation(iScrapPlocha.Master, 0, "aktualni_polozka", sloucena_polozka);
                iScrapPlocha.DataContainer.SetRelation(iScrapPlocha.Master, 0, "dodavatel", dodavatel);
                iScrapPlocha.Update();
            }
        }

        protected override void CheckParams(CheckParamsEventArgs e)
        {
            // Only null is rejected here; whether the area exists and is usable is checked when
            // the function runs.
            if (this.Params.IsNull(0, "plocha"))
                Message.Error("Plocha scrapu musí být zadána.");
        }

        protected override void RelationFill(RelationFillEventArgs e)
        {
            int sklad;
            int expozitura;
            switch (e.RelationData.RelationColumnName)
            {
                case "plocha":
                    sklad = this._GetSklad(RecordNumbers[0], out expozitura);
                    // Limits the browse for "plocha" to areas in the selected record's branch, the
                    // same condition PriraditPlochuScrapu later enforces.
                    e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 24838, "lcs.plocha_scrapu_22.expozitura", "=", expozitura);
                    break;
            }
        }

        /// <summary>
        /// K záznamu načte sklad a způsobí chybu, pokud není definován
        /// </summary>
        /// <param name="recordNumber">Číslo subjektu záznamu</param>
        /// <param name="expozitura">Expozitura vybraného skladu</param>
        /// <returns>Číslo subjektu skladu</returns>
        private int _GetSklad(int recordNumber, out int expozitura)
        {
            int recordClassNumber = this.RecordNumbersClassNumber;

            int sklad = SqlSelect.GetAttributeInt32(recordClassNumber, recordNumber, "sklad", Repo.Classes.AttributeTypes.Master);
            // For class 22351 the warehouse comes from a stock breakdown row with positive
            // quantity for this record. The Master attribute value serves as the default when no
            // such row exists.
            if (recordClassNumber == 22351)
                sklad = SqlSelect.GetInt32("select sklad from lcs.stav_sk_rozpad where uz_id1 = " + Noris.Srv.Format.ToSql(recordNumber) + " and pocet_stav > 0", sklad);
            if (sklad == 0) Message.ErrorWithContext(recordClassNumber, 0, recordNumber, "K vybranému záznamu se nepodařilo dohledat sklad.");
            Int32Array vztahy = new Int32Array();
            // GetRecordsForRelation returns the number of related records. Exactly one is
            // required, so vztahy[0] below is that single branch.
            if (1 != SqlSelect.GetRecordsForRelation(107217, sklad, RelationSide.Master, ref vztahy))
                Message.ErrorWithContext(151, 0, sklad, "Sklad '%0' nemá přiřazenu právě jednu expozituru.", SqlSelect.GetReference(sklad));

            expozitura = vztahy[0];
            return sklad;
        }
    }
}

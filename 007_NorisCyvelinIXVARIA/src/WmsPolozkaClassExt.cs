/*
 * Adds IXVARIA rules to a WMS item: a batch-numbering hook, plus checks and adjustments made
 * before the item is saved. During a quality change, the series for a new batch is taken from the
 * series related through 102818 to the source warehouse item's document. Before save, a picking
 * item with a batch list is compared field by field with the single non-zero stock breakdown of
 * that batch. Then, by the WMS function's reference, a goods receipt rejects a batch already read
 * on the same document, a quality change forbids moving location and resolves the quality, and an
 * issue-note picking in state Z checks quantity and creates a linked new batch.
 */
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.WMS;
using Noris.Srv;
using System;
using System.Linq;

namespace Noris.Cyvelin.IXVARIA
{
    /// <summary>
    /// Rozšíření třídy Noris.Cyvelin.WMS.WmsPolozkaInst
    /// </summary>
    internal class WmsPolozkaClassExt : INrsClassExtender
    {
        private WeakReference<WmsPolozkaInst> _InstWeakReference;
        /// <summary>
        /// Null once the instance has been collected.
        /// </summary>
        private WmsPolozkaInst _Inst => _InstWeakReference.TryGetTarget(out WmsPolozkaInst target) ? target : null;

        public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
        {
            // Zápis reference na extendovanou instanci
            if (sender is WmsPolozkaInst inst)
            {
                // Set before subscribing, since the subscriptions go through _Inst.
                _InstWeakReference = new WeakReference<WmsPolozkaInst>(inst);
                _Inst.UpdateBeforeEvent += _Inst_UpdateBeforeEvent;
                _Inst.SarzeReferEvent += _Inst_SarzeReferEvent;
            }
        }
        /// <summary>Návrh šarže pro nezaložené šarže, které nepředvyplnilo LCS.</summary>
        /// <param name="sarzeRefer">Text pro očíslování</param>
        /// <param name="poradac">Navrhovaný řadič</param>
        private void _Inst_SarzeReferEvent(object sender, ref string sarzeRefer, ref int poradac)
        {
            // Only the quality change function proposes a series; for any other function the
            // proposed values pass through unchanged.
            WMSFunkce vFunkce = _Inst.KontextInfo.StdFunkce;
            switch(vFunkce)
            {
                case WMSFunkce.IXVARIA_zmena_jakosti:
                    // Řadič se převezme
                    int poradacPolozka = _Inst.Master.GetItemInt32(0, "podklad_polozka", 0 );
                    if(poradacPolozka > 0 )
                    {
                        Int32Array poradace = null;
                        // Goes from the source warehouse item to its document, then to the
                        // document's series, then to the series related to it through relation
                        // 102818.
                        string sqlPoradac = $@"select vs.cislo_vztaz_subjektu 
from lcs.vztahysubjektu vs 
join lcs.subjekty s on s.cislo_poradace = vs.cislo_subjektu 
join lcs.sk_polozka p on p.cislo_subjektu = s.cislo_subjektu
where vs.cislo_vztahu = 102818 
and p.cislo_objektu = {Format.ToSql(poradacPolozka)}";
                        // The series is replaced only when exactly one related series is found.
                        if ( 1 == SqlSelect.GetInt32Array( sqlPoradac, ref poradace ) )
                            poradac = poradace[0];
                    }
                    break;
            }
        }

        private void _Inst_UpdateBeforeEvent(object sender, UpdateEventArgs e)
        {
            WMSFunkce vFunkce = _Inst.KontextInfo.StdFunkce;
            switch (vFunkce)
            {
                case WMSFunkce.Vychystani:
                    // Only picking items with a batch list are checked.
                    int seznamSarzi = _Inst.Master.GetItemInt32(0, "vyrobni_sarze_rel", 0);
                    if(seznamSarzi > 0)
                    {
                        // Only breakdown rows with a positive stock count are loaded, so an empty
                        // stock position does not count as a place where the batch lies.
                        string sqlRozpad = $@"SELECT rozpad.cislo_nonsubjektu, rozpad.sklad, rozpad.pocet_stav, rozpad.varianta_zbozi, rozpad.umisteni, rozpad.uz_id1, rozpad.uz_id2, rozpad.jakost, rozpad.obchodni_pripad
FROM lcs.stav_sk_rozpad rozpad
WHERE rozpad.pocet_stav > 0 and rozpad.sarze = {Format.ToSql(seznamSarzi)}";
                        Datastore dsRozpad = VD.VD.SqlSelect_CreateDatastore(sqlRozpad);
                        int rowCountStavy = dsRozpad.Retrieve(dsRozpad);
                        // The batch must sit in exactly one non-zero breakdown. No rows and
                        // several rows each raise their own error, and the field checks are
                        // skipped.
                        if(rowCountStavy == 0)
                            Message.ErrorWithContext(0, 0, seznamSarzi, "Zadaná šarže '%0' není stavem.", SqlSelect.GetReference(seznamSarzi), rowCountStavy.ToString());
                        else if(rowCountStavy > 1)
                            Message.ErrorWithContext(0, 0, seznamSarzi, "Šarže '%0' se nachází na více (%1) nenulových rozpadech stavu skladu.", SqlSelect.GetReference(seznamSarzi), rowCountStavy.ToString());
                        else
                        {
                            if(_Inst.Master.GetItemInt32(0, "sklad") != dsRozpad.GetItemInt32(0, "sklad"))
                                Message.ErrorWithContext(0, 0, seznamSarzi, "Šarže '%0' se nachází na jiném (%1) než je akuální (%2) sklad.", SqlSelect.GetReference(seznamSarzi), SqlSelect.GetReference(dsRozpad.GetItemInt32(0, "sklad")), SqlSelect.GetReference(_Inst.Master.GetItemInt32(0, "sklad")));
                            // Each field is checked on its own, so every mismatch is reported and
                            // not just the first. Missing values read as 0 or an empty string on
                            // both sides, so two missing values match.
                            if(_Inst.Master.GetItemInt32(0, "obchodni_pripad", 0) != dsRozpad.GetItemInt32(0, "obchodni_pripad", 0))
                                Message.Error("Zadaná zakázka se liší od zakázky na rozpadu (%0).", SqlSelect.GetReference(dsRozpad.GetItemInt32(0, "obchodni_pripad")));
                            if(_Inst.Master.GetItemInt32(0, "varianta_zbozi", 0) != dsRozpad.GetItemInt32(0, "varianta_zbozi", 0))
                                Message.Error("Zadaná varianta se liší od varianty na rozpadu (%0).", SqlSelect.GetReference(dsRozpad.GetItemInt32(0, "varianta_zbozi")));
                            // The item's source location umisteni_1 is what must match the
                            // breakdown's location.
                            if(_Inst.Master.GetItemInt32(0, "umisteni_1", 0) != dsRozpad.GetItemInt32(0, "umisteni", 0))
                                Message.Error("Zadaná šarže se nachází na jiném umístění (%0).", SqlSelect.GetReference(dsRozpad.GetItemInt32(0, "umisteni")));
                            if(_Inst.Master.GetItemInt32(0, "jakost", 0) != dsRozpad.GetItemInt32(0, "jakost", 0))
                                Message.Error("Zadaná jakost se liší od jakosti na rozpadu (%0).", SqlSelect.GetReference(dsRozpad.GetItemInt32(0, "jakost")));
                            if(_Inst.Master.GetItemInt32(0, "uz_id1", 0) != dsRozpad.GetItemInt32(0, "uz_id1", 0))
                                Message.Error("Zadaný Už. Id. 1 se liší od Už. Id. 1 na rozpadu (%0).", SqlSelect.GetReference(dsRozpad.GetItemInt32(0, "uz_id1")));
                            if(_Inst.Master.GetItemString(0, "uz_id2", "") != dsRozpad.GetItemString(0, "uz_id2", ""))
                                Message.Error("Zadaný Už. Id. 2 se liší od Už. Id. 2 na rozpadu (%0).", dsRozpad.GetItemString(0, "uz_id2", ""));
                            // The whole quantity must match, so 5 picked from a breakdown holding
                            // 8 is rejected; a batch can only be picked in full.
                            decimal mnozstviNaRozpadu = dsRozpad.GetItemDecimal(0, "pocet_stav");
                            if (_Inst.Master.GetItemDecimal(0, "pocet") != mnozstviNaRozpadu)
                                Message.Error("Zadaný počet se liší od počtu na rozpadu (%0).", mnozstviNaRozpadu.ToString());
                        }
                    }
                    break;
            }

            // This second switch on the function's reference runs independently of the
            // standard-function switch above, so both can apply to the same item.
            switch(SqlSelect.GetReference(_Inst.KontextInfo.WmsFunkce))
            {
                case "IXVARIA_prijem_zbozi":
                    string vyrobniSarze = _Inst.Master.GetItemString(0, "vyrobni_sarze");
                    // Any other item of the same WMS document with the same batch text blocks the
                    // save. The item itself is excluded by its record number, so saving it again
                    // does not trigger the check.
                    string sqlKontrola = "select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where vyrobni_sarze = " + Format.ToSql(vyrobniSarze) + " and wms_doklad = " + Format.ToSql(_Inst.KontextInfo.WmsDoklad) + " and cislo_nonsubjektu <> " + Format.ToSql(_Inst.RecordNumber);
                    if (SqlSelect.GetInt32(sqlKontrola, 0) > 0)
                        Message.Error("Šarže '%0' již byla jednou načtena.", vyrobniSarze);
                    break;
                case "IXVARIA_zmena_jakosti":
                    // Source and target locations must be equal.
                    if ( _Inst.Master.GetItemInt32(0, "umisteni_1", 0 ) != _Inst.Master.GetItemInt32( 0, "umisteni_2", 0 ))
                        Message.Error("V rámci změny jakosti není možné měnit umístění.");
                    StringArray jakosti = null;
                    string identJakost = _Inst.Master.GetItemString(0, "string_1");
                    // Prefix search over qualities; the typed identifier must resolve to exactly
                    // one quality.
                    string sqlJakost = "select reference_subjektu from lcs.norma where reference_subjektu like " + Format.ToSql($"{identJakost}%");
                    if(1 != SqlSelect.GetStringArray(sqlJakost, ref jakosti))
                        Message.Error("Nepodařilo se jednoznačně dohledat jakost dle identifikátoru '%0'.", identJakost);
                    else
                        _Inst.Master.SetItem(0, "string_1",  jakosti[0]);
                    break;
                case "IXVARIA_vychystani_vydejky":
                    // The checks run only for items in state Z, in either letter case because of
                    // ToUpper.
                    if(_Inst.Master.GetItemString(0, "stav", string.Empty).ToUpper() == "Z")
                    {
                        int sklKniha = _Inst.Master.GetItemInt32(0, "podklad_polozka");
                        // podklad_polozka is matched as the warehouse item's cislo_objektu. When
                        // no item is found the count reads as 0, which then has to equal the
                        // entered quantity.
                        string sqlPocet = "select pocet_jednotka from lcs.sk_polozka where cislo_objektu = " + Format.ToSql(sklKniha);
                        decimal pocet = SqlSelect.GetDecimal(sqlPocet, decimal.Zero);
                        if (pocet != _Inst.Master.GetItemDecimal(0, "pocet_jednotka", decimal.Zero))
                            Message.Error("Zadané množství neodpovídá množství (%0) na položce výdejky.", pocet.ToString("0.0#####"));
                        string reference = _Inst.Master.GetItemString(0, "string_1");
                        int seznamSarzi = _Inst.Master.GetItemInt32(0, "vyrobni_sarze_rel", 0);
                        // A new batch is made only when a batch name is entered and an original
                        // batch list is set.
                        if (!string.IsNullOrEmpty(reference) && seznamSarzi > 0)
                        {
                            // No batch of type S with the entered name may exist yet.
                            sqlPocet = $"select top 1 cislo_subjektu from lcs.vyrobni_cislo vc where typ = 'S' and vc.reference_subjektu = {Format.ToSql(reference)}";
                            if (SqlSelect.GetInt32(sqlPocet, 0) > 0)
                                Message.Error("Šarže '%0' již v systému existuje.", reference);
                            // The new batch is placed in the same folder as the original.
                            int folder = SqlSelect.GetFolderNumber(seznamSarzi);
                            int seznamSarziWms = Globals.GetSerialNumber(reference, _Inst.KontextInfo.Zdroj, folder, "S", true, out bool neniPvekratVytvorena);
                            // The item is switched to the new batch and the original is linked to
                            // it through relation 100402. A DownUp lookup on that relation leads
                            // from the new batch back to the original.
                            _Inst.DataContainer.SetRelation(_Inst.Master, 0, "vyrobni_sarze_rel", seznamSarziWms);
                            SqlSelect.AddDynamicRelation(seznamSarzi, seznamSarziWms, 100402, RelationSide.UpDown);
                            //set sarze at incoming document
                            SqlSelect.SetAttribute(211, this._Inst.KontextInfo.WmsPodklad, sklKniha, "vyrobni_cislo", seznamSarziWms);
                        }
                    }
                    break;
            }
        }
    }
}

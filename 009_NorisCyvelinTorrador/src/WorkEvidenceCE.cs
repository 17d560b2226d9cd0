using Noris.Srv;
using System;
using System.Linq;
using Noris.Repo;
using Noris.Cyvelin.Srv.Extensions;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Připojení rozšíření pro třídu Pracovní vykázání
    /// </summary>
    public class WorkEvidenceCE : INrsClassExtender
    {
        /// <summary>
        /// Udržuje odkaz na Instance
        /// </summary>
        private WeakReference<NrsInstance> _InstWeakReference;

        /// <summary>
        /// Získává objekt Instance
        /// </summary>
        private NrsInstance Inst
        {
            get
            {
                NrsInstance mainDs;
                return _InstWeakReference.TryGetTarget(out mainDs) ? mainDs : null;
            }
        }

        /// <summary>
        /// Použito pro registraci událostí
        /// </summary>
        /// <param name="sender">Odesílatel</param>
        /// <param name="e">Argument</param>
        public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
        {
            var inst = sender as NrsInstance;
            if (inst is null)
                return;

            _InstWeakReference = new WeakReference<NrsInstance>(inst);
            Inst.UpdateBeforeEvent += UpdateBeforeEvent;
        }

        /// <summary>
        /// Událost UpdateBeforeEvent
        /// </summary>
        /// <param name="sender">Odesílatel</param>
        /// <param name="e">Argument události</param>
        private void UpdateBeforeEvent(object sender, UpdateEventArgs e)
        {
            SetDatumDochazka();
        }

        private void SetDatumDochazka()
        {
            // Runs only when a start time exists and the attendance date is still empty, so each
            // record is shifted at most once.
            if (Inst.Master.IsNull(0, "date_from") || !Inst.Master.IsNull(0, Inst.GetUdaMasterPrefix() + "datum_dochazka"))
                return;

            var dateFrom = Inst.Master.GetItem<DateTime>(0, "date_from");
            // The attendance date starts from the original start and may then be moved to the
            // shifted day; date_from keeps the real start.
            Inst.Master.SetItem(0, Inst.GetUdaMasterPrefix() + "datum_dochazka", dateFrom);

            DateTime? datumDochazka = null;

            int worker = Inst.Master.GetRelation(0, "worker");
            var karta = worker.ToDbParameter("KartaZamVyroba");

            string sql = $@"
                SELECT
	                karta_zam.pracovni_misto
                FROM lcs.karta_zam_vyroba karta_zam_vyroba
	                JOIN lcs.karta_zam karta_zam ON karta_zam.cislo_subjektu = karta_zam_vyroba.karta_zamestnance
                WHERE karta_zam_vyroba.cislo_subjektu = {karta}";

            // An empty result reads as null, and the worker is then handled by the 22:00 rule.
            int? pracovniMisto = SqlSelect.GetValue<int?>(sql, karta);

            // Workers at these two workplaces follow the early-morning rule instead of the
            // late-evening one.
            int[] praceSMinusem = new int[] { Globals.Records.JobPosition.ObsluhaRegranulacnichLinek, Globals.Records.JobPosition.ManipulantSkladuBohuslavice };

            if (!pracovniMisto.HasValue || !praceSMinusem.Contains(pracovniMisto.Value))
            {
                // v 22 hodin ukoncovana prace posunovat na dalsi den
                if (dateFrom.Hour >= 22)
                {
                    // Example: a start at 22:30 on day D becomes day D+1 at 00:00, so the time of
                    // day is dropped.
                    datumDochazka = dateFrom.Date.AddDays(1);
                }
            }
            else if (pracovniMisto.HasValue && praceSMinusem.Contains(pracovniMisto.Value))
            {
                // v 6 hodin pocinana prace skladnika skladu dvere posunovat na predesly den
                if (dateFrom.Hour < 6)
                {
                    // Example: a start at 05:10 on day D becomes day D-1 at 00:00.
                    datumDochazka = dateFrom.Date.AddDays(-1);
                }
            }

            if (datumDochazka.HasValue)
            {
                // Written through DataContainer, unlike the first write above, so the change
                // raises the usual item-change handling.
                Inst.DataContainer.SetItem(Inst.Master, 0, Inst.GetUdaMasterPrefix() + "datum_dochazka", datumDochazka);
            }
        }

        #region Statické třídy pro rozhraní atributů

        /// <summary>
        /// UDA rozhraní atributů 
        /// </summary>
        public class Attributes
        {
            /// <summary>
            /// UDA rozhraní atributů atributů
            /// </summary>
            public class UDA
            {
                /// <summary>
                /// Datum směny
                /// </summary>
                public const string DatumDochazka = "datum_dochazka";
                public const string CisloSmeny = "cislo_smeny";
                public const string VypocetBonusu = "vypocet_bonusu";
            }
        }
        #endregion
    }
}

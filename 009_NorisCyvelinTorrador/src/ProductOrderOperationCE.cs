/*
 * Keeps an order's production planning record in line with its operations. After an existing
 * operation is saved with a changed workplace, the handler recomputes the order's first plannable
 * workplace, using the same query as ProductOrderCE.CreatePlanovaniVyroby. If the order has a
 * planning record at a different workplace, the record is moved there, its position and
 * confirmation are cleared, and it is saved without renumbering. The position it held at the old
 * workplace is then passed to PrepocetPoradiVyrazeni.
 */
using Noris.Repo;
using Noris.Srv;
using System;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>   
    /// Připojení rozšíření pro třídu Operace výrobního příkazu
    /// </summary>    
    public class ProductOrderOperationCE : INrsClassExtender
    {
        /// <summary>
        /// WeakReference NrsInstance
        /// </summary>
        private WeakReference<NrsInstance> _InstWeakReference;

        /// <summary>
        /// Získání objektu NrsInstance
        /// </summary>
        private NrsInstance Inst
        {
            // Returns null once the operation instance has been garbage-collected.
            get
            {
                NrsInstance mainDs;
                return _InstWeakReference.TryGetTarget(out mainDs) ? mainDs : null;
            }
        }

        /// <summary>
        /// Serveer extender metoda na registraci povinných událostí
        /// </summary>
        /// <param name="sender">Odesílatel</param>
        /// <param name="e">Argumenty události</param>
        public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
        {
            var inst = sender as NrsInstance;
            if (inst is null)
                return;

            // Stored before subscribing, since the subscription goes through Inst.
            _InstWeakReference = new WeakReference<NrsInstance>(inst);
            Inst.UpdateAfterEvent += UpdateAfterEvent;
        }

        /// <summary>
        /// Událost instance - UpdateAfter připravená pro testování
        /// </summary>
        /// <param name="sender">Odesílatel</param>
        /// <param name="e">Argumenty události</param>
        private void UpdateAfterEvent(object sender, UpdateEventArgs e)
        {
            if (IsWorkplaceChanged())
            {
                HandleUpdateWorkplace();
            }
        }

        /// <summary>
        /// True only when an existing operation is saved with changes and its workplace column was
        /// modified.
        /// </summary>
        private bool IsWorkplaceChanged()
        {
            return Inst.OpenFor == OpenForType.Update && Inst.HasChanges && Inst.Master.IsModified(0, "workplace");
        }

        private void HandleUpdateWorkplace()
        {
            // The operation's production order, whose planning record is looked up below.
            int cisloVyrobnihoPrikazu = Inst.Master.GetRelation(0, "product_order");

            var vyrobniPrikaz = cisloVyrobnihoPrikazu.ToDbParameter("VyrobniPrikaz");

            var sql = $@"
                SELECT
                    {"cislo_nonsubjektu"},
                    {"poradi_plan"},
                    {"potvrzeni_plan"},
                    {"pracoviste"}
                FROM {Classes.GetInfo(PlanovaniVyrobyInst.CisloTridy).MasterTable}
                WHERE {"vyrobni_prikaz"} = {vyrobniPrikaz}";

            System.Data.DataRow row = SqlSelect.RetrieveDataRow(sql, vyrobniPrikaz);
            // An order without a planning record is left alone; no record is created here.
            if (row is null)
                return;

            sql = $@"
                SELECT TOP 1
	                product_order_operation.workplace
                FROM lcs.product_order_operation product_order_operation
	                JOIN lcs.standard_mfr_operations standard_mfr_operations ON standard_mfr_operations.cislo_subjektu = product_order_operation.standard_mfr_operation
                WHERE product_order_operation.product_order = {vyrobniPrikaz}
	                AND standard_mfr_operations.operation_planning = 'A'
                ORDER BY product_order_operation.line ASC";

            var planovatelnePracoviste = SqlSelect.GetValue<int>(sql, 0, vyrobniPrikaz);
            // With no plannable operation, GetValue gives 0 and the planning record stays as it
            // is.
            if (!(planovatelnePracoviste > 0))
                return;

            int pracoviste = Datastore.GetRelation(row, "pracoviste");
            // For example, a record planned at workplace 5 whose first plannable operation is
            // still at 5 needs no change; if that operation is now at 7, the record moves to 7.
            if (planovatelnePracoviste == pracoviste)
                return;

            int cisloNonsubjektu = Datastore.GetRelation(row, "cislo_nonsubjektu");
            // Read from the row fetched before the update, because the save below resets
            // potvrzeni_plan to N.
            bool bylPotvrzen = Datastore.GetItem<string>(row, "potvrzeni_plan") == "A";

            using (var planovaniVyrobyInst = NrsInstance.GetInstance(PlanovaniVyrobyInst.CisloTridy))
            {
                // Loads the existing planning record by its number instead of creating a new one.
                planovaniVyrobyInst.Retrieve(cisloNonsubjektu);
                planovaniVyrobyInst.DataContainer.SetItem(planovaniVyrobyInst.Master, 0, "poradi_plan", null);
                // The confirmation date and confirming user are cleared along with the position,
                // so the moved record is unplanned and unconfirmed at its new workplace.
                planovaniVyrobyInst.DataContainer.SetItem(planovaniVyrobyInst.Master, 0, "potvrzeni_plan", "N");
                planovaniVyrobyInst.DataContainer.SetItem(planovaniVyrobyInst.Master, 0, "datum_potvrzeni_plan", null);
                planovaniVyrobyInst.DataContainer.SetRelation(planovaniVyrobyInst.Master, 0, "potvrdil_plan", null);
                planovaniVyrobyInst.DataContainer.SetRelation(planovaniVyrobyInst.Master, 0, "pracoviste", planovatelnePracoviste);
                // The save does not renumber the new workplace's plans; the old workplace is
                // renumbered below.
                KeyValueList updateArgs = new KeyValueList(true);
                updateArgs.Add(PlanovaniVyrobyInst.UserDataKeys.UpdatePoradi, false);
                planovaniVyrobyInst.Update(updateArgs);

                int? poradiPlan = Datastore.GetItem<int?>(row, "poradi_plan");
                if (bylPotvrzen)
                {
                    Message.Warning("Plánování výroby pro výrobní příkaz '%0' již bylo potvrzeno, výrobní příkaz byl vyřazen z plánu.", SqlSelect.GetReference(cisloVyrobnihoPrikazu));
                }
                // The old position, read from the row fetched before the update, is recalculated
                // against the old workplace, which the order has left.
                PlanovaniVyrobyInst.PrepocetPoradiVyrazeni(pracoviste, poradiPlan);
            }
        }
    }
}

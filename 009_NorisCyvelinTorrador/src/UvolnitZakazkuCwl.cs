/*
 * Releases each selected record, which the messages call an order. For each one it generates a new
 * record through instance 1188, adds one operation to it, runs PORelease on it and then sets
 * stav_zakazky to "A". Each selected record gets its own transaction. An NrsException on one
 * record ends only that transaction and, unless the transaction is nested, the loop goes on with
 * the next record.
 */
using Noris.Srv;
using Noris.LCS.Base;
using Noris.LCS.Helios;
using static Noris.Repo.Classes;
using Noris.Cyvelin.Srv;
using System;

namespace Noris.Cyvelin.Torrador
{
    public class UvolnitZakazkuCwl : Noris.Srv.NrsCowley // Standardni trida je Noris.Srv.NrsCowley
    {
        /// <summary>
        /// At least one record is required; UvolnitZakazku processes each record independently.
        /// </summary>
        protected override void Init(NrsCowley.InitEventArgs e)
        {
            // Pokud se pokousime udelat neco nad zaznamem, zkontrolujeme, zda je zaznam zvolen
            if (RecordNumbers.Count < 1)
            {
                Message.Error("Funkce musí být spuštěna nad alespoň jedním záznamem.");
            }
        }

        public void UvolnitZakazku()
        {
            for (int i = 0; i < RecordNumbers.Count; i++)
            {
                try
                {
                    DbTransaction.Current.Begin();

                    using (INrsInstance instZ = NrsInstance.GetInstance(22659))
                    {
                        instZ.Retrieve(RecordNumbers[i]);

                        // The generated records are created before the status change, so
                        // stav_zakazky becomes "A" only after _GenerujVyrobniPrikaz returns
                        // without an exception.
                        _GenerujVyrobniPrikaz(instZ);

                        instZ.DataContainer.SetItem(instZ.Master, 0, "stav_zakazky", "A");
                        instZ.Update();

                        Message.InfoWithContext(22659, 0, RecordNumbers[i], "Zakázka '%0' byla uvolněna.", SqlSelect.GetReference(RecordNumbers[i]));
                    }

                    DbTransaction.Current.SetComplete();
                }
                catch (NrsException)
                {
                    if (DbTransaction.Current.IsNested)
                        throw;
                }
                finally
                {
                    DbTransaction.Current.End();
                }
            }
        }

        /// <summary>
        /// Reads stock, supplier and standard operation from the record, and the card and folder
        /// from the configuration relations karta_fiktivniho_polotovaru and
        /// poradac_vyrobnich_prikazu. The department is the utvar attribute of the stock record in
        /// class 151.
        /// </summary>
        private void _GenerujVyrobniPrikaz(INrsInstance inst)
        {
            int zkCis = inst.RecordNumber;
            int sklad = inst.Master.GetItemInt32(0, "sklad");
            int dodavatel = inst.Master.GetItemInt32(0, "dodavatel");
            int stdOp = inst.Master.GetItemInt32(0, "standardni_operace");
            int fh = inst.Configuration.GetRelation("karta_fiktivniho_polotovaru");
            int poradac = inst.Configuration.GetRelation("poradac_vyrobnich_prikazu");
            int novyVyrMfrDepartment = SqlSelect.GetAttributeInt32(151, sklad, "utvar", Noris.Repo.Classes.AttributeTypes.Attribute, 0);

            using (INrsInstance inst2 = NrsInstance.GetInstance(1188, poradac))
            {
                inst2.Reset();
                // The name joins today's date formatted as yyyyMMdd, a space and the supplier's
                // name.
                inst2.Name = Noris.LCS.Base.Globals.GetDate().ToString("yyyyMMdd") + " " + SqlSelect.GetName(dodavatel);
                DateTime datumStart = Noris.LCS.Base.Globals.GetDate().Date;
                inst2.DataContainer.SetItem(inst2.Master, 0, "date_start_plan", datumStart);
                // The plan covers one day: from today at 00:00 to one day later minus one minute,
                // which is 23:59 of the same day.
                inst2.DataContainer.SetItem(inst2.Master, 0, "date_end_plan", datumStart.AddDays(1).AddMinutes(-1));
                inst2.DataContainer.SetItem(inst2.Master, 0, "qty", 1);
                inst2.DataContainer.SetRelation(inst2.Master, 0, "source", fh);
                inst2.DataContainer.SetRelation(inst2.Master, 0, "order_relation", zkCis);
                inst2.DataContainer.SetRelation(inst2.Master, 0, "stock", sklad);
                inst2.DataContainer.SetRelation(inst2.Master, 0, "department", novyVyrMfrDepartment);
                // Update must come first, because the new record number is needed for the
                // operation's product_order relation and for PORelease.
                inst2.Update();
                var novy = inst2.RecordNumber;

                // Creates a single operation from the record's standard operation in the first
                // folder of class 1190.
                using (var instOp = NrsInstance.GetInstance(1190, Repo.Classes.GetClassFirstFolder(1190)))
                {
                    instOp.Reset();
                    instOp.DataContainer.SetRelation(instOp.Master, 0, "product_order", novy);
                    instOp.DataContainer.SetRelation(instOp.Master, 0, "standard_mfr_operation", stdOp);
                    instOp.Update();
                }

                // PORelease runs as a child function on the new record, with its parameters marked
                // as accepted, once its operation exists.
                using (var cwl = Noris.Srv.NrsCowley.GetCowley(1188, "PORelease", Repo.Classes.GetClassFirstFolder(1188), true))
                {
                    cwl.Initialize(novy, this);
                    cwl.ParamsOK = true;
                    cwl.Run();
                }
            }
        }
    }
}

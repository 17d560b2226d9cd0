/*
 * Builds price-list documents whose entries are the goods cards matched by reference prefix.
 * generuj_cenik clears the items of existing selected documents and regenerates them.
 * generuj_cenik_org creates one new class 214 document in folder 22078 per selected organization,
 * with the price type, relations, name and dates taken from the params, and saves it before
 * generating entries. Both paths end in generuj_cenik_single, which adds one entry per goods card
 * with a count of 1 and the card's unit. It then recalculates and saves the document.
 */
using System;
using System.Data;
using Noris.Srv;
using static Noris.Srv.IOTunnel;
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.VD;
using Noris.LCS.Base;
using Noris.LCS.Warehouse;
using Noris.LCS.PrimaryVATDocument;
using Renci.SshNet;

namespace Noris.Cyvelin.Honeywell {
    public class GenerujCenikCwl : NrsCowley {
        protected override void Init(InitEventArgs e) {
            // At least one record must be selected, because each mode iterates the selection.
            if (this.RecordNumbers.Count == 0) Message.Error("GatHoney000001");
            this.Progress.Init(0, this.RecordNumbers.Length);
        }

        public void generuj_cenik() {
            NrsInstance inst = (NrsInstance)NrsInstance.GetInstance(this.ClassNumber, this.FolderNumber);
            int num;
            foreach (int recNum in this.RecordNumbers) {
                // Existing items are deleted before Retrieve, so the instance loads without
                // entries and gets only the regenerated ones.
                num = SqlSelect.GetInt32("select count(*) from lcs.sk_polozka where cislo_subjektu=" + Format.ToSql(recNum));
                if (num > 0) SqlSelect.ExecuteNonQuery("DELETE lcs.sk_polozka WHERE cislo_subjektu=" + Format.ToSql(recNum));
                inst.Retrieve(recNum);
                this.generuj_cenik_single(inst);
            }
        }

        public void generuj_cenik_org() {
            NrsInstance inst = (NrsInstance)NrsInstance.GetInstance(214, 22078);
            foreach (int recNum in this.RecordNumbers) {
                Int32Array ds;
                // The price type comes from relation 6357, or from relation 2112 when there is
                // none. None at all raises GatHoney000077; more than one raises a warning, and the
                // first is used.
                int num = SqlSelect.GetRecordsForRelation(6357, recNum, RelationSide.Master, out ds);
                if (num <= 0) num = SqlSelect.GetRecordsForRelation(2112, recNum, RelationSide.Master, out ds);
                if (num <= 0) Message.Error("GatHoney000077", 0, 0, recNum);
                else if (num > 1) Message.Warning("GatHoney000078", 0, 0, recNum);
                long typCeny = ds[0];
                inst.Reset();
                inst.Master.SetItem<int>(0, "organizace", recNum);
                inst.Master.SetItem<long>(0, "typ_ceny", typCeny);
                // The cenik_skupina relation 22277 is the one generuj_cenik_single reads to find
                // the reference prefix. The SQL query there uses the saved record number, so
                // Update must run before generating entries.
                inst.MasterRelations.AddRelation(22277, this.Params.GetItemInt32(0, "cenik_skupina"), RelationSide.Slave);
                int? actNum = this.Params.GetItemInt32(0, "aktuality", 0);
                // The aktuality relation is added only for a positive value.
                if (actNum > 0) inst.MasterRelations.AddRelation(22368, (int)actNum, RelationSide.Slave);
                inst.Name = this.Params.GetItemString(0, "externi_nazev");
                DateTime? datCen = this.Params.GetItem<DateTime?>(0, "datum_ceny");
                // Each date is copied only when its parameter is set, so an unset parameter keeps
                // the instance's value after Reset.
                if (datCen != null) inst.Master.SetItem<DateTime?>(0, "datum_ceny", datCen);
                DateTime? datCenDo = this.Params.GetItem<DateTime?>(0, "datum_plan");
                if (datCenDo != null) inst.Master.SetItem<DateTime?>(0, "datum_plan", datCenDo);
                DateTime? datCenOd = this.Params.GetItem<DateTime?>(0, "datum_plan_do");
                if (datCenOd != null) inst.Master.SetItem<DateTime?>(0, "datum_plan_do", datCenOd);
                inst.Update();
                this.generuj_cenik_single(inst);
                this.ResultSet.Add(inst.RecordNumber);
            }
        }

        private void generuj_cenik_single(NrsInstance inst) {
            // Distinct goods cards are selected where the subject related by 22243 has a reference
            // starting with the reference of the subject linked to the document by 22277. For
            // example, prefix "AB" matches "AB" and "AB12"; any % or _ in the prefix acts as a
            // LIKE wildcard.
            string ssql =
                " select distinct kks.cislo_subjektu, kks.merna_jednotka from lcs.kmenova_karta_skladu kks" +
                " join lcs.sk_hlavicka sk on sk.cislo_subjektu =" + Format.ToSql(inst.RecordNumber) +
                " join lcs.vztahysubjektu vs1 on vs1.cislo_subjektu=sk.cislo_subjektu and vs1.cislo_vztahu=22277" +
                " join lcs.subjekty s1 on s1.cislo_subjektu=vs1.cislo_vztaz_subjektu" +
                " join lcs.vztahysubjektu vs2 on vs2.cislo_subjektu = kks.cislo_subjektu and vs2.cislo_vztahu=22243" +
                " join lcs.subjekty s2 on s2.cislo_subjektu=vs2.cislo_vztaz_subjektu and s2.reference_subjektu like s1.reference_subjektu +'%'"; //čísla položek zboží
            Datastore ds = VD.VD.SqlSelect_RetrieveDatastore(ssql); //pole pro čísla položek zboží
            // An empty selection raises GatHoney000079 for the document.
            if (ds == null || !(ds.RowCount() > 0)) Message.Error("GatHoney000079", 0, 0, inst.RecordNumber);
            inst.Configuration.SetItem<string>("aktualizovat_ceny_zdroj_prep", "A");
            int entryNo = 0;
            for (int n = 0; n < ds.RowCount(); n++) {
                entryNo = inst.NewEntry();
                inst.DataContainer.SetRelation(inst.Entries, entryNo, "zdroj", ds.GetItemInt32(n, "cislo_subjektu"));
                inst.DataContainer.SetItem(inst.Entries, entryNo, "pocet_jednotka", 1);
                inst.DataContainer.SetRelation(inst.Entries, entryNo, "jednotka", ds.GetItemInt32(n, "merna_jednotka"));
            } //koniec cyklu cez položky jednej karty skladu
            // After the entries are added, the user state is set to "1". The document is then
            // recalculated as a WhdInst and saved.
            inst.Master.SetItem<string>(0, "uzivatelsky_stav", "1");
            WhdInst inst2 = (WhdInst)inst;
            inst2.RecalcDocument();
            inst2.Update();
        }
    }
}

/*
 * Class extender for classes 214, 211 and 65 that keeps subcontract breakdown records (class
 * 22242) linked to document entries through a per-class dynamic relation. On save in update mode,
 * it copies breakdowns from each entry's source item; for UDA classes it also copies three
 * subcontract fields from the related master record. It then recomputes each entry's cena_zaklad
 * as the sum of its linked breakdowns. Changing the quantity of an entry whose stock card is of
 * type S recomputes both the sum and the unit price. Register must run first, because it sets the
 * relation numbers used by every handler.
 */
using Noris.Repo;
using Noris.Srv;
using Noris.UI;
using System.Data;

namespace Noris.Cyvelin.Honeywell
{
    public class RozpisSubdodavekCE : IClassExtender
    {
        NrsInstance _Instance;
        int _DynRelNumber;
        int _DynMasterNumber;
        RelationSide _DynMasterSide;

        public void Register(NrsInstance Instance)
        {
            _Instance = Instance;

            // The relation numbers and master side depend on the class; for any other class they
            // keep their default values.
            switch (_Instance.ClassNumber)
            {
                case 214:
                    _DynRelNumber = 22454;
                    _DynMasterNumber = 22241;
                    _DynMasterSide = RelationSide.Second;
                    break;
                case 211:
                    _DynRelNumber = 22455;
                    _DynMasterNumber = 195;
                    _DynMasterSide = RelationSide.Second;
                    break;
                case 65:
                    _DynRelNumber = 22456;
                    _DynMasterNumber = 5329;
                    _DynMasterSide = RelationSide.First;
                    break;                
            }

            _Instance.UpdateBeforeEvent += new UpdateEventHandler(UpdateBefore);
            _Instance.ItemChangedAfterEvent += new ItemChangedEventHandler(ItemChangedAfterEvent);
            _Instance.ResetAfterEvent += new ResetEventHandler(Instance_ResetAfterEvent);
            _Instance.RetrieveAfterEvent += new RetrieveEventHandler(Instance_RetrieveAfterEvent);
        }

        void Instance_RetrieveAfterEvent(object sender, RetrieveEventArgs e)
        {
            // After retrieve, and likewise after reset, the dynamic relation column is protected
            // in form view, so the links cannot be edited directly in the form.
            if (_Instance.IsForm)
                _Instance.EntriesRelations.Form.ColumnDynamicRelationProtect(_DynRelNumber, RelationSide.First, true);
        }

        void Instance_ResetAfterEvent(object sender, ResetEventArgs e)
        {
            if (_Instance.IsForm)
                _Instance.EntriesRelations.Form.ColumnDynamicRelationProtect(_DynRelNumber, RelationSide.First, true);
        }

        public void UpdateBefore(object sender, UpdateEventArgs e)
        {
            // Copying runs only when the record is opened for update, while the recalculation loop
            // runs on every save.
            if (_Instance.OpenFor == OpenForType.Update)
            {
                _BindRozpisSubdodavek();
                if (_Instance.IsUda)
                {
                    _CopyUDA();
                }
            }

            for (int i = 0; i < _Instance.Entries.RowCount(); i++)
                PrepocetSubdodavek(_Instance, _DynRelNumber, i);
        }

        private void ItemChangedAfterEvent(object sender, ItemChangedEventArgs e)
        {
            decimal sum, pocet;
            string fieldName = "";

            // The quantity column differs per class; for other classes fieldName stays empty and
            // nothing matches.
            switch (_Instance.ClassNumber)
            {
                case 211:
                case 214:
                    fieldName = "pocet_jednotka";
                    break;
                case 65:
                    fieldName = "pocet";
                    break;
            }

            if (e.ActualItem == fieldName)
            {
                int zdroj = _Instance.Entries.GetItemInt32(e.ActualRow, "zdroj", 0);
                string sql = "select typ_kmen_karta from lcs.kmenova_karta_skladu where cislo_subjektu = " + Format.ToSql(zdroj);
                string selectedTypKmenKarta = SqlSelect.GetString(sql, "");
                // Only cards of type S are recalculated, and only when the row has linked
                // breakdowns.
                if (selectedTypKmenKarta == "S")
                {
                    Int32Array rSub;
                    int count = _Instance.EntriesRelations.GetRelations(_DynRelNumber, e.ActualRow, out rSub);
                    if (count > 0)
                    {                      
                        PrepocetSubdodavek(_Instance, _DynRelNumber, e.ActualRow);
                        sum = _Instance.Entries.GetItemDecimal(e.ActualRow, "cena_zaklad", 0m);
                        pocet = _Instance.Entries.GetItemDecimal(e.ActualRow, fieldName, 0m);
                        // Unit price is the breakdown sum divided by quantity, e.g. 300 / 4 = 75;
                        // a zero quantity sets 0 instead of dividing.
                        if (pocet != 0)
                            _Instance.Entries.SetItem(e.ActualRow, "cena_jedn", sum / pocet);
                        else
                            _Instance.Entries.SetItem(e.ActualRow, "cena_jedn", 0);
                    }
                }
            }
        }

        /// <summary>
        /// Sums cena_zaklad over the 22242 records linked to the row by the given relation; rows
        /// with no links keep their value. It is static so it can be called with any instance and
        /// relation number.
        /// </summary>
        public static void PrepocetSubdodavek(NrsInstance inst, int dynRelNumber, int row)
        {
            Int32Array rSub;
            int count;
            decimal cena_zaklad;
            cena_zaklad = 0m;

            count = inst.EntriesRelations.GetRelations(dynRelNumber, row, out rSub);
            if (count > 0)
            {
                for (int j = 0; j < count; j++)
                    cena_zaklad += SqlSelect.GetAttributeDecimal(22242, rSub[j], "cena_zaklad", false, 0m);

                // The value is written through DataContainer only when the sum differs from the
                // stored value, so an unchanged row is not modified.
                if (cena_zaklad != inst.Entries.GetItem(row, "cena_zaklad", 0m))
                    inst.DataContainer.SetItem(inst.Entries, row, "cena_zaklad", cena_zaklad);
            }   
        }

        /// <summary>
        /// rel_num_src links breakdowns to the source items; it equals _DynRelNumber for class 214
        /// but differs from it for classes 211 and 65.
        /// </summary>
        private void _BindRozpisSubdodavek()
        {
            int rel_num_src = 0;
            Int32Array result;
            INrsInstance rozpis_inst;
            string sql = "";
            switch (_Instance.ClassNumber)
            {
                case 211:
                case 214:
                    rel_num_src = 22454;
                    break;
                case 65:
                    rel_num_src = 22455;
                    break;
            }

            //procházím položky záznamu a pro ně hledám vztahy na rozpis subdodávek
            for (int rowPol = 0; rowPol < _Instance.Entries.Rows.Count; rowPol++)
            {
                // Rows that already have breakdowns attached were handled by an earlier save.
                Int32Array existing;
                if (_Instance.EntriesRelations.GetRelations(_DynRelNumber, rowPol, out existing) > 0)
                    continue;
                switch (_Instance.ClassNumber)
                {
                    case 211:
                    case 214:
                        // For 211 and 214 the source is the item in pohyb_polozka; for 65 it is
                        // the line cislo_radky_podkladu of document podklad.
                        sql = "select os.cislo_subjektu from lcs.objektsubjekt os join lcs.subjekty s on s.cislo_subjektu = os.cislo_subjektu where os.cislo_vztahu = " + 
                                Format.ToSql(rel_num_src) + " and os.cislo_objektu = " + Format.ToSql(_Instance.Entries.GetItemInt32(rowPol,"pohyb_polozka", 0));
                        break;
                    case 65:
                        sql = "select os.cislo_subjektu from lcs.objektsubjekt os join lcs.sk_polozka sp on os.cislo_objektu = sp.cislo_objektu join lcs.subjekty s on s.cislo_subjektu = os.cislo_subjektu where os.cislo_vztahu = " +                              
                              Format.ToSql(rel_num_src) + " and os.cislo_dokladu = " + Format.ToSql(_Instance.Entries.GetItemInt32(rowPol, "podklad", 0)) + " and sp.cislo_radky = " + Format.ToSql(_Instance.Entries.GetItemInt32(rowPol,"cislo_radky_podkladu",0));
                        break;
                }
                
                SqlSelect.GetInt32Array(sql, out result);
                // One 22242 instance per entry row is reused for all of that row's duplicates.
                rozpis_inst = NrsInstance.GetInstance(22242);
                //pro všechny nalezené rozpisy subdodávek vytvořím kopie a navážu je na položku záznamu
                foreach (int rid in result)                
                {
                    // Each copy is linked back to its original through relation 22470, saved, and
                    // its new record number is then attached to the entry row.
                    rozpis_inst.Duplicate(rid);
                    rozpis_inst.MasterRelations.AddRelation(22470, rid, RelationSide.First);
                    rozpis_inst.Update();
                    _Instance.EntriesRelations.AddRelation(_DynRelNumber, rozpis_inst.RecordNumber, rowPol);
                }
            }
        }

        private void _CopyUDA()
        {
            // The target column names are the UDA table name with dots replaced by underscores
            // plus a suffix. Each column is filled only if it exists, from the first record
            // related through _DynMasterNumber on _DynMasterSide.
            string udaPrefix = Repo.Classes.GetInfo(_Instance.ClassNumber).MasterTableUDA;
            Int32Array rel;
            if (_Instance.MasterRelations.GetRelations(_DynMasterNumber, _DynMasterSide, out rel) > 0)
            {
                int rOP = rel[0];
                int rOPClass = SqlSelect.GetClassNumber(rOP);
                string udaOPPrefix = Repo.Classes.GetInfo(rOPClass).MasterTableUDA;

                string field = udaPrefix.Replace(".", "_") + "_subdodavky_faktura";
                if (_Instance.Master.Columns.Contains(field))
                    _Instance.Master.SetItem(0, field, SqlSelect.GetString("select subdodavky_faktura from " + udaOPPrefix + " where cislo_subjektu=" + Format.ToSql(rOP)));

                field = udaPrefix.Replace(".", "_") + "_subdodavky_vydejka";
                if (_Instance.Master.Columns.Contains(field))
                    _Instance.Master.SetItem(0, field, SqlSelect.GetString("select subdodavky_vydejka from " + udaOPPrefix + " where cislo_subjektu=" + Format.ToSql(rOP)));

                field = udaPrefix.Replace(".", "_") + "_subdodavky_poptavka";
                if (_Instance.Master.Columns.Contains(field))
                    _Instance.Master.SetItem(0, field, SqlSelect.GetString("select subdodavky_poptavka from " + udaOPPrefix + " where cislo_subjektu=" + Format.ToSql(rOP)));
            }
        }
    }
}

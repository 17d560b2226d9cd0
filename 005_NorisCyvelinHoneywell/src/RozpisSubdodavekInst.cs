/*
 * Instance class for subcontract breakdown records: it disables the NEW, DELETE and UPDATE menu
 * positions, and clears relation 22470 from a duplicate. It also requires count and unit price on
 * save and keeps cena_zaklad equal to unit price times count.
 */
using Noris.Repo;
using Noris.Srv;
using Noris.UI;
using Noris.LCS.Base;

namespace Noris.Cyvelin.Honeywell
{
    public class RozpisSubdodavekInst : NrsInstance
    {    
        public static void SetWindowParams(Noris.UI.Window.WindowParamsEventArgs e)
        {
            MenuItem test = null;

            MenuItem item = e.Menu.MenuBar[0];

            test = item.Find("NEW", MenuItem.ItemTypes.Pos);
            if (test != null)
                test.Enable = false;

            test = item.Find("DELETE", MenuItem.ItemTypes.Pos);
            if (test != null)
                test.Enable = false;

            test = item.Find("UPDATE", MenuItem.ItemTypes.Pos);
            if (test != null)
                test.Enable = false;
        }

        protected override void DuplicateAfter(DuplicateEventArgs e)
        {
            // Both sides are cleared so that a duplicate does not inherit the original's 22470
            // links.
            MasterRelations.DeleteRelations(22470, RelationSide.Second);
            MasterRelations.DeleteRelations(22470, RelationSide.First);
        }

        protected override void CheckBeforeUpdate(UpdateEventArgs ea)
        {
            if (Master.IsNull(0, "pocet_jednotka")) Message.Error("Není vyplněn Počet.");
            if (Master.IsNull(0, "cena_jedn")) Message.Error("Není vyplněna Jednotková cena.");
        }

        protected override void FormDataChanged(FormDataChangedEventArgs e)
        {
            Noris.LCS.Base.Globals.FormProtectInstance(this);
        }

        protected override void RegisterItemChange(RegisterItemChangeEventArgs e)
        {
            // These three price columns are registered for change notification; only the first two
            // trigger the recalculation below.
            e.AddItemNames(new StringArray(new string[] {"cena_jedn",
                                                         "pocet_jednotka",
                                                         "cena_zaklad"}));

        }


        protected override void ItemChangedAfter(ItemChangedEventArgs e)
        {           
            string col_name = e.ActualItem;
            if (col_name != "cena_jedn" && col_name != "pocet_jednotka") return;

            Datastore ds = e.ActualDs;
            int row = 0;
            string result = "cena_zaklad";
            decimal? jedn_cena = e.ActualDs.GetItem<decimal?>(0, "cena_jedn"),
                     jedn_poc = e.ActualDs.GetItem<decimal?>(0, "pocet_jednotka");
            // The product is null if either value is null; e.g. 4 × 25 sets cena_zaklad to 100 in
            // row 0.
            decimal? sum = jedn_cena * jedn_poc;
            ds.SetItem(row, result, sum);
        }

    }
}

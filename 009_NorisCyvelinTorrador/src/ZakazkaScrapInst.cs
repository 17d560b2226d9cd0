/*
 * Sets defaults and checks for scrap order headers. On reset, the plan date is set to today and
 * the store is taken from the folder configuration. On duplicate, the status is reset to "P" and
 * the plan date is adjusted. Choosing a supplier names the record. The picker for standard
 * operations is limited to workplaces in the department of the header's store.
 */
using Noris.Srv;
using System;

namespace Noris.Cyvelin.Torrador
{
    public class ZakazkaScrapInst : NrsInstance
    {
        public const int CisloTridy = 22659;

        protected override void ResetAfter(ResetEventArgs e)
        {
            // Time of day is dropped, so the plan date is always at midnight.
            Master.SetItem<System.DateTime>(0, "datum_plan", Noris.LCS.Base.Globals.GetDate().Date);

            // Dodej vhodný sklad z konfigurace
            int aHomeStoreCNo = Configuration.GetRelation("sklad");
            // A store number of 0 means the configuration has no store, and an error with class
            // and folder context is reported instead.
            if (aHomeStoreCNo != 0) {
                Master.DataContainer.SetRelation(Master, 0, "sklad", aHomeStoreCNo);
            }
            else
                Message.ErrorWithContext(ClassNumber
                    , FolderNumber, 0
                    , $"V konfiguraci pořadače není nastaven sklad.");
        }

        // Je zapotřebí přepsat hodnotu stav_zakazky a datum_plan hlavičky nově vytvořené zakázky scrapu.
        protected override void DuplicateAfter(DuplicateEventArgs e)
        {
            Master.SetItem<string>(0, "stav_zakazky", "P");

            System.DateTime date = Noris.LCS.Base.Globals.GetDate().Date;
            // A missing date defaults to today. Example: if today is the 10th, a copied 5th
            // becomes the 10th, an empty date becomes the 10th, and a 20th is cleared.
            if (Master.GetItemDateTime(0, "datum_plan", date)<= date)
                Master.SetItem<System.DateTime>(0, "datum_plan", date);
            else
                Master.SetItem(0, "datum_plan", null);
        }

        protected override void RelationChangedAfter(RelationChangedEventArgs e)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case "dodavatel":
                    // The record's Name takes the chosen supplier's name only when a supplier is
                    // inserted; removing the supplier keeps the name.
                    if (e.InsertMode) Name = e.Name;
                    break;
            }
        }

        protected override void RelationFill(RelationFillEventArgs e)
        {
            // Je nutné filtrovat objekty, které nepatří do zpracování v operacích (vždy pouze ten, co patří do zpracování).
            switch (e.RelationData.RelationColumnName)
            {
                case "standardni_operace":
                    // A missing store is read as 0.
                    int homeStoreCNo = Master.GetItemInt32(0, "sklad", 0);
                    int homeStoreUtvar = SqlSelect.GetAttributeInt32(151,
                        homeStoreCNo, "utvar");
                    // A store without a department is reported against that store's record, using
                    // its reference.
                    if (homeStoreUtvar == 0)
                        Message.ErrorWithContext(151, 0, homeStoreCNo
                            , "Sklad '%0' nemá nastaven útvar.", SqlSelect.GetReference(homeStoreCNo));

                    BigFilter bigFilter = e.Omd.BrowseData.BigFilter;
                    int relationIndex = bigFilter.NewRelation(1144
                        , 8548, "lcs.standard_mfr_operations.workplace", RelationSide.B);
                    // Keeps only operations whose workplace belongs to the same department as the
                    // header's store, using the joined relation created above.
                    bigFilter.AddFilterRelation(relationIndex, 8542, "lcs.workplace.department", "=", homeStoreUtvar);
                    break;
            }
        }
    }
}

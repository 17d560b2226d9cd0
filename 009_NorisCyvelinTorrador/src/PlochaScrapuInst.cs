/*
 * Keeps a scrap area's fill state ("stav_zaplneni") consistent with its current item. State 0
 * means the area is empty and has no item; every other state requires an item. Assigning an item
 * sets the state to 2, and setting the state to 0 clears the item and the supplier. An item can
 * only be assigned or removed while the state is 0. CheckBeforeUpdate enforces the pairing again
 * before saving, and a duplicated record starts at state 0.
 */
using System;

using Noris.LCS.Base;

using Noris.Repo;
using Noris.Srv;

namespace Noris.Cyvelin.Torrador
{
    public class PlochaScrapuInst : NrsInstance
    {
        public const int CisloTridy = 22647;

        protected override void DuplicateAfter(DuplicateEventArgs e)
        {
            // A duplicate always starts with fill state 0.
            DataContainer.SetItem(Master, 0, "stav_zaplneni", 0);
        }

        /// <summary>
        /// Both columns are registered for change events, but only stav_zaplneni has handling in
        /// the item-change methods here.
        /// </summary>
        protected override void RegisterItemChange(RegisterItemChangeEventArgs e)
        {
            RegisterItemChangeEventArgs arg = e;
            var registerItem = new StringArray();
            registerItem.Add("stav_zaplneni");
            registerItem.Add("aktualni_polozka");
            arg.AddItemNames(registerItem);
        }

        protected override void ItemChangedBefore(ItemChangedEventArgs e)
        {
            int dbValue;
            switch (e.ActualItem)
            {
                case "stav_zaplneni":
                    dbValue = Convert.ToInt32(e.NewValue);
                    // State 1 is refused while no item is assigned; the message shows the state's
                    // display text from the stav_zaplneni_22 edit style.
                    if (dbValue == 1 && Master.IsNull(0, "aktualni_polozka"))
                        Message.Error("Ploše scrapu bez přiřazené položky nezle nastavit stav '%0'", Noris.Srv.EditStyles.GetDisplayValue("stav_zaplneni_22", dbValue));
                    // Compares with the stored value before the change, so setting 0 on an area
                    // that is already 0 only gives a warning.
                    if (dbValue == 0 && Master.GetItemInt32(0, "stav_zaplneni") == 0)
                        Message.Warning("Ploše scrapu již byla prázdná.");
                    break;
            }
        }

        protected override void ItemChangedAfter(ItemChangedEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "stav_zaplneni":
                    // Clearing the item and supplier right after the switch to 0 keeps the rule
                    // that CheckBeforeUpdate enforces for state 0.
                    if (((int)e.NewDbValue) == 0)
                    {
                        DataContainer.SetRelation(Master, 0, "aktualni_polozka", 0);
                        DataContainer.SetRelation(Master, 0, "dodavatel", 0);
                    }
                    break;
            }
        }

        protected override void RelationChangedBefore(RelationChangedEventArgs e)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case "aktualni_polozka":
                    if (e.InsertMode)
                    {
                        // A missing state is read as -1 and counts as not empty, so assigning is
                        // refused.
                        if (Master.GetItemInt32(0, "stav_zaplneni", -1) != 0)
                            Message.Error("Nelze přiřadit položku k ploše scrapu, která není prázdná.");
                    }
                    else
                    {
                        // Removing an item is refused unless the state is 0, so the usual way to
                        // empty an area is to set state 0, which clears the item itself.
                        if (Master.GetItemInt32(0, "stav_zaplneni", -1) != 0)
                            Message.Error("Nelze odebrat položku z plochy scrapu, která není prázdná.");
                    }
                    break;
            }
        }

        protected override void RelationChangedAfter(RelationChangedEventArgs e)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case "aktualni_polozka":
                    if (e.InsertMode)
                        DataContainer.SetItem(Master, 0, "stav_zaplneni", 2);
                    break;
            }
        }

        protected override void CheckBeforeUpdate(UpdateEventArgs ea)
        {
            // A missing state is read as -1 and falls into the default branch, so it requires an
            // item.
            int stavZaplneni = Master.GetItemInt32(0, "stav_zaplneni", -1);
            switch (stavZaplneni)
            {
                case 0:
                    if (!Master.IsNull(0, "aktualni_polozka"))
                        Message.Error("Plocha ve stavu '%0' nemůže mít přiřazenu aktuální položku.", Noris.Srv.EditStyles.GetDisplayValue("stav_zaplneni_22", stavZaplneni));
                    break;
                default:
                    if (Master.IsNull(0, "aktualni_polozka"))
                        Message.Error("Plocha ve stavu '%0' musí mít přiřazenu aktuální položku.", Noris.Srv.EditStyles.GetDisplayValue("stav_zaplneni_22", stavZaplneni));
                    break;
            }
        }
    }
}

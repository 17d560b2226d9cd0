/*
 * Keeps derived values on the Evidence odpadu record. Picker filters for waste code and
 * establishment depend on the chosen organization and establishment, and the year is bounded. The
 * master celkem_kg is the sum of the counted entry weights, and icp and icz are copied from the
 * organization or establishment into the master and the entries.
 */
using System;
using Noris.Clients;
using Noris.Srv;
using System.Data;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Třída obsahující atributy a statické vazby třídy Evidence odpadu
    /// </summary>
    public class EvidenceOdpaduInst : NrsInstance
    {
        public const int CisloTridy = 22699; // Evidence odpadu

        protected override void RegisterItemChange(RegisterItemChangeEventArgs e)
        {
            // Registers scitat, one of the two entry items ItemChangedAfter reacts to.
            e.AddItemName("scitat");
        }
        protected override void RelationFill(RelationFillEventArgs e)
        {
            BigFilter filter = e.Omd.BrowseData.BigFilter;

            switch (e.RelationData.RelationColumnName)
            {
                // The row's establishment takes precedence and filters the codes through relation
                // 25123. Otherwise the master organization filters through relation 25113, and
                // with neither set the picker is unfiltered.
                case "kod_odpadu":
                    {
                        if (Entries.GetRelation(e.ActualRow, "provozovna") != 0)
                        {
                            filter.AddFilterRelation(0, 25123, "lcs.vztahysubjektu.cislo_subjektu", "=", Entries.GetRelation(e.ActualRow, "provozovna"));
                            return;
                        }
                        if (Master.GetRelation(0, "organizace") != 0)
                            filter.AddFilterRelation(0, 25113, "lcs.vztahysubjektu.cislo_vztaz_subjektu", "=", Master.GetRelation(0, "organizace"));
                        return;
                    }
                case "provozovna":
                    {
                        // Establishments are limited to the master organization through relation
                        // 1146; with no organization all are offered.
                        if (Master.GetRelation(0, "organizace") != 0)
                            filter.AddFilterRelation(0, 1146, "lcs.expozitura_cizi.cislo_organizace", "=", Master.GetRelation(0, "organizace"));
                        return;
                    }
            }
        }
        protected override void ItemChangedBefore(ItemChangedEventArgs e)
        {
            string s = e.ActualItem;
            int rok;
            switch (s)
            {
                case "rok":
                    // Only a parsable year outside 1800 to 9999 stops the change; text that does
                    // not parse as a number passes this check. Example: 1750 is stopped, 1900
                    // passes.
                    if (Int32.TryParse(e.NewValue, out rok))
                    {
                        if (rok > 9999 || rok < 1800)
                        {
                            Message.StopProcess();
                        }
                    }
                    break;
            }
        }
        protected override void ItemChangedAfter(ItemChangedEventArgs e)
        {
            if (e.ActualDs == Entries)
            {
                switch (e.ActualItem)
                {
                    case "hmotnost":
                    case "scitat":
                        {
                            // Recomputed from all rows on each change rather than adjusted by the
                            // difference. A row counts only when scitat is A; a missing scitat
                            // counts as N and a missing weight as 0. Example: rows of 10 kg A, 5
                            // kg N and 2.5 kg A give 12.5.
                            decimal celkemKg = 0;
                            foreach (DataRow r in Entries.Rows)
                            {
                                if (r.GetItem<string>("scitat", "N") == "A")
                                {
                                    celkemKg += r.GetItem<decimal>("hmotnost", 0);
                                }
                            }
                            DataContainer.SetItem(Master, 0, "celkem_kg", celkemKg);
                            break;
                        }
                }
            }
        }
        protected override void RelationChangedAfter(RelationChangedEventArgs e)
        {
            if (e.ActualDs == Master)
            {
                switch (e.RelationData.RelationColumnName)
                {
                    // A new organization sets icp and icz on the master and on every entry without
                    // an establishment; entries with an establishment keep the values taken from
                    // it.
                    case "organizace":
                        string icp = SqlSelect.GetAttribute<string>(12, e.NewValue, "icp");
                        string icz = SqlSelect.GetAttribute<string>(12, e.NewValue, "icz");
                        DataContainer.SetItem(Master, 0, "icp", icp);
                        DataContainer.SetItem(Master, 0, "icz", icz);
                        foreach (DataRow r in Entries.Rows)
                        {
                            if(r.GetRelation("provozovna") == 0)
                            {
                                r.SetItem("icp", icp);
                                r.SetItem("icz", icz);
                            }
                        }
                        break;
                }
            }
            else if(e.ActualDs == Entries)
            {
                switch (e.RelationData.RelationColumnName)
                {
                    case "provozovna":
                        {
                            // In insert mode the row takes icp and icz from the chosen
                            // establishment (class 40). Otherwise it takes the organization's
                            // values, and with no organization the row is left unchanged.
                            if (e.InsertMode)
                            {
                                string icp = SqlSelect.GetAttribute<string>(40, e.NewValue, "icp");
                                string icz = SqlSelect.GetAttribute<string>(40, e.NewValue, "icz");
                                DataContainer.SetItem(Entries, e.ActualRow, "icp", icp);
                                DataContainer.SetItem(Entries, e.ActualRow, "icz", icz);
                            }
                            else
                            {
                                int organizace = Master.GetRelation(0, "organizace");
                                if (organizace != 0)
                                {
                                    string icp = SqlSelect.GetAttribute<string>(12, organizace, "icp");
                                    string icz = SqlSelect.GetAttribute<string>(12, organizace, "icz");
                                    DataContainer.SetItem(Entries, e.ActualRow, "icp", icp);
                                    DataContainer.SetItem(Entries, e.ActualRow, "icz", icz);
                                }
                            }
                            break;
                        }
                }
            }
        }
    }
}

/*
 * Keeps the stand, interval and PČ relation pickers consistent and derives the record's Name from
 * them. RelationFill narrows the interval offer by the linked stand and the PČ offer by the linked
 * interval, reading the links through MasterRelations. RelationChangedAfter rebuilds Name from the
 * references of all three linked records. Both overrides hand over to the base implementation
 * afterwards, for every relation number.
 */
using System;
using Noris.Srv;

namespace Noris.Cyvelin.Honeywell
{
    internal class HomologaceInst : NrsInstance
    {
        private const int RelationNumber_Stojany_ZakManazer = 22293;
        private const int RelationNumber_Intervaly_ZakManazer = 22294;
        private const int RelationNumber_PCislo_ZakManazer = 22295;
        private const int RelationNumber_AdrOsoby_Manager = 22296;
        private const int RelationNumber_AdrOsoby_Manager2 = 22297;
        private const string CislovzSubjekt = "lcs.vztahysubjektu.cislo_vztaz_subjektu";

        /// <summary>
        /// Shared out-buffer for GetRelations in RelationFill, overwritten on each call; only its
        /// first element is read.
        /// </summary>
        private Int32Array vztahy;

        protected override void RelationFill(RelationFillEventArgs e)
        {
            // nabídka pro interval se filtruje podle zvoleného stojanu, nabídka pro PČ podle zvoleného intervalu
            switch (e.RelationData.RelationNumber)
            {
                case RelationNumber_Intervaly_ZakManazer:
                    // The filter is added only when exactly one stand is linked; with none or
                    // several, the interval offer stays unfiltered.
                    if (this.MasterRelations.GetRelations(RelationNumber_Stojany_ZakManazer, RelationSide.Up, out vztahy) == 1)
                        e.Omd.BrowseData.BigFilter.AddFilterRelation(0, RelationNumber_AdrOsoby_Manager, CislovzSubjekt, "=", vztahy[0]);
                    break;
                case RelationNumber_PCislo_ZakManazer:
                    // Same rule one level down: the PČ offer is filtered only when exactly one
                    // interval is linked, matched on CislovzSubjekt through
                    // RelationNumber_AdrOsoby_Manager2.
                    if (this.MasterRelations.GetRelations(RelationNumber_Intervaly_ZakManazer, RelationSide.Up, out vztahy) == 1)
                        e.Omd.BrowseData.BigFilter.AddFilterRelation(0, RelationNumber_AdrOsoby_Manager2, CislovzSubjekt, "=", vztahy[0]);
                    break;
            }
            base.RelationFill(e);
        }


        /// <summary>
        /// Aktualizuje hodnotu pole Name. Volán po změně vztahu na stojan, interval nebo PČ.
        /// </summary>
        protected override void RelationChangedAfter(RelationChangedEventArgs e)
        {
            switch (e.RelationData.RelationNumber)
            {
                case RelationNumber_Stojany_ZakManazer:
                case RelationNumber_Intervaly_ZakManazer:
                case RelationNumber_PCislo_ZakManazer:
                    String name = String.Empty;
                    Int32Array oznacenePCisla;
                    String refNam;
                    // A part is filled only when exactly one record is linked and either a new
                    // record is being inserted or the change came from another relation. Outside
                    // insert mode, the part for the relation that just changed stays empty.
                    if (this.MasterRelations.GetRelations(RelationNumber_Stojany_ZakManazer, RelationSide.Up, out oznacenePCisla) == 1 && (e.InsertMode || e.RelationData.RelationNumber!=RelationNumber_Stojany_ZakManazer))
                    {
                        refNam = SqlSelect.GetReference(oznacenePCisla[0]);
                        if (!String.IsNullOrEmpty(refNam))
                            name += refNam;
                    }
                    // Both separators are always appended, so empty links still yield "//".
                    // Example in insert mode: stand "A" and interval "B" with no PČ link give
                    // "A/B/".
                    name += ("/");
                    //pokud je zvolena vazba pouze na stojan pak název končí "/"
                    if (this.MasterRelations.GetRelations(RelationNumber_Intervaly_ZakManazer, RelationSide.Up, out oznacenePCisla) == 1 && (e.InsertMode || e.RelationData.RelationNumber != RelationNumber_Intervaly_ZakManazer))
                    {
                        refNam = SqlSelect.GetReference(oznacenePCisla[0]);
                        if (!String.IsNullOrEmpty(refNam))
                            name += refNam;
                    }
                    //pokud je zvolena vazba pouze na Stojan a interval pak název končí "/"
                    name += ("/");
                    if (this.MasterRelations.GetRelations(RelationNumber_PCislo_ZakManazer, RelationSide.Up, out oznacenePCisla) == 1 && (e.InsertMode || e.RelationData.RelationNumber != RelationNumber_PCislo_ZakManazer))
                    {
                        refNam = SqlSelect.GetReference(oznacenePCisla[0]);
                        if (!String.IsNullOrEmpty(refNam))
                            name += refNam;
                    }

                    // Name is fully replaced, not appended to.
                    this.Name = name;
                    break;
            }
            base.RelationChangedAfter(e);
        }

        public HomologaceInst()
        {
        }
    }
}

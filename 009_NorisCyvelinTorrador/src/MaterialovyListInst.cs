/*
 * Handles the Materiálový list form, where each entry holds a test property, norm, measurement
 * condition, measured value, and either one value or a minimum and maximum chosen by its operator.
 * The property's folder of measured values, read from class 22646 and cached per instance, decides
 * whether the measured-value link is editable and which folder its picker opens. Norm and
 * condition pickers are narrowed to the property's test and to povoleno_obj A. Saving requires a
 * catalog number that no other list uses.
 */
using System.Collections.Generic;
using System.Data;
using Noris.Clients;
using Noris.Repo;
using Noris.Srv;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Třída obsahující atributy a statické vazby třídy Materiálový list
    /// </summary>
    public class MaterialovyListInst : NrsInstance
    {
        /// <summary>
        /// Maps a property number to its measured-value folder for the life of this instance, so
        /// FormDataChanged does not query again for every row on every refresh; entries are never
        /// removed.
        /// </summary>
        private Dictionary<int, int> VlastnostZkouskyPoradacHodnotMereniDict { get; set; } = new Dictionary<int, int>();
        /// <summary>
        /// A property number of 0 or below is stored as folder 0 without a query. Example: property
        /// 42 is read from class 22646 on first use, and later calls for 42 return the cached
        /// value.
        /// </summary>
        protected int GetVlastnostZkouskyPoradacHodnotMereni(int vlastnostZkousky)
        {
            if (!VlastnostZkouskyPoradacHodnotMereniDict.ContainsKey(vlastnostZkousky))
            {
                int poradac = 0;
                if (vlastnostZkousky > 0)
                {
                    poradac = SqlSelect.GetAttribute<int>(22646, vlastnostZkousky, "poradac_hodnot_mereni");
                }
                VlastnostZkouskyPoradacHodnotMereniDict.Add(vlastnostZkousky, poradac);
            }
            return VlastnostZkouskyPoradacHodnotMereniDict[vlastnostZkousky];
        }

        public class Attributes
        {
            public class Master
            {
                public class System
                {
                    public const string RecordNumber = "cislo_subjektu"; // Číslo subjektu
                    public const string Reference = "reference_subjektu"; // referenční název
                    public const string Name = "nazev_subjektu"; // Název
                    public const string RecordPeriod = "record_period";
                    public const string FolderNumber = "cislo_poradace"; // Číslo složky
                    public const string Created = "datum_vzniku"; // Datum vzniku
                    public const string LastUpdate = "last_update";
                }
            }
            public class Entries
            {
                public const string Operator = "operator"; // Operátor
                public const string Hodnota = "hodnota"; // Hodnota
                public const string Minimum = "minimum"; // Minimum
                public const string Maximum = "maximum"; // Maximum

                public class System
                {
                    // Číslo subjektu
                    public const string RecordNumber = "cislo_subjektu";
                    // Číslo objektu
                    public const string ObjectNumber = "cislo_objektu";
                    // Číslo pozice
                    // (obsah Název je lokalizován)
                    public const string RowNumber = "cislo_radky";
                }
            }
        }

        public class StaticRelations
        {
            public class Master
            {
                public class System
                {
                    public const string ModifiedBy = "pachatel"; // Pachatel poslední modifikace
                    public const string CreatedBy = "created_by"; // Vytvořil
                }

                public const string KatalogoveCislo = "katalogove_cislo"; // Katalogové číslo
            }
            public class Entries
            {
                public const string VlastnostZkousky = "vlastnost_zkousky"; // Vlastnost zkoušky
                public const string Norma = "norma"; // Norma
                public const string PodminkaMereni = "podminka_mereni"; // Podmínka měření
                public const string HodnotaMereni = "hodnota_mereni"; // Hodnota měření
            }
        }

        public const int CisloTridy = 22688;

        protected override void RegisterItemChange(RegisterItemChangeEventArgs e)
        {
            // Registers the entry operator item, which decides in FormDataChanged which value
            // cells are editable.
            if (e.ActualDs == Entries) e.AddItemNames(Attributes.Entries.Operator);
        }
        protected override void FormDataChanged(FormDataChangedEventArgs e)
        {
            for (int i = 0; i < Entries.RowCount(); i++)
            {
                bool intervalMereni = Entries.GetItem<string>(i, Attributes.Entries.Operator, "E") == "I";
                Entries.Form.CellProtect(i, $"{Attributes.Entries.Minimum},{Attributes.Entries.Maximum}", !intervalMereni);
                Entries.Form.CellProtect(i, Attributes.Entries.Hodnota, intervalMereni);

                int vlastnostZkousky = Entries.GetRelation(i, StaticRelations.Entries.VlastnostZkousky);
                // The measured-value relation is editable only when the row's property has a
                // folder; rows without a property get folder 0 and stay protected.
                bool zobrazitHodnotuMereni = GetVlastnostZkouskyPoradacHodnotMereni(vlastnostZkousky) > 0;
                Entries.Form.CellStaticRelationProtect(i, StaticRelations.Entries.HodnotaMereni, !zobrazitHodnotuMereni);
            }
        }
        protected override void RelationData(RelationDataEventArgs e)
        {
            if (e.ActualDs == Entries)
            {
                switch (e.RelationColumnName)
                {
                    case StaticRelations.Entries.HodnotaMereni:
                        {
                            int vlastnostZkousky = e.ActualDs.GetRelation(e.ActualRow, StaticRelations.Entries.VlastnostZkousky);

                            // Hodnota měření je číslo číselníku, které se nastavuje podle poradace hodnot měření na vlastnosti zkoušky
                            int poradac = GetVlastnostZkouskyPoradacHodnotMereni(vlastnostZkousky);
                            // Without a folder the picker keeps its default folder.
                            if (poradac > 0)
                            {
                                e.FolderNumber = poradac;
                            }
                            break;
                        }
                }
            }
        }
        protected override void RelationFill(RelationFillEventArgs e)
        {
            if (e.ActualDs == Entries)
            {
                switch (e.RelationData.RelationColumnName)
                {
                    case StaticRelations.Entries.Norma:
                    case StaticRelations.Entries.PodminkaMereni:
                        {
                            int vlastnostZkousky = e.ActualDs.GetRelation(e.ActualRow, StaticRelations.Entries.VlastnostZkousky);
                            // The property's test is queried on each fill rather than cached; a
                            // property or test of 0 leaves only the povoleno_obj filter.
                            if (vlastnostZkousky > 0)
                            {
                                int zkouska = SqlSelect.GetAttribute<int>(22646, vlastnostZkousky, "zkouska");
                                if (zkouska > 0)
                                {
                                    AddRelationFilterZkouska(e, zkouska);
                                }
                            }
                            AddAttributeFilterPovolenoObj(e);
                            return;
                        }
                }
            }
        }
        protected override void CheckBeforeUpdate(UpdateEventArgs ea)
        {
            CheckUnique();
        }

        /// <summary>
        /// Runs on every save, not only when the catalog number changed. The record's own number is
        /// excluded, so the query returns 1 only when another list has the same katalogove_cislo,
        /// which raises the error.
        /// </summary>
        private void CheckUnique()
        {
            var parRecordNumber = RecordNumber.ToDbParameter("MaterialovyList");
            var parKatalogoveCislo = Master.GetRelation(0, StaticRelations.Master.KatalogoveCislo).ToDbParameter("KatalogoveCislo");
            string sqlCheckUnique = $@"
                SELECT TOP 1
                    1
                FROM {ClassInfo.MasterTable}
                WHERE {Attributes.Master.System.RecordNumber} != {parRecordNumber}
                    AND {StaticRelations.Master.KatalogoveCislo} = {parKatalogoveCislo}";
            bool exists = SqlSelect.GetValue<int>(sqlCheckUnique, 0, parRecordNumber, parKatalogoveCislo) == 1;
            if (exists)
            {
                Message.Error("Pro zadané katalogové číslo již existuje materiálový list.");
            }
        }

        /// <summary>
        /// Adds the test filter to the picker being filled. Class 605 is addressed by
        /// MasterTableUDA and class 22545 by MasterTable, and the relation number is looked up from
        /// the column name.
        /// </summary>
        private void AddRelationFilterZkouska(RelationFillEventArgs e, int zkouska)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case StaticRelations.Entries.Norma:
                    {
                        var relNormyZkousky = $"{Classes.GetInfo(605).MasterTableUDA}.zkouska";
                        e.Omd.BrowseData.BigFilter.AddFilterRelation(0, Relations.GetNumber(605, relNormyZkousky), relNormyZkousky, "=", zkouska);
                        break;
                    }
                case StaticRelations.Entries.PodminkaMereni:
                    {
                        var relProvedeniMereni = $"{Classes.GetInfo(22545).MasterTable}.zkouska";
                        e.Omd.BrowseData.BigFilter.AddFilterRelation(0, Relations.GetNumber(22545, relProvedeniMereni), relProvedeniMereni, "=", zkouska);
                        break;
                    }
            }
        }

        /// <summary>
        /// Limits the same two pickers to records with povoleno_obj A; columns other than Norma and
        /// Podmínka měření get no filter.
        /// </summary>
        private void AddAttributeFilterPovolenoObj(RelationFillEventArgs e)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case StaticRelations.Entries.Norma:
                    {
                        e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, $"{Classes.GetInfo(605).MasterTableUDA}.povoleno_obj", "=", "A");
                        break;
                    }
                case StaticRelations.Entries.PodminkaMereni:
                    {
                        e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, $"{Classes.GetInfo(22545).MasterTable}.povoleno_obj", "=", "A");
                        break;
                    }
            }
        }
    }
}

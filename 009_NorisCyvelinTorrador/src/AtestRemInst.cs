using System;
using System.Collections.Generic;
using System.Data;
using Noris.Srv;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Zkouška vzorku plastu, dřívějc kontrola šarže, nakupovaný REM.
    /// </summary>
    public class AtestRemInst : Noris.Srv.NrsInstance
    {
        /// <summary>
        /// Class number of this instance. It is used wherever the class is opened by number.
        /// </summary>
        public const int CisloTridy = 22689;

        #region Vlastní metody instance
        /// <summary>
        /// Returns the measurement value folder configured on a test property (class 22646) and
        /// caches it per property number for the lifetime of this instance. A property number of 0
        /// or less is cached as 0 without a database call. Because the cache is never cleared, a
        /// folder changed on the property later is not seen by an instance that has already looked
        /// it up.
        /// </summary>
        protected int GetVlastnostZkouskyPoradacHodnotMereni (int vlastnostZkousky) {
            if (!VlastnostZkouskyPoradacHodnotMereniDict.ContainsKey(vlastnostZkousky)) {
                int poradacHodnotMereni = 0;

                // A missing property relation comes through as 0, so only positive numbers are
                // looked up.
                if (vlastnostZkousky > 0) {
					poradacHodnotMereni = Noris.Srv.SqlSelect.GetAttribute<int>(CisloTridy: 22646, Cislo: vlastnostZkousky, NazevAtributu: "poradac_hodnot_mereni");
                }

                // The value is stored even when it is 0, so a property without a folder is not
                // queried again on every relation lookup.
                VlastnostZkouskyPoradacHodnotMereniDict.Add(vlastnostZkousky, poradacHodnotMereni);
            }

            return VlastnostZkouskyPoradacHodnotMereniDict[vlastnostZkousky];
        }

        /// <summary>
        /// Removes the import item from the menu of this class's window.
        /// </summary>
        public static void SetWindowParams (Noris.UI.Window.WindowParamsEventArgs e) {
            Noris.Cyvelin.Srv.Globals.DisableMenuItems(e, Noris.Cyvelin.Srv.Globals.DenyMenu.Import);
        }
        #endregion Vlastní metody instance

        #region Událostmi řízené metody instance
        protected override void FormDataChanged (Noris.Srv.FormDataChangedEventArgs e) {
            // The header gets an empty column list, and the rows list the note, the certificate
            // measured flag and the certificate measurement value. When renaming any of these
            // attributes or relations, keep this list in step, because the names are passed as
            // plain strings.
            Noris.LCS.Base.Globals.FormProtectDatastore(Master, new Noris.Srv.StringArray());
            Noris.LCS.Base.Globals.FormProtectDatastore(Entries, new Noris.Srv.StringArray(new string[]
                {
                    Attributes.Entries.Poznamka,
					Attributes.Entries.ZmerenoAtest,
					StaticRelations.Entries.HodnotaMereniAtest,
				})
			);
        }

        protected override void RelationData (Noris.Srv.RelationDataEventArgs e) {
            if (e.ActualDs == Entries) {
                switch (e.RelationColumnName) {
                    case StaticRelations.Entries.HodnotaMereni:
                    case StaticRelations.Entries.HodnotaMereniAtest:
                        // Both the measured value and the certificate value relations use the
                        // folder of the row's test property. The folder depends on another
                        // relation in the same row, so it is chosen here per row rather than fixed
                        // in the relation definition.
                        int poradacHodnotMereni = GetVlastnostZkouskyPoradacHodnotMereni(e.ActualDs.GetRelation(e.ActualRow, StaticRelations.Entries.VlastnostZkousky));

                        // Only a positive folder overrides the default. With 0, the relation keeps
                        // the folder the form would use anyway.
                        if (poradacHodnotMereni > 0) {
                            e.FolderNumber = poradacHodnotMereni;
                        }
                        break;
                }
            }
        }

        protected override void RelationChangedAfter (Noris.Srv.RelationChangedEventArgs e) {
            if (e.ActualDs == Master) {
                switch (e.RelationData.RelationColumnName) {
                    case StaticRelations.Master.KatalogoveCislo:
                        int organizace = 0;

                        // The organisation is read from the catalogue item (class 392) when a
                        // catalogue number is set (insert mode), also on an existing record. When
                        // the catalogue number is removed, the organisation is cleared to 0.
                        if (e.InsertMode) {
                            organizace = Noris.Srv.SqlSelect.GetAttribute<int>(CisloTridy: 392, Cislo: e.NewValue, NazevAtributu: "organizace");
                        }

                        // Runs after every catalogue number change, so the organisation always
                        // follows the last chosen catalogue item and is never kept from a previous
                        // one.
                        DataContainer.SetRelation(e.ActualDs, e.ActualRow, StaticRelations.Master.Organizace, organizace);
                        break;
                }
            }
        }

        protected override void CheckBeforeUpdate (Noris.Srv.UpdateEventArgs ea) {
            CheckUnique();
        }
		#endregion Událostmi řízené metody instance

		/// <summary>
		/// Rejects saving a second certificate record for the same catalogue number and batch. The
		/// header datastore has one row, so row 0 carries both values.
		/// </summary>
		private void CheckUnique () {
			var cisloTridyParam = RecordNumber.ToDbParameter("AtestRem");
            var katOrgizaceParam = Master.GetRelation(0, StaticRelations.Master.KatalogoveCislo).ToDbParameter("KatalogoveCislo");
            var sarzeParam = Master.GetRelation(0, StaticRelations.Master.Sarze).ToDbParameter("Sarze");

            string sql = $@"
                SELECT TOP 1
                    1
                FROM {ClassInfo.MasterTable}
                WHERE {Attributes.Master.System.RecordNumber} != {cisloTridyParam}
                    AND {StaticRelations.Master.KatalogoveCislo} = {katOrgizaceParam}
                    AND {StaticRelations.Master.Sarze} = {sarzeParam}";

			// The query selects the constant 1 with TOP 1, and the default 0 is returned when no
			// row matches, so the result is only ever 1 or 0.
			int recordExists = Noris.Srv.SqlSelect.GetValue<int>(sql, 0, cisloTridyParam, katOrgizaceParam, sarzeParam);

			bool AtestRemExist = recordExists == 1;

			// Only the presence of a clash is reported. The clashing record's number is not read,
			// so the message cannot name it.
			if (AtestRemExist)
			{
				Message.Error("Pro zadané katalogové číslo a šarži již existuje Atest REM.");
			}
		}

		/// <summary>
		/// Hodnoty pro hodnoty měření podle funkce poradac_hodnot_mereni dané vlastnosti zkoušky podle odkaznu, tim padem nelze udelat atributem pro definici folderu
		/// </summary>
		Dictionary<int, int> VlastnostZkouskyPoradacHodnotMereniDict { get; set; } = new Dictionary<int, int>();

		/// <summary>
		/// Třída obsahující jména atributů instrance.<br/>
		/// Position: 1.
		/// </summary>
		public class Attributes
        {
            /// <summary>
            /// Atributy grupy Master - hlavičky.
            /// </summary>
            public class Master
            {
                /// <summary>
                /// Systémové atributy čísla objektů, data a času vzniku, 
                /// RecordPeriod a Last Update.
                /// </summary>
                public class System
                {
                    /// <summary>
                    /// Číslo záznamu (CisloObjektu) nebo Reference čísla objektu.
                    /// </summary>
                    public const string RecordNumber = "cislo_subjektu";
                    /// <summary>
                    /// Reference záznamu.
                    /// </summary>
                    public const string Reference = "reference_subjektu";
                    /// <summary>
                    /// Název objektu.
                    /// </summary>
                    public const string Name = "nazev_subjektu";
                    /// <summary>
                    /// RecordPeriod.
                    /// </summary>
                    public const string RecordPeriod = "record_period";
                    /// <summary>
                    /// Číslo pořadače přiřazené danému záznamu / objektu.
                    /// </summary>
                    public const string FolderNumber = "cislo_poradace";
                    /// <summary>
                    /// Datum vzniku záznamu.
                    /// </summary>
                    public const string Created = "datum_vzniku";
                    /// <summary>
                    /// LastUpdate - datum a čas poslední provedené změny v tomto záznamu.<br/>
                    /// Tuto hodnotu lze použít pro závlislé systémy která načítají objekty<br/>
                    /// změněné od posledního exportu.
                    /// </summary>
                    public const string LastUpdate = "last_update";
                }
            }
            /// <summary>
            /// Atributy grupy Entries - tabulka řádků
            /// </summary>
            public class Entries
            {
                /// <summary>
                /// Systémové atributy čísla objektů, řádek a objektu,<br/>
                /// data a času vzniku, RecordPeriod a Last Update.
                /// </summary>
                public class System
                {
                    /// <summary>
                    /// Číslo objektu.
                    /// </summary>
                    public const string RecordNumber = "cislo_subjektu";
                    /// <summary>
                    /// Číslo objektu.
                    /// </summary>
                    public const string ObjectNumber = "cislo_objektu";
                    /// <summary>
                    /// Číslou položky v rámci čísla objektu.
                    /// </summary>
                    public const string RowNumber = "cislo_radky";
                }
                /// <summary>
                /// Materiálový list položka
                /// </summary>
                public const string MaterialovyListPolozka = "materialovy_list_polozka";
                /// <summary>
                /// ANO / NE, zda bylo změřeno
                /// </summary>
                public const string Zmereno = "zmereno";
                /// <summary>
                /// ANO / NE, zda bylo změřeno atestem
                /// </summary>
                public const string ZmerenoAtest = "zmereno_atest";
                /// <summary>
                /// Poznámka
                /// </summary>
                public const string Poznamka = "poznamka";
                public class FormOnly
                {
                    /// <summary>
                    /// Plné jméno atributu: Entries.Entries.MaterialovyListPolozkaCisloRadky, System.Decimal, RelationValue, IBET.
                    /// Skupina: Entries, Attributes, Lokalizace: main/[Entries]/[Entries].
                    /// </summary>
                    public const string MaterialovyListPolozkaCisloRadky = "materialovy_list_polozka_cislo_radky";
				}
            }
        }
        /// <summary>
        /// Třída obsahující jména statických relací.
        /// </summary>
        public class StaticRelations
        {
            /// <summary>
            /// Statické relace grupy Master - hlavičky.
            /// </summary>
            public class Master
            {
                /// <summary>
                /// Statické systémové relace objektu.
                /// </summary>
                public class System
                {
                    /// <summary>
                    /// Owner - Uživatel, který vytvořil záznam.
                    /// </summary>
                    public const string CreatedBy = "created_by";
                    /// <summary>
                    /// Pachatel - Uživatel, který naposledy modifikoval záznam.
                    /// </summary>
                    public const string UpdatedBy = "pachatel";
                }
                /// <summary>
                /// Organizace 
                /// </summary>
                public const string Organizace = "organizace";
                /// <summary>
                /// Katalogové číslo 
                /// </summary>
                public const string KatalogoveCislo = "katalogove_cislo";
                /// <summary>
                /// Šarže 
                /// </summary>
                public const string Sarze = "sarze";
            }
            /// <summary>
            /// Statické relace grupy Entries - tabulky řádků.
            /// </summary>
            public class Entries
            {
                /// <summary>
                /// Materiálový list 
                /// </summary>
                public const string MaterialovyList = "materialovy_list";
                /// <summary>
                /// Vlastnost zkoušky 
                /// </summary>
                public const string VlastnostZkousky = "vlastnost_zkousky";
                /// <summary>
                /// Hodnota měření 
                /// </summary>
                public const string HodnotaMereni = "hodnota_mereni";
                /// <summary>
                /// Hodnota měření atest 
                /// </summary>
                public const string HodnotaMereniAtest = "hodnota_mereni_atest";
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using Noris.Srv;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Definovaná zkouška
    /// </summary>
    public class DefinovanaZkouskaInst : Noris.Srv.NrsInstance
    {
        public const int CisloTridy = 22663;

        #region Událostmi řízené metody instance
        protected override void FormDataChanged (Noris.Srv.FormDataChangedEventArgs e) {
			// The template, the document, the source document and the row test result are only
			// filled by code or through the template, so they are locked on the form.
			Master.Form.ColumnStaticRelationProtect(StaticRelations.Master.Vzor, true);
			Master.Form.ColumnStaticRelationProtect(StaticRelations.Master.FormOnly.Doklad, true);
			Master.Form.ColumnStaticRelationProtect(StaticRelations.Master.FormOnly.DokladZdroj, true);

			// A test result is created, copied or updated only by this class, never typed in by
			// the user.
			Entries.Form.ColumnStaticRelationProtect(StaticRelations.Entries.VysledekZkousky, true);
		}

		/// <summary>
		/// A duplicated sheet would otherwise point at the same test result records as its source.
		/// Each linked result is therefore copied, and the copy is linked to the row. Rows with 0
		/// stay without a result.
		/// </summary>
		protected override void DuplicateAfter (Noris.Srv.DuplicateEventArgs e) {
			for (int row = 0; row < Entries.RowCount(); row++) {
				int vysledekZkousky = Entries.GetRelation(row, StaticRelations.Entries.VysledekZkousky);

				if (vysledekZkousky > 0) {
					DataContainer.SetRelation(Entries, row, StaticRelations.Entries.VysledekZkousky, Noris.Cyvelin.Zkouska.VysledekZkouskyInst.DuplicateVysledekZkousky(vysledekZkousky));
				}
			}
		}
		/// <summary>
		/// Relation filling and the pre-change checks are shared with the template class, so the
		/// sheet and its template behave alike. Any change there affects both.
		/// </summary>
		protected override void RelationFill (Noris.Srv.RelationFillEventArgs e) {
			DefinovanaZkouskaVzorInst.SharedRelationFill(e, this);
		}

		protected override void RelationChangedBefore (Noris.Srv.RelationChangedEventArgs e) {
			DefinovanaZkouskaVzorInst.SharedRelationChangedBefore(e, this);
		}

		protected override void ItemButtonClicked (Noris.Srv.ItemButtonClickedEventArgs e) {
			if (e.ActualDs == Master) {

			} else if (e.ActualDs == Entries) {
				switch (e.ActualItem) {
					case Attributes.Entries.FormOnly.ButtonPozadovaneHodnoty:
						// The required values button on a row is handled by the template class's
						// code.
						DefinovanaZkouskaVzorInst.HandleButtonPozadovaneHodnoty(e, this);
						break;
				}
			}
		}

		protected override void CheckBeforeUpdate (Noris.Srv.UpdateEventArgs ea) {

		}

		/// <summary>
		/// Runs after the update because the query reads the saved rows from the database. Before
		/// the update, the database would still hold the previous row values.
		/// </summary>
		protected override void UpdateAfter (Noris.Srv.UpdateEventArgs ea) {
			UpdateVysledekZkousky();
		}

		#endregion Událostmi řízené metody instance

		/// <summary>
		/// Pro řádky, jejichž zkouška, norma nebo provedení měření se liší od navázaného výsledku zkoušky, aktualizuje výsledek zkoušky.
		/// </summary>
		private void UpdateVysledekZkousky () {
			var cisloTridyParam = RecordNumber.ToDbParameter("DefinovanaZkouska");
			string subSQL = $@"
                SELECT
	                dzp.{StaticRelations.Entries.VysledekZkousky},
	                dzp.{StaticRelations.Entries.Zkouska},
	                dzp.{StaticRelations.Entries.Norma},
	                dzp.{StaticRelations.Entries.ProvedeniMereni}
                FROM {ClassInfo.EntriesTable} dzp
	                JOIN {Noris.Repo.Classes.GetInfo(22672).MasterTable} vz ON vz.cislo_nonsubjektu = dzp.{StaticRelations.Entries.VysledekZkousky}
                WHERE dzp.{Attributes.Entries.System.RecordNumber} = {cisloTridyParam}
	                AND EXISTS (
		                SELECT
                            dzp.{StaticRelations.Entries.Zkouska},
                            dzp.{StaticRelations.Entries.Norma},
                            dzp.{StaticRelations.Entries.ProvedeniMereni}
		                EXCEPT
		                SELECT
                            vz.{StaticRelations.Entries.Zkouska},
                            vz.{StaticRelations.Entries.Norma},
                            vz.{StaticRelations.Entries.ProvedeniMereni}
	                )";

			Datastore ds = SqlSelect.RetrieveDatastore(subSQL, cisloTridyParam);

			foreach (DataRow row in ds.Rows) {
				Noris.Cyvelin.Zkouska.VysledekZkouskyInst.CreateUpdateVysledekZkousky(
					Datastore.GetRelation(row, StaticRelations.Entries.VysledekZkousky),
					Datastore.GetRelation(row, StaticRelations.Entries.Zkouska),
					Datastore.GetRelation(row, StaticRelations.Entries.Norma),
					Datastore.GetRelation(row, StaticRelations.Entries.ProvedeniMereni)
				);
			}
		}

		#region Statické metody instance
		/// <summary>
		/// Definovaná zkouška pro vzor nakupované plasty.
		/// </summary>
		/// <param name="druhPlastu">druh plastu</param>
		/// <returns>číslo záznamu instance</returns>
		internal static int CreateDefinovanaZkouskaNakup (int druhPlastu) {
			// Looks up the purchase template (type "N") for the given plastic kind in the template
			// class 22662.
			var druhPlastuParam = druhPlastu.ToDbParameter("DruhPlastu");
            var typParam = "N".ToDbParameter("Typ");
            
			string subSQL = $@"
                SELECT
	                {Attributes.Master.System.RecordNumber}
                FROM {Noris.Repo.Classes.GetInfo(DefinovanaZkouskaVzorInst.CisloTridy).MasterTable} dzvh
                WHERE dzvh.{StaticRelations.Master.DruhPlastu} = {druhPlastuParam}
	                AND dzvh.typ = {typParam}";

			// Returns 0 when no template exists, and then an empty sheet without a template is
			// created. There is no ORDER BY, so if several templates match, the number comes from
			// whichever row the database returns first.
			int vzor = SqlSelect.GetValue<int>(subSQL, 0, druhPlastuParam, typParam);

            return CreateDefinovanaZkouska(vzor);
		}

		/// <summary>
		/// Creates and saves a new sheet in the first folder of the class and returns its record
		/// number. When vzor is 0 or less, only an empty header is saved, with no template, plastic
		/// kind or rows.
		/// </summary>
		internal static int CreateDefinovanaZkouska (int vzor) {
			int currRecordNumber = 0;
			using (var currInst = NrsInstance.GetInstance(CisloTridy, Repo.Classes.GetClassFirstFolder(CisloTridy)))
			using (var vzorInst = NrsInstance.GetInstance(DefinovanaZkouskaVzorInst.CisloTridy)) {
                // Reset prepares an empty record before any relations are set on it.
                currInst.Reset();

				if (vzor > 0) {
					vzorInst.Retrieve(vzor);
					currInst.DataContainer.SetRelation(currInst.Master, 0, StaticRelations.Master.Vzor, vzor);
					// The plastic kind is taken from the template, so it cannot differ from the
					// template it was built from.
					currInst.DataContainer.SetRelation(currInst.Master, 0, StaticRelations.Master.DruhPlastu, vzorInst.Master.GetRelation(0, StaticRelations.Master.DruhPlastu));

                    //Z vzoru převzít atributy pro řádky.
                    var atributyKPrenasteni = new List<(string atributCurr, string atributVzor)> {
                        (StaticRelations.Entries.Zkouska, StaticRelations.Entries.Zkouska),
                        (StaticRelations.Entries.Norma, StaticRelations.Entries.Norma),
                        (StaticRelations.Entries.ProvedeniMereni, StaticRelations.Entries.ProvedeniMereni),
                        (StaticRelations.Entries.PodminkaMereni, StaticRelations.Entries.PodminkaMereni),
                        (StaticRelations.Entries.Organizace, StaticRelations.Entries.Organizace)
                    };

					// Each template row produces exactly one new sheet row, in the template's row
					// order.
					foreach (DataRow s in vzorInst.Entries.Rows) {
						int nr = currInst.NewEntry();

						// Every relation in the list is copied as-is, including 0 for relations
						// left empty in the template.
						foreach (var (atributCurr, atributVzor) in atributyKPrenasteni) {
                            currInst.DataContainer.SetRelation(currInst.Entries, nr, atributCurr, Datastore.GetRelation(s, atributVzor));
						}

						int vysledekZkousky = Datastore.GetRelation(s, StaticRelations.Entries.VysledekZkousky);

						// The template's test result is copied rather than linked. Otherwise
						// results entered on the sheet would change the template and every other
						// sheet built from it.
						if (vysledekZkousky > 0) {
							int newVyslekZkousky = Noris.Cyvelin.Zkouska.VysledekZkouskyInst.DuplicateVysledekZkousky(vysledekZkousky);
							currInst.DataContainer.SetRelation(currInst.Entries, nr , StaticRelations.Entries.VysledekZkousky, newVyslekZkousky);
						}
					}
				}

				// The record number is only valid after Update, so it is read after saving and
				// before the instance is disposed.
				currInst.Update();
				currRecordNumber = currInst.RecordNumber;
            }
            
            return currRecordNumber;
        }

        /// <summary>
        /// Copies an existing sheet, saves the copy and returns its new record number. It returns 0
        /// only if no record number is assigned on save.
        /// </summary>
        internal static int DuplicateDefinovanaZkouska (int definovanaZkouska) {
            int recordNumber = 0;
            using (var currInst = NrsInstance.GetInstance(CisloTridy)) {
                currInst.Duplicate(definovanaZkouska);
                currInst.Update();

                recordNumber = currInst.RecordNumber;
            }

            return recordNumber;
        }
		#endregion Statické metody instance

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

				public class FormOnly
				{
                    public const string ButtonPozadovaneHodnoty = "button_pozadovane_hodnoty";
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
				/// Druh plastu
				/// </summary>
				public const string DruhPlastu = "druh_plastu";
				/// <summary>
				/// Statické systémové relace objektu.
				/// </summary>
				public class System
				{
					/// <summary>
					/// Pachatel - Uživatel, který naposledy modifikoval záznam.
					/// </summary>
					public const string ModifiedBy = "pachatel";
					/// <summary>
					/// Owner - Uživatel, který vytvořil záznam.
					/// </summary>
					public const string CreatedBy = "created_by";
				}
				/// <summary>
				/// Doklad, doklad zdroj.
				/// Zrušeno! Nahrazeno UDA SV na tento záznam z dokladů.<br/>
				/// Původní atributy Doklad, Doklad Zdroj standardu, jsou i tak stále<br/>
				/// vyplňovány z GUI a obsahují poslední zadanou hodnotu do této instance.
				/// </summary>
				[Obsolete("Zrušeno! Nahrazeno UDA SV na tento záznam z dokladů.", true)]
				public const string Doklad = "doklad";

                /// <summary>
                /// Podle jakého vzoru byla zkouška vygenerována
                /// </summary>
                public const string Vzor = "vzor";

				/// <summary>
				/// Třída obsahující relace atributů, které se berou z GUI.<br/>
				/// Původní stav z jedné grupy. <br/>
				/// Position: 0.
				/// </summary>
				public class FormOnly
				{
					/// <summary>
					/// Původní atribut Doklad standardu, je stále vyplňován z GUI<br/>
					/// a obsahuje poslední zadanou hodnotu do této instance.
					/// </summary>
					public const string Doklad = "doklad";
					/// <summary>
					/// Původní atribut Doklad Zdroj standardu, je stále vyplňován z GUI<br/>
					/// a obsahuje poslední zadanou hodnotu do této instance.
					/// </summary>
					public const string DokladZdroj = "doklad_zdroj";
				}
			}
			/// <summary>
			/// Statické relace grupy Entries - tabulky řádků.
			/// </summary>
			public class Entries
			{
				/// <summary>
				/// Zkouška
				/// </summary>
				public const string Zkouska = "zkouska";
				/// <summary>
				/// Norma
				/// </summary>
				public const string Norma = "norma";
				/// <summary>
				/// Provedení měření
				/// </summary>
				public const string ProvedeniMereni = "provedeni_mereni";

				/// <summary>
				/// Podmínka měření
				/// </summary>
				public const string PodminkaMereni = "podminky_mereni";

				/// <summary>
				/// Organizace
				/// </summary>
				public const string Organizace = "organizace";

				/// <summary>
				/// Výsledek zkoušky
				/// </summary>
				public const string VysledekZkousky = "vysledek_zkousky";
			}
		}
	}
}

/*
 * Builds one new soupiska from the selected general soupiska records of class 210 or 211, which
 * must all belong to one warehouse. Init checks that the selection is not empty and that there is
 * at most one distinct sklad, and stores it in _sklad. VystaveniSoupisky finds the single record
 * related to that warehouse, starts a new record from its instance, and links each source record.
 * It then copies every source entry with its origin and a running line number. Handlers of
 * VystaveniSoupiskyUpdateBeforeEvent can change the instance before it is saved. It is saved only
 * if it has entries, and its number is returned in ResultSet.
 */
using System;
using System.Collections.Generic;
using Noris.Repo;
using Noris.Srv;
using Noris.UI;
using Noris.UI.DataForm;
using Noris.UI.Window;
namespace Noris.Cyvelin.WMS
{
    ///<summary>
    ///Výstavení soupisky pro zvolené obecné soupisky
    ///</summary>
    public class VystaveniSoupiskyWmsCwl : NrsCowley
    {
		/// <summary>
		/// Warehouse shared by all selected records, set by Init.
		/// </summary>
		private int _sklad;

		#region Public
		///<summary>
		/// Vystaveni Soupisky
		///</summary>
		public void VystaveniSoupisky()
		{
			try
			{
				DbTransaction.Current.Begin();

				int soupiskaCislo;
				// Class 210 uses relation 23019 and class 211 uses 23018. Any other class leaves
				// 0, which is reported as an error.
				switch(this.RecordNumbersClassNumber)
				{
					case 210:
						soupiskaCislo = 23019;
						break;
					case 211:
						soupiskaCislo = 23018;
						break;
					default:
						soupiskaCislo = 0;
						break;
				}
				if (soupiskaCislo == 0)
					Message.Error("GatWMS022249", Repo.Classes.GetName(RecordNumbersClassNumber));

				Int32Array recordsNrArray;
				int recordsCount;				
				// Exactly one record must be related to the warehouse on the left side through the
				// chosen relation.
				recordsCount = SqlSelect.GetRecordsForRelation(soupiskaCislo, _sklad, RelationSide.Left, out recordsNrArray);
	
				if (recordsCount != 1)	//neexistuje nebo je jich víc
					Message.ErrorWithContext(0, 0, _sklad, "GatWMS022006", soupiskaCislo);

				// The class 479 instance is opened with the number found above.
				NrsInstance soupiskaInst = (NrsInstance)NrsInstance.GetInstance(479, recordsNrArray[0]);

				//uživatel si chce založit novou
				soupiskaInst.Reset();
				
				// The sklad relation is set only for a positive warehouse number.
				if (_sklad > 0)
					soupiskaInst.DataContainer.SetRelation(soupiskaInst.Master, 0, "sklad", _sklad);
					

				NrsInstance obecnaSoupiskaInst = (NrsInstance)NrsInstance.GetInstance(this.RecordNumbersClassNumber, this.FolderNumber);

				foreach(int rn in (List<int>) this.RecordNumbers)
				{
					obecnaSoupiskaInst.Retrieve(rn);														

					// Relation 23020 links the new soupiska to each source record.
					soupiskaInst.MasterRelations.AddRelation(23020, rn, RelationSide.Left);

					List<int> pohybPolozkaAList = new List<int>();


					// Entry object numbers are read before Duplicate is called, and these are what
					// the copied rows get as pohyb_polozka.
					for (int i = 0; i < obecnaSoupiskaInst.Entries.Rows.Count; i++)
						pohybPolozkaAList.Insert(i, Datastore.GetItemInt32(obecnaSoupiskaInst.Entries.Rows[i], "cislo_objektu"));


					obecnaSoupiskaInst.Duplicate();

					for (int i = 0; i < obecnaSoupiskaInst.Entries.Rows.Count; i++)
					{
						Datastore.CopyRow(obecnaSoupiskaInst.Entries.Rows[i], soupiskaInst.Entries);

						int lastRow = soupiskaInst.Entries.Rows.Count - 1;

						soupiskaInst.Entries.SetItem(lastRow, "pohyb", rn);
						soupiskaInst.Entries.SetItem(lastRow, "pohyb_polozka", pohybPolozkaAList[i]);
						// Line numbers run on across all sources. For example, 2 entries from the
						// first record and 3 from the second are numbered 1 to 5.
						soupiskaInst.Entries.SetItem(lastRow, "cislo_radky", soupiskaInst.Entries.Rows.Count);
						soupiskaInst.Entries.SetItem(lastRow, "cislo_radky_vychozi", soupiskaInst.Entries.Rows.Count);
						soupiskaInst.Entries.SetItem(lastRow, "typ", soupiskaInst.Master.GetItemString(0, "typ"));
					}
				}

				if (this.VystaveniSoupiskyUpdateBeforeEvent != null)
				{
					VystaveniSoupiskyArgs vsArgs = new VystaveniSoupiskyArgs(soupiskaInst);

					this.VystaveniSoupiskyUpdateBeforeEvent(this, vsArgs);
				}

				//update jen pokud je něco na zobrazení
				if (soupiskaInst.Entries.Rows.Count > 0)
					soupiskaInst.Update();
				else
					Message.Warning("GatWMS022253");

				DbTransaction.Current.SetComplete();

				//výpis novýc nebo upravených soupisek
				if (soupiskaInst.RecordNumber > 0)
					ResultSet.Add(soupiskaInst.RecordNumber);
			}				
			catch (NrsException)
			{
				// An NrsException is swallowed at the top level and rethrown only inside a nested
				// transaction, so the outer transaction can see it.
				if (DbTransaction.Current.IsNested)
					throw;
			}
			finally
			{
				DbTransaction.Current.End();
			}
		}

		#endregion								

		#region Protected
		/// <summary> 
		/// Inicializace
		/// </summary> 		
		protected override void Init(InitEventArgs e)
		{						
			if(this.RecordNumbers.Count == 0)
				Message.Error("GatWMS022007");

			Int32Array nr;//array skaldů
			int	numberOfRows;//počet výsledných řádků pro skladní kontrolu

			// Collects the distinct warehouses of the selected records from lcs.sk_hlavicka; more
			// than one is an error.
			numberOfRows = SqlSelect.GetInt32Array("SELECT distinct sklad FROM lcs.sk_hlavicka WHERE cislo_subjektu in(" + Format.ToSql(this.RecordNumbers) + ")"
								   , out nr);

			if (numberOfRows > 1)
				Message.Error("GatWMS022248");

			this._sklad = nr[0];
		}

		#endregion	

		/// <summary>
		/// Event se spustí před update soupisky.
		/// </summary>
		public event EventHandler<VystaveniSoupiskyArgs> VystaveniSoupiskyUpdateBeforeEvent;

		#region Sub Classes
		/// <summary>
		/// Převzorek pro event zasílaný VystaveniSoupisky metodou.
		/// </summary>
		public class VystaveniSoupiskyArgs : EventArgs
		{
			#region Public
			/// <summary>
			/// Soupiska vystavena metodou VystaveniSoupisky pro úkol "Výstavení soupisky pro zvolené obecné soupisky".
			/// </summary>
			public NrsInstance ObecnaSoupiskaInst { get; set; }
			#endregion

			#region Internal
			/// <summary>
			/// The property set here carries the soupiska being built, not one of the source
			/// records.
			/// </summary>
			internal VystaveniSoupiskyArgs(NrsInstance instance)
			{
				this.ObecnaSoupiskaInst = instance;
			}
			#endregion
		}
		#endregion
	}
}

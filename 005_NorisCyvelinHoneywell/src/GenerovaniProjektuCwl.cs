using System;
using Noris.Srv;
using static Noris.Srv.PrintPages;
using Noris.UI.DataForm;
using Noris.UI;

namespace Noris.Cyvelin.Honeywell
{
	///<summary>
	/// CyvelinGenerovaniProjektuCwl
	///</summary>
	public class GenerovaniProjektuCwl : NrsCowley
	{
		/// <summary>
		/// Runs before the action; with no selected inquiry items Message.Error stops the function,
		/// so later code may assume RecordNumbers is not empty.
		/// </summary>
		protected override void Init(NrsCowley.InitEventArgs e)
		{
			if (RecordNumbers.Count == 0) Message.Error("GatHoney000001");
			Progress.Init(0, RecordNumbers.Length);
		}

		/// <summary>
		/// Inquiry instance of class 214 in the current folder; a fresh one is fetched before each
		/// retrieve so that changes from one step are not carried into the next.
		/// </summary>
		private NrsInstance GetInstanceObecnaPoptavka()
		{
			return (NrsInstance)NrsInstance.GetInstance(214, FolderNumber);
		}

		/// <summary>
		/// Cuts the entries query at its first WHERE and keeps only the selected items, so the
		/// transform copies just those rows. Relations get the same filter inserted after both
		/// WHERE keywords, each followed by AND to keep the old condition.
		/// </summary>
		private void ModifySelect(NrsInstance inst_poptavka)
		{
			string sql = inst_poptavka.Entries.GetSqlSelect();
			int pos = sql.IndexOf("WHERE", 0);
			if (pos > 0)
			{
				sql = sql.Substring(0, pos) + " WHERE lcs.sk_polozka.cislo_objektu in (" + Format.ToSql(RecordNumbers) + ")";
				inst_poptavka.Entries.SetSqlSelect(sql);
			}

			sql = inst_poptavka.EntriesRelations.GetSqlSelect();
			// IndexOf returns -1 when WHERE is missing, so pos becomes 4 and the check below never
			// fails; the filter is then inserted at offset 4.
			pos = sql.IndexOf("WHERE") + 5;
			if (pos > 0)
			{
				string s = " lcs.objektsubjekt.cislo_objektu in (" + Format.ToSql(RecordNumbers) + ") AND ";
				sql = sql.Insert(pos, s);

				// Searches after the first insertion, so the second WHERE found is a later one and
				// not the text just inserted.
				pos = sql.IndexOf("WHERE", pos) + 5;
				if (pos > 0)
					sql = sql.Insert(pos, s);

				inst_poptavka.EntriesRelations.SetSqlSelect(sql);
			}
		}

		public void vyst_projekt()
		{
			int subjekt = 0;
			try
			{
				DbTransaction.Current.Begin();

				NrsInstance instance;


				//najde subjekt pro nasledujici filtrovani
				int rest = SqlSelect.GetInt32Array("SELECT DISTINCT cislo_subjektu FROM lcs.sk_polozka " +
					" WHERE cislo_objektu IN (" + Format.ToSql(RecordNumbers) + ")", out Int32Array list);

				// All selected items must belong to one inquiry document; its number is the
				// subject retrieved below.
				if (rest == 1)
					subjekt = list[0];
				else
					Message.Error("Jsou označený položky náležející k více dokladům!");

				int obchPripPar = Params.GetItemInt32(0, "poradac_zakazek", 0);
				int aktPar = Params.GetItemInt32(0, "poradac_aktivit", 0);

				// Both targets are optional and chosen by their folder parameters; zero or less
				// skips that target.
				if (obchPripPar > 0)
				{
					instance = GetInstanceObecnaPoptavka();

					//uprava instance pridanim where na cislo_objektu 
					ModifySelect(instance);
					instance.Retrieve(subjekt);

					// Class 111 instance in the chosen folder; Reset clears it before the filtered
					// inquiry is transformed into it.
					NrsInstance newInstance = (NrsInstance)NrsInstance.GetInstance(111, obchPripPar);
					newInstance.Reset();
					instance.TransformInstance(newInstance);
					newInstance.Name = instance.Name;
					//naplneni nazvu zakazek (AUTOINC) aby byl nazev soucast XCZ exportu
					for (int i = 0; i < newInstance.Entries.Rows.Count; i++)
					{
						int zdroj = newInstance.Entries.GetItemInt32(i, "zdroj", 0);
						if (zdroj > 0)
							newInstance.Entries.SetItem(i, "nazev", SqlSelect.GetName(zdroj));
					}
					// The new record number only exists after Update, so the inquiry is linked to
					// it only afterwards.
					newInstance.Update();
					int id = newInstance.RecordNumber;

					//vytvoreni obch. pripadu z poptavek
					instance = GetInstanceObecnaPoptavka();
					instance.Retrieve(subjekt);
					instance.Master.SetItem(0, "obchodni_pripad", id);

					//propojeni polozek poptavky s obch.pripadem
					for (int i = 0; i < RecordNumbers.Length; i++)
					{
						// FindRow is given the item number as the search condition; each selected
						// item gets the new link.
						int nRow = instance.Entries.FindRow("cislo_objektu=" + Format.ToSql(RecordNumbers[i]));
						instance.Entries.SetItem(nRow, "obchodni_pripad", id);
					}
					instance.Update();
				}

				if (aktPar > 0)
				{
					instance = GetInstanceObecnaPoptavka();

					//uprava instance pridanim where na cislo_objektu 
					ModifySelect(instance);
					instance.Retrieve(subjekt);

					// Same flow as above, but the target is class 37 in the activity folder.
					NrsInstance newInstance = (NrsInstance)NrsInstance.GetInstance(37, aktPar);
					newInstance.Reset();
					instance.TransformInstance(newInstance);
					newInstance.Name = instance.Name;

					//naplneni nazvu zakazek (AUTOINC) aby byl nazev soucast XCZ exportu
					for (int i = 0; i < newInstance.Entries.Rows.Count; i++)
					{
						int zdroj = newInstance.Entries.GetItemInt32(i, "zdroj", 0);
						if (zdroj > 0)
							newInstance.Entries.SetItem(i, "nazev", SqlSelect.GetName(zdroj));
					}
					newInstance.Update();

					//vytvoreni aktivit z poptavek
					instance = GetInstanceObecnaPoptavka();
					instance.Retrieve(subjekt);
					// Read after Update above, so it holds the saved activity record number.
					int id = newInstance.RecordNumber;
					instance.Master.SetItem(0, "aktivita", id);

					//propojeni polozek poptavky s aktivitami
					for (int i = 0; i < RecordNumbers.Length; i++)
					{
						int nRow = instance.Entries.FindRow("cislo_objektu=" + Format.ToSql(RecordNumbers[i]));
						instance.Entries.SetItem(nRow, "aktivita", id);
					}
					instance.Update();
				}
				DbTransaction.Current.SetComplete();
			}
			catch (NrsException)
			{
				// The error is passed on and End in finally rolls back the uncommitted work, so the
				// user sees the message and the function does not end as a success.
				throw;
			}
			finally
			{
				DbTransaction.Current.End();
			}
		}
	}
}

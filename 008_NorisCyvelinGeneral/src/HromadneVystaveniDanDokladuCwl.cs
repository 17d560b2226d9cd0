/*
 * Issues tax documents in bulk for the selected records of this class. The run method takes the
 * record numbers and passes them through three filters. Each filter keeps the records that pass
 * and shows a warning listing the ones it drops. For each remaining record it then runs a
 * ZalohaDanovyDokladTvorbaDPCowley once per row of that cowley's UhradyDs, with its own
 * transaction per record and per run. Progress is shown per record, which relies on Init having
 * enabled progress first.
 */
using Noris.LCS.Base;
using Noris.LCS.Invoice;
using Noris.Repo;
using Noris.Srv;
using System;
using System.Data;

namespace Noris.Cyvelin.General
{
	public class HromadneVystaveniDanDokladuCwl : NrsCowley
	{
		#region Cowley code
		/// <summary>
		/// Turns progress reporting on so the per-record loop in HromadneVystaveniDanDokladu can
		/// report its steps.
		/// </summary>
		protected override void Init(NrsCowley.InitEventArgs e)
		{
			UseProgress = true;
			Progress.Init();
		}

		public void HromadneVystaveniDanDokladu()
		{
			if (RecordNumbers.Length == 0)
				Message.Error("LCSHEIQ000116");

			Int32Array rnZal = new Int32Array();
			// When every row is selected, the numbers are read by running RecordNumbersSelect
			// instead of using RecordNumbers.
			if (SelectedAllRows)
				SqlSelect.GetInt32Array(RecordNumbersSelect, ref rnZal);
			else
				rnZal = RecordNumbers;
			// The filters are chained, so a record dropped by one filter never reaches the later
			// ones and appears in only one warning. For example, a record with k_dispozici 0 is
			// reported under LCSHEIQ000117 only.
			rnZal = _GetRnsZalohKdeJeCastkaKDispoziciVetsiNezNula(rnZal);
			rnZal = _GetRnsZalohKtereVyhovujiZHlediskaKoduDPH(rnZal);
			rnZal = _GetRnsZalohKtereMajiVKonfiguraciPoradacDanDokladu(rnZal);
			if (rnZal.Length == 0)
			{
				Message.Error("LCSHEIQ000120");
			}

			// The range runs from 1 to the count, matching the i + 1 step passed with each
			// record's reference.
			Progress.Init(1, rnZal.Length);
			for (int i = 0; i < rnZal.Length; i++)
			{
				Progress.DoProgress(i + 1, SqlSelect.GetReference(rnZal[i]));
				_HromadneVystaveniDanDokladuSingle(rnZal[i]);
			}
		}
		#endregion

		#region Code
		/// <summary>
		/// Returns the records whose k_dispozici is above zero and warns about the rest. The result
		/// comes from the query, so its order is that of the SQL result, not of the input.
		/// </summary>
		private Int32Array _GetRnsZalohKdeJeCastkaKDispoziciVetsiNezNula(Int32Array rns)
		{
			if (rns.Length == 0)
			    return rns;

			string sql = "SELECT cislo_subjektu" +
				" FROM " + Classes.GetMasterTable(this.ClassNumber) +
				" WHERE " + Format.ToSqlCondition(rns, "cislo_subjektu") +
				"   AND k_dispozici > 0";

			Int32Array rnsOut = new Int32Array();
			SqlSelect.GetInt32Array(sql, ref rnsOut);

			// Works on a copy; removing every returned number leaves exactly the rejected ones for
			// the warning.
			Int32Array rnsIn = new Int32Array(rns);
			foreach (int item in rnsOut)
				rnsIn.RemoveValue(item);

			if (rnsIn.Length > 0)
				Message.Warning("LCSHEIQ000117", Globals.GetReferenceList(rnsIn));

			return rnsOut;
		}
		/// <summary>
		/// Records with fewer than two counted VAT rates pass unchanged. Records with two or more
		/// are kept only if nothing is drawn (odcerpano) and their single payment equals the total.
		/// For example, rates 1 and 3 counted gives 2, so the record is checked; rate 1 alone gives
		/// 1, so it is kept.
		/// </summary>
		private Int32Array _GetRnsZalohKtereVyhovujiZHlediskaKoduDPH(Int32Array rns)
		{
			if (rns.Length == 0)
				return rns;

			Int32Array rnsIn = rns;

			string sql = "SELECT FH.cislo_subjektu, FH.kod_dph1, FH.kod_dph2, FH.kod_dph3, FH.kod_dph4, " +
				"FH.zaklad1, FH.zaklad2, FH.zaklad3, FH.zaklad4, " +
				"FH.dan1, FH.dan2, FH.dan3, FH.dan4, " +
				"FH.kod_meny, FH.kod_tuz_mena, FH.odcerpano, FH.cena_celkem, FH.cena_celkem_mena " +
				"FROM " + Classes.GetMasterTable(this.ClassNumber) + " FH " +
				"WHERE " + Format.ToSqlCondition(rns, "FH.cislo_subjektu");
			Datastore ds = SqlSelect.RetrieveDatastore(sql);
			int rnZalohy = 0;
			int vyskytlySeRozdilneKodyDph;
			Int32Array rnsNotOk = new Int32Array();
			foreach (System.Data.DataRow r in ds.Rows)
			{
				vyskytlySeRozdilneKodyDph = 0;
				// A rate counts only with a code and a nonzero base plus tax; rates 3 and 4 are
				// checked only while fewer than two have been counted.
				if (!string.IsNullOrEmpty(Datastore.GetItemString(r, "kod_dph1")) &&
					(Datastore.GetItemDecimal(r, "zaklad1", 0) + Datastore.GetItemDecimal(r, "dan1", 0)) != 0)
					vyskytlySeRozdilneKodyDph = vyskytlySeRozdilneKodyDph + 1;
				if (!string.IsNullOrEmpty(Datastore.GetItemString(r, "kod_dph2")) &&
					(Datastore.GetItemDecimal(r, "zaklad2", 0) + Datastore.GetItemDecimal(r, "dan2", 0)) != 0)
					vyskytlySeRozdilneKodyDph = vyskytlySeRozdilneKodyDph + 1;
				if (vyskytlySeRozdilneKodyDph < 2)
				{
					if (!string.IsNullOrEmpty(Datastore.GetItemString(r, "kod_dph3")) &&
						(Datastore.GetItemDecimal(r, "zaklad3", 0) + Datastore.GetItemDecimal(r, "dan3", 0)) != 0)
						vyskytlySeRozdilneKodyDph = vyskytlySeRozdilneKodyDph + 1;
				}
				if (vyskytlySeRozdilneKodyDph < 2)
				{
					if (!string.IsNullOrEmpty(Datastore.GetItemString(r, "kod_dph4")) &&
						(Datastore.GetItemDecimal(r, "zaklad4", 0) + Datastore.GetItemDecimal(r, "dan4", 0)) != 0)
						vyskytlySeRozdilneKodyDph = vyskytlySeRozdilneKodyDph + 1;
				}

				// Only records that mix two or more rates go through the drawn-amount and payment
				// checks.
				if (vyskytlySeRozdilneKodyDph > 1)
				{
					bool zaznamNesplnujePodminky = false;
					rnZalohy = Datastore.GetItemInt32(r, "cislo_subjektu", 0);
					if (rnZalohy > 0)
					{
						//Zkontroluj, zda neni vycerpano.
						if (Datastore.GetItemDecimal(r, "odcerpano", 0) > 0)
							zaznamNesplnujePodminky = true;
						else
						{
							//Zkontroluj, zda zlohovana castka v cena_celkem resp. cena_celkem_mena je stejna
							//jako castka resp. castka_mena na platbě úhrady
							Datastore dsUlzohy = _GetUhradyZalohyDs(rnZalohy);
							// Exactly one payment row is required; none or several rejects the
							// record.
							if (dsUlzohy.Rows.Count != 1)
								zaznamNesplnujePodminky = true;
							else
							{
								// A foreign currency compares the currency amounts, otherwise the
								// domestic amounts.
								if (Currency.IsForeign(Datastore.GetItemString(r, "kod_meny"), Datastore.GetItemString(r, "kod_tuz_mena")))
								{
									if (Datastore.GetItemDecimal(r, "cena_celkem_mena", 0) != dsUlzohy.GetItemDecimal(0, "castka_mena", 0))
									    zaznamNesplnujePodminky = true;
								}
								else
								{
									if (Datastore.GetItemDecimal(r, "cena_celkem", 0) != dsUlzohy.GetItemDecimal(0, "castka", 0))
										zaznamNesplnujePodminky = true;
								}
							}
						}

						if (zaznamNesplnujePodminky)
						{
							// The record is dropped from the result and collected so that all
							// rejects are reported in one warning.
							rnsIn.RemoveValue(rnZalohy);
							rnsNotOk.Add(rnZalohy);
						}
					}
				}
			}

			if (rnsNotOk.Length > 0)
				Message.Warning("LCSHEIQ000118", Globals.GetReferenceList(rnsNotOk));

			return rnsIn;
		}
		/// <summary>
		/// Loads the payments whose hraz_dokl_subjekt is the given record. Because of isnull, a
		/// missing amount reads as 0, so it matches a zero total.
		/// </summary>
		private Datastore _GetUhradyZalohyDs(int rnZalohy)
		{
			string sql = "SELECT isnull(castka,0) castka, isnull(castka_mena,0) castka_mena " +
				"FROM " + MasterTables.Uhrady + " WHERE hraz_dokl_subjekt = " + Format.ToSql(rnZalohy);
			Datastore ds = SqlSelect.RetrieveDatastore(sql);
			return ds;
		}
		/// <summary>
		/// Keeps the records whose configuration row has poradac_dan_dokladu set; the row is joined
		/// on cislo_poradace. Because of the INNER JOIN, a record with no matching configuration
		/// row is also dropped and warned about.
		/// </summary>
		private Int32Array _GetRnsZalohKtereMajiVKonfiguraciPoradacDanDokladu(Int32Array rns)
		{
			if (rns.Length == 0)
				return rns;

			string sqlPoradac = "SELECT FH.cislo_subjektu" +
				" FROM " + Classes.GetMasterTable(this.ClassNumber) + " FH INNER JOIN " + Classes.GetMasterTable(Classes.GetConfigClassNumber(this.ClassNumber)) + " FC ON FH.cislo_poradace = FC.cislo_poradace" +
				" WHERE " + Format.ToSqlCondition(rns, "FH.cislo_subjektu") +
				"   AND FC.poradac_dan_dokladu IS NOT NULL";

			Int32Array rnsOut = new Int32Array();
			SqlSelect.GetInt32Array(sqlPoradac, ref rnsOut);

			Int32Array rnsIn = new Int32Array(rns);
			foreach (int item in rnsOut)
				rnsIn.RemoveValue(item);
			if (rnsIn.Length > 0)
				Message.Warning("LCSHEIQ000119", Globals.GetReferenceList(rnsIn));

			return rnsOut;
		}
		/// <summary>
		/// Wraps one record in an outer transaction. It creates and initializes a cowley for the
		/// record's folder, then runs a cowley once per UhradyDs row, each in a nested transaction.
		/// </summary>
		private void _HromadneVystaveniDanDokladuSingle(int recordNumber)
		{
			try
			{
				DbTransaction.Current.Begin();
				ZalohaDanovyDokladTvorbaDPCowley cowley = (Noris.LCS.Invoice.ZalohaDanovyDokladTvorbaDPCowley)
					NrsCowley.GetCowley(this.ClassNumber, "vytvoreni_danoveho_dokladu", SqlSelect.GetFolderNumber(recordNumber), true);
				cowley.Initialize(recordNumber, this);
				for (int i = 0; i < cowley.UhradyDs.Rows.Count; i++)
				{
					try
					{
						DbTransaction.Current.Begin();
						// The first run reuses the cowley created above, whose UhradyDs gives the
						// row count. Each later run gets a freshly created and initialized cowley.
						if (i != 0)
						{
							cowley = (Noris.LCS.Invoice.ZalohaDanovyDokladTvorbaDPCowley)
								NrsCowley.GetCowley(this.ClassNumber, "vytvoreni_danoveho_dokladu", SqlSelect.GetFolderNumber(recordNumber), true);
							cowley.Initialize(recordNumber, this);
						}
						// The parameters must be set before ParamsOK and Run.
						_SetCowleyParamsDs(cowley);
						cowley.ParamsOK = true;
						cowley.Run();
						DbTransaction.Current.SetComplete();
					}
					catch (NrsException)
					{
						// Inside an enclosing transaction the error is rethrown. At the top level
						// it is swallowed so the remaining runs and records still proceed.
						if (DbTransaction.Current.IsNested)
							throw;
						// else continue execution
					}
					finally
					{
						DbTransaction.Current.End();
					}
				}
				// Commits the record only after all of its runs have finished without an escaping
				// exception.
				DbTransaction.Current.SetComplete();
			}
			catch (NrsException)
			{
				if (DbTransaction.Current.IsNested)
					throw;
				// else continue execution
			}
			finally
			{
				DbTransaction.Current.End();
			}
		}
		/// <summary>
		/// Sets both flags to "A" in parameter row 0.
		/// </summary>
		private static void _SetCowleyParamsDs(ZalohaDanovyDokladTvorbaDPCowley cowley)
		{
			cowley.ParamsDs.SetItem<string>(0, "prenaset_variabilni_symbol", "A");
			cowley.ParamsDs.SetItem<string>(0, "vytvorit_uhrady", "A");
		}
		#endregion
	}
}

/*
 * Creates one record of class 213 in the folder given by the "poradac" parameter and attaches the
 * selected records to it inside a database transaction. The ordering organisation comes from
 * relation 22292 of the first selected record. Every selected record must resolve to that same
 * organisation and must not yet have a relation 22240. Each record is then linked to the new
 * record through 22240, and it also gets a dynamic 22266 link when it has none. SetParams
 * preselects the folder when relation 22240 has exactly one folder, and CheckParams rejects a zero
 * folder.
 */
using System;
using Noris.Srv;

namespace Noris.Cyvelin.Honeywell
{
	/// <summary>
	/// EX_GAT_HONEYWELL_POSTA - Globalni akce v entite: Příjemky skladu (HR=203) 	Objednavka prepravy
	/// </summary>
	public class ObjednavkaPrepravyCwl : NrsCowley
	{
		#region override
		/// <summary>
		/// Inicializace akce
		/// </summary>
		/// <param name="e"></param>
		protected override void Init(NrsCowley.InitEventArgs e)
		{
			// An empty selection is rejected before the progress range is set.
			if (this.RecordNumbers.Count == 0) Message.Error("GatHoney000001");
			this.Progress.Init(0, this.RecordNumbers.Length);
		}

		protected override void CheckParams(NrsCowley.CheckParamsEventArgs e)
		{
			if (this.Params.GetItemInt32(0, "poradac", 0) == 0) Message.Error("Pořadač musí být zadán");
		}

		protected override void SetParams(SetParamsEventArgs e)
		{
			Int32Array folders;
			// The folder is preselected and ParamsOK set only when exactly one folder is
			// configured for relation 22240; otherwise the user must choose one.
			if (SqlSelect.GetInt32Array("SELECT cislo_poradace FROM lcs.vztahporadac WHERE cislo_vztahu=22240", out folders) == 1)
			{
				this.Params.SetItem<int>(0, "poradac", folders[0]);
				this.ParamsOK = true;
			}
			base.SetParams(e);
		}

		#endregion

		public void objednavka_prepravy()
		{
			try
			{
				// Begin is paired with End in the finally block; SetComplete is reached only after
				// Update succeeds.
				DbTransaction.Current.Begin();

				Int32Array findRecNull;
				int folder = this.Params.GetItemInt32(0, "poradac");
				NrsInstance pri = (NrsInstance)NrsInstance.GetInstance(213, folder);
				int subjekt = this.RecordNumbers[0];
				pri.Reset();

				// Only the first selected record decides the organisation, and it must have
				// exactly one 22292 relation.
				int retrieve = SqlSelect.GetRecordsForRelation(22292, subjekt, RelationSide.B, out findRecNull );
				if (!(retrieve==1)) Message.Error("GatHoney000080");

				int objednavatel_p = findRecNull[0];

				pri.Master.SetItem<int>(0, "organizace", objednavatel_p);
				pri.Master.SetItem<int>(0, "priorita", 0);

				// A single record on side A of relation 10713 is linked through 10781; zero or
				// several only produce a warning, and processing continues.
				retrieve = SqlSelect.GetRecordsForRelation(10713, objednavatel_p, RelationSide.A, out findRecNull);
				if (retrieve == 1)
				{
					pri.MasterRelations.AddRelation(10781, findRecNull[0], RelationSide.B);
				}
				else Message.Warning("GatHoney000083");

				int answer = 0;
				// Looks up the subject with reference '01' in folder 22076. When it is not found
				// as a single row, answer stays 0 and no 22266 links are added.
				retrieve = SqlSelect.GetInt32Array("SELECT cislo_subjektu FROM lcs.subjekty WHERE cislo_poradace=22076 and reference_subjektu='01'", out findRecNull); 
				if (retrieve == 1) answer = findRecNull[0];
				else Message.Warning("GatHoney000084");

				foreach (int s_subjekt in this.RecordNumbers)
				{
					retrieve = SqlSelect.GetRecordsForRelation(22240, s_subjekt, RelationSide.B, out findRecNull);
					// A record already linked through 22240 cannot be ordered again.
					if (retrieve >= 1) Message.Error("GatHoney000085");
					retrieve = SqlSelect.GetRecordsForRelation(22292, s_subjekt, RelationSide.B, out findRecNull);
					if (!(retrieve == 1)) Message.Error("GatHoney000086");
					if (!(objednavatel_p == findRecNull[0])) Message.Error("GatHoney000087");

					pri.MasterRelations.AddRelation(22240, s_subjekt, RelationSide.A);
					retrieve = SqlSelect.GetRecordsForRelation(22266, s_subjekt, RelationSide.B, out findRecNull);
					// A record that already has a 22266 relation keeps it and only triggers a
					// warning.
					if (retrieve > 0) Message.Warning("GatHoney000088");
					else if (answer > 0) SqlSelect.AddDynamicRelation(s_subjekt, answer, 22266, RelationSide.B);
				}

				pri.Update();
				DbTransaction.Current.SetComplete();
			}
			catch (NrsException)
			{
				// NrsException is rethrown only inside a nested transaction. At top level it stops
				// here, and End runs without SetComplete.
				if (DbTransaction.Current.IsNested)
				{
					throw;
				}
			}
			finally
			{
				DbTransaction.Current.End();
			}
		}
	}
}

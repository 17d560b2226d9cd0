using System;
using System.Collections;
using System.Data;
using Noris.Srv;
using Noris.Cyvelin.WMS;

namespace Noris.Cyvelin.WMS
{
	/// <summary>
	/// CWL procedura pro automatickou realizaci skladových smluv
	/// </summary>
	internal class RealizaceSmlouvyCwl : NrsCowley
	{
		/// <summary>
		/// Record numbers of source-document lines to be marked as fulfilled by the
		/// "oznac_jako_splneny" procedure once all line edits are saved.
		/// </summary>
		Int32Array _polozkyKLikvidaci = new Int32Array();
		/// <summary>
		/// Line number to reservation quantity for lines split off in _EditOnePodkladEntry; applied
		/// only after the first Update has given them line numbers.
		/// </summary>
		Hashtable _polozkyKRezervaci = new Hashtable();
		/// <summary>
		/// Line number to quantity the original line keeps after a split, equal to the summed
		/// contract quantity.
		/// </summary>
		Hashtable _polozkyKVyrizeni = new Hashtable();
		INrsInstance _smlouva;
		INrsInstance _podklad;

		protected override void Init(InitEventArgs e)
		{
			// Lines from stock cards of a type other than 'U' or 'S' must already have a location;
			// any that don't are listed and stop the whole run before any record is processed.
			string s = "select p.cislo_radky from lcs.sk_polozka p join lcs.kmenova_karta_skladu z on z.cislo_subjektu=p.zdroj where z.typ_kmen_karta not in ('U','S') and p.umisteni is null and p.cislo_subjektu in (" + Format.ToSql(this.RecordNumbers) + ")";
			SqlSelect.GetStringArray(s, out StringArray strings);
			if (strings.Count > 0)
				Message.Error("GatWMS022127", cString.MakeString(strings, ","));

			this.Progress.Init("Realizace smlouvy", 0, this.RecordNumbers.Count);
		}

		/// <summary>
		/// Hlavní metoda celé procedury
		/// </summary>
		public void RealizaceSmlouvy()
		{
			foreach (int recNum in this.RecordNumbers)
			{
				try
				{
					// Each contract runs in its own transaction, so a failure rolls back only that
					// contract and the loop moves on to the next one.
					DbTransaction.Current.Begin();
					this.Progress.DoProgressRelative(1);
					
					if (!_FolderCheck(recNum))
						Message.ErrorWithContext(this.RecordNumbersClassNumber, this.FolderNumber, recNum, "GatWMS022128");

					//Edit podkladu
					_EditPodkladEntries(recNum);

					//Realizovani smlouvy
					_RealizeContract(recNum);

					_CreateVnitroskPrevod(recNum);

					DbTransaction.Current.SetComplete();
				}
				catch (NrsException)
				{
					// An error in one contract is swallowed so the others still run, unless an
					// outer transaction exists, in which case it must see the failure.
					if (DbTransaction.Current.IsNested) throw;
				}
				finally
				{
					DbTransaction.Current.End();
				}
			}
			
		}

		#region Edit podkladu

		private void _EditPodkladEntries(int smlouva)
		{
			_polozkyKLikvidaci = new Int32Array();
			_polozkyKRezervaci.Clear();
			_polozkyKVyrizeni.Clear();
			_smlouva = NrsInstance.GetInstance(214);
			_smlouva.Retrieve(smlouva);

			Int32Array numArray;
			// The contract must be linked to exactly one source document through relation 22695;
			// none or several is an error.
			_smlouva.MasterRelations.GetRelations(22695, RelationSide.Second, out numArray);

			if (numArray.Count != 1) Message.Error("GatWMS023338");

			_podklad = NrsInstance.GetInstance(214);
			_podklad.Retrieve(numArray[0]);
			
			DsGroupVisitor dsgv = new DsGroupVisitor(_smlouva.Entries,
				new DsGroupEventHandler(_EditOnePodkladEntry), "pohyb_polozka", "cislo_radky");
			dsgv.Grouping();

			// Saved before the dictionaries are applied, so split-off lines exist in the source
			// document with their line numbers.
			_podklad.Update();

			for (int i = 0; i < _podklad.Entries.Rows.Count; i++)
			{
				int cisloRady = _podklad.Entries.GetItemInt32(i, "cislo_radky");
				if (_polozkyKRezervaci.ContainsKey(cisloRady))
					_podklad.Entries.SetItem(i, "pocet_rezervace", _polozkyKRezervaci[cisloRady]);
				if (_polozkyKVyrizeni.ContainsKey(cisloRady))
					_podklad.DataContainer.SetItem(_podklad.Entries, i, "pocet", _polozkyKVyrizeni[cisloRady]);
			}

			_podklad.Update();

			if (_polozkyKLikvidaci.Count > 0)
			{
				// Only the source-document lines the contract touched are marked fulfilled, and
				// only after both updates.
				using (INrsCowley likvidacePolozek = NrsCowley.GetCowley(_podklad.ClassNumber, "oznac_jako_splneny", _podklad.FolderNumber))
				{
					likvidacePolozek.Initialize(_polozkyKLikvidaci, this);
					likvidacePolozek.ParamsOK = true;
					likvidacePolozek.Run();
				}
			}
		}

		/// <summary>
		/// Funkce prochází položky pohybového dokladu a pokud nalezne aspoň jednu s položkou podkladu ve zdroji, nastaví jejího množství na množství zdroje
		/// a pokud je v položce podkladu vetší množství než v položce skl. dokladu, tak apdatuje položku originalu
		/// </summary>
		public void _EditOnePodkladEntry(DsGroupVisitor.DsGroupEventArgs e)
		{
			int cisloObj = Datastore.GetItemInt32(e.View[e.StartGroup].Row, "pohyb_polozka", 0);
			int zdroj = Datastore.GetItemInt32(e.View[e.StartGroup].Row, "zdroj", 0);
			// A group with no source-document line is allowed only when every stock card in it is
			// of type 'S' or 'U'.
			if (cisloObj == 0)
			{
				for (int i = e.StartGroup; i <= e.EndGroup; i++)
				{
					string typKmenKarta = SqlSelect.GetAttributeString(343, Datastore.GetItemInt32(e.View[i].Row, "zdroj", 0), "typ_kmen_karta", false);
					if (typKmenKarta.ToUpper() != "S" && typKmenKarta.ToUpper() != "U")
						Message.Error("GatWMS022129", Datastore.GetItemInt32(e.View[i].Row, "cislo_radky"));
				}
			}
			else
			{
				int rada = _podklad.Entries.FindRow("cislo_objektu=" + cisloObj.ToString());
				decimal pocetSmlouva = 0;
				//Cyklus jde přes skupinu ve starým datastoru a vypočítá sumu množství
				for (int i = e.StartGroup; i <= e.EndGroup; i++)
				{
					pocetSmlouva += Datastore.GetItemDecimal(e.View[i].Row, "pocet");
				}
				decimal rez = _podklad.Entries.GetItemDecimal(rada, "pocet_rezervace", 0);
				decimal pocet = _podklad.Entries.GetItemDecimal(rada, "pocet", 0);
				//Pokud je v položce podkladu větší množství než v položkách smlouvy, 
				//tak se položka duplikuje a nastaví se jí požadované množství
				if (pocet > pocetSmlouva)
				{
					_podklad.DataContainer.SetItem(_podklad.Entries, rada, "pocet_rezervace", 0);
					decimal pocetOld = _podklad.Entries.GetItemDecimal(rada, "pocet", 0);
					decimal pocetJOld = _podklad.Entries.GetItemDecimal(rada, "pocet_jednotka", 0);
					// Quantities are zeroed before duplicating so the copy starts empty, then
					// restored on the original.
					_podklad.Entries.SetItem(rada, "pocet", 0);
					_podklad.Entries.SetItem(rada, "pocet_jednotka", 0);
					int novaPol = Noris.Cyvelin.Srv.Globals.DuplicateEntry(_podklad, rada);
					_podklad.Entries.SetItem(rada, "pocet", pocetOld);
					_podklad.Entries.SetItem(rada, "pocet_jednotka", pocetJOld);
					//původní položce se vrátí množství a nová položka se nastaví na zbylé množství
					decimal newCRad = _podklad.Entries.GetItemDecimal(novaPol, "cislo_radky", -1);
					Message.Info("GatWMS022130", newCRad);
					_podklad.DataContainer.SetItem(_podklad.Entries, novaPol, "pocet_rezervace", 0);

					_podklad.DataContainer.SetItem(_podklad.Entries, novaPol, "pocet", pocet - pocetSmlouva);
					_polozkyKVyrizeni.Add(_podklad.Entries.GetItemInt32(rada, "cislo_radky"), pocetSmlouva);
					// The remaining reservation moves to the new line, never below zero.
					_polozkyKRezervaci.Add(_podklad.Entries.GetItemInt32(novaPol, "cislo_radky"), rez > pocetSmlouva ? rez - pocetSmlouva : 0);
				}

				// The original line's reservation is cleared in every case, because the contract
				// is about to be carried out against it.
				_podklad.Entries.SetItem(rada, "pocet_rezervace", 0);
				_polozkyKLikvidaci.Add(cisloObj);
			}
		}

		#endregion

		#region Realizace smlouvy

		private void _RealizeContract(int recNum)
		{
			//Realizovani smlouvy
			int folder = SqlSelect.GetFolderNumber(recNum);
			INrsCowley contractCowley = NrsCowley.GetCowley(214, "realizuj", folder);
			contractCowley.Initialize(recNum, this);
			contractCowley.ParamsOK = true;
			contractCowley.Run();

			//Zrušení rezervace
			contractCowley = NrsCowley.GetCowley(214, "rezervace_pop", folder);
			contractCowley.Initialize(recNum, this);
			contractCowley.ParamsOK = true;
			contractCowley.Run();

			//Pokud smlouva zustala nevyřízena, tak dojde k chybě
			_smlouva.Retrieve(recNum);
			// After carrying out the contract and cancelling its reservations, any line where the
			// reservation differs from the quantity means the contract was not fully settled.
			int poz = _smlouva.Entries.Find("pocet_rezervace<>pocet");
			if (poz >= 0)
				Message.ErrorWithContext(214, this.FolderNumber, recNum, "GatWMS022131");
		}

		#endregion
		
		/// <summary>
		/// Metoda zajišdující realizaci vnitroskladového prevodu (pokud je u skladu přepravní server)
		/// </summary>
		private int _CreateVnitroskPrevod(int recNum)
		{
			int resNum = 0;
			int adresar = _GetVnitroskFolder(recNum);
			//Pokud by se nenasel adresář, tak musí být vyvolaná chyba
			if (adresar <= 0) Message.ErrorWithContext(this.RecordNumbersClassNumber, this.FolderNumber, recNum, "GatWMS022132");
			//Podklad na začatek
			Int32Array podklady = new Int32Array();
			foreach (DataRow row in _smlouva.Entries.Rows)
				podklady.Add(Datastore.GetItemInt32(row, "cislo_objektu"));
			if (podklady.Count > 0)
			{
				using (INrsCowley generace = NrsCowley.GetCowley(214, "generace_zapujcky", SqlSelect.GetFolderNumber(recNum)))
				{
					generace.Initialize(podklady, this);
					generace.Params.SetItem(0, "poradac_cispor", adresar);
					generace.ParamsOK = true;
					generace.Run();
					// Only the first created document is carried out; 0 means none was created and
					// the carrying out is skipped.
					resNum = generace.ResultSet.Count > 0 ? generace.ResultSet[0] : 0;
				}
				if (resNum > 0)
				{
					//Realizace dokladu
					using (INrsCowley realizace = NrsCowley.GetCowley(825, "realizace_dokladu", adresar))
					{
						realizace.Initialize(resNum, this);
						realizace.ParamsOK = true;
						realizace.Run();
					}
				}
			}
			return resNum;
		}

		/// <summary>
		/// Metoda vrací číslo složky dokladu pro nový vnitroskladový převod, který se založí u skladů
		/// které používají přepravní server. 
		/// </summary>
		private int _GetVnitroskFolder(int recNum)
		{
			string sql = "select top 1 (vs1.cislo_vztaz_subjektu) from lcs.sk_hlavicka sh left outer join lcs.vztahysubjektu vs1 " +
				"on vs1.cislo_vztahu=22703 and vs1.cislo_subjektu=sh.sklad where sh.cislo_subjektu=" + recNum.ToString();
			return Noris.Srv.SqlSelect.GetInt32(sql, 0);
		}

		bool _FolderCheck(int recNum)
		{
			string sql = "select count(*) from lcs.sk_hlavicka sh\r\n" +
				"join lcs.vztahysubjektu vs1 on vs1.cislo_vztahu=22709 and vs1.cislo_subjektu=sh.sklad and vs1.cislo_vztaz_subjektu=sh.cislo_poradace\r\n" +
				"where sh.cislo_subjektu=" + Format.ToSql(recNum);
			Message.Info("GatWMS022972" + sql);
			return SqlSelect.GetInt32(sql) > 0;
		}

	}
}

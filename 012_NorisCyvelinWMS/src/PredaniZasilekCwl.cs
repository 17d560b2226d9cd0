/*
 * Hands over the selected records in RecordNumbers to an expedition record of class 22388. Init
 * requires at least one selected record. SetParams pre-fills druh_prepravy through
 * DruhPrepravyZasilky, and RelationChangedAfter reconciles it with the chosen expedition.
 * PredaniZasilek then works inside one transaction. It creates or updates the expedition, moves it
 * to state 30 and links the records to it. For class 22351 it moves each record and its child
 * records to state 30 and sums their weight. Finally it applies the transport type and user state
 * to the related class 211 documents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Noris.Srv;
using Noris.Repo;
using static Noris.Repo.Classes;
using Noris.LCS.Base;
using Noris.UI.DataForm;

namespace Noris.Cyvelin.WMS
{

	internal class PredaniZasilekCwl : NrsCowley
	{
		protected override void Init(Noris.Srv.NrsCowley.InitEventArgs e)
		{
			// The checks only run outside configuration mode.
			if (!base.ConfigMode)
			{
				if (base.RecordNumbers.Count < 1)
					Message.Error("GatWMS022290");
			}
		}

		protected override void SetParams(Noris.Srv.NrsCowley.SetParamsEventArgs e)
		{
			if (!base.ConfigMode)
			{
				// A positive value is pre-filled. A value of -1 means the records hold mixed
				// values and only warns on the client. A value of 0 leaves the parameter
				// untouched.
				int druhPrepravy = DruhPrepravyZasilky(base.RecordNumbers);
				if (druhPrepravy > 0)
					base.DataContainer.SetRelation(Params, 0, "druh_prepravy", druhPrepravy);
				else if (druhPrepravy < 0 && IsClient)
					Message.Warning("GatWMS022379");
			}
		}

		protected override void CheckParams(Noris.Srv.NrsCowley.CheckParamsEventArgs e)
		{ }

		protected override void RelationFill(Noris.Srv.RelationFillEventArgs e)
		{
			switch (e.RelationData.RelationColumnName)
			{
				case "wms_expedice":
					// Offers only expeditions below state 30, the same limit PredaniZasilek
					// enforces by rejecting state 30 or higher.
					e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.wms_expedice_22.stav_expedice", "<", 30);
					break;
			}
		}

		protected override void RelationChangedAfter(Noris.Srv.RelationChangedEventArgs e)
		{
			switch (e.RelationData.RelationColumnName)
			{
				case "wms_expedice":
				case "druh_prepravy":
					// Reconciliation runs only in insert mode.
					if (e.InsertMode)
					{
						_PorovnejDruhPrepravy();
					}
					break;
			}
		}

		protected override void FormCodeTable(object dataForm, CodeTableEventArgs e)
		{
			switch (e.ActualItem)
			{
				// číselník pro vydané výdejky
				case "vydejky_uzivatelsky_stav":
					EditStyles.GetValuatedAttributes(211, 0, "lcs.sk_hlavicka.uzivatelsky_stav", ref e.CodeTable);
					break;
			}
		}

		/// <summary>
		/// Porovná druh přepravy s druhem přepravy vybrané expedice
		/// </summary>
		private void _PorovnejDruhPrepravy()
		{
			int wms_exp = Params.GetItemInt32(0, "wms_expedice", 0);
			if (wms_exp > 0)
			{
				// An empty parameter takes the expedition's value. A different nonzero parameter
				// is kept and only produces a warning.
				int druh_prep_exp = SqlSelect.GetAttributeInt32(22388, wms_exp, "druh_prepravy", false);
				if (druh_prep_exp > 0)
				{
					int druh_prep = Params.GetItemInt32(0, "druh_prepravy", 0);
					if (druh_prep == 0)
						base.DataContainer.SetRelation(Params, 0, "druh_prepravy", druh_prep_exp);
					else if (druh_prep != druh_prep_exp)
						Message.Warning("GatWMS022378");    // jiný druh přepravy
				}
			}
		}

		/// <summary>
		/// získá druh přepravy u zásilek - pokud ho všechny zásilky mají stejný, tak ho vrátí, jinak vrací 0, pokud nemají žádný, nebo -1, pokud jsou různé
		/// </summary>
		public static int DruhPrepravyZasilky(Int32Array zasilky)
		{
			int result = 0;
			if (zasilky.Count > 0)
			{
				string sql = string.Empty;
				// Only the first record's class is checked, and it picks the table for the whole
				// list. Any other class leaves sql empty, so the result stays 0.
				int cls_num = SqlSelect.GetClassNumber(zasilky[0]);
				if (cls_num == 22351)
				{
					sql = "select distinct isnull(druh_prepravy,0) from lcs.wms_zasilka_22 where cislo_subjektu in (" + Format.ToSql(zasilky) + ")";
				}
				else if (cls_num == 211)
				{
					sql = "select distinct isnull(druh_prepravy,0) from lcs.sk_hlavicka where cislo_subjektu in (" + Format.ToSql(zasilky) + ")";
				}
				if (!string.IsNullOrWhiteSpace(sql))
				{
					Int32Array res = null;
					int rows = SqlSelect.GetInt32Array(sql, ref res);
					// Because isnull maps null to 0 before distinct, {5,5} gives one row and
					// returns 5. {5,null} gives two rows and returns -1. All null gives one row
					// and returns 0.
					if (rows == 1)
						result = res[0];
					else if (rows > 0)
						result = -1;
				}
			}
			return result;
		}

		public void PredaniZasilek()
		{
			try
			{
				// Begin is paired with End in finally. SetComplete is reached only after every
				// step has run.
				DbTransaction.Current.Begin();
				int druhPrepravy = Params.GetItemInt32(0, "druh_prepravy", 0);
				int expCislo = Params.GetItemInt32(0, "wms_expedice", 0);
				using (var i = NrsInstance.GetInstance(22388, 22352))
				{
					// With no expedition chosen, Reset prepares a new record. Otherwise the
					// existing one is loaded and checked.
					if (expCislo == 0)
						i.Reset();
					else
					{
						i.Retrieve(expCislo);
						if (i.Master.GetItemInt32(0, "stav_expedice") >= 30)
							Message.Error("GatWMS022377");    // už je vydaná
					}
					if (druhPrepravy > 0 && druhPrepravy != i.Master.GetItemInt32(0, "druh_prepravy", 0))
						i.DataContainer.SetRelation(i.Master, 0, "druh_prepravy", druhPrepravy);
					i.DataContainer.SetItem(i.Master, 0, "datum_predani", Globals.GetDate());
					i.DataContainer.SetRelation(i.Master, 0, "predal", gCache.UserNumber);
					i.DataContainer.SetItem(i.Master, 0, "stav_expedice", 30);

					// The selected records are attached through relation 23583 before Update.
					// Update then supplies the record number, which a new expedition lacks until
					// then.
					i.MasterRelations.AddRelations(23583, RecordNumbers, RelationSide.B);
					i.Update();
					expCislo = i.RecordNumber;
				}
				Int32Array doklady = new Int32Array();
				if (RecordNumbersClassNumber == 22351)
				{
					decimal hmotnost = 0;
					foreach (int zasilka in RecordNumbers)
					{
						using (var i = NrsInstance.GetInstance(RecordNumbersClassNumber))
						{
							i.Retrieve(zasilka);
							hmotnost += i.Master.GetItemDecimal(0, "hmotnost", 0);
							// Each record must be in state 20 before it is moved to 30.
							if (i.Master.GetItemInt32(0, "stav_zasilky", 0) != 20)
								Message.ErrorWithContext(i.ClassNumber, i.FolderNumber, i.RecordNumber, "GatWMS022291", i.Reference, EditStyles.GetDisplayValue("stav_zasilky_wms", 20));    // musí být připravena k vyskladnění
							if (druhPrepravy > 0 && druhPrepravy != i.Master.GetItemInt32(0, "druh_prepravy", 0))
								i.DataContainer.SetRelation(i.Master, 0, "druh_prepravy", druhPrepravy);
							i.DataContainer.SetItem(i.Master, 0, "stav_zasilky", 30);
							i.Update();
							// nastavovat dávky není potřeba
							string sql = "select cislo_subjektu from lcs.wms_zasilka_22 where nadrizena_zasilka = " + Format.ToSql(zasilka);
							Int32Array subZasilky;
							SqlSelect.GetInt32Array(sql, out subZasilky);
							foreach (int subZas in subZasilky)
							{
								using (var i2 = NrsInstance.GetInstance(RecordNumbersClassNumber))
								{
									i2.Retrieve(subZas);
									i2.DataContainer.SetItem(i2.Master, 0, "stav_zasilky", 30);
									i2.Update();
								}
							}
							Int32Array docs;
							// Documents linked through relation 22431 are collected for the
							// document pass below.
							i.MasterRelations.GetRelations(22431, RelationSide.A, out docs);
							doklady.AddRange(docs);
						}
					}
					// The summed weight is written straight to the expedition after the loop, for
					// example 2.5 + 4 = 6.5.
					SqlSelect.SetAttribute(22388, expCislo, "celkova_hmotnost", AttributeTypes.DTDecimalNumber, hmotnost);
				}
				else if (RecordNumbersClassNumber == 211)
				{
					// For class 211, the selected records are themselves the documents.
					doklady = RecordNumbers;
				}
				// Duplicates are removed so that each document is updated and reported only once.
				doklady.RemoveDuplicity();

				// The transport type is pushed to documents only when this flag is "A". The user
				// state is applied only when it is non-empty.
				bool hromadnyDruhPrepravy = "A" == Params.GetItemString(0, "vydejky_druh_prepravy", "N");
				string uzivatelskyStav = Params.GetItemString(0, "vydejky_uzivatelsky_stav", "");
				foreach (int doklad in doklady)
				{
					using (var i = NrsInstance.GetInstance(211))
					{
						i.Retrieve(doklad);
						if (hromadnyDruhPrepravy && druhPrepravy > 0 && druhPrepravy != i.Master.GetItemInt32(0, "druh_prepravy", 0))
							i.DataContainer.SetRelation(i.Master, 0, "druh_prepravy", druhPrepravy);
						if (!String.IsNullOrEmpty(uzivatelskyStav) && uzivatelskyStav != i.Master.GetItemString(0, "uzivatelsky_stav", ""))
							i.DataContainer.SetItem(i.Master, 0, "uzivatelsky_stav", uzivatelskyStav);
						// Documents without changes are not saved.
						if (i.HasChanges)
							i.Update();
					}
					Message.InfoWithContext(SqlSelect.GetClassNumber(doklad), 0, doklad, "GatWMS022456", SqlSelect.GetReference(expCislo));   // Vygenerovaná přeprava: {0}
				}
				ResultSet.Add(expCislo);
				DbTransaction.Current.SetComplete();
			}
			catch (NrsException)
			{
				// The exception is rethrown only inside a nested transaction. Otherwise it stops
				// here, and End runs without SetComplete having been called.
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

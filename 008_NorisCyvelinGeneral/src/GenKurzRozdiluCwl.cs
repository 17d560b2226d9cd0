/*
 * Posts exchange-rate differences for one selected record as one new internal accounting document.
 * _GetData queries the record's currency rows against the rate list for the chosen date and rate
 * type, and computes each row's difference in SQL. GenKurzRozdilu then works inside a transaction:
 * _FillHlavicka resets and fills the header, and _FillPolozky adds a balancing pair of entries for
 * each nonzero difference. The document is then recalculated and saved, and its number goes to the
 * result set. gen_kurs_rozdilu sets an account exclusion list before running; vygenerovani_ocn_gat
 * runs without setting it.
 */
using System;
using Noris.LCS.Accounting;
using Noris.LCS.Base;
using Noris.Srv;
using Noris.UI.DataForm;

namespace Noris.Cyvelin.General;

[NrsCowley(77859, 22473)]
public class GenKurzRozdiluCwl : NrsCowley
{
	/// <summary>
	/// Set only by gen_kurs_rozdilu; while it is null or empty, _GetData adds no exclusion
	/// condition to its query.
	/// </summary>
	private StringArray _ExcludedAccounts;

	protected override void Init(NrsCowley.InitEventArgs e)
	{
		// The query and the warnings read only RecordNumbers[0], so a count other than one is
		// reported as an error.
		if (RecordNumbers.Count != 1)
		{
			Message.Error("GatGeneral000028");
		}
		base.Progress.Init();
	}

	protected override void SetParams(NrsCowley.SetParamsEventArgs e)
	{
		base.Params.SetItem(0, "datum", Globals.GetDate());
	}

	protected override void CheckParams(NrsCowley.CheckParamsEventArgs e)
	{
		if (base.Params.IsNull(0, "datum"))
		{
			Message.Error("GatGeneral000030");
		}
		if (base.Params.IsNull(0, "poradac_id"))
		{
			Message.Error("GatGeneral000031");
		}
		if (base.Params.IsNull(0, "typ_kurzu"))
		{
			Message.Error("GatGeneral000032");
		}
		// All four accounts are required because _FillPolozky picks one of them by row type and
		// the sign of the difference, and any of the four may be needed.
		if (base.Params.IsNull(0, "ucet_kurs_vynos") || base.Params.IsNull(0, "ucet_kurs_vynos2") || base.Params.IsNull(0, "ucet_kurs_ztrata") || base.Params.IsNull(0, "ucet_kurs_ztrata2"))
		{
			Message.Error("GatGeneral000033");
		}
	}

	protected override void FormCodeTable(object dataForm, CodeTableEventArgs e)
	{
		if (e.ActualItem == "typ_kurzu")
		{
			Noris.LCS.Base.Stores.DynamicEnumeration.ApplyCodeTable("DynEnum_LCS_0_typ_kurzu", e.CodeTable);
		}
	}

	protected override void RelationFill(RelationFillEventArgs e)
	{
		if (e.RelationData.RelationColumnName == "poradac_id")
		{
			// Limits the folder choice to class 33, the same class that _FillHlavicka instantiates
			// from the chosen folder.
			e.Omd.BrowseData.BigFilter.AddFilterExpression(0, "lcs.poradace.cislo_tridy", "lcs.poradace.cislo_tridy = " + 33);
		}
	}

	protected override void RelationData(RelationDataEventArgs e)
	{
		switch (e.RelationColumnName)
		{
		case "ucet_kurs_vynos":
		case "ucet_kurs_vynos2":
		case "ucet_kurs_ztrata":
		case "ucet_kurs_ztrata2":
			// The four account parameters share one lookup: the relation number is resolved by
			// their own column name under number 103.
			e.RelationNumber = Noris.Repo.Relations.GetNumber(103, e.RelationColumnName);
			break;
		}
	}

	public void gen_kurs_rozdilu()
	{
		// These values are matched against su.reference_subjektu in _GetData, so rows on these
		// accounts produce no entries.
		_ExcludedAccounts = new StringArray(new string[3] { "37901", "37801", "37301" });
		GenKurzRozdilu();
	}

	public void vygenerovani_ocn_gat()
	{
		// Leaves _ExcludedAccounts as it is, so no accounts are excluded unless the field was set
		// earlier on this instance.
		GenKurzRozdilu();
	}

	public void GenKurzRozdilu()
	{
		// Rows are read before the transaction begins. The progress range is the full row count,
		// although _FillPolozky advances progress only for rows it posts.
		Datastore ds = _GetData();
		base.Progress.Init(0, ds.RowCount());
		try
		{
			// A NrsException is reported as a warning at the top level, the transaction is not
			// completed and End rolls it back; inside a nested transaction it is rethrown so the
			// outer one decides.
			try
			{
				DbTransaction.Current.Begin();
				InternalAccDocInst idInst = _FillHlavicka();
				_FillPolozky(ds, ref idInst);
				// Recalculation runs only after all entry pairs have been added and before Update
				// saves the document.
				idInst.f_prepocet_dokladu();
				idInst.Update();
				base.ResultSet.Add(idInst.RecordNumber);
				DbTransaction.Current.SetComplete();
			}
			catch (NrsException ex)
			{
				if (DbTransaction.Current.IsNested)
				{
					throw;
				}
				Message.WarningWithContext(base.ClassNumber, base.FolderNumber, base.RecordNumbers[0], "%0", ex.Message);
			}
		}
		finally
		{
			// End runs on every path, including after the warning branch, where SetComplete was
			// never reached.
			DbTransaction.Current.End();
		}
	}

	private Datastore _GetData()
	{
		string excludedAccountsCondition = "";
		if (_ExcludedAccounts != null && _ExcludedAccounts.Count > 0)
		{
			// isnull turns a missing subject reference into '' before the comparison, so accounts
			// without a subject row are still compared.
			excludedAccountsCondition = "AND " + Format.ToSqlCondition(_ExcludedAccounts, Format.OperationType.Not, "isnull(su.reference_subjektu,'')");
		}
		// rozdil is the rate value of the foreign amount minus the local amount. For example, kurz
		// 25.10, pocet_meny 1, pocetmeny 100 and pocetkc 2500 give 2510 - 2500 = 10. With no rate
		// row for the date and type, kl and rozdil are null. For typ 'O', an account whose
		// charakter is 'A' maps to 'P' and any other account maps to 'Z'.
		string sql = "SELECT rs.cislo_uctu, rs.organizace, rs.utvar, rs.obchodni_pripad, rs.pz, rs.kod_meny, kl.cislo_subjektu kl, (case rs.typ when 'O' then (case u.charakter when 'A' then 'P' else 'Z' end) else rs.typ end) typ, (kl.kurz * rs.pocetmeny / kl.pocet_meny - rs.pocetkc) rozdil, rs.pocetkc FROM lcs.rs_data rs LEFT OUTER JOIN lcs.kurzovy_listek kl ON rs.kod_meny = kl.kod_meny   AND kl.kod_kurzu = " + Format.ToSql(base.Params.GetItemString(0, "typ_kurzu")) + "   AND kl.datum_listku = " + Format.ToSqlAsDate(base.Params.GetItemDateTime(0, "datum")) + " LEFT OUTER JOIN lcs.ucet u ON rs.cislo_uctu = u.cislo_subjektu AND rs.typ='O' LEFT OUTER JOIN lcs.subjekty su ON su.cislo_subjektu = u.cislo_subjektu WHERE rs.pocetkc <> 0 AND rs.pocetmeny <> 0 AND rs.cislo_rs =  " + Format.ToSql(base.RecordNumbers[0]) + excludedAccountsCondition;
		Datastore datastore = VD.VD.SqlSelect_RetrieveDatastore(sql);
		if (datastore.RowCount() == 0)
		{
			// An empty result is reported as an error before any transaction or document work
			// begins.
			Message.Error("GatGeneral000034");
		}
		return datastore;
	}

	private InternalAccDocInst _FillHlavicka()
	{
		// The folder parameter is used as the record number of a class 33 instance. Reset clears
		// it before this run fills the header.
		InternalAccDocInst idInst = (InternalAccDocInst)NrsInstance.GetInstance(33, base.Params.GetItemInt32(0, "poradac_id"));
		idInst.Reset();
		idInst.Master.SetItem(0, "poznamka", "Kurzové rozdíly ke dni " + Format.ToSql(base.Params.GetItemDateTime(0, "datum")));
		idInst.Master.SetItem(0, "datum_pripadu", base.Params.GetItemDateTime(0, "datum"));
		return idInst;
	}

	private void _FillPolozky(Datastore ds, ref InternalAccDocInst idInst)
	{
		// Numbers the entry pairs; only rows with a nonzero rounded difference increase it.
		int pairCount = 0;
		int counterAccount = 0;
		StringArray missingRateCurrencies = new StringArray();
		for (int i = 0; i < ds.RowCount(); i++)
		{
			// A row with no rate also has a null rozdil, which is read as zero below. Such a row
			// is only collected for the warning and posts nothing.
			if (ds.IsNull(i, "kl") && ds.GetItemDecimal(i, "pocetkc", decimal.Zero) != 0m)
			{
				missingRateCurrencies.AddWhenNotExists(ds.GetItemString(i, "kod_meny"));
			}
			// Rounds to two decimals before the zero test; for example, 0.004 rounds to 0 and the
			// row is skipped.
			decimal rozdil = Globals.Round(ds.GetItemDecimal(i, "rozdil", decimal.Zero), 2);
			if (rozdil == 0m)
			{
				continue;
			}
			string side;
			string counterSide;
			// Type P with a positive difference posts the row account on M and vynos2 on D, and
			// with a negative difference D and ztrata2. Any other type with a positive difference
			// posts D and ztrata, and with a negative difference M and vynos. For example, typ Z
			// with rozdil 10 gives the row account D 10 and ztrata M 10.
			if (ds.GetItemString(i, "typ") == "P")
			{
				if (rozdil > 0m)
				{
					side = "M";
					counterSide = "D";
					counterAccount = base.Params.GetItemInt32(0, "ucet_kurs_vynos2");
				}
				else
				{
					side = "D";
					counterSide = "M";
					counterAccount = base.Params.GetItemInt32(0, "ucet_kurs_ztrata2");
				}
			}
			else
			{
				if (rozdil > 0m)
				{
					side = "D";
					counterSide = "M";
					counterAccount = base.Params.GetItemInt32(0, "ucet_kurs_ztrata");
				}
				else
				{
					side = "M";
					counterSide = "D";
					counterAccount = base.Params.GetItemInt32(0, "ucet_kurs_vynos");
				}
			}
			pairCount++;
			int row = idInst.NewEntry();
			// The first entry books the row's own account. Each dimension is set only when the
			// query returned it.
			if (!ds.IsNull(i, "cislo_uctu"))
			{
				idInst.Entries.SetRelation(row, "cislo_ucet", ds.GetItemInt32(i, "cislo_uctu"));
			}
			if (!ds.IsNull(i, "organizace"))
			{
				idInst.Entries.SetRelation(row, "cislo_organizace", ds.GetItemInt32(i, "organizace"));
			}
			if (!ds.IsNull(i, "utvar"))
			{
				idInst.Entries.SetRelation(row, "cislo_utvar", ds.GetItemInt32(i, "utvar"));
			}
			if (!ds.IsNull(i, "obchodni_pripad"))
			{
				idInst.Entries.SetRelation(row, "obchodni_pripad", ds.GetItemInt32(i, "obchodni_pripad"));
			}
			idInst.Entries.SetItem(row, "castka", global::System.Math.Abs(rozdil));
			idInst.Entries.SetItem(row, "strana", side);
			idInst.Entries.SetItem(row, "parovaci_znak", ds.GetItemString(i, "pz"));
			idInst.Entries.SetItem(row, "kod_meny", ds.GetItemString(i, "kod_meny"));
			// Both entries share group pairCount + 1 and get consecutive line numbers; the first
			// pair gets group 2 and lines 3 and 4.
			idInst.Entries.SetItem(row, "skupina", pairCount + 1);
			idInst.Entries.SetItem(row, "cislo_radky", 2 * (pairCount + 1) - 1);
			idInst.Entries.SetItem(row, "poznamka", idInst.Master.GetItemString(0, "poznamka"));
			row = idInst.NewEntry();
			// The counter entry books the chosen parameter account with the same amount,
			// dimensions, matching sign and currency, and the opposite side.
			idInst.Entries.SetRelation(row, "cislo_ucet", counterAccount);
			if (!ds.IsNull(i, "organizace"))
			{
				idInst.Entries.SetRelation(row, "cislo_organizace", ds.GetItemInt32(i, "organizace"));
			}
			if (!ds.IsNull(i, "utvar"))
			{
				idInst.Entries.SetRelation(row, "cislo_utvar", ds.GetItemInt32(i, "utvar"));
			}
			if (!ds.IsNull(i, "obchodni_pripad"))
			{
				idInst.Entries.SetRelation(row, "obchodni_pripad", ds.GetItemInt32(i, "obchodni_pripad"));
			}
			idInst.Entries.SetItem(row, "castka", global::System.Math.Abs(rozdil));
			idInst.Entries.SetItem(row, "strana", counterSide);
			idInst.Entries.SetItem(row, "parovaci_znak", ds.GetItemString(i, "pz"));
			idInst.Entries.SetItem(row, "kod_meny", ds.GetItemString(i, "kod_meny"));
			idInst.Entries.SetItem(row, "skupina", pairCount + 1);
			idInst.Entries.SetItem(row, "cislo_radky", 2 * (pairCount + 1));
			idInst.Entries.SetItem(row, "poznamka", idInst.Master.GetItemString(0, "poznamka"));
			// Progress moves only after a pair is written, so skipped rows leave the bar short of
			// its range.
			base.Progress.DoProgressRelative(1);
		}
		if (missingRateCurrencies.Count > 0)
		{
			// Each currency appears once, because AddWhenNotExists was used when collecting them;
			// the list is joined with commas.
			Message.WarningWithContext(base.ClassNumber, base.FolderNumber, base.RecordNumbers[0], "K danému datu a typu kurzu se nedohledal kurzovní lístek pro měnu: %0", cString.MakeString(missingRateCurrencies, ","));
		}
	}
}

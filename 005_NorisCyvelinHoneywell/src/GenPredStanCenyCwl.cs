/*
 * For each selected price-list record, builds a predetermined price for its stock item and writes
 * it as a new predetermined-price record. The price combines the matching price-list row, a
 * formula and coefficients from the price-list header, a currency rate, a customs rate and a unit
 * conversion. SetParams defaults the date parameter and CheckParams rejects an empty one before
 * VypocetPSC runs. Each record gets its own transaction. Records with no matching row, a zero rate
 * or no unit conversion are skipped, and the closing message compares the priced count with the
 * selected count.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Noris.Srv;
using Noris.LCS.Base;
using Noris.LCS.Warehouse;

namespace Noris.Cyvelin.Honeywell
{
	#region GenPredStanCenyCwl

	class GenPredStanCenyCwl : NrsCowley
	{
		/// <summary>
		/// When one of these is false, other costs, transport or customs add nothing to the price;
		/// VypocetPSC sets all three to true before its loop.
		/// </summary>
		bool _PocitatOstatniNaklady, _PocitatDopravu, _PocitatSazbuCla;
		protected override void SetParams(NrsCowley.SetParamsEventArgs e)
		{
			// Defaults the date used to filter price-list rows and currency rates to the current
			// date.
			Params.SetItem(0, "zadane_datum", Noris.LCS.Base.Globals.GetDate());
		}

		protected override void CheckParams(NrsCowley.CheckParamsEventArgs e)
		{
			if(Params.IsNull(0, "zadane_datum"))
				Message.Error("Datum musí být zadáno!");
		} 
		
		/// <summary>
		/// Header data (formula, coefficients, rate) are loaded only when a row's header differs
		/// from lastNC, so consecutive records of one header reuse pocetni_vyraz, koef and pocmeny.
		/// </summary>
		public void VypocetPSC()
		{
			Progress.Init(0, 2*RecordNumbers.Count);
			// One predetermined-price instance serves every record; it is reset before each new
			// record is filled.
			uo_predem_stanovena_cena_inst ups = (uo_predem_stanovena_cena_inst)NrsInstance.GetInstance(783, 5489);
			_PocitatOstatniNaklady = true;
			_PocitatDopravu = true;
			_PocitatSazbuCla = true;
			decimal celniSazba = 0, kurz = Decimal.One, pocmeny = Decimal.One;
			string sql = "", kod_meny;
			
			string pocetni_vyraz="",typ_aktualizovane_ceny="";
			int cenova_uroven=0;
			decimal[] koef = new decimal[6];
			
			int lastNC = 0;
			int radka = 0;
			int i, j = 0;
			DateTime? zadane_datum = Params.GetItem<DateTime?>(0, "zadane_datum");
			
			for(i=0;i<RecordNumbers.Count;i++) {
				try {
					Progress.DoProgressRelative(1);
					// A skipped record (continue) still passes through finally, which ends its
					// transaction without SetComplete.
					DbTransaction.Current.Begin();
					// Fetches the active row of the selected item from a price list of usage type
					// '1', with the header currency and the other-cost and transport values from
					// the stock item's user data.
					sql=(	"select cp.cislo_subjektu, cp.cislo_radky, cp.zdroj, cp.merna_jednotka, cp.cena, cp.koncova_cena_jedn, uk.ostatni_naklady, uk.doprava, "+
						"hlav.kod_meny from lcs.cenik_polozka cp "+
						"join lcs.cenik_hlavicka hlav "+
						"on cp.cislo_subjektu = hlav.cislo_subjektu "+
						"left outer join lcs.uda_kmen uk "+
						"on uk.cislo_subjektu=cp.zdroj "+
						"left outer join lcs.kmenova_karta_skladu k "+
						"on k.cislo_subjektu = cp.zdroj "+
						"left outer join lcs.system_config sc "+
						"on 1 = 1 "+
						"where cp.cislo_objektu= " + RecordNumbers[i] +
						" and cp.stav = 'A' and hlav.typ_vyuziti_ceniku = '1'");
					if (zadane_datum.HasValue)
						sql += " and " + Format.ToSql(zadane_datum) + " between cp.datum_od and cp.datum_do";

					// The row's unit must equal the card's supplier unit, or the card's base unit
					// when none is set. The item must not already have a predetermined price, and
					// the price list must be linked to the card's current supplier. The header
					// currency, or the system currency when it is empty, must equal the supplier's
					// currency, which also falls back to the system currency.
					sql += " and"+
							" cp.merna_jednotka = isnull(k.merna_jednotka_dodavatel,k.merna_jednotka)"+ 
							" and not exists (select * from lcs.predem_stanovena_cena psc where psc.zdroj = cp.zdroj) " +														//nemám o zdroji už záznam v PSC
							" and exists " + 
							" (select * from lcs.vztahysubjektu v"+
							" where v.cislo_vztahu = 2861 and v.cislo_subjektu = cp.cislo_subjektu and v.cislo_vztaz_subjektu = k.aktualni_dodavatel)"+
							" and (case when isnull(hlav.kod_meny,'') = '' then sc.kod_meny else hlav.kod_meny end = " +
							"isnull((select s.reference_subjektu from lcs.subjekty s join lcs.vztahysubjektu v on v.cislo_vztahu = 22260 and v.cislo_vztaz_subjektu = s.cislo_subjektu where v.cislo_subjektu = k.aktualni_dodavatel),"+
							"sc.kod_meny))";
					Datastore ds = VD.VD.SqlSelect_CreateDatastore(sql);
					ds.Retrieve();
					// No qualifying row: the record is skipped and not counted.
					if(ds.RowCount()==0)
						continue;
					int zdroj = ds.GetItemInt32(0, "zdroj");
					int merna_jednotka = ds.GetItemInt32(0, "merna_jednotka");
					decimal cena = ds.GetItemDecimal(0, "cena", 0.0M);
					decimal koncova_cena_jedn = ds.GetItemDecimal(0, "koncova_cena_jedn", 0.0M);
					decimal ostatni_naklady = _PocitatOstatniNaklady ? ds.GetItemDecimal(0, "ostatni_naklady", 0.0M) : 0.0M;
					decimal doprava = _PocitatDopravu  ? ds.GetItemDecimal(0, "doprava", 0.0M) : 0.0M;
					radka = ds.GetItemInt32(0, "cislo_radky");
					int nc =ds.GetItemInt32(0, "cislo_subjektu");
					// Runs only for the first row of a new header.
					if(lastNC!=nc) {
						//vzorec

						sql = 	"select v.pocetni_vyraz, v.typ_aktualizovane_ceny,"; 
							
						sql += " v.vychozi_cenova_uroven vychozi_cenova_uroven"; 
						
						sql += 	" from lcs.nc_vzorec v " 
							+ "join lcs.vztahysubjektu vs on vs.cislo_vztaz_subjektu =v.cislo_subjektu and vs.cislo_vztahu=22244"
							+ " and vs.cislo_subjektu=" + Format.ToSql(nc);

						Datastore ds1 = VD.VD.SqlSelect_CreateDatastore(sql);
						// Any count other than exactly one linked formula is reported as an error
						// for this header.
						if(ds1.Retrieve() != 1)
							Message.ErrorWithContext(ClassNumber, FolderNumber, nc, "Nepodařilo se načíst právě jeden vzorec z DV 22244 na hlavičce záznamu.");
						pocetni_vyraz = ds1.GetItemString(0, "pocetni_vyraz");
						typ_aktualizovane_ceny = ds1.GetItemString(0, "typ_aktualizovane_ceny");
						cenova_uroven = ds1.GetItemInt32(0, "vychozi_cenova_uroven");

						// také koeficienty
				
						int kconstKoefTridy = 22245; 
						// Null or zero coefficients become neutral values: 1 for koef1 and koef2,
						// which multiply the price, and 0 for koef3 to koef5, which only add to
						// it.
						sql = 	"select"
							+" case when isnull(koef1,0) = 0 then 1 else koef1 end koef1, "
							+" case when isnull(koef2,0) = 0 then 1 else koef2 end koef2, "
							+" case when isnull(koef3,0) = 0 then 0 else koef3 end koef3, "
							+" case when isnull(koef4,0) = 0 then 0 else koef4 end koef4, "
							+" case when isnull(koef5,0) = 0 then 0 else koef5 end koef5 "
							+" from lcs.koeficient k"
							+" join lcs.vztahysubjektu vs on vs.cislo_vztaz_subjektu = k.cislo_subjektu and vs.cislo_vztahu="+ Format.ToSql(kconstKoefTridy)
							+" and vs.cislo_subjektu="+Format.ToSql(nc);

						Datastore ds2 = VD.VD.SqlSelect_CreateDatastore(sql);
						if(ds2.Retrieve() != 1)
							Message.ErrorWithContext(ClassNumber, FolderNumber, nc, "Nepodařilo se načíst koeficienty ze třídy koeficientů navázané na hlavičce záznamu v DV %0", kconstKoefTridy);

						koef[1] = ds2.GetItemDecimal(0, "koef1");
						koef[2] = ds2.GetItemDecimal(0, "koef2");
						koef[3] = ds2.GetItemDecimal(0, "koef3");
						koef[4] = ds2.GetItemDecimal(0, "koef4");
						koef[5] = ds2.GetItemDecimal(0, "koef5");

						//zjištění kurzu
						kod_meny = ds.GetItemString(0, "kod_meny", "");
						if(kod_meny=="") {
							kurz = 1;
						} else {
							// Takes the latest 'PK' rate marked for predetermined prices that is
							// valid on or before the date, divided by its currency amount; e.g.
							// 250 for 10 units gives 25.
							sql = "select top 1 k.kurz/k.pocet_meny from lcs.kurzovy_listek k "+
								"join lcs.uda_kurzovy_listek uda on uda.cislo_subjektu = k.cislo_subjektu and uda.kurs_pro_psc = 'A' " +
								"where k.kod_kurzu = 'PK' and k.kod_meny = " + Format.ToSql(kod_meny);
							if (zadane_datum.HasValue)  
								sql += " and datediff(day,k.platnost_od,"+ Format.ToSql(zadane_datum) + ") >= 0";

							sql += " order by k.platnost_od desc";
							kurz = SqlSelect.GetDecimal(sql, Decimal.Zero);
						}
						// A zero rate, which is also the default when no rate is found, skips the
						// row; lastNC stays unchanged, so the next row of the same header loads
						// everything again.
						if(kurz==0)	//převodní kurz je 0, nepočítáme
							continue;
						pocmeny = kurz;
						lastNC = nc;

					}
					
					//sazba cla
					if(_PocitatSazbuCla)
					{
						sql = 	"select top 1 z.clenska_zeme_eu from lcs.kmenova_karta_skladu k "+
								"join lcs.organizace org on org.cislo_subjektu = k.aktualni_dodavatel " +
								"join lcs.zeme z on z.cislo_subjektu = org.zeme where k.cislo_subjektu = "+Format.ToSql(zdroj);
						// A supplier from an EU member country ('A') gets no duty; otherwise the
						// agreed rate comes from the tariff of the card's customs group, or 0 when
						// there is none.
						if("A"==SqlSelect.GetString(sql, ""))
						{
							celniSazba = 0.0M;
						}
						else
						{
							sql = 	"select isnull(csa.smluvni_sazba_cla,0)"+
									"	from lcs.kmenova_karta_skladu k "+
									" left outer join lcs.celni_skupina csk on k.celni_identifikace=csk.cislo_subjektu "+
									" left outer join lcs.celni_sazebnik csa on csk.celni_sazebnik=csa.cislo_subjektu "+
									" where k.cislo_subjektu = "+Format.ToSql(zdroj);
							celniSazba = SqlSelect.GetDecimal(sql, 0.0M);
						}
					}

					//převodní koef pro mj
					decimal kprepocet = 0;
					int mjDef=0;
					sql = 	"select merna_jednotka from lcs.kmenova_karta_skladu where cislo_subjektu = "+Format.ToSql(zdroj);
					mjDef = SqlSelect.GetInt32(sql, 0);
					// When the row's unit differs from the card's unit, the factor from the row's
					// unit to the card's unit is used, or else the inverse of the reverse factor;
					// e.g. a factor of 10 turns a price of 50 into 5.
					if(mjDef!=merna_jednotka) {
						sql = 	"select prepocet from lcs.merna_jednotka " +
							" where cislo_subjektu = "+Format.ToSql(merna_jednotka)+" and zakladni_jednotka = "+Format.ToSql(mjDef);
						kprepocet = SqlSelect.GetDecimal(sql, 0);
						if(kprepocet==0) {
							sql = 	"select 1/prepocet from lcs.merna_jednotka " +
								" where cislo_subjektu = "+Format.ToSql(mjDef)+" and zakladni_jednotka = "+Format.ToSql(merna_jednotka)+" and isnull(prepocet,0) <> 0";
							kprepocet = SqlSelect.GetDecimal(sql, 0);
						}
						if(kprepocet==0)	//neumim převést jednotky, nepočítáme
							continue;
					} else
						kprepocet = 1;
					
					// E.g. price 100, rate 25, koef1 = koef2 = 1, koef3 = koef4 = koef5 = 0, duty
					// 4, transport 2, other costs 10 and factor 1 give 100 × 25 × 1.06 + 10 =
					// 2660.
					cena = (cena * pocmeny*(koef[1]*koef[2]+koef[3]*koef[4]+celniSazba/100+doprava/100)+koef[5]+ostatni_naklady)/kprepocet;

					// Substitutes the computed price and the row's final unit price into the
					// header formula, written in invariant culture so the decimal separator is a
					// dot; e.g. 'vychozi_cena*1.2' becomes 'round(2660*1.2,2)'.
					string pocet = pocetni_vyraz.Replace("vychozi_cena",cena.ToString(CultureInfo.InvariantCulture));
					pocet = pocet.Replace("vychozi_druha_cena", koncova_cena_jedn.ToString(CultureInfo.InvariantCulture));
					pocet = "round("+ pocet +",2)";

					ups.Reset();

					//lokálně nastavené hodnoty
					ups.Master.SetItem(0, "zdroj", zdroj);
					// Update stores the new record for the item and supplies the RecordNumber that
					// the next statement updates.
					ups.Update();

					// The database evaluates the rounded formula into cena and sets platnost_od
					// one minute before the current server time.
					sql = "update lcs.predem_stanovena_cena set platnost_od = dateadd(minute, -1, getdate()), cena = " + pocet + " where cislo_nonsubjektu= " + Format.ToSql(ups.RecordNumber);
					
					SqlSelect.ExecuteNonQuery(sql);

					DbTransaction.Current.SetComplete();
					
					j++;
				} catch (NrsException)
				{
					// The row number is reported and the loop continues with the next record,
					// unless the transaction is nested, in which case the exception propagates.
					Message.WarningWithContext(ClassNumber, FolderNumber, lastNC, "Došlo k chybě při výpočtu předem stanovené ceny pro řádek %0." , radka);
					if(DbTransaction.Current.IsNested)
						throw;
				} finally {
					DbTransaction.Current.End();
				}
	}
	Message.Info("Přepočteno %0 položek z %1 vybraných.", j, RecordNumbers.Count);
	}
}
#endregion

}

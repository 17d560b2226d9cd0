/*
 * Creates a disassembly receipt from one selected warehouse document. Each source line's stock
 * card is exploded through its bill of materials into leaf components, and these become lines of a
 * new class 210 document in the folder named by configuration. Component prices come from the
 * configured price level and are scaled so the goods lines carry the source line's recorded value,
 * optionally plus services; service lines are then dropped. Inside a transaction, serial-tracked
 * components get serial numbers, and the receipt is linked to the source, recalculated, saved and
 * returned through ResultSet.
 */
using System;
using Noris.Cyvelin.VD;
using Noris.LCS.Warehouse;
using Noris.Srv;
using lcsb = Noris.LCS.Base;

namespace Noris.Cyvelin.Montaz
{
    public class DemontazCwl : NrsCowley
    {
        /// <summary>
        /// Refuses to run unless exactly one record is selected, because demontaz reads only
        /// RecordNumbers[0].
        /// </summary>
        protected override void Init(InitEventArgs e)
        {
			if (RecordNumbers.Count != 1)
				Message.Error("Funkci je možné spouštět pouze pro jeden záznam.");
        }

		public void demontaz()
		{
			int cislo_dokladu = RecordNumbers[0];

			int pqMontazDemontaz = 210; // Montaz-Demontaz/Montaz
			string sel = "select por_demontaz, zapocitavat_sluzby, cenova_uroven_pro_demontaz, navazani_druhu_skladoveho_pohybu, sklad2_ze_skladu_na_vydejce from lcs.montazdemontaz_22_config where cislo_poradace=-22221";
			Datastore dsConfig = VD.VD.SqlSelect_CreateDatastore(sel);
			// The configuration must be exactly one row; every setting below is read from row 0.
			if (dsConfig.Retrieve() != 1)
				Message.Error("Nepodařilo se načíst konfiguraci Montáže-Demontáže.");
			int por_demontaz = dsConfig.GetItemInt32(0, "por_demontaz", 0);
			if (por_demontaz == 0)
				Message.Error("Není vyplněn pořadač pro Demontáž v konfiguraci Montáže-Demontáže.");
			int cenova_uroven_pro_demontaz = dsConfig.GetItemInt32(0, "cenova_uroven_pro_demontaz", 0);
			if (cenova_uroven_pro_demontaz == 0)
				Message.Error("Není vyplněna cenová úroveň pro Demontáž v konfiguraci Montáže-Demontáže.");
			string zapocitavat_sluzby = dsConfig.GetItemString(0, "zapocitavat_sluzby", "N");
			string navazani = dsConfig.GetItem<string>(0, "navazani_druhu_skladoveho_pohybu", "0");
			string sklad2_ze_skladu_na_vydejce = dsConfig.GetItem<string>(0, "sklad2_ze_skladu_na_vydejce", "N");

			// The source document is loaded from the class the function was started on.
			IWhdInst doklad = (IWhdInst)NrsInstance.GetInstance(ClassNumber);
			doklad.Retrieve(cislo_dokladu);

			// New receipt in the configured folder; Reset starts it empty before the header is
			// copied from the source.
			IWhdInst prijemka = (IWhdInst)NrsInstance.GetInstance(pqMontazDemontaz, por_demontaz);
			prijemka.Reset();
			prijemka.DataContainer.SetRelation(prijemka.Master, 0, "organizace", doklad.Master.GetItemInt32(0, "organizace", 0));
			prijemka.DataContainer.SetRelation(prijemka.Master, 0, "organizace2", doklad.Master.GetItemInt32(0, "organizace2", 0));
			prijemka.DataContainer.SetRelation(prijemka.Master, 0, "expozitura", doklad.Master.GetItemInt32(0, "expozitura", 0));
			prijemka.DataContainer.SetRelation(prijemka.Master, 0, "aktivita", doklad.Master.GetItemInt32(0, "aktivita", 0));
			prijemka.DataContainer.SetRelation(prijemka.Master, 0, "obchodni_pripad", doklad.Master.GetItemInt32(0, "obchodni_pripad", 0));
			prijemka.DataContainer.SetRelation(prijemka.Master, 0, "typ_ceny", doklad.Master.GetItemInt32(0, "typ_ceny", 0));
			prijemka.DataContainer.SetRelation(prijemka.Master, 0, "umisteni", doklad.Master.GetItemInt32(0, "umisteni", 0));
			// Config flag A puts the source warehouse into the receipt's sklad2.
			if (sklad2_ze_skladu_na_vydejce == "A")
				prijemka.DataContainer.SetRelation(prijemka.Master, 0, "sklad2", doklad.Master.GetItemInt32(0, "sklad", 0));
			prijemka.DataContainer.SetItem(prijemka.Master, 0, "misto_urceni", doklad.Master.GetItemString(0, "misto_urceni"));
			prijemka.DataContainer.SetItem(prijemka.Master, 0, "typ_uhrady", doklad.Master.GetItemString(0, "typ_uhrady"));
			prijemka.DataContainer.SetItem(prijemka.Master, 0, "datum_kurzu", doklad.Master.GetItem<DateTime?>(0, "datum_kurzu"));
			prijemka.DataContainer.SetItem(prijemka.Master, 0, "switch_mena", doklad.Master.GetItemString(0, "switch_mena"));
			prijemka.DataContainer.SetItem(prijemka.Master, 0, "kod_meny", doklad.Master.GetItemString(0, "kod_meny"));
			prijemka.DataContainer.SetItem(prijemka.Master, 0, "kurs", doklad.Master.GetItem<decimal?>(0, "kurs"));
			prijemka.DataContainer.SetItem(prijemka.Master, 0, "jednotka_kursu", doklad.Master.GetItem<int?>(0, "jednotka_kursu"));
			prijemka.DataContainer.SetItem(prijemka.Master, 0, "prepocet_eur", doklad.Master.GetItem<decimal?>(0, "prepocet_eur"));
			prijemka.DataContainer.SetItem(prijemka.Master, 0, "poznamka", doklad.Master.GetItemString(0, "poznamka"));

			// With linking set to 1, the receipt takes the follow-up movement kind that class 381
			// defines for the source movement kind. When either kind is missing, the receipt keeps
			// its default.
			if (navazani == "1")
			{
				int cislo_druhu_pohybu = doklad.Master.GetItem<int>(0, "druh_sk_pohyb", 0);
				if (cislo_druhu_pohybu > 0)
				{
					RecordId rDruhPohybu = new RecordId(381, cislo_druhu_pohybu);
					int cislo_karta_navaz = SqlSelect.GetAttribute<int>(rDruhPohybu, "navazny_druh_pohybu", 0);
					if (cislo_karta_navaz > 0)
						prijemka.DataContainer.SetRelation(prijemka.Master, 0, "druh_sk_pohyb", cislo_karta_navaz);
				}
			}

			prijemka.DataContainer.SetItem(prijemka.Master, 0, "interni_doklad", "A");
			for (int row = 0; row < doklad.Entries.RowCount(); row++)
			{
				int cislo_skladove_karty = doklad.Entries.GetItemInt32(row, "zdroj");
				decimal pocet = doklad.Entries.GetItemDecimal(row, "pocet_jednotka");
				int merna_jednotka = doklad.Entries.GetItemInt32(row, "jednotka", 0);
				decimal cena_evid_celkem = doklad.Entries.GetItemDecimal(row, "cena_evid_celkem", decimal.Zero);
				int varianta_zbozi = doklad.Entries.GetItemInt32(row, "varianta_zbozi", 0);
				
				int zanoreni = 0;

				// The row count taken before exploding marks where this source line's new entries
				// begin, so the next loop touches only those.
				int rows = prijemka.Entries.RowCount();
				RozpadKomponenty(prijemka, cislo_skladove_karty, pocet, merna_jednotka, varianta_zbozi, 1, ref zanoreni);
				decimal sum_sluzby = 0m;
				decimal sum_zbozi = 0m;
				for (int pr = prijemka.Entries.RowCount() -1; pr >= rows; pr--)
				{
					int zdroj = prijemka.Entries.GetItemInt32(pr, "zdroj");
					// priznak4 keeps the source line's object number on each component; the
					// serial-number pass later groups rows by it.
					prijemka.DataContainer.SetItem(prijemka.Entries, pr, "priznak4", doklad.Entries.GetItemInt32(row, "cislo_objektu"));
					string typ_kmen_karta = SqlSelect.GetAttributeString(343, zdroj, "typ_kmen_karta", false, "");
					decimal pocet_kk = prijemka.Entries.GetItemDecimal(pr, "pocet_jednotka", decimal.Zero);
					sel = "select max(cena) from lcs.nabidkova_cena where zdroj="+Format.ToSql(zdroj)+" and cenova_uroven="+Format.ToSql(cenova_uroven_pro_demontaz);
					decimal cena = SqlSelect.GetDecimal(sel, decimal.Zero);
					// Types S and U count as services and everything else as goods; a component
					// with no price at the configured level adds zero.
					if (typ_kmen_karta == "S" || typ_kmen_karta == "U")
						sum_sluzby += cena * pocet_kk;
					else
						sum_zbozi += cena * pocet_kk;
				}
				if (zapocitavat_sluzby != "A")
					sum_sluzby = decimal.Zero;

				// Scales goods prices so their total matches the source value. For example,
				// cena_evid_celkem 1000, counted services 200 and goods 600 at list price give
				// koef 2. With no priced goods, koef stays 1.
				decimal koef = decimal.One;
				if (sum_zbozi != 0)
					koef = ((cena_evid_celkem + sum_sluzby) / sum_zbozi);

				// Runs backwards so that deleting a service entry doesn't shift rows still to be
				// visited.
				for (int pr = prijemka.Entries.RowCount() - 1; pr >= 0; pr--)
				{
					int zdroj = prijemka.Entries.GetItemInt32(pr, "zdroj");
					string typ_kmen_karta = SqlSelect.GetAttributeString(343, zdroj, "typ_kmen_karta", false, "");
					if (typ_kmen_karta == "S" || typ_kmen_karta == "U")
					{
						prijemka.DeleteEntry(pr);
						continue;
					}

					decimal pocet_kk = prijemka.Entries.GetItemDecimal(pr, "pocet_jednotka", decimal.Zero);
					sel = "select max(cena) from lcs.nabidkova_cena where zdroj=" + Format.ToSql(zdroj) + " and cenova_uroven=" + Format.ToSql(cenova_uroven_pro_demontaz);
					decimal cena = SqlSelect.GetDecimal(sel, decimal.Zero) * koef;
					prijemka.DataContainer.SetItem(prijemka.Entries, pr, "cena_jedn", cena);
				}
			}


			try
			{
				DbTransaction.Current.Begin();

				int cislo_objektu_dokladu = 0;
				int radek_dokladu = 0;
				int vyrobek_dokladu = 0;
				int vyrobek_prijemky = 0;
				// Serials already assigned in this run; seeded with 0 so the NOT IN list below is
				// never empty.
				Int32Array pouzite_vyrobky = new Int32Array(new int[] { 0 });
				for (int pr = 0; pr < prijemka.Entries.RowCount(); pr++)
				{
					// Entries of one source line are contiguous, so the source row and its serial
					// context are looked up only when priznak4 changes.
					if (cislo_objektu_dokladu != prijemka.Entries.GetItemInt32(pr, "priznak4", 0))
					{
						cislo_objektu_dokladu = prijemka.Entries.GetItemInt32(pr, "priznak4", 0);
						radek_dokladu = doklad.Entries.Find("cislo_objektu="+Format.ToSql(cislo_objektu_dokladu));
						if (radek_dokladu < 0)
							Message.Error("Chyba při dohledání řádku výchozího dokladu!");
						vyrobek_dokladu = doklad.Entries.GetItemInt32(radek_dokladu, "vyrobek", 0);
						vyrobek_prijemky = 0;
						if (vyrobek_dokladu > 0)
						{
							// Finds the newest document by datum_realizace joined through relation
							// 22250 to a line whose counterpart line (same card, via
							// pohyb_polozka) carries the source line's serial number.
							sel = @"select top 1 hl.cislo_subjektu from lcs.sk_hlavicka hl
								join lcs.objektsubjekt os on os.cislo_subjektu = hl.cislo_subjektu and os.cislo_vztahu = 22250 
								join lcs.sk_polozka obj on obj.cislo_objektu = os.cislo_objektu 
								join lcs.sk_polozka prij on prij.pohyb_polozka = obj.cislo_objektu and prij.zdroj = obj.zdroj 
								where prij.vyrobek=" + Format.ToSql(vyrobek_dokladu) + " order by hl.datum_realizace desc";
							vyrobek_prijemky = SqlSelect.GetInt32(sel, 0);
							if (vyrobek_prijemky == 0)
								Message.Warning("Pro řádek č. %0 výchozího dokladu se nedohledal doklad s výr. čísly!", doklad.Entries.GetItemInt32(radek_dokladu, "cislo_radky"));
						}
					}

					int zdroj = prijemka.Entries.GetItemInt32(pr, "zdroj");
					string sledovat_vyrobek = SqlSelect.GetAttributeString(343, zdroj, "sledovat_vyrobek", false, "N");
					decimal pocet_kk = prijemka.Entries.GetItemDecimal(pr, "pocet_jednotka", decimal.Zero);
					// Only components whose card tracks serial numbers get one.
					if (sledovat_vyrobek != "N")
					{
						int vyrobek = 0;
						if (vyrobek_prijemky > 0)
						{
							// Takes the lowest serial of this card on that document that is not
							// yet used, so two equal components get different numbers.
							sel = "select top 1 vyrobek from lcs.sk_polozka where cislo_subjektu = " + Format.ToSql(vyrobek_prijemky)
								+" and zdroj = " + Format.ToSql(zdroj) 
								+ " and vyrobek not in (" + Format.ToSql(pouzite_vyrobky) + ") order by vyrobek";
							vyrobek = SqlSelect.GetInt32(sel, 0);
							if (vyrobek == 0)
								Message.Warning("Pro řádek č. %0 výchozího dokladu se nedohledalo výrobní číslo k některému zboží.", doklad.Entries.GetItemInt32(radek_dokladu, "cislo_radky"));
						}
						else if (vyrobek_dokladu > 0)
						{
							// Without such a document, uses the source line's own serial when its
							// card's bill of materials lists this component with M in
							// identifikace_casti.
							sel = "select vyrobek from lcs.sk_polozka pol "
								+ "join lcs.kmenova_karta_polozka rozpad on rozpad.cislo_subjektu = pol.zdroj " 
								+ " and rozpad.zdroj = " + Format.ToSql(zdroj) 
								+ " and charindex('M',rozpad.identifikace_casti)>0 "
								+ " where pol.cislo_objektu = " + Format.ToSql(cislo_objektu_dokladu);
							
							vyrobek = SqlSelect.GetInt32(sel, 0);
	
							if (vyrobek == 0)
								Message.Warning("Pro řádek č. %0 výchozího dokladu se nedohledalo výrobní číslo k některému zboží.", doklad.Entries.GetItemInt32(radek_dokladu, "cislo_radky"));
							else
							{
								string reference = SqlSelect.GetReference(vyrobek);
								bool isNew;
								// Gets a serial number for this component card under the same
								// reference as the source serial.
								vyrobek = Srv.Globals.GetSerialNumber(reference, zdroj, "V", true, out isNew);
							}
						}
						if (vyrobek > 0)
						{
							pouzite_vyrobky.Add(vyrobek);
							prijemka.DataContainer.SetRelation(prijemka.Entries, pr, "vyrobek", vyrobek);
						}
					}
				}

				// Links the receipt to the source document through relation 189 before
				// recalculation and saving.
				prijemka.MasterRelations.AddRelation(189, cislo_dokladu, RelationSide.Right);
				prijemka.RecalcDocument();

				prijemka.Update();

				DbTransaction.Current.SetComplete();

				ResultSet.Add(prijemka.RecordNumber);
			}
			catch (NrsException)
			{
				// Inside an outer transaction the error is passed up. At top level it is
				// swallowed, and End runs in finally without SetComplete having been called.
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
		
		public static void RozpadKomponenty (IWhdInst doklad, int zdroj, decimal pocet, int mernaJednotka, int varianta, int rozpadat, ref int zanoreni)
		{
			string sel =
				"select kkp.zdroj zdroj, kkp.pocet*" + Format.ToSql(pocet) +
				" pocet, "
				+ "kkp.merna_jednotka merna_jednotka, vk.cislo_subjektu varianta, "
				+ "CASE WHEN charindex('N',kkp.identifikace_casti)>0 THEN 0 ELSE 1 END rozpadat "
				+ "FROM lcs.kmenova_karta_polozka kkp "
  				+ "LEFT OUTER JOIN lcs.objektsubjekt vf ON vf.cislo_objektu=kkp.cislo_objektu AND vf.cislo_vztahu=22263 "
  				+ "LEFT OUTER JOIN lcs.objektsubjekt vk ON vk.cislo_objektu=kkp.cislo_objektu AND vk.cislo_vztahu=22354 "
  				+ "WHERE kkp.cislo_subjektu=" + Format.ToSql(zdroj)
  				+ " AND 1=" + Format.ToSql(rozpadat)
				+ " AND (vf.cislo_subjektu=" + Format.ToSql(varianta) + " OR vf.cislo_objektu IS NULL) " 
				+ "ORDER BY kkp.cislo_radky";
			Datastore ds = VD.VD.SqlSelect_CreateDatastore(sel);
			ds.Retrieve();
			if (ds.RowCount() > 0)
			{

				zanoreni = zanoreni + 1;
				// zanoreni counts nesting across recursive calls by ref; depth over 20 stops the
				// explosion with an error, and it is decremented again on return.
				if (zanoreni > 20)
					Message.Error("GatMontaz000011"); // - překročena maximální míra zanoření         
				for (int row = 0; row < ds.RowCount(); row++)
				{
					int iZdroj = ds.GetItemInt32(row, "zdroj", 0);
					decimal dPocet = ds.GetItemDecimal(row, "pocet", decimal.Zero);
					int iVarianta = ds.GetItemInt32(row, "varianta", 0);
					int iMernaJednotka = ds.GetItemInt32(row, "merna_jednotka", 0);
					int iRozpadat = ds.GetItemInt32(row, "rozpadat", 0);

					// Unit of the parent card zdroj; when the caller's unit differs, the component
					// quantity is multiplied by the conversion factor between the two.
					int JednotkaKomponents = SqlSelect.GetAttributeInt32(SqlSelect.GetClassNumber(zdroj), zdroj, "merna_jednotka", false);
					int error = 0;
					if (mernaJednotka != JednotkaKomponents)
					{
							dPocet = dPocet * lcsb.Globals.GetPrepocetMJ (JednotkaKomponents, mernaJednotka, zdroj, ref error);
					}
					
					RozpadKomponenty (doklad, iZdroj, dPocet, iMernaJednotka, iVarianta, iRozpadat, ref zanoreni);
					
				}
				zanoreni = zanoreni - 1;
			}
			else
			{
				// No bill-of-materials rows, or rozpadat 0: the card itself becomes a receipt
				// entry.
				int newRow = doklad.NewEntry();
				doklad.DataContainer.SetRelation(doklad.Entries, newRow, "zdroj", zdroj);
				doklad.DataContainer.SetItem(doklad.Entries, newRow, "pocet_jednotka", pocet);
				doklad.DataContainer.SetRelation(doklad.Entries, newRow, "varianta_zbozi", varianta);
				doklad.DataContainer.SetRelation(doklad.Entries, newRow, "jednotka", mernaJednotka);
			}
		}
	}
}

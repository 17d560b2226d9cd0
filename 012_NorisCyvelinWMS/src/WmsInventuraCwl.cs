/*
 * Generates the WMS work for count rounds one to three of a single inventory document. Three
 * public entry points pass their round to Inventura, which checks the inventory (type "D", state
 * "Z"), takes the round's WMS function and filter from WmsConfig, and refuses to run while open
 * WMS documents of that function exist or when the round is not above the highest round already
 * counted. Round one marks every entry, creates one WMS document per location with an operator and
 * one VNA task per location of WMS type A or P. Later rounds mark the entries the filter selects,
 * build one document per operator group through _DokladPodleOperatora, and add VNA tasks for type
 * A locations. The private fields carry the round's state from Inventura into that callback, and
 * all writes of a round run inside one database transaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Noris.LCS.Warehouse;
using Noris.Cyvelin.WMS.Stores;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
	internal class WmsInventuraCwl : NrsCowley
	{
		/// <summary>
		/// Fields are set by Inventura before any document is built and read by
		/// _DokladPodleOperatora.
		/// </summary>
		private int _dokladInventury ;
		private int _sklad;
		private int _koloInventury;
		private int _wmsFunkce;
		/// <summary>
		/// Enum values equal the round numbers; the cast to int is what gets stored in
		/// kolo_inventury and kolo.
		/// </summary>
		private enum Kolo { prvni = 1, druhe = 2, treti = 3 };
		#region Initialize 

		/// <summary>
		/// Initializes the script.
		/// </summary>
		/// <param name="e">
		/// The <see cref="Noris.Srv.NrsCowley.InitEventArgs"/> instance containing the event data.
		/// </param>
		protected override void Init(NrsCowley.InitEventArgs e)
		{ 
			// Unlike a check guarded by ConfigMode, this runs in every mode.
			if (RecordNumbers.Count != 1)
				Message.Error("GatWMS022008");   // Pouze jeden øádek.
			// Enables Progress, which round one advances once per location document.
			this.UseProgress = true ; 
		}

		#endregion


		public void WmsInventura1()
		{
			Inventura(Kolo.prvni);
		}
		public void WmsInventura2()
		{
			Inventura(Kolo.druhe);
		}
		public void WmsInventura3()
		{
			Inventura(Kolo.treti);
		}
		private void Inventura(Kolo p)
		{
			_koloInventury = (int)p;
			_dokladInventury = RecordNumbers[0];
			INrsInstance inventura = NrsInstance.GetInstance(RecordNumbersClassNumber);
			inventura.Retrieve(_dokladInventury);
			if (inventura.Master.GetItemString(0, "typ") != "D")
				Message.Error("GatWMS022177");
			if (inventura.Master.GetItemString(0, "stav") != "Z")
				Message.Error("GatWMS022178");
			_sklad = inventura.Master.GetItemInt32(0, "sklad", 0);
			int inventura_filtr = 0;
			// Kontrola, jestli u dokladu jsou už nastaveny nìjaké WMS doklady
			switch (p)
			{
				case Kolo.prvni:
					_wmsFunkce = WmsConfig.Current.inventura_funkce_1;
					break;

				case Kolo.druhe:
					_wmsFunkce = WmsConfig.Current.inventura_funkce_2;
					inventura_filtr = WmsConfig.Current.inventura_filtr_2;
					break;

				case Kolo.treti:
					_wmsFunkce = WmsConfig.Current.inventura_funkce_3;
					inventura_filtr = WmsConfig.Current.inventura_filtr_3;
					break;
			}
			if (SqlSelect.GetInt32("select count(*) from lcs.wms_doklad_22 where stav = 'Z' and podklad =" + Format.ToSql(_dokladInventury) +
				" and wms_funkce=" + Format.ToSql(_wmsFunkce)) != 0)
				Message.Error("GatWMS022181", SqlSelect.GetName(_wmsFunkce));

			if (inventura_filtr <= 0 && p != Kolo.prvni)
				Message.Error("GatWMS022182", _wmsFunkce);

			// Highest kolo_napoctu over all entries; DBNull means nothing has been counted yet,
			// which only round one accepts. Otherwise the round must exceed it: with max 1, round
			// 2 passes and round 1 is rejected.
			object max = inventura.Entries.Compute("max(kolo_napoctu)", "1 = 1");
			if (max == DBNull.Value)
			{
				if (p != Kolo.prvni)
					Message.Error("GatWMS022183");
			}
			else if (_koloInventury <= Convert.ToInt32(max))
				Message.Error("GatWMS022184", _koloInventury);

			try
			{
				if (p == Kolo.prvni)
				{
					DbTransaction.Current.Begin();
					// Locations of the inventory's warehouse, narrowed to the single location
					// linked to the header through vs1 when such a link exists (isnull falls back
					// to the row's own location). Type "N" locations are excluded, and a location
					// qualifies if storable or holding positive stock; the operator comes from the
					// vs2 relation.
					string sql = @"select vs2.cislo_vztaz_subjektu operator, m.cislo_subjektu misto, m.reference_subjektu misto_refer, isnull(um.wms_typ, '') wms_typ
 from lcs.inventura_hlavicka ih
join lcs.misto m on m.sklad = ih.sklad
left outer join lcs.vztahysubjektu vs1 on vs1.cislo_vztahu = 8494 and vs1.cislo_subjektu = ih.cislo_subjektu
left outer join lcs.vztahysubjektu vs2 on vs2.cislo_subjektu = m.cislo_subjektu and vs2.cislo_vztahu = 22698
left outer join " + WmsGlobals.UDAMisto + @" um on um.cislo_subjektu = m.cislo_subjektu
where ih.cislo_subjektu = " + Format.ToSql(_dokladInventury) + @"
and m.cislo_subjektu = isnull(vs1.cislo_vztaz_subjektu, m.cislo_subjektu)
and isnull(um.wms_typ,'') <> 'N' and (m.skladovatelne_misto = 'A' or (select isnull(sum(r.pocet_stav), 0) from lcs.stav_sk_rozpad r where r.sklad = m.sklad and r.umisteni = m.cislo_subjektu) > 0)";
					Datastore loc = SqlSelect.RetrieveDatastore(sql);
					string errMisto = null;
					Hashtable umisteni = new Hashtable();
					Int32Array pole = new Int32Array();
					for (int i = 0; i < loc.RowCount(); i++)
					{
						string wms_typ = loc.GetItemString(i, "wms_typ");
						int cislo_mista = loc.GetItemInt32(i, "misto");
						// Type A and P locations get VNA tasks instead of documents;
						// AddWhenNotExists keeps each one once.
						if (wms_typ == "A" || wms_typ == "P") // Pokud misto neni skladove, pak se podívám na pøímé pøiøazení misto(man1) na pracovni misto(man2)
						{
							pole.AddWhenNotExists(cislo_mista);
						}
						else
						{
							// Every location lacking an operator is appended to a space-separated
							// list of references, so one error names them all.
							if (loc.IsNull(i, "operator"))
								errMisto = errMisto + loc.GetItemString(i, "misto_refer") + " ";
							else
								umisteni.Add(cislo_mista, loc.GetItemInt32(i, "operator"));
						}
					}
					if (!string.IsNullOrEmpty(errMisto))
						Message.Error("GatWMS022185", errMisto);
					// Any entry already carrying kolo_inventury means round one has run before.
					if (DBNull.Value != inventura.Entries.Compute("max(kolo_inventury)", "1 = 1"))
						Message.Error("GatWMS022186");

					// All entries are marked for this round and for recount, and saved before any
					// WMS document is created.
					for (int j = 0; j < inventura.Entries.Rows.Count; j++)
					{
						inventura.Entries.SetItem(j, "kolo_inventury", _koloInventury);
						inventura.Entries.SetItem(j, "prepocitat", "A");
					}

					inventura.Update();


					// Location keys are sorted with UmisteniComparer so the documents are created
					// in location order.
					int[] sortArr = new int[umisteni.Keys.Count];
					umisteni.Keys.CopyTo(sortArr, 0);
					UmisteniComparer comp = new UmisteniComparer();
					Array.Sort(sortArr, comp);	// Setøídím si kvùli grouping
					if (sortArr.Length != 0)
					{
						Progress.Init(0, sortArr.Length);
						foreach (int sort in sortArr)
						{
							// One WMS document per location, holding its operator, warehouse,
							// inventory, location and round; the instance is disposed after each
							// save.
							using (INrsInstance wmsDokladInst = NrsInstance.GetInstance(22264, 22163))
							{
								wmsDokladInst.Reset();
								wmsDokladInst.DataContainer.SetRelation(wmsDokladInst.Master, 0, "wms_funkce", _wmsFunkce);
								wmsDokladInst.DataContainer.SetRelation(wmsDokladInst.Master, 0, "operator", (int)umisteni[sort]);
								wmsDokladInst.DataContainer.SetRelation(wmsDokladInst.Master, 0, "sklad", _sklad);
								wmsDokladInst.DataContainer.SetRelation(wmsDokladInst.Master, 0, "podklad", _dokladInventury);
								wmsDokladInst.DataContainer.SetRelation(wmsDokladInst.Master, 0, "umisteni_1", sort);
								wmsDokladInst.DataContainer.SetItem(wmsDokladInst.Master, 0, "kolo", _koloInventury);
								wmsDokladInst.Update();
							}
							Progress.DoProgressRelative(1);
						}
					}

					// Each type A or P location gets a VNA task with operation "I", state "P",
					// priority 500 and the round, related to the inventory document.
					foreach (int s in pole)
					{ 
						using (INrsInstance wmsPaklInst = NrsInstance.GetInstance(VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace))
						{
							wmsPaklInst.Reset();
							wmsPaklInst.DataContainer.SetItem(wmsPaklInst.Master, 0, "typ_operace_vna", "I");
							wmsPaklInst.DataContainer.SetItem(wmsPaklInst.Master, 0, "stav_ukolu_vna", "P");
							wmsPaklInst.DataContainer.SetRelation(wmsPaklInst.Master, 0, "odkud", s);
							wmsPaklInst.DataContainer.SetItem(wmsPaklInst.Master, 0, "priorita", 500);
							wmsPaklInst.DataContainer.SetItem(wmsPaklInst.Master, 0, "kolo_inventury", _koloInventury);
							wmsPaklInst.MasterRelations.AddRelation(24557, _dokladInventury, RelationSide.Foreign);
							wmsPaklInst.Update();
						}
					}

					// The transaction is completed only after every document and task has been
					// saved.
					DbTransaction.Current.SetComplete();
				}
				else // Generování WMS dokladù pro druhé a další (tøetí) kola
				{

					DbTransaction.Current.Begin();
					// Provede se pøepoèet množství ve skladu, takže se musí pøednastavenými filrty oznaèit pozice k pøepoètu
					Repo.Classes.Info infPolozky = Repo.Classes.GetInfo(455);
					string sqlPolozky = @"SELECT lcs.inventura_polozka.cislo_objektu 
FROM lcs.inventura_hlavicka 
JOIN lcs.inventura_polozka ON lcs.inventura_polozka.cislo_subjektu = lcs.inventura_hlavicka.cislo_subjektu
JOIN lcs.misto ON lcs.misto.cislo_subjektu = lcs.inventura_polozka.umisteni";

					if (infPolozky.EnabledUDA)
					{
						string hlavicka = infPolozky.MasterTableUDA.ToLowerInvariant();
						if (!string.IsNullOrEmpty(hlavicka))
							sqlPolozky += "\r\nLEFT OUTER JOIN " + hlavicka + " ON " + hlavicka + ".cislo_subjektu = lcs.inventura_hlavicka.cislo_subjektu";
					}
					if (infPolozky.EnabledEntriesUDA)
					{
						string polozka = infPolozky.EntriesTableUDA.ToLowerInvariant();
						if (!string.IsNullOrEmpty(polozka))
							sqlPolozky += "\r\nLEFT OUTER JOIN " + polozka + " ON " + polozka + ".cislo_subjektu = lcs.inventura_polozka.cislo_subjektu and " +
								polozka + ".cislo_objektu = lcs.inventura_polozka.cislo_objektu";
					}

					sqlPolozky += "\r\nWHERE lcs.inventura_hlavicka.cislo_subjektu = " + Format.ToSql(_dokladInventury);

					// The configured filter is applied to the select; the result is the object
					// numbers of the inventory entries it matches.
					BigFilter filter = new BigFilter(inventura_filtr);
					string sql1 = sqlPolozky;
					SqlParser.ApplyFiltersToSelect(ref sql1, inventura.ClassNumber, inventura.FolderNumber, new BigFilter[] { filter });
					Int32Array pole;
					if (SqlSelect.GetInt32Array(sql1, out pole) > 0)
					{
						for (int i = 0; i < inventura.Entries.Rows.Count; i++)
						{
							int cislo_objektu = inventura.Entries.GetItemInt32(i, "cislo_objektu", 0);
							if (pole.Contains(cislo_objektu))
							{
								Int32Array operatori;
								// An entry in the filter must have exactly one operator relation;
								// otherwise the error reports the round and the entry's row
								// number.
								inventura.EntriesRelations.GetRelations(22702, i, out operatori);
								if (operatori.Count == 1)
								{
									inventura.Entries.SetItem(i, "prepocitat", "A");
									inventura.Entries.SetItem(i, "kolo_inventury", _koloInventury);
								}
								else
								{
									int cislo_radky = inventura.Entries.GetItemInt32(i, "cislo_radky", 0);
									Message.Error("GatWMS022187", _koloInventury, cislo_radky);
								}

							}

						}
						inventura.Update();


						// The function's unit-type parameter (default "0") picks the CASE branch
						// below: "4" prefers the inventory unit, "5" the technological unit, while
						// "0" or any unlisted value uses the stock unit, then the card's unit.
						string typMj = WmsFunkceInst.GetParametr(_wmsFunkce, "typ_merne_jednotky", "0");

						#region Vyložáky na položce dokladu - mají mj (mimo místa ve stavu A)
						// Entries marked for this round, with their operator and chosen unit,
						// excluding locations of type A and N, which get no documents.
						sqlPolozky = @"SELECT os.cislo_subjektu 'operator', mj.cislo_subjektu mj, p.*
FROM lcs.inventura_polozka p
JOIN lcs.inventura_hlavicka h on p.cislo_subjektu = h.cislo_subjektu
LEFT OUTER JOIN lcs.objektsubjekt os ON os.cislo_objektu = p.cislo_objektu AND p.cislo_subjektu=os.cislo_dokladu AND os.cislo_vztahu = 22702
LEFT OUTER JOIN lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = p.zdroj
LEFT OUTER JOIN lcs.stav_sk stav ON stav.zdroj = p.zdroj AND stav.sklad = h.sklad
LEFT OUTER JOIN " + WmsGlobals.UDAMisto + @" um ON um.cislo_subjektu = p.umisteni
LEFT OUTER JOIN lcs.merna_jednotka mj ON mj.cislo_subjektu =
case " + Format.ToSql(typMj) + @"
when '1' then coalesce(stav.merna_jednotka_dodavatel, stav.merna_jednotka, kks.merna_jednotka_dodavatel, kks.merna_jednotka)
when '2' then coalesce(stav.merna_jednotka_odberatel, stav.merna_jednotka, kks.merna_jednotka_odberatel, kks.merna_jednotka)
when '4' then coalesce(stav.inventurni_mj, kks.inventurni_mj, stav.merna_jednotka, kks.merna_jednotka)
when '5' then coalesce(kks.technologicka_mj, stav.merna_jednotka, kks.merna_jednotka)
else isnull(stav.merna_jednotka, kks.merna_jednotka) end
WHERE p.prepocitat = 'A' and p.kolo_inventury = " + Format.ToSql(_koloInventury) + @"
AND isnull(um.wms_typ,'') not in ('A','N')
AND p.cislo_subjektu = " + Format.ToSql(_dokladInventury);
						Datastore polozky = SqlSelect.RetrieveDatastore(sqlPolozky);
						int pocetWms = polozky.AsEnumerable().GroupBy(b => b.Field<int>("operator")).Select(g => new { operatori = g, list = g.ToList() }).Select(a => a.list.Count()).Count();
						// The visitor calls _DokladPodleOperatora for each group of rows, passing
						// the group's first and last index into e.View.
						DsGroupVisitor grouping = new DsGroupVisitor(polozky, _DokladPodleOperatora, "operator", "umisteni");
						grouping.Grouping();
						#endregion

						#region Operátori bez navazující stavové tabulky mají všechny položky v jednom paklu - a nemají mj
						// Type A locations among this round's marked entries each get one VNA
						// task, with no document items and no unit.
						sqlPolozky = @"SELECT DISTINCT p.umisteni
FROM lcs.inventura_polozka p
JOIN lcs.inventura_hlavicka h on p.cislo_subjektu = h.cislo_subjektu
LEFT OUTER JOIN " + WmsGlobals.UDAMisto + @" um ON um.cislo_subjektu = p.umisteni
WHERE p.prepocitat = 'A' and p.kolo_inventury = " + Format.ToSql(_koloInventury) + @"
AND um.wms_typ in ('A')
AND p.cislo_subjektu = " + Format.ToSql(_dokladInventury);
						Int32Array umis;
						SqlSelect.GetInt32Array(sqlPolozky, out umis);
						foreach (int sort in umis)
						{
							using (INrsInstance wmsPaklInst = NrsInstance.GetInstance(VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace))
							{
								wmsPaklInst.Reset();
								wmsPaklInst.DataContainer.SetItem(wmsPaklInst.Master, 0, "typ_operace_vna", "I");
								wmsPaklInst.DataContainer.SetItem(wmsPaklInst.Master, 0, "stav_ukolu_vna", "P");
								wmsPaklInst.DataContainer.SetRelation(wmsPaklInst.Master, 0, "odkud", sort);
								wmsPaklInst.DataContainer.SetItem(wmsPaklInst.Master, 0, "priorita", 500);
								wmsPaklInst.DataContainer.SetItem(wmsPaklInst.Master, 0, "kolo_inventury", _koloInventury);
								wmsPaklInst.MasterRelations.AddRelation(24557, _dokladInventury, RelationSide.Foreign);
								wmsPaklInst.Update();
							}
						}

						#endregion
					}
					else
						Message.Warning("GatWMS022188", _wmsFunkce);
					DbTransaction.Current.SetComplete();
				}
			}
			catch (NrsException)
			{
				// Inside a nested transaction the exception is rethrown to the caller; otherwise
				// it ends here, and in both cases finally ends the transaction without
				// SetComplete.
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
		//Vytvoøí doklad pro jednoho operátora (jeden PAKL)
		private void _DokladPodleOperatora(DsGroupVisitor.DsGroupEventArgs e)
		{	
			// Operator is read from the group's first row.
			int operatori = e.View[e.StartGroup].Row.GetItemInt32("operator", 0);
			#region Hlavièka dokladu
			// The header is saved first, because each item needs its RecordNumber.
			var hlavicka = (WmsDokladInst)NrsInstance.GetInstance(22264, 22163);
			hlavicka.Reset();
			hlavicka.DataContainer.SetRelation(hlavicka.Master, 0, "wms_funkce", _wmsFunkce);
			hlavicka.DataContainer.SetRelation(hlavicka.Master, 0, "operator", operatori);
			hlavicka.DataContainer.SetRelation(hlavicka.Master, 0, "sklad", _sklad);
			hlavicka.DataContainer.SetRelation(hlavicka.Master, 0, "podklad", _dokladInventury);
			hlavicka.DataContainer.SetItem(hlavicka.Master, 0, "kolo", _koloInventury);
			hlavicka.Update();
			int dokladWms = hlavicka.RecordNumber;
			#endregion
			#region Poloky dokladu
			// One item instance serves the whole group and is Reset before each row.
			var polozka = (WmsPolozkaInst)NrsInstance.GetInstance(22265, 22164);
			for (int i = e.StartGroup; i <= e.EndGroup; i++)
			{
				DataRow dr = e.View[i].Row;
				int zdroj = dr.GetItemInt32("zdroj", 0);
				// Breakdown properties of the goods in this warehouse decide whether the unit
				// price and the special unit are copied.
				StavSkRozpadSrv.VlastnostiRozpadu vlastnosti = WmsGlobals.VlastnostiRozpadu(zdroj, _sklad);

				polozka.Reset();
				polozka.DataContainer.SetRelation(polozka.Master, 0, "wms_doklad", dokladWms);
				// The item is of the document's warehouse and operator, which its save requires (the
				// warehouse before its goods are set).
				polozka.DataContainer.SetRelation(polozka.Master, 0, "sklad", _sklad);
				polozka.DataContainer.SetRelation(polozka.Master, 0, "operator", operatori);
				polozka.DataContainer.SetRelation(polozka.Master, 0, "zdroj", zdroj);
				polozka.DataContainer.SetRelation(polozka.Master, 0, "merna_jednotka", dr.GetItemInt32("mj", 0));
				polozka.DataContainer.SetRelation(polozka.Master, 0, "umisteni_1", dr.GetItemInt32("umisteni", 0));
				polozka.DataContainer.SetItem(polozka.Master, 0, "typ", "Q");
				polozka.DataContainer.SetRelation(polozka.Master, 0, "vyrobni_cislo_rel", dr.GetItemInt32("vyrobek", 0));
				polozka.DataContainer.SetRelation(polozka.Master, 0, "vyrobni_sarze_rel", dr.GetItemInt32("sarze", 0));
				polozka.DataContainer.SetRelation(polozka.Master, 0, "varianta_zbozi", dr.GetItemInt32("varianta_zbozi", 0));
				polozka.DataContainer.SetRelation(polozka.Master, 0, "obchodni_pripad", dr.GetItemInt32("obchodni_pripad", 0));
				polozka.DataContainer.SetRelation(polozka.Master, 0, "jakost", dr.GetItemInt32("jakost", 0));
				polozka.DataContainer.SetRelation(polozka.Master, 0, "uz_id1", dr.GetItemInt32("uz_id1", 0));
				// Expiry and uz_id2 are copied as raw column values, so a DBNull from the query is
				// passed through unchanged.
				polozka.DataContainer.SetItem(polozka.Master, 0, "exspirace", dr["exspirace"]);
				polozka.DataContainer.SetItem(polozka.Master, 0, "uz_id2", dr["uz_id2"]);
				if (vlastnosti.SledRozpadCenaJedn == "A")
					polozka.DataContainer.SetItem(polozka.Master, 0, "cena_jedn", dr.GetItem<decimal?>("rozpad_cena_jedn"));
				if (vlastnosti.SledMjSpecial == "A")	// V pøipadì A živdý pak nastavím ten, co je v rozpadu 
						polozka.DataContainer.SetRelation(polozka.Master, 0, "merna_jednotka", dr.GetItemInt32("mj_special", 0));
				polozka.Update();
				// Each saved item's record number is added to the script's ResultSet.
				ResultSet.Add(polozka.RecordNumber);
				
			}
			
			// Called only after all items of the group exist.
			hlavicka.SetrideniPlanu();
			#endregion
			
		}
	}

	internal class UmisteniComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			// Converts the boxed location numbers to int and delegates the ordering to
			// WmsDokladInst.CompareUmisteni.
			return WmsDokladInst.CompareUmisteni(Convert.ToInt32(x), Convert.ToInt32(y));
		}
	}
}

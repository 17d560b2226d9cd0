/*
 * Runs after a WMS item record (the Master row of this instance) is saved. UpdateAfter goes
 * through several switches on KontextInfo.StdFunkce in order, and several of them also test the
 * record's stav. The steps start movements, plans, receipts and item realization, check quantities
 * against stock-breakdown rows, turn a matching inbound item into a realized one, and split off a
 * copy of the record when the caller passes k_ulozeni. _PrepoctiRezervace re-sizes the linked
 * source document entry from the WMS items that point at it. GenerujMezisladovyPrevod builds and
 * realizes a class 211 document, then issues and realizes its follow-up class 210 document.
 */
using System;
using System.Data;
using Noris.Cyvelin.Srv;
using Noris.LCS.PrimaryVATDocument;
using Noris.LCS.Warehouse;
using static Noris.LCS.Warehouse.StavSkRozpadSrv;
using static Noris.Repo.Classes;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
	public partial class WmsPolozkaInst : NrsInstance
	{
		protected override void UpdateAfter(UpdateEventArgs ea)
		{
			// This block runs only when stav is "Z", compared case-insensitively. A missing stav
			// reads as an empty string, so the block is skipped.
			if (Master.GetItemString(0, "stav", String.Empty).ToUpper() == "Z")
			{
				switch (KontextInfo.StdFunkce)
				{
					// This case is listed so that the function takes no action in this block.
					case WMSFunkce.ZeppelinVychystani:
						break;
					case WMSFunkce.PresunRucni:
					case WMSFunkce.PresunSvozikem:
						ProcessPresun(true,"R");
						break;
					case WMSFunkce.PrijemZbozi:
						// The default "N" means that a receipt starts a movement only when
						// pouze_kontrola is set to "Z".
						if (GetParametr("pouze_kontrola", "N") == "Z") ProcessPresun(true, "P");
						break;
					case WMSFunkce.VydejZbozi:
					case WMSFunkce.MeziskladovyPrevod:
					case WMSFunkce.BaleniVydejky:
					case WMSFunkce.VydejRezervace:
						int umisteni_1 = Master.GetItemInt32(0, "umisteni_1", 0);
						int umisteni_2 = Master.GetItemInt32(0, "umisteni_2", 0);
						// A movement needs a target location that differs from the source, and the
						// stav stored in the database must still be "Z". Example: umisteni_1=5 and
						// umisteni_2=5 gives no movement, and umisteni_2=0 gives none either.
						if (umisteni_2 > 0 && umisteni_2 != umisteni_1 && SqlSelect.GetAttributeString(base.ClassNumber, base.RecordNumber, "stav", false, "") == "Z")
						{
							ProcessPresun(true,"P");
						}
						break;
					case WMSFunkce.PresunPodlePlanu:
						{
							string s;
							// typ picks loading (N), unloading (V) or a plan transfer (T). Any
							// other value does nothing.
							s = Master.GetItemString(0, "typ", "");
							switch (s)
							{
								case "N":
									_ProcessNalozeniPlanu();
									break;
								case "V":
									_ProcessVylozeniPlanu();
									break;
								case "T":
									_ProcessPresunPlanu();
									break;
							}
							break;
						}
					case WMSFunkce.MtBaleniVydej:
						{
							string s = Master.GetItemString(0, "typ", "");
							switch (s)
							{
								case "O":
									// With the default "A", the issue plan is processed. Any other
									// value of polozkova_realizace runs the plan transfer instead.
									if (GetParametr("polozkova_realizace", "A") == "A")
									{
										_ProcessVydejPlanu();
									}
									else
									{
										_ProcessPresunPlanu();
									}
									break;
							}
						}
						break;
					case WMSFunkce.AutomobileKontrolaPrijmu:
						Int32Array prijemky;
						// Only the first record found on this relation for the WMS document is
						// processed, even when several are related.
						if (SqlSelect.GetRecordsForRelation(24716, KontextInfo.WmsDoklad, RelationSide.Slave, out prijemky) > 0) ProcesAutoPrijem(prijemky[0], true);
						break;
				}
			}
			// rozpad_2 is recalculated only when the item warehouse, the source and the target
			// location are all set. A result of 0 leaves the current value in place.
			if (SkladPolozka > 0 && KontextInfo.Zdroj > 0 && Master.GetItemInt32(0, "umisteni_2", 0) != 0)
			{
				int rozpad;
				rozpad = GetRozpadId2FromPolozka();
				if (rozpad != 0 && rozpad != Master.GetItemInt32(0, "rozpad_2", 0))
				{
					// Both the in-memory Master row and the stored attribute are written, so later
					// reads in this method and the saved record agree.
					DataContainer.SetRelation(Master, 0, "rozpad_2", rozpad);
					SqlSelect.SetAttribute(base.ClassNumber, base.RecordNumber, "rozpad_2", false, rozpad);
				}
			}
			
			switch (KontextInfo.StdFunkce)
			{
				case WMSFunkce.KontrolaPozice:
				case WMSFunkce.ZpracovaniDokladu:
				case WMSFunkce.GORPrijem:
					{
						int rozpad = Master.GetItemInt32(0, "rozpad", 0);

						// This looks for any other item of the same WMS document with the same
						// rozpad. The record's own number is excluded, so the record never matches
						// itself.
						string sql = "select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where rozpad="
							+ Format.ToSql(rozpad) + " and wms_doklad="
							+ Format.ToSql(KontextInfo.WmsDoklad) + " and cislo_nonsubjektu <> "
							+ Format.ToSql(RecordNumber);

						int existujiciEntry = SqlSelect.GetInt32(sql, 0);

						// A duplicate breakdown within one document raises error GatWMS022216.
						if (existujiciEntry > 0) Noris.Srv.Message.Error("GatWMS022216");
					}
					break;
			}
			switch (KontextInfo.StdFunkce)
			{
				case WMSFunkce.VydejZbozi:
				case WMSFunkce.Zapujcka:
				case WMSFunkce.MeziskladovyPrevod:
				case WMSFunkce.BaleniVydejky:
				case WMSFunkce.VydejRezervace:
				case WMSFunkce.IntelekBaleni:
				case WMSFunkce.AutomobileVydejZbozi:
					// The stock check is skipped when pouze_kontrola is "A". It is also skipped
					// when pouze_ciste_dimenze is "A" while vychystani is "N".
					if (WmsFunkceInst.GetParametr(KontextInfo.WmsFunkce, "pouze_kontrola", "N") == "A") break;
					if (WmsFunkceInst.GetParametr(KontextInfo.WmsFunkce, "pouze_ciste_dimenze", "N") == "A" && WmsFunkceInst.GetParametr(KontextInfo.WmsFunkce, "vychystani", "N") == "N") break;
					int rozpad_2 = Master.GetItemInt32(0, "rozpad_2", 0);
					// The check runs only when no target breakdown is set. It compares pocet_stav
					// of the source breakdown with the summed pocet of every type 'O' item on this
					// document for that breakdown. Example: stock 10 against items summing to 12
					// raises GatWMS022309 with 12 and 10.
					if (rozpad_2 == 0)
					{
						int rozpad = Master.GetItemInt32(0, "rozpad", 0);
						decimal quantity = SqlSelect.GetDecimal("select pocet_stav from lcs.stav_sk_rozpad where cislo_nonsubjektu = " + Format.ToSql(rozpad), 0);
						decimal quantity2 = SqlSelect.GetDecimal("select sum(pocet) from lcs.wms_polozka_22 where typ = 'O' and rozpad = " + Format.ToSql(rozpad) + " and wms_doklad = " + Format.ToSql(Master.GetItemInt32(0, "wms_doklad", 0)));
						if (quantity < quantity2)
							Message.Error("GatWMS022309", quantity2.ToString(), quantity.ToString());
						break;
					}
					break;
			}
			// Reservation handling is skipped once the record has stav "R".
			if (Master.GetItemString(0, "stav", String.Empty).ToUpper() != "R")
			{
				switch (KontextInfo.StdFunkce)
				{
					case WMSFunkce.VydejRezervace:
						// If a source document entry is already linked, its quantities are
						// recalculated. Otherwise, a positive pocet adds a new entry to the source
						// document.
						int podklad_polozka = Master.GetItemInt32(0, "podklad_polozka", 0);
						if (podklad_polozka > 0)
						{
							_PrepoctiRezervace(podklad_polozka);
						}
						else
						{
							decimal pocet = Master.GetItemDecimal(0, "pocet", 0.0M);
							if (pocet > 0.0M)
							{
								// The source document is opened with an instance of its own class,
								// which is looked up from its record number.
								using (WhdInst doklad = (WhdInst)GetInstance(SqlSelect.GetClassNumber(KontextInfo.WmsPodklad)))
								{
									doklad.Retrieve(KontextInfo.WmsPodklad);
									int entryNumber;
									entryNumber = doklad.NewEntry();
									// pocet_jednotka starts at 0. The real quantity is applied
									// after the first Update by
									// ChangeQuantityWithoutChangingUnitPrice, followed by a master
									// recalculation and a second Update.
									doklad.DataContainer.SetItem(doklad.Entries, entryNumber, "pocet_jednotka", 0);
									doklad.DataContainer.SetRelation(doklad.Entries, entryNumber, "sklad", SkladPolozka);
									doklad.DataContainer.SetRelation(doklad.Entries, entryNumber, "zdroj", KontextInfo.Zdroj);
									VlastnostiRozpadu vlastnosti = WmsGlobals.VlastnostiRozpadu(KontextInfo.Zdroj, SkladPolozka);
									StavSkRozpadSrv.Rozpad rozpad;
									// The source breakdown is used when there is no target
									// location, and the target breakdown otherwise.
									if (Master.IsNull(0, "umisteni_2"))
									{
										rozpad = GetRozpad1FromPolozka(vlastnosti);
									}
									else
									{
										rozpad = GetRozpad2FromPolozka(vlastnosti);
									}
									// načtu nastavení pro kontrolu dimenzí (aby mi v rámci SetupFields nedoplnil konkrétní sarži, příp. další nepovinnosledovanou dimenzi, pokud je v tabulce wms_polozka políčko NULL)
									String vychystani = WmsFunkceInst.GetParametr(KontextInfo.WmsFunkce, "vychystani", "N"); // G.028385 - a "N" je i ve schránce, takže dáme tady
									// When pouze_ciste_dimenze is unset, its default falls back to
									// the vychystani value, which itself defaults to "N". Example:
									// vychystani "A" with pouze_ciste_dimenze unset gives cwl
									// true, so the non-required dimensions are cleared instead of
									// the untracked ones.
									bool cwl = WmsFunkceInst.GetParametr(KontextInfo.WmsFunkce, "pouze_ciste_dimenze", vychystani) == "A"; // G.052227
									if (cwl)
										rozpad.VymazatNepovinne(vlastnosti);
									else
										rozpad.VymazatNesledovane(vlastnosti);
									rozpad.NaplnDoPolozky(doklad, entryNumber);
									// The unit defaults to KontextInfo.MjZaklad and is written
									// only when it differs from the unit the entry already has.
									int mj = Master.GetItemInt32(0, "merna_jednotka", KontextInfo.MjZaklad);
									if (mj != doklad.Entries.GetItemInt32(entryNumber, "jednotka", 0))
										doklad.DataContainer.SetRelation(doklad.Entries, entryNumber, "jednotka", mj);
									doklad.Update();
									doklad.ChangeQuantityWithoutChangingUnitPrice(entryNumber, pocet);
									doklad.RecalcMasterFromEntries();
									doklad.Update();
									
									// Class 214 documents also get pocet_rezervace set to the same
									// quantity, which needs a third Update.
									if (doklad.ClassNumber == 214)
									{
										doklad.Entries.SetItem<decimal>(entryNumber, "pocet_rezervace", pocet);
										doklad.Update();
									}
									// The document is realized whenever its stav is not "1". A
									// missing stav reads as "0", so it is realized in that case
									// too.
									if (doklad.Master.GetItemString(0, "stav", "0") != "1")
									{
										using (INrsCowley cowley = NrsCowley.GetCowley(doklad.ClassNumber, "realizuj", doklad.FolderNumber, false))
										{
											cowley.UserData.Add("WMS", true);
											cowley.Initialize(doklad.RecordNumber, null);
											cowley.ParamsOK = true;
											cowley.Run();
										}
									}
									// The new entry's number is written straight into the stored
									// record. A later save that reads it then takes the
									// _PrepoctiRezervace branch instead of adding another entry.
									SqlSelect.ExecuteNonQuery("update lcs.wms_polozka_22 set podklad_polozka = " + Format.ToSql(doklad.Entries.GetItemInt32(entryNumber, "cislo_objektu")) + " where cislo_nonsubjektu = " + Format.ToSql(base.RecordNumber));
								}
							}
						}
						break;
				}
			}
			// Item-level realization here defaults to "N" for polozkova_realizace, unlike the plan
			// branch above, where it defaults to "A".
			if (Master.GetItemString(0, "stav", String.Empty).ToUpper() != "R" && GetParametr("polozkova_realizace", "N") == "A")
			{
				switch (KontextInfo.StdFunkce)
				{
					case WMSFunkce.PrijemZbozi:
						RealizaceDokladuCwl.RealizacePolozky(this, KontextInfo.StdFunkce);
						break;
				}
			}
			if (Master.GetItemString(0, "stav", string.Empty).ToUpper() == "Z")
			{
				switch (KontextInfo.StdFunkce)
				{
					case WMSFunkce.MtZaskladneni:
						decimal pocet = Master.GetItemDecimal(0, "pocet", 0);
						// Candidates are type '1', stav '0' items of the same zdroj, taken only
						// from warehouses that the function returns for the current user.
						string sql = @"SELECT top 1 p.cislo_objektu, p.cislo_subjektu, p.umisteni 
FROM lcs.sk_hlavicka h 
JOIN lcs.sk_polozka p on p.cislo_subjektu = h.cislo_subjektu
JOIN lcs.nf_wms_dostupne_sklady_22(:userid) s ON s.cislo_subjektu = p.sklad
WHERE p.typ = '1' AND p.stav = '0' AND p.zdroj = :zdroj";

						VlastnostiRozpadu vlastnosti = WmsGlobals.VlastnostiRozpadu(KontextInfo.Zdroj, SkladPolozka);
						StavSkRozpadSrv.Rozpad rozpad = GetRozpad1FromPolozka();
						// Each dimension is wrapped in coalesce on both sides, so NULL matches the
						// stated fallback. Example: a NULL batch matches items whose vyrobni_cislo
						// is NULL or 0. For jednotka, a NULL MjSpecial falls back to p.jednotka,
						// so any unit matches.
						String[] pole = {"coalesce(p.vyrobek, 0) = coalesce(" + Format.ToSql(rozpad.Vyrobek) + ", 0)", "coalesce(p.vyrobni_cislo, 0) = coalesce(" + Format.ToSql(rozpad.Sarze) + ", 0)", "coalesce(p.varianta_zbozi, 0) = coalesce(" + Format.ToSql(rozpad.VariantaZbozi) + ", 0)", "coalesce(p.jakost, 0) = coalesce(" + Format.ToSql(rozpad.Jakost) + ", 0)", "coalesce(p.obchodni_pripad, 0) = coalesce(" + Format.ToSql(rozpad.ObchodniPripad) + ", 0)", "coalesce(p.jednotka, 0) = coalesce(" + Format.ToSql(rozpad.MjSpecial) + ", p.jednotka,  0)", "coalesce(p.exspirace, '1950.01.01') = coalesce(" + Format.ToSql(rozpad.Exspirace) + ", '1950.01.01')", "coalesce(p.rozpad_cena_jedn, 1) = coalesce(" + Format.ToSql(rozpad.RozpadCenaJedn) + ", 1)", "coalesce(p.uz_id1, 0) = coalesce(" + Format.ToSql(rozpad.UzId1) + ", 0)", "coalesce(p.uz_id2, '') = coalesce(" + Format.ToSql(rozpad.UzId2) + ", '')" };
						sql = sql + " AND " + String.Join(" AND ", pole);
						// The conversion factor is compared only when the warehouse tracks both
						// the special unit and its conversion.
						if (vlastnosti.SledMjSpecial == "A" && vlastnosti.SledPrepocetSpecial == "A")
							sql = sql + " AND coalesce(p.prepocet_jednotka, 0) = coalesce(" + Format.ToSql(rozpad.PrepocetSpecial) + ", 0)";

						// The placeholders are replaced as plain text before any filter is applied
						// to the select.
						sql = sql.Replace(":userid", Format.ToSql(gCache.UserNumber));
						sql = sql.Replace(":zdroj", Format.ToSql(KontextInfo.Zdroj));

						// filtr is read as a parameter string. A value that is not numeric makes
						// Convert.ToInt32 throw.
						int filtr = Convert.ToInt32(WmsFunkceInst.GetParametr(KontextInfo.WmsFunkce, "filtr", "0"));
						if (filtr > 0)
						{
							BigFilter f = new BigFilter(filtr);
							SqlParser.ApplyFiltersToSelect(ref sql, 210, 0, new BigFilter[] { f });
						}
						sql = sql + " ORDER BY cislo_objektu";
						Noris.Srv.Message.Info("GatWMS022308", sql);
						// Each pass re-runs the query and takes the first matching item by
						// cislo_objektu, consuming all of it or only the part still needed.
						// Example: pocet 7 with a first item of 5 leaves 2. If the next item holds
						// 4, it is split into a duplicate of 2 and an item of 2, and pocet becomes
						// 0.
						while (pocet > 0.0M)
						{
							int nextPolozkaId;
							int nextDokladId;
							using (Noris.Srv.Datastore ds = SqlSelect.CreateDatastore(sql))
							{
								// When no candidate is left, error GatWMS022284 reports the
								// quantity still missing.
								if (ds.Retrieve() == 0) Noris.Srv.Message.Error("GatWMS022284", pocet.ToString("0.######"));
								nextPolozkaId = ds.GetItemInt32(0, "cislo_objektu");
								nextDokladId = ds.GetItemInt32(0, "cislo_subjektu");
							}
							using (Noris.LCS.Warehouse.WhdInst doklad = (WhdInst)Noris.Srv.NrsInstance.GetInstance(210))
							{
								doklad.Retrieve(nextDokladId);
								int entryNumber;
								entryNumber = doklad.Entries.Find("cislo_objektu=" + nextPolozkaId);
								if (entryNumber < 0) Noris.Srv.Message.Error("GatWMS022285");
								decimal quantity = doklad.Entries.GetItemDecimal(entryNumber, "pocet", 0);
								if (quantity > pocet)
								{
									int duplicateEntry;
									// The duplicate keeps the remainder. Only the original entry,
									// reduced to the needed amount, is realized below.
									duplicateEntry = Noris.Cyvelin.Srv.Globals.DuplicateEntry(doklad, entryNumber);
									doklad.ChangeQuantityWithoutChangingUnitPrice(duplicateEntry, quantity - pocet);
									doklad.ChangeQuantityWithoutChangingUnitPrice(entryNumber, pocet);
									pocet = 0.0M;
								}
								else
								{
									pocet -= quantity;
								}
								int sklad = doklad.Entries.GetItemInt32(entryNumber, "sklad");
								VlastnostiRozpadu vlastnosti2 = WmsGlobals.VlastnostiRozpadu(KontextInfo.Zdroj, sklad);
								// The tracked dimensions are filled according to the properties of
								// the item's own warehouse, which may differ from SkladPolozka.
								rozpad.NaplnDoPolozkySledovane(doklad, entryNumber, vlastnosti2);
								String djratUmisteni = SqlSelect.GetReference(Master.GetItemInt32(0, "umisteni_1"));  // G.035143
								// The place is found by the reference of umisteni_1 inside the
								// item's warehouse. If none exists, GatWMS022286 reports both the
								// warehouse and the location reference.
								int misto = SqlSelect.GetInt32("select top 1 cislo_subjektu from lcs.misto where sklad = " + Format.ToSql(sklad) + " and reference_subjektu = " + Format.ToSql(djratUmisteni), 0); // G.035143
								if (misto == 0) Noris.Srv.Message.Error("GatWMS022286", SqlSelect.GetReference(sklad), djratUmisteni);
								doklad.DataContainer.SetRelation(doklad.Entries, entryNumber, "umisteni", misto);
								// This links the entry to this WMS record before the save.
								doklad.EntriesRelations.AddRelation(23559, RecordNumber, entryNumber);
								if (doklad.HasChanges)
								{
									doklad.RecalcMasterFromEntries();
									doklad.Update();
								}
							}
							// Realization is limited to the chosen entry through
							// EntryNumbersToRealize.
							using (WhDocFncRealizeBaseCwl ri = (WhDocFncRealizeBaseCwl)NrsCowley.GetCowley(210, "realizuj", SqlSelect.GetFolderNumber(nextDokladId), true))
							{
								ri.UserData.Add("WMS", true);
								ri.Initialize(nextDokladId, this);
								ri.EntryNumbersToRealize = new Int32Array(new int[] { nextPolozkaId });
								ri.ParamsOK = true;
								ri.Run();
							}
							// If the document's realizovano attribute reads "P" afterwards, it is
							// realized again, this time without restricting the entries.
							if ("P" == SqlSelect.GetAttributeString(210, nextDokladId, "realizovano", false))
							{
								using (WhDocFncRealizeBaseCwl ri = (WhDocFncRealizeBaseCwl)NrsCowley.GetCowley(210, "realizuj", SqlSelect.GetFolderNumber(nextDokladId), true))
								{
									ri.UserData.Add("WMS", true);
									ri.Initialize(nextDokladId, this);
									ri.ParamsOK = true;
									ri.Run();
								}
							}
						}
						// The operator is copied from the WMS document when it differs. stav is
						// then set to "R" both in storage and in Master.
						int num2 = SqlSelect.GetAttributeInt32(22264, Master.GetItemInt32(0, "wms_doklad"), "operator", false);
						if (num2 != Master.GetItemInt32(0, "operator"))
							SqlSelect.SetAttribute(base.ClassNumber, base.RecordNumber, "operator", false, num2);
						SqlSelect.SetAttribute(base.ClassNumber, base.RecordNumber, "stav", false, "R");
						DataContainer.SetItem(Master, 0, "stav", "R");
						break;
				}
			}
			WMSFunkce stdFunkce = KontextInfo.StdFunkce;
			switch (stdFunkce)
			{
				case WMSFunkce.PrijemZbozi:
				case WMSFunkce.VydejZbozi:
				case WMSFunkce.StornoDokladu:
				case WMSFunkce.GenerovaniVracenky:
				case WMSFunkce.Zapujcka:
				case WMSFunkce.MeziskladovyPrevod:
				case WMSFunkce.BaleniVydejky:
				case WMSFunkce.VraceniZapujcky:
				case WMSFunkce.VydejRezervace:
				case WMSFunkce.IntelekBaleni:
				case WMSFunkce.AutomobileVydejZbozi:
					// A positive k_ulozeni in UserData creates a copy of this record with that
					// quantity. Its podklad_polozka is cleared, so the copy is not tied to the
					// same source entry. The copy's number is appended to "duplicates" when the
					// caller supplied that key.
					if (ea.UserData.ContainsKey("k_ulozeni"))
					{
						decimal k_ulozeni = Convert.ToDecimal(ea.UserData["k_ulozeni"]);
						if (k_ulozeni > 0.0M)
						{
							WmsPolozkaInst instance = (WmsPolozkaInst)GetInstance(ClassNumber, FolderNumber);
							instance.Duplicate(RecordNumber, ea.UserData);
							instance.Master.SetNull("podklad_polozka");
							instance.DataContainer.SetItem(instance.Master, 0, "pocet", k_ulozeni);
							instance.Update();
							if (ea.UserData.ContainsKey("duplicates"))
								(ea.UserData["duplicates"] as Int32Array).Add(instance.RecordNumber);
						}
					}
					break;
			}
		}
		/// <summary>
		/// Sets the source entry's quantity, and for class 214 its pocet_rezervace, from the summed
		/// pocet of this document's WMS items linked to the entry. The entry is deleted when its
		/// quantity ends at 0.
		/// </summary>
		private void _PrepoctiRezervace(int podkladPolozka)
		{
			// ROZDÍLY STAVŮ
			decimal nynejsi_pocet_polozek = SqlSelect.GetDecimal("select sum(pocet) from lcs.wms_polozka_22 where wms_doklad = " + Format.ToSql(KontextInfo.WmsDoklad) + " and podklad_polozka = " + Format.ToSql(podkladPolozka), 0);
			DataRow dr = SqlSelect.RetrieveDataRow("select pocet, pocet_real, pocet_real_uziv, pocet_rezervace, pocet_kontrola from lcs.sk_polozka where cislo_objektu = " + Format.ToSql(podkladPolozka));
			decimal pocet_old = Datastore.GetItemDecimal(dr, "pocet", 0);
			decimal pocet_real_old = Datastore.GetItemDecimal(dr, "pocet_real", 0);
			decimal pocet_real_uziv_old = Datastore.GetItemDecimal(dr, "pocet_real_uziv", 0);
			decimal pocet_rezervace_old = Datastore.GetItemDecimal(dr, "pocet_rezervace", 0);
			decimal pocet_kontrola_old = Datastore.GetItemDecimal(dr, "pocet_kontrola", 0);
			// rozdil_vyskladneni is the realized quantity beyond the reservation. Example: pocet
			// 10, pocet_real 4 and pocet_rezervace 1 give 3, so rozdil_aktualni_pocet is 7.
			decimal rozdil_vyskladneni = pocet_real_old - pocet_rezervace_old;
			decimal rozdil_aktualni_pocet = pocet_old - rozdil_vyskladneni;
			decimal novy_pocet = nynejsi_pocet_polozek + rozdil_vyskladneni;

			int classNumber = SqlSelect.GetClassNumber(KontextInfo.WmsPodklad);

			using (WhdInst doklad = (WhdInst)GetInstance(classNumber))
			{
				doklad.Retrieve(KontextInfo.WmsPodklad);
				int entryNumber = doklad.Entries.Find("cislo_objektu=" + podkladPolozka.ToString());

				// Continuing the example, an item sum of 9 exceeds 7, so the entry quantity
				// becomes 9+3=12.
				if (nynejsi_pocet_polozek > rozdil_aktualni_pocet)
				{
					doklad.ChangeQuantityWithoutChangingUnitPrice(entryNumber, novy_pocet);
					doklad.Update();
				}

				if (classNumber == 214)
				{
					// The reservation is raised to the item sum. When the sum falls, the
					// reservation is lowered to the sum but never below pocet_kontrola.
					if (nynejsi_pocet_polozek > pocet_rezervace_old)
					{
						doklad.Entries.SetItem<decimal>(entryNumber, "pocet_rezervace", nynejsi_pocet_polozek);
						doklad.Update();
					}
					if (nynejsi_pocet_polozek < pocet_rezervace_old && pocet_rezervace_old > pocet_kontrola_old)
					{
						if (nynejsi_pocet_polozek <= pocet_kontrola_old)
							doklad.Entries.SetItem<decimal>(entryNumber, "pocet_rezervace", pocet_kontrola_old);
						else
							doklad.Entries.SetItem<decimal>(entryNumber, "pocet_rezervace", nynejsi_pocet_polozek);
						doklad.Update();
					}
				}

				// The entry quantity is reduced but never below pocet_real_uziv. Example: a sum of
				// 5 gives novy_pocet 8, and with pocet_real_uziv 9 the entry is set to 9.
				if (nynejsi_pocet_polozek < rozdil_aktualni_pocet && pocet_old > pocet_real_uziv_old)
				{
					if (novy_pocet <= pocet_real_uziv_old)
						doklad.ChangeQuantityWithoutChangingUnitPrice(entryNumber, pocet_real_uziv_old);
					else
						doklad.ChangeQuantityWithoutChangingUnitPrice(entryNumber, novy_pocet);
				}

				if (doklad.Entries.GetItemDecimal(entryNumber, "pocet") == 0.0M)
				{
					doklad.DeleteEntry(entryNumber);
				}
				doklad.RecalcMasterFromEntries();
				doklad.Update();
			}
		}
		/// <summary>
		/// Both warehouses default to KontextInfo.Sklad, and each is replaced by the sklad of its
		/// location when that location is set. Equal warehouses raise an error.
		/// </summary>
		public Int32Array GenerujMezisladovyPrevod(decimal pocet)
		{
			Int32Array doklady_array = new Int32Array();
			int zdroj = KontextInfo.Zdroj;
			int sklad1 = KontextInfo.Sklad, sklad2 = KontextInfo.Sklad;
			int umisteni_1 = Master.GetItemInt32(0, "umisteni_1", 0);
			int umisteni_2 = Master.GetItemInt32(0, "umisteni_2", 0);
			if (umisteni_1 > 0) sklad1 = SqlSelect.GetAttributeInt32(414, umisteni_1, "sklad", AttributeTypes.EvidNumber);
			if (umisteni_2 > 0) sklad2 = SqlSelect.GetAttributeInt32(414, umisteni_2, "sklad", AttributeTypes.EvidNumber);
			if (sklad1 == sklad2) Noris.Srv.Message.Error("Meziskladový převod nelze provádět mezi umístěními jednoho skladu.");
			Int32Array radyMPPnaSrc;
			// Exactly one record must be related to the source warehouse on this relation.
			// Otherwise, the error GatWMS023364 is raised with the warehouse reference.
			int qMPPnaSrc = SqlSelect.GetRecordsForRelation(23587, sklad1, RelationSide.Master, out radyMPPnaSrc);
			if (qMPPnaSrc != 1) Noris.Srv.Message.ErrorWithContext(151, 0, sklad1, "GatWMS023364", new object[]
				{
					SqlSelect.GetReference(sklad1)
				});
			int radaMPP = radyMPPnaSrc[0];
			using (WhdInst doklad = (WhdInst)NrsInstance.GetInstance(211, radaMPP))
			{
				doklad.Reset();
				doklad.DataContainer.SetItem(doklad.Master, 0, "datum", Noris.LCS.Base.Globals.GetDate());
				doklad.DataContainer.SetRelation(doklad.Master, 0, "sklad", sklad1);
				doklad.DataContainer.SetRelation(doklad.Master, 0, "sklad2", sklad2);
				int druh_sk_pohyb = Convert.ToInt32(GetParametr("druh_sk_pohyb", "0"));
				if (druh_sk_pohyb != 0) doklad.DataContainer.SetRelation(doklad.Master, 0, "druh_sk_pohyb", druh_sk_pohyb);
				int rozpad_old = Master.GetItemInt32(0, "rozpad");
				VlastnostiRozpadu vlastnosti = WmsGlobals.VlastnostiRozpadu(zdroj, sklad1);
				StavSkRozpadSrv.Rozpad rozpad = new Noris.LCS.Warehouse.StavSkRozpadSrv.Rozpad(rozpad_old);

				int newEntry = doklad.NewEntry();
				doklad.DataContainer.SetRelation(doklad.Entries, newEntry, "sklad", sklad1);
				doklad.DataContainer.SetRelation(doklad.Entries, newEntry, "zdroj", zdroj);
				doklad.DataContainer.SetRelation(doklad.Entries, newEntry, "jednotka", WmsGlobals.GetMjZaklad(zdroj, sklad1));
				doklad.DataContainer.SetItem(doklad.Entries, newEntry, "pocet_jednotka", pocet);
				rozpad.NaplnDoPolozkySledovane(doklad, newEntry, vlastnosti);
				// The batch is set after the tracked dimensions are filled, so the value from
				// vyrobni_sarze_rel is the one kept.
				doklad.DataContainer.SetRelation(doklad.Entries, newEntry, "vyrobni_cislo", Master.GetItemInt32(0, "vyrobni_sarze_rel", 0));
				doklad.DataContainer.SetRelation(doklad.Entries, newEntry, "umisteni", umisteni_1);
				doklad.EntriesRelations.AddRelation(23578, RecordNumber, newEntry);
				CallPrenosPolozkyEvent(doklad, newEntry);
				// The row count is checked after CallPrenosPolozkyEvent. If no entries remain,
				// only warning GatWMS022969 is issued and the returned array stays empty.
				if (doklad.Entries.RowCount() > 0)
				{
					doklad.RecalcMasterFromEntries();
					doklad.Update();
					using (INrsCowley cwlr = NrsCowley.GetCowley(211, "realizuj", doklad.FolderNumber, true))
					{
						cwlr.UserData.Add("BezKontrolySarzi", true); // G.036211
						cwlr.UserData.Add("WMS", true);
						cwlr.Initialize(doklad.RecordNumber, null);
						cwlr.ParamsOK = true;
						cwlr.Run();
					}
					using (INrsCowley cwl2 = NrsCowley.GetCowley(211, "vystav_navaznou_prj", doklad.FolderNumber, true))
					{
						Int32Array polozky;
						// All entries of the new document are passed to vystav_navaznou_prj. The
						// first result is taken as the follow-up document, every one of its
						// entries is set to umisteni_2, and that document is realized.
						SqlSelect.GetInt32Array("select cislo_objektu from lcs.sk_polozka where cislo_subjektu =" + Format.ToSql(doklad.RecordNumber), out polozky);
						cwl2.Initialize(polozky, null);
						cwl2.ParamsOK = true;
						cwl2.Run();
						int novyVydej = cwl2.ResultSet[0];
						using (INrsInstance vydej = NrsInstance.GetInstance(210))
						{
							vydej.Retrieve(novyVydej);
							for (int i = 0; i < vydej.Entries.RowCount(); i++)
								vydej.DataContainer.SetRelation(vydej.Entries, i, "umisteni", Master.GetItemInt32(0, "umisteni_2", 0));
							vydej.Update();
						}
						using (INrsCowley cw = NrsCowley.GetCowley(210, "realizuj", SqlSelect.GetFolderNumber(novyVydej), true))
						{
							cw.UserData.Add("WMS", true);
							cw.Initialize(novyVydej, null);
							cw.ParamsOK = true;
							cw.Run();
						}
					}
					// The returned array holds only the class 211 document, not the follow-up
					// document.
					doklady_array.Add(doklad.RecordNumber);
				}
				else
				{
					Message.Warning("GatWMS022969");
				}
			}
			return doklady_array;
		}
	}
}

/*
 * Carries the quantities picked or received in a WMS document into its source warehouse document
 * (podklad). It then realizes and prints that source, as set by the parameters of the document's
 * WMS function. Both methods read the WMS items from lcs.wms_polozka_22 and walk the source
 * entries from the last row down. They hand each matching group of items to
 * _GroupPolozkaWMS2Podklad with _PrenosNaPodklad. Items left over are then set to state R,
 * optional _RozpadDoVP splitting runs, and the source is recalculated, saved and passed to
 * KontrolaDuplicityVC. The second method first generates a fresh source from a reservation and
 * works on that one instead.
 */
using System;
using System.Data;
using Noris.LCS.PrimaryVATDocument;
using Noris.LCS.Warehouse;
using Noris.Srv;
using Noris.Cyvelin.WMS.Stores;
using Noris.Cyvelin.Srv;

namespace Noris.Cyvelin.WMS
{
	/// <commentary>
	///   REALIZACE DOKLADU CWL - 022022
	/// </commentary>
	public partial class RealizaceDokladuCwl : Noris.Srv.NrsCowley
	{
		/// <summary>
		/// Realizace dokladu (022001)
		/// </summary>
		private void _RealizaceDokladu_22001(WmsDokladInst wmsDokladInst)
		{
			// iPodklad stays 0 when no source is linked yet; the record returned by
			// _GetPodkladInst is then linked back once it has been saved.
			int iDoklad = wmsDokladInst.RecordNumber;
			int iPodklad = wmsDokladInst.Master.GetItemInt32(0, "podklad", 0);
			int iFunkce = wmsDokladInst.Master.GetItemInt32(0, "wms_funkce");
			int iSklad = wmsDokladInst.Master.GetItemInt32(0, "sklad", 0);

			// The base function picks the branches below, while iFunkce itself stays the key for
			// every parameter lookup.
			WMSFunkce funkce = (WMSFunkce)WmsFunkce.GetInfo(iFunkce).BaseFce;

			WhdInst pvdDoklad = _GetPodkladInst(wmsDokladInst);

			if (funkce == WMSFunkce.PrijemZbozi)
			{
				Int32Array pom;
				// For a goods receipt, _GenerovaniVyrobnichCisel runs on each WMS item in poradi_1
				// order before anything else, also when only checking.
				SqlSelect.GetInt32Array("select cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad=" + iDoklad.ToSql() + " order by poradi_1", out pom);
				for (int i = 0; i < pom.Length; i++)
				{
					_GenerovaniVyrobnichCisel(pom[i]);
				}
			}

			// Any value other than N means check only: items are marked realized, and the source
			// document is neither edited nor saved.
			bool pouzeKontrola = (WmsFunkceInst.GetParametr(iFunkce, "pouze_kontrola", "N") != "N");

			if (pouzeKontrola)
			{
				Int32Array pom;
				// Only items not yet in state R are touched; each is retrieved into one shared
				// instance, set to R and updated in turn.
				if (SqlSelect.GetInt32Array("select cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad=" + iDoklad.ToSql() + " and stav <> 'R'", out pom) > 0)
				{
					WmsPolozkaInst polozka = (WmsPolozkaInst)NrsInstance.GetInstance(22265); // lcs.wms_polozka
					foreach (int item in pom)
					{
						polozka.Retrieve(item);
						polozka.DataContainer.SetItem(polozka.Master, 0, "stav", "R");
						polozka.Update();
					}
				}
			}
			else
			{
				// A soupiska source is processed first, before its entries are reconciled.
				if (_JeSoupiska(iPodklad)) _ZpracovaniSoupisky(iPodklad, wmsDokladInst);

				// Rows are visited from the end because DeleteEntry removes rows, so going
				// downward keeps the indexes of rows still to be visited valid.
				for (int nItem = pvdDoklad.Entries.Rows.Count - 1; nItem >= 0; nItem--)
				{
					var row = nItem;
					var nZdroj = pvdDoklad.Entries.GetItemInt32(row, PvdEntry.Columns.Source, 0);
					// Only entries whose source record belongs to the article class are
					// reconciled; all others stay as they are.
					if (SqlSelect.GetClassNumber(nZdroj) != NrsClass.GetClassNumber(typeof(ArtInst))) continue;

					string typKmenKarta = SqlSelect.GetAttributeString(NrsClass.GetClassNumber(typeof(ArtInst)), nZdroj, "typ_kmen_karta", false, "");
					if (typKmenKarta == "S" || typKmenKarta == "U") continue; // 082021, 092021 - Z materiálu se dopočítávají polotovary, které je ale nutno nevyskladnit
					// A null value reads as 1 in both checks, so an entry with a null Stav is
					// skipped, and so is one whose document status is not 1.
					if (pvdDoklad.Entries.GetItemString(row, PvdEntry.Columns.StatusDokladu, "1") != "1") continue;
					if (pvdDoklad.Entries.GetItemString(row, PvdEntry.Columns.Stav, "1") == "1") continue;

					int pomItem = pvdDoklad.Entries.GetItemInt32(row, PvdEntry.Columns.ObjectNumber, 0);
					int radka = pvdDoklad.Entries.GetItemInt32(row, "cislo_radky");
					decimal dbPocet = pvdDoklad.Entries.GetItemDecimal(row, WhdEntry.Columns.Pocet);

					// smazat decides whether an entry with no linked WMS item may be deleted; it
					// defaults to yes, and the two checks below can switch it off.
					bool smazat = (WmsFunkceInst.GetParametr(iFunkce, "smazat_nesplnene_polozky", "A") == "A");

					// čím má řádek rezervaci, tím má větší prioritu než dělení vp 022080/022084
					if (dbPocet > 0 && WmsFunkceInst.GetParametr(iFunkce, "polozkova_realizace", "N") == "A"
						&& WmsFunkceInst.GetParametr(iFunkce, "odsunout_nedoresene_polozky", "N") == "A")
						smazat = false;

					// má podklad a neočekávaný přesun se rušit nebude
					Int32Array pomArr;
					// An entry with at least one relation 22432 on its row is never deleted here.
					if (pvdDoklad.EntriesRelations.GetRelations(22432, row, out pomArr) > 0) smazat = false;

					// Despite its name, pocet holds the record number of the first WMS item linked
					// to this entry, or 0 when there is none.
					int pocet = SqlSelect.GetInt32("SELECT top 1 cislo_nonsubjektu FROM lcs.wms_polozka_22 WHERE wms_doklad=" + iDoklad.ToSql() + " and podklad_polozka=" + pomItem.ToSql() + " order by poradi_1");
					if (pocet == 0)
					{
						// odebrat neexistující řádek
						if (dbPocet > 0)
						{
							// The info message with the row number is raised only when the entry
							// asked for a positive quantity.
							Message.InfoWithContext(RecordNumbersClassNumber, FolderNumber, iDoklad, "GatWMS022097", radka.ToString());
						}

						if (smazat)
						{
							pvdDoklad.DeleteEntry(row);
						}
					}
					else
					{
						string pomCmd = "SELECT * FROM lcs.wms_polozka_22 WHERE wms_doklad=" + iDoklad.ToSql() + " and podklad_polozka=" + pomItem.ToSql() + " order by poradi_1";
						// All WMS items linked to this entry are folded into it in poradi_1 order;
						// !smazat passes the keep decision made above on to the grouping.
						_GroupPolozkaWMS2Podklad(iFunkce, pvdDoklad, row, _PrenosNaPodklad, GroupVisitorString, pomCmd, 0, !smazat);
					}
				}

				// Odebrat záznamy, u kterých byly doresování hotovo
				int i = pvdDoklad.Entries.RowCount() - 1;
				for (; i >= 0; i--)
				{
					// Any entry left with a quantity of zero or less, or null, is removed, and
					// souhrn_polozka is cleared on it before DeleteEntry.
					if (pvdDoklad.Entries.GetItemDecimal(i, WhdEntry.Columns.Pocet, decimal.Zero) <= decimal.Zero)
					{
						pvdDoklad.Entries.SetNull(i, "souhrn_polozka"); // 022192 - #ID00004562
						pvdDoklad.DeleteEntry(i);
					}
				}

				string pomCommand;

				// WMS items without podklad_polozka have no entry to match, so they are grouped
				// with row -1 instead of an existing row index and with false as the last flag.
				pomCommand = "select * from lcs.wms_polozka_22 where isnull(podklad_polozka,0)=0 and wms_doklad=" + iDoklad.ToSql() + " order by poradi_1";
				_GroupPolozkaWMS2Podklad(iFunkce, pvdDoklad, -1, _PrenosNaPodklad, GroupVisitorString, pomCommand, 0, false);

				// Musí se zrealizovat, aby se opravily kontrolní počty podkladu
				Int32Array polozky;
				// Each item still not in state R is set to R anyway, and a warning carrying its
				// podklad_polozka value is raised for it.
				if (SqlSelect.GetInt32Array("select cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad=" + iDoklad.ToSql() + " and stav<>'R'", out polozky) > 0)
				{
					WmsPolozkaInst polozka = (WmsPolozkaInst)NrsInstance.GetInstance(22265); // lcs.wms_polozka
					foreach (int item in polozky)
					{
						polozka.Retrieve(item);
						polozka.DataContainer.SetItem(polozka.Master, 0, "stav", "R");
						polozka.Update();
						Message.WarningWithContext(polozka.ClassNumber, polozka.FolderNumber, polozka.RecordNumber, "GatWMS022098", polozka.Master.GetItemString(0, "podklad_polozka"));
					}
				}

				Int32Array dokladyVP;
				// A uses documents related through 22800; D uses records related through 23024 and
				// maps each to its product_order. The parameter has one value, so at most one of
				// the two blocks runs.
				if ("A" == WmsFunkceInst.GetParametr(iFunkce, "rozdelovatVP", "N"))
				{
					wmsDokladInst.MasterRelations.GetRelations(22800, RelationSide.Master, out dokladyVP);
					if (dokladyVP.Length > 0) _RozpadDoVP(pvdDoklad, dokladyVP, null);
				}

				if ("D" == WmsFunkceInst.GetParametr(iFunkce, "rozdelovatVP", "N"))
				{
					Int32Array dokladyVPD;
					wmsDokladInst.MasterRelations.GetRelations(23024, RelationSide.Master, out dokladyVPD);
					if (dokladyVPD.Length > 0)
					{
						Int32Array dokladyOrg = new Int32Array();
						for (int k = 0; k < dokladyVPD.Count; k++)
						{
							// Each related record adds exactly one entry, so dokladyOrg and
							// dokladyVPD stay parallel by index for _RozpadDoVP.
							int record = SqlSelect.GetInt32("select product_order from lcs.product_order_operation where cislo_nonsubjektu = " + dokladyVPD[k].ToSql());
							dokladyOrg.Add(record);
						}
						_RozpadDoVP(pvdDoklad, dokladyOrg, dokladyVPD);
					}
				}

				// Master totals are recalculated from the edited entries before saving, so the
				// header matches the rows that are left.
				pvdDoklad.RecalcMasterFromEntries();
				pvdDoklad.Update();

				WmsGlobals.KontrolaDuplicityVC(pvdDoklad.RecordNumber);

				// Only the full realization adds the source to ResultSet.
				this.ResultSet.Add(pvdDoklad.RecordNumber);

				// When the WMS document had no source, the saved one is linked as its podklad, and
				// iPodklad is updated so realization and printing below use it.
				if (iPodklad == 0)
				{
					wmsDokladInst.DataContainer.SetRelation(wmsDokladInst.Master, 0, "podklad", pvdDoklad.RecordNumber);
					iPodklad = pvdDoklad.RecordNumber;
				}

				// With the same two parameters that kept unfinished entries above, entries still
				// in stav 0 are handed to OdsunoutNedoresenePolozky.
				if (WmsFunkceInst.GetParametr(iFunkce, "polozkova_realizace", "N") == "A" && WmsFunkceInst.GetParametr(iFunkce, "odsunout_nedoresene_polozky", "N") == "A")
				{
					Int32Array idVyr;
					if (SqlSelect.GetInt32Array("select cislo_objektu from lcs.sk_polozka where stav = '0' and cislo_subjektu = " + pvdDoklad.RecordNumber.ToSql(), out idVyr) > 0)
					{
						using (INrsCowley cow = NrsCowley.GetCowley(pvdDoklad.ClassNumber, "OdsunoutNedoresenePolozky", SqlSelect.GetFolderNumber(pvdDoklad.FolderNumber), true))
						{
							cow.Initialize(idVyr, this);
							cow.ParamsOK = true;
							cow.Run();
							// Only the first result record is reported. Its user status is
							// switched from the uzivatelsky_stav_zahajeni value to the
							// uzivatelsky_stav_filtr value only when both parameters are set and
							// its class has that column.
							if (cow.ResultSet.Count > 0)
							{
								int record = cow.ResultSet[0];
								Message.WarningWithContext(0, 0, record, "GatWMS022957", SqlSelect.GetReference(record));

								if (!string.IsNullOrEmpty(WmsFunkceInst.GetParametr(iFunkce, "uzivatelsky_stav_filtr", ""))
									&& !string.IsNullOrEmpty(WmsFunkceInst.GetParametr(iFunkce, "uzivatelsky_stav_zahajeni", "")))
								{
									using (INrsInstance pr = NrsInstance.GetInstance(SqlSelect.GetClassNumber(record)))
									{
										pr.Retrieve(record);
										if (pr.Master.Columns.Contains("uzivatelsky_stav")
											&& pr.Master.GetItemString(0, "uzivatelsky_stav") == WmsFunkceInst.GetParametr(iFunkce, "uzivatelsky_stav_zahajeni", ""))
										{
											pr.DataContainer.SetItem(pr.Master, 0, "uzivatelsky_stav", WmsFunkceInst.GetParametr(iFunkce, "uzivatelsky_stav_filtr", ""));
										}
										// The record is saved only when the status was really
										// changed.
										if (pr.HasChanges) pr.Update();
									}
								}
							}
						}
					}
				}


				switch (funkce)
				{
					case WMSFunkce.VydejZbozi:
					case WMSFunkce.MeziskladovyPrevod:

						// A transfer between warehouses always realizes the issue slip, a plain
						// issue only when realizovat_vydejku is A. The transfer receipt follows
						// only when realization returned a non-zero result.
						if (funkce == WMSFunkce.MeziskladovyPrevod || "A" == WmsFunkceInst.GetParametr(iFunkce, "realizovat_vydejku", "N"))
						{
							int result = _RealizujVydejku(iPodklad, iFunkce, iSklad);
							if (result == 0) Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "GatWMS022099");
							else if (funkce == WMSFunkce.MeziskladovyPrevod) _VystavPrevodkuPrijemkuZVydejky(iPodklad, iFunkce, wmsDokladInst);
						}

						// Tisk sestavy
						Int32 iVydejka = Convert.ToInt32(WmsFunkceInst.GetParametr(iFunkce, "sablona_vydejka", "0"));
						// A template id of 0 or less turns printing off.
						if (iVydejka > 0)
						{
							string Tiskarna = WmsFunkceInst.GetParametr(iFunkce, "tiskarna", null);
							Int32 pocet = 1;

							string pocetKopieCommand = WmsFunkceInst.GetParametr(iFunkce, "vyraz_pocet_kopie_vydejka", "");
							// A set vyraz_pocet_kopie_vydejka is read as an expression id and
							// evaluated against the source; an expression returning 3 prints three
							// copies. If it gives no id above 0 the count stays 1 and
							// pocet_kopie_vydejka is not read. A count of 0 or less skips
							// printing.
							if (!string.IsNullOrEmpty(pocetKopieCommand))
							{
								int pocetKopieCommandId = Services.ConvertToInt(pocetKopieCommand, 0);
								if (pocetKopieCommandId > 0)
								{
									pocet = SqlSelect.GetInt32(SqlVyrazInst.GetSelectForSubject(pocetKopieCommandId, iPodklad));
								}
							}
							else
								pocet = Convert.ToInt32(WmsFunkceInst.GetParametr(iFunkce, "pocet_kopie_vydejka", "1"));

							if (pocet > 0) WmsGlobals.TiskDokladu(this, new Int32Array(iPodklad), iVydejka, Tiskarna, pocet, null, true, iSklad);
						}

						break;
					case WMSFunkce.Zapujcka:

						// Provede se pouze tehdy pokud není ve filtr parametrech funkce nastaveno "N, jinak se smlouva realizuje později skrz 022219

						if (WmsFunkceInst.GetParametr(iFunkce, "realizovat_zapujcku", "A") == "A")
						{
							// The contract (class 214) is realized right away unless
							// realizovat_zapujcku is set to something other than A; its default is
							// A.
							INrsCowley cow = NrsCowley.GetCowley(214, "RealizaceSmlouvy", SqlSelect.GetFolderNumber(iPodklad), true); // lcs.smlouva 
							cow.Initialize(iPodklad, this);
							cow.ParamsOK = true;
							cow.Run();
						}

						// Tisk sestavy
						Int32 iSmlouva = Convert.ToInt32(WmsFunkceInst.GetParametr(iFunkce, "sablona_zapujcka", "0"));
						if (iSmlouva > 0)
						{
							string Tiskarna = WmsFunkceInst.GetParametr(iFunkce, "tiskarna", null);
							// The copy count here comes only from pocet_kopie_zapujcka and goes to
							// printing without a check for a positive value.
							Int32 pocet = Convert.ToInt32(WmsFunkceInst.GetParametr(iFunkce, "pocet_kopie_zapujcka", "1"));
							WmsGlobals.TiskDokladu(this, new Int32Array(iPodklad), iSmlouva, Tiskarna, pocet, null, true, iSklad);
						}

						break;
					case WMSFunkce.PrijemZbozi:

						// A receipt is realized only when realizovat_prijemku is A; a result of 0
						// raises error 022099.
						if (WmsFunkceInst.GetParametr(iFunkce, "realizovat_prijemku", "N") == "A")
							if (_RealizujPodklad(iPodklad) == 0) Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "GatWMS022099");

						// Tisk sestavy
						Int32 iPrijemka = Convert.ToInt32(WmsFunkceInst.GetParametr(iFunkce, "sablona_prijemka", "0"));
						if (iPrijemka > 0)
						{
							string Tiskarna = WmsFunkceInst.GetParametr(iFunkce, "tiskarna", null);
							Int32 pocet = Convert.ToInt32(WmsFunkceInst.GetParametr(iFunkce, "pocet_kopie_prijemka", "1"));
							WmsGlobals.TiskDokladu(this, new Int32Array(iPodklad), iPrijemka, Tiskarna, pocet, null, true, iSklad);
						}

						break;
					case WMSFunkce.VytvoreniPoptavky:

						// Here the result of _RealizujPodklad is not checked, so no message
						// follows a result of 0.
						if (WmsFunkceInst.GetParametr(iFunkce, "realizovat_poptavku", string.Empty) == "A")
						{
							_RealizujPodklad(pvdDoklad.RecordNumber);
						}

						break;
				}
			}
		}

		/// <summary>
		/// Realizace dokladu - částečná rezervace
		/// </summary>
		private void _RealizaceDokladu_22036(WmsDokladInst wmsDokladInst)
		{
			int iDoklad = wmsDokladInst.RecordNumber;
			int iPodklad = wmsDokladInst.Master.GetItemInt32(0, "podklad", 0);
			int iFunkce = wmsDokladInst.Master.GetItemInt32(0, "wms_funkce");
			int iSklad = wmsDokladInst.Master.GetItemInt32(0, "sklad", 0);

			WMSFunkce funkce = (WMSFunkce)WmsFunkce.GetInfo(iFunkce).BaseFce;

			// A WMS item with a positive quantity but no podklad_polozka cannot be matched to a
			// reservation row, so it is reported as an error.
			if (0 < SqlSelect.GetInt32("select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where podklad_polozka is null and pocet > 0 and wms_doklad = " + iDoklad.ToSql()))
				Message.ErrorWithContext(this.RecordNumbersClassNumber, this.FolderNumber, iDoklad, "GatWMS022439");

			// With pouze_rezervace at N the reservation is turned into a fresh source; otherwise
			// nothing happens after the check above.
			if (WmsFunkceInst.GetParametr(iFunkce, "pouze_rezervace", "N") == "N")
			{
				// When no item has a positive quantity there is nothing to issue, so only a
				// warning is raised.
				if (SqlSelect.GetInt32("select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where pocet > 0 and wms_doklad = " + iDoklad.ToSql()) == 0)
					Message.WarningWithContext(this.RecordNumbersClassNumber, this.FolderNumber, iDoklad, "GatWMS022440");
				else
				{
					// Control and user-realized counts on every entry of the old source are reset
					// to zero. Relation 23008 keeps a link to that source, and podklad is cleared
					// so that GenerovaniPodkladu creates a new one.
					SqlSelect.ExecuteNonQuery("update lcs.sk_polozka set pocet_kontrola = 0, pocet_real_uziv = 0 where cislo_subjektu = " + iPodklad.ToSql());
					wmsDokladInst.MasterRelations.AddRelation(23008, iPodklad, RelationSide.Master);
					wmsDokladInst.Master.SetNull(0, "podklad");

					int iPodkladClass = SqlSelect.GetClassNumber(iPodklad);

					//#ID00045811 - Při realizaci výdeje z rezervace se nám nevytváří podklad v pořádku
					wmsDokladInst.GenerovaniPodkladu(iFunkce, funkce, iPodkladClass);
					// The new source number is read back from the master after generation; the
					// later steps all work on it.
					iPodklad = wmsDokladInst.Master.GetItemInt32(0, "podklad", 0);

					// Přenos podkladu zpět do operativního dokladu
					WhdInst pvdDoklad = (WhdInst)NrsInstance.GetInstance(SqlSelect.GetClassNumber(iPodklad));
					pvdDoklad.Retrieve(iPodklad);
					pvdDoklad.TransformRelationMasterToMaster(wmsDokladInst, new TransformRelationParams(TransformRelationType.DeleteRelation, TransformRelationSide.Dest, true, true));

					// The closing user status is written only when uzivatelsky_stav_ukonceni is
					// set.
					if (!string.IsNullOrEmpty(WmsFunkceInst.GetParametr(iFunkce, "uzivatelsky_stav_ukonceni", string.Empty))) pvdDoklad.DataContainer.SetItem(pvdDoklad.Master, 0, "uzivatelsky_stav", WmsFunkceInst.GetParametr(iFunkce, "uzivatelsky_stav_ukonceni", string.Empty));
					// A filled umisteni_2 on the WMS document is carried to the new source as
					// relation 22692.
					if (!wmsDokladInst.Master.IsNull(0, "umisteni_2")) pvdDoklad.MasterRelations.AddRelation(22692, wmsDokladInst.Master.GetItemInt32(0, "umisteni_2", 0), RelationSide.Dest);//#ID00045811

					// Odebrat položky bez existence, aktualizovat pocet
					for (int row = pvdDoklad.Entries.Rows.Count - 1; row >= 0; row--)
					{
						// The filters match the full realization, except that entry Stav is not
						// checked and the WMS item is matched through pohyb_polozka.
						int nZdroj = pvdDoklad.Entries.GetItemInt32(row, PvdEntry.Columns.Source, 0);
						if (SqlSelect.GetClassNumber(nZdroj) != NrsClass.GetClassNumber(typeof(ArtInst))) continue;

						string typKmenKarta = SqlSelect.GetAttributeString(NrsClass.GetClassNumber(typeof(ArtInst)), nZdroj, "typ_kmen_karta", false, "");
						if (typKmenKarta == "S" || typKmenKarta == "U") continue; // 082021, 092021 - Z materiálu se dopočítávají polotovary, které je ale nutno nevyskladnit

						if (pvdDoklad.Entries.GetItemString(row, PvdEntry.Columns.StatusDokladu, "1") != "1") continue;

						// položka z podkladu
						int pomItem = pvdDoklad.Entries.GetItemInt32(row, "pohyb_polozka"); //podklad_polozka
						int radka = pvdDoklad.Entries.GetItemInt32(row, "cislo_radky");
						int pocet = SqlSelect.GetInt32("SELECT top 1 cislo_nonsubjektu FROM lcs.wms_polozka_22 WHERE wms_doklad=" + iDoklad.ToSql() + " and podklad_polozka=" + pomItem.ToSql() + " order by poradi_1");

						// Here an entry with no linked WMS item is always reported and deleted,
						// whatever its quantity or the function parameters.
						if (pocet == 0)
						{
							Message.InfoWithContext(RecordNumbersClassNumber, FolderNumber, iDoklad, "GatWMS022097", radka.ToString());
							// Do dokladu dokrytí nebude zařazena
							pvdDoklad.DeleteEntry(row);
						}
						else
						{
							string pomCmd = "SELECT * FROM lcs.wms_polozka_22 WHERE wms_doklad=" + iDoklad.ToSql() + " and podklad_polozka=" + pomItem.ToSql() + " order by poradi_1";
							// Grouping is always called with false as the last flag in this
							// method.
							_GroupPolozkaWMS2Podklad(iFunkce, pvdDoklad, row, _PrenosNaPodklad, GroupVisitorString, pomCmd, 0, false);
						}
					}

					Int32Array polozky;
					// Items left over are set to R as in the full realization, but an item that
					// still holds a non-zero quantity raises error 022441 first.
					if (SqlSelect.GetInt32Array("select cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad=" + iDoklad.ToSql() + " and stav <> 'R'", out polozky) > 0)
					{
						WmsPolozkaInst polozka = (WmsPolozkaInst)NrsInstance.GetInstance(22265); // lcs.wms_polozka
						foreach (int item in polozky)
						{
							polozka.Retrieve(item);
							if (polozka.Master.GetItemDecimal(0, WmsPolozka.Columns.Pocet, decimal.Zero) != decimal.Zero)
								Message.ErrorWithContext(polozka.ClassNumber, polozka.FolderNumber, polozka.RecordNumber, "GatWMS022441");
							polozka.DataContainer.SetItem(polozka.Master, 0, "stav", "R");
							polozka.Update();
						}
					}

					Int32Array dokladyVP;
					if ("A" == WmsFunkceInst.GetParametr(iFunkce, "rozdelovatVP", "N"))
					{
						wmsDokladInst.MasterRelations.GetRelations(22800, RelationSide.Master, out dokladyVP);
						if (dokladyVP.Length > 0) _RozpadDoVP(pvdDoklad, dokladyVP, null);
					}

					if ("D" == WmsFunkceInst.GetParametr(iFunkce, "rozdelovatVP", "N"))
					{
						Int32Array dokladyVPD;
						wmsDokladInst.MasterRelations.GetRelations(23024, RelationSide.Master, out dokladyVPD);
						if (dokladyVPD.Length > 0)
						{
							Int32Array dokladyOrg = new Int32Array();
							for (int i = 0; i < dokladyVPD.Count; i++)
							{
								int record = SqlSelect.GetInt32("select product_order from lcs.product_order_operation where cislo_nonsubjektu = " + dokladyVPD[i].ToSql());
								dokladyOrg.Add(record);
							}
							_RozpadDoVP(pvdDoklad, dokladyOrg, dokladyVPD);
						}
					}

					// Entries are final here, so the header is recalculated, saved and checked
					// before any realization or printing.
					pvdDoklad.RecalcMasterFromEntries();
					pvdDoklad.Update();

					WmsGlobals.KontrolaDuplicityVC(pvdDoklad.RecordNumber);

					//POUZE REZERVACE - 022036
					switch (funkce)
					{
						// Only a reservation issue realizes or prints; other base functions end
						// after saving.
						case WMSFunkce.VydejRezervace:

							// Realizace podkladu, pokud je to nastaveno na funkci
							if (WmsFunkceInst.GetParametr(iFunkce, "pouze_rezervace", "N") == "N")
							{
								// The issue slip is realized only when realizovat_vydejku is A.
								// Printing follows the same template and copy-count rules as the
								// full realization.
								if (WmsFunkceInst.GetParametr(iFunkce, "realizovat_vydejku", "N") == "A")
								{
									int result = _RealizujVydejku(iPodklad, iFunkce, iSklad);
									if (result == 0) Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "GatWMS022099");
								}

								// Tisk sestavy
								Int32 iVydejka = Convert.ToInt32(WmsFunkceInst.GetParametr(iFunkce, "sablona_vydejka", "0"));
								if (iVydejka > 0)
								{
									string Tiskarna = WmsFunkceInst.GetParametr(iFunkce, "tiskarna", null);
									Int32 pocet = 1;

									string pocetKopieCommand = WmsFunkceInst.GetParametr(iFunkce, "vyraz_pocet_kopie_vydejka", "");
									if (!string.IsNullOrEmpty(pocetKopieCommand))
									{
										int pocetKopieCommandId = Services.ConvertToInt(pocetKopieCommand, 0);
										if (pocetKopieCommandId > 0)
										{
											pocet = SqlSelect.GetInt32(SqlVyrazInst.GetSelectForSubject(pocetKopieCommandId, iPodklad));
										}
									}
									else
										pocet = Convert.ToInt32(WmsFunkceInst.GetParametr(iFunkce, "pocet_kopie_vydejka", "1"));

									if (pocet > 0) WmsGlobals.TiskDokladu(this, new Int32Array(iPodklad), iVydejka, Tiskarna, pocet, null, true, iSklad);
								}
							}

							break;
					}
				}
			}
		}
	} //class
} // namespace Noris.Cyvelin.WMS

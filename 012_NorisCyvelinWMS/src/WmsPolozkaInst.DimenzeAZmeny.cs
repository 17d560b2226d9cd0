/*
 * Answers whether each stock dimension is tracked or mandatory from the flags in KontextInfo, and
 * whether new serial numbers or batches may be created for the current WMS function. It also
 * handles the record's lifecycle events. Reset and duplicate stamp the date and state. Relation
 * and item changes fill fields from the WMS document and keep pocet and pocet_jednotka converted
 * between the chosen unit and the base unit. Buttons run named actions, and deletion checks,
 * reverses or cleans up linked VNA tasks, documents, labels and packaging. KontextInfo is the
 * shared state read throughout, and it is rebuilt by SetKontextInfo after a retrieve and after
 * source, warehouse or document changes. DeleteBefore passes the packaging number to DeleteAfter
 * through e.UserData.
 */
using System;
using System.Linq;
using Noris.LCS.Base;
using Noris.LCS.Warehouse;
using Noris.LCS.PrimaryVATDocument;
using Noris.Repo;
using Noris.Srv;
using Globals = Noris.LCS.Base.Globals;
using Dimenze = Noris.LCS.Warehouse.StavSkRozpadSrv.Dimenze;

namespace Noris.Cyvelin.WMS
{
	public partial class WmsPolozkaInst : NrsInstance
	{
		/// <summary>
		/// Sleduje se dimenze
		/// </summary>
		/// <param name="dimenze"></param>
		/// <returns></returns>
		public bool SledovanaDimenze(Dimenze dimenze)
		{
			// Each dimension maps to its own KontextInfo flag, and any dimension not listed
			// returns false. Umisteni counts as tracked only when its flag is "R"; the others need
			// "A", so SledUmisteni "A" gives false.
			var vysledek = false;
			switch (dimenze)
			{
				case Dimenze.Exspirace:
					vysledek = (KontextInfo.SledExspirace == "A");
					break;
				case Dimenze.Jakost:
					vysledek = (KontextInfo.SledJakost == "A");
					break;
				case Dimenze.MjSpecial:
					vysledek = (KontextInfo.SledMjSpecial == "A");
					break;
				case Dimenze.ObchodniPripad:
					vysledek = (KontextInfo.SledObchodniPripad == "A");
					break;
				case Dimenze.RozpadCenaJedn:
					vysledek = (KontextInfo.SledRozpadCenaJedn == "A");
					break;
				case Dimenze.Sarze:
					vysledek = (KontextInfo.SledSarze == "A");
					break;
				case Dimenze.Umisteni:
					vysledek = (KontextInfo.SledUmisteni == "R");
					break;
				case Dimenze.UzId1:
					vysledek = (KontextInfo.SledUzId1 == "A");
					break;
				case Dimenze.UzId2:
					vysledek = (KontextInfo.SledUzId2 == "A");
					break;
				case Dimenze.VariantaZbozi:
					vysledek = (KontextInfo.SledVariantaZbozi == "A");
					break;
				case Dimenze.Vyrobek:
					vysledek = (KontextInfo.SledVyrobek == "A");
					break;
			}

			return vysledek;
		}

		/// <summary>
		/// Je povinná daná dimenze
		/// </summary>
		/// <param name="dimenze"></param>
		/// <returns></returns>
		public bool PovinnaDimenze(Dimenze dimenze)
		{
			// Same mapping as SledovanaDimenze but over the PovinnaDim flags, where every listed
			// dimension, Umisteni included, is mandatory only on "A". The two answers come from
			// separate flags, so they are independent of each other.
			var vysledek = false;
			switch (dimenze)
			{
				case Dimenze.Exspirace:
					vysledek = (KontextInfo.PovinnaDimExspirace == "A");
					break;
				case Dimenze.Jakost:
					vysledek = (KontextInfo.PovinnaDimJakost == "A");
					break;
				case Dimenze.MjSpecial:
					vysledek = (KontextInfo.PovinnaDimMjSpecial == "A");
					break;
				case Dimenze.ObchodniPripad:
					vysledek = (KontextInfo.PovinnaDimObchodniPripad == "A");
					break;
				case Dimenze.RozpadCenaJedn:
					vysledek = (KontextInfo.PovinnaDimRozpadCenaJedn == "A");
					break;
				case Dimenze.Sarze:
					vysledek = (KontextInfo.PovinnaDimSarze == "A");
					break;
				case Dimenze.Umisteni:
					vysledek = (KontextInfo.PovinnaDimUmisteni == "A");
					break;
				case Dimenze.UzId1:
					vysledek = (KontextInfo.PovinnaDimUzId1 == "A");
					break;
				case Dimenze.UzId2:
					vysledek = (KontextInfo.PovinnaDimUzId2 == "A");
					break;
				case Dimenze.VariantaZbozi:
					vysledek = (KontextInfo.PovinnaDimVariantaZbozi == "A");
					break;
				case Dimenze.Vyrobek:
					vysledek = (KontextInfo.PovinnaDimVyrobek == "A");
					break;
			}

			return vysledek;
		}

		/// <summary>
		/// Zda se maji zakladat nova vyrobni cisla u operaci, ve kterych se vyrobni cisla nezakladaji
		/// </summary>
		/// <returns></returns>
		public bool ZakladatNovaVyrobniCisla()
		{
			// Receipt and the serial/batch import always allow new serial numbers. The listed
			// issue, transfer, loan and packing functions allow them only when SledVyrobek is "V"
			// and parameter "zakladat_vc" is "A" (default "N"); any other function gives false.
			// Example: VydejZbozi with SledVyrobek "A" gives false whatever the parameter says.
			var vysledek = false;
			switch (KontextInfo.StdFunkce)
			{
				case WMSFunkce.PrijemZbozi:
				case WMSFunkce.ImportVCaSarzi:
					vysledek = true;
					break;
				case WMSFunkce.VydejZbozi:
				case WMSFunkce.PresunRucni:
				case WMSFunkce.PresunPodlePlanu:
				case WMSFunkce.Zapujcka:
				case WMSFunkce.MeziskladovyPrevod:
				case WMSFunkce.BaleniVydejky:
				case WMSFunkce.VydejRezervace:
				case WMSFunkce.IntelekBaleni:
				case WMSFunkce.AutomobileVydejZbozi:
					if (KontextInfo.SledVyrobek == "V" && GetParametr("zakladat_vc", "N") == "A")
						vysledek = true;
					break;
			}

			return vysledek;
		}

		/// <summary>
		/// Zda se maji zakladat nove sarze u operaci, ve kterych se sarze nezakladaji
		/// </summary>
		/// <returns></returns>
		public bool ZakladatNoveSarze()
		{
			// The per-function rule is the same as in ZakladatNovaVyrobniCisla, but the flag
			// tested is SledSarze, while the parameter read is still "zakladat_vc".
			var vysledek = false;
			switch (KontextInfo.StdFunkce)
			{
				case WMSFunkce.PrijemZbozi:
				case WMSFunkce.ImportVCaSarzi:
					vysledek = true;
					break;
				case WMSFunkce.VydejZbozi:
				case WMSFunkce.PresunRucni:
				case WMSFunkce.PresunPodlePlanu:
				case WMSFunkce.Zapujcka:
				case WMSFunkce.MeziskladovyPrevod:
				case WMSFunkce.BaleniVydejky:
				case WMSFunkce.VydejRezervace:
				case WMSFunkce.IntelekBaleni:
				case WMSFunkce.AutomobileVydejZbozi:
					if (KontextInfo.SledSarze == "V" && GetParametr("zakladat_vc", "N") == "A")
						vysledek = true;
					break;
			}

			return vysledek;
		}

		/// <summary>
		/// Kontrola povinných dimenzí
		/// </summary>
		private void _KontrolaDimenzi()
		{
			// GetItemInt32 returns the default 0 for an empty relation, so a missing first
			// location raises an error whenever placement is tracked with "R".
			if (KontextInfo.SledUmisteni == "R" && Master.GetItemInt32(0, "umisteni_1", 0) == 0)
				Message.Error("GatWMS022053");

			// Loans and inter-warehouse transfers also need the second location, regardless of the
			// tracking flags.
			switch (KontextInfo.StdFunkce)
			{
				case WMSFunkce.Zapujcka:
				case WMSFunkce.MeziskladovyPrevod:
					if (Master.GetItemInt32(0, "umisteni_2", 0) == 0)
						Message.Error("GatWMS022191");
					break;
			}
		}

		protected override void ResetAfter(ResetEventArgs e)
		{
			// A reset record starts in state "Z" with the current date; DuplicateAfter does the
			// same, so a copy does not keep the source's date and state.
			Master.SetItem(0, "datum_vzniku", Globals.GetDate());
			Master.SetItem(0, "stav", "Z");
		}

		protected override void DuplicateAfter(DuplicateEventArgs e)
		{
			Master.SetItem(0, "datum_vzniku", Globals.GetDate());
			Master.SetItem(0, "stav", "Z");
		}

		protected override void RetrieveAfter(RetrieveEventArgs e)
		{
			// KontextInfo depends on the loaded data, so it is rebuilt after every retrieve before
			// the flag checks read it.
			SetKontextInfo();
		}

		protected override void RelationChangedAfter(RelationChangedEventArgs e)
		{
			// Dependent values are filled only when a relation is set (InsertMode); clearing one
			// leaves them, except the serial number and batch texts, which are nulled.
			switch (e.RelationData.RelationColumnName)
			{
				case "zdroj":
				case "sklad":
					// A new source or warehouse changes the context, so it is rebuilt first. With
					// no unit yet, the base unit is set. Otherwise, pocet_jednotka is written
					// again with its current value through DataContainer.
					if (e.InsertMode && !Master.IsNull(0, "zdroj"))
					{
						SetKontextInfo();
						if (Master.IsNull(0, "merna_jednotka"))
							DataContainer.SetRelation(Master, 0, "merna_jednotka", KontextInfo.MjZaklad);
						else
							DataContainer.SetItem(Master, 0, "pocet_jednotka", Master.GetItem<decimal?>(0, "pocet_jednotka"));
					}
					break;

				case "merna_jednotka":
					if (e.InsertMode && !Master.IsNull(0, "zdroj"))
					{
						// pocet is derived from pocet_jednotka. When the new unit differs from the
						// base unit, the value is multiplied by the factor GetPrepocetMJ returns,
						// then rounded to 6 places, and null stays null. Example: 3 with factor 12
						// gives pocet 36.
						var podklad = Master.GetItem<decimal?>(0, "pocet_jednotka");
						if (e.NewValue != KontextInfo.MjZaklad)
						{
							int qtyScale = 0;
							decimal prep = Globals.GetPrepocetMJ(KontextInfo.MjZaklad, e.NewValue, KontextInfo.Zdroj, ref qtyScale);
							podklad = podklad * prep;
						}
						if (podklad != null)
							podklad = Decimal.Round((decimal)podklad, 6);
						DataContainer.SetItem(Master, 0, "pocet", podklad);
					}
					break;

				case "vyrobni_cislo_rel":
					// vyrobni_cislo holds the reference text of the chosen serial-number record,
					// so removing the relation nulls it; vyrobni_sarze below follows the same
					// rule.
					if (e.InsertMode)
						Master.SetItem(0, "vyrobni_cislo", e.Reference);
					else
						Master.SetNull(0, "vyrobni_cislo");
					break;

				case "vyrobni_sarze_rel":
					if (e.InsertMode)
						Master.SetItem(0, "vyrobni_sarze", e.Reference);
					else
						Master.SetNull(0, "vyrobni_sarze");
					break;

				case "wms_doklad":
					if (e.InsertMode)
					{
						// The document's warehouse and operator are taken over before
						// SetKontextInfo runs, because all three switches below read the rebuilt
						// KontextInfo.
						SkladPolozka = SqlSelect.GetAttributeInt32(22264, e.NewValue, "sklad", false);
						DataContainer.SetRelation(Master, 0, "operator", SqlSelect.GetAttributeInt32(22264, e.NewValue, "operator", false));
						SetKontextInfo();

						// Sets the first location and the typ code per function. Receipt gives
						// "I", issue and reservation issue give "O", plan creation gives "P", and
						// manual transfer, return generation and loan return give "T". Position
						// checks and inventories keep typ; the goods-on-position functions also
						// take the source stored on the document.
						switch (KontextInfo.StdFunkce)
						{
							case WMSFunkce.PrijemZbozi:
							case WMSFunkce.VydejZbozi:
							case WMSFunkce.KontrolaPozice:
							case WMSFunkce.InventuraPozice:
							case WMSFunkce.VydejRezervace:
								DataContainer.SetRelation(Master, 0, "umisteni_1", KontextInfo.WmsDokladUmisteni1);
								if (KontextInfo.StdFunkce == WMSFunkce.PrijemZbozi)
									DataContainer.SetItem(Master, 0, "typ", "I");
								else if (KontextInfo.StdFunkce == WMSFunkce.VydejZbozi || KontextInfo.StdFunkce == WMSFunkce.VydejRezervace)
									DataContainer.SetItem(Master, 0, "typ", "O");
								break;
							case WMSFunkce.KontrolaZboziNaPozici:
							case WMSFunkce.InventuraZboziPozice:
								DataContainer.SetRelation(Master, 0, "umisteni_1", KontextInfo.WmsDokladUmisteni1);
								var zdroj = SqlSelect.GetAttributeInt32(22264, KontextInfo.WmsDoklad, "zdroj", false, 0);
								DataContainer.SetRelation(Master, 0, "zdroj", zdroj);
								break;
							case WMSFunkce.VytvoreniPlanu:
								DataContainer.SetItem(Master, 0, "typ", "P");
								break;
							case WMSFunkce.PresunRucni:
							case WMSFunkce.GenerovaniVracenky:
							case WMSFunkce.VraceniZapujcky:
								DataContainer.SetItem(Master, 0, "typ", "T");
								break;
							case WMSFunkce.ZahajeniVychystani:
							case WMSFunkce.ZahajeniKooperace:
							// These functions change nothing in this step.
							case WMSFunkce.StavVychystani:
							case WMSFunkce.KontrolaZbozi:
								break;
						}
						// For the movement functions, utvar, nakladovy_okruh and obchodni_pripad
						// are copied from the document only when their Evidovat setting is "H";
						// any other setting leaves the field untouched.
						switch (KontextInfo.StdFunkce)
						{
							case WMSFunkce.PrijemZbozi:
							case WMSFunkce.VydejZbozi:
							case WMSFunkce.PresunRucni:
							case WMSFunkce.PresunPodlePlanu:
							case WMSFunkce.MeziskladovyPrevod:
							case WMSFunkce.BaleniVydejky:
							case WMSFunkce.VydejRezervace:
							case WMSFunkce.IntelekBaleni:
							case WMSFunkce.AutomobileVydejZbozi:
								if (EvidovatUtvar == "H")
									DataContainer.SetRelation(Master, 0, "utvar", KontextInfo.WmsDokladUtvar);
								if (EvidovatNakladovyOkruh == "H")
									DataContainer.SetRelation(Master, 0, "nakladovy_okruh", KontextInfo.WmsDokladNakladovyOkruh);
								if (EvidovatZakazku == "H")
									DataContainer.SetRelation(Master, 0, "obchodni_pripad", KontextInfo.WmsDokladZakazka);
								break;
						}
						// Issues always take the second location from the document. Transfers take
						// it only when parameter "vydej_z_pozice" is "A" (default "N").
						switch (KontextInfo.StdFunkce)
						{
							case WMSFunkce.VydejZbozi:
							case WMSFunkce.VydejRezervace:
								DataContainer.SetRelation(Master, 0, "umisteni_2", KontextInfo.WmsDokladUmisteni2);
								break;
							case WMSFunkce.PresunRucni:
							case WMSFunkce.PresunPodlePlanu:
								if (GetParametr("vydej_z_pozice", "N") == "A")
									DataContainer.SetRelation(Master, 0, "umisteni_2", KontextInfo.WmsDokladUmisteni2);
								break;
						}
					}
					break;
			}
		}

		protected override void ItemChangedAfter(ItemChangedEventArgs e)
		{
			//prepocet poctu na zakladni MJ predlohy v pripade, ze je MJ polozky jina nez zakladni
			switch (e.ActualItem)
			{
				// Both directions need a source. With no unit (0) or the base unit, the value is
				// copied unchanged, only rounded to 6 places. Example: pocet_jednotka 2.5 with
				// factor 4 gives pocet 10.
				case "pocet_jednotka":
					if (!Master.IsNull(0, "zdroj"))
					{
						decimal? sourceQty = Master.GetItem<decimal?>(0, "pocet_jednotka");
						int sourceUnit = Master.GetItemInt32(0, "merna_jednotka", 0);
						if (sourceUnit > 0 && sourceUnit != KontextInfo.MjZaklad)
						{
							int qtyScale = 0;
							var prep = Globals.GetPrepocetMJ(KontextInfo.MjZaklad, sourceUnit, KontextInfo.Zdroj, ref qtyScale);
							sourceQty = sourceQty * prep;
						}
						if (sourceQty != null)
							sourceQty = Decimal.Round((decimal)sourceQty, 6);

						Master.SetItem(0, "pocet", sourceQty);
					}
					break;

				// The reverse conversion divides by the same factor, so pocet 10 with factor 4
				// gives pocet_jednotka 2.5.
				case "pocet":
					if (!Master.IsNull(0, "zdroj"))
					{
						decimal? sourcePodklad2 = Master.GetItem<decimal?>(0, "pocet");
						int sourceUnit = Master.GetItemInt32(0, "merna_jednotka", 0);
						if (sourceUnit > 0 && sourceUnit != KontextInfo.MjZaklad)
						{
							int qtyScale = 0;
							decimal prep = Globals.GetPrepocetMJ(KontextInfo.MjZaklad, sourceUnit, KontextInfo.Zdroj, ref qtyScale);
							// A zero factor is replaced by 1 so the division cannot fail, which
							// copies pocet over unchanged.
							if (prep == 0) prep = 1;
							sourcePodklad2 = sourcePodklad2 / prep;
						}
						if (sourcePodklad2 != null)
							sourcePodklad2 = Decimal.Round((decimal)sourcePodklad2, 6);
						Master.SetItem(0, "pocet_jednotka", sourcePodklad2);
					}
					break;
			}
		}

		protected override void ItemChangedBefore(ItemChangedEventArgs e)
		{
			// Every incoming value is trimmed except empty ones and the literal text "Null".
			if (!string.IsNullOrEmpty(e.NewValue) && e.NewValue != "Null")
				e.NewValue = e.NewValue.Trim();

			switch (e.ActualItem)
			{
				case "stav":
					if (e.NewValue == "R")
					{
						//pokud je operator polozky rezervace plan jiný než v dokladu v momentu Resolve polozky, 
						//tak je operator v polozce doctolen na operatora z dokladu (to znamena z Planu)
						var operator1 = SqlSelect.GetAttributeInt32(22264, Master.GetItemInt32(0, "wms_doklad"), "operator", false);
						// operator1 comes from the record linked through wms_doklad, and the
						// relation is set only when it differs, so an unchanged operator causes no
						// write.
						if (operator1 != Master.GetItemInt32(0, "operator"))
							DataContainer.SetRelation(Master, 0, "operator", operator1);
					}
					break;
			}
		}

		protected override void ItemButtonClicked(ItemButtonClickedEventArgs e)
		{
			switch (e.ActualItem)
			{
				case "btnUvolni":
					// Both actions need a saved record, so RecordNumber 0 gives an error.
					// Otherwise, the named action of this class and folder runs with this instance
					// passed in and ParamsOK preset.
					if (RecordNumber > 0)
					{
						var uvolni = NrsCowley.GetCowley(ClassNumber, "UvolnitPlanMnozstvi", FolderNumber, true);
						uvolni.Initialize(RecordNumber, this);
						uvolni.ParamsOK = true;
						uvolni.Run();
					}
					else
						Message.Error("GatWMS022193");     // pozice nemá č.záznamu.
					break;
				case "btnNenalezeno":
					if (RecordNumber > 0)
					{
						var nenalezeno = NrsCowley.GetCowley(ClassNumber, "Nenalezeno", FolderNumber, true);
						nenalezeno.Initialize(RecordNumber, this);
						nenalezeno.ParamsOK = true;
						nenalezeno.Run();
					}
					else
						Message.Error("GatWMS022193");     // pozice nemá č.záznamu.
					break;
			}
		}

		// metoda pro proceduru pro test, zda došlo k zálohování master DataSource (GetData Load)
		public bool RetrievedMasterDataSource()
		{
			// CheckBeforeDelete uses this to call Retrieve only when the master data have not been
			// loaded yet.
			return RetrievedDataSources.HasFlag(RetrieveType.MasterDataSource);
		}

		protected override void CheckBeforeDelete(DeleteEventArgs e)
		{
			// Deletion is refused when any linked VNA task is in state Z, N, V or K. Tasks in F or
			// P do not block it and are deleted in DeleteBefore.
			var uzy = $@"select top 1 u.cislo_nonsubjektu 
from lcs.vna_ukol_22 u
join lcs.vztahysubjektu vs on vs.cislo_vztahu = 24508 and vs.cislo_subjektu = u.cislo_nonsubjektu and vs.cislo_vztaz_subjektu = {Format.ToSql(RecordNumber)}
where u.stav_ukolu_vna in ('Z','N','V','K')";
			if (SqlSelect.GetInt32(uzy, 0) > 0)
				Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumber, "K WMS položce existuje rozpracovaný VNA úkol.");

			// stav must come from loaded data, so the record is retrieved only when that has not
			// happened yet.
			if (!RetrievedMasterDataSource())
				Retrieve();
			var stav = Master.GetItemString(0, "stav");
			// Only state "Z" lets deletion go on. "P" and every other state cancel it through
			// e.Canceled, with "P" first attempting a reversal.
			switch (stav)
			{
				case "P":
					try
					{
						// For issue functions with pocet above 0, exactly one linked document is
						// expected, else an error is raised. That document must have exactly two
						// entries. It is duplicated, the locations of the two entries are swapped,
						// and the copy is saved and realised. The item's pocet_jednotka is then
						// set to 0 and saved, and a warning reports the state.
						DbTransaction.Current.Begin();
						switch (KontextInfo.StdFunkce)
						{
							case WMSFunkce.VydejZbozi:
							case WMSFunkce.BaleniVydejky:
							case WMSFunkce.VydejRezervace:
								var rozpracovano = Master.GetItemDecimal(0, "pocet", 0);
								if (rozpracovano > 0)
								{
									var dokladPol = $"SELECT DISTINCT cislo_dokladu FROM lcs.objektsubjekt where cislo_vztahu = 22677 and cislo_subjektu = {Format.ToSql(RecordNumber)}";
									Int32Array ids;
									if (SqlSelect.GetInt32Array(dokladPol, out ids) != 1)
										Message.ErrorWithContext(CisloTridy, 0, RecordNumber, "GatWMS022299");

									using (var doklad = GetInstance(825))
									{
										doklad.Retrieve(ids[0]);
										if (doklad.Entries.RowCount() != 2)
											Message.ErrorWithContext(doklad.ClassNumber, doklad.FolderNumber, doklad.RecordNumber, "GatWMS022300");
										doklad.Duplicate();
										var umisteniStare = doklad.Entries.GetItemInt32(0, "umisteni");
										doklad.Entries.SetItem(0, "umisteni", doklad.Entries.GetItemInt32(1, "umisteni"));
										doklad.Entries.SetItem(1, "umisteni", umisteniStare);
										doklad.Update();
										using (var realizace = NrsCowley.GetCowley(825, "realizace_dokladu", doklad.FolderNumber, false))
										{
											realizace.Initialize(doklad.RecordNumber, this);
											realizace.Run();
										}

										DataContainer.SetItem(Master, 0, "pocet_jednotka", 0);
										Update();
									}
									Message.WarningWithContext(CisloTridy, 0, RecordNumber, "GatWMS022301", EditStyles.GetDisplayValue("wms_stav_polozky_22", stav));
								}
								else
									Message.WarningWithContext(ClassNumber, FolderNumber, RecordNumber, "GatWMS022194", EditStyles.GetDisplayValue("wms_stav_polozky_22", stav));
								break;
							default:
								Message.WarningWithContext(ClassNumber, FolderNumber, RecordNumber, "GatWMS022194", EditStyles.GetDisplayValue("wms_stav_polozky_22", stav));
								break;
						}
						DbTransaction.Current.SetComplete();
					}
					catch (NrsException nrse)
					{
						// Inside a nested transaction the exception is rethrown to the outer one;
						// at top level it becomes a warning. The finally block cancels the
						// deletion and ends the transaction in every case.
						if (DbTransaction.Current.IsNested)
						{
							throw;
						}
						Message.WarningWithContext(ClassNumber, FolderNumber, RecordNumber, "GatWMS022438",
							nrse.Message);
					}
					finally
					{
						e.Canceled = true;
						DbTransaction.Current.End();
					}
					break;

				case "Z":
					break;
				default:
					Message.WarningWithContext(ClassNumber, FolderNumber, RecordNumber, "GatWMS022194", EditStyles.GetDisplayValue("wms_stav_polozky_22", stav));
					e.Canceled = true;
					break;
			}
		}

		protected override void DeleteBefore(DeleteEventArgs e)
		{
			// VNA tasks in state F or P that point at this item are deleted before the item
			// itself.
			var uzy = $@"select u.cislo_nonsubjektu 
from lcs.vna_ukol_22 u
join lcs.vztahysubjektu vs on vs.cislo_vztahu = 24508 and vs.cislo_subjektu = u.cislo_nonsubjektu and vs.cislo_vztaz_subjektu = {Format.ToSql(RecordNumber)}
where u.stav_ukolu_vna in ('F','P')";
			Int32Array ids;
			SqlSelect.GetInt32Array(uzy, out ids);
			foreach (int id in ids)
				NrsInstance.Delete(VnaUkolInst.CisloTridy, id);

			// The packaging number is kept in e.UserData for DeleteAfter, which deletes it, and
			// only when "evidovat_baleni" is "C".
			var baleni = Master.GetItemInt32(0, "baleni", 0);
			if (baleni > 0 && GetParametr("evidovat_baleni", "N") == "C")
			{
				e.UserData.Add("baleni", baleni);
			}

			var paletovaJednotka = 0;
			switch (KontextInfo.StdFunkce)
			{
				// uz_id1 holds the pallet unit. Labels on that pallet get status R with their unit
				// fields nulled. Labels linked to it through relation 24970 also get status R, and
				// those relation rows are deleted last, because the second update finds the labels
				// through them.
				case WMSFunkce.AtekPripravaExpedice:
					paletovaJednotka = Master.GetItemInt32(0, "uz_id1", 0);//paletova jednotka je v uz_id1
					uzy = $@"update lcs.edi_etiketa_22 set
status_etikety = 'R',
interni_paletova_jednotka = null,
interni_balici_jednotka = null
where interni_paletova_jednotka = {Format.ToSql(paletovaJednotka)}";
					SqlSelect.ExecuteNonQuery(uzy);

					uzy = $@"update lcs.edi_etiketa_22 set status_etikety = 'R'
from lcs.edi_etiketa_22 e
join lcs.vztahysubjektu vs on vs.cislo_vztahu = 24970 and vs.cislo_subjektu = e.cislo_subjektu
where vs.cislo_vztaz_subjektu = {Format.ToSql(paletovaJednotka)}";
					SqlSelect.ExecuteNonQuery(uzy);

					uzy = $"delete from lcs.vztahysubjektu where cislo_vztahu = 24970 and cislo_vztaz_subjektu = {Format.ToSql(paletovaJednotka)}";
					SqlSelect.ExecuteNonQuery(uzy);
					break;
			}
		}

		protected override void DeleteAfter(DeleteEventArgs e)
		{
			switch (KontextInfo.StdFunkce)
			{
				// podklad_polozka holds the reservation item, whose amounts are recalculated by
				// _PrepoctiRezervace after this item is removed; 0 means there is none.
				case WMSFunkce.VydejRezervace:
					int podkladPolozka = Master.GetItemInt32(0, "podklad_polozka", 0); // je rezervace.
					if (podkladPolozka > 0)
					{
						_PrepoctiRezervace(podkladPolozka);
					}
					break;
			}

			if (e.UserData.ContainsKey("baleni"))
			{
				// Only the packaging record's number was stored, so its class is looked up from
				// that number before it is deleted.
				var par = e.UserData.GetInt32("baleni", 0);
				NrsInstance.Delete(SqlSelect.GetClassNumber(par), par);
			}
		}
	}
}

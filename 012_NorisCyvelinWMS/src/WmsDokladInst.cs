/*
 * Runs a warehouse document record through the platform's instance lifecycle: form protection,
 * relation browsing and checks, checks before update and delete, and work done before and after
 * saving or deleting. Nearly every handler reads wms_funkce from row 0 of Master, resolves its
 * base function with WmsFunkce.GetInfo(...).BaseFce, and branches on that value and on parameters
 * read through WmsFunkceInst. The planning methods AktualizacePlanu, AktualizacePlanuMT and
 * _ZaplanujDatastore create WmsPolozkaInst items of typ P for this document, and each ends in
 * SetrideniPlanu, which renumbers poradi_1 and poradi_2. Delete handlers hand decisions forward
 * through e.UserData: DeleteBefore stores podklad and delete_podklad, and DeleteAfter and
 * DeleteAfterAccept read them back.
 */
using Noris.Srv;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Noris.Cyvelin.WMS.Stores;
using static Noris.LCS.Warehouse.StavSkRozpadSrv;
using Noris.LCS.Warehouse;

namespace Noris.Cyvelin.WMS
{
	/// <summary>
	/// Instance logic for one document, always held in row 0 of Master. The two private fields
	/// carry expression numbers from FormDataChanged to ItemDoubleClicked, and the three events let
	/// outside code join plan sorting and plan updates.
	/// </summary>
	public class WmsDokladInst :
		NrsInstance
		
	{
		public const int CisloTridy = 22264;

		public const int CisloPoradace = 22163;

		/// <summary>
		/// Expression number taken from the function's skupina_zbozi_vyraz parameter in
		/// FormDataChanged, only for PresunPodlePlanu. It stays 0 until that handler has run, and
		/// ItemDoubleClicked opens its browse only when the value is above 0.
		/// </summary>
		private int _vyrazSkupinaZbozi;
		/// <summary>
		/// Same as _vyrazSkupinaZbozi, but read from skupina_umisteni_vyraz and used for the
		/// skupina_umisteni column.
		/// </summary>
		private int _vyrazSkupinaMisto;
		
		/// <summary>
		/// Raised by SetrideniPlanu inside its transaction. A handler that sets handled to true
		/// replaces the built-in renumbering of poradi_1 and poradi_2 entirely.
		/// </summary>
		public delegate void CustomSortHandler (object sender, ref bool handled);
		public event CustomSortHandler CustomSortEvent;
		/// <summary>
		/// Raised by AktualizacePlanu right after its transaction begins and before any entry of
		/// podklad is read, so a handler runs inside that transaction.
		/// </summary>
		public delegate void AktualizacePlanuStartHandler (object sender);
		public event AktualizacePlanuStartHandler AktualizacePlanuStartEvent;
		/// <summary>
		/// Raised by AktualizacePlanu after SetrideniPlanu and before SetComplete, so a handler
		/// still runs inside the planning transaction and sees the sorted plan.
		/// </summary>
		public delegate void AktualizacePlanuEndHandler (object sender);
		public event AktualizacePlanuEndHandler AktualizacePlanuEndEvent;

		/// <summary>
		/// Defaults for a new record: stav Z, datum_vzniku from the platform's date helper and,
		/// only when the record is opened as a form, the current user as operator.
		/// </summary>
		protected override void ResetAfter (ResetEventArgs e)
		{
			Master.SetItem<string>(0, "stav", "Z");
			Master.SetItem<DateTime>(0, "datum_vzniku", Noris.LCS.Base.Globals.GetDate());
			if (IsForm)
				DataContainer.SetRelation(Master, 0, "operator", gCache.UserNumber);
		}

		/// <summary>
		/// Protects the form and leaves editable only the columns collected in ignoreColumns and
		/// the relations in ignoreRelations. The function-specific columns are added only when
		/// OpenFor is NotSpecified; in other modes only the AutomobilePlanPrijmu relation 24716 is
		/// exempted, while the three evidovat_* rules apply in every mode.
		/// </summary>
		protected override void FormDataChanged (FormDataChangedEventArgs e)
		{
			StringArray ignoreColumns = new StringArray();
			Int32Array ignoreRelations = new Int32Array();
			// With stav R both lists stay empty when they reach the protect calls at the end, so
			// nothing is exempted.
			if (Master.GetItemString(0, "stav") != "R")
			{
				ignoreColumns.Add("wms_funkce");
				ignoreColumns.Add("sklad");
				ignoreColumns.Add("operator");
				// With no function chosen (0) only wms_funkce, sklad and operator are left
				// editable.
				int wmsFunkce = Master.GetItemInt32(0, "wms_funkce", 0);
				if (wmsFunkce > 0)
				{
					// dr holds the function's parameter row; _ExtractParametr reads single values
					// from it below, each with the stated default.
					DataRow dr = WmsFunkceInst._GetParametry(wmsFunkce);
					WMSFunkce standardniFunkce =
						(WMSFunkce)WmsFunkce.GetInfo(wmsFunkce).BaseFce;
					// Function-specific fields are opened only when the record is not opened for a
					// particular purpose.
					if (OpenFor == OpenForType.NotSpecified)
					{
						switch (standardniFunkce)
						{
							case WMSFunkce.PrijemZbozi:
							case WMSFunkce.VydejZbozi:
							case WMSFunkce.StornoDokladu:
							case WMSFunkce.MeziskladovyPrevod:
							case WMSFunkce.BaleniVydejky:
							case WMSFunkce.VydejRezervace:
							case WMSFunkce.IntelekBaleni:
								// podklad stays editable only when the function's podklad
								// parameter converts to a positive number; the default "0" and
								// negative values leave it protected.
								if (Convert.ToInt32(WmsFunkceInst._ExtractParametr(dr, "podklad", "0")) > 0)
									ignoreColumns.Add("podklad");
								// Among this group, umisteni_1 opens only for PrijemZbozi,
								// VydejZbozi, VydejRezervace and BaleniVydejky, and sklad2 only
								// for MeziskladovyPrevod.
								if (standardniFunkce == WMSFunkce.PrijemZbozi ||
									standardniFunkce == WMSFunkce.VydejZbozi ||
									standardniFunkce == WMSFunkce.VydejRezervace ||
									standardniFunkce == WMSFunkce.BaleniVydejky)
									ignoreColumns.Add("umisteni_1");
								if (standardniFunkce == WMSFunkce.MeziskladovyPrevod)
									ignoreColumns.Add("sklad2");
								break;
							case WMSFunkce.PresunRucni:
								// umisteni_2 opens only when the function's vydej_z_pozice
								// parameter is A.
								if (WmsFunkceInst._ExtractParametr(dr, "vydej_z_pozice", "N") == "A")
								{
									ignoreColumns.Add("umisteni_2");									
								}
								break;
							case WMSFunkce.PresunSvozikem:
								ignoreColumns.Add("prepravni_zarizeni");
								break;
							case WMSFunkce.KontrolaPozice:
								ignoreColumns.Add("umisteni_1");
								break;
							case WMSFunkce.InventuraPozice:
								ignoreColumns.Add("umisteni_1");
								ignoreColumns.Add("podklad");
								ignoreColumns.Add("kolo");
								break;
							case WMSFunkce.AutomobileInventura:
								ignoreColumns.Add("podklad");
								ignoreColumns.Add("kolo");
								break;
							case WMSFunkce.PresunPodlePlanu:
								// PresunPodlePlanu always opens podklad, umisteni_2, the two dates
								// and string_1 and string_2, which are the filters
								// _ZaplanujSablonu and UpdateAfter later build for template
								// planning.
								ignoreColumns.Add("podklad");
								if (WmsFunkceInst._ExtractParametr(dr, "prepravni_zarizeni", "N") == "A")
									ignoreColumns.Add("prepravni_zarizeni");
								// Storing the expression numbers in the fields is what lets a
								// later double-click on skupina_zbozi or skupina_umisteni open the
								// group browse; a value of 0 leaves the column protected.
								_vyrazSkupinaZbozi = WmsFunkceInst._ExtractParametr(dr, "skupina_zbozi_vyraz", 0);
								if (_vyrazSkupinaZbozi > 0)
									ignoreColumns.Add("skupina_zbozi");
								_vyrazSkupinaMisto = WmsFunkceInst._ExtractParametr(dr, "skupina_umisteni_vyraz", 0);
								if (_vyrazSkupinaMisto > 0)
									ignoreColumns.Add("skupina_umisteni");
								ignoreColumns.Add("umisteni_2");
								ignoreColumns.Add("datum_od");
								ignoreColumns.Add("datum_do");
								ignoreColumns.Add("string_1");
								ignoreColumns.Add("string_2");
								break;
							case WMSFunkce.VytvoreniPlanu:
								// VytvoreniPlanu looks at the prepravni_zarizeni parameter of the
								// function named in funkce_pro_presun, not at its own parameters.
								int presunWmsFunkce = Convert.ToInt32(WmsFunkceInst._ExtractParametr(dr, "funkce_pro_presun", "0"));
								if (presunWmsFunkce > 0)
								{
									if (WmsFunkceInst.GetParametr(presunWmsFunkce, "prepravni_zarizeni", "N") == "A")
										ignoreColumns.Add("prepravni_zarizeni");
								}
								break;
							case WMSFunkce.KontrolaZboziNaPozici:
								ignoreColumns.Add("umisteni_1");
								ignoreColumns.Add("zdroj");
								break;
							case WMSFunkce.InventuraZboziPozice:
								ignoreColumns.Add("podklad");
								ignoreColumns.Add("kolo");
								break;
							case WMSFunkce.GenerovaniVracenky:
							case WMSFunkce.Zapujcka:
							case WMSFunkce.VraceniZapujcky:
								ignoreColumns.Add("podklad");
								break;
						}
					}
					else
					{
						// Outside NotSpecified mode only the AutomobilePlanPrijmu function gets an
						// exemption, and it is the dynamic relation 24716 rather than a column.
						switch (standardniFunkce)
						{
							case WMSFunkce.AutomobilePlanPrijmu:
								ignoreRelations.Add(24716);
								break;
						}
					}
					// These three checks run in every OpenFor mode once a function is set: a
					// parameter value H opens the field, and CheckBeforeUpdate later requires a
					// value for H on some base functions.
					if (WmsFunkceInst._ExtractParametr(dr, "evidovat_utvar", "N") == "H")
						ignoreColumns.Add("utvar");
					if (WmsFunkceInst._ExtractParametr(dr, "evidovat_nakladovy_okruh", "N") == "H")
						ignoreColumns.Add("nakladovy_okruh");
					if (WmsFunkceInst._ExtractParametr(dr, "evidovat_zakazku", "N") == "H")
						ignoreColumns.Add("obchodni_pripad");
				}
			}
			// Protection is applied on every call, including when both lists are empty.
			Noris.LCS.Base.Globals.FormProtectDatastore(Master, ignoreColumns);
			Noris.LCS.Base.Globals.FormProtectDynamicRelations(this, ignoreRelations);
		}

		/// <summary>
		/// A double-click on skupina_zbozi or skupina_umisteni opens a BrowseSkupiny built on the
		/// expression number kept from FormDataChanged. The browse is narrowed by this record's
		/// podklad, sklad and operator, and the chosen value is written into the clicked column
		/// unless the dialog was cancelled.
		/// </summary>
		protected override void ItemDoubleClicked (ItemDoubleClickedEventArgs e)
		{
			int skupinaWmsFunkceVyraz;
			switch (e.ActualItem)
			{
				case "skupina_zbozi":
				case "skupina_umisteni":
					// Picks the field that matches the clicked column; a zero means the function
					// set no expression and the double-click does nothing.
					skupinaWmsFunkceVyraz = (e.ActualItem == "skupina_zbozi") ? _vyrazSkupinaZbozi : _vyrazSkupinaMisto;
					if (skupinaWmsFunkceVyraz > 0)
					{
						using (BrowseSkupiny bs = new BrowseSkupiny(skupinaWmsFunkceVyraz))
						{
							bs.OmezeniKmenovychKaret.SkladovyDodklad = Master.GetItemInt32(0, "podklad", 0);
							bs.Sklad = Master.GetItemInt32(0, "sklad", 0);
							// When operator is empty the current user's number is passed instead.
							bs.Uzivatel = Master.GetItemInt32(0, "operator", gCache.GetUserNumber());
							bs.OpenDialog();							
							if (!bs.Cancel)
								Master.SetItem<string>(0, e.ActualItem, bs.SelectedValue);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Deletion is refused with GatWMS022156 when stav is R. Retrieve runs first, so the check
		/// reads stav from the record as retrieved, not from unsaved edits.
		/// </summary>
		protected override void CheckBeforeDelete (DeleteEventArgs e)
		{
			Retrieve();
			if (Master.GetItemString(0, "stav") == "R")
				Message.ErrorWithContext(ClassNumber, FolderNumber,
					RecordNumber, "GatWMS022156");
		}

		/// <summary>
		/// Prepares deletion in a fixed order: deletes the document's items (class 22265), adjusts
		/// linked records per base function, puts the podklad's user status back, releases unlocked
		/// tasks and handles linked shipments. Records that must go only after the delete is
		/// accepted are just noted in e.UserData (delete_podklad, podklad) for DeleteAfter and
		/// DeleteAfterAccept.
		/// </summary>
		protected override void DeleteBefore (DeleteEventArgs e)
		{
			Int32Array ukoly;
			// Every wms_polozka_22 row tied to this document is deleted one by one through the
			// instance layer, before any other step.
			SqlSelect.GetInt32Array("select cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad="
				+ Format.ToSql(RecordNumber), out ukoly);
			for (int i = 0; i < ukoly.Count; i++)
				NrsInstance.Delete(22265, ukoly[i]);
			int wmsFunkce = Master.GetItemInt32(0, "wms_funkce", 0);
			WMSFunkce standardniFunkce =
				(WMSFunkce)WmsFunkce.GetInfo(wmsFunkce).BaseFce;
			int podklad = Master.GetItemInt32(0, "podklad", 0);
			// The podklad parameter is read as a number: a positive value is a class number, and a
			// negative one is the case where UpdateBefore of VydejRezervace created podklad itself
			// from the class given by its absolute value.
			int klasaPodkladu = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "podklad", "0"));
			switch (standardniFunkce)
			{
				case WMSFunkce.AtekExpedice:
					Int32Array navazujiciRelace;
					// Only when exactly one record is linked through 23585 is anything done: its
					// class 22526 instance moves from stav 14 back to 12. With zero or several
					// links nothing changes.
					if (MasterRelations.GetRelations(23585, RelationSide.Detail, out navazujiciRelace) == 1)
					{
						var cisloRelace = navazujiciRelace[0];
						using (var rel = NrsInstance.GetInstance(22526))
						{
							rel.Retrieve(cisloRelace);
							if (rel.Master.GetItemString(0, "stav", "") == "14")
							{
								rel.DataContainer.SetItem(rel.Master, 0, "stav", "12");
								rel.Update();
							}
						}
					}
					break;
				case WMSFunkce.VydejRezervace:
					// A podklad created by this document (negative class parameter) is marked for
					// deletion once the delete is accepted.
					if ((podklad > 0) && (klasaPodkladu < 0))
					{
						e.UserData.Add("delete_podklad", podklad);						
					}
					break;
				case WMSFunkce.PrijemZbozi:
				case WMSFunkce.VydejZbozi:
				case WMSFunkce.PresunPodlePlanu:
				case WMSFunkce.MeziskladovyPrevod:
					// podklad is marked for deletion only when relation 23008 or 23009 holds
					// several records or one that differs from podklad, which matches the case
					// where GenerovaniPodkladu produced podklad from linked records. A single link
					// equal to podklad is left in place.
					if ((podklad > 0) && (klasaPodkladu > 0))
					{
						// Relation 23009 for class 1190 and 23008 for any other class, the same
						// choice GenerovaniPodkladu makes.
						int sklPohybRelationNumber = (klasaPodkladu == 1190) ? 23009 : 23008;
						Int32Array doklady;
						MasterRelations.GetRelations(sklPohybRelationNumber,  RelationSide.Detail, out doklady);
						if (doklady.Count > 1 || (doklady.Count == 1 && doklady[0] != podklad))
						{
							e.UserData.Add("delete_podklad", podklad);
						}
					}
					break;
			}
			// Skipped when podklad is to be deleted anyway after the accept.
			if ((podklad > 0) && !e.UserData.ContainsKey("delete_podklad"))
			{
				string spPohybUzStavFilter = "";
				string spPohybUzStavZahajeni = "";
				// AtekPripravaExpedice uses the fixed statuses 10 and 20; other functions read
				// both from parameters, and both must be non-empty for anything to happen.
				switch (standardniFunkce)
				{
					case WMSFunkce.AtekPripravaExpedice:
						spPohybUzStavFilter = "10";
						spPohybUzStavZahajeni = "20";
						break;	
					default:
						spPohybUzStavFilter = WmsFunkceInst.GetParametr(wmsFunkce, "uzivatelsky_stav_filtr", "");
						spPohybUzStavZahajeni = WmsFunkceInst.GetParametr(wmsFunkce, "uzivatelsky_stav_zahajeni", "");
						break;
				}
				if (!string.IsNullOrEmpty(spPohybUzStavFilter) && !string.IsNullOrEmpty(spPohybUzStavZahajeni))
				{
					using (var instance = NrsInstance.GetInstance(SqlSelect.GetClassNumber(podklad)))
					{
						instance.Retrieve(podklad);
						// Records of classes without a uzivatelsky_stav column are retrieved but
						// not changed.
						if (instance.Master.Columns.Contains("uzivatelsky_stav"))
						{
							// Only a podklad still in the starting status, the value UpdateAfter
							// writes, is put back to the filter status; a podklad whose status has
							// moved on is left alone. Example for AtekPripravaExpedice:
							// uzivatelsky_stav 20 becomes 10.
							if (instance.Master.GetItemString(0, "uzivatelsky_stav") == spPohybUzStavZahajeni)
							{
								instance.DataContainer.SetItem(instance.Master, 0, "uzivatelsky_stav", spPohybUzStavFilter);
							}
						}
						// Update runs only when the status really changed.
						if (instance.HasChanges)
							instance.Update();
					}
				}
			}

			// DeleteAfter reads this value to remove the 22692 and 22688 relations from podklad.
			if (standardniFunkce == WMSFunkce.PresunPodlePlanu)
				e.UserData.Add("podklad", podklad);

			// Clears operator on tasks linked to this document through 23285 whose zamek is N;
			// tasks with any other zamek keep their operator. _DohledaniWmsUkolu is where such a
			// task got the operator and the link.
			string sql = @"update lcs.wms_ukol_22 set operator = null from lcs.wms_ukol_22 u join lcs.vztahysubjektu vs on vs.cislo_vztahu = 23285 and vs.cislo_subjektu = u.cislo_nonsubjektu 
 where u.zamek = 'N' and vs.cislo_vztaz_subjektu = " + Format.ToSql(RecordNumber) ;
			SqlSelect.ExecuteNonQuery(sql);

			// storno_zasilky Z (the default) leaves shipments linked through 23122 alone, D
			// deletes them, S sets stav_zasilky 40 on each; any other value changes nothing.
			if (standardniFunkce == WMSFunkce.BaleniZasilkyHlavickove)
			{
				string stornoZasilky = WmsFunkceInst.GetParametr(wmsFunkce, "storno_zasilky", "Z");
				if (stornoZasilky != "Z")
				{
					Int32Array navazujiciZasilky;
					MasterRelations.GetRelations(23122, RelationSide.Detail, out navazujiciZasilky);
					if (stornoZasilky == "D")
					{
						foreach (int ns in navazujiciZasilky)
							NrsInstance.Delete(22351, ns);
					}
					if (stornoZasilky == "S")
					{
						foreach (int ns in navazujiciZasilky)
						{
							using(var zasilka = NrsInstance.GetInstance(22351))
							{
								zasilka.Retrieve(ns);
								// Update runs only if setting stav_zasilky 40 really changed the
								// record.
								zasilka.DataContainer.SetItem(zasilka.Master, 0, "stav_zasilky", 40);
								if (zasilka.HasChanges)
									zasilka.Update();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs after the delete with the podklad stored by DeleteBefore for PresunPodlePlanu.
		/// Relations 22692 and 22688 of podklad are removed only while its sk_hlavicka stav is 0
		/// and no WMS document refers to it any more, or the one found has stav R; the left outer
		/// join keeps podklads that no document refers to.
		/// </summary>
		protected override void DeleteAfter (DeleteEventArgs e)
		{
			int podklad = e.UserData.GetInt32("podklad", 0);
			if (podklad > 0)
			{
				string sql = "delete lcs.vztahysubjektu " +
						     "from lcs.vztahysubjektu " +
						     "join lcs.sk_hlavicka sh1  " +
						     "on sh1.cislo_subjektu=cislo_vztaz_subjektu and sh1.stav='0' " +
						     "left outer join lcs.wms_doklad_22 wms on wms.podklad = sh1.cislo_subjektu " +
						     "where cislo_vztahu in (22692, 22688) and (wms.cislo_nonsubjektu is null or wms.stav = 'R') and sh1.cislo_subjektu=" + Format.ToSql(podklad);
				SqlSelect.ExecuteNonQuery(sql);
			}
		}

		protected override void DeleteAfterAccept(DeleteEventArgs e)
		{
			// Deletes the podklad noted by DeleteBefore. An NrsException becomes warning
			// GatWMS022367 with the record's reference, folder and the message, and is not passed
			// on.
			int deletePodklad = e.UserData.GetInt32("delete_podklad", 0);
			if (deletePodklad > 0)
			{
				try
				{
					NrsInstance.Delete(SqlSelect.GetClassNumber(deletePodklad), deletePodklad);
				}
				catch (NrsException ex)
				{
					Message.Warning("GatWMS022367", SqlSelect.GetReference(deletePodklad), SqlSelect.GetFolderNumber(deletePodklad), ex.Message);
				}
			}
		}

		/// <summary>
		/// Tells the relation browse which class to offer for the podklad column, based on the base
		/// function, and sets the folder for relations 23008 and 23009.
		/// </summary>
		protected override void RelationData (RelationDataEventArgs e)
		{
			Int32Array folders = null;
			int wmsFunkce = Master.GetItemInt32(0, "wms_funkce", 0);
			if (wmsFunkce > 0)
			{
				WMSFunkce standardniFunkce =
					(WMSFunkce)WmsFunkce.GetInfo(wmsFunkce).BaseFce;
				switch (e.RelationColumnName)
				{
					case "podklad":
						switch (standardniFunkce)
						{
							case WMSFunkce.PrijemZbozi:
								e.ClassNumber = 210;
								break;
							case WMSFunkce.VydejZbozi:
							case WMSFunkce.MeziskladovyPrevod:
							case WMSFunkce.BaleniVydejky:
								e.ClassNumber = 211;
								break;
							case WMSFunkce.StornoDokladu:
							case WMSFunkce.IntelekBaleni:
								// For StornoDokladu and IntelekBaleni the class comes from the
								// podklad parameter; only "211", "214" and "210" are taken, any
								// other text leaves e.ClassNumber as it came in.
								string cisloTridy = WmsFunkceInst.GetParametr(wmsFunkce, "podklad", "");
								switch (cisloTridy) {
									case "211": 
										e.ClassNumber = 211;
										break;
									case "214":
										e.ClassNumber = 214;
										break;
									case "210": 
										e.ClassNumber = 210;
										break;
								}
								break;
							case WMSFunkce.InventuraPozice:
							case WMSFunkce.InventuraZboziPozice:
							case WMSFunkce.APOInventura:
							case WMSFunkce.AutomobileInventura:
								e.ClassNumber = 455;
								break;
							case WMSFunkce.GenerovaniVracenky:
								e.ClassNumber = 825;
								break;
							case WMSFunkce.Zapujcka:
							case WMSFunkce.VytvoreniPoptavky:
							case WMSFunkce.VraceniZapujcky:
								e.ClassNumber = 214;
								break;
							// Other functions use the class of the podklad already stored, or
							// leave the class unchanged while podklad is empty.
							default:
								{
									int doklad = Master.GetItemInt32(0, "podklad", 0);
									if (doklad > 0)
										e.ClassNumber = SqlSelect.GetClassNumber(doklad);
									break;
								}
						}
						break;
				}
                // For the two linked-document relations, a subject class in the podklad parameter
                // gets the default folder from WmsGlobals.GetVychoziPoradac for this warehouse and
                // function. For a non-subject class only relation 23009 is narrowed, to the normal
                // folders of that class.
                if (e.RelationNumber == 23008 ||
                    e.RelationNumber == 23009)
				{
					int podklad = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "podklad", "0"));
					if (podklad > 0)
					{
                        if (Repo.Classes.GetInfo(podklad).IsSubject)
						{
							int pohybCislo, skladCislo;
							e.FolderNumber = WmsGlobals.GetVychoziPoradac(Master.GetItemInt32(0, "sklad", 0), wmsFunkce, out pohybCislo, out skladCislo);
						}
						else
						{
                            if (e.RelationNumber == 23009)
							{
								Repo.Classes.GetClassFolders(podklad, DbVolumeType.Normal, ref folders);
								e.CustomFolder.Folders = Format.ToSql(folders);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds browse filters when a record is being picked for a relation; the filters depend on
		/// the relation number, the base function and the podklad parameter class.
		/// </summary>
		protected override void RelationFill (RelationFillEventArgs e)
		{
			int wmsFunkce = Master.GetItemInt32(0, "wms_funkce", 0);
			if (wmsFunkce > 0)
			{
				WMSFunkce standardniFunkce =
					(WMSFunkce)WmsFunkce.GetInfo(wmsFunkce).BaseFce;
				int klasaPodkladu = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "podklad", "0"));
				switch (e.RelationData.RelationNumber)
                {
                    // Relation 22660: the browse is limited by the stav column of the linked
                    // header table fitting each base function; functions not listed get no filter.
                    case 22660:
						switch (standardniFunkce)
						{
							case WMSFunkce.PrijemZbozi:
							case WMSFunkce.VydejZbozi:
							case WMSFunkce.Zapujcka:
							case WMSFunkce.MeziskladovyPrevod:
							case WMSFunkce.BaleniVydejky:
							case WMSFunkce.IntelekBaleni:
								e.Omd.BrowseData.BigFilter.AddFilterAttribute(0,
									"lcs.sk_hlavicka.stav", "=", "0");
								break;
							case WMSFunkce.StornoDokladu:
							case WMSFunkce.VraceniZapujcky:
							case WMSFunkce.VydejRezervace:
								e.Omd.BrowseData.BigFilter.AddFilterAttribute(0,
									"lcs.sk_hlavicka.stav", "=", "1");
								break;
							case WMSFunkce.InventuraPozice:
							case WMSFunkce.InventuraZboziPozice:
							case WMSFunkce.APOInventura:
							case WMSFunkce.AutomobileInventura:
								e.Omd.BrowseData.BigFilter.AddFilterAttribute(0,
									"lcs.inventura_hlavicka.stav", "=", "Z");
								break;
							case WMSFunkce.GenerovaniVracenky:
								e.Omd.BrowseData.BigFilter.AddFilterAttribute(0,
									"lcs.vnitro_sk_hlavicka.stav", "=", "1");
								break;
						}
						break;
					case 23008:
						// For class 1188 the status filter is N or J: SetLogicalOperator puts OR
						// on the first condition before the J condition is added.
						if (klasaPodkladu == 1188)
						{
							BigFilter bf = e.Omd.BrowseData.BigFilter;
							int relNeg = bf.AddFilterAttribute(0, "lcs.product_order.status",
								"=", "N");
							bf.SetLogicalOperator(relNeg, "OR");
							relNeg = bf.AddFilterAttribute(0, "lcs.product_order.status",
								"=", "J");
						}
						else if (ClassNumber > 0)
						{
							e.Omd.BrowseData.BigFilter.AddFilterAttribute(0,
									"lcs.sk_hlavicka.stav", "=", "0");
						}
						break;
					case 23009:
						// Same two-status filter as for 23008, but on the operation table and only
						// for class 1190; other classes get no filter here.
						if (klasaPodkladu == 1190)						
						{
							BigFilter bf = e.Omd.BrowseData.BigFilter;
							int relNeg = bf.AddFilterAttribute(0, "lcs.product_order_operation.status",
								"=", "N");
							bf.SetLogicalOperator(relNeg, "OR");
							relNeg = bf.AddFilterAttribute(0, "lcs.product_order_operation.status",
								"=", "J");
						}
						break;
					case 24716:
						// 24716 may only be linked from the detail side. There the browse offers
						// documents whose function has standardni_funkce 22118 and which are not
						// yet in relation 24716.
						if (e.RelationData.Side == RelationSide.Master)
                            Message.Error("Dybanický vztah 24716 nelze navazovat zprava.");
						else
						{
							BigFilter bf = e.Omd.BrowseData.BigFilter;
							int relNeg = bf.NewRelation(22257, 22661, "lcs.wms_doklad_22.wms_funkce", RelationSide.Detail);
							bf.AddFilterRelation(relNeg, 22633, "lcs.wms_funkce_22.standardni_funkce", "=", 22118);
							bf.AddFilterRelation(0, 24716, "lcs.vztahysubjektu.cislo_subjektu", "IS NULL");
						}
						break;
				}
			}
		}

		/// <summary>
		/// Reacts after a relation changed: a new podklad fills sklad, sklad2 and organizace from
		/// it, 22694 fills umisteni_2, and 23585 or 23122 can create the 23417 relation.
		/// </summary>
		protected override void RelationChangedAfter (RelationChangedEventArgs e)
		{
			int wmsFunkce = Master.GetItemInt32(0, "wms_funkce", 0);
			int klasaPodkladu;
			switch (e.RelationData.RelationColumnName)
			{
				case "podklad":
					// The class of the new podklad decides whether anything is copied; classes
					// outside this list change nothing.
					klasaPodkladu = SqlSelect.GetClassNumber(e.NewValue);
					switch (klasaPodkladu)
					{
						case 210:
						case 211:
						case 212:
						case 214:
						case 802:
                        case 825:
                            // When the link is added, sklad is copied if positive, sklad2 for
                            // MeziskladovyPrevod or for PresunPodlePlanu with meziskladovy_prevod
                            // A, and organizace only when still empty. Otherwise organizace is
                            // cleared by setting 0.
                            if (e.InsertMode)
							{
								int sklad = SqlSelect.GetAttributeInt32(new RecordId(klasaPodkladu, e.NewValue), "sklad");
								if (sklad > 0)
									DataContainer.SetRelation(Master, e.ActualRow, "sklad", sklad);

								WMSFunkce standardniFunkce =
									(WMSFunkce)WmsFunkce.GetInfo(wmsFunkce).BaseFce;

								if (standardniFunkce == WMSFunkce.MeziskladovyPrevod || (standardniFunkce == WMSFunkce.PresunPodlePlanu &&
									WmsFunkceInst.GetParametr(wmsFunkce, "meziskladovy_prevod", "N") == "A"))
								{
									int sklad2 = SqlSelect.GetAttributeInt32(new RecordId(klasaPodkladu, e.NewValue), "sklad2");
									DataContainer.SetRelation(Master, e.ActualRow, "sklad2", sklad2);
								}

								if (Master.IsNull(e.ActualRow, "organizace"))
								{
									int organizace = SqlSelect.GetAttributeInt32(new RecordId(klasaPodkladu, e.NewValue), "organizace");
									DataContainer.SetRelation(Master, e.ActualRow, "organizace", organizace);
								}
							}
							else
							{
                                DataContainer.SetRelation(Master, e.ActualRow, "organizace", 0);
                            }
							break;
					}
					break;
			}
			switch (e.RelationData.RelationNumber)
			{
				case 22694:

					// Relation 22694: on insert with no umisteni_2 yet, the umisteni of the lowest
					// cislo_radky row in transport_polozka of the new record becomes umisteni_2; 0
					// from the query changes nothing.
					if (e.InsertMode && Master.IsNull(0, "umisteni_2"))
					{
						int umisteni21 = SqlSelect.GetInt32(@"select top 1 p.umisteni from lcs.transport_polozka p where p.cislo_subjektu =" 
							+ Format.ToSql(e.NewValue) + " order by p.cislo_radky");
						if (umisteni21 > 0)
							DataContainer.SetRelation(Master, 0, "umisteni_2", umisteni21); 
					}
					break;
				case 23555:
					break;
				case 23585:
					// With filtrovat_druh_prepravy A, the first 23585 link made while no 23417
					// relation exists copies druh_prepravy from the class 22388 record into 23417.
					// Later links are checked against it in RelationChangedBefore.
					if (e.InsertMode && WmsFunkceInst.GetParametr(wmsFunkce,
							"filtrovat_druh_prepravy", "N") == "A")
					{
						if (MasterRelations.GetRelations(23417, RelationSide.Detail, out var tmpSpRelations) == 0)
						{
							int druhPrepravy = SqlSelect.GetAttributeInt32(22388, e.NewValue, "druh_prepravy");
							if (druhPrepravy != 0)
								DataContainer.AddDynamicRelation(23417, druhPrepravy, RelationSide.Detail);
						}
					}
					break;
				case 23122:
					// Same as for 23585, but the class of the new record is looked up instead of
					// the fixed 22388.
					if (e.InsertMode && WmsFunkceInst.GetParametr(wmsFunkce,
							"filtrovat_druh_prepravy", "N") == "A")
					{
						if (MasterRelations.GetRelations(23417, RelationSide.Detail, out var tmpSpRelations) == 0)
						{
							int druhPrepravy = SqlSelect.GetAttributeInt32(SqlSelect.GetClassNumber(e.NewValue), e.NewValue, "druh_prepravy");
							if (druhPrepravy != 0)
								DataContainer.AddDynamicRelation(23417, druhPrepravy, RelationSide.Detail);
						}
					}
					break;
			}
		}

		protected override void RelationChangedBefore (RelationChangedEventArgs e)
		{
			// Checks a relation before it changes. With filtrovat_druh_prepravy A and a 23417
			// relation already present, a new 23122 or 23585 link must have a druh_prepravy equal
			// to the first 23417 record: 0 gives the first error code of each pair, a different
			// value the second.
			int wmsFunkce = Master.GetItemInt32(0, "wms_funkce", 0);
			switch (e.RelationData.RelationNumber)
			{
				case 23122:
					if (e.InsertMode && WmsFunkceInst.GetParametr(wmsFunkce,
							"filtrovat_druh_prepravy", "N") == "A")
					{
						if (MasterRelations.GetRelations(23417, RelationSide.Detail, out var tmpSpRelations) > 0)
						{
							int druhPrepravy = SqlSelect.GetAttributeInt32(SqlSelect.GetClassNumber(e.NewValue), e.NewValue, "druh_prepravy");
							if (druhPrepravy == 0)
								Message.Error("GatWMS023003");
							else if (druhPrepravy != tmpSpRelations[0])
								Message.Error("GatWMS023004");
						}
					}
					break;
				case 23585:
					if (e.InsertMode && WmsFunkceInst.GetParametr(wmsFunkce,
							"filtrovat_druh_prepravy", "N") == "A")
					{
						if (MasterRelations.GetRelations(23417, RelationSide.Detail, out var tmpSpRelations) > 0)
						{
							int druhPrepravy = SqlSelect.GetAttributeInt32(22388, e.NewValue, "druh_prepravy");
							if (druhPrepravy == 0)
								Message.Error("GatWMS023001");
							else if (druhPrepravy != tmpSpRelations[0])
								Message.Error("GatWMS023002");
						}
					}
					break;
				case 24716:
					// 24716 cannot be edited from the master side.
					if (e.RelationData.Side == RelationSide.Master)
						Message.Error("Dybanický vztah 24716 nelze editovat zprava.");
					break;
				case 23555:
					// For MtTvorbaPrijemky and MtKontrolaPrijemky the new 23555 record (class 88)
					// must carry cislo_organizace; it fills organizace when that is empty and
					// otherwise must equal it.
					if (e.InsertMode)
					{
						WMSFunkce standardniFunkce =
							(WMSFunkce)WmsFunkce.GetInfo(wmsFunkce).BaseFce;
						switch (standardniFunkce)
						{
							case WMSFunkce.MtTvorbaPrijemky:
							case WMSFunkce.MtKontrolaPrijemky:

								int cisloOrganizace = SqlSelect.GetAttributeInt32(88, e.NewValue, "cislo_organizace");
								if (cisloOrganizace == 0)
									Message.ErrorWithContext(88, 0, e.NewValue, "GatWMS022273");
								if (Master.IsNull(0, "organizace"))
									DataContainer.SetRelation(Master, 0, "organizace", cisloOrganizace);
								else if (Master.GetItemInt32(0, "organizace") != cisloOrganizace)
									Message.ErrorWithContext(88, 0, e.NewValue, "GatWMS022274");
								break;
						}
					}
					break;
			}
		}		

		/// <summary>
		/// Checks run before saving. Fields are read once, then three rule groups apply: a
		/// conflicting-document query, mandatory fields per base function, and mandatory fields
		/// from the evidovat_* parameters.
		/// </summary>
		protected override void CheckBeforeUpdate (UpdateEventArgs ea)
		{
			int wmsFunkce = Master.GetItemInt32(0, "wms_funkce", 0);
			WMSFunkce standardniFunkce = (WMSFunkce)WmsFunkce.GetInfo(wmsFunkce).BaseFce;
			int operatorCislo = Master.GetItemInt32(0, "operator", 0);
			int umisteni1 = Master.GetItemInt32(0, "umisteni_1", 0);
			int rozpad = Master.GetItemInt32(0, "zdroj", 0);
			int podklad = Master.GetItemInt32(0, "podklad", 0);
			int kolo = Master.GetItemInt32(0, "kolo", 0);
			int utvar = Master.GetItemInt32(0, "utvar", 0);
			int zakazka = Master.GetItemInt32(0, "obchodni_pripad", 0);
			int nakladovyOkruh = Master.GetItemInt32(0, "nakladovy_okruh", 0);
			string sql;

			// Every document needs an operator, whatever its function.
			if (operatorCislo == 0)
				Message.Error("GatWMS022010");

			if (standardniFunkce > 0)
			{
				if (podklad > 0)
				{
					// Looks for another document (not this one, stav not R) on the same podklad
					// whose function's standardni_funkce is listed in wms_zakazane_kombinace_22 as
					// existujici_funkce for this base function as zakladana_funkce. A hit reports
					// GatWMS022157 with the podklad reference and the number found.
					sql = "select top 1 d.cislo_nonsubjektu" +
						" from lcs.wms_doklad_22 d" +
						" join lcs.wms_funkce_22 f" +
						" on d.wms_funkce=f.cislo_subjektu" +
						" join lcs.wms_zakazane_kombinace_22 zk" +
						" on zk.existujici_funkce=f.standardni_funkce" +
						" where d.stav<>'R'" +
						" and d.podklad=" + Format.ToSql(podklad) +
						" and zk.zakladana_funkce=" + Format.ToSql((int)standardniFunkce) +
						" and d.cislo_nonsubjektu<>" + Format.ToSql(RecordNumber);

					int kontrolaDoklad =
						SqlSelect.GetInt32(sql, 0);

					if (kontrolaDoklad > 0)
						Message.Error("GatWMS022157",
							SqlSelect.GetReference(podklad), kontrolaDoklad.ToString());
				}
			}
			switch (standardniFunkce)
			{
				case WMSFunkce.PresunSvozikem:
					CheckTransportDevice();
					break;
				case WMSFunkce.KontrolaPozice:
					if (umisteni1 == 0)
						Message.Error("GatWMS022159");
					break;
				case WMSFunkce.InventuraPozice:
					if (umisteni1 == 0)
						Message.Error("GatWMS022159");
					if (podklad == 0)
						Message.Error("GatWMS022160");
					if (kolo == 0)
						Message.Error("GatWMS022161");
					break;
				case WMSFunkce.AutomobileInventura:
					if (podklad == 0)
						Message.Error("GatWMS022160");
					if (kolo == 0)
						Message.Error("GatWMS022161");
					break;
				case WMSFunkce.StornoDokladu:
					if (podklad == 0)
						Message.Error("GatWMS022092");
					break;
				case WMSFunkce.PresunPodlePlanu:
					// The transport device is checked only when the prepravni_zarizeni parameter
					// is A.
					if (WmsFunkceInst.GetParametr(wmsFunkce, "prepravni_zarizeni", "N") == "A")
						CheckTransportDevice();
					int cilovySklad = Master.GetItemInt32(0, "sklad2", 0);
					// sklad2 is required only when both vydej_z_pozice and meziskladovy_prevod are
					// A; the PresunRucni branch below repeats the same rule.
					if (cilovySklad == 0 &&
						WmsFunkceInst.GetParametr(wmsFunkce, "vydej_z_pozice", "N") == "A" &&
						WmsFunkceInst.GetParametr(wmsFunkce, "meziskladovy_prevod", "N") == "A")
						Message.Error("GatWMS022164");
					break;
				case WMSFunkce.PresunRucni:
					cilovySklad = Master.GetItemInt32(0, "sklad2", 0);
					if (cilovySklad == 0 &&
						WmsFunkceInst.GetParametr(wmsFunkce, "vydej_z_pozice", "N") == "A" &&
						WmsFunkceInst.GetParametr(wmsFunkce, "meziskladovy_prevod", "N") == "A")
						Message.Error("GatWMS022164");
					break;
				case WMSFunkce.VytvoreniPlanu:
					int naslednujiciFunkce = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "funkce_pro_presun", "0"));
					if (naslednujiciFunkce > 0)
					{
						// Checked only in Update mode or for a form opened NotSpecified, and only
						// when the follow-up function is PresunPodlePlanu with prepravni_zarizeni
						// A.
						if ((OpenFor == OpenForType.Update) || ((OpenFor == OpenForType.NotSpecified) && (IsForm)))
						{
							WMSFunkce nasledujiciStandardniFunkce =
							(WMSFunkce)WmsFunkce.GetInfo(naslednujiciFunkce).BaseFce;
							if ((WmsFunkceInst.GetParametr(naslednujiciFunkce,
									"prepravni_zarizeni", "N") == "A") &&
									(nasledujiciStandardniFunkce == WMSFunkce.PresunPodlePlanu))
								CheckTransportDevice();
						}
					}
					break;
				case WMSFunkce.KontrolaZboziNaPozici:
					if (umisteni1 == 0)
						Message.Error("GatWMS022053");
					if (rozpad == 0)
						Message.Error("GatWMS022162");
					break;
				case WMSFunkce.InventuraZboziPozice:
					if (podklad == 0)
						Message.Error("GatWMS022163");
					if (kolo == 0)
						Message.Error("GatWMS022161");
					break;
				case WMSFunkce.BaleniVydejky:
					int bPodklad = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "podklad", "0"));
					//Pokud je definován "Doklad" pak je nezbytné ho vyplnit
					if (podklad == 0 && (bPodklad != 0))
						Message.Error("GatWMS022092");
					break;
				case WMSFunkce.GenerovaniVracenky:
					if (podklad == 0)
						Message.Error("GatWMS022092");
					break;
				case WMSFunkce.Zapujcka:
					if (podklad == 0)
						Message.Error("GatWMS022092");
					break;
				case WMSFunkce.VraceniZapujcky:
					if (podklad == 0)
						Message.Error("GatWMS022092");
					break;
				case WMSFunkce.IntelekBaleni:
					if (podklad == 0)
						Message.Error("GatWMS022092");
					break;
				case WMSFunkce.MeziskladovyPrevod:
					cilovySklad = Master.GetItemInt32(0, "sklad2", 0);
					// MeziskladovyPrevod needs sklad2 unless implicitni_sklad2 holds a value other
					// than N.
					if (cilovySklad == 0 &&
						WmsFunkceInst.GetParametr(wmsFunkce, "implicitni_sklad2", "N") == "N")
						Message.Error("GatWMS022164");
					break;
				case WMSFunkce.MtTvorbaPrijemky:
					if (Master.IsNull(0, "organizace"))
						Message.Error("GatWMS022275");
					break;
				case WMSFunkce.MtKontrolaPrijemky:
					if (Master.IsNull(0, "organizace"))
						Message.Error("GatWMS022275");
					Int32Array navazaneDoklady;
					// MtKontrolaPrijemky needs at least one 23008 link, and no other document of
					// the same base function in stav Z may already be linked through 23008 to any
					// of them.
					if (MasterRelations.GetRelations(23008, RelationSide.Detail, out navazaneDoklady) == 0)
						Message.Error("GatWMS022283");
					foreach (int navazanyDoklad in navazaneDoklady)
					{
						sql = "select top 1 cislo_nonsubjektu from lcs.wms_doklad_22 d " +
							"join lcs.wms_funkce_22 f on f.cislo_subjektu = d.wms_funkce " +
							"join lcs.vztahysubjektu vs on vs.cislo_vztahu = 23008 and vs.cislo_subjektu = d.cislo_nonsubjektu and vs.cislo_vztaz_subjektu = " + Format.ToSql(navazanyDoklad) + " " +
							"where d.stav = 'Z' and f.standardni_funkce = " + Format.ToSql((int)standardniFunkce) + " and d.cislo_nonsubjektu <> " + Format.ToSql(RecordNumber);
						if (SqlSelect.GetInt32(sql, 0) > 0)
							Message.Error("GatWMS022281", new object[] { SqlSelect.GetReference(navazanyDoklad) });
					}
					break;
				case WMSFunkce.MtBaleniVydej:
					int navazDokladyPocet, podrPohyb;
					Int32Array navazDoklady;
					// MtBaleniVydej in NotSpecified mode: no 23008 link is an error, and with
					// exactly one link podklad is set to it. Each linked document is checked as
					// for MtKontrolaPrijemky and for an sk_polozka row with stav 1 dated on a day
					// other than today.
					if (OpenFor == OpenForType.NotSpecified)
					{
						navazDokladyPocet = MasterRelations.GetRelations(23008, RelationSide.Detail, out navazDoklady);
						if (navazDokladyPocet == 0)
							Message.Error("GatWMS022366");
						else if (1 == navazDokladyPocet)
							Master.SetItem<int>(0, "podklad", navazDoklady[0]);

						foreach (int navazanyDoklad in navazDoklady)
						{
							sql = "select top 1 cislo_nonsubjektu from lcs.wms_doklad_22 d " +
								"join lcs.wms_funkce_22 f on f.cislo_subjektu = d.wms_funkce " +
								"join lcs.vztahysubjektu vs on vs.cislo_vztahu = 23008 and vs.cislo_subjektu = d.cislo_nonsubjektu and vs.cislo_vztaz_subjektu = " + Format.ToSql(navazanyDoklad) + " " +
								"where d.stav = 'Z' and f.standardni_funkce = " + Format.ToSql((int)standardniFunkce) + " and d.cislo_nonsubjektu <> " + Format.ToSql(RecordNumber);
							if (SqlSelect.GetInt32(sql, 0) > 0)
								Message.Error("GatWMS022281", new object[] { SqlSelect.GetReference(navazanyDoklad) });

							podrPohyb = SqlSelect.GetInt32("select top 1 cislo_objektu from lcs.sk_polozka where stav = '1'"
								+ " and cast(datum as date) <> cast(getdate() as date) and cislo_subjektu = " + Format.ToSql(navazanyDoklad), 0);
							if (podrPohyb > 0)
								Message.ErrorWithContext(211, 0, navazanyDoklad, "GatWMS022365", SqlSelect.GetReference(navazanyDoklad));
						}
					}
					break;
				case WMSFunkce.ElisVychystani:
					// ElisVychystani in NotSpecified mode fills 23008 from podklad: for class 111,
					// each sk_hlavicka whose obchodni_pripad is podklad and that has an sk_polozka
					// row with typ 4, stav 1 and splneno N; for other classes, podklad itself.
					// Without podklad, 23008 must hold at least one record, and with exactly one
					// it is copied into podklad.
					if (OpenFor == OpenForType.NotSpecified)
					{
						if (podklad > 0)
						{
							if (SqlSelect.GetClassNumber(podklad) == 111)
							{
								sql = @"select distinct h.cislo_subjektu 
from lcs.sk_hlavicka h
join lcs.sk_polozka p on p.cislo_subjektu = h.cislo_subjektu
where p.typ = '4' and p.stav = '1' and p.splneno = 'N' and h.obchodni_pripad = " + Format.ToSql(podklad);
								if (SqlSelect.GetInt32Array(sql, out Int32Array tmpArr) > 0)
									MasterRelations.AddRelations(23008, tmpArr, RelationSide.Detail);
								else
									Message.ErrorWithContext(0, 0, podklad, "K zakázce '%0' se nepodařilo dohledat žádnou zrealizovanou zákaznickou objednávku.");
							}
							else
								MasterRelations.AddRelation(23008, podklad, RelationSide.Detail);
						}
						else
						{
							int navazanePodklady = MasterRelations.GetRelations(23008, RelationSide.Detail, out navazaneDoklady);
							if (navazanePodklady == 0)
								Message.Error("GatWMS022009");
							else if (1 == navazanePodklady)
								Master.SetItem<int>(0, "podklad", navazaneDoklady[0]);
						}
					}
					break;
			}

			switch (standardniFunkce)
			{
				case WMSFunkce.PrijemZbozi:
				case WMSFunkce.VydejZbozi:
				case WMSFunkce.VydejRezervace:
				case WMSFunkce.MeziskladovyPrevod:
				case WMSFunkce.BaleniVydejky:
				case WMSFunkce.IntelekBaleni:
				case WMSFunkce.PresunRucni:
				case WMSFunkce.PresunPodlePlanu:
					// PresunPodlePlanu and PresunRucni skip the evidovat_* checks when
					// vydej_z_pozice is N. For the rest a parameter value H makes the matching
					// field mandatory, the same H that FormDataChanged uses to open it.
					if (((standardniFunkce == WMSFunkce.PresunPodlePlanu) ||
						(standardniFunkce == WMSFunkce.PresunRucni)) &&
						(WmsFunkceInst.GetParametr(wmsFunkce, "vydej_z_pozice", "N") == "N"))
						break;
					if (WmsFunkceInst.GetParametr(wmsFunkce, "evidovat_zakazku", "N") == "H" && zakazka == 0)
						Message.Error("GatWMS022165");
					if (WmsFunkceInst.GetParametr(wmsFunkce, "evidovat_utvar", "N") == "H" && utvar == 0)
						Message.Error("GatWMS022166");
					if (WmsFunkceInst.GetParametr(wmsFunkce, "evidovat_nakladovy_okruh", "N") == "H" && nakladovyOkruh == 0)
						Message.Error("GatWMS022437");
					break;
			}
		}

		/// <summary>
		/// Returns the single record linked through 22694 after _CheckBaleni has checked it, or 0
		/// when none is linked.
		/// </summary>
		public int CheckBaleni()
		{
			Int32Array baleni;
			MasterRelations.GetRelations(22694, RelationSide.Detail, out baleni);
			return _CheckBaleni(baleni);
		}

		/// <summary>
		/// No link gives 0; more than one reports GatWMS022167 with the count. For one link the
		/// rule depends on its class: 445 needs stav 0 or R and wms_stav_baleni Z, 22351 needs
		/// stav_zasilky 10, and 22236 or any other class is not checked. Example: two links report
		/// the error with 2; one class 22351 record in stav_zasilky 10 is returned as it is.
		/// </summary>
		private static int _CheckBaleni (Int32Array baleni)
		{
			int cisloBaleni = 0;
			int pocetZasilek = baleni.Count;
			if (pocetZasilek == 1)
				cisloBaleni = baleni[0];
			else if (pocetZasilek > 1)
				Message.Error("GatWMS022167", pocetZasilek);
			if (cisloBaleni > 0)
			{
				int cisloTridy = SqlSelect.GetClassNumber(cisloBaleni);
				switch (cisloTridy)
				{
					case 445:
						string stav = SqlSelect.GetAttributeString(445, cisloBaleni, "stav");
						if (stav != "0" && stav != "R")
							Message.ErrorWithContext(445, 0, cisloBaleni, "GatWMS022364",
								EditStyles.GetDisplayValue("typ_sk_stav_tr_baleni", stav));
						string prepravniStav = SqlSelect.GetAttributeString(445, cisloBaleni, "wms_stav_baleni");
						if (prepravniStav != "Z")
							Message.ErrorWithContext(445, 0, cisloBaleni, "GatWMS022363",
								EditStyles.GetDisplayValue("wms_stav_baleni_22", "Z"));
						break;
					case 22351:
						int stavZasilky = SqlSelect.GetAttributeInt32(22351, cisloBaleni, "stav_zasilky");
						if (stavZasilky != 10)
							Message.ErrorWithContext(22351, 0, cisloBaleni, "GatWMS022291", 
								SqlSelect.GetReference(cisloBaleni), EditStyles.GetDisplayValue("stav_zasilky_wms", 10));
						break;
					case 22236:
						break;
				}
			}
			return cisloBaleni;
		}

		/// <summary>
		/// prepravni_zarizeni 0 reports GatWMS022078, and a positive value must have wms_typ T in
		/// the WmsGlobals.UDAMisto table. In NotSpecified mode or with stav R it must also be
		/// empty: any stav_sk_rozpad row on that place with pocet_stav other than 0 reports
		/// GatWMS022169.
		/// </summary>
		protected void CheckTransportDevice()
		{
			int prepravniZarizeni = Master.GetItemInt32(0, "prepravni_zarizeni", 0);
			if (prepravniZarizeni == 0)
				Message.Error("GatWMS022078");
			else if (prepravniZarizeni > 0)
			{
				string sql = @"select wms_typ from " + WmsGlobals.UDAMisto +
					" where cislo_subjektu =" + prepravniZarizeni.ToString();
				if (SqlSelect.GetString(sql) != "T")
				   Message.Error("GatWMS022168");
			}			
			if (OpenFor == OpenForType.NotSpecified || (Master.GetItemString(0, "stav", "") == "R"))
			{
				string sql = @"select top 1 pocet_stav from lcs.stav_sk_rozpad where pocet_stav <> 0 and umisteni="
					+ Format.ToSql(prepravniZarizeni);
				decimal obsazeno = SqlSelect.GetDecimal(sql, decimal.Zero);
				if (obsazeno != decimal.Zero)
					Message.Error("GatWMS022169");
			}
		}

		/// <summary>
		/// Creates a packaging record of the trida_baleni class (default 22351). Class 445 goes
		/// through _NoveBaleniVydej, which links the record itself and leaves the return value 0;
		/// class 22351 runs VytvoreniZasilkyDleVzoru in the poradac_baleni folder and returns the
		/// first result; any other class does nothing and returns 0.
		/// </summary>
		public int VytvorZasilku ()
		{
			int wmsFunkce = Master.GetItemInt32(0, "wms_funkce", 0);
			int baliciZasilkaCislo = 0;
			int zasilkaClass = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "trida_baleni", 22351.ToString()));
			switch (zasilkaClass)
			{
				case 445:
					_NoveBaleniVydej();
					break;
				case 22351:
					int poradacBaleni = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "poradac_baleni", "0"));
					int podklad = Master.GetItemInt32(0, "podklad", 0);
					if (podklad == 0)
						Message.Error("GatWMS022092");
					using (INrsCowley cwl = NrsCowley.GetCowley(zasilkaClass, "VytvoreniZasilkyDleVzoru", poradacBaleni, true))
					{
						// The function gets an empty row set; podklad is passed only as the vzor
						// parameter, with navazat_vzor N.
						Int32Array radky25 = new Int32Array();
						cwl.Initialize(radky25, null);
						cwl.Params.SetItem<int>(0, "vzor", podklad);
						cwl.Params.SetItem(0, "navazat_vzor", "N");
						cwl.ParamsOK = true;
						cwl.Run();
						if (cwl.ResultSet.Count > 0)
						{
							baliciZasilkaCislo = cwl.ResultSet[0];
						}
						else
							Message.Error("GatWMS022361");
					}
					break;
			}
			return baliciZasilkaCislo;
		}

		/// <summary>
		/// Work before saving, per base function; most branches run only when OpenFor is
		/// NotSpecified.
		/// </summary>
		protected override void UpdateBefore (UpdateEventArgs ea)
		{
			int wmsFunkce = Master.GetItemInt32(0, "wms_funkce", 0);
			WMSFunkce standardniFunkce =
				(WMSFunkce)WmsFunkce.GetInfo(wmsFunkce).BaseFce;
			switch (standardniFunkce)
			{
				case WMSFunkce.BaleniVydejky:
						if (OpenFor == OpenForType.NotSpecified)
						{
							// BaleniVydejky creates a packaging record only when
							// sablona_nove_baleni is not blank and nothing is linked through 22694
							// yet, then links the number VytvorZasilku returns when it is above 0.
							string baliciZasilkaNazev = WmsFunkceInst.GetParametr(wmsFunkce, "sablona_nove_baleni", "");
							if (!string.IsNullOrWhiteSpace(baliciZasilkaNazev))
							{
								if (MasterRelations.GetRelations(22694, RelationSide.Detail, out Int32Array zasilky) == 0)
								{
									int cisloNovaZasilka = VytvorZasilku();
									if (cisloNovaZasilka > 0)
										MasterRelations.AddRelation(22694, cisloNovaZasilka, RelationSide.Detail);
								}
							}
						}
					break;
				case WMSFunkce.BaleniVyssiUrovne:
					if (OpenFor == OpenForType.NotSpecified)
					{
						if (MasterRelations.GetRelations(22694, RelationSide.Detail, out Int32Array zasilky) == 0)
						{
							string typ = WmsFunkceInst.GetParametr(wmsFunkce, "typ_baleni", "");
							// typ V, S or P selects relation 23119, 23124 or 23123 from the
							// warehouse to its folder; any other typ gives 0. A folder of 0 from
							// the query reports GatWMS022360.
							int lmhVDskl = typ == "V" ? 23119 : typ == "S" ? 23124 :
								typ == "P" ? 23123 : 0;
							int sklad =  this.Master.GetItemInt32(0, "sklad", 0);
							int poradac = SqlSelect.GetInt32(@"select cislo_vztaz_subjektu poradac from lcs.vztahysubjektu where cislo_subjektu =" +
								Format.ToSql(sklad) + " and cislo_vztahu  =" + Format.ToSql(lmhVDskl));
							if (poradac == 0)
								Message.Error("GatWMS022360", EditStyles.GetDisplayValue("typ_transportni_baleni", typ), SqlSelect.GetName(sklad, 151), lmhVDskl);
							// A new class 445 record with charakter_tr_baleni B and the chosen typ
							// is saved in that folder and linked to this document through 22694.
							NrsInstance cntTmp = (NrsInstance)NrsInstance.GetInstance(445, poradac);
							cntTmp.Reset();
							cntTmp.DataContainer.SetItem(cntTmp.Master, 0, "charakter_tr_baleni", "B");
							cntTmp.DataContainer.SetItem(cntTmp.Master, 0, "typ", typ);
							cntTmp.Update();
							MasterRelations.AddRelation(22694, cntTmp.RecordNumber, RelationSide.Detail);
						}
					}
					break;
				case WMSFunkce.IntelekBaleni:
					if (OpenFor == OpenForType.NotSpecified)
					{
						// IntelekBaleni: CheckBaleni checks and returns the one linked package,
						// which is then linked to podklad through 22431 for class 211 or 22721 for
						// class 214; other classes get no link.
						int baleni = CheckBaleni();
						int podklad = Master.GetItemInt32(0, "podklad", 0);
						int typDokladu = SqlSelect.GetClassNumber(podklad);
						if (typDokladu == 211)
							SqlSelect.AddDynamicRelation(podklad, baleni, 22431, RelationSide.Detail);
						else if (typDokladu == 214)
							SqlSelect.AddDynamicRelation(podklad, baleni, 22721, RelationSide.Detail);
					}
					break;
				case WMSFunkce.PrijemZbozi:
				case WMSFunkce.VydejZbozi:
				case WMSFunkce.MeziskladovyPrevod:
				case WMSFunkce.PresunPodlePlanu:
					if (OpenFor == OpenForType.NotSpecified)
					{
						// Here podklad is the class number from the parameter, not the record's
						// podklad; GenerovaniPodkladu fills the record's podklad only while it is
						// still empty.
						int podklad = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "podklad", "0"));
						if (podklad > 0)
						{
							GenerovaniPodkladu(wmsFunkce, standardniFunkce, podklad);
						}
						// Follows GenerovaniPodkladu because the kontext handling reads the
						// podklad that may have just been set.
						_ZpracovaniKontextu();
						// PrijemZbozi with pouze_kontrola Z requires podklad and an implicit
						// location for the warehouse; every sk_polozka row of podklad must already
						// sit on that location, else GatWMS022171, and umisteni_1 is set to it.
						if (standardniFunkce == WMSFunkce.PrijemZbozi &&
							WmsFunkceInst.GetParametr(wmsFunkce, "pouze_kontrola", "N") == "Z")
						{
							int doklad = Master.GetItemInt32(0, "podklad", 0);
							if (doklad == 0)
								Message.Error("GatWMS022092");
							int sklad = Master.GetItemInt32(0, "sklad", 0);
							int implicitUmisteni = WmsGlobals.GetImplicitniUmisteni(sklad);
							if (implicitUmisteni == 0)
								Message.Error("GatWMS023378");
							
							string sqlUmisteni = @"select top 1 cislo_objektu from lcs.sk_polozka where cislo_subjektu = " + Format.ToSql(doklad) + @" and umisteni <> " + Format.ToSql(implicitUmisteni);
							if (SqlSelect.GetInt32(sqlUmisteni, 0) > 0)
								Message.Error("GatWMS022171");
							DataContainer.SetRelation(Master, 0, "umisteni_1", implicitUmisteni);
						}
					}
					break;
				case WMSFunkce.PresunRucni:
					if (OpenFor == OpenForType.NotSpecified)
					{
						// PresunRucni with vydej_z_pozice A needs umisteni_2, which
						// WmsGlobals.KontrolaPozice checks unless kontrola_cilove_pozice holds a
						// value other than A.
						if (WmsFunkceInst.GetParametr(wmsFunkce, "vydej_z_pozice", "N") == "A")
						{
							int umisteni2 = Master.GetItemInt32(0, "umisteni_2", 0);
							if (umisteni2 == 0)
								Message.Error("GatWMS022158");
							else if (WmsFunkceInst.GetParametr(wmsFunkce, "kontrola_cilove_pozice", "A") == "A")
								WmsGlobals.KontrolaPozice(umisteni2);
						}
					}
					break;
				case WMSFunkce.ExpediceZasilek:
					if (OpenFor == OpenForType.NotSpecified)
					{
						// ExpediceZasilek compares the transport type of the single 23585 record
						// (0 unless exactly one) with the one
						// PredaniZasilekCwl.DruhPrepravyZasilky derives from the 23122 shipments.
						// A zero shipment type takes the cargo value; a mismatch warns
						// GatWMS022359, a match above 0 is linked through 23417. Example:
						// shipments 0 and cargo 5 link 5; shipments 3 and cargo 5 warn.
						int druhPrepravyCargo = 0;
						if (MasterRelations.GetRelations(23585, RelationSide.Detail, out Int32Array mtd) == 1)
						{
							int mtdCislo = mtd[0];
							druhPrepravyCargo = SqlSelect.GetAttributeInt32(22388, mtdCislo, "druh_prepravy");
						}
						int druhPrepravy = 0;
						MasterRelations.GetRelations(23122, RelationSide.Detail, out Int32Array zasilky);
						druhPrepravy = PredaniZasilekCwl.DruhPrepravyZasilky(zasilky);
						if (druhPrepravy == 0)
							druhPrepravy = druhPrepravyCargo;
						if (druhPrepravy != druhPrepravyCargo)
							Message.Warning("GatWMS022359");
						else if (druhPrepravy > 0)
							DataContainer.AddDynamicRelation(23417, druhPrepravy, RelationSide.Detail);
					}
					break;
				case WMSFunkce.VydejRezervace:
					if (OpenFor == OpenForType.NotSpecified)
					{
						// A negative podklad parameter makes VydejRezervace create a new document
						// of class equal to its absolute value in the default WMS folder, and
						// store it as podklad; DeleteBefore later marks that podklad for deletion.
						int vychoziPodklad = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "podklad", "0"));
						if (vychoziPodklad < 0)
						{
							int doklad = Math.Abs(Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "podklad", "0")));
							int sklad = Master.GetItemInt32(0, "sklad", 0);
							int poradac = WmsGlobals.VychoziPoradacWms(sklad, wmsFunkce);
							using (var wrkInst = NrsInstance.GetInstance(doklad, poradac))
							{
								wrkInst.Reset();
								int cisloPohybu = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "druh_sk_pohyb", "0"));
								if (cisloPohybu > 0)
									wrkInst.DataContainer.SetRelation(wrkInst.Master, 0, "druh_sk_pohyb", cisloPohybu);
								// When the new document's viceskladove_doklady configuration is N
								// and it already carries a sklad, sklad is set to 0; otherwise it
								// gets this record's sklad.
								if ((wrkInst.Configuration.GetItem<string>("viceskladove_doklady", "N") == "N") && !wrkInst.Master.IsNull(0, "sklad"))
									wrkInst.DataContainer.SetRelation(wrkInst.Master, 0, "sklad", 0);
								else
									wrkInst.DataContainer.SetRelation(wrkInst.Master, 0, "sklad", sklad);
								int organizace = this.Master.GetItemInt32(0, "organizace", 0);
								if (organizace > 0)
								{
									// An organizace of class 40 is written to expozitura, any
									// other class to organizace.
									int dlg = SqlSelect.GetClassNumber(organizace);
									if (dlg == 40)
										wrkInst.DataContainer.SetRelation(wrkInst.Master, 0, "expozitura", organizace);
									else
										wrkInst.DataContainer.SetRelation(wrkInst.Master, 0, "organizace", organizace);
								}
								wrkInst.Update();
								this.DataContainer.SetRelation(this.Master, 0, "podklad", wrkInst.RecordNumber);
							}
						}
					}
					break;
			}
		}

		/// <summary>
		/// Builds a class 445 packaging record for podklad. The warehouse must have exactly one
		/// folder through 23119, else GatWMS022264. vystav_transport of podklad's class runs on all
		/// its sk_polozka rows with GenerateMasterOnly; the first result gets charakter_tr_baleni
		/// B, typ V and podklad's druh_prepravy through 23135, and is linked through 22694. No
		/// result reports GatWMS022263.
		/// </summary>
		private void _NoveBaleniVydej()
		{
			int skladCislo = this.Master.GetItemInt32(0, "sklad", 0);
			int poradac = SqlSelect.GetRecordsForRelation(23119, skladCislo,
				RelationSide.Detail, out Int32Array Poradace);
			if (poradac != 1)
				Message.ErrorWithContext(0, 0, skladCislo, "GatWMS022264");
			poradac = Poradace[0];
			int podklad = this.Master.GetItemInt32(0, "podklad", 0);
			if (podklad == 0)
				Message.Error("GatWMS022092");

			INrsCowley cwl;

			cwl = NrsCowley.GetCowley(SqlSelect.GetClassNumber(podklad), "vystav_transport",
				SqlSelect.GetFolderNumber(podklad), false);
			Int32Array radky;
			SqlSelect.GetInt32Array("Select cislo_objektu from lcs.sk_polozka where cislo_subjektu = " + Format.ToSql(podklad)
						, out radky);
			cwl.Initialize(radky, null);
			cwl.Params.SetItem(0, "cilovy_poradac", poradac);
			// Explicit cast: if the function object is of another type the cast throws
			// InvalidCastException.
			SklPohybFncVystavTransportCowley sklPohybVystav = (SklPohybFncVystavTransportCowley)cwl;
			sklPohybVystav.GenerateMasterOnly = true;
			sklPohybVystav.ParamsOK = true;
			sklPohybVystav.Run();
			int tmpZasilka = (sklPohybVystav.ResultSet.Count > 0) ? sklPohybVystav.ResultSet[0] : 0;

			if (tmpZasilka > 0)
			{
				var tmpInst = NrsInstance.GetInstance(SqlSelect.GetClassNumber(tmpZasilka));
				tmpInst.Retrieve(tmpZasilka);

				tmpInst.DataContainer.SetItem(tmpInst.Master, 0, "charakter_tr_baleni", "B");
				tmpInst.DataContainer.SetItem(tmpInst.Master, 0, "typ", "V");
				int druhPrepravy = SqlSelect.GetInt32("SELECT druh_prepravy FROM lcs.sk_hlavicka WHERE cislo_subjektu =" + Format.ToSql(podklad));
				if (druhPrepravy > 0)
					tmpInst.MasterRelations.AddRelation(23135, druhPrepravy, RelationSide.Detail);

				tmpInst.Update();
				MasterRelations.AddRelation(22694, tmpZasilka, RelationSide.Detail);
			}
			else
			{
				Message.Error("GatWMS022263");
			}
		}

		/// <summary>
		/// Fills this record's podklad from documents linked through 23009 (parameter class 1190)
		/// or 23008 (any other class), only while podklad is empty and something is linked.
		/// Depending on class and base function a function generates follow-up documents, or the
		/// single linked record is used directly. Exactly one result becomes podklad; none gives
		/// GatWMS022170 and more give GatWMS022262 with the count.
		/// </summary>
		public void GenerovaniPodkladu (int wmsFunkce, WMSFunkce standardniFunkce, int classNumber)
		{
			if (Master.GetItemInt32(0, "podklad", 0) == 0)
			{
				Int32Array tagetClassArray = new Int32Array();
				int tmpRelation = (classNumber == 1190) ? 23009 : 23008;
				Int32Array tmpArr;
				MasterRelations.GetRelations(tmpRelation, RelationSide.Detail, out tmpArr);
				bool brat_vsechny_sklady = (WmsFunkceInst.GetParametr(wmsFunkce, "brat_vsechny_sklady", "N") == "A");
				int? doklSklad = Master.GetItem<int?>(0, "sklad");
				if (tmpArr.Count > 0)
				{
					string tmpSql;
					// Class 22393 runs GenerovaniVydejky in the folder of the first linked record.
					if (classNumber == 22393)
					{
						using (INrsCowley cwl = NrsCowley.GetCowley(22393,
							"GenerovaniVydejky", SqlSelect.GetFolderNumber(tmpArr[0]), false))
						{

							cwl.Initialize(tmpArr, null);
							cwl.ParamsOK = true;
							cwl.Run();
							tagetClassArray = cwl.ResultSet;
						}
					}
					else if ((standardniFunkce == WMSFunkce.PrijemZbozi) && classNumber == 1188)
					{
						using (INrsCowley cwl = NrsCowley.GetCowley(1188,
							"IssueReceipt", SqlSelect.GetFolderNumber(tmpArr[0]), false))
						{
							cwl.Initialize(tmpArr, null);
							cwl.ParamsOK = true;
							cwl.Run();
							tagetClassArray = cwl.ResultSet;
						}
					}
					else if ((standardniFunkce == WMSFunkce.VydejRezervace) ||
						((standardniFunkce == WMSFunkce.VydejZbozi) && classNumber != 211) ||
						((standardniFunkce == WMSFunkce.MeziskladovyPrevod) && classNumber != 211) ||
						((standardniFunkce == WMSFunkce.PrijemZbozi) && classNumber != 210) ||
						((standardniFunkce == WMSFunkce.PresunPodlePlanu) && classNumber != 211))
					{
						INrsCowley cwl = NrsCowley.GetCowley(classNumber,
							_FunctionName(classNumber), SqlSelect.GetFolderNumber(classNumber, tmpArr[0]), false);
						Noris.Repo.Functions.Info preferovanaFunkce = Repo.Functions.GetInfo(classNumber, _FunctionName(classNumber));
						Int32Array chosenFromList;
						// An entry-level function gets the entry rows of the linked records,
						// limited to this record's sklad unless brat_vsechny_sklady is A; a
						// header-level function gets the linked records themselves.
						if (preferovanaFunkce.IsEntryFunction)
						{
							tmpSql = "SELECT cislo_objektu FROM " + Noris.Repo.Classes.GetInfo(classNumber).EntriesTable + " WHERE cislo_subjektu in (" + Format.ToSql(tmpArr) + ")";
							if (!brat_vsechny_sklady)
								tmpSql += " AND sklad = " + Format.ToSql(doklSklad);
							SqlSelect.GetInt32Array(tmpSql, out chosenFromList);
						}
						else
						{
							chosenFromList = tmpArr;
						}
						cwl.Initialize(chosenFromList, null);
						// Classes other than 1188 and 1190 ask for a single document where the
						// function offers ip_jeden_doklad; 1188 and 1190 get the warehouse through
						// stock unless all warehouses are allowed.
						if ((classNumber != 1188) && (classNumber != 1190))
						{
							if (cwl.Params.Columns.Contains("ip_jeden_doklad"))
								cwl.Params.SetItem<string>(0, "ip_jeden_doklad", "A");
						}
						else
						{
							if (cwl.Params.Columns.Contains("stock") && !brat_vsechny_sklady)
								cwl.Params.SetItem<int?>(0, "stock", doklSklad);
						}
						cwl.ParamsOK = true;
						cwl.Run();
						// Without brat_vsechny_sklady, every generated document whose header sklad
						// differs from this record's is deleted and dropped. The loop runs
						// backwards so RemoveAt does not shift rows not yet visited.
						if (!brat_vsechny_sklady)
						{
							for (int i = cwl.ResultSet.Count - 1; i >= 0; i--)
							{
								tmpSql = "select sklad from lcs.sk_hlavicka where cislo_subjektu = " + Format.ToSql(cwl.ResultSet[i]);
								if (SqlSelect.GetInt32(tmpSql, 0) != Master.GetItemInt32(0, "sklad", 0))
								{
									NrsInstance.Delete(SqlSelect.GetClassNumber(cwl.ResultSet[i]), cwl.ResultSet[i]);
									cwl.ResultSet.RemoveAt(i);
								}
							}
						}
						// With a druh_sk_pohyb parameter, each result holding rows of another
						// movement type loses those rows; one left with no rows is deleted and
						// dropped, otherwise its header is recalculated and saved. Example: rows
						// of types 5, 5 and 7 with parameter 5 keep the two rows of type 5.
						int drPohyb = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "druh_sk_pohyb", "0"));
						if (drPohyb > 0)
						{
							for (int i = cwl.ResultSet.Count - 1; i >= 0; i--)
							{
								tmpSql = "select top 1 cislo_subjektu from lcs.sk_polozka where cislo_subjektu = " + Format.ToSql(cwl.ResultSet[i]) +
									" and isnull(druh_sk_pohyb, 0) <> " + Format.ToSql(drPohyb);
								if (SqlSelect.GetInt32(tmpSql, 0) > 0)
								{
									int skladDokl = cwl.ResultSet[i];
									using (var inst = (WhdInst)NrsInstance.GetInstance(SqlSelect.GetClassNumber(skladDokl)))
									{
										inst.Retrieve(skladDokl);
										for (int j = inst.Entries.RowCount() - 1; j >= 0; j--)
										{
											if (inst.Entries.GetItemInt32(j, "druh_sk_pohyb", 0) != drPohyb)
												inst.DeleteEntry(j);
										}
										if (inst.Entries.RowCount() == 0)
										{
											NrsInstance.Delete(SqlSelect.GetClassNumber(cwl.ResultSet[i]), cwl.ResultSet[i]);
											cwl.ResultSet.RemoveAt(i);
										}
										else
										{
											inst.RecalcMasterFromEntries();
											inst.Update();
										}
									}
								}
							}
						}
						tagetClassArray = cwl.ResultSet;
					}
					else if (tmpArr.Count == 1)
					{
						tagetClassArray = tmpArr;
					}
					else
					{
						Message.Error("GatWMS022171", tmpRelation);
					}
					int podkladyCount = tagetClassArray.Count;
					if (podkladyCount == 1)
					{		
						DataContainer.SetRelation(Master, 0, "podklad", tagetClassArray[0]);
					}
					else if (podkladyCount == 0)
					{
						Message.Error("GatWMS022170", tmpRelation);
					}
					else
					{
						Message.Error("GatWMS022262", tmpRelation, podkladyCount);
					}
				}
			}
		}
        /// <summary>
        /// Handles the kontext column once podklad is settled. zahajeni_vychystani ties the
        /// operator to podklad through 22688 (an existing link is an error), sets 22692 to
        /// umisteni_2 and, with planovat_podle_dimenze C, moves every entry to that place.
        /// zahajeni_kooperace needs existing 22688 and 22692 links, adds the operator through 22689
        /// and copies the 22692 place into umisteni_2. Other values do nothing.
        /// </summary>
        private void _ZpracovaniKontextu()
        {
            int wmsFunkce = Master.GetItemInt32(0, "wms_funkce", 0);
            int cilovaPozice = Master.GetItemInt32(0, "umisteni_2", 0);
            int operatorCislo = Master.GetItemInt32(0, "operator");
            int podklad = Master.GetItemInt32(0, "podklad", 0);
            string kontext = Master.GetItemString(0, "kontext", String.Empty);
            switch (kontext)
            {
                case "zahajeni_vychystani":
                    if (podklad == 0)
                        Message.Error("GatWMS022358", kontext);
                    var SklaDokl = (IWhdInst)NrsInstance.GetInstance(SqlSelect.GetClassNumber(podklad));
                    SklaDokl.Retrieve(podklad);
                    int RelatCount;
                    Int32Array tmpArr;
                    RelatCount = SklaDokl.MasterRelations.GetRelations(22688, RelationSide.Master, out tmpArr);
                    if (RelatCount > 0)
                        Message.Error("GatWMS022115");
                    else
                        SklaDokl.MasterRelations.AddRelation(22688, operatorCislo, RelationSide.Master);
                    // An empty target position is accepted only when implicitni_cilova_pozice
                    // holds a value other than N.
                    if (cilovaPozice == 0)
                    {
                        if (WmsFunkceInst.GetParametr(wmsFunkce, "implicitni_cilova_pozice", "N") == "N")
                            Message.Error("GatWMS022428");
                    }
                    else
                    {
                        int cilUmisteniHlav = 0;
                        RelatCount = SklaDokl.MasterRelations.GetRelations(22692, RelationSide.Master, out tmpArr);
                        if (RelatCount == 1)
                            cilUmisteniHlav = tmpArr[0];
                        // The target is checked and linked again only when podklad has no single
                        // 22692 link or a different one.
                        if ((cilUmisteniHlav == 0) || (cilUmisteniHlav != cilovaPozice))
                        {
                            if (WmsFunkceInst.GetParametr(wmsFunkce, "kontrola_cilove_pozice", "A") == "A")
                                WmsGlobals.KontrolaPozice(cilovaPozice);
                            SklaDokl.MasterRelations.AddRelation(22692, cilovaPozice, RelationSide.Master);
                        }
                        // The warehouse of the target position (class 414) decides below whether
                        // an entry needs a parallel position.
                        int sklad = SqlSelect.GetAttributeInt32(414, cilovaPozice, "sklad");
                        if (WmsFunkceInst.GetParametr(wmsFunkce, "planovat_podle_dimenze", "C") == "C")
                        {
                            for (int iRow = 0; iRow < SklaDokl.Entries.Rows.Count; iRow++)
                            {
                                int zbozi = SklaDokl.Entries.GetItemInt32(iRow, "zdroj");
                                int rowSklad = SklaDokl.Entries.GetItemInt32(iRow, "sklad");
                                int rowNumber = SklaDokl.Entries.GetItemInt32(iRow, "cislo_radky");

                                StavSkRozpadSrv.VlastnostiRozpadu rozpadVlas = WmsGlobals.VlastnostiRozpadu(zbozi, rowSklad);

                                // The entry's breakdown is rebuilt: MjSpecial, PrepocetSpecial and
                                // ObchodniPripad are saved before VymazatNepovinne and put back,
                                // so these three survive while other optional dimensions are
                                // cleared, and the result is written back to the entry.
                                StavSkRozpadSrv.Rozpad rozpad = new StavSkRozpadSrv.Rozpad(SklaDokl, iRow);
                                int? mjSpecial = rozpad.MjSpecial;
                                decimal? prepocetSpecial = rozpad.PrepocetSpecial;
                                int? obchodniPripad = rozpad.ObchodniPripad;
                                rozpad.VymazatNepovinne(rozpadVlas);
                                rozpad.MjSpecial = mjSpecial;
                                rozpad.PrepocetSpecial = prepocetSpecial;
                                rozpad.ObchodniPripad = obchodniPripad;
                                rozpad.NaplnDoPolozky(SklaDokl, iRow);

                                int noveUmisteni = cilovaPozice;
                                // An entry in another warehouse gets the position
                                // WmsGlobals.ParalelniPozice maps from the target; 0 reports
                                // GatWMS022435 with the row number.
                                if (rowSklad != sklad)
                                {
                                    noveUmisteni = WmsGlobals.ParalelniPozice(sklad, cilovaPozice, rowSklad);
                                    if (noveUmisteni == 0)
                                        Message.Error("GatWMS022435", rowNumber);
                                }
                                SklaDokl.DataContainer.SetRelation(SklaDokl.Entries, iRow, "umisteni", noveUmisteni);
                            }
                        }
                    }
                    // podklad is saved only when something above changed it.
                    if (SklaDokl.HasChanges)
                        SklaDokl.Update();
                    break;
                case "zahajeni_kooperace":
                    if (podklad == 0)
                        Message.Error("GatWMS022358", kontext);
                    SklaDokl = (IWhdInst)NrsInstance.GetInstance(SqlSelect.GetClassNumber(podklad));
                    SklaDokl.Retrieve(podklad);
                    RelatCount = SklaDokl.MasterRelations.GetRelations(22688, RelationSide.Master, out tmpArr);
                    if (RelatCount == 0)
                        Message.Error("GatWMS022116");
                    SklaDokl.MasterRelations.AddRelation(22689, operatorCislo, RelationSide.Master);
                    RelatCount = SklaDokl.MasterRelations.GetRelations(22692, RelationSide.Master, out tmpArr);
                    if (RelatCount == 0)
                        Message.Error("GatWMS022232");
                    // The first 22692 record becomes this document's umisteni_2 after podklad is
                    // saved.
                    cilovaPozice = tmpArr[0];
                    SklaDokl.Update();
                    DataContainer.SetRelation(Master, 0, "umisteni_2", cilovaPozice);
                    break;
            }
        }

        private static string _FunctionName (int classnumber)
		{
			// Maps a class number to the follow-up function name used by GenerovaniPodkladu; 211,
			// 213 and 802 share one name, and any unlisted class gives an empty string.
			string functionName = string.Empty;
			switch (classnumber)
			{
				case 211:
				case 213:
				case 802:
					functionName = "vystav_navaznou_prj";
					break;
				case 214:
					functionName = "vystav_navaznou_vyd";
					break;
				case 212:
					functionName = "vystav_navaznou_vyd_z_rez";
					break;
				case 1188:
					functionName = "IssueRequisitionPo";
					break;
				case 1190:
					functionName = "IssueRequisitionOper";
					break;
            }
			return functionName;
		}

		private void _DohledaniWmsUkolu (int wmsFunkce, WMSFunkce standardniFunkce)
		{
			// Claims a matching task from wms_ukol_22 after a NotSpecified save: same wms_funkce
			// and sklad, podklad equal with null read as 0, and not yet linked through 23285. The
			// ORDER BY prefers this operator's task, then unassigned ones, then others, and within
			// each puts zamek N before A because of DESC. A task locked (A) for another operator
			// reports GatWMS022357; otherwise it gets this operator and the 23285 link, which
			// DeleteBefore later releases.
			int skladCislo, operatorCislo, doklad;
			string sql;
			Datastore ds;
			switch (standardniFunkce)
			{
				case WMSFunkce.PrijemZbozi:
				case WMSFunkce.VydejZbozi:
				case WMSFunkce.StornoDokladu:
				case WMSFunkce.PresunPodlePlanu:
				case WMSFunkce.ZahajeniVychystani:
				case WMSFunkce.ZahajeniKooperace:
				case WMSFunkce.GenerovaniVracenky:
				case WMSFunkce.Zapujcka:
				case WMSFunkce.MeziskladovyPrevod:
				case WMSFunkce.BaleniVydejky:
				case WMSFunkce.VraceniZapujcky:
				case WMSFunkce.VydejRezervace:
				case WMSFunkce.MtPrijemZbozi:
				case WMSFunkce.MtVydejZbozi:
				case WMSFunkce.AutomobileVydejZbozi:
					skladCislo = Master.GetItemInt32(0, "sklad", 0);
					operatorCislo = Master.GetItemInt32(0, "operator", 0);
					doklad = Master.GetItemInt32(0, "podklad", 0);
					// UPDLOCK and ROWLOCK make SQL Server hold an update lock on the row read,
					// within the surrounding transaction.
					sql = @"SELECT top 1 u.cislo_nonsubjektu, u.zamek, u.operator FROM lcs.wms_ukol_22 u with (UPDLOCK,ROWLOCK) " +
									  "LEFT OUTER JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 23285 and vs.cislo_subjektu = u.cislo_nonsubjektu "
									+ "WHERE vs.cislo_vztaz_subjektu is null AND u.wms_funkce = " + Format.ToSql(wmsFunkce)
									+ " AND u.sklad = " + Format.ToSql(skladCislo) + " AND isnull(u.podklad,0) = " + Format.ToSql(doklad)
									+ " ORDER BY case when u.operator = " + Format.ToSql(operatorCislo) + " then 0 when u.operator is null then 1 else 2 end ASC, u.zamek DESC";
					ds = SqlSelect.CreateDatastore(sql);
					if (ds.Retrieve() > 0)
					{
						int dokladUkol = ds.GetItemInt32(0, "cislo_nonsubjektu");

						if (ds.GetItemString(0, "zamek", "N") == "A" && ds.GetItemInt32(0, "operator", 0) != operatorCislo)
							Message.ErrorWithContext(22342, 22287, dokladUkol, "GatWMS022357");

						using (WmsUkolInst ukol = (WmsUkolInst)NrsInstance.GetInstance(22342, 22287))
						{
							ukol.Retrieve(dokladUkol);
							ukol.DataContainer.SetRelation(ukol.Master, 0, "operator", operatorCislo);
							ukol.MasterRelations.AddRelation(23285, RecordNumber, RelationSide.Detail);
							ukol.Update();
						}
					}
					break;
			}
		}

		/// <summary>
		/// Work after saving: claiming a task, setting podklad's user status, and per-function
		/// follow-ups such as planning, shipment linking and shipment pricing.
		/// </summary>
		protected override void UpdateAfter (UpdateEventArgs ea)
		{
			int wmsFunkce = Master.GetItemInt32(0, "wms_funkce", 0);
			WMSFunkce standardniFunkce =
				(WMSFunkce)WmsFunkce.GetInfo(wmsFunkce).BaseFce;
			if (OpenFor == OpenForType.NotSpecified)
				_DohledaniWmsUkolu(wmsFunkce, standardniFunkce);

            int podklad = Master.GetItemInt32(0, "podklad", 0);
			// The starting user status (20 for AtekPripravaExpedice, otherwise the parameter) is
			// written to podklad on every NotSpecified save; DeleteBefore puts it back to the
			// filter status.
			if((OpenFor == OpenForType.NotSpecified) && (podklad != 0))
            {
				string spPohybUzStavZahajeni = "";
				switch (standardniFunkce)
				{
					case WMSFunkce.AtekPripravaExpedice:
						spPohybUzStavZahajeni = "20";
						break;
					default:
						spPohybUzStavZahajeni = WmsFunkceInst.GetParametr(wmsFunkce, "uzivatelsky_stav_zahajeni", "");
						break;
				}
				if (!string.IsNullOrEmpty(spPohybUzStavZahajeni))
				{
					using(var instance = NrsInstance.GetInstance(SqlSelect.GetClassNumber(podklad)))
					{
						instance.Retrieve(podklad);
						instance.DataContainer.SetItem(instance.Master, 0, "uzivatelsky_stav", spPohybUzStavZahajeni);
						if (instance.HasChanges)
							instance.Update();
					}
				}
            }

            switch (standardniFunkce)
			{
				case WMSFunkce.VydejRezervace:
					if (podklad > 0 && (OpenFor == OpenForType.NotSpecified))
					{
						string tmpSql = null;
						int podkladClass = SqlSelect.GetClassNumber(podklad);
						// VydejRezervace: rows of a class 214 podklad get pocet_kontrola from
						// pocet_rezervace, others pocet minus pocet_real, and pocet_real_uziv
						// becomes pocet in both. Example: pocet 10 and pocet_real 4 give
						// pocet_kontrola 6. The update is limited to this record's sklad unless
						// brat_vsechny_sklady is A.
						if (podkladClass == 214)
							tmpSql = "update lcs.sk_polozka set pocet_kontrola = pocet_rezervace, pocet_real_uziv = pocet where cislo_subjektu = " +
								Format.ToSql(podklad);
						else
							tmpSql = "update lcs.sk_polozka set pocet_kontrola = pocet-pocet_real, pocet_real_uziv = pocet where cislo_subjektu = " +
								Format.ToSql(podklad);
						if (WmsFunkceInst.GetParametr(wmsFunkce, "brat_vsechny_sklady", "N") == "N")
							tmpSql += " and sklad = " + Format.ToSql(Master.GetItemInt32(0, "sklad"));
						SqlSelect.ExecuteNonQuery(tmpSql);
					}
					break;
				case WMSFunkce.MtBaleniVydej:
					// MtBaleniVydej: the documents linked through 23008 must share one organizace,
					// with null counted as 0, else GatWMS022356; AktualizacePlanuMT then plans the
					// items.
					if (1 < SqlSelect.GetInt32("select count (distinct isnull(h.organizace,0)) from lcs.sk_hlavicka h " +
						"join lcs.vztahysubjektu vs on vs.cislo_vztaz_subjektu = h.cislo_subjektu and vs.cislo_vztahu = 23008" +
						" and vs.cislo_subjektu = " + Format.ToSql(RecordNumber)))
						Message.Error("GatWMS022356");
					if (OpenFor == OpenForType.NotSpecified)
					{
						AktualizacePlanuMT();
					}
					break;
				case WMSFunkce.PresunPodlePlanu:
					if (OpenFor == OpenForType.NotSpecified)
					{
						// PresunPodlePlanu plans from podklad when it is set; with no podklad and
						// a podklad parameter of -2, items come from the template data source
						// filtered by this record's fields, the same filters _ZaplanujSablonu
						// builds.
						if (podklad != 0)
							AktualizacePlanu();
						else if (Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "podklad", "0")) == -2)
						{
							int sablona = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "datovy_zdroj_sablona", "0"));
							if (sablona == 0)
								Message.Error("GatWMS022427");
							List<WmsGlobals.RowFilter> filtry = new List<WmsGlobals.RowFilter>();
							filtry.Add(new WmsGlobals.RowFilter("sklad", "=" + Format.ToSql(Master.GetItemInt32(0, "sklad"))));
							if (!Master.IsNull(0, "umisteni_2"))
								filtry.Add(new WmsGlobals.RowFilter("cilova_pozice", "=" + Format.ToSql(Master.GetItemInt32(0, "umisteni_2"))));
							if (!Master.IsNull(0, "datum_od"))
								filtry.Add(new WmsGlobals.RowFilter("datum", ">=" + Format.ToSql(Master.GetItemDateTime(0, "datum_od"))));
							if (!Master.IsNull(0, "datum_do"))
								filtry.Add(new WmsGlobals.RowFilter("datum", "<=" + Format.ToSql(Master.GetItemDateTime(0, "datum_do"))));
							if (!string.IsNullOrEmpty(Master.GetItemString(0, "string_1", "")))
								filtry.Add(new WmsGlobals.RowFilter("string_1", "like " + Format.ToSql(Master.GetItemString(0, "string_1"))));
							if (!string.IsNullOrEmpty(Master.GetItemString(0, "string_2", "")))
								filtry.Add(new WmsGlobals.RowFilter("string_2", "like " + Format.ToSql(Master.GetItemString(0, "string_2"))));
							Datastore ds = WmsGlobals.TemplateDatastore(sablona, filtry);
							_ZaplanujDatastore(wmsFunkce, ds);
						}

						// With trida_baleni above 0, NavazatZasilku runs on this record: it links
						// to the first 22694 record when there is one and otherwise asks for a new
						// shipment, with packaging links turned on.
						if (Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "trida_baleni", "0")) > 0)
						{
							int zasilka = 0;
							if (MasterRelations.GetRelations(22694, RelationSide.Detail, out Int32Array zasilky) > 0)
								zasilka = zasilky[0];
							using (var cwl_ = NrsCowley.GetCowley(ClassNumber, "NavazatZasilku", FolderNumber, true))
							{
								cwl_.Initialize(new Int32Array { RecordNumber }, null);
								if (zasilka > 0)
								{
									cwl_.Params.SetItem<string>(0, "nova_zasilka", "N");
									cwl_.Params.SetItem<int>(0, "zasilka", zasilka);
								}
								else
									cwl_.Params.SetItem<string>(0, "nova_zasilka", "A");
								cwl_.Params.SetItem<string>(0, "navazovat_baleni", "A");
								cwl_.Params.SetItem<string>(0, "navazovat_podrizena_baleni", "A");
								cwl_.ParamsOK = true;
								cwl_.Run();
							}
						}
					}
					// When umisteni_2 was changed in Update mode, every P item of this document is
					// given the new umisteni_2.
					if (Datastore.IsModified(Master.Rows[0], "umisteni_2") && OpenFor == OpenForType.Update)
					{
						WmsPolozkaInst cntUkol = (WmsPolozkaInst)NrsInstance.GetInstance(
							22265, 22164);
						Int32Array zasilky;
						SqlSelect.GetInt32Array("select cislo_nonsubjektu from lcs.wms_polozka_22 where typ ='P' and wms_doklad="
							+ RecordNumber.ToString(), out zasilky);
						int cilUmisteni = Master.GetItemInt32(0, "umisteni_2");
						foreach (int zasilka in zasilky)
						{
							cntUkol.Retrieve(zasilka);
							cntUkol.Master.SetRelation(0, "umisteni_2", cilUmisteni);
							cntUkol.Update();							
						}
					}
					break;
				case WMSFunkce.BaleniZasilkyHlavickove:
					// Price split: the sum of cena_celkem over headers linked through 23008,
					// rounded, is divided by kolo (the shipment count when kolo is empty) and
					// floored, and the first shipment after sorting takes the remainder. Example:
					// total 100 and kolo 3 give 33 each and 100 − 2·33 = 34 for the first. Only
					// shipments with stav_zasilky 10 are changed; typ_ciselne_rady 1 also gets
					// cena_dobirky.
					if (WmsFunkceInst.GetParametr(wmsFunkce, "rozpocitavat_cenu", "N") == "A")
					{
						Int32Array zasilky;
						if (MasterRelations.GetRelations(23122, RelationSide.Detail, out zasilky) > 0)
						{
							int kolo = Master.GetItemInt32(0, "kolo", zasilky.Count);
							string sql = "select sum(cena_celkem) from lcs.sk_hlavicka h " +
								"join lcs.vztahysubjektu vs on vs.cislo_vztahu = 23008 and vs.cislo_vztaz_subjektu = h.cislo_subjektu " +
								"where vs.cislo_subjektu = " + Format.ToSql(RecordNumber);
							decimal docValue = Math.Round(SqlSelect.GetDecimal(sql, decimal.Zero));
							decimal value = Math.Floor(docValue / kolo);
							zasilky.Sort();
							for(int i = 0; i < zasilky.Length; i++)
							{
								using (var zasilka = NrsInstance.GetInstance(22351))
								{
									zasilka.Retrieve(zasilky[i]);
									if (zasilka.Master.GetItemInt32(0, "stav_zasilky") == 10)
									{
										decimal valueTmp = (i == 0) ? docValue - ((kolo - 1) * value) : value;
										zasilka.DataContainer.SetItem(zasilka.Master, 0, "cena_zasilky", valueTmp);
										if (zasilka.Master.GetItemString(0, "typ_ciselne_rady") == "1")
											zasilka.DataContainer.SetItem(zasilka.Master, 0, "cena_dobirky", valueTmp);
										string isoKod = SqlSelect.GetString("select iso_kod_meny from lcs.system_config");
										zasilka.DataContainer.SetItem(zasilka.Master, 0, "bb_ins_currency", isoKod);
										zasilka.DataContainer.SetItem(zasilka.Master, 0, "bb_cod_currency", isoKod);
										if(zasilka.HasChanges)
											zasilka.Update();
									}
								}	
							}
						}
					}
					break;
				// AutomobilePlanPrijmu recalculates planned receipts only in Update mode and only
				// when relations changed.
				case WMSFunkce.AutomobilePlanPrijmu:
					if (OpenFor == OpenForType.Update)
					{
						if (MasterRelations.HasChanges())
							PrepoctiPlanovanePrijmy();
					}
					break;
			}
		}

		/// <summary>
		/// Recomputes planned receipts: removes the 22683 relations of this document's items, lets
		/// every item of each document linked through 24716 run ProcesAutoPrijem against this
		/// document, then queries this document's items again and runs PrepocetAutoPrijem and
		/// Update on each.
		/// </summary>
		public void PrepoctiPlanovanePrijmy ()
		{
			SqlSelect.GetInt32Array("select cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad = " + Format.ToSql(RecordNumber), out Int32Array polozky);
			foreach (int polozka in polozky)
			{
				string sqlPol = "delete lcs.vztahysubjektu where cislo_vztahu = 22683 and cislo_subjektu = " 
					+ Format.ToSql(polozka);
				SqlSelect.ExecuteNonQuery(sqlPol);
			}

			if (SqlSelect.GetRecordsForRelation(24716, RecordNumber, RelationSide.Detail, out Int32Array zp) > 0)
			{
				foreach (int dokladZp in zp)
				{
					SqlSelect.GetInt32Array("select cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad = " + Format.ToSql(dokladZp), out Int32Array polZp);
					foreach (int pol in polZp)
					{
						using (WmsPolozkaInst polZpInst = (WmsPolozkaInst)NrsInstance.GetInstance(22265, 22164))
						{
							polZpInst.Retrieve(pol);
							polZpInst.ProcesAutoPrijem(RecordNumber, false);
						}
                    }
				}
			}

			SqlSelect.GetInt32Array("select cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad = " + Format.ToSql(RecordNumber), out polozky);
			foreach (int polozka in polozky)
			{
				using (WmsPolozkaInst polozkaWms = (WmsPolozkaInst)NrsInstance.GetInstance(22265, 22164))
				{
					polozkaWms.Retrieve(polozka);
					polozkaWms.PrepocetAutoPrijem();
					polozkaWms.Update();
				}
			}
		}

		/// <summary>
		/// Plans from a template data source. Missing breakdown columns are added so every row can
		/// be read. Per row, a dimension BreakDownProperties marks as not compulsory is cleared,
		/// and a compulsory one left empty reports GatWMS023005. Rows are grouped by zdroj, sklad
		/// and cilova_pozice and each group goes to _ZalozPlanovanePolozky; no item created
		/// afterwards reports GatWMS022432, otherwise the plan is sorted.
		/// </summary>
		private void _ZaplanujDatastore(int wmsFunkce, Datastore ds)
		{
			int count = ds.RowCount();
			// An empty data source reports GatWMS022429 with the count 0.
			if (count == 0)
				Message.Error("GatWMS022429", new object[] { count });

			if (!ds.Columns.Contains("sarze"))
				ds.Columns.Add("sarze", typeof(int));
			if (!ds.Columns.Contains("umisteni"))
				ds.Columns.Add("umisteni", typeof(int));
			if (!ds.Columns.Contains("vyrobek"))
				ds.Columns.Add("vyrobek", typeof(int));
			if (!ds.Columns.Contains("obchodni_pripad"))
				ds.Columns.Add("obchodni_pripad", typeof(int));
			if (!ds.Columns.Contains("mj_special"))
				ds.Columns.Add("mj_special", typeof(int));
			if (!ds.Columns.Contains("varianta_zbozi"))
				ds.Columns.Add("varianta_zbozi", typeof(int));
			if (!ds.Columns.Contains("exspirace"))
				ds.Columns.Add("exspirace", typeof(DateTime));
			if (!ds.Columns.Contains("jakost"))
				ds.Columns.Add("jakost", typeof(int));
			if (!ds.Columns.Contains("rozpad_cena_jedn"))
				ds.Columns.Add("rozpad_cena_jedn", typeof(decimal));
			if (!ds.Columns.Contains("prepocet_special"))
				ds.Columns.Add("prepocet_special", typeof(decimal));
			if (!ds.Columns.Contains("uz_id1"))
				ds.Columns.Add("uz_id1", typeof(int));
			if (!ds.Columns.Contains("uz_id2"))
				ds.Columns.Add("uz_id2", typeof(string));
			if (!ds.Columns.Contains("referencni_cislo"))
				ds.Columns.Add("referencni_cislo", typeof(int));
			int sklad = Master.GetItemInt32(0, "sklad");

			for (int row = 0; row < count; row++)
			{
				int zbozi = ds.GetItemInt32(row, "zdroj");
				var breakDown = StockLevelInst.BreakDownProperties.GetBreakDownProperties(zbozi, sklad, true);
				if (breakDown.CompulsoryBatch == EEditStyles.ETypAnoNe.No)
					ds.SetNull(row, "sarze");
				else if (ds.IsNull(row, "sarze"))
					Message.Error("GatWMS023005");
				if (breakDown.CompulsoryExpiration == EEditStyles.ETypAnoNe.No)
					ds.SetNull(row, "exspirace");
				else if (ds.IsNull(row, "exspirace"))
					Message.Error("GatWMS023005");
				if (breakDown.CompulsoryGoodsOption == EEditStyles.ETypAnoNe.No)
					ds.SetNull(row, "varianta_zbozi");
				else if (ds.IsNull(row, "varianta_zbozi"))
					Message.Error("GatWMS023005");
				if (breakDown.CompulsoryJobOrder == EEditStyles.ETypAnoNe.No)
					ds.SetNull(row, "obchodni_pripad");
				else if (ds.IsNull(row, "obchodni_pripad"))
					Message.Error("GatWMS023005");
				if (breakDown.CompulsoryLocation == EEditStyles.ETypAnoNe.No)
					ds.SetNull(row, "umisteni");
				else if (ds.IsNull(row, "umisteni"))
					Message.Error("GatWMS023005");
				if (breakDown.CompulsoryProduct == EEditStyles.ETypAnoNe.No)
					ds.SetNull(row, "vyrobek");
				else if (ds.IsNull(row, "vyrobek"))
					Message.Error("GatWMS023005");
				if (breakDown.CompulsoryQuality == EEditStyles.ETypAnoNe.No)
					ds.SetNull(row, "jakost");
				else if (ds.IsNull(row, "jakost"))
					Message.Error("GatWMS023005");
				if (breakDown.CompulsoryRecalcUnitOfMeas == EEditStyles.ETypAnoNe.No)
					ds.SetNull(row, "prepocet_special");
				else if (ds.IsNull(row, "prepocet_special"))
					Message.Error("GatWMS023005");
				if (breakDown.CompulsoryUnitOfMeasure == EEditStyles.ETypAnoNe.No)
					ds.SetNull(row, "mj_special");
				else if (ds.IsNull(row, "mj_special"))
					Message.Error("GatWMS023005");
				if (breakDown.CompulsoryUnitPrice == EEditStyles.ETypAnoNe.No)
					ds.SetNull(row, "rozpad_cena_jedn");
				else if (ds.IsNull(row, "rozpad_cena_jedn"))
					Message.Error("GatWMS023005");
				if (breakDown.CompulsoryUserId1 == EEditStyles.ETypAnoNe.No)
					ds.SetNull(row, "uz_id1");
				else if (ds.IsNull(row, "uz_id1"))
					Message.Error("GatWMS023005");
				if (breakDown.CompulsoryUserId2 == EEditStyles.ETypAnoNe.No)
					ds.SetNull(row, "uz_id2");
				else if (ds.IsNull(row, "uz_id2"))
					Message.Error("GatWMS023005");
			}
			// The parameters travel to each group call in userData; kontrola_zaplanovani is stored
			// as a bool, the others as the parameter strings.
			KeyValueList userData = new KeyValueList(true);
			userData.Add("zapocitavat_zbozi_na_pozici", WmsFunkceInst.GetParametr(wmsFunkce, "zapocitavat_zbozi_na_pozici", ""));
			userData.Add("filtr_pro_rozpad", WmsFunkceInst.GetParametr(wmsFunkce, "filtr_pro_rozpad", "0"));
			userData.Add("typ_merne_jednotky", WmsFunkceInst.GetParametr(wmsFunkce, "typ_merne_jednotky", "0"));
			userData.Add("kontrola_zaplanovani", WmsFunkceInst.GetParametr(wmsFunkce, "kontrola_zaplanovani", "N") == "A");

			DsGroupVisitor visitor = new DsGroupVisitor(ds, _ZalozPlanovanePolozky, "zdroj,sklad,cilova_pozice", "", userData);
			visitor.Grouping();
			if (SqlSelect.GetInt32("select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad="
					+ Format.ToSql(RecordNumber)) == 0)
				Message.Error("GatWMS022432");
			SetrideniPlanu();
		}

		/// <summary>
		/// Creates P items for one group of rows. Demand is the group's sum of pocet, less stock on
		/// the target position when zapocitavat_zbozi_na_pozici is A: rows 10 and 5 with 4 on the
		/// target give 11. NajdiPozici is then called repeatedly; each call returns a place and
		/// tmpPocet, which become one item. A zero place ends the group with GatWMS022430 as error
		/// or warning per kontrola_zaplanovani.
		/// </summary>
		private void _ZalozPlanovanePolozky (DsGroupVisitor.DsGroupEventArgs e)
		{
			int operatorCislo = Master.GetItemInt32(0, "operator", 0);
			int zdrojCislo = Datastore.GetItemInt32(e.View[e.StartGroup].Row, "zdroj", 0);
			int sklad = Datastore.GetItemInt32(e.View[e.StartGroup].Row, "sklad", 0);
			int filtr = e.UserData.GetInt32("filtr_pro_rozpad", 0);
			int cilovaPozice = Datastore.GetItemInt32(e.View[e.StartGroup].Row, "cilova_pozice", 0);
			string mjTyp = e.UserData.GetString("typ_merne_jednotky", "0");
			bool kontrolaZaplanovani = e.UserData.GetBoolean("kontrola_zaplanovani", false);

			decimal objemPoptavky = 0;
            decimal tmpPocet;
            string blbyRozpad;
            WmsPolozkaInst wmsPolozka;
			for (int i = e.StartGroup; i <= e.EndGroup; i++)
			{
				objemPoptavky += Datastore.GetItemDecimal(e.View[i].Row, "pocet", 0);
			}

			if (e.UserData.GetString("zapocitavat_zbozi_na_pozici", "N") == "A")
			{
				decimal objemSkutPoCilPozici = SqlSelect.GetDecimal("select sum(pocet_stav) from lcs.stav_sk_rozpad where sklad= " + Format.ToSql(sklad) +
					" and zdroj = " + Format.ToSql(zdrojCislo) + " and umisteni = " + Format.ToSql(cilovaPozice), decimal.Zero);
				objemPoptavky -= objemSkutPoCilPozici;
			}

			// The breakdown of the group's first row (class 816) must have every compulsory
			// dimension filled; optional ones are cleared before positions are searched.
			StavSkRozpadSrv.Rozpad tmpRozpad = new StavSkRozpadSrv.Rozpad(e.View[e.StartGroup].Row, 816);
			var rozpadVlas = WmsGlobals.VlastnostiRozpadu(zdrojCislo, sklad);
			string n = null;
			if (!tmpRozpad.VyplnenyPovinneDimenze(rozpadVlas, ref n))
				Message.ErrorWithContext(zdrojCislo, 0, 0, "GatWMS022431", n);
			tmpRozpad.VymazatNepovinne(rozpadVlas);
			
			wmsPolozka = (WmsPolozkaInst)NrsInstance.GetInstance(22265, 22164);
			// The unit starts as the base unit; typ_merne_jednotky 1, 2, 4 or 5 picks another, any
			// other value keeps the base unit.
			int mzCislo = WmsGlobals.GetMjZaklad(zdrojCislo, sklad);
			int mjCislo = mzCislo;
			switch (mjTyp)
			{
				case "1":
					mjCislo = WmsGlobals.GetMjDodavatel(zdrojCislo, sklad);
					break;
				case "2":
					mjCislo = WmsGlobals.GetMjOdberatel(zdrojCislo, sklad);
					break;
				case "4":
					mjCislo = WmsGlobals.GetMjInventurni(zdrojCislo, sklad);
					break;
				case "5":
					mjCislo = WmsGlobals.GetMjTechnologicka(zdrojCislo, sklad);
					break;
			}

			// objemPoptavky is passed by ref to NajdiPozici; the loop ends once it is 0 or below
			// or through the return, and a demand of 0 or less from the start creates nothing.
			while (objemPoptavky > 0)
			{
				StavSkRozpadSrv.Rozpad rs = tmpRozpad;
				int umisteni =
					WmsGlobals.NajdiPozici(operatorCislo, zdrojCislo, sklad, ref rs, ref objemPoptavky, out tmpPocet, out blbyRozpad, 0, filtr);

				if (umisteni == 0)
				{
					if (kontrolaZaplanovani)
						Message.Error("GatWMS022430", objemPoptavky,
							SqlSelect.GetReference(mzCislo), 
							SqlSelect.GetReference(zdrojCislo), blbyRozpad);
					else
						Message.Warning("GatWMS022430", objemPoptavky,
							SqlSelect.GetReference(mzCislo),
							SqlSelect.GetReference(zdrojCislo), blbyRozpad);
					// Returning here skips the items for the rest of this group only; the next
					// group is still processed by the visitor.
					return;							// nelze pokračovat
				}
				wmsPolozka.Reset();
				wmsPolozka.DataContainer.SetRelation(wmsPolozka.Master, 0, "wms_doklad", RecordNumber);
				wmsPolozka.DataContainer.SetRelation(wmsPolozka.Master, 0, "merna_jednotka", mjCislo);
				wmsPolozka.DataContainer.SetRelation(wmsPolozka.Master, 0, "sklad", sklad);
				wmsPolozka.DataContainer.SetRelation(wmsPolozka.Master, 0, "zdroj", zdrojCislo);
				wmsPolozka.SetRozpadToPolozka(rs, rozpadVlas);
				wmsPolozka.DataContainer.SetRelation(wmsPolozka.Master, 0, "umisteni_2", cilovaPozice);
				wmsPolozka.DataContainer.SetRelation(wmsPolozka.Master, 0, "umisteni_1", umisteni);
				wmsPolozka.DataContainer.SetItem(wmsPolozka.Master, 0, "pocet_plan", tmpPocet);
				wmsPolozka.DataContainer.SetItem(wmsPolozka.Master, 0, "typ", "P");
				wmsPolozka.Update();
			}
		}

		/// <summary>
		/// Main plan update from podklad entries, inside its own transaction. Each entry of class
		/// 343 goods, not typ_kmen_karta S or U, with status_dokladu 1 and not yet tied to a stock
		/// movement gets items for its unplanned quantity. With planovat_podle_dimenze C positions
		/// are searched, the target first when planovat_cilovou_pozici is A; otherwise one item on
		/// the target is made. Returns the created item numbers.
		/// </summary>
		public Int32Array AktualizacePlanu()
		{
			Int32Array vznikleUkoly = new Int32Array();
			string stav = Master.GetItemString(0, "stav", "");
			int podklad = Master.GetItemInt32(0, "podklad", 0);
			int operatorCislo = Master.GetItemInt32(0, "operator", 0);
			int cilovaPozice = Master.GetItemInt32(0, "umisteni_2", 0);
			int wmsFunkce = Master.GetItemInt32(0, "wms_funkce", 0);
			// A podklad parameter of -2 switches to template planning, which returns an empty
			// array because its items are not collected here.
			bool sablonovaly = -2 == Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "podklad", "0"));
			bool planovatCilovouPozici = WmsFunkceInst.GetParametr(wmsFunkce, "planovat_cilovou_pozici", "N") == "A";
			bool kontrolaZaplanovani = WmsFunkceInst.GetParametr(wmsFunkce, "kontrola_zaplanovani", "N") == "A";
			int filtr = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "filtr_pro_rozpad", "0"));

			if (operatorCislo == 0)
				Message.Error("GatWMS022010");

			if (stav == "R")
				Message.Error("GatWMS022250");
			if (sablonovaly)
			{
				_ZaplanujSablonu(wmsFunkce);
				return new Int32Array();
			}
			if (podklad == 0)
				Message.Error("GatWMS022009");
			int podkladCislo = SqlSelect.GetClassNumber(podklad);
			INrsInstance doklad = NrsInstance.GetInstance(podkladCislo);
			try
			{
				DbTransaction.Current.Begin();

				if ((AktualizacePlanuStartEvent != null))
				{
					AktualizacePlanuStartEvent(this);
				}

				decimal zPoptavka;
				decimal rPoptavka;
				decimal fPoptavka;
				decimal tmpPocet;
				string blbyRozpad;
				string kodcheck;
				doklad.Retrieve(podklad);
				bool tardec = false;//chyba
				bool naplnino = false; //naplněna položka
				for (int i = 0; i < doklad.Entries.Rows.Count; i++)//z rady
				{
					int radSubjCislo = doklad.Entries.GetItemInt32(i, "cislo_objektu", 0);
					int radCislo = doklad.Entries.GetItemInt32(i, "cislo_radky", 0);
					int zbozi = doklad.Entries.GetItemInt32(i, "zdroj", 0);
					if (SqlSelect.GetClassNumber(zbozi) != 343)
						continue;

					string typZbozi = SqlSelect.GetAttributeString(343, zbozi, "typ_kmen_karta");

					if ((typZbozi == "S") || (typZbozi == "U"))
						continue;
					int sklad = doklad.Entries.GetItemInt32(i, "sklad", 0);

					if (doklad.Entries.GetItemString(i, "status_dokladu", "1") 
						!= "1")
						continue;

					//ověření, zda není položka již zpracována do skladových pohybů
					int cislo = (podkladCislo == 211) ? 22432 : 22722;
					Int32Array nrs;
					doklad.EntriesRelations.GetRelations(cislo, i, out nrs);
					if (nrs.Count > 0)
					{//položka je již započtena do skladového pohybu
						Message.WarningWithContext(podkladCislo, SqlSelect.GetFolderNumber(podklad), podklad, "GatWMS022011", i);
						continue;
					}

					int druhMj = doklad.Entries.GetItemInt32(i, "jednotka", 0);
					string mjTyp = WmsFunkceInst.GetParametr(wmsFunkce, "typ_merne_jednotky", "3");
					switch (mjTyp)
					{
						case "1":
							druhMj = WmsGlobals.GetMjDodavatel(zbozi, sklad);
							break;
						case "2":
							druhMj = WmsGlobals.GetMjOdberatel(zbozi, sklad);
							break;
						case "4":
							druhMj = WmsGlobals.GetMjInventurni(zbozi, sklad);
							break;
						case "5":
							druhMj = WmsGlobals.GetMjTechnologicka(zbozi, sklad);
							break;
					}

					if (druhMj == 0)//implicitni
						druhMj = WmsGlobals.GetMjZaklad(zbozi, sklad);

					// The already planned quantity is pocet_plan minus pocet_nenalezeno over P
					// items of this entry. Example: pocet 20, planned 12 with 2 not found gives 20
					// − 10 = 10 still to plan. Below zero warns GatWMS022013; zero or less skips
					// the entry.
					kodcheck = "select sum(pocet_plan-isnull(pocet_nenalezeno,0)) from lcs.wms_polozka_22 " +
						"where podklad_polozka=" + Format.ToSql(radSubjCislo) + " and typ='P'";  //položky plánování
					rPoptavka = SqlSelect.GetDecimal(kodcheck, decimal.Zero);
					zPoptavka = doklad.Entries.GetItemDecimal(i, "pocet", 0);
					fPoptavka = zPoptavka - rPoptavka;

					if (fPoptavka < decimal.Zero)//chyba naplánování
						Message.Warning("GatWMS022013", radCislo);

					if (fPoptavka <= decimal.Zero)//nic k plnění polozky
						continue;
					//výchozí pozice, ty kterou zaměstnanec předvolil na začátku činnosti nebo která byla v nastavení funkce
					StavSkRozpadSrv.Rozpad polDruhRozpad = new StavSkRozpadSrv.Rozpad(doklad, i);
					StavSkRozpadSrv.VlastnostiRozpadu polDruhRozpadVlastnosti = WmsGlobals.VlastnostiRozpadu(zbozi, sklad);
					string sledovaneDimenze = null;
					if (WmsFunkceInst.GetParametr(wmsFunkce, "planovat_podle_dimenze", "C") == "C")
					{
						if (!polDruhRozpad.VyplnenyPovinneDimenze(polDruhRozpadVlastnosti, ref sledovaneDimenze))
							Message.ErrorWithContext(doklad.ClassNumber, doklad.FolderNumber, doklad.RecordNumber, "GatWMS022014", radCislo, sledovaneDimenze);
						// VymazatNepovinne clears the optional dimensions so NajdiPozici is not
						// limited by them.
						polDruhRozpad.VymazatNepovinne(polDruhRozpadVlastnosti);		// pro metodu NajdiPozici je nutné odstranit veškeré informace o už rezervovaném stavu
						// fPoptavka is lowered by ref in _ZaplanujCilovouPozici and NajdiPozici;
						// the loop repeats until it reaches 0 or no place is found.
						do
						{
							if (planovatCilovouPozici && cilovaPozice > 0)
								_ZaplanujCilovouPozici(RecordNumber, radSubjCislo, operatorCislo, zbozi, sklad, polDruhRozpad, ref fPoptavka, cilovaPozice, filtr);
							if (fPoptavka > 0)
							{
								StavSkRozpadSrv.Rozpad rs = polDruhRozpad;
								int umisteni =
									WmsGlobals.NajdiPozici(operatorCislo, zbozi, sklad, ref rs, ref fPoptavka, out tmpPocet, out blbyRozpad, 0, filtr);
								if (umisteni == 0)
								{//nenalezena odpovídající pozice
									int mistniJednotka = SqlSelect.GetAttributeInt32(343, zbozi, "merna_jednotka");
									Message.Warning("GatWMS022015", radCislo, fPoptavka, SqlSelect.GetReference(mistniJednotka),
										SqlSelect.GetReference(zbozi), blbyRozpad);
									// The break ends this entry only; the outer loop goes on with
									// later entries, and tardec becomes GatWMS022016 after all
									// entries.
									tardec = true;//konec zpracování položek
									break;
								}
								else
								{
									naplnino = true;
									using (WmsPolozkaInst ukol = (WmsPolozkaInst)NrsInstance.GetInstance(22265, 22164))
									{
										ukol.Reset();
										ukol.DataContainer.SetRelation(ukol.Master, 0, "wms_doklad", RecordNumber);
										ukol.Master.SetItem<int>(0, "podklad_polozka", radSubjCislo);
										ukol.DataContainer.SetRelation(ukol.Master, 0, "zdroj", zbozi);
										ukol.DataContainer.SetRelation(ukol.Master, 0, "sklad", sklad);
										ukol.DataContainer.SetRelation(ukol.Master, 0, "merna_jednotka", druhMj);
										ukol.SetRozpadToPolozka(rs, polDruhRozpadVlastnosti);
										ukol.DataContainer.SetRelation(ukol.Master, 0, "umisteni_2", doklad.Entries.GetItemInt32(i, "umisteni", 0));
										ukol.DataContainer.SetRelation(ukol.Master, 0, "umisteni_1", umisteni);
										ukol.DataContainer.SetItem(ukol.Master, 0, "pocet_plan", tmpPocet);
										ukol.DataContainer.SetItem(ukol.Master, 0, "typ", "P");
										ukol.Update();
										vznikleUkoly.Add(ukol.RecordNumber);
									}
								}
							}
						} while (fPoptavka > 0);
					}
					else
					{
						// Without C planning, umisteni_2 is required, tracked dimensions must be
						// filled and untracked ones are cleared, and one item covers the whole
						// demand on the target.
						if (cilovaPozice == 0)
							Message.Error("GatWMS022433");
						if (!polDruhRozpad.VyplnenySledovaneDimenze(polDruhRozpadVlastnosti, ref sledovaneDimenze))
							Message.ErrorWithContext(doklad.ClassNumber, doklad.FolderNumber, doklad.RecordNumber,
								"GatWMS022287", radCislo, sledovaneDimenze);
						polDruhRozpad.VymazatNesledovane(polDruhRozpadVlastnosti);
						naplnino = true;
						using (WmsPolozkaInst ukol = (WmsPolozkaInst)NrsInstance.GetInstance(22265, 22164))
						{
							ukol.Reset();
							ukol.DataContainer.SetRelation(ukol.Master, 0, "wms_doklad", RecordNumber);
							ukol.Master.SetItem<int>(0, "podklad_polozka", radSubjCislo);
							ukol.DataContainer.SetRelation(ukol.Master, 0, "zdroj", zbozi);
							ukol.DataContainer.SetRelation(ukol.Master, 0, "sklad", sklad);
							ukol.DataContainer.SetRelation(ukol.Master, 0, "merna_jednotka", druhMj);
							ukol.SetRozpadToPolozka(polDruhRozpad, polDruhRozpadVlastnosti);
							ukol.DataContainer.SetRelation(ukol.Master, 0, "umisteni_2", cilovaPozice);
							ukol.DataContainer.SetItem(ukol.Master, 0, "pocet_plan", fPoptavka);
							ukol.DataContainer.SetItem(ukol.Master, 0, "typ", "P");

							decimal krizPocet;
							decimal miPocet;
							// KontrolaZaplanovani runs with true first and, when the quantity
							// fits, again with false; its outputs decide warnings 22352 and 22353.
							// Example: demand 10, miPocet 6 and krizPocet 0 warn GatWMS022353 with
							// 10 and 6.
							ukol.KontrolaZaplanovani(true, ukol.Master.GetItemInt32(0, "umisteni_1"), out krizPocet, out miPocet);	//kontrola množství na pozici, dimenze filtr nefunguje
							if (krizPocet > decimal.Zero && fPoptavka > miPocet)
								Message.WarningWithContext(doklad.ClassNumber, doklad.FolderNumber, doklad.RecordNumber, "GatWMS022352", radCislo);
							else if (fPoptavka > miPocet)
								Message.WarningWithContext(doklad.ClassNumber, doklad.FolderNumber, doklad.RecordNumber, "GatWMS022353", radCislo, fPoptavka, miPocet);
							else
							{
								ukol.KontrolaZaplanovani(false, ukol.Master.GetItemInt32(0, "umisteni_1"), out krizPocet, out miPocet);	//kontrola množství na pozici, dimenze filtr nefunguje
								if (krizPocet > decimal.Zero && fPoptavka > miPocet)
									Message.WarningWithContext(doklad.ClassNumber, doklad.FolderNumber, doklad.RecordNumber, "GatWMS022352", radCislo);
							}
							ukol.Update();
							// An item saved without a rozpad warns GatWMS022351 with the row
							// number.
							int rozp1 = ukol.Master.GetItemInt32(0, "rozpad", 0);
							if (rozp1 == 0)
								Message.WarningWithContext(doklad.ClassNumber, doklad.FolderNumber, doklad.RecordNumber, "GatWMS022351", radCislo);
							vznikleUkoly.Add(ukol.RecordNumber);
						}
					}
				}
				// Unplaced demand is an error only when kontrola_zaplanovani is A; no item at all
				// gives warning GatWMS022017.
				if (tardec)
				{
					if (kontrolaZaplanovani)
						Message.Error("GatWMS022016");
					else
						Message.Warning("GatWMS022016");
				}
				else if (!naplnino)
					Message.Warning("GatWMS022017");
				SetrideniPlanu();
				if ((AktualizacePlanuEndEvent != null))
				{
					AktualizacePlanuEndEvent(this);
				}
				DbTransaction.Current.SetComplete();
			}
			catch (NrsException)
			{
				if (DbTransaction.Current.IsNested)
				{
					throw;
				}
			}
			finally
			{
				DbTransaction.Current.End();
			}
			return vznikleUkoly;
		}

		private void _ZaplanujSablonu(int wmsFunkce)
		{
			// Builds row filters from this record (sklad always; umisteni_2, datum_od, datum_do,
			// string_1 and string_2 when set) and plans the template data source
			// datovy_zdroj_sablona; 0 reports GatWMS022427.
			int sablona = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "datovy_zdroj_sablona", "0"));
			if (sablona == 0)
				Message.Error("GatWMS022427");
			List<WmsGlobals.RowFilter> filtry = new List<WmsGlobals.RowFilter>();
			filtry.Add(new WmsGlobals.RowFilter("sklad", "=" + Format.ToSql(Master.GetItemInt32(0, "sklad"))));
			if (!Master.IsNull(0, "umisteni_2"))
				filtry.Add(new WmsGlobals.RowFilter("cilova_pozice", "=" + Format.ToSql(Master.GetItemInt32(0, "umisteni_2"))));
			if (!Master.IsNull(0, "datum_od"))
				filtry.Add(new WmsGlobals.RowFilter("datum", ">=" + Format.ToSql(Master.GetItemDateTime(0, "datum_od"))));
			if (!Master.IsNull(0, "datum_do"))
				filtry.Add(new WmsGlobals.RowFilter("datum", "<=" + Format.ToSql(Master.GetItemDateTime(0, "datum_do"))));
			if (!string.IsNullOrEmpty(Master.GetItemString(0, "string_1", "")))
				filtry.Add(new WmsGlobals.RowFilter("string_1", "like " + Format.ToSql(Master.GetItemString(0, "string_1"))));
			if (!string.IsNullOrEmpty(Master.GetItemString(0, "string_2", "")))
				filtry.Add(new WmsGlobals.RowFilter("string_2", "like " + Format.ToSql(Master.GetItemString(0, "string_2"))));
			Datastore ds = WmsGlobals.TemplateDatastore(sablona, filtry);
			_ZaplanujDatastore(wmsFunkce, ds);
		}

		/// <summary>
		/// Plans items for the MT flow from sk_polozka rows of the documents linked through 23008:
		/// typ 2 rows with no paleta_cislo, skipping stav 1 rows and goods not of class 343 or of
		/// typ_kmen_karta S or U. Each row gets one P item for its unplanned quantity, with
		/// quantity checks unless bez_kontroly_dimenzi holds a value other than N.
		/// </summary>
		public Int32Array AktualizacePlanuMT()
		{
			Int32Array vznikleUkoly = new Int32Array();
			string stav = Master.GetItemString(0, "stav", "");
			int wmsFunkce = Master.GetItemInt32(0, "wms_funkce", 0);
			if (stav == "R")
				Message.Error("GatWMS022250");
			if (MasterRelations.GetRelations(23008, RelationSide.Detail, out Int32Array navazDoklady) == 0)
				Message.Error("GatWMS022009");

			string sql = @"select p.cislo_subjektu, p.cislo_objektu, p.zdroj, p.jednotka, p.pocet, p.sklad, p.cislo_radky, p.stav 
from lcs.sk_polozka p 
left outer join lcs.uda_sk_polozka uda on uda.cislo_objektu = p.cislo_objektu
where p.typ = '2' and uda.paleta_cislo is null and p.cislo_subjektu in (" + Format.ToSql(navazDoklady) + ")";
			Datastore dsSklPohyb = SqlSelect.CreateDatastore(sql);
			if (dsSklPohyb.Retrieve() == 0)
				Message.Error("GatWMS022355");

			decimal zPoptavka;
			decimal rPoptavka;
			decimal fPoptavka;
			string kodcheck;
			try
			{
				DbTransaction.Current.Begin();
				bool naplnino = false; //naplněna položka
				for (int i = 0; i < dsSklPohyb.RowCount(); i++)//z rady
				{
					int sklDoklad = dsSklPohyb.GetItemInt32(i, "cislo_subjektu", 0);
					int radSubjCislo = dsSklPohyb.GetItemInt32(i, "cislo_objektu", 0);
					int radCislo = dsSklPohyb.GetItemInt32(i, "cislo_radky", 0);
					int zbozi = dsSklPohyb.GetItemInt32(i, "zdroj", 0);
					int sklad = dsSklPohyb.GetItemInt32(i, "sklad", 0);
					if (dsSklPohyb.GetItemString(i, "stav") == "1") //zauctovany
						continue;
					if (SqlSelect.GetClassNumber(zbozi) != 343)
						continue;

					string typZbozi = SqlSelect.GetAttributeString(343, zbozi, "typ_kmen_karta");

					if ((typZbozi == "S") || (typZbozi == "U"))
						continue;
					int druhMj = dsSklPohyb.GetItemInt32(i, "jednotka", 0);
					// Unlike AktualizacePlanu, the unit comes only from the row, with the base
					// unit when it is empty.
					if (druhMj == 0)//implicitni
						druhMj = WmsGlobals.GetMjZaklad(zbozi, sklad);

					// Unlike AktualizacePlanu, pocet_real is subtracted too: pocet 20, plan 12,
					// not found 2 and real 3 give 20 − (12 − 2 − 3) = 13.
					kodcheck = "select sum(pocet_plan-isnull(pocet_nenalezeno,0)-isnull(pocet_real,0)) from lcs.wms_polozka_22 " +
						"where podklad_polozka=" + Format.ToSql(radSubjCislo) + " and typ='P'";  //položky plánování
					rPoptavka = SqlSelect.GetDecimal(kodcheck, decimal.Zero);
					zPoptavka = dsSklPohyb.GetItemDecimal(i, "pocet", 0);
					fPoptavka = zPoptavka - rPoptavka;

					if (fPoptavka < decimal.Zero)//chyba naplánování
						Message.WarningWithContext(0, 0, sklDoklad, "GatWMS022013", radCislo);

					if (fPoptavka <= decimal.Zero)//nic k plnění polozky
						continue;
					StavSkRozpadSrv.Rozpad polDruhRozpad = new StavSkRozpadSrv.Rozpad(sklDoklad, radSubjCislo);
					var polDruhRozpadVlastnosti = WmsGlobals.VlastnostiRozpadu(zbozi, sklad);
					string sledovaneDimenze = null;
					if (!polDruhRozpad.VyplnenySledovaneDimenze(polDruhRozpadVlastnosti, ref sledovaneDimenze))
						Message.ErrorWithContext(0, 0, sklDoklad, "GatWMS022287", radCislo, sledovaneDimenze);
					polDruhRozpad.VymazatNesledovane(polDruhRozpadVlastnosti);
					naplnino = true;

					using (WmsPolozkaInst ukol = (WmsPolozkaInst)NrsInstance.GetInstance(22265, 22164))
					{
						ukol.Reset();
						ukol.DataContainer.SetRelation(ukol.Master, 0, "wms_doklad", RecordNumber);
						ukol.Master.SetItem<int>(0, "podklad_polozka", radSubjCislo);
						ukol.DataContainer.SetRelation(ukol.Master, 0, "zdroj", zbozi);
						ukol.DataContainer.SetRelation(ukol.Master, 0, "sklad", sklad);
						ukol.DataContainer.SetRelation(ukol.Master, 0, "merna_jednotka", druhMj);
						ukol.SetRozpadToPolozka(polDruhRozpad, polDruhRozpadVlastnosti);
						ukol.DataContainer.SetItem(ukol.Master, 0, "pocet_plan", fPoptavka);
						ukol.DataContainer.SetItem(ukol.Master, 0, "typ", "P");
						if (WmsFunkceInst.GetParametr(wmsFunkce, "bez_kontroly_dimenzi", "N") == "N")
						{
							ukol.KontrolaZaplanovani(true, ukol.Master.GetItemInt32(0, "umisteni_1"), out decimal krizPocet, out decimal miPocet);        //kontrola množství na pozici, dimenze filtr nefunguje
							if (krizPocet > decimal.Zero && fPoptavka > miPocet)
								Message.WarningWithContext(0, 0, sklDoklad, "GatWMS022352", radCislo);
							else if (fPoptavka > miPocet)
								Message.WarningWithContext(0, 0, sklDoklad, "GatWMS022353", radCislo, fPoptavka, miPocet);
							else
							{
								ukol.KontrolaZaplanovani(false, ukol.Master.GetItemInt32(0, "umisteni_1"), out krizPocet, out miPocet);   //kontrola množství na pozici, dimenze filtr nefunguje
								if (krizPocet > decimal.Zero && fPoptavka > miPocet)
									Message.WarningWithContext(0, 0, sklDoklad, "GatWMS022352", radCislo);
							}
						}
						ukol.Update();
						int rozp1 = ukol.Master.GetItemInt32(0, "rozpad", 0);
						if (rozp1 == 0)
							Message.WarningWithContext(0, 0, sklDoklad, "GatWMS022351", radCislo);
						vznikleUkoly.Add(ukol.RecordNumber);
					}
				}
				if (!naplnino)
					Message.Warning("GatWMS022017");
				SetrideniPlanu();
				DbTransaction.Current.SetComplete();
			}
			catch (NrsException)
			{
				if (DbTransaction.Current.IsNested)
				{
					throw;
				}
			}
			finally
			{
				DbTransaction.Current.End();
			}
			return vznikleUkoly;
		}

		/// <summary>
		/// Plans stock already lying on the target position. The matching stav_sk_rozpad rows and
		/// their extra table rows are read with UPDLOCK, and each row's _pocet_zamceno is set to
		/// what typ T, U and V items of function 22010 on headers in stav 0 have picked from it; a
		/// row already carrying a lock quantity reports GatWMS022251. NajdiPozici limited to
		/// cilovaPozice then runs until no place is found or pocet is 0, and the lock quantities
		/// are set back to 0.
		/// </summary>
		private void _ZaplanujCilovouPozici (int doklad, int objekt, int uzivatel, int zdroj, int sklad,
			StavSkRozpadSrv.Rozpad rozpad, ref decimal pocet, int cilovaPozice, int filtr)
		{
			// The column prefix comes from the extra table name with every dot replaced by an
			// underscore.
			string fieldDefinition = WmsGlobals.UDARozpadStavuSkladu;
			fieldDefinition = fieldDefinition.Replace('.', '_');
			// Each dimension test is isnull(r.x, d) = coalesce(value, r.x, d): when the value is
			// passed as SQL null both sides are equal and the dimension does not narrow; otherwise
			// the stored value, with null read as the default d, must equal it.
			string sql = @"select r.cislo_nonsubjektu stav_sk_rozpad, r.pocet_stav, isnull(u.pocet_zamceno, 0) pocet_zamceno, (select SUM (pocet) from lcs.wms_polozka_22 p
join lcs.wms_doklad_22 d on p.wms_doklad = d.cislo_nonsubjektu 
join lcs.wms_funkce_22 f on d.wms_funkce = f.cislo_subjektu
join lcs.sk_hlavicka sh on sh.cislo_subjektu = d.podklad
where  p.rozpad_2 = r.cislo_nonsubjektu and p.typ in ('T','U','V')
and f.standardni_funkce = 22010 and sh.stav = 0) pocet_vychystano from lcs.stav_sk_rozpad r (UPDLOCK) " +
			"left outer join " + WmsGlobals.UDARozpadStavuSkladu + " u (UPDLOCK) on u.cislo_nonsubjektu= r.cislo_nonsubjektu " +
			"where r.pocet_stav > 0 and r.sklad=" + Format.ToSql(sklad) + " and r.zdroj=" + Format.ToSql(zdroj) + " and r.umisteni=" + Format.ToSql(cilovaPozice) +
			" and isnull(r.sarze,0)=coalesce(" + Format.ToSql(rozpad.Sarze) + ",r.sarze,0)" +
			" and isnull(r.vyrobek,0)=coalesce(" + Format.ToSql(rozpad.Vyrobek) + ",r.vyrobek,0)" +
			" and isnull(r.mj_special,0)=coalesce(" + Format.ToSql(rozpad.MjSpecial) + ",r.mj_special,0)" +
			" and isnull(r.varianta_zbozi,0)=coalesce(" + Format.ToSql(rozpad.VariantaZbozi) + ",r.varianta_zbozi,0)" +
			" and isnull(r.exspirace,'1950.01.01')=coalesce(" + Format.ToSql(rozpad.Exspirace) + ",r.exspirace,'1950.01.01')" +
			" and isnull(r.jakost,0)=coalesce(" + Format.ToSql(rozpad.Jakost) + ",r.jakost,0)" +
			" and isnull(r.rozpad_cena_jedn,0)=coalesce(" + Format.ToSql(rozpad.RozpadCenaJedn) + ",r.rozpad_cena_jedn,0)" +
			" and isnull(r.uz_id1,0)=coalesce(" + Format.ToSql(rozpad.UzId1) + ",r.uz_id1,0)" +
			" and isnull(r.uz_id2,'')=coalesce(" + Format.ToSql(rozpad.UzId2) + ",r.uz_id2,'')" +
			" and isnull(r.obchodni_pripad,0)=coalesce(" + Format.ToSql(rozpad.ObchodniPripad) + ",r.obchodni_pripad,0)";

			Datastore ds = SqlSelect.CreateDatastore(sql);
			int pocetRadku = ds.Retrieve();
			INrsInstance rozpadInst = NrsInstance.GetInstance(816);
			for (int i = 0; i < pocetRadku; i++)
			{
				int sklRozpad = ds.GetItemInt32(i, "stav_sk_rozpad");
				if (ds.GetItemDecimal(i, "pocet_zamceno", decimal.Zero) != decimal.Zero)
					Message.ErrorWithContext(816, 0, sklRozpad, "GatWMS022251");
				decimal pocetVychystano = ds.GetItemDecimal(i, "pocet_vychystano", decimal.Zero);
				rozpadInst.Retrieve(sklRozpad);
				rozpadInst.Master.SetItem<decimal>(0, fieldDefinition + "_pocet_zamceno", pocetVychystano);
				rozpadInst.Update();
			}
			bool againTrouble;
			decimal zPoptavka;
			string blbyRozpad;
			int umisteni;
			do
			{
				// pocet is passed by ref and zPoptavka receives the quantity placed; the loop
				// stops when no place is found or pocet is 0 or below.
				umisteni = WmsGlobals.NajdiPozici(uzivatel, zdroj, sklad, ref rozpad, ref pocet, out zPoptavka, out blbyRozpad, cilovaPozice, true, out int rozpadId, false, filtr);
				if (umisteni > 0)
				{//nalazena odpovídající pozice
					WmsPolozkaInst wmsPolozka = (WmsPolozkaInst)NrsInstance.GetInstance(22265, 22164);
					wmsPolozka.Reset();
					wmsPolozka.DataContainer.SetRelation(wmsPolozka.Master, 0, "wms_doklad", doklad);
					wmsPolozka.Master.SetItem<int>(0, "podklad_polozka", objekt);
					wmsPolozka.DataContainer.SetRelation(wmsPolozka.Master, 0, "zdroj", zdroj);
					wmsPolozka.SetRozpadIdToPolozka(rozpadId);
					wmsPolozka.DataContainer.SetRelation(wmsPolozka.Master, 0, "umisteni_2", cilovaPozice);
					wmsPolozka.DataContainer.SetRelation(wmsPolozka.Master, 0, "umisteni_1", cilovaPozice);      
					wmsPolozka.DataContainer.SetItem(wmsPolozka.Master, 0, "pocet_plan", zPoptavka);
					wmsPolozka.DataContainer.SetItem(wmsPolozka.Master, 0, "pocet", zPoptavka);
					wmsPolozka.DataContainer.SetItem(wmsPolozka.Master, 0, "pocet_real", zPoptavka);
					wmsPolozka.DataContainer.SetItem(wmsPolozka.Master, 0, "typ", "P");
					wmsPolozka.Update();
					int ukolId = wmsPolozka.RecordNumber;
					// The saved P item is duplicated into a U item in stav R with rozpad_zamek N
					// and no pocet_real, linked to the P item through 22683; both must point at
					// the same rozpad, else GatWMS022252.
					wmsPolozka.Duplicate();
					wmsPolozka.DataContainer.SetItem(wmsPolozka.Master, 0, "typ", "U");
					wmsPolozka.Master.SetItem<string>(0, "rozpad_zamek", "N");
					wmsPolozka.Master.SetItem<string>(0, "stav", "R");
					wmsPolozka.Master.SetNull(0, "pocet_real");
					wmsPolozka.MasterRelations.AddRelation(22683, ukolId, RelationSide.Master);
					wmsPolozka.Update();
					if (rozpadId != wmsPolozka.Master.GetItemInt32(0, "rozpad_2", 0))
						Message.Error("GatWMS022252");
					// The placed quantity is added to the row's lock quantity: 5 already locked
					// plus 3 placed gives 8.
					rozpadInst.Retrieve(rozpadId);
					rozpadInst.Master.SetItem<decimal>(0, fieldDefinition + "_pocet_zamceno", zPoptavka + rozpadInst.Master.GetItemDecimal(0, fieldDefinition + "_pocet_zamceno", decimal.Zero));
					rozpadInst.Update();
				}
				againTrouble = (umisteni > 0 && pocet > decimal.Zero);
			} while (againTrouble);
			// Resets the lock quantity of the rows selected by the first query to 0.
			for (int i = 0; i < pocetRadku; i++)
			{
				int sklRozpad = ds.GetItemInt32(i, "stav_sk_rozpad");
				rozpadInst.Retrieve(sklRozpad);
				rozpadInst.Master.SetItem<int>(0, fieldDefinition + "_pocet_zamceno", 0);
				rozpadInst.Update();
			}
		}

		/// <summary>
		/// Porovná dvě místa, vyhodnotí vhodnost k umístění zboží
		/// </summary>
		/// <param name="a">První místo</param>
		/// <param name="b">Druhé místo</param>
		/// <returns>0 pokud jsou místa stejná, 1 pokud je místo a lepší, -1 pokud je místo b lepší</returns>
		public static int CompareUmisteni (int a, int b)
		{
			// Orders two places: equal numbers give 0, and a zero place compares lower than any
			// non-zero one, so an ascending sort puts it first. Otherwise higher PrioritaSklad
			// comes first, then lower Zona, then higher PrioritaMisto, then lower PruchodSkladem,
			// then Misto ascending. Example: PrioritaSklad 3 against 1 returns a negative value,
			// so the first place sorts ahead.
			if (a == b)
				return 0;
			else if (a == 0)
				return -1;
			else if (b == 0)
				return 1;
			Noris.Cyvelin.WMS.Stores.WmsMistoInfo aMisto = Noris.Cyvelin.WMS.Stores.WmsMisto.GetInfo(a);
			Noris.Cyvelin.WMS.Stores.WmsMistoInfo bMisto = Noris.Cyvelin.WMS.Stores.WmsMisto.GetInfo(b);
			var aPrioritaSklad = aMisto.PrioritaSklad;
			var bPrioritaSklad = bMisto.PrioritaSklad;
			if (aPrioritaSklad == bPrioritaSklad)
			{
				var aZona = aMisto.Zona;
				var bZona = bMisto.Zona;
				if (aZona == bZona)
				{
					var aPrioritaMisto = aMisto.PrioritaMisto;
					var bPrioritaMisto = bMisto.PrioritaMisto;
					if (aPrioritaMisto == bPrioritaMisto)
					{
						var aPruchodSkladem = aMisto.PruchodSkladem;
						var bPruchodSkladem = bMisto.PruchodSkladem;
						if (aPruchodSkladem == bPruchodSkladem)
						{
							var atmp = aMisto.Misto;
							var btmp = bMisto.Misto;
							return atmp.CompareTo(btmp);
						}
						else
						{
							return aPruchodSkladem.CompareTo(bPruchodSkladem);
						}
					}
					else
					{
						return bPrioritaMisto.CompareTo(aPrioritaMisto);
					}
				}
				else
				{
					return aZona.CompareTo(bZona);
				}
			}
			else
			{
				return bPrioritaSklad.CompareTo(aPrioritaSklad);
			}
		}

		/// <summary>
		/// Množina ukolů seřadí podle umístění_1 a zdroje
		/// </summary>
		/// <param name="arr">Úkoly</param>
		private static void _SortOdkud (Int32Array arr, int max)
		{
			// Sorts item ids with Umisteni1Comparer and writes poradi_1 = position + 1 + max; with
			// max 5 three items get 6, 7 and 8.
			Umisteni1Comparer cmp = new Umisteni1Comparer();
			((List<int>) arr).Sort(cmp);
			for (int i = 0; i < ((List<int>)arr).Count; i++)
			{
				SqlSelect.SetAttribute(22265, arr[i], "poradi_1", false, i + 1 + max);
			}
		}

		/// <summary>
		/// Compares two item ids (class 22265) by umisteni_1 through CompareUmisteni, then by
		/// zdroj; zdroj is read from the database only on a tie.
		/// </summary>
		public class Umisteni1Comparer : IComparer<int>
		{
			public int Compare (int a, int b)
			{
				int rda = a;
				int rdb = b;

				int umisA = SqlSelect.GetAttributeInt32(22265, rda, "umisteni_1");
				int umisB = SqlSelect.GetAttributeInt32(22265, rdb, "umisteni_1");

				int rozc = CompareUmisteni(umisA, umisB);
				if (rozc == 0)
				{
					int zdrA = SqlSelect.GetAttributeInt32(22265, rda, "zdroj");
					int zdrB = SqlSelect.GetAttributeInt32(22265, rdb, "zdroj");
					rozc = zdrA.CompareTo(zdrB);
				}

				return rozc;
			}
		}

		/// <summary>
		/// Množina ukolů seřadí podle umístění_2 a zdroje
		/// </summary>
		/// <param name="arr">Úkoly</param>
		private static void _SortKam (Int32Array arr, int max)
		{
			// Same as _SortOdkud but with Umisteni2Comparer and poradi_2.
			Umisteni2Comparer cmp = new Umisteni2Comparer();
			((List<int>)arr).Sort(cmp);
			for (int i = 0; i < ((List<int>)arr).Count; i++)
			{
				SqlSelect.SetAttribute(22265, arr[i], "poradi_2", false, i + 1 + max);
			}
		}

		/// <summary>
		/// Same as Umisteni1Comparer but on umisteni_2.
		/// </summary>
		public class Umisteni2Comparer : IComparer<int>
		{
			public int Compare (int a, int b)
			{
				int rda = a;
				int rdb = b;

				int umisA = SqlSelect.GetAttributeInt32(22265, rda, "umisteni_2");
				int umisB = SqlSelect.GetAttributeInt32(22265, rdb, "umisteni_2");

				int rozc = CompareUmisteni(umisA, umisB);
				if (rozc == 0)
				{
					int zdrA = SqlSelect.GetAttributeInt32(22265, rda, "zdroj");
					int zdrB = SqlSelect.GetAttributeInt32(22265, rdb, "zdroj");
					rozc = zdrA.CompareTo(zdrB);
				}

				return rozc;
			}
		}

		/// <summary>
		/// Upraví pořadí řádků pro výpočet úkolu
		/// </summary>
		public void SetrideniPlanu ()
		{
			// Renumbers plan items (typ P or Q) in a transaction unless a CustomSortEvent handler
			// sets handled. Items in stav Z get poradi_1 after the highest poradi_1 of items in
			// other states; items not in stav R get poradi_2 after the highest poradi_2 among R
			// items. Example: R items up to poradi_2 4 keep their numbers and the others become 5,
			// 6 and so on.
			try
			{
				DbTransaction.Current.Begin();
				bool handled = false;
				if (CustomSortEvent != null)
				{
					CustomSortEvent(this, ref handled);
				}
				if (!handled)
				{
					// max over no rows falls back to the default 0, so numbering then starts at 1.
					int pocatecniPoradi = SqlSelect.GetInt32("select max(poradi_1) from lcs.wms_polozka_22 where typ in " +
						"('P','Q') and stav <> 'Z' and wms_doklad="
						+ Format.ToSql(RecordNumber), 0);
					SqlSelect.GetInt32Array("select cislo_nonsubjektu from lcs.wms_polozka_22 where typ in " +
						"('P','Q') and stav = 'Z' and wms_doklad=" + Format.ToSql(RecordNumber), out Int32Array ukoly);
					_SortOdkud(ukoly, pocatecniPoradi);
					pocatecniPoradi = SqlSelect.GetInt32("select max(poradi_2) from lcs.wms_polozka_22 where typ in ('P','Q') and stav = 'R'"
						+ " and wms_doklad=" + Format.ToSql(RecordNumber), 0);
					SqlSelect.GetInt32Array("select cislo_nonsubjektu from lcs.wms_polozka_22 where typ in " +
						"('P','Q') and stav <> 'R'"
						+ " and wms_doklad=" + Format.ToSql(RecordNumber), out ukoly);
					_SortKam(ukoly, pocatecniPoradi);
				}
				DbTransaction.Current.SetComplete();
			}
			catch (NrsException)
			{
				// As in AktualizacePlanu, an NrsException is passed on only inside a nested
				// transaction; End always runs.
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

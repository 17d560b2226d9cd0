/*
 * Handles requests sent from a mobile client for a cart identified by vna, dispatching on
 * InputParams column command_key. Parameters must first be loaded by _NactiParametry, because
 * every command reads row 0 of InputParams. The whole switch runs inside one database transaction
 * that is marked complete only after the chosen command finishes. default_click advances the
 * selected task by one state per call, and can take two steps when it first claims a new task.
 * Stock moves between positions go through PresunBaleni, which builds an internal transfer
 * document and runs its realization. Results for list and pairing commands are returned by
 * assigning a datastore to OutputParams.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Noris.Repo;
using Noris.Srv;


namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Cowley program whose public entry point is VnaClientRequest; the private helpers hold no
    /// state of their own beyond the InputParams field.
    /// </summary>
    [FwProgram]
    public class VnaClientRequestCwl : Noris.Srv.NrsCowley
    {
        #region pole reprezentující vstupní a výstupní datastory Cowley
        /// <summary>
        /// Filled only by _NactiParametry from the gate datastore named "InputParams", and checked
        /// there to have exactly one row, so all reads use row 0.
        /// </summary>
        protected Noris.Srv.Datastore InputParams;

        #endregion

/// <summary>
/// Reads the command and optional cart, then runs one command branch between Begin and SetComplete;
/// the finally block ends the transaction even when a branch throws, and in that case SetComplete
/// is not reached.
/// </summary>
public void VnaClientRequest()
{
	int errRow;
	// Must run before any InputParams access, since it is what assigns the field.
	errRow = _NactiParametry();

string cmd = InputParams.GetItemString(0, "command_key");
int vna = 0;
// The vozik column is optional; when absent vna stays 0, which the list command does not need and
// the task commands report as an error.
if (InputParams.ColumnsContains("vozik"))
{
	vna = InputParams.GetItemInt32(0, "vozik", 0);
}

// Logged before the transaction starts, so the command key is recorded even for commands that
// later fail.
Message.InfoWithContext(VnaVozikInst.CisloTridy, VnaVozikInst.CisloPoradace, vna, "Command Key: %0", cmd);
try
{
	// All SQL updates and instance updates of the chosen branch share this transaction and the row
	// locks taken by updlock reads are held until End.
	DbTransaction.Current.Begin();

	string sql;
	switch (cmd)
	{
		// Accepts only a task in state P and records the cart against it through relation 24509 on
		// side Role1; the task state itself is not changed here.
		case "vynechat_click":
		if (vna == 0)
			Message.Error("Vozík musí být zadán.");
		
		// Zero is the fallback, so a missing or empty novy_ukol_vna is treated as no task chosen.
		int ukol = InputParams.GetItemInt32(0, "novy_ukol_vna", 0);
		if (ukol == 0)
		{
			Message.Error("Nebyl vybrán žádný úkol.");
		}
		else
		{
			using (INrsInstance instance = NrsInstance.GetInstance(VnaUkolInst.CisloTridy))
			{
				instance.Retrieve(ukol);
		
				if (instance.Master.GetItemString(0, "stav_ukolu_vna", "") != "P")
					Message.Error("Vynechat je možné pouze úkol ve stavu '%0'", EditStyles.GetDisplayValue("stav_ukolu_vna_22", "P"));
		
				// The relation is written on the task instance and only persisted by the Update
				// call that follows.
				instance.MasterRelations.AddRelation(24509, vna, RelationSide.Role1);
						
				instance.DataContainer.Update();
			}
		}
		break;

		// Returns a task in state N or K to state P and removes its cart, so another cart can
		// claim it through default_click.
		case "zrusit_click":
		if (vna == 0)
			Message.Error("Vozík musí být zadán.");
		
		int vybrany_ukol = InputParams.GetItemInt32(0, "vybrany_ukol_vna", 0);
		if (vybrany_ukol == 0)
		{
			Message.Error("Nebyl vybrán žádný úkol.");
		}
		else
		{
			using (INrsInstance instance = NrsInstance.GetInstance(VnaUkolInst.CisloTridy))
			{
				instance.Retrieve(vybrany_ukol);
		
				string stav_ukolu = instance.Master.GetItemString(0, "stav_ukolu_vna", "");
				string typ_ukolu = instance.Master.GetItemString(0, "typ_operace_vna", "");
				if (stav_ukolu != "N" && stav_ukolu != "K")
					Message.Error("Úkol ve stavu '%0' není možné zrušit", EditStyles.GetDisplayValue("stav_ukolu_vna_22", stav_ukolu));
						
				// For a type V task in state N the target position is cleared as well, because
				// default_click fills an empty kam for type V with a free handover position when
				// it processes state Z; clearing lets that choice be made again.
				if (stav_ukolu == "N" && typ_ukolu == "V")
					instance.DataContainer.SetRelation(instance.Master, 0, "kam", null);
		
				instance.DataContainer.SetRelation(instance.Master, 0, "vna_vozik", null);
				instance.DataContainer.SetItem(instance.Master, 0, "stav_ukolu_vna", "P");
						
				instance.DataContainer.Update();
			}
		}
		break;

		// Sets the selected task to state C with no check of its current state or of the cart on
		// the task.
		case "chyba_click":
		if (vna == 0)
			Message.Error("Vozík musí být zadán.");
		
		vybrany_ukol = InputParams.GetItemInt32(0, "vybrany_ukol_vna", 0);
		if (vybrany_ukol == 0)
		{
			Message.Error("Nebyl vybrán žádný úkol.");
		}
		else
		{
			using (INrsInstance instance = NrsInstance.GetInstance(VnaUkolInst.CisloTridy))
			{
				instance.Retrieve(vybrany_ukol);
		
				instance.DataContainer.SetItem(instance.Master, 0, "stav_ukolu_vna", "C");
		
				instance.DataContainer.Update();
			}
		}
		break;

		// Advances the task one step in the chain P to Z, Z to N or K, N to V, V to U, K to U; a
		// nonzero vybrany_ukol takes precedence over novy_ukol_vna.
		case "default_click":
		if (vna == 0)
			Message.Error("Vozík musí být zadán.");
		
		ukol = InputParams.GetItemInt32(0, "novy_ukol_vna", 0);
		vybrany_ukol = InputParams.GetItemInt32(0, "vybrany_ukol_vna", 0);
	
		if (ukol == 0 && vybrany_ukol == 0)
			Message.Error("Nebyl vybrán žádný úkol.");
		
		// The cart's transport position is where packages sit while being carried; the query lists
		// distinct package ids (uz_id1, or sarze when uz_id1 is null) with positive stock there.
		int aktualni_pozice = SqlSelect.GetAttributeInt32(VnaVozikInst.CisloTridy, vna, "transportni_pozice");
		sql = 
			"select distinct isnull(r.uz_id1, r.sarze) \r\n" +
			"from lcs.stav_sk_rozpad r\r\n" +
			"where r.pocet_stav > 0 and r.umisteni = " + Format.ToSql(aktualni_pozice);
		Int32Array sarze_baleni;
		SqlSelect.GetInt32Array(sql, out sarze_baleni);
		// After this check the list holds zero or one id, which is why later steps may read
		// sarze_baleni[0] as the package on the cart.
		if (sarze_baleni.Count > 1)
			Message.ErrorWithContext(VnaVozikInst.CisloTridy, VnaVozikInst.CisloPoradace, vna, "Na transportní pozici vozíku je stavem více balení. Tuto nekonzistenci je třeba vyřešit v systému Helios.");

		// With no selected task the call claims the new task, and the cart must not be carrying
		// anything yet.
		if (vybrany_ukol == 0)
		{
			if (sarze_baleni.Count > 0)
				Message.ErrorWithContext(VnaVozikInst.CisloTridy, VnaVozikInst.CisloPoradace, vna, "Na transportní pozici vozíku je evidováno zboží. Tuto nekonzistenci je třeba vyřešit v systému Helios.");
		
			// The updlock, rowlock hint keeps this task row locked until the transaction ends, so
			// two carts claiming the same task are serialized and the second one sees a state
			// other than P.
			sql = 
				"select stav_ukolu_vna, vna_vozik \r\n" +
				"from lcs.vna_ukol_22 with (updlock, rowlock) \r\n" +
				"where cislo_nonsubjektu = " + Format.ToSql(ukol);
			Datastore inputTransfer = SqlSelect.RetrieveDatastore(sql);
			if (inputTransfer.RowCount() == 0)
				Message.ErrorWithContext(VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace, ukol, "Nový úkol se nepodařilo dohledat.");
			if (inputTransfer.GetItemString(0, "stav_ukolu_vna", "") != "P")
				Message.ErrorWithContext(VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace, ukol, "Nový úkol již byl přebrán jiným uživatelem.");
			// A task already bound to a different cart is refused; one bound to this cart is
			// accepted.
			if (inputTransfer.GetItemInt32(0, "vna_vozik", vna) != vna)
				Message.ErrorWithContext(VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace, ukol, "Nový úkol je určen pro jiný vozík.");

			using (INrsInstance instance = NrsInstance.GetInstance(VnaUkolInst.CisloTridy))
			{
				instance.Retrieve(ukol);
		
				// Claiming sets state Z and binds the cart in one update.
				instance.DataContainer.SetItem(instance.Master, 0, "stav_ukolu_vna", "Z");
				instance.DataContainer.SetRelation(instance.Master, 0, "vna_vozik", vna);
						
				instance.DataContainer.Update();
			}
			
			// Reusing the claimed task as the selected one makes the same call continue below; the
			// re-read at the next query sees state Z written above inside this transaction, so a
			// single click claims and then processes state Z.
			vybrany_ukol = ukol;
		}
		
		if (vybrany_ukol > 0)
		{
			// Locks and re-reads the selected task with all fields the state switch needs.
			sql = 
				"select stav_ukolu_vna, vna_vozik, typ_operace_vna, odkud, kam, sarze, baleni \r\n" +
				"from lcs.vna_ukol_22 with (updlock, rowlock) \r\n" +
				"where cislo_nonsubjektu = " + Format.ToSql(vybrany_ukol);
			Datastore inputTransfer = SqlSelect.RetrieveDatastore(sql);
			if (inputTransfer.RowCount() == 0)
				Message.Error("Vybraný úkol se nepodařilo dohledat.");
			string stav_ukolu = inputTransfer.GetItemString(0, "stav_ukolu_vna", "");
			string typ_ukolu = inputTransfer.GetItemString(0, "typ_operace_vna", "");
			int odkud = inputTransfer.GetItemInt32(0, "odkud", 0);
			int kam = inputTransfer.GetItemInt32(0, "kam", 0);
			int sarze = inputTransfer.GetItemInt32(0, "sarze", 0);
			int baleni = inputTransfer.GetItemInt32(0, "baleni", 0);
			int vnaVozik = inputTransfer.GetItemInt32(0, "vna_vozik", 0);

			// A task with no cart, or with a cart other than the caller's, cannot be advanced.
			if (vnaVozik == 0)
				Message.ErrorWithContext(VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace, vybrany_ukol, "Vybraný úkol nemá nastaven vozík.");
			if (vnaVozik != vna)
				Message.ErrorWithContext(VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace, vybrany_ukol, "Vozík vybraného úkolu se liší od aktuálního vozíku.");

			switch (typ_ukolu)
			{
				case "V":
				if (odkud == 0)
					Message.ErrorWithContext(VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace, vybrany_ukol, "Na úkolu není zadaná zdrojová pozice.");
				if (kam == 0 && stav_ukolu != "Z")
					Message.ErrorWithContext(VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace, vybrany_ukol, "Na úkolu není zadaná cílová pozice.");
				// Either sarze or baleni is enough; both zero means no package is known.
				if (sarze == 0 && baleni == 0)
					Message.ErrorWithContext(VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace, vybrany_ukol, "Na úkolu není zadano balení.");
				break;

				case "P":
				case "Z":
				if (odkud == 0)
					Message.ErrorWithContext(VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace, vybrany_ukol, "Na úkolu není zadaná zdrojová pozice.");
				if (kam == 0)
					Message.ErrorWithContext(VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace, vybrany_ukol, "Na úkolu není zadaná cílová pozice.");
				if (sarze == 0 && baleni == 0)
					Message.ErrorWithContext(VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace, vybrany_ukol, "Na úkolu není zadano balení.");
				break;

				case "I":
				if (odkud == 0)
					Message.ErrorWithContext(VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace, vybrany_ukol, "Na úkolu není zadaná kontrolovaná pozice.");				
				break;

				default:
				Message.ErrorWithContext(
					VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace, vybrany_ukol, 
					"Neznámý typ úkolu: '%0'", typ_ukolu);
				break;
			}

			// Each state branch performs the work of one step and writes the next state before
			// updating the task.
			switch (stav_ukolu)
			{
				// State Z requires an empty cart and, for move types, exactly one package at the
				// source that matches the task.
				case "Z":
				if (sarze_baleni.Count > 0)
					Message.ErrorWithContext(
						VnaVozikInst.CisloTridy, VnaVozikInst.CisloPoradace, vna, 
						"Na transportní pozici vozíku je evidováno zboží. Tuto nekonzistenci je třeba vyřešit v systému Helios.");
				if (typ_ukolu == "Z" || typ_ukolu == "V" || typ_ukolu == "P")
				{
					// baleni wins over sarze; for example baleni 0 and sarze 500 checks 500
					// against the ids at odkud, while baleni 700 and sarze 500 checks 700.
					int id_kontroly = (baleni > 0) ? baleni : sarze;
					bool shoda;
					int pocet = _KontrolaBaleniNaPozici(id_kontroly, odkud, out shoda);
					// pocet is the number of distinct ids at the source, so 0 or 2 both fail here,
					// and a count of 1 with another id fails on shoda.
					if (pocet != 1)
						Message.ErrorWithContext(VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace, vybrany_ukol, 
							"Na zdrojové pozici se nenachází právě jedno (ale %0) balení.", pocet.ToString());
					else if (!shoda)
						Message.ErrorWithContext(VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace, vybrany_ukol, 
							"Balení na zdrojové pozici neodpovídá balení na úkolu.");
				}

				using (INrsInstance instance = NrsInstance.GetInstance(VnaUkolInst.CisloTridy))
				{
					instance.Retrieve(vybrany_ukol);

					// A type V task without a target takes the first row returned by the free
					// handover position function for the source position and the task's
					// maximalni_uroven_regalu, in the query's sort order.
					if (typ_ukolu == "V" && kam == 0)
					{
						sql = 
							"select top 1 predavaci_pozice from lcs.nf_wms_ixvaria_volna_predavaci_pozice (" + Format.ToSql(odkud) + ", null, " + 
							Format.ToSql(instance.Master.GetItem<int?>(0, "maximalni_uroven_regalu")) + ") order by _ulicka, predavaci_pozice_refer desc";
						int predavaci_pozice = SqlSelect.GetInt32(sql);
						// A result of 0 is treated as no free position found.
						if (predavaci_pozice == 0)
							Message.ErrorWithContext(VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace, vybrany_ukol, 
								"Nepodařilo se dohledat volnou předávací pozici.");
						else
							instance.DataContainer.SetRelation(instance.Master, 0, "kam", predavaci_pozice);
					}

					// Inventory tasks (type I) go to state K; all other types go to state N.
					if (typ_ukolu == "I")
						instance.DataContainer.SetItem(instance.Master, 0, "stav_ukolu_vna", "K");
					else
						instance.DataContainer.SetItem(instance.Master, 0, "stav_ukolu_vna", "N");

					instance.DataContainer.Update();
				}
				break;

				// State N loads the package onto the cart: if the cart already holds an id it must
				// equal the task's sarze or baleni, otherwise the package is moved from odkud to
				// the cart's current position.
				case "N":
				using (INrsInstance instance = NrsInstance.GetInstance(VnaUkolInst.CisloTridy))
				{
					instance.Retrieve(vybrany_ukol);

					if (sarze_baleni.Count > 0)
					{
						if (sarze != sarze_baleni[0] && baleni != sarze_baleni[0])
							Message.ErrorWithContext(
								VnaVozikInst.CisloTridy, VnaVozikInst.CisloPoradace, vna, 
								"Na transportní pozici vozíku se nachází jiné balení než na úkolu.");
					}
					else
					{
						PresunBaleni(sarze, baleni, odkud, aktualni_pozice);
					}
					
					// The task moves to state V in both cases, so a package already on the cart is
					// not moved again.
					instance.DataContainer.SetItem(instance.Master, 0, "stav_ukolu_vna", "V");
					
					instance.DataContainer.Update();
				}
				break;

				// State V unloads the cart: exactly one package must be on it and match the task,
				// and it is then moved from the cart's position to kam.
				case "V":
				using (INrsInstance instance = NrsInstance.GetInstance(VnaUkolInst.CisloTridy))
				{
					instance.Retrieve(vybrany_ukol);

					if (sarze_baleni.Count != 1)
						Message.ErrorWithContext(
							VnaVozikInst.CisloTridy, VnaVozikInst.CisloPoradace, vna, 
							"Na transportní pozici vozíku se nenachází žádné balení.");
					else if (sarze != sarze_baleni[0] && baleni != sarze_baleni[0])
						Message.ErrorWithContext(
							VnaVozikInst.CisloTridy, VnaVozikInst.CisloPoradace, vna, 
							"Na transportní pozici vozíku se nachází jiné balení než na úkolu.");

					PresunBaleni(sarze, baleni, aktualni_pozice, kam);
					
					// Sets wms_procesni_stav to 9 for type V or 4 for type Z on the package record
					// (class number 22351) and/or the batch record (class number 161), whichever
					// ids are nonzero.
					if (typ_ukolu == "V")
					{
						// nastavit stav WMS dokladu, vygenerování zprávy a nastavení adresáta zprávy
						if (baleni > 0)
							SqlSelect.SetAttribute(22351, baleni, "wms_procesni_stav", 9);
						if (sarze > 0)
							SqlSelect.SetAttribute(161, sarze, "wms_procesni_stav", 9);
					}
					else if (typ_ukolu == "Z")
					{
						// nastavit stav dokladu
						if (baleni > 0)
							SqlSelect.SetAttribute(22351, baleni, "wms_procesni_stav", 4);
						if (sarze > 0)
							SqlSelect.SetAttribute(161, sarze, "wms_procesni_stav", 4);
					}

					// State U is written on the instance here but only persisted by the Update at
					// the end of this branch, after any message is created.
					instance.DataContainer.SetItem(instance.Master, 0, "stav_ukolu_vna", "U");
						
					Int32Array doklady;
					// A notice is created only for type V with exactly one related document
					// through relation 24507, and only when that document row is found once with
					// stav equal to Z.
					if (typ_ukolu == "V" && 1 == instance.MasterRelations.GetRelations(24507, RelationSide.Role1, out doklady))
					{
						sql = "select stav, podklad, operator from lcs.wms_doklad_22 where cislo_nonsubjektu = " + Format.ToSql(doklady[0]);
						Datastore dokData = SqlSelect.RetrieveDatastore(sql);				
						if (dokData.RowCount() == 1 && dokData.GetItemString(0, "stav") == "Z")
						{
							// The message header is saved first because its RecordNumber is needed
							// for the recipient record created next; it is valid for 24, sent by
							// the current user, and its text names the handover position and the
							// document's podklad.
							using (INrsInstance instance_zpravy = NrsInstance.GetInstance(22323, 22263))
							{
								instance_zpravy.Reset();
								instance_zpravy.Master.SetItem<int>(0, "platnost", 24);
								instance_zpravy.Master.SetItem<string>(0, "potvrzovat_jednotlive", "A");
								instance_zpravy.Master.SetItem<string>(0, "zprava", 
									"Na předávací pozici " + SqlSelect.GetReference(kam) + 
									" je připraveno balení pro výdejku " + SqlSelect.GetReference(dokData.GetItemInt32(0, "podklad")) + ".");
								instance_zpravy.Master.SetItem<int>(0, "odesilatel", gCache.UserNumber);
								instance_zpravy.Update();
									
								using (INrsInstance instance_adresati = NrsInstance.GetInstance(StavWmsZpravyInst.CisloTridy, 22264))
								{
									instance_adresati.Reset();
									// The recipient is the operator stored on the related
									// document.
									instance_adresati.Master.SetItem<int>(0, "uzivatel", dokData.GetItemInt32(0, "operator"));
									instance_adresati.Master.SetItem<int>(0, "zprava_wms", instance_zpravy.RecordNumber);
									instance_adresati.Update();
								}
							}
						}
					}
						
					instance.DataContainer.Update();
				}
				break;

				case "K":
				using (INrsInstance instance = NrsInstance.GetInstance(VnaUkolInst.CisloTridy))
				{
					instance.Retrieve(vybrany_ukol);

					if (typ_ukolu != "I")
					{
						Message.ErrorWithContext(VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace, vybrany_ukol, 
							"Úkol typu '%0' nepodporuje stav '%1'.", typ_ukolu, stav_ukolu);
					}					
				
					// sarze_nalez is the id scanned at the checked position; an empty value only
					// logs information and records no finding, and the task still moves to U.
					string sarzeNalez = InputParams.GetItemString(0, "sarze_nalez", "");
					if (string.IsNullOrEmpty(sarzeNalez))
					{
						Message.InfoWithContext(VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace, vybrany_ukol, 
							"Na pozici nebylo nalezeno žádná balení.");
					}					
					else
					{
						// Pro identifikátor 'sarzeNalez' dohledat .cislo_subjektu z lcs.wms_ixvaria_baleni_rozpad						
						int sklad = instance.Master.GetItemInt32(0, "sklad");
						
						// Resolves the scanned id to a package record number within the task's
						// warehouse.
						sql = "SELECT DISTINCT cislo_subjektu FROM lcs.wms_ixvaria_baleni_rozpad WHERE sklad = " + Format.ToSql(sklad) + " and id_baleni = " + Format.ToSql(sarzeNalez); 
						Int32Array sarzeBalici;
						// When the id is ambiguous within the warehouse, the search is narrowed to
						// the contracts assigned to the single WMS zone of the checked position
						// (relations 23690 and 24293).
						if (SqlSelect.GetInt32Array(sql, out sarzeBalici) > 1)
						{
							// byl nalezen víc jak jeden záznam s identifikátorem v rámci skladu, 
							// rozsah dohledávání v rámci skladu zúžit na zakázky přiřazené v rámci WMS zóny
							Int32Array wmsZony;
							SqlSelect.GetRecordsForRelation(23690, odkud, RelationSide.Role2, out wmsZony);
							if (wmsZony.Count != 1)
								Message.ErrorWithContext(VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace, vybrany_ukol, 
									"Pozice nemá přiřazenu právě 1 (ale %0) WMS zónu.", wmsZony.Count);
							Int32Array zakazky;
							SqlSelect.GetRecordsForRelation(24293, wmsZony[0], RelationSide.Role1, out zakazky);
							if (zakazky.Count == 0)
								Message.InfoWithContext(VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace, vybrany_ukol, 
									"WMS zóna (%0) nemá přiřazenu žádnou zakázku.", 
									SqlSelect.GetReference(wmsZony[0]));
							sql = sql + "and zakazka in (" + Format.ToSql(zakazky) + ")";
							SqlSelect.GetInt32Array(sql, out sarzeBalici);
							if (sarzeBalici.Count != 1)
								Message.ErrorWithContext(VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace, vybrany_ukol, 
									"Nepodařilo se dohledat právě jedno (ale %0) balení s identifikátorem '%1' k zakázce '%2'.", 
									sarzeBalici.Count.ToString(), sarzeNalez, zakazky.ToString(","));
						}
						if (sarzeBalici.Count != 1)
							Message.ErrorWithContext(VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace, vybrany_ukol, 
								"Nepodařilo se dohledat právě jedno (ale %0) balení s identifikátorem '%1'.", 
								sarzeBalici.Count.ToString(), sarzeNalez);
						// The resolved package replaces baleni, and it is stored on the task
						// further below.
						baleni = sarzeBalici[0];

						// Each stock breakdown row of the package becomes one entry of the
						// findings document.
						sql = "SELECT pocet_stav, zdroj, zakazka, sarze, uz_id1, jakost, uz_id2, varianta_zbozi FROM lcs.wms_ixvaria_baleni_rozpad WHERE cislo_subjektu = " + Format.ToSql(baleni);
						Datastore dsIxvariaData = SqlSelect.RetrieveDatastore(sql);
						if (dsIxvariaData.RowCount() == 0)
						{
							Message.Error("Tudy cesta nevede.");
						}
						
						// vyhledat doklad inventury
						Int32Array invs;
						// Exactly one inventory document must be linked to the task through
						// relation 24557.
						if (instance.MasterRelations.GetRelations(24557, RelationSide.Role1, out invs) != 1)
							Message.ErrorWithContext(VnaUkolInst.CisloTridy, VnaUkolInst.CisloPoradace, vybrany_ukol, 
								"VNA úkol nemá navázán právě jeden (ale %0) doklad inventury.", invs.Count);
						int inv = invs[0];
						
						// A missing round defaults to 1.
						int kolo_inventury = instance.Master.GetItemInt32(0, "kolo_inventury", 1);

						// Looks up the newest findings header for the same inventory and round
						// that is already linked, through relation 24558, to a task of this cart.
						sql =
							"select max(inh.cislo_subjektu) from lcs.inventurni_nalezy_hlavicka inh \r\n" +
							"join lcs.vztahysubjektu vs on vs.cislo_vztahu = 24558 and vs.cislo_vztaz_subjektu = inh.cislo_subjektu\r\n" +
							"join lcs.vna_ukol_22 ukol on ukol.cislo_nonsubjektu = vs.cislo_subjektu\r\n" +
							"where inh.inventura = " + Format.ToSql(inv) + "\r\n" +
							"and inh.kolo_inventury = " + Format.ToSql(kolo_inventury) + "\r\n" +
							"and ukol.vna_vozik = " + Format.ToSql(vnaVozik);
						int ink_invnalez = SqlSelect.GetInt32(sql);

						using (INrsInstance instance_ink_invnalez = NrsInstance.GetInstance(1351, Noris.Repo.Classes.GetClassFirstFolder(1351)))
						{
							// An existing header is reused and extended; otherwise a new header is
							// created for the inventory and round.
							if (ink_invnalez > 0)
							{
								instance_ink_invnalez.Retrieve(ink_invnalez);
							}
							else
							{
								instance_ink_invnalez.Reset();
								instance_ink_invnalez.DataContainer.SetRelation(instance_ink_invnalez.Master, 0, "inventura", inv);
								instance_ink_invnalez.DataContainer.SetItem(instance_ink_invnalez.Master, 0, "kolo_inventury", kolo_inventury);
							}
							
							// Each row adds one entry carrying the checked position as umisteni
							// and links it to the task through relation 24556.
							for (int i = 0; i < dsIxvariaData.RowCount(); i++)
							{
								int index = instance_ink_invnalez.NewEntry();
								instance_ink_invnalez.DataContainer.SetRelation(instance_ink_invnalez.Entries, index, "zdroj", dsIxvariaData.GetItemInt32(i, "zdroj"));
								instance_ink_invnalez.DataContainer.SetItem(instance_ink_invnalez.Entries, index, "mnozstvi_nalezeno", dsIxvariaData.GetItemDecimal(i, "pocet_stav", 0.0m));
								instance_ink_invnalez.Entries.SetItem(index, "umisteni", odkud);
								instance_ink_invnalez.Entries.SetItem(index, "sarze", dsIxvariaData.GetItem<int?>(i, "sarze"));
								instance_ink_invnalez.Entries.SetItem(index, "jakost", dsIxvariaData.GetItem<int?>(i, "jakost"));
								instance_ink_invnalez.Entries.SetItem(index, "zakazka", dsIxvariaData.GetItem<int?>(i, "zakazka"));
								instance_ink_invnalez.Entries.SetItem(index, "varianta_zbozi", dsIxvariaData.GetItem<int?>(i, "varianta_zbozi"));
								instance_ink_invnalez.Entries.SetItem(index, "uz_id1", dsIxvariaData.GetItem<int?>(i, "uz_id1"));
								instance_ink_invnalez.Entries.SetItem(index, "uz_id2", dsIxvariaData.GetItemString(i, "uz_id2"));
								instance_ink_invnalez.EntriesRelations.AddRelation(24556, instance.RecordNumber, index);
							}
							
							instance_ink_invnalez.Update();

							// Linking the header to the task through 24558 is what lets the lookup
							// above find and extend it for the cart's next task in the same round.
							instance.MasterRelations.AddRelation(24558, instance_ink_invnalez.RecordNumber, RelationSide.Role1);
						}
					}

					// Only nonzero ids are written, so an empty scan leaves the task's existing
					// sarze and baleni as they are.
					if (sarze > 0)
						instance.DataContainer.SetRelation(instance.Master, 0, "sarze", sarze);
					if (baleni > 0)
						instance.DataContainer.SetRelation(instance.Master, 0, "baleni", baleni);
					instance.DataContainer.SetItem(instance.Master, 0, "stav_ukolu_vna", "U");
						
					instance.DataContainer.Update();
				}
				break;

				default:
				Message.Error("Nepodporovaný stav úkolu: %0.", stav_ukolu);
				break;
			}
		}
		break;

		// Returns every cart with sparovano = 'N' with its warehouse, sorted by cart reference and
		// then warehouse reference.
		case "get_free_vna_list":
		// zjistit zda existuje nějaký volný vozik
		// vracet RecordNumber a Reference
		// do aplikace pak vracet reference pro  vyhledání vozíku v TridaControlu

		sql =
			"select vna.cislo_subjektu vna, vna.reference_subjektu vna_refer, sklad.reference_subjektu sklad_refer \r\n" +
			"from lcs.vna_vozik vna \r\n" +
			"join lcs.subjekty sklad on vna.sklad = sklad.cislo_subjektu\r\n" +
			"where vna.sparovano = 'N'\r\n" +
			"order by 2, 3";
		Noris.Srv.Datastore vna_freeList = Noris.Srv.SqlSelect.RetrieveDatastore(sql);
		this.OutputParams = vna_freeList;
		break;

		// Locks the cart row, then sparovano decides the outcome: missing row leaves the marker X
		// and errors, N pairs the cart with new_sid, and A with a different sid errors.
		case "kontrola_sparovani":
		// odeslat v rámci zprávy sid z mobilního zařízení
		// pokud je zde identický <sid>, vracet název vybraného vozíku
		// pokud má vozík nenastaven sid, přiřadit <sid>, ale vozík vybraný vozík zobrazit zpět, aby jej uživatel mohl potvrdit
		// pokud má vozík nastaven stejný sid, jako <sid>, znamená toto, že došlo k aktualizaci aplikace ve vozíku a vybraný vozík zobrazit zpět, aby jej uživatel mohl potvrdit

		string new_sid = InputParams.GetItemString(0, "new_sid");
		string sid = "";
		string sparovano = "X";
		sql = 
			"select sparovano, sid from lcs.vna_vozik with (updlock, rowlock) where cislo_subjektu = " + Format.ToSql(vna);
		System.Data.DataRow currData = SqlSelect.RetrieveDataRow(sql);
		if (currData != null)
		{
			sparovano = currData["sparovano"].ToString();
			sid = currData["sid"].ToString();

			// After pairing, the local sparovano still holds N, so control reaches the final else
			// and the cart data is returned.
			if (sparovano == "N")
			{
				// zařízení lze v rámci VNA spárovat, uložit sid a přejít na odpovídující stránku pro zpracování
				sql = 
					"update lcs.vna_vozik set sparovano = 'A', sid = " + Format.ToSql(new_sid) + " where cislo_subjektu = " + Format.ToSql(vna);
				Noris.Srv.SqlSelect.ExecuteNonQuery(sql);
			}						
		}
		// Reaching the else branch means the cart was just paired, is paired with the same sid, or
		// has a sparovano value other than N or A.
		if (sparovano == "X")
		{
			Message.Error("Vozík se nepodařilo dohledat v Heliosu. Proveďte nové spárování.");
		}
		else if (sparovano == "A" && sid != new_sid)
		{
			// zařízení bylo ve VNA v minulosti spárováno, ale došlo k problému
			Message.ErrorWithContext(0, 0, vna,
				"Vozik '%0' má v Heliosu chybnou synchronizaci. Proveďte nové spárování.", SqlSelect.GetReference(vna));
		}
		else
		{
			// vrátit aktuální informace o vozíku pro použití v aplikaci
			sql = 
				"select vna.cislo_subjektu vna, vna.reference_subjektu vna_refer, sklad.reference_subjektu sklad_refer \r\n" +
				"from lcs.vna_vozik vna \r\n" +
				"join lcs.subjekty sklad on vna.sklad = sklad.cislo_subjektu\r\n" +
				"where vna.cislo_subjektu = " + Format.ToSql(vna) +
				"\r\norder by 2, 3";
			Noris.Srv.Datastore vna_currList = Noris.Srv.SqlSelect.RetrieveDatastore(sql);
			this.OutputParams = vna_currList;
		}
		break;

		// Resolves the reported position reference within the cart's warehouse and stores it as
		// the cart's current position with a timestamp and prihlasen = 'A'; a reference not found,
		// or vna of 0, changes nothing and reports no error.
		case "zmena_aktualni_pozice":
		string aktualniPozice = InputParams.GetItemString(0, "aktualni_pozice");
		if (vna > 0)
		{
			int sklad = SqlSelect.GetAttributeInt32(VnaVozikInst.CisloTridy, vna, "sklad", 0);
			int poziceRef = _NajdiPozici(sklad, aktualniPozice);
			if (poziceRef > 0)
			{
				sql = "update lcs.vna_vozik set aktualni_pozice = " + Format.ToSql(poziceRef)
					+ ", datum_aktualizace = getdate(), prihlasen = 'A' where cislo_subjektu = " + Format.ToSql(vna);
				Noris.Srv.SqlSelect.ExecuteNonQuery(sql);
			}
		}
		break;
		
		// Clears the current position and timestamp and sets prihlasen = 'N'; with vna 0 nothing
		// happens.
		case "odhlaseni_voziku":
		if (vna > 0)
		{
			sql = "update lcs.vna_vozik set aktualni_pozice = null, datum_aktualizace = null, prihlasen = 'N' where cislo_subjektu = " + Format.ToSql(vna);
			Noris.Srv.SqlSelect.ExecuteNonQuery(sql);
		}
		break;

		// Any other command key is reported as unsupported.
		default:
		Message.Error("Nepodporovaný příkaz '%0'.", cmd);
		break;
	}

	// Reached only when no branch threw.
	DbTransaction.Current.SetComplete();
}
finally
{
	// Runs on success and on failure.
	DbTransaction.Current.End();
}
}

// vrací: 0 - žádné balení, 1 - právě 1 balení, > 1 víc než 1 balení
int _KontrolaBaleniNaPozici(int baleni, int pozice, out bool shoda)
{
	shoda = false;
	
	// Uses the same query as the cart position check in VnaClientRequest; shoda is true only when
	// exactly one id is present and it equals the requested one, for example ids [42] with baleni
	// 42 gives 1 and true, while [42, 43] gives 2 and false.
	string sql = 
		"select distinct isnull(r.uz_id1, r.sarze) \r\n" +
		"from lcs.stav_sk_rozpad r\r\n" +
		"where r.pocet_stav > 0 and r.umisteni = " + Format.ToSql(pozice);
	int pocet;
	Int32Array sarze_baleni;
	pocet = SqlSelect.GetInt32Array(sql, out sarze_baleni);
	if (pocet == 1 && sarze_baleni[0] == baleni)
		shoda = true;
		
	return pocet;
}

/// <summary>
/// Moves the stock of one package from odkud to kam by creating an internal transfer document
/// (class 825) in the warehouse's default folder and running its realizace_dokladu program; returns
/// the new document's record number, or 0 when the positions are equal.
/// </summary>
public static int PresunBaleni(int sarze, int baleni, int odkud, int kam)
{	
	int invoice = 0;
	
	if (odkud != kam)
	{
		string sql;
		// A nonzero baleni selects stock rows by uz_id1, otherwise by sarze; only rows with
		// positive stock at odkud are taken.
		if (baleni > 0)
			sql =	"select cislo_nonsubjektu, pocet_stav, zdroj, sklad\r\n" +
					"from lcs.stav_sk_rozpad where uz_id1 = " + Format.ToSql(baleni) + " and umisteni = " + Format.ToSql(odkud) +" and pocet_stav > 0";
		else
			sql =	"select cislo_nonsubjektu, pocet_stav, zdroj, sklad\r\n" +
					"from lcs.stav_sk_rozpad where sarze = " + Format.ToSql(sarze) + " and umisteni = " + Format.ToSql(odkud) +" and pocet_stav > 0";
		Datastore data = SqlSelect.RetrieveDatastore(sql);
		if (data.RowCount() == 0)
			Message.Error("Nepodařilo se dohledat rozpad balení na pozici '%0'.", SqlSelect.GetReference(odkud));

		// The warehouse comes from the first stock row and is used for the folder and the document
		// header.
		int sklad = data.GetItemInt32(0, "sklad");
		int porVnitro = WmsGlobals.GetVychoziPoradacVnitroskladovychPrevodu(sklad);
		using (INrsInstance instance = NrsInstance.GetInstance(825, porVnitro))
		{
			instance.Reset();

			instance.DataContainer.SetRelation(instance.Master, 0, "sklad", sklad);
				
			// Each stock row fills two entries: the source side at index and the target side at
			// index + 1, which differs only by umisteni set to kam.
			for (int i = 0; i < data.RowCount(); i++)
			{
				LCS.Warehouse.StavSkRozpadSrv.Rozpad r = new LCS.Warehouse.StavSkRozpadSrv.Rozpad(data.GetItemInt32(i, "cislo_nonsubjektu"));
				decimal mnozstvi = data.GetItemDecimal(i, "pocet_stav");
				int idZdroj = data.GetItemInt32(i, "zdroj");

				int index = instance.NewEntry();
				instance.DataContainer.SetRelation(instance.Entries, index, "zdroj", idZdroj);
				r.NaplnDoPolozky(instance, index);
				r.NaplnDoPolozky(instance, index + 1);
				// The entry's unit is taken from the merna_jednotka attribute of the stock source.
				int mj_special = SqlSelect.GetAttributeInt32(343, idZdroj, "merna_jednotka");
				instance.DataContainer.SetRelation(instance.Entries, index, "mj_special", mj_special);
				instance.DataContainer.SetItem(instance.Entries, index, "pocet", mnozstvi);
				instance.DataContainer.SetRelation(instance.Entries, index, "umisteni", instance.Entries.GetItem<int?>(index, "umisteni"));

				instance.DataContainer.SetRelation(instance.Entries, index + 1, "umisteni", kam);
			}

			// The document must be saved before realization so that it has a RecordNumber to
			// initialize the program with.
			instance.Update();

			using (Noris.Srv.INrsCowley cowley = Noris.Srv.NrsCowley.GetCowley(
				825,
				"realizace_dokladu",
				porVnitro,
				false))
			{
				cowley.Initialize(instance.RecordNumber, null);
				cowley.Run();
			}

			invoice = instance.RecordNumber;
		}
	}

	return invoice;
}

/// <summary>
/// Finds a location record by warehouse and reference; the caller treats a result that is not
/// positive as not found.
/// </summary>
int _NajdiPozici(int sklad, string reference)
{
	string sql =
		"select cislo_subjektu from lcs.misto where sklad = " + Format.ToSql(sklad) +
		" and reference_subjektu = " + Format.ToSql(reference);
	int ret = SqlSelect.GetInt32(sql);

	return ret;
}

/// <summary>
/// Validates the call context and loads InputParams: at most one record, gate data present with at
/// least one datastore, every datastore named InputParams, and exactly one row; returns that record
/// number, or 0 when none was given.
/// </summary>
int _NactiParametry()
{
	int errRow = 0;

	// Kontrola, zda je NRSE spuštěna nejvýše s jedním záznamem
	if (this.RecordNumbers.Count > 1)
		Message.Error("Funkci %0 je možné spouštět nejvýše pro jeden záznam.");
	else if (this.RecordNumbers.Count == 1)
		errRow = this.RecordNumbers[0];

	// ServiceGateInputUserData - data přenesená přes serviceGate a přenesena do Cowley
	if (this.ServiceGateInputUserData == null)
		Message.Error("GatWMS023263");

	List<Noris.Srv.Datastore> listOfDatastores;

	listOfDatastores = this.ServiceGateInputUserData.GetDatastores();
	if (listOfDatastores.Count == 0)
		Message.Error("GatWMS023264");
	// Any datastore with another name is an error; if several are named InputParams, the last one
	// assigned wins.
	foreach (Noris.Srv.Datastore loaded in listOfDatastores)
	{
		string dsName = loaded.TableName;
		switch (dsName)
		{
			case "InputParams":
			this.InputParams = loaded;
			break;
			default:
			Message.Error("GatWMS023265");
			break;
		}
	}
	if (InputParams == null)
		Message.Error("GatWMS023266");
	// Exactly one row is required because every command reads its parameters from row 0.
	if (InputParams.RowCount() != 1)
		Message.Error("GatWMS023267");

	return errRow;
}

    }
}

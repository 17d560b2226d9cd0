/*
 * Implements three warehouse actions on selected records: assigning WMS tasks to an operator,
 * moving stock off a storage position with an internal transfer document, and handling a reversal
 * document, either by issuing a follow-up document to another warehouse or by moving its stock
 * back to a default position. Each action wraps its work in DbTransaction.Current, calling Begin,
 * then SetComplete only on success, and End in finally. An NrsException is rethrown only when that
 * transaction is nested. The Init and CheckParams overrides validate the record count and dialog
 * parameters before an action runs. Transfer documents are filled row by row, saved with Update,
 * and then handed to a second NrsCowley obtained from GetCowley for execution.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Noris.Clients;
using Noris.LCS.Warehouse;
using static Noris.Repo.Classes;
using Noris.Srv;
using Noris.UI.DataForm;

namespace Noris.Cyvelin.WMS
{
	#region Assembled Code
	/// <summary>
	/// Převzetí úkolu špičkou nebo zámkem
	/// </summary>
	internal class PrevzetiUkoluCwl : NrsCowley
	{
		/// <summary>
        /// Předání úkolu operátorovi
        /// </summary>
        public void PrevzetiUkolu()
        {
            // Operator taken from the dialog parameters. A value of 0 means none was chosen;
            // CheckParams asks the client to confirm that case, and below it either keeps a locked
            // task's operator or clears the relation.
            int OperatorID = this.Params.GetItemInt32(0, "operator", 0);

            // Each selected task runs in its own transaction. Outside a nested transaction, a
            // failure on one record does not end the loop.
            foreach (int RecordNumber in this.RecordNumbers)
            {
                try
                {
                    // Begin is balanced by End in finally. SetComplete is reached only when every
                    // step for this record succeeds.
                    Noris.Srv.DbTransaction.Current.Begin();
                    string sql;

                    // Kontrola, zda se jedná o hlavní úkol
                    sql =
@"select vs.cislo_vztaz_subjektu 
from lcs.wms_ukol_22 u with (UPDLOCK) 
left outer join lcs.vztahysubjektu vs on vs.cislo_vztahu = 23285 and vs.cislo_subjektu = u.cislo_nonsubjektu
where u.cislo_nonsubjektu =" + Format.ToSql(RecordNumber);
                    // The UPDLOCK hint locks the task row for the rest of the transaction. A
                    // positive number from the left-joined relation means the task has a related
                    // subject, and that case is reported with GatWMS022347 together with that
                    // number.
                    int cisloVztSub = Noris.Srv.SqlSelect.GetInt32(sql);
                    if (cisloVztSub > 0) Message.ErrorWithContext(WmsUkolInst.CisloTridy, 0, RecordNumber,
                        "GatWMS022347", cisloVztSub);
                    using (WmsUkolInst ukol = (WmsUkolInst)WmsUkolInst.GetInstance(
                        WmsUkolInst.CisloTridy, WmsUkolInst.CisloPoradace))
                    {
                        ukol.Retrieve(RecordNumber);
                        int VychoziOperatorID = ukol.Master.GetItemInt32(0, "operator", 0);
                        // Reassignment is refused only when the requested and current operators
                        // are both set and differ. Example: current 5 with requested 7 gives
                        // GatWMS022349 naming operator 5, while requested 5, or current 0, passes.
                        if (OperatorID > 0 && VychoziOperatorID > 0 && VychoziOperatorID != OperatorID)
                            Message.ErrorWithContext(ukol.ClassNumber, ukol.FolderNumber, ukol.RecordNumber,
                                "GatWMS022349", Noris.Srv.SqlSelect.GetName(VychoziOperatorID));
                        // With no operator requested and the task locked (zamek "A"), only an info
                        // message is shown and the operator is left unchanged. Otherwise the
                        // relation is overwritten, which with OperatorID 0 sets it to 0.
                        if (OperatorID == 0 && ukol.Master.GetItemString(0, "zamek", "N") == "A")
                        {
                            Message.InfoWithContext(ukol.ClassNumber, ukol.FolderNumber, ukol.RecordNumber,
                                "GatWMS022348", Noris.Srv.SqlSelect.GetName(VychoziOperatorID));
                        }
                        else
                        {
                            ukol.DataContainer.SetRelation(ukol.Master, 0, "operator", OperatorID);
                        }
                        // Fills an empty sklad and priorita from the source document. Update runs
                        // only if this step or the operator change altered the record.
                        ukol.NaplnDlePodkladu();
                        if (ukol.HasChanges) ukol.Update();
                    }

                    // Výstupní Datastore
                    sql =
            "select u.cislo_nonsubjektu, u.wms_funkce, isnull(u.podklad, 0) podklad, u.sklad, sklad.reference_subjektu sklad_refer" +
            "\r\nfrom lcs.wms_ukol_22 u " +
            "\r\nleft outer join lcs.subjekty sklad on sklad.cislo_subjektu = u.sklad" +
            "\r\nwhere u.cislo_nonsubjektu = " + Noris.Srv.Format.ToSql(RecordNumber);
                    // Read after the update, so the output row carries the saved values plus the
                    // warehouse reference from the joined subject.
                    Datastore result = Noris.Srv.SqlSelect.CreateDatastore(sql);
                    result.Retrieve();

                    // The first record turns this datastore into OutputParams. Later records
                    // append their row 0, so the output has one row per task, in loop order.
                    if (this.OutputParams != null) this.OutputParams.ImportRow(result.Rows[0]);
                    else this.OutputParams = result;

                    Noris.Srv.DbTransaction.Current.SetComplete();
                }
                catch (Noris.Srv.NrsException)
                {
                    // Outside a nested transaction the exception ends only this record's work and
                    // the loop goes on. Inside one it is rethrown so the caller's transaction sees
                    // the failure.
                    if (Noris.Srv.DbTransaction.Current.IsNested)
                    {
                        throw;
                    }
                }
                finally
                {
                    // End runs on every path, so the Begin above is always balanced, even when
                    // SetComplete was skipped.
                    Noris.Srv.DbTransaction.Current.End();
                }
            }
            return;
        }

		//=========================================================================
		//
		/// <summary>
		/// Kontrola parametrů v dialogu
		/// </summary>
		/// <remarks>Volá se po odpovědi klienta na zadání parametrů</remarks>
		/// <param name="e">informace o testu</param>
		protected override void CheckParams(CheckParamsEventArgs e)
		{
			// operátor není vyplněn -> potvrdit
			if (this.Params.GetItemInt32(0, "operator", 0) == 0
					&& this.IsClient)
			{
				// The question is asked only in client mode. Answer code 1 stops the process; any
				// other answer lets PrevzetiUkolu run with operator 0.
				int actionCode = Noris.Srv.ModalWindows.YesNo(0, Message.GetMessage("GatWMS022346"));
				if (actionCode == 1) Message.StopProcess();
			}
		}
	}
	/// <summary>
	/// WMS Úkol - Instance
	/// </summary>
	internal class WmsUkolInst : Noris.Srv.NrsInstance
	{
		/// <summary>
		/// Class and folder numbers passed to GetInstance when PrevzetiUkolu creates a task
		/// instance.
		/// </summary>
		public const int CisloTridy = 22342;
		public const int CisloPoradace = 22287;

		//=========================================================================
		//
		/// <summary>
		/// Handler po změne vztahu
		/// </summary>
		/// <param name="e">Parametry události</param>
		protected override void RelationChangedAfter(RelationChangedEventArgs e)
		{
			// Only the podklad relation is handled; changes to any other relation do nothing here.
			switch (e.RelationData.RelationColumnName)
			{
				case "podklad":
					// Limited to insert mode, so changing the source document on an existing task
					// does not refill its fields from this handler.
					if (e.InsertMode)
					{
						this.NaplnDlePodkladu();
					}
					break;
			}
		}
		#region Public Various
		/// <summary>
		/// Doplní informace z podkladu (skladu, pořadače)
		/// </summary>
		public void NaplnDlePodkladu()
		{
			// Podklad holds a record number of any class. Its class is looked up so that sklad and
			// priorita are read only when that class defines them.
			int cislo = this.Master.GetItemInt32(0, "podklad", 0);
			if (cislo > 0)
			{
				int tridaPodkladu = Noris.Srv.SqlSelect.GetClassNumber(cislo);
				int Sklad = this.Master.GetItemInt32(0, "sklad", 0);
				// Existing values win: sklad is copied only when the task has 0 and the source's
				// class has a sklad relation column with a positive value.
				if (Sklad == 0)
				{
					if (Noris.Repo.Relations.IsRelationColumn(tridaPodkladu, "sklad"))
					{
						int SkladPodkladu = Noris.Srv.SqlSelect.GetAttributeInt32(tridaPodkladu, cislo, "sklad");
						if (SkladPodkladu > 0) this.DataContainer.SetRelation(this.Master, 0, "sklad", SkladPodkladu);
					}
				}
				int Priorita = this.Master.GetItemInt32(0, "priorita", 0);
				// Priorita follows the same rule, except that any nonzero source value is copied.
				// Example: task 0 with source 3 becomes 3, while a task already at 2 stays 2.
				if (Priorita == 0)
				{
					if (Noris.Repo.Attributes.IsMasterAttribute(tridaPodkladu, "priorita"))
					{
						int PrioritaPodkladu = Noris.Srv.SqlSelect.GetAttributeInt32(tridaPodkladu, cislo, "priorita");
						if (PrioritaPodkladu != 0) this.DataContainer.SetItem(this.Master, 0, "priorita", PrioritaPodkladu);
					}
				}
			}
		}
		#endregion
	}
	/// <summary>
	/// Moves all stock on one storage position, optionally together with its parallel positions, to
	/// a target position. One internal transfer document is created and executed per source
	/// position.
	/// </summary>
	internal class PresunPoziceCwl : NrsCowley
	{
		/// <summary>
		/// Kontrola zda je dokl.řádek pro přípravu nebo výstup a je zadaná k vyřízení
		/// </summary>
		/// <param name="e">Informace o inicializaci</param>
		protected override void Init(InitEventArgs e)
		{
			// Outside config mode exactly one record must be selected, because PresunPozice reads
			// only RecordNumbers[0].
			if (this.RecordNumbers.Count != 1 && !this.ConfigMode) Message.Error("GatWMS022008");
		}

		/// <summary>
		/// Kontrola parametrů v dialogu
		/// </summary>
		/// <param name="e">Informace</param>
		protected override void CheckParams(CheckParamsEventArgs e)
		{
			// A target position is required unless implicit placement is chosen, in which case the
			// target is worked out for each source item.
			if (this.Params.GetItemString(0, "implicitni_umisteni", "N") == "N" && this.Params.IsNull(0, "pozice") && !this.ConfigMode)
			{
				Message.Error("GatWMS022033");
			}
		}
		
		/// <summary>
		/// Akce pro změnu skladové pozice pro efektivní řekliplikaci
		/// </summary>
		public void PresunPozice()
		{
			try
			{
				// Everything below, including the executed transfer documents, shares this single
				// transaction.
				Noris.Srv.DbTransaction.Current.Begin();

				// Doklad WMS předaný v uživatelských datech
				int wmsDoklad = 0;
				// The WMS document number comes from the first service-gate datastore when one is
				// given, otherwise from UserData. Without either it stays 0, and later no relation
				// to it is added.
				if (ServiceGateInputUserData != null && ServiceGateInputUserData.GetDatastores().Count > 0)
				{
					if (ServiceGateInputUserData.GetDatastores()[0].Columns.Contains("wms_doklad"))
						wmsDoklad = ServiceGateInputUserData.GetDatastores()[0].GetItemInt32(0, "wms_doklad", 0);
				}
				else if (UserData.ContainsKey("wms_doklad")) wmsDoklad = UserData.GetInt32("wms_doklad", 0);

				//načtení hlavní položky dokladu a skladu
				Int32Array cisloStavSkRozpad = RecordNumbers;
				// Target from the dialog. In implicit or parallel mode it is reassigned for each
				// stock row further down.
				Int32 cisloPozice = Params.GetItemInt32(0, "pozice", 0);
                string ParalelniPozice = Params.GetItemString(0, "zahrnout_paralelni_pozice", "N");
				String sql;

				// Logika pro přesun pozice
				{
					// These checks apply only to an explicit target: source and target must differ
					// and must have the same sklad, both read with RecordNumbersClassNumber.
					if (Params.GetItemString(0, "implicitni_umisteni", "N") == "N")
					{
                        // Nelze přesunout na stejnou pozici
                        if (cisloStavSkRozpad[0] == cisloPozice) Message.Error("GatWMS022375");

						// Zajistit stejný sklad výchozí a cílové pozice
						var sklad1 = Noris.Srv.SqlSelect.GetAttributeInt32(RecordNumbersClassNumber, cisloStavSkRozpad[0], "sklad");
						var sklad2 = Noris.Srv.SqlSelect.GetAttributeInt32(RecordNumbersClassNumber, cisloPozice, "sklad");
						if (sklad1 != sklad2) Message.Error("GatWMS022374");
					}

                    // Je potřeba projít i paralelní pozice ?
                    var PoziceList = new Int32Array(new int[] { cisloStavSkRozpad[0] });
                    // PoziceList starts with only the selected position. With "R" or "S" it is
                    // replaced by every position holding nonzero stock or surplus whose reference
                    // (R) or name (S) equals the selected one's; any other value gives
                    // GatWMS022948.
                    if (ParalelniPozice != "N")
                    {
                        sql = @"SELECT distinct r.umisteni 
FROM lcs.stav_sk_rozpad r
LEFT OUTER JOIN lcs.wms_uda_stav_sk_rozpad_22 ur on ur.cislo_nonsubjektu = r.cislo_nonsubjektu
JOIN lcs.misto m ON m.cislo_subjektu = r.umisteni
WHERE (r.pocet_stav<>0 OR isnull(ur.pocet_navic,0)<>0)
";
                        if (ParalelniPozice == "R") {
                            var reference = SqlSelect.GetReference(cisloStavSkRozpad[0]);
                            sql += " and m.reference_subjektu = " + Format.ToSql(reference);
                        }
                        else if (ParalelniPozice == "S")
                        {
                            var nazev = SqlSelect.GetName(cisloStavSkRozpad[0]);
                            sql += " and m.nazev_subjektu = " + Format.ToSql(nazev);
                        }
                        else Message.Error("GatWMS022948", ParalelniPozice);
                        // The out parameter replaces the list, so the selected position stays in
                        // it only if the query itself returns it.
                        SqlSelect.GetInt32Array(sql, out PoziceList);
                    }

                    // Pro každou pozici, která se přemístí
                    foreach (int pozice in PoziceList)
                    {
                        // Nesmí existovat žádný záznam rozpadu se zamčeným skladovým množstvím
                        sql = @"SELECT count(*) FROM lcs.stav_sk_rozpad r
JOIN lcs.wms_uda_stav_sk_rozpad_22 ur on ur.cislo_nonsubjektu = r.cislo_nonsubjektu
WHERE r.umisteni = " + Noris.Srv.Format.ToSql(pozice) + @"
GROUP BY r.umisteni
HAVING (sum(r.pocet_stav) > 0 OR isnull(sum(ur.pocet_navic),0) > 0) and isnull(sum(ur.pocet_zamceno),0) > 0
";
                        // HAVING yields a row only when the position has positive stock or surplus
                        // and a positive locked quantity. Such a row blocks the move with
                        // GatWMS022373.
                        if (Noris.Srv.SqlSelect.GetInt32(sql) > 0) Message.ErrorWithContext(414/*Pozice*/, 0, pozice, "GatWMS022373");

                        // Načtení stavu pozice
                        sql = @"SELECT r.cislo_nonsubjektu, r.zdroj, r.pocet_stav, ur.pocet_navic FROM lcs.stav_sk_rozpad r
LEFT OUTER JOIN lcs.wms_uda_stav_sk_rozpad_22 ur on ur.cislo_nonsubjektu = r.cislo_nonsubjektu
WHERE r.umisteni = " + Format.ToSql(pozice) + @"
AND (r.pocet_stav<>0 OR isnull(ur.pocet_navic,0)<>0)";
                        var NaPozici = Noris.Srv.SqlSelect.CreateDatastore(sql);
                        // A position without any nonzero row is an error, so every listed position
                        // must have something to move.
                        if (NaPozici.Retrieve() == 0) Message.ErrorWithContext(414/*Pozice*/, 0, pozice, "GatWMS022372");

                        // Výpočet indexu pořadače
                        int PoziceSklad = Noris.Srv.SqlSelect.GetAttributeInt32(RecordNumbersClassNumber, pozice, "sklad");
                        // The folder is chosen per position from its own warehouse, and that
                        // warehouse is also set on the document header below.
                        int Porvyd = WmsGlobals.GetVychoziPoradacVnitroskladovychPrevodu(PoziceSklad);

                        // Založení TRZ vnitroskladového přesunu
                        using (INrsInstance vp = NrsInstance.GetInstance(825, Porvyd))
                        {
                            // Reset starts an empty document before the header and entries are
                            // filled.
                            vp.Reset();
                            vp.DataContainer.SetRelation(vp.Master, 0, "sklad", PoziceSklad);

                            // For each row the target is resolved in order: implicit placement for
                            // the source item; for parallel mode, the position in the same
                            // warehouse whose reference or name matches the dialog's position;
                            // otherwise the dialog's position itself.
                            for (int i = 0; i < NaPozici.RowCount(); i++)
                            {
                                int cisloZdroje = NaPozici.GetItemInt32(i, "zdroj");
                                Decimal Mnostvi = NaPozici.GetItemDecimal(i, "pocet_stav", decimal.Zero);
                                Decimal Prebytek = NaPozici.GetItemDecimal(i, "pocet_navic", decimal.Zero);

                                // Cílová pozice
                                if (this.Params.GetItemString(0, "implicitni_umisteni", "N") == "A")
                                    cisloPozice = WmsGlobals.GetImplicitniUmisteni(PoziceSklad, cisloZdroje);
                                else if (ParalelniPozice != "N")
                                {
                                    // Searches only positions of the current warehouse, so a
                                    // parallel position is mapped to its counterpart in that same
                                    // warehouse.
                                    sql = @"SELECT distinct m.cislo_subjektu FROM lcs.misto m WHERE m.sklad = " + Format.ToSql(PoziceSklad) + @"
";
                                    Int32Array posList;
                                    if (ParalelniPozice == "R")
                                    {
                                        var reference = SqlSelect.GetReference(this.Params.GetItemInt32(0, "pozice", 0));
                                        sql += " and m.reference_subjektu = " + Format.ToSql(reference);
                                    }
                                    else if (ParalelniPozice == "S")
                                    {
                                        var nazev = SqlSelect.GetName(this.Params.GetItemInt32(0, "pozice", 0));
                                        sql += " and m.nazev_subjektu = " + Format.ToSql(nazev);
                                    }
                                    else Message.Error("GatWMS022948", ParalelniPozice);
                                    
                                    // Musí se jednat právě o jednu pozici
                                    if (1 != SqlSelect.GetInt32Array(sql, out posList)) 
                                        Message.ErrorWithContext(0, 0, PoziceSklad, "GatWMS022949", pozice);
                                    cisloPozice = posList[0];
                                }

                                // A row whose resolved target equals its own position is skipped,
                                // so nothing is moved onto itself.
                                if (pozice != cisloPozice)
                                {
                                    // Only positive stock creates an entry. Rows carrying only
                                    // surplus go to the surplus branch below.
                                    if (Mnostvi > 0)
                                    {
                                        // Nová položka přesunu
                                        int itemPohybuSkladu = vp.NewEntry();
                                        vp.DataContainer.SetRelation(vp.Entries, itemPohybuSkladu, "zdroj", cisloZdroje);

                                        // Rozpad do původní pozice
                                        StavSkRozpadSrv.Rozpad rozpadOrigin = new StavSkRozpadSrv.Rozpad(NaPozici.GetItemInt32(i, "cislo_nonsubjektu"));
                                        // Both row n and row n+1 are filled from the origin
                                        // rozpad. The quantity and unit go on n, and the target
                                        // umisteni goes on n+1.
                                        rozpadOrigin.NaplnDoPolozky(vp, itemPohybuSkladu);
                                        rozpadOrigin.NaplnDoPolozky(vp, itemPohybuSkladu + 1);

                                        // Načíst měrnou jednotku z třídy materiály
                                        int mj_special = Noris.Srv.SqlSelect.GetAttributeInt32(343, cisloZdroje, "merna_jednotka", AttributeTypes.Master);
                                        vp.DataContainer.SetRelation(vp.Entries, itemPohybuSkladu, "mj_special", mj_special);
                                        vp.DataContainer.SetItem(vp.Entries, itemPohybuSkladu, "pocet", Mnostvi);
                                        vp.DataContainer.SetRelation(vp.Entries, itemPohybuSkladu + 1, "umisteni", cisloPozice);
                                    }
                                    
                                    // Přebytek na pozici vč. rozpadu
                                    if (Params.GetItemString(0, "vcetne_mnozstvi_navic", "N") == "A" && Prebytek > 0)
                                    {
                                        // Surplus moves only when vcetne_mnozstvi_navic is "A".
                                        // The origin rozpad's surplus is first set to zero, then
                                        // Prebytek is recorded again with a rozpad whose Umisteni
                                        // is the target and linked to wmsDoklad.
                                        int stavskrozpadNavic = NaPozici.GetItemInt32(i, "cislo_nonsubjektu");
                                        StavSkRozpadSrv.Rozpad rozpadms = new StavSkRozpadSrv.Rozpad(stavskrozpadNavic);
                                        rozpadms.Umisteni = cisloPozice;
                                        WmsPolozkaInst.SetPrebytekNaRozpadu(stavskrozpadNavic, decimal.Zero);
                                        WmsPolozkaInst.Prebytek(PoziceSklad, cisloZdroje, 0, wmsDoklad, Prebytek, rozpadms);
                                    }
                                }
                            }

                            // The WMS document is linked only when a positive number was found at
                            // the start.
                            if (wmsDoklad > 0)
                                vp.MasterRelations.AddRelation(22730, wmsDoklad, RelationSide.Right);

                            // Zápis VP, pokud má položky
                            if (vp.Entries.RowCount() > 0)
                            {
                                // Update must precede execution because the executor is
                                // initialised with the saved record number. The executed document
                                // is then added to ResultSet.
                                vp.Update();
                                // Zavolat provedení vnitroskladového přesunu
                                using (INrsCowley prov = GetCowley(825, "realizace_dokladu", Porvyd))
                                {
                                    prov.Initialize(vp.RecordNumber, this);
                                    prov.Run();
                                }
                                ResultSet.Add(vp.RecordNumber);
                            }
                        }
                    }
                }

				// commit
				Noris.Srv.DbTransaction.Current.SetComplete();
			}
			catch (Noris.Srv.NrsException)
			{
				if (Noris.Srv.DbTransaction.Current.IsNested)
				{
					throw;
				}
			}
			finally
			{
				Noris.Srv.DbTransaction.Current.End();
			}
		}
    }

	/// <summary>
	/// Actions on a single reversal document, meaning a record whose korekce is not "N". Each
	/// action records a relation back to the reversal, and Init uses those relations to refuse
	/// running a second time.
	/// </summary>
	internal class PresunStornaCwl : NrsCowley
	{
		/// <summary>
		/// Kontrola, zda je dokladový řádek se stornem a nemá závislá data
		/// </summary>
		/// <param name="e">Informace</param>
		protected override void Init(InitEventArgs e)
		{
            if (!this.ConfigMode)
            {
		        // Even with the single-record rule, the checks below use only RecordNumbers[0].
		        if (this.RecordNumbers.Count != 1) Message.Error("GatWMS022008");
			    int cisloStornaCP = RecordNumbers[0];
	            int ClassNumber = SqlSelect.GetClassNumber(cisloStornaCP);
		        int FolderNumber = SqlSelect.GetFolderNumber(cisloStornaCP);
                Int32Array TRZ_SkPrevod;

                // Musí se jednat o stornování
			    if (SqlSelect.GetAttributeString(ClassNumber, cisloStornaCP, "korekce", false, "N") == "N")
				    Message.ErrorWithContext(ClassNumber, FolderNumber, cisloStornaCP, "GatWMS022269");

                // Nemůže existovat přesun storna na výchozí pozici
                SqlSelect.GetRecordsForRelation(101283, cisloStornaCP, RelationSide.Right, out TRZ_SkPrevod);
                // Relation 101283 is the one PresunStornaNaVychoziPozici adds, so an earlier move
                // back blocks both actions.
                if (TRZ_SkPrevod.Count > 0)
                    Message.ErrorWithContext(ClassNumber, FolderNumber, cisloStornaCP, "GatWMS022271");

                // Nemůže existovat doklad stornovaného pohybu
			    SqlSelect.GetRecordsForRelation(23260, cisloStornaCP, RelationSide.Right, out TRZ_SkPrevod);
			    // Relation 23260 is the one PresunStornaNaJinySklad adds. A document already
			    // linked this way blocks both actions.
			    if (TRZ_SkPrevod.Count > 0) Message.ErrorWithContext(ClassNumber, FolderNumber, cisloStornaCP, "GatWMS022272");
            }
		}
		
		/// <summary>
		/// Kontrola parametrů v dialogu
		/// </summary>
		/// <param name="e">Informace</param>
		protected override void CheckParams(CheckParamsEventArgs e)
		{
            if (!this.ConfigMode)
			{
				// Only PresunStornaNaVychoziPozici requires implicitni_umisteni; the empty default
				// also catches a missing value.
				switch (Action)
				{
                    case "PresunStornaNaVychoziPozici":
                        // Zde je povinné zadat implicitní umístění
                        if (String.IsNullOrEmpty(this.Params.GetItemString(0, "implicitni_umisteni", ""))) Message.Error("GatWMS022268");
                        break;
				}
            }
		}

		/// <summary>
		///  Naplnění nebo vymazání parametrů v datové tabulce
		/// </summary>
		/// <param name="e">Událost s parametry</param>
		protected override void SetParams(SetParamsEventArgs e)
		{
            if (!this.ConfigMode)
			{
				switch (Action)
				{
					case "PresunStornaNaVychoziPozici":
						// When implicit parameters are available, marking ParamsOK lets the action
						// run without asking the user.
						if (HasImplicitParams) ParamsOK = true;
						break;
				}
			}
		}

		/// <summary>
		///  Naplnění seznamů v kombo boxech
		/// </summary>
		/// <param name="dataForm">Datový formulář</param>
		/// <param name="e">Události s parametry</param>
		protected override void FormCodeTable(object dataForm, CodeTableEventArgs e)
		{
			if (e.ActualItem == "implicitni_umisteni")
			{
				// In PresunStornaNaVychoziPozici, "S" picks the warehouse's default position; any
				// other value, including "Z", picks one per item.
				e.CodeTable.AddCodeTableItem("S", "Sklad", true);
				e.CodeTable.AddCodeTableItem("Z", "Zboží", true);
			}
		}

		/// <summary>
		/// Akce pro stornovaný pohyb pro přesun na požadovaný sklad
		/// </summary>
		public void PresunStornaNaJinySklad()
		{
			try
			{
				Noris.Srv.DbTransaction.Current.Begin();

				// Čtení atributů stornovaného dokladu
				int cisloStornaCP = this.RecordNumbers[0];
				int ClassNumber = SqlSelect.GetClassNumber(cisloStornaCP);
				int FolderNumber = SqlSelect.GetFolderNumber(cisloStornaCP);
				// Class and folder are read from the record itself, so the new document is built
				// in the reversal's own class.
				int SkladZ = SqlSelect.GetAttributeInt32(ClassNumber, cisloStornaCP, "sklad");

				// Sklad2: pokud není zadán, vezmi strana3 vazbou 23259
				int SkladC = Params.GetItemInt32(0, "sklad2", 0);
				// The target warehouse comes from parameter sklad2, otherwise from the first
				// record related to the source warehouse via relation 23259. Finding none is an
				// error.
				if (SkladC == 0)
				{
					Int32Array kontakty;
					if (SqlSelect.GetRecordsForRelation(23259, SkladZ, RelationSide.Left, out kontakty) == 0) Message.ErrorWithContext(151, 0, SkladZ, "GatWMS022371", SqlSelect.GetReference(SkladZ));
					SkladC = kontakty[0];
				}

				// Pořadač řádků výdejky storna
				int PorVyd = SqlSelect.GetAttributeInt32(151, SkladZ, "por_vydp");
				// The folder comes from the warehouse's por_vydp. If that is 0, the reversal's own
				// folder is used and a warning is shown.
				if (PorVyd == 0)
				{
					Message.WarningWithContext(151, 0, SkladZ, "GatWMS022370", SqlSelect.GetReference(SkladZ));
					PorVyd = FolderNumber;
				}

				int dokladSP = 0;
				// VDP
				using (INrsInstance vdp = NrsInstance.GetInstance(ClassNumber, PorVyd))
				{
					// A new empty document in the same class is built, while cp is loaded only as
					// the source of its values.
					vdp.Reset();

					using (INrsInstance cp = NrsInstance.GetInstance(ClassNumber))
					{
						cp.Retrieve(cisloStornaCP);

						// Přílepek do pohybu skladu
						if (this.Params.GetItemInt32(0, "druh_sk_pohyb", 0) != 0)
							vdp.DataContainer.SetRelation(vdp.Master, 0, "druh_sk_pohyb", this.Params.GetItemInt32(0, "druh_sk_pohyb", 0));

						// Sklad1 má být to samé co ve storně
						vdp.DataContainer.SetRelation(vdp.Master, 0, "sklad", cp.Master.GetItemInt32(0, "sklad"));

						// Operace: z parametru vzít kód
						if (this.Params.GetItemInt32(0, "organizace", 0) != 0)
							vdp.DataContainer.SetRelation(vdp.Master, 0, "organizace", this.Params.GetItemInt32(0, "organizace", 0));

						// Each optional organisation and branch parameter is copied only when
						// nonzero, so unset parameters leave the document's own values in place.
						if (this.Params.GetItemInt32(0, "expozitura", 0) != 0)
							vdp.DataContainer.SetRelation(vdp.Master, 0, "expozitura", this.Params.GetItemInt32(0, "expozitura", 0));

                        if (this.Params.GetItemInt32(0, "organizace2", 0) != 0)
                            vdp.DataContainer.SetRelation(vdp.Master, 0, "organizace2", this.Params.GetItemInt32(0, "organizace2", 0));

                        if (this.Params.GetItemInt32(0, "expozitura2", 0) != 0)
                            vdp.DataContainer.SetRelation(vdp.Master, 0, "expozitura2", this.Params.GetItemInt32(0, "expozitura2", 0));

                        // Kontakt2 = Sklad2: pokud není v parametru zadán, vzít ze stran3
						vdp.DataContainer.SetRelation(vdp.Master, 0, "sklad2", SkladC);

						// Prln data do podřízených
						for (int i = 0; i < cp.Entries.RowCount(); i++)
						{
							// One entry is created per reversal entry, with the same zdroj, sklad,
							// rozpad and unit.
							int itemvdp = vdp.NewEntry();
							int ZdrojIndex = cp.Entries.GetItemInt32(i, "zdroj");
							vdp.DataContainer.SetRelation(vdp.Entries, itemvdp, "zdroj", ZdrojIndex);									
							//naplnění umístění
							SkladZ = cp.Entries.GetItemInt32(i, "sklad");
							vdp.DataContainer.SetRelation(vdp.Entries, itemvdp, "sklad", SkladZ);
							//naplnění umístění
							WmsGlobals.VlastnostiRozpadu(ZdrojIndex, SkladZ);
							StavSkRozpadSrv.Rozpad rozpad = new StavSkRozpadSrv.Rozpad(cp, i);
							rozpad.NaplnDoPolozky(vdp, itemvdp);
							vdp.DataContainer.SetRelation(vdp.Entries, itemvdp, "jednotka", cp.Entries.GetItemInt32(i, "jednotka"));
							// The sign of pocet_jednotka is flipped: -4 on the reversal becomes 4.
							// A null quantity stays null because nullable arithmetic propagates
							// null.
							vdp.DataContainer.SetItem(vdp.Entries, itemvdp, "pocet_jednotka", -1 * cp.Entries.GetItem<decimal?>(i, "pocet_jednotka"));
						}
					}

					// This link lets Init refuse a repeat run. It is added before Update so it is
					// saved with the document.
					vdp.MasterRelations.AddRelation(23260, cisloStornaCP, RelationSide.Left);
					vdp.Update();
					// The record number is kept because the instance is disposed before the two
					// follow-up steps.
					dokladSP = vdp.RecordNumber;
				}

				// VPD potvrzení
				using (INrsCowley nrsCowley = GetCowley(ClassNumber, "realizuj", PorVyd, true))
				{
					// The WMS flag travels in UserData, and ParamsOK skips the executor's dialog.
					nrsCowley.UserData.Add("WMS", true);
					nrsCowley.Initialize(dokladSP, this);
					nrsCowley.ParamsOK = true;
					nrsCowley.Run();
				}

				using (INrsCowley nrsCowley2 = GetCowley(ClassNumber, "vystav_navaznou_prj", PorVyd, true))
				{
					Int32Array skPolozkyVdpId;
					// The executor for the follow-up document takes the saved document's entry
					// object numbers, not the header, and its ResultSet is passed on.
					SqlSelect.GetInt32Array("select cislo_objektu from lcs.sk_polozka where cislo_subjektu =" + Format.ToSql(dokladSP), out skPolozkyVdpId);
					nrsCowley2.Initialize(skPolozkyVdpId, this);
					nrsCowley2.ParamsOK = true;
					nrsCowley2.Run();
					ResultSet.AddRange(nrsCowley2.ResultSet);
				}
				Noris.Srv.DbTransaction.Current.SetComplete();
			}
			catch (Noris.Srv.NrsException)
			{
				if (Noris.Srv.DbTransaction.Current.IsNested) throw;
			}
			finally
			{
				Noris.Srv.DbTransaction.Current.End();
			}

			return;
		}

		/// <summary>
		/// Akce pro stornovaný pohyb pro přesun na výchozí pozici
		/// </summary>
		public void PresunStornaNaVychoziPozici()
		{
			try
			{
				Noris.Srv.DbTransaction.Current.Begin();
				
				// Načteme výdejku stornované příjemky
				INrsInstance instCP = NrsInstance.GetInstance(this.ClassNumber);
				// The reversal is loaded using this action's own ClassNumber together with
				// RecordNumbers[0].
				instCP.Retrieve(this.RecordNumbers[0]);

				// Pro sklad výdejky nalezneme první dostupný VP pořadač
				int skladStorna = instCP.Master.GetItemInt32(0, "sklad");
				// The transfer goes into the default internal transfer folder of the reversal's
				// warehouse.
				int porvyp = WmsGlobals.GetVychoziPoradacVnitroskladovychPrevodu(skladStorna);

				// Založíme doklad vnitroskladového přesunu
				INrsInstance instVP = NrsInstance.GetInstance(825, porvyp);
				instVP.Reset();

				// Kopírování hlavičky - jen sklad
				instVP.DataContainer.SetRelation(instVP.Master, 0, "sklad", skladStorna);

				// Kopírování položek
				for (int i = 0; i < instCP.Entries.RowCount(); i++)
				{
					int cisloZdroje = instCP.Entries.GetItemInt32(i, "zdroj");
					int sklad = instCP.Entries.GetItemInt32(i, "sklad");
					// Only items whose rozpad properties have SledUmisteni "R" are moved; all
					// other entries are ignored.
					var rozpad = WmsGlobals.VlastnostiRozpadu(cisloZdroje, sklad);

					// Přesouvat pouze pokud je aktivováno sledovat umístění
					if (rozpad.SledUmisteni == "R")
					{
						var stavskrozpad = new Noris.LCS.Warehouse.StavSkRozpadSrv.Rozpad(instCP.RecordNumber, instCP.Entries.GetItemInt32(i, "cislo_objektu", 0));
						// The sign is flipped, so a reversal quantity of -3 moves 3.
						Decimal mnozstvi = -instCP.Entries.GetItemDecimal(i, "pocet", 0);
						int umisteni;

						// Cílové umístění určeno parametrem "Implicitní umístění"
						if (Params.GetItemString(0, "implicitni_umisteni", "S") == "S")	umisteni = WmsGlobals.GetImplicitniUmisteni(sklad);
						else umisteni = WmsGlobals.GetImplicitniUmisteni(sklad, cisloZdroje);
						// An entry is created only when the quantity is nonzero, the origin
						// position is known, and it differs from the chosen default.
						int origin_umisteni = instCP.Entries.GetItemInt32(i, "umisteni", 0);
						if (mnozstvi != 0 && origin_umisteni != 0 && origin_umisteni != umisteni)
						{
							// Nová položka přesunu
							int itemPohybuSkladu = instVP.NewEntry();
							instVP.DataContainer.SetRelation(instVP.Entries, itemPohybuSkladu, "zdroj", cisloZdroje);
							stavskrozpad.NaplnDoPolozky(instVP, itemPohybuSkladu);
							stavskrozpad.NaplnDoPolozky(instVP, itemPohybuSkladu + 1);

							// Načíst měrnou jednotku z třídy materiály
							int mj_special = Noris.Srv.SqlSelect.GetAttributeInt32(343, cisloZdroje, "merna_jednotka", AttributeTypes.Master);
							instVP.DataContainer.SetRelation(instVP.Entries, itemPohybuSkladu, "mj_special", mj_special);

							instVP.DataContainer.SetItem(instVP.Entries, itemPohybuSkladu, "pocet", mnozstvi);
							instVP.DataContainer.SetRelation(instVP.Entries, itemPohybuSkladu + 1, "umisteni", umisteni);
						}
					}
				}

				// With no qualifying entry, nothing is saved and warning GatWMS022270 is shown
				// instead.
				if (instVP.Entries.RowCount() > 0)
				{
					// Uložení VP
					instVP.MasterRelations.AddRelation(101283, instCP.RecordNumber, RelationSide.Left);
					instVP.Update();

					// Zpracování a potvrzení
                    INrsCowley nrsCowley = GetCowley(825, "realizace_dokladu", porvyp);
					nrsCowley.Initialize(instVP.RecordNumber, this);
					nrsCowley.Run();

					// Doklad do výsledku
					ResultSet.Add(instVP.RecordNumber);
				}
				else Message.WarningWithContext(instCP.ClassNumber, instCP.FolderNumber, instCP.RecordNumber, "GatWMS022270");

				// Committed only after the transfer has been both saved and executed.
				Noris.Srv.DbTransaction.Current.SetComplete();
			}
			catch (Noris.Srv.NrsException)
			{
				if (Noris.Srv.DbTransaction.Current.IsNested) throw;
			}
			finally
			{
				Noris.Srv.DbTransaction.Current.End();
			}
		}
    }

	#endregion
}

/*
 * For each selected document item not already linked by relation 22250, this generates a separate
 * document in a configured target folder. The header is copied from the item's source document and
 * the rows come from the breakdown of the item's source. Init resolves the target folder into
 * UserData before anything else runs. prijem_z_vyroby groups the selected items by document, and
 * prijem_z_vyroby_single builds, prices, saves and links each new document, then runs its
 * "realizuj" step when the tracking checks or the extended flag allow it.
 */
using System;
using Noris.Srv;

using System.Data;
using Noris.Cyvelin.VD;
using Noris.Cyvelin.Srv;
using Noris.LCS.Warehouse;
using Globals = Noris.Cyvelin.Srv.Globals;
using Noris.LCS.PrimaryVATDocument;
using Noris.LCS.Base;

namespace Noris.Cyvelin.Montaz
{
    /// <summary>
    /// Příjem z výroby - vygeneruje výdejku
    /// </summary>
    public class PrijemzVyrobyCwl : NrsCowley
    {
    /// <summary>
    /// Resolves the target folder from UserData first, or else from the configuration row with
    /// cislo_poradace -22221. The value is written back to UserData so prijem_z_vyroby_single reads
    /// the same one. If it is still 0, GatMontaz000005 is raised.
    /// </summary>
    protected override void Init(NrsCowley.InitEventArgs e)
    {
      if (this.RecordNumbers.Count == 0)
        Message.Error("GatMontaz000001");

      // Progress is sized by the number of selected items; prijem_z_vyroby_single advances one
      // step per item, skipped ones included.
      this.Progress.Init(0, this.RecordNumbers.Length);

      int target_folder = this.UserData.GetInt32("target_folder", 0);
      if (target_folder == 0)
      {
            target_folder = SqlSelect.GetInt32("select por_prijem_z_vyroby from lcs.montazdemontaz_22_config where cislo_poradace=-22221", 0);
            this.UserData.Set("target_folder", target_folder);
      }
      if (target_folder == 0)
            Message.Error("GatMontaz000005");            
        }
    
        /// <summary>
        /// The selected record numbers are item object numbers, and this groups them by their
        /// document so each document is loaded once. For example, items 10 and 11 of document A and
        /// item 12 of document B give two calls, with A's call handling 10 and 11.
        /// </summary>
        public void prijem_z_vyroby()
        {
            string s = "select distinct cislo_subjektu from lcs.sk_polozka where cislo_objektu in ("+cString.MakeString(this.RecordNumbers, ",")+")";

            Int32Array young = null;

            int source_count = SqlSelect.GetInt32Array(s, ref young);

            for (int i = 0; i < source_count; ++i)
            {
                prijem_z_vyroby_single(young[i]);

            }

        }

        public void prijem_z_vyroby_single(int source)
        {
            // Restricts processing to the selected items of this document; its other items are
            // ignored.
            string s = "select distinct cislo_objektu from lcs.sk_polozka where cislo_subjektu = "+Format.ToSql( source) + " and cislo_objektu in (" +cString.MakeString(this.RecordNumbers, ",") + ")";
            Int32Array ids = null;
            int id_count = SqlSelect.GetInt32Array(s, ref ids);
            // extended changes two things: an already linked item is reported as info instead of a
            // warning, and every saved document is passed to "realizuj", not only those where
            // doIssue is true.
            bool extended = this.UserData.GetBoolean("extended", false);
            int fid = this.UserData.GetInt32("target_folder", 0);
            if (fid == 0)
                Message.Error("GatMontaz000007");
            int cid = Noris.Repo.Folders.GetClassNumber(fid);

            IWhdInst src_inst = (IWhdInst)NrsInstance.GetInstance(this.ClassNumber, this.FolderNumber);
            src_inst.Retrieve(source);

            // The source document must have STAV "1"; otherwise GatMontaz000009 is raised with its
            // context.
            if (src_inst.Master.GetItemString(0, "STAV", "") != "1")
                Message.ErrorWithContext(this.ClassNumber, this.FolderNumber, source, "GatMontaz000009");


            // One target instance serves the whole document, and Reset at the start of each item
            // yields one new document per item.
            IWhdInst new_inst = (IWhdInst)NrsInstance.GetInstance(cid, fid);
            int druh_pohybu = this.UserData.GetInt32("druh_sk_pohyb", 0);


            for (int i = 0; i < id_count; ++i)
            {
                this.Progress.DoProgressRelative(1);
                int id = ids[i];
                // The same search for the item's row runs twice. The first result is turned into
                // CISLO_RADKY for messages, while row keeps the index used to read data.
                int rowid = src_inst.Entries.Find("cislo_objektu = "+id.ToString(), 0, src_inst.Entries.Rows.Count - 1);
                rowid = src_inst.Entries.GetItemInt32(rowid, "CISLO_RADKY", 0);
                int row = src_inst.Entries.Find("cislo_objektu = " + id.ToString(), 0, src_inst.Entries.Rows.Count - 1);
                int zdroj = src_inst.Entries.GetItemInt32(row, "ZDROJ");
                int sklad = src_inst.Entries.GetItemInt32(row, "SKLAD");
                decimal mn = src_inst.Entries.GetItemDecimal(row, "POCET_JEDNOTKA");
                decimal ms = src_inst.Entries.GetItemDecimal(row, "POCET");

                bool has_serial, sarze, vyrobek;
                // With "" as the first argument, a batch-tracked item must have POCET exactly 1; a
                // POCET of 2, for example, raises GatMontaz000017 naming the row.
                Globals.SetSledovanost("", zdroj, sklad, out  has_serial, out sarze, out vyrobek);
                if (sarze && ms != 1)
                    Message.ErrorWithContext(this.ClassNumber, this.FolderNumber, source, "GatMontaz000017", rowid);

                Int32Array rels = null;
                // A relation 22250 on the row is the link this method adds after saving, so its
                // presence means a document already exists. The item is only reported and skipped,
                // and a rerun creates no second document.
                int rel_count = src_inst.EntriesRelations.GetRelations(22250, row, ref rels);
                if (rel_count > 0)
                {
                    if (extended)
                        Message.InfoWithContext(this.ClassNumber, this.FolderNumber, source, "GatMontaz000010", rowid);            
                    else
                        Message.WarningWithContext(this.ClassNumber, this.FolderNumber, source, "GatMontaz000010", rowid);            
                }
                else
                {
                    new_inst.Reset();
                    // The domestic currency setup runs first. The source's KOD_MENY, KURS,
                    // DATUM_KURZU and related values are written after it, so the copied values
                    // are the ones that remain.
                    EuroGlobals.SetDomesticCurrencyCodeAndExchangeRateUnit(new_inst.Master, EuroGlobals.DomesticCurrencyCodeFillingMode.Unchanged);
                    new_inst.DataContainer.SetRelation(new_inst.Master, 0, "ORGANIZACE",src_inst.Master.GetItemInt32(0,"ORGANIZACE",0));           //pro úzké WH
                    new_inst.DataContainer.SetRelation(new_inst.Master, 0, "ORGANIZACE2",src_inst.Master.GetItemInt32(0,"ORGANIZACE2",0));
                    new_inst.DataContainer.SetRelation(new_inst.Master, 0, "EXPOZITURA2", src_inst.Master.GetItemInt32(0, "EXPOZITURA2", 0));
                    new_inst.DataContainer.SetRelation(new_inst.Master, 0, "AKTIVITA", src_inst.Master.GetItemInt32(0,"AKTIVITA",0));
                    new_inst.DataContainer.SetRelation(new_inst.Master, 0, "OBCHODNI_PRIPAD", src_inst.Master.GetItemInt32(0,"OBCHODNI_PRIPAD",0));
                    new_inst.DataContainer.SetRelation(new_inst.Master, 0, "UMISTENI", src_inst.Master.GetItemInt32(0,"UMISTENI",0));
                    new_inst.DataContainer.SetRelation(new_inst.Master, 0, "TYP_CENY", src_inst.Master.GetItemInt32(0,"TYP_CENY",0));
                    new_inst.DataContainer.SetRelation(new_inst.Master, 0, "ZPUS_DOPRAVY", src_inst.Master.GetItemInt32(0,"ZPUS_DOPRAVY",0));
                    new_inst.DataContainer.SetRelation(new_inst.Master, 0, "DRUH_PREPRAVY", src_inst.Master.GetItemInt32(0,"DRUH_PREPRAVY",0));
                    new_inst.DataContainer.SetRelation(new_inst.Master, 0, "DOD_PODM", src_inst.Master.GetItemInt32(0,"DOD_PODM",0));        

                    new_inst.DataContainer.SetItem(new_inst.Master, 0, "MISTO_URCENI", src_inst.Master.GetItemString(0,"MISTO_URCENI"));
                    new_inst.DataContainer.SetItem(new_inst.Master, 0, "TYP_UHRADY", src_inst.Master.GetItemString(0,"TYP_UHRADY"));
                    new_inst.DataContainer.SetItem(new_inst.Master, 0, "SWITCH_MENA", src_inst.Master.GetItemString(0,"SWITCH_MENA"));
                    new_inst.DataContainer.SetItem(new_inst.Master, 0, "KOD_MENY", src_inst.Master.GetItemString(0,"KOD_MENY"));
                    new_inst.DataContainer.SetItem(new_inst.Master, 0, "POZNAMKA", src_inst.Master.GetItemString(0,"POZNAMKA"));
                    new_inst.DataContainer.SetItem(new_inst.Master, 0, "DATUM_KURZU", src_inst.Master.GetItem<DateTime?>(0,"DATUM_KURZU"));
                    new_inst.DataContainer.SetItem(new_inst.Master, 0, "KURS", src_inst.Master.GetItem<decimal?>(0, "KURS"));
                    new_inst.DataContainer.SetItem(new_inst.Master, 0, "JEDNOTKA_KURSU", src_inst.Master.GetItem<int?>(0,"JEDNOTKA_KURSU"));
                    new_inst.DataContainer.SetItem(new_inst.Master, 0, "PREPOCET_EUR", src_inst.Master.GetItem<decimal?>(0,"PREPOCET_EUR"));

                    new_inst.DataContainer.SetItem(new_inst.Master, 0, "ZPUS_DOPR_DOPLNEK", src_inst.Master.GetItemString(0, "ZPUS_DOPR_DOPLNEK"));
                    new_inst.DataContainer.SetItem(new_inst.Master, 0, "DOD_PODM_DOPLNEK", src_inst.Master.GetItemString(0, "DOD_PODM_DOPLNEK"));
                    new_inst.DataContainer.SetItem(new_inst.Master, 0, "INTERNI_DOKLAD", "A");

                    // The movement kind is set only when configured above 0; otherwise the new
                    // document keeps its default.
                    if (druh_pohybu > 0)
                        new_inst.DataContainer.SetRelation(new_inst.Master, 0, "DRUH_SK_POHYB", druh_pohybu);

                    int prize4 = src_inst.Entries.GetItemInt32(row, "JEDNOTKA", 0);
                    int prize5 = src_inst.Entries.GetItemInt32(row, "VARIANTA_ZBOZI", 0);
                    int prize1 = 0;
                    bool proformu = false;

                    // Passes this item's source, POCET_JEDNOTKA, unit and variant with 1 to
                    // RozpadKomponenty together with new_inst. The loop below works on the rows
                    // and the SKLAD that this call leaves in new_inst.
                    DemontazCwl.RozpadKomponenty(new_inst, zdroj, mn, prize4, prize5, 1, ref prize1);
                    
                    int sklad_from = new_inst.Master.GetItemInt32(0, "SKLAD", 0);
                    // Reads "dodavatel" of the warehouse from class 151 and uses it as SKLAD2 only
                    // when it is positive and itself belongs to class 151.
                    int dodavatel = SqlSelect.GetAttributeInt32(151, sklad_from, "dodavatel",false,0);
                    if (dodavatel > 0 && (SqlSelect.GetClassNumber(dodavatel) == 151))
                        new_inst.DataContainer.SetRelation(new_inst.Master, 0, "SKLAD2", dodavatel);
                    
                    int innerSerial = 0;
                    int serialCount = 0;
                    int serialRow = 0;
                    // Every generated row gets PRIZNAK4 set to the source item's object number.
                    // Tracking is classified with "2" against sklad_from: batch rows are counted
                    // and the last one's source and row index are kept, while a non-batch row with
                    // has_serial sets proformu.
                    for (int k = 0; k < new_inst.Entries.RowCount(); k++)
                    {                        
                        new_inst.Entries.SetItem(k, "PRIZNAK4", id);
                        int sourceItem = new_inst.Entries.GetItemInt32(k, "ZDROJ", 0);
                        int sourceItem_c = SqlSelect.GetClassNumber(sourceItem);

                         Globals.SetSledovanost("2", sourceItem, sklad_from, out has_serial, out sarze, out vyrobek);                        

                        if (sarze)
                        {
                            serialCount++;
                            innerSerial = sourceItem;
                            serialRow = k;
                        }
                        else if (has_serial)
                        {
                            proformu = true;
                        }
                    }
                    // proformu blocks issue entirely. With no batch rows the document is issued;
                    // with exactly one, only if a stocked number is found; with two or more,
                    // doIssue stays false. For example, rows A (batch) and B (plain) give
                    // serialCount 1 and run the lookup. If both are batch rows, serialCount is 2.
                    bool doIssue = false;
                    if (!proformu)
                    {
                        if (serialCount == 0)
                            doIssue = true;

                        if (serialCount == 1)
                        {
                            //pokud se objeví IC se sériovým číslem, které se již nachází na skladě, tak ho dohledat a dotáhnout.
                            string stockedSerialSql = @"select top 1 p.vyrobek, p.vyrobni_cislo from lcs.vyrobni_cislo c 
                            join lcs.sk_polozka p on p.vyrobek = c.cislo_subjektu 
                            join lcs.vztahysubjektu vs1 on vs1.cislo_vztaz_subjektu= p.cislo_subjektu and vs1.cislo_vztahu=189
                            join lcs.vztahysubjektu vs2 on vs2.cislo_vztaz_subjektu= vs1.cislo_subjektu and vs2.cislo_vztahu=22255 and vs2.cislo_subjektu=" + Format.ToSql(source) +
                            " where c.zdroj = " + Format.ToSql(innerSerial) +@" and c.typ = 'V' and (select sum(r.pocet_stav) from lcs.stav_sk_rozpad r where r.vyrobek=c.cislo_subjektu and r.sklad=" + Format.ToSql(sklad_from) + @")>0 
                             order by p.vyrobek";
                            Datastore stockedSerial = VD.VD.SqlSelect_CreateDatastore(stockedSerialSql);
                            stockedSerial.Retrieve();
                            if (stockedSerial.RowCount() > 0)
                            {
                                doIssue = true;
                                new_inst.DataContainer.SetRelation(new_inst.Entries, serialRow, "VYROBEK", stockedSerial.GetItemInt32(0, "VYROBEK", 0));
                                new_inst.DataContainer.SetRelation(new_inst.Entries, serialRow, "VYROBNI_CISLO", stockedSerial.GetItemInt32(0, "VYROBNI_CISLO", 0));
                            }
                            else
                                Message.Warning("Pro vygenerovanou výdejku s jedním výrobním číslem se toto nepodařilo dohledat. Výdejka nebude realizována.");
                        }
                    }
                    // aktualizovat_ceny_zdroj_prep is forced to "A" only for this recalculation
                    // and then restored, so the configuration of new_inst keeps its earlier value
                    // for later items.
                    string savedPriceUpdate=new_inst.Configuration.GetItem<string>("aktualizovat_ceny_zdroj_prep");

                    new_inst.Configuration.SetItem<string>("aktualizovat_ceny_zdroj_prep","A");
                    new_inst.RecalcDocument();
                    new_inst.Configuration.SetItem<string>("aktualizovat_ceny_zdroj_prep", savedPriceUpdate);


                    try
                    {
                        // Only saving, linking and realization run inside the transaction; the
                        // document above was built outside it.
                        DbTransaction.Current.Begin();
                        new_inst.Update();
                        // This is the relation 22250 that the check above uses to skip items on
                        // later runs.
                        SqlSelect.AddDynamicEntryRelation(source, ids[i], new_inst.RecordNumber, 22250);




                        // Realization runs only when the saved document's stav is "0". It goes
                        // through the target class's "realizuj" cowley in the same transaction,
                        // with ParamsOK set to true.
                        if (doIssue | extended)
                        {
                            if (SqlSelect.GetAttributeString(cid, new_inst.RecordNumber, "stav") == "0")
                            {

                                INrsCowley cowley = NrsCowley.GetCowley(cid, "realizuj", fid, true);
                                cowley.Initialize(new_inst.RecordNumber, this);
                                cowley.ParamsOK = true;
                                cowley.Run();

                            }
                        }

                        DbTransaction.Current.SetComplete();
                        this.ResultSet.Add(new_inst.RecordNumber);
                    }
                    catch (NrsException)
                    {
                        // An NrsException for one item is swallowed unless the transaction is
                        // nested. The loop continues, and only committed documents reach the
                        // result set.
                        if (DbTransaction.Current.IsNested)
                            throw;
                    }
                    finally
                    {
                        DbTransaction.Current.End();
                    }
                }

            }
        }
    }
}

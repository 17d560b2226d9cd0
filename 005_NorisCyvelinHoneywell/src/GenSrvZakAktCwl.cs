/*
 * Turns each selected source document into a new order record with one activity per entry, inside
 * one database transaction per document. `SetParams` reads the order and activity folders from the
 * service configuration and `CheckParams` requires both to be set. `GenSrvZakAkt` then uses them
 * to create the records. Three reusable instances are shared across the loop: the source document,
 * the order and the activity. The order must be saved before its activities, and each activity
 * must be saved before it is linked back to its source entry.
 */
using System;
using Noris.Srv;
using Noris.Repo;
using Noris.LCS.Base;
using Noris.Cyvelin.Srv;

namespace Noris.Cyvelin.Honeywell
{
    #region GenSrvZakAktCwl Class
    /// <summary>
    ///  NLcsServiceCowley: TaldeZo
    /// </summary>
    public class GenSrvZakAktCwl : NrsCowley
    {
        #region CowleyMethods
        protected override void Init(NrsCowley.InitEventArgs e)
        {
            // An empty selection is reported as error TaldeZo000001, because there is nothing to
            // generate.
            if (this.RecordNumbers.Count == 0) Message.Error("TaldeZo000001");

            this.Progress.Init(0, this.RecordNumbers.Length);
        }

        protected override void CheckParams(NrsCowley.CheckParamsEventArgs e)
        {
            // Both target folders must be known before generation, since they feed the order and
            // activity instances created in `GenSrvZakAkt`.
            if (Params.GetItemInt32(0, "poradac_zakazek") == 0) Message.Error("TaldeZo000013");
            if (Params.GetItemInt32(0, "poradac_aktivit") == 0) Message.Error("TaldeZo000015");
        }

        protected override void SetParams(NrsCowley.SetParamsEventArgs e)
        { 
            // The configuration is a comma-separated note keyed by function and folder. Its first
            // value is the order folder and its second is the activity folder, so "120,340" gives
            // pZakazek 120 and pAktivit 340.
            string[] konfigurace = Globals.GetKonfiguraceServisu(this.FunctionNumber, this.FolderNumber);
            int pZakazek = 0, pAktivit = 0;

            // Missing or empty entries leave the counter at 0, which produces the warnings below
            // instead of setting a parameter.
            if (konfigurace.Length>0)
                if (konfigurace[0].CompareTo("")!=0)
                {
                    pZakazek = Convert.ToInt32(konfigurace[0]);
                    if (pZakazek > 0)
                    {
                        // The folder name is stored next to the folder number so both appear among
                        // the parameters.
                        Params.SetItem<int>(0, "poradac_zakazek", pZakazek);
                        Params.SetItem<string>(0, "poradac_zakazek_nazpor", Folders.GetName(pZakazek));
                    }
                }
            if (pZakazek == 0) Message.Warning("TaldeZo000012", this.FunctionNumber.ToString(), this.FolderNumber.ToString());

            if (konfigurace.Length > 1)
                if (konfigurace[1].CompareTo("") != 0)
                {
                    pAktivit = Convert.ToInt32(konfigurace[1]);
                    if (pAktivit > 0)
                    {
                        Params.SetItem<int>(0, "poradac_aktivit", pAktivit);
                        Params.SetItem<string>(0, "poradac_aktivit_nazpor", Folders.GetName(pAktivit));
                    }
                }
            if (pAktivit == 0) Message.Warning("TaldeZo000014", this.FunctionNumber.ToString(), this.FolderNumber.ToString());
        }
        #endregion

        #region GenSrvZakAktCwl Methods
        public void GenSrvZakAkt()
        {
            Int32Array sysGenerovan;
            // insP works on the run's own class and folder. insZ (class 111) and insA (class 37)
            // are bound to the configured folders and are reset, then reused, for every created
            // record.
            NrsInstance insP= (NrsInstance)NrsInstance.GetInstance(this.ClassNumber, this.FolderNumber);
            NrsInstance insZ = (NrsInstance)NrsInstance.GetInstance(111, Params.GetItemInt32(0, "poradac_zakazek"));
            NrsInstance insA = (NrsInstance)NrsInstance.GetInstance(37, Params.GetItemInt32(0, "poradac_aktivit"));
            int vztahPrDoklZakazka = 0, vztahPrDoklAktivita = 0;
            string servisOrganizace = "", sarze = "", pocet="", terminZ="", druhUdaj="";

            // The source class selects the relation numbers and the column names to read. For
            // example, class 210 takes the organisation from "organizace" and the due date from
            // "datum_plan_do", while 825 uses "dodavatel" and "datum_plan".
            switch (this.ClassNumber)
            {
                case 210:// Servisni prijemka
                    vztahPrDoklZakazka = ServisRelations.PrijemkaZakazka;
                    vztahPrDoklAktivita = ServisRelations.PrijemkaPolAktivita;
                    servisOrganizace = "organizace";
                    sarze = "vyrobni_cislo";
                    pocet = "pocet_jednotka";
                    terminZ = "datum_plan_do";
                    druhUdaj = "lcs_udapol_sk_polozka_poznamka";
                    break;

                case 825://Vnitrni skladovy prevod
                    vztahPrDoklZakazka = ServisRelations.VnitroSkZakazkaPrijem;
                    vztahPrDoklAktivita = ServisRelations.VnitroSkPolAktivitaPrijem;
                    servisOrganizace = "dodavatel";
                    sarze = "sarze";
                    pocet = "pocet";
                    terminZ = "datum_plan";
                    druhUdaj = "lcs_uda_vnitro_sk_polozka_poznamka";
                    break;

                default://moznost rozsireni na doklady VP/OP/reklamace... - servisOrganizace bude na doklad, sarze na polozce
                    // Any other class has no mapping, so the relation numbers stay 0 and the
                    // column names stay empty.
                    Message.Error("TaldeZo000020", Classes.GetName(this.ClassNumber));
                    break;
            }

            for (int rowIndex = 0; rowIndex < this.RecordNumbers.Count; rowIndex++)
            {
                try
                {
                    // The transaction is opened per document, so a failure on one record rolls
                    // back only that document's order and activities.
                    this.Progress.DoProgressRelative(1);
                    Message.InfoWithContext(ClassNumber, FolderNumber, this.RecordNumbers[rowIndex], "TaldeZo000022"); //Generace zakazek a aktivit

                    DbTransaction.Current.Begin();
                    insP.Retrieve(this.RecordNumbers[rowIndex]);

                    //Pokud doklad ma stav rozpracovany, prejde se na dalsi radek
                    if (insP.Master.GetItemString(0, "stav", "").CompareTo("1") != 0) Message.ErrorWithContext(ClassNumber, FolderNumber, this.RecordNumbers[rowIndex], "TaldeZo000016");
                    //Pokud jakykoli doklad je v relaci na zakazku, zalogovat nasrani a zastavit servis
                    if (0 < insP.MasterRelations.GetRelations(vztahPrDoklZakazka, RelationSide.Left, out sysGenerovan))
                    { 
                        // A document already linked to an order through the chosen relation
                        // triggers this warning and `Message.StopProcess`.
                        Message.WarningWithContext(ClassNumber, FolderNumber, this.RecordNumbers[rowIndex], "TaldeZo000017");
                        Message.StopProcess();
                    }

                    //Dohleda se servisní organizace a vlastní firma z Ukazle na dokladu a následně se načte z adresáře
                    insZ.Reset();
                    // Reset clears the previous document's order before the currency defaults are
                    // applied to the fresh master.
                    EuroGlobals.SetDomesticCurrencyCodeAndExchangeRateUnit(insZ.Master);

                    //**Zakazka - Hlavicka**
                    insZ.Name = Message.GetMessage("TaldeZo000018", Classes.GetName(this.ClassNumber), insP.Reference);
                    // cisSub is the organisation read through the class-specific column. Its value
                    // gates the organisation, payment term and loan links set on the activities
                    // below.
                    int cisSub = insP.Master.GetItemInt32(0, servisOrganizace, 0);
                    insZ.DataContainer.SetRelation(insZ.Master, 0, "organizace", cisSub);
                    if (this.ClassNumber == 210)
                        insZ.DataContainer.SetRelation(insZ.Master, 0, "expozitura", VersionDependence.GetItemIntNullable(insP.Master, "expozitura"));
                    // The order is linked to the document on the right side. This is the same
                    // relation that the duplicate check above looks for on the left.
                    insZ.MasterRelations.AddRelation(vztahPrDoklZakazka, insP.RecordNumber, RelationSide.Right);
                    // The order must be saved here, because every activity below refers to
                    // insZ.RecordNumber.
                    insZ.Update();

                    //Projde se každá položka
                    for (int rowIndexPr = 0; rowIndexPr < insP.Entries.RowCount(); rowIndexPr++)
                    {
                        // For class 825 only entries whose "typ" is "1" produce an activity, and
                        // other rows are skipped. For class 210 every entry is processed.
                        if (!(this.ClassNumber == 825 && insP.Entries.GetItemString(rowIndexPr, "typ", "").CompareTo("1") != 0))
                        {
                            //**Aktivita**
                            insA.Reset();
                            EuroGlobals.SetDomesticCurrencyCodeAndExchangeRateUnit(insA.Master);
                            int zaklArt = insP.Entries.GetItemInt32(rowIndexPr, "zdroj", 0);

                            //Vz. zakazka na nove zadanou zakazku
                            insA.DataContainer.SetRelation(insA.Master, 0, "zakazka", insZ.RecordNumber);
                            // The activity name is built from the entry's "zdroj" record as
                            // reference, then " - ", then its name.
                            insA.Name = SqlSelect.GetReference(zaklArt) + " - " + SqlSelect.GetName(zaklArt);

                            //Vz. sklad z hlavicky
                            insA.DataContainer.SetRelation(insA.Master, 0, "sklad", VersionDependence.GetItemIntNullable(insP.Master, "sklad"));

                            //Organizace pokud je vyplena
                            if (cisSub > 0)
                                insA.DataContainer.SetRelation(insA.Master, 0, "organizace", cisSub);

                            //Datum zacatku a konce opravy
                            insA.Master.SetItem<int>(0, "stav_real", Globals.GetSubjektForZakazkaStatus("3"));//Zadána - Příprava
                            // The planned start comes from the document date and the planned end
                            // from the class-specific deadline column.
                            insA.DataContainer.SetItem(insA.Master, 0, "zacatek_plan", insP.Master.GetItem<DateTime?>(0, "datum"));
                            insA.DataContainer.SetItem(insA.Master, 0, "konec_plan", insP.Master.GetItem<DateTime?>(0, terminZ));

                            if (this.ClassNumber == 210)
                            {//Vz. expozitura
                                insA.DataContainer.SetRelation(insA.Master, 0, "expozitura", VersionDependence.GetItemIntNullable(insP.Master, "expozitura"));
                                // sysGenerovan is reused as the out array for every relation
                                // query. Only index 0 is read, and only after the count has been
                                // checked to be above zero.
                                if (cisSub > 0 && 0 < SqlSelect.GetRecordsForRelation(6234, cisSub,RelationSide.Right, out sysGenerovan))
                                    insA.DataContainer.SetRelation(insA.Master, 0, "platebni_podminka", sysGenerovan[0]);
                            }

                            //Popis udaje
                            insA.Master.SetItem<string>(0, "lcs_uda_aktivita_poznamka", insP.Entries.GetItemString(rowIndexPr, druhUdaj));

                            //Variantu zbozi jestli je vyplněna
                            if (!insP.Entries.IsNull(rowIndexPr, "varianta_zbozi"))
                                insA.MasterRelations.AddRelation(ServisRelations.AktivitaVarianta, insP.Entries.GetItemInt32(rowIndexPr, "varianta_zbozi"), RelationSide.Left);

                            //Vyrobni cislo jestli je vyplněno
                            if (!insP.Entries.IsNull(rowIndexPr, "vyrobek"))
                                insA.MasterRelations.AddRelation(ServisRelations.AktivitaVyrCis, insP.Entries.GetItemInt32(rowIndexPr, "vyrobek"), RelationSide.Left);

                            //Sarze jestli je vyplněno (prevod)
                            if (!insP.Entries.IsNull(rowIndexPr, sarze))
                                insA.MasterRelations.AddRelation(ServisRelations.AktivitaSarze, insP.Entries.GetItemInt32(rowIndexPr, sarze), RelationSide.Left);

                            //Vz. zaklad
                            insA.MasterRelations.AddRelation(ServisRelations.AktivitaKkzm, zaklArt, RelationSide.Left);

                            //Pokud doklad je na servisní organizaci (na prijemce) a zadaná organizace má relaci na Zapůjčen, zadat deapozitura
                            if (cisSub > 0 && 0 < SqlSelect.GetRecordsForRelation(ServisRelations.OrgZpDoprOdb, cisSub, RelationSide.Left, out sysGenerovan))
                                insA.MasterRelations.AddRelation(ServisRelations.AktZpDoprOdb, sysGenerovan[0], RelationSide.Left);

                            //**Aktivity - polozky**
                            int j = SqlSelect.GetRecordsForRelation(10717, zaklArt, RelationSide.Left, out sysGenerovan);
                            // Every record linked to the entry's zdroj through relation 10717
                            // becomes one activity entry carrying the source entry's quantity.
                            // Three linked records give three entries with the same count.
                            if (j > 0)
                            {
                                for (int i = 0; i < j; i++)
                                {
                                    int p = insA.NewEntry();
                                    insA.DataContainer.SetRelation(insA.Entries, p, "zdroj", sysGenerovan[i]);
                                    insA.DataContainer.SetItem(insA.Entries, p, "pocet", insP.Entries.GetItem<decimal?>(rowIndexPr, pocet));
                                }
                            }
                            else
                            {
                                // The warning is raised in the context of the zdroj record itself,
                                // so the log points to the item that has no linked records.
                                Message.WarningWithContext(SqlSelect.GetClassNumber(zaklArt), SqlSelect.GetFolderNumber(zaklArt), zaklArt, "TaldeZo000019");
                            }

                            //Specificke pro Servisni prijemku
                            if (this.ClassNumber == 210)
                            {
                                //Doklad musi mit pole DruhUdaje vyplněno
                                if (insP.MasterRelations.GetRelations(10814, RelationSide.Left, out sysGenerovan) > 0)
                                {
                                    // Relation 10814 is read from the document header, so every
                                    // activity of the same document gets the same first related
                                    // record.
                                    insA.MasterRelations.AddRelation(7361, sysGenerovan[0], RelationSide.Left);
                                }

                                //Zodpovědná osoba podle zdroje, jinak prázdná
                                if (SqlSelect.GetRecordsForRelation(22512, zaklArt, RelationSide.Left, out sysGenerovan) > 0)
                                {
                                    // The responsible person is the first record linked to zdroj
                                    // through relation 22512. Without one the field is cleared,
                                    // because insA is reused and Reset alone is not relied on for
                                    // this field.
                                    insA.Master.SetItem<int>(0, "zodpovida", sysGenerovan[0]);
                                }
                                else
                                {
                                    // SetNull rather than 0 keeps the field empty when no
                                    // responsible person is found.
                                    insA.Master.SetNull(0, "zodpovida");
                                }

                                #region Sklizňák
                                // The document's name becomes the activity's external number.
                                insA.Master.SetItem<String>(0, "externi_cislo", insP.Name);
                                #endregion
                            }

                            // Saving assigns insA.RecordNumber, which the entry link and the
                            // optional "aktivita" column on the next lines need.
                            insA.Update();

                            //**Napojeni aktivit za prijemku
                            insP.EntriesRelations.AddRelation(vztahPrDoklAktivita, insA.RecordNumber, rowIndexPr);
                            //Pokud aktivity se zapisuji primo na position
                            if (insP.Entries.Columns.Contains("aktivita"))
                                insP.Entries.SetItem<int>(rowIndexPr, "aktivita", insA.RecordNumber);
                        }
                    }

                    // Saving the document persists the entry relations and "aktivita" values added
                    // in the loop.
                    insP.Update();

                    //End transaction
                    DbTransaction.Current.SetComplete();

                    //Zalogovat generované úkoly a následně nastavit další záznam a spustit metodu znovu (hi)
                    Message.InfoWithContext(ClassNumber, FolderNumber, this.RecordNumbers[rowIndex], "TaldeZo000023");//Servisní zakázka a aktivita úspěšně vygenerována.
                }
                catch (NrsException)
                {
                    // Re-throw the exception if the current tranaction is nested.
                    if (DbTransaction.Current.IsNested) throw;
                }
                finally
                {
                    //Vždy volaná metoda, ukončí aktuální transakci.
                    DbTransaction.Current.End();
                }
            }
        }
        #endregion

    } 
    #endregion

}

/*
 * Two server operations built on GenSrvCwl. GenSrvVydejekCwl groups activities by organizace and
 * sklad and builds one class 211 document per group in a folder taken from configuration or chosen
 * by the user. It adds an entry for each activity that is not already linked, and updates activity
 * status and receipt names. GenSrvPrevodekCwl groups by sklad and reads three folder numbers from
 * configuration into Params. It builds a class 211 document, runs its "realizuj" and
 * "vystav_navaznou_prj" operations, then moves each linked activity to the sklad and folder set in
 * Params and creates or deletes a copy activity. Skipped activities produce warnings rather than
 * entries.
 */
using System;
using System.Linq;
using Noris.Clients;
using Noris.Cyvelin.Honeywell;
using Noris.LCS.Base;
using Noris.LCS.Helios;
using Noris.LCS.Invoice;
using Noris.LCS.PrimaryVATDocument;
using Noris.LCS.Warehouse;
using Noris.Repo;
using Noris.Srv;
using Noris.Cyvelin.VD;

namespace Noris.Cyvelin.Honeywell
{
    //*******************************************
    // Definice serverove custom operace
    //*******************************************
    public class GenSrvVydejekCwl : Noris.Cyvelin.Honeywell.GenSrvCwl
    {
        /// <summary>
        /// Set in Init and required to be positive; every generated document is created in this
        /// folder.
        /// </summary>
        private int TargetFolder;
        /// <summary>
        /// Used both to create the document instances and to limit the folder choice when no folder
        /// is configured.
        /// </summary>
        private int TargetClass = 211;
        protected override void Init(InitEventArgs e)
        {
            // The base call runs first, so an empty selection is reported before configuration is
            // read.
            base.Init(e);
            //-------------------------------------------
            // nastaveni parametru servisu a folderu
            //-------------------------------------------
            string[] parametry = Globals.GetKonfiguraceServisu(this.FunctionNumber, this.FolderNumber);
            if (parametry.Length > 0)
            {
                // A blank first configuration value leaves TargetFolder at 0, which sends control
                // to the folder dialog below.
                if (parametry[0].CompareTo("") != 0)
                    TargetFolder = Convert.ToInt32(parametry[0]);
            }
            if (TargetFolder <= 0)
                TargetFolder = Noris.Srv.ModalWindows.SelectFolderClass(TargetClass);
            if (TargetFolder <= 0)
                Message.Error("GatHoney000004");
        }

        protected override string GetDelimiter()
        {
            // Yields one document per distinct organizace and sklad pair.
            return "organizace,sklad";
        }
        public void GenSrvVydejek()
        {
            base._Grouping();
        }
        /// <summary>
        /// Generuje výdejku
        /// </summary>
        protected override void GenerujDoklad(DsGroupVisitor.DsGroupEventArgs e)
        {
            // Header values come from the first row of the group; the grouping keys make sklad and
            // organizace equal on every row of the group.
            int sklad = Datastore.GetItemInt32(e.View[e.StartGroup].Row, "sklad", 0);
            if (sklad == 0)
                Message.ErrorWithContext(ClassNumber, FolderNumber, Datastore.GetItemInt32(e.View[e.StartGroup].Row, "aktivita", 0), "GatHoney000005");
            int organizace = Datastore.GetItemInt32(e.View[e.StartGroup].Row, "organizace", 0);
            if (organizace == 0)
                Message.ErrorWithContext(ClassNumber, FolderNumber, Datastore.GetItemInt32(e.View[e.StartGroup].Row, "aktivita", 0), "GatHoney000002");
            // A new instance is taken and Reset for each group, so no entries or relations carry
            // over from the previous group.
            IWhdInst inst = NrsInstance.GetInstance(this.TargetClass, this.TargetFolder) as IWhdInst;
            inst.Reset();
            EuroGlobals.SetDomesticCurrencyCodeAndExchangeRateUnit(inst.Master, EuroGlobals.DomesticCurrencyCodeFillingMode.WhenItemIsBlank);
            inst.DataContainer.SetRelation(inst.Master, 0, "sklad", sklad);
            inst.DataContainer.SetRelation(inst.Master, 0, "organizace", organizace);
            // expozitura and zpus_dopravy come from outer joins and may be null, in which case the
            // relation is set to null.
            inst.DataContainer.SetRelation(inst.Master, 0, "expozitura", Datastore.GetItem<int?>(e.View[e.StartGroup].Row, "expozitura"));
            inst.DataContainer.SetRelation(inst.Master, 0, "zpus_dopravy", Datastore.GetItem<int?>(e.View[e.StartGroup].Row, "zpus_dopravy"));
            // The kos value comes from the join on relation 7361; only a positive value adds a
            // master relation.
            int koryto =  Datastore.GetItemInt32(e.View[e.StartGroup].Row, "kos", 0);
            if (koryto > 0)
                 inst.MasterRelations.AddRelation(5509, koryto, RelationSide.Left);

            // Collects receipt names for the document Name, without duplicates.
            StringArray prijemkyPuvodni = new StringArray();
            int i = e.StartGroup;
            // EndGroup is inclusive, so the condition is <=.
            while (i <= e.EndGroup)
            {
                base.Progress.DoProgressRelative(1);
                int aktivita = Datastore.GetItemInt32(e.View[i].Row, "aktivita", 0);
                int zakazka = Datastore.GetItemInt32(e.View[i].Row, "zakazka", 0);
                if (zakazka == 0)
                    Message.ErrorWithContext(ClassNumber, FolderNumber, aktivita, "GatHoney000006");
                // A nonzero vydejka means the activity is already linked to an entry through
                // VydejkaPolAktivita, so it only gets a warning.
                if (Datastore.GetItemInt32(e.View[i].Row, "vydejka", 0) != 0)
                {
                    Message.WarningWithContext(ClassNumber, FolderNumber, aktivita, "GatHoney000007");
                }
                else
                {
                    // An activity already linked through VnitroSkPolAktivitaVydej is skipped as
                    // well.
                    string sqlCmd = "select top 1 cislo_objektu from lcs.objektsubjekt where cislo_vztahu=" + Format.ToSql(ServisRelations.VnitroSkPolAktivitaVydej) + " and cislo_subjektu=" + Format.ToSql(aktivita);
                    int ret = SqlSelect.GetInt32(sqlCmd, 0);
                    if (ret > 0)
                    {
                        Message.WarningWithContext(ClassNumber, FolderNumber, aktivita, "GatHoney000008");
                        // continue jumps past the i++ at the end of the loop body, so the index
                        // must be advanced here or the loop would never end.
                        i++;
                        continue;
                    }
                    // One entry per accepted activity. The nullable reads leave the fields empty
                    // wherever the joins found nothing.
                    int row = inst.NewEntry();
                    inst.DataContainer.SetRelation(inst.Entries, row, "zdroj", Datastore.GetItem<int?>(e.View[i].Row, "kmen"));
                    inst.DataContainer.SetRelation(inst.Entries, row, "jednotka", Datastore.GetItem<int?>(e.View[i].Row, "jednotka"));
                    inst.DataContainer.SetItem(inst.Entries, row, "pocet_jednotka", (object)Datastore.GetItem<decimal?>(e.View[i].Row, "pocet_jednotka"));
                    inst.DataContainer.SetRelation(inst.Entries, row, "varianta_zbozi", Datastore.GetItem<int?>(e.View[i].Row, "varianta"));
                    inst.DataContainer.SetRelation(inst.Entries, row, "vyrobni_cislo", Datastore.GetItem<int?>(e.View[i].Row, "sarze"));
                    inst.DataContainer.SetRelation(inst.Entries, row, "vyrobek", Datastore.GetItem<int?>(e.View[i].Row, "vyr_cis"));
                    // This link is what the vydejka join in GetData finds on a later run, so the
                    // same activity then gets warning GatHoney000007 instead of a second entry.
                    inst.EntriesRelations.AddRelation(ServisRelations.VydejkaPolAktivita, aktivita, row);

                    inst.MasterRelations.AddRelation(ServisRelations.VydejkaZakazka, zakazka, RelationSide.Left);
                    Int32Array rcAktivity;
                    // stav_real is changed only when exactly one record is linked on the Left side
                    // of AktivitaKopieAktivity; zero or several records leave the status as it is.
                    if (1 == SqlSelect.GetRecordsForRelation(ServisRelations.AktivitaKopieAktivity, aktivita, RelationSide.Left, out rcAktivity))
                    {
                        SqlSelect.SetAttribute(ClassNumber, aktivita, "stav_real", false, Globals.GetSubjektForZakazkaStatus("5"));
                    }
                    int prijemka = Datastore.GetItemInt32(e.View[i].Row, "prijemka", 0);
                    if (prijemka != 0)
                        prijemkyPuvodni.AddWhenNotExists(SqlSelect.GetName(prijemka));
                    Message.InfoWithContext(ClassNumber, FolderNumber, aktivita, "GatHoney000011", Name);
                }
                i++;
            }
            // A group whose rows were all skipped creates no document and adds nothing to
            // ResultSet.
            if (inst.Entries.RowCount() > 0)
            {
                inst.Name = prijemkyPuvodni.ToString(",");
                inst.RecalcDocument();
                inst.Update();
                ResultSet.Add(inst.RecordNumber);
            }
        }
    }

    public class GenSrvPrevodekCwl : Noris.Cyvelin.Honeywell.GenSrvCwl
    {
        /// <summary>
        /// All three folder parameters that SetParams fills must be nonzero before the operation
        /// runs.
        /// </summary>
        protected override void CheckParams(CheckParamsEventArgs e)
        {
            if (Params.GetItemInt32(0, "poradac_vydejek", 0) == 0)
                Message.Error("GatHoney000064");
            if (Params.GetItemInt32(0, "poradac_prijemek", 0) == 0)
                Message.Error("GatHoney000065");
            if (Params.GetItemInt32(0, "poradac_aktivit", 0) == 0)
                Message.Error("GatHoney000015");
        }
        /// <summary>
        /// Configuration values 0, 1 and 2 are read as the folders for poradac_vydejek,
        /// poradac_prijemek and poradac_aktivit, and each folder's name is stored next to it. A
        /// missing, blank or non-positive value leaves that parameter unset and raises a warning;
        /// CheckParams then rejects it.
        /// </summary>
        protected override void SetParams(SetParamsEventArgs e)
        {
            string[] parametry = Globals.GetKonfiguraceServisu(this.FunctionNumber, this.FolderNumber);
            int poradacPrij = 0;
            int poradacVydej = 0;
            int poradacAktivit = 0;
            if (parametry.Length > 0)
            {
                if (parametry[0].CompareTo("") != 0)
                {
                    poradacVydej = Convert.ToInt32(parametry[0]);
                    if (poradacVydej > 0)
                    {
                        this.Params.SetItem(0, "poradac_vydejek", poradacVydej);
                        this.Params.SetItem<string>(0, "poradac_vydejek_nazpor", Folders.GetName(poradacVydej));
                    }
                }
            }
            if (poradacVydej == 0)
                Message.Warning("GatHoney000067", this.FunctionNumber.ToString(), this.FolderNumber.ToString());
            if (parametry.Length > 1)
            {
                if (parametry[1].CompareTo("") != 0)
                {
                    poradacPrij = Convert.ToInt32(parametry[1]);
                    if (poradacPrij > 0)
                    {
                        this.Params.SetItem(0, "poradac_prijemek", poradacPrij);
                        this.Params.SetItem<string>(0, "poradac_prijemek_nazpor", Folders.GetName(poradacPrij));
                    }
                }
            }
            if (poradacPrij == 0)
                Message.Warning("GatHoney000066", this.FunctionNumber.ToString(), this.FolderNumber.ToString());
            if (parametry.Length > 2)
            {
                if (parametry[2].CompareTo("") != 0)
                {
                    poradacAktivit = Convert.ToInt32(parametry[2]);
                    if (poradacAktivit > 0)
                    {
                        this.Params.SetItem(0, "poradac_aktivit", poradacAktivit);
                        this.Params.SetItem<string>(0, "poradac_aktivit_nazpor", Folders.GetName(poradacAktivit));
                    }
                }
            }
            if(poradacAktivit ==0)
                Message.Warning("GatHoney000014", this.FunctionNumber.ToString(), this.FolderNumber.ToString());

        }
        protected override string GetDelimiter()
        {
            // Grouping is by sklad alone, so one document collects all activities of a sklad.
            return "sklad";
        }
        public void GenSrvPrevodek()
        {
            base._Grouping();
        }
        protected override void GenerujDoklad(DsGroupVisitor.DsGroupEventArgs e)
        {
            // Reused as the out array for several relation lookups below; each call replaces its
            // contents.
            Int32Array rekcheck;
            int sklad = Datastore.GetItemInt32(e.View[e.StartGroup].Row, "sklad", 0);
            if (sklad == 0)
                Message.ErrorWithContext(ClassNumber, FolderNumber, Datastore.GetItemInt32(e.View[e.StartGroup].Row, "aktivita", 0), "GatHoney000005");

            // The document is created in the poradac_vydejek folder from Params.
            IWhdInst inst = NrsInstance.GetInstance(211, Params.GetItemInt32(0, "poradac_vydejek", 0)) as IWhdInst;
            inst.Reset();

            EuroGlobals.SetDomesticCurrencyCodeAndExchangeRateUnit(inst.Master, EuroGlobals.DomesticCurrencyCodeFillingMode.WhenItemIsBlank);
            inst.DataContainer.SetRelation(inst.Master, 0, "sklad", sklad);
            // sklad2 is the sklad configured for the poradac_prijemek folder, or null if sk_config
            // has no row for it.
            inst.DataContainer.SetRelation(inst.Master, 0, "sklad2", SqlSelect.GetValue<int?>("SELECT sklad FROM lcs.sk_config WHERE cislo_poradace = " + Format.ToSql(Params.GetItemInt32(0, "poradac_prijemek", 0))));// sklad z cíl. příjemky

            int i = e.StartGroup;
            while (i <= e.EndGroup)
            {
                base.Progress.DoProgressRelative(1);
                int aktivita = Datastore.GetItemInt32(e.View[i].Row, "aktivita", 0);
                int zakazka = Datastore.GetItemInt32(e.View[i].Row, "zakazka", 0);
                if (zakazka == 0)
                    Message.ErrorWithContext(ClassNumber, FolderNumber, aktivita, "GatHoney000006");
                if (Datastore.GetItemInt32(e.View[i].Row, "vydejka", 0) != 0)
                {
                    Message.WarningWithContext(ClassNumber, FolderNumber, aktivita, "GatHoney000007");
                }
                else if (SqlSelect.GetRecordsForRelation(ServisRelations.AktivitaKopieAktivity, aktivita, RelationSide.Right, out rekcheck) > 0)
                {
                    Message.WarningWithContext(ClassNumber, FolderNumber, aktivita, "GatHoney000068");                
                }
                else
                {
                    int row = inst.NewEntry();
                    inst.DataContainer.SetRelation(inst.Entries, row, "zdroj", Datastore.GetItem<int?>(e.View[i].Row, "kmen"));
                    inst.DataContainer.SetRelation(inst.Entries, row, "jednotka", Datastore.GetItem<int?>(e.View[i].Row, "jednotka"));
                    inst.DataContainer.SetItem(inst.Entries, row, "pocet_jednotka", (object)Datastore.GetItem<decimal?>(e.View[i].Row, "pocet_jednotka"));
                    inst.DataContainer.SetRelation(inst.Entries, row, "obchodni_pripad", Datastore.GetItem<int?>(e.View[i].Row, "zakazka"));
                    inst.DataContainer.SetRelation(inst.Entries, row, "vyrobni_cislo", Datastore.GetItem<int?>(e.View[i].Row, "sarze"));
                    inst.DataContainer.SetRelation(inst.Entries, row, "vyrobek", Datastore.GetItem<int?>(e.View[i].Row, "vyr_cis"));
                    inst.DataContainer.SetRelation(inst.Entries, row, "varianta_zbozi", Datastore.GetItem<int?>(e.View[i].Row, "varianta"));
                    // Links each entry to its activity; the follow-up document is later read
                    // through PrijemkaPrevodkaPolAktivita to find these activities again.
                    inst.EntriesRelations.AddRelation(ServisRelations.VydejkaPrevodkaPolAktivita, aktivita, row);
                }
                i++;
            }
            if (inst.Entries.RowCount() > 0)
            {
                // The document is saved first so that RecordNumber exists before the operations
                // below are started on it.
                inst.RecalcDocument();
                inst.Update();
                INrsCowley cmd;
                // Runs the "realizuj" operation of class 211 on the saved document, with its
                // parameters marked as accepted.
                cmd = NrsCowley.GetCowley(211, "realizuj", Params.GetItemInt32(0, "poradac_vydejek", 0), true);
                cmd.Initialize(inst.RecordNumber, this);
                cmd.ParamsOK = true;
                cmd.Run();
                //------------------------
                //Vystavení příjemky
                //-----------------------
                Noris.LCS.Shared.SklPohybNavDokl cmdNav = (Noris.LCS.Shared.SklPohybNavDokl)NrsCowley.GetCowley(211, "vystav_navaznou_prj", Params.GetItemInt32(0, "poradac_vydejek", 0), true);// proměnný poradač
                Int32Array rec;
                // The item records of the saved document become the input for the follow-up
                // operation.
                SqlSelect.GetInt32Array("select cislo_objektu from lcs.sk_polozka where cislo_subjektu=" + Format.ToSql(inst.RecordNumber),out rec);

                // The target folder is set both on the operation and in its cilovy_poradac
                // parameter.
                cmdNav.TargetFolderNumber = Params.GetItemInt32(0, "poradac_prijemek", 0);// proměnný poradač
                cmdNav.Initialize(rec, this);
                cmdNav.Params.SetItem<int>(0, "cilovy_poradac", Params.GetItemInt32(0, "poradac_prijemek", 0));// proměnný poradač
                cmdNav.ParamsOK = true;
                cmdNav.Run();
                // The first result of the follow-up operation is taken as the new document, which
                // is loaded as a class 210 instance.
                int poh = cmdNav.ResultSet[0];
                IWhdInst prij = NrsInstance.GetInstance(210) as IWhdInst;
                prij.Retrieve(poh);
                // For each entry of that document, the first activity linked through
                // PrijemkaPrevodkaPolAktivita is found; row holds that activity's record number,
                // not an entry index.
                for (int pol = 0; pol < prij.Entries.Rows.Count; pol++)
                {
                    prij.EntriesRelations.GetRelations(ServisRelations.PrijemkaPrevodkaPolAktivita, pol, out rekcheck);
                    int row = 0;
                    if (rekcheck.Count > 0) row = rekcheck[0];
                    if (row > 0) 
                    {
                        //ODSTRANĚNĚ DUPLICITNÍ P+V
                        int pvd = 0;
                        // pvd becomes the first record linked on the Left side of
                        // AktivitaKopieAktivity, or stays 0 if none is linked.
                        SqlSelect.GetRecordsForRelation(ServisRelations.AktivitaKopieAktivity, row, RelationSide.Left, out rekcheck);
                        if (rekcheck.Count > 0) pvd = rekcheck[0];

                        INrsInstance aktInst = NrsInstance.GetInstance(37);
                        aktInst.Retrieve(row);
                        // The original folder is saved before SetFolder moves the activity, so
                        // that a copy can be created in it or found in it.
                        int puvPor = aktInst.FolderNumber;
                        // The activity gets the sklad configured for the poradac_prijemek folder
                        // and is then moved to the poradac_aktivit folder.
                        aktInst.Master.SetItem<int?>(0, "sklad", SqlSelect.GetValue<int?>("SELECT sklad FROM lcs.sk_config WHERE cislo_poradace = " + Format.ToSql(Params.GetItemInt32(0, "poradac_prijemek", 0))));// sklad z cíl. příjemky
                        aktInst.Update();
                        SqlSelect.SetFolder(new RecordId(37, row), Params.GetItemInt32(0, "poradac_aktivit", 0));
                        // With no existing copy, a new activity is created in the original folder.
                        // It takes the Reference, zakazka, organizace, poznamka and first
                        // AktivitaKkzm relation of the moved activity, gets status "3", and is
                        // linked to it on the Right side of both copy relations.
                        if (pvd == 0)
                        {
                            INrsInstance newAktInst = NrsInstance.GetInstance(37, puvPor);
                            newAktInst.Reset();
                            EuroGlobals.SetDomesticCurrencyCodeAndExchangeRateUnit(newAktInst.Master, EuroGlobals.DomesticCurrencyCodeFillingMode.WhenItemIsBlank);
                            newAktInst.Reference = aktInst.Reference;
                            newAktInst.Name = "Kopie servisní aktivity (převod)";
                            newAktInst.Master.SetItem<string>(0, "zakazka", aktInst.Master.GetItemString(0, "zakazka"));
                            newAktInst.Master.SetItem<int>(0, "stav_real", Globals.GetSubjektForZakazkaStatus("3"));
                            newAktInst.Master.SetItem<string>(0, "organizace", aktInst.Master.GetItemString(0, "organizace"));
                            aktInst.MasterRelations.GetRelations(ServisRelations.AktivitaKkzm, RelationSide.Left, out rekcheck);
                            if (rekcheck.Count > 0)
                                newAktInst.MasterRelations.AddRelation(ServisRelations.AktivitaKkzm, rekcheck[0], RelationSide.Left);
                            newAktInst.Master.SetItem<string>(0, "lcs_uda_aktivita_poznamka", aktInst.Master.GetItemString(0, "lcs_uda_aktivita_poznamka"));
                            newAktInst.MasterRelations.AddRelation(ServisRelations.AktivitaKopieAktivity, row, RelationSide.Right);
                            newAktInst.MasterRelations.AddRelation(ServisRelations.AktivitaKopieAktivityUsr, row, RelationSide.Right);
                            newAktInst.Update();
                        }
                        else
                        {
                            // The existing copy is deleted only if it is still in the moved
                            // activity's original folder.
                            if (puvPor == SqlSelect.GetFolderNumber(pvd)) NrsInstance.Delete(37, pvd);
                        }
                    }
                }
            }
        }
    }
}

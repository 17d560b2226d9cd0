/*
 * Closes the transport packages whose record numbers are selected, then optionally prints their
 * documents. A record is closed only when its packaging status is "Z" and its state is "0" or "R".
 * Inside one database transaction each such record gets packaging status "U". Its still-open
 * source packages are then closed by nested runs of the same function, one run per folder. Packing
 * and issue-slip realization with invoice generation follow when the parameters ask for them.
 * Printing happens after the transaction ends, only when it completed and the print flag in
 * UserData is true; nested runs receive false for that flag.
 */
using System;
using System.Collections.Generic;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    internal class CloseTransportPackageCwl : Noris.Srv.NrsCowley
    {
        public void close_transport_package()
        {
            // Printing defaults to on; a nested run started from
            // UzavriTransportBaleniPodlePoradace carries "tisk_sablon" = false, so only the
            // outermost run prints.
            bool tistDokladu = true;
            if (UserData != null && UserData.ContainsKey("tisk_sablon"))
                tistDokladu = (bool)UserData["tisk_sablon"];

            Noris.Srv.StringArray nepovoleneStavyBaleni = new Noris.Srv.StringArray();
            Noris.Srv.Int32Array CsFcKTisku, CsVydejkyKTisku;
            foreach (int cisloMainRz in RecordNumbers)
            {
                // An NrsException while handling one record ends work on that record, and the loop
                // goes on with the next record number.
                try
                {
                    Noris.Srv.NrsInstance DataInst = Noris.Srv.NrsInstance.GetInstance(445, Noris.Srv.SqlSelect.GetFolderNumber(445, cisloMainRz));

                    DataInst.Retrieve(cisloMainRz);
                    string stavBalik = DataInst.Master.GetItemString(0, "stav");
                    // Only packages still in packaging status "Z" and in state "0" or "R" are
                    // processed; the reference of any other record is collected into
                    // nepovoleneStavyBaleni.
                    if (DataInst.Master.GetItemString(0, "lcs_uda_transportni_baleni_22_wms_stav_baleni") == "Z"
                        && (stavBalik == "0" || stavBalik == "R"))
                    {
                        Noris.Srv.Int32Array cisloSkladu;
                        // The items must yield exactly one distinct warehouse (a null warehouse
                        // counts as 0), because cisloSkladu[0] is later passed to printing as the
                        // single warehouse for all documents.
                        if (Noris.Srv.SqlSelect.GetInt32Array("select distinct isnull(sklad,0) from lcs.transport_polozka where cislo_subjektu =" + Noris.Srv.Format.ToSql(cisloMainRz)
                            , out cisloSkladu) != 1)
                            Message.Error("GatWMS022368", Noris.Srv.SqlSelect.GetReference(cisloMainRz, ClassNumber));
                     
                        CsFcKTisku = new Noris.Srv.Int32Array();
                        CsVydejkyKTisku = new Noris.Srv.Int32Array();
                        Noris.Srv.Int32Array CsBaleniKTisku = new Noris.Srv.Int32Array(); 
                        bool transakceDokoncena = false;
                        try
                        {
                            Noris.Srv.DbTransaction.Current.Begin();
                            // The package is set to "U" and saved before the slip checks below
                            // run, so TransportniBaleniKVydejceUzavrena already sees this package
                            // as closed within the same transaction.
                            DataInst.Master.SetItem<string>(0, "lcs_uda_transportni_baleni_22_wms_stav_baleni", "U");
                            DataInst.Update();

                            // Lists the source packages (tp.zdroj) of this package's items that
                            // are still open, that is state "0" or "R" with packaging status "Z"
                            // or null, together with their folder numbers. The WHERE condition on
                            // ths.stav drops rows without a header, so the first left join acts as
                            // an inner join.
                            Noris.Srv.Datastore mDatSource = Noris.Srv.SqlSelect.CreateDatastore(
                                "select tp.zdroj,ths.cislo_poradace from lcs.transport_polozka tp left outer join lcs.transport_hlavicka ths on ths.cislo_subjektu  = tp.zdroj left outer join lcs.uda_transportni_baleni_22 u on u.cislo_subjektu  = ths.cislo_subjektu where ths.stav in ('0','R') and isnull(u.wms_stav_baleni,'Z') = 'Z'" +
                                 " and tp.cislo_subjektu =" + Noris.Srv.Format.ToSql(cisloMainRz));

                            if (mDatSource.Retrieve() > 0)
                            {
                                Noris.Srv.KeyValueList nodeList = new Noris.Srv.KeyValueList(true);
                                nodeList.Add("tisk_sablon", false);
                                // The visitor groups the rows by cislo_poradace and calls
                                // UzavriTransportBaleniPodlePoradace once per group, passing
                                // nodeList as the group's UserData; this is how the nested runs
                                // get the print flag false.
                                Noris.Srv.DsGroupVisitor dgcv = new Noris.Srv.DsGroupVisitor(mDatSource, UzavriTransportBaleniPodlePoradace, "cislo_poradace", "", nodeList);
                                dgcv.Grouping();
                            }

                            //generovani balíků a jejich ukládání lze spustit přímo nyní.

                            if (Params.GetItemString(0, "spoustet_zabaleni") == "A")
                            {
                                // The package is added to the packing print list only when this
                                // function is run.
                                Cyvelin.Srv.Globals.RunFunction(1960, cisloMainRz, FolderNumber, this);
                                CsBaleniKTisku.Add(cisloMainRz);
                            }

                            //Realizace výdejek - uzavření
                            if (Params.GetItemString(0, "realizovat_vydejky", "") == "A")
                            {
                                // Lists each distinct issue slip that the package's items point
                                // to, with its state; items without a slip give 0 and are skipped
                                // below.
                                Noris.Srv.Datastore dmVydejkaRealizace = Noris.Srv.SqlSelect.CreateDatastore(
                                    "select distinct isnull(cs_sk_polozka,0) vydejka,v.stav,v.reference_subjektu from lcs.transport_polozka tp left outer join lcs.sk_hlavicka v on v.cislo_subjektu = tp.cs_sk_polozka" +
                                     " where tp.cislo_subjektu  = " + Noris.Srv.Format.ToSql(cisloMainRz));
                                dmVydejkaRealizace.Retrieve();
                                for (int i = 0; i < dmVydejkaRealizace.Table.Rows.Count; i++)
                                {
                                    int idVydejkaCisloMainRz = dmVydejkaRealizace.GetItemInt32(i, "vydejka");
                                    if (idVydejkaCisloMainRz > 0)
                                    {
                                        // A slip is realized only when its state is "0",
                                        // WmsGlobals reports it fully packed, and every transport
                                        // package holding its items is already closed.
                                        if (dmVydejkaRealizace.GetItemString(i, "stav") == "0" &&
                                            WmsGlobals.VydejkaPlneZabalena(idVydejkaCisloMainRz) && TransportniBaleniKVydejceUzavrena(idVydejkaCisloMainRz))
                                        {
                                            int idVydejkaCisloFolder = Noris.Srv.SqlSelect.GetFolderNumber(idVydejkaCisloMainRz);
                                            // The realization function returns record numbers,
                                            // which are collected for slip printing.
                                            CsVydejkyKTisku.AddRange(Cyvelin.Srv.Globals.RunFunction(307, idVydejkaCisloMainRz, idVydejkaCisloFolder, this));

                                            // The parameter holds an expression number. The
                                            // expression is evaluated for the slip, and a result
                                            // above 0 allows an invoice. A second expression then
                                            // gives the invoice folder. Example: when the first
                                            // yields 1 and the folder expression yields 12,
                                            // function 835 runs with poradac_faktur = 12.
                                            int vyrazFakturyVydejka = Params.GetItemInt32(0, "generovat_fakturu_vyraz", 0);
                                            if (vyrazFakturyVydejka > 0)
                                            {
                                                if (Noris.Srv.SqlSelect.GetInt32(Cyvelin.Srv.SqlVyrazInst.GetBoolForSubject(vyrazFakturyVydejka, idVydejkaCisloMainRz)) > 0)
                                                {
                                                    int cisloPoradace = Params.GetItemInt32(0, "poradac_faktur_vyraz", 0);
                                                    if (cisloPoradace > 0)
                                                    {
                                                        int cisloPoradaceResult = Noris.Srv.SqlSelect.GetInt32(Cyvelin.Srv.SqlVyrazInst.GetSelectForSubject(cisloPoradace, idVydejkaCisloMainRz));
                                                        if (cisloPoradaceResult > 0)
                                                        {
                                                            Noris.Srv.KeyValueList args = new Noris.Srv.KeyValueList(true);
                                                            args.Add("poradac_faktur", cisloPoradaceResult);
                                                            CsFcKTisku.AddRange(Cyvelin.Srv.Globals.RunFunction(835, idVydejkaCisloMainRz, idVydejkaCisloFolder, args, this));
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }


                            // The flag is set only after SetComplete, so any exception earlier in
                            // the block leaves it false and suppresses printing.
                            Noris.Srv.DbTransaction.Current.SetComplete();
                            transakceDokoncena = true;

                        }
                        catch (Noris.Srv.NrsException e)
                        {
                            // In a nested transaction the exception is rethrown to the caller's
                            // handling. At the outermost level it is absorbed here, and End runs
                            // without SetComplete.
                            if (Noris.Srv.DbTransaction.Current.IsNested)
                                throw;
                        }
                        finally
                        {
                            // End runs on every path, so the transaction is closed before any
                            // printing starts.
                            Noris.Srv.DbTransaction.Current.End();
                        }

                        //výstupní výpisy je nutné mimo transakce, jinak se nezobrazí.
                        if (tistDokladu && transakceDokoncena)
                            _TiskDokladu(CsBaleniKTisku, CsVydejkyKTisku, CsFcKTisku, cisloSkladu[0]);
                    }
                    else
                        nepovoleneStavyBaleni.Add(DataInst.Reference);
                }
                catch (Noris.Srv.NrsException e)
                {
                }
            }

        }

        /// <summary>
        /// Counts the transport-package items that reference the slip and belong to a package whose
        /// packaging status is not "U" (null counts as "Z"). It returns true when that count is
        /// zero, including when no items reference the slip.
        /// </summary>
        private bool TransportniBaleniKVydejceUzavrena(int vydejka)
        {
            return Noris.Srv.SqlSelect.GetInt32("select count(udah.cislo_subjektu) from lcs.transport_polozka tp join " +
                Cyvelin.Srv.Globals.GetUDAtableName(445) + " udah on udah.cislo_subjektu  = tp.cislo_subjektu where isnull(udah.wms_stav_baleni,'Z')<>'U' and tp.cs_sk_polozka  =" + Noris.Srv.Format.ToSql(vydejka)) == 0;
        }

        /// <summary>
        /// Callback for one group of source packages sharing a folder number; it closes the whole
        /// group in one nested run.
        /// </summary>
        private void UzavriTransportBaleniPodlePoradace(Noris.Srv.DsGroupVisitor.DsGroupEventArgs e)
        {
            Noris.Srv.Int32Array idMainRz = new Noris.Srv.Int32Array();

            //každá skupina je unikátní podle sloupce cislo_poradace
            int cisloPoradace = Noris.Srv.Datastore.GetItemInt32(e.View[e.StartGroup].Row, "cislo_poradace");

            // StartGroup and EndGroup are both inclusive indexes into e.View.
            for (int i = e.StartGroup; i <= e.EndGroup; i++)
                idMainRz.Add(Noris.Srv.Datastore.GetItemInt32(e.View[i].Row, "zdroj"));

            // Creates a nested run of close_transport_package for class 445 in the group's folder,
            // with this run as the parent passed to Initialize. The print flag is copied from the
            // group's UserData.
            Noris.Srv.INrsCowley cwl = Noris.Srv.NrsCowley.GetCowley(445, "close_transport_package", cisloPoradace, true);
            cwl.Initialize(idMainRz, this);
            cwl.UserData.Add("tisk_sablon", e.UserData["tisk_sablon"]);
            cwl.ParamsOK = true;
            cwl.Run();
        }

        /// <summary>
        /// Prints the three document kinds, slips, invoices and packages, each only when its
        /// template parameter is above 0. Each uses its own printer and copy count, with a default
        /// of 1 copy, and the same warehouse for all.
        /// </summary>
        private void _TiskDokladu(Noris.Srv.Int32Array balenikTisku, Noris.Srv.Int32Array vydejkykTisku, Noris.Srv.Int32Array fakturyKTisku, int sklad)
        {
            int sabVyd = Params.GetItemInt32(0, "sablona_vydejka", 0);
            int sabFa = Params.GetItemInt32(0, "sablona_faktura", 0);
            int sabBal = Params.GetItemInt32(0, "sablona_baleni", 0);

            string tisk;
            int kopie;

            if (sabVyd > 0)
            {
                tisk = Params.GetItemString(0, "tiskarna_vydejka");
                kopie = Params.GetItemInt32(0, "pocet_kopii_vydejka", 1);
                WmsGlobals.TiskDokladu(this, vydejkykTisku, sabVyd, tisk, kopie, sklad: sklad);
            }
            if (sabFa > 0)
            {
                tisk = Params.GetItemString(0, "tiskarna_faktura");
                kopie = Params.GetItemInt32(0, "pocet_kopii_faktura", 1);
                WmsGlobals.TiskDokladu(this, fakturyKTisku, sabFa, tisk, kopie, sklad: sklad);
            }
            if (sabBal > 0)
            {
                tisk = Params.GetItemString(0, "tiskarna_baleni");
                kopie = Params.GetItemInt32(0, "pocet_kopii_baleni", 1);
                WmsGlobals.TiskDokladu(this, balenikTisku, sabBal, tisk, kopie, sklad: sklad);
            }

        }

        protected override void FormCodeTable(object dataForm, Noris.UI.DataForm.CodeTableEventArgs e)
        {
            WmsGlobals.FillPrinters(e);
        }

        /// <summary>
        /// Switching slip realization off (empty or "N") also clears the invoice expression and its
        /// name, because invoices are generated only inside slip realization.
        /// </summary>
        protected override void ItemChangedAfter(Noris.Srv.ItemChangedEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "realizovat_vydejky":
                    if (string.IsNullOrEmpty(e.NewValue) || e.NewValue == "N")
                    {
                        Params.SetItem(0, "generovat_fakturu_vyraz", null);
                        Params.SetItem<string>(0, "generovat_fakturu_vyraz_nazev", String.Empty);
                    }
                    break;
            }
        }

        /// <summary>
        /// Limits the template browse for the three template parameters to templates of type "F"
        /// whose class number matches the parameter. For example, sablona_vydejka filters on class
        /// 211, sablona_baleni on 445, and sablona_faktura on 65.
        /// </summary>
        protected override void RelationFill(Noris.Srv.RelationFillEventArgs e)
        {
            int classNumber = 0;
            switch (e.RelationData.RelationColumnName)
            {
                case "sablona_faktura":
                case "sablona_vydejka":
                case "sablona_baleni":
                    classNumber = e.RelationData.RelationColumnName == "sablona_baleni" ? 445 : 
                        (e.RelationData.RelationColumnName == "sablona_vydejka" ? 211 : 65);
                    e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6252, "lcs.template.cislo_tridy", "=", classNumber);
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.template.typ", "=", "F");
                    break;
            }
        }

        /// <summary>
        /// For each template set above 0, a printer and a copy count above 0 are required. All
        /// failures are collected and reported together in one error.
        /// </summary>
        protected override void CheckParams(CheckParamsEventArgs e)
        {
            MessageContainer msg = new MessageContainer();
            if (Params.GetItemInt32(0, "sablona_baleni", 0) > 0)
            {
                if (string.IsNullOrEmpty(Params.GetItemString(0, "tiskarna_baleni")))
                    msg.Add("Tiskárna u šablony pro balení není zadána.");
                if (!(Params.GetItemInt32(0, "pocet_kopii_baleni") > 0))
                    msg.Add("Počet kopií pro tisk šablony balení musí být větší než 0");
            }

            if (Params.GetItemInt32(0, "sablona_vydejka", 0) > 0)
            {
                if (string.IsNullOrEmpty(Params.GetItemString(0, "tiskarna_vydejka")))
                    msg.Add("Tiskárna u šablony pro výdejku není zadána.");

                if (!(Params.GetItemInt32(0, "pocet_kopii_vydejka") > 0))
                    msg.Add("Počet kopií pro tisk šablony výdejky musí být větší než 0");
            }

            if (Params.GetItemInt32(0, "sablona_faktura", 0) > 0)
            {
                if (string.IsNullOrEmpty(Params.GetItemString(0, "tiskarna_faktura")))
                    msg.Add("Tiskárna u šablony pro fakturu není zadána.");

                if (!(Params.GetItemInt32(0, "pocet_kopii_faktura") > 0))
                    msg.Add("Počet kopií pro tisk šablony faktury musí být větší než 0");
            }

            if (msg.Count > 0)
                Message.Error(msg);
        }

    }
}

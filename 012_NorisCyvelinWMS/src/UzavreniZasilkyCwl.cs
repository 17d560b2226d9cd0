/*
 * Closes packed shipments and handles everything that follows from that, one shipment record at a
 * time. Init and UzavreniZasilky read the warehouse, the current WMS document and the documents to
 * link, either from service-gate datastores or from UserData, into fields shared by all later
 * steps. Each record gets its own transaction in which _UzavreniZasilkySingle checks the state,
 * links documents, stores the new state, realizes the linked documents, issues invoices and, when
 * configured, registers the parcel through BalikoBot and prints its label. After the transaction
 * is marked complete, _TiskDokladu prints the collected documents. PrepareBalikobotEvent and
 * UzavreniZasilkyAfterEvent let other code hook into this path.
 */
using Noris.Repo;
using static Noris.Repo.Classes;
using Noris.Srv;
using Noris.Srv.ServiceGate;
using Noris.UI.DataForm;
using System;
using System.Collections.Generic;
using System.Data;

namespace Noris.Cyvelin.WMS
{
    public class UzavreniZasilkyCwl : NrsCowley
    {
        #region Events
        #region UzavreniZasilkyAfter

        /// <summary>
        /// Data pro UzavreniZasilkyAfterEventHandler
        /// </summary>
        public class UzavreniZasilkyAfterDocumentEventArgs : System.EventArgs
        {
            /// <summary>
            /// Zasilka
            /// </summary>
            public int Zasilka { get; set; }
            /// <summary>
            /// Ids of linked documents that _UzavreniZasilkySingle counted as fully packed and,
            /// when realization is on, realized through the "realizuj" run on class
            /// odberatel_sk_hlavicka_211.
            /// </summary>
            public Int32Array ZabaleneVydejky { get; set; }
            /// <summary>
            /// Ids of linked documents handled by the "RealizaceSmlouvy" run on class
            /// smlouva_o_vypujcovani_214.
            /// </summary>
            public Int32Array ZabaleneZapujcky { get; set; }
            /// <summary>
            /// Ids taken from the third query, which is only filled in header packaging mode "H".
            /// They are realized with "realizuj" and realize_entriesless_doc = "A".
            /// </summary>
            public Int32Array ZabalenePoptavky { get; set; }
            /// <summary>
            /// Ids from the ResultSet of each "vystav_fakturu_vyd" run. The constructor's
            /// vystaveneFaktury argument feeds it.
            /// </summary>
            public Int32Array ZystaveneFaktury { get; set; }

            /// <summary>
            /// Built once per shipment at the end of _UzavreniZasilkySingle and handed to
            /// UzavreniZasilkyAfterEvent. The arrays passed in are stored as they are.
            /// </summary>
            public UzavreniZasilkyAfterDocumentEventArgs(
                int zasilka,
                Int32Array zabaleneVydejky,
                Int32Array zabaleneZapujcky,
                Int32Array zabalenePoptavky,
                Int32Array vystaveneFaktury
                )
            {
                this.Zasilka = zasilka;
                this.ZabaleneVydejky = zabaleneVydejky;
                this.ZabaleneZapujcky = zabaleneZapujcky;
                this.ZabalenePoptavky = zabalenePoptavky;
                this.ZystaveneFaktury = vystaveneFaktury;
            }
        }
        /// <summary>
        /// Handler signature for the event raised after a shipment in state 10 has been processed.
        /// It is still inside that shipment's transaction, because SetComplete comes only after
        /// _UzavreniZasilkySingle returns.
        /// </summary>
        public delegate void UzavreniZasilkyAfterEventHandler(object sender, UzavreniZasilkyAfterDocumentEventArgs e);
        /// <summary>
        /// Raised at most once per shipment, and only when the shipment was in state 10. Shipments
        /// skipped by the state check never raise it.
        /// </summary>
        public event UzavreniZasilkyAfterEventHandler UzavreniZasilkyAfterEvent;
        #endregion
        #region PrepareBalikobot
        /// <summary>
        /// Handler receives the open shipment instance rather than its id, so it can change bb_
        /// fields that BalikobotAdd then reads from the same Master row.
        /// </summary>
        public delegate void PrepareBalikobotEventHandler(object sender, INrsInstance inst);
        /// <summary>
        /// Raised only when the shipment's wms_balikobot is greater than 0, directly before
        /// BalikobotAdd.
        /// </summary>
        public event PrepareBalikobotEventHandler PrepareBalikobotEvent;
        #endregion
        #endregion
        #region Fields
        /// <summary>
        /// Warehouse number used to resolve printer names. It is set in Init, may be overridden by
        /// UserData in UzavreniZasilky and, if still 0, is read from the first record's sklad
        /// attribute.
        /// </summary>
        private int _sklad;
        #endregion
        #region Init, Check
        /// <summary>
        /// Fills the shared fields from one of two sources. The service gate's datastores take
        /// precedence; UserData is read only when there is no service-gate input.
        /// </summary>
        protected override void Init(InitEventArgs e)
        {
            // Outside configuration mode at least one record is required; UzavreniZasilky later
            // reads RecordNumbers[0] and relies on this.
            if (!ConfigMode && RecordNumbers.Count < 1)
                Message.Error("GatWMS022087");

            if (ServiceGateInputUserData != null)
            {
                List<Datastore> dss = ServiceGateInputUserData.GetDatastores();
                if (dss.Count > 0)
                {
                    foreach (Datastore ds in dss)
                    {
                        // Only row 0 of the "params" table is read, and each column is optional,
                        // so a missing column leaves the field at its current value.
                        if (ds.TableName.Equals("params"))
                        {
                            if (ds.Columns.Contains("sklad"))
                                _sklad = ds.GetItemInt32(0, "sklad", 0);
                            if (ds.Columns.Contains("wms_doklad"))
                                this.WmsDoklad = ds.GetItemInt32(0, "wms_doklad", 0);
                        }
                        if (ds.TableName.Equals("documents"))
                        {
                            // Every row of the "documents" table contributes the value in its
                            // first column; these ids are appended to whatever _skDoklady already
                            // holds.
                            foreach (DataRow dr in ds.Rows)
                                _skDoklady.Add(Datastore.GetItemInt32(dr, 0));
                        }
                    }
                }
            }
            else
            {
                if (this.UserData.ContainsKey("sklad"))
                    _sklad = this.UserData.GetInt32("sklad", 0);
                if (this.UserData.ContainsKey("wms_doklad"))
                    this.WmsDoklad = this.UserData.GetInt32("wms_doklad", 0);
                // Unlike the datastore path, which appends, this replaces _skDoklady with the
                // array stored in UserData.
                if (this.UserData.ContainsKey("documents"))
                    _skDoklady = (Int32Array)this.UserData.Get("documents", null);
            }
        }

        /// <summary>
        /// The invoice-series expression is mandatory whenever an invoice-generation expression is
        /// set. For example, generovat_fakturu_vyraz = 5 with poradac_faktur_vyraz = 0 is rejected
        /// here, so the invoice loop normally never reaches its own GatWMS022354 error.
        /// </summary>
        protected override void CheckParams(CheckParamsEventArgs e)
        {
            int sqlGenVyraz = this.Params.GetItemInt32(0, "generovat_fakturu_vyraz", 0);
            int sqlPoradac = this.Params.GetItemInt32(0, "poradac_faktur_vyraz", 0);
            if (sqlGenVyraz > 0 && sqlPoradac <= 0)
                Message.Error("GatWMS022324");
        }
        #endregion

        #region UzavreniZasilky
        /// <summary>
        /// Document ids linked to every shipment of the run, not to one specific shipment. With
        /// three records and two ids, each of the three shipments gets both links.
        /// </summary>
        private Int32Array _skDoklady = new Int32Array();
        /// <summary>
        /// Id of the WMS document this run belongs to. It is left out of the check for other open
        /// WMS documents on the shipment, and 0 means nothing is left out.
        /// </summary>
        public int WmsDoklad;

        /// <summary>
        /// Runs the whole closing for every selected record and collects the records that succeeded
        /// in ResultSet.
        /// </summary>
        public void UzavreniZasilky()
        {
            // UserData is read again here, so values present in UserData win over those Init took
            // from service-gate datastores.
            if (this.UserData.ContainsKey("wms_doklad"))
                this.WmsDoklad = this.UserData.GetInt32("wms_doklad", 0);
            if (this.UserData.ContainsKey("sklad"))
                _sklad = this.UserData.GetInt32("sklad", 0);
            // Fallback uses the first record only, so with several shipments from different
            // warehouses every one of them prints with the first record's warehouse.
            if (_sklad == 0)
                _sklad = SqlSelect.GetAttributeInt32(NrvNamedClassNumbers.wms_zasilka_22, RecordNumbers[0], "sklad");

            // Each shipment is processed in its own transaction, so a failure in one does not undo
            // the shipments already completed.
            for (int i = 0; i < this.RecordNumbers.Count; i++)
            {
                try
                {
                    DbTransaction.Current.Begin();

                    Int32Array zabaleneVydejky; ;
                    Int32Array zabaleneZapujcky;
                    Int32Array zabalenePoptavky;
                    Int32Array vystaveneFaktury;
                    _UzavreniZasilkySingle(RecordNumbers[i],
                        out zabaleneVydejky, out zabaleneZapujcky, 
                        out zabalenePoptavky, out vystaveneFaktury);

                    // Reached only when _UzavreniZasilkySingle returned without an exception; only
                    // then is the record added to ResultSet.
                    DbTransaction.Current.SetComplete();

                    this.ResultSet.Add(RecordNumbers[i]);

                    // Printing runs after SetComplete, using the lists filled by the out
                    // parameters. For a shipment skipped by the state check those lists are empty
                    // and nothing is printed.
                    _TiskDokladu(zabaleneVydejky, zabaleneZapujcky, zabalenePoptavky, vystaveneFaktury, _sklad);
                }
                catch (NrsException)
                {
                    // At top level a failed shipment is dropped: its transaction ends without
                    // SetComplete, it is left out of ResultSet and the loop continues. Inside a
                    // nested transaction the exception is passed on to the outer transaction
                    // instead.
                    if (DbTransaction.Current.IsNested)
                    {
                        throw;
                    }
                }
                finally
                {
                    // Runs for success and failure alike, so every Begin is paired with one End.
                    DbTransaction.Current.End();
                }

            }
        }

        /// <summary>
        /// Closes one shipment and returns, through the four out arrays, the documents that were
        /// realized and the invoices that were issued.
        /// </summary>
        private void _UzavreniZasilkySingle(int zasilka,
                out Int32Array zabaleneVydejky, out Int32Array zabaleneZapujcky, out Int32Array zabalenePoptavky, out Int32Array vystaveneFaktury)
        {
            // The arrays are created before any check, so the caller always gets non-null and
            // possibly empty lists, even when the state check skips the shipment.
            zabaleneVydejky = new Int32Array();
            zabaleneZapujcky = new Int32Array();
            zabalenePoptavky = new Int32Array();
            vystaveneFaktury = new Int32Array();

            int stav = SqlSelect.GetAttributeInt32(this.RecordNumbersClassNumber, zasilka, "stav_zasilky");

            // Only state 10 is processed; any other state gives a warning and falls through to
            // label printing at the end.
            if (stav != 10)
            {
                Message.WarningWithContext(this.RecordNumbersClassNumber, 0, zasilka, "GatWMS022420",
                    new object[] { EditStyles.GetDisplayValue("stav_zasilky_wms", 10) /* Sbaleno */ });
            }
            else
            {
                // Finds any WMS document not in state 'R' that is linked to this shipment through
                // relation 22694. The shipment id is built into the SQL text through Format.ToSql.
                string sqlWmsDoklad = "select top 1 d.cislo_nonsubjektu " + "\r\n" +
                    "from lcs.wms_doklad_22 d " + "\r\n" +
                    "join lcs.vztahysubjektu vs on vs.cislo_vztahu = 22694 and vs.cislo_subjektu = d.cislo_nonsubjektu " + "\r\n" +
                    "where d.stav <> 'R' and vs.cislo_vztaz_subjektu = " + Format.ToSql(zasilka) + "\r\n";
                // Example: with WmsDoklad = 0 any open linked WMS document blocks the closing;
                // with WmsDoklad = 150, document 150 itself is ignored and only others block it.
                if (this.WmsDoklad != 0)
                    sqlWmsDoklad += "and d.cislo_nonsubjektu <> " + Format.ToSql(this.WmsDoklad);

                if (SqlSelect.GetInt32(sqlWmsDoklad) > 0)
                    Message.ErrorWithContext(NrvNamedClassNumbers.wms_zasilka_22, 0, zasilka, "GatWMS022323");

                using (INrsInstance zasilkaInst = NrsInstance.GetInstance(NrvNamedClassNumbers.wms_zasilka_22))
                {
                    zasilkaInst.Retrieve(zasilka);
                    // The relation type depends on the linked document's class: 22431 for
                    // odberatel_sk_hlavicka_211 documents, 22721 for all others.
                    foreach (int docToLink in _skDoklady)
                    {
                        int classNoteRelation = 22721;
                        if (SqlSelect.GetClassNumber(docToLink) == NrvNamedClassNumbers.odberatel_sk_hlavicka_211)
                            classNoteRelation = 22431;

                        zasilkaInst.MasterRelations.AddRelation(classNoteRelation, docToLink, RelationSide.Right);
                    }
                    // Attribute overrides from the service gate are applied only when exactly one
                    // record is processed, so they cannot be copied onto several shipments at
                    // once.
                    if (this.RecordNumbers.Count == 1 && ServiceGateInputUserData != null)
                    {
                        List<Datastore> dss = ServiceGateInputUserData.GetDatastores();
                        if (dss.Count > 0)
                        {
                            foreach (Datastore ds in dss)
                            {
                                if (ds.TableName.Equals("attributes") && ds.RowCount() > 0)
                                {
                                    // Only row 0 is used. Relation columns are written as integer
                                    // relation targets (0 when empty); all other columns are
                                    // copied as raw values into the column of the same name.
                                    foreach (DataColumn col in ds.Columns)
                                    {
                                        if (Relations.IsRelationColumn(zasilkaInst.ClassNumber, col.ColumnName))
                                            zasilkaInst.DataContainer.SetRelation(zasilkaInst.Master, 0, col.ColumnName, ds.GetItemInt32(0, col.ColumnName, 0));
                                        else
                                            zasilkaInst.DataContainer.SetItem(zasilkaInst.Master, 0, col.ColumnName, ds.Rows[0][col]);
                                    }
                                }
                            }
                        }
                    }
                    // The new state 20 and the links added above are stored before the queries
                    // below, which read the relation tables and so must see the links just added
                    // from _skDoklady.
                    zasilkaInst.DataContainer.SetItem(zasilkaInst.Master, 0, "stav_zasilky", 20);
                    zasilkaInst.Update();

                    // Realization is on unless the parameter holds a value other than "A"; a
                    // missing value counts as "A".
                    bool realizaceDokladu = this.Params.GetItemString(0, "realizovat_doklady", "A") == "A";
                    // Documents linked through relation 22431 whose header stav is not '1'.
                    string sql = "select vs.cislo_subjektu from lcs.vztahysubjektu vs join lcs.sk_hlavicka h on h.cislo_subjektu = vs.cislo_subjektu where h.stav<>'1' and vs.cislo_vztahu=22431 and vs.cislo_vztaz_subjektu=" + Format.ToSql(zasilka);
                    Int32Array ids;
                    int count = SqlSelect.GetInt32Array(sql, out ids);
                    // In item packaging mode "P" a document counts as packed only if none of its
                    // items still marked balit = 'A' has an empty baleni. Example: two such items,
                    // one still without baleni, gives a warning (when realization is on) and the
                    // document is not realized.
                    if (this.Params.GetItemString(0, "typ_baleni", "H") == "P")//its the item packaging, they need to be processed separately
                    {
                        for (int i = 0; i < count; i++)
                        {
                            // Non-stock and kit items are linked to the shipment first, so they
                            // are attached even when the document itself is not yet fully packed.
                            _NavazZasilkuNaNeskladovePolozky(ids[i], zasilka);

                            sql = "select top 1 p.cislo_objektu from lcs.sk_polozka_baleni_22 p where p.baleni is null and p.balit = 'A' and p.cislo_subjektu=" + Format.ToSql(ids[i]);
                            if (SqlSelect.GetInt32(sql) == 0)//no unpackaged items means the document woudl complete packaging
                                zabaleneVydejky.Add(ids[i]);
                            else if (realizaceDokladu)
                                Message.WarningWithContext(NrvNamedClassNumbers.odberatel_sk_hlavicka_211, 0, ids[i], "GatWMS022322",
                                    new object[] { SqlSelect.GetReference(ids[i]) });
                        }
                    }
                    else
                        zabaleneVydejky.AddRange(ids);

                    //repeat for the rental contracts
                    sql = "select vs.cislo_subjektu from lcs.vztahysubjektu vs join lcs.sk_hlavicka h on h.cislo_poradace = 22168 and h.cislo_subjektu = vs.cislo_subjektu where h.stav='0' and vs.cislo_vztahu=22721 and vs.cislo_vztaz_subjektu=" + Format.ToSql(zasilka);
                    count = SqlSelect.GetInt32Array(sql, out ids);
                    if (this.Params.GetItemString(0, "typ_baleni", "H") == "P")//its the item packaging, they need to be processed separately
                    {
                        for (int i = 0; i < count; i++)
                        {
                            _NavazZasilkuNaNeskladovePolozky(ids[i], zasilka);

                            sql = "select top 1 p.cislo_objektu from lcs.sk_polozka_baleni_22 p where p.baleni is null and p.balit = 'A' and p.cislo_subjektu=" + Format.ToSql(ids[i]);
                            if (SqlSelect.GetInt32(sql) == 0)//no unpackaged items means the document woudl complete packaging
                                zabaleneZapujcky.Add(ids[i]);
                            else if (realizaceDokladu)
                                Message.WarningWithContext(NrvNamedClassNumbers.smlouva_o_vypujcovani_214, 0, ids[i], "GatWMS022321",
                                    new object[] { SqlSelect.GetReference(ids[i]) });
                        }
                    }
                    else
                        zabaleneZapujcky.AddRange(ids);

                    //repeat for the offers
                    sql = "select vs.cislo_subjektu from lcs.vztahysubjektu vs join lcs.sk_hlavicka h on h.cislo_poradace <> 22168 and h.cislo_subjektu = vs.cislo_subjektu where h.stav='0' and vs.cislo_vztahu=22721 and vs.cislo_vztaz_subjektu=" + Format.ToSql(zasilka);
                    // Documents linked through 22721 that are outside series 22168. They are taken
                    // only in header mode "H"; in "P" mode, or with any other value, this list
                    // stays empty.
                    count = SqlSelect.GetInt32Array(sql, out ids);
                    if (this.Params.GetItemString(0, "typ_baleni", "H") == "H")
                    {
                        zabalenePoptavky.AddRange(ids);
                    }
                    // now we create everything
                    if (realizaceDokladu)
                    {
                        foreach (int vydejka in zabaleneVydejky)
                        {
                            // Each document gets its own run, created in that document's folder.
                            // The "WMS" flag is set in UserData before Initialize.
                            using (INrsCowley realizuj = NrsCowley.GetCowley(NrvNamedClassNumbers.odberatel_sk_hlavicka_211, "realizuj",
                                SqlSelect.GetFolderNumber(vydejka), true))
                            {
                                realizuj.UserData.Add("WMS", true);
                                realizuj.Initialize(vydejka, this);
                                realizuj.ParamsOK = true;
                                realizuj.Run();
                            }
                        }

                        foreach (int zapujcka in zabaleneZapujcky)
                        {
                            // Unlike the other two loops, this run gets no "WMS" flag in UserData.
                            using (INrsCowley realizuj = NrsCowley.GetCowley(NrvNamedClassNumbers.smlouva_o_vypujcovani_214, "RealizaceSmlouvy",
                                SqlSelect.GetFolderNumber(zapujcka), true))
                            {
                                realizuj.Initialize(zapujcka, this);
                                realizuj.ParamsOK = true;
                                realizuj.Run();
                            }
                        }

                        foreach (int poptavka in zabalenePoptavky)
                        {
                            // Same class as the previous loop but the "realizuj" function.
                            // realize_entriesless_doc = "A" is set after Initialize and before
                            // Run.
                            using (INrsCowley realizuj = NrsCowley.GetCowley(NrvNamedClassNumbers.smlouva_o_vypujcovani_214, "realizuj",
                                SqlSelect.GetFolderNumber(poptavka), true))
                            {
                                realizuj.UserData.Add("WMS", true);
                                realizuj.Initialize(poptavka, this);
                                realizuj.Params.SetItem(0, "realize_entriesless_doc", "A");
                                realizuj.ParamsOK = true;
                                realizuj.Run();
                            }
                        }
                    }

                    //here we create the invoices
                    foreach (int vydejka in zabaleneVydejky)
                    {
                        int sqlGenVyraz = this.Params.GetItemInt32(0, "generovat_fakturu_vyraz", 0);
                        if (sqlGenVyraz > 0)
                        {
                            if (SqlSelect.GetInt32(Cyvelin.Srv.SqlVyrazInst.GetBoolForSubject(sqlGenVyraz, vydejka)) > 0)
                            {
                                int sqlPoradac = this.Params.GetItemInt32(0, "poradac_faktur_vyraz", 0);
                                if (sqlPoradac > 0)
                                {
                                    // The invoice series is computed per document. A result of 0
                                    // gives a warning and skips only this document, so other
                                    // documents can still be invoiced.
                                    int poradac = SqlSelect.GetInt32(Cyvelin.Srv.SqlVyrazInst.GetSelectForSubject(sqlPoradac, vydejka));
                                    if (poradac == 0)
                                    {
                                        Message.Warning("GatWMS022320", SqlSelect.GetName(vydejka));
                                        continue;
                                    }

                                    //is there not a related sales order, which could combine this sales note to form an invoice?
                                    sql =
                                    @"SELECT DISTINCT h.cislo_subjektu souvisejici FROM lcs.vztahysubjektu v2 " + "\r\n" +
                                    @"JOIN lcs.vztahysubjektu v1 ON v1.cislo_vztahu = 195 and v2.cislo_subjektu = v1.cislo_subjektu" + "\r\n" +
                                    @"JOIN lcs.sk_hlavicka h ON v1.cislo_vztaz_subjektu = h.cislo_subjektu and h.stav = '1'" + "\r\n" +
                                    @"LEFT OUTER JOIN lcs.vztahysubjektu vs3 ON vs3.cislo_vztahu = 5329 and vs3.cislo_vztaz_subjektu = h.cislo_subjektu" + "\r\n" +
                                    @"WHERE v2.cislo_vztahu = 195 and vs3.cislo_subjektu is null and v2.cislo_vztaz_subjektu=" + Format.ToSql(vydejka);
                                    Int32Array relatedOrders;
                                    SqlSelect.GetInt32Array(sql, out relatedOrders);
                                    // Adds the document itself only if it is not already listed.
                                    // The list therefore holds at least one id, and the following
                                    // check always passes.
                                    relatedOrders.AddWhenNotExists(vydejka);

                                    if (relatedOrders.Count > 0)
                                    {
                                        using (INrsCowley fakturuj = NrsCowley.GetCowley(NrvNamedClassNumbers.odberatel_sk_hlavicka_211, "vystav_fakturu_vyd",
                                            SqlSelect.GetFolderNumber(vydejka), true))
                                        {
                                            // All related headers go into one run with
                                            // jedna_faktura = "A", and the ids in its ResultSet
                                            // are collected as issued invoices for printing.
                                            fakturuj.Initialize(relatedOrders, this);
                                            fakturuj.Params.SetItem(0, "poradac_faktur", poradac);
                                            fakturuj.Params.SetItem(0, "jedna_faktura", "A");
                                            fakturuj.ParamsOK = true;
                                            fakturuj.Run();

                                            vystaveneFaktury.AddRange(fakturuj.ResultSet);
                                        }
                                    }
                                }
                                else
                                    Message.Error("GatWMS022354");
                            }
                            else
                                Message.InfoWithContext(SqlSelect.GetClassNumber(vydejka), 0, vydejka, "GatWMS022369");
                        }
                    }

                    // Read from the instance still held in memory, so a value set through the
                    // service-gate attributes above is taken into account.
                    int balikobot = zasilkaInst.Master.GetItemInt32(0, "wms_balikobot", 0);
                    if (balikobot > 0)
                    {
                        this.PrepareBalikobotEvent?.Invoke(this, zasilkaInst);
                        BalikobotAdd(zasilkaInst, balikobot);
                    }

                    // BalikobotAdd writes the bb_ result fields and possibly bb_vs into the Master
                    // row, so the second Update stores them.
                    if (zasilkaInst.HasChanges)
                        zasilkaInst.Update();
                }

                this.UzavreniZasilkyAfterEvent?.Invoke(this,
                    new UzavreniZasilkyAfterDocumentEventArgs(zasilka, zabaleneVydejky, zabaleneZapujcky, zabalenePoptavky, vystaveneFaktury));
            }

            // Runs for every shipment, including those skipped by the state check. The URL is read
            // through SQL, so a label URL just stored by the Update above is seen here.
            string labelUrl = SqlSelect.GetAttributeString(NrvNamedClassNumbers.wms_zasilka_22, zasilka, "bb_label_url");
            if (!string.IsNullOrEmpty(labelUrl))
            {
                string tiskarna = this.Params.GetItemString(0, "tiskarna_stitku", "");
                if (!string.IsNullOrEmpty(tiskarna))
                {
                    // The fixed copy count (default 1) is replaced by the expression's result when
                    // an expression is set; a result of 0 or less means the label is not printed.
                    int pocetKopii = this.Params.GetItemInt32(0, "pocet_kopii_stitku", 1);
                    int sqlPocetKopii = this.Params.GetItemInt32(0, "vyraz_pocet_kopii_stitku", 0);
                    if (sqlPocetKopii > 0)
                        pocetKopii = SqlSelect.GetInt32(Cyvelin.Srv.SqlVyrazInst.GetSelectForSubject(sqlPocetKopii, zasilka));

                    if (pocetKopii > 0)
                    {
                        string nazev = Message.GetMessage("GatWMS023277");
                        // Passes the run's warehouse to TiskBbStitku, which then maps the label
                        // printer through WmsGlobals.GetPrinterName.
                        TiskBbStitku(labelUrl, tiskarna, pocetKopii, nazev, _sklad, null);
                    }
                }
            }
        }

        /// <summary>
        /// Prida parcel z WMS do Balikobota
        /// </summary>
        public static void BalikobotAdd(Noris.Srv.INrsInstance inst, int balikobot)
        {
            // The carrier code forms the first part of the endpoint path ("<carrier>/add"), so an
            // empty value is reported as an error before any request is sent.
            string dopravce = inst.Master.GetItemString(0, "bb_dopravce");
            if (string.IsNullOrEmpty(dopravce))
                Message.Error("GatWMS022993");

            //jestli zasilka neni virtualni (nebyla vytvorena na test/demo balikobot systemu)
            string user = SqlSelect.GetAttributeString(C_WMS_BALIKOBOT, balikobot, "login");
            string pswd = SqlSelect.GetAttributeString(C_WMS_BALIKOBOT, balikobot, "heslo");
            string strReccountInfo = BalikoBot.PostCommand(user, pswd, "/info/whoami", "");
            WhoAmIResponse recountInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<WhoAmIResponse>(strReccountInfo);
            if (recountInfo.status != "200")
                Message.Error("GatWMS022903", recountInfo.status, recountInfo.status_message);
            // Decides how failures inside the try are reported: an error for a live account, a
            // warning otherwise.
            bool recountIsLive = recountInfo.live_account;

            try
            {
                string postCommandFull = dopravce + "/add";

                // A variable symbol is looked up only for cash-on-delivery parcels, and only when
                // bb_vs is still empty.
                if (inst.Master.GetItemDecimal(0, "bb_cod_price", decimal.Zero) > decimal.Zero)
                {
                    string vs = inst.Master.GetItemString(0, "bb_vs");
                    if (string.IsNullOrEmpty(vs))
                    {
                        // Collects the distinct non-empty variable symbols of invoices linked
                        // through 5329 to documents that are linked through 22431 to this
                        // shipment.
                        string sqlVs = "select distinct fv.variabilni_symbol " + "\r\n" +
                            "from lcs.faktura_vydana_hlavicka fv " + "\r\n" +
                            "join lcs.vztahysubjektu vs1 on vs1.cislo_vztahu = 5329 and vs1.cislo_subjektu = fv.cislo_subjektu" + "\r\n" +
                            "join lcs.vztahysubjektu vs2 on vs2.cislo_vztahu = 22431 and vs2.cislo_subjektu = vs1.cislo_vztaz_subjektu" + "\r\n" +
                            "where fv.variabilni_symbol > '' and vs2.cislo_vztaz_subjektu = " + Format.ToSql(inst.RecordNumber);
                        StringArray symboly;
                        int pocetSymbolu = SqlSelect.GetStringArray(sqlVs, out symboly);
                        // The symbol is set only when exactly one is found. Example: two invoices
                        // with different symbols give a warning with "2" and leave bb_vs empty;
                        // zero invoices give "0".
                        if (pocetSymbolu != 1)
                            Message.Warning("GatWMS022994", pocetSymbolu.ToString());
                        else
                            inst.Master.SetItem(0, "bb_vs", symboly[0]);
                    }
                }

                // Dates are sent as yyyy-MM-dd and times as HH:mm. An empty value becomes null,
                // and the same applies to generate_invoice.
                AddRequestPackage package = new AddRequestPackage()
                {
                    eid = inst.RecordNumber.ToString(),
                    rec_name = inst.Master.GetItemString(0, "bb_rec_name"),
                    rec_firm = inst.Master.GetItemString(0, "bb_rec_firm"),
                    rec_phone = inst.Master.GetItemString(0, "bb_rec_phone"),
                    rec_email = inst.Master.GetItemString(0, "bb_rec_email"),
                    rec_street = inst.Master.GetItemString(0, "bb_rec_street"),
                    rec_city = inst.Master.GetItemString(0, "bb_rec_city"),
                    rec_zip = inst.Master.GetItemString(0, "bb_rec_zip"),
                    rec_country = inst.Master.GetItemString(0, "bb_rec_country"), //"CZ",
                    price = inst.Master.GetItem<decimal?>(0, "bb_price"),
                    cod_price = inst.Master.GetItem<decimal?>(0, "bb_cod_price"),
                    cod_currency = inst.Master.GetItemString(0, "bb_cod_currency"), //"CZK",
                    ins_currency = inst.Master.GetItemString(0, "bb_ins_currency"), //"CZK",
                    service_type = inst.Master.GetItemString(0, "bb_service_type"), //"BALIKOVNA_NA_POSTU",
                    weight = inst.Master.GetItem<decimal?>(0, "bb_weight"), //1.5m
                    vs = inst.Master.GetItemString(0, "bb_vs"),
                    real_order_id = inst.Reference,
                    pickup_date = inst.Master.GetItem<DateTime?>(0, "bb_pickup_date").HasValue ? inst.Master.GetItem<DateTime?>(0, "bb_pickup_date").Value.ToString("yyyy-MM-dd") : null, //"2016-06-30",                         
                    delivery_date = inst.Master.GetItem<DateTime?>(0, "bb_delivery_date").HasValue ? inst.Master.GetItem<DateTime?>(0, "bb_delivery_date").Value.ToString("yyyy-MM-dd") : null, //"2016-06-30",                         
                    delivery_time_from = inst.Master.GetItem<DateTime?>(0, "bb_delivery_time_from").HasValue ? inst.Master.GetItem<DateTime?>(0, "bb_delivery_time_from").Value.ToString("HH:mm") : null, //"13:00",
                    delivery_time_to = inst.Master.GetItem<DateTime?>(0, "bb_delivery_time_to").HasValue ? inst.Master.GetItem<DateTime?>(0, "bb_delivery_time_to").Value.ToString("HH:mm") : null, //"13:00",
                    length = inst.Master.GetItem<decimal?>(0, "bb_length"), //30,
                    height = inst.Master.GetItem<decimal?>(0, "bb_height"), //15
                    width = inst.Master.GetItem<decimal?>(0, "bb_width"), //20  
                    services = inst.Master.GetItemString(0, "bb_services"),
                    content = inst.Master.GetItemString(0, "bb_content"),
                    generate_invoice = inst.Master.GetItem<int?>(0, "bb_generate_invoice") != null ? inst.Master.GetItem<int?>(0, "bb_generate_invoice").ToString() : null,
                    reference = inst.Master.GetItemString(0, "bb_reference"),
                    branch_id = inst.Master.GetItemString(0, "bb_branch_id"),
                    volume = inst.Master.GetItemString(0, "bb_volume"),
                    mu_type = inst.Master.GetItemString(0, "bb_mu_type")
                };
                // Is this part of a multi-registration, then we need to correct the eid of the parcel and add a few things
                int vice = inst.Master.GetItemInt32(0, "bb_vicekus_zasilka", 0);
                // In a multi-piece registration the eid becomes the value of bb_vicekus_zasilka
                // instead of this shipment's number, and order_number defaults to 1 when
                // bb_order_number is empty.
                AddRequestPackage addPackageInfo = package;
                if (vice > 0)
                {
                    addPackageInfo.eid = vice.ToString();
                    addPackageInfo.order_number = inst.Master.GetItemInt32(0, "bb_order_number", 1);
                }

                AddRequest request = new AddRequest();
                request.packages.Add(addPackageInfo);

                // The request JSON and the raw response are both logged as info messages before
                // the response is deserialized.
                string str2 = Newtonsoft.Json.JsonConvert.SerializeObject(request);
                Message.Info("GatWMS022941", request.GetType().ToString(), str2.ToString());

                string strResult = BalikoBot.PostCommand(user, pswd, postCommandFull, str2);
                Message.Info("GatWMS022942", strResult.ToString());
                AddResponse response = Newtonsoft.Json.JsonConvert.DeserializeObject<AddResponse>(strResult);
                // Any status not starting with "2" is an error. One line is collected for the
                // status, then one for each attribute error of each returned package, and all of
                // them are reported together.
                if (!response.status.StartsWith("2"))
                {
                    MessageContainer mc = new MessageContainer();
                    mc.Add("Neúspěšné zakončení přidání zásilky: %0: %1", response.status, BalikobotResponse.GetReturnCodeText(response.status));
                    foreach (AddResponsePackage responsePkg in response.packages)
                    {
                        foreach (AddResponsePackageError responsePkgError in responsePkg.errors)
                        {
                            mc.Add("Chyba %0 atributu '%1': %2.", responsePkgError.type, responsePkgError.attribute, responsePkgError.message);
                        }
                    }
                    Message.Error(mc);
                }
                else
                {
                    // A 2xx status other than "200" gives a warning, but the returned identifiers
                    // are stored anyway.
                    if (response.status != "200")
                        Message.Warning("GatWMS022995", response.status, BalikobotResponse.GetReturnCodeText(response.status));
                    // Only the first returned package is read, which matches the single package
                    // sent in the request.
                    inst.Master.SetItem(0, "bb_eid", response.packages[0].eid);
                    inst.Master.SetItem(0, "bb_order_number", response.packages[0].order_number);
                    inst.Master.SetItem(0, "bb_carrier_id", response.packages[0].carrier_id);
                    inst.Master.SetItem(0, "bb_package_id", response.packages[0].package_id);
                    inst.Master.SetItem(0, "bb_label_url", response.packages[0].label_url);
                    inst.Master.SetItem(0, "bb_track_url", response.packages[0].track_url);
                    inst.Master.SetItem(0, "bb_customs_url", response.packages[0].customs_url);

                    Message.InfoWithContext(NrvNamedClassNumbers.wms_zasilka_22, 0, inst.RecordNumber, "GatWMS023309");
                }
                // The carrier id becomes the shipment's name only when the name is empty, so an
                // existing name is kept.
                if (string.IsNullOrEmpty(inst.Name)
                    && !inst.Master.IsNull(0, "bb_carrier_id"))
                    inst.Name = inst.Master.GetItemString(0, "bb_carrier_id");
            }
            catch (Exception ex)
            {
                // Example: a failed add on a test account only warns, so the rest of the closing
                // goes on; on a live account it is an error. The full exception text is always
                // added as info.
                if (recountIsLive)
                    Message.Error("GatWMS022996", ex.Message);
                else
                    Message.Warning("GatWMS022996", ex.Message);
                Message.Info("GatWMS022996", ex.ToString());
            }
        }

        /// <summary>
        /// Downloads the label PDF into a temporary file, prints it through the "print_pdf_file"
        /// run and then deletes the file.
        /// </summary>
        public static void TiskBbStitku(string labelUrl, string printer, int pocetKopii, string nazev, int sklad, object caller = null)
        {
            bool downloaded = false;
            string localFile = Files.GetTempFileName("", "PDF", false, true);

            try
            {
                using (System.Net.WebClient wc = new System.Net.WebClient())
                {
                    // If the download fails, only a warning is given and the print step is
                    // skipped.
                    wc.DownloadFile(labelUrl, localFile);
                }
                downloaded = true;
            }
            catch (Exception ex)
            {
                Message.Warning("GatWMS022997", nazev, labelUrl, ex.Message);
            }

            if (downloaded)
            {
                try
                {
                    // With a positive warehouse number the configured printer name is mapped
                    // through WmsGlobals.GetPrinterName; with 0 the name is used as it is.
                    if (sklad > 0)
                        printer = WmsGlobals.GetPrinterName(printer, sklad);

                    using (INrsCowley tiskDle = NrsCowley.GetCowley(NrvNamedClassNumbers.pocitac_13, "print_pdf_file", 0, true))
                    {
                        // Initialized with an empty record list; the file, printer and copy count
                        // are all passed as parameters.
                        tiskDle.Initialize(new Int32Array(), caller);
                        tiskDle.Params.SetItem(0, "server_file", localFile);
                        tiskDle.Params.SetItem(0, "printer", printer);
                        tiskDle.Params.SetItem(0, "copies", pocetKopii);
                        tiskDle.ParamsOK = true;
                        tiskDle.Run();
                        Message.Warning("GatWMS022998", nazev, printer);
                    }
                }
                catch (Exception ex)
                {
                    // Only a warning, as for a paper that could not be downloaded: the carrier
                    // already has the parcel or order, so the work before must not roll back.
                    Message.Warning("GatWMS023282", nazev, printer, ex.ToString());
                }
            }

            try
            {
                // The temporary file is removed whether or not it was downloaded or printed, and
                // any error while deleting is ignored.
                System.IO.File.Delete(localFile);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Prints each document of the four lists separately with a template chosen per kind;
        /// without a "tiskarna" parameter nothing is printed.
        /// </summary>
        private void _TiskDokladu(Int32Array vydejkyKTisku, Int32Array zapujckyKTisku, Int32Array poptavkyKTisku, Int32Array fakturyKTisku, int sklad)
        {
            string tiskarna = this.Params.GetItemString(0, "tiskarna", null);
            if (!string.IsNullOrEmpty(tiskarna))
            {
                int valueId;
                int pocetKopii;
                int sqlId;
                string jazyk = null;

                foreach (int vydejka in vydejkyKTisku)
                {
                    // A fixed template wins. The per-document expression is evaluated only when
                    // the fixed template is 0, and a final 0 skips the document.
                    valueId = this.Params.GetItemInt32(0, "sablona_vydejka", 0);
                    if (valueId == 0)
                    {
                        sqlId = this.Params.GetItemInt32(0, "sablona_vydejka_vyraz", 0);
                        if (sqlId > 0)
                        {
                            valueId = SqlSelect.GetInt32(Cyvelin.Srv.SqlVyrazInst.GetSelectForSubject(sqlId, vydejka));
                        }
                    }

                    if (valueId > 0)
                    {
                        // Copies default to 1, an expression result replaces that value, and 0 or
                        // less skips printing.
                        pocetKopii = this.Params.GetItemInt32(0, "pocet_kopii_vydejka", 1);
                        sqlId = this.Params.GetItemInt32(0, "vyraz_pocet_kopii_vydejka", 0);
                        if (sqlId > 0)
                            pocetKopii = SqlSelect.GetInt32(Cyvelin.Srv.SqlVyrazInst.GetSelectForSubject(sqlId, vydejka));

                        if (pocetKopii > 0)
                        {
                            sqlId = this.Params.GetItemInt32(0, "vyraz_jazyk_vydejka", 0);
                            if (sqlId > 0)
                                jazyk = SqlSelect.GetString(Cyvelin.Srv.SqlVyrazInst.GetSelectForSubject(sqlId, vydejka));

                            // Each call receives a one-element array, so every document is a
                            // separate print job with its own template, copy count and language.
                            WmsGlobals.TiskDokladu(this, new Int32Array(new int[] { vydejka }), valueId, tiskarna, pocetKopii, jazyk, true, sklad);
                        }
                    }
                }

                //zapujcky
                foreach (int vydejka in zapujckyKTisku)
                {
                    valueId = this.Params.GetItemInt32(0, "sablona_zapujcka", 0);
                    if (valueId == 0)
                    {
                        sqlId = this.Params.GetItemInt32(0, "sablona_zapujcka_vyraz", 0);
                        if (sqlId > 0)
                        {
                            valueId = SqlSelect.GetInt32(Cyvelin.Srv.SqlVyrazInst.GetSelectForSubject(sqlId, vydejka));
                        }
                    }

                    if (valueId > 0)
                    {
                        pocetKopii = this.Params.GetItemInt32(0, "pocet_kopii_zapujcka", 1);
                        sqlId = this.Params.GetItemInt32(0, "vyraz_pocet_kopii_zapujcka", 0);
                        if (sqlId > 0)
                            pocetKopii = SqlSelect.GetInt32(Cyvelin.Srv.SqlVyrazInst.GetSelectForSubject(sqlId, vydejka));

                        if (pocetKopii > 0)
                        {
                            sqlId = this.Params.GetItemInt32(0, "vyraz_jazyk_zapujcka", 0);
                            if (sqlId > 0)
                                jazyk = SqlSelect.GetString(Cyvelin.Srv.SqlVyrazInst.GetSelectForSubject(sqlId, vydejka));

                            WmsGlobals.TiskDokladu(this, new Int32Array(new int[] { vydejka }), valueId, tiskarna, pocetKopii, jazyk, true, sklad);
                        }
                    }
                }

                //poptavky
                foreach (int vydejka in poptavkyKTisku)
                {
                    valueId = this.Params.GetItemInt32(0, "sablona_poptavka", 0);
                    if (valueId == 0)
                    {
                        sqlId = this.Params.GetItemInt32(0, "sablona_poptavka_vyraz", 0);
                        if (sqlId > 0)
                        {
                            valueId = SqlSelect.GetInt32(Cyvelin.Srv.SqlVyrazInst.GetSelectForSubject(sqlId, vydejka));
                        }
                    }

                    if (valueId > 0)
                    {
                        pocetKopii = this.Params.GetItemInt32(0, "pocet_kopii_poptavka", 1);
                        sqlId = this.Params.GetItemInt32(0, "vyraz_pocet_kopii_poptavka", 0);
                        if (sqlId > 0)
                            pocetKopii = SqlSelect.GetInt32(Cyvelin.Srv.SqlVyrazInst.GetSelectForSubject(sqlId, vydejka));

                        if (pocetKopii > 0)
                        {
                            sqlId = this.Params.GetItemInt32(0, "vyraz_jazyk_poptavka", 0);
                            if (sqlId > 0)
                                jazyk = SqlSelect.GetString(Cyvelin.Srv.SqlVyrazInst.GetSelectForSubject(sqlId, vydejka));

                            WmsGlobals.TiskDokladu(this, new Int32Array(new int[] { vydejka }), valueId, tiskarna, pocetKopii, jazyk, true, sklad);
                        }
                    }
                }

                foreach (int faktura in fakturyKTisku)
                {
                    //tady se faktury tisknou stejnou sablonou
                    valueId = this.Params.GetItemInt32(0, "sablona_faktura", 0);
                    if (valueId == 0)
                    {
                        sqlId = this.Params.GetItemInt32(0, "sablona_faktura_vyraz", 0);
                        if (sqlId > 0)
                        {
                            valueId = SqlSelect.GetInt32(Cyvelin.Srv.SqlVyrazInst.GetSelectForSubject(sqlId, faktura));
                        }
                    }

                    if (valueId > 0)
                    {
                        pocetKopii = this.Params.GetItemInt32(0, "pocet_kopii_faktura", 1);
                        sqlId = this.Params.GetItemInt32(0, "vyraz_pocet_kopii_faktura", 0);
                        if (sqlId > 0)
                            pocetKopii = SqlSelect.GetInt32(Cyvelin.Srv.SqlVyrazInst.GetSelectForSubject(sqlId, faktura));

                        if (pocetKopii > 0)
                        {
                            sqlId = this.Params.GetItemInt32(0, "vyraz_jazyk_faktura", 0);
                            if (sqlId > 0)
                                jazyk = SqlSelect.GetString(Cyvelin.Srv.SqlVyrazInst.GetSelectForSubject(sqlId, faktura));

                            WmsGlobals.TiskDokladu(this, new Int32Array(new int[] { faktura }), valueId, tiskarna, pocetKopii, jazyk, true, sklad);
                        }
                    }
                }
            }
        }
        #endregion

        #region Navazu polozky ze zasilky na neskladove polozky
        /// <summary>
        /// Links the document's items to the shipment through relation 22432 for
        /// odberatel_sk_hlavicka_211 documents and 22722 for all others. Three queries pick the
        /// items to link.
        /// </summary>
        private void _NavazZasilkuNaNeskladovePolozky(int doklad, int zasilka)
        {
            int dokTrida = SqlSelect.GetClassNumber(doklad);
            int navazanaTrida = dokTrida == NrvNamedClassNumbers.odberatel_sk_hlavicka_211 ? 22432 : 22722;

            string sql;
            // Components (status not '1') whose kit item (status '1') is already linked to this
            // shipment through 22722, 22432 or 7369.
            sql =
                "select distinct komponenta.cislo_objektu " + "\r\n" +
                "from lcs.sk_polozka komplet  " + "\r\n" +
                "join lcs.sk_polozka komponenta on komponenta.cislo_subjektu = komplet.cislo_subjektu and komponenta.souhrn_polozka = komplet.cislo_objektu" + "\r\n" +
                "join lcs.objektsubjekt os on os.cislo_dokladu = komplet.cislo_subjektu and os.cislo_objektu = komplet.cislo_objektu and os.cislo_vztahu in (22722,22432,7369)" + "\r\n" +
                "where komplet.status_dokladu = '1' and komponenta.status_dokladu <> '1'" + "\r\n" +
                "and os.cislo_subjektu = " + Format.ToSql(zasilka) + " and komplet.cislo_subjektu = " + Format.ToSql(doklad);
            Int32Array komplety;
            SqlSelect.GetInt32Array(sql, out komplety);

            // The reverse case: kit items (status not '1') one of whose components (status '1') is
            // already linked to this shipment.
            sql =
                "select distinct komplet.cislo_objektu " + "\r\n" +
                "from lcs.sk_polozka komplet  " + "\r\n" +
                "join lcs.sk_polozka komponenta on komponenta.cislo_subjektu = komplet.cislo_subjektu and komponenta.souhrn_polozka = komplet.cislo_objektu" + "\r\n" +
                "join lcs.objektsubjekt os on os.cislo_dokladu = komponenta.cislo_subjektu and os.cislo_objektu = komponenta.cislo_objektu and os.cislo_vztahu in (22722,22432,7369)" + "\r\n" +
                "where komplet.status_dokladu <> '1' and komponenta.status_dokladu = '1'" + "\r\n" +
                "and os.cislo_subjektu = " + Format.ToSql(zasilka) + " and komplet.cislo_subjektu = " + Format.ToSql(doklad);
            Int32Array kompletovane;
            SqlSelect.GetInt32Array(sql, out kompletovane);

            // Items without a stock card, or whose card type is 'U' or 'S', that are not linked
            // through 22722, 22432 or 7369 to anything.
            sql =
                "select distinct p.cislo_objektu " + "\r\n" +
                "from lcs.sk_polozka p " + "\r\n" +
                "left outer join lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = p.zdroj" + "\r\n" +
                "left outer join lcs.objektsubjekt os on os.cislo_objektu = p.cislo_objektu and os.cislo_vztahu in (22722,22432,7369)" + "\r\n" +
                "where (kks.cislo_subjektu is null or kks.typ_kmen_karta in ('U', 'S')) and os.cislo_dokladu is null and p.cislo_subjektu = " + Format.ToSql(doklad);
            Int32Array polozky;
            SqlSelect.GetInt32Array(sql, out polozky);

            // The document is loaded and updated only when at least one query found something,
            // which avoids a retrieve for documents with nothing to link.
            if (polozky.Count > 0 || komplety.Count > 0 || kompletovane.Count > 0)
            {
                NrsInstance dokInst = (NrsInstance)NrsInstance.GetInstance(dokTrida);
                dokInst.Retrieve(doklad);

                //pripojit komplety a komponenty
                for (int kmpl = 0; kmpl < polozky.Count; kmpl++)
                {
                    // Ids that do not match a loaded entry row are skipped.
                    int idx = dokInst.Entries.FindRow("cislo_objektu=" + polozky[kmpl].ToString());
                    if (idx < 0) continue;
                    dokInst.EntriesRelations.AddRelation(navazanaTrida, zasilka, idx);
                }

                for (int komp = 0; komp < komplety.Count; komp++)
                {
                    int idx = dokInst.Entries.FindRow("cislo_objektu=" + komplety[komp].ToString());
                    if (idx < 0) continue;
                    // For kit and component rows an existing relation of the same type is deleted
                    // first, so the row ends up linked only to this shipment.
                    dokInst.EntriesRelations.DeleteRelations(navazanaTrida, idx);
                    dokInst.EntriesRelations.AddRelation(navazanaTrida, zasilka, idx);
                }

                for (int komp = 0; komp < kompletovane.Count; komp++)
                {
                    int idx = dokInst.Entries.FindRow("cislo_objektu=" + kompletovane[komp].ToString());
                    if (idx < 0) continue;
                    dokInst.EntriesRelations.DeleteRelations(navazanaTrida, idx);
                    dokInst.EntriesRelations.AddRelation(navazanaTrida, zasilka, idx);
                }

                if (dokInst.HasChanges)
                    dokInst.Update();
            }
        }
        #endregion

        #region Prefilling relation selection of the admin
        /// <summary>
        /// Narrows the pick list for each parameter column: templates of type 'F' for the matching
        /// class, and SQL expressions whose data type matches how the code reads their result.
        /// </summary>
        protected override void RelationFill(RelationFillEventArgs e)
        {

            switch (e.RelationData.RelationColumnName)
            {
                case "sablona_vydejka":
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.template.typ", "=", "F");
                    e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6252, "lcs.template.cislo_tridy", "=", NrvNamedClassNumbers.odberatel_sk_hlavicka_211);
                    break;
                case "sablona_faktura":
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.template.typ", "=", "F");
                    e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6252, "lcs.template.cislo_tridy", "=", 65);
                    break;
                case "sablona_zapujcka":
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.template.typ", "=", "F");
                    e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6252, "lcs.template.cislo_tridy", "=", NrvNamedClassNumbers.smlouva_o_vypujcovani_214);
                    break;
                case "sablona_poptavka":
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.template.typ", "=", "F");
                    e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6252, "lcs.template.cislo_tridy", "=", NrvNamedClassNumbers.smlouva_o_vypujcovani_214);
                    break;

                case "generovat_fakturu_vyraz":
                    // The generation expression has to be boolean, because the invoice loop treats
                    // a result greater than 0 as true.
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.sql_vyraz.datatype", "=", DataTypesEnum.Boolean.ToString());
                    e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 22398, "lcs.sql_vyraz.trida", "=", NrvNamedClassNumbers.odberatel_sk_hlavicka_211);
                    break;
                // These expressions are read with SqlSelect.GetInt32 and evaluated against issue
                // documents.
                case "poradac_faktur_vyraz":
                case "sablona_vydejka_vyraz":
                case "vyraz_pocet_kopii_vydejka":
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.sql_vyraz.datatype", "=", DataTypesEnum.Int32.ToString());
                    e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 22398, "lcs.sql_vyraz.trida", "=", NrvNamedClassNumbers.odberatel_sk_hlavicka_211);
                    break;
                case "sablona_poptavka_vyraz":
                case "sablona_zapujcka_vyraz":
                case "vyraz_pocet_kopii_zapujcka":
                case "vyraz_pocet_kopii_poptavka":
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.sql_vyraz.datatype", "=", DataTypesEnum.Int32.ToString());
                    e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 22398, "lcs.sql_vyraz.trida", "=", NrvNamedClassNumbers.smlouva_o_vypujcovani_214);
                    break;
                case "sablona_faktura_vyraz":
                case "vyraz_pocet_kopii_faktura":
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.sql_vyraz.datatype", "=", DataTypesEnum.Int32.ToString());
                    e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 22398, "lcs.sql_vyraz.trida", "=", 65);
                    break;

                case "vyraz_jazyk_vydejka":
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.sql_vyraz.datatype", "=", DataTypesEnum.String.ToString());
                    e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 22398, "lcs.sql_vyraz.trida", "=", NrvNamedClassNumbers.odberatel_sk_hlavicka_211);
                    break;
                case "vyraz_jazyk_poptavka":
                case "vyraz_jazyk_zapujcka":
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.sql_vyraz.datatype", "=", DataTypesEnum.String.ToString());
                    e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 22398, "lcs.sql_vyraz.trida", "=", NrvNamedClassNumbers.smlouva_o_vypujcovani_214);
                    break;
                case "vyraz_jazyk_faktura":
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.sql_vyraz.datatype", "=", DataTypesEnum.String.ToString());
                    e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 22398, "lcs.sql_vyraz.trida", "=", 65);
                    break;
                // The label copy expression is evaluated against the shipment itself, so it is
                // filtered to class wms_zasilka_22.
                case "vyraz_pocet_kopii_stitku":
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.sql_vyraz.datatype", "=", DataTypesEnum.Int32.ToString());
                    e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 22398, "lcs.sql_vyraz.trida", "=", NrvNamedClassNumbers.wms_zasilka_22);
                    break;
            }

            // The base fill runs after the filters have been added, whichever case matched.
            base.RelationFill(e);
        }
        #endregion
        #region FillForm
        /// <summary>
        /// Fills the drop-down lists of the parameter form: printers for both printer fields, and
        /// the two packaging modes that _UzavreniZasilkySingle tests.
        /// </summary>
        protected override void FormCodeTable(object dataForm, CodeTableEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "tiskarna":
                case "tiskarna_stitku":
                    WmsGlobals.FillPrinters(e);
                    break;
                case "typ_baleni":
                    // "H" and "P" are the only values the closing code checks; "H" is header mode
                    // and "P" item mode.
                    e.CodeTable.AddCodeTableItem("H", "Hlavičkové", true);
                    e.CodeTable.AddCodeTableItem("P", "Položkové", true);
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}

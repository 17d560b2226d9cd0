/*
 * Prints documents through WmsGlobals.TiskDokladu with a template, printer, copy count, language
 * and other options. Init gathers the documents, named arguments and attributes from service-gate
 * datastores, from UserData, or from the selected records. CheckParams settles the document class
 * and validates the template, copies and printer. TiskDokladu may first transform the documents
 * into another record set, then prints them either in one call or one by one. In the one-by-one
 * mode it can first write the supplied attributes and an increased print counter into each
 * document, and a print failure becomes a warning instead of ending the run. FormCodeTable,
 * RelationFill and JazykRefresh keep the printer, template and language choices consistent.
 */
using Noris.LCS.Base;
using Noris.Repo;
using Noris.Srv;
using Noris.UI;
using Noris.UI.DataForm;
using System;
using System.Collections.Generic;
using System.Data;

namespace Noris.Cyvelin.WMS
{
    public class TiskDokladuCwl : NrsCowley
    {
        /// <summary>
        /// Trida vybranych dokladu
        /// </summary>
        public int Trida;

        /// <summary>
        /// Doklady k tisku
        /// </summary>
        public Int32Array Doklady = new Int32Array();

        /// <summary>
        /// Set only by TiskDokladuPolozkove, and cleared again when the class has no entries. When
        /// set, document numbers are negated before printing and no attributes are written.
        /// </summary>
        bool _tisknoutPolozkove = false;
        /// <summary>
        /// A one-row datastore: column names are document attribute names, and row 0 holds the
        /// values to write. It starts empty, so by default nothing is written.
        /// </summary>
        Datastore _atributy = new Datastore();
        /// <summary>
        /// Passed unchanged to every print call.
        /// </summary>
        ArgumentList _argumenty = new ArgumentList();
        protected override void Init(InitEventArgs e)
        {
            // Service-gate input takes priority. Datastores are matched by table name
            // ("documents", "arguments", "attributes"), and any other table is ignored.
            if (ServiceGateInputUserData != null)
            {
                List<Datastore> datastores = ServiceGateInputUserData.GetDatastores();

                if (datastores.Count > 0)
                {
                    //doklady
                    foreach (Datastore ds in datastores)
                    {
                        if (ds.TableName.Equals("documents"))
                        {
                            foreach (DataRow r in ds.Rows)
                            {
                                // Only column 0 of each row is taken as a document number.
                                Doklady.Add(Datastore.GetItemInt32(r, 0));
                            }
                        }

                        if (ds.TableName.Equals("arguments"))
                        {
                            foreach (DataColumn c in ds.Columns)
                            {
                                Argument a = new Argument();
                                a.Name = c.ColumnName;
                                // Columns of other types get no Type. Every value comes from row 0
                                // only, so further rows of "arguments" are ignored.
                                if (c.DataType.Name == "Int32" || c.DataType.Name == "Decimal")
                                {
                                    a.Type = "number";
                                }
                                if (c.DataType.Name == "String" || c.DataType.Name == "Char")
                                {
                                    a.Type = "string";
                                }
                                a.Value = ds.Rows[0][c];
                                _argumenty.Add(a);
                            }
                        }
                        if (ds.TableName.Equals("attributes"))
                            _atributy = ds;
                    }
                }
            }
            else
            {
                // pokud nejsme z kostky, chce program WMSPRINT doklady k tisku v USerData
                if (UserData.ContainsKey("documents"))
                {
                    // The casts expect the caller to have stored an Int32Array, an ArgumentList
                    // and a Datastore under these keys. Arguments and attributes are read only
                    // when documents are present.
                    Doklady = (Int32Array)UserData.Get("documents", null);
                    if (UserData.ContainsKey("arguments"))
                        _argumenty = (ArgumentList)UserData.Get("arguments", null);

                    if (UserData.ContainsKey("attributes"))
                        _atributy = (Datastore)UserData.Get("attributes", new Datastore());
                }
                else
                {
                    //z RecordNumbers
                    Doklady = RecordNumbers;
                }
            }
        }

        public void TiskDokladuPolozkove()
        {
            _tisknoutPolozkove = true;
            TiskDokladu();
        }

        /// <summary>
        /// Reads every print setting first. pocet_kopie defaults to 1, and the warning and batch
        /// flags count as true only when exactly "A".
        /// </summary>
        public void TiskDokladu()
        {
            //sablona
            int sablona = Params.GetItemInt32(0, "sablona");
            //pocet kopii
            int pocetKopii = Params.GetItemInt32(0, "pocet_kopie", 1);
            //sklad
            int sklad = Params.GetItemInt32(0, "sklad", 0);
            //warning
            bool warning = Params.GetItemString(0, "warning", "N") == "A";
            //tiskarna
            string tiskarna = Params.GetItemString(0, "tiskarna");
            //jazyk
            string jazyk = Params.GetItemString(0, "jazyk");
            //hromadny tisk
            bool hromadny = Params.GetItemString(0, "hromadny_tisk", "N") == "A";

            //pokud je vybrana transformace, je potreba udelat transformaci dokladu
            string transf = Params.GetItemString(0, "transformace");
            // A non-blank transformation name runs the RecordsTransformation cowley on the
            // documents. Its result set, with duplicates removed, replaces both the document list
            // and the class, and an empty result raises an error message.
            if (!String.IsNullOrWhiteSpace(transf))
            {
                using (INrsCowley cwl = NrsCowley.GetCowley(1271, "RecordsTransformation", 0, true))
                {
                    cwl.UserData.Add("TransformDefinition", transf);

                    cwl.Initialize(Doklady, this);
                    cwl.ParamsOK = true;
                    cwl.Run();

                    if (cwl.ResultSet.Count > 0)
                    {
                        Doklady = cwl.ResultSet;
                        Doklady.RemoveDuplicity();
                        Trida = cwl.ResultSetClass;
                    }
                    else
                        Message.Error("GatWMS022443");
                }
            }

            // Item-level printing needs a class with entries. Otherwise the run falls back to
            // document printing, even when started through TiskDokladuPolozkove.
            if (!Classes.HasEntries(Trida))
                _tisknoutPolozkove = false;

            if (_tisknoutPolozkove)
            {
                for (int i = 0; i < Doklady.Count; i++)
                {
                    // Every number is negated in place, so document 1520 becomes -1520, and the
                    // negated value is what reaches the print call and the warning text. The
                    // attribute update below is skipped in this mode, so Retrieve never receives a
                    // negative number.
                    Doklady[i] = -Doklady[i];
                }
            }

            if (hromadny)
            {
                // In batch mode, one call prints everything and its errors are passed on to the
                // caller.
                WmsGlobals.TiskDokladu(Doklady, sablona, tiskarna, pocetKopii, jazyk, warning, sklad, _argumenty);
            }
            else
            {
                // Each document is printed on its own, so a failing document turns into a warning
                // and the loop goes on to the next.
                foreach (int doc in Doklady)
                {
                    try
                    {
                        //pokud mame nejake atributy k doplneni do dokladu, tak to udelame
                        if (!_tisknoutPolozkove)
                        {
                            //pokud se jedna o seznam skladovebu a jeho sablona ma aktivni evidenci tisku, tak zvysime pocet
                            //tisku o 1
                            bool seznamSablona = Trida == 22351 && SqlSelect.GetAttributeString(20, sablona, "evidovane_tisky", false, "N") == "A";
                            // The document is loaded only when there is something to write: a
                            // counted template or at least one attribute row. Attribute values
                            // from row 0 are set column by column, and the counter then rises by
                            // one, so 3 becomes 4, starting from 0 when empty.
                            if (seznamSablona || _atributy.RowCount() > 0)
                            {
                                //provedeni updatu dokladu
                                using (INrsInstance inst = NrsInstance.GetInstance(Trida))
                                {
                                    inst.Retrieve(doc);
                                    foreach (DataColumn c in _atributy.Columns)
                                    {
                                        inst.DataContainer.SetItem(inst.Master, 0, c.ColumnName, _atributy.Rows[0][c]);
                                    }
                                    if (seznamSablona)
                                    {
                                        inst.DataContainer.SetItem(inst.Master, 0, "pocet_tisku", inst.Master.GetItemInt32(0, "pocet_tisku", 0) + 1);
                                    }
                                    // Saved only when a value actually changed, so attributes that
                                    // already hold the same values cause no update.
                                    if (inst.HasChanges)
                                        inst.Update();
                                }
                            }
                        }
                        WmsGlobals.TiskDokladu(new Int32Array(new int[] { doc }), sablona, tiskarna, pocetKopii, jazyk, warning, sklad, _argumenty);
                    }
                    catch (NrsException)
                    {
                        // In item mode doc is negative, so the warning carries only its number as
                        // text. Otherwise the warning is tied to the document record in class
                        // Trida.
                        if (_tisknoutPolozkove)
                            Message.Warning("GatWMS022329", doc.ToString());
                        else
                            Message.WarningWithContext(Trida, 0, doc, "GatWMS022328");
                    }
                }
            }
        }

        /// <summary>
        /// Printer choices come from WmsGlobals.FillPrinters, and language choices depend on the
        /// template currently chosen.
        /// </summary>
        protected override void FormCodeTable(object dataForm, CodeTableEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "tiskarna":
                    WmsGlobals.FillPrinters(e);
                    break;

                case "jazyk":
                    e.CodeTable = GetCodeTableJazyk();
                    break;
            }
        }

        protected override void RelationFill(RelationFillEventArgs e)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case "sablona":
                    // The template lookup is limited to templates of type "F" that belong to the
                    // class of the selected records.
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.template.typ", "=", "F");
                    e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6252, "lcs.template.cislo_tridy", "=", RecordNumbersClassNumber);
                    break;
            }
        }

        protected override void RelationChangedAfter(RelationChangedEventArgs e)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case "sablona":
                    // A new template can offer different languages, so the language list is
                    // rebuilt.
                    JazykRefresh(e.ActualDs, e.ActualRow);
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the language drop-down from the current template and clears the chosen language
        /// when the new template does not offer it. For example, "de" stays only if the template
        /// has a "de" translation.
        /// </summary>
        protected void JazykRefresh(Datastore ds, int row)
        {
            string itemName = "jazyk";

            CodeTable ctJazyk = GetCodeTableJazyk();
            CodeTableEventArgs ea = new CodeTableEventArgs()
            {
                ActualItem = itemName,
                CodeTable = ctJazyk,
            };

            string actual = ds.GetItemString(row, itemName, "");
            if (!ea.CodeTable.Items.ContainsKey(actual))
                ds.SetNull(row, itemName);
            ds.Form.ApplyDDLB(ea);
        }

        protected CodeTable GetCodeTableJazyk()
        {
            CodeTable ctJazyk = new CodeTable();

            // With no template (0) the table stays empty. Each language code serves as both the
            // key and the shown text.
            int sablona = Params.GetItemInt32(0, "sablona", 0);
            if (sablona > 0)
            {
                StringArray nazvyJazyku;
                StringArray jazyky = Noris.LCS.Admin.Globals.GetTemplateTranslateLanguages(sablona, out nazvyJazyku);
                foreach (string jazyk in jazyky)
                    ctJazyk.AddCodeTableItem(jazyk, jazyk, true);
            }

            return ctJazyk;
        }

        /// <summary>
        /// Settles the class in this order: the "trida" parameter; then, when the list was empty
        /// and falls back to RecordNumbers, the class of its first document; then
        /// RecordNumbersClassNumber. This is skipped in configuration mode, while the template,
        /// copies and printer are always checked.
        /// </summary>
        protected override void CheckParams(NrsCowley.CheckParamsEventArgs e)
        {
            if (!ConfigMode)
            {
                Trida = Params.GetItemInt32(0, "trida", 0);
                if (Doklady.Count == 0)
                {
                    Doklady = RecordNumbers;
                    if (Trida == 0)
                        Trida = SqlSelect.GetClassNumber(Doklady[0]);
                }
                if (Trida == 0)
                    Trida = RecordNumbersClassNumber;
            }
            if (Params.GetItemInt32(0, "sablona", 0) == 0)
                Message.Error("GatWMS022327");
            // pocet_kopie defaults to 1, so only an explicit zero or negative value is rejected.
            if (Params.GetItemInt32(0, "pocet_kopie", 1) <= 0)
                Message.Error("GatWMS022326");
            if (String.IsNullOrEmpty(Params.GetItemString(0, "tiskarna")))
                Message.Error("GatWMS022325");
        }
    }
}

/*
 * Creates or edits one record of the task's class from ServiceGate datastores, each keyed by table
 * name: StaticRelations, DynamicRelations, Attributes, serialNumbers and underlyingItems. The
 * whole save is tried up to ten times while the failure is recognised as a deadlock. Each attempt
 * loads a fresh instance, sets relations and attributes, and then, inside a transaction, may split
 * the data into several records by serial number or quantity. Each record is saved through
 * _InstUpdate before Duplicate is called. Saved record numbers collect in ResultSet, which is
 * cleared before a retry. If any save fails in another way, the class-level error is reported.
 */
using System;
using System.Collections.Generic;
using Noris.Repo;
using Noris.Srv;
using Noris.UI;
using Noris.UI.DataForm;

namespace Noris.Cyvelin.WMS
{
	/// <summary>
	/// Založí nebo upraví záznam třídy podle dat předaných přes ServiceGate.
	/// </summary> 
    class InsertUpdateCwl : NrsCowley
    {

        public void InsertUpdate()
        {
            string vc = "";

            System.Collections.Generic.Dictionary<string, Datastore> dss = new Dictionary<string, Datastore>();
            if (this.ServiceGateInputUserData != null)
            {
                List<Datastore> retVal = this.ServiceGateInputUserData.GetDatastores();
                if (retVal.Count > 0)
                {
                    foreach (Datastore item in retVal)
                    {
                        // Dictionary.Add throws when two datastores share a TableName.
                        dss.Add(item.TableName, item);
                    }
                }
            }

            this.ResultSetClass = this.ClassNumber;

            //uloha se dela vickrat kvuli deadlockum.
            int pokus = 10;
            bool retrySave = true;
            while (retrySave && pokus > 0)
            {
            pokus--;
            retrySave = false;
            // Each attempt gets a new instance, which is disposed when the attempt ends.
            using (INrsInstance inst = NrsInstance.GetInstance(this.ClassNumber, Classes.GetClassFirstFolder(this.ClassNumber)))
            {
                // With a selected record, that record is edited; without one, a new record is
                // started.
                if (this.RecordNumbers.Count > 0)
                    inst.Retrieve(this.RecordNumbers[0]);
                else
                    inst.Reset();

                if (dss.ContainsKey("StaticRelations") && dss["StaticRelations"].RowCount() > 0)
                {
                    Datastore relations = dss["StaticRelations"];

                    for (int i = 0; i < relations.RowCount(); i++)
                    {
                        // A relation is written only when its value differs from the current one,
                        // and a null current value reads as 0. The trigger_item_changed flag
                        // chooses between setting through the data container and writing straight
                        // into the master row.
                        if (inst.Master.GetItemInt32(0, relations.GetItemString(i, "name"), 0) != relations.GetItemInt32(i, "value"))
                        {
                            if (relations.GetItem<bool>(i, "trigger_item_changed", false))
                                inst.DataContainer.SetRelation(inst.Master, 0, relations.GetItemString(i, "name"), relations.GetItemInt32(i, "value"));
                            else
                                inst.Master.SetItem<int>(0, relations.GetItemString(i, "name"), relations.GetItemInt32(i, "value"));
                        }
                    }
                }


                if (dss.ContainsKey("DynamicRelations") && dss["DynamicRelations"].RowCount() > 0)
                {
                    Datastore drelations = dss["DynamicRelations"];
                    KeyValueList userData = new KeyValueList(true);
                    userData.Add("inst", inst);

                    // Rows are grouped by number and side, and _SetDynamicRelations runs once per
                    // group, with the instance passed under the key "inst".
                    DsGroupVisitor dsgv = new DsGroupVisitor(drelations, this._SetDynamicRelations, "number,side", "value", userData);

                    dsgv.Grouping();
                }

                if (dss.ContainsKey("Attributes") && dss["Attributes"].RowCount() > 0)
                {
                    Datastore attributes = dss["Attributes"];

                    for (int i = 0; i < attributes.RowCount(); i++)
                    {

                        // Attributes use the same flag rule as static relations, and the value is
                        // written as the raw column object.
                        if (attributes.GetItem<bool>(i, "trigger_item_changed", false))
                            inst.DataContainer.SetItem(inst.Master, 0, attributes.GetItemString(i, "name"), attributes.Rows[i]["value"]);
                        else
                            inst.Master.SetItem(0, attributes.GetItemString(i, "name"), attributes.Rows[i]["value"]);
                    }
                }

                {
                    bool itWorked = true;

                    // zakladani dalsich pripadnych dokladu
                    // pokud je definovaný v podkladu podklad_polozka, doplnim si pohyb podle dostupných utvarů
                    // jinak nahrazuju podle VC vložené číslo VC
                    try
                    {
                        // One transaction per attempt; it is ended in the finally block whether or
                        // not the attempt succeeds.
                        DbTransaction.Current.Begin();
                        // Splitting happens only when the class has a podklad_polozka column and
                        // at least one of serialNumbers or underlyingItems was sent.
                        if (inst.Master.Columns.Contains("podklad_polozka") && (dss.ContainsKey("serialNumbers") || dss.ContainsKey("underlyingItems")))
                        {

                            // An empty default makes the serial-number branch below skip when no
                            // serial numbers were sent.
                            Datastore vyrobniCislaDs = Datastore.CreateDatastore("serial_number,string");
                            if (dss.ContainsKey("serialNumbers") && dss["serialNumbers"].RowCount() > 0)
                            {
                                vyrobniCislaDs = dss["serialNumbers"];
                            }

                            Datastore pocetDs = Datastore.CreateDatastore("podklad_polozka,int,pocet,decimal");
                            // doRadky and onRadek bound the range of serial-number rows, from
                            // doRadky up to onRadek, that belongs to the current underlying item.
                            int doRadky = 0;
                            int onRadek = 0;

                            Datastore tmpDs;
                            if (dss.TryGetValue("underlyingItems", out tmpDs))
                                pocetDs = tmpDs;

                            // Without underlying item rows, one empty row is added so the loop
                            // runs once and takes all serial numbers.
                            if (pocetDs.RowCount() == 0)
                                pocetDs.Rows.Add(pocetDs.NewRow());

                            for (int pdsPolozkarow = 0; pdsPolozkarow < pocetDs.RowCount(); pdsPolozkarow++)
                            {                              
                                if (!pocetDs.IsNull(pdsPolozkarow, "podklad_polozka"))
                                    inst.DataContainer.SetItem(inst.Master, 0, "podklad_polozka", pocetDs.GetItemInt32(pdsPolozkarow, "podklad_polozka"));
                                
                                if (vyrobniCislaDs.RowCount() > 0)
                                {
                                    // A null pocet takes every serial number up to the end;
                                    // otherwise the range grows by pocet. For example, 5 serials
                                    // with pocet 2 and then 3 give rows 0–1 for the first item and
                                    // rows 2–4 for the second.
                                    if (pocetDs.IsNull(pdsPolozkarow, "pocet"))
                                        onRadek = vyrobniCislaDs.RowCount();
                                    else
                                        onRadek += pocetDs.GetItemInt32(pdsPolozkarow, "pocet");

                                    for (int i = doRadky; i < onRadek; i++)
                                    {
                                        vc = vyrobniCislaDs.GetItemString(i, "serial_number");
                                        inst.DataContainer.SetItem(inst.Master, 0, "vyrobni_cislo", vc);

                                        // After every serial except the last one overall, the
                                        // record is saved and Duplicate is called. The last serial
                                        // stays unsaved in inst and is saved at the final
                                        // _InstUpdate.
                                        if (i < vyrobniCislaDs.RowCount() - 1)
                                        {
                                            itWorked = itWorked && this._InstUpdate(inst, vc);                                            
                                            inst.Duplicate();
                                        }
                                    }
                                    doRadky = onRadek;
                                }
                                else
                                {
                                    // Without serial numbers, each underlying row that has a pocet
                                    // sets the quantities. Every row except the last is saved and
                                    // duplicated.
                                    if (!pocetDs.IsNull(pdsPolozkarow, "pocet"))
                                    {
                                        inst.DataContainer.SetItem(inst.Master, 0, "pocet", pocetDs.GetItemDecimal(pdsPolozkarow, "pocet"));
                                        inst.DataContainer.SetItem(inst.Master, 0, "pocet_navic", pocetDs.GetItemDecimal(pdsPolozkarow, "pocet_navic"));

                                        if (pdsPolozkarow < pocetDs.RowCount()-1)
                                        {
                                            itWorked = itWorked && this._InstUpdate(inst, vc);
                                            
                                            inst.Duplicate();
                                        }
                                    }                                    
                                }

                            }
                        }

                        // založit samostatný řádek pro každý jednotlivý vyrobní kod
                        if (inst.ClassNumber == 22265)
                        {
                            WmsPolozkaInst wmsIns = (WmsPolozkaInst)inst;
                            if (wmsIns.GenerovatOnline() && wmsIns.SledovatVyrobniCislo() && wmsIns.Master.GetItemDecimal(0, "pocet", 0) != 1)
                            {
                                Decimal pocet = wmsIns.Master.GetItemDecimal(0, "pocet", 0);
                                // The quantity must be a positive whole number before it is split.
                                if (pocet != Math.Floor(pocet) || pocet <= 0)
                                    Message.ErrorWithContext(wmsIns.ClassNumber, wmsIns.FolderNumber, wmsIns.RecordNumber, "GatWMS022119");
                                wmsIns.Master.SetItem<int>(0, "pocet", 1);
                                // The unit quantity is divided by pocet. For example, pocet 3 with
                                // pocet_jednotka 6 gives three records of pocet 1 and
                                // pocet_jednotka 2.
                                wmsIns.Master.SetItem<Decimal>(0, "pocet_jednotka", wmsIns.Master.GetItemDecimal(0, "pocet_jednotka", 0) / pocet);
                                // The loop runs pocet−1 times, saving and duplicating, and clears
                                // vyrobni_cislo on each copy. The last copy is saved below, so
                                // pocet records result in all.
                                for (int i = 2; i <= pocet; i++)
                                {	
                                    itWorked = itWorked && this._InstUpdate(wmsIns, vc);                                    
                                    wmsIns.Duplicate();
                                    wmsIns.Master.SetNull(0, "vyrobni_cislo");
                                }
                            }
                        }
                        
                        // Because of short-circuit &&, once any save has failed, the later
                        // _InstUpdate calls are skipped, while Duplicate calls still run.
                        itWorked = itWorked && this._InstUpdate(inst, vc);

                        // A failed save is reported here, before SetComplete is reached.
                        if (!itWorked)
                            Message.Error("GatWMS022276", Repo.Classes.GetName(inst.ClassNumber));

                        DbTransaction.Current.SetComplete();

                    }
                    catch (Exception ex)
                    {
                        // On a deadlock with attempts left, the attempt number is reported and the
                        // loop repeats. ResultSet is cleared so numbers from the failed attempt
                        // are not returned. When no attempts remain, an error is reported. Any
                        // other exception is rethrown with its stack trace kept.
                        if (Noris.Cyvelin.Srv.Globals.IsDeadlock(ex))
                        {
                            if (pokus > 0)
                            {
                                Message.Info("GatWMS022343", 10 - pokus);
                                retrySave = true;
                                this.ResultSet.Clear();
                            }
                            else
                                Message.Error("GatWMS022396");
                        }
                        else
                        {
                            Noris.Cyvelin.Srv.Globals.PreserveStackTrace(ex);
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
        }

        /// <summary>
        /// Handles one group of DynamicRelations rows that share number and side, both read from
        /// the group's first row. Existing dynamic relations of that number on that side are
        /// deleted first, then each non-zero value is added. "L" means left, and any other side
        /// means right. A group holding only zeros therefore just clears the relation.
        /// </summary>
        private void _SetDynamicRelations(DsGroupVisitor.DsGroupEventArgs e)
        {
            int number = Datastore.GetItemInt32(e.View[e.StartGroup].Row, "number", 0);
            string side = Datastore.GetItemString(e.View[e.StartGroup].Row, "side", "");
            INrsInstance inst = (INrsInstance)e.UserData["inst"];

            inst.DataContainer.DeleteDynamicRelations(number, side == "L" ? RelationSide.Left : RelationSide.Right);
            for (int i = e.StartGroup; i <= e.EndGroup; i++)
            {
                int value = Datastore.GetItemInt32(e.View[i].Row, "value");
                if (value != 0)
                    inst.DataContainer.AddDynamicRelation(number, Datastore.GetItemInt32(e.View[i].Row, "value"), side == "L" ? RelationSide.Left : RelationSide.Right);
            }
        }

        /// <summary>
        /// Saves inst only when it has changes; with no changes it returns true and adds nothing to
        /// ResultSet. On success it adds the record number, then the numbers that Update put into
        /// the "duplicates" array. A deadlock is rethrown so the retry loop in InsertUpdate handles
        /// it. Any other NrsException is reported as an info message, with the class name, the
        /// serial number when not blank, and the exception text, and false is returned. Other
        /// exception types propagate.
        /// </summary>
        private bool _InstUpdate(INrsInstance inst, string vc)
        {
            bool retVal = true;
            if (inst.HasChanges)
            {
                try
                {
                    Noris.Srv.KeyValueList kvDuplicates = new Noris.Srv.KeyValueList(true);
                    kvDuplicates.Add("duplicates", new Noris.Srv.Int32Array());

                    inst.Update(kvDuplicates);

                    this.ResultSet.Add(inst.RecordNumber);
                    this.ResultSet.AddRange(kvDuplicates["duplicates"] as Int32Array);
                }
                catch (NrsException ex)
                {
                    if (Noris.Cyvelin.Srv.Globals.IsDeadlock(ex))
                        throw;

                    retVal = false;
                    string response = Message.GetMessage("GatWMS022276", Noris.Repo.Classes.GetName(inst.ClassNumber));
                    if (!string.IsNullOrWhiteSpace(vc))
                        response += Message.GetMessage("GatWMS022277", vc);
                    Message.Info(response + ": " + ex.ToString());

                }

            }
            return retVal;
        }
    }
}

/*
 * Edits a list of subcontract rows that belong to the row currently selected in a host document's
 * entries. Each row is stored as its own record of class 22242 and linked to that entry through a
 * dynamic relation. Each entry point first calls _FillPrivateVariable, which reads the host
 * instance, picks the relation number from the host's class and loads the related record numbers
 * into _Subjects; InitDynamicPage then puts those numbers into the datastore's select. _Save
 * writes deletions, edits and new rows in one transaction and adds or removes relations to match.
 * On closing, pending changes are offered for saving, and a closed window hands the summed amount
 * back through Value.
 */
using Noris.LCS.Base;
using Noris.Repo;
using Noris.Srv;
using Noris.UI;
using System;
using System.Data;

namespace Noris.Cyvelin.Honeywell
{
    public class RozpisSubdodavekIW : Noris.Srv.NrsInputWindow
    {
        /// <summary>
        /// Host instance that opened the window; _FillPrivateVariable reassigns it on every call.
        /// </summary>
        private NrsInstance _Instance;
        /// <summary>
        /// Single reusable instance of class 22242 that _Save loads, resets and updates for one
        /// subcontract record at a time.
        /// </summary>
        private INrsInstance _RozSubInst;
        /// <summary>
        /// Relation number chosen by host class; if the class is none of the three handled, it
        /// keeps its previous value, which is 0 at first.
        /// </summary>
        private int _DynRelNumber;
        /// <summary>
        /// Row of the host's entries that the subcontract rows belong to; it is the host-side
        /// argument of GetRelations, AddRelation and DeleteRelation.
        /// </summary>
        private int _ActualRow;
        /// <summary>
        /// Record numbers already related to that host row.
        /// </summary>
        private Int32Array _Subjects;

        public RozpisSubdodavekIW()
        {
            // The form layout is taken from the forms folder of class 22242.
            Template = Classes.GetPathForms(22242) + "/w_rozpis_subdodavek_iw";
            // Closing goes through the handler below, which offers to save and then writes the
            // result back to the host.
            OnClosingEvent += RozpisSubdodavekIW_OnClosingEvent;
        }

        public override void InitDynamicPage(InitDynamicPageEventArgs e)
        {
            // The framework close query is switched off; unsaved changes are handled in
            // RozpisSubdodavekIW_OnClosingEvent instead.
            e.OnCloseQuery = false;
            _FillPrivateVariable();
            // With no related records a single 0 is added, so the list substituted for @subjekty
            // is never empty.
            if (_Subjects.Length == 0)
                _Subjects.Add(0);
            // The stored select holds the placeholder @subjekty, which is replaced by the related
            // record numbers, so only rows of the current host row are loaded.
            string query = DataContainer.Datastores["RozpisSubdodavek"].GetSqlSelect();
            DataContainer.Datastores["RozpisSubdodavek"].SetSqlSelect(query.Replace("@subjekty", _Subjects.ToString()));
            DataContainer.Datastores["RozpisSubdodavek"].Retrieve();
            // An empty result gets one blank row, ready for typing.
            if (DataContainer.Datastores["RozpisSubdodavek"].Rows.Count == 0)
                _NewItem();
        }

        /// <summary>
        /// Returns true only when the current host row has no related records.
        /// </summary>
        public override bool CheckValue()
        {
            _FillPrivateVariable();
            return _Subjects.Length == 0;
        }


        public override void SetMenuParams(Menu windowMenu, Menu popMenu, Noris.UI.Window.ActionType actionType)
        {
            // The action names given here are the keys that ExecuteMenuAction switches on.
            MenuItem mEdit = new MenuItem(Message.GetMessage("Editace"), "mb_edit");
            mEdit.Items.Add(new MenuItem(Message.GetMessage("Uložit"), "SaveFnc", MenuItem.ItemTypes.Normal, gCache.PicSchemaPath + "/Menu/frmsave.gif", true, new Menu.HotKey("F2", false, true)));
            mEdit.Items.Add(new MenuItem(Message.GetMessage("LCSMFR10025"), "NewItemFnc", MenuItem.ItemTypes.Normal, gCache.PicSchemaPath + "/Menu/itemnew.gif", true, new Menu.HotKey("F2", true, false)));
            mEdit.Items.Add(new MenuItem(Message.GetMessage("LCSMFR10026"), "DelItemFnc", MenuItem.ItemTypes.Normal, gCache.PicSchemaPath + "/Menu/itemdel.gif", true, new Menu.HotKey("F3", true, false)));
            windowMenu.AddMenu(mEdit);
        }

        public override void ExecuteMenuAction(DynPage.ExecuteMenuActionEventArgs e)
        {
            // Action names not listed below fall through with no effect.
            switch (e.Action)
            {
                case "NewItemFnc":
                    _NewItem();
                    break;
                case "DelItemFnc":
                    _DelItem();
                    break;
                case "SaveFnc":
                    _Save();
                    break;
                case "RetrieveFnc":
                    _Retrieve();
                    break;
            }
        }

        protected override void RegisterItemChange(RegisterItemChangeEventArgs e)
        {
            // Every attribute of class 22242 is registered under its column name, the third
            // dot-separated part of DBName, e.g. a.b.cena_jedn gives cena_jedn; each DBName needs
            // at least three parts.
            Attributes.Info[] attributes;
            Attributes.GetInfoArray(22242, out attributes);
            string[] arrItemNames;
            foreach (Attributes.Info attribute in attributes)
            {
                arrItemNames = attribute.DBName.Split('.');
                e.AddItemName(arrItemNames[2]);
            }
        }

        protected override void ItemChangedAfter(ItemChangedEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "cena_jedn":
                case "pocet_jednotka":
                    // cena_zaklad is recomputed as cena_jedn times pocet_jednotka, e.g. 12.5 × 4 =
                    // 50; if either is null the nullable product is null, which clears
                    // cena_zaklad.
                    e.ActualDs.SetItem<decimal?>(e.ActualRow, "cena_zaklad", e.ActualDs.GetItem<decimal?>(e.ActualRow, "cena_jedn") * e.ActualDs.GetItem<decimal?>(e.ActualRow, "pocet_jednotka"));
                    // Entering a unit price on the last row appends a new row, so the list can be
                    // filled in row after row.
                    if (e.ActualItem == "cena_jedn" && e.ActualRow == DataContainer.Datastores["RozpisSubdodavek"].Rows.Count - 1)
                        _NewItem();
                    break;
            }
        }

        private void _FillPrivateVariable()
        {
            // The host instance comes from DataHandler; the cast requires the window to be opened
            // over an NrsInstance.
            _Instance = (NrsInstance)DataHandler;
            // The instance used for saving is created in the first folder of class 22242.
            _RozSubInst = NrsInstance.GetInstance(22242, Classes.GetClassFirstFolder(22242));
            // Each host class has its own relation number that links its entries to subcontract
            // records.
            switch (_Instance.ClassNumber)
            {
                case 214: //zakazky
                    _DynRelNumber = 22454; // Zakazky
                    break;
                case 211: //dodavky
                    _DynRelNumber = 22455; // Dodavky
                    break;
                case 65: //dob issue
                    _DynRelNumber = 22456; // Ddobropisy issue
                    break;
            }
            // Relations are read for the host's current entry row, so the list always belongs to
            // the row that has focus when this runs.
            _ActualRow = _Instance.Entries.Form.GetCurrentRowNumber();
            _Instance.EntriesRelations.GetRelations(_DynRelNumber, _ActualRow, out _Subjects);
        }

        private void _NewItem()
        {
            // Focus moves to the reference column of the new row.
            int actRow = DataContainer.Datastores["RozpisSubdodavek"].InsertRow();
            DataContainer.Datastores["RozpisSubdodavek"].Form.ItemFocus(actRow, "reference_subjektu");
        }

        private void _DelItem()
        {
            Int32Array arrSelRows;
            DataContainer.Datastores["RozpisSubdodavek"].Form.GetSelectedRowNumbers(out arrSelRows);
            // An empty selection is reported as an error.
            if (arrSelRows.Count == 0)
                Message.Error("Musí být vybrána alespoň jedna položka.");
            // Rows are deleted from the highest index down, so removing one row does not shift the
            // rows still to delete; e.g. selected rows 2 and 5 are deleted as 5, then 2.
            arrSelRows.Sort();
            arrSelRows.Reverse();
            foreach (int row in arrSelRows)
                DataContainer.Datastores["RozpisSubdodavek"].DeleteRow(row);
        }

        private void _Save()
        {
            try
            {
                // All record writes and relation changes below share one transaction; SetComplete
                // is reached only if nothing throws, and End runs in every case.
                DbTransaction.Current.Begin();

                if (DataContainer.Datastores["RozpisSubdodavek"].Deleted != null)
                {
                    int polNumber;
                    // Each row deleted in the window drops its relation to the host row; rows with
                    // no saved record number (read as 0 when null) had no relation and are
                    // skipped.
                    for (int i = 0; i < DataContainer.Datastores["RozpisSubdodavek"].Deleted.Rows.Count; i++)
                    {
                        polNumber = DataContainer.Datastores["RozpisSubdodavek"].Deleted.GetItemInt32(i, "cislo_subjektu", 0);
                        if (polNumber > 0)
                            _Instance.EntriesRelations.DeleteRelation(_DynRelNumber, polNumber, _ActualRow);
                    }
                    // Clearing the deleted rows stops a later save from removing the same
                    // relations again.
                    DataContainer.Datastores["RozpisSubdodavek"].Deleted.Clear();
                }

                for (int i = 0; i < DataContainer.Datastores["RozpisSubdodavek"].Rows.Count; i++)
                {
                    // An edited row that already has a record reloads that record before the row's
                    // values are written over it.
                    if (DataContainer.Datastores["RozpisSubdodavek"].IsRowModified(i))
                    {
                        _RozSubInst.Retrieve(DataContainer.Datastores["RozpisSubdodavek"].GetItemInt32(i, "cislo_subjektu"));
                        _FillAndSaveInst(i);
                    }
                    // A new row starts from a reset instance; once the update gives it a record
                    // number, that number is written into the row and related to the host entry.
                    if (DataContainer.Datastores["RozpisSubdodavek"].IsRowNew(i))
                    {
                        _RozSubInst.Reset();
                        _FillAndSaveInst(i);
                        if (_RozSubInst.RecordNumber > 0)
                        {
                            DataContainer.Datastores["RozpisSubdodavek"].SetItem<int>(i, "cislo_subjektu", _RozSubInst.RecordNumber);
                            _Instance.EntriesRelations.AddRelation(_DynRelNumber, _RozSubInst.RecordNumber, _ActualRow);
                        }
                    }
                }
                // Rows still without cislo_subjektu were not saved, e.g. rows where all four
                // fields are blank, so they are removed; the loop runs backwards to keep the
                // remaining indices valid.
                for (int i = DataContainer.Datastores["RozpisSubdodavek"].Rows.Count - 1; i >= 0; i--)
                    if (DataContainer.Datastores["RozpisSubdodavek"].IsNull(i, "cislo_subjektu"))
                        DataContainer.Datastores["RozpisSubdodavek"].DeleteRow(i);
                
                // Accepting changes marks the datastore clean, so the closing handler's HasChanges
                // check does not prompt again.
                DataContainer.Datastores["RozpisSubdodavek"].AcceptChanges();
                DbTransaction.Current.SetComplete();
            }
            catch (Exception ex)
            {
                // Message.Error ends the save with an exception, which the closing handler catches
                // to keep the window open.
                Message.Error("Data nebyla uložena. - " + ex.Message);
            }
            finally
            {
                DbTransaction.Current.End();
            }
        }

        private void _Retrieve()
        {
            // Reloads the rows from the database and redraws the form, dropping unsaved edits.
            DataContainer.Datastores["RozpisSubdodavek"].Retrieve();
            DataContainer.Datastores["RozpisSubdodavek"].Form.Refresh();
        }

        private void _FillAndSaveInst(int i)
        {
            bool kontrola;
            // kontrola is true only when reference, name, unit price and quantity are all null;
            // such a row counts as blank and nothing is written.
            kontrola = DataContainer.Datastores["RozpisSubdodavek"].IsNull(i, "reference_subjektu") &&
                DataContainer.Datastores["RozpisSubdodavek"].IsNull(i, "nazev_subjektu") &&
                DataContainer.Datastores["RozpisSubdodavek"].IsNull(i, "cena_jedn") &&
                DataContainer.Datastores["RozpisSubdodavek"].IsNull(i, "pocet_jednotka");

            if (!kontrola)
            {
                _RozSubInst.Reference = DataContainer.Datastores["RozpisSubdodavek"].GetItemString(i, "reference_subjektu");
                _RozSubInst.Name = DataContainer.Datastores["RozpisSubdodavek"].GetItemString(i, "nazev_subjektu");
                // Unit price and quantity go into the record's master row; cena_zaklad is not
                // copied.
                _RozSubInst.DataContainer.SetItem(_RozSubInst.Master, 0, "cena_jedn", DataContainer.Datastores["RozpisSubdodavek"].GetItem<decimal?>(i, "cena_jedn"));
                _RozSubInst.DataContainer.SetItem(_RozSubInst.Master, 0, "pocet_jednotka", DataContainer.Datastores["RozpisSubdodavek"].GetItem<decimal?>(i, "pocet_jednotka"));
                // When the euro pack is active, the record takes the host document's domestic
                // currency code.
                if (EuroGlobals.EuroPackActive)
                {
                    string kodMeny = _Instance.Master.GetItemString(0, "kod_tuz_mena");
                    _RozSubInst.Master.SetItem<string>(0, "kod_tuz_mena", kodMeny);
                }
                // Update stores the record; for a new row, _Save reads its RecordNumber right
                // after this call.
                _RozSubInst.Update();
            }
        }

        private void _ActualizeInst()
        {
            // If the host has no relations, the edit is cancelled and no value is handed back.
            if (_Instance.EntriesRelations.Rows.Count > 0)
            {
                Canceled = false;
                string cenaPocetAttribute = "";
                decimal cena = 0;
                // cena is the sum of cena_zaklad over all subcontract rows, e.g. 100 + 50 = 150.
                foreach (DataRow dr in DataContainer.Datastores["RozpisSubdodavek"].Rows)
                    cena += Datastore.GetItemDecimal(dr, "cena_zaklad");
                // The returned value depends on the host item being edited: the total itself for
                // cena_zaklad, or the total per unit for cena_jedn.
                switch (EventArgs.ActualItem)
                {
                    case "cena_zaklad":
                        Value = cena;
                        break;
                    case "cena_jedn":
                        // The quantity column of the host entry depends on the host class.
                        switch (_Instance.ClassNumber)
                        {
                            case 65: //dob issue
                                cenaPocetAttribute = "pocet"; // Počet
                                break;
                            case 214: //zakazky
                            case 211: //dodavky
                                cenaPocetAttribute = "pocet_jednotka"; // Počet
                                break;
                        }
                        // A null or zero quantity gives 0 instead of a division; e.g. a total of
                        // 150 with quantity 3 gives a unit price of 50.
                        if (!_Instance.Entries.IsNull(_ActualRow, cenaPocetAttribute) && _Instance.Entries.GetItemDecimal(_ActualRow, cenaPocetAttribute) != decimal.Zero)
                            Value = cena / _Instance.Entries.GetItemDecimal(_ActualRow, cenaPocetAttribute);
                        else
                            Value = 0;
                        break;

                }
            }
            else
            {
                Canceled = true;
            }
        }

        #region Events

        void RozpisSubdodavekIW_OnClosingEvent(object sender, OnClosingEventArgs e)
        {
            // Only pending changes trigger the prompt; a successful save has already cleared them
            // through AcceptChanges.
            if (((ASOL.Framework.Shared.Data.DataTable)DataContainer.Datastores["RozpisSubdodavek"]).HasChanges())
            {
                switch (Noris.Srv.ModalWindows.YesNoCancel(0, Message.GetMessage("Uložit?"), GetTitle()))
                {
                    case ModRes.YES:
                        try
                        {
                            // Any exception that leaves _Save keeps the window open.
                            _Save();
                        }
                        catch
                        {
                            e.Close = false;
                        }
                        break;
                    case ModRes.NO:
                        Message.Info("Data nebyla uložena.");
                        // Answering No reloads the stored rows and discards the edits.
                        DataContainer.Datastores["RozpisSubdodavek"].Retrieve();
                        break;
                    case ModRes.CANCEL:
                        e.Close = false;
                        break;
                }
            }
            // Whenever the window actually closes, including after No or when nothing changed, the
            // summed amount is handed back to the host item.
            if (e.Close)
                _ActualizeInst();
        }

        #endregion Events
    }
}

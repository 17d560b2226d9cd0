/*
 * Places the selected shipments (class 22351) under one parent shipment, either the existing one
 * given in the nadrizena_zasilka parameter or a newly created one. Init gathers the selection and
 * a warehouse number. Params flags decide what is carried over: transport kind, recipient with its
 * first linked company (relation 23338), dispatch (23582), and issue documents (22431). A new
 * parent copies these values from the first selected shipment, while an existing parent supplies
 * its own. Every selected shipment must match those values and must have neither a parent nor
 * children before its nadrizena_zasilka is set, all within one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Noris.Srv;
using Noris.UI.Window;
using static Noris.Repo.Classes;

using Noris.LCS.Base;

namespace Noris.Cyvelin.WMS
{
    class ZabalitDoVyssiUrovneCwl : NrsCowley
    {

        /// <summary>
        /// Warehouse number read in Init; it stays 0 when neither source supplies it.
        /// </summary>
        int _sklad;

        protected override void Init(NrsCowley.InitEventArgs e)
        {
            // In config mode the count check is skipped; otherwise at least one selected record is
            // required.
            if (!ConfigMode)
            {
                if (RecordNumbers.Count < 1)
                    Message.Error("GatWMS022290");
            }
            // Service-gate input takes precedence, and UserData is read only when it is null.
            if (ServiceGateInputUserData != null)
            {
                List<Datastore> ds = ServiceGateInputUserData.GetDatastores();
                if (ds.Count > 0)
                {
                    foreach (Datastore dtstore in ds)
                    {
                        // Only a datastore named "params" that has a sklad column counts; row 0 is
                        // read, defaulting to 0, and if several qualify the last one wins.
                        if (dtstore.TableName.Equals("params"))
                        {
                            if (dtstore.Columns.Contains("sklad"))
                                _sklad = dtstore.GetItemInt32(0, "sklad", 0);
                        }
                    }
                }
            }
            else
            {
                if (UserData.ContainsKey("sklad"))
                    _sklad = UserData.GetInt32("sklad", 0);
            }
        }
        
        /// <summary>
        /// Sdružování zásilek do hromadné zásilky manualně či Config-mode
        /// </summary>
        public void ZabalitDoVyssiUrovne()
        {
            int? druhPrepravy = null;
            int? prijemce = null;
            int? cisloSpolecnosti = null;
            int? expedice = null;
            // Each flag is on only for the string "A"; a missing value defaults to "N".
            bool prenos_prijemce = "A" == Params.GetItemString(0, "prenaset_prijemce", "N");
            bool prenos_prepravy = "A" == Params.GetItemString(0, "prenaset_prepravu", "N");
            bool prenos_expedice = "A" == Params.GetItemString(0, "prenaset_expedici", "N");
            bool prenos_vydejky = "A" == Params.GetItemString(0, "prenaset_vydejky", "N");
            int zabMat = Params.GetItemInt32(0, "nadrizena_zasilka", 0);

            try
            {
                DbTransaction.Current.Begin();
                // The first selected shipment supplies the values that every selected shipment is
                // later compared against.
                if (zabMat == 0)//Když není zadáno, tak založím novou hromadnou zásilku
                {
                    if (prenos_prepravy)
                    {
                        druhPrepravy = SqlSelect.GetAttribute<int?>(22351, RecordNumbers[0], "druh_prepravy", AttributeTypes.Reference);
                    }
                    if (prenos_prijemce)
                    {
                        prijemce = SqlSelect.GetAttribute<int?>(22351, RecordNumbers[0], "prijemce", AttributeTypes.Reference);
                        Int32Array spol;
                        // The first linked company is taken; with none it stays null.
                        if (SqlSelect.GetRecordsForRelation(23338, RecordNumbers[0], RelationSide.Left, out spol) > 0)
                            cisloSpolecnosti = spol[0];
                    }
                    if(prenos_expedice)
                    {
                        Int32Array expedovano;
                        // Dispatch uses the right side of relation 23582, while the company uses
                        // the left side of 23338.
                        if (SqlSelect.GetRecordsForRelation(23582, RecordNumbers[0], RelationSide.Right, out expedovano) > 0)
                            expedice = expedovano[0];
                    }
                    using (INrsInstance zasilkaInst = NrsInstance.GetInstance(22351, 22300))
                    {
                        zasilkaInst.Reset();
                        if(prenos_prepravy)
                            zasilkaInst.DataContainer.SetRelation(zasilkaInst.Master, 0, "druh_prepravy", druhPrepravy);
                        if(prenos_prijemce)
                        {
                            zasilkaInst.DataContainer.SetRelation(zasilkaInst.Master, 0, "prijemce", prijemce);
                            if(cisloSpolecnosti.HasValue)
                                zasilkaInst.DataContainer.AddDynamicRelation(23338, cisloSpolecnosti.Value, RelationSide.Left);
                        }
                        if(prenos_expedice && expedice.HasValue)
                            zasilkaInst.DataContainer.AddDynamicRelation(23582, expedice.Value, RelationSide.Right);
                        // The parameter uzavrit = "A" sets stav_zasilky to 20 on the parent.
                        if ("A" == Params.GetItemString(0, "uzavrit", "N"))
                            zasilkaInst.DataContainer.SetItem(zasilkaInst.Master, 0, "stav_zasilky", 20);
                        zasilkaInst.Update();
                        zabMat = zasilkaInst.RecordNumber;
                        // AddWhenNotExists keeps the parent in the result set only once.
                        ResultSet.AddWhenNotExists(zasilkaInst.RecordNumber);
                    }
                }
                else//Pokud je zadáno, tak jí vyupdatuju
                {
                    using (INrsInstance zasilkaInst = NrsInstance.GetInstance(22351, 22300))
                    {
                        // For an existing parent, its own stored values become the reference;
                        // nothing is copied into it apart from the optional state change.
                        zasilkaInst.Retrieve(zabMat);
                        if (prenos_prepravy)
                            druhPrepravy = zasilkaInst.Master.GetItem<int?>(0, "druh_prepravy");
                        if(prenos_prijemce)
                        {
                            prijemce = zasilkaInst.Master.GetItem<int?>(0, "prijemce");
                            Int32Array spol;
                            // As for a new parent, here the first of several linked companies is
                            // used.
                            if (zasilkaInst.MasterRelations.GetRelations(23338, RelationSide.Left, out spol) > 0)
                                cisloSpolecnosti = spol[0];
                        }
                        if(prenos_expedice)
                        {
                            Int32Array expedovano;
                            // The return value is not checked here; the array count decides
                            // instead.
                            zasilkaInst.MasterRelations.GetRelations(23582, RelationSide.Right, out expedovano);
                            if (expedovano.Count > 0)
                                expedice = expedovano[0];
                        }
                        if ("A" == Params.GetItemString(0, "uzavrit", "N"))
                            zasilkaInst.DataContainer.SetItem(zasilkaInst.Master, 0, "stav_zasilky", 20);
                        zasilkaInst.Update();
                        zabMat = zasilkaInst.RecordNumber;
                        ResultSet.AddWhenNotExists(zabMat);
                    }
                }
                foreach (int item in RecordNumbers)
                {
                    using (INrsInstance zasilkaInst = NrsInstance.GetInstance(22351))
                    {
                        zasilkaInst.Retrieve(item);
                        // A shipment that already has a parent reports GatWMS023292.
                        if (!zasilkaInst.Master.IsNull(0, "nadrizena_zasilka"))
                            Message.ErrorWithContext(zasilkaInst.ClassNumber, zasilkaInst.FolderNumber, item, "GatWMS023292");
                        string sql = "select top 1 cislo_subjektu from lcs.wms_zasilka_22 where nadrizena_zasilka = " + Format.ToSql(item);
                        // A shipment that is itself a parent of other shipments reports
                        // GatWMS023293.
                        if (SqlSelect.GetInt32(sql) > 0)
                            Message.ErrorWithContext(zasilkaInst.ClassNumber, zasilkaInst.FolderNumber, item, "GatWMS023293");
                        // Comparison of int? values: null equals null, so two shipments without a
                        // transport kind match, but parent 5 against null reports GatWMS023294.
                        if (prenos_prepravy && druhPrepravy != zasilkaInst.Master.GetItem<int?>(0, "druh_prepravy"))
                            Message.Error("GatWMS023294");
                        if(prenos_prijemce)
                        {
                            if (prijemce != zasilkaInst.Master.GetItem<int?>(0, "prijemce"))
                                Message.Error("GatWMS023295");
                            int? spol = null;
                            Int32Array spolecnosti;
                            // Only the first linked company is compared; for example, a shipment
                            // linked to companies 8 and 9 matches a reference of 8.
                            if (zasilkaInst.MasterRelations.GetRelations(23338, RelationSide.Left, out spolecnosti) > 0)
                                spol = spolecnosti[0];
                            if (cisloSpolecnosti != spol)
                                Message.Error("GatWMS023296");
                        }
                        if(prenos_expedice)
                        {
                            int? exp = null;
                            Int32Array expedovano;
                            if(zasilkaInst.MasterRelations.GetRelations(23582, RelationSide.Right, out expedovano)>0)
                                exp = expedovano[0];
                            if (expedice != exp)
                                Message.Error("GatWMS023297");
                        }
                        if (prenos_vydejky)
                        {
                            Int32Array vydejky;
                            // Issue documents linked to the shipment on the right side of relation
                            // 22431 are added to the parent on the same side, so the parent
                            // gathers them from every shipment.
                            if (SqlSelect.GetRecordsForRelation(22431, item, RelationSide.Right, out vydejky) > 0)
                            {
                                SqlSelect.AddDynamicRelations(zabMat, vydejky, 22431, RelationSide.Right);
                            }
                        }
                        // The parent link is set only after all checks for this shipment have
                        // passed.
                        zasilkaInst.DataContainer.SetRelation(zasilkaInst.Master, 0, "nadrizena_zasilka", zabMat);
                        zasilkaInst.Update();
                    }
                }

                DbTransaction.Current.SetComplete();
            }
            catch (NrsException)
            {
                // A nested transaction passes the error to the outer one; otherwise it stops here,
                // and End runs without SetComplete.
                if (DbTransaction.Current.IsNested)
                {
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

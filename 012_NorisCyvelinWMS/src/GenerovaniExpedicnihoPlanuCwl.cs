/*
 * Creates or extends an expedition plan record of class 22388 from the selected header records,
 * links those records to it, and can set a user state on each of them. Init requires at least one
 * selected record. CheckParams requires an existing plan when "nova_expedice" is "N".
 * FormCodeTable fills the state picker from the selected records' class.
 * GenerovaniExpedicnihoPlanu either retrieves the chosen plan or builds a new one from the first
 * selected record, saves it with its relations, and returns its record number in ResultSet.
 */
using System;
using Noris.Srv;
using Noris.Repo;
using System.Linq;
using Noris.UI.DataForm;

namespace Noris.Cyvelin.WMS
{
    class GenerovaniExpedicnihoPlanuCwl : NrsCowley
    {
        protected override void Init(InitEventArgs e)
        {
            if (!ConfigMode)
            {
                // Skipped in ConfigMode; otherwise an empty selection stops the action with an
                // error.
                if (this.RecordNumbers.Count < 1)
                    Message.Error("GatWMS022290"); //Vyberte prosím alespoň jednu hlavičku, ze které budou povytvořeny expediční plány
            }
        }

        protected override void FormCodeTable(object dataForm, CodeTableEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "uzivatelsky_stav":
                    // Offers the user states defined for the selected records' class on
                    // sk_hlavicka.uzivatelsky_stav, so the chosen value is one those records can
                    // hold.
                    EditStyles.GetAttributeUserStates(this.RecordNumbersClassNumber, 0, "lcs.sk_hlavicka.uzivatelsky_stav", ref e.CodeTable);
                    break;

            }
        }

        public void GenerovaniExpedicnihoPlanu()
        {

            using (INrsInstance masterInst = NrsInstance.GetInstance(22388, 22352))
            {
                // A missing "nova_expedice" value counts as "N", so by default records are added
                // to the plan given in "wms_expedice", which CheckParams has required.
                if (Params.GetItemString(0,"nova_expedice","N") == "N")
                {
                    masterInst.Retrieve(Params.GetItemInt32(0, "wms_expedice"));
                }
                else
                {
                    masterInst.Reset();
                    // Only the first selected record seeds the new plan's header; the others are
                    // just linked below.
                    int cislo_objednavky = RecordNumbers[0];
                    using (INrsInstance inst = NrsInstance.GetInstance(SqlSelect.GetClassNumber(cislo_objednavky)))
                    {
                        inst.Retrieve(cislo_objednavky);
                        // Copies master relations from the source record into the new plan before
                        // the two fields below are set on top of them.
                        masterInst.TransformRelationMasterToMaster(inst, new TransformRelationParams(TransformRelationType.All, TransformRelationSide.FromSource, true, true));

                        // A transport type of 0 or missing counts as unset and leaves whatever the
                        // relation transform copied.
                        int druh_prepravy = inst.Master.GetItemInt32(0, "druh_prepravy", 0);
                        if (druh_prepravy > 0)
                            masterInst.DataContainer.SetRelation(masterInst.Master, 0, "druh_prepravy", druh_prepravy);

                        // Pickup date wins over the plan date, and the Columns check covers
                        // classes whose header has no "datum_svozu". Example: a record with both
                        // dates set gives its datum_svozu as the plan's datum_plan.
                        if(inst.Master.Columns.Contains("datum_svozu") && !inst.Master.IsNull(0, "datum_svozu")) //jen u delivery
                            masterInst.DataContainer.SetItem(masterInst.Master, 0, "datum_plan", inst.Master.GetItemDateTime(0, "datum_svozu"));
                        else if (!inst.Master.IsNull(0, "datum_plan"))
                            masterInst.DataContainer.SetItem(masterInst.Master, 0, "datum_plan", inst.Master.GetItemDateTime(0, "datum_plan"));
                    }
                }

                switch (RecordNumbersClassNumber) // only delivery, sales order
                {
                    // Class 211 records are linked through relation 23582; every other class uses
                    // 23715.
                    case 211: masterInst.MasterRelations.AddRelations(23582, RecordNumbers, RelationSide.FromSource); break;
                    default: masterInst.MasterRelations.AddRelations(23715, RecordNumbers, RelationSide.FromSource); break;
                }

                // The plan and its relations are stored before any selected record is changed.
                masterInst.Update();
                string uzivatelsky_stav = Params.GetItemString(0, "uzivatelsky_stav", "");
                if(!String.IsNullOrEmpty(uzivatelsky_stav))//update uziv stav
                {
                    foreach(int riadok in RecordNumbers)
                    {
                        using (INrsInstance inst = NrsInstance.GetInstance(SqlSelect.GetClassNumber(riadok)))
                        {
                            inst.Retrieve(riadok);
                            // The record is saved only when its state actually differs from the
                            // requested one.
                            if(uzivatelsky_stav != inst.Master.GetItemString(0, "uzivatelsky_stav", ""))
                                inst.DataContainer.SetItem(inst.Master, 0, "uzivatelsky_stav", uzivatelsky_stav);
                            if (inst.HasChanges)
                                inst.Update();
                        }
                    }
                }

                // Returns the plan's record number, new or existing, as the action's result.
                ResultSet.Add(masterInst.RecordNumber);
            }
        }

        protected override void CheckParams(CheckParamsEventArgs e)
        {
            if (!ConfigMode)
            {
                // Uses the same "N" default as GenerovaniExpedicnihoPlanu: without a chosen plan
                // there would be nothing to retrieve.
                if (Params.GetItemString(0, "nova_expedice","N") == "N" && Params.IsNull(0,"wms_expedice"))
                    Message.Error("GatWMS022922"); //Vyberte prosím existující expediční plán, do kterého se mají položky doplnit.
            }
        }
    }
}



/*
 * For each selected production order, creates or refreshes its "receptura a podavace" record, each
 * order in its own transaction. GetData full-joins the stock lines the order needs with the lines
 * already in its recipe. PrirazeniReceptury rejects a recipe in state "U". When no recipe exists
 * yet, it first sets the order quantity to the total of the package lines. It then adds stock
 * lines missing from the recipe and deletes unpackaged recipe lines with no stock counterpart.
 * Each saved recipe number is added to the result set.
 */
using Noris.Srv;
using Noris.Cyvelin.Srv;
using System.Data;
using System.Linq;

namespace Noris.Cyvelin.Torrador
{
    public class RecepturaAPrirazeniPodavacuCwl : NrsCowley
    {        
        protected override void Init(InitEventArgs e)
        {
            Srv.Globals.CheckRunable(this, true);
        }

        public void PrirazeniPodavacu()
        {
            foreach (int v in this.RecordNumbers)
            {
                // An NrsException inside a top-level transaction is swallowed. That order's
                // transaction then ends without SetComplete and the loop continues with the next
                // order. Inside a nested transaction the exception is rethrown so the outer
                // transaction sees the failure.
                try
                {
                    DbTransaction.Current.Begin();
                    this.PrirazeniReceptury(v);
                    DbTransaction.Current.SetComplete();
                }
                catch (NrsException)
                {
                    if (DbTransaction.IsTransaction && DbTransaction.Current.IsNested)
                        throw;
                }
                finally
                {
                    // End runs on success and failure alike, pairing every Begin.
                    DbTransaction.Current.End();
                }
            }
        }

        private void PrirazeniReceptury(int vyrobniPrikaz)
        {
            const string SloupecStav = "stav";
            const string HodnotaUcetniSchvalovani = "U";
            const string HodnotaVychozi = "P";

            //najdeme stávající recepturu
            var vyrPrikaz = vyrobniPrikaz.ToDbParameter("VyrobniPrikaz");
            // Column names are inserted as constants, while the order number travels as a database
            // parameter. TOP 1 means only one recipe is taken if several exist for the order.
            var sqlZajistiReceptura = $@"
                SELECT TOP 1
                    {"cislo_subjektu"},
                    {SloupecStav}
                FROM {Repo.Classes.GetInfo(RecepturaAPodavaceInst.CisloTridy).MasterTable}
                WHERE {"vyrobni_prikaz"} = {vyrPrikaz}";

            var dataReceptura = SqlSelect.RetrieveDataRow(sqlZajistiReceptura, vyrPrikaz);

            int subjektReceptury = 0;
            // With no recipe found, the number stays 0 and the state stays "P", so the "U" check
            // below lets the order through.
            string stavReceptury = HodnotaVychozi;

            if (dataReceptura != null)
            {
                subjektReceptury = Datastore.GetRelation(dataReceptura, "cislo_subjektu");
                stavReceptury = Datastore.GetItem<string>(dataReceptura, SloupecStav, HodnotaVychozi);
            }

            // State "U" means the recipe is already finished, and the order is refused with an
            // error.
            if (stavReceptury == HodnotaUcetniSchvalovani)
            {
                Srv.Globals.MessageWithContext(Srv.Globals.MessageType.Error, vyrobniPrikaz,
                                            "Receptura a podavač pro výrobní příkaz '%0' je již ve stavu Ukončeno.",
                                            SqlSelect.GetReference(vyrobniPrikaz));
            }

            //načtu data z výr příkazu
            Datastore ds = GetData(vyrobniPrikaz);

            if (subjektReceptury <= 0)
            {
                //receptura není, nejdřív upravím množství výrobního příkazu
                var soucetQty = ds.AsEnumerable().Where(row => !Datastore.IsNull(row, "baleni"))
                                                    .Select(row => Datastore.GetItem<decimal>(row, "mnozstvi", 0.0m))
                                                    .Sum();

                if (soucetQty > 0)
                {
                    // Runs the ChngQtyPO cowley of class 1188 in the order's folder, with the
                    // summed quantity as its "qty" parameter and the parameters marked as checked.
                    // The data is then reloaded so the loop below sees quantities after the
                    // change.
                    int cwl = SqlSelect.GetFolderNumber(1188, vyrobniPrikaz);
                    using (ChngQtyPOCwl cowleyT = NrsCowley.GetCowley(1188, "ChngQtyPO", cwl, true) as ChngQtyPOCwl)
                    {
                        cowleyT.Initialize(vyrobniPrikaz, this);
                        cowleyT.DataContainer.SetItem(cowleyT.Params, 0, "qty", soucetQty);
                        cowleyT.ParamsOK = true;
                        cowleyT.Run();
                    }

                    ds = GetData(vyrobniPrikaz);
                }
            }

            using (var inst = NrsInstance.GetInstance(RecepturaAPodavaceInst.CisloTridy, Repo.Classes.GetClassFirstFolder(RecepturaAPodavaceInst.CisloTridy)))
            {
                // A new recipe is reset and linked to the order, and an existing one is retrieved
                // and edited in place.
                if (subjektReceptury == 0)
                {
                    inst.Reset();
                    inst.Master.DataContainer.SetItem(inst.Master, 0, "vyrobni_prikaz", vyrobniPrikaz);
                }
                else
                {
                    inst.Retrieve(subjektReceptury);
                }


                //doplním chybějící položky a smažu nepotřebné
                foreach (DataRow row in ds.Rows)
                {
                    int source = Datastore.GetRelation(row, "source");
                    int baleni = Datastore.GetRelation(row, "baleni");
                    int sarze = Datastore.GetRelation(row, "sarze");
                    decimal mnozstvi = Datastore.GetItem<decimal>(row, "mnozstvi", 0.0m);
                    int zdrojObjektu = Datastore.GetRelation(row, "cislo_objektu");

                    // A row with a source but no recipe line is missing from the recipe and is
                    // added. Only package rows get mnozstvi_skutecne, while structure rows leave
                    // it null.
                    if (zdrojObjektu == 0 && source != 0)
                    {
                        //add
                        int index = inst.NewEntry();
                        inst.Entries.DataContainer.SetRelation(inst.Entries, index, "zdroj", source);
                        inst.Entries.DataContainer.SetRelation(inst.Entries, index, "baleni", baleni);
                        inst.Entries.DataContainer.SetRelation(inst.Entries, index, "sarze", sarze);
                        if (baleni > 0)
                            inst.Entries.DataContainer.SetItem(inst.Entries, index, "mnozstvi_skutecne", mnozstvi);
                        else
                            inst.Entries.SetNull(index, "mnozstvi_skutecne");
                        inst.Entries.DataContainer.SetItem(inst.Entries, index, "mnozstvi", mnozstvi);
                    }
                    else if (source == 0)
                    {
                        int inx = 0;
                        while (inx < inst.Entries.RowCount())
                        {
                            if (inst.Entries.IsNull(inx, "baleni"))
                            {
                                int zdrojObjektu2 = inst.Entries.GetRelation(inx, "cislo_objektu");
                                if (zdrojObjektu2 == zdrojObjektu)
                                {
                                    inst.Entries.DeleteRow(inx);
                                    break;
                                }
                            }
                            ++inx;
                        }
                    }
                }

                inst.Update();
                this.ResultSet.Add(inst.RecordNumber);
            }
        }

        private Datastore GetData(int vyrobniPrikaz)
        {
            // Relation number joining stock-breakdown subjects to the production order in the
            // first subquery.
            const int vztahobratyPlanovaneSpotrebyVP = 24831;
            var vyrPrikazSql = vyrobniPrikaz.ToDbParameter("VyrobniPrikaz");
            // The first part lists packages linked to the order with positive stock. The second
            // part lists order structure lines whose stock is not tracked by uz_id1 and which are
            // not fictitious, with no package or batch. The full join against existing recipe
            // lines treats null baleni and sarze as 0. Unmatched rows on either side come back
            // with nulls on the other.
            var sql = $@"select s.*,d.cislo_objektu from(
                select sskr.zdroj as source,sskr.uz_id1 as baleni,sskr.sarze,sskr.pocet_stav as mnozstvi 
                from lcs.vztahysubjektu vs 
                join lcs.stav_sk_rozpad sskr on sskr.uz_id1=vs.cislo_subjektu
                where vs.cislo_vztahu={vztahobratyPlanovaneSpotrebyVP} and vs.cislo_vztaz_subjektu={vyrPrikazSql}/*vp*/ and sskr.pocet_stav > 0
                union
                select pos.source,null,null,pos.qty 
                from lcs.product_order_structure pos 
                join lcs.stav_sk ssk on ssk.sklad=pos.stock and ssk.zdroj=pos.source and ssk.sledovat_uz_id1<>'A' and pos.fictious_item<>'A'
                where pos.product_order={vyrPrikazSql}
                )s
                full join
                (
                select rap22p.* from lcs.receptura_a_podavace_22_polozka rap22p
                join lcs.receptura_a_podavace_22_hlavicka rap22h on rap22h.cislo_subjektu=rap22p.cislo_subjektu
                where rap22h.vyrobni_prikaz={vyrPrikazSql})d
                on s.source=d.zdroj and isnull(s.baleni,0)=isnull(d.baleni,0) and isnull(s.sarze,0)=isnull(d.sarze,0)";
            return SqlSelect.RetrieveDatastore(sql, vyrPrikazSql);
        }
    }
}

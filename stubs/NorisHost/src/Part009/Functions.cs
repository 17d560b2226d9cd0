// Stands in for the ERP application server: the host's own functions that 009 runs or extends (warehouse postings, reversal and
// follow-up receipt with card swap, production order release/completion, operation report posting and cancel, payroll
// calculations, work reports). Their arithmetic is not rebuilt: what a function would change beyond the values named here is
// noted in NorisHost.Database.Changes; the events the plug-ins hook are raised where the host raises them.
using System.Linq;
using NorisHost;
using Noris.Srv;

namespace Noris.LCS.Warehouse
{
    public partial class WhDocFncRealizeBaseCwl
    {
        /// <summary>After a document is posted: the follow-up actions (ActionsAfterRealizeAfterEvent) on the posted document.</summary>
        private void AfterRealize(int record)
        {
            IWhdInst inst = (IWhdInst)NrsInstance.GetInstance(ClassNumber);
            inst.Retrieve(record);
            OnActionsAfterRealizeAfter(new ActionsAfterRealizeEventArgs
            {
                Inst = inst,
                DocToReal = new DocumentToRealize { RecordNumber = record, MasterTyp = inst.Master.GetItemString(0, "typ", null), RealizeOnlyEntries = EntryNumbersToRealize != null }
            });
        }
    }

    /// <summary>The host's posting of receipts (class 210).</summary>
    public partial class WhReceiptFncRealizeCwl : WhDocFncRealizeBaseCwl { }

    /// <summary>The host's posting of issue slips (class 211).</summary>
    public partial class WhIssueFncRealizeCwl : WhDocFncRealizeBaseCwl { }

    public partial class WhIntTransFncRealizeCwl
    {
        /// <summary>Posts internal transfers (noted), each followed by RealizeAfterEvent.</summary>
        public void realizuj()
        {
            foreach (int record in RecordNumbers)
            {
                Database.Changes.Add("realizuj " + ClassNumber + ":" + record);
                OnRealizeAfter(new RealizeAfterEventArgs { DocumentToReal = new WhDocFncRealizeBaseCwl.DocumentToRealize { RecordNumber = record } });
            }
        }
    }

    public partial class SklPohybFncRozdelitPoRozpadechCowley
    {
        /// <summary>
        /// Splits the entries (RecordNumbers, object numbers) over the stock breakdowns of their goods
        /// (lcs.stav_sk_rozpad, r_ columns); FillDsRozpadyAfterEvent may drop breakdowns first. The split is noted.
        /// </summary>
        public void rozdelit_po_rozpadech()
        {
            Datastore rozpady = SqlSelect.RetrieveDatastore("select r.cislo_nonsubjektu r_rozpad, r.uz_id1 r_uz_id1, r.pocet_stav r_pocet_stav from lcs.stav_sk_rozpad r join lcs.sk_polozka p on p.zdroj = r.zdroj and p.sklad = r.sklad where r.pocet_stav > 0 and p.cislo_objektu in (" + Format.ToSql(RecordNumbers) + ")");
            OnFillDsRozpadyAfter(new FillDsRozpadyEventArgs { dsRozpady = rozpady });
            Database.Changes.Add("split " + ClassNumber + ":" + string.Join(",", RecordNumbers) + " over breakdowns " + string.Join(",", rozpady.Rows.Cast<System.Data.DataRow>().Select(r => Datastore.GetRelation(r, "r_rozpad"))));
        }
    }
}

namespace Noris.LCS.Shared
{
    public partial class SklPohybNavDokl
    {
        /// <summary>
        /// Issues the follow-up receipt (class 210, the class's first folder) of issue slip entries (RecordNumbers) with the
        /// goods swapped to the card each entry relates to by relation 103179; quantity, warehouse and package are kept and
        /// each receipt entry points to its slip entry (podklad_polozka).
        /// </summary>
        public void nav_prj_se_zamenou_karet()
        {
            INrsInstance doc = NrsInstance.GetInstance(210, Noris.Repo.Classes.GetClassFirstFolder(210));
            foreach (int entry in RecordNumbers)
            {
                int row = doc.NewEntry();
                foreach (string column in new[] { "jednotka", "pocet_jednotka", "sklad", "uz_id1" })
                {
                    object value = Database.ReadAttribute(ClassNumber, entry, column, true);
                    if (value != null) doc.Entries.SetItem(row, column, value);
                }
                int card = Database.Relations.Where(r => r.Relation == 103179 && r.Entry == entry).Select(r => r.Related).FirstOrDefault();
                doc.Entries.SetItem(row, "zdroj", card > 0 ? card : Database.ReadAttribute(ClassNumber, entry, "zdroj", true));
                doc.Entries.SetItem(row, "podklad_polozka", entry);
            }
            OnRelatedDocumentUpdateBefore(new RelatedDocumentUpdateEventArgs { RelatedDocumentInst = doc });
            doc.Update();
            ResultSet.Add(doc.RecordNumber);
        }
    }

    /// <summary>The host's reversal of warehouse document entries: each entry (RecordNumbers) gets the parameter stornovat added to its reversed quantity.</summary>
    public partial class SklPohybStorno : NrsCowley
    {
        public void vystav_storno()
        {
            decimal stornovat = Params.GetItemDecimal(0, "stornovat", 0m);
            foreach (int entry in RecordNumbers)
                foreach (Database.StoredRecord doc in Database.Records.Where(r => r.ClassNumber == ClassNumber && r.Entries.Columns.Contains("cislo_objektu")))
                    foreach (System.Data.DataRow row in doc.Entries.Rows.Cast<System.Data.DataRow>().Where(r => Datastore.GetItem(r, "cislo_objektu", 0) == entry))
                    {
                        row["pocet_stornovano"] = Datastore.GetItem(row, "pocet_stornovano", 0m) + stornovat;
                        Database.Changes.Add("storno " + ClassNumber + ":" + doc.RecordNumber + " entry " + entry + " by " + stornovat);
                    }
        }
    }
}

namespace Noris.LCS.Manufacturing
{
    /// <summary>The host's functions of production orders (class 1188).</summary>
    public partial class ProductOrderCwl : NrsCowley
    {
        /// <summary>Releases the orders to production (noted).</summary>
        public void PORelease()
        {
            foreach (int order in RecordNumbers) Database.Changes.Add("PORelease 1188:" + order);
        }

        /// <summary>Completes the orders: their status becomes A.</summary>
        public void POComplete()
        {
            foreach (int order in RecordNumbers)
                using (INrsInstance inst = NrsInstance.GetInstance(1188))
                {
                    inst.Retrieve(order);
                    inst.Master.SetItem(0, "status", "A");
                    inst.Update();
                }
        }

        /// <summary>The host's function 2899 run on a new order (noted).</summary>
        public void Funkce2899()
        {
            foreach (int order in RecordNumbers) Database.Changes.Add("function 2899 1188:" + order);
        }
    }

    public partial class RealizationCwl
    {
        /// <summary>Posts the operation reports (class 1232); the workplace cost of each comes from ProductOrderCostsCustomCostWorkplace and is noted.</summary>
        public void Realization()
        {
            foreach (int report in RecordNumbers)
            {
                ProductOrderCostsCustomCostWorkplaceArgs e = new ProductOrderCostsCustomCostWorkplaceArgs { OperationReport = report };
                OnProductOrderCostsCustomCostWorkplace(ref e);
                Database.Changes.Add("realization 1232:" + report + " workplace cost " + e.CustomCost.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>Cancels the operation reports: cancel becomes A.</summary>
        public void CancelOR()
        {
            foreach (int report in RecordNumbers)
            {
                Database.Changes.Add("CancelOR 1232:" + report);
                if (Database.Load(1232, report) != null) SqlSelect.SetAttribute(1232, report, "cancel", "A");
            }
        }
    }
}

namespace Noris.LCS.HumanResources
{
    /// <summary>The host's payroll calculation of a period (noted).</summary>
    public partial class VypocetMzdyCwl : NrsCowley
    {
        public void vypocet_mezd() => Database.Changes.Add("payroll calculation " + ClassNumber + ":" + string.Join(",", RecordNumbers));
    }

    /// <summary>The host's payroll of an employee (class 341): rebuilt from the pre-processing, and recalculated (noted).</summary>
    public partial class MzdyZamestnanceCwl : NrsCowley
    {
        public void vypocet_mezd_zamestnance() => Database.Changes.Add("payroll of employee " + string.Join(",", RecordNumbers));

        public void prepocet() => Database.Changes.Add("payroll recalculation " + ClassNumber + ":" + string.Join(",", RecordNumbers));
    }

    /// <summary>The host's generation of work reports (class 1239) for a period and department (noted; none are made).</summary>
    public partial class PracovniVykazCwl : NrsCowley
    {
        public void generovani_pracovnich_vykazu() => Database.Changes.Add("work reports for " + Params.GetItemString(0, "mzd_obdobi", "") + " department " + Params.GetItemString(0, "utvar", ""));
    }
}

namespace Noris.LCS.Invoice
{
    public partial class VystavitFDzFVCwl
    {
        /// <summary>
        /// Issues a received invoice (class 46, the class's first folder) from the issued invoice (RecordNumbers[0], class 70):
        /// its lines with their goods, text, quantity and price, each pointing to its issued line (podklad_polozka).
        /// onInvoiceInUpdateBeforeEvent comes before it is saved.
        /// </summary>
        public void VystavitFDzFV()
        {
            using (INrsInstance fv = NrsInstance.GetInstance(ClassNumber > 0 ? ClassNumber : 70))
            using (INrsInstance fd = NrsInstance.GetInstance(46, Noris.Repo.Classes.GetClassFirstFolder(46)))
            {
                fv.Retrieve(MasterRecordNumber);
                fd.Reset();
                for (int i = 0; i < fv.Entries.RowCount(); i++)
                {
                    int row = fd.NewEntry();
                    foreach (string column in new[] { "zdroj", "nazev", "pocet", "cena_jedn" })
                        if (fv.Entries.Columns.Contains(column)) fd.Entries.SetItem(row, column, fv.Entries.Rows[i][column]);
                    fd.Entries.SetItem(row, "podklad_polozka", fv.Entries.GetItemInt32(i, "cislo_objektu", 0));
                }
                OnInvoiceInUpdateBefore(new InvoiceInUpdateBeforeEventArgs { InvoiceInInstance = fd, InvoiceOutInstance = fv });
                fd.Update();
                ResultSet.Add(fd.RecordNumber);
            }
        }
    }
}

namespace Noris.LCS.Warehouse
{
    /// <summary>
    /// The host's change of a stock card's reference (class 343) from a prefix (parameter prefix, a record whose reference
    /// starts the new one) and the additional characters (doplnek): the card it is started from (Caller) gets the reference.
    /// </summary>
    public partial class ChangePrimaryCardReferenceCwl : NrsCowley
    {
        public void ChangePrimaryCardReference()
        {
            if (!(Caller is INrsInstance card)) return;
            card.Master.SetItem(0, NrsInstance.ReferenceColumn, SqlSelect.GetReference(Params.GetItemInt32(0, "prefix", 0)) + Params.GetItemString(0, "doplnek", ""));
            card.Update();
        }
    }
}

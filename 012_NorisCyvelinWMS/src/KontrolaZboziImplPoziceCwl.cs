/*
 * Creates one inventory document for the chosen WMS function and adds one inventory item to it for
 * each selected stock-state record. Each item is filled with the record's warehouse, stock card,
 * implicit position and an operator. The operator is either the one entered in the parameters or
 * the one linked to that position. CheckParams and the main method apply the same two parameter
 * rules. All records go through one transaction, so the header and every item are saved together.
 * Only the header's number is added to the ResultSet.
 */
using Noris.LCS.Base;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    class KontrolaZboziImplPoziceCwl : NrsCowley
    {
        /// <summary>
        /// Mirrors the checks at the start of KontrolaZboziImplPozice. There the values are read as
        /// numbers, so a null and a 0 are treated the same.
        /// </summary>
        protected override void CheckParams(CheckParamsEventArgs e)
        {
            if (Params.IsNull(0, "wms_funkce"))
                Message.Error("GatWMS023386"); // Je třeba zadat WMS funkci
            if (Params.GetItemString(0,"prirazeni_operatora") == "E" && Params.IsNull(0,"operator"))
                Message.Error("GatWMS023387"); // Zvolili jste zadaný operátor, ale nezadali jste operátora
        }

        /// <summary>
        /// Only "E" is tested elsewhere. Any other value, including "I", takes the operator from
        /// the position.
        /// </summary>
        protected override void FormCodeTable(object dataForm, Noris.UI.DataForm.CodeTableEventArgs e)
        {
            if (e.ActualItem == "prirazeni_operatora")
            {
                e.CodeTable.AddCodeTableItem("I", "Výchozí operátor pro inventuru pozice", true);
                e.CodeTable.AddCodeTableItem("E", "Zadaný operátor", true);
            }
            base.FormCodeTable(dataForm, e);
        }

        /// <summary>
        /// Filters only the wms_funkce lookup. Other relations get no filter, and base is not
        /// called for any relation.
        /// </summary>
        protected override void RelationFill(Noris.Srv.RelationFillEventArgs e)
        {
            if (e.RelationData.RelationColumnName == "wms_funkce")
            {
                e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 22633, "lcs.wms_funkce_22.standardni_funkce", "=", 22015);
            }
        }

        /// <summary>
        /// Provede generování inventur kmenových karet do umístění pro zvolenou WMS funkci.
        /// </summary>
        public void KontrolaZboziImplPozice()
        {
            int wmsFunkce = Params.GetItemInt32(0, "wms_funkce", 0);
            if (wmsFunkce == 0)
                Message.Error("GatWMS023386"); // Je třeba zadat WMS funkci

            int operatorId = Params.GetItemInt32(0, "operator", 0);
            string prirazeniOperatora = Params.GetItemString(0, "prirazeni_operatora");
            if (prirazeniOperatora == "E" && operatorId == 0)
                Message.Error("GatWMS023387"); // Zvolili jste zadaný operátor, ale nezadali jste operátora

            // Kept outside the using blocks, because every item must point to the header after the
            // header instance has been disposed.
            int docNumber = 0;
            try
            {
                DbTransaction.Current.Begin();

                // The header is saved first, because each item needs its RecordNumber for the
                // relation added at the end of the loop.
                using (NrsInstance inv = (NrsInstance)NrsInstance.GetInstance(22685, 22681)) // Tř.Invetura, Př.NPK
                {
                    inv.Reset();
                    inv.Name = SqlSelect.GetName(wmsFunkce, 22257);
                    inv.Update();
                    docNumber = inv.RecordNumber;
                }

                using (NrsInstance pol = (NrsInstance)NrsInstance.GetInstance(22264, 22163)) // Tř.Inventura kmenové karty, Př.NPK
                {
                    // Each record number is matched against lcs.stav_sk.cislo_nonsubjektu, and one
                    // item is created per record.
                    foreach (int rn in RecordNumbers)
                    {
                        // Left joins keep the row when the card has no place linked through
                        // relation 2803 in the same warehouse; pozice is then null. Two such
                        // places give two rows. The operator comes from relation 22698 on the
                        // place.
                        string sql =
                                    @"SELECT ss.zdroj, ss.sklad, vs1.cislo_vztaz_subjektu, m.cislo_subjektu pozice, vs2.cislo_vztaz_subjektu operator
FROM lcs.stav_sk ss
LEFT OUTER JOIN (lcs.vztahysubjektu vs1 JOIN lcs.misto m on m.cislo_subjektu = vs1.cislo_vztaz_subjektu and vs1.cislo_vztahu=2803) 
ON vs1.cislo_subjektu = ss.zdroj AND m.sklad = ss.sklad
LEFT OUTER JOIN lcs.vztahysubjektu vs2 ON vs2.cislo_vztahu = 22698 AND vs2.cislo_subjektu = m.cislo_subjektu
WHERE ss.cislo_nonsubjektu = " + Format.ToSql(rn);

                        Datastore ds = SqlSelect.RetrieveDatastore(sql);
                        int karta = ds.GetItemInt32(0, "zdroj", 0);
                        int sklad = ds.GetItemInt32(0, "sklad", 0);
                        int pozice = ds.GetItemInt32(0, "pozice", 0);
                        // A card with two matching places gives RowCount 2. A card with none gives
                        // pozice 0 (the null read with default 0). Both cases are reported with
                        // the card as context.
                        if (ds.RowCount() > 1 || pozice == 0)
                            Message.ErrorWithContext(343, 0, karta, "Kmenová karta '%0' nemá jednoznačně definováno implicitní umístění pro sklad '%1'.", SqlSelect.GetReference(karta), SqlSelect.GetReference(sklad));

                        // The same instance is reused for every record, so Reset must clear the
                        // previous item before it is filled again.
                        pol.Reset();
                        pol.DataContainer.SetRelation(pol.Master, 0, "wms_funkce", wmsFunkce);
                        pol.DataContainer.SetRelation(pol.Master, 0, "sklad", sklad);
                        pol.DataContainer.SetRelation(pol.Master, 0, "zdroj", karta);
                        pol.DataContainer.SetRelation(pol.Master, 0, "umisteni_1", pozice);

                        if (prirazeniOperatora == "E")
                            pol.DataContainer.SetRelation(pol.Master, 0, "operator", operatorId);
                        else
                        {
                            // This value is 0 when the position has no operator relation. Only in
                            // that case is the error about the position raised.
                            int op = ds.GetItemInt32(0, "operator", 0);
                            if (op == 0)
                                Message.ErrorWithContext(414, 0, pozice, "Umístění '%0' nemá navázaného operátora pro inventuru.", SqlSelect.GetReference(pozice));

                            pol.DataContainer.SetRelation(pol.Master, 0, "operator", op);
                        }

                        pol.MasterRelations.AddRelation(25042, docNumber);
                        pol.Update();
                    }
                }

                // Reached only after every item has been saved.
                DbTransaction.Current.SetComplete();
                ResultSet.Add(docNumber);
            }
            catch (NrsException)
            {
                // When nested, the error goes on to the outer transaction. When outermost, it is
                // absorbed here, and End still runs without SetComplete having been reached.
                if (DbTransaction.Current.IsNested)
                    throw;
            }
            finally
            {
                DbTransaction.Current.End();
            }
        }
    }
}

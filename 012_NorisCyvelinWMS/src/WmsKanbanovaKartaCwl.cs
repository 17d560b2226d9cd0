/*
 * Generates one class-211 issue from a set of WmsKanbanovaKartaInst records. Init refuses an empty
 * selection and records from more than one warehouse. That check is what lets GenerovaniVydejky
 * take the warehouse, folder and movement type from the first record alone. Each record then
 * becomes one issue line, linked to it on both line and header, and the saved issue's number goes
 * to ResultSet.
 */
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
  class WmsKanbanovaKartaCwl : NrsCowley
  {
    protected override void Init(InitEventArgs e)
    {
      if (RecordNumbers.Count == 0) Message.Error("GatWMS022007");
      // This counts distinct sklad values: records from one warehouse give 1 and pass, while
      // records from two warehouses give 2 and raise GatWMS022248.
      Int32Array skp; if (SqlSelect.GetInt32Array("SELECT distinct sklad FROM lcs.wms_kanbanova_karta_22 WHERE cislo_subjektu in(" + Format.ToSql(RecordNumbers) + ")", out skp) > 1) Message.Error("GatWMS022248");
    }

    public void GenerovaniVydejky()
    {
      // The whole batch runs in one transaction. An NrsException leaves it uncompleted and is
      // rethrown only when the transaction is nested.
      try
      {
        DbTransaction.Current.Begin();

        using (INrsInstance kartaInst = NrsInstance.GetInstance(WmsKanbanovaKartaInst.CisloTridy))
        {
          // 1. Nacteni dat z evidenci
          kartaInst.Retrieve(RecordNumbers[0]);
          int skladVydej = kartaInst.Master.GetItemInt32(0, "sklad");
          // The folder is the subject linked to the warehouse by relation 23655 when such a link
          // exists, otherwise the warehouse's por_vyd. If both are empty the result is 0 and an
          // error is raised.
          string sql = @"SELECT isnull(vs.cislo_vztaz_subjektu, s.por_vyd)
FROM lcs.sk_sklad s 
LEFT OUTER JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 23655 and vs.cislo_subjektu = s.cislo_subjektu
WHERE s.cislo_subjektu = " + Format.ToSql(skladVydej);
          int poradaceVydejky = SqlSelect.GetInt32(sql);
          if (poradaceVydejky == 0) Message.ErrorWithContext(151, 0, skladVydej, "GatWMS023007");

          using (Noris.LCS.Warehouse.WhdInst vydejkaInst = (Noris.LCS.Warehouse.WhdInst)NrsInstance.GetInstance(211, poradaceVydejky))
          {
            vydejkaInst.Reset();
            // The movement type is set only when the first record has one; otherwise the header
            // keeps what Reset left.
            if (!kartaInst.Master.IsNull(0, "druh_skladoveho_pohybu"))
              vydejkaInst.DataContainer.SetRelation(vydejkaInst.Master, 0, "druh_sk_pohyb", kartaInst.Master.GetItemInt32(0, "druh_skladoveho_pohybu"));
            vydejkaInst.DataContainer.SetRelation(vydejkaInst.Master, 0, "sklad", skladVydej);

            // kartaInst is reloaded for every record, so each line takes its values from its own
            // record; the first record is therefore read twice.
            foreach (int cisloSubjektu in RecordNumbers) //cyklus pres vsechny karty
            {
              kartaInst.Retrieve(cisloSubjektu);
              int radka = vydejkaInst.NewEntry();
              vydejkaInst.DataContainer.SetRelation(vydejkaInst.Entries, radka, "zdroj", kartaInst.Master.GetItem<int?>(0, "zdroj"));
              vydejkaInst.DataContainer.SetRelation(vydejkaInst.Entries, radka, "jednotka", kartaInst.Master.GetItem<int?>(0, "merna_jednotka"));
              vydejkaInst.DataContainer.SetRelation(vydejkaInst.Entries, radka, "umisteni", kartaInst.Master.GetItem<int?>(0, "misto"));
              // utvar is set only when present, so an empty value on the record does not overwrite
              // the line's default.
              if (!kartaInst.Master.IsNull(0, "utvar"))
                vydejkaInst.DataContainer.SetRelation(vydejkaInst.Entries, radka, "utvar", kartaInst.Master.GetItem<int?>(0, "utvar"));
              vydejkaInst.DataContainer.SetItem(vydejkaInst.Entries, radka, "pocet_jednotka", kartaInst.Master.GetItem<decimal?>(0, "pocet_jednotka"));
              // Relation 23654 ties each line to its record, and 23653 ties the header to every
              // record; the record's delete check looks for 23653.
              vydejkaInst.EntriesRelations.AddRelation(23654, cisloSubjektu, radka);
              vydejkaInst.MasterRelations.AddRelation(23653, cisloSubjektu, RelationSide.Cyclic);
            }
            vydejkaInst.RecalcDocument();
            vydejkaInst.Update();
            ResultSet.Add(vydejkaInst.RecordNumber);
          }
        }
        DbTransaction.Current.SetComplete();
      }
      catch (NrsException)
      {
        if (DbTransaction.Current.IsNested) throw;
      }
      finally
      {
        DbTransaction.Current.End();
      }
    }
  }
}

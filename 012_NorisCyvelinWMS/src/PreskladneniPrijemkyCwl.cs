/*
 * Moves stock recorded on class-210 receipts into the warehouses that their storage locations
 * forward to. Both public entry points select receipt lines with a positive quantity whose
 * location points via prevest_na at a location in another warehouse. They group those lines so
 * each group holds one receipt and one sklad/sklad2 pair. _GenerujPrevodky turns each group into a
 * class-211 issue linked to the receipt, realizes it and issues follow-up class-210 documents from
 * its lines. It then rewrites their locations to the forwarding targets, realizes them and gathers
 * them in ResultSet.
 */
using Noris.LCS.Warehouse;
using Noris.Repo;
using Noris.Srv;
using System.Data;
using System.Collections.Generic;
using Noris.LCS.PrimaryVATDocument;

namespace Noris.Cyvelin.WMS
{
  class PreskladneniPrijemkyCwl : NrsCowley
  {
    public void PreskladneniPrijemky()
    {
      // Each receipt gets its own transaction. An NrsException ends only that receipt, SetComplete
      // is skipped and the loop moves on to the next receipt. When the transaction is nested, the
      // exception goes up to the caller instead.
      foreach (int cisloSubjektu in RecordNumbers)
      {
        try
        {
          DbTransaction.Current.Begin();
          // Kontrola, zda je prijemka ve stavu "1"
          if (SqlSelect.GetAttributeString(210, cisloSubjektu, "stav") != "1")
            Message.ErrorWithContext(210, 0, cisloSubjektu, "GatWMS022945");

          // Kontrola, zda k prijemce neexistuje nektera z navaznych vydejek
          Int32Array poleJejichSubjektu;
          // Relation 188 is the one _GenerujPrevodky adds from every new issue to its receipt, so
          // a receipt that has already produced an issue is refused here.
          if (SqlSelect.GetRecordsForRelation(188, cisloSubjektu, RelationSide.Cyclic, out poleJejichSubjektu) > 0)
            Message.Error("GatWMS022946");

          // Nacteni dat krok 1
          string sql = @"select p.cislo_subjektu, p.cislo_objektu, p.zdroj, p.pocet_jednotka, p.jednotka, p.sklad, m.sklad sklad2
from lcs.sk_polozka p
join lcs.misto umisteni on p.umisteni = umisteni.cislo_subjektu
join lcs.misto m on m.cislo_subjektu = umisteni.prevest_na and m.sklad <> p.sklad
where p.pocet > 0 and p.cislo_subjektu = " + Format.ToSql(cisloSubjektu);

          // Nacteni dat krok 2
          Datastore datastore = SqlSelect.CreateDatastore(sql);
          // The inner join to the forwarding location drops lines whose location has no prevest_na
          // or forwards within the same warehouse. If no row is left, nothing is generated, but
          // the transaction still completes.
          if (datastore.Retrieve() > 0)
          {
            // Grouping by sklad and sklad2 alone is enough here because every row belongs to this
            // one receipt. For example, lines in two locations forwarding to warehouses 2 and 3
            // form two groups and so two issues.
            DsGroupVisitor dsgv = new DsGroupVisitor(datastore, _GenerujPrevodky, "sklad,sklad2", "cislo_objektu");
            dsgv.Grouping();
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

    /// <summary>
    /// Does the same move starting from selected receipt lines rather than whole receipts. It runs
    /// as a single transaction, so one NrsException ends the whole batch, not just one receipt.
    /// </summary>
    public void PreskladneniPolozky()
    {
      try
      {
        DbTransaction.Current.Begin();
        // Nacteni dat
        string sql = @"select p.cislo_subjektu, p.cislo_objektu, p.zdroj, p.pocet_jednotka, p.jednotka, p.sklad, m.sklad sklad2
from lcs.sk_polozka p
join lcs.misto umisteni on p.umisteni = umisteni.cislo_subjektu
join lcs.misto m on m.cislo_subjektu = umisteni.prevest_na and m.sklad <> p.sklad
where p.pocet > 0 and p.cislo_objektu in (" + Format.ToSql(RecordNumbers) + ")";

        Datastore datastore = SqlSelect.CreateDatastore(sql);
        if (datastore.Retrieve() > 0)
        {
          // cislo_subjektu joins the group key because the selected lines may come from several
          // receipts, and _GenerujPrevodky reads the receipt number from the first row of a group
          // only.
          DsGroupVisitor dsgv = new DsGroupVisitor(datastore, _GenerujPrevodky, "cislo_subjektu,sklad,sklad2", "cislo_objektu");
          dsgv.Grouping();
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

    /// <summary>
    /// Builds and posts everything for one group. Rows StartGroup through EndGroup of arg.View
    /// share one receipt and one sklad/sklad2 pair, so those three values are read from the first
    /// row only.
    /// </summary>
    private void _GenerujPrevodky(DsGroupVisitor.DsGroupEventArgs arg)
    {
      int sklad = Datastore.GetItemInt32(arg.View[arg.StartGroup].Row, "sklad");
      int sklad2 = Datastore.GetItemInt32(arg.View[arg.StartGroup].Row, "sklad2");
      int cisloSubjektuPrijem = Datastore.GetItemInt32(arg.View[arg.StartGroup].Row, "cislo_subjektu");
      // The issue is created in the folder stored as por_vydp on the source warehouse. A warehouse
      // without one stops the group with an error before anything is created.
      int poradace = SqlSelect.GetAttributeInt32(151, sklad, "por_vydp");
      if (poradace == 0) Message.ErrorWithContext(151, 0, sklad, "GatWMS022947");

      // ziskani dat krok 3, vytvoreni vydejovych a prijmovych dokladu
      int vydejkaKSubjekt = 0;
      // Nacteni instance prijemky
      using (WhdInst prijemkaInst = (WhdInst)NrsInstance.GetInstance(210))
      {
        prijemkaInst.Retrieve(cisloSubjektuPrijem);
        // vytvorim vydejku k prijemce
        using (WhdInst vydejkaInst = (WhdInst)NrsInstance.GetInstance(211, poradace))
        {
          vydejkaInst.Reset();
          if (sklad != vydejkaInst.Master.GetItemInt32(0, "sklad", 0))
            vydejkaInst.DataContainer.SetRelation(vydejkaInst.Master, 0, "sklad", sklad);
          vydejkaInst.DataContainer.SetRelation(vydejkaInst.Master, 0, "sklad2", sklad2);
          // The issue takes company_id from the receipt header, not from the folder.
          vydejkaInst.DataContainer.SetRelation(vydejkaInst.Master, 0, "company_id", prijemkaInst.Master.GetItem<int?>(0, "company_id"));

          for (int i = arg.StartGroup; i <= arg.EndGroup; i++)
          {
            int cisloObjektu = Datastore.GetItemInt32(arg.View[i].Row, "cislo_objektu");
            // Nalezeni dat krok 3.1
            int podklad = prijemkaInst.Entries.Find("cislo_objektu=" + cisloObjektu);

            // Kopirovani polozek krok 3.2
            StringArray datyNekopirovat = new StringArray();
            datyNekopirovat.Add("cislo_subjektu");
            // CopyRow appends the receipt line to the issue's entries, leaving out cislo_subjektu
            // so the copy does not carry the receipt's header number. The new row is therefore
            // always the last one.
            prijemkaInst.Entries.CopyRow(podklad, vydejkaInst.Entries, datyNekopirovat);
            int novaRada = vydejkaInst.Entries.RowCount() - 1;
            // Line numbers follow row order: the third copied line sits at index 2 and gets
            // cislo_radky 3.
            vydejkaInst.Entries.SetItem(novaRada, "cislo_radky", novaRada + 1);
            vydejkaInst.Entries.SetItem(novaRada, "stav", "0");
            if (vydejkaInst.Entries.Columns.Contains("cislo_radky_vychozi"))
              vydejkaInst.Entries.SetItem(novaRada, "cislo_radky_vychozi", vydejkaInst.Entries.GetItemInt32(novaRada, "cislo_radky"));
            vydejkaInst.Entries.SetItem(novaRada, "typ", "2");
            // pohyb and pohyb_polozka point the issue line back at the receipt and at the receipt
            // line it was copied from.
            vydejkaInst.Entries.SetItem(novaRada, "pohyb", cisloSubjektuPrijem);
            vydejkaInst.Entries.SetItem(novaRada, "pohyb_polozka", cisloObjektu);
            vydejkaInst.Entries.SetItem(novaRada, "zamek_ceny", "A");

            //zruseni podrizenosti KP DPH
            if (prijemkaInst.GetPvdDirection() != vydejkaInst.GetPvdDirection())
            {
              if (vydejkaInst.Entries.Columns.Contains("kod_dph"))
                vydejkaInst.Entries.SetNull(novaRada, "kod_dph");
              vydejkaInst.Entries.SetNull(novaRada, "kontace");
            }

            // The movement type comes from the new issue's header and replaces whatever was copied
            // from the receipt line.
            int? druh_sk_pohyb = vydejkaInst.Master.GetItem<int?>(0, "druh_sk_pohyb");
            vydejkaInst.Entries.SetItem(novaRada, "druh_sk_pohyb", druh_sk_pohyb);
            vydejkaInst.Entries.SetItem(novaRada, "puvod_ceny", "P");

            // vyrobek is replaced only when it refers to a class-1480 serial number list. The line
            // then gets a copy restricted to serial numbers issuable from the current location;
            // any other value stays as copied.
            int listOfserialNums = vydejkaInst.Entries.GetItemInt32(novaRada, "vyrobek");
            if (listOfserialNums > 0 && SqlSelect.GetClassNumber(listOfserialNums) == 1480)
            {
              ListOfSerialNumsInst serNums = (ListOfSerialNumsInst)NrsInstance.GetInstance(1480);
              serNums.Retrieve(listOfserialNums);
              int u = serNums.GetCopyForIssueDoc(TypeOfCopyListOfSerialNumsForIssueDoc.OnlySerNumForIssueFromCurLocation);
              vydejkaInst.Entries.SetItem(novaRada, "vyrobek", u);
            }

            vydejkaInst.Entries.SetNull(novaRada, "organizace");

            // Relations in ExcludedRelations are not carried over when the receipt line's
            // relations are transformed onto the issue line. Each is added only if GetNumber finds
            // it for the issue class (result > 0). po_costs is always left out; the
            // production-order and operace_vp relations are left out only when the PVD directions
            // differ.
            TransformRelationParams transformRelationsParams = TransformRelationParams.Default;
            if (Relations.GetNumber(vydejkaInst.ClassNumber, "po_costs", RelationSide.Cyclic, Relations.Direction.InOut) > 0)
              transformRelationsParams.ExcludedRelations.Add(Relations.GetNumber(vydejkaInst.ClassNumber, "po_costs", RelationSide.Cyclic, Relations.Direction.InOut));

            if (prijemkaInst.GetPvdDirection() != vydejkaInst.GetPvdDirection())
            {
              int exclRel;
              exclRel = Relations.GetNumber(vydejkaInst.ClassNumber, "product_order_structure1", RelationSide.Cyclic, Relations.Direction.InOut);
              if (exclRel > 0)
                transformRelationsParams.ExcludedRelations.Add(exclRel);

              exclRel = Relations.GetNumber(vydejkaInst.ClassNumber, "product_order1", RelationSide.Cyclic, Relations.Direction.Out);
              if (exclRel > 0)
                transformRelationsParams.ExcludedRelations.Add(exclRel);

              exclRel = Relations.GetNumber(vydejkaInst.ClassNumber, "operace_vp", RelationSide.Cyclic, Relations.Direction.InOut);
              if (exclRel > 0)
                transformRelationsParams.ExcludedRelations.Add(exclRel);
            }
            vydejkaInst.TransformRelationEntriesToEntries(novaRada, prijemkaInst, podklad, transformRelationsParams);

            // katalogove_cislo links can only be dropped after the transform has created them, and
            // this happens only when the PVD directions differ.
            if (prijemkaInst.GetPvdDirection() != vydejkaInst.GetPvdDirection())
            {
              int exclRel = Relations.GetNumber(vydejkaInst.ClassNumber, "katalogove_cislo", RelationSide.Cyclic, Relations.Direction.Out);
              if (exclRel > 0)
                vydejkaInst.EntriesRelations.DeleteRelations(exclRel, novaRada);
            }

          }
          // The issue is recalculated, linked to the receipt through relation 188 with the receipt
          // on the Left side, and then saved. RecordNumber is known only after Update, and the
          // realize step needs it.
          vydejkaInst.RecalcDocument();
          vydejkaInst.MasterRelations.AddRelation(188, cisloSubjektuPrijem, RelationSide.Left);
          vydejkaInst.Update();
          vydejkaKSubjekt = vydejkaInst.RecordNumber;
        }
      }

      // Realizuji vydejku k prijemce krok 3.3
      using (INrsCowley realizKSubjekt = NrsCowley.GetCowley(211, "realizuj", poradace, true))
      {
        // The saved issue is realized in the source warehouse's folder, with the WMS flag set in
        // UserData.
        realizKSubjekt.UserData.Add("WMS", true);
        realizKSubjekt.Initialize(vydejkaKSubjekt, this);
        realizKSubjekt.ParamsOK = true;
        realizKSubjekt.Run();
      }

      // Vyvolam navaznou prijemku krok 3.4
      Int32Array vydejkyProRealiz = new Int32Array();
      using (INrsCowley vytvorVydejkyPreso = NrsCowley.GetCowley(211, "vystav_navaznou_prj", poradace, true))
      {
        Int32Array rijemkyPoles;
        // The follow-up step runs on every item of the issue, read back from sk_polozka by its
        // header number. Its ResultSet holds the class-210 documents it produced.
        SqlSelect.GetInt32Array("select cislo_objektu from lcs.sk_polozka where cislo_subjektu =" + Format.ToSql(vydejkaKSubjekt), out rijemkyPoles);
        vytvorVydejkyPreso.Initialize(rijemkyPoles, this);
        vytvorVydejkyPreso.ParamsOK = true;
        vytvorVydejkyPreso.Run();
        vydejkyProRealiz = vytvorVydejkyPreso.ResultSet;
      }

      // Propis misto u polozek krok 3.5
      foreach (int vydejkaRealiz in vydejkyProRealiz)
      {
        using (INrsInstance vydejkaNavazInst = NrsInstance.GetInstance(210))
        {
          vydejkaNavazInst.Retrieve(vydejkaRealiz);
          for (int i = 0; i < vydejkaNavazInst.Entries.RowCount(); i++)
          {
            // Each follow-up line gets as its location the prevest_na target of the location of
            // the item named in podklad_polozka, so it lands on the forwarding target.
            int polozkaRealiz = vydejkaNavazInst.Entries.GetItemInt32(i, "podklad_polozka");
            string sql = "select umisteni.prevest_na from lcs.sk_polozka p join lcs.misto umisteni on p.umisteni = umisteni.cislo_subjektu where p.cislo_objektu = " + Format.ToSql(polozkaRealiz);
            int umisteni = SqlSelect.GetInt32(sql);
            vydejkaNavazInst.Entries.DataContainer.SetRelation(vydejkaNavazInst.Entries, i, "umisteni", umisteni);
          }
          // Each follow-up document is saved with its new locations before step 3.8 realizes it.
          vydejkaNavazInst.Update();
        }
      }

      //krok 3.8
      // realizuji navazujici prijemky
      using (INrsCowley realizujVrnVydejky = NrsCowley.GetCowley(210, "realizuj", SqlSelect.GetFolderNumber(vydejkyProRealiz[0]), true))
      {
        // All follow-up documents of this group are realized in one run, using the folder of the
        // first one.
        realizujVrnVydejky.UserData.Add("WMS", true);
        realizujVrnVydejky.Initialize(vydejkyProRealiz, this);
        realizujVrnVydejky.ParamsOK = true;
        realizujVrnVydejky.Run();
      }

      // ResultSet accumulates across groups, so a run over several receipts or warehouse pairs
      // returns every follow-up document created.
      ResultSet.AddRange(vydejkyProRealiz);
    }
  }
}

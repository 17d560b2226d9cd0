/*
 * Server-side extensions for WMS records, built on Noris instance, extender and batch-routine base
 * classes. One extender narrows relation browse lists to a fixed folder class per relation number.
 * A batch routine copies non-null parameters onto each selected record. Instance classes for zones
 * and modules filter browses, fill derived columns and code tables, and run SQL checks after each
 * save. The extender keeps its instance only through a weak reference, so its handler depends on
 * Register having run first.
 */
using System;
using System.Data;
using System.Linq;

using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
  /// <summary>
  /// Attaches to an NrsInstance and subscribes to its relation fill event.
  /// </summary>
  internal class WmsClassExtenderSklad : INrsClassExtender
  {
    /// <summary>
    /// Does not keep the instance alive; _Inst returns null once the target has been collected.
    /// </summary>
    WeakReference<NrsInstance> _InstWeakReference;
    NrsInstance _Inst
    {
      get
      {
        NrsInstance inst;
        return _InstWeakReference.TryGetTarget(out inst) ? inst : null;
      }
    }

    /// <summary>
    /// Only an NrsInstance sender gets the handler; any other sender leaves the extender without a
    /// reference. Each call adds the handler again, so calling it twice for one instance would add
    /// each filter twice.
    /// </summary>
    public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
    {
      if (sender is NrsInstance inst)
      {
        _InstWeakReference = new WeakReference<NrsInstance>(inst);

        // The target is still held by the local inst here, so _Inst cannot be null at this point.
        _Inst.RelationFillEvent += new RelationFillEventHandler(Inst_RelationFillEvent);
      }
    }

    /// <summary>
    /// Maps the relation number to a folder class and filters the browse on
    /// lcs.poradace.cislo_tridy through relation 6259. For example, 22676, 23240, 23587 and 23655
    /// all give class 211. Unlisted relation numbers leave the filter unchanged.
    /// </summary>
    private void Inst_RelationFillEvent(object sender, RelationFillEventArgs e)
    {
      switch(e.RelationData.RelationNumber)
      {
        //123	výrobní oblast
        case 23630://výrobní oblast UDA
          e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6259, "lcs.poradace.cislo_tridy", "=", 22236);
          break;
        //1001	zákazník
        case 22658://příjem UDA
          e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6259, "lcs.poradace.cislo_tridy", "=", 802);
          break;
        //1002	cenová skupina
        case 22676://příjem UDA
        case 23240://objednávka pro pravidla UDA
        case 23587://výprodejkové omezení
        case 23655://minimální odchylka pro porovnání BOMu
          e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6259, "lcs.poradace.cislo_tridy", "=", 211);
          break;
        //1003	výrobní střídavost
        case 22675://příjem UDA
          e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6259, "lcs.poradace.cislo_tridy", "=", 210);
          break;
        //1004	výrobní projekt
        case 22674://příjem UDA
        case 22703://UDA pro Kanban položku
          e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6259, "lcs.poradace.cislo_tridy", "=", 825);
          break;
        //1005	albo
        case 22682://příjem UDA
        case 22709://pevné UDA při příjmu z výroby
        case 22771://albo při zkompletizování
        case 23016://albo při lince
          e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6259, "lcs.poradace.cislo_tridy", "=", 214);
          break;
        //1006	pracoviště
        case 22776://při zkompletizování
          e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6259, "lcs.poradace.cislo_tridy", "=", 212);
          break;
        //1007	provozovna
        case 22777://při zkompletizování
          e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6259, "lcs.poradace.cislo_tridy", "=", 1188);
          break;
        //1009	objednávka zákazníka
        case 23018://při lince
        case 23019://při lince
          e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6259, "lcs.poradace.cislo_tridy", "=", 479);
          break;
        //1010	příslušenství
        case 22710://pevné UDA při příjmu z výroby
          e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6259, "lcs.poradace.cislo_tridy", "=", 213);
          break;
        //1014	položka objednávky nákupu
        case 23119://požadavek na pohyb u položky objednávky
        case 23123://položka objednávky nákup UDA
        case 23124://položka objednávky nákup UDA příjemky 
          e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6259, "lcs.poradace.cislo_tridy", "=", 445);
          break;
        //1016 výrobek skladovatelná komponenta
        case 24330://požadavek materiálu pro výrobky
          e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6259, "lcs.poradace.cislo_tridy", "=", 343);
          break;
      }
    }
  }

  public class SetWmsAtributyCwl : NrsCowley
  {
    /// <summary>
    /// Sets the progress range to the number of selected records, which SetWmsAtributy then
    /// advances one step per record.
    /// </summary>
    protected override void Init(InitEventArgs e)
    {
      Progress.Init(0, RecordNumbers.Count);
    }

    /// <summary>
    /// Only parameters that are not null are written, so empty fields keep the record's current
    /// values. The three UDA columns are prefixed with WmsGlobals.UDAMisto, with dots turned into
    /// underscores. For example, a prefix "a.b" yields column "a_b_wms_typ". skladovatelne_misto is
    /// written without a prefix.
    /// </summary>
    public void SetWmsAtributy()
    {
      // One instance serves all records; each Retrieve loads the next record into it before its
      // items are set.
      INrsInstance s = NrsInstance.GetInstance(RecordNumbersClassNumber);
      string udaMisto = WmsGlobals.UDAMisto;
      udaMisto = udaMisto.Replace('.', '_');

      for (int i = 0; i < RecordNumbers.Count; i++)
      {
        // An NrsException from Retrieve, SetItem or Update skips that record with no message.
        // Other exceptions leave the loop. The finally block still advances progress in either
        // case.
        try
        {
          s.Retrieve(RecordNumbers[i]);

          if (!Params.IsNull(0, "wms_typ")) s.DataContainer.SetItem(s.Master, 0, udaMisto + "_wms_typ", Params.GetItemString(0, "wms_typ"));

          if (!Params.IsNull(0, "wms_druh")) s.DataContainer.SetItem(s.Master, 0, udaMisto + "_wms_druh", Params.GetItemString(0, "wms_druh"));

          if (!Params.IsNull(0, "zohlednovat_delitele")) s.DataContainer.SetItem(s.Master, 0, udaMisto + "_zohlednovat_delitele", Params.GetItemString(0, "zohlednovat_delitele"));

          if (!Params.IsNull(0, "skladovatelne_misto")) s.DataContainer.SetItem(s.Master, 0, "skladovatelne_misto", Params.GetItemString(0, "skladovatelne_misto"));

          s.Update();
          // Reached only after Update succeeds, so the info message marks saved records only.
          Message.InfoWithContext(RecordNumbersClassNumber, 0, RecordNumbers[i], "GatWMS022003");
        }
        catch (NrsException) { }
        finally
        {
          Progress.DoProgressRelative(1);
        }
      }
    }
  }

  public class WmsPrioritaInst : NrsInstance
  {
    
  }

  public class WmsDostupnostInst : NrsInstance
  {
    
  }

  public class WmsZonaInst : NrsInstance
  {
    /// <summary>
    /// For relation 23690, limits the browse to lcs.misto rows whose sklad equals this zone's
    /// sklad.
    /// </summary>
    protected override void RelationFill(RelationFillEventArgs e)
    {
      int cislo_skladu;
      switch(e.RelationData.RelationNumber)
      {
        //1000	Sklad jméno
        case 23690:
          cislo_skladu = Master.GetItemInt32(0, "sklad");
          e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 2519, "lcs.misto.sklad", "=", cislo_skladu);
          break;
      }
    }

    /// <summary>
    /// Checks every subject on the first side of relation 23691 for zones duplicated within this
    /// zone's warehouse.
    /// </summary>
    protected override void UpdateAfter(UpdateEventArgs ea)
    {
      MasterRelations.GetRelations(23691, RelationSide.First, out Int32Array zdrojeDuplicit);
      
      foreach(int zdroj in zdrojeDuplicit)
      {
        KontrolaDuplicity(zdroj, Master.GetItemInt32(0, "sklad"));
      }
    }

    /// <summary>
    /// Counts zones linked to zdroj through relation 23691, grouped by warehouse, and keeps only
    /// groups with more than one zone. With sklad at 0 or below, every warehouse is grouped. For
    /// example, two zones of warehouse 5 linked to one source give count 2, which raises the error
    /// with the source's reference.
    /// </summary>
    public static void KontrolaDuplicity(int zdroj, int sklad)
    {
      string sq_Duplicity =
        "select count(*) \r\n" +
        "from lcs.wms_zona_22 z \r\n" +
        "join lcs.vztahysubjektu vs on vs.cislo_subjektu = z.cislo_subjektu and vs.cislo_vztahu = 23691 \r\n" +
        "where vs.cislo_vztaz_subjektu = " + Format.ToSql(zdroj) + "\r\n";

      if (sklad > 0) sq_Duplicity += 
        "and z.sklad =  " + Format.ToSql(sklad) + "\r\n";

      sq_Duplicity +=
        "group by z.sklad\r\n" +
        "having count(*) > 1\r\n";

      if (SqlSelect.GetInt32(sq_Duplicity) > 1) Message.Error("GatWMS022452", SqlSelect.GetReference(zdroj));
    }
  }

  public class WmsModulInst : NrsInstance
  {
    #region Const
    /// <summary>
    /// Class number of the module records.
    /// </summary>
    public const int CisloTridy = 22258;
    #endregion

    /// <summary>
    /// After a reset, the record starts as active ("A").
    /// </summary>
    protected override void ResetAfter(ResetEventArgs e)
    {
      Master.SetItem<string>(0, "aktivni", "A");
    }
    
    /// <summary>
    /// The hotkey items list the stored codes with their labels: 112–125 for F1–F14 and 304–313 for
    /// CTRL+0 to CTRL+9. The base call runs for every item, including hotkey.
    /// </summary>
    protected override void FormCodeTable(object dataForm, UI.DataForm.CodeTableEventArgs e)
    {
      if (e.ActualItem == "hotkey")
      {
        e.CodeTable.AddCodeTableItem("112", "F1");
        e.CodeTable.AddCodeTableItem("113", "F2");
        e.CodeTable.AddCodeTableItem("114", "F3");
        e.CodeTable.AddCodeTableItem("115", "F4");
        e.CodeTable.AddCodeTableItem("116", "F5");
        e.CodeTable.AddCodeTableItem("117", "F6");
        e.CodeTable.AddCodeTableItem("118", "F7");
        e.CodeTable.AddCodeTableItem("119", "F8");
        e.CodeTable.AddCodeTableItem("120", "F9");
        e.CodeTable.AddCodeTableItem("121", "F10");
        e.CodeTable.AddCodeTableItem("122", "F11");
        e.CodeTable.AddCodeTableItem("123", "F12");
        e.CodeTable.AddCodeTableItem("124", "F13");
        e.CodeTable.AddCodeTableItem("125", "F14");

        e.CodeTable.AddCodeTableItem("304", "CTRL+0");
        e.CodeTable.AddCodeTableItem("305", "CTRL+1");
        e.CodeTable.AddCodeTableItem("306", "CTRL+2");
        e.CodeTable.AddCodeTableItem("307", "CTRL+3");
        e.CodeTable.AddCodeTableItem("308", "CTRL+4");
        e.CodeTable.AddCodeTableItem("309", "CTRL+5");
        e.CodeTable.AddCodeTableItem("310", "CTRL+6");
        e.CodeTable.AddCodeTableItem("311", "CTRL+7");
        e.CodeTable.AddCodeTableItem("312", "CTRL+8");
        e.CodeTable.AddCodeTableItem("313", "CTRL+9");
      }
      base.FormCodeTable(dataForm, e);
    }

    /// <summary>
    /// For relation 23588, rebuilds sklady_agg on the changed row from the linked subjects'
    /// references, sorted and joined by commas. For example, B and A give "A,B". A row with no
    /// linked subjects gets an empty string.
    /// </summary>
    protected override void RelationChangedAfter(RelationChangedEventArgs e)
    {
      string eager;

      switch(e.RelationData.RelationNumber)
      {
        //1027	Omezení skladů
        case 23588:
          eager = "";
          if(EntriesRelations.GetRelations(23588, e.ActualDataRowNumber, out Int32Array cislaSkladuProRadek) > 0)
          {
            eager = SqlSelect.GetString("select string_agg(reference_subjektu, ',') within group (order by reference_subjektu) from lcs.subjekty where cislo_subjektu in (" + Format.ToSql(cislaSkladuProRadek) + ")");
          }
          Entries.SetItem<string>(e.ActualDataRowNumber, "sklady_agg", eager);
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Chooses the filter by column name, not relation number. The start-function browse offers
    /// only the distinct wms_funkce values already in this module's entries.
    /// </summary>
    protected override void RelationFill(RelationFillEventArgs e)
    {
      switch(e.RelationData.RelationColumnName)
      {
        case "spustit_pri_startu":
          Int32Array funkce = new Int32Array(Entries.AsEnumerable().Select(x => x.GetItemInt32("wms_funkce")).Distinct().ToArray());
          e.Omd.BrowseData.BigFilter.AddFilterExpression(
            0,
            "lcs.wms_funkce_22.cislo_subjektu",
            "lcs.wms_funkce_22.cislo_subjektu in (" + Format.ToSql(funkce) + ")"
          );
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// A start function set on the master must also appear as a wms_funkce in this module's item
    /// rows. A query result of 0 is treated as not found and raises the error.
    /// </summary>
    protected override void UpdateAfter(UpdateEventArgs ea)
    {
      int funkce = Master.GetItemInt32(0, "spustit_pri_startu");
      if (funkce > 0)
        if (SqlSelect.GetInt32(
          "select top 1 cislo_objektu from lcs.wms_modul_22_polozka where wms_funkce = " + Format.ToSql(funkce) +
          " and cislo_subjektu = " + Format.ToSql(RecordNumber)) == 0) Message.Error("GatWMS023380");
    }
  }
}

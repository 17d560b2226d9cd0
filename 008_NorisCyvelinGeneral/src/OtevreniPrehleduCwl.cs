/*
 * Opens a browse window limited to the records the function was run on, using a template the user
 * picks. RelationFill narrows the template lookup and CheckParams requires a template.
 * OtevreniPrehledu then builds a filter over the selected record numbers, sets the template and a
 * title, and opens the browse.
 */
using System;
using System.Linq;
using Noris.UI.DataForm;
using Noris.LCS.Base;
using Noris.LCS.Helios;
using Noris.Kernel;
using Noris.Srv;

namespace Noris.Cyvelin.General
{
  public class OtevreniPrehleduCwl : NrsCowley
  {
    #region Override metody

    protected override void Init(InitEventArgs e)
    {
      if (!ConfigMode)
      {
        // Only checked outside ConfigMode, so the function can still be configured with no records
        // selected.
        if (RecordNumbers.Count < 1)
          Message.Error("Funkce musí být spuštěna alespoň nad jedním záznamem.");
      }
    }

    protected override void RelationFill(RelationFillEventArgs e)
    {
      // Filtr šablon podle typu 'T' a třídy
      e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.template.typ", "=", "T");
      // Template lookup is limited to type 'T' templates whose class number equals this class.
      e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6252, "lcs.template.cislo_tridy", "=", ClassNumber);
    }

    protected override void CheckParams(CheckParamsEventArgs e)
    {
      if (Params.IsNull(0, "sablona"))
        Message.Error("Šablona musí být zadána.");
    }
    #endregion

    public void OtevreniPrehledu()
    {
      int sablonaCislo = Params.GetItemInt32(0, "sablona");
	  // Vytvoření a otevření prohlížeče
      OpenBrowseData args = new OpenBrowseData(ClassNumber, 0);
      Noris.Repo.Classes.Info ClassInfo = Noris.Repo.Classes.GetInfo(ClassNumber);
      string tableName = ClassInfo.MasterTable.ToLowerInvariant();
      string pkName = Repo.Classes.PrimaryKeyName(ClassNumber);
      string filterName = tableName + "." + pkName;
      // The filter is built from the master table name, lowercased, and its primary key. For
      // records 5, 8 and 13 it reads 'table.pk in (5,8,13)'.
      args.BigFilter.AddFilterExpression(0, filterName, filterName + " in (" + RecordNumbers.ToString(",") + ")");
      args.TemplateNumber = sablonaCislo;

      //Create a title for the browse data window
      string titleText = SqlSelect.GetValue<string>("SELECT vlozeny_nazev FROM lcs.noris_templates WHERE cislo_template = " + Format.ToSql(sablonaCislo));
      // The title is the template's inserted name, then the message text and the first record's
      // reference when that reference is not blank. ' ..' is added when more than one record is
      // selected, and it always ends with '.'.
      string firstItem = SqlSelect.GetReference(RecordNumbers[0], RecordNumbersClassNumber);
      if (!string.IsNullOrWhiteSpace(firstItem))
        titleText += " " + Message.GetMessage("GatGeneral000048") + " " + firstItem;
      if(RecordNumbers.Count > 1)
        titleText += " ..";
      titleText += ".";
      args.TitleText = titleText;
      Windows.OpenBrowse(args);
    }
  }
}

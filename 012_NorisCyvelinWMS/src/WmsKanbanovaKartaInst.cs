/*
 * Record logic for the card class. It guards deletion, fills the unit and name when a source is
 * linked, and narrows the lists offered when picking a location or a movement type. The class and
 * folder numbers are exposed as constants for code that opens these records.
 */
using Noris.Repo;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
  /// <summary>
  /// Kanbanova karta
  /// </summary>
  public class WmsKanbanovaKartaInst : NrsInstance
  {

    public const int CisloTridy = 22393;//_CLASS_

    public const int CisloPoradace = 22360;//_FOLDER_


    /// <summary>
    /// Provede kontrolu před smazáním
    /// </summary>
    protected override void CheckBeforeDelete(DeleteEventArgs e)
    {//_OVR_
      Retrieve();
      // A null aktivni reads as "A", so a record counts as active unless it is explicitly set
      // otherwise. Deleting an active record is canceled with a warning.
      if (Master.GetItemString(0, "aktivni", "A") == "A")
      {
        Message.WarningWithContext(ClassNumber, FolderNumber, RecordNumber, "GatWMS022451", Reference);
        e.Canceled = true;
      }

      Int32Array skupina;
      // Relation 23653 is what GenerovaniVydejky adds from each generated issue to its records.
      // When such links exist, the user is asked, and the answer decides whether deletion is
      // canceled.
      if (MasterRelations.GetRelations(23653, RelationSide.Left, out skupina) > 0)
        if (ModalWindows.YesNo(0, Message.GetMessage("GatWMS023008", Reference)) == (int)YesNo.Yes)
          e.Canceled = true;
    }


    /// <summary>
    /// Událost "Provazba: navazné hodnoty se dosadí až po změně relace"
    /// </summary>
    protected override void RelationChangedAfter(RelationChangedEventArgs e)
    {
      #region Nacteni parametru

      string relace = e.RelationData.RelationColumnName;

      #endregion

      switch (relace)
      {
        #region case "zdroj"
        // "Zdroj"
        case "zdroj": //_CHANGE_AFTER_zdroj_

        int? jednotkaMnozstviZdroje = null;
        // In insert mode, the unit and record name come from the chosen class-343 source record.
        // Otherwise jednotkaMnozstviZdroje stays null and the unit relation is cleared.
        if (e.InsertMode)
        {
          jednotkaMnozstviZdroje = SqlSelect.GetAttribute<int?>(343, e.NewValue, "merna_jednotka");
          this.Name = Noris.Srv.SqlSelect.GetAttributeString(343, e.NewValue, "nazev_subjektu");
        }

        DataContainer.SetRelation(Master, 0, "merna_jednotka", jednotkaMnozstviZdroje);
        break;
        #endregion

      }
    }


    /// <summary>
    /// Událost "Navázání: doplnění číselníku"
    /// </summary>
    protected override void RelationFill(RelationFillEventArgs e)
    {
      #region Nacteni parametru

      string relace = e.RelationData.RelationColumnName;

      #endregion

      switch (relace)
      {

        #region "Misto"

        case "misto": //_BEFORE_FILTER_misto_
        // With no warehouse on the record, the default 0 applies and locations are not filtered.
        // With warehouse 5, only locations of warehouse 5 are offered.
        var skladuvani = Master.GetItemInt32(0, "sklad", 0);
        if (skladuvani > 0)
          e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 2519, "lcs.misto.sklad", "=", skladuvani);
        break;
        #endregion

        #region "Druh skladoveho pohybu"

        case "druh_skladoveho_pohybu": //_BEFORE_FILTER_druh_skladoveho_pohybu_
        // The movement types offered are limited to those whose druh_pohybu is "2".
        e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.druh_sk_pohyb.druh_pohybu", "=", "2");
        break;
        #endregion
      }
    }
  }
}

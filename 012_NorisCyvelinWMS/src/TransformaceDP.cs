/*
 * Edits a class-tree selection kept as an XML fragment in row 0, column _colname, of a caller's
 * Datastore, shown as a dialog. When layout hands over the ClassTreeView, the tree is loaded from
 * the saved XML or, if the cell is empty, from a standard selection rooted at the start class. OK
 * writes the tree state back into that cell, and delete sets the cell to null; both then close the
 * page.
 */
using System.IO;
using System.Xml;
using System.Text;
using Noris.Srv;
using Noris.UI;
using Noris.UI.Window;

namespace Noris.Cyvelin.WMS
{
  #region TransformaceDP

  public class TransformaceDP : NrsDynamicPage
  {
    Datastore _parametry;
    string _colname;
    int _startClass;
    /// <summary>
    /// Assigned only in SetControlParams; _InitCTV and the button handler depend on that call
    /// having come first.
    /// </summary>
    ClassTreeView _ctv;

    public TransformaceDP(Datastore parametry, string colname, int startClass)
      : base()
    {
      Template = "/App/Cyvelin/WMS/Forms/w_TransformaceDP.page.xml";
      this._parametry = parametry;
      this._colname = colname;
      this._startClass = startClass;
    }

    public override void PreInitDynamicPage(PreInitDynamicPageEventArgs e)
    {
      e.WindowStyle = WindowStyles.Dialog;
    }

    void _InitCTV()
    {
      // zpracovat datový popis
      string hodnota = _parametry.GetItemString(0, _colname);
      // Null or empty text builds a fresh tree at _startClass instead of importing saved state.
      if ( (hodnota != null) && (hodnota.Length > 0) )
      {
        StringReader stringReader = new StringReader(hodnota);
        XmlReaderSettings readerSettings = new XmlReaderSettings();
        // Fragment level matches the fragment writer used on OK, so saved text without a single
        // root still reads back.
        readerSettings.ConformanceLevel = ConformanceLevel.Fragment;
        using ( XmlReader reader = XmlReader.Create(stringReader, readerSettings) )
        {
          _ctv.ImportState(reader);
        }
      }
      else
      {
        string selectedClasses = ClassTreeView.CreateStandardSelectedClasses();
        _ctv.CTV_Init(_startClass, selectedClasses, "");
      }

    }

    /// <summary>
    /// Vyvolá se po rozvržení dialogu a slouží pro nastavení vlastností jednotlivých ovládacích prvků.
    /// </summary>
    /// <param name="dpc">Instance DynPageControlu</param>
    public override void SetControlParams(NrsDynPageControl dpc)
    {
      base.SetControlParams(dpc);

      if (dpc is ClassTreeView)
      {
        _ctv = ((ClassTreeView)dpc);
        _ctv.ClassTreeViewSettings.AllowMultiNodeInSameLevel = false;
        _InitCTV();
      }
    }

    public override void InitDynamicPage(InitDynamicPageEventArgs e)
    {
      base.InitDynamicPage(e);
      e.OnCloseQuery = false;
    }

    public override string GetTitle()
    {
      return Message.GetMessage("GatWMS022927");
    }

    // Běží na serveru
    protected override void ItemButtonClicked(ItemButtonClickedEventArgs e)
    {
      base.ItemButtonClicked(e);
      switch (e.ActualItem)
      {
        case "btnOK":
          StringBuilder strBuilder = new StringBuilder();
          XmlWriterSettings writerSettings = new XmlWriterSettings();
          writerSettings.ConformanceLevel = ConformanceLevel.Fragment;
          using ( XmlWriter writer = XmlWriter.Create(strBuilder, writerSettings) )
          {
            _ctv.ExportState(writer);
          }
          // This is the same cell _InitCTV reads, so reopening the dialog restores this state.
          // Writing null instead, as the delete branch does, makes the next open start from the
          // standard selection.
          _parametry.DataContainer.SetItem(_parametry, 0, _colname, strBuilder.ToString());
          Close();
          break;
        case "btnSmazat":
          _parametry.DataContainer.SetItem(_parametry, 0, _colname, null);
          Close();
          break;
        default:
          break;
      }
    }
  }

  #endregion
}

/*
 * Holds the form and action handlers of the WMS module. WmsFunkceInst checks WMS function records
 * and offers static helpers that parse a record's Parametry XML into a DataRow and read typed
 * values with defaults. The module-config classes disable menu items, filter relation pickers and
 * reload the cached config after a save. Several NrsCowley actions work on one selected record:
 * they create a catalogue number record, link a document to a shipment, and manage an item's
 * implicit and alternative positions through rows in lcs.vztahysubjektu. The actions that write to
 * the database run inside DbTransaction.Current, with Begin, SetComplete on success and End in
 * finally.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Noris.Repo;
using Noris.Clients;
using Noris.Srv;
using Noris.UI;
using Noris.UI.Window;
using System.Xml;

namespace Noris.Cyvelin.WMS
{
  #region WmsFunkceInst

  public class WmsFunkceInst : NrsInstance
  {
    /// <summary>
    /// Konstantní označení formuláře pro editaci nastavení pro WMS funkci ke konkrétní standardní funkci.
    /// </summary>
    public const int CisloTridy = 22257;

    /// <summary>
    /// Při tvorbě nového záznamu naplní se defaultní pole
    /// </summary>
    /// <param name="e">Argumenty události volané po vygenerování nového záznamu pomocí ezu.lcs.sp_002_ccxKmen.</param>
    protected override void ResetAfter(ResetEventArgs e)
    {
      Master.SetItem(0, "aktivni", "A");
    }

    protected override void RelationChangedAfter(RelationChangedEventArgs e)
    {
      switch (e.RelationData.RelationColumnName)
      {
        case "standardni_funkce":
          // Name takes the event's Name whenever the standardni_funkce relation changes; changes
          // to other relation columns leave it alone.
          Name = e.Name;
          break;
      }
    }

    protected override void CheckBeforeUpdate(UpdateEventArgs ea)
    {
      // Saving a record without a standard function is reported as an error before the update.
      if (Master.IsNull(0, "standardni_funkce"))
      {
        Message.Error("GatWMS022002");
      }
    }

    /// <summary>
    /// Vrací datarow s parametry
    /// </summary>
    /// <param name="recordNumber"></param>
    /// <returns></returns>
    public static DataRow _GetParametry(int recordNumber)
    {
      // Parametry comes from the cached WmsFunkce store entry. DataSet.ReadXml parses it with an
      // inferred schema, and only the first row of the first table is returned.
      string parametry = Stores.WmsFunkce.GetInfo(recordNumber).Parametry;
      // Null or empty text returns null, which _ExtractParametr treats as missing and answers with
      // the default.
      if (!string.IsNullOrEmpty(parametry))
      {
        System.Data.DataSet tabulka = new System.Data.DataSet();
        tabulka.ReadXml(new XmlTextReader(new StringReader(parametry)), XmlReadMode.Auto);
        return tabulka.Tables[0].Rows[0];
      }
      return null;
    }

    /// <summary>
    /// Vrací konkrétní parametr z datarow
    /// </summary>
    /// <param name="parametry"></param>
    /// <param name="parametr"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public static int _ExtractParametr(DataRow parametry, String parametr, int defaultValue)
    {
      int result = defaultValue;

      // The default stays unless the row exists, has the column and holds a non-null value;
      // otherwise Convert.ToInt32 converts the stored value, so text 5 gives 5.
      if (parametry != null && parametry.Table.Columns.Contains(parametr) && !parametry.IsNull(parametr))
        result = Convert.ToInt32(parametry[parametr]);

      return result;
    }

    /// <summary>
    /// Vrací konkrétní parametr z datarow
    /// </summary>
    /// <param name="parametry"></param>
    /// <param name="parametr"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public static string _ExtractParametr(DataRow parametry, String parametr, String defaultValue)
    {
      string result = string.Empty;

      // result is still empty when the else-if is tested, so that test is always true. A missing
      // row, column or null value therefore returns defaultValue, while a present value, even
      // empty text, is returned as stored.
      if (parametry != null && parametry.Table.Columns.Contains(parametr) && !parametry.IsNull(parametr))
        result = (string)parametry[parametr];
      else if (string.IsNullOrEmpty(result))
        result = defaultValue;

      return result;
    }

    /// <summary>
    /// Vrací konkrétní parametr WMS funkce
    /// </summary>
    /// <param name="recordNumber"></param>
    /// <returns></returns>
    public static string GetParametr(int recordNumber, string parametr, string defaultValue)
    {
      // A record number of zero or below skips the lookup and returns defaultValue directly.
      if (recordNumber > 0)
      {
        DataRow parametry = _GetParametry(recordNumber);
        return _ExtractParametr(parametry, parametr, defaultValue);
      }
      else
        return defaultValue;
    }
  }
  #endregion

  #region WmsFunkceStandardInst
  public class WmsFunkceStandardInst : NrsInstance
  {
    public static void SetWindowParams(WindowParamsEventArgs e)
    {
      Noris.UI.Menu nabidka = e.Menu;
      MenuItem topmenu = nabidka.MenuBar[0];
      MenuItem item = null;
      // The NEW and DELETE submenus of the first menu-bar entry are disabled when found; missing
      // items are skipped.
      item = topmenu.Find("NEW", MenuItem.ItemTypes.SubMenu);
      if (item != null)
        item.Enable = false;
      item = topmenu.Find("DELETE", MenuItem.ItemTypes.SubMenu);
      if (item != null)
        item.Enable = false;
    }

    /// <summary>
    /// Konstantní označení formuláře pro editaci nastavení pro WMS funkci Standardní funkce.
    /// </summary>
    public static int CisloTridy = 22256;
  }
  #endregion

  #region WmsModulConfigInst
  public class WmsModulConfigInst : NrsInstance
  {
    public static void SetWindowParams(WindowParamsEventArgs e)
    {
      Noris.UI.Menu nabidka = e.Menu;
      MenuItem topmenu = nabidka.MenuBar[0];
      MenuItem item = null;
      // Same menu restriction as in WmsFunkceStandardInst.
      item = topmenu.Find("NEW", MenuItem.ItemTypes.SubMenu);
      if (item != null)
        item.Enable = false;
      item = topmenu.Find("DELETE", MenuItem.ItemTypes.SubMenu);
      if (item != null)
        item.Enable = false;
    }

    protected override void FormDataChanged(FormDataChangedEventArgs e)
    {
      // Both columns are hidden whenever class 22323 is not licensed, and this is re-evaluated on
      // every form data change.
      Master.Form.ColumnInvisible("interval_zprav_wms", !Classes.IsLicensed(22323));
      Master.Form.ColumnInvisible("wms_ukoly", !Classes.IsLicensed(22323));
    }

    protected override void ResetBefore(ResetEventArgs e)
    {
      // Creating a new record is answered with an error when a row with a positive number already
      // exists in lcs.wms_modul_config_22.
      int cisloSubjektu = SqlSelect.GetInt32("select top 1 cislo_nonsubjektu from lcs.wms_modul_config_22", 0);
      if (cisloSubjektu > 0)
        Message.Error("GatWMS022189");
    }

    protected override void UpdateAfter(UpdateEventArgs ea)
    {
      // The cached Stores.WmsConfig is reloaded after each save, so later readers get the saved
      // values.
      Stores.WmsConfig.Reload();
    }


    protected override void RelationFill(RelationFillEventArgs e)
    {
      // Each picker is narrowed by a filter. The inventory function columns get WMS functions
      // whose standardni_funkce is 22017 for column 1, or 22018 for columns 2 and 3. The inventory
      // filter columns get filters of class 455, and the message template column gets templates of
      // StavWmsZpravyInst.CisloTridy.
      switch (e.RelationData.RelationColumnName)
      {
        case "inventura_funkce_1":
          e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 22633, "lcs.wms_funkce_22.standardni_funkce", "=", 22017);
          break;
        case "inventura_funkce_2":
        case "inventura_funkce_3":
          e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 22633, "lcs.wms_funkce_22.standardni_funkce", "=", 22018);
          break;
        case "inventura_filtr_2":
        case "inventura_filtr_3":
          e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.filters.cislo_tridy", "=", new int?(455));
          break;
        case "sablona_zprav_wms":
          e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 23714, "lcs.template.cislo_tridy", "=", StavWmsZpravyInst.CisloTridy);
          break;
      }
    }
  }
  #endregion

  #region WmsModulConfigCwl
  /// <summary>
  /// Zavolá editaci prvního záznamu v licencování
  /// </summary>
  public class WmsModulConfigCwl : NrsCowley
  {
    public void WmsModulConfig()
    {
      // Ordering makes this the lowest-numbered config record, which is opened in form 22255; with
      // none, an error is shown instead.
      int cisloSubjektu = SqlSelect.GetInt32("select top 1 cislo_nonsubjektu from lcs.wms_modul_config_22 order by cislo_nonsubjektu", 0);
      if (cisloSubjektu > 0)
      {
        Windows.OpenForm(22255, cisloSubjektu);
      }
      else
      {
        Message.Error("GatWMS022001");
      }
    }
  }
  #endregion

  #region ZalozeniKatalogovehoCislaCwl
  internal class ZalozeniKatalogovehoCislaCwl : NrsCowley
  {
    /// <summary>
    /// Inicializace akce - kontrola nastavení
    /// </summary>
    /// <param name="e">Argumenty události Volané na začátku metody Initialize v NrsCowley</param>
    protected override void Init(InitEventArgs e)
    {
      // Exactly one selected record is required, because the action uses RecordNumbers[0] as
      // zdroj.
      if (RecordNumbers.Count != 1)
        Message.Error("GatWMS022008");
    }

    protected override void CheckParams(CheckParamsEventArgs e)
    {
      // Both kat_cislo and typ_cisla must be non-empty.
      if (string.IsNullOrEmpty(Params.GetItemString(0, "kat_cislo", string.Empty)))
        Message.Error("GatWMS022235");

      if (string.IsNullOrEmpty(Params.GetItemString(0, "typ_cisla", string.Empty)))
        Message.Error("GatWMS022236");
    }

    public void ZalozeniKatalogovehoCisla()
    {
      try
      {
        DbTransaction.Current.Begin();


        // A new instance from GetInstance(392, 1345) is reset and filled with reference, type and
        // a zdroj relation to the selected record. It is then saved, and its number is added to
        // ResultSet.
        NrsInstance inst = (NrsInstance)NrsInstance.GetInstance(392, 1345);
        inst.Reset();
        inst.Master.SetItem(0, "reference_subjektu", Params.GetItemString(0, "kat_cislo"));
        inst.Master.SetItem(0, "typ_katalogoveho_cisla", Params.GetItemString(0, "typ_cisla"));
        inst.Master.SetRelation(0, "zdroj", this.RecordNumbers[0]);

        inst.Update();
        ResultSet.Add(inst.RecordNumber);

        DbTransaction.Current.SetComplete();
      }
      catch (NrsException e)
      {
        // Inside a nested transaction the exception is rethrown to the outer caller. At top level
        // it is not rethrown, and End runs without SetComplete.
        if (DbTransaction.Current.IsNested) throw;
      }
      finally
      {
        DbTransaction.Current.End();
      }
    }
  }
  #endregion

  #region NavazatZasilkuCwl
  internal class NavazatZasilkuCwl : NrsCowley
  {
    /// <summary>
    /// Inicializace akce - kontrola nastavení
    /// </summary>
    /// <param name="e">Argumenty události Volané na začátku metody Initialize v NrsCowley</param>
    protected override void Init(InitEventArgs e)
    {
      if (RecordNumbers.Count != 1)
        Message.Error("GatWMS022008");
    }

    public void NavazatZasilku()
    {
      try
      {

        DbTransaction.Current.Begin();

        // The document is loaded using the class of the selected records and is disposed after its
        // update.
        using (WmsDokladInst doklad = (WmsDokladInst)NrsInstance.GetInstance(RecordNumbersClassNumber))
        {
          doklad.Retrieve(RecordNumbers[0]);

          // The shipment is the chosen zasilka, unless nova_zasilka is A, in which case a shipment
          // created by VytvorZasilku is used instead.
          int zasilkaRecord = Params.GetItemInt32(0, "zasilka", 0);
          if (Params.GetItemString(0, "nova_zasilka", "N") == "A")
          {
            zasilkaRecord = doklad.VytvorZasilku();
          }

          // Relation 22694 replaces earlier links, while 23122 is added beside existing ones. Both
          // point the document at zasilkaRecord, and each is set only when its flag is A.
          if (Params.GetItemString(0, "navazovat_baleni", "N") == "A")
            doklad.MasterRelations.AddRelation(22694, zasilkaRecord, RelationSide.RecordTwo, RelationHandlingFlags.ReplaceOldRelations);

          if (Params.GetItemString(0, "navazovat_podrizena_baleni", "N") == "A")
            doklad.MasterRelations.AddRelation(23122, zasilkaRecord, RelationSide.RecordTwo);

          doklad.Update();

        }
        DbTransaction.Current.SetComplete();

      }
      finally
      {
        DbTransaction.Current.End();
      }
    }


    protected override void CheckParams(CheckParamsEventArgs e)
    {
      // Either a new shipment is requested, or an existing one must be given; N together with an
      // empty zasilka is an error.
      if (Params.GetItemString(0, "nova_zasilka", "N") == "N" && Params.IsNull(0, "zasilka"))
        Message.Error("GatWMS022815");
    }

  }
  #endregion

  #region ZmenaImplicitniPoziceCwl
  /// <summary>
  /// Funkce na změnu implicitní pozice. Změní implicitní pozici na vybrané pozici, podobně jako WMZMENIMPPOZ. 
  /// Navíc se snaží hlídat správnost pozice (musí být na stejném skladu a současně se nesmí jednat o alterantivní pozici).
  /// Je implementováno jako součást WMS, a proto záznamy, které slouží k fungování WMS jsou implementované jako VZT.
  /// </summary>
  public class ZmenaImplicitniPoziceCwl : NrsCowley
  {
    protected override void Init(InitEventArgs e)
    {
      // In ConfigMode both this one-record rule and the NovaPozice check in CheckParams are
      // skipped.
      if (RecordNumbers.Count != 1 && !ConfigMode)
        Message.Error("Funkci lze spustit jen pro jeden záznam");
    }

    protected override void RelationData(RelationDataEventArgs e)
    {
      switch (e.RelationColumnName)
      {
        case "nova_pozice":
          // The nova_pozice picker uses relation 2803, the same relation that the
          // implicit-position rows in lcs.vztahysubjektu use.
          e.RelationNumber = 2803;
          break;
      }
    }

    protected override void CheckParams(CheckParamsEventArgs e)
    {
      if (NovaPozice == 0 && !this.ConfigMode)
        Message.Error("Vztah na novou pozici musí být zadán.");
    }
    /// <summary>
    /// Overridable hooks: the relation number for alternative positions, the target position from
    /// nova_pozice (0 when unset), and the starting value of the flag that lets
    /// ZmenaImplicitniPozice move stock.
    /// </summary>
    protected virtual int VztahAlternativniPozice => 24973;
    protected virtual int NovaPozice => Params.GetItemInt32(0, "nova_pozice", 0);
    protected virtual bool PresouvatNaNovouPozici => true;


    public void PridaniAlternativniPozice()
    {
      int stavSkladu = this.RecordNumbers[0];

      // sklad and zdroj are read from the selected record in class 195, and the new position's
      // sklad in class 414 must equal this sklad.
      int sklad = SqlSelect.GetAttributeInt32(195, stavSkladu, "sklad", Classes.AttributeTypes.Master);
      int zdroj = SqlSelect.GetAttributeInt32(195, stavSkladu, "zdroj", Classes.AttributeTypes.Master);

      // A position without sklad yields 0, so it passes only when the record's sklad is also 0.
      if (sklad != SqlSelect.GetAttributeInt32(414, NovaPozice, "sklad", Classes.AttributeTypes.Master, 0))
        Message.Error("Zadaná pozice leží na jiném skladě.");

      //Dohledání, zda se pro daný sklad již neřeší zboží na nové pozici, jako na pozici primární
      string sql =
@"select vs.cislo_subjektu 
from lcs.vztahysubjektu vs 
where vs.cislo_vztahu = 2803 and vs.cislo_subjektu = " +
 Format.ToSql(zdroj) + @" and vs.cislo_vztaz_subjektu = " +
 Format.ToSql(NovaPozice);

      // A position already implicit for the item under relation 2803 cannot also be alternative,
      // and the next query rejects an existing alternative link.
      if (SqlSelect.GetInt32(sql) > 0)
        Message.Error("Zadaná pozice je implicitní pozicí pro dané zboží a nelze ji současně nastavit jako alternativní.");

      //Dohledání, zda se pro daný sklad již neřeší nová pozice zboží jako alternativní pro dané zboží
      sql =
@"select vs.cislo_subjektu 
from lcs.vztahysubjektu vs 
where vs.cislo_vztahu = " + Format.ToSql(VztahAlternativniPozice) + @" and vs.cislo_subjektu = " +
 Format.ToSql(zdroj) + @" and vs.cislo_vztaz_subjektu = " +
 Format.ToSql(NovaPozice);

      if (SqlSelect.GetInt32(sql) > 0)
        Message.Error("Zadaná pozice je pro dané zboží již nastavena jako alternativní.");

      try
      {
        DbTransaction.Current.Begin();

        // One row links zdroj to the new position under VztahAlternativniPozice.
        SqlSelect.ExecuteNonQuery(
              "insert lcs.vztahysubjektu (cislo_vztahu, cislo_subjektu, cislo_vztaz_subjektu) values(" +
              Format.ToSql(VztahAlternativniPozice) + ", " +
              Format.ToSql(zdroj) + ", " +
              Format.ToSql(NovaPozice) + ")");

        Message.InfoWithContext(343, 0, zdroj, $"Pro KKZM '%0' byla přidána nová alternativní pozice '%1'.", SqlSelect.GetReference(zdroj), SqlSelect.GetReference(NovaPozice));

        DbTransaction.Current.SetComplete();
      }
      catch (NrsException e)
      {
        if (DbTransaction.Current.IsNested) throw;
      }
      finally
      {
        DbTransaction.Current.End();
      }
    }

    public void OdebraniAlternativniPozice()
    {
      int stavSkladu = this.RecordNumbers[0];

      int sklad = SqlSelect.GetAttributeInt32(195, stavSkladu, "sklad", Classes.AttributeTypes.Master);
      int zdroj = SqlSelect.GetAttributeInt32(195, stavSkladu, "zdroj", Classes.AttributeTypes.Master);
      // This reads nova_pozice directly rather than through NovaPozice, so an override of that
      // property does not affect removal.
      int novaPozice = Params.GetItemInt32(0, "nova_pozice");

      if (sklad != SqlSelect.GetAttributeInt32(414, novaPozice, "sklad", Classes.AttributeTypes.Master, 0))
        Message.Error("Zadaná pozice leží na jiném skladě.");

      //Dohledání, zda se pro daný sklad již neřeší nová pozice zboží jako alternativní pro dané zboží
      string sql =
@"select vs.cislo_subjektu 
from lcs.vztahysubjektu vs 
where vs.cislo_vztahu = " + Format.ToSql(VztahAlternativniPozice) + @" and vs.cislo_subjektu = " +
 Format.ToSql(zdroj) + @" and vs.cislo_vztaz_subjektu = " +
 Format.ToSql(novaPozice);

      // Removal needs the link to exist; the delete then removes the rows that match relation,
      // item and position.
      if (SqlSelect.GetInt32(sql) == 0)
        Message.Error("Zadaná pozice není pro dané zboží nastavena jako alternativní.");


      try
      {
        DbTransaction.Current.Begin();

        SqlSelect.ExecuteNonQuery(
              "delete lcs.vztahysubjektu where cislo_vztahu = " + Format.ToSql(VztahAlternativniPozice) + @" and cislo_subjektu = " +
              Format.ToSql(zdroj) + @" and cislo_vztaz_subjektu = " + Format.ToSql(novaPozice));

        Message.InfoWithContext(343, 0, zdroj, $"Pro KKZM '%0' byla odebrána alternativní pozice '%1'.", SqlSelect.GetReference(zdroj), SqlSelect.GetReference(novaPozice));

        DbTransaction.Current.SetComplete();
      }
      catch (NrsException e)
      {
        if (DbTransaction.Current.IsNested) throw;
      }
      finally
      {
        DbTransaction.Current.End();
      }

    }

    public void ZmenaImplicitniPozice()
    {
      // dalsiKontroly decides whether stock is moved by a transfer document. It starts from
      // PresouvatNaNovouPozici and is cleared by each warning below.
      bool dalsiKontroly = this.PresouvatNaNovouPozici;
      int stavSkladu = this.RecordNumbers[0];

      int zdroj;
      int sklad;
      // Validates the target and returns the current implicit position, or 0 when there is none,
      // also filling zdroj and sklad.
      int implicitniPozice = ImplicitniPozice(stavSkladu, this.NovaPozice, out zdroj, out sklad);

      if (implicitniPozice == 0)
      {
        Message.WarningWithContext(343, 0, zdroj, $"Zboží '%0' nemá na skladě '%1' dosud nastaveno implicitní pozici.", SqlSelect.GetReference(zdroj), SqlSelect.GetReference(sklad));
        dalsiKontroly = false;
      }

      //dalsi test
      Int32Array pozice;
      // Counts distinct positions holding positive stock. Stock on positions 5 and 7 gives pocet
      // 2, warns and stops the move. Stock only on 5 while the implicit position is 9 also warns;
      // stock only on 9, or none, keeps the move.
      int pocet = SqlSelect.GetInt32Array("SELECT distinct umisteni FROM lcs.stav_sk_rozpad WHERE stav_skladu = " + Format.ToSql(stavSkladu) + " and pocet_stav > 0", out pozice);
      if (pocet > 1)
      {
        Message.WarningWithContext(343, 0, zdroj, $"Zboží '%0' se nachází na více umístěních skladu '%1'.", SqlSelect.GetReference(zdroj), SqlSelect.GetReference(sklad));
        dalsiKontroly = false;
      }
      else if (pocet == 1 && pozice[0] != implicitniPozice)
      {
        Message.WarningWithContext(343, 0, zdroj, $"Zboží '%0' se nachází na jiné než původní implicitní pozici.", SqlSelect.GetReference(zdroj));
        dalsiKontroly = false;
      }



      //v transakci se uloží nastavení implicitní pozice
      try
      {
        DbTransaction.Current.Begin();

        // The target is first removed from the alternative relation, then the old implicit link is
        // deleted and the new one inserted. With implicitniPozice 0 the second delete matches
        // nothing.
        SqlSelect.ExecuteNonQuery(
              "delete lcs.vztahysubjektu where cislo_vztahu = " + Format.ToSql(VztahAlternativniPozice) + @" and cislo_subjektu = " +
              Format.ToSql(zdroj) + @" and cislo_vztaz_subjektu = " + Format.ToSql(NovaPozice));

        SqlSelect.ExecuteNonQuery(
              "delete lcs.vztahysubjektu where cislo_vztahu = 2803 and cislo_subjektu = " +
              Format.ToSql(zdroj) + @" and cislo_vztaz_subjektu = " + Format.ToSql(implicitniPozice));


        SqlSelect.ExecuteNonQuery(
              "insert lcs.vztahysubjektu (cislo_vztahu, cislo_subjektu, cislo_vztaz_subjektu) values(" +
              "2803" + ", " +
              Format.ToSql(zdroj) + ", " +
              Format.ToSql(NovaPozice) + ")");



        if (dalsiKontroly)
        {
          // Rows with positive stock of this item at the old implicit position are the quantities
          // to move.
          string sqlSkladmisto = "SELECT cislo_nonsubjektu, zdroj, pocet_stav FROM lcs.stav_sk_rozpad WHERE zdroj = " + Format.ToSql(zdroj) + " AND umisteni = " + Format.ToSql(implicitniPozice) + " AND pocet_stav > 0";
          Datastore ds = SqlSelect.CreateDatastore(sqlSkladmisto);
          if (ds.Retrieve() > 0)
          {
            // A transfer document in the poradac WmsGlobals returns for sklad gets entries from
            // each row. It is saved, realised through the realizace_dokladu action, and added to
            // ResultSet.
            int poradac = WmsGlobals.GetVychoziPoradacVnitroskladovychPrevodu(sklad);

            using (INrsInstance instance = NrsInstance.GetInstance(825, poradac))
            {
              instance.Reset();
              instance.DataContainer.SetRelation(instance.Master, 0, "sklad", sklad);

              //moc nevim, k cemu je v ceskem zakonu mj_special
              int mjSpecial = SqlSelect.GetAttributeInt32(343, zdroj, "merna_jednotka", Classes.AttributeTypes.Master);

              // total sums pocet_stav for the final warning; rows with 3 and 2 give 5.
              decimal total = 0;

              for(int i = 0; i < ds.RowCount(); i++)
              {
                decimal pocetStav = ds.GetItemDecimal(i, "pocet_stav", 0m);
                total += pocetStav;

                int pol = instance.NewEntry();
                instance.DataContainer.SetRelation(instance.Entries, pol, "zdroj", zdroj);
                Noris.LCS.Warehouse.StavSkRozpadSrv.Rozpad stavSKRozpad = new Noris.LCS.Warehouse.StavSkRozpadSrv.Rozpad(ds.GetItemInt32(i, "cislo_nonsubjektu"));
                stavSKRozpad.NaplnDoPolozky(instance, pol);
                stavSKRozpad.NaplnDoPolozky(instance, pol + 1);
                instance.DataContainer.SetRelation(instance.Entries, pol, "mj_special", mjSpecial);
                instance.DataContainer.SetItem(instance.Entries, pol, "pocet", pocetStav);
                instance.DataContainer.SetRelation(instance.Entries, pol + 1, "umisteni", NovaPozice);
              }
              instance.Update();

              using (INrsCowley cowley = NrsCowley.GetCowley(825, "realizace_dokladu", poradac, true))
              {
                cowley.Initialize(instance.RecordNumber, this);
                cowley.Run();
              }

              ResultSet.Add(instance.RecordNumber);

              Message.WarningWithContext(343, 0, zdroj, $"WMSINFO:Zboží '%0' bylo v systému přesunuto na novou implicitní pozici '%1' v celkovém množství %2 %3. Zajistěte odpovídající fyzický přesun tohoto zboží.", SqlSelect.GetReference(zdroj), SqlSelect.GetReference(NovaPozice), total.ToString(), SqlSelect.GetReference(mjSpecial));
            }
          }




        }

        string zdrojRef;
        string zdrojNazev;
        SqlSelect.GetRefName(zdroj, out zdrojRef, out zdrojNazev);


        Message.InfoWithContext(343, 0, zdroj, $"Pro zboží '%0 - %1' byla na skladě '%2'nastavena nová implicitní pozici '%3'.", zdrojRef, zdrojNazev, SqlSelect.GetReference(sklad), SqlSelect.GetReference(NovaPozice));


        DbTransaction.Current.SetComplete();
      }
      catch (NrsException e)
      {
        if (DbTransaction.Current.IsNested) throw;
      }
      finally
      {
        DbTransaction.Current.End();
      }
    }

    /// <summary>
    /// Reads sklad and zdroj, checks that the new position lies on that sklad, and then finds
    /// positions linked to zdroj by relation 2803 whose lcs.misto row has the same sklad. No match
    /// gives 0, one match gives that position, and more matches give an error. A result equal to
    /// novaPozice is also an error, so the new position must differ from the old one.
    /// </summary>
    public static int ImplicitniPozice(int stavSkladu, int novaPozice, out int zdroj, out int sklad)
    {

      sklad = SqlSelect.GetAttributeInt32(195, stavSkladu, "sklad", Classes.AttributeTypes.Master);
      zdroj = SqlSelect.GetAttributeInt32(195, stavSkladu, "zdroj", Classes.AttributeTypes.Master);

      int implicitniPozice = 0;

      if (sklad != SqlSelect.GetAttributeInt32(414, novaPozice, "sklad", Classes.AttributeTypes.Master, 0))
        Message.Error("Zadaná pozice leží na jiném skladě.");

      string sqlPozice =
@"select m.cislo_subjektu 
from lcs.vztahysubjektu vs 
join lcs.misto m on m.cislo_subjektu = vs.cislo_vztaz_subjektu and m.sklad = " +
 Format.ToSql(sklad) + @"
where vs.cislo_vztahu = 2803 and vs.cislo_subjektu = " +
 Format.ToSql(zdroj);

      Int32Array pozice;
      int pocetPozic = SqlSelect.GetInt32Array(sqlPozice, out pozice);

      if (pocetPozic > 1)
        Message.Error("Nepodařilo se jednoznačně (%0) dohledat původní implicitní pozici pro vybraý stav skladu.", pocetPozic.ToString());
      if (pocetPozic == 1)
        implicitniPozice = pozice[0];

      if (implicitniPozice == novaPozice)
        Message.Error("Nová implicitní pozice se musí lišit od původní implicitní pozice.");

      return implicitniPozice;
    }


  }

  #endregion
}

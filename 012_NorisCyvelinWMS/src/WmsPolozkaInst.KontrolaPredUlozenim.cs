/*
 * Validates a WMS document item before it is saved, and resolves the item's serial-number and
 * batch links. CheckBeforeUpdate first loads KontextInfo, then runs checks on row 0 of Master,
 * each reporting a coded error through Message.Error. Which checks apply depends on
 * KontextInfo.StdFunkce, and the original before-update logic runs only after them. The
 * _SetVyrCisSarzeRelations variants get serial and batch ids through Globals.GetSerialNumber and
 * write them into vyrobni_cislo_rel and vyrobni_sarze_rel. The MT receipt variant can also find or
 * create a batch from the parameters of a template.
 */
using Noris;
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.WMS.Stores;
using Noris.LCS.Base;
using Noris.LCS.Shared;
using Noris.Srv;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Noris.Cyvelin.WMS
{
  public partial class WmsPolozkaInst : NrsInstance
  {
    /// <summary>
    /// Kontola před update, u typu P mohu omezit kontrolu na minimum
    /// </summary>
    /// <param name="ea"></param>
    protected override void CheckBeforeUpdate(UpdateEventArgs ea)
    {
      // This must run first, because every later check reads KontextInfo: the document state,
      // StdFunkce, WmsDoklad and Zdroj.
      SetKontextInfo();

      // Update pouze pokud stav je 'Založen'...
      if (KontextInfo.WmsDokladStav != "Z")
        Message.Error("GatWMS022195");

      // Controls...
      string typ = this.Master.GetItemString(0, "typ");
      // Each quantity defaults to 0 when null, so a missing count behaves as zero in the 0/1 and
      // zero checks below.
      decimal hlPocet = this.Master.GetItemDecimal(0, "pocet", 0);
      decimal hlPocetPlan = this.Master.GetItemDecimal(0, "pocet_plan", 0);
      decimal hlPocetNavic = this.Master.GetItemDecimal(0, "pocet_navic", 0);
      decimal hlPocetReal = this.Master.GetItemDecimal(0, "pocet_real", 0);
      decimal hlPocetNenalezeno = this.Master.GetItemDecimal(0, "pocet_nenalezeno", 0);

      if (this.Master.IsNull(0, "wms_doklad"))
        Message.Error("GatWMS022318");
      if (this.Master.IsNull(0, "sklad"))
        Message.Error("GatWMS022021");
      if (this.Master.IsNull(0, "operator"))
        Message.Error("GatWMS022010");
      // A unit quantity without a base quantity is rejected, but a base quantity without a unit
      // quantity passes.
      if (this.Master.IsNull(0, "pocet") && !this.Master.IsNull(0, "pocet_jednotka"))
        Message.Error("GatWMS022196");
      
      string vyrobni_cislo = this.Master.GetItemString(0, "vyrobni_cislo", "");
      // pokud je vyrobní číslo, tak checky a kontroly...
      if (!String.IsNullOrEmpty(vyrobni_cislo))
      {
        // With a serial number, pocet, pocet_real and pocet_nenalezeno must each be 0 or 1, so
        // pocet 2 fails. pocet_plan and pocet_navic are not checked here.
        if (hlPocet != 0 && hlPocet != 1)
          Message.Error("GatWMS022120");

        // kontrola množství tam kde by množství mohlo být jinak než 0 nebo 1 (pokud je vyrobní číslo) (příjem ze sítě, její určení jako nenalezená, bylo vydáno navíc atd...)
        if (hlPocetReal != 0 && hlPocetReal != 1)
          Message.Error("GatWMS022197");
        if (hlPocetNenalezeno != 0 && hlPocetNenalezeno != 1)
          Message.Error("GatWMS022198");
      }

      // All the listed functions share one body, so only they run the duplicate serial-number
      // check. The check fires only when the serial number is non-empty and was changed on this
      // record.
      switch (KontextInfo.StdFunkce)
      {
        case WMSFunkce.PrijemZbozi:
        case WMSFunkce.VydejZbozi:
        case WMSFunkce.StornoDokladu:
        case WMSFunkce.PresunPodlePlanu:
        case WMSFunkce.GenerovaniVracenky:
        case WMSFunkce.Zapujcka:
        case WMSFunkce.MeziskladovyPrevod:
        case WMSFunkce.BaleniVydejky:
        case WMSFunkce.VraceniZapujcky:
        case WMSFunkce.VydejRezervace:
        case WMSFunkce.IntelekBaleni:
        case WMSFunkce.MtTvorbaPrijemky:
        case WMSFunkce.MtKontrolaPrijemky:
        case WMSFunkce.MtZaskladneni:
        case WMSFunkce.MtBaleniVydej:
        case WMSFunkce.AutomobileVydejZbozi:

          // stejné výrobní číslo nelze evidovat ve více položkách dokladu
          if (!String.IsNullOrEmpty(vyrobni_cislo) && this.Master.IsModified(0, "vyrobni_cislo"))
          {
            // Looks for another item of the same document, with the same zdroj and type, a nonzero
            // pocet and the same serial number. Excluding this.RecordNumber keeps the record being
            // saved from matching itself.
            string sql = "select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where vyrobni_cislo=" + vyrobni_cislo.ToSql() + " and wms_doklad=" + KontextInfo.WmsDoklad.ToSql() + " and zdroj=" + KontextInfo.Zdroj.ToSql() + " and isnull(typ, '') =" + typ.ToSql() + " and pocet<>0 and cislo_nonsubjektu <> " + this.RecordNumber.ToSql();
            // A positive record number means another item already carries this serial number.
            int result = SqlSelect.GetInt32(sql);
            if (result > 0) Message.Error("GatWMS022265", vyrobni_cislo);
          }
          break;
      }

      // The state is upper-cased before comparing, so "z" also counts. PresunPodlePlanu and
      // MtBaleniVydej appear in the duplicate check but not in this zero-quantity list.
      if (this.Master.GetItemString(0, "stav", String.Empty).ToUpper() == "Z")
      {
        switch (KontextInfo.StdFunkce)
        {
          case WMSFunkce.PrijemZbozi:
          case WMSFunkce.VydejZbozi:
          case WMSFunkce.StornoDokladu:
          case WMSFunkce.GenerovaniVracenky:
          case WMSFunkce.Zapujcka:
          case WMSFunkce.MeziskladovyPrevod:
          case WMSFunkce.BaleniVydejky:
          case WMSFunkce.VraceniZapujcky:
          case WMSFunkce.VydejRezervace:
          case WMSFunkce.IntelekBaleni:
          case WMSFunkce.MtTvorbaPrijemky:
          case WMSFunkce.MtKontrolaPrijemky:
          case WMSFunkce.MtZaskladneni:
          case WMSFunkce.AutomobileVydejZbozi:
            if (hlPocet == 0)
              Message.Error("GatWMS022199");
            break;
        }
      }

      // Checks the fields each function requires. An id of 0 means the relation is unset.
      switch (KontextInfo.StdFunkce)
      {
        case WMSFunkce.VytvoreniPlanu:
          if (this.Master.GetItemInt32(0, "zdroj", 0) == 0) Message.Error("GatWMS022202");
          if (this.Master.GetItemInt32(0, "umisteni_1", 0) == 0) Message.Error("GatWMS022203");
          if (this.Master.GetItemInt32(0, "umisteni_2", 0) == 0) Message.Error("GatWMS022204");
          // The planned quantity must be strictly positive, so 0 and negative values are both
          // rejected.
          if (this.Master.GetItemDecimal(0, "pocet_plan", 0) <= 0) Message.Error("GatWMS022205");
          break;
        case WMSFunkce.PresunRucni:
          if (this.Master.GetItemInt32(0, "umisteni_2", 0) == 0) Message.Error("GatWMS022191");
          break;
        case WMSFunkce.MtTvorbaPrijemky:
          // Runs only when the record is created, not when an existing item is edited.
          if (this.OpenFor == OpenForType.New)
          {
            Int32 polNum = this.Master.GetItemInt32(0, "podklad_polozka", 0);

            // zkontrolovat, jestli neeviduje příjem většího množství, než zbývá objednat
            string sql = "SELECT reference_subjektu, zbyva FROM lcs.mt_parovani_objednavek_22 WHERE cislo_objektu=" + polNum.ToSql();
            Datastore ds = SqlSelect.CreateDatastore(sql);
            int state = ds.Retrieve();
            // The pairing query for the source item must give a Retrieve result of exactly 1,
            // otherwise the error reports that result and the item number.
            if (state != 1) Message.Error("GatWMS022316", state, polNum);

            decimal zbyva = ds.GetItemDecimal(0, "zbyva", 0);

            // The extra quantity is left out of the limit. For example, pocet 10 with navic 3
            // needs zbyva of at least 7, so zbyva 6 fails.
            if (zbyva < hlPocet - hlPocetNavic) Message.Error("GatWMS022315", polNum, ds.GetItemString(0, "reference_subjektu"));
          }
          break;
        case WMSFunkce.MtKontrolaPrijemky:
          if (this.OpenFor == OpenForType.New)
          {
            Int32 polNum = this.Master.GetItemInt32(0, "podklad_polozka", 0);

            // zkontrolovat, jestli existuje právě jedno párování s příjemkou
            string sql = "SELECT reference_subjektu, zbyva FROM lcs.mt_parovani_prijemek_22 WHERE cislo_objektu=" + polNum.ToSql() + " and wms_doklad = " + KontextInfo.WmsDoklad.ToSql();
            // Here the pairing is also restricted to the current WMS document, and again the
            // Retrieve result must be 1.
            Datastore ds = SqlSelect.CreateDatastore(sql);
            int state = ds.Retrieve();
            if (state != 1) Message.Error("GatWMS022314", state, polNum);
          }
          break;
      }

      // Runs the accounting-dimension checks. For manual and plan-based moves they run only when
      // the function parameter vydej_z_pozice is "A"; the default "N" skips them.
      switch (KontextInfo.StdFunkce)
      {
        case WMSFunkce.PrijemZbozi:
        case WMSFunkce.VydejZbozi:
        case WMSFunkce.MeziskladovyPrevod:
        case WMSFunkce.BaleniVydejky:
        case WMSFunkce.VydejRezervace:
        case WMSFunkce.IntelekBaleni:
        case WMSFunkce.AutomobileVydejZbozi:
          _KontrolaUcetnichDimenzi(typ, hlPocet);
          break;

        case WMSFunkce.PresunRucni:
        case WMSFunkce.PresunPodlePlanu:
          if (GetParametr("vydej_z_pozice", "N").Equals("A"))
            _KontrolaUcetnichDimenzi(typ, hlPocet);
          break;
      }

      // The original before-update logic runs last, only after all checks above have been reached.
      _Puvodne_UpdateBefore(ea);
    }

    /// <summary>
    /// Sjednocení kontroly účetních dimenzí pro pohyby zboží a pohyby v pozicích
    /// </summary>
    /// <param name="typ"></param>
    /// <param name="pocet"></param>
    private void _KontrolaUcetnichDimenzi(string typ, decimal pocet)
    {
      // Items of type P and items with a quantity of zero or less skip all dimension checks.
      if (typ != "P" && pocet > 0)
      {
        int utvar = Master.GetItemInt32(0, "utvar", 0);
        // Each dimension is required unless its Evidovat setting is exactly "N", and a zero id
        // counts as missing. The same pattern holds for the cost circuit and the business case.
        if (EvidovatUtvar != "N" && utvar == 0) Message.Error("GatWMS022166");

        int nakladovyOkruh = Master.GetItemInt32(0, "nakladovy_okruh", 0);
        if (EvidovatNakladovyOkruh != "N" && nakladovyOkruh == 0) Message.Error("GatWMS022437");

        int obchodniPripad = Master.GetItemInt32(0, "obchodni_pripad", 0);
        if (EvidovatZakazku != "N" && obchodniPripad == 0) Message.Error("GatWMS022165");
      }
    }

    private void _SetVyrCisSarzeRelations()
    {
      string vyrCis = this.Master.GetItemString(0, "vyrobni_cislo", string.Empty);
      int vyrCisId;
      bool newCreated;

      // A serial id is resolved only when product tracking is not "N" and the serial text is
      // non-empty. GetSerialNumber receives the item's zdroj, the serial-number sequence, kind "V"
      // and whether new numbers may be created.
      if (KontextInfo.SledVyrobek != "N" && !string.IsNullOrEmpty(vyrCis))
      {
        vyrCisId = Noris.Cyvelin.Srv.Globals.GetSerialNumber(vyrCis, this.Master.GetItemInt32(0, "zdroj", 0), WmsConfig.Current.poradac_vyrobnich_cisel, "V", ZakladatNovaVyrobniCisla(), out newCreated);
        this.Master.SetItem(0, "vyrobni_cislo_rel", vyrCisId);
      }

      string sarze = this.Master.GetItemString(0, "vyrobni_sarze", string.Empty);
      // Batches follow the same rule, using the batch sequence, kind "S" and the batch-creation
      // setting.
      if (KontextInfo.SledSarze != "N" && !string.IsNullOrEmpty(sarze))
      {
        int sarzeId = Noris.Cyvelin.Srv.Globals.GetSerialNumber(sarze, this.Master.GetItemInt32(0, "zdroj", 0), WmsConfig.Current.poradac_sarzi, "S", ZakladatNoveSarze(), out newCreated);
        this.DataContainer.SetItem(this.Master, 0, "vyrobni_sarze_rel", sarzeId);
      }
    }

    private void _SetVyrCisSarzeRelationsMTBaleni()
    {
      // zdroj comes from the context here, not from the item's zdroj column. This variant resolves
      // only the serial number and leaves the batch link unchanged.
      int zdroj = KontextInfo.Zdroj;
      if (SledovatVyrobniCislo())
      {
        string vyrCis = Master.GetItemString(0, "vyrobni_cislo", "");
        int vyrCisId;
        bool newCreated;

        vyrCisId = Noris.Cyvelin.Srv.Globals.GetSerialNumber(vyrCis, zdroj, WmsConfig.Current.poradac_vyrobnich_cisel, "V", ZakladatNovaVyrobniCisla(), out newCreated);
        this.Master.SetItem(0, "vyrobni_cislo_rel", vyrCisId);
      }
    }

    private void _SetVyrCisSarzeRelationsMTPrijem()
    {
      int zdroj = KontextInfo.Zdroj;

      if (SledovatVyrobniCislo())
      {
        string vyrCis = Master.GetItemString(0, "vyrobni_cislo", "");
        int vyrCisId;
        bool newCreated;

        vyrCisId = Noris.Cyvelin.Srv.Globals.GetSerialNumber(vyrCis, zdroj, WmsConfig.Current.poradac_vyrobnich_cisel, "V", ZakladatNovaVyrobniCisla(), out newCreated);
        this.Master.SetItem(0, "vyrobni_cislo_rel", vyrCisId);
      }

      if (SledovatSarzi())
      {
        // získání šablony pro MT-příjemky z parametrů funkce
        int mtSablona = Convert.ToInt32(WmsFunkceInst.GetParametr(KontextInfo.WmsFunkce, "mt_parametry_sablona", "0"));
        // The template number defaults to "0", so a function without mt_parametry_sablona reports
        // an error against that function.
        if (mtSablona == 0) Message.ErrorWithContext(22257, 0, KontextInfo.WmsFunkce, "GatWMS022278");

        // zjištění organizace
        int organizace = SqlSelect.GetAttributeInt32(22264, KontextInfo.WmsDoklad, "organizace", false);

        // získání seznamu filtrů
        List<WmsGlobals.RowFilter> filters = new List<WmsGlobals.RowFilter>();
        // The supplier filter is added only when the document has an organization; the goods
        // filter is always added.
        if (organizace > 0) filters.Add(new WmsGlobals.RowFilter("Supplier", $"={organizace.ToSql()}"));
        filters.Add(new WmsGlobals.RowFilter("Goods", $"={zdroj.ToSql()}"));

        // načtení MT-parametrů šablony
        Datastore ds = WmsGlobals.TemplateDatastore(mtSablona, filters);
        int rowCount = ds.RowCount();
        // The template must give exactly one parameter row for this supplier and goods, so zero or
        // several rows are errors.
        if (rowCount != 1) Message.Error("GatWMS022313", rowCount);

        // BatchGeneration, and later Lot, must exist as template columns before they are read.
        if (!((DataTable)ds).Columns.Contains("BatchGeneration")) Message.ErrorWithContext(20, 0, mtSablona, "GatWMS022279", "BatchGeneration");

        bool batchGeneration = ds.GetItemString(0, "BatchGeneration", "N") == "A";

        // pokud je automatické generování šarží
        if (batchGeneration)
        {
          string lot = "";

          if (!((DataTable)ds).Columns.Contains("Lot")) Message.ErrorWithContext(20, 0, mtSablona, "GatWMS022279", "Lot");
          // When Lot is "A", the item must carry a non-blank batch text. Otherwise lot stays empty
          // and is matched as an empty value.
          if (ds.GetItemString(0, "Lot", "N") == "A")
          {
            lot = Master.GetItemString(0, "vyrobni_sarze", "");
            if (string.IsNullOrWhiteSpace(lot)) Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumber, "GatWMS022312");
          }

          DateTime? exspirace = this.Master.GetItem<DateTime?>(0, "exspirace");
          DateTime? datum_vyroby = this.Master.GetItem<DateTime?>(0, "datum_vyroby");
          DateTime vznik = Noris.LCS.Base.Globals.GetDate();

          // Looks for an existing type-S batch with the same goods, organization, lot, production
          // date, expiry and creation date, where the creation date is today. Null dates are
          // compared as today, so a null expiry matches a batch that expires today. The ordering
          // prefers rows with an organization, then the highest id.
          string sql = $"select top 1 vc.cislo_subjektu from lcs.vyrobni_cislo vc join lcs.uda_vyrobni_cislo uda on uda.cislo_subjektu = vc.cislo_subjektu join lcs.subjekty s on s.cislo_subjektu = vc.cislo_subjektu where vc.typ = 'S' and vc.zdroj = {zdroj.ToSql()} and isnull(vc.organizace, 0) = isnull({organizace.ToSql()}, 0) and isnull(uda.lot, '') = isnull({lot.ToSql()}, '') and cast(isnull(vc.datum_vyroba, getdate()) as date) = cast(isnull({datum_vyroby.ToSql()}, getdate()) as date) and cast(isnull(vc.datum_trvanlivost, getdate()) as date) = cast(isnull({exspirace.ToSql()}, getdate()) as date) and cast(isnull(s.datum_vzniku, getdate()) as date) = cast(isnull({vznik.ToSql()}, getdate()) as date) order by isnull(vc.organizace, 0) desc, vc.cislo_subjektu desc";

          // 0 means no matching batch was found. A new number is then drawn with an empty text and
          // creation forced to true.
          int sarzeId = SqlSelect.GetInt32(sql);
          // pokud nebyla nalezena stávájící šarže
          if (sarzeId == 0)
          {
            // získání nového čísla šarže
            sarzeId = Noris.Cyvelin.Srv.Globals.GetSerialNumber("", zdroj, WmsConfig.Current.poradac_sarzi, "S", true, out bool newSerialCreated);

            // The new batch is loaded by its id and given the organization, dates and lot, so
            // later receipts on the same day find it through the lookup above.
            using (Noris.Srv.INrsInstance sarzeInst = Noris.Srv.NrsInstance.GetInstance(161))
            {
              sarzeInst.Retrieve(sarzeId);
              sarzeInst.DataContainer.SetRelation(sarzeInst.Master, 0, "organizace", organizace);
              sarzeInst.DataContainer.SetItem(sarzeInst.Master, 0, "datum_vyroba", datum_vyroby);
              sarzeInst.DataContainer.SetItem(sarzeInst.Master, 0, "datum_trvanlivost", exspirace);
              sarzeInst.DataContainer.SetItem(sarzeInst.Master, 0, "lcs_uda_vyrobni_cislo_lot", lot);
              // Update saves the batch, and the using block disposes the instance afterwards.
              sarzeInst.Update();
            }
          }

          // Either the found batch id or the newly created one is linked to the item.
          this.DataContainer.SetItem(Master, 0, "vyrobni_sarze_rel", sarzeId);
        }
        // pokud nejde o automatické generování šarži
        else
        {
          // Without automatic generation, the item must already have its batch link filled in.
          if (this.Master.IsNull(0, "vyrobni_sarze_rel")) Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumber, "GatWMS022311");
        }
      }
    }
  }
}

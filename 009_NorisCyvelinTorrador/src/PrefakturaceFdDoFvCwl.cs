/*
 * Turns one received invoice into one or more outgoing invoices and fills the parameter form that
 * drives this. Init looks up the stock issue document behind the received invoice and stores it in
 * PodkladovaVydejka. SetParams, the line handling in PrefakturaceFdDoFv and the final relation
 * step all branch on whether that document was found. RelationFill and RelationChangedAfter keep
 * the organization and bank-connection fields in step, and CheckParams rejects a form with no
 * organization, no folder or a copy count below 1. PrefakturaceFdDoFv copies header, currency and
 * lines from the received invoice, then saves the result and any copies in one database
 * transaction.
 */
using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using Noris.Srv;
using Noris.Repo;
using static Noris.Repo.Classes;
using Noris.LCS.Base;
using Noris.LCS.Invoice;
using Noris.LCS.PrimaryVATDocument;
using Noris.Cyvelin.Srv.Extensions;

namespace Noris.Cyvelin.Torrador
{
  /// <summary>
  /// Prefill logic reads and writes the single parameter row 0 of Params, while the build step
  /// reads the one selected record through MasterRecordNumber and RecordNumbers.
  /// </summary>
  public class PrefakturaceFdDoFvCwl : NrsCowley
  {
    /// <summary>
    /// Caches one organization lookup row per organization number for the life of the instance, so
    /// OpravaKodDph queries each organization only once even when many invoice lines share it. A
    /// null row from a failed lookup is cached too.
    /// </summary>
    private Dictionary<int, DataRow> OrganizaceDict { get; set; } = new Dictionary<int, DataRow>();
    /// <summary>
    /// Holds the record number of the stock issue document found by GetPodkladovaVydejka, or null
    /// when none was found.
    /// </summary>
    protected int? PodkladovaVydejka { get; set; }
    protected bool IsPodkladovaVydejka { get => PodkladovaVydejka.HasValue; }

    /// <summary>
    /// Follows the received invoice's lines to the outgoing invoice lines they came from, then to
    /// stock document headers of type '2'. DISTINCT removes repeats, and only the first result is
    /// kept, so a second matching document is ignored.
    /// </summary>
    private void GetPodkladovaVydejka()
    {
      DbParameter pCisloSubjekuFD = MasterRecordNumber.ToDbParameter("FakturaDosla");

      string sql = $@"
                SELECT DISTINCT
	                skh.cislo_subjektu
                FROM lcs.faktura_dosla_polozka fdp
	                JOIN lcs.faktura_vydana_polozka fvp ON fvp.cislo_subjektu = fdp.podklad
		                AND fvp.cislo_objektu = fdp.podklad_polozka
	                JOIN lcs.sk_hlavicka skh ON skh.cislo_subjektu = fvp.podklad AND skh.typ = '2' /*Výdejka*/
                WHERE fdp.cislo_subjektu = {pCisloSubjekuFD}";

      SqlSelect.GetInt32Array(sql, new DbParameter[] { pCisloSubjekuFD }, out Int32Array podkladoveVydejky);

      // The value is reset before the lookup result is applied, so a repeated call with no match
      // leaves null rather than an earlier result.
      PodkladovaVydejka = null;
      if (podkladoveVydejky.Any())
      {
        PodkladovaVydejka = podkladoveVydejky.First();
      }

      if (!IsPodkladovaVydejka)
      {
        // The prompt depends on the current year. If the dialog returns 1, StopProcess is called
        // and the rest of the setup does not run.
        if (DateTime.Now.Year > 2025)
        {
          if (ModalWindows.YesNo(
            1,
            "Nebyla dohledána podkladová výdejka, spustit funkci v režimu importu z Kapes?") == 1)
          {
            Message.StopProcess();
          }
        }
      }
    }

    /// <summary>
    /// Narrows the browse list for the bank-connection field to the foreign bank connections of the
    /// organization on the current row. Without a selected organization (0), no filter is added.
    /// </summary>
    protected override void RelationFill(RelationFillEventArgs e)
    {
      if (e.ActualItem == "cislo_bankovni_spojeni_refer" || e.ActualItem == "cislo_bankovni_spojeni_nazev")
      {
        int org = e.ActualDs.GetItemInt32(e.ActualRow, "organizace", 0);
        if (org > 0)
        {
          e.Omd.BrowseData.BigFilter.AddFilterRelation(0, "=", org, "lcs.bankovni_spojeni_cizi.cislo_organizace", 1019);
          // A typed value is matched against the account number with LIKE, and only when it is
          // neither null nor empty.
          if ((e.NewValue != null) && ("" != e.NewValue))
            e.Omd.BrowseData.BigFilter.AddFilterAttribute(
              0,
              "LIKE",
              e.NewValue, "", "lcs.bankovni_spojeni_cizi.cislo_uctu", DataTypesEnum.String, "");
          // Rows whose lock flag is 'N' or NULL are kept, so locked connections never show in the
          // list.
          e.Omd.BrowseData.BigFilter.AddFilterExpression(0, "lcs.bankovni_spojeni_cizi.zamek", "ISNULL(lcs.bankovni_spojeni_cizi.zamek, 'N') = 'N'");
        }
      }
    }

    /// <summary>
    /// A change of organization invalidates the chosen bank connection, so its number, reference
    /// and name are cleared first.
    /// </summary>
    protected override void RelationChangedAfter(RelationChangedEventArgs e)
    {
      if (e.ActualItem == "organizace_refer" || e.ActualItem == "organizace_nazev")
      {
        Params.SetItem<int>(0, "cislo_bankovni_spojeni", 0);
        Params.SetItem<string>(0, "cislo_bankovni_spojeni_refer", string.Empty);
        Params.SetItem<string>(0, "cislo_bankovni_spojeni_nazev", string.Empty);

        // Only in insert mode is a bank connection filled in automatically from the new
        // organization's unlocked foreign connections.
        if (e.InsertMode)
        {
          int organizace = e.ActualDs.GetItemInt32(e.ActualRow, "organizace", 0);

          string sql = @"SELECT cislo_subjektu ";
          sql += @"FROM lcs.bankovni_spojeni_cizi ";
          sql += @"WHERE ISNULL(lcs.bankovni_spojeni_cizi.zamek, 'N') = 'N' ";
          sql += @"AND	cislo_organizace = " + Format.ToSql(organizace);

          Int32Array bspojeni = new Int32Array();
          var pocetCisel = SqlSelect.GetInt32Array(sql, out bspojeni);

          // Prefills only when exactly one unlocked connection exists. With zero or several, the
          // fields stay empty for the user to choose.
          if (pocetCisel == 1)
          {
            Params.SetItem<int>(0, "cislo_bankovni_spojeni", bspojeni[0]);
            Params.SetItem<string>(0, "cislo_bankovni_spojeni_refer", SqlSelect.GetReference(bspojeni[0]));
            Params.SetItem<string>(0, "cislo_bankovni_spojeni_nazev", SqlSelect.GetName(bspojeni[0]));
          }
        }
      }
    }

    /// <summary>
    /// Nothing runs in configuration mode. Otherwise the run check comes first, then the stock
    /// issue lookup that SetParams and PrefakturaceFdDoFv read.
    /// </summary>
    protected override void Init(InitEventArgs e)
    {
      if (ConfigMode)
        return;

      //-----------------------------------------------------------------------
      // kontrola možnosti spuštení
      Cyvelin.Srv.Globals.CheckRunable(this, true);

      //-----------------------------------------------------------------------
      // najdeme výdejku - každá FD dle matice může pocházet pouze z jedné výdejky
      GetPodkladovaVydejka();
    }

    /// <summary>
    /// Sets the default copy count to 1 and proposes the customer organization.
    /// </summary>
    protected override void SetParams(SetParamsEventArgs e)
    {
      if (ConfigMode)
        return;

      Params.SetItem<int>(0, "pocet", 1);

      //-----------------------------------------------------------------------
      // nastavení odběratele z podkladového dokumentu
      int odberatelCZ = 0;
      // Without a stock issue document, organizace2 is read from the received invoice itself
      // (class 46, the class also loaded in PrefakturaceFdDoFv). With one, it is read from the
      // stock issue record under class 211.
      if (!IsPodkladovaVydejka)
      {
        odberatelCZ = SqlSelect.GetAttribute<int>(46,
        MasterRecordNumber, "organizace2",
        AttributeTypes.Subject);
      }
      else
      {
        odberatelCZ = SqlSelect.GetAttribute<int>(211,
          PodkladovaVydejka.Value, "organizace2",
          AttributeTypes.Subject);
      }

      Params.DataContainer.SetRelation(
        Params,
        0,
        "organizace",
        odberatelCZ);
    }

    /// <summary>
    /// Each check reports an error: a missing organization, a missing folder, or a copy count below
    /// 1.
    /// </summary>
    protected override void CheckParams(CheckParamsEventArgs e)
    {
      if (Params.GetItemInt32(0, "organizace", 0) == 0)
        Message.Error(Message.GetMessage("LCSHEIQ000045"));

      if (Params.GetItemInt32(0, "poradac_cispor", 0) == 0)
        Message.Error(Message.GetMessage("LCSHEIQ000046"));

      if (Params.GetItemInt32(0, "pocet", 0) < 1)
        Message.Error(Message.GetMessage("LCSHEIQ000047"));
    }

    /// <summary>
    /// Builds the outgoing invoice in memory in a fixed order: header, currency, own bank
    /// connection, lines, issue-document relations, totals. It then saves it pocet times.
    /// </summary>
    public void PrefakturaceFdDoFv()
    {
      if (!IsPodkladovaVydejka)
      {
        if (DateTime.Now.Year > 2025)
        {
          Message.Info("Spuštěno v režimu importu z Kapes.");
        }
      }

      // The build reads exactly one selected record through RecordNumbers[0] and
      // MasterRecordNumber, so any other selection count is reported as an error.
      if (RecordNumbers.Count != 1)
        Message.Error(Message.GetMessage("LCSHEIQ000048"));

      // The parameters are checked again here with a shared message, separately from CheckParams.
      int organizace = Params.GetItemInt32(0, "organizace", 0);
      int poradacCispor = Params.GetItemInt32(0, "poradac_cispor", 0);
      int pocet = Params.GetItemInt32(0, "pocet", 0);
      int ucet = Params.GetItemInt32(0, "ucet", 0);                // účt - účet protistrany
      int ucetPol = Params.GetItemInt32(0, "ucet_pol", 0);         // účetPol - účet vlastní
      int bspojeni = Params.GetItemInt32(0, "cislo_bankovni_spojeni", 0);

      if (organizace == 0)
        Message.Error(Message.GetMessage("LCSHEIQ000049"));

      if (poradacCispor == 0)
        Message.Error(Message.GetMessage("LCSHEIQ000049"));

      if (pocet < 1)
        Message.Error(Message.GetMessage("LCSHEIQ000049"));

      //-----------------------------------------------------------------------
      //----- fa:
      InvoiceInInst fdInst = (InvoiceInInst)NrsInstance.GetInstance(46);
      // The received invoice is loaded in full, header and lines, and is only read from after this
      // point.
      fdInst.Retrieve(MasterRecordNumber);

      //----- nactení složky:
      Folders.Info infoFaktury = Folders.GetInfo(poradacCispor);
      //----- inst pro vydanou fa:
      InvoiceOutInst faInst = (InvoiceOutInst)NrsInstance.GetInstance(infoFaktury.ClassNumber);

      //----- přednastavení složky do pvd-inst (důležité pro správnou funkci isColFakt):
      faInst.SetFolder(poradacCispor);
      //----- zda jsme v faktuře nebo OP při které se zaplatí:
      bool isColFakt = (faInst.ClassNumber == 70);

      // The outgoing instance is reset after its folder has been set, so header values are written
      // to a fresh record.
      faInst.Reset();

      //----- udaje hlavicky:
      if (SystemConfig.CurrentInfo.IsUnicompany)
        faInst.DataContainer.SetRelation(faInst.Master, 0, "company_id", fdInst.Master.GetRelation(0, "company_id"));
      faInst.DataContainer.SetRelation(faInst.Master, 0, "organizace", organizace);
      faInst.DataContainer.SetItem(faInst.Master, 0, "datum_porizeni", fdInst.Master.GetItem<DateTime?>(0, "datum_porizeni"));
      // Creation date and tax point date are copied unchanged from the received invoice.
      faInst.DataContainer.SetItem(faInst.Master, 0, "datum_duzp", fdInst.Master.GetItem<DateTime?>(0, "datum_duzp"));

      if (bspojeni > 0)
        faInst.DataContainer.SetRelation(faInst.Master, 0, "cislo_bankovni_spojeni", bspojeni);

      //----- dic (pokud je v podkl. dokladu a ještě není nastaven):
      int dic = fdInst.Master.GetRelation(0, "dic_vlastni");
      // The own tax ID is written only when the received invoice has one and it differs from what
      // the new header already holds.
      if (dic > 0 && faInst.Master.GetRelation(0, "dic_vlastni") != dic)
        faInst.DataContainer.SetRelation(faInst.Master, 0, "dic_vlastni", dic);

      // Each of these fields is copied only when it holds a positive record number, so defaults
      // already on the new invoice are not overwritten with 0.
      if (ucet > 0)
        faInst.DataContainer.SetRelation(faInst.Master, 0, "ucet_organizace", ucet);
      int utvar = fdInst.Master.GetItemInt32(0, "utvar", 0);
      if (utvar > 0)
        faInst.DataContainer.SetRelation(faInst.Master, 0, "utvar", utvar);
      int obchodniPripad = fdInst.Master.GetItemInt32(0, "obchodni_pripad", 0);
      if (obchodniPripad > 0)
        faInst.DataContainer.SetRelation(faInst.Master, 0, "obchodni_pripad", obchodniPripad);
      int aktivita = fdInst.Master.GetItemInt32(0, "aktivita", 0);
      if (aktivita > 0)
        faInst.DataContainer.SetRelation(faInst.Master, 0, "aktivita", aktivita);

      //----- typ vykonu:
      Int32Array vzTypVykonu = new Int32Array();
      // Only the first related record is copied. Any existing relation of the matching number on
      // the new invoice is deleted first, so it ends with exactly one. The relation number used
      // depends on isColFakt.
      fdInst.MasterRelations.GetRelations(1345, RelationSide.Object, out vzTypVykonu);
      if (vzTypVykonu.Count > 0)
      {
        faInst.MasterRelations.DeleteRelations(isColFakt ? 1350 : 1346, RelationSide.Object);
        faInst.MasterRelations.AddRelation(isColFakt ? 1350 : 1346, vzTypVykonu[0], RelationSide.Object);
      }

      //----- zdroj financovani (NIS):
      Int32Array vzZdrojFinanc = new Int32Array();
      fdInst.MasterRelations.GetRelations(1370, RelationSide.Object, out vzZdrojFinanc);
      if (vzZdrojFinanc.Count > 0)
      {
        faInst.MasterRelations.DeleteRelations(isColFakt ? 1366 : 1372, RelationSide.Object);
        faInst.MasterRelations.AddRelation(isColFakt ? 1366 : 1372, vzZdrojFinanc[0], RelationSide.Object);
      }

      //----- dokladová rada:
      faInst.MasterRelations.AddRelation(isColFakt ? 24615 : 109967, RecordNumbers[0], RelationSide.Object);

      // mena
      string kodMeny = fdInst.Master.GetItemString(0, "kod_meny");
      // The received invoice counts as foreign when its currency code differs from its
      // domestic-currency code, as Currency.IsForeign decides. Only then are code, switch flag,
      // rate date, unit and rate copied.
      bool isForeign = Currency.IsForeign(kodMeny, fdInst.Master.GetItemString(0, "kod_tuz_mena"));
      if (isForeign)
      {
        faInst.Master.SetItem<string>(0, "kod_meny", kodMeny);
        string switchMena = fdInst.Master.GetItemString(0, "switch_mena", "N");
        faInst.Master.SetItem<string>(0, "switch_mena", switchMena);
        DateTime? datumKurzu = fdInst.Master.GetItem<DateTime?>(0, "datum_kurzu");
        faInst.Master.SetItem<DateTime?>(0, "datum_kurzu", datumKurzu);
        int? jednotkaKursu = fdInst.Master.GetItem<int?>(0, "jednotka_kursu");
        faInst.Master.SetItem<int?>(0, "jednotka_kursu", jednotkaKursu);
        decimal? kurz = fdInst.Master.GetItem<decimal?>(0, "kurs");
        faInst.Master.SetItem<decimal?>(0, "kurs", kurz);
      }

      // vlastní bankovi sp.
      SetBankovniSpojeniVlastni(faInst, isForeign ? kodMeny : "CZK");

      // Collects the stock issue documents found per line. The HashSet keeps one entry for each
      // document even when several lines come from it.
      HashSet<int> vydejkyCisloSubjektuHashSet = new HashSet<int>();
      // položky:
      for (int r = 0; r < fdInst.Entries.RowCount(); r++)
      {
        // Each received line adds one new line to the outgoing invoice. RadekFaktury is that
        // line's index and r is the source index.
        int RadekFaktury = faInst.NewEntry();
        //----- zdroje:
        int zdroj = fdInst.Entries.GetItemInt32(r, "zdroj", 0);
        if (zdroj > 0)
          faInst.DataContainer.SetRelation(faInst.Entries, RadekFaktury, "zdroj", zdroj);
        // text
        string nazev = fdInst.Entries.GetItemString(r, "nazev", "");
        if (nazev != "")
          faInst.Entries.SetItem<string>(RadekFaktury, "nazev", nazev);
        //----- j.m.:
        int jednotka = fdInst.Entries.GetItemInt32(r, "jednotka", 0);
        if (jednotka > 0)
          faInst.DataContainer.SetRelation(faInst.Entries, RadekFaktury, "jednotka", jednotka);
        //----- utvar:
        int utvarP = fdInst.Entries.GetItemInt32(r, "utvar", 0);
        if (utvarP > 0)
          faInst.DataContainer.SetRelation(faInst.Entries, RadekFaktury, "utvar", utvarP);
        //----- obchodni pripad
        int obchodniPripadP = fdInst.Entries.GetItemInt32(r, "obchodni_pripad", 0);
        if (obchodniPripadP > 0)
          faInst.DataContainer.SetRelation(faInst.Entries, RadekFaktury, "obchodni_pripad", obchodniPripadP);
        //----- spolecna aktivita:
        int aktivitaP = fdInst.Entries.GetItemInt32(r, "aktivita", 0);
        if (aktivitaP > 0)
          faInst.DataContainer.SetRelation(faInst.Entries, RadekFaktury, "aktivita", aktivitaP);

        //----- inv. majetek:
        int invMajetek = fdInst.Entries.GetItemInt32(r, "investicni_majetek", 0);
        if (invMajetek > 0)
          faInst.DataContainer.SetRelation(faInst.Entries, RadekFaktury, "investicni_majetek", invMajetek);

        //----- účet vlastní z parametrů:
        if (ucetPol > 0)
          faInst.DataContainer.SetRelation(faInst.Entries, RadekFaktury, "kontace", ucetPol);

        Int32Array vzTypVykonuPol = new Int32Array();
        fdInst.EntriesRelations.GetRelations(1351, r, out vzTypVykonuPol);
        if (vzTypVykonuPol.Count > 0)
        {
          faInst.EntriesRelations.DeleteRelations(isColFakt ? 1352 : 1353, RadekFaktury);
          faInst.EntriesRelations.AddRelation(isColFakt ? 1352 : 1353, vzTypVykonuPol[0], RadekFaktury);
        }

        Int32Array vzZdrojFinancPol = new Int32Array();
        fdInst.EntriesRelations.GetRelations(1371, r, out vzZdrojFinancPol);
        if (vzZdrojFinancPol.Count > 0)
        {
          faInst.EntriesRelations.DeleteRelations(isColFakt ? 1367 : 1373, RadekFaktury);
          faInst.EntriesRelations.AddRelation(isColFakt ? 1367 : 1373, vzZdrojFinancPol[0], RadekFaktury);
        }

        //----- kmenová karta druhu spotřeby
        Int32Array vzDruhSpotreby;
        fdInst.EntriesRelations.GetRelations(107527, r, out vzDruhSpotreby);
        if (vzDruhSpotreby.Any())
        {
          faInst.EntriesRelations.DeleteRelations(isColFakt ? 107409 : 107408, RadekFaktury);
          faInst.EntriesRelations.AddRelation(isColFakt ? 107409 : 107408, vzDruhSpotreby.First(), RadekFaktury);
        }

        //----- sazba DPH:
        decimal? radekSazba = fdInst.Entries.GetItem<decimal?>(r, "sazba_dph");
        // The VAT code is derived from the line's rate, and both are written. For a foreign
        // customer, OpravaKodDph can later replace both.
        string radekKodDph = faInst.GetVatCodeFromVatRate(radekSazba);
        faInst.DataContainer.SetItem(faInst.Entries, RadekFaktury, "kod_dph", radekKodDph);
        faInst.DataContainer.SetItem(faInst.Entries, RadekFaktury, "sazba_dph", radekSazba);

        // Copies the line quantity.
        decimal cenaJednZaklad = fdInst.Entries.GetItemDecimal(r, "pocet", 0.00m);
        faInst.Entries.SetItem<decimal>(RadekFaktury, "pocet", cenaJednZaklad);

        decimal cenaJednCZK = fdInst.Entries.GetItemDecimal(r, "cena_jedn", 0.00m);
        decimal cenaJednMena = fdInst.Entries.GetItemDecimal(r, "cena_jedn_mena", 0.00m);
        // Only one unit price is written: the currency price for foreign invoices, the domestic
        // one otherwise.
        if (isForeign)
        {
          faInst.DataContainer.SetItem(faInst.Entries, RadekFaktury, "cena_jedn_mena", cenaJednMena);
        }
        else
        {
          faInst.DataContainer.SetItem(faInst.Entries, RadekFaktury, "cena_jedn", cenaJednCZK);
        }

        //----- podklad a podkladová položka:
        faInst.Entries.SetItem<int>(RadekFaktury, "podklad", fdInst.RecordNumber);
        faInst.Entries.SetItem<int>(RadekFaktury, "podklad_polozka", fdInst.Entries.GetRelation(r, "cislo_objektu"));
        // The received line's own source line is an outgoing invoice line. The
        // GetPodkladovaVydejka query makes the same join.
        int podkladPolozka = fdInst.Entries.GetRelation(r, "podklad_polozka");
        if (podkladPolozka > 0)
        {
          if (!IsPodkladovaVydejka)
          {
            // Without a stock issue document, account, delivery note, CN code and recipient VAT
            // code are read from the source line under the new invoice's class number.
            DataRow radekFD = SqlSelect.GetAttributes(faInst.ClassNumber, podkladPolozka,
            "ucet_prijemce,dodaci_list,kod_cn,kod_dph_prijemce");
            if (radekFD.GetRelation("ucet_prijemce") > 0) faInst.DataContainer.SetItem(faInst.Entries, RadekFaktury, "kontace", radekFD.GetRelation("ucet_prijemce"));       // účet protistrany
            faInst.DataContainer.SetItem(faInst.Entries, RadekFaktury, faInst.GetUdaEntriesPrefix() + "dodaci_list", radekFD.GetItem<string>("dodaci_list"));
            faInst.DataContainer.SetItem(faInst.Entries, RadekFaktury, faInst.GetUdaEntriesPrefix() + "kod_cn", radekFD.GetItem<int?>("kod_cn"));
            if (!radekFD.IsNull("kod_dph_prijemce"))
            {
              // The recipient VAT code is a reference to a record of class 48, and the line gets
              // that record's kod_dph string.
              string kodDphPrij = SqlSelect.GetAttribute<string>(48, radekFD.GetRelation("kod_dph_prijemce"), "kod_dph", AttributeTypes.Subject);
              faInst.DataContainer.SetItem(faInst.Entries, RadekFaktury, "kod_dph", kodDphPrij);     // DPH z protistrany
            }
          }
          else
          {
            DbParameter pPodkladPolozka = podkladPolozka.ToDbParameter("PodkladPolozka");

            // Goes from the source outgoing line to its stock issue line of type '2', then to the
            // stock card. From there it reads the customs identification reference as kod_cn and
            // the account set on the card's prefix.
            string sql = $@"
                            SELECT
	                            celni_identifikace_subj.reference_subjektu AS kod_cn,
                                skp.cislo_subjektu AS vydejka,
	                            uda_prefix.ucet_pro_fv
                            FROM lcs.faktura_vydana_polozka fvp
	                            JOIN lcs.sk_polozka skp ON skp.cislo_subjektu = fvp.podklad AND skp.cislo_objektu = fvp.podklad_polozka
		                            AND skp.typ = '2' /*Výdejka*/
	                            JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = skp.zdroj
	                            LEFT OUTER JOIN lcs.subjekty celni_identifikace_subj ON celni_identifikace_subj.cislo_subjektu = kks.celni_identifikace
	                            LEFT OUTER JOIN lcs.uda_kmenova_karta_prefix uda_prefix ON uda_prefix.cislo_subjektu = kks.prefix
                            WHERE fvp.cislo_objektu = {pPodkladPolozka}";

            DataRow parametryVydejkyPodlaPolozkyVFa = SqlSelect.RetrieveDataRow(sql, new DbParameter[] { pPodkladPolozka });
            // When the query returns no row, the line keeps the values copied so far and gets no
            // stock-based account, CN code or VAT correction.
            if (parametryVydejkyPodlaPolozkyVFa != null)
            {
              vydejkyCisloSubjektuHashSet.Add(parametryVydejkyPodlaPolozkyVFa.GetRelation("vydejka"));

              int ucetPro_FV = parametryVydejkyPodlaPolozkyVFa.GetRelation("ucet_pro_fv");
              if (ucetPro_FV > 0)
              {
                faInst.DataContainer.SetItem(faInst.Entries, RadekFaktury, "kontace", ucetPro_FV);
              }
              faInst.DataContainer.SetItem(faInst.Entries, RadekFaktury, faInst.GetUdaEntriesPrefix() + "kod_cn",
                parametryVydejkyPodlaPolozkyVFa.GetItem<int?>("kod_cn"));

              // Called last because OpravaKodDph reads the kontace just set on this line.
              OpravaKodDph(faInst, RadekFaktury);
            }
          }
        }
      }

      // vztahy k podkladovým výdejkám
      if (IsPodkladovaVydejka && vydejkyCisloSubjektuHashSet.Any())
      {
        // Each distinct stock issue document is linked to the new header once, using the relation
        // number chosen by isColFakt.
        faInst.MasterRelations.AddRelations(
        isColFakt ? 5330 : 5329/* Vztahy k výdejkám - v závislosti na typu faktury */,
        vydejkyCisloSubjektuHashSet,
        RelationSide.Object
        );
      }

      //----- vycislime sily FV:
      if (fdInst.Entries.RowCount() > 0)
      {
        // With lines present, the header totals are recalculated from them. With no lines, the tax
        // bases are copied from the received header.
        faInst.RecalcMasterFromEntries();
      }
      else
      {
        string modif = "";
        if (isForeign) modif += "_mena";

        bool isZakladSazba = false;
        // For each of the four base slots with a nonzero base, the slot with the same rate is
        // searched for on the new header. For example, base2 = 1000 with rate2 = 21 and a new
        // header whose rate3 = 21 sets zaklad3 to 1000. No match raises an error. Foreign invoices
        // use the _mena bases.
        for (int i = 1; i <= 4; i++)
        {
          decimal radekZaklad = fdInst.Master.GetItemDecimal(0, "zaklad" + i.ToString() + modif, 0.00m);
          // The default -1 for rates cannot equal a real rate, so an empty slot never matches.
          decimal radekSazba = fdInst.Master.GetItemDecimal(0, "sazba" + i.ToString(), -1.00m);
          if (radekZaklad == 0.00m)
            continue;

          isZakladSazba = true;
          for (int j = 1; j <= 4; j++)
          {
            if (radekSazba == faInst.Master.GetItemDecimal(0, "sazba" + j.ToString(), -1.00m))
            {
              faInst.DataContainer.SetItem(faInst.Master, 0, "zaklad" + j.ToString() + modif, radekZaklad);
              isZakladSazba = false;
              break;
            }
          }
          if (isZakladSazba)
            Message.Error(Message.GetMessage("LCSHEIQ000051", radekSazba));
        }
      }

      try
      {
        // The first save and every copy share one transaction. SetComplete is reached only when no
        // exception occurs, and End always runs.
        DbTransaction.Current.Begin();
        faInst.Update();
        ResultSet.Add(faInst.RecordNumber);

        // kopie
        for (int i = 0; i < pocet - 1; i++)
        {
          faInst.Duplicate();
          // Each duplicate gets its variable symbol refreshed before it is saved.
          faInst.RefreshMaster_variabilni_symbol();
          faInst.Update();
          ResultSet.Add(faInst.RecordNumber);
        }

        DbTransaction.Current.SetComplete();
      }
      finally
      {
        DbTransaction.Current.End();
      }
    }

    /// <summary>
    /// Replaces the VAT code of one line for customers outside the Czech Republic: UE4 or UE1 for
    /// EU VAT payers, UZ1 for non-EU countries, each with rate 0.
    /// </summary>
    private void OpravaKodDph(INrsInstance fvInst, int radek)
    {
      int organizace = fvInst.Master.GetRelation(0, "organizace");

      if (!OrganizaceDict.ContainsKey(organizace))
      {
        DbParameter pOrganizace = organizace.ToDbParameter("Organizace");

        // tuzemsko is 'A' only when the country ISO code is CZ. The inner join on the country can
        // return no row, and the null is cached and leaves the line unchanged.
        string sql = $@"
                    SELECT
                        CASE WHEN z.iso_kod_zeme != 'CZ' THEN 'N' ELSE 'A' END AS tuzemsko,
	                    ed.platce_dph,
	                    z.clenska_zeme_eu
                    FROM lcs.organizace o
	                    LEFT OUTER JOIN lcs.evidence_dic ed ON ed.cislo_subjektu = o.evidence_dic
	                    JOIN lcs.zeme z ON z.cislo_subjektu = ed.zeme
                    WHERE o.cislo_subjektu = {pOrganizace}";

        DataRow parametryOrganizace = SqlSelect.RetrieveDataRow(sql, new DbParameter[] { pOrganizace });

        OrganizaceDict.Add(organizace, parametryOrganizace);
      }

      var organizaceDict = OrganizaceDict[organizace];
      if (organizaceDict != null)
      {
        bool isTuzemsko = organizaceDict.GetItem<string>("tuzemsko") == "A";
        bool isPlatceDph = organizaceDict.GetItem<string>("platce_dph") == "A";
        bool isClenskaZemeEU = organizaceDict.GetItem<string>("clenska_zeme_eu") == "A";

        // Domestic customers keep the code set from the VAT rate.
        if (isTuzemsko)
        {
          return;
        }

        int kontace = fvInst.Entries.GetRelation(radek, "kontace");
        string kontaceReference = SqlSelect.GetReference(kontace, 26);

        decimal sazba;
        sazba = 0;
        string kodDph = null;
        // For EU VAT payers, the account reference (looked up under class 26) decides the code:
        // one starting with "602" gives UE4 and any other gives UE1. An EU organization that is
        // not a VAT payer gets a null code with rate 0.
        if (isClenskaZemeEU && isPlatceDph)
        {
          if (kontaceReference.StartsWith("602"))
          {
            kodDph = "UE4";
          }
          else
          {
            kodDph = "UE1";
          }
        }
        else if (!isClenskaZemeEU)
        {
          kodDph = "UZ1";
        }
        fvInst.DataContainer.SetItem(fvInst.Entries, radek, "kod_dph", kodDph);
        fvInst.DataContainer.SetItem(fvInst.Entries, radek, "sazba_dph", sazba);
      }
    }

    /// <summary>
    /// Finds the own bank connection for the header company in the given currency, linked to the
    /// header organization through relation 1605.
    /// </summary>
    private void SetBankovniSpojeniVlastni(INrsInstance fvInst, string kodMeny)
    {
      DbParameter pOrganizaceVlastni = new DbParameter("OrganizaceVlastni", fvInst.Master.GetRelation(0, "company_id"));
      DbParameter pOrganizace = new DbParameter("Organizace", fvInst.Master.GetRelation(0, "organizace"));
      DbParameter pKodMeny = new DbParameter("KodMeny", kodMeny);

      string sql = $@"
                SELECT DISTINCT
	                bsv.cislo_subjektu
                FROM lcs.bankovni_spojeni_vlastni bsv
	                JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 1605 /*Bankovní spojení vlastní*/ AND vs.cislo_vztaz_subjektu = bsv.cislo_subjektu
                WHERE vs.cislo_subjektu = {pOrganizace}
	                AND bsv.kod_meny = {pKodMeny}
	                AND bsv.company_id = {pOrganizaceVlastni}";

      SqlSelect.GetInt32Array(
        sql,
        new DbParameter[] { pOrganizace, pKodMeny, pOrganizaceVlastni },
        out Int32Array cislaSubjektuBsv);

      // The connection is set only when exactly one is found. With zero or several, a warning
      // shows the organization and company references, with null in place of a zero number, and
      // the header field stays as it was.
      if (cislaSubjektuBsv.Count == 1)
        fvInst.DataContainer.SetRelation(
          fvInst.Master,
          0,
          "cislo_ban_spoj_vlastni_pp",
          cislaSubjektuBsv.First());
      else
        fvInst.MessageWarningWithContext(
          "Nepodařilo se dohledat právě jedno bankovní spojení vlastní pro organizaci: '%0', organizaci vlastní: '%1' a kód měny: '%2.",
          (int)pOrganizace.Value == 0 ? null : SqlSelect.GetReference((int)pOrganizace.Value),
          (int)pOrganizaceVlastni.Value == 0 ? null : SqlSelect.GetReference((int)pOrganizaceVlastni.Value),
          kodMeny);
    }
  }
}

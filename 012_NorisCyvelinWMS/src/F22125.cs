/*
 * Runs a warehouse picking screen for a WMS document. The user takes an item group from the
 * remaining list, then confirms a source position, the goods, an optional customer id and a
 * quantity. A confirmed pick writes a WMS line to the warehouse's expedition position, generates
 * an internal transfer and reserves that quantity on the open order lines linked to the document.
 * The fields for the current goods, customer, warehouse, position and the three quantities are
 * shared by all handlers and decide which input gets focus and when the pick button is enabled.
 * Select dialogs return through a flow key, and closing checks for orders that are not fully
 * picked.
 */
using Swift;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using Noris.Repo;
using static Noris.Repo.Classes;
using Noris.LCS.Warehouse;
using Noris.Srv;

    #pragma warning disable IDE0017 // Simplify object initialization
    #pragma warning disable IDE0019 // Use pattern matching
    #pragma warning disable IDE0049 // Simplify Names
    #pragma warning disable IDE0063 // Use simple 'using' statement
    #pragma warning disable IDE0066 // Convert switch statement to expression
    #pragma warning disable IDE0270 // Use coalesce expression
    #pragma warning disable IDE1006 // Benannte Symbole dürfen nicht mit '_' beginnen
    #pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

namespace Noris.Cyvelin.WMS
{
  /// <summary>
  /// Vychystavani Wms polozek
  /// </summary>
  [Serializable]
  public class F22125 : FDoklad
  {
    #region Promenne
    /// <summary>
    /// Class numbers compared with the source document's class. TridaZakazka selects the
    /// internal-order query, the pick-area prompt at Start and the warehouse filter for positions.
    /// TridaObjednavka selects the customer-order query, and it is also the instance number used to
    /// open order documents for replacement and reservation.
    /// </summary>
    private const int TridaZakazka = 111;
    private const int TridaObjednavka = 214;

    /// <summary>
    /// TabZbyva and TabVychystano are built once in Finalizace. TabPozice exists only while an item
    /// is loaded, and TabObjednavky only when there is no Podklad. Both are set back to null
    /// otherwise, which is why the code checks them for null before use.
    /// </summary>
    protected TabPage TabZbyva;
    protected TabPage TabPozice;
    protected TabPage TabVychystano;
    protected TabPage TabObjednavky;
    /// <summary>
    /// Set from the "dovychystani" parameter. It forces a single source document, skips the
    /// pick-area prompt in Start, unions both order kinds in SelectPodklad and skips the
    /// complete-equipment check on close.
    /// </summary>
    private bool _dovychystani;
    /// <summary>
    /// Current pick state, where zero means not chosen yet. _zdroj is the goods, _uzId the customer
    /// id of the item group and _zdrojovaPozice the source position. _skladPolozka restricts
    /// positions to one warehouse and is only filled when Podklad is of class TridaZakazka.
    /// </summary>
    private int _zdroj;
    private int _uzId;
    private int _skladPolozka;
    private int _zdrojovaPozice;
    /// <summary>
    /// Values read once from InfoKontext. They preselect an item in Finalizace and also filter the
    /// source-document list in VybiratPodklad.
    /// </summary>
    private int _kontextZdroj;
    private int _kontextUzId;
    private int _kontextSkladPolozka;
    private int _kontextZdrojovaPozice;
    /// <summary>
    /// _pocet is the accepted quantity, _pocetZbozi the remaining requirement of the loaded item
    /// group and _pocetPozice the stock available at the chosen position. The quantity input only
    /// accepts a value where 0 &lt; _pocet &lt;= both of the other two.
    /// </summary>
    private decimal _pocet;
    private decimal _pocetZbozi;
    private decimal _pocetPozice;

    /// <summary>
    /// Created in Finalizace. They must exist before _ResetForm, _SetFocus or any event handler
    /// touches them.
    /// </summary>
    private Input _inputPozice;
    private Input _inputZbozi;
    private Input _inputUzId;
    private Input _inputPocet;
    private Label _zboziLabel;
    private Button _btnVychystat;

    #endregion

    /// <summary>
    /// Passes all arguments to the base document form unchanged.
    /// </summary>
    public F22125(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
      : base(cislo, sklad, uzivatel, modul, kontext) { }

    /// <summary>
    /// Reads the parameter and context values before the base initialization runs, so Finalizace
    /// can already use them.
    /// </summary>
    protected override SwiftForm Inicializace()
    {
      // Only the parameter value "A" enables re-picking; a missing parameter defaults to "N".
      _dovychystani = GetParametr("dovychystani", "N") == "A";

      // Each context key is optional. A missing key leaves its field at 0, which Finalizace treats
      // as no preselection.
      if (InfoKontext.ContainsKey(KontextKeys.KEY_OS_ZBOZI))
        _kontextZdroj = InfoKontext.Get<int>(KontextKeys.KEY_OS_ZBOZI);
      if (InfoKontext.ContainsKey(KontextKeys.KEY_OS_UZID1))
        _kontextUzId = InfoKontext.Get<int>(KontextKeys.KEY_OS_UZID1);
      if (InfoKontext.ContainsKey(KontextKeys.KEY_OS_SKLAD))
        _kontextSkladPolozka = InfoKontext.Get<int>(KontextKeys.KEY_OS_SKLAD);
      if (InfoKontext.ContainsKey(KontextKeys.KEY_OS_MISTO1))
        _kontextZdrojovaPozice = InfoKontext.Get<int>(KontextKeys.KEY_OS_MISTO1);

      return base.Inicializace();     // Volani zakladni implementace
    }

    /// <summary>
    /// Builds the head inputs, the pick button and the two fixed tabs. It then either loads the
    /// item given by context or starts from an empty form.
    /// </summary>
    protected override void Finalizace()
    {
      MakePanels(true);

      Inputs inputs = new Inputs(PositionType.column, 50);
      _inputPozice = new Input("input_pozice", "Pozice");
      // With TriggerInputChanged set, every edit of the input raises input_changed, which
      // ZpracujUdalostBody turns into a lookup.
      _inputPozice.TriggerInputChanged = true;
      inputs.AddChildControl(_inputPozice);
      _inputZbozi = new Input("input_zbozi", "Zboží");
      _inputZbozi.TriggerInputChanged = true;
      inputs.AddChildControl(_inputZbozi);
      Head.AddChildControl(inputs);

      _zboziLabel = new Label("zbozi", "");
      _zboziLabel.TextColor = Color.Blue;
      Head.AddChildControl(_zboziLabel);

      Inputs inputs2 = new Inputs(PositionType.column, 50);
      _inputUzId = new Input("input_uz_id", "Zákazník");
      _inputUzId.TriggerInputChanged = true;
      inputs2.AddChildControl(_inputUzId);
      _inputPocet = new Input("input_pocet", "Počet");
      _inputPocet.TriggerInputChanged = true;
      // Decimal input type, because the quantity is parsed with ConvertToDecimal and compared with
      // decimal stock values.
      _inputPocet.Type = InputType.decimalType;
      inputs2.AddChildControl(_inputPocet);
      Head.AddChildControl(inputs2);

      Buttons btns = new Buttons(DirectionType.horizontal, DockType.dockRight);
      _btnVychystat = new Button("BUT_vychystat", "Vychystat");
      btns.AddChildControl(_btnVychystat);
      Head.AddChildControl(btns);

      // Added first, so tab index 0 is the remaining list that _ResetForm selects.
      TabZbyva = new TabPage("TabZbyva", "Zbývá", true);
      TabControl.AddChildControl(TabZbyva);
      WmsBrowse browse_zbyva;
      // The query text uses named placeholders :wms_doklad and :userid instead of inlined values.
      // Its first column is the object number that a row click returns.
      browse_zbyva = new WmsBrowse("browse_zbyva", Sklad, _SelectProZbyva(), FuserData());
      browse_zbyva.EnableSelecting = true;
      browse_zbyva.EnableSorting = true;
      browse_zbyva.SelectFirstRow = false;
      // The OK and custom buttons lead to different row events. row_edited loads the item, and the
      // other row event opens the goods replacement dialog.
      browse_zbyva.ButtonOK = true;
      browse_zbyva.ButtonCustom = true;
      browse_zbyva.ButtonCustomLabel = "Náhrada zboží";
      TabZbyva.AddBrowse(browse_zbyva);

      TabVychystano = new TabPage("TabVychystano", "Vychystáno", true);
      TabControl.AddChildControl(TabVychystano);
      WmsBrowse browse_vychystano;
      browse_vychystano = new WmsBrowse("browse_vychystano", Sklad, _SelectProVychystano(), FuserData());
      // Read-only list of lines already written. Its row count decides between the storno and
      // finish options when closing.
      browse_vychystano.EnableSelecting = false;
      browse_vychystano.EnableSorting = true;
      TabVychystano.AddBrowse(browse_vychystano);

      // Context preselection path. It uses the same steps as clicking a row in the remaining list.
      if (_kontextZdroj > 0)
      {
        _zdroj = _kontextZdroj;
        _uzId = _kontextUzId;
        // The warehouse filter applies only when the source document is an internal order
        // (TridaZakazka).
        if (Podklad > 0
          && SqlSelect.GetClassNumber(Podklad) == TridaZakazka)
          _skladPolozka = _kontextSkladPolozka;
        // The remaining list must be loaded before _NactiPodklad, because that method searches
        // this datastore for the item row and reports an error when no row is found.
        TabZbyva.Browse.LoadData();
        _NactiPodklad();
        // The context position is shown only as a placeholder. Confirming the position input while
        // it is empty takes the placeholder as the reference.
        if (_kontextZdrojovaPozice > 0)
          _inputPozice.Placeholder = SqlSelect.GetReference(_kontextZdrojovaPozice);
      }
      else
      {
        // No preselection, so the form is cleared, the current tab is refreshed and focus goes to
        // the remaining list, since _zdroj is 0.
        _ResetForm();
        ReLoadSelectedPage();
        _SetFocus();
      }
    }

    /// <summary>
    /// Before a WMS document exists for an internal-order source, the user must pick a pick area
    /// first. That dialog's answer comes back under "SelectVychystavaciPlochu" in
    /// ZpracujUdalostComeBack, which stores Kolo and only then calls base.Start.
    /// </summary>
    protected override SwiftForm Start()
    {
      if (WmsDoklad == 0
        && PodkladClassNumber == TridaZakazka
        && !_dovychystani)
        return _SelectVychystavaciPlochu(true);
      return base.Start();
    }

    #region Parametry
    /// <summary>
    /// Prefixes the title with the source document in parentheses. For class TridaZakazka it uses
    /// the reference, and for any other class it uses the name; without a Podklad only the bare
    /// title is returned.
    /// </summary>
    public override string Title
    {
      get
      {
        string t = "";
        if (Podklad > 0)
        {
          if (SqlSelect.GetClassNumber(Podklad) == TridaZakazka)
          {
            t = "(" + SqlSelect.GetReference(Podklad) + ") ";
          }
          else
            t = "(" + SqlSelect.GetName(Podklad) + ") ";
        }
        t += _title;
        return t;
      }
      set { _title = value; }
    }

    /// <summary>
    /// Read from the "podklad" parameter and defaulting to 0. A value that is neither
    /// TridaObjednavka nor TridaZakazka makes SelectPodklad report an unsupported class.
    /// </summary>
    protected override int PodkladClassNumber
    {
      get { return Convert.ToInt32(GetParametr("podklad", "0")); }
    }
    #endregion

    /// <summary>
    /// Colours the order rows to show how far the entered quantity covers them, and only while the
    /// Objednavky tab is selected and _pocet &gt; 0.
    /// </summary>
    protected override void ReLoadSelectedPage()
    {
      base.ReLoadSelectedPage();
      // Zvyraznit poziadavky
      if (TabControl == null || TabControl.Controls == null || TabControl.Controls.Count == 0)
        return; // Neni co zvyraznovat
      // TabObjednavky is null whenever a Podklad is set, because _NactiObjednavky does not build
      // the tab in that case.
      if (TabObjednavky == null)
        return; // Nema smysl zvyraznovat
      if (TabControl.Controls.Contains(TabObjednavky)
        && TabControl.SelectedIndex == TabControl.Controls.IndexOf(TabObjednavky))
        if (_pocet > 0)
        {
          // Walks the orders in list order and uses up the quantity as it goes. Example: _pocet 10
          // and remaining values 4, 8 and 3 give green (6 left), then yellow because 6 < 8 (-2
          // left), then red because the rest is not above 0.
          decimal pocetZbyva = _pocet;
          for (int i = 0; i < TabObjednavky.Browse.DataStore.RowCount(); i++)
          {
            // Rows whose remaining value is 0 keep their colour and do not use up any quantity.
            // The _RGB column is only selected when _zdroj > 0.
            decimal objPocetZbyva = TabObjednavky.Browse.DataStore.GetItemDecimal(i, "_pocet_zbyva");
            if (objPocetZbyva > 0)
            {
              if (pocetZbyva <= 0)
                TabObjednavky.Browse.DataStore.SetItem(i, "_RGB", "#FFAAAA");
              else if (pocetZbyva < objPocetZbyva)
                TabObjednavky.Browse.DataStore.SetItem(i, "_RGB", "#FFFFAA");
              else
                TabObjednavky.Browse.DataStore.SetItem(i, "_RGB", "#AAFFAA");
              // The running rest may go negative; any later row is then coloured red.
              pocetZbyva -= objPocetZbyva;
            }
          }
        }
    }

    /// <summary>
    /// Builds the SQL for the list of source documents that can be picked. The list holds order
    /// headers of type '4' in state '1' with unfinished lines in warehouses the user can reach. It
    /// excludes documents already bound through relation 23008 to a WMS document in state 'Z' of
    /// the same WMS function; the left join followed by IS NULL does this exclusion.
    /// </summary>
    public static string SelectPodklad(int userid, int funkceWms, bool dovychystani,
      int podkladClassNumber, int zdroj, int skladPolozka, int uzId)
    {
      // The pick-area subquery below refers to the aliases h and exp_vlast, so it is only valid
      // inside the two queries that define them.
      string sql = "";

      // Vychystavaci plocha objednavky
      string vychystaciPlocha = "(" +
                           "select vp.reference_subjektu " +
                           "from lcs.vztahysubjektu vs1 " +
                           "join lcs.vychystavaci_plocha_22 vp on vs1.cislo_vztahu = " +
                           "24572 and vp.cislo_subjektu = vs1.cislo_subjektu " +
                           "where vs1.cislo_vztaz_subjektu = h.cislo_subjektu and vp.expozitura_vlastni = exp_vlast.cislo_vztaz_subjektu)";

      // Query pro zakaznickou objednavku
      string qZakaznicka =
        "SELECT DISTINCT \r\n" +
        " h.cislo_subjektu\r\n" +
        ",h.nazev_subjektu AS 'ID'\r\n" +
        (dovychystani ? "," + vychystaciPlocha + "AS 'Plocha'" : "") +
        "\r\n,o.nazev_subjektu AS 'Zákazník'\r\n" +
        "FROM lcs.sk_hlavicka h\r\n" +
        "JOIN lcs.sk_polozka p ON p.cislo_subjektu = h.cislo_subjektu and p.splneno = 'N'\r\n" +
        "JOIN lcs.vztahysubjektu exp_vlast ON " +
        " exp_vlast.cislo_vztahu = 107217 AND exp_vlast.cislo_subjektu = p.sklad\r\n" +
        "LEFT OUTER JOIN lcs.subjekty o ON o.cislo_subjektu = isnull(h.expozitura,h.organizace)\r\n" +
        "LEFT OUTER JOIN (" +
        "lcs.vztahysubjektu vs JOIN lcs.wms_doklad_22 wd ON vs.cislo_vztahu = 23008" +
        " AND wd.cislo_nonsubjektu = vs.cislo_subjektu AND wd.stav = 'Z' AND wd.wms_funkce = " +
        Format.ToSql(funkceWms) + ") ON vs.cislo_vztaz_subjektu = h.cislo_subjektu\r\n" +
        "WHERE h.typ = '4' AND h.stav = '1'" +
        " AND h.obchodni_pripad is null\r\n" +
        "AND wd.cislo_nonsubjektu IS NULL \r\n" +
        "AND p.sklad IN (select cislo_subjektu from lcs.nf_wms_dostupne_sklady_22(" +
        Format.ToSql(userid) + "))";

      // The customer-order list is filtered by goods and customer id only. The warehouse filter is
      // applied to the internal-order list alone.
      if (zdroj > 0)
        qZakaznicka += "\r\nAND p.zdroj = " + Format.ToSql(zdroj);
      if (uzId > 0)
        qZakaznicka += "\r\nAND p.uz_id1 = " + Format.ToSql(uzId);

      // Query pro interni objednavku
      string qInterni =
        "SELECT DISTINCT \r\n" +
        " z.cislo_subjektu\r\n" +
        ",z.reference_subjektu AS 'ID' " +
        "\r\n" +
        (dovychystani ? "," + vychystaciPlocha + "AS 'Plocha'" : "") +
        "\r\n,o.nazev_subjektu AS 'Zákazník'\r\n" +
        "FROM lcs.zakazka z\r\n" +
        "JOIN lcs.sk_hlavicka h ON h.obchodni_pripad = z.cislo_subjektu\r\n" +
        "JOIN lcs.sk_polozka p ON p.cislo_subjektu = h.cislo_subjektu and p.splneno = 'N'\r\n" +
        "JOIN lcs.vztahysubjektu exp_vlast ON " +
        " exp_vlast.cislo_vztahu = 107217 AND exp_vlast.cislo_subjektu = p.sklad\r\n" +
        "LEFT OUTER JOIN lcs.subjekty o ON o.cislo_subjektu = h.organizace\r\n" +
        "LEFT OUTER JOIN (" +
        "lcs.vztahysubjektu vs JOIN lcs.wms_doklad_22 wd ON vs.cislo_vztahu = 23008" +
        " AND wd.cislo_nonsubjektu = vs.cislo_subjektu AND wd.stav = 'Z' AND wd.wms_funkce = " +
        Format.ToSql(funkceWms) + ") ON vs.cislo_vztaz_subjektu = h.cislo_subjektu\r\n" +
        "WHERE h.typ = '4' AND h.stav = '1'\r\n" +
        "AND wd.cislo_nonsubjektu IS NULL \r\n" +
        "AND p.sklad IN (select cislo_subjektu from lcs.nf_wms_dostupne_sklady_22(" + Format.ToSql(userid) +
        "))";

      // Internal orders are reached through sk_hlavicka.obchodni_pripad, so DISTINCT collapses
      // several headers of one order into a single row.
      if (zdroj > 0)
        qInterni += "\r\nAND p.zdroj = " + Format.ToSql(zdroj);
      if (uzId > 0)
        qInterni += "\r\nAND p.uz_id1 = " + Format.ToSql(uzId);
      // The warehouse filter from the context is applied only to internal orders.
      if (skladPolozka > 0)
        qInterni += "\r\nAND p.sklad = " + Format.ToSql(skladPolozka);

      // Re-picking lists both kinds, restricted to documents that already have a pick area. ORDER
      // BY 2 sorts by the ID column.
      if (dovychystani)
        sql = qZakaznicka + "\r\nAND EXISTS " + vychystaciPlocha + "\r\nUNION\r\n" + qInterni + "\r\nAND EXISTS " +
              vychystaciPlocha +
              "\r\nORDER BY 2";
      else
        switch (podkladClassNumber)
        {
          // A normal pick lists only documents that have no pick area yet, for the single class
          // given by the parameter.
          case TridaObjednavka:
            sql = qZakaznicka + "\r\nAND NOT EXISTS " + vychystaciPlocha + "\r\nORDER BY 2";
            break;
          case TridaZakazka:
            sql = qInterni + "\r\nAND NOT EXISTS " + vychystaciPlocha + "\r\nORDER BY 2";
            break;
          // For any other class no query text is assigned; only the error message is raised.
          default:
            Message.Error("Nepodporovaná podkladová třída: %0", podkladClassNumber.ToString());
            break;
        }

      return sql;
    }

    /// <summary>
    /// Allows several source documents unless "pouze_jeden_doklad" is "A" or re-picking is on. The
    /// context goods, warehouse and customer narrow the list, and the method returns true so the
    /// selection is offered.
    /// </summary>
    protected override bool VybiratPodklad(
      ref string reference, ref bool multiPanel, ref string sqlCode)
    {
      bool pouzeJedenDoklad = GetParametr("pouze_jeden_doklad", "N") == "A";
      if (_dovychystani)
        pouzeJedenDoklad = true;

      multiPanel = !pouzeJedenDoklad;
      sqlCode = SelectPodklad(Uzivatel, CisloFunkceWms, _dovychystani, PodkladClassNumber, _kontextZdroj, _kontextSkladPolozka, _kontextUzId);
      return true;
    }

    /// <summary>
    /// Reloads the picked list before the close dialog is built, because the storno and finish
    /// options below decide by its row count.
    /// </summary>
    protected override CloseDialog CloseDialogForm()
    {
      TabVychystano.Browse.LoadData(); // Musi byt - kriterium pro zruseni/ukonceni
      return base.CloseDialogForm();
    }

    protected override bool ShowStornoOnClosing()
    {
      // Stornovat lze, pouze pokud nebylo nic vychystano
      return (TabVychystano.Browse.DataStore.RowCount() == 0);
    }

    protected override bool ShowUkoncitOnClosing()
    {
      // Ukoncit lze, pouze pokud nejake .vychystano
      return (TabVychystano.Browse.DataStore.RowCount() > 0);
    }

    /// <summary>
    /// Lists the order headers linked to this WMS document that still have unfinished lines. If any
    /// exist, a yes/no question with flow key "RealizeCheck" is returned; otherwise the form goes
    /// straight to RealizeCheckReturn.
    /// </summary>
    protected override SwiftForm RealizeCheck()
    {
      SwiftForm sf = null;
      string sql = _SelectProKontroluvychystani(false);
      Datastore k = SqlSelect.RetrieveDatastore(sql);
      if (k.RowCount() > 0)
      {
        string m = "";
        // Only customer orders (TridaObjednavka) are listed by name; for other classes a general
        // sentence is shown.
        if (PodkladClassNumber == TridaObjednavka)
        {
          StringArray sa = new StringArray(
            (from x in k.AsEnumerable()
             select Datastore.GetItemString(x, "nazev_subjektu")).ToArray());

          m = "Následující objednávky nebyly plně vychystány:\r\n " +
              sa.ToString("\r\n");
        }
        else
          m = "Některé objednávky nebyly plně vychystány.";

        sf = new QuestionForm(Sklad, Uzivatel, m + "\r\nChcete funkci opravdu ukončit?",
          "RealizeCheck", false);
      }

      if (sf == null)
        sf = RealizeCheckReturn();

      return sf;
    }

    /// <summary>
    /// Handles the answers to the close question and to the pick-area dialog. closed starts as
    /// true, and only the "no"/"cancel" answers or a cancelled pick-area dialog keep the form open.
    /// </summary>
    protected override void CloseDialog_ComeBackEvent(string flowKey, ref bool closed,
      Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
    {
      closed = true;

      switch (flowKey)
      {
        case "RealizeCheck":
          // Any other answer leaves closed true and newForm unchanged.
          switch (inputParams["answer"] as string)
          {
            case "yes":
            case "ok":
              // Unless re-picking, this looks for customer orders that have reserved lines and
              // kompletni_vybaveni = 'A'. Those orders must be moved to a pick area, so the user
              // is warned and the pick-area dialog opens with areas marked pouze_zakazky excluded.
              if (!_dovychystani)
              {
                string sql = _SelectProKontroluvychystani(true);
                Datastore k = SqlSelect.RetrieveDatastore(sql);
                if (k.RowCount() > 0
                  && PodkladClassNumber == TridaObjednavka)
                {
                  StringArray sa = new StringArray(
                    (from x in k.AsEnumerable()
                     select Datastore.GetItemString(x, "nazev_subjektu")).ToArray());
                  Message.Warning("Následující objednávky vyžadují kompletní vybavení:\r\n " +
                                  sa.ToString("\r\n") +
                                  "\r\nVyberte vychystávací plochu a přesuňte na ni tyto objednávky k dovychystání.");
                  newForm = _SelectVychystavaciPlochu(false);
                }
              }

              // Without a pick-area dialog, the form finishes the close at once.
              if (newForm == null)
                newForm = RealizeCheckReturn();
              break;
            case "no":
            case "cancel":
              closed = false;
              break;
          }
          break;
        // Answer from the pick-area dialog opened above. The chosen value becomes Kolo before the
        // close is finished.
        case "SelectVychystavaciPlochu":
          if (inputParams.GetBoolean("canceled", false))
          {
            closed = false;
          }
          else
          {
            Kolo = inputParams.GetInt32("value", 0);
            newForm = RealizeCheckReturn();
          }
          break;
        default:
          base.CloseDialog_ComeBackEvent(flowKey, ref closed, dic, inputParams, ref newForm);
          break;
      }
    }

    /// <summary>
    /// Dispatches screen events. Input edits and scans only record a reference in one of three
    /// local variables, and one lookup runs after the switch, with position first, then goods, then
    /// customer id. A lookup that cannot be resolved directly returns a select dialog as newForm,
    /// and the screen is refreshed only when no dialog is pending.
    /// </summary>
    protected override void ZpracujUdalostBody(
      ref bool closed,
      SwiftEvent udalost,
      string objectId,
      Dictionary<string, Control> dic,
      Datastore inputParams,
      ref SwiftKeyValueList outputParams,
      ref SwiftForm newForm)
    {
      bool streaming = false;

      // The sound is reset for every event; the select helpers set "Warning" on the dialogs they
      // return.
      Audio = "";

      // viz PripravPodklad
      string kontextRefer = null;
      // Null means the field was not touched. An empty string still triggers a lookup, which then
      // always shows the dialog.
      string kontextReferUzId = null;
      string kontextReferPozice = null;

      switch (udalost)
      {
        case SwiftEvent.row_edited:
        case SwiftEvent.row_selected:
          // clickId is the first column of the grouped remaining row, the smallest sk_polozka
          // object number in the group. That single line supplies the goods, customer id and
          // warehouse of the whole group.
          if (objectId == "browse_zbyva")
          {
            WmsBrowse browse_zbyva = (WmsBrowse)dic[objectId];
            string clickId = browse_zbyva.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.objectNumber, ref streaming);
            if (!string.IsNullOrEmpty(clickId))
            {
              int cisloSkladPolozky = Services.ConvertToInt(clickId, 0);
              string sql = "select zdroj, uz_id1, sklad from lcs.sk_polozka where cislo_objektu = " + Format.ToSql(cisloSkladPolozky);
              Datastore infoPolozka = SqlSelect.RetrieveDatastore(sql);
              if (infoPolozka.RowCount() != 1)
                Message.Error("Nepodařilo se dohledat položku zákaznické objednávky.");

              // Editing a row loads the group for picking. The other row event opens the
              // replacement-goods dialog for the row's goods.
              if (udalost == SwiftEvent.row_edited)
              {
                _zdroj = infoPolozka.GetItemInt32(0, "zdroj");
                _uzId = infoPolozka.GetItemInt32(0, "uz_id1", 0);
                if (Podklad > 0
                  && SqlSelect.GetClassNumber(Podklad) == TridaZakazka)
                  _skladPolozka = infoPolozka.GetItemInt32(0, "sklad", 0);
                _NactiPodklad();
              }
              else
              {
                // Nahrazeni zbozi
                int puvodniZbozi = infoPolozka.GetItemInt32(0, "zdroj");
                newForm = _SelectNahradniZbozi(puvodniZbozi);
              }
            }
          }
          else
            base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
          break;

        case SwiftEvent.button_clicked:
          switch (objectId)
          {
            // Writes one pick line, then keeps the form open and moves focus to the next missing
            // step.
            case "BUT_vychystat":
              _ZalozPolozku();
              ReLoadSelectedPage();
              _SetFocus();
              closed = false;
              break;
            default:
              base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams,
                ref newForm);
              break;
          }
          break;

        case SwiftEvent.input_changed:
          switch (objectId)
          {
            case "input_zbozi":
              kontextRefer = _inputZbozi.Text;
              break;
            case "input_uz_id":
              kontextReferUzId = _inputUzId.Text;
              break;
            // An empty position input falls back to the suggested placeholder, so the user can
            // accept the single matching position by just confirming.
            case "input_pozice":
              if (string.IsNullOrEmpty(_inputPozice.Text))
                kontextReferPozice = _inputPozice.Placeholder;
              else
                kontextReferPozice = _inputPozice.Text;
              break;
            // An empty quantity input uses the placeholder, which _NactiPozici sets to
            // min(position stock, required). The text is cleared before checks, so a rejected
            // value leaves the input empty and the previous _pocet unchanged.
            case "input_pocet":
              string scheduledPocet = _inputPocet.Text;
              if (string.IsNullOrEmpty(scheduledPocet))
                scheduledPocet = _inputPocet.Placeholder;
              if (!string.IsNullOrEmpty(scheduledPocet))
              {
                _inputPocet.Text = "";
                decimal newPocet = Services.ConvertToDecimal(scheduledPocet, 0);
                if (newPocet <= 0)
                  Message.Warning("Zadaný počet musí být kladný.");
                else if (newPocet > _pocetPozice)
                  Message.Warning("Zadaný počet je větší než množství na pozici (%0).",
                    _pocetPozice.ToString("0.######"));
                else if (newPocet > _pocetZbozi)
                  Message.Warning("Zadaný počet je větší než požadované množství (%0).",
                    _pocetZbozi.ToString("0.######"));
                else
                {
                  // A partial pick is displayed as "accepted / required". Example: required 8 and
                  // entered 5 show "5 / 8", and 8 shows just "8".
                  _pocet = newPocet;
                  if (_pocet < _pocetZbozi)
                    _inputPocet.Text = _pocet.ToString("0.######") + " / " + _pocetZbozi.ToString("0.######");
                  else
                    _inputPocet.Text = _pocet.ToString("0.######");
                  // Rebuilds the orders tab so its counts refer to the current goods, then selects
                  // it so ReLoadSelectedPage colours it for the new quantity.
                  _NactiObjednavky();
                  if (TabControl.Controls.Contains(TabObjednavky))
                    TabControl.SelectedIndex = TabControl.Controls.IndexOf(TabObjednavky);
                }
              }
              break;
          }
          break;

        // The scanned code is routed by focus. The position and customer inputs take their code
        // part, and anything else is treated as goods.
        case SwiftEvent.code_scanned:
          if (FocusedObject == _inputPozice)
          {
            string code_value = inputParams.GetItemString(0, "code_value", "");
            string code_type = inputParams.GetItemString(0, "code_type", "");
            kontextReferPozice = ParsovaniCarovehoKoduCwl.GetCodePart(code_type, code_value,
              SwiftDimension.objectSklad, Sklad, Swift.Caller.Cowley);
            _inputPozice.Text = kontextReferPozice;
          }
          else if (FocusedObject == _inputUzId)
          {
            string code_value = inputParams.GetItemString(0, "code_value", "");
            string code_type = inputParams.GetItemString(0, "code_type", "");
            kontextReferUzId = ParsovaniCarovehoKoduCwl.GetCodePart(code_type, code_value,
              SwiftDimension.subject, Sklad, Swift.Caller.Cowley);
            _inputUzId.Text = kontextReferUzId;
          }
          else
          {
            string code_value = inputParams.GetItemString(0, "code_value", "");
            string code_type = inputParams.GetItemString(0, "code_type", "");
            kontextRefer = ParsovaniCarovehoKoduCwl.GetCodePart(code_type, code_value,
              SwiftDimension.objectNumber, Sklad, Swift.Caller.Cowley);
            _inputZbozi.Text = kontextRefer;
          }
          break;

        default:
          base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams,
            ref newForm);
          break;
      }


      // Vyhledat pozici a zbozi pokud je to treba.
      if (kontextReferPozice != null)
      {
        // A positive result means the reference matched without a dialog; otherwise the returned
        // dialog is shown and answers under "SelectPozice".
        _zdrojovaPozice = _SelectPozice(kontextReferPozice, out SelectForm pozice);

        if (_zdrojovaPozice > 0)
        {
          _NactiPozici();
        }
        else
        {
          newForm = pozice;
        }
      }
      else if (kontextRefer != null)
      {
        // The goods query only contains the loaded item's goods, so this step confirms the goods.
        // A mismatch sets _zdroj to 0 until the dialog returns a value.
        _zdroj = _SelectZbozi(kontextRefer, out SelectForm zbozi);

        if (_zdroj > 0)
        {
          _inputZbozi.Text = SqlSelect.GetReference(_zdroj);

          // The quantity is enabled at once only when the item group has no customer id; otherwise
          // it waits for the customer confirmation.
          _inputUzId.Enabled = true;
          if (_uzId == 0)
            _inputPocet.Enabled = true;
        }
        else
          newForm = zbozi;
      }
      else if (kontextReferUzId != null)
      {
        // The dialog offers only the item group's customer id and the owner's own company.
        _uzId = _SelectUzId(kontextReferUzId, out SelectForm uz);

        if (_uzId > 0)
        {
          _inputUzId.Text = SqlSelect.GetName(_uzId);
          _inputPocet.Enabled = true;
        }
        else
          newForm = uz;
      }

      // Refresh and focus only when no dialog replaces the form, so the dialog is not disturbed.
      if (newForm == null)
      {
        ReLoadSelectedPage();
        _SetFocus();
      }
    }

    /// <summary>
    /// Receives select-dialog results by flow key. After every branch the current tab is refreshed
    /// and focus is recomputed.
    /// </summary>
    protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed,
      Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
    {
      switch (flowKey)
      {
        case "SelectVychystavaciPlochu":
          if (!inputParams.GetBoolean("canceled", false))
          {
            Kolo = inputParams.GetInt32("value", 0);
            // base.Start is called instead of Start, so the pick-area prompt is not shown again
            // once Kolo is set.
            newForm = base.Start();
          }
          else
            closed = true;
          break;

        case "SelectNahradniZbozi":
          if (!inputParams.GetBoolean("canceled", false))
          {
            int nahrada = inputParams.GetInt32("value", 0);
            if (nahrada > 0)
            {
              // The original goods were stored in FlowValues when the replacement dialog was
              // created, because the dialog returns only the chosen goods.
              int puvodniZbozi = Convert.ToInt32(FlowValues["puvodniZbozi"]);
              _ProvedNahradu(puvodniZbozi, nahrada);
            }
          }
          break;

        case "SelectPozice":
          // pro jistotu vse resetovat
          _inputPozice.Text = "";
          // A new position invalidates the goods, customer and quantity already entered, so all
          // later inputs are cleared and disabled. Placeholders are kept.
          _inputZbozi.Text = "";
          _inputZbozi.Enabled = false;
          _inputUzId.Text = "";
          _inputUzId.Enabled = false;
          _inputPocet.Text = "";
          _inputPocet.Enabled = false;
          if (!inputParams.GetBoolean("canceled", false))
          {
            _zdrojovaPozice = inputParams.GetInt32("value", 0);
            if (_zdrojovaPozice > 0)
            {
              _NactiPozici();
            }
          }
          break;

        case "SelectZbozi":
          // pro jistotu vse resetovat
          _inputZbozi.Text = "";
          _inputUzId.Text = "";
          _inputUzId.Enabled = false;
          _inputPocet.Text = "";
          _inputPocet.Enabled = false;
          if (!inputParams.GetBoolean("canceled", false))
          {
            int zbozi = inputParams.GetInt32("value", 0);
            if (zbozi > 0)
            {
              // Same enabling rule as the direct goods lookup: the customer input opens, and the
              // quantity waits while a customer id is required.
              _zdroj = zbozi;
              _inputZbozi.Text = SqlSelect.GetReference(zbozi);
              _inputUzId.Enabled = true;
              if (_uzId == 0)
                _inputPocet.Enabled = true;
            }
          }
          break;

        case "SelectUzId":
          // pro jistotu vse resetovat
          _inputUzId.Text = "";
          _inputPocet.Text = "";
          _inputPocet.Enabled = false;
          if (!inputParams.GetBoolean("canceled", false))
          {
            int uzId = inputParams.GetInt32("value", 0);
            if (uzId > 0)
            {
              _uzId = uzId;
              _inputUzId.Text = SqlSelect.GetName(uzId);
              _inputPocet.Enabled = true;
            }
          }
          break;

        default:
          base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
          break;
      }
      ReLoadSelectedPage();
      _SetFocus();
    }

    #region pomocne funkce

    /// <summary>
    /// Obnoveni prvku a parametru pro dalsiho uzivatele
    /// </summary>
    private void _ResetForm()
    {
      // Clears everything except the chosen item group (_zdroj, _uzId, _skladPolozka).
      // _NactiPodklad calls this first and then still needs the group to reload it.
      _zdrojovaPozice = 0;
      _pocetZbozi = 0;
      _pocetPozice = 0;
      _pocet = 0;

      _inputPozice.Text = "";
      _inputPozice.Placeholder = "";
      _inputPozice.Enabled = false;
      _inputZbozi.Text = "";
      _inputZbozi.Placeholder = "";
      _inputZbozi.Enabled = false;
      _zboziLabel.Text = "";

      _inputUzId.Text = "";
      _inputUzId.Placeholder = "";
      _inputUzId.Invisible = true;
      _inputUzId.Enabled = false;
      _inputPocet.Text = "";
      _inputPocet.Placeholder = "";
      _inputPocet.Enabled = false;

      _btnVychystat.Enabled = false;

      // Index 0 is TabZbyva. The positions tab belongs to one item group and is discarded.
      TabControl.SelectedIndex = 0; // Na prvni zbyvajici
      if (TabPozice != null)
      {
        if (TabControl.Controls.Contains(TabPozice))
          TabControl.Controls.Remove(TabPozice);
        TabPozice = null;
      }

      _NactiObjednavky();
    }

    /// <summary>
    /// Always removes the orders tab and, when there is no Podklad, adds a new one whose query
    /// reflects the current _zdroj. It is added last among the tabs.
    /// </summary>
    private void _NactiObjednavky()
    {
      if (TabControl.Controls.Contains(TabObjednavky))
        TabControl.Controls.Remove(TabObjednavky);

      if (Podklad > 0)
      {
        // Objednavky se zobrazuji pouze bez podkladu
        if (TabObjednavky != null)
          TabObjednavky = null;
      }
      else
      {
        TabObjednavky = new TabPage("TabObjednavky", "Objednávky", true);
        TabControl.AddChildControl(TabObjednavky);
        WmsBrowse browse_objednavky;
        browse_objednavky =
          new WmsBrowse("browse_objednavky", Sklad, _SelectProObjednavky(), FuserData());
        browse_objednavky.EnableSelecting = false;
        browse_objednavky.EnableSorting = false;
        TabObjednavky.AddBrowse(browse_objednavky);
        browse_objednavky.LoadData();
      }
    }

    /// <summary>
    /// Moves focus to the first missing step in the order remaining list, position, goods, customer
    /// id, quantity. The pick button is enabled only when every step is filled.
    /// </summary>
    private void _SetFocus()
    {
      if (Head == null)
        return;

      _btnVychystat.Enabled = false;
      if (_zdroj == 0)
        FocusedObject = TabZbyva;
      else if (string.IsNullOrEmpty(_inputPozice.Text) || _zdrojovaPozice == 0)
        FocusedObject = _inputPozice;
      else if (string.IsNullOrEmpty(_inputZbozi.Text))
        FocusedObject = _inputZbozi;
      else if (_uzId > 0 && string.IsNullOrEmpty(_inputUzId.Text))
        FocusedObject = _inputUzId;
      else if (string.IsNullOrEmpty(_inputPocet.Text) || _pocet <= 0)
        FocusedObject = _inputPocet;
      else
      {
        _btnVychystat.Enabled = true;
        FocusedObject = _btnVychystat;
      }
    }

    /// <summary>
    /// Nastavi parametry vychystani na aktualni polozku podkladu ze zbyvajici cesty.
    /// </summary>
    private void _NactiPodklad()
    {
      // Loads the chosen item group: its required quantity, placeholders, the positions tab and a
      // suggested position. With _zdroj at 0 the form only stays reset.
      _ResetForm();
      if (_zdroj > 0)
      {
        // Dohledat detail polozky na zbyvajici strance
        int row = TabZbyva.Browse.DataStore.FindRow("_zdroj =" + Format.ToDataExpression(_zdroj) +
                                                    " and isnull(_uz_id1,0) =" +
                                                    Format.ToDataExpression(_uzId));
        if (row < 0)
          Message.Error("Chyba při hledání položky datastoru.");

        _inputPozice.Enabled = true; // vypina se pri _ResetForm
        // "_pocet" is the sum of pocet minus pocet_real over the group's open lines, used as the
        // upper limit for one pick.
        _pocetZbozi = TabZbyva.Browse.DataStore.GetItemDecimal(row, "_pocet", 0);
        _inputZbozi.Placeholder = SqlSelect.GetReference(_zdroj);
        _inputPocet.Placeholder = _pocetZbozi.ToString("0.######");
        _zboziLabel.Text = SqlSelect.GetName(_zdroj);

        if (_uzId > 0)
        {
          SqlSelect.GetRefName(_uzId, out string uzRef, out string uzName);
          _inputUzId.Placeholder = uzRef + ": " + uzName;
        }

        // Nabidnout mozne umisteni a najit existujici polozky rozpadu
        TabPozice = new TabPage("TabPozice", "Pozice", true);
        TabControl.AddChildControl(TabPozice);
        WmsBrowse browse_pozice;
        // Passing 0 lists every position with available stock for the goods, restricted by the
        // warehouse and customer filters.
        browse_pozice = new WmsBrowse("browse_pozice", Sklad, _SelectProPozice(0), FuserData());
        browse_pozice.EnableSelecting = false;
        browse_pozice.EnableSorting = true;
        TabPozice.AddBrowse(browse_pozice);
        browse_pozice.LoadData();
        if (browse_pozice.DataStore.RowCount() == 0)
          Message.Warning("Nepodařilo se dohledat vhodnou pozici pro vychystání.");
        // Only a single candidate is suggested; the first column of the positions query is the
        // position id.
        if (browse_pozice.DataStore.RowCount() == 1)
        {
          int cislo_umisteni = browse_pozice.DataStore.GetItemInt32(0, 0);
          _inputPozice.Placeholder = SqlSelect.GetReference(cislo_umisteni);
        }

        _NactiObjednavky();

        // The orders tab is added after the positions tab, so the last tab is the orders tab when
        // there is no Podklad and the positions tab otherwise.
        TabControl.SelectedIndex = TabControl.Controls.Count - 1;
      }
    }

    /// <summary>
    /// Zkontroluje a nastavi pozici pro vychystavani.
    /// </summary>
    private void _NactiPozici()
    {
      // Reloads the stock row for this one position and fills the quantity placeholder with the
      // lower of available and required. Example: 12 available and 8 required suggest 8.
      if (_zdrojovaPozice > 0)
      {
        _inputPozice.Text = SqlSelect.GetReference(_zdrojovaPozice);
        _inputZbozi.Enabled = true;
        Datastore ds = GetDataCwl.GetDatastore(Swift.Caller.Cowley, _SelectProPozice(_zdrojovaPozice), FuserData(),
          null, null, out KeyValueList parametry);
        // The query yields one row per stock record, not per position, so anything other than
        // exactly one row, including no stock left, is reported as an error.
        if (ds.RowCount() == 1)
        {
          _pocetPozice = ds.GetItemDecimal(0, "_pocet_disp", 0);
          _inputPocet.Placeholder = (_pocetPozice < _pocetZbozi ? _pocetPozice : _pocetZbozi).ToString(
            "0.######");
        }
        else
          Message.Error("Chyba při načtení zdrojové pozice.");
      }
    }

    /// <summary>
    /// Zalozeni polozky pohybu na WMS doklad.
    /// </summary>
    private void _ZalozPolozku()
    {
      // Checks the entered values again, because the button can be pressed with state that was set
      // by earlier events.
      if (_zdroj == 0)
        Message.Error("Zboží musí být zadáno");
      if (_zdrojovaPozice == 0)
        Message.Error("Zdrojová pozice musí být zadána.");
      if (_pocet <= 0)
        Message.Error("Počet musí být kladný.");
      if (_pocet > _pocetZbozi)
        Message.Error("Je možné vychystat nejvýše %0 jednotek zboží.", _pocetZbozi.ToString("0.######"));
      if (_pocet > _pocetPozice)
        Message.Error("Zadaný počet je větší než množství na pozici (%0).", _pocetPozice.ToString("0.######"));
      if (_pocet > _pocetZbozi)
        Message.Warning("Zadaný počet je větší než požadované množství (%0).",
          _pocetZbozi.ToString("0.######"));

      // Cilova pozice z vychystavaci plochy - expedicni pozice daneho skladu
      int sklad = SqlSelect.GetAttributeInt32(414, _zdrojovaPozice, "sklad", AttributeTypes.NoData);
      string sql = "select m.cislo_subjektu \r\n"
                  + "from lcs.misto m\r\n"
                  + "join lcs.uda_misto uda_m on uda_m.cislo_subjektu = m.cislo_subjektu\r\n"
                  + "where uda_m.wms_typ = 'E'\r\n"
                  + "and m.sklad = " + Format.ToSql(sklad);

      // GetInt32Array returns the row count; exactly one position of type 'E' must exist in that
      // warehouse.
      if (SqlSelect.GetInt32Array(sql, out Int32Array misto) != 1)
        Message.ErrorWithContext(151, 0, sklad, "Pro sklad '%0' se nedohledala právě jedna expediční pozice.", SqlSelect.GetReference(sklad));

      int cilovaPozice = misto[0];

      // Vytvoreni polozky dokladu
      using (WmsPolozkaInst wmsPolozka = (WmsPolozkaInst)NrsInstance.GetInstance(22265, 22164))
      {
        // Starts from an empty record, then sets the source and target positions, the goods, the
        // customer id and the accepted quantity in state "R", and saves it.
        wmsPolozka.Reset();
        // Vytvorit radek dokladu
        wmsPolozka.DataContainer.SetRelation(wmsPolozka.Master, 0, "wms_doklad", WmsDoklad);
        wmsPolozka.DataContainer.SetRelation(wmsPolozka.Master, 0, "sklad", sklad);
        wmsPolozka.DataContainer.SetRelation(wmsPolozka.Master, 0, "zdroj", _zdroj);
        wmsPolozka.DataContainer.SetRelation(wmsPolozka.Master, 0, "umisteni_1", _zdrojovaPozice);
        wmsPolozka.DataContainer.SetRelation(wmsPolozka.Master, 0, "umisteni_2", cilovaPozice);
        wmsPolozka.DataContainer.SetRelation(wmsPolozka.Master, 0, "uz_id1", _uzId);
        wmsPolozka.DataContainer.SetItem(wmsPolozka.Master, 0, "pocet", _pocet);
        wmsPolozka.DataContainer.SetItem(wmsPolozka.Master, 0, "stav", "R");
        // Ulozit
        wmsPolozka.Update();

        // @5728/5397 - Pravdivy stav vychystavani
        sql = "update lcs.uda_sk_hlavicka\r\n"
              +"set stav_vychystani = '200'\r\n"
              +"from lcs.uda_sk_hlavicka uda\r\n"
              +"join lcs.vztahysubjektu vs on vs.cislo_vztahu=23008 and vs.cislo_vztaz_subjektu = uda.cislo_subjektu\r\n"
              +"where vs.cislo_subjektu = " + Format.ToSql(WmsDoklad) + " and uda.stav_vychystani = '100'";
        // Moves linked order headers and the source internal order from picking state '100' to
        // '200'. Rows in another state are untouched, so a later pick changes nothing further.
        SqlSelect.ExecuteNonQuery(sql);

        // @5728/5397 - Pravdivy stav vychystavani - Zakazka
        sql = "update lcs.uda_zakazka\r\n"
              + "set stav_vychystani = '200'\r\n"
              + "from lcs.uda_zakazka uda\r\n"
              + "join lcs.wms_doklad_22 wd on wd.podklad = uda.cislo_subjektu\r\n"
              + "where wd.cislo_nonsubjektu = " + Format.ToSql(WmsDoklad) + " and uda.stav_vychystani = '100'";
        SqlSelect.ExecuteNonQuery(sql);

        // @8158/8212 - Vnitroskladovy presun vychystane polozky
        StavSkRozpadSrv.Rozpad rozpad = wmsPolozka.GetRozpad1FromPolozka();
        // Generates an internal transfer for the saved line from its stock breakdown to the
        // expedition position, and links the resulting records to the WMS document. The open order
        // lines are then reserved for the same quantity.
        Int32Array ret = WmsPolozkaInst.GenerujVnitroskladovyPrevod(sklad, _zdroj, wmsPolozka.RecordNumber, WmsDoklad, _pocet, rozpad, cilovaPozice, false, false);
        SqlSelect.AddDynamicRelations(WmsDoklad, ret, 22730, RelationSide.Left);

        // @7380 - Rezervace objednavek
        _RezervaceObjednavek(wmsPolozka);
      }

      // After a partial pick the same item group is reloaded with fresh remaining counts. A full
      // pick clears the group, so focus returns to the remaining list.
      if (_pocet < _pocetZbozi)
      {
        TabZbyva.Browse.LoadData();
        _NactiPodklad();
      }
      else
      {
        _zdroj = 0;
        _uzId = 0;
        _skladPolozka = 0;
        _ResetForm();
      }
    }

    /// <summary>
    /// Seznam nevykrytych polozek
    /// </summary>
    /// <param name="zdroj"> Puvodni zbozi </param>
    /// <returns></returns>
    private Datastore NevykrytePolozky(int zdroj, int sklad)
    {
      // @7380 - Rezervace objednavek
      // Najit objednavky pro stejne zbozi (nahradou)
      // Ktere jsou nedostatecne vykryte
      string sql =
        "SELECT p.cislo_subjektu, p.cislo_objektu, h.reference_subjektu, " +
        "abs(" + Format.ToSql(sklad) + " - p.sklad) sklad_poradi, " +
        "p.cislo_radky\r\n" +
        "FROM lcs.sk_polozka p\r\n" +
        "JOIN lcs.sk_hlavicka h ON p.cislo_subjektu = h.cislo_subjektu\r\n" +
        "JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 23008" +
        " and vs.cislo_vztaz_subjektu = p.cislo_subjektu and vs.cislo_subjektu = " + Format.ToSql(WmsDoklad) + "\r\n" +
        "WHERE p.stav = '1' \r\n" +
        "AND p.splneno = 'N' \r\n" +
        "AND (p.pocet - p.pocet_real) > 0\r\n" +
        "AND p.sklad in (select cislo_subjektu from lcs.nf_wms_dostupne_sklady_22(" + Format.ToSql(Uzivatel) + "))\r\n" +
        "AND p.zdroj = " + Format.ToSql(zdroj) + "\r\n" +
        "ORDER BY 3, 4, 5\r\n";
      // Open, not fully covered lines of the given goods on orders linked to this WMS document.
      // sklad_poradi is the absolute difference of warehouse numbers, and the rows are sorted by
      // order reference, then that difference, then line number. An empty result is reported as an
      // error.
      Datastore d = SqlSelect.RetrieveDatastore(sql);
      if (d.RowCount() == 0)
        Message.Error("Nepodařilo se dohledat nevykryté položky objednávek.");

      return d;
    }

    /// <summary>
    /// Nahradit zbozi na nevykrytych objednavkach.
    /// </summary>
    /// <param name="puvodniZbozi"> Puvodni zbozi </param>
    /// <param name="nahrada"> Nove zbozi </param>
    private void _ProvedNahradu(int puvodniZbozi, int nahrada)
    {
      // Moves the uncovered part of every open line with the original goods to the replacement
      // goods, one order line at a time, saving after each.
      Datastore nevykryto = NevykrytePolozky(puvodniZbozi, Sklad);

      using (WhdInst whd = (WhdInst)NrsInstance.GetInstance(TridaObjednavka)) // @7380 - Rezervace objednavek
      {
        for (int row = 0; row < nevykryto.RowCount(); row++)
        {
          // The order is retrieved again for every row, so several lines of one order are changed
          // and saved one after another.
          whd.Retrieve(nevykryto.GetItemInt32(row, "cislo_subjektu"));

          // Prvni polozka objednavky, kde je polozka nevykryta s puvodnim zbozim
          // Ma za nasledek, ze se jsou objednavky nahrazuji od nejvyssich do nejnizsich.
          // Pokud to bude vadit, mel by uzivatel vychystavat objed. pro jedno zbozi
          // v jedne vychyst. plose. Nebo pouzit kompletni nahradu?
          int cisloObjektu = nevykryto.GetItemInt32(row, "cislo_objektu");
          int polozkaRadek = whd.Entries.FindRow(
            "cislo_objektu=" + Format.ToDataExpression(cisloObjektu));
          if (polozkaRadek < 0)
            Message.Error("Nepodařilo se dohledat položku objednávky.");

          decimal pocet = whd.Entries.GetItemDecimal(polozkaRadek, "pocet", 0);
          decimal pocet_real =
            whd.Entries.GetItemDecimal(polozkaRadek, "pocet_real", 0);
          decimal pocet_nepokryto = pocet - pocet_real;
          if (whd.Entries.GetItemString(polozkaRadek, "splneno", "") != "N"
            || pocet_nepokryto <= 0)
            Message.Error("Položka objednávky je již splněna.");

          // 1. Upravit pocet u puvodni polozky
          int nepokrytoRadek = Srv.Globals.DuplicateEntry(whd, polozkaRadek);
          // The original keeps pocet minus uncovered, that is the realized quantity, and the
          // duplicate takes the uncovered rest with the new goods. Example: pocet 10 and
          // pocet_real 4 give 4 on the original and 6 on the new line.
          whd.ChangeQuantityWithoutChangingUnitPrice(polozkaRadek, pocet - pocet_nepokryto);

          // 2. Pridat novou polozku na cistou podle puvodni
          whd.Entries.DataContainer.SetRelation(whd.Entries, nepokrytoRadek,
            "zdroj", nahrada);
          whd.ChangeQuantityWithoutChangingUnitPrice(nepokrytoRadek, pocet_nepokryto);

          // Pokud je duplikovana polozka nulova, smazat ji (se dvema pocty je fuk).
          if (whd.Entries.GetItemDecimal(polozkaRadek, "pocet") == 0)
            whd.DeleteEntry(polozkaRadek);

          // An original with nothing realized drops to 0 and was deleted above, so the order then
          // holds only the replacement line.
          whd.Update();
        }
      }
    }

    /// <summary>
    /// Provest rezervaci objednavek dle zadaneho mnozstvi.
    /// </summary>
    /// <param name="wmsPolozkaInst"> Instance WMS polozky. </param>
    private void _RezervaceObjednavek(WmsPolozkaInst wmsPolozkaInst)
    {
      // Spreads the quantity of the new WMS line over the uncovered order lines in sort order.
      // Each line gets a split-off reserved line at the target position, related to the WMS line.
      wmsPolozkaInst.SetKontextInfo();
      int sklad = wmsPolozkaInst.KontextInfo.Sklad;
      int zdroj = wmsPolozkaInst.KontextInfo.Zdroj;
      // Najit a vykryt nevykryte polozky
      Datastore nevykryto = NevykrytePolozky(zdroj, sklad);

      // podilPocet is the quantity still to be placed, and umisteni_2 is the expedition position
      // chosen in _ZalozPolozku.
      decimal podilPocet = wmsPolozkaInst.Master.GetItemDecimal(0, "pocet", 0);
      int umisteni = wmsPolozkaInst.Master.GetItemInt32(0, "umisteni_2");

      using (WhdInst whd = (WhdInst)NrsInstance.GetInstance(TridaObjednavka))
      {
        for (int row = 0; row < nevykryto.RowCount(); row++)
        {
          whd.Retrieve(nevykryto.GetItemInt32(row, "cislo_subjektu"));

          // Prvni polozka objednavky, kde je polozka nevykryta s puvodnim zbozim
          int cisloObjektu = nevykryto.GetItemInt32(row, "cislo_objektu");
          int polozkaRadek = whd.Entries.FindRow(
            "cislo_objektu=" + Format.ToDataExpression(cisloObjektu));
          if (polozkaRadek < 0)
            Message.Error("Nepodařilo se dohledat položku objednávky.");

          int skladPoloz = whd.Entries.GetItemInt32(polozkaRadek, "sklad");

          decimal pocetPoloz =
            whd.Entries.GetItemDecimal(polozkaRadek, "pocet", 0);
          decimal pocetReal =
            whd.Entries.GetItemDecimal(polozkaRadek, "pocet_real", 0);
          decimal pocetNepokryto = pocetPoloz - pocetReal;
          if (whd.Entries.GetItemString(polozkaRadek, "splneno", "") != "N"
            || pocetNepokryto <= 0)
            Message.Error("Položka objednávky je již splněna.");

          // Each line takes min(rest, uncovered). Example: 7 over lines with 4 and 6 uncovered
          // places 4 (3 left), then 3 (0 left) and stops.
          decimal pocetRadku = podilPocet;
          if (podilPocet > pocetNepokryto)
          {
            pocetRadku = pocetNepokryto;
            podilPocet = podilPocet - pocetNepokryto;
          }
          else
            podilPocet = 0;

          // 1. Upravit pocet u puvodni polozky
          int rezervacniRadek = Srv.Globals.DuplicateEntry(whd, polozkaRadek);
          // The original line is reduced by the reserved part; the duplicate carries that part,
          // the pick warehouse when it differs, the target position and pocet_rezervace.
          whd.ChangeQuantityWithoutChangingUnitPrice(polozkaRadek, pocetPoloz - pocetRadku);

          if (sklad != skladPoloz)
            whd.Entries.DataContainer.SetRelation(whd.Entries, rezervacniRadek,
              "sklad", sklad);

          whd.Entries.DataContainer.SetRelation(whd.Entries, rezervacniRadek,
            "umisteni", umisteni);

          whd.ChangeQuantityWithoutChangingUnitPrice(rezervacniRadek, pocetRadku);

          whd.Entries.DataContainer.SetItem(whd.Entries, rezervacniRadek,
            "pocet_rezervace", pocetRadku);

          // Relation 24575 links the reserved order line to the WMS line record.
          whd.EntriesRelations.AddRelation(24575,
            wmsPolozkaInst.RecordNumber, rezervacniRadek);

          // Pokud je duplikovana polozka nulova, smazat ji (se dvema pocty je fuk).
          if (whd.Entries.GetItemDecimal(polozkaRadek, "pocet") == 0)
            whd.DeleteEntry(polozkaRadek);

          whd.Update();

          if (podilPocet == 0)
          {
            break;
          }
        }
      }

      // Quantity left after all uncovered lines means the pick exceeded what the linked orders
      // still need.
      if (podilPocet > 0)
        Message.Error("Zadané množství se nepodařilo rozdělit mezi položky objednávek.");
    }

    /// <summary>
    /// One row per goods and customer id over the open lines of orders linked to the WMS document.
    /// min() picks representative columns, and the hidden "_" columns feed FindRow and _pocetZbozi.
    /// </summary>
    private string _SelectProZbyva()
    {
      string sql =
        "SELECT min(p.cislo_objektu) cislo_objektu, \r\n" +
        "min(kks.reference_subjektu) AS 'Zboží',\r\n" +
        "sum(p.pocet - p.pocet_real) AS 'Počet',\r\n" +
        // @8384 - K dispozici
        "(select sum(rr.pocet_disp) a from lcs.stav_sk_rozpad rr join lcs.uda_misto um on um.cislo_subjektu = rr.umisteni\r\n" +
        "where rr.zdroj = p.zdroj and coalesce(rr.uz_id1, p.uz_id1, 0) = coalesce(p.uz_id1, rr.uz_id1, 0)\r\n" +
        "and um.wms_typ = 'V'\r\n" +
        "and rr.sklad in (select cislo_subjektu from lcs.nf_wms_dostupne_sklady_22(:userid))\r\n" +
        ") as 'K disp.',\r\n" +
        "min(kks.nazev_subjektu) AS 'Název zboží', \r\n" +
        "min(zak.nazev_subjektu) AS 'Zák.',\r\n" +
        "min(p.zdroj) AS '_zdroj',\r\n" +
        "min(p.uz_id1) AS '_uz_id1',\r\n" +
        "sum(p.pocet - p.pocet_real) AS '_pocet'\r\n" +
        "FROM lcs.sk_polozka p\r\n" +
        "JOIN lcs.sk_hlavicka h ON p.cislo_subjektu = h.cislo_subjektu\r\n" +
        "JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 23008" +
        " and vs.cislo_vztaz_subjektu = p.cislo_subjektu and vs.cislo_subjektu = :wms_doklad" +
        "\r\n" +
        "JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = p.zdroj\r\n" +
        "LEFT OUTER JOIN lcs.subjekty zak ON zak.cislo_subjektu = p.uz_id1\r\n" +
        "WHERE p.stav = '1' AND p.splneno = 'N'\r\n" +
        "AND p.sklad in (select cislo_subjektu from lcs.nf_wms_dostupne_sklady_22(:userid))\t\r\n" +
        "GROUP BY p.zdroj, p.uz_id1\r\n" +
        "ORDER BY 2, 3 ";
      return sql;
    }

    /// <summary>
    /// Lists only the currently loaded goods, so a typed or scanned goods code is checked against
    /// the item being picked.
    /// </summary>
    private string _SelectProZbozi()
    {
      string sql =
        "SELECT kks.cislo_subjektu, \r\n" +
        "kks.reference_subjektu AS 'Zboží',\r\n" +
        "kks.nazev_subjektu AS 'Název zboží'\r\n" +
        "FROM lcs.kmenova_karta_skladu kks\r\n" +
        "WHERE kks.cislo_subjektu = " + Format.ToSql(_zdroj) + "\r\n" +
        "ORDER BY 2, 3 ";
      return sql;
    }

    /// <summary>
    /// Lines already written to this WMS document, newest first by poradi_1.
    /// </summary>
    private string _SelectProVychystano()
    {
      return "SELECT wp.cislo_nonsubjektu, \r\n"
             + "wp.poradi_1 AS 'Pořadí',\r\n"
             + "kks.reference_subjektu AS 'Zboží', \r\n"
             + "wp.pocet AS 'Počet',\r\n"
             + "m.reference_subjektu AS 'Odkud',\r\n"
             + "kks.nazev_subjektu AS 'Název zboží'\r\n"
             + "FROM lcs.wms_polozka_22 wp\r\n"
             + "JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = wp.zdroj\r\n"
             + "JOIN lcs.misto m ON m.cislo_subjektu = wp.umisteni_1\r\n"
             + "WHERE wp.wms_doklad = :wms_doklad\r\n"
             + "ORDER BY 2 DESC";
    }

    /// <summary>
    /// One row per order header linked to the WMS document. With goods chosen, the counts include
    /// only that goods and a white "_RGB" column is added for ReLoadSelectedPage; without goods,
    /// all remaining quantities are summed.
    /// </summary>
    private string _SelectProObjednavky()
    {
      string sql =
        "SELECT h.cislo_subjektu" +
        "\r\n,min(h.nazev_subjektu) AS 'Objednávka'\r\n";
      if (_zdroj > 0)
        sql +=
          ", sum(iif(p.zdroj = " + Format.ToSql(_zdroj) + ", p.pocet - p.pocet_real, 0)) AS 'Počet zbývá'" +
          "\r\n, sum(iif(p.zdroj = " + Format.ToSql(_zdroj) + ", p.pocet - p.pocet_real, 0)) AS '_pocet_zbyva'" +
          "\r\n, '#FFFFFF' AS '_RGB'\r\n";
      else
        sql +=
          ", sum(p.pocet - p.pocet_real) AS 'Počet zbývá'" +
          "\r\n, sum(p.pocet - p.pocet_real) AS '_pocet_zbyva'\r\n";
      sql +=
        "FROM lcs.sk_polozka p\r\n" +
        "JOIN lcs.sk_hlavicka h ON p.cislo_subjektu = h.cislo_subjektu\r\n" +
        "JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 23008" +
        " and vs.cislo_vztaz_subjektu = p.cislo_subjektu and vs.cislo_subjektu = :wms_doklad" +
        "\r\n" +
        "JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = p.zdroj\r\n" +
        "LEFT OUTER JOIN lcs.subjekty zak ON zak.cislo_subjektu = p.uz_id1\r\n" +
        "WHERE p.stav = '1'\r\n" +
        "AND p.sklad in (select cislo_subjektu from lcs.nf_wms_dostupne_sklady_22(:userid))\t\r\n" +
        "GROUP BY h.cislo_subjektu\r\n" +
        "ORDER BY 2";
      return sql;
    }

    /// <summary>
    /// Stock records with available quantity for the current goods at positions of type 'V'. The
    /// optional warehouse, customer and position filters narrow it, and 0 for pozice means all
    /// positions.
    /// </summary>
    private string _SelectProPozice(int pozice)
    {
      string sql =
        "SELECT m.cislo_subjektu, \r\n" +
        "m.reference_subjektu AS 'Místo', \r\n" +
        "r.pocet_disp AS 'Počet',\r\n" +
        "r.pocet_disp AS '_pocet_disp'\r\n" +
        "FROM lcs.stav_sk_rozpad r\r\n" +
        "JOIN lcs.misto m ON m.cislo_subjektu = r.umisteni\r\n" +
        "JOIN lcs.uda_misto um ON um.cislo_subjektu = r.umisteni\r\n" +
        "LEFT OUTER JOIN lcs.subjekty uz_id ON uz_id.cislo_subjektu = r.uz_id1\r\n" +
        "WHERE r.pocet_disp > 0 \r\n"
        + "AND r.zdroj = " + Format.ToSql(_zdroj) + "\r\n";

      if (_skladPolozka > 0)
        sql += "AND r.sklad = " + Format.ToSql(_skladPolozka) + "\r\n";

      if (_uzId > 0)
        sql += "AND r.uz_id1 = " + Format.ToSql(_uzId) + "\r\n";

      if (pozice > 0)
        sql += "AND r.umisteni = " + Format.ToSql(pozice) + "\r\n";

      sql +=
        "AND um.wms_typ = 'V'\r\n" +
        "AND r.sklad in (select cislo_subjektu from lcs.nf_wms_dostupne_sklady_22(:userid))\r\n" +
        "ORDER BY 2\r\n";
      return sql;
    }

    /// <summary>
    /// Order headers linked to the WMS document in reachable warehouses. With kompletniVybaveni the
    /// headers flagged 'A' that have reserved lines are returned; otherwise the headers with
    /// unfinished lines.
    /// </summary>
    private string _SelectProKontroluvychystani(bool kompletniVybaveni)
    {
      string sql =
        "SELECT DISTINCT h.cislo_subjektu, h.nazev_subjektu\r\n" +
        "FROM lcs.sk_polozka p\r\nJOIN lcs.sk_hlavicka h ON p.cislo_subjektu = h.cislo_subjektu\r\n" +
        "JOIN lcs.uda_sk_hlavicka uda_h ON uda_h.cislo_subjektu = h.cislo_subjektu\r\n" +
        "JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 23008" +
        " and vs.cislo_vztaz_subjektu = p.cislo_subjektu and vs.cislo_subjektu = " + Format.ToSql(WmsDoklad) +
        "\r\n" +
        "WHERE p.stav = '1' \r\n"
        + "AND p.sklad in (select cislo_subjektu from lcs.nf_wms_dostupne_sklady_22(" + Format.ToSql(Uzivatel) + "))\r\n";
      if (kompletniVybaveni)
        sql += "AND p.pocet_rezervace > 0 AND isnull(uda_h.kompletni_vybaveni, 'N') = 'A'\r\n";
      else
        sql += "AND p.splneno = 'N'\r\n";
      sql +=
        "ORDER BY 2";
      return sql;
    }

    /// <summary>
    /// Resolves a position reference against all candidate positions. An empty reference always
    /// shows the dialog, and a given reference that fails gives the dialog a warning sound.
    /// </summary>
    private int _SelectPozice(string kontextRefer, out SelectForm selectForm)
    {
      selectForm = null;

      SelectForm.Config conf = new SelectForm.Config();
      conf.Reference = kontextRefer;
      conf.AlwaysShowDialog = string.IsNullOrEmpty(kontextRefer);
      conf.RowFilter = true;
      conf.AllowBarCodeRead = true;
      conf.Dimension = SwiftDimension.objectLocation;
      conf.Buttons = SelectForm.ButtonsEnum.OkStorno;
      conf.UserData = FuserData();

      conf.Nadpis = "Výběr pozice";
      conf.Code = _SelectProPozice(0);

      selectForm = new SelectForm(Sklad, Uzivatel, "SelectPozice", conf);
      if (!string.IsNullOrEmpty(kontextRefer))
        selectForm.Audio = "Warning";
      return selectForm.Value(out string reference);
    }

    /// <summary>
    /// Same lookup pattern as _SelectPozice, but the candidates are only the loaded goods.
    /// </summary>
    private int _SelectZbozi(string kontextRefer, out SelectForm selectForm)
    {
      selectForm = null;

      SelectForm.Config conf = new SelectForm.Config();
      conf.Reference = kontextRefer;
      conf.AlwaysShowDialog = string.IsNullOrEmpty(kontextRefer);
      conf.RowFilter = true;
      conf.AllowBarCodeRead = true;
      conf.Dimension = SwiftDimension.objectNumber;
      conf.Buttons = SelectForm.ButtonsEnum.OkStorno;
      conf.UserData = FuserData();

      conf.Nadpis = "Výběr zboží";
      conf.Code = _SelectProZbozi();

      selectForm = new SelectForm(Sklad, Uzivatel, "SelectZbozi", conf);
      if (!string.IsNullOrEmpty(kontextRefer))
        selectForm.Audio = "Warning";
      return selectForm.Value(out string reference);
    }

    /// <summary>
    /// Always shows the dialog with the item group's customer id and the owner's own record as
    /// choices, so the user confirms explicitly.
    /// </summary>
    private int _SelectUzId(string kontextRefer, out SelectForm selectForm)
    {
      selectForm = null;

      SelectForm.Config conf = new SelectForm.Config();
      conf.Reference = kontextRefer;
      conf.AlwaysShowDialog = true;
      conf.RowFilter = true;
      conf.AllowBarCodeRead = true;
      conf.Buttons = SelectForm.ButtonsEnum.OkStorno;
      conf.UserData = FuserData();

      conf.Nadpis = "Výběr zákazníka";

      Int32Array subjects = new Int32Array(new int[] { _uzId });
      subjects.Add(Owner.GetRecordNumber()); // Moznost vlastni firmy

      string code =
        "SELECT DISTINCT s.cislo_subjektu, s.reference_subjektu AS 'Už. Id.' , s.nazev_subjektu AS 'Název'\r\n" +
        "FROM lcs.subjekty s\r\n" +
        "WHERE s.cislo_subjektu IN (" + string.Join(", ", subjects.Select(x => Format.ToSql(x))) + ")";
      conf.Code = code;

      selectForm = new SelectForm(Sklad, Uzivatel, "SelectUzId", conf);
      selectForm.Audio = "Warning";
      return selectForm.Value(out string reference);
    }

    /// <summary>
    /// Offers replacement goods from the original's cislo_poradace. If the original has relation
    /// 2678 rows, only the related goods are offered; otherwise isnull makes the join accept every
    /// goods of that cislo_poradace, the original included.
    /// </summary>
    private SelectForm _SelectNahradniZbozi(int puvodniZbozi)
    {
      string sql =
        "SELECT nahrada.cislo_subjektu, \r\n" +
        "nahrada.reference_subjektu AS 'Zboží', \r\n" +
        "nahrada.nazev_subjektu AS 'Název zboží'\r\n" +
        "FROM lcs.kmenova_karta_skladu kks\r\n" +
        "LEFT OUTER JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 2678" +
        " and vs.cislo_subjektu = kks.cislo_subjektu\r\n" +
        "LEFT OUTER JOIN lcs.kmenova_karta_skladu nahrada ON nahrada.cislo_poradace = kks.cislo_poradace" +
        " AND nahrada.cislo_subjektu = isnull(vs.cislo_vztaz_subjektu, nahrada.cislo_subjektu)\r\n" +
        "WHERE kks.cislo_subjektu = " + Format.ToSql(puvodniZbozi) + "\r\n" +
        "ORDER BY 2\r\n";

      SelectForm.Config conf = new SelectForm.Config();
      conf.AlwaysShowDialog = true;
      conf.RowFilter = true;
      conf.AllowBarCodeRead = true;
      conf.Buttons = SelectForm.ButtonsEnum.OkStorno;
      conf.UserData = FuserData();

      SqlSelect.GetRefName(puvodniZbozi, out string zbozi, out string nazev);
      conf.Nadpis = Message.GetMessage("Výběr náhrady za %0 - %1", zbozi, nazev);
      conf.Code = sql;

      // The original goods id is kept in FlowValues for the "SelectNahradniZbozi" branch of
      // ZpracujUdalostComeBack.
      FlowValues.Reset("puvodniZbozi", puvodniZbozi);

      return new SelectForm(Sklad, Uzivatel, "SelectNahradniZbozi", conf);
    }

    /// <summary>
    /// Lists pick areas whose own exposition is related to the current warehouse through relation
    /// 107217. For an internal order, areas marked pouze_objednavky are left out; otherwise areas
    /// marked pouze_zakazky are left out.
    /// </summary>
    private SelectForm _SelectVychystavaciPlochu(bool zakazka)
    {
      string sql =
        "SELECT vp.cislo_subjektu, vp.reference_subjektu AS 'Reference', vp.nazev_subjektu AS 'Název'\r\n"
        + "FROM lcs.vychystavaci_plocha_22 vp\r\n"
        + "JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 107217"
        + " and vs.cislo_vztaz_subjektu = vp.expozitura_vlastni\r\n"
        + "WHERE vs.cislo_subjektu = " + Format.ToSql(Sklad) + "\r\n"
        + (zakazka ? "AND vp.pouze_objednavky = 'N'\r\n" : "AND vp.pouze_zakazky = 'N'\r\n")
        + "ORDER BY 2";

      SelectForm.Config conf = new SelectForm.Config();
      conf.AlwaysShowDialog = true;
      conf.RowFilter = true;
      conf.AllowBarCodeRead = true;
      conf.Buttons = SelectForm.ButtonsEnum.OkStorno;
      conf.UserData = FuserData();

      conf.Nadpis = "Výběr vychystávací plochy";
      conf.Code = sql;

      return new SelectForm(Sklad, Uzivatel, "SelectVychystavaciPlochu", conf);
    }
    #endregion pomocne funkce
  }
}

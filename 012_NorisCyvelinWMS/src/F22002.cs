/*
 * Sets up the WMS collection form for this function on top of FSber. The rich box event turns each
 * input field on or off, and locks it to a known value, using the tab page's ZIA flags and
 * parameters read through GetParametr with defaults. PodkladClassNumber comes from the "podklad"
 * parameter and drives source-document selection and the source-warehouse choice. Picking a row in
 * browse_rozdil, or resetting the active tab page, loads a stored item into TabSber. While that
 * item loads, _defaultMode is set so that the rich box event only applies the base defaults and
 * clears the text.
 */
using System;
using System.Collections.Generic;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
  [Serializable]
  public class F22002 : FSber
  {
    /// <summary>
    /// Set to true only around calls to NactiPolozkuWmSkUlozeni. While it is true,
    /// TabSber_SetRichBoxEvent stops right after BaseDefaults and clears the text. It must be reset
    /// to false afterwards, or later rich boxes would stay empty.
    /// </summary>
    private bool _defaultMode = false;

    public F22002(int cislo, int sklad, int uzivatel, int modul,
      Dictionary<KontextKeys, object> kontext)
      : base(cislo, sklad, uzivatel, modul, kontext)
    {
    }

    protected override bool DohledavatSarzi(FormTabPage tabPage, out bool pouzeStavem)
    {
      // pouzeStavem is true only when the batch flag is exactly "A". The method returns true
      // unless zakladat_vc is set to something other than "N". NewEntryKontrolaStavuVc reads the
      // same parameter.
      pouzeStavem = tabPage.ZIA.SledovatVyrobniSarzi == "A";
      return GetParametr("zakladat_vc", "N") == "N";
    }

    protected override void TabSber_SetRichBoxEvent(FormTabPage sender, RichBox rb)
    {
      // BaseDefaults runs first so that every branch below starts from the base settings,
      // including the early return in default mode.
      BaseDefaults(sender.ZIA, rb);

      if (_defaultMode)
      {
        rb.Text = string.Empty;
        return;
      }

      switch (rb.Key)
      {
        case SwiftDimension.RICHBOX_UMISTENI_1:
          rb.PinAble = true;
          // With the default zbozi_jako_prvni of "A", this field gets text only when Umisteni1 is
          // already known.
          if (GetParametr("zbozi_jako_prvni", "A") != "A" || Umisteni1 > 0) rb.HasText = true;
          // pouze_kontrola "A" takes precedence over everything else and hides the field even when
          // the line above enabled it.
          if (GetParametr("pouze_kontrola", "N") == "A")
          {
            rb.HasText = false;
          }
          else if (Umisteni1 > 0 && sender.ZIA.Umisteni1==0)
          {
            // A form-level Umisteni1 locks the field only while the tab page has no position of
            // its own.
            rb.ReadOnly = true;
            rb.Text = SqlSelect.GetReference(Umisteni1);
            rb.Subject = Umisteni1;
          }
          else if (sender.ZIA.Umisteni1Def > 0)
          {
            // "A" forces confirmation. "P" locks the field only while the current position still
            // equals the default. Any other value leaves it editable.
            string confirm = GetParametr("kontrola_pozice", "N");
            if (confirm == "A") rb.Confirmed = true;
            else if (confirm == "P" && sender.ZIA.Umisteni1 == sender.ZIA.Umisteni1Def) rb.ReadOnly = true;
          }
          break;
        case SwiftDimension.RICHBOX_UMISTENI_2:
          if (Umisteni2 > 0)
          {
            rb.HasText = true;
            rb.ReadOnly = true;
            rb.Text = SqlSelect.GetReference(Umisteni2);
            rb.Subject = Umisteni2;
          }
          else if (GetParametr("vychystani", "N") == "A")
          {
            rb.HasText = true;
          }
          break;
        case SwiftDimension.RICHBOX_REGISTRACNI_CI:
          if (sender.ZIA.SledovatVyrobniCislo != "N") rb.HasText = true;
          // This runs after the line above, so check-only mode without serial-number checking
          // hides the field even for tracked goods.
          if (GetParametr("pouze_kontrola", "N") == "A" && GetParametr("kontrola_vc", "N") == "N") rb.HasText = false;
          break;
        case SwiftDimension.RICHBOX_SARZE_SPECIAL:
          if (sender.ZIA.SledovatVyrobniSarzi != "N") rb.HasText = true;
          break;
        case SwiftDimension.RICHBOX_ZAKAZKA:
          if (Zakazka > 0)
          {
            rb.HasText = true;
            rb.ReadOnly = true;
            rb.Subject = Zakazka;
            rb.Text = SqlSelect.GetReference(Zakazka);
          }
          else if (EvidovatZakazku == "P") rb.HasText = true;
          else if (sender.ZIA.SledovatZakazku == "A") rb.HasText = true;
          break;
        case SwiftDimension.RICHBOX_UTVAR:
          if (Utvar > 0)
          {
            rb.HasText = true;
            rb.ReadOnly = true;
            rb.Subject = Utvar;
            rb.Text = SqlSelect.GetReference(Utvar);
          }
          else if (EvidovatUtvar == "P") rb.HasText = true;
          break;
        case SwiftDimension.RICHBOX_NAKL_OKRUH:
          if (NakladovyOkruh > 0)
          {
            rb.HasText = true;
            rb.ReadOnly = true;
            rb.Subject = NakladovyOkruh;
            rb.Text = SqlSelect.GetReference(NakladovyOkruh);
          }
          else if (EvidovatNakladovyOkruh == "P") rb.HasText = true;
          break;
        case SwiftDimension.RICHBOX_VYROBNI_PRIKAZ:
          // With mode "B" the field is locked to the first production order. If the list is null
          // or empty, neither branch applies and HasText keeps its base default. Mode "C" leaves
          // the field editable.
          if (GetParametr("rozdelovatVP", "N") == "B"
            && VyrobniPrikazy != null
            && VyrobniPrikazy.Count > 0)
          {
            rb.HasText = true;
            rb.ReadOnly = true;
            rb.Subject = VyrobniPrikazy[0];
            rb.Text = SqlSelect.GetReference(VyrobniPrikazy[0]);
          }
          else if (GetParametr("rozdelovatVP", "N") == "C")
          {
            rb.HasText = true;
          }
          break;
        case SwiftDimension.RICHBOX_VYROBNI_OPERACE:
          // Same pattern as production orders: "E" locks the field to the first operation, "F"
          // makes it editable.
          if (GetParametr("rozdelovatVP", "N") == "E"
            && OperaceVP != null
            && OperaceVP.Count > 0)
          {
            rb.HasText = true;
            rb.ReadOnly = true;
            rb.Subject = OperaceVP[0];
            rb.Text = SqlSelect.GetReference(OperaceVP[0]);
          }
          else if (GetParametr("rozdelovatVP", "N") == "F")
          {
            rb.HasText = true;
          }
          break;
      }
    }

    protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
    {
      switch (objectId)
      {
        case "browse_rozdil":
          {
            WmsBrowse browse = (WmsBrowse)dic[objectId];
            bool cancel = false;
            string ret = browse.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.BROWSE_SPCL_SALDO, ref cancel);
            switch (udalost)
            {
              case SwiftEvent.row_selected:
                // The browse returns the selected subject as a string. An empty string means
                // nothing is loaded, and the text must be numeric for Convert.ToInt32.
                if (!string.IsNullOrEmpty(ret))
                {
                  int subjekt = Convert.ToInt32(ret);
                  // Default mode is kept on only while the item loads, and the form it returns
                  // replaces newForm.
                  _defaultMode = true;
                  newForm = NactiPolozkuWmSkUlozeni(TabSber, subjekt, WmsDoklad, CisloFunkceWms);
                  _defaultMode = false;
                }
                break;
            }
          }
          break;
        default:
          base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
          break;
      }
    }

    protected override int PodkladClassNumber
    {
      get {
        // The parameter is read again on each access. When it is not set, the value is 211.
        return Convert.ToInt32(GetParametr("podklad", 211.ToString())); }
    }

    protected override string GetTypPolozky()
    {
      return "O";
    }

    protected override TypMerneJednotky GetTypMerneJednotky()
    {
      return GetParamMj(DokladSPodkladem ? TypMerneJednotky.VOL_PODKLAD : TypMerneJednotky.VOL_TAB);
    }

    protected override void NastavKontext(WMSFunkce funkce, ref Dictionary<KontextKeys, object> kontext, Datastore inputParams)
    {
            switch (funkce)
            {
                // Manual move only clears the reference key and returns before the base context is
                // applied. Every other function goes to the base.
                case WMSFunkce.PresunRucni:
                    kontext.Reset(KontextKeys.HT_KEY_REFERENCE, "");
                    return;
            }
            base.NastavKontext(funkce, ref kontext, inputParams);
        }

    protected override SwiftForm RealizeCheck()
    {
      SwiftForm f = null;
      // When JeVseSplneno fails, a question form is shown and RealizeCheckReturn is not called.
      if(!JeVseSplneno())
         f = new QuestionForm(Sklad, Uzivatel, Message.GetMessage(Message.GetMessage("GatWMS022583") + " "+ Message.GetMessage("GatWMS022642", Title)),"RealizeCheck",false);
      if (f == null)
        f = RealizeCheckReturn();
      return f;
    }

    protected override bool VybiratZdrojovySklad(ref string reference)
    {
      // Because podklad defaults to 211, selecting a source warehouse needs that parameter set to
      // zero or below, and BratVsechnySklady must also be true.
      return PodkladClassNumber <= 0 && BratVsechnySklady;
    }

    protected override bool VybiratCilovouPozici(ref string reference)
    {
      return GetParametr("vychystani", "N") == "A" &&
        GetParametr("implicitni_cilova_pozice", "N") == "N";
    }

    protected override bool VybiratVyrobniPrikazy(ref string reference)
    {
      return GetParametr("rozdelovatVP", "N") == "A"
        || GetParametr("rozdelovatVP", "N") == "B";
    }

    protected override bool VybiratOperace(ref string reference)
    {
      return GetParametr("rozdelovatVP", "N") == "D"
        || GetParametr("rozdelovatVP", "N") == "E";
    }

    protected override bool VybiratPodklad(ref string reference, ref bool multiPanel, ref string sqlCode)
    {
      bool ret = false;
      // The first group uses the multi-panel picker with the "vyber_podkladu" SQL code. The second
      // uses a single panel and leaves sqlCode as it is. Any other class returns false and does
      // not touch multiPanel or sqlCode.
      switch (PodkladClassNumber)
      {

        case 212:
        case 214:
        case 1188:
        case 1190:
          multiPanel = true;
          sqlCode = "vyber_podkladu";
          ret = true;
          break;

        case 479:
        case 211:
        case -214:
          multiPanel = false;
          ret = true;
          break;
      }
      return ret;
    }

    public override string Title
    {
      get
      {
        string title = string.Empty;
        if (DokladSPodkladem)
        {
          title = SqlSelect.GetReference(Podklad);
          // For example, a source reference "A" and a position reference "B" give "(A,B) "
          // followed by _title.
          if (Umisteni2 > 0) title = title + "," + SqlSelect.GetReference(Umisteni2);
          title = "(" + title + ") ";
        }
        title += _title;
        return title;
      }
      set { _title = value; }
    }

    private bool _NactiDalsiPolozku()
    {
      bool nacteno = false;
      // Auto-loading happens only when the rozdil tab exists and TabSber holds no object and no
      // WMS item. The browse is reset to its first page and reloaded first.
      if (TabRozdil != null && TabSber.CisloObjektu == 0 && TabSber.PolozkaWms == 0)
      {
        TabRozdil.Browse.Page = 0;
        TabRozdil.Browse.LoadData();
        if (TabRozdil.Browse.DataStore.RowCount() > 0)
        {
          // The first cell of the first row is taken as the subject. A value of zero or less loads
          // nothing and leaves the result false.
          int subjekt = TabRozdil.Browse.DataStore.GetItemInt32(0, 0, 0);
          if (subjekt > 0)
          {
            _defaultMode = true;
            NactiPolozkuWmSkUlozeni(TabSber, subjekt, WmsDoklad, CisloFunkceWms);
            _defaultMode = false;
            nacteno = true;
          }
        }
      }
      return nacteno;
    }

    protected override void ResetFormTabPage(FormTabPage tabpage)
    {
      base.ResetFormTabPage(tabpage);
      // Only the tab page that is currently selected triggers loading of the next item.
      if (TabControl.Controls[TabControl.SelectedIndex] == tabpage)
        _NactiDalsiPolozku();
    }

    protected override KontrolaStavuVC NewEntryKontrolaStavuVc(FormTabPage tabPage)
    {
      // Serial tracking "V" skips the state check when new serial numbers may be created, and
      // otherwise only needs the serial to exist. Any other tracking value requires the serial to
      // be in stock.
      if (tabPage.ZIA.SledovatVyrobniCislo == "V" && GetParametr("zakladat_vc", "N") == "A")
        return KontrolaStavuVC.BezKontroly;
      else if (tabPage.ZIA.SledovatVyrobniCislo == "V")
        return KontrolaStavuVC.Existuje;
      else
        return KontrolaStavuVC.JeStavem;
    }
  }
}

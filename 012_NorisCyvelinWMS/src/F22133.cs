/*
 * Shows a chosen employee's logged work hours in three browse tabs (day, week, month), measured
 * from a base date moved by a step counter. Inicializace builds the controls through Finalizace,
 * preselects the employee tied to the current user by SQL, and then either opens an employee
 * selection dialog or loads the data at once. Every body event and every return from the selection
 * flow ends in _ReLoad. _ReLoad pushes employee, date and step into the active tab's browse,
 * reloads it and sums its Hodiny column. The arrow buttons move the step by one unit of the active
 * tab, while the home button, a tab change and a new date reset it to zero.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Noris.LCS.Base;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
  [Serializable]
  public class F22133 : FFunction
  {
    #region Klíče

    private const string KEY_ZAMESTNANEC_INPUT = "input_zamestnanec";
    private const string KEY_ZAMESTNANEC_LABEL = "label_zamestnanec";
    private const string KEY_DATUM_INPUT = "input_datum";
    private const string KEY_DATUM_LABEL = "label_datum_od";
    private const string KEY_POCET_LABEL = "label_pocet";
    private const string KEY_DEN_BROWSE = "den_browse";
    private const string KEY_TYDEN_BROWSE = "tyden_browse";
    private const string KEY_MESIC_BROWSE = "mesic_browse";
    private const string KEY_VZAD_BUT = "BUT_vzad";
    private const string KEY_DOMU_BUT = "BUT_domu";
    private const string KEY_VPRED_BUT = "BUT_vpred";
    private const string FLOW_VYBER_ZAMESTNANCE = "VyberZamestnance";

    #endregion

    #region Prvky formuláře

    private Input _datumInput;

    private Input _zamestnanecInput;
    private Button _vzadBtn;
    private Button _domuBtn;
    private Button _vpredBtn;
    private TabPage _denPage;
    private TabPage _tydenPage;
    private TabPage _mesicPage;

    private Label _zamestnanecLabel;
    private Label _datumLabel;
    private Label _pocetLabel;

    #endregion
    /// <summary>
    /// Base date, starting as today without a time part; while it is null, no date label is shown
    /// and no date is passed into the context.
    /// </summary>
    private DateTime? _datum = Globals.GetDate().Date;
    private Int32 _zamestnanec = 0;
    private string _zamestnanecRefer = "";
    /// <summary>
    /// Step from _datum counted in units of the active tab (days, weeks or months); it reaches the
    /// queries as :posun.
    /// </summary>
    private Int32 _posun = 0;


    public F22133(Int32 cislo, Int32 sklad, Int32 uzivatel, Int32 modul, Dictionary<KontextKeys, object> kontext)
      : base(cislo, sklad, uzivatel, modul, kontext)
    {
    }
    protected override SwiftForm Inicializace()
    {
      // Controls are built first because both _VyberZamestnance and _ReLoad below read and write
      // them.
      Finalizace();

      // Finds the production employee card whose employee card belongs to the current user,
      // keeping only cards whose activity evidence flag is 'A' or has no extension row.
      string sql = @"select kzv.cislo_subjektu
from lcs.karta_zam_vyroba kzv
left outer join lcs.uda_karta_zam_vyroba ukzv on ukzv.cislo_subjektu = kzv.cislo_subjektu
join lcs.karta_zam kz on kz.cislo_subjektu = kzv.karta_zamestnance
where isnull(ukzv.evidence_cinnosti, 'A') = 'A' and kz.uzivatel = " + Uzivatel.ToSql();

      _zamestnanec = SqlSelect.GetInt32(sql);
      // When the selection resolves an employee without a dialog, it stores it and returns null,
      // so the data is loaded here; otherwise the dialog is shown and loading waits for the
      // comeback.
      var form = _VyberZamestnance("", _zamestnanec);
      if (form == null) _ReLoad();
      return form;
    }
    protected override void Finalizace()
    {
      MakePanels();
      var inputs = new Inputs(PositionType.Top, 100);
      Head.AddChildControl(inputs);
      _zamestnanecInput = new Input(KEY_ZAMESTNANEC_INPUT, "Zaměstnanec")
      {
        TriggerInputChanged = true,
        ClearButton = true,
      };
      inputs.AddChildControl(_zamestnanecInput);

      _zamestnanecLabel = new Label(KEY_ZAMESTNANEC_LABEL, "");
      Head.AddChildControl(_zamestnanecLabel);

      var inputs2 = new Inputs(PositionType.Left, 70);
      Head.AddChildControl(inputs2);
      _datumInput = new Input(KEY_DATUM_INPUT, "Datum")
      {
        TriggerInputChanged = true,
        Type = InputType.Date
      };
      inputs2.AddChildControl(_datumInput);

      _datumLabel = new Label(KEY_DATUM_LABEL, "Datum od") { TextColor = Color.Green, Bold = true };
      Head.AddChildControl(_datumLabel);

      _pocetLabel = new Label(KEY_POCET_LABEL, "Počet hodin celkem:") { TextColor = Color.Blue, Bold = true };
      Head.AddChildControl(_pocetLabel);

      // Snapshot taken while building; _ReLoad later replaces the active browse's user data with
      // current values.
      var userData = FuserData();

      _denPage = new TabPage("Den", true);
      // All three queries expose a column named Hodiny, which _ReLoad sums for the total label.
      var denBrowse = new WmsBrowse(KEY_DEN_BROWSE, Sklad, _GetSelectDen(), userData)
      {
        EnableSelecting = false,
        EnableSorting = false,
      };
      _denPage.AddBrowse(denBrowse);
      TabControl.AddTabPage(_denPage);

      _tydenPage = new TabPage("Týden", true);
      var tydenBrowse = new WmsBrowse(KEY_TYDEN_BROWSE, Sklad, _GetSelectTyden(), userData)
      {
        EnableSelecting = false,
        EnableSorting = false,
      };
      _tydenPage.AddBrowse(tydenBrowse);
      TabControl.AddTabPage(_tydenPage);

      _mesicPage = new TabPage("Měsíc", true);
      var mesicBrowse = new WmsBrowse(KEY_MESIC_BROWSE, Sklad, _GetSelectMesic(), userData)
      {
        EnableSelecting = false,
        EnableSorting = false,
      };
      _mesicPage.AddBrowse(mesicBrowse);
      TabControl.AddTabPage(_mesicPage);

      var buttons = new Buttons(DirectionType.Horizontal);
      Tail.InsertChildControl(buttons);
      _vzadBtn = new Button(KEY_VZAD_BUT, "<--");
      _domuBtn = new Button(KEY_DOMU_BUT, "(O)");
      _vpredBtn = new Button(KEY_VPRED_BUT, "-->");
      buttons.AddChildControl(_vzadBtn);
      buttons.AddChildControl(_domuBtn);
      buttons.AddChildControl(_vpredBtn);

      // _ReLoad finds the active page through SelectedIndex, so the day tab is the starting view.
      TabControl.SelectedIndex = 0;
    }

    /// <summary>
    /// Adds the keys zamestnanec, posun and datum, which share their names with the :zamestnanec,
    /// :posun and :datum parameters of the browse queries.
    /// </summary>
    public override KeyValueList FuserData()
    {
      KeyValueList userData = base.FuserData();
      userData.Reset("zamestnanec", _zamestnanec);
      userData.Reset("posun", _posun);
      userData.Reset("datum", _datum);
      return userData;
    }

    protected override void NastavKontext(WMSFunkce funkce, ref Dictionary<KontextKeys, object> kontext, Datastore inputParams)
    {
      // Employee and date go into the context of called functions only when they are set.
      if (_zamestnanec > 0) kontext.Reset(KontextKeys.Zamestnanci, new Int32Array(_zamestnanec));
      if (_datum.HasValue) kontext.Reset(KontextKeys.Datum, _datum.Value);
    }


    #region Stavy

    private void _ReLoad()
    {
      _datumLabel.Text = "";
      _pocetLabel.Text = "";

      if (_datum.HasValue)
      {
        // The input always shows the base date, not the date reached by the step.
        _datumInput.Text = _datum.Value.ToString("d", Current.UserCulture());

        if (TabControl.Controls[TabControl.SelectedIndex] == _denPage)
        {
          DateTime date = _datum.Value.AddDays(_posun);
          _datumLabel.Text = date.ToString("ddd", Current.UserCulture()) + " " + date.ToString("d", Current.UserCulture());
        }
        else if (TabControl.Controls[TabControl.SelectedIndex] == _tydenPage)
        {
          DateTime date = _datum.Value.AddDays(7 * _posun);
          // Moves back to Monday: DayOfWeek counts Sunday as 0, so Sunday gives (0+6)%7 = 6 days
          // back and Wednesday (3) gives 9%7 = 2 days back.
          DateTime dateFrom = date.AddDays(-(((Int32)date.DayOfWeek + 6) % 7));
          DateTime dateTo = dateFrom.AddDays(6);
          _datumLabel.Text = dateFrom.ToString("d", Current.UserCulture()) + " - " + dateTo.ToString("d", Current.UserCulture());
        }
        else if (TabControl.Controls[TabControl.SelectedIndex] == _mesicPage)
        {
          DateTime date = _datum.Value.AddMonths(_posun);
          DateTime dateFrom = new DateTime(date.Year, date.Month, 1);
          DateTime dateTo = dateFrom.AddMonths(1).AddDays(-1);
          // The month label shows only month and year of the stepped date.
          _datumLabel.Text = date.ToString("MMMM yyyy", Current.UserCulture());
        }
      }

      TabPage tabPage = TabControl.Controls[TabControl.SelectedIndex] as TabPage;
      // Fresh user data is needed before LoadData so the query runs with the current employee,
      // base date and step.
      tabPage.Browse.BrowseUserData = new SwiftKeyValueList(FuserData());
      tabPage.Browse.LoadData();
      Decimal pocet = 0;
      for (Int32 i = 0; i < tabPage.Browse.DataStore.RowCount(); i++) 
      {
        // In the week and month tabs each row is already a daily sum, so this gives the period
        // total; "0.##" prints 8 as "8" and 7.5 as "7.5".
        pocet += tabPage.Browse.DataStore.GetItemDecimal(i, "Hodiny");
      }
      _pocetLabel.Text = "Počet hodin celkem: " + (pocet.ToString("0.##"));

      if (_zamestnanec > 0)
      {
        _zamestnanecInput.Text = _zamestnanecRefer;
        _zamestnanecLabel.Text = _zamestnanec.GetName();
        // With a known employee the focus moves to the date; otherwise the employee input waits
        // for a scan or typed code.
        FocusedObject = _datumInput;
      }
      else
      {
        _zamestnanecInput.Text = "";
        _zamestnanecLabel.Text = "";
        _zamestnanecInput.Placeholder = "Načtěte kód zaměstnance";
        FocusedObject = _zamestnanecInput;
      }
    }

    protected override void ZpracujUdalostBody(ref Boolean closed, SwiftEvent udalost, String objectId, Dictionary<string, Swift.Control> dic,
              Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
    {
      switch (udalost)
      {
        case SwiftEvent.input_changed:
          switch (objectId)
          {
            case KEY_ZAMESTNANEC_INPUT:
              // Typed text is passed as a reference with subject 0; an empty text forces the
              // dialog to show.
              newForm = _VyberZamestnance(_zamestnanecInput.Text, 0);
              break;

            case KEY_DATUM_INPUT:
              F22132.InputDatum(_datumInput, ref _datum);
              // A new base date starts again at step zero.
              _posun = 0;
              break;
          }
          break;

        case SwiftEvent.code_scanned:
          {
            string code_value = inputParams.GetItemString(0, "code_value", "");
            string code_type = inputParams.GetItemString(0, "code_type", "");
            // The scanned code is cut down to its relevant part by GetCodePart, and that part is
            // used as the employee reference.
            string kontextCislaProType = ParsovaniCarovehoKoduCwl.GetCodePart(code_type, code_value, SwiftDimension.DRDimension, Sklad, Caller.Cowley);
            newForm = _VyberZamestnance(kontextCislaProType, 0);
          }
          break;

        case SwiftEvent.button_clicked:
          switch (objectId)
          {
            case KEY_VZAD_BUT:
              // One step backward means one day, week or month depending on the active tab.
              _posun--;
              break;

            case KEY_VPRED_BUT:
              _posun++;
              break;

            case KEY_DOMU_BUT:
              _posun = 0;
              break;

            default:
              base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
              break;
          }
          break;

        case SwiftEvent.tab_changed:
          // Units differ between tabs, so a kept step would jump to an unrelated period.
          _posun = 0;
          base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
          break;

        default:
          base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
          break;
      }

      // Runs after every event, including those passed to the base class.
      _ReLoad();
    }

    protected override void ZpracujUdalostComeBack(String flowKey, ref Boolean closed, Dictionary<string, Swift.Control> dic,
      SwiftKeyValueList inputParams, ref SwiftForm newForm)
    {
      switch (flowKey)
      {
        case FLOW_VYBER_ZAMESTNANCE:
          // A cancelled selection clears the employee rather than keeping the previous one.
          if (!inputParams.GetBoolean("canceled"))
          {
            _zamestnanec = inputParams.GetInt32("value");
            _zamestnanecRefer = inputParams.GetString("reference");
          }
          else
          {
            _zamestnanec = 0;
            _zamestnanecRefer = "";
          }
          break;

        default:
          base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
          break;
      }

      _ReLoad();
    }

    #endregion

    #region Dialogy

    protected override CloseDialog CloseDialogForm()
    {
      return null;
    }

    /// <summary>
    /// AlwaysShowDialog holds only when neither a reference nor a subject is given. Value tries to
    /// resolve the employee at once: with a positive subject, it is stored and null is returned so
    /// the caller stays on this form. Otherwise the dialog form is returned, and its result arrives
    /// in ZpracujUdalostComeBack under FLOW_VYBER_ZAMESTNANCE.
    /// </summary>
    private SelectForm _VyberZamestnance(String kontextRefer, Int32 kontextSubjekt)
    {
      var config = new SelectForm.Config("select_0", SelectForm.ButtonsEnum.OkStorno, true, true, true, "Výběr zaměstnance")
      {
        Reference = kontextRefer,
        Subjekt = kontextSubjekt,
        AlwaysShowDialog = (kontextSubjekt == 0 && String.IsNullOrEmpty(kontextRefer)),
        UserData = FuserData()
      };

      SelectForm sf = new SelectForm(Sklad, Uzivatel, FLOW_VYBER_ZAMESTNANCE, config);
      String refer;
      Int32 subjekt = (Int32)sf.Value(out refer);
      if (subjekt > 0)
      {
        _zamestnanec = subjekt;
        _zamestnanecRefer = refer;
        return null;
      }
      else return sf;
    }

    #endregion

    #region SQL příkazy

    /// <summary>
    /// Lists single records whose date_from lies exactly :posun calendar days after :datum; for
    /// example, base 10th with step -1 shows the 9th.
    /// </summary>
    private String _GetSelectDen()
    {
      String select = @"SELECT
we.cislo_nonsubjektu,
ac.action_code_name AS [Činnost],
we.hours AS [Hodiny],
author.nazev_subjektu AS [Pořídil],
we.date_insert AS [Datum pořízení]
FROM lcs.work_evidence we
LEFT OUTER JOIN lcs.action_code ac ON ac.cislo_nonsubjektu = we.action_code
LEFT OUTER JOIN lcs.subjekty author ON author.cislo_subjektu = we.author
WHERE we.worker = :zamestnanec
AND DATEDIFF(day, :datum, we.date_from) = :posun
ORDER BY 1
";

      return select;
    }

    /// <summary>
    /// DATEDIFF with WEEK counts Sunday boundaries, so subtracting one day from both dates makes
    /// weeks run Monday to Sunday, matching the label built in _ReLoad. Hours are summed per
    /// calendar day, and English weekday names are mapped to Czech abbreviations.
    /// </summary>
    private String _GetSelectTyden()
    {
      String select = @"SELECT
cast (we.date_from as date),
case DATENAME(dw, cast (we.date_from as date))
when 'Monday' then 'Po'
when 'Tuesday' then 'Út'
when 'Wednesday' then 'St'
when 'Thursday' then 'Čt'
when 'Friday' then 'Pá'
when 'Saturday' then 'So'
when 'Sunday' then 'Ne'
end AS [Den],
cast (we.date_from as date) AS [Datum],
sum(we.hours) AS [Hodiny]
FROM lcs.work_evidence we
WHERE we.worker = :zamestnanec
AND DATEDIFF(WEEK, cast(:datum as datetime) - 1, we.date_from - 1) = :posun
GROUP BY cast (we.date_from as date)
ORDER BY 1
";

      return select;
    }

    /// <summary>
    /// DATEDIFF with MONTH counts month boundaries, so step 0 covers the whole calendar month of
    /// :datum and step 1 covers the next month, summed per day.
    /// </summary>
    private String _GetSelectMesic()
    {
      String select = @"SELECT
cast (we.date_from as date),
case DATENAME(dw, cast (we.date_from as date))
when 'Monday' then 'Po'
when 'Tuesday' then 'Út'
when 'Wednesday' then 'St'
when 'Thursday' then 'Čt'
when 'Friday' then 'Pá'
when 'Saturday' then 'So'
when 'Sunday' then 'Ne'
end AS [Den],
cast (we.date_from as date) AS [Datum],
sum(we.hours) AS [Hodiny]
FROM lcs.work_evidence we
WHERE we.worker = :zamestnanec
AND DATEDIFF(MONTH, :datum, we.date_from) = :posun
GROUP BY cast (we.date_from as date)
ORDER BY 1
";

      return select;
    }

    #endregion

  }
}

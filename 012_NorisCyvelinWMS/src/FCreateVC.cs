using Noris.Srv;
using Swift;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;

namespace Noris.Cyvelin.WMS {
  /// <summary>
  /// Třída modelující formulář pro ruční vytvoření výrobních čísel.
  /// </summary>
  [Serializable]
  public class FCreateVC : WmsForm {
    Input _inputBox;

    WmsBrowse _browse;

    /// <summary>
    /// ID zboží.
    /// </summary>
    private int _zbozi;

    /// <summary>
    /// Kontroluje, jestli je nebo není VC ve stavu.
    /// </summary>
    private KontrolaStavuVC _kontrolaStavu;

    /// <summary>
    /// Kolik výrobních čísel zobrazit (pro NULL se zobrazí všechna).
    /// </summary>
    private int? _pozadovano;

    /// <summary>
    /// Konstruktor.
    /// </summary>
    public FCreateVC(int sklad, int uzivatel, int zbozi, int? pozadovano, string vyrobniCislo, KontrolaStavuVC kontrolaStavu)
      : base(sklad, uzivatel) {
      FlowKey = "vkladani_vyrobnich_cisel";
      Title = Message.GetMessage("GatWMS022733"); // Ruční vytvoření výrobních čísel

      _zbozi = zbozi;
      _kontrolaStavu = kontrolaStavu;
      _pozadovano = pozadovano;

      // metoda MakePanels vytvoří základní panely formuláře (head, body, tail)
      // a záhlaví; parametr true, resp. false v závorce znamená, že nemá být
      // v záhlaví zobrazeno logo
      MakePanels(false);

      // do záhlaví vložíme vstupní stream pro načítání výrobních čísel
      Inputs streamPanel = new Inputs(PositionType.Left);
      _inputBox = new Input("input_box");
      _inputBox.TriggerInputChanged = true;
      _inputBox.ClearButton = true;

      streamPanel.AddChildControl(_inputBox);
      Head.AddChildControl(streamPanel);

      // v hlavní části formuláře bude list s již načtenými výrobními čísly
      Datastore dstBrowse = Datastore.CreateDatastore("id,string,serial_number,string,order,string");
      foreach (DataColumn col in dstBrowse.Columns) {
        switch (col.ColumnName) {
          case "serial_number":
            col.Caption = Message.GetMenuMessage("GatWMS000062"); // Výrobní číslo
            break;
          case "order":
            col.Caption = Message.GetMenuMessage("GatWMS023140"); // Pořadí
            break;
          default:
            break;
        }
      }

      _browse = new WmsBrowse("vyrobni_cisla", Sklad, dstBrowse);
      _browse.EnableSorting = false;
      _browse.ButtonOK = false;
      _browse.ButtonCancel = false;
      _browse.ButtonDelete = true;
      _browse.ButtonCustom = true;
      _browse.ButtonCustomLabel = Message.GetMessage("GatWMS022539"); // Generovat suffix

      Body.AddChildControl(_browse);

      // do patičky (Tail) vložíme panel s tlačítky
      Buttons buttonsPanel = new Buttons(DirectionType.Horizontal);
      Button btnOK = new Button("BUT_ok", Message.GetMessage("GatWMS023036")); // OK
      buttonsPanel.AddChildControl(btnOK);

      Button btnCancel = new Button("BUT_cancel", Message.GetMessage("GatWMS023118")); // Zpět
      buttonsPanel.AddChildControl(btnCancel);

      Tail.InsertChildControl(buttonsPanel);

      // Zkontroluj stav VC zadané pro naskenování
      _InsertSerialNumberItem(vyrobniCislo);
      // Delete is offered only when there are rows. Suffix generation is offered only with exactly
      // one row, because the mask is applied to row 0.
      _browse.ButtonDelete = (_browse.DataStore.RowCount() > 0);
      _browse.ButtonCustom = (_browse.DataStore.RowCount() == 1);

      // With no required count, focus goes to OK straight away. After events, a null _pozadovano
      // never equals the count, so focus stays on the input.
      if (!_pozadovano.HasValue || (_pozadovano == _browse.DataStore.RowCount())) {
        FocusedObject = btnOK;
      } else {
        FocusedObject = _inputBox;
      }
    }
    #region Public properties
    /// <summary>
    /// Počet načtených výrobních čísel.
    /// </summary>
    public int Pocet {
      get {
        return _browse.DataStore.RowCount();
      }
    }
    #endregion
    #region Zpracování událostí
    /// <summary>
    /// Standardní metoda, která zpracovává události formuláře.
    /// </summary>
    protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId,
      Dictionary<string, Control> dic, Datastore inputParams,
      ref SwiftKeyValueList outputParams, ref SwiftForm newForm) {
      bool generovatSufix;
      closed = false;
      // The result stays "ko" for every event except the OK button, including Back.
      string result = "ko";

      if (objectId == _browse.ID) {
        WmsBrowse browse = (WmsBrowse)dic[objectId];
        string id = browse.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.A3, out generovatSufix);

        switch (udalost) {
          case SwiftEvent.row_deleted:
            // smazaný řádek
            if (!string.IsNullOrEmpty(id)) {
              int row;
              row = _browse.DataStore.FindRow("id=" + Format.ToDataExpression(id));
              if (row >= 0) {
                _browse.DataStore.DeleteRow(row);

                int pocet = _browse.DataStore.RowCount();
                for (int i = 0; i < pocet; i++) {
                  // After a delete, every row is renumbered from the top. With 3 rows left, they
                  // read "3/3", "2/3" and "1/3". The denominator is the current count, not
                  // _pozadovano.
                  browse.DataStore.SetItem(i, "order", (pocet - i).ToString() + "/" + pocet.ToString());
                }
              }
            }
            break;

          case SwiftEvent.row_customed:
            // otevření formuláře pro generování suffixu
            newForm = new FMaskSelectVC(Sklad, Uzivatel, _browse.DataStore.GetItemString(0, "serial_number"));
            break;
        }
      } else {
        string input = "";
        switch (udalost) {
          case SwiftEvent.input_changed:
            if (objectId == (_inputBox).ID) {
              input = _inputBox.Text;
            }
            break;
          case SwiftEvent.code_scanned:
            // načtení čárového kódu
            string code_value = inputParams.GetItemString(0, "code_value", "");
            string code_type = inputParams.GetItemString(0, "code_type", "");
            input = ParsovaniCarovehoKoduCwl.GetCodePart(code_type, code_value, SwiftDimension.S3, Sklad, Caller.Cowley);
            break;

          case SwiftEvent.button_clicked:
            // Any button click closes the form. Unknown buttons are still passed to the base
            // handler.
            closed = true;
            switch (objectId) {
              case "BUT_ok":
                result = "ok";
                outputParams.Reset("serial_numbers", GetSerialNumbers());
                closed = true;
                break;

              case "BUT_cancel":
                closed = true;
                break;
              default:
                base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                break;
            }
            break;

          default:
            base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
            break;
        }

        // The input is cleared only after it has been processed, so the box empties after each
        // accepted scan or typed value.
        if (!string.IsNullOrEmpty(input)) {
          _InsertSerialNumberItem(input);
          _inputBox.Text = "";
        }
      }

      _browse.ButtonDelete = (_browse.DataStore.RowCount() > 0);
      _browse.ButtonCustom = (_browse.DataStore.RowCount() == 1);

      // This is a lifted int? comparison, so null is false and focus returns to the input box.
      if ((_pozadovano == _browse.DataStore.RowCount())) {
        FocusedObject = dic["BUT_ok"];
      } else {
        FocusedObject = _inputBox;
      }

      outputParams.Reset("result", result);
    }

    #region Dialog come back
    /// <summary>
    /// Standardní metoda, kterou WMS zpracovává informace přicházející zpět z formulářů.
    /// </summary>
    protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string,Control> dic, SwiftKeyValueList inputParams,
      ref SwiftForm newForm) {
      switch (flowKey) {
        case "vyber_masky_vc":
          // Cancelling the mask dialog closes this form as well, not just the dialog.
          if (inputParams.GetBoolean("canceled", false)) {
            closed = true;
            break;
          }

          string pattern = inputParams.GetString("maska", "");
          if (!string.IsNullOrEmpty(pattern)) {
            // The first run of '#' in the mask marks where the counting digits sit.
            Match match = Regex.Match(pattern, @"(#+)");
            string actualNumber = _browse.DataStore.GetItemString(0, "serial_number");
            // The digits are taken from the stored number at the same position as in the mask. For
            // example, mask "AB###" with number "AB041" gives "041".
            string innerSufix = actualNumber.Substring(match.Index, match.Value.Length);
            // The loop starts at 1 because the existing row counts as the first number. With 4
            // required, it adds "AB042", "AB043" and "AB044". With no required count, nothing is
            // added.
            for (int i = 1; i < _pozadovano; i++) {
              if (!_IncrementNumber(ref innerSufix, innerSufix.Length - 1)) {
                Message.Warning("GatWMS023141"); //"<PopisVC>: Číslo může být vyčerpáno!"
              }

              _InsertSerialNumberItem(pattern.Replace(match.Value, innerSufix));
            }
          }
          break;

        default:
          base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
          break;
      }

      _browse.ButtonDelete = (_browse.DataStore.RowCount() > 0);
      _browse.ButtonCustom = (_browse.DataStore.RowCount() == 1);

      if ((_pozadovano == _browse.DataStore.RowCount())) {
        FocusedObject = dic["BUT_ok"];
      } else {
        FocusedObject = _inputBox;
      }
    }    
    #endregion
    #endregion
    #region Privátní operace
    /// <summary>
    /// Vloží další výrobní číslo do browse.
    /// Jednotlivá čísla mohou být oddělena novým řádkem.
    /// </summary>
    private void _InsertSerialNumberItem(string input) {
      // When _pozadovano is null, the lifted comparison is false, so there is no limit on the
      // count; the same holds for the check inside the loop.
      if ((_browse.DataStore.RowCount() >= _pozadovano)) {
        Message.Error("GatWMS023142"); //"Zbytečné skenovat další VČ!"
      }
      // Splitting on CRLF, CR and LF lets a single scan or a pasted block carry several numbers;
      // blank lines are skipped after trimming.
      string[] subInput = Regex.Split(input, @"\r\n|\r|\n");
      StringArray neProslo = new StringArray();
      foreach (string oneInput in subInput) {
        string oneInputClean = oneInput.Trim();
        if (!string.IsNullOrEmpty(oneInputClean)) {

          // Once the required count is reached, the remaining lines are collected and reported
          // together in one warning after the loop, not inserted.
          if ((_browse.DataStore.RowCount() >= _pozadovano)) {
            // The untrimmed line is stored here, so the warning shows the value exactly as it was
            // scanned.
            neProslo.Add(oneInput);
          } else {
            if (_browse.DataStore.FindRow("id=" + Format.ToDataExpression(oneInputClean.ToUpper())) >= 0) {
              Message.Error("GatWMS022798", oneInputClean); //"Duplicitní vstup ! (<PopisVC>)"
            }

            // Kontrola existence a stavu výrobního čísla
            _ZkontrolujStavVC(oneInputClean);

            // New rows go to the top, so row 0 is always the latest number, and its order is the
            // row count at insertion. For example, the third scan with 5 required shows "3/5".
            _browse.DataStore.Rows.InsertAt(_browse.DataStore.NewRow(), 0);
            _browse.DataStore.SetItem(0, "id", oneInputClean);
            _browse.DataStore.SetItem(0, "serial_number", oneInputClean);
            _browse.DataStore.SetItem(0, "order", _browse.DataStore.RowCount().ToString() + (_pozadovano != null ? "/" + _pozadovano.ToString() : ""));
          }
        }
      }
      if (neProslo.Count > 0) {
        Message.Warning("GatWMS023143", neProslo.ToString(", ")); //"Přebytečné hodnoty: <ProblemVstup>!"
      }
    }

    /// <summary>
    /// Vrací textový výstup VC oddělený znakem nového řádku.
    /// </summary>
    public string GetSerialNumbers() {
      StringBuilder result = new StringBuilder();
      // The loop walks from the bottom row up because rows are inserted at the top; this returns
      // the numbers in the order they were entered.
      for (int i = _browse.DataStore.RowCount() - 1; i >= 0; i--) {
        result.Append(_browse.DataStore.GetItemString(i, 0) + "\n");
      }

      // Trim removes the trailing newline added after the last number.
      return result.ToString().Trim();
    }

    /// <summary>
    /// Kontroluje, jestli je dané VC ve stavu.
    /// </summary>
    private void _ZkontrolujStavVC(string serialNumber) {
      if (_kontrolaStavu != default(KontrolaStavuVC)) {
        string sql = @"SELECT isnull(r.cislo_nonsubjektu,0) rozpad
FROM lcs.vyrobni_cislo vc
LEFT OUTER JOIN lcs.stav_sk_rozpad r on r.sklad = " + Format.ToSql(Sklad) + @" and r.vyrobek = vc.cislo_subjektu and r.pocet_stav > 0
WHERE vc.zdroj = " + Format.ToSql(_zbozi) + " and vc.reference_subjektu = " + Format.ToSql(serialNumber);
        // -1 means no serial number row was found for this item. Because of isnull, 0 means no
        // warehouse breakdown row with positive stock.
        int stav = SqlSelect.GetInt32(sql, -1);
        if (stav < 0) {
          Message.Error("GatWMS023145", serialNumber, SqlSelect.GetReference(_zbozi));
          //"Výrobní číslo [<TID>] pro zboží [<Masters>] nebylo nalezeno!"
        } else if (_kontrolaStavu == KontrolaStavuVC.JeStavem && stav == 0) {
          Message.Error("GatWMS023146", serialNumber, SqlSelect.GetReference(_zbozi), SqlSelect.GetReference(Sklad));
          //"Výrobní číslo [<TID>] pro zboží [<Masters>] není na skladě [<TID>]!"
        }
      }
    }
    /// <summary>
    /// Inkrementuje číslo na pozici 'position' v řetězci 'sufix' od konce.
    /// </summary>
    /// <param name="sufix">Textový řetězec.</param>
    /// <param name="position">Pozice na které je čislo k inkrementaci.</param>
    /// <returns>False, pokud už číslo nelze zvýšit.</returns>
    private static bool _IncrementNumber(ref string sufix, int position) {
      bool result;
      char[] charArray = sufix.ToCharArray();
      // This expects a decimal digit at each position being incremented.
      int number = Convert.ToInt32(charArray[position].ToString()) + 1;
      // Overflow of the leftmost digit means the whole range is used up. For example, "999" cannot
      // go higher.
      if (number > 9 && position == 0) {
        result = false;
      } else {
        result = true;
        // A carry sets the digit to 0 and increments the digit to its left, so "099" becomes
        // "100".
        if (number > 9) {
          charArray[position] = Convert.ToChar(0.ToString());
          sufix = new string(charArray);

          result = _IncrementNumber(ref sufix, position - 1);
        } else {
          charArray[position] = Convert.ToChar(number.ToString());
          sufix = new string(charArray);

        }
      }
      return result;
    }
    #endregion
  }
}

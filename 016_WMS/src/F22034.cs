/*
 * Sets a default location for selected goods by running a server function on the chosen goods
 * subjects. The location comes from KEY_OS_MISTO2, else KEY_OS_MISTO1, both passed for example by
 * F22001's shortcut, else from a picker; goods come from KEY_OS_ZBOZI or from a multi-select whose
 * handler keeps _Zbozi in step with the user's choices. The round repeats while "function_repeat"
 * is on and goods were selected, and loading always ends by throwing FSilentException.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using Base;

using XmlCommunicator;


namespace WMS {
  /// <summary>
  /// WMS funkce pro nastavení implicitního umístění pro vybrané zboží.
  /// </summary>
  internal class F22034 : FFunction {
    #region variables

    /// <summary>
    /// Goods subject numbers gathered for the current round; a fresh list is made on each pass.
    /// </summary>
    private ArrayList _Zbozi;
    #endregion

    #region Constructor

    public F22034(FunctionInfo fi, Hashtable param) : base(fi, param) {
    }

    #endregion

    protected override void BeforeLoadFunction() {
      base.BeforeLoadFunction();
      // Note: ask_before is true when the parameter is "A", while show_info is
      // true when its parameter is "N".
      bool ask_before = Params.GetStringValue("ask_before", "N") == "A";
      bool show_info = Params.GetStringValue("show_result_info", "N") == "N";

      bool function_repeat = Params.GetStringValue("function_repeat", "N") == "A";

      do {
        this._Zbozi = new ArrayList();
        int sklad;
        string sklad_refer;

        // A positive KEY_OS_MISTO2 takes precedence over KEY_OS_MISTO1; each reference text is
        // read alongside its value.
        if (Parametry.Contains("KEY_OS_MISTO2") && Base.Others.ConvertToInt(Parametry["KEY_OS_MISTO2"], 0) > 0) {
          sklad = Base.Others.ConvertToInt(Parametry["KEY_OS_MISTO2"], 0);
          sklad_refer = Parametry["KEY_OS_MISTO2_REFER"].ToString();
        } else if (Parametry.Contains("KEY_OS_MISTO1") && Base.Others.ConvertToInt(Parametry["KEY_OS_MISTO1"], 0) > 0) {
          sklad = Base.Others.ConvertToInt(Parametry["KEY_OS_MISTO1"], 0);
          sklad_refer = Parametry["KEY_OS_MISTO1_REFER"].ToString();
        } else {
          sklad = Globals.VyberPozice(Base.Message.GetMessage("Výběr implicitního umístění"), out sklad_refer);
        }
        // No location, e.g. a cancelled picker, ends the function silently.
        if (sklad == 0) {
          throw new FSilentException();
        }
        if (Parametry.Contains("KEY_OS_ZBOZI") && Base.Others.ConvertToInt(Parametry["KEY_OS_ZBOZI"], 0) > 0) {
          _Zbozi.Add(Base.Others.ConvertToInt(Parametry["KEY_OS_ZBOZI"], 0));
        } else {
          FMultiSelect.FCreateConfig config = new FMultiSelect.FCreateConfig(Finfo, "get_zdroj_zbozi");
          config.Dimension = WMSTextBoxesEnum.zbozi;
          config.Nadpis = Base.Message.GetMessage("Výběr zboží");
          using (FMultiSelect select = new FMultiSelect(config)) {
            select.OnItemSelectBefore += new FMultiSelect.OnItemSelectedHandler(this._OnItemSelectBefore);
            select.GetDocuments();
          }
        }
        // A round with no goods selected stops the repeat loop.
        if (this._Zbozi.Count > 0 && sklad > 0) {
          try {
            // With ask_before off the question is skipped; otherwise only the first answer (Yes,
            // index 0) proceeds.
            if (!ask_before || QuestionForm.Show(Base.Message.AnoNe, 0, Base.Message.GetMessage("Nastavit implicitní umístění {0} pro vybrané zboží?",sklad_refer)) == 0) {
              // The goods subjects go in as subject IDs and the location as parameter "misto"; the
              // result is not examined.
              XMLRunArgs args = new XMLRunArgs(22980, 343);
              args.SupressSuccessMsg = !show_info;
              args.ClassID = 343;
              int[] items = new int[this._Zbozi.Count];
              _Zbozi.CopyTo(0, items, 0, items.Length);
              args.SubjectID.AddRange(items);
              args.Parametry.Add("misto", sklad);
              XmlResult res;
              XML.RunFunction(args, out res);
            }
          } catch (Exception e) {
            // Errors are reported and the loop carries on to the next round when repeating.
            Globals.CatchEx(e);
          }
        } else {
          function_repeat = false;
        }
      } while (function_repeat);
      throw new FSilentException();
    }
    /// <summary>
    /// Looks up the moved row's goods by its "_zbozi" column and first column, then adds or removes
    /// that subject number so _Zbozi mirrors the selected list.
    /// </summary>
    private void _OnItemSelectBefore(FMultiSelect sender, ref FMultiSelect.ItemMovedArgs e) {
      Globals.ZboziInfoArgs args;
      Globals.GetZboziInfo(Convert.ToInt32(e.RowToMove["_zbozi"]), Convert.ToInt32(e.RowToMove[0]), Globals.TypMerneJednotky.Zakladni, out args, "", Finfo.Funkce);
      if (e.MoveDirection == FMultiSelect.MoveDirection.Add) {
        _Zbozi.Add(args.CisloSubjektu);
      } else {
        _Zbozi.Remove(args.CisloSubjektu);
      }

    }

 

  }
}

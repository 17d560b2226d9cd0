/*
 * Attaches a chosen transport device as the target location of an existing in-progress WMS
 * document and hands it to a follow-up move function. ProcessParametres accepts only target type
 * "T", lets the user pick the device into _Pozice, reads the follow-up function number into
 * _FunkceProPresun and binds the document to the info query. On OK both values are written to the
 * document, the follow-up function can be launched on it, and the form closes. New documents are
 * never created here.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using Base;
using Base.Trace;

using BarCodeScanner;

using XmlCommunicator;


namespace WMS {
  /// <summary>
  /// WMS функция для выполнения функции перемещения на предварительное (чтобы потом можно было переложить)
  /// </summary>
  internal class F22022 : FInfo{
    #region Variables

    /// <summary>
    /// Follow-up function number from "funkce_pro_presun"; 0 means none is configured.
    /// </summary>
    private int _FunkceProPresun=0;
    /// <summary>
    /// Selected transport device; stays 0 when the user picks none.
    /// </summary>
    private int _Pozice=0;
    #endregion



    #region Constructor

    public F22022(FunctionInfo fi, Hashtable ht):base(fi,ht){
    }
    #endregion


		protected override void BtnOK_Click() {
      // The form closes in every case: after a failed update, after declining, or after launching
      // the follow-up function.
      if (this._UpdateNewDocumentWMS()) {
        if (QuestionForm.Show(Base.Message.AnoNe, 0,
                             Base.Message.GetMessage("Přejete si spustit návaznou funkci nyní?")) == 0) {
          Hashtable ht;
          // Launches the first module function whose number matches, opening it on this WMS
          // document without searching in-progress documents.
          foreach (FunctionInfo func in Cache.ModulFIs) {
            if (func.Funkce == _FunkceProPresun) {
              ht = new Hashtable();
              ht.Add(HT_KEY_DOKLAD_WMS, DokladWMSArgs.DokladWMS);
              ht.Add(HT_KEY_FIND_IN_PROCESS_DOCUMENTS, false);
              FModul.MenuAction(func, ht);
              break;
            }
          }
        }
      }
			base.Close();
		}


		protected override void ConfigRozpracovane(ref FSelect.Config config) {
			config.Buttons = FSelect.ButtonsEnum.OkStorno;
		}

		protected override int CreateNewWmsDocument(Globals.DokladWMSArgs dokladArgs) {
      // Only existing in-progress documents are usable; asking for a new one always throws.
      throw new FFunctionException("Neexistují žádné rozpracované doklady pro tuto funkci.");
		}

    protected override bool ShowInputBox() {
      return false;
    }

    protected override bool ShowButtons() {
      return true;
    }

    protected override void ProcessParametres(Hashtable ht) {
      // Any target type other than "T", including the empty default, aborts the function.
      switch (this.Params.GetStringValue("typ_cil_umisteni", "")) {
        case "T":
          this._Pozice = this.SelectPrepravniZarizeni(Base.Message.GetMessage("Výběr přepravního zařízení"));
          this.SetSqlParam(":misto", _Pozice);
          break;
        default:
          throw new FFunction.FFunctionException("Funkce nepodporuje v konfiguraci zvolený typ cílového umistění.");
      }

      // With no device chosen the follow-up function is not read and the view is not refreshed, so
      // a later OK updates nothing.
      if (this._Pozice > 0) {
        _FunkceProPresun = this.Params.GetInt32Value("funkce_pro_presun", 0);
        if (_FunkceProPresun > 0) {
          FunctionParams fp = new FunctionParams(_FunkceProPresun);
          // The follow-up function's own "prepravni_zarizeni" parameter is checked; "A" in any
          // letter case is refused.
          if (fp.GetStringValue("prepravni_zarizeni", "").ToUpper() == "A") {
            throw new FFunctionException("V konfiguraci funkce je navázána funkce, jež podporuje přepravní zařízení!");
          }
        }

        string Parameter = this.GetParameterName();
        SetSqlParam(Parameter, this.DokladWMSArgs.DokladWMS);
        RefreshVisibleTabPage();
      }
    }

    protected override int InfoClassNumber() {
      return 22264;
    }
    protected override string GetParameterName() {
      return ":wms_doklad";
    }
    protected override int GetParameterValue(string barcode, BarCodeTypes CodeType) {
      // Ignores the barcode and always returns the current WMS document.
      return this.DokladWMSArgs.DokladWMS;
    }

    private bool _UpdateNewDocumentWMS() {
      bool result = false;
      // Requires both a device and a follow-up function; the document's args are refreshed only
      // after a successful insert/update, and true is returned only then.
      if (this._Pozice > 0 && _FunkceProPresun > 0) {
        int dokladWMS;

        if (Globals.InsertUpdateDokladWMS(new Globals.DokladWMSArgs() { FunkceWMS = _FunkceProPresun
                                  , DokladWMS=this.DokladWMSArgs.DokladWMS
                                  , Umisteni2 = this._Pozice
                                  }, out dokladWMS)) {
          DokladWMSArgs.Refresh();
          result = true;
        }
      }
      return result;
    }
  }
}

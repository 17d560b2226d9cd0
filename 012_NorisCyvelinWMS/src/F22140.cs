/*
 * Guides a terminal user through picking a production order, optionally a machine, and linking the
 * order to the user and their production employee card, then optionally to an
 * unfinished-production package or a new-packaging function. Inicializace clears the user's
 * earlier order link and opens the order selection. Every later step runs from
 * ZpracujUdalostComeBack, which matches the flow key of the form that returned and opens the next
 * form. The chosen order and machine are kept in _vp and _stroj between steps, and FuserData hands
 * the order to the select queries. Parameters kontrola_stroje, funkce_nove_baleni and
 * kontrola_nedokoncene_vyroby decide which optional steps run; when a step yields no next form,
 * the function closes.
 */
using System;
using System.Collections.Generic;
using Swift;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
   [Serializable]
   public class F22140 : FFunction
   {
      /// <summary>
      /// Production order chosen in the first selection; 0 means none yet, and FuserData adds it
      /// only when it is above 0.
      /// </summary>
      int                _vp = 0;
      /// <summary>
      /// Workplace chosen as the machine; set only when kontrola_stroje is "A" and the machine
      /// selection was confirmed.
      /// </summary>
      int                _stroj = 0;

      /// <summary>
      /// Flow keys given to each opened form and matched again in ZpracujUdalostComeBack when that
      /// form returns.
      /// </summary>
      const string BUT_OK = "BUT_OK";
      const string SELECT_PODKLAD = "SelectPodklad";
      const string SELECT_STROJ = "SelectStroj";
      const string DOTAZ_NA_ZMENU_STROJE = "DotazNaZmenuStroje";
      const string NEDOKONCENA_VYROBA = "NedokoncenaVyroba";
      const string FUNKCE_NOVE_BALENI = "FunkceNoveBaleni";
      /// <summary>
      /// Relation number linking an order to the user; Inicializace deletes rows of this same
      /// relation number, written as a literal.
      /// </summary>
      const int C_UZIVATEL = 24935;
      
      public F22140(int
         cislo,
         int
         sklad,
         int
         uzivatel,
         int
         modul,
         Dictionary<KontextKeys,
         object>
         kontext) : base(cislo, sklad, uzivatel, modul, kontext)
      { }

      /// <summary>
      /// Builds a plain body of two empty spacer labels and one OK button, with code scanning
      /// switched off and focus placed on OK.
      /// </summary>
      protected override void Finalizace()
      { MakePanels(false);
        Body.AddChildControl(new Label(""));
        Body.AddChildControl(new Label(""));
        var buttons = new Buttons(Swift.DirectionType.Horizontal);
        var okButton = new Button(BUT_OK, "OK");
        buttons.AddChildControl(okButton);
        Body.AddChildControl(buttons);
        TriggerCodeScanned = false;
        FocusedObject = okButton;
      }

      /// <summary>
      /// Removes every relation 24935 row that points at this user before the order list opens, so
      /// afterwards the user is linked only to the order assigned in this run.
      /// </summary>
      protected override SwiftForm Inicializace()
      { string sql = "delete lcs.vztahysubjektu where cislo_vztahu = 24935 and cislo_vztaz_subjektu = " + Format.ToSql(Uzivatel);
        SqlSelect.ExecuteNonQuery(sql);
        return _SelectVyrobniPrikaz();
      }

      /// <summary>
      /// Adds the current order under the key vyrobni_prikaz, the name the machine and
      /// unfinished-production queries use as their :vyrobni_prikaz parameter.
      /// </summary>
      public override KeyValueList FuserData()
      { var result = base.FuserData();
        if (_vp > 0)
          result.Reset("vyrobni_prikaz", _vp);
        return result;
      }

      /// <summary>
      /// The query comes from the select_podklad parameter when it is set; otherwise the built-in
      /// query lists orders in the user's department and this stock, limited to sequence numbers up
      /// to 2 and sorted by the third column.
      /// </summary>
      SwiftForm _SelectVyrobniPrikaz()
      { string sql = GetParametr("select_podklad", "");
        if (String.IsNullOrEmpty(sql))
          sql = "SELECT DISTINCT po.cislo_subjektu\r\n" +
              ",po.reference_subjektu AS [VP]\r\n" +
              ",po.poradi AS [Poř.]\r\n" +
              ",kks.nazev_subjektu AS [Výrobek]\r\n" +
              ",wp.nazev_subjektu AS [Pracoviště]\r\n" +
              "FROM lcs.product_order_poradi_view po\r\n" +
              "JOIN lcs.product_order ppo ON ppo.cislo_subjektu = po.cislo_subjektu\r\n" +
              "LEFT OUTER JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = ppo.source\r\n" +
              "JOIN lcs.zamestnanci z ON po.department = z.utvar AND z.cislo_subjektu = :userid\r\n" +
              "JOIN lcs.workplace wp ON wp.cislo_subjektu = po.workplace\r\n" +
              "WHERE po.poradi <= 2\r\n" +
              "AND po.stock = :sklad\r\n" +
              "ORDER BY 3";
        var config = new SelectForm.Config
        { AlwaysShowDialog = true,
          RowFilter = true,
          AllowBarCodeRead = true,
          Buttons = SelectForm.ButtonsEnum.OkStorno,
          UserData = FuserData(),
          SelectFirstRow = false,
          Code = sql,
          Nadpis = "Výběr výrobního příkazu"
        };
        return new SelectForm(Sklad, Uzivatel, SELECT_PODKLAD, config);
      }

      /// <summary>
      /// The default query offers every workplace sharing the department and parent workplace of
      /// the order's operation workplace, each with its standard operations, which is why DISTINCT
      /// is used.
      /// </summary>
      SwiftForm _SelectStroj()
      { string sql = GetParametr("select_stroj", "");
        if (String.IsNullOrEmpty(sql))
          sql =
            "SELECT DISTINCT wp2.cislo_subjektu\r\n" +
            ",wp2.reference_subjektu AS 'Stroj'\r\n" +
            ",wp2.nazev_subjektu AS 'Název'\r\n" +
            ",so.nazev_subjektu AS 'Std. Operace'\r\n" +
            "FROM lcs.product_order po\r\n" +
            "JOIN lcs.product_order_operation poo1 ON poo1.product_order = po.cislo_subjektu\r\n" +
            "JOIN lcs.workplace wp1 ON wp1.cislo_subjektu = poo1.workplace\r\n" +
            "JOIN lcs.workplace wp2 ON wp2.department = wp1.department AND wp2.parent_workplace = wp1.parent_workplace\r\n" +
            "LEFT OUTER JOIN lcs.standard_mfr_operations so ON so.workplace = wp2.cislo_subjektu\r\n" +
            "WHERE po.cislo_subjektu = :vyrobni_prikaz\r\n" +
            "ORDER BY 2";
        var config = new SelectForm.Config
        { AlwaysShowDialog = true,
          RowFilter = true,
          AllowBarCodeRead = true,
          Buttons = SelectForm.ButtonsEnum.OkStorno,
          UserData = FuserData(),
          SelectFirstRow = false,
          Code = sql,
          Nadpis = "Výběr stroje"
        };
        return new SelectForm(Sklad, Uzivatel, SELECT_STROJ, config);
      }

      /// <summary>
      /// Reads the workplace on the order's operation and compares it with the chosen machine; on a
      /// match the order is assigned straight away, otherwise a yes/no question asks whether to
      /// switch the order's machine.
      /// </summary>
      SwiftForm _DotazNaZmenuStroje()
      { SwiftForm result = null;
        string sql = 
          "select poo.workplace from lcs.product_order po\r\n" +
          "join lcs.product_order_operation poo on poo.product_order = po.cislo_subjektu\r\n" +
          "where po.cislo_subjektu = " + Format.ToSql(_vp);
        int wp = SqlSelect.GetInt32(sql);
        if (wp != _stroj)
        { string message =
          $"Vybraný stroj '{SqlSelect.GetName(_stroj)}' se liší od stroje na výrobním příkazu '{SqlSelect.GetName(wp)}'.\r\n" +
          $"Chcete provést záměnu stroje na výrobním příkazu '{SqlSelect.GetReference(_vp)}'?";
          result = new QuestionForm(Sklad, Uzivatel, "Dotaz", message, DOTAZ_NA_ZMENU_STROJE);
        }
        if (result == null)
          result = _PriradVyrobniPrikaz();
        return result;
      }

      /// <summary>
      /// Links the order to the user (relation 24935), then replaces any employee-card link on the
      /// order (relation 24936) with the user's production card whose activity tracking is empty or
      /// 'A'. A missing card only gives a warning, and the order stays linked to the user.
      /// </summary>
      SwiftForm _PriradVyrobniPrikaz()
      { SwiftForm result = null;
        SqlSelect.AddDynamicRelation(_vp, Uzivatel, C_UZIVATEL, RelationSide.Master);
        string sql = "delete lcs.vztahysubjektu where cislo_vztahu = 24936 and cislo_subjektu = " + Format.ToSql(_vp);
        SqlSelect.ExecuteNonQuery(sql);
        sql = 
          "select kzv.cislo_subjektu\r\n" +
          "from lcs.karta_zam_vyroba kzv\r\n" +
          "left outer join lcs.uda_karta_zam_vyroba ukzv on ukzv.cislo_subjektu = kzv.cislo_subjektu\r\n" +
          "join lcs.karta_zam kz on kz.cislo_subjektu = kzv.karta_zamestnance\r\n" +
          "where isnull(ukzv.evidence_cinnosti, 'A') = 'A' and kz.uzivatel = " + Format.ToSql(Uzivatel);
        int kart = SqlSelect.GetInt32(sql);
        if (kart > 0)
          SqlSelect.AddDynamicRelation(_vp, kart, 24936, RelationSide.Master);
        else
          Message.Warning("Přihlášený uživatel nemá vytvořenou Kartu zaměstnance pro výrobu.");
        // With funkce_nove_baleni at 0 no form is returned, so the comeback handler closes the
        // function; with a positive value the unfinished-production check may come first.
        int funkceNoveBaleni = Convert.ToInt32(GetParametr("funkce_nove_baleni", "0"));
        if (funkceNoveBaleni > 0)
        { string kontrolaNV = GetParametr("kontrola_nedokoncene_vyroby", "N");
          if (GetParametr("kontrola_nedokoncene_vyroby", "N") != "N")
          { var nv = _SelectNedokoncenaVyroba(kontrolaNV);
            // The unfinished-production list is shown only when it has rows; an empty list falls
            // through to the new-packaging function.
            if (nv.DataStore.RowCount() > 0)
              result = nv;
          }
          if (result == null)
            result = _NoveBaleni();
        }
        return result;
      }

      /// <summary>
      /// Lists packages for the order's source marked as unfinished production that still hold
      /// stock above zero in the order's stock. With kontrolaNV "C" the list is narrowed to
      /// packages whose relation 24938 already points at this order; any other value other than "N"
      /// leaves this filter off.
      /// </summary>
      SelectForm _SelectNedokoncenaVyroba(string kontrolaNV)
      { string sql = 
          "SELECT DISTINCT wz.cislo_subjektu\r\n" +
          ",wz.reference_subjektu AS [ID balení]\r\n" +
          ",r.pocet_stav AS [Množství]\r\n" +
          ",sklad.reference_subjektu AS [Sklad]\r\n" +
          ",m.reference_subjektu AS [Pozice]\r\n" +
          "FROM lcs.product_order po\r\n" +
          "JOIN lcs.wms_zasilka_22 wz ON wz.zdroj = po.source\r\n" +
          "JOIN lcs.uda_wms_zasilka_22 uda_wz ON uda_wz.cislo_subjektu = wz.cislo_subjektu AND uda_wz.nedokoncena_vyroba = 'A'\r\n" +
          "JOIN lcs.stav_sk_rozpad r ON r.uz_id1 = wz.cislo_subjektu AND r.sklad = po.stock AND r.pocet_stav > 0\r\n" +
          "JOIN lcs.subjekty sklad ON sklad.cislo_subjektu = r.sklad\r\n" +
          "LEFT OUTER JOIN lcs.misto m ON m.cislo_subjektu = r.umisteni\r\n" +
          "LEFT OUTER JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 24938 AND vs.cislo_subjektu = wz.cislo_subjektu\r\n" +
          "WHERE po.cislo_subjektu = :vyrobni_prikaz \r\n";
        if (kontrolaNV == "C")
          sql += "AND po.cislo_subjektu = vs.cislo_vztaz_subjektu";
        // Rows can only be picked by barcode, and the custom button is labelled "Vynechat".
        var config = new SelectForm.Config
        { AlwaysShowDialog = true,
          RowFilter = true,
          AllowBarCodeRead = true,
          Buttons = SelectForm.ButtonsEnum.OkCustomStorno,
          ButtonCustomLabel = "Vynechat",
          OnlyBarCodeRead = true,
          SelectFirstRow = false,
          UserData = FuserData(),
          Dimension = Swift.SwiftDimension.Large,
          Code = sql,
          Nadpis = "Nedokončená výroba"
        };
        return new SelectForm(Sklad, Uzivatel, NEDOKONCENA_VYROBA, config);
      }

      /// <summary>
      /// Starts the WMS function whose number is in funkce_nove_baleni, with an empty context; its
      /// return comes back under FUNKCE_NOVE_BALENI.
      /// </summary>
      SwiftForm _NoveBaleni()
      { SwiftForm result = null;
        int funkceNoveBaleni = Convert.ToInt32(GetParametr("funkce_nove_baleni", "0"));
        if (funkceNoveBaleni > 0)
        { var kontext = new Dictionary<KontextKeys, object>();
          result = FModul.RunWmsFunction(funkceNoveBaleni, Sklad, Uzivatel, Modul, kontext, FUNKCE_NOVE_BALENI);
        }
        return result;
      }
      
      /// <summary>
      /// Sets the chosen machine's standard operation on the order's operation record through
      /// instance class 1190. Both lookups expect exactly one row; any other count is reported as
      /// an error together with the count found.
      /// </summary>
      void _ZmenaStroje()
      { string sql = "select so.cislo_subjektu from lcs.standard_mfr_operations so\r\n" +
          "where so.workplace = " + Format.ToSql(_stroj);
        Int32Array soA;
        if (1 != SqlSelect.GetInt32Array(sql, out soA))
          Message.Error("K vybranému stroji neexisuje právě 1 (ale %0) standardní operace.", soA.Count);
        sql = "select poo.cislo_nonsubjektu from lcs.product_order_operation poo\r\n" +
          "where poo.product_order = " + Format.ToSql(_vp);
        Int32Array pooA;
        if (1 != SqlSelect.GetInt32Array(sql, out pooA))
          Message.Error("K vybranému výrobnímu příkazu neexisuje právě 1 (ale %0) operace.", pooA.Count);
        using (var instance = NrsInstance.GetInstance(1190))
        { instance.Retrieve(pooA[0]);
          instance.Master.DataContainer.SetRelation(instance.Master, 0, "standard_mfr_operation", soA[0]);
          instance.Update();
        }
      }

      protected override void ZpracujUdalostBody(ref bool closed, Swift.SwiftEvent udalost,
        string objectId, Dictionary<string, Control> dic, Datastore inputParams,
        ref SwiftKeyValueList outputParams, ref Swift.SwiftForm newForm)
      { switch (udalost)
        {case Swift.SwiftEvent.button_clicked:
           closed = true;
           // Every button click sets closed; OK needs nothing more, and other buttons are passed
           // to the base handler.
           switch (objectId)
           { case BUT_OK:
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
      }

      protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref Swift.SwiftForm newForm)
      { switch (flowKey)
        { case SELECT_PODKLAD:
            if (!inputParams.GetBoolean("canceled"))
            { _vp = inputParams.GetInt32("value");
              // With kontrola_stroje "A" the machine must be chosen first; the break skips
              // assigning the order until that check is done.
              if (GetParametr("kontrola_stroje", "N") == "A")
              { newForm = _SelectStroj();
                break;
              }
              newForm = _PriradVyrobniPrikaz();
            }
            break;
          case SELECT_STROJ:
            if (!inputParams.GetBoolean("canceled"))
            { _stroj = inputParams.GetInt32("value");
              newForm = _DotazNaZmenuStroje();
            }
            break;
          case DOTAZ_NA_ZMENU_STROJE:
            // "yes" changes the order's operation to the chosen machine's standard operation and
            // then assigns the order; any other answer reopens the machine selection.
            if (inputParams["answer"].ToString() == "yes")
            { _ZmenaStroje();
              newForm = _PriradVyrobniPrikaz();
            }
            else
              newForm = _SelectStroj();
            break;
          case NEDOKONCENA_VYROBA:
            if (!inputParams.GetBoolean("canceled"))
            { var udalost = (Swift.SwiftEvent)inputParams.Get("udalost", null);
              int nvWms = inputParams.GetInt32("value");
              // For row_customed the package is not linked and the new-packaging function runs
              // instead; for any other event the chosen package gets relations 24938 and 24937 to
              // the order, and with no new form the function then closes.
              if (udalost != Swift.SwiftEvent.row_customed)
              {
              SqlSelect.AddDynamicRelation(_vp, nvWms, 24938, RelationSide.Slave);
              SqlSelect.AddDynamicRelation(_vp, nvWms, 24937, RelationSide.Slave);
              }
              else
                newForm = _NoveBaleni();
            }
            break;
          case FUNKCE_NOVE_BALENI:
            // ignore
            break;
          default:
            base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
            break;
        }
        // A step that opens no further form, including a cancelled selection, closes the whole
        // function.
        if (newForm == null)
          closed = true;
      }
      
      protected override CloseDialog CloseDialogForm()
      { return null;
      }
   }
}

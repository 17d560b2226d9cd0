using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS {
  /// <summary>
  /// Zobrazuje okno, na kterem může operátor potvrdit konkrétní podobu masky výrobního čísla
  /// (server twin of the client's FMaskSelectVC): one button per mask variant, the chosen mask
  /// goes back as "maska" under the flow key "vyber_masky_vc".
  /// </summary>
  [Serializable]
  public class FMaskSelectVC : QuestionForm {
    /// <summary>
    /// obsahuje jednotlivé varianty vypočtených výrobních čísel
    /// </summary>
    private List<string> _MaskVariants = new List<string>();

    public FMaskSelectVC(int sklad, int uzivatel, string vyrobniCislo)
      : base(sklad, uzivatel, "Výběr masky pro " + vyrobniCislo, null, DirectionType.Vertical, "vyber_masky_vc") {
      _Rozkladani(vyrobniCislo);
      for (int i = 0; i < _MaskVariants.Count; i++)
        AddButton(_MaskVariants[i], "mask" + i);
      AddButton(Message.GetMessage("GatWMS022829"), "cancel");
      FocusedObject = GetFirstButton();
    }

    /// <summary>
    /// Na zaklade vyrobniho cisla vypocite jednotlive varianty masek: each variant masks one run of
    /// digits with '#', the rightmost run first ("AB12-345" gives "AB12-###", then "AB##-345").
    /// </summary>
    private void _Rozkladani(string vc) {
      MatchCollection mc = Regex.Matches(vc ?? "", "([0-9]+)");
      for (int i = mc.Count - 1; i >= 0; i--)
        _MaskVariants.Add(vc.Substring(0, mc[i].Index) + "".PadRight(mc[i].Value.Length, '#') + vc.Substring(mc[i].Index + mc[i].Value.Length));
    }

    protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectID, Dictionary<String, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm) {
      base.ZpracujUdalostBody(ref closed, udalost, objectID, dic, inputParams, ref outputParams, ref newForm);
      if (udalost == SwiftEvent.button_clicked && objectID.StartsWith("BUT_mask"))
        outputParams.Reset("maska", _MaskVariants[Convert.ToInt32(objectID.Substring(8))]);
    }
  }
}

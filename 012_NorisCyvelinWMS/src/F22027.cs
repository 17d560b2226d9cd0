/*
 * Replaces the rich box rules of F22002 with a plain per-field mapping. Each listed field gets
 * text only when its matching ZIA flag is "A". Source documents are accepted only for class 214,
 * shown in a single panel.
 */
using System;
using System.Collections.Generic;
using Swift;

namespace Noris.Cyvelin.WMS
{
  [Serializable]
  public class F22027 : F22002
  {
    public F22027(int cislo, int sklad, int uzivatel, int modul,
      Dictionary<KontextKeys, object> kontext)
      : base(cislo, sklad, uzivatel, modul, kontext)
    {
    }

    /// <summary>
    /// Does not call the F22002 event, so _defaultMode and its parameters have no effect here.
    /// Fields not listed keep whatever BaseDefaults set, and listed fields are always overwritten,
    /// including back to false.
    /// </summary>
    protected override void TabSber_SetRichBoxEvent(FormTabPage sender, RichBox rb)
    {
      BaseDefaults(sender.ZIA, rb);
            switch (rb.Key)
            {
              case SwiftDimension.RICHBOX_UMISTENI_1:
                rb.HasText = sender.ZIA.PovinneUmisteni == "A";
                break;
              case SwiftDimension.RICHBOX_REGISTRACNI_CI:
                rb.HasText = sender.ZIA.PovinneVyrobniCislo == "A";
                break;
              case SwiftDimension.RICHBOX_SARZE_SPECIAL:
                rb.HasText = sender.ZIA.PovinneVyrobniSarze == "A";
                break;
              case SwiftDimension.RICHBOX_MJ_SPECIAL:
                rb.HasText = sender.ZIA.PovinneMjSpecial == "A";
                break;
              case SwiftDimension.RICHBOX_CENA_ZA_1MJ:
                rb.HasText = sender.ZIA.PovinnaCenaZaJednotku == "A";
                break;
              case SwiftDimension.RICHBOX_VARIANTA:
                rb.HasText = sender.ZIA.PovinnaVarianta == "A";
                break;
              case SwiftDimension.RICHBOX_ZAKAZKA:
                rb.HasText = sender.ZIA.PovinnaZakazka == "A";
                break;
              case SwiftDimension.RICHBOX_JAKOST:
                rb.HasText = sender.ZIA.PovinnaJakost == "A";
                break;
              case SwiftDimension.RICHBOX_EXPIRACE:
                rb.HasText = sender.ZIA.PovinnaExpirace == "A";
                break;
              case SwiftDimension.RICHBOX_UDAJ_NAV_ZAKAZKY_1:
                rb.HasText = sender.ZIA.PovinneUzId1 == "A";
                break;
              case SwiftDimension.RICHBOX_UDAJ_NAV_ZAKAZKY_2:
                rb.HasText = sender.ZIA.PovinneUzId2 == "A";
                break;
            }
    }

    protected override bool VybiratPodklad(ref string reference, ref bool multiPanel, ref string sqlCode)
    {
      bool ret = false;
      // Only class 214 is accepted, without the multi-panel picker. sqlCode is left as it is, and
      // every other class returns false.
      switch (PodkladClassNumber)
      {
        case 214:
          multiPanel = false;
          ret = true;
          break;
      }
      return ret;
    }
  }
}

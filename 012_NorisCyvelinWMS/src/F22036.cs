/*
 * Extends F22002 with a "pure dimensions" mode. When pouze_ciste_dimenze is "A" and vychystani is
 * "N", any field that F22002 enabled but whose ZIA flag does not mark it as required is hidden
 * again. Classes 212 and 214 are accepted as single-panel source documents, and both the document
 * tab and the rozdil tab appear only when PodkladClassNumber is above zero.
 */
using System;
using System.Collections.Generic;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
  [Serializable]
  public class F22036 : F22002
  {
    public F22036(int cislo, int sklad, int uzivatel, int modul,
      Dictionary<KontextKeys, object> kontext)
      : base(cislo, sklad, uzivatel, modul, kontext)
     {
    }

    protected override void TabSber_SetRichBoxEvent(FormTabPage sender, RichBox rb)
    {
      // The base rules run first, so the filter below can only switch fields off, never on. For
      // example, a locked Zakazka field with PovinnaZakazka "N" loses its text here.
      base.TabSber_SetRichBoxEvent(sender, rb);

        // The filter applies only to pure-dimension mode without picking. Other parameter
        // combinations keep the F22002 result unchanged.
        if (GetParametr("pouze_ciste_dimenze", "N") == "A" && GetParametr("vychystani", "N") == "N")
        {
        switch (rb.Key)
        {
          case SwiftDimension.RICHBOX_UMISTENI_1:
                    if (sender.ZIA.PovinneUmisteni != "A")
              rb.HasText = false;
            break;
          case SwiftDimension.RICHBOX_REGISTRACNI_CI:
                    if (sender.ZIA.PovinneVyrobniCislo != "A")
              rb.HasText = false;
            break;
          case SwiftDimension.RICHBOX_SARZE_SPECIAL:
                    if (sender.ZIA.PovinneVyrobniSarze != "A")
              rb.HasText = false;
            break;
          case SwiftDimension.RICHBOX_MJ_SPECIAL:
                    if (sender.ZIA.PovinneMjSpecial != "A")
              rb.HasText = false;
            break;
            case SwiftDimension.RICHBOX_CENA_ZA_1MJ:
                    if (sender.ZIA.PovinnaCenaZaJednotku != "A")
              rb.HasText = false;
            break;
            case SwiftDimension.RICHBOX_VARIANTA:
                    if (sender.ZIA.PovinnaVarianta != "A")
              rb.HasText = false;
            break;
            case SwiftDimension.RICHBOX_ZAKAZKA:
                    if (sender.ZIA.PovinnaZakazka != "A")
              rb.HasText = false;
            break;
            case SwiftDimension.RICHBOX_JAKOST:
                    if (sender.ZIA.PovinnaJakost != "A")
              rb.HasText = false;
            break;
            case SwiftDimension.RICHBOX_EXPIRACE:
                    if (sender.ZIA.PovinnaExpirace != "A")
              rb.HasText = false;
            break;
            case SwiftDimension.RICHBOX_UDAJ_NAV_ZAKAZKY_1:
                    if (sender.ZIA.PovinneUzId1 != "A")
              rb.HasText = false;
            break;
            case SwiftDimension.RICHBOX_UDAJ_NAV_ZAKAZKY_2:
                    if (sender.ZIA.PovinneUzId2 != "A")
              rb.HasText = false;
            break;
        }
      }
    }

    protected override bool VybiratPodklad(ref string reference, ref bool multiPanel, ref string sqlCode)
    {
      bool ret = false;
      // Classes 212 and 214 are accepted in a single panel, without the multi-panel picker, which
      // also drops the 1188, 1190, 479, 211 and -214 cases of F22002.
      switch (PodkladClassNumber)
      {

        case 212:
        case 214:
          multiPanel = false;
          ret = true;
          break;
      }
      return ret;
    }

    /// <summary>
    /// Vrací název systémového číselníku, kde je kód je_vydano_rezervace
    /// </summary>
    protected override string JeVseVydanoCode()
    {
      return "je_vydano_rezervace";
    }

    protected override bool ShowTabDoklad()
    {
      // When podklad is zero or below, both tabs are hidden.
      return PodkladClassNumber > 0;
    }

    protected override bool ShowTabRozdil()
    {
      return PodkladClassNumber > 0;
    }
  }
}

using Noris.Cyvelin.WMS;
using Noris.Srv;

namespace Noris.Cyvelin.Honeywell
{
  public class ParsovaniCarovehoKoduFuncExt : IFunctionExtender
  {
    private ParsovaniCarovehoKoduCwl _Cwl;

    public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
    {
      _Cwl = sender as ParsovaniCarovehoKoduCwl;
      _Cwl.BeforeBarCodeParseEvent += _Cwl_BeforeBarCodeParseEvent;
    }

    private void _Cwl_BeforeBarCodeParseEvent(object sender, ParsovaniCarovehoKoduCwl.BeforeBarCodeParseArgs e)
    {
      if (e.IsGS1)
      { // feat:79868 odstranění zbytečného prázdného dokladu v příjemce při naskenování IPL2
        // feat:85256 LOT se automaticky neplní, protože je to potom problém v OŘ při jedné zásilce a více lotech v rámci jednoho LU

        _Cwl.ParseGS1(e.BarCode, e.BarCodeParts);

        // A missing or blank load unit is filled from the parcel value, when one is present.
        if (!e.BarCodeParts.ContainsKey(WMSTextBoxesEnum.LoadUnit) || string.IsNullOrWhiteSpace(e.BarCodeParts[WMSTextBoxesEnum.LoadUnit]))
        {
          // Pokud není vyplněna LU, naplní se hodnotou zásilky
          if (e.BarCodeParts.ContainsKey(WMSTextBoxesEnum.Parcel) && !string.IsNullOrWhiteSpace(e.BarCodeParts[WMSTextBoxesEnum.Parcel]))
            e.BarCodeParts[WMSTextBoxesEnum.LoadUnit] = e.BarCodeParts[WMSTextBoxesEnum.Parcel];
        }

        // musím vypnout standardní zpracovávání čárového kódu
        // protože se zpracovával GS1-128, který obsahuje carovy kod v carovem kodu
        e.ContinueParse = false;
      }

    }
  }

}

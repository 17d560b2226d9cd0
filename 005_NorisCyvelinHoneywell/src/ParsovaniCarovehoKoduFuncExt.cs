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
        if (!e.BarCodeParts.ContainsKey(Swift.SwiftDimension.PaletaCislo) || string.IsNullOrWhiteSpace(e.BarCodeParts[Swift.SwiftDimension.PaletaCislo]))
        {
          // Pokud není vyplněna LU, naplní se hodnotou zásilky
          if (e.BarCodeParts.ContainsKey(Swift.SwiftDimension.PackageReference) && !string.IsNullOrWhiteSpace(e.BarCodeParts[Swift.SwiftDimension.PackageReference]))
            e.BarCodeParts[Swift.SwiftDimension.PaletaCislo] = e.BarCodeParts[Swift.SwiftDimension.PackageReference];
        }

        // musím vypnout standardní zpracovávání čárového kódu
        // protože se zpracovával GS1-128, který obsahuje carovy kod v carovem kodu
        e.ContinueParse = false;
      }

    }
  }

}

/*
 * Hooks the bulk attribute-change function. On each change it reads the request from the first
 * input row: the key parsed into WMSTextBoxesEnum, the text and subject values, the warehouse
 * item, goods, WMS document, WMS item and WMS function. It then looks up that function's standard
 * function.
 */
using Noris.Cyvelin.WMS;
using Noris.Srv;
using System;

namespace Noris.Cyvelin.IXVARIA
{
	/// <summary>
	/// Extender pro C_22277 - funkce pro hromadné změna atributu pro IXVARIA.
	/// </summary>
	public class ZmenaAtributuFuncExt : IFunctionExtender
	{
		private ZmenaAtributuCwl _Cwl;

		public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
		{
			// The as cast yields null for a sender of any other type.
			_Cwl = sender as ZmenaAtributuCwl;
			_Cwl.ZmenaAtributuEvent += _Cwl_ZmenaAtributuEvent;
		}

		private void _Cwl_ZmenaAtributuEvent(object sender, Datastore inputDS, Datastore outputDS)
		{
			string key = inputDS.GetItemString(0, "key");
			// Enum.Parse here is case-sensitive and throws for a key that names no member.
			WMSTextBoxesEnum actualKey = (WMSTextBoxesEnum)Enum.Parse( typeof(WMSTextBoxesEnum), key );
			string text_value = inputDS.GetItemString(0, "text_value");
			int subject_value = inputDS.GetItemInt32(0, "subject_value", 0);
			int sklad_polozka = inputDS.GetItemInt32(0, "sklad_polozka", 0);
			int zbozi = inputDS.GetItemInt32(0, "zbozi", 0);
			int wms_doklad = inputDS.GetItemInt32(0, "wms_doklad", 0);
			int wms_polozka = inputDS.GetItemInt32(0, "wms_polozka", 0);
			int wms_funkce = inputDS.GetItemInt32(0, "wms_funkce", 0);
			WMSFunkce stdFunkce = (WMSFunkce)SqlSelect.GetAttributeInt32(22257, wms_funkce, "standardni_funkce", false);
		}
	}
}

/*
 * Sets the operator chosen in the parameters on each selected WMS record whose state is Z, and
 * warns about and skips any other record. CheckParams requires an operator above zero.
 */
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
	// Cilova WMS funkce ..

	/// <summary>
	/// ZmenaOperatoraCwl
	/// </summary>
	class ZmenaOperatoraCwl: NrsCowley
	{
		/// <summary>
		/// ZmenaOperatora
		/// </summary>
		public void ZmenaOperatora()
		{
			NrsInstance myWms = (NrsInstance)NrsInstance.GetInstance(RecordNumbersClassNumber);
			int operator_ = this.Params.GetItemInt32(0, "operator", 0);


			foreach (int cislo in RecordNumbers)
			{
				// One instance is reused, so each record is retrieved before it is read and
				// updated.
				myWms.Retrieve(cislo);
				// A missing state reads as R, so such a record is skipped as well.
				string stav = myWms.Master.GetItemString(0, "stav", "R");
				if (stav != "Z")
				{
					Message.WarningWithContext(RecordNumbersClassNumber, 0, cislo, "GatWMS022233");
					continue;
				}

				myWms.DataContainer.SetRelation(myWms.Master, 0, "operator", operator_);
				myWms.Update();

				Message.InfoWithContext(RecordNumbersClassNumber, 0, cislo, "GatWMS022234");
			}
		}

		/// <summary>
		/// Kontrola zadanych WMS parametru
		/// </summary>
		/// <param name="e">Parametry udalosti</param>
		protected override void CheckParams(CheckParamsEventArgs e)
		{
			int operator_ = this.Params.GetItemInt32(0, "operator", 0);
			if (operator_ <= 0)
				Message.Error("GatWMS022010");
		}

	}
}

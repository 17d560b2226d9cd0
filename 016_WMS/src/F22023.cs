/*
 * Inter-warehouse transfer built on the F22002 issue. It sets the window title from the source
 * reference and the two warehouse references. When the implicitni_sklad2 parameter is "N", it asks
 * for the target warehouse before the base creates the document.
 */
using System;
using System.Collections;

using XmlCommunicator;
using Base;
using System.Data.SqlTypes;

namespace WMS
{
    /// <summary>
    /// Funkce pro vytvoření dokladu na Meziskladový převod
    /// </summary>
	internal class F22023 : F22002
	{
		#region Konstruktor
		public F22023(FunctionInfo fi, Hashtable param)
			: base(fi, param)
		{

		}
		#endregion

		#region Metody
		protected override void BeforeLoadFunction()
		{
			base.BeforeLoadFunction();

			string sklad = DokladWMSArgs.SkladRefer;
			string sklad2 = DokladWMSArgs.Sklad2Refer;
			// Warehouse references are cut to 10 characters. Example: source REF1 and warehouses
			// ABCDEFGHIJKL and B give "(REF1 z ABCDEFGHIJ do B) " followed by the function name;
			// the warehouse part appears only when both references are present.
			if (sklad.Length > 10)
				sklad = sklad.Substring(0, 10);
			if (sklad2.Length > 10)
				sklad2 = sklad2.Substring(0, 10);

			string target = "";
			if (!string.IsNullOrEmpty(DokladWMSArgs.PodkladRefer))
				target += DokladWMSArgs.PodkladRefer;
			if (!string.IsNullOrEmpty(sklad) && !string.IsNullOrEmpty(sklad2))
				target += " z " + sklad + " do " + sklad2;

			if (!string.IsNullOrEmpty(target))
				target = "(" + target + ") ";

			this.Text = target + Finfo.Nazev;
		}

		protected override int CreateNewWmsDocument(Globals.DokladWMSArgs dokladArgs)
		{
			int sklad2 = 0;
			if (Params.GetStringValue("implicitni_sklad2", "N").Equals("N"))
			{
				sklad2 = Globals.VyberSkladu2();
				// A 0 result means no warehouse was chosen, and document creation is stopped.
				if (sklad2 == 0)
					throw new FFunctionException("Nebyl vybrán cílový sklad pro Meziskladový přesun.");

				dokladArgs.Sklad2 = sklad2;
			}

			return base.CreateNewWmsDocument(dokladArgs);			
		}
		#endregion
	}
}

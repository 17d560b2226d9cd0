/*
 * Adds checks after each validated input on a WMS attribute-change form. Register keeps the
 * function weakly and hooks ValidatedEvent. The handler first applies rules that depend on the
 * validated dimension. It then applies rules for the rp_zaskladneni_mat function reference.
 */
using System;
using System.Data;
using System.Linq;
using Noris.Repo; 
using static Noris.Repo.Classes;
using Noris.LCS.Base;
using Noris.LCS.Invoice;
using Noris.LCS.PrimaryVATDocument;
using Noris.Srv;
using Noris.Cyvelin.WMS;
using Swift;


namespace Noris.Cyvelin.Torrador
{
	public class ZmenaAtributuFuncExt : IFunctionExtender
	{
		Noris.Cyvelin.WMS.ZmenaAtributuCwl _Cwl
		{
			get
			{
				return (__Cwl != null && __Cwl.IsAlive) ? __Cwl.Target as Noris.Cyvelin.WMS.ZmenaAtributuCwl : null;
			}
		}
		public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
		{
			__Cwl = new WeakReference(sender);
			_Cwl.ValidatedEvent += _Cwl_ValidatedEvent;
		}

		void _Cwl_ValidatedEvent(object sender, FormTabPage tabPage, RichBox richBox, string codeType)
		{
			SwiftDimension dimension = richBox.Key;
			string value = richBox.Text;
			int subject = richBox.Subject;

			int polozkaSkladu = tabPage.SkladPolozka;
			int zdrojPolozky = tabPage.ZIA.CisloSubjektu;

			// The cast requires tabPage.FFunction to be an FDoklad; any other type throws
			// InvalidCastException before any check runs.
			int vydejkaVychystani = ((FDoklad)tabPage.FFunction).WmsDoklad; // cislo dokladu
			int polozkaVychystani = tabPage.PolozkaWms;
			int funkceWms = tabPage.FFunction.CisloFunkceWms; 
			Noris.Cyvelin.WMS.WMSFunkce funkce = (Noris.Cyvelin.WMS.WMSFunkce)Noris.Cyvelin.WMS.Stores.WmsFunkce.GetInfo(funkceWms).BaseFce;


			// Multi-dimension mode is switched off on every validation, whatever the dimension.
			tabPage.SetMultiDimension = false;
			switch (dimension)
			{
				case SwiftDimension.ProductArticle:
					// Once the article is validated, LotClient and SupplementaryArticle boxes that
					// exist and are already validated become read-only; unvalidated ones stay
					// editable.
					if (tabPage.RichBoxExists(SwiftDimension.LotClient))
						if (tabPage.WmsRichBoxy[SwiftDimension.LotClient].IsValidated)
							tabPage.WmsRichBoxy[SwiftDimension.LotClient].ReadOnly = true;
					if (tabPage.RichBoxExists(SwiftDimension.SupplementaryArticle))
						if (tabPage.WmsRichBoxy[SwiftDimension.SupplementaryArticle].IsValidated)
							tabPage.WmsRichBoxy[SwiftDimension.SupplementaryArticle].ReadOnly = true;
					break;

				case SwiftDimension.TargetStorageSite:

					// For a positive target site whose UDA jednopaletova_pozice is "A", any
					// stav_sk_rozpad row at that location with pocet_stav above 0 produces a
					// warning. Sites with other values are not checked.
					if (subject > 0 &&
						SqlSelect.GetAttributeString(414, subject, "jednopaletova_pozice", AttributeTypes.Uda, "") == "A")
                    {
						string sql = @"select top 1 cislo_nonsubjektu from lcs.stav_sk_rozpad r where r.umisteni = " +
							subject.ToSql() + " and pocet_stav > 0";
						if (SqlSelect.GetInt32(sql) > 0)
							Message.Warning("Na cílové pozici '%0' se již nachází jiné zboží.",
								SqlSelect.GetReference(subject));
                    }
					break;
			}

			string funkceRef = SqlSelect.GetReference(funkceWms);

			switch (funkceRef)
            {
				case "rp_zaskladneni_mat":
					switch (dimension)
                    {
						case SwiftDimension.TargetStorageSite:
							// Under rp_zaskladneni_mat, a target site equal to the document's
							// Umisteni1 is reported as an error.
							if (subject == ((FDoklad)tabPage.FFunction).Umisteni1)
                            {
								Message.Error("Cílové umístění se musí lišit od zdrojového umístění.");
                            }
							break;
                    }
					break;
            }
		}

		private WeakReference __Cwl = null;
	}
}

using System;
using System.Collections.Generic;
using System.Text;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
	/// <summary>
	/// Třída formulář Transportní baleni
	/// </summary>
	[Serializable]
	public class F22028 : F22002
	{
		public F22028(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
			: base(cislo, sklad, uzivatel, modul, kontext)
		{

		}

		#region Nadefinování výkonných parametrů

		/// <summary>
		/// Metoda zabezpečuje 
		/// Rozhoduje, zda se má povinně vybírat podklad
		/// </summary>
		/// <param name="reference"></param>
		/// <param name="multiPanel"></param>
		/// <param name="sqlCode"></param>
		/// <returns></returns>
		protected override bool VybiratPodklad(ref string reference, ref bool multiPanel, ref string sqlCode)
		{
			bool vybirat = false;
			//Vybraný podklad musí mít jednu z těchto tříd
			switch (PodkladClassNumber)
			{
				// Document selection is forced only for document classes -214 and 211. For any
				// other class, including 0, nothing is selected and multiPanel is left unchanged.
				case -214:
				case 211:
					multiPanel = false;
					vybirat = true;
					break;
			}
			return vybirat;
		}

		/// <summary>
		/// Rozhodne zda musí uživatel vybrat transportní balení
		/// </summary>
		/// <param name="reference">dohledávací kombinace pole pro výběr</param>
		/// <param name="prijemce">ID přijemce</param>
		/// <param name="typBaleni">typ balení</param>
		/// <param name="nove">vybírat nové? (Normálně nové = true; ale někdy nechceme rozbalovat a vybíráme ten samý typ balení)</param>
		/// <returns></returns>
		protected override bool VybiratTransportniBaleni(ref string reference, out int prijemce, out string typBaleni, out bool nove)
		{
			bool vybirat = false;
			typBaleni = "V";	//transportní balení
			nove = true;
			int skupina, druhPrepravy;
			// Fills the out parameters so callers get the recipient even when no selection
			// follows. Both values stay 0 when the document has no recipient row.
			_PrijemceDruhPrepravy(out prijemce, out druhPrepravy);
			
			skupina = Convert.ToInt32(GetParametr("trida_baleni", "0"));	//skupina balení z parametru funkce 

			// Transport packaging is only picked when the form has a document to pack against and
			// the function parameter sets packaging group 445; any other group skips the
			// selection.
			if (PodkladClassNumber != 0 && skupina == 445)
				vybirat = true;
			return vybirat;
		}

		/// <summary>
		/// Rozhodne zda musí uživatel vybrat zásilku
		/// </summary>
		/// <param name="reference">dohledávací kombinace pole pro výběr</param>
		/// <param name="prijemce">ID nivočíslu přijemce</param>
		/// <param name="druhPrepravy">ID druhu přepravy</param>
		/// <param name="nove">vybírat nové? (Normálně nové = true; ale někdy nechceme rozbalovat a vybíráme ten samý typ balení)</param>
		/// <returns></returns>
		protected override bool VybiratZasilku(ref string reference, out int prijemce, out int druhPrepravy, out bool nove)
		{
			bool vybirat = false;
			nove = true;
			_PrijemceDruhPrepravy(out prijemce, out druhPrepravy);
			int skupina = Convert.ToInt32(GetParametr("trida_baleni", "0"));	//skupina balení z parametru funkce 

			if (PodkladClassNumber != 0)
			{
				string vybratZasilky = GetParametr("vyber_zasilek", "C");	//vybírat zásilky 
				// Shipments are offered only for packaging group 22351 and only if vyber_zasilek
				// is not "N". "C" picks a new shipment, and any other value other than "N" picks
				// an existing one (nove = false).
				if (vybratZasilky != "N" && skupina == 22351)
				{
					vybirat = true;
					nove = (vybratZasilky == "C");
				}
			}

			return vybirat;
		}

		//naplnění informací o příjemci a o druhu přepravy
		private void _PrijemceDruhPrepravy(out int prijemce, out int druhPrepravy)
		{
			prijemce = 0;
			druhPrepravy = 0;
			KeyValueList par = FuserData();
			par.Reset("cislo_subjektu", Podklad);
			KeyValueList parOut;
			Datastore dsPrij = GetDataCwl.GetDatastore(Swift.Caller.Cowley, "sk_doklad_prijemce", par, null, null, out parOut);
			if (dsPrij.RowCount() > 0)
			{
				// -1 is the default only when the row exists but the column is empty; with no row
				// at all both values stay 0.
				prijemce = dsPrij.GetItemInt32(0, "prijemce", -1);
				druhPrepravy = dsPrij.GetItemInt32(0, "druh_prepravy", -1);
			}
		}

		/// <summary>
		/// Název formuláře
		/// </summary>
		public override string Title
		{
			get
			{
				string title = _title;
				if (Zasilka != null)
					title += " " + SqlSelect.GetReference((int)Zasilka);
				if (DokladSPodkladem)
					title += " (" + SqlSelect.GetReference(Podklad) + ")";
				return title;
			}
			set { _title = value; }
		}
		/// <summary>
		/// Zakladka pod kterou se nachazi parametry externiho krok. dokladu v dialogu stavu pokladu
		/// </summary>
		protected override string DocumentTabName
		{
			get { return Message.GetMessage("GatWMS022550"); } //"Transportní balení"
		}
		/// <summary>
		/// Pridani tlacitka na dokonceni baleni (vytvoreni Dok. baleni)
		/// </summary>
		/// <returns></returns>
		protected override CloseDialog CloseDialogForm()
		{
			CloseDialog ret = base.CloseDialogForm();
			// The button for closing the current package and starting another appears only while
			// something is still left to pack.
			if (!JeVseSplneno())
				ret.AddButton(Message.GetMessage("GatWMS022631"), "NoveBaleni");
			return ret;
		}

		/// <summary>
		/// Kontrola dokončení realizace - pokud to parametr certifikován dovoluje
		/// </summary>
		/// <returns></returns>
		protected override SwiftForm RealizeCheck()
		{
			SwiftForm ret = null;
			// This throws if FlowParams lacks RealizaceUkonceni or holds a non-bool value.
			bool rukonceni = (bool)FlowParams["RealizaceUkonceni"]; //da se realizovat ukoncit?
			if (rukonceni) //je tlacitko realizovat urcene k ukonceni prijmu?
			{
				//ret je null kdyz nezbylo nic co je vetsi jak necertifkovano (da se zarchivovat cele)
				if (!JeVseSplneno()) ret = new QuestionForm(Sklad, Uzivatel, Message.GetMessage("GatWMS022649"), "RealizeCheck", false); //"Chcete ukončit tento doklad, i když není všechno zabaleno? (nezabalené je jako by neexistovalo)"
			}
			else
			{
				if (JeVseSplneno()) ret = new QuestionForm(Sklad, Uzivatel, Message.GetMessage("GatWMS022735"), "NoveBaleniVseZabaleno", false); //"Vše je zabaleno, nebylo kliknuto na tlačítko Vytvořit balení, chcete i tak dokončit realizaci a vytvořit nový doklad? "
			}
			// With no question needed, the flow continues as a normal realization check.
			if (ret == null) ret = RealizeCheckReturn();
			return ret;
		}

		/// <summary>
		/// Event na tlacitka v CloseDialogForm
		/// </summary>
		/// <param name="closed"></param>
		/// <param name="objectId"></param>
		/// <param name="dic"></param>
		/// <param name="inputParams"></param>
		/// <param name="outputParams"></param>
		/// <param name="newForm"></param>
		protected override void CloseDialog_ButtonClickedEvent(ref bool closed, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
		{
			switch (objectId)
			{
				case "BUT_NoveBaleni":
					newForm = Realizace(false);
					break;
				default:
					base.CloseDialog_ButtonClickedEvent(ref closed, objectId, dic, inputParams, ref outputParams, ref newForm);
					break;
			}
		}
		/// <summary>
		/// Zpracování navratu z QuestionForm - pozije pri realize check, ked je vsetko certifikovane.
		/// </summary>
		/// <param name="flowKey"></param>
		/// <param name="closed"></param>
		/// <param name="dic"></param>
		/// <param name="inputParams"></param>
		/// <param name="newForm"></param>
		protected override void CloseDialog_ComeBackEvent(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
		{
			closed = true;
			switch (flowKey)
			{
				case "NoveBaleniVseZabaleno":
					switch (((Dictionary<string, object>)inputParams)["answer"] as string)
					{
						case "yes": //Ano
						case "ok":
							newForm = RealizeCheckReturn();
							break;
						case "no":
						case "cancel":
							//"Vlastní" storno - zabranuje FFunction.Storno_ComeBackEvent
							closed = false;
							break;
					}
					break;
				case "UzavreniZasilky":
					switch (((Dictionary<string, object>)inputParams)["answer"] as string)
					{
						case "yes":
						case "ok":
							// The cast assumes the shipment is still set; this flow key is raised
							// only from RealizeAfter, which checks Zasilka > 0.
							newForm = InfoUzavreniZasilky((int)Zasilka, WmsDoklad);
							break;
					}
					break;
				case "GetZasilkaInfo":
					if (inputParams.GetBoolean("canceled", false))
					{
						closed = true;
					}
					else
					{
						int StavZasilky = inputParams.GetInt32("StavZasilky", 0);
						int SablonaStitku = inputParams.GetInt32("SablonaStitku", 0);
						// Closes the shipment with the state and label template the info dialog
						// returned, then continues the post-realization flow.
						UzavreniZasilky((int)Zasilka, Convert.ToInt32(GetParametr("trida_baleni", "0")), SablonaStitku, StavZasilky, true, this.WmsDoklad);

						newForm = RealizeAfterReturn();
					}
					break;
				default:
					base.CloseDialog_ComeBackEvent(flowKey, ref closed, dic, inputParams, ref newForm);
					break;
			}
		}


		/// <summary>
		/// Zpracování udalosti ComeBack
		/// </summary>
		/// <param name="flowKey"></param>
		/// <param name="closed"></param>
		/// <param name="dic"></param>
		/// <param name="inputParams"></param>
		/// <param name="newForm"></param>
		protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
		{
			switch (flowKey)
			{
				case "UzavreniFunkce":
					if (inputParams.GetString("answer", "") == "NoveBaleni")
					{
						// Resets the document and the shipment and clears the controls before
						// creating the new WMS document, so the next package starts empty and does
						// not reuse the old document or shipment.
						WmsDoklad = 0;
						Zasilka = null;
						NovaZasilka = true;
						Controls.Clear();
						newForm = CreateNewWmsDocument();
					}
					else
						base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
					break;
				default:
					base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
					break;
			}
		}

		/// <summary>
		/// Po realizaci (Uzavření zásilky)
		/// </summary>
		protected override SwiftForm RealizeAfter()
		{
			SwiftForm ret = null;

			// pokud je pouze transportní balení
			if (Convert.ToInt32(GetParametr("trida_baleni", "0")) > 0)
			{
				if (Zasilka != null && Zasilka > 0
					&& Convert.ToInt32(GetParametr("parametry_uzavreni_baleni", "0")) > 0)
				{
					// With mandatory closing ("A") the close dialog opens at once; otherwise the
					// user first confirms through the UzavreniZasilky question.
					if (GetParametr("povinne_uzavreni_zasilky", "N") == "A")
						ret = InfoUzavreniZasilky((int)Zasilka, WmsDoklad);
					else
						ret = new QuestionForm(Sklad,
									Uzivatel,
									Message.GetMessage("GatWMS023026", new object[] { SqlSelect.GetReference((int)Zasilka) }), // "Opravdu chcete uzavřít zásilku {0}?"
									("UzavreniZasilky"),
									false);
				}
			}

			// Every path without a shipment-closing step falls through to the normal
			// post-realization return.
			if (ret == null)
				ret = RealizeAfterReturn();

			return ret;
		}

		#endregion
	}
}

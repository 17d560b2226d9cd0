using System;
using System.Collections.Generic;
using System.Drawing;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
	/// <summary>
	/// Modul lze volat při vzniku chyby na WMS terminálu a naplnit jej tak s ukolem.
	/// </summary>
	[Serializable]
	public class F22031 : FFunction
	{
		public F22031(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
			: base(cislo, sklad, uzivatel, modul, kontext)
		{
		}

		/// <summary>
		/// Vypíše hlášku, dá možnost uživateli zrušit akci.
		/// </summary>
		protected override void Finalizace()
		{
			// Sets the audio and focus so the warning is heard and a single confirm press cancels
			// the wait.
			MakePanels(false);
			Label Lab = new Label(Message.GetMessage("GatWMS022598")){Bold = true, TextColor = Color.Red};  //"Proces čeká na úkol z editoru, pro dokončení uložte úkol v editoru.";
			Body.AddChildControl(Lab);

			Buttons newButtons = new Buttons();
			Button cancelButton = new Button("BUT_cancel", Message.GetMessage("GatWMS022829")); //"Zrušit hledanání úkolu."
			newButtons.AddChildControl(cancelButton);
			Tail.InsertChildControl(newButtons);

			Audio = "Warning";
			FocusedObject = cancelButton;
		}
		/// <summary>
		/// Jde se na SelectForm pro výběr úkolu (pokud je jich víc )
		/// </summary>
		/// <returns></returns>
		protected override SwiftForm Inicializace()
		{
			SwiftForm ret=null;
			SelectForm.Config paramSelect = new SelectForm.Config("wms_ukoly", SelectForm.ButtonsEnum.OkStorno, true, true, true, Message.GetMessage("GatWMS022692"));  //"Výběr úkolu, který bude nyní realizován."
			paramSelect.UserData = FuserData();
			// With AlwaysShowDialog off, the selection may skip the dialog. When there are no rows
			// at all, the wait screen is built instead and no form is returned.
			paramSelect.AlwaysShowDialog = false;
			SelectForm sf = new SelectForm(Sklad, Uzivatel, "VyberUkolu", paramSelect);
			if (sf.RowCount > 0) //pokud je tam aspoň jeden zaznam - zobraz select formular
				ret = sf;
			
			if (ret == null) Finalizace();
			return ret;
		}
		/// <summary>
		/// Event body
		/// </summary>
		/// <param name="closed"></param>
		/// <param name="udalost"></param>
		/// <param name="objectId"></param>
		/// <param name="dic"></param>
		/// <param name="inputParams"></param>
		/// <param name="outputParams"></param>
		/// <param name="newForm"></param>
		protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
		{
			switch (udalost)
			{
				case SwiftEvent.button_clicked: //Kliknuto na tlačítko
					switch (objectId)
					{
						case "BUT_cancel":
							closed = true;
							break;
						default:
							base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
							break;
					}
					break;
				case SwiftEvent.form_closed: //Formulář uživatelsky odmítnut
					closed = true;
					break;
				default:
					base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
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
				case "VyberUkolu": //Select formulář z metody inicializace
					closed = true;
					if (!inputParams.GetBoolean("canceled", false))
					{
						int iUkol = inputParams.GetInt32("value", 0);
						if (iUkol > 0)
						{
							// The task id is stored in FlowValues because the RunWmsFunction
							// return step reads it from there and not from inputParams.
							FlowValues.Reset("wms_ukol", iUkol);
							newForm = FModul.PrevzetiUkolu(iUkol, this, Modul, Swift.Caller.Cowley);
							// The flow key makes the return from task takeover land in the
							// RunWmsFunction branch.
							newForm.FlowKey = "RunWmsFunction";
						}
					}
					break;
				case "RunWmsFunction":  //nalezen ukol (záleží zda musí nastavype _wms parametr - spustile jej )
					int iWms = FlowValues.GetInt32("wms_ukol", 0);
					bool IsSet;
					if (iWms != 0)
					{
						Int32Array moduly;
						// The WMS takeover runs only when the relation query returns 0 for this
						// task; a missing task id (0) never triggers it.
						IsSet = SqlSelect.GetRecordsForRelation(23285, iWms, RelationSide.A, out moduly) == 0;
					}
					else
						IsSet = false;

					if (IsSet) //pokud není nastaveno jde metoda _wms na PrevzetiUkolu
					{
						using (INrsCowley pu = NrsCowley.GetCowley(22342, "PrevzetiUkolu", 22287, true))
						{
							pu.Initialize(iWms, Swift.Caller.Cowley);
							pu.ParamsOK = true;
							pu.Run();
						}
					}
					break;
				default:
					base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
					break;
			}
			// Any branch that opens no follow-up form closes this one, so the terminal never stays
			// on an empty wait form.
			if (newForm == null)
				closed = true;
		}
	}
}

/*
 * Enforces packing rules on WMS items through two before-events hooked in Register. Before delete,
 * an item of the automatic picking function cancels its linked packing record in class 22351.
 * Before update, the picking functions resolve the packing, require it to be in state 20 and copy
 * it into the baleni field.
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

namespace Noris.Cyvelin.Torrador
{
	class WmsPolozkaClassExt : INrsClassExtender
	{
        private WeakReference<WmsPolozkaInst> _InstWeakReference;
		private WmsPolozkaInst _Inst 
		{
			get
			{
				WmsPolozkaInst instance;
				return _InstWeakReference.TryGetTarget(out instance) ? instance : null;
			}
		}

		public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
		{
			WmsPolozkaInst instance = sender as WmsPolozkaInst;

			if (instance != null)
			{ 
				_InstWeakReference = new WeakReference<WmsPolozkaInst>(instance);
				_Inst.UpdateBeforeEvent += _Inst_UpdateBeforeEvent;
				_Inst.DeleteBeforeEvent += _Inst_DeleteBeforeEvent;
			}
		}

		/// <summary>
		/// Only WMSFunkce.RpVychystaniAutomat items are handled; deletes under every other function
		/// pass through unchanged.
		/// </summary>
		void _Inst_DeleteBeforeEvent(object sender, DeleteEventArgs e)
        {
			WMSFunkce funkce = _Inst.KontextInfo.StdFunkce;
			switch (funkce)
            { 
				 case WMSFunkce.RpVychystaniAutomat:
					int baleni = _Inst.Master.GetItemInt32(0, "uz_id1");
					if (baleni > 0)
                    {
						// The packing instance is opened in a using block, so it is disposed after
						// being saved.
						using (INrsInstance inBaleni = NrsInstance.GetInstance(22351)) 
						{
							inBaleni.Retrieve(baleni);
							int stav = inBaleni.Master.GetItemInt32(0, "stav_zasilky");
							// Any stav_zasilky other than 10 is reported as an error with context,
							// and the current state's display text is shown.
							if (stav != 10)
								Message.ErrorWithContext(22265, 0, _Inst.RecordNumber,
									"Na WMS položce je navázáno balení ve stavu '%0'", EditStyles.GetDisplayValue("stav_zasilky_wms", stav));

							// The packing's state is set to 40 and saved, and a warning then
							// reports its reference as cancelled.
							inBaleni.DataContainer.SetItem(inBaleni.Master, 0, "stav_zasilky"
								, 40);
							inBaleni.Update();

							Message.WarningWithContext(22351, 22300, baleni,
								"Balení '%0' bylo stornováno.", inBaleni.Reference);
						}
                    }

					break;
            }
        }

		/// <summary>
		/// Handles the three picking function references alike, except that only
		/// rp_vychystani_expedice insists on a packing.
		/// </summary>
		void _Inst_UpdateBeforeEvent(object sender, UpdateEventArgs e)
		{
			string reference = "";
			string wmsFunkceRef = SqlSelect.GetReference(_Inst.KontextInfo.WmsFunkce);
            switch (wmsFunkceRef)
            {
				case "rp_vychystani":
                case "rp_vychystani_scrapu":
				case "rp_vychystani_expedice":
					int baleni = _Inst.Master.GetItemInt32(0, "uz_id1");
					// When the item's own uz_id1 is 0, the packing is taken from uz_id1 of the
					// stock line named by podklad_polozka. Example: uz_id1 0 with podklad_polozka
					// 5 reads sk_polozka 5, and a 0 result there means no packing.
					if (baleni == 0)
					{
						int polozkaVychystani = _Inst.Master.GetItemInt32(0, "podklad_polozka");
						reference = "select uz_id1 from lcs.sk_polozka where cislo_objektu = " + polozkaVychystani.ToSql();
						baleni = SqlSelect.GetInt32(reference);
					}
					
					// The packing is written into baleni even after the state-20 error has been
					// raised.
					if (baleni > 0)
					{
						int stav = SqlSelect.GetAttributeInt32(22351, baleni, "stav_zasilky");
						if (stav != 20)
							Message.ErrorWithContext(22351, 0, baleni, "Balení pro vychystání musí být uzavřené.");
						_Inst.Master.SetItem<int>(0, "baleni", baleni);
					}
                    else
                    {
						// With no packing found, rp_vychystani and rp_vychystani_scrapu proceed
						// silently and only the expedice function reports an error.
						if (wmsFunkceRef == "rp_vychystani_expedice")
							Message.Error("Při vychystání pro expedici musí být na WMS položce uvedeno balení.");
                    }
					break;
            }
        }

    }
}

/*
 * After a WMS document is updated, this checks documents whose WMS function reference is
 * rp_vychystani_expedice. It looks for source lines missing uz_id1 on stock that is not tracked by
 * it, and reports an error when one is found or when no source document is given. Register keeps
 * the instance weakly and hooks its update-after event.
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


namespace Noris.Cyvelin.Torrador
{
	class WmsDokladClassExt : INrsClassExtender
	{ 

		private WeakReference<NrsInstance> _InstWeakReference;
		private NrsInstance _Inst 
		{
			get
			{
				NrsInstance instance;
				return _InstWeakReference.TryGetTarget(out instance) ? instance : null;
			}
		}
		public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
		{
			NrsInstance instance = sender as NrsInstance;
			if (instance != null)
			{
				_InstWeakReference = new WeakReference<NrsInstance>(instance);
				_Inst.UpdateAfterEvent += _Inst_UpdateAfterEvent;
			}
		}

		void _Inst_UpdateAfterEvent(object sender, UpdateEventArgs e)
		{
			int wmsFunkce = _Inst.Master.GetItemInt32(0, "wms_funkce");
			string wmsFunkceRef = SqlSelect.GetReference(wmsFunkce);
			Noris.Cyvelin.WMS.WMSFunkce funkce = (Noris.Cyvelin.WMS.WMSFunkce)Noris.Cyvelin.WMS.Stores.WmsFunkce.GetInfo(wmsFunkce).BaseFce;

			switch (wmsFunkceRef)
            {
				case "rp_vychystani_expedice":
                    // The check runs only when OpenFor has its default value.
                    if (_Inst.OpenFor == default(OpenForType))
                    {
						int vydejka = _Inst.Master.GetItemInt32(0, "podklad");
						if (vydejka > 0)
                        {
							// Finds the lowest cislo_radky of the podklad document that has uz_id1
							// null, counting only items whose stav_sk row for the same zdroj and
							// sklad has sledovat_uz_id1 = 'N'.
							string sql = $@"select top 1 p.cislo_radky 
from lcs.sk_polozka p
join lcs.stav_sk ss on ss.zdroj = p.zdroj and ss.sklad = p.sklad and sledovat_uz_id1 = 'N'
where p.uz_id1 is null 
and p.cislo_subjektu = " + vydejka.ToSql() + " order by 1";
							int cisloRadky = SqlSelect.GetInt32(sql);
							// GetInt32 gives 0 when no such line exists, and then no error is
							// raised. Otherwise the message names the first offending line number.
							if (cisloRadky > 0)
								Message.ErrorWithContext(SqlSelect.GetClassNumber(vydejka), 0, vydejka, 
									"Na řádku %0 výdejky není zadán už. identifikátor.", cisloRadky.ToString());
                        }
						else
							Message.Error("Nebyla zadána podkladová výdejka.");
                    }
					break;
			}
		}
    }
}

/*
 * Manages the release state held in the UDA column lcs_uda_wms_zasilka_22_stav_uvolneni for a
 * shipment. A new zdroj in insert mode seeds that column. Before update, the column is recomputed
 * from the related items. Form events keep the column and relation 24972 protected from editing.
 */
using System;

using Noris.Repo; 
using static Noris.Repo.Classes;
using Noris.LCS.Base;
using Noris.LCS.Invoice;
using Noris.LCS.PrimaryVATDocument;
using Noris.Srv;
using Noris.Cyvelin.WMS;

namespace Noris.Cyvelin.Torrador
{
	public class WmsZasilkaClassExt : INrsClassExtender
	{
		private WeakReference<WmsZasilkaInst> _InstWeakReference;
		private WmsZasilkaInst _Inst
		{
			get
			{
				WmsZasilkaInst instance;
				return _InstWeakReference.TryGetTarget(out instance) ? instance : null;
			}
		}

		public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
		{
			WmsZasilkaInst instance = sender as WmsZasilkaInst;

			if (instance != null)
			{
				_InstWeakReference = new WeakReference<WmsZasilkaInst>(instance);
				_Inst.ItemChangedAfterEvent += _Inst_ItemChangedAfterEvent;
				_Inst.RelationChangedAfterEvent += _Inst_RelationChangedAfterEvent;
				_Inst.Form.DataChangedEvent += _Inst_Form_DataChangedEvent;
				_Inst.UpdateBeforeEvent += _Inst_UpdateBeforeEvent;
			}
		}

		void _Inst_UpdateBeforeEvent(object sender, UpdateEventArgs e)
        {
			Int32Array stavUvolneniPolozek;
			// The recomputation happens only when relation 24972 has at least one slave-side
			// record; otherwise the stored value is left alone.
			if (_Inst.MasterRelations.GetRelations(24972, RelationSide.Slave, out stavUvolneniPolozek) > 0)
			{
				// Starts at 3 and drops to 1 as soon as any related record's typ attribute is
				// "NOK". Example: items typed "OK", "NOK", "OK" give 1, and the loop stops at the
				// second item.
				int stavUvolneniZasilky = 3;
				foreach (int polozka in stavUvolneniPolozek)
				{
					if ("NOK" ==
							SqlSelect.GetAttributeString(22655, polozka
								, "typ", Noris.Repo.Classes.AttributeTypes.Standard, ""))
					{
						stavUvolneniZasilky = 1;
						break;
					}
				}
				_Inst.Master.SetItem<int>(0, "lcs_uda_wms_zasilka_22_stav_uvolneni", stavUvolneniZasilky);
			}
		}
        /// <summary>
        /// Protection is reapplied on Load, Save and FormAppeared, so it is in place again whenever
        /// the form reloads its data.
        /// </summary>
        void _Inst_Form_DataChangedEvent(object sender, FormDataChangedEventArgs e)
		{
			switch(e.Source)
            {
				case FormDataChangedSource.Load:
				case FormDataChangedSource.Save:
				case FormDataChangedSource.FormAppeared:

					_Inst.Master.Form.ColumnProtect("lcs_uda_wms_zasilka_22_stav_uvolneni", true);

					_Inst.MasterRelations.Form.ColumnDynamicRelationProtect(24972, RelationSide.Slave, true);
					break;
            }
		}

		void _Inst_ItemChangedAfterEvent(object sender, ItemChangedEventArgs e)
		{
        }

		/// <summary>
		/// Only a zdroj change in insert mode seeds the release state, from that source's UDA
		/// vychozi_stav_uvolneni; a missing value gives "0".
		/// </summary>
		void _Inst_RelationChangedAfterEvent(object sender, RelationChangedEventArgs e)
		{
			switch (e.RelationData.RelationColumnName)
			{ 
				case "zdroj":
					if (e.InsertMode)
					{
						string stavUvolneni = SqlSelect.GetAttributeString(343, e.NewValue
							, "vychozi_stav_uvolneni", Noris.Repo.Classes.AttributeTypes.Uda, "0");
						_Inst.DataContainer.SetItem(_Inst.Master, 0, "lcs_uda_wms_zasilka_22_stav_uvolneni", stavUvolneni);
					}
					break;
			}
		}
    }
}

/*
 * Reopens finished shipments, handling each selected record in its own transaction. A shipment
 * must be in the finished state. It is then set back to the in-transport state,
 * BalikobotOdebraniZasilky is called, and the shipment is saved. Records that succeed are added to
 * ResultSet. A failing record is skipped, unless the transaction is nested, in which case the
 * error propagates.
 */
using System;
using System.Linq;
using Noris.Srv;
using Noris.Cyvelin.Srv;
using static Noris.Repo.Classes;

namespace Noris.Cyvelin.WMS
{
	public class OtevreniZasilkyCwl : NrsCowley
	{
		protected override void Init(InitEventArgs e)
		{
            Progress.Init(0, (RecordNumbers).Count);
		}

		public void OtevreniZasilky()
		{
			for (int i = 0; i < (RecordNumbers).Count; ++i)
			{
				try
				{
					DbTransaction.Current.Begin();
					_OtevreniZasilkySingle((RecordNumbers)[i]);
					DbTransaction.Current.SetComplete();
					(ResultSet).Add((RecordNumbers)[i]);
				}
				catch (NrsException ex)
				{
					// Outside a nested transaction the error is swallowed, so that record is left
					// out of ResultSet and the loop continues.
					if (DbTransaction.Current.IsNested)
					{
						throw;
					}
				}
				finally
				{
					DbTransaction.Current.End();
				}
			}
		}

		private void _OtevreniZasilkySingle(int zasilka)
		{
			using (WmsZasilkaInst inst = (WmsZasilkaInst)NrsInstance.GetInstance(C_WMS_ZASILKA))
			{
				inst.Retrieve(zasilka);
				// The state is checked before it is changed, so only finished shipments are
				// reopened.
				if (inst.Master.GetItemInt32(0, "stav_zasilky") != Pomocne.StavZasilkaID_ukoncena)
					Message.ErrorWithContext(inst.ClassNumber, inst.FolderNumber, zasilka, "GatWMS022930"); //Zasilka {0} není ukončena.
				inst.DataContainer.SetItem(inst.Master, 0, "stav_zasilky", Pomocne.StavZasilkaID_vPrepravez);

				inst.BalikobotOdebraniZasilky();
				inst.Update();
			}
		}

	}
}

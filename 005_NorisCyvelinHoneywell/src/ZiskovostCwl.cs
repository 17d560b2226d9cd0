/*
 * For exactly one selected record, unless in config mode, Done opens ZiskovostDP. It passes that
 * record and the "cenova_uroven" parameter.
 */
using Noris.LCS.Warehouse;
using Noris.Repo;
using Noris.Srv;

namespace Noris.Cyvelin.Honeywell
{
	/// <summary>Zobrazení ziskovosti nabídkových položek</summary>
	internal class ZiskovostCwl : NrsCowley
	{	
		protected override void Init(InitEventArgs e)
		{
			if (RecordNumbers.Count != 1 && !ConfigMode)
			{
				Message.Error("TaldeZo000024");
			}
		}  		
		protected override void Done(DoneEventArgs e)
		{
			int cu = Params.GetItemInt32(0,"cenova_uroven");
			ZiskovostDP i_ziskovost = new ZiskovostDP(RecordNumbers[0],cu);
			i_ziskovost.Open();

		}
		/// <summary> ziskovost </summary>
		public void Ziskovost()
		{

		}  
		

	}
}

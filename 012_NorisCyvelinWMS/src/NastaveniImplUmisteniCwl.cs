/*
 * Assigns one implicit location, taken from the misto parameter, to each selected record.
 * CheckParams rejects a missing location or one without a warehouse, and the method repeats both
 * checks for each record. For each record it removes every relation 2803 target whose warehouse
 * equals the new location's warehouse, then adds the new location and updates the record in its
 * own transaction. Afterwards the new location is the only one left for that warehouse.
 */
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
	internal class NastaveniImplUmisteniCwl : NrsCowley
	{
		protected override void Init(NrsCowley.InitEventArgs e)
		{
			if (RecordNumbers.Count == 0)
				Message.Error("BelneTia022007");   // Nebyly vybrány řádky položky dokladu
		}

		protected override void CheckParams(NrsCowley.CheckParamsEventArgs e)
		{
			var misto = Params.GetItemInt32(0, "misto");
			if (misto == 0)
				Message.Error("BelneTia022384");   // Nebylo zadáno implicitní místo

			var implicitSklad = SqlSelect.GetAttributeInt32(new RecordId(414, misto), "sklad");
			if (implicitSklad == 0) Message.Error("BelneTia022383"); // Pro místo (0) není nastavený sklad
		}

		public void NastaveniImplUmisteni()
		{
			foreach (int cisloSubjektu in RecordNumbers)
			{
				try
				{
					DbTransaction.Current.Begin();

					INrsInstance recIst = NrsInstance.GetInstance(SqlSelect.GetClassNumber(cisloSubjektu));
					recIst.Retrieve(cisloSubjektu);

					int implicitUmisteni = Params.GetItemInt32(0, "misto");
					if (implicitUmisteni == 0)
						Message.Error("BelneTia022384");   // Nebylo zadáno implicitní místo

					int implicitSklad = SqlSelect.GetAttributeInt32(new RecordId(414, implicitUmisteni), "sklad");
					if (implicitSklad == 0) Message.Error("BelneTia022383"); // Pro místo (0) není nastavený sklad

					Int32Array umisteneImplSkladu;
					recIst.MasterRelations.GetRelations(2803, RelationSide.Master, out umisteneImplSkladu);

					foreach (int poloz in umisteneImplSkladu)
					{
						var sklad = SqlSelect.GetAttributeInt32(new RecordId(414, poloz), "sklad");

						// For example, with A in warehouse 1, B in warehouse 2 and a new C in
						// warehouse 1: A is removed, B stays and C is added. If C was already
						// present, it is removed and then added again.
						if (implicitSklad == sklad) recIst.MasterRelations.DeleteRelation(2803, poloz, RelationSide.Master);
					}

					recIst.MasterRelations.AddRelation(2803, implicitUmisteni, RelationSide.Master);
					recIst.Update();

					DbTransaction.Current.SetComplete();
				}
				catch (NrsException)
				{
					// A non-nested failure is not rethrown: that record's transaction ends without
					// SetComplete and the next record is processed.
					if (DbTransaction.Current.IsNested) throw;
				}
				finally
				{
					DbTransaction.Current.End();
				}
			}
		}
	}
}

/*
 * Adds to one inventory document the goods-and-location pairs that WMS documents of a chosen count
 * round hold but the inventory lacks. Init insists on exactly one selected record outside config
 * mode. The script then queries the pairs, opens the inventory, checks its flags, appends one
 * zero-count entry per pair and saves them all in one update.
 */
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
	/// <summary>
	/// Doplní do inventury neexistující položky které se vyskytují v provedených wms pokladech pro danou inventuru
	/// </summary>
	internal class DoplnInventurniNalezyCwl : NrsCowley
	{
		#region Initialize 

		/// <summary>
		/// Initializes the script.
		/// </summary>
		/// <param name="e">The <see cref="Noris.Srv.NrsCowley.InitEventArgs"/> instance containing the event data.</param>
		protected override void Init(NrsCowley.InitEventArgs e)
		{
			if (!ConfigMode)
			{
				if (this.RecordNumbers.Count != 1)
					Message.Error("GatWMS022008");   // Pouze jeden øádek.
			}
		}

		#endregion

		#region Script 

		/// <summary>
		/// Provede
		/// </summary>
		public void DoplnInventurniNalezy()
		{
			// Round number from the first parameter row; it falls back to 1 when the parameter is
			// absent.
			int koloInventury = this.Params.GetItemInt32(0, "kolo_inventury", 1);
			// Distinct pairs from WMS items of this inventory's documents in the round; a pair is
			// dropped when an entry with the same goods and location exists, and kept only if the
			// goods have no entry at all or some entry whose pocet_real differs from pocet.
			string sql = "select distinct wp.zdroj, wp.umisteni_1 umisteni\r\n" +
			"from lcs.wms_doklad_22 wd\r\n" +
			"join lcs.wms_polozka_22 wp on wp.wms_doklad = wd.cislo_nonsubjektu\r\n" +
			"left outer join lcs.inventura_polozka p on p.cislo_subjektu = wd.podklad and p.zdroj = wp.zdroj\r\n" +
			"where wd.kolo = " + Format.ToSql(koloInventury) + " and wd.podklad = " + Format.ToSql(this.RecordNumbers[0]) + "\r\n" +
			"and not exists (select * from lcs.inventura_polozka x where x.cislo_subjektu = wd.podklad and x.zdroj = wp.zdroj and x.umisteni = wp.umisteni_1)\r\n" +
			"and (p.cislo_objektu is null or p.pocet_real <> p.pocet)";
			Datastore nalezy = SqlSelect.RetrieveDatastore(sql);
			// With no pairs found the inventory is neither opened nor saved.
			if (nalezy.RowCount() > 0)
			{
				using (INrsInstance inventura = NrsInstance.GetInstance(this.RecordNumbersClassNumber))
				{
					inventura.Retrieve(this.RecordNumbers[0]);
					// The inventory must be current ("A") and must not be in state "S" before
					// entries are added.
					if(inventura.Master.GetItemString(0, "aktualni") != "A")
						Message.Error("LCSWH003866");
					if (inventura.Master.GetItemString(0, "stav") == "S")
						Message.Error("LCSWH003867");
					for (int row = 0; row < nalezy.RowCount(); row++)
					{
						// Each found pair becomes a new entry with count 0, origin "1", no
						// correction flag and a special conversion factor of 1.0.
						int newRow = inventura.NewEntry();
						inventura.DataContainer.SetRelation(inventura.Entries, newRow, "zdroj", nalezy.GetItemInt32(row, "zdroj"));
						inventura.Entries.SetItem(newRow, "pocet", 0);
						inventura.Entries.SetItem(newRow, "vznik", "1");
						inventura.Entries.SetItem(newRow, "korekce_priznak", "N");
						inventura.Entries.SetItem(newRow, "prepocet_special", 1.0m);
						inventura.DataContainer.SetRelation(inventura.Entries, newRow, "umisteni", nalezy.GetItemInt32(row, "umisteni"));
					}
					inventura.Update();
				}
			}
		}
		#endregion
	}
}

/*
 * For each selected record, loads its document and sets the implicit location ("umisteni") on
 * every entry row, with each record in its own transaction. The quantities are saved and zeroed,
 * then the location is set, then the saved quantities are written back, and each of these three
 * stages ends in its own Update.
 */
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
	internal class AktualizaceImplUmisteniCwl : NrsCowley
	{
		protected override void Init(NrsCowley.InitEventArgs e)
		{
			if (RecordNumbers.Count == 0)
				Message.Error("BelneTia022007");   // Nebyly vybrány řádky položky dokladu
		}

		public void AktualizaceImplUmisteni()
		{
			foreach (int variantniDokladId in RecordNumbers)
			{
				try
				{
					DbTransaction.Current.Begin();

					INrsInstance recVariantniDoklad = NrsInstance.GetInstance(SqlSelect.GetClassNumber(variantniDokladId), SqlSelect.GetFolderNumber(variantniDokladId));
					recVariantniDoklad.Retrieve(variantniDokladId);

					string planovatImplUmis = recVariantniDoklad.Configuration.GetItem<string>("plnit_implicitni_umisteni", "N");

					//Master polozky - puvodni kvantita, nastavi se na 0
					decimal[] masterPocet = new decimal[recVariantniDoklad.Entries.Rows.Count];

					// masterPocet is indexed by row position, so the restore loop relies on
					// Entries keeping the same rows in the same order across the Update calls. For
					// example, a row with pocet_jednotka 5 is written as 0 and later as 5 again.
					for (int i = 0; i < recVariantniDoklad.Entries.Rows.Count; i++)
					{
						decimal pocetReal = recVariantniDoklad.Entries.GetItemDecimal(i, "pocet_real", 0);
						// A row with a nonzero pocet_real is reported through ErrorWithContext
						// with its row number before its quantity is touched.
						if (pocetReal != 0) Message.ErrorWithContext(recVariantniDoklad.ClassNumber, recVariantniDoklad.FolderNumber, recVariantniDoklad.RecordNumber, "BelneTia022293", recVariantniDoklad.Entries.GetItemInt32(i, "cislo_radky", 0));

						masterPocet[i] = recVariantniDoklad.Entries.GetItemDecimal(i, "pocet_jednotka");
						recVariantniDoklad.DataContainer.SetItem(recVariantniDoklad.Entries, i, "pocet_jednotka", 0);
					}
					recVariantniDoklad.Update();

					for (int i = 0; i < recVariantniDoklad.Entries.Rows.Count; i++)
					{
						int skladId = recVariantniDoklad.Entries.GetItemInt32(i, "sklad", 0);
						int zdrojId = recVariantniDoklad.Entries.GetItemInt32(i, "zdroj", 0);

						int implicitUmisteni = WmsGlobals.GetImplicitniUmisteni(skladId, zdrojId);
						// With the configuration value "S", the location is looked up by warehouse
						// alone and replaces the warehouse-and-source result. Any other value,
						// including the default "N", keeps the first lookup.
						if (planovatImplUmis == "S") implicitUmisteni = WmsGlobals.GetImplicitniUmisteni(skladId);

						recVariantniDoklad.DataContainer.SetRelation(recVariantniDoklad.Entries, i, "umisteni", implicitUmisteni);
					}
					recVariantniDoklad.Update();

					for (int i = 0; i < recVariantniDoklad.Entries.Rows.Count; i++)
						recVariantniDoklad.DataContainer.SetItem(recVariantniDoklad.Entries, i, "pocet_jednotka", masterPocet[i]);

					recVariantniDoklad.Update();

					DbTransaction.Current.SetComplete();
				}
				catch (NrsException)
				{
					// Outside a nested transaction the error is not rethrown: this record's
					// transaction ends without SetComplete and the loop continues with the next
					// record.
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

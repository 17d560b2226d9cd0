/*
 * For one selected WMS document whose function resolves to the base function PresunPodlePlanu,
 * this finds or builds the loading item onto the document's transport device. NalozeniPlanu first
 * looks for an existing loading item (typ 'N', stav 'Z') on the document. If there is none,
 * _Nalozeni builds one from the document's open planned items. The item found or built is added to
 * the result set of class 22265. If there is none, a warning is shown instead. Init accepts only a
 * single selected record.
 */
using System.Data;
using Noris.Srv;
using Noris.LCS.Base;
using Noris.Cyvelin.WMS.Stores;

namespace Noris.Cyvelin.WMS
{
	/// <summary>
	/// Procedura pro naloženi všeho plánu na RVZ
	/// </summary>
	public class NalozeniPlanuWmsCwl : NrsCowley
	{
		protected override void Init(NrsCowley.InitEventArgs e)
		{
			// Later code reads only RecordNumbers[0], so any selection other than exactly one
			// record is reported as an error.
			if (this.RecordNumbers.Count != 1) Message.Error("GatWMS022008");
		}

		/// <summary>
		/// tady je vetve podle funkce dokladu
		/// </summary>
		public void NalozeniPlanuWms()
		{
			int funkce = SqlSelect.GetAttributeInt32(this.RecordNumbersClassNumber, this.RecordNumbers[0], "wms_funkce", false);
			// The branch depends on the base function that wms_funkce resolves to, so several
			// configured functions can share one branch.
			WMSFunkce baseFce = (WMSFunkce)WmsFunkce.GetInfo(funkce).BaseFce;
			switch (baseFce)
			{
				case WMSFunkce.PresunPodlePlanu:
					NalozeniPlanu();
					break;
			
				default: Message.Error("GatWMS022077", SqlSelect.GetName((int)baseFce, 22256)); break;
			}
		}

		private int _Nalozeni(int doklad)
		{
			int rvz = SqlSelect.GetAttributeInt32(this.RecordNumbersClassNumber, doklad, "prepravni_zarizeni", false);
			// The device stored in prepravni_zarizeni becomes umisteni_2 of the new item, so a
			// document without one is reported.
			if (rvz == 0)
			{
				Message.ErrorWithContext(this.RecordNumbersClassNumber, this.FolderNumber, doklad, "GatWMS022078");
			}

			// Remaining quantity is pocet_plan minus pocet minus pocet_nenalezeno, with nulls read
			// as zero. For example, 10 - 4 - 1 gives 5. Only planned rows (typ 'P', stav 'Z') with
			// a positive remainder are kept, ordered by poradi_1 for the grouping loop below.
			string sql = "select cislo_nonsubjektu polozka, rozpad, isnull(pocet_plan,0)-isnull(pocet,0)-isnull(pocet_nenalezeno,0) pocet_zbyva from lcs.wms_polozka_22 where typ = 'P' and stav = 'Z' and isnull(pocet_plan,0)-isnull(pocet,0)-isnull(pocet_nenalezeno,0) > 0 and wms_doklad=" + Format.ToSql(doklad) + " order by poradi_1";
			Datastore ds = SqlSelect.CreateDatastore(sql);
			ds.Retrieve();
			// With nothing left to load, 0 is returned and the caller shows the warning.
			if (ds.RowCount() == 0) return 0;
			int plnRada = ds.GetItemInt32(0, "polozka");
			int rozpad = ds.GetItemInt32(0, "rozpad", 0);
			if (rozpad == 0)
				Message.ErrorWithContext(22265, 22164, plnRada, "GatWMS022079");

			INrsInstance norns = NrsInstance.GetInstance(22265, 22164);
			norns.Retrieve(plnRada);
			// The first remaining planned item serves as a template. The copy is then turned into
			// a typ 'N' item with its counts and breakdown fields reset.
			norns.Duplicate();
			norns.MasterRelations.DeleteUnFiltered("1=0");
			norns.Master.SetItem(0, "datum_vzniku", Globals.GetDate());
			norns.Master.SetItem(0, "typ", "N");
			norns.DataContainer.SetRelation(norns.Master, 0, "umisteni_2", rvz);
			norns.Master.SetItem(0, "pocet_plan", 0);
			norns.Master.SetNull(0, "pocet_real");
			norns.Master.SetNull(0, "pocet");
			norns.Master.SetNull(0, "pocet_nenalezeno");
			norns.Master.SetNull(0, "pocet_jednotka");
			norns.Master.SetNull(0, "rozpad");
			norns.Master.SetNull(0, "rozpad_2");
			norns.Master.SetItem(0, "rozpad_zamek", "N");

			// Only the leading run of rows sharing the first row's rozpad is taken, and the loop
			// stops at the first different value. For example, rozpad values 7, 7, 9, 7 with
			// remainders 3, 2, 4, 1 give pocet_plan 5 and two relations.
			for (int i = 0; i < ds.RowCount() && rozpad == ds.GetItemInt32(i, "rozpad", 0); i++)
			{
				norns.Master.SetItem(0, "pocet_plan", norns.Master.GetItemDecimal(0, "pocet_plan", 0) + ds.GetItemDecimal(i, "pocet_zbyva", 0));
				norns.MasterRelations.AddRelation(22683, ds.GetItemInt32(i, "polozka"), RelationSide.Second);
			}

			norns.Update();
			// After Update, RecordNumber is the number of the newly saved loading item.
			return norns.RecordNumber;
		}

		/// <summary>
		/// Procedura pro naložení všeho plánu na RVZ
		/// </summary>
		public void NalozeniPlanu()
		{
			int doklad = this.RecordNumbers[0];
			string sql = "select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 p where typ = 'N' and stav = 'Z' and wms_doklad=" + Format.ToSql(doklad) + " order by poradi_1";
			// An open loading item that already exists is reused rather than built again.
			int polozka = SqlSelect.GetInt32(sql, 0);
			if (polozka == 0)
				polozka = _Nalozeni(doklad);
			if (polozka == 0) Message.WarningWithContext(this.RecordNumbersClassNumber, this.FolderNumber, doklad, "GatWMS022080");
			else this.ResultSet.Add(polozka);
			this.ResultSetClass = 22265;
		}
	}
}

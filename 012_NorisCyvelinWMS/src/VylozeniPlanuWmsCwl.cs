/*
 * For one selected WMS document whose function resolves to PresunPodlePlanu, this finds or builds
 * the unloading item from the document's transport device. It mirrors the loading procedure.
 * VylozeniPlanu reuses an existing typ 'V' item in stav 'Z'. If there is none, _Vylozeni builds
 * one from the open planned items. That builder computes the remaining quantity from pocet and
 * pocet_real, groups by rozpad_2 in poradi_2 order, and links items through relation 22684.
 */
using Noris.Srv;
using Noris.LCS.Base;
using Noris.Cyvelin.WMS.Stores;
using System.Data;

namespace Noris.Cyvelin.WMS
{
	/// <summary>
	/// procedura pro vyložení všeho is planu na RVZ
	/// </summary>
	public class VylozeniPlanuWmsCwl : NrsCowley
	{
		protected override void Init(NrsCowley.InitEventArgs e)
		{
			if (this.RecordNumbers.Count != 1) Message.Error("GatWMS022008");
		}

		public void VylozeniPlanuWms()
		{
			int funkce = SqlSelect.GetAttributeInt32(this.RecordNumbersClassNumber, this.RecordNumbers[0], "wms_funkce", false);
			WMSFunkce baseFce = (WMSFunkce)WmsFunkce.GetInfo(funkce).BaseFce;
			switch (baseFce)
			{
				case WMSFunkce.PresunPodlePlanu:
					VylozeniPlanu();
					break;
			
				default: Message.Error("GatWMS022153", SqlSelect.GetName((int)baseFce, 22256)); break;
			}
		}

		private int _Vylozeni(int doklad)
		{
			// The device becomes umisteni_1 of the new item, the place the goods are unloaded
			// from, so a missing device is reported.
			int rvz = SqlSelect.GetAttributeInt32(this.RecordNumbersClassNumber, doklad, "prepravni_zarizeni", false);
			if (rvz == 0)
			{
				Message.ErrorWithContext(this.RecordNumbersClassNumber, this.FolderNumber, doklad, "GatWMS022078");
			}

			// Remaining quantity is pocet minus pocet_real, with nulls read as zero. For example,
			// 8 - 3 gives 5. Only rows with a positive remainder are kept, ordered by poradi_2.
			string sql = "select cislo_nonsubjektu polozka, rozpad_2, isnull(pocet,0)-isnull(pocet_real,0) pocet_zbyva from lcs.wms_polozka_22 where typ = 'P' and stav = 'Z' " +
				"and isnull(pocet,0)-isnull(pocet_real,0) > 0 and wms_doklad=" + Format.ToSql(doklad) + " order by poradi_2";
			Datastore ds = SqlSelect.CreateDatastore(sql);
			ds.Retrieve();
			// With nothing left to unload, 0 is returned and the caller shows the warning.
			if (ds.RowCount() == 0) return 0;
			int plnRada = ds.GetItemInt32(0, "polozka");
			int rozpad = ds.GetItemInt32(0, "rozpad_2", 0);
			if (rozpad == 0)
				Message.ErrorWithContext(22265, 22164, plnRada, "GatWMS022154");

			INrsInstance norns = NrsInstance.GetInstance(22265, 22164);
			norns.Retrieve(plnRada);
			// The copy of the first remaining row becomes a typ 'V' item with its counts and
			// breakdown fields reset.
			norns.Duplicate();
			norns.MasterRelations.DeleteUnFiltered("1=0");
			norns.Master.SetItem(0, "datum_vzniku", Globals.GetDate());
			norns.Master.SetItem(0, "typ", "V");
			norns.DataContainer.SetRelation(norns.Master, 0, "umisteni_1", rvz);
			norns.Master.SetItem(0, "pocet_plan", 0);
			norns.Master.SetNull(0, "pocet_real");
			norns.Master.SetNull(0, "pocet");
			norns.Master.SetNull(0, "pocet_nenalezeno");
			norns.Master.SetNull(0, "pocet_jednotka");
			norns.Master.SetNull(0, "rozpad");
			norns.Master.SetNull(0, "rozpad_2");
			norns.Master.SetItem(0, "rozpad_zamek", "N");

			// Quantities are summed only over the leading run of rows sharing the first row's
			// rozpad_2, so a later row with the same value after a different one is left out.
			for (int i = 0; i < ds.RowCount() && rozpad == ds.GetItemInt32(i, "rozpad_2", 0); i++)
			{
				norns.Master.SetItem(0, "pocet_plan", norns.Master.GetItemDecimal(0, "pocet_plan", 0) + ds.GetItemDecimal(i, "pocet_zbyva", 0));
				norns.MasterRelations.AddRelation(22684, ds.GetItemInt32(i, "polozka"), RelationSide.Second);
			}

			norns.Update();
			return norns.RecordNumber;
		}

		public void VylozeniPlanu()
		{
			int doklad = this.RecordNumbers[0];
			// This lookup of an existing unloading item orders by poradi_1, while _Vylozeni orders
			// by poradi_2.
			string sql = "select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 p where typ = 'V' and stav = 'Z' and wms_doklad=" + Format.ToSql(doklad) + " order by poradi_1";
			int polozka = SqlSelect.GetInt32(sql, 0);
			if (polozka == 0)
				polozka = _Vylozeni(doklad);
			if (polozka == 0) Message.WarningWithContext(this.RecordNumbersClassNumber, this.FolderNumber, doklad, "GatWMS022155");
			else this.ResultSet.Add(polozka);
			this.ResultSetClass = 22265;
		}
	}
}

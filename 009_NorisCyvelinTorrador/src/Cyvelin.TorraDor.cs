/*
 * Form logic for a record with one master row and entry rows, where each entry row takes a
 * quantity from a source linked to a product order. While the record is edited, the code checks an
 * entered quantity against the actual quantity and copies the actual quantity into the entered
 * one. It also recomputes the master total and each row's percentage share. After a save, unless
 * stav is Ukonceno, it pushes the total into the product order's qty through the ChngQtyPO
 * function and updates the order's component records found via lcs.product_order_structure.
 * UkonceniProVyrobniPrikaz lets other code set that state for the record tied to an order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.CompilerServices;
using Noris.LCS.Base;
using Noris.LCS.Base.Stores;
using Noris.Srv;
using static Noris.Repo.Classes;
using static Noris.Repo.Functions;
using static Noris.Repo.Attributes;
using System.Collections.Generic;
using Noris.Cyvelin.Srv;

namespace Noris.Cyvelin.Torrador
{
	internal class RecepturaAPodavaceInst : NrsInstance
	{
		public class Attributes
		{
			public class Master
			{
				public const string Stav = "stav";
				public const string MnozstviCelkem = "mnozstvi_celkem";
				public const string PomerCelkem = "pomer_celkem";

				public class System
				{
					public const string RecordNumber = "cislo_subjektu";
					public const string Reference = "reference_subjektu";
					public const string Name = "nazev_subjektu";
					public const string RecordPeriod = "record_period";
					public const string FolderNumber = "cislo_poradace";
					public const string Created = "datum_vzniku";
					public const string LastUpdate = "last_update";
				}
			}

			public class Entries
			{
				public const string MnozstviSkutecne = "mnozstvi_skutecne";
				public const string Mnozstvi = "mnozstvi";
				public const string Pomer = "pomer";

				public class System
				{
					public const string RecordNumber = "cislo_subjektu";
					public const string ObjectNumber = "cislo_objektu";
					public const string RowNumber = "cislo_radky";
				}
			}
		}

		public class StaticRelations
		{
			public class Master
			{
				public const string VyrobniPrikaz = "vyrobni_prikaz";
			}
			public class Entries
			{
				public const string Zdroj = "zdroj";
				public const string Baleni = "baleni";
				public const string Sarze = "sarze";
			}
		}

		public class EditStyles
		{
			public class Stav
			{
				public const string Probiha = "P";
				public const string Ukonceno = "U";
			}
		}

		/// <summary>
		/// The number of this record's class. It is used to open an instance and to look up the
		/// master table in UkonceniProVyrobniPrikaz.
		/// </summary>
		public const int CisloTridy = 22657;

		/// <summary>
		/// The whole form is locked when stav is Ukonceno and unlocked otherwise. The stav column
		/// stays protected in both cases, so it cannot be edited on the form.
		/// </summary>
		protected override void FormDataChanged(FormDataChangedEventArgs e)
		{
			bool jeUkonceno = Master.GetItem<string>(0, Attributes.Master.Stav) == EditStyles.Stav.Ukonceno;
			if (jeUkonceno)
			{
				LCS.Base.Globals.FormProtectInstance(this);
			}
			else
			{
				LCS.Base.Globals.FormUnprotectInstance(this);
			}

			Master.Form.ColumnProtect(Attributes.Master.Stav, true);
		}

		/// <summary>
		/// Asks the framework to report changes of mnozstvi on entry rows to the item-change
		/// handlers below.
		/// </summary>
		protected override void RegisterItemChange(RegisterItemChangeEventArgs e)
		{
			if (e.ActualDs == Entries)
			{
				e.AddItemNames(new[]
				{
				  Attributes.Entries.Mnozstvi
				});
			}
		}

		protected override void RelationFill(RelationFillEventArgs e)
		{
			base.RelationFill(e);
			int vyrobniPrikaz;

			switch (e.RelationData.RelationColumnName)
			{
				case StaticRelations.Entries.Zdroj:
					vyrobniPrikaz = Master.GetRelation(0, StaticRelations.Master.VyrobniPrikaz);
					if (vyrobniPrikaz > 0)
					{
						// When a source is picked for an entry row, the browse is limited to stock
						// cards listed as non-fictitious sources (fictious_item <> 'A') in the
						// structure of the master's product order. With no order linked, the
						// browse stays unfiltered.
						e.Omd.BrowseData.BigFilter.AddFilterExpression(
							0, "lcs.kmenova_karta_skladu.cislo_subjektu",
							$"lcs.kmenova_karta_skladu.cislo_subjektu in (select distinct source from lcs.product_order_structure where product_order = {Format.ToSql(vyrobniPrikaz)} and fictious_item <> 'A')");
					}
					break;
				default:
					break;
			}
		}

		protected override void ItemChangedBefore(ItemChangedEventArgs e)
		{
			base.ItemChangedBefore(e);

			if (e.ActualDs == Entries)
			{
				switch (e.ActualItem)
				{
					case Attributes.Entries.Mnozstvi:
						// A value that does not parse as a decimal raises an error, and the
						// remaining checks are skipped.
						if (!decimal.TryParse(e.NewValue, out decimal novaHodnota))
						{
							Message.Error("Chybně zadaná hodnota množství.");
							return;
						}

						// Rows without a baleni relation skip the upper-bound check, so any parsed
						// quantity is accepted.
						if (e.ActualDs.IsNull(e.ActualRow, StaticRelations.Entries.Baleni))
						{
							return;
						}

						decimal mnozstviSkutecne = Entries.GetItem<decimal>(e.ActualRow, Attributes.Entries.MnozstviSkutecne);

						// Example: with mnozstvi_skutecne at 10, entering 12 raises the error,
						// while 10 or less passes.
						if (mnozstviSkutecne < novaHodnota)
						{
							Message.Error("Množství: %0 nemůže být větší než množství v balení: %1.", novaHodnota, mnozstviSkutecne);
						}

						break;
					default:
						break;
				}
			}
		}

		protected override void ItemChangedAfter(ItemChangedEventArgs e)
		{
			base.ItemChangedAfter(e);

			if (e.ActualDs == Entries)
			{
				switch (e.ActualItem)
				{
					case Attributes.Entries.MnozstviSkutecne:
						// A changed mnozstvi_skutecne is copied into mnozstvi on the same row,
						// with a null value read as zero.
						decimal mnozstviSkutecne = e.ActualDs.GetItem<decimal>(e.ActualRow, e.ActualItem, decimal.Zero);
						DataContainer.SetItem(e.ActualDs, e.ActualRow, Attributes.Entries.Mnozstvi, mnozstviSkutecne);
						break;
					case Attributes.Entries.Mnozstvi:
						// Sums mnozstvi over the rows whose source passes IsValidniZdroj and
						// stores the result as the master's mnozstvi_celkem.
						decimal celkem = decimal.Zero;

						for (int i = 0; i < Entries.RowCount(); i++)
						{
							if (!IsValidniZdroj(Entries.GetRelation(i, StaticRelations.Entries.Zdroj)))
							{
								continue;
							}

							decimal mnozstvi = Entries.GetItem<decimal>(i, Attributes.Entries.Mnozstvi, decimal.Zero);
							celkem += mnozstvi;
						}

						Master.DataContainer.SetItem(Master, 0, Attributes.Master.MnozstviCelkem, celkem);

						// Shares are recomputed only for a positive total, which avoids dividing
						// by zero. With a zero or negative total, the existing pomer values and
						// pomer_celkem are left unchanged.
						if (celkem > decimal.Zero)
						{
							decimal pomerCelkem = decimal.Zero;

							for (int i = 0; i < Entries.RowCount(); i++)
							{
								if (!IsValidniZdroj(Entries.GetRelation(i, StaticRelations.Entries.Zdroj)))
								{
									Entries.DataContainer.SetItem(Entries, i, Attributes.Entries.Pomer, decimal.Zero);
									continue;
								}

								decimal mnozstvi = Entries.GetItem<decimal>(i, Attributes.Entries.Mnozstvi, decimal.Zero);
								// Example: quantities 30 and 10 give a total of 40 and shares of
								// 75 and 25, so pomer_celkem is 100 up to decimal rounding. Rows
								// with an invalid source get a share of 0.
								decimal pomerCelkovy = (mnozstvi / celkem) * 100.0m;

								Entries.DataContainer.SetItem(Entries, i, Attributes.Entries.Pomer, pomerCelkovy);
								pomerCelkem += pomerCelkovy;
							}

							Master.DataContainer.SetItem(Master, 0, Attributes.Master.PomerCelkem, pomerCelkem);
						}
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Once stav is Ukonceno, saving no longer touches the product order. Otherwise the order
		/// quantity is updated first, then its components.
		/// </summary>
		protected override void UpdateAfter(UpdateEventArgs e)
		{
			if (Master.GetItem<string>(0, Attributes.Master.Stav) == EditStyles.Stav.Ukonceno)
			{
				return;
			}

			UpdateMnozstviVP();
			UpdateMnozstviKomponentVP();
		}

		private void UpdateMnozstviVP()
		{
			decimal mnozstviCelkem = Master.GetItem<decimal>(0, Attributes.Master.MnozstviCelkem, decimal.Zero);
			int vyrobniPrikaz = Master.GetRelation(0, StaticRelations.Master.VyrobniPrikaz);

			if (vyrobniPrikaz <= 0)
			{
				return;
			}

			// Reads the linked order's qty and returns early when it already equals
			// mnozstvi_celkem, so the change function runs only when the two differ.
			decimal mnozstviVP = SqlSelect.GetAttribute<decimal>(1188, vyrobniPrikaz, "qty", AttributeTypes.Decimal, decimal.Zero);

			if (mnozstviCelkem == mnozstviVP)
			{
				return;
			}

			int folderNumberVP = SqlSelect.GetFolderNumber(1188, vyrobniPrikaz);

			// Opens ChngQtyPO in the order's folder and initialises it with the order. It then
			// sets its qty parameter to the total and sets ParamsOK before Run. The using block
			// disposes of the function afterwards.
			using (ChngQtyPOCwl cowleyZmenaMnozstviVP = NrsCowley.GetCowley(1188,
				"ChngQtyPO", folderNumberVP, true) as ChngQtyPOCwl)
			{
				cowleyZmenaMnozstviVP.Initialize(vyrobniPrikaz, this);
				cowleyZmenaMnozstviVP.DataContainer.SetItem(cowleyZmenaMnozstviVP.Params, 0, "qty", mnozstviCelkem);
				cowleyZmenaMnozstviVP.ParamsOK = true;
				cowleyZmenaMnozstviVP.Run();
			}
		}

		private void UpdateMnozstviKomponentVP()
		{
			int vyrobniPrikaz = Master.GetRelation(0, StaticRelations.Master.VyrobniPrikaz);

			if (vyrobniPrikaz <= 0)
			{
				return;
			}

			// Groups entry rows by positive source and sums mnozstvi per source. Unlike the master
			// total, these rows are not filtered by IsValidniZdroj. Example: two rows for source 5
			// holding 2 and 3 give one sum of 5. The query is lazy and runs inside the using block
			// below.
			var soucty = Entries.AsEnumerable()
				.Where(row => row.GetRelation(StaticRelations.Entries.Zdroj) > 0)
				.GroupBy(row => row.GetRelation(StaticRelations.Entries.Zdroj))
				.Select(g => new
				{
					Zdroj = g.Key,
					Mnozstvi = g.Sum(row => row.GetItem<decimal>(Attributes.Entries.Mnozstvi, decimal.Zero))
				});

			// One instance is reused for every component. Each component is retrieved, gets
			// qty_net_tmu_u set to zero and qty_tmu set to its source's sum, and is updated before
			// the next one is retrieved.
			using (INrsInstance instance = GetInstance(1189))
			{
				foreach (var soucet in soucty)
				{
					int komponenta = GetKomponentaVP(soucet.Zdroj, vyrobniPrikaz);
					instance.Retrieve(komponenta);
					instance.DataContainer.SetItem(instance.Master, 0, "qty_net_tmu_u", decimal.Zero);
					instance.DataContainer.SetItem(instance.Master, 0, "qty_tmu", soucet.Mnozstvi);
					instance.Update();
				}

				// Components of the order whose source appears on no entry row get both quantities
				// set to zero.
				foreach (int komponenta in GetKomponentyVPBezReceptury(vyrobniPrikaz))
				{
					instance.Retrieve(komponenta);
					instance.DataContainer.SetItem(instance.Master, 0, "qty_net_tmu_u", decimal.Zero);
					instance.DataContainer.SetItem(instance.Master, 0, "qty_tmu", decimal.Zero);
					instance.Update();
				}
			}
		}

		/// <summary>
		/// Returns the order's structure rows whose source is not among the distinct positive
		/// sources of the entry rows.
		/// </summary>
		private NrsArray<int> GetKomponentyVPBezReceptury(int vyrobniPrikaz)
		{
			IEnumerable<int> zdroje = Entries.AsEnumerable()
				.Select(row => row.GetRelation(StaticRelations.Entries.Zdroj))
				.Where(item => item > 0)
				.Distinct();

			DbParameter zdrojeParam = zdroje.ToDbParameter("Zdroje");
			DbParameter vyrobniPrikazParam = vyrobniPrikaz.ToDbParameter("VyrobniPrikaz");

			string sql = $@"
                SELECT
                    pos.cislo_nonsubjektu
                FROM lcs.product_order_structure pos
                WHERE pos.product_order = {vyrobniPrikazParam}
                    AND pos.source NOT IN ({zdrojeParam})";

			return SqlSelect.GetValues<int>(sql, zdrojeParam, vyrobniPrikazParam);
		}

		private int GetKomponentaVP(int zdroj, int vyrobniPrikaz)
		{
			DbParameter zdrojParam = zdroj.ToDbParameter("Zdroj");
			DbParameter vyrobniPrikazParam = vyrobniPrikaz.ToDbParameter("VyrobniPrikaz");

			string sql = $@"
                SELECT
                    cislo_nonsubjektu
                FROM lcs.product_order_structure
                WHERE product_order = {vyrobniPrikazParam}
                    AND source = {zdrojParam}";

			NrsArray<int> komponenty = SqlSelect.GetValues<int>(sql, vyrobniPrikazParam, zdrojParam);

			// Exactly one structure row is expected for the source within the order. When there is
			// none, or more than one, an error names the order and source references.
			if (!komponenty.Any())
			{
				string referenceZdroje = SqlSelect.GetReference(zdroj, 343); 
				string referenceVyrobnihoPrikazu = SqlSelect.GetReference(vyrobniPrikaz, 1188);
				Message.Error("Výrobní příkaz '%0' nemá komponentu VP pro zdroj '%1'.",
					referenceVyrobnihoPrikazu, referenceZdroje);
			}
			else if (komponenty.Count > 1)
			{
				string referenceZdroje = SqlSelect.GetReference(zdroj, 343);
				string referenceVyrobnihoPrikazu = SqlSelect.GetReference(vyrobniPrikaz, 1188);
				Message.Error("Výrobní příkaz '%0' má více komponent VP (@count) pro zdroj '%1'.",
					referenceVyrobnihoPrikazu, referenceZdroje);
			}

			return komponenty.First();
		}

		/// <summary>
		/// A source is valid only if it is positive, has stock card info, and its card type is
		/// neither FasteningMaterialCard nor SkrewCard. Invalid sources count in neither the total
		/// nor the shares.
		/// </summary>
		private bool IsValidniZdroj(int zdroj)
		{
			if (zdroj <= 0)
				return false;

			PrimaryCardStoreInfo info = PrimaryCardStore.GetInfo(zdroj);

			if (info == null)
				return false;

			HashSet<LCS.Interface.EEditStyles.EPrimaryCardType> neplatneTypyKs =
				new HashSet<LCS.Interface.EEditStyles.EPrimaryCardType>
				{
				LCS.Interface.EEditStyles.EPrimaryCardType.FasteningMaterialCard,
				LCS.Interface.EEditStyles.EPrimaryCardType.SkrewCard,
				};

			if (neplatneTypyKs.Contains(info.CardType))
				return false;

			return true;
		}

		/// <summary>
		/// Finds this class's record whose vyrobni_prikaz equals the given order, with 0 meaning no
		/// record was found. A found record gets stav set to Ukonceno and is saved. From then on
		/// its form is locked and UpdateAfter skips the order updates.
		/// </summary>
		internal static void UkonceniProVyrobniPrikaz(int vyrobniPrikaz)
		{
			if (vyrobniPrikaz <= 0)
				return;

			DbParameter vyrobniPrikazParam = vyrobniPrikaz.ToDbParameter("VyrobniPrikaz");
			string sql = $@"
                SELECT
                    {Attributes.Master.System.RecordNumber}
                FROM {Repo.Classes.GetInfo(CisloTridy).MasterTable}
                WHERE {StaticRelations.Master.VyrobniPrikaz} = {vyrobniPrikazParam}";

			int receptura = SqlSelect.GetValue<int>(sql, 0, vyrobniPrikazParam);

			if (receptura <= 0)
				return;

			using (INrsInstance instance = GetInstance(CisloTridy))
			{
				instance.Retrieve(receptura);
				instance.DataContainer.SetItem(instance.Master, 0, Attributes.Master.Stav, EditStyles.Stav.Ukonceno);
				instance.Update();
			}
		}
	}
}

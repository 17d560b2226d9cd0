/*
 * Loads one row of the WMS module configuration table and keeps it server-wide as a cached object
 * under the single key 0. Current reads that entry, which is filled at startup or on demand, and
 * Reload resets it so that a later read builds it from the table again. The store definition lists
 * the configuration table as its dependency. WMSConfigInfo turns the row into read-only fields,
 * passing fallback values to the readers and turning A/N columns into booleans.
 */
using Noris.Stores;
using Noris.Srv;
using System.Data;
using System.Linq;

namespace Noris.Cyvelin.WMS.Stores
{
	public class WmsConfig
	{
		/// <summary>
		/// Znovu nacita konfiguraci
		/// </summary>
		public static void Reload()
		{
			// Key 0 is the only key the definition loads, so this resets the entry that every
			// Current call returns.
			_store.ResetValue(0);
		}

		/// <summary>
		/// The store is fetched from the manager on each access rather than kept in a field, and
		/// the private definition below picks it.
		/// </summary>
		private static IDictionaryStore<int, WMSConfigInfo> _store => Manager.GetStore<IDictionaryStore<int, WMSConfigInfo>>(typeof(WMSconfigStoreDefinition));

		public static WMSConfigInfo Current => _store.GetValue(0);

		[Immutable]
		private class WMSconfigStoreDefinition : StoreDefinition<int, WMSConfigInfo>
		{
			protected override void Init(InitEventArgs ea)
			{
				ea.Scope = StoreScope.ServerGlobal;
				ea.Permanency = StorePermanency.Stateless;
				// The configuration table is the dependency here; WmsMisto's store lists the same
				// table because its zone mask comes from this configuration.
				ea.DependencyIdentifiers.Add("lcs.wms_modul_config_22");
			}

			protected override void LoadStartupItems(LoadStartupItemsEventArgs ea)
			{
				// Fills key 0 during the startup load; LoadOnDemandItem below builds the same
				// entry when it is requested later.
				ea.Items.Add(0, new WMSConfigInfo(this.Load()));
			}

			protected override bool LoadOnDemandItem(LoadOnDemandItemEventArgs ea)
			{
				ea.Item = null;

				// Any key other than 0 gets no item, so the method returns false.
				if (ea.Key == 0)
					ea.Item = new WMSConfigInfo(this.Load());

				return ea.Item != null;
			}

			private DataRow Load()
			{
				// When the table holds several rows, the one with the lowest cislo_nonsubjektu is
				// used.
				string sql = "select top 1 * from lcs.wms_modul_config_22 order by cislo_nonsubjektu";

				var row = SqlSelect.RetrieveDataRow(sql);
				// With no row in the table, message GatWMS022001 is reported.
				if (row == null)
					Message.Error("GatWMS022001");
				return row;
			}
		}


		/// <summary>
		/// Konfigurace WMS modulu.
		/// </summary>
		[Immutable]
		public class WMSConfigInfo
		{
			/// <summary>
			/// Maska pro zony v referencich umisteni.
			/// </summary>
			public readonly string maska_reference_zony;
			public readonly string online_inventura;
			public readonly string rychle_potvrzovani;
			public readonly string castecna_shoda_retezcu;
			public readonly string oznamovat_zmeny_skladu;
			public readonly string wms_ukoly;
			public readonly decimal inventurni_mez;
			public readonly int inventura_funkce_1;
			public readonly int inventura_funkce_2;
			public readonly int inventura_funkce_3;
			public readonly int inventura_filtr_2;
			public readonly int inventura_filtr_3;
			public readonly int nactene_radky;
			public readonly int umisteni_nenalezeno;
			public readonly int sady_vc_od;
			public readonly int poradac_sarzi;
			public readonly int poradac_vyrobnich_cisel;
			public readonly int interval_zprav_wms;
			public readonly int sablona_zprav_wms;
			public readonly bool zamek_ceny;
			public readonly bool podpora_kardex;
			public readonly bool skryvat_kardex_police;
			public readonly bool simulace_kardex;
			public readonly bool prihlasovat_kardex_veze;
			public readonly bool kardex_dual_tray;

            /// <summary>
            /// Flag columns are compared with "A". For example, podpora_kardex "A" gives true,
            /// while "N", any other text or the fallback "N" give false.
            /// </summary>
            public WMSConfigInfo(DataRow r)
			{
				this.maska_reference_zony = Datastore.GetItemString(r, "maska_reference_zony");
				this.oznamovat_zmeny_skladu = Datastore.GetItemString(r, "oznamovat_zmeny_skladu");
				this.online_inventura = Datastore.GetItemString(r, "online_inventura");
				this.wms_ukoly = Datastore.GetItemString(r, "wms_ukoly");
				this.inventurni_mez = Datastore.GetItemDecimal(r, "inventurni_mez", 0);
				this.umisteni_nenalezeno = Datastore.GetItemInt32(r, "umisteni_nenalezeno", 0);
				this.inventura_funkce_1 = Datastore.GetItemInt32(r, "inventura_funkce_1", 0);
				this.inventura_funkce_2 = Datastore.GetItemInt32(r, "inventura_funkce_2", 0);
				this.inventura_funkce_3 = Datastore.GetItemInt32(r, "inventura_funkce_3", 0);
				this.inventura_filtr_2 = Datastore.GetItemInt32(r, "inventura_filtr_2", 0);
				this.inventura_filtr_3 = Datastore.GetItemInt32(r, "inventura_filtr_3", 0);
				this.interval_zprav_wms = Datastore.GetItemInt32(r, "interval_zprav_wms", 0);
				// These two columns fall back to 22318 and 100 rather than to 0 like the other
				// numbers.
				this.sablona_zprav_wms = Datastore.GetItemInt32(r, "sablona_zprav_wms", 22318);
				this.rychle_potvrzovani = Datastore.GetItemString(r, "rychle_potvrzovani", "N");
				this.nactene_radky = Datastore.GetItemInt32(r, "nactene_radky", 100);
				this.zamek_ceny = Datastore.GetItemString(r, "zamek_ceny", "N") == "A";
				this.podpora_kardex = Datastore.GetItemString(r, "podpora_kardex", "N") == "A";
				this.skryvat_kardex_police = Datastore.GetItemString(r, "skryvat_kardex_police", "N") == "A";
				this.simulace_kardex = Datastore.GetItemString(r, "simulace_kardex", "N") == "A";
				this.prihlasovat_kardex_veze = Datastore.GetItemString(r, "prihlasovat_kardex_veze", "N") == "A";
				// Unlike the other Kardex flags, this one falls back to "A", so it reads true
				// unless the column holds some other value.
				this.kardex_dual_tray = Datastore.GetItemString(r, "kardex_dual_tray", "A") == "A";
                this.sady_vc_od = Datastore.GetItemInt32(r, "sady_vc_od", 0);
				this.poradac_sarzi = Datastore.GetItemInt32(r, "poradac_sarzi", 0);
                this.poradac_vyrobnich_cisel = Datastore.GetItemInt32(r, "poradac_vyrobnich_cisel", 0);
				this.castecna_shoda_retezcu = Datastore.GetItemString(r, "castecna_shoda_retezcu", "A");
			}
		}
	}
}

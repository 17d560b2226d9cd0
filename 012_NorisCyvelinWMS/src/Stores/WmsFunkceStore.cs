/*
 * Maps a WMS function number to its standard function, its base function and its parameter text,
 * and caches each number server-wide when it is first requested. WmsFunkce offers lookups over
 * that cache. The store definition queries the function table joined to the standard-function
 * table and lists both tables as dependencies.
 */
using Noris.Stores;
using Noris.Srv;
using System.Data;

namespace Noris.Cyvelin.WMS.Stores
{
	/// <summary>
	/// Query funkce pro práci s touto store.
	/// </summary>
	public static class WmsFunkce
	{
		private static IDictionaryStore<int, WmsFunkceInfo> _store => Manager.GetStore<IDictionaryStore<int, WmsFunkceInfo>>(typeof(WmsFunkceStoreDefinition));

		public static bool TryGetInfo(int funkce, out WmsFunkceInfo myInfo)
			=> _store.TryGetValue(funkce, out myInfo);

		public static WmsFunkceInfo GetInfo(int funkce)
			=> _store.GetValue(funkce);

		public static bool Exists(int funkce)
			=> _store.TryGetValue(funkce, out WmsFunkceInfo _);
	}

	/// <summary>
	/// Informace o standardní a inejvyšší řídící funkci.
	/// </summary>
	[Immutable]
	public sealed class WmsFunkceInfo
	{
		public readonly int StdFce;
		public readonly int BaseFce;
		public readonly string Parametry;

		internal WmsFunkceInfo(DataRow r)
		{
			StdFce    = r.Field<int>("std_fce");
			BaseFce   = r.Field<int>("base_fce");
			// Field<string> yields null for a null parametry column.
			Parametry = r.Field<string>("parametry");
		}
	}


	/// <summary>
	/// Modul 2.2: Mapa z WMS funkce na standardní a základní funkci.
	/// </summary>
	[Immutable]
	sealed class WmsFunkceStoreDefinition : StoreDefinition<int, WmsFunkceInfo>
	{
		protected override void Init(InitEventArgs ea)
		{
			ea.Scope = StoreScope.ServerGlobal;
			ea.Permanency = StorePermanency.Stateless;
			ea.DependencyIdentifiers.Add("lcs.wms_funkce_22");
			ea.DependencyIdentifiers.Add("lcs.wms_funkce_standard_22");
		}

		protected override bool LoadOnDemandItem(LoadOnDemandItemEventArgs ea)
		{
			ea.Item = null;

			DataRow dr = this._GetDataRow(ea.Key);
			if (dr != null)
				ea.Item = new WmsFunkceInfo(dr);

			// A function number without a matching row gets no item and returns false.
			return ea.Item != null;
		}

		private DataRow _GetDataRow(int funkce)
		{
			int cb = WmsConfig.Current.maska_reference_zony.Length;
			// base_fce falls back to standardni_funkce when zakladni_funkce is null, so standard 5
			// with no base gives StdFce 5 and BaseFce 5. The inner join returns no row for a
			// function whose standard function is missing from wms_funkce_standard_22.
			const string sql =
@"select f.standardni_funkce std_fce, isnull(s.zakladni_funkce, f.standardni_funkce) base_fce, f.parametry
from lcs.wms_funkce_22 f
join lcs.wms_funkce_standard_22 s on s.cislo_nonsubjektu = f.standardni_funkce
where f.cislo_subjektu = ";
			return SqlSelect.RetrieveDataRow(sql+ Format.ToSql(funkce));
		}
	}
}

using Noris.Stores;
using Noris.Srv;

namespace Noris.Cyvelin.WMS.Stores
{
	/// <summary>
	/// Query funkce pro práci s touto store.
	/// </summary>
	public static class WmsSkladKardex
	{
		private static IDictionaryStore<int, WmsSkladKardexInfo> _store => Manager.GetStore<IDictionaryStore<int, WmsSkladKardexInfo>>(typeof(WmsSkladKardexStoreDefinition));

		/// <summary>
		/// Zjisti, zda se sklad pouziva v kardexu.
		/// </summary>
		/// <param name="sklad"></param>
		/// <param name="myInfo"></param>
		/// <returns></returns>
		public static bool TryGetInfo(int sklad, out WmsSkladKardexInfo myInfo)
			=> _store.TryGetValue(sklad, out myInfo) && myInfo.KardexVez > 0;

		/// <summary>
		/// Zjisti, zda se sklad pouziva v kardexu.
		/// </summary>
		/// <param name="sklad"></param>
		/// <returns></returns>
		public static WmsSkladKardexInfo GetInfo(int sklad)
			=> _store.GetValue(sklad);

		/// <summary>
		/// Zjisti, zda je specifikovany sklad kardexovy, nebo ne.
		/// </summary>
		/// <param name="sklad">ID skladu.</param>
		/// <returns></returns>
		public static bool HasKardex(int sklad)
		{
			// HasKardex uses GetValue. The loader always builds an item, so a warehouse with no
			// tower gives KardexVez 0 and the result false.
			WmsSkladKardexInfo skladInfo = _store.GetValue(sklad);
			return skladInfo.KardexVez > 0;
		}

		/// <summary>
		/// Overeni, zda sklad existuje.
		/// </summary>
		/// <param name="sklad">ID skladu.</param>
		/// <returns>True, pokud existuje.</returns>
		public static bool Exists(int sklad)
			=> TryGetInfo(sklad, out WmsSkladKardexInfo _);
	}

	/// <summary>
	/// Informace o Kardexāch ve skladu.
	/// </summary>
	[Immutable]
	public sealed class WmsSkladKardexInfo
	{
		/// <summary>
		/// ID Kardex veže.
		/// </summary>
		public readonly int KardexVez;

		/// <summary>
		/// Reference Kardex veže.
		/// </summary>
		public readonly string KardexVezRefer;

		/// <summary>
		/// Název Kardex veže.
		/// </summary>
		public readonly string KardexVezNazev;

		internal WmsSkladKardexInfo(int kardexVez)
		{
			KardexVez = kardexVez;

			// Reference and name are read only when a tower is found. With KardexVez 0 both stay
			// null.
			if (KardexVez > 0)
				SqlSelect.GetRefName(kardexVez, out KardexVezRefer, out KardexVezNazev);
		}
	}

	/// <summary>
	/// Modul 2.2: Mapa skladu a Kardex lokaci.
	/// </summary>
	[Immutable]
	sealed class WmsSkladKardexStoreDefinition : StoreDefinition<int, WmsSkladKardexInfo>
	{
		protected override void Init(InitEventArgs ea)
		{
			ea.Scope = StoreScope.ServerGlobal;
			ea.Permanency = StorePermanency.Stateless;
			// The cache is shared across the server and is invalidated when either the location
			// table or the shelf table changes.
			ea.DependencyIdentifiers.Add("lcs.asv_kardex_lokace");
			ea.DependencyIdentifiers.Add("lcs.asv_kardex_police");
		}

		protected override bool LoadOnDemandItem(LoadOnDemandItemEventArgs ea)
		{
			ea.Item = null;

			// This takes the tower of the first storage location in the warehouse that is linked
			// to a tower location through relation 23796. top 1 has no order by, so if several
			// towers match, which one is returned is not defined.
			string sql =
@"select top 1 kp.kardex_vez
from lcs.misto m
join lcs.vztahysubjektu vs on m.cislo_subjektu = vs.cislo_vztaz_subjektu
join lcs.asv_kardex_lokace kl on kl.cislo_subjektu = vs.cislo_subjektu
join lcs.asv_kardex_police kp on kp.cislo_subjektu = kl.kardex_police
where vs.cislo_vztahu = 23796
and m.sklad = " + Format.ToSql(ea.Key);
			// When nothing matches, the default 0 is used, so every warehouse key caches an item;
			// TryGetInfo and Exists count only an item with a tower.
			var kardexVez = SqlSelect.GetInt32(sql, 0);
			ea.Item = new WmsSkladKardexInfo(kardexVez);

			return ea.Item != null;
		}
	}
}

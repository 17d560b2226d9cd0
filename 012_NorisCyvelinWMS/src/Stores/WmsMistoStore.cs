/*
 * Looks up, for a storage place number, its zone, the priority linked to the place and to its
 * warehouse, its own reference and its passage value, and caches each place server-wide on its
 * first request. WmsMisto offers the lookups. The store definition builds a single SQL row, and
 * WmsMistoInfo copies its columns as strings. Finding the zone needs the zone mask from WmsConfig,
 * which is why the configuration table is one of the store's dependencies.
 */
using Noris.Stores;
using Noris.Srv;
using System.Data;

namespace Noris.Cyvelin.WMS.Stores
{
    /// <summary>
    /// Query funkce pro práci s touto store.
    /// </summary>
    public static class WmsMisto
    {
        private static IDictionaryStore<int, WmsMistoInfo> _store => Manager.GetStore<IDictionaryStore<int, WmsMistoInfo>>(typeof(WmsMistoStoreDefinition));

        public static bool TryGetInfo(int misto, out WmsMistoInfo myInfo)
            => _store.TryGetValue(misto, out myInfo);

        public static WmsMistoInfo GetInfo(int misto)
            => _store.GetValue(misto);

        public static bool Exists(int misto)
            => _store.TryGetValue(misto, out WmsMistoInfo _);
    }

    /// <summary>
    /// Informace o zóně, prioritě skladu a prioritě místa.
    /// </summary>
    [Immutable]
    public sealed class WmsMistoInfo
    {
        public readonly string Zona;
        public readonly string PrioritaSklad;
        public readonly string PrioritaMisto;
        public readonly string Misto;
		public readonly string PruchodSkladem;

		internal WmsMistoInfo(DataRow r)
        {
            // Every column is coalesced to an empty string in the query, so these fields hold ""
            // rather than null when nothing is linked.
            Zona = r["zona"].ToString();
            PrioritaSklad = r["priorita_sklad"].ToString();
            PrioritaMisto = r["priorita_misto"].ToString();
            Misto = r["misto"].ToString();
			PruchodSkladem = r["pruchod_skladem"].ToString();
        }
    }


    /// <summary>
    /// Modul 2.2: Vyčte zónu, prioritu skladu a prioritu místa pro specifikované místo.
    /// </summary>
    [Immutable]
    sealed class WmsMistoStoreDefinition : StoreDefinition<int, WmsMistoInfo>
    {
        protected override void Init(InitEventArgs ea)
        {
            ea.Scope = StoreScope.ServerGlobal;
            ea.Permanency = StorePermanency.Stateless;
            ea.DependencyIdentifiers.Add("wms_misto_store_22");
            ea.DependencyIdentifiers.Add("lcs.wms_modul_config_22");
        }

        protected override bool LoadOnDemandItem(LoadOnDemandItemEventArgs ea)
        {
            ea.Item = null;

            DataRow dr = this._GetDataRow(ea.Key);
            if (dr != null)
                ea.Item = new WmsMistoInfo(dr);

            // A number with no place row gets no item, and the method returns false.
            return ea.Item != null;
        }

        private DataRow _GetDataRow(int umisteni)
        {
            // A zero-length mask turns the zone join off through the cb > 0 condition, which
            // leaves zona as "".
            int cb = WmsConfig.Current.maska_reference_zony.Length;
            // The zone is another place whose reference matches the mask and also starts this
            // place's reference. With mask Z__ and reference Z01-05-03, place Z01 matches both
            // tests, and its pruchod_skladem is preferred over its reference when set. The
            // priorities come from subjects linked through relation 22646 to the place and to its
            // warehouse. top 1 keeps a single row when several match.
            string sql =
@"select top 1
coalesce(zona.pruchod_skladem, zona.reference_subjektu, '') zona, 
coalesce(priorita_sklad.reference_subjektu, '') priorita_sklad, 
coalesce(priorita_misto.reference_subjektu, '') priorita_misto, 
coalesce(m.reference_subjektu, '') misto, 
coalesce(m.pruchod_skladem, '') pruchod_skladem
from lcs.misto m
join lcs.wms_modul_config_22 c on 1 = 1
left outer join lcs.misto zona on " + Format.ToSql(cb) + @" > 0 and zona.reference_subjektu like c.maska_reference_zony and m.reference_subjektu like zona.reference_subjektu + '%'
left outer join lcs.vztahysubjektu vs1 on vs1.cislo_vztahu = 22646 and vs1.cislo_vztaz_subjektu = m.cislo_subjektu
left outer join lcs.subjekty priorita_misto on priorita_misto.cislo_subjektu = vs1.cislo_subjektu
left outer join lcs.vztahysubjektu vs2 on vs2.cislo_vztahu = 22646 and vs2.cislo_vztaz_subjektu = m.sklad
left outer join lcs.subjekty priorita_sklad on priorita_sklad.cislo_subjektu = vs2.cislo_subjektu
where m.cislo_subjektu = " + Format.ToSql(umisteni);

            return SqlSelect.RetrieveDataRow(sql);
        }
    }
}

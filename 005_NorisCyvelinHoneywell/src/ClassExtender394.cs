/*
 * After a save, and only when the system legislation is "CZ", fills missing data on the
 * sk_hlavicka document and its sk_polozka rows. It does this with a fixed sequence of SQL
 * statements keyed by the saved record number. Register stores the instance and hooks
 * UpdateAfterEvent. The statements then fill item utvar, header organizace, item organizace and
 * item kontace, and finally rebuild relation rows taken from the header's sklad. The order matters
 * because later statements read columns that earlier ones fill.
 */
using Noris.Srv;
namespace Noris.Cyvelin.Honeywell
{
/// <summary>
/// Zdrojový doklad je objednávka
/// </summary>
	public class ClassExtender394 : Noris.Srv.IClassExtender
	{
		private Noris.Srv.NrsInstance _Inst;

		public void Register(Noris.Srv.NrsInstance Instance)
		{
			this._Inst = Instance;
			this._Inst.UpdateAfterEvent += new Noris.Srv.UpdateEventHandler(this.UpdateAfterEvent);
		}

		private void UpdateAfterEvent(object sender, UpdateEventArgs e)
		{
			if (Noris.Srv.SystemConfig.CurrentInfo.Legislation == "CZ")
            {
				string _SqlCommand;

				// Copies utvar, obchodni_pripad and aktivita from each item's podklad_polozka row,
				// but only for items whose utvar is still null on a header with stav '0'; an item
				// without a source row keeps nulls.
				_SqlCommand = @"update lcs.sk_polozka
set lcs.sk_polozka.utvar = 
(select top 1 podklad.utvar from lcs.sk_polozka podklad
 where p.podklad_polozka = podklad.cislo_objektu),
 obchodni_pripad = (select top 1 podklad.obchodni_pripad from lcs.sk_polozka podklad
 where p.podklad_polozka = podklad.cislo_objektu),
 aktivita = (select top 1 podklad.aktivita from lcs.sk_polozka podklad
 where p.podklad_polozka = podklad.cislo_objektu)
from lcs.sk_polozka p
join lcs.sk_hlavicka h on h.cislo_subjektu = p.cislo_subjektu
where p.utvar is null
and h.stav='0'
and p.cislo_subjektu = " + Noris.Srv.Format.ToSql(_Inst.RecordNumber);
				Noris.Srv.SqlSelect.ExecuteNonQuery(_SqlCommand);
				
				// Runs second, so it only reaches items the source copy left without utvar, taking
				// the relation 22253 target of the kmenova_karta_skladu named in vyrobni_cislo.
				_SqlCommand = @"update lcs.sk_polozka
set lcs.sk_polozka.utvar = vs.cislo_vztaz_subjektu
from lcs.sk_polozka p
join lcs.sk_hlavicka h on h.cislo_subjektu = p.cislo_subjektu
join lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = p.vyrobni_cislo
join lcs.vztahysubjektu vs on vs.cislo_subjektu = kks.cislo_subjektu and vs.cislo_vztahu=22253
where p.utvar is null
and h.stav='0'
and p.cislo_subjektu = " + Noris.Srv.Format.ToSql(_Inst.RecordNumber);
				Noris.Srv.SqlSelect.ExecuteNonQuery(_SqlCommand);

				// Takes the header's organizace, obchodni_pripad and aktivita from a typ '1' or
				// '2' header that an item points to through pohyb; top 1 has no ORDER BY, so with
				// several such headers the pick is not fixed.
				_SqlCommand = @"update lcs.sk_hlavicka
set lcs.sk_hlavicka.organizace = 
(select top 1 sh.organizace from lcs.sk_hlavicka sh
 join lcs.sk_polozka p on sh.cislo_subjektu = p.pohyb
 where p.cislo_subjektu = lcs.sk_hlavicka.cislo_subjektu
 and sh.typ in ('1','2')),
 obchodni_pripad = (select top 1 sh.obchodni_pripad from lcs.sk_hlavicka sh
 join lcs.sk_polozka p on sh.cislo_subjektu = p.pohyb
 where p.cislo_subjektu = lcs.sk_hlavicka.cislo_subjektu
 and sh.typ in ('1','2')),
 aktivita = (select top 1 sh.aktivita from lcs.sk_hlavicka sh
 join lcs.sk_polozka p on sh.cislo_subjektu = p.pohyb
 where p.cislo_subjektu = lcs.sk_hlavicka.cislo_subjektu
 and sh.typ in ('1','2'))
where lcs.sk_hlavicka.organizace is null
and lcs.sk_hlavicka.stav='0'
and lcs.sk_hlavicka.cislo_subjektu = " + Noris.Srv.Format.ToSql(_Inst.RecordNumber);
				Noris.Srv.SqlSelect.ExecuteNonQuery(_SqlCommand);

				// Overwrites every item's organizace with the header value, so it must follow the
				// header fill above.
				_SqlCommand = @"update lcs.sk_polozka
set organizace = h.organizace
from lcs.sk_polozka p
join lcs.sk_hlavicka h on h.cislo_subjektu = p.cislo_subjektu
where h.stav='0'
and p.cislo_subjektu = " + Noris.Srv.Format.ToSql(_Inst.RecordNumber);
				Noris.Srv.SqlSelect.ExecuteNonQuery(_SqlCommand);

				// Fills empty kontace from predpis_sk_pohyb by the header's druh_sk_pohyb and the
				// 2339-linked ucto_skupina_zbozi of the item's zdroj. The WHERE on s drops
				// unmatched rows. The group reference's first five characters must equal 'ZBOŽÍ'
				// when the document has a relation 2358 row, and otherwise must match those of the
				// zdroj reference.
				_SqlCommand = @"update lcs.sk_polozka
set kontace = lcs.predpis_sk_pohyb.prvni_kontace 
from lcs.sk_polozka
left outer join lcs.subjekty s1 on s1.cislo_subjektu = lcs.sk_polozka.zdroj 
left outer join lcs.sk_hlavicka sh on sh.cislo_subjektu = lcs.sk_polozka.cislo_subjektu
left outer join lcs.vztahysubjektu v on v.cislo_vztahu = 2339 and v.cislo_vztaz_subjektu = lcs.sk_polozka.zdroj
left outer join lcs.predpis_sk_pohyb on lcs.predpis_sk_pohyb.druh_sk_pohyb = sh.druh_sk_pohyb
and v.cislo_subjektu = lcs.predpis_sk_pohyb.ucto_skupina_zbozi
left outer join lcs.subjekty s on lcs.predpis_sk_pohyb.ucto_skupina_zbozi = s.cislo_subjektu
where left(s.reference_subjektu,5) = 
case when exists (select 1 from lcs.vztahysubjektu v2
where v2.cislo_vztahu = 2358 and v2.cislo_subjektu = lcs.sk_polozka.cislo_subjektu)
then 'ZBOŽÍ' else left(s1.reference_subjektu,5) end
and lcs.sk_polozka.kontace is null
and lcs.sk_polozka.cislo_subjektu = " + Noris.Srv.Format.ToSql(_Inst.RecordNumber);
				Noris.Srv.SqlSelect.ExecuteNonQuery(_SqlCommand);

				_SqlCommand = "delete lcs.vztahysubjektu where cislo_vztahu=2370 and cislo_subjektu=" + Noris.Srv.Format.ToSql(_Inst.RecordNumber);
				Noris.Srv.SqlSelect.ExecuteNonQuery(_SqlCommand);
				_SqlCommand = @"insert lcs.vztahysubjektu
					(cislo_vztahu, cislo_subjektu, cislo_vztaz_subjektu)
					select 2370, sh.cislo_subjektu, v.cislo_vztaz_subjektu
					from lcs.sk_hlavicka sh
					join lcs.vztahysubjektu v 
					on  v.cislo_vztahu = 10831 and v.cislo_subjektu = sh.sklad
					where sh.cislo_subjektu =" + Noris.Srv.Format.ToSql(_Inst.RecordNumber);
				Noris.Srv.SqlSelect.ExecuteNonQuery(_SqlCommand);
				
				// Same rebuild per item: one objektsubjekt row for every item and every 10831
				// target of the sklad; unlike the updates above, these rebuilds ignore stav.
				_SqlCommand = "delete lcs.objektsubjekt where cislo_vztahu = 2373 and cislo_dokladu =" + Noris.Srv.Format.ToSql(_Inst.RecordNumber);
				Noris.Srv.SqlSelect.ExecuteNonQuery(_SqlCommand);
				_SqlCommand = @"insert lcs.objektsubjekt
					(cislo_vztahu, cislo_dokladu, cislo_objektu, cislo_subjektu)
					select 2373, sp.cislo_subjektu, sp.cislo_objektu, v.cislo_vztaz_subjektu
					from lcs.sk_hlavicka sh
					join lcs.sk_polozka sp on sp.cislo_subjektu = sh.cislo_subjektu
					join lcs.vztahysubjektu v 
					on  v.cislo_vztahu = 10831 and v.cislo_subjektu = sh.sklad
					where sh.cislo_subjektu =" + Noris.Srv.Format.ToSql(_Inst.RecordNumber);
				Noris.Srv.SqlSelect.ExecuteNonQuery(_SqlCommand);
			}
		}
	}
}

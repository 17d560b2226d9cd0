/*
 * After a save whose WMS function maps to BaleniZasilkyHlavickove and whose rozpocitavat_cenu
 * parameter is 'A', splits a shipment price and a cash-on-delivery amount over the parcels linked
 * to the master by relation 23122. Both totals come from SQL over documents linked to this record
 * by relation 23008. Each is rounded up, divided evenly rounding down, and the remainder goes to
 * the lowest-numbered parcel. Each parcel is loaded as its own instance, changed and saved.
 */
using System;
using Noris.Srv;
using Noris.Cyvelin.WMS;
using Noris.Repo;

namespace Noris.Cyvelin.Honeywell
{
	/// <summary>
	/// Rozpočítání ceny balíků dle informací atributů. Nastavuje cenu zásilky a v případě nutnosti i dobírky. 
	/// </summary>
	internal class ClassExtender22264 : Noris.Srv.IClassExtender
	{
		private Noris.Srv.NrsInstance _Inst;

		public void Register(Noris.Srv.NrsInstance Instance)
		{
			_Inst = Instance;
			_Inst.UpdateAfterEvent += new Noris.Srv.UpdateEventHandler(_Inst_UpdateAfterEvent);
		}

		private void _Inst_UpdateAfterEvent(object sender, Noris.Srv.UpdateEventArgs e)
		{
			int Funkce;
			Funkce = _Inst.Master.GetItemInt32(0, "wms_funkce", 0);
			WMSFunkce fx = (WMSFunkce)SqlSelect.GetAttributeInt32(22257, Funkce, "standardni_funkce", false, 0);
			switch (fx)
			{
				case Noris.Cyvelin.WMS.WMSFunkce.BaleniZasilkyHlavickove: //22032
					if (WmsFunkceInst.GetParametr(Funkce, "rozpocitavat_cenu", "N")=="A")
					{
						//Zjištění, zda je objekt WMS typu balík
						Int32Array balicky;
						if (_Inst.MasterRelations.GetRelations(23122, RelationSide.Left, out balicky) > 0)
						{
							// Per document, the header's cena_celkem counts unless an item has an
							// activity linked through 10747, in which case a fixed value counts
							// instead.
							string sql = @"select sum(case when a.cislo_objektu is null then h.cena_celkem else 30000.0 end)
from lcs.sk_hlavicka h 
join lcs.vztahysubjektu vs on vs.cislo_vztahu = 23008 and vs.cislo_vztaz_subjektu = h.cislo_subjektu 
outer apply (select top 1 p.cislo_objektu  from lcs.sk_polozka p 
  join lcs.objektsubjekt os on os.cislo_vztahu = 10747 and os.cislo_objektu = p.cislo_objektu and os.cislo_dokladu = p.cislo_subjektu
  join lcs.aktivita a on a.cislo_subjektu = os.cislo_subjektu where p.cislo_subjektu = h.cislo_subjektu) a
where vs.cislo_subjektu =" + Format.ToSql(_Inst.RecordNumber);
							decimal Cena = Math.Ceiling(SqlSelect.GetDecimal(sql));
							// The parcel count is at least one here, as the relation check passed;
							// e.g. Cena 1000 over 3 parcels gives CenaDav 333, so the first gets
							// 1000 - 2*333 = 334 and the others 333, summing to 1000.
							decimal CenaDav = Math.Floor(Cena / (balicky.Length));
							// Items linked to activity items add fakturovat raised by the VAT
							// rate, e.g. 100 at 21 gives 121; documents without such items add
							// cena_celkem.
							sql = @"select sum(case when p.cislo_objektu is null then h.cena_celkem else a.fakturovat * (1.0  + a.sazba_dph /100.0) end)
from lcs.sk_hlavicka h 
join lcs.vztahysubjektu vs on vs.cislo_vztahu = 23008 and vs.cislo_vztaz_subjektu = h.cislo_subjektu 
left outer join (lcs.sk_polozka p 
  join lcs.objektsubjekt os on os.cislo_vztahu = 10747 and os.cislo_objektu = p.cislo_objektu and os.cislo_dokladu = p.cislo_subjektu
  join lcs.aktivita_polozka a on a.cislo_subjektu = os.cislo_subjektu ) on p.cislo_subjektu = h.cislo_subjektu
where vs.cislo_subjektu =" + Format.ToSql(_Inst.RecordNumber);
							decimal Dobirky = Math.Ceiling(SqlSelect.GetDecimal(sql));
							decimal DobirkyDav = Math.Floor(Dobirky / (balicky.Length));
							// Sorting puts the remainder on the lowest parcel number, whatever the
							// relation order.
							balicky.Sort();
							for (int i = 0; i < balicky.Length; i++)
							{
								using (INrsInstance Balik = NrsInstance.GetInstance(22351))
								{
									Balik.Retrieve(balicky[i]);
									//Cena za zasilku je zaokrouhlena dolu a prebytek je dan prvni krabici.
									Balik.DataContainer.SetItem(Balik.Master, 0, "cena_zasilky", (i == 0 ? Cena - (balicky.Length - 1) * CenaDav : CenaDav));
									// The cash-on-delivery amount is set only on parcels whose
									// typ_ciselne_rady is '1'; others keep theirs.
									if (Balik.Master.GetItemString(0, "typ_ciselne_rady") == "1")
										//Cena za dobirku je zaokrouhlena dolu a prebytek je dan prvni krabici. 
										Balik.DataContainer.SetItem(Balik.Master, 0, "cena_dobirky", (i == 0 ? Dobirky - (balicky.Length - 1) * DobirkyDav : DobirkyDav));
									// Parcels already holding these amounts are not saved again;
									// using disposes each instance after its parcel.
									if (Balik.HasChanges) Balik.Update();
								}
							}

						}
					}
					break;
			}
		}
	}
}

/*
 * Hooks a set of extenders into host instance events so that saving or editing records of several
 * classes runs extra SQL or adjusts the form. Each Register stores the instance, some through a
 * WeakReference, and subscribes handlers. The handlers later read the instance's RecordNumber, its
 * Master header row and its Entries rows. They then either run direct SQL against lcs tables or
 * set relations and cell values in the data container. After-save handlers work on data already
 * written and keyed by RecordNumber, while before-update and item-changed handlers change values
 * still in memory, and several branches run only under the CZ legislation setting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Microsoft.Win32;

using Noris.Clients;
using Noris.LCS.Base;
using static Noris.LCS.Base.Globals;
using Noris.LCS.Helios;
using Noris.LCS.Invoice;
using Noris.LCS.PrimaryVATDocument;
using Noris.Repo;


using Noris.Srv;

using Noris.UI;


namespace Noris.Cyvelin.Honeywell
{
	/// <summary>
	/// Aktualizuje den splatnosti ve faktuře (cislo_documentu = 65) na databázé straně na základě hodnot nastavených v platební podmínce
	/// </summary>
	[Serializable]
	public class ClassExtender65 : IClassExtender
	{
		//--------------------------------------------------------------------
		WeakReference __Inst;
		/// <summary>
		/// Resolves to null once the registered instance has been collected, so the extender never
		/// keeps the instance alive by itself.
		/// </summary>
		NrsInstance _Inst { get { return (__Inst != null && __Inst.IsAlive ? __Inst.Target : null) as NrsInstance; } }
		//--------------------------------------------------------------------
		public void Register(Noris.Srv.NrsInstance instance)
		{
			__Inst = new WeakReference(instance);
			// The handler is attached through the reference stored just above, which still points
			// at the live instance passed in.
			_Inst.UpdateAfterEvent += _UpdateAfterEvent;
		}
		//--------------------------------------------------------------------
		private void _UpdateAfterEvent(object sender, Noris.Srv.UpdateEventArgs e)
		{
			//----------------------------------------------------------------------------------------
			//Každá faktura musí mít vazbu na kontaktní osobu, která má el.fakturaci a to buď
			//na expozituru nebo pokud ne, pak na organizaci.
			//Pokud expozitura ani organizace kontaktní osobu s el.fakturací nemá, nevytvoří se vazba.
			//Nová vazba 22953
			//----------------------------------------------------------------------------------------
			string sql = @"INSERT lcs.vztahysubjektu (cislo_subjektu, cislo_vztahu, cislo_vztaz_subjektu)
                SELECT DISTINCT fv.cislo_subjektu, 22953, k.cislo_subjektu
                FROM lcs.faktura_vydana_hlavicka fv
                LEFT OUTER JOIN lcs.vztahysubjektu v3 ON v3.cislo_subjektu = fv.expozitura AND v3.cislo_vztahu = 10768
                LEFT OUTER JOIN lcs.uda_expozitura_cizi uda_expo ON uda_expo.cislo_subjektu = fv.expozitura
                LEFT OUTER JOIN lcs.vztahysubjektu v2 ON v2.cislo_subjektu = fv.organizace AND v2.cislo_vztahu = 10769
                LEFT OUTER JOIN lcs.expozitura_cizi ec ON ec.cislo_subjektu = CASE 
					WHEN v3.cislo_vztaz_subjektu IS NOT NULL THEN v3.cislo_vztaz_subjektu 
					WHEN fv.expozitura IS NOT NULL AND uda_expo.plati_sama = 'A' THEN fv.expozitura 
					ELSE v2.cislo_vztaz_subjektu END
                LEFT OUTER JOIN lcs.kontaktni_osoby k ON 
					(ec.cislo_subjektu IS NOT NULL AND k.cislo_expozitury = ec.cislo_subjektu) OR 
					(ec.cislo_subjektu IS NULL AND k.cislo_organizace = fv.organizace AND k.cislo_expozitury is null)
                JOIN lcs.uda_kontaktni_osoby uda ON uda.cislo_subjektu = k.cislo_subjektu AND uda.el_fakturace = 'A'
                WHERE fv.cislo_subjektu = " + Noris.Srv.Format.ToSql(_Inst.RecordNumber) + @"
                AND NOT EXISTS (select * from lcs.vztahysubjektu v where v.cislo_subjektu = fv.cislo_subjektu and v.cislo_vztahu = " + 22953 + ")";
			// Runs on every save and whatever the state. The DISTINCT and the NOT EXISTS guard
			// mean a second save inserts nothing once the invoice has any 22953 relation. The
			// contact comes from the 10768 target of the expozitura, else the expozitura itself
			// when plati_sama is 'A', else the organization's 10769 target. With none resolved,
			// contacts of the organization that have no expozitura are used. The inner join on
			// el_fakturace = 'A' leaves no row, and so no insert, when no such contact exists.
			SqlSelect.ExecuteNonQuery(sql);
			//-----------------------------------
			// Aktualizace data splatnosti
			//------------------------------------
			string stav = this._Inst.Master.GetItemString(0, "stav");
			// Any other state, an empty value included, leaves the stored due date alone.
			if (stav == "0") //jen rozpracovaná fv, jinak se už nemění
			{
				//Zjistím posun splatnosti v platební podmínce
				sql = @"select top 1 case when uda.splatnost_eom in ('A') then isnull(pp.posun_splatnosti, 0) else 0 end
				from lcs.faktura_vydana_hlavicka fh
				left outer join lcs.platebni_podminka pp on pp.cislo_subjektu = 
				coalesce(
				(select top 1 sh.platebni_podminka from lcs.vztahysubjektu v1 join lcs.sk_hlavicka sh on sh.cislo_subjektu = v1.cislo_vztaz_subjektu where v1.cislo_subjektu = fh.cislo_subjektu and v1.cislo_vztahu = 5329),
				(select top 1 v1.cislo_subjektu from lcs.vztahysubjektu v1 where v1.cislo_vztahu = 6234 and v1.cislo_vztaz_subjektu = fh.organizace),
				(select top 1 t1.platebni_podminka from lcs.org_odberatel t1 where t1.organizace = fh.organizace)
				)
				left outer join lcs.uda_platebni_podminka uda on uda.cislo_subjektu = pp.cislo_subjektu
				where fh.cislo_subjektu = " + Noris.Srv.Format.ToSql(_Inst.RecordNumber);
				// The payment terms are the first non-null of three lookups: the terms of the
				// sk_hlavicka linked through relation 5329, then the subject of relation 6234 that
				// points at the organization, then the organization's org_odberatel row. The shift
				// is non-zero only when those terms have splatnost_eom 'A'.
				int posunSplatnosti = SqlSelect.GetInt32(sql);
				// A zero or negative shift skips the update, so terms without the end-of-month
				// flag keep the due date already stored.
				if (posunSplatnosti > 0)
				{
					//Pokud je posun, aktualizuji datum splatnosti na konec měsíce datum_duzp + posun
					sql = @"update lcs.faktura_vydana_hlavicka 
					set datum_splatnosti = dateadd(day," + Noris.Srv.Format.ToSql(posunSplatnosti) + @",dateadd(day,-day(dateadd(month,1,datum_duzp)),dateadd(month,1,datum_duzp))) 
					where cislo_subjektu = " + Noris.Srv.Format.ToSql(_Inst.RecordNumber);
					// Month end is one month after datum_duzp minus that date's day number. For example,
					// datum_duzp 15 March gives 15 April minus 15 days, which is 31 March. With a
					// shift of 10 the due date becomes 10 April. For 31 January, SQL Server clamps
					// the added month to 28 or 29 February, and subtracting its 28 or 29 days lands
					// on 31 January as well.
					SqlSelect.ExecuteNonQuery(sql);
				}
			}
		}
	}


	/// <summary>
	/// Aktualizuje název faktury podle variabilního symbolu.
	/// </summary>
	/// 
	[Serializable]
	public class ClassExtender65Name : IClassExtender
	{
		//--------------------------------------------------------------------
		WeakReference __Inst;
		NrsInstance _Inst { get { return (__Inst != null && __Inst.IsAlive ? __Inst.Target : null) as NrsInstance; } }
		//--------------------------------------------------------------------
		public void Register(Noris.Srv.NrsInstance instance)
		{
			__Inst = new WeakReference(instance);
			_Inst.UpdateAfterEvent += _UpdateAfterEvent;
		}
		//--------------------------------------------------------------------
		private void _UpdateAfterEvent(object sender, Noris.Srv.UpdateEventArgs e)
		{

			// The name is rebuilt from Reference on every save and set on the in-memory instance
			// first. The two table updates below write the same string to the stored record.
			string nazev = Noris.LCS.Base.Globals.VyrobVariabilniSymbol(_Inst.Reference, "N");
			_Inst.Name = nazev;
			//Aktualizujeme název faktury
			if (_Inst.RecordNumber > 0)
			{
				// Only reached for a record number above zero, so an instance without a stored
				// record gets just the in-memory name.
				string sql = @"UPDATE lcs.faktura_vydana_hlavicka
                    SET nazev_subjektu = " + Noris.Srv.Format.ToSql(nazev) + @"
                    WHERE cislo_subjektu = " + Noris.Srv.Format.ToSql(_Inst.RecordNumber);
				SqlSelect.ExecuteNonQuery(sql);
				//Tabulka faktura_vydana_hlavicka dědí ze subjektu, proto se název aktualizuje i v tabulce subjektů
				sql = @"UPDATE lcs.subjekty
                    SET nazev_subjektu = " + Noris.Srv.Format.ToSql(nazev) + @"
                    WHERE cislo_subjektu = " + Noris.Srv.Format.ToSql(_Inst.RecordNumber);
				SqlSelect.ExecuteNonQuery(sql);
			}
		}
	}


	/// <summary>
	/// U ceníku se prodejní cena ukládá na 2 des. místa, při uložení se mohou vyskytnout nepřesnosti, proto se cena zaokrouhlí na 2 des. místa.
	/// </summary>
	public class ClassExtender783 : Noris.Srv.IClassExtender
	{
		#region Register

		/// <summary>
		/// Holds the instance strongly, unlike the WeakReference extenders above.
		/// </summary>
		private NrsInstance _Inst;

		public void Register(Noris.Srv.NrsInstance Instance)
		{
			_Inst = Instance;
			_Inst.UpdateAfterEvent += new UpdateEventHandler(UpdateAfter);
		}

		#endregion

		#region UpdateAfter

		public void UpdateAfter(object sender, Noris.Srv.UpdateEventArgs e)
		{
			// Rounds every predem_stanovena_cena row tied to this record through
			// cislo_nonsubjektu. A stored 12.345 becomes 12.35 under SQL Server's round, and
			// running it again changes nothing.
			string sql = "update lcs.predem_stanovena_cena set cena = round(cena,2) where cislo_nonsubjektu = " + Noris.Srv.Format.ToSql(_Inst.RecordNumber);
			Noris.Srv.SqlSelect.ExecuteNonQuery(sql);
		}
		#endregion

	}


	/// <summary>
	/// Extender 825 - Výdejka do výroby^2
	/// </summary>
	public partial class ClassExtender825 : Noris.Srv.IClassExtender
	{
		#region Register

		private NrsInstance _Inst;

		public void Register(Noris.Srv.NrsInstance Instance)
		{
			_Inst = Instance;
			_Inst.ItemChangedAfterEvent += new ItemChangedEventHandler(ItemChangedAfter);
			_Inst.UpdateAfterEvent += new UpdateEventHandler(UpdateAfter);

			// Fires after an entry row is reset; e.ActualRow is the row that receives the default
			// location.
			_Inst.ResetEntryAfterEvent += new ResetEntryEventHandler(_Inst_ResetEntryAfterEvent);
		}

		private void _Inst_ResetEntryAfterEvent(object sender, ResetEntryEventArgs e)
		{
			//auto vyplnění umístění dle nastavení ve skladu
			int sklad = _Inst.Master.GetItemInt32(0, "sklad", 0);
			// Only works when the header has a warehouse. Its class number is looked up so that
			// implicitni_umisteni can be read from the right class, and a zero result sets
			// nothing, leaving umisteni as the reset left it.
			if (sklad > 0)
			{
				int classNumber = Noris.Srv.SqlSelect.GetClassNumber(sklad);
				int zdroj = Noris.Srv.SqlSelect.GetAttributeInt32(classNumber, sklad, "implicitni_umisteni", false);
				if (zdroj > 0)
					_Inst.DataContainer.SetRelation(_Inst.Entries, e.ActualRow, "umisteni", zdroj);

			}

		}


		#endregion

		#region UpdateAfter


		public void UpdateAfter(object sender, Noris.Srv.UpdateEventArgs e)
		{
			// Both branches rely on the audit transaction, so with no active auditor the save gets
			// none of these updates.
			if (Noris.Kernel.Auditor.IsActive)
			{
				string sql;
				//Výdejka do výroby
				int funject = Noris.Srv.SqlSelect.GetAttributeInt32(115, Noris.Kernel.Auditor.Current.TransNumber, "funject");//zjistím jakého funject se týká uložení v auditu
				// funject is read from the class 115 record of the current audit transaction. Only
				// the two values tested here trigger work; any other value does nothing.
				if (funject == 1654)//SkPohybVybraniZVyroby
				{
					// Replaces the stav_real of each activity with the 7710 target of its current
					// stav_real. The activities affected are those linked through relation 22317
					// to an item p1 that is the podklad of an item of this document. Activities
					// whose state has no 7710 relation drop out of the join and stay as they are.
					sql = "update lcs.aktivita " +
						"set stav_real=vs.cislo_vztaz_subjektu " +
						"from lcs.aktivita " +
						"join lcs.objektsubjekt os on lcs.aktivita.cislo_subjektu=os.cislo_subjektu and os.cislo_vztahu=22317 " +
						"join lcs.vnitro_sk_polozka p1 on p1.cislo_objektu= os.cislo_objektu " +
						"join lcs.vnitro_sk_polozka p2 on p2.podklad= p1.cislo_objektu " +
						"join lcs.vztahysubjektu vs on vs.cislo_subjektu=lcs.aktivita.stav_real and vs.cislo_vztahu=7710 " +
						"where p2.cislo_subjektu =" + Noris.Srv.Format.ToSql(_Inst.RecordNumber);
					Noris.Srv.SqlSelect.ExecuteNonQuery(sql);

				}


				//Kompletace^2
				if (funject == 2685)//SKOMPLETACE2INSTANCE
				{
					// Copies recipient data from each sk_hlavicka whose 8562 relation points at
					// this document. It uses organizace2 and expozitura2 when organizace2 is set,
					// otherwise organizace and expozitura. The datum_plan text carries its own
					// trailing comma, so the statement stays valid whether or not that text is
					// inserted.
					sql = @"update lcs.vnitro_sk_hlavicka set prijemce = 
                                                     case when sh.organizace2 is not null then sh.organizace2
                                                     else sh.organizace end, expozitura_prijemce = 
                                                     case when sh.organizace2 is not null then sh.expozitura2
													else sh.expozitura end," + (SystemConfig.CurrentInfo.Legislation == "CZ" ? " datum_plan = sh.datum_plan," : "") + @"
													obchodni_pripad = sh.obchodni_pripad 
                                                    from lcs.sk_hlavicka sh 
                                                    join lcs.vztahysubjektu v on v.cislo_vztahu = 8562 and sh.cislo_subjektu = v.cislo_subjektu 
                                                    where v.cislo_vztaz_subjektu = lcs.vnitro_sk_hlavicka.cislo_subjektu 
                                                    and lcs.vnitro_sk_hlavicka.cislo_subjektu =" + Noris.Srv.Format.ToSql(_Inst.RecordNumber);
					Noris.Srv.SqlSelect.ExecuteNonQuery(sql);
					//nastavení kódu dokladu
					sql = "update lcs.subjekty set nazev_subjektu = 'P2' from lcs.vnitro_sk_hlavicka vh where vh.cislo_subjektu = lcs.subjekty.cislo_subjektu and vh.obchodni_pripad is not null and vh.cislo_subjektu = " + Noris.Srv.Format.ToSql(_Inst.RecordNumber);
					// Must follow the header update, because 'P2' is set only when
					// obchodni_pripad, copied just above, is not null.
					Noris.Srv.SqlSelect.ExecuteNonQuery(sql);


					//Nastavení umístění
					sql = "update lcs.vnitro_sk_polozka set umisteni = coalesce(hl.kont_osoba_prijemce, hl.expozitura_prijemce, hl.prijemce) " +
									"from lcs.vnitro_sk_hlavicka  hl " +
									"where hl.cislo_subjektu = lcs.vnitro_sk_polozka.cislo_subjektu and lcs.vnitro_sk_polozka.typ = '1' " +
									"and lcs.vnitro_sk_polozka.cislo_subjektu = " + Noris.Srv.Format.ToSql(_Inst.RecordNumber);
					// Needs the recipient fields filled above. Each item of typ '1' gets the first
					// non-null of contact person, expozitura and recipient; with no contact but an
					// expozitura, the expozitura is used.
					Noris.Srv.SqlSelect.ExecuteNonQuery(sql);

					// Adds relation 10788 from this document to every 5510 target of the documents
					// whose 8562 relation points here.
					sql = @"insert lcs.vztahysubjektu (cislo_subjektu, cislo_vztaz_subjektu, cislo_vztahu) 
                            select  v2.cislo_vztaz_subjektu, 
                            v.cislo_vztaz_subjektu, 10788
                            from lcs.vztahysubjektu v 
                            join lcs.vztahysubjektu v2 on v2.cislo_vztahu = 8562 
                            and v2.cislo_subjektu = v.cislo_subjektu 
                            where v.cislo_vztahu = 5510
                            and not exists (select * from lcs.vztahysubjektu v3 where v3.cislo_vztahu = 10788
                            and v3.cislo_subjektu = v2.cislo_vztaz_subjektu and v3.cislo_vztaz_subjektu = v.cislo_vztaz_subjektu)
                            and v2.cislo_vztaz_subjektu = " + Noris.Srv.Format.ToSql(_Inst.RecordNumber);
					// Rows of relation 10788 that already exist are not inserted again, so a
					// repeated save adds no duplicates.
					Noris.Srv.SqlSelect.ExecuteNonQuery(sql);
				}
			}
		}


		#endregion
	}


    /// <summary>
    /// Operace v reálném čase (před uložením)
    /// </summary>
    [Serializable]
    public class ClassExtenderChytryFormular : IClassExtender
    {
        #region Významná místa vnější metody

        WeakReference __Inst;
        NrsInstance _Inst { get => (__Inst != null && __Inst.IsAlive ? __Inst.Target : null) as NrsInstance; }

        /// <summary>
        /// True only when Entries has every column listed in Sklady; with either column missing,
        /// all three handlers return without touching the form. An empty Sklady would give true,
        /// since All over no items is true.
        /// </summary>
        protected bool Aktivovat
        {
            get
            {
                List<bool> result = new List<bool>();

                foreach (string sloupec in Sklady.Keys)
                    result.Add(_Inst.Entries.ColumnsContains(sloupec));

                bool ok = result.All(x => x);

                return ok;
            }
        }

        public void Register(NrsInstance instance)
        {
            __Inst = new WeakReference(instance);

            // Loading fills the stock columns, any form data change only recolours them, and a
            // relation change on sklad or zdroj reloads a single row.
            _Inst.RetrieveAfterEvent += _RetrieveAfterEvent;
            _Inst.Form.DataChangedEvent += _FormDataChangedEvent;
            _Inst.RelationChangedAfterEvent += _RelationChangedAfterEvent;
        }

        private void _RetrieveAfterEvent(object sender, RetrieveEventArgs e)
        {
            if (!Aktivovat)
                return;

            // Fills every row after a retrieve, so _Obarveni has quantities to compare.
            for (int i = 0; i < _Inst.Entries.RowCount(); i++)
                _Nacteni(i);
        }

        private void _FormDataChangedEvent(object sender, FormDataChangedEventArgs e)
        {
            if (!Aktivovat)
                return;

            for (int i = 0; i < _Inst.Entries.RowCount(); i++)
                _Obarveni(i);

        }

        private void _RelationChangedAfterEvent(object sender, RelationChangedEventArgs e)
        {
            if (!Aktivovat)
                return;

            // Reacts only to relations on entry rows; header relation changes leave the stock
            // columns alone.
            if (e.ActualDs == _Inst.Entries)
                switch (e.RelationData.RelationColumnName)
                {
                    case "sklad":
                    case "zdroj":
                        _Nacteni(e.ActualRow);
                        break;
                }
        }

        #endregion

        /// <summary>
        /// Slovník sledovaných skladů (název sloupce -> číslo skladu).
        /// </summary>
        protected Dictionary<string, int> Sklady =
            new Dictionary<string, int>
            {
                { "$udf_pocet_disp_sklad1", 574 },
                { "$udf_pocet_disp_sklad2", 17981027 },
            };


        /// <summary>
        /// Writes pocet_disp from stav_sk for the row's zdroj in each warehouse of Sklady into that
        /// warehouse's column. With no zdroj, the columns are set to null.
        /// </summary>
        private void _Nacteni(int radek)
        {
            int zdroj = _Inst.Entries.GetItem<int>(radek, "zdroj", 0);

            string sqlByZdrojSklad = "SELECT pocet_disp FROM lcs.stav_sk WHERE sklad = @sklad AND zdroj = @zdroj";
            // @zdroj is substituted once per row, while @sklad stays in the template so each
            // warehouse gets its own copy. Replacing both in one string would leave no placeholder
            // for the second warehouse.
            sqlByZdrojSklad = sqlByZdrojSklad.Replace("@zdroj", Format.ToSql(zdroj));

            foreach (KeyValuePair<string, int> item in Sklady)
            {
                // The columns are otherwise read-only, so they are unlocked only for this write
                // and locked again afterwards.
                _Inst.Entries.Columns[item.Key].ReadOnly = false;

                if (zdroj == 0)
                    Datastore.SetItemAcceptChanges(_Inst.Entries.Rows[radek], item.Key, null);
                else
                {
                    string sql = sqlByZdrojSklad.Replace("@sklad", Format.ToSql(item.Value));
                    decimal pocetDisp = SqlSelect.GetDecimal(sql);

                    Datastore.SetItemAcceptChanges(_Inst.Entries.Rows[radek], item.Key, pocetDisp);
                }

                _Inst.Entries.Columns[item.Key].ReadOnly = true;
            }
        }

        /// <summary>
        /// Colours each warehouse column red when the open quantity, pocet minus pocet_real, is
        /// non-zero and either exceeds that column's stock or the stock is zero. For example, pocet
        /// 10 and pocet_real 4 give 6: a stock of 5 turns red and a stock of 8 stays black. When
        /// pocet equals pocet_real the column stays black whatever the stock.
        /// </summary>
        private void _Obarveni(int radek)
        {
            decimal mnozstviReservace = _Inst.Entries.GetItem<decimal>(radek, "pocet", 0) - _Inst.Entries.GetItem<decimal>(radek, "pocet_real", 0);
            int sklad = _Inst.Entries.GetItem<int>(radek, "sklad", 0);

            foreach (KeyValuePair<string, int> item in Sklady)
            {
                List<string> sloupce = new List<string> { item.Key };

                // For the warehouse matching the row's sklad, pocet_jednotka gets the same colour,
                // while the compared stock is still read from the warehouse column at sloupce[0].
                if (item.Value == sklad)
                    sloupce.Add("pocet_jednotka");

                decimal mnozstviSklad = _Inst.Entries.GetItem<decimal>(radek, sloupce[0], 0);
                NrsFontColor barva;

                // A negative open quantity, such as -2 from pocet 3 and pocet_real 5, is red
                // against a zero stock and black against a stock of 1.
                if (mnozstviReservace == 0)
                    barva = NrsFontColor.Black;
                else if (mnozstviReservace > mnozstviSklad || mnozstviSklad == 0)
                    barva = NrsFontColor.Red;
                else
                    barva = NrsFontColor.Black;

                foreach (string sl in sloupce)
                {
                    _Inst.Entries.Form.CellFontAndColor(radek, sl, barva);
                }
            }
        }
    }


	/// <summary>
	/// Extender skladových pohybů
	/// </summary>
	public class ClassExtenderSklPohyb : Noris.Srv.IClassExtender
	{
		#region Register

		private NrsInstance _Inst;

		public void Register(Noris.Srv.NrsInstance Instance)
		{
			_Inst = Instance;
			_Inst.RelationChangedAfterEvent += new RelationChangedEventHandler(RelationChangedAfter);
			_Inst.CheckBeforeUpdateEvent += new UpdateEventHandler(CheckBeforeUpdate);
			_Inst.UpdateAfterEvent += new UpdateEventHandler(UpdateAfterEvent);
		}
		#endregion

		#region UpdateAfter


		private void UpdateAfterEvent(object sender, UpdateEventArgs e)
		{
			// Runs after every save and passes only the record number to lcs.usp_adi_fce_wms.
			Noris.Srv.SqlSelect.ExecuteNonQuery("execute lcs.usp_adi_fce_wms " + Noris.Srv.Format.ToSql(_Inst.RecordNumber));
		}


		public void RelationChangedAfter(object sender, Noris.Srv.RelationChangedEventArgs e)
		{
			string relCol = e.RelationData.RelationColumnName;
			// Changes of any other relation column are ignored; only vyrobni_cislo and zdroj can
			// bring a new utvar.
			if (relCol != "vyrobni_cislo" && relCol != "zdroj") return;

			if (e.InsertMode)
			{
				// Handles only newly inserted relations to class 343. The utvar is the card's
				// kmenovy_utvar, or the first 22253 target of the card when that is null, and a
				// zero result keeps the row's utvar.
				if (e.RelationData.ClassNumber == 343)//evidence skladových karet
				{
					string sql = "select isnull(k.kmenovy_utvar, (select top 1 v.cislo_vztaz_subjektu from lcs.vztahysubjektu v where v.cislo_vztahu  = " + 22253 + " and v.cislo_subjektu = k.cislo_subjektu)) from lcs.kmenova_karta_skladu k where k.cislo_subjektu = " + Noris.Srv.Format.ToSql(e.NewValue);
					int nutvar = Noris.Srv.SqlSelect.GetInt32(sql);
					if (nutvar > 0)
						_Inst.DataContainer.SetRelation(e.ActualDs, e.ActualRow, "utvar", nutvar);
				}
			}
		}



		public void CheckBeforeUpdate(object sender, Noris.Srv.UpdateEventArgs e)
		{

			// Rows are checked when Master has no zauctovano column or its value is "N"; any other
			// value skips the whole check.
			if (!_Inst.Master.Columns.Contains("zauctovano") || _Inst.Master.GetItemString(0, "zauctovano", "N").CompareTo("N") == 0)//kontroluji jen nezaúčtované pohyby
			{
				for (int r = 0; r < _Inst.Entries.Rows.Count; r++)
				{

					int nzdroj = _Inst.Entries.GetItemInt32(r, "zdroj", 0);
					// Uses the same lookup as RelationChangedAfter, so rows whose utvar was not
					// set when the source was picked get it before saving.
					if (nzdroj > 0 && Noris.Srv.SqlSelect.GetClassNumber(nzdroj) == 343)//jen zdroje ze skladových karet
					{
						string sql = "select isnull(k.kmenovy_utvar, (select top 1 v.cislo_vztaz_subjektu from lcs.vztahysubjektu v where v.cislo_vztahu  = " + 22253 + " and v.cislo_subjektu = k.cislo_subjektu)) from lcs.kmenova_karta_skladu k where k.cislo_subjektu = " + Noris.Srv.Format.ToSql(nzdroj);
						int nutvar = Noris.Srv.SqlSelect.GetInt32(sql);
						// A null utvar compares unequal to any int, so an empty utvar is filled
						// whenever nutvar is non-zero; a matching value is not set again.
						if (nutvar != 0 && nutvar != _Inst.Entries.GetItem<int?>(r, "utvar"))
							_Inst.DataContainer.SetRelation(_Inst.Entries, r, "utvar", nutvar);
					}
				}

			}
		}

		#endregion
	}

	/// <summary>
	/// Checks insertions of relation 3441 on folder 1391 records whose reference starts with "MS".
	/// </summary>
	public class ClassExtender13 : Noris.Srv.IClassExtender
    {
		private NrsInstance _Inst;
		public void Register(Noris.Srv.NrsInstance Instance)
		{
			_Inst = Instance;
			_Inst.RelationChangedBeforeEvent += new RelationChangedEventHandler(RelationChangedBefore);

		}

		public void RelationChangedBefore(object sender, Noris.Srv.RelationChangedEventArgs e)
		{
			int folNumber = _Inst.FolderNumber;
			// Only folder 1391 and relation 3441 are checked; the switch has no other cases.
			if (folNumber == 1391)
			{

				int relNr = e.RelationData.RelationNumber;

				switch (relNr)
				{
					case 3441: // Vazba na další OP
						if (SystemConfig.CurrentInfo.Legislation == "CZ")
						{
							// Works only when inserting from a record whose Reference starts with
							// "MS". Each selected record is checked on its own, so a conflict is
							// reported for that record's reference.
							if (e.InsertMode && _Inst.Reference.StartsWith("MS"))
							{
								for (Int32 i = 0; i < e.SelectedRecords.Length; i++)
									_ChechForMS(e.SelectedRecords[i]);
							}
						}
						break;
				}
			}
		}

		/// <summary>
		/// Looks for another record, never this one, whose reference starts with "MS" and that
		/// already has relation 3441 to record p. A subject number above zero raises GatHoney000076
		/// with p's reference.
		/// </summary>
		private void _ChechForMS(int p)
        {
			//Pokud se jedná o obchodní  případ MS, pak na něj nemůžu mít vazbu v jiné kartě OP.
			string sql = "select top 1 s.cislo_subjektu from lcs.subjekty s join lcs.vztahysubjektu vs on s.cislo_subjektu = vs.cislo_subjektu and vs.cislo_vztahu = 3441 where left(s.reference_subjektu,2)= 'MS' and vs.cislo_vztaz_subjektu = " + Noris.Srv.Format.ToSql(p) + " and vs.cislo_subjektu <> " + Noris.Srv.Format.ToSql(_Inst.RecordNumber);
			int job = Noris.Srv.SqlSelect.GetInt32(sql);
			if (job >0 )
				Noris.Base.Message.Error("GatHoney000076", SqlSelect.GetReference(p));

		}
    }

	public class ClassExtender392 : Noris.Srv.IClassExtender
    {
        private NrsInstance _Inst;
        public void Register(Noris.Srv.NrsInstance Instance)
        {
            _Inst = Instance;
            _Inst.ItemChangedBeforeEvent += new ItemChangedEventHandler(ItemChangedBeforeEvent);
            _Inst.ItemChangedAfterEvent += new ItemChangedEventHandler(ItemChangedAfterEvent);
            _Inst.RegisterItemChangeEvent += new RegisterItemChangeEventHandler(_Inst_RegisterItemChangeEvent);
			_Inst.CheckBeforeUpdateEvent += new UpdateEventHandler(CheckBeforeUpdate);
        }

        /// <summary>
        /// Under CZ legislation, adds nazev_subjektu and typ_katalogoveho_cisla to the item names
        /// registered for change events; ItemChangedAfterEvent reacts to exactly these two columns.
        /// </summary>
        private void _Inst_RegisterItemChangeEvent(object sender, RegisterItemChangeEventArgs e)
        {
            if (SystemConfig.CurrentInfo.Legislation == "CZ")   //16.2.2017 - Deprecated sloupce u subjektu
                e.AddItemNames(new StringArray("nazev_subjektu", "typ_katalogoveho_cisla"));
        }

        private void ItemChangedAfterEvent(object sender, ItemChangedEventArgs e)
        {
            string sloupec = (e as Noris.Srv.DataContainerEventArgs).ActualItem;
            if (sloupec != "typ_katalogoveho_cisla" && sloupec != "nazev_subjektu") return;

            if (SystemConfig.CurrentInfo.Legislation == "CZ")   //18.3.2017 - Doplnění popisu pro ceník
            {
                // Fills the ceník description from nazev_subjektu only when typ is "O" and the
                // description is null, so once it is filled a later rename does not overwrite it.
                // With typ "O", the name "Valve" and an empty description, the description becomes
                // "Valve".
                string typ = _Inst.Master.GetItemString(0, "typ_katalogoveho_cisla", "");
                string nazevsubjektu = _Inst.Master.GetItemString(0, "nazev_subjektu", "");
                if (typ == "O" && _Inst.Master.IsNull(0, "lcs_uda_katalogove_cislo_popis_cenik"))
                    _Inst.Master.SetItem(0, "lcs_uda_katalogove_cislo_popis_cenik", nazevsubjektu);
            }
        }

        private void ItemChangedBeforeEvent(object sender, ItemChangedEventArgs e)
        {
            string aktualniSloupec = (e as Noris.Srv.DataContainerEventArgs).ActualItem;
            if (aktualniSloupec != "nazev_subjektu" && aktualniSloupec != "reference_subjektu") return;

            if (SystemConfig.CurrentInfo.Legislation == "CZ")   //1.6.2017 - Kvůli nástroji, který způsobuje chybu při ukládání subjektu
            {
                // Removes a single leading '@' before the new name or reference is taken, so
                // "@@AB" becomes "@AB".
                if (e.NewValue.StartsWith("@")) e.NewValue = e.NewValue.Remove(0, 1);
            }
        }
		public void CheckBeforeUpdate(object sender, UpdateEventArgs e)
		{
			string typ = _Inst.Master.GetItemString(0, "typ_katalogoveho_cisla", "");
			// Repeats the fill at save time without the legislation check and only for a non-null
			// nazev_subjektu. A record saved with typ "O", a name and no description thus gets the
			// name as its description even when ItemChangedAfterEvent did not fill it.
			if (typ == "O" && !_Inst.Master.IsNull(0, "nazev_subjektu") && _Inst.Master.IsNull(0, "lcs_uda_katalogove_cislo_popis_cenik"))
				_Inst.Master.SetItem(0, "lcs_uda_katalogove_cislo_popis_cenik", _Inst.Master.GetItemString(0, "nazev_subjektu", ""));

		}

	}

	public class ClassExtender33 : Noris.Srv.IClassExtender
    {

        private NrsInstance _Inst;
        public void Register(Noris.Srv.NrsInstance Instance)
        {
            _Inst = Instance;
            _Inst.RelationFillEvent += new RelationFillEventHandler(RelationFillEvent);
			_Inst.RelationChangedAfterEvent += new RelationChangedEventHandler(RelationChangedAfterEvent);
        }
		private void RelationChangedAfterEvent(object sender, RelationChangedEventArgs e)
		{
			int classNumber = e.RelationData.RelationNumber;
			// classNumber holds the relation number here. Anything but an inserted relation 3386
			// under CZ legislation is ignored.
			if (classNumber != 3386) return;
			if (e.InsertMode)
            {
				if (SystemConfig.CurrentInfo.Legislation == "CZ")
				{
					int nutvar = 0;
					// The utvar source depends on the class of the newly related record: attribute
					// utvar1 for class 347, the first record returned for relation 5702 with
					// RelationSide.Left for class 108, and the same for relation 10795 for class
					// 669. Other classes and empty relation results keep nutvar at 0, and then
					// nothing is set.
					switch (e.RelationData.ClassNumber)
					{
						case 347:
							nutvar = Noris.Srv.SqlSelect.GetAttributeInt32(e.RelationData.ClassNumber, e.NewValue, "utvar1");
							break;
						case 108://organizace utvary z zaměstnanců
							Int32Array cutvar;
							if (Noris.Srv.SqlSelect.GetRecordsForRelation(5702, e.NewValue, RelationSide.Left, out cutvar) > 0)
								nutvar = cutvar[0];
							break;
						case 669://expozice cizí útvary z zaměstnanců
							Int32Array utvar;
							if (Noris.Srv.SqlSelect.GetRecordsForRelation(10795, e.NewValue, RelationSide.Left, out utvar) > 0)
								nutvar = utvar[0];
							break;
					}
					if (nutvar > 0)
						e.ActualDs.DataContainer.SetRelation(e.ActualDs, e.ActualRow, "cislo_utvar", nutvar);

				}
				
			}
		}

		private void RelationFillEvent(object sender, RelationFillEventArgs e)
        {
            //Změna filtrování parovacích značek, aby šlo vybrat i neuzavřené
           if (e.ActualDs == _Inst.Entries)
				switch (e.RelationData.RelationColumnName)
				{
					case "parovaci_znak":
						if (SystemConfig.CurrentInfo.Legislation == "CZ")
						{
							// The two amount conditions are joined by OR and parenthesized, so the
							// account and organization conditions added next narrow the whole
							// group rather than attaching to one of its terms; rows with either
							// amount non-zero stay selectable.
							e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.saldo.pocetkc", "<>", 0);
							e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.saldo.pocetmeny", "<>", 0);
							e.Omd.BrowseData.BigFilter.SetLogicalOperator(0, "OR");
							e.Omd.BrowseData.BigFilter.Parenthesize();

							int ncuct = e.ActualDs.GetItemInt32(e.ActualRow, "cislo_ucet", 0);
							// Account and organization filters are added only for values above
							// zero, so a row without them offers matching saldo entries of any
							// account or organization.
							if (ncuct > 0)
								e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 1339, "lcs.saldo.cislo_uctu", "=", ncuct);//->vazba na účet
							int nOrg = e.ActualDs.GetItemInt32(e.ActualRow, "cislo_organizace", 0);
							if (nOrg > 0)//podmínka na organizaci
								e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 1297, "lcs.saldo.organizace", "=", nOrg);
						}
						break;
				}
        }
    }
}

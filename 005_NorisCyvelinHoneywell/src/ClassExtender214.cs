/*
 * Adds credit checks and link upkeep to a document record. Setting the organization relation
 * defaults the expozitura and transport mode and announces overdue receivables. Before a save, the
 * total price is compared with the organization's free credit. After a save, subject and
 * object-subject link rows are rebuilt from warehouse relations, and inside one transaction
 * function header fields and activities are copied from a linked document. The credit helpers each
 * run one SQL query and feed the two check methods, which build a localized warning; the instance
 * is reached only through a weak reference.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using Noris.Srv;
using Noris.Cyvelin.VD;
using Noris.Cyvelin.Srv;

namespace Noris.Cyvelin.Honeywell
{
	/// <summary>
	/// Pokud je vyplněna organizace a kredit je aktivní, zobrazí se informační okno o pohledávkách
	/// a o stavu kreditního limitu.
	/// </summary>
	[Serializable]
	public class ClassExtender214 : Noris.Srv.IClassExtender
	{  
		/// <summary>
		/// Weak handle to the registered instance, so this extender does not keep it alive by
		/// itself.
		/// </summary>
		private WeakReference __Inst;

		/// <summary>
		/// Yields null once the target has been collected or before Register has run.
		/// </summary>
		private NrsInstance _Inst
		{
			get
			{
				return (__Inst != null && __Inst.IsAlive ? __Inst.Target : null) as NrsInstance;
			}
		}

		/// <summary>
		/// The weak reference is stored first, because the subscriptions below read the instance
		/// back through _Inst while the caller still holds it.
		/// </summary>
		public void Register(Noris.Srv.NrsInstance instance)
		{
			__Inst = new WeakReference(instance);
			_Inst.RelationChangedAfterEvent += new Noris.Srv.RelationChangedEventHandler(RelationChangedAfter);
			_Inst.UpdateAfterEvent += new Noris.Srv.UpdateEventHandler(UpdateAfterEvent);
			_Inst.CheckBeforeUpdateEvent += new Noris.Srv.UpdateEventHandler(CheckBeforeUpdateEvent);
			_Inst.DuplicateAfterEvent += new DuplicateEventHandler(_DuplicateAfterEvent);
		}

		private void CheckBeforeUpdateEvent(object sender, Noris.Srv.UpdateEventArgs e)
		{
			int Odberatel;
			Odberatel = _Inst.Master.GetItemInt32(0, "organizace", 0);
			// No organization (0 or empty) skips the credit check entirely.
			if (Odberatel > 0) _KontrolaKreditu2(Odberatel);
		}

		private void UpdateAfterEvent(object sender, Noris.Srv.UpdateEventArgs e)
		{
			string sQuery;
			//vazba projektu na sklad
			sQuery = "delete lcs.vztahysubjektu where cislo_vztahu=2303 and cislo_subjektu=" + Format.ToSql(this._Inst.RecordNumber);
			SqlSelect.ExecuteNonQuery(sQuery);

			// Together with the delete above, this rebuilds the 2303 rows on each save: one row
			// per subject linked by relation 10831 to the header's warehouse; a header without a
			// warehouse gets no rows.
			sQuery = @"insert lcs.vztahysubjektu
					(cislo_vztahu, cislo_subjektu, cislo_vztaz_subjektu)
					select 2303, sh.cislo_subjektu, v.cislo_vztaz_subjektu
					from lcs.sk_hlavicka sh
					join lcs.vztahysubjektu v 
					on  v.cislo_vztahu = 10831 and v.cislo_subjektu = sh.sklad
					where sh.cislo_subjektu =" + Format.ToSql(this._Inst.RecordNumber);
			SqlSelect.ExecuteNonQuery(sQuery);
			
			//objekt/subjekt typu projekt
			sQuery = "delete lcs.objektsubjekt where cislo_vztahu = 2308 and cislo_dokladu =" + Format.ToSql(this._Inst.RecordNumber); //pomoci dokladu porovnavam cislo_subjektu ze vztahuSubjektu
			SqlSelect.ExecuteNonQuery(sQuery);

			// Same rebuild for 2308 object-subject rows, one per item: the header warehouse wins
			// and the item's own warehouse is used only when the header has none, and items whose
			// chosen warehouse has no 10831 link get no row.
			sQuery = @"insert lcs.objektsubjekt
					(cislo_vztahu, cislo_dokladu, cislo_objektu, cislo_subjektu)
					select 2308, sp.cislo_subjektu, sp.cislo_objektu, v.cislo_vztaz_subjektu
					from lcs.sk_hlavicka sh
					join lcs.sk_polozka sp on sp.cislo_subjektu = sh.cislo_subjektu
					join lcs.vztahysubjektu v 
					on v.cislo_vztahu = 10831 and v.cislo_subjektu =  isnull(sh.sklad,sp.sklad)
					where sh.cislo_subjektu =" + Format.ToSql(this._Inst.RecordNumber);
			SqlSelect.ExecuteNonQuery(sQuery);
			
			//preneseni spec. poli a aktivit z SK do WMS
			if (Noris.Kernel.Auditor.IsActive)
			{
				int Funkce;
				// The current audit transaction's function attribute decides whether the copy
				// below runs; an absent attribute gives 0, which never equals 1689.
				Funkce = SqlSelect.GetAttributeInt32(115, Noris.Kernel.Auditor.Current.TransNumber, "funject", false, 0);
				if (Funkce == 1689)
				{
					// Copies four header fields from the document linked to this one by relation
					// 6570, where this record is the related subject; with no link the update
					// matches no rows.
					sQuery = @"update lcs.sk_hlavicka set 
							poznamka = sh.poznamka,
							misto_urceni = sh.misto_urceni,
							zpus_dopravy = sh.zpus_dopravy,
							dod_podm = sh.dod_podm
							from lcs.sk_hlavicka
							join lcs.vztahysubjektu v on v.cislo_vztahu = 6570 and v.cislo_vztaz_subjektu = lcs.sk_hlavicka.cislo_subjektu
							join lcs.sk_hlavicka sh on sh.cislo_subjektu = v.cislo_subjektu
							where lcs.sk_hlavicka.cislo_subjektu =" + Format.ToSql(this._Inst.RecordNumber);
					SqlSelect.ExecuteNonQuery(sQuery);

					// Links each item to the activity already attached (10785) to its source
					// movement item. Existing rows are deleted first, so a repeated save rebuilds
					// them.
					sQuery = "delete lcs.objektsubjekt where cislo_vztahu = 10784 and cislo_dokladu = @doklad";
					SqlSelect.ExecuteNonQuery(sQuery, new DbParameter("@doklad", this._Inst.RecordNumber));

					sQuery = @"insert lcs.objektsubjekt
					        (cislo_vztahu, cislo_dokladu, cislo_objektu, cislo_subjektu)
					        select 10784, sp.cislo_subjektu, sp.cislo_objektu, v.cislo_subjektu
					        from lcs.sk_polozka sp join lcs.objektsubjekt v 
					        on v.cislo_vztahu = 10785 and v.cislo_dokladu = sp.pohyb and v.cislo_objektu = sp.pohyb_polozka
					        where sp.cislo_subjektu = " + Format.ToSql(this._Inst.RecordNumber);
					SqlSelect.ExecuteNonQuery(sQuery);
				}
			}
		}
		
		public void RelationChangedAfter(object sender, Noris.Srv.RelationChangedEventArgs e)
		{
			Int32Array DopravaId;
			switch (e.RelationData.RelationNumber)
			{
				// vazba na organizaci
				case 1525:
					// Runs only when the relation is inserted and belongs to class 12; the steps
					// below run in order, so a later one may overwrite an expozitura set earlier.
					if (e.InsertMode && e.RelationData.ClassNumber == 12)
					{
						int Expozitura;
						Expozitura = e.ActualDs.GetItemInt32(e.ActualRow, "expozitura", 0);
						// An existing expozitura whose owning organization differs from the new
						// value is cleared, e.g. an expozitura owned by 500 with new organization
						// 700 becomes null.
						if (Expozitura != 0 && e.NewValue != SqlSelect.GetAttributeInt32(40, Expozitura, "cislo_organizace", false, 0))
							//expozitura nepatří organizaci a proto se smaže
							this._Inst.DataContainer.SetRelation(e.ActualDs, e.ActualRow, "expozitura", null);

						// Pohledávky
						this._KontrolaKreditu(e.NewValue);
						// With a transport mode linked to the organization through OrgZpDoprOdb,
						// the first one is set; otherwise the organization's expozitury are
						// queried instead.
						if (SqlSelect.GetRecordsForRelation(ServisRelations.OrgZpDoprOdb, e.NewValue, RelationSide.Left, out DopravaId) > 0)
						{
							this._Inst.DataContainer.SetRelation(e.ActualDs, e.ActualRow, "zpus_dopravy", DopravaId[0]);
						}
						else
						{
							string nQuery = @"select vs.cislo_vztaz_subjektu zpusob_dopravy, e.cislo_subjektu expozitura
				                from lcs.expozitura_cizi e
				                left outer join lcs.vztahysubjektu vs on vs.cislo_subjektu=e.cislo_subjektu and cislo_vztahu=10725
				                where e.cislo_organizace=" + Format.ToSql(e.NewValue);
							Datastore dsExp = VD.VD.SqlSelect_CreateDatastore(nQuery);
							// Only when the organization has exactly one expozitura carrying a
							// transport mode is that expozitura set; zero or several rows leave it
							// unchanged.
							if (dsExp.Retrieve() == 1 && dsExp.GetItemInt32(0, "zpusob_dopravy", 0) > 0)
							{
								this._Inst.DataContainer.SetRelation(e.ActualDs, e.ActualRow, "expozitura", VersionDependence.GetItemIntNullable(dsExp, "expozitura"));
							}

						}

                        // Relation 22261 is read last, so its first linked record overrides any
                        // expozitura chosen above.
                        if (SqlSelect.GetRecordsForRelation(22261, e.NewValue, RelationSide.Left, out DopravaId) > 0)
							this._Inst.DataContainer.SetRelation(e.ActualDs, e.ActualRow, "expozitura", DopravaId[0]);
                    }
					break;
				// vazba na expozituru - nastavení způsobu dopravy
				case 1526:
					// Choosing an expozitura (class 40) on insert copies its first transport mode
					// linked through 10725; none found leaves zpus_dopravy as it was.
					if (e.InsertMode)
						// vazba na expozituru
						if (e.RelationData.ClassNumber == 40)
						{
							//	vazba na zpusob dopravy
							if (SqlSelect.GetRecordsForRelation(10725, e.NewValue, RelationSide.Left, out DopravaId) > 0)
								this._Inst.DataContainer.SetRelation(e.ActualDs, e.ActualRow, "zpus_dopravy", DopravaId[0]);
						}
					break;
			}
		}
		#region pohledavky z fa vydaných(alias ONPDZ) a celkový fa vydaných

		private decimal _PohledavkyPo(int organizace)
		{
			// Sums the unpaid rest of issued invoices past due, skipping configurations of type
			// 'Z' and state '7'. datediff is negative only for a due date before today: due
			// yesterday gives -1 and counts, due today gives 0 and does not.
			string sQuery = @"select isnull(sum(a.zbyva_uhradit),0)
				from lcs.faktura_vydana_hlavicka a
				join lcs.faktura_config on a.cislo_poradace = lcs.faktura_config.cislo_poradace
				and not lcs.faktura_config.typ_faktury = 'Z'
				where a.zbyva_uhradit <> 0 and a.stav <> '7' and datediff(day,getdate(),a.datum_splatnosti)< 0
				and a.organizace = " + Format.ToSql(organizace);
			return SqlSelect.GetDecimal(sQuery);
		}

		private decimal _PridelenyKredit(int organizace)
		{
			// Reads the organization's assigned sales credit from its credit row.
			string sQuery = "select lcs.kredit.kredit_prodej from lcs.kredit where lcs.kredit.organizace =" + Format.ToSql(organizace);
			return SqlSelect.GetDecimal(sQuery);
		}

		/// <summary>
		/// funkce provne stejny vypocet jako <niceproperty:NF_22_VOLNY_KREDIT>
		/// </summary>
		private decimal _VolnyKredit(int organizace)
		{
			// Delegates the free credit to a database function, so both checks show the same
			// figure.
			string sQuery = "select lcs.nf_22_volny_kredit(" + Format.ToSql(organizace) + ")";
			return SqlSelect.GetDecimal(sQuery);
		}

		private decimal _Pohledavky(int organizace)
		{
			// Like _PohledavkyPo but without the due-date and non-zero filters; zero balances add
			// nothing, so the result is all unpaid amounts.
			string sQuery = @"select isnull(sum(a.zbyva_uhradit),0)
	            from lcs.faktura_vydana_hlavicka a
	            join lcs.faktura_config
	            on a.cislo_poradace = lcs.faktura_config.cislo_poradace
	            and not lcs.faktura_config.typ_faktury = 'Z'
	            where a.organizace = " + Format.ToSql(organizace) + " and a.stav <> '7'";
			return SqlSelect.GetDecimal(sQuery);
		}

		/// <summary>
		/// Called when the organization relation is set; warns only on a form, with active credit,
		/// a non-internal document and overdue receivables above zero.
		/// </summary>
		private void _KontrolaKreditu(int organizace)
		{
			if (_Inst.IsForm)
			{
				// pokud je kredit aktivní , není interní vystavený a organizace má pohledávku - OZNAM
				string sQuery = @"select case when kredit_prodej is not null and prodej_manual_lock <> 3 then 'A' else 'N' end
		        from lcs.kredit where organizace =" + Format.ToSql(organizace);
				// 'A' needs a credit row with a sales credit and a lock value other than 3; no
				// credit row falls back to 'N'.
				string Aktivni = SqlSelect.GetString(sQuery, "N");
				string Interni;
				Interni = this._Inst.Master.GetItemString(0, "interni_doklad", "N");
				decimal itemPo;
				itemPo = new decimal();
				// itemPo stays zero unless both conditions hold, which suppresses the warning
				// below.
				if (Aktivni == "A" && Interni=="N") itemPo = this._PohledavkyPo(organizace);
				if (itemPo > 0)
				{
					//	pridelený  kredit
					decimal itemPridel = this._PridelenyKredit(organizace);
					//	volný kredit
					decimal itemVolny = this._VolnyKredit(organizace);
					//	pohlevávky celkem
					decimal itemPo2 = this._Pohledavky(organizace);
					//
					MessageContainer pzOztahKredit = new MessageContainer();
					// Each Add fills one %0; amounts get grouping and two decimals in the user's
					// culture, e.g. 1234.5 shows as 1,234.50 where a comma groups and a dot marks
					// decimals.
					pzOztahKredit.Add("Organizace %0 má pohledávky po splatnosti!", SqlSelect.GetName(organizace));
					pzOztahKredit.Add("\r\nPřidělený kredit celkem: %0", itemPridel.ToString("#,##0.00", Current.UserCulture()));
					pzOztahKredit.Add("\r\nStav kreditu k dnešnímu dni: %0", itemVolny.ToString("#,##0.00", Current.UserCulture()));
					pzOztahKredit.Add("\r\nNeuhrazené faktury celkem: %0", itemPo2.ToString("#,##0.00", Current.UserCulture()));
					pzOztahKredit.Add("\r\nNeuhrazené faktury po splatnosti: %0", itemPo.ToString("#,##0.00", Current.UserCulture()));
					pzOztahKredit.Add("\r\nU organizace %0 existují pohledávky po splatnosti, zakázku nebude možno realizovat!", SqlSelect.GetName(organizace));
					pzOztahKredit.Add("\r\nUpozorněte na tento stav zákazníka a zajistěte stažení pohledávek.");
					Message.WarningWithContext(_Inst.ClassNumber, _Inst.FolderNumber, _Inst.RecordNumber, pzOztahKredit);

					// With no auditor session running, one is begun around a second issue of the
					// same warning and ended right after.
					if (!Noris.Kernel.Auditor.IsActive)
					{
						Noris.Kernel.Auditor.Current.Begin(this._Inst.ClassNumber, string.Empty, "Kontrola kreditního limitu");
						Message.WarningWithContext(_Inst.ClassNumber, _Inst.FolderNumber, _Inst.RecordNumber, pzOztahKredit);
						Noris.Kernel.Auditor.Current.End();
					}
				}
			}
		}
		/// <summary>
		/// Called before a save; warns when the master's cena_celkem exceeds the free credit, e.g.
		/// total 6,000 against free credit 5,000, while equal amounts pass.
		/// </summary>
		private void _KontrolaKreditu2(int organizace)
		{
			if (_Inst.IsForm)
			{
				// pokud je kredit aktivní , není interní vystavený a lze překročit
				string sQuery = @"select case when kredit_prodej is not null and prodej_manual_lock <> 3 then 'A' else 'N' end
		        from lcs.kredit where organizace =" + Format.ToSql(organizace);
				// Same activity test as _KontrolaKreditu; the free credit is queried only when it
				// passes.
				string Aktivni = SqlSelect.GetString(sQuery, "N");
				string Interni;
				Interni = this._Inst.Master.GetItemString(0, "interni_doklad", "N");
				if (Aktivni == "A" && Interni=="N")
				{
					//	volný kredit
					decimal volnyKredit = this._VolnyKredit(organizace);
					decimal itemCena = this._Inst.Master.GetItemDecimal(0, "cena_celkem", decimal.Zero);
					if (itemCena > volnyKredit)
					{
						//	pohlevávky po splatnosti
						decimal itemPo = this._PohledavkyPo(organizace);
						//	pridelený  kredit
						decimal itemPridel = this._PridelenyKredit(organizace);
						//	pohlevávky celkem
						decimal itemPo2 = this._Pohledavky(organizace);

						MessageContainer pzOztahKredit = new MessageContainer();
						pzOztahKredit.Add("Organizaci %0 nedostačuje stav kreditního limitu!", SqlSelect.GetName(organizace));
						pzOztahKredit.Add("\r\nPřidělený kredit celkem: %0", itemPridel.ToString("#,##0.00", Current.UserCulture()));
						pzOztahKredit.Add("\r\nStav kreditu k dnešnímu dni: %0", volnyKredit.ToString("#,##0.00", Current.UserCulture()));
						pzOztahKredit.Add("\r\nNeuhrazené faktury celkem: %0", itemPo2.ToString("#,##0.00", Current.UserCulture()));
						pzOztahKredit.Add("\r\nNeuhrazené faktury po splatnosti: %0", itemPo.ToString("#,##0.00", Current.UserCulture()));

						Message.WarningWithContext(_Inst.ClassNumber, _Inst.FolderNumber, _Inst.RecordNumber, pzOztahKredit);

						if (!Noris.Kernel.Auditor.IsActive)
						{
							Noris.Kernel.Auditor.Current.Begin(this._Inst.ClassNumber, string.Empty, "Kontrola kreditního limitu");
							Message.WarningWithContext(_Inst.ClassNumber, _Inst.FolderNumber, _Inst.RecordNumber, pzOztahKredit);
							Noris.Kernel.Auditor.Current.End();
						}
						
					}
				}
			}
		}

		/// <summary>
		/// Po duplikaci vynuluje rabat navíc v položkách a zruší komisní prodej
		/// </summary>
		private void _DuplicateAfterEvent(object sender, Noris.Srv.DuplicateEventArgs e)
		{
			// Only on a form: every item's rabat_navic is set to 0 and the header's komisni_prodej
			// to 'N'.
			if (_Inst.IsForm)
			{
				for (int iRow = 0; iRow < this._Inst.Entries.RowCount(); iRow++)
				{
					this._Inst.DataContainer.SetItem(this._Inst.Entries, iRow, "rabat_navic", 0);
				}
				this._Inst.DataContainer.SetItem(this._Inst.Master, 0, "komisni_prodej", "N");
			}
		}
		#endregion 
	}
}

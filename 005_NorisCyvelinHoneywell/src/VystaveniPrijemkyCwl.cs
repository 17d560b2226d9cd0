/*
 * Creates and saves one new warehouse document from the records selected in the current class. The
 * header is copied from the source document owning one selected record, and one entry is added per
 * selected record. The target class, the master relation type and whether datum_ceny is copied all
 * depend on whether the current class is 70. The folder comes from the "poradac" parameter:
 * CheckParams requires it, RelationData limits its picker to the target class, and Init refuses to
 * run with no selected records.
 */
using Noris.LCS.Warehouse;
using Noris.Srv;
using System;

namespace Noris.Cyvelin.Honeywell
{
	/// <summary>Vystavení příjemky ze zdrojové příjemky nebo výdejky</summary>
	internal class VystaveniPrijemkyCwl : NrsCowley
	{
		/// <summary>
		/// True only when the cowley runs on class 70. This selects target class 210, master
		/// relation 5330 and the datum_ceny copy. Every other class gets 211 and 22356 with no
		/// datum_ceny.
		/// </summary>
		private bool _IsDobropis { get { return (ClassNumber == 70); } }
		private int _GetTargetClass() { if (_IsDobropis) return 210; else return 211; }

		/// <summary>Výpočet z příjemky</summary>
		public void vystaveni_prijemky() { _MainFunction(); }
		/// <summary>Výpočet z výdejky</summary>
		public void vystaveni_vydejky() { _MainFunction(); }

		/// <summary>
		/// Fills the new document's header first, then its entries, then recalculates and saves.
		/// The same instance is used throughout, so the steps must stay in this order.
		/// </summary>
		private void _MainFunction()
		{
			// The folder number from the "poradac" parameter decides where the new document is
			// created. CheckParams has already rejected a zero value.
			IWhdInst dokument_prijemka = (IWhdInst)NrsInstance.GetInstance(_GetTargetClass(), this.Params.GetItemInt32(0, "poradac")); //instance nové příjemky
			// Clears the fresh instance so the header and entries start empty before anything is
			// set.
			dokument_prijemka.Reset();
			// The entries table of the current class is used in every query below to map a
			// selected record to its owning subject.
			string table_name = Repo.Classes.GetEntriesTable(this.ClassNumber);

			// The warehouse comes from the target class configuration, not from the source
			// document. The same value is reused for every entry and for the location lookup.
			dokument_prijemka.DataContainer.SetRelation(dokument_prijemka.Master, 0, "sklad", dokument_prijemka.Configuration.GetItem<int?>("sklad"));

			Int32Array subjects;
			// Returns one owning subject for the selected records, namely whichever row the query
			// yields first. Only that subject's header is copied.
			SqlSelect.GetInt32Array("SELECT top 1 cislo_subjektu FROM " + table_name + "  WHERE cislo_objektu IN (" + Format.ToSql(RecordNumbers) + ")", out subjects);
			// Indexing at 0 relies on the query returning a row. Init has already made sure at
			// least one record is selected.
			int SubNr = subjects[0];

			// An instance of the current class is loaded by that subject number so its header
			// items can be read.
			NrsInstance zdrojovy_dokument = (NrsInstance)NrsInstance.GetInstance(this.ClassNumber);
			zdrojovy_dokument.Retrieve(SubNr);
			#region hlavičku příjemky vyplním informaceni ze zdrojového dokumentu - příjemky nebo výdejky
			dokument_prijemka.DataContainer.SetRelation(dokument_prijemka.Master, 0, "organizace", Cyvelin.Srv.VersionDependence.GetItemIntNullable(zdrojovy_dokument.Master, "organizace"));
			dokument_prijemka.DataContainer.SetRelation(dokument_prijemka.Master, 0, "organizace2", Cyvelin.Srv.VersionDependence.GetItemIntNullable(zdrojovy_dokument.Master, "organizace2"));
			dokument_prijemka.DataContainer.SetRelation(dokument_prijemka.Master, 0, "expozitura", Cyvelin.Srv.VersionDependence.GetItemIntNullable(zdrojovy_dokument.Master, "expozitura"));
			dokument_prijemka.DataContainer.SetRelation(dokument_prijemka.Master, 0, "obchodni_pripad", Cyvelin.Srv.VersionDependence.GetItemIntNullable(zdrojovy_dokument.Master, "obchodni_pripad"));
			dokument_prijemka.DataContainer.SetRelation(dokument_prijemka.Master, 0, "utvar", Cyvelin.Srv.VersionDependence.GetItemIntNullable(zdrojovy_dokument.Master, "utvar"));
			dokument_prijemka.DataContainer.SetRelation(dokument_prijemka.Master, 0, "typ_ceny", Cyvelin.Srv.VersionDependence.GetItemIntNullable(zdrojovy_dokument.Master, "typ_ceny"));
			dokument_prijemka.DataContainer.SetItem(dokument_prijemka.Master, 0, "datum_kurzu", zdrojovy_dokument.Master.GetItem<DateTime?>(0, "datum_kurzu"));
			dokument_prijemka.DataContainer.SetItem(dokument_prijemka.Master, 0, "switch_mena", zdrojovy_dokument.Master.GetItemString(0, "switch_mena"));
			dokument_prijemka.DataContainer.SetItem(dokument_prijemka.Master, 0, "kod_meny", zdrojovy_dokument.Master.GetItemString(0, "kod_meny"));
			dokument_prijemka.DataContainer.SetItem(dokument_prijemka.Master, 0, "kurs", zdrojovy_dokument.Master.GetItem<decimal?>(0, "kurs"));
			dokument_prijemka.DataContainer.SetItem(dokument_prijemka.Master, 0, "jednotka_kursu", zdrojovy_dokument.Master.GetItem<int?>(0, "jednotka_kursu"));
			dokument_prijemka.DataContainer.SetItem(dokument_prijemka.Master, 0, "prepocet_eur", zdrojovy_dokument.Master.GetItem<decimal?>(0, "prepocet_eur"));
			dokument_prijemka.DataContainer.SetItem(dokument_prijemka.Master, 0, "poznamka", zdrojovy_dokument.Master.GetItemString(0, "poznamka"));
			dokument_prijemka.Name = zdrojovy_dokument.Name;
			// Only when the source class is 70 is the header price date carried over.
			if (_IsDobropis) dokument_prijemka.DataContainer.SetItem(dokument_prijemka.Master, 0, "datum_ceny", zdrojovy_dokument.Master.GetItem<DateTime?>(0, "datum_ceny"));
			#endregion
			#region položky od každého dodavatele přidám na hlavičku příjemky vazbu na podklad a do příjemky vložím položky od tohoto podkladu
			// Remembers the subject of the previous record. A master relation is added only when
			// the subject changes from one record to the next. For records with subjects 5, 5, 7,
			// 5 this adds relations to 5, 7 and 5.
			int number = 0;
			foreach (int item in RecordNumbers)
			{
				int row = dokument_prijemka.NewEntry();
				// Looks up the owning subject of this record. It is later stored in "pohyb" and
				// used for the relation check.
				SubNr = SqlSelect.GetInt32("SELECT cislo_subjektu FROM " + table_name + " WHERE cislo_objektu =" + Format.ToSql(item), 0);
				if (SubNr != number)
				{
					dokument_prijemka.MasterRelations.AddRelation(_IsDobropis ? 5330 : 22356, SubNr);
					number = SubNr;
				}
				dokument_prijemka.DataContainer.SetRelation(dokument_prijemka.Entries, row, "zdroj", SqlSelect.GetAttribute<int?>(this.ClassNumber, item, "zdroj", Repo.Classes.AttributeTypes.BasicAndCustomAndSystem));
				// The quantity is stored as its absolute value, so a source quantity of -3 becomes
				// 3 on the entry.
				decimal x = SqlSelect.GetAttributeDecimal(this.ClassNumber, item, "pocet", true);
				if (x < 0) x *= -1;
				dokument_prijemka.DataContainer.SetItem(dokument_prijemka.Entries, row, "pocet_jednotka", x);
				dokument_prijemka.DataContainer.SetRelation(dokument_prijemka.Entries, row, "jednotka", SqlSelect.GetAttribute<int?>(this.ClassNumber, item, "jednotka", Repo.Classes.AttributeTypes.BasicAndCustomAndSystem));
				dokument_prijemka.DataContainer.SetRelation(dokument_prijemka.Entries, row, "obchodni_pripad", SqlSelect.GetAttribute<int?>(this.ClassNumber, item, "obchodni_pripad", Repo.Classes.AttributeTypes.BasicAndCustomAndSystem));
				dokument_prijemka.DataContainer.SetItem(dokument_prijemka.Entries, row, "kod_dph", SqlSelect.GetAttributeString(this.ClassNumber, item, "kod_dph", true));
				dokument_prijemka.DataContainer.SetItem(dokument_prijemka.Entries, row, "sazba_dph", SqlSelect.GetAttribute<decimal?>(this.ClassNumber, item, "sazba_dph", Repo.Classes.AttributeTypes.BasicAndCustomAndSystem));
				dokument_prijemka.DataContainer.SetRelation(dokument_prijemka.Entries, row, "sklad", dokument_prijemka.Configuration.GetItem<int?>("sklad"));
				// Reads product and serial number from the lcs.sk_polozka line that the record's
				// podklad and cislo_radky_podkladu point to.
				System.Data.DataRow vyr = VD.VD.SqlSelect_RetrieveDataRow("select top 1 a.vyrobek, a.vyrobni_cislo from lcs.sk_polozka a JOIN " + table_name + " b ON b.podklad = a.cislo_subjektu AND b.cislo_radky_podkladu = a.cislo_radky WHERE b.cislo_objektu =" + Format.ToSql(item));
				// If no such line is found, both relations stay unset for this entry.
				if (vyr != null)
				{
					dokument_prijemka.DataContainer.SetRelation(dokument_prijemka.Entries, row, "vyrobni_cislo", Datastore.GetItem<int?>(vyr, "vyrobni_cislo"));
					dokument_prijemka.DataContainer.SetRelation(dokument_prijemka.Entries, row, "vyrobek", Datastore.GetItem<int?>(vyr, "vyrobek"));
				}
				dokument_prijemka.DataContainer.SetRelation(dokument_prijemka.Entries, row, "utvar", SqlSelect.GetAttribute<int?>(this.ClassNumber, item, "utvar", Repo.Classes.AttributeTypes.BasicAndCustomAndSystem));
				dokument_prijemka.DataContainer.SetRelation(dokument_prijemka.Entries, row, "typ_ceny", SqlSelect.GetAttribute<int?>(this.ClassNumber, item, "typ_ceny", Repo.Classes.AttributeTypes.BasicAndCustomAndSystem));
				dokument_prijemka.DataContainer.SetRelation(dokument_prijemka.Entries, row, "aktivita", SqlSelect.GetAttribute<int?>(this.ClassNumber, item, "aktivita", Repo.Classes.AttributeTypes.BasicAndCustomAndSystem));
				if (_IsDobropis) dokument_prijemka.DataContainer.SetItem(dokument_prijemka.Entries, row, "datum_ceny", SqlSelect.GetAttribute<DateTime?>(this.ClassNumber, item, "datum_ceny", Repo.Classes.AttributeTypes.BasicAndCustomAndSystem));
				dokument_prijemka.DataContainer.SetItem(dokument_prijemka.Entries, row, "pohyb", SubNr);
				// Each entry gets the default location of the configured warehouse. This query
				// runs once per record.
				dokument_prijemka.DataContainer.SetRelation(dokument_prijemka.Entries, row, "umisteni", SqlSelect.GetValue<int?>("SELECT implicitni_umisteni FROM lcs.sk_sklad WHERE cislo_subjektu =" + Format.ToSql(dokument_prijemka.Configuration.GetItem<int?>("sklad"))));
				dokument_prijemka.DataContainer.SetItem(dokument_prijemka.Entries, row, "cena_jedn", SqlSelect.GetAttribute<decimal?>(this.ClassNumber, item, "cena_jedn", Repo.Classes.AttributeTypes.BasicAndCustomAndSystem));
			}
			#endregion
			((Noris.LCS.PrimaryVATDocument.IPvdInst)dokument_prijemka).RecalcDocument();
			dokument_prijemka.Update();
		}
		protected override void CheckParams(CheckParamsEventArgs e)
		{
			if (Params.GetItemInt32(0, "poradac", 0) == 0)
				Message.Error("Pořadač musí být zadán");
		}
		protected override void RelationData(RelationDataEventArgs e)
		{
			if (e.RelationColumnName == "poradac")
				e.ClassNumber = _GetTargetClass();
		}
		protected override void Init(InitEventArgs e)
		{
			if (RecordNumbers.Count <= 0) Message.Error("TaldeZo000001");
		}
	}
}

/*
 * Issues one document of class 46 from the selected stock-document items, placed in the folder
 * given by the poradac parameter. The header copies the source document of the first item, and
 * each item becomes an entry with its quantity negated. Header fields are copied once; then every
 * record number gets its own entry. Finally the document is recalculated through the invoice
 * interface and saved. CheckParams rejects a run that has no poradac.
 */
using Noris.LCS.Base;
using Noris.LCS.Invoice;
using Noris.Repo;
using Noris.Srv;
using Noris.UI;
using System;
using System.Data;
using NrsSystem = Noris.Srv;

namespace Noris.Cyvelin.Honeywell
{
    using VD = Noris.Cyvelin.Srv.VersionDependence;

    class VystaveniDobropisuCwl : Noris.Srv.NrsCowley
    {

        public void vystaveni_dobropisu()
        {
            // Each item's quantity is multiplied by this, so 5 units become -5; a null quantity
            // stays null.
            int adjustDocumentQuantityToNegative = -1;
            // The new document is created in the folder chosen in the parameters, and Reset starts
            // it empty.
            NrsInstance dob = (NrsInstance)NrsInstance.GetInstance(46, this.Params.GetItemInt32(0, "poradac"));
            dob.Reset();
            Int32Array arrSubjectNumbers;
            // These are the header numbers of the selected items; only the first is used, so the
            // new header follows that item's document.
            SqlSelect.GetInt32Array("SELECT cislo_subjektu FROM lcs.sk_polozka "  +
                                    " WHERE cislo_objektu IN (" + NrsSystem.Format.ToSql(this.RecordNumbers) + ")",
                                    out arrSubjectNumbers);
            int firstSubjectNumber = ((Int32Array)arrSubjectNumbers)[0];
            
            // The source document is loaded in the cowley's own class, using the header number
            // found above.
            NrsInstance doklad = (NrsInstance)NrsInstance.GetInstance(this.ClassNumber);
            doklad.Retrieve(firstSubjectNumber);
            // Header values are copied field by field: relation columns through SetRelation, plain
            // columns through SetItem.
            dob.DataContainer.SetRelation(dob.Master, 0, "sklad", VD.GetItemIntNullable(doklad.Master, "sklad"));
            dob.DataContainer.SetRelation(dob.Master, 0, "organizace", VD.GetItemIntNullable(doklad.Master, "organizace"));
            dob.DataContainer.SetRelation(dob.Master, 0, "organizace2", VD.GetItemIntNullable(doklad.Master, "organizace2"));
            dob.DataContainer.SetRelation(dob.Master, 0, "expozitura", VD.GetItemIntNullable(doklad.Master, "expozitura"));
            dob.DataContainer.SetRelation(dob.Master, 0, "expozitura2", VD.GetItemIntNullable(doklad.Master, "expozitura2"));
            dob.DataContainer.SetRelation(dob.Master, 0, "obchodni_pripad", VD.GetItemIntNullable(doklad.Master, "obchodni_pripad"));
            dob.DataContainer.SetRelation(dob.Master, 0, "aktivita", VD.GetItemIntNullable(doklad.Master, "aktivita"));
            dob.DataContainer.SetRelation(dob.Master, 0, "utvar", VD.GetItemIntNullable(doklad.Master, "utvar"));
            dob.DataContainer.SetRelation(dob.Master, 0, "typ_ceny", VD.GetItemIntNullable(doklad.Master, "typ_ceny"));
            dob.DataContainer.SetRelation(dob.Master, 0, "zpus_dopravy", VD.GetItemIntNullable(doklad.Master, "zpus_dopravy"));
            dob.DataContainer.SetItem(dob.Master, 0, "zpus_dopr_doplnek", doklad.Master.GetItemString(0, "zpus_dopr_doplnek"));
            dob.DataContainer.SetItem(dob.Master, 0, "dod_podm_doplnek", doklad.Master.GetItemString(0, "dod_podm_doplnek"));
            dob.DataContainer.SetItem(dob.Master, 0, "kod_meny", doklad.Master.GetItemString(0, "kod_meny"));
            dob.DataContainer.SetItem(dob.Master, 0, "datum_kurzu", doklad.Master.GetItem<DateTime?>(0, "datum_kurzu"));
            dob.DataContainer.SetItem(dob.Master, 0, "switch_mena", doklad.Master.GetItemString(0, "switch_mena"));
            dob.DataContainer.SetItem(dob.Master, 0, "kod_meny", doklad.Master.GetItemString(0, "kod_meny"));
            dob.DataContainer.SetItem(dob.Master, 0, "kurs", doklad.Master.GetItem<decimal?>(0, "kurs"));
            dob.DataContainer.SetItem(dob.Master, 0, "jednotka_kursu", doklad.Master.GetItem<int?>(0, "jednotka_kursu"));
            dob.DataContainer.SetItem(dob.Master, 0, "prepocet_eur", doklad.Master.GetItem<decimal?>(0, "prepocet_eur"));
            dob.DataContainer.SetItem(dob.Master, 0, "poznamka", doklad.Master.GetItemString(0, "poznamka"));
            // A missing organization is read as 0.
            int organizaceSKDoklInt = doklad.Master.GetItemInt32(0, "organizace", 0);
            // Takes the first ucet_org_zav found for the organization through relation 3010; it
            // fills ucet_organizace only when it is positive.
            int _ucet_org_zav = (int)NrsSystem.SqlSelect.GetInt32("SELECT TOP 1 a.ucet_org_zav FROM lcs.uct_skup_org a join lcs.vztahysubjektu v on v.cislo_vztahu = 3010 and v.cislo_subjektu = a.cislo_subjektu where v.cislo_vztaz_subjektu =" +NrsSystem.Format.ToSql(organizaceSKDoklInt));
            if (_ucet_org_zav > 0)
                dob.DataContainer.SetRelation(dob.Master, 0, "ucet_organizace", _ucet_org_zav);

            // zdrojSubject holds the header number handled last; it starts at 0.
            int zdrojSubject = 0;
            int currentRow;
            decimal? sazbaDph = null;
            decimal? pocetDok = null;
            foreach (int actualSubjectNumber in this.RecordNumbers)
            {
                // Each selected item gets a new entry row in the new document.
                currentRow = (int)dob.NewEntry();
                // Reads the item's header number and the name of its zdroj subject; the name is
                // empty when it is null.
                DataRow drPodklad = Noris.Cyvelin.VD.VD.SqlSelect_RetrieveDataRow("select sp.cislo_subjektu,isnull(nazev_subjektu,'') nazev from lcs.sk_polozka sp join lcs.subjekty s on s.cislo_subjektu = sp.zdroj where cislo_objektu = " +
                                    NrsSystem.Format.ToSql(actualSubjectNumber));
                int subjectSKPolNumber = Datastore.GetItemInt32(drPodklad, "cislo_subjektu");
                string nazevTextPol = Datastore.GetItemString(drPodklad, "nazev");
                // Header relations 2191 and 22356 are added whenever an item's header differs from
                // that of the item before it; e.g. items from headers 7, 7, 9 add relations for 7
                // and then 9.
                if (subjectSKPolNumber != zdrojSubject)
                {
                    dob.MasterRelations.AddRelation(2191, subjectSKPolNumber, RelationSide.Attributes);
                    dob.MasterRelations.AddRelation(22356, subjectSKPolNumber, RelationSide.Relations);
                    zdrojSubject = subjectSKPolNumber;
                }
                // Values are read from the item record with AttributeTypes.Inherit and copied into
                // the same-named entry column; cislo_radky goes to cislo_radky_podkladu instead.
                sazbaDph = SqlSelect.GetAttribute<decimal?>(this.ClassNumber, actualSubjectNumber, "sazba_dph", Classes.AttributeTypes.Inherit);
                dob.Entries.SetItem<int?>(currentRow, "zdroj", SqlSelect.GetAttribute<int?>(this.ClassNumber, actualSubjectNumber, "zdroj", Classes.AttributeTypes.Inherit));
                pocetDok = SqlSelect.GetAttribute<decimal?>(this.ClassNumber, actualSubjectNumber, "pocet_jednotka", Classes.AttributeTypes.Inherit);
                pocetDok = pocetDok * adjustDocumentQuantityToNegative;
                dob.Entries.SetItem<decimal?>(currentRow, "cena_jedn", SqlSelect.GetAttribute<decimal?>(this.ClassNumber, actualSubjectNumber, "cena_jedn", Classes.AttributeTypes.Inherit));
                dob.Entries.SetItem<decimal?>(currentRow, "cena_jedn_mena", SqlSelect.GetAttribute<decimal?>(this.ClassNumber, actualSubjectNumber, "cena_jedn_mena", Classes.AttributeTypes.Inherit));
                dob.Entries.SetItem<decimal?>(currentRow, "cena_zaklad", SqlSelect.GetAttribute<decimal?>(this.ClassNumber, actualSubjectNumber, "cena_zaklad", Classes.AttributeTypes.Inherit));
                dob.Entries.SetItem<decimal?>(currentRow, "cena_zaklad_mena", SqlSelect.GetAttribute<decimal?>(this.ClassNumber, actualSubjectNumber, "cena_zaklad_mena", Classes.AttributeTypes.Inherit));
                dob.Entries.SetItem<decimal?>(currentRow, "sazba_dph", sazbaDph);
                dob.Entries.SetItem<decimal?>(currentRow, "rabat_polozka", SqlSelect.GetAttribute<decimal?>(this.ClassNumber, actualSubjectNumber, "rabat_polozka", Classes.AttributeTypes.Inherit));
                dob.Entries.SetItem<decimal?>(currentRow, "rabat_navic", SqlSelect.GetAttribute<decimal?>(this.ClassNumber, actualSubjectNumber, "rabat_navic", Classes.AttributeTypes.Inherit));
                dob.Entries.SetItem<int?>(currentRow, "sklad", SqlSelect.GetAttribute<int?>(this.ClassNumber, actualSubjectNumber, "sklad", Classes.AttributeTypes.Inherit));
                dob.Entries.SetItem<int?>(currentRow, "utvar", SqlSelect.GetAttribute<int?>(this.ClassNumber, actualSubjectNumber, "utvar", Classes.AttributeTypes.Inherit));
                dob.Entries.SetItem<int?>(currentRow, "typ_ceny", SqlSelect.GetAttribute<int?>(this.ClassNumber, actualSubjectNumber, "typ_ceny", Classes.AttributeTypes.Inherit));
                dob.Entries.SetItem<int?>(currentRow, "aktivita", SqlSelect.GetAttribute<int?>(this.ClassNumber, actualSubjectNumber, "aktivita", Classes.AttributeTypes.Inherit));
                dob.Entries.SetItem<int?>(currentRow, "obchodni_pripad", SqlSelect.GetAttribute<int?>(this.ClassNumber, actualSubjectNumber, "obchodni_pripad", Classes.AttributeTypes.Inherit));
                dob.Entries.SetItem<int?>(currentRow, "organizace", SqlSelect.GetAttribute<int?>(this.ClassNumber, actualSubjectNumber, "organizace", Classes.AttributeTypes.Inherit));
                dob.Entries.SetItem<int?>(currentRow, "jednotka", SqlSelect.GetAttribute<int?>(this.ClassNumber, actualSubjectNumber, "jednotka", Classes.AttributeTypes.Inherit));
                dob.Entries.SetItem<string>(currentRow, "nazev", nazevTextPol);
                dob.Entries.SetItem<int?>(currentRow, "cislo_radky_podkladu", SqlSelect.GetAttribute<int?>(this.ClassNumber, actualSubjectNumber, "cislo_radky", Classes.AttributeTypes.Inherit));
                // podklad links the entry back to the item's header.
                dob.Entries.SetItem<int>(currentRow, "podklad", subjectSKPolNumber);
                // kod_dph comes from the first configuration slot, checked from sazba1 to sazba4,
                // whose rate equals the item's rate; e.g. a rate equal to sazba2 gives kod_dph2,
                // and with no match the column is not set.
                if (sazbaDph == dob.Configuration.GetItem<decimal?>("sazba1"))
                    dob.Entries.SetItem<string>(currentRow, "kod_dph", dob.Configuration.GetItem<string>("kod_dph1"));
                else if (sazbaDph == dob.Configuration.GetItem<decimal?>("sazba2"))
                    dob.Entries.SetItem<string>(currentRow, "kod_dph", dob.Configuration.GetItem<string>("kod_dph2"));
                else if (sazbaDph == dob.Configuration.GetItem<decimal?>("sazba3"))
                    dob.Entries.SetItem<string>(currentRow, "kod_dph", dob.Configuration.GetItem<string>("kod_dph3"));
                else if (sazbaDph == dob.Configuration.GetItem<decimal?>("sazba4"))
                    dob.Entries.SetItem<string>(currentRow, "kod_dph", dob.Configuration.GetItem<string>("kod_dph4"));
                // The entry gets the negated quantity computed above.
                dob.DataContainer.SetItem(dob.Entries, currentRow, "pocet", pocetDok);
            }
            IInvoiceInst dobropis = (IInvoiceInst)dob;
            // Totals are recalculated from all entries before a single Update saves the header and
            // entries together.
            dobropis.RecalcDocument();
            dob.Update();
        }

        protected override void CheckParams(NrsCowley.CheckParamsEventArgs e)
        {

            // A missing poradac reads as 0 and is reported as an error.
            if (Params.GetItemInt32(0, "poradac", 0) == 0)
                Message.Error("Pořadač musí být zadán");
        }
    }
}

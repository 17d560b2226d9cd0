/*
 * Turns selected entries of one warehouse document into a new document of class 214, in a target
 * folder, as an offer. Init runs first: it works out the target folder and stores it in UserData
 * under "targetFolder". vystaveni_nabidky reads that value back, loads the source document, and
 * copies the header and the selected entries. It links the copy back through relation 22241, fills
 * in the transport mode, and sets user states on the new, source and alternative documents. All
 * writes happen inside one database transaction.
 */
using System;
using System.Data;
using Noris.Srv;
using Noris.LCS.Base;
using Noris.LCS.Helios;
using Noris.LCS.Warehouse;
using Noris.LCS.PrimaryVATDocument;


namespace Noris.Cyvelin.Honeywell
{
    /// <summary>
    /// Výstavení nabídky z domnácího nebo zahraničního adresáře na externí adresář.
    /// Parametry:
    /// targetFolder - číslo cílového adresáře
    /// </summary>
    /// <attribute name="documentation" value="Výstavení nabídky z domnácího nebo zahraničního adresáře na externí adresář."/>
    /// <attribute name="date" value="20.12.2023"/>
    /// <attribute name="version_number" value="1.0"/>
    /// <attribute name="description" value=""/>
    /// <attribute name="availability" value="V" />
    public class VystaveniNabidkyCwl : NrsCowley
    {
        /// <summary>
        /// Works out the target folder before the main action runs, trying sources in a fixed order
        /// and stopping at the first non-zero value: the "targetFolder" parameter, then the
        /// follow-on folder configured for the current folder in lcs.sk_config, then the folder on
        /// the warehouse of the first selected entry's document, and last a folder picked by the
        /// user. The result is written back to UserData, where vystaveni_nabidky reads it.
        /// </summary>
        protected override void Init(InitEventArgs e)
        {
            // At least one selected entry is needed, because the warehouse lookup below reads
            // RecordNumbers[0].
            if (RecordNumbers.Count == 0)
                Message.Error("GatHoney000001");

            // Načtení hodnoty z parametru
            int targetFolder = UserData.GetInt32("targetFolder", 0);
            // A zero value means the parameter was not supplied, because 0 is the default passed
            // to GetInt32.
            if (targetFolder == 0)
                // Navázaný poříadač na dokladu
                targetFolder = SqlSelect.GetInt32("select poradac_navaznych_dokladu from lcs.sk_config where cislo_poradace = " + Format.ToSql(FolderNumber), 0);
            // The query has no ORDER BY, so "first record" means whichever row the database
            // returns first when several match.
            if (targetFolder == 0)
                // Navázaný poříadač na skladu v položce. Bere se první záznam.
                targetFolder = SqlSelect.GetInt32(@"select top 1 sk.por_vpop
                    from lcs.sk_hlavicka sh
                    join lcs.sk_polozka sp on sp.cislo_subjektu = sh.cislo_subjektu
                    join lcs.sk_sklad sk on sk.cislo_subjektu = sh.sklad
                    where sp.cislo_objektu = " + Format.ToSql(RecordNumbers[0]), 0);
            // The folder dialog for class 214 is offered only in an interactive run. When
            // InnerCowley is set, nobody is asked, and a zero result falls through to the error
            // below.
            if (targetFolder == 0 && !InnerCowley)
                targetFolder = ModalWindows.SelectFolderClass(214);
            // Covers both "nothing found" (0) and a negative result, which the folder dialog can
            // apparently return.
            if (targetFolder <= 0)
                Message.Error("GatHoney000055");
            // Stores the resolved value so that vystaveni_nabidky gets the same folder without
            // repeating the lookups or the dialog.
            UserData.Set("targetFolder", targetFolder);

            // The progress range runs from 0 to the number of selected entries.
            Progress.Init(0, RecordNumbers.Length);
        }




        /// <summary>
        /// Builds one new offer from the selected entries, which must all belong to the same source
        /// document. The new header takes its values from the source header. Each selected entry
        /// becomes a new entry that points back to the source through pohyb and pohyb_polozka. The
        /// method then saves the new document, and the source too if it was changed, and adds the
        /// new record number to ResultSet.
        /// </summary>
        public void vystaveni_nabidky()
        {
            // Set when any podklad link is moved off a source entry. Only then is the source
            // document saved at the end.
            bool ChangeSource = false;
            int targetFolder = UserData.GetInt32("targetFolder", 0);
            if (targetFolder == 0)
                Message.Error("GatHoney000055");
            // The class of the created document. It matches the class offered in the folder dialog
            // in Init.
            int targetClassNumber = 214;

            // Nalezení subjektu pro doklady
            string sql = "select distinct cislo_subjektu from lcs.sk_polozka where cislo_objektu in (" + cString.MakeString(RecordNumbers, ",") + ")";
            Int32Array subjectNumbers;
            // More than one distinct cislo_subjektu means the selection spans several documents,
            // which this action does not support. With exactly one, subjectNumbers[0] is the
            // source document.
            if (SqlSelect.GetInt32Array(sql, out subjectNumbers) > 1)
                Message.Error("GatMontaz000008");

            // The source is opened with the class and folder the action was started from. That
            // same ClassNumber is later used to set user states on the source and on its
            // alternatives.
            IWhdInst sourceWhdInst = (IWhdInst)NrsInstance.GetInstance(ClassNumber, FolderNumber);
            int sourceSubjectNumber = subjectNumbers[0];
            sourceWhdInst.Retrieve(sourceSubjectNumber);

            // Vytvoření instance dokladu
            IWhdInst targetWhdInst = (IWhdInst)NrsInstance.GetInstance(targetClassNumber, targetFolder);
            // Reset prepares an empty document that the copies below fill in.
            targetWhdInst.Reset();
            try
            {
                Message.InfoWithContext(ClassNumber, FolderNumber, sourceSubjectNumber, "GatHoney000056");
                // Every change from here on, to the target, the source and the alternatives, sits
                // in this transaction. It is marked complete only after both saves succeed.
                DbTransaction.Current.Begin();

                // Je zadáno zda lze realizovat
                string docName = sourceWhdInst.Master.GetItemString(0, "nazev_subjektu", "");
                // When the target configuration has zakaz_realizace = "A" and the source has a
                // non-blank name, the new name gets a variant suffix. The number is one more than
                // the count of existing 22241 relations from the source. Example: source "N100"
                // with 2 such relations gives "N100/var.3". A blank source name stays blank and
                // gets no suffix.
                if (targetWhdInst.Configuration.GetItem<string>("zakaz_realizace", "").CompareTo("A") == 0 && docName.Trim().CompareTo("") != 0)
                {
                        int existing_count = SqlSelect.GetInt32("select count(*) from lcs.vztahysubjektu where cislo_subjektu=" + Format.ToSql(sourceSubjectNumber) + " and cislo_vztahu = 22241");
                        existing_count++;
                        docName = docName + "/var." + existing_count.ToString();                    
                }
                // Převedení hlavičky
                EuroGlobals.SetDomesticCurrencyCodeAndExchangeRateUnit(targetWhdInst.Master, EuroGlobals.DomesticCurrencyCodeFillingMode.FillDomesticCurrencyCodeAndExchangeRateUnit);
                // Relation 22241 is the link that the variant count above and the alternatives
                // query below both read. The domestic currency defaults set just before are
                // overwritten by the copies of switch_mena, kod_meny, kurs and jednotka_kursu that
                // follow.
                targetWhdInst.MasterRelations.AddRelation(22241, sourceSubjectNumber, RelationSide.Target);
                targetWhdInst.Master.SetItem<int?>(0, "organizace", sourceWhdInst.Master.GetItem<int?>(0, "organizace"));
                targetWhdInst.Master.SetItem<int?>(0, "expozitura", sourceWhdInst.Master.GetItem<int?>(0, "expozitura"));
                targetWhdInst.Master.SetItem<int?>(0, "dic", sourceWhdInst.Master.GetItem<int?>(0, "dic"));
                targetWhdInst.Master.SetItem<int?>(0, "organizace2", sourceWhdInst.Master.GetItem<int?>(0, "organizace2"));
                targetWhdInst.Master.SetItem<int?>(0, "expozitura2", sourceWhdInst.Master.GetItem<int?>(0, "expozitura2"));
                targetWhdInst.Master.SetItem<int?>(0, "platebni_podminka", sourceWhdInst.Master.GetItem<int?>(0, "platebni_podminka"));
                targetWhdInst.Master.SetItem<string>(0, "typ_uhrady", sourceWhdInst.Master.GetItemString(0, "typ_uhrady"));
                targetWhdInst.Master.SetItem<int?>(0, "obchodni_pripad", sourceWhdInst.Master.GetItem<int?>(0, "obchodni_pripad"));
                targetWhdInst.Master.SetItem<int?>(0, "aktivita", sourceWhdInst.Master.GetItem<int?>(0, "aktivita"));
                targetWhdInst.Master.SetItem<DateTime?>(0, "datum_ceny", sourceWhdInst.Master.GetItem<DateTime?>(0, "datum_ceny"));
                targetWhdInst.Master.SetItem<int?>(0, "sklad", sourceWhdInst.Master.GetItem<int?>(0, "sklad"));
                targetWhdInst.Master.SetItem<int?>(0, "umisteni", sourceWhdInst.Master.GetItem<int?>(0, "umisteni"));
                targetWhdInst.Master.SetItem<int?>(0, "utvar", sourceWhdInst.Master.GetItem<int?>(0, "utvar"));
                targetWhdInst.Master.SetItem<int?>(0, "typ_ceny", sourceWhdInst.Master.GetItem<int?>(0, "typ_ceny"));
                targetWhdInst.Master.SetItem<DateTime?>(0, "datum_kurzu", sourceWhdInst.Master.GetItem<DateTime?>(0, "datum_kurzu"));
                targetWhdInst.Master.SetItem<string>(0, "switch_mena", sourceWhdInst.Master.GetItemString(0, "switch_mena"));
                targetWhdInst.Master.SetItem<string>(0, "kod_meny", sourceWhdInst.Master.GetItemString(0, "kod_meny"));
                targetWhdInst.Master.SetItem<string>(0, "interni_doklad", sourceWhdInst.Master.GetItemString(0, "interni_doklad"));
                targetWhdInst.Master.SetItem<decimal?>(0, "kurs", sourceWhdInst.Master.GetItem<decimal?>(0, "kurs"));
                targetWhdInst.Master.SetItem<decimal?>(0, "vicenaklady", sourceWhdInst.Master.GetItem<decimal?>(0, "vicenaklady"));
                targetWhdInst.Master.SetItem<int?>(0, "jednotka_kursu", sourceWhdInst.Master.GetItem<int?>(0, "jednotka_kursu"));
                targetWhdInst.Master.SetItem<decimal?>(0, "prepocet_eur", sourceWhdInst.Master.GetItem<decimal?>(0, "prepocet_eur"));
                targetWhdInst.Master.SetItem<string>(0, "poznamka", sourceWhdInst.Master.GetItemString(0, "poznamka"));
                targetWhdInst.Master.SetItem<string>(0, "priorita", sourceWhdInst.Master.GetItemString(0, "priorita"));
                targetWhdInst.Master.SetItem<int?>(0, "dod_podm", sourceWhdInst.Master.GetItem<int?>(0, "dod_podm"));
                targetWhdInst.Master.SetItem<string>(0, "misto_urceni", sourceWhdInst.Master.GetItemString(0, "misto_urceni"));
                targetWhdInst.Master.SetItem<decimal?>(0, "hmotnost_celkem", sourceWhdInst.Master.GetItem<decimal?>(0, "hmotnost_celkem"));
                // docName is either the source name unchanged or the name with its "/var.N"
                // suffix.
                targetWhdInst.Name = docName;
                // Runs after the explicit field copies, so any header relations carried over from
                // the source are added on top of the fields set above.
                targetWhdInst.TransformRelationMasterToMaster(sourceWhdInst);

                // Převedení položek dokladu
                string sqlPolozky = "select cislo_objektu from lcs.sk_polozka where cislo_objektu in (" + Format.ToSql(RecordNumbers) + ") order by cislo_radky";
                Int32Array polozkaCisloObjektu;
                // The ORDER BY cislo_radky makes the new entries follow the line order of the
                // source document, whatever order the records were selected in.
                SqlSelect.GetInt32Array(sqlPolozky, out polozkaCisloObjektu);


                for (int j = 0; j < polozkaCisloObjektu.Count; j++)
                {
                    // Finds the row by object number across all rows of the loaded source. A
                    // negative result means the entry is not on the document retrieved above.
                    int sourceEntry = sourceWhdInst.Entries.Find("cislo_objektu=" + polozkaCisloObjektu[j].ToString(),
                                                                 0,
                                                                 sourceWhdInst.Entries.RowCount());
                    if (sourceEntry < 0)
                        Message.ErrorWithContext(0, 0, sourceSubjectNumber, "Položka s číslem objektu " + polozkaCisloObjektu[j].ToString() + " se nedohledala na dokladě.");

                    // Each pass of the loop adds exactly one new entry, so the target gets as many
                    // entries as this query returned.
                    int newEntry = targetWhdInst.NewEntry();

                    targetWhdInst.Entries.SetItem<int?>(newEntry, "zdroj", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "zdroj"));
                    targetWhdInst.Entries.SetItem<decimal?>(newEntry, "pocet", sourceWhdInst.Entries.GetItem<decimal?>(sourceEntry, "pocet"));
                    targetWhdInst.Entries.SetItem<decimal?>(newEntry, "pocet_jednotka", sourceWhdInst.Entries.GetItem<decimal?>(sourceEntry, "pocet_jednotka"));
                    targetWhdInst.Entries.SetItem<int?>(newEntry, "jednotka", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "jednotka"));
                    targetWhdInst.Entries.SetItem<decimal?>(newEntry, "prepocet_jednotka", sourceWhdInst.Entries.GetItem<decimal?>(sourceEntry, "prepocet_jednotka"));
                    targetWhdInst.Entries.SetItem<int?>(newEntry, "obchodni_pripad", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "obchodni_pripad"));
                    targetWhdInst.Entries.SetItem<int?>(newEntry, "aktivita", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "aktivita"));
                    targetWhdInst.Entries.SetItem<decimal?>(newEntry, "cena_jedn", sourceWhdInst.Entries.GetItem<decimal?>(sourceEntry, "cena_jedn"));
                    targetWhdInst.Entries.SetItem<decimal?>(newEntry, "cena_jedn_mena", sourceWhdInst.Entries.GetItem<decimal?>(sourceEntry, "cena_jedn_mena"));
                    targetWhdInst.Entries.SetItem<decimal?>(newEntry, "cena_zaklad", sourceWhdInst.Entries.GetItem<decimal?>(sourceEntry, "cena_zaklad"));
                    targetWhdInst.Entries.SetItem<decimal?>(newEntry, "cena_zaklad_mena", sourceWhdInst.Entries.GetItem<decimal?>(sourceEntry, "cena_zaklad_mena"));
                    targetWhdInst.Entries.SetItem<decimal?>(newEntry, "sazba_dph", sourceWhdInst.Entries.GetItem<decimal?>(sourceEntry, "sazba_dph"));
                    targetWhdInst.Entries.SetItem<decimal?>(newEntry, "dph_celkem", sourceWhdInst.Entries.GetItem<decimal?>(sourceEntry, "dph_celkem"));
                    targetWhdInst.Entries.SetItem<decimal?>(newEntry, "dph_celkem_mena", sourceWhdInst.Entries.GetItem<decimal?>(sourceEntry, "dph_celkem_mena"));
                    targetWhdInst.Entries.SetItem<decimal?>(newEntry, "spotrebni_dan", sourceWhdInst.Entries.GetItem<decimal?>(sourceEntry, "spotrebni_dan"));
                    targetWhdInst.Entries.SetItem<decimal?>(newEntry, "spotrebni_dan_mena", sourceWhdInst.Entries.GetItem<decimal?>(sourceEntry, "spotrebni_dan_mena"));
                    targetWhdInst.Entries.SetItem<decimal?>(newEntry, "rabat_navic", sourceWhdInst.Entries.GetItem<decimal?>(sourceEntry, "rabat_navic"));
                    targetWhdInst.Entries.SetItem<decimal?>(newEntry, "rabat_polozka", sourceWhdInst.Entries.GetItem<decimal?>(sourceEntry, "rabat_polozka"));
                    targetWhdInst.Entries.SetItem<decimal?>(newEntry, "kurs", sourceWhdInst.Entries.GetItem<decimal?>(sourceEntry, "kurs"));
                    targetWhdInst.Entries.SetItem<decimal?>(newEntry, "cena_evid_jedn", sourceWhdInst.Entries.GetItem<decimal?>(sourceEntry, "cena_evid_jedn"));
                    targetWhdInst.Entries.SetItem<decimal?>(newEntry, "cena_evid_celkem", sourceWhdInst.Entries.GetItem<decimal?>(sourceEntry, "cena_evid_celkem"));
                    targetWhdInst.Entries.SetItem<string>(newEntry, "switch_mena", sourceWhdInst.Entries.GetItemString(sourceEntry, "switch_mena"));
                    targetWhdInst.Entries.SetItem<string>(newEntry, "kod_meny", sourceWhdInst.Entries.GetItemString(sourceEntry, "kod_meny"));
                    targetWhdInst.Entries.SetItem<int?>(newEntry, "jednotka_kursu", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "jednotka_kursu"));
                    targetWhdInst.Entries.SetItem<int?>(newEntry, "sklad", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "sklad"));
                    targetWhdInst.Entries.SetItem<int?>(newEntry, "vyrobni_cislo", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "vyrobni_cislo"));
                    targetWhdInst.Entries.SetItem<int?>(newEntry, "vyrobek", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "vyrobek"));
                    targetWhdInst.Entries.SetItem<int?>(newEntry, "varianta_zbozi", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "varianta_zbozi"));
                    targetWhdInst.Entries.SetItem<int?>(newEntry, "utvar", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "utvar"));
                    targetWhdInst.Entries.SetItem<int?>(newEntry, "umisteni", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "umisteni"));
                    targetWhdInst.Entries.SetItem<int?>(newEntry, "typ_ceny", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "typ_ceny"));
                    targetWhdInst.Entries.SetItem<int?>(newEntry, "nahrada", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "nahrada"));
                    targetWhdInst.Entries.SetItem<int?>(newEntry, "celni_vstup", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "celni_vstup"));
                    targetWhdInst.Entries.SetItem<decimal?>(newEntry, "fin_stav_skladu", sourceWhdInst.Entries.GetItem<decimal?>(sourceEntry, "fin_stav_skladu"));
                    targetWhdInst.Entries.SetItem<decimal?>(newEntry, "koncova_cena_jedn", sourceWhdInst.Entries.GetItem<decimal?>(sourceEntry, "koncova_cena_jedn"));
                    targetWhdInst.Entries.SetItem<decimal?>(newEntry, "pocet_rezervace", sourceWhdInst.Entries.GetItem<decimal?>(sourceEntry, "pocet_rezervace"));
                    targetWhdInst.Entries.SetItem<DateTime?>(newEntry, "datum_ceny", sourceWhdInst.Entries.GetItem<DateTime?>(sourceEntry, "datum_ceny"));
                    targetWhdInst.Entries.SetItem<string>(newEntry, "korekce", sourceWhdInst.Entries.GetItemString(sourceEntry, "korekce"));
                    targetWhdInst.Entries.SetItem<int?>(newEntry, "organizace", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "organizace"));
                    targetWhdInst.Entries.SetItem<string>(newEntry, "puvod_ceny", sourceWhdInst.Entries.GetItemString(sourceEntry, "puvod_ceny"));
                    targetWhdInst.Entries.SetItem<int?>(newEntry, "jakost", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "jakost"));
                    targetWhdInst.Entries.SetItem<int?>(newEntry, "uz_id1", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "uz_id1"));
                    targetWhdInst.Entries.SetItem<string>(newEntry, "uz_id1", sourceWhdInst.Entries.GetItemString(sourceEntry, "uz_id1"));
                    // These two fields tie each new entry back to the source: pohyb stores the
                    // source document number and pohyb_polozka stores the source entry number.
                    targetWhdInst.Entries.SetItem<int?>(newEntry, "pohyb", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "cislo_subjektu"));
                    targetWhdInst.Entries.SetItem<int?>(newEntry, "pohyb_polozka", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "cislo_objektu"));
                    targetWhdInst.Entries.SetItem<decimal?>(newEntry, "hmotnost_jedn", sourceWhdInst.Entries.GetItem<decimal?>(sourceEntry, "hmotnost_jedn"));
                    targetWhdInst.Entries.SetItem<string>(newEntry, "kod_dph", sourceWhdInst.Entries.GetItemString(sourceEntry, "kod_dph"));
                    targetWhdInst.Entries.SetItem<int?>(newEntry, "povaha_transakce", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "povaha_transakce"));
                    targetWhdInst.Entries.SetItem<int?>(newEntry, "region_puvodu", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "region_puvodu"));
                    targetWhdInst.Entries.SetItem<int?>(newEntry, "region_urceni", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "region_urceni"));
                    targetWhdInst.Entries.SetItem<int?>(newEntry, "zeme_puvodu", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "zeme_puvodu"));
                    targetWhdInst.Entries.SetItem<int?>(newEntry, "zvlastni_pohyb", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "zvlastni_pohyb"));
                    // The podklad link is moved rather than copied: the target takes the value and
                    // the source entry is cleared. ChangeSource then makes sure the cleared value
                    // is saved. If the source was null, nothing happens and the target keeps its
                    // default.
                    if (!sourceWhdInst.Entries.IsNull(sourceEntry, "podklad"))
                    {
                        targetWhdInst.Entries.SetItem<int?>(newEntry, "podklad", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "podklad"));
                        sourceWhdInst.Entries.SetNull(sourceEntry, "podklad");
                        ChangeSource = true;
                        
                    }
                    // Moved the same way as podklad, and checked on its own, so either field can
                    // be moved without the other.
                    if (!sourceWhdInst.Entries.IsNull(sourceEntry, "podklad_polozka"))
                    {
                        targetWhdInst.Entries.SetItem<int?>(newEntry, "podklad_polozka", sourceWhdInst.Entries.GetItem<int?>(sourceEntry, "podklad_polozka"));
                        sourceWhdInst.Entries.SetNull(sourceEntry, "podklad_polozka");
                        ChangeSource = true;
                    }

                    // Carries the entry-level relations over after the fields, once the new entry
                    // is fully filled in.
                    targetWhdInst.TransformRelationEntriesToEntries(newEntry, sourceWhdInst, sourceEntry);
                }
                // The header totals are recalculated from the newly filled entries, after the loop
                // has added them all.
                targetWhdInst.RecalcMasterFromEntries();

                // The transport mode comes first from the source header. The fallbacks below use
                // the expozitura and organizace already copied into the target header.
                int natZpusDopravySkladu = sourceWhdInst.Master.GetItemInt32(0, "zpus_dopravy", 0);
                int targetDocumentRawOrg = targetWhdInst.Master.GetItemInt32(0, "expozitura", 0);
                int targetDocumentOrgNumber = targetWhdInst.Master.GetItemInt32(0, "organizace", 0);

                // First fallback: the first record linked to the expozitura through relation
                // 10725.
                if (natZpusDopravySkladu == 0 && targetDocumentRawOrg != 0)
                {
                    // Není zadaný způsob dopravy na skladu, ale existuje expozitura
                    // Vezme se způsob dopravy navázaný na expozituře.
                    SqlSelect.GetRecordsForRelation(10725, targetDocumentRawOrg, RelationSide.Source, out Int32Array natZpDop);
                    if (natZpDop.Count > 0)
                        natZpusDopravySkladu = natZpDop[0];
                }

                // Second fallback, used only when the first one gave nothing: the first record
                // linked to the organizace through ServisRelations.OrgZpDoprOdb.
                if (natZpusDopravySkladu == 0 && targetDocumentOrgNumber != 0)
                {
                    // Způsob dopravy na expozituře není zadán
                    // Vezme se způsob dopravy navázaný na organizaci
                    SqlSelect.GetRecordsForRelation(ServisRelations.OrgZpDoprOdb, targetDocumentOrgNumber, RelationSide.Source, out Int32Array natZpDop);
                    if (natZpDop.Count > 0)
                        natZpusDopravySkladu = natZpDop[0];
                }

                // When every source gives 0, zpus_dopravy is left as it is on the new document.
                if (natZpusDopravySkladu != 0)
                    targetWhdInst.Master.SetItem<int>(0, "zpus_dopravy", natZpusDopravySkladu);

                // The new document always starts in user state "1", whichever branch below runs.
                targetWhdInst.Master.SetItem<string>(0, "uzivatelsky_stav", "1");
                // The same zakaz_realizace check as for the name decides the branch. With "A", the
                // source gets state "2" and nothing else changes. Otherwise, the source gets state
                // "3" and the other offers linked as its alternatives get state "4".
                if (targetWhdInst.Configuration.GetItem<string>("zakaz_realizace", "").CompareTo("A") == 0)
                {
                    // Nastavení uživatelského stavu zdrojového dokladu
                    SqlSelect.SetAttribute(ClassNumber,
                                            sourceSubjectNumber,
                                            "uzivatelsky_stav", false,
                                            "2");
                }

                else
                {
                    // Nastavení uživatelského stavu zdrojového dokladu
                    SqlSelect.SetAttribute(ClassNumber,
                                            sourceSubjectNumber,
                                            "uzivatelsky_stav", false,
                                            "3");

                    // Uzavření alternativních nabídek
                    string sqlAlts = "select v2.cislo_vztaz_subjektu " +
                                     "from lcs.vztahysubjektu v1 " +
                                     " join lcs.vztahysubjektu v2 on v1.cislo_subjektu = v2.cislo_subjektu and v2.cislo_vztahu = 22241 " +
                                     " where v1.cislo_vztaz_subjektu = " + Format.ToSql(sourceSubjectNumber) +
                                     " and v1.cislo_vztahu = 22241 and v2.cislo_vztaz_subjektu <>" + Format.ToSql(sourceSubjectNumber);
                    // Alternatives are the other documents that share a 22241 parent with the
                    // source. v1 finds the parent of the source, and v2 lists that parent's other
                    // 22241 targets, leaving out the source itself.
                    SqlSelect.GetInt32Array(sqlAlts, out Int32Array altsRecords);
                    // Every alternative found gets state "4" through the same ClassNumber as the
                    // source. An empty result changes nothing.
                    for (int i = 0; i < altsRecords.Count; i++)
                    {
                        SqlSelect.SetAttribute(ClassNumber,
                                               altsRecords[i],
                                              "uzivatelsky_stav", false,
                                              "4");
                    }
                }
                // The target is saved before the source, and both saves come before SetComplete.
                targetWhdInst.Update();
                // The source is saved only when a podklad or podklad_polozka value was cleared on
                // it.
                if (ChangeSource)
                    sourceWhdInst.Update();

                // Reached only when all the steps above finished without an exception.
                DbTransaction.Current.SetComplete();
                // The new document's record number goes into ResultSet only after a successful
                // run.
                ResultSet.Add(targetWhdInst.RecordNumber);
                Message.InfoWithContext(ClassNumber, FolderNumber, sourceSubjectNumber, "GatHoney000057");
            }
            catch (NrsException)
            {
                // Inside a nested transaction the error is passed up to the caller. At the
                // outermost level it is not rethrown, and the transaction ends in finally without
                // being marked complete.
                if (DbTransaction.Current.IsNested)
                    throw;
            }
            finally
            {
                // Runs on every path, after success, after a swallowed error, or before a rethrown
                // one, so the Begin above is always paired with End.
                DbTransaction.Current.End();
            }
        }
    }
}

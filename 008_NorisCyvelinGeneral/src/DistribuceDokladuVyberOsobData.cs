/*
 * Loads one setting row by its function number and uses its SQL expression to pick contact persons
 * for each selected document. Get must be called first to obtain an instance; AskForEmailTo then
 * works through the selected records. For each record it may let the user narrow the list in a
 * modal browse, and it then replaces that document's relations of the fixed relation number with
 * the chosen contacts. Nothing happens when the expression is empty.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Noris.Exceptions;
using Noris.Kernel;
using Noris.Srv;
using Noris.UI.Browse;
using Noris.UI.DataForm;
using Noris.UI.ObjectDisplay;

namespace Noris.Cyvelin.General
{
    /*
        <Table Name="distribuce_dokladu_vyber_osob_22">
            <Column Name="funkce" Type="int" Nullable="true" />
            <Column Name="inicializovat_pri" Type="char" Length="1" Nullable="true" />
            <Column Name="vyraz" Type="nvarchar" Length="max" Nullable="true" />
        </Table>
     
     */

    /// <summary>
    /// Třída nahrávající data ze stejnojmenné tabulky.
    /// </summary>
    public class DistribuceDokladuVyberOsobData
    {
        public int Funkce { get; private set; }
        public string InicializovatPri { get; private set; }
        public string Vyraz { get; private set; }
        public int Vztah { get; private set; }
        /// <summary>
        /// Returns null when no row matches. Vztah is not read from the row and is set to 24756 for
        /// every loaded instance.
        /// </summary>
        public static DistribuceDokladuVyberOsobData Get(int funkce)
        {
            DistribuceDokladuVyberOsobData result = null;
            var paramFunkce = funkce.ToDbParameter();
            string selectData = $@"
                SELECT
                    *
                FROM lcs.distribuce_dokladu_vyber_osob_22
                WHERE funkce = {paramFunkce}";
            DataRow row = SqlSelect.RetrieveDataRow(selectData, paramFunkce);
            if (row != null)
            {
                result = new DistribuceDokladuVyberOsobData
                {
                    Funkce = row.GetRelation("funkce"),
                    InicializovatPri = row.GetItem<string>("inicializovat_pri"),
                    Vyraz = row.GetItem<string>("vyraz"),
                    Vztah = 24756
                };
            }
            return result;
        }

        /// <summary>
        /// Metoda zesílí cowli a v ní zobrazí dialog s výběrem osob, kterým bude doklad rozesílaný distribucí.
        /// </summary>
        public void AskForEmailTo(INrsCowley nrsCowley)
        {
            var paramMainDocument = 0.ToDbParameter();
            var paramVztah = Vztah.ToDbParameter();
            if (!string.IsNullOrEmpty(Vyraz))
            {
                // The ":main_document" placeholder becomes the parameter's name, so one parameter
                // object serves every document and only its Value changes at each pass.
                var selectVyraz = Vyraz.Replace(":main_document", $"{paramMainDocument}");
                foreach (int doklad in (List<int>)nrsCowley.RecordNumbers)
                {
                    paramMainDocument.Value = doklad;
                    // The expression must return one int column of contact numbers for the current
                    // document.
                    NrsArray<int> kontakty = SqlSelect.GetValues<int>(selectVyraz, paramMainDocument);
                    var result = new Int32Array(kontakty);
                    if (nrsCowley.Interactive)
                    {
                        NrsArray<int> kontaktyProOtevreni = new NrsArray<int>(kontakty);
                        // An empty result gets a single 0 so the IN list built at 844 is never
                        // empty and stays valid SQL.
                        if (kontaktyProOtevreni.Count == 0)
                        {
                            kontaktyProOtevreni.Add(0);
                        }
                        var od = new OpenBrowseData
                        {
                            ClassNumber = 24
                        };
                        od.BigFilter.AddFilterExpression(0, "lcs.kontaktni_osoby.cislo_subjektu", $"lcs.kontaktni_osoby.cislo_subjektu IN ({cString.MakeString(kontaktyProOtevreni, ",")})");
                        od.TitleText = $"Vyberte adresáty distribuce pro: {SqlSelect.GetReference(doklad)}";
                        od.ActiveRowAfterOpen = ActiveRowAfterOpen.NoActiveAfterOpen;
                        // In interactive mode the user's selection replaces the computed contacts,
                        // and an empty selection is reported as an error. Otherwise the computed
                        // contacts are used unchanged.
                        result = ModalWindows.OpenBrowse(od);
                        if (result.Count == 0)
                            Message.Error("Je nutné vybrat alespoň jednoho adresáta pro distribuci.");
                    }
                    // Existing relations of this number to the document are deleted first, so
                    // repeated runs replace the addressee set instead of adding to it. The
                    // parameter still holds the document number set at 830.
                    string deleteString = $"DELETE FROM lcs.vztahysubjektu WHERE cislo_vztahu = {paramVztah} AND cislo_vztaz_subjektu = {paramMainDocument}";
                    SqlSelect.ExecuteNonQuery(deleteString, paramVztah, paramMainDocument);
                    SqlSelect.AddDynamicRelations(doklad, result, Vztah, RelationSide.RIGHT);
                }
            }
        }
    }
}

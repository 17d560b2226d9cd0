using System;
using System.Data;
using Noris.Cyvelin.VD;
using Noris.Cyvelin.Srv;
using Noris.Srv;
using Noris.LCS.Shared;
using Noris.LCS.Warehouse;
using Globals = Noris.Cyvelin.Srv.Globals;
using Noris.LCS.PrimaryVATDocument;

namespace Noris.Cyvelin.Montaz;

/// <summary>
/// Function that breaks one assembly document into a new production document: header fields are
/// copied, each line is exploded into components, and serial-tracked source lines are split into
/// single units.
/// </summary>
public class RozpadDoVyrobyCwl : NrsCowley
{
    protected override void Init(InitEventArgs e)
    {
        // The method reads only RecordNumbers[0], so exactly one selected record is required.
        if (RecordNumbers.Count != 1)
            Message.Error("Funkci je možné spouštět pouze pro jeden záznam.");
    }

    public void rozpad_do_vyroby()
    {
        int tiskovkaCislo = RecordNumbers[0];

        //cislo třídy pro Rozpad do výroby
        int popTiskovka = 211;

        //cislo pořadace pro Rozpad do výroby
        int porRozpadDoVyroby = SqlSelect.GetInt32(
            "select por_rozpad_do_vyroby from lcs.montazdemontaz_22_config where cislo_poradace=-22221");
        // A zero folder means the config row or column is empty, and the target document could not
        // be created, so processing stops here.
        if (porRozpadDoVyroby == 0)
            Message.Error("Není vyplněn pořadač pro Rozpad do výroby v konfiguraci Montáže-Demontáže.");

        //dokument Rozpadu do výroby bude vystaveng na záladě tohoto dokladu, který je přebrán
        //předpokládám, že již vložené zdojové itemy mohou být vstupem, nevadí nám, že tato 
        //funkcionalita je spuštěna nad dokladem, který ještě není vystavem

        //ziskání dokladu Tiskovka
#pragma warning disable 612
        var doklTiskovka = NrsInstance.GetInstance(ClassNumber) as IWhdInst;
        // The state is read only after Retrieve; the document must still be in state "1", which
        // the Czech comment calls being entered, or processing stops.
        doklTiskovka.Retrieve(tiskovkaCislo);
        //jedině v tom stavu, že doklad je v pořizování
        if (doklTiskovka.Master.GetItemString(0, "stav") != "1")
            Message.ErrorWithContext(ClassNumber, FolderNumber, tiskovkaCislo, "GatMontaz000009");

        var doklRozpad = NrsInstance.GetInstance(popTiskovka, porRozpadDoVyroby) as IWhdInst;
        // Reset gives an empty new record, so every header value below is set explicitly on row 0
        // of Master.
        doklRozpad.Reset();

        //součástí záhlaví se budou Organizace, Expozitura, Aktivita, Obchodní případ, Rozpis cen, DPH, Způsob dopravy, Druh přepravy, Dodací podmínky, Místo určení, Typ úhrady
        doklRozpad.DataContainer.SetRelation(doklRozpad.Master, 0, "organizace", doklTiskovka.Master.GetItemInt32(0, "organizace", 0));
        doklRozpad.DataContainer.SetRelation(doklRozpad.Master, 0, "organizace2", doklTiskovka.Master.GetItemInt32(0, "organizace2", 0));
        doklRozpad.DataContainer.SetRelation(doklRozpad.Master, 0, "expozitura", doklTiskovka.Master.GetItemInt32(0, "expozitura", 0));
        doklRozpad.DataContainer.SetRelation(doklRozpad.Master, 0, "aktivita", doklTiskovka.Master.GetItemInt32(0, "aktivita", 0));
        doklRozpad.DataContainer.SetRelation(doklRozpad.Master, 0, "obchodni_pripad", doklTiskovka.Master.GetItemInt32(0, "obchodni_pripad", 0));
        doklRozpad.DataContainer.SetRelation(doklRozpad.Master, 0, "typ_ceny", doklTiskovka.Master.GetItemInt32(0, "typ_ceny", 0));
        doklRozpad.DataContainer.SetRelation(doklRozpad.Master, 0, "zpus_dopravy", doklTiskovka.Master.GetItemInt32(0, "zpus_dopravy", 0));
        doklRozpad.DataContainer.SetRelation(doklRozpad.Master, 0, "druh_prepravy", doklTiskovka.Master.GetItemInt32(0, "druh_prepravy", 0));
        doklRozpad.DataContainer.SetRelation(doklRozpad.Master, 0, "dod_podm", doklTiskovka.Master.GetItemInt32(0, "dod_podm", 0));
        doklRozpad.DataContainer.SetItem(doklRozpad.Master, 0, "misto_urceni", doklTiskovka.Master.GetItemString(0, "misto_urceni"));
        doklRozpad.DataContainer.SetItem(doklRozpad.Master, 0, "typ_uhrady", doklTiskovka.Master.GetItemString(0, "typ_uhrady"));
        doklRozpad.DataContainer.SetItem(doklRozpad.Master, 0, "datum_kurzu", doklTiskovka.Master.GetItem<DateTime?>(0, "datum_kurzu"));
        doklRozpad.DataContainer.SetItem(doklRozpad.Master, 0, "switch_mena", doklTiskovka.Master.GetItemString(0, "switch_mena"));
        doklRozpad.DataContainer.SetItem(doklRozpad.Master, 0, "kod_meny", doklTiskovka.Master.GetItemString(0, "kod_meny"));
        doklRozpad.DataContainer.SetItem(doklRozpad.Master, 0, "kurs", doklTiskovka.Master.GetItem<decimal?>(0, "kurs"));
        doklRozpad.DataContainer.SetItem(doklRozpad.Master, 0, "jednotka_kursu", doklTiskovka.Master.GetItem<int?>(0, "jednotka_kursu"));
        doklRozpad.DataContainer.SetItem(doklRozpad.Master, 0, "prepocet_eur", doklTiskovka.Master.GetItem<decimal?>(0, "prepocet_eur"));
        doklRozpad.DataContainer.SetItem(doklRozpad.Master, 0, "poznamka", doklTiskovka.Master.GetItemString(0, "poznamka"));
        doklRozpad.DataContainer.SetItem(doklRozpad.Master, 0, "zpus_dopr_doplnek", doklTiskovka.Master.GetItemString(0, "zpus_dopr_doplnek"));
        doklRozpad.DataContainer.SetItem(doklRozpad.Master, 0, "dod_podm_doplnek", doklTiskovka.Master.GetItemString(0, "dod_podm_doplnek"));


        doklRozpad.Name = doklTiskovka.Name;

        //obalový doklad bude vystaven s druhem skladového pohybu dle konfigurace
        int druhSkPohyb = SqlSelect.GetInt32("select druh_skladoveho_pohybu from lcs.montazdemontaz_22_config where cislo_poradace=-22221");
        // Zero or a negative value in the config leaves the movement kind at whatever default
        // Reset gave the new document.
        if (druhSkPohyb > 0)
            doklRozpad.DataContainer.SetRelation(doklRozpad.Master, 0, "druh_sk_pohyb", druhSkPohyb);

        //cílový sklad bude dle konfigurace Srv.Sq.Cfg
        int sklad = doklRozpad.Configuration.GetItem<int>("sklad", 0);
        // The location is the warehouse's dynamic attribute "implicitni_umisteni" on class 151,
        // not the warehouse itself.
        if (sklad > 0)
            doklRozpad.DataContainer.SetRelation(doklRozpad.Master, 0, "umisteni",
                SqlSelect.GetAttributeInt32(new RecordId(151, sklad), "implicitni_umisteni",
                    AttributeTypes.atDynamic));

        //procházím položky dokladu Tiskovka
        for (int i = 0; i < doklTiskovka.Entries.RowCount(); i++)
        {
            //získám tiskovku
            int tiskovka = doklTiskovka.Entries.GetItemInt32(i, "zdroj");
            decimal poctMj = doklTiskovka.Entries.GetItemDecimal(i, "pocet_jednotka");
            int mj = doklTiskovka.Entries.GetItemInt32(i, "jednotka", 0);
            int collabel = doklTiskovka.Entries.GetItemInt32(i, "varianta_zbozi", 0);

            //rozložím na komponenty
            //procházím a rozpadám na komponenty Tiskovky
            int row = 0, lastRow = doklRozpad.Entries.RowCount();

            // RozpadKomponenty appends component rows to doklRozpad; rows from lastRow upward
            // belong to this source line only.
            DemontazCwl.RozpadKomponenty(doklRozpad, tiskovka, poctMj, mj, collabel, 1, ref row);

            //mazání položek, které musím vyčistit po rozpadu komponentu a nastavení priznak4
            for (int j = doklRozpad.Entries.RowCount() - 1; j >= lastRow; j--)
            {
                string typ_kmen_karta = SqlSelect.GetAttributeString(343,
                    doklRozpad.Entries.GetItemInt32(j, "zdroj"), "typ_kmen_karta", false, "");
                // Components whose "typ_kmen_karta" is "S" or "U" are dropped; every other
                // component is tagged in priznak4 with the source line's object number.
                if (typ_kmen_karta == "S" ||
                    typ_kmen_karta == "U")
                {
                    //pokud je typ položky materiálu "S" nebo "U", pak nevkládám do dokladu
                    doklRozpad.DeleteEntry(j);
                }
                else
                    doklRozpad.DataContainer.SetItem(doklRozpad.Entries, j, "priznak4",
                                                                         doklTiskovka.Entries.GetItemInt32(i, "cislo_objektu")); //nastavím na objekt tiskovky 
            }
        }

        //napojím doklad Rozpad do výroby na Tiskovku
        doklRozpad.MasterRelations.AddRelation(22255, tiskovkaCislo, RelationSide.Backward);

        //provést přepočet dokladu Rozpad do výroby
        ((IPvdInst)doklRozpad).RecalcDocument();

        //zprocházím položky z dokladu Tiskovka a pokud je daná položka označena,
        //že se sleduje sériovým číslem, na nakopíruji danou komponentu tolikrát kolik je množství
        //jednaké hodnoty, která bude sériové číslo a bude odfajfknuta
        for (int i = doklTiskovka.Entries.RowCount() - 1; i >= 0; i--)
        {
            //získám material
            int material = doklTiskovka.Entries.GetItemInt32(i, "zdroj");
            // An empty attribute also counts as tracked, because only an explicit "N" turns
            // tracking off.
            bool sleduj = (string)(SqlSelect.GetAttributeString(343, material, "sledovat_vyrobek",
                                   false, "")) != "N";

            int jednotka = SqlSelect.GetAttributeInt32(343, material, "merna_jednotka", false);
            decimal poctPrMj = doklTiskovka.Entries.GetItemDecimal(i, "pocet");
            // Example: a tracked line with pocet 3 becomes one line with 1 unit plus two
            // duplicates, three rows of 1. Lines with pocet 1 or less stay unchanged.
            if (sleduj && poctPrMj > 1M)
            {
                // The unit is switched to the material's base unit first, so that 1 in
                // pocet_jednotka means one piece.
                doklTiskovka.DataContainer.SetRelation(doklTiskovka.Entries, i, "jednotka", jednotka);
                doklTiskovka.DataContainer.SetItem(doklTiskovka.Entries, i, "pocet_jednotka", 1);
                // The loop runs backwards over the source lines, so duplicates inserted next to
                // row i do not disturb the rows still to be processed.
                for (int j = 1; j < poctPrMj; j++)
                    Globals.DuplicateEntry(doklTiskovka, i);
            }
        }

        ((IPvdInst)doklTiskovka).RecalcDocument();

        try
        {
            // Both documents are saved in one transaction: the new document and the split source
            // lines are committed together or not at all.
            DbTransaction.Current.Begin();
            doklRozpad.Update();
            doklTiskovka.Update();

            DbTransaction.Current.SetComplete();
            // The record is added to the result only after SetComplete, so a failed save returns
            // nothing.
            ResultSet.Add(doklRozpad.RecordNumber);
        }
        catch (NrsException)
        {
            // Inside a nested transaction the error is passed on to the outer one; at top level it
            // is swallowed, and End without SetComplete rolls back.
            if (DbTransaction.Current.IsNested) //toto se provadi pouze v Cowleyovi
                throw;
        }
        finally
        {
            DbTransaction.Current.End();
        }
#pragma warning restore 612
    }
}

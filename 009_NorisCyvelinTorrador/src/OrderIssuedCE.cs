/*
 * Extends a warehouse order instance by hooking its lifecycle events and keeping test-related
 * user-defined columns on the entry rows in step with linked records. A configuration value, read
 * on each use, picks the behaviour: "N" manages the defined-test link and clears position data on
 * new or duplicated rows, while "M" creates missing test results before saving and refreshes
 * mismatched ones after saving. Register must run first, because every handler reaches the
 * instance through the weak reference it stores. The button handler and both save paths share
 * VysledekZkouskyInst.CreateUpdateVysledekZkousky, which is fed from the source card's attributes
 * and the row's condition and sample links.
 */
namespace Noris.Cyvelin.Torrador;

using Noris.Cyvelin.Srv.Extensions;
using Noris.Cyvelin.Zkouska;
using Noris.LCS.Warehouse;
using Noris.Srv;
using System;
using System.Data;

public class OrderIssuedCE : INrsClassExtender
{
    #region Class declarations

    /// <summary>
    /// Holds the configuration UDA whose value selects the mode; it is read together with the
    /// configuration UDA prefix.
    /// </summary>
    public class Config
    {
        public class UDA
        {
            public const string Urceni = "urceni";
        }
    }

    /// <summary>
    /// Entry column names. The UDA names are combined with Inst.GetUdaEntriesPrefix() before use,
    /// while FormOnly names are compared unprefixed against e.ActualItem.
    /// </summary>
    public class Attributes
    {
        public class Entries
        {
            public class UDA
            {
                public const string CisloPozice = "cislo_pozice";
                public const string CetnostMereni = "cetnost_mereni";
                public const string VRozsahuAkreditace = "akreditovana_zkouska";
            }

            public class FormOnly
            {
                public const string ButtonPozadovaneHodnoty = "button_pozadovane_hodnoty";
            }
        }
    }

    /// <summary>
    /// Relation names that are prefixed in the handlers, but are used bare as column names inside
    /// the SQL in UpdateVysledekZkousky.
    /// </summary>
    public class StaticRelations
    {
        public class Entries
        {
            public class UDA
            {
                public const string VysledekZkousky = "vysledek_zkousky";
                public const string PodminkaMereni = "podminky_mereni";
                public const string Vzorek = "vzorek";
                public const string DefinovanaZkouska = "definovana_zkouska";
            }
        }
    }

    public class DynamicRelations
    {
        public class Master
        {
            public class UDA
            {
                public const int ObjednavkaMereniPro = 25093;
            }
        }
    }


    #endregion

    #region Events
    /// <summary>
    /// Subscribes nothing when sender is not an NrsInstance. Otherwise it keeps the instance only
    /// through a weak reference, so the extender does not hold it alive.
    /// </summary>
    public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
    {
        if (sender is NrsInstance inst)
        {
            _InstWeakReference = new WeakReference<NrsInstance>(inst);

            Inst.DeleteEntryAfterEvent += DeleteEntryAfterEvent;
            Inst.RegisterItemChangeEvent += RegisterItemChangeEvent;
            Inst.Form.DataChangedEvent += FormDataChangedEvent;
            Inst.ResetAfterEvent += ResetAfterEvent;
            Inst.ResetEntryAfterEvent += ResetEntryAfterEvent;
            Inst.RetrieveAfterEvent += RetrieveAfterEvent;
            Inst.DuplicateAfterEvent += DuplicateAfterEvent;
            Inst.ItemButtonClickedEvent += ItemButtonClickedEvent;
            Inst.ItemChangedAfterEvent += ItemChangedAfterEvent;
            Inst.RelationDataEvent += RelationDataEvent;
            Inst.RelationFillEvent += RelationFillEvent;
            Inst.RelationChangedBeforeEvent += RelationChangedBeforeEvent;
            Inst.RelationChangedAfterEvent += RelationChangedAfterEvent;
            Inst.UpdateBeforeEvent += UpdateBeforeEvent;
            Inst.UpdateAfterEvent += UpdateAfterEvent;
        }
    }

    /// <summary>
    /// Registers the prefixed measurement-frequency column on entries for change tracking;
    /// ItemChangedAfterEvent reacts to that same column.
    /// </summary>
    private void RegisterItemChangeEvent(object? sender, RegisterItemChangeEventArgs e)
    {
        if (e.ActualDs == Inst.Entries)
        {
            e.AddItemNames(new[] { Inst.GetUdaEntriesPrefix() + Attributes.Entries.UDA.CetnostMereni });
        }
    }

    private void ResetAfterEvent(object? sender, ResetEventArgs e)
    {
    }

    /// <summary>
    /// Only rows being added are touched. Under "M" the result link is zeroed, so UpdateBeforeEvent
    /// creates a fresh result on save. Under "N" the quantity, position number, uz_id1 and sample
    /// link are cleared. Other modes do nothing.
    /// </summary>
    private void ResetEntryAfterEvent(object? sender, ResetEntryEventArgs e)
    {
        switch (GetConfigUrceni)
        {
            case "M":
                if (e.Type == ResetEntryType.Add)
                {
                    Inst.DataContainer.SetRelation(Inst.Entries, e.ActualRow, Inst.GetUdaEntriesPrefix() + StaticRelations.Entries.UDA.VysledekZkousky, 0);
                }
                break;
            case "N":
                if (e.Type == ResetEntryType.Add)
                {
                    Inst.DataContainer.SetItem(Inst.Entries, e.ActualRow, "pocet_jednotka", decimal.Zero);
                    Inst.DataContainer.SetItem(Inst.Entries, e.ActualRow, Inst.GetUdaEntriesPrefix() + Attributes.Entries.UDA.CisloPozice, null);
                    Inst.DataContainer.SetRelation(Inst.Entries, e.ActualRow, "uz_id1", 0);
                    Inst.DataContainer.SetRelation(Inst.Entries, e.ActualRow, Inst.GetUdaEntriesPrefix() + StaticRelations.Entries.UDA.Vzorek, 0);
                }
                break;
            default:
                return;
        }
    }

    private void RetrieveAfterEvent(object? sender, RetrieveEventArgs e)
    {
    }

    private void DuplicateAfterEvent(object? sender, DuplicateEventArgs e)
    {
        // Acts only on a normal duplication; the check casts Inst to WhdInst.
        if (!IsNormalDuplicationType) return;

        switch (GetConfigUrceni)
        {
            case "N":
                // Rows with a position number are removed from the copy first, so the loop below
                // visits only the remaining rows.
                Inst.Entries.DeleteFiltered(Inst.GetUdaEntriesPrefix() + Attributes.Entries.UDA.CisloPozice + " IS NOT NULL");
                // Set Definovana zkouska from base zkouska
                for (int i = 0; i < Inst.Entries.RowCount(); i++)
                {
                    var orgDefZkouska = Inst.Entries.GetRelation(i, Inst.GetUdaEntriesPrefix() + StaticRelations.Entries.UDA.DefinovanaZkouska);
                    // A linked defined test is replaced by a duplicate, so the copy does not share
                    // the original's record; rows with 0 are left alone.
                    if (orgDefZkouska > 0)
                    {
                        Inst.DataContainer.SetRelation(Inst.Entries, i, Inst.GetUdaEntriesPrefix() + StaticRelations.Entries.UDA.DefinovanaZkouska, DefinovanaZkouskaInst.DuplicateDefinovanaZkouska(orgDefZkouska));
                    }

                }
                break;
            case "M":
                // Zeroing every result link makes UpdateBeforeEvent create new results for the
                // copy at save time, instead of reusing those of the source record.
                for (int i = 0; i < Inst.Entries.RowCount(); i++)
                {
                    // need to create new result
                    Inst.DataContainer.SetRelation(Inst.Entries, i, Inst.GetUdaEntriesPrefix() + StaticRelations.Entries.UDA.VysledekZkousky, 0);
                }
                break;
            default:
                break;
        }
    }

    private void DeleteEntryAfterEvent(object? sender, DeleteEntryEventArgs e)
    {
    }

    private void FormDataChangedEvent(object? sender, FormDataChangedEventArgs e)
    {
        // Both links are protected from direct editing on every form data change, because this
        // class fills them itself.
        Inst.Entries.Form.ColumnStaticRelationProtect(Inst.GetUdaEntriesPrefix() + StaticRelations.Entries.UDA.DefinovanaZkouska, true);
        Inst.Entries.Form.ColumnStaticRelationProtect(Inst.GetUdaEntriesPrefix() + StaticRelations.Entries.UDA.VysledekZkousky, true);
    }

    private void ItemButtonClickedEvent(object? sender, ItemButtonClickedEventArgs e)
    {
        if (e.ActualDs == Inst.Master)
            return;

        if (e.ActualDs == Inst.Entries)
        {
            switch (e.ActualItem)
            {
                case Attributes.Entries.FormOnly.ButtonPozadovaneHodnoty:
                    // zdroj is the entry's source card; its class 343 UDA attributes supply the
                    // test, norm and measurement method used below.
                    var zdroj = e.ActualDs.GetRelation(e.ActualRow, "zdroj");

                    if (zdroj <= 0)
                    {
                        Message.Error("'Zdroj' musí být zadán!");
                    }

                    System.Data.DataRow rData = SqlSelect.GetAttributes(343, zdroj, string.Join(",", "zkouska",
                                                                                                    "norma",
                                                                                                    "provedeni_mereni"), Noris.Repo.Classes.AttributeTypes.Uda);
                    int zkkID = Datastore.GetRelation(rData, "zkouska");
                    if (!(zkkID > 0))
                    {
                        Message.Error("Nejedná se o kmenovou kartu zkoušky.");
                    }

                    int normaID = Datastore.GetRelation(rData, "norma");
                    int provMerID = Datastore.GetRelation(rData, "provedeni_mereni");
                    var vysledek_zkousky = e.ActualDs.GetRelation(e.ActualRow, Inst.GetUdaEntriesPrefix() + StaticRelations.Entries.UDA.VysledekZkousky);

                    bool noveVysledky = vysledek_zkousky <= 0;

                    if (Inst.HasChanges)
                    {
                        // Choice 0 is taken as yes: the record is saved and the result link
                        // re-read, since saving may have filled it. Any other choice calls
                        // Message.StopProcess.
                        int choice = ModalWindows.YesNo(0, "Před pokračováním je nutné uložit záznam. Chcete záznam uložit?");

                        if (choice == 0)
                        {
                            // Ukladam zaznamu
                            Inst.Update();
                            vysledek_zkousky = e.ActualDs.GetRelation(e.ActualRow, Inst.GetUdaEntriesPrefix() + StaticRelations.Entries.UDA.VysledekZkousky);
                        }
                        else
                        {
                            Message.StopProcess();
                        }
                    }

                    int podminkaMereniId = e.ActualDs.GetRelation(e.ActualRow, Inst.GetUdaEntriesPrefix() + StaticRelations.Entries.UDA.PodminkaMereni);
                    int vzorekID = e.ActualDs.GetRelation(e.ActualRow, Inst.GetUdaEntriesPrefix() + StaticRelations.Entries.UDA.Vzorek);
                    // Passes the current link (0 when none) and takes the returned id as the row's
                    // result from here on.
                    vysledek_zkousky = VysledekZkouskyInst.CreateUpdateVysledekZkousky(vysledek_zkousky, zkkID, normaID, provMerID, vzorekID, podminkaMereniId);

                    if (noveVysledky)
                    {
                        // Only a newly obtained result is written back and saved; an existing link
                        // is left as it is.
                        Inst.DataContainer.SetRelation(e.ActualDs, e.ActualRow, Inst.GetUdaEntriesPrefix() + StaticRelations.Entries.UDA.VysledekZkousky, vysledek_zkousky);
                        Inst.Update();
                    }
                    // Opens the measured-property browse for the result, whether it was just
                    // created or already existed.
                    VysledekZkouskyInst.OpenBrowseMerenaVlastnost(vysledek_zkousky);
                    break;
                default:
                    break;
            }
        }
    }

    private void ItemChangedAfterEvent(object? sender, ItemChangedEventArgs e)
    {  // column value has changed
        if (e.ActualDs == Inst.Master)
            return;

        if (e.ActualDs == Inst.Entries)
        {
            // Only the prefixed frequency UDA column triggers work; it rebuilds the defined test
            // without forcing recreation.
            if (Inst.IsEntriesUdaColumn(e.ActualItem))
            {
                var colName = Inst.GetEntriesUdaColumnName(e.ActualItem);
                switch (colName)
                {
                    case Attributes.Entries.UDA.CetnostMereni:
                        CreateDefinovanaZkouska(e.ActualDs, e.ActualRow, false);
                        break;
                    default:
                        return;
                }
            }
        }
    }

    private void RelationDataEvent(object? sender, RelationDataEventArgs e)
    {
        if (e.ActualDs == Inst.Entries)
        {
            switch (e.RelationColumnName)
            {
                case "zdroj":
                    break;
                default:
                    break;
            }
        }
    }

    private void RelationFillEvent(object? sender, RelationFillEventArgs e)
    {
        if (e.ActualDs == Inst.Master)
            return;

        if (e.ActualDs == Inst.Entries)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case "zdroj":
                    break;
            }
        }
    }

    private void RelationChangedBeforeEvent(object? sender, RelationChangedEventArgs e)
    {
        if (e.ActualDs == Inst.Master)
            return;

        if (e.ActualDs == Inst.Entries)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case "zdroj":
                    break;
                default:
                    break;
            }
        }
    }
    private void RelationChangedAfterEvent(object? sender, RelationChangedEventArgs e)
    {
        if (e.ActualDs == Inst.Master)
            return;

        if (e.ActualDs == Inst.Entries)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case "zdroj":
                    // The accreditation flag is refreshed first. The defined test is then
                    // recreated even if one exists, because it is built from the new source's
                    // druh_plastu attribute.
                    HandleZdrojChanged(e);
                    CreateDefinovanaZkouska(e.ActualDs, e.ActualRow, true);
                    break;
            }
        }

    }

    private void UpdateBeforeEvent(object? sender, UpdateEventArgs e)
    {
        switch (GetConfigUrceni)
        {
            case "M":
                // Gives every qualifying row a result before the save, so the stored links point
                // at existing records.
                CreateChybejiciVysledkyZkousek();
                break;
        }
    }

    private void UpdateAfterEvent(object? sender, UpdateEventArgs e)
    {
        // After saving, results whose attributes no longer match their entry row are brought back
        // in line.
        if (GetConfigUrceni == "M")
            UpdateVysledekZkousky();
    }
    #endregion

    #region Properties

    /// <summary>
    /// Set only by Register.
    /// </summary>
    private WeakReference<Noris.Srv.NrsInstance> _InstWeakReference;

    private bool IsNormalDuplicationType => (Inst as WhdInst).LastDuplicateType == WhdInst.DuplicateWHType.Normal;
    /// <summary>
    /// Read from configuration on every access and never cached, so each handler sees the current
    /// value.
    /// </summary>
    protected string GetConfigUrceni => Inst.Configuration.GetItem<string>(Inst.GetUdaConfigurationPrefix() + Config.UDA.Urceni);

    /// <summary>
    /// Yields null once the instance has been collected.
    /// </summary>
    private Noris.Srv.NrsInstance? Inst => _InstWeakReference.TryGetTarget(out var inst) ? inst : null;

    #endregion

    #region HandleEvents

    private void HandleZdrojChanged(RelationChangedEventArgs e)
    {
        var akreditaceVRozsahu = "N";
        // The flag is looked up on the new source card only in insert mode, with "N" passed as the
        // fallback; otherwise the column is set to "N".
        if (e.InsertMode)
        {
            akreditaceVRozsahu = SqlSelect.GetAttribute<string>(343, e.NewValue, "akreditovana_zkouska", Noris.Repo.Classes.AttributeTypes.Uda, "N");
        }

        Inst.DataContainer.SetItem(e.ActualDs, e.ActualRow, Inst.GetUdaEntriesPrefix() + Attributes.Entries.UDA.VRozsahuAkreditace, akreditaceVRozsahu);
    }

    /// <summary>
    /// Create mising vysledek zkousky records
    /// </summary>
    private void CreateChybejiciVysledkyZkousek()
    {
        for (var i = 0; i < Inst.Entries.RowCount(); i++)
        {
            // Rows that already link a result are skipped.
            var vysledek_zkousky = Inst.Entries.GetRelation(i, Inst.GetUdaEntriesPrefix() + StaticRelations.Entries.UDA.VysledekZkousky);

            if (vysledek_zkousky > 0)
            {
                continue;
            }

            var zdroj = Inst.Entries.GetRelation(i, "zdroj");

            System.Data.DataRow rData = SqlSelect.GetAttributes(343, zdroj, string.Join(",", "zkouska",
                                                                                            "norma",
                                                                                            "provedeni_mereni"), Noris.Repo.Classes.AttributeTypes.Uda);
            int zkkID = Datastore.GetRelation(rData, "zkouska");
            // Rows whose source card has no test are skipped as well, so they stay without a
            // result.
            if (!(zkkID > 0))
            {
                continue;
            }

            int normaID = Datastore.GetRelation(rData, "norma");
            int provMerID = Datastore.GetRelation(rData, "provedeni_mereni");

            int podminkaMereniId = Inst.Entries.GetRelation(i, Inst.GetUdaEntriesPrefix() + StaticRelations.Entries.UDA.PodminkaMereni);
            int vzorekID = Inst.Entries.GetRelation(i, Inst.GetUdaEntriesPrefix() + StaticRelations.Entries.UDA.Vzorek);
            vysledek_zkousky = VysledekZkouskyInst.CreateUpdateVysledekZkousky(vysledek_zkousky, zkkID, normaID, provMerID, vzorekID, podminkaMereniId);

            // The returned id becomes the row's link, which is saved by the update that triggered
            // this.
            Inst.DataContainer.SetRelation(Inst.Entries, i, Inst.GetUdaEntriesPrefix() + StaticRelations.Entries.UDA.VysledekZkousky, vysledek_zkousky);
        }
    }

    protected void UpdateVysledekZkousky()
    {
        // Limits the query to this record's entries whose stav is "0"; both values go in as
        // parameters.
        var p1 = Inst.RecordNumber.ToDbParameter("DodavatelskaObjednavka");
        var p2 = "0".ToDbParameter("Zavedeno");

        // EXISTS over EXCEPT compares the row's five-value tuple with the result's tuple using set
        // semantics, which treat NULLs as equal. Example: a null norm on both sides is not
        // selected, while a change from null to a value is.
        var sql = $@"
                SELECT
	                udaskp.{StaticRelations.Entries.UDA.VysledekZkousky},
	                udakks.zkouska,
	                udakks.norma,
	                udakks.provedeni_mereni,
                    udaskp.{StaticRelations.Entries.UDA.Vzorek},
                    udaskp.{StaticRelations.Entries.UDA.PodminkaMereni}
                FROM lcs.sk_polozka skp
                    JOIN {Inst.ClassInfo.EntriesTableUDA} udaskp ON udaskp.cislo_subjektu = skp.cislo_subjektu
                        AND udaskp.cislo_objektu = skp.cislo_objektu
	                JOIN {Noris.Repo.Classes.GetInfo(VysledekZkouskyInst.CisloTridy).MasterTable} vz ON vz.cislo_nonsubjektu = udaskp.{StaticRelations.Entries.UDA.VysledekZkousky}
                    JOIN {Noris.Repo.Classes.GetInfo(343).MasterTableUDA} udakks ON udakks.cislo_subjektu = skp.zdroj
                WHERE skp.cislo_subjektu = {p1}
                    AND skp.stav = {p2}
	                AND EXISTS (
		                SELECT
	                        udakks.zkouska,
	                        udakks.norma,
	                        udakks.provedeni_mereni,
                            udaskp.{StaticRelations.Entries.UDA.Vzorek},
                            udaskp.{StaticRelations.Entries.UDA.PodminkaMereni}
		                EXCEPT
		                SELECT
                            vz.zkouska,
                            vz.norma,
                            vz.provedeni_mereni,
                            vz.{StaticRelations.Entries.UDA.Vzorek},
                            vz.podminka_mereni
	                )";
        var table = SqlSelect.RetrieveDatastore(sql, p1, p2);

        foreach (DataRow row in table.Rows)
        {
            // The existing result id is passed in, and the returned id is not written back, so the
            // row keeps its current link.
            VysledekZkouskyInst.CreateUpdateVysledekZkousky(Datastore.GetRelation(row, StaticRelations.Entries.UDA.VysledekZkousky),
                                                            Datastore.GetRelation(row, "zkouska"),
                                                            Datastore.GetRelation(row, "norma"),
                                                            Datastore.GetRelation(row, "provedeni_mereni"),
                                                            Datastore.GetRelation(row, StaticRelations.Entries.UDA.Vzorek),
                                                            Datastore.GetRelation(row, StaticRelations.Entries.UDA.PodminkaMereni));
        }
    }

    /// <summary>
    /// Works only in mode "N" and only on a form. With no source or frequency "N", an existing link
    /// is cleared. Otherwise a defined test is created when none is linked or recreate is true.
    /// Example: source 12, frequency "Y", link 0 gives a new test; the same row switched to "N"
    /// gets link 0.
    /// </summary>
    protected void CreateDefinovanaZkouska(Datastore actualDs, int actualRow, bool recreate = false)
    {
        if (GetConfigUrceni != "N") return;

        if (!Inst.IsForm)
        {
            return;
        }

        int zdroj = actualDs.GetRelation(actualRow, "zdroj");
        // An empty value falls back to "N", which counts as no measurement.
        string cetnostMereni = actualDs.GetItem<string>(actualRow, Inst.GetUdaEntriesPrefix() + Attributes.Entries.UDA.CetnostMereni, "N");
        int defZkk = actualDs.GetRelation(actualRow, Inst.GetUdaEntriesPrefix() + StaticRelations.Entries.UDA.DefinovanaZkouska);

        if (zdroj <= 0 ||  cetnostMereni == "N")
        {
            if (defZkk > 0)
            {
                Inst.DataContainer.SetRelation(actualDs, actualRow, Inst.GetUdaEntriesPrefix() + StaticRelations.Entries.UDA.DefinovanaZkouska, 0);
            }
        }
        else if (defZkk <= 0 || recreate)
        {
            var druhPlastu = SqlSelect.GetAttribute<int>(343, zdroj, "druh_plastu", Noris.Repo.Classes.AttributeTypes.Uda);
            var dzkk = DefinovanaZkouskaInst.CreateDefinovanaZkouskaNakup(druhPlastu);

            Inst.DataContainer.SetRelation(actualDs, actualRow, Inst.GetUdaEntriesPrefix() + StaticRelations.Entries.UDA.DefinovanaZkouska, dzkk);

        }

    }

    #endregion
}

/*
 * Runs just before a WMS line (lcs.wms_polozka_22) is saved, working on row 0 of Master and on the
 * choices in KontextInfo. It first raises MyUpdateBeforeEvent and numbers new lines. A switch on
 * KontextInfo.StdFunkce then checks quantities and filled dimensions and sets the rozpad
 * relations. Unless the caller turns it off through ea.UserData, the line is then paired to an
 * item of the source document (WmsPodklad) by an SQL query built from the line's dimensions. That
 * pairing can lower pocet and hand the remainder back to the caller as "k_ulozeni" in the same
 * UserData. Last, for PrijemZbozi, it can generate batch and serial numbers and create or fill the
 * linked baleni record. Each stage reads the Master values left by the stage before it, so the
 * order of the stages matters.
 */
#region USINGS
using System;
using System.Collections.Generic;
using Noris.LCS.Base;
using Noris.LCS.Warehouse;
using Noris.Srv;
using Globals = Noris.LCS.Base.Globals;
using static Noris.LCS.Warehouse.StavSkRozpadSrv;
using Noris.Repo;

#endregion

namespace Noris.Cyvelin.WMS
{
    public partial class WmsPolozkaInst : NrsInstance
    {
        /// <summary>
        /// Gets its input from Master row 0, KontextInfo and ea.UserData, and writes back through
        /// Master, DataContainer and ea.UserData. It returns nothing. Each failed check calls
        /// Message.Error with a message code.
        /// </summary>
        private void _Puvodne_UpdateBefore(UpdateEventArgs ea)
        {
            // Handlers run before any of the defaults below, so any change they make to Master
            // feeds into the numbering, the checks and the pairing.
            MyUpdateBeforeEvent?.Invoke(this, ea);
            string SQL;
            if (base.OpenFor == OpenForType.New)
            {
                SQL = "select isnull(max(poradi_1), 0)+1 from lcs.wms_polozka_22 where wms_doklad = " + Format.ToSql(KontextInfo.WmsDoklad);
                this.Master.SetItem<int>(0, "poradi_1", SqlSelect.GetInt32(SQL));
            }
            switch (KontextInfo.StdFunkce)
            {
                case WMSFunkce.BaleniVydejky:
                    {
                        // Runs only when a baleni is linked (a value above 0). It checks that the
                        // pocet of this line equals the content of one baleni, converted into the
                        // line's unit.
                        int baleni = this.Master.GetItemInt32(0, "baleni");
                        if (baleni > 0)
                        {
                            int zdroj = this.Master.GetItemInt32(0, "zdroj");
                            int mjbaleni = SqlSelect.GetAttributeInt32(22351, baleni, "merna_jednotka", false);
                            int mjpol = SqlSelect.GetAttributeInt32(343, zdroj, "merna_jednotka", false);
                            int error_cislo = 0;
                            // The baleni pocet_jednotka is multiplied by the factor from the
                            // baleni unit to the zdroj unit. For example, 10 per baleni with a
                            // factor of 1 gives 10, so a line with pocet 12 raises GatWMS022449.
                            decimal baleniMJpol = SqlSelect.GetAttributeDecimal(22351, baleni, "pocet_jednotka") * Globals.GetPrepocetMJ(mjpol, mjbaleni, zdroj, ref error_cislo);
                            if (baleniMJpol != this.Master.GetItemDecimal(0, "pocet"))
                                Message.Error("GatWMS022449");
                        }
                        break;
                    }
                case WMSFunkce.PresunPodlePlanu:
                    {
                        // Takes the first record that relation 22694 returns for the WmsDoklad on
                        // the slave side and links it as the line's baleni. When the count is 0,
                        // baleni is left as it is.
                        if (SqlSelect.GetRecordsForRelation(22694, KontextInfo.WmsDoklad, RelationSide.Slave, out var K) > 0)
                        {
                            int baleni = K[0];
                            base.DataContainer.SetRelation(this.Master, 0, "baleni", baleni);
                        }
                        break;
                    }
            }
            // Most branches fill the serial/batch relations and then set rozpad from the line's
            // first decomposition. Move functions also set rozpad_2 from the second one.
            // StornoDokladu sets only the serial/batch relations.
            var stdFunkce = KontextInfo.StdFunkce;
            switch (stdFunkce)
            {
                case WMSFunkce.VydejZbozi:
                case WMSFunkce.Zapujcka:
                case WMSFunkce.MeziskladovyPrevod:
                case WMSFunkce.BaleniVydejky:
                case WMSFunkce.VydejRezervace:
                case WMSFunkce.IntelekBaleni:
                case WMSFunkce.AutomobileVydejZbozi:
                    _SetVyrCisSarzeRelations();
                    base.DataContainer.SetRelation(this.Master, 0, "rozpad", GetRozpadId1FromPolozka());
                    break;
                case WMSFunkce.StornoDokladu:
                    _SetVyrCisSarzeRelations();
                    break;
                case WMSFunkce.KontrolaPozice:
                case WMSFunkce.KontrolaZboziNaPozici:
                case WMSFunkce.InventuraPozice:
                    _SetVyrCisSarzeRelations();
                    base.DataContainer.SetRelation(this.Master, 0, "rozpad", GetRozpadId1FromPolozka());
                    break;
                case WMSFunkce.PresunRucni:
                case WMSFunkce.PresunSvozikem:
                    _SetVyrCisSarzeRelations();
                    base.DataContainer.SetRelation(this.Master, 0, "rozpad", GetRozpadId1FromPolozka());
                    base.DataContainer.SetRelation(this.Master, 0, "rozpad_2", GetRozpadId2FromPolozka());
                    break;
                case WMSFunkce.PresunPodlePlanu:
                case WMSFunkce.VytvoreniPlanu:
                    // The typ column picks the rule set: "P" gets the strict checks and the lock
                    // below, and any other value gets the looser checks of the default branch.
                    string plan = this.Master.GetItemString(0, "typ");
                    decimal nalezeno = this.Master.GetItemDecimal(0, "pocet", decimal.Zero);
                    decimal pocetPlan = this.Master.GetItemDecimal(0, "pocet_plan", decimal.Zero);
                    this.Master.GetItemDecimal(0, "pocet_navic", decimal.Zero);
                    decimal pocetReal = this.Master.GetItemDecimal(0, "pocet_real", decimal.Zero);
                    decimal pocetNenalezeno = this.Master.GetItemDecimal(0, "pocet_nenalezeno", decimal.Zero);
                    switch (plan)
                    {
                        case "P":
                            // Found plus not-found may not exceed the planned amount. For example,
                            // pocet 8 plus pocet_nenalezeno 3 against pocet_plan 10 gives 11 > 10
                            // and raises GatWMS022200.
                            if (nalezeno + pocetNenalezeno > pocetPlan)
                            {
                                Message.Error("GatWMS022200");
                            }
                            if (pocetReal > nalezeno)
                            {
                                Message.Error("GatWMS022201");
                            }
                            // Checks that the first decomposition has every dimension the
                            // VlastnostiRozpadu of the zdroj and warehouse mark as required. The
                            // missing one comes back in errorParam for the message.
                            VlastnostiRozpadu vlastnostiRozpaduProRozpad = WmsGlobals.VlastnostiRozpadu(this.KontextInfo.Zdroj, SkladPolozka);
                            StavSkRozpadSrv.Rozpad rozpadProRozpad = this.GetRozpad1FromPolozka();
                            string errorParam = null;
                            if (!rozpadProRozpad.VyplnenyPovinneDimenze(vlastnostiRozpaduProRozpad, ref errorParam))
                            {
                                Message.Error("GatWMS022212", errorParam);
                            }
                            // rozpad_zamek is set to "A" only after the P-line checks above have
                            // run.
                            base.DataContainer.SetItem(this.Master, 0, "rozpad_zamek", "A");
                            break;
                        default:
                            // On an attribute change, swapping zdroj on a plan line raises
                            // GatWMS022267.
                            if (OpenFor == OpenForType.AttributesChanged)
                            {
                                if (Master.IsModified(0, "zdroj"))
                                {
                                    Message.Error("GatWMS022267");
                                }
                            }
                            // Same sum rule as the P branch, but the message is passed both the
                            // sum and the planned amount.
                            if (nalezeno + pocetNenalezeno > pocetPlan)
                            {
                                Message.Error("GatWMS023009", (nalezeno + pocetNenalezeno).ToString(), pocetPlan.ToString());
                            }
                            break;
                    }
                    // Both plan functions require umisteni_2. A missing value read as 0 raises
                    // GatWMS022191.
                    int umisteni = this.Master.GetItemInt32(0, "umisteni_2", 0);
                    if (umisteni == 0)
                    {
                        Message.Error("GatWMS022191");
                    }
                    _SetVyrCisSarzeRelations();
                    base.DataContainer.SetRelation(this.Master, 0, "rozpad", GetRozpadId1FromPolozka());
                    base.DataContainer.SetRelation(this.Master, 0, "rozpad_2", GetRozpadId2FromPolozka());
                    break;
                case WMSFunkce.MtTvorbaPrijemky:
                case WMSFunkce.MtKontrolaPrijemky:
                    // Receipt lines get their serial/batch relations only when they are created,
                    // not on later saves.
                    if (this.OpenFor == OpenForType.New)
                    {
                        _SetVyrCisSarzeRelationsMTPrijem();
                    }
                    break;
                case WMSFunkce.MtBaleniVydej:
                    if (Master.GetItemString(0, "typ", "") == "P")
                    {
                        VlastnostiRozpadu vlastnostiRozpaduProRozpad = WmsGlobals.VlastnostiRozpadu(this.KontextInfo.Zdroj, SkladPolozka);
                        StavSkRozpadSrv.Rozpad rozpadProRozpad = this.GetRozpad1FromPolozka();
                        string errorParam = null;
                        // Unlike the plan branch, this checks the tracked dimensions
                        // (VyplnenySledovaneDimenze), not the required ones.
                        if (!rozpadProRozpad.VyplnenySledovaneDimenze(vlastnostiRozpaduProRozpad, ref errorParam))
                        {
                            Message.Error("GatWMS022288", errorParam);
                        }
                        base.DataContainer.SetItem(this.Master, 0, "rozpad_zamek", "A");
                    }
                    else if (Master.GetItemString(0, "typ", "") == "O")
                    {
                        // For typ "O", the serial/batch relations are refreshed only on an
                        // attribute change.
                        if (this.OpenFor == OpenForType.AttributesChanged)
                        {
                            _SetVyrCisSarzeRelationsMTBaleni();
                        }
                        // Any quantity above plan is moved into pocet_navic. For example, pocet 12
                        // with pocet_plan 10 sets pocet_navic to 2 and pocet back to 10. A pocet
                        // at or below plan gives 0 or less, and nothing changes.
                        decimal pocetNavic = Master.GetItemDecimal(0, "pocet") - this.Master.GetItemDecimal(0, "pocet_plan");
                        if (pocetNavic > 0)
                        {
                            base.DataContainer.SetItem(this.Master, 0, "pocet_navic", pocetNavic);
                            base.DataContainer.SetItem(this.Master, 0, "pocet", this.Master.GetItemDecimal(0, "pocet") - pocetNavic);
                        }
                    }
                    // rozpad is set for every typ, including values other than "P" and "O".
                    base.DataContainer.SetRelation(this.Master, 0, "rozpad", GetRozpadId1FromPolozka());
                    break;
            }

            //ParovaniNaPodklad
            if (ea.UserData.GetBoolean("ParovaniNaPodklad", true))
            {
                // Pairing runs unless ea.UserData sets ParovaniNaPodklad to false; true is passed
                // as the fallback. The case list names ten functions, and the unpaired-line switch
                // below handles each of them.
                switch (this.KontextInfo.StdFunkce)
                {
                    //zboží
                    case WMSFunkce.PrijemZbozi:
                    case WMSFunkce.VydejZbozi:
                    case WMSFunkce.StornoDokladu:
                    case WMSFunkce.GenerovaniVracenky:
                    case WMSFunkce.Zapujcka:
                    case WMSFunkce.MeziskladovyPrevod:
                    case WMSFunkce.BaleniVydejky:
                    case WMSFunkce.VraceniZapujcky:
                    case WMSFunkce.VydejRezervace:
                    case WMSFunkce.IntelekBaleni:
                        // Pairs only when a source document is set (WmsPodklad > 0) and the line's
                        // stav, in upper case, is "Z". Any other line keeps its podklad_polozka
                        // and pocet.
                        if (this.KontextInfo.WmsPodklad > 0 && this.Master.GetItemString(0, "stav", string.Empty).ToUpper() == "Z")
                        {
                            string SLnum = this.Master.GetItemString(0, "vyrobni_sarze");
                            string VCnum = this.Master.GetItemString(0, "vyrobni_cislo");
                            decimal skladPocet = this.Master.GetItemDecimal(0, "pocet");
                            VlastnostiRozpadu vlastnostiRozpaduProPodklad = WmsGlobals.VlastnostiRozpadu(this.KontextInfo.Zdroj, SkladPolozka);
                            StavSkRozpadSrv.Rozpad rozpadProPodklad = this.GetRozpad1FromPolozka();
                            List<StavSkRozpadSrv.Dimenze> dimenzeProSql = new List<StavSkRozpadSrv.Dimenze>
                            {
                                Dimenze.Vc,
                                Dimenze.Ss
                            };
                            // The class of the source document picks its item table. The dimension
                            // column names used in join and where are looked up for that table.
                            var entClass = Noris.Srv.SqlSelect.GetClassNumber(this.KontextInfo.WmsPodklad);
                            string entTable = Repo.Classes.GetEntriesTable(entClass); //lcs.vydanka / lcs.prijemka
                            // The vc join uses the svc list entry's vyrobni_cislo when a list row
                            // exists, and otherwise the item's serial column itself. sarze is
                            // joined straight from the batch column.
                            string join = $@" left outer join lcs.seznam_vyrobnich_cisel_polozka svc on svc.cislo_subjektu = p.{StavSkRozpadSrv.GetColumnName(entTable, Dimenze.Vc)} " +
                                $"left outer join lcs.vyrobni_cislo vc on vc.cislo_subjektu = isnull(svc.vyrobni_cislo ,p.{StavSkRozpadSrv.GetColumnName(entTable, Dimenze.Vc)}) " +
                                $"left outer join lcs.vyrobni_cislo sarze on sarze.cislo_subjektu = p.{StavSkRozpadSrv.GetColumnName(entTable, Dimenze.Ss)}";

                            int prikaz = 0;
                            // A vyrobni_prikaz is read only for PrijemZbozi, so for every other
                            // function prikaz stays 0 and the osvp join and condition are not
                            // added.
                            if (this.KontextInfo.StdFunkce == WMSFunkce.PrijemZbozi) {
                                prikaz = this.Master.GetItemInt32(0, "vyrobni_prikaz", 0);
                            }

                            if (prikaz > 0)
                                join = join + $@" left outer join lcs.objektsubjekt osvp on osvp.cislo_vztahu = 9280 and osvp.cislo_dokladu = p.cislo_subjektu and osvp.cislo_objektu = p.cislo_objektu";


                            // Each condition has the form coalesce(col, val, d) = coalesce(val,
                            // col, d), so a null on either side matches anything. For example,
                            // VCnum null makes both sides vc.reference_subjektu; both null gives d
                            // = d; only two non-null values are compared directly.
                            string where = $" and coalesce(vc.reference_subjektu, {Format.ToSql(VCnum)}, '') = coalesce({Format.ToSql(VCnum)}, vc.reference_subjektu, '') " +
                                $"and coalesce(sarze.reference_subjektu, {Format.ToSql(SLnum)}, '') = coalesce({Format.ToSql(SLnum)}, sarze.reference_subjektu, '') " +
                                $"and coalesce(p.{StavSkRozpadSrv.GetColumnName(entTable, Dimenze.PS)}, {Format.ToSql(rozpadProPodklad.VariantaZbozi)}, 0) = coalesce({Format.ToSql(rozpadProPodklad.VariantaZbozi)},p.{StavSkRozpadSrv.GetColumnName(entTable, Dimenze.PS)},  0) " +
                                $"and coalesce(p.{StavSkRozpadSrv.GetColumnName(entTable, Dimenze.JK)}, {Format.ToSql(rozpadProPodklad.Jakost)}, 0) = coalesce({Format.ToSql(rozpadProPodklad.Jakost)},p.{StavSkRozpadSrv.GetColumnName(entTable, Dimenze.JK)},  0) " +
                                $"and coalesce(p.{StavSkRozpadSrv.GetColumnName(entTable, Dimenze.PB)}, {Format.ToSql(rozpadProPodklad.ObchodniPripad)}, 0) = coalesce({Format.ToSql(rozpadProPodklad.ObchodniPripad)},p.{StavSkRozpadSrv.GetColumnName(entTable, Dimenze.PB)},  0) " +
                                $"and coalesce(p.{StavSkRozpadSrv.GetColumnName(entTable, Dimenze.MJS)}, {Format.ToSql(rozpadProPodklad.MjSpecial)}, 0) = coalesce({Format.ToSql(rozpadProPodklad.MjSpecial)},p.{StavSkRozpadSrv.GetColumnName(entTable, Dimenze.MJS)},  0) " +
                                $"and coalesce(p.{StavSkRozpadSrv.GetColumnName(entTable, Dimenze.EX)}, {Format.ToSql(rozpadProPodklad.Exspirace)}, '1950.01.01') = coalesce({Format.ToSql(rozpadProPodklad.Exspirace)},p.{StavSkRozpadSrv.GetColumnName(entTable, Dimenze.EX)},  '1950.01.01') " +
                                $"and coalesce(p.{StavSkRozpadSrv.GetColumnName(entTable, Dimenze.CP)}, {Format.ToSql(rozpadProPodklad.RefCisloOP)}, 0) = coalesce({Format.ToSql(rozpadProPodklad.RefCisloOP)},p.{StavSkRozpadSrv.GetColumnName(entTable, Dimenze.CP)},  0) " +
                                $"and coalesce(p.{StavSkRozpadSrv.GetColumnName(entTable, Dimenze.RozpadCenaJedn)}, {Format.ToSql(rozpadProPodklad.RozpadCenaJedn)}, 1) = coalesce({Format.ToSql(rozpadProPodklad.RozpadCenaJedn)},p.{StavSkRozpadSrv.GetColumnName(entTable, Dimenze.RozpadCenaJedn)},  1)";

                            // A parameter value of "A" drops the matching filter. With the default
                            // "N", UzId1 and UzId2 must match under the same null-as-wildcard
                            // rule.
                            if (GetParametr("ignorovat_uzid1", "N") != "A")
                                where += $" and coalesce(p.{StavSkRozpadSrv.GetColumnName(entTable, Dimenze.UZID1)}, {Format.ToSql(rozpadProPodklad.UzId1)}, 0) = coalesce({Format.ToSql(rozpadProPodklad.UzId1)},p.{StavSkRozpadSrv.GetColumnName(entTable, Dimenze.UZID1)},  0)";
                            if (GetParametr("ignorovat_uzid2", "N") != "A")
                                where += $" and coalesce(p.{StavSkRozpadSrv.GetColumnName(entTable, Dimenze.UZID2)}, {Format.ToSql(rozpadProPodklad.UzId2)}, '') = coalesce({Format.ToSql(rozpadProPodklad.UzId2)},p.{StavSkRozpadSrv.GetColumnName(entTable, Dimenze.UZID2)},  '')";
                            // The special-unit conversion factor is compared only when both the
                            // special unit and its conversion are tracked ("A") for this zdroj.
                            if (vlastnostiRozpaduProPodklad.SledMjSpecial == "A" && vlastnostiRozpaduProPodklad.SledPrepocetSpecial == "A")
                                where += $" and coalesce(p.{StavSkRozpadSrv.GetColumnName(entTable, Dimenze.PMJS)}, {Format.ToSql(rozpadProPodklad.PrepocetSpecial)}, 0) = coalesce({Format.ToSql(rozpadProPodklad.PrepocetSpecial)},p.{StavSkRozpadSrv.GetColumnName(entTable, Dimenze.PMJS)},  0)";

                            //aby se to nepodminovalo tak ze se sleduje umisteni, aby to fungovalo i v pripade ze se umisteni nesleduje
                            if (GetParametr("kontrola_pozice", "N") == "A")
                                where += $" and coalesce(p.{StavSkRozpadSrv.GetColumnName(entTable, Dimenze.UID)}, {Format.ToSql(rozpadProPodklad.Umisteni)}, 0) = coalesce({Format.ToSql(rozpadProPodklad.Umisteni)},p.{StavSkRozpadSrv.GetColumnName(entTable, Dimenze.UID)},  0)";

                            if (GetParametr("prenaset_katalogove_cislo", "N") == "K")
                            {
                                // katalogove_cislo is read as a nullable int, so an empty value
                                // stays a wildcard in the condition below.
                                int? KatCis = this.Master.GetItem<int?>(0, "katalogove_cislo");
                                where += $" and coalesce(p.katalogove_cislo, {Format.ToSql(KatCis)},  0) = coalesce({Format.ToSql(KatCis)}, p.katalogove_cislo,  0)";
                            }

                            if (prikaz > 0) {
                                where += " and coalesce(osvp.cislo_subjektu," + Format.ToSql(prikaz) + ", 0) = coalesce(" + Format.ToSql(prikaz) + ", osvp.cislo_subjektu, 0)";
                            }

                            // With the default "N", only source items in the line's own warehouse
                            // (SkladPolozka) can pair.
                            if(GetParametr("brat_vsechny_sklady", "N")=="N")
                                where += " AND p.sklad = " + Format.ToSql(this.SkladPolozka);

                            // WmsGlobals.SqLforObjekt puts the join and where into the query for
                            // this function. The named placeholders are then replaced by plain
                            // text substitution with SQL-formatted values.
                            string sql1 = WmsGlobals.SqLforObjekt(entTable, join, where, this.KontextInfo.StdFunkce, this.KontextInfo.WmsFunkce);
                            sql1 = sql1.Replace(":zdroj", Format.ToSql(this.KontextInfo.Zdroj));
                            sql1 = sql1.Replace(":podklad", Format.ToSql(this.KontextInfo.WmsPodklad));
                            sql1 = sql1.Replace(":wms_doklad", Format.ToSql(this.KontextInfo.WmsDoklad));
                            sql1 = sql1.Replace(":wms_polozka", Format.ToSql(base.RecordNumber));
                            sql1 = sql1.Replace(":pocet", Format.ToSql(skladPocet));

                            Datastore ds = SqlSelect.CreateDatastore(sql1);
                            // Only the first returned row is used for pairing. rowcount is still
                            // needed later to allow more than was found when there is exactly one
                            // candidate.
                            int rowcount = ds.Retrieve();
                            int?    objektPolozky    = null;
                            // With no candidate row, objektPocetOrig stays equal to skladPocet, so
                            // the quantity branch further down does not run.
                            decimal objektPocetOrig  = skladPocet;
                            decimal objektPocetZadat = decimal.Zero;

                            if (rowcount > 0)
                            {
                                objektPolozky = ds.GetItem<int?>(0, "objekt"); //vraci objekt_32
                                // zbyva_1 is the amount still open on the source item, and it
                                // falls back to skladPocet when null. zbyva_2 is kept as the
                                // requested amount for the quantity rules below.
                                objektPocetOrig = ds.GetItemDecimal(0, "zbyva_1", skladPocet);
                                objektPocetZadat = ds.GetItemDecimal(0, "zbyva_2");


                                //v pripade baleni musi odecist mnozstvi ktera byly jiz zabalena, odecitame TP ve stavu 1, standardni vyberovky pomoci parovani tak naraz nechodi
                                //TP ve stavu 2 se neparuji, parovani bere jen 3, 4, a 9, u tech se pozastavlena tvorba TP kvuli uzavirani expedicni zasilky musi ignorovat
                                if (KontextInfo.StdFunkce == WMSFunkce.BaleniVydejky)
                                {
                                    // Transport lines with status_dokladu '1' that are tied to the
                                    // paired item are treated as already packed and subtracted
                                    // from the open amount. For example, 10 open with 4 packed
                                    // leaves 6.
                                    decimal zabaleno = SqlSelect.GetDecimal($"SELECT sum(pocet) FROM lcs.transport_polozka tp where tp.status_dokladu='1' and tp.co_sk_polozka={Format.ToSql(objektPolozky.Value)}");
                                    objektPocetOrig -= zabaleno;
                                }
                            }
                            else
                            {
                                // When nothing matches, the built SQL is shown as an info message.
                                // objektPolozky stays null, so the checks below treat the line as
                                // unpaired.
                                Message.Info("Pair SQL: " + sql1);
                            }

                            if (objektPolozky == null || objektPolozky == 0)
                            {
                                // Returns and loans raise GatWMS022213 whenever no item is paired.
                                // The other functions raise it only when kontrola_zbozi is "K", or
                                // "O" with a TypKmenKarta other than "O" or "V". The default "N"
                                // lets the line through unpaired.
                                switch (KontextInfo.StdFunkce)
                                {
                                    case WMSFunkce.StornoDokladu:
                                    case WMSFunkce.GenerovaniVracenky:
                                    case WMSFunkce.Zapujcka:
                                    case WMSFunkce.VraceniZapujcky:
                                        Message.Error("GatWMS022213");
                                        break;

                                    case WMSFunkce.PrijemZbozi:
                                    case WMSFunkce.VydejZbozi:
                                    case WMSFunkce.MeziskladovyPrevod:
                                    case WMSFunkce.BaleniVydejky:
                                    case WMSFunkce.VydejRezervace:
                                    case WMSFunkce.IntelekBaleni:
                                        string zkontrolovat = GetParametr("kontrola_zbozi", "N");

                                        if (zkontrolovat == "K" || (zkontrolovat == "O" && KontextInfo.TypKmenKarta != "O" && KontextInfo.TypKmenKarta != "V"))
                                        {
                                            Message.Error("GatWMS022213");
                                        }
                                        break;
                                }
                            }

                            // Written in every pairing run, so a failed match with no error clears
                            // any earlier podklad_polozka to null.
                            this.Master.SetItem<int?>(0, "podklad_polozka", objektPolozky);

                            // Runs only when the line asks for more than is open on the paired
                            // item.
                            if (skladPocet > objektPocetOrig)
                            {
                                //neni zaskrtly parametr prenaset a kontrolovat mnozstvi, nebo polozka na pozici ma mnozstvi vetsi nez 0 a je jedna - dovolime vydat rezervovanou polozku
                                if (objektPocetOrig <= decimal.Zero || rowcount == 1)
                                {
                                    // Note the default here is "K", unlike kontrola_zbozi, so a
                                    // missing parameter makes an overrun an error that carries the
                                    // excess (skladPocet - objektPocetOrig).
                                    string zkontrolovat = GetParametr("kontrola_mnozstvi", "K");
                                    if (zkontrolovat == "K" || (zkontrolovat == "O" && KontextInfo.TypKmenKarta != "O" && KontextInfo.TypKmenKarta != "V"))
                                    {
                                        Message.Error("GatWMS022214", skladPocet - objektPocetOrig);
                                    }
                                    else
                                    {
                                        if (zkontrolovat.Equals("U"))
                                            Message.Warning("GatWMS022215", skladPocet - objektPocetOrig);
                                        //na skladove se zada jen pozadovane mnozstvi (pokud bude na pozici dostatek)
                                        if (objektPocetZadat > decimal.Zero && skladPocet > objektPocetZadat)
                                        {
                                            objektPocetOrig = objektPocetZadat;
                                        }
                                        else
                                        {
                                            objektPocetOrig = skladPocet;
                                        }
                                    }
                                }

                                // The part not kept on this line goes to the caller as
                                // "k_ulozeni". For example, asked 10 and kept 8 gives 2. Keeping
                                // the full amount gives 0.
                                decimal vracenoOZadane = skladPocet - objektPocetOrig;
                                base.DataContainer.SetItem(this.Master, 0, "pocet", objektPocetOrig);
                                ea.UserData.Add("k_ulozeni", vracenoOZadane);
                            }
                        }

                        break;
                }
            }

            switch (KontextInfo.StdFunkce)
            {
                case WMSFunkce.PrijemZbozi:
                    //pokud je nastaven parametr "generovat online" tak se generuje vyrobni cislo / šarze pro PO
                    if (GenerovatOnline())
                    {
                        // With online generation on, a batch and a serial number are set only for
                        // the dimensions this item tracks.
                        if (SledovatSarzi())
                            NastavSarzi();
                        if (SledovatVyrobniCislo())
                            NastavVyrobniCislo();
                    }

                    List<string> TypKmenKarty = new List<string>();
                    TypKmenKarty.Add("O");
                    TypKmenKarty.Add("V");
                    // Runs only when evidovat_baleni is "C" and TypKmenKarta is neither "O" nor
                    // "V". It either reuses the line's baleni or builds a new one.
                    if(!TypKmenKarty.Contains(this.KontextInfo.TypKmenKarta) && GetParametr("evidovat_baleni", "N") == "C")
                    {
                        // The class 22351 instance is opened in that class's first folder and
                        // disposed at the end of the block.
                        using (INrsInstance baleni = NrsInstance.GetInstance(22351, Repo.Classes.GetClassFirstFolder(22351)))
                        {
                            int baleniID = Master.GetItemInt32(0, "baleni");
                            if (baleniID == 0)
                            {
                                // With no linked baleni, a new empty record is started.
                                // Convert.ToInt32 throws if the parametry_cisla_baleni value is
                                // not an integer.
                                baleni.Reset();
                                int parCisZasilky = System.Convert.ToInt32(this.GetParametr("parametry_cisla_baleni", "0"));
                                if (parCisZasilky > 0)
                                {
                                    // The record is saved first so it has a RecordNumber for the
                                    // cowley. It is then retrieved again to load the number the
                                    // cowley generated.
                                    baleni.Update();
                                    using (INrsCowley C = NrsCowley.GetCowley(22351, "GenerovaniCislaZasilky", baleni.FolderNumber))
                                    {
                                        C.Initialize(new Int32Array(new int[] { baleni.RecordNumber }), null, new RecordId(1496, (int)parCisZasilky));
                                        C.ParamsOK = true;
                                        C.Run();
                                    }
                                    baleni.Retrieve();
                                }
                            }
                            else
                            {
                                baleni.Retrieve(baleniID);
                            }

                            // The baleni is filled from this line only while its zdroj is empty,
                            // so an existing baleni with a zdroj keeps its own values.
                            if (baleni.Master.IsNull(0, "zdroj"))
                            {
                                baleni.DataContainer.SetRelation(baleni.Master, 0, "zdroj", Master.GetItem<int?>(0, "zdroj"));
                                baleni.DataContainer.SetRelation(baleni.Master, 0, "sarze", Master.GetItem<int?>(0, "vyrobni_sarze_rel"));
                                baleni.DataContainer.SetRelation(baleni.Master, 0, "merna_jednotka", Master.GetItem<int?>(0, "merna_jednotka"));
                                baleni.DataContainer.SetItem(baleni.Master, 0, "pocet_jednotka", Master.GetItem<decimal?>(0, "pocet_jednotka"));

                            }

                            // A new baleni built without a number is saved here once it has been
                            // filled. Any baleni is saved only if it has changes.
                            if (baleni.HasChanges)
                                baleni.Update();

                            // Only a newly built baleni is linked back to the line, using the
                            // RecordNumber given by its save.
                            if (baleniID == 0)
                                base.DataContainer.SetRelation(this.Master, 0, "baleni", baleni.RecordNumber);
                        }
                    }

                    break;
            }
        }
    }
}

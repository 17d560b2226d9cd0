/*
 * Realizes several kinds of WMS documents, each in a private method that reads the WMS document,
 * drives other records and cowley operations, and then writes item states or relations back. For a
 * movement, the document's items are grouped by source and target warehouse. For each group,
 * _Generujdoklad_22111 builds a class 211 document from stock breakdowns, saves it, runs
 * "realizuj" and "vystav_navaznou_prj", and places the follow-up record. The caller then
 * recomputes the states of the touched request records. Other methods attach consignments to
 * documents, hand consignments to expedition, link transport packaging and print documents,
 * steered by WMS function parameters read through WmsFunkceInst.GetParametr. State passes between
 * steps through direct SQL updates, relations and UserData rather than through fields of this
 * class.
 */
using System;
using Noris.Srv;
using Noris.Repo;
using static Noris.Repo.Classes;
using Noris.LCS.Base;
using Noris.LCS.Warehouse;
using Noris.Cyvelin.Srv;
using Globals = Noris.LCS.Base.Globals;

namespace Noris.Cyvelin.WMS
{
    public partial class RealizaceDokladuCwl : Noris.Srv.NrsCowley
    {
        /// <summary>
        /// Realizes a movement document in three stages: grouped document creation through the
        /// visitor, then a recalculation of request states, then marking the document's items as
        /// 'R'. The order matters, because the recalculation reads pocet_realizovano values that
        /// the callback increments.
        /// </summary>
        private void _RealizaceDokladu_22111(WmsDokladInst wmsDokladInst) //Pohyb v Aplikačním skladu
        {
            int wmsDoklad = wmsDokladInst.RecordNumber;
            // The WMS function number decides below whether the follow-up receipt is realized.
            int wmsFunkce = wmsDokladInst.Master.GetItemInt32(0, "wms_funkce", 0);
            // Reads only items of type 'T' of this document. The left joins keep items that have
            // no request item or no packaging level; their joined columns then stay empty.
            string sql = $@"
SELECT p.sklad, p.umisteni_2, m.sklad sklad_2, p.cislo_nonsubjektu wms_polozka, p.zdroj, p.pocet, p.podklad_polozka, ekk.pocet_baleni, vs.cislo_vztaz_subjektu uroven_baleni, ekk.stav ekk_stav, ekk.cislo_subjektu ekk_pozadavek
FROM lcs.wms_doklad_22 d
JOIN lcs.wms_polozka_22 p ON p.wms_doklad = d.cislo_nonsubjektu
JOIN lcs.misto m ON m.cislo_subjektu = p.umisteni_2
LEFT OUTER JOIN lcs.ekk_pozadavek_22_polozka ekk ON ekk.cislo_objektu = p.podklad_polozka
LEFT OUTER JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 24100 and vs.cislo_subjektu = p.cislo_nonsubjektu
LEFT OUTER JOIN lcs.uroven_baleni_22 ub ON ub.cislo_nonsubjektu = vs.cislo_vztaz_subjektu
WHERE d.cislo_nonsubjektu = {Noris.Srv.Format.ToSql(wmsDoklad)} and p.typ = 'T'";

            Datastore dsData = SqlSelect.RetrieveDatastore(sql);
            KeyValueList groupParameters = new KeyValueList(true);
            // A missing parameter defaults to "A", so realization of the receipt is switched on
            // unless it is explicitly set otherwise.
            groupParameters.Add("realizovat_prijemku", WmsFunkceInst.GetParametr(wmsFunkce, "realizovat_prijemku", "A") == "A");
            // The callback reads both warehouses only from the first row of a group, so grouping
            // on sklad and sklad_2 is what makes those values valid for every row of the group.
            DsGroupVisitor visitor = new DsGroupVisitor(dsData, _Generujdoklad_22111, "sklad,sklad_2", "podklad_polozka", groupParameters);
            visitor.Grouping();

            // Runs after Grouping, so each distinct request header reached through this document's
            // items is reloaded with the realized counts the callback has just added.
            sql = $@"SELECT DISTINCT ekk.cislo_subjektu FROM lcs.ekk_pozadavek_22_polozka ekk JOIN lcs.wms_polozka_22 p ON ekk.cislo_objektu = p.podklad_polozka WHERE p.wms_doklad = {Noris.Srv.Format.ToSql(wmsDoklad)}";
            SqlSelect.GetInt32Array(sql, out var ekkList);
            foreach (var ekkPozadavek in ekkList)
            {
                using (INrsInstance ekkInst = NrsInstance.GetInstance(22459))
                {
                    ekkInst.Retrieve(ekkPozadavek);
                    int umisteniCil = ekkInst.Master.GetItemInt32(0, "umisteni_cil", 0);
                    bool stavPoAlespońJedne = false;
                    // A line stays open ('A') while fewer packages are realized than requested.
                    // For example, pocet_baleni 5 and pocet_realizovano 3 give 'A', and 5 of 5
                    // gives 'R'.
                    for (int index = 0; index < ekkInst.Entries.RowCount(); index++)
                    {
                        if (ekkInst.Entries.GetItemInt32(index, "pocet_realizovano", 0) < ekkInst.Entries.GetItemInt32(index, "pocet_baleni", 0))
                        {
                            ekkInst.DataContainer.SetItem(ekkInst.Entries, index, "stav", "A");
                            stavPoAlespońJedne = true;
                        }
                        else
                        {
                            ekkInst.DataContainer.SetItem(ekkInst.Entries, index, "stav", "R");
                        }

                        // Any line with a realized quantity switches naskladnit from 'A' to 'N' on
                        // manually controlled card headers. Only headers at the request's target
                        // placement count, and their stock state must have the line's resource and
                        // the same warehouse as that placement.
                        if (ekkInst.Entries.GetItemInt32(index, "pocet_realizovano", 0) > 0)
                        {
                            int zdroj = ekkInst.Entries.GetItemInt32(index, "zdroj", 0);
                            sql = $@"UPDATE lcs.ekk_karta_22_hlavicka SET naskladnit = 'N' 
FROM lcs.ekk_karta_22_hlavicka h
JOIN lcs.stav_sk ss ON ss.cislo_nonsubjektu = h.stav_skladu
JOIN lcs.misto m ON m.cislo_subjektu = h.umisteni
WHERE h.rucni_rizeni = 'A' and h.naskladnit = 'A'
and ss.zdroj = {Noris.Srv.Format.ToSql(zdroj)} 
and ss.sklad = m.sklad
and h.umisteni = {Noris.Srv.Format.ToSql(umisteniCil)}";
                            SqlSelect.ExecuteNonQuery(sql);
                        }
                    }

                    // The header stays 'A' if at least one line is still open, and becomes 'R'
                    // only when every line is fully realized.
                    if (stavPoAlespońJedne)
                        ekkInst.DataContainer.SetItem(ekkInst.Master, 0, "stav", "A");
                    else
                        ekkInst.DataContainer.SetItem(ekkInst.Master, 0, "stav", "R");
                    ekkInst.Update();
                }
            }

            // Marks every item of the document as 'R', without the typ filter used by the first
            // select.
            sql = $"update lcs.wms_polozka_22 set stav = 'R' where wms_doklad = {Noris.Srv.Format.ToSql(wmsDoklad)}";
            SqlSelect.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Visitor callback run once per group of rows that share source and target warehouse. It
        /// builds one class 211 document for the group, fills its entries from the breakdowns that
        /// match each row, and then realizes it and issues the follow-up receipt. If no entry was
        /// produced, it raises warning GatWMS022969 instead.
        /// </summary>
        protected void _Generujdoklad_22111(DsGroupVisitor.DsGroupEventArgs arg)
        {
            int sklad1 = Datastore.GetItemInt32(arg.View[arg.StartGroup].Row, "sklad", 0);
            int sklad2 = Datastore.GetItemInt32(arg.View[arg.StartGroup].Row, "sklad_2", 0);
            // The target placement comes from the group's first row and is later set on every
            // entry of the follow-up record.
            int umisteni2 = Datastore.GetItemInt32(arg.View[arg.StartGroup].Row, "umisteni_2", 0);
            // The callback receives the parameter through UserData, with true used when the key is
            // absent.
            bool realizovat = arg.UserData.GetBoolean("realizovat_prijemku", true);

            //Vytvoření příjemky
            int porVydp = SqlSelect.GetAttributeInt32(151, sklad1, "por_vydp", false, 0);
            // The folder for the new document comes from attribute por_vydp of the source
            // warehouse record.
            using (INrsInstance vydejka = NrsInstance.GetInstance(211, porVydp))
            {
                //Nové hlavičky
                vydejka.Reset();
                // Reset starts an empty header, which gets today's date and both warehouses of the
                // group.
                vydejka.DataContainer.SetItem(vydejka.Master, 0, "datum", Globals.GetDate());
                vydejka.DataContainer.SetRelation(vydejka.Master, 0, "sklad", sklad1);
                vydejka.DataContainer.SetRelation(vydejka.Master, 0, "sklad2", sklad2);

                // StartGroup and EndGroup are both inclusive indexes into the visitor's view.
                for (int i = arg.StartGroup; i <= arg.EndGroup; i++)
                {
                    int wmsPolozka = Datastore.GetItemInt32(arg.View[i].Row, "wms_polozka", 0);
                    // A row whose request item is not in state "Z" raises GatWMS022967 in the
                    // context of the WMS item.
                    if (Datastore.GetItemString(arg.View[i].Row, "ekk_stav", "") != "Z")
                        Message.ErrorWithContext(22265, 22164, wmsPolozka, "GatWMS022967");
                    int pocet = Datastore.GetItemInt32(arg.View[i].Row, "pocet", 0);
                    int podkladPolozka = Datastore.GetItemInt32(arg.View[i].Row, "podklad_polozka", 0);
                    // The realized count is raised in the database right away, before the document
                    // is saved. Null counts as 0, so a null value plus pocet 4 gives 4.
                    string sql = $"update lcs.ekk_pozadavek_22_polozka set pocet_realizovano = isnull(pocet_realizovano,0) + {Noris.Srv.Format.ToSql(pocet)} where cislo_objektu = {Noris.Srv.Format.ToSql(podkladPolozka)}";
                    SqlSelect.ExecuteNonQuery(sql);
                    int ekkPozadavek = Datastore.GetItemInt32(arg.View[i].Row, "ekk_pozadavek", 0);
                    // Each row links the header to its request through relation 24102.
                    vydejka.MasterRelations.AddRelation(24102, ekkPozadavek, RelationSide.ParentToChild);
                    int urovenBaleni = Datastore.GetItemInt32(arg.View[i].Row, "uroven_baleni", 0);
                    int zdrojPolozky = Datastore.GetItemInt32(arg.View[i].Row, "zdroj", 0);
                    // Selects every breakdown with positive available quantity whose user
                    // packaging has this packaging level at level 1, 2 or 3, of the row's resource.
                    // A breakdown from another storage area stops processing on the check below.
                    string sqlRozpad = $@"
SELECT DISTINCT r.cislo_nonsubjektu rozpad, r.zdroj, r.sklad, r.pocet_disp
FROM lcs.stav_sk_rozpad r
JOIN lcs.uzivatelske_baleni_22 baleni ON baleni.cislo_subjektu = r.uz_id1
WHERE r.pocet_disp > 0 and r.zdroj = {Noris.Srv.Format.ToSql(zdrojPolozky)} and {Noris.Srv.Format.ToSql(urovenBaleni)} IN (baleni.uroven_1, baleni.uroven_2, baleni.uroven_3)
";
                    Datastore dsRozpad = SqlSelect.RetrieveDatastore(sqlRozpad);
                    // Each matching breakdown becomes one entry carrying its whole available
                    // quantity, not the row's pocet. A row with pocet 2 and breakdowns of 10 and 5
                    // available yields two entries of 10 and 5.
                    for (int iRozpad = 0; iRozpad < dsRozpad.RowCount(); iRozpad++)
                    {
                        int rozpad = dsRozpad.GetItemInt32(iRozpad, "rozpad");
                        // A breakdown held in a warehouse other than the group's source warehouse
                        // raises GatWMS022968 against that breakdown.
                        if (sklad1 != dsRozpad.GetItemInt32(iRozpad, "sklad"))
                            Message.ErrorWithContext(816, 0, rozpad, "GatWMS022968");
                        int zdroj = dsRozpad.GetItemInt32(iRozpad, "zdroj");
                        decimal pocetDisp = dsRozpad.GetItemDecimal(iRozpad, "pocet_disp");
                        // NewEntry returns the index of the new entry row, and the following
                        // setters address that row.
                        int ubw = vydejka.NewEntry();
                        StavSkRozpadSrv.Rozpad rozpadInfo = new StavSkRozpadSrv.Rozpad(rozpad);
                        vydejka.DataContainer.SetRelation(vydejka.Entries, ubw, "zdroj", zdroj);
                        // Passes the new entry to the breakdown helper, which fills the entry from
                        // the breakdown record.
                        rozpadInfo.NaplnDoPolozky(vydejka, ubw);
                        // The unit is taken from the resource's classification attribute
                        // merna_jednotka.
                        int jednotka = SqlSelect.GetAttributeInt32(343, zdroj, "merna_jednotka", AttributeTypes.Classification);
                        vydejka.DataContainer.SetRelation(vydejka.Entries, ubw, "jednotka", jednotka);
                        vydejka.DataContainer.SetItem(vydejka.Entries, ubw, "pocet_jednotka", pocetDisp);
                        // Relation 23578 ties the entry back to the WMS item it was created for.
                        vydejka.EntriesRelations.AddRelation(23578, wmsPolozka, ubw);
                    }
                }

                // Saving and realization happen only when at least one breakdown was found for the
                // group.
                if (vydejka.Entries.RowCount() > 0)
                {
                    // The document must be saved before the cowleys run, because they receive its
                    // RecordNumber and FolderNumber.
                    vydejka.Update();
                    using (INrsCowley realizaceCwl = NrsCowley.GetCowley(211, "realizuj", vydejka.FolderNumber))
                    {
                        // These UserData flags are handed to the "realizuj" operation before
                        // Initialize.
                        realizaceCwl.UserData.Add("BezKontrolySarzi", true);
                        realizaceCwl.UserData.Add("WMS", true);
                        realizaceCwl.Initialize(vydejka.RecordNumber, this);
                        realizaceCwl.ParamsOK = true;
                        realizaceCwl.Run();
                    }

                    using (INrsCowley vystavNavaznouPrj = NrsCowley.GetCowley(211, "vystav_navaznou_prj", vydejka.FolderNumber))
                    {
                        // Collects the entry numbers of the saved document from lcs.sk_polozka,
                        // since "vystav_navaznou_prj" is initialized with entries rather than with
                        // the header.
                        SqlSelect.GetInt32Array("select cislo_objektu from lcs.sk_polozka where cislo_subjektu =" + Noris.Srv.Format.ToSql(vydejka.RecordNumber), out var result);
                        vystavNavaznouPrj.Initialize(result, this);
                        vystavNavaznouPrj.ParamsOK = true;
                        vystavNavaznouPrj.Run();
                        // The first result of the follow-up operation is taken as the follow-up
                        // record of class 210.
                        int prjDPZ = vystavNavaznouPrj.ResultSet[0];
                        using (INrsInstance dpzInst = NrsInstance.GetInstance(210))
                        {
                            dpzInst.Retrieve(prjDPZ);
                            // Every entry of the follow-up record receives the group's target
                            // placement.
                            for (int iPoz = 0; iPoz < dpzInst.Entries.RowCount(); iPoz++)
                                dpzInst.DataContainer.SetRelation(dpzInst.Entries, iPoz, "umisteni", umisteni2);
                            dpzInst.Update();
                        }

                        // The follow-up record is realized only when the WMS function parameter
                        // allows it.
                        if (realizovat)
                            _RealizujPodklad(prjDPZ);
                    }
                }
                else
                {
                    Message.Warning("GatWMS022969");
                }
            }
        }

        /// <summary>
        /// Runs the "ZaskladneniPolotovaru" operation of class 414, starting from the document's
        /// first placement with the second placement as target. It links every resulting record to
        /// the WMS document through relation 23008 and then marks all items as 'R'.
        /// </summary>
        private void _RealizaceDokladu_22114(WmsDokladInst wmsDokladInst) //MEZISKLADOVE PRESUNY
        {
            int wmsDoklad = wmsDokladInst.RecordNumber;
            int umisteni1 = wmsDokladInst.Master.GetItemInt32(0, "umisteni_1", 0);
            int umisteni2 = wmsDokladInst.Master.GetItemInt32(0, "umisteni_2", 0);

            using (INrsCowley vydejkaZSkladu = NrsCowley.GetCowley(414, "ZaskladneniPolotovaru"))
            {
                vydejkaZSkladu.Initialize(umisteni1, this);
                vydejkaZSkladu.Params.SetItem(0, "cilova_pozice", umisteni2);
                vydejkaZSkladu.ParamsOK = true;
                vydejkaZSkladu.Run();
                wmsDokladInst.MasterRelations.AddRelations(23008, vydejkaZSkladu.ResultSet, RelationSide.ChildToParent);
            }

            string sql = $"update lcs.wms_polozka_22 set stav = 'R' where wms_doklad = {Noris.Srv.Format.ToSql(wmsDoklad)}";
            SqlSelect.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Returns the first record related to the given one through relation 23135, or 0 when
        /// there is none. Callers treat 0 as "no transport type".
        /// </summary>
        private int _GetDruhPrepravyFromBaleni(int transportniBaleni)
        {
            int result = 0;
            if (SqlSelect.GetRecordsForRelation(23135, transportniBaleni, RelationSide.ChildToParent, out var druhyPrepravy) > 0)
            {
                result = druhyPrepravy[0];
            }

            return result;
        }

        /// <summary>
        /// Acts only when exactly one packaging and at least one consignment are linked. Otherwise
        /// the method does nothing.
        /// </summary>
        private void _RealizaceDokladu_22029(WmsDokladInst wmsDokladInst) //expediční příjemka
        {
            wmsDokladInst.MasterRelations.GetRelations(22694, RelationSide.ChildToParent, out var baleni);
            wmsDokladInst.MasterRelations.GetRelations(23122, RelationSide.ChildToParent, out var zasilky);
            if (baleni.Count == 1 && zasilky.Count > 0) //instance logika
            {
                // The record of class 445 is opened in the folder that belongs to the linked
                // packaging record.
                NrsInstance prjExpedice = (NrsInstance)NrsInstance.GetInstance(445, SqlSelect.GetFolderNumber(baleni[0]));
                prjExpedice.Retrieve(baleni[0]);
                int druhPrepravy = _GetDruhPrepravyFromBaleni(baleni[0]);
                foreach (int zasilka in zasilky)
                {
                    // Each consignment becomes one entry with quantity 1.
                    int ubw = prjExpedice.NewEntry();
                    prjExpedice.DataContainer.SetRelation(prjExpedice.Entries, ubw, "zdroj", zasilka);
                    prjExpedice.Entries.SetItem<int>(ubw, "pocet_jednotka", 1);

                    // The warning fires only when the packaging has a transport type and the
                    // consignment's type differs. A packaging without a type raises no warning.
                    if (druhPrepravy > 0 && druhPrepravy != _GetDruhPrepravyFromBaleni(zasilka))
                    {
                        Message.Warning("GatWMS022418", SqlSelect.GetReference(zasilka, 445), prjExpedice.Reference);
                    }
                }

                // Saving first matters, because the query below finds the entries through
                // prjExpedice.RecordNumber in the database.
                prjExpedice.Update();
              
                //Pokud je druh prepravy prázdný, podíváme se, jestli nemá transportní balení druh přepravy a naplníme ho
                if (druhPrepravy == 0)
                {
                    // Lists the distinct transport types of the transport headers referenced by
                    // the entries, with 0 for a header that has no type.
                    var countTransportnich = SqlSelect.GetInt32Array("select distinct isnull(vs.cislo_vztaz_subjektu,0) from lcs.transport_polozka p left outer join lcs.transport_hlavicka h on h.cislo_subjektu = p.zdroj left outer join lcs.vztahysubjektu vs on vs.cislo_subjektu = h.cislo_subjektu and vs.cislo_vztahu = 23135 where h.cislo_subjektu is not null and p.cislo_subjektu  = " + Noris.Srv.Format.ToSql(prjExpedice.RecordNumber), out var transportniBaleni);
                    // A single distinct value above 0 is linked to the packaging, and a single 0
                    // leaves it untouched. Several values, such as {0, 7}, only raise warning
                    // GatWMS022337.
                    if (countTransportnich == 1)
                    {
                        if (transportniBaleni[0] > 0)
                            SqlSelect.AddDynamicRelation(prjExpedice.RecordNumber, transportniBaleni[0], 23135, RelationSide.ChildToParent);
                    }
                    else if (countTransportnich > 1)
                    {
                        Message.Warning("GatWMS022337");
                    }
                }
            }
        }

        private void _RealizaceDokladu_22032(WmsDokladInst wmsDokladInst)
        {
            // Passes the documents linked through relation 23008, together with the non-instance
            // relation mode.
            wmsDokladInst.MasterRelations.GetRelations(23008, RelationSide.ChildToParent, out var expedicniPrijemky);
            _PrirazeniZasilek(wmsDokladInst, expedicniPrijemky, false);
        }

        /// <summary>
        /// Links every consignment of the WMS document to each given document and saves each
        /// changed consignment. It then handles consignments in state 10, optionally realizes the
        /// documents and optionally prints them. Everything is controlled by parameters of the
        /// document's WMS function.
        /// </summary>
        private void _PrirazeniZasilek(WmsDokladInst wmsDokladInst, Int32Array doklady, bool instancniLogika)
        {
            wmsDokladInst.MasterRelations.GetRelations(23122, RelationSide.ChildToParent, out var zasilky);
            int wmsFunkce = wmsDokladInst.Master.GetItemInt32(0, "wms_funkce");
            int sklad = wmsDokladInst.Master.GetItemInt32(0, "sklad");
            // A missing parameter defaults to "N", so closing is off unless it is set.
            bool uzavirat = "A" == WmsFunkceInst.GetParametr(wmsFunkce, "uzavirat_zasilky", "N");
            if (uzavirat)
            {
                int pocetKol = wmsDokladInst.Master.GetItemInt32(0, "kolo", 0);
                // With closing on, fewer consignments than the document's kolo value raise an
                // error. For example, kolo 3 with 2 consignments fails.
                if (zasilky.Count < pocetKol)
                    Message.Error("GatWMS022970", pocetKol.ToString());
            }

            foreach (int zasilka in zasilky)
            {
                using (INrsInstance zasilkaInst = NrsInstance.GetInstance(22351))
                {
                    zasilkaInst.Retrieve(zasilka);
                    foreach (int doklad in doklady)
                    {
                        // The relation type depends on the document's class: class 211 uses 22431,
                        // and any other class uses 22721.
                        int rt = 22721;
                        if (SqlSelect.GetClassNumber(doklad) == 211)
                            rt = 22431;
                        // True adds the relation dynamically through the data container, while
                        // false adds it to the master relations that are saved by Update.
                        if (instancniLogika)
                            zasilkaInst.DataContainer.AddDynamicRelation(rt, doklad, RelationSide.ParentToChild);
                        else
                            zasilkaInst.MasterRelations.AddRelation(rt, doklad, RelationSide.ParentToChild);
                    }

                    // Saving is skipped when nothing was added.
                    if (zasilkaInst.HasChanges)
                        zasilkaInst.Update();

                    // A consignment in state 10 is an error when closing is on. Otherwise it goes
                    // through UzavreniZasilky, but only if parametry_uzavreni_zasilky is above 0.
                    if (zasilkaInst.Master.GetItemInt32(0, "stav_zasilky") == 10)
                    {
                        if (uzavirat)
                            Message.ErrorWithContext(zasilkaInst.ClassNumber, zasilkaInst.FolderNumber, zasilkaInst.RecordNumber, "GatWMS022971", zasilkaInst.Reference);
                        else
                        {//WMSFNKProcessToState
                            // Convert.ToInt32 throws FormatException if the parameter text is not
                            // a number.
                            int ekMethod = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "parametry_uzavreni_zasilky", "0"));
                            if (ekMethod > 0)
                            {
                                using (INrsCowley VerifyState = NrsCowley.GetCowley(22351, "UzavreniZasilky", SqlSelect.GetFolderNumber(zasilka)))
                                {
                                    VerifyState.Initialize(new Int32Array() { zasilka }, this, new RecordId(1496, ekMethod));
                                    VerifyState.ParamsOK = true;
                                    VerifyState.Run();
                                }
                            }
                        }
                    }
                }
            }

            // Documents in folder 22168 run "RealizaceSmlouvy", and all others run "realizuj" of
            // their folder's class.
            if ("A" == WmsFunkceInst.GetParametr(wmsFunkce, "realizovat_doklady", "N"))
            {
                foreach (int doklad in doklady)
                {
                    int folder = SqlSelect.GetFolderNumber(doklad);
                    int classNr = Folders.GetClassNumber(folder);
                    using (INrsCowley realizece = NrsCowley.GetCowley(classNr, folder == 22168 ? "RealizaceSmlouvy" : "realizuj", folder))
                    {
                        realizece.Initialize(doklad, this);
                        // Only class 214 outside folder 22168 gets realize_entriesless_doc set to
                        // "A".
                        if (classNr == 214 && folder != 22168)//214 je tu proto, aby se řeklo pouze u výdejky
                            realizece.Params.SetItem<string>(0, "realize_entriesless_doc", "A");
                        realizece.ParamsOK = true;
                        realizece.Run();
                    }
                }
            }

            // z cówl tisknu, protože v WMS tisku se řeší i pozice

            string tiskarna = WmsFunkceInst.GetParametr(wmsFunkce, "tiskarna_doklady", "");
            // Printing happens only when the function names a printer.
            if (!string.IsNullOrEmpty(tiskarna))
            {
                foreach (int doklad in doklady)
                {
                    int folder = SqlSelect.GetFolderNumber(doklad);
                    int classNr = Folders.GetClassNumber(folder);
                    int vyraz = 0;
                    int sablona = 0;
                    int pocetKopii = 0;

                    // The three branches differ only in parameter names: class 211, folder 22168,
                    // and everything else. In each branch a fixed template wins, and an expression
                    // evaluated for the document is used only when the fixed template is 0.
                    if (classNr == 211)
                    {
                        sablona = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "sablona_vydejka", "0"));
                        if (sablona == 0)
                        {
                            vyraz = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "sablona_vydejka_vyraz", "0"));
                            if (vyraz > 0)
                            {
                                sablona = SqlSelect.GetInt32(SqlVyrazInst.GetSelectForSubject(vyraz, doklad));
                            }
                        }

                        if (sablona > 0)
                        {
                            // The copy count defaults to "1" but is replaced by the result of the
                            // copy expression when one is set.
                            pocetKopii = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "pocet_kopii_vydejka", "1"));
                            vyraz = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "vyraz_pocet_kopii_vydejka", "0"));
                            if (vyraz > 0)
                                pocetKopii = SqlSelect.GetInt32(SqlVyrazInst.GetSelectForSubject(vyraz, doklad));
                        }
                    }
                    else if (folder == 22168)
                    {
                        sablona = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "sablona_zapujcka", "0"));
                        if (sablona == 0)
                        {
                            vyraz = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "sablona_zapujcka_vyraz", "0"));
                            if (vyraz > 0)
                            {
                                sablona = SqlSelect.GetInt32(SqlVyrazInst.GetSelectForSubject(vyraz, doklad));
                            }
                        }

                        if (sablona > 0)
                        {
                            pocetKopii = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "pocet_kopii_zapujcka", "1"));
                            vyraz = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "vyraz_pocet_kopii_zapujcka", "0"));
                            if (vyraz > 0)
                                pocetKopii = SqlSelect.GetInt32(SqlVyrazInst.GetSelectForSubject(vyraz, doklad));
                        }
                    }
                    else
                    {
                        sablona = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "sablona_poptavka", "0"));
                        if (sablona == 0)
                        {
                            vyraz = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "sablona_poptavka_vyraz", "0"));
                            if (vyraz > 0)
                            {
                                sablona = SqlSelect.GetInt32(SqlVyrazInst.GetSelectForSubject(vyraz, doklad));
                            }
                        }

                        if (sablona > 0)
                        {
                            pocetKopii = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "pocet_kopii_poptavka", "1"));
                            vyraz = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "vyraz_pocet_kopii_poptavka", "0"));
                            if (vyraz > 0)
                                pocetKopii = SqlSelect.GetInt32(SqlVyrazInst.GetSelectForSubject(vyraz, doklad));
                        }
                    }

                    // When no template was found, pocetKopii stays 0 and the document is not
                    // printed.
                    if (pocetKopii > 0)
                        WmsGlobals.TiskDokladu(this, new Int32Array() { doklad }, sablona, tiskarna, pocetKopii, null, true, sklad);
                }
            }
        }

        /// <summary>
        /// Requires at least one linked consignment, and raises GatWMS022334 when there is none.
        /// The class of the first consignment chooses the cowley for all of them.
        /// </summary>
        private void _RealizaceDokladu_22035(WmsDokladInst wmsDokladInst) //EXPEDICE + navázání na expedici
        {
            int wmsFunkce = wmsDokladInst.Master.GetItemInt32(0, "wms_funkce");
            int sklad = wmsDokladInst.Master.GetItemInt32(0, "sklad", 0);
            if (wmsDokladInst.MasterRelations.GetRelations(23122, RelationSide.ChildToParent, out var zasilky) > 0)
            {
                int cnr = SqlSelect.GetClassNumber(zasilky[0]);

                // Issue documents are realized only for class 22351 and when the parameter, which
                // defaults to "A", allows it. The results are stored in UserData under
                // "realizovane_vydejky".
                if (cnr == 22351 && WmsFunkceInst.GetParametr(wmsFunkce, "realizovat_vydejky", "A") == "A")
                {
                    using (INrsCowley VydejkyCowley = NrsCowley.GetCowley(cnr, "RealizaceVydejek"))
                    {
                        VydejkyCowley.Initialize(zasilky, this);
                        VydejkyCowley.Params.SetItem<string>(0, "odsunout_neexpedovane_polozky", WmsFunkceInst.GetParametr(wmsFunkce, "odsunout_neexpedovane_polozky", "N"));
                        VydejkyCowley.ParamsOK = true;
                        VydejkyCowley.Run();
                        UserData.Add("realizovane_vydejky", VydejkyCowley.ResultSet);
                    }
                }

                if (WmsFunkceInst.GetParametr(wmsFunkce, "navazovat_wms_expedice", "A") == "A")
                {
                    using (INrsCowley PriraditExpediciCowley = NrsCowley.GetCowley(cnr, "PredaniZasilek"))
                    {
                        int prjDPZ = 0;
                        PriraditExpediciCowley.Initialize(zasilky, this);
                        // The expedition and transport type parameters are filled only when such
                        // relations exist, using the first related record.
                        if (wmsDokladInst.MasterRelations.GetRelations(23585, RelationSide.ChildToParent, out var expedice) > 0)
                            PriraditExpediciCowley.Params.SetItem<int>(0, "wms_expedice", expedice[0]);

                        if (wmsDokladInst.MasterRelations.GetRelations(23417, RelationSide.ChildToParent, out var druhyPrepravy) > 0)
                            PriraditExpediciCowley.Params.SetItem<int>(0, "druh_prepravy", druhyPrepravy[0]);

                        PriraditExpediciCowley.Params.SetItem<string>(0, "vydejky_uzivatelsky_stav", WmsFunkceInst.GetParametr(wmsFunkce, "vydejka_uzivatelsky_stav", ""));
                        PriraditExpediciCowley.ParamsOK = true;
                        PriraditExpediciCowley.Run();
                        // The first result must be a positive record number. It is then linked to
                        // the WMS document through relation 23585, and otherwise error
                        // GatWMS022335 is raised.
                        prjDPZ = PriraditExpediciCowley.ResultSet[0];

                        if (prjDPZ > 0)
                            wmsDokladInst.DataContainer.AddDynamicRelation(23585, prjDPZ, RelationSide.ChildToParent);
                        else
                            Message.Error("GatWMS022335");
                    }
                }
            }
            else
                Message.Error("GatWMS022334");
        }

        private void _RealizaceDokladu_22104(WmsDokladInst wmsDokladInst) //Tisk − dokumenty v logistice
        {
            // The packaging record returned by CheckBaleni is linked to every print document
            // below.
            int baleni = wmsDokladInst.CheckBaleni();
            //jsou nastaveny doklady, které se budou tisknout
            wmsDokladInst.MasterRelations.GetRelations(23008, RelationSide.ChildToParent, out var tiskoveDoklady);
            // A document without linked print documents raises GatWMS022333.
            if (tiskoveDoklady.Count == 0)
                Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "GatWMS022333");

            //Naplnění informace o transportním balení na doklady
            int cnr = 211;
            // With cnr fixed at 211, the entry relation used is 22432.
            int ekrTransport = cnr == 214 ? 22722 : 22432;
            WhdInst ins = (WhdInst)NrsInstance.GetInstance(cnr);
            foreach (int doklad in tiskoveDoklady)
            {
                ins.Retrieve(doklad);
                // The row count is read once before the entries are processed.
                for (int row = ins.Entries.Rows.Count, entry = 0; entry < row; entry++)
                {
                    // An entry that already has a transport packaging relation raises
                    // GatWMS022117.
                    if (ins.EntriesRelations.GetRelations(ekrTransport, entry, out _) > 0)
                        Message.ErrorWithContext(RecordNumbersClassNumber, FolderNumber, doklad, "GatWMS022117");
                    ins.EntriesRelations.AddRelation(ekrTransport, baleni, entry);
                }

                // The header is linked to the packaging through relation 22431 as well, and each
                // document is saved before the next one is loaded into the same instance.
                ins.MasterRelations.AddRelation(22431, baleni, RelationSide.ChildToParent);
                ins.Update();
            }

            int wmsFunkce = wmsDokladInst.Master.GetItemInt32(0, "wms_funkce");
            int param = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "funkce_RUN_param", "0"));
            // The closing operation of class 22236 runs only when funkce_RUN_param is above 0.
            // That value becomes the method record, and the kontrola_zabaleni check is switched
            // off.
            if (param > 0)
            {
                using (INrsCowley VerifyState = NrsCowley.GetCowley(22236, "UzavreniZasilky", SqlSelect.GetFolderNumber(baleni)))
                {
                    VerifyState.Initialize(new Int32Array() { baleni }, this, new RecordId(1496, param));
                    VerifyState.UserData.Add("kontrola_zabaleni", false);
                    VerifyState.ParamsOK = true;
                    VerifyState.Run();
                }
            }
        }
    }
}

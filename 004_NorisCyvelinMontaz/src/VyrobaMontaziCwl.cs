/*
 * Runs the production-receipt step for the selected records, then takes one of two paths depending
 * on whether an extended target folder is configured. Folder numbers and a movement kind come from
 * the configuration row with cislo_poradace -22221 and from sk_config for the current folder, and
 * reach the prijem_z_vyroby step through UserData before it runs. In the extended path, each
 * production record's request is reserved, and the reserved share becomes a whole-unit quantity.
 * That quantity drives an issue, a linked receipt, relations between them and their realization,
 * with each record in its own transaction. When a record stays unfulfilled and its request has no
 * 5505 relation, follow-on documents are issued instead and collected in ResultSet. The basic path
 * chains vystav_navaznou_prj, dotazeni_vyr_cisel and realizuj, stopping when a step returns
 * nothing.
 */
using System;
using System.Collections.Generic;
using Noris.Cyvelin.VD;
using Noris.Srv;
using Noris.LCS.Shared;
using Noris.LCS.Warehouse;
#pragma warning disable 612,618

namespace Noris.Cyvelin.Montaz;

public class VyrobaMontaziCwl : NrsCowley
{
    public void vyroba_montazi()
    {
        string sqlCommand;

        // popNav is the follow-on document folder configured for the current folder; both paths
        // use it as TargetFolderNumber of vystav_navaznou_prj, so a zero value is reported as an
        // error up front.
        int popNav = SqlSelect.GetInt32("select poradac_navaznych_dokladu from lcs.sk_config where cislo_poradace =" + Format.ToSql(FolderNumber));

        if (popNav == 0)
            Message.ErrorWithContext(ClassNumber, FolderNumber, 0, "GatMontaz000012");

        // The receipt step is created here but configured and run only after the folder settings
        // below are placed in its UserData.
        var cowleyPrijem = GetCowley(ClassNumber, "prijem_z_vyroby", FolderNumber, true);

        int porVyrMont = SqlSelect.GetInt32("select popt_vyroba_montazi from lcs.montazdemontaz_22_config where cislo_poradace=-22221");
        int porVyrobaMontazi = SqlSelect.GetInt32("select por_vyroba_montazi from lcs.montazdemontaz_22_config where cislo_poradace=-22221");
        if (porVyrobaMontazi == 0)
            Message.Error("GatMontaz000006");

        // A positive popt_vyroba_montazi folder becomes the target folder and also switches on the
        // extended per-record path; otherwise por_vyroba_montazi is the target and the basic path
        // runs. porVyrobaMontazi is still required in the extended case because it is the folder
        // handed to vystav_navaznou_vyd.
        int cilovyPorZaznamu = 0;
        bool extended = false;
        if (porVyrMont > 0)
        {
            cilovyPorZaznamu = porVyrMont;
            extended = true;
        }
        else
        {
            cilovyPorZaznamu = porVyrobaMontazi;
        }

        cowleyPrijem.UserData.Set("target_folder", cilovyPorZaznamu);
        cowleyPrijem.UserData.Set("extended", extended);

        //Prijem_z_vyroby_pokyn se bude vystavovat pro rezervace
        int druhPohybPrijemVyroba = SqlSelect.GetInt32("select druh_skladoveho_pohybu_2 from lcs.montazdemontaz_22_config where cislo_poradace=-22221");
        // Zero means no movement kind is configured, so the druh_sk_pohyb key is left unset.
        if (druhPohybPrijemVyroba != 0)
            cowleyPrijem.UserData.Set("druh_sk_pohyb", druhPohybPrijemVyroba);

        // The receipt step runs once over all selected records, before either path below.
        cowleyPrijem.Initialize(RecordNumbers, this);


        cowleyPrijem.ParamsOK = true;
        cowleyPrijem.Run();
        // rezRows is shared by every pass of the loop: it receives the 5505 relation rows and
        // later the item objects of issued documents, so each use overwrites the previous content.
        Int32Array rezRows = null;

        if (extended)
        {
            foreach (int vyroba in RecordNumbers)
            {
                int cisloRadkyVyr = SqlSelect.GetAttributeInt32(ClassNumber, vyroba, "cislo_radky", true);
                string splneno = SqlSelect.GetAttributeString(ClassNumber, vyroba, "splneno", true, "");

                // Only records whose splneno is exactly N are processed; any other value,
                // including empty, gives a warning with the row number and moves to the next
                // record.
                if (splneno != "N")
                {
                    Message.Warning("GatMontaz000019", cisloRadkyVyr);
                    continue;
                }

                // The reservation request is the subject on relation 22250 from this production
                // record; top 1 picks one if several exist, and a non-positive result is treated
                // as missing.
                int rezervacePozadavek = SqlSelect.GetInt32(
                    "select top 1 cislo_subjektu from lcs.objektsubjekt where cislo_vztahu= 22250 and cislo_objektu=" + Format.ToSql(vyroba));

                if (rezervacePozadavek <= 0)
                {
                    Message.Error("GatMontaz000018", cisloRadkyVyr);
                    continue;
                }

                string splnenoDokladRezPoz = SqlSelect.GetAttributeString(214, rezervacePozadavek, "splneno", false);
                // A request already marked A needs no more work, so the record is skipped with a
                // warning.
                if (splnenoDokladRezPoz == "A")
                {
                    Message.WarningWithContext(214, 0, rezervacePozadavek, "GatMontaz000014", cisloRadkyVyr);
                    continue;
                }

                // provedení rezervace, jeli to možné
                var cowleyRez = GetCowley(214, "rezervace_pop",
                                                            SqlSelect.GetFolderNumber(rezervacePozadavek), true);
                // Reserves stock for the request before measuring how much of it is covered.
                cowleyRez.Initialize(rezervacePozadavek, this);
                cowleyRez.ParamsOK = true;
                cowleyRez.Run();


                Int32Array objekty = null;
                // objekty holds the request's item objects and is later passed both to
                // vystav_navaznou_vyd and, in the fallback, to vystav_obj.
                SqlSelect.GetInt32Array("select cislo_objektu from lcs.sk_polozka where cislo_subjektu = " + Format.ToSql(rezervacePozadavek), ref objekty);


                // The smallest reserved-to-required ratio over the request items gives the covered
                // fraction, since the least-covered item limits the whole request.
                sqlCommand = "select min(p.pocet_rezervace/p.pocet) from lcs.sk_polozka p where p.cislo_subjektu = " + Format.ToSql(rezervacePozadavek);

                decimal rezPlneMj = SqlSelect.GetDecimal(sqlCommand);
                decimal vyrdMj = SqlSelect.GetAttributeDecimal(ClassNumber, vyroba, "pocet", true, 0M);

                // Whole units that can be produced are the ratio times the record's pocet. The
                // product is rounded to six places first, so 2.9999999 is not floored to 2. For
                // example, a ratio of 0.75 with pocet 4 gives 3, while a ratio of 0.2 with pocet 4
                // gives 0.8, floored to 0, which leads to the warning below.
                decimal expenseMj = Math.Floor(Math.Round(rezPlneMj * vyrdMj, 6));
                if (expenseMj <= 0)
                {
                    Message.WarningWithContext(214, 0, rezervacePozadavek, "GatMontaz000013");
                }
                else
                {
                    try
                    {
                        //intimní DbTransaction.Current.Begin() a DbTransaction.Current.SetComplete() je podstata NORISu, proto se prosím nemění
                        DbTransaction.Current.Begin();
                        //pozadavek vystav_navaznou_vyd   vystaví se výdejka ale nebude to dokument s požadavky ale s rezervacemi 
                        var cowleyRad = (SklPohybNavDokl)GetCowley(214, "vystav_navaznou_vyd",
                                                                   SqlSelect.GetFolderNumber(rezervacePozadavek), true);
                        // A one-row datastore with columns sberne, poradac and jeden_doklad is set
                        // on the step before Initialize, holding A in both text columns and
                        // porVyrobaMontazi as the folder.
                        cowleyRad.ds_sklad_poradac = VD.VD.DataStore_CreateDatastore("sberne,string,poradac,int,jeden_doklad,string");
                        cowleyRad.ds_sklad_poradac.InsertRow();
                        cowleyRad.ds_sklad_poradac.SetItem<string>(0, "jeden_doklad", "A");
                        cowleyRad.ds_sklad_poradac.SetItem<string>(0, "sberne", "A");
                        cowleyRad.ds_sklad_poradac.SetItem<int>(0, "poradac", porVyrobaMontazi);
                        cowleyRad.Initialize(objekty, this);
                        cowleyRad.ParamsOK = true;
                        cowleyRad.Run();

                        if (cowleyRad.ResultSet.Count > 0)
                        {
                            // Only the first returned document is used; it is retrieved as class
                            // 211 so its row quantities can be edited.
                            int vydejkaRc = cowleyRad.ResultSet[0];
                            var docVydejka = (IWhdInst)NrsInstance.GetInstance(211);
                            docVydejka.Retrieve(vydejkaRc);
                            //v položkách se musí upravit podle množství
                            for (int i = 0; i < docVydejka.Entries.RowCount(); i++)
                            {
                                int pohybPolozka = docVydejka.Entries.GetItemInt32(i, "pohyb_polozka", 0); //objekt na pozadavku
                                // Rows without a linked request item keep their quantity.
                                if (pohybPolozka > 0)
                                {
                                    decimal mjNaProjektech = SqlSelect.GetAttributeDecimal(214, pohybPolozka, "pocet_jednotka", true, 0M);

                                    // Scales the request item quantity to the producible share; a
                                    // positive expenseMj here implies vyrdMj is not zero. For
                                    // example, a request item of 10 units with expenseMj 3 and
                                    // vyrdMj 4 gives 7.5.
                                    docVydejka.DataContainer.SetItem(docVydejka.Entries, i, "pocet_jednotka", mjNaProjektech * expenseMj / vyrdMj);

                                }

                            }
                            // sklad2 is cleared before saving, and the issue is then realized
                            // through a step looked up by its own class and folder.
                            docVydejka.DataContainer.SetRelation(docVydejka.Master, 0, "sklad2", 0);
                            docVydejka.Update();

                            //realizace dokladu
                            var cowleyVydRealizuj = GetCowley(docVydejka.ClassNumber,
                                                              "realizuj",
                                                              docVydejka.FolderNumber, true);
                            cowleyVydRealizuj.Initialize(docVydejka.RecordNumber, this);
                            cowleyVydRealizuj.ParamsOK = true;
                            cowleyVydRealizuj.Run();

                            //vystavit navazný příjem
                            var cowleyVydejZeSkladu = (SklPohybNavDokl)GetCowley(ClassNumber, "vystav_navaznou_prj",
                                                                                 FolderNumber, true);
                            // The linked receipt is issued for this single production record into
                            // the popNav folder, with f_priprava_dat and
                            // f_kontrola_pred_vystavenim called before Run.
                            cowleyVydejZeSkladu.Initialize(vyroba, this);
                            cowleyVydejZeSkladu.typ_dokladu = "1";
                            cowleyVydejZeSkladu.TargetFolderNumber = popNav;
                            cowleyVydejZeSkladu.f_priprava_dat(false);
                            cowleyVydejZeSkladu.f_kontrola_pred_vystavenim(false);
                            cowleyVydejZeSkladu.ParamsOK = true;
                            cowleyVydejZeSkladu.Run();

                            // Exactly one receipt is expected; any other count is reported as an
                            // error.
                            if (cowleyVydejZeSkladu.ResultSet.Count != 1)
                                Message.Error("GatMontaz000015");
                            int vydejZeSkladuRc = cowleyVydejZeSkladu.ResultSet[0];

                            var docVydej = (IWhdInst)NrsInstance.GetInstance(210);
                            docVydej.Retrieve(vydejZeSkladuRc);
                            // Every row of the receipt gets the whole-unit quantity expenseMj, not
                            // a per-component amount.
                            for (int i = 0; i < ((IWhdInst)docVydej).Entries.RowCount(); i++)
                            {
                                ((IWhdInst)docVydej).DataContainer.SetItem(((IWhdInst)docVydej).Entries, i, "pocet_jednotka", expenseMj);
                            }
                            ((IWhdInst)docVydej).Update();

                            int projekt = SqlSelect.GetInt32("select cislo_subjektu from lcs.sk_polozka where cislo_objektu = " + Format.ToSql(vyroba));

                            // Links the receipt to entry vyroba of document projekt through
                            // relation 22902.
                            SqlSelect.AddDynamicEntryRelations(projekt, vyroba, new Int32Array(new int[] { docVydej.RecordNumber }), 22902);

                            // Adds relation 22901 rows that link each receipt item, with the
                            // receipt as its document, to the issue as subject; distinct keeps one
                            // row per item.
                            sqlCommand = "insert into lcs.objektsubjekt (cislo_objektu, cislo_dokladu, cislo_subjektu, cislo_vztahu) " +

                                         " select distinct p.cislo_objektu, p.cislo_subjektu, " + Format.ToSql(docVydejka.RecordNumber) +
                                         ", 22901 from lcs.sk_polozka p where p.cislo_subjektu=" + Format.ToSql(docVydej.RecordNumber);
                            SqlSelect.ExecuteNonQuery(sqlCommand);

                            //Dotažení výr. čísel
                            var cowleyVydejDotazeniVyrobnichCisel =
                                GetCowley(docVydej.ClassNumber,
                                          "dotazeni_vyr_cisel",
                                          docVydej.FolderNumber, true);
                            // Production numbers are filled into the receipt before it is
                            // realized.
                            cowleyVydejDotazeniVyrobnichCisel.Initialize(docVydej.RecordNumber, this);
                            cowleyVydejDotazeniVyrobnichCisel.ParamsOK = true;
                            cowleyVydejDotazeniVyrobnichCisel.Run();


                            //vydej_projektu realizace
                            var cowleyVydejProjRealizuj = GetCowley(docVydej.ClassNumber,
                                                                "realizuj",
                                                                docVydej.FolderNumber, true);
                            cowleyVydejProjRealizuj.Initialize(docVydej.RecordNumber, this);
                            cowleyVydejProjRealizuj.ParamsOK = true;
                            cowleyVydejProjRealizuj.Run();
                        }
                        else
                        {
                            Message.WarningWithContext(214, 0, rezervacePozadavek, "GatMontaz000016");
                        }

                        // Reached only when no NrsException was thrown. On the error path
                        // SetComplete is skipped, and outside a nested transaction the exception
                        // is swallowed, so the loop continues with the next record.
                        DbTransaction.Current.SetComplete();
                    }
                    catch (NrsException)
                    {
                        if (DbTransaction.Current.IsNested) //toto se provadi pouze v Cowleyovi
                            throw;
                    }
                    finally
                    {
                        DbTransaction.Current.End();

                        // splneno is read again after the transaction, so the fallback check below
                        // sees the state left by reservation and issue.
                        splneno = SqlSelect.GetAttributeString(ClassNumber, vyroba, "splneno", true, "");
                        if (splneno == "N")
                        {
                            Message.Warning("GatMontaz000021", cisloRadkyVyr);
                        }
                    }
                }

                // Fallback when the record is still unfulfilled and the request has no forward
                // records on relation 5505. When expenseMj was not positive, splneno still holds
                // the N read at the start, so the fallback is tried.
                if (splneno == "N"
                    && SqlSelect.GetRecordsForRelation(5505, rezervacePozadavek, RelationSide.Forward, ref rezRows) == 0)
                {
                    //pokud je stále požadavek ještě nesplněn, protože se nepodařila rezervace, pak se k němu vystaví navazující doklady

                    try
                    {
                        DbTransaction.Current.Begin();

                        // Issues follow-on documents from the request items in objekty; the
                        // results are later read as class 213 records.
                        var cowleyPOVystavObj = GetCowley(214, "vystav_obj",
                                                   SqlSelect.GetFolderNumber(rezervacePozadavek), true);
                        cowleyPOVystavObj.Initialize(objekty, this);
                        cowleyPOVystavObj.ParamsOK = true;
                        cowleyPOVystavObj.Run();

                        if (cowleyPOVystavObj.ResultSet.Count > 0)
                        {
                            // Only the first result's stav is checked, but when it is 0 all
                            // results are realized together.
                            if (SqlSelect.GetAttributeString(213,
                                cowleyPOVystavObj.ResultSet[0], "stav", false, "") == "0")
                                //je možné realizovat požadavek
                            {
                                var cowleyPORealizace =
                                    GetCowley(213,
                                        "realizuj",
                                        SqlSelect.GetFolderNumber(cowleyPOVystavObj.ResultSet[0]), true);
                                cowleyPORealizace.Initialize(cowleyPOVystavObj.ResultSet, this);
                                cowleyPORealizace.ParamsOK = true;
                                cowleyPORealizace.Run();
                            }

                            var skldId =
                                SqlSelect.GetAttributeInt32(213, cowleyPOVystavObj.ResultSet[0],
                                                            "sklad2", false, 0);
                            // Without sklad2 on the first result, the issued documents become the
                            // output; otherwise their items feed a further vystav_popt step.
                            if (skldId == 0)
                            {
                                ResultSet.AddRange(cowleyPOVystavObj.ResultSet);
                            }
                            else
                            {
                                // Overwrites rezRows with the item objects of all issued
                                // documents.
                                SqlSelect.GetInt32Array("select cislo_objektu from lcs.sk_polozka where " +
                                                        Format.ToSqlCondition(
                                                            cowleyPOVystavObj.ResultSet, "cislo_subjektu"),
                                                       ref rezRows);

                                //provedení požadavku popt na skladě
                                var cowleyVydPopt = GetCowley(213,
                                   "vystav_popt",
                                   SqlSelect.GetFolderNumber(cowleyPOVystavObj.ResultSet[0]), true);
                                cowleyVydPopt.Initialize(rezRows, this);
                                cowleyVydPopt.ParamsOK = true;
                                cowleyVydPopt.Run();


                                if (cowleyVydPopt.ResultSet.Count > 0)
                                {
                                    ResultSet.AddRange(cowleyVydPopt.ResultSet);
                                    // The popt results are added to ResultSet before realization.
                                    // As above, only the first document's stav decides whether all
                                    // are realized, and reservation runs in either case.
                                    if (SqlSelect.GetAttributeString(214, cowleyVydPopt.ResultSet[0], "stav", false, "") == "0")
                                        //je možné realizovat požadavek
                                    {
                                        var cowleyPOPopt = GetCowley(214,
                                            "realizuj",
                                            SqlSelect.GetFolderNumber(cowleyVydPopt.ResultSet[0]), true);
                                        cowleyPOPopt.Initialize(cowleyVydPopt.ResultSet, this);
                                        cowleyPOPopt.ParamsOK = true;
                                        cowleyPOPopt.Run();
                                    }
                                    //provedení rezervace k pozadavku popt
                                    var cowleyRezervacePopt = GetCowley(214,
                                        "rezervace_pop",
                                        SqlSelect.GetFolderNumber(cowleyVydPopt.ResultSet[0]), true);
                                    cowleyRezervacePopt.Initialize(cowleyVydPopt.ResultSet, this);
                                    cowleyRezervacePopt.ParamsOK = true;
                                    cowleyRezervacePopt.Run();
                                }

                            }

                        }

                        DbTransaction.Current.SetComplete();
                    }
                    catch (NrsException)
                    {
                        // Clears the whole ResultSet, including documents added for earlier
                        // records.
                        ResultSet.Clear();

                        if (DbTransaction.Current.IsNested) //toto se provadi pouze v Cowleyovi
                            throw;
                    }
                    finally
                    {
                        DbTransaction.Current.End();
                    }

                }
            }

        }
        //základní chování
        else
        {
            //vystavit prijmovy doklad na zaklade rezervaci Prijem_z_vyroby
            var cowleyPrijemProj = (SklPohybNavDokl)GetCowley(ClassNumber, "vystav_navaznou_prj", FolderNumber, true);
            // The basic path runs one receipt step over all selected records into popNav, then
            // fills production numbers and realizes what that returns.
            cowleyPrijemProj.Initialize(RecordNumbers, this);
            cowleyPrijemProj.typ_dokladu = "1";
            cowleyPrijemProj.TargetFolderNumber = popNav;
            cowleyPrijemProj.f_priprava_dat(false);
            cowleyPrijemProj.f_kontrola_pred_vystavenim(false);
            cowleyPrijemProj.ParamsOK = true;
            cowleyPrijemProj.Run();

            // When the step before issues no document, there is nothing to complete.
            if (cowleyPrijemProj.ResultSet.Count == 0)
                return;
            // The class and folder of the first result select the dotazeni_vyr_cisel step, which
            // then runs over all results.
            var cowleyVydPopt =
                GetCowley(SqlSelect.GetClassNumber(cowleyPrijemProj.ResultSet[0]),
                    "dotazeni_vyr_cisel",
                SqlSelect.GetFolderNumber(cowleyPrijemProj.ResultSet[0]), true);

            cowleyVydPopt.Initialize(cowleyPrijemProj.ResultSet, this);
            cowleyVydPopt.ParamsOK = true;
            cowleyVydPopt.Run();


            // Realization runs on the documents returned by the production-number step, not on the
            // receipts directly; if that step returns nothing, the run ends.
            if (cowleyVydPopt.ResultSet.Count == 0)
                return;
            var cowleyVydPoptRealizuj =
                GetCowley(SqlSelect.GetClassNumber(cowleyVydPopt.ResultSet[0]),
                    "realizuj",
                SqlSelect.GetFolderNumber(cowleyVydPopt.ResultSet[0]), true);

            cowleyVydPoptRealizuj.Initialize(cowleyVydPopt.ResultSet, this);
            cowleyVydPoptRealizuj.ParamsOK = true;
            cowleyVydPoptRealizuj.Run();
        }
    }
}

/*
 * Splits one stock item (an lcs.sk_polozka row) into several package rows, each with its own sarze
 * and/or uz_id1 record. Init rejects the run unless exactly one item is selected. That item must
 * have stav "0", no vyrobni_cislo, no uz_id1, and at least one tracking flag. InitDynamicPage
 * fills the single Master row with the item's quantity, and the item-change handlers keep the
 * Entries rows and novy_pocet_jednotka in step with pocet_baleni. On confirmation, CheckParams
 * warns if the split total differs and calls Rozdeleni. Rozdeleni then re-checks the item under a
 * row lock, creates the identifiers, and writes them onto the original entry and onto duplicates
 * of it in one transaction.
 */
using Noris.UI.DynamicPage_Data;
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.Srv.Extensions;
using Noris.Cyvelin.WMS.Stores;
using Noris.LCS.Base;
using Noris.LCS.Warehouse;
using Noris.Repo;
using Noris.Srv;
using Noris.UI;
using System.Collections.Generic;
using System.Data;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Rozděleovač položky na více obalů
    /// </summary>
    public class RozdeleniPoObalechCwl : NrsCowley
    {
        /// <summary>
        /// Datastore detailů zdrojové položky
        /// </summary>
        public Datastore EntriesDs;
        /// <summary>
        /// Datastore zdrojové položky
        /// </summary>
        public Datastore MasterDs;

        // Почва инициализация модуля до оздания обек;а и преди нанесянето конфигурационните данни
        // NrsCowley v4-версия.
        protected override void Init(InitEventArgs e)
        {
            // Later code reads only RecordNumbers[0], so any count other than one is reported as
            // an error.
            if (RecordNumbers.Count != 1)
                Message.Error("Funkce musí být spuštěna nad právě jednou položkou.");

            // The isnull calls take the tracking flags from the warehouse-specific stav_sk row
            // when one exists. Otherwise they fall back to the stock card's flags, because stav_sk
            // is only left-joined.
            string cmd = @"select top 1 p.stav, p.vyrobni_cislo, p.zdroj, p.sklad
, p.uz_id1
,isnull(ss.sledovat_sarze, kks.sledovat_sarze) sledovat_sarze
,isnull(ss.sledovat_uz_id1, kks.sledovat_uz_id1) sledovat_uz_id1
from lcs.sk_polozka p
join lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = p.zdroj
left outer join lcs.stav_sk ss on kks.cislo_subjektu = ss.zdroj and ss.sklad = p.sklad
where p.cislo_objektu = " + Format.ToSql(RecordNumbers[0]);
            DataRow r = SqlSelect.RetrieveDataRow(cmd);
            // A missing stav reads as the default "" and fails this check just as a realized item
            // does.
            if (Datastore.GetItemString(r, "stav", "") != "0")
                Message.Error("Položka příjemky již byla zrealizována.");
            if (Datastore.GetItemInt32(r, "vyrobni_cislo", 0) != 0)
                Message.Error("Položka příjemky již má navázanou šarži.");
            if (Datastore.GetItemInt32(r, "uz_id1", 0) != 0)
                Message.Error("Položka příjemky již má navázán už. identifikátor.");

            // Only the exact value "A" counts as tracked. Any other value, including null, leaves
            // the flag false.
            bool serial = "A" == Datastore.GetItemString(r, "sledovat_sarze");
            bool uzi = "A" == Datastore.GetItemString(r, "sledovat_uz_id1");
            if (!serial && !uzi)
                Message.Error("Vybraná položka nemá sledovanou šarži ani už. ident. 1.");
        }
        /// <summary>
        /// Algoritmus
        /// </summary>
        public void RozdeleniPoObalech()
        {
        }
        // Инициализация на динамична страница (за ръчна обработка на обекти)
        // Присъства при стартиране на обработката в режим 'ръчен', т.е.
        // FormMode>0.
        public override void InitDynamicPage(InitDynamicPageEventArgs e)
        {
            e.OnCloseQuery = true;

            // The fields are set here, and CheckParams, Rozdeleni and the item-change handlers use
            // them. The dynamic page must therefore be initialised before any of those run.
            EntriesDs = DataContainer.Datastores["Entries"];
            MasterDs = DataContainer.Datastores["Master"];

            // This is the only Master row, so every later Master access uses row 0.
            MasterDs.InsertRow();
            string cmd = @"select p.pocet_jednotka, p.zdroj zdroj, kks.reference_subjektu zdroj_refer, kks.nazev_subjektu zdroj_nazev,
p.jednotka, mj.reference_subjektu jednotka_refer, mj.nazev_subjektu jednotka_nazev
from lcs.sk_polozka p
left outer join lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = p.zdroj
left outer join lcs.merna_jednotka mj on mj.cislo_subjektu = p.jednotka
where p.cislo_objektu = " + Format.ToSql(RecordNumbers[0]);
            DataRow r = SqlSelect.RetrieveDataRow(cmd);
            // zdroj and jednotka are set as relations. RelationData tells the page which class
            // each of these columns refers to.
            MasterDs.DataContainer.SetRelation(MasterDs, 0, "zdroj", Datastore.GetItem<int?>(r, "zdroj"));
            MasterDs.DataContainer.SetRelation(MasterDs, 0, "jednotka", Datastore.GetItemInt32(r, "jednotka"));
            decimal mnozstvi = Datastore.GetItemDecimal(r, "pocet_jednotka");
            MasterDs.DataContainer.SetItem(MasterDs, 0, "pocet_jednotka", mnozstvi);
            // novy_pocet_jednotka starts equal to the original quantity, so confirming without a
            // split raises no mismatch question in CheckParams.
            MasterDs.DataContainer.SetItem(MasterDs, 0, "novy_pocet_jednotka", mnozstvi);
            MasterDs.Form.ItemFocus(0, "pocet_baleni");
        }
        public override void SetControlParams(NrsDynPageControl DPC)
        {
            // Row selection is turned off only on the Entries form; other controls keep their
            // settings.
            if (DPC is DataForm)
            {
                DataForm dfrm = (DataForm)DPC;
                if (dfrm.ControlId == "Entries")
                {
                    dfrm.EnableSelect = false;
                }
            }
        }

        /// <summary>
        /// Kontrola parametrů
        /// </summary>
        /// <param name="e"></param>
        protected override void CheckParams(CheckParamsEventArgs e)
        {
            // novy_pocet_jednotka is the sum of the Entries pocet values, kept by
            // _PrepocetPolozek. The original and new values are shown with format "0.######", so
            // 12.500000 displays as "12.5".
            decimal mnozstviPuvodni = MasterDs.GetItemDecimal(0, "pocet_jednotka");
            decimal mnozstviNove = MasterDs.GetItemDecimal(0, "novy_pocet_jednotka");

            if (mnozstviNove != mnozstviPuvodni)
                if (1 == ModalWindows.YesNo(0, Message.GetMessage("Rozddělené množství (%0) se liší od původního množství (%1) na položce.",
                    mnozstviNove.ToString("0.######"), mnozstviPuvodni.ToString("0.######")) + "\r\n" + Message.GetMessage("Chcete opravdu pokračovat?")))
                    Message.StopProcess();

            // The header number is read from the item's cislo_subjektu and passed on with the item
            // number.
            int doklad = SqlSelect.GetInt32("select cislo_subjektu from lcs.sk_polozka where cislo_objektu = " + Format.ToSql(RecordNumbers[0]));
            Rozdeleni(doklad, RecordNumbers[0]);
        }

        /// <summary>
        /// Rozdělení
        /// </summary>
        /// <param name="doklad"></param>
        /// <param name="polozka"></param>
        protected void Rozdeleni(int doklad, int polozka)
        {
            // End runs in finally on every path, and SetComplete is reached only when every step
            // before it succeeded. Any failure therefore ends the transaction without completing
            // it.
            try
            {
                DbTransaction.Current.Begin();

                // The validation from Init is repeated here with updlock and rowlock, so the item
                // cannot be changed by others between the check and the update inside this
                // transaction. The query also fetches the header number and its organizace.
                string cmd = @"select top 1 p.stav, p.vyrobni_cislo, p.zdroj, p.sklad, h.cislo_subjektu, h.organizace
, p.uz_id1
,isnull(ss.sledovat_sarze, kks.sledovat_sarze) sledovat_sarze
,isnull(ss.sledovat_uz_id1, kks.sledovat_uz_id1) sledovat_uz_id1
from lcs.sk_polozka p with (updlock, rowlock)
join lcs.sk_hlavicka h on h.cislo_subjektu = p.cislo_subjektu
join lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = p.zdroj
left outer join lcs.stav_sk ss on kks.cislo_subjektu = ss.zdroj and ss.sklad = p.sklad
where p.cislo_objektu = " + Format.ToSql(RecordNumbers[0]);
                DataRow r = SqlSelect.RetrieveDataRow(cmd);
                if (Datastore.GetItemString(r, "stav", "") != "0")
                    Message.Error("Položka příjemky již byla zrealizována.");
                if (Datastore.GetItemInt32(r, "vyrobni_cislo", 0) != 0)
                    Message.Error("Položka příjemky již má navázanou šarži.");
                if (Datastore.GetItemInt32(r, "uz_id1", 0) != 0)
                    Message.Error("Položka příjemky již má navázán už. identifikátor.");

                int zdrojPrijemky = Datastore.GetItemInt32(r, "cislo_subjektu");
                int kmenovacSarze = Datastore.GetItemInt32(r, "zdroj", 0);
                int skladId = Datastore.GetItemInt32(r, "sklad", 0);
                int? dodavatelId = Datastore.GetItem<int?>(r, "organizace");

                bool sledovatSarze = "A" == Datastore.GetItemString(r, "sledovat_sarze");
                bool sledovatUI1 = "A" == Datastore.GetItemString(r, "sledovat_uz_id1");
                int? sarzeId;
                int? orderId;
                // A non-empty header external sarze overrides every row's externi_sarze value.
                string externizarze = MasterDs.GetItemString(0, "externi_sarze_hlavicka", "");
                int roundType = WmsConfig.Current.poradac_sarzi;

                // The document is loaded by header number, and the entry to split is found by the
                // selected item's number.
                using (WhdInst wdi = (WhdInst)Noris.Srv.NrsInstance.GetInstance(210))
                {
                    wdi.Retrieve(zdrojPrijemky);
                    int row = wdi.Entries.FindRow("cislo_objektu=" + Format.ToDataExpression(RecordNumbers[0]));
                    if (row < 0)
                        Message.Error("Nepodařilo se dohledat položku příjemky.");

                    sarzeId = null;
                    orderId = null;
                    // The organizace taken from the header is passed to every GetSerialNumber
                    // call.
                    KeyValueList kvl = new KeyValueList(true);
                    kvl.Add("organizace", dodavatelId);
                    bool newSerial;
                    // With no package rows, the item keeps its quantity and receives one sarze
                    // and/or one uz_id1 record.
                    if (EntriesDs.RowCount() == 0)
                    {
                        if (sledovatSarze)
                            sarzeId = Noris.Cyvelin.Srv.Globals.GetSerialNumber("", externizarze, kmenovacSarze, roundType, "S", true, out newSerial, 0, 0, kvl);
                        // The record created here links zdroj, dodavatel and sarze. Its sarze is
                        // null when the item tracks only uz_id1.
                        if (sledovatUI1)
                            using (INrsInstance insOrder = NrsInstance.GetInstance(22351, 22300))
                            {
                                insOrder.Reset();
                                insOrder.DataContainer.SetRelation(insOrder.Master, 0, "zdroj", kmenovacSarze);
                                insOrder.DataContainer.SetRelation(insOrder.Master, 0, "dodavatel", dodavatelId);
                                insOrder.DataContainer.SetRelation(insOrder.Master, 0, "sarze", sarzeId);
                                insOrder.Update();
                                orderId = insOrder.RecordNumber;
                            }

                        wdi.DataContainer.SetRelation(wdi.Entries, row, "vyrobni_cislo", sarzeId);
                        wdi.DataContainer.SetRelation(wdi.Entries, row, "uz_id1", orderId);
                    }
                    else
                    {
                        // Rows with the same external sarze text share one sarzeId. For texts A,
                        // B, A, GetSerialNumber runs twice and the third row reuses the first id;
                        // when the header value is set, all rows share one id.
                        Dictionary<string, int> sarzeMap = new Dictionary<string,int>();
                        for (int i = 0; i < EntriesDs.RowCount(); i++)
                        {
                            if (sledovatSarze)
                            {
                                string sarze = externizarze;
                                if (string.IsNullOrEmpty(sarze))
                                    sarze = EntriesDs.GetItemString(i, "externi_sarze", "");
                                if (sarzeMap.ContainsKey(sarze))
                                    sarzeId = sarzeMap[sarze];
                                else
                                {
                                    sarzeId = Noris.Cyvelin.Srv.Globals.GetSerialNumber("", sarze, kmenovacSarze, roundType, "S", true, out newSerial, 0, 0, kvl);
                                    sarzeMap.Add(sarze, sarzeId.Value);
                                }
                            }
                            // A separate uz_id1 record is created for each row, carrying that
                            // row's pocet and the Master unit.
                            if (sledovatUI1)
                                using (INrsInstance insOrder = NrsInstance.GetInstance(22351, 22300))
                                {
                                    insOrder.Reset();
                                    insOrder.DataContainer.SetRelation(insOrder.Master, 0, "zdroj", kmenovacSarze);
                                    insOrder.DataContainer.SetRelation(insOrder.Master, 0, "dodavatel", dodavatelId);
                                    insOrder.DataContainer.SetRelation(insOrder.Master, 0, "sarze", sarzeId);
                                    insOrder.DataContainer.SetItem(insOrder.Master, 0, "pocet_jednotka", EntriesDs.GetItemDecimal(i, "pocet", 0));
                                    insOrder.DataContainer.SetRelation(insOrder.Master, 0, "merna_jednotka", MasterDs.GetItemInt32(0, "jednotka", 0));
                                    insOrder.Update();
                                    orderId = insOrder.RecordNumber;
                                }
                            // Row 0 overwrites the original entry's identifiers and quantity.
                            // Every later row becomes a DuplicateEntry copy of that entry, with
                            // its own values set.
                            if (i == 0)
                            {
                                wdi.DataContainer.SetRelation(wdi.Entries, row, "vyrobni_cislo", sarzeId);
                                wdi.DataContainer.SetRelation(wdi.Entries, row, "uz_id1", orderId);
                                wdi.DataContainer.SetItem(wdi.Entries, row, "pocet_jednotka", EntriesDs.GetItemDecimal(i, "pocet", 0));
                            }
                            else
                            {
                                int entry = Noris.Cyvelin.Srv.Globals.DuplicateEntry(wdi, row);
                                wdi.DataContainer.SetRelation(wdi.Entries, entry, "vyrobni_cislo", sarzeId);
                                wdi.DataContainer.SetRelation(wdi.Entries, entry, "uz_id1", orderId);
                                wdi.DataContainer.SetItem(wdi.Entries, entry, "pocet_jednotka", EntriesDs.GetItemDecimal(i, "pocet", 0));
                            }
                        }
                    }
                    // A single Update saves the original entry and all duplicates together.
                    wdi.Update();
                }

                DbTransaction.Current.SetComplete();
            }
            catch (NrsException)
            {
                // The exception is rethrown unchanged, and finally still ends the transaction
                // without SetComplete.
                throw;
            }
            finally
            {
                DbTransaction.Current.End();
            }
        }

        // Обработка на съобщение за промяна на данни в полето
        // NrsCowley v4-версия.
        protected override void ItemChangedBefore(ItemChangedEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "pocet":
                    // The empty-text check comes first, so the cast to decimal only runs when a
                    // value was entered.
                    if (string.IsNullOrWhiteSpace(e.NewValue) || (decimal)e.NewDbValue <= decimal.Zero)
                        Message.Error("Počet musí být větší než nula.");
                    break;
                case "pocet_baleni":
                    // pocet_baleni is cast to int, unlike pocet, which is a decimal.
                    if (string.IsNullOrWhiteSpace(e.NewValue) || (int)e.NewDbValue <= 0)
                        Message.Error("Počet balení musí být větší než nula.");
                    break;
            }
        }
        protected override void ItemChangedAfter(ItemChangedEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "externi_sarze_hlavicka":
                    // When the header external sarze is set, the per-row externi_sarze column is
                    // hidden, because Rozdeleni ignores those row values.
                    if (string.IsNullOrWhiteSpace(e.NewValue))
                        EntriesDs.Form.ColumnInvisible("externi_sarze", false);
                    else
                        EntriesDs.Form.ColumnInvisible("externi_sarze", true);
                    break;
                case "pocet_baleni":
                    int pocetBaleni = MasterDs.GetItemInt32(e.ActualRow, "pocet_baleni");
                    // A value of 1 or less takes the else branch, which removes every row and
                    // restores the original quantity.
                    if (pocetBaleni > 1)
                    {
                        // musím vytvořit obalů a změnit počty jednotek
                        
                        if (EntriesDs.RowCount() == 0)
                        {
                            // The quantity is divided evenly and any rounding difference goes to
                            // the last row, so the rows sum exactly to the original. For 10 units
                            // in 3 packages, if RoundQuantity gives 3.33, the last row gets 3.33 +
                            // 0.01 = 3.34.
                            decimal mnozstvi = MasterDs.GetItemDecimal(0, "pocet_jednotka");
                            decimal pocetObalu = Noris.LCS.Base.Globals.RoundQuantity(mnozstvi / pocetBaleni);
                            decimal zaokroudleniOstatek = mnozstvi - pocetObalu * pocetBaleni;

                            for (int i = 0; i < pocetBaleni; i++)
                            {
                                int r = EntriesDs.InsertRow();
                                EntriesDs.SetItem(r, "pocet", pocetObalu);
                            }

                            EntriesDs.SetItem(EntriesDs.RowCount() - 1, "pocet", EntriesDs.GetItemDecimal(EntriesDs.RowCount() - 1, "pocet") + zaokroudleniOstatek);
                        }
                        else
                        {
                            // Existing rows keep their entered pocet values, and added rows start
                            // at 0 for the user to fill in.
                            if (pocetBaleni > EntriesDs.RowCount())
                            {
                                for (int i = EntriesDs.RowCount(); i < pocetBaleni; i++)
                                {
                                    int r = EntriesDs.InsertRow();
                                    EntriesDs.SetItem(r, "pocet", 0);
                                }
                            }
                            else
                            {
                                // Rows are removed from the end backwards, so the indexes still to
                                // be deleted stay valid.
                                for (int i = EntriesDs.RowCount() - 1; i >= pocetBaleni; i--)
                                {
                                    EntriesDs.DeleteRow(i);
                                }
                            }
                        }

                        EntriesDs.Form.ItemFocus(0, "pocet");
                        // The header total is recomputed after rows were added or removed.
                        _PrepocetPolozek();
                    }
                    else
                    {
                        // smažu detail a prenastavm hlavičku
                        EntriesDs.DeleteFiltered("1=1");
                        // Without a split, the target quantity returns to the item's original
                        // pocet_jednotka.
                        MasterDs.SetItem(0, "novy_pocet_jednotka", MasterDs.GetItem<decimal?>(0, "pocet_jednotka"));
                    }
                    break;
                case "pocet":
                    _PrepocetPolozek();
                    break;
            }
        }

        /// <summary>
        /// Sums pocet over all Entries rows into novy_pocet_jednotka; with no rows the total is 0.
        /// </summary>
        private void _PrepocetPolozek()
        {
            decimal novyPocetJed = 0;
            for (int i = 0; i < EntriesDs.RowCount(); i++)
            {
                novyPocetJed += EntriesDs.GetItemDecimal(i, "pocet");
            }
            MasterDs.SetItem(0, "novy_pocet_jednotka", novyPocetJed);
        }

        /// <summary>
        /// Maps the Master relation columns zdroj and jednotka to the class numbers the page uses
        /// to look up their values.
        /// </summary>
        protected override void RelationData(RelationDataEventArgs e)
        {
            switch (e.RelationColumnName)
            {
                case "zdroj": e.ClassNumber = 343; break;
                case "jednotka": e.ClassNumber = 342; break;
            }
        }
    }
}

/*
 * Recycles each selected shipment in its own transaction. The shipment is duplicated into a new
 * record in state 20 with the cancel and handover dates and the name cleared, and the copy is
 * linked back to the original. The original is set to state 50, and if it was in state 20 it is
 * first removed from Balíkobot. Optionally, document relations are moved from the old shipment to
 * the new one by direct SQL updates. The copy is registered with Balíkobot when wms_balikobot is
 * set, and labels are printed when tisk_stitku is YES. Each new shipment number goes into the
 * ResultSet.
 */
using Noris.LCS.Warehouse;
using Noris.Repo;
using Noris.Srv;
using Noris.UI.DataForm;
using System;

namespace Noris.Cyvelin.WMS
{
    // ID ZA 23646
    class RecyklaceZasilkyCwl:NrsCowley
    {
        #region Parameters

        protected override void Init(InitEventArgs e)
        {
        }

        protected override void CheckParams(CheckParamsEventArgs e)
        {
            // A printer is required only when label printing is on. A value that is blank or only
            // whitespace counts as missing.
            if (Params.GetItemString(0, "tisk_stitku") == Flag.YES
                && String.IsNullOrWhiteSpace(Params.GetItemString(0, "tiskarna")))
            {
                Message.Error("GatWMS022986"); // Je třeba zadat tiskárnu, když máte nastaveno automatické tisknutí štítků.
            }
        }

        protected override void FormCodeTable(object dataForm, UI.DataForm.CodeTableEventArgs e)
        {
            WmsGlobals.FillPrinters(e);
        }

        #endregion

        #region Method entry-poin

        /// <summary>
        /// Vytvoří kopii záásilky a navaže ji místo původní zásilky.
        /// </summary>
        public void RecyklaceZasilky()
        {
            // One transaction per shipment. When outermost, a failure in one shipment is absorbed,
            // and the loop goes on with the next one.
            for (int i = 0; i < RecordNumbers.Count; i++)
            {
                try
                {
                    DbTransaction.Current.Begin();

                    _RecyklaceZasilkySingle(RecordNumbers[i]);

                    DbTransaction.Current.SetComplete();
                }
                catch (NrsException)
                {
                    if (DbTransaction.Current.IsNested)
                    {
                        throw;
                    }
                }
                finally
                {
                    DbTransaction.Current.End();
                }
            }
        }

        #endregion

        #region Private methods - RecyklaceZasilkySingle()

        /// <summary>
        /// Vytvoří kopii záásilky a navaže ji místo původní zásilky.
        /// </summary>
        private void _RecyklaceZasilkySingle(int zasilka)
        {

            // Two instances of the same class are used. zasilkaInst becomes the copy and
            // wmsZasilkaInst holds the original; the cast gives access to
            // BalikobotOdebraniZasilky.
            using (INrsInstance zasilkaInst = NrsInstance.GetInstance(22351))
            {
                using (WmsZasilkaInst wmsZasilkaInst = (WmsZasilkaInst)NrsInstance.GetInstance(22351))
                {
                    // The copy is made before the state check, but nothing is saved until both
                    // Update calls, so a rejected state stops before any write here.
                    zasilkaInst.Duplicate(zasilka);

                    wmsZasilkaInst.Retrieve(zasilka);

                    int stavZasilky = wmsZasilkaInst.Master.GetItemInt32(0, "stav_zasilky");
                    // Accepted states are 20 to 39. For example, 30 passes, while 19 and 40 are
                    // rejected.
                    if (stavZasilky >= 40 || stavZasilky < 20)
                        Message.Error("GatWMS022987", Noris.Srv.EditStyles.GetDisplayValue("stav_zasilky_wms", stavZasilky));

                    zasilkaInst.DataContainer.SetItem(zasilkaInst.Master, 0, "stav_zasilky", 20); // Přidané
                    zasilkaInst.Master.SetNull(0, "datum_stornovani");
                    zasilkaInst.Master.SetNull(0, "datum_predani");
                    zasilkaInst.Name = string.Empty;

                    // Links the copy to the original through relation 23590.
                    zasilkaInst.MasterRelations.AddRelation(23590, zasilka);

                    if (stavZasilky == 20) // V stavu vytisknuto
                        wmsZasilkaInst.BalikobotOdebraniZasilky(); // Zrušení v Balíkobotu
                    wmsZasilkaInst.DataContainer.SetItem(wmsZasilkaInst.Master, 0, "stav_zasilky", 50);
                    // The original is saved inside the inner using, before the copy.
                    wmsZasilkaInst.Update();
                }

                zasilkaInst.Update();
                // The new record number exists only after the copy's Update.
                int novaZasilka = zasilkaInst.RecordNumber; // Číslo nové zásilky.

                if (Params.GetItemString(0, "prevazat_doklady") == Flag.YES)
                {
                    // These SQL updates bypass the instance layer. Rows of relations 22721 and
                    // 22431 that point at the old shipment are repointed to the new one, and so
                    // are objektsubjekt rows of relations 22722 and 22432.
                    string sql =
                        @"update lcs.vztahysubjektu set cislo_vztaz_subjektu = " + Format.ToSql(novaZasilka) +
                        " where cislo_vztahu in (22721,22431) and cislo_vztaz_subjektu = " + Format.ToSql(zasilka); // Nastaveni na novou zasilku i v pripade ze je izolovana

                    SqlSelect.ExecuteNonQuery(sql);

                    sql =
                        @"update lcs.objektsubjekt set cislo_subjektu = " + Format.ToSql(novaZasilka) +
                        " where cislo_vztahu in (22722,22432) and cislo_subjektu = " + Format.ToSql(zasilka); // Nastaveni na novou zasilku i v pripade ze je izolovana

                    SqlSelect.ExecuteNonQuery(sql);
                }

                ResultSet.Add(novaZasilka);

                // The value is read from the new shipment. A value of 0 or null skips registration
                // with Balíkobot.
                int balikobot = zasilkaInst.Master.GetItemInt32(0, "wms_balikobot");
                if (balikobot > 0)
                {
                    UzavreniZasilkyCwl.BalikobotAdd(zasilkaInst, balikobot);
                }

                // A second save runs only if BalikobotAdd left changes on the copy.
                if (zasilkaInst.HasChanges)
                    zasilkaInst.Update();

                if (Params.GetItemString(0, "tisk_stitku") == Flag.YES)
                {
                    string classTable = Classes.GetInfo(1495).MasterTableUDA;
                    // The template comes from relation 23409 on the shipment's transport kind.
                    // isnull turns a missing relation into 0, and 0 prints nothing.
                    string sqlSablona = @"SELECT isnull(vs.cislo_vztaz_subjektu, 0) sablona FROM lcs.wms_zasilka_22 z " +
                    @"LEFT OUTER JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 23409 and vs.cislo_subjektu = z.druh_prepravy " +
                    @"LEFT OUTER JOIN " + classTable + " uda ON uda.cislo_subjektu = z.druh_prepravy " +
                    "WHERE z.cislo_subjektu = " + Format.ToSql(zasilkaInst.RecordNumber);

                    int sablonaStitku = SqlSelect.GetInt32(sqlSablona);
                    if (sablonaStitku > 0)
                        WmsGlobals.TiskDokladu(this, new Int32Array(zasilkaInst.RecordNumber), sablonaStitku,
                                        Params.GetItemString(0, "tiskarna"), Params.GetItemInt32(0, "pocet_kopie", 1), null, true, zasilkaInst.Master.GetItemInt32(0, "sklad", 0));

                    // tisk BB štítku
                    string bb_label_url = SqlSelect.GetAttributeString(22351, novaZasilka, "bb_label_url", Repo.Classes.AttributeTypes.String);
                    // The Balíkobot label is printed only when a label URL, a printer and at least
                    // one copy are set; copies default to 1.
                    if (!string.IsNullOrEmpty(bb_label_url))
                    {
                        string tiskarna = this.Params.GetItemString(0, "tiskarna", "");

                        if (!string.IsNullOrEmpty(tiskarna))
                        {
                            int kopie = this.Params.GetItemInt32(0, "pocet_kopie", 1);

                            if (kopie > 0)
                            {
                                string message = Message.GetMessage("GatWMS023277");
                                UzavreniZasilkyCwl.TiskBbStitku(bb_label_url, tiskarna, kopie, message, zasilkaInst.Master.GetItemInt32(0, "sklad", 0));
                            }
                        }
                    }
                }
            }
        }
    }

    #endregion
}

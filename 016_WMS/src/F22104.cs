/*
 * Keeps a WMS document whose source documents are picked in a multi-select dialog, shown on an
 * info tab and a grid tab. _GetDocuments opens FMultiSelect with 211 as PAR_TRIDA, and
 * _Selector_OnItemSelectBefore refuses rows already packed or with a delivery address different
 * from the first chosen row. The selection is stored as relations when the document is created and
 * each time the grid button is used. RealizeCheck creates a shipment from the first source
 * document and links it to the document.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.SqlTypes;
using Base;
using Message = Base.Message;
using XmlCommunicator;

namespace WMS
{
    class F22104 : FFunction
    {
        #region atributy a vlastnosti

        private InfoTabPage _InfoPage;
        private GridTabPage _DocumentsPage;

        /// <summary>
        /// Row of the reference document that later additions must match on dodaci_adresa; cleared
        /// at each _GetDocuments call and when the last item is removed.
        /// </summary>
        private DataRow _MasterRequistion = null;
        /// <summary>
        /// A single Retrieve is reused for every lookup, with the vydejka parameter added again
        /// before each RetrieveDT.
        /// </summary>
        Retrieve _DodaciAdresa = new Retrieve("dodaci_adresa");
        #endregion

        #region konstruktor
        public F22104(FunctionInfo fi, Hashtable param)
            : base(fi, param)
        {
        }
        #endregion

        #region funkce

        protected override void AddControls()
        {
            this._InfoPage = new InfoTabPage("Info", 0);
            this._InfoPage.SuspendLayout();
            TabControl.TabPages.Add(this._InfoPage);

            this._InfoPage.ResumeLayout(false);
            TabControl.TabPages.Add(this._DocumentsPage = new GridTabPage(Message.GetMessage("Výdejky"), 1));
            this._DocumentsPage.SuspendLayout();

            WmsButton btn = new WmsButton(Message.GetMessage("Přidat/Odebrat"));
            btn.Click += new EventHandler(this._Btn_EditDoc_Click);
            this._DocumentsPage.AddButtons(btn);
            this._DocumentsPage.ResumeLayout(false);
        }

        protected override bool ShowStornoOnClosing()
        {
            return true;
        }

        /// <summary>
        /// Runs the selector with the grid's current values, saves the resulting relations into the
        /// existing document, and refreshes the document args and grid only when the save succeeds;
        /// errors go through CatchEx.
        /// </summary>
        void _Btn_EditDoc_Click(object sender, EventArgs e)
        {
            try
            {
                Globals.DokladWMSArgs args = new Globals.DokladWMSArgs();
                args.DokladWMS = DokladWMSArgs.DokladWMS;
                args.FunkceWMS = DokladWMSArgs.FunkceWMS;
                args.PodkladoveDoklady.AddRelations(this._GetDocuments(this._DocumentsPage.GetValues()));
                int doklad;
                if (Globals.InsertUpdateDokladWMS(args, out doklad))
                {
                    DokladWMSArgs.Refresh();
                    RefreshTabPage(this._DocumentsPage);
                }
            }
            catch (Exception exc)
            {
                exc.CatchEx();
            }
        }

        protected override int CreateNewWmsDocument(Globals.DokladWMSArgs dokladArgs)
        {
            dokladArgs.PodkladoveDoklady.AddRelations(this._GetDocuments(null));
            return Globals.InsertUpdateDokladWMS(dokladArgs);
        }

        /// <summary>
        /// Uses PodkladoveDoklady[0], so at least one source document is required; an existing
        /// Zasilka record is deleted before the new shipment is stored, and the result of that save
        /// is returned.
        /// </summary>
        protected override bool RealizeCheck()
        {
            F22102.ZasilkaCreateInfo createZasilka = new F22102.ZasilkaCreateInfo(
                                        DokladWMSArgs.PodkladoveDoklady[0].Value, 211, 0);
            createZasilka.KontrolaDopravy = false;

            F22102.VytvorNovouZasilku(ref createZasilka);

            // smazat zbyklou zasilku v dok_zasilko
            if (!DokladWMSArgs.Zasilka.IsNull)
                XML.Delete(new Record(22236, DokladWMSArgs.Zasilka.Value));

            // dokladu pridat odkaz na zasilku
            int newDok;
            return Globals.InsertUpdateDokladWMS(new Globals.DokladWMSArgs()
            {
                DokladWMS = DokladWMSArgs.DokladWMS,
                FunkceWMS = DokladWMSArgs.FunkceWMS,
                Zasilka = createZasilka.Zasilka
            },
            out newDok);
        }
        #endregion

        /// <summary>
        /// Each selected object is converted to Int32 into the returned list; the selector is
        /// disposed by the using block after the selection is read.
        /// </summary>
        private List<SqlInt32> _GetDocuments(ArrayList vybrano)
        {
            FMultiSelect.FCreateConfig createConfig = new FMultiSelect.FCreateConfig(this.Finfo, PAR_PODKLAD);
            createConfig.ConfigXmlRun.Documents.Add(vybrano);
            createConfig.ConfigXmlRun.UserDataParams.AddParameter(PAR_TRIDA, 211);
            using (FMultiSelect selector = new FMultiSelect(createConfig))
            {
                this._MasterRequistion = null;
                selector.OnItemSelectBefore += new FMultiSelect.OnItemSelectedHandler(this._Selector_OnItemSelectBefore);

                ArrayList selected = selector.GetDocuments();
                List<SqlInt32> retList = new List<SqlInt32>();
                foreach (object o in selected)
                {
                    retList.Add(Convert.ToInt32(o));
                }
                return retList;
            }
        }

        private void _Selector_OnItemSelectBefore(FMultiSelect sender, ref FMultiSelect.ItemMovedArgs e)
        {
            // validace výdejek, jsou stejných dodacích adres a jsou nezabalené
            if (e.MoveDirection == FMultiSelect.MoveDirection.Add)
            {
                this._DodaciAdresa.AddParameter("vydejka", e.RowToMove[0]);
                DataRow row = this._DodaciAdresa.RetrieveDT().Rows[0];
                // Any zabaleno value other than N refuses the row. The first accepted row becomes
                // the reference, unless e.SourceItems already has entries, in which case the
                // reference is loaded from its first entry.
                if (row["zabaleno"].ToString() != "N")
                {
                    Message.Error("Doklad byl již zabalen.");
                    e.MoveItem = false;
                }
                else
                {
                    if (this._MasterRequistion == null)
                    {
                        if (e.SourceItems.Count > 0)
                        {
                            this._DodaciAdresa.AddParameter("vydejka", e.SourceItems[0]);
                            this._MasterRequistion = this._DodaciAdresa.RetrieveDT().Rows[0];
                        }
                        else
                        {
                            this._MasterRequistion = row;
                            return;
                        }       
                    }

                    if (!this._MasterRequistion["dodaci_adresa"].Equals(row["dodaci_adresa"]))
                    {
                        Message.Error("Dodací adresa {0} se liší od dodací adresy {1} již vybraných záznamů.",
                                      row["dodaci_adresa_nazev"],
                                      this._MasterRequistion["dodaci_adresa_nazev"]);
                        e.MoveItem = false;
                    }
                }
            }
            else
            {
                // When e.SourceItems has exactly one entry on removal, the reference is cleared so
                // the next addition sets a new one.
                if (e.SourceItems.Count == 1)
                    this._MasterRequistion = null;
            }
        }
    }
}

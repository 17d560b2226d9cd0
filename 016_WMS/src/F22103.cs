/*
 * Shows a grid of shipments (Zásilky) and closes the chosen one, triggered either by the Uzavři
 * button or by double-click/Enter on a row. Closing first runs two check queries, and if either
 * returns rows the user is asked to confirm. It then sends the shipment id, with selected
 * configuration parameters, to server function 22601 and reloads the grid.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;

using Base;
using Message = Base.Message;
using XmlCommunicator;


namespace WMS
{
    class F22103 : FFunction
    {
       #region "Controls"
        private WmsButton _BtnUzavri;
        private GridTabPage _TabZasilky;
        #endregion

        #region "Methods"
        public F22103(FunctionInfo fi, Hashtable ht) : base(fi, ht) {
        }

        /// <summary>
        /// Layout is suspended while the handler and the button are attached, then resumed once
        /// without forcing a layout pass.
        /// </summary>
        protected override void AddControls() {
            TabControl.TabPages.Add(_TabZasilky = new GridTabPage(Message.GetMessage("Zásilky"), 0));
            _TabZasilky.SuspendLayout();

            _TabZasilky.DoubleClickEnterKeyDownEvent += new GridTabPage.DoubleClickEnterKeyDownEventHandler(_TabZasilky_DoubleClickEnterKeyDownEvent);

            _BtnUzavri = new WmsButton(Message.GetMessage("Uzavři"));
            _BtnUzavri.Click += new EventHandler(_BtnUzavri_Click);

            _TabZasilky.AddButtons(_BtnUzavri);
            _TabZasilky.ResumeLayout(false);
        }
        #endregion

        #region "Event"
        private void _TabZasilky_DoubleClickEnterKeyDownEvent(GridTabPage sender, int value) {
            _Uzavri(value);
        }

        private void _BtnUzavri_Click(object sender, EventArgs e) {
            // A CurrentValue of 0 or less means no shipment is selected, so nothing happens.
            int Zasilka = _TabZasilky.CurrentValue;
            if (Zasilka > 0)
                _Uzavri(Zasilka);
        }

        private void _Uzavri(int CisloZasilky) {
            try {
                Retrieve retrieve = new Retrieve("kontrola_vydejky_nebalene");
                retrieve.AddParameter("zasilka", CisloZasilky);
                DataTable dtData = retrieve.RetrieveDT();
                // Any row here means related dispatch notes are still unpacked. Any answer other
                // than the first button (index 0) cancels the close.
                if (dtData.Rows.Count > 0) {
                    string str;
                    str = Message.GetMessage("K některé výdejce existují související dosud nebalené výdejky.");
                    str += Message.GetMessage(" Přejete si pokračovat?");
                    if (QuestionForm.Show(Message.AnoNe, 0, str) != 0) {
                        CisloZasilky = 0;
                        return;
                    }
                }
                
                retrieve = new Retrieve("kontrola_uzavreni_zasilky");
                retrieve.AddParameter("zasilka", CisloZasilky);
                dtData = retrieve.RetrieveDT();
                if (dtData.Rows.Count > 0) {
                    string str = Message.GetMessage("K zásilce jsou navázané výdejky, které nejsou kompletně zabalené: ");
                    // Each row's first column is appended with a trailing comma; for example, rows
                    // 101 and 102 give "…: 101,102, Přejete si pokračovat?".
                    for (int i = 0; i < dtData.Rows.Count; i++) {
                        str += dtData.Rows[i][0].ToString() + ",";
                    }
                    str += Message.GetMessage(" Přejete si pokračovat?");
                    if (QuestionForm.Show(Message.AnoNe, 0, str) != 0) {
                        CisloZasilky = 0;
                        return;
                    }
                }
                
                string[] Parametry = new string[] { "tiskarna",
                    "sablona_vydejka", "sablona_faktura", "sablona_zapujcka",
                    "generovat_fakturu_vyraz", "poradac_faktur_vyraz",
                    "pocet_kopii_vydejka", "pocet_kopii_faktura", "pocet_kopii_zapujcka"
                                                    };
                XMLRunArgs RunArg = new XMLRunArgs();
                // Only the listed parameters that are defined for this function are forwarded,
                // under the same names.
                foreach (string PName in Parametry) {
                    if (Params.Exists(PName))
                        RunArg.Parametry.Add(PName, Params.Value(PName));
                }
                RunArg.FunctionID = 22601;
                RunArg.ClassID = 22236;
                RunArg.SubjectID.Add(CisloZasilky);
                XmlResult res;
                XML.RunFunction(RunArg, out res);
                // The grid is reloaded after the run so the closed shipment's new state shows. On
                // an error this step is skipped and the error is reported instead.
                RefreshTabPage(_TabZasilky);
            }
            catch (Exception exc) {
                Globals.CatchEx(exc, null);
            }
        }
        #endregion   
    }
}

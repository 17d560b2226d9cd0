using Noris.Srv;
using System;
using Noris.UI.DataForm;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Rozšíření pro třídu LCS.Manufacturing.Workplace
    /// </summary>
    public class WorkplaceCE : INrsClassExtender
    {
        /// <summary>
        /// Objekt instance
        /// </summary>
        private WeakReference<NrsInstance> _InstWeakReference;

        /// <summary>
        /// nrs instance
        /// </summary>
        private NrsInstance _Inst
        {
            get
            {
                NrsInstance mainDs;
                return _InstWeakReference.TryGetTarget(out mainDs) ? mainDs : null;
            }
        }

        /// <summary>
        /// požívá se k registraci povinných událostí
        /// </summary>
        /// <param name="sender">Odesílatel událostí</param>
        /// <param name="e">parametry</param>
        public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
        {
            var inst = sender as NrsInstance;
            if (inst is null)
                return;

            _InstWeakReference = new WeakReference<NrsInstance>(inst);
            // The printer list is filled each time the form asks for the code table of a matching
            // field.
            _Inst.FormCodeTableEvent += _Inst_FormCodeTableEvent; ;
        }

        /// <summary>
        /// Událost pro načtení seznamu všech Windows tiskáren v systému
        /// </summary>
        private void _Inst_FormCodeTableEvent(object sender, CodeTableEventArgs e)
        {
        string actualItem = e.ActualItem;
            switch (actualItem)
            {
            
              // All three spellings of the label-printer field are matched, whichever form the
              // code-table request uses for the name.
              case "lcs.uda_workplace.tiskarna_stitku" :
              case "lcs_uda_workplace_tiskarna_stitku" :
              case "tiskarna_stitku" :
              
                    // Zjištění všech systémových tiskáren
                    var insPrinters = System.Drawing.Printing.PrinterSettings.InstalledPrinters;                   

                    // These are printers installed on the machine that runs this code, each added
                    // with the same value as code and text.
                    foreach (string printer in insPrinters)
                        e.CodeTable.AddCodeTableItem(printer, printer, true);
                    
                    break;

                default:
                    break;
            }
        }
    }
}

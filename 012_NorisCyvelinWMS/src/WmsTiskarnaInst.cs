/*
 * Printer record (class 22307). The tiskarna item lists the printers installed on the computer
 * where this code runs. Renaming an already saved record first asks a yes/no question.
 */
using Noris.Srv;
using System.Drawing.Printing;
using Noris.UI.DataForm;
using Noris.LCS.Base;

namespace Noris.Cyvelin.WMS
{
    internal class WmsTiskarnaInst : NrsInstance
    {
        public const int CisloTridy = 22307;

        /// <summary>
        /// Naplní nabídku tiskárny nainstalovanými tiskárnami
        /// </summary>
        protected override void FormCodeTable(object dataForm, CodeTableEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "tiskarna":
                    // Each printer name serves as both value and text of the code-table item.
                    PrinterSettings.StringCollection printers = PrinterSettings.InstalledPrinters;

                    foreach (string item in printers)
                        e.CodeTable.AddCodeTableItem(item, item, true);
                    break;
            }
        }


        protected override void ItemChangedBefore(ItemChangedEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "nazev_subjektu":
                    // Only saved records ask; a new record can be named freely.
                    if (this.RecordNumber > 0)
                    {
                        int value = ModalWindows.YesNo(0, Message.GetMessage("GatWMS022442"));
                        // Any nonzero answer stops the process, so the name change is not applied.
                        if (value != 0)
                            Message.StopProcess();
                    }
                    break;
            }
        }

    }
}

/*
 * Creates the number of new records given in the "pocet_zaznamu" parameter, in the cowley's own
 * class and folder, optionally giving each the name from "nazev_subjektu". It collects their
 * numbers in the result set and shows a progress bar the user can interrupt.
 */
using System;


using Noris.LCS.Base;



using Noris.Srv;

using Noris.Cyvelin.Srv;

namespace Noris.Cyvelin.Torrador
{
    public class GenerujZaznamyCwl : NrsCowley
    {
        protected override void Init(InitEventArgs e)
        {
            this.UseProgress = true;
        }

        protected override void CheckParams(CheckParamsEventArgs e)
        {
            // A missing parameter reads as the default 0, so an empty value is rejected here along
            // with zero and negative counts.
            if (this.Params.GetItemInt32(0, "pocet_zaznamu", 0) < 1)
                Message.Error("Musí být zadán kladný počet záznamů k vygenerování.");
        }

        public void GenerujZaznamy()
        {
            int pocet = this.Params.GetItemInt32(0, "pocet_zaznamu", 0);
            this.Progress.Init(0, pocet, true);

            string nazev = this.Params.GetItemString(0, "nazev_subjektu");
            using (INrsInstance instance = NrsInstance.GetInstance(this.ClassNumber, this.FolderNumber))
            {
                for (int i = 0; i < pocet; i++)
                {
                    // One instance is reused for every pass, so Reset clears it before each new
                    // record; otherwise Update would save the previously created record again.
                    instance.Reset();
                    if (!string.IsNullOrEmpty(nazev)) instance.Name = nazev;
                    instance.Update();

                    this.ResultSet.Add(instance.RecordNumber);

                    // DoProgressRelative returning true is treated as a user cancel. The error
                    // ends the loop after the records already updated.
                    if (this.Progress.DoProgressRelative(1))
                        Message.Error("Generování záznamů bylo přerušeno uživatelem.");
                }
            }
        }
    }
}

/*
 * Overrides DuplicateAfter so that the "datum" value in row 0 of Master is moved one day later.
 */
using Noris.Srv;
using System;

namespace Noris.Cyvelin.Srv
{
    public class OdchylkyPracDniInst : NrsInstance
    {
        public const Int32 CisloTridy = 22632;
        protected override void DuplicateAfter(DuplicateEventArgs e)
        {
            DateTime datum = Master.GetItemDateTime(0, "datum");

            // AddDays rolls over month and year ends.
            datum = datum.AddDays(1);

            Master.SetItem(0, "datum", datum);
        }
    }
}

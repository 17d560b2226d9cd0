/*
 * Shows hour amounts from 0:15 to 7:30 in quarter-hour steps and returns the chosen one to the
 * calling form under flow key VyberHodin. The constructor builds the browse and fills it through
 * _NaplnHodiny. ZpracujUdalostBody closes the form on row selection and passes the value as hodiny
 * in the output parameters, which F22132 reads in its come-back handler.
 */
using Swift;
using System;
using System.Collections.Generic;
using System.Data;
using Noris.Srv;
using Noris.LCS.Base;

namespace Noris.Cyvelin.WMS
{
    [Serializable]
    public class FVyberHodin : WmsForm
    {
        Input _inputBox;
        WmsBrowse _browse;
        public String Mask;
        private string _vyroniCislo;



        public FVyberHodin(int sklad, int uzivatel)
            : base(sklad, uzivatel)
        {
            // Set Flow Identification
            this.FlowKey = "VyberHodin";

            // Set Title
            this.Title = $"Počet hodin";

            // Barcode scans do not trigger events on this form.
            this.TriggerCodeScanned = false;


            this.MakePanels(false);

            // id holds the decimal hours and hh_mm the displayed text; only hh_mm gets a caption.
            Datastore ds = Datastore.CreateDatastore("id,decimal,hh_mm,string");

            foreach (DataColumn dc in ds.Columns)
            {
                switch (dc.ColumnName)
                {
                    case "hh_mm":
                        dc.Caption = "Hodiny";
                        break;
                }
            }
            _browse = new WmsBrowse("hodiny", this.Sklad, ds)
            {
                EnableSorting = false,
                ButtonOK = true,
                ButtonCancel = true,
                ButtonDelete = false,
                ButtonCustom = false,
                SelectFirstRow = false
            };


            this.Body.AddChildControl(_browse);

            _NaplnHodiny();
        }

        private void _NaplnHodiny()
        {
            TimeSpan quarter = new TimeSpan(0, 15, 0);
            // Counts down from 7:30 and inserts each row at the top, so the list ends up
            // ascending: 0:15 (0.25) first and 7:30 (7.5) last, 30 rows in all.
            for (TimeSpan t = TimeSpan.FromHours(7.5); t >= quarter; t = t.Subtract(quarter))
            {
                _browse.DataStore.Rows.InsertAt(_browse.DataStore.NewRow(), 0);
                _browse.DataStore.SetItem(0, "id", (decimal)t.TotalHours);
                _browse.DataStore.SetItem(0, "hh_mm", t.ToString(@"hh\:mm"));
            }
        }

        /// <summary>
        /// Zpracování událostí
        /// </summary>
        /// <param name="closed">True pokud má být funkce uzavřena</param>
        /// <param name="udalost">Událost</param>
        /// <param name="objectId">Název objektu</param>
        /// <param name="dic">Dostupné objekty</param>
        /// <param name="inputParams">Vstupní parametry</param>
        /// <param name="outputParams">Výstupní parametry</param>
        /// <param name="newForm">Nový formulář pokud je vyvolán</param>
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId,
            Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            bool trigerNext = false;
            closed = false;
            if (objectId == this._browse.ID)
            {
                WmsBrowse browse = (WmsBrowse)dic[objectId];
                // The browse result is read as a string; an empty value still closes the form but
                // sets no hodiny, which the caller treats as zero hours.
                var hodinyStr = browse.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.Cowley, ref trigerNext) as string;

                switch (udalost)
                {
                    case SwiftEvent.row_selected:
                        if (!String.IsNullOrEmpty(hodinyStr))
                            outputParams.Reset("hodiny", hodinyStr);

                        // Any row selection closes the form and returns control to the caller.
                        closed = true;

                        break;
                    default:
                        base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                        break;
                }
            }
            else
                base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
        }
    }
}

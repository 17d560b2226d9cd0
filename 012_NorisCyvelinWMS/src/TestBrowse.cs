/*
 * Shows a goods browse whose query carries one extra constant column, _RGB, taken from the head
 * input. Each input_changed from that input rebuilds the SQL and reloads the browse. Other events
 * go to the base form.
 */
using System;
using System.Collections.Generic;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
    [Serializable]
    public class TestBrowse : WmsForm
    {
        private WmsBrowse _browse;
        private Input _input;
        public string Answer = "cancel";

        public TestBrowse(int sklad, int uzivatel) : base(sklad, uzivatel)
        {
            MakePanels(false);

            Title = "Testování přehledu";

            TriggerCodeScanned = true;

            // BODY

            _browse = new WmsBrowse("browse_zbyva", Sklad, "get_zbozi_zdroj", FuserData())
            {
                EnableSelecting = true,
                EnableSorting = true,
                MultiSelect = false,
                SelectFirstRow = false,
                RowFilter = true,
                ButtonOK = true,
                ButtonCancel = true,
            };

            Body.AddChildControl(_browse);
            var _inpHead = new Inputs(PositionType.Fixed, 50);
            // TriggerInputChanged makes each edit raise input_changed, which drives the reload.
            _input = new Input("input_rgb", "RGB") { TriggerInputChanged = true, Text = "#AAFFAA" };
            _inpHead.AddChildControl(_input);
            Head.AddChildControl(_inpHead);

            // Initial load uses the default text "#AAFFAA". It must come after _input is created,
            // because _ReloadBrowse reads it.
            _ReloadBrowse();
        }

        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            switch (udalost)
            {
                case SwiftEvent.input_changed:
                    switch (objectId)
                    {
                        case "input_rgb":
                            _ReloadBrowse();
                            break;
                    }
                    break;
                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }
        }

        private void _ReloadBrowse()
        {
            // The input text goes through Format.ToSql into the select list as a constant column,
            // so every row carries the same _RGB value. Column aliases are message keys. ORDER BY
            // 2 sorts by the second column, zdroj_refer.
            var _sql = @"SELECT a.zbozi, 
a.zdroj_refer as 'GatWMS000044', 
a.zbozi_refer as 'GatWMS000057', 
a.zbozi_nazev as 'GatWMS000043', 
a.poradac_nazev as 'GatWMS000035',
" + Format.ToSql(_input.Text) + @" as '_RGB'
FROM lcs.wms_get_zbozi_22 a
ORDER BY 2";
            _browse.SqlCode = _sql;
            // LoadData runs the newly assigned SQL, so SqlCode must be set first.
            _browse.LoadData();
        }
    }
}

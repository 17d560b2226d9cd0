/*
 * Shows one button for each menu function of the module that has a hotkey and returns the chosen
 * function number to the calling form. The constructor reads the module's menu and labels each
 * button with its hotkey and function name. The button ID carries the function number after the
 * prefix FCE_, which the click handler parses back into "funkce" before closing the form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// The hotkeys of the module: a button for each function of the module's menu that has a
    /// hotkey; the chosen function goes back to the calling form as "funkce" (flow key HotKeysForm).
    /// </summary>
    [Serializable]
    public class HotKeysForm : WmsForm
    {
        /// <summary>
        /// The prefix marks the function buttons among other controls, so the ID "FCE_15" stands
        /// for function 15.
        /// </summary>
        private const string PrefixFunkce = "FCE_";

        public HotKeysForm(int sklad, int uzivatel, int modul) : base(sklad, uzivatel)
        {
            FlowKey = "HotKeysForm";
            MakePanels(false);
            KeyValueList p = FuserData();
            p.Reset("modul", modul);
            Buttons tlacitka = new Buttons(DirectionType.Vertical);
            foreach (DataRow row in FModul.MenuDatastore(Caller.Cowley, p).Rows)
            {
                string hotkey = Convert.ToString(row["hotkey"]);
                // Rows whose hotkey is empty or null get no button.
                if (!String.IsNullOrEmpty(hotkey))
                    tlacitka.AddChildControl(new Button(PrefixFunkce + Convert.ToString(row["funkce"]), hotkey + " " + Convert.ToString(row["funkce_nazev"])));
            }
            Body.AddChildControl(tlacitka);
        }

        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            if (udalost == SwiftEvent.button_clicked && objectId != null && objectId.StartsWith(PrefixFunkce))
            {
                // The number after the prefix is parsed back, so "FCE_15" returns funkce = 15 and
                // closes the form.
                outputParams.Reset("funkce", Convert.ToInt32(objectId.Substring(PrefixFunkce.Length)));
                closed = true;
            }
            else
                base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
        }
    }
}

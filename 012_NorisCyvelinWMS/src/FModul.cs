using System;
using System.Collections.Generic;
using System.Data;
using Noris.Srv;
using Noris.Cyvelin.WMS.Stores;
using Swift;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Menu of the logged-in module: a button for each function of the module ("create_menu")
    /// shown in the menu and on this warehouse; a button opens the screen of its standard function.
    /// </summary>
    [Serializable]
    public class FModul : WmsForm
    {
        private const string PrefixFunkce = "FCE_";

        private readonly int _modul;

        public FModul(int sklad, int uzivatel, int modul) : base(sklad, uzivatel)
        {
            _modul = modul;
            Title = SqlSelect.GetName(modul);
            MakePanels(false);
            KeyValueList p = FuserData();
            p.Reset("modul", modul);
            Datastore menu = MenuDatastore(Caller.Cowley, p);
            Buttons tlacitka = new Buttons(DirectionType.Vertical);
            foreach (DataRow row in menu.Rows)
            {
                if (Convert.ToString(row["zobrazit_v_menu"]) == "A" && Convert.ToString(row["zobrazit_na_sklade"]) == "A")
                    tlacitka.AddChildControl(new Button(PrefixFunkce + Convert.ToString(row["funkce"]), Convert.ToString(row["funkce_nazev"])));
            }
            Body.AddChildControl(tlacitka);
        }

        /// <summary>
        /// Functions of the module in the menu's order (GetData "create_menu"); p holds sklad, userid and modul.
        /// </summary>
        public static Datastore MenuDatastore(object cowley, KeyValueList p)
        {
            return GetDataCwl.GetDatastore(cowley, "create_menu", p, null, null, out KeyValueList _);
        }

        /// <summary>
        /// Hotkeys of the module's functions: hotkey to function number.
        /// </summary>
        public static Dictionary<string, int> HotKeysFunctions(object cowley, KeyValueList p)
        {
            Dictionary<string, int> result = new Dictionary<string, int>();
            foreach (DataRow row in MenuDatastore(cowley, p).Rows)
            {
                string hotkey = Convert.ToString(row["hotkey"]);
                if (!String.IsNullOrEmpty(hotkey) && !result.ContainsKey(hotkey))
                    result.Add(hotkey, Convert.ToInt32(row["funkce"]));
            }
            return result;
        }

        /// <summary>
        /// Opens the screen of the function's standard function.
        /// </summary>
        public static FFunction RunWmsFunction(int funkce, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext, string flowKey)
        {
            return RunWmsFunction(WmsFunkce.GetInfo(funkce).StdFce, funkce, sklad, uzivatel, modul, kontext, flowKey);
        }

        /// <summary>
        /// Opens the screen of the standard function wmsFunkce for the function funkce; flowKey is the key its return comes back under.
        /// </summary>
        public static FFunction RunWmsFunction(int wmsFunkce, int funkce, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext, string flowKey)
        {
            FFunction form = FFunctionFactory.Create(wmsFunkce, funkce, sklad, uzivatel, modul, kontext);
            form.FlowKey = flowKey;
            return form;
        }

        /// <summary>
        /// Takes over the task for the form's user (Cowley PrevzetiUkolu) and opens its function
        /// on the task's warehouse with its underlying document.
        /// </summary>
        public static FFunction PrevzetiUkolu(int ukol, SwiftForm form, int modul, object cowley)
        {
            Datastore vysledek;
            using (INrsCowley pu = NrsCowley.GetCowley(WmsUkolInst.CisloTridy, "PrevzetiUkolu", WmsUkolInst.CisloPoradace, true))
            {
                pu.Initialize(ukol, cowley);
                pu.Params.SetItem(0, "operator", form.Uzivatel);
                pu.ParamsOK = true;
                pu.Run();
                vysledek = pu.OutputParams;
            }
            Dictionary<KontextKeys, object> kontext = new Dictionary<KontextKeys, object>();
            int podklad = vysledek.GetItemInt32(0, "podklad", 0);
            if (podklad > 0)
                kontext.Reset(KontextKeys.HT_KEY_PODKLAD, podklad);
            return RunWmsFunction(vysledek.GetItemInt32(0, "wms_funkce", 0), vysledek.GetItemInt32(0, "sklad", 0), form.Uzivatel, modul, kontext, "PrevzetiUkolu");
        }

        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            if (udalost == SwiftEvent.button_clicked && objectId != null && objectId.StartsWith(PrefixFunkce))
            {
                int funkce = Convert.ToInt32(objectId.Substring(PrefixFunkce.Length));
                newForm = RunWmsFunction(funkce, Sklad, Uzivatel, _modul, new Dictionary<KontextKeys, object>(), "RunWmsFunction");
            }
            else
                base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
        }

        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            // The menu stays open when a function comes back.
            closed = false;
        }
    }
}

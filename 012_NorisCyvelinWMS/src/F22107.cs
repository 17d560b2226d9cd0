/*
 * Extends F22106. The document tab is shown and the flow starts in VyberDodavatele.
 * NactiDalsiPolozku runs both when the next item is requested and after a new form is loaded.
 * VyberPrijemky offers a template-based selection only for a new document. SelectPrijemky keeps a
 * multi-panel selection to records of a single organization.
 */
using Noris.Srv;
using Noris.Cyvelin.WMS;
using Swift;
using System;
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    [Serializable]
    public class F22107 : F22106
    {
        public F22107(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
        : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        protected override bool ShowTabDoklad() => true;

        protected override SwiftForm Start() => VyberDodavatele();

        protected override SwiftForm LoadNewFormAfter() => NactiDalsiPolozku();

        protected override SwiftForm NactiDalsiPolozku()
        {
            SwiftForm sf = null;

            // The browse is reset to page 0 and reloaded, and an integer is read from its first
            // row. When that value is positive, the item is loaded into TabSber; otherwise null is
            // returned.
            TabDoklad.Browse.Page = 0;
            TabDoklad.Browse.LoadData();
            if (TabDoklad.Browse.DataStore.RowCount() > 0)
            {
                int ent = TabDoklad.Browse.DataStore.GetItemInt32(0, 0, 0);
                if (ent > 0) sf = NactiPolozkuWmSkUlozeni(TabSber, ent, WmsDoklad, CisloFunkceWms);
            }

            return sf;
        }

        protected override string GetPairingCode() => "mt_parovani_prijemek";

        protected override SwiftForm VyberPrijemky()
        {
            SwiftForm sForm = null;

            int expPoradac = Convert.ToInt32(GetParametr("prijemky_sablona_poradac", "0"));

            // The selection dialog is built only for a new document with prijemky_sablona_poradac
            // above 0; otherwise the flow goes on to BeforeNewWmsDocument. MultiPanel is on while
            // pouze_jeden_doklad is N, which is the default.
            if (WmsDoklad <= 0 && expPoradac > 0)
            {
                int expSablona = Convert.ToInt32(GetParametr("prijemky_sablona", "0"));

                SelectForm.Config c = new SelectForm.Config()
                {
                    Nadpis = Message.GetMessage("GatWMS022759"),
                    Template = expSablona,
                    Folder = expPoradac,
                    MultiPanel = GetParametr("pouze_jeden_doklad", "N") == "N",
                    RowFilter = true,
                    AllowBarCodeRead = true,
                    Buttons = SelectForm.ButtonsEnum.OkStorno,
                    UserData = FuserData(),
                    AlwaysShowDialog = true
                };

                sForm = new SelectPrijemky(Sklad, Uzivatel, OrganizaceDoslaPosta, "VyberPrijemky", c);
            }
            else
            {
                sForm = BeforeNewWmsDocument();
            }

            return sForm;
        }

        [Serializable]
        class SelectPrijemky : SelectForm
        {
            /// <summary>
            /// _organizace is the organization given at construction. _organizacePrijemka is the
            /// organization every further selected record must match, where 0 means it is not fixed
            /// yet.
            /// </summary>
            private int _organizacePrijemka;
            private int _organizace;

            public SelectPrijemky(int sklad, int uzivatel, int organizace, string flowKey, Config config) : base(sklad, uzivatel, flowKey, config)
            {
                _organizace = organizace;
                _organizacePrijemka = organizace;
            }

            protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
            {
                // The Selected panel is counted before and after the base handling to tell whether
                // the event removed or added records.
                if (MultiPanel)
                {
                    Selected.LoadData();
                    int selectedCountBefore = Selected.DataStore.RowCount();

                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);

                    int selectedCountAfter = Selected.DataStore.RowCount();

                    // Emptying the selection sets the required organization back to the
                    // constructor's value.
                    if (selectedCountBefore > 0 && selectedCountAfter == 0)
                        _organizacePrijemka = _organizace;

                    if (selectedCountAfter - selectedCountBefore > 1)
                        Message.Error(Message.GetMessage("GatWMS022611"));

                    // The added record's organization is read from lcs.sk_hlavicka. With no fixed
                    // organization, the first single record fixes it, and any later record that
                    // differs is an error. For example, starting at 0, a record of organization 7
                    // fixes 7, and a record of 9 then reports GatWMS022789.
                    if (selectedCountAfter > selectedCountBefore)
                    {
                        var values = outputParams["values"] as Int32Array; // cislo subjektu aktualni prijemky
                        var organizaciePrijemkyAktualni = SqlSelect.GetInt32("SELECT organizace FROM lcs.sk_hlavicka WHERE cislo_subjektu = " + Format.ToSql(values[0]));

                        if (_organizacePrijemka == 0 && selectedCountAfter == 1)
                            _organizacePrijemka = organizaciePrijemkyAktualni;
                        else if (_organizacePrijemka != organizaciePrijemkyAktualni)
                            Message.Error(Message.GetMessage("GatWMS022789"));
                    }
                }
                else
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Předání zásilek k expedici (22035): shipments are scanned into a WMS document as in F22127;
    /// a new document also takes a recipient and a dispatch, and it is realized only with a
    /// transport type.
    /// </summary>
    [Serializable]
    public class F22035 : F22127
    {
        public F22035(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        /// <summary>
        /// The transport type button is shown unless its parameter is other than "A".
        /// </summary>
        protected override void Finalizace()
        {
            base.Finalizace();
            if (GetParametr("tl_nastaveni_druhu_prepravy", "A") == "A")
            {
                Buttons buttons = new Buttons();
                buttons.AddChildControl(new Button("BUT_druh_prepravy", Message.GetMessage("Nastavení Druhu přepravy")));
                Tail.InsertChildControl(buttons);
            }
        }

        /// <summary>
        /// For a new document the recipient is asked only when filtering is on and no default is
        /// set; the dispatch is asked unless a new dispatch is configured, and without a transport
        /// type the type of the dispatch is taken.
        /// </summary>
        protected override SwiftForm BeforeNewWmsDocument()
        {
            if (WmsDoklad <= 0)
            {
                if (!Prijemce.HasValue && GetParametr("filtrovat_prijemce", "N") == "A" && GetParametr("implicitni_prijemce", "N") == "N")
                    return _Vyber("prijemce", "Výběr příjemce", "VyberPrijemce");
                if (!Expedice.HasValue && GetParametr("nova_wms_expedice", "N") == "N")
                    return _Vyber("wms_expedice", "Výběr expedice", "VyberExpedice");
                if (Expedice.HasValue && GetParametr("filtrovat_druh_prepravy", "N") == "A" && (!DruhPrepravy.HasValue || DruhPrepravy.Value <= 0))
                {
                    KeyValueList par = FuserData();
                    par.Reset("cislo_subjektu", Expedice.Value);
                    Datastore ds = GetDataCwl.GetDatastore(Caller.Cowley, "wms_expedice_druh_prepravy", par, null, null, out _);
                    if (ds.RowCount() == 1) DruhPrepravy = ds.GetItemInt32(0, "druh_prepravy", 0);
                }
            }
            return base.BeforeNewWmsDocument();
        }

        private SwiftForm _Vyber(string code, string nadpis, string flowKey)
        {
            SelectForm.Config config = new SelectForm.Config(code, SelectForm.ButtonsEnum.OkStorno, true, true, true, Message.GetMessage(nadpis)) { UserData = FuserData() };
            if (GetParametr("filtrovat_druh_prepravy", "N") == "A" && DruhPrepravy.HasValue && DruhPrepravy.Value > 0)
                config.UserData.Reset("druh_prepravy", DruhPrepravy.Value);
            return new SelectForm(Sklad, Uzivatel, flowKey, config);
        }

        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            if (objectId == "BUT_druh_prepravy")
                newForm = new SelectForm(Sklad, Uzivatel, "ZmenaDruhuPrepravy", new SelectForm.Config("druh_prepravy", SelectForm.ButtonsEnum.OkStorno, true, true, true, Message.GetMessage("Výběr druhu přepravy")) { UserData = FuserData() });
            else
                base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
        }

        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            // Without a recipient or a dispatch no document is created and the screen closes.
            int value = inputParams.GetBoolean("canceled", false) ? 0 : inputParams.GetInt32("value", 0);
            switch (flowKey)
            {
                case "VyberPrijemce":
                    if (value > 0) { Prijemce = value; newForm = BeforeNewWmsDocument(); }
                    else closed = true;
                    break;
                case "VyberExpedice":
                    if (value > 0) { Expedice = value; newForm = BeforeNewWmsDocument(); }
                    else closed = true;
                    break;
                case "ZmenaDruhuPrepravy":
                    // Cancelling leaves the document unchanged.
                    if (value > 0) { DruhPrepravy = value; UpdateDokladu(); }
                    ReLoadSelectedPage();
                    break;
                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }

        /// <summary>
        /// Realizing needs a transport type that is set and not zero.
        /// </summary>
        protected override SwiftForm RealizeCheck()
        {
            if (!DruhPrepravy.HasValue || DruhPrepravy.Value == 0) Message.Error("Druh přepravy musí být zadán.");
            return RealizeCheckReturn();
        }
    }
}

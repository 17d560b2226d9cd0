using System;
using System.Collections.Generic;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Plánované vychystání (22012) and Zahájení kooperace (22013): an issue document is chosen
    /// with its issue position, and OK starts picking or cooperation on it. The new WMS document
    /// can then be opened in its function.
    /// </summary>
    [Serializable]
    public class F22012 : FInfo
    {
        int _pozice = 0;
        bool _automaticky = false;

        public F22012(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        bool Vychystani => Stores.WmsFunkce.GetInfo(CisloFunkceWms).StdFce == (int)WMSFunkce.ZahajeniVychystani;

        protected override int GetClassNumber()
        {
            return GetClassFromPodklad(Subjekt);
        }

        protected override bool ShowInputBox()
        {
            return false;
        }

        protected override bool ShowButtons()
        {
            return true;
        }

        protected override string GetParameterName()
        {
            return "podklad";
        }

        /// <summary>The document is chosen among the source documents of the function ("podklad"), unless a "select_podklad" is configured.</summary>
        protected override int PrepareSelect(SelectForm.Config cf, out string reference)
        {
            reference = "";
            if (cf.Code != "select_podklad")
                cf.Code = "podklad";
            return 0;
        }

        protected override void ZpracujKontext(out int kontextSubjekt, out string kontextRefer)
        {
            base.ZpracujKontext(out kontextSubjekt, out kontextRefer);
            if (InfoKontext.ContainsKey(KontextKeys.HT_KEY_PODKLAD))
                kontextSubjekt = InfoKontext.Get<int>(KontextKeys.HT_KEY_PODKLAD);
            if (InfoKontext.ContainsKey(KontextKeys.Pozice))
                _pozice = InfoKontext.Get<int>(KontextKeys.Pozice);
            // When both the document and the position came in, picking starts without OK.
            _automaticky = kontextSubjekt > 0 && _pozice > 0;
        }

        /// <summary>
        /// Without a document from the context the choice is always asked for, then the position.
        /// </summary>
        protected override SwiftForm Inicializace()
        {
            SwiftForm form = base.Inicializace();
            if (form == null && Subjekt == 0)
            {
                int value = SelectValue(0, "", true, out SelectForm selectForm, out string reference);
                if (value == 0) return selectForm;
                Subjekt = value;
                Reference = reference;
            }
            if (form == null)
                form = _DotazeniPozice();
            // The screen cannot close while it opens, so it stays open after an automatic start.
            bool closed = false;
            if (form == null && _automaticky)
                form = _Zahajeni(ref closed);
            return form;
        }

        /// <summary>
        /// The position linked to the document is taken when there is exactly one. Otherwise a
        /// new one is chosen, which only picking allows.
        /// </summary>
        SwiftForm _DotazeniPozice()
        {
            if (_pozice > 0) return null;
            KeyValueList p = FuserData();
            Datastore ds = GetDataCwl.GetDatastore(Caller.Cowley, "navazana_pozice", p, null, null, out _);
            if (ds.RowCount() == 1)
                _pozice = ds.GetItemInt32(0, 0, 0);
            if (_pozice > 0) return null;

            if (!Vychystani)
                Message.Error(Message.GetMessage("Výdejová pozice musí být zadána!"));
            SelectForm.Config config = new SelectForm.Config("get_umisteni", SelectForm.ButtonsEnum.OkStorno, true, true, true, Message.GetMessage("GatWMS022760")) { UserData = FuserData() };
            SelectForm selectForm = new SelectForm(Sklad, Uzivatel, "VyberPozice", config);
            _pozice = selectForm.Value(out _);
            return _pozice > 0 ? null : selectForm;
        }

        /// <summary>
        /// Starts picking (with the target position) or cooperation on the document. The new WMS
        /// document's function is offered when it is in this module's menu; otherwise the screen
        /// closes.
        /// </summary>
        SwiftForm _Zahajeni(ref bool closed)
        {
            Int32Array rs;
            int trida = GetClassNumber();
            using (INrsCowley cowley = NrsCowley.GetCowley(trida, Vychystani ? "ZahajeniVychystani" : "ZahajeniKooperace", SqlSelect.GetFolderNumber(trida, Subjekt), true))
            {
                cowley.Initialize(Subjekt, Caller.Cowley);
                cowley.Params.SetItem<int>(0, "funkce_pro_presun", Convert.ToInt32(GetParametr("funkce_pro_presun", "0")));
                cowley.Params.SetItem<int>(0, "operator", Uzivatel);
                if (Vychystani)
                    cowley.Params.SetItem<int>(0, "umisteni_2", _pozice);
                cowley.ParamsOK = true;
                cowley.Run();
                rs = cowley.ResultSet;
            }
            // No new document: the screen stays open.
            if (rs.Count < 1) return null;

            KeyValueList p = FuserData();
            p.Reset("wms_doklad", rs[0]);
            Datastore ds = GetDataCwl.GetDatastore(Caller.Cowley, "22012_headerstart", p, null, null, out _);
            if (ds.RowCount() == 1)
            {
                int funkce = ds.GetItemInt32(0, 0, 0);
                p.Reset("modul", Modul);
                if (FModul.MenuDatastore(Caller.Cowley, p).FindRow("funkce=" + funkce) >= 0)
                {
                    FlowValues.Reset("wmsDoklad", rs[0]);
                    FlowValues.Reset("funkce", funkce);
                    return new QuestionForm(Sklad, Uzivatel, Message.GetMessage("Přejete si spustit funkci %0?", SqlSelect.GetName(funkce)), "SpustitFunkci", false);
                }
            }
            closed = true;
            return null;
        }

        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId,
                       Dictionary<string, Control> dic, Datastore inputParams,
                       ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            if (udalost == SwiftEvent.button_clicked && objectId == "BUT_ok")
            {
                newForm = _Zahajeni(ref closed);
            }
            else
                base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
        }

        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic,
                       SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "SelectValue":
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    // Without a document the function cannot work.
                    if (Subjekt == 0) closed = true;
                    else newForm = _DotazeniPozice();
                    break;
                case "VyberPozice":
                    _pozice = inputParams.GetBoolean("canceled", false) ? 0 : inputParams.GetInt32("value", 0);
                    if (_pozice == 0) closed = true;
                    else if (_automaticky) newForm = _Zahajeni(ref closed);
                    break;
                case "SpustitFunkci":
                    closed = true;
                    if (inputParams.GetString("answer", "") == "yes")
                    {
                        Dictionary<KontextKeys, object> kontext = new Dictionary<KontextKeys, object>();
                        kontext.Reset(KontextKeys.HT_KEY_DOKLAD_WMS, FlowValues.GetInt32("wmsDoklad", 0));
                        kontext.Reset(KontextKeys.NabizetRozpracovaneDoklady, false);
                        newForm = FModul.RunWmsFunction(FlowValues.GetInt32("funkce", 0), Sklad, Uzivatel, Modul, kontext, "NavaznaFunkce");
                        closed = false;
                    }
                    break;
                case "NavaznaFunkce":
                    closed = true;
                    break;
                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }

        public override KeyValueList FuserData()
        {
            KeyValueList keyValueList = base.FuserData();
            keyValueList.Reset("misto", _pozice);
            return keyValueList;
        }

        protected override void NastavKontext(WMSFunkce funkce, ref Dictionary<KontextKeys, object> kontext, Datastore inputParams)
        {
            if (funkce == WMSFunkce.StavVychystani)
                kontext.Reset(KontextKeys.HT_KEY_PODKLAD, Subjekt);
            else
                base.NastavKontext(funkce, ref kontext, inputParams);
        }
    }
}

/*
 * Runs an info form for class 195 that links a warehouse subject to its source row in lcs.stav_sk
 * and manages a list of alternative positions for it. NastavKontext looks up the source from the
 * subject number, and ZpracujKontext does the reverse lookup when only the source is known. On tab
 * 1 the browse can add and pick rows. A picked row runs the "OdebraniAlternativniPozice" action,
 * and the add button opens a select flow whose return runs "PridaniAlternativniPozice". Both paths
 * also write a record with state "R" when a WMS document is set. After either path, the selected
 * page is reloaded unless the form closed or a new form opened.
 */
using System;
using System.Collections.Generic;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
    [Serializable]
    public class F22119 : FInfo
    {
        public F22119(int cislo, int sklad, int uzivatel, int modul,
            Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext) { }

        /// <summary>
        /// The literal 195 is repeated in the GetFolderNumber and GetCowley calls in the event
        /// handlers rather than read from here, so changing it here alone leaves those calls on the
        /// old number.
        /// </summary>
        protected override int GetClassNumber()
        {
            return 195;
        }

        protected override void NastavKontext(WMSFunkce funkce, ref Dictionary<KontextKeys, object> kontext, Datastore inputParams)
        {
            base.NastavKontext(funkce, ref kontext, inputParams);

            // With Subjekt at 0 or below, the context stays as the base left it. Otherwise the
            // source of the subject's stav_sk row and that source's reference are stored under the
            // two KEY_OS_ZBOZI keys.
            if (Subjekt > 0)
            {
                var _USR_Zdroj = SqlSelect.GetInt32($@"select zdroj from lcs.stav_sk where cislo_nonsubjektu = {Format.ToSql(Subjekt)}");
                kontext.Reset(KontextKeys.KEY_OS_ZBOZI, _USR_Zdroj);
                kontext.Reset(KontextKeys.KEY_OS_ZBOZI_REFER, SqlSelect.GetReference(_USR_Zdroj));
            }
        }

        protected override void ZpracujKontext(out int kontextSubjekt, out string kontextRefer)
        {
            base.ZpracujKontext(out kontextSubjekt, out kontextRefer);
            // Order of precedence: an explicit Subjekt key wins, then HT_KEY_SUBJECT, and only
            // then a subject is derived from KEY_OS_ZBOZI. For example, with only KEY_OS_ZBOZI =
            // 500 and a row where zdroj is 500 and sklad is Sklad, the subject becomes that row's
            // cislo_nonsubjektu. If no such row exists, the query default of 0 leaves the base
            // value in place.
            if (InfoKontext.ContainsKey(KontextKeys.Subjekt)) kontextSubjekt = InfoKontext.Get<int>(KontextKeys.Subjekt);
            else if (InfoKontext.ContainsKey(KontextKeys.HT_KEY_SUBJECT)) kontextSubjekt = InfoKontext.Get<int>(KontextKeys.HT_KEY_SUBJECT);
            else if (InfoKontext.ContainsKey(KontextKeys.KEY_OS_ZBOZI))
            {
                var _USR_Zdroj = InfoKontext.Get<int>(KontextKeys.KEY_OS_ZBOZI);
                if (_USR_Zdroj > 0)
                {
                    var _USR_SUBJEKT = SqlSelect.GetInt32($@"select cislo_nonsubjektu from lcs.stav_sk where zdroj = {Format.ToSql(_USR_Zdroj)} and sklad = {Format.ToSql(Sklad)}", 0);
                    if (_USR_SUBJEKT > 0) kontextSubjekt = _USR_SUBJEKT;
                }
            }
        }

        protected override int PrepareSelect(SelectForm.Config cf, out string reference)
        {
            reference = "";
            cf.Nadpis = Message.GetMessage("GatWMS022782");
            // Any code other than "select_podklad", including an empty one, is replaced by the
            // default select.
            if (cf.Code != "select_podklad") cf.Code = "get_stav_sk_zdroj"; //default hodnota
            return 0;
        }

        protected override SwiftDimension GetDimension()
        {
            return SwiftDimension.dim1;
        }

        protected override int GetFunkce()
        {
            // Convert.ToInt32 throws if the parameter holds non-numeric text.
            return Convert.ToInt32(GetParametr("funkce_RUN", "23439"));
        }

        protected override void ReLoadSelectedPage()
        {
            base.ReLoadSelectedPage();
            if (TabControl.SelectedIndex == 1) //FUNKCE - strana s browsem alternativních pozic
            {
                var _USR_TabPage = TabControl.Controls[1] as InfoTabPage;
                if (_USR_TabPage != null && _USR_TabPage.Browse != null)
                {
                    _USR_TabPage.Browse.EnableSelecting = true;
                    _USR_TabPage.Browse.SelectFirstRow = false;
                    _USR_TabPage.Browse.ButtonDelete = true;
                    _USR_TabPage.Browse.ButtonNew = true;
                    _USR_TabPage.Browse.MultiSelect = false;
                    FocusedObject = _USR_TabPage.Browse;
                }
            }

            // The function button is visible only on the first tab.
            if (FunkceButton != null) FunkceButton.Invisible = TabControl.SelectedIndex != 0;
        }

        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            switch (objectId)
            {
                case "browse_1":
                    var _USR_WmsBrowse = (WmsBrowse)dic[objectId];
                    var _USR_Add = false;
                    // The browse handles its own event first. It returns the selected value text
                    // and sets _USR_Add, which here opens the select flow answered in
                    // ZpracujUdalostComeBack under the same key.
                    var _USR_OnlyValue = _USR_WmsBrowse.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.dim2, ref _USR_Add);
                    if (_USR_Add)
                    {
                        newForm = SelectExplicitniVztah("PridaniAlternativniPozice");
                    }

                    switch (udalost)
                    {
                        case SwiftEvent.row_selected:
                            if (!string.IsNullOrEmpty(_USR_OnlyValue))
                            {
                                // The selection text is split on '~', and each piece is taken as
                                // one position number. For example, "17~23" runs the action and
                                // the record write twice. A non-numeric piece throws at
                                // Convert.ToInt32, after earlier pieces have already been
                                // processed.
                                var _USR_Values = _USR_OnlyValue.Split('~');
                                // Folder and source are looked up once, before the loop, and
                                // shared by every position.
                                var _USR_Folder = SqlSelect.GetFolderNumber(195, Subjekt);
                                var _USR_Zdroj = SqlSelect.GetInt32($@"select zdroj from lcs.stav_sk where cislo_nonsubjektu = {Format.ToSql(Subjekt)}");
                                foreach (var _USR_Val in _USR_Values)
                                {
                                    var _USR_Pozice = Convert.ToInt32(_USR_Val);

                                    // The action instance is disposed after each run because of
                                    // the using block. Its only parameter set here is nova_pozice.
                                    using (var _USR_Action = Noris.Srv.NrsCowley.GetCowley(195, "OdebraniAlternativniPozice", _USR_Folder, true))
                                    {
                                        _USR_Action.Initialize(Subjekt, Caller.Cowley);
                                        _USR_Action.Params.DataContainer.SetRelation(_USR_Action.Params, 0, "nova_pozice", _USR_Pozice);
                                        _USR_Action.ParamsOK = true;
                                        _USR_Action.Run();
                                    }

                                    // With no WMS document (0 or less), only the action runs.
                                    // Otherwise the instance is reset and then filled with
                                    // document, source, umisteni_1 = position and state "R" before
                                    // Update.
                                    if (WmsDoklad > 0)
                                    {
                                        using (var _USR_Instance = Noris.Srv.NrsInstance.GetInstance(22265, 22164))
                                        {
                                            _USR_Instance.Reset();
                                            _USR_Instance.DataContainer.SetRelation(_USR_Instance.Master, 0, "wms_doklad", WmsDoklad);
                                            _USR_Instance.DataContainer.SetRelation(_USR_Instance.Master, 0, "zdroj", _USR_Zdroj);
                                            _USR_Instance.DataContainer.SetRelation(_USR_Instance.Master, 0, "umisteni_1", _USR_Pozice);
                                            _USR_Instance.Master.SetItem(0, "stav", "R");
                                            _USR_Instance.Update();
                                        }
                                    }
                                }
                            }
                            break;
                    }


                    break;

                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }
            // Reloading refreshes the browse after the actions above. It is skipped when the form
            // closed or a new form is about to show.
            if (!closed && newForm == null) ReLoadSelectedPage();
        }

        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "PridaniAlternativniPozice": //přidání alternativní pozice
                    // A cancelled select, or a returned value of 0 or less, changes nothing.
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        var _USR_ID_Pozice = inputParams.GetInt32("value", 0);
                        if (_USR_ID_Pozice > 0)
                        {
                            // Mirrors the row_selected path, with two differences: the position
                            // goes to umisteni_2 instead of umisteni_1, and the source is queried
                            // inline.
                            using (var _USR_Action = Noris.Srv.NrsCowley.GetCowley(195, "PridaniAlternativniPozice", SqlSelect.GetFolderNumber(195, Subjekt), true))
                            {
                                _USR_Action.Initialize(Subjekt, Caller.Cowley);
                                _USR_Action.Params.DataContainer.SetRelation(_USR_Action.Params, 0, "nova_pozice", _USR_ID_Pozice);
                                _USR_Action.ParamsOK = true;
                                _USR_Action.Run();
                            }

                            if (WmsDoklad > 0)
                            {
                                using (var _USR_Instance = Noris.Srv.NrsInstance.GetInstance(22265, 22164))
                                {
                                    _USR_Instance.Reset();
                                    _USR_Instance.DataContainer.SetRelation(_USR_Instance.Master, 0, "wms_doklad", WmsDoklad);
                                    _USR_Instance.DataContainer.SetRelation(_USR_Instance.Master, 0, "zdroj", SqlSelect.GetInt32($@"select zdroj from lcs.stav_sk where cislo_nonsubjektu = {Format.ToSql(Subjekt)}"));
                                    _USR_Instance.DataContainer.SetRelation(_USR_Instance.Master, 0, "umisteni_2", _USR_ID_Pozice);
                                    _USR_Instance.Master.SetItem(0, "stav", "R");
                                    _USR_Instance.Update();
                                }
                            }
                        }
                    }
                    break;                

                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
            if (!closed && newForm == null) ReLoadSelectedPage();
        }
    }
}

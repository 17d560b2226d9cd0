/*
 * Info screen for a storage position, built on FInfo with a fixed class constant and the parameter
 * name "misto". It resolves the shown position from several context keys in order of precedence.
 * When WMS config enables kardex support, it adds a kardex button, created hidden in Finalizace
 * and shown by ReLoadSelectedPage only for a position of a kardex store. Clicking it runs the
 * "PrivolaniKardexPozice" Cowley routine for the position. A "BUSSY" status opens a login input
 * form, whose comeback under "PrihlaseniKardex" reruns the routine with the entered login.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Noris.Srv;
using static Noris.Repo.Classes;
using Noris.Cyvelin.WMS.Stores;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Info about a storage position.
    /// </summary>
    [Serializable]
    public class F22004 : FInfo
    {
        private const int TridaPozice = 414;

        /// <summary>
        /// Stays null unless Finalizace created it, which is why ReLoadSelectedPage checks it
        /// before use.
        /// </summary>
        private Swift.Button _kardexButton;

        public F22004(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        protected override int GetClassNumber()
        {
            return TridaPozice;
        }

        protected override string GetParameterName()
        {
            return "misto";
        }

        protected override Swift.SwiftDimension GetDimension()
        {
            return default(Swift.SwiftDimension);
        }

        /// <summary>
        /// Keeps a preset "select_podklad" code so that selection runs on the source document; any
        /// other code is replaced with "get_umisteni_info".
        /// </summary>
        protected override int PrepareSelect(SelectForm.Config cf, out string reference)
        {
            reference = "";
            cf.Nadpis = Message.GetMessage("GatWMS022756");
            if (cf.Code != "select_podklad")
            {
                cf.Code = "get_umisteni_info";
            }
            return 0;
        }

        /// <summary>
        /// Only manual transfer and subject info are handled; for any other function the context is
        /// left untouched and the base is not called. For manual transfer, the current position's
        /// reference becomes the "from" position, when a position is loaded.
        /// </summary>
        protected override void NastavKontext(WMSFunkce funkce, ref Dictionary<KontextKeys, object> kontext, Datastore inputParams)
        {
            switch (funkce)
            {
                case WMSFunkce.PresunRucni:
                    kontext.Reset(KontextKeys.NabizetRozpracovaneDoklady, false);
                    if (Subjekt > 0)
                    {
                        kontext.Reset(KontextKeys.PoziceOdkudRefer, SqlSelect.GetReference(Subjekt));
                    }
                    break;
                case WMSFunkce.InfoSubjekt:
                    base.NastavKontext(funkce, ref kontext, inputParams);
                    break;
            }
        }

        /// <summary>
        /// The base result is the fallback. Each key chain takes the first present key, e.g.
        /// KEY_OS_MISTO1 wins over Subjekt even when both are set. Subject and reference are
        /// resolved independently of each other.
        /// </summary>
        protected override void ZpracujKontext(out int kontextSubjekt, out string kontextRefer)
        {
            base.ZpracujKontext(out kontextSubjekt, out kontextRefer);

            if (InfoKontext.ContainsKey(KontextKeys.KEY_OS_MISTO1))
            {
                kontextSubjekt = InfoKontext.Get<int>(KontextKeys.KEY_OS_MISTO1);
            }
            else if (InfoKontext.ContainsKey(KontextKeys.Subjekt))
            {
                kontextSubjekt = InfoKontext.Get<int>(KontextKeys.Subjekt);
            }
            else if (InfoKontext.ContainsKey(KontextKeys.HT_KEY_SUBJECT))
            {
                kontextSubjekt = InfoKontext.Get<int>(KontextKeys.HT_KEY_SUBJECT);
            }

            if (InfoKontext.ContainsKey(KontextKeys.KEY_OS_MISTO1_REFER))
            {
                kontextRefer = InfoKontext.Get<string>(KontextKeys.KEY_OS_MISTO1_REFER);
            }
            else if (InfoKontext.ContainsKey(KontextKeys.Reference))
            {
                kontextRefer = InfoKontext.Get<string>(KontextKeys.Reference);
            }
            else if (InfoKontext.ContainsKey(KontextKeys.HT_KEY_REFERENCE))
            {
                kontextRefer = InfoKontext.Get<string>(KontextKeys.HT_KEY_REFERENCE);
            }
        }

        /// <summary>
        /// The button starts invisible and is added to a Buttons container inserted into Tail. The
        /// reload afterwards decides its visibility for the current position.
        /// </summary>
        protected override void Finalizace()
        {
            base.Finalizace();

            if (WmsConfig.Current.podpora_kardex)
            {
                _kardexButton = new Swift.Button("BUT_kardex", Message.GetMessage("GatWMS023189")) { Invisible = true };
                Tail.InsertChildControl(Buttons);
                Buttons.AddChildControl(_kardexButton);
            }

            ReLoadSelectedPage();
        }

        /// <summary>
        /// Visibility changes only when a position is loaded. The button is shown only when the
        /// position's store is positive and both Kardex checks pass (store, then position);
        /// otherwise it is hidden. With Subjekt of 0 or less, the previous visibility stays.
        /// </summary>
        protected override void ReLoadSelectedPage()
        {
            base.ReLoadSelectedPage();

            if (_kardexButton != null && Subjekt > 0)
            {
                int sklad = SqlSelect.GetAttributeInt32(TridaPozice, Subjekt, "sklad", AttributeTypes.Master, 0);
                if (sklad > 0)
                {
                    if (Kardex.JeSkladKardex(sklad) && Kardex.JePoziceKardex(Subjekt))
                    {
                        _kardexButton.Invisible = false;
                    }
                    else
                    {
                        _kardexButton.Invisible = true;
                    }
                }
                else
                {
                    _kardexButton.Invisible = true;
                }
            }
        }

        /// <summary>
        /// Calls the position up in the storage tower.
        /// Returns the login form when the tower is busy.
        /// </summary>
        private Swift.SwiftForm PrivolejPozici(int pozice)
        {
            Swift.SwiftForm form = null;
            // Reads the position's store from its master attribute, with 0 when the attribute is
            // missing.
            int sklad = SqlSelect.GetAttributeInt32(TridaPozice, pozice, "sklad", AttributeTypes.Master, 0);

            using (INrsCowley cowley = NrsCowley.GetCowley(22265, "PrivolaniKardexPozice", 22164, true))
            {
                cowley.Initialize(new Int32Array(), Swift.Caller.Cowley);
                cowley.Params.SetItem<int>(0, "operator", Uzivatel);
                cowley.Params.SetItem<int>(0, "sklad", sklad);
                cowley.Params.SetItem<int>(0, "pozice", pozice);
                // Passes "A" for the release flag; the comeback call sends the same value.
                cowley.Params.SetItem<string>(0, "uvolnit", "A");
                cowley.ParamsOK = true;
                cowley.Run();

                // Only the first output row's status is read. With no output rows, neither a form
                // nor a message results and null is returned.
                if (cowley.OutputParams.RowCount() > 0)
                {
                    string status = ((DataTable)cowley.OutputParams).Rows[0]["status"].ToString();
                    if (status == "BUSSY")
                    {
                        // The flow key "PrihlaseniKardex" must match the case in
                        // ZpracujUdalostComeBack, which receives the entered value.
                        form = new WmsInputForm(Sklad, Uzivatel, "PrihlaseniKardex", Message.GetMessage("GatWMS023170"), "",
                            Message.GetMessage("GatWMS023171"), true, false, false, false, Swift.SwiftDimension.Large);
                    }
                    else
                    {
                        Message.Info("GatWMS022924");
                    }
                }
            }

            return form;
        }

        /// <summary>
        /// Routes clicks on BUT_kardex to PrivolejPozici, whose form (or null) becomes newForm. All
        /// other clicks and events go to the base.
        /// </summary>
        protected override void ZpracujUdalostBody(ref bool closed, Swift.SwiftEvent udalost, string objectId, Dictionary<string, Swift.Control> dic,
            Datastore inputParams, ref Swift.SwiftKeyValueList outputParams, ref Swift.SwiftForm newForm)
        {
            if (udalost == Swift.SwiftEvent.button_clicked)
            {
                switch (objectId)
                {
                    case "BUT_kardex":
                        newForm = PrivolejPozici(Subjekt);
                        break;
                    default:
                        base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                        break;
                }
                return;
            }

            base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
        }

        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Swift.Control> dic,
            Swift.SwiftKeyValueList inputParams, ref Swift.SwiftForm newForm)
        {
            switch (flowKey)
            {
                // Nothing happens when the login form was cancelled. Otherwise the call repeats
                // PrivolejPozici's parameters and adds the entered login as prihlaseni_veze. Any
                // status other than "OK" shows an error; no output rows shows nothing.
                case "PrihlaseniKardex":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        string prihlaseni = inputParams.GetString("value", "");
                        int sklad = SqlSelect.GetAttributeInt32(TridaPozice, Subjekt, "sklad", AttributeTypes.Master, 0);

                        using (INrsCowley cowley = NrsCowley.GetCowley(22265, "PrivolaniKardexPozice", 22164, true))
                        {
                            cowley.Initialize(new Int32Array(), Swift.Caller.Cowley);
                            cowley.Params.SetItem<string>(0, "prihlaseni_veze", prihlaseni);
                            cowley.Params.SetItem<int>(0, "operator", Uzivatel);
                            cowley.Params.SetItem<int>(0, "sklad", sklad);
                            cowley.Params.SetItem<int>(0, "pozice", Subjekt);
                            cowley.Params.SetItem<string>(0, "uvolnit", "A");
                            cowley.ParamsOK = true;
                            cowley.Run();

                            if (cowley.OutputParams.RowCount() > 0)
                            {
                                string status = ((DataTable)cowley.OutputParams).Rows[0]["status"].ToString();
                                if (status != "OK")
                                {
                                    Message.Error("GatWMS023162");
                                }
                                else
                                {
                                    Message.Info("GatWMS022924");
                                }
                            }
                        }
                    }
                    break;
                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }
    }
}

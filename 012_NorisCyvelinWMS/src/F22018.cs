using System;
using System.Collections.Generic;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Inventura podle plánu (22018): the planned inventory items of a document in progress are
    /// offered one by one, counted on the collecting page or marked as not found.
    /// </summary>
    [Serializable]
    public class F22018 : FSber
    {
        private const int TridaWmsDoklad = 22264;
        private const int SlozkaWmsDoklad = 22163;
        private const int TridaWmsPolozka = 22265;
        private const int SlozkaWmsPolozka = 22164;

        private Button _btnNenalezeno;
        private TabPage _tabPlan;

        public F22018(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        protected override string GetTypPolozky() => "Q";

        protected override bool ShowTabDoklad() => false;

        protected override bool ShowTabRozdil() => false;

        protected override void Finalizace()
        {
            base.Finalizace();
            Buttons buttons = new Buttons(DirectionType.Horizontal, DockType.Top);
            _btnNenalezeno = new Button("BUT_Nenalezeno", Message.GetMessage("GatWMS000109")) { Enabled = false };
            buttons.AddChildControl(_btnNenalezeno);
            TabSber.AddChildControl(buttons);

            _tabPlan = new TabPage("TabPlan", Message.GetMessage("GatWMS000025"), true);
            TabControl.AddChildControl(_tabPlan);
            _tabPlan.AddBrowse(new WmsBrowse("browse_plan", Sklad, "select_1", FuserData()) { EnableSelecting = true });
        }

        /// <summary>
        /// Only the first location has a pin; the planned values are defaults.
        /// </summary>
        protected override void TabSber_SetRichBoxEvent(FormTabPage sender, RichBox rb)
        {
            BasePlanDefaults(sender.ZIA, rb, true, false);
            if (rb.Key == SwiftDimension.Umisteni1)
                rb.PinAble = true;
        }

        /// <summary>
        /// Not found can be saved only while the first location is validated, and it is pinned.
        /// </summary>
        public override void ValidateStateChanged(RichBox rb, FormTabPage tabPage, string codeType)
        {
            base.ValidateStateChanged(rb, tabPage, codeType);
            if (rb.Key == SwiftDimension.Umisteni1)
            {
                if (rb.IsValidated) rb.Pinned = true;
                if (_btnNenalezeno != null) _btnNenalezeno.Enabled = rb.IsValidated;
            }
        }

        /// <summary>
        /// After a save or reset the next planned item is loaded.
        /// </summary>
        protected override void ResetFormTabPage(FormTabPage tabPage)
        {
            _DalsiPolozka(tabPage, 0);
        }

        /// <summary>
        /// Loads the next planned item of the document. starter is the item to start from, 0
        /// for none. Without a planned item the page is reset for a free scan.
        /// </summary>
        private void _DalsiPolozka(FormTabPage tabPage, int starter)
        {
            if (_btnNenalezeno != null) _btnNenalezeno.Enabled = false;
            Int32Array rs = new Int32Array();
            if (WmsDoklad > 0)
            {
                using (INrsCowley cwl = NrsCowley.GetCowley(TridaWmsDoklad, "InventuraPlanuWms", SlozkaWmsDoklad, true))
                {
                    cwl.UserData.Add("starter", starter);
                    cwl.Initialize(WmsDoklad, Caller.Cowley);
                    cwl.ParamsOK = true;
                    cwl.Run();
                    rs = cwl.ResultSet;
                }
            }
            base.ResetFormTabPage(tabPage);
            if (rs.Count > 0)
                NactiPolozkuWmSkEditaci(tabPage, rs[0], TypMerneJednotky.Dokladova, false, WmsDoklad, CisloFunkceWms);
        }

        /// <summary>
        /// Each item saved here is stored with state R.
        /// </summary>
        protected override SwiftForm FunkcePolozkaPoUlozeni(FormTabPage tabPage, Int32Array polozky)
        {
            foreach (int polozka in polozky)
            {
                using (WmsPolozkaInst inst = (WmsPolozkaInst)NrsInstance.GetInstance(TridaWmsPolozka, SlozkaWmsPolozka))
                {
                    inst.Retrieve(polozka);
                    inst.Master.SetItem(0, "stav", "R");
                    inst.Update();
                }
            }
            return base.FunkcePolozkaPoUlozeni(tabPage, polozky);
        }

        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            switch (objectId)
            {
                case "browse_plan":
                case "browse_nasnimane":
                    string value = ((WmsBrowse)dic[objectId]).ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.PolN, out bool isAde);
                    if (udalost == SwiftEvent.input_changed && !string.IsNullOrEmpty(value))
                    {
                        // A plan row becomes the next item; a scanned row is opened for editing.
                        if (objectId == "browse_plan")
                            _DalsiPolozka(TabSber, Convert.ToInt32(value));
                        else
                            NactiPolozkuWmSkEditaci(TabSber, Convert.ToInt32(value), TypMerneJednotky.Dokladova, true, WmsDoklad, CisloFunkceWms);
                        VyberTabPage(TabSber);
                    }
                    break;
                case "BUT_Nenalezeno":
                    // The item is kept before the question, since the page may change before the
                    // answer comes back.
                    if (TabSber.PolozkaWms > 0)
                    {
                        FlowValues.Reset("wmsPolozka", TabSber.PolozkaWms);
                        newForm = new QuestionForm(Sklad, Uzivatel, Message.GetMessage("GatWMS022710"), "Nenalezeno", false);
                    }
                    break;
                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }
        }

        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            if (flowKey == "Nenalezeno")
            {
                if (inputParams.GetString("answer", "") == "yes")
                {
                    int nenalezenaPolozka = Convert.ToInt32(FlowValues["wmsPolozka"]);
                    using (INrsCowley cwl = NrsCowley.GetCowley(TridaWmsPolozka, "Nenalezeno", SlozkaWmsPolozka, true))
                    {
                        cwl.Initialize(nenalezenaPolozka, Caller.Cowley);
                        cwl.ParamsOK = true;
                        cwl.Run();
                    }
                    _DalsiPolozka(TabSber, nenalezenaPolozka);
                }
            }
            else
                base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
        }

        /// <summary>
        /// Finishing is offered only when no item is left in state Z; otherwise the count can only
        /// be interrupted.
        /// </summary>
        protected override bool ShowUkoncitOnClosing()
        {
            Datastore ds = GetDataCwl.GetDatastore(Caller.Cowley, "polozky_zavedeno", FuserData(), out KeyValueList kl);
            return ds.RowCount() > 0 && ds.GetItemInt32(0, 0) == 0;
        }

        protected override bool ShowStornoOnClosing() => false;

        protected override bool ShowDalsiOnClosing() => false;

        /// <summary>
        /// This function cannot create documents; it only works on ones already in progress.
        /// </summary>
        protected override SwiftForm BeforeNewWmsDocument()
        {
            if (WmsDoklad <= 0)
                Message.Error("GatWMS023035", Title, SqlSelect.GetName(Sklad));
            return base.BeforeNewWmsDocument();
        }

        protected override void ConfigRozpracovane(ref SelectForm.Config config)
        {
            config.Buttons = SelectForm.ButtonsEnum.OkStorno;
            config.AlwaysShowDialog = false;
        }

        /// <summary>
        /// Goods and position info get no context from the count.
        /// </summary>
        protected override void NastavKontext(WMSFunkce funkce, ref Dictionary<KontextKeys, object> kontext, Datastore inputParams)
        {
            if (funkce == WMSFunkce.InfoZbozi || funkce == WMSFunkce.InfoPozice)
                return;
            base.NastavKontext(funkce, ref kontext, inputParams);
        }
    }
}

/*
 * Sets up a scanning function on top of FSber that records items of type "I" and hides the
 * document and difference tabs. The unit-of-measure source depends on whether the document has a
 * source document. When the object dimension is validated or a goods barcode is read, the goods
 * info is looked up again through the tab page and the dimensions are redrawn. The pallet place
 * and source dimensions are moved to the end of the input order. On closing, a query decides
 * whether the cancel dialog is offered.
 */
using System;
using System.Collections.Generic;
using Swift;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    [Serializable()]
    public class F22108 : FSber
    {
        public F22108(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        protected override void Finalizace()
        {
            base.Finalizace();
            // Runs after base.Finalizace, so this value replaces whatever the base left in
            // ButtonDelete.
            TabNasnimane.Browse.ButtonDelete = false;
        }

        protected override string GetTypPolozky()
        {
            return "I";
        }

        protected override bool ShowTabDoklad()
        {
            return false;
        }

        protected override bool ShowTabRozdil()
        {
            return false;
        }

        protected override TypMerneJednotky GetTypMerneJednotky()
        {
            // With a source document the units come from the PripustneMj parameter, without one
            // from CwlBarcode.
            return GetParamMj(DokladSPodkladem ? TypMerneJednotky.PripustneMj : TypMerneJednotky.CwlBarcode);
        }

        protected override KontrolaStavuVC NewEntryKontrolaStavuVc(FormTabPage tabPage)
        {
            return KontrolaStavuVC.BezKontroly;
        }

        protected override List<SwiftDimension> RichBoxOrderStart()
        {
            // Each dimension is removed before it is added, so it appears once and at the end. For
            // example, [sdSource, sdObject, sdPalletPlace] becomes [sdObject, sdPalletPlace,
            // sdSource]. If either dimension is absent, it is still appended.
            var order = FFunction.NastavPoradiDimenzi(base.RichBoxOrderStart(), this);
            if (order.Contains(SwiftDimension.sdPalletPlace)) order.Remove(SwiftDimension.sdPalletPlace);
            if (order.Contains(SwiftDimension.sdSource)) order.Remove(SwiftDimension.sdSource);
            order.Add(SwiftDimension.sdPalletPlace);
            order.Add(SwiftDimension.sdSource);
            return order;
        }

        public override void ValidateStateChanged(RichBox rb, FormTabPage tabPage, string codeType)
        {
            base.ValidateStateChanged(rb, tabPage, codeType);
            switch (rb.Key)
            {
                case SwiftDimension.sdObject:
                    if (rb.IsValidated)
                    {
                        int zbozi = 0;
                        // The subject of the validated object box is used as the source for the
                        // goods lookup below.
                        int zdroj = tabPage.WmsRichBoxy[SwiftDimension.sdObject].Subject;
                        // Dimensions are cleared before the lookup and redrawn by VykresliDimenze
                        // after it, so the page shows what GetZboziInfo left.
                        tabPage.SmazDimenzeZa(SwiftDimension.sdObject);
                        Datastore requiredRihtaDs;
                        // The object's subject goes in as the source with no goods, as in the
                        // terminal client; the goods returned are not read afterwards.
                        tabPage.GetZboziInfo(ref zbozi, zdroj, 0, GetTypMerneJednotky(), DokladSPodkladem, WmsDoklad, CisloFunkceWms, this.Sklad, out requiredRihtaDs);
                        tabPage.VykresliDimenze();
                    }
                    break;
            }
        }
        protected override void TabSber_SetRichBoxEvent(FormTabPage sender, RichBox rb)
        {
            BaseDefaults(sender.ZIA, rb);
            rb.PinAble = false;
            switch (rb.Key)
            {
                case SwiftDimension.sdSource:
                    rb.Label = Message.GetMessage("GatWMS000104");
                    break;
                case SwiftDimension.sdQuantityMu:
                case SwiftDimension.sdQuantityBy:
                    rb.ReadOnly = true;
                    break;
            }
        }
        protected override void ProcessBarCodeZbozi(FormTabPage formTabPage, ref int zbozi, int zdroj, int objekt)
        {
            // Clears the tab's WMS items before the new goods lookup fills them.
            formTabPage.ResetPolozkyWms();
            Datastore requiredRihtaDs;
            // A positive object takes precedence: the lookup runs with source 0 and that object.
            // Otherwise it runs with the source and object 0. For example, zdroj 15 and objekt 0
            // give a lookup by source 15.
            if (objekt <= 0)
                formTabPage.GetZboziInfo(ref zbozi, zdroj, 0, GetTypMerneJednotky(), DokladSPodkladem, WmsDoklad, CisloFunkceWms, this.Sklad, out requiredRihtaDs);
            else
                formTabPage.GetZboziInfo(ref zbozi, 0, objekt, GetTypMerneJednotky(), DokladSPodkladem, WmsDoklad, CisloFunkceWms, this.Sklad, out requiredRihtaDs);
            // For goods flagged "A" the batch and object boxes are created instead of redrawing
            // the dimensions.
            if (formTabPage.ZIA.SledovatVyrobniSarzi == "A")
            {
                formTabPage.CreateWmsBox(SwiftDimension.sdSarze);
                formTabPage.CreateWmsBox(SwiftDimension.sdObject);
            }
            else
                formTabPage.VykresliDimenze();
        }
        protected override bool ShowStornoOnClosing()
        {
            bool showDialog = false;
            var fuserData = FuserData();
            KeyValueList kl2;
            Datastore ds = GetDataCwl.GetDatastore(Caller.Cowley, "pocet_realizovano_presunuto", fuserData, out kl2);
            // The RowCount test comes first, so the first cell is read only when a row exists. The
            // dialog is shown when there is no row or the first value is 0.
            if (ds.RowCount() == 0 || ds.GetItemInt32(0, 0) == 0) showDialog = true;
            return showDialog;
        }
    }
}

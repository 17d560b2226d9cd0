/*
 * Builds the pages of a terminal function that collects items into a WMS document and routes its
 * OK button. Finalizace makes the collecting page TabSber, whose boxes follow RichBoxOrderStart
 * and then the order from FFunction.NastavPoradiDimenzi. It then adds the scanned-items tab and,
 * as the Show switches allow, the document, remaining and position tabs, each filled by a numbered
 * select. Subclasses supply GetTypPolozky and may override the virtual switches. A click on OK
 * hands TabSber to NewEntryCreateStart, and every other event goes to the base class.
 */
using System;
using System.Collections.Generic;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Base of the terminal functions that collect items into a WMS document: the collecting page
    /// (TabSber), the document's items (TabDoklad) and what is left to collect (TabRozdil), and the
    /// OK button that saves the collected item.
    /// </summary>
    [Serializable]
    public abstract class FSber : FDoklad
    {
        protected FormTabPage TabSber;
        /// <summary>
        /// TabNasnimane is always made, while TabDoklad, TabRozdil and TabPozice stay null when
        /// their Show method returns false.
        /// </summary>
        protected TabPage TabNasnimane;
        protected TabPage TabDoklad;
        protected TabPage TabRozdil;
        protected TabPage TabPozice;
        protected Button BtnOk;

        protected FSber(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        /// <summary>Kind of item the page collects (column typ of the WMS item).</summary>
        protected abstract string GetTypPolozky();

        /// <summary>
        /// This is only the default title of the document tab, and the parameter zalozka_1
        /// overrides it.
        /// </summary>
        protected virtual string DocumentTabName => Message.GetMessage("GatWMS022676");

        /// <summary>The items of the source document are compared with what was collected.</summary>
        protected virtual bool KontrolovatMnozstvi => false;

        /// <summary>
        /// By default the document and remaining tabs show only for a document with a source, so a
        /// Podklad of 0 leaves just the collecting and scanned tabs.
        /// </summary>
        protected virtual bool ShowTabDoklad() => Podklad > 0;

        protected virtual bool ShowTabRozdil() => Podklad > 0;

        protected virtual bool ShowTabPozice() => false;

        /// <summary>The first boxes of the collecting page; the rest follow in the order of NastavPoradiDimenzi.</summary>
        protected virtual List<SwiftDimension> RichBoxOrderStart()
        {
            List<SwiftDimension> list = new List<SwiftDimension>();
            // The location box leads when the parameter zbozi_jako_prvni is anything but "A" or
            // when Umisteni1 is set. For example, "N" gives [Umisteni1, Zbozi], while "A" with
            // Umisteni1 = 0 gives just [Zbozi].
            if (GetParametr("zbozi_jako_prvni", "A") != "A" || Umisteni1 > 0) list.Add(SwiftDimension.richBoxUmisteni1);
            list.Add(SwiftDimension.richBoxZbozi);
            return list;
        }

        /// <summary>A new box of the collecting page is set up.</summary>
        protected virtual void TabSber_SetRichBoxEvent(FormTabPage sender, RichBox rb)
        {
        }

        protected override void Finalizace()
        {
            MakePanels(true);
            TabSber = new FormTabPage(Message.GetMessage("GatWMS022675"), this, GetTypPolozky(), true);
            // The handler is attached before any box exists, so every box the page makes through
            // CreateWmsBox passes through TabSber_SetRichBoxEvent.
            TabSber.SetRichBoxEvent += TabSber_SetRichBoxEvent;
            TabControl.AddChildControl(TabSber);
            TabSber.RichBoxOrder = FFunction.NastavPoradiDimenzi(RichBoxOrderStart(), this);

            Buttons buttons = new Buttons(DirectionType.Horizontal, DockType.Top);
            TabSber.AddChildControl(buttons);
            BtnOk = new Button("BUT_OK", "OK");
            buttons.AddChildControl(BtnOk);

            // Parameters zalozka_0 to zalozka_2 can replace the tab titles. Each browse reads its
            // own select, select_0 to select_3, with the function's user data.
            TabNasnimane = new TabPage("TabNasnimane", GetParametr("zalozka_0", Message.GetMessage("GatWMS022588")), true);
            TabControl.AddChildControl(TabNasnimane);
            TabNasnimane.AddBrowse(new WmsBrowse("browse_nasnimane", Sklad, "select_0", FuserData()) { EnableSelecting = true, EnableSorting = true });

            if (ShowTabDoklad())
            {
                TabDoklad = new TabPage("TabDoklad", GetParametr("zalozka_1", DocumentTabName), true);
                TabControl.AddChildControl(TabDoklad);
                TabDoklad.AddBrowse(new WmsBrowse("browse_doklad", Sklad, "select_1", FuserData()) { EnableSelecting = true, EnableSorting = true });
            }
            if (ShowTabRozdil())
            {
                TabRozdil = new TabPage("TabRozdil", GetParametr("zalozka_2", Message.GetMessage("GatWMS022677")), true);
                TabControl.AddChildControl(TabRozdil);
                TabRozdil.AddBrowse(new WmsBrowse("browse_rozdil", Sklad, "select_2", FuserData()) { EnableSelecting = true, EnableSorting = true });
            }
            if (ShowTabPozice())
            {
                TabPozice = new TabPage("TabPozice", Message.GetMessage("GatWMS023016"), true);
                TabControl.AddChildControl(TabPozice);
                TabPozice.AddBrowse(new WmsBrowse("browse_pozice", Sklad, "select_3", FuserData()) { EnableSelecting = true, EnableSorting = true });
            }

            ResetFormTabPage(TabSber);
            // VychoziZalozka is taken only as an index from 1 to one less than the tab count. With
            // four tabs, 1 to 3 are accepted, and 0 or 5 keep the current selection.
            if (VychoziZalozka > 0 && VychoziZalozka < TabControl.Controls.Count) TabControl.SelectedIndex = VychoziZalozka;
            // The selected tab is recorded as the calling page before it is reloaded.
            CallingTabPage = TabControl.Controls[TabControl.SelectedIndex] as TabPage;
            ReLoadSelectedPage();
        }

        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            // OK on the collecting page starts saving the entry read on TabSber, and the form that
            // NewEntryCreateStart returns becomes the next form.
            if (udalost == SwiftEvent.button_clicked && objectId == "BUT_OK")
                newForm = NewEntryCreateStart(TabSber);
            else
                base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
        }
    }
}

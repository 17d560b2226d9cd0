/*
 * Opens and finishes WMS documents that already exist: when no document is set it reports an
 * error, and it never asks for a source warehouse. The list of unfinished documents always opens
 * with OK/Cancel buttons. The title carries the document's datum_vzniku timestamp. Before
 * realization the user is asked to confirm when any item has an unfound count, and otherwise the
 * base return check runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Noris.Srv;
using static Noris.Repo.Classes;
using Swift;

namespace Noris.Cyvelin.WMS
{
    [Serializable]
    public class F22120 : FDoklad
    {
        #region Atributy a konstruktor

        public F22120
            (int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext) { }

        #endregion

        #region Metody

        /// <summary>
        /// MakePanels runs first, the info tabs are generated on those panels, and the page reload
        /// runs last, once the tabs exist.
        /// </summary>
        protected override void Finalizace()
        {
            this.BgColor = Color.LightBlue;
            base.MakePanels();

            // založky
            this.GenerujInfoZalozky(1, 3);

            this.ReLoadSelectedPage();
        }

        #endregion

        #region Předefinované metody FDoklad

        /// <summary>
        /// Returning true makes the base look for unfinished documents, and ConfigRozpracovane
        /// shapes that selection dialog.
        /// </summary>
        protected override bool HledatRozpracovane()
        {
            return true;
        }

        protected override void ConfigRozpracovane(ref SelectForm.Config config)
        {
            config.Buttons = SelectForm.ButtonsEnum.OkStorno;
            config.AlwaysShowDialog = true;
        }

        protected override bool VybiratZdrojovySklad(ref string reference)
        {
            return false;
        }

        protected override SwiftForm BeforeNewWmsDocument()
        {
            // A WmsDoklad of zero or less means no existing document was chosen, which this
            // function does not accept.
            if (this.WmsDoklad <= 0)
                Message.Error("Zavedené doklady funkce '%0' nejsou k dispozici.", this.Title);

            return base.BeforeNewWmsDocument();
        }


        public override string Title
        {
            // The getter appends the creation time in day.month.year hour:minute format to the
            // stored title on every read.
            get => this._title + ": " + SqlSelect.GetAttributeDateTime(22264, this.WmsDoklad, "datum_vzniku", AttributeTypes.AtrInsertedValue).ToString("dd.MM.yyyy HH:mm");
            set => this._title = value;
        }

        /// <summary>
        /// Kontrola stavů položek
        /// </summary>
        protected override SwiftForm RealizeCheck()
        {
            SwiftForm form = null;

            // The query returns the key of one item whose pocet_nenalezeno is above zero, so a
            // result above zero means at least one such item exists.
            if (SqlSelect.GetInt32("select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 p where p.wms_doklad = " + Format.ToSql(this.WmsDoklad) + " and isnull(p.pocet_nenalezeno, 0) > 0") > 0)
                form = new QuestionForm(this.Sklad, this.Uzivatel, Message.GetMessage(Message.GetMessage("GatWMS023348") + " " + Message.GetMessage("GatWMS022642", this.Title)), "RealizeCheck", false);

            // The base return check runs only when no confirmation question was needed.
            if (form == null)
                form = this.RealizeCheckReturn();

            return form;
        }

        protected override Boolean ShowStornoOnClosing()
        {
            return false;
        }

        #endregion
    }
}

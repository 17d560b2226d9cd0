/*
 * Four serializable form classes each adjust a base WMS function form by overriding its hooks:
 * titles, whether Dalsi or Storno is offered on closing, which selection steps run, and how the
 * context is set up. F22015 and F22017 derive from F22008, while F22023 and F22020 derive from
 * F22002. Each override either narrows the base answer, replaces it with a fixed value, or adds
 * steps after the base call. F22017 also keeps a flag for whether the Umisteni1 scan was
 * validated. ValidateStateChanged sets the flag, the Sber row setup reads it, and Reset clears it.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Security.Permissions;
using System.Xml.Serialization;
using Noris.LCS.Base;
using Noris.Srv;
using Swift;
using Datastore = Noris.Srv.Datastore;

namespace Noris.Cyvelin.WMS
{
    #region Eaplan jednosklad

    [Serializable]
    public class F22015 : F22008
    {
        #region Construction

        public F22015(int cislo, int sklad, int uzivatel, int modul, 
            System.Collections.Generic.Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        #endregion

        /// <summary>
        /// After the base reset, the current Zdroj is fed back through ProcessBarCodeZbozi as both
        /// the ref target and the input value, with 0 as the last argument. Because z is a local
        /// copy, this call never writes Zdroj itself.
        /// </summary>
        protected override void ResetFormTabPage(FormTabPage tabPage)
        {
            base.ResetFormTabPage(tabPage);
            int z = Zdroj;
            this.ProcessBarCodeZbozi(tabPage, ref z, z, 0);
        }

        /// <summary>
        /// Both closing checks only narrow the base answer. When the context flag OnlineInventura
        /// is true, neither Dalsi nor Storno is offered; otherwise the base decides.
        /// </summary>
        protected override bool ShowDalsiOnClosing()
        {
            return base.ShowDalsiOnClosing() && !InfoKontext.Get<bool>(KontextKeys.OnlineInventura);
        }
        protected override bool ShowStornoOnClosing()
        {
            return base.ShowStornoOnClosing() && !InfoKontext.Get<bool>(KontextKeys.OnlineInventura);
        }



        public override string Title
        {
            get
            {
                string ret = "";
                // With Umisteni1 and Zdroj both positive, the title is "(refU,refZ) " followed by
                // _title. If either is 0 or negative, only _title is returned.
                if (Umisteni1 > 0 && Zdroj > 0)
                    ret = "("+SqlSelect.GetReference(Umisteni1) + "," +SqlSelect.GetReference(Zdroj) + ") ";
                
                ret += this._title;
                return ret;
            }
            set { this._title = value; }
        }



        /// <summary>
        /// A Zbozi entry in the context overwrites Zdroj. The result is true only while Zdroj is
        /// still 0, so a source is selected only when neither the context nor earlier steps
        /// supplied one.
        /// </summary>
        protected override bool VybiratZdroj(ref string reference)
        {
            if (InfoKontext.ContainsKey(KontextKeys.Zbozi))
                Zdroj = InfoKontext.Get<int>(KontextKeys.Zbozi);
            return  Zdroj == 0;
        }
    }

    #endregion

    #region Inventura jednosklad

    [Serializable]
    public class F22017 : F22008
    {
        #region Construction

        public F22017(int cislo, int sklad, int uzivatel, int modul,
            System.Collections.Generic.Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        #endregion

        protected override void Finalizace()
        {
            // After base finalization, row deletion is turned off in the scanned list and the
            // collection tab is set to item type "Z".
            base.Finalizace();
            this.TabNasnimane.Browse.ButtonDelete = false;
            this.TabSber.TypPolozky = "Z";
        }
        protected override void Reset()
        {
            // Both scan flags are cleared, so when kontrola_pozice is "A" the next Umisteni1 row
            // starts unconfirmed.
            base.Reset();
            this.RozpracovanyScaned = false;
            this._validUmisteni1 = false;
        }

        //Dohledat nedokončeným nekončící ukončit a další
        protected override bool ShowDalsiOnClosing()
        {
            // Counts documents in state 'Z' for this function, warehouse and operator, leaving out
            // the current WmsDoklad. Dalsi is offered only when at least one such document exists
            // and ukoncitAdalsi is "A"; the default "N" turns it off.
            string sql = @"select count(*) from lcs.wms_doklad_22 
where stav = 'Z' 
and wms_funkce = "+Format.ToSql(this.CisloFunkceWms) + @" 
and sklad = " + Format.ToSql(this.Sklad) + @" 
and operator = " + Format.ToSql(this.Uzivatel) + @" 
and cislo_nonsubjektu <> "+Format.ToSql(this.WmsDoklad);
            int pocet = SqlSelect.GetInt32(sql);
            return pocet > 0 && GetParametr("ukoncitAdalsi", "N") == "A";
        }

        /// <summary>
        /// This and the next fixed overrides hide the position and difference tabs and skip
        /// source-position selection and document lookup.
        /// </summary>
        protected override bool ShowTabPozice()
        {
            return false;
        }
        protected override bool ShowTabRozdil()
        {
            return false;
        }

        protected override bool VybiratZdrojovouPozici(ref string reference)
        {
            return false;
        }

        protected override bool DohledavatWmsDoklad()
        {
            return false;
        }
        protected override SwiftForm BeforeNewWmsDocument()
        {
            // When WmsDoklad is 0 or negative, an error message naming the title and the warehouse
            // is raised before the base call.
            if (this.WmsDoklad <= 0)
                Message.Error("GatWMS023035",this.Title, SqlSelect.GetName(this.Sklad));
            return base.BeforeNewWmsDocument();
        }
        protected override bool ShowStornoOnClosing()
        {
            return false;
        }

        protected override void NastavKontext(WMSFunkce funkce, ref System.Collections.Generic.Dictionary<KontextKeys, object> kontext, Datastore inputParams)
        {
            // For functions 22003 and 22004 the context is left unchanged; every other function
            // goes through the base setup.
            switch (funkce)
            {
                case (WMSFunkce)22003:
                case (WMSFunkce)22004:
                    return;
            }
            base.NastavKontext(funkce, ref kontext, inputParams);
        }

        protected override void ConfigRozpracovane(ref SelectForm.Config config)
        {
            config.Buttons = SelectForm.ButtonsEnum.OkStorno ;
            config.AllowBarCodeRead = true;
        }

        //Schovat text řádku s umístěním1 když není realizován scan s daným umístěním
        protected override void TabSber_SetRichBoxEvent(FormTabPage sender, RichBox rb)
        {
            base.TabSber_SetRichBoxEvent(sender, rb);
            if (rb.Key == SwiftDimension.Umisteni1)
            {
                if (this.Umisteni1 > 0)
                {
                    // A row tagged "[KARDEX]" needs both a Kardex warehouse and a Kardex position,
                    // and it validates even an empty entry on Enter.
                    if (Kardex.JeSkladKardex(this.Sklad) && Kardex.JePoziceKardex(this.Umisteni1))
                    {
                        rb.Note = "[KARDEX]";
                        rb.ValidateEmptyTextOnEnter = true;
                    }
                    //Poku nemáme platnou definovanou pozici načteme to řádku ale to discabele upozorníme že se musí znovu re
                    if (this.GetParametr("kontrola_pozice", "N") == "A" && !this.RozpracovanyScaned && !this._validUmisteni1)
                    {
                        // The previous location is kept only as DefaultText and DefaultSubject.
                        // The visible text is cleared and marked unvalidated, so the position must
                        // be scanned again.
                        rb.IsValidated = false;
                        rb.ReadOnly = false;
                        rb.Confirmed = true;
                        rb.DefaultText = rb.Text;
                        rb.DefaultSubject = this.Umisteni1;
                        rb.Text = "";
                    }
                }
            }
        }
        /// <summary>
        /// True once the Umisteni1 box reports itself validated; Reset sets it back to false.
        /// </summary>
        private bool _validUmisteni1;
        public override void ValidateStateChanged(RichBox rb, FormTabPage tabPage, string codeType)
        {
            base.ValidateStateChanged(rb, tabPage, codeType);
            if (rb.Key == SwiftDimension.Umisteni1)
                _validUmisteni1 = rb.IsValidated;
            // In a Kardex warehouse the "[KARDEX]" note follows the validation of every box, not
            // only Umisteni1. It is removed once the box validates and appended when it does not;
            // the Contains check stops it from being added twice.
            if (Kardex.JeSkladKardex(this.Sklad))
            {
                if (rb.IsValidated)
                    rb.Note = rb.Note.Replace("[KARDEX]","");
                else
                    if (!rb.Note.Contains("[KARDEX]"))
                    rb.Note += "[KARDEX]";
            }
        }

        protected override SwiftForm RealizeCheck()
        {
            // Uses RealizeCheckReturn in place of the base RealizeCheck.
            SwiftForm ret = this.RealizeCheckReturn();
            return ret;
        }

    }
    #endregion

    #region Presun jednosklad

    [Serializable]
    public class F22023 : F22002
    {
        #region Construction

        public F22023(int cislo, int sklad, int uzivatel, int modul, 
            System.Collections.Generic.Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        #endregion



        public override string Title
        {
            get
            {
                string ret = "";
                // With a Podklad the title reads "(refP z refS do refS2) " followed by _title;
                // without one it reads "(z refS do refS2) " followed by _title.
                if (this.DokladSPodkladem)
                    ret = SqlSelect.GetReference(this.Podklad) + " ";
                ret += "z "+SqlSelect.GetReference(this.Sklad) +" do "+SqlSelect.GetReference(this.Sklad2);
                ret = "(" + ret + ") " + this._title;
                return ret;
            }
            set { this._title = value; }
        }

        protected override bool VybiratCilovySklad(ref string reference)
        {
            // The target warehouse is selected only when implicitni_sklad2 is "N" or unset, since
            // the default is "N". Any other value skips the step.
            return this.GetParametr("implicitni_sklad2", "N") == "N";
        }

    }
    #endregion

    #region Příjemka vyrobku jednosklad a presun jednosklad

    [Serializable]
    public class F22020 : F22002
    {
        #region Construction

        public F22020(int cislo, int sklad, int uzivatel, int modul, 
            System.Collections.Generic.Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        #endregion
        /// <summary>
        /// This fixed class number is the only change from F22002.
        /// </summary>
        protected override int PodkladClassNumber
        {
            get
            {
                return -214;
            }
        }

    }

    #endregion
}

/*
 * Drives a WMS function that binds a new WMS document to a zasilka for a podklad, keeping shared
 * state in the _zasilka ZasilkaCreateInfo field. With WmsDoklad at 0, the flow selects a podklad
 * and checks relation 22692 and "kontrola_vychystani". It then warns about related documents and
 * either selects an existing zasilka, which gets a transport check, or hands the shared info to
 * the VytvoreniNoveZasilky child form. Each branch ends in CreateNewWmsDocument. With a document
 * already set, Start reads poradac_zasilek and zasilka through "get_poradac_zasilek" instead.
 * AfterNewWmsDocument may then write the confirmed transport mode onto the podklad. The close
 * dialog adds buttons that start a new zasilka or close it through the follow-up F22103 function.
 */
using System;
namespace Noris.Cyvelin.WMS
{
    using Newtonsoft.Json;
    using static Noris.Repo.Classes;
    using Noris.Srv;
    using Swift;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;
    [Serializable]
    public partial class F22102 : F22002
    {
        /// <summary>
        /// Serializable state passed between F22102 and its child form and through FlowParams.
        /// Podklad and PodkladClassNumber are fixed at construction, while the internal fields are
        /// changed step by step.
        /// </summary>
        [Serializable]
        public class ZasilkaCreateInfo
        {
            internal int Podklad { get; private set; }

            internal int PodkladClassNumber { get; private set; }

            /// <summary>
            /// Stays 0 until an existing record is selected or a new one is generated.
            /// </summary>
            internal int Zasilka;

            internal int PoradacZasilek;

            /// <summary>
            /// The constructor sets this to true. While it is false, the child form skips its
            /// transport query.
            /// </summary>
            internal bool KontrolaDopravy;

            internal int DopravaZasilka;

            /// <summary>
            /// Set only by a confirmed transport mismatch. It suppresses the mismatch question and
            /// enables the attribute write in AfterNewWmsDocument.
            /// </summary>
            internal bool PovolitZmenuDopravy;

            public ZasilkaCreateInfo(int podklad, int classNumber, int poradacZasilek)
            {
                Zasilka = 0;
                Podklad = podklad;
                PodkladClassNumber = classNumber;
                PoradacZasilek = poradacZasilek;
                PovolitZmenuDopravy = false;
                DopravaZasilka = 0;
                KontrolaDopravy = true;
            }
        }

        /// <summary>
        /// Null until Start finds exactly one row or _VyberZasilky runs. A return from the child
        /// form replaces it with the instance the child puts in FlowParams.
        /// </summary>
        private ZasilkaCreateInfo _zasilka;


        #region Implementace WMSForm 

        public F22102(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        { }

        /// <summary>
        /// Start formuláře - vstupní proměnné Modul, Funkce, Doklad a Polozka
        /// </summary> 
        protected override SwiftForm Start()
        {
            // A zero WmsDoklad starts the full selection flow. Otherwise the existing document is
            // continued.
            if (WmsDoklad == 0)
                return _VyberPodkladu();
            else
            { 
                KeyValueList prm = FuserData();
                Datastore ds;
                
                KeyValueList operation;
                ds = GetDataCwl.GetDatastore(Caller.Cowley, "get_poradac_zasilek", prm, null, null, out operation);
                
                // Only exactly one row fills _zasilka and Zasilka. Any other count leaves both as
                // they were and still goes to CreateNewWmsDocument.
                if(ds.RowCount() == 1)
                {
                    Zasilka = ds.GetItemInt32(0, "zasilka", 0);
                    // Math.Abs stores the class number as positive, for example -214 becomes 214,
                    // as the Cowley lookup and SetAttribute later expect.
                    _zasilka = new ZasilkaCreateInfo(Podklad, Math.Abs(PodkladClassNumber), ds.GetItemInt32(0, "poradac_zasilek"))
                    {
                        Zasilka = (int)Zasilka
                    };
                }
                
                return CreateNewWmsDocument();
            }
        }

        private SwiftForm _VyberPodkladu()
        {
            SwiftForm retn = null;
            // An already known Podklad (positive) skips the selection and goes straight to the
            // position check.
            if (Podklad <= 0)
            {
                string reference = "";
                string key = "VyberPodkladu";
                bool multiPanel = false;
                string label = Message.GetMessage("GatWMS023065");
                // Classes -214 and 211 get their own label. Any other class keeps GatWMS023065.
                switch (PodkladClassNumber)
                {
                    case -214:
                        label = Message.GetMessage("GatWMS023066");
                        break;
                    case 211:
                        label = Message.GetMessage("GatWMS022772");
                        break;
                }
                var config = new SelectForm.Config("podklad", SelectForm.ButtonsEnum.OkStorno, true, true, true, label)
                {
                    UserData = FuserData()
                };
                // The list receives the signed class number as "trida", unlike ZasilkaCreateInfo,
                // which stores the absolute value.
                config.UserData.Reset("trida", PodkladClassNumber);
                config.Reference = reference;
                config.MultiPanel = multiPanel;
                retn = new SelectForm(Sklad, Uzivatel, key, config);
            }
            if (retn == null)
                retn = _KontrolaPozice();
            return retn;
        }

        /// <summary>
        /// Relation 22692 is read with the podklad on the right side. A count other than exactly
        /// one, such as 0 or 2, raises a question whose yes/ok answer continues to
        /// _KontrolaVychystani. Any other answer closes the form.
        /// </summary>
        private SwiftForm _KontrolaPozice()
        {
            SwiftForm retn = null;
            Int32Array posledniPoradac;
            if (SqlSelect.GetRecordsForRelation(22692, Podklad, RelationSide.Right, out posledniPoradac) != 1)
                retn = new QuestionForm(Sklad, Uzivatel, Message.GetMessage("GatWMS022790"), "KontrolaPozice", false);
            if (retn == null)
                retn = _KontrolaVychystani();

            return retn;
        }

        private SwiftForm _KontrolaVychystani()
        {
            SwiftForm retn = null;
            KeyValueList prm = FuserData();
            prm.Reset("podklad", Podklad);
            Datastore ds;
            
            KeyValueList operation;
            ds = GetDataCwl.GetDatastore(Caller.Cowley, "kontrola_vychystani", prm, null, null, out operation);


            // Any row from "kontrola_vychystani" requires confirmation before zasilka selection.
            if (ds.RowCount() != 0)
                retn = new QuestionForm(Sklad, Uzivatel, Message.GetMessage("GatWMS023067"), "KontrolaVychystani", false);
            if (retn == null)
                retn = _VyberZasilky();

            return retn;
        }

        private SwiftForm _VyberZasilky()
        {
            SwiftForm retn = null;
            KeyValueList prm = FuserData();
            prm.Reset("podklad", Podklad);
            Datastore ds;
            
            KeyValueList operation;
            ds = GetDataCwl.GetDatastore(Caller.Cowley, "souvisejici_vydejky_balene", prm, null, null, out operation);


            // These two warnings do not stop the flow. Both queries use the same prm.
            if (ds.RowCount() != 0)
                Message.Warning("GatWMS022554");
            
            ds = GetDataCwl.GetDatastore(Caller.Cowley, "souvisejici_vydejky_nebalene", prm, null, null, out operation);


            if (ds.RowCount() != 0)
                Message.Warning("GatWMS022555");

            // A fresh info object with PoradacZasilek 0 replaces any earlier one, so a child
            // started from here always begins with poradac selection. Rerunning this from the
            // transport check resets the state in the same way.
            _zasilka = new ZasilkaCreateInfo(Podklad, Math.Abs(PodkladClassNumber), 0);

            #region SelectForm - Vyber zasilky
            string reference = "";
            string key = "VyberZasilky";
            // OkNovyStorno adds a button whose return sets "new", handled under "VyberZasilky".
            var config = new SelectForm.Config("zasilka_intelek", SelectForm.ButtonsEnum.OkNovyStorno, true, true, true, "Výběr zásilky")
            {
                UserData = FuserData()
            };
            config.UserData.Reset("podklad", Podklad);
            config.Reference = reference;
            SelectForm selForm = new SelectForm(Sklad, Uzivatel, key, config);
            // When the list is empty, the creation flow starts directly. If the child produced no
            // ChildForm, null is returned.
            if (selForm.DataStore.RowCount() == 0)
            {
                var child = new VytvoreniNoveZasilky(Sklad, Uzivatel, _zasilka);
                if (child.ChildForm != null) retn = child;
            }
            else retn = selForm;
            #endregion 
            return retn;
        }

        /// <summary>
        /// Queries transport for the selected existing zasilka and overwrites DopravaZasilka and
        /// PoradacZasilek on _zasilka. A mismatch asks once, but either answer leads to
        /// CreateNewWmsDocument.
        /// </summary>
        private SwiftForm _KontrolaDopravyZasilka()
        {
            SwiftForm retn = null;
            KeyValueList prm = FuserData();
            prm.Reset("podklad", Podklad);
            string operace = "doprava_existujici_zasilka";
            prm.Reset("zasilka", _zasilka.Zasilka);
            Datastore ds;
            
            KeyValueList operation;
            ds = GetDataCwl.GetDatastore(Caller.Cowley, operace, prm, null, null, out operation);


            // With a row count other than one this warns and returns to shipment selection.
            if (ds.RowCount() != 1)
            {
                Message.Warning("GatWMS023068");
                return _VyberZasilky();
            }
            _zasilka.DopravaZasilka = ds.GetItemInt32(0, "zpus_dopravy_zasilka", 0);
            _zasilka.PoradacZasilek = ds.GetItemInt32(0, "poradac_zasilek", 0);
            int dopravaVydejky = ds.GetItemInt32(0, "zpus_dopravy_vydejka", 0);

            // Example: zpus_dopravy_vydejka 2 against zpus_dopravy_zasilka 4, with the change not
            // yet allowed, shows GatWMS023069 with both names.
            if (dopravaVydejky != _zasilka.DopravaZasilka && !_zasilka.PovolitZmenuDopravy)
                retn = new QuestionForm(Sklad, Uzivatel, Message.GetMessage("GatWMS023069", ds.GetItemString(0, "zpus_dopravy_vydejka_nazev"), ds.GetItemString(0, "zpus_dopravy_zasilka_nazev")), "KontrolaDopravyZasilka", false);
            if (retn == null)
                retn = CreateNewWmsDocument();
            return retn;
        }

        /// <summary>
        /// Metoda volaná po vytvoření nového wms dokladu
        /// </summary>
        protected override SwiftForm AfterNewWmsDocument(bool newWmsDocument)
        {
            // Writes zpus_dopravy onto the podklad record only for a newly created document, a
            // confirmed change and a mode above 0. For example, a confirmed zasilka mode 4 sets
            // the podklad's zpus_dopravy to 4.
            if (newWmsDocument && _zasilka.PovolitZmenuDopravy && _zasilka.DopravaZasilka > 0)
                SqlSelect.SetAttribute(Math.Abs(PodkladClassNumber), Podklad, "zpus_dopravy", AttributeTypes.AtInt32, _zasilka.DopravaZasilka);
            return null;
        }

        #endregion

        #region Eventy

        /// <summary>
        /// Metoda, která se zavolá po návratu z jiného formuláře
        /// </summary>
        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "VyberPodkladu":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        int podklad = inputParams.GetInt32("value", 0);
                        // A non-positive value without cancel sets neither newForm nor closed.
                        if (podklad > 0)
                        {
                            Podklad = podklad;
                            // Podklad must be assigned before the warehouse switch and the checks,
                            // because all of them read it.
                            ZmenaSkladuPodlePodkladu(Podklad);
                            newForm = _KontrolaPozice();
                        }
                    }
                    else closed = true;
                    break;
                case "KontrolaPozice":
                    switch (((inputParams))["answer"] as string)
                    {
                        case "yes":
                        case "ok":
                            newForm = _KontrolaVychystani();
                            break;
                        default:
                            closed = true;
                            break;
                    }
                    break;
                case "KontrolaVychystani":
                    switch (((inputParams))["answer"] as string)
                    {
                        case "yes":
                        case "ok":
                            newForm =_VyberZasilky();
                            break;
                        default:
                            closed = true;
                            break;
                    }
                    break;
                case "VyberZasilky":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        // "new" separates the Nový button from picking a row.
                        if (!inputParams.GetBoolean("new", false))
                        {
                            // The id is kept both in Zasilka and on _zasilka, because
                            // _KontrolaDopravyZasilka reads it from _zasilka.
                            Zasilka = inputParams.GetInt32("value", 0);
                            _zasilka.Zasilka = (int)Zasilka;
                            newForm = _KontrolaDopravyZasilka();
                        }
                        else
                        {
                            var child = new VytvoreniNoveZasilky(Sklad, Uzivatel, _zasilka);
                            if (child.ChildForm != null) newForm = child;
                        }
                    }
                    else closed = true;
                    break;
                case "VytvoreniNoveZasilky":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        // The child stores its info object under "zasilka" only after a successful
                        // generation, and its id becomes the document's Zasilka.
                        _zasilka = ((inputParams))["zasilka"] as ZasilkaCreateInfo;
                        Zasilka = _zasilka.Zasilka;
                        newForm = CreateNewWmsDocument();
                    }
                    else closed = true;
                    break;
                case "KontrolaDopravyZasilka":
                    switch (((inputParams))["answer"] as string)
                    {
                        case "yes":
                        case "ok":
                            // Only yes/ok allows the change. Any other answer still creates the
                            // document, just without the transport write.
                            _zasilka.PovolitZmenuDopravy = true;
                            break;
                        default:
                            break;
                    }
                    newForm = CreateNewWmsDocument();
                    break;
                case "UzavreniFunkce":                 
                    // "NovaZasilka" restarts creation only when the document's Stav attribute on
                    // class 22264 is "R". Any other answer or state goes to the base handler.
                    if (inputParams.GetString("answer", "") == "NovaZasilka" && "R" == SqlSelect.GetAttributeString(22264, WmsDoklad, "Stav", false))
                    {
                        // Clears the document, the zasilka id and the form's controls but keeps
                        // _zasilka's podklad and PoradacZasilek. With a positive PoradacZasilek,
                        // the child goes straight to nakladovy_kus selection.
                        WmsDoklad = 0;
                        Zasilka = null;
                        _zasilka.Zasilka = 0;
                        CallingTabPage = null;
                        this.Controls.Clear();
                        var child = new VytvoreniNoveZasilky(Sklad, Uzivatel, _zasilka);
                        if (child.ChildForm != null)
                            newForm = child;
                    }
                    else
                        base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }
        #endregion

        #region Dokončení
        /// <summary>
        /// For StavVychystani the current Podklad is placed in the context. Other functions use the
        /// base context.
        /// </summary>
        protected override void NastavKontext(WMSFunkce funkce, ref Dictionary<KontextKeys, object> kontext, Datastore inputParams)
        {
            switch (funkce)
            {
                case WMSFunkce.StavVychystani:
                    kontext.Reset(KontextKeys.HT_KEY_PODKLAD, Podklad);
                    break;

                default:
                    base.NastavKontext(funkce, ref kontext, inputParams);
                    break;
            }
        }
        protected override SwiftForm RealizeCheck()
        {
            SwiftForm retn = null;

            // The question is shown only when FlowParams "RealizaceUkonceni" is true and
            // JeVseSplneno returns false. Every other case goes to RealizeCheckReturn.
            if ((bool)FlowParams["RealizaceUkonceni"])
            {
                if (!JeVseSplneno())
                    retn = new QuestionForm(Sklad, Uzivatel, Message.GetMessage("GatWMS022649"), "RealizeCheck", false);
            }
            
            if (retn == null) retn = RealizeCheckReturn();

            return retn;
        }

        protected override SwiftForm RealizeAfter()
        {
            // The "UzavritZasilku" flag is set only by the Ukoncit&ZavritZasilku button, just
            // before Realizace(true).
            bool uzavritZasilku = FlowParams.GetBoolean("UzavritZasilku", false);
            if (uzavritZasilku)
            {
                int navaznaFunkce = Convert.ToInt32(GetParametr("navazna_funkce", ""));
                if (navaznaFunkce > 0)
                {
                    Dictionary<KontextKeys, object> kontext = new Dictionary<KontextKeys, object>();
                    // The follow-up function is started with an empty context. UzavreniZasilky
                    // runs only if the result is an F22103, and any other result reports the
                    // function number.
                    var etapa = FModul.RunWmsFunction(navaznaFunkce, Sklad, Uzivatel, Modul, kontext, "") as F22103;
                    if (etapa != null)
                        etapa.UzavreniZasilky((int)Zasilka);
                    else
                        Message.Error("GatWMS023070", navaznaFunkce.ToString());

                }
            }
            return RealizeAfterReturn();
        }

        #region CloseDialog

        /// <summary>
        /// Both buttons are inserted at position 1. The second appears only when navazna_funkce is
        /// positive. Their ids come back prefixed with "BUT_".
        /// </summary>
        protected override FFunction.CloseDialog CloseDialogForm()
        {
            FFunction.CloseDialog retn = base.CloseDialogForm();
            retn.InsertButton(Message.GetMessage("GatWMS022630"), "NovaZasilka", 1);
            int navaznaFunkce = Convert.ToInt32(GetParametr("navazna_funkce", ""));
            if (navaznaFunkce > 0)
                retn.InsertButton(Message.GetMessage("GatWMS023071"), "Ukoncit&ZavritZasilku", 1);
            return retn;
        }

        protected override void CloseDialog_ButtonClickedEvent(ref bool closed, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            switch (objectId)
            {
                case "BUT_NovaZasilka":
                    KeyValueList prm = FuserData();
                    prm.Reset("wms_doklad", WmsDoklad);
                    Datastore pocetKeZabaleni;
                    
                    KeyValueList operation;
                    // Any row for this WmsDoklad raises the "ZalozitNovouZasilku" question. No
                    // rows only shows an error and opens no form.
                    pocetKeZabaleni = GetDataCwl.GetDatastore(Caller.Cowley, "pocet_k_zabaleni_intelek", prm, null, null, out operation);


                    if (pocetKeZabaleni.RowCount() > 0)
                        newForm = new QuestionForm(Sklad, Uzivatel, Message.GetMessage("GatWMS022812"), "ZalozitNovouZasilku", false);
                    else
                        Message.Error("GatWMS023072");
                    break;
                case "BUT_Ukoncit&ZavritZasilku":
                    // The flag must be in FlowParams before Realizace runs, so that RealizeAfter
                    // sees it.
                    FlowParams.Reset("UzavritZasilku", true);
                    newForm = Realizace(true);
                    break;
                default:
                    base.CloseDialog_ButtonClickedEvent(ref closed, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }
        }

        protected override void CloseDialog_ComeBackEvent(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            // The dialog closes by default. Only "no" or "cancel" keeps it open, while yes/ok also
            // runs Realizace(false).
            closed = true;
            switch (flowKey)
            {
                case "ZalozitNovouZasilku":
                    switch (((inputParams))["answer"] as string)
                    {
                        case "yes":
                        case "ok":
                            newForm = Realizace(false);
                            break;
                        case "no":
                        case "cancel":
                            closed = false;
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    base.CloseDialog_ComeBackEvent(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }

        #endregion
        #endregion
    }
}

/*
 * Runs a chain of dialogs that ends in generating a new record through the Cowley function
 * "GenerovaniZasilky", all working on one shared ZasilkaCreateInfo instance. When PoradacZasilek
 * is already positive, the constructor opens the nakladovy_kus selection at once. Otherwise it
 * first asks for poradac_zasilek and then runs three checks in order: the
 * "zasilky_jinych_poradacu" query, the "posledni_zasilka" query and the transport comparison. Each
 * check either shows a question, whose yes/ok answer moves on to the next step, or passes straight
 * on. Each child form returns through ZpracujUdalostComeBack under the flow key it was created
 * with, and the outcome is left in FlowParams as "zasilka" and "canceled".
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
    public partial class F22102
    {
        #region Form
        /// <summary>
        /// Child flow form that the parent opens only when its constructor has produced a ChildForm
        /// to show first.
        /// </summary>
        [Serializable]
        public class VytvoreniNoveZasilky : WmsForm
        {
            /// <summary>
            /// Holds the reference handed in by the parent, so every field changed here
            /// (PoradacZasilek, DopravaZasilka, PovolitZmenuDopravy, Zasilka) changes the caller's
            /// object too.
            /// </summary>
            public ZasilkaCreateInfo Zasilka { get; private set; }

            public VytvoreniNoveZasilky(int sklad, int uzivatel, ZasilkaCreateInfo zasilka) : base(sklad, uzivatel)
            {
                Zasilka = zasilka;
                // The parent's ComeBack handler switches on this exact string, so the two must
                // stay equal.
                FlowKey = "VytvoreniNoveZasilky";
                // A positive PoradacZasilek skips selection and all three checks, including the
                // transport check, and goes straight to nakladovy_kus selection.
                if (Zasilka.PoradacZasilek > 0)
                    ChildForm = _VytvorNovouZasilku();
                else
                    ChildForm = _VyberPoradaceZasilek();
            }
            #region Zakládání nové jednotky intelogistiky
            /// <summary>
            /// Offers the poradac_zasilek list with OK/Storno. The choice comes back under
            /// "VyberPoradaceZasilek" as "value". The transport check also calls this to restart
            /// selection when its query does not return exactly one row.
            /// </summary>
            private SwiftForm _VyberPoradaceZasilek()
            {
                SwiftForm retn = null;
                KeyValueList prm = FuserData();
                prm.Reset("podklad", Zasilka.Podklad);
                string reference = "";
                string key = "VyberPoradaceZasilek";
                var config = new SelectForm.Config("poradac_zasilek", SelectForm.ButtonsEnum.OkStorno, true, true, true, "Výběr pořadače zásilek")
                {
                    UserData = FuserData(),
                    Reference = reference
                };
                retn = new SelectForm(Sklad, Uzivatel, key, config);

                return retn;
            }

            /// <summary>
            /// Queries "zasilky_jinych_poradacu" for the podklad and the chosen PoradacZasilek. Any
            /// row raises a question answered under "ZasilkyJinychPoradacu". No rows passes
            /// silently to the next check.
            /// </summary>
            private SwiftForm _ZasilkyJinychPoradacu()
            {
                SwiftForm retn = null;
                KeyValueList prm = FuserData();
                prm.Reset("podklad", Zasilka.Podklad);
                prm.Reset("poradac_zasilek", Zasilka.PoradacZasilek);
                Datastore ds;
                
                KeyValueList operation;
                ds = GetDataCwl.GetDatastore(Caller.Cowley, "zasilky_jinych_poradacu", prm, null, null, out operation);


                if (ds.RowCount() != 0)
                    retn = new QuestionForm(Sklad, Uzivatel, Message.GetMessage("GatWMS023073"), "ZasilkyJinychPoradacu", false);

                if (retn == null)
                    retn = _PosledniZasilka();
                return retn;
            }

            /// <summary>
            /// Same pattern with the "posledni_zasilka" query. With no rows it falls through to the
            /// transport check.
            /// </summary>
            private SwiftForm _PosledniZasilka()
            {
                SwiftForm retn = null;
                KeyValueList prm = FuserData();
                prm.Reset("podklad", Zasilka.Podklad);
                prm.Reset("poradac_zasilek", Zasilka.PoradacZasilek);
                Datastore ds;
                
                KeyValueList operation;
                ds = GetDataCwl.GetDatastore(Caller.Cowley, "posledni_zasilka", prm, null, null, out operation);


                if (ds.RowCount() != 0)
                    retn = new QuestionForm(Sklad, Uzivatel, Message.GetMessage("GatWMS023074"), "PosledniZasilka", false);

                if (retn == null)
                    retn = _KontrolaDopravyPoradac();
                return retn;
            }

            /// <summary>
            /// The transport check runs only while KontrolaDopravy is true. When it is false,
            /// creation follows directly.
            /// </summary>
            private SwiftForm _KontrolaDopravyPoradac()
            {
                SwiftForm retn = null;
                if (Zasilka.KontrolaDopravy)
                {
                    KeyValueList prm = FuserData();
                    prm.Reset("podklad", Zasilka.Podklad);
                    string operace = "doprava_nova_zasilka";
                    prm.Reset("poradac_zasilek", Zasilka.PoradacZasilek);
                    Datastore ds;
                    
                    KeyValueList operation;
                    ds = GetDataCwl.GetDatastore(Caller.Cowley, operace, prm, null, null, out operation);


                    // With a row count other than one this warns and returns to organizer
                    // selection. Otherwise the organizer is overwritten with the value read back.
                    if (ds.RowCount() != 1)
                    {
                        Message.Warning("GatWMS023068");
                        return _VyberPoradaceZasilek();
                    }
                    // Missing column values read as 0. The PoradacZasilek chosen earlier is
                    // replaced by the one the query returns.
                    Zasilka.DopravaZasilka = ds.GetItemInt32(0, "zpus_dopravy_zasilka", 0);
                    Zasilka.PoradacZasilek = ds.GetItemInt32(0, "poradac_zasilek", 0);
                    int dopravaVydejky = ds.GetItemInt32(0, "zpus_dopravy_vydejka", 0);

                    // Example: zpus_dopravy_vydejka 3 and zpus_dopravy_zasilka 5 with
                    // PovolitZmenuDopravy false shows the question naming both. Equal modes, or a
                    // change already allowed, go on to creation without asking.
                    if (dopravaVydejky != Zasilka.DopravaZasilka && !Zasilka.PovolitZmenuDopravy)
                        retn = new QuestionForm(Sklad, Uzivatel, Message.GetMessage("GatWMS023075", ds.GetItemString(0, "zpus_dopravy_vydejka_nazev"), ds.GetItemString(0, "zpus_dopravy_zasilka_nazev")), "KontrolaDopravyPoradac", false);
                }
                if (retn == null)
                    retn = _VytvorNovouZasilku();
                return retn;
            }

            /// <summary>
            /// The nakladovy_kus list is filtered by PoradacZasilek through prm. The chosen id
            /// comes back under "VytvorNovouZasilku".
            /// </summary>
            private SwiftForm _VytvorNovouZasilku()
            {
                SwiftForm retn = null;
                KeyValueList prm = FuserData();                
                prm.Reset("poradac_zasilek", Zasilka.PoradacZasilek);
                string reference = "";
                string key = "VytvorNovouZasilku";
                
                var config = new SelectForm.Config("nakladovy_kus", SelectForm.ButtonsEnum.OkStorno, true, true, true, "Výběr nákladového kusu")
                {
                    UserData = prm,
                    Reference = reference
                };
                retn = new SelectForm(Sklad, Uzivatel, key, config);

                return retn;
            }
            #endregion
            #region Events
            /// <summary>
            /// Each case either sets newForm to the next step or sets closed. cancel starts from
            /// the child's "canceled" flag and is forced true when a question gets any answer other
            /// than yes/ok.
            /// </summary>
            protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
            {
                bool cancel = inputParams.GetBoolean("canceled", false);
                switch (flowKey)
                {
                    case "VyberPoradaceZasilek":
                        if (!inputParams.GetBoolean("canceled", false))
                        {
                            // A missing "value" gives 0.
                            Zasilka.PoradacZasilek = inputParams.GetInt32("value", 0);
                            newForm = _ZasilkyJinychPoradacu();
                        }
                        else closed = true;
                        break;
                    case "ZasilkyJinychPoradacu":
                        // A missing or non-string answer becomes null and falls to the default
                        // branch, which closes the form as cancelled.
                        switch (((inputParams))["answer"] as string)
                        {
                            case "yes":
                            case "ok":
                                newForm = _PosledniZasilka();
                                break;
                            default:
                                closed = true;
                                cancel = true;
                                break;
                        }
                        break;
                    case "PosledniZasilka":
                        switch (((inputParams))["answer"] as string)
                        {
                            case "yes":
                            case "ok":
                                newForm = _KontrolaDopravyPoradac();
                                break;
                            default:
                                closed = true;
                                cancel = true;
                                break;
                        }
                        break;
                    case "KontrolaDopravyPoradac":
                        switch (((inputParams))["answer"] as string)
                        {
                            case "yes":
                            case "ok":
                                // Confirming the mismatch allows the change. Creation then follows
                                // without rerunning the comparison, and the parent later writes
                                // the mode onto the podklad.
                                Zasilka.PovolitZmenuDopravy = true;
                                newForm = _VytvorNovouZasilku();
                                break;
                            default:
                                closed = true;
                                cancel = true;
                                break;
                        }
                        break;
                    case "VytvorNovouZasilku":
                        if (inputParams.GetBoolean("canceled", false))
                            closed = true;
                        else
                        {
                            int nakladovyKus = inputParams.GetInt32("value", 0);
                            // The Cowley instance is opened for the podklad's class and folder,
                            // and the using block disposes it after the run.
                            using (INrsCowley cowley = NrsCowley.GetCowley(Zasilka.PodkladClassNumber, "GenerovaniZasilky", SqlSelect.GetFolderNumber(Zasilka.Podklad), true))
                            {
                                // The run covers the single podklad record. Parameters go into row
                                // 0 and ParamsOK is set before Run.
                                cowley.Initialize(new Int32Array(new int[] { Zasilka.Podklad }), Caller.Cowley);
                                cowley.Params.SetItem<int>(0, "poradac_zasilek", Zasilka.PoradacZasilek);
                                cowley.Params.SetItem<string>(0, "povolit_zmenu_zasilky", "A");
                                cowley.Params.SetItem<int>(0, "nakladovy_kus", nakladovyKus);
                                cowley.ParamsOK = true;
                                cowley.Run();
                                // The first result is taken as the new record id, and the whole
                                // info object is handed to the parent through FlowParams
                                // "zasilka". An empty result only shows an error and leaves the
                                // form open, because neither closed nor newForm is set.
                                if (cowley.ResultSet.Count > 0)
                                {
                                    Zasilka.Zasilka = cowley.ResultSet[0];
                                    FlowParams.Reset("zasilka", Zasilka);
                                    closed = true;
                                }
                                else
                                    Message.Error("GatWMS022361");
                            }
                        }
                        break;
                    default:
                        base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                        break;
                }
                // Written for every flow key, including those passed to the base handler, so the
                // parent always finds a "canceled" value.
                FlowParams.Reset("canceled", cancel);
            }
            #endregion
        }
        #endregion
    }
}

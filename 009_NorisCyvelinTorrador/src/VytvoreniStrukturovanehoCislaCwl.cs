using System;
using System.Collections.Generic;
using System.Linq;
using Noris.LCS.Warehouse;
using Noris.Srv;
using Noris.Repo;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Cowley pro vytvareni strukturovaneho cisla pro kmenovou kartu
    /// </summary>
    public class VytvoreniStrukturovanehoCislaCwl : NrsCowley
    {
        #region Pomocne tridy
        /// <summary>
        /// Vysledek vytvoreni strukturovaneho cisla
        /// </summary>
        public class StrukturovaneCisloResult
        {
            /// <summary>
            /// Reference
            /// </summary>
            public string Reference { get; private set; }

            /// <summary>
            /// Nazev
            /// </summary>
            public string Nazev { get; private set; }

            /// <summary>
            /// Vybrane vztahy podle nazvu vztahu
            /// </summary>
            public Dictionary<string, int> Vztahy { get; private set; }

            /// <summary>
            /// Inicializace StrukturovaneCisloResult
            /// </summary>
            public StrukturovaneCisloResult(Datastore ds)
            {
                // Reads row 0 of the datastore passed in, here the cowley parameters, so the
                // result is a snapshot taken when it is built.
                this.Reference = ds.GetItem<string>(0, "reference");
                this.Nazev = ds.GetItem<string>(0, "nazev");
                this.Vztahy = new Dictionary<string, int>();
                // One entry per relation name in VztahyDict; a relation left unset is stored as 0.
                foreach (string key in VztahyDict.Keys)
                    this.Vztahy.Add(key, ds.GetRelation(0, key));
            }
        }
        #endregion

        #region Parametry cowley 

        /// <summary>
        /// Reference
        /// </summary>
        protected string Param_Reference
        {
            get { return Params.GetItem<string>(0, "reference"); }
            set { Params.SetItem(0, "reference", value); }
        }

        /// <summary>
        /// Nazev subjektu
        /// </summary>
        protected string Param_Nazev
        {
            get { return Params.GetItem<string>(0, "nazev"); }
            set { Params.SetItem(0, "nazev", value); }
        }

        /// <summary>
        /// Trida vztahu - nazev vztahu
        /// </summary>
        public static Dictionary<string, int> VztahyDict
        {
            get
            {
                // A new dictionary is built on every access. Its order drives the order of the
                // parts in the structured code, so reordering entries changes every generated
                // reference.
                return new Dictionary<string, int>()
                {
                     {"druh_plastu", Globals.Classes.DruhPlastu }
                    ,{"plnic_materialu", Globals.Classes.PlnicMaterialu }
                    ,{"procento_plnice", Globals.Classes.ProcentoPlnice }
                    ,{"povrchova_uprava", Globals.Classes.PovrchovaUprava }
                    ,{"forma_materialu", Globals.Classes.FormaMaterialu }
                    ,{"barva", Globals.Classes.Barva }
                    ,{"materialovy_kod", Globals.Classes.MaterialovyKod }
                    ,{"tekutost_materialu", Globals.Classes.TekutostMaterialu }
                    ,{"houzevnatost_materialu", Globals.Classes.HouzevnatostMaterialu }
                    ,{"pevnost_materialu", Globals.Classes.PevnostMaterialu }
                    ,{"teplotni_odolnost_materialu", Globals.Classes.TeplotniOdolnostMaterialu }
                };
            }
        }
        #endregion

        /// <summary>
        /// Urceni tridy pro vztah parametru
        /// </summary>
        protected override void RelationData(RelationDataEventArgs e)
        {
            // Only columns listed in VztahyDict get a class here; other relation columns keep the
            // class set by the base cowley.
            if (VztahyDict.ContainsKey(e.RelationColumnName))
            {
                e.ClassNumber = VztahyDict[e.RelationColumnName];
            }
        }

        /// <summary>
        /// Po zmene vztahu se prepocita strukturovane cislo
        /// </summary>
        protected override void RelationChangedAfter(RelationChangedEventArgs e)
        {
            StrukturovaneCislo();
        }

        /// <summary>
        /// Po zmene poradoveho cisla se prepocita strukturovane cislo
        /// </summary>
        protected override void ItemChangedAfter(ItemChangedEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "poradove_cislo":
                    StrukturovaneCislo();
                    break;

                default:
                    break;
            }
        }

        #region Kontrola parametru
        /// <summary>
        /// Nastaveni parametru
        /// </summary>
        protected override void SetParams(NrsCowley.SetParamsEventArgs e)
        {
            // In configuration mode no parameters are being entered, so nothing is recomputed or
            // checked.
            if (this.ConfigMode) return;

            // The stale reference is cleared first, so it is only filled again when all parts are
            // present.
            this.Param_Reference = null;
            if (this.HasImplicitParams)
                StrukturovaneCislo();
        }

        /// <summary>
        /// Kontrola parametru
        /// </summary>
        protected override void CheckParams(NrsCowley.CheckParamsEventArgs e)
        {
            if (this.ConfigMode) return;

            // True makes an existing reference a hard error here, while the recalculations during
            // editing only warn.
            StrukturovaneCislo(true); // silna kontrola existence reference
            if (String.IsNullOrEmpty(Param_Reference)) Message.Error("Musí být vyplněna všechna pole.");
        }
        #endregion

        #region Komunikace s MoT KKZM
        /// <summary>
        /// Vytvori strukturovane cislo a vrati je MoTu KKZM
        /// </summary>
        public void VytvoreniStrukturovanehoCisla()
        {
            // Any earlier result is removed so that Add does not throw on a duplicate key and the
            // caller always reads this run's result.
            if (Current.Session.UserData.ContainsKey(Globals.UserDataKeys.StrukturovaneCisloKKZM))
                Current.Session.UserData.Remove(Globals.UserDataKeys.StrukturovaneCisloKKZM);

            Current.Session.UserData.Add(Globals.UserDataKeys.StrukturovaneCisloKKZM, new StrukturovaneCisloResult(Params));
        }
        #endregion

        #region Pomocne metody

        /// <summary>
        /// Priznak, ze kmenova karta se slozenou referenci jiz existuje
        /// </summary>
        protected bool ReferenceExistuje { get; private set; } 

        /// <summary>
        /// Smycka, ktera projede vsechny sloupce s reference. Ty zreferuje a slepi. Vyplni parametr refer a odstepuje nazev
        /// </summary>
        protected void StrukturovaneCislo(bool tvrdaChybaKontrolaJednoznacnosti = false)
        {
            // The result and the flag are reset on every call, so incomplete input leaves the
            // reference and name null and never marks the reference as existing.
            ReferenceExistuje = false;
            string refer = null;
            string nazev = null;

            List<string> references = new List<string>();
            List<string> names = new List<string>();

            foreach (var item in VztahyDict)
            {
                references.Add(Params.GetItem<string>(0, item.Key + "_refer"));
                // The material code adds to the reference but not to the name.
                if (item.Value != Globals.Classes.MaterialovyKod)
                    names.Add(Params.GetItem<string>(0, item.Key + "_nazev"));
            }

            // The reference is only built when every part has a reference. Example: parts "PP",
            // "T", "20" give "PPT20", with no separator.
            if (references.All(x => !String.IsNullOrEmpty(x)))
            {
                refer = String.Join("", references);
                nazev = String.Join(" ", names);

                // Uniqueness is checked only within this instance's folder, so the same code in
                // another folder does not count as a duplicate.
                DbParameter poradac = Instance.FolderNumber.ToDbParameter("Poradac");
                DbParameter reference = refer.ToDbParameter("Reference");
                var sql = $@"
                    SELECT TOP 1
                        cislo_subjektu
                    FROM lcs.kmenova_karta_skladu
                    WHERE reference_subjektu = {reference}
                        AND cislo_poradace = {poradac}";
                // Any stock card found gives a subject number above zero; when none is found the
                // default 0 is returned.
                ReferenceExistuje = SqlSelect.GetValue<int>(sql, 0, reference, poradac) > 0;
            }

            Param_Reference = refer;
            Param_Nazev = nazev;

            if (ReferenceExistuje)
            {
                // The message uses Param_Reference, so it quotes the reference that was just
                // built.
                string message = Message.GetMessage("Kmenová karta s referencí '%0' již existuje.", Param_Reference);
                if (tvrdaChybaKontrolaJednoznacnosti) Message.Error(message); // insilni kontrola reaguje na CheckParams
                else Message.Warning(message); // tvrde CheckParams se provadi pouze pri prvotnim zadavaní parametru, pote se pouzivá SetParams, ktera dava slabe hlasky
            }
        }
        #endregion
    }
}

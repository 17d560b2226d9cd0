using System;
using System.Data;
using Noris.Srv;
using Noris.Cyvelin.WMS.Stores;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Goods information of an item collected on a terminal (function GetZboziInfo of class 22264):
    /// the goods come from the saved WMS item, the source-document item or the goods themselves; the
    /// row of WmsGlobals.GetZboziInfo for the goods and the item's warehouse is handed to the function
    /// extenders (SkladPolozkaEvent, GetZboziInfoEvent) and read into a ZboziInfoArgs.
    /// </summary>
    public class GetZboziInfoCwl : NrsCowley
    {
        public delegate void ZboziInfoHandler(object sender, GetZboziInfoArgs e);
        public delegate void SkladPolozkaHandler(object sender, ref int skladPolozka, GetZboziInfoArgs e);

        /// <summary>The goods information being read; ZboziInfo is the row the extenders may change.</summary>
        public class GetZboziInfoArgs : EventArgs
        {
            public int Zbozi { get; internal set; }
            public int Zdroj { get; internal set; }
            public int CisloObjektu { get; internal set; }
            public int PolozkaWms { get; internal set; }
            public int Podklad { get; internal set; }
            public int TridaZdroj { get; internal set; }
            public int Misto { get; internal set; }
            public int Sklad { get; internal set; }
            public int WmsDoklad { get; internal set; }
            public int DokladWms => WmsDoklad;
            public int DokladWMS => WmsDoklad;
            public int FunkceWms { get; internal set; }
            public int FunkceWMS => FunkceWms;
            public WMSFunkce FunkceWmsStandard { get; internal set; }
            public WMSFunkce FunkceWMSStandard => FunkceWmsStandard;
            public TypMerneJednotky TypMj { get; internal set; }
            public string TypPolozky { get; internal set; }
            public DataRow ZboziInfo { get; internal set; }
        }

        public event ZboziInfoHandler GetZboziInfoEvent;
        public event SkladPolozkaHandler SkladPolozkaEvent;

        private GetZboziInfoArgs _args;
        private ZboziInfoArgs _result;
        private Datastore _data;

        /// <summary>Runs the function for the item, as a terminal function asks for it, and returns what it read.</summary>
        public static ZboziInfoArgs Run(int zbozi, int zdroj, int objekt, TypMerneJednotky mj, string typPolozky, int wmsFunkce, int polozkaWms,
            string sparovatDoklad, int wmsDoklad, int sklad, int umisteni1, out Datastore data)
        {
            using (GetZboziInfoCwl cowley = (GetZboziInfoCwl)NrsCowley.GetCowley(22264, "GetZboziInfo", 0))
            {
                cowley._args = _Args(zbozi, zdroj, objekt, mj, typPolozky, wmsFunkce, polozkaWms, wmsDoklad, sklad, umisteni1);
                cowley.Initialize(wmsDoklad, null);
                cowley.ParamsOK = true;
                cowley.Run();
                data = cowley._data;
                return cowley._result;
            }
        }

        private static GetZboziInfoArgs _Args(int zbozi, int zdroj, int objekt, TypMerneJednotky mj, string typPolozky, int wmsFunkce, int polozkaWms,
            int wmsDoklad, int sklad, int umisteni1) => new GetZboziInfoArgs
        {
            Zbozi = zbozi > 0 ? zbozi : zdroj,
            Zdroj = zdroj,
            CisloObjektu = objekt,
            PolozkaWms = polozkaWms,
            WmsDoklad = wmsDoklad,
            FunkceWms = wmsFunkce,
            FunkceWmsStandard = wmsFunkce > 0 && WmsFunkce.TryGetInfo(wmsFunkce, out WmsFunkceInfo info) ? (WMSFunkce)info.BaseFce : WMSFunkce.None,
            Sklad = sklad,
            Misto = umisteni1,
            TypMj = mj,
            TypPolozky = typPolozky
        };

        public void GetZboziInfo()
        {
            // The terminal client's RUN (the WMS item as record; zbozi, zdroj, objekt, typMJ, typ_polozky, wms_doklad,
            // funkce_wms, sklad, misto) gets the row it reads as its output.
            bool klient = _args == null;
            if (klient)
                _args = _Args(Params.GetItemInt32(0, "zbozi", 0), Params.GetItemInt32(0, "zdroj", 0), Params.GetItemInt32(0, "objekt", 0),
                    (TypMerneJednotky)Params.GetItemInt32(0, "typMJ", 0), Params.GetItemString(0, "typ_polozky", ""), Params.GetItemInt32(0, "funkce_wms", 0),
                    MasterRecordNumber, Params.GetItemInt32(0, "wms_doklad", 0), Params.GetItemInt32(0, "sklad", 0), Params.GetItemInt32(0, "misto", 0));
            GetZboziInfoArgs e = _args;
            int skladPolozka = e.Sklad;
            DataRow polozka = null;
            // Goods scanned on a WMS document with a source document (couple_podklad A) are its line of those goods.
            if (klient && e.PolozkaWms == 0 && e.CisloObjektu == 0 && Params.GetItemString(0, "couple_podklad", "N") == "A")
                e.CisloObjektu = SqlSelect.GetInt32("select cislo_objektu from lcs.sk_polozka where cislo_subjektu = @podklad and zdroj = @zbozi",
                    new DbParameter("@podklad", SqlSelect.GetAttributeInt32(22264, e.WmsDoklad, "podklad")), new DbParameter("@zbozi", e.Zbozi));

            if (e.PolozkaWms > 0)
            {
                // A saved WMS item gives its goods, source item and warehouse.
                using (INrsInstance item = NrsInstance.GetInstance(22265))
                {
                    item.Retrieve(e.PolozkaWms);
                    polozka = item.Master.Rows[0];
                }
                if (polozka != null)
                {
                    e.Zbozi = Datastore.GetItemInt32(polozka, "zdroj", e.Zbozi);
                    e.CisloObjektu = Datastore.GetItemInt32(polozka, "podklad_polozka", e.CisloObjektu);
                    skladPolozka = Datastore.GetItemInt32(polozka, "sklad", skladPolozka);
                }
            }
            else if (e.CisloObjektu > 0)
            {
                // A source-document item gives its goods and warehouse.
                polozka = SqlSelect.RetrieveDataRow("select * from lcs.sk_polozka where cislo_objektu = @objekt", new DbParameter("@objekt", e.CisloObjektu));
                if (polozka != null)
                {
                    e.Zbozi = Datastore.GetItemInt32(polozka, "zdroj", e.Zbozi);
                    e.Podklad = Datastore.GetItemInt32(polozka, "cislo_subjektu", 0);
                    skladPolozka = Datastore.GetItemInt32(polozka, "sklad", skladPolozka);
                }
            }
            if (e.Podklad > 0) e.TridaZdroj = SqlSelect.GetClassNumber(e.Podklad);

            SkladPolozkaEvent?.Invoke(this, ref skladPolozka, e);

            _data = WmsGlobals.GetZboziInfo(e.Zbozi, skladPolozka);
            DataTable row = _data.Copy();
            if (row.Rows.Count == 0) row.Rows.Add(row.NewRow());
            // The item's own values stand next to the goods' settings; its state and places (with their references)
            // under the names ZboziInfoArgs reads.
            if (polozka != null)
                foreach (DataColumn column in polozka.Table.Columns)
                {
                    string name = column.ColumnName == "stav" ? "stav_wms_polozky" : column.ColumnName.Replace("umisteni_", "umisteni");
                    if (!row.Columns.Contains(name)) row.Columns.Add(name, column.DataType);
                    if (!polozka.IsNull(column)) row.Rows[0][name] = polozka[column];
                    if (name.Length == 9 && name.StartsWith("umisteni") && !polozka.IsNull(column))
                    {
                        if (!row.Columns.Contains(name + "_refer")) row.Columns.Add(name + "_refer", typeof(string));
                        row.Rows[0][name + "_refer"] = SqlSelect.GetReference(Convert.ToInt32(polozka[column]));
                    }
                }
            e.ZboziInfo = row.Rows[0];
            GetZboziInfoEvent?.Invoke(this, e);

            _result = new ZboziInfoArgs(e.ZboziInfo);
            if (_result.CisloSubjektu == 0) _result.CisloSubjektu = e.Zbozi;
            _result.SkladPolozka = skladPolozka;
            _result.PodkladObjekt = e.CisloObjektu;
            _result.Podklad = e.Podklad;
            if (klient)
            {
                Datastore output = new Datastore("zbozi_info");
                output.Merge(e.ZboziInfo.Table.Clone());
                output.ImportRow(e.ZboziInfo);
                if (output.Columns.Contains("podklad_objekt")) output.Rows[0]["podklad_objekt"] = e.CisloObjektu;
                OutputParams = output;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Tab page of a terminal function that collects one item: a RichBox for each dimension, made
    /// in the order RichBoxOrder as the entry goes on, with the goods information (ZIA) of the item.
    /// The function sets each new box up in SetRichBoxEvent (HasText, ReadOnly, defaults).
    /// </summary>
    [Serializable]
    public class FormTabPage : Swift.TabPage
    {
        public delegate void OnShowTextBox(FormTabPage sender, RichBox rb);

        /// <summary>A new box is being made; the function decides whether it takes a value.</summary>
        public event OnShowTextBox SetRichBoxEvent;

        private readonly FFunction _funkce;
        private readonly RichBoxes _richBoxes = new RichBoxes();

        public FormTabPage(string label, FFunction funkce, string typPolozky, bool deleteDimensions)
            : base(label, false)
        {
            _funkce = funkce;
            TypPolozky = typPolozky;
            DeleteDimension = deleteDimensions;
            ID = "TabSber";
            AddChildControl(_richBoxes);
        }

        /// <summary>The function the page belongs to.</summary>
        public FFunction FFunction => _funkce;

        /// <summary>The user data of the page's function (warehouse, user, function …) for the selects the page calls.</summary>
        public KeyValueList FuserData() => _funkce.FuserData();

        /// <summary>Kind of item the page collects (column typ of the WMS item).</summary>
        public string TypPolozky { get; set; }

        /// <summary>A newly read goods clears the dimensions read for the previous one.</summary>
        public bool DeleteDimension { get; }

        /// <summary>The other parts of a scanned goods code fill the other boxes.</summary>
        public bool SetMultiDimension { get; set; } = true;

        /// <summary>The item was opened for editing of a saved WMS item.</summary>
        public bool OpenForUpdate { get; set; }

        public List<SwiftDimension> RichBoxOrder { get; set; } = new List<SwiftDimension>();

        private string _boxIdPrefix = "RB";

        /// <summary>A second collecting page of a form needs IDs of its own (IDs are unique in a form): the page's ID, which its boxes' IDs begin with.</summary>
        public string PageId { set { ID = value; _boxIdPrefix = value; } }

        public Dictionary<SwiftDimension, RichBox> WmsRichBoxy { get; } = new Dictionary<SwiftDimension, RichBox>();

        public ZboziInfoArgs ZIA { get; set; } = new ZboziInfoArgs();

        public SwiftDataStore ExtInfo { get; set; }

        public int CisloObjektu { get; set; }
        public int SkladPolozka { get; set; }
        public int PolozkaWms { get; set; }

        public decimal? Pocet { get; set; }
        public decimal? PocetNavic { get; set; }
        public decimal? PocetJednotka { get; set; }

        public StringArray VyrobniCisla { get; set; } = new StringArray();
        public StringArray VyrobniCislaAll { get; set; } = new StringArray();
        public StringArray VyrobniCislaNavic { get; set; } = new StringArray();

        /// <summary>Quantities of the source-document items the collected item is spread over.</summary>
        public Dictionary<int, ItemPocet> UnderlyingItems { get; } = new Dictionary<int, ItemPocet>();

        public void ResetPolozkyWms()
        {
            PolozkaWms = 0;
            SkladPolozka = 0;
        }

        public bool RichBoxExists(SwiftDimension key) => WmsRichBoxy.ContainsKey(key);

        /// <summary>Makes the box of the dimension (once) and lets the function set it up.</summary>
        public RichBox CreateWmsBox(SwiftDimension key)
        {
            if (WmsRichBoxy.TryGetValue(key, out RichBox existing))
                return existing;

            // Goods and quantity are always entered; the function decides on the other boxes.
            RichBox rb = new RichBox(key, _boxIdPrefix) { HasText = key == SwiftDimension.richBoxZbozi || key == SwiftDimension.richBoxPocet };
            SetRichBoxEvent?.Invoke(this, rb);
            // A box shows when it takes a value or has something to show.
            rb.Invisible = !rb.HasText && string.IsNullOrEmpty(rb.Text) && string.IsNullOrEmpty(rb.DefaultText);
            WmsRichBoxy.Add(key, rb);

            // The boxes stand in RichBoxOrder.
            _richBoxes.Controls.Clear();
            foreach (RichBox box in _OrderedBoxes())
                _richBoxes.AddChildControl(box);
            return rb;
        }

        private IEnumerable<RichBox> _OrderedBoxes()
        {
            return WmsRichBoxy.Values.OrderBy(b => RichBoxOrder.Contains(b.Key) ? RichBoxOrder.IndexOf(b.Key) : int.MaxValue);
        }

        /// <summary>Makes the boxes of RichBoxOrder from the given position on.</summary>
        public void VykresliWmsBoxy(int from)
        {
            for (int i = Math.Max(0, from); i < RichBoxOrder.Count; i++)
                CreateWmsBox(RichBoxOrder[i]);
        }

        /// <summary>Makes the boxes of all dimensions once the goods are known.</summary>
        public void VykresliDimenze()
        {
            VykresliWmsBoxy(0);
        }

        private void _SmazatWmsBox(SwiftDimension key)
        {
            if (WmsRichBoxy.TryGetValue(key, out RichBox rb))
            {
                _richBoxes.Controls.Remove(rb);
                WmsRichBoxy.Remove(key);
            }
        }

        /// <summary>Removes every box; the goods information goes with them.</summary>
        public void SmazWmsBoxy()
        {
            CisloObjektu = 0;
            ZIA = new ZboziInfoArgs();
            ResetPolozkyWms();
            WmsRichBoxy.Clear();
            _richBoxes.Controls.Clear();
        }

        /// <summary>Removes the boxes that follow the goods box.</summary>
        public void SmazDimenze()
        {
            SmazDimenzeZa(SwiftDimension.richBoxZbozi);
        }

        /// <summary>Removes the boxes that follow the given dimension in RichBoxOrder.</summary>
        public void SmazDimenzeZa(SwiftDimension key)
        {
            int index = RichBoxOrder.IndexOf(key);
            foreach (SwiftDimension dim in RichBoxOrder.Skip(index + 1).ToList())
                _SmazatWmsBox(dim);
        }

        /// <summary>The first shown box after <paramref name="from"/> (or from the start) that still waits for a value.</summary>
        public RichBox GetFirstNonValidRb(RichBox from)
        {
            List<RichBox> boxes = _OrderedBoxes().ToList();
            int start = from == null ? 0 : boxes.IndexOf(from) + 1;
            return boxes.Skip(start).FirstOrDefault(b => !b.Invisible && b.HasText && !b.ReadOnly && !b.IsValidated);
        }

        /// <summary>Every box must hold a valid value; the labels of the others are reported.</summary>
        public void ZkontrolujHodnotyWms()
        {
            List<string> neplatne = _OrderedBoxes().Where(b => !b.Invisible && !b.IsValidated).Select(b => b.Label).ToList();
            if (neplatne.Count > 0)
                Message.Error("GatWMS022662", string.Join(", ", neplatne));
        }

        /// <summary>The quantity in the base unit, shown with the entered one (for example "24 ks").</summary>
        public string _ZobrazDruhouJednotku(RichBox rb)
        {
            decimal pocet = rb.Text.ConvertToDecimal(0) * ZIA.PrepocetMj;
            return ZIA.PrepocetMj == 1 ? "" : Services.DecimalOn2Digits(pocet) + " " + ZIA.MjZakladRefer;
        }

        /// <summary>Hands the read values on to the context of the function started from this page.</summary>
        public void SetParamsToShortCut(ref Dictionary<KontextKeys, object> kontext)
        {
            foreach (SwiftDimension key in WmsRichBoxy.Keys)
            {
                RichBox rb = WmsRichBoxy[key];
                switch (key)
                {
                    case SwiftDimension.richBoxZbozi:
                        kontext.Reset(KontextKeys.KEY_OS_ZBOZI, ZIA.CisloSubjektu);
                        kontext.Reset(KontextKeys.KEY_OS_ZBOZI_REFER, ZIA.Reference);
                        break;
                    case SwiftDimension.RICHBOX_UMISTENI_1:
                        kontext.Reset(KontextKeys.KEY_OS_MISTO1, rb.KontextSubjekt);
                        kontext.Reset(KontextKeys.KEY_OS_MISTO1_REFER, rb.KontextText);
                        break;
                    case SwiftDimension.RICHBOX_UMISTENI_2:
                        kontext.Reset(KontextKeys.KEY_OS_MISTO2, rb.KontextSubjekt);
                        kontext.Reset(KontextKeys.KEY_OS_MISTO2_REFER, rb.KontextText);
                        break;
                    case SwiftDimension.RICHBOX_SARZE_SPECIAL:
                        kontext.Reset(KontextKeys.KEY_OS_SARZE, rb.KontextSubjekt);
                        break;
                }
            }
        }

        /// <summary>
        /// Goods information of the goods (zbozi) or of a source-document item (objekt) for the page:
        /// the goods, its warehouse item and its dimensions.
        /// </summary>
        public void GetZboziInfo(ref int zbozi, int zdroj, int objekt, TypMerneJednotky mj, bool coupleDoklad, int wmsDoklad, int wmsFunkce, int sklad, out Datastore data)
        {
            GetZboziInfo(zbozi, zdroj, objekt, mj, out ZboziInfoArgs zia, TypPolozky, wmsFunkce, 0, coupleDoklad ? "A" : "N", wmsDoklad, sklad, 0, out data);
            ZIA = zia;
            zbozi = zia.CisloSubjektu;
            CisloObjektu = zia.PodkladObjekt;
            SkladPolozka = zia.SkladPolozka;
            ExtInfo = data != null && data.Rows.Count == 1 ? new SwiftDataStore(data.DefaultView.ToTable()) : null;
        }

        /// <summary>Runs the goods-information function (GetZboziInfoCwl) and reads its answer.</summary>
        public static void GetZboziInfo(int zbozi, int zdroj, int objekt, TypMerneJednotky mj, out ZboziInfoArgs zia, string typPolozky, int wmsFunkce,
            int polozkaWms, string sparovatDoklad, int wmsDoklad, int sklad, int umisteni1, out Datastore data)
        {
            zia = GetZboziInfoCwl.Run(zbozi, zdroj, objekt, mj, typPolozky, wmsFunkce, polozkaWms, sparovatDoklad, wmsDoklad, sklad, umisteni1, out data);
        }
    }
}

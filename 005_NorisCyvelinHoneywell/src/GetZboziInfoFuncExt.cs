/*
 * Enriches the goods information that a WMS function returns for an item, depending on the
 * standard WMS function and, in places, the concrete function number. Three successive switches
 * adjust the displayed name, the source location and the quantity. Common steps then set a
 * one-unit quantity for items with a serial number and add reference texts for the location and
 * department numbers. Each step reads what earlier ones left in e.ZboziInfo, so order matters: a
 * default location copied into umisteni1 gets its reference text only at the end.
 */
using System;
using System.Data;
using System.Linq;
using Noris.Srv;
using Noris.Cyvelin.WMS;
using Noris.Cyvelin.Srv;
using Noris.LCS.Base;
using Noris.Cyvelin.VD;

namespace Noris.Cyvelin.Honeywell
{
    public class GetZboziInfoFuncExt : IFunctionExtender
    {
        GetZboziInfoCwl _Cwl;

        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            _Cwl = sender as GetZboziInfoCwl;

            _Cwl.GetZboziInfoEvent += new GetZboziInfoCwl.ZboziInfoHandler(_Cwl_GetZboziInfoEvent);
        }

        private void _Cwl_GetZboziInfoEvent(object sender, GetZboziInfoCwl.GetZboziInfoArgs e)
        {
            #region Honeywell

            switch (e.FunkceWMSStandard)
            {
                // Receiving by label: the name gets the line number, quantity and unit of the
                // existing document item, e.g. 'ř.3: 2.5/' plus the unit reference, with the
                // decimal separator taken from the user culture; an item not yet created gets a
                // new-item note.
                case WMSFunkce.PVD_PrijPorKEt:
                    int umisteni = WmsGlobals.GetImplicitniUmisteni(e.Sklad);
                    if (e.CisloObjektu > 0)
                    {
                        DataRow pol = VD.VD.SqlSelect_RetrieveDataRow(@"select top 1 cislo_radky, pocet_jednotka, mj.reference_subjektu jednotka_refer from lcs.sk_polozka sp left outer join lcs.merna_jednotka mj on mj.cislo_subjektu  = sp.jednotka where sp.cislo_objektu =" + Format.ToSql(e.CisloObjektu));
                        if(pol != null)
                        {
                            string str = "ř." + pol.GetItemInt32("cislo_radky", 0).ToString() + ": ";
                            str += pol.GetItemDecimal("pocet_jednotka", Decimal.Zero).ToString("0.######", Current.UserCulture())
                                + "/" + pol.GetItemString("jednotka_refer");
                            if (!string.IsNullOrEmpty(str))
                            {
                                e.ZboziInfo["zdroj_nazev"] = e.ZboziInfo["zdroj_nazev"] + " (" + str + ")";
                            }
                        }

                    }
                    else
                    {
                        e.ZboziInfo["zdroj_nazev"] = e.ZboziInfo["zdroj_nazev"] + " (Nová položka)";
                    }
                    // Reads the card's weight and any catalogue number of type 'E' in folder 1345,
                    // which the warning calls EAN; a missing value only warns and processing
                    // continues.
                    string sqlKmen = @"select top 1 kks.hmotnost, kc.cislo_subjektu kc from lcs.kmenova_karta_skladu kks " +
                        "left outer join lcs.katalogove_cislo kc on kc.typ_katalogoveho_cisla = 'E' and kc.cislo_poradace = 1345 and kc.zdroj = kks.cislo_subjektu " +
                        "where kks.cislo_subjektu =" + Format.ToSql(e.Zbozi);
                    DataRow rowKmen = VD.VD.SqlSelect_RetrieveDataRow(sqlKmen);
                    MessageContainer message = new MessageContainer();
                    if (Datastore.IsNull(rowKmen, "kc"))
                        Message.Warning("Zboží nemá zadáno EAN.");
                    if (Datastore.IsNull(rowKmen, "hmotnost"))
                        Message.Warning("Zboží nemá zadáno HMOTNOST.");
                    break;
                case WMSFunkce.PVD_PresunZboziNaPolici:
                    switch (e.FunkceWMS)
                    {
                        // Only these two function numbers preset the move quantity from stock.
                        case 11063414:
                        case 51092237:
                            int cislo_subjektu = e.DokladWMS;
                            // The source location is the document attribute umisteni_1, or the
                            // warehouse's default location when it is 0.
                            int umisteni1 = SqlSelect.GetAttributeInt32(22264, cislo_subjektu, "umisteni_1", false, 0);
                            if (umisteni1 == 0)
                                umisteni1 = WmsGlobals.GetImplicitniUmisteni(e.Sklad);
                            if (umisteni1 > 0)
                            {
                                // Totals the stock and the locked quantity of this item at that
                                // location in this warehouse.
                                string sql = @"select sum(r.pocet_stav) stav, isnull(sum(uda.pocet_zamceno),0) zamceno
from lcs.stav_sk_rozpad r
left outer join "+WmsGlobals.U_D_A_rozpad_stavu_skladu+ @" uda on uda.cislo_nonsubjektu = r.cislo_nonsubjektu
where sklad= " + Format.ToSql(e.Sklad) +
                                    " and zdroj = " + Format.ToSql(e.Zbozi) +
                                    " and umisteni = " + Format.ToSql(umisteni1);
                                Datastore ds = SqlSelect.RetrieveDatastore(sql);
                                if (ds.RowCount() == 1)
                                {
                                    decimal stav = ds.GetItemDecimal(0, "stav", 0.0M);
                                    decimal zamceno = ds.GetItemDecimal(0, "zamceno", 0.0M);
                                    if (stav > 0)
                                    {
                                        // Locked units cannot be moved; e.g. 12 in stock with 2
                                        // locked warns and leaves 10, and with a unit factor of 5
                                        // the preset quantity is 10 / 5 = 2.
                                        if (zamceno > 0)
                                        {
                                            Message.Warning("Na zdrojové pozici je zamčeno %0 jednotek zboží pro přesun. Je možné přesunout nejvýše %1 jednotek z celkových %2 jednotek na pozici.", zamceno.ToString(), (stav - zamceno).ToString(), stav.ToString());
                                            stav -= zamceno;
                                        }
                                        e.ZboziInfo["umisteni1"] = umisteni1;
                                        decimal prepocet = e.ZboziInfo.GetItemDecimal("prepocet_mj", 1.0M);
                                        e.ZboziInfo["pocet_jednotka"] = stav / prepocet;
                                    }
                                }
                            }
                            break;
                    }
                    break;
            }
            #endregion

            switch (e.FunkceWMSStandard)
            {
                case WMSFunkce.PVD_PrijPorKEt:
                case WMSFunkce.PVD_PresunZboziNaPolici:
                case WMSFunkce.PVD_PresunZboziZPolice:
                    // Appends the item's default location in this warehouse on a new line of the
                    // name; the two function numbers also add [A] when that location holds stock
                    // and [N] otherwise.
                    int implicitni = WmsGlobals.GetImplicitniUmisteni(e.Sklad, e.Zbozi);
                    if (implicitni > 0)
                    {
                        e.ZboziInfo["zdroj_nazev"] = e.ZboziInfo["zdroj_nazev"] + "\r\nImpl.místo: " + SqlSelect.GetReference(implicitni);
                        switch (e.FunkceWMS)
                        {
                            case 11063414:
                            case 51092237:
                                string sqlImpl = "select sum(pocet_stav) from lcs.stav_sk_rozpad where sklad= " + Format.ToSql(e.Sklad) +
                                    " and zdroj = " + Format.ToSql(e.Zbozi) +
                                    " and umisteni = " + Format.ToSql(implicitni);
                                decimal sumImpl = SqlSelect.GetDecimal(sqlImpl, Decimal.Zero);
                                if (sumImpl > 0)
                                    e.ZboziInfo["zdroj_nazev"] = e.ZboziInfo["zdroj_nazev"] + " [A]";
                                else
                                    e.ZboziInfo["zdroj_nazev"] = e.ZboziInfo["zdroj_nazev"] + " [N]";
                                break;
                        } 

                    }

                    break;
            }

            WMSFunkce wmsFunc = e.FunkceWMSStandard;
            switch (wmsFunc)
            {
                case WMSFunkce.PVD_PrijPorKEt:
                case WMSFunkce.PVD_PrijZbKEt:
                case WMSFunkce.PVD_ZbozExp:
                    // For receiving and dispatch, an empty source location takes the item's
                    // default location.
                    if (e.ZboziInfo.GetItemInt32("umisteni_def", 0) > 0
                        && e.ZboziInfo.GetItemInt32("umisteni1", 0) == 0)
                    {
                        e.ZboziInfo["umisteni1"] = e.ZboziInfo["umisteni_def"];
                    }
                    break;
            }
            

            //-------------------------
            if (e.ZboziInfo.GetItemInt32("vyrobni_cislo", 0) > 0)
                e.ZboziInfo["pocet_jednotka"] = 1.0M / e.ZboziInfo.GetItemDecimal("prepocet_mj", 1.0M);


            // Adds reference texts for each location and department number that is set, including
            // those filled in above.
            if (e.ZboziInfo.GetItemInt32("umisteni_def", 0) > 0)
                e.ZboziInfo["umisteni_refer_def"] = SqlSelect.GetReference(e.ZboziInfo.GetItemInt32("umisteni_def"));
            if (e.ZboziInfo.GetItemInt32("umisteni1", 0) > 0)
                e.ZboziInfo["umisteni1_refer"] = SqlSelect.GetReference(e.ZboziInfo.GetItemInt32("umisteni1"));
            if (e.ZboziInfo.GetItemInt32("umisteni2", 0) > 0)
                e.ZboziInfo["umisteni2_refer"] = SqlSelect.GetReference(e.ZboziInfo.GetItemInt32("umisteni2"));
            if (e.ZboziInfo.GetItemInt32("utvar", 0) > 0)
                e.ZboziInfo["utvar_refer"] = SqlSelect.GetReference(e.ZboziInfo.GetItemInt32("utvar"));
        }
    }
}

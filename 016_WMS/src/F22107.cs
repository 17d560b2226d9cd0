/*
 * Extends the collection form so that a new document rests on chosen receipts and pairs against
 * mt_parovani_prijemek. After incoming-mail selection the user picks one receipt when
 * pouze_jeden_doklad is A, or several otherwise. The organization comes from the mail or from a
 * receipt and filters the receipt list. The document-items grid is shown, and after load or OK its
 * current row is opened automatically when the collection page holds no object.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlTypes;
using Base;
using Message = Base.Message;
using XmlCommunicator;
using System.Collections.Generic;

namespace WMS
{
    internal class F22107 : F22106
    {
        /// <summary>
        /// Organization used to filter the receipt list; it starts from the incoming mail's
        /// organization, and a receipt fills it when it is still 0.
        /// </summary>
        protected int _Organizace = 0;

        public F22107(FFunction.FunctionInfo fi, Hashtable param): base(fi, param){}

        protected override int CreateNewWmsDocument(Globals.DokladWMSArgs dokladArgs)
        {
            VyberDoslePosty(dokladArgs);
            _Organizace = _OrganizaceDoslaPosta;
            List<SqlInt32> relations = new List<SqlInt32>();
            FMultiSelect.FCreateConfig selConfig = new FMultiSelect.FCreateConfig(this.Finfo, "prijemky");
            selConfig.Nadpis = Message.GetMessage("Výběr příjemky");
            // With pouze_jeden_doklad A, only one receipt is chosen, through FSelect instead of
            // FMultiSelect.
            if (Params.GetStringValue("pouze_jeden_doklad", "N") == "A")
            {
                FSelect.Config sConfig = selConfig;
                sConfig.Buttons = FSelect.ButtonsEnum.OkStorno;
                using (FSelect select = new FSelect(sConfig))
                {
                    select.OnAdHocFilter += new FSelect.AdHocFilterHandler(selectMulti_OnAdHocFilter);
                    int dok_id = select.GetIntValue;
                    if (dok_id > 0)
                    {
                        relations.Add(dok_id);

                        // The chosen receipt's organization replaces _Organizace whenever the
                        // lookup returns a row.
                        Retrieve ret = new Retrieve("sk_doklad_organizace");
                        ret.AddParameter("cislo_subjektu",dok_id);
                        DataTable dt = ret.RetrieveDT();
                        if (dt.Rows.Count > 0)
                        {
                            _Organizace = Others.ConvertToInt( dt.Rows[0]["organizace"],0);
                        }
                    }
                }
            }
            else
            {
                using (FMultiSelect select = new FMultiSelect(selConfig))
            {
                select.OnAdHocFilter += new FSelect.AdHocFilterHandler(selectMulti_OnAdHocFilter);
                select.OnItemSelectAfter += new FMultiSelect.OnItemSelectedHandler(selectMulti_OnItemSelectAfter);
                select.OnItemSelectBefore += new FMultiSelect.OnItemSelectedHandler(selectMulti_OnItemSelectBefore);
                System.Collections.ArrayList docs = select.GetDocuments();
                foreach (object obj in docs)
                    relations.Add((SqlInt32)System.Convert.ToInt32(obj));
            }

            }
            // When no receipts are chosen, an empty list is added.
            dokladArgs.PodkladoveDoklady.AddRelations(relations);
            // A positive organization overrides any organization already set on dokladArgs.
            if (_Organizace > 0) dokladArgs.Organizace = _Organizace;

            return Globals.InsertUpdateDokladWMS(dokladArgs);
        }

        /// <summary>
        /// Refuses moves of more than one record at a time.
        /// </summary>
        private void selectMulti_OnItemSelectBefore(FMultiSelect sender, ref FMultiSelect.ItemMovedArgs e)
        {
            if (e.Count > 1)
            {
                e.MoveItem = false;

                Message.Error(Message.GetMessage("Nelze vybírat více záznamů najednou."));
            }
        }

        private void selectMulti_OnItemSelectAfter(FMultiSelect sender, ref FMultiSelect.ItemMovedArgs e)
        {

            // Emptying the selection falls back to the incoming mail's organization.
            if (e.MoveDirection == FMultiSelect.MoveDirection.Remove && e.SourceItems.Count == 0)
            {
                _Organizace = _OrganizaceDoslaPosta;
            }

            if (e.MoveDirection == FMultiSelect.MoveDirection.Add)
            {
                // Only the first added receipt sets the organization, and only if neither the mail
                // nor an earlier receipt set it.
                if (_Organizace == 0)
                {
                    Retrieve ret = new Retrieve("sk_doklad_organizace");
                    ret.AddParameter("cislo_subjektu",e.RowToMove[0]);
                    DataTable dt = ret.RetrieveDT();
                    if (dt.Rows.Count > 0)
                    {
                        _Organizace = Others.ConvertToInt(dt.Rows[0]["organizace"], 0);
                    }
                }
            }
        }

        /// <summary>
        /// With an organization set, the list is limited to records whose cislo_subjektu equals it;
        /// otherwise any earlier filter is cleared.
        /// </summary>
        private void selectMulti_OnAdHocFilter(FSelect slctSender)
        {
            if (_Organizace != 0)
            {
                AdHocFilter filter = new AdHocFilter(Params.GetInt32Value("prijemky_sablona_poradac", 0), 210);
                filter.NewRelation(1, 12, 1438, RelationSide.Left);
                filter.AddFilterAttribute(1, 12, AHRowType.Bran, "cislo_subjektu", AHOperator.Rovno, _Organizace);
                slctSender.AdHocFilter = filter;
            }
            else
                slctSender.AdHocFilter = null;
        }

        protected override string GetPairingCode()
        {
            return "mt_parovani_prijemek";
        }

        /// <summary>
        /// Puts the document-items grid on screen, which the base class leaves out.
        /// </summary>
        protected override void AddTabDoklad()
        {
            TabControl.Controls.Add(TabDoklad);
        }

        /// <summary>
        /// The base validation runs first, and the switch adds nothing for any key.
        /// </summary>
        protected override void TabSber_ValidatingRichBoxBefore(FormTabPage sender, ref FormTabPage.ValidatingEventArgs e)
        {
            base.TabSber_ValidatingRichBoxBefore(sender, ref e);

            if (e.Success)
            {
                switch (e.Key)
                {
                    case WMSTextBoxesEnum.zbozi:
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// When the collection page holds neither an object nor a WMS item, it refreshes the
        /// document-items grid and opens its current row as if it were double-clicked. Errors go to
        /// Globals.CatchEx.
        /// </summary>
        protected override void NactiDalsiPolozku()
        {
            try
            {
                if (TabSber.CisloObjektu == 0 && TabSber.PolozkaWMS == 0)
                {
                    RefreshTabPage(TabDoklad);
                    TabDoklad.FocusToFirst();
                    int row = TabDoklad.CurrentValue;
                    if (row > 0)
                    {
                        _TabDoklad_DoubleClickEnterKeyDownEvent(TabDoklad, row);
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.CatchEx(ex);
            }
        }
    }
}

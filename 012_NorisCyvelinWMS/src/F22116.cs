/*
 * Drives a handheld inventory-counting screen. It resumes the operator's open WMS document for
 * this function, or first asks the operator to choose an open inventory. Goods are then scanned or
 * picked, and counted quantities are saved as items of that document. Start and the select_podklad
 * come-back settle the source document and warehouse before base.Start builds the form, and
 * Finalizace lays out the controls once. Each scan, row selection or quantity edit changes the
 * shared _polozka item number and then calls _ReLoad, which refreshes the browse and the detail
 * labels for that item.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using static Noris.Repo.Classes;
using Noris.Srv;
using Swift;
using static Swift.Caller;

namespace Noris.Cyvelin.WMS;

[Serializable]
public class F22116 : FDoklad
{
    private WmsBrowse _browse;
    /// <summary>
    /// Record number of the item shown in the detail labels. 0 means none, so _ReLoad leaves the
    /// labels blank and the quantity input hidden.
    /// </summary>
    private int _polozka;
    private Input _inputBox;
    private Label _radek;
    private Label _zbozi;
    private Label _nazev;
    private Input _pocet;

    public F22116(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
        : base(cislo, sklad, uzivatel, modul, kontext)
    {
    }

    /// <summary>
    /// Returning false stops the base form from looking for work in progress; Start finds an open
    /// document itself through _NajdiWmsDklad.
    /// </summary>
    protected override bool HledatRozpracovane()
    {
        return false;
    }

    protected override SwiftForm Start()
    {
        SwiftForm frm = null;
        // Reset so a new session starts with no item selected.
        _polozka = 0;
        _NajdiWmsDklad();
        // With no open document for this operator and function, the operator must first pick an
        // inventory in state Z. The choice comes back under select_podklad, which continues the
        // start.
        if(WmsDoklad == 0)
        {
            // Výběr podkladu
            string commandText = @"SELECT 
inv.cislo_subjektu, 
inv.reference_subjektu AS 'Inventura', 
sklad.reference_subjektu AS 'Sklad',
inv.datum AS 'Ke dni'
FROM lcs.inventura_hlavicka inv
JOIN lcs.subjekty sklad ON sklad.cislo_subjektu = inv.sklad
WHERE inv.stav = 'Z'
ORDER BY 2
";
            SelectForm.Config conf = new SelectForm.Config(commandText, SelectForm.ButtonsEnum.OkStorno, true, true, true, "Výběr invnetury") { UserData = FuserData() };
            frm = new SelectForm(Sklad, Uzivatel, "select_podklad", conf);
        }

        // Either a document was found or no selection form was built, so the normal form starts at
        // once.
        if(frm == null) frm = base.Start();
        return frm;
    }

    protected override void Finalizace()
    {
        MakePanels(false);
        KeyValueList bUserData = FuserData();

        Inputs vstupBox = new Inputs();
        _inputBox = new Input("input_box") { TriggerInputChanged = true, ClearButton = true, SelectAll = false };
        vstupBox.AddChildControl(_inputBox);
        Head.AddChildControl(vstupBox);

        _radek = new Label("radek", "") { TextColor = Color.Blue, Bold = true };
        Head.AddChildControl(_radek);

        _zbozi = new Label("zbozi", "Zboží") { TextColor = Color.DarkRed };
        Head.AddChildControl(_zbozi);

        _nazev = new Label("nazev", "Název") { TextColor = Color.DarkRed };
        Head.AddChildControl(_nazev);

        Inputs radek = new Inputs(PositionType.Left, 30);
        _pocet = new Input("pocet", "Počet") { LabelColor = Color.DarkGreen, TriggerInputChanged = true };
        radek.AddChildControl(_pocet);
        Head.AddChildControl(radek);

        _browse = new WmsBrowse("browse", Sklad, "APO_nacteno", bUserData) { EnableSelecting = true, EnableSorting = false };
        Body.AddChildControl(_browse);

        // Every control must exist before _ReLoad, because it writes to all labels and decides
        // whether the quantity input is visible.
        FocusedObject = _inputBox;
        _ReLoad();
    }

    private void _ReLoad()
    {
        // The browse is reloaded on every call so it shows items just created or changed. All
        // detail fields are cleared before being refilled, so a missing item leaves them empty.
        _browse.LoadData();
        _radek.Text = "";
        _zbozi.Text = "";
        _nazev.Text = "";
        _pocet.Invisible = true;
        Audio = "";
        if(_polozka > 0)
        {
            string commandText = @"select poradi_1, zbozi.reference_subjektu zbozi_refer, zbozi.nazev_subjektu zbozi_nazev, misto.reference_subjektu misto_refer, p.pocet, mj.reference_subjektu mj_refer
from lcs.wms_polozka_22 p 
left outer join lcs.kmenova_karta_skladu zbozi on zbozi.cislo_subjektu = p.zdroj
left outer join lcs.subjekty misto on misto.cislo_subjektu = p.umisteni_1
left outer join lcs.merna_jednotka mj on mj.cislo_subjektu = p.merna_jednotka
where p.cislo_nonsubjektu = " + _polozka.ToSql();
            Datastore dsWmsPolozka = SqlSelect.RetrieveDatastore(commandText);
            if(dsWmsPolozka.RowCount() > 0)
            {
                string misto = dsWmsPolozka.GetItemString(0, "misto_refer");
                _radek.Text = "Řádek: " + dsWmsPolozka.GetItemInt32(0, "poradi_1") + "   Pozice: " + misto;
                _radek.TextColor = Color.Blue;
                // String1 acts as an expected position prefix, compared without regard to case.
                // With String1 "a1", position "A12-03" stays blue, while "B05" turns red and plays
                // the warning sound.
                if(!string.IsNullOrEmpty(String1) && !misto.ToUpper().StartsWith(String1.ToUpper()))
                {
                    _radek.TextColor = Color.Red;
                    Audio = "Warning";
                }
                _zbozi.Text = dsWmsPolozka.GetItemString(0, "zbozi_refer");
                _nazev.Text = dsWmsPolozka.GetItemString(0, "zbozi_nazev");
                _pocet.Invisible = false;
                // The format keeps up to six decimals and drops trailing zeros, so 2.500000 shows
                // as 2.5 and 3.000000 as 3.
                _pocet.Text = dsWmsPolozka.GetItemDecimal(0, "pocet").ToString("0.######");
                _pocet.Label = "Množství (" + dsWmsPolozka.GetItemString(0, "mj_refer") + ")";
                // Focus moves to the quantity so the operator can type the count straight away.
                FocusedObject = _pocet;
            }
        }
    }


    public override string Title
    {
        // For example, with String1 "A1" the title reads "Inventura skladu <warehouse reference>:
        // A1"; with String1 empty, the suffix is left off.
        get { return "Inventura skladu " + SqlSelect.GetReference(Sklad) + (string.IsNullOrEmpty(String1) ? "" : ": " + String1); }
        set { _title = value; }
    }


    protected override bool ShowUkoncitOnClosing()
    {
        bool f = true;
        if(_browse != null)
        {
            // The data is reloaded first so the count is current. The finish option is offered
            // only when the document has at least one item, or when the browse does not exist yet.
            _browse.LoadData();
            if(_browse.DataStore.RowCount() == 0) f = false;
        }
        return f;
    }

    protected override bool ShowStornoOnClosing()
    {
        return true;
    }


    protected override void ZmenaSkladuPodlePodkladu(int podklad)
    {
        // Sklad is replaced by the warehouse linked to the chosen inventory, so all later lookups
        // and default locations use that warehouse.
        Sklad = SqlSelect.GetAttributeInt32(455, podklad, "sklad", AttributeTypes.atRelation);
    }

    protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic,
        Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
    {
        string code = "";
        string codeType = "";
        bool handled = false;
        switch(udalost)
        {
            case SwiftEvent.row_selected:
                {
                    var ctrl = (WmsBrowse)dic[objectId];
                    // The browse handles the selection and returns the chosen row's key as text.
                    // An empty result leaves the current item unchanged.
                    var fldr = ctrl.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.File, ref handled);
                    if(!string.IsNullOrEmpty(fldr))
                    {
                        // Text that is not a number converts to 0, which _ReLoad treats as no
                        // item.
                        _polozka = Services.ConvertToInt(fldr, 0);
                        _ReLoad();
                    }
                    break;
                }
            case SwiftEvent.input_changed:
                switch(objectId)
                {
                    case "input_box":
                        // Typed text is handled like a scanned code in the shared block below, but
                        // with an empty code type.
                        code = _inputBox.Text;
                        break;

                    case "pocet":
                        decimal pocet = Services.ConvertToDecimal(_pocet.Text);
                        // The edited quantity is written directly to the current item record and
                        // saved. The reload then displays the stored value.
                        using(var instance = NrsInstance.GetInstance(22265, 22164))
                        {
                            instance.Retrieve(_polozka);
                            instance.DataContainer.SetItem(instance.Master, 0, "pocet_jednotka", pocet);
                            instance.Update();
                        }
                        _ReLoad();
                        break;

                }
                break;

            case SwiftEvent.code_scanned:
                {
                    code = inputParams.GetItemString(0, "code_value", "");
                    codeType = inputParams.GetItemString(0, "code_type", "");
                    // The scanned value is copied into the input box so the operator sees what was
                    // read.
                    _inputBox.Text = code;
                    break;
                }

            default:
                base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                break;
        }

        // Shared handling for typed and scanned codes; only those two paths set code.
        if(!string.IsNullOrEmpty(code))

        {
            string zbozi = "";
            // Extracts the goods part of the code according to the code type.
            zbozi = ParsovaniCarovehoKoduCwl.GetCodePart(codeType, code, SwiftDimension.Line, Sklad, Cowley);
            int zdroj = _SelectZbozi(zbozi, out SelectForm sfForm);
            // A positive result means the goods were resolved without the dialog, so a new item is
            // created at once. Otherwise the selection form is returned for display, and the
            // operator's choice arrives later as the SelectZbozi come-back.
            if (zdroj > 0)
            {
                _polozka = _ZalozPolozku(zdroj);
                _ReLoad();
            }
            else
            {
                newForm = sfForm;
            }

        }
    }

    protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
    {
        switch(flowKey)
        {
            case "select_podklad":
                if(inputParams.GetBoolean("canceled", false))
                {
                    // Cancelling the inventory choice closes the whole form, because there is no
                    // document to work on.
                    closed = true;
                }
                else
                {
                    // The chosen inventory becomes the source document, and its warehouse replaces
                    // Sklad before the normal form starts.
                    Podklad = inputParams.GetInt32("value", 0);
                    ZmenaSkladuPodlePodkladu(Podklad);
                    newForm = base.Start();
                }
                break;

            case "SelectZbozi":
                if(!inputParams.GetBoolean("canceled", false))
                {
                    int zdroj = inputParams.GetInt32("value", 0);
                    _polozka = _ZalozPolozku(zdroj);
                    _ReLoad();
                }
                break;

            default:
                base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                break;
        }
    }

    protected void _NajdiWmsDklad()
    {
        // Looks for one document in state Z for this WMS function and operator. When none is
        // found, WmsDoklad keeps its previous value.
        string commandText = "select top 1 cislo_nonsubjektu from lcs.wms_doklad_22"
            + " where stav = 'Z' and wms_funkce = " + CisloFunkceWms.ToSql()
            + " and operator = " + Uzivatel.ToSql();
        int RecordNumber = SqlSelect.GetInt32(commandText);
        if(RecordNumber > 0) WmsDoklad = RecordNumber;
    }

    protected int _ZalozPolozku(int zdroj)
    {
        using(var instance = NrsInstance.GetInstance(22265, 22164))
        {
            // Reset starts a new record rather than editing one. Each call saves one new item of
            // type Z with count 1, linked to WmsDoklad, the goods, and the warehouse's default
            // location for those goods. It returns the new record number.
            instance.Reset();
            instance.DataContainer.SetRelation(instance.Master, 0, "wms_doklad", WmsDoklad);
            instance.DataContainer.SetItem(instance.Master, 0, "typ", "Z");
            instance.DataContainer.SetRelation(instance.Master, 0, "zdroj", zdroj);
            instance.DataContainer.SetItem(instance.Master, 0, "pocet_jednotka", 1);
            int umist = WmsGlobals.GetImplicitniUmisteni(Sklad, zdroj);
            instance.DataContainer.SetRelation(instance.Master, 0, "umisteni_1", umist);
            instance.Update();
            return instance.RecordNumber;
        }
    }


    protected int _SelectZbozi(string kontextRefer, out SelectForm selectForm)
    {
        selectForm = null;
        SelectForm.Config kontext = new SelectForm.Config();
        kontext.Reference = kontextRefer;
        // An empty reference forces the dialog to show. With a reference, Value can return the
        // goods directly, and the caller shows the form only when the result is 0 or less.
        kontext.AlwaysShowDialog = string.IsNullOrEmpty(kontextRefer);
        kontext.RowFilter = true;
        kontext.AllowBarCodeRead = true;
        kontext.Dimension = SwiftDimension.Line;
        kontext.Buttons = SelectForm.ButtonsEnum.OkStorno;
        kontext.UserData = FuserData();
        kontext.Nadpis = Message.GetMessage("GatWMS022782");
        kontext.Code = "get_zbozi_zdroj";
        selectForm = new SelectForm(Sklad, Uzivatel, "SelectZbozi", kontext);

        selectForm.Audio = "Warning";
        string status;
        // The returned status is not used; only the selected goods record number matters to
        // callers.
        return selectForm.Value(out status);
    }
}

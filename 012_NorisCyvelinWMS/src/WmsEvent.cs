/*
 * Declares two plain enumerations for the WMS client: WMSTextBoxesEnum names form input fields,
 * and WmsEvent names the kinds of client events, such as closing, key presses, scans, row and
 * browse actions, navigation and canvas capture.
 */
using Noris.Srv;
using Noris.LCS.Base;
using static Noris.Repo.Classes;

namespace Noris.Cyvelin.WMS
{
    public enum WMSTextBoxesEnum
    {
        umisteni1,
        zbozi,
        note,
        sarze,
        vyrobni_cislo,
        merna_jednotka,
        cena_jedn,
        varianta,
        obchodni_pripad,
        utvar,
        nakladovy_okruh,
        podklad,
        vyrobni_prikaz,
        operace_vp,
        jakost,
        exspirace,
        datum_vyroby,
        uz_id1,
        uz_id2,
        string_1,
        string_2,
        pocet_jednotka,
        umisteni2,
        baleni,
        /// <summary>
        /// No values are given explicitly, so undefined, as the 25th member, has underlying value
        /// 24.
        /// </summary>
        undefined,
    }

    public enum WmsEvent
    {
        form_closed,
        hotkey_pressed,
        new_message,
        tab_changed,
        button_clicked,
        input_changed,
        code_scanned,
        rb_changed,
        rb_pin_changed,
        row_selected,
        row_deleted,
        row_edited,
        row_customed,
        column_sorted,
        browse_filtered,
        browse_new,
        nav_next,
        nav_prev,
        canvas_captured,
        canvas_reset,
    }
}

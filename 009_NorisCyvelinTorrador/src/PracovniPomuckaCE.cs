/*
 * Keeps a work-aid record's remainder and state in step when the issued count is edited. Register
 * stores the instance weakly and subscribes ItemChangedAfter, which reads the entitlement from
 * master row 0, writes the remainder and, when an expected replacement date is set, a state code.
 */
namespace Noris.Cyvelin.Torrador;

using Noris.Srv;
using System;

public class PracovniPomuckaCE : INrsClassExtender
{
    #region Events
    public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
    {
        if (sender is NrsInstance inst)
        {
            _InstWeakReference = new WeakReference<NrsInstance>(inst);

            _Inst.ItemChangedAfterEvent += ItemChangedAfter;

        }
    }

    public void ItemChangedAfter(object? sender, ItemChangedEventArgs e)
    {
        switch (e.ActualItem)
        {
            case "lcs_uda_prac_pom_vydano":
                var narok = _Inst.Master.GetItem<int>(0, "lcs_uda_prac_pom_narok", 0);
                // Acts only when the new value parses as an int and both counts are non-negative.
                // Example: entitlement 5 and issued 3 give a remainder of 2.
                if (int.TryParse(e.NewValue, out int vydano))
                {
                    if (vydano >= 0 && narok >= 0)
                    {
                        var zbyva = narok - vydano;
                        _Inst.DataContainer.SetItem(_Inst.Master, 0, "lcs_uda_prac_pom_zbyva", zbyva);

                        var date = _Inst.Master.GetItem<DateTime>(0, "datum_predpokl_vymeny");
                        if (_Inst.Master.GetItem<DateTime?>(0, "datum_predpokl_vymeny").HasValue)
                        {
                            string? stav = null;
                            // Before the date, a remainder above, equal to or below zero gives
                            // "0", "1" or "2". After the date, a positive remainder gives "3". Any
                            // other case leaves the stored state unchanged.
                            if (DateTime.Now < date && zbyva > 0) stav = "0";
                            else if (DateTime.Now < date && zbyva == 0) stav = "1";
                            else if (DateTime.Now < date && zbyva < 0) stav = "2";
                            else if (DateTime.Now > date && zbyva > 0) stav = "3";
                            if (!string.IsNullOrEmpty(stav))
                            {
                                _Inst.DataContainer.SetItem(_Inst.Master, 0, "lcs_uda_prac_pom_stav", stav);
                            }
                        }
                    }
                }
                break;
            default:
                break;
        }
    }
    #endregion

    #region Properties
    private WeakReference<Noris.Srv.NrsInstance> _InstWeakReference;

    private Noris.Srv.NrsInstance? _Inst => _InstWeakReference.TryGetTarget(out var inst) ? inst : null;

    #endregion
}

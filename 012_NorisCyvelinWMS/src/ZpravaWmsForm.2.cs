/*
 * A form that shows one message for the current user: sender and text in the body, and postpone
 * and confirm buttons in the tail. Given a message number, it loads that message; given 0, it
 * loads the lowest-numbered pending message and keeps going through them. The constructor builds
 * controls only if a message was found. After each button action a cyclic form reloads and stays
 * open while messages remain, and _CisloNacteneZpravy carries the loaded number into those
 * actions.
 */
using System; 
using System.Collections.Generic;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    [Serializable]
    public class ZpravaWMSForm : WmsForm
    {
        int _CisloZpravy = 0;
        int _CisloNacteneZpravy = 0;
        /// <summary>
        /// These labels are created once and only their Text changes on each load, so a reload
        /// updates the shown message without rebuilding controls.
        /// </summary>
        WmsLabel _Odesilatel = new WmsLabel("");
        WmsLabel _Zprava = new WmsLabel("");
        bool _OvladaceVytvoreny = false;

        public ZpravaWMSForm(int cisloZpravy, int sklad ,int uzivatel)
            : base(sklad, uzivatel)
        {
            _CisloZpravy = cisloZpravy;
            TriggerCodeScanned = true;
            MakePanels(false);
            if ( _NactiZpravu() ) _VytvorOvladace();
        }

        private void _VytvorOvladace()
        {
            // Prevents the labels and buttons from being added twice when a later load succeeds.
            if (_OvladaceVytvoreny) return;
            _OvladaceVytvoreny = true;
            {
                WmsLabel odF = new WmsLabel(Message.GetMessage("GatWMS023273")) { Bold = true };
                WmsLabel zprF = new WmsLabel(Message.GetMessage("GatWMS023274")) { Bold = true };
                this.Body.Controls.Add(odF);this.Body.Controls.Add(_Odesilatel);this.Body.Controls.Add(zprF);this.Body.Controls.Add(_Zprava);
                WmsButtons buts = new WmsButtons("Horizontal");
                WmsButton odlozit = new WmsButton("BUT_odlozit", Message.GetMessage("GatWMS023275"));
                buts.Controls.Add(odlozit);
                WmsButton potvrdit = new WmsButton("BUT_potvrdit", Message.GetMessage("GatWMS023276"));
                buts.Controls.Add(potvrdit);
                this.Tail.Controls.Add(buts);
            }
        }

        private bool _NactiZpravu()
        {
            bool result = false;
            string sql = @"
SELECT stav.cislo_nonsubjektu, stav.stav, z.zprava, zam.nazev_subjektu odesilatel, z.datum_vzniku
FROM lcs.stav_wms_zpravy_22 stav
JOIN lcs.wms_zprava_22 z on stav.zprava_wms = z.cislo_nonsubjektu
JOIN lcs.subjekty zam on zam.cislo_subjektu = z.odesilatel
WHERE stav.uzivatel = " + Format.ToSql(this.Uzivatel) + @"
";
            // A specific number filters by that number. Otherwise only messages in state 'N' whose
            // creation time plus platnost hours has not passed are taken; e.g. a message created
            // at 08:00 with platnost 4 is kept until 12:00.
            if ( _CisloZpravy > 0 ) sql += "and stav.cislo_nonsubjektu = " + Format.ToSql(_CisloZpravy); else sql += "and DATEADD(HOUR, z.platnost, z.datum_vzniku) >= GETDATE() and stav.stav = 'N'";
            sql += " ORDER BY stav.cislo_nonsubjektu";
            Datastore ds = SqlSelect.RetrieveDatastore(sql);
            if ( ds.RowCount() > 0 )
            {
                result = true;
                // Only the first row is shown; in cycle mode the title gets the row count as a
                // message argument.
                if ( _CisloZpravy > 0 ) this.Title = Message.GetMessage("GatWMS023270"); else this.Title = Message.GetMessage("GatWMS023271", ds.RowCount().ToString());
                _Odesilatel.Text = ds.GetItemString(0, "odesilatel");
                _Zprava.Text = ds.GetItemString(0, "zprava");
                _CisloNacteneZpravy = ds.GetItemInt32(0, "cislo_nonsubjektu");
            }
            else
            {
                // Reset so that a stale number is not passed to the button actions.
                _CisloNacteneZpravy = 0;
                this.Title = Message.GetMessage("GatWMS023272");
            }
            return result;
        }

        protected override void ZpracujUdalostBody(ref bool closed, WmsEvent udalost, string objectID, Dictionary<string, WmsControl> dic, Datastore inputParams, ref KeyValueList outputParams, ref WmsForm newForm)
        {
            switch (udalost)
            {
                case WmsEvent.new_message:
                    // In cycle mode a new message triggers a reload; the form closes if nothing is
                    // left, and builds its controls if this is the first message found.
                    if (_CisloZpravy == 0) { if (!_NactiZpravu()) closed = true; else _VytvorOvladace(); }
                    else base.ZpracujUdalostBody(ref closed, udalost, objectID, dic, inputParams, ref outputParams, ref newForm);
                break;
                case WmsEvent.button_clicked:
                    // Closed by default; each button action reopens the form only in cycle mode,
                    // and only when another message loads.
                    closed = true;
                    switch (objectID)
                    {
                        case "BUT_odlozit":
                            // Runs the Precist function on the loaded message number, then a
                            // cyclic form reloads.
                            using (INrsCowley co = NrsCowley.GetCowley(StavWmsZpravyInst.CisloTridy, "Precist", 22264, true))
                            {
                                co.Initialize(_CisloNacteneZpravy);
                                co.ParamsOK = true;
                                co.Run();
                            }
                            if (_CisloZpravy == 0) { if (_NactiZpravu()) closed = false; }
                            break;
                        case "BUT_potvrdit":
                            using (INrsCowley co = NrsCowley.GetCowley(StavWmsZpravyInst.CisloTridy, "Potvrdit", 22264, true))
                            {
                                co.Initialize(_CisloNacteneZpravy);
                                co.ParamsOK = true;
                                co.Run();
                            }
                            if (_CisloZpravy == 0) { if (_NactiZpravu()) closed = false; }
                            break;
                        default:
                            base.ZpracujUdalostBody(ref closed, udalost, objectID, dic, inputParams, ref outputParams, ref newForm);
                            break;
                    }
                    break;
                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectID, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }
        }
    }
}

/*
 * Shows WMS messages addressed to the current user and lets the user postpone or confirm them.
 * Given a message number, the form shows that message. Given 0, it shows the oldest unconfirmed
 * message that is still valid and reloads after each action, so the user steps through the queue.
 * _NactiZpravy fills the labels and tracks the shown message number and the count. _PridejOvladace
 * adds the labels and buttons once. ZpracujUdalostBody handles the new-message event and the two
 * buttons by running actions on the message-state record.
 */
using System;
using Noris.Srv;
using Noris.Repo;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Data.SqlClient;
using Swift;
using Noris.Cyvelin.WMS.Stores;

namespace Noris.Cyvelin.WMS
{
    [Serializable]
    public class ZpravaWmsForm : WmsForm
    {
        /// <summary>
        /// Sender and text labels, filled by _NactiZpravy and placed in Body by _PridejOvladace.
        /// </summary>
        private Swift.Label _odesilatel = new Swift.Label("");
        private Swift.Label _zprava = new Swift.Label("");
        /// <summary>
        /// Message number requested by the caller; 0 means queue mode.
        /// </summary>
        private int _cisloZpravy;
        /// <summary>
        /// Number of the message currently shown, passed to the Precist and Potvrdit actions; 0
        /// when none was found.
        /// </summary>
        private int _cisloNacteneZpravy;        
        /// <summary>
        /// Row count of the last load, used to play the sound only when more messages have arrived.
        /// </summary>
        private int _pocetZprav;
        /// <summary>
        /// Keeps the controls from being added twice, since both the constructor and the event
        /// handler call _PridejOvladace.
        /// </summary>
        private bool _ovladacePridany;

        public ZpravaWmsForm(int cisloZpravy, int sklad, int uzivatel) : base(sklad, uzivatel)
        {
            _cisloZpravy = cisloZpravy;
            this.TriggerCodeScanned = true; 
            MakePanels(false);
            // Labels and buttons are added only when a message was found; otherwise the body stays
            // empty until a later reload finds a message.
            if(_NactiZpravy())
            {
                _PridejOvladace();
            }
        }

        /// <summary>
        /// Adds the captions, the labels and a horizontal row of postpone and confirm buttons;
        /// their ids "BUT_odlozit" and "BUT_potvrdit" are matched in ZpracujUdalostBody.
        /// </summary>
        private void _PridejOvladace()
        {
            if (_ovladacePridany)
                return;
            _ovladacePridany = true;
                Swift.Label prefix1 = new Swift.Label(Message.GetMessage("GatWMS023273")) { Bold = true };
                Swift.Label prefix2 = new Swift.Label(Message.GetMessage("GatWMS023274")) { Bold = true };
                Body.AddChildControl(prefix1);
                Body.AddChildControl(_odesilatel);
                Body.AddChildControl(prefix2);
                Body.AddChildControl(_zprava);
                Swift.Buttons tlacitka = new Swift.Buttons(Swift.DirectionType.Horizontal);
                Swift.Button butOdlozit = new Swift.Button("BUT_odlozit", Message.GetMessage("GatWMS023275"));
                tlacitka.AddChildControl(butOdlozit);
                Swift.Button butPotvrdit = new Swift.Button("BUT_potvrdit", Message.GetMessage("GatWMS023276"));
                tlacitka.AddChildControl(butPotvrdit);
                Tail.InsertChildControl(tlacitka);
        }

        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Swift.Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            switch (udalost)
            {
                case SwiftEvent.new_message:
                    // In queue mode a new message reloads the list. If nothing is pending the form
                    // closes; otherwise the controls are added if they were missing. With a fixed
                    // number the base class handles the event.
                    if(_cisloZpravy == 0)
                    {
                        if (!_NactiZpravy())
                        {
                            closed = true;
                        }
                        else
                        {
                            _PridejOvladace();
                        }
                    }
                    else
                    {
                        base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    }
                    break;
                case SwiftEvent.button_clicked:
                    switch (objectId)
                    {
                        case "BUT_odlozit":
                            // closed is set first, so the form closes unless a reload finds
                            // another message.
                            closed = true;
                            // Runs the "Precist" action of the message-state class in folder 22264
                            // on the shown message, with ParamsOK set to true.
                            using (INrsCowley cwlObj = NrsCowley.GetCowley(StavWmsZpravyInst.CisloTridy, "Precist", 22264, true))
                            {
                                cwlObj.Initialize(_cisloNacteneZpravy, Caller.Cowley);
                                cwlObj.ParamsOK = true;
                                cwlObj.Run();
                            }
                            // Only in queue mode can another pending message keep the form open
                            // and show it; a fixed message always closes.
                            if(_cisloZpravy == 0 && _NactiZpravy())
                            {
                                closed = false; // zustaneme na zprace 
                            }
                            break;
                        case "BUT_potvrdit":
                            closed = true;
                            // Same flow as postponing, but runs the "Potvrdit" action.
                            using (INrsCowley cwlObj = NrsCowley.GetCowley(StavWmsZpravyInst.CisloTridy, "Potvrdit", 22264, true))
                            {
                                cwlObj.Initialize(_cisloNacteneZpravy, Caller.Cowley);
                                cwlObj.ParamsOK = true;
                                cwlObj.Run();
                            }
                            if (_cisloZpravy == 0 && _NactiZpravy())
                            {
                                closed = false; // zustaneme na zprace 
                            }
                            break;
                        default:
                            base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                            break;
                    }
                    break;
                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }
        }

        private bool _NactiZpravy()
        {
            // Joins message state, message and sender subject, limited to the rows of this form's
            // user.
            string selectSql =
@"
SELECT stav.cislo_nonsubjektu, stav.stav, z.zprava, zam.nazev_subjektu odesilatel, z.datum_vzniku
FROM lcs.stav_wms_zpravy_22 stav
JOIN lcs.wms_zprava_22 z on stav.zprava_wms = z.cislo_nonsubjektu
JOIN lcs.subjekty zam on zam.cislo_subjektu = z.odesilatel
WHERE stav.uzivatel = " + Format.ToSql(base.Uzivatel) + @"
";
            if(_cisloZpravy > 0)
            {
                selectSql += "and stav.cislo_nonsubjektu = " + Format.ToSql(_cisloZpravy);
            }
            else
            {
                // Queue mode takes only state 'N' messages whose datum_vzniku plus platnost hours
                // has not passed. Example: created at 08:00 with platnost 4, it is shown until
                // 12:00.
                selectSql += "and DATEADD(HOUR, z.platnost, z.datum_vzniku) >= GETDATE() and stav.stav = 'N'";
            }
            // Lowest state record number first, so row 0 is the message shown.
            selectSql += " ORDER BY stav.cislo_nonsubjektu";
            Datastore ds = SqlSelect.RetrieveDatastore(selectSql);
            // Audio is cleared on every load, so the sound plays only on the load that sets it.
            Audio = "";
            if (ds.RowCount() > 0)
            {
                if (_cisloZpravy > 0)
                    Title = Message.GetMessage("GatWMS023270"); //Zpráva pro vaši potvrzen
                else
                {
                    Title = Message.GetMessage("GatWMS023271", ds.RowCount().ToString()); //Nové zprávy pro vás - počet nepotvrzených zpráv: {0}. Zpráva č.1:
                    // The sound plays only when the count grew since the last load. Example: 2
                    // pending, then 3, triggers it; 3, then 2 after confirming, does not.
                    if(ds.RowCount() > _pocetZprav)
                        Audio = "SMS:d=16,o=7,b=225:e6,p,g6,p,e,p,c,p,d,p,2g";
                }
                // Only the first row is displayed; the title reports the total count.
                _odesilatel.Text = ds.GetItemString(0, "odesilatel");
                _zprava.Text = ds.GetItemString(0, "zprava");
                _cisloNacteneZpravy = ds.GetItemInt32(0, "cislo_nonsubjektu");
            }
            else
            {
                // Cleared so a later button action does not reuse the previous message number.
                _cisloNacteneZpravy = 0;
                Title = Message.GetMessage("GatWMS023272"); // Všechny zprávy jsou potvrzené.
            }
            _pocetZprav = ds.RowCount();
            return ds.RowCount() > 0;
        }
        
    }
}

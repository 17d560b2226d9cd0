/*
 * Releases selected packages (unique-source records) that are in shipment state 20 and not yet
 * released, by writing 2 into the release state and optionally attaching chosen defects. Init asks
 * once through a Yes/No/Cancel dialog and stores the answer in UserData under UvolnitBezZavad and
 * Zavady, which UvolnitBaleni reads. When UvolnitBezZavad is already present, the dialog is
 * skipped. Each package runs in its own transaction, and only packages that were saved are added
 * to ResultSet.
 */
using Noris.Repo;
using Noris.Srv;
using System;
using System.Linq;
using static Noris.Repo.Classes;
using static Noris.Cyvelin.Srv.Globals;

namespace Noris.Cyvelin.Torrador
{
    public class UvolnitBaleniCwl : NrsCowley
    {
        protected override void Init(InitEventArgs e)
        {
            if (RecordNumbers.Count < 1)
                Message.Error("Funkce musí být spuštěna nad alespoň jedním záznamem.");
            if(!UserData.ContainsKey("UvolnitBezZavad"))
            {
                // Answer 0 releases without defects, 1 lets the user pick defects, and 2 stops.
                // For any other value the key stays unset, and UvolnitBaleni then raises an error.
                int answer = Noris.Srv.ModalWindows.YesNoCancel(1, "Uvolnit balení bez závad?");
                switch (answer)
                {
                    case 0:
                        UserData.Add("UvolnitBezZavad", true);
                        break;
                    case 1:
                        // Only the first selected record decides which defect browse opens, and
                        // that browse then applies to every selected package.
                        int zdroj = SqlSelect.GetAttributeInt32(22351/*UnikatniZdrojInst*/, RecordNumbers[0], "zdroj", AttributeTypes.Id, 0);
                        if (zdroj == 0)
                            Message.ErrorWithContext(22351, 0, RecordNumbers[0], "Na balení '%0' není vyplněn zdroj.", SqlSelect.GetReference(RecordNumbers[0]));
                        string typ_         = SqlSelect.GetAttributeString(343/*KmenovaKartaSkladuInst*/, zdroj, "typ_kmen_karta", AttributeTypes.Id, "");
                        int versionNumber   = 22645; //Kmenová karta skladu-metalurgie: Závady (dialog pro ukládání závad metalurgie)
                        // Sources whose card type is W keep version 22645; all other types use
                        // 22668.
                        if (typ_ != "W")
                            versionNumber   = 22668; //Kmenová karta skladu: Závady uvolnění

                        Int32Array selection = ModalWindows.OpenBrowse(22655, versionNumber);

                        // Choosing no defects stops the run instead of releasing without them.
                        if (selection.Length > 0)
                        {
                            UserData.Add("UvolnitBezZavad", false);
                            UserData.Add("Zavady", selection);
                        }
                        else
                            Message.StopProcess();
                        break;
                    case 2:
                        Message.StopProcess();
                        break;
                }

            }
        }

        public void UvolnitBaleni()
        {
            if (!UserData.ContainsKey("UvolnitBezZavad"))
                Message.Error("Nebyl specifikován typ uvolnění.");
            // Zavady is absent when the user chose release without defects, so an empty array is
            // used.
            Int32Array chosenDefects = UserData.GetValue("Zavady", new Int32Array());
            int toSet = 2; // Bez závad
            // The defect mode (false) with an empty defect list is rejected before any package is
            // touched.
            if (!UserData.GetBoolean("UvolnitBezZavad", false) && chosenDefects.Length == 0)
                Message.Error("Nebyly specifikovány závady pro uvolnění.");

            for(int i = 0; i < RecordNumbers.Count; ++i)
            {
                try
                {
                    DbTransaction.Current.Begin();
                    using (INrsInstance uz = NrsInstance.GetInstance(22351/*UnikatniZdrojInst*/))
                    {
                        uz.Retrieve(RecordNumbers[i]);
                        // A missing value reads as an empty string, which fails the check, so only
                        // packages explicitly in state 20 pass.
                        if (uz.Master.GetItemString(0, "stav_zasilky", "") != "20") //Jde do výroby
                            Message.ErrorWithContext(22351, 0, RecordNumbers[i], "Balení '%0' není ve stavu '%1'.", 
                                                    SqlSelect.GetReference(RecordNumbers[i]), 
                                                    EditStyles.GetDisplayValue("stav_zasilky_wms", "20"));
                        // A missing release state defaults to "0" and therefore counts as not
                        // released.
                        if (uz.Master.GetItemString(0, "lcs_uda_wms_zasilka_22_stav_uvolneni", "0") != "0")
                            Message.ErrorWithContext(22351, 0, RecordNumbers[i], "Balení '%0' již bylo uvolněno.",
                                                    SqlSelect.GetReference(RecordNumbers[i]));

                        uz.Master.SetItem(0, "lcs_uda_wms_zasilka_22_stav_uvolneni", toSet);
                        // InsertOrUpdate attaches each chosen defect to the package, and this is
                        // saved by the Update that follows.
                        if (chosenDefects.Length > 0)
                            uz.MasterRelations.AddRelations(24972/*VazbaParent_RP_UdaWMSZasilka22_Zavada*/, chosenDefects, RelationSide.Child, RelationHandlingFlags.InsertOrUpdate);
                        uz.Update();

                        // The state is read back after Update, so the message shows the value
                        // stored.
                        int typUvolneni = uz.Master.GetItemInt32(0, "lcs_uda_wms_zasilka_22_stav_uvolneni", 0);

                        Message.InfoWithContext(22351, 0, RecordNumbers[i], "Balení '%0' bylo uvolněno do stavu '%1'.",
                                                SqlSelect.GetReference(RecordNumbers[i]),
                                                EditStyles.GetDisplayValue("rp_stav_uvolneni_22", typUvolneni));
                    }
                    DbTransaction.Current.SetComplete();

                    // Added only after SetComplete, so ResultSet holds just the packages that were
                    // committed.
                    ResultSet.Add(RecordNumbers[i]);
                }
                catch (NrsException exc)
                {
                    // Outside a nested transaction the failure is swallowed and the next package
                    // is processed; the message raised for it, such as wrong state or already
                    // released, is what the user sees.
                    if (DbTransaction.Current.IsNested) throw;
                }
                finally
                {
                    DbTransaction.Current.End();
                }
            }
        }
    }
}

/*
 * Keeps production-plan records in order for each workplace and tracks who confirmed each one. The
 * confirmation flag stamps or clears the confirmation date and the confirming user. When an
 * existing record's position in the plan changes, CheckBeforeUpdate first rejects a position that
 * is not above every confirmed position of the same workplace. UpdateAfter then shifts the
 * positions of the other unconfirmed records of that workplace, unless the caller's user data
 * turns this off. The static PrepocetPoradiVyrazeni closes the gap left by a removed position. All
 * SQL targets the class's master table and passes values as parameters.
 */
using System;
using System.Data;
using Noris.Repo;
using Noris.Srv;
using Noris.UI.Window;

using Noris.LCS.Base;

namespace Noris.Cyvelin.Torrador
{
    public class PlanovaniVyrobyInst : NrsInstance
    {
        /// <summary>
        /// Class number that Classes.GetInfo uses to find the master table named in every query
        /// below.
        /// </summary>
        public const int CisloTridy = 22692;

        /// <summary>
        /// Disables the "add new form" and "clear form items" menu entries in this class's window.
        /// </summary>
        public static void SetWindowParams(WindowParamsEventArgs e)
        {
            Srv.Globals.DisableMenuItems(e, Srv.Globals.DenyMenu.AddNewForm);
            Srv.Globals.DisableMenuItems(e, Srv.Globals.DenyMenu.ClearFormItems);
        }

        #region Attributes
        /// <summary>
        /// Column names are used in data-container calls and are also interpolated directly into
        /// the SQL text, so renaming one changes both.
        /// </summary>
        public new class Attributes
        {
            public const string PoradiVPlanu = "poradi_plan";
            public const string PotvrzeniPlanu = "potvrzeni_plan";
            public const string DatumPotvrzeniPlanu = "datum_potvrzeni_plan";

            public new class System
            {
                public const string RecordNumber = "cislo_nonsubjektu";
                public const string FolderNumber = "cislo_poradace";
                public const string Created = "datum_vzniku";
                public const string LastUpdate = "last_update";
            }
        }
        #endregion Attributes

        #region StaticRelations
        public new class StaticRelations
        {
            public const string Pracoviste = "pracoviste";
            public const string VyrobniPrikaz = "vyrobni_prikaz";
            public const string PotvrdilPlan = "potvrdil_plan";
            
            public new class System
            {
                public const string ModifiedBy = "pachatel";
                public const string CreatedBy = "created_by";
            }
        }
        #endregion StaticRelations

        #region UserDataKeys
        /// <summary>
        /// Keys read from UpdateEventArgs.UserData; a caller that sets UpdatePoradi to false saves
        /// a new position without renumbering the other records.
        /// </summary>
        public class UserDataKeys
        {
            public const string UpdatePoradi = "UpdatePoradi";
        }
        #endregion UserDataKeys

        /// <summary>
        /// Registering potvrzeni_plan makes ItemChangedAfter run when the confirmation flag is
        /// edited.
        /// </summary>
        protected override void RegisterItemChange(RegisterItemChangeEventArgs e)
        {
            e.AddItemNames(new[] { "potvrzeni_plan" });
        }

        protected override void FormDataChanged(FormDataChangedEventArgs e)
        {
            Noris.LCS.Base.Globals.FormProtectDatastore(Master, new StringArray(new[] { "poradi_plan" }));

            bool potvrzeno = (Master.GetItem<string>(0, Attributes.PotvrzeniPlanu, "N") == "A");

            // The position column is locked only while the plan is confirmed ("A"); a missing flag
            // defaults to "N", so the column stays editable.
            Master.Form.ColumnProtect("poradi_plan", potvrzeno);
        }

        protected override void ItemChangedAfter(ItemChangedEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "potvrzeni_plan":
                    // Any value other than "A", including an empty one, counts as unconfirmed.
                    bool potvrzeni = (e.ActualDs.GetItem<string>(e.ActualRow, e.ActualItem, "N") == "A");
                    DateTime? datumPotvrzeni = null;
                    int cisloRadkuPotvrdil = 0;
                    if (potvrzeni)
                    {
                        datumPotvrzeni = DateTime.Now;
                        cisloRadkuPotvrdil = gCache.UserNumber;
                    }

                    // Unconfirming writes a null date and relation 0, so the date and the
                    // confirming user always match the current flag.
                    DataContainer.SetItem(e.ActualDs, e.ActualRow, Attributes.DatumPotvrzeniPlanu, datumPotvrzeni);
                    DataContainer.SetRelation(e.ActualDs, e.ActualRow, StaticRelations.PotvrdilPlan, cisloRadkuPotvrdil);

                    break;
            }
        }

        protected override void CheckBeforeUpdate(UpdateEventArgs ea)
        {
            // Runs only when an existing record is saved with a changed position; new records skip
            // the check.
            if (OpenFor == OpenForType.Update
                && Master.IsModified(0, Attributes.PoradiVPlanu))
            {
                CheckPotvrzenoPredchoziPoradi();
            }
        }
        protected override void UpdateAfter(UpdateEventArgs ea)
        {
            if (OpenFor == OpenForType.Update
                && Master.IsModified(0, Attributes.PoradiVPlanu))
            {
                // If the key is missing, the default is true, so renumbering happens unless a
                // caller explicitly opts out.
                if (ea.UserData.GetBoolean(UserDataKeys.UpdatePoradi, true))
                {
                    UpdatePoradi();
                }
            }
        }

        /// <summary>
        /// Kontrola, zda předchozí pořadí je již potvrzeno
        /// </summary>
        private void CheckPotvrzenoPredchoziPoradi()
        {
            int cisloRadkuPracoviste = Master.GetRelation(0, StaticRelations.Pracoviste);
            var poradiVPlanu = Master.GetItem<int?>(0, Attributes.PoradiVPlanu);

            // Without a workplace or a position there is nothing to compare, so the check passes.
            if (cisloRadkuPracoviste <= 0 || !poradiVPlanu.HasValue)
            {
                return;
            }

            // parametry

            var cisloZaznamu = RecordNumber.ToDbParameter("PlanovaniVyroby");
            var pracoviste = cisloRadkuPracoviste.ToDbParameter("Pracoviste");
            var poradi = poradiVPlanu.Value.ToDbParameter("Poradi");
            var potvrzeno = "A".ToDbParameter("Potvrzeno");

            // select

            var query = $@"
                SELECT
                    MAX({Attributes.PoradiVPlanu})
                FROM {Classes.GetInfo(CisloTridy).MasterTable}
                WHERE {StaticRelations.Pracoviste} = {pracoviste}
                    AND {Attributes.PoradiVPlanu} >= {poradi}
                    AND {Attributes.PotvrzeniPlanu} = {potvrzeno}
                    AND {Attributes.System.RecordNumber} != {cisloZaznamu}";

            // Other confirmed records of the workplace at or above the requested position make
            // this non-null. Example: confirmed positions 1, 2 and 3 with a request for 2 give MAX
            // = 3, and the error names 3. A request for 4 matches no rows, returns null and
            // passes. The record's own row is excluded by its record number.
            var minimalniMoznePoradi = SqlSelect.GetValue<int?>(query, cisloZaznamu, pracoviste, poradi, potvrzeno);
            if (minimalniMoznePoradi.HasValue)
            {
                Message.Error("Pořadí %0 nelze přiřadit, již existuje zaplánované pořadí %1.", poradiVPlanu, minimalniMoznePoradi.Value);
            }
        }

        /// <summary>
        /// Updatne pořadí u ostatních plánů (pouze u neschválených). Data mohou být divná, proto je nutná kontrola.
        /// </summary>
        private void UpdatePoradi()
        {
            int cisloRadkuPracoviste = Master.GetRelation(0, StaticRelations.Pracoviste);
            var poradiVPlanu = Master.GetItem<int?>(0, Attributes.PoradiVPlanu);
            int? poradiVPlanuStaraHodnota = Master.GetItem<int?>(0, Attributes.PoradiVPlanu, DataRowVersion.Original);
            // If both the old and the new position are empty, nothing has moved and there is
            // nothing to shift.
            if (cisloRadkuPracoviste <= 0 || (!poradiVPlanu.HasValue && !poradiVPlanuStaraHodnota.HasValue))
            {
                return;
            }

            // An empty position is treated as 100000 on either side. Clearing a position then acts
            // as a move to the end, and filling an empty one acts as a move in from the end.
            if (!poradiVPlanu.HasValue)
            {
                poradiVPlanu = 100000;
            }
            if (!poradiVPlanuStaraHodnota.HasValue)
            {
                poradiVPlanuStaraHodnota = 100000;
            }

            // parametry

            var cisloRadku = RecordNumber.ToDbParameter("PlanovaniVyroby");
            var pracoviste = cisloRadkuPracoviste.ToDbParameter("Pracoviste");
            var poradi = poradiVPlanu.Value.ToDbParameter("Poradi");
            var poradiPuvodni = poradiVPlanuStaraHodnota.Value.ToDbParameter("PoradiPuvodni");
            var potvrzeno = "A".ToDbParameter("Potvrzeno");
            var uzivatel = gCache.UserNumber.ToDbParameter("Uzivatel");

            // update
            // Je možný zápis: Plán Schválen Neschválen
            //                  2    1        1
            //                  2    2        1
            // Bohužel se zde data uchovávají v DB takovým zvláštním zlo-způsobem. Nedělá se to jako v konfiguraci, kde se upraví 1:1,
            // ale zde je prostě posun pořadí na X-Y pozicích, lhostejno zda jsou neschválené vynechány. Proste u schválených většinou nejsou řádně vyplněny.

            var query = $@"
                UPDATE {Classes.GetInfo(CisloTridy).MasterTable}
                    SET {Attributes.PoradiVPlanu} =
                        CASE
                            WHEN {poradiPuvodni} < {poradi}
                                 AND {Attributes.PoradiVPlanu} > {poradiPuvodni}
                                 AND {Attributes.PoradiVPlanu} <= {poradi}
                                 THEN {Attributes.PoradiVPlanu} - 1
                            WHEN {poradiPuvodni} > {poradi}
                                 AND {Attributes.PoradiVPlanu} >= {poradi}
                                 AND {Attributes.PoradiVPlanu} < {poradiPuvodni}
                                 THEN {Attributes.PoradiVPlanu} + 1
                            ELSE {Attributes.PoradiVPlanu}
                        END,
                        {Attributes.System.LastUpdate} = GETDATE(),
                        {StaticRelations.System.ModifiedBy} = {uzivatel}
                WHERE {StaticRelations.Pracoviste} = {pracoviste}
                    AND ({Attributes.PotvrzeniPlanu} IS NULL OR {Attributes.PotvrzeniPlanu} != {potvrzeno})
                    AND {Attributes.PoradiVPlanu} IS NOT NULL
                    AND {Attributes.System.RecordNumber} != {cisloRadku}";

            // The moving record keeps its new value, and the unconfirmed records between the old
            // and new positions shift by one. Example: old 2, new 5 changes others at 3, 4, 5 to
            // 2, 3, 4. Old 5, new 2 changes others at 2, 3, 4 to 3, 4, 5. Confirmed rows, rows
            // without a position and rows outside the range keep their values but are still
            // stamped with last_update and the current user.
            SqlSelect.ExecuteNonQuery(query, cisloRadku, pracoviste, poradi, poradiPuvodni, potvrzeno, uzivatel);
        }

        /// <summary>
        /// Upraví pořadí pro předané pracoviště
        /// </summary>
        /// <param name="pracoviste">pracoviště</param>
        /// <param name="poradi">odebírané pořadí</param>
        internal static void PrepocetPoradiVyrazeni(int pracoviste, int? poradi)
        {
            // Without a workplace or a removed position the method returns and changes nothing.
            if (pracoviste <= 0 || !poradi.HasValue)
            {
                return;
            }

            // parametry

            var uzivatel = gCache.UserNumber.ToDbParameter("Uzivatel");
            var pracovisteDb = pracoviste.ToDbParameter("Pracoviste");
            var poradiDb = poradi.Value.ToDbParameter("Poradi");

            // Update
            var query = $@"
                UPDATE {Classes.GetInfo(CisloTridy).MasterTable}
                    SET {Attributes.PoradiVPlanu} = {Attributes.PoradiVPlanu} - 1,
                        {Attributes.System.LastUpdate} = GETDATE(),
                        {StaticRelations.System.ModifiedBy} = {uzivatel}
                WHERE {StaticRelations.Pracoviste} = {pracovisteDb}
                    AND {Attributes.PoradiVPlanu} > {poradiDb}
                    AND {Attributes.PoradiVPlanu} IS NOT NULL";

            // Every record of the workplace above the removed position drops by one, whether
            // confirmed or not. Example: removing 3 turns 4 and 5 into 3 and 4.
            SqlSelect.ExecuteNonQuery(query, uzivatel, pracovisteDb, poradiDb);
        }
    }
}

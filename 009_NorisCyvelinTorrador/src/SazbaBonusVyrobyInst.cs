/*
 * Keeps bonus rates unique for each combination of cost circuit and shift number. Before every
 * save, CheckUnique looks in the master table for another record with the same pair and reports an
 * error if one exists. The nested classes hold the column names used in that query and the codes
 * stored in typ_bonusu.
 */
using System.Data;

using Noris.Repo;
using Noris.Srv;

namespace Noris.Cyvelin.Torrador
{
    public class SazbaBonusVyrobyInst : NrsInstance
    {
        public const int CisloTridy = 22697;

        #region Attributes
        public new class Attributes
        {
            public const string Reference = "reference";
            public const string Nazev = "nazev";
            public const string CisloSmeny = "cislo_smeny";
            public const string TypBonusu = "typ_bonusu";
            public const string Sazba = "sazba";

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
            public const string NakladovyOkruh = "nakladovy_okruh";

            public new class System
            {
                public const string ModifiedBy = "pachatel";
                public const string CreatedBy = "created_by";
            }
        }
        #endregion StaticRelations

        protected override void CheckBeforeUpdate(UpdateEventArgs ea)
        {
            CheckUnique();
        }

        private void CheckUnique()
        {
            // jsou kontrolovány pouze ukládané atributy, nikoli jejich změna 
            int cisloSmeny = Master.GetItem<int>(0, Attributes.CisloSmeny, 0);
            int nakladovyOkruh = Master.GetRelation(0, StaticRelations.NakladovyOkruh);

            // parametry
            var cisloZaznamu = RecordNumber.ToDbParameter("SazbaBonusVyroby");
            var emailDb = cisloSmeny.ToDbParameter("CisloSmeny");
            var uzivatelskyucetDb = nakladovyOkruh.ToDbParameter("NakladovyOkruh");

            // select

            var query = $@"
                SELECT TOP 1
                    1
                FROM {Classes.GetInfo(CisloTridy).MasterTable}
                WHERE {Attributes.System.RecordNumber} != {cisloZaznamu}
                    AND {StaticRelations.NakladovyOkruh} = {uzivatelskyucetDb}
                    AND {Attributes.CisloSmeny} = {emailDb}";

            // The query returns 1 only when another matching row exists, so any other result
            // counts as no duplicate.
            var duplicita = 1 == SqlSelect.GetValue<int>(query, 0, cisloZaznamu, emailDb, uzivatelskyucetDb);
            if (duplicita)
            {
                Message.Error("Záznam s touto kombinací nákladového okruhu a číslem směny již existuje.");
            }
        }
        
        #region EditStyles
        public new class EditStyles
        {
            #region TypBonusu
            /// <summary>
            /// Codes stored in the typ_bonusu column: "P" and "S".
            /// </summary>
            public class TypBonusu
            {
                public const string PomerProdukce = "P";
                public const string ProdukceSpotreba = "S";
            }
            #endregion
        }
        #endregion
    }
}

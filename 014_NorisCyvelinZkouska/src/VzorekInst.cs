/*
 * Defines the instance class for class number 22546, with constants for its attribute and static
 * relation column names, its dynamic relation numbers and its state codes. Its only behaviour is
 * protecting the state column in the form whenever form data changes.
 */
using Noris.Srv;
using static Noris.Repo.Classes;
using Noris.Cyvelin.Srv;

namespace Noris.Cyvelin.Zkouska
{
    public class VzorekInst : NrsInstance
    {
        /// <summary>
        /// Class number used when this class is referred to by number.
        /// </summary>
        public const int CisloTridy = 22546;

        public class Attributes
        {
            public const string Stav = "stav";
            public const string DatumPrijmuVzorku = "datum_prijmu";
            public const string DatumUkonceniMereni = "datum_ukonceni_mereni";
            public const string CisloBaleni = "cislo_baleni";
            public const string Sarze = "sarze";
            public const string Specifikace = "specifikace";
            public const string TypMaterialu = "typ_materialu";
            public const string CisloProtokoluMereni = "cislo_protokolu_mereni";
            public const string VzorekPoZkouskach = "vzorek_po_zkouskach";
		    
            /// <summary>
            /// Column names of system attributes, kept apart from the attributes specific to this
            /// class.
            /// </summary>
            public class System
            {
                public const string RecordNumber = "cislo_subjektu";
                public const string Reference = "reference_subjektu";
                public const string Name = "nazev_subjektu";
                public const string RecordPeriod = "record_period";
                public const string FolderNumber = "cislo_poradace";
                public const string Created = "datum_vzniku";
                public const string LastUpdate = "last_update";
            }
        }

        public class StaticRelations
        {
            public const string VyrobniPrikaz = "vyrobni_prikaz";
            public const string MaterialovaNorma = "materialova_norma";
            public const string FormaVzorku = "forma_vzorku";
		    
            public class System
            {
                public const string UpdatedBy = "pachatel";
                public const string CreatedBy = "created_by";
            }
        }
        
        /// <summary>
        /// Dynamic relations are given by integer numbers, unlike the string column names used for
        /// attributes and static relations.
        /// </summary>
        public class DynamicRelations
        {
		    public const int Zadanka = 24344;
            public const int Protokol = 24387;
        }
        
        public class EditStyles
        {
            /// <summary>
            /// The codes stored in the stav column.
            /// </summary>
            public class Stav
            {
                public const string Zalozeno = "Z";
                public const string VPOdebrano = "V";
                public const string Odeslano = "O";
            }
        }

        /// <summary>
        /// Protects the stav column in the master form on every data change, so that users cannot
        /// edit the state directly in the form.
        /// </summary>
        protected override void FormDataChanged(FormDataChangedEventArgs e)
        {
            this.Master.Form.ColumnProtect("stav", true);
        }
    }
}

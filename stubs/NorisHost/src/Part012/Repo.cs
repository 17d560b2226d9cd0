// Stands in for the ERP application server: its repository's named class, relation and program numbers (Noris.Repo) and the edit styles (code tables) of attributes (Noris.Srv).
using System.Collections.Generic;
using Noris.Srv;
using Noris.UI.DataForm;

namespace Noris.Repo
{
    /// <summary>
    /// Named relations of the WMS document class (numbers the stand-in's repository gives them; the source documents'
    /// relation is 23008, the number the document's checks, its realisation and GetData read).
    /// </summary>
    public enum ClsRel
    {
        wmsDokladJeExpedice_DM = 1, wmsDokladJePrijemce_DM, wmsDokladJePwmsPozice_DM, wmsDokladMaDilePoste_DM, wmsDokladMaDruhPrepravy_DM, wmsDokladMaOsobaPrijemce_DM,
        wmsDokladMaPodkladovouOperaciVp_DM, wmsDokladMaRegion_DM = 9, wmsDokladNositWmsZasilka_DM, wmsDokladOperaceVyrobnihoPrikazu_DM,
        wmsDokladPodrizenWmsDoklad, wmsDokladVyrobniPrikaz_EM, wmsDokladVztah1_DM, wmsDokladMaPodkladovyDokladWms_DM = 23008
    }

    /// <summary>Program codes of classes and relations (numbers the stand-in's repository gives them).</summary>
    public enum PrgCodeEnum
    {
        R_EXTSTORAGE_ACTIVEWMSPO = 1, R_PACKAGE_WMS, R_PO_AKTIVEZASILKA, R_PO_ALLZASILKA, R_PO_BATCHCREATE, R_PO_OPERATION_REALIZATION, R_PO_OP_ACTIVEMAN, R_PRODUCT_ORDER,
        R_R_PACKAGE_ANAINDIVIDUEL, R_R_PO_MFR_OP_MFR_OP, R_WAREHOUSE, R_WAR_DOC_PROJ, R_WMSD_POLOZKY, RwmsDoklad_WmsdPolozky
    }

    /// <summary>Class numbers by name.</summary>
    public enum ClassNumbers
    {
        CN111_AllocateCapacity = 111, CN151_Warehouse = 151, CN210_PrimaryVatDocument = 210, CN211_ReceiptAndIssue = 211, CN213_PurchaseOrder = 213, CN214_Batch = 214,
        CN22265_WmsCowleyPackage = 22265, CN22300 = 22300, CN22351 = 22351, CN22526_DemandReviewForBooking = 22526
    }

    /// <summary>Class numbers named by their table.</summary>
    public static partial class NrvNamedClassNumbers
    {
        public const int pocitac_13 = 13;
        public const int odberatel_sk_hlavicka_211 = 211;
        public const int smlouva_o_vypujcovani_214 = 214;
        public const int wms_zasilka_22 = 22351;
    }

    public static partial class Relations
    {
        /// <summary>Which way a relation is read.</summary>
        public enum Direction { In, Out, InOut }

        private static readonly Dictionary<int, string> _Names = new Dictionary<int, string>();

        /// <summary>Registers the name of a relation (the host reads it from its repository).</summary>
        public static void RegisterName(int relationNumber, string name) => _Names[relationNumber] = name;

        public static bool Exists(int relationNumber) => _Names.ContainsKey(relationNumber) || _Numbers.ContainsValue(relationNumber);

        public static string GetName(int relationNumber, RelationSide side) => _Names.TryGetValue(relationNumber, out string name) ? name : relationNumber.ToString();

        public static int GetNumber(int classNumber, string column, RelationSide side, Direction direction) => GetNumber(classNumber, column);

        public static bool IsRelationColumn(int classNumber, string column) => GetNumber(classNumber, column.Substring(column.LastIndexOf('.') + 1)) != 0 || GetNumber(classNumber, column) != 0;
    }

    public static partial class Functions
    {
        /// <summary>What the repository knows of a function.</summary>
        public partial class Info
        {
            public int Number { get; set; }
            public int ClassNumber { get; set; }
            public string Name { get; set; }
            public string Action { get; set; }
            public bool IsEntryFunction { get; set; }
        }

        private static readonly Dictionary<int, Info> _Infos = new Dictionary<int, Info>();

        public static void Register(Info info) => _Infos[info.Number] = info;

        public static Info GetInfo(int functionNumber)
        {
            if (_Infos.TryGetValue(functionNumber, out Info info)) return info;
            throw new NrsException("Function " + functionNumber + " is not in the repository.");
        }

        public static Info GetInfo(int classNumber, string functionName)
        {
            foreach (Info info in _Infos.Values)
                if (info.ClassNumber == classNumber && string.Equals(info.Action, functionName, System.StringComparison.OrdinalIgnoreCase)) return info;
            throw new NrsException("Function " + functionName + " of class " + classNumber + " is not in the repository.");
        }

        /// <summary>Whether the class has the function: a registered plug-in function or a function in the repository.</summary>
        public static bool Exists(int classNumber, string functionName)
        {
            foreach (Info info in _Infos.Values)
                if (info.ClassNumber == classNumber && string.Equals(info.Action, functionName, System.StringComparison.OrdinalIgnoreCase)) return true;
            return NorisHost.Host.HasFunction(classNumber, functionName);
        }
    }

    /// <summary>The attributes of the classes (the host reads them from its repository; Register fills them here).</summary>
    public static partial class Attributes
    {
        private static readonly Dictionary<(int, string), string> _Names = new Dictionary<(int, string), string>();

        private static string Column(string attribute) => attribute.Substring(attribute.LastIndexOf('.') + 1).ToLowerInvariant();

        /// <summary>Registers a header attribute of the class with its name (label).</summary>
        public static void Register(int classNumber, string attribute, string name) => _Names[(classNumber, Column(attribute))] = name;

        public static bool IsMasterAttribute(int classNumber, string attribute) => _Names.ContainsKey((classNumber, Column(attribute)));

        /// <summary>The attribute's name (label); the column when it is not registered.</summary>
        public static string GetName(int classNumber, string attribute) => _Names.TryGetValue((classNumber, Column(attribute)), out string name) ? name : Column(attribute);
    }

    /// <summary>The browse templates (the host reads them from its repository; Register fills them here).</summary>
    public static partial class BrowseTemplate
    {
        public partial class Info
        {
            public int Number { get; set; }
            public string Name { get; set; }
            public int ClassNumber { get; set; }
        }

        private static readonly Dictionary<int, Info> _Infos = new Dictionary<int, Info>();

        public static void Register(Info info) => _Infos[info.Number] = info;

        /// <summary>The class the template browses.</summary>
        public static int GetClassNumber(int templateNumber) => GetInfo(templateNumber).ClassNumber;

        public static Info GetInfo(int templateNumber)
        {
            if (_Infos.TryGetValue(templateNumber, out Info info)) return info;
            throw new NrsException("Browse template " + templateNumber + " is not in the repository.");
        }
    }

    /// <summary>Class numbers of the WMS classes by name.</summary>
    public enum ClsEnum { wmsDoklad = 22264, wmsPolozka = 22265 }
}

/// <summary>The repository's interfaces of classes (E_: number and attribute names, I_: number).</summary>
namespace Noris.Repo.Interfaces
{
    public abstract partial class E_161 { public const string zdroj = "zdroj"; }

    public abstract partial class E_163
    {
        public const string cislo_objektu = "cislo_objektu";
        public const string lcs_uda_vyrobni_cislo_polozka_pocet = "lcs_uda_vyrobni_cislo_polozka_pocet";
    }

    public abstract partial class E_22351
    {
        public const int Class = 22351;
        public const string zakazka = "zakazka";
        public const string stav_zasilky = "stav_zasilky";
        public const string primarni_obal = "primarni_obal";
    }

    public abstract partial class E_22352
    {
        public const string pocet = "pocet";
        public const string wms_zasilka = "wms_zasilka";
        public const string obal = "obal";
    }

    /// <summary>Relation 1610932.</summary>
    public abstract partial class E_1610932 { public const int Class = 1610932; }

    public abstract partial class I_161 { public const int CisloTridy = 161; }

    public abstract partial class I_22351 { public const int CisloTridy = 22351; }
}


namespace Noris.Srv
{
    /// <summary>Class numbers by table name (lcs.&lt;table&gt;).</summary>
    public static partial class NrsClasses
    {
        public static partial class lcs
        {
            public const int wms_doklad_22 = 22264;
            public const int wms_polozka_22 = 22265;
        }
    }

    /// <summary>Values of the repository's enumerated edit styles.</summary>
    public static partial class EEditStyles
    {
        public enum ETypAnoNe { No, Yes }
    }

    /// <summary>
    /// Edit styles: the code tables of attributes (value → text). The host reads them from its
    /// repository; here a registration file or a test registers them. A value not registered shows as itself.
    /// </summary>
    public static partial class EditStyles
    {
        private static readonly Dictionary<string, CodeTable> _Styles = new Dictionary<string, CodeTable>();

        public static void Register(string editStyle, string value, string text)
        {
            if (!_Styles.TryGetValue(editStyle, out CodeTable table)) _Styles[editStyle] = table = new CodeTable();
            table.AddCodeTableItem(value, text, true);
        }

        /// <summary>The name the edit style of a class's attribute is registered under.</summary>
        private static string AttributeStyle(int classNumber, string attribute) => classNumber + ":" + attribute.Substring(attribute.LastIndexOf('.') + 1);

        public static void GetCodeTable(string editStyle, out CodeTable codeTable)
        {
            codeTable = new CodeTable();
            if (_Styles.TryGetValue(editStyle, out CodeTable table)) codeTable.Items.AddRange(table.Items);
        }

        public static string GetDisplayValue(string editStyle, object value)
        {
            string text = System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            if (_Styles.TryGetValue(editStyle, out CodeTable table))
                foreach (var item in table.Items)
                    if (item.Item1 == text) return item.Item2;
            return text;
        }

        /// <summary>The valuated attribute's code table of the class (the stand-in keeps one per class, whatever the folder).</summary>
        public static void GetValuatedAttributes(int classNumber, int folderNumber, string attribute, ref CodeTable codeTable)
        {
            GetCodeTable(AttributeStyle(classNumber, attribute), out CodeTable table);
            if (codeTable == null) codeTable = new CodeTable();
            codeTable.Items.AddRange(table.Items);
        }

        public static void GetAttributeUserStates(int classNumber, int folderNumber, string attribute, ref CodeTable codeTable) => GetValuatedAttributes(classNumber, folderNumber, attribute, ref codeTable);

        public static string GetValuatedAttributeDisplayValue(int classNumber, int folderNumber, string attribute, object value) => GetDisplayValue(AttributeStyle(classNumber, attribute), value);
    }
}

namespace Noris.Repo
{
    /// <summary>The repository's interfaces of classes, as the plug-ins name them after `using static Noris.Repo.Classes`.</summary>
    public static partial class Classes
    {
        public abstract class E_161 : Interfaces.E_161 { }
        public abstract class E_163 : Interfaces.E_163 { }
        public abstract class E_22351 : Interfaces.E_22351 { }
        public abstract class E_22352 : Interfaces.E_22352 { }
        public abstract class I_161 : Interfaces.I_161 { }
        public abstract class I_22351 : Interfaces.I_22351 { }

        /// <summary>States of a WMS shipment (stav_zasilky); a new shipment starts in preparation (10).</summary>
        public enum E_WmsStavZasilky { Mix = 10 }

        /// <summary>Class numbers of the WMS classes (those the plug-in's instance classes give: shipment 22351, dispatch 22388, Balikobot 22531).</summary>
        public const int C_WMS_ZASILKA = NrvNamedClassNumbers.wms_zasilka_22, C_EXPEDICE_WMS = 22388, C_WMS_BALIKOBOT = 22531;

        /// <summary>
        /// Class, folder, relation and function numbers of the WMS no file gives (numbers the stand-in's repository gives them),
        /// but the class and folder of the WMS process, whose soft checks MekkeKontrolyPriUkonceniCwl runs on the WMS document its
        /// only caller (FDoklad) hands it: class 22264, folder 22163; and the place's process zone, the relation 23690 of zones
        /// and places (VnaClientRequestCwl reads a place's zones through it, WmsZonaInst picks a zone's places by it).
        /// </summary>
        public const int C_WMS_PROCES = 22264, C_ZASILKA_PROCES = 22163, C_WMS_CLIENT_SNAPSHOT = 3, W_CLIENT_SNAPSHOT = 1, R_PROCESZONA = 23690, R_SKLAD_ZONA = 2, FUNKCE_WMS_PROCES_UKONCIT = 1;
    }

    /// <summary>Kinds of permission the repository grants on functions.</summary>
    public static partial class Config
    {
        public enum Permissions { RunRestricted }
    }

    /// <summary>
    /// The users' permissions. The stand-in runs as the host's administrator, who holds every
    /// permission (a permission, not a licence: licence questions are refused elsewhere).
    /// </summary>
    public static partial class Permissions
    {
        /// <summary>Whether the user may use the function of the class in the folder in the way asked.</summary>
        public static bool IsPermission(int classNumber, int folderNumber, Config.Permissions permission, int functionNumber) => true;
    }

    /// <summary>The folder a folder is a slave of (0 when none); registered with the folder.</summary>
    public partial class FolderInfo
    {
        public int MasterFolder { get; set; }
    }

    public static partial class Relations
    {
        /// <summary>The slave folders of the folder, with theirs too when recursive.</summary>
        public static Int32Array GetSlaveFolders(int folderNumber, bool recursive)
        {
            Int32Array result = new Int32Array();
            foreach (FolderInfo folder in Folders.All)
                if (folder.MasterFolder == folderNumber && folder.FolderNumber != folderNumber)
                {
                    result.Add(folder.FolderNumber);
                    if (recursive) result.AddRange(GetSlaveFolders(folder.FolderNumber, true));
                }
            return result;
        }
    }
}

namespace Noris.Repo
{
    /// <summary>The company that owns the installation; the stand-in's installation names it here.</summary>
    public static partial class Owner
    {
        public static int RecordNumber { get; set; }

        public static int GetRecordNumber() => RecordNumber;
    }

    /// <summary>The record rules of the repository (rules checked on a record, with their messages).</summary>
    public static partial class RecordRule
    {
        /// <summary>The rule's message in the user's language; the stand-in holds no translations, so none (the caller shows the rule's own text).</summary>
        public static string GetMessageTranslation(int ruleNumber) => null;
    }
}

namespace Noris.Cyvelin.Srv
{
    public static partial class Globals
    {
        public static partial class DenyMenu
        {
            public static readonly string[] Import = { "IMPORT" };
            public static readonly string[] AddNewForm = { "ADDNEWFORM" };
            public static readonly string[] ClearFormItems = { "CLEARFORMITEMS" };
        }
    }
}

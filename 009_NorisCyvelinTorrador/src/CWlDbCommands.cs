namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// CWL codes of the functions of this part (as their summaries name them).
    /// </summary>
    public static class CWlDbCommands
    {
        public const string GenerovaniNarokuDoVydejekKod = "generovani_narok_pom_do_vydejek";
        public const string ImportHodnotMereniTpKod = "import_hodnot_mereni_tp";
        public const string GenerujWmsExpediciKod = "generuj_wms_expedici";
        public const string VymazNulovychPolozekVydejkyKod = "vymaz_nulovych_polozek_vydejky";
        public const string PotvrditPlanKod = "potvrdit_plan";
        /// <summary>Class of the work aids (lcs.prac_pom) the issue slips are generated for (GenerovaniNarokuCwl makes them in class 543).</summary>
        public const int CwlTridaPracPomVydej = 543;
    }

    /// <summary>
    /// Generators of the functions of this part: none.
    /// </summary>
    public static class CWlDbCommandsGener
    {
        public const string GenerovaniNarokuDoVydejekGener = null;
        public const string ImportHodnotMereniTpGener = null;
        public const string GenerujWmsExpediciGener = null;
        public const string VymazNulovychPolozekVydejkyGener = null;
        public const string PotvrditPlanGener = null;
    }
}

namespace WMS
{
    /// <summary>
    ///  Třída pro práci se subjektem a odesilatelem (jde-li o subjekt reference).
    /// </summary>
    public class SubjectClass
    {
        private int? _Subjekt;
        private string _Reference;

        public SubjectClass ( int? subject, string reference ) { _Subjekt = subject; _Reference = reference; }

        public int? Subjekt { get { return _Subjekt;} }

        public string Reference { get { return _Reference;} }
    }
}

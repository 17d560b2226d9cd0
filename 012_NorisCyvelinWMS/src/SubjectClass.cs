/*
 * Holds an optional subject number with an optional reference string, and packs a subject, its
 * text and a pinned flag into a serializable value that WmsRichBox returns and applies. The
 * string-only constructor stores subject 0 rather than null, so IsNull is false for it.
 */
using System;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    ///  Třída pro práci se subjektem a odesilatelem (jde-li o subjekt reference).
    /// </summary>
    public class SubjectClass
    {
        private int? _Subjekt;
        private string _Reference;

        public SubjectClass ( int? subject, string reference ) { _Subjekt = subject; _Reference = reference; }

        public SubjectClass ( int subject ) : this ( subject, null ) { }

        public SubjectClass ( int? subject ) : this ( subject, null ) { }

        public SubjectClass ( string reference ) : this ( 0, reference ) { }

        public SubjectClass ( int subject, string reference ) : this ( ( int? ) subject, reference ) { }

        public void Clear () { _Subjekt = null; _Reference = null; }

        /// <summary>
        /// Throws InvalidOperationException when the subject is null, so check IsNull first.
        /// </summary>
        public int Value { get { return _Subjekt.Value; } }

        public int? Subjekt { get { return _Subjekt;} }

        public string Reference { get { return _Reference;} }

        public bool IsNull { get { return !_Subjekt.HasValue; } }
    }

    /// <summary>
    /// Struktura kontextu
    /// </summary>
    [Serializable]
    public struct RichBoxValues
    {
        public int Subject;
        public string TextValue;
        public bool Pinned;

        public RichBoxValues ( int subjekt, string textValue, bool pinned )
        {
            Subject = subjekt;
            TextValue = textValue;
            Pinned = pinned;
        }

        public RichBoxValues ( SubjectClass subjekt, bool pinned )
        {
            // Requires a non-null subject, because the nullable's Value throws otherwise.
            Subject = subjekt.Subjekt.Value;
            TextValue = subjekt.Reference;
            Pinned = pinned;
        }
    }
}

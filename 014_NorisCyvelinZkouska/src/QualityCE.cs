/*
 * Holds column names for an attribute and a static relation, both under UDA, so callers can use
 * these constants instead of repeating string literals.
 */
using Noris;
using static Noris.Repo.Classes;
using Noris.Srv;
using Noris.Cyvelin.Srv;

namespace Noris.Cyvelin.Zkouska
{
    public class QualityCE
    {
        public class Attributes
        {
            public class UDA
            {
                public const string PovolenoObj = "povoleno_obj";
            }
        }
        public class StaticRelations
        {
            public class UDA
            {
                public const string Zkouska = "zkouska";
            }
        }
    }
}

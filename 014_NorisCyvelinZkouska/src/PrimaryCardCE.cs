/*
 * Groups, under StaticRelations.Master.UDA, the column names of three static relations, so that
 * code can refer to them through constants instead of string literals.
 */
using Noris;
using static Noris.Repo.Classes;
using Noris.Srv;
using Noris.Cyvelin.Srv;

namespace Noris.Cyvelin.Zkouska
{
    public class PrimaryCardCE
    {
        public class StaticRelations
        {
            public class Master
            {
                public class UDA
                {
                    public const string Zkouska = "zkouska";
                    public const string Norma = "norma";
                    public const string ProvedeniMereni = "provedeni_mereni";
                }
            }
        }
    }
}

/*
 * Gives class number 22543 and the column name of one attribute, for use as constants.
 */
using Noris.Srv;
using static Noris.Repo.Classes;
using Noris.Cyvelin.Srv;

namespace Noris.Cyvelin.Zkouska
{
    public class ZkouskaInst : NrsInstance
    {
        public const int CisloTridy = 22543;

        public class Attributes
        {
            public const string PovolenoObj = "povoleno_obj";
        }
    }
}

/*
 * Exposes the "VyberDokladu" data request: static GetDatastore passes code, parameters, row filter
 * and documents to GetDataCwl.ResultDatastore, and the instance method runs the inherited GetData.
 */
using Noris.Srv;
using Noris.LCS.Base;
using System.Reflection.Emit;

namespace Noris.Cyvelin.WMS
{
    public class VyberDokladuCwl : GetDataCwl
    {
        public static Datastore GetDatastore(string code, KeyValueList par, Datastore rowFilter, StringArray documents, out KeyValueList outputData)
        {
            return GetDataCwl.ResultDatastore("VyberDokladu", Swift.Caller.Cowley, code, par, rowFilter, documents, out outputData);
        }

        public void VyberDokladu()
        {
            GetData();
        }
    }
}

// Stands in for the ERP application server: the host runner's requests in one session (namespace NorisHost, the stand-in's own API).
using System.Collections.Generic;
using System.Linq;
using Noris.Srv;

namespace NorisHost
{
    public static partial class Program
    {
        /// <summary>
        /// The user data of the data file split into calls: a store whose name the current call
        /// already holds begins the next call. Without user data there is one call with none.
        /// </summary>
        private static List<List<Datastore>> Requests(List<Datastore> userData)
        {
            List<List<Datastore>> requests = new List<List<Datastore>> { userData == null ? null : new List<Datastore>() };
            foreach (Datastore store in userData ?? new List<Datastore>())
            {
                if (requests.Last().Any(s => s.TableName == store.TableName))
                    requests.Add(new List<Datastore>());
                requests.Last().Add(store);
            }
            return requests;
        }
    }
}

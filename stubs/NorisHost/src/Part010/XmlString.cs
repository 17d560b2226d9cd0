// Stands in for the ERP application server/client host: the key-value string that the IO tunnel carries between server and client (Noris.Srv.XmlString).
using System.Collections.Generic;

namespace Noris.Srv
{
    /// <summary>Named string values; a key read that was never added gives null.</summary>
    public partial class XmlString
    {
        private readonly Dictionary<string, string> _Values = new Dictionary<string, string>();

        public IEnumerable<string> Keys { get { return _Values.Keys; } }

        public void AddXmlStr(string key)
        {
            if (!_Values.ContainsKey(key)) _Values[key] = null;
        }

        public string this[string key]
        {
            get { return _Values.TryGetValue(key, out string value) ? value : null; }
            set { _Values[key] = value; }
        }
    }
}

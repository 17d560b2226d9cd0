// Stands in for the ERP application server: its collection types (Noris.Srv.KeyValueList, Int32Array, StringArray, NrsArray).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Noris.Srv
{
    /// <summary>Named values, as the host keeps user data of a function or a session.</summary>
    [Serializable]
    public partial class KeyValueList : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> _Items;

        public KeyValueList() : this(true) { }

        /// <param name="ignoreCase">Whether keys match regardless of letter case.</param>
        public KeyValueList(bool ignoreCase)
        {
            _Items = new Dictionary<string, object>(ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        }

        public object this[string key] { get => _Items[key]; set => _Items[key] = value; }

        public int Count => _Items.Count;

        public void Add(string key, object value) => _Items.Add(key, value);

        public void Set(string key, object value) => _Items[key] = value;

        /// <summary>Replaces the value; null removes the key.</summary>
        public void Reset(string key, object value)
        {
            _Items.Remove(key);
            if (value != null) _Items.Add(key, value);
        }

        public bool Remove(string key) => _Items.Remove(key);

        public bool ContainsKey(string key) => _Items.ContainsKey(key);

        public string[] GetKeys() => _Items.Keys.ToArray();

        public object GetValue(string key) => _Items.TryGetValue(key, out object value) ? value : null;

        public object Get(string key, object defaultValue) => GetValue(key) ?? defaultValue;

        public object Get(string key) => GetValue(key);

        public T Get<T>(string key, T defaultValue) => Datastore.ConvertTo(GetValue(key), defaultValue);

        public int GetInt32(string key, int defaultValue = 0) => Get(key, defaultValue);

        public bool GetBoolean(string key, bool defaultValue = false) => Get(key, defaultValue);

        public string GetString(string key, string defaultValue = null) => Get(key, defaultValue);

        public decimal GetDecimal(string key, decimal defaultValue) => Get(key, defaultValue);

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _Items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A list of values of one type, as the host passes record numbers.</summary>
    [Serializable]
    public partial class NrsArray<T> : List<T>
    {
        public NrsArray() { }

        public NrsArray(IEnumerable<T> items) : base(items) { }

        public int Length => Count;

        /// <summary>Adds the item unless it is already in the list; returns whether it was added.</summary>
        public bool AddWhenNotExists(T item)
        {
            if (Contains(item)) return false;
            Add(item);
            return true;
        }

        /// <summary>A parameter holding the items as a comma-separated list, for "IN (@name)" style use.</summary>
        public DbParameter ToDbParameter(string name) => new DbParameter(name, string.Join(",", this.Select(i => Convert.ToString(i, CultureInfo.InvariantCulture))));
    }

    [Serializable]
    public partial class Int32Array : NrsArray<int>
    {
        public Int32Array() { }

        public Int32Array(IEnumerable<int> items) : base(items) { }

        public Int32Array(int item) : base(new[] { item }) { }

        /// <summary>The numbers of both lists, one after the other.</summary>
        public static Int32Array operator +(Int32Array first, Int32Array second) => new Int32Array(first.Concat(second));

        /// <summary>Leaves each number once, in the order of its first place.</summary>
        public void RemoveDuplicity()
        {
            List<int> distinct = this.Distinct().ToList();
            Clear();
            AddRange(distinct);
        }
    }

    [Serializable]
    public partial class StringArray : NrsArray<string>
    {
        public StringArray() { }

        public StringArray(IEnumerable<string> items) : base(items) { }
    }
}

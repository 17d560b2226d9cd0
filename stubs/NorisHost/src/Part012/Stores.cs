// Stands in for the ERP application server: its keyed caches (stores) that plug-ins define.
using System;
using System.Collections.Generic;

namespace Noris.Stores
{
    [AttributeUsage(AttributeTargets.Class)]
    public partial class ImmutableAttribute : Attribute { }

    public enum StoreScope { ServerGlobal, Session }
    public enum StorePermanency { Stateless, Permanent }

    public partial interface IDictionaryStore<TKey, TValue>
    {
        TValue GetValue(TKey key);
        bool TryGetValue(TKey key, out TValue value);
        void ResetValue(TKey key);
    }

    /// <summary>A store loads its items on demand (or at startup) and keeps them until reset.</summary>
    public abstract partial class StoreDefinition<TKey, TValue> : IDictionaryStore<TKey, TValue>
    {
        public partial class InitEventArgs : EventArgs
        {
            public StoreScope Scope { get; set; }
            public StorePermanency Permanency { get; set; }
            public List<string> DependencyIdentifiers { get; } = new List<string>();
        }
        public partial class LoadStartupItemsEventArgs : EventArgs
        {
            public Dictionary<TKey, TValue> Items { get; } = new Dictionary<TKey, TValue>();
        }
        public partial class LoadOnDemandItemEventArgs : EventArgs
        {
            public TKey Key { get; set; }
            public TValue Item { get; set; }
        }

        readonly Dictionary<TKey, TValue> _Items = new Dictionary<TKey, TValue>();
        bool _Started;

        protected virtual void Init(InitEventArgs ea) { }
        protected virtual void LoadStartupItems(LoadStartupItemsEventArgs ea) { }
        protected virtual bool LoadOnDemandItem(LoadOnDemandItemEventArgs ea) => false;

        internal void Start()
        {
            Init(new InitEventArgs());
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (_Items)
            {
                if (!_Started)
                {
                    _Started = true;
                    var startup = new LoadStartupItemsEventArgs();
                    LoadStartupItems(startup);
                    foreach (var item in startup.Items) _Items[item.Key] = item.Value;
                }
                if (_Items.TryGetValue(key, out value)) return true;
                var ea = new LoadOnDemandItemEventArgs { Key = key };
                if (!LoadOnDemandItem(ea)) return false;
                _Items[key] = value = ea.Item;
                return true;
            }
        }

        public TValue GetValue(TKey key)
        {
            if (!TryGetValue(key, out TValue value)) throw new KeyNotFoundException("Store " + GetType().Name + " holds no item " + key);
            return value;
        }

        public void ResetValue(TKey key)
        {
            lock (_Items) { _Items.Remove(key); }
        }

        /// <summary>Drops every item (a dependency changed).</summary>
        public void Reset()
        {
            lock (_Items) { _Items.Clear(); _Started = false; }
        }
    }

    public static partial class Manager
    {
        static readonly Dictionary<Type, object> _Stores = new Dictionary<Type, object>();

        public static T GetStore<T>(Type definition) where T : class
        {
            lock (_Stores)
            {
                if (!_Stores.TryGetValue(definition, out object store))
                {
                    store = Activator.CreateInstance(definition, true);
                    definition.GetMethod("Start", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(store, null);
                    _Stores[definition] = store;
                }
                return (T)store;
            }
        }

        /// <summary>Forgets every store (the stand-in's data was cleared).</summary>
        public static void Clear()
        {
            lock (_Stores) { _Stores.Clear(); }
        }
    }
}

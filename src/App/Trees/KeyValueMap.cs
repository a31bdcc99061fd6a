using System.Collections;
using System.Collections.Generic;

namespace App.Trees
{
    /// <summary>
    /// A map from keys to values. Reading a missing key gives default(V)
    /// (null, 0, false) instead of throwing; every put overwrites.
    /// The short names are the ones the obfuscated callers use:
    /// a(k,v)/A(k,v) put, B(k) get, b(k) remove, a(k) contains, A() clear.
    /// </summary>
    public class KeyValueMap<K, V> : IEnumerable<KeyValuePair<K, V>>
    {
        private readonly Dictionary<K, V> myMap = new Dictionary<K, V>();

        public KeyValueMap()
        {
        }

        /// <summary>
        /// The number of keys in the map.
        /// </summary>
        public int Count
        {
            get
            {
                return myMap.Count;
            }
        }

        /// <summary>
        /// The value of the key, or default(V) if the key is absent.
        /// </summary>
        public V this[K key]
        {
            get
            {
                return get(key);
            }
        }

#region Get

        /// <summary>
        /// Returns the value stored under the key, or default(V) if the key is absent (or null).
        /// </summary>
        public V get(K key)
        {
            V value;
            if (key != null && myMap.TryGetValue(key, out value))
            {
                return value;
            }
            return default(V);
        }

        public V Get(K key) { return get(key); }

        public V B(K key) { return get(key); }

        public V GetByKey(K key) { return get(key); }

        public V getVar(K key) { return get(key); }

        public V getData(K key) { return get(key); }

        public V getValueForKey(K key) { return get(key); }

        public V getValueFromMap(K key) { return get(key); }

        public V getComponent(K key) { return get(key); }

#endregion
#region Put

        /// <summary>
        /// Stores the value under the key, replacing any previous value.
        /// </summary>
        public void put(K key, V value)
        {
            myMap[key] = value;
        }

        public void set(K key, V value) { put(key, value); }

        public void Set(K key, V value) { put(key, value); }

        public void add(K key, V value) { put(key, value); }

        public void A(K key, V value) { put(key, value); }

        public void a(K key, V value) { put(key, value); }

        public void setVar(K key, V value) { put(key, value); }

        public void setData(K key, V value) { put(key, value); }

        public void setValueForKey(K key, V value) { put(key, value); }

        public void setValueToMap(K key, V value) { put(key, value); }

#endregion
#region Contains

        /// <summary>
        /// Whether a value is stored under the key (a stored null counts).
        /// </summary>
        public bool containsKey(K key)
        {
            return key != null && myMap.ContainsKey(key);
        }

        public bool ContainsKey(K key) { return containsKey(key); }

        public bool contains(K key) { return containsKey(key); }

        public bool Contains(K key) { return containsKey(key); }

        public bool has(K key) { return containsKey(key); }

        public bool hasValueForKey(K key) { return containsKey(key); }

        public bool exists(K key) { return containsKey(key); }

        public bool a(K key) { return containsKey(key); }

#endregion
#region Remove

        /// <summary>
        /// Removes the key; does nothing if it is absent. Returns whether it was present.
        /// </summary>
        public bool remove(K key)
        {
            return key != null && myMap.Remove(key);
        }

        public bool Remove(K key) { return remove(key); }

        public bool b(K key) { return remove(key); }

        public bool removeData(K key) { return remove(key); }

        public bool removeValueForKey(K key) { return remove(key); }

        public bool removeComponent(K key) { return remove(key); }

        public bool removeModificator(K key) { return remove(key); }

        public bool removeVarIfExists(K key) { return remove(key); }

#endregion
#region Clear

        /// <summary>
        /// Removes every key.
        /// </summary>
        public void clear()
        {
            myMap.Clear();
        }

        public void Clear() { clear(); }

        public void A() { clear(); }

#endregion

        /// <summary>
        /// Enumerates the key/value pairs (used to serialize a whole map).
        /// </summary>
        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            return myMap.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

/*
 * Wraps a generic dictionary so that indexer reads and writes, Count, ContainsKey, Add, Remove,
 * Clear and key snapshots all run under one lock on the inner dictionary, which lets several
 * threads share it. Add replaces an existing entry instead of failing on a duplicate key.
 * GetKeysArray returns a copied array, so callers can walk the keys without holding the lock.
 */
using System;
using System.Collections.Generic;

namespace AssemblyCSharp
{
    public class BlockingDictionary<Tkey, Tvalue>
    {
        /// <summary>
        /// This dictionary is also the lock object for every member; it is readonly and assigned
        /// only in the constructor, so all callers lock the same instance.
        /// </summary>
        private readonly Dictionary<Tkey, Tvalue> _dict = null;

        public BlockingDictionary()
        {
            _dict = new Dictionary<Tkey, Tvalue>();
        }

        public Tvalue this[Tkey key]
        {
            get
            {
                lock (_dict)
                {
                    return _dict[key];
                }
            }
            set
            {
                lock (_dict)
                {
                    _dict[key] = value;
                }
            }
        }

        /// <summary>
        /// Gibt die Anzahl der Elemente im Dictionary zurück
        /// Zugriff nur nach Sperre was jedoch zu einem schlechten Wert führen kann
        /// </summary>
        public int Count
        {
            get
            {
                lock (_dict)
                {
                    return _dict.Count;
                }
            }
        }
        public bool ContainsKey(Tkey item)
        {
            lock (_dict)
            {
                return _dict.ContainsKey(item);
            }
        }
        public void Add(Tkey key, Tvalue val)
        {
            lock (_dict)
            {
                try
                {
                    // Removing first turns Add into an upsert: adding key 5 with value "a" and
                    // then with "b" leaves one entry, 5 → "b".
                    if (_dict.ContainsKey(key))
                        _dict.Remove(key);
                    _dict.Add(key, val);
                }
                catch (Exception)
                {
                }
            }
        }

        public void Remove(Tkey key)
        {
            lock (_dict)
            {
                try
                {
                    _dict.Remove(key);
                }
                catch (Exception)
                {

                }
            }
        }

        public void Clear()
        {
            lock (_dict)
            {
                _dict.Clear();
            }
        }


        public Tkey[] GetKeysArray()
        {
            lock (_dict)
            {
                // Copying under the lock gives a snapshot; later adds or removes do not change the
                // returned array.
                Tkey[] v = new Tkey[_dict.Keys.Count];
                _dict.Keys.CopyTo(v, 0);
                return v;
            }
        }

    }
}

/*
 * Provides a dictionary-like map stored as a public list of key/value entries, each with a
 * parameterless constructor, so the data can be handled as a plain list. Every lookup is a linear
 * scan that calls Equals on the stored key, and entries keep their insertion order. The indexer
 * and Remove act only on the first matching entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixledor.Library
{
    public class Types
    {
        public class SaveableDictionary<K, V>
        {
            public class SaveableDictEntry
            {
                public K key;
                public V value;
                public SaveableDictEntry() { }
                public SaveableDictEntry(K k, V v) { key = k; value = v; }
            }
            public List<SaveableDictEntry> list = new List<SaveableDictEntry>();
            public SaveableDictionary() { }

            public bool ContainsKey(K key)
            {
                foreach (SaveableDictEntry entry in list)
                {
                    if (entry.key.Equals(key))
                        return true;
                }

                return false;
            }

            /// <summary>
            /// Get returns default(V) for an absent key, so a missing key and a stored default look
            /// alike. Set overwrites the first match or appends a new entry, so the indexer itself
            /// never adds a duplicate.
            /// </summary>
            public V this[K key]
            {
                get
                {
                    foreach (SaveableDictEntry entry in list)
                    {
                        if (entry.key.Equals(key))
                            return entry.value;
                    }

                    return default(V);
                }
                set
                {
                    foreach (SaveableDictEntry entry in list)
                    {
                        if (entry.key.Equals(key))
                        {
                            entry.value = value;
                            return;
                        }
                    }

                    //not found, so add it to the collection
                    list.Add(new SaveableDictEntry(key, value));
                }
            }

            /// <summary>
            /// Scans a copy so that removing from list inside the loop is allowed; an absent key
            /// does nothing.
            /// </summary>
            public void Remove(K key)
            {
                foreach (SaveableDictEntry entry in list.ToArray())
                {
                    if (entry.key.Equals(key))
                    {
                        list.Remove(entry);
                        break;
                    }
                }
            }

            /// <summary>
            /// Builds a new array on each call, in insertion order.
            /// </summary>
            public K[] Keys
            {
                get
                {
                    List<K> ks = new List<K>();

                    foreach (SaveableDictEntry entry in list)
                    {
                        ks.Add(entry.key);
                    }

                    return ks.ToArray();
                }
            }
        }
    }
}

// Stand-in for the maker's DorbeVan.Library (not published): a replacement written from its
// callers in src/ (BackController, BaseWriter and the writers, Data, DocVideo, DocAudio).
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DorbeVan.Library.Lib1.Collections
{
    /// <summary>
    /// A map with two keys: key1, then key2, gives one value. A missing key gives the default
    /// passed in. Every member takes a lock, because frame callbacks and a timer use the same
    /// instance. Saved with DataContractSerializer (inside .ieyem files as Data.Actions), whose
    /// only data member is Items.
    /// </summary>
    [DataContract]
    public class MultiList<TKey1, TKey2, TValue>
    {
        private object _Sync = new object();
        private Dictionary<TKey1, Dictionary<TKey2, TValue>> _Items = new Dictionary<TKey1, Dictionary<TKey2, TValue>>();

        /// <summary>
        /// All entries. Reading gives a copy (outer and inner dictionaries), taken under the
        /// lock, so it can be iterated while other threads change the list; changing the copy
        /// does not change the list. Setting replaces every entry (null gives an empty list).
        /// </summary>
        [DataMember]
        public Dictionary<TKey1, Dictionary<TKey2, TValue>> Items
        {
            get
            {
                lock (_Sync)
                {
                    var copy = new Dictionary<TKey1, Dictionary<TKey2, TValue>>(_Items.Count);
                    foreach (var pair in _Items)
                    {
                        copy.Add(pair.Key, new Dictionary<TKey2, TValue>(pair.Value));
                    }
                    return copy;
                }
            }
            set
            {
                lock (_Sync)
                {
                    var items = new Dictionary<TKey1, Dictionary<TKey2, TValue>>();
                    if (value != null)
                    {
                        foreach (var pair in value)
                        {
                            items[pair.Key] = pair.Value != null
                                ? new Dictionary<TKey2, TValue>(pair.Value)
                                : new Dictionary<TKey2, TValue>();
                        }
                    }
                    _Items = items;
                }
            }
        }

        /// <summary>
        /// The value under key1 and key2, or defaultValue when either key is missing or null.
        /// </summary>
        public TValue Get(TKey1 key1, TKey2 key2, TValue defaultValue = default(TValue))
        {
            if (key1 == null || key2 == null)
            {
                return defaultValue;
            }

            lock (_Sync)
            {
                Dictionary<TKey2, TValue> inner;
                TValue value;
                if (_Items.TryGetValue(key1, out inner) && inner.TryGetValue(key2, out value))
                {
                    return value;
                }
                return defaultValue;
            }
        }

        /// <summary>
        /// A copy of every key2 and value under key1, or defaultValue when key1 is missing or
        /// null. BaseWriter.Close(name) calls it as Get(name, null).
        /// </summary>
        public Dictionary<TKey2, TValue> Get(TKey1 key1, Dictionary<TKey2, TValue> defaultValue)
        {
            if (key1 == null)
            {
                return defaultValue;
            }

            lock (_Sync)
            {
                Dictionary<TKey2, TValue> inner;
                if (_Items.TryGetValue(key1, out inner))
                {
                    return new Dictionary<TKey2, TValue>(inner);
                }
                return defaultValue;
            }
        }

        /// <summary>
        /// Adds or replaces the value under key1 and key2.
        /// </summary>
        public void Set(TKey1 key1, TKey2 key2, TValue value)
        {
            if (key1 == null)
            {
                throw new ArgumentNullException(nameof(key1));
            }
            if (key2 == null)
            {
                throw new ArgumentNullException(nameof(key2));
            }

            lock (_Sync)
            {
                Dictionary<TKey2, TValue> inner;
                if (!_Items.TryGetValue(key1, out inner))
                {
                    inner = new Dictionary<TKey2, TValue>();
                    _Items.Add(key1, inner);
                }
                inner[key2] = value;
            }
        }

        public bool ContainsKey(TKey1 key1)
        {
            if (key1 == null)
            {
                return false;
            }

            lock (_Sync)
            {
                return _Items.ContainsKey(key1);
            }
        }

        /// <summary>
        /// Removes key1 with every value under it; false when it was not there.
        /// </summary>
        public bool Remove(TKey1 key1)
        {
            if (key1 == null)
            {
                return false;
            }

            lock (_Sync)
            {
                return _Items.Remove(key1);
            }
        }

        /// <summary>
        /// Removes one value; key1 goes too when nothing is left under it. False when the pair
        /// was not there.
        /// </summary>
        public bool Remove(TKey1 key1, TKey2 key2)
        {
            if (key1 == null || key2 == null)
            {
                return false;
            }

            lock (_Sync)
            {
                Dictionary<TKey2, TValue> inner;
                if (!_Items.TryGetValue(key1, out inner) || !inner.Remove(key2))
                {
                    return false;
                }
                if (inner.Count == 0)
                {
                    _Items.Remove(key1);
                }
                return true;
            }
        }

        /// <summary>
        /// DataContractSerializer runs no constructor, so the lock and an empty list are made
        /// here before Items is read back (a file without Items then loads as an empty list).
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            _Sync = new object();
            _Items = new Dictionary<TKey1, Dictionary<TKey2, TValue>>();
        }
    }
}

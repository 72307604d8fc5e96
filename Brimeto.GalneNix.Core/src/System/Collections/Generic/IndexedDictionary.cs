/*
 * Pairs a hash dictionary for lookups with a list holding the same key-value pairs in insertion
 * order, so enumeration returns entries in the order they were added. Mutating members update both
 * stores, while Count, Keys, Values, Contains, CopyTo and the indexer getter read only the
 * dictionary, so Keys, Values and CopyTo follow the dictionary's order rather than the list's.
 */
using System.Collections;
using System.Collections.Generic;


namespace System.Collections.Generic
{
    public class IndexedDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        private IDictionary<TKey, TValue> dictionaryImp = new Dictionary<TKey, TValue>() ;
        private IList<KeyValuePair<TKey, TValue>> listImp = new List<KeyValuePair<TKey, TValue>>() ;

        public void Add(TKey key, TValue value)
        {
            KeyValuePair<TKey, TValue> item = new KeyValuePair<TKey,TValue>( key, value );
            // The dictionary is written first, so a duplicate key throws there before the list is
            // touched and the two stores stay in step.
            dictionaryImp.Add(item );
            listImp.Add(item );
        }
        
        public bool ContainsKey(TKey key)
        {
            return dictionaryImp.ContainsKey(key);
        }

        public ICollection<TKey> Keys
        {
            get { return dictionaryImp.Keys; }
        }

        public bool Remove(TKey key)
        {
            bool returnValue = false ;

            // find the matching keys in the list, and remove the one that matches.
            int index = 0 ;

            // A linear scan finds the key's list position; the break right after RemoveAt matters,
            // since continuing a foreach over a modified List throws.
            foreach (KeyValuePair<TKey, TValue> val in listImp)
            {
                if ( EqualityComparer<TKey>.Default.Equals(val.Key, key)  )
                {               
                    listImp.RemoveAt(index);
                    returnValue = true ;
                    break ;
                }
                index += 1 ;
            }
            // The dictionary entry goes whether or not the list held the key, and the result
            // reports only the list match.
            dictionaryImp.Remove(key);

            return returnValue ;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return dictionaryImp.TryGetValue(key, out value);
        }

        public ICollection<TValue> Values
        {
            get { return dictionaryImp.Values; }
        }

        public TValue this[TKey key]
        {
            get
            {
                return dictionaryImp[key];
            }
            set
            {
                // Replaces the value of an existing key in both stores, keeping its list position;
                // a new key routes through Add.
                if (dictionaryImp.ContainsKey(key))
                {
                    dictionaryImp[key] = value;
                    for (int i = 0; i < listImp.Count; i++)
                    {
                        if (EqualityComparer<TKey>.Default.Equals(listImp[i].Key, key))
                        {
                            // KeyValuePair is immutable, so the entry is rebuilt in place rather
                            // than edited.
                            listImp[i] = new KeyValuePair<TKey, TValue>(key, value);
                            break;
                        }
                    }
                }
                else
                {
                    this.Add( key, value);
                }
            }
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            dictionaryImp.Add(item);
            listImp.Add(item);
        }

        public void Clear()
        {
            dictionaryImp.Clear();
            listImp.Clear();
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return dictionaryImp.Contains(item);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            dictionaryImp.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return dictionaryImp.Count; }
        }

        public bool IsReadOnly
        {
            get { return dictionaryImp.IsReadOnly; }
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Both removals match key and value together, so a pair with the right key but another
            // value removes nothing; the result comes from the dictionary.
            listImp.Remove(item);
            return dictionaryImp.Remove(item);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // Enumerating the list yields insertion order; a value replaced through the indexer
            // keeps its original position.
            return listImp.GetEnumerator() ;
        }

        IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
        	  return listImp.GetEnumerator() ;
        }
    }
}

/*
 * Maps position numbers to PositionData while keeping a sorted set of the numbers from 0 to 255
 * that are still free. Add and Remove update both structures together, so callers can ask for the
 * lowest free number before adding a new position.
 */
using item.FenriVo.Models.Positioning;
using System;
using System.Collections.Generic;
using System.Linq;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.Positioning
{
    public class PositionDictionary : IEnumerable<KeyValuePair<int, PositionData>>
    {
        /// <summary>
        /// Bounds the key range that is tracked as free, and sets the dictionary's initial
        /// capacity.
        /// </summary>
        private const int MAXSIZE = 256;

        private SortedSet<int> _unusedKeys;

        public bool HasUnusedKey => _unusedKeys.Count > 0;
        /// <summary>
        /// Lowest free key, e.g. 2 when 0, 1 and 3 are used. It throws InvalidOperationException
        /// when no key is free, so check HasUnusedKey first.
        /// </summary>
        public int FirstUnusedKey => _unusedKeys.First();

        /// <summary>
        /// Returns a fresh queue in ascending order on each access; dequeuing from it does not mark
        /// keys as used.
        /// </summary>
        public Queue<int> UnusedKeys => new Queue<int>(_unusedKeys);

        private Dictionary<int, PositionData> _dictionary = new Dictionary<int, PositionData>(MAXSIZE);

        public int Count => _dictionary.Count;
        public ICollection<int> Key => _dictionary.Keys;
        public ICollection<PositionData> Values => _dictionary.Values;

        public PositionDictionary()
        {
            // Also creates _unusedKeys, which has no field initializer.
            Clear();
        }

        /// <summary>
        /// Keeps the given dictionary instance rather than copying it, so changes made here appear
        /// in the caller's dictionary. The free keys are those in range that it lacks.
        /// </summary>
        public PositionDictionary(Dictionary<int, PositionData> dictionary)
        {
            _dictionary = dictionary;
            _unusedKeys = new SortedSet<int>(Enumerable.Range(0, MAXSIZE).Where(x => !dictionary.ContainsKey(x)));
        }

        public void Clear()
        {
            _dictionary.Clear();
            _unusedKeys = new SortedSet<int>(Enumerable.Range(0, MAXSIZE));           
        }

        /// <summary>
        /// An existing key is left unchanged; the call neither replaces the value nor throws.
        /// </summary>
        public void Add(int key, PositionData value)
        {
            if (!_dictionary.ContainsKey(key))
            {
                _dictionary.Add(key, value);
                _unusedKeys.Remove(key);
            }
        }

        /// <summary>
        /// A removed key becomes free again and is returned by FirstUnusedKey when it is the lowest
        /// free key.
        /// </summary>
        public bool Remove(int key)
        {
            if (_dictionary.Remove(key))
            {
                _unusedKeys.Add(key);
                return true;
            }
            return false;
        }

        public bool ContainsKey(int key)
        {
            return _dictionary.ContainsKey(key);
        }

        public bool TryGetValue(int key, out PositionData value)
        {
            return _dictionary.TryGetValue(key, out value);
        }

        /// <summary>
        /// Enumerates in the dictionary's own order, which is not guaranteed to follow key order.
        /// </summary>
        public IEnumerator<KeyValuePair<int, PositionData>> GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }
    }
}

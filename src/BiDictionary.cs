/*
 * Keeps a one-to-one mapping in two dictionaries, one per direction, so a lookup works from the
 * key side or the value side. Add, Remove and RemoveWithValue change both maps together, and
 * enumeration walks only the key-to-value map. Dispose drops both maps, after which the other
 * members can no longer be used.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Evnonex
{
  public class BiDictionary<K, V> : IEnumerable<KeyValuePair<K,V>>, IDisposable
  {
    /// <summary>
    /// Key-to-value side, read by the indexer getter, TryGetValue, ContainKey and enumeration.
    /// </summary>
    protected Dictionary<K,V> keyValueMap;
    /// <summary>
    /// Value-to-key side, kept as the mirror of keyValueMap so TryGetKey and ContainValue need no
    /// scan.
    /// </summary>
    protected Dictionary<V,K> valueKeyMap;

    public BiDictionary() : this(EqualityComparer<K>.Default, EqualityComparer<V>.Default){}

    /// <summary>
    /// Each comparer decides equality for its own side only; a case-insensitive key comparer makes
    /// "A" and "a" one key while values still compare by the value comparer.
    /// </summary>
    public BiDictionary(IEqualityComparer<K> key_comparer, IEqualityComparer<V> value_comparer) {
      this.keyValueMap = new Dictionary<K, V>(key_comparer);
      this.valueKeyMap = new Dictionary<V, K>(value_comparer);
    }

    public void Dispose()
    {
      keyValueMap = null;
      valueKeyMap = null;
    }

    public void Add(K key, V value) {
      // Both sides are checked before either map changes, so a clash leaves both maps as they
      // were; with (1, "a") stored, Add(2, "a") throws.
      if (this.keyValueMap.ContainsKey(key) || this.valueKeyMap.ContainsKey(value)) { 
        throw new ArgumentException("Duplicate key or value");
      }

      this.keyValueMap.Add(key, value);
      this.valueKeyMap.Add(value, key);
    }

    public void Remove(K key) {
      V value;
      // A missing key is ignored; the found value is needed to remove the mirror entry.
      bool success = this.keyValueMap.TryGetValue(key, out value);
      if(success) {
        this.keyValueMap.Remove(key);
        this.valueKeyMap.Remove(value);
      }
    }

    public void RemoveWithValue(V value) {
      K key;
      // The same as Remove, but the lookup starts from the value side.
      bool success = this.valueKeyMap.TryGetValue(value, out key);
      if(success) {
        this.keyValueMap.Remove(key);
        this.valueKeyMap.Remove(value);
      }
    }

    public V this[K key] {
      get {
        return this.keyValueMap[key];
      }
      set {
        // Unlike Add, this overwrites: the old value of this key is dropped from the other map, but
        // the old key of this value stays in the other map.
        V oldValue;
        if (this.keyValueMap.TryGetValue(key, out oldValue)) {
          this.valueKeyMap.Remove(oldValue);
        }
        this.keyValueMap[key] = value;
        this.valueKeyMap[value] = key;
      }
    }

    public bool TryGetValue(K key, out V value) {
      return this.keyValueMap.TryGetValue(key, out value);
    }

    public bool TryGetKey(V value, out K key) {
      return this.valueKeyMap.TryGetValue(value, out key);
    }

    public bool ContainKey(K key) {
      return this.keyValueMap.ContainsKey(key);
    }

    public bool ContainValue(V value) {
      return this.valueKeyMap.ContainsKey(value);
    }

    public void Clear() {
      this.keyValueMap.Clear();
      this.valueKeyMap.Clear();
    }

    /// <summary>
    /// Pairs come in the key-to-value map's order; the mirror map is not visited.
    /// </summary>
    public IEnumerator<KeyValuePair<K, V>> GetEnumerator() {
      return this.keyValueMap.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return this.keyValueMap.GetEnumerator();
    }

  }
}

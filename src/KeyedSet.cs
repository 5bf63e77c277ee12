/*
 * Stores key–value pairs in a hash set and adds dictionary-style lookups on top. Uniqueness is by
 * the whole pair, not by key, so every lookup scans the set and returns the first match in
 * enumeration order. A default pair stands for "not found", and both Add and the indexer rely on
 * FindByKey for that test.
 */
using System.Collections.Generic;

public class KeyedSet<TKey, TValue> : HashSet<KeyValuePair<TKey, TValue>>
{
    /// <summary>
    /// Scans the set with Key.Equals and returns the first matching pair, or the default pair when
    /// no key matches.
    /// </summary>
    public KeyValuePair<TKey, TValue> FindByKey(TKey key) {
        foreach (var pair in this) {
            if (pair.Key.Equals(key)) {
                return pair;
            }
        }
        return default(KeyValuePair<TKey, TValue>);
    }

    public KeyValuePair<TKey, TValue> FindByValue(TValue val) {
        foreach (var pair in this) {
            if (pair.Value.Equals(val)) {
                return pair;
            }
        }
        return default(KeyValuePair<TKey, TValue>);
    }

    /// <summary>
    /// The getter returns default(TValue) for a missing key. The setter replaces a pair by Remove
    /// then Add, because pairs in a hash set cannot be changed in place; for a missing key it
    /// leaves the set unchanged.
    /// </summary>
    public TValue this[TKey key] {
        get {
            var pair = FindByKey(key);
            if (!pair.Equals(default(KeyValuePair<TKey, TValue>))) {
                return pair.Value;
            }
            return default(TValue);
        }
        set {
            var pair = FindByKey(key);
            if (!pair.Equals(default(KeyValuePair<TKey, TValue>))) {
                Remove(pair);
                Add(new KeyValuePair<TKey, TValue>(key, value));
            }
        }
    }
    public bool Add(TKey key, TValue val) {
        // A missing key is told by the default pair, as in the indexer, so value types are added too.
        if (FindByKey(key).Equals(default(KeyValuePair<TKey, TValue>))) {
            return Add(new KeyValuePair<TKey, TValue>(key, val));
        }
        // The key is already present, so the indexer replaces its value, and true is returned
        // although no new pair was added.
        this[key] = val;
        return true;
    }

    /// <summary>
    /// Builds a new list on each read, in the set's enumeration order; later changes to the set do
    /// not reach a list already returned.
    /// </summary>
    public IList<TKey> Keys {
        get {
            var result = new List<TKey>(Count);
            foreach (var pair in this) {
                result.Add(pair.Key);
            }
            return result;
        }
    }

    public IList<TValue> Values {
        get {
            var result = new List<TValue>(Count);
            foreach (var pair in this) {
                result.Add(pair.Value);
            }
            return result;
        }
    }
}

/*
 * Serializable bag of values keyed by case-sensitive strings, backed by a Dictionary and read back
 * through casts to the requested type.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MELRERO.Core
{
    [Serializable]
    public sealed class PropertyBag : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public object this[string key]
        {
            get => _properties[key];
            set => _properties[key] = value;
        }

        public void AddOrUpdate(string key, object value)
        {
            _properties[key] = value;
        }

        public TValue SelectValue<TValue>(string key)
        {
            // A missing key throws KeyNotFoundException, and a value of another type throws
            // InvalidCastException.
            return (TValue) _properties[key];
        }

        public TValue SelectValue<TValue>(string key, TValue defaultValue)
        {
            // The default is used only when the key is absent; a present value of the wrong type
            // still throws.
            if (_properties.TryGetValue(key, out var value))
            {
                return (TValue) value;
            }
            return defaultValue;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _properties.GetEnumerator();
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _properties.GetEnumerator();
        }
    }
}

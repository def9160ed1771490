/*
 * Keeps a list of unique string keys. Add skips keys already present, Remove ignores keys that are
 * absent, and IsZero reports whether no keys remain.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Device
{
    public class KeyStacker
    {
        List<string> keys_ = new List<string>();

        public void Clear()
        {
            keys_.Clear();
        }

        public bool Contains(string key)
        {
            return keys_.Contains(key);
        }
        public void Add(string key)
        {
            if (!keys_.Contains(key))
            {
                keys_.Add(key);
            }
        }

        public void Remove(string key)
        {
            if (keys_.Contains(key))
            {
                keys_.Remove(key);
            }
        }

        public bool IsZero()
        {
            return keys_.Count == 0;
        }
    }
}

/*
 * Static registry that maps string keys to Type objects. Register keeps only the first Type given
 * for a key and silently ignores any later registration under that key. GetType returns null for a
 * key that was never registered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace pure.utils.dlltools
{
    public static class MonoDllFactory
    {
        private static Dictionary<string, Type> monoFactory = new Dictionary<string, Type>();


        public static void Register(string key, Type t)
        {
            if (!monoFactory.ContainsKey(key))
            {
                monoFactory.Add(key, t);
            }
        }

        /// <summary>
        /// The generic form limits T to UnityEngine.Object subclasses and forwards typeof(T), so
        /// the same first-wins rule applies.
        /// </summary>
        public static void Register<T>(string key) where T : UnityEngine.Object
        {
            Register(key, typeof(T));
        }

        public static Type GetType(string key)
        {
            return !monoFactory.TryGetValue(key, out var t) ? null : t;
        }
    }
}

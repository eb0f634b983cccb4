/*
 * Keeps a static list of shaders that is searched by name in insertion order. Find returns the
 * first shader with exactly that name, or null; duplicates are kept.
 */
using System.Collections.Generic;
using UnityEngine;

namespace game.entry
{
    public static class ShaderCollection
    {
        private static readonly List<Shader> s_cache = new List<Shader>();

        public static void Add(Shader s)
        {
            s_cache.Add(s);
        }

        public static void Clear()
        {
            s_cache.Clear();
        }

        public static Shader Find(string n)
        {
            foreach (var s in s_cache)
            {
                if(s.name == n) return s;
            }
            return null;
        }
    }
}

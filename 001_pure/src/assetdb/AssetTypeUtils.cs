/*
 * Maps a UnityEngine.Object type argument to an AssetType. Subclasses of ScriptableObject and
 * Texture are handled by inheritance checks, and other types must appear exactly in the table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace pure.assetdb
{
    public static class AssetTypeUtils
    {
        private static readonly Dictionary<Type, AssetType> s_types = new Dictionary<Type, AssetType>()
        {
            { typeof(GameObject), AssetType.Prefab },
            { typeof(Sprite), AssetType.Sprite },
            { typeof(AnimationClip), AssetType.Animation },
            { typeof(AudioClip), AssetType.Audio },
            { typeof(Material), AssetType.Material },
            { typeof(Shader), AssetType.Shader },
            { typeof(Font), AssetType.Font },
            { typeof(Mesh), AssetType.Fbx },
            { typeof(Texture), AssetType.Texture },
            { typeof(ScriptableObject), AssetType.UnityAsset },
        };

        /// <summary>
        /// The inheritance checks run first because the table only matches exact types. Texture2D,
        /// for example, is not a key, but IsSubclassOf(Texture) maps it to Texture. Texture itself
        /// is not its own subclass, so it is found through the table. Any other type that is not in
        /// the table, such as a Component subclass, throws ArgumentException.
        /// </summary>
        public static AssetType GetType<T>() where T : UnityEngine.Object
        {
            var t = typeof(T);
            if (t.IsSubclassOf(typeof(ScriptableObject)))
            {
                return AssetType.UnityAsset;
            }

            if (t.IsSubclassOf(typeof(Texture)))
            {
                return AssetType.Texture;
            }

            if (s_types.TryGetValue(t, out var val))
            {
                return val;
            }

            throw new ArgumentException("<T> " + t.Name + " is not supportable");
        }
    }
}

/*
 * Maps each AssetType to a factory that constructs its Asset subclass; the map is filled once in
 * the static constructor. Create returns a new asset for a type, and GetTypes lists the registered
 * types, which AssetDB uses to decide which sheets exist. Two static arrays group types for other
 * callers, and releasable_types is the list AssetDB walks when freeing or unloading memory.
 */
using System;
using System.Collections.Generic;
using pure.utils.debug;

namespace pure.assetdb
{
    public static class AssetFactory
    {
        public static readonly AssetType[] fileAssetTables = {
            AssetType.Bundle,
            AssetType.Video,
            AssetType.Lang,
            AssetType.Lua,
            AssetType.Tree,
            AssetType.Machine,
            AssetType.Buffer,
            AssetType.Hotfix,
        };

        /// <summary>
        /// AssetDB calls Sheet(type) for each entry and uses the result directly. Every entry
        /// therefore has to be registered in the static constructor below.
        /// </summary>
        public static readonly AssetType[] releasable_types = {
            AssetType.Prefab,
            AssetType.Material,
            AssetType.Texture,
            AssetType.Fbx,
            AssetType.Sprite,
            AssetType.Audio,
            AssetType.Animation,
            AssetType.UnityAsset,
            AssetType.Video,
        };

        /// <summary>
        /// Each type is registered exactly once. Registering the same type twice would make
        /// Dictionary.Add throw while the class is being initialised.
        /// </summary>
        static AssetFactory()
        {
            register<Asset_Audio>(AssetType.Audio);
            register<Asset_Model>(AssetType.Fbx);
            register<Asset_Texture>(AssetType.Texture);
            register<Asset_Sprite>(AssetType.Sprite);
            register<Asset_Material>(AssetType.Material);
            register<Asset_Animator>(AssetType.Animator);
            register<Asset_Animation>(AssetType.Animation);
            register<Asset_Prefab>(AssetType.Prefab);
            register<Asset_Shader>(AssetType.Shader);
            register<Asset_Bundle>(AssetType.Bundle);
            register<Asset_Scene>(AssetType.Scene);
            register<Asset_UnityAsset>(AssetType.UnityAsset);
            register<Asset_Machine>(AssetType.Machine);
            register<Asset_Tree>(AssetType.Tree);
            register<Asset_Diagram>(AssetType.Diagram);
            register<Asset_Lang>(AssetType.Lang);
            register<Asset_Icon>(AssetType.Icon);
            register<Asset_Font>(AssetType.Font);
            register<Asset_Video>(AssetType.Video);
            register<Asset_Lua>(AssetType.Lua);
            register<Asset_RawVideo>(AssetType.RawVideo);
            register<Asset_Buffer>(AssetType.Buffer);
            register<Asset_SpriteAltas>(AssetType.SpriteAtlas);
            register<Asset_Hotfix>(AssetType.Hotfix);
        }

        private delegate Asset CreateCallback();

        private static Dictionary<AssetType, CreateCallback> s_create = new Dictionary<AssetType, CreateCallback>(new AssetTypeComparer());

        private static void register<T>(AssetType type) where T : Asset, new()
        {
            // The lambda runs new T() each time it is invoked, so every Create call returns a
            // separate instance.
            s_create.Add(type, () => new T());
        }

        public static Asset Create(AssetType type)
        {
            // An unregistered type is logged and produces null instead of an exception, so callers
            // must check the result.
            if (!s_create.TryGetValue(type, out var fac))
            {
                GlobalLogger.Error($"he given key [{type}] was not present in the dictionary!");
                return null;
            }

            return fac.Invoke();
        }

        public static IEnumerable<AssetType> GetTypes() { return s_create.Keys; }
    }
}

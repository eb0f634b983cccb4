/*
 * Lets Lua convert a prefab address to its GUID hash code and back, using AssetUtils for
 * GameObject assets.
 */
namespace game.lua {
    using pure.assetdb;
    using pure.lua;
    using pure.utils.mathTools;
    using XLua;

    [LuaNameSpace]
    [LuaCallCSharp]
    public static class BridgeCallAsset {
        [LuaNameSpace]
        public static HashCode PrefabPathToGuid(string file) {
            return AssetUtils.AddressToGUID<UnityEngine.GameObject>(file);
        }
        
        [LuaNameSpace]
        public static string PrefabGuidToPath(HashCode code) {
            return AssetUtils.GUIDToPath<UnityEngine.GameObject>(code);
        }
    }
}

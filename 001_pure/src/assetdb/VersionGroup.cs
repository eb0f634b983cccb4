/*
 * Static version state exposed to Lua. It holds three cached version entries indexed by location,
 * plus comparison and dirty values that Lua reads as ints. The fields themselves are blacklisted
 * from binding.
 */
using pure.lua;
using XLua;

namespace pure.assetdb
{
    [LuaNameSpace]
    [LuaCallCSharp(GenFlag.No)]
    public static class VersionGroup
    {
        private static readonly VesionCache[] caches =
        {
            new VesionCache(),
            new VesionCache(),
            new VesionCache()
        };

        [BlackList]
        public static VersionHigher higher;

        [BlackList]
        public static DirtyAsset dirty;

        [BlackList]
        public static int miniumnSdk;

        /// <summary>
        /// location must be 0, 1 or 2; any other value throws IndexOutOfRangeException.
        /// </summary>
        [LuaNameSpace]
        public static VersionData GetVersion(int location)
        {
            return caches[location].ver;
        }

        [LuaNameSpace]
        public static int GetHighElement()
        {
            return (int)higher;
        }

        [LuaNameSpace]
        public static int GetDirtyElement()
        {
            return (int)dirty;
        }
    }
}

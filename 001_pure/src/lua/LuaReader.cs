/*
 * Runs the startup read of Lua sources. Start creates the game reader and drains its ReadFile
 * coroutine, which finds the meta asset among the Lua assets in AssetDB, reads it if needed and
 * passes it to LuaBufferCollection.SetMeta. This reader always reports progress as 0.
 */
using System.Collections;
using pure.assetdb;

namespace pure.lua
{
    internal class LuaReader
    {
        private ILuaReader _reader;
        
        /// <summary>
        /// Every call returns a new game reader; there is no other implementation here.
        /// </summary>
        private static ILuaReader get_reader()
        {
            return new LuaReader_Game();
        }

        public IEnumerator Start()
        {
            _reader = get_reader();
            var e = _reader.ReadFile();
            while (e.MoveNext()) yield return null;
        }
        
        /// <summary>
        /// _reader is assigned only by Start, so this property needs Start to have run first.
        /// </summary>
        public float progress => _reader.progress;

        private class LuaReader_Game : ILuaReader
        {
            IEnumerator ILuaReader.ReadFile()
            {
                // The first yield delays the asset lookup by one step.
                yield return null;
                var db = AssetDB.instance;
                // Picks the Lua asset whose file ends with Asset_Lua.metaFile; if none matches,
                // the next line throws.
                var meta = db.Sheet(AssetType.Lua)
                             .SelectOne<Asset_Lua>(o => o.file.EndsWith(Asset_Lua.metaFile));
                
                if (meta == null) throw new System.Exception("meta.b lost");

                var e = BreakStep.Pause("Before AssetLua.read");
                while (e.MoveNext()) yield return null;
                // The read is skipped when the asset is already available, for example on a
                // reload.
                if(!meta.available)
                    meta.Read();
                e = BreakStep.Pause("After AssetLua.read");
                while (e.MoveNext()) yield return null;
                LuaBufferCollection.SetMeta(meta);
            }
            
            public float progress => 0;
        }
    }
}

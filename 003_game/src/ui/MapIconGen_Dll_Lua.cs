/*
 * Creates Lua-driven minimap icons. The first style that has a prefab and whose mapType flags
 * overlap the map's size type is used. The icon gets the localized word, that style and the Lua
 * file name as returned by FileTools.GetFileName. Visible applies the same first-match rule to the
 * given size and tests that style's range.
 */
using System;
using game.ai.entity;
using game.mono.data;
using game.physic;
using pure.lua;
using pure.lang;
using pure.refactor;
using pure.ui;
using pure.utils.debug;
using pure.utils.fileTools;
using pure.utils.memory;
using UnityEngine;
using Object = UnityEngine.Object;

namespace game.ui
{
    /// <summary>
    ///     小地图控件生成器
    /// </summary>
    public abstract class MapIconGen_Dll_Lua : MapIconGenBase
    {
        public MapStyle[] styles;
        [Asset(".lua", "Lua脚本")] public string luaFile;

        /// <summary>
        ///     Dll创建
        /// </summary>
        /// <param name="map"></param>
        /// <param name="en"></param>
        /// <returns></returns>
        public override IMapIcon Create(MapContainer_Dll map, ISceneObject en)
        {
            if (styles == null || styles.Length == 0) return null;
            for (int i = 0; i < styles.Length; i++)
            {
                MapStyle style = styles[i];
                if (!style.prefab) continue;
                // mapType is a flag set, and a style whose flags don't overlap the map's size is
                // skipped. For example, a style with only Small set is skipped on a map whose
                // sizeType is Big.
                if ((style.mapType & map.sizeType) == 0) continue;
                string name = XLang.GetWord(word);
                string tb = luaFile;
                tb = FileTools.GetFileName(tb);
                return new MapIcon_Lua(name, en, map, style, tb, rotate);
            }
            return null;
        }


        /// <summary>
        ///     本地Lua
        /// </summary>
        /// <param name="self"></param>
        /// <param name="size"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public override bool Visible(ISceneObject self, MapSize size, Vector3 to)
        {
            // Only the first matching style decides; a later matching style is never consulted.
            // With no match the entity is not visible.
            for (int i = 0, c = styles.Length; i < c; i++)
            {
                MapStyle style = styles[i];
                if (!style.prefab) continue;
                if ((style.mapType & size) == 0) continue;
                return style.range.InRange(to, self.position);
            }
            return false;
        }
    }
}

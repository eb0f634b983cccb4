/*
 * Lua-callable grid packer. It places each Lua table's width by height cell in a grid of fixed
 * width and writes the x and y back into those tables.
 */
using System.Collections.Generic;
using game.mono.data;
using game.ui;
using pure.assetdb;
using pure.lua;
using pure.utils.atlaspack;
using pure.utils.debug;
using UnityEngine;
using UnityEngine.UI;
using XLua;

namespace game.ui {
    [LuaNameSpace]
    [LuaCallCSharp]
    public static class LuaUIBridge {
        [LuaNameSpace]
        public static bool PackGrid(LuaTable src, int w, int method) {
            if (w == 0)
                w = 8;
            var ttbl = src.Cast<LuaTable[]>();
            if (ttbl == null)
                return false;
            Dictionary<int, LuaTable> dict = new Dictionary<int, LuaTable>();
            var areas = new TextureArea[ttbl.Length];
            for (var i = 0; i < ttbl.Length; ++i) {
                var tbl = ttbl[i];
                // The table's hash code is used to find its table again after packing, which is
                // why a repeated table instance is rejected.
                var id = tbl.GetHashCode();
                TextureArea area = new TextureArea() {
                    width = tbl.Get<int>("width"),
                    height = tbl.Get<int>("height"),
                    id = id,
                };
                if (area.width > w) {
                    GlobalLogger.Error($"grid [{i}.width = {area.width} oversize {w}]");
                    return false;
                }
                areas[i] = area;
                if (!dict.ContainsKey(id))
                    dict.Add(id, tbl);
                else {
                    GlobalLogger.Error($"grid [{i} instance {id} conflict]");
                    return false;
                }
            }

            // The height starts equal to the width and is multiplied by 4 after each failed
            // attempt: 8, 32, 128 for the default width.
            int h = w;
            using (var pack = new RectPack(w, h)) {
                pack.method = (RectPackMethod) method;
                for (int k = 0;; ++k) {
                    if (pack.Pack(areas))
                        break;
                    h <<= 2;
                    pack.Reset(w, h);
                    for (var i = 0; i < areas.Length; ++i) {
                        // Statuses are reset so the next Pack call treats every cell as unplaced.
                        areas[i].status = TextureArea.Status.Ongoing;
                    }

                    // It gives up after the 102nd failed attempt, when k reaches 101.
                    if (k > 100) {
                        GlobalLogger.Error($"retry over {k + 1} times");
                        return false;
                    }
                }
            }

            // Tables are matched by id rather than by index, and src is rewritten from index 1 in
            // the final order of areas, carrying each table's new x and y.
            for (var i = 0; i < areas.Length; ++i) {
                if (!dict.TryGetValue(areas[i].id, out var tbl))
                    return false;
                tbl.Set("x", areas[i].x);
                tbl.Set("y", areas[i].y);
                src.Set(i + 1, tbl);
            }

            return true;
        }
    }
}

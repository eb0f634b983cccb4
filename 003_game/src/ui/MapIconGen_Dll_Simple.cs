/*
 * Creates plain minimap icons labelled with the localized word. It uses the first style whose
 * prefab exists and whose mapType overlaps the map's size type, logging each broken style (null or
 * without a prefab) met on the way. Visible applies the same first-match rule, skips broken styles
 * silently and tests the matched style's range.
 */
using System;
using game.ai.entity;
using game.physic;
using pure.lang;
using pure.refactor;
using pure.utils.debug;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace game.ui
{
    /// <summary>
    ///     小地图控件生成器
    /// </summary>
    public abstract class MapIconGen_Dll_Simple : MapIconGenBase
    {
        /// <summary>
        /// FormerlySerializedAs makes data saved under the old field name load into styles.
        /// </summary>
        [FormerlySerializedAs("pefabs")] public MapStyle[] styles = new MapStyle[0];

        /// <summary>
        ///     Dll创建
        /// </summary>
        /// <param name="map"></param>
        /// <param name="en"></param>
        /// <returns></returns>
        public override IMapIcon Create(MapContainer_Dll map, ISceneObject en)
        {
            if (styles == null || styles.Length == 0) return null;
            MapSize type = map.sizeType;
            // The word is resolved once before the loop, so every style would get the same label.
            string name = XLang.GetWord(word);
            for (int i = 0; i < styles.Length; i++)
            {
                MapStyle style = styles[i];
                if (style == null || !style.prefab)
                {
                    // Scanning stops at the first usable match, so broken styles listed after it
                    // are never reported.
                    GlobalLogger.Error($"{this.name} map icon lost", this);
                    continue;
                }

                if ((style.mapType & type) == 0) continue;
                // The style's moduleId is handed to the icon, where values of zero or less disable
                // the module gate.
                return new MapIcon_Simple(name, en, map, style, rotate, style.moduleId);
            }

            return null;
        }

        /// <summary>
        ///     本地生成
        /// </summary>
        /// <param name="self"></param>
        /// <param name="size"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public override bool Visible(ISceneObject self, MapSize size, Vector3 to)
        {
            for (int i = 0; i < styles.Length; i++)
            {
                MapStyle style = styles[i];
                if (style == null || !style.prefab) continue;
                if ((style.mapType & size) == 0) continue;
                return style.range.InRange(to, self.position);
            }

            return false;
        }
    }
}

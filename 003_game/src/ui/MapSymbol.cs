/*
 * Builds map icons for one entity type from a list of styles and decides whether an entity shows
 * on a given map size. Both methods use the first style that has a prefab and whose mapType flags
 * share a bit with the requested size; later matching styles are ignored.
 */
using pure.stateMachine;
using pure.ui;
using UnityEngine;

namespace game.ui
{
    
    [System.Serializable]
    public class MapSymbol: IMapIconGenerator
    {
        public ai.entity.EntityType type;
        public MapStyle[] styles;
        public bool rotate;


        public IMapIcon Create(MapContainer_Dll map, ai.entity.ISceneObject en)
        {
            if (styles == null || styles.Length==0) return null;

            for (int i = 0; i < styles.Length; i++)
            {
                var icon = styles[i];
                if (icon.prefab && (icon.mapType & map.sizeType) != 0)
                    return new MapIcon_Simple(en.name, en, map,icon, rotate);
            }

            return null;
        }

        public bool Visible(ai.entity.ISceneObject self, MapSize size, Vector3 to)
        {
            if (styles == null) return false;
            foreach (var icon in styles)
            {
                if (icon.prefab&& (icon.mapType & size)!=0)
                {
                    // Only the first matching style's range decides visibility; no other style is
                    // tried, even when this one is out of range.
                    return icon.range.InRange(self.position, to);
                }
            }

            return false;
        }
        
    }

}

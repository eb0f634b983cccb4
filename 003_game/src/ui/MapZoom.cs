/*
 * A serializable pairing of map size flags with a zoom factor, which the inspector limits to
 * between 0.05 and 2.
 */
using System;
using UnityEngine;

using pure.refactor;

namespace game.ui
{
    [Serializable]
    public struct MapZoom
    {
        [EnumFlag]
        public MapSize type;
        [Range(0.05f, 2f)]
        public float zoom;

        public MapZoom(MapSize t = MapSize.Big | MapSize.Small, float z = 1f)
        {
            type = t;
            zoom = z;
        }
    }
}

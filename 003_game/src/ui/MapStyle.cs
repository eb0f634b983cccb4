/*
 * Serializable settings for one icon style: its range, its prefab and the map sizes it applies to
 * (both by default). It also holds a module id, -1 by default, which means no module gate.
 */
using game.mono.range;
using UnityEngine;

namespace game.ui
{
    [System.Serializable]
    public class MapStyle
    {
        public Range_Data range;
        public GameObject prefab;
        public MapSize mapType = MapSize.Big | MapSize.Small;
        public int moduleId = -1;
    }
}

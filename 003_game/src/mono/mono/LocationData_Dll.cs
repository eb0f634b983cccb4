/*
 * Tags a location with a type; Npc is the only type.
 */
using UnityEngine;

namespace game.mono.mono
{
    public abstract class LocationData_Dll : MonoBehaviour
    {
        public enum LocationType
        {
            Npc = 0,
        }

        public LocationType type;
    }
}

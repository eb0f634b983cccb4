/*
 * Holds the isometric camera data that AreaRenderer_Dll children read to set their depth offset.
 */
using game.cam;
using UnityEngine;

namespace game.mono.area
{
    public abstract class AreaRendererGroup_Dll : MonoBehaviour
    {
        public IsoCamData_Dll data;
    }
}

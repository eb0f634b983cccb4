/*
 * Holds a serialized array of combine-model previews, empty by default.
 */
using game.mono.mono;
using UnityEngine;

namespace game.ui
{
    public abstract class SpaceRoot_Dll : MonoBehaviour
    {
        public CombineModelPreview_Dll[] cbs = new CombineModelPreview_Dll[0];
    }
}

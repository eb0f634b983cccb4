/*
 * Exposes an ordered array of transforms by index, returning null rather than throwing when the
 * index falls outside the array.
 */
using UnityEngine;

namespace game.ui
{
    public abstract class Canvas3DLandMark_Dll : MonoBehaviour
    {
        public Transform[] positions = new Transform [0];
        
        public Transform GetPosition(int v)
        {
            if (v < 0 || v >= positions.Length)
                return null;
            return positions[v];
        }
    }
}

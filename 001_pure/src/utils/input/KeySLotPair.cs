/*
 * Serializable pair of a KeyCode and an integer slot; the constructor defaults are KeyCode.Alpha0
 * and slot 0.
 */
using UnityEngine;

namespace pure.utils.input
{
    [System.Serializable]
    public struct KeySLotPair
    {
        public KeyCode keycode;
        public int slot;

        public KeySLotPair(KeyCode k = KeyCode.Alpha0, int s = 0)
        {
            keycode = k;
            slot = s;
        }
    }
}

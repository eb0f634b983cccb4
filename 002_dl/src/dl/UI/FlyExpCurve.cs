/*
 * Per-prefab flight settings that FlyExpUnit reads: rise height and time, pause length, and the
 * homing speed curve.
 */
using UnityEngine;

namespace dl.ui
{
    public class FlyExpCurve : MonoBehaviour
    {
        public AnimationCurve speedCurve;
        public float upDuration = 0.5f;
        public float interval = 1;
        public float velocity = 10;
        public float flyHeight = 1.5f;
    }
}

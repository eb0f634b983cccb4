/*
 * Collects active shake contributions in a locked set and averages their offset and size on
 * request; a shake is added when it starts and removed when it should stop affecting the camera.
 */
using System.Collections.Generic;
using UnityEngine;

namespace game.cam
{
    public class CameraShakeCeoff
    {
        public Vector3 offset;
        public float size;
    }

    public class CameraShaker
    {
        /// <summary>
        /// A HashSet, so adding the same contribution object twice still counts it once in the
        /// average.
        /// </summary>
        HashSet<CameraShakeCeoff> _ceoffs = new HashSet<CameraShakeCeoff>();

        public void Add(CameraShakeCeoff ceoff)
        {
            lock (_ceoffs)
            {
                _ceoffs.Add(ceoff);
            }
        }

        public void Remove(CameraShakeCeoff ceoff)
        {
            lock (_ceoffs)
            {
                _ceoffs.Remove(ceoff);
            }
        }

        /// <summary>
        /// Sums every entry onto the values passed in and then divides by the entry count, so the
        /// result is a plain average only when the inputs start at zero: offsets (2,0,0) and
        /// (0,2,0) give (1,1,0). When the set is empty it returns false and leaves both refs
        /// untouched.
        /// </summary>
        public bool Get(ref Vector3 offset, ref float cameraSize)
        {
            lock (_ceoffs)
            {
                if (_ceoffs.Count == 0) return false;
                foreach (var o in _ceoffs)
                {
                    offset = offset + o.offset;
                    cameraSize = cameraSize + o.size;
                }

                offset = offset / _ceoffs.Count;
                cameraSize = cameraSize / _ceoffs.Count;
                return true;
            }
        }
    }
}

/*
 * Registers areas where navigation jump paths are available and finds the nearest path for a
 * position. On enable, a coroutine waits for the navigator of navLayer, resolves a jump path for
 * each configured point, keeps those found and adds the area to a shared static list. FindArea
 * searches that list by position, FindPath picks the path closest to a point, and destroying the
 * component removes it from the list.
 */
using System.Collections;
using System.Collections.Generic;
using game.manager;
using game.mono.area;
using game.physic;
using pure.physic;
using UnityEngine;

namespace game.mono.mono
{
    public abstract class JumpArea_Dll : MonoBehaviour
    {
        public short navLayer;

        [SerializeField] private EventArea_Dll _area;
        private IPhysicScene _scene;

        public Vector3[] jumpPoints = new Vector3[0];

        private List<NavCppJumPath> _paths;

        /// <summary>
        /// Shared by all areas; an area joins after parsing and leaves on destroy.
        /// </summary>
        private static List<JumpArea_Dll> areaList = new List<JumpArea_Dll>();

        public static JumpArea_Dll FindArea(Vector3 position)
        {
            for (int i = 0; i < areaList.Count; i++)
            {
                var area = areaList[i];
                if (area.in_area(position))
                {
                    // The first area containing the position decides the result; if it has no
                    // paths, null is returned without checking later areas.
                    if (area._paths == null || area._paths.Count <= 0) return null;
                    return area;
                }
            }

            return null;
        }

        public EventArea_Dll area
        {
            get => _area;
            set => _area = value;
        }

        private bool in_area(Vector3 pos)
        {
            return (bool) _area && _area.InRange(pos);
        }

        protected void OnEnable()
        {
            // Parsing runs only until _paths is set; if disabled mid-parse, the coroutine stops
            // and the next enable starts it again.
            if (null == _paths)
                StartCoroutine(Parse());
        }

        private IEnumerator Parse()
        {
            while (true)
            {
                // Polls every frame until a navigator for navLayer exists.
                if (EntityManager.TryGetNavigator(navLayer, out _scene)) break;
                yield return null;
            }

            _paths = new List<NavCppJumPath>();
            for (var i = 0; i < this.jumpPoints.Length; i++)
            {
                NavCppJumPath path = null;
                // Points without a jump path are skipped.
                if (this._scene.TryFindJumpPath(this.jumpPoints[i], ref path) && null != path)
                {
                    this._paths.Add(path);
                }
            }

            if (!areaList.Contains(this))
                areaList.Add(this);
        }

        /// <summary>
        /// Returns null when the point is outside the area. Otherwise compares squared distance
        /// from the point to each path's first point and returns the closest, or null if there are
        /// no paths.
        /// </summary>
        public NavCppJumPath FindPath(Vector3 p)
        {
            if (!_area || !_area.InRange(p)) return null;
            NavCppJumPath ret = null;
            var dis = 0f;
            for (int i = 0; i < _paths.Count; i++)
            {
                var d = (_paths[i].paths[0].ToVec3() - p).sqrMagnitude;
                if (null == ret || d < dis)
                {
                    ret = _paths[i];
                    dis = d;
                }
            }

            return ret;
        }

        protected void OnDestroy()
        {
            areaList.Remove(this);
        }
    }
}

/*
 * Holds an editable list of waypoints and turns it into world-space polylines or sampled curves,
 * either in stored order or reversed. GetWaypoint3D sends LINE requests to get_line and every
 * other path type to get_curve, which samples the cached polyline through one shared interpolator.
 * Each of the four results is built on first request and kept in _lines. Nothing in this class
 * empties a slot, so later changes to the points, relative, the transform, segment or type do not
 * reach an array that is already built.
 */
using pure.utils.polygen;
using pure.utils.tween;
using pure.utils.tween.calc;
using pure.database;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace game.mono.mono
{
    public abstract class PathWayPoint_Dll : MonoBehaviour
    {
        /// <summary>
        /// Shared by every instance; create_curve sets its waypoints and path type right before
        /// sampling, so each build reuses it in turn.
        /// </summary>
        private static PathInterpolator interpolator = new PathInterpolator();
        public float radius = 2;
        public List<Vertex> paths = new List<Vertex>();
        public bool relative;
        [Range(10, 300)]
        public int segment = 100;
        public int id;
        public EasePathType type;
        /// <summary>
        /// Slots 0 and 1 hold the head-first and reversed polylines, and slots 2 and 3 hold the
        /// matching curves.
        /// </summary>
        private Vector3[][] _lines = new Vector3[4][];

        /// <summary>
        /// Returns a fresh array of the raw stored points on each call, with no relative transform
        /// applied; head false reverses it.
        /// </summary>
        public Vector4[] GetWaypoint4D(bool head)
        {
            var paths = new Vector4[this.paths.Count];
            for (int i = 0; i < paths.Length; i++)
            {
                paths[i] = this.paths[i].ToVec();
            }
            if (!head)
            {
                Array.Reverse(paths);
            }

            return paths;
        }

        public Vector3 tailPos
        {
            // Raw stored point with no transform applied; the list indexer throws when paths is
            // empty.
            get { return paths[paths.Count-1].ToVec(); }
        }

        public Vector3 headPos
        {
            get { return paths[0].ToVec(); }
        }

        public Vector3[] GetWaypoint3D(bool head)
        {
            return GetWaypoint3D(head, this.type);
        }

        public Vector3[] GetWaypoint3D(bool head, EasePathType t)
        {
            // A non-LINE t only picks the curve branch; the curve itself is built with the
            // component's own type field.
            if(t != EasePathType.LINE)
            {
                return get_curve(head);
            }
            return get_line(head);
        }

        private Vector3[] get_line(bool head)
        {
            var i = head ? 0 : 1;
            var line = _lines[i];
            if(line == null)
            {
                line = create_line(head);
                _lines[i] = line;
            }
            return line;
        }

        private Vector3[] create_line(bool head)
        {
            var path = new Vector3[paths.Count];
            // Read once per build, so with relative set the points keep the transform's pose at
            // the first call.
            var matrix = transform.localToWorldMatrix;
            for (int i = 0; i < path.Length; i++)
            {
                var pp = paths[i].ToVec();
                if(relative)
                {
                    pp = matrix.MultiplyPoint(pp);
                }
                path[i] = pp;
            }
            if(!head)
            {
                ArrayUtils.Reverse<Vector3>(path);
            }
            return path;
        }

        private Vector3[] get_curve(bool head)
        {
            var i = head ? 2 : 3;
            var line = _lines[i];
            if (line == null)
            {
                line = create_curve(head);
                _lines[i] = line;
            }
            return line;
        }

        private Vector3[] create_curve(bool head)
        {
            interpolator.waypoints = get_line(head);
            interpolator.pathType = this.type;
            interpolator.waypoints = get_line(head);
            // segment + 1 samples span t from 0 to 1 inclusive; with segment 100 that is 101
            // points at 0, 0.01, … 1.
            var path = new Vector3[segment + 1];
            for (int i = 0; i < path.Length; i++)
            {
                path[i] = interpolator.Interpolate(((float)i / segment));
            }
            return path;
        }
    }
}

/*
 * Declares the calls into the native "nav" library and the value types passed across it. NavDll
 * offers two parallel families of queries, nav_* on a navmesh scene and tile_* on a tile scene,
 * each taking the IntPtr handle its init function returned, plus plant force updates and a string
 * hash. Start installs a logger callback once and holds the delegate in a static field. PathPoint
 * reads waypoints from a byte stream in a fixed field order, and NavCppPath and NavCppJumPath hold
 * arrays of them. The cpp_* structs convert implicitly to and from Unity and engine types.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AOT;
using pure.refactor.serialize;
using pure.utils.debug;
using UnityEngine;

namespace pure.physic
{
    public static class NavDll
    {
        /// <summary>
        /// Every DllImport below binds to this library with the Cdecl calling convention.
        /// </summary>
        public const string DLL = "nav";
        private static bool s_started = false;
        private static CppLogCallback s_logger;

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        static extern int nav_set_logger(CppLogCallback d, int logLevel);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        static extern int nav_anim_hash(string str, int size);

        /// <summary>
        /// Returns the handle passed as ptr to the other nav_* calls; data must point to length
        /// readable bytes, for example from a fixed block, for the duration of the call.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe System.IntPtr nav_init_scene(byte* data, int length, ref UnityEngine.Rect rect);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public extern static void nav_set_name(System.IntPtr ptr, string name);

        /// <summary>
        /// buffer receives the result bytes and size is passed by reference so its value can be
        /// updated by the native side; ex_list points to ex_size ints.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int nav_find_path_buffer(System.IntPtr ptr, cpp_pathfind_context ctx, byte* buffer, ref int size, int* ex_list, int ex_size);

        /// <summary>
        /// prevPath and prevDir are passed by reference, so the caller's variables may be updated
        /// by the call.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int nav_find_jump_path_buffer(System.IntPtr ptr, cpp_vector3 position, ref int prevPath, ref int prevDir, byte* buffer, ref int size);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int nav_get_jump_path_buffer(System.IntPtr ptr, int path_id, short dir, byte* buffer, ref int size);

        /// <summary>
        /// Queries that take a ref cpp_vector3 let native code update the caller's vector in place.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int nav_raycast(System.IntPtr ptr, ref cpp_vector3 o, cpp_vector3 d);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int nav_get_height(System.IntPtr ptr, ref cpp_vector3 pos);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int nav_get_normal(System.IntPtr ptr, ref cpp_vector3 pos);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int nav_pushcast(System.IntPtr ptr, ref cpp_vector3 pos, cpp_vector3 dir, float radius, float length);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int nav_blockray(System.IntPtr ptr, ref cpp_vector3 src, cpp_vector3 dst, float radius);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int nav_screen_passable(System.IntPtr ptr, ref cpp_vector3 pos, cpp_vector3 dir, float length);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int nav_get_triangle_under_pos(System.IntPtr ptr, ref cpp_vector3 pos);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int nav_get_passable(System.IntPtr ptr, cpp_vector3 pos);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int nav_get_nearest_passable_position(System.IntPtr ptr, float radius, ref cpp_vector3 pos);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int nav_set_jump_path_policy(System.IntPtr ptr, int path, int policy);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int nav_set_terrain_mode(System.IntPtr ptr, int triangle, short mode);

        /// <summary>
        /// A ref int marshals as a pointer, so pass the first element of an array holding size
        /// triangle ids; a lone int with size above 1 would let native code read past it.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int nav_set_terrain_mode_list(System.IntPtr ptr, ref int triangle, int size, short mode);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int nav_remove_scene(System.IntPtr ptr);

        /// <summary>
        /// a and b point to ca agents and cb bullets; the memory must stay pinned until the call
        /// returns.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int nav_update_agent(System.IntPtr ptr, cpp_rvo rvo, cpp_agent* a, int ca, cpp_bullet* b, int cb);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int nav_get_location_info(System.IntPtr ptr, ref cpp_location_info info);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int nav_find_camera_position(System.IntPtr ptr, ref cpp_vector3 pos, cpp_vector3 lookat);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void nav_set_pmode(System.IntPtr ptr, int pmode);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int nav_height_map(System.IntPtr ptr);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr nav_create_scene();

        /// <summary>
        /// Same operation as plant_updateforce below, taking raw pointers instead of references to
        /// the first array elements.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int plant_updateforce_gpuinstancing(PlantInstance* plant, int num_plant, UnityEngine.Vector4* colliders, int num_colliders, UnityEngine.Vector4* forces, float force_mul, float lerp);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int plant_updateforce(ref PlantInstance plant, int num_plant, ref UnityEngine.Vector4 colliders, int num_colliders, ref UnityEngine.Vector4 forces, float force_mul, float lerp);

        /// <summary>
        /// Tile counterpart of nav_init_scene; the returned handle is used with the tile_* calls.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe System.IntPtr tile_init_scene(byte* data, int length, ref UnityEngine.Rect rect);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int tile_find_path_buffer(System.IntPtr ptr, cpp_pathfind_context ctx, byte* buffer, ref int size, int* ex_list, int ex_size);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int tile_raycast(System.IntPtr ptr, ref cpp_vector3 o, cpp_vector3 d);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int tile_pushcast(System.IntPtr ptr, ref cpp_vector3 pos, cpp_vector3 dir, float radius, float length);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int tile_blockray(System.IntPtr ptr, ref cpp_vector3 src, cpp_vector3 dst, float radius);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int tile_screen_passable(System.IntPtr ptr, ref cpp_vector3 pos, cpp_vector3 dir, float length);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int tile_get_tile_under_pos(System.IntPtr ptr, ref cpp_vector3 pos);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int tile_get_passable(System.IntPtr ptr, cpp_vector3 pos);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int tile_get_nearest_passable_position(System.IntPtr ptr, float radius, ref cpp_vector3 pos);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int tile_set_terrain_mode(System.IntPtr ptr, int triangle, short mode);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int tile_set_terrain_mode_list(System.IntPtr ptr, ref int triangle, int size, short mode);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int tile_remove_scene(System.IntPtr ptr);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int tile_update_agent(System.IntPtr ptr, cpp_rvo rvo, cpp_agent* a, int ca, cpp_bullet* b, int cb);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int tile_get_location_info(System.IntPtr ptr, ref cpp_location_info info);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int tile_range_rolecount(System.IntPtr ptr, cpp_rect rect, float r);

        /// <summary>
        /// list points to a buffer of longs and size is passed by reference, as in the path buffer
        /// calls.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int tile_range_rolelist(System.IntPtr ptr, cpp_rect rect, long* list, ref int size);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int tile_rolecount(System.IntPtr ptr, int tileId);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int tile_rolelist(System.IntPtr ptr, int tileId, long* list, ref int size);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int tile_map_info(System.IntPtr ptr, ref tile_info info);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int tile_insert_entity(System.IntPtr ptr, int row, int col, long entity);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int tile_remove_entity(System.IntPtr ptr, int row, int col, long entity);

        /// <summary>
        /// The attribute lets AOT builds expose this static method to native code through a
        /// CppLogCallback delegate.
        /// </summary>
        [MonoPInvokeCallback(typeof(CppLogCallback))]
        static void print_string(string s, int type)
        {
            // Type 0 logs, 1 warns and 2 errors; any other value is dropped without output.
            switch (type)
            {
                case 0:
                    GlobalLogger.Log(s);
                    break;

                case 1:
                    GlobalLogger.Warn(s);
                    break;

                case 2:
                    GlobalLogger.Error(s);
                    break;
            }
        }

        public static int AnimHash(string str)
        {
            // The size argument is always -1 here.
            return nav_anim_hash(str, -1);
        }

        /// <summary>
        /// The overloads without a logger use print_string, and those without a level use 0.
        /// </summary>
        public static void Start()
        {
            Start(new CppLogCallback(print_string), 0);
        }

        public static void Start(int logLevel)
        {
            Start(new CppLogCallback(print_string), logLevel);
        }

        public static void Start(CppLogCallback logger)
        {
            Start(logger, 0);
        }

        private static void Start(CppLogCallback logger, int logLevel)
        {
            // Only the first Start installs a logger; later calls return here whatever logger or
            // level they pass.
            if (s_started)
            {
                return;
            }

            s_started = true;
            // Holding the delegate in s_logger keeps it reachable, since a garbage-collected
            // delegate would leave native code calling a dead callback.
            nav_set_logger(s_logger = logger, logLevel);
        }

        public static void SetLogLevel(int logLevel)
        {
            // Installs a fresh print_string delegate even when Start was given a custom logger,
            // and leaves s_started unchanged.
            nav_set_logger(s_logger = new CppLogCallback(print_string), logLevel);
        }
    }

    /// <summary>
    /// One waypoint: a position plus optional begin, main and end animation entries.
    /// </summary>
    public struct PathPoint
    {
        public float x, y, z;
        public bool hasAnimSet;
        public bool block;
        public Anim begin, anim, end;
        /// <summary>
        /// set and phase are -1, so hasPreset, hasAnim and hasEnd read false for a point without an
        /// animation set.
        /// </summary>
        private static Anim defaultAnim = new Anim { set = -1, phase = -1, duration = 0, move = false };

        /// <summary>
        /// Layout: three floats, a bool flag and, only when the flag is true, a bool block followed
        /// by three entries of int set, int phase, float duration and bool move.
        /// </summary>
        public void Read(ref UnSafeByteReaderStruct ba)
        {
            x = ba.ReadFloat();
            y = ba.ReadFloat();
            z = ba.ReadFloat();

            hasAnimSet = ba.ReadBool();

            if (hasAnimSet)
            {
                block = ba.ReadBool();

                begin.set = ba.ReadInt();
                begin.phase = ba.ReadInt();
                begin.duration = ba.ReadFloat();
                begin.move = ba.ReadBool();

                anim.set = ba.ReadInt();
                anim.phase = ba.ReadInt();
                anim.duration = ba.ReadFloat();
                anim.move = ba.ReadBool();

                end.set = ba.ReadInt();
                end.phase = ba.ReadInt();
                end.duration = ba.ReadFloat();
                end.move = ba.ReadBool();
            }
            else
            {
                // block is not read on this branch and keeps whatever value the struct already
                // held.
                begin = defaultAnim;
                anim = defaultAnim;
                end = defaultAnim;
            }
        }

        /// <summary>
        /// Consumes the same layout as the overload above; the two must change together or one
        /// reader would misread the stream.
        /// </summary>
        public void Read(ref IByteReader ba)
        {
            x = ba.ReadFloat();
            y = ba.ReadFloat();
            z = ba.ReadFloat();

            hasAnimSet = ba.ReadBool();

            if (hasAnimSet)
            {
                block = ba.ReadBool();

                begin.set = ba.ReadInt();
                begin.phase = ba.ReadInt();
                begin.duration = ba.ReadFloat();
                begin.move = ba.ReadBool();

                anim.set = ba.ReadInt();
                anim.phase = ba.ReadInt();
                anim.duration = ba.ReadFloat();
                anim.move = ba.ReadBool();

                end.set = ba.ReadInt();
                end.phase = ba.ReadInt();
                end.duration = ba.ReadFloat();
                end.move = ba.ReadBool();
            }
            else
            {
                begin = defaultAnim;
                anim = defaultAnim;
                end = defaultAnim;
            }
        }

        /// <summary>
        /// Both set and phase must differ from -1: set 3 with phase -1 gives false.
        /// </summary>
        public bool hasPreset => hasAnimSet && (begin.set != -1 && begin.phase != -1);
        public bool hasAnim => hasAnimSet && (anim.set != -1 && anim.phase != -1);
        public bool hasEnd => hasAnimSet && (end.set != -1 && end.phase != -1);

        public Vector3 ToVec3()
        {
            return new Vector3(x, y, z);
        }

        public void Set(Vector3 v)
        {
            x = v.x;
            y = v.y;
            z = v.z;
        }

        public override string ToString()
        {
            return string.Format("({0},{1},{2})", x, y, z);
        }

        public struct Anim
        {
            public int set;
            public int phase;
            public float duration;
            public bool move;

            /// <summary>
            /// set fills the high 16 bits: set 2, phase 5 gives 0x20005 = 131077. A negative phase
            /// such as -1 fills every bit, making mask -1 whatever set is.
            /// </summary>
            public int mask => (set << 16) | phase;
        }
    }

    /// <summary>
    /// Adds pathId and dir to identify a jump path.
    /// </summary>
    public class NavCppJumPath : NavCppPath
    {
        public int pathId;
        public int dir;

        public bool IsSame(NavCppJumPath to)
        {
            // Compares identity only; the points are not checked.
            return to != null && to.pathId == pathId && to.dir == dir;
        }

        public NavCppJumPath Clone()
        {
            // PathPoint is a struct, so the loop copies each point by value. srcLayer and dstLayer
            // are not copied and stay 0 in the clone, and its waypoint cache starts empty.
            NavCppJumPath result = new NavCppJumPath { paths = new PathPoint[paths.Length], dir = dir, pathId = pathId, jumpId = jumpId, type = type };
            for (int i = 0; i < result.paths.Length; i++)
                result.paths[i] = paths[i];
            return result;
        }

        public NavCppJumPath SetHead(Vector3 v)
        {
            // Throws when paths is empty. A waypoint array already cached by GetWaypoints is not
            // refreshed by this change.
            PathPoint p = paths[0];
            p.x = v.x;
            p.y = v.y;
            // The struct is copied out, edited and written back; editing paths[0].x directly
            // through a local copy would not reach the array.
            p.z = v.z;
            paths[0] = p;
            return this;
        }
    }

    public class NavCppPath
    {
        public int jumpId;
        public int type;
        public short srcLayer, dstLayer;
        // 路点
        public PathPoint[] paths;

        /// <summary>
        /// Built on the first GetWaypoints call and reused after that, so later edits to paths do
        /// not reach it.
        /// </summary>
        private Vector3[] _waypoints;

        /// <summary>
        /// Returns the cached array itself, so a caller that writes into it changes what every
        /// later caller sees.
        /// </summary>
        public Vector3[] GetWaypoints()
        {
            if (_waypoints == null)
            {
                _waypoints = new Vector3[paths.Length];
                for (int i = 0; i < paths.Length; i++)
                    _waypoints[i] = paths[i].ToVec3();
            }

            return _waypoints;
        }

        /// <summary>
        /// Appends to the list without clearing it first.
        /// </summary>
        public void GetWaypoint(List<Vector3> to)
        {
            for (int i = 0; i < paths.Length; i++)
                to.Add(paths[i].ToVec3());
        }

        /// <summary>
        /// Returns the first point that differs from start; Unity's Vector3 == treats very close
        /// points as equal. For points [A, A, B] and start A, next is B; when every point equals
        /// start, or paths is empty, the result is false with next at zero.
        /// </summary>
        public bool GetNextPoint(Vector3 start, out Vector3 next)
        {
            for (int i = 0; i < paths.Length; i++)
            {
                Vector3 v = paths[i].ToVec3();
                if (v == start)
                    continue;
                next = v;
                return true;
            }

            next = Vector3.zero;
            return false;
        }

        public Vector3 Destiny()
        {
            // An empty path gives Vector3.zero, which cannot be told apart from a real end point
            // at the origin.
            if (paths.Length == 0)
                return Vector3.zero;
            return paths[paths.Length - 1].ToVec3();
        }

        /// <summary>
        /// MultiplyPoint applies the matrix's translation as well as its rotation and scale to
        /// every point; the cached waypoint array is left as it was.
        /// </summary>
        public void multiple(Matrix4x4 m)
        {
            for (int i = 0; i < paths.Length; i++)
            {
                PathPoint p = paths[i];
                Vector3 s = m.MultiplyPoint(p.ToVec3());
                p.Set(s);
                paths[i] = p;
            }
        }
    }

    public class NavTerrainMode
    {
        public const byte NONE = 0;

        //阻挡
        public const byte BLOCK = 1;

        public const byte SAFE = 2;

        public const byte TEAM_SAFE = 3;
    }

    /// <summary>
    /// The field order sets the layout seen by native code.
    /// </summary>
    public struct cpp_rect
    {
        internal float x;
        internal float y;
        internal float w;
        internal float h;

        public static implicit operator cpp_rect(Rect v)
        {
            return new cpp_rect { x = v.x, y = v.y, w = v.width, h = v.height };
        }

        public static implicit operator Rect(cpp_rect v)
        {
            return new Rect(v.x, v.y, v.w, v.h);
        }
    }

    /// <summary>
    /// t is set to -1 when built from a Vector3 and dropped when converting back.
    /// </summary>
    public struct cpp_vector3
    {
        public float x;
        public float y;
        public float z;
        public int t;

        public static implicit operator Vector3(cpp_vector3 v)
        {
            return new Vector3(v.x, v.y, v.z);
        }

        public static implicit operator cpp_vector3(Vector3 v)
        {
            return new cpp_vector3 { x = v.x, y = v.y, z = v.z, t = -1 };
        }
    }

    /// <summary>
    /// src and dst come from Vector3 conversions, so both carry t = -1.
    /// </summary>
    public struct cpp_pathfind_context
    {
        public cpp_vector3 src;
        public cpp_vector3 dst;
        public float radius;
        public int loopAdd;

        public static implicit operator cpp_pathfind_context(PathFindContext v)
        {
            return new cpp_pathfind_context
            {
                src = (cpp_vector3)v.source,
                dst = (cpp_vector3)v.destiny,
                radius = v.radius,
                loopAdd = v.loopAdd
            };
        }
    }

    /// <summary>
    /// The fields are private and can be set only through the conversion from NavLocationInfo.
    /// </summary>
    public struct cpp_location_info
    {
        cpp_vector3 pos;
        int triangle;
        short passable;
        short layer;

        public static implicit operator NavLocationInfo(cpp_location_info v)
        {
            return new NavLocationInfo
            {
                pos = (Vector3)v.pos,
                layer = v.layer,
                passable = v.passable != 0,
                triangle = v.triangle
            };
        }

        public static implicit operator cpp_location_info(NavLocationInfo v)
        {
            return new cpp_location_info
            {
                pos = (cpp_vector3)v.pos,
                layer = v.layer,
                passable = (short)(v.passable ? 1 : 0),
                triangle = v.triangle
            };
        }
    }
}

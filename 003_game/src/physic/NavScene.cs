/*
 * Wraps a native navigation scene handle and answers pathfinding, raycast, surface, passability,
 * jump-path and agent-simulation queries against it. Each public query checks the handle, then
 * holds a Locker for the native call so that disposal can wait for calls still running. For a
 * Dynamic scene, inputs are moved into the transform's local space with the cached world-to-local
 * matrix, and results are moved back with local-to-world. Those matrices are refreshed only by
 * Update. Private static helpers do the marshalling to native vectors and parse the byte buffers
 * that come back for paths and jump paths.
 */
using pure.physic;
using pure.utils;
using pure.utils.debug;
using game.ai.entity;
using game.ai.firefx;
using pure.refactor.serialize;
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Threading;

namespace game.physic
{
    /// <summary>
    /// Owns one native scene pointer. The pointer stays zero when construction fails, and it is set
    /// to zero by disposal, so every query first checks it and returns a fallback value.
    /// </summary>
    public sealed class NavScene : IPhysicScene, System.IDisposable
    {
        /// <summary>
        /// Scoped guard that counts one native call in progress on the scene, so do_dispose can
        /// wait until the count drops to zero before it frees the native scene.
        /// </summary>
        private struct Locker : System.IDisposable
        {
            NavScene _scene;
            public Locker(NavScene sc)
            {
                _scene = sc;
                // The counter is raised before the pointer is checked. A disposal that zeroes the
                // pointer at the same moment will therefore still see this caller in _cntlock and
                // wait for it.
                System.Threading.Interlocked.Increment(ref _scene._cntlock);
                if (sc._ptr == System.IntPtr.Zero)
                {
                    // Undoes its own increment before throwing, so a failed lock never leaves the
                    // count raised.
                    System.Threading.Interlocked.Decrement(ref _scene._cntlock);
                    throw new System.Exception("Nav Scene CPP is nil");
                }
            }

            public void Dispose()
            {
                if(_scene != null)
                    System.Threading.Interlocked.Decrement(ref _scene._cntlock);
                // Clearing the reference makes a second Dispose on this copy do nothing, so the
                // count cannot be lowered twice.
                _scene = null;
            }
        }

        public Rect rect { get; private set; }
        public Transform transform { get; }
        public NavType navType { get; }
        public short layer { get; }

        public Matrix4x4 worldToLocal
        {
            get { return _world_to_local; }
        }
        public Matrix4x4 localToWorld
        {
            get { return _local_to_world; }
        }
        public bool dynamic { get; }
        /// <summary>
        /// True when there is no native scene: construction failed, the mesh data was rejected, or
        /// the scene was disposed.
        /// </summary>
        public bool error { get { return _ptr == System.IntPtr.Zero; } }
        nint _ptr;
        bool _hmap;
        /// <summary>
        /// Staging arrays shared by every NavScene for update_agents. They start at 100 entries and
        /// are replaced by larger ones when a frame needs more. They never shrink.
        /// </summary>
        private static pure.physic.cpp_agent[] agent_stream = new pure.physic.cpp_agent[100];
        private static pure.physic.cpp_bullet[] bullet_stream = new pure.physic.cpp_bullet[100];
        Matrix4x4 _world_to_local = Matrix4x4.identity;
        Matrix4x4 _local_to_world = Matrix4x4.identity;
        /// <summary>
        /// Number of Locker scopes open right now, changed only through Interlocked.
        /// </summary>
        int _cntlock;
        /// <summary>
        /// Time of the last agent step. It starts at 0, so the first UpdateAgents call usually
        /// takes the large-jump branch and only sets the baseline.
        /// </summary>
        double _updatetime = 0;
        const int BUFFER_SIZE = 4096;
        /// <summary>
        /// Builds the scene from a Navigator_Dll. The local/world matrices are captured only for
        /// Dynamic scenes; static scenes keep identity.
        /// </summary>
        public NavScene(Navigator_Dll nav)
        {
            transform = nav.transform;
            layer = nav.layer;
            this.navType = nav.type;
            this.dynamic = this.navType == NavType.Dynamic;
            if(this.dynamic)
            {
                _world_to_local = transform.worldToLocalMatrix;
                _local_to_world = transform.localToWorldMatrix;
            }
            // init throws if the native side rejects the data, so the constructor does not finish
            // with a zero pointer on this path.
            init(nav.storeData);
            var root = nav.GetComponentInParent<game.mono.mono.PlaceRoot_Dll>();
            if (root && _ptr != System.IntPtr.Zero)
            {
                var mode = root.pmode;
                
                // Play mode and the scene name are sent only when a PlaceRoot_Dll parent exists.
                pure.physic.NavDll.nav_set_pmode(_ptr, (int)mode);
                var name = nav.gameObject.scene.name;
                pure.physic.NavDll.nav_set_name(_ptr, name);
            }
            _hmap = pure.physic.NavDll.nav_height_map(_ptr) != 0;
        }

        /// <summary>
        /// Builds the scene from a NaviMesh_Dll. Data that is null or shorter than 100 bytes is
        /// logged, and the constructor returns with _ptr zero and the transform, layer and type
        /// left at their defaults, so error reports true.
        /// </summary>
        public NavScene(NaviMesh_Dll nav)
        {
            var data = nav.storeData;
            if (data == null || data.Length < 100)
            {
                GlobalLogger.Error("buffer is nothing " );
                return;
            }
            transform = nav.transform;
            layer = nav.layer;
            this.navType = nav.type;
            this.dynamic = this.navType == NavType.Dynamic;
            if (this.dynamic)
            {
                _world_to_local = transform.worldToLocalMatrix;
                _local_to_world = transform.localToWorldMatrix;
            }
            // Unlike the Navigator_Dll constructor, this path calls NavDll.Start before creating
            // the scene.
            pure.physic.NavDll.Start();
            init(data);
            var root = nav.GetComponentInParent<game.mono.mono.PlaceRoot_Dll>();
            if (root && _ptr != System.IntPtr.Zero)
            {
                var mode = root.pmode;
                
                pure.physic.NavDll.nav_set_pmode(_ptr, (int)mode);
                var name = nav.gameObject.scene.name;
                pure.physic.NavDll.nav_set_name(_ptr, name);
            }
            _hmap = pure.physic.NavDll.nav_height_map(_ptr) != 0;
        }

        /// <summary>
        /// Pins the buffer for the native call. The native side returns the scene handle and fills
        /// in the scene's bounding rect.
        /// </summary>
        unsafe void init(byte[] buf)
        {
            Rect bounds = new Rect();
            fixed (byte* p = buf)
            {
                _ptr = pure.physic.NavDll.nav_init_scene(p, buf.Length, ref bounds);
                if (_ptr == System.IntPtr.Zero)
                {
                    throw new Exception("Nav init error");
                }
                rect = bounds;
            }
        }

        /// <summary>
        /// Interface entry point with no exclusion list. It passes a writer over a 4-byte stack
        /// buffer, which is valid only during this call.
        /// </summary>
        unsafe PathFoundResult IPhysicScene.FindPath(PathFindContext ctx, out pure.physic.NavCppPath[] path)
        {
            byte* bf = stackalloc byte[4];
            return FindPath(ctx, new UnsafeByteWriter(bf, 4), out path);
        }
        /// <summary>
        /// Finds a path between ctx.source and ctx.destiny. excludes must hold a whole number of
        /// 4-byte ints, or find_path throws. For Dynamic scenes the endpoints are converted to
        /// local space, but the returned path points are not converted back.
        /// </summary>
        public PathFoundResult FindPath(PathFindContext ctx, UnsafeByteWriter excludes, out pure.physic.NavCppPath[] path)
        {
            if (_ptr == IntPtr.Zero)
            {
                path = null;
                return PathFoundResult.Failure;
            }
            using (var lk = new Locker(this))
            {
                if (this.dynamic)
                {
                    ctx.source = _world_to_local.MultiplyPoint(ctx.source);
                    ctx.destiny = _world_to_local.MultiplyPoint(ctx.destiny);
                }
                return find_path(_ptr, ctx, excludes, out path);
            }
        }

        /// <summary>
        /// Caches whether the native scene reported a height map at construction.
        /// </summary>
        bool IPhysicScene.HeightMap()
        {
            return _hmap;
        }
        /// <summary>
        /// Must be called whenever a Dynamic scene's transform moves. Every conversion in this
        /// class uses the cached matrices, not the live transform.
        /// </summary>
        void IPhysicScene.Update()
        {
            if (this.dynamic)
            {
                _local_to_world = transform.localToWorldMatrix;
                _world_to_local = transform.worldToLocalMatrix;
            }
        }

        /// <summary>
        /// For Dynamic scenes the direction is converted with MultiplyVector, so translation does
        /// not affect it. The hit point is converted back only when the ray actually hits.
        /// </summary>
        bool IPhysicScene.Raycast(Ray ray, out Vector3 hit, out int triangle)
        {
            if (_ptr == System.IntPtr.Zero)
            {
                triangle = -1;
                hit = new Vector3();
                return false;
            }
            using (var lk = new Locker(this))
            {
                if (this.dynamic)
                {
                    var origin = _world_to_local.MultiplyPoint(ray.origin);
                    var dir = _world_to_local.MultiplyVector(ray.direction);
                    ray = new Ray(origin, dir);
                }
                var ret = raycast(_ptr, ray, out hit, out triangle);
                if(ret && this.dynamic)
                {
                    hit = _local_to_world.MultiplyPoint(hit);
                }
                return ret;
            }
        }

        /// <summary>
        /// The location info is sent without any local/world conversion. On failure the original
        /// info is kept, with passable forced to false.
        /// </summary>
        bool IPhysicScene.GetLocationInfo(ref pure.physic.NavLocationInfo info)
        {
            if (_ptr == System.IntPtr.Zero) return false;
            using (var lk = new Locker(this))
            {
                pure.physic.cpp_location_info cinfo = info;
                if (pure.physic.NavDll.nav_get_location_info(_ptr, ref cinfo) == 1)
                {
                    info = cinfo;
                    return true;
                }
                info.passable = false;
                return false;
            }
        }
        /// <summary>
        /// With no native scene this reports true and leaves pos at src. In Dynamic scenes pos is
        /// converted back to world space whether or not the native call reported a block.
        /// </summary>
        bool IPhysicScene.Rayblock(Vector3 src, Vector3 dst, float radius, out Vector3 pos,out int lyoff)
        {
            if (_ptr == System.IntPtr.Zero)
            {
                 pos = src;
                lyoff = 0;
                return true;
            }
            using (var lk = new Locker(this))
            {
                if (this.dynamic)
                {
                    src = _world_to_local.MultiplyPoint(src);
                    dst = _world_to_local.MultiplyPoint(dst);
                }
                var ret = try_blockray(this._ptr, src, dst, radius, out pos, out lyoff);
                if (this.dynamic)
                {
                    pos = _local_to_world.MultiplyPoint(pos);
                }
                return ret;
            }
        }
        /// <summary>
        /// Only the direction is converted into local space. local_pos is passed through as given,
        /// and dst comes back in the scene's local space without conversion.
        /// </summary>
        bool IPhysicScene.TryPush(Vector3 local_pos, Vector3 world_dir, float radius, float length, out Vector3 dst)
        {
            dst = Vector3.zero;
            if (_ptr == System.IntPtr.Zero)
            {
                return false;
            }
            using (var lk = new Locker(this))
            {
                if (this.dynamic)
                {
                    world_dir = _world_to_local.MultiplyVector(world_dir);
                }
                return try_pushcast(this._ptr, local_pos, world_dir, radius, length, out dst);
            }
        }
        /// <summary>
        /// Walks from src along dir for up to length. A length of zero or less returns false with
        /// dst set to the converted src.
        /// </summary>
        bool IPhysicScene.TryScreenPassable(Vector3 src, Vector3 dir, float length, out Vector3 dst)
        {
            dst = Vector3.zero;
            if (_ptr == System.IntPtr.Zero)
            {
                return false;
            }
            using (var lk = new Locker(this))
            {
                if (this.dynamic)
                {
                    src = _world_to_local.MultiplyPoint(src);
                    dir = _world_to_local.MultiplyVector(dir);
                }
                var result = try_screen_passable(this._ptr, src, dir, length, out dst);
                if(result && this.dynamic)
                {
                    dst = _local_to_world.MultiplyPoint(dst);
                }
                return result;
            }
        }
        /// <summary>
        /// Snaps pos onto the nav surface height. If the lookup fails, the returned value is the
        /// input position, which for a Dynamic scene is already in local space.
        /// </summary>
        Vector3 IPhysicScene.GetSurface(Vector3 pos)
        {
            if (_ptr == System.IntPtr.Zero) return pos;
            using (var lk = new Locker(this))
            {
                Vector3 result = pos;
                if (this.dynamic)
                {
                    result = _world_to_local.MultiplyPoint(result);
                }
                if (try_get_surface(this._ptr, ref result) && this.dynamic)
                {
                    result = _local_to_world.MultiplyPoint(result);
                }
                return result;
            }
        }
        /// <summary>
        /// Returns Vector3.up with no native scene. The normal found is rotated back with
        /// MultiplyVector. If the lookup fails, the returned value is the input position, which for
        /// a Dynamic scene is already in local space.
        /// </summary>
        public Vector3 GetNormal(Vector3 position)
        {
            if (_ptr == System.IntPtr.Zero) return Vector3.up;
            using (var lk = new Locker(this))
            {
                Vector3 result = position;
                if (this.dynamic)
                {
                    result = _world_to_local.MultiplyPoint(result);
                }
                if (try_get_normal(this._ptr, ref result) && this.dynamic)
                {
                    result = _local_to_world.MultiplyVector(result);
                }
                return result;
            }
        }

        bool IPhysicScene.GetTriangle(Vector3 pos, out int triangle)
        {
            if (_ptr == System.IntPtr.Zero)
            {
                triangle = -1;
                return false;
            }
            using (var lk = new Locker(this))
            {
                if (this.dynamic)
                {
                    pos = _world_to_local.MultiplyPoint(pos);
                }
                pure.physic.cpp_vector3 v = pos;
                // The native call returns -1 when no triangle lies under the position. On a hit it
                // writes the triangle index into v.t.
                if (pure.physic.NavDll.nav_get_triangle_under_pos( _ptr, ref v) != -1)
                {
                    triangle = v.t;
                    return true;
                }
                triangle = -1;
                return false;
            }
        }

        /// <summary>
        /// The native call returns 1 on success. dir is passed as its integer value.
        /// </summary>
        public bool SetJumpPathPolicy(int path, NavDirection dir)
        {
            if (_ptr == System.IntPtr.Zero) return false;
            using (var lk = new Locker(this))
            {
                return pure.physic.NavDll.nav_set_jump_path_policy(_ptr, path, (int)dir) == 1;
            }
        }

        public bool SetTerrainMode(int triangle, TerrainMode mode)
        {
            if (_ptr == System.IntPtr.Zero) return false;
            using (var lk = new Locker(this))
            {
                return pure.physic.NavDll.nav_set_terrain_mode(_ptr, triangle, (short)mode) == 1;
            }
        }

        /// <summary>
        /// triangles must have at least one element, because triangles[0] is taken by reference to
        /// pass the array's start. size is the count sent to the native side.
        /// </summary>
        public bool SetTerrainMode(int[] triangles, int size, TerrainMode mode)
        {
            if (_ptr == System.IntPtr.Zero) return false;
            using (var lk = new Locker(this))
            {
                return pure.physic.NavDll.nav_set_terrain_mode_list(_ptr, ref triangles[0], size, (short)mode) == 1;
            }
        }

        bool IPhysicScene.GetPassable(Vector3 pos)
        {
            if (_ptr == System.IntPtr.Zero) return false;
            using (var lk = new Locker(this))
            { 
                if(this.dynamic)
                {
                    pos = _world_to_local.MultiplyPoint(pos);
                }
                pure.physic.cpp_vector3 v = pos;
                return pure.physic.NavDll.nav_get_passable(_ptr, v) == 1;
            }
        }

        /// <summary>
        /// path carries the jump the caller already has, identified by pathId and dir. It is
        /// replaced only when the native side reports a different jump; see find_jump_path.
        /// </summary>
        bool IPhysicScene.TryFindJumpPath(Vector3 pos, ref pure.physic.NavCppJumPath path)
        {
            if (_ptr == System.IntPtr.Zero)
            {
                path = null;
                return false;
            }
            using (var lk = new Locker(this))
            {
                if (this.dynamic)
                {
                    pos = _world_to_local.MultiplyPoint(pos);
                }

                return find_jump_path(this._ptr, pos, ref path);
            }
        }

        /// <summary>
        /// Fetches a jump path by its id. It succeeds only when the native call returns 0 and the
        /// buffer holds a non-empty path.
        /// </summary>
        public bool GetJumpPathById(int pathId, NavJumpDir dir, out pure.physic.NavCppJumPath path)
        {
            if (_ptr == System.IntPtr.Zero)
            {
                path = null;
                return false;
            }
            using (var lk = new Locker(this))
            {
                return get_jump_path_by_id(this._ptr, pathId, dir, out path);
            }
        }

        /// <summary>
        /// Same search with a radius of 0.
        /// </summary>
        public bool TryGetNearestPassablePosition(ref Vector3 pos, ref int tri)
        {
            return TryGetNearestPassablePosition(ref pos, ref tri, 0f);
        }
        /// <summary>
        /// pos is always overwritten. On failure it receives src, which for a Dynamic scene is the
        /// input already converted to local space. tri is changed only on success.
        /// </summary>
        public bool TryGetNearestPassablePosition(ref Vector3 pos, ref int tri,float radius)
        {
            if (_ptr == System.IntPtr.Zero) return false;
            using (var lk = new Locker(this))
            {
                var src = pos;
                if(this.dynamic)
                {
                    src = _world_to_local.MultiplyPoint(src);
                }
                var result = get_neareast_passable_position(this._ptr, radius, ref src, ref tri);
                if (result && this.dynamic)
                {
                    src = _local_to_world.MultiplyPoint(src);
                }
                pos = src;
                return result;
            }
        }

        /// <summary>
        /// Advances the simulation to time now. A jump above 1,000,000 resets the baseline without
        /// stepping; for example, the first call at now = 5,000,000 with _updatetime 0 just sets
        /// the baseline. Otherwise a step runs only when delta exceeds 0.0001: _updatetime 10.0
        /// with now 10.05 steps by 0.05. A negative delta skips the step and keeps the old
        /// baseline.
        /// </summary>
        public void UpdateAgents(double now, IList<IModelEntity> entities, IList<IBullet> bullets, IList<CollideWall> walls)
        {
            if(_ptr == System.IntPtr.Zero) return;
            using (var lk = new Locker(this))
            {
                float delta = (float)(now - _updatetime);
                if (Mathf.Abs(delta) > 1000000) 
                {
                    _updatetime = now;
                    delta = 0;
                }
                if (delta > 0.0001)
                {
                    _updatetime = now;
                    update_agents(this, delta, entities, bullets, walls, dynamic, ref _world_to_local);
                }
            }
        }

        /// <summary>
        /// Converts a yaw angle in degrees from world to local space. It is unchanged for
        /// non-dynamic scenes.
        /// </summary>
        public float WorldToLocalOrient(float val)
        {
            if (!dynamic) return val;
            return transfer_orient(val, ref _world_to_local);
        }

        public float LocalToWorldOrient(float val)
        {
            if (!dynamic) return val;
            return transfer_orient(val, ref _local_to_world);
        }

        /// <summary>
        /// Neither position is converted to local space. The native call returns 0 on success, and
        /// only then is pos overwritten.
        /// </summary>
        public bool FindCameraPosition(ref Vector3 pos, Vector3 lookat)
        {
            if (_ptr == System.IntPtr.Zero) return false;
            using (var lk = new Locker(this))
            {
                pure.physic.cpp_vector3 cpos = pos;
                pure.physic.cpp_vector3 clookdir = lookat;
                if (pure.physic.NavDll.nav_find_camera_position(_ptr, ref cpos, clookdir) == 0)
                {
                    pos = cpos;
                    return true;
                }
                else return false;
            }
        }

        /// <summary>
        /// Zeroes _ptr first, so new Lockers throw and the checked entry points return their
        /// fallbacks. It then sleeps in 10 ms steps while any Locker is open, for at most
        /// 10,000,000 rounds, before the native scene is removed. A second call finds bk_ptr zero
        /// and removes nothing.
        /// </summary>
        void do_dispose()
        {
            nint bk_ptr = _ptr;
            _ptr = System.IntPtr.Zero;
            int cnt = 0;
            while (_cntlock > 0 && cnt++ < 10000000) {
                Thread.Sleep(10);
                GlobalLogger.Log("wait all cntlock:" + _cntlock);
            }
            if (bk_ptr != System.IntPtr.Zero)
            {
                pure.physic.NavDll.nav_remove_scene(bk_ptr);
            }
        }

		/// <summary>
		/// Same test as error. It cannot tell a failed construction from a disposed scene.
		/// </summary>
		public bool disposed { get { return _ptr == System.IntPtr.Zero; } }

        /// <summary>
        /// Runs the same teardown if Dispose was never called. Dispose suppresses this finalizer
        /// afterwards.
        /// </summary>
        ~NavScene()
        {
            do_dispose();
        }
        public void Dispose()
        {
            do_dispose();
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Packs the entities into agent_stream[0..entityCount), then the walls into
        /// agent_stream[entityCount..cnt), and the bullets into bullet_stream. The native update
        /// runs on these arrays, and then the results are copied back to the entities and bullets.
        /// Walls are only sent, never read back. With no entities and no walls the method returns
        /// at once, even when there are bullets.
        /// </summary>
        static unsafe void update_agents(NavScene scene, float delta, IList<IModelEntity> entityList, IList<IBullet> bulletList, IList<CollideWall> walls, bool translate, ref Matrix4x4 world_to_local)
        {
            var cpprvo = new pure.physic.cpp_rvo
            {
                delta = delta
            };

            int cnt = entityList.Count + walls.Count;
            int bullet_cnt = bulletList.Count;

            if (cnt == 0) return;
            // The buffers grow to the exact size needed. Entries past cnt can hold data from
            // earlier frames, but only the first cnt are sent.
            if (agent_stream.Length < cnt) agent_stream = new pure.physic.cpp_agent[cnt];
            if (bullet_stream.Length < bullet_cnt) bullet_stream = new pure.physic.cpp_bullet[bullet_cnt];
            for(int i = 0;i < entityList.Count; i++)
            {
                // translate carries the scene's dynamic flag, so entity positions are moved into
                // local space with world_to_local before they are sent.
                PhysicTransfer.to_agents(entityList[i], ref agent_stream[i], translate, ref world_to_local);
            }
            int entityCount = entityList.Count;
            for(int i = entityCount;i < cnt; i++)
            {
                PhysicTransfer.to_wall(walls[i - entityCount], ref agent_stream[i]);
            }
            for (int i = 0; i < bullet_cnt; i++)
            {
                PhysicTransfer.to_bullet(bulletList[i], ref bullet_stream[i]);
            }

            int result = 0;
            // Both arrays are pinned together for the single native call. The static fields are
            // read here, after any growth above, so the pointers match the current arrays.
            fixed(pure.physic.cpp_agent* pstream = agent_stream)
            {
                fixed (pure.physic.cpp_bullet* pbullet_stream = bullet_stream)
                {
                    result = pure.physic.NavDll.nav_update_agent(scene._ptr, cpprvo, pstream, cnt, pbullet_stream, bullet_cnt);
                }
            }
            // A result of -1 means the native update failed. Entities and bullets then keep their
            // old state.
            if (result == -1) return;
            for (int i = 0; i < entityList.Count; i++)
            {
                PhysicTransfer.back_agents(scene, ref agent_stream[i], entityList[i]);
            }
            for (int i = 0; i < bullet_cnt; i++)
            {
                PhysicTransfer.back_bullet(ref bullet_stream[i], bulletList[i]);
            }
        }

        /// <summary>
        /// Tries at most 10 times, doubling the output buffer each time the native side reports
        /// ERR_INSUFFICENT_BUFFER. The sizes go 4096, 8192 and so on, up to 2,097,152 bytes on the
        /// tenth try. If the buffer is still too small after that, or on any other error, the
        /// result is Failure.
        /// </summary>
        static unsafe PathFoundResult find_path(System.IntPtr ptr, PathFindContext ctx, UnsafeByteWriter excludes, out pure.physic.NavCppPath[] path)
        {
            path = null;

            int size = BUFFER_SIZE;
            int time = 0;
            while (time++ < 10)
            {
                int cap = size;
                byte[] buf = new byte[cap];
                fixed (byte* bptr = buf)
                {
                    // The exclusion bytes are read as 32-bit ints, so a length of 12 bytes means 3
                    // excluded ids.
                    var ptr_ex = (int*)excludes.buffer;
                    var cnt = excludes.Length;
                    if (cnt % 4 != 0) throw new ArgumentOutOfRangeException("excludes", string.Format("esize {0} must be time 4", cnt));
                    cnt /= 4;
                    // On return cap holds the byte count the native side wrote, which is then used
                    // as the read limit.
                    var result = (pure.physic.NavError)pure.physic.NavDll.nav_find_path_buffer(ptr, ctx, bptr, ref cap, ptr_ex, cnt);
                    switch (result)
                    {
                        case pure.physic.NavError.OK:
                            // Buffer layout: a path count, then one struct block per segment
                            // holding jumpId, type, srcLayer, dstLayer, a node count and that many
                            // PathPoints.
                            var stream = new UnSafeByteReaderStruct(bptr, 0, cap);
                            var pathCount = stream.ReadInt();
                            path = new NavCppPath[pathCount];
                            for (int i = 0; i < pathCount; i++)
                            {
                                var pathStream = stream.ReadStruct();
                                var cpp_path = new NavCppPath();
                                cpp_path.jumpId = pathStream.ReadInt();
                                cpp_path.type = pathStream.ReadInt();
                                cpp_path.srcLayer = pathStream.ReadShort();
                                cpp_path.dstLayer = pathStream.ReadShort();
                                var node_cnt = pathStream.ReadInt();
                                cpp_path.paths = new PathPoint[node_cnt];
                                for (int z = 0; z < node_cnt; z++)
                                {
                                    PathPoint pp = new PathPoint();
                                    pp.Read(ref pathStream);
                                    cpp_path.paths[z] = pp;
                                }
                                path[i] = cpp_path;
                            }
                            return PathFoundResult.Success;
                        case pure.physic.NavError.ERR_INSUFFICENT_BUFFER:
                            size *= 2;
                            continue;
                        default:
                            return PathFoundResult.Failure;
                    }
                }
            }

            return PathFoundResult.Failure;
        }

        /// <summary>
        /// Parses a single jump path: type, dir, two short layers, a point count, then the points.
        /// A length of zero or less gives null.
        /// </summary>
        static unsafe pure.physic.NavCppJumPath parse_jump(byte* buffer, int len)
        {
            if (len <= 0) return null;
            var stream = new UnSafeByteReaderStruct(buffer, 0, len);
            var jpath = new pure.physic.NavCppJumPath()
            {
                type = stream.ReadInt(),
                dir = stream.ReadInt(),
                srcLayer = stream.ReadShort(),
                dstLayer = stream.ReadShort(),
                paths = new PathPoint[stream.ReadInt()]
            };
            for (int i = 0; i < jpath.paths.Length; i++)
            {
                PathPoint pp = new PathPoint();
                pp.Read(ref stream);
                jpath.paths[i] = pp;
            }
            return jpath;
        }

        /// <summary>
        /// Sends the current pathId and dir, using -1 for both when path is null. The native side
        /// updates them in place. If they come back unchanged the method returns false and path is
        /// left untouched. Otherwise path is replaced, and it may become null when the native side
        /// wrote no bytes, even though the method then returns true.
        /// </summary>
        static unsafe bool find_jump_path(IntPtr ptr, Vector3 position, ref pure.physic.NavCppJumPath path)
        {
            pure.physic.cpp_vector3 pos = position;

            var pathId = path == null ? -1 : path.pathId;
            var oldDir = path == null ? -1 : path.dir;
            var jumpId = pathId;
            var dir = oldDir;
            // The buffer is a fixed 4096 bytes. Unlike find_path, there is no retry with a larger
            // buffer.
            fixed (byte* buffer = new byte[BUFFER_SIZE])
            {
                int currentBufferSize = BUFFER_SIZE;
                var ret = pure.physic.NavDll.nav_find_jump_path_buffer(ptr, pos, ref jumpId, ref dir, buffer, ref currentBufferSize);
                if (ret != 0)
                    return false;

                if (jumpId == pathId && dir == oldDir)
                {
                    return false;
                }

                path = parse_jump(buffer, currentBufferSize);
                if (path != null)
                {
                    path.pathId = jumpId;
                }
                return true;
            }
        }

        static unsafe bool get_jump_path_by_id(IntPtr ptr, int pathId, NavJumpDir dir, out pure.physic.NavCppJumPath path)
        {
            fixed (byte* buffer = new byte[BUFFER_SIZE])
            {
                int currentBufferSize = BUFFER_SIZE;
                if (pure.physic.NavDll.nav_get_jump_path_buffer(ptr, pathId, (short)dir, buffer, ref currentBufferSize) != 0)
                {
                    path = null;
                    return false;
                }

                path = parse_jump(buffer, currentBufferSize);
                if (path != null) path.pathId = pathId;
                return path != null;
            }
        }

        /// <summary>
        /// The direction is normalized before the call. On a hit the native side overwrites src
        /// with the hit point and writes the triangle into t.
        /// </summary>
        static bool raycast(IntPtr ptr, Ray ray, out Vector3 hit, out int triangle)
        {
            pure.physic.cpp_vector3 src = ray.origin;
            pure.physic.cpp_vector3 dir = ray.direction.normalized;
            if (pure.physic.NavDll.nav_raycast(ptr,ref src, dir) == 0)
            {
                hit = src;
                triangle = src.t;
                return true;
            }
            hit = new Vector3();
            triangle = -1;
            return false;
        }


        /// <summary>
        /// A non-positive length returns false without a native call. On a native result of 0, csrc
        /// holds the pushed position. dst is copied from csrc in either case.
        /// </summary>
        static bool try_pushcast(IntPtr ptr, Vector3 src, Vector3 dir, float radius, float length, out Vector3 dst)
        {
            if(length <= 0)
            {
                 dst = src;
                return false;
            }
            pure.physic.cpp_vector3 csrc = src;
            pure.physic.cpp_vector3 cdir = dir.normalized;

            var result = pure.physic.NavDll.nav_pushcast(ptr, ref csrc, cdir, radius, length);
            dst = csrc;
            return result == 0;
        }

        /// <summary>
        /// Success here means the native result is above zero, unlike the neighbouring helpers,
        /// which treat 0 as success. The native side writes the stop point and a layer offset into
        /// csrc.
        /// </summary>
        static bool try_blockray(IntPtr ptr, Vector3 src, Vector3 dst, float radius, out Vector3 pos,out int lyoffset)
        {
            pure.physic.cpp_vector3 csrc = src;
            pure.physic.cpp_vector3 cdst = dst;

            var result = pure.physic.NavDll.nav_blockray(ptr, ref csrc, cdst, radius);
            pos = csrc;
            lyoffset = csrc.t;
            return result > 0;
        }

        static bool try_screen_passable(IntPtr ptr, Vector3 src, Vector3 dir, float length, out Vector3 dst)
        {
            if(length <= 0)
            {
                dst = src;
                return false;
            }
            pure.physic.cpp_vector3 csrc = src;
            pure.physic.cpp_vector3 cdir = dir.normalized;

            var result = pure.physic.NavDll.nav_screen_passable(ptr, ref csrc, cdir, length);
            dst = csrc;
            return result == 0;
        }

        /// <summary>
        /// Only a native result of 0 copies the surface point back. Otherwise pos is left as it
        /// was.
        /// </summary>
        static bool try_get_surface(System.IntPtr ptr, ref Vector3 pos)
        {
            pure.physic.cpp_vector3 cpos = pos;
            if (pure.physic.NavDll.nav_get_height(ptr, ref cpos) == 0)
            {
                pos.x = cpos.x;
                pos.y = cpos.y;
                pos.z = cpos.z;
                return true;
            }
            return false;
        }
        static bool try_get_normal(System.IntPtr ptr, ref Vector3 pos)
        {
            pure.physic.cpp_vector3 cpos = pos;
            if (pure.physic.NavDll.nav_get_normal(ptr, ref cpos) == 0)
            {
                pos.x = cpos.x;
                pos.y = cpos.y;
                pos.z = cpos.z;
                return true;
            }
            return false;
        }

        /// <summary>
        /// On success the native side replaces cpos with the nearest passable point and puts its
        /// triangle in t. Any non-zero result leaves position and triangle unchanged.
        /// </summary>
        static bool get_neareast_passable_position(System.IntPtr ptr, float radius, ref Vector3 position, ref int triangle)
        {
            pure.physic.cpp_vector3 cpos = position;
            var result = pure.physic.NavDll.nav_get_nearest_passable_position(ptr, radius, ref cpos);
            if (result != 0)
            {
                return false;
            }
            position.x = cpos.x;
            position.y = cpos.y;
            position.z = cpos.z;
            triangle = cpos.t;
            return true;
        }

        /// <summary>
        /// Turns the yaw into a forward vector, transforms it, and reads the yaw back. With a
        /// matrix that rotates 30 degrees about Y, 90 becomes 120. Results lie in [0, 360), so 10
        /// rotated by -30 gives 340.
        /// </summary>
        static float transfer_orient(float val, ref Matrix4x4 matrix)
        {
            var dir = Quaternion.AngleAxis(val, Vector3.up) * Vector3.forward;
            dir = matrix.MultiplyVector(dir);

            var quat = Quaternion.LookRotation(dir, Vector3.up);
            return quat.eulerAngles.y;
        }
    }
}

/*
 * Wraps a native tile-grid navigation map behind the physics-scene and AOI interfaces. The
 * constructor takes the tile's stored bytes, accepts them raw or after unzipping when they start
 * with the expected marker, and gets a native handle plus the map's bounds, grid size and move
 * cost. Every query, agent update and AOI call first takes a Locker that counts calls in progress,
 * then checks the handle. A dynamic scene also converts world coordinates to local ones and back.
 * Disposal zeroes the handle, waits for the count to reach zero, and only then frees the native
 * scene.
 */
using System;
using System.Collections.Generic;
using game.ai.entity;
using game.ai.firefx;
using game.manager;
using pure;
using pure.physic;
using pure.refactor.serialize;
using pure.utils;
using pure.utils.debug;
using pure.utils.mathTools;
using UnityEngine;

namespace game.physic
{
    public class TileScene: IPhysicScene, IDisposable, IAoi
    {
        /// <summary> 自定义的接口，该地图数据在C++ 中地址表示 </summary>
        private IntPtr _ptr;
        /// <summary> 关联到的预制Tile</summary>
        private NavTile_Dll _tile;
        /// <summary> 寻路系统需要用到的世界坐标转换到本地坐标的矩阵</summary>
        private Matrix4x4 _world_to_local = Matrix4x4.identity;
        /// <summary> 本地坐标转换到世界坐标的矩阵</summary>
        private Matrix4x4 _local_to_world = Matrix4x4.identity;
        #region 属性

        /// <summary> 当前的场景的层级信息</summary>
        public Int16 layer { get; }

        /// <summary> 是否是动态类型（游戏运行时可改变位置和角度）</summary>
        public bool @dynamic { get; }

        /// <summary> 关联的游戏物体的Transform属性</summary>
        public Transform transform { get; }

        /// <summary> 寻路系统需要用到的世界坐标转换到本地坐标的矩阵</summary>
        public Matrix4x4 worldToLocal => _world_to_local;

        /// <summary> 本地坐标转换到世界坐标的矩阵</summary>
        public Matrix4x4 localToWorld => _local_to_world;

    #endregion

        /// <summary>当前场景的数据范围</summary>
        public Rect rect { get; private set; }
    
        /// <summary> 当前导航是否出错.</summary>
        public bool error => _ptr == IntPtr.Zero;

        /// <summary> 列数</summary>
        public int col { get; private set; }

        /// <summary> 行数</summary>
        public int row { get; private set; }

        /// <summary> 每块格子的边长</summary>
        public float tilesize { get; private set; }

        /// <summary>跨格子之间的移动消耗基本值</summary>
        public float dcost { get; private set; }

        /// <summary> 获取当前场景的信息</summary>
        /// <returns></returns>
        private tile_info get_info()
        {
            
            // When the handle is zero, the info is returned with all fields at their defaults, so
            // col is 0.
            tile_info info = new tile_info();
            /*
             * 如果地图句柄有数据，就用地图句柄去获取地图生成的时候记录的数据
             */
            if (_ptr != IntPtr.Zero) NavDll.tile_map_info(_ptr, ref info);
            return info;
        }

        /// <summary> 构造函数</summary>
        /// <param name="nav">关联使用的导航3D物体脚本.</param>
        public TileScene(NavTile_Dll nav)
        {
            _tile = nav;
            transform = nav.transform;

            @dynamic = false;//false时禁用动态

            if (@dynamic)
            {
                _world_to_local = transform.worldToLocalMatrix;
                _local_to_world = transform.localToWorldMatrix;
            }

            // The layer must be set before init(), because init registers the scene as the global
            // AOI only when the layer is 0.
            layer = nav.layer;
            init();
        }
    
        /// <summary>
        /// 初始化导航数据
        /// 需要把Tile中的切割到的碎片数据进行初始化拼合到一起
        /// </summary>
        private unsafe void init()
        {
            // If the data passes the marker check neither raw nor unzipped, the buffer is null and
            // init stops. _ptr then stays zero, so `error` and `disposed` are true and every query
            // returns its failure value.
            var buffer = get_buffer(_tile.storeData);
            /*
         * 瓦片碎片数据转成在内存中完整的数据
         */
            // 如果没有导航数据，就不用进行初始化操作
            if (buffer == null) return;//return error state
            // Pinning keeps the managed array at a fixed address while the native call reads it.
            fixed (byte* bmap = buffer) // the byte[] to byte*
            {
                // now bmap is a pointer to the first byte...
                Rect rect = new Rect();
                // The rect is passed by ref, and the native call fills it with the bounds of the
                // map data.
                _ptr = NavDll.tile_init_scene(bmap, buffer.Length, ref rect);
                // A failed native init also leaves _ptr zero, with the same error state as missing
                // data.
                if (_ptr == IntPtr.Zero)
                {
                    GlobalLogger.Error("Nav init error");
                    return; //return error state
                }

                this.rect = rect; // 已经构造了Scene之后，可以拿到数据的总的范围，给到相关的外部接口使用
                /*
                * 获取下Scene中的数据
                */
                tile_info info = new tile_info();
                // Grid dimensions, tile size and cost come back from the native map. Later code
                // uses them for the AOI cell math and for role-list indexing.
                NavDll.tile_map_info(_ptr, ref info);

                col = info.col; // 列
                row = info.row; // 行
                tilesize = info.size; // 块的大小
                dcost = info.dcost;

                // main layer for AOI find. IMobile Entity's Default Global AOI.
                if (layer == 0) SceneCenter.aoi = this;
            }
        }

        /// <summary>检查寻路数据是否是Gzip压缩格式.解压并返回</summary>
        /// <param name="src">data to decompress.</param>
        /// <returns>decompressed data or null.</returns>
        private static byte[] get_buffer(byte[] src)
        {
            //first 4 bytes check 0xFABCFBAF
            if (new ByteReader(src).ReadUint() == 4206676911L) return src;
            // unzip, and check again
            src = src.UnZip();
            // The unzipped bytes must start with the same 4-byte marker. Otherwise null is
            // returned and the scene is left without a native map.
            if (new ByteReader(src).ReadUint() == 4206676911L) return src;
            return null;
        }
        
        #region IPhysicScene Impl

        /*
     * Unity 中自带的寻路系统开销大
     * 相对于CPU和内存的开销 
     * 因此必须要用到多线程和写在C++ 代码中（字节码）自己实现一个寻路系统
     */
        /// <summary> 寻路 注{C#调用}.</summary>
        /// <param name="ctx">寻路的上下文</param>
        /// <param name="path">返回的路径点列表</param>
        /// <returns>寻找的结果</returns>
        public unsafe PathFoundResult FindPath(PathFindContext ctx, out NavCppPath[] path)
        {
            // Calls the exclude-list overload with a writer over a fresh pinned 4-byte array. The
            // array stays pinned until that call returns.
            fixed (byte* bmap = new byte[4])
                return FindPath(ctx, new UnsafeByteWriter(bmap, 4), out path);
        }

        /// <summary>
        /// Counts one native call in progress on the scene. The constructor increments _cntlock
        /// atomically and Dispose decrements it. Clearing _scene makes a second Dispose on the same
        /// copy do nothing. do_dispose waits on this count before freeing the native map.
        /// </summary>
        struct Locker:IDisposable
        {
            private TileScene _scene;
            public Locker(TileScene sc)
            {
                _scene = sc;
                System.Threading.Interlocked.Increment(ref _scene._cntlock);
            }
            void IDisposable.Dispose()
            {
                if (_scene!=null)
                System.Threading.Interlocked.Decrement(ref _scene._cntlock);
                _scene = null;
            }
        }
        
        /// <summary> 带跨层排除列表的寻路.</summary>
        /// <param name="ctx">Find path context.</param>
        /// <param name="excludes">The corss layer index for transform nav layer.</param>
        /// <param name="path">Output</param>
        /// <returns>Call result</returns>
        public PathFoundResult FindPath(PathFindContext ctx, UnsafeByteWriter excludes, out NavCppPath[] path)
        {
            // The call is counted before _ptr is read. do_dispose zeroes _ptr first and then waits
            // for the count, so a counted call holds off the native free.
            using (new Locker(this))
            {
                if (_ptr == IntPtr.Zero)
                {
                    path = null;
                    return PathFoundResult.Failure;
                }

                // Only the start and end points are moved into local space. The points in the
                // returned path are not converted back.
                if (@dynamic)
                {
                    ctx.source = _world_to_local.MultiplyPoint(ctx.source);
                    ctx.destiny = _world_to_local.MultiplyPoint(ctx.destiny);
                }
                return find_path(_ptr, ctx, excludes, out path);
            }
        }

        bool IPhysicScene.HeightMap()
        {
            return false;
        }


        /// <summary>
        /// Static arrays shared by every scene for marshalling agents and bullets. update_agents
        /// grows them when a frame needs more entries and never shrinks them.
        /// </summary>
        private static cpp_agent[] agent_stream = new cpp_agent[100];//100是拉伸的长度（暂时是怪物吧）与碰撞的块数量
		private static cpp_bullet[] bullet_stream = new cpp_bullet[100];		

        /// <summary>
        /// Time of the last agent step. It starts at 0, so the first UpdateAgents call measures
        /// from 0.
        /// </summary>
        private double _updatetime;

        /// <summary>
        /// Number of calls inside a Locker. It is only changed through Interlocked.
        /// </summary>
        private int _cntlock = 0;
        /// <summary>
        /// For a dynamic scene, this re-reads both matrices from the transform. It must run after
        /// the transform moves, or the conversions use old matrices.
        /// </summary>
        public void Update()
        {
            if(@dynamic)
            {
                _local_to_world = transform.localToWorldMatrix;
                _world_to_local = transform.worldToLocalMatrix;
            }
        }
        /// <summary>
        /// The ray origin is converted as a point and its direction as a vector, so translation
        /// does not affect the direction. The hit is converted back only on success. The triangle
        /// index is always in the native map's own terms.
        /// </summary>
        public bool Raycast(Ray ray, out Vector3 hit, out int triangle)
        {
            using (new Locker(this))
            {
                if (_ptr == IntPtr.Zero)
                {
                    triangle = -1;
                    hit = default;
                    return false;
                }

                if (@dynamic)
                {
                    var orig = _world_to_local.MultiplyPoint(ray.origin);
                    var dir = _world_to_local.MultiplyVector(ray.direction);
                    ray = new Ray(orig, dir);
                }

                var result = raycast(_ptr, ray, out hit, out triangle);
                if (result && @dynamic) hit = _local_to_world.MultiplyPoint(hit);
                return result;
            }
        }

        /// <summary>
        /// The info is converted to the native struct and back. On failure only `passable` is
        /// cleared, and the other fields keep what the caller passed in.
        /// </summary>
        public bool GetLocationInfo(ref NavLocationInfo info)
        {
            using (new Locker(this))
            {
                if (_ptr == IntPtr.Zero) return false;
                cpp_location_info cpp_info = info;
                if (NavDll.tile_get_location_info(_ptr, ref cpp_info) == 1)
                {
                    info = cpp_info;
                    return true;
                }

                info.passable = false;
                return false;
            }
        }

        /// <summary>
        /// Needs no lock or native call: it returns the input with y set to 0.
        /// </summary>
        public Vector3 GetSurface(Vector3 position)
        {
            // keep absolutely the same as unity plane mesh, shift the y position is wrong.
            position.y = 0;
            return position;
        }

        /// <summary>
        /// The normal is always straight up, to match the flat surface from GetSurface.
        /// </summary>
        Vector3 IPhysicScene.GetNormal(Vector3 position)
        {
            return Vector3.up;
        }

        /// <summary>
        /// A true result means the segment was blocked at `pos`. Without a native map it reports a
        /// block right at `src`, with `lyoff` 0.
        /// </summary>
        public bool Rayblock(Vector3 src, Vector3 dst, float radius, out Vector3 pos, out int lyoff)
        {
            using (new Locker(this))
            {
                if (_ptr == IntPtr.Zero)
                {
                    pos = src;
                    lyoff = 0;
                    return true;
                }

                if(@dynamic)
                {
                    src = _world_to_local.MultiplyPoint(src);
                    dst = _world_to_local.MultiplyPoint(dst);
                }
                var result = try_blockray(_ptr, src, dst, radius, out pos, out lyoff);
                // Unlike Raycast, `pos` is converted back even when nothing was hit.
                if(@dynamic)
                {
                    pos = _local_to_world.MultiplyPoint(pos);
                }
                return result;
            }
        }

        /// <summary>
        /// Only the direction is converted. `local_pos` goes to the native side as given, and `dst`
        /// comes back in the same local space without conversion.
        /// </summary>
        public bool TryPush(Vector3 local_pos, Vector3 world_dir, float radius, float length, out Vector3 dst)
        {
            dst = Vector3.zero;
            using(new Locker(this))
            {
                if (_ptr == IntPtr.Zero) return false;
                if(@dynamic)
                {
                    world_dir = _world_to_local.MultiplyVector(world_dir);
                }
                return try_pushcast(_ptr, local_pos, world_dir, radius, length, out dst);
            }
        }


        public bool TryScreenPassable(Vector3 src, Vector3 dir, float length, out Vector3 dst)
        {
            dst = Vector3.zero;
            using(new Locker(this))
            {
                if (_ptr == IntPtr.Zero) return false;
                if (@dynamic)
                {
                    src = _world_to_local.MultiplyPoint(src);
                    dir = _world_to_local.MultiplyVector(dir);
                }
                var red = try_screen_passable(_ptr, src, dir, length, out dst);
                // `dst` goes back to world space only on success. On failure it keeps the local
                // source point from try_screen_passable.
                if (red && @dynamic) dst = _local_to_world.MultiplyPoint(dst);
                return red;
            }
        }
        public bool GetTriangle(Vector3 pos, out int triangle)
        {
            using(new Locker(this))
            {
                if (_ptr == IntPtr.Zero)
                {
                    triangle = -1;
                    return false;
                }

                if (@dynamic) pos = _world_to_local.MultiplyPoint(pos);
                cpp_vector3 vector = pos;
                // The native call returns -1 when no tile lies under the point. Otherwise it
                // writes the triangle index into `vector.t`.
                if (NavDll.tile_get_tile_under_pos(_ptr, ref vector) != -1)
                {
                    triangle = vector.t;
                    return true;
                }

                triangle = -1;
                return false;
            }
        }

        /// <summary>
        /// The mode is passed to the native side as Int16. Only a native return value of 1 counts
        /// as success.
        /// </summary>
        public bool SetTerrainMode(int triangle, TerrainMode mode)
        {
            using(new Locker(this))
            {
                if (_ptr == IntPtr.Zero) return false;
                return NavDll.tile_set_terrain_mode(_ptr, triangle, (Int16) mode) == 1;
            }
        }
    
        public bool SetTerrainMode(int[] triangles, int size, TerrainMode mode)
        {
            using(new Locker(this))
            {
                if (_ptr == IntPtr.Zero) return false;
                // `ref triangles[0]` hands the native side the address of the first element.
                // `triangles` must therefore hold at least one element and at least `size`
                // entries.
                return NavDll.tile_set_terrain_mode_list(_ptr, ref triangles[0], size, (Int16) mode) == 1;
            }
        }

        public bool GetPassable(Vector3 pos)
        {
            using(new Locker(this))
            {
                if (_ptr == IntPtr.Zero) return false;
                if (@dynamic)
                {
                    pos = _world_to_local.MultiplyPoint(pos);
                }
                cpp_vector3 cp = pos;
                return NavDll.tile_get_passable(_ptr, cp) == 1;
            }
        }

        public bool TryFindJumpPath(Vector3 pos, ref NavCppJumPath path)
        {
            return false;
        }

        public bool GetJumpPathById(int pathId, NavJumpDir dir, out NavCppJumPath path)
        {
            path = new NavCppJumPath();
            return false;
        }

        public bool SetJumpPathPolicy(int path, NavDirection dir)
        {
            return false;
        }

        /// <summary>
        /// Uses a search radius of 0.
        /// </summary>
        public bool TryGetNearestPassablePosition(ref Vector3 pos, ref int tri)
        {
            return TryGetNearestPassablePosition(ref pos, ref tri, 0);
        }

        /// <summary>
        /// Works on the copy `np` and writes it to `pos` at the end. `tri` is written only when a
        /// position is found.
        /// </summary>
        public bool TryGetNearestPassablePosition(ref Vector3 pos, ref int tri, float radius)
        {
            using(new Locker(this))
            {
                if (_ptr == IntPtr.Zero) return false;
                var np = pos;
                if (@dynamic)
                {
                    np = _world_to_local.MultiplyPoint(np);
                }

                var result = get_neareast_passable_position(_ptr, radius, ref np, ref tri);
                if (result && @dynamic)
                {
                    np = _local_to_world.MultiplyPoint(np);
                }

                pos = np;
                return result;
            }
        }

        /// <summary> 新模型的寻路接口</summary>
        /// <param name="entities">需要寻路的列表</param>
        /// <param name="bullets">子弹数据列表</param>
        /// <param name="walls">AOI的碰撞墙列表</param>
        /**
         * 整个移动计算：
         * 地面有障碍物的时候 --> 投射到墙上（此处的墙是整个场景的，是否需要分一下（影响到AOI的范围））
         * 地面没有障碍物的时候 --> 看是否是飞行单位（还有就是产生AoI的墙是不是都存在坐标相加的情况
         *      是飞行单位（此处产生AoI的墙是天花板），不是就投射到地面墙
        */
        public void UpdateAgents(double now, IList<IModelEntity> entities,
			IList<IBullet> bullets, IList<CollideWall> walls)
        {
            // Steps the native agent simulation by the time since the last step. It returns early
            // without a native map, with no agents or walls, or when time did not advance.
            using (new Locker(this))
            {
                if (_ptr == IntPtr.Zero) return;
                // For example, a last time of 10.00 and now of 10.02 give a delta of 0.02, and the
                // agents are stepped by 0.02.
                float delta = (float)(now - _updatetime);//当前的时间与上次的时间做个差值

                // A jump larger than 1,000,000 either way, such as the first call after a large
                // clock value, only resets the stored time. That step is skipped.
                if (Mathf.Abs(delta) > 1000000f)
                {
                    _updatetime = now;
                    delta = 0f;
                }
                // When `now` equals or precedes the stored time, the method returns before
                // updating `_updatetime`, so the stored time never moves backwards.
                if (delta <= 0f) return;
                _updatetime = now;
                update_agents(this, delta, entities, bullets, walls, @dynamic, ref _world_to_local);
            }
        }
        
        /// <summary> 转换到场景的本地角度.</summary>
        /// <param name="val">Input</param>
        /// <returns>Output</returns>
        private static float transfer_orient(float val, ref Matrix4x4 matrix)
        {
            // Turns a yaw angle in degrees into a forward vector, sends that vector through the
            // matrix, and reads the yaw back. With the identity matrix, 90 gives (1,0,0) and
            // returns 90. The result lies in [0, 360).
            var rot = Quaternion.AngleAxis(val, Vector3.up);
            var dot = rot * Vector3.forward;
            dot = matrix.MultiplyVector(dot);
            rot = Quaternion.LookRotation(dot, Vector3.up);
            return rot.eulerAngles.y;
        }
        /// <summary> Transfer [orient] to local space.</summary>
        /// <param name="val">Input</param>
        /// <returns>Output</returns>
        public float WorldToLocalOrient(float val)
        {
            // A static scene shares world and local space, so the angle is returned unchanged.
            if (!@dynamic) return val;
            return transfer_orient(val, ref _world_to_local);
        }
        /// <summary> Transfer [orient] to world space.</summary>
        /// <param name="val">Input</param>
        /// <returns>Output</returns>
        public float LocalToWorldOrient(float val)
        {
            if (!@dynamic) return val;
            return transfer_orient(val, ref _local_to_world);
        }

        /// <summary>
        /// This scene always throws here, so callers must not request camera positions from it.
        /// </summary>
        public bool FindCameraPosition(ref Vector3 pos, Vector3 lookat)
        {
            throw new NotImplementedException("tile scene not support FindCameraPosition");
        }

        /// <summary>
        /// Releases the native map in a fixed order. The handle is zeroed first so new calls see
        /// the error state, then it waits for running calls, then frees the scene. It also clears
        /// the global AOI if this scene held it. Calling it again finds a zero handle and frees
        /// nothing.
        /// </summary>
        private void do_dispose()
        {
            var tmp = _ptr;
            _ptr = IntPtr.Zero;
            int time = 0;
            // Sleeps 10 ms per round while calls are still counted, logging each round, for at
            // most 10,000,000 rounds before freeing the map anyway.
            while (_cntlock > 0 && time++ < 10000000)
            {
                System.Threading.Thread.Sleep(10);
                GlobalLogger.Log("wait all cntlock:" + _cntlock);
            }
            if (tmp != IntPtr.Zero) NavDll.tile_remove_scene(tmp);
            if (SceneCenter.aoi == this) SceneCenter.aoi = null;
        }
        /// <summary>
        /// Also true for a scene whose init failed, because it tests the same zero handle as
        /// `error`.
        /// </summary>
        public bool disposed => _ptr == IntPtr.Zero;

        ~TileScene()
        {
            do_dispose();
        }

        
        /// <summary> 销毁当前资源.</summary>
        public void Dispose()
        {
            do_dispose();
            // The finalizer is suppressed so the native scene is not freed a second time.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region private method

        /// <summary> 以Nav世界布局为基准的 Agent 列表更新.</summary>
        /// <param name="scene">Nav world scene interface.</param>
        /// <param name="delta">Delta time.</param>
        /// <param name="entityList">Adjust entity list.</param>
        /// <param name="translate">使用指定矩阵，转置XZ平面（webgl模式）.</param>
        /// <param name="world_to_local">转置矩阵.</param>
        /// <param name="wallList">AOI碰撞列表</param>
        private static void update_agents(TileScene scene, float delta, 
			IList<IModelEntity> entityList,IList<IBullet> bulletList,
			IList<CollideWall> walls, bool translate, ref Matrix4x4 world_to_local)
        {
            // The native step receives only the time delta through this struct.
            var rvo = new cpp_rvo()
            {
                delta = delta
            };

            /* n(agent) = n(audi) + n(wall) test support */
            int agent_count = entityList.Count + walls.Count;
            int bullet_count = bulletList.Count;

            // With no entities and no walls it returns at once, even if bullets are present, so
            // those bullets are not updated.
            if(agent_count == 0)
            {
                return;
            }
            // Entries past the counts may hold data from earlier frames. The native call is
            // limited by the counts passed to it.
            if (agent_stream.Length < agent_count)
            {
                agent_stream = new cpp_agent[agent_count];
            }
            if (bullet_stream.Length < bullet_count)
            {
                bullet_stream = new cpp_bullet[bullet_count];
            }
            // The agent array holds entities first, then walls. With 3 entities and 2 walls,
            // entities fill slots 0 to 2, walls fill 3 and 4, and agent_count is 5.
            for (int i = 0; i < entityList.Count; i += 1)
        	{
				PhysicTransfer.to_agents(entityList[i], ref agent_stream[i], 
                    translate, ref world_to_local);
			}
            int start = entityList.Count;
			for (int i = start; i < agent_count; i++) {
				PhysicTransfer.to_wall(walls[(i - start)], ref agent_stream[i]);
			}

            for (int i = 0; i < bullet_count; i++)
			{
				PhysicTransfer.to_bullet(bulletList[i], ref bullet_stream[i]);
			}

			int result;
			unsafe 
			{
				// Both arrays stay pinned while the native side reads and writes them.
				fixed (cpp_agent* ca = agent_stream)
				{
					fixed (cpp_bullet* cb = bullet_stream)
					{
						result = NavDll.tile_update_agent(scene._ptr, rvo, ca, agent_count, cb, bullet_count);
					}
				}
			}
            // A native result of -1 skips the write-back, so entities and bullets keep their old
            // state.
            if(result == -1) {
                return;
            }

        	// Only entity slots and bullets are copied back. Wall slots are input only.
        	for (int i = 0; i < entityList.Count; i += 1)
        	{ 
                PhysicTransfer.back_agents(scene, ref agent_stream[i], entityList[i]);
			}
			for(int i = 0; i < bullet_count; i ++) {
				PhysicTransfer.back_bullet( ref bullet_stream[i], bulletList[i]);
			}
        }
        #region IAoi Impl

        /// <summary>
        /// Puts a moving entity into the native grid cell under its position. Entities that are not
        /// IEntity are ignored. Cell membership is stored in a tile_block attached to the entity.
        /// </summary>
        void IAoi.Insert(IMovable entity)
    	{
            using(new Locker(this))
            {
                if (_ptr == IntPtr.Zero) return;
                if (!(entity is pure.stateMachine.IEntity e)) return;
                long id = e.id;
                // An `aoiblock` of any other type is replaced by a new tile_block for this scene.
                var ab = entity.aoiblock as tile_block;
                if (ab == null)
                {
                    ab = new tile_block(this);
                    entity.aoiblock = ab;
                }
                /*
                     * 转成局部坐标，相比于物理引擎的碰撞，此处更简洁
                     */
                var row = (int)(entity.position.z / tilesize);
                // The cell is found by dividing the raw position by tilesize and truncating. With
                // tilesize 2 and position (5.5, 0, 3.9), that gives row 1 and col 2. No
                // world-to-local conversion is applied.
                var col = (int)(entity.position.x / tilesize);

                /*
                     * 所在的行列没有变化，不需要重新插入
                     */
                if(row == ab.row && col == ab.col)
                {
                    return;
                }
				/*
                     * 先从旧的格子中移除，再插入到新的格子
                     */
                ab.Remove(entity);
                // The old cell is cleared before the new insert, so the entity is never listed in
                // two cells.
                if (NavDll.tile_insert_entity(_ptr, row, col, id) == -1)
                {
                    // After a failed insert the block is marked as having no cell. A later Remove
                    // then skips the native call, and the next Insert tries again.
                    ab.col = -1;
                    ab.row = -1;
                    GlobalLogger.Error(string.Format("insert fail:[{0:X}:{1}] -> {2}: {3}, at: {4} ",
                        id, e.name, row, col, entity.position));
                    return;
                }
                ab.row = row;
                ab.col = col;
            }
    		
    	}
        /// <summary>
        /// Stores the grid cell an entity currently occupies, with -1 meaning none. This lets
        /// Insert skip unchanged cells and lets Remove target the right cell.
        /// </summary>
        class tile_block : IAoiBlock
        {
            private readonly TileScene _scene;
            public int row = -1;
            public int col = -1;
            public tile_block(TileScene sc)
            {
                _scene = sc;
				_scene = sc;
            }
            /// <summary>
            /// Takes its own Locker. This also works inside Insert's Locker, because the lock is
            /// only a counter.
            /// </summary>
            public void Remove(IMovable entity)
            {
                using (new Locker(_scene))
                {
                    if (_scene._ptr == IntPtr.Zero) return;
                    if (!(entity is pure.stateMachine.IEntity e)) return;
                    int r = row;
                    int c = col;
                    // The cell is cleared before the native remove, so calling Remove twice
                    // removes only once.
                    col = -1;
                    row = -1;
                    if (r < 0 || c < 0) return;
                    NavDll.tile_remove_entity(_scene._ptr, r, c, e.id);
                }
            }
        }
        /// <summary>
        /// Keeps one pooled array for a using block and returns it to the pool on Dispose. Setting
        /// `buffer` to null blocks a second return from this copy.
        /// </summary>
        private struct ReBuffer : IDisposable
        {
            public byte[] buffer;

            public ReBuffer(byte[] b = null)
            {
                buffer = b == null ? obtain(): b;
            }

            public void Dispose()
            {
                if (buffer != null)
                {
                    back(buffer);
                    buffer = null;
                }
            }
        }
        /// <summary>
        /// The target is cleared first, so any early return leaves it empty. The handle is checked
        /// once cheaply, then again inside the lock, because disposal may zero it in between.
        /// </summary>
        void IAoi.GetObjectInArea<T>(in Rect area, ICollection<T> to)
        {
            to.Clear();
            if (_ptr == IntPtr.Zero)
                return;
            using (var bmap = new ReBuffer(obtain()))
            using (new Locker(this))
                unsafe
                {
                    if (_ptr == IntPtr.Zero)
                        return;
                    fixed (byte* buf = bmap.buffer)
                    {
                        long* buffer = (long*) buf;

                        // On input `size` is the buffer capacity as a count of ids, 5000/8 = 625.
                        // The native call replaces it with the number of ids it wrote.
                        int size = BUFFER_SIZE/sizeof(long);
                        if (NavDll.tile_range_rolelist(_ptr, (cpp_rect) area, buffer, ref size) ==
                            -1)
                            return;
                        for (int i = 0; i < size; i++)
                        {
                            // Ids that EntityManager no longer knows, or whose entity is not a T,
                            // are skipped.
                            if (EntityManager.Find<pure.stateMachine.IEntity>(buffer[i])
                                is T e)
                                to.Add(e);
                        }
                    }
                }
        } 
        /// <summary>
        /// The by-value overload passes its own copy by ref, so any state the predicate changes is
        /// not seen by the caller.
        /// </summary>
        void IAoi.GetObjectInArea<T, TPredicator>(in Rect area, ICollection<T> to, TPredicator predict)
        {
            collect<T, TPredicator>(in area, to, ref predict);
        }
        void IAoi.GetObjectInArea<T, TPredicator>(in Rect area, ICollection<T> to, ref TPredicator predict)
        {
            collect<T, TPredicator>(in area, to, ref predict);
        }
        /// <summary>
        /// The predicate is constrained to a struct, so Check is called without boxing. An entity
        /// is added only if it is a T and passes Check.
        /// </summary>
        private unsafe void collect<T, TPredicator>(in Rect area, ICollection<T> to, ref TPredicator predict)
            where T : class, IMovable
            where TPredicator : struct, IAOIPredicator<T>
        {
            to.Clear();
            if (_ptr == IntPtr.Zero)
                return;
            using (var bmap = new ReBuffer(obtain()))
            using (new Locker(this))
            {
                if (_ptr == IntPtr.Zero)
                    return;
                fixed (byte* buf = bmap.buffer)
                {
                    long* buffer = (long*) buf;

                    int size = BUFFER_SIZE/sizeof(long);
                    if (NavDll.tile_range_rolelist(_ptr, (cpp_rect) area, buffer, ref size) ==
                        -1)
                        return;
                    for (int i = 0; i < size; i++)
                    {
                        if (EntityManager.Find<pure.stateMachine.IEntity>(buffer[i])
                            is T e && predict.Check(e))
                            to.Add(e);
                    }
                }
            }
        }
        public int GetRoleCount(int r, int c)
        {
            using(new Locker(this))
            {
                if (_ptr == IntPtr.Zero) return 0;
                tile_info info = get_info();
                // The cell index is row-major: with 10 columns, r=2 and c=3 give 2*10+3 = 23. Grid
                // size is read from the native map on every call, and r and c are not
                // range-checked here.
                int i = r * info.col + c;

                return NavDll.tile_rolecount(_ptr, i);
            }
        }

        /// <summary>
        /// Unlike the area queries, this does not clear `to`. Found entities are added to what it
        /// already holds.
        /// </summary>
        public unsafe void GetRoleList<T>(int r, int c, System.Collections.Generic.ICollection<T> to)
        {
            using var bmap = new ReBuffer(obtain());
            using(new Locker(this))
            {
                if (_ptr == IntPtr.Zero) return;
                tile_info info = get_info();
                int index = r * info.col + c;
                fixed (byte* buf = bmap.buffer)
                {
                    long* buffer = (long*) buf;
                    int size = BUFFER_SIZE/sizeof(long);
                    if (NavDll.tile_rolelist(_ptr, index, buffer,ref size) == -1)
                        return;
                    for (int i = 0; i < size; i += 1)
                    {
                        var found = EntityManager.Find<pure.stateMachine.IEntity>(buffer[i]);
                        if (found is T x)
                            to.Add(x);
                    }
                }
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Size in bytes of each pooled native result buffer. find_path passes this value itself as
        /// the capacity, while the role-list queries pass BUFFER_SIZE/sizeof(long) = 625.
        /// </summary>
        private const int BUFFER_SIZE = 5000;

        /// <summary>
        /// Pool of byte arrays shared by every scene and by all threads. Access is serialized by
        /// locking on the stack itself.
        /// </summary>
        private static Stack<byte[]> buffer_pool = new Stack<byte[]>();

        /// <summary>
        /// Reuses a pooled array when one is available, otherwise allocates a new array of
        /// BUFFER_SIZE bytes.
        /// </summary>
        private static byte[] obtain()
        {
            lock (buffer_pool)
                return buffer_pool.Count == 0 ? new byte[BUFFER_SIZE] : buffer_pool.Pop();
        }

        private static void back(byte[] item)
        {
            lock (buffer_pool)
            {
                // A double release is caught only when the same array is on top of the stack.
                if (buffer_pool.Count > 0 && buffer_pool.Peek() == item)
                {
                    GlobalLogger.Error("Internal error. Trying to destroy object that is already released to pool." + item);
                    return;
                }
                // Zeroing the array on return means the next obtain gets a clean buffer.
                System.Array.Clear(item, 0, item.Length);
                buffer_pool.Push(item);
            }
        }
    
        /// <summary> 寻路接口.</summary>
        /// <param name="ptr">地图数据的指针句柄.</param>
        /// <param name="ctx">寻路的上下文数据.</param>
        /// <param name="excludes">不能穿过的跨层寻路索引.</param>
        /// <param name="path">寻路产生的路径集合.</param>
        /// <returns>Call result.</returns>
        private static unsafe PathFoundResult find_path(IntPtr ptr, PathFindContext ctx, UnsafeByteWriter excludes, out NavCppPath[] path)
        {
            // `path` stays null when the native search reports a problem.
            path = null;

            using (var bmap = new ReBuffer(obtain()))
                // the memory of buffer contains the fixed path points data.
            {
                fixed (byte* buf = bmap.buffer)
                {
                    // On input `size` is the buffer capacity. The native call replaces it with the
                    // number of path points written.
                    int size = BUFFER_SIZE;
                    // The exclude writer's bytes are read as ints. Its Length is in bytes and must
                    // be a multiple of 4; for example, 12 bytes mean 3 excluded indices.
                    int* pexcludes = (int*) excludes.buffer;
                    int esize = excludes.Length;
                    if (esize % 4 != 0)
                        throw new ArgumentOutOfRangeException(nameof(excludes), $"esize {esize} must be time 4");
                    esize >>= 2;
                    PathFoundResult ret = (PathFoundResult) NavDll.tile_find_path_buffer(
                        ptr,
                        (cpp_pathfind_context) ctx,
                        buf,
                        ref size, pexcludes, esize);
                    // Any SomethingWrong flag in the result returns that result with no path.
                    if ((ret & PathFoundResult.SomethingWrong) != 0)
                        return ret;
                    // Results are always given as one segment with no jump (jumpId -1) and layers
                    // 0, holding all the points.
                    path = new NavCppPath[1];
                    var path0 = new NavCppPath();
                    path[0] = path0;

                    path0.jumpId = -1;
                    path0.type = 0;
                    path0.srcLayer = 0;
                    path0.dstLayer = 0;
                    path0.paths = new PathPoint[size];

                    // The buffer is read back as an array of `size` cpp_vector3 points, which the
                    // native call wrote in place.
                    cpp_vector3* vectors = (cpp_vector3*) buf;
                    for (int i = 0; i < size; i++)
                    {
                        var p = vectors[i];
                        PathPoint pp = new PathPoint() {x = p.x, y = p.y, z = p.z};
                        path0.paths[i] = pp;
                    }

                    return ret;
                }
            }
        }
    
        /// <summary> 射线拣选.</summary>
        /// <param name="ptr">地图数据的指针句柄.</param>
        /// <param name="ray">拣选用的射线.</param>
        /// <param name="hit">获取拣选后的LookAt位置.</param>
        /// <param name="triangle">选取到的索引.</param>
        /// <returns>Raycast result.</returns>
        private static bool raycast(IntPtr ptr, Ray ray, out Vector3 hit, out int triangle)
        {
            // `context` is both input and output: it goes in as the ray origin, and the native
            // call overwrites it with the hit point and triangle. The direction is normalized
            // first.
            cpp_vector3 context = ray.origin;
            cpp_vector3 dir = ray.direction.normalized;
            if (NavDll.tile_raycast(ptr, ref context, dir) != -1)
            {
                hit = context;
                triangle = context.t;
                return true;
            }
            hit = default;
            triangle = -1;
            return false;
        }
    
        /// <summary> 获取最近的可通行位置.</summary>
        /// <param name="ptr">地图数据的指针句柄.</param>
        /// <param name="position"></param>
        /// <param name="triangle"></param>
        /// <returns></returns>
        private static bool get_neareast_passable_position(IntPtr ptr, float radius, ref Vector3 position, ref int triangle)
        {
            cpp_vector3 go = position;
            // Only a native return value of 1 counts as success. On failure `position` and
            // `triangle` are left unchanged.
            if (NavDll.tile_get_nearest_passable_position(ptr, radius, ref go) == 1)
            {
                position.x = go.x;
                position.y = go.y;
                position.z = go.z;
                triangle = go.t;
                return true;
            }
            return false;
        }
    
        /// <summary> 投射碰撞.</summary>
        /// <param name="ptr">地图数据的指针句柄.</param>
        /// <param name="src">当前点.</param>
        /// <param name="dir">投射的方向.</param>
        /// <param name="radius"></param>
        /// <param name="length">投射的最大长度.</param>
        /// <param name="dst">碰撞的位置.</param>
        /// <returns>Call result.</returns>
        private static bool try_pushcast(IntPtr ptr, Vector3 src, Vector3 dir, float radius, float length, out Vector3 dst)
        {
            // A length of 0 or less skips the native call and reports failure with `dst` equal to
            // `src`.
            if (length <= 0f)
            {
                dst = src;
                return false;
            }
            // The direction passes through IntDegree(8) and then normalization before the native
            // cast.
            dir = dir.IntDegree(8);
            cpp_vector3 source = src;
            cpp_vector3 dd = dir.normalized;
            int r = NavDll.tile_pushcast(ptr, ref source, dd, radius, length);
            dst = source;
            return r != -1;
        }
    
        /// <summary> Screen passable test along a direction.</summary>
        /// <param name="ptr">Point to cpp map instance.</param>
        /// <param name="src">Pushcast source position.</param>
        /// <param name="dir">Pushcast direction.</param>
        /// <param name="length">Length test for.</param>
        /// <param name="dst">Output the next position, or source position if return false.</param>
        /// <returns>Call result.</returns>
        private static bool try_screen_passable(IntPtr ptr, Vector3 src, Vector3 dir, float length, out Vector3 dst)
        {
            if (length <= 0f)
            {
                dst = src;
                return false;
            }
            cpp_vector3 source = src;
            cpp_vector3 dd = dir.normalized;
            int r = NavDll.tile_screen_passable(ptr, ref source, dd, length);
            dst = source;
            return r != -1;
        }
    
        /// <summary> Block raycast between two points.</summary>
        /// <param name="ptr">Point to cpp map instance.</param>
        /// <param name="src">source point.</param>
        /// <param name="dst">destiny point.</param>
        /// <param name="radius">block raycast radius.</param>
        /// <param name="pos">first intersection point, or destiny set to the pos if return false.</param>
        /// <param name="lyoffset">destiny triangle.</param>
        /// <returns>Call result.</returns>
        private static bool try_blockray(IntPtr ptr, Vector3 src, Vector3 dst, float radius, out Vector3 pos, out int lyoffset)
        {
            // `source` goes in as the start point and comes back as the point the native call
            // reports, with the triangle in `t`. `pos` and `lyoffset` are set from it in every
            // case.
            cpp_vector3 source = src;
            cpp_vector3 destiny = dst;
            int r = NavDll.tile_blockray(ptr, ref source, destiny, radius);
            pos = source;
            lyoffset = source.t;
            // Only a positive native result counts as a block, so both 0 and negative values
            // return false.
            return r > 0;
        }
    }
}

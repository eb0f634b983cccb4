/*
 * Scatters many copies of sample meshes across an event area and bends them away from nearby
 * moving entities, drawing them either as one merged CPU mesh or as GPU-instanced batches.
 * OnEnable picks a plant_cpu_vo or plant_gpu_vo, and each Tick is forwarded to it. The vo tests
 * camera visibility and starts a plant_builder coroutine when the group is visible and has no
 * mesh. It also hands collider vectors to a native force update on a worker thread. Entities join
 * and leave _collideList through the area's invoke listener, and Helper flattens them under a lock
 * shared with that worker.
 */
namespace game.mono.plant
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using game.ai.entity;
    using game.manager;
    using game.mono.area;
    using game.mono.mono;
    using game.physic;
    using pure.database;
    using pure.physic;
    using pure.ticker;
    using pure.utils.debug;
    using pure.utils.material;
    using pure.utils.memory;
    using pure.utils.mathTools;
    using pure.utils.task;
    using Random = System.Random;
    using UnityEngine;
    using UnityEngine.Rendering;

    /// <summary>
    /// Both components are fetched in OnEnable when the serialized references are empty, and the
    /// group also runs in edit mode, which is why assets are freed with DestroyImmediate.
    /// </summary>
    [RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
    [ExecuteInEditMode]
    public abstract class PlantGroup_Dll: TickableMono {
        /// <summary>
        /// Candidate plant meshes. The CPU builder picks among them by weight, while the GPU
        /// builder places only the first.
        /// </summary>
        [SerializeField] private Sample[] _samples = new Sample[0];


        /// <summary>
        /// Requested plant count. In CPU mode the builder may lower it so the merged mesh fits
        /// 16-bit indices.
        /// </summary>
        [SerializeField, Range(10, 50000)] private int _count = 10;
        /// <summary>
        /// Passed unchanged to the native force update by both vos.
        /// </summary>
        [SerializeField, Range(1, 50)] private float _forceMultiple = 3;
        /// <summary>
        /// Multiplies every collider radius in Helper.set_collider. For example, an entity radius
        /// of 0.5 becomes 1.0 with the default 2.
        /// </summary>
        [SerializeField, Range(1, 50)] private float _rangeMultiple = 2;

        /// <summary>
        /// Passed unchanged to the native force update as its last argument.
        /// </summary>
        [Range(0, 1)] [SerializeField] private float _lerp = 0.2f;
        [SerializeField] private MeshFilter _filter;
        [SerializeField] private MeshRenderer _renderer;
        [SerializeField] private Material _material;
        /// <summary>
        /// Supplies the bounds used for camera tests and the random plant positions. Tick does
        /// nothing while it is missing.
        /// </summary>
        [SerializeField] private EventArea_Dll _area;
        /// <summary>
        /// Seeds a fresh System.Random in every builder, so each rebuild of the same group repeats
        /// the same sequence of draws.
        /// </summary>
        [SerializeField] private int _randomSeed = 0;
        /// <summary>
        /// Raises enter and exit events for entities. It is only listened to when collidable is set
        /// at OnEnable.
        /// </summary>
        [SerializeField] private EventAreaInvoke_Dll _invoke;
        [SerializeField] private Color _color = Color.white;
        [SerializeField] [Range(0, 10)] private float _emission = 1.0f;

        public bool collidable = false;

        public bool gpuInstancing = false;

        private readonly List<IMovable> _collideList = new List<IMovable>();

        /// <summary>
        /// Amount by which the area bounds are grown for the camera test, so plants just outside
        /// the view still count as visible.
        /// </summary>
        public float expend = 3f;

        /// <summary>
        /// Seconds a CPU mesh may stay out of view before it is destroyed. The GPU path never
        /// destroys its mesh.
        /// </summary>
        public float delayDestroy = 10f;

        /// <summary>
        /// Computed once in OnEnable, so moving or resizing the area is only seen after the
        /// component is enabled again.
        /// </summary>
        private Rect _bounds;

        /// <summary>
        /// The active drawing strategy. It is replaced on every OnEnable and disposed in OnDisable.
        /// </summary>
        private IPlaneVO _vo;

        private bool _using_gpu;

        /// <summary>
        /// The vos copy the multipliers, lerp, colour and emission when they are constructed.
        /// Changes through these accessors therefore reach a running group only after OnEnable
        /// creates a new vo, while samples and count are read again on each build.
        /// </summary>
        internal MeshFilter filter {
            get => _filter;
            set => _filter = value;
        }

        internal MeshRenderer meshRenderer {
            get => _renderer;
            set => _renderer = value;
        }

        internal Material material {
            get => _material;
            set => _material = value;
        }

        internal EventArea_Dll area {
            get => _area;
            set => _area = value;
        }

        internal Sample[] samples {
            get => _samples;
            set => _samples = value;
        }

        internal int count {
            get => _count;
            set => _count = value;
        }

        internal float forceMultiple {
            get => _forceMultiple;
            set => _forceMultiple = value;
        }

        internal float rangeMultiple {
            get => _rangeMultiple;
            set => _rangeMultiple = value;
        }

        internal float emission {
            get => _emission;
            set => _emission = value;
        }

        internal EventAreaInvoke_Dll invoke {
            get => _invoke;
            set => _invoke = value;
        }

        internal float lerp {
            get => _lerp;
            set => _lerp = value;
        }

        internal Color color {
            get => _color;
            set => _color = value;
        }

        /// <summary>
        /// The renderer starts disabled, and the CPU vo turns it on once the camera test passes.
        /// </summary>
        protected override void OnEnable() {
            if (!_filter) {
                _filter = GetComponent<MeshFilter>();
            }

            if (!_renderer) {
                _renderer = GetComponent<MeshRenderer>();
            }

            if (_renderer) {
                _renderer.enabled = false;
            }

            // Each enable adds on_entity_in_out again, while only OnDestroy removes it.
            if (collidable && _invoke) {
                _invoke.AddListener(on_entity_in_out);
            }

            _bounds = _area ? RectMath2F.Extend(_area.bounds, expend, expend) : Rect.zero;

            // GPU mode needs both the flag and hardware support, otherwise the CPU path is used.
            _using_gpu = gpuInstancing && check_gpuinstancing_capability();
            // Disposing any earlier vo first keeps a re-enable from leaving a second material or
            // mesh alive.
            release_vo();

            if (_using_gpu) {
                _vo = new plant_gpu_vo(this);
            } else {
                _vo = new plant_cpu_vo(this);
            }

            AddToManager();
        }

        private void release_vo() {
            if (_vo != null) {
                _vo.Dispose();
                _vo = null;
            }
        }

        private static bool check_gpuinstancing_capability() {
            if (!SystemInfo.supportsInstancing) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Entity enter and exit events from the area invoke are routed to Insert and Remove.
        /// </summary>
        private void on_entity_in_out(IMovable obj, bool enter) {
            if (enter) {
                Insert(obj);
            } else {
                Remove(obj);
            }
        }

        /// <summary>
        /// Duplicates are ignored, so an entity entering twice is still only one collider.
        /// </summary>
        public void Insert(IMovable en) {
            if (!_collideList.Contains(en)) {
                _collideList.Add(en);
            }
        }

        /// <summary>
        /// Removing an entity that is not in the list does nothing.
        /// </summary>
        public void Remove(IMovable en) {
            _collideList.Remove(en);
        }

        /// <summary>
        /// The vo receives SystemTime.GetTime() rather than now, so delayDestroy is measured on
        /// that clock.
        /// </summary>
        public override void Tick(double now) {
            if (!_area) {
                return;
            }

            if (_vo != null) {
                _vo.Tick(SystemTime.GetTime());
            }
        }

        /// <summary>
        /// The vo's mesh and material are freed here, but entities keep arriving in _collideList
        /// until OnDestroy.
        /// </summary>
        protected override void OnDisable() {
            base.OnDisable();

            release_vo();
        }

        protected override void OnDestroy() {
            base.OnDestroy();

            // The listener stays while disabled, so an entity leaving meanwhile is still removed.
            if (collidable && _invoke) {
                _invoke.RemoveListener(on_entity_in_out);
            }
        }

        /// <summary>
        /// Produces plant data either as merged vertex streams for the CPU vo or as per-instance
        /// arrays for the GPU vo. Callers poll isDone before calling the setup overload that
        /// matches the mode, then dispose the builder to return the pooled lists.
        /// </summary>
        private class plant_builder: IDisposable {
            private readonly EventArea_Dll _area;
            private readonly Sample[] _samples;

            private readonly Random _random;
            private List<Vector3> _vertics;
            private List<Vector4> _uv0;
            private List<Vector4> _uv1;
            private List<Vector4> _uv2;
            private List<Vector4> _uv3;
            private List<int> _indices;
            private bool _disposed;
            private int _count;
            private PlantInstance[] _instances;
            private Matrix4x4[] _matrics;
            private Vector4[] _winds;
            private Vector4[] _forces;
            private Vector4[] _scales;
            private Vector4[] _timeOffsets;

            internal bool isDone { get; private set; }

            /// <summary>
            /// Samples, count and seed are captured here, so a build already running is not
            /// affected by later edits to the group.
            /// </summary>
            internal plant_builder(PlantGroup_Dll g) {
                _area = g._area;
                _samples = g._samples;
                _count = g._count;
                _random = new Random(g._randomSeed);
            }

            /// <summary>
            /// isDone is reset before any work, because the asynchronous path sets it from the
            /// worker and the caller spins on it.
            /// </summary>
            internal void Start(bool asyncCall, bool instancing) {
                isDone = false;


                // Each sample is refreshed from its prefab on every build. In instancing mode only
                // the vertex count and shared mesh are read.
                for (int i = 0; i < _samples.Length; i++) {
                    _samples[i].collect_meshinfo(instancing);
                }

                // A first sample with no vertices, for example a missing prefab, sets the count to
                // zero, so the builder yields an empty instance array.
                var vertexCount = _samples.Length > 0 ? _samples[0].vertexCount : 0;
                if (vertexCount == 0) {
                    _count = 0;
                }

                var maxVertexCount = vertexCount;
                for (int i = 1; i < _samples.Length; i++) {
                    maxVertexCount = Mathf.Max(maxVertexCount, _samples[i].vertexCount);
                }

                // Meshes built here keep Unity's default 16-bit index format, so the merged vertex
                // count must stay below 65536. The cap uses the largest sample vertex count: with
                // 200 vertices and a count of 1000, 200000 exceeds the limit and the count drops
                // to 327. Instancing draws the shared mesh instead, so it has no such cap.
                if (maxVertexCount * _count > 65500 && !instancing) {
                    _count = (int) (65500f / maxVertexCount);
                    Debug.LogWarning("cpu mode max count : " + _count);
                }

                // Instances are sized after the cap, so their length always equals the number of
                // plants actually built.
                _instances = new PlantInstance[_count];

                // The synchronous path always builds merged CPU data, which matches Build in the
                // CPU vo, its only synchronous caller here.
                if (asyncCall) {
                    if (instancing) {
                        ThreadSystem.Run(_area, build_gpu_instancing);
                    } else {
                        ThreadSystem.Run(_area, build_none_gpu_instancing);
                    }
                } else {
                    build_none_gpu_instancing();
                }
            }

            /// <summary>
            /// This is a weighted pick. With weights 0.5, 0.3 and 0.2 and a draw of 0.6, the first
            /// sample fails (0.6 &lt; 0.5 is false) and the second passes (0.6 &lt; 0.8), giving
            /// index 1. A single sample uses no random number. When no sample matches, for example
            /// when every weight is zero, index is 0 and sample is the first sample.
            /// </summary>
            private void get_plane(out int index, out Sample sample) {
                if (_samples.Length == 1) {
                    index = 0;
                    sample = _samples[0];
                    return;
                }

                float total = 0;
                for (int i = 0; i < _samples.Length; i++) {
                    total += _samples[i].weight;
                }

                float offset = 0;
                float r = (float) _random.NextDouble();

                for (int i = 0; i < _samples.Length; i++) {
                    var s = _samples[i];
                    var a = r * total;
                    ;

                    if (r * total < s.weight + offset) {
                        index = i;
                        sample = s;
                        return;
                    }

                    offset += s.weight;
                }

                index = 0;
                sample = _samples[0];
            }

            /// <summary>
            /// Lists come from ListPool and stay owned by the builder until do_dispose returns
            /// them, after setup has copied them into the mesh.
            /// </summary>
            private void build_none_gpu_instancing() {
                _vertics = ListPool<Vector3>.Get();
                _uv0 = ListPool<Vector4>.Get();
                _uv1 = ListPool<Vector4>.Get();
                _uv2 = ListPool<Vector4>.Get();
                _uv3 = ListPool<Vector4>.Get();
                _indices = ListPool<int>.Get();

                // Running offset of vertices already appended, used to shift each plant's indices
                // into the merged buffer.
                int startIndex = 0;
                for (int i = 0; i < _count; i++) {
                    create_plant_ngi(i, ref startIndex);
                }

                isDone = true;
            }

            /// <summary>
            /// Draws one plant's sample, position, scale, wind offset, yaw, time offset and time
            /// scale from the shared Random in a fixed order. It then appends the plant's
            /// transformed vertices and shifted indices and records its PlantInstance at the given
            /// slot.
            /// </summary>
            private void create_plant_ngi(int index, ref int startIndex) {
                get_plane(out int si, out var sample);

                var numVertex = sample.vertices.Length;
                var vertices = sample.vertices;
                var uvs = sample.uvs;
                var cs = sample.colors;

                var position = _area.GetRandomPosition(_random);
                // Scale, offset, yaw and timing are each a separate uniform draw that interpolates
                // between the sample's min and max, and orient is read as degrees around Y.
                var scale = Vector3.Lerp(sample.minScale, sample.maxScale, (float) _random.NextDouble());
                var offset = Vector3.Lerp(sample.minOffset, sample.maxOffset, (float) _random.NextDouble());
                var orient = Mathf.Lerp(sample.orient.x, sample.orient.y, (float) _random.NextDouble());
                var rot = Quaternion.Euler(0, orient, 0);

                var matric = Matrix4x4.TRS(position, rot, scale);

                var time_offset = Mathf.Lerp(sample.timeOffset.x, sample.timeOffset.y, (float) _random.NextDouble());
                var time_scale = Mathf.Lerp(sample.timeScale.x, sample.timeScale.y, (float) _random.NextDouble());

                // Vertices are baked into world space so that all plants share one mesh. In uv0
                // the mesh uv is followed by time offset and time scale in z and w. uv1 holds the
                // wind offset, with the vertex colour's red in w. uv2.w holds the scaled distance
                // from the plant's pivot, and its xyz start at zero for forces. uv3 holds the
                // plant's world origin. A vertex without uv reads as zero, and one without colour
                // reads red as 1.
                for (int i = 0; i < numVertex; i++) {
                    var v = vertices[i];
                    var p = matric.MultiplyPoint(v);
                    
                    _vertics.Add(p);

                    Vector4 uv0 = i < uvs.Length ? (Vector4) uvs[i] : Vector4.zero;
                    uv0.z = time_offset;
                    uv0.w = time_scale;
                    _uv0.Add(uv0);

                    var wind = (Vector4) offset;
                    wind.w = i < cs.Length ? cs[i].r : 1f;
                    _uv1.Add(wind);

                    var uv2 = Vector4.zero;
                    // The distance from the pivot uses the scaled but unrotated vertex, so a
                    // vertex at local (0, 1, 0) with scale (1, 2, 1) stores 2.
                    var fup = Vector3.Scale(v, scale);
                    uv2.w = fup.magnitude;
                    _uv2.Add(uv2);

                    _uv3.Add(matric.MultiplyPoint(Vector3.zero));
                }

                // Indices are added after the vertices, shifted by startIndex. If the first plant
                // had 4 vertices, the second plant's index 0 becomes 4.
                var indices = sample.indices;

                for (int i = 0; i < indices.Length; i++) {
                    _indices.Add(startIndex + indices[i]);
                }

                // start and numVertices locate this plant's run of vertices inside the merged uv2
                // force array that the native update writes.
                var ins = new PlantInstance() {
                    position = position,
                    start = startIndex,
                    numVertices = numVertex,
                    force = Vector3.zero
                };

                _instances[index] = ins;

                startIndex += numVertex;
            }

            /// <summary>
            /// The mesh is marked DontSave so it is not written into the scene. Normals are
            /// recalculated from the world-space positions, and the vo then reads uv2 back as its
            /// initial force buffer.
            /// </summary>
            internal void setup(plant_cpu_vo vo) {
                var mesh = new Mesh() {
                    name = "__PLANT_GROUP_CPU_MESH__",
                    hideFlags = HideFlags.DontSave
                };

                mesh.SetVertices(_vertics);
                mesh.SetUVs(0, _uv0);
                mesh.SetUVs(1, _uv1);
                mesh.SetUVs(2, _uv2);
                mesh.SetUVs(3, _uv3);
                mesh.SetIndices(_indices.ToArray(), MeshTopology.Triangles, 0);
                mesh.RecalculateNormals();

                vo.setup(mesh).setup(_instances);
            }

            /// <summary>
            /// Each instance gets one entry in five parallel arrays that draw_graphics sends as a
            /// per-instance matrix and shader vectors.
            /// </summary>
            private void build_gpu_instancing() {
                _matrics = new Matrix4x4[_count];
                _winds = new Vector4[_count];
                _forces = new Vector4[_count];
                _scales = new Vector4[_count];
                _timeOffsets = new Vector4[_count];

                var vertexCount = _samples.Length > 0 ? _samples[0].vertexCount : 0;

                for (int i = 0; i < _count; i++) {
                    create_plant_gi(i, vertexCount);
                }

                isDone = true;
            }

            /// <summary>
            /// Only the first sample is placed, and the matrix keeps unit scale because the scale
            /// travels separately in _scales for the shader.
            /// </summary>
            private void create_plant_gi(int index, int vertexCount) {
                var sample = _samples[0];
                var position = _area.GetRandomPosition(_random);
                var scale = Vector3.Lerp(sample.minScale, sample.maxScale, (float) _random.NextDouble());
                var offset = Vector3.Lerp(sample.minOffset, sample.maxOffset, (float) _random.NextDouble());
                var orient = Mathf.Lerp(sample.orient.x, sample.orient.y, (float) _random.NextDouble());
                var rot = Quaternion.Euler(0, orient, 0);

                var matrix = Matrix4x4.TRS(position, rot, Vector3.one);

                var time_offset = Mathf.Lerp(sample.timeOffset.x, sample.timeOffset.y, (float) _random.NextDouble());
                var time_scale = Mathf.Lerp(sample.timeScale.x, sample.timeScale.y, (float) _random.NextDouble());

                _matrics[index] = matrix;
                _winds[index] = offset;
                _scales[index] = scale;
                _forces[index] = Vector3.zero;
                // The Vector2 widens to a Vector4 with zero z and w, so x holds the time offset
                // and y the time scale.
                _timeOffsets[index] = new Vector2(time_offset, time_scale);

                var ins = new PlantInstance() {
                    position = position,
                    force = Vector3.zero,
                    numVertices = vertexCount
                };

                _instances[index] = ins;
            }

            /// <summary>
            /// The shared mesh of the first sample is drawn for every instance, and it is null when
            /// there are no samples.
            /// </summary>
            internal void setup(plant_gpu_vo vo) {
                vo.setup(_matrics, _winds, _forces, _scales, _timeOffsets).setup(_instances)
                    .setup(_samples.Length > 0 ? _samples[0].sharedMesh : null);
            }

            /// <summary>
            /// The _disposed flag makes a second call do nothing, whether it comes from Dispose or
            /// the finalizer.
            /// </summary>
            private void do_dispose() {
                if (_disposed) {
                    return;
                }

                _disposed = true;
                if (_vertics != null) {
                    ListPool<Vector3>.Release(_vertics);
                }

                if (_uv0 != null) {
                    ListPool<Vector4>.Release(_uv0);
                }

                if (_uv1 != null) {
                    ListPool<Vector4>.Release(_uv1);
                }

                if (_uv2 != null) {
                    ListPool<Vector4>.Release(_uv2);
                }

                if (_uv3 != null) {
                    ListPool<Vector4>.Release(_uv3);
                }

                if (_indices != null) {
                    ListPool<int>.Release(_indices);
                }

                _vertics = null;
                _uv0 = null;
                _uv1 = null;
                _uv2 = null;
                _uv3 = null;
                _indices = null;
            }

            ~plant_builder() {
                do_dispose();
            }

            /// <summary>
            /// The pooled lists are returned here, and suppressing finalization stops the finalizer
            /// from running do_dispose again.
            /// </summary>
            public void Dispose() {
                do_dispose();
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Shows the plants through the group's MeshRenderer using one merged mesh. The mesh is
        /// built when the group becomes visible and destroyed after delayDestroy seconds out of
        /// view. Collider forces are computed natively into a per-vertex copy of uv2 and then
        /// written back to the mesh on the main thread.
        /// </summary>
        private class plant_cpu_vo: IPlaneVO {
            private PlantGroup_Dll _group;

            private readonly string _name;

            private Mesh _mesh;

            private MeshFilter _filter;
            private PlantInstance[] _instances;
            private Renderer _renderer;
            private Material _material;

            /// <summary>
            /// Idle lets the main thread start a calculation, Caculate means a worker owns the
            /// buffers, and CopyToMesh means new forces wait to be uploaded.
            /// </summary>
            private UpdateStatus _status;
            /// <summary>
            /// A per-vertex mirror of uv2 that the native call updates in place. Its layout matches
            /// the start and numVertices of each PlantInstance.
            /// </summary>
            private Vector4[] _cpp_force;
            private int _num_collider;

            private bool _meshBuilt;
            private readonly float _force_mul;
            private readonly float _range_mul;
            private readonly float _lerp;
            private double _lastTimeInCamera;
            private bool _visible;

            private Coroutine _buildProcess;
            /// <summary>
            /// Starts true so nothing runs until a collider arrives. After the last entity leaves,
            /// updates continue until the native result reports that all forces are zero.
            /// </summary>
            private bool _all_zero = true;

            /// <summary>
            /// Filled on the main thread and copied on the worker, both under a lock on this list,
            /// so the worker never reads it while it is being rebuilt.
            /// </summary>
            private readonly List<Vector4> _share_collider = new List<Vector4>(10);
            private Vector4[] _safe_colliders = new Vector4[10];

            internal plant_cpu_vo(PlantGroup_Dll g) {
                _group = g;
                _name = g.name;
                _filter = g._filter;
                _renderer = g._renderer;

                // A per-group material copy lets colour and emission differ between groups without
                // changing the shared asset.
                if (_renderer) {
                    _material = new Material(g._material) {
                        name = "__PLANT_GROUP_RUNTIME__"
                    };

                    _renderer.sharedMaterial = _material;
                }

                _material.SetColor(ShaderProperty.Color, g._color);
                _material.SetFloat(ShaderProperty.Emission, g._emission);
                _force_mul = g._forceMultiple;
                _range_mul = g._rangeMultiple;
                _lerp = g._lerp;
            }

            /// <summary>
            /// Any earlier mesh is destroyed before the new one is adopted. _cpp_force is rebuilt
            /// from the new mesh's uv2, so forces start from the builder's zeros.
            /// </summary>
            internal plant_cpu_vo setup(Mesh mesh) {
                destory_asset();
                _mesh = mesh;

                using (var a = default(RecycleListVO<Vector4>)) {
                    var uv2 = a.list;
                    _mesh.GetUVs(2, uv2);

                    _cpp_force = uv2.ToArray();

                    if (_filter) {
                        _filter.sharedMesh = mesh;
                    }

                    return this;
                }
            }

            internal void setup(PlantInstance[] instances) {
                _instances = instances;
            }

            /// <summary>
            /// The visible timestamp is refreshed on every visible tick and set once more when
            /// visibility is lost, so the destroy delay counts from the last tick the group was in
            /// view.
            /// </summary>
            private void set_visible(bool val, double now) {
                if (val) {
                    _lastTimeInCamera = now;
                }

                if (_visible == val) {
                    return;
                }

                _visible = val;
                if (val) {
                    // A build starts only when none is running and no mesh exists. Becoming
                    // visible again before destruction reuses the current mesh.
                    if (_buildProcess == null && !_mesh) {
                        _buildProcess = _group.StartCoroutine(build_process());
                    }
                } else {
                    _lastTimeInCamera = now;
                }

                if (_renderer) {
                    _renderer.enabled = val;
                }
            }

            /// <summary>
            /// The mesh is kept while visible, while a build is running, and until delayDestroy has
            /// passed. With delayDestroy at 10 and the group leaving view at time 100, the mesh
            /// goes at the first tick at or after 110.
            /// </summary>
            private void try_destroy_mesh_outside(double now) {
                if (_visible) {
                    return;
                }

                if (!_mesh) {
                    return;
                }

                if (_buildProcess != null) {
                    return;
                }

                if (now - _lastTimeInCamera < _group.delayDestroy) {
                    return;
                }

                if (_filter) {
                    _filter.sharedMesh = null;
                }

                destory_asset();
            }

            /// <summary>
            /// Visibility runs first so that a mesh just brought back into view is not destroyed in
            /// the same tick.
            /// </summary>
            public void Tick(double now) {
                set_visible(Helper.detect_camera(_group._bounds), now);

                try_destroy_mesh_outside(now);
                update_collider();
            }

            /// <summary>
            /// Runs the collider state machine one step per tick. The main thread gathers colliders
            /// and starts the worker, the worker writes forces and the next status, and a later
            /// tick uploads them.
            /// </summary>
            private void update_collider() {
                if (!(_meshBuilt || _mesh)) {
                    return;
                }

                if (_instances == null || _instances.Length == 0 || _cpp_force == null || _cpp_force.Length == 0) {
                    return;
                }

                if (_group._collideList.Count == 0 && _all_zero) {
                    return;
                }

                switch (_status) {
                    case UpdateStatus.Idle:
                        Helper.set_collider(_group._collideList, _share_collider, _range_mul);
                        _status = UpdateStatus.Caculate;

                        // From here until the worker sets the status, _instances, _cpp_force and
                        // _safe_colliders are only touched by that worker.
                        ThreadSystem.Run(static_update_colldier);
                        break;
                    case UpdateStatus.CopyToMesh:
                        copy_to_mesh();
                        break;
                    case UpdateStatus.Caculate:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            /// <summary>
            /// Runs on a worker thread. Passing references to the first array elements gives the
            /// native code the start of each buffer together with its length.
            /// </summary>
            private void static_update_colldier() {
                if (_safe_colliders == null) {
                    return;
                }

                lock (_share_collider) {
                    _safe_colliders = Helper.copy_collection(_share_collider, _safe_colliders, out _num_collider);
                }

                var result = NavDll.plant_updateforce(ref _instances[0], _instances.Length,
                    ref _safe_colliders[0], _num_collider, ref _cpp_force[0], _force_mul, _lerp);


                // A result of -1 is logged and treated as zero, so neither flag is set and the
                // status returns to Idle.
                if (result == -1) {
                    GlobalLogger.Error($"{_name} update error: cpp_plant_group lost");
                    result = 0;
                }

                // Bit 0 reports that every force is zero and bit 1 that forces changed. Only a
                // change schedules the upload to uv2.
                _all_zero = ((result & 0b001) != 0);

                var changed = ((result & 0b010) != 0);

                _status = changed ? UpdateStatus.CopyToMesh : UpdateStatus.Idle;
            }


            /// <summary>
            /// Resetting the status first means a mesh destroyed since the calculation started just
            /// returns the machine to Idle.
            /// </summary>
            private void copy_to_mesh() {
                _status = UpdateStatus.Idle;
                if (!_mesh) {
                    return;
                }

                using (var a = default(RecycleListVO<Vector4>)) {
                    var uv2 = a.list;
                    uv2.AddRange(_cpp_force);
                    _mesh.SetUVs(2, uv2);
                }
            }

            /// <summary>
            /// The builder runs asynchronously and this coroutine yields each frame until it
            /// finishes. setup then runs on the main thread, where Mesh calls are made.
            /// </summary>
            private IEnumerator build_process() {
                using (var builder = new plant_builder(_group)) {
                    builder.Start(true, false);

                    while (!builder.isDone) {
                        yield return null;
                    }

                    builder.setup(this);

                    _meshBuilt = true;
                    _buildProcess = null;
                }
            }

            /// <summary>
            /// Builds on the calling thread in one step and applies colour and emission to the
            /// material again.
            /// </summary>
            internal plant_cpu_vo Build() {
                using (var builder = new plant_builder(_group)) {
                    builder.Start(false, false);
                    builder.setup(this);
                    _meshBuilt = true;

                    _material.SetColor(ShaderProperty.Color, _group._color);
                    _material.SetFloat(ShaderProperty.Emission, _group._emission);
                }

                return this;
            }

            /// <summary>
            /// The filter is cleared before the mesh is destroyed so it does not keep a reference
            /// to a destroyed mesh.
            /// </summary>
            private void destory_asset() {
                if (_filter) {
                    _filter.sharedMesh = null;
                }

                if (_mesh) {
                    UnityEngine.Object.DestroyImmediate(_mesh);
                }

                _mesh = null;
            }

            /// <summary>
            /// The running build coroutine is stopped first so it cannot call setup on this vo
            /// after its references are cleared.
            /// </summary>
            public void Dispose() {
                if (_buildProcess != null && _group) {
                    _group.StopCoroutine(_buildProcess);
                }

                if (_renderer) {
                    _renderer.sharedMaterial = null;
                }

                if (_material) {
                    UnityEngine.Object.DestroyImmediate(_material);
                }

                _buildProcess = null;
                destory_asset();
                _mesh = null;
                _group = null;
                _filter = null;
                _renderer = null;
                _visible = false;
                _material = null;
            }
        }

        /// <summary>
        /// Draws the plants with Graphics.DrawMeshInstanced each visible tick instead of using the
        /// MeshRenderer. The native force update writes straight into the per-instance _forces
        /// array that draw_graphics reads.
        /// </summary>
        private class plant_gpu_vo: IPlaneVO {
            private Matrix4x4[] _matrics;
            private Vector4[] _winds;
            private Vector4[] _forces;
            private Vector4[] _scales;
            private Vector4[] _timeOffsets;
            private PlantGroup_Dll _group;
            private EventArea_Dll _area;
            private bool _visible;
            private Mesh _mesh;
            private UpdateStatus _status;
            private Vector4[] _safe_colliders = new Vector4[10];
            private readonly List<Vector4> _share_collider = new List<Vector4>(10);
            private int _num_collider;
            private PlantInstance[] _instances;
            private readonly float _range_mul;
            private readonly float _force_mul;
            private readonly float _lerp;
            private Material _material;
            private MaterialPropertyBlock _properties;
            /// <summary>
            /// Upper limit on instances per DrawMeshInstanced call. Larger groups are split by
            /// draw_batch.
            /// </summary>
            private const int MAX_GPU_ARRAY = 511;


            private Coroutine _buildProcess;
            private bool _all_zero = true;


            internal plant_gpu_vo(PlantGroup_Dll g) {
                _group = g;
                _area = g.area;
                _range_mul = g._rangeMultiple;
                _force_mul = g._forceMultiple;
                _lerp = g._lerp;

                // The copy switches to the instancing shader found by name, so the source
                // material's own shader is replaced.
                _material = new Material(g._material) {
                    name = "__PLANT_GROUP_RUNTIME_GPU__",
                    enableInstancing = true,
                    shader = Shader.Find("Pure/VertLit/PlantGroupInstancing")
                };

                _material.SetColor(ShaderProperty.Color, g._color);
                _material.SetFloat(ShaderProperty.Emission, g._emission);

                // The MeshRenderer is disabled and the filter cleared because drawing goes through
                // Graphics calls instead.
                if (g._renderer) {
                    g._renderer.sharedMaterial = _material;
                    g._renderer.enabled = false;
                }

                if (g._filter) {
                    g._filter.sharedMesh = null;
                }

                _properties = new MaterialPropertyBlock();
            }

            internal plant_gpu_vo setup(Matrix4x4[] matrics, Vector4[] winds, Vector4[] forces, Vector4[] scales,
                Vector4[] timeOffsets) {
                _matrics = matrics;
                _winds = winds;
                _forces = forces;
                _scales = scales;
                _timeOffsets = timeOffsets;
                return this;
            }

            internal plant_gpu_vo setup(PlantInstance[] list) {
                _instances = list;
                return this;
            }

            internal void setup(Mesh mesh) {
                _mesh = mesh;
            }

            /// <summary>
            /// Unlike the CPU vo, this keeps no timestamp and never destroys the mesh, so a build
            /// starts at most once per vo.
            /// </summary>
            private void set_visible(bool val) {
                if (_visible == val) {
                    return;
                }

                _visible = val;

                if (val) {
                    if (_buildProcess == null && !_mesh) {
                        _buildProcess = _group.StartCoroutine(build_process());
                    }
                }
            }

            public void Tick(double now) {
                if (!_area) {
                    return;
                }

                set_visible(Helper.detect_camera(_group._bounds));

                update_collider();
                draw_graphics();
            }

            /// <summary>
            /// Only the Idle state starts work here. The worker writes forces in place and sets
            /// Idle itself, so CopyToMesh is never used on this path.
            /// </summary>
            private void update_collider() {
                if (!(_mesh)) {
                    return;
                }

                if (_group._collideList.Count == 0 && _all_zero) {
                    return;
                }

                switch (_status) {
                    case UpdateStatus.Idle:
                        Helper.set_collider(_group._collideList, _share_collider, _range_mul);
                        _status = UpdateStatus.Caculate;

                        ThreadSystem.Run(cpp_update_collider);
                        break;
                    case UpdateStatus.CopyToMesh:
                    case UpdateStatus.Caculate:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            /// <summary>
            /// Runs on a worker thread. The fixed statements pin the three arrays so the native
            /// code receives stable pointers for the duration of the call.
            /// </summary>
            private unsafe void cpp_update_collider() {
                if (_safe_colliders == null) {
                    return;
                }

                if (_instances == null || _instances.Length == 0) {
                    return;
                }

                if (_forces == null || _forces.Length == 0) {
                    return;
                }

                lock (_share_collider) {
                    _safe_colliders = Helper.copy_collection(_share_collider, _safe_colliders, out _num_collider);
                }

                int result;
                fixed (PlantInstance* v = _instances)
                fixed (Vector4* c = _safe_colliders)
                fixed (Vector4* f = _forces) {
                    result = NavDll.plant_updateforce_gpuinstancing(v, _instances.Length, c,
                        _num_collider, f, _force_mul, _lerp);
                }

                // Only the all-zero bit is used here, since changed forces are already in the
                // array that is drawn.
                _all_zero = ((result & 0b001) != 0);
                _status = UpdateStatus.Idle;
            }

            private static readonly int TimeOffset = Shader.PropertyToID("_TimeOffset");
            private static readonly int Wind = Shader.PropertyToID("_Wind");
            private static readonly int Scale = Shader.PropertyToID("_Scale");
            private static readonly int Force = Shader.PropertyToID("_Force");
            /// <summary>
            /// These static buffers are shared by every GPU group and hold one batch at a time.
            /// Entries past the current batch may be stale, but only left instances are drawn.
            /// </summary>
            private static readonly Vector4[] propBuffer = new Vector4[MAX_GPU_ARRAY];
            private static readonly Matrix4x4[] matrixBuffer = new Matrix4x4[MAX_GPU_ARRAY];

            private void draw_graphics() {
                if (!_visible) {
                    return;
                }

                if (!(_material)) {
                    return;
                }

                if (_matrics == null || _matrics.Length == 0) {
                    return;
                }

                if (!_mesh) {
                    return;
                }

                // With 1200 instances the batches are 511, 511 and 178, and ptr ends at 1200.
                var total = _matrics.Length;

                if (total <= MAX_GPU_ARRAY) {
                    draw_single_batch(total);
                    return;
                }

                var ptr = 0;
                while (ptr < total) {
                    draw_batch(ref ptr, total);
                }
            }

            /// <summary>
            /// The full arrays are passed directly because they fit in one call, with shadows
            /// switched off.
            /// </summary>
            private void draw_single_batch(int count) {
                _properties.SetVectorArray(Scale, _scales);
                _properties.SetVectorArray(Wind, _winds);
                _properties.SetVectorArray(Force, _forces);
                _properties.SetVectorArray(TimeOffset, _timeOffsets);

                Graphics.DrawMeshInstanced(_mesh, 0, _material, _matrics, count, _properties, ShadowCastingMode.Off);
            }

            /// <summary>
            /// Slices each per-instance array at ptr into the shared buffers. The finally block
            /// advances ptr even if drawing throws, so the loop in draw_graphics always ends.
            /// </summary>
            private void draw_batch(ref int ptr, int total) {
                var left = total - ptr;
                left = Mathf.Min(left, MAX_GPU_ARRAY);

                try {
                    Array.Copy(_scales, ptr, propBuffer, 0, left);
                    _properties.SetVectorArray(Scale, propBuffer);

                    Array.Copy(_winds, ptr, propBuffer, 0, left);
                    _properties.SetVectorArray(Wind, propBuffer);

                    Array.Copy(_forces, ptr, propBuffer, 0, left);
                    _properties.SetVectorArray(Force, propBuffer);


                    Array.Copy(_timeOffsets, ptr, propBuffer, 0, left);
                    _properties.SetVectorArray(TimeOffset, propBuffer);

                    Array.Copy(_matrics, ptr, matrixBuffer, 0, left);
                    Graphics.DrawMeshInstanced(_mesh, 0, _material, matrixBuffer, left, _properties,
                        ShadowCastingMode.Off);
                } finally {
                    ptr += left;
                }
            }


            /// <summary>
            /// The builder runs asynchronously in instancing mode, and setup hands over its arrays
            /// and the first sample's shared mesh.
            /// </summary>
            private IEnumerator build_process() {
                using (var builder = new plant_builder(_group)) {
                    builder.Start(true, true);

                    while (!builder.isDone) {
                        yield return null;
                    }

                    builder.setup(this);
                    _buildProcess = null;
                }
            }

            public void Dispose() {
                _group = null;
                _area = null;
                _mesh = null;

                if (_material) {
                    UnityEngine.Object.DestroyImmediate(_material);
                }

                _material = null;
            }
        }

        private static class Helper {
            /// <summary>
            /// Each entity becomes a vector with its position in xyz and its scaled radius in w.
            /// Entities that are IModelEntity also add one vector per physic cylinder. The list is
            /// cleared and refilled under its own lock, which the worker also takes when copying
            /// it.
            /// </summary>
            internal static void set_collider(IList<IMovable> list, IList<Vector4> shareColliders, float mul) {
                lock (shareColliders) {
                    shareColliders.Clear();

                    for (int i = 0; i < list.Count; i++) {
                        var en = list[i];
                        var pos = en.position;
                        shareColliders.Add(new Vector4(pos.x, pos.y, pos.z, en.radius * mul));

                        if (en is IModelEntity npc) {
                            var physic = npc.physic?.cylinders;
                            if (physic != null) {
                                for (int j = 0; j < physic.Count; j++) {
                                    var c = physic[j];
                                    pos = c.position;
                                    shareColliders.Add(new Vector4(pos.x, pos.y, pos.z, c.radius * mul));
                                }
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// The destination array is only replaced when it is too small and is otherwise reused.
            /// Only the first count entries are valid, and any later entries keep old values.
            /// </summary>
            internal static T[] copy_collection<T>(ICollection<T> src, T[]dst, out int count)
            {
                count = src.Count;
                if (dst.Length < count) {
                    dst = new T[count];
                }
                src.CopyTo(dst, 0);

                return dst;
            }

            /// <summary>
            /// The rect is taken as the XZ plane at height 0. Its four corners are projected to
            /// viewport space, and the group counts as visible when their bounding rect overlaps
            /// the 0..1 viewport.
            /// </summary>
            internal static bool detect_camera(Rect bounds) {
                var cam = SceneCenter.mainCamera ? SceneCenter.mainCamera : Camera.main;
                if (!cam) {
                    return false;
                }

                var verts = VectorMath.verts;
                verts[0] = cam.WorldToViewportPoint(new Vector3(bounds.x, 0, bounds.y));
                verts[1] = cam.WorldToViewportPoint(new Vector3(bounds.x, 0, bounds.yMax));
                verts[2] = cam.WorldToViewportPoint(new Vector3(bounds.xMax, 0, bounds.yMax));
                verts[3] = cam.WorldToViewportPoint(new Vector3(bounds.xMax, 0, bounds.y));

                return RectMath2F.CaculateBoundary(verts).Overlaps(new Rect(0f, 0f, 1f, 1f));
            }
        }

        [Serializable] 
        public class Sample {
            public GameObject prefab;
            /// <summary>
            /// Relative chance in the weighted pick. It is only used when there is more than one
            /// sample.
            /// </summary>
            public float weight = 0.5f;
            public Vector3 minOffset = new Vector3(-0.7f, 0f, -0.7f);
            public Vector3 maxOffset = new Vector3(-0.7f, 0f, -0.7f);
            public Vector3 minScale = Vector3.one;
            public Vector3 maxScale = Vector3.one;
            public Vector2 orient = new Vector2(0, 360f);
            public Vector2 timeOffset = new Vector2(0, 1);
            public Vector2 timeScale = new Vector2(10, 10);

            internal int[] indices ;
            internal Vector3[] vertices ;
            internal Vector2[] uvs ;
            internal Color[] colors ;
            internal Mesh sharedMesh;
            internal int vertexCount;

            /// <summary>
            /// Arrays are reset to empty buffers first, so a missing prefab, filter or mesh leaves
            /// no vertices or indices to merge. Instancing reads only the vertex count and shared
            /// mesh and skips copying vertex data.
            /// </summary>
            internal void collect_meshinfo(bool instancing) {
                indices = ZeroBuffer<int>.Buffer;
                vertices = ZeroBuffer<Vector3>.Buffer;
                uvs = ZeroBuffer<Vector2>.Buffer;
                colors = ZeroBuffer<Color>.Buffer;

                if (!prefab) {
                    Debug.LogError("prefab lost");
                    return;
                }

                var filter = prefab.GetComponentInChildren<MeshFilter>();
                if (!filter) {
                    Debug.LogError($"{prefab} has no meshfilter");
                    return;
                }

                sharedMesh = filter.sharedMesh;
                if (!sharedMesh) {
                    Debug.LogError($"{prefab} has no mesh");
                    return;
                }

                vertexCount = sharedMesh.vertexCount;

                if (!instancing) {
                    indices = sharedMesh.triangles;
                    vertices = sharedMesh.vertices;
                    uvs = sharedMesh.uv;
                    colors = sharedMesh.colors;
                }
            }
        }

        /// <summary>
        /// Implemented by plant_cpu_vo and plant_gpu_vo. The group calls Tick each frame and
        /// Dispose when the vo is replaced or the group is disabled.
        /// </summary>
        private interface IPlaneVO {
            void Dispose();
            void Tick(double now);
        }

        /// <summary>
        /// Steps of the collider update shared by the main thread and the worker thread.
        /// </summary>
        enum UpdateStatus {
            Idle,
            Caculate,
            CopyToMesh
        }
    }
}

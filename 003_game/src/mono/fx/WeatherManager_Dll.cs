/*
 * Drives scene weather and a looping day clock from Tick. Each Weather level holds colours, a
 * thunder chance, a sound volume and, through each Element's alphas, one alpha per element.
 * Changing currentIndex, by assignment or by the RandomWeather mode's weighted random picks,
 * snapshots the target level and blends _current from _prev to _next over duration. The blended
 * snapshot sets element visibility and material alpha, the volume of one AudioSource per distinct
 * clip, and thunder flashes. The clock, a fraction of loopDuration or a debug hour, samples
 * gradients that tint lights, a global shader colour and the ambient light. init_manager, run from
 * OnEnable, must come first, since it builds the snapshots, sources and material caches.
 */
using System;
using System.Collections.Generic;
using game.manager;
using game.mono.mono;
using pure.scene.asset;
using pure.ticker;
using pure.utils.material;
using pure.utils.memory;
using pure.utils.mathTools;
using UnityEngine;

namespace game.mono.fx {
    public abstract class WeatherManager_Dll : TickableMono {
        #region POSTCLEANCLASS

        /// <summary>
        /// One selectable weather level; weight is its share in pick_weather and thunderSeed the
        /// per-tick chance of a thunder flash.
        /// </summary>
        [Serializable]
        public class Weather {
            public AudioClip sound;
            public float volumn;
            public Color light  = Color.white;
            public Color layer  = Color.white;
            public Color ambient= Color.white;
            public float[] alphas = new float[0];
            public float weight = 1;

            public float thunderSeed;
        }

        /// <summary>
        /// A scene object whose visibility and material alpha follow the weather; alphas is indexed
        /// by level, and thunder elements are only flashed by UpdateThunder.
        /// </summary>
        [Serializable]
        public class Element {
            public GameObject target;
            public bool thunder;
            public float thunderDuration;

            [NonSerialized]
            internal Material[] materials;

            [NonSerialized]
            internal Color[] colors;

            public float[] alphas = new float[0];

            double _thundertime;
            bool _thundering;

            internal void Collect() {
                // The pooled lists are disposed by the using blocks even on the early return,
                // which leaves materials and colors unset.
                using (var mats = default(RecycleListVO<Material>))
                using (var renderers = default(RecycleListVO<Renderer>)) {
                    if (!target)
                        return;
                    var renderlist = renderers.list;
                    var matslist = mats.list;
                    target.GetComponentsInChildren<Renderer>(renderlist);
                    foreach (var re in renderlist) {
                        foreach (var material in re.GetMaterials()) {
                            if (material) {
                                matslist.Add(material);
                            }
                        }
                    }

                    materials = matslist.ToArray();
                    colors = new Color[materials.Length];

                    // Base colours come from TintColor, else Color; a material with neither keeps
                    // a default all-zero colour.
                    for (var i = 0; i < colors.Length; i++) {
                        if (materials[i].HasProperty(ShaderProperty.TintColor)) {
                            colors[i] = materials[i].GetColor(ShaderProperty.TintColor);
                        } else if (materials[i].HasProperty(ShaderProperty.Color)) {
                            colors[i] = materials[i].GetColor(ShaderProperty.Color);
                        }
                    }
                }
            }

            /// <summary>
            /// Multiplies the captured base alpha rather than the current one, so repeated calls do
            /// not compound: base 0.8 with a = 0.5 gives 0.4.
            /// </summary>
            internal void SetAlpha(float a) {
                for (int i = 0; i < colors.Length; i++) {
                    var col = colors[i];
                    col.a = a * col.a;
                    this.materials[i].SetColor(col);
                }
            }

            internal void UpdateThunder(double now, bool use) {
                if (!thunder)
                    return;
                if (!target)
                    return;

                // A flash lasts thunderDuration: started at 10.0 with duration 0.2, the target
                // hides on the first call after 10.2, and rolls made during a flash are ignored.
                if (_thundering) {
                    if (now - _thundertime > this.thunderDuration) {
                        GameObjectUtils.SetActive(target, false);
                        _thundering = false;
                    }
                } else if (use) {
                    _thundering = true;
                    _thundertime = now;
                    GameObjectUtils.SetActive(target, true);
                }
            }
        }

        /// <summary>
        /// Blendable state of one weather level; alphas has one entry per element and volumns one
        /// per generated AudioSource, so all snapshots share lengths.
        /// </summary>
        class Snap {
            internal Color        layer;      //唯一颜色
            internal Color        light;      //唯一颜色
            internal Color        ambient;    //叠加颜色
            internal float        thunderSeed;
            internal float[]      alphas;
            internal float[]      volumns;

            internal Snap Clone() {
                var ret = new Snap();
                this.CopyTo(ret);
                return ret;
            }

            internal void CopyTo(Snap to) {
                to.layer       = this.layer;
                to.light       = this.light;
                to.ambient     = this.ambient;
                to.thunderSeed = this.thunderSeed;
                // copy_array reuses the destination's arrays when lengths match, so copying into
                // _prev allocates nothing in steady use.
                to.alphas      = copy_array(this.alphas, to.alphas);
                to.volumns     = copy_array(this.volumns, to.volumns);
            }

            internal void Lerp(Snap start, Snap end, float t) {
                this.layer       = Color.Lerp(start.layer, end.layer, t);
                this.light       = Color.Lerp(start.light, end.light, t);
                this.ambient     = Color.Lerp(start.ambient, end.ambient, t);
                this.thunderSeed = Mathf.Lerp(start.thunderSeed, end.thunderSeed, t);
                // Writes into this snapshot's own arrays, so start and end must be at least as
                // long.
                for (var i = 0; i < alphas.Length; i++) {
                    alphas[i] = Mathf.Lerp(start.alphas[i], end.alphas[i], t);
                }
                for (var i = 0; i < volumns.Length; i++) {
                    volumns[i] = Mathf.Lerp(start.volumns[i], end.volumns[i], t);
                }
            }
        }

        public abstract class Curve {
            public Gradient     gradient;
        }

        [Serializable]
        public class LightCurve: Curve {
            public UpdateMode   mode;
            public Light        light;
            internal Color      source;
        }
        [Serializable]
        public class ColorCurve: Curve {
            
        }
        #endregion

        #region POSTCLEANENUM
        [Flags]
        public enum UpdateMode {
            RandomWeather = 0x01,
            UpdateSun     = 0x02
        }
        #endregion

        #region POSTCLEANFIELD

        [SerializeField]
        int        _currentIndex;
        public int        currentIndex {
            get { return this._currentIndex; }
            set {
                // Clamps into the level range, e.g. with 3 levels 7 becomes 2 and -1 becomes 0.
                value = Mathf.Max(0, Mathf.Min(value, this.levels.Length - 1));
                if (_currentIndex != value) {
                    this._currentIndex = value;
                    this._snap_time = SystemTime.GetTime();
                    // The blend restarts from the current mixed state, not from the old level, so
                    // a change in mid-blend does not jump; this needs init_manager to have created
                    // _current.
                    this._current.CopyTo(_prev);
                    this._next = snap_to(_currentIndex);
                }
            }
        }

        public Weather[]     levels          = new Weather[0];
        /// <summary>
        /// Seconds of unscaled time in one full day cycle; startClock is the hour at which the
        /// cycle begins.
        /// </summary>
        public int           loopDuration    = 3600;
        [Range(0, 24)] 
        public int           startClock      = 12;

        [SerializeField]
        public LightCurve[]  lights          = new LightCurve[0];
        
        public Element[]     elements        = new Element[0];
        
        /// <summary>
        /// 环境色阵✳
        /// </summary>
        public ColorCurve    sunLayerCurve;
        
        public ColorCurve    sunAmbientCurve;
        public AudioSource   audioSource;
        public UpdateMode    updateMode;
        public Transform[]   cameraFollow;

        /// <summary>
        /// Length of a weather blend, in the same time units as Tick's now.
        /// </summary>
        [Range(0.1f, 5f)]
        public float          duration     = 1.0f;
        
        /// <summary>
        /// Minimum and maximum time between random weather picks; OnEnable raises both to at least
        /// 1.
        /// </summary>
        public Vector2        interval     = new Vector2(60, 120);

        AudioSource[]             _audioSource;
        Snap                      _prev, _current, _next;
        double                    _snap_time;
        double                    _next_random_time;
        bool                      _inited;
        float _loopStart;
        float _startTime;

        public bool useDebugClock;

        [Range(0, 24f)]
        public float debugClock;

        #endregion

        #region METHOD
        void init_manager() {
            if (_inited)
                return;

            _inited = true;

            // E.g. startClock 12 with loopDuration 3600 gives 1800, so clock starts at 0.5.
            _loopStart = (startClock / 24.0f) * loopDuration;
            _startTime = Time.unscaledTime;

            // Stores each light's authored colour; update_lights multiplies from it every tick, so
            // tints do not build up.
            for (var i = 0; i < lights.Length; i++) {
                lights[i].source = lights[i].light.color;
            }

            foreach (var e in elements) {
                e.Collect();
            }

            // Every target starts hidden; update_elements shows ordinary elements whose alpha is
            // high enough, and thunder ones appear only during flashes.
            for (int i = 0; i < elements.Length; i++) {
                var e = elements[i];
                if (e.target) {
                    GameObjectUtils.SetActive(e.target, false);
                }
            }

            if (!audioSource) {
                _audioSource = new AudioSource[0];
            } else {
                // One source per distinct clip: levels with clips A, B, A and none give two
                // sources, and levels sharing a clip share a source.
                using (var clips = default(RecycleListVO<AudioClip>)) {
                    var collection = clips.list;
                    for (var i = 0; i < levels.Length; i++) {
                        var sound = levels[i].sound;
                        if (!sound)
                            continue;

                        if (!collection.Contains(sound)) {
                            collection.Add(sound);
                        }
                    }

                    _audioSource = new AudioSource[collection.Count];
                    for (var i = 0; i < collection.Count; i++) {
                        var source = this.gameObject.AddComponent<AudioSource>();
                        this.audioSource.CopyTo(source);
                        source.playOnAwake = false;
                        source.clip = collection[i];
                        _audioSource[i] = source;
                    }
                }
            }

            // The serialized _currentIndex is not clamped here, so it must be a valid level or
            // snap_to throws.
            _prev    = snap_to(_currentIndex);
            _current = _prev.Clone();
            update_elements(_current);
        }

        protected override void OnEnable() {
            this.interval = Vector2.Max(this.interval, Vector2.one);
            init_manager();
            AddToManager();
            // A zero deadline makes the first RandomWeather tick pick a weather at once.
            _next_random_time = 0;
        }

        public override void Tick(double now) {
            // With no mode set nothing updates, not even camera followers, lights or the
            // clock-driven colours.
            if (updateMode == 0)
                return;

            if ((updateMode &  UpdateMode.RandomWeather ) != default) {
                if (now > _next_random_time) {
                    currentIndex      = pick_weather();
                    // The next pick lands uniformly between interval.x and interval.y, e.g. 60–120
                    // after the current time.
                    _next_random_time = now + Mathf.Lerp(interval.x, interval.y, UnityEngine.Random.value);
                }

                // Blending runs only inside RandomWeather mode, so assigning currentIndex with
                // that flag off does not blend.
                if (_next != null) {
                    // E.g. duration 1 and half a unit since the change gives t = 0.5, halfway
                    // between _prev and _next.
                    var t = (float)(now - _snap_time) / this.duration;
                    if (t > 1f)
                        t = 1f;

                    _current.Lerp(_prev, _next, t);

                    update_elements(_current);

                    if (t >= 1f) {
                        // Clearing _next stops further blending; _current stays at the end values.
                        _next = null;
                    }
                }

                update_thunder(now);
            }

            // Followers are moved to the camera controller's surface point every tick.
            if (cameraFollow.Length > 0 && SceneCenter.camCtrl != null) {
                var sp = SceneCenter.camCtrl.surface;
                for (var i = 0; i < cameraFollow.Length; i++) {
                    cameraFollow[i].position = sp;
                }
            }

            var c = clock;

            update_lights(c);
            update_layers_and_ambient(c);
        }

        public float clock {
            get {
                if (useDebugClock)
                    return this.debugClock / 24.0f;
                // A fraction in [0, 1): with loopDuration 3600, _loopStart 1800 and 2700 s
                // elapsed, (2700 + 1800) % 3600 = 900 gives 0.25; a debug clock of 18 gives 0.75.
                return (((Time.unscaledTime - _startTime) + _loopStart) % loopDuration) / loopDuration;
            }
        }

        void update_thunder(double now) {
            if(this._current == null)
                return;
            for (var i = 0; i < elements.Length; i++) {
                var elem = elements[i];
                if (elem.thunder) {
                    // thunderSeed acts as a per-tick probability: 1 always starts a flash when one
                    // is not running, 0 almost never does.
                    var use = UnityEngine.Random.value <= _current.thunderSeed;
                    elem.UpdateThunder(now, use);
                }
            }
        }

        void update_lights(float t) {
            for (var i = 0; i < lights.Length; i++) {
                var curve = lights[i];
                var col = curve.source;

                // Gradient and weather factors multiply the stored base colour, so each light's
                // result depends only on the clock and the current snapshot.
                if ((curve.mode & UpdateMode.UpdateSun) != default) {
                    var g = curve.gradient.Evaluate(t);
                    col *= g;
                }

                if ((curve.mode & UpdateMode.RandomWeather) != default) {
                    col *= this._current.light;
                }
                
                curve.light.color = col;

                // A light is disabled when the resulting alpha is zero or less, and enabled is
                // written only when it changes.
                if (curve.light.enabled != (col.a > 0)) {
                    curve.light.enabled = col.a > 0;
                }
            }
        }

        void update_layers_and_ambient(float t) {
            var col = Color.white;
            if ((this.updateMode & UpdateMode.UpdateSun) != default) {
                col = this.sunLayerCurve.gradient.Evaluate(t);
            }

            if ((this.updateMode & UpdateMode.RandomWeather) != default) {
                col *= _current.layer;
            }
            
            // The global weather colour is set every tick, even when the ambient update below is
            // skipped.
            UnityEngine.Shader.SetGlobalColor("pure_WeatherColor", col);

            Camera camera   = SceneCenter.mainCamera;
            var rendercache = camera ? camera.GetComponent<RenderSettingCache_Dll>() : null;
            if (!rendercache || rendercache == null) {
                return;
            }
            
            // Ambient is changed only when the main camera's cache is the active one for this
            // object's scene.
            if (!RenderSettingCache_Dll.TryGetCurrentSetting(this.gameObject.scene, out var current)) {
                return;
            }

            if (current != rendercache) {
                return;
            }

            var ambc = Color.white;
            if ((this.updateMode & UpdateMode.UpdateSun) != default) {
                ambc = this.sunAmbientCurve.gradient.Evaluate(t);
            }

            if ((this.updateMode & UpdateMode.RandomWeather) != default) {
                ambc *= _current.ambient;
            }

            // Multiplies the cached base ambient rather than the live value, so repeated ticks do
            // not darken it further.
            RenderSettings.ambientLight = current.ambientLight * ambc;
        }

        /// <summary>
        /// Weighted pick: weights 1 and 3 give a total of 4, and rand ≤ 1 picks level 0 (25%) while
        /// rand ≤ 4 picks level 1 (75%); with no levels it returns 0.
        /// </summary>
        int pick_weather() {
            float total = 0;
            for (int i = 0, max = levels.Length; i<max; i++) {
                total += levels[i].weight;
            }

            var rand = UnityEngine.Random.value * total;
            total = 0;
            for (int i = 0, max = levels.Length; i < max; i++) {
                total += levels[i].weight;
                if (rand <= total)
                    return i;
            }

            return 0;
        }
        
        static T[] copy_array<T>(T[] src, T[] dst) {
            // Reuses dst when its length matches src and reallocates otherwise; src must not be
            // null.
            if (dst == null || dst.Length != src.Length) {
                dst = new T[src.Length];
            }

            Array.Copy(src, dst, src.Length);
            return dst;
        }

        Snap snap_to(int level) {
            Snap ret = new Snap();
            snap_to(ret, level);
            return ret;
        }

        void snap_to(Snap snap, int level) {
            if (level < 0 || level >= levels.Length)
                throw new Exception("out range");

            Weather w   = levels[level];
            snap.ambient = w.ambient;
            snap.layer   = w.layer;
            snap.light   = w.light;
            snap.thunderSeed = w.thunderSeed;
            snap.alphas  = new float[elements.Length];
            for (int i = 0; i < elements.Length; i++) {
                // Each element's alphas array needs an entry for every level index used.
                snap.alphas[i] = elements[i].alphas[level];
            }

            snap.volumns = new float[_audioSource.Length];
            for (int i = 0; i < _audioSource.Length; i++) {
                // Only the source holding this level's clip gets its volume and the others get 0,
                // so a blend fades the old sound out as the new one comes in.
                if (w.sound && _audioSource[i].clip == w.sound) {
                    snap.volumns[i] = w.volumn;
                } else {
                    snap.volumns[i] = 0;
                }
            }
        }

        void update_elements(Snap snap) {
            for (var i = 0; i < elements.Length; i++) {
                var elem = elements[i];
                if (elem.target) {
                    var alp = snap.alphas[i];
                    // Thunder elements are skipped here; their visibility belongs to
                    // UpdateThunder.
                    if (!elem.thunder) {
                        if (alp <= 0.001f) {
                            GameObjectUtils.SetActive(elem.target, false);
                        } else {
                            var el = elements[i].target;
                            // The effect component is played only when the target is switched on,
                            // not on each tick while it stays visible.
                            if (!el.activeSelf) {
                                el.SetActive(true);
                                var fx = el.GetComponent<FxBulletPrefab_Dll>();
                                if (fx) {
                                    fx.Play();
                                }
                            }

                            elements[i].SetAlpha(snap.alphas[i]);
                        }
                    }
                }
            }

            for (var i = 0; i < snap.volumns.Length; i++) {
                var source = this._audioSource[i];
                source.volume = snap.volumns[i];
                
                // A 0.01 threshold starts and stops sources, so a fading sound stops near the end
                // of the blend instead of at zero.
                if (source.volume > 0.01f && !source.isPlaying)
                    source.Play();
                
                if(source.volume <= 0.01f && source.isPlaying)
                    source.Stop();
            }

        }
        #endregion
    }
}

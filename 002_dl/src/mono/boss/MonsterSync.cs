/*
 * Shows map icons for a fixed list of monsters and switches each between alive and dead from a bit
 * mask, which Lua can push through BridgeMonsterSync.SetMask. Start loads each distinct icon
 * prefab once, then marks the component loaded and applies the latest mask. Each entry becomes a
 * static map_entity keyed by its NpcPrefab id and added to MapManager. Its
 * monstermapicon_generator builds map_icon objects and passes them 0 for alive and 1 for dead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using game.ai.entity;
using game.manager;
using game.mono.data.npc;
using game.mono.range;
using game.physic;
using game.ui;
using pure.assetdb;
using pure.lua;
using pure.refactor;
using pure.ui;
using pure.utils.memory;
using TMPro;
using UnityEngine;
using XLua;
using UnityEngine.UI;

namespace mono.boss
{
    [LuaCallCSharp]
    [LuaNameSpace]
    public static class BridgeMonsterSync
    {
        /// <summary>
        /// Set by MonsterSync.Awake and cleared by OnDestroy only if it still points at that
        /// component, so the last one awakened receives masks while it lives.
        /// </summary>
        internal static MonsterSync instance;

        [LuaNameSpace]
        public static void SetMask(long mask)
        {
            // Unity's object test is false for null and for destroyed components, so a mask sent
            // without a live MonsterSync is dropped, not queued.
            if (!instance)
            {
                return;
            }

            instance.SetMask(mask);
        }
        
    }
    
    public class MonsterSync:MonoBehaviour
    {
        public enum ExcelType
        {
            ELocalServer,
            ECrossServer,
        }
        
        public enum ZoneType
        {
            LocalServer,
            CrossServer,
        }
        
        /// <summary>
        /// Its index in group picks its mask bit. npcInstance must carry an NpcPrefab whose id keys
        /// the entity, and icon names the marker prefab file.
        /// </summary>
        [Serializable]
        public struct NpcGroup
        {
            [Excel("NpcInfo")]
            public int npcInfoId;
            public GameObject npcInstance;
            public long instanceId;
            public string npcName;
            [AssetPtr(typeof(GameObject))]
            public AssetPtr icon;
        }

        public ExcelType excelType;
        public ZoneType zoneType;
        public bool runSync;
        public NpcGroup[] group = new NpcGroup[0];
        /// <summary>
        /// Static, so it outlives any one MonsterSync; a later component reuses the entity for the
        /// same NpcPrefab id. It is emptied only on EntityManager.ClearCallback.
        /// </summary>
        private static readonly Dictionary<long, map_entity> s_entities = new Dictionary<long, map_entity>();

        class map_entity : StaticEntityBase
        {
            private bool _isAlive;
            private System.Collections.IEnumerator _process;


            public bool isAlive
            {
                get => _isAlive;
                set
                {
                    if (value == _isAlive)
                    {
                        return;
                    }

                    _isAlive = value;

                    if (mapGenerator is monstermapicon_generator gen)
                    {
                        // Alive maps to 0 and dead to 1 for the generator and all its icons.
                        gen.SetInt(value ? 0 : 1);
                    }
                }
            }

            private string _npcName;

            public map_entity(GameObject ins, bool alive, NpcGroup ng, GameObject go) : base(ins.transform,
                ins.transform.position)
            {
                this.entityType = EntityType.EMapIcon;
                this.position = ins.transform.position;
                _npcName = ng.npcName;
                mapGenerator = new monstermapicon_generator(_npcName, go);
                // Starting _isAlive at the opposite value gets the setter past its no-change
                // check, so the generator receives the first state. Example: alive true stores
                // false, and then setting true calls SetInt(0).
                _isAlive = !alive;
                isAlive = alive;
            }
        }
        
        class monstermapicon_generator : IMapIconGenerator
        {
            private string _npcName;
            private readonly GameObject _icon;
            private int _intVal;
            
            /// <summary>
            /// Filled by Create, Big first and then Small; Create and Visible scan them in that
            /// order.
            /// </summary>
            private readonly MapStyle[] styles = new MapStyle[2];
            /// <summary>
            /// Icons still on the map, so SetInt can reach them; map_icon.Exit removes its own
            /// entry.
            /// </summary>
            private HashSet<map_icon> _mapicons = new HashSet<map_icon>();
            
            public monstermapicon_generator(string name, GameObject icon)
            {
                _npcName  = name;
                _icon = icon;
                
            }

            private MapStyle create_style(MapSize size)
            {
                // A Big map uses a round range of radius 1000 and any other size 25; both styles
                // use the stored icon object as their prefab.
                var cfg = new Range_Data()
                {
                    mode = RangeMode.Round,
                    radius = size == MapSize.Big ? 1000 : 25,
                };

                return new MapStyle()
                {
                    mapType = size,
                    moduleId = -1,
                    prefab = _icon,
                    range = cfg,
                };
            }
            
            
            public IMapIcon Create(MapContainer_Dll map, ISceneObject en)
            {
                styles[0] = create_style(MapSize.Big);
                styles[1] = create_style(MapSize.Small);

                MapSize type = map.sizeType;

                for (var i = 0; i < styles.Length; i++)
                {
                    var st = styles[i];
                    if (!st.prefab)
                    {
                        continue;
                    }

                    // Sizes match by bitwise AND, and Big is checked first, so a map whose
                    // sizeType includes both gets the Big style. With no icon object, every style
                    // is skipped and Create returns null.
                    if ((st.mapType & type) == 0)
                    {
                        continue;
                    }

                    var ic = new map_icon(_npcName, st, en, map, st.moduleId, this);
                    ic.SetInt(_intVal);
                    _mapicons.Add(ic);
                    return ic;
                }
                return null;
            }


            public bool Visible(ISceneObject self, MapSize size, Vector3 to)
            {
                for (var i = 0; i < styles.Length; i++)
                {
                    var st = styles[i];
                    if (!st.prefab)
                    {
                        continue;
                    }

                    if ((st.mapType & size) == 0)
                    {
                        continue;
                    }
                    
                    // The first matching style decides: true when to lies within its round range
                    // around this entity's position.
                    return st.range.InRange(to, self.position);
                }

                return false;
            }

            public void Remove(map_icon icon)
            {
                _mapicons.Remove(icon);
            }

            public void SetInt(int val)
            {
                _intVal = val;
                foreach (var icon in _mapicons)
                {
                    icon.SetInt(val);
                }
            }
        }
        
        class map_icon : MapIconBase
        {
            private readonly MapStyle _style;
            private monstermapicon_generator _gen;

            private int _intVal;

            public map_icon(string name, MapStyle st, ISceneObject en, MapContainer_Dll con, int moduleId, monstermapicon_generator gen) : base(en,
                con, false, moduleId)
            {
                _style = st;
                _gen = gen;
                // The pooled copy is parented under the map container with worldPositionStays
                // false, so it keeps the prefab's local layout values.
                var go = GameObjectPool.Get(st.prefab, LifeMode.SceneLife);
                transform = go.GetComponent<RectTransform>();
                transform.SetParent(con.transform, false);
                var label = transform.GetComponentInChildren<PText_Dll>();
                if (label)
                {
                    label.text = name;
                }
                // Pushes the field's default of 0; the generator's Create then applies its current
                // value.
                SetInt(_intVal);
                GameObjectUtils.SetActive(go, false);
            }

            public override bool UpdateNow(double now, IModelEntity host)
            {
                // Marked active only while the host is within the style's range of the monster;
                // the same result is returned.
                var b = _style.range.InRange(host.position, entity.position);
                active = b;
                return b;
            }

            public void SetInt(int val)
            {
                _intVal = val;
                transform.GetComponentInChildren<IValueField<int>>()?.SetValue(val);
            }
            
            public override void Exit()
            {
                base.Exit();
                if (_gen != null)
                {
                    _gen.Remove(this);
                    _gen = null;
                }
            }
        }

        private bool _loaded;
        private Dictionary<string, GameObject> _icons = new Dictionary<string, GameObject>();
        private long _mask;

        private static global::mono.data.NpcPrefab get_defininition(GameObject go)
        {
            if (!go)
            {
                return null;
            }
            return go.GetComponent<mono.data.NpcPrefab>();
        }
        
        static MonsterSync()
        {
            // Removing before adding keeps at most one clear subscription on ClearCallback.
            EntityManager.ClearCallback -= clear;
            EntityManager.ClearCallback += clear;
        }

        private void Awake()
        {
            BridgeMonsterSync.instance = this;
        }

        void OnDestroy()
        {
            if (BridgeMonsterSync.instance == this)
            {
                BridgeMonsterSync.instance = null;
            }
        }

        /// <summary>
        /// Loads each distinct, non-empty icon file once, yielding a frame per loader step. A
        /// failed load is not cached, so a later entry with the same file tries again. The cached
        /// pooled instance becomes the template prefab for that file's map icons.
        /// </summary>
        private System.Collections.IEnumerator Start()
        {
            foreach (var np in group)
            {
                if (string.IsNullOrEmpty(np.icon.file))
                {
                    continue;
                }

                if (_icons.ContainsKey(np.icon.file))
                {
                    continue;
                }

                var loader = new PrefabLoader();
                var life = loader.Load(np.icon.file, AssetLife.KeepForever);
                while (life.MoveNext())
                {
                    yield return null;
                }

                if (!loader.prefab)
                {
                    continue;
                }

                var go = GameObjectPool.Get(loader.prefab, LifeMode.SceneLife);
                _icons.Add(np.icon.file, go);
            }

            // draw_mask needs the cached icons, so the mask stored by earlier SetMask calls is
            // applied only here.
            _loaded = true;
            draw_mask(_mask);
        }

        private static void clear()
        {
            s_entities.Clear();
        }

        void set_map_icon(in NpcGroup g, bool alive)
        {
            var def = get_defininition(g.npcInstance);
            if (!def)
            {
                return;
            }

            // An alive entry with no icon pointer gets no entity.
            if (alive == true && g.icon == null)
            {
                return;
            }
            
            var id = def.id;
            // An existing entity for this id, possibly made by an earlier MonsterSync, only
            // changes state.
            if (s_entities.TryGetValue(id, out var en))
            {
                en.isAlive = alive;
            }
            else
            {
                // No entity is made until Start has cached this entry's icon file.
                if (!_icons.TryGetValue(g.icon.file, out var p))
                {
                    return;
                }

                var mapen = new map_entity(g.npcInstance, alive, g, p);
                MapManager.Add(mapen);
                s_entities.Add(id, mapen);
            }
        }

        internal void SetMask(long val)
        {
            _mask = val;
            if (!_loaded)
            {
                return;
            }
            draw_mask(_mask);
        }

        private void draw_mask(long mask)
        {
            for (var i = 0; i < group.Length; i++)
            {
                // Entry i reads bit i+1, leaving bit 0 unused, and a clear bit means alive.
                // Example: mask 6 (binary 110) marks entries 0 and 1 dead and entry 2 alive.
                var bit = (1 << (i + 1));
                bool alive = (bit & mask) == 0;
                set_map_icon(in group[i], alive);
            }
        }
    }
    
}

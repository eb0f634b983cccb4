/*
 * Keeps a static registry of scene teleport points and answers queries over it: which point an
 * entity stands in, which lead to a scene, the nearest one, and where an entrance lies. Each point
 * joins at OnSceneStart and leaves on disable, and the whole list empties when EntityManager
 * clears. Teleport-type points also get a teleport_entity for EntityManager, and for MapManager
 * when an icon generator exists, which toggles nearby prompts and renderers each tick. Usability
 * and label visibility both go through is_active, which uses a fixed value or runs a limitation
 * tree.
 */
using System;
using System.Collections.Generic;
using game.ai.entity;
using game.ai.scenetree;
using game.manager;
using game.mono.ai;
using game.mono.data;
using game.mono.misc;
using game.mono.range;
using game.ui;
using pure.database;
using pure.refactor;
using pure.utils.memory;
using UnityEngine;

namespace game.mono.mono
{
    public abstract class Teleport_Dll : AwakableMono
    {
        private static readonly List<Teleport_Dll> teleports = new List<Teleport_Dll>();

        /// <summary>
        /// Holds MoveToEntrance callbacks for entrances that were not registered when requested;
        /// each callback compares the raised id with its own.
        /// </summary>
        private static pure.utils.events.SimpleEvent<long, Teleport_Dll> delayEnter =
            new pure.utils.events.SimpleEvent<long, Teleport_Dll>();

        /// <summary>
        /// Detaching before attaching keeps Clear subscribed only once.
        /// </summary>
        static Teleport_Dll()
        {
            EntityManager.ClearCallback -= teleports.Clear;
            EntityManager.ClearCallback += teleports.Clear;
        }

        /// <summary>
        /// 获得站着的传送点
        /// </summary>
        public static bool TryGetTeleportUnderPosition(IModelEntity entity, out Teleport_Dll tel)
        {
            // Returns the first point, in registration order, whose range contains the entity and
            // whose limitation passes. Entrance points never match because InArea rejects them.
            for (int i = 0; i < teleports.Count; i++)
            {
                if (teleports[i].IsAvailable(entity))
                {
                    tel = teleports[i];
                    return true;
                }
            }

            tel = null;
            return false;
        }

        /// <summary>
        /// Clears `to`, then adds every usable point with a matching targetScene. Unlike
        /// TryFindNearestTeleport, type is not checked here, so Entrance points can be included.
        /// </summary>
        public static bool TryFind(IModelEntity entity, int targetScene, IList<Teleport_Dll> to)
        {
            to.Clear();
            for (int i = 0; i < teleports.Count; i++)
            {
                if (teleports[i].targetScene == targetScene)
                {
                    if (teleports[i].can_use(entity))
                    {
                        to.Add(teleports[i]);
                    }
                }
            }

            return to.Count > 0;
        }

        /// <summary>
        /// Compares squared distances, which rank like real distances without a square root, and a
        /// tie keeps the earlier point. Example: points 3 and 4 units away give 9 and 16, so the
        /// first one wins.
        /// </summary>
        public static bool TryFindNearestTeleport(IModelEntity entity, int targetScene, out Teleport_Dll tel)
        {
            Teleport_Dll nearest = null;
            float distance = float.MaxValue;
            for (int i = 0; i < teleports.Count; i++)
            {
                var te = teleports[i];
                if (te.type != TeleportType.Teleport)
                {
                    continue;
                }

                if (te.targetScene != targetScene)
                {
                    continue;
                }

                if (!te.can_use(entity))
                {
                    continue;
                }

                var pos = entity.position - te.transform.position;
                float a = pos.sqrMagnitude;
                if (a < distance)
                {
                    nearest = te;
                    distance = a;
                }
            }

            tel = nearest;
            return nearest;
        }

        private static bool tryfind_entrance(long entranceId, out Teleport_Dll tel)
        {
            for (int i = 0; i < teleports.Count; i++)
            {
                if (entranceId == teleports[i].id && teleports[i].type == TeleportType.Entrance)
                {
                    tel = teleports[i];
                    return true;
                }
            }

            tel = null;
            return false;
        }

        /// <summary>
        /// A registered entrance moves the entity at once; otherwise the move waits on delayEnter
        /// for that id.
        /// </summary>
        public static void MoveToEntrance(IModelEntity en, long entranceId)
        {
            // Moves the entity to a random spot in the entrance's range and turns it to the
            // entrance's Y rotation, but only when the id matches. A matching call removes all
            // delayEnter listeners.
            void move_if_match(long id, Teleport_Dll entrance)
            {
                if (id == entranceId)
                {
                    en.MoveTo(entrance.RandomPosition());
                    en.orientation = entrance.transform.eulerAngles.y;
                    delayEnter.RemoveAllListeners();
                }
            }


            if (tryfind_entrance(entranceId, out var tele))
            {
                move_if_match(entranceId, tele);
                return;
            }

            delayEnter.AddListener(move_if_match);
        }

        [ComponentGUID]
        public long id;

        [EnumDescriptor]
        public TeleportType type;

        public Range_Data range = new Range_Data(); //范围

        public NearbyData nearbyData = null;
        public MapStyle[] mapStyles = new MapStyle[0];
        public int targetScene = 0; //目的地
        public long targetEntrance = 0; //着陆点
        public float detectInterval = 0.5f;
        /// <summary>
        /// When true, the renderers are switched on and off each tick to follow the limitation
        /// result.
        /// </summary>
        public bool visibleAsActive = false;
        Teleport_Dll.teleport_entity _entity;

        string _name;

        internal string placeName
        {
            get
            {
                // The place name for targetScene is read once and cached; an empty or null result
                // is looked up again on the next access.
                if (string.IsNullOrEmpty(_name))
                {
                    _name = DataManager.ReadTypeData<int, string>("Place", targetScene, "name");
                }

                return _name;
            }
        }

        public override void OnSceneStart()
        {
            // The Contains check keeps a point from being listed twice if OnSceneStart runs again.
            // Only Teleport-type points get an entity.
            if (!teleports.Contains(this))
            {
                teleports.Add(this);
            }

            if (type == TeleportType.Entrance)
            {
                delayEnter.Invoke(id, this);
            }

            if (type == TeleportType.Teleport)
            {
                make_entity();
            }
        }

        private void make_entity()
        {
            // At most one entity is made per point, so repeated scene starts do not register
            // duplicates.
            if (_entity != null)
            {
                return;
            }

            // A generator component on this object takes precedence over one built from mapStyles.
            // With neither, the entity goes to EntityManager but not to MapManager, so it has no
            // map icon.
            IMapIconGenerator gen = GetComponent<IMapIconGenerator>();
            if (gen == null && mapStyles != null && mapStyles.Length > 0)
            {
                gen = new map_generator(mapStyles, this);
            }

            _entity = new teleport_entity(this, nearbyData) {id = id};
            if (gen != null)
            {
                _entity.mapGenerator = gen;
                MapManager.Add(_entity);
            }

            EntityManager.Add(_entity);
        }

        public SceneActData_Dll limitation;
        public SceneActData_Dll labelLimitation;

        private Vector3 RandomPosition()
        {
            return range.GetRandomPosition(transform.position);
        }

        public bool IsAvailable(IModelEntity p)
        {
            return InArea(p.position) && can_use(p);
        }

        public bool InArea(Vector3 p)
        {
            return type != TeleportType.Entrance && range.InRange(p, transform.position);
        }

        private bool can_use(IModelEntity en)
        {
            return is_active(en, limitation);
        }

        private bool is_label_visible(IModelEntity en)
        {
            return is_active(en, labelLimitation);
        }

        /// <summary>
        /// ByValue mode returns activeValue for every entity, even null. Otherwise a null entity
        /// fails, a missing limitation passes, and a set limitation passes only if its tree returns
        /// Success for this entity at the entity's current time.
        /// </summary>
        private bool is_active(IModelEntity en, SceneActData_Dll lim)
        {
            switch (activeMode)
            {
                case TeleportActiveMode.ByValue:
                    return activeValue;
            }

            if (en == null)
            {
                return false;
            }

            if (lim)
            {
                var tree = lim.GetControl();

                // _input and _output belong to this point, are reused for every evaluation and are
                // disposed afterwards, so one evaluation must finish before another starts on the
                // same point.
                _input.root = tree;
                _input.host = en;
                _input.now = en.time.time;
                _input.workData = tree.GetWorkData();
                var status = tree.Update(_input, _output);
                _input.Dispose();
                _output.Dispose();
                return status == pure.behavior.BehaviorStatus.Success;
            }

            return true;
        }

        protected void OnDisable()
        {
            // Leaving the registry does not dispose the entity; that happens only in OnDestroy.
            teleports.Remove(this);
        }

        protected void OnDestroy()
        {
            if (_entity != null)
            {
                _entity.Dispose();
                _entity = null;
            }
        }

        private SceneInput _input = new SceneInput();
        private SceneOutput _output = new SceneOutput();

        public TeleportActiveMode activeMode;
        public bool activeValue;

        class teleport_entity : StaticEntityBase
        {
            private readonly bool _hasDialog;
            private Teleport_Dll _tele;
            readonly Renderer[] _renders;
            bool _visible;

            public teleport_entity(Teleport_Dll t, NearbyData near) : base(t.transform)
            {
                entityType = EntityType.Teleport;
                _tele = t;
                radius = 2f;
                _hasDialog = t.GetComponentInChildren<NpcDialogData_Dll>();
                nearbyData = near;
                set_nearby_visible(_hasDialog);
                if (_tele.visibleAsActive)
                {
                    // Renderers are gathered only when visibleAsActive is set, and update_visible
                    // checks that flag before touching them.
                    _renders = t.GetComponentsInChildren<Renderer>();
                }

                _visible = true;
            }

            public override void Tick(double now)
            {
                base.Tick(now);
                // Dialog points always show their nearby data and return before update_visible, so
                // their renderers are never toggled. Other points show it only while the followed
                // entity may use them.
                if (_hasDialog)
                {
                    set_nearby_visible(true);
                    return;
                }
                else
                {
                    if (SceneCenter.followTarget is IModelEntity en && _tele.can_use(en))
                    {
                        set_nearby_visible(true);
                    }
                    else
                    {
                        set_nearby_visible(false);
                    }
                }

                update_visible();
            }

            void update_visible()
            {
                if (!(SceneCenter.followTarget is IModelEntity en)) return;
                if (!_tele.visibleAsActive) return;
                var result = _tele.is_active(en, _tele.limitation);
                if (result != _visible)
                {
                    _visible = result;
                    foreach (var render in _renders)
                    {
                        render.enabled = result;
                    }
                }
            }

            void set_nearby_visible(bool val)
            {
                if (nearbyData != null)
                {
                    nearbyData.visible = val;
                }
            }
        }

        /// <summary>
        /// The icon comes from a pooled prefab that lives for the scene; the instance starts
        /// inactive and takes the teleport object's name.
        /// </summary>
        class map_icon : MapIconBase
        {
            private readonly TextBase _text;
            readonly Teleport_Dll _teleport;
            readonly MapStyle _style;

            public map_icon(MapStyle st, Teleport_Dll tel, ISceneObject en, MapContainer_Dll con, int moduleId) :
                base(en, con, false, moduleId)
            {
                _teleport = tel;
                _style = st;
                var go = GameObjectPool.Get(st.prefab, LifeMode.SceneLife);
                go.SetActive(false);
                transform = go.GetComponent<RectTransform>();
                transform.name = tel.name;
                _text = go.GetComponentInChildren<TextBase>();
            }

            /// <summary>
            /// The icon is active only while the host is within the style's range of the point. The
            /// label is refreshed only when that state changes, so a label rule that changes while
            /// the host stays in range shows on the next entry.
            /// </summary>
            public override bool UpdateNow(double now, IModelEntity host)
            {
                bool nextActive = _style.range.InRange(host.position, entity.position);
                if (nextActive != active)
                {
                    active = nextActive;
                    update_text(host);
                }

                return nextActive;
            }

            void update_text(IModelEntity host)
            {
                if (!_text) return;
                if (!active) return;
                var val = _teleport.is_label_visible(host);
                _text.text = val ? _teleport.placeName : "???";
            }
        }

        class map_generator : IMapIconGenerator
        {
            private readonly Teleport_Dll _tel;
            private readonly MapStyle[] _styles;


            public map_generator(MapStyle[] prefab, Teleport_Dll tel)
            {
                _styles = prefab;
                _tel = tel;
            }

            /// <summary>
            /// Uses the first style that has a prefab and whose mapType flags overlap the map's
            /// size type; later styles are ignored. Returns null when no style fits.
            /// </summary>
            public IMapIcon Create(MapContainer_Dll map, ISceneObject en)
            {
                for (var i = 0; i < _styles.Length; i++)
                {
                    var style = _styles[i];
                    if (!style.prefab) continue;
                    if ((style.mapType & map.sizeType) == 0) continue;
                    return new map_icon(style, _tel, en, map, style.moduleId);
                }

                return null;
            }

            /// <summary>
            /// Applies the same first-fit rule, then reports whether the given position lies within
            /// that style's range of the point.
            /// </summary>
            public bool Visible(ISceneObject self, MapSize size, Vector3 to)
            {
                for (var i = 0; i < _styles.Length; i++)
                {
                    var style = _styles[i];
                    if (!style.prefab) continue;
                    if ((style.mapType & size) == 0) continue;
                    return style.range.InRange(to, self.position);
                }

                return false;
            }
        }
    }
}

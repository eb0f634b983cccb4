/*
 * Marks a map region and, at scene start, turns it into a static entity for the entity and map
 * systems. OnSceneStart builds that entity only when the region needs one: when it has an icon
 * generator component, map styles, or active nearby data. The entity is registered with
 * EntityManager, and also with MapManager when an icon generator exists, either the component's
 * own or a map_generator built from mapStyles. map_generator picks the first style that has a
 * prefab and whose map type flags match the map size. map_icon shows that style's pooled prefab
 * only while the host is within the style's range.
 */
using pure.refactor;
using pure.ui;
using game.mono.area;
using game.mono.data;
using game.ui;
using game.manager;
using UnityEngine;
using System.Collections.Generic;
using game.ai.entity;
using game.physic;
using pure.database;

namespace game.mono.mono
{
    public abstract class Region_Dll : AwakableMono
    {
        /// <summary>
        /// The first region to start with a given id keeps the slot; entries are removed only when
        /// EntityManager's clear callback empties the table.
        /// </summary>
        private static readonly Dictionary<long, Region_Dll> s_cache = new Dictionary<long, Region_Dll>();
        public MapGuideRange_Dll guideRange;
        public EventArea_Dll area;
        public Transform center;
        public MapStyle[] mapStyles;
        [Asset(typeof(Sprite))]
        public string flyAsset;
        /// <summary>
        /// Cached file name of flyAsset; when that name is empty, it is recomputed on every read.
        /// </summary>
        private string _flyIcon;
        [Asset(typeof(Sprite))]
        public string mapAsset;
        private string _mapIcon;
        [ComponentGUID(ComponentGUIDAttribute.Mode.Long)]
        // ReSharper disable once InconsistentNaming
        public long id;
        public NearbyData nearbyData = null;
        // ReSharper disable once InconsistentNaming
        private map_entity _entity;

        static Region_Dll()
        {
            EntityManager.ClearCallback += s_cache.Clear;
        }

        public static bool TryGetRegionOut(long id, out Region_Dll region)
        {
            return s_cache.TryGetValue(id, out region);
        }

        public string flyIcon
        {
            get
            {
                if(string.IsNullOrEmpty(_flyIcon))
                {
                    _flyIcon = pure.utils.fileTools.FileTools.GetFileName(flyAsset);
                }
                return _flyIcon;
            }
        }

        public string mapIcon
        {
            get
            {
                if (string.IsNullOrEmpty(_mapIcon))
                {
                    _mapIcon = pure.utils.fileTools.FileTools.GetFileName(mapAsset);
                }
                return _mapIcon;
            }
        }

        /// <summary>
        /// Prefers the center transform, then the event area's center, then this object's own
        /// position.
        /// </summary>
        public Vector3 GetCenter()
        {
            if(!center)
            {
                if(!area)
                {
                    return transform.position;
                }
                return area.GetCenter();
            }
            return center.position;
        }

        public override void OnSceneStart()
        {
            // _entity prevents a second build when OnSceneStart runs again.
            if (_entity == null && request_entity())
            {
                _entity = new map_entity(this);
                var gen = GetComponent<IMapIconGenerator>();
                if (gen == null && mapStyles != null && mapStyles.Length > 0)
                {
                    gen = new map_generator(mapStyles, this);
                }
                if(gen != null)
                {
                    _entity.mapGenerator = gen;
                    MapManager.Add(_entity);
                }
                _entity.id = this.id;
                EntityManager.Add(_entity);
            }
            if(!s_cache.ContainsKey(id))
            {
                s_cache.Add(id, this);
            }
        }

        private bool request_entity()
        {
            if(GetComponent<IMapIconGenerator>() != null)
            {
                return true;
            }
            if(mapStyles != null && mapStyles.Length > 0)
            {
                return true;
            }
            if(nearbyData != null && nearbyData.isActive)
            {
                return true;
            }
            return false;
        }

        protected void OnDestroy()
        {
            if (_entity != null)
            {
                _entity.Dispose();
                _entity = null;
            }
        }
        
        private class map_entity : StaticEntityBase
        {
            /// <summary>
            /// The position is taken from GetCenter once, at construction.
            /// </summary>
            public map_entity(Region_Dll region) : base(region.transform, region.GetCenter())
            {
                entityType = EntityType.Region;
            }
        }

        private class map_icon : MapIconBase
        {
            private readonly MapStyle _style;

            public map_icon(MapStyle st, Region_Dll region, ISceneObject en, MapContainer_Dll con, int moduleId) : base(en, con, false, moduleId: moduleId)
            {
                this._style = st;
                // The instance comes from the pool with scene lifetime and starts inactive;
                // UpdateNow turns it on when the host is in range.
                var inst = pure.utils.memory.GameObjectPool.Get(st.prefab, pure.utils.memory.LifeMode.SceneLife);
                transform = inst.GetComponent<RectTransform>();
                var limg = inst.GetComponentInChildren<LangImage_Dll>();
                if (limg)
                {
                    limg.icon = region.mapIcon;
                }
                pure.utils.memory.GameObjectUtils.SetActive(inst, false);
            }

            public override bool UpdateNow(double now, IModelEntity host)
            {
                // Visibility follows the style's range test between the host and the region entity
                // and is re-evaluated on each update.
                var inRange = this._style.range.InRange(host.position, entity.position);
                active = inRange;
                return inRange;
            }
        }

        private class map_generator : IMapIconGenerator
        {
            private readonly Region_Dll _region;
            private readonly MapStyle[] _styles;
            public map_generator(MapStyle[] styles, Region_Dll region)
            {
                this._styles = styles;
                this._region = region;
            }

            /// <summary>
            /// Returns null when no style has both a prefab and a map type flag in common with the
            /// map's size type.
            /// </summary>
            public IMapIcon Create(MapContainer_Dll map, ISceneObject en)
            {
                for(int i = 0; i < _styles.Length; i++)
                {
                    var sty = _styles[i];
                    if (sty.prefab && (sty.mapType & map.sizeType) != 0)
                    {
                        return new map_icon(sty, _region, en, map, sty.moduleId);
                    }
                }
                return null;
            }

            /// <summary>
            /// Uses the same first-match rule as Create, so the visible range is that of the style
            /// Create would pick; returns false when no style matches.
            /// </summary>
            public bool Visible(ISceneObject self, MapSize size, Vector3 to)
            {
                for (int i = 0; i < _styles.Length; i++)
                {
                    var sty = _styles[i];
                    if (sty.prefab && (sty.mapType & size) != 0)
                    {
                        return sty.range.InRange(to, self.position);
                    }
                }
                return false;
            }
        }
    }
}

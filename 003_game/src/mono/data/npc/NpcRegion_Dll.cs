/*
 * Puts a region marker on the map. OnSceneStart creates a static entity at the region's transform,
 * picks an icon generator and adds the entity to MapManager, then caches the region by id.
 * OnDestroy undoes all three. The generator is either an IMapIconGenerator component on the same
 * GameObject or the built-in map_generator over mapStyles. Its icons come from a pool, show the
 * region's map icon, and stay visible only while the host is in range.
 */
using System.Collections.Generic;
using UnityEngine;

using XLua;

using pure.refactor;
using pure.ui;
using pure.utils.fileTools;
using pure.utils.memory;

using game.ui;
using game.mono.mono;
using game.ai.entity;

namespace game.mono.data.npc
{
    public abstract class NpcRegion_Dll : AwakableMono
    {
        /// <summary>
        /// Both methods take the first style that has a prefab and whose mapType flags overlap the
        /// map's size. Later styles are never consulted.
        /// </summary>
        private class map_generator : IMapIconGenerator
        {
            private readonly NpcRegion_Dll _region;
            private readonly MapStyle[] _styles;
            
            public map_generator(MapStyle[] styles , NpcRegion_Dll region)
            {
                _styles = styles;
                _region = region;
            }
            
            /// <summary>
            /// Returns null when no style matches, so that map shows no icon for the region.
            /// </summary>
            public IMapIcon Create(MapContainer_Dll map, ISceneObject en)
            {
                for (int i = 0; i < _styles.Length; i++)
                {
                    MapStyle s = _styles[i];
                    
                    if(!s.prefab || (s.mapType & map.sizeType) == 0) continue;
                    return new map_icon(s, _region, en, map, s.moduleId);
                }
                return null;
            }

            /// <summary>
            /// Only the chosen style's range decides visibility. The result is false when no style
            /// matches.
            /// </summary>
            public bool Visible(ISceneObject self, MapSize size, Vector3 to)
            {
                for (int i = 0; i < _styles.Length; i++)
                {
                    MapStyle s = _styles[i];
                    
                    if(!s.prefab || (s.mapType & size) == 0) continue;
                    return s.range.InRange(to , self.position);
                }

                return false;
            }
        }
        
        /// <summary>
        /// A static map entity placed at the region's position at construction time, with type
        /// NpcRegion.
        /// </summary>
        private class map_entity : StaticEntityBase
        {
            public map_entity(NpcRegion_Dll region)
                : base(region.transform , region.transform.position)
            {
                entityType = EntityType.NpcRegion;
                position = region.transform.position;
            }
        }

        private class map_icon : MapIconBase
        {
            private readonly MapStyle _style;

            /// <summary>
            /// The icon object is taken from the pool with LongLife and starts inactive. UpdateNow
            /// decides when it shows.
            /// </summary>
            public map_icon( MapStyle st , NpcRegion_Dll region , ISceneObject en , MapContainer_Dll con , int moduleId)
                : base( en, con, false , moduleId)
            {
                _style = st;
                
                var obj = GameObjectPool.Get(st.prefab , LifeMode.LongLife) ;
                transform = obj.GetComponent<RectTransform>();

                // If the prefab has a LangImage_Dll, it gets the file name taken from mapAsset.
                var limg = obj.GetComponentInChildren<LangImage_Dll>();
                if (limg)
                {
                    limg.icon = region.mapIcon;
                }
                
                GameObjectUtils.SetActive(obj , false);
            }
            
            /// <summary>
            /// The icon is active exactly while the host lies in the style's range of the region
            /// entity, and the return value matches.
            /// </summary>
            public override bool UpdateNow(double now, IModelEntity host)
            {
                var inRange = _style.range.InRange(host.position ,  entity.position);
                active = inRange;
                return inRange;
            }
        }
        
        public int regionId = -1;
        
        [ComponentGUID(ComponentGUIDAttribute.Mode.Long)]
        public long id;
        
        public MapStyle[] mapStyles = new MapStyle[0];

        [Asset(typeof(Sprite) , null)]
        public string mapAsset = string.Empty;
        
        
        /// <summary>
        /// Maps region id to component. EntityManager's ClearCallback empties it, and OnDestroy
        /// removes the region's id.
        /// </summary>
        private static readonly Dictionary<long , NpcRegion_Dll> s_cache;

        static NpcRegion_Dll()
        {
            s_cache = new Dictionary<long, NpcRegion_Dll>();
            game.manager.EntityManager.ClearCallback += s_cache.Clear;
        }

        //暂时不导出
        [BlackList]
        public static bool TryGetRegionOut(long id, out NpcRegion_Dll region)
        {
            return s_cache.TryGetValue(id,out region);
        }

        private string _mapIcon;

        /// <summary>
        /// Computed from mapAsset and cached. While the result is empty, it is computed again on
        /// every read.
        /// </summary>
        public string mapIcon
        {
            get
            {
                if (string.IsNullOrEmpty(_mapIcon))
                {
                    _mapIcon = FileTools.GetFileName(mapAsset);
                }
                return _mapIcon;
            }
        }
        private map_entity _entity;

        /// <summary>
        /// A generator component on this GameObject wins. With neither that nor any styles, the
        /// entity is never added to MapManager.
        /// </summary>
        private void generator_map( ISceneObject entity )
        {
            var generator = GetComponent<IMapIconGenerator>();
            if (generator != null)
            {
                entity.mapGenerator = generator;
                MapManager.Add(entity);
                return;
            }

            if (mapStyles == null || mapStyles.Length == 0) return;
            generator = new map_generator(mapStyles , this);
            
            entity.mapGenerator = generator;
            MapManager.Add(entity);
        }

        public override void OnSceneStart()
        {
            // The map entity is created once for the component's lifetime, and its id is copied
            // from this component.
            if (_entity == null)
            {
                _entity = new map_entity(this);
                _entity.id = id;
                
                generator_map(_entity);
            }
            // Dictionary.Add rejects a repeated key, so each id must be unique among live regions
            // and registered only once.
            s_cache.Add(id , this);
        }

        protected void OnDestroy()
        {
            if(_entity != null) MapManager.Remove(_entity);
            _entity = null;
            // Removes the cache entry by id alone, whichever region the entry points to.
            s_cache.Remove(id);
        }
    }
}

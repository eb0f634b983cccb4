/*
 * Creates minimap icons for model entities whose data is an Aux_Npc, using the first style with a
 * prefab for the map's size type. The nested icon splits its prefab's PImage_Dll children into a
 * movie-clip image named "movie" and a base image. On each UpdateNow it shows the icon only for
 * live, in-range entities that pass the module or mission-symbol gate. It also drives the movie
 * clip's frame from the entity's mission symbol.
 */
using System;
using game.ai.entity;
using game.mono.data;
using game.physic;
using pure.lang;
using pure.refactor;
using pure.ui;
using pure.utils.memory;
using UnityEngine;
using Object = UnityEngine.Object;

namespace game.ui
{
    /// <summary>
    ///     小地图控件生成器
    /// </summary>
    public abstract class MapIconGen_Dll_Movie : MapIconGenBase
    {
        public MapStyle[] styles = new MapStyle[0];

        /// <summary>
        ///     Dll创建
        /// </summary>
        /// <param name="map"></param>
        /// <param name="entity"></param>
        /// <returns></returns>
        public override IMapIcon Create(MapContainer_Dll map, ISceneObject entity)
        {
            if (styles == null || styles.Length == 0) return null;
            // Entities that aren't model entities, or whose data isn't an Aux_Npc, get no icon.
            IModelEntity host = entity as IModelEntity;
            if (host == null) return null;
            if (!(host.data is Aux_Npc)) return null;
            MapSize type = map.sizeType;
            for (int i = 0; i < styles.Length; i++)
            {
                MapStyle style = styles[i];
                if (!style.prefab) continue;
                if ((style.mapType & type) == 0) continue;
                // The style's own moduleId is passed on, so each style can gate its icons behind a
                // different module.
                return new MapIcon(host, style, map, rotate, style.moduleId);
            }

            return null;
        }

        /// <summary>
        ///     本地Lua
        /// </summary>
        /// <param name="self"></param>
        /// <param name="size"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public override bool Visible(ISceneObject self, MapSize size, Vector3 to)
        {
            // Uses the same first-match rule as Create but without the Aux_Npc check. Only the
            // matched style's range decides.
            for (int i = 0; i < styles.Length; i++)
            {
                MapStyle style = styles[i];
                if (!style.prefab) continue;
                if ((style.mapType & size) == 0) continue;
                return style.range.InRange(to, self.position);
            }
            return false;
        }


        /// <summary>
        /// _index remembers the mission symbol applied on the last visible update. It starts at -1,
        /// so the first visible update with a symbol of 0 or more applies it.
        /// </summary>
        private class MapIcon : MapIconBase
        {
            private MapStyle _style;
            private readonly PMovieClip_Dll _movie;
            private readonly PImage_Dll _movieImage;
            private readonly PImage_Dll _baseImage;
            private int _index = -1;

            public MapIcon(ISceneObject en, MapStyle st, MapContainer_Dll con, bool rt, int moduleId)
                : base(en, con, rt, moduleId)
            {
                _style = st;
                GameObject go = GameObjectPool.Get(st.prefab);
                transform = go.GetComponent<RectTransform>();
                // Every PImage_Dll not named "movie" overwrites _baseImage. When there are several
                // such images, the last one returned is used.
                var images = transform.GetComponentsInChildren<PImage_Dll>();

                foreach (PImage_Dll image in images)
                {
                    if (image.name == "movie")
                    {
                        _movie = image.GetComponent<PMovieClip_Dll>();
                        _movieImage = image;
                    }
                    else
                    {
                        _baseImage = image;
                    }
                }

                // The icon starts hidden with its movie image off. _active's default of false
                // matches the deactivated GameObject, so the first visible update really turns the
                // icon on.
                set_active(_movieImage, false);
                GameObjectUtils.SetActive(go, false);
            }


            public override bool UpdateNow(double now, IModelEntity host)
            {
                // The _index used here comes from the last visible update, not the entity's
                // current symbol, because _index is refreshed only inside the visible branch.
                bool vis = (_index >= 0 || moduleOpen) && is_visible(host);
                active = vis;
                
                if (vis)
                {
                    // The base image follows the module gate separately from the icon's overall
                    // visibility.
                    set_active(_baseImage, moduleOpen);
                    update_movie_symbol();
                }
                
                return vis;
            }

            private void update_movie_symbol()
            {
                if (!_movie) return;
                // An unchanged symbol skips the frame and image work. A negative symbol hides the
                // movie image.
                if (_index == entity.missionSymbol) return;
                _index = entity.missionSymbol;
                if (_index >= 0)
                {
                    // The symbol value is used directly as the clip's frame index, so symbol 3
                    // shows frame 3.
                    _movie.frameIndex = _index;
                    set_active(_movieImage, true);
                }
                else
                {
                    set_active(_movieImage, false);
                }
            }

            private static void set_active(PImage_Dll c, bool val)
            {
                // Null images are ignored, and enabled is written only when it changes.
                if (!c || c.enabled == val) return;
                c.enabled = val;
            }

            /// <summary>
            /// Dead or inactive model entities are hidden regardless of range. Other scene objects
            /// are judged by range alone, measured between the host's position and the entity's
            /// position.
            /// </summary>
            private bool is_visible(IMovable host)
            {
                if (entity is IModelEntity m)
                {
                    var mo = m.mode;
                    if (mo == ActionMode.Dead || mo == ActionMode.InActivate) return false;
                }

                return _style.range.InRange(host.position, entity.position);
            }
        }
    }
}

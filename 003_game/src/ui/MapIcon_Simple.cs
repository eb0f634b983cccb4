/*
 * Minimap icon with a text label. The constructor takes a pooled prefab, parents it under the
 * container's transform, sets its first text to the name and hides it. UpdateNow shows it only
 * while its module is open, its model entity (if it has one) is neither dead nor inactive, and the
 * host is within the style's range.
 */
using UnityEngine;
using game.ai.entity;
using game.mono.data;
using game.physic;
using game.scene;
using pure.database;
using pure.ui;
using pure.utils.memory;

namespace game.ui
{
    public class MapIcon_Simple : MapIconBase
    {
        private MapStyle _style;

        public MapIcon_Simple(string name, ISceneObject en, MapContainer_Dll con, MapStyle st, bool rt, int moduleId) : base(en, con, rt, moduleId)
        {
            _style = st;

            GameObject go = GameObjectPool.Get(st.prefab);
            base.transform = go.GetComponent<RectTransform>();
            // The icon is parented under con.transform at construction; Enter later moves it under
            // container.container.
            base.transform.SetParent(con.transform, false);
            TextBase tx = transform.GetComponentInChildren<TextBase>();
            if (tx) tx.text = name;
            GameObjectUtils.SetActive(go, false);
        }

        /// <summary>
        /// This overload passes moduleId -1, which turns the module gate off.
        /// </summary>
        public MapIcon_Simple(string name, ISceneObject en, MapContainer_Dll con, MapStyle st, bool rt) : this(name, en, con, st, rt, -1)
        {
        }


        private bool get_visible(IMovable host)
        {
            if (!moduleOpen) return false;
            if (entity is IModelEntity m)
            {
                ActionMode mo = m.mode;
                if (mo == ActionMode.Dead || mo == ActionMode.InActivate)
                    return false;
            }

            return _style.range.InRange(host.position, entity.position);
        }

        public override bool UpdateNow(double now, IModelEntity host)
        {
            bool vis = get_visible(host);
            active = vis;
            return vis;
        }
    }
}

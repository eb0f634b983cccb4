/*
 * Base for minimap icons tied to a scene object. It holds the icon's RectTransform, its owning map
 * container and a module id gate. Enter parents the icon under the container's container
 * transform. Each subclass's UpdateNow decides visibility per tick and sets active. Exit returns
 * the GameObject to the pool and clears transform.
 */
using System;
using game.ai.entity;
using game.physic;
using game.scene;
using pure.database;
using pure.refactor;
using pure.ui;
using pure.utils.memory;
using UnityEngine;
using Object = UnityEngine.Object;

namespace game.ui
{
    public abstract class MapIconBase : UIRendererBase, IMapIcon
    {
        /// <summary>
        /// Subclass constructors assign this from a pooled prefab instance. It is null after Exit,
        /// which turns Enter, Exit and the GameObject toggling in active into no-ops.
        /// </summary>
        public RectTransform transform;

        private bool _active;
        private readonly int _moduleId;
        private bool _moduleOpen;

        [XLua.BlackList]
        public abstract bool UpdateNow(double now, IModelEntity host);

        public ISceneObject entity { get; }

        public RectTransform rectTransform => renderRoot as RectTransform;

        public MapContainer_Dll container { get; }

        public bool rotatable { get; }

        /// <summary>
        ///     控制对象启用
        /// </summary>
        protected bool active
        {
            get => _active;
            set
            {
                // The GameObject is toggled only when the cached flag changes. Activation changes
                // made elsewhere are therefore not reflected in _active.
                if (_active == value) return;
                _active = value;
                if (transform) GameObjectUtils.SetActive(transform.gameObject, value);
            }
        }

        protected bool moduleOpen
        {
            get
            {
                // A module id of zero or less means no gate. Once the module is found in
                // Data_Module the true result is cached. A module that is still missing is queried
                // again on every read.
                if (_moduleId <= 0) return true; //不激活的假定是开启
                if (_moduleOpen) return true;

                if (DataManager.ContainsByTypeId<int>("Data_Module", _moduleId)) _moduleOpen = true;
                return _moduleOpen;
            }
        }


        protected MapIconBase(ISceneObject en, MapContainer_Dll con, bool rt, int moduleId)
        {
            entity = en;
            container = con;
            rotatable = rt;
            _moduleId = moduleId;
        }

        [XLua.BlackList]
        public virtual void Enter()
        {
            if (!transform) return;
            // Passing false keeps the icon's local layout relative to the new parent instead of
            // preserving its world position.
            transform.SetParent(container.container, false);
        }

        [XLua.BlackList]
        public virtual void Exit()
        {
            if (transform)
            {
                GameObjectPool.Back(transform.gameObject);
                transform = null;
            }
        }

        protected override Transform renderRoot => transform;
    }
}

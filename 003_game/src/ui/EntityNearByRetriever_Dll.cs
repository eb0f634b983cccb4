/*
 * Resolves an entity id to a button-style prefab path, loads that prefab into a UICore, and
 * invalidates the UICore so it rebuilds. The path comes from the entity's nearby data or, for
 * dialog buttons, from the NPC's function panel extra data; it can also be set directly through
 * the string value. Only a changed path marks the component dirty. The load then runs as a
 * coroutine once the object is active, so a path set while inactive loads on the next enable. A
 * scene clear forgets the cached entity.
 */
using game.ai.entity;
using game.manager;
using game.mono;
using game.mono.data;
using game.mono.data.npc;
using pure.assetdb;
using pure.ui;
using pure.utils.task;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
namespace game.ui
{
    public abstract class EntityNearByRetriever_Dll : UIBehaviour, IUIElement, IValueField<long>, IValueField<string>
    {
        public enum ButtonSource
        {
            NearBy,//附近界面

            DialogButton//npc对话按钮
        }

        /// <summary>
        /// Starts dirty so the first enable loads whatever path is set.
        /// </summary>
        bool _isDirty = true;
        bool _loading;

        long _entityId = 0;
        [SerializeField]
        UICore _ui;
        public ButtonSource source;

        string _prefab;
        ISceneObject _entity;


        public long entityId
        {
            get
            {
                return this._entityId;
            }
            set
            {
                // Resolving the entity records the id even when no entity is found, so the getter
                // returns the requested id.
                var prefab = get_prefab(check_entity(value));
                set_prefab(prefab);
            }
        }


        private void set_prefab(string val)
        {
            if (_prefab != val)
            {
                _prefab = val;
                _isDirty = true;
                start_load();
            }
        }

        ISceneObject check_entity(long id)
        {
            // A disposed entity is dropped, and -1 forces a fresh lookup below.
            if (this._entity != null && _entity.isDisposed)
            {
                this._entity = null;
                _entityId = -1;
            }

            if (id == _entityId)
                return _entity;
            var en = EntityManager.Find<ISceneObject>(id);
            this._entity = en;
            _entityId = id;
            return _entity;
        }



        string get_prefab(ISceneObject obj)
        {
            // No entity gives an empty path, which load_process reports as missing.
            if (obj == null)
                return string.Empty;
            if (source == ButtonSource.NearBy)
                return get_nearby_style(obj);
            return get_dialog_button(obj as IModelEntity);
        }

        private static string get_nearby_style(ISceneObject obj)
        {
            // Missing, inactive or invisible nearby data yields no style.
            if (obj.nearbyData == null || !obj.nearbyData.isActive || !obj.nearbyData.visible)
            {
                return string.Empty;
            }
            return obj.nearbyData.prefab;
        }

        static string get_dialog_button(IModelEntity en)
        {
            if (en == null)
                return string.Empty;
            var npc = en.data as Aux_Npc;
            if (npc == null)
                return string.Empty;
            // The panel's asset is cast straight to a string path.
            var panel = npc.GetExtraData<NpcFuncPanel_Dll>();
            if (panel != null)
                return (string)panel.asset;
            return string.Empty;
        }

        protected override void Awake()
        {
            base.Awake();
            // Removing the handler first keeps a second Awake from subscribing twice.
            EntityManager.ClearCallback -= this.on_scene_changed;
            EntityManager.ClearCallback += this.on_scene_changed;
        }

        private void on_scene_changed()
        {
            this._entity = null;
            this._entityId = -1;
        }

        protected override void OnEnable()
        {
            if(!_ui)
            {
                _ui = GetComponent<UICore>();
            }
            start_load();
        }

        void start_load()
        {
            // While inactive, the dirty flag stays set so OnEnable starts the load later.
            if (!this.isActiveAndEnabled)
                return;
            if (!_isDirty)
                return;
            _isDirty = false;
            StartCoroutine(load_process());
        }

        IEnumerator load_process()
        {
            //空实例化
            if (string.IsNullOrEmpty(_prefab))
            {
                error(this._entity, this._prefab);
                yield break;
            }

            _loading = true;
            var loader = new PrefabLoader();
            // The loader's enumerator is advanced once per frame until it finishes.
            var e = loader.Load(_prefab);
            while (e.MoveNext())
                yield return null;
            _loading = false;

            if (!loader.prefab)
            {
                error(this._entity, this._prefab);
                yield break;
            }

            // Only a successfully loaded prefab reaches the UI, followed by a full invalidation so
            // it rebuilds with the new style.
            this._ui.prefab = loader.prefab;
            _ui.Invalidate(InvalidateType.All);
        }

        /// <summary>
        /// Logs only for model entities, naming the entity, its renderer model if there is one, and
        /// the missing path.
        /// </summary>
        static void error(pure.stateMachine.IEntity en, string prefab)
        {
            var model = en as IModelEntity;
            if (model == null)
                return;
            var go = model.GetAttach<RendererCore>()?.model;
            Debug.LogError(string.Format("{0} :{1}button style [{2}] lost", en, go, prefab));
        }

        protected override void OnDisable()
        {
            base.StopAllCoroutines();
            if (_loading)
            {
                _isDirty = true;
                _loading = false;
            }
        }

        void IValueField<long>.SetValue(long val)
        {
            this.entityId = val;
        }

        long IValueField<long>.GetValue()
        {
            return this._entityId;
        }



        void IValueField<string>.SetValue(string val)
        {
            set_prefab(val);
        }

        string IValueField<string>.GetValue()
        {
            return this._prefab;
        }

        protected override void OnDestroy()
        {
            EntityManager.ClearCallback -= this.on_scene_changed;
            base.OnDestroy();
        }
    }
}

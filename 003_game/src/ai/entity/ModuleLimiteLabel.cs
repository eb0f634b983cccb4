/*
 * Label that shows a pooled prefab instance. It renders only while the base check passes, the
 * entity is neither dead nor inactive, and its module id passes a data table lookup. On a style
 * invalidation it returns the previous instance to the pool and takes a new one.
 */
using game.mono.data;
using pure.utils.memory;
using UnityEngine;

namespace game.ai.entity
{
    public sealed class ModuleLimiteLabel : LabelBase
    {
        private readonly GameObject _prefab;
        private readonly int _moduleId;

        public ModuleLimiteLabel(GameObject prefab, int moduleId)
        {
            _prefab = prefab;
            _moduleId = moduleId;
            
        }

        protected override void OnDraw()
        {
            if (IsInvalidate(pure.utils.task.InvalidateType.Style))
                draw_style();
        }

        private void draw_style()
        {
            // The old instance goes back to the pool before a new one is taken, so redraws do not
            // leak instances.
            if (transform)
                GameObjectPool.Back(transform.gameObject);

            if (_prefab)
            {
                GameObject inst = GameObjectPool.Get(_prefab, LifeMode.SceneLife);
                transform = inst.GetComponent<RectTransform>();
                // Pooled instances are activated explicitly here.
                inst.SetActive(true);
                inst.name = "label_" + entity.name;
            }
        }

        protected override void OnEnter()
        {
        }

        protected override void OnUpdate(double now)
        {
        }

        protected override void OnExit()
        {
        }

        protected override bool shouldRender
        {
            get
            {
                if (!base.shouldRender) return false;
                if (entity.mode == ActionMode.Dead || entity.mode == ActionMode.InActivate) return false;
                // A module id of -1 means no module condition. Any other id must be present in the
                // "Data_Module" table.
                return -1==  _moduleId||pure.database.DataManager.ContainsByTypeId<int>("Data_Module",_moduleId);
            }
        }

        /// <summary>
        /// A fixed priority of 100 for every instance of this label.
        /// </summary>
        public override int priority { get { return 100; } }
    }
}

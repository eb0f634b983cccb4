/*
 * Draws an entity label from a copy of the given prefab: when the style is invalidated the held
 * copy is handed back with Back and a new one taken with scene lifetime, named after the entity;
 * OnUpdate records the clock time and Exit hands the copy back.
 */
using game.ai.entity;
using pure.utils.memory;
using pure.utils.task;
using UnityEngine;

namespace dl.entity.label
{
    /// <summary>
    /// Shows the label prefab over a dead boss until its revive time.
    /// </summary>
    public sealed class BossReviveLabel : LabelBase
    {
        private readonly GameObject _prefab;
        private readonly long _duetime;
        private double _now;

        public BossReviveLabel(GameObject prefab, long duetime)
        {
            _prefab = prefab;
            _duetime = duetime;
        }

        protected override void OnDraw()
        {
            if (IsInvalidate(InvalidateType.Style))
            {
                draw_style();
            }
        }

        private void draw_style()
        {
            back();
            if (!_prefab)
                return;
            var go = _prefab.Get(LifeMode.SceneLife);
            transform = go.GetComponent<RectTransform>();
            go.name = "revive_" + entity.name;
        }

        private void back()
        {
            if (transform)
            {
                transform.gameObject.Back();
                transform = null;
            }
        }

        protected override void OnEnter()
        {
        }

        protected override void OnUpdate(double now)
        {
            _now = now;
        }

        protected override void OnExit()
        {
            back();
        }

        /// <summary>
        /// Renders only while the last update time is below the due time: with due time 1000, 999.5
        /// renders and 1000 does not; before any OnUpdate _now is 0.
        /// </summary>
        protected override bool shouldRender => base.shouldRender && _now < _duetime;
    }
}

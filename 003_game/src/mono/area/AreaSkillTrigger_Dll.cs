/*
 * Starts a scene-act runner for an entity whenever a skill event with a matching key is raised for
 * it within range of this object. The event is static, so every enabled trigger hears each raise
 * and filters it by key, by whether the entity is active, and by range. Tick advances runners and
 * exits finished ones; OnDisable exits the rest and unsubscribes.
 */
using System.Collections.Generic;
using game.ai.entity;
using game.ai.scenetree;
using game.mono.ai;
using game.mono.mono;
using game.mono.range;
using pure.refactor;
using pure.utils.events;
using UnityEngine;

namespace game.mono.area
{
    [DisallowMultipleComponent]
    public abstract class AreaSkillTrigger_Dll : TickableMono
    {
        public class SkillEvent
        {
            public string name;
            public IModelEntity entity;
        }

        public static readonly SimpleEvent<SkillEvent> triggers = new SimpleEvent<SkillEvent>();

        public Range_Data range;
        public string key;

        [SerializeField, PropertyDescriptor("行为源")]
        private SceneActData_Dll _source;

        readonly List<SceneActRunner_Normal> _runners = new List<SceneActRunner_Normal>();

        protected override void OnEnable()
        {
            base.OnEnable();

            // Without action data no listener is added, so the trigger does nothing until it is
            // re-enabled with a source.
            if (!_source)
                return;

            triggers.AddListener(on_trigger);
        }

        void on_trigger(SkillEvent evt)
        {
            if (evt.name != key) return;
            if (evt.entity == null || !evt.entity.active) return;
            if (!range.InRange(evt.entity.position, transform.position)) return;

            // There is no duplicate check: each matching event starts another runner, even for an
            // entity that already has one.
            var t = new SceneActRunner_Normal(_source.GetControl());
            _runners.Add(t);
            t.SetEntity(evt.entity);
            t.Enter();
        }

        public override void Tick(double now)
        {
            // On removal, i and len both step back so the next runner is not skipped. Finished
            // runners are exited and dropped here. Runners still held at OnDisable are exited there.
            for (int i = 0, len = _runners.Count; i < len; i++)
            {
                var runner = _runners[i];

                runner.Tick(now);

                if (runner.Done)
                {
                    runner.Exit();
                    _runners.RemoveAt(i);
                    i--;
                    len--;
                }
            }
        }

        /// <summary>
        /// Exits every runner whether or not it is done, then empties the list.
        /// </summary>
        void destory_tree()
        {
            for (int i = 0; i < _runners.Count; i++)
            {
                _runners[i].Exit();
            }

            _runners.Clear();
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            destory_tree();
            triggers.RemoveListener(on_trigger);
        }
    }
}

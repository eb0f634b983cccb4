/*
 * Tints a model entity toward colorIn when it enters the invoker's area and toward colorOut when
 * it leaves. With interval at or below 0.03 the color is set at once; otherwise a coroutine blends
 * over interval seconds, and _runnings keeps one tween per entity id so a new crossing cancels the
 * one still going. OnDisable unsubscribes, sets colorOut on each entity whose tween is unfinished
 * and can still be found, and cancels those tweens.
 */
using game.ai.entity;
using game.physic;
using game.manager;
using JetBrains.Annotations;
using pure.utils.material;
using pure.utils.memory;
using pure.utils.task;
using UnityEngine;

namespace game.mono.area
{
    public abstract class AreaTweenColor_Dll : MonoBehaviour
    {
        public Color colorIn = new Color(193 / 255f, 193 / 255f, 193 / 255f, 1);
        public Color colorOut = Color.white;
        public float interval = 0.1f;
        public EventAreaInvoke_Dll invoker;

        System.Collections.Generic.
            Dictionary<long, CoroutineTask> _runnings = new System.Collections.Generic.
                Dictionary<long, CoroutineTask>();

        protected void OnEnable()
        {
            if (!invoker)
                invoker = GetComponent<EventAreaInvoke_Dll>();
            if (invoker)
                invoker.AddListener(on_enter_out);
        }

        void on_enter_out(IMovable en, bool enter)
        {
            if (!(en is IModelEntity entity))
                return;
            CoroutineTask task;
            if (interval <= 0.03f)
            {
                var color = enter ? colorIn : colorOut;
                new ColorSetJob().Call(entity, color);
            }
            else
            {
                task = CoroutineTask.StartCoroutine(tween(entity, enter));

                if (_runnings.ContainsKey(entity.id))
                {
                    // The old tween is cancelled and replaced, so only the newest crossing drives
                    // the color.
                    _runnings[entity.id].Cancel();
                    _runnings[entity.id] = task;
                }
                else
                {
                    _runnings.Add(entity.id, task);
                }
            }
        }

        System.Collections.IEnumerator tween(IModelEntity entity, bool fwd)
        {
            // Blending starts from the current main color, so a crossing back during a tween
            // continues from the partial tint; with interval 0.1, a tween cut at 0.05 seconds has
            // gone halfway.
            var raw = entity.shaderCollection.main.GetColor(ShaderProperty.Color);
            var color = fwd ? colorIn : colorOut;
            var start = Time.time;
            while (true)
            {
                var progress = (Time.time - start) / interval;
                var c = Color.Lerp(raw, color, System.Math.Min(progress, 1));
                new ColorSetJob().Call(entity, c);
                if (progress >= 1)
                {
                    break;
                }

                yield return null;
            }

            // Reached only when the blend finishes, so a finished tween removes its own entry.
            _runnings.Remove(entity.id);
        }

        protected void OnDisable()
        {
            if (invoker)
                invoker.RemoveListener(on_enter_out);
            foreach (var pair in _runnings)
            {
                var target = EntityManager.Find<IModelEntity>(pair.Key);
                if (target != null)
                {
                    new ColorSetJob().Call(target, colorOut);
                }

                pair.Value.Cancel();
            }

            _runnings.Clear();
        }
    }
}

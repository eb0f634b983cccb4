/*
 * Shows a prefab effect on an interface panel for a set time. OnStart opens the panel and creates
 * the process coroutine without running it. OnUpdate advances that coroutine one step per update,
 * so loading, waiting for the panel, playing the effect and timing are spread across frames. The
 * effect instance and the panel stay up after the node succeeds, and are released only when the
 * context is cleaned.
 */
using game.ai.entity;
using game.mediator;
using pure.assetdb;
using pure.behavior;
using pure.database.tree;
using pure.scene.asset;
using pure.stateMachine;
using pure.utils.memory;
using System.Collections;
using UnityEngine;

namespace game.ai.scenetree
{
    public sealed class SceneAct_UIEffect : SceneActBase
    {
        public string prefab;
        public float duration;
        public string panel;
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            ctx.status = CompStatus.RUNING;
            ctx.entity = input.host;
            // An empty panel name falls back to EmptyPanel_Main.
            var panelName = string.IsNullOrEmpty(panel) ? "EmptyPanel_Main" : panel;
            ctx.mediator = PanelManager.Open(panelName);
            ctx.process = process(ctx);
        }

        private IEnumerator process(Context ctx)
        {

            // An address that does not resolve, or a prefab that fails to load, ends the node
            // quietly without showing any effect.
            if (!AssetUtils.AddressToPath<GameObject>(prefab, out var path))
            {
                ctx.status = CompStatus.COMPLETE;
                yield break;
            }
            var loader = new PrefabLoader();
            var loading = loader.Load(path, AssetLife.SceneLife);
            while (loading.MoveNext()) yield return null;
            if (!loader.prefab)
            {
                ctx.status = CompStatus.COMPLETE;
                yield break;
            }

            if (ctx.mediator == null)
            {
                ctx.status = CompStatus.COMPLETE;
                yield break;
            }
            while (!ctx.mediator.active) yield return null;

            ctx.instance = GameObjectPool.Get(loader.prefab, LifeMode.LongLife); //避免战斗场景被切掉了资源被破坏掉
            // This runs only after the loop above has seen the mediator active. Parenting with
            // worldPositionStays false keeps the prefab's local layout inside the panel.
            ctx.instance.transform.SetParent(ctx.mediator.transform, false);

            GameObjectUtils.SetActive(ctx.instance, true);

            // A FxBulletPrefab_Dll component takes priority; the legacy Animation is tried only
            // when that component is absent.
            if (!try_play_fx(ctx.instance))
                try_play_animation(ctx.instance);

            // Duration is counted on the host entity's clock. Example: started at 5 with duration
            // 2, the node completes on the first step after that clock passes 7.
            var st = ctx.entity.time.time;
            while ((ctx.entity.time.time - st) <= duration)
                yield return null;

            ctx.status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.RUNING && ctx.process != null)
            {
                if (ctx.process.MoveNext()) return BehaviorStatus.Running;
                ctx.process = null;
                ctx.status = CompStatus.COMPLETE;
            }
            return ctx.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Running;
        }

        private static bool try_play_fx(GameObject o)
        {
            var bp = o.GetComponent<FxBulletPrefab_Dll>();
            if (bp) bp.Play();
            // Returns whether the component exists, so the caller knows whether to fall back to
            // animation.
            return (bool)bp;
        }

        private static void try_play_animation(GameObject o)
        {
            var a = o.GetComponent<Animation>();
            if (a)
            {
                // Rewinding first restarts the clip from the beginning, which matters for a pooled
                // instance that has played before.
                a.Rewind();
                a.Play(PlayMode.StopAll);
            }
        }


        private class Context : BTContext
        {
            internal MediatorCore mediator;
            internal IEnumerator process;
            internal GameObject instance;
            internal IModelEntity entity;
            /// <summary>
            /// Hides the panel and returns the instance to the pool, each only if held, then nulls
            /// the fields so a second call does nothing more.
            /// </summary>
            void clear()
            {
                process = null;
                if (mediator != null)
                {
                    mediator.Hide();
                    mediator = null;
                }
                if (instance)
                {
                    GameObjectPool.Back(instance);
                    instance = null;
                }
            }
            protected override void Clean()
            {
                base.Clean();
                clear();
            }
        }


    }

}

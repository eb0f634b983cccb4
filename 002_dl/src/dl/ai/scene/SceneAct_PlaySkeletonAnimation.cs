/*
 * Shows a Spine skeleton prefab inside a UI panel and finishes either after a fixed duration or
 * after the animation has looped a set number of times. OnStart opens the panel and creates a
 * coroutine, which OnUpdate advances on each update while the node is running. The coroutine loads
 * the prefab, waits for the panel's mediator to become active, parents a pooled instance under it
 * and starts the animation. When duration is zero or less, completion comes from the Spine
 * Complete callback instead, which counts loops in the run's context.
 */
namespace dl.ai.scene
{
    using game.ai.scenetree;
    using pure.behavior;
    using pure.database.tree;
    using pure.ticker;
    using pure.assetdb;
    using game.mediator;
    using Spine.Unity;
    using Spine;
    using UnityEngine;
    using pure.utils.memory;
    using AnimationState = Spine.AnimationState;


    public sealed class SceneAct_PlaySkeletonAnimation : SceneActBase
    {
        private sealed class Context : BTContext
        {
            internal MediatorCore mediator;
            internal System.Collections.IEnumerator process;
            internal GameObject instance;
            internal SkeletonGraphic sg;
            internal AnimationState.TrackEntryDelegate complete;
            internal int loopCount;

            /// <summary>
            /// Hides the opened panel, drops the run's Complete handler and loop count and returns the
            /// instance to the pool. Clean calls it, so all are released however the run ended.
            /// </summary>
            private void clear()
            {
                process = null;
                loopCount = 0;
                if (sg)
                {
                    sg.AnimationState.Complete -= complete;
                    sg = null;
                }

                if (mediator != null)
                {
                    mediator.Hide(null);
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
        
        public string prefab;
        public float duration;
        public string panel;
        public int loopTime;
        public string animName;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var context = GetContext<Context>(input);
            context.status = CompStatus.RUNING;
            // An empty panel name falls back to "EmptyPanel_Main".
            string fixPanel = string.IsNullOrEmpty(panel) ? "EmptyPanel_Main" : panel;
            context.mediator = PanelManager.Open(fixPanel);
            context.process = process(context);
        }

        private System.Collections.IEnumerator process(Context ctx )
        {
            if (string.IsNullOrEmpty(prefab))
            {
                ctx.status = CompStatus.COMPLETE;
                yield break;
            }
            var loader = new pure.assetdb.PrefabLoader();
            var e = loader.Load(prefab, AssetLife.SceneLife);
            while (e.MoveNext())
            {
                yield return null;
            }

            if (!loader.prefab)
            {
                ctx.status = CompStatus.COMPLETE;
                yield break;
            }

            // Parenting waits until the mediator is active, so the instance is placed under a live
            // panel transform.
            while (!ctx.mediator.active)
            {
                yield return null;
            }

            ctx.instance = GameObjectPool.Get(loader.prefab, LifeMode.SceneLife);
            // Passing false keeps the prefab's local position, rotation and scale, so its layout
            // is relative to the panel.
            ctx.instance.transform.SetParent(ctx.mediator.transform, false);
            GameObjectUtils.SetActive(ctx.instance, true);
            try_play_animation(ctx);
            // Example: with duration 3, the run ends about 3 s after playback starts, and track 0
            // is cleared with no mix.
            if (duration > 0)
            {
                double now = SystemTime.GetTime();
                while (SystemTime.GetTime() - now <= duration)
                {
                    yield return null;
                }
                ctx.sg.AnimationState.SetEmptyAnimation(0, 0);
                ctx.status = CompStatus.COMPLETE;
            }
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.RUNING)
            {
                if (ctx.process != null && !ctx.process.MoveNext())
                {
                    ctx.process = null;
                }
            }

            return ctx.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Running;
        }

        /// <summary>
        /// Fires at the end of every loop because the animation is set to loop. Example: with
        /// loopTime 2, the run ends on the second completion of its own instance.
        /// </summary>
        private void animationCompelete(Context ctx, TrackEntry track)
        {
            ctx.loopCount++;
            if (ctx.loopCount >= loopTime)
            {
                ctx.sg.AnimationState.SetEmptyAnimation(track.TrackIndex, track.MixDuration);
                ctx.status = CompStatus.COMPLETE;
            }  
        }

        private void try_play_animation(Context ctx)
        {
            ctx.sg = ctx.instance.GetComponent<SkeletonGraphic>();
            if (!ctx.sg)
            {
                return;
            }
            // The handler is bound to this run and clear removes it, so a pooled instance that
            // comes back on a later run reports only to that run.
            ctx.complete = track => animationCompelete(ctx, track);
            ctx.sg.AnimationState.Complete += ctx.complete;
            ctx.sg.AnimationState.SetAnimation(0, animName, true);
        }
    }
}

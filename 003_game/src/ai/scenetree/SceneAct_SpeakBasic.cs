/*
 * Shows a series of speech bubbles, taken from the node's SceneAct_Bubble children, one after
 * another on the host or on the scene's follow target. OnStart filters the children by hero id
 * into a pooled list, shuffles it when the order is random, and subscribes process_next to the
 * runner's processNext event. speak removes the previous bubble, attaches the next one and
 * schedules the one after it at the bubble's duration plus a random gap. A bubble advances when
 * duetime passes in OnUpdate or when processNext fires. The listener is removed once the list runs
 * out, or on stop.
 */
using System.Collections.Generic;
using game.ai.entity;
using game.lua;
using game.manager;
using pure.behavior;
using pure.database;
using pure.database.tree;
using pure.ticker;
using pure.utils.memory;
using UnityEngine;

namespace game.ai.scenetree
{
    public sealed class SceneAct_SpeakBasic : SceneActBase
    {
        public SpeakOrder order;
        /// <summary>
        /// Extra gap after each bubble's duration, lerped between x and y by a system random
        /// sample.
        /// </summary>
        public Vector2 interval;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (input.mode == ProcessMode.Quick) {
                ctx.status = CompStatus.COMPLETE;
                return;
            }
            // The pooled list is taken once per context and reused by clearing; Clean returns it
            // to the pool.
            if (ctx.contents == null) {
                ctx.contents = ListPool<SceneAct_Bubble>.Get();
            } else {
                ctx.contents.Clear();
            }
            for (int i = 0; i < numChildren; i++) {
                var com = GetChildAt(i) as SceneAct_Bubble;
                if (com != null) {
                    // A heroId of -1 keeps the bubble for every hero; any other value must match
                    // the current hero id.
                    if (com.heroId == -1 || com.heroId == BridgeCallEntity.heroId) {
                        ctx.contents.Add(com);
                    }
                }
            }
            if (ctx.contents.Count == 0) {
                ctx.status = CompStatus.COMPLETE;
                ctx.duetime = 0;
                return;
            }
            if (order == SpeakOrder.Random) {
                ArrayUtils.Shuffle(ctx.contents);
            }
            // Due at once, so the first bubble shows on the first update.
            ctx.duetime = input.now;
            ctx.index = 0;
            ctx.status = CompStatus.RUNING;
            // Whenever processNext is raised, the next bubble shows without waiting for duetime.
            input.runner.processNext.AddListener(process_next);
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.RUNING) {
                if (input.mode == ProcessMode.Quick) {
                    ctx.status = CompStatus.COMPLETE;
                }
                if (ctx.status == CompStatus.RUNING && input.now >= ctx.duetime) {
                    speak(input, ctx);
                }
            }
            return ctx.status == CompStatus.RUNING ? BehaviorStatus.Running : BehaviorStatus.Success;
        }

        private void process_next(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            speak(input, ctx);
        }

        private void speak(SceneInput input, Context ctx)
        {
            ctx.RemoveBubble();
            // The call after the last bubble only removes that bubble and finishes, so the last
            // bubble stays up for its full time.
            if (ctx.index >= ctx.contents.Count) {
                input.runner.processNext.RemoveListener(process_next);
                ctx.status = CompStatus.COMPLETE;
                return;
            }
            var bub = ctx.contents[ctx.index];
            // When the entity is null the bubble is not shown, but its time is still spent and the
            // index still advances.
            ctx.entity = bub.forHost ? SceneCenter.followTarget as IModelEntity : input.host;
            if (ctx.entity != null) {
                // Any SpeakBubble already on the entity is detached first, so only one bubble
                // shows at a time.
                ctx.entity.DetachAll<SpeakBubble>();
                ctx.bubble = bub.GetBubble();
                ctx.entity.Attach(ctx.bubble);
            }
            float time = Mathf.Lerp(interval.x, interval.y, (float)GameTicker.systemRandom.NextDouble());
            // For example, duration 2, interval (1,3) and a sample of 0.5 give a gap of 2, so the
            // next bubble is due 4 after now.
            ctx.duetime = bub.duration + input.now + time;
            ctx.index++;
        }

        protected override void OnStop(SceneInput input, SceneOutput output)
        {
            if (input.runner != null) {
                input.runner.processNext.RemoveListener(process_next);
            }
            GetContext<Context>(input).RemoveBubble();
        }

        private class Context : BTContext
        {
            internal List<SceneAct_Bubble> contents;
            internal double duetime;
            internal int index;
            internal IModelEntity entity;
            internal SpeakBubble bubble;

            /// <summary>
            /// Both fields are cleared even when nothing was attached, so a second call does
            /// nothing.
            /// </summary>
            internal void RemoveBubble()
            {
                if (bubble != null && entity != null) {
                    entity.Detach(bubble);
                }
                entity = null;
                bubble = null;
            }

            protected override void Clean()
            {
                base.Clean();
                RemoveBubble();
                if (contents != null) {
                    ListPool<SceneAct_Bubble>.Release(contents);
                    contents = null;
                }
            }
        }
    }
}

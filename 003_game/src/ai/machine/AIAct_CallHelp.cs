/*
 * Behavior action in which an NPC calls nearby idle NPCs for help and then moves on to its task's
 * follow-up. OnStart requires an Aux_Npc whose next task is a call-help task. If a CallHelp scene
 * act tree exists, it plays that first and sends the help messages when the tree completes;
 * otherwise it sends them at once. OnUpdate ticks the scene runner and polls the sent messages.
 * When no message is still Idle, goto_investigate makes the task's source the npc's next task and
 * completes the action.
 */
using System;
using game.ai.entity;
using game.ai.personality.message;
using game.ai.personality.task;
using game.ai.scenetree;
using game.manager;
using game.mono.data;
using game.mono.range;
using game.physic;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;
using pure.utils.memory;

namespace game.ai.machine
{
    public sealed class AIAct_CallHelp : CpxAction
    {
        private sealed class Context : RpxContext
        {
            internal Aux_Npc npc;
            internal NpcTask_CallHelp task;
            internal Message_Help[] messages;
            internal SourceScene action;
            internal SceneActRunner_Normal runner;

            protected override void Clean()
            {
                if (runner != null)
                {
                    runner.Exit();
                    runner = null;
                }

                messages = null;
                task = null;
                action = null;
            }
        }

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            var model = input.GetEntity<IModelEntity>();
            ctx.npc = model.data as Aux_Npc;
            // A missing Aux_Npc or call-help task counts as a setup error and throws, instead of
            // returning a failure status.
            if (ctx.npc == null) throw new Exception(string.Format("{0} Aux_Npc Lost", model.name));
            ctx.task = ctx.npc.nextTask as NpcTask_CallHelp;
            if (ctx.task == null) throw new Exception("call help task lost");

            if (model.actionCollection.TryGet(ActionType.CallHelp, ActionPhase.Normal, out ctx.action) &&
                ctx.action.root is not null)
            {
                var act = ctx.action.root;
                if (act is null) throw new Exception("scene act tree lost");
                ctx.runner = new SceneActRunner_Normal(act);
                ctx.runner.SetEntity(model);
                // When the scene act finishes, the runner is exited, help is called, and the
                // status follows whether any help message was sent.
                ctx.runner.completeEvent.AddListener(_ =>
                {
                    remove_tree(ctx);
                    ctx.status = call_help(ctx, model) ? CompStatus.RUNING : CompStatus.COMPLETE;
                });
                ctx.runner.Enter();
                ctx.status = CompStatus.RUNING;
                return;
            }

            if (call_help(ctx, model))
            {
                ctx.status = CompStatus.RUNING;
                return;
            }

            // With no tree and nobody in range, the action switches to the follow-up task and
            // completes within OnStart itself.
            goto_investigate(ctx, model);
        }

        static void remove_tree(Context ctx)
        {
            if (ctx.runner != null)
            {
                ctx.runner.Exit();
                ctx.runner = null;
            }
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            var model = input.GetEntity<IModelEntity>();
            movenext(ctx, model, input.now);
            return ctx.status.Get();
        }

        static void movenext(Context ctx, IModelEntity model, double now)
        {
            if (ctx.status != CompStatus.RUNING) return;
            ctx.runner?.Tick(now);

            // messages stays null while the scene tree is still playing, so polling only begins
            // after call_help has sent something.
            if (ctx.messages == null) return;

            // The call is done once no message is still Idle. For example, three messages with one
            // still Idle keep the action RUNING.
            var finished = true;
            foreach (var msg in ctx.messages)
                if (msg.status == MessageEvent.Status.Idle)
                {
                    finished = false;
                    break;
                }

            if (finished) goto_investigate(ctx, model);
        }

        /// <summary>
        /// Quadtree filter that accepts only other active NPCs in Idle or IdleSelected mode that
        /// lie within the caller's call-help range.
        /// </summary>
        private struct aoi_filter : IAOIPredicator<IModelEntity>
        {
            IModelEntity _me;
            Range_Npc _range;

            internal aoi_filter(IModelEntity me, Range_Npc range)
            {
                _me = me;
                _range = range;
            }

            public bool Check(IModelEntity en)
            {
                if (!en.active || en == _me) return false;
                if ((en.entityType & EntityType.Npc) == 0) return false;
                if (en.mode != ActionMode.Idle && en.mode != ActionMode.IdleSelected) return false;
                return _range.InRange(en.position, _me.position);
            }
        }

        static bool call_help(Context ctx, IModelEntity model)
        {
            // Cleared first, so a call that finds no one leaves messages null, which the return
            // value reports as false.
            ctx.messages = null;
            var aoi = SceneCenter.aoi;
            if (aoi == null) return false;
            // The pooled list is disposed when the method ends, so receivers are copied into the
            // messages array before then.
            using var recycleList = new RecycleListVO<IModelEntity>();
            var list = recycleList.list;
            if (!ctx.npc.TryGetRange(NpcRangeUsage.CallHelp, out var range))
                throw new Exception("no callhelp range setting found");
            // The rectangle gives a coarse area query; the filter then applies the exact range
            // test to each candidate.
            var rect = range.GetQTreeDetectRect(model.position);
            var predicator = new aoi_filter(model, range);
            aoi.GetObjectInArea(rect, list, predicator);
            if (list.Count > 0)
            {
                var messages = new Message_Help[list.Count];
                var task = ctx.task;
                for (var i = 0; i < messages.Length; ++i)
                {
                    // Each receiver gets its own message carrying the task's wanted value, and
                    // Notify sends it immediately.
                    var msg = new Message_Help() { caller = model, receiver = list[i], wanted = task.wanted };
                    messages[i] = msg;
                    msg.Notify();
                }

                ctx.messages = messages;
            }

            return ctx.messages != null;
        }

        static void goto_investigate(Context ctx, IModelEntity model)
        {
            // The call-help task's source becomes the next task, and the entity's mode is set to
            // that task's type.
            var destiny = ctx.task.source;
            ctx.npc.nextTask = destiny;
            model.mode = destiny.type;
            ctx.status = pure.database.tree.CompStatus.COMPLETE;
        }
    }
}

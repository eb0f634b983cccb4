/*
 * Searches for a wanted target by walking from point to point inside the NPC's Investigate range.
 * Each tick advances the current walk and, once it is done, counts it and picks the next point
 * until task.count walks are finished. The sight check runs every tick regardless of walking, and
 * seeing the target at any time replaces the next task with an attack.
 */
using System;
using game.ai.entity;
using game.ai.personality;
using game.ai.personality.task;
using game.ai.runner;
using game.mono.range;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine;
using pure.stateMachine.machine;
using UnityEngine;

namespace game.ai.machine
{
    public class AIAct_Investage : CpxAction
    {
        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            ctx.Start(input.GetEntity<IModelEntity>());
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            ctx.Tick(input.now);
            return ctx.status.Get();
        }

        private class Context : RpxContext
        {
            private Aux_Npc                        _npc;
            private GotoPositionRunner_RVO         _runner;
            private NpcTask_Investigate            _task;
            /// <summary>
            /// Number of finished walks, compared against _task.count in move_next.
            /// </summary>
            private int                            _count;
            private Range_Npc                      _range;
            private IModelEntity                   _model;

            internal void Start(IModelEntity model)
            {
                _model = model;
                _npc = model.data as Aux_Npc;
                if (_npc == null) { throw new Exception($"{model.name} Aux_Npc Lost"); }

                _task = _npc.nextTask  as NpcTask_Investigate;
                _count = 0;

                // A missing Investigate range is a setup error, so it throws instead of failing
                // quietly.
                if (!_npc.TryGetRange(NpcRangeUsage.Investigate, out _range))
                {
                    throw new Exception($"{model.name} No investigate range setting found");
               }

                status = CompStatus.RUNING;
                move_next();
            }

            internal void Tick(double now)
            {
                if (status == CompStatus.RUNING)
                {
                    if (_runner != null)
                    {
                        _runner.Tick(now);
                        // With task.count 3, the third finished walk brings _count to 3 and
                        // move_next ends the node with Success.
                        if (_runner.Done)
                        {
                            _count++;
                            move_next();
                        }
                    }

                    // Spotting the wanted target overrides the search even in the middle of a
                    // walk. The node hands over an attack task and switches the mode to the attack
                    // task's type.
                    if (_npc.sight.InSight(_model, _task.wanted, SightWork.CanSee))
                    {
                        var task = new NpcTask_Attack { target = _task.wanted };

                        _npc.nextTask = task;
                        _model.mode = task.type;
                        status = CompStatus.COMPLETE;
                    }
                }
            }

            private void remove_runner()
            {
                if (_runner != null)
                {
                    _runner.Exit();
                    _runner = null;
                }
            }

            private void move_next()
            {
                remove_runner();
                if (_count >= _task.count)
                {
                    status = CompStatus.COMPLETE;
                    return;
                }

                // The first destination is the task's location when _count is zero; later ones are
                // random points from the range, chosen relative to where the model stands.
                var dest = _count == 0 ? _task.location : _range.GetRandomPosition(_model.position);

                _runner = GotoPositionRunner_RVO.Get();
                _runner.Set(_model, dest);
                _runner.Enter();
            }

            protected override void Clean()
            {
                remove_runner();
            }
        }
    }
}

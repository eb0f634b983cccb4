/*
 * Makes this character walk to nearby alarm receivers one at a time and alert them until one
 * accepts. Start collects every other valid entity that has a ReceiveAlarm think and sorts them
 * with the shared distance comparer. For each candidate, a ChaseRunner brings the caller within
 * threshold, an optional CallPolice act tree plays, and a Message_Alarm is sent. The Goto, Play
 * and Wait phases then track that one candidate. An acceptance ends the node with Success, while a
 * refusal, failed notify or inactive receiver moves on. Running out of candidates or task.count
 * also ends with Success.
 */
using System;
using System.Collections.Generic;
using game.ai.entity;
using game.ai.personality;
using game.ai.personality.message;
using game.ai.personality.task;
using game.ai.runner;
using game.ai.scenetree;
using game.manager;
using game.mono.data;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine;
using pure.stateMachine.machine;
using UnityEngine;

namespace game.ai.machine
{
    public class AIAct_CallPolice : CpxAction
    {
        /// <summary>
        /// Passed to the ChaseRunner along with threshold; this class never reads it itself.
        /// </summary>
        public float interval;
        /// <summary>
        /// Arrival distance, used for the instant-send check, the Goto exit test and IsArrive.
        /// </summary>
        public float threshold;

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            ctx.Start(input.GetEntity<IModelEntity>(), this);
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            var ctx = GetContext<Context>(input);
            ctx.Tick(input.now);
            return ctx.status.Get();
        }

        private class Context : RpxContext, IArriveDeterminat, IDestinyCaculator
        {
            private readonly List<IModelEntity> _agents = new List<IModelEntity>();
            private         ChaseRunner         _runner;
            private         NpcTask_CallPolice  _task;
            private         Phase               _phase;
            private         Aux_Npc             _npc;
            /// <summary>
            /// Index into _agents of the receiver being handled; it only grows during one run.
            /// </summary>
            private         int                 _agentIndex;
            private         Message_Alarm       _message;
            private         IModelEntity        _current;
            private         SceneActRunner_Normal _act;
            private         IModelEntity        _model;
            private         AIAct_CallPolice    _cpx;

            internal void Start(IModelEntity model, AIAct_CallPolice c)
            {
                _model = model;
                _cpx   = c;
                _npc   = model.data as Aux_Npc;
                if (_npc == null) { throw new Exception($"{model.name} Aux_Npc Lost"); }
                _task = _npc.nextTask as NpcTask_CallPolice;
                if (_task == null) { throw new Exception("call police task losted"); }

                // find_agent fills _agents; an empty list means nobody can be alerted, so the node
                // succeeds at once without moving.
                find_agent();
                if (_agents.Count > 0)
                {
                    _agentIndex = 0;
                    move_to_next();
                    status = CompStatus.RUNING;
                }
                else
                {
                    status = CompStatus.COMPLETE;
                }
            }

            private void find_agent()
            {
                _agents.Clear();
                EntityManager.Foreach<IModelEntity>(a =>
                {
                    // The caller itself is skipped so it never alerts itself.
                    if (ReferenceEquals(a, _model)) { return; }
                    if (is_invalid(a)) { return; }
                    // Only entities that can think in the ReceiveAlarm phase are kept.
                    if (!a.thinkCollection.Contains(ThinkPhase.ReceiveAlarm)) { return; }
                    _agents.Add(a);
                });

                // The comparer is static and shared, so its pos must be set to this caller's
                // position right before every sort.
                if (_agents.Count > 1)
                {
                    s_compare.pos = _model.position;
                    _agents.Sort(s_compare);
                }
            }

            private void move_to_next()
            {
                remove_runner();
                while (true)
                {
                    // Two limits end the search, and both count skipped receivers. With 5 agents
                    // and task.count 2, only indices 0 and 1 are tried; after both refuse, index 2
                    // gives Success even though nobody accepted.
                    if (_agentIndex >= _agents.Count || _agentIndex >= _task.count)
                    {
                        status = CompStatus.COMPLETE;
                        return;
                    }

                    _current = _agents[_agentIndex];
                    // Agents may have turned inactive or busy since collection, so each one is
                    // re-checked here and skipped if invalid.
                    if (!is_invalid(_current)) { break; }

                    _agentIndex++;
                }

                // A receiver already within threshold (inclusive here) is messaged without
                // chasing. A failed notify can then call back into move_to_next, a recursion that
                // is bounded by the agent count.
                if (_current.DistanceTo(_model) <= _cpx.threshold)
                {
                    send_message();
                    return;
                }

                // The context is its own destination calculator and arrival check, so the chase
                // follows the receiver's live position.
                _runner = ChaseRunner.Get()
                                     .Set(_model, _current)
                                     .SetDestinyCalculator(this)
                                     .SetReachCheck(this)
                                     .Set(_cpx.interval, _cpx.threshold, true);
                _runner.Enter();
                _phase = Phase.Goto;
            }

            internal void Tick(double now)
            {
                if (status != CompStatus.RUNING) { return; }

                // Any phase change made during this call only takes effect on the next Tick.
                switch (_phase)
                {
                    case Phase.Goto:
                        // If the receiver became inactive or busy during the chase, it is dropped
                        // and the next one is tried.
                        if (is_invalid(_current))
                        {
                            _agentIndex++;
                            move_to_next();
                            return;
                        }

                        _runner.Tick(now);
                        // Here arrival means strictly closer than threshold, unlike the inclusive
                        // test in move_to_next. A missing CallPolice tree sends the message
                        // straight away.
                        if (_runner.Done || _model.DistanceTo(_current) < _cpx.threshold)
                        {
                            if (!play()) { send_message(); }
                        }

                        break;
                    // The Play phase only advances the tree; it leaves through on_tree_done, which
                    // sends the message.
                    case Phase.Play:
                        if (_act != null) { _act.Tick(now); }

                        break;
                    case Phase.Wait:
                        // While waiting, only activity is checked, not the mode test from
                        // is_invalid.
                        if (!_current.active)
                        {
                            _agentIndex++;
                            move_to_next();
                            return;
                        }

                        switch (_message.status)
                        {
                            case MessageEvent.Status.Idle:   break;
                            case MessageEvent.Status.Accept: status = CompStatus.COMPLETE; break;
                            case MessageEvent.Status.Deny:
                                _agentIndex++;
                                move_to_next();
                                break;
                            default: throw new ArgumentOutOfRangeException();
                        }

                        break;
                    default: throw new ArgumentOutOfRangeException();
                }
            }

            /// <summary>
            /// This succeeds only when a CallPolice Normal tree with a root exists; otherwise the
            /// caller falls back to sending directly.
            /// </summary>
            private bool play()
            {
                SourceScene s;
                if (!_model.actionCollection.TryGet(ActionType.CallPolice, ActionPhase.Normal, out s) || s.root == null)
                { return false; }

                _phase = Phase.Play;
                _act   = new SceneActRunner_Normal(s.root);
                _act.SetEntity(_model);
                _act.completeEvent.AddListener(on_tree_done);
                _act.Enter();

                return true;
            }

            private void on_tree_done(SceneActRunnerBase r)
            {
                remove_tree();
                send_message();
            }

            private void remove_tree()
            {
                if (_act == null) { return; }
                _act.Exit();
                _act = null;
            }

            private void remove_runner()
            {
                if (_runner == null) { return; }

                _runner.Exit();
                _runner = null;
            }

            /// <summary>
            /// The chase runner is released first so no chase runs while the caller waits for a
            /// reply.
            /// </summary>
            private void send_message()
            {
                remove_runner();

                _message = new Message_Alarm
                           {
                               caller      = _model
                             , location    = _task.location
                             , receiver    = _current
                           };

                // Notify returning false counts like a refusal and moves to the next agent.
                if (_message.Notify())
                {
                    _phase = Phase.Wait;
                    return;
                }

                _agentIndex++;
                move_to_next();
            }

            /// <summary>
            /// Puts every field used by a run back to its start value, so a pooled context can be
            /// reused.
            /// </summary>
            private void clear()
            {
                remove_runner();
                remove_tree();
                _message = null;
                _agents.Clear();
                _agentIndex = 0;
                _task       = null;
                _npc        = null;
                _phase      = Phase.Goto;
                _model      = null;
                _cpx        = null;
            }

            protected override void Clean()
            {
                base.Clean();
                clear();
            }

            /// <summary>
            /// Busy agents count as invalid: any mode other than None, Idle or IdleSelected excludes
            /// them, as do null and inactive ones.
            /// </summary>
            private static bool is_invalid(IModelEntity agent)
            {
                if (agent == null || !agent.active) { return true; }

                return agent.mode != ActionMode.None && agent.mode != ActionMode.Idle
                    && agent.mode != ActionMode.IdleSelected;
            }

            public bool IsArrive() { return _model.DistanceTo(_current) < _cpx.threshold; }
            void IArriveDeterminat.PathDestiniy(Vector3 dst) { }
            /// <summary>
            /// Called on each chase retry; it returns the receiver's current position so a moving
            /// receiver is followed.
            /// </summary>
            public Vector3 Caculate(ChaseRetry retry) { return _current.position; }
        }

        private static readonly DistanceComprare s_compare = new DistanceComprare ();

        private enum Phase
        {
            Goto,
            Play,
            Wait
        }
    }
}

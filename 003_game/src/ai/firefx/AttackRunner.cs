/*
 * Runs one attack's visual effects for a single entity. Once the attack's assets are loaded,
 * either at once or by a coroutine stepped from Tick, it picks one fire point and starts an
 * FxFireRunner for every entry in the VO's effect list. Tick then advances those runners and drops
 * finished ones until none remain and Done is set. If one runner allows a break and the entity
 * already has a next attack queued, it cuts them all short. SetEntity and SetVO must be called
 * before Enter. Exit, Dispose and the finalizer share one guarded cleanup that returns the pooled
 * list and, except from the finalizer, restores the entity's animator speed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using game.ai.entity;
using game.ai.machine.vo;
using game.asset;
using game.lua;
using pure.assetdb;
using pure.ticker;
using pure.utils.debug;
using pure.utils.mathTools;
using pure.utils.memory;
using UnityEngine;
using Object = UnityEngine.Object;

namespace game.ai.firefx
{
    public class AttackRunner : IRunner, ITicker, IDisposable
    {
        public bool Done { get; private set; }

        private IModelEntity _entity;
        private AttackVO _vo;
        private IEnumerator _process;
        /// <summary>
        /// Taken from a pool; clear returns it and sets the field to null, so nothing may use it
        /// after disposal.
        /// </summary>
        private List<IFireFxControl> _fxlist = ListPool<IFireFxControl>.Get();

        public AttackRunner SetEntity(IModelEntity val)
        {
            _entity = val;
            return this;
        }

        public AttackRunner SetVO(AttackVO vo)
        {
            _vo = vo;
            return this;
        }
        
        /// <summary>
        /// With the Synchronous2 load method the assets are read in place and the effects start
        /// inside this call. Otherwise the loading coroutine is only stored here, and its body
        /// first runs when Tick steps it.
        /// </summary>
        public void Enter()
        {
            if (AnimatorManager.loadMethod == AssetLoadMethod.Read)
            {
                new AttackPreloader(_entity, _vo).Read();
                start();
            }
            else
            {
                _process = begin();
            }
        }

        private IEnumerator begin()
        {
            var process = new AttackPreloader(_entity, _vo).Load();
            // Yields one frame at a time; each Tick steps this loop once until the preload reports
            // done.
            while (!process.isDone)
            {
                yield return null;
            }

            start();
        }

        private void start()
        {

            // Every effect of this attack shares the same fire point, computed once before any
            // runner is created.
            var targetPos = get_fire_pos();
            var now = _entity.time.time;
            BridgeSkillUtils.StartFire(_entity.id, _vo.source, now);
            var hlist = _vo.fxlist;
            for (int i = 0; i < hlist.Count; ++i)
            {
                var h = hlist[i];
                var fx = new FxFireRunner(_entity, h)
                    {targetPos = targetPos};
                _fxlist.Add(fx);
                // The index tells each runner which entry of the VO's effect list it plays.
                fx.SetVO(_vo, i).Enter();
            }
        }

        /// <summary>
        /// Example with FacePosition, maxRange 0.5 and no usable target: the point is one unit
        /// ahead of the entity, because Mathf.Max raises the range to 1.
        /// </summary>
        private Vector3 get_fire_pos()
        {
            if (tryget_position_on_target(out var targetPos))
                return targetPos;
            switch (_vo.type)
            {
                case FireLocation.Target:
                    targetPos = _entity.position
                                + VectorMath.Rotate(Vector3.forward, _entity.orientation) * Mathf.Max(_vo.maxRange, 1);
                    break;
                case FireLocation.AssignPosition:
                    targetPos = _vo.position;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Also covers an AssignPosition VO whose position was left at the origin: it falls
            // back to the point ahead of the entity.
            if (targetPos == Vector3.zero)
            {
                targetPos = _entity.position
                            + VectorMath.Rotate(Vector3.forward, _entity.orientation) * Mathf.Max(_vo.maxRange, 1);
            }

            return targetPos;
        }

        /// <summary>
        /// Only a FacePosition attack aims at its target, and only when the target is active and
        /// not behind the entity. Example: facing +z with the target 3 units along -z gives a dot
        /// of -3, so the caller uses the point ahead instead.
        /// </summary>
        private bool tryget_position_on_target(out Vector3 pos)
        {
            pos = Vector3.zero;
            if (_vo.type != FireLocation.Target)
                return false;
            var t = _vo.target;
            if (t == null || !t.active)
                return false;
            var v = VectorMath.Rotate(Vector3.forward, _entity.orientation);
            var tp = t.position;
            var off = tp - _entity.position;
            var dot = VectorMath.Dot(v, off);
            if (dot < 0)
                return false;
            pos = tp;
            return true;
        }


        public void Tick(double now)
        {
            // Steps the loading coroutine; when it ends the effects have started, and ticking goes
            // on in this same call.
            if (_process != null && (_disposed || !_process.MoveNext()))
            {
                _process = null;
            }

            if (_process != null)
            {
                return;
            }

            if (Done || _disposed)
                return;
            var fxlist = _fxlist;
            var breakalbe = false;
            for (int i = 0; i < fxlist.Count; ++i)
            {
                var fx = fxlist[i];
                if (!fx.isDisposed)
                    fx.Tick(now);
                // A runner's tick can end this attack runner, which nulls the list and the entity,
                // so the loop must stop at once.
                if (_disposed)
                    return;
                if (fx.breakale)
                {
                    breakalbe = true;
                }
            }

            // Breaking disposes every effect and empties the list, so Done is set below on this
            // same tick and the queued attack can take over.
            if (breakalbe && _entity.attackCollection.next != null)
            {
                for (int i = 0; i < fxlist.Count; ++i)
                {
                    fxlist[i].Dispose();
                }

                fxlist.Clear();
            }

            // Walks backward so that RemoveAt does not shift entries that have not been checked
            // yet.
            for (int i = fxlist.Count - 1; i >= 0; --i)
            {
                if (fxlist[i].Done)
                {
                    fxlist[i].Dispose();
                    fxlist.RemoveAt(i);
                }
            }

            if (fxlist.Count == 0)
            {
                Done = true;
            }
        }

        bool _disposed;

        /// <summary>
        /// Runs once because of the _disposed guard. With disposing false, as from the finalizer,
        /// it skips the bridge, animator and antiHit calls and only returns the pooled list.
        /// </summary>
        private void clear(bool disposing)
        {
            if (_disposed)
                return;
            _disposed = true;
            if (disposing)
            {
                if (_fxlist != null)
                {
                    for (int i = 0; i < _fxlist.Count; ++i)
                    {
                        _fxlist[i].Dispose();
                    }

                    _fxlist.Clear();
                }

                // Reports the fire as finished, forces the animator speed back to 1 and removes
                // this attack's antiHit entry, keyed by the VO uuid.
                BridgeSkillUtils.OnFireDone(_entity.id, _vo.source);
                new AnimatorSpeedJob().Call(_entity, 1);
                _entity.antiHit.Remove(_vo.uuid);
            }

            if (_fxlist != null)
            {
                ListPool<IFireFxControl>.Release(_fxlist);
                _fxlist = null;
            }

            _entity = null;
        }

        public void Exit()
        {
            clear(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Pausing and resuming do nothing here; the effect runners are not paused through this
        /// class.
        /// </summary>
        public void Pause()
        {
        }

        public void Resume()
        {
        }

        ~AttackRunner()
        {
            clear(false);
        }


        public void Dispose()
        {
            Exit();
        }
    }
}

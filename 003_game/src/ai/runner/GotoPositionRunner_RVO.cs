/*
 * Moves one entity to a fixed position. Enter starts goto_destiny, which waits for an asynchronous
 * path search and then builds a PathRunner_RVO for the found path. Tick steps that coroutine and
 * then the path runner until the runner is done. A failed search marks the runner complete without
 * moving the entity.
 */
using System.Collections;
using game.ai.auxliliary;
using game.ai.entity;
using game.mono.data;
using pure.database.tree;
using pure.ticker;
using pure.utils.animation;
using UnityEngine;

namespace game.ai.runner
{
    public class GotoPositionRunner_RVO:IRunner
    {
        public static GotoPositionRunner_RVO Get()
        {
            return RunnerPool<GotoPositionRunner_RVO>.Get();
        }
        private IModelEntity _entity;
        private Vector3 _destiny;
        private CompStatus _status;
        private SpeedSource _source=new SpeedSource();

        public void Set(IModelEntity entity, Vector3 target)
        {
            _entity = entity;
            _destiny = target;
        }

        public void Enter()
        {
            _enum = goto_destiny(_destiny);
            _status = CompStatus.RUNING;
        }

        public void Tick(double now)
        {
            if (_status == CompStatus.RUNING)
            {
                // The coroutine is dropped once finished. On the tick the search completes, the
                // new path runner is created and ticked in the same call.
                if (_enum!=null)
                {
                    if (!_enum.MoveNext())
                    {
                        _enum = null;
                    }
                }
                if (_runner!=null)
                {
                    _runner.Tick(now);
                    if (_runner.Done)
                    {
                        // The path runner is exited and returned to its pool as soon as it is
                        // done, before this runner reports completion.
                        remove_runner();
                        _status = CompStatus.COMPLETE;
                    }
                }
            }
        }

        private PathRunner_RVO _runner;
        private IEnumerator _enum;
        
        
        private IEnumerator goto_destiny(Vector3 dst)
        {
            remove_runner();
            using var finder = new AsyncPath();
            var handler = finder.finder.Find(_entity, dst);
            while (!handler.isDone)
            {
                yield return null;
            }
            if (handler.error)
            {
                handler.Log();
                _status = CompStatus.COMPLETE;
            }
            else
            {
                // The entity's current physics speed becomes the origin of the speed source the
                // path runner reads, and its speed mode is sent to the animator.
                _entity.physic.TryGetSpeed(out var speed);
                _source.origin = speed.speed;
                _source.entity = _entity;
                new AnimatorSetJob().SetInt(_entity, AnimatorType.SpeedMode, speed.speedMode);
                new AnimatorSetJob().SetBool(_entity, AnimatorType.IsRunning, true);
                _runner =PathRunner_RVO.Get();
                _runner.blockAtEnd = false;
                _runner.Set(_entity, _source, handler.path);
                _runner.Enter();
            }
        }

        private void remove_runner()
        {
            if (_runner!=null)
            {
                _runner.Exit();
            }

            _runner = null;
        }
        
        /// <summary>
        /// Exits the path runner, resets the speed source and returns this runner to its pool; Set
        /// must be called again before reuse.
        /// </summary>
        public void Exit()
        {
            remove_runner();
            _source.Reset();
            _enum = null;
            RunnerPool<GotoPositionRunner_RVO>.Release(this);
        }
        public bool Done => _status == CompStatus.COMPLETE;
        public void Pause()
        {
            if(_runner!=null)_runner.Pause();
        }

        public void Resume()
        {
            if(_runner!=null)_runner.Resume();
        }
    }
}

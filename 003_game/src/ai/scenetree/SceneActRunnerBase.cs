/*
 * Runs one scene-act tree on a single model entity, driven by external calls to Tick. SetEntity
 * must come before Enter, because preloading and QuickComplete both read the entity. Enter starts
 * asset preloading, and Tick does nothing else until that finishes. After that, each Tick stores
 * the time on the shared SceneInput and updates the node's direct children; the first Success or
 * Failure, or a set disposeAtEnd, marks the runner done and notifies completeEvent. Exit stops the
 * root, disposes the shared input and output and clears all listeners, so nothing may use the
 * runner after Exit.
 */
using System;
using System.Collections;
using game.ai.entity;
using game.asset;
using game.manager;
using game.mono.mono;
using pure.assetdb;
using pure.behavior;
using pure.scene;
using pure.stateMachine;
using pure.ticker;
using pure.utils.events;
using UnityEngine;
using IEntity = pure.stateMachine.IEntity;

namespace game.ai.scenetree
{
    public abstract class SceneActRunnerBase : IBTRunner, IAuxInternalTick
    {
        /// <summary>
        /// Only the tree update is blocked while paused; a pending preload still advances in Tick.
        /// </summary>
        bool _paused;
        /// <summary>
        /// Equals _root when the whole tree is run; asynchronous preloading happens only in that
        /// case.
        /// </summary>
        BehaviorTree<SceneInput, SceneOutput> _node;

        SceneActRoot _root;
        protected abstract void OnActComplete();
        public IBehaviorInput input => _input;
        public IModelEntity entity { get; private set; }
        public long entityId { get; private set; }
        
        public bool disposable { get; set; }
        public bool Done { get; private set; }
        public int runnerId { get; private set; }

        public int sourceId { get; }
        public string sourceKey { get; }
        public bool disposeAtEnd { get; set; }

        /// <summary>
        /// Runs the whole root tree rather than a subtree.
        /// </summary>
        protected SceneActRunnerBase(SceneActRoot root) : this(root, root)
        {
        }

        public SimpleEvent<SceneActRunnerBase> completeEvent { get; } = new SimpleEvent<SceneActRunnerBase>();
        public SimpleEvent<SceneInput, SceneOutput> processNext { get; } = new SimpleEvent<SceneInput, SceneOutput>();

        /// <summary>
        /// One input/output pair is shared by every child for the runner's life; per-node state
        /// lives in contexts fetched through this input.
        /// </summary>
        SceneInput _input = new SceneInput();
        SceneOutput _output = new SceneOutput();

        /// <summary>
        /// The input receives the root before the null check, so a null root throws only after
        /// those assignments. runnerId stays -1 until SetEntity supplies the entity's runtime id.
        /// </summary>
        protected SceneActRunnerBase(SceneActRoot root, BehaviorTree<SceneInput, SceneOutput> node)
        {
            _root = root;
            _node = node;
            _input.runner = this;
            _input.root = root;
            if (root == null)
            {
                throw new Exception($"root is nil");
            }

            _input.workData = root.GetWorkData();
            runnerId = -1;
            sourceKey = root.treeSourceKey;
            sourceId = root.treeSourceId;
        }

        public SceneActRunnerBase SetPlot(Plot_Dll plot)
        {
            _input.plot = plot;
            return this;
        }

        /// <summary>
        /// input.host is assigned before the type check, so a non-IModelEntity throws with the host
        /// already set to null. disposeAtEnd is reset to false here, so it must be set after
        /// SetEntity to take effect.
        /// </summary>
        public void SetEntity(pure.stateMachine.IEntity val)
        {
            _input.host = val as IModelEntity;

            entity = val as IModelEntity;
            if (entity == null)
            {
                throw new Exception("Entity must be typeof IModelEntity");
            }

            entityId = entity.id;
            disposeAtEnd = false;
            runnerId = val.runtimeId;
        }

        public void Enter()
        {
            OnEnter();
        }

        protected virtual void OnEnter()
        {
            // Synchronous loading calls Read and keeps no coroutine, so the first Tick goes
            // straight to the tree.
            if (AnimatorManager.loadMethod == AssetLoadMethod.Read)
            {
                new SceneActPreloader(entity, _root).Read();
                return;
            }

            // The first step runs here; if preload ends at once, as it does for a subtree runner,
            // no coroutine is kept.
            _anim_process = preload();
            if (!_anim_process.MoveNext())
            {
                _anim_process = null;
            }
        }

        IEnumerator _anim_process;

        /// <summary>
        /// Yields once per Tick until the preloader reports isDone.
        /// </summary>
        IEnumerator preload()
        {
            if (_root != _node)
            {
                yield break;
            }

            var p = new SceneActPreloader(entity, _root).Load();
            while (!p.isDone)
            {
                yield return null;
            }
        }

        public void Tick(double now)
        {
            // The tree update starts on the same Tick in which the coroutine finishes.
            if (_anim_process != null && !_anim_process.MoveNext())
            {
                _anim_process = null;
            }

            if (_anim_process != null)
            {
                return;
            }
            
            if (_paused)
            {
                return;
            }
            
            _input.now = now;

            // Any non-Running result ends the runner, and so does disposeAtEnd even while children
            // still run. The finally block makes OnActComplete and listener removal happen even if
            // a listener throws, and removing the listeners keeps a later Tick from notifying them
            // again.
            if (update_node(_node, _input, _output) != BehaviorStatus.Running || disposeAtEnd)
            {
                Done = true;
                disposable = true;
                try
                {
                    completeEvent.Invoke(this);
                }
                finally
                {
                    OnActComplete();
                    completeEvent.RemoveAllListeners();
                }
            }
        }

        public void ProcessNext()
        {
            if (_input == null)
            {
                return;
            }

            processNext.Invoke(_input, _output);
        }

        //完全强制播放完成
        public void QuickComplete()
        {
            if (_input == null)
            {
                return;
            }

            // The mode stays set on the shared input, and the immediate Tick lets each child end
            // itself. If preloading is pending or the runner is paused, that Tick returns early
            // and the tree completes on a later Tick.
            _input.mode = ProcessMode.Quick;
            Tick(entity.time.time);
        }

        /// <summary>
        /// Only direct children are visited, in index order, and disabled or Ended children are
        /// skipped. The first Success or Failure stops the pass, so later children are not updated
        /// that tick. When every child is disabled or Ended, the result is still Running.
        /// </summary>
        static BehaviorStatus update_node(BehaviorTree<SceneInput, SceneOutput> node, SceneInput input,
            SceneOutput output)
        {
            for (int i = 0, imax = node.numChildren; i < imax; i++)
            {
                var child = node.GetChildAt(i);
                if (child.enabled && child.GetStatus(input) != pure.database.tree.CompStatus.COMPLETE)
                {
                    var ret = child.Update(input, output);
                    switch (ret)
                    {
                        case BehaviorStatus.Running:
                            break;
                        case BehaviorStatus.Success:
                        case BehaviorStatus.Failure:
                            return ret;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }

            return BehaviorStatus.Running;
        }

        protected virtual void OnExit()
        {
        }

        /// <summary>
        /// OnExit runs first, while the root, input and entity are still set. Nulling _input
        /// afterwards makes ProcessNext and QuickComplete return without doing anything.
        /// </summary>
        public void Exit()
        {
            OnExit();
            if (_root != null && _input != null && _output != null)
            {
                _root.Stop(_input, _output);
            }

            if (_input != null)
            {
                _input.Dispose();
            }

            if (_output != null)
            {
                _output.Dispose();
            }

            _root = null;
            _input = null;
            _output = null;
            entity = null;

            Done = true;
            disposable = true;
            processNext.RemoveAllListeners();
            completeEvent.RemoveAllListeners();
        }

        /// <summary>
        /// Pause and Resume are forwarded to direct children only, each with the shared input and
        /// output.
        /// </summary>
        public void Pause()
        {
            _paused = true;
            for (int i = 0; i < _node.numChildren; i++)
            {
                var child = _node.GetChildAt(i);
                child.Pause(_input, _output);
            }
        }

        public void Resume()
        {
            _paused = false;
            for (int i = 0; i < _node.numChildren; i++)
            {
                var child = _node.GetChildAt(i);
                child.Resume(_input, _output);
            }
        }
    }
}

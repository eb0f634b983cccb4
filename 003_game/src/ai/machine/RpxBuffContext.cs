/*
 * Base for buff-driven action contexts: the action runs while the model's buffMode flags include
 * the subclass's mode, and ends with OK once they do not. If the buff collection supplies a source
 * for the mode, that source's behaviour tree runs through a SceneActRunner_Normal. The subclass
 * hooks OnBuffEnter and UpdateBuff run only when there is no tree or when the source's update mode
 * is WithDefault.
 */
using game.ai.auxliliary;
using game.ai.client;
using game.ai.entity;
using game.mono.data;
using game.ai.scenetree;
using pure.database.tree;
using pure.stateMachine;
using pure.stateMachine.machine;

namespace game.ai.machine {
    public abstract class RpxBuffContext : RpxContext {
        protected IModelEntity model { get; private set; }
        SceneActRunner_Normal _runner;
        SourceBuff _source;
        protected abstract BuffControlMode buffMode { get; }
        protected abstract void OnBuffEnter();
        protected abstract void UpdateBuff(double now);
        protected abstract void OnBuffExit();

        protected bool hasBuff
            => model != null && ((model.buffMode & buffMode) != 0);

        internal void Start(CpxInput input) {
            model = input.GetEntity<IModelEntity>();
            if (!hasBuff) {
                status = CompStatus.COMPLETE;
                return;
            }
	        
            var update = model.buffCollection.TryGet(buffMode, out _source);
            status = CompStatus.RUNING;
            if (update) {
                _runner = new SceneActRunner_Normal(_source.root);
                _runner.SetEntity(model);
                _runner.Enter();
            }

            if (!update || _source.update == SourceBuff.UpdateMode.WithDefault) {
                OnBuffEnter();
            }
        }

        internal void Tick(CpxInput input) {
            if (!hasBuff) {
                status = CompStatus.COMPLETE;
                return;
            }
            if (_runner != null) {
                _runner.Tick(input.now);
                if (_runner.Done)
                    dispose_tree();
            }

            // Once the tree finishes it is disposed, and UpdateBuff takes over on later ticks,
            // even for a source that was not WithDefault.
            if (_runner == null
                || _source.update == SourceBuff.UpdateMode.WithDefault)
                UpdateBuff(input.now);
        }

        protected void RemoveAuxBuff(BuffControlMode m) {
            int count = model.countAttaches;
            // The loop walks backwards so that detaching an index does not shift entries not yet
            // visited.
            while (--count >= 0) {
                var at = model.GetAttachAt(count);
                if (at is AuxBuff_Control ctrl
                    && (ctrl.mode & m) != 0)
                    model.Detach(count);
            }
        }

        protected void RemoveAuxBuff() {
            RemoveAuxBuff(buffMode);
        }

        void dispose_tree() {
            if (_runner != null) {
                _runner.Exit();
                _runner = null;
            }
        }

        protected sealed override void Clean() {
            // OnBuffExit runs on every clean, including when the buff was missing at start and
            // OnBuffEnter never ran. The finally clears the references even if it throws.
            try {
                dispose_tree();
                OnBuffExit();
            }
            finally {
                _source = null;
                model   = null;
            }
        }
    }
}

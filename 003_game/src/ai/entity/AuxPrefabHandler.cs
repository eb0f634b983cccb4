/*
 * Abstract auxiliary for a model entity that loads a prefab a step per tick while the entity is in
 * view and hands it to subclasses through the prefab property. The constructor resolves the
 * address to a file path, and Tick, driven by the ticker, expires the handler at duetime,
 * refreshes the rendering flag from the entity's inView flag, advances the load and then calls
 * OnUpdate. Lock and Unlock keep a usage count that detaches the handler from its entity once it
 * falls to zero.
 */
using pure.assetdb;
using pure.stateMachine;
using pure.ticker;
using pure.utils.color;
using System.Collections;
using UnityEngine;
using XLua;

namespace game.ai.entity
{
    [LuaCallCSharp]
    public abstract class AuxPrefabHandler : IAuxInternalTick
    {
        public bool visible { get; set; }

        public float alpha { get; set; }

        public Color color { get; set; }

        public bool useOcclusion { get; set; }

        public float scale { get; set; }

        public ColorMatrix colorTransform { get; set; }

        protected IModelEntity entity { get; private set; }
        protected bool rendering      { get; private set; }

        IEnumerator   _runner;
        readonly string _file;
        readonly bool   _hasPrefab;
        bool            _loaded;

        protected double duetime { get; }

        protected GameObject prefab { get; private set; }

        int  _usage;
        bool _exit;

        protected AuxPrefabHandler(string prefab, double due)
        {
            // The resolved path goes into _file; when resolution fails, _hasPrefab stays false and
            // Tick never starts a load.
            _hasPrefab = AssetUtils.AddressToPath<GameObject>(prefab, out _file);
            duetime = due;
        }

        void IAuxiliary.SetEntity(IEntity val) { entity = (IModelEntity) val; }

        void IAuxiliary.Enter()
        {
            // Enter seeds the flag from isRendering; every later Tick overwrites it with inView.
            rendering = entity.isRendering;
            // Each Enter starts with no holders, whatever count remained from an earlier
            // attachment.
            _usage = 0;
            OnEnter();
        }

        public void Lock()
        {
            _usage++;
        }

        public void Unlock()
        {
            _usage--;
            // Zero or below detaches: two Locks then two Unlocks go 2, 1, 0 and detach on the
            // second; an Unlock with no Lock goes to -1 and detaches at once.
            if (_usage <= 0 && entity != null)
                entity.Detach(this);
        }

        protected virtual void OnEnter() {}

        protected virtual void OnExit() {}

        protected abstract void UpdatePosition(Transform go, double now);

        [BlackList]
        void ITicker.Tick(double now)
        {
            // After Exit the tick returns through the exit path before any use of entity.
            if (this._exit)
            {
                do_exit();
                return;
            }

            // The test is strict, so a tick whose now equals duetime still runs normally.
            if (now > duetime)
            {
                this.entity.Detach(this);
                return;
            }

            rendering = entity.inView;

            if (rendering)
            {
                // At most one load is started, and because _loaded stays true after it ends, a
                // failed load is not retried.
                if (_hasPrefab && !_loaded && _runner == null)
                    _runner = load_process();

                // The coroutine is only advanced on rendering ticks, so loading pauses while the
                // entity is out of view.
                if (_runner != null && !_runner.MoveNext())
                    _runner = null;
            }

            OnUpdate(now);
        }

        protected virtual void OnUpdate(double now) {}

        IEnumerator load_process()
        {
            var loader = new PrefabLoader();
            var e = loader.Load(_file);
            while (e.MoveNext())
                yield return null;

            // The flag is set before the result is checked, so an empty result still counts as
            // loaded.
            this._loaded = true;
            var pf = loader.prefab;
            // Unity object truthiness: prefab stays null when the loader produced nothing.
            if (!pf)
                yield break;

            this.prefab = pf;
        }

        void do_exit()
        {
            OnExit();
            entity = null;
        }

        [BlackList]
        void IAuxiliary.Exit()
        {
            do_exit();
            _exit = true;
        }

    }

}

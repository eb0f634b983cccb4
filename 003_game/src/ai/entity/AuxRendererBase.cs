/*
 * Abstract auxiliary that loads a prefab once entered and keeps a pooled copy of it in the scene
 * only while the owning entity is in view. Each Tick first expires the auxiliary once now passes
 * the due time, then advances the load, waits while loading or when no prefab exists, and hands
 * the copy back to the pool when the entity leaves view. Otherwise it spawns the copy if needed
 * and lets the subclass position it before OnUpdate. ExpendTime moves the due time, and Exit
 * returns the copy and clears entity.
 */
using System.Collections;
using pure.assetdb;
using pure.utils.memory;
using pure.stateMachine;
using pure.ticker;
using game.manager;
using pure.scene.asset;
using pure.utils.color;
using XLua;
using UnityEngine;

namespace game.ai.entity
{
    [LuaCallCSharp]
    [BlackList]
    public abstract class AuxRendererBase : IAuxInternalTick, IRenderable
    {
        GameObject _go;
        Transform _transform;
        double    _duetime;

        IEnumerator _proc;
        readonly string   _file;
        readonly bool     _hasPrefab;

        GameObject _prefab;

        public bool visible { get; set; }

        public float alpha { get; set; }

        public bool useOcclusion { get; set; }

        public float scale { get; set; }

        public ColorMatrix colorTransform { get; set; }

        public IModelEntity entity { get; private set; }

        protected AuxRendererBase(string prefab, double end)
        {
            _hasPrefab = AssetUtils.AddressToPath<GameObject>(prefab, out _file);
            _duetime = end;
        }

        void IAuxiliary.SetEntity(IEntity val) { entity = (IModelEntity)val; }

        [BlackList]
        void IAuxiliary.Enter()
        {
            // Without a resolved path _proc stays null and every Tick stops at the prefab check.
            if (_hasPrefab)
                _proc = load();
            OnEnter();
        }

        protected virtual void OnEnter() {}

        protected virtual void OnUpdate(double now) {}

        protected virtual void OnExit() {}

        protected abstract void UpdatePosition(Transform go, double now);

        void ITicker.Tick(double now)
        {
            if (now > _duetime)
            {
                entity.Detach(this);
                return;
            }

            // One load step per tick; once finished _proc is nulled so later ticks skip straight
            // past.
            if (_proc != null && !_proc.MoveNext())
                _proc = null;

            if (_proc != null)
                return;

            // Also covers a failed load: _prefab stays null and Tick returns here every time until
            // the due time detaches it.
            if (!_prefab)
                return;
            

            if (!entity.inView)
            {
                // Leaving view returns the copy to the pool; coming back into view takes a fresh
                // one through show.
                RemoveModel();
                return;
            }

            show();

            if (!_transform)
                return;

            UpdatePosition(_transform, now);

            OnUpdate(now);
        }

        IEnumerator load()
        {
            var loader = new PrefabLoader();
            var e = loader.Load(_file);
            while (e.MoveNext())
                yield return null;

            _prefab = loader.prefab;
        }

        void show()
        {
            // Only the first in-view tick after a spawn or removal takes an object from the pool.
            if (_go)
                return;

            _go = GameObjectPool.Get(_prefab, LifeMode.SceneLife);
            _transform = _go.transform;

            // Parented under the scene root keeping its local values; without a root it stays
            // unparented.
            if(SceneCenter.root != null)
                _transform.SetParent(SceneCenter.root.transform, false);

            GameObjectUtils.SetActive(_go, true);

            // A root FxBulletPrefab_Dll, if present, is played on each spawn.
            var fxbullet = _go.GetComponent<FxBulletPrefab_Dll>();
            if (fxbullet != null)
                fxbullet.Play();
        }

        protected virtual void RemoveModel()
        {
            if (_go)
            {
                GameObjectPool.Back(_go);
                _go = null;
                _transform = null;
            }
        }

        /// <summary>
        /// Sets an absolute due time that Tick compares with now; it does not add to the current
        /// one.
        /// </summary>
        public void ExpendTime(double due) { _duetime = due; }

        public void Detach()
        {
            if (entity != null)
                entity.Detach(this);
        }

        [BlackList]
        void IAuxiliary.Exit()
        {
            OnExit();

            // The pooled copy is returned before entity is cleared.
            RemoveModel();

            entity = null;
        }
    }

}

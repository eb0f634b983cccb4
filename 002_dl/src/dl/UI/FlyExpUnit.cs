/*
 * Flies one pooled object from a position given in a Lua table to the model entity it is attached
 * to, then calls a Lua callback with that table. Enter creates a single load process, and Tick
 * advances it one step per call. The process loads the table's skin prefab, reads its FlyExpCurve
 * settings and rises straight up by flyHeight. It then waits for interval and homes in on a point
 * flyHeight above the entity until it is within 0.3. When the process ends, including on a failed
 * load, Tick detaches the unit, and Exit returns the object to the pool.
 */
using System.Collections;
using game.ai.entity;
using game.manager;
using game.physic;
using pure;
using pure.assetdb;
using pure.stateMachine;
using pure.ticker;
using pure.utils.memory;
using UnityEngine;
using XLua;

namespace dl.ui
{
    public class FlyExpUnit : IAuxInternalTick
    {
        private readonly Vector3 _startPos;
        private readonly string _skin;
        private readonly LuaFunction _cb;
        private readonly LuaTable _data;
        
        private IEnumerator _process;
        private GameObject _go;
        private FlyExpCurve _curveData;
        private Vector3 _newPos;
        private IModelEntity _entity;

        public FlyExpUnit(LuaTable u, LuaFunction callback)
        {
            _data = u;
            _startPos = _data.Get<Vector3>("position");
            _skin = _data.Get<string>("skin");
            _cb = callback;
        }

        /// <summary>
        /// Turns the object's forward axis toward the position it is about to move to, so it points
        /// along its motion; this must run before the position is updated.
        /// </summary>
        private static void update_rotate(GameObject go, Vector3 lastPos)
        {
            var dir = lastPos - go.transform.position;

            var delta = Quaternion.FromToRotation(Vector3.forward, dir);
            go.transform.rotation = delta;
        }

        private IEnumerator flyup_process()
        {
            var time = 0f;
            while (true)
            {
                time += Time.deltaTime;
                // Vector3.Lerp clamps t to 0..1, so once time reaches upDuration, _newPos equals
                // endPos exactly and the loop exits. With upDuration 0.5, that takes about half a
                // second of frames.
                var t = time / _curveData.upDuration;
                var endPos = _startPos + Vector3.up * _curveData.flyHeight;
                _newPos = Vector3.Lerp(_startPos, endPos, t);
                update_rotate(_go, _newPos);
                _go.transform.position = _newPos;
                if (_newPos == endPos) break;
                yield return null;
            }

            var interval = 0f;
            while (true)
            {
                interval += Time.deltaTime;
                if (interval >= _curveData.interval) break;
                yield return null;
            }
        }
        
        private IEnumerator fly2target_process()
        {
            var progress = 0f;
            var curveData = _curveData.speedCurve;
            if (curveData == null) yield break;
            while (true)
            {
                var curPos = _go.transform.position;
                // The target is read again every frame, so the object follows the entity as it
                // moves.
                var endPos = _entity.position + Vector3.up * _curveData.flyHeight;
                var dis = Vector3.Distance(curPos, endPos);
                // The curve is sampled at the share of the path already covered. After travelling
                // 2 with 6 left, it is evaluated at 0.25, and that value times deltaTime and
                // velocity gives this frame's step.
                var delta = curveData.Evaluate(progress / (progress + dis)) * Time.deltaTime * _curveData.velocity;
                progress += delta;
                var velocity = (endPos - curPos).normalized * delta;
                _newPos = _go.transform.position + velocity;
                update_rotate(_go, _newPos);
                _go.transform.position = _newPos;
                if (Vector3.Distance(_newPos, endPos) < 0.3f) break;
                yield return null;
            }
            // The callback fires only on arrival; if the curve is missing or the load fails, the
            // unit ends without calling it.
            _cb?.Action(_data);
        }
        
        private IEnumerator load_process()
        {
            var loader = new PrefabLoader();
            var e= loader.Load(_skin,AssetLife.SceneLife);
            while (e.MoveNext()) yield return null;
            if (!loader.prefab) yield break;

            _go = GameObjectPool.Get(loader.prefab);
            _curveData = _go.GetComponentInChildren<FlyExpCurve>();
            if (!_curveData) yield break;
            
            var root = SceneCenter.root ? SceneCenter.root.transform : null;
            // A missing scene root makes this SetParent(null), which leaves the object at the top
            // of the scene hierarchy.
            _go.transform.SetParent(root, false);
            GameObjectUtils.SetActive(_go, true);
            _go.transform.position = _startPos;

            e = flyup_process();
            while (e.MoveNext()) yield return null;
            e = fly2target_process();
            while (e.MoveNext()) yield return null;
        }

        void ITicker.Tick(double now)
        {
            if (_process != null && _process.MoveNext()) return;
            _process = null;
            _entity.Detach(this);
        }

        void IAuxiliary.SetEntity(IEntity entity)
        {
            _entity = (IModelEntity) entity;
        }

        void IAuxiliary.Enter()
        {
            _process = load_process();
        }

        void IAuxiliary.Exit()
        {
            if (_go)
            {
                GameObjectPool.Back(_go);
            }
            _go = null;
        }
    }
}

/*
 * Shows a pooled scene effect for a buff's lifetime, loaded in steps, kept at the camera focus and
 * returned to the pool on exit. OnEnter only creates the loading sequence, and OnUpdate advances
 * it one step per update. Once loading has finished and an instance exists, OnUpdate moves it to
 * the camera's focus position on every update. The rotation comes from the stored 2D angle and is
 * set once, at spawn.
 */
using System.Collections;
using pure.assetdb;
using pure.lua;
using pure.scene.asset;
using pure.stateMachine;
using pure.utils.memory;
using pure.utils.mathTools;
using game.ai.entity;
using UnityEngine;
using game.ai.machine.vo;
using game.ai.personality;
using game.cam;
using game.manager;
using XLua;

namespace game.ai.auxliliary {
    public class AuxBuff_SceneFx : TimeoutAuxiliary, IAuxBuff, IAuxiliary {
        public long buffId { get; }

        public AuxBuff_SceneFx(long buffId, double due, Vector2 angle, string prefab) : base(due) {
            this.buffId = buffId;
            _prefab = prefab;
            this._angle = angle;
        }

        protected override void OnEnter() {
            _loading = load();
        }

        /// <summary>
        /// Each step of the loader's Read is relayed as a separate yield, so the load spreads over
        /// several OnUpdate calls. If no prefab results, the sequence ends with _go still null, and
        /// OnUpdate then does nothing.
        /// </summary>
        private IEnumerator load() {
            PrefabLoader loader = new PrefabLoader();
            IEnumerator reading = loader.Read(_prefab);
            while (reading.MoveNext())
                yield return null;
            GameObject prefab = loader.prefab;
            if (!prefab)
                yield break;
            _go = GameObjectPool.Get(prefab);
            GameObjectUtils.SetActive(_go, true);
            FxBulletPrefab_Dll fx = _go.GetComponent<FxBulletPrefab_Dll>();
            if (fx)
                fx.Play();
            // The rotation is applied only here; OnUpdate changes only the position afterwards.
            Quaternion dir = Quaternion.LookRotation(_angle.ToVec3());
            _go.transform.rotation = dir;
        }

        protected override void OnUpdate(double now) {
            if (_loading != null) {
                if (!_loading.MoveNext())
                    _loading = null;
            }

            // Position updates wait until the whole load sequence has run to its end.
            if (_loading != null)
                return;
            if (!_go)
                return;
            ICameraControl cam = SceneCenter.camCtrl;
            if (cam == null)
                return;
            _go.transform.position = cam.focusPosition;
        }

        protected override void OnExit() {
            if (_go)
                GameObjectPool.Back(_go);
            _go = null;
        }

        private readonly Vector2 _angle;
        private readonly string _prefab;
        private GameObject _go;
        private IEnumerator _loading;
    }
}

/*
 * Drives the shield's visual. Enter starts loading the prefab as an enumerator that Tick advances
 * one step per call, and mode and position updates wait until loading finishes. When the shield's
 * mode turns Dead, it swaps to the dead prefab and, once deadTime has passed since then, asks the
 * shield to dispose. Position and yaw are written to the GameObject only when they change.
 */
using System.Collections;
using game.mono.data;
using pure.assetdb;
using pure.ticker;
using pure.stateMachine;
using pure.scene.asset;
using pure.utils.debug;
using pure.utils.memory;
using UnityEngine;
using XLua;
namespace game.ai.entity
{
    /// <summary>
    /// 盾的外观管理
    /// </summary>
    public class AuxShield_Renderer : IAuxInternalTick
    {
        private readonly string             _prefab, _deadPrefab;
        private readonly float              _deadTime;
        private          ILightShield       _shield;
        private          GameObject         _go;
        private          Vector3            _position;
        private          float              _rotate;
        private          double             _deadBegin;
        private          ActionMode         _mode;
        private          IEnumerator        _loading;

        /// <summary>
        /// Prefab names and the dead duration come from the Lua setting table.
        /// </summary>
        public AuxShield_Renderer(LuaTable setting)
        {
            _prefab     = setting.Get<string>("prefab");
            _deadPrefab = setting.Get<string>("deadPrefab");
            _deadTime   = setting.Get<float>("deadTime");
        }

        public void SetEntity(IEntity entity)
        {
            _shield = entity as ILightShield;
        }

        public void Enter()
        {
            _loading = change(_prefab);
        }

        private IEnumerator change(string asset)
        {
            // The current object is returned before the new asset loads, so the old visual is gone
            // during loading.
            if (_go)
            {
                _go.Back();
                _go = null;
            }
            var loader = new PrefabLoader();
            var reading = loader.Read(asset);
            // The loader is stepped once per tick, which spreads loading over several frames.
            while (reading.MoveNext())
            {
                yield return null;
            }
            var o = loader.prefab;
            if (o)
            {
                _go = o.Get(LifeMode.SceneLife);
                GameObjectUtils.SetActive(_go, true);
                // force writes position and rotation even when the cached values match, because
                // the new object's transform has not been set yet.
                update_position(true);

                var fx = _go.GetComponent<FxBulletPrefab_Dll>();
                if (fx)
                {
                    fx.Play();
                }
            }
            else
            {
                _go = null;
            }
        }

        private void update_mode(double now)
        {
            var mode = _shield.mode;
            // Only a change of mode is acted on, so entering Dead records the time and starts the
            // dead prefab load just once.
            if (mode == _mode)
            {
                return;
            }

            _mode = mode;
            if (_mode == ActionMode.Dead)
            {
                _deadBegin = now;
                _loading   = change(_deadPrefab);
            }
        }

        private void update_position(bool force)
        {
            if (!_go)
            {
                return;
            }

            var coord = _shield.position;
            if (force || _shield.position != _position)
            {
                _go.transform.position = coord;
                _position              = coord;
            }

            var orient = _shield.orientation;
            // Yaw changes smaller than 0.001 degrees are ignored.
            if (force || System.Math.Abs(_shield.orientation - _rotate) > 0.001f)
            {
                _rotate                = orient;
                _go.transform.rotation = Quaternion.Euler(0, orient, 0);
            }
        }

        public void Tick(double now)
        {
            // When the load finishes, the enumerator is dropped. While it is still running, the
            // rest of the tick is skipped.
            if (_loading != null && !_loading.MoveNext())
            {
                _loading = null;
            }

            if (_loading != null)
            {
                return;
            }

            update_mode(now);
            update_position(false);

            if (_mode == ActionMode.Dead)
            {
                // For example, with deadTime 0.5 and death at now 10, disposal is requested on the
                // first tick after 10.5 that finds the dead prefab loaded.
                if (now - _deadBegin > _deadTime)
                {
                    _shield.MarkWillDispose();
                }
            }
        }

        public void Exit()
        {
            // Exit returns the object, and a pending load is no longer advanced because Tick stops
            // being called.
            if (_go)
            {
                _go.Back();
            }

            _go = null;
        }
    }
}

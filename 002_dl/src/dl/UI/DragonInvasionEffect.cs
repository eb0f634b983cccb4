/*
 * Plays the dragon invasion visuals around one model entity as an auxiliary attached to it. Enter
 * reads the scene's BattleFieldDragonInvasion settings and the start time, and creates two
 * coroutines that Tick advances by hand on each call. The effect coroutine spawns one pooled
 * effect object, returns it after duration, then ends. The dragon coroutine spawns a pooled dragon
 * and replaces it every duration; it stops on its own only when its asset, its load or the scene
 * root is missing. The coroutines share _startTime and _instance. Once both have ended, Tick
 * detaches the auxiliary, and Exit returns any pooled objects still out.
 */
using System.Collections;
using game.ai.entity;
using game.lua;
using game.physic;
using pure.assetdb;
using pure.stateMachine;
using pure.ticker;
using pure.utils.memory;
using dl.server;
using UnityEngine;
using game.manager;
using pure.utils;

namespace dl.ui
{
    public class DragonInvasionEffect : IAuxInternalTick
    {
        /// <summary>
        /// Both process fields hold iterator objects, so their bodies do not start until the first
        /// MoveNext in Tick. A null field means that process has finished or was cleared by Exit.
        /// </summary>
        private IEnumerator _dragonProcess;
        private IEnumerator _effectProcess;
        private IModelEntity _entity;
        private BattleFieldDragonInvasion _instance;
        private double _startTime;
        private GameObject _dragonGo;
        private GameObject _effectGo;
        
        private IEnumerator play_effect_process()
        {
            var start = _startTime;
            var prefab = _instance.effectPrefab;
            if (string.IsNullOrEmpty(prefab)) yield break;

            var loader = new PrefabLoader();
            // The loader's enumerator advances one step per Tick, so loading can span several
            // frames before the prefab is checked.
            var e = loader.Load(prefab, AssetLife.SceneLife);
            while (e.MoveNext()) yield return null;
            if (!loader.prefab) yield break;

            // With no scene root there is nothing to parent the object to, so the process ends
            // without spawning anything.
            var root = SceneCenter.root ? SceneCenter.root.transform : null;
            if (!root) yield break;
            
            while (true)
            {
                var now = BridgeCallLua.GetSystemTime();
                if (_effectGo == null)
                {
                    _effectGo = GameObjectPool.Get(loader.prefab);
                    _effectGo.transform.SetParent(root.transform, false);
                    // The position is set only at spawn time, offset from where the entity is at
                    // that moment; the object does not follow the entity afterwards.
                    _effectGo.transform.position = _entity.position + _instance.effectOffset;
                    GameObjectUtils.SetActive(_effectGo, true);
                }
                
                // _startTime is shared with the dragon loop, which resets it whenever it recycles
                // the dragon, so the effect compares against its own copy taken at start.
                if (now > start + _instance.duration && _effectGo != null)
                {
                    GameObjectPool.Back(_effectGo);
                    _effectGo = null;
                    yield break;
                }
                yield return null;
            }
        }
        
        private IEnumerator dragon_fly_process()
        {
            var prefabs = _instance.dragonPrefabs;
            var type = _instance.dragonType;
            
            // dragonType is set by BattleFieldDragonInvasion.StartField before the auxiliary is
            // attached, and it must be a valid index into dragonPrefabs.
            var asset = prefabs[type];
            if (string.IsNullOrEmpty(asset)) yield break;
            
            var loader = new PrefabLoader();
            var e = loader.Load(asset, AssetLife.SceneLife);
            while (e.MoveNext()) yield return null;
            if (!loader.prefab) yield break;

            var root = SceneCenter.root ? SceneCenter.root.transform : null;
            if (!root) yield break;
            while (true)
            {
                var now = BridgeCallLua.GetSystemTime();
                if (_dragonGo == null)
                {
                    _dragonGo = GameObjectPool.Get(loader.prefab);
                    _dragonGo.transform.SetParent(root.transform, false);
                    _dragonGo.transform.position = _entity.position + _instance.dragonOffset;
                    GameObjectUtils.SetActive(_dragonGo, true);
                }
                
                // Example: with duration 5 and _startTime 100, the first tick past 105 returns the
                // dragon to the pool and moves _startTime to that tick's time. The next tick finds
                // _dragonGo null and takes a fresh one, so the dragon respawns every duration for
                // as long as the loop runs.
                if (now > _startTime + _instance.duration && _dragonGo != null)
                {
                    GameObjectPool.Back(_dragonGo);
                    _dragonGo = null;
                    _startTime = now;
                }
                yield return null;
            }
        }

        void ITicker.Tick(double now)
        {
            if (_dragonProcess != null)
            {
                // A process whose MoveNext returns false has ended and is cleared.
                if (!_dragonProcess.MoveNext()) _dragonProcess = null;
            }
            if (_effectProcess != null)
            {
                if (!_effectProcess.MoveNext()) _effectProcess = null;
            }

            // Detaching waits until both processes are gone, so after the effect ends the
            // auxiliary stays attached while the dragon keeps running.
            if (_effectProcess != null || _dragonProcess != null) return;
            _dragonProcess = null;
            _effectProcess = null;
            _entity.Detach(this);
        }

        void IAuxiliary.SetEntity(IEntity entity)
        {
            _entity = (IModelEntity) entity;
        }

        void IAuxiliary.Enter()
        {
            // Settings come from the scene singleton on each Enter, so the fresh instance created
            // by a later StartField picks up the new type.
            _instance = BattleFieldDragonInvasion.s_instance;
            _startTime = BridgeCallLua.GetSystemTime();
            _effectProcess = play_effect_process();
            _dragonProcess = dragon_fly_process();
        }

        void IAuxiliary.Exit()
        {
            _instance = null;
            _effectProcess = null;
            _dragonProcess = null;

            if (_effectGo != null)
            {
                GameObjectPool.Back(_effectGo);
                _effectGo = null;
            }
            if (_dragonGo)
            {
                GameObjectPool.Back(_dragonGo);
                _dragonGo = null;
            }
        }
    }
}

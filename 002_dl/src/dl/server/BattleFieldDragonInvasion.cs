/*
 * Holds the dragon invasion settings for a scene and lets Lua start and end the event through the
 * static Start and End, which forward to the live instance. Starting attaches a new
 * DragonInvasionEffect to the followed entity, and that effect reads these settings. Ending the
 * event or destroying the component detaches it.
 */
using System;
using dl.ui;
using XLua;
using UnityEngine;
using game.ai.entity;
using game.lua;
using game.manager;
using pure.assetdb;
using pure.lua;
using pure.refactor;

namespace dl.server
{
    [LuaCallCSharp]
    [LuaNameSpace]
    public class BattleFieldDragonInvasion : MonoBehaviour
    {
        public static BattleFieldDragonInvasion s_instance;
        [AssetPtr(typeof(GameObject),"Prefab")]
        public AssetPtr[] dragonPrefabs;
        public Vector3 dragonOffset;
        [AssetPtr(typeof(GameObject),"effectPrefab")]
        public AssetPtr effectPrefab;
        public Vector3 effectOffset;
        public float duration;
        [NonSerialized]
        public int dragonType;
        private double _startTime;
        private DragonInvasionEffect _unit;
        [LuaNameSpace]
        public static void Start(int type)
        {
            if (!s_instance) return;
            s_instance.StartField(type);
        }

        [LuaNameSpace]
        public static void End()
        {
            if (!s_instance) return;
            s_instance.EndField();
        }

        public void StartField(int type)
        {
            var time = BridgeCallLua.GetSystemTime();
            _startTime = time;
            // Without a followed model entity nothing is attached, although the start time is
            // still recorded.
            if (!(SceneCenter.followTarget is IModelEntity tar)) return;
            // Any running effect is detached first, so a repeated Start restarts the visuals
            // instead of stacking a second effect.
            if (_unit != null)
            {
                tar.Detach(_unit);
                _unit = null;
            }
            // Set before Attach because the effect reads dragonType through s_instance once it
            // starts running.
            dragonType = type;
            _unit = new DragonInvasionEffect();
            tar.Attach(_unit);
        }
        
        public void EndField()
        {
            if (!(SceneCenter.followTarget is IModelEntity tar)) return;
            if (_unit != null)
            {
                tar.Detach(_unit);
                _unit = null;
            }
        }

        protected void Awake()
        {
            s_instance = this;
        }

        protected void OnDestroy()
        {
            s_instance = null;
            if (_unit != null)
            {
                if (SceneCenter.followTarget is IModelEntity tar)
                {
                    tar.Detach(_unit);
                }
            }
        }
    }
}

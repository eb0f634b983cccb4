/*
 * Makes every entity pair hostile once an arena match starts. Lua calls BridgeFieldArena.Start
 * with a start time, and the live BattleFieldArena stores it. The arena, installed as the scene
 * relation modifier in Awake, answers with the enum's zero value before that time and Enemy after
 * it.
 */
using game.ai.entity;
using game.lua;
using game.manager;
using pure.lua;
using UnityEngine;
using XLua;

namespace dl.server
{
    [LuaCallCSharp]
    [LuaNameSpace]
    public static class BridgeFieldArena
    {
        [LuaNameSpace]
        public static void Start(double val)
        {
            if (!instance) return;
            instance.StartField(val);
        }
        
        internal static BattleFieldArena instance;
    }
    
    public class BattleFieldArena : MonoBehaviour, ISceneRelationModifier
    {
        private double _startTime;

        bool ISceneRelationModifier.GetRelation(IModelEntity a, IModelEntity b, out Relation relation)
        {
            var now = BridgeCallLua.GetSystemTime();
            // The start time must be on the same clock as BridgeCallLua.GetSystemTime. Every pair
            // gets an answer, including an entity paired with itself.
            if (now < _startTime)
            {
                relation = 0;
                return true;
            }
            relation = Relation.Enemy;
            return true;
        }

        internal void StartField(double t)
        {
            _startTime = t;
        }

        private void Awake()
        {
            SceneCenter.relationModifier = this;
            BridgeFieldArena.instance = this;
        }
        
        private void OnDestroy()
        {
            var rel = (ISceneRelationModifier) this;
            if (SceneCenter.relationModifier == rel)
            {
                SceneCenter.relationModifier = null;
            }
            BridgeFieldArena.instance = null;
        }
    }
}

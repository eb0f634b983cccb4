/*
 * Blood Castle scene component that acts as the scene relation modifier and lets Lua switch the
 * gate, bridge and sword objects on or off through a bit mask. Awake registers the instance both
 * as the static target of SetMode and in SceneCenter. OnDestroy undoes both, clearing the relation
 * slot only if it still holds this instance.
 */
using System;
using mono.scene;
using pure.utils.memory;
using UnityEngine;
using XLua;
using game.manager;
using game.ai.entity;
using pure.lua;

namespace dl.server
{
    // 血色城堡
    [LuaCallCSharp]
    [LuaNameSpace]
    public class BattleFieldBloodCastle : MonoBehaviour,ISceneRelationModifier
    {
        private static BattleFieldBloodCastle s_instance;
        [Flags]
        private enum mode_t
        {
            kBridge=1,
            kGate=2,
            kSword=4,
        }

        [LuaNameSpace]
        public static void SetMode(int mode)
        {
            if (!s_instance) return;
            // Each bit shows one object: mode 3 shows the bridge and gate and hides the sword, and
            // 0 hides all three. Unassigned fields are skipped.
            var m = (mode_t) mode;
            if (s_instance.gate)
            {
                GameObjectUtils.SetActive(s_instance.gate.gameObject, (m & mode_t.kGate) != 0);
            }
            if (s_instance.bridge)
            {
                GameObjectUtils.SetActive(s_instance.bridge.gameObject, (m & mode_t.kBridge) != 0);
            }
            if (s_instance.sword)
            {
                GameObjectUtils.SetActive(s_instance.sword.gameObject, (m & mode_t.kSword) != 0);
            }
        }

        [BlackList]
        public NavSwitcher gate;
        [BlackList]
        public NavSwitcher bridge;
        [BlackList]
        public GameObject sword;

        protected void Awake()
        {
            s_instance = this;
            SceneCenter.relationModifier = this;
        }
        
        protected void OnDestroy()
        {
            s_instance = null;
            
            var rel = (ISceneRelationModifier) this;
            if (SceneCenter.relationModifier == rel)
            {
                SceneCenter.relationModifier = null;
            }
        }

        bool ISceneRelationModifier.GetRelation(IModelEntity a, IModelEntity b, out Relation relation)
        {
            relation = 0;
            if (a != SceneCenter.followTarget) return false;
            if (b == a)
            {
                relation = Relation.Self;
                return true;
            }

            // Every other player counts as an ally of the followed entity; non-players and null
            // are left unanswered.
            if (b == null || b.entityType != EntityType.Player) return false;
            relation = Relation.Ally;
            return true;
        }
    }
}

/*
 * Scene relation modifier for 3v3 arenas that answers only for the followed entity. The entity
 * itself is Self, another player is Ally or Enemy according to BridgeRelationExtra.Get3v3SameSide,
 * and anything else returns false.
 */
using dl.lua;
using game.ai.entity;
using game.manager;
using UnityEngine;

namespace dl.server
{
    public class BattleFieldArena3V3 : MonoBehaviour, ISceneRelationModifier
    {
        bool ISceneRelationModifier.GetRelation(IModelEntity a, IModelEntity b, out Relation relation)
        {
            relation = 0;
            // Returning false leaves the pair unanswered by this modifier.
            if (a != SceneCenter.followTarget) return false;
            if (b == a)
            {
                relation = Relation.Self;
                return true;
            }

            if (b == null|| b.entityType != EntityType.Player) return false;
            
            if (BridgeRelationExtra.Get3v3SameSide(b.id))
            {
                relation = Relation.Ally;
                return true;
            }
            relation = Relation.Enemy;
            return true;
        }

        protected void Awake()
        {
            SceneCenter.relationModifier = this;
        }
        
        protected void OnDestroy()
        {
            // Clears the scene slot only if it still holds this modifier, so a modifier installed
            // later is left in place.
            var rel = (ISceneRelationModifier) this;
            if (SceneCenter.relationModifier == rel)
            {
                SceneCenter.relationModifier = null;
            }
        }
    }
}

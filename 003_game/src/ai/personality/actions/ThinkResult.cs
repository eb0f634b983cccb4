/*
 * Holds a chosen action and the id of its target entity.
 */
using game.ai.entity;
using game.manager;
using game.mono.data;
using game.physic;
using pure.stateMachine;

namespace game.ai.personality.actions
{
    public struct ThinkResult
    {
        public readonly ActionType action;
        public readonly long targetId;

        /// <summary>
        /// Looks the entity up by id in the entity manager on every access instead of keeping a
        /// reference.
        /// </summary>
        public IModelEntity target { get { return EntityManager.Find<IModelEntity>(targetId); } }

        public ThinkResult(long id, ActionType type)
        {
            action = type;
            targetId = id;
        }
    }
}

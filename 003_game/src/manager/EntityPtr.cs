/*
 * Wraps an entity id and resolves it through EntityManager.Find on each conversion, so it gives
 * null once that entity is removed.
 */
using pure.stateMachine;
using pure.stateMachine.core;

namespace game.manager{
	public struct EntityPtr {
		public long id;

		public static implicit operator long(EntityPtr v) {
			return v.id;
		}

		public static implicit operator Entity(EntityPtr v) {
			return EntityManager.Find<Entity>(v.id);
		}

		public static implicit operator EntityPtr(Entity v) {
			return new EntityPtr(){id = v.id};
		}
	}
}

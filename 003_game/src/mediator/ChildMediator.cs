/*
 * Declares a concrete mediator that adds nothing to GameMediator.
 */
namespace game.mediator {
    public class ChildMediator : GameMediator {
        public ChildMediator() { }
    }
}

/*
 * When the life timer ends, an NPC with a BecomeInVisible action is deactivated and fades out
 * through that action's tree; one without such an action is marked for disposal.
 */
using game.ai.scenetree;
using game.mono.data;
namespace game.ai.entity
{
    public sealed class Aux_NpcLife : TimeoutAuxiliary
    {
        public Aux_NpcLife(double due) : base(due)
        {
        }

        protected override void OnExit()
        {
            if (entity.actionCollection.TryGet(ActionType.BecomeInVisible, out var act))
            {
                entity.mode = ActionMode.InActivate;
                entity.Attach(new Aux_FadeOutTree(act.root));
            }
            else
            {
                entity.MarkWillDispose();
            }
        }
    }
}

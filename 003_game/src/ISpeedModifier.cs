/*
 * Hook that adjusts a speed value in place through a ref float, so several hooks can act on one
 * variable in turn.
 */
namespace game
{
    namespace ai
    {
        namespace entity
        {
            public interface ISpeedModifier
            {
                void Modify(IModelEntity self, ref float value);
            }
        }
    }
}

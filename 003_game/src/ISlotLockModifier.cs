/*
 * Hook that adjusts an integer slot-lock value for an entity in place through a ref parameter.
 */
namespace game
{
    namespace ai
    {
        namespace entity
        {
            public interface ISlotLockModifier
            {
                void Modify(IModelEntity self, ref int value);
            }
        }
    }
}

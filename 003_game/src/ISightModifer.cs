/*
 * Hook that adjusts a sight value in place through a ref float.
 */
namespace game
{
    namespace ai
    {
        namespace entity
        {
            public interface ISightModifer
            {
                void Modify(IModelEntity self, ref float sight);
            }
        }
    }
}

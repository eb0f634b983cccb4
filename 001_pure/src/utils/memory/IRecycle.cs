/*
 * Contract with a single Reset method for recyclable objects.
 */
namespace pure.utils.memory
{
    public interface IRecycle
    {
        void Reset();
    }
}

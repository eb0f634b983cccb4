/*
 * Generic contract that sets a min and max range and reads it back through out parameters.
 */
namespace pure.ui
{
    public interface IRangeField<T>
    {
        void SetRange(T min, T max);

        void GetRange(out T min, out T max);
    }
}

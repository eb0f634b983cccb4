/*
 * Enum offering exactly two choices, Int and String.
 */
namespace pure.refactor
{
    public enum IndexType
    {
        Int,
        String
    }
}

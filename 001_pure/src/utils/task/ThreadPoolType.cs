/*
 * Enum choosing a Queue or Array thread pool type.
 */
namespace pure.utils.task
{
    public enum ThreadPoolType
    {
        Queue,
        Array
    }
}

/*
 * Holds one shared static flag, unloading, that any code can read or set.
 */
namespace pure.utils.memory
{
    public static class MemoryResourcePrint
    {
        public static bool unloading;
    }
}

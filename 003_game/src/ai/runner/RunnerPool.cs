/*
 * Keeps one static ObjectPool per runner type, so Get and Release for a given T share the same
 * pool.
 */
using pure.ticker;
using pure.utils.memory;

namespace game.ai.runner
{
    public static class RunnerPool<T> where T : IRunner, new()
    {
        private static ObjectPool<T> pool = new ObjectPool<T>();

        public static T Get()
        {
            return pool.Get();
        }

        public static void Release(T val)
        {
            pool.Release(val);
        }
    }
    
}

/*
 * Per-type pool for runtime objects; each closed type RpxPool<T> has its own pool and counter. Get
 * marks the object as pooled and bumps its use count. Release returns an object only while it is
 * still marked, so releasing it twice hands it back once.
 */
using pure.utils.memory;
using XLua;

namespace pure.stateMachine.machine
{
    public static class RpxPool<T> where T : RpxCore, new()
    {
        class Counter
        {
            private long _instanceId;

            internal long Increase()
            {
                return System.Threading.Interlocked.Increment(ref _instanceId);
            }
        }

        private static readonly Counter counter = new Counter();

        private static ObjectPool<T> pool = new ObjectPool<T>(o =>
        {
            // The callback given to the pool assigns the object a new instanceID from the shared
            // counter.
            o.instanceID = counter.Increase();
        });

        public static T Get()
        {
            T rs = pool.Get();
            rs.fromPool = true;
            rs.useInstanceID = rs.useInstanceID + 1L;
            return rs;
        }

        public static void Release(T val)
        {
            if (val.fromPool)
            {
                val.fromPool = false;
                pool.Release(val);
            }
        }

        public static string Stringfy()
        {
            return string.Format("Rpx<{0}> All:{1}, Free:{2}", typeof(T).Name, pool.countAll, pool.countInactive);
        }
    }
}

/*
 * Hands out process-wide counter ids and computes 32- and 64-bit name hashes that do not depend on
 * the run.
 */
using System.Threading;

namespace pure.utils.mathTools
{
    /// <summary>
    /// Runtime ids and stable FNV-1a name hashes (the same text gives the same hash on every run).
    /// </summary>
    public static class GUID
    {
        private static long s_id;

        /// <summary>
        /// Increments atomically, so concurrent callers get distinct values; the first id is 1.
        /// </summary>
        public static long GenerateInt64() { return Interlocked.Increment(ref s_id); }

        /// <summary>
        /// Sets bit 32 and puts the id in the low 32 bits as unsigned, so -1 gives 0x1FFFFFFFF.
        /// </summary>
        public static long GenerateLong64ByIntanceId(int instanceId) { return (1L << 32) | (uint) instanceId; }

        public static int GetHashCode(string str)
        {
            uint h = 2166136261;
            for (int i = 0; i < str.Length; i++)
            {
                h = (h ^ (byte)str[i]) * 16777619;
                // Characters above 0xff also feed their high byte, so ASCII text hashes exactly as
                // FNV-1a over its bytes.
                if (str[i] > 0xff) h = (h ^ (byte)(str[i] >> 8)) * 16777619;
            }
            return (int)h;
        }

        public static long GetHashCode64(string str)
        {
            ulong h = 14695981039346656037;
            for (int i = 0; i < str.Length; i++)
            {
                h = (h ^ (byte)str[i]) * 1099511628211;
                if (str[i] > 0xff) h = (h ^ (byte)(str[i] >> 8)) * 1099511628211;
            }
            return (long)h;
        }

        public static long GeneratHash64() { return GenerateInt64(); }
    }
}

/*
 * Shared, lock-guarded stack of 8192-byte read buffers reused across download threads. Obtain
 * creates the stack lazily and allocates a new buffer when the stack is empty.
 */
using System.Collections.Generic;

namespace pure.net
{
    public static class RemoteBufferPool
    {

        static Stack<byte[]> s_buff_pool;
        const int BLOCK_SIZE = 8192;
        static readonly object locker=new object();

        /// <summary>
        /// Drops every pooled buffer and returns how many there were.
        /// </summary>
        public static int Clear()
        {
            lock (locker)
            {
                if (s_buff_pool != null)
                {
                    var count = s_buff_pool.Count;
                    s_buff_pool.Clear();
                    s_buff_pool = null;
                    return count;
                }
            }
            return 0;
        }

        public static byte[] Obtain()
        {
            lock (locker)
            {
                if (s_buff_pool == null) s_buff_pool = new Stack<byte[]>();
                if (s_buff_pool.Count == 0)
                    return new byte[BLOCK_SIZE];
                else
                    return s_buff_pool.Pop();

            }
           
        }

        public static void Release(byte[] buffer)
        {
            // Buffers released while the stack is null, before any Obtain or after Clear, are
            // dropped rather than pooled.
            lock (locker) { if (buffer != null && s_buff_pool != null) s_buff_pool.Push(buffer); }
           
        }

    }
}

/*
 * Recycles 1,000,000-byte buffers under a lock on the shared list. GetArray takes one from the
 * front, or allocates a new one when the list is empty, and FreeArray appends a buffer to the back
 * for reuse.
 */
using System.Collections.Generic;
namespace Car_Engine
{
    public static class MemoryPool
    {
        /// <summary>
        /// 5 массивов размер 1000000
        /// </summary>
        public static LinkedList<byte[]> Pool = new LinkedList<byte[]>(new byte[][] {new byte[1000000],new byte[1000000],new byte[1000000],new byte[1000000],new byte[1000000]});
        /// <summary>
        /// Взять массив размер 1000000
        /// </summary>
        public static byte[] GetArray()
        {
            byte[] _Array = null;
            lock (Pool)
            {
                // Reused buffers keep their previous contents; only a freshly allocated one is
                // zeroed.
                if (Pool.Count != 0)
                {
                    _Array = Pool.First.Value;
                    Pool.RemoveFirst();
                }
                else
                {
                    _Array = new byte[1000000];
                }
               
            }
            return _Array;
        }
        /// <summary>
        /// Освободить масив размер 1000000
        /// </summary>
        public static void FreeArray(byte[] _Array)
        {
            lock (Pool)
            {
                // Any returned array is accepted, so the pool can grow past its initial five.
                Pool.AddLast(_Array);
            }
        }
    }
}

/*
 * Recycles 10,000-entry CarUpdateState arrays under a lock on a static list that starts with one
 * preallocated array. GetReplay allocates a new array when the list is empty, and FreeReplay
 * appends arrays to the back for reuse.
 */
using System.Collections.Generic;
namespace Car_Engine
{
    public class ReplaysPool
    {
        public static LinkedList<CarUpdateState[]> Pool = new LinkedList<CarUpdateState[]>(new CarUpdateState[][] { new CarUpdateState[10000] });
        public static CarUpdateState[] GetReplay()
        {


            CarUpdateState[] _Replay = null;
            lock (Pool)
            {
                if (Pool.Count != 0)
                {
                    _Replay = Pool.First.Value;
                    Pool.RemoveFirst();
                }
                else
                {
                    _Replay = new CarUpdateState[10000];
                }

            }
            return _Replay;
        }
        public static void FreeReplay(CarUpdateState[] _Replay)
        {
            lock (Pool)
            {
                Pool.AddLast(_Replay);
            }
        }
    }
}

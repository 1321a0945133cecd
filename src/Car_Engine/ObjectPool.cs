using System.Collections.Generic;
namespace Car_Engine
{
    public class ObjectPool
    {
        private LinkedList<object> Pool = new LinkedList<object>();
        /// <summary>
        /// Максимальный размер пула, меньше нуля безграничен
        /// </summary>
        public int MaxCount = -1;

        /// <summary>
        /// Пул без ограничений по размеру
        /// </summary>
        public ObjectPool()
        {
           
        }
        /// <summary>
        /// Пул с ограниченным размером
        /// </summary>
        public ObjectPool(int _MaxCount)
        {
            // Zero means FreeObject never keeps anything; a negative value means no limit.
            MaxCount = _MaxCount;
        }

        /// <summary>
        /// Взять обьект из пула
        /// </summary>
        public object GetObject()
        {
            object _Obj = null;
            lock (Pool)
            {
              
                // Unlike MemoryPool, nothing is created here: an empty pool returns null and the
                // caller must build the object.
                if (Pool.Count != 0)
                {
                    _Obj = Pool.First.Value;
                    Pool.RemoveFirst();
                }
            }
            return _Obj;
        }
        /// <summary>
        /// Освободить указанный обьект
        /// </summary>
        public void FreeObject(object _Obj)
        {
            lock (Pool)
            {
                // When the pool is full the object is dropped rather than queued, so the count
                // never exceeds MaxCount. Example: with MaxCount 2 and two stored, a third free is
                // ignored.
                if(MaxCount>=0&&Pool.Count>=MaxCount){
                    return;
                }
                Pool.AddLast(_Obj);
            }
        }
        /// <summary>
        /// Количество объектов в пуле
        /// </summary>
        public int Count()
        {
            int _Count;
            lock (Pool)
            {
                  _Count = Pool.Count;
            }
            return _Count;
        }
    }
}

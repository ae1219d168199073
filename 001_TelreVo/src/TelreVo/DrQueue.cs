/*
 * A double-buffered queue: producers Enqueue into Current under a lock, and a consumer calls
 * TakeAndSwap to take the filled queue while new items go to the other one. The returned queue
 * becomes Current again two swaps later and is not cleared, so it must be drained before then.
 */
using System.Collections.Generic;

namespace TelreVo
{
    public class DrQueue<T>
    {
        public Queue<T> Current;
        private Queue<T> listA;
        private Queue<T> listB;
        private bool isListA = false;

        private object mutex = new object();

        public DrQueue()
        {
            lock (mutex)
            {
                listA = new Queue<T>();
                listB = new Queue<T>();

                Current = listA;
                isListA = true;
            }
        }

        public void Enqueue(T obj)
        {
            lock (mutex)
            {
                Current.Enqueue(obj);
            }
        }

        public Queue<T> TakeAndSwap()
        {
            Queue<T> retQueue;

            lock (mutex)
            {
                retQueue = Current;

                if (isListA)
                {
                    Current = listB;
                }
                else
                {
                    Current = listA;
                }
                isListA = !isListA;
            }

            return retQueue;
        }
    }
}

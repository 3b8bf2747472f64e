/*
 * Guards a Queue with a lock on the queue object, so each call is atomic; TryDequeue and TryPeek
 * check for emptiness inside the same lock and return false with default(T) on an empty queue
 * instead of throwing.
 */
using System.Collections.Generic;

namespace CoreUtil
{
    public class ThreadSafeQueue<T>
    {
        public int Count
        {
            get
            {
                lock( internalQueue )
                {
                    return internalQueue.Count;
                }
            }
        }

        public bool TryDequeue( out T result )
        {
            result = default(T);

            lock( internalQueue )
            {
                if( internalQueue.Count > 0 )
                {
                    result = internalQueue.Dequeue();
                    return true;
                }
            }

            return false;
        }

        public bool TryPeek( out T result )
        {
            result = default(T);

            lock( internalQueue )
            {
                if( internalQueue.Count > 0 )
                {
                    result = internalQueue.Peek();
                    return true;
                }
            }

            return false;
        }

        public void Enqueue( T entry )
        {
            lock( internalQueue )
            {
                internalQueue.Enqueue( entry );
            }
        }

        /// <summary>
        /// The whole list is enqueued in one lock hold, so its entries stay together in list order
        /// and no other Enqueue lands between them.
        /// </summary>
        public void Enqueue( List<T> entries )
        {
            lock( internalQueue )
            {
                foreach( var entry in entries )
                    internalQueue.Enqueue( entry );
            }
        }

        protected Queue<T> internalQueue = new Queue<T>();
    }
}

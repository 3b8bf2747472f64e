/*
 * Wraps a List so reads and changes go through one ShardsReaderWriterLock, private or shared
 * through the second constructor. Count, Any and the CopyTo snapshots take the read lock, while
 * additions, removals, ForEach and ConvertAll take the write lock. The Enter/Exit lock methods and
 * GetInternalList let callers work on the list directly inside a lock hold of their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoreUtil
{
    public class ThreadSafeList<T>
    {
        private ShardsReaderWriterLock                     rwl;
        private List<T>                                   internalList = new List<T>();

        public ThreadSafeList()
        {
            this.rwl = new ShardsReaderWriterLock();
        }

        public ThreadSafeList( ShardsReaderWriterLock _rwl )
        {
            this.rwl = _rwl;
        }

        public int Count
        {
            get
            {
                int count = 0;

                rwl.EnterReadLock();
                try
                {
                    count = internalList.Count;
                }
                finally
                {
                    rwl.ExitReadLock();
                }

                return count;
            }
        }

        public void Add( T _value )
        {
            rwl.EnterWriteLock();
            try
            {
                internalList.Add(_value);
            }
            finally
            {
                rwl.ExitWriteLock();
            }
        }

        public void AddRange( IEnumerable<T> _values )
        {
            rwl.EnterWriteLock();
            try
            {
                internalList.AddRange(_values);
            }
            finally
            {
                rwl.ExitWriteLock();
            }
        }

        public void RemoveIfExist( T _value )
        {
            rwl.EnterWriteLock();
            try
            {
                // List.Remove deletes only the first element equal to _value and does nothing if
                // none matches.
                internalList.Remove(_value);
            }
            finally
            {
                rwl.ExitWriteLock();
            }
        }

        public void RemoveAll( Predicate<T> _functor )
        {
            rwl.EnterWriteLock();
            try
            {
                // The predicate runs on every element while the write lock is held.
                internalList.RemoveAll( _functor );
            }
            finally
            {
                rwl.ExitWriteLock();
            }
        }

        public void Clear()
        {
            rwl.EnterWriteLock();
            try
            {
                internalList.Clear();
            }
            finally
            {
                rwl.ExitWriteLock();
            }
        }

        public void ForEach( Action<T> _functor )
        {
            // Unlike the dictionary's read-locked ForEach, this takes the write lock, so the whole
            // loop shuts out other readers as well as writers; changing internalList from the
            // functor makes the foreach throw InvalidOperationException.
            rwl.EnterWriteLock();
            try
            {
                foreach( T value in internalList )
                {
                    _functor( value );
                }
            }
            finally
            {
                rwl.ExitWriteLock();
            }
        }

        public bool Any( Func<T, bool> _functor )
        {
            bool bFound = false;

            rwl.EnterReadLock();
            try
            {
                bFound = internalList.Any( _functor );
            }
            finally
            {
                rwl.ExitReadLock();
            }

            return bFound;
        }

        public List<TOutput> ConvertAll<TOutput>( Converter<T, TOutput> _converter )
        {
            List<TOutput> list = null;

            rwl.EnterWriteLock();
            try
            {
                list = internalList.ConvertAll( _converter );   // ensures no other thread can modify during conversion
            }
            finally
            {
                rwl.ExitWriteLock();
            }

            return list;
        }

        public void CopyTo( out List<T> _destination )
        {
            // The destination list is created before locking so only the copy happens inside the
            // lock; the result is a snapshot unaffected by later changes.
            _destination = new List<T>();

            rwl.EnterReadLock();
            try
            {
                _destination.AddRange( internalList );
            }
            finally
            {
                rwl.ExitReadLock();
            }
        }

        public void CopyTo( out T[] _destination )
        {
            rwl.EnterReadLock();
            try
            {
                // ToArray copies the elements, so the array is a snapshot as well.
                _destination = internalList.ToArray();
            }
            finally
            {
                rwl.ExitReadLock();
            }
        }

        /// <summary>
        /// Each Enter needs a matching Exit; these let a caller hold the lock across several steps.
        /// </summary>
        public void EnterReadLock()
        {
            rwl.EnterReadLock();
        }

        public void ExitReadLock()
        {
            rwl.ExitReadLock();
        }

        public void EnterWriteLock()
        {
            rwl.EnterWriteLock();
        }

        public void ExitWriteLock()
        {
            rwl.ExitWriteLock();
        }

        public List<T> GetInternalList()
        {
            // Returns the live list with no lock taken, so reads and writes through it are guarded
            // only while the caller holds the matching lock.
            return internalList;
        }
    }
}

/*
 * Wraps a Dictionary so most members read under the read lock and change under the write lock of
 * one ShardsReaderWriterLock, which is either private or handed in and shared. Check-then-act
 * helpers such as AddIfNotExist, TryRead and TryModify do both steps inside one lock hold, and
 * callbacks run while that lock is held. Keys and ToList return copies that stay valid after the
 * lock is released. The Enter/Exit lock methods and GetEnumerator let callers hold the lock across
 * several steps of their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;



namespace CoreUtil
{
    // this dictionary adds ReaderWriter Locks to automatically protect in a thread safe manner from race conditions
    // helpers like AddIfNotExist, TryGet, TryRead and TryModify perform the check and the access under a single lock
    public class ThreadSafeDictionary<K,V>
    {
        /// <summary>
        /// Copies the keys into a new array while the read lock is held, so the array is unaffected
        /// by later adds and removes.
        /// </summary>
        public K[] Keys
        {
            get
            {
                rwl.EnterReadLock();

                K[] keys = internalDictionary.Keys.ToArray();

                rwl.ExitReadLock();

                return keys;
            }
        }

        public ThreadSafeDictionary()
        {
            this.rwl = new ShardsReaderWriterLock();
        }

        /// <summary>
        /// Giving several containers the same lock object makes them all lock through it, so one
        /// held write lock blocks every one of them.
        /// </summary>
        public ThreadSafeDictionary( ShardsReaderWriterLock _rwl )
        {
            this.rwl = _rwl;
        }

        // true if the add was made, false if the key was already available in the dictionary
        public bool AddIfNotExist( K _key, V _value )
        {
            bool bItemAdded = false;

            rwl.EnterWriteLock();
            try
            {
                // we ensure nobody else inserted into the dictionary between our read and write access
                if( !internalDictionary.ContainsKey(_key) )
                {
                    internalDictionary.Add(_key, _value);
                    bItemAdded = true;
                }
            }
            finally
            {
                rwl.ExitWriteLock();
            }

            return bItemAdded;
        }

        public bool TryGet( K _key, out V _value )
        {
            bool bGetSuccessful = false;
            _value = default(V);

            rwl.EnterReadLock();
            try
            {
                bGetSuccessful = internalDictionary.TryGetValue( _key, out _value );
            }
            finally
            {
                rwl.ExitReadLock();
            }

            return bGetSuccessful;
        }

        // sets and overwrites the key value pair
        public void Set( K _key, V _value )
        {
            rwl.EnterWriteLock();
            try
            {
                // The indexer adds a missing key or replaces the value of an existing one, so
                // unlike AddIfNotExist this never fails on duplicates.
                internalDictionary[_key] = _value;
            }
            finally
            {
                rwl.ExitWriteLock();
            }
        }

        // functor called if exists, returns bool if exists
        public bool TryRead( K _key, Action<V> _functor )
        {
            bool bItemExists = false;

            rwl.EnterReadLock();
            try
            {
                // The functor runs while the read lock is held, so other readers can run at the
                // same time; with a value-type V it receives a copy.
                bItemExists = internalDictionary.ContainsKey( _key );
                if( bItemExists )
                {
                    _functor( internalDictionary[ _key ] );
                }
            }
            finally
            {
                rwl.ExitReadLock();
            }

            return bItemExists;
        }

        // functor called if exists, returns bool if exists
        public bool TryModify( K _key, Action<V> _functor )
        {
            bool bItemExists = false;

            rwl.EnterWriteLock();
            try
            {
                // The functor runs under the write lock, excluding all other access, but it
                // receives the stored value: changes persist only when a reference-type V is
                // mutated in place, while a value-type V is changed as a copy that is discarded.
                bItemExists = internalDictionary.ContainsKey( _key );
                if( bItemExists )
                {
                    _functor( internalDictionary[ _key ] );
                }
            }
            finally
            {
                rwl.ExitWriteLock();
            }

            return bItemExists;
        }

        public void RemoveIfExist( K _key )
        {
            rwl.EnterWriteLock();
            try
            {
                // Remove on an absent key just returns false, which is ignored here.
                internalDictionary.Remove(_key);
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
                internalDictionary.Clear();
            }
            finally
            {
                rwl.ExitWriteLock();
            }
        }

        public void ForEach( Action<KeyValuePair<K,V>> _functor )
        {
            rwl.EnterReadLock();
            try
            {
                // The functor is called once per pair while the read lock is held for the whole
                // loop, so writers wait until every call returns.
                Dictionary<K, V>.Enumerator enumerator = internalDictionary.GetEnumerator();
                while( enumerator.MoveNext() )
                {
                    _functor( enumerator.Current );
                }
            }
            finally
            {
                rwl.ExitReadLock();
            }
        }

        public List<KeyValuePair<K,V>> ToList()
        {
            List<KeyValuePair<K,V>> list = null;
            rwl.EnterReadLock();
            try
            {
                // Builds a new list of the pairs under the read lock; the snapshot stays usable
                // after the lock is released.
                list = internalDictionary.ToList();
            }
            finally
            {
                rwl.ExitReadLock();
            }

            return list;
        }

        public int Count()
        {
            int count = 0;

            rwl.EnterReadLock();
            try
            {
                count = internalDictionary.Count();
            }
            finally
            {
                rwl.ExitReadLock();
            }

            return count;
        }

        public bool ContainsKey(K _key)
        {
            bool bExists = false;

            rwl.EnterReadLock();
            try
            {
                bExists = internalDictionary.ContainsKey( _key );
            }
            finally
            {
                rwl.ExitReadLock();
            }

            return bExists;
        }
        
        public bool Any()
        {
            bool bExists = false;

            rwl.EnterReadLock();
            try
            {
                bExists = internalDictionary.Any();
            }
            finally
            {
                rwl.ExitReadLock();
            }

            return bExists;
        }

        public bool Any( Func<KeyValuePair<K,V>, bool> _functor )
        {
            bool bExists = false;

            rwl.EnterReadLock();
            try
            {
                bExists = internalDictionary.Any( _functor );
            }
            finally
            {
                rwl.ExitReadLock();
            }

            return bExists;
        }

        /// <summary>
        /// These expose the lock so a caller can group several steps, such as an enumeration with
        /// GetEnumerator, under one hold; each Enter needs a matching Exit.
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

        public Dictionary<K,V>.Enumerator GetEnumerator()
        {
            // Takes no lock of its own; a public GetEnumerator also lets foreach run directly on
            // this class, and consistency during that loop depends on the caller holding
            // EnterReadLock.
            return internalDictionary.GetEnumerator();
        }

        /// <summary>
        /// Protected so subclasses can reach the lock and the dictionary directly.
        /// </summary>
        protected ShardsReaderWriterLock            rwl;
        protected Dictionary<K,V>                    internalDictionary = new Dictionary<K,V>();
    }
}

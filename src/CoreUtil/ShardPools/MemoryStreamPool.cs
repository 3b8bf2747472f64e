/*
 * Two pools hand out reusable objects from a lock-guarded queue: MemoryStreamPool for MemoryStream
 * instances and ByteBufferPool for fixed-length byte arrays. Each pre-fills initialCapacity items
 * and grows by growRate items whenever an acquire finds the queue empty, counting those empty hits
 * as misses. Callers hand items back through the release method so later acquires reuse them, and
 * GetStats reports the counts.
 */
using System.IO;
using System.Collections.Generic;

namespace CoreUtil.ShardPools
{
    public class MemoryStreamPool
    {
        public MemoryStreamPool( string name, int bufferSize, int initialCapacity, int growRate )
        {
            m_Name = name;
            m_InitialCapacity = initialCapacity;
            m_BufferSize = bufferSize;
            m_GrowRate = growRate;

            m_FreeStreams = new Queue<MemoryStream>( initialCapacity );

            // Each pre-built stream starts with bufferSize as its capacity, so writes up to that
            // size need no reallocation.
            for( int i = 0; i < initialCapacity; ++i )
            {
                m_FreeStreams.Enqueue( new MemoryStream( bufferSize ) );
            }
        }

        public MemoryStream AcquireStream()
        {
            lock( this )
            {
                if( m_FreeStreams.Count > 0 )
                    return m_FreeStreams.Dequeue();

                // On an empty queue the miss is counted and growRate streams are built in one go;
                // one is returned and the rest stay queued. Example: growRate 4 leaves 3 free and
                // misses at 1. With growRate 0 or less nothing is added and Dequeue throws
                // InvalidOperationException.
                ++m_Misses;

                for( int i = 0; i < m_GrowRate; ++i )
                {
                    m_FreeStreams.Enqueue( new MemoryStream( m_BufferSize ) );
                }

                return m_FreeStreams.Dequeue();
            }
        }

        public void ReleaseStream( MemoryStream stream )
        {
            if( stream == null )
                return;

            lock( this )
            {
                // SetLength(0) discards the old content and moves Position back to 0 while keeping
                // the grown buffer, so the next caller starts with an empty stream.
                stream.SetLength( 0 );
                m_FreeStreams.Enqueue( stream );
            }
        }

        /// <summary>
        /// Clears only the free queue; streams already handed out are not tracked and can still be
        /// released back afterwards.
        /// </summary>
        public void Free()
        {
            m_FreeStreams.Clear();
        }

        public void GetStats( out string name, out int freeCount, out int initialCapcity, out int currentCapacity, out int bufferSize, out int misses )
        {
            lock( this )
            {
                name = m_Name;
                freeCount = m_FreeStreams.Count;
                initialCapcity = m_InitialCapacity;
                // Derived, not counted: the initial fill plus every growth step. Example:
                // initialCapacity 8, growRate 4 and 2 misses report 16; items released from
                // outside the pool are not included.
                currentCapacity = m_InitialCapacity + ( m_Misses * m_GrowRate );
                bufferSize = m_BufferSize;
                misses = m_Misses;
            }
        }

        private string m_Name;
        private int m_InitialCapacity;
        private int m_BufferSize;
        private int m_Misses;
        private int m_GrowRate;

        private Queue<MemoryStream> m_FreeStreams;
    }

    // many of the same concepts from the memorystreampool, applied to raw byte buffers
    public class ByteBufferPool
    {
        public ByteBufferPool( string name, int bufferSize, int initialCapacity, int growRate )
        {
            m_Name = name;
            m_InitialCapacity = initialCapacity;
            m_BufferSize = bufferSize;
            m_GrowRate = growRate;

            m_FreeStreams = new Queue<byte[]>( initialCapacity );

            for( int i = 0; i < initialCapacity; ++i )
            {
                m_FreeStreams.Enqueue( new byte[ bufferSize ] );
            }
        }

        public byte[] AcquireBuffer()
        {
            lock( this )
            {
                if( m_FreeStreams.Count > 0 )
                    return m_FreeStreams.Dequeue();

                ++m_Misses;

                for( int i = 0; i < m_GrowRate; ++i )
                {
                    m_FreeStreams.Enqueue( new byte[ m_BufferSize ] );
                }

                return m_FreeStreams.Dequeue();
            }
        }

        public void ReleaseBuffer( byte[] buffer )
        {
            if( buffer == null )
                return;
            // Buffers of any other length are dropped silently, so every queued buffer has exactly
            // m_BufferSize bytes; contents are not cleared, so an acquired buffer may still hold
            // earlier data.
            if( buffer.Length != m_BufferSize )
                return;

            lock( this )
            {
                m_FreeStreams.Enqueue( buffer );
            }
        }

        public void Free()
        {
            m_FreeStreams.Clear();
        }

        public void GetStats( out string name, out int freeCount, out int initialCapcity, out int currentCapacity, out int bufferSize, out int misses )
        {
            lock( this )
            {
                name = m_Name;
                freeCount = m_FreeStreams.Count;
                initialCapcity = m_InitialCapacity;
                currentCapacity = m_InitialCapacity + ( m_Misses * m_GrowRate );
                bufferSize = m_BufferSize;
                misses = m_Misses;
            }
        }

        private string m_Name;
        private int m_InitialCapacity;
        private int m_BufferSize;
        private int m_Misses;
        private int m_GrowRate;

        private Queue<byte[]> m_FreeStreams;
    }
}

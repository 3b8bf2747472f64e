/*
 * Wraps one root QuadTreeNode built over a fixed rectangle and forwards inserts, counts, queries
 * and ForEach visits to it, passing smallestSize on every insert. Both list-returning queries fill
 * one results list owned by the tree.
 */
using System.Collections.Generic;

namespace CoreUtil.ShardEngineMath
{
    public class QuadTree<T> where T : class, IHasRect
    {
        // Nested Types
        public delegate void QTAction(QuadTreeNode<T> obj);

        // Constructors
        public QuadTree(AARect2 rectangle, float smallestSize)
        {
            m_rectangle = rectangle;
            m_root = new QuadTreeNode<T>(m_rectangle);
            m_smallestSize = smallestSize;
        }

        public int Count { get { return m_root.Count; } }

        // Operations
        public void Insert(T item)
        {
            // The same minimum size fixed at construction is handed down with every item.
            m_root.Insert(item, m_smallestSize);
        }

        /// <summary>
        /// Returns m_results itself, not a copy, so the next Query call clears the list a caller
        /// may still hold; copy it to keep results. Here maxResults only sets the list's starting
        /// capacity.
        /// </summary>
        public List<T> Query(AARect2 area, int maxResults)
        {
            InitResults(maxResults);
            m_root.Query(area, ref m_results);

            return m_results;
        }

        public T QueryOne(AARect2 area)
        {
            return m_root.QueryOne(area);
        }

        public List<T> Query(Vec3 loc, int maxResults)
        {
            InitResults(maxResults);
            m_root.Query(loc, ref m_results);

            return m_results;
        }

        public T QueryOne(Vec3 area)
        {
            return m_root.QueryOne(area);
        }

        public void ForEach(QTAction action)
        {
            m_root.ForEach(action);
        }

        // utils
        void InitResults(int maxResults)
        {
            // Capacity only grows, so a later query with a smaller maxResults keeps the larger
            // buffer.
            if (m_results == null)
            {
                m_results = new List<T>(maxResults);
            }
            else
            {
                // Cleared on every query, so no result of the previous query remains.
                if (m_results.Capacity < maxResults)
                    m_results.Capacity = maxResults;
                m_results.Clear();
            }
        }

        private QuadTreeNode<T> m_root;
        private List<T> m_results;
        private AARect2 m_rectangle;
        private float m_smallestSize;
    }
}

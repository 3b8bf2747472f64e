/*
 * Orders keys by their own CompareTo but never reports two keys as equal.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CoreUtil
{
    public class DuplicateKeyComparer<TKey>
                : IComparer<TKey> where TKey : IComparable
    {
        #region IComparer<TKey> Members

        public int Compare(TKey x, TKey y)
        {
            int result = x.CompareTo(y);
            // Equal keys return 1, so x sorts after y and Compare(a, a) is never 0.
            if (result == 0)
                return 1;
            else
                return result;
        }
        #endregion
    }
}

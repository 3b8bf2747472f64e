using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SharePodLib.Databinding
{
    public partial class SortableFilteringBindingList<T> : BindingList<T>, IBindingListView
    {
        // The relationship between the OriginalList and the BindingList is that the BindingList "borrows"
        // the references for the items in the OriginalList. For example, adding new items to the BindingList will
        // also add the new items to the OriginalList. Removing items from the BindingList will remove the references
        // from the OriginalList, etc.

        internal SortableFilteringBindingList()
            : base()
        {
            // Starts empty; DataBoundList mirrors adds and removes into it only after it has
            // items.
            this.OriginalListContainer = new List<T>();
        }

        protected List<T> OriginalList
        {
            get
            {
                return this.OriginalListContainer;
            }
        }

        /// <summary>
        /// Sorts the items in place and marks the list sorted only when they are held in a
        /// List&lt;T&gt;.
        /// </summary>
        public void ApplyCustomSort(IComparer<T> comparer)
        {
            List<T> mList = this.Items as List<T>;
            if (mList != null)
            {
                mList.Sort(comparer);
                this._isSorted = true;

            }
            else
            {
                this._isSorted = false;
            }
            // Raised even when nothing was sorted, so bound controls always reread the list.
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }
    }
}

/*
 * A binding list that copies added and removed items into OriginalList whenever that list already
 * holds items. Removing and adding new items through the binding UI is turned off, and editing is
 * allowed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SharePodLib.Databinding
{
    public class DataBoundList<T> : SortableFilteringBindingList<T>
    {
        internal DataBoundList()
        {
            AllowRemove = false;
            AllowEdit = true;
            AllowNew = false;
            this.ListChanged += new ListChangedEventHandler(DataBoundList_ListChanged);
            // Events are switched off after subscribing, so BindingList's own add events do not
            // reach the mirroring handler until a caller turns RaiseListChangedEvents back on.
            this.RaiseListChangedEvents = false;
        }

        protected override void RemoveItem(int index)
        {
            if (this.OriginalList.Count > 0)
            {
                // The item is removed from OriginalList before base.RemoveItem, so this[index]
                // still refers to it. An empty OriginalList is left untouched.
                this.OriginalList.Remove(this[index]);
            }
            base.RemoveItem(index);
        }

        //When a new item is added to the list, make sure both lists get the update
        private void DataBoundList_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemAdded)
            {
                if (this.OriginalList.Count > 0)
                {
                    this.OriginalList.Add(this[e.NewIndex]);
                }
            }
        }

        public List<T> FindAll(Predicate<T> match)
        {
            // Searches only the visible Items, not OriginalList. The cast holds because the
            // parameterless BindingList constructor backs Items with a List<T>.
            return ((List<T>)this.Items).FindAll(match);
        }
    }
}

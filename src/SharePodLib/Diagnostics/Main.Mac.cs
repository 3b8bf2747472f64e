/*
 * Stores the target of a trace listener, and defines a bindable list that mirrors removals and
 * additions onto its OriginalList whenever that list has items.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using ICSharpCode.SharpZipLib.Zip;

using MonoMac.AppKit;
using MonoMac.Foundation;
using SharePodLib.Databinding;
namespace SharePodLib.Diagnostics {
    partial class TargetTraceListener : TraceListener {
		public TargetTraceListener (object target) {
			this.target = target;
		}
	}
}
namespace SharePodLib.Databinding {
    public class DataBoundList<T> : SortableFilteringBindingList<T> {
        /// <summary>
        /// Wraps a list, so that Databinding can happen while still being able to easily Modify the List
        /// </summary>
        internal DataBoundList (){
            AllowRemove = false;
            AllowEdit = true;
            AllowNew = false;
            ListChanged += OnListChanged;
            RaiseListChangedEvents = false;
        }
        /// <summary>
        /// Reads the item before base.RemoveItem drops it, because afterwards the index would point
        /// at the next item or fall out of range.
        /// </summary>
        protected override void RemoveItem (int index){
            if (OriginalList.Count>0) OriginalList.Remove (this[index]);
            base.RemoveItem (index);
        }
        /// <summary>
        /// Reacts only to ItemAdded, copying the new item at NewIndex into OriginalList; an empty
        /// OriginalList is left untouched.
        /// </summary>
        void OnListChanged (object sender, System.ComponentModel.ListChangedEventArgs e){
            if (e.ListChangedType == System.ComponentModel.ListChangedType.ItemAdded && OriginalList.Count > 0)OriginalList.Add(this[e.NewIndex]);
        }
        public List<T> FindAll (Predicate<T> match) {
            return ((List<T>)Items).FindAll (match);
        }
    }
}

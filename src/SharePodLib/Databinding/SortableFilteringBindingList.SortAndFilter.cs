using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SharePodLib.Databinding
{
	/// <summary>
	/// The rest of SortableFilteringBindingList: the original list it mirrors and sorting by
	/// property (IBindingListView). Filtering is not offered.
	/// </summary>
	public partial class SortableFilteringBindingList<T>
	{
		private List<T> OriginalListContainer;
		private bool _isSorted;
		private ListSortDescriptionCollection _sortDescriptions;

		protected override bool SupportsSortingCore
		{
			get { return true; }
		}

		protected override bool IsSortedCore
		{
			get { return _isSorted; }
		}

		protected override void ApplySortCore(PropertyDescriptor property, ListSortDirection direction)
		{
			// Single-property sorts go through ApplySort, so SortDescriptions also reports them.
			ApplySort(new ListSortDescriptionCollection(new[] { new ListSortDescription(property, direction) }));
		}

		protected override void RemoveSortCore()
		{
			_isSorted = false;
			// Only the sort state is cleared; the items keep their current order.
			_sortDescriptions = null;
		}

		/// <summary>
		/// Sorts by each description in turn, the first deciding first.
		/// </summary>
		public void ApplySort(ListSortDescriptionCollection sorts)
		{
			_sortDescriptions = sorts;
			// The first description with unequal values decides. Descending only negates that
			// result, so equal values fall through to the next description.
			ApplyCustomSort(Comparer<T>.Create((a, b) =>
			{
				foreach (ListSortDescription sort in sorts)
				{
					// Comparer<object>.Default puts null before any value and throws
					// ArgumentException when neither value implements IComparable.
					int result = Comparer<object>.Default.Compare(sort.PropertyDescriptor.GetValue(a), sort.PropertyDescriptor.GetValue(b));
					if (result != 0)
						return sort.SortDirection == ListSortDirection.Ascending ? result : -result;
				}
				return 0;
			}));
		}

		public ListSortDescriptionCollection SortDescriptions
		{
			get { return _sortDescriptions; }
		}

		public bool SupportsAdvancedSorting
		{
			get { return true; }
		}

		public string Filter
		{
			get { return null; }
			set { throw new NotSupportedException(); }
		}

		public void RemoveFilter()
		{
		}

		public bool SupportsFiltering
		{
			get { return false; }
		}
	}
}

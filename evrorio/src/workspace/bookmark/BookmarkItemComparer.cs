/*
 * Adds the item-only sort keys Source, UseCount, CreationTime and LastUsedTime to the node
 * comparer. These keys are used only when both nodes are items. When either node is a folder, or
 * the property name is unknown, the comparison falls back to the base rules for Type and Name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using evrorio.workspace.bookmark.abstracts;

namespace evrorio.workspace.bookmark
{
	public sealed class BookmarkItemComparer : BookmarkNodeComparer
	{
		#region Constructors
	
		public BookmarkItemComparer(params SortDescription[] descriptions)
			: base(descriptions)
		{
		}

		#endregion // Constructors

		#region Methods

		protected override int Compare(SortDescription description, BookmarkNodeViewModel x, BookmarkNodeViewModel y)
		{
			var item1 = x as BookmarkItemViewModel;
			var item2 = y as BookmarkItemViewModel;
			// When a folder is involved, an item-only key reaches the base method, which returns 0
			// for it, so the next description decides.
			if ((item1 == null) || (item2 == null))
				return base.Compare(description, x, y);

			int result = 0;
			switch (description.PropertyName)
			{
			case "Source":
				{
					// Source uses the same NameComparer as names; descending order swaps the
					// operands instead of negating the result.
					if (description.Direction == ListSortDirection.Ascending)
						result = NameComparer.Compare(item1.Source, item2.Source);
					else
						result = NameComparer.Compare(item2.Source, item1.Source);
				}
				break;
			case "UseCount":
				{
					if (description.Direction == ListSortDirection.Ascending)
						result = item1.UseCount.CompareTo(item2.UseCount);
					else
						result = item2.UseCount.CompareTo(item1.UseCount);
				}
				break;
			case "CreationTime":
				{
					if (description.Direction == ListSortDirection.Ascending)
						result = item1.CreationTime.CompareTo(item2.CreationTime);
					else
						result = item2.CreationTime.CompareTo(item1.CreationTime);
				}
				break;
			case "LastUsedTime":
				{
					if (description.Direction == ListSortDirection.Ascending)
						result = item1.LastUsedTime.CompareTo(item2.LastUsedTime);
					else
						result = item2.LastUsedTime.CompareTo(item1.LastUsedTime);
				}
				break;
			default:
				return base.Compare(description, x, y);
			}

			return result;
		}

		#endregion // Methods
	}
}

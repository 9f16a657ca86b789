/*
 * Orders bookmark tree nodes by a list of sort descriptions, applied in the order given. The first
 * description that yields a nonzero result decides the order, and later descriptions only break
 * ties. Each description names a property, Type or Name, and a direction. Names use natural string
 * ordering.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using evrorio.workspace.bookmark.abstracts;
using evrorio.FileManager;

namespace evrorio.workspace.bookmark
{
	public class BookmarkNodeComparer : IComparer<BookmarkNodeViewModel>, IComparer
	{
		private readonly IReadOnlyCollection<SortDescription> _descriptions;
		private readonly NaturalStringComparer _nameComparer = new NaturalStringComparer();
		protected NaturalStringComparer NameComparer => _nameComparer;

		public BookmarkNodeComparer(params SortDescription[] descriptions)
		{
			_descriptions = descriptions;
		}

		/// <summary>
		/// A descending direction swaps the arguments instead of negating the result. A property
		/// name other than Type or Name returns 0 and so never decides the order.
		/// </summary>
		protected virtual int Compare(SortDescription description, BookmarkNodeViewModel x, BookmarkNodeViewModel y)
		{
			switch (description.PropertyName)
			{
				case nameof(BookmarkNodeViewModel.Type):
					return description.Direction == ListSortDirection.Ascending
						? x.Type.CompareTo(y.Type)
						: y.Type.CompareTo(x.Type);
				case nameof(BookmarkNodeViewModel.Name):
					return description.Direction == ListSortDirection.Ascending
						? _nameComparer.Compare(x.Name, y.Name)
						: _nameComparer.Compare(y.Name, x.Name);
				default:
					return 0;
			}
		}
		#region IComparer parts
		public int Compare(object x, object y)
		{
			// An argument that is not a bookmark node becomes null through the cast, so it
			// compares as equal to anything.
			return Compare(x as BookmarkNodeViewModel, y as BookmarkNodeViewModel);
		}
		public int Compare(BookmarkNodeViewModel x, BookmarkNodeViewModel y)
		{
			// If either side is null the nodes count as equal, so nulls are not pushed to either
			// end.
			if (x == null ||  y == null)
			{
				return 0;
			}

			int returnValue = 0;
			// With no descriptions the loop never runs and every pair compares as 0.
			foreach (var description in _descriptions)
			{
				returnValue = Compare(description, x, y);
				if (returnValue != 0)
				{
					break;
				}
			}

			return returnValue;
		}
		#endregion
	}
}

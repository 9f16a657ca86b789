/*
 * Base comparer for bookmark nodes. It applies a list of sort descriptions in order and moves to
 * the next one only on a tie. Subclasses override the per-description Compare to add keys. The
 * base handles "Type" and "Name" and returns 0 for any other key, so an unknown key never decides
 * the order. Two shared instances sort by name, ascending and descending.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace evrorio.workspace.bookmark.abstracts
{
	public abstract partial class BookmarkNodeComparer : IComparer<BookmarkNodeViewModel>
	{
		#region Constructors
	
		protected BookmarkNodeComparer()
			: this(null)
		{
		}

		protected BookmarkNodeComparer(IReadOnlyCollection<SortDescription> descriptions)
		{
			// A null list defaults to Name ascending, the SortDescription default direction; an
			// empty list throws ArgumentException.
			if (descriptions == null)
				descriptions = new SortDescription[] { new SortDescription() { PropertyName = "Name" } };

			if (descriptions.Count < 1)
				throw new ArgumentException($"{nameof(descriptions)}.Count < 1");

			Descriptions = descriptions;
		}

		#endregion // Constructors

		#region IComparer Members

		public int Compare(BookmarkNodeViewModel x, BookmarkNodeViewModel y)
		{
			foreach (var description in Descriptions)
			{
				// With descriptions Type then Name, nodes of different types are ordered by Type;
				// two nodes of the same type tie on Type and are ordered by Name.
				var result = Compare(description, x, y);

				if (result != 0)
					return result;
			}

			return 0;
		}

		#endregion // IComparer Members

		#region Properties

		public IReadOnlyCollection<SortDescription> Descriptions { get; }

		public static BookmarkNodeComparer NormalCompare { get; } = new NormalBookmarkFolderComparer(new SortDescription[] { new SortDescription() { PropertyName = "Name" } });

		public static BookmarkNodeComparer BackwardCompare { get; } = new BackwardBookmarkFolderComparer(new SortDescription[]
			{
				new SortDescription() { PropertyName = "Name", Direction = ListSortDirection.Descending }
			});

		#endregion // Properties

		#region Methods

		protected virtual int Compare(SortDescription description, BookmarkNodeViewModel x, BookmarkNodeViewModel y)
		{
			switch (description.PropertyName)
			{
			case "Type":
			{
				if (description.Direction == ListSortDirection.Ascending)
				{
					// Enum CompareTo orders by the underlying values of BookmarkNodeType.
					var result = x.Type.CompareTo(y.Type);
					if (result != 0) return result;
				}
				else
				{
					var result = y.Type.CompareTo(x.Type);
					if (result != 0) return result;
				}
			}
			break;
			case "Name":
			{
				if (description.Direction == ListSortDirection.Ascending)
				{
					var result = NameComparer.Compare(x.Name, y.Name);
					if (result != 0) return result;
				}
				else
				{
					// Descending order swaps the operands rather than negating the result.
					var result = NameComparer.Compare(y.Name, x.Name);
					if (result != 0) return result;
				}
			}
			break;
			}

			return 0;
		}

		#endregion // Methods
	}

	public sealed class NormalBookmarkFolderComparer : BookmarkNodeComparer
	{
		#region Constructors

		public NormalBookmarkFolderComparer(IReadOnlyCollection<SortDescription> descriptions)
			: base(descriptions)
		{
		}

		#endregion // Constructors
	}

	public sealed class BackwardBookmarkFolderComparer : BookmarkNodeComparer
	{
		#region Constructors
	
		public BackwardBookmarkFolderComparer(IReadOnlyCollection<SortDescription> descriptions)
			: base(descriptions)
		{
		}

		#endregion // Constructors
	}
}

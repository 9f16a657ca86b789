/*
 * Supplies bookmark node comparers with a name comparer.
 */
using System.Collections.Generic;
using evrorio.FileManager;

namespace evrorio.workspace.bookmark.abstracts
{
	public abstract partial class BookmarkNodeComparer
	{
		#region Properties

		/// <summary>
		/// Created once per instance and never replaced.
		/// </summary>
		protected IComparer<string> NameComparer { get; } = new NaturalStringComparer();

		#endregion // Properties
	}
}

namespace evrorio.workspace.bookmark.abstracts
{
	/// <summary>
	/// The kind of a bookmark node. The value is stored in BookmarkData, so the order must not
	/// change.
	/// </summary>
	public enum BookmarkNodeType
	{
		Folder,
		Item
	}
}

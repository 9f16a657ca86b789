using System;

namespace evrorio.workspace.bookmark.messages {
	/// <summary>
	/// Bookmark messenger tokens.
	/// </summary>
	public static class BookmarkTokens {
		/// <summary>
		/// View messenger token
		/// </summary>
		public static readonly object View = Guid.NewGuid();
	}
}

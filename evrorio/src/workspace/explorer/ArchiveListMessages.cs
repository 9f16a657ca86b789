using GalaSoft.MvvmLight.Messaging;

namespace evrorio.workspace.explorer
{
	public static class ArchiveListMessages
	{
		/// <summary>
		/// Asks the archive list view to sort its items again.
		/// </summary>
		public sealed class SortRequested : MessageBase
		{
		}
	}
}

/*
 * Sends requests to bring an archive into view through a messenger, tagged with the explorer
 * view's token.
 */
using System;
using GalaSoft.MvvmLight.Messaging;

namespace evrorio.workspace.explorer.messages
{
	public static class ExplorerMessages
	{
		public static void Send(BringIntoViewRequest message, IMessenger messenger = null)
		{
			// With no messenger given, the default one is used.
			if (messenger == null) messenger = Messenger.Default;
			messenger.Send(message, ExplorerTokens.ExplorerView);
		}

		public sealed class BringIntoViewRequest : MessageBase
		{
			public BringIntoViewRequest(ArchiveViewModel archive)
			{
				this.Archive = archive;
			}

			public ArchiveViewModel Archive { get; }
		}
	}

	public static class ExplorerTokens
	{
		/// <summary>
		/// A new Guid each run, so only receivers registered with this object get these messages.
		/// </summary>
		public static readonly object ExplorerView = Guid.NewGuid();
	}
}

using System;
using System.Collections.Generic;
using System.Windows.Media;

using GalaSoft.MvvmLight.Messaging;
using evrorio.annotations;


namespace evrorio.workspace.layout {

	public static class NewLayoutDialogMessages {
		/// <summary>
		/// Sent when the dialog is accepted, asking for the current layout to be saved under Name.
		/// </summary>
		public sealed class Submit : MessageBase {
			public string Name { get; private set; }
			public IReadOnlyCollection<byte[]> Snapshots { get; private set; }

			public Submit([NotNull] NewLayoutDialogViewModel dialog) {
				Name = dialog.Name;
				Snapshots = dialog.Snapshots;
			}
		}

		/// <summary>
		/// Asks each picture view for the visual to take a snapshot of; every view that answers
		/// calls Execute once.
		/// </summary>
		public sealed class RequestSnapshot : NotificationMessageAction<Visual> {
			public RequestSnapshot([NotNull] Action<Visual> callback)
				: base(nameof(RequestSnapshot), callback) {
			}
		}
	}
}

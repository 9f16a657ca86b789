using GalaSoft.MvvmLight.Messaging;
using evrorio.annotations;


namespace evrorio.workspace.layout {

	public static class LayoutManagerDialogMessages {
		/// <summary>
		/// Asks for the given layout to be applied.
		/// </summary>
		public sealed class LoadRequest : MessageBase {
			public Layout Layout { get; private set; }
			public LayoutData LayoutData { get; private set; }

			public LoadRequest([NotNull] Layout layout, [NotNull] LayoutData layoutData) {
				Layout = layout;
				LayoutData = layoutData;
			}
		}

		/// <summary>
		/// Sent after the layout and its data have been deleted from the store.
		/// </summary>
		public sealed class Deleted : MessageBase {
			public Layout Layout { get; private set; }
			public LayoutData LayoutData { get; private set; }

			public Deleted([NotNull] Layout layout, [NotNull] LayoutData layoutData) {
				Layout = layout;
				LayoutData = layoutData;
			}
		}
	}
}

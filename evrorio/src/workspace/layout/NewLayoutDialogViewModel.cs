/*
 * Backs the new-layout dialog. The name defaults to the current date and time and is checked by
 * its MinLength attribute through UpdateErrors. Construction asks, by messenger, for a visual to
 * snapshot. The callback renders that visual, scales it to 128 pixels on its longer side, encodes
 * it as PNG and keeps the bytes in Snapshots. Ok sends a Submit message carrying this view model
 * and is enabled only while there are no validation errors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using GalaSoft.MvvmLight.CommandWpf;

using evrorio.annotations;
using evrorio.validation.abstracts;


namespace evrorio.workspace.layout {

	public sealed class NewLayoutDialogViewModel : ValidationViewModelBase {
		#region Model Property
	
		string _name;
		[MinLength(1, ErrorMessage = "NewLayoutDialog.Validation.InvalidNameLength")]
		public string Name {
			get { return _name; }
			set {
				if (Set(ref _name, value)) {
					UpdateErrors(_name);
				}
			}
		}

		#endregion

		#region Additional Property

		public IReadOnlyCollection<byte[]> Snapshots { get; private set; }

		#endregion

		#region Life cycle
		
		public NewLayoutDialogViewModel() {
			// DateTime.ToString formats with the current culture, so the default name depends on
			// the user's settings.
			Name = DateTime.Now.ToString();
			Snapshots = TakeSnapshots();

			Commands = new CommandCollection(this);
		}

		[ItemCanBeNull]
		IReadOnlyCollection<byte[]> TakeSnapshots() {
			var snapshots = new List<byte[]>();

			var size = 128;
			// Snapshots is the same list object the callback adds to. A recipient that calls back
			// during Send fills it before the constructor returns; a later call still shows up in
			// it.
			MessengerInstance.Send(new NewLayoutDialogMessages.RequestSnapshot(visual => {
				// Validations
				if (visual == null) { return; }

				// Draw
				var bounds = VisualTreeHelper.GetDescendantBounds(visual);
				// At 96 DPI, pixel size equals the visual's device-independent size, truncated to
				// whole pixels.
				var target = new RenderTargetBitmap(
					(int)bounds.Width, (int)bounds.Height, 96, 96, PixelFormats.Pbgra32);
				var drawing = new DrawingVisual();
				using (var context = drawing.RenderOpen()) {
					var brush = new VisualBrush(visual);
					context.DrawRectangle(brush, null, new Rect(new Point(), bounds.Size));
				}
				target.Render(drawing);
				target.Freeze();

				// Resize
				var w = target.PixelWidth;
				var h = target.PixelHeight;
				// Scales by the longer side so the result fits in 128 by 128. For example, 800x600
				// gives 0.16 and 128x96, and 300x600 gives 64x128. A 64x32 visual is enlarged to
				// 128x64.
				var scale =
					w >= h ? (double)size / w :
					(double)size / h;
				var resizedTarget = new TransformedBitmap(target, 
					new ScaleTransform(scale, scale));
				resizedTarget.Freeze();

				// Make png file
				var frame = BitmapFrame.Create(resizedTarget);
				frame.Freeze();
				var encoder = new PngBitmapEncoder();
				encoder.Frames.Add(frame);

				var file = new MemoryStream();
				encoder.Save(file);
				file.Position = 0;

				// Save in memory
				snapshots.Add(file.ToArray());
			}));

			return snapshots;
		}

		#endregion

		#region Commands

		public CommandCollection Commands { get; private set; }
		public sealed class CommandCollection {
			public ICommand Ok { get; private set; }

			public CommandCollection([NotNull] NewLayoutDialogViewModel parent) {
				Ok = new RelayCommand(parent.Command_Ok_Execute, parent.Command_Ok_CanExecute);
			}
		}

		void Command_Ok_Execute() {
			MessengerInstance.Send(new NewLayoutDialogMessages.Submit(this));
		}
		bool Command_Ok_CanExecute() {
			// HasErrors reflects the Name validation, so an empty name disables Ok.
			return !HasErrors;
		}

		#endregion
	}
}

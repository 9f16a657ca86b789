/*
 * Wraps a Layout model for display and editing. Name, LoadCount and LastLoadTime write through to
 * the model and set IsDirty only when the value changes; the layout manager's Commit reads IsDirty
 * to decide what to store. The model's snapshot byte arrays become frozen BitmapImages once, in
 * the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;

using GalaSoft.MvvmLight;
using evrorio.annotations;


namespace evrorio.workspace.layout {

	public sealed class LayoutViewModel : ViewModelBase {
		#region Model Property

		[NotNull]
		public string Name {
			get { return Model.Name; }
			set {
				// Set works on a local copy, raising PropertyChanged and returning true only when
				// the value differs. Assigning the same name leaves both the model and IsDirty
				// untouched.
				var current = Model.Name;
				if (Set(ref current, value)) {
					Model.Name = current;
					IsDirty = true;
				}
			}
		}

		public long LoadCount {
			get { return Model.LoadCount; }
			set {
				var current = Model.LoadCount;
				if (Set(ref current, value)) {
					Model.LoadCount = current;
					IsDirty = true;
				}
			}
		}

		public DateTime LastLoadTime {
			get { return Model.LastLoadTime; }
			set {
				var current = Model.LastLoadTime;
				if (Set(ref current, value)) {
					Model.LastLoadTime = current;
					IsDirty = true;
				}
			}
		}

		public DateTime CreationTime {
			get { return Model.CreationTime; }
		}

		#endregion

		#region Additional Property

		public IReadOnlyCollection<BitmapImage> Snapshots { get; private set; }

		#endregion

		public bool IsDirty { get; set; }

		#region Life cycle

		public Layout Model { get; private set; }
		public LayoutViewModel([NotNull] Layout model) {
			Model = model;

			var snapshots = new List<BitmapImage>();
			// Each stored byte array becomes a read-only stream source. Freeze makes the image
			// unmodifiable and usable from other threads.
			foreach (var x in Model.Snapshots) {
				var image = new BitmapImage();
				image.BeginInit();
				image.StreamSource = new MemoryStream(x, writable: false);
				image.CacheOption = BitmapCacheOption.None;
				image.EndInit();
				image.Freeze();

				snapshots.Add(image);
			}

			Snapshots = snapshots;
		}

		#endregion
	}
}

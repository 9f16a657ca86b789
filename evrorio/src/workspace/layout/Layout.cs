using System;
using System.Collections.Generic;

using evrorio.annotations;
using evrorio.corelib.service.datastore.abstracts;
using evrorio.corelib.service.datastore.attributes;


namespace evrorio.workspace.layout {

	/// <summary>
	/// A saved layout as the layout manager lists it. The layout itself is kept apart in a
	/// <see cref="LayoutData" /> with the same Id, so listing does not load it.
	/// </summary>
	[DataStore("layout", "layouts")]
	public sealed class Layout : IBlob {
		public string Name { get; set; }
		public DateTime CreationTime { get; set; }
		public DateTime LastLoadTime { get; set; }
		public long LoadCount { get; set; }
		/// <summary>
		/// PNG images of the pictures shown when the layout was saved.
		/// </summary>
		public List<byte[]> Snapshots { get; set; }

		public Layout() {
		}

		public Layout([NotNull] LayoutMemento memento) {
			Name = memento.Name;
			// Times are stored via ToBinary so DateTimeKind survives the round trip.
			CreationTime = DateTime.FromBinary(memento.CreationTime);
			LastLoadTime = DateTime.FromBinary(memento.LastLoadTime);
			LoadCount = memento.LoadCount;
			Snapshots = memento.Snapshots;
		}

		/// <summary>
		/// The name is the key, so two layouts cannot share a name.
		/// </summary>
		public string Id => Name;

		public IMemento CreateMemento() {
			return new LayoutMemento {
				Name = Name,
				CreationTime = CreationTime.ToBinary(),
				LastLoadTime = LastLoadTime.ToBinary(),
				LoadCount = LoadCount,
				Snapshots = Snapshots,
			};
		}
	}
}

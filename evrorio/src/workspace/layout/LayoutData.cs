using evrorio.annotations;
using evrorio.corelib.service.datastore.abstracts;
using evrorio.corelib.service.datastore.attributes;


namespace evrorio.workspace.layout {

	/// <summary>
	/// The serialized docking layout of the <see cref="Layout" /> with the same Id.
	/// </summary>
	[DataStore("layout", "layout_data")]
	public sealed class LayoutData : IBlob {
		public byte[] Data { get; set; }
		public string Id { get; set; }

		public LayoutData() {
		}

		public LayoutData([NotNull] LayoutDataMemento memento) {
			Data = memento.Data;
			Id = memento.Id;
		}

		public IMemento CreateMemento() {
			return new LayoutDataMemento {
				Id = Id,
				Data = Data,
			};
		}
	}
}

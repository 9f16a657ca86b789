using ProtoBuf;
using evrorio.corelib.service.datastore.abstracts;


namespace evrorio.workspace.layout {

	/// <summary>
	/// Protobuf shape of LayoutData; member numbers are the stored format and must not be
	/// renumbered.
	/// </summary>
	[ProtoContract]
	public sealed class LayoutDataMemento : IMemento {
		[ProtoMember(1)]
		public byte[] Data { get; set; }

		[ProtoMember(100)]
		public string Id { get; set; }
	}
}

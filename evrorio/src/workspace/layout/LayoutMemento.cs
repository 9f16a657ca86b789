using System.Collections.Generic;

using ProtoBuf;
using evrorio.corelib.service.datastore.abstracts;


namespace evrorio.workspace.layout {

	/// <summary>
	/// Protobuf shape of Layout; member numbers are the stored format and must not be renumbered.
	/// </summary>
	[ProtoContract]
	public sealed class LayoutMemento : IMemento {
		[ProtoMember(1)]
		public string Name { get; set; }
		[ProtoMember(2)]
		public long CreationTime { get; set; }
		[ProtoMember(3)]
		public long LastLoadTime { get; set; }
		[ProtoMember(4)]
		public long LoadCount { get; set; }
		/// <summary>
		/// An empty list is not written, so it starts empty rather than null when read back.
		/// </summary>
		[ProtoMember(5)]
		public List<byte[]> Snapshots { get; set; } = new List<byte[]>();

		public string Id => Name;
	}
}

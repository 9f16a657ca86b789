/*
 * Serializable snapshot of the main window's placement and blob Id. The ProtoMember numbers fix
 * each field's wire tag.
 */
using ProtoBuf;
using evrorio.corelib.service.datastore.abstracts;
using evrorio.platform.win32;

namespace evrorio
{

    [ProtoContract]
    public sealed class MainWindowMemento : IMemento
    {

        [ProtoMember(1)]
        public WINDOWPLACEMENT Placement { get; set; }

        [ProtoMember(100)]
        public string Id { get; set; }

    }

}

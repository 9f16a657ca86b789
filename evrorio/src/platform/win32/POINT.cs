/*
 * A Win32 point of two ints, laid out in declaration order for interop and tagged for protobuf
 * storage.
 */
using System.Runtime.InteropServices;
using ProtoBuf;

namespace evrorio.platform.win32
{
    /// <summary>
    /// Win32 の POINT 構造体.
    /// </summary>
    [ProtoContract]
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        [ProtoMember(1)]
        public int X;

        [ProtoMember(2)]
        public int Y;
    }
}

/*
 * A Win32 rectangle laid out in declaration order for P/Invoke and tagged for protobuf storage.
 */
using System.Runtime.InteropServices;
using ProtoBuf;

namespace evrorio.platform.win32
{
    /// <summary>
    /// Win32 の RECT 構造体.
    /// </summary>
    [ProtoContract]
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        [ProtoMember(1)]
        public int Left;

        [ProtoMember(2)]
        public int Top;

        /// <summary>
        /// These are edge coordinates, not width and height, as in Win32.
        /// </summary>
        [ProtoMember(3)]
        public int Right;

        [ProtoMember(4)]
        public int Bottom;
    }
}

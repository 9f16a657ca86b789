/*
 * The window placement that user32's GetWindowPlacement and SetWindowPlacement marshal, also
 * stored with protobuf through the nested POINT and RECT contracts.
 */
using System.Runtime.InteropServices;
using ProtoBuf;

namespace evrorio.platform.win32
{
    /// <summary>
    /// Win32 の WINDOWPLACEMENT 構造体.
    /// </summary>
    /// <remarks>フィールドの並びは Win32 の定義どおり. ProtoMember の番号は保存形式なので変えないこと.</remarks>
    [ProtoContract]
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        /// <summary>
        /// Win32 requires the struct's byte size here before either call.
        /// </summary>
        [ProtoMember(1)]
        public int length;

        [ProtoMember(2)]
        public int flags;

        [ProtoMember(3)]
        public SW showCmd;

        [ProtoMember(4)]
        public POINT ptMinPosition;

        [ProtoMember(5)]
        public POINT ptMaxPosition;

        [ProtoMember(6)]
        public RECT rcNormalPosition;
    }
}

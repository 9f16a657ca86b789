using System;

namespace evrorio.platform.win32
{
    // レガシーなBITを操作する.
    internal static class Win32Utility
    {
        /// <summary>
        /// メッセージの上位16bitを取得.
        /// </summary>
        /// <remarks>元はWinDef.h的な何か</remarks>
        public static int HIWORD(IntPtr ptr) { unchecked { return ((int)ptr.ToInt64() >> 16) & 0xffff; } }
        
        /// <summary>
        /// メッセージの下位16bitを取得.
        /// </summary>
        /// <remarks>元はWinDef.h的な何か</remarks>
        public static int LOWORD(IntPtr ptr) { unchecked { return (int)ptr.ToInt64() & 0xffff; } }
    }
}

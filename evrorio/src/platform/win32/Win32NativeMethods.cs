using System;
using System.Runtime.InteropServices;

namespace evrorio.platform.win32
{
    // user32 の呼び出し.
    internal static class Win32NativeMethods
    {
        /// <summary>
        /// ウィンドウの配置を取得.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

        /// <summary>
        /// ウィンドウの配置を設定.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);
    }
}

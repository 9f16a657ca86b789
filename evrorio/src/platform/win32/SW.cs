namespace evrorio.platform.win32
{
    /// <summary>
    /// ウィンドウの表示状態 (SW_*).
    /// </summary>
    /// <remarks>WINDOWPLACEMENT.showCmd の値. ここにない値もそのまま保存、復元される.</remarks>
    public enum SW
    {
        SHOWNORMAL = 1,
        SHOWMINIMIZED = 2,
    }
}

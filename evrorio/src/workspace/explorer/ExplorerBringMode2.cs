namespace evrorio.workspace.explorer
{
    /// <summary>
    /// What <see cref="ExplorerBringRequest2" /> asks for: a given location, or the archive before or
    /// after the given one.
    /// </summary>
    public enum ExplorerBringMode2
    {
        Move,
        Back,
        Next
    }
}

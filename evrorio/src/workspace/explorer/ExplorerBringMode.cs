namespace evrorio.workspace.explorer
{
    /// <summary>
    /// What <see cref="ExplorerBringRequest" /> asks for: a given location, or the archive before or
    /// after the given one.
    /// </summary>
    public enum ExplorerBringMode
    {
        Move,
        Back,
        Next
    }
}

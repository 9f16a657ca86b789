namespace evrorio.workspace.explorer
{
    /// <summary>
    /// The property the explorer tree sorts by. The member names are used as sort property names,
    /// so they must match the ArchiveViewModel properties.
    /// </summary>
    public enum ExplorerSortProperty
    {
        DisplayName,
        LastModifiedTime,
        CreationTime
    }
}

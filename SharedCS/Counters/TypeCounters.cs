namespace SharedCS.Counters
{
    /// <summary>
    /// Number and total size of the files counted under one name.
    /// </summary>
    public interface ITypeCounter
    {
        string TypeName { get; }
        long TotalFileCount { get; }
        ulong TotalFileSize { get; }
    }

    /// <summary>
    /// A supported type's counter, with the bytes its optimisation reclaimed.
    /// </summary>
    public interface IOptTypeCounter : ITypeCounter
    {
        ulong Reclaimed { get; }
    }

    /// <summary>
    /// Number and size of the items counted under one item-counter type, and of their attachments.
    /// </summary>
    public interface ITypeItemCounter
    {
        string TypeName { get; }
        ulong Size { get; }
        long Count { get; }
        long AttachmentCount { get; }
        ulong AttachmentSize { get; }
    }
}

using System;
using System.IO;
using evrorio.annotations;

namespace evrorio.baselib
{
    /// <summary>
    /// One entry of an archive, normally a picture.
    /// </summary>
    public sealed class ArchiveItem
    {
        [NotNull]
        public Archive Parent { get; }

        [NotNull]
        public string Name { get; set; }

        public long Size { get; set; }

        public DateTime CreationTime { get; set; }

        public DateTime LastModifiedTime { get; set; }

        public bool CanEdit { get; }

        /// <summary>
        /// The extension with its dot, e.g. ".bmp"; empty when the name has none.
        /// </summary>
        [NotNull]
        public string Suffix => Path.GetExtension(Name);

        public ArchiveItem([NotNull] Archive parent, [NotNull] string name, long size, DateTime created, DateTime lastModified, bool canEdit)
        {
            Parent = parent;
            Name = name;
            Size = size;
            CreationTime = created;
            LastModifiedTime = lastModified;
            CanEdit = canEdit;
        }

        /// <summary>
        /// The full path of the item: its archive's location and its own name.
        /// </summary>
        [NotNull]
        public string MakeLocation()
        {
            return Path.Combine(Parent.MakeLocation(), Name);
        }
    }
}

using System;
using System.IO;
using evrorio.annotations;

namespace evrorio.baselib
{
    /// <summary>
    /// A container of pictures: a drive, a folder or an archive file, or an entry that an archive
    /// plugin finds inside one. Parent is null for a top level entry such as a drive.
    /// </summary>
    public sealed class Archive
    {
        [NotNull]
        public string Name { get; set; }

        /// <summary>
        /// Set only for archive files; drives and folders leave it 0.
        /// </summary>
        public long Size { get; set; }

        public DateTime CreationTime { get; set; }

        public DateTime LastModifiedTime { get; set; }

        [CanBeNull]
        public Archive Parent { get; set; }

        /// <summary>
        /// Free for the host's use; reset to null when the archive is unloaded.
        /// </summary>
        [CanBeNull]
        public object Tag { get; set; }

        public bool CanEdit { get; }

        /// <summary>
        /// The extension with its dot, e.g. ".zip"; empty when the name has none.
        /// </summary>
        [NotNull]
        public string Suffix => Path.GetExtension(Name);

        public Archive([NotNull] string name, DateTime created, DateTime lastModified, [CanBeNull] Archive parent, bool canEdit)
        {
            Name = name;
            CreationTime = created;
            LastModifiedTime = lastModified;
            Parent = parent;
            CanEdit = canEdit;
        }

        /// <summary>
        /// The full path built from the parents' names, e.g. "C:\" + "pictures" + "a.zip".
        /// </summary>
        [NotNull]
        public string MakeLocation()
        {
            return Parent == null ? Name : Path.Combine(Parent.MakeLocation(), Name);
        }
    }
}

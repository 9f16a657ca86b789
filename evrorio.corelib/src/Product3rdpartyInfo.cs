using System;
using evrorio.annotations;

namespace evrorio.corelib
{
    /// <summary>
    /// A third-party library the product uses, with its licence text and home page.
    /// </summary>
    public sealed class Product3rdpartyInfo
    {
        [NotNull]
        public string Name { get; }

        [NotNull]
        public string Version { get; }

        [NotNull]
        public string LicenseText { get; }

        [NotNull]
        public Uri Url { get; }

        public Product3rdpartyInfo([NotNull] string name, [NotNull] string version, [NotNull] string licenseText, [NotNull] Uri url)
        {
            Name = name;
            Version = version;
            LicenseText = licenseText;
            Url = url;
        }

        public override string ToString() => $"{Name} {Version}";
    }
}

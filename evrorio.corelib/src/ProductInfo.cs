using System;
using System.Reflection;
using evrorio.annotations;

namespace evrorio.corelib
{
    /// <summary>
    /// The product's own version, read from its assembly.
    /// </summary>
    public sealed class ProductInfo
    {
        [NotNull]
        public Version Version { get; }

        public ProductInfo([NotNull] Assembly assembly)
        {
            Version = assembly.GetName().Version;
        }
    }
}

/*
 * Declares a service contract that picks archive-extraction or picture-decoding plugins by suffix
 * and lists the suffixes a plugin type supports. Lookups favour built-in plugins by default and
 * are annotated never to return null.
 */
using System.Collections.Generic;
using evrorio.annotations;
using evrorio.corelib.service.abstracts;
using evrorio.pluginlib.abstracts;

namespace evrorio.corelib.service.plugin.abstracts {
  public interface IPluginService : IService {
    [NotNull]
    IArchiveExtractPlugin FindArchiveExtractPlugin([NotNull] string suffix, bool preferBuiltin = true);

    [NotNull]
    IPictureDecodePlugin FindPictureDecodePlugin([NotNull] string suffix, bool preferBuiltin = true);

    [NotNull]
    IEnumerable<string> GetPluginSupportSuffixes<TPlugin> () where TPlugin : IFilePlugin;
  }
}

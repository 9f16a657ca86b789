/*
 * Lifecycle contract for every plugin; Initialize receives the host to use.
 */
using evrorio.annotations;

namespace evrorio.pluginlib.abstracts
{
    public interface IPlugin
    {
        void Initialize([NotNull] IPluginHost host);
        void Uninitialize();
    }
}

/*
 * Descriptive plugin details as plain strings; unlike other members here, none carries a NotNull
 * annotation.
 */
using evrorio.annotations;
using evrorio.baselib;

namespace evrorio.pluginlib.abstracts
{
    public interface IPluginMetadata
    {
        string Name { get; }
        string Description { get; }
        string Version { get; }
        string Author { get; }
        string Copyright { get; }
    }
}

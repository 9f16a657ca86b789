/*
 * Finds picture and archive plugins with MEF, in the executing assembly and in a "plugin" folder
 * beside it, then adds the built-in WpfDecoder. Setup runs on the thread pool and starts in the
 * constructor; CreateAsync returns the service only after that task ends. Lookups merge imported
 * and built-in plugins in an order set by preferBuiltin, then pick the first plugin whose suffix
 * list holds the exact suffix. Shutdown uninitializes the imported plugins first, then the
 * built-in ones.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using evrorio.annotations;
using evrorio.baselib;
using evrorio.baselib.abstracts;
using evrorio.corelib.service;
using evrorio.corelib.service.abstracts;
using evrorio.corelib.service.logging.abstracts;
using evrorio.corelib.service.plugin.abstracts;
using evrorio.pluginlib;
using evrorio.pluginlib.abstracts;
using evrorio.servicelib.plugin.builtin;

namespace evrorio.servicelib.plugin
{
    public sealed class PluginService : IPluginService, IService
    {
        /// <summary>
        /// Started by the constructor; CreateAsync awaits it and IService.Initialization returns
        /// the same task, so a failure during setup comes out of either one.
        /// </summary>
        private readonly Task _initialization;
        /// <summary>
        /// Stays null until composition ends; every use goes through ?., so nothing is logged while
        /// it is null.
        /// </summary>
        private ILogger? _logger;
        /// <summary>
        /// Assigned only near the end of initialization, so lookups or Shutdown called before the
        /// task ends will find it null.
        /// </summary>
        private IEnumerable<IPlugin> _builtinPlugins;

        /// <summary>
        /// Filled by ComposeParts(this) in InitializeAsync.
        /// </summary>
        [ImportMany]
        private IEnumerable<Lazy<IPlugin, IPluginMetadata>> _plugins;

        /// <summary>
        /// The constructor is private, so this is the only way to get an instance, and it comes
        /// back only after every plugin's Initialize has run.
        /// </summary>
        public static async Task<IPluginService> CreateAsync([NotNull] IPluginHost host)
        {
            var instance = new PluginService(host);
            await instance._initialization;
            return instance;
        }

        private PluginService([NotNull] IPluginHost host)
        {
            _initialization = InitializeAsync(host);
        }

        private Task InitializeAsync([NotNull] IPluginHost host)
        {
            return Task.Run(() =>
            {
                using (var catalog = new AggregateCatalog(
                    new AssemblyCatalog(System.Reflection.Assembly.GetExecutingAssembly())))
                {
                    // Location can be empty, for example when the assembly is loaded from bytes;
                    // the catalog then holds the executing assembly alone.
                    var assemblyPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    if (!string.IsNullOrWhiteSpace(assemblyPath))
                    {
                        var pluginPath = Path.Combine(assemblyPath, "plugin");
                        // A missing plugin folder is not an error; only the built-in plugins and
                        // this assembly's exports are used.
                        if (Directory.Exists(pluginPath))
                        {
                            catalog.Catalogs.Add(new DirectoryCatalog(pluginPath));
                        }
                    }

                    using (var container = new CompositionContainer(catalog))
                    {
                        // Sets _plugins; a composition error throws here and faults the
                        // initialization task.
                        container.ComposeParts(this);

                        _logger = ServiceManager.GetInstance<ILoggerService>();

                        // Imported plugins are initialized before the built-in ones. Both get the same
                        // host. Their lazy values are created here, while the container that makes
                        // them is still alive; later reads of Value return these instances.
                        foreach (var plugin in _plugins)
                        {
                            plugin.Value.Initialize(host);
                        }
                    }
                }

                // Built-ins are made directly, not through MEF, after the container is disposed.
                _builtinPlugins = new List<IPlugin>()
                {
                    new WpfDecoder(),
                };

                foreach (var plugin in _builtinPlugins)
                {
                    plugin.Initialize(host);
                }

                _logger?.LogInformation($"{GetType().Name} Start.", nameof(InitializeAsync));
            });
        }

        /// <summary>
        /// Deferred query: each enumeration reads Value again, and this returns the instances
        /// created during initialization.
        /// </summary>
        private IEnumerable<TPlugin> GetPlugins<TPlugin>()
            where TPlugin : IPlugin
        {
            return _plugins.Select(x => x.Value).OfType<TPlugin>();
        }

        /// <summary>
        /// Example: with both WpfDecoder and an imported decoder listing ".gif", true puts
        /// WpfDecoder first and false puts it last.
        /// </summary>
        private IEnumerable<TPlugin> GetPluginsFromAll<TPlugin>(bool preferBuiltin)
            where TPlugin : IPlugin
        {
            var plugins = new List<TPlugin>();

            if (preferBuiltin)
            {
                plugins.AddRange(_builtinPlugins.OfType<TPlugin>());
                plugins.AddRange(GetPlugins<TPlugin>());
            }
            else
            {
                plugins.AddRange(GetPlugins<TPlugin>());
                plugins.AddRange(_builtinPlugins.OfType<TPlugin>());
            }

            return plugins;
        }

        /// <summary>
        /// Returns null if no plugin lists the suffix; == is an ordinal, case-sensitive match, so
        /// ".BMP" does not match ".bmp".
        /// </summary>
        IArchiveExtractPlugin IPluginService.FindArchiveExtractPlugin(string? suffix, bool preferBuiltin)
        {
            return GetPluginsFromAll<IArchiveExtractPlugin>(preferBuiltin)
                .FirstOrDefault(x => x.SupportSuffixes.Any(y => y == suffix));
        }

        IPictureDecodePlugin IPluginService.FindPictureDecodePlugin(string? suffix, bool preferBuiltin)
        {
            return GetPluginsFromAll<IPictureDecodePlugin>(preferBuiltin)
                .FirstOrDefault(x => x.SupportSuffixes.Any(y => y == suffix));
        }

        /// <summary>
        /// Example: built-in {".bmp", ".gif"} followed by imported {".gif", ".png"} gives ".bmp",
        /// ".gif", ".png", in first-seen order.
        /// </summary>
        IEnumerable<string> IPluginService.GetPluginSupportSuffixes<TPlugin>()
        {
            // 複数プラグインが同じ拡張子をサポートしている場合があるため、明示組み込みプラグインを優先して抽出する
            var suffixes = new List<string>();
            foreach (var plugin in GetPluginsFromAll<TPlugin>(preferBuiltin: true))
            {
                suffixes.AddRange(plugin.SupportSuffixes.Where(x => !suffixes.Contains(x)));
            }

            return suffixes;
        }

        Task IService.Initialization => _initialization;

        /// <summary>
        /// Order matches initialization. WpfDecoder.Uninitialize joins its thread, so this call
        /// blocks until that thread's loop ends.
        /// </summary>
        void IService.Shutdown(int applicationExitCode)
        {
            foreach (var plugin in _plugins)
            {
                plugin.Value.Uninitialize();
            }

            foreach (var plugin in _builtinPlugins)
            {
                plugin.Uninitialize();
            }

            _logger?.LogInformation($"{GetType().Name} Shutdown.", nameof(IService.Shutdown));
        }
    }
}

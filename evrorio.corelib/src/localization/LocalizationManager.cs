using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using evrorio.annotations;

namespace evrorio.corelib.localization
{
    /// <summary>
    /// The texts of the user interface, one file per culture in one folder: "ja-JP.txt" holds the
    /// texts of ja-JP, one per line as "id &lt;TAB&gt; text &lt;TAB&gt; tool tip" in UTF-8. Blank lines
    /// are skipped.
    /// </summary>
    public sealed class LocalizationManager
    {
        private const string FileExtension = ".txt";

        private readonly Dictionary<string, Dictionary<string, UiString>> _cultures =
            new Dictionary<string, Dictionary<string, UiString>>();

        private LocalizationManager()
        {
        }

        /// <summary>
        /// Reads every culture file in the folder on the thread pool.
        /// </summary>
        [NotNull]
        public static Task<LocalizationManager> CreateAsync([NotNull] string directory)
        {
            return Task.Run(() =>
            {
                var manager = new LocalizationManager();
                foreach (var file in Directory.GetFiles(directory, "*" + FileExtension))
                {
                    var strings = new Dictionary<string, UiString>();
                    foreach (var line in File.ReadAllLines(file, Encoding.UTF8))
                    {
                        if (string.IsNullOrWhiteSpace(line))
                        {
                            continue;
                        }

                        var fields = line.Split('\t');
                        strings[fields[0]] = new UiString
                        {
                            Text = fields.Length > 1 ? fields[1] : string.Empty,
                            ToolTip = fields.Length > 2 ? fields[2] : string.Empty,
                        };
                    }

                    manager._cultures[Path.GetFileNameWithoutExtension(file)] = strings;
                }

                return manager;
            });
        }

        /// <summary>
        /// Returns null when the culture or the id is unknown.
        /// </summary>
        [CanBeNull]
        public UiString FindString([NotNull] string id, [NotNull] string cultureName)
        {
            if (_cultures.TryGetValue(cultureName, out var strings) && strings.TryGetValue(id, out var result))
            {
                return result;
            }

            return null;
        }

        [NotNull]
        public IEnumerable<CultureInfo> GetCultures()
        {
            foreach (var name in _cultures.Keys)
            {
                yield return CultureInfo.GetCultureInfo(name);
            }
        }
    }
}

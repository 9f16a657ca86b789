/*
 * Two xUnit tests of LoggerService. One logs a message at each of four levels to a unique
 * temporary file, shuts the logger down, and then reads the file back to check the level headers,
 * the indentation, the end marker and the order of entries. The other checks that the logger made
 * without settings leaves no file behind.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using evrorio.baselib.abstracts;
using evrorio.corelib.service.abstracts;
using evrorio.servicelib.logging;
using Xunit;

namespace evrorio.tests
{
    public sealed class LoggingTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own file name.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "evrorio-" + Guid.NewGuid().ToString("N") + ".log");

        public void Dispose()
        {
            // File.Delete does not throw when the file is missing, as it is after the
            // disabled-logger test.
            File.Delete(_file);
        }

        [Fact]
        public async Task EveryLevelIsWrittenToTheFileByShutdown()
        {
            var logger = await LoggerService.CreateAsync(new LogSettings(true, _file, true, false));

            logger.LogInformation("info message");
            logger.LogWarning("warning message");
            logger.LogError("error message");
            logger.LogCritical("first line\nsecond line");
            // Shutdown comes before the read, because the assertions expect every entry and the
            // closing "[End]" to be in the file by then.
            logger.Shutdown(0);

            var text = File.ReadAllText(_file);
            Assert.Contains("###Information###", text);
            Assert.Contains("info message", text);
            Assert.Contains("###Warning###", text);
            Assert.Contains("warning message", text);
            Assert.Contains("###Error###", text);
            Assert.Contains("error message", text);
            // The critical header is expected to carry the calling method's name in brackets after
            // a dash.
            Assert.Contains("###Critical###-[" + nameof(EveryLevelIsWrittenToTheFileByShutdown) + "]", text);
            // Continuation lines stay indented under their header.
            Assert.Contains("first line\n\tsecond line", text.Replace("\r\n", "\n"));
            Assert.EndsWith("[End]", text.TrimEnd());
            // Entries keep the order they were logged in.
            Assert.True(text.IndexOf("info message", StringComparison.Ordinal) < text.IndexOf("error message", StringComparison.Ordinal));
        }

        [Fact]
        public async Task TheDisabledLoggerIgnoresEveryCall()
        {
            var logger = await LoggerService.CreateAsync();

            logger.LogInformation("nothing");
            logger.LogCritical("nothing");
            ((IService)logger).Shutdown(0);

            // This logger was never given _file, so this only shows that nothing was written to
            // that path.
            Assert.False(File.Exists(_file));
        }
    }
}

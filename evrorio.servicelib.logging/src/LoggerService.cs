/*
 * Queues log calls and writes them from one background thread to a file, to
 * System.Diagnostics.Trace, or both. Instances come only from CreateAsync, which awaits
 * InitializeAsync. The disabled form creates no queue, thread or writer, so every log call and
 * Shutdown returns at once. Each log method wraps its arguments in a closure that calls Logging,
 * and LoggingThread runs those closures in order. Shutdown stops the thread, which first drains
 * what is left, then closes the file; defining TRACE keeps the Trace calls compiled in.
 */
#define TRACE

using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using evrorio.annotations;
using evrorio.baselib;
using evrorio.baselib.abstracts;
using evrorio.corelib.service.abstracts;
using evrorio.corelib.service.logging.abstracts;

namespace evrorio.servicelib.logging
{
    public sealed class LoggerService : ILoggerService
    {
        /// <summary>
        /// Started in the constructor; both factories await it, and Shutdown checks its status to
        /// tell whether start-up finished.
        /// </summary>
        private readonly Task _initialization;
        private bool         _isEnabled;
        private LogSettings  _settings;
        private StreamWriter _writer;

        private ConcurrentQueue<System.Action> _queue;
        private Thread                         _thread;
        /// <summary>
        /// Set by Shutdown to end the loop in LoggingThread, which reads it once per pass.
        /// </summary>
        private bool                           _quit;

        public static async Task<ILoggerService> CreateAsync()
        {
            // Settings stay null here, which works because every use of them sits behind an
            // _isEnabled check or runs on the thread that only an enabled instance starts.
            var instance = new LoggerService(false, null);
            await instance._initialization;
            return instance;
        }

        public static async Task<ILoggerService> CreateAsync([NotNull] LogSettings settings)
        {
            // Settings must not be null here, since InitializeAsync reads IsOutputToFile from them
            // straight away.
            var instance = new LoggerService(true, settings);
            await instance._initialization;
            return instance;
        }

        private LoggerService(bool isEnabled, [CanBeNull] LogSettings settings)
        {
            _initialization = InitializeAsync(isEnabled, settings);
        }

        private Task InitializeAsync(bool isEnabled, [CanBeNull] LogSettings settings)
        {
            return Task.Run(() =>
            {
                _isEnabled = isEnabled;
                _settings  = settings;

                if ( !_isEnabled )
                    return;

                if ( _settings.IsOutputToFile )
                    _writer = new StreamWriter(File.Open(_settings.FileName, FileMode.Create, FileAccess.Write, FileShare.Read), Encoding.UTF8);

                _queue  = new ConcurrentQueue<System.Action>();
                _thread = new Thread(LoggingThread);
                _thread.Start();

                ((ILogger)this).LogInformation($"{GetType().Name} Start.");
            });
        }

        private void Logging(LogLevel level, string message, string memberName, string filePath, int lineNumber)
        {
            var location = string.Empty;

            if ( _settings.AddFileInfo )
                location = $"[{memberName}] {filePath}({lineNumber})";

            // Indents continuation lines under the header: "a\nb" becomes "a\n\tb", matching the
            // tab before the first line.
            message = message.Replace("\n", "\n\t");
            var now = System.DateTime.Now;
            // The header looks like "2024-01-02 03:04:05 007 ###Warning###-location-", with
            // milliseconds padded to three digits.
            var log = $"{now.ToString("yyyy-MM-dd HH:mm:ss")} {now.Millisecond:D3} ###{level}###-{location}-\n\t{message}";

            if ( _settings.IsOutputToFile )
                _writer.WriteLine(log);

            if ( _settings.IsUseTrace )
            {
                // Error and Critical both go to TraceError, and Debug goes to Trace.WriteLine with
                // no level. Any other level is not traced, though it was still written to the file
                // above.
                switch ( level )
                {
                    case LogLevel.Information:
                        Trace.TraceInformation(log);
                        break;
                    case LogLevel.Warning:
                        Trace.TraceWarning(log);
                        break;
                    case LogLevel.Error:
                    case LogLevel.Critical:
                        Trace.TraceError(log);
                        break;
                    case LogLevel.Debug:
                        Trace.WriteLine(log);
                        break;
                    default:
                        break;
                }
            }
        }

        private void LoggingThread()
        {
            System.Action outputter = () =>
            {
                if ( _queue.TryDequeue(out var entry) )
                    entry();
            };

            using ( var signal = new AutoResetEvent(false) )
            {
                while ( !_quit )
                {
                    // Setting the event before waiting makes WaitOne return at once while entries
                    // remain, so one entry runs per pass. When the queue is empty, the wait times
                    // out after 300 ms and the loop checks _quit again.
                    if ( _queue.Count > 0 )
                        signal.Set();

                    if ( signal.WaitOne(300) )
                        outputter();
                }

                // Leftover entries are drained to the file or the trace, so the last messages,
                // the shutdown one among them, are kept.
                if ( _writer != null || _settings.IsUseTrace )
                {
                    while ( _queue.Count > 0 )
                        outputter();
                }
            }
        }

        void ILogger.LogInformation(string message, string memberName, string filePath, int lineNumber)
        {
            if ( !_isEnabled )
                return;

            // The closure captures the arguments and runs later on the logging thread, so the
            // caller does not wait for file or trace output.
            _queue.Enqueue(() =>
            {
                Logging(LogLevel.Information, message, memberName, filePath, lineNumber);
            });
        }

        void ILogger.LogWarning(string message, string memberName, string filePath, int lineNumber)
        {
            if ( !_isEnabled )
                return;

            _queue.Enqueue(() =>
            {
                Logging(LogLevel.Warning, message, memberName, filePath, lineNumber);
            });
        }

        void ILogger.LogError(string message, string memberName, string filePath, int lineNumber)
        {
            if ( !_isEnabled )
                return;

            _queue.Enqueue(() =>
            {
                Logging(LogLevel.Error, message, memberName, filePath, lineNumber);
            });
        }

        void ILogger.LogCritical(string message, string memberName, string filePath, int lineNumber)
        {
            if ( !_isEnabled )
                return;

            _queue.Enqueue(() =>
            {
                Logging(LogLevel.Critical, message, memberName, filePath, lineNumber);
            });
        }

        Task IService.Initialization => _initialization;

        void IService.Shutdown(int applicationExitCode)
        {
            if ( !_isEnabled )
                return;

            // The shutdown message is queued before _quit is set, so the drain after the loop
            // still writes it.
            if ( _initialization.Status == TaskStatus.RanToCompletion )
                ((ILogger)this).LogInformation($"{GetType().Name} Shutdown.");

            _quit = true;

            if ( _thread != null )
            {
                // Join waits for the thread to drain the queue, so the writer is not closed while
                // an entry is still writing to it.
                _thread.Join();
                _thread = null;
            }

            if ( _writer != null )
            {
                _writer.WriteLine("[End]");
                _writer.Dispose();
                _writer = null;
            }
        }
    }
}
